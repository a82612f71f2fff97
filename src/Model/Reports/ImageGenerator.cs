using System.IO;
using System.Text;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Converts an EMF held in memory into an RTF picture group.
    /// </summary>
    public static class ImageGenerator
    {
        /// <summary>
        /// Hundredths of a millimetre per inch.
        /// </summary>
        public const int HmmPerInch = 2540;

        public const int TwipsPerInch = 1440;

        /// <summary>
        /// Load a raw emf graphic and generate a string
        /// containing rtf for it, enclosed in curly brackets.
        /// </summary>
        public static string GetImageRtf(MemoryStream stream)
        {
            // Rewinds the stream so the Metafile reads from the beginning, whatever a previous
            // writer left as its position.
            stream.Position = 0;

            System.Drawing.Imaging.Metafile image = new System.Drawing.Imaging.Metafile(stream);
            // Assuming the size reads in thousandths of an inch, this scales to 95% in twips; for
            // example width 4000 gives 4000 / 1000 * 0.95 * 1440 = 5472 twips.
            int width = (int)(image.Width / 1000f * .95 * TwipsPerInch);
            int height = (int)(image.Height / 1000f * .95 * TwipsPerInch);
            image.Dispose();

            return GetImageRtf(stream, width, height);
        }

        /// <summary>
        /// Load a raw emf graphic and generate a string
        /// containing rtf for it, enclosed in curly brackets.
        /// </summary>
        public static string GetImageRtf(MemoryStream stream, int width, int height)
        {
            stream.Position = 0;
            // ToArray copies the whole buffer whatever the position: every byte of the metafile.
            byte[] metafileBytes = stream.ToArray();

            StringBuilder imageRtf = new StringBuilder();

            // \picw & \pich determine the size of the image in metafile OR bitmap pixels.
            //		Fixed values are used for them here.
            //	\picwgoal & \pichgoal determine the requested size of the
            //		finished picture in twips.
            //		1 inch = 1440 twips.
            imageRtf.Append("{" + @"\pict\emfblip" + @"\picw" + 15240 + @"\pich" + 10160 + @"\picwgoal" + width + @"\pichgoal" + height + " ");

            for (int i = 0; i < metafileBytes.Length; i++)
            {
                // Each byte becomes two hex digits, so the output grows to about twice the
                // metafile size.
                imageRtf.Append(metafileBytes[i].ToString("X2"));
                // A line break every 1024 bytes (2048 hex characters) keeps lines short; RTF
                // readers ignore the line breaks inside hex picture data.
                if (i % 1024 == 1023)
                {
                    imageRtf.AppendLine();
                }
            }

            return imageRtf + "}";
        }
    }
}

// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): writes the
// enhanced metafiles that Chart.SaveImage produces (libgdiplus cannot record one).
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Writes an enhanced metafile of three records: the header, one StretchDIBits that stretches
    /// the drawn picture (a 24-bit bottom-up DIB) over the whole chart, and the end-of-file record.
    /// Logical units are chart pixels at 96 per inch.
    /// </summary>
    internal static class EmfWriter
    {
        private const int HeaderSize = 108, StretchDIBitsSize = 80, BitmapInfoSize = 40, EofSize = 20;

        /// <summary>
        /// The reference device: 9600 pixels over 2540 mm is exactly 96 pixels per inch.
        /// </summary>
        private const int DevicePixels = 9600, DeviceMillimetres = 2540;

        public static void Write(Stream stream, Bitmap picture, int width, int height)
        {
            int w = picture.Width, h = picture.Height, stride = (w * 3 + 3) & ~3;
            int bitsSize = stride * h, stretchSize = StretchDIBitsSize + BitmapInfoSize + bitsSize;
            var writer = new BinaryWriter(stream);

            // EMR_HEADER: bounds in pixels, frame in hundredths of a millimetre, both inclusive.
            writer.Write(1);
            writer.Write(HeaderSize);
            WriteRect(writer, 0, 0, width - 1, height - 1);
            WriteRect(writer, 0, 0, width * 2540 / 96 - 1, height * 2540 / 96 - 1);
            writer.Write(0x464D4520);
            writer.Write(0x10000);
            writer.Write(HeaderSize + stretchSize + EofSize);
            writer.Write(3);
            writer.Write((short)1);
            writer.Write((short)0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(DevicePixels);
            writer.Write(DevicePixels);
            writer.Write(DeviceMillimetres);
            writer.Write(DeviceMillimetres);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(DeviceMillimetres * 1000);
            writer.Write(DeviceMillimetres * 1000);

            // EMR_STRETCHDIBITS, copying (SRCCOPY) the whole picture onto the chart's rectangle.
            writer.Write(0x51);
            writer.Write(stretchSize);
            WriteRect(writer, 0, 0, width - 1, height - 1);
            foreach (int value in new[] { 0, 0, 0, 0, w, h, StretchDIBitsSize, BitmapInfoSize,
                StretchDIBitsSize + BitmapInfoSize, bitsSize, 0, 0x00CC0020, width, height })
            {
                writer.Write(value);
            }

            // BITMAPINFOHEADER of an uncompressed 24-bit picture, rows bottom-up.
            foreach (int value in new[] { BitmapInfoSize, w, h })
            {
                writer.Write(value);
            }

            writer.Write((short)1);
            writer.Write((short)24);
            foreach (int value in new[] { 0, bitsSize, 0, 0, 0, 0 })
            {
                writer.Write(value);
            }

            var data = picture.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var argb = new byte[data.Stride];
                var row = new byte[stride];
                for (int y = h - 1; y >= 0; y--)
                {
                    Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, argb, 0, data.Stride);
                    for (int x = 0; x < w; x++)
                    {
                        Array.Copy(argb, x * 4, row, x * 3, 3);
                    }

                    writer.Write(row);
                }
            }
            finally
            {
                picture.UnlockBits(data);
            }

            // EMR_EOF with no palette.
            foreach (int value in new[] { 0x0E, EofSize, 0, 16, EofSize })
            {
                writer.Write(value);
            }

            writer.Flush();
        }

        private static void WriteRect(BinaryWriter writer, int left, int top, int right, int bottom)
        {
            writer.Write(left);
            writer.Write(top);
            writer.Write(right);
            writer.Write(bottom);
        }
    }
}

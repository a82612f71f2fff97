// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): the chart control.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A control that draws its titles, legends, first chart area and series, on screen and into
    /// saved images.
    /// </summary>
    public class Chart : Control
    {
        /// <summary>
        /// Longest side, in pixels, of the picture held in a saved metafile; larger charts are
        /// drawn scaled down into it, and the metafile stretches it back to the chart's size.
        /// </summary>
        private const int MaxMetafilePicture = 1000;

        internal static readonly Font ElementFont = new Font(FontFamily.GenericSansSerif, 8f);

        public Chart()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            ChartAreas = new ElementCollection<ChartArea>(Invalidate);
            Legends = new ElementCollection<Legend>(Invalidate);
            Series = new ElementCollection<Series>(Invalidate);
            Titles = new ElementCollection<Title>(Invalidate);
            Serializer = new ChartSerializer(this);
        }

        /// <summary>
        /// Raised after each legend cell is drawn, with the cell as the element.
        /// </summary>
        public event EventHandler<ChartPaintEventArgs> PostPaint;

        public ElementCollection<ChartArea> ChartAreas { get; }

        public ElementCollection<Legend> Legends { get; }

        public ElementCollection<Series> Series { get; }

        public ElementCollection<Title> Titles { get; }

        public ChartSerializer Serializer { get; }

        protected override Size DefaultSize => new Size(300, 300);

        /// <summary>
        /// Writes the chart at its size: PNG, or an enhanced metafile (Emf and EmfDual alike).
        /// </summary>
        public void SaveImage(Stream imageStream, ChartImageFormat format)
        {
            SaveImage(imageStream, format == ChartImageFormat.Png ? ImageFormat.Png : ImageFormat.Emf);
        }

        public void SaveImage(string imageFileName, ChartImageFormat format)
        {
            using (var file = File.Create(imageFileName))
            {
                SaveImage(file, format);
            }
        }

        /// <summary>
        /// Writes the chart in a raster format GDI+ can encode, or as an enhanced metafile for
        /// ImageFormat.Emf.
        /// </summary>
        public void SaveImage(Stream imageStream, ImageFormat format)
        {
            if (format.Guid == ImageFormat.Emf.Guid)
            {
                // A metafile picture has no transparency, so it is drawn over white.
                float scale = Math.Min(1f, (float)MaxMetafilePicture / Math.Max(Width, Height));
                using (var picture = Render(scale, Color.White))
                {
                    EmfWriter.Write(imageStream, picture, Width, Height);
                }

                return;
            }

            using (var picture = Render(1f, Color.Transparent))
            {
                picture.Save(imageStream, format);
            }
        }

        internal void OnPostPaint(ChartPaintEventArgs e)
        {
            PostPaint?.Invoke(this, e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            new ChartPainter(this, e.Graphics).Paint();
        }

        private Bitmap Render(float scale, Color background)
        {
            var picture = new Bitmap(Math.Max(1, (int)Math.Ceiling(Width * scale)),
                Math.Max(1, (int)Math.Ceiling(Height * scale)), PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(picture))
            {
                g.Clear(background);
                g.ScaleTransform(scale, scale);
                new ChartPainter(this, g).Paint();
            }

            return picture;
        }
    }
}

/*
 * Holds fixed placeholder strings for report output, GDI+ drawing helpers, and a routine that puts
 * an enhanced metafile on the Windows clipboard through native calls. The drawing helpers create
 * and dispose their own pens, brushes and paths on every call, so callers pass only the Graphics,
 * coordinates and colour. The clipboard routine takes a native handle from the Metafile, hands a
 * copy of it to the clipboard, and always deletes the original handle before returning.
 */
namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;

    public class CakeOutputConstants
    {
        public const string NrString = "n.r.";
        public const string NdString = "n.d.";
        public const string NaString = "N/A";
    }

    public static class GraphicsExtensions
    {
        /// <summary>
        /// The location is the top-left corner of the circle's bounding square, not its centre. The
        /// outline is drawn first and the fill is painted over the same square, so the fill covers
        /// the inner half of the 30-unit dark grey pen.
        /// </summary>
        public static void DrawFilledCircle(this Graphics g, Point location, int diameter, Color fillColor)
        {
            using (var outlinePen = new Pen(Color.DarkGray, 30))
            using (var fillBrush = new SolidBrush(fillColor))
            {
                g.DrawEllipse(outlinePen, location.X, location.Y, diameter, diameter);
                g.FillEllipse(fillBrush, location.X, location.Y, diameter, diameter);
            }
        }

        /// <summary>
        /// The end cap path is scaled by the pen width. The two strokes from (-3,-3) and (3,-3)
        /// meeting at the origin form a V-shaped arrowhead at the destination point.
        /// </summary>
        public static void DrawArrow(this Graphics g, Point source, Point destination, float width)
        {
            using (var arrowPen = new Pen(Color.Black, width))
            using (var path = new GraphicsPath())
            {
                path.AddLine(-3, -3, 0, 0);
                path.AddLine(3, -3, 0, 0);
                using (var endCap = new CustomLineCap(null, path))
                {
                    arrowPen.CustomEndCap = endCap;
                    g.DrawLine(arrowPen, source, destination);
                }
            }
        }
    }

    public static class ClipboardMethods
    {
        /// <summary>
        /// Returns true only when SetClipboardData hands back the same handle that was copied for
        /// it. The copy exists because the clipboard takes ownership of a handle it accepts. The
        /// clipboard is closed whenever it was opened, and the original handle is deleted on every
        /// path after a non-zero handle is obtained.
        /// </summary>
        internal static bool PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile mf)
        {
            var bResult = false;
            var hEmf = mf.GetHenhmetafile(); // invalidates mf

            if (hEmf.Equals(IntPtr.Zero))
            {
                return bResult;
            }

            var hEmfClipboard = NativeMethods.CopyEnhMetaFile(hEmf, IntPtr.Zero);
            if (!hEmfClipboard.Equals(IntPtr.Zero))
            {
                if (NativeMethods.OpenClipboard(hWnd))
                {
                    if (NativeMethods.EmptyClipboard())
                    {
                        var hRes = NativeMethods.SetClipboardData(14 /* CF_ENHMETAFILE */, hEmfClipboard);
                        bResult = hRes.Equals(hEmfClipboard);
                    }

                    NativeMethods.CloseClipboard();
                }
            }

            NativeMethods.DeleteEnhMetaFile(hEmf);

            return bResult;
        }
    }
}

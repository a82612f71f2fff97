/*
 * Draws the parts of a topology picture onto a Graphics created from an image: compartment
 * circles, their labels, metabolite arrows and sink circles. Every position comes from the fixed
 * layout tables and GetAnchorPoint in TopologyImageGenerator, looked up by compartment name, so
 * each compartment drawn needs entries in those tables. The instance owns its Graphics and
 * releases it in Dispose, and TopologyGraphicsProvider creates one for a given image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Model.TopologyImage
{
    public class TopologyGraphics : ITopologyGraphics, IDisposable
    {
        /// <summary>
        /// Null when the parameterless constructor is used; Dispose allows for that.
        /// </summary>
        private Graphics internalGraphics;

        public TopologyGraphics()
        {
        }

        public TopologyGraphics(Image image)
        {
            internalGraphics = Graphics.FromImage(image);
            internalGraphics.SmoothingMode = SmoothingMode.AntiAlias;
        }

        public virtual void DrawCompartment(IDrawableCompartment compartment, bool isActive)
        {
            // Active compartments are filled light blue, inactive ones light gray, in a circle
            // whose bounding square starts at the slot's top-left location.
            var compartmentPosition = TopologyImageGenerator.CompartmentLocations[compartment.Name];
            internalGraphics.DrawFilledCircle(
                compartmentPosition,
                TopologyImageGenerator.CompartmentDiameter,
                isActive ? Color.FromArgb(130, 200, 220) : Color.LightGray);
        }

        public void DrawCompartmentArrows(IDrawableCompartment compartment)
        {
            foreach (var metabolite in compartment.DrawableMetabolites)
            {
                // Anchors run 0 to 7 round each circle, and the arrow ends at the anchor opposite
                // its start, four steps on modulo 8. Example: Parent to A1 starts at Parent's
                // anchor 6 and ends at A1's anchor 2.
                var compartmentAnchor =
                    TopologyImageGenerator.CompartmentMetaboliteAnchors[compartment.Name][metabolite.Name];
                var startAnchorPosition = TopologyImageGenerator.GetAnchorPoint(compartment, compartmentAnchor);
                var endAnchorPosition =
                    TopologyImageGenerator.GetAnchorPoint(metabolite, MoreMath.Modulo(compartmentAnchor - 4, 8));

                internalGraphics.DrawArrow(startAnchorPosition, endAnchorPosition, 18f);
            }
        }

        public void DrawSink(IDrawableCompartment compartment)
        {
            var compartmentPosition = TopologyImageGenerator.CompartmentLocations[compartment.Name];
            var sinkAnchor = TopologyImageGenerator.CompartmentSinkAnchors[compartment.Name];
            var anchorPosition = TopologyImageGenerator.GetAnchorPoint(compartment, sinkAnchor);
            const int separation = 150;
            // Diagonal offset for the sink circle: ((√2 − 1) / 2) × 300 / 2 ≈ 31.07, rounded to
            // 31.
            var endAnchorOffset = Convert.ToInt32(((Math.Sqrt(2) - 1) / 2) * TopologyImageGenerator.SinkDiameter / 2);
            Point sinkPosition; //coordinates of top left hand corner
            Point endAnchorPosition;

            // Case 1 places the sink above and to the right of the compartment, case 3 to its
            // right and case 4 diagonally below right; the arrow ends just below, just left of, or
            // at the top-left corner of the sink square.
            switch (sinkAnchor)
            {
                case 1:
                    sinkPosition = new Point(
                        compartmentPosition.X + separation,
                        compartmentPosition.Y -
                        (separation + Convert.ToInt32(1.5 * TopologyImageGenerator.SinkDiameter)));

                    endAnchorPosition =
                        new Point(
                            sinkPosition.X + TopologyImageGenerator.SinkDiameter / 2,
                            sinkPosition.Y + TopologyImageGenerator.SinkDiameter + endAnchorOffset);
                    break;
                case 3:
                    // For Parent at (1200, 300), the sink square starts at (1200 + 750 + 150, 300
                    // + 150) = (2100, 450) and the arrow ends at (2069, 600).
                    sinkPosition =
                        new Point(
                            compartmentPosition.X +
                            Convert.ToInt32(2.5 * TopologyImageGenerator.SinkDiameter) + separation,
                            compartmentPosition.Y + separation);

                    endAnchorPosition =
                        new Point(
                            sinkPosition.X - endAnchorOffset,
                            sinkPosition.Y + TopologyImageGenerator.SinkDiameter / 2);
                    break;
                case 4:
                    sinkPosition = new Point(
                        compartmentPosition.X + TopologyImageGenerator.CompartmentDiameter +
                        Convert.ToInt32((separation + endAnchorOffset) / Math.Sqrt(2)),
                        compartmentPosition.Y + TopologyImageGenerator.CompartmentDiameter +
                        Convert.ToInt32((separation + endAnchorOffset) / Math.Sqrt(2)));
                    endAnchorPosition = sinkPosition;
                    break;
                default:
                    throw new InvalidProgramException(string.Format("Sinks should only be anchored to positions 1, 3 and 4, got {0}.", sinkAnchor));
            }

            internalGraphics.DrawArrow(anchorPosition, endAnchorPosition, 18f);
            internalGraphics.DrawFilledCircle(sinkPosition, TopologyImageGenerator.SinkDiameter, Color.FromArgb(0, 160, 190));
        }

        public void LabelCompartment(IDrawableCompartment compartment)
        {
            const float width = TopologyImageGenerator.CompartmentDiameter;

            var compartmentPosition = TopologyImageGenerator.CompartmentLocations[compartment.Name];
            var name = compartment.ExportedName;
            var stringSize = internalGraphics.MeasureString(name, TopologyImageGenerator.Font);
            // Trims one character at a time until the text plus "..." fits inside the circle's
            // diameter; stringSize then holds the size of the truncated text with the ellipsis,
            // which the centring below relies on.
            if (stringSize.Width > width)
            {
                while (stringSize.Width > width)
                {
                    name = name.Substring(0, name.Length - 1);
                    stringSize = internalGraphics.MeasureString(name + "...", TopologyImageGenerator.Font);
                }

                name += "...";
            }

            // Centres the measured text in the circle's bounding square: a 400 × 150 label starts
            // 100 right and 225 down from the slot's top-left corner.
            var textPosition =
                new Point(
                    Convert.ToInt32(compartmentPosition.X + (width / 2) - (stringSize.Width / 2)),
                    Convert.ToInt32(compartmentPosition.Y + (width / 2) - (stringSize.Height / 2)));

            internalGraphics.DrawString(name, TopologyImageGenerator.Font, Brushes.Black, textPosition);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the Graphics is released, and only on the Dispose() path; a call with disposing
        /// false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && internalGraphics != null)
            {
                internalGraphics.Dispose();
            }
        }
    }

    /// <summary>
    /// Provider that wraps each image in a new TopologyGraphics; the caller owns and disposes the
    /// result, as DrawTopology does with its using block.
    /// </summary>
    class TopologyGraphicsProvider : ITopologyGraphicsProvider
    {
        public ITopologyGraphics FromImage(Image image)
        {
            return new TopologyGraphics(image);
        }
    }
}

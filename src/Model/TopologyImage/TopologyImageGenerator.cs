/*
 * Renders a topology as an EMF+ metafile in memory. DrawTopology first adds any fixed layout slot
 * the input lacks, then draws every compartment through an ITopologyGraphics from the provider,
 * marking those outside the Parent compartment's flattened tree as inactive. The layout is fixed:
 * seven named slots with top-left positions, numbered anchors round each circle for metabolite
 * arrows and one sink anchor per slot, all sized from CompartmentDiameter and
 * CompartmentSeparation. GetAnchorPoint turns a slot and an anchor number into pixel coordinates,
 * and TopologyGraphics reads the same tables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.IO;

namespace Com.Norritor.Cake.CakeApp.Model.TopologyImage
{
    /// <summary>
    /// Generator for images for every topology.
    /// </summary>
    public static class TopologyImageGenerator
    {
        internal const int CompartmentDiameter = 600;
        private const int CompartmentSeparation = 300;
        private const string ParentString = "Parent";
        private const string A1String = "A1";
        private const string A2String = "A2";
        private const string A3String = "A3";
        private const string B1String = "B1";
        private const string B2String = "B2";
        private const string C1String = "C1";
        public static readonly int SinkDiameter = CompartmentSeparation;
        /// <summary>
        /// With diameter 600 and separation 300, width is 1200 + 1800 + 300 = 3300 and height 1500
        /// + 2400 + 300 = 4200 pixels, room for three columns and four rows of circles plus a sink.
        /// </summary>
        public static readonly int ImageWidth = 4 * CompartmentSeparation + 3 * CompartmentDiameter + SinkDiameter;
        public static readonly int ImageHeight = 5 * CompartmentSeparation + (4 * CompartmentDiameter) + SinkDiameter;

        // Stores the top left corner position of each compartment
        internal static readonly Dictionary<string, Point> CompartmentLocations =
            new Dictionary<string, Point>
            {
                {ParentString, new Point(2 * CompartmentSeparation + CompartmentDiameter, CompartmentSeparation)},
                {A1String, new Point(CompartmentSeparation, 2 * CompartmentSeparation + CompartmentDiameter)},
                {
                    A2String,
                    new Point(CompartmentSeparation,
                        3*CompartmentSeparation + 2*CompartmentDiameter)
                },
                {
                    A3String,
                    new Point(CompartmentSeparation,
                        4*CompartmentSeparation + 3*CompartmentDiameter)
                },
                {B1String, new Point(2 * CompartmentSeparation + CompartmentDiameter, 2 * CompartmentSeparation + CompartmentDiameter)},
                {
                    B2String,
                    new Point(2*CompartmentSeparation + CompartmentDiameter, 3*CompartmentSeparation + 2*CompartmentDiameter)
                },
                {
                    C1String,
                    new Point(3*CompartmentSeparation + 2*CompartmentDiameter,
                        2*CompartmentSeparation + CompartmentDiameter)}
            };

        /// <summary>
        /// Anchor numbers, per GetAnchorPoint, run clockwise from 0 at the top left: 1 top, 2 top
        /// right, 3 right, 4 bottom right, 5 bottom, 6 bottom left, 7 left. Parent thus reaches A1
        /// from its bottom left, B1 from its bottom and C1 from its bottom right.
        /// </summary>
        internal static readonly Dictionary<string, int> ParentMetaboliteAnchors =
            new Dictionary<string, int>
            {
                {"A1", 6},
                {"B1", 5},
                {"C1", 4}
            };

        /// <summary>
        /// Each slot's table lists only the links the layout can draw; a metabolite name missing
        /// from its source's table makes the lookup in DrawCompartmentArrows throw.
        /// </summary>
        internal static readonly Dictionary<string, int> A1MetaboliteAnchors =
            new Dictionary<string, int>()
            {
                {"A2", 5},
                {"B1", 3},
            };

        internal static readonly Dictionary<string, int> A2MetaboliteAnchors =
            new Dictionary<string, int>()
            {
                {"A3", 5},
                {"B2", 3},
            };

        /// <summary>
        /// Empty, so drawing a metabolite of A3 fails at the anchor lookup.
        /// </summary>
        internal static readonly Dictionary<string, int> A3MetaboliteAnchors =
            new Dictionary<string, int>();

        internal static readonly Dictionary<string, int> B1MetaboliteAnchors =
            new Dictionary<string, int>()
            {
                {"A1", 7},
                {"A2", 6},
                {"B2", 5},
                {"C1", 3},
            };

        internal static readonly Dictionary<string, int> B2MetaboliteAnchors =
            new Dictionary<string, int>()
            {
                {"A2", 7}
            };

        internal static readonly Dictionary<string, int> C1MetaboliteAnchors =
            new Dictionary<string, int>()
            {
                {"B1", 7},
            };

        // <compartmentName, anchor for metabolite with name compartmentName>
        internal static readonly Dictionary<string, Dictionary<string, int>> CompartmentMetaboliteAnchors =
            new Dictionary<string, Dictionary<string, int>>()
            {
                {"Parent", ParentMetaboliteAnchors},
                {"A1", A1MetaboliteAnchors},
                {"A2", A2MetaboliteAnchors},
                {"A3", A3MetaboliteAnchors},
                {"B1", B1MetaboliteAnchors},
                {"B2", B2MetaboliteAnchors},
                {"C1", C1MetaboliteAnchors}
            };

        // Anchor for sink.
        internal static readonly Dictionary<string, int> CompartmentSinkAnchors =
            new Dictionary<string, int>()
            {
                {"Parent", 3},
                {"A1", 1},
                {"A2", 4},
                {"A3", 4},
                {"B1", 4},
                {"B2", 4},
                {"C1", 4},
            };

        /// <summary>
        /// Its size of 96 suits the 3300 × 4200 canvas; LabelCompartment measures labels with this
        /// font to trim and centre them.
        /// </summary>
        internal static readonly Font Font = new Font("Microsoft Sans Serif", 96);

        public static MemoryStream DrawTopology(IEnumerable<IDrawableCompartment> compartments, ITopologyGraphicsProvider topologyGraphicsProvider)
        {
		    // Completes the set of seven layout slots, so every slot is drawn even when the
		    // topology leaves it out.
		    compartments = compartments.AddMissingCompartmentsAsDisabled();
            var result = new MemoryStream();
            // The bitmap only supplies a device context: the Metafile is recorded against its HDC
            // and writes EMF+ dual records into result, and all drawing goes to the metafile.
            using (var bitmap = new Bitmap(ImageWidth, ImageHeight))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    using (
                        var metafile = new Metafile(result, graphics.GetHdc(),
                            new Rectangle(0, 0, ImageWidth, ImageHeight), MetafileFrameUnit.Pixel,
                            EmfType.EmfPlusDual))
                    {
                        using (var localGraphics = topologyGraphicsProvider.FromImage(metafile))
                        {
                            // Single throws unless exactly one compartment is named Parent; its
                            // flattened tree decides which compartments count as active.
                            var parentActiveSubtree = compartments.Single(x => x.Name == ParentString).DrawableFlattenedTree;

                            // Draw all compartments.
                            foreach (var compartment in compartments)
                            {
                                // Only display arrows and sink if compartment is included in the parent subtree.
                                var isActive = parentActiveSubtree.Contains(compartment);
                                localGraphics.DrawCompartment(compartment, isActive);
                                localGraphics.LabelCompartment(compartment);
                                // Arrows are drawn for every compartment with metabolites,
                                // inactive ones included, while sinks appear only on active
                                // compartments.
                                if (compartment.DrawableMetabolites != null && compartment.DrawableMetabolites.Any())
                                {
                                    localGraphics.DrawCompartmentArrows(compartment);
                                }
                                if (isActive && compartment.HasSink)
                                {
                                    localGraphics.DrawSink(compartment);
                                }
                            }
                            // Releases the HDC taken for the metafile constructor, after all
                            // drawing and before the metafile is disposed.
                            graphics.ReleaseHdc();
                        }
                    }
                }
            }

            return result;
        }

        internal static Point GetAnchorPoint(IDrawableCompartment compartment, int anchor)
        {
            var location = CompartmentLocations[compartment.Name];
            int offsetX, offsetY;
            // For diameter 600 the offset is ((√2 − 1) / 2) × 300 ≈ 62.13, rounded to 62. Example:
            // Parent at (1200, 300) with anchor 6 gives (1200 + 62, 300 + 538) = (1262, 838).
            var endAnchorOffset = Convert.ToInt32(((Math.Sqrt(2) - 1) / 2) * CompartmentDiameter / 2);

            switch (anchor)
            {
                case 0:
                    offsetX = endAnchorOffset;
                    offsetY = endAnchorOffset;
                    break;
                case 1:
                    // The odd anchors use CompartmentSeparation as the centre offset, which equals
                    // the radius only while separation is half the diameter.
                    offsetX = CompartmentSeparation;
                    offsetY = -endAnchorOffset;
                    break;
                case 2:
                    offsetX = CompartmentDiameter - endAnchorOffset;
                    offsetY = endAnchorOffset;
                    break;
                case 3:
                    offsetX = CompartmentDiameter + endAnchorOffset;
                    offsetY = CompartmentSeparation;
                    break;
                case 4:
                    offsetX = CompartmentDiameter - endAnchorOffset;
                    offsetY = CompartmentDiameter - endAnchorOffset;
                    break;
                case 5:
                    offsetX = CompartmentSeparation;
                    offsetY = CompartmentDiameter + endAnchorOffset;
                    break;
                case 6:
                    offsetX = endAnchorOffset;
                    offsetY = CompartmentDiameter - endAnchorOffset;
                    break;
                case 7:
                    offsetX = -endAnchorOffset;
                    offsetY = CompartmentSeparation;
                    break;
                default:
                    throw new ArgumentException(string.Format("Expected {0} to be an integer (0-7), got {1}.", "anchor", anchor));
            }
            return new Point(location.X + offsetX, location.Y + offsetY);
        }

	    private static IEnumerable<IDrawableCompartment> AddMissingCompartmentsAsDisabled(this IEnumerable<IDrawableCompartment> compartments)
	    {
		    // Names are read lazily, so the input is enumerated again for each slot checked;
		    // supplied compartments keep their order and the added ones follow.
		    var compartmentNames = compartments.Select(x => x.Name);
		    var missingCompartments = new List<Compartment>();
		    foreach (var compartmentName in CompartmentLocations.Keys)
		    {
			    if (!compartmentNames.Contains(compartmentName))
			    {
				    // Each missing slot gets a new Compartment with an SFO model; names outside
				    // the seven slots pass through untouched and fail later at the layout lookups.
				    var compartment = new Compartment(compartmentName,
					    new CompModel(ModelType.SFO, false));
				    missingCompartments.Add(compartment);
			    }
		    }
		    return compartments.Concat(missingCompartments);
	    }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    /// <summary>
    /// Builds the pieces of the Word summary documents: the heading style, headings, page breaks,
    /// bordered tables, text cells (line breaks kept, optionally merged) and picture cells. Widths
    /// are in twentieths of a point (dxa).
    /// </summary>
    public static class OpenXmlDocumentBuildingHelper
    {
        /// <summary>
        /// The style id that MakeHeading gives its paragraphs.
        /// </summary>
        public const string HeadingStyleId = "Heading1";

        /// <summary>
        /// English Metric Units per dxa (914400 per inch, 1440 dxa per inch).
        /// </summary>
        private const long EmusPerDxa = 635;

        /// <summary>
        /// Left and right cell margins Word applies by default, so a picture this much narrower
        /// than its cell fits inside it.
        /// </summary>
        private const int CellMargins = 216;

        /// <summary>
        /// Adds the style part holding the heading style. The main document part must have been
        /// added first.
        /// </summary>
        public static void AddHeadingStyleToDocument(this WordprocessingDocument doc)
        {
            StyleDefinitionsPart stylesPart = doc.MainDocumentPart.AddNewPart<StyleDefinitionsPart>();
            Style heading = new Style(
                new StyleName { Val = "heading 1" },
                new NextParagraphStyle { Val = "Normal" },
                new PrimaryStyle(),
                new StyleParagraphProperties(new KeepNext(), new SpacingBetweenLines { Before = "240", After = "120" }, new OutlineLevel { Val = 0 }),
                new StyleRunProperties(new Bold(), new FontSize { Val = "32" }))
            {
                Type = StyleValues.Paragraph,
                StyleId = HeadingStyleId
            };
            stylesPart.Styles = new Styles(heading);
            stylesPart.Styles.Save();
        }

        /// <summary>
        /// Appends a paragraph holding a page break.
        /// </summary>
        public static void NewPage(this Body body)
        {
            body.AppendChild(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
        }

        public static Paragraph MakeHeading(string text)
        {
            return new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = HeadingStyleId }), new Run(new Text(text)));
        }

        /// <summary>
        /// An empty table with single borders around and between all cells and a fixed layout, so
        /// the cell widths given are kept.
        /// </summary>
        public static Table StartNewFormattedTable()
        {
            TableBorders borders = new TableBorders(
                new TopBorder { Val = BorderValues.Single, Size = 4 },
                new LeftBorder { Val = BorderValues.Single, Size = 4 },
                new BottomBorder { Val = BorderValues.Single, Size = 4 },
                new RightBorder { Val = BorderValues.Single, Size = 4 },
                new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 },
                new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 });
            return new Table(new TableProperties(borders, new TableLayout { Type = TableLayoutValues.Fixed }));
        }

        /// <summary>
        /// A cell holding the text, one line per line of the text ("\n" or "\r\n" breaks it). When
        /// <paramref name="merged"/> is set the cell takes part in a vertical merge: it starts one
        /// when <paramref name="mergeValue"/> is Restart, and continues the cell above when it is
        /// null.
        /// </summary>
        public static TableCell BuildTextTableCell(string text, bool bold, int width, bool merged = false, MergedCellValues? mergeValue = MergedCellValues.Restart)
        {
            TableCell cell = new TableCell(new TableCellProperties(CellWidth(width)), TextParagraph(text, bold));
            if (merged)
            {
                cell.TableCellProperties.AppendChild(mergeValue.HasValue ? new VerticalMerge { Val = mergeValue.Value } : new VerticalMerge());
            }

            return cell;
        }

        /// <summary>
        /// Makes the cell the first of a vertical merge, or a continuation of the cell above.
        /// </summary>
        public static void MergeCellVertically(TableCell cell, bool first)
        {
            cell.TableCellProperties.AppendChild(first ? new VerticalMerge { Val = MergedCellValues.Restart } : new VerticalMerge());
        }

        /// <summary>
        /// Appends a row with one text cell per value, the widths taken in the same order.
        /// </summary>
        public static void AppendRowToTable(this Table table, IEnumerable<string> cells, bool bold, IEnumerable<int> widths)
        {
            table.AppendChild(new TableRow(cells.Zip(widths, (text, width) => BuildTextTableCell(text, bold, width))));
        }

        /// <summary>
        /// Appends one cell to each existing row, the n-th value to the n-th row; the first value
        /// (the column's header) is bold. With <paramref name="mergeHeader"/> the header cells of the
        /// columns appended this way are merged across, so fits of one data set share one header.
        /// </summary>
        public static void AppendStringColumnToTable(this Table table, IEnumerable<string> column, int width, bool mergeHeader)
        {
            List<TableRow> rows = table.Elements<TableRow>().ToList();
            int index = 0;
            foreach (string text in column.Take(rows.Count))
            {
                TableCell cell = BuildTextTableCell(text, index == 0, width);
                if (index == 0 && mergeHeader)
                {
                    // The row already holds the row-header cell; a second fit cell continues the
                    // merge started by the first.
                    bool first = rows[0].Elements<TableCell>().Count() < 2;
                    cell.TableCellProperties.AppendChild(first ? new HorizontalMerge { Val = MergedCellValues.Restart } : new HorizontalMerge { Val = MergedCellValues.Continue });
                }

                rows[index].AppendChild(cell);
                index++;
            }
        }

        /// <summary>
        /// A cell holding the PNG in the stream (read from its start), scaled to the cell's width
        /// with its aspect ratio kept. An empty stream, a chart that could not be drawn, gives an
        /// empty cell.
        /// </summary>
        public static TableCell BuildImageTableCell(MemoryStream png, int width, MainDocumentPart mainPart)
        {
            TableCell cell = new TableCell(new TableCellProperties(CellWidth(width)));
            if (png.Length == 0)
            {
                cell.AppendChild(new Paragraph());
                return cell;
            }

            png.Position = 0;
            ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Png);
            imagePart.FeedData(png);
            string relationshipId = mainPart.GetIdOfPart(imagePart);

            // Pixel size from the PNG header (IHDR: big-endian width and height at bytes 16-23).
            byte[] buffer = png.ToArray();
            long pixelWidth = ReadBigEndian(buffer, 16);
            long pixelHeight = ReadBigEndian(buffer, 20);
            long cx = (width - CellMargins) * EmusPerDxa;
            long cy = pixelWidth > 0 ? cx * pixelHeight / pixelWidth : cx;

            uint id = (uint)mainPart.ImageParts.Count();
            string name = "Picture " + id;
            A.Graphic graphic = new A.Graphic(
                new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(
                            new PIC.NonVisualDrawingProperties { Id = 0U, Name = name + ".png" },
                            new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = relationshipId }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(
                            new A.Transform2D(new A.Offset { X = 0L, Y = 0L }, new A.Extents { Cx = cx, Cy = cy }),
                            new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" });
            DW.Inline inline = new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                new DW.DocProperties { Id = id, Name = name },
                new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                graphic)
            {
                DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U
            };

            cell.AppendChild(new Paragraph(new Run(new Drawing(inline))));
            return cell;
        }

        private static TableCellWidth CellWidth(int width)
        {
            return new TableCellWidth { Type = TableWidthUnitValues.Dxa, Width = width.ToString(System.Globalization.CultureInfo.InvariantCulture) };
        }

        private static Paragraph TextParagraph(string text, bool bold)
        {
            Run run = new Run();
            if (bold)
            {
                run.AppendChild(new RunProperties(new Bold()));
            }

            string[] lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    run.AppendChild(new Break());
                }

                run.AppendChild(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }

            return new Paragraph(run);
        }

        private static long ReadBigEndian(byte[] buffer, int offset)
        {
            return buffer.Length < offset + 4 ? 0 : ((long)buffer[offset] << 24) | ((long)buffer[offset + 1] << 16) | ((long)buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}

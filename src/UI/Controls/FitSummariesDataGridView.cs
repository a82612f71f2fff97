/*
 * Draws a two-level column header: columns whose header reads "group:name" show only the part
 * after the colon in the lower half of their cell. The Paint handler draws a coloured band across
 * the upper half of all visible columns in the group, labelled with the group name. Band colours
 * come from a fixed table keyed by group name. Scrolling invalidates the band strip so it is
 * redrawn at the new offset. Cells holding DBNull are tinted, and every added column is made
 * unsortable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace Com.Norritor.Cake.CakeApp.UI.Controls
{
    public partial class FitSummariesDataGridView : DataGridView
    {
        /// <summary>
        /// A group name missing from this table makes the Paint handler throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, Color> compartmentHeaderColours = new Dictionary<string, Color>()
        {
            ["Parent"]= Color.FromArgb(153, 204, 255),
            ["A1"]= Color.FromArgb(255, 153, 153),
            ["A2"]= Color.FromArgb(255, 204, 153),
            ["A3"]= Color.FromArgb(255, 153, 204),
            ["B1"]=  Color.FromArgb(153, 255, 153),
            ["B2"]=  Color.FromArgb(153, 255, 204),
            ["C1"]=  Color.FromArgb(204, 153, 255)
        };

        public FitSummariesDataGridView()
        {
            InitializeComponent();

            CellFormatting += FitSummariesDataGridView_CellFormatting;
            CellPainting += FitSummariesDataGridView_CellPainting;

            Paint += FitSummariesDataGridView_Paint;
            Scroll += FitSummariesDataGridView_Scroll;

            ColumnAdded += FitSummariesDataGridView_ColumnAdded;

            DoubleBuffered = true;
        }

        private void FitSummariesDataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // The check reads the cell's own value, and only DBNull gets the light blue
            // background.
            if (Rows[e.RowIndex].Cells[e.ColumnIndex].Value is DBNull)
            {
                e.CellStyle.BackColor = Color.FromArgb(193, 227, 237);
            }
        }

        private void FitSummariesDataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only header cells, with RowIndex -1, are drawn here; data cells fall through to the
            // grid's default painting.
            if (e.RowIndex > -1)
            {
                return;
            }

            var cellRectangle = e.CellBounds;
            // Shifted one pixel left so the outlines of adjacent header cells overlap.
            cellRectangle.X -= 1;

            // Columns after index 3 draw only in the lower half, leaving the top for the group
            // band; the first four keep full height. A 40-pixel header gives a cell starting 19
            // pixels down, with height 21.
            if (e.ColumnIndex > 3)
            {
                cellRectangle.Y += ((e.CellBounds.Height / 2) - 1);
                cellRectangle.Height = ((e.CellBounds.Height) / 2) + 1;
            }

            e.PaintBackground(cellRectangle, true);

            using (var format = new StringFormat())
            using (var brush = new SolidBrush(ColumnHeadersDefaultCellStyle.ForeColor))
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                // Only the text after the last colon is shown, so a header "A1:Rate" shows "Rate";
                // a header with no colon shows whole.
                e.Graphics
                   .DrawString(
                        e
                           .Value?
                           .ToString()
                           .Split(':')
                           .Last(),
                        ColumnHeadersDefaultCellStyle.Font,
                        brush,
                        cellRectangle,
                        format);
            }

            using (var pen = new Pen(SystemColors.ControlLight))
            {
                e.Graphics.DrawRectangle(pen, cellRectangle);
            }

            // Handled stops the grid from drawing its own header over this drawing.
            e.Handled = true;
        }

        private void FitSummariesDataGridView_Paint(object sender, PaintEventArgs e)
        {
            // Groups are the distinct prefixes before the first colon, in column order.
            IEnumerable<string> compartments =
               Columns
                  .Cast<DataGridViewColumn>()
                  .Select(x => x.HeaderText)
                  .Where(x => x.Contains(":"))
                  .Select(x => x.Split(':').First())
                  .Distinct();

            // The query is lazy, so display rectangles are recomputed at each ElementAt; a column
            // that is not displayed yields an empty rectangle.
            IEnumerable<Rectangle> columnHeaderRectangles =
               Enumerable
                  .Range(0, Columns.Count)
                  .Select(x => GetCellDisplayRectangle(x, -1, true));

            foreach (var compartment in compartments)
            {
                var correspondingColumns =
                   Columns
                      .Cast<DataGridViewColumn>()
                      .Where(x => x.HeaderText.StartsWith(compartment + ':'));

                // Columns that are not displayed have zero height and are dropped, so the band
                // spans only the visible columns of the group.
                var boundingBoxes =
                   correspondingColumns
                      .Select(x => columnHeaderRectangles.ElementAt(x.Index))
                      .Where(x => x.Height > 0);

                if (boundingBoxes.Any())
                {
                    // The band starts at the first visible column and sums their widths, assuming
                    // they sit side by side. Visible widths 80, 60 and 60 starting at X 200 give a
                    // band from X 199, 200 wide. A 40-pixel header gives a band height of 19,
                    // meeting the lower cells.
                    Rectangle boundingBox =
                       boundingBoxes
                          .First();

                    boundingBox.Width =
                       boundingBoxes
                          .Select(x => x.Width)
                          .Sum();

                    var maxHeight =
                       boundingBoxes
                          .Select(x => x.Height)
                          .Max();

                    boundingBox.Height = (maxHeight / 2) - 1;
                    boundingBox.X -= 1;

                    using (var bandBrush = new SolidBrush(compartmentHeaderColours[compartment]))
                    using (var pen = new Pen(SystemColors.ControlLight))
                    using (var textBrush = new SolidBrush(ColumnHeadersDefaultCellStyle.ForeColor))
                    using (var format = new StringFormat())
                    using (var markerFormat = new StringFormat())
                    using (var font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Regular))
                    {
                        e
                           .Graphics
                           .FillRectangle(
                               bandBrush,
                               boundingBox);

                        e
                           .Graphics
                           .DrawRectangle(
                               pen,
                               boundingBox);

                        format.Alignment =
                           StringAlignment.Center;

                        format.LineAlignment =
                           StringAlignment.Center;

                        format.FormatFlags =
                           StringFormatFlags.NoWrap;

                        e.
                           Graphics
                           .DrawString(
                                compartment,
                                ColumnHeadersDefaultCellStyle.Font,
                                textBrush,
                                boundingBox,
                                format);

                        // The marker is "+" for a group with a single column and "−" for more,
                        // drawn right-aligned in the band with a larger font.
                        String text =
                           correspondingColumns
                              .Count()==1
                              ? "+"
                              : "−";

                        markerFormat.Alignment =
                           StringAlignment.Far;

                        markerFormat.LineAlignment =
                           StringAlignment.Center;

                        markerFormat.FormatFlags =
                           StringFormatFlags.NoWrap;

                        e.
                           Graphics
                           .DrawString(
                                text,
                                font,
                                textBrush,
                                boundingBox,
                                markerFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Only the top half of the header height is invalidated, the strip where bands are drawn,
        /// so they repaint at the new scroll position.
        /// </summary>
        private void FitSummariesDataGridView_Scroll(object sender, ScrollEventArgs e)
        {
            var rectangle = DisplayRectangle;
            rectangle.Height = ColumnHeadersHeight / 2;
            Invalidate(rectangle);
        }

        /// <summary>
        /// Every added column is made unsortable, so clicking a header does not reorder rows.
        /// </summary>
        private void FitSummariesDataGridView_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            e.Column.SortMode = DataGridViewColumnSortMode.NotSortable;
        }
    }
}

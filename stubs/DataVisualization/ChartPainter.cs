// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): draws a chart.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Draws a chart in chart pixels: background, titles from the top, each enabled legend against
    /// its edge, then the first chart area with its grid, series, axes, labels and axis titles in
    /// the space left.
    /// </summary>
    internal class ChartPainter
    {
        private readonly Chart chart;
        private readonly Graphics g;
        private readonly SizeF size;

        public ChartPainter(Chart chart, Graphics g)
        {
            this.chart = chart;
            this.g = g;
            size = new SizeF(chart.Width, chart.Height);
        }

        public void Paint()
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            if (chart.BackColor.A > 0)
            {
                using (var brush = new SolidBrush(chart.BackColor))
                {
                    g.FillRectangle(brush, 0, 0, size.Width, size.Height);
                }
            }

            float margin = Math.Max(2f, Math.Min(size.Width, size.Height) / 50f);
            var rest = new RectangleF(margin, margin, size.Width - 2 * margin, size.Height - 2 * margin);
            foreach (Title title in chart.Titles)
            {
                rest = PaintTitle(title, rest);
            }

            foreach (Legend legend in chart.Legends.Where(x => x.Enabled))
            {
                rest = PaintLegend(legend, rest);
            }

            if (chart.ChartAreas.Count > 0)
            {
                // Only the first chart area is drawn here, unlike the library's chart, which draws
                // every chart area.
                PaintArea(chart.ChartAreas[0], rest);
            }
        }

        private RectangleF PaintTitle(Title title, RectangleF rest)
        {
            float height = g.MeasureString(title.Text, title.Font, (int)Math.Max(1, rest.Width)).Height;
            using (var brush = new SolidBrush(title.ForeColor))
            using (var format = new StringFormat { Alignment = StringAlignment.Center })
            {
                g.DrawString(title.Text, title.Font, brush, new RectangleF(rest.X, rest.Y, rest.Width, height), format);
            }

            return new RectangleF(rest.X, rest.Y + height, rest.Width, rest.Height - height);
        }

        /// <summary>
        /// Lays the entries out in centred rows (Top, Bottom) or in a column (Left, Right), draws
        /// them, and returns the space left for the chart area.
        /// </summary>
        private RectangleF PaintLegend(Legend legend, RectangleF rest)
        {
            var items = chart.Series.Where(s => s.IsVisibleInLegend).ToList();
            if (items.Count == 0)
            {
                return rest;
            }

            float rowHeight = legend.Font.GetHeight(g) * 1.3f, symbolWidth = rowHeight * 2;
            var textWidths = items.Select(s => g.MeasureString(LegendText(s), legend.Font).Width).ToList();
            var widths = textWidths.Select(w => symbolWidth + w + rowHeight / 2).ToList();
            bool horizontal = legend.Docking == Docking.Top || legend.Docking == Docking.Bottom;

            var rows = new List<List<int>>();
            float used = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (rows.Count == 0 || !horizontal || used + widths[i] > rest.Width)
                {
                    rows.Add(new List<int>());
                    used = 0;
                }

                rows.Last().Add(i);
                used += widths[i];
            }

            float boxWidth = rows.Max(r => r.Sum(i => widths[i])), boxHeight = rows.Count * rowHeight;
            RectangleF box, left;
            switch (legend.Docking)
            {
                case Docking.Top:
                    box = new RectangleF(rest.X + (rest.Width - boxWidth) / 2, rest.Y, boxWidth, boxHeight);
                    left = RectangleF.FromLTRB(rest.Left, box.Bottom, rest.Right, rest.Bottom);
                    break;
                case Docking.Bottom:
                    box = new RectangleF(rest.X + (rest.Width - boxWidth) / 2, rest.Bottom - boxHeight, boxWidth, boxHeight);
                    left = RectangleF.FromLTRB(rest.Left, rest.Top, rest.Right, box.Top);
                    break;
                case Docking.Left:
                    box = new RectangleF(rest.X, rest.Y + (rest.Height - boxHeight) / 2, boxWidth, boxHeight);
                    left = RectangleF.FromLTRB(box.Right, rest.Top, rest.Right, rest.Bottom);
                    break;
                default:
                    box = new RectangleF(rest.Right - boxWidth, rest.Y + (rest.Height - boxHeight) / 2, boxWidth, boxHeight);
                    left = RectangleF.FromLTRB(rest.Left, rest.Top, box.Left, rest.Bottom);
                    break;
            }

            if (legend.BackColor.A > 0)
            {
                using (var brush = new SolidBrush(legend.BackColor))
                {
                    g.FillRectangle(brush, box);
                }
            }

            for (int r = 0; r < rows.Count; r++)
            {
                float x = box.X + (horizontal ? (box.Width - rows[r].Sum(i => widths[i])) / 2 : 0);
                foreach (int i in rows[r])
                {
                    var symbol = new RectangleF(x, box.Y + r * rowHeight, symbolWidth, rowHeight);
                    PaintLegendItem(items[i], legend.Font, symbol, textWidths[i]);
                    x += widths[i];
                }
            }

            return left;
        }

        private void PaintLegendItem(Series series, Font font, RectangleF symbol, float textWidth)
        {
            var item = new LegendItem(series.Name);
            var middle = new PointF(symbol.X + symbol.Width / 2, symbol.Y + symbol.Height / 2);
            if (series.ChartType == SeriesChartType.Line)
            {
                using (var pen = SeriesPen(series))
                {
                    if (pen != null)
                    {
                        g.DrawLine(pen, symbol.Left + symbol.Width * .1f, middle.Y, symbol.Right - symbol.Width * .1f, middle.Y);
                    }
                }
            }

            DrawMarker(series, middle);
            // PostPaint is raised in this stub only for legend symbol and text cells, while the
            // library's chart also raises it for the chart itself, its areas and other elements.
            RaisePostPaint(new LegendCell(LegendCellType.SeriesSymbol, item), symbol);

            var text = new RectangleF(symbol.Right, symbol.Y, textWidth, symbol.Height);
            using (var format = new StringFormat { LineAlignment = StringAlignment.Center })
            {
                g.DrawString(LegendText(series), font, Brushes.Black, text, format);
            }

            RaisePostPaint(new LegendCell(LegendCellType.Text, item), text);
        }

        private void PaintArea(ChartArea area, RectangleF rest)
        {
            Axis axisX = area.AxisX, axisY = area.AxisY;
            var (xMin, xMax, xStep) = axisX.GetRange(chart.Series.SelectMany(s => s.Points.Select(p => p.XValue)));
            var (yMin, yMax, yStep) = axisY.GetRange(chart.Series.SelectMany(s => s.Points.Select(p => p.YValues[0])));
            var xTicks = Ticks(xMin, xMax, xStep);
            var yTicks = Ticks(yMin, yMax, yStep);
            var xLabels = xTicks.Select(v => Label(v, xStep)).ToList();
            var yLabels = yTicks.Select(v => Label(v, yStep)).ToList();

            Font xFont = axisX.LabelStyle.Font, yFont = axisY.LabelStyle.Font;
            float tick = xFont.GetHeight(g) * .4f;
            float xTitleHeight = axisX.Title.Length > 0 ? axisX.TitleFont.GetHeight(g) * 1.2f : 0;
            float yTitleHeight = axisY.Title.Length > 0 ? axisY.TitleFont.GetHeight(g) * 1.2f : 0;
            float yLabelWidth = yLabels.Select(t => g.MeasureString(t, yFont).Width).DefaultIfEmpty(0).Max();
            float lastXLabel = xLabels.Select(t => g.MeasureString(t, xFont).Width).LastOrDefault();
            var plot = RectangleF.FromLTRB(rest.Left + yTitleHeight + yLabelWidth + tick, rest.Top + yFont.GetHeight(g) / 2,
                rest.Right - lastXLabel / 2, rest.Bottom - xTitleHeight - xFont.GetHeight(g) - tick);
            if (plot.Width <= 0 || plot.Height <= 0)
            {
                return;
            }

            if (area.BackColor.A > 0)
            {
                using (var brush = new SolidBrush(area.BackColor))
                {
                    g.FillRectangle(brush, plot);
                }
            }

            // Values far outside the plot are pulled in, so GDI+ never gets huge coordinates.
            float ToX(double v) => Clamp(plot.Left + (v - xMin) / (xMax - xMin) * plot.Width, plot.Left, plot.Width);
            float ToY(double v) => Clamp(plot.Bottom - (v - yMin) / (yMax - yMin) * plot.Height, plot.Top, plot.Height);

            using (var gridPen = new Pen(Color.LightGray, Math.Max(1, axisX.LineWidth / 2f)))
            {
                foreach (double v in axisX.MajorGrid.Enabled ? xTicks : new List<double>())
                {
                    g.DrawLine(gridPen, ToX(v), plot.Top, ToX(v), plot.Bottom);
                }

                foreach (double v in axisY.MajorGrid.Enabled ? yTicks : new List<double>())
                {
                    g.DrawLine(gridPen, plot.Left, ToY(v), plot.Right, ToY(v));
                }
            }

            // Every series is drawn on this one area, while the library places each series in the
            // chart area named by its ChartArea property.
            foreach (Series series in chart.Series)
            {
                PaintSeries(series, plot, ToX, ToY);
            }

            float xAxisAt = ToY(double.IsNaN(axisY.Crossing) ? yMin : axisY.Crossing);
            float yAxisAt = ToX(double.IsNaN(axisX.Crossing) ? xMin : axisX.Crossing);
            DrawLine(axisX.LineWidth, plot.Left, xAxisAt, plot.Right, xAxisAt);
            DrawLine(axisY.LineWidth, yAxisAt, plot.Top, yAxisAt, plot.Bottom);

            using (var below = new StringFormat { Alignment = StringAlignment.Center })
            using (var beside = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            {
                for (int i = 0; i < xTicks.Count; i++)
                {
                    float x = ToX(xTicks[i]);
                    DrawLine(Math.Max(1, axisX.LineWidth / 2), x, plot.Bottom, x, plot.Bottom + tick);
                    g.DrawString(xLabels[i], xFont, Brushes.Black, new PointF(x, plot.Bottom + tick), below);
                }

                for (int i = 0; i < yTicks.Count; i++)
                {
                    float y = ToY(yTicks[i]);
                    DrawLine(Math.Max(1, axisY.LineWidth / 2), plot.Left - tick, y, plot.Left, y);
                    g.DrawString(yLabels[i], yFont, Brushes.Black, new PointF(plot.Left - tick, y), beside);
                }
            }

            DrawAxisTitle(axisX, new RectangleF(plot.Left, rest.Bottom - xTitleHeight, plot.Width, xTitleHeight));
            var state = g.Save();
            g.TranslateTransform(rest.Left, plot.Bottom);
            g.RotateTransform(-90);
            DrawAxisTitle(axisY, new RectangleF(0, 0, plot.Height, yTitleHeight));
            g.Restore(state);
        }

        /// <summary>
        /// Lines are cut at the plot's edges; markers are drawn whole for points inside the plot.
        /// </summary>
        private void PaintSeries(Series series, RectangleF plot, Func<double, float> toX, Func<double, float> toY)
        {
            var points = series.Points.Select(p => double.IsNaN(p.XValue) || double.IsNaN(p.YValues[0])
                ? (PointF?)null
                : new PointF(toX(p.XValue), toY(p.YValues[0]))).ToList();
            // Only Line and Point chart types are drawn differently here; any other chart type
            // gets only the markers, unlike the library, which renders each of its many chart
            // types.
            if (series.ChartType == SeriesChartType.Line)
            {
                var state = g.Save();
                g.SetClip(plot, CombineMode.Intersect);
                using (var pen = SeriesPen(series))
                {
                    // A missing value breaks the line.
                    var run = new List<PointF>();
                    foreach (var p in points.Append(null))
                    {
                        if (p.HasValue)
                        {
                            run.Add(p.Value);
                            continue;
                        }

                        if (pen != null && run.Count > 1)
                        {
                            g.DrawLines(pen, run.ToArray());
                        }

                        run.Clear();
                    }
                }

                g.Restore(state);
            }

            var inside = RectangleF.Inflate(plot, .5f, .5f);
            foreach (var p in points.Where(p => p.HasValue && inside.Contains(p.Value)))
            {
                DrawMarker(series, p.Value);
            }
        }

        private void DrawAxisTitle(Axis axis, RectangleF box)
        {
            if (axis.Title.Length == 0)
            {
                return;
            }

            using (var format = new StringFormat { Alignment = axis.TitleAlignment, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(axis.Title, axis.TitleFont, Brushes.Black, box, format);
            }
        }

        /// <summary>
        /// A point series without a marker style shows circles; a line series shows none.
        /// </summary>
        private void DrawMarker(Series series, PointF c)
        {
            var style = series.MarkerStyle != MarkerStyle.None ? series.MarkerStyle
                : series.ChartType == SeriesChartType.Point ? MarkerStyle.Circle : MarkerStyle.None;
            float d = series.MarkerSize, r = d / 2;
            if (style == MarkerStyle.None || d <= 0)
            {
                return;
            }

            using (var brush = new SolidBrush(series.Color))
            {
                switch (style)
                {
                    case MarkerStyle.Square:
                        g.FillRectangle(brush, c.X - r, c.Y - r, d, d);
                        break;
                    case MarkerStyle.Circle:
                        g.FillEllipse(brush, c.X - r, c.Y - r, d, d);
                        break;
                    case MarkerStyle.Diamond:
                        g.FillPolygon(brush, new[]
                        {
                            new PointF(c.X, c.Y - r), new PointF(c.X + r, c.Y), new PointF(c.X, c.Y + r), new PointF(c.X - r, c.Y)
                        });
                        break;
                    case MarkerStyle.Triangle:
                        g.FillPolygon(brush, new[] { new PointF(c.X, c.Y - r), new PointF(c.X + r, c.Y + r), new PointF(c.X - r, c.Y + r) });
                        break;
                    case MarkerStyle.Cross:
                        g.FillRectangle(brush, c.X - r / 3, c.Y - r, d / 3, d);
                        g.FillRectangle(brush, c.X - r, c.Y - r / 3, d, d / 3);
                        break;
                }
            }
        }

        private void DrawLine(float width, float x1, float y1, float x2, float y2)
        {
            if (width <= 0)
            {
                return;
            }

            using (var pen = new Pen(Color.Black, width))
            {
                g.DrawLine(pen, x1, y1, x2, y2);
            }
        }

        private void RaisePostPaint(LegendCell cell, RectangleF r)
        {
            var position = new ElementPosition(r.X * 100 / size.Width, r.Y * 100 / size.Height,
                r.Width * 100 / size.Width, r.Height * 100 / size.Height);
            chart.OnPostPaint(new ChartPaintEventArgs(cell, position, new ChartGraphics(g, size)));
        }

        /// <summary>
        /// Null for a border width of zero or less, which draws no line.
        /// </summary>
        private static Pen SeriesPen(Series series)
        {
            return series.BorderWidth <= 0 ? null
                : new Pen(series.Color, series.BorderWidth) { DashStyle = (DashStyle)series.BorderDashStyle };
        }

        private static string LegendText(Series series)
        {
            return string.IsNullOrEmpty(series.LegendText) ? series.Name : series.LegendText;
        }

        private static List<double> Ticks(double min, double max, double step)
        {
            var ticks = new List<double>();
            for (double k = Math.Ceiling(min / step - 1e-9); k * step <= max + step * 1e-9; k++)
            {
                ticks.Add(k * step);
            }

            return ticks;
        }

        /// <summary>
        /// As many decimals as the label interval needs: 0.5 gives one, 20 gives none.
        /// </summary>
        private static string Label(double value, double step)
        {
            return value.ToString("F" + Math.Max(0, -(int)Math.Floor(Math.Log10(step))));
        }

        private static float Clamp(double v, float start, float length)
        {
            return (float)Math.Max(start - 10 * length, Math.Min(start + 11 * length, double.IsNaN(v) ? start : v));
        }
    }
}

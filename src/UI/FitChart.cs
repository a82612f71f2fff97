/*
 * Sets up a WinForms Chart to show kinetic fits for a list of compartments. The constructor resets
 * the chart area and legend, hooks a PostPaint handler that draws line samples into the legend,
 * and then assigns Compartments, whose setter rebuilds every series. For each compartment that
 * setter adds an observed point series and a fitted line in ObservedAndFit mode, or one residual
 * point series in Residuals mode, and after the last compartment it adds a dashed series for each
 * supported FitMetCurve. SetSeries finds a compartment's series by position, and SetMetCurve finds
 * a curve series by its Tag. UpdateScaledElements resizes fonts and line widths in proportion to
 * the chart height.
 */
using Com.Norritor.Cake.CakeApp.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

namespace Com.Norritor.Cake.CakeApp.UI
{
    public class FitChart
    {
        // With these settings selected, the font sizes and marker sizes provide
        // the best combination of fit and readability for a OfficeMax 200x150 landscape
        // graph, using PrimoPDF 2.9.5 at 100% scaling in Chrome 71. They also provide an
        // acceptable balance for other output media, after specific items are scaled in
        // UpdateScaledElements.
        public const string FontName = "Times New Roman";
        /// <summary>
        /// This is the marker size when series are created, and UpdateScaledElements later replaces
        /// it with a size scaled to the chart height.
        /// </summary>
        public const int MarkerScale = 5;

        /// <summary>
        /// Maps a compartment name to its plot colour, and the Compartments setter uses Maroon for
        /// any name not listed here.
        /// </summary>
        public static readonly Dictionary<string, Color> ColourCycle =
            new Dictionary<string, Color>
            {
                //The ratio between marker sizes, graph width and image sizes was chosen to give a
                //clearly readable output. Colours chosen to be accessible for colour-blindness by
                //avoiding red and green on their own.
                { "Parent", Color.Navy },
                { "A1", Color.Red },
                { "A2", Color.FromArgb(192, 128, 0) },
                { "A3", Color.FromArgb(245, 130, 48) },
                { "B1", Color.FromArgb(0, 192, 0) },
                { "B2", Color.FromArgb(0, 160, 160) },
                { "C1", Color.FromArgb(202, 137, 230) }
            };

        /// <summary>
        /// Holds the number of series each compartment owns, indexed by (int)Mode, so this order
        /// must match FitChartMode's numeric values, with 2 for ObservedAndFit (points plus fit)
        /// and 1 for Residuals.
        /// </summary>
        private static readonly int[] SeriesPerCompartment = { 2, 1 };

        private List<string> compartments;

        public DataModel Model { get; }

        public FitChart(
            DataModel model, Chart c, List<string> compartments, FitChartMode mode, IEnumerable<FitMetCurve> curves)
        {
            Chart = c;
            Model = model;
            Mode = mode;
            Curves = curves;

            // Clearing first leaves "Main" as the only area, which later code reaches as
            // ChartAreas[0], and likewise "Key" becomes Legends[0].
            c.ChartAreas.Clear();
            ChartArea ca = c.ChartAreas.Add("Main");
            ca.BackColor = Color.Transparent;
            ca.AxisX.MajorGrid.Enabled = false;
            ca.AxisY.MajorGrid.Enabled = false;
            ca.AxisX.TitleAlignment = StringAlignment.Far;
            ca.AxisY.TitleAlignment = StringAlignment.Far;
            ca.AxisX.Minimum = 0;
            c.Legends.Clear();
            Legend l = c.Legends.Add("Key");
            l.Docking = Docking.Bottom;
            l.BackColor = Color.Transparent;
            c.BackColor = Color.Transparent;

            // For the symbol cell of a line series in the legend, draws a horizontal line through
            // the cell's vertical middle, inset by 10% of the width at each end, in the series
            // colour and border width. For example, a cell at X 10 with width 40 gets a line from
            // 14 to 46, converted from chart-relative to absolute coordinates before drawing.
            c.PostPaint += (s, e) =>
            {
                if (!(e.ChartElement is LegendCell lc)
                    || lc.CellType != LegendCellType.SeriesSymbol)
                {
                    return;
                }

                var series = c.Series[lc.LegendItem.SeriesName];
                if (series.ChartType != SeriesChartType.Line)
                {
                    return;
                }

                Pen p = new Pen(series.Color, series.BorderWidth);
                PointF p1 = new PointF(e.Position.X + e.Position.Width * .1f,
                    e.Position.Y + e.Position.Height / 2);
                PointF p2 = new PointF(e.Position.Right - e.Position.Width * .1f,
                    e.Position.Y + e.Position.Height / 2);
                e.ChartGraphics.Graphics.DrawLine(p,
                    e.ChartGraphics.GetAbsolutePoint(p1),
                    e.ChartGraphics.GetAbsolutePoint(p2));
                p.Dispose();
            };

            // Must be set after Chart.
            Compartments = compartments;
        }

        public List<string> Compartments
        {
            get { return compartments; }
            protected set
            {
                compartments = value;
                // Clearing first means that assigning Compartments throws away every earlier
                // series, with its points and any curve series.
                Chart.Series.Clear();
                var ca = Chart.ChartAreas[0];

                foreach (string c in value)
                {
                    var colour = ColourCycle.ContainsKey(c) ?
                        ColourCycle[c] : Color.Maroon;

                    switch (Mode)
                    {
                        case FitChartMode.ObservedAndFit:
                            // With one compartment the series get the generic names "Observations"
                            // and "Fit", and with several they are named after the compartment,
                            // such as "A1" and "A1 Fit".
                            var observed = Chart.Series.Add(
                                value.Count > 1 ? c : "Observations");

                            observed.ChartType = SeriesChartType.Point;
                            observed.Color = colour;
                            observed.MarkerSize = MarkerScale;

                            var fitted = Chart.Series.Add(value.Count > 1 ?
                                c + " Fit" : "Fit");

                            fitted.ChartType = SeriesChartType.Line;
                            fitted.Color = colour;
                            // The axis titles are rewritten on each pass with the same text, built
                            // from the model's time and measurement units.
                            ca.AxisX.Title = "Time (" +
                                Model.StudyOptions.TimeUnits + ")";
                            ca.AxisY.Title = "Concentration (" +
                                Model.StudyOptions.MeasurementUnits + ")";
                            // Concentrations are drawn from zero, whereas Residuals mode sets the
                            // Y minimum to NaN for automatic scaling and makes the X axis cross at
                            // zero, so negative residuals appear below it.
                            ca.AxisY.Minimum = 0;
                            break;
                        case FitChartMode.Residuals:
                            var residual = Chart.Series.Add(
                                value.Count > 1 ? c : "Residuals");

                            residual.ChartType = SeriesChartType.Point;
                            residual.Color = colour;
                            residual.MarkerSize = MarkerScale;
                            // A single residual series needs no key, so the legend is shown only
                            // when there are several compartments.
                            Chart.Legends[0].Enabled = value.Count > 1;
                            ca.AxisX.Title = "Time (" +
                                Model.StudyOptions.TimeUnits + ")";
                            ca.AxisY.Title = "Residual (" +
                                Model.StudyOptions.MeasurementUnits + ")";
                            ca.AxisY.Crossing = 0;
                            ca.AxisY.Minimum = double.NaN;
                            break;
                    }

                    // The curve series are added once, after the last compartment's series, so
                    // that SetSeries still finds each compartment's series by index.
                    foreach (FitMetCurve curve in c == value.Last() ? Curves : Enumerable.Empty<FitMetCurve>())
                    {
                        // Only these three curve kinds get a series, and the rest are ignored, so
                        // SetMetCurve finds nothing for them.
                        switch (curve)
                        {
                            case FitMetCurve.DT1000_FFM1:
                            case FitMetCurve.DT1000_FFM_DATA:
                            case FitMetCurve.DT_DATA_FFM1:
                                var s = Chart.Series.Add(curve.GetDescription());
                                s.ChartType = SeriesChartType.Line;
                                s.Color = curve.PlotColour();
                                s.MarkerSize = MarkerScale;
                                s.BorderWidth = 1;
                                s.MarkerStyle = MarkerStyle.None;
                                s.BorderDashStyle = ChartDashStyle.Dash;
                                // The display name stored in Tag is the key that SetMetCurve
                                // matches on.
                                s.Tag = curve.DisplayCurveName();
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        public List<PointD> PrimarySeries
        {
            get
            {
                // Series 0 is the first compartment's observed or residual series, and each point
                // becomes (X, first Y value).
                return Chart.Series[0].Points.Select(dp =>
                    new PointD(dp.XValue, dp.YValues[0])).ToList();
            }
            protected set { DoSetSeries(Chart.Series[0], value); }
        }

        public Chart Chart { get; set; }

        public FitChartMode Mode { get; set; }

        private IEnumerable<FitMetCurve> Curves { get; }

        public void SetSeries(string compartment, int subIndex, List<PointD> points)
        {
            // The index is the compartment's position times the number of series per compartment,
            // plus subIndex. For example, with [Parent, A1] in ObservedAndFit mode,
            // SetSeries("A1", 1, …) gives 1*2+1 = 3, the "A1 Fit" series. The compartment must be
            // in Compartments, because IndexOf returns -1 otherwise.
            DoSetSeries(Chart.Series[compartments.IndexOf(compartment) *
                SeriesPerCompartment[(int)Mode] + subIndex], points);
        }

        public void SetMetCurve(FitMetCurve curve, List<PointD> points)
        {
            // SingleOrDefault returns null when no series carries this curve's tag, and it throws
            // if more than one does.
            var s = Chart.Series.SingleOrDefault(
                x => (x.Tag as string)?.Equals(curve.DisplayCurveName(),
                    StringComparison.InvariantCulture) ?? false);

            if (s != null)
            {
                // An empty list removes the series, so it also leaves the legend, and points must
                // not be null here because Count is read before any null check.
                if (points.Count == 0)
                {
                    Chart.Series.Remove(s);
                }
                else
                {
                    DoSetSeries(s, points);
                }
            }
        }

        private static void DoSetSeries(Series s, List<PointD> points)
        {
            s.Points.Clear();
            // Existing points are cleared first, so a null list leaves the series empty.
            points?.ForEach(point => s.Points.AddXY(point.X, point.Y));
        }

        public void UpdateScaledElements()
        {
            // The scale is relative to a 400-pixel-high chart. At 600 pixels the scale is 1.5,
            // which gives series and label fonts of 12, axis titles of 15, markers of 9, axis
            // lines of 3 and series borders of (int)2.4 = 2.
            var scale = Chart.Height / 400f;
            foreach (Series item in Chart.Series)
            {
                item.Font = new Font(FontName, 8 * scale);
                item.BorderWidth = (int)(1.6 * scale);
                item.MarkerSize = (int)(6 * scale);
            }

            foreach (Legend leg in Chart.Legends)
            {
                leg.Font = new Font(FontName, 8 * scale);
            }

            foreach (Axis a in Chart.ChartAreas[0].Axes)
            {
                a.TitleFont = new Font(FontName, 10 * scale);
                a.LabelStyle.Font = new Font(FontName, 8 * scale);
                a.LineWidth = (int)(2 * scale);
            }
        }
    }
}

/*
 * Checks how FitChart fills a WinForms Chart: the series it makes for each compartment and for
 * each metabolism curve, the axis it sets up for residuals, and the pictures the drawn chart saves
 * as PNG and as EMF for ImageGenerator's RTF. Each test builds a bare Chart, hands it to a
 * FitChart, feeds it point lists and then inspects the chart itself. Points and PointsOf convert
 * between flat x,y argument lists and PointD lists, so expected and drawn points compare directly.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms.DataVisualization.Charting;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using Com.Norritor.Cake.CakeApp.UI;
    using Xunit;

    public class FitChartTests
    {
        [Fact]
        public void PutsEachCompartmentsObservedAndFittedPointsInItsOwnSeries()
        {
            var chart = new Chart();
            var fitChart = new FitChart(new DataModel(), chart, new List<string> { "Parent", "A1" },
                FitChartMode.ObservedAndFit, new[] { FitMetCurve.DT1000_FFM1 });

            fitChart.SetSeries("Parent", 0, Points(0, 100, 7, 50));
            fitChart.SetSeries("A1", 1, Points(0, 0, 3, 12, 7, 20));
            fitChart.SetMetCurve(FitMetCurve.DT1000_FFM1, Points(0, 0, 7, 30));

            Assert.Equal(new[] { "Parent", "Parent Fit", "A1", "A1 Fit", "DT50 = 1000; ffm = 1" },
                chart.Series.Select(s => s.Name));
            // The second SetSeries argument chooses the series. Index 0 put Parent's two points on
            // "Parent", and index 1 put A1's three points on "A1 Fit". That gives counts of 2, 0,
            // 0 and 3, with 2 for the curve.
            Assert.Equal(new[] { 2, 0, 0, 3, 2 }, chart.Series.Select(s => s.Points.Count));
            Assert.Equal(Points(0, 100, 7, 50), fitChart.PrimarySeries);
            Assert.Equal(Points(0, 0, 3, 12, 7, 20), PointsOf(chart.Series["A1 Fit"]));
            var area = Assert.Single(chart.ChartAreas);
            Assert.Equal("Concentration (%)", area.AxisY.Title);
            Assert.Equal(0, area.AxisY.Minimum);

            // An empty point list removes the curve's series, leaving the four compartment series.
            fitChart.SetMetCurve(FitMetCurve.DT1000_FFM1, new List<PointD>());

            Assert.Equal(4, chart.Series.Count);
        }

        [Fact]
        public void ResidualAxisRangesOverNegativeResiduals()
        {
            var chart = new Chart { Width = 300, Height = 200 };
            var fitChart = new FitChart(new DataModel(), chart, new List<string> { "Parent" },
                FitChartMode.Residuals, Enumerable.Empty<FitMetCurve>());
            // All three residuals are negative (−2, −4, −1), so any marker that shows at all lies
            // below zero; in Residuals mode the legend is switched off.
            fitChart.SetSeries("Parent", 0, Points(1, -2, 3, -4, 7, -1));

            Assert.False(chart.Legends[0].Enabled);
            using (var stream = new MemoryStream())
            {
                chart.SaveImage(stream, ImageFormat.Png);
                using (var picture = new Bitmap(stream))
                {
                    // The navy residual markers are drawn only if the axis reaches below zero.
                    Assert.Contains(Enumerable.Range(0, 300 * 200), i =>
                        picture.GetPixel(i % 300, i / 300).ToArgb() == Color.Navy.ToArgb());
                }
            }
        }

        [Fact]
        public void SavesThePictureAsPngAndAsAMetafileForTheReport()
        {
            var chart = new Chart();
            var fitChart = new FitChart(new DataModel(), chart, new List<string> { "Parent" },
                FitChartMode.ObservedAndFit, Enumerable.Empty<FitMetCurve>())
                { Chart = { Width = 600, Height = 400 } };
            fitChart.SetSeries("Parent", 1, Points(0, 100, 7, 50, 14, 25));
            // The initialiser sets the size through fitChart.Chart, which is the chart passed in,
            // so the saved PNG must come out at 600 by 400.
            fitChart.UpdateScaledElements();

            using (var png = new MemoryStream())
            {
                chart.SaveImage(png, ImageFormat.Png);
                using (var picture = Image.FromStream(png))
                {
                    Assert.Equal(new Size(600, 400), picture.Size);
                }
            }

            // Both the dual and the plain EMF formats must give a stream that GetImageRtf wraps as
            // an emfblip picture.
            foreach (var format in new[] { ChartImageFormat.EmfDual, ChartImageFormat.Emf })
            {
                using (var emf = new MemoryStream())
                {
                    chart.SaveImage(emf, format);
                    string rtf = ImageGenerator.GetImageRtf(emf);
                    // The picture's hex data follows the first space of the RTF. Each byte takes
                    // two hex characters, so byte 40 starts at character 80.
                    string hex = rtf.Substring(rtf.IndexOf(' ') + 1);

                    Assert.StartsWith(@"{\pict\emfblip", rtf);
                    // The header record (type 1) with the " EMF" signature at byte 40.
                    Assert.Equal("01000000", hex.Substring(0, 8));
                    Assert.Equal("20454D46", hex.Substring(80, 8));
                }
            }
        }

        private static List<PointD> Points(params double[] xy)
        {
            // Pairs consecutive values: Points(0, 100, 7, 50) gives (0, 100) and (7, 50); an odd
            // trailing value is dropped by the integer halving.
            return Enumerable.Range(0, xy.Length / 2).Select(i => new PointD(xy[2 * i], xy[2 * i + 1])).ToList();
        }

        private static List<PointD> PointsOf(Series series)
        {
            // Reads only the first Y value of each data point, which is enough for the
            // single-valued series compared here.
            return series.Points.Select(p => new PointD(p.XValue, p.YValues[0])).ToList();
        }
    }
}

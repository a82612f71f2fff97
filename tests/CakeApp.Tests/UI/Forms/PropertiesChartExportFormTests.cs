/*
 * Checks the chart copy that the export form builds for both saving and copying, which the test
 * gets through the Call helper instead of through a file dialog or the clipboard. It builds a
 * small line chart, checks that the copy keeps its area, legend, series style and points, and then
 * changes the legend box and the size slider to get a second copy. It then checks that neither
 * copy changed the chart it came from.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.UI.Forms
{
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;
    using Com.Norritor.Cake.CakeApp.UI.Forms;
    using Xunit;
    using static Com.Norritor.Cake.CakeApp.Tests.UI.Dialogs;

    public class PropertiesChartExportFormTests
    {
        /// <summary>
        /// The copy that both the save and the copy buttons export; they end in a file dialog
        /// and the clipboard, so the test takes the copy itself.
        /// </summary>
        private static Chart CopyAndFormat(PropertiesChartExportForm form) => (Chart)Call(form, "CopyAndFormatChart");

        [Fact]
        public void CopiesTheChartsContentAtTheChosenSizeWithOrWithoutItsLegend()
        {
            // The source gets a transparent background so the last asserts can show that the
            // copy's white background was not written back to it.
            var chart = new Chart { BackColor = Color.Transparent };
            chart.ChartAreas.Add("Main").AxisY.Minimum = 0;
            chart.Legends.Add("Key");
            var series = chart.Series.Add("Fit Parent");
            series.ChartType = SeriesChartType.Line;
            series.Color = Color.Navy;
            series.Points.AddXY(0, 100);
            series.Points.AddXY(7, 48.5);

            using (var form = new PropertiesChartExportForm(chart))
            {
                var copy = CopyAndFormat(form);

                // With the form's starting settings, the copy is 600 by 400.
                Assert.Equal(new Size(600, 400), copy.Size);
                Assert.Equal(Color.White, copy.BackColor);
                Assert.Equal(0, copy.ChartAreas["Main"].AxisY.Minimum);
                Assert.Single(copy.Legends);
                var copied = Assert.Single(copy.Series);
                Assert.Equal(SeriesChartType.Line, copied.ChartType);
                Assert.Equal(Color.Navy, copied.Color);
                // Each point is flattened into an x, y pair, so the two points give 0, 100, 7 and
                // 48.5 in order.
                Assert.Equal(new[] { 0, 100, 7, 48.5 }, copied.Points.SelectMany(p => new[] { p.XValue, p.YValues[0] }));

                Find<CheckBox>(form, "legendCheckBox").Checked = false;
                // With the slider at 0, the next copy is 300 by 200, half the starting size in
                // each direction.
                Find<TrackBar>(form, "imageSizeTrackBar").Value = 0;
                copy = CopyAndFormat(form);

                Assert.Equal(new Size(300, 200), copy.Size);
                Assert.Empty(copy.Legends);
                Assert.Single(copy.Series);
            }

            // The legend was dropped only from the copy, and the source keeps its transparent
            // background.
            Assert.Equal(Color.Transparent, chart.BackColor);
            Assert.Single(chart.Legends);
        }
    }
}

/*
 * Builds RTF reports from a captured fit and loads them into a WinForms RichTextBox, so the checks
 * run on the control's plain text rather than the raw RTF. A fixed date provider makes the
 * generated-date line predictable. One test wraps a step report and the sequence footer, then
 * checks the embedded pictures, header lines and table rows. The other checks the header of a
 * sequence built with no initial state.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model.Reports
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Model.Reports;
    using Com.Norritor.Cake.CakeApp.UI;
    using Xunit;

    public class ReportGeneratorTests
    {
        /// <summary>
        /// Passed to WrapReport so that the generated-date line always reads the same.
        /// </summary>
        private class FixedDate : IDateTimeProvider
        {
            public DateTime GetCurrentDateTime() => new DateTime(2024, 5, 17);
        }

        [Fact]
        public void AdvancedStepReportWithChartsLoadsInARichTextBox()
        {
            var model = CapturedFits.ParentA1Model();
            var sequence = CapturedFits.ParentA1Sequence(model);
            var step = sequence.Steps[0];
            // The invariant culture gives dot decimal separators, which the number patterns below
            // depend on.
            var generator = new ReportGenerator(model, sequence.InitialModelState, step, sequence.Options, CultureInfo.InvariantCulture);

            var naked = generator.GenerateRtf(true, true, IndividualChartOptions.FinalOnly, new[] { FitMetCurve.DT1000_FFM1 });
            // The step body and the sequence footer are joined first, and WrapReport then adds the
            // surrounding frame around the whole text.
            var rtf = ReportGenerator.WrapReport(naked + ReportGenerator.GetSequenceFooter(sequence), sequence, model, "OFFICIAL", CultureInfo.InvariantCulture, new FixedDate());

            // Main and residual charts, then both again for each of the two compartments.
            Assert.Equal(6, Regex.Matches(rtf, @"\\pict\\emfblip").Count);
            // Setting Rtf makes the control parse the document; Text then returns its plain-text
            // content.
            using (var box = new RichTextBox())
            {
                box.Rtf = rtf;
                var text = box.Text;
                Assert.Contains("Study: Soil study", text);
                Assert.Contains("Report generated: Friday, 17 May 2024", text);
                Assert.Contains("Fit step: Final", text);
                // Cells may or may not be separated in the text, so the patterns allow both.
                // Reference table: internal and exported names.
                Assert.Matches(@"A1\s*M1", text);
                Assert.Matches(@"f_Parent_to_A1\s*0\.5000\s*0\s*1\.000\s*No", text);
                // Estimated values with the confidence intervals of the advanced report.
                Assert.Matches(@"k_A1\s*0\.043\s*0\.001\s*7\.49E-009\s*0\.040\s*0\.045\s*0\.039\s*0\.046", text);
                Assert.Matches(@"A1\s*2\.60\s*3\.00", text);
                Assert.Matches(@"A1\s*16\.3\s*54\.0", text);
                Assert.Matches(@"A1\s*0\.9977\s*0\.9976", text);
                Assert.Matches(@"f_Parent_to_A1\s*-0\.2618\s*-0\.6317\s*-0\.3022\s*1\.000\s*0\.7770", text);
                // Here the last figure is the second minus the third: 16.80 - 17.42 ≈ -0.62, which
                // matches -0.6168 before rounding.
                Assert.Matches(@"28\.00\s*16\.80\s*17\.42\s*-0\.6168", text);
                Assert.Contains("running on R version 4.2.2", text);
            }
        }

        [Fact]
        public void ASequenceWithNoInitialStateHasAHeader()
        {
            var sequence = new CompletedFitSequence("Soil A (NAFTA Process)", CapturedFits.ParentA1Model(), 0, null, new FitOptions(), "R", "1.0");

            // Even with null in place of an initial state, the header still lists the solver
            // option section.
            Assert.Contains("Extra Solver Option", ReportGenerator.GetSequenceHeader(sequence, CultureInfo.InvariantCulture));
        }
    }
}

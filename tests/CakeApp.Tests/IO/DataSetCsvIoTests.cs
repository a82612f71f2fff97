/*
 * Tests how DataSetCsvIo reads a delimited file into a data set. Headers are matched through
 * aliases and the names users see, and a file without a header takes time and then the
 * compartments in order. Numbers are read with the local culture or the invariant one, and the
 * data set is named after the file, with a number added when that name is taken. Each failed check
 * throws a DatasetValidationException with a fixed message.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.IO
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Com.Norritor.Cake.CakeApp.IO;
    using Com.Norritor.Cake.CakeApp.Model;
    using Com.Norritor.Cake.CakeApp.Utilities;
    using Xunit;

    public class DataSetCsvIoTests
    {
        [Fact]
        public void HeadersTurnIntoTheNamesTheGridShows()
        {
            var names = new Dictionary<string, string> { { "Parent", "Parent" }, { "A1", "M1" } };

            // The leading space is ignored, and "Metabolite", in a model with this one metabolite,
            // becomes its shown name M1.
            Assert.Equal("M1", DataSetCsvIo.DeAlias(" Metabolite", names));
            // An internal name becomes the name the user gave it, and an unknown header is left as
            // it is.
            Assert.Equal("M1", DataSetCsvIo.DeAlias("A1", names));
            Assert.Equal("Time (days)", DataSetCsvIo.DeAlias("Time (days)", names));
        }

        [Fact]
        public void AHeaderNamesTheColumnsThroughAliasesAndExportedNames()
        {
            var model = ModelWithMetabolite();
            // This file is separated by semicolons and has the headers M1, T and p, taken as the
            // metabolite, time and Parent. The ";;" row is skipped and NA reads as NaN.
            var dataSet = Read(model, "M1;T;p\r\n3;0;100\r\n;;\r\nNA;7;50.5\r\n");
            model.Data.Add(dataSet);

            Assert.Equal("Soil A", dataSet.Name);
            // The first data set was added to the model just before, so a second file with the
            // same name becomes "Soil A (2)".
            Assert.Equal("Soil A (2)", Read(model, "T,P\n0,100\n").Name);
            Assert.Equal(new[] { 0.0, 7.0 }, dataSet.Data.Select(x => x.Time));
            Assert.Equal(new[] { 100, 50.5 }, dataSet.Data.Select(x => x.GetValue("Parent")));
            Assert.Equal(new[] { 3, double.NaN }, dataSet.Data.Select(x => x.GetValue("A1")));
        }

        [Fact]
        public void AFileWithoutHeaderTakesTimeThenTheCompartmentsInOrder()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // This file is tab-separated with no header, so the columns are time, Parent and
                // A1, and the empty last field of the first row reads as NaN.
                var dataSet = Read(ModelWithMetabolite(), "0\t100\t\n14\t20\t30\n");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // Under de-DE, "100,5" in a file separated by semicolons reads as 100.5.
                var decimalComma = Read(ModelWithMetabolite(), "0;100,5;1\n");

                Assert.Equal(new[] { 0.0, 14 }, dataSet.Data.Select(x => x.Time));
                Assert.Equal(new[] { 100.0, 20 }, dataSet.Data.Select(x => x.GetValue("Parent")));
                Assert.Equal(new[] { double.NaN, 30 }, dataSet.Data.Select(x => x.GetValue("A1")));
                Assert.Equal(100.5, decimalComma.Data.Single().GetValue("Parent"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData(" \r\n\n", "File is empty or consists of only whitespaces.")]
        [InlineData("Time Parent\n0 100\n", "Data in file is not in a valid format. Data should be separated by either comma(,), tab, or semicolon(;).")]
        [InlineData("Time,Parent\n0,100\n7\n", "File contains inconsistent number of columns.")]
        [InlineData("Soil,Soil\n0,100\n", "File contains duplicate header names.")]
        [InlineData("Time,Soil\n,\n", "Given header is not valid.")]
        [InlineData("Time,Parent\n,\nNA,NA\n", "File consists of field header but no data.")]
        public void TheFirstFailedCheckStopsTheImportWithItsDescription(string content, string message)
        {
            // Each row of the theory triggers one check, and the exception's message must equal
            // that check's text.
            Assert.Equal(message, Assert.Throws<DatasetValidationException>(() => Read(ModelWithMetabolite(), content)).Message);
        }

        /// <summary>
        /// Parent with the metabolite A1, which the user named M1.
        /// </summary>
        private static DataModel ModelWithMetabolite()
        {
            var model = new DataModel();
            model.DefaultTopology.ParentCompartments[0].AddMetabolite(new Compartment("A1", new CompModel(ModelType.SFO, false)));
            model.ComponentNameMap["Parent"] = "Parent";
            model.ComponentNameMap["A1"] = "M1";
            return model;
        }

        private static DataSet Read(DataModel model, string content)
        {
            // Each file gets its own random folder so that its name can always be "Soil A.csv",
            // which gives the data set its name. The folder is removed once the file has been
            // read.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var path = Path.Combine(folder, "Soil A.csv");
                File.WriteAllText(path, content);
                return DataSetCsvIo.Read(model, model.DefaultTopology, path);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

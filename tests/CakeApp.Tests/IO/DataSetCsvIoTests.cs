namespace Com.Norritor.Cake.CakeApp.Tests.IO
{
    using System.Collections.Generic;
    using Com.Norritor.Cake.CakeApp.IO;
    using Xunit;

    public class DataSetCsvIoTests
    {
        [Fact]
        public void HeadersTurnIntoTheNamesTheGridShows()
        {
            var names = new Dictionary<string, string> { { "Parent", "Parent" }, { "A1", "M1" } };

            Assert.Equal("Time", DataSetCsvIo.DeAlias("T", names));
            Assert.Equal("M1", DataSetCsvIo.DeAlias(" Metabolite", names));
            Assert.Equal("M1", DataSetCsvIo.DeAlias("A1", names));
            Assert.Equal("Parent", DataSetCsvIo.DeAlias("P", names));
            Assert.Equal("Time (days)", DataSetCsvIo.DeAlias("Time (days)", names));
        }
    }
}

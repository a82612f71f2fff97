/*
 * Tests that StudyReader builds a DataModel from a study's text, accepting older versions and
 * refusing newer versions or malformed input. The Read helper feeds each line in order through
 * ReadLine and then calls Complete once, the same sequence a file read would use.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.IO
{
    using System;
    using System.IO;
    using Com.Norritor.Cake.CakeApp.IO;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class StudyReaderTests
    {
        /// <summary>
        /// Returns the model the reader filled, so each test can check the result or catch the
        /// exception raised while reading or completing.
        /// </summary>
        private static DataModel Read(params string[] lines)
        {
            var model = new DataModel();
            var reader = new StudyReader(model);
            foreach (var line in lines)
            {
                reader.ReadLine(line);
            }

            reader.Complete();
            return model;
        }

        [Fact]
        public void ReadsAFileFromAnOlderVersionAndRefusesOneFromANewerVersion()
        {
            var model = Read("Version=0.9 (Release)", "[StudyOptions]", "Name=Old", "[DataSet]", "Observation=2;Parent=NA");

            Assert.Equal("Old", model.StudyOptions.Name);
            // An "NA" value reads back as NaN.
            Assert.True(double.IsNaN(model.Data[0].Data[0].GetValue("Parent")));
            // A version that is too new raises InvalidOperationException. Malformed text raises
            // InvalidDataException instead.
            Assert.Contains("Version mismatch", Assert.Throws<InvalidOperationException>(() => Read("Version=999.0 (Release)")).Message);
        }

        [Fact]
        public void RefusesTextThatIsNoStudy()
        {
            Assert.Throws<InvalidDataException>(() => Read("Time,Parent", "0,100"));
            Assert.Throws<InvalidDataException>(() => Read("Version=release"));
            Assert.Contains("line 2", Assert.Throws<InvalidDataException>(() => Read("Version=0.9", "Name=No section")).Message);
            Assert.Contains("line 3", Assert.Throws<InvalidDataException>(() => Read("Version=0.9", "[Plot]", "[DataSet]")).Message);
        }
    }
}

/*
 * Tests that observations sort by time and that every value starts as NaN, even for names the
 * observation was not created with.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class ObservationTests
    {
        [Fact]
        public void ObservationsSortByTimeAndStartWithoutValues()
        {
            var names = new[] { "Parent", "A1" };
            var list = new List<Observation> { new Observation(14, names), new Observation(0, names), new Observation(3, names) };

            // Sort uses the observations' own comparison, which orders them by Time.
            list.Sort();

            Assert.Equal(new[] { 0d, 3d, 14d }, list.Select(x => x.Time));
            Assert.True(double.IsNaN(list[0].GetValue("A1")));
            // B1 was not among the names given, yet reading it gives NaN rather than an error.
            Assert.True(double.IsNaN(list[0].GetValue("B1")));
        }
    }
}

/*
 * Round-trip tests for the study file format. Each test builds a DataModel, writes it with
 * StudyWriter to a temporary file, reads it back with StudyReader into a fresh model, and then
 * checks selected values. Reopen also requires that the reopened model writes out the exact same
 * text as the original. That check catches any field lost or changed even when no assert names it.
 * The tests cover study and fit options, data sets with groups and their topologies, and completed
 * fit sequences with their results.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.IO;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class StudyWriterTests
    {
        /// <summary>
        /// The text holds CRLF, a literal backslash-n, the characters '=', ';' and brackets,
        /// non-ASCII symbols, quotes, a CJK character and a trailing tab. Any value set to it must
        /// survive whatever escaping the format uses.
        /// </summary>
        private const string Text = "Line 1\r\nLine 2 \\n = ; [x] ‰ µg/L \"ü\" 中\t";

        /// <summary>
        /// Saves the study to a file, opens it in a new model and checks that the reopened study
        /// is saved as the same text.
        /// </summary>
        private static DataModel Reopen(DataModel model)
        {
            // GetTempFileName creates an empty file. The finally block deletes it whether writing,
            // reading or the assert fails.
            var path = Path.GetTempFileName();
            try
            {
                StudyWriter.WriteFile(path, model);
                var copy = new DataModel();
                StudyReader.ReadFile(path, copy);
                // This compares the text written from each model, not the models themselves. It
                // holds only if writing is deterministic and reading then writing gives back every
                // value.
                Assert.Equal(new StudyWriter(model).Write(), new StudyWriter(copy).Write());
                return copy;
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void KeepsStudyAndFitOptionsWithAnyTextAndExactNumbers()
        {
            var model = new DataModel();
            // The chained assignment puts the same awkward text in all three fields.
            model.StudyOptions.Name = model.StudyOptions.Description = model.StudyOptions.Comments = Text;
            // A trailing backslash must not be taken as an escape for whatever follows it when
            // read back.
            model.StudyOptions.SecurityClassifier = "Confidential\\";
            model.StudyOptions.MeasurementUnits = "‰";
            // Milliseconds and a Local kind are set so that the date must come back at full
            // precision to pass the equality check.
            model.StudyOptions.Date = new DateTime(2021, 2, 3, 4, 5, 6, 789, DateTimeKind.Local);
            model.StudyOptions.IndividualCharts = IndividualChartOptions.FinalOnly;
            model.FitOptions.OptimiserType = OptimiserType.MCMC;
            // 0.1 + 0.2 is 0.30000000000000004 as a double, so this only passes if numbers are
            // written in a form that reads back to the identical double.
            model.FitOptions.ConvergenceTolerance = 0.1 + 0.2;
            // A negative seed checks that signed integers round-trip.
            model.FitOptions.McmcRandomSeed = -7;
            model.FitOptions.UseExtraSolver = ExtraSolverOptions.UseAlways;
            model.ComponentNameMap["A1"] = Text;

            var copy = Reopen(model);

            Assert.Equal(Text, copy.StudyOptions.Comments);
            Assert.Equal("Confidential\\", copy.StudyOptions.SecurityClassifier);
            Assert.Equal(model.StudyOptions.Date, copy.StudyOptions.Date);
            Assert.Equal(0.1 + 0.2, copy.FitOptions.ConvergenceTolerance);
            Assert.Equal(-7, copy.FitOptions.McmcRandomSeed);
            Assert.Equal(Text, copy.ComponentNameMap["A1"]);
            // A model that never set the classifier must read back null, not an empty string.
            Assert.Null(Reopen(new DataModel()).StudyOptions.SecurityClassifier);
        }

        [Fact]
        public void KeepsDataSetsAndGroupsWithTheirTopologies()
        {
            var model = new DataModel();
            // Only the first set is named. The second keeps the name the constructor gives it,
            // checked later as "Data Set 1".
            model.Data.AddRange(new[] { new DataSet(model) { Name = Text }, new DataSet(model) });
            // A time of 1/3 has no short decimal form, so it tests exact round-tripping. Only
            // Parent gets a value; A1 stays unset.
            var observation = new Observation(1.0 / 3, new[] { "Parent", "A1" });
            // 1e-300 is near the smallest normal double, so its exponent must be written in full.
            observation.SetValue("Parent", 1e-300);
            model.Data[0].Data.Add(observation);
            // The third shared scheme is used, so the reader must resolve it back to the same
            // instance.
            var group = new DataGroup(Text, DataGroupColorSchemes.ColorSchemes.ElementAt(2));
            model.DataGroups.Add(group);
            // Only the second data set is assigned to the group. The first must come back
            // ungrouped.
            model.DataGroupToTopologyDictionary[group] = new Topology();
            model.DataGroupAssignments[model.Data[1]] = group;
            // This is entry 0 of the group's own topology, which is the one that is changed below.
            var parent = model.GetTopology(group).ParentCompartments[0];
            var a1 = new Compartment("A1", new CompModel(ModelType.DFOP, false)) { ExportedName = Text, HasSink = false };
            var a2 = new Compartment("A2", new CompModel(ModelType.SFO, false));
            parent.AddMetabolite(a1);
            a1.AddMetabolite(a2);
            parent.FlowFractions[a1].InitialValue = 0.25;
            parent.HasSink = false;
            // An implicit parameter with a null second argument checks that both the flag and the
            // null survive.
            a1.Model.Parameters[ModelParameterNames.g] = new ModelParam(0.7, null, 1, true) { IsImplicit = true };
            // Entry 3 of the same topology is the one holding a tb parameter. Its upper limit of
            // 12 is checked after reopening.
            model.GetTopology(group).ParentCompartments[3].Model.Parameters[ModelParameterNames.tb].UpperLimit = 12;

            var copy = Reopen(model);

            Assert.Equal(new[] { Text, "Data Set 1" }, copy.Data.Select(x => x.Name));
            Assert.Equal(1.0 / 3, copy.Data[0].Data[0].Time);
            Assert.True(double.IsNaN(copy.Data[0].Data[0].GetValue("A1")));
            var copyGroup = copy.DataGroups.Single();
            // Same, not Equal: the reader must return the shared scheme object rather than build a
            // new one.
            Assert.Same(DataGroupColorSchemes.ColorSchemes.ElementAt(2), copyGroup.ColorScheme);
            Assert.Same(copyGroup, copy.DataGroupAssignments[copy.Data[1]]);
            Assert.False(copy.DataGroupAssignments.ContainsKey(copy.Data[0]));
            var topology = copy.GetTopology(copyGroup);
            // The group gets its own topology object on reading, distinct from the default one.
            Assert.NotSame(copy.DefaultTopology, topology);
            // Entry 4 reports the A1 and A2 metabolites that were added under entry 0. Entry 2,
            // below, holds the flow fraction to the same A1 object.
            Assert.Equal(new[] { "Parent", "A1", "A2" }, topology.ParentCompartments[4].Names);
            var copyA1 = topology.ParentCompartments[0].Metabolites.Single();
            Assert.Equal(ModelType.DFOP, copyA1.Model.Type);
            Assert.Equal(0.25, topology.ParentCompartments[2].FlowFractions[copyA1].InitialValue);
            Assert.Equal(12, topology.ParentCompartments[3].Model.Parameters[ModelParameterNames.tb].UpperLimit);
        }

        [Fact]
        public void KeepsCompletedFitsWithTheirResults()
        {
            var model = new DataModel();
            model.Data.Add(new DataSet(model));
            var parent = model.DefaultTopology.ParentCompartments[0];
            parent.AddMetabolite(new Compartment("A1", new CompModel(ModelType.SFO, false)));
            // The arguments are the name, model, data set index, starting compartment, options, R
            // version and generating program version.
            var sequence = new CompletedFitSequence("Data Set 1 (SFO) with OLS", model, 0, parent, new FitOptions(), "R version 4.2.2", "1.0 (Release)");
            model.CompletedFits.Add(sequence);
            // The null compartment and null R version must come back as null, as checked below.
            model.CompletedFits.Add(new CompletedFitSequence("Data Set 1 (NAFTA Process)", model, 0, null, new FitOptions(), null, "0.9 (Release)"));
            var results = new FitResults(ModelType.SFO, "Final", model.Data[0], false, new[] { "A1" })
            {
                // The nested initializer sets the existing Chi2 object's members rather than
                // replacing it.
                Chi2 = { Error = 4.5, Parameters = 3, DegreesOfFreedom = 5 },
                ErrorMessage = Text,
                UsedExtraSolver = true,
                DfopParametersHaveBeenTransformed = true
            };
            results.ModelTimes.AddRange(new[] { 0, 0.5, 1 });
            results.FittedMeans["k_Parent"] = 0.1 + 0.2;
            // A NaN t-test and a positive infinity point below check that non-finite values
            // round-trip.
            results.FittedTTests["k_Parent"] = double.NaN;
            results.ParamCorrelations["k_Parent"] = new Dictionary<string, double> { { "Parent_0", -0.25 } };
            results.Initials["f_Parent_to_A1"] = new ModelParam(0.5, 0, 1) { IsImplicit = true };
            results.ExtraDataResults["DT1000"] = new List<PointD> { new PointD(1, 2), new PointD(3, double.PositiveInfinity) };
            var compartmentResults = new CompartmentResults("A1", Text) { Dt50 = 6.93, Chi2 = { Error = 12 } };
            compartmentResults.Times.AddRange(new double[] { 0, 7 });
            compartmentResults.Modelled.AddRange(new[] { 0, 1.5, 2 });
            results.DataResults["A1"] = compartmentResults;
            // The fourth argument true marks this step as an EPA fit, which the assert on Steps[0]
            // checks.
            sequence.Steps.Add(new FitResults(ModelType.SFO, "Parent", model.Data[0], true, new string[0]));
            sequence.Steps.Add(results);

            var copy = Reopen(model);

            var copySequence = copy.CompletedFits[0];
            Assert.Equal("1.0 (Release)", copySequence.GeneratorCakeVersion);
            Assert.Same(copy, copySequence.Model);
            Assert.Equal(new[] { "Parent", "A1" }, copySequence.InitialModelState.Names);
            Assert.Null(copy.CompletedFits[1].InitialModelState);
            Assert.Null(copy.CompletedFits[1].RVersion);
            Assert.True(copySequence.Steps[0].IsEpaFit);
            var copyResults = copySequence.Steps[1];
            Assert.True(copyResults.Final);
            Assert.True(copyResults.DfopParametersHaveBeenTransformed);
            Assert.Equal(0.1 + 0.2, copyResults.FittedMeans["k_Parent"]);
            Assert.Equal(new[] { new PointD(1, 2), new PointD(3, double.PositiveInfinity) }, copyResults.ExtraDataResults["DT1000"]);
            // The mapping for A1 comes back as the display name passed to CompartmentResults.
            Assert.Equal(Text, copyResults.ModelMapping["A1"]);
            // GetFit yields the compartment's Modelled values as the Y coordinates.
            Assert.Equal(new[] { 0, 1.5, 2 }, copyResults.GetFit("A1").Select(x => x.Y));
            Assert.Equal(12, copyResults.DataResults["A1"].Chi2.Error);
        }
    }
}

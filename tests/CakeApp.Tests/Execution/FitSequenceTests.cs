/*
 * Tests FitSequence with a recording controller standing in for R. Each reply passed to the
 * controller completes the current step. The sequence then sends the next step's script, built
 * from the values fitted so far, and raises started and complete events with a zero-based index
 * and a total. Stop and R's exit both end the sequence before any further script is sent.
 */
namespace Com.Norritor.Cake.CakeApp.Tests.Execution
{
    using System.Collections.Generic;
    using System.Linq;
    using Com.Norritor.Cake.CakeApp.Execution;
    using Com.Norritor.Cake.CakeApp.Model;
    using Xunit;

    public class FitSequenceTests
    {
        /// <summary>
        /// Wraps the parameter lines in the start and end markers and the table heading that the
        /// step's parser reads as R's output.
        /// </summary>
        private static string Output(string parameters) =>
            "<FIT IS STARTING>\nOptimised parameters:\n Estimate\n" + parameters + "\n\n<FIT IS COMPLETE>";

        /// <summary>
        /// The parent here has no sink, and the data set is empty, so only the scripts and events
        /// are checked. The events are recorded with 1-based step numbers.
        /// </summary>
        private static FitSequence StartSequence(RecordingRController controller, List<string> events)
        {
            var parent = FitStepTests.ParentWithMetabolite();
            parent.HasSink = false;
            var sequence = new FitSequence(parent);
            sequence.FitStepStarted += (s, step, index, total) => events.Add($"started {index + 1}/{total} {step.Name()}");
            sequence.FitStepComplete += (s, step, index, total) => events.Add($"complete {index + 1}/{total}");
            sequence.FitComplete += (s, e) => events.Add("sequence complete");
            var names = new Dictionary<string, string> { { "Parent", "Parent" }, { "A1", "M1" } };
            sequence.StartFitting(controller, new DataSet(new DataModel()), new FitOptions(), names);
            return sequence;
        }

        [Fact]
        public void StepsFitTheParentAloneThenTheMetaboliteWithTheParentFixedThenBoth()
        {
            var sequence = new FitSequence(FitStepTests.ParentWithMetabolite());

            // There are three steps: the parent to a sink, the metabolite with the parent held
            // fixed, and a final step where both are fitted; only the last one is marked Final.
            Assert.Equal(
                new[] { "Parent:FIT_TO_SINK", "Parent:FIXED A1:FIT", "Parent:FIT A1:FIT" },
                sequence.FitSteps.Select(x => string.Join(" ", x.Instructions.Select(i => i.Key + ":" + i.Value))));
            Assert.Equal(new[] { false, false, true }, sequence.FitSteps.Select(x => x.Final));
        }

        [Fact]
        public void EachStepStartsFromTheValuesFittedBeforeIt()
        {
            var controller = new RecordingRController();
            var events = new List<string>();
            var sequence = StartSequence(controller, events);

            // The parent without a sink is fitted alone: the left-out metabolite's share goes to
            // a pseudo sink, which R must see as a sink.
            Assert.Contains("model<-CakeModel(Parent=list(type=\"SFO\", sink=TRUE))", controller.Sent[0]);
            controller.Reply(Output("Parent_0 98.5\nk_Parent 0.2"));

            // The second step takes k_Parent and Parent's initial 98.5 from the first reply and
            // holds k_Parent fixed. The metabolite, which has no fitted value yet, starts at 0.
            Assert.Contains("params.ini<-c(k_Parent=0.2,", controller.Sent[1]);
            Assert.Contains("state.ini<-c(Parent=98.5,A1=0)", controller.Sent[1]);
            Assert.Contains("fixed_parms<-c(\"k_Parent\")", controller.Sent[1]);
            controller.Reply(Output("k_A1 0.03"));

            // With every metabolite in the step the parent has no sink again, so its only
            // fraction is implied and not sent.
            Assert.Contains("params.ini<-c(k_Parent=0.2,k_A1=0.03)", controller.Sent[2]);
            Assert.Contains("sink=FALSE", controller.Sent[2]);
            Assert.Contains("fixed_parms<-c()", controller.Sent[2]);
            // Progress is 2/3 because two of the three steps have completed at this point.
            Assert.Equal(2f / 3, sequence.Progress, 3);
            controller.Reply(Output("k_Parent 0.21"));

            Assert.Equal(
                new[] { "started 1/3 Parent", "complete 1/3", "started 2/3 A1", "complete 2/3", "started 3/3 Final", "complete 3/3", "sequence complete" },
                events);
            Assert.False(sequence.Running);
            // The final reply also updates the sequence's initial values, so a later run would
            // start from 0.21.
            Assert.Equal(0.21, sequence.InitialValues["k_Parent"]);
        }

        [Fact]
        public void StopLeavesTheRestOfTheSequenceUnstarted()
        {
            var controller = new RecordingRController();
            var events = new List<string>();
            var sequence = StartSequence(controller, events);

            // Stop is called while the first step is still waiting. When its reply arrives, no
            // next script is sent and no complete event is raised.
            sequence.Stop();
            controller.Reply(Output("k_Parent 0.2"));

            Assert.False(sequence.Running);
            Assert.Single(controller.Sent);
            Assert.Equal(new[] { "started 1/3 Parent" }, events);
        }

        [Fact]
        public void RStoppingDuringAStepStopsTheSequence()
        {
            var controller = new RecordingRController();
            var events = new List<string>();
            var sequence = StartSequence(controller, events);

            // R exits during the first step, and the sequence ends with only that step started.
            controller.Exit();

            Assert.False(sequence.Running);
            Assert.Single(controller.Sent);
            Assert.Equal(new[] { "started 1/3 Parent" }, events);
        }
    }
}

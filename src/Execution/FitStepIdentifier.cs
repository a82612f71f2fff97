namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Names one step of one queued fit sequence, as FitRunner reports it to its listeners.
    /// </summary>
    public class FitStepIdentifier
    {
        public FitSequenceIdentifier Id { get; set; }

        public FitStep Step { get; set; }
    }
}

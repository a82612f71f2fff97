/*
 * Carries a compartment's name and its model type before and after a change, as event data. All
 * three values are set once in the constructor and cannot change afterwards.
 */
namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class CompartmentModelChangedEventArgs :
        System.EventArgs
    {
        public CompartmentModelChangedEventArgs(string compartmentName,
            Model.ModelType oldModelType, Model.ModelType newModelType)
        {
            CompartmentName = compartmentName;
            OldModelType = oldModelType;
            NewModelType = newModelType;
        }

        public string CompartmentName { get; }

        public Model.ModelType OldModelType { get; }

        public Model.ModelType NewModelType { get; }
    }
}

/*
 * Wraps a DataSet and its DataModel for data binding. Renaming writes straight to the data set,
 * raises a change notification and calls Dirty. Any change to the observation collection also
 * calls Dirty. FitRunning reads live from the fit runner bindings.
 */
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class DataSetBindings : BaseBindings
    {
        private readonly FitRunnerBindings runnerBindings;

        internal DataSetBindings(DataSet source, DataModel model, FitRunnerBindings runnerBindings)
        {
            Source = source;
            Model = model;

            this.runnerBindings = runnerBindings;
            Data = new ObservationBindingCollection(source.Data, model);
            Data.ListChanged += (s, e) =>
            {
                Dirty();
            };
        }

        internal DataSet Source { get; }

        internal DataModel Model { get; }

        public string Name
        {
            get
            {
                return Source.Name;
            }
            set
            {
                // Assigning the current name again does nothing: no notification is raised and
                // Dirty is not called.
                if (Source.Name != value)
                {
                    Source.Name = value;
                    NotifyPropertyChanged(nameof(Name));
                    Dirty();
                }
            }
        }

        public ObservationBindingCollection Data { get; }

        public bool FitRunning
        {
            get
            {
                return runnerBindings.Running;
            }
        }
    }
}

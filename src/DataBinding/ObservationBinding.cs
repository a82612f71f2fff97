/*
 * Presents one concentration/time observation as a grid row whose columns are built at run time: a
 * Time column plus one column per compartment display name of the current topology, each header
 * carrying its units. Column descriptors translate the header text back to the observation's
 * internal compartment name, then read or write the value, showing NaN as an empty cell. The
 * IEditableObject members work with ObservationBindingCollection. A binding created as not
 * permanent is the grid's pending new row; EndEdit commits it and CancelEdit removes it. An edit
 * to Time re-sorts the host when the host's AutoSort allows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.DataBinding
{
    public class ObservationBinding : CustomTypeDescriptor, IEditableObject, INotifyPropertyChanged
    {
        private class CompartmentPropertyDescriptor : PropertyDescriptor
        {
            private readonly string name;

            internal CompartmentPropertyDescriptor(string name) : base(name, new Attribute[] { })
            {
                this.name = name;
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                var myComponent = (ObservationBinding)component;
                double val;
                // Columns follow the host's current topology when one is set, else the model's
                // default. GetProperties makes the same choice, so header text maps back
                // consistently.
                var realName = GetRealName(name, myComponent.host.CurrentTopology ?? myComponent.model.DefaultTopology);
                if (realName == "Time")
                    val = myComponent.Source.Time;
                else
                {
                    var values = GetValues(myComponent);
                    // A compartment missing from the observation reads as NaN, and then as DBNull
                    // below, which shows as an empty cell.
                    val = values.ContainsKey(realName) ? values[realName] : double.NaN;
                }
                if (!double.IsNaN(val))
                    return val;
                return DBNull.Value;
            }

            public override void SetValue(object component, object value)
            {
                var myComponent = (ObservationBinding)component;
                var realName = GetRealName(name, myComponent.host.CurrentTopology ?? myComponent.model.DefaultTopology);
                // Anything but a double, such as the DBNull from EmptyTextConverter, stores NaN,
                // so clearing a cell clears the value.
                var v = value is double ? (double)value : double.NaN;
                if (realName == "Time")
                {
                    myComponent.Source.Time = v;
                    // Recorded for EndEdit, which re-sorts only when Time changed during the edit.
                    myComponent.timeChanged = true;
                }
                else
                {
                    var values = GetValues(myComponent);
                    // The indexer adds the key if the compartment was absent.
                    values[realName] = v;
                }
                // Raised under the internal name; the host turns it into an ItemChanged for this
                // row.
                myComponent.NotifyPropertyChanged(realName);
            }

            public override void ResetValue(object component)
            {

            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            /// <summary>
            /// An empty text is an empty value, as .NET's grid makes it before it asks a converter;
            /// Mono's grid asks the converter, which refuses an empty text.
            /// </summary>
            private class EmptyTextConverter : DoubleConverter
            {
                public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
                {
                    return Equals(value, "") ? DBNull.Value : base.ConvertFrom(context, culture, value);
                }
            }

            public override TypeConverter Converter => new EmptyTextConverter();

            public override Type PropertyType => typeof(double);
            public override Type ComponentType => typeof(ObservationBinding);
            public override bool IsReadOnly => false;

            private Dictionary<string, double> GetValues(ObservationBinding component)
            {
                return component.observation.Concentrations;
            }

            private static string GetRealName(string name, Topology topology)
            {
                // Strips the trailing units suffix that GetProperties appended. The greedy first
                // group keeps earlier parentheses, so "A (x) (mg/L)" becomes "A (x)".
                var postfixMatch = Regex.Match(name, @"^(.+)( \(.*?\))$");
                if (postfixMatch.Success)
                    name = postfixMatch.Groups[1].Value;
                // Display names and internal names are parallel lists. A name with no display
                // match, such as "Time", is returned unchanged.
                for (var i = 0; i < topology.CompartmentDisplayNames.Count; i++)
                    if (topology.CompartmentDisplayNames[i].Equals(name))
                        return topology.CompartmentNames[i];
                return name;
            }
        }

        private Observation observation;
        private DataModel model;
        private ObservationBindingCollection host;
        private bool permanent;
        private bool timeChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        internal bool Permanent => permanent;

        internal ObservationBinding(ObservationBindingCollection host, Observation observation, DataModel model,
            bool permanent)
        {
            this.Init(host, observation, model, permanent);
        }

        internal void Init(ObservationBindingCollection host, Observation observation, DataModel model, bool permanent)
        {
            this.host = host;
            this.observation = observation;
            this.model = model;
            this.permanent = permanent;
        }

        /// <summary>
        /// Leaves host, observation and model null; Init must run before GetProperties or any
        /// descriptor is used.
        /// </summary>
        public ObservationBinding()
        {

        }

        public Observation Source => observation;

        public override PropertyDescriptorCollection GetProperties(Attribute[] attr)
        {
            return GetProperties();
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            var propList =
                new List<PropertyDescriptor> { new CompartmentPropertyDescriptor("Time (" + model.StudyOptions.TimeUnits + ")") };
            var topo = host.CurrentTopology ?? model.DefaultTopology;
            propList.AddRange(topo.CompartmentDisplayNames.ConvertAll(s =>
                new CompartmentPropertyDescriptor(s + " (" + model.StudyOptions.MeasurementUnits + ")")));
            return new PropertyDescriptorCollection(propList.ToArray());
        }

        public void BeginEdit()
        {
            timeChanged = false;
        }

        public void EndEdit()
        {
            // Committing makes the row permanent, so a later CancelEdit no longer removes it.
            if (!permanent)
                permanent = true;
            if (timeChanged)
                host.SortIfPossible(false);
        }

        public void CancelEdit()
        {
            // Only an uncommitted new row is dropped. Cancelling an edit of an existing row keeps
            // the row and does not restore its old values.
            if (!permanent)
                host.Remove(this);
        }

        public void NotifyPropertyChanged(string propname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
        }
    }
}

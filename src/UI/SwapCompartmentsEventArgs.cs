/*
 * Event data that names two compartments, a source and a destination, to be swapped.
 */
using Com.Norritor.Cake.CakeApp.Model;
using System;

namespace Com.Norritor.Cake.CakeApp.UI
{
    public class SwapCompartmentsEventArgs : EventArgs
    {
        public Compartment Source { get; set; }
        public Compartment Destination { get; set; }
    }
}

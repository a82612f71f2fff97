using System;
using System.Collections.Generic;

namespace Com.Norritor.Cake.CakeApp.Model
{
    /// <summary>
    /// Orders data groups by display name, numbers by value ("Group 2" before "Group 10").
    /// </summary>
    public class DataGroupComparer : IComparer<DataGroup>
    {
        public int Compare(DataGroup x, DataGroup y)
        {
            return Compartment.NameSortComparer(x.DisplayName, y.DisplayName);
        }
    }
}

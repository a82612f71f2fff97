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
            if (x == null || y == null)
            {
                return x == y ? 0 : (x == null ? -1 : 1);
            }

            return Compartment.NameSortComparer(x.DisplayName, y.DisplayName);
        }
    }
}

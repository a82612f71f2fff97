/*
 * Supplies the current date and time through an interface rather than a direct clock call.
 */
using System;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    public interface IDateTimeProvider
    {
        DateTime GetCurrentDateTime();
    }
}

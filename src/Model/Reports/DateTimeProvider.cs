/*
 * Supplies the current local time for IDateTimeProvider by returning DateTime.Now on each call.
 */
using System;

namespace Com.Norritor.Cake.CakeApp.Model.Reports
{
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime GetCurrentDateTime()
        {
            return DateTime.Now;
        }
    }
}

using System;
using System.Globalization;

namespace Com.Norritor.Cake.CakeApp.IO
{
    /// <summary>
    /// Writes and reads numbers in files and pasted text. Files use the invariant culture; typed
    /// or pasted text may use the user's culture. A blank cell, "NA" or "N/A" stands for a
    /// missing value (NaN).
    /// </summary>
    public static class IoUtils
    {
        private const NumberStyles Styles = NumberStyles.Float;

        /// <summary>
        /// Invariant text that reads back to the same double.
        /// </summary>
        public static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static bool IsNA(string text)
        {
            var trimmed = text?.Trim() ?? string.Empty;
            return trimmed.Length == 0
                || trimmed.Equals("NA", StringComparison.OrdinalIgnoreCase)
                || trimmed.Equals("N/A", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads invariant text, as written by <see cref="Format"/>; a missing value gives NaN.
        /// </summary>
        public static double ReadNumber(string text)
        {
            return ReadNumber(text, CultureInfo.InvariantCulture, true);
        }

        /// <summary>
        /// With acceptNAValue a missing value gives NaN and any other text that is no number
        /// throws a FormatException; without it anything that is no number gives NaN.
        /// </summary>
        public static double ReadNumber(string text, CultureInfo culture, bool acceptNAValue)
        {
            if (text != null && double.TryParse(text.Trim(), Styles, culture, out var value))
            {
                return value;
            }

            if (acceptNAValue && !IsNA(text))
            {
                throw new FormatException("Not a number: " + text);
            }

            return double.NaN;
        }

        /// <summary>
        /// Tries the current culture first, then the invariant one, so "1,5" (in a culture with a
        /// decimal comma) and "1.5" both read as one and a half.
        /// </summary>
        public static double ReadNumberLocalOrInvariant(string text, bool acceptNAValue)
        {
            var local = ReadNumber(text, CultureInfo.CurrentCulture, false);
            return double.IsNaN(local) ? ReadNumber(text, CultureInfo.InvariantCulture, acceptNAValue) : local;
        }
    }
}

using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Com.Norritor.Cake.CakeApp.Model;

namespace Com.Norritor.Cake.CakeApp.Utilities
{
    /// <summary>
    /// Formats numbers and missing values for reports, and builds the RTF pieces reports are made
    /// of: the paragraph styles, escaped text and headings. The styles use the report header's
    /// font table (f0 Times New Roman, f1 Arial).
    /// </summary>
    public static class StringFormatter
    {
        /// <summary>
        /// Paragraph styles by number: name and character formatting.
        /// </summary>
        private static readonly (string Name, string Format)[] Styles =
        {
            ("Normal", @"\f0\fs20"),
            ("heading 1", @"\keepn\sb240\sa120\f1\fs32\b"),
            ("heading 2", @"\keepn\sb240\sa120\f1\fs28\b"),
            ("heading 3", @"\keepn\sb200\sa100\f1\fs24\b"),
            ("heading 4", @"\keepn\sb160\sa80\f1\fs22\b"),
            ("Subtitle", @"\sa240\f1\fs26\i"),
            ("Table Caption", @"\keepn\sb120\sa60\f0\fs20\i"),
            ("Continuation", @"\keepn\sa60\f0\fs18\i"),
            ("Footer", @"\qc\f1\fs16"),
            ("End Notes", @"\sb240\f0\fs16")
        };

        public static string ToReportString(MissingValueType missingValueType)
        {
            switch (missingValueType)
            {
                case MissingValueType.NotApplicable:
                    return "N/A";
                case MissingValueType.NotRequired:
                    return "N/R";
                case MissingValueType.FixedParameter:
                    return "Fixed";
                case MissingValueType.NotRecorded:
                    return "Not recorded";
                case MissingValueType.NotRelevantForFormation:
                    return "Not relevant";
                default:
                    return "N/D";
            }
        }

        /// <summary>
        /// The value to the given significant figures, in fixed notation between 1e-4 and 1e10
        /// and in scientific notation outside; NaN gives the missing-value text.
        /// </summary>
        public static string Num(double value, CultureInfo culture, int significantFigures, MissingValueType missingValueType)
        {
            if (double.IsNaN(value))
            {
                return ToReportString(missingValueType);
            }

            if (double.IsInfinity(value) || value == 0)
            {
                return value.ToString(culture);
            }

            var magnitude = (int)Math.Floor(Math.Log10(Math.Abs(value)));
            if (magnitude < -4 || magnitude >= 10)
            {
                return value.ToString("E" + Math.Max(significantFigures - 1, 0), culture);
            }

            var rounded = MoreMath.RoundToSignificantFigures(value, significantFigures);
            return rounded.ToString("F" + Math.Max(significantFigures - 1 - magnitude, 0), culture);
        }

        /// <summary>
        /// The value with the given number of decimals, unless that takes more than maxLength
        /// characters: then it is given to the significant figures.
        /// </summary>
        public static string Num(double value, int maxLength, int decimals, CultureInfo culture, MissingValueType missingValueType, int significantFigures)
        {
            if (double.IsNaN(value))
            {
                return ToReportString(missingValueType);
            }

            var fixedText = value.ToString("F" + decimals, culture);
            return fixedText.Length <= maxLength && (value == 0 || Math.Abs(value) >= Math.Pow(10, -decimals))
                ? fixedText
                : Num(value, culture, significantFigures, missingValueType);
        }

        public static string NumRtf(double value, CultureInfo culture, int significantFigures, MissingValueType missingValueType)
        {
            return EscapeRtf(Num(value, culture, significantFigures, missingValueType));
        }

        public static string NumRtf(double value, int maxLength, int decimals, CultureInfo culture, MissingValueType missingValueType = MissingValueType.NotDetermined)
        {
            return EscapeRtf(Num(value, maxLength, decimals, culture, missingValueType, decimals));
        }

        public static string NumRtf(double value, string format, CultureInfo culture)
        {
            return EscapeRtf(value.ToString(format, culture));
        }

        /// <summary>
        /// A decay time: none gives the not-determined text, and times above 10000 are shown
        /// as "&gt;10,000" with the culture's group separator.
        /// </summary>
        public static string DecayNumRtf(double? value, int significantFigures, CultureInfo culture)
        {
            if (value > 10000d)
            {
                return EscapeRtf(">10" + culture.NumberFormat.NumberGroupSeparator + "000");
            }

            return NumRtf(value ?? double.NaN, culture, significantFigures, MissingValueType.NotDetermined);
        }

        /// <summary>
        /// Escapes RTF control characters, writes characters outside ASCII as \u escapes and line
        /// breaks as \line. Null gives an empty string.
        /// </summary>
        public static string EscapeRtf(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            foreach (var c in text.Replace("\r\n", "\n"))
            {
                switch (c)
                {
                    case '\\':
                    case '{':
                    case '}':
                        sb.Append('\\').Append(c);
                        break;
                    case '\n':
                        sb.Append(@"\line ");
                        break;
                    case '\t':
                        sb.Append(@"\tab ");
                        break;
                    default:
                        AppendCharacter(sb, c);
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes characters outside ASCII as \u escapes and leaves the rest as it is.
        /// </summary>
        public static string GetRtfUnicodeEscapedString(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text ?? string.Empty)
            {
                AppendCharacter(sb, c);
            }

            return sb.ToString();
        }

        public static string GetRtfStylesheet()
        {
            return "{\\stylesheet" + string.Concat(Styles.Select((s, i) =>
                "{" + (i == 0 ? string.Empty : "\\s" + i) + s.Format + (i == 0 ? string.Empty : @"\sbasedon0\snext0") + " " + s.Name + ";}")) + "}\n";
        }

        /// <summary>
        /// The control words that switch to the numbered style; they reset paragraph and
        /// character formatting first.
        /// </summary>
        public static string StyleText(int style)
        {
            return @"\pard\plain\s" + style + Styles[style].Format + " ";
        }

        public static string StyleText(string styleName)
        {
            return StyleText(Array.FindIndex(Styles, x => x.Name.Equals(styleName, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// A heading paragraph of the given level (1 to 4); the text is taken as RTF.
        /// </summary>
        public static string WrapAsHeading(string text, int level)
        {
            return "{" + StyleText(level) + text + @"\par}";
        }

        private static void AppendCharacter(StringBuilder sb, char c)
        {
            if (c > 127)
            {
                sb.Append(@"\u").Append(((int)(short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
            }
            else
            {
                sb.Append(c);
            }
        }
    }
}

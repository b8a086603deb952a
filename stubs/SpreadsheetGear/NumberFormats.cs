// Stand-in for SpreadsheetGear, written for this project: number formats (a cell's Text) and the
// parsing of typed or pasted entries, in the culture of the workbook set.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SpreadsheetGear
{
    internal static class NumberFormats
    {
        static readonly Regex Brackets = new Regex(@"\[(?!h\]|hh\]|m\]|mm\]|s\]|ss\])[^\]]*\]", RegexOptions.IgnoreCase);

        /// <summary>The format without quoted text, escapes and colour or condition brackets, to look at its tokens.</summary>
        static string Bare(string format) => Regex.Replace(Brackets.Replace(format ?? "", ""), "\"[^\"]*\"|\\\\.|_.|\\*.", "");

        internal static bool IsDateTime(string format)
        {
            string bare = Bare(format).ToLowerInvariant();
            return bare != "general" && bare.IndexOfAny(new[] { 'd', 'y', 'h', 's' }) >= 0 || Regex.IsMatch(bare, "(^|[^0#?])m");
        }

        internal static NumberFormatType TypeOf(string format)
        {
            if (string.IsNullOrEmpty(format) || format.Equals("General", StringComparison.OrdinalIgnoreCase)) return NumberFormatType.General;
            if (!IsDateTime(format)) return NumberFormatType.Number;
            return Bare(format).ToLowerInvariant().IndexOfAny(new[] { 'd', 'y' }) >= 0 ? NumberFormatType.Date : NumberFormatType.Time;
        }

        internal static string Text(object value, string format, CultureInfo culture)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "TRUE" : "FALSE";
                case double d: return Number(d, format ?? "General", culture);
                default: return value.ToString();
            }
        }

        static string Number(double d, string format, CultureInfo culture)
        {
            if (format.Equals("General", StringComparison.OrdinalIgnoreCase) || format == "" || format == "@") return General(d, culture);
            // Out-of-range serials always give eight '#', not a run that fills the column.
            // Negative serials down to -657435 still show as dates, unlike Excel, which shows '#'
            // for any negative date.
            if (IsDateTime(format))
            {
                if (d < -657435 || d > 2958465) return new string('#', 8);
                return DateTime.FromOADate(d).ToString(DotNetDate(format), culture);
            }
            string f = Brackets.Replace(format, "");
            f = Regex.Replace(f, "_.", " ").Replace("*", "");
            try { return d.ToString(f, culture); }
            catch (FormatException) { return General(d, culture); }
        }

        static string General(double d, CultureInfo culture)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 1e11) return d.ToString("0", culture);
            double a = Math.Abs(d);
            if (a >= 1e11 || a < 1e-9) return d.ToString("0.#####E+00", culture);
            return d.ToString("G10", culture);
        }

        /// <summary>An Excel date/time format as a .NET custom DateTime format.</summary>
        static string DotNetDate(string format)
        {
            format = Brackets.Replace(format.Split(';')[0], "");
            bool ampm = Regex.IsMatch(format, "AM/PM|A/P|tt", RegexOptions.IgnoreCase);
            var sb = new StringBuilder();
            char last = ' ';
            for (int i = 0; i < format.Length; i++)
            {
                char ch = format[i];
                int run = 1;
                while (i + run < format.Length && char.ToLowerInvariant(format[i + run]) == char.ToLowerInvariant(ch) && char.IsLetter(ch)) run++;
                string rest = format.Substring(i + run).TrimStart(' ', ':', '.', '0');
                switch (char.ToLowerInvariant(ch))
                {
                    case 'y': sb.Append(run <= 2 ? "yy" : "yyyy"); last = 'y'; break;
                    case 'd': sb.Append(new string('d', Math.Min(run, 4))); last = 'd'; break;
                    case 'h': sb.Append(new string(ampm ? 'h' : 'H', Math.Min(run, 2))); last = 'h'; break;
                    case 's': sb.Append(new string('s', Math.Min(run, 2))); last = 's'; break;
                    case 'm':
                        bool minutes = run <= 2 && (last == 'h' || rest.StartsWith("s", StringComparison.OrdinalIgnoreCase));
                        sb.Append(minutes ? new string('m', run) : new string('M', Math.Min(run, 4)));
                        last = minutes ? 'n' : 'M';
                        break;
                    case 'a':
                        if (format.Substring(i).StartsWith("AM/PM", StringComparison.OrdinalIgnoreCase)) { sb.Append("tt"); run = 5; break; }
                        if (format.Substring(i).StartsWith("A/P", StringComparison.OrdinalIgnoreCase)) { sb.Append("t"); run = 3; break; }
                        sb.Append("\\a");
                        break;
                    case 't':
                        sb.Append(run >= 2 ? "tt" : "\\t");
                        break;
                    case '0':
                        sb.Append(last == 's' ? new string('f', run) : new string('0', run).Replace("0", "\\0"));
                        break;
                    case '"':
                        int end = format.IndexOf('"', i + 1);
                        if (end < 0) end = format.Length - 1;
                        sb.Append('\'').Append(format.Substring(i + 1, end - i - 1)).Append('\'');
                        run = end - i + 1;
                        break;
                    case '\\':
                        if (i + 1 < format.Length) sb.Append('\\').Append(format[i + 1]);
                        run = 2;
                        break;
                    default:
                        sb.Append(char.IsLetter(ch) || ch == '%' || ch == '/' || ch == ':' ? "\\" + ch : ch.ToString());
                        break;
                }
                i += run - 1;
            }
            return sb.ToString();
        }

        /// <summary>A typed or pasted entry: empty, a number, a percentage, a date or time (its words apart from its
        /// numbers: "nov2024" stays text), TRUE/FALSE, or text.</summary>
        internal static object ParseEntry(string entry, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(entry)) return null;
            string s = entry.Trim();
            if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, culture, out double d)) return d;
            if (s.EndsWith("%") && double.TryParse(s.TrimEnd('%'), NumberStyles.Float, culture, out d)) return d / 100;
            if (!Regex.IsMatch(s, @"\p{L}\d|\d\p{L}") && DateTime.TryParse(s, culture, DateTimeStyles.NoCurrentDateDefault, out var t))
                return t.Date == DateTime.MinValue.Date ? t.TimeOfDay.TotalDays : t.ToOADate();
            if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (s.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            return entry;
        }
    }
}

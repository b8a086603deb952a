/*
 * Provides date helpers. One measures the gap between two dates in a chosen unit. The others
 * convert between dates and compact "yyyyMMdd" strings, which can optionally carry "HHmm".
 */
using System;
using System.Globalization;

namespace Sysatro.Edsim.MatLib
{
    public static class DateExt
    {
        /// <summary>
        /// Year length used for both Years and Months. Leap days are ignored, so a 366-day span
        /// gives about 1.0027 years.
        /// </summary>
        public const double DAYS_IN_YEAR = 365;

        public enum EDateDiffUnit
        {
            Hours,
            Days,
            Weeks,
            Months,
            Years
        }

        /// <summary>
        /// An omitted or default argument is replaced by DateTime.Now. The result is d2 minus d1,
        /// so it is negative when d1 is later.
        /// </summary>
        public static double DateDiff(DateTime d1 = default(DateTime), DateTime d2 = default(DateTime),
            EDateDiffUnit unit = EDateDiffUnit.Years)
        {
            if (d1 == default(DateTime)) d1 = DateTime.Now;
            if (d2 == default(DateTime)) d2 = DateTime.Now;
            TimeSpan l_diff = d2.Subtract(d1);
            switch (unit)
            {
                case EDateDiffUnit.Hours:
                    return l_diff.TotalHours;
                case EDateDiffUnit.Days:
                    return l_diff.TotalDays;
                case EDateDiffUnit.Weeks:
                    return l_diff.TotalDays/7;
                case EDateDiffUnit.Months:
                    // Months are twelfths of a 365-day year rather than calendar months, so a
                    // 73-day span gives 2.4.
                    return (l_diff.TotalDays/DAYS_IN_YEAR)*12;
                case EDateDiffUnit.Years:
                    return l_diff.TotalDays/DAYS_IN_YEAR;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Accepts a DateTime or an OLE Automation double. Any other input, null included, yields
        /// null.
        /// </summary>
        public static string ToISO(object date, bool incTime = false)
        {
            var l_Format = "yyyyMMdd";
            if (incTime)
            {
                l_Format += "HHmm";
            }

            if (date is DateTime)
            {
                var l_d = (DateTime) date;
                return l_d.ToString(l_Format);
            }
            if (date is double)
            {
                return DateTime.FromOADate((double) date).ToString(l_Format);
            }
            return null;
        }

        public static DateTime FromISO(object isoDate, bool incTime = false)
        {
            var l_Format = "yyyyMMdd";
            if (incTime)
            {
                l_Format += "HHmm";
            }
            // Throws FormatException unless the text matches exactly, so incTime must agree with
            // how the string was written; a 12-digit string needs incTime true.
            return DateTime.ParseExact(isoDate.ToString(), l_Format, CultureInfo.InvariantCulture);
        }
    }
}

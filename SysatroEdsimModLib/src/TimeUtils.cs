using System;
using System.Globalization;

namespace Sysatro.Edsim.ModLib
{
    /// <summary>
    /// Time methods
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// Time resolution: 0.01 second
        /// </summary>
        public static int Tres = 360000;

        /// <summary>
        /// Convert floating point time to discrete time
        /// </summary>
        /// <param name="time">Floating point time in hours</param>
        /// <returns>Discrete time</returns>
        public static Int64 DiscreteTime(double time)
        {
            // Adding 0.5 rounds positive times to the nearest tick; casting truncates toward zero,
            // so negative times are off by one tick. Example: 1.5 h gives 540000.
            return (Int64)(time * Tres + 0.5);
        }

        /// <summary>
        /// Convert discrete time to floating point time
        /// </summary>
        /// <param name="time">Discrete time</param>
        /// <returns>Floating point time in hours</returns>
        public static double FloatTime(Int64 time)
        {
            return (double)time / (double)Tres;
        }

        /// <summary>
        /// Convert date string to datetime object
        /// </summary>
        /// <param name="date">Date string</param>
        /// <returns>Datetime object</returns>
        public static DateTime ParseDate(string date)
        {
            return ParseDate(date, "dd-MM-yyyy HH:mm");
        }

        public static DateTime ParseDate(string date, string format)
        {
            // A shorter date string uses only a leading part of the format, so "01-02-2020" parses
            // with "dd-MM-yyyy"; a longer string still fails.
            if (date.Length < format.Length)
                format = format.Substring(0, date.Length);
            return DateTime.ParseExact(date, format, CultureInfo.InvariantCulture);
        }

    } // End TimeUtils
}

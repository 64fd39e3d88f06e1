namespace Vellavia.Expressions.FunctionLibraries
{
    #region Using Directives

    using System;

    #endregion // Using Directives

    /// <summary>
    /// Provides date time support.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class DateTimeFunctions
    {
        #region Public Methods 

        /// <summary>
        /// Returns a date time for a particular string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>A date time.</returns>
        public static DateTime ParseDateTime(String s)
        {
            // Parses with the current culture, so the same text can give different dates on
            // different machines. Throws FormatException if the text is not a date.
            return DateTime.Parse(s);
        }

        /// <summary>
        /// Returns a date time for a particular string in a specific format.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="format">The format.</param>
        /// <returns>A date time.</returns>
        public static DateTime ParseDateTimeExact(String s, String format)
        {
            // A null provider means the current culture supplies month names and separators. The
            // input must match the format exactly, or FormatException is thrown.
            return DateTime.ParseExact(s, format, null);
        }

        /// <summary>
        /// Returns the minimum supported date time.
        /// </summary>
        /// <returns>A date time.</returns>
        public static DateTime MinDateTime()
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns the maximum supported date time.
        /// </summary>
        /// <returns>A date time.</returns>
        public static DateTime MaxDateTime()
        {
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Returns the current date and time.
        /// </summary>
        /// <returns>A date time.</returns>
        public static DateTime Now()
        {
            // Local time, not UTC. Two calls in one expression can return different values.
            return DateTime.Now;
        }

        /// <summary>
        /// Returns today's date.
        /// </summary>
        /// <returns>A date time.</returns>
        public static DateTime Today()
        {
            // Local date with the time part set to midnight.
            return DateTime.Today;
        }

        /// <summary>
        /// Returns a date time with a number of years added.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <param name="years">The number of years.</param>
        /// <returns>A date time.</returns>
        public static DateTime AddYears(DateTime dt, Int32 years)
        {
            // A 29 February start with a non-leap target year becomes 28 February.
            return dt.AddYears(years);
        }

        /// <summary>
        /// Returns a date time with a number of months added.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <param name="months">The number of months.</param>
        /// <returns>A date time.</returns>
        public static DateTime AddMonths(DateTime dt, Int32 months)
        {
            // The day is clamped to the end of the target month, so 31 January plus 1 month gives
            // 28 or 29 February.
            return dt.AddMonths(months);
        }

        /// <summary>
        /// Returns a date time with a number of days added.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <param name="days">The number of days.</param>
        /// <returns>A date time.</returns>
        public static DateTime AddDays(DateTime dt, Int32 days)
        {
            return dt.AddDays(days);
        }

        /// <summary>
        /// Returns a date time with a number of hours added.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <param name="hours">The number of hours.</param>
        /// <returns>A date time.</returns>
        public static DateTime AddHours(DateTime dt, Int32 hours)
        {
            return dt.AddHours(hours);
        }

        /// <summary>
        /// Returns a date time with a number of minutes added.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <param name="minutes">The number of minutes.</param>
        /// <returns>A date time.</returns>
        public static DateTime AddMinutes(DateTime dt, Int32 minutes)
        {
            return dt.AddMinutes(minutes);
        }

        /// <summary>
        /// Returns a date time with a number of seconds added.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <param name="seconds">The number of seconds.</param>
        /// <returns>A date time.</returns>
        public static DateTime AddSeconds(DateTime dt, Int32 seconds)
        {
            return dt.AddSeconds(seconds);
        }

        /// <summary>
        /// Returns a unix timestamp for a date time.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <returns>A unix timestamp.</returns>
        public static Int32 ToUnixTimestamp(DateTime dt)
        {
            // Example: 1970-01-02 00:00:30 gives 86430. Dates before 1970 give negative values.
            // The cast truncates fractional seconds toward zero. Kind is ignored by the
            // subtraction.
            return (Int32)(dt - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Returns a date time for an excel value.
        /// </summary>
        /// <param name="value">The excel value.</param>
        /// <returns>A date time.</returns>
        public static DateTime FromExcelValue(Double value)
        {
            // OLE Automation dates: 0 is 1899-12-30 and the fraction is the time of day, so 1.5
            // gives 1899-12-31 12:00. Values outside the supported range throw ArgumentException.
            return DateTime.FromOADate(value);
        }

        /// <summary>
        /// Returns the year part of a date time.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <returns>The year part.</returns>
        public static Int32 Year(DateTime dt)
        {
            return dt.Year;
        }

        /// <summary>
        /// Returns the month part of a date time.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <returns>The month part.</returns>
        public static Int32 Month(DateTime dt)
        {
            return dt.Month;
        }

        /// <summary>
        /// Returns the day part of a date time.
        /// </summary>
        /// <param name="dt">The date time.</param>
        /// <returns>The day part.</returns>
        public static Int32 Day(DateTime dt)
        {
            return dt.Day;
        }

        #endregion // Public Methods 
    }
}

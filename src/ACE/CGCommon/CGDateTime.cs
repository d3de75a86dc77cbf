/*
 * Converts DateTime values to and from two string forms: the fixed forms the database stores, and
 * the current culture's forms the GUI shows. Database conversions always use the invariant
 * culture, so they give the same text on every machine. GUI conversions follow the current
 * culture, so their text differs by locale. DbShortDateToGuiShortDate parses the database form and
 * then formats it for the GUI.
 */
using System;
using System.Globalization;

namespace ACE.CGCommon
{
    /// <summary>
    /// Database forms are fixed: date yyyyMMdd, time HH:mm, date-time yyyyMMdd HH:mm:ss. Gui forms
    /// are the current culture's short date and short time.
    /// </summary>
    public static class CGDateTime
    {
        private const string DB_SHORT_DATE = "yyyyMMdd";
        private const string DB_TIME = "HH:mm";
        private const string DB_DATE_TIME = "yyyyMMdd HH:mm:ss";

        public static string DateTimeToDbDateTime(DateTime dt)
        {
            return dt.ToString(DB_DATE_TIME, CultureInfo.InvariantCulture);
        }

        public static string DateTimeToDbShortDate(DateTime dt)
        {
            return dt.ToString(DB_SHORT_DATE, CultureInfo.InvariantCulture);
        }

        public static string DateTimeToDbTime(DateTime dt)
        {
            return dt.ToString(DB_TIME, CultureInfo.InvariantCulture);
        }

        public static DateTime DbDateTimeToDateTime(string s)
        {
            // ParseExact accepts only the exact pattern: a string without the seconds part, or
            // with extra spaces, throws FormatException, and null throws ArgumentNullException.
            return DateTime.ParseExact(s, DB_DATE_TIME, CultureInfo.InvariantCulture);
        }

        public static DateTime DbShortDateToDateTime(string s)
        {
            return DateTime.ParseExact(s, DB_SHORT_DATE, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date part is today.
        /// </summary>
        public static DateTime DbTimeToDateTime(string s)
        {
            return DateTime.ParseExact(s, DB_TIME, CultureInfo.InvariantCulture);
        }

        public static string DateTimeToGuiDateTime(DateTime dt)
        {
            // The "g" pattern drops seconds, so this text cannot be parsed back into the value
            // DateTimeToDbDateTime would store.
            return dt.ToString("g", CultureInfo.CurrentCulture);
        }

        public static string DateTimeToGuiShortDate(DateTime dt)
        {
            return dt.ToString("d", CultureInfo.CurrentCulture);
        }

        public static DateTime GuiShortDateToDateTime(string s)
        {
            // Unlike the database parsers, Parse is lenient and accepts any date the current
            // culture can read; it throws FormatException when it cannot read the text.
            return DateTime.Parse(s, CultureInfo.CurrentCulture);
        }

        public static string DbShortDateToGuiShortDate(string s)
        {
            return DateTimeToGuiShortDate(DbShortDateToDateTime(s));
        }
    }
}

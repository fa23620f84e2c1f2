/*
 * The game's date strings.
 */
using System;

namespace JALRERA.Utility
{
    public static class DateTimes
    {
        /// <summary> 今日の日付 (yyyyMMdd) </summary>
        public static string TodayShortString
        {
            get { return DateTime.Today.ToString("yyyyMMdd"); }
        }
    }
}

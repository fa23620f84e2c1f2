/*
 * Extension helpers used across the game: number, percent and timestamp formatting that follows
 * the current culture, a Japanese hours-and-minutes label, a random pick from a list and exception
 * logging. A pair of methods splits a Dictionary into parallel key and value lists and rebuilds it
 * from them, with each index pairing one key with its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Utility
{
    public static class Extensions
    {
        public static void SetColorAlpha(this Graphic graphic, float alpha)
        {
            // Color is a struct, so the copy is edited and assigned back; changing graphic.color.a
            // directly would not change the graphic.
            var newColor = graphic.color;
            newColor.a = alpha;
            graphic.color = newColor;
        }

        /// <summary>
        /// Idから、ファイル名を作る
        /// </summary>
        /// <param name="id">ID.</param>
        public static string ID( this int id ) {
            // The "D" format gives plain digits, so 42 becomes "ID_42" and -3 becomes "ID_-3".
            return "ID_" + id.ToString("D");
        }

        public static DateTime ToDate(this string date) {
            DateTime result;
            // Text that cannot be parsed, including null, yields DateTime.MinValue rather than an
            // exception, so callers test for MinValue.
            return DateTime.TryParse(date, out result) ? result : DateTime.MinValue;
        }

        public static string Numbers( this int value ) {
            // "#,0" rounds to a whole number and groups thousands with the current culture's
            // separator, so 1234567 becomes "1,234,567" under en-US and 0 stays "0".
            return value.ToString( "#,0" );
        }

        public static string Numbers( this long value ) {
            return value.ToString( "#,0" );
        }

        public static string TimeStamp(this DateTime date) {
            // A 24-hour, zero-padded, fixed-width pattern, so these strings sort chronologically
            // as plain text.
            return date.ToString("yyyyMMddHHmmss");
        }

        public static string Numbers( this float value ) {
            // The float is rounded to a whole number first, so 1234.6 becomes "1,235".
            return value.ToString( "#,0" );
        }

        public static string Percent( this float value ) {
            // P0 multiplies by 100 and rounds, so 0.256 becomes "26%" under en-US; the spacing and
            // sign placement follow the culture.
            return value.ToString( "P0" );
        }

        public static string Times(this int minutes) {
            // Days are folded into hours, so 1500 minutes gives 1 day and 1 hour, shown as "25時間",
            // with nothing added because Minutes is 0; 90 gives "1時間30分". Zero or negative input
            // returns an empty string.
            var timespan = new TimeSpan(0, minutes, 0);

            string str = string.Empty;
            if (timespan.Hours > 0 || timespan.Days > 0) {
                str += string.Format("{0}時間", (24 * timespan.Days) + timespan.Hours);
            }
            if (timespan.Minutes > 0) {
                str += string.Format("{0}分", timespan.Minutes);
            }
            else if (timespan.Seconds > 0) {
                str += string.Format("{0}", timespan.Seconds);
            }
            return str;
        }

        /// <summary>
        /// リストからランダムに値を取得する
        /// </summary>
        public static T RandomGet<T>(this List<T> list) {
            // Sorting by a fresh Guid per element shuffles the list, and Last takes one element;
            // this costs O(n log n), and an empty list makes Last throw InvalidOperationException.
            return list.OrderBy(item => Guid.NewGuid()).ToList().Last();
        }

        public static void DebugLog( this Exception e, string title = "" ) {
            // Without a title the tag is DebugLog's own method signature, not the caller's.
            string tagName = string.IsNullOrEmpty(title) ? MethodBase.GetCurrentMethod().ToString() : title;

            string exData = string.Empty;
            // Each entry in Exception.Data is added on its own indented line.
            foreach (var key in e.Data.Keys) {
                exData += string.Format("\n  [{0}]:{1}", key, e.Data[key]);
            }
            Debug.LogFormat("{0}\n{1}\n data:{2}", tagName, e, exData);
        }

        /// <summary>
        /// DictionaryをKeysとValuesのListへシリアライズします
        /// </summary>
        public static void SerializeToLists<TK, TV>(
            this Dictionary<TK, TV> dic,
            out List<TK> keys,
            out List<TV> values) {
            // A null dictionary yields two empty lists, so both outputs are never null; Keys and
            // Values enumerate in matching order, so index i pairs them.
            if (dic != null) {
                keys = dic.Keys.ToList();
                values = dic.Values.ToList();
            } else {
                keys = new List<TK>();
                values = new List<TV>();
            }
        }

        /// <summary>
        /// KeysとValuesのListからDictionaryへデシリアライズします
        /// </summary>
        public static void DeserializeFromLists<TK, TV>(
            this Dictionary<TK, TV> dic,
            List<TK> keys,
            List<TV> values) {
            // The target is cleared first. ToDictionary runs before any Add, so a values list
            // shorter than keys throws ArgumentOutOfRangeException and a duplicate key throws
            // ArgumentException; either way the target is left empty and the lists untouched.
            // Extra values are ignored.
            dic.Clear();
            foreach (var pair in keys.Select((key, index) => {
                var value = values[index];
                return new { key, value };
            }).ToDictionary(x => x.key, x => x.value)) {
                dic.Add(pair.Key, pair.Value);
            }
            // Both input lists are emptied once they have been copied.
            keys.Clear();
            values.Clear();
        }
    }
}

/*
 * Static helpers, mostly extension methods, that convert loosely typed values, join and query
 * collections, read or write properties by name, and name or delete files. Number and date
 * conversions go through the value's ToString text and TryParse under the current culture, so
 * results depend on that text. No method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace OBUCare.Core.Common
{
    /// <summary>
    /// Conversions and collection helpers shared by both parts. The To* conversions give null
    /// (ToText gives "") for null or for text that does not parse, instead of throwing.
    /// </summary>
    public static class Utility
    {
        #region 类型转换
        /// <summary>
        /// An enum gives its number.
        /// </summary>
        public static int? ToInt(this object value)
        {
            if (value == null) return null;
            // Checked first because an enum's ToString is its member name, which int.TryParse
            // would reject.
            if (value is Enum) return Convert.ToInt32(value);
            int result;
            // Surrounding whitespace and a sign are accepted: " -42 " gives -42, while "12.5" or
            // the double 12.5 gives null.
            if (int.TryParse(value.ToString(), out result)) return result;
            return null;
        }

        public static long? ToLong(this object value)
        {
            if (value == null) return null;
            long result;
            if (long.TryParse(value.ToString(), out result)) return result;
            return null;
        }

        public static double? ToDouble(object value)
        {
            if (value == null) return null;
            double result;
            // The decimal separator follows the current culture, and "abc" gives null.
            if (double.TryParse(value.ToString(), out result)) return result;
            return null;
        }

        public static decimal? Todecimal(this string value)
        {
            decimal result;
            if (decimal.TryParse(value, out result)) return result;
            return null;
        }

        public static bool? ToBoolean(this string value)
        {
            bool result;
            // Only "true" or "false", in any letter case, parse; "1" or "yes" give null.
            if (bool.TryParse(value, out result)) return result;
            return null;
        }

        public static DateTime? ToDateTime(this object value)
        {
            if (value == null) return null;
            DateTime result;
            // A DateTime argument goes through its default text form, which drops fractions of a
            // second.
            if (DateTime.TryParse(value.ToString(), out result)) return result;
            return null;
        }

        /// <summary>
        /// An enum gives its member name.
        /// </summary>
        public static string ToText<T>(this T value)
        {
            if (value == null) return "";
            return value.ToString();
        }

        public static string ToText(this DateTime? value, string format)
        {
            return value.HasValue ? value.Value.ToString(format) : "";
        }

        public static char AsciiToChar(int code)
        {
            return (char)code;
        }

        public static int CharToAscii(char c)
        {
            return (int)c;
        }
        #endregion

        #region 字符串
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string CustomizeTrim(this string value)
        {
            return value == null ? null : value.Trim();
        }

        public static string ConcatToString<T>(this IEnumerable<T> items, string separator)
        {
            // Items go through ToString, null items become empty text, and an empty sequence gives
            // "": {1,2,3} with "," gives "1,2,3".
            return string.Join(separator, items);
        }

        public static string ConcatToString<T>(this IEnumerable<T> items, Func<T, string> selector, string separator)
        {
            return string.Join(separator, items.Select(selector));
        }

        public static string GetValueByName(NameValueCollection values, string name)
        {
            // A key added more than once gives its values joined by commas; an absent key gives
            // null.
            return values[name];
        }

        public static string GetErrorMessage(Exception ex)
        {
            return ex.Message;
        }
        #endregion

        #region 集合
        /// <summary>
        /// Iterates a copy, so the action may query or change the source; null does nothing.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) return;
            // An exception from action ends the loop, and the earlier items stay handled.
            foreach (T item in source.ToList())
                action(item);
        }

        public static IList<T> FindAll<T>(IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Where(predicate).ToList();
        }

        public static IList<TResult> ConvertTo<TSource, TResult>(IEnumerable<TSource> source, Func<TSource, TResult> converter)
        {
            return source.Select(converter).ToList();
        }

        public static bool Contains<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Any(predicate);
        }

        public static void CustomizeAddRange<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            // Goes through the collection's own Add, so a set still drops duplicates while a list
            // keeps them.
            foreach (T item in items)
                list.Add(item);
        }

        /// <summary>
        /// default(T) when the index is outside the list.
        /// </summary>
        public static T GetValueTyIndex<T>(this IList<T> list, int index)
        {
            // A stored default looks the same as a miss: index 5 of a three-item int list gives 0.
            return index >= 0 && index < list.Count ? list[index] : default(T);
        }

        /// <summary>
        /// default(TValue) when the key is absent.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
        {
            TValue value;
            // value stays default on a miss; a null key still throws for Dictionary.
            dict.TryGetValue(key, out value);
            return value;
        }
        #endregion

        #region 反射
        /// <summary>
        /// Null when the object has no such property.
        /// </summary>
        public static object GetValue(object obj, string propertyName)
        {
            if (obj == null) return null;
            var property = obj.GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(obj, null);
        }

        public static void SetValue(object obj, string propertyName, object value)
        {
            // Unlike GetValue, obj and the property must exist, and value must already fit the
            // property's type, since nothing converts it.
            obj.GetType().GetProperty(propertyName).SetValue(obj, value, null);
        }
        #endregion

        #region 文件
        /// <summary>
        /// A unique name that keeps the extension of fileName.
        /// </summary>
        public static string GetNewRandomFileName(string fileName)
        {
            // The N format gives 32 hex digits without hyphens, and GetExtension keeps the dot:
            // "a.tar.gz" ends with ".gz", and a name without an extension gets no suffix.
            return Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Deletes the files of folder that match; includeSubFolders also searches below it.
        /// </summary>
        public static void RemoveFiles(string folder, bool includeSubFolders, Func<FileInfo, bool> predicate)
        {
            var dir = new DirectoryInfo(folder);
            if (!dir.Exists) return;
            var option = includeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // The file list is read in full before the loop, so deletions do not disturb the
            // search; a delete that throws stops the loop and leaves later matches in place.
            foreach (FileInfo file in dir.GetFiles("*", option).Where(predicate))
                file.Delete();
        }
        #endregion
    }
}

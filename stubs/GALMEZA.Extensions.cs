// Stand-in for the GALMEZA.Extensions sibling library, which no registry serves: the string and
// dictionary extensions that the settings library calls.
using System.ComponentModel;
using System.Globalization;

namespace GALMEZA.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Sets result and returns true when the text converts to a T; false for null or other text.
        /// </summary>
        public static bool TryParse<T>(this string? text, ref T result)
        {
            if (text is null)
            {
                return false;
            }

            try
            {
                result = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, text)!;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }
}

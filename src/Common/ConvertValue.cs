using System;
using System.Globalization;

namespace QuaraNo.Common.Convert
{
    /// <summary>
    /// Lenient conversion: null or a value that does not convert gives default(T).
    /// </summary>
    public static class ConvertValue
    {
        public static T To<T>(object value)
        {
            try
            {
                if (value == null)
                {
                    return default(T);
                }
                if (typeof(T).IsEnum)
                {
                    // A string names the member, ignoring case.
                    return (T)(value is string name ? Enum.Parse(typeof(T), name, true) : Enum.ToObject(typeof(T), value));
                }
                return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return default(T);
            }
        }
    }
}

/*
 * Tolerant conversions. Each typed method hands its Convert function to To<T>, which turns null,
 * DBNull and any conversion exception into default(T).
 */
using System;

namespace Dornelor
{
    /// <summary>
    /// 宽松类型转换（也可作扩展方法）：null、DBNull 或无法转换时返回默认值，不抛异常
    /// </summary>
    public static class ConvertExt
    {
        public static int ToInt(this object v)
        {
            return To(v, Convert.ToInt32);
        }

        public static decimal ToDecimal(this object v)
        {
            return To(v, Convert.ToDecimal);
        }

        /// <summary>
        /// 无法转换时返回 DateTime.MinValue
        /// </summary>
        public static DateTime ToDateTime(this object v)
        {
            return To(v, Convert.ToDateTime);
        }

        /// <summary>
        /// null 返回空串
        /// </summary>
        public static string ToStringEx(this object v)
        {
            return v == null ? string.Empty : v.ToString();
        }

        /// <summary>
        /// 按格式输出日期（DateTime 或 DateTime?），null 返回空串
        /// </summary>
        public static string ToDateString(this object d, string format)
        {
            // A non-null value that can't become a date formats DateTime.MinValue instead of
            // returning an empty string.
            return d == null ? string.Empty : d.ToDateTime().ToString(format);
        }

        internal static T To<T>(object v, Func<object, T> convert)
        {
            try
            {
                // Examples: "12" gives 12; "abc" throws FormatException, which is caught and gives
                // 0; "3000000000" throws OverflowException, which is caught and gives 0.
                return v == null || v is DBNull ? default(T) : convert(v);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}

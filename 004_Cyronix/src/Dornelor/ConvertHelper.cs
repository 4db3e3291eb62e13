/*
 * Thin wrappers over ConvertExt's default-on-failure conversions to int and long.
 */
using System;

namespace Dornelor
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        /// 字符串转整数，空或非数字返回0
        /// </summary>
        public static int stringToInt(string s)
        {
            // This is an extension-method call, so a null s reaches ToInt and gives 0 instead of
            // throwing.
            return s.ToInt();
        }

        /// <summary>
        /// 转长整数，null或无法转换返回0
        /// </summary>
        public static long ConvertToLongWithOutNull(object o)
        {
            return ConvertExt.To(o, Convert.ToInt64);
        }
    }
}

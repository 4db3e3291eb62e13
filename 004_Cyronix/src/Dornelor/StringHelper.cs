/*
 * Upper-cases only the first character and leaves the rest unchanged; null and "" are returned as
 * given.
 */
namespace Dornelor
{
    public static class StringHelper
    {
        /// <summary>
        /// 首字母大写
        /// </summary>
        public static string FirstLetterUpper(string s)
        {
            return string.IsNullOrEmpty(s) ? s : s.Substring(0, 1).ToUpper() + s.Substring(1);
        }
    }
}

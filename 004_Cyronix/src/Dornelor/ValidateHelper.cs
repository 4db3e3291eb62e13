namespace Dornelor
{
    /// <summary>
    /// 输入校验（与随后的 Convert.ToInt32 / Convert.ToDecimal 规则一致）
    /// </summary>
    public static class ValidateHelper
    {
        /// <summary>
        /// 是否 int 范围内的整数
        /// </summary>
        public static bool IsInt(string s)
        {
            int i;
            // Null, blanks, decimals like "1.5" and values beyond int range all give false.
            return int.TryParse(s, out i);
        }

        /// <summary>
        /// 是否数字（整数或小数）
        /// </summary>
        public static bool IsNumber(string s)
        {
            decimal d;
            // Integers pass too.
            return decimal.TryParse(s, out d);
        }
    }
}

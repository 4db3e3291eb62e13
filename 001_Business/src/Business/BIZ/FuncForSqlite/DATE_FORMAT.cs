/*
 * Registers the two-argument SQLite scalar function DATE_FORMAT, which formats a date by replacing
 * tokens in text. DAY, MONTH and YEAR reuse its ToDate conversion, so all four return NULL for the
 * same inputs.
 */
using System;
using System.Data.SQLite;

namespace Business
{
    [SQLiteFunctionAttribute(Name = "DATE_FORMAT", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class DATE_FORMAT : SQLiteFunction
    {
        /// <summary>
        /// MySQL的DATE_FORMAT(日期,格式)，格式支持 %Y %m %d %H %i %s
        /// </summary>
        public override object Invoke(object[] args)
        {
            // ToDate gives null when the date argument is SQL NULL or empty text, and the SQL
            // result is then NULL.
            DateTime? date = ToDate(args[0]);
            if (date == null)
            {
                return null;
            }
            DateTime d = date.Value;
            // The tokens are replaced one after another with zero-padded numbers, so month 3
            // becomes "03" and minute 7 becomes "07". Any other % token passes through unchanged.
            return args[1].ToString().Replace("%Y", d.Year.ToString("D4")).Replace("%m", d.Month.ToString("D2"))
                .Replace("%d", d.Day.ToString("D2")).Replace("%H", d.Hour.ToString("D2"))
                .Replace("%i", d.Minute.ToString("D2")).Replace("%s", d.Second.ToString("D2"));
        }

        /// <summary>
        /// SQLite传入的日期（文本或DateTime）转为DateTime，NULL或空文本为null
        /// </summary>
        internal static DateTime? ToDate(object arg)
        {
            // DBNull is tested before the text check. Text that Convert.ToDateTime cannot parse
            // throws a FormatException rather than giving null.
            if (arg is DBNull || string.IsNullOrEmpty(arg.ToString()))
            {
                return null;
            }
            return Convert.ToDateTime(arg);
        }
    }
}

/*
 * Registers the SQLite scalar function YEAR(date), which returns the four-digit year. A NULL or
 * empty date gives NULL through DATE_FORMAT.ToDate.
 */
using System.Data.SQLite;

namespace Business
{
    [SQLiteFunctionAttribute(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class YEAR : SQLiteFunction
    {
        /// <summary>
        /// MySQL的year(日期)：取年份，日期为NULL时返回NULL
        /// </summary>
        public override object Invoke(object[] args)
        {
            return DATE_FORMAT.ToDate(args[0])?.Year;
        }
    }
}

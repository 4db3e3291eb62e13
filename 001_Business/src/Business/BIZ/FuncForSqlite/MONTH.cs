/*
 * Registers the SQLite scalar function MONTH(date), which returns the month number. A NULL or
 * empty date gives NULL through DATE_FORMAT.ToDate.
 */
using System.Data.SQLite;

namespace Business
{
    [SQLiteFunctionAttribute(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class MONTH : SQLiteFunction
    {
        /// <summary>
        /// MySQL的month(日期)：取月份，日期为NULL时返回NULL
        /// </summary>
        public override object Invoke(object[] args)
        {
            return DATE_FORMAT.ToDate(args[0])?.Month;
        }
    }
}

/*
 * Registers the SQLite scalar function DAY(date), which returns the day of the month. A NULL or
 * empty date gives NULL through DATE_FORMAT.ToDate.
 */
using System.Data.SQLite;

namespace Business
{
    [SQLiteFunctionAttribute(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class DAY : SQLiteFunction
    {
        /// <summary>
        /// MySQL的day(日期)：取日，日期为NULL时返回NULL
        /// </summary>
        public override object Invoke(object[] args)
        {
            return DATE_FORMAT.ToDate(args[0])?.Day;
        }
    }
}

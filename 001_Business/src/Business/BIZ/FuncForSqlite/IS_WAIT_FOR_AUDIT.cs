/*
 * Registers IS_WAIT_FOR_AUDIT as a five-argument SQLite scalar function whose Invoke ignores its
 * arguments and returns 1.
 */
using System.Data.SQLite;
using Model;
using Dornelor;

namespace Business
{
    [SQLiteFunctionAttribute(Name = "IS_WAIT_FOR_AUDIT", Arguments = 5, FuncType = FunctionType.Scalar)]
    public class IS_WAIT_FOR_AUDIT : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return 1;
        }
    }
}

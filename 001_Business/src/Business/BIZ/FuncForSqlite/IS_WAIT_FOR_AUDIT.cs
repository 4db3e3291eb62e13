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
            int status = System.Convert.ToInt32(args[4]);
            return (status == 2 || status == 3) && System.Convert.ToInt32(new FETCH_OPCODE().Invoke(new object[] { 0, args[0], -1, status, args[1], args[2], args[3] })) == 1 ? 1 : 0;
        }
    }
}

/*
 * Registers a three-argument SQLite scalar function IF that works like MySQL's: a non-NULL first
 * argument whose numeric value isn't 0 selects the second argument, otherwise the third.
 */
using System;
using System.Data.SQLite;

namespace Business
{
    [SQLiteFunctionAttribute(Name = "IF", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class IF : SQLiteFunction
    {
        /// <summary>
        /// MySQL的IF(条件,值1,值2)：条件不为NULL且不为0时取值1，否则取值2
        /// </summary>
        public override object Invoke(object[] args)
        {
            bool test = !(args[0] is DBNull) && Convert.ToDouble(args[0]) != 0;
            return test ? args[1] : args[2];
        }
    }
}

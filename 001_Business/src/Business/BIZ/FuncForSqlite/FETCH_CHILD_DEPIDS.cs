/*
 * Registers a one-argument SQLite scalar function that returns the given department ID and the IDs
 * of all its descendants, comma separated, after loading the whole Org_depart table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using Model;

namespace Business
{
    [SQLiteFunctionAttribute(Name = "FETCH_CHILD_DEPIDS", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class FETCH_CHILD_DEPIDS : SQLiteFunction
    {
        /// <summary>
        /// 取部门及其所有下级部门的ID，逗号分隔
        /// </summary>
        public override object Invoke(object[] args)
        {
            List<Org_depart> list = new Qy_Dbcontext("fyydbconn").Org_depart.FetchList();
            List<long> ids = new List<long> { Convert.ToInt64(args[0]) };
            // ids grows inside the loop, so each child added is visited in turn. For example,
            // 1→{2,3} and 3→{5} gives "1,2,3,5".
            for (int i = 0; i < ids.Count; i++)
            {
                long pid = ids[i];
                ids.AddRange(list.Where(p => p.PID == pid).Select(p => p.ID));
            }
            return string.Join(",", ids);
        }
    }
}

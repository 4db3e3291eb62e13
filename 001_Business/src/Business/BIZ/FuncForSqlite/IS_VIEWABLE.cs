/*
 * Computes, as a six-argument SQLite scalar function, a visibility code for a flow node. On the
 * origin node it maps status to a code: null or 1 gives 1, 2 or 3 gives 2, 4 gives 3, 0 gives 4,
 * and anything else gives 1. On other nodes, for each role id it takes the highest-SN node of the
 * flow above SN 1 and not past nextsn that lists the role. Reaching nextsn gives 5; otherwise
 * status 2 or 3, 4 or 0 gives 6, 7 or 8, and -1 means no role qualified.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Model;
using Dornelor;

namespace Business
{
    [SQLiteFunctionAttribute(Name = "IS_VIEWABLE", Arguments = 6, FuncType = FunctionType.Scalar)]
    public class IS_VIEWABLE : SQLiteFunction
    {
        /// <summary>
        /// 给指定当前环节计算是否可以查看
        /// </summary>
        public override object Invoke(object[] args)
        {
            int currSN = Convert.ToInt32(args[0]);
            object roleids = args[1];
            int originSN = Convert.ToInt32(args[2]);
            int flowid = Convert.ToInt32(args[3]);
            int nextsn = Convert.ToInt32(args[4]);
            // Only status is checked for DBNull, so a SQL NULL becomes null; lifted comparisons
            // with null are false, which is why null must be tested explicitly.
            int? status = args[5] is DBNull ? (int?)null : Convert.ToInt32(args[5]);

            if (currSN == originSN)
            {
                //如果是起点环节，并且已经提交，则所有人可见
                if (status == 1 || status == null)
                {
                    return 1;
                }
                if (1 < status && status < 4)
                {
                    return 2;
                }
                if (4 == status)
                {
                    return 3;
                }
                if (status == 0)
                {
                    return 4;
                }
                return 1;
            }
            //其他的环节
            var list = ConfigCache.GetFlowNodeConfig();
            var roleidarr = roleids.ToString().Split(',');
            foreach (var roleId in roleidarr)
            {
                if (!string.IsNullOrEmpty(roleId))
                {
                    // Example: with nextsn 4 and a role listed on nodes 2 and 3, node 3 is picked,
                    // so the status decides; status 1 or null then yields nothing and the next
                    // role is tried.
                    var nextnodes = list.OrderByDescending(p => p.SN).FirstOrDefault(p => p.FLOWID == flowid && p.SN <= nextsn && p.SN > 1 && ("," + p.ROLEIDS + ",").Contains("," + roleId + ","));

                    if (nextnodes != null)
                    {
                        if (nextnodes.SN == nextsn)
                        {
                            return 5;
                        }
                        if (1 < status && status < 4)
                        {
                            return 6;
                        }
                        if (4 == status)
                        {
                            return 7;
                        }
                        if (status == 0)
                        {
                            return 8;
                        }
                    }
                }
            }
            return -1;
        }
    }
}

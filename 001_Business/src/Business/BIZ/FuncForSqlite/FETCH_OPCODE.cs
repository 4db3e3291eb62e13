/*
 * Computes, as a SQLite scalar function, an operation code for a flow node. When prepassed is 0 or
 * 1, the answer depends only on whether the current node is the origin (0 if it is, -1 if not). A
 * jump case on the origin returns -2. Every other case finds the next node in the cached flow node
 * config and returns 1 if any of the caller's role ids is listed on it, else -1.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Model;

namespace Business
{
    /// <summary>
    /// SQL callers must pass exactly seven arguments in the order Invoke reads them: current SN,
    /// role ids, origin SN, prepassed, flow id, most recent passed SN and branch memo SN.
    /// </summary>
    [SQLiteFunctionAttribute(Name = "FETCH_OPCODE", Arguments = 7, FuncType = FunctionType.Scalar)]
    public class FETCH_OPCODE : SQLiteFunction
    {
        /// <summary>
        /// 给指定当前环节计算操作码
        /// </summary>
        public override object Invoke(object[] args)
        {
            int currSN = Convert.ToInt32(args[0]);
            object roleids = args[1];
            int originSN = Convert.ToInt32(args[2]);
            int prepassed = Convert.ToInt32(args[3]);
            int flowid = Convert.ToInt32(args[4]);
            int recentpassed = Convert.ToInt32(args[5]);
            int memo_branchpass = Convert.ToInt32(args[6]);

            int? maxsn = 0;
            int? nextflownodesn = 0;
            if (prepassed == 1)
            {
                if (currSN == originSN)
                {
                    return 0;
                }
                return -1;
            }
            else
            {
                // Control reaches this point only when prepassed is 0, negative or at least 2.
                // With prepassed of 2 or more, a most recent passed SN of 1 and the origin node,
                // the result is -2; any other combination falls through to the checks below.
                if (prepassed > 0)
                {
                    //跳转
                    if (recentpassed == 1)
                    {
                        //当前环节 可以跳转
                        if (currSN == originSN)
                        {
                            return -2;
                        }
                    }
                }
                if (prepassed == 0)
                {
                    if (currSN == originSN)
                    {
                        return 0;
                    }
                    return -1;
                }
                else
                {
                    var list = ConfigCache.GetFlowNodeConfig();
                    // maxsn is the last SN of this flow, used to tell whether the most recent
                    // passed step was the final one.
                    maxsn = list.Where(p => p.FLOWID == flowid).Max(p => p.SN);
                    if (recentpassed == maxsn)
                    {
                        nextflownodesn = maxsn;//最后一步后不再有下一步
                    }
                    else
                    {
                        // Example: recentpassed 3 with memo_branchpass 3 gives next SN 4, while
                        // memo_branchpass 6 gives next SN 6.
                        if (memo_branchpass != recentpassed)
                        {
                            nextflownodesn = memo_branchpass;//判断测试找到的分支点
                        }
                        else
                        {
                            nextflownodesn = recentpassed + 1;
                        }
                    }

                    var nextflownode = list.FirstOrDefault(p => p.FLOWID == flowid && p.SN == nextflownodesn);
                    if (nextflownode == null)
                    {
                        return -1;
                    }
                    else
                    {
                        var roleidarr = roleids.ToString().Split(',');
                        foreach (var roleId in roleidarr)
                        {
                            if (!string.IsNullOrEmpty(roleId))
                            {
                                if (!string.IsNullOrEmpty(nextflownode.ROLEIDS))
                                {
                                    // Both sides are wrapped in commas, so role 2 matches ROLEIDS
                                    // "1,2" but not "12". Blank entries from extra commas are
                                    // skipped, and the first match returns 1.
                                    if (("," + nextflownode.ROLEIDS + ",").Contains("," + roleId + ","))
                                    {
                                        return 1;
                                    }
                                }
                            }
                        }
                        return -1;
                    }
                }
            }
        }
    }
}

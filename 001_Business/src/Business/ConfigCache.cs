/*
 * Caches the whole Fw_flownode table in a static dictionary under one key. The list is loaded on
 * the first GetFlowNodeConfig call and replaced wholesale by UpdateFlowNodeConfig. Both methods
 * take the same lock, so a reload and a read never interleave. Every caller receives the same
 * cached list object.
 */
using System.Collections.Generic;
using System.Web;
using Model;
using Fdb;

namespace Business
{
    /// <summary>
    /// 后台配置对象缓存处理类
    /// </summary>
    public static class ConfigCache
    {
        private static readonly object _lock = new object();

        private static Dictionary<string, List<Fw_flownode>> _cache = new Dictionary<string, List<Fw_flownode>>();

        private static Qy_Dbcontext _qy_Dbcontext = new Qy_Dbcontext("fyydbconn");

        public static List<Fw_flownode> GetFlowNodeConfig()
        {
            lock (_lock)
            {
                if (!_cache.ContainsKey("FlowNodeConfig"))
                {
                    List<Fw_flownode> list = _qy_Dbcontext.Fw_flownode.FetchList();

                    _cache["FlowNodeConfig"] = list;
                }

                return _cache["FlowNodeConfig"];
            }
        }

        /// <summary>
        /// Reloads from the database every time; without this call, readers keep the list loaded on
        /// first access.
        /// </summary>
        public static void UpdateFlowNodeConfig()
        {
            lock (_lock)
            {
                List<Fw_flownode> list = _qy_Dbcontext.Fw_flownode.FetchList();

                _cache["FlowNodeConfig"] = list;
            }
        }
    }
}

using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// MODULE, THREE_NAVID and FROMSS are nullable ints. SearchItem.Module is a string and
    /// SearchItem.THREE_NAVID is a non-nullable int, so copying between them needs conversion.
    /// USERID is a nullable int.
    /// </summary>
    public class Sz_accesslog
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// URL
        /// </summary>
        public string URL { get; set; }
        
        /// <summary>
        /// 所属模块
        /// </summary>
        public int? MODULE { get; set; }
        
        /// <summary>
        /// IP
        /// </summary>
        public string IP { get; set; }
        
        /// <summary>
        /// 引用页
        /// </summary>
        public string REFER_URL { get; set; }
        
        /// <summary>
        /// 栏目ID
        /// </summary>
        public int? THREE_NAVID { get; set; }
        
        /// <summary>
        /// 来源
        /// </summary>
        public int? FROMSS { get; set; }
        
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime? ADDTIME { get; set; }
        
        /// <summary>
        /// 用户ID
        /// </summary>
        public int? USERID { get; set; }
        
    }
    
}

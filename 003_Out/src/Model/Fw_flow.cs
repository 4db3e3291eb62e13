using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// ID is a long marked [DbKey], while REPORTID, SORT and USERID are nullable ints. A stored key
    /// does not fit in REPORTID above int.MaxValue, and any of these references may be null.
    /// </summary>
    public class Fw_flow
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME { get; set; }
        
        /// <summary>
        /// 编码
        /// </summary>
        public string CODE { get; set; }
        
        /// <summary>
        /// 表格ID
        /// </summary>
        public int? REPORTID { get; set; }
        
        /// <summary>
        /// 排序码
        /// </summary>
        public int? SORT { get; set; }
        
        /// <summary>
        /// 备注
        /// </summary>
        public string NOTE { get; set; }
        
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime? ADDTIME { get; set; }
        
        /// <summary>
        /// 编辑时间
        /// </summary>
        public DateTime? EDITTIME { get; set; }
        
        /// <summary>
        /// 用户ID
        /// </summary>
        public int? USERID { get; set; }
        
        /// <summary>
        /// GUID
        /// </summary>
        public string GUID { get; set; }
        
    }
    
}

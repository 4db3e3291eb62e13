using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// FLOWID and FLOWNODEID are nullable ints, while Fw_flow.ID and Fw_flownode.ID are longs.
    /// BIZID and BIZGUID are separate fields, so a record may carry either, both or neither. Unlike
    /// Fw_flowhistory, this type has edit user and edit time fields.
    /// </summary>
    public class Fw_flowcurrent
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// GUID
        /// </summary>
        public string GUID { get; set; }
        
        /// <summary>
        /// 流程ID
        /// </summary>
        public int? FLOWID { get; set; }
        
        /// <summary>
        /// 当前节点
        /// </summary>
        public int? FLOWNODEID { get; set; }
        
        /// <summary>
        /// 业务ID
        /// </summary>
        public int? BIZID { get; set; }
        
        /// <summary>
        /// 业务GUID
        /// </summary>
        public string BIZGUID { get; set; }
        
        /// <summary>
        /// 业务状态
        /// </summary>
        public int? BIZSTATUS { get; set; }
        
        /// <summary>
        /// 下一节点
        /// </summary>
        public int? NEXTSN { get; set; }
        
        /// <summary>
        /// 最新节点信息
        /// </summary>
        public string LATESTNODEMSG { get; set; }
        
        /// <summary>
        /// 添加用户ID
        /// </summary>
        public int? ADDUSERID { get; set; }
        
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime? ADDTIME { get; set; }
        
        /// <summary>
        /// 编辑用户ID
        /// </summary>
        public int? EDITUSERID { get; set; }
        
        /// <summary>
        /// 编辑时间
        /// </summary>
        public DateTime? EDITTIME { get; set; }
        
    }
    
}

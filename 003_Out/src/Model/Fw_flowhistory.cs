using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// Has no edit user or edit time fields, unlike Fw_flowcurrent. It adds OPINION and AFFIXGUID
    /// instead. FLOWNODEID is a nullable int, while Fw_flownode.ID is a long.
    /// </summary>
    public class Fw_flowhistory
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
        /// 意见
        /// </summary>
        public string OPINION { get; set; }
        
        /// <summary>
        /// 相关附件
        /// </summary>
        public string AFFIXGUID { get; set; }
        
        /// <summary>
        /// 添加用户ID
        /// </summary>
        public int? ADDUSERID { get; set; }
        
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime? ADDTIME { get; set; }
        
    }
    
}

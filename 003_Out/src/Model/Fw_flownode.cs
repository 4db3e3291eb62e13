using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// ROLEIDS is one string, not a list, and no separator is enforced here. SN is a nullable int
    /// of the same type as Fw_flowcurrent.NEXTSN. FLOWID is a nullable int, while Fw_flow.ID is a
    /// long.
    /// </summary>
    public class Fw_flownode
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// 流程ID
        /// </summary>
        public int? FLOWID { get; set; }
        
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME { get; set; }
        
        /// <summary>
        /// 序号
        /// </summary>
        public int? SN { get; set; }
        
        /// <summary>
        /// 角色
        /// </summary>
        public string ROLEIDS { get; set; }
        
        /// <summary>
        /// 备注
        /// </summary>
        public string NOTE { get; set; }
        
        /// <summary>
        /// 同意按钮文字
        /// </summary>
        public string OK_TEXT { get; set; }
        
        /// <summary>
        /// 驳回按钮文字
        /// </summary>
        public string RE_TEXT { get; set; }
        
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

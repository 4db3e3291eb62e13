using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// Several records can share one AFFIXGUID because it is not the key. ID is the [DbKey]. USERID
    /// is a nullable int, while Person's user IDs are nullable longs.
    /// </summary>
    public class Ot_Affix
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// 附件GUID
        /// </summary>
        public string AFFIXGUID { get; set; }
        
        /// <summary>
        /// 当前名称
        /// </summary>
        public string CURNAME { get; set; }
        
        /// <summary>
        /// 原始名称
        /// </summary>
        public string ORINAME { get; set; }
        
        /// <summary>
        /// 缩略名称
        /// </summary>
        public string THUNAME { get; set; }
        
        /// <summary>
        /// 用户ID
        /// </summary>
        public int? USERID { get; set; }
        
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime? ADDTIME { get; set; }
        
        /// <summary>
        /// 编辑时间
        /// </summary>
        public DateTime? EDITTIME { get; set; }
        
    }
    
}

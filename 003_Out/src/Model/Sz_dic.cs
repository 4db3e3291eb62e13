using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// Parent links exist both by ID (PID) and by GUID (PGUID), and the category is stored as both
    /// TYPEID and TYPEGUID. Nothing here keeps each pair consistent. PID and TYPEID are nullable
    /// ints, while ID is a long. ISSYS, ISSTAR and STATUS are nullable ints, not bools.
    /// </summary>
    public class Sz_dic
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// 父ID
        /// </summary>
        public int? PID { get; set; }
        
        /// <summary>
        /// GUID
        /// </summary>
        public string GUID { get; set; }
        
        /// <summary>
        /// 父GUID
        /// </summary>
        public string PGUID { get; set; }
        
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME { get; set; }
        
        /// <summary>
        /// 编码
        /// </summary>
        public string CODE { get; set; }
        
        /// <summary>
        /// 分类ID
        /// </summary>
        public int? TYPEID { get; set; }
        
        /// <summary>
        /// 分类GUID
        /// </summary>
        public string TYPEGUID { get; set; }
        
        /// <summary>
        /// 是否系统字典
        /// </summary>
        public int? ISSYS { get; set; }
        
        /// <summary>
        /// 排序码
        /// </summary>
        public int? SORT { get; set; }
        
        /// <summary>
        /// 备注
        /// </summary>
        public string NOTE { get; set; }
        
        /// <summary>
        /// 状态
        /// </summary>
        public int? STATUS { get; set; }
        
        /// <summary>
        /// 常用
        /// </summary>
        public int? ISSTAR { get; set; }
        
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
        
    }
    
}

using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// PID is a nullable int, while ID is a long. Sz_dic points to this type through TYPEID and
    /// TYPEGUID, and Tbl_field and FormField hold DICTYPEID.
    /// </summary>
    public class Sz_dictype
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// 词库分类ID
        /// </summary>
        public int? PID { get; set; }
        
        /// <summary>
        /// 分类名称
        /// </summary>
        public string NAME { get; set; }
        
        /// <summary>
        /// 编码
        /// </summary>
        public string CODE { get; set; }
        
        /// <summary>
        /// 说明
        /// </summary>
        public string NOTE { get; set; }
        
        /// <summary>
        /// 排序
        /// </summary>
        public int? SORT { get; set; }
        
        /// <summary>
        /// 分类GUID
        /// </summary>
        public string GUID { get; set; }
        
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

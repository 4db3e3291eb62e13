using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// Flag-like fields such as REQUIRED, ORGKEY, ISDATANAME and ISDATACODE are nullable ints, not
    /// bools. FormField.REQUIRED is a bool, so copying needs a rule for null. DECIMALS is nullable
    /// here but a plain int in REGION_DS. TABLEID and FTABLEID are nullable ints, while ID is a
    /// long.
    /// </summary>
    public class Tbl_field
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// 表格ID
        /// </summary>
        public int? TABLEID { get; set; }
        
        /// <summary>
        /// 名称
        /// </summary>
        public string NAME { get; set; }
        
        /// <summary>
        /// 编码
        /// </summary>
        public string CODE { get; set; }
        
        /// <summary>
        /// 数据类型
        /// </summary>
        public int? TYPE { get; set; }
        
        /// <summary>
        /// 长度
        /// </summary>
        public int? LENGTH { get; set; }
        
        /// <summary>
        /// 小数位
        /// </summary>
        public int? DECIMALS { get; set; }
        
        /// <summary>
        /// 必填
        /// </summary>
        public int? REQUIRED { get; set; }
        
        /// <summary>
        /// 外表ID
        /// </summary>
        public int? FTABLEID { get; set; }
        
        /// <summary>
        /// 组织机构引用
        /// </summary>
        public int? ORGKEY { get; set; }
        
        /// <summary>
        /// 数据字典引用
        /// </summary>
        public int? DICTYPEID { get; set; }
        
        /// <summary>
        /// 从人员检索
        /// </summary>
        public int? ISDATANAME { get; set; }
        
        /// <summary>
        /// 从人员回填
        /// </summary>
        public int? ISDATACODE { get; set; }
        
        /// <summary>
        /// 排序码
        /// </summary>
        public int? SORT { get; set; }
        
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

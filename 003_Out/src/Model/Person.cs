using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// ADDUSERID and EDITUSERID are nullable longs, while the user IDs in Fw_flowcurrent and Sz_dic
    /// are nullable ints, so copying between them needs a cast. Every field except ID is nullable.
    /// departid is a nullable int, while Org_depart.ID is a long.
    /// </summary>
    public class Person
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// 添加用户ID
        /// </summary>
        public long? ADDUSERID { get; set; }
        
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime? ADDTIME { get; set; }
        
        /// <summary>
        /// 编辑用户ID
        /// </summary>
        public long? EDITUSERID { get; set; }
        
        /// <summary>
        /// 编辑时间
        /// </summary>
        public DateTime? EDITTIME { get; set; }
        
        /// <summary>
        /// GUID
        /// </summary>
        public string GUID { get; set; }
        
        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }
        
        /// <summary>
        /// 年龄
        /// </summary>
        public int? age { get; set; }
        
        /// <summary>
        /// 学历
        /// </summary>
        public int? edu { get; set; }
        
        /// <summary>
        /// 入职时间
        /// </summary>
        public DateTime? entertime { get; set; }
        
        /// <summary>
        /// 科室
        /// </summary>
        public int? departid { get; set; }
        
        /// <summary>
        /// 备用字段1
        /// </summary>
        public string bak1 { get; set; }
        
        /// <summary>
        /// 备用字段2
        /// </summary>
        public string bak2 { get; set; }
        
        /// <summary>
        /// 备用字段3
        /// </summary>
        public string bak3 { get; set; }
        
        /// <summary>
        /// 学历2
        /// </summary>
        public int? edu2 { get; set; }
        
        /// <summary>
        /// affixguid
        /// </summary>
        public string affixguid { get; set; }
        
    }
    
}

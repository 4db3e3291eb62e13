using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// APPID shares its name with SyncRequestBase.AppID. Every field except ID may be null,
    /// including APPID and STATUS.
    /// </summary>
    public class Sz_syncapp
    {
        /// <summary>
        /// ID
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        
        /// <summary>
        /// 第三方名称
        /// </summary>
        public string THIRDNAME { get; set; }
        
        /// <summary>
        /// APP名称
        /// </summary>
        public string APPNAME { get; set; }
        
        /// <summary>
        /// APPID
        /// </summary>
        public string APPID { get; set; }
        
        /// <summary>
        /// APPSECRET
        /// </summary>
        public string APPSECRET { get; set; }
        
        /// <summary>
        /// 用户ID
        /// </summary>
        public int? USERID { get; set; }
        
        /// <summary>
        /// 状态
        /// </summary>
        public int? STATUS { get; set; }
        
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

using System;
using Dornelor;

namespace Model
{
    /// <summary>
    /// Field names follow Fw_flowcurrent: BIZGUID, ADDUSERID, EDITUSERID and the times. Status, the
    /// user IDs and the times are all nullable, so callers must handle null. AddUserID is an int,
    /// while Person.ADDUSERID is a long.
    /// </summary>
    public class SyncGetFlowStatusResponseData
    {
        /// <summary>
        /// 业务GUID
        /// </summary>
        public string BIZGUID { get; set; }

        /// <summary>
        /// 状态码
        /// </summary>
        public int? Status { get; set; }

        /// <summary>
        /// 流程状态中文描述
        /// </summary>
        public string StatusTxt { get; set; }

        /// <summary>
        /// 流程状态文字描述
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 添加人
        /// </summary>
        public int? AddUserID { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime? AddTime { get; set; }

        /// <summary>
        /// 编辑人ID
        /// </summary>
        public int? EditUserID { get; set; }

        /// <summary>
        /// 编辑时间
        /// </summary>
        public DateTime? EditTime { get; set; }
    }
}

using Dornelor;

namespace Model
{
    /// <summary>
    /// Ver is a non-nullable int, so an omitted value reads as 0.
    /// </summary>
    public class SyncGetFlowStatusRequest
    {
        /// <summary>
        /// 报表编码，对应TBL_TABLE.CODE
        /// </summary>
        public string RptCode { get; set; }
        /// <summary>
        /// 报表数据唯一码
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// 已经拉取的最大VER
        /// </summary>
        public int Ver { get; set; }
    }
}

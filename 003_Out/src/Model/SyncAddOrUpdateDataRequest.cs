/*
 * Carries one record pushed by a sync client: the report code, the client's GUID for that record,
 * and the record's field values as a KeyValue list.
 */
using System.Collections.Generic;
using Dornelor;

namespace Model
{
    public class SyncAddOrUpdateDataRequest
    {
        /// <summary>
        /// 报表编码，对应TBL_TABLE.CODE
        /// </summary>
        public string RptCode { get; set; }

        /// <summary>
        /// GUID，唯一码，为第三方系统标识唯一性的Code，不能为空，一旦该RPT被同步过，记录被生成，不可再变化
        /// </summary>
        public string GUID { get; set; }
        /// <summary>
        /// 单笔记录的字段信息，不能为空，对应于RPTCODE的所有字段
        /// </summary>
        public List<KeyValue> DataList { get; set; }
    }
}

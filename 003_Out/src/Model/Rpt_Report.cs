/*
 * Holds one rpt_report row: a named, coded report with type, layout and sort values, a TABLEID
 * data source, and filter-field ids for both the main table and the data source.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[rpt_report]的实体类
	/// </summary>
	public class Rpt_report
	{
		/// <summary>
		/// ID is the only DbKey-marked property. DSFIELDIDS keeps several field ids in one String,
		/// whereas the single-field links GROUPWHEREFIELDID and FGROUPWHEREFIELDID are Int32? and
		/// can be null.
		/// </summary>
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>报表名称</summary>
		public String NAME { get; set; }

		/// <summary>报表编号</summary>
		public String CODE { get; set; }

		/// <summary>报表类型</summary>
		public Int32? TYPE { get; set; }

		/// <summary>排列顺序</summary>
		public Int32? SORT { get; set; }

		/// <summary>备注</summary>
		public String NOTE { get; set; }

		/// <summary>主表布局</summary>
		public Int32? MGROUPLAYOUT { get; set; }

		/// <summary>主表过滤字段ID</summary>
		public Int32? GROUPWHEREFIELDID { get; set; }

		/// <summary>数据源ID</summary>
		public Int32? TABLEID { get; set; }

		/// <summary>数据源字段IDS</summary>
		public String DSFIELDIDS { get; set; }

		/// <summary>数据源过滤字段ID</summary>
		public Int32? FGROUPWHEREFIELDID { get; set; }

		/// <summary>添加时间</summary>
		public DateTime? ADDTIME { get; set; }

		/// <summary>修改时间</summary>
		public DateTime? EDITTIME { get; set; }

		/// <summary>用户</summary>
		public Int32? USERID { get; set; }

		/// <summary>唯一标识</summary>
		public String GUID { get; set; }
	}
}

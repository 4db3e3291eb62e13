/*
 * Holds one rpt_reportstructure row: a report element tied to its report by REPORTID and to a
 * parent element by PID, with a TYPE code and audit fields.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[rpt_reportstructure]的实体类
	/// </summary>
	public class Rpt_reportstructure
	{
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>报表ID</summary>
		public Int32? REPORTID { get; set; }

		/// <summary>元素类型</summary>
		public Int32? TYPE { get; set; }

		/// <summary>元素父ID</summary>
		public Int32? PID { get; set; }

		/// <summary>添加时间</summary>
		public DateTime? ADDTIME { get; set; }

		/// <summary>修改时间</summary>
		public DateTime? EDITTIME { get; set; }

		/// <summary>用户</summary>
		public Int32? USERID { get; set; }
	}
}

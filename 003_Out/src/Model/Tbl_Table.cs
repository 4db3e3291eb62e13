/*
 * Holds one tbl_table row: a named, coded table entry with a PID parent link, sort order, note,
 * GUID and audit fields.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[tbl_table]的实体类
	/// </summary>
	public class Tbl_table
	{
		/// <summary>
		/// ID is the only DbKey-marked property. Tbl_table_Ex copies all ten properties here by
		/// hand, so a property added to this class must also be copied there.
		/// </summary>
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>表名</summary>
		public String NAME { get; set; }

		/// <summary>表编号</summary>
		public String CODE { get; set; }

		/// <summary>父ID</summary>
		public Int32? PID { get; set; }

		/// <summary>排列顺序</summary>
		public Int32? SORT { get; set; }

		/// <summary>备注</summary>
		public String NOTE { get; set; }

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

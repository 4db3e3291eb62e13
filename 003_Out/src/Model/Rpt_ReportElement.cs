/*
 * Holds one rpt_reportelement row: a name and value pair of strings attached to an element
 * structure by STRUCTUREID, plus audit fields.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[rpt_reportelement]的实体类
	/// </summary>
	public class Rpt_reportelement
	{
		/// <summary>
		/// ID is the only DbKey-marked property; ELEMENTVALUE is untyped text.
		/// </summary>
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>元素结构ID</summary>
		public Int32? STRUCTUREID { get; set; }

		/// <summary>元素名称</summary>
		public String ELEMENTNAME { get; set; }

		/// <summary>元素值</summary>
		public String ELEMENTVALUE { get; set; }

		/// <summary>添加时间</summary>
		public DateTime? ADDTIME { get; set; }

		/// <summary>修改时间</summary>
		public DateTime? EDITTIME { get; set; }

		/// <summary>用户</summary>
		public Int32? USERID { get; set; }
	}
}

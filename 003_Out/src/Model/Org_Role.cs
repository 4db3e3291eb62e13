/*
 * Holds one org_role row as plain settable properties: a named role with a data-scope type, a GUID
 * and audit fields.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[org_role]的实体类
	/// </summary>
	public class Org_role
	{
		/// <summary>
		/// ID is the only DbKey-marked property; Org_role_resource.ROLEID refers to it as Int32?.
		/// </summary>
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>角色名称</summary>
		public String NAME { get; set; }

		/// <summary>备注</summary>
		public String NOTE { get; set; }

		/// <summary>数据范围类型</summary>
		public Int32? DATASCOPETYPE { get; set; }

		/// <summary>唯一标识</summary>
		public String GUID { get; set; }

		/// <summary>添加时间</summary>
		public DateTime? ADDTIME { get; set; }

		/// <summary>修改时间</summary>
		public DateTime? EDITTIME { get; set; }

		/// <summary>用户</summary>
		public Int32? USERID { get; set; }
	}
}

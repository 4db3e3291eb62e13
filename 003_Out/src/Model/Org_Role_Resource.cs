/*
 * Join row between roles and resources: each instance pairs one ROLEID with one RESOURCEID, both
 * Int32? values set beside the Int64 keys of Org_role and Org_resource.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[org_role_resource]的实体类
	/// </summary>
	public class Org_role_resource
	{
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>角色ID</summary>
		public Int32? ROLEID { get; set; }

		/// <summary>资源ID</summary>
		public Int32? RESOURCEID { get; set; }

		/// <summary>添加时间</summary>
		public DateTime? ADDTIME { get; set; }

		/// <summary>用户</summary>
		public Int32? USERID { get; set; }
	}
}

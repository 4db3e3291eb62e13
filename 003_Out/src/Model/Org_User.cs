/*
 * Holds one org_user row as plain properties with no validation. It carries login and contact
 * details, a department link by both Int32 id and GUID, the last two login times, a status flag
 * and audit fields.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[org_user]的实体类
	/// </summary>
	public class Org_user
	{
		/// <summary>
		/// ID is the only DbKey-marked property. Roles are kept in ROLEIDS as one String, unlike
		/// the one-link-per-row ROLEID in Org_role_resource, and this class does not fix the text's
		/// format. STATUS, VER and ISADMIN are Int32? and may be null, which matches no listed
		/// status value.
		/// </summary>
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>登录名称</summary>
		public String LOGINNAME { get; set; }

		/// <summary>中文姓名</summary>
		public String CNNAME { get; set; }

		/// <summary>登陆密码</summary>
		public String PASSWORD { get; set; }

		/// <summary>邮箱校验码</summary>
		public String EMAILTESTCODE { get; set; }

		/// <summary>邮箱校验时间</summary>
		public DateTime? EMAILTESTTIME { get; set; }

		/// <summary>部门ID</summary>
		public Int32? DEPARTID { get; set; }

		/// <summary>部门GUID</summary>
		public String DEPARTGUID { get; set; }

		/// <summary>邮箱</summary>
		public String EMAIL { get; set; }

		/// <summary>电话</summary>
		public String PHONE { get; set; }

		/// <summary>角色IDS</summary>
		public String ROLEIDS { get; set; }

		/// <summary>备注</summary>
		public String NOTE { get; set; }

		/// <summary>状态,1.启用,2禁用</summary>
		public Int32? STATUS { get; set; }

		/// <summary>版本</summary>
		public Int32? VER { get; set; }

		/// <summary>是否系统管理员</summary>
		public Int32? ISADMIN { get; set; }

		/// <summary>最后登陆时间</summary>
		public DateTime? LASTLOGINTIME { get; set; }

		/// <summary>前一次登陆时间</summary>
		public DateTime? BEFORELOGINTIME { get; set; }

		/// <summary>授权码</summary>
		public String TOKEN { get; set; }

		/// <summary>唯一标识</summary>
		public String GUID { get; set; }

		/// <summary>排列顺序</summary>
		public Int32? SORT { get; set; }

		/// <summary>添加时间</summary>
		public DateTime? ADDTIME { get; set; }

		/// <summary>修改时间</summary>
		public DateTime? EDITTIME { get; set; }

		/// <summary>用户</summary>
		public Int32? USERID { get; set; }
	}
}

/*
 * Holds one org_resource row as settable properties with no logic. Each row is a resource entry
 * linked to its parent through PID, ordered by SORT, and stamped with add and edit times and a
 * USERID.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[org_resource]的实体类
	/// </summary>
	public class Org_resource
	{
		/// <summary>
		/// ID is the only DbKey-marked property and is Int64, while PID, REPORTID and USERID are
		/// Int32?. An ID above 2147483647 therefore cannot be stored in them, and null in those
		/// fields is distinct from 0.
		/// </summary>
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>资源名称</summary>
		public String NAME { get; set; }

		/// <summary>资源编码</summary>
		public String CODE { get; set; }

		/// <summary>备注</summary>
		public String NOTE { get; set; }

		/// <summary>图标</summary>
		public String ICON { get; set; }

		/// <summary>排列顺序</summary>
		public Int32? SORT { get; set; }

		/// <summary>报表ID,1,对应菜单类型为报表或者功能时记录报表ID;2,对应菜单类型为功能时记录代号</summary>
		public Int32? REPORTID { get; set; }

		/// <summary>行为类型,1.表单,2.报表</summary>
		public Int32? ACTIONTYPE { get; set; }

		/// <summary>父ID,0为根节点</summary>
		public Int32? PID { get; set; }

		/// <summary>资源类型,1模块、2菜单、3按钮、4页面</summary>
		public Int32? RESOURCETYPE { get; set; }

		/// <summary>模板名称</summary>
		public String TEMPLATENAME { get; set; }

		/// <summary>函数名称</summary>
		public String FUNNAME { get; set; }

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

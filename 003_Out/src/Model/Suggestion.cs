/*
 * Holds one suggestion row: a sender's name and email, the text and when it was added, with no
 * USERID or EDITTIME.
 */
using System;
using Dornelor;

namespace Model
{
	/// <summary>
	// 表[suggestion]的实体类
	/// </summary>
	public class Suggestion
	{
		[DbKey]
		public Int64 ID { get; set; }

		/// <summary>用户名</summary>
		public String USERNAME { get; set; }

		/// <summary>邮箱</summary>
		public String EMAIL { get; set; }

		/// <summary>建议</summary>
		public String CONTENT { get; set; }

		/// <summary>添加时间</summary>
		public DateTime? ADDTIME { get; set; }
	}
}

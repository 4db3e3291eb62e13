/*
 * Gives callers one object with a Logic accessor for each of its 21 tables and points them all at
 * one database. The string constructor first passes the connection string to BaseDbContext. Its
 * body then copies that string and the inherited _DatabaseType onto every Logic field. The fields
 * are instance fields built by initializers, so each context owns its own Logic objects. The
 * parameterless constructor leaves their connection settings as a new Logic has them.
 */
using System.Data.SqlClient;
using System.Data.Common;
using Dornelor;
using Fdb;

namespace Model
{
    /// <summary>
    /// 数据库上下文对象
    /// </summary>
    public class Qy_Dbcontext : BaseDbContext
    {
        /// <summary>
        /// Assigns nothing to the Logic fields. Their ConnectionString and DatabaseType keep
        /// whatever values a newly created Logic has.
        /// </summary>
        public Qy_Dbcontext()
        {
        }
        
        /// <summary>
        /// 构造后台对象模型
        /// </summary>
        /// <param name="connectionString">数据库连接</param>
        public Qy_Dbcontext(string connectionString)
        :base(connectionString)
        {
            
            // Instance field initializers have already run when this body executes, so each
            // readonly field already holds its Logic object and only that object's properties are
            // set here. Each of the 21 fields gets one pair of lines. A field added below without
            // its own pair keeps Logic's default settings.
            Fw_flow.ConnectionString = connectionString;
            // DatabaseType comes from the inherited _DatabaseType, read after
            // base(connectionString) has finished, not from the parameter. Every table therefore
            // shares the one type held by the base class.
            Fw_flow.DatabaseType = _DatabaseType;
            // Each name here resolves to the Logic field of that name, not to the model class,
            // because members of the enclosing class are found before types in the namespace.
            Fw_flownode.ConnectionString = connectionString;
            Fw_flownode.DatabaseType = _DatabaseType;
            Fw_flowcurrent.ConnectionString = connectionString;
            Fw_flowcurrent.DatabaseType = _DatabaseType;
            Fw_flowhistory.ConnectionString = connectionString;
            Fw_flowhistory.DatabaseType = _DatabaseType;
            Org_depart.ConnectionString = connectionString;
            Org_depart.DatabaseType = _DatabaseType;
            Org_resource.ConnectionString = connectionString;
            Org_resource.DatabaseType = _DatabaseType;
            Org_role.ConnectionString = connectionString;
            Org_role.DatabaseType = _DatabaseType;
            Org_role_resource.ConnectionString = connectionString;
            Org_role_resource.DatabaseType = _DatabaseType;
            Org_user.ConnectionString = connectionString;
            Org_user.DatabaseType = _DatabaseType;
            Rpt_report.ConnectionString = connectionString;
            Rpt_report.DatabaseType = _DatabaseType;
            Rpt_reportelement.ConnectionString = connectionString;
            Rpt_reportelement.DatabaseType = _DatabaseType;
            Rpt_reportstructure.ConnectionString = connectionString;
            Rpt_reportstructure.DatabaseType = _DatabaseType;
            Suggestion.ConnectionString = connectionString;
            Suggestion.DatabaseType = _DatabaseType;
            Sz_accesslog.ConnectionString = connectionString;
            Sz_accesslog.DatabaseType = _DatabaseType;
            Sz_dic.ConnectionString = connectionString;
            Sz_dic.DatabaseType = _DatabaseType;
            Sz_dictype.ConnectionString = connectionString;
            Sz_dictype.DatabaseType = _DatabaseType;
            Tbl_field.ConnectionString = connectionString;
            Tbl_field.DatabaseType = _DatabaseType;
            Tbl_table.ConnectionString = connectionString;
            Tbl_table.DatabaseType = _DatabaseType;
            Ot_Affix.ConnectionString = connectionString;
            Ot_Affix.DatabaseType = _DatabaseType;
            Person.ConnectionString = connectionString;
            Person.DatabaseType = _DatabaseType;
            Sz_syncapp.ConnectionString = connectionString;
            Sz_syncapp.DatabaseType = _DatabaseType;
            
        }
        
        /// <summary>
        /// 第三方同步应用
        /// </summary>
        public readonly Logic<Sz_syncapp> Sz_syncapp = new Logic<Sz_syncapp>();
        /// <summary>
        /// 访问日志表
        /// </summary>
        public readonly Logic<Sz_accesslog> Sz_accesslog = new Logic<Sz_accesslog>();
        /// <summary>
        /// 部门
        /// </summary>
        public readonly Logic<Org_depart> Org_depart = new Logic<Org_depart>();
        /// <summary>
        /// 词条
        /// </summary>
        public readonly Logic<Sz_dic> Sz_dic = new Logic<Sz_dic>();
        /// <summary>
        /// 词库分类
        /// </summary>
        public readonly Logic<Sz_dictype> Sz_dictype = new Logic<Sz_dictype>();
        /// <summary>
        /// 表格字段
        /// </summary>
        public readonly Logic<Tbl_field> Tbl_field = new Logic<Tbl_field>();
        /// <summary>
        /// 表格流程
        /// </summary>
        public readonly Logic<Fw_flow> Fw_flow = new Logic<Fw_flow>();
        /// <summary>
        /// 表格流程节点
        /// </summary>
        public readonly Logic<Fw_flownode> Fw_flownode = new Logic<Fw_flownode>();
        /// <summary>
        /// 表格流程当前运行记录
        /// </summary>
        public readonly Logic<Fw_flowcurrent> Fw_flowcurrent = new Logic<Fw_flowcurrent>();
        /// <summary>
        /// 表格流程历史运行记录
        /// </summary>
        public readonly Logic<Fw_flowhistory> Fw_flowhistory = new Logic<Fw_flowhistory>();
        /// <summary>
        /// 表格单据
        /// </summary>
        public readonly Logic<Rpt_report> Rpt_report = new Logic<Rpt_report>();
        /// <summary>
        /// 表格要素
        /// </summary>
        public readonly Logic<Rpt_reportelement> Rpt_reportelement = new Logic<Rpt_reportelement>();
        /// <summary>
        /// 单据结构定义
        /// </summary>
        public readonly Logic<Rpt_reportstructure> Rpt_reportstructure = new Logic<Rpt_reportstructure>();
        /// <summary>
        /// 资源
        /// </summary>
        public readonly Logic<Org_resource> Org_resource = new Logic<Org_resource>();
        /// <summary>
        /// 角色
        /// </summary>
        public readonly Logic<Org_role> Org_role = new Logic<Org_role>();
        /// <summary>
        /// 角色资源关系
        /// </summary>
        public readonly Logic<Org_role_resource> Org_role_resource = new Logic<Org_role_resource>();
        /// <summary>
        /// 建议
        /// </summary>
        public readonly Logic<Suggestion> Suggestion = new Logic<Suggestion>();
        /// <summary>
        /// 表格
        /// </summary>
        public readonly Logic<Tbl_table> Tbl_table = new Logic<Tbl_table>();
        /// <summary>
        /// 用户
        /// </summary>
        public readonly Logic<Org_user> Org_user = new Logic<Org_user>();
        /// <summary>
        /// 上传的附件
        /// </summary>
        public readonly Logic<Ot_Affix> Ot_Affix = new Logic<Ot_Affix>();
        /// <summary>
        /// 人员
        /// </summary>
        public readonly Logic<Person> Person = new Logic<Person>();

    }
    
}

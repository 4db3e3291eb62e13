/*
 * Builds database connection settings and generates C# source text for a data layer. BaseDbContext
 * keeps one Logic<object> that carries the connection string and DatabaseType, and it hands out
 * new Logic<T> objects that copy both values. DataClassMapper turns a DbInfo into a connection
 * string and creates a BaseDbContext from it. It then loads the table list through that context's
 * Logic<object>, and both constructors do this before CreateDbContextClass or CreateTableClass can
 * use the list. Both generators return the source as one string with CRLF line ends and write
 * nothing to disk.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using Fdb.Access;
using Fdb.Mysql;
using Fdb.Sqlite;
using Dornelor;
using Fdb.SqlServer;

namespace Fdb
{
    /// <summary>
    /// 全局数据库上下文类
    /// </summary>
    public class BaseDbContext
    {
        /// <summary>
        /// 系统中所有表的逻辑对象
        /// </summary>
        private readonly Logic<object> Object = new Logic<object>();
        /// <summary>
        /// Starts as Mysql. Only the connection-string constructor can switch it to SQLite; the
        /// parameterless constructor never copies it into the shared Logic&lt;object&gt;.
        /// </summary>
        public DatabaseType _DatabaseType = DatabaseType.Mysql;

        /// <summary>
        /// 默认构造方法
        /// </summary>
        public BaseDbContext()
        {
            
        }
        /// <summary>
        /// 构造方法(全局数据库上下文)
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        public BaseDbContext(string connectionString)
        {
            this.Object.ConnectionString = connectionString;
            // The appSettings key fyydbtype is compared case-sensitively with "sqlite". A missing
            // key, an empty value or any other text, "SQLite" included, keeps Mysql.
            string appsettings_fyydbtype = System.Configuration.ConfigurationManager.AppSettings["fyydbtype"];

            if (!string.IsNullOrEmpty(appsettings_fyydbtype))
            {
                if (appsettings_fyydbtype.Equals("sqlite"))
                {
                    _DatabaseType = DatabaseType.SQLite;
                }
            }
            // Copied after the check, so the shared Logic<object> and every Logic<T> later made by
            // FetchDbLogic carry the same type.
            Object.DatabaseType = _DatabaseType;
        }

        /// <summary>
        /// Returns the single shared instance, not a copy. FetchDbLogic reads its ConnectionString
        /// and DatabaseType, so changes made through this object reach later FetchDbLogic calls.
        /// </summary>
        public Logic<object> FetchBaseDbLogic()
        {
            return Object;
        }
        //统一快速创建指定表的Logic的方法  
        public Logic<T> FetchDbLogic<T>()
        {
            // A new Logic<T> is built on each call and nothing is cached. The two settings are
            // copied at call time, so later changes to the shared object do not reach Logic
            // objects already returned.
            Logic<T> LogicTmp = new Logic<T>();
            LogicTmp.ConnectionString = this.Object.ConnectionString;
            LogicTmp.DatabaseType = this.Object.DatabaseType;
            return LogicTmp;
        }
    }
    /// <summary>
    /// Reads a database's table list and emits entity and context class source for it; both
    /// constructors replace the field initializers below.
    /// </summary>
    public class DataClassMapper
    {
        /// <summary>
        /// 总上下文对象
        /// </summary>
        public BaseDbContext BaseDbContext = new BaseDbContext();
        /// <summary>
        /// 数据库全局信息
        /// </summary>
        public DbInfo DbInfo = new DbInfo();
        /// <summary>
        /// 所有数据表信息
        /// </summary>
        public List<TableClass> TableList = new List<TableClass>();
        /// <summary>
        /// Comma-separated table names that limit which tables are handled; empty means all. A name
        /// is found by searching for ",name," inside ",list,", so entries must match exactly with
        /// no spaces. For "a,b" the table "b" matches, but "ab" and " b" do not.
        /// </summary>
        public string ContextTbls = String.Empty;

        public DataClassMapper(DbInfo dbInfo)
        {
            this.BaseDbContext = new BaseDbContext(CreateConnString(dbInfo));
            this.DbInfo = dbInfo;
            // Keeps every table returned, without the ContextTbls filter that the other
            // constructor applies.
            this.TableList = this.BaseDbContext.FetchBaseDbLogic().GetDbTableListByConnString(dbInfo.DatabaseName,dbInfo.DatabaseType);
        }
        public DataClassMapper(DbInfo dbInfo, string contextTbls)
        {
            this.BaseDbContext = new BaseDbContext(CreateConnString(dbInfo));
            this.DbInfo = dbInfo;
            this.ContextTbls = contextTbls;
            List<TableClass> tableListSrc = this.BaseDbContext.FetchBaseDbLogic().GetDbTableListByConnString(dbInfo.DatabaseName, dbInfo.DatabaseType);
            foreach (TableClass table in tableListSrc)
            {
                // This match is case-sensitive, while CreateDbContextClass lowercases both sides.
                // So "Orders" in the list drops a table named "orders" at this stage.
                if (String.IsNullOrEmpty(ContextTbls) ||("," + ContextTbls + ",").IndexOf("," + table.TableName + ",") > -1)
                {
                    this.TableList.Add(table); 
                }
            }
        }
        /// <summary>
        /// Chooses the format by the exact lowercase DatabaseType text; any other value, including
        /// different casing, yields an empty string. IP goes into Data Source, which in the access
        /// and sqlite cases is the database file rather than a host.
        /// </summary>
        public string CreateConnString(DbInfo dbInfo)
        {
            string strCon = String.Empty;
            switch (dbInfo.DatabaseType)
            {
                case
                  "mysql":
                    strCon = "Database='" + dbInfo.DatabaseName + "';Data Source='" + dbInfo.IP + "';User Id='" +
                        dbInfo.UserName + "';Password='" + dbInfo.Password + "';charset='utf8';pooling=true;"; break;
                case
                    "access":
                    strCon = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbInfo.IP; break;
                case
                  "sqlite":
                    strCon = "Data Source=" + dbInfo.IP + ";Version=3"; break;
                   case
                   "sqlserver":
                    strCon = "Data Source=" + dbInfo.IP + ";Initial Catalog=" + dbInfo.DatabaseName + ";Persist Security Info=True;User ID=" + dbInfo.UserName + ";Password=" + dbInfo.Password; break;
                 case
                   "oracle":
                    strCon = "Data Source=" + dbInfo.IP + ";User Id=" + dbInfo.UserName + ";Password=" + dbInfo.Password + ";"; break;
            }
            return strCon;
        }
           
        /// <summary>
        /// 生成系统上下文类的代码
        /// </summary>
        /// <returns></returns>
        public string CreateDbContextClass()
        {

            string dbtype = "";
            // Maps the DbInfo type text to the DatabaseType member name that is written into the
            // generated constructor; an unmatched value leaves dbtype empty.
            switch(this.DbInfo.DatabaseType)
            {
             case
                  "mysql":
                     dbtype = "Mysql";break;
             case
                    "access":
                      dbtype = "OLEDB";break;
             case
                  "sqlite":
                      dbtype = "SQLite"; break;
             case
                   "sqlserver":
                      dbtype = "SqlServer"; break;
             case
                   "oracle":
                      dbtype = "Oracle"; break;
                      
            }

            string strTablesinfo = string.Empty;

            strTablesinfo += "using System;\r\n";
            strTablesinfo += "using System.Collections.Generic;\r\n";
            strTablesinfo += "using System.Linq;\r\n";
            strTablesinfo += "using System.Text;\r\n";
            strTablesinfo += "using Dornelor;\r\n";
            strTablesinfo += "using Fdb;\r\n";
            strTablesinfo += "using Model;\r\n";
            // The generated class is named from DatabaseName passed through
            // StringHelper.FirstLetterUpper, plus "_DbContext". It derives from BaseDbContext, so
            // it inherits the fyydbtype handling of the base constructor.
            strTablesinfo += "public class " + StringHelper.FirstLetterUpper(this.DbInfo.DatabaseName) + "_DbContext : BaseDbContext\r\n";
            strTablesinfo += "{\r\n";
            // Three loops apply the same case-insensitive filter. They emit a readonly Logic field
            // per table, then the constructor assignments, then the CreateTable chain.
            foreach (TableClass table in this.TableList)
            {
                if(string.IsNullOrEmpty(ContextTbls)||(","+ContextTbls+",").ToLower().IndexOf(("," + table.TableName + ",").ToLower())>-1)
                {
                 // Writes the adjusted name back into the TableList entry, so the second and third
                 // loops emit the same identifier as this field declaration.
                 table.TableName = StringHelper.FirstLetterUpper(table.TableName);
                strTablesinfo += "    /// <summary>\r\n";
                strTablesinfo += "    /// " + table.TableCNName + "逻辑对象\r\n";
                strTablesinfo += "    /// </summary>\r\n";
                strTablesinfo += "    public readonly Logic<" + table.TableName + "> " + table.TableName + " = new Logic<" + table.TableName + ">();\r\n";
                }
            }
            strTablesinfo += "    /// <summary>\r\n";
            strTablesinfo += "    /// 默认构造方法\r\n";
            strTablesinfo += "    /// </summary>\r\n";
            strTablesinfo += "    public " + StringHelper.FirstLetterUpper(this.DbInfo.DatabaseName) + "_DbContext()\r\n";
            strTablesinfo += "    {\r\n";
            strTablesinfo += "    \r\n";
            strTablesinfo += "    }\r\n";
            strTablesinfo += "    /// <summary>\r\n";
            strTablesinfo += "    /// 全局数据库上下文构造方法\r\n";
            strTablesinfo += "    /// </summary>\r\n";
            strTablesinfo += "    /// <param name=\"connectionString\">数据库连接字符串</param>\r\n";
            // The generated constructor passes the string to the base. It also sets each table
            // Logic's ConnectionString, and its DatabaseType from the member chosen above rather
            // than from the fyydbtype setting.
            strTablesinfo += "    public " + StringHelper.FirstLetterUpper(this.DbInfo.DatabaseName) + "_DbContext(string connectionString) : base(connectionString)\r\n";
            strTablesinfo += "    {\r\n";
            foreach (TableClass table in this.TableList)
            {
                if(string.IsNullOrEmpty(ContextTbls)||(","+ContextTbls+",").ToLower().IndexOf(("," + table.TableName + ",").ToLower())>-1)
                {
                strTablesinfo += "        this." + table.TableName + ".ConnectionString = connectionString;\r\n";
                strTablesinfo += "        this." + table.TableName + ".DatabaseType = DatabaseType." + dbtype + ";\r\n";
                }
            }
            
            strTablesinfo += "    }\r\n";
            strTablesinfo += "    /// <summary>\r\n";
            strTablesinfo += "    /// 创建所有系统表\r\n";
            strTablesinfo += "    /// </summary>\r\n";
            strTablesinfo += "    /// <returns></returns>\r\n";
            strTablesinfo += "    public ExecuteResult CreateTable()\r\n";
            strTablesinfo += "    {\r\n";
            strTablesinfo += "        ExecuteResult er = new ExecuteResult();\r\n";
            foreach (TableClass table in this.TableList)
            {
                if(string.IsNullOrEmpty(ContextTbls)||(","+ContextTbls+",").ToLower().IndexOf(("," + table.TableName + ",").ToLower())>-1)
                {
                // Each generated call overwrites er and returns at the first failure, so tables
                // after a failed one are not created. With no tables, the generated method returns
                // a new ExecuteResult untouched.
                strTablesinfo += "        er = " + table.TableName + ".CreateTable();\r\n";
                strTablesinfo += "        if (!er.Success) return er;\r\n";
                }
            }
            strTablesinfo += "        return er;\r\n";
            strTablesinfo += "    }\r\n";
            strTablesinfo += "}\r\n";
            return strTablesinfo;
        }
        /// <summary>
        /// Reads the column list live through the shared Logic&lt;object&gt; for the named table,
        /// then emits one Model class with an auto-property per column.
        /// </summary>
        public string CreateTableClass(string tableName)
        {
            List<FieldClass> fieldList = this.BaseDbContext.FetchBaseDbLogic().GetTblFieldListByConnString(this.DbInfo.DatabaseName, this.DbInfo.DatabaseType, tableName);
            string strCreateTable = string.Empty;

            strCreateTable += "using System;\r\n";
            strCreateTable += "using System.Collections.Generic;\r\n";
            strCreateTable += "using System.Linq;\r\n";
            strCreateTable += "using System.Text;\r\n";
            strCreateTable += "using System.Data;\r\n";
            strCreateTable += "using Dornelor;\r\n";
            string tableCNName = tableName;
            // Finds the table's description case-insensitively and falls back to tableName itself
            // when no entry matches. Entries scanned up to the match also get their TableName
            // rewritten in TableList.
            foreach (TableClass table in this.TableList)
            {
                table.TableName = StringHelper.FirstLetterUpper(table.TableName);
                if (table.TableName.ToLower().Equals(tableName.ToLower()))
                {
                    tableCNName = table.TableCNName;
                    break;
                }
            }
            strCreateTable += "namespace Model\r\n";
            strCreateTable += "{\r\n";
            strCreateTable += "    /// <summary>\r\n";
            strCreateTable += "    /// " + tableCNName + "\r\n";
            // Embeds the current local time, so output for the same table differs between runs
            // made at different times.
            strCreateTable += "    /// " + System.DateTime.Now + "\r\n";
            // More than one key column only adds a warning to the class comment; the loop below
            // still gives each key column its own [DbKey].
            int keyCount = fieldList.Count(p=>p.IsPrimaryKey);
            if (keyCount > 1)
            {
                strCreateTable += "    /// 注：此实体包含多个主键属性[DbKey]，请在对应数据表增加一个组合的字段，再生成实体代码。\r\n";
                strCreateTable += "    /// 此版本Fdb只支持单字段主键。\r\n";
                strCreateTable += "    /// 然后在实体代码中手动给组合的字段属性加上[DbKey]特性。\r\n";
            }
            strCreateTable += "    /// </summary>\r\n";     
            strCreateTable += "    public class " + tableName + "\r\n";
            strCreateTable += "    {\r\n";
            string keyInfo;
            foreach (FieldClass field in fieldList)
            {
                strCreateTable += "        /// <summary>\r\n";
                strCreateTable += "        /// " + field.FieldCNName + "\r\n";
                strCreateTable += "        /// </summary>\r\n";
                if (field.IsPrimaryKey)
                {
                    keyInfo = "        [DbKey]\r\n";
                    // Oracle decimal keys get a DbKey that names the sequence "SEQ_" plus the
                    // table name, with true; for table Orders that is SEQ_Orders. Other key
                    // columns keep the bare [DbKey].
                    if (this.DbInfo.DatabaseType.ToLower().Equals("oracle"))
                    {
                        if (field.FieldTypeName.Equals("decimal"))
                        {
                            keyInfo = "        [DbKey(\"SEQ_" + tableName + "\",true)] //描述部分对应的是oracle序列，第二参数为true代表代码级别填充主键，false代表由数据表自动填充主键，如触发器完成填充。此处可自行修改！\r\n";
                        }
                    }
                    strCreateTable += keyInfo;
                }
                // FieldTypeName and FieldName are written verbatim, so they must already be valid
                // C# type and identifier text.
                strCreateTable += "        public " + field.FieldTypeName + " " + field.FieldName + " { get; set; }\r\n";
            }
            strCreateTable += "    }\r\n";
            strCreateTable += "}\r\n";

            return strCreateTable;
        }
    }
}

/*
 * Defines the generic base for per-database data handlers and a factory that picks one.
 * DBHandler<T> ties entity type T to a table named after the type and to the key property returned
 * by ReflectHelper.getFirstDbKeyField. It declares the provider-specific queries as abstract. It
 * implements the shared reflection work: turning an entity into column values, building a
 * parameterised where clause with matching parameters, and filling an entity from a DataRow.
 * FetchByKey and WriteToDb combine these with the abstract Fetch, Insert and Update.
 * DBHandlerFactory resolves a connection string and returns the Manager for the requested
 * DatabaseType.
 */
using System;
using System.Configuration;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.Data.SqlClient;
using Dornelor;
using System.Data.Common;

namespace Fdb
{
    public abstract class DBHandler<T>
    {
        public DatabaseType _DatabaseType;
        public string connectionString = null;
        /// <summary>
        /// Null unless set by the second constructor or by the factory's transaction overload.
        /// </summary>
        public DbTransaction _DbTransaction = null;
        /// <summary>
        /// Set from typeof(T).Name, so an entity class must carry its table's exact name;
        /// InitPagedQuery copies it into PagedQuery.TableName.
        /// </summary>
        public string _TableName = string.Empty;
        /// <summary>
        /// Read once at construction from ReflectHelper.getFirstDbKeyField.
        /// </summary>
        public PropertyInfo _KeyProper = null;

        #region 抽象方法


        /// <summary>
        /// The members below up to the region end have no body here. Each Manager class the factory
        /// instantiates with new must supply them, since it is not abstract.
        /// </summary>
        public abstract List<TableClass> GetDbTableList(string dbname);
        public abstract List<FieldClass> GetTblFieldList(string dbname, string tblname);



        public abstract ExecuteResult TestConnnection();

        public abstract DataTable GetDataTable(string sql);

        public abstract DataTable GetDataTable(string sql, NHashtable ht);

        public abstract ExecuteResult ExecuteSQLWithResult(string sql);

        public abstract ExecuteResult ExecuteSQLWithConn(string conn, string sql);

        public abstract ExecuteResult ExecuteSQLWithResult(string sql, NHashtable ht);

        public abstract object GetDataObject(string sql);

        public abstract object GetDataObject(string sql, NHashtable ht);

        public abstract DataTable GetDataTable(PagedQuery pagedQuery);

        public abstract int GetCount(PagedQuery pagedQuery);

        public abstract ExecuteResult Insert(string tableName, NHashtable ht);

        public abstract ExecuteResult Insert(T t);

        public abstract ExecuteResult Update(string tableName, NHashtable ht, string where);

        public abstract ExecuteResult Update(T t);

        public abstract ExecuteResult Delete(long id);

        public abstract ExecuteResult Delete(Guid guid);

        public abstract ExecuteResult Delete(T t);

        public abstract T Fetch(long id);

        public abstract T Fetch(Guid guid);

        public abstract T Fetch(string sql);

        public abstract T Fetch(string sql, NHashtable ht);

        public abstract T Fetch(T t);

        public abstract List<T> FetchList();

        public abstract List<T> FetchList(string sql);

        public abstract List<T> FetchList(string sql, NHashtable ht);

        public abstract List<T> FetchList(T t, string whereClause);

        public abstract List<T> FetchList(T t);

        public abstract List<T> FetchList(DataRow[] drs);

        public abstract List<T> FetchPageList(T t, PagedQuery pagedQuery);

        public abstract int FetchCount(T t, PagedQuery pagedQuery);

        public abstract int FetchCount(T t);

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="databaseType">数据库类型枚举</param>
        public DBHandler(DatabaseType databaseType)
        {
            // Both constructors resolve the table name and key property once by reflection; the
            // second one also stores the transaction.
            _TableName = typeof(T).Name;
            _KeyProper = ReflectHelper.getFirstDbKeyField<T>();
            _DatabaseType = databaseType;
        }
       /// <summary>
       /// 构造函数
       /// </summary>
        /// <param name="databaseType">数据库类型枚举</param>
       /// <param name="dbTransaction">事务处理对象</param>
        public DBHandler(DatabaseType databaseType, DbTransaction dbTransaction)
        {
            _TableName = typeof(T).Name;
            _KeyProper = ReflectHelper.getFirstDbKeyField<T>();
            _DatabaseType = databaseType;
            _DbTransaction = dbTransaction;
        }

        #endregion
        #region "常规方法"

        /// <summary>
        /// 反射实体对象的内容值
        /// </summary>
        /// <param name="t">泛型实体类型</param>
        /// <returns>哈希表</returns>
        public virtual NHashtable CreateContentValues(T t)
        {
            // Builds column-name to value pairs for writing T. Properties reported by
            // IsOnlyReadField are skipped, and null values are left out entirely. A value equal to
            // its type's MinValue is still added, but with a null value, so MinValue acts as a
            // marker for storing NULL. The type test uses the lowercase type name, so "int" also
            // matches Int64 and nullable wrappers.
            NHashtable ht = new NHashtable();
            PropertyInfo[] pInfoArray = GetPropertyInfoArray();
            foreach (PropertyInfo p in pInfoArray)
            {
                if (IsOnlyReadField(p.Name))
                    continue;
                object obj = p.GetValue(t, null);
                string objType =p.PropertyType.ToString().ToLower();
                if (obj != null)
                {
                    if (objType.IndexOf("int") > -1)
                    {
                        // Integer values are widened to long and compared with Int32.MinValue, so
                        // an Int64 property holding exactly -2147483648 is also written as null.
                        long val = Convert.ToInt64(obj);
                        if (val == Int32.MinValue) obj = null;
                    }
                    if (objType.IndexOf("double") > -1)
                    {
                        double val = Convert.ToDouble(obj);
                        if (val == Double.MinValue) obj = null;
                    }
                    if (objType.IndexOf("decimal") > -1)
                    {
                        decimal val = Convert.ToDecimal(obj);
                        if (val == Decimal.MinValue) obj = null;
                    }
                    if (objType.IndexOf("datetime") > -1)
                    {
                        DateTime val = Convert.ToDateTime(obj);
                        if (val == DateTime.MinValue) obj = null;
                    }
                    ht.Add(p.Name, obj);
                }
            }
            return ht;
        }
        /// <summary>
        /// 创建查询条件
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public string BuildWhere(T t)
        {
            // A null entity gives an empty clause, whereas BuildParams returns null for the same
            // input.
            if (t == null)
                return String.Empty;
            // Placeholders are @name, or :name when the type is Oracle.
            string placeholder = "@";
            if (this._DatabaseType == DatabaseType.Oracle)
            {
                placeholder = ":";
            }
            string whereClause = String.Empty;
            PropertyInfo[] pInfoArray = GetPropertyInfoArray();
            string orWhere = string.Empty;
            foreach (PropertyInfo p in pInfoArray)
            {

                object obj =p.GetValue(t, null);

                if (obj != null)
                {
                    string objType = obj.GetType().ToString();
                    // A non-string key whose value is 0 is treated as unset and skipped, so an
                    // entity with a default numeric key adds no key condition.
                    if (IsPrimaryKey(p.Name))
                    {
                        if (objType.IndexOf("System.String") == -1)//非字符串类型
                        {
                            if (Convert.ToInt64(obj.ToString()) == 0)
                            {
                                continue;
                            }
                        }
                    }
                    // For strings, "%%" means no filter. A value containing % becomes a like
                    // condition in the or group. Any other value, the empty string included,
                    // becomes an equality joined with and.
                    if (objType.IndexOf("System.String") > -1)
                    {
                        if (!obj.ToString().Equals("%%"))
                        {
                            string op = obj.ToString().IndexOf("%") > -1 ? " like " : "=";
                            if (op.Trim().Equals("like"))
                            {
                                if (!String.IsNullOrEmpty(orWhere)) orWhere += " or  ";
                                orWhere += p.Name + op + placeholder + p.Name;
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(whereClause)) whereClause += " and ";
                                whereClause += p.Name + op + placeholder + p.Name;
                            }
                        }
                    }
                    else if (objType.IndexOf("Int") > -1)
                    {
                        // -10000 marks an unused integer or decimal filter. Only the exact text
                        // "-10000" is skipped: a decimal -10000.00 prints as "-10000.00" and still
                        // filters. Values of other types, DateTime, double and bool among them,
                        // never add a condition.
                        if (!obj.ToString().Equals("-10000"))
                        {
                            if (!String.IsNullOrEmpty(whereClause)) whereClause += " and ";
                            whereClause += p.Name + "=" + placeholder + p.Name;
                        }
                    }
                    else if (objType.IndexOf("Decimal") > -1)
                    {
                        if (!obj.ToString().Equals("-10000"))
                        {
                            if (!String.IsNullOrEmpty(whereClause)) whereClause += " and ";
                            whereClause += p.Name + "=" + placeholder + p.Name;
                        }
                    }
                }
            }
            // The like conditions are ORed inside parentheses and appended after the and-joined
            // equalities. Example: Code "x", Age 5, Name "%ab%" and Memo "%c" give "Code=@Code and
            // Age=@Age and (Name like @Name or  Memo like @Memo)". The order follows property
            // order.
            if (!String.IsNullOrEmpty(orWhere))
            {
                orWhere = "(" + orWhere + ")";
            }
            if (!String.IsNullOrEmpty(whereClause))
            {
                if (!String.IsNullOrEmpty(orWhere)) whereClause += " and ";
            }
            whereClause += orWhere;
            return whereClause;
        }

        /// <summary>
        /// 创建参数列表,用于执行带参数的sql语句
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public NHashtable BuildParams(T t)
        {
            // Mirrors BuildWhere's skip rules, so each placeholder emitted there has a value here
            // and no extra keys appear. Any change to either method's rules must be made in both.
            if (t == null)
                return null;
            NHashtable ht = new NHashtable();
            PropertyInfo[] pInfoArray = GetPropertyInfoArray();
            foreach (PropertyInfo p in pInfoArray)
            {
                object obj = p.GetValue(t, null);
                if (obj != null)
                {
                    string objType = obj.GetType().ToString();
                    if (IsPrimaryKey(p.Name))
                    {
                        if (objType.IndexOf("System.String") == -1)//非字符串类型
                        {
                            if (Convert.ToInt64(obj.ToString()) == 0)
                            {
                                continue;
                            }
                        }
                    }
                    if (objType.IndexOf("System.String") > -1)
                    {
                        if (!obj.ToString().Equals("%%"))
                        {
                            ht.Add(p.Name, obj);
                        }
                    }
                    else if (objType.IndexOf("Int") > -1)
                    {
                        if (!obj.ToString().Equals("-10000"))
                        {
                            ht.Add(p.Name, obj);
                        }
                    }
                    else if (objType.IndexOf("Decimal") > -1)
                    {
                        if (!obj.ToString().Equals("-10000"))
                        {
                            ht.Add(p.Name, obj);
                        }
                    }
                }
            }
            return ht;
        }
        /// <summary>
        /// 获取实体对象的属性信息
        /// </summary>
        /// <returns></returns>
        public PropertyInfo[] GetPropertyInfoArray()
        {
            PropertyInfo[] pInfoArray = null;
            // If reflection over T throws, including while creating an instance, the catch leaves
            // pInfoArray null, so this returns null instead of throwing.
            try
            {
                Type objType = typeof(T);

                object instance = Activator.CreateInstance(objType);
                pInfoArray = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            }
            catch (Exception)
            { }
            return pInfoArray;
        }
        /// <summary>
        /// 根据属性名称获取对应实体值
        /// </summary>
        /// <param name="t"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object GetPropertyValue(T t, string propertyName)
        {
            Type objType = typeof(T);
            // The lookup is case-sensitive; an unknown name returns null rather than throwing.
            PropertyInfo pInfo = objType.GetProperty(propertyName);
            if (pInfo == null) return null;
            return pInfo.GetValue(t, null);
        }
        /// <summary>
        /// 判断实体中的某个属性是否为主键
        /// </summary>
        /// <param name="properName"></param>
        /// <returns></returns>
        public bool IsPrimaryKey(string properName)
        {
            // Asks ReflectHelper for the key properties on every call and compares names
            // case-sensitively; BuildWhere and BuildParams call this once per non-null property.
            List<PropertyInfo> keyFields = ReflectHelper.getDbKeyFields<T>();
            foreach (PropertyInfo p in keyFields)
            {
                if (p.Name.Equals(properName))
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsOnlyReadField(string properName)
        {
            // Same pattern for read-only properties, which CreateContentValues leaves out.
            List<PropertyInfo> readOnlyFields = ReflectHelper.getDbOnlyReadFields<T>();
            foreach (PropertyInfo p in readOnlyFields)
            {
                if (p.Name.Equals(properName))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbname"></param>
        /// <returns></returns>
        public virtual ExecuteResult CreateDB(string connectionString,string dbname)
        {
            // Returns null unless a derived handler overrides it; the other schema methods below
            // likewise return null or false.
            return null;
        }
        /// <summary>
        /// 判断表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public virtual bool IsTableExist(string tableName)
        {
            return false;
        }
        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public virtual ExecuteResult CreateTable(string tableName)
        {
            return null;
        }
        /// <summary>
        /// 修改表名
        /// </summary>
        /// <param name="oldTableName"></param>
        /// <param name="newTableName"></param>
        /// <returns></returns>
        public virtual ExecuteResult ModifyTable(string oldTableName,string newTableName)
        {
            return null;
        }
        /// <summary>
        /// 判断字段在表中是否存在
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public virtual bool IsFieldExist(FieldClass field)
        {
            return false;
        }
        /// <summary>
        /// 在表中增加字段
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public virtual ExecuteResult CreateField(FieldClass field)
        {
            return null;
        }
        /// <summary>
        /// 在表中删除字段
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public virtual ExecuteResult DeleteField(FieldClass field)
        {
            return null;
        }
        /// <summary>
        /// 修改表中字段类型
        /// </summary>
        /// <param name="oldField"></param>
        /// <param name="newField"></param>
        /// <returns></returns>
        public virtual ExecuteResult ModifyField(FieldClass oldField,FieldClass newField)
        {
            return null;
        }
        /// <summary>
        /// 按泛类型的变量创建表结构
        /// </summary>
        /// <returns></returns>
        public virtual ExecuteResult CreateTable()
        {
            return null;
        }

        /// <summary>
        /// 创建业务流程视图
        /// </summary>
        /// <returns></returns>
        public virtual ExecuteResult CreateBizFlowView(string flowCode, string bizViewName, string primary, string datasouceSQL)
        {
            return null;
        }
        /// <summary>
        /// 获取动态表格的序号
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <param name="itemIndex"></param>
        /// <returns></returns>
        public int GetRowNum(PagedQuery pagedQuery, object itemIndex)
        {
            int seqnoBase=0;
            int seqno=0;
            try{
            // A null or non-numeric itemIndex makes int.Parse or ToString throw, and the catch
            // sets the base to 0.
            seqnoBase = int.Parse(itemIndex.ToString());
            }
            catch
            {
                seqnoBase = 0;
            }
            // Turns a row position within the page into a position over all pages. Example:
            // PageIndex 3, PageSize 10 and itemIndex "4" give 4 + 2 * 10 = 24.
            seqno = seqnoBase + (pagedQuery.PageIndex - 1) * pagedQuery.PageSize;
            return seqno;
        }
        /// <summary>
        /// 添加空行(补单数)
        /// </summary>
        /// <param name="pagedQuery"></param>
        /// <returns></returns>
        public string AddEmptyRows(PagedQuery pagedQuery, int rows)
        {

            string emptyHtml = string.Empty;
            // Pads a short page with PageSize minus PageRecordCount rows, and the rows argument
            // sets the number of &nbsp; cells in each. Example: PageSize 10, PageRecordCount 7 and
            // rows 3 give three rows of three cells. A full or overfull page gives none.
            for (int i = 0; i < pagedQuery.PageSize - pagedQuery.PageRecordCount; i++)
            {
                emptyHtml += "<tr>";
                for (int j = 0; j < rows; j++)
                {
                    emptyHtml += "<td>";
                    emptyHtml += "&nbsp;";
                    emptyHtml += "</td>";
                }
                emptyHtml += "</tr>\n";
            }
            return emptyHtml;
        }
        /// <summary>
        /// 初始化查询参数
        /// </summary>
        /// <param name="t"></param>
        /// <param name="pagedQuery"></param>
        public void InitPagedQuery(T t,PagedQuery pagedQuery)
        {
            //临时存储pagedQuery
            //每次刷新页面，pagedQuery的TMPWhereClause都设置为最原始的值
            pagedQuery.TMPWhereClause = pagedQuery.WhereClause;
            //每次刷新页面，pagedQuery的TMPParamList都先清空，再重新从原始的参数值赋值
            pagedQuery.TMPParamList.Clear();
            // A null ParamList is allowed; only the copy step is skipped.
            if (pagedQuery.ParamList != null)
            {
                foreach (string key in pagedQuery.ParamList.Keys)
                {
                    pagedQuery.TMPParamList.Add(key, pagedQuery.ParamList[key]);
                }
            }
            //全局条件追加到pagedQuery的TMPWhereClause上
            string whereClause = BuildWhere(t);
            //全局参数也追加到pagedQuery的TMPParamList上
            NHashtable ht = BuildParams(t);
            //pagedQuery的TableName属性始终执行本泛型对应的表
            pagedQuery.TableName = _TableName;

            // Joins the caller's clause and the entity clause with and only when both are
            // non-empty. Example: WhereClause "State=1" with BuildWhere "Code=@Code" gives
            // "State=1 and Code=@Code".
            if (!String.IsNullOrEmpty(pagedQuery.TMPWhereClause))
            {
                if (!String.IsNullOrEmpty(whereClause))
                {
                    pagedQuery.TMPWhereClause += " and ";
                }
            }
            pagedQuery.TMPWhereClause += whereClause;
            // BuildParams returns null only for a null entity, in which case no entity parameters
            // are added.
            if (ht != null)
            {
                foreach (string key in ht.Keys)
                {
                    pagedQuery.TMPParamList.Add(key, ht[key]);
                }
            }
        }
        /// <summary>
        /// 执行带参数的存储过程.
        /// </summary>
        /// <param name="storedProcName">存储过程名字</param>
        /// <param name="parameters">存储过程参数</param>
        /// <returns>受影响的行数</returns>
        public virtual int RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            // Returns -1 unless a derived handler overrides it.
            return -1;
        }

        #region 事务

        #region 做事务处理

        /// <summary>
        /// 使用了事务的插入数据
        /// </summary>
        /// <returns></returns>
        public virtual ExecuteResult BeginTransaction()
        {
            return null;
        }
        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="storeProcName"></param>
        /// <returns></returns>
        public virtual DataTable GetDataTableWithStoreProc(string storeProcName)
        {
            return null;
        }
        /// <summary>
        /// 获取数据表
        /// </summary>
        /// <param name="storeProcName"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public virtual DataTable GetDataTableWithStoreProc(string storeProcName, NHashtable ht)
        {
            return null;
        }

        #endregion

        #endregion


        #region 其他

        /// <summary>
        /// 执行SQL事务
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public virtual ExecuteResult ExcuteTransactionSQL(string sql, NHashtable ht)
        {
            return null;
        }
        /// <summary>
        /// 根据sql获取一行数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual DataRow GetDataRow(string sql)
        {
            DataTable dt = new DataTable();

            try
            {
                dt = GetDataTable(sql, null);

            }
            catch (Exception ee)
            {
                throw ee;
            }

            // Only the first row is returned; further rows are ignored, and an empty result gives
            // null.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt.Rows[0];
            }
        }
        public virtual DataRow GetDataRow(string sql, NHashtable ht)
        {
            DataTable dt = new DataTable();

            try
            {
                dt = GetDataTable(sql, ht);

            }
            catch (Exception ee)
            {
                throw ee;
            }

            if (dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt.Rows[0];
            }
        }

        /// <summary>
        /// 通过数据实体类的主键获取实体
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public virtual T FetchByKey(T t)
        {
            Type objType = typeof(T);
            PropertyInfo pi = ReflectHelper.getFirstDbKeyField<T>();
            // tResult is replaced by the Fetch result in both branches below; WriteToDb treats a
            // null result as no stored row.
            T tResult = Activator.CreateInstance<T>();

            string keyTypeName = pi.PropertyType.ToString().ToLower();
            object keyValue = pi.GetValue(t, null);
            // Key types whose lowercase name contains int, double or decimal are converted by
            // ConvertHelper.ConvertToLongWithOutNull and read through Fetch(long).
            if (keyTypeName.IndexOf("int") > -1 || keyTypeName.IndexOf("double") > -1 || keyTypeName.IndexOf("decimal") > -1)
            {
                //如果是整数类型数据，先赋值0，读取的时候根据0向上取
                long keyValueLong = ConvertHelper.ConvertToLongWithOutNull(keyValue);
                tResult = Fetch(keyValueLong);//必须通过类型的主键去读，否则如果类型转换的时候数据库支持不好，结果可能为空
                if (tResult != null)
                {
                    // A stored row with key 0 is refused. A new entity whose numeric key is still
                    // 0 would match that row, and WriteToDb would update it instead of inserting.
                    if (keyValueLong == 0)
                    {
                        throw new Exception("表" + objType.Name + "中主键字段" + pi.Name + "存在0值的记录，WriteToDb方法不适用于新增。建议针对该表单独使用Insert或Update方法。");
                    }
                }
            }
            else
            {
                // Other key types, such as string or Guid, are set on an otherwise default
                // instance and looked up through Fetch(T).
                pi.SetValue(tResult, keyValue, null);
                tResult = Fetch(tResult);
            }
            return tResult;
        }
        /// <summary>
        /// 通过数据行生成实体
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public virtual T Fetch(DataRow dr)
        {
            // A null row gives default(T). Each public property is read from the column of the
            // same name, so a property without a matching column makes the DataRow indexer throw.
            if (dr == null) return default(T);
            T tResult = Activator.CreateInstance<T>();
            PropertyInfo[] pInfoArray = GetPropertyInfoArray();
            foreach (PropertyInfo p in pInfoArray)
            {
                string objType = p.PropertyType.ToString();
                string keyName = p.Name;
                object drVal = dr[keyName];
                // DBNull becomes an empty string for string properties and null for all others.
                if (drVal == System.DBNull.Value)
                {
                    if (objType.IndexOf("System.String") > -1)
                    {
                        p.SetValue(tResult, string.Empty, null);
                    }
                    else
                    {
                        p.SetValue(tResult, null, null);
                    }
                }
                else
                {
                    // Int64 matching uses IndexOf, so nullable long properties take this path too;
                    // the value is converted through its text.
                    if (objType.IndexOf("System.Int64") > -1)
                    {
                        p.SetValue(tResult, Convert.ToInt64(drVal.ToString()), null);
                    }
                    else{
                        if (drVal.GetType().ToString().ToLower().Equals("system.boolean"))
                        {
                            // A boolean column is stored as the int 1 or 0, so the target property
                            // must accept an int.
                            drVal = drVal.ToString().ToLower().Equals("true") ? 1 : 0;
                            p.SetValue(tResult, drVal, null);
                        }
                        else if (drVal.GetType().ToString().ToLower().Equals("system.byte[]"))//image类型
                        {
                            // A byte array is turned into an Image only when the property type is
                            // named Image. For any other property type nothing is assigned, and
                            // the property keeps its default.
                            if (p.PropertyType.Name.ToLower().Equals("image"))//image类型
                            {
                                byte[] byteArray = new byte[0];
                                byteArray = (byte[])drVal;
                                System.IO.MemoryStream ms = new System.IO.MemoryStream(byteArray);
                                drVal = System.Drawing.Image.FromStream(ms);
                                p.SetValue(tResult, drVal, null);
                            }
                        }
                        else if (objType.Equals("System.Nullable`1[System.Double]"))
                        {
                            // The exact nullable checks run before the IndexOf("System.Decimal")
                            // test, which would also match a nullable decimal; empty text becomes
                            // null.
                            if (String.IsNullOrEmpty(drVal.ToString()))
                            {
                                drVal = null;
                            }
                            else
                            {
                                drVal = Double.Parse(drVal.ToString());
                            }
                            p.SetValue(tResult, drVal, null);
                        }
                        else if (objType.Equals("System.Nullable`1[System.Decimal]"))
                        {
                            if (String.IsNullOrEmpty(drVal.ToString()))
                            {
                                drVal = null;
                            }
                            else
                            {
                                drVal = Decimal.Parse(drVal.ToString());
                            }
                            p.SetValue(tResult, drVal, null);
                        }
                        else if (objType.IndexOf("System.Decimal") > -1)
                        {
                            // Reached only by non-nullable decimal properties, because the
                            // nullable form was matched exactly above.
                            p.SetValue(tResult, Convert.ToDecimal(drVal.ToString()), null);
                        }
                        else if (objType.IndexOf("System.Int32") > -1)
                        {
                            // Int32 matching uses IndexOf, so nullable int properties land here
                            // too.
                            p.SetValue(tResult, Convert.ToInt32(drVal.ToString()), null);
                        }
                        else if (objType.IndexOf("System.DateTime") > -1)
                        {
                            p.SetValue(tResult, Convert.ToDateTime(drVal.ToString()), null);
                        }
                        else
                        {
                            // Strings, Guid and any remaining types are assigned as the row
                            // returned them, so the column's runtime type must fit the property.
                            p.SetValue(tResult, drVal, null);
                        }
                    }
                }
            }
            return tResult;
        }
        /// <summary>
        /// 向数据库中写入数据。如果已有数据直接修改，否则新增
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public virtual ExecuteResult WriteToDb(T t)
        {
            // A null FetchByKey result means no stored row, so t is inserted as given.
            T tDb = FetchByKey(t);
            if (tDb == null) {
                return Insert(t); 
            }
            else
            {
                // Merges property by property: t's value wins when non-null, otherwise the stored
                // value is kept. Non-nullable value-type properties are never null, so they always
                // overwrite the stored value, a default 0 included.
                PropertyInfo[] pInfoArray = GetPropertyInfoArray();
                foreach (PropertyInfo p in pInfoArray)
                {
                    object objDb = p.GetValue(tDb, null);
                    object objt = p.GetValue(t, null);
                    p.SetValue(tDb, objt != null ? objt : objDb, null);
                }
                return Update(tDb);
            }
        }
        #endregion
        #endregion "常规方法"
    }


    /// <summary>
    /// Static factory; the private constructor keeps it from being instantiated.
    /// </summary>
    public class DBHandlerFactory
    {
        private DBHandlerFactory()
        { }
        /// <summary>
        /// 根据给出的连接字符串获取不同类型数据库的处理对象
        /// 需要开发人员手动指定数据库类型和连接字符串
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <param name="databaseType">数据库类型枚举</param>
        /// <returns></returns>
        public static DBHandler<T> GetHandlerByConnString<T>(string connectionString, DatabaseType databaseType)
        {
            // Returns the Manager for Mysql, SQLite, SqlServer and OLEDB; ODBC and any other value
            // give null, so callers must check the result.
            switch (databaseType)
            {
                case DatabaseType.Mysql://mysql数据库
                    return new Mysql.Manager<T>(connectionString, databaseType);
                case DatabaseType.SQLite://SQLite数据库
                    return new Sqlite.Manager<T>(connectionString, databaseType);
                case DatabaseType.SqlServer://SQLServer数据库
                    return new SqlServer.Manager<T>(connectionString, databaseType);
                case DatabaseType.ODBC://ODBC数据库
                    return null;
                case DatabaseType.OLEDB://OLEDB数据库only read
                    return new Access.Manager<T>(connectionString, databaseType);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 根据给出的连接字符串获取不同类型数据库的处理对象
        /// 使用config文件里DataBase节点的connectionString作为连接字符串
        /// </summary>
        /// <param name="conection">配置文件databeses节点指定的数据库</param>
        /// <param name="databaseType">数据库类型枚举</param>
        /// <returns></returns>
        public static DBHandler<T> GetHandler<T>(string conection, DatabaseType databaseType)
        {
            string connectionString = "";
            // With DatabaseType.NO the argument names an entry in the connectionStrings section.
            // Otherwise it is an appSettings key whose value is the connection string.
            if (databaseType == DatabaseType.NO)
            {
                connectionString = ConfigurationManager.ConnectionStrings[conection].ConnectionString;
            }
            else
            {
                connectionString = ConfigurationManager.AppSettings[conection];
            }

            switch (databaseType)
            {
                case DatabaseType.Mysql://mysql数据库
                    return new Mysql.Manager<T>(connectionString, databaseType);
                case DatabaseType.SQLite://SQLite数据库
                    return new Sqlite.Manager<T>(connectionString, databaseType);
                case DatabaseType.SqlServer://SQLServer数据库
                    return new SqlServer.Manager<T>(connectionString, databaseType);
                case DatabaseType.ODBC://ODBC数据库
                    return null;
                case DatabaseType.OLEDB://OLEDB数据库only read
                    return new Access.Manager<T>(connectionString, databaseType);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 获取事务的数据库操作对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connectionString"></param>
        /// <param name="databaseType"></param>
        /// <param name="dbTransaction"></param>
        /// <returns></returns>
        public static DBHandler<T> GetHandler<T>(string connectionString, DatabaseType databaseType,DbTransaction dbTransaction)
        {
            // Unlike GetHandler above, the argument is used directly as the connection string,
            // except for NO, where it is looked up by name.
            if (databaseType == DatabaseType.NO)
            {
                connectionString = ConfigurationManager.ConnectionStrings[connectionString].ConnectionString;
            }
            switch (databaseType)
            {
                case DatabaseType.Mysql://mysql数据库
                    // For these providers the transaction is set after construction through the
                    // _DbTransaction field, while SqlServer receives it through its constructor.
                    return new Mysql.Manager<T>(connectionString, databaseType) { _DbTransaction = dbTransaction };
                case DatabaseType.SQLite://SQLite数据库
                    return new Sqlite.Manager<T>(connectionString, databaseType) { _DbTransaction = dbTransaction };
                case DatabaseType.SqlServer://SQLServer数据库
                    return new SqlServer.Manager<T>(connectionString, databaseType,dbTransaction);
                case DatabaseType.ODBC://ODBC数据库
                    return null;
                case DatabaseType.OLEDB://OLEDB数据库only read
                    return new Access.Manager<T>(connectionString, databaseType) { _DbTransaction = dbTransaction };
                default:
                    return null;
            }
        }
    }
}

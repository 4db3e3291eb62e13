/*
 * Builds the data behind a cross report: one aggregated table per pair of an X leaf title and a Y
 * leaf title, plus helpers that walk the title trees whose Type strings hold '#'-separated
 * segments. Build_Region_DS(Cross_Report) checks each pair's configuration, collects the Y
 * grouping fields by climbing the structure tree, and runs a nested GROUP BY query against the
 * report's source table. It then passes each result to its overload, which folds the query rows
 * into one row per Y detail key, matched either by a filter expression or by a department subtree.
 * Combin_Region_DS stacks the region tables of each X leaf and joins the stacks side by side into
 * one table.
 */
using Dornelor;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Fdb;

namespace Business
{
    
    public partial class ReportBIZ
    {

        /// <summary>
        /// 递归统计下级个数
        /// </summary>
        public int GETChildCount(Cross_Report cross_report, string rootcode, int x_or_y)
        {
            // Counts the leaves under rootcode, not its direct children: a child with no children
            // of its own adds 1, and any other child adds its own leaf count. Example: if root has
            // leaf A and B, and B has two leaves, the result is 1 + 2 = 3. A rootcode with no
            // children gives 0.
            int row_count = 0;
            // Any x_or_y other than 1 selects the Y titles.
            List<Key> title_list = x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List;
            List<Key> child_list = title_list.Where(p => p.PCode == rootcode).ToList();
            foreach (Key key in child_list)
            {
                // Checks whether this child has any children of its own in the same list.
                int count = title_list.Count(p => p.PCode == key.Code);
                if (count == 0)
                {
                    row_count++;
                }
                else
                {
                    row_count += GETChildCount(cross_report, key.Code, x_or_y);
                }
            }
            return row_count;
        }

        /// <summary>
        /// y方向产生分支编号
        /// </summary>
        public void BuildYBranchNO(Cross_Report cross_report, string rootcode, ref int branchNO)
        {
            // Numbers the Y title tree depth-first in pre-order, and branchNO is shared through
            // ref by every level of the recursion. Each key gets the current number before its own
            // subtree is visited.
            List<Key> child_list = cross_report.Y_Title_List.Where(p => p.PCode == rootcode).ToList();
            foreach (Key key in child_list)
            {
                key.Reserve3 = branchNO;
                // The number moves on only after a key whose third Type segment is "0", so such a
                // key and the keys that follow it in walk order get different numbers.
                if (key.Type.Split('#')[2].Equals("0"))
                {
                    branchNO++;
                }
                // Recurses whether or not the counter moved, so a subtree without a "0" key shares
                // its parent's number.
                BuildYBranchNO(cross_report, key.Code, ref branchNO);
            }
        }

        /// <summary>
        /// 统计标题集中最大层数
        /// </summary>
        public int GETMaxLevel(Cross_Report cross_report, int x_or_y)
        {
            List<Key> title_list = x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List;
            // An empty title list gives 0.
            int maxLevel = 0;
            foreach (Key key in title_list)
            {
                // The second '#' segment of Type is the level. Convert.ToInt32 throws on
                // non-numeric text, and Split throws when the segment is absent.
                string level = key.Type.Split('#')[1];
                int i_level = Convert.ToInt32(level);
                if (i_level > maxLevel)
                {
                    maxLevel = i_level;
                }
            }
            return maxLevel;
        }

        /// <summary>
        /// 抓取分组字段
        /// </summary>
        public Tbl_field Fetch_GroupField(Rpt_reportstructure title, Cross_Report cross_report)
        {
            // Only titles of TYPE 10 and 11 can carry a grouping field. They are looked up in
            // Jh_Title_List and Fh_Title_List by ID, and a GROUP_FIELDID of zero or less means the
            // title is not grouped.
            if (title.TYPE == 10)
            {
                JH_TITLE title_Jh = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == title.ID.ToInt());
                if (title_Jh != null)
                {
                    if (title_Jh.GROUP_FIELDID > 0)
                    {
                        Tbl_field tbl_field = _Qy_Dbcontext.Tbl_field.Fetch(title_Jh.GROUP_FIELDID.ToInt());
                        if (tbl_field != null)
                        {
                            return tbl_field;
                        }
                    }
                }
            }
            else if (title.TYPE == 11)
            {
                FH_TITLE title_fh = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == title.ID.ToInt());
                if (title_fh != null)
                {
                    if (title_fh.GROUP_FIELDID > 0)
                    {
                        Tbl_field tbl_field = _Qy_Dbcontext.Tbl_field.Fetch(title_fh.GROUP_FIELDID.ToInt());
                        if (tbl_field != null)
                        {
                            return tbl_field;
                        }
                    }
                }
            }
            // Also reached for any other TYPE, a missing title record, no group field id, or a
            // field the fetch did not find.
            return null;
        }

        /// <summary>
        /// 抓取来源表
        /// </summary>
        public Tbl_table Fetch_FromTable(Rpt_reportstructure title, Cross_Report cross_report)
        {
            // Same lookup as Fetch_GroupField, but it resolves FROM_TABLEID to a table record.
            // Null means no source table is configured or none was found.
            if (title.TYPE == 10)
            {//聚合
                JH_TITLE title_Jh = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == title.ID.ToInt());
                if (title_Jh != null)
                {
                    if (title_Jh.FROM_TABLEID > 0)
                    {
                        Tbl_table tbl_table = _Qy_Dbcontext.Tbl_table.Fetch(title_Jh.FROM_TABLEID.ToInt());
                        if (tbl_table != null)
                        {
                            return tbl_table;
                        }
                    }
                }
            }
            else if (title.TYPE == 11)
            {//复合
                FH_TITLE title_fh = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == title.ID.ToInt());
                if (title_fh != null)
                {
                    if (title_fh.FROM_TABLEID > 0)
                    {
                        Tbl_table tbl_table = _Qy_Dbcontext.Tbl_table.Fetch(title_fh.FROM_TABLEID.ToInt());
                        if (tbl_table != null)
                        {
                            return tbl_table;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 汇总数据集：抓取Y方向标题分组字段
        /// </summary>
        public void Fetch_Y_GROUP_FIELDS(Cross_Report cross_report, Rpt_reportstructure y_title, List<Tbl_field> group_fields)
        {
            // A TYPE 200 title stops the upward walk and adds nothing, so fields are gathered only
            // from the leaf up to the nearest TYPE 200 ancestor or the root.
            if (y_title.TYPE == 200)
            {
            }
            else
            {
                Tbl_field group_field = Fetch_GroupField(y_title, cross_report);
                if (group_field != null)
                {
                    // Fields are deduplicated by CODE, so an ancestor that groups on the same
                    // field as a descendant is added once. Fields are listed leaf first.
                    if (!group_fields.Exists(p => p.CODE.Equals(group_field.CODE)))
                    {
                        group_fields.Add(group_field);
                    }
                }
                // Climbs to the parent through PID. The recursion ends when no structure row has
                // that ID.
                Rpt_reportstructure y_parent = cross_report.All_Structure_List.FirstOrDefault(p => p.ID == y_title.PID);
                if (y_parent != null)
                {
                    Fetch_Y_GROUP_FIELDS(cross_report, y_parent, group_fields);
                }
            }
        }
        /// <summary>
        /// 构建数据集
        /// </summary>
        public Result<REGION_DS> Build_Region_DS(Cross_Report cross_report)
        {
            // Loops over every pair of X leaf and Y leaf. The first configuration error aborts the
            // whole build and returns the failure result, so a partial list is never returned.
            var result = new Result<REGION_DS>();
            var list = new List<REGION_DS>();
            foreach (Rpt_reportstructure x_title in cross_report.X_Leaf_Title_List)
            {
                var title_jh = new JH_TITLE();
                var title_fh = new FH_TITLE();
                if (x_title.TYPE == 10)
                {//聚合
                    title_jh = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == x_title.ID.ToInt());
                    // A TYPE 10 X title must exist and, if it groups on a field, must list the
                    // group values.
                    if (title_jh == null || (title_jh.GROUP_FIELDID > 0 && string.IsNullOrEmpty(title_jh.GROUP_VALS)))
                    {
                        result.Success = false;
                        result.ErrorString = "X聚合标题未配置分组值";
                        return result;
                    }
                }
                else if (x_title.TYPE == 11)
                {//复合
                    title_fh = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == x_title.ID.ToInt());
                    // A TYPE 11 X title without group values is accepted only when GROUP_TYPE is
                    // nonzero, because its values then come from the generated X title keys
                    // further down.
                    if (title_fh == null || string.IsNullOrEmpty(title_fh.GROUP_VALS))
                    {
                        if (title_fh == null || title_fh.GROUP_TYPE == 0)
                        {
                            result.Success = false;
                            result.ErrorString = "X复合标题未配置分组值";
                            return result;
                        }

                    }
                }
                foreach (Rpt_reportstructure y_title in cross_report.Y_Leaf_Title_List)
                {

                    // TYPE 3 titles never get a region dataset, and Combin_Region_DS skips them in
                    // the same way.
                    if (x_title.TYPE == 3 || y_title.TYPE == 3)
                        continue;

                    var region_ds = new REGION_DS();
                    region_ds.X_ID = x_title.ID.ToInt();
                    region_ds.Y_ID = y_title.ID.ToInt();
                    //循环抓取Y标题分组字段，实际上要分组：行项目合并标题，存在多个分组字段
                    region_ds.Y_GROUP_FIELDS = new List<Tbl_field>();
                    // Collects the grouping fields of the Y leaf and its ancestors into this
                    // region's own list.
                    Fetch_Y_GROUP_FIELDS(cross_report, y_title, region_ds.Y_GROUP_FIELDS);

                    //验证数据
                    var title_jh_y = new JH_TITLE();
                    var title_fh_y = new FH_TITLE();

                    // For Y titles the lookup only has to succeed. For Y titles of other types,
                    // title_jh_y and title_fh_y stay as new empty objects, and the GROUP_TYPE
                    // checks below read from that object.
                    if (y_title.TYPE == 10)
                    {//聚合
                        title_jh_y = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == y_title.ID.ToInt());
                        if (title_jh_y == null)
                        {
                            result.Success = false;
                            result.ErrorString = "Y聚合标题未配置分组值";
                            return result;
                        }

                    }
                    else if (y_title.TYPE == 11)
                    {//复合
                        title_fh_y = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == y_title.ID.ToInt());
                        if (title_fh_y == null)
                        {
                            result.Success = false;
                            result.ErrorString = "Y复合标题未配置分组值";
                            return result;
                        }
                    }

                    //构建sql
                    string org_fieldname = "";
                    Tbl_field org_field = Fetch_GroupField(x_title, cross_report);
                    if (org_field != null)
                    {
                        org_fieldname = org_field.CODE;
                    }
                    // A Y title with no grouping fields produces no region at all. It is not added
                    // to the list, so Combin_Region_DS finds nothing for that pair.
                    if (region_ds.Y_GROUP_FIELDS.Count == 0)
                    {
                        continue;
                    }
                    var sql = "select ";
                    var zero = _Qy_Dbcontext._DatabaseType == DatabaseType.SQLite ? "0.0" : "0";//SQLite 把整值小数存为整数，整数的和是整数，数据表按第一行定列类型：小数的和要为实数
                    var sql_s_fields = "";
                    var sql_ss_fields = "";
                    var sql_ss_s_fields = "";
                    var sql_sss_fields = "";

                    // Builds four comma-separated lists in step. s-fields are the outer select and
                    // group-by on alias s, ss-fields are the month_/year_ aliases used when date
                    // grouping is active, ss_s-fields are the inner group-by on alias o, and
                    // sss-fields are the inner select with those aliases.
                    foreach (var field in region_ds.Y_GROUP_FIELDS)
                    {
                        if (!string.IsNullOrEmpty(sql_s_fields))
                        {
                            sql_s_fields += ",";
                        }
                        if (!string.IsNullOrEmpty(sql_ss_fields))
                        {
                            sql_ss_fields += ",";
                        }
                        if (!string.IsNullOrEmpty(sql_ss_s_fields))
                        {
                            sql_ss_s_fields += ",";
                        }
                        if (!string.IsNullOrEmpty(sql_sss_fields))
                        {
                            sql_sss_fields += ",";
                        }
                        // TYPE 4 fields are bucketed with month() when the Y composite title's
                        // GROUP_TYPE is 1 and with year() otherwise. Example: for a field named d
                        // with GROUP_TYPE 1, the inner query selects "month(o.d) as month_d" and
                        // the outer query uses "month_d".
                        if (field.TYPE == 4)
                        {
                            if (title_fh_y.GROUP_TYPE == 1)
                            {
                                sql_s_fields += "month(s." + field.CODE + ")";
                                sql_ss_fields += "month_" + field.CODE;
                                sql_ss_s_fields += "month(o." + field.CODE + ")";
                                sql_sss_fields += "month(o." + field.CODE + ") as month_" + field.CODE;
                            }
                            else
                            {
                                sql_s_fields += "year(s." + field.CODE + ")";
                                sql_ss_fields += "year_" + field.CODE;
                                sql_ss_s_fields += "year(o." + field.CODE + ")";
                                sql_sss_fields += "year(o." + field.CODE + ") as year_" + field.CODE;
                            }
                        }
                        else
                        {
                            // Non-date fields go only into the s and ss_s lists, so the alias
                            // lists used when GROUP_TYPE > 0 hold only the date expressions.
                            sql_s_fields += "s." + field.CODE;
                            sql_ss_s_fields += "o." + field.CODE;
                        }
                    }
                    // The outer select begins with the Y grouping columns, so they form the
                    // leading columns of the result table.
                    sql += title_fh_y.GROUP_TYPE > 0 ? sql_ss_fields : sql_s_fields;

                    if (x_title.TYPE == 10)
                    {//聚合
                        // An aggregate X title with group values becomes one conditional sum
                        // column f_<id>. Example: GROUP_VALS "3,5" on field dept gives "Sum(case
                        // when s.dept=3 or s.dept=5 then sc_val else 0 end) as f_<id>". Without
                        // grouping it sums every sc_val.
                        if (title_jh.GROUP_FIELDID > 0 && !string.IsNullOrEmpty(title_jh.GROUP_VALS))
                        {
                            sql += ",Sum(case when ";
                            var where = "";
                            // Values are spliced into the SQL as written, so text values must
                            // already carry their own quotes.
                            var groupvallist = title_jh.GROUP_VALS.Split(',');
                            foreach (var tmp in groupvallist)
                            {
                                if (!string.IsNullOrEmpty(where))
                                {
                                    where += " or ";
                                }
                                where += "s." + org_field.CODE + "=" + tmp;
                            }
                            sql += where;
                            sql += " then sc_val else " + zero + " end) as f_" + title_jh.ID.ToInt();
                        }
                        else
                        {
                            sql += ",Sum(s.sc_val) as f_" + title_jh.ID.ToInt();
                        }
                    }
                    else if (x_title.TYPE == 11)
                    {
                        //未配置分组值时为日期按月、年分组（GROUP_TYPE 1月 否则年），取已生成的X标题值
                        var cols_tmp = string.IsNullOrEmpty(title_fh.GROUP_VALS) ? cross_report.X_Title_List.Where(p => p.Reserve1 == title_fh.ID).Select(p => p.Code.Substring(p.Code.LastIndexOf('_') + 1)).Distinct().ToArray() : title_fh.GROUP_VALS.Split(',');
                        // Produces one column per group value, named f_<id>_<value> with quotes
                        // removed. Example: value '2' on title 7 gives column f_7_2. With
                        // GROUP_TYPE 1 or 2 the comparison is applied to month() or year() of the
                        // field.
                        foreach (var tmp in cols_tmp)
                        {
                            sql += ",Sum(case when " + (title_fh.GROUP_TYPE == 0 ? "s." + org_field.CODE : (title_fh.GROUP_TYPE == 1 ? "month" : "year") + "(s." + org_field.CODE + ")") + "=" + tmp + " then sc_val else " + zero + " end) as f_" + title_fh.ID.ToInt() + "_" + tmp.Replace("'", "");
                        }
                    }

                    var from_table = cross_report.Tbl_Table;

                    sql += " from ";
                    sql += "(";
                    // The summary element is looked up first for the X title itself and then for
                    // its parent. If neither has one, the build fails.
                    SUM_ELEM sum_elem = cross_report.Sum_Elem_List.FirstOrDefault(p => p.PID == x_title.ID.ToInt());
                    if (sum_elem == null)
                    {
                        sum_elem = cross_report.Sum_Elem_List.FirstOrDefault(p => p.PID == x_title.PID.ToInt());
                        if (sum_elem == null)
                        {
                            result.Success = false;
                            result.ErrorString = "标题未配置汇总要素";
                            return result;
                        }
                    }
                    // A TYPE 1 element sums a configured field, and any other type counts the rows
                    // (COUNT(1)).
                    var sql_method = sum_elem.TYPE == 1 ? "SUM" : "COUNT";
                    string sql_field = "1";
                    if (sum_elem.TYPE == 1)
                    {
                        Tbl_field tbl_field = _Qy_Dbcontext.Tbl_field.Fetch(sum_elem.FIELDID.ToInt());
                        if (tbl_field == null)
                        {
                            result.Success = false;
                            result.ErrorString = "汇总要素 汇总字段不存在";
                            return result;
                        }
                        // For a field of TYPE 2, the zero literal is added so the sum keeps a
                        // decimal type. The field's DECIMALS is stored here and later sets the
                        // rounding of the region's zero values.
                        sql_field = "o." + tbl_field.CODE + (tbl_field.TYPE == 2 ? "+" + zero : "");

                        region_ds.DECIMALS = tbl_field.DECIMALS.ToInt();
                    }
                    // The middle query groups the source rows by the Y grouping expressions plus
                    // the X grouping field, if there is one, and produces one partial aggregate
                    // sc_val per group. The outer query then splits sc_val into the X columns.
                    sql += "select " + (title_fh_y.GROUP_TYPE > 0 ? sql_sss_fields : sql_ss_s_fields)
                        + (string.IsNullOrEmpty(org_fieldname) ? "" : ",o." + org_fieldname)
                        + "," + sql_method + "(" + sql_field + ") as sc_val ";
                    sql += "from ";
                    sql += "(";

                    // The innermost query reads every column of the report's source table. It
                    // joins org_user on adduserid so that the data-scope condition can refer to
                    // alias u.
                    sql += "select t.* from " + from_table.CODE + " t ";
                    sql += "left join org_user u on t.adduserid=u.id ";
                    //拼接where
                    var sql_where = _OrgBIZ.GetDataScopeWhere();
                    // The data-scope condition and the report's own WhereClause are combined with
                    // "and". If both are empty, no WHERE clause is emitted.
                    if (!string.IsNullOrEmpty(cross_report.WhereClause))
                    {
                        if (!string.IsNullOrEmpty(sql_where))
                        {
                            sql_where += " and ";
                        }
                        sql_where += cross_report.WhereClause;
                    }
                    if (!string.IsNullOrEmpty(sql_where))
                    {
                        sql += "where " + sql_where;
                    }
                    sql += ") o ";

                    // The middle GROUP BY must use the same expressions that the middle SELECT
                    // exposes, or the database rejects the query.
                    sql += "group by " + sql_ss_s_fields +
                        (string.IsNullOrEmpty(org_fieldname) ? "" : ",o." + org_fieldname);
                    sql += ") s ";
                    // The outer GROUP BY uses the aliased date columns when date grouping is
                    // active, and the raw s columns otherwise.
                    sql += "group by " + (title_fh_y.GROUP_TYPE > 0 ? sql_ss_fields : sql_s_fields);

                    // WhereHashtable supplies the parameters that WhereClause refers to.
                    region_ds.DS = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable(sql, cross_report.WhereHashtable);
                    //构建数据集
                    Build_Region_DS(cross_report, region_ds);

                    // Only regions whose query ran and were reshaped reach the list, in order of X
                    // leaf and then Y leaf.
                    list.Add(region_ds);
                }
            }
            result.Success = true;
            result.Data = list;
            return result;
        }
        /// <summary>
        /// 构建数据集
        /// </summary>
        public void Build_Region_DS(Cross_Report cross_report, REGION_DS region_ds)
        {
            // Chooses the Y detail keys (first Type segment "detail") generated for this Y leaf.
            // When any group field is a department key (ORGKEY 1), all of them are used, because
            // each one later aggregates its whole department subtree. Otherwise only keys whose
            // third segment is "0" are used.
            var key_list = new List<Key>();
            if (region_ds.Y_GROUP_FIELDS.Exists(p => (p.ORGKEY.GetValueOrDefault() == 1)))
            {//部门表字段，部门进行分组
                key_list = cross_report.Y_Title_List.Where(p => p.Type.Split('#')[0].Equals("detail") && p.Reserve1 == region_ds.Y_ID).ToList();
            }
            else
            {
                key_list = cross_report.Y_Title_List.Where(p => p.Type.Split('#')[0].Equals("detail") && p.Type.Split('#')[2].Equals("0") && p.Reserve1 == region_ds.Y_ID).ToList();
            }

            // Clone copies the schema only. The new table starts empty and gets one row per key.
            var ds = region_ds.DS.Clone();

            var date_colname = "";
            foreach (var field in region_ds.Y_GROUP_FIELDS)
            {
                // When a date field is present, the Y title must be in Fh_Title_List, because its
                // GROUP_TYPE decides which aliased column to drop.
                var fh_title = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == region_ds.Y_ID);
                if (field.TYPE == 4)
                {
                    if (fh_title.GROUP_TYPE == 1)
                    {
                        date_colname = "month_" + field.CODE;
                    }
                    else
                    {
                        date_colname = "year_" + field.CODE;
                    }
                    // The grouping columns are removed, so only the aggregate columns and keycode
                    // remain. A column name missing from the table makes Remove throw.
                    ds.Columns.Remove(date_colname);
                }
                else
                {
                    ds.Columns.Remove(field.CODE);
                }
            }

            // keycode is moved to ordinal 0, and Combin_Region_DS relies on that when it drops the
            // first column of every stack after the first.
            ds.Columns.Add("keycode", Type.GetType("System.String"));
            ds.Columns["keycode"].SetOrdinal(0);
            foreach (Key key in key_list)
            {
                DataRow[] rows = null;
                if (region_ds.Y_GROUP_FIELDS.Exists(p => (p.ORGKEY.GetValueOrDefault() == 1)))
                {//部门表字段，部门进行分组
                    rows = GETRows(key, region_ds.DS);
                }
                else
                {
                    // Reserve2 holds a DataTable.Select filter expression that picks the query
                    // rows belonging to this key.
                    var where = key.Reserve2;
                    rows = region_ds.DS.Select(where);
                }

                // Every aggregate column starts at zero, so a key with no matching rows still
                // yields a row of zeros rather than nulls.
                var newRow = ds.NewRow();
                foreach (DataColumn column in ds.Columns)
                {
                    if (!column.ColumnName.Equals("keycode"))
                    {
                        if (newRow[column.ColumnName].GetType().ToString().Equals("System.Int32") == true)
                        {
                            newRow[column.ColumnName] = 0;
                        }
                        else
                        {
                            var value = "0";
                            // The zero is formatted with the region's DECIMALS and then parsed
                            // back. Example: DECIMALS 2 gives "0.00", which becomes the decimal
                            // 0.00.
                            newRow[column.ColumnName] = (Convert.ToDecimal(value)).ToString("F" + region_ds.DECIMALS).ToDecimal();
                        }
                    }
                }

                newRow["keycode"] = key.Code;
                foreach (DataRow row in rows)
                {
                    //汇总（某组汇总字段全为空时该值为空，不计）
                    foreach (DataColumn _col in region_ds.DS.Columns)
                    {
                        // Adds up only the columns that are still in the reshaped table and are
                        // not grouping fields. Null cells are skipped, so a sum that was empty in
                        // SQL leaves the total unchanged.
                        if (region_ds.Y_GROUP_FIELDS.Count(p => p.CODE.Equals(_col.ColumnName)) == 0
                            && ds.Columns.Contains(_col.ColumnName) && !(row[_col.ColumnName] is DBNull))
                        {
                            // The runtime type of the cell decides between integer and decimal
                            // addition. An Int32 value adds as an integer, and any other value
                            // goes through Convert.ToDecimal.
                            var coltype = row[_col.ColumnName].GetType().ToString();
                            if (coltype.Equals("System.Int32"))
                            {
                                newRow[_col.ColumnName] = Convert.ToInt32(newRow[_col.ColumnName]) + Convert.ToInt32(row[_col.ColumnName]);
                            }
                            else
                            {
                                newRow[_col.ColumnName] = Convert.ToDecimal(newRow[_col.ColumnName]) + Convert.ToDecimal(row[_col.ColumnName]);
                            }
                        }
                    }
                }
                // One row is added per key, in the order of key_list.
                ds.Rows.Add(newRow);
            }
            region_ds.DS = ds;
        }
        /// <summary>
        /// 获取满足行标题key的rows
        /// </summary>
        public DataRow[] GETRows(Key key, DataTable ds)
        {
            // Reserve2 is read as "field = value ...". The field name is the text before the first
            // '=', and the value is the first word after it. Example: "dept_id = 12" gives dept_id
            // and 12.
            var fwhere = key.Reserve2.Split('=');
            var fname = fwhere[0].Trim();
            var _fvalue = fwhere[1].Trim().Split(' ');
            var fvalue = _fvalue[0].Trim();

            // The database function FETCH_CHILD_DEPIDS returns the descendant department ids as a
            // comma list. The value is concatenated into the SQL, so it must be numeric or already
            // quoted.
            var deptids = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select FETCH_CHILD_DEPIDS(" + fvalue + ")");
            // A null or empty result becomes "-1", so only the department itself is matched.
            if (deptids == null || string.IsNullOrEmpty(deptids.ToString()))
            {
                deptids = "-1";
            }
            var deptidlist = deptids.ToString().Split(',').ToList();
            // The department itself is always included. Example: "13,14" for department 12 becomes
            // 13, 14 and 12.
            if (!deptidlist.Exists(p => p.Equals(fvalue)))
            {
                deptidlist.Add(fvalue);
            }
            // Compares as strings, so the field's ToString form must match the ids exactly.
            return ds.AsEnumerable().Where(r => deptidlist.Exists(p => p.Equals(r[fname].ToString()))).ToArray();
        }
        /// <summary>
        /// 合并每个数据集，物理合并，只处理合并cols列一致的情况
        /// </summary>
        public DataTable Combin_Region_DS(Cross_Report cross_report)
        {
            // Each X leaf stacks the region tables of its Y leaves vertically, and these stacks
            // are then joined horizontally into one table.
            var combinDT = new DataTable();

            int i = 0;
            foreach (Rpt_reportstructure x_title in cross_report.X_Leaf_Title_List)
            {
                if (x_title.TYPE == 3)
                    continue;
                var every_combin_dt = new DataTable();
                int row = 0;
                foreach (Rpt_reportstructure y_title in cross_report.Y_Leaf_Title_List)
                {
                    if (y_title.TYPE == 3)
                        continue;
                    // Pairs with no region, for example a Y title with no grouping fields, are
                    // skipped without breaking the stacking.
                    var ds = cross_report.Region_Ds_List.FirstOrDefault(p => p.X_ID == x_title.ID.ToInt() && p.Y_ID == y_title.ID.ToInt());
                    if (ds == null || ds.DS == null)
                    {
                        continue;
                    }
                    // The first region is copied with its schema. Later regions are appended with
                    // ImportRow, which fills only the columns that exist in that schema.
                    if (row == 0)
                    {
                        every_combin_dt = ds.DS.Copy();
                    }
                    else
                    {
                        var newRows = ds.DS.Select();
                        for (int i1 = 0; i1 < newRows.Length; i1++)
                        {
                            every_combin_dt.ImportRow(newRows[i1]);
                        }
                    }
                    row++;
                }

                // The first X leaf processed supplies the base table, including keycode, even when
                // it had no regions. An X leaf after the first that found no region is not joined.
                if (i == 0)
                {
                    combinDT = every_combin_dt.Copy();
                }
                else
                {
                    if (row > 0)
                    {
                        // Drops keycode, which is at ordinal 0, so that only the base table
                        // carries it before UniteDataTable joins the columns into the table named
                        // report_ds.
                        every_combin_dt.Columns.RemoveAt(0);
                        combinDT = DataTableHelper.UniteDataTable(combinDT, every_combin_dt, "report_ds");//物理合并
                    }
                }
                i++;
            }
            return combinDT;
        }

    }
}

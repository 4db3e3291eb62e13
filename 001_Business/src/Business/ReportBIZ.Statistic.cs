/*
 * Builds a cross-tab statistical report for one HTTP request and returns it as JSON or as an Excel
 * download. Statistic loads the report definition and builds the X and Y title trees on a single
 * Cross_Report object. It then reparents top-level titles to "0" and has Build_Where turn request
 * parameters into a parameterised WHERE clause. Next it builds and combines the region data
 * sources, and Fill_Calcu_Region_DS adds total columns, expression columns and vertical total
 * rows. Every step reads and writes that shared Cross_Report, so the calls must run in the order
 * Statistic makes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using System.Web;
using Model;
using Dornelor;
using System.Data.SqlClient;
using System.Collections;
using System.Text.RegularExpressions;



namespace Business
{
    public partial class ReportBIZ
    {
        /// <summary>
        /// Works on cross_report.DataSource in place and returns the same table, so the caller's
        /// assignment just re-stores it. Column totals are filled first, then expression columns,
        /// then Y-direction total rows. Because of this order, an expression can reference a total
        /// column, and the total rows also sum the new columns. Key.Type is read as '#'-separated
        /// segments: the first is the kind ("calcu", "detail"), and the third equal to "0" marks
        /// the titles the code treats as leaves.
        /// </summary>
        public DataTable Fill_Calcu_Region_DS(Cross_Report cross_report)
        {
            DataTable report_ds = cross_report.DataSource;
            //先计算合计列的数据
            List<Key> calcu_leaf_node_X = cross_report.X_Title_List.Where(p => p.Type.Split('#')[0].Equals("calcu") && p.Type.Split('#')[2].Equals("0")).ToList<Key>();

            foreach(Key xleaf_key in calcu_leaf_node_X)
            {
                // A calc title with an empty Reserve2 is a plain total of its siblings; a
                // non-empty Reserve2 holds an expression handled by the second loop.
                if (string.IsNullOrEmpty(xleaf_key.Reserve2))//只处理合计的数据
                {
                    //先找到父节点下 排除自身及其他计算标题以外叶子节点 为统计数据合集
                    List<Key> sibling_nodes = cross_report.X_Title_List.Where(p => p.PCode == xleaf_key.PCode && !p.Code.Equals(xleaf_key.Code) && !p.Type.StartsWith("calcu")).ToList<Key>();
                    // A total title with no non-calc siblings gets no column at all.
                    if (sibling_nodes.Count > 0)
                    {
                        // The new column takes the data type of the first sibling's column.
                        report_ds.Columns.Add("f_" + xleaf_key.Code, report_ds.Columns["f_" + sibling_nodes[0].Code].DataType);//代类型
                        //对I_Data数据进行加减
                        foreach (DataRow dr in report_ds.Rows)
                        {
                            // Starts each row at 0 and accumulates, so a total of siblings holding
                            // 3 and 4.5 ends at 7.5.
                            dr["f_" + xleaf_key.Code] = 0;
                            foreach (Key k in sibling_nodes)
                            {
                                // Chooses integer or decimal addition from the runtime type of
                                // each sibling cell, so one total can mix both.
                                if (dr["f_" + k.Code].GetType().ToString().Equals("System.Int32"))
                                {
                                    dr["f_" + xleaf_key.Code] = Convert.ToInt32(dr["f_" + xleaf_key.Code]) + Convert.ToInt32(dr["f_" + k.Code]);
                                }
                                else
                                {
                                    dr["f_" + xleaf_key.Code] = Convert.ToDecimal(dr["f_" + xleaf_key.Code]) + Convert.ToDecimal(dr["f_" + k.Code]);
                                }
                            }
                        }
                    }
                }

            }

            #region 计算标题数据列
            // Every X title whose third segment is "0", calc titles included, in list order. An
            // expression reference {n} is a 1-based index into this list, so {2} means the second
            // entry's "f_" column.
            List<Key> leaf_node_for_calcu_X = cross_report.X_Title_List.Where(p =>p.Type.Split('#')[2].Equals("0")).ToList<Key>();

            foreach (Key xleaf_key in calcu_leaf_node_X)
            {
                if (!string.IsNullOrEmpty(xleaf_key.Reserve2))
                {
                    string expression = xleaf_key.Reserve2;
                    // The lookbehind and lookahead capture the text between braces without the
                    // braces, so "{1}/{3}" yields "1" and "3".
                    MatchCollection matchs = System.Text.RegularExpressions.Regex.Matches(expression, @"(?<=\{).*?(?=\})");
                    if (matchs.Count == 0)
                        throw new Exception(@"计算标题未设置表达式~~");
                    else
                    {
                        // Only the first reference decides the data type of the new column; it is
                        // range-checked here before the column is created.
                        int number = matchs[0].Value.ToInt();
                        if (number > leaf_node_for_calcu_X.Count || number < 1)
                            throw new Exception(@"计算标题表达式中引用序号{" + number + "}不存在~~");
                        string Calcu_Title_colName = leaf_node_for_calcu_X[number - 1].Code ;
                        report_ds.Columns.Add("f_" + xleaf_key.Code, report_ds.Columns["f_" + Calcu_Title_colName].DataType);//代类型
                        foreach (DataRow dr in report_ds.Rows)
                        {
                            try
                            {
                                // Copied for each row so that substitutions from one row do not
                                // carry into the next.
                                string calcu_expression=expression;
                                for (int i = 0; i < matchs.Count; i++)
                                {
                                    int index = matchs[i].Value.ToInt();
                                    if (index > leaf_node_for_calcu_X.Count || index < 1)
                                        throw new Exception(@"计算标题表达式中引用序号{" + index + "}不存在~~");
                                    string colName =leaf_node_for_calcu_X[index-1].Code ;
                                    string data = dr["f_" + colName].ToString();
                                    // Replace swaps every occurrence of "{index}", so a reference
                                    // used twice is filled in both places. Example: "{1}/{2}" with
                                    // cells 10 and 4 becomes "10/4" before evaluation.
                                    calcu_expression = calcu_expression.Replace("{" + index + "}", data);
                                }
                                // An out-of-range index thrown above is caught by the general
                                // catch below and reported with the expression text instead.
                                dr["f_" + xleaf_key.Code] = CalcByDataTable(calcu_expression);
                            }
                            catch (DivideByZeroException)
                            {
                                dr["f_" + xleaf_key.Code] = 0;//该行除数为0时只此格记0
                            }
                            catch
                            {
                                throw new Exception(@"请检查计算标题表达式：" + expression + "~~");
                            }
                        }

                    }
                    
                }
            }
            #endregion


            #region 纵向 合计数据.
            // Y-direction total titles; each one produces one extra row appended to the data
            // source.
            List<Key> calcu_leaf_node_Y = cross_report.Y_Title_List.Where(p => p.Type.Split('#')[0].Equals("calcu") && p.Type.Split('#')[2].Equals("0")).ToList<Key>();

            foreach (Key yleaf_key in calcu_leaf_node_Y)
            {
                // The row being totalled is the total's parent; if the parent is not in
                // Y_Title_List, no total row is added.
                Key temp_key = cross_report.Y_Title_List.FirstOrDefault(p => p.Code == yleaf_key.PCode);

                if (temp_key == null)
                    continue;
                // The new row is keyed by the total title's code. All other columns, including the
                // calc columns added above, start at 0 for accumulation.
                DataRow dr_new = report_ds.NewRow();
                dr_new["keycode"] = yleaf_key.Code;
                foreach (DataColumn dc in report_ds.Columns)
                {
                    if (!dc.ColumnName.Equals("keycode"))
                        dr_new[dc.ColumnName] = 0;
                }
                DataRow[] arr = new DataRow[0];
                List<DataRow> arr_List = new List<DataRow>();
                // In an organisation-keyed report, the parent's own data row is summed. Otherwise
                // every detail leaf below the parent is collected recursively and all of their
                // rows are summed.
                if (ISOrgKEYReport(cross_report))//按单位判断
                {
                    arr = report_ds.Select("keycode='" + temp_key.Code + "'");
                }
                else
                {
                    List<Key> detail_nodes = new List<Key>();
                    GET_Detail_NODES(cross_report.Y_Title_List, temp_key.Code, detail_nodes);
                    foreach (Key child_key in detail_nodes)
                    {
                        DataRow[] temp_arr = report_ds.Select("keycode='" + child_key.Code + "'");
                        if (temp_arr.Length > 0)
                            arr_List.AddRange(temp_arr.ToList<DataRow>());
                    }
                    arr = arr_List.ToArray();
                }

                // Total rows are only added after their Select has run, and GET_Detail_NODES picks
                // only "detail" titles, so one total row is never counted into another in the
                // non-organisation path.
                foreach (DataRow dr in arr)
                {
                    foreach (DataColumn dc in report_ds.Columns)
                    {
                        if (!dc.ColumnName.Equals("keycode"))
                        {
                            // The type test uses the source row's cell, as in the column totals
                            // above.
                            if (dr[dc.ColumnName].GetType().ToString().Equals("System.Int32"))
                            {
                                dr_new[dc.ColumnName] = Convert.ToInt32(dr_new[dc.ColumnName]) + Convert.ToInt32(dr[dc.ColumnName]);
                            }
                            else
                            {
                                dr_new[dc.ColumnName] = Convert.ToDecimal(dr_new[dc.ColumnName]) + Convert.ToDecimal(dr[dc.ColumnName]);
                            }
                        }
                    }
                }
                report_ds.Rows.Add(dr_new);
            }
            #endregion 

            return report_ds;
        }
        /// <summary>
        /// Uses DataTable.Compute as a general arithmetic evaluator on the already-substituted
        /// expression, with an empty filter.
        /// </summary>
        public decimal CalcByDataTable(string expression)
        {
            DataTable dt = new DataTable();

            object value = dt.Compute(expression, "");
            if (value is double && (double.IsInfinity((double)value) || double.IsNaN((double)value)))
                throw new DivideByZeroException();//整数相除除数为0时得无穷大或非数
            // The computed object is turned into text and parsed back as decimal, whatever numeric
            // type Compute returned.
            return decimal.Parse(value+"");
        }
        /// <summary>
        /// True as soon as any region's Y group fields contains a field with ORGKEY 1; an empty
        /// region list gives false.
        /// </summary>
        public bool ISOrgKEYReport(Cross_Report cross_report)
        {
            foreach (REGION_DS regionds in cross_report.Region_Ds_List)
            {
                if (regionds.Y_GROUP_FIELDS.Exists(p => p.ORGKEY == 1))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Walks the title list depth-first by PCode and appends to the caller's list instead of
        /// returning one. It recurses into every child, not only detail ones, so detail leaves
        /// under intermediate titles are found too.
        /// </summary>
        public void GET_Detail_NODES(List<Key> titlelist, string pcode, List<Key> detailNODES)
        {
            List<Key> list = titlelist.Where(p => p.PCode == pcode).ToList<Key>();

            foreach (Key key in list)
            {
                if (key.Type.Split('#')[0].Equals("detail") && key.Type.Split('#')[2].Equals("0"))
                {
                    detailNODES.Add(key);
                }
                GET_Detail_NODES(titlelist, key.Code, detailNODES);

            }

        }

        public void Build_Where(HttpContext context, Cross_Report cross_report)
        {
            int reportStyle = Convert.ToInt32(cross_report.Rpt_Report.TYPE);//1：传统 2：业务平台 3：法定 4：业务
            if (reportStyle == 4)//如果该报表是业务类型，则需要加上查看权限
            {
                // For a business report, the first field pointing to a foreign table is used. That
                // foreign table's TYPE 2 report gives the flow, and the flow code names the view
                // v_<code> in the subquery.
                List<Tbl_field> flist = _Qy_Dbcontext.Tbl_field.FetchList(new Tbl_field { TABLEID = Convert.ToInt32(cross_report.Tbl_Table.ID) });
                Tbl_field f = flist.FirstOrDefault(p => p.FTABLEID > 0);
                if (f != null)
                {
                    Fw_flow fw = new Fw_flow();
                    Rpt_report report = _Qy_Dbcontext.Rpt_report.Fetch(new Rpt_report { TABLEID = Convert.ToInt32(f.FTABLEID), TYPE = 2 });//取数据表对应的业务报表
                    if (report != null)
                    {
                        fw = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow { REPORTID = Convert.ToInt32(report.ID) });
                        // This assignment replaces any earlier clause. IS_VIEWABLE is given the
                        // current user's ID and role IDs, and only records with bizstatus above 1
                        // at their current flow node are kept.
                        if (fw != null)
                            cross_report.WhereClause = f.CODE + " in (select bizid from v_" + fw.CODE + " where IS_VIEWABLE(" + Convert.ToInt32(SessionBIZ.FetchCurrUser().ID) + ",'" + SessionBIZ.FetchCurrUser().ROLEIDS + "',adduserid,flowid,NEXTSN,bizstatus) and bizstatus>1 and NEXTSN = CURRFLOWNODESN)";
                    }
                }
            }


            // A fresh table is made for every call, so parameters from a previous build do not
            // survive.
            cross_report.WhereHashtable = new NHashtable();

            //Conditon=0(不需要） 1：输入框 2：范围 3：系统时间（年） 4：下拉框 5：系统时间（年月 年，季度）
            List<Rpt_reportelement> elements = FetchElements(Convert.ToInt32(cross_report.Rpt_Report.ID), 4);//统计报表取就 DBDZD 节点
            List<Tbl_field> fieldlist = FetchFieldListByRPTID(Convert.ToInt32(cross_report.Rpt_Report.ID), "DBDZD");//对象为此报表的元素
            foreach (Tbl_field f in fieldlist)
            {
                // condition comes from the DKJBXXS element and format from the DGSEXP element of
                // the same field.
                string condition = FetchElementValue(elements, "DBDZD", f.ID.ToString(), "DKJBXXS");
                string format = FetchElementValue(elements, "DBDZD", f.ID.ToString(), "DGSEXP");
                string val = context.Request[f.CODE];
                if (string.IsNullOrEmpty(val) && f.TYPE == 4 && condition == "3")//如果是年份,如果参数传进来为空，则取系统默认年份
                {
                    val = (DateTime.Now.Year).ToString();
                }
                // Range conditions 2 and 7 go on even with an empty value, because their bounds
                // come from the separate min_ and max_ parameters.
                if (string.IsNullOrEmpty(val) && condition != "2" && condition != "7")//不为范围 值为空 不处理
                    continue;
               

                // Numeric fields get an equality test for conditions 1, 3, 4 and 5, and optional
                // independent bounds for 2. Any other condition adds nothing.
                if (f.TYPE == 1 || f.TYPE == 2)//float double int
                {
                    if (condition == "1" || condition == "3" || condition == "4" || condition == "5")
                    {
                        if (!string.IsNullOrEmpty(cross_report.WhereClause))
                            cross_report.WhereClause += " and ";

                        cross_report.WhereClause += f.CODE + " = @" + f.CODE;
                        cross_report.WhereHashtable.Add(f.CODE, val);
                    }
                    else if (condition == "2")
                    {
                        string min = context.Request["min_" + f.CODE];
                        string max = context.Request["max_" + f.CODE];

                        if (!string.IsNullOrEmpty(min))
                        {
                            if (!string.IsNullOrEmpty(cross_report.WhereClause))
                                cross_report.WhereClause += " and ";

                            cross_report.WhereClause += f.CODE + ">= @min_" + f.CODE;
                            // The "min_" and "max_" prefixes keep both bounds apart from each
                            // other and from a plain field parameter in the hashtable.
                            cross_report.WhereHashtable.Add("min_" + f.CODE, min);
                        }

                        if (!string.IsNullOrEmpty(max))
                        {
                            if (!string.IsNullOrEmpty(cross_report.WhereClause))
                                cross_report.WhereClause += " and ";

                            cross_report.WhereClause += f.CODE + "<= @max_" + f.CODE;
                            cross_report.WhereHashtable.Add("max_" + f.CODE, max);
                        }
                    }
                }
                else if (f.TYPE == 3)//string
                {
                    if (!string.IsNullOrEmpty(cross_report.WhereClause))
                        cross_report.WhereClause += " and ";

                    // A string field always becomes a substring match, with the value wrapped in
                    // '%' on both sides.
                    cross_report.WhereClause += f.CODE + " like @" + f.CODE;
                    cross_report.WhereHashtable.Add(f.CODE, "%" + val + "%");
                }
                else if (f.TYPE == 4)//datetime
                {
                    if (!string.IsNullOrEmpty(format))
                    {
                        // Turns the stored pattern into a .NET format without separators. Example:
                        // "YYYY-mm-dd HH:MM:ss" becomes "yyyy-MM-dd HH:mm:ss" and then "yyyyMMdd
                        // HHmmss". An empty pattern falls back to "yyyyMMdd".
                        format = format.Replace("YYYY", "yyyy").Replace("-mm", "-MM").Replace(":MM", ":mm");
                        format = format.Replace("-", "");
                        format = format.Replace(":", "");
                    }
                    else
                    {
                        format = "yyyyMMdd";
                    }
                    if (condition == "3")//年份下拉  默认扩展
                    {
                        if (!string.IsNullOrEmpty(cross_report.WhereClause))
                            cross_report.WhereClause += " and ";

                        // Compares only the year part of the column with the integer year, which
                        // may be the current year filled in above.
                        cross_report.WhereClause += "year(" + f.CODE + ")= @" + f.CODE;
                        cross_report.WhereHashtable.Add(f.CODE, val.ToInt());
                    }
                    else  if (condition == "6")//按扩展属性截取格式查询
                    {
                        if (!string.IsNullOrEmpty(cross_report.WhereClause))
                            cross_report.WhereClause += " and ";

                        // The column is rendered as a 14-digit year-to-second string, so a value
                        // formatted with fewer parts matches it as a substring. Example: format
                        // "yyyyMM" gives six digits of year and month.
                        cross_report.WhereClause += "DATE_FORMAT(" + f.CODE + ",'%Y%m%d%H%i%s') like @" + f.CODE;

                        string val2 = "";
                        if ("yyyy".Equals(format))
                        {
                            // A bare year is passed as typed, without date parsing.
                            val2 = val;
                        }
                        else
                        {
                            val2 = (Convert.ToDateTime(val)).ToString(format);
                        }

                        cross_report.WhereHashtable.Add(f.CODE, "%" + val2 + "%");
                    }
                    else if (condition == "7")//日期范围
                    {
                        string min = context.Request["min_" + f.CODE];
                        string max = context.Request["max_" + f.CODE];
                        if (!string.IsNullOrEmpty(min))
                        {
                            if (!string.IsNullOrEmpty(cross_report.WhereClause))
                                cross_report.WhereClause += " and ";

                            cross_report.WhereClause += f.CODE + ">= @min_" + f.CODE;
                            // Both bounds are converted with the derived format before being
                            // stored, so they reach the query as formatted strings.
                            cross_report.WhereHashtable.Add("min_" + f.CODE, Convert.ToDateTime(min).ToString(format));
                        }
                        
                        if (!string.IsNullOrEmpty(max))
                        {
                            if (!string.IsNullOrEmpty(cross_report.WhereClause))
                                cross_report.WhereClause += " and ";

                            cross_report.WhereClause += f.CODE + "<= @max_" + f.CODE;
                            cross_report.WhereHashtable.Add("max_" + f.CODE, Convert.ToDateTime(max).ToString(format));
                            
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs Statistic and writes its result to the response as JSON, including failures, which
        /// are carried in Success and ErrorString.
        /// </summary>
        public void StatisticHND(HttpContext context)
        {
            Result<ArrayList> result = Statistic(context);
            string json = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(json);
        }
        //传入rptid 、#EXPORT(true 导出)
        public Result<ArrayList> Statistic(HttpContext context)
        {
            Result<ArrayList> result = new Result<ArrayList>();
            string rptid=context.Request["RPTID"];
            string export = context.Request["EXPORT"];
            try
            {
                int report_id = 0;
                if (string.IsNullOrEmpty(rptid))
                {
                    result.Success = false;
                    result.ErrorString = "无rptid";
                    return result;
                }
                report_id = Convert.ToInt32(rptid);
                Cross_Report cross_report = new Cross_Report();
                cross_report.Rpt_Report = _Qy_Dbcontext.Rpt_report.Fetch(report_id);
                if (cross_report.Rpt_Report == null)
                {
                    result.Success = false;
                    result.ErrorString = "不存在 rptid的报表";
                    return result;
                }
                cross_report.Tbl_Table = FetchTableByRPTID(report_id);

                if (cross_report.Tbl_Table == null)
                {
                    result.Success = false;
                    result.ErrorString = "不存在 rptid的报表对应的表格";
                    return result;
                }
                cross_report.Jh_Title_List = Fetch_JH_TITLE_List(report_id);
                cross_report.Fh_Title_List = Fetch_FH_TITLE_List(report_id);
                cross_report.Sum_Elem_List = Fetch_SUM_ELEM_List(report_id);
                cross_report.Calcu_Title_List = Fetch_CALCU_TITLE_List(report_id);
                cross_report.All_Structure_List = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure { REPORTID = report_id });

                // Structure TYPE 100 is the X root and TYPE 200 the Y root, the same two types
                // GETRoot stops at.
                cross_report.X_Root = cross_report.All_Structure_List.FirstOrDefault(p => p.TYPE == 100);
                if (cross_report.X_Root == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 x";
                    return result;
                }

                cross_report.Y_Root = cross_report.All_Structure_List.FirstOrDefault(p => p.TYPE == 200);
                if (cross_report.Y_Root == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 y";
                    return result;
                }
                cross_report.X_Leaf_Title_List = Fetch_Leaf_Title_List(cross_report, cross_report.X_Root.ID.ToInt(), 1);
                cross_report.Y_Leaf_Title_List = Fetch_Leaf_Title_List(cross_report, cross_report.Y_Root.ID.ToInt(), 2);

                #region 处理Y方向的key值
                // The first Y leaf of TYPE 11 supplies the grouping field. When that field has
                // ORGKEY 1, the Y leaf list is rebuilt from the structure.
                Rpt_reportstructure y_key_node = cross_report.Y_Leaf_Title_List.FirstOrDefault(p => p.TYPE == 11);
                if (y_key_node == null)
                {
                    result.Success = false;
                    result.ErrorString = "Y方向无标题定义";
                    return result;
                }

                Tbl_field y_group_key = Fetch_GroupField(y_key_node, cross_report);
                if (y_group_key == null)
                {
                    result.Success = false;
                    result.ErrorString = "Y方向复合标题未定义分组字段，请完善~~";
                    return result;
                }
                if (y_group_key.ORGKEY == 1)//如果报表是按单位，则取数据源下面的机构节点。
                {
                    cross_report.Y_Leaf_Title_List = Fetch_Structure_Title_List(cross_report, cross_report.Y_Root.ID.ToInt(), 2);
                }
                #endregion

                // Fetch_Title_List fills the shared TempKeyList. That list must be replaced after
                // the X call, or the Y title list would also hold the X titles.
                Fetch_Title_List(cross_report, cross_report.X_Root.ID.ToInt(), 1);
                cross_report.X_Title_List = cross_report.TempKeyList;
                cross_report.TempKeyList = new List<Key>();
                Fetch_Title_List(cross_report, cross_report.Y_Root.ID.ToInt(), 1);
                cross_report.Y_Title_List = cross_report.TempKeyList;

                //建立标题的依赖关系
                BuildTitleDependency(cross_report, cross_report.X_Root.ID.ToInt().ToString(), 1);
                BuildTitleDependency(cross_report, cross_report.Y_Root.ID.ToInt().ToString(), 2);

                //计算标题的实际数据
                BuildCalcuTitle(cross_report, 1);
                BuildCalcuTitle(cross_report, 2);

                #region 生成数据源  
                //去除父节点不是根节点的统计数据   且子节点只包含1个汇总数据这种情况。
                BuildTitleChildCount(cross_report, cross_report.X_Root.ID.ToInt().ToString(), 1);
                BuildTitleChildCount(cross_report, cross_report.Y_Root.ID.ToInt().ToString(), 2);

                #endregion  
                #region  生成数据源
                int YBranchNO = 1;
                // The counter is passed by reference. Its final value is reported as Reserve2: "1"
                // if it is still 1, otherwise one less, so a final 4 gives "3".
                BuildYBranchNO(cross_report, cross_report.Y_Root.ID.ToInt().ToString(), ref YBranchNO);
                // Titles directly under a root get PCode "0", so later lookups and the client see
                // a common top-level marker.
                foreach (Key k in cross_report.X_Title_List)
                {
                    if (k.PCode == cross_report.X_Root.ID.ToInt().ToString())
                        k.PCode = "0";
                }
                foreach (Key k in cross_report.Y_Title_List)
                {
                    if (k.PCode == cross_report.Y_Root.ID.ToInt().ToString())
                        k.PCode = "0";
                }

                Build_Where(context, cross_report);//条件参数
                // A failed region build stops the request and passes its message through
                // unchanged.
                Result<REGION_DS> rr = Build_Region_DS(cross_report);
                if (!rr.Success)
                {
                    result.Success = false;
                    result.ErrorString = rr.ErrorString;
                    return result;
                }
                cross_report.Region_Ds_List = rr.Data;
                cross_report.DataSource = Combin_Region_DS(cross_report);
                //计算公式字段
                cross_report.DataSource = Fill_Calcu_Region_DS(cross_report);
                #endregion

                if (export != "true")
                {
                    // Without export, the response carries the rows and both title lists, the X
                    // and Y maximum levels (Reserve and Reserve3), and the query field list as
                    // Obj3. Obj4 is the ID of the TYPE 2 report on the same table, or 0 if none
                    // exists.
                    ArrayList data = DataTableHelper.DataTableToArrayList(cross_report.DataSource);
                    result.Model = data;
                    result.Obj = cross_report.X_Title_List;
                    result.Reserve = GETMaxLevel(cross_report, 1) + "";
                    result.Obj2 = cross_report.Y_Title_List;
                    //统计合计汇总项
                    Result<QueryField> qresult = FetchQueryFieldList(report_id);
                    if (qresult.Success)
                    {
                        result.Obj3 = qresult.Data;

                    }
                    else
                    {
                        result.Success = false;
                        result.ErrorString = qresult.ErrorString;
                        return result;
                    }
                    Rpt_report rpt_down = FetchReport(cross_report.Tbl_Table.ID.ToInt(), 2);
                    result.Obj4 = rpt_down == null ? 0 : rpt_down.ID.ToInt();
                    result.Reserve2 = YBranchNO == 1 ? "1" : (YBranchNO - 1) + "";
                    result.Reserve3 = GETMaxLevel(cross_report, 2) + "";
                }
                else
                {
                    string export_filename = cross_report.Rpt_Report.NAME + "导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls";
                    string exportFileFullPath = context.Server.MapPath("~/Affix/file/") + export_filename;
                    ExcelHelper excelhelper = new ExcelHelper(exportFileFullPath);
                    string Title = string.Empty;
                    int level = 1;
                    // level is the highest value of the second Type segment among the Y titles,
                    // and the row-header table gets level-1 text columns Y1, Y2, and so on.
                    foreach (Key y_title in cross_report.Y_Title_List)
                    {
                        string[] arr = y_title.Type.Split('#');
                        int type = Convert.ToInt32(arr[1]);
                        if (type > level)
                        {
                            level = type;
                        }
                    }
                    DataTable dt_y = new DataTable();
                    for (int i = 1; i < level; i++)
                    {
                        dt_y.Columns.Add("Y" + i, typeof(string));
                    }
                    foreach (Key y_title in cross_report.Y_Title_List)
                    {
                        string[] arr = y_title.Type.Split('#');
                        int type = Convert.ToInt32(arr[1]);
                        // For each level-2 Y title with no children, one row holds its name.
                        // Otherwise there is one row per child, the child name sits in the second
                        // column, and the parent name appears only on the first of those rows.
                        if (type == 2)
                        {
                            List<Key> child_key = cross_report.Y_Title_List.Where(p => p.PCode == y_title.Code).ToList<Key>();
                            if (child_key.Count == 0)
                            {
                                DataRow dr_new = dt_y.NewRow();
                                dr_new[0] = y_title.Name;
                                dt_y.Rows.Add(dr_new);
                            }
                            else
                            {
                                int line = 0;
                                foreach (Key k in child_key)
                                {

                                    DataRow dr_new = dt_y.NewRow();
                                    if (line == 0)
                                    {
                                        dr_new[0] = y_title.Name;
                                    }

                                    dr_new[1] = k.Name;
                                    dt_y.Rows.Add(dr_new);
                                    line++;
                                }
                            }
                        }
                    }
                    // With three levels, an extra '#' reserves one more header cell, so the first
                    // Y title's name spans both row-header columns.
                    if (level == 3)
                        Title = cross_report.Y_Title_List[0].Name + "#";
                    else
                        Title = cross_report.Y_Title_List[0].Name;

                    // Each level-1 X title adds "#Name" and, when it has children, a space and
                    // their comma-joined names. For example, "Sales" with children "Q1" and "Q2"
                    // adds "#Sales Q1,Q2".
                    foreach (Key x_title in cross_report.X_Title_List)
                    {
                        string[] arr = x_title.Type.Split('#');
                        int type = Convert.ToInt32(arr[1]);
                        if (type == 1)
                        {
                            Title += "#"; //放在行标题单元格之后，行标题有无名称都加

                            Title += x_title.Name;

                            List<Key> child_key = cross_report.X_Title_List.Where(p => p.PCode == x_title.Code).ToList<Key>();
                            string child = string.Empty;
                            foreach (Key k in child_key)
                            {
                                if (!string.IsNullOrEmpty(child))
                                    child += ",";

                                child += k.Name;
                            }
                            if (!string.IsNullOrEmpty(child))
                                Title += " ";

                            Title += child;
                        }
                    }


                    // Drops the data table's first column before it is joined beside the
                    // row-header table.
                    cross_report.DataSource.Columns.RemoveAt(0);
                    DataTable dt = DataTableHelper.UniteDataTable(dt_y, cross_report.DataSource, "report_ds");

                    int excel_result = excelhelper.DataTableToExcel(dt, cross_report.Rpt_Report.NAME, Title, false);
                    // The file is only sent for download when the writer returns a non-negative
                    // result; Success is still set true below either way.
                    if (excel_result >= 0)
                    {
                        HttpHelper.DownLoadFile(export_filename, exportFileFullPath);
                    }
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;

        }
        /// <summary>
        /// Returns the selectable values for one grouping field by handing the whole request to
        /// another handler. A dictionary field is checked first, then an organisation field, then a
        /// foreign key; a field that is none of these gets no response written here.
        /// </summary>
        public void Fetch_GroupVal_List(HttpContext context)
        {
            string fieldid = context.Request["FIELDID"];//字段ID
            if (string.IsNullOrEmpty(fieldid))
            {
                return;
            }
            //判断字段 如果字典字段
            Tbl_field field = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(fieldid));
            if (field.DICTYPEID > 0)
            {
                _SettingBIZ.FetchDicList(context);
            }
            else if (field.ORGKEY == 1)//如果是机构 判断是否是主键
            {
                _OrgBIZ.FetchDepartList(context);
            }
            else if (field.FTABLEID > 0)//判断是否是外键
            {
                this.FetchDataList(context);//查询外键字段对应的表中的值
            }
        }
        /// <summary>
        /// Climbs the PID chain recursively until it reaches an X (100) or Y (200) root. It returns
        /// null as soon as a node along the way cannot be fetched.
        /// </summary>
        public Rpt_reportstructure GETRoot(int elemID)
        {
            Rpt_reportstructure item = _Qy_Dbcontext.Rpt_reportstructure.Fetch(elemID);
            if (item != null)
            {
                if (item.TYPE == 100 || item.TYPE == 200)
                {
                    return item;
                }
                else
                {
                    return GETRoot(item.PID.ToInt());
                }
            }
            else
            {
                return null;
            }
        }
    }
}

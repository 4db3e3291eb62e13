/*
 * Serves a report's data rows over HTTP: a paged list, an Excel export, deleting one row, and
 * starting an import. FetchDataList resolves the report id to its table, merges two field groups,
 * and fills one PagedQuery by appending SQL text to its field list, where clause and sort clause,
 * with named values in ParamList. It then either runs a paged query plus count and writes a JSON
 * Result, or runs one unpaged select and sends an xlsx download. FetchElementValue reads per-field
 * settings from report elements that share a STRUCTUREID. Early failures go through NoSuccess,
 * which writes its own JSON response, so callers return right after it.
 */
using System;
using System.Web;
using Dornelor;
using Fdb;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Model;
namespace Business
{
    public partial class ReportBIZ
    {
        /// <summary>
        /// 按字段元素取同一结构下指定元素的值
        /// </summary>
        public string FetchElementValue(List<Rpt_reportelement> elements,string bd_field_elementname,string bd_field_elementvalue, string elementname)
        {
            // Finds the first element with the given name and value, such as "DBDZD" plus a field
            // id. Its STRUCTUREID marks the group of sibling elements that holds that field's
            // settings.
            var field_element = elements.FirstOrDefault(p => p.ELEMENTNAME == bd_field_elementname && p.ELEMENTVALUE == bd_field_elementvalue);
            if (field_element == null)
            {
                // An empty string, never null, means "no setting". Callers compare the result with
                // literals like "2", so an empty result matches none of them.
                return "";
            }
            // Looks for the sibling in the same structure named elementname. With duplicates,
            // FirstOrDefault takes the first match.
            var element = elements.FirstOrDefault(p => p.STRUCTUREID == field_element.STRUCTUREID && p.ELEMENTNAME == elementname);
            if (element == null)
            {
                return "";
            }
            return element.ELEMENTVALUE;
        }
        /// <summary>
        /// 管理数据列表
        /// </summary>
        /// <param name="context"></param>
        public void FetchDataList(HttpContext context)
        {
            // Model carries the row list, and Obj, Obj2 and Obj3 carry metadata. It is serialized
            // at the end unless NoSuccess or a file download returned first.
            Result<ArrayList> result = new Result<ArrayList>();
            try
            {
                string pageindex = context.Request["pageindex"];
                string frptid = context.Request["FRPTID"];
                string fid = context.Request["FID"];
                string rptid = context.Request["RPTID"];
                string tblid = context.Request["TABLEID"];
                string navthreeid = context.Request["THREENAVID"];
                string showinbox = context.Request["showinbox"];
                string keyword = context.Request["KEYWORD"];
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string export = context.Request["EXPORT"];
                // ftableid stays 0 unless a parent report FRPTID is given together with RPTID. A
                // nonzero value replaces the data-scope filter with a foreign-key filter on the
                // parent row FID.
                int ftableid = 0;
                string fkcode = "";
                PagedQuery pager = new PagedQuery();
                Result<Org_resource> powerRs = new Result<Org_resource>();
                bool isFlow = false;
                // Without RPTID, only inbox mode can recover one, from TABLEID through its report
                // of TYPE 2. This branch does not call ResourceIsPermit, so isFlow stays false and
                // ftableid stays 0.
                if (string.IsNullOrEmpty(rptid))
                {
                    if (showinbox == "true")
                    {
                        if (string.IsNullOrEmpty(tblid))
                        {
                            NoSuccess("无 rptid");
                            return;
                        }
                        Rpt_report rpt = _Qy_Dbcontext.Rpt_report.Fetch(new Rpt_report { TABLEID = Convert.ToInt32(tblid), TYPE = 2 });
                        if (rpt == null)
                        {
                            NoSuccess("无 tblid无对应rptid！");
                            return;
                        }
                        // The id is turned back into a string so that both branches reach the same
                        // Convert.ToInt32 below.
                        rptid = rpt.ID.ToInt().ToString();
                    }
                }
                else
                {
                    // ResourceIsPermit gets the whole context. Its Data list is then scanned for
                    // resources belonging to this report.
                    powerRs = _OrgBIZ.ResourceIsPermit(context);
                    if (!powerRs.Success)
                    {
                        NoSuccess("无权！");
                        return;
                    }
                    // Flow mode is chosen when the user holds a resource of type 4 with action 5
                    // or 6 for this report. A non-numeric RPTID makes Convert.ToInt32 throw, and
                    // the outer catch reports it.
                    if (powerRs.Data.Count(p => p.RESOURCETYPE == 4 && (p.ACTIONTYPE == 5 || p.ACTIONTYPE == 6) && p.REPORTID == Convert.ToInt32(rptid)) > 0)
                    {
                        isFlow = true;
                    }

                    if (!string.IsNullOrEmpty(frptid))
                    {
                        // The parent table is found from the parent report; its id is later
                        // matched against FTABLEID to find the foreign-key column.
                        var ftable = FetchTableByRPTID(Convert.ToInt32(frptid));
                        if (ftable != null)
                        {
                            ftableid = ftable.ID.ToInt();
                        }
                    }
                }
                // If rptid is still null here (no RPTID and not inbox mode), Convert.ToInt32
                // returns 0.
                int _rptid = Convert.ToInt32(rptid);
                Tbl_table tbl = FetchTableByRPTID(_rptid);
                if (tbl == null)
                {
                    NoSuccess("无 tbl");
                    return;
                }
                // The KBDZD fields drive the columns and filters, and at least one is required.
                List<Tbl_field> fieldlist = FetchFieldListByRPTID(_rptid, "KBDZD");
                if (fieldlist.Count == 0)
                {
                    NoSuccess("表格未设计字段！");
                    return;
                }
                // DBDZD fields not already present (compared by ID) are appended after the KBDZD
                // ones. A field in both groups appears once, and the order matters for inbox mode,
                // which uses the first two fields.
                var wherefieldlist = FetchFieldListByRPTID(_rptid, "DBDZD");
                foreach (var wherefield in wherefieldlist)
                {
                    if (fieldlist.Count(p => p.ID == wherefield.ID.ToInt()) == 0)
                    {
                        fieldlist.Add(wherefield);
                    }
                }

                //rpt
                List<Rpt_reportelement> elements = FetchElements(_rptid, 4);

                //实例添加或者修改权限,暂时先只用于泛流程
                if (isFlow)
                {
                    // Flow mode needs a flow bound to this report; its CODE names the view queried
                    // below.
                    Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow { REPORTID = _rptid });
                    if (flow == null)
                    {
                        NoSuccess("无 流程");
                        return;
                    }
                    string flow_status = context.Request["FLOW_STATUS"];
                    // In flow mode rows come from the view "v_" + flow.CODE, and no data-scope
                    // filter is added. Row visibility comes from the IS_VIEWABLE SQL function,
                    // called with the current user's id and role ids.
                    pager.TableName = "v_" + flow.CODE;
                    if (!string.IsNullOrEmpty(pager.WhereClause))
                    {
                        pager.WhereClause += " and ";
                    }
                    pager.WhereClause += "IS_VIEWABLE(" + SessionBIZ.FetchCurrUser().ID.ToInt() + ",'" + SessionBIZ.FetchCurrUser().ROLEIDS + "',t.adduserid,t.flowid,t.NEXTSN,t.bizstatus)";
                    // Without FLOW_STATUS the visibility value must be above 0. With it, the value
                    // must equal that status after ToInt, e.g. FLOW_STATUS=2 gives "...)=2".
                    pager.WhereClause += string.IsNullOrEmpty(flow_status) ? ">0" : "=" + flow_status.ToInt();
                }
                else
                {
                    // Outside flow mode the base table is read, with a data-scope where clause
                    // only when there is no parent filter.
                    pager.TableName = tbl.CODE;
                    if (ftableid == 0)
                    {
                        pager.WhereClause = _OrgBIZ.GetDataScopeWhere();
                    }
                }
                
                // The outer table is aliased t throughout. FieldIDS starts as "t.ID", and every
                // later column is appended after a comma.
                pager.FieldIDS = "t.ID";
                pager.IdField = "t.ID";
                // The default sort is newest id first, and ORDERBY below can replace it.
                pager.SortClause = "t.ID desc";

                if (ftableid > 0)
                {
                    // Finds the column of this table whose FTABLEID points at the parent table.
                    // With code PID and FID=12, the filter "PID=12" is appended.
                    Tbl_field ff = _Qy_Dbcontext.Tbl_field.Fetch(new Tbl_field { TABLEID = tbl.ID.ToInt(), FTABLEID = ftableid });
                    if (ff != null)
                    {
                        fkcode = ff.CODE;
                        if (!string.IsNullOrEmpty(fkcode))
                        {
                            if (!string.IsNullOrEmpty(pager.WhereClause))
                            {
                                pager.WhereClause += " and ";
                            }
                            pager.WhereClause += fkcode + "=" + fid.ToInt();
                        }
                    }
                }

                //默认升序1asc,0desc
                if (!string.IsNullOrEmpty(pageindex))
                {
                    // PageIndex is only set when given. Convert.ToInt32 throws on non-numeric
                    // input, and the outer catch reports it.
                    pager.PageIndex = Convert.ToInt32(pageindex);
                }

                // ORDERBY "0" sorts by edit time. Any other value is matched against field ids,
                // and an unknown id keeps "t.ID desc". Example: ORDERBY=15 and ORDERTYPE=0, with
                // field 15 coded NAME, gives "t.NAME desc". CODE has no prefix yet here, because
                // the loop below adds it.
                if (!string.IsNullOrEmpty(orderby))
                {
                    if (orderby == "0")
                    {
                        pager.SortClause = "t.edittime ";
                        pager.SortClause += ordertype == "0" ? "desc" : "asc";
                    }
                    else
                    {
                        Tbl_field field = fieldlist.FirstOrDefault(p => p.ID.ToInt().ToString() == orderby);
                        if (field != null)
                        {
                            pager.SortClause = "t." + field.CODE + " ";
                            pager.SortClause += ordertype == "0" ? "desc" : "asc";
                        }
                    }
                }
                // The inbox shows 5 rows, and the normal list shows 20.
                pager.PageSize = showinbox == "true" ? 5 : 20;

                pager.ParamList = new NHashtable();

                // i counts the fields so that inbox mode can take the first two codes. The "-1"
                // defaults become SQL literals in the select list when there are fewer fields.
                int i = 0;
                string ncolcode = "-1";
                string scolcode = "-1";
                string kwhere = "";

                //设置查询字段
                foreach (var field in fieldlist)
                {
                    // kcode keeps the bare column code for request keys, parameter names and
                    // aliases. field.CODE is overwritten in place with the "t." prefix, and the
                    // export step later strips that prefix again.
                    string kcode = field.CODE;
                    field.CODE = "t." + field.CODE;
                    if (showinbox != "true")
                    {
                        // varykzd is the field's DKJBXXS setting and decides the kind of filter.
                        // varggs is its DGSEXP setting, used as a date format. Both are empty when
                        // the field has no DBDZD element.
                        string varykzd = FetchElementValue(elements, "DBDZD", field.ID.ToString(), "DKJBXXS");
                        string varggs = FetchElementValue(elements, "DBDZD", field.ID.ToString(), "DGSEXP");
                        // FieldIDS already holds "t.ID" here, so a comma is always added.
                        if (!string.IsNullOrEmpty(pager.FieldIDS))
                        {
                            pager.FieldIDS += ",";
                        }

                        Tbl_table ftbl = new Tbl_table();
                        Tbl_field fnamefield = new Tbl_field();
                        //外键且展示字段不为空
                        if (field.FTABLEID > 0)
                        {
                            // For a foreign key, the column becomes a correlated subquery. It
                            // returns the first TYPE 3 field (by SORT, then ID) of the referenced
                            // table and is aliased as the bare code. Example: CUSTID on table cust
                            // with display NAME gives "(select NAME from cust cust2 where cust2.id
                            // = t.CUSTID) as CUSTID". The "2" suffix keeps the inner alias apart
                            // from t.
                            ftbl = _Qy_Dbcontext.Tbl_table.Fetch(field.FTABLEID.ToInt());
                            if (ftbl != null)
                            {
                                List<Tbl_field> ffields = _Qy_Dbcontext.Tbl_field.FetchList(new Tbl_field { TABLEID = ftbl.ID.ToInt() });
                                fnamefield = ffields.OrderBy(p => p.SORT.ToInt()).ThenBy(p => p.ID).FirstOrDefault(p => p.TYPE == 3);
                                if (fnamefield != null)
                                {
                                    pager.FieldIDS += "(select " + fnamefield.CODE + " from " + ftbl.CODE + " " + ftbl.CODE + "2 where " + ftbl.CODE + "2.id = " + field.CODE + ") as " + kcode;
                                }
                                else
                                {
                                    pager.FieldIDS += field.CODE;
                                }
                            }
                            else
                            {
                                pager.FieldIDS += field.CODE;
                            }
                        }
                        else
                        {
                            pager.FieldIDS += field.CODE;
                        }
                        // A filter is built when the posted value is non-empty, or when the kind
                        // is "2" or "7". Those two kinds read min_ and max_ values instead of val.
                        string val = context.Request[kcode];
                        //日期类型是6
                        //日期范围类型是7
                        if (!(string.IsNullOrEmpty(val) && varykzd != "2") ||
                            varykzd == "7")
                        {
                            // For TYPE 1 and 2 fields, kinds 1, 3, 4, 5, 8 and 9 give an equality
                            // test, and kind 2 gives a range. Any other kind adds no filter.
                            if ((field.TYPE == 1 || field.TYPE == 2))
                            {
                                if (varykzd == "1" || varykzd == "3" || varykzd == "4" || varykzd == "5")
                                {
                                    if (!string.IsNullOrEmpty(pager.WhereClause))
                                    {
                                        pager.WhereClause += " and ";
                                    }

                                    // ftbl and fnamefield start as new objects, so only fnamefield
                                    // can be null here. For a TYPE 1 foreign key with a display
                                    // field, the typed text is matched against that display field
                                    // with like, and the ids found are used.
                                    if (field.TYPE == 1 && field.FTABLEID > 0 && ftbl != null && fnamefield != null)
                                    {
                                        pager.WhereClause += field.CODE + " in (select id from " + ftbl.CODE + " where " + fnamefield.CODE + " like @" + fnamefield.CODE + ")";
                                        pager.ParamList.Add(fnamefield.CODE, "%" + val + "%");
                                    }
                                    else
                                    {
                                        pager.WhereClause += field.CODE + " = @" + kcode;
                                        pager.ParamList.Add(kcode, val);
                                    }
                                }
                                else if (varykzd == "2")
                                {
                                    // Each bound is optional and bound to its own parameter. For
                                    // example, min_AGE=18 alone gives "t.AGE>= @min_AGE".
                                    string min = context.Request["min_" + kcode];
                                    string max = context.Request["max_" + kcode];
                                    if (!string.IsNullOrEmpty(min))
                                    {
                                        if (!string.IsNullOrEmpty(pager.WhereClause))
                                        {
                                            pager.WhereClause += " and ";
                                        }
                                        pager.WhereClause += field.CODE + ">= @min_" + kcode;
                                        pager.ParamList.Add("min_" + kcode, min);
                                    }
                                    if (!string.IsNullOrEmpty(max))
                                    {
                                        if (!string.IsNullOrEmpty(pager.WhereClause))
                                        {
                                            pager.WhereClause += " and ";
                                        }
                                        pager.WhereClause += field.CODE + "<= @max_" + kcode;
                                        pager.ParamList.Add("max_" + kcode, max);
                                    }
                                }
                                else if (varykzd == "8")
                                {
                                    if (!string.IsNullOrEmpty(pager.WhereClause))
                                    {
                                        pager.WhereClause += " and ";
                                    }
                                    pager.WhereClause += field.CODE + "=@" + kcode;
                                    pager.ParamList.Add(kcode, val);
                                }
                                else if (varykzd == "9")
                                {
                                    if (!string.IsNullOrEmpty(pager.WhereClause))
                                    {
                                        pager.WhereClause += " and ";
                                    }
                                    pager.WhereClause += field.CODE + "=@" + kcode;
                                    pager.ParamList.Add(kcode, val);
                                }
                            }
                            else if (field.TYPE == 3)
                            {
                                // TYPE 3 fields always use a substring match, whatever their kind,
                                // with val wrapped in % signs.
                                if (!string.IsNullOrEmpty(pager.WhereClause))
                                {
                                    pager.WhereClause += " and ";
                                }
                                pager.WhereClause += field.CODE + " like @" + kcode;
                                pager.ParamList.Add(kcode, "%" + val + "%");
                            }
                            else if (field.TYPE == 4)
                            {
                                // For TYPE 4 fields, year_ and month_ values take priority over
                                // the val-based date filters. Those SQL conditions use the bare
                                // column code without "t.".
                                string yearval = context.Request["year_" + kcode];
                                string monthval = context.Request["month_" + kcode];
                                if (!string.IsNullOrEmpty(yearval) || !string.IsNullOrEmpty(monthval))
                                {
                                    if (string.IsNullOrEmpty(yearval))
                                    {
                                        // A missing year defaults to the current year, and a year
                                        // or month of "0" adds no condition. Example: month_X=3
                                        // alone gives year(X)=current year and month(X)=3.
                                        yearval = DateTime.Now.Year.ToString();
                                    }
                                    if (!"0".Equals(yearval))
                                    {
                                        if (!string.IsNullOrEmpty(pager.WhereClause))
                                        {
                                            pager.WhereClause += " and ";
                                        }
                                        pager.WhereClause += "year(" + kcode + ")=" + yearval.ToInt();
                                    }
                                    if (!string.IsNullOrEmpty(monthval) && !"0".Equals(monthval))
                                    {
                                        if (!string.IsNullOrEmpty(pager.WhereClause))
                                        {
                                            pager.WhereClause += " and ";
                                        }
                                        pager.WhereClause += "month(" + kcode + ")=" + monthval.ToInt();
                                    }
                                }
                                else
                                {
                                    // Turns the display format into a compact .NET format string.
                                    // Example: "YYYY-mm-dd HH:MM" becomes "yyyy-MM-dd HH:mm", then
                                    // "yyyyMMdd HHmm" once the dashes and colons are removed.
                                    if (!string.IsNullOrEmpty(varggs))
                                    {
                                        varggs = varggs.Replace("YYYY", "yyyy").Replace("-mm", "-MM").Replace(":MM", ":mm");
                                        varggs = varggs.Replace("-", "");
                                        varggs = varggs.Replace(":", "");
                                    }
                                    else
                                    {
                                        // Without a DGSEXP setting, dates are compared as
                                        // eight-digit day strings.
                                        varggs = "yyyyMMdd";
                                    }
                                    if (varykzd == "6")
                                    {
                                        if (!string.IsNullOrEmpty(pager.WhereClause))
                                        {
                                            pager.WhereClause += " and ";
                                        }
                                        // The column is rendered as yyyyMMddHHmmss digits, and the
                                        // typed date, formatted with varggs, must appear inside
                                        // it. With the default format, a day's value matches every
                                        // time on that day. An unparseable val makes
                                        // Convert.ToDateTime throw.
                                        pager.WhereClause += "DATE_FORMAT(" + field.CODE + ",'%Y%m%d%H%i%s') like @" + kcode;
                                        pager.ParamList.Add(kcode, "%" + Convert.ToDateTime(val).ToString(varggs) + "%");
                                    }
                                    else if (varykzd == "7")
                                    {
                                        // Each bound is formatted with varggs before binding, so
                                        // with the default format the column is compared against
                                        // digit strings.
                                        string min = context.Request["min_" + kcode];
                                        string max = context.Request["max_" + kcode];
                                        if (!string.IsNullOrEmpty(min))
                                        {
                                            if (!string.IsNullOrEmpty(pager.WhereClause))
                                            {
                                                pager.WhereClause += " and ";
                                            }
                                            pager.WhereClause += field.CODE + ">= @min_" + kcode;
                                            pager.ParamList.Add("min_" + kcode, Convert.ToDateTime(min).ToString(varggs));
                                        }
                                        if (!string.IsNullOrEmpty(max))
                                        {
                                            if (!string.IsNullOrEmpty(pager.WhereClause))
                                            {
                                                pager.WhereClause += " and ";
                                            }
                                            pager.WhereClause += field.CODE + "<= @max_" + kcode;
                                            pager.ParamList.Add("max_" + kcode, Convert.ToDateTime(max).ToString(varggs));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Inbox mode builds no per-field filters. It only remembers the first two
                        // prefixed codes for the NAME and CODE columns.
                        if (i == 0)
                        {
                            ncolcode = field.CODE;
                        }
                        else if (i == 1)
                        {
                            scolcode = field.CODE;
                        }

                        // The keyword is matched against every TYPE 3 field, joined with "or", and
                        // each field gets its own parameter.
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            if (field.TYPE == 3)
                            {
                                if (!string.IsNullOrEmpty(kwhere))
                                {
                                    kwhere += " or ";
                                }
                                kwhere += field.CODE + " like @" + kcode;
                                pager.ParamList.Add(kcode, "%" + keyword + "%");
                            }
                        }
                    }
                    i++;
                }
                if (!string.IsNullOrEmpty(kwhere))
                {
                    // Parentheses keep the "or" group from binding with the "and" terms before it.
                    pager.WhereClause += (string.IsNullOrEmpty(pager.WhereClause) ? "" : " and ") + "(" + kwhere + ")";
                }
                // When any TYPE 3 field exists, the first one (by SORT, then ID) becomes NAME and
                // CODE becomes an empty literal. The first-two-fields choice only remains when
                // there is no TYPE 3 field.
                Tbl_field tmpField = fieldlist.OrderBy(p => p.SORT.ToInt()).ThenBy(p => p.ID).FirstOrDefault(p => p.TYPE == 3);
                if (tmpField != null)
                {
                    ncolcode = tmpField.CODE;
                    scolcode = "''";
                }

                // These are set after every filter has been appended, so they hold the complete
                // condition and parameters.
                pager.TMPWhereClause = pager.WhereClause;
                pager.TMPParamList = pager.ParamList;

                // Inbox mode replaces the whole select list, e.g. "t.ID,t.TITLE as NAME,'' as
                // CODE".
                if (showinbox == "true")
                {
                    //设置查询字段
                    pager.FieldIDS = "t.ID," + ncolcode + " as NAME," + scolcode + " as CODE";
                }
                else
                {
                    if (pager.FieldIDS != "*")
                    {
                        //列表是否包括流程对应的实时状态
                        List<Tbl_field> tblfields = _Qy_Dbcontext.Tbl_field.FetchList(new Tbl_field { TABLEID = tbl.ID.ToInt() });
                        // Uses the table's first foreign-key field. If the referenced table has a
                        // TYPE 2 report with a flow, the parent row's bizstatus from that flow's
                        // view is added as flow_bizstatus.
                        Tbl_field fkfield = tblfields.FirstOrDefault(p => p.FTABLEID > 0);
                        if (fkfield != null)
                        {
                            Fw_flow flow = new Fw_flow();
                            Rpt_report report = _Qy_Dbcontext.Rpt_report.Fetch(new Rpt_report { TABLEID = fkfield.FTABLEID.ToInt(), TYPE = 2 });
                            if (report != null)
                            {
                                flow = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow { REPORTID = report.ID.ToInt() });
                                if (flow != null)
                                {
                                    pager.FieldIDS += ",(select bizstatus from v_" + flow.CODE + " v_" + flow.CODE + "2 where v_" + flow.CODE + "2.bizid = t." + fkfield.CODE + ") as flow_bizstatus";
                                }
                            }
                        }

                        // The audit columns and u.departid rely on the org_user join added below.
                        pager.FieldIDS += ",t.ADDUSERID,t.ADDTIME,t.EDITUSERID,t.EDITTIME,t.GUID,u.departid";
                        if (isFlow)
                        {
                            pager.FieldIDS += ",t.bizstatus_txt";
                            //流程列表
                            pager.FieldIDS += ",t.latestnodemsg,t.roleids,";
                            // In flow mode each row also gets for_user_status from FETCH_OPCODE.
                            // It is computed from the current user's id and role ids plus the
                            // row's status and node numbers.
                            pager.FieldIDS += "FETCH_OPCODE(" + SessionBIZ.FetchCurrUser().ID.ToInt() + ",'" + SessionBIZ.FetchCurrUser().ROLEIDS + "',t.adduserid,t.bizstatus,t.FLOWID,t.CURRFLOWNODESN,t.NEXTSN) as for_user_status,t.CURRFLOWNODESN,t.NEXTSN";
                        }
                    }
                }
                // The join is appended in every mode, including inbox mode, where no u column is
                // selected.
                pager.JoinStr += "left join org_user u on t.ADDUSERID=u.id";

                if (export != "true")
                {
                    //开始查询
                    DataTable dt = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable(pager);
                    // Paged rows are converted to an ArrayList for JSON.
                    ArrayList list = DataTableHelper.DataTableToArrayList(dt);

                    result.Success = true;
                    result.Model = list;

                    // A failure in either metadata call sets Success false but leaves the rows in
                    // Model. Obj and Obj2 are filled only when both calls succeed, while Obj3,
                    // PageSize and Total are always set.
                    Result<QueryField> qFieldRs = FetchQueryFieldList(_rptid);
                    Result<ColField> cFieldRs = new Result<ColField>();
                    if (!qFieldRs.Success)
                    {
                        result.Success = false;
                        result.ErrorString = qFieldRs.ErrorString;
                    }
                    else
                    {
                        cFieldRs = FetchColFieldList(_rptid, list);
                        if (!cFieldRs.Success)
                        {
                            result.Success = false;
                            result.ErrorString = cFieldRs.ErrorString;
                        }
                    }
                    if (result.Success)
                    {
                        result.Obj = qFieldRs.Data;
                        result.Obj2 = cFieldRs.Data;
                    }
                    result.Obj3 = isFlow;
                    result.PageSize = pager.PageSize;
                    // The total comes from a separate count over the same pager.
                    result.Total = _Qy_Dbcontext.FetchBaseDbLogic().FetchCount(pager);
                }
                else//导出
                {
                    //开始查询
                    string sql = "select " + (string.IsNullOrEmpty(pager.FieldIDS) ? "*" : pager.FieldIDS) +
                        " from " + pager.TableName + " t " + (pager.JoinStr) +
                        (string.IsNullOrEmpty(pager.WhereClause) ? "" : " where " + pager.WhereClause);

                    //导出excel转为table
                    DataTable dt = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable(sql, pager.ParamList);
                    // The export query reuses FieldIDS, JoinStr, WhereClause and ParamList but has
                    // no paging or sort, so every matching row is read. The file name is the table
                    // name plus a timestamp to the second.
                    string exportExcelsName = tbl.NAME + "导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
                    // Files are written under ~/Affix/file/, and the folder is created if it is
                    // missing.
                    string soursePath = context.Server.MapPath("~/Affix/file/");
                    string inputExcelsPath = soursePath + exportExcelsName;
                    if (!System.IO.Directory.Exists(soursePath))
                    {
                        System.IO.Directory.CreateDirectory(soursePath);
                    }

                    ExcelHelper excelhelper = new ExcelHelper(inputExcelsPath);
                    // The sheet has one string column per field, headed by field.NAME.
                    DataTable dtTmp = new DataTable();
                    foreach (var field in fieldlist)
                    {
                        dtTmp.Columns.Add(field.NAME,typeof(string));
                    }
                  
                    foreach (DataRow dr in dt.Rows)
                    {
                        DataRow row = dtTmp.NewRow();
                        foreach (var field in fieldlist)
                        {
                            // Removing "t." gives back the alias, which for a foreign key holds
                            // the display text from the subquery.
                            object o = dr[field.CODE.ToStringEx().Replace("t.", string.Empty)];
                            // A database null arrives as DBNull, whose text is empty, so it skips
                            // the dictionary lookup.
                            if (o != null && !string.IsNullOrEmpty(o.ToString()))
                            {
                                //设定了字典将转为字典的文本
                                if (field.TYPE == 3 && field.DICTYPEID > 0)
                                {
                                    // A TYPE 3 field with a dictionary type shows the dictionary
                                    // NAME for the stored code. An unmatched code keeps its raw
                                    // value.
                                    Sz_dic _sz_dic = _Qy_Dbcontext.Sz_dic.Fetch(new Sz_dic { TYPEID = field.DICTYPEID.ToInt(), CODE = o.ToString() });
                                    if (_sz_dic != null)
                                    {
                                        o = _sz_dic.NAME;
                                    }
                                }
                            }
                            row[field.NAME] = o;
                        }
                        dtTmp.Rows.Add(row);
                    }
                    // When rows are written, the file is sent and the method returns without JSON.
                    // Otherwise it falls through and writes result as it stands.
                    int iResult = excelhelper.DataTableToExcel(dtTmp, tbl.NAME, true);
                    if (iResult > 0)
                    {
                        HttpHelper.DownLoadFile(exportExcelsName, inputExcelsPath);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including failed conversions, is sent back in full through
                // ex.ToString().
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            // Dates in the JSON use this fixed format.
            string rjson = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(rjson);
        }

        /// <summary>
        /// Writes a failure response immediately and is independent of the caller's result object.
        /// </summary>
        private void NoSuccess(string message)
        {
            Result result = new Result();
            result.Success = false;
            result.ErrorString = message;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }
        public void DelDataHND(HttpContext context)
        {
            // DelData's result is always serialized here, including the permission branch that has
            // already written a response itself.
            Result result = DelData(context);
            string rjson = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(rjson);
        }
        public Result DelData(HttpContext context)
        {
            Result result = new Result();
            //管理 删除
            try
            {
                string rptid = context.Request["RPTID"];
                string id = context.Request["ID"];
                // ID is required, while RPTID is only checked indirectly when no table is found
                // for it.
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数id！";
                    return result;
                }
                int _rptid = ConvertHelper.stringToInt(rptid);
                int _id = ConvertHelper.stringToInt(id);
                //权限判断
                Result<Org_resource> powerRs = _OrgBIZ.ResourceIsPermit(context);
                // Two checks must pass: the permission call must succeed, and the user must hold a
                // type 4, action 3 resource for this report.
                if (!powerRs.Success)
                {
                    result.Success = false;
                    result.ErrorString = "    无权！";
                    return result;
                }
                if (powerRs.Data.Count(p => p.REPORTID == _rptid && p.RESOURCETYPE == 4 && p.ACTIONTYPE == 3) == 0)
                {
                    result.Success = false;
                    result.ErrorString = "    无权！";
                    // This branch also writes the JSON itself before returning.
                    HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
                    return result;
                }
                Tbl_table tbl = FetchTableByRPTID(_rptid);
                if (tbl == null)
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数rptid！";
                    return result;
                }
                //完整性检查：模块实例中本人上报
                object zgr = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select adduserid from " + tbl.CODE + " where id=" + _id);
                // Deletion is refused unless the row's adduserid equals the current user's id. If
                // the row is missing or adduserid is empty, the check passes and the delete runs.
                if (zgr != null && !string.IsNullOrEmpty(zgr.ToString()))
                {
                    if (zgr.ToString() != SessionBIZ.FetchCurrUser().ID.ToInt().ToString())
                    {
                        result.Success = false;
                        result.ErrorString = "    无权！";
                        return result;
                    }
                }
                //开始操作
                ExecuteResult er = _Qy_Dbcontext.FetchBaseDbLogic().ExecuteSQLWithResult("delete from " + tbl.CODE + " where id=" + _id);
                // The outcome of the delete statement is copied straight into the result.
                result.Success = er.Success;
                result.ErrorString = er.ResultString;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="context"></param>
        public void ImportDataHND(HttpContext context)
        {

            // Passing null means no uploaded file; ImportData then works from the request alone.
            Result result = ImportData(context, null);
            string rjson = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(rjson);
        }
        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="context"></param>
        public void ImportDataOKHND(HttpContext context)
        {
            //上传文件到服务器
            FileURL f = _AffixBIZ.UploadOK(context);
            // The file is uploaded first, and the import runs only when UploadOK returns a url.
            // Otherwise this handler writes no response.
            if (!string.IsNullOrEmpty(f.url))
            {
                Result result = ImportData(context, f);
                string rjson = JsonHelper.SerializeObject(result);
                HttpHelper.ResponseJsonWrite(rjson);
            }
        }

    }
}

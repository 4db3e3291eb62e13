/*
 * Serves report records over HTTP: a paged report list, a tree of apps and their reports, create
 * or update, view and delete. Each *HND handler gets a Result, either built inline or returned by
 * a helper that reads the request, then serializes it to JSON and writes it to the response;
 * exceptions become ErrorString text. Queries are scoped to the session user from
 * SessionBIZ.FetchCurrUser, and update, view and delete answer as if a record owned by another
 * user were missing. Creating a type 4 report also inserts a fixed chain of structure rows through
 * AddInitialStructure. The partial class shares _Qy_Dbcontext and _PageSize, and FetchReportList
 * can overwrite _PageSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Dornelor;
using System.Web;
using System.Drawing;

namespace Business
{
    public partial class ReportBIZ
    {
               #region 报表相关
        /// <summary>
        /// 获取报表列表
        /// </summary>
        /// <param name="context"></param>
        public void FetchReportList(HttpContext context)
        {
            // Data is set before the try, so the serialized result carries an empty list rather
            // than null when an exception is caught.
            Result<Rpt_report_EX> rs = new Result<Rpt_report_EX>();
            rs.Data = new List<Rpt_report_EX>();
            try
            {
                string orderBy = context.Request["ORDERBY"];//排序字段0编号1名称
                string orderType = context.Request["ORDERTYPE"];//排序方式  0升序1降序
                string pageIndex = context.Request["PAGEINDEX"];//页码
                string showinbox = context.Request["SHOWINBOX"];
                string kw = context.Request["KEYWORD"];//查询关键字
                string reportID = context.Request["RPTID"];//应用拷贝时，用报表ID去查源应用ID
                string appID = context.Request["APPID"];
                PagedQuery qry = new PagedQuery();
                qry.IdField = "ID";
                // A missing PAGEINDEX means page 1; a non-numeric value throws in Convert.ToInt32
                // and comes back as ErrorString through the catch below.
                qry.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);
                if (!string.IsNullOrEmpty(orderBy))
                {

                    // Each column name keeps a trailing space because the direction is appended
                    // next. ORDERBY "4" and "6" both sort by TABLEID. Example: ORDERBY=1 and
                    // ORDERTYPE=0 give "NAME desc".
                    switch (orderBy)
                    {
                        case "1": qry.SortClause = "NAME "; break; //注意后方加空格
                        case "2": qry.SortClause = "CODE "; break;
                        case "3": qry.SortClause = "TYPE "; break;
                        case "4": qry.SortClause = "TABLEID "; break;
                        case "5": qry.SortClause = "EDITTIME "; break;
                        case "6": qry.SortClause = "TABLEID "; break;
                        default: qry.SortClause = "CODE "; break; //0及其他按编号
                    }

                    // Only ORDERTYPE "0" sorts descending; any other value, including a missing
                    // one, sorts ascending.
                    qry.SortClause += orderType == "0" ? "desc" : "asc";
                }
                else
                {
                    // With no ORDERBY, ID is the last key, so rows with equal SORT and CODE still
                    // come back in a fixed order across pages.
                    qry.SortClause = "SORT asc,CODE asc,ID asc";
                }
                Rpt_report whereModel = new Rpt_report();

                // The RPTID and PID filters apply only when SHOWINBOX is non-empty, whatever its
                // value. Each clause is joined to the earlier ones with " and ".
                if (!string.IsNullOrEmpty(showinbox))
                {
                    if (!string.IsNullOrEmpty(reportID))
                    {
                        // RPTID limits the list to type 2 reports whose table has a tbl_field row
                        // whose ftableid is the table of report RPTID. A non-numeric RPTID throws
                        // and is caught below.
                        qry.WhereClause = "TYPE = 2 and TABLEID in (select tableid from tbl_field where ftableid = (select tableid from rpt_report where id=" + Convert.ToInt32(reportID) + "))";
                    }
                    string pid = context.Request["PID"];
                    if (!string.IsNullOrEmpty(pid))
                    {
                        if (!string.IsNullOrEmpty(qry.WhereClause))
                        {
                            qry.WhereClause += " and ";
                        }
                        // PID names an org_resource row. Its reportid picks a report, and only
                        // reports on that report's table are listed.
                        qry.WhereClause += "TABLEID = (select tableid from rpt_report where id = " + "(select reportid from org_resource where id=" + Convert.ToInt32(pid) + "))";
                    }
                }
                // APPID applies whether or not SHOWINBOX is set. It keeps only reports whose table
                // has that app as its tbl_table pid.
                if (!string.IsNullOrEmpty(appID))
                {
                    if (!string.IsNullOrEmpty(qry.WhereClause))
                    {
                        qry.WhereClause += " and ";
                    }
                    qry.WhereClause += "TABLEID in (select id from tbl_table where pid=" + "" + ConvertExt.ToInt(appID) + ")";
                }

                // The page size is 5 only when SHOWINBOX is exactly "true". This writes the shared
                // _PageSize field, so a later call on the same instance keeps whatever value was
                // left there.
                _PageSize = showinbox == "true" ? 5 : _PageSize;
                if (!string.IsNullOrEmpty(kw))
                {
                    // The keyword becomes a LIKE-style pattern on both NAME and CODE. Example:
                    // "abc" becomes "%abc%".
                    whereModel.NAME = "%" + kw + "%";
                    whereModel.CODE = "%" + kw + "%";
                }
                qry.PageSize = _PageSize;
                // Every list is limited to reports owned by the current session user.
                whereModel.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                var lists = _Qy_Dbcontext.Rpt_report.FetchPageList(whereModel, qry);
                // All tables are loaded once and matched in memory for each report. The app name
                // is still fetched separately for each report that has a table.
                var tables = _Qy_Dbcontext.Tbl_table.FetchList();
                foreach (var rpt_report in lists)
                {
                    Rpt_report_EX rpt_report_ex = new Rpt_report_EX(rpt_report);
                    // TYPE 1, 2 and 4 get fixed display labels. Any other type leaves TYPE_TEXT
                    // unset.
                    switch (rpt_report_ex.TYPE)
                    {
                        case 1: rpt_report_ex.TYPE_TEXT = "表单页面"; break;
                        case 2: rpt_report_ex.TYPE_TEXT = "列表页面"; break;
                        case 4: rpt_report_ex.TYPE_TEXT = "统计页面"; break;
                    }
                    // The report's TABLEID is matched to a table. The table's PID then selects the
                    // Org_resource whose NAME is shown as APPNAME.
                    Tbl_table table = tables.FirstOrDefault(p => p.ID == ConvertExt.ToInt(rpt_report_ex.TABLEID));
                    if (table != null)
                    {
                        rpt_report_ex.TABLE_NAME = table.NAME;
                        Org_resource app = _Qy_Dbcontext.Org_resource.Fetch(new Org_resource() { ID = ConvertExt.ToInt(table.PID) });
                        if (app != null)
                        {
                            rpt_report_ex.APPNAME = app.NAME;
                        }

                    }
                    rs.Data.Add(rpt_report_ex);
                }
                rs.Success = true;
                // Total is counted with the same whereModel and qry as the page, so the count
                // covers the same filters the paging does.
                rs.Total = _Qy_Dbcontext.Rpt_report.FetchCount(whereModel, qry);
                rs.PageSize = _PageSize;
            }
            catch (System.Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
            }
            string resJson = JsonHelper.SerializeObject(rs, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(resJson);
        }

        /// <summary>
        /// 获取应用树
        /// </summary>
        /// <param name="context"></param>
        public void FetchAppRptTreeHND(HttpContext context)
        {
            // Wraps FetchAppRptTree so that a failure reaches the client as ErrorString instead of
            // an unhandled exception.
            Result<fTreeNode> rs = new Result<fTreeNode>();
            try
            {
                rs.Data = FetchAppRptTree(context);
                rs.Success = true;
            }
            catch (System.Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
            }
            string resJson = JsonHelper.SerializeObject(rs, "yyyy-MM-dd");
            HttpHelper.ResponseJsonWrite(resJson);
        }

        public List<fTreeNode> FetchAppRptTree(HttpContext context)
        {
            // Builds a flat node list that the client links into a tree by PID. A synthetic root
            // has Id -1, then each app of the current user with RESOURCETYPE 1 is a Type 1 node,
            // and each app's reports follow it as Type 2 nodes.
            List<fTreeNode> treeNodes = new List<fTreeNode>();
            fTreeNode fRootNode = new fTreeNode();
            fRootNode.Id = -1;
            fRootNode.BizID = 0;
            fRootNode.Type = 0;
            fRootNode.Name = "所有应用";
            fRootNode.PID = 0;
            fRootNode.ParentType = 0;
            fRootNode.Icon = "/images/tree_node_yy.png";
            fRootNode.IsOpen = "true";
            treeNodes.Add(fRootNode);
            var apps = _Qy_Dbcontext.Org_resource.FetchList(new Org_resource() { RESOURCETYPE = 1, USERID = ConvertExt.ToInt( SessionBIZ.FetchCurrUser().ID)});
            // This is the largest app ID, or 0 when the user has no apps. It is used to offset
            // report node Ids.
            int maxAppID = apps.Count > 0 ? apps.Max(p => ConvertExt.ToInt(p.ID)) : 0;
            foreach (var node in apps)
            {
                fTreeNode fNode = new fTreeNode();
                fNode.Id = ConvertExt.ToInt(node.ID);
                fNode.BizID = ConvertExt.ToInt(node.ID);
                fNode.Type = 1;
                fNode.Name = node.NAME;
                // An app node's PID is the resource's own PID.
                fNode.PID = ConvertExt.ToInt(node.PID);
                fNode.ParentType = 0;
                fNode.Icon = "/images/tree_node_yy.png";
                fNode.IsOpen = "true";
                treeNodes.Add(fNode);
                // Lists the reports whose table belongs to this app, one query per app.
                string sql = "select * from rpt_report where TABLEID in (select ID from tbl_table where pid=" + node.ID + ")";
                var rpts = _Qy_Dbcontext.Rpt_report.FetchList(sql);
                foreach (var rpt in rpts)
                {
                    fTreeNode fRptNode = new fTreeNode();
                    // The offset keeps report node Ids apart from app node Ids in one Id space,
                    // while BizID keeps the real report ID. Example: with maxAppID 12, report 5
                    // gets Id 17.
                    fRptNode.Id = maxAppID + ConvertExt.ToInt(rpt.ID);
                    fRptNode.BizID = ConvertExt.ToInt(rpt.ID);
                    fRptNode.Type = 2;
                    fRptNode.Name = rpt.NAME;
                    // The report node's PID is the app ID, which hangs it under its app node.
                    fRptNode.PID = node.ID;
                    fRptNode.ParentType = 0;
                    fRptNode.Icon = "/images/tree_node_green.png";
                    fRptNode.IsOpen = "true";
                    treeNodes.Add(fRptNode);
                }
            }
            return treeNodes;
        }

        /// <summary>
        /// 创建报表（报表小提示：1.创建报表就没必要再搞个报表PID和ResourceID了）
        /// </summary>
        /// <param name="context"></param>
        public void AddReportHND(HttpContext context)
        {
            Result<int> rs = AddReport(context);
            string resJson = JsonHelper.SerializeObject(rs);
            HttpHelper.ResponseJsonWrite(resJson);
        }

        public Result<int> AddReport(HttpContext context)
        {
            // BBLX carries the report type and BG the table ID. Both are passed on as strings and
            // converted in the overload below.
            string id = context.Request["ID"];
            string name = context.Request["NAME"];
            string code = context.Request["CODE"];
            string bblx = context.Request["BBLX"];
            string bg = context.Request["BG"];
            string sort = context.Request["SORT"];
            string note = context.Request["NOTE"];

            return AddReport(id, name, code, bblx, bg, sort, note);
        }

        public Result<int> AddReport(string id, string name, string code, string bblx, string bg, string sort, string note)
        {
            // An empty id inserts a new report. Otherwise the existing report is loaded, checked
            // for ownership and updated.
            Result<int> rs = new Result<int>();
            try
            {
                //验证参数合法性
                if (string.IsNullOrEmpty(name))
                {
                    rs.Success = false;
                    rs.ErrorString = "请输入报表名称!";
                    return rs;
                }
                Rpt_report rpt_report = new Rpt_report();
                //修改时查找报表是否存在
                if (!string.IsNullOrEmpty(id))
                {
                    // The loaded record replaces the new object. A missing record and one owned by
                    // another user give the same "no such ID" error.
                    rpt_report.ID = Convert.ToInt32(id);
                    rpt_report = _Qy_Dbcontext.Rpt_report.Fetch(new Rpt_report() { ID = rpt_report.ID });
                    if (rpt_report == null || rpt_report.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        rs.Success = false;
                        rs.ErrorString = "无此ID!";
                        return rs;
                    }
                }
                rpt_report.NAME = name;
                rpt_report.CODE = code;
                // When BG is given, the CODE from the request is replaced by the table CODE plus
                // "_" and one more than the number of reports already on that table. Example:
                // table code "ORD" with 2 reports gives "ORD_3". A non-numeric BG throws and is
                // caught below.
                if (!string.IsNullOrEmpty(bg))
                {
                    rpt_report.TABLEID = Convert.ToInt32(bg);
                    var table =_Qy_Dbcontext.Tbl_table.Fetch(ConvertExt.ToInt(rpt_report.TABLEID));
                    var count = _Qy_Dbcontext.Rpt_report.FetchCount(new Rpt_report() { TABLEID = rpt_report.TABLEID });
                    if(table!=null)
                    {
                        rpt_report.CODE =table.CODE+"_"+ ( count + 1);//报表编码默认取表名
                    }
                }
                else
                {
                    // With no BG, TABLEID is int.MinValue. For type 4, that value is what the type
                    // 11 structure elements later store.
                    rpt_report.TABLEID = int.MinValue;
                }

                if (!string.IsNullOrEmpty(bblx))
                {
                    rpt_report.TYPE = Convert.ToInt32(bblx);
                }
                if (!string.IsNullOrEmpty(sort))
                {
                    // SORT is checked before conversion, and a bad value returns before any
                    // database write.
                    if (!ValidateHelper.IsInt(sort))
                    {
                        rs.Success = false;
                        rs.ErrorString = "排序号格式不对!";
                        return rs;
                    }
                    rpt_report.SORT = Convert.ToInt32(sort);
                }

                rpt_report.NOTE = note;

                //公共属性
                rpt_report.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                rpt_report.EDITTIME = DateTime.Now;

                ExecuteResult er = new ExecuteResult();

                //修改报表
                if (rpt_report.ID > 0)
                {
                    // A record loaded for update has a positive ID. A fresh Rpt_report with no ID
                    // reaches the insert branch.
                    er = _Qy_Dbcontext.Rpt_report.Update(rpt_report);
                }
                //新报表
                else
                {
                    rpt_report.ADDTIME = DateTime.Now;
                    rpt_report.GUID = Guid.NewGuid().ToString();
                    er = _Qy_Dbcontext.Rpt_report.Insert(rpt_report);

                    // The key of the inserted row comes back in er.ID. The structure chain and the
                    // returned Data use it.
                    rpt_report.ID = er.ID;
                    if (er.Success)
                    {
                        // Type 4 reports get a fixed structure tree. Each step runs only if the
                        // previous one succeeded, and the first failing result becomes the
                        // method's result. No step here removes rows inserted earlier. The order
                        // is: 4 at root, then 100 at root with children 3 and 11, then 13 under
                        // that 11, then 200 at root with child 10, and 10 has children 3 and 11.
                        if (rpt_report.TYPE == 4)
                        {
                            er = AddInitialStructure(4, ConvertExt.ToInt(rpt_report.ID), 0);
                            if (er.Success)
                            {
                                er = AddInitialStructure(100, ConvertExt.ToInt(rpt_report.ID), 0);
                                if (er.Success)
                                {
                                    // The ID returned by AddInitialStructure is the structure
                                    // row's ID. That is why it can serve as the parent for the
                                    // next inserts.
                                    int newStructPID = er.ID;

                                    er = AddInitialStructure(3, ConvertExt.ToInt(rpt_report.ID), newStructPID);
                                    if (er.Success)
                                    {
                                        er = AddInitialStructure(11, ConvertExt.ToInt(rpt_report.ID), newStructPID, ConvertExt.ToInt(rpt_report.TABLEID));
                                        if (er.Success)
                                        {
                                            newStructPID = er.ID;

                                            er = AddInitialStructure(13, ConvertExt.ToInt(rpt_report.ID), newStructPID);
                                            if (er.Success)
                                            {
                                                er = AddInitialStructure(200, ConvertExt.ToInt(rpt_report.ID), 0);
                                                if (er.Success)
                                                {
                                                    newStructPID = er.ID;

                                                    er = AddInitialStructure(10, ConvertExt.ToInt(rpt_report.ID), newStructPID);
                                                    if (er.Success)
                                                    {
                                                        newStructPID = er.ID;

                                                        er = AddInitialStructure(3, ConvertExt.ToInt(rpt_report.ID), newStructPID);
                                                        if (er.Success)
                                                        {
                                                            er = AddInitialStructure(11, ConvertExt.ToInt(rpt_report.ID), newStructPID, ConvertExt.ToInt(rpt_report.TABLEID));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The result reflects the last ExecuteResult. That is either the update, the
                // insert, or the last step of the type 4 chain that ran.
                rs.Success = er.Success;
                rs.ErrorString = er.ResultString;
                if (rs.Success)
                {
                    rs.Data = new List<int>();
                    // On success Data holds one element, the report ID. For an insert this is the
                    // new key.
                    rs.Data.Add(ConvertExt.ToInt(rpt_report.ID));
                }
            }
            catch (System.Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
            }
            return rs;
        }

        /// <summary>
        /// 添加报表结构元素为默认值
        /// </summary>
        /// <param name="structureType">结构元素类型</param>
        /// <param name="reportID">所属报表ID</param>
        /// <param name="structurePID">父结构元素ID</param>
        /// <param name="tblID"></param>
        private ExecuteResult AddInitialStructure(int structureType, int reportID, int structurePID, int tblID = 0)
        {
            // Inserts one structure row for the report and, if that succeeds, one element row that
            // points to it. The element's ELEMENTNAME and ELEMENTVALUE depend on structureType.
            // Types 3, 11, 100 and 200 get fixed values, 4, 10 and 12 get empty strings, and any
            // other type, such as 13, leaves them unset.
            ExecuteResult er = new ExecuteResult();
            Rpt_reportstructure rpt_reportstructure = new Rpt_reportstructure();
            Rpt_reportelement rpt_reportelement = new Rpt_reportelement();

            rpt_reportstructure.TYPE = structureType;
            rpt_reportstructure.REPORTID = reportID;//当前报表ID
            rpt_reportstructure.PID = structurePID;
            rpt_reportstructure.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
            rpt_reportstructure.ADDTIME = DateTime.Now;
            rpt_reportstructure.EDITTIME = DateTime.Now;

            // The user and the timestamps are stamped on the structure row before insert. The
            // element row copies the user.
            er = _Qy_Dbcontext.Rpt_reportstructure.Insert(rpt_reportstructure);
            if (er.Success)
            {
                // The new structure ID is kept here because er is replaced by the element insert
                // below, and the ID is restored at the end.
                rpt_reportstructure.ID = ConvertExt.ToInt(er.ID);

                //插入属性
                rpt_reportelement = new Rpt_reportelement();
                switch (structureType)
                {
                    case 3:
                        rpt_reportelement.ELEMENTNAME = "CBTMC";
                        rpt_reportelement.ELEMENTVALUE = "小计";
                        break;

                    case 4:
                        rpt_reportelement.ELEMENTNAME = "";
                        rpt_reportelement.ELEMENTVALUE = "";
                        break;

                    case 10:
                        rpt_reportelement.ELEMENTNAME = "";
                        rpt_reportelement.ELEMENTVALUE = "";
                        break;

                    case 11:
                        rpt_reportelement.ELEMENTNAME = "MLYSJB";
                        // The table ID is stored as text. It is "0" when the caller passes no
                        // tblID.
                        rpt_reportelement.ELEMENTVALUE = tblID.ToString();
                        break;

                    case 12:
                        rpt_reportelement.ELEMENTNAME = "";
                        rpt_reportelement.ELEMENTVALUE = "";
                        break;

                    case 100:
                        rpt_reportelement.ELEMENTNAME = "FXMC";
                        rpt_reportelement.ELEMENTVALUE = "X";
                        break;

                    case 200:
                        rpt_reportelement.ELEMENTNAME = "FXMC";
                        rpt_reportelement.ELEMENTVALUE = "Y";
                        break;
                }
                // er.ID here is still the structure insert's key, because er has not yet been
                // replaced by the element insert.
                rpt_reportelement.STRUCTUREID = ConvertExt.ToInt(er.ID);
                rpt_reportelement.USERID = rpt_reportstructure.USERID;
                rpt_reportelement.ADDTIME = DateTime.Now;
                rpt_reportelement.EDITTIME = DateTime.Now;

                er = _Qy_Dbcontext.Rpt_reportelement.Insert(rpt_reportelement);
            }

            // er.ID is overwritten with the structure ID, so callers get a parent ID they can
            // chain. The success flag still comes from the element insert, or from the structure
            // insert if that one failed.
            er.ID = ConvertExt.ToInt(rpt_reportstructure.ID);
            return er;
        }

        /// <summary>
        /// 查看报表信息
        /// </summary>
        /// <param name="context"></param>
        public void ViewReportHND(HttpContext context)
        {
            Result<Rpt_report> rs = FetchReport(context);
            string resJson = JsonHelper.SerializeObject(rs, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(resJson);
        }

        public Result<Rpt_report> FetchReport(HttpContext context)
        {
            // Returns the report together with an MSG of four '#'-separated parts: table name, the
            // comma-joined names of the fields in DSFIELDIDS, the GROUPWHEREFIELDID field name,
            // and the FGROUPWHEREFIELDID field name. Example: "Orders#A,B#C#". A report with a
            // null TABLEID gets "###".
            Result<Rpt_report> rs = new Result<Rpt_report>();
            try
            {
                string id = context.Request["ID"];
                if (string.IsNullOrEmpty(id))
                {
                    rs.Success = false;
                    rs.ErrorString = "缺少参数！";
                    return rs;
                }
                int resID = ConvertHelper.stringToInt(id);
                Rpt_report rpt_report = _Qy_Dbcontext.Rpt_report.Fetch(resID);
                if (rpt_report == null)
                {
                    rs.Success = false;
                    rs.ErrorString = "未找到！";
                    return rs;
                }
                // A report owned by another user returns the same "not found" message as a missing
                // one.
                if (rpt_report.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    rs.Success = false;
                    rs.ErrorString = "未找到！";
                    return rs;
                }
                if (rpt_report.TABLEID != null)
                {

                    var tb = _Qy_Dbcontext.Tbl_table.Fetch(ConvertExt.ToInt(rpt_report.TABLEID));
                    if (tb != null)
                        rs.MSG = tb.NAME;

                    // The separator is added even when no table was found, so each part keeps its
                    // position in MSG.
                    rs.MSG += "#";
                    string fields_str = "";
                    string groupwhere_str = "";
                    string fgroupwhere_str = "";
                    var fieldslist = _Qy_Dbcontext.Tbl_field.FetchList(new Model.Tbl_field() { TABLEID = ConvertExt.ToInt(rpt_report.TABLEID) });
                    if (fieldslist.Count > 0)
                    {
                        foreach (var item in fieldslist)
                        {
                            // Both sides are wrapped in commas, so only whole IDs match. Example:
                            // with DSFIELDIDS "3,12", the text ",3,12," contains ",12," but not
                            // ",1,". Names come out in table field order, not DSFIELDIDS order.
                            if (("," + rpt_report.DSFIELDIDS + ",").IndexOf($",{item.ID},") > -1)
                            {
                                if (!string.IsNullOrEmpty(fields_str))
                                {
                                    fields_str += ",";
                                }
                                fields_str += item.NAME;
                            }
                        }
                        // Group fields are looked up only among this table's fields. One that is
                        // not found leaves its part empty.
                        Tbl_field groupwhere_field = fieldslist.FirstOrDefault(p => p.ID == ConvertExt.ToInt(rpt_report.GROUPWHEREFIELDID));
                        if (groupwhere_field != null)
                            groupwhere_str = groupwhere_field.NAME;
                        Tbl_field fgroupwhere_field = fieldslist.FirstOrDefault(p => p.ID == ConvertExt.ToInt(rpt_report.FGROUPWHEREFIELDID));
                        if (fgroupwhere_field != null)
                            fgroupwhere_str = fgroupwhere_field.NAME;

                    }
                    rs.MSG += fields_str + "#" + groupwhere_str + "#" + fgroupwhere_str;
                }
                else
                {
                    rs.MSG = "###";
                }
                rs.Success = true;
                rs.Data = new List<Rpt_report>();
                rs.Data.Add(rpt_report);
            }
            catch (System.Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
            }
            return rs;
        }

        /// <summary>
        /// 删除报表
        /// </summary>
        /// <param name="context"></param>
        public void DelReportHND(HttpContext context)
        {
            Result rs = DelReport(context);
            string resJson = JsonHelper.SerializeObject(rs);
            HttpHelper.ResponseJsonWrite(resJson);
        }

        public Result DelReport(HttpContext context)
        {
            // Checks that the ID is present, that the report exists and that the current user owns
            // it, then deletes through Rpt_report.Delete. This method itself removes no structure
            // or element rows.
            Result rs = new Result();
            try
            {
                string id = context.Request["ID"];
                if (string.IsNullOrEmpty(id))
                {
                    rs.Success = false;
                    rs.ErrorString = "缺少参数！";
                    return rs;
                }

                int resID = ConvertHelper.stringToInt(id);
                Rpt_report rpt_report = _Qy_Dbcontext.Rpt_report.Fetch(resID);
                if (rpt_report == null)
                {
                    rs.Success = false;
                    rs.ErrorString = "未找到！";
                    return rs;
                }

                // Another user's report is answered with "not found", the same as a missing one,
                // and nothing is deleted.
                if (rpt_report.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    rs.Success = false;
                    rs.ErrorString = "未找到！";
                    return rs;
                }

                ExecuteResult er = _Qy_Dbcontext.Rpt_report.Delete(resID);
                // Success and the message come straight from the data layer's delete result.
                rs.Success = er.Success;
                rs.ErrorString = er.ResultString;
                return rs;
            }
            catch (System.Exception ex)
            {
                rs.Success = false;
                rs.ErrorString = ex.ToString();
                return rs;
            }
        }
        #endregion
    }
}

/*
 * Serves the HTTP handlers that manage user-defined data tables and their fields. It keeps the
 * metadata rows in Tbl_table and Tbl_field in step with real tables and columns in the database.
 * Each handler reads string parameters from the HttpContext request and works through the
 * Qy_Dbcontext entity sets for metadata and report lookups. It uses FetchBaseDbLogic() for
 * physical DDL and either writes a JSON Result itself or returns a Result that a thin HND wrapper
 * serializes and writes. Adding and deleting follow a fixed order: the metadata row is inserted or
 * deleted first, and the physical table or column is created or dropped only if that step
 * succeeded. Edits and deletes are refused with a not-found message when the record's USERID
 * differs from the session user's ID.
 */
#region 引用命名空间

using System;
using System.Collections.Generic;
using System.Web;
using System.Linq;

using Model;
using Dornelor;
using Fdb;

using System.Data.SQLite;
using System.Drawing.Imaging; 
using System.Web.UI.WebControls; 
#endregion

namespace Business
{
    /// <summary>
    /// Each instance owns its own context, ReportBIZ and page size; the list handlers overwrite
    /// _PageSize with 5 for box requests, and that value stays on the instance for any later call
    /// on the same object.
    /// </summary>
    public class TableBIZ
    {
        //数据上下文
        public Qy_Dbcontext _Qy_Dbcontext = new Qy_Dbcontext("fyydbconn");
        //分页页面量设置
        public int _PageSize = 20;
        //报表BIZ
        public ReportBIZ _ReportBIZ = new ReportBIZ();

        #region 数据表管理
        //获取数据表列表
        public void FetchTableList(HttpContext context)
        {
            // Any exception inside the try is turned into Success=false with the exception text,
            // and the JSON response is written after the catch in both cases.
            Result<Tbl_table_Ex> result = new Result<Tbl_table_Ex>();
            try
            {
                // All parameters are optional strings; a missing key gives null, and each branch
                // below tests for null or empty before converting.
                string orderBy = context.Request["ORDERBY"];
                string orderType = context.Request["ORDERTYPE"];
                string pageIndex = context.Request["PAGEINDEX"];
                string appId = context.Request["APPID"];
                PagedQuery pagedQuery = new PagedQuery();
                //排序
                pagedQuery.IdField = "ID";
                //页码
                pagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);
                // Codes 1–4 choose the sort column, and ORDERTYPE "0" appends desc while any other
                // value, including a missing one, appends asc; e.g. ORDERBY=3 and ORDERTYPE=0 give
                // "EDITTIME desc".
                if (!string.IsNullOrEmpty(orderBy))
                {
                    switch (orderBy)
                    {
                        case "1":
                            pagedQuery.SortClause = "NAME ";
                            break;
                        case "2":
                            pagedQuery.SortClause = "CODE ";
                            break;
                        case "3":
                            pagedQuery.SortClause = "EDITTIME ";
                            break;
                        case "4":
                            pagedQuery.SortClause = "PID ";
                            break;
                    }
                    pagedQuery.SortClause += orderType == "0" ? "desc" : "asc";
                }
                else
                {
                    // With no ORDERBY the list uses SORT, then CODE, then ID, so rows with equal
                    // SORT and CODE still come back in a fixed order across pages.
                    pagedQuery.SortClause = "SORT asc,CODE asc,ID asc";
                }
                //查询条件
                Tbl_table tbl_table = new Tbl_table();
                if (!string.IsNullOrEmpty(appId))
                {
                    // APPID narrows the list to tables whose PID equals that value.
                    tbl_table.PID = appId.ToInt();
                }
                //查询条件
                string SHOWINBOX = context.Request["SHOWINBOX"];
                string KEYWORD = context.Request["KEYWORD"];
                // Only the exact string "true" lowers the page size to 5; any other SHOWINBOX
                // value keeps the current _PageSize.
                _PageSize = SHOWINBOX == "true" ? 5 : _PageSize;
                if (!string.IsNullOrEmpty(KEYWORD))
                {
                    // The keyword is wrapped in % wildcards on both NAME and CODE, so "abc"
                    // becomes the pattern "%abc%" for each column.
                    tbl_table.NAME = "%" + KEYWORD + "%";
                    tbl_table.CODE = "%" + KEYWORD + "%";
                }
                pagedQuery.PageSize = _PageSize;
                //数据查询
                List<Tbl_table> tbl_tableList = null;
                // Any non-empty SHOWINBOX enters this branch, not only "true"; it limits the list
                // to a report's table plus every table reachable from it through foreign-table
                // fields.
                if (!string.IsNullOrEmpty(SHOWINBOX)) {
                    string tmpElem_id = context.Request["ELEM_ID"];
                    string tmpRpt_id = context.Request["RPT_ID"];
                    // When ELEM_ID resolves to a structure row, that row's REPORTID replaces any
                    // RPT_ID sent in the request.
                    if (!string.IsNullOrEmpty(tmpElem_id)) {
                        Rpt_reportstructure tmpCurrElem = _Qy_Dbcontext.Rpt_reportstructure.Fetch(Convert.ToInt32(tmpElem_id));
                        if (tmpCurrElem != null) {
                            tmpRpt_id = tmpCurrElem.REPORTID.ToString();
                        }
                    }
                    if (!string.IsNullOrEmpty(tmpRpt_id)) {
                        Rpt_report tmpRpt = _Qy_Dbcontext.Rpt_report.Fetch(Convert.ToInt32(tmpRpt_id));
                        if (tmpRpt != null) {
                            // The related ids are joined with commas and the report's own table id
                            // is appended; e.g. related [5, 7] and TABLEID 3 give "id in (5,7,3)".
                            List<int> tmpList = GET_RelationTable_List(tmpRpt.TABLEID.ToInt());
                            string tmp_ids = "";
                            foreach (int e in tmpList) {
                                if (tmp_ids != "") {
                                    tmp_ids += ",";
                                }
                                tmp_ids += e;
                            }
                            // When the report's table has no related tables, no WhereClause is set
                            // here, so the listing is not narrowed by report.
                            if (tmp_ids != "") {
                                pagedQuery.WhereClause = "id in (" + tmp_ids + "," + tmpRpt.TABLEID.ToInt() + ")";
                            }
                        }
                    }
                }
                // The session user's ID is always added as a condition, so only that user's tables
                // are listed.
                tbl_table.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                tbl_tableList = _Qy_Dbcontext.Tbl_table.FetchPageList(tbl_table, pagedQuery);
                result.Data = new List<Tbl_table_Ex>();
                foreach (Tbl_table tbl_table1 in tbl_tableList)
                {
                    Tbl_table_Ex tbl_table1_ex = new Tbl_table_Ex(tbl_table1);
                    // Each listed table costs two extra queries: one counts its fields by TABLEID
                    // and one loads the Org_resource row at its PID to fill APPNAME.
                    tbl_table1_ex.FieldCount = _Qy_Dbcontext.Tbl_field.FetchCount(new Tbl_field() { TABLEID = tbl_table1.ID.ToInt() });
                    Org_resource org_resource = _Qy_Dbcontext.Org_resource.Fetch(tbl_table1.PID.ToInt());
                    if(org_resource!=null){
                        tbl_table1_ex.APPNAME = org_resource.NAME;
                    }
                    result.Data.Add(tbl_table1_ex);
                }
                result.Success = true;
                // Total comes from a count built from pagedQuery alone, while the page itself also
                // used the tbl_table conditions.
                result.Total = _Qy_Dbcontext.Tbl_table.FetchCount(pagedQuery);
                result.PageSize = _PageSize;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }
            // Dates in the output are formatted with seconds; the view handlers use a minute-only
            // format.
            string json = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(json);

        }
        //path：当前递归路径上的表，自引用或互相引用的表不再重复进入
        public List<int> GET_RelationTable_List(int tblid, List<int> path = null) {
            // Collects the FTABLEID of every field of the table that has FTABLEID>0, then recurses
            // into each one not already on the current path. Ids are added before the path check,
            // so a table reached through a cycle still appears once more, and a table reached by
            // two routes appears twice. Example: table 1 points to 2 and table 2 points back to 1;
            // the call for 1 adds 2, recurses into 2, adds 1 and skips it as already on the path,
            // giving [2, 1].
            List<int> list = new List<int>();
            // One path list is shared by the whole recursion, and a top-level call without one
            // starts it empty.
            path = path ?? new List<int>();
            path.Add(tblid);
            List<Tbl_field> tbl_fieldList = _Qy_Dbcontext.Tbl_field.FetchList("select * from tbl_field where tableid="+ tblid + " and ftableid>0");
            foreach (Tbl_field tmpField in tbl_fieldList) {
                list.Add(tmpField.FTABLEID.ToInt());
                if (path.Contains(tmpField.FTABLEID.ToInt())) continue;
                List<int> tmpList = GET_RelationTable_List(tmpField.FTABLEID.ToInt(), path);
                list.AddRange(tmpList);
            }
            // Popping the current table on the way out restores the caller's path, so a sibling
            // branch can still enter a table that was only on a finished branch.
            path.RemoveAt(path.Count - 1);
            return list;
        }
        //添加数据表
        public void AddTableHND(HttpContext context)
        {
            // Wraps AddTable so the Result can be reused by other callers without writing a
            // response.
            Result<int> result = AddTable(context);
            string json = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(json);
        }
        //添加数据表
        public Result<int> AddTable(HttpContext context)
        {
            // Without ID this inserts a new table; with ID it edits the owner's existing record.
            Result<int> result = new Result<int>();
            try
            {
                //获取参数
                string ID = context.Request["ID"];  //ID不为空时，修改
                string NAME = context.Request["NAME"];
                string APPID = context.Request["APPID"];
                string SORT = context.Request["SORT"];
                string NOTE = context.Request["NOTE"];
                //判断必选项
                if (string.IsNullOrEmpty(NAME))
                {
                    result.Success = false;
                    result.ErrorString = "请输入数据表名称!";
                    return result;
                }
                Tbl_table tbl_table = new Tbl_table();
                string currCode = "";
                int? currPID=null;
                // Edit path: the stored record replaces the empty one, is checked for ownership,
                // and its CODE and PID are kept for the update step.
                if (!string.IsNullOrEmpty(ID))
                {
                    tbl_table.ID = Convert.ToInt32(ID);
                    tbl_table = _Qy_Dbcontext.Tbl_table.Fetch(new Tbl_table() { ID = tbl_table.ID });
                    if (tbl_table == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    // A record owned by another user gets the same not-found reply as a missing
                    // ID.
                    if (tbl_table.USERID != SessionBIZ.FetchCurrUser().ID) {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                    currCode = tbl_table.CODE;
                    currPID = tbl_table.PID;
                }
                
                tbl_table.NAME = NAME;
                if (!string.IsNullOrEmpty(APPID))
                {
                    // A missing APPID stores int.MinValue as PID instead of leaving the old value,
                    // so an edit without APPID also replaces the stored PID.
                    tbl_table.PID = Convert.ToInt32(APPID);
                }
                else
                {
                    tbl_table.PID = int.MinValue;
                }
                // SORT is only set when given; on the edit path the stored value is kept
                // otherwise.
                if (!string.IsNullOrEmpty(SORT))
                {
                    tbl_table.SORT = Convert.ToInt32(SORT);
                }
                tbl_table.NOTE = NOTE;
                tbl_table.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                tbl_table.EDITTIME = DateTime.Now;

                //保存数据表
                ExecuteResult executeResult = new ExecuteResult();
                // A positive ID after loading means the record already exists, so it is updated;
                // otherwise a new one is inserted.
                if (tbl_table.ID > 0)
                {
                    executeResult = _Qy_Dbcontext.Tbl_table.Update(tbl_table);
                    //更改表名
                    if (currCode != tbl_table.CODE) {
                        executeResult = _Qy_Dbcontext.FetchBaseDbLogic().ModifyTable(currCode,tbl_table.CODE);
                    }
                }
                else
                {
                    // The physical name is "TBL_<userId>_<n>", where n starts at the user's table
                    // count plus one and moves up until no table of that name exists; e.g. user 7
                    // with 3 tables where TBL_7_4 exists gets TBL_7_5.
                    int count = _Qy_Dbcontext.Tbl_table.FetchCount(new Tbl_table() {USERID = SessionBIZ.FetchCurrUser().ID.ToInt() });
                    while (_Qy_Dbcontext.FetchBaseDbLogic().IsTableExist("TBL_" + SessionBIZ.FetchCurrUser().ID.ToInt() + "_" + (count + 1))) count++;
                    tbl_table.CODE = "TBL_" + SessionBIZ.FetchCurrUser().ID.ToInt() + "_" + (count + 1);
                    tbl_table.ADDTIME = DateTime.Now;
                    tbl_table.GUID = Guid.NewGuid().ToString();
                    executeResult = _Qy_Dbcontext.Tbl_table.Insert(tbl_table);
                    // After a successful insert, three reports are created in turn for the new
                    // table with types "1", "2" and "4", each named from the table name plus a
                    // suffix. Each is attempted only if the one before succeeded, and their
                    // results do not change the returned result.
                    if(executeResult.Success){
                        tbl_table.ID = executeResult.ID;
                        Result<int> tmpResult = _ReportBIZ.AddReport("", tbl_table.NAME + "表单", "", "1", tbl_table.ID.ToString(), "","");
                        if (tmpResult.Success) {
                            tmpResult = _ReportBIZ.AddReport("", tbl_table.NAME + "列表", "", "2", tbl_table.ID.ToString(), "", "");
                            if (tmpResult.Success)
                            {
                                tmpResult = _ReportBIZ.AddReport("", tbl_table.NAME + "汇总", "", "4", tbl_table.ID.ToString(), "", "");
                            }
                        }
                    }
                }


                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;
                if (executeResult.Success)
                {
                    //判断物理数据库中表是否存在,不存在则新建表
                    if (!_Qy_Dbcontext.FetchBaseDbLogic().IsTableExist(tbl_table.CODE))
                    {
                        executeResult = _Qy_Dbcontext.FetchBaseDbLogic().CreateTable(tbl_table.CODE);
                        // A failed create keeps the new metadata row and returns Success=false
                        // with the database message prefixed.
                        if (!executeResult.Success)
                        {//如果新建表失败,则报错
                            executeResult.ResultString = "新建表失败，详情：" + executeResult.ResultString;
                        }
                    }
                    result.Success = executeResult.Success;
                    result.ErrorString = executeResult.ResultString;
                    // On success Data holds the single table ID, new or edited.
                    result.Data = new List<int>();
                    result.Data.Add(tbl_table.ID.ToInt());
                }
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }
            return result;
        }
        //查看数据表
        public void ViewTableHND(HttpContext context)
        {
            // Serializes FetchTable's result with dates to the minute and writes it as JSON.
            Result<Tbl_table> result = FetchTable(context);
            string json = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(json);
        }
        //查看数据表
        public Result<Tbl_table> FetchTable(HttpContext context)
        {
            // Loads one table by ID and puts the name of the Org_resource at its PID into MSG;
            // this read does not compare USERID with the session user.
            Result<Tbl_table> result = new Result<Tbl_table>();
            try
            {
                string id = context.Request["ID"];
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                // The ID is converted with ConvertHelper.stringToInt instead of Convert.ToInt32.
                int intID = ConvertHelper.stringToInt(id);
                Tbl_table tbl_table = _Qy_Dbcontext.Tbl_table.Fetch(intID);
                if (tbl_table == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                // A null PID skips the lookup, and a PID with no matching resource leaves MSG
                // unset.
                if (tbl_table.PID != null) {
                    Org_resource o = _Qy_Dbcontext.Org_resource.Fetch(tbl_table.PID.ToInt());
                    if (o != null) {
                        result.MSG = o.NAME;
                    }
                }
                
                result.Success = true;
                result.Data = new List<Tbl_table>();
                result.Data.Add(tbl_table);
                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }
        }
        //删除数据表
        public void DelTableHND(HttpContext context)
        {
            // Serializes DelTable's result and writes it as JSON.
            Result result = DelTable(context);
            string json = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(json);
        }
        //删除数据表
        public Result DelTable(HttpContext context)
        {
            // Deletion runs in this order: parameter check, load, ownership check, check for
            // reports that reference the table, delete of the metadata row, drop of the physical
            // table.
            Result result = new Result();
            try
            {
                string id = context.Request["ID"];
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int intID = ConvertHelper.stringToInt(id);
                Tbl_table tbl_table = _Qy_Dbcontext.Tbl_table.Fetch(intID);
                if (tbl_table == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (tbl_table.USERID != SessionBIZ.FetchCurrUser().ID) {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                //检查数据表是否被引用
                int i = _Qy_Dbcontext.FetchBaseDbLogic().FetchCount("select count(1) from rpt_report where TABLEID = "+intID, new NHashtable());
                if (i > 0) {
                    result.Success = false;
                    result.ErrorString = "存在关联页面，暂不能删除！";
                    return result;
                }

                ExecuteResult executeResult = _Qy_Dbcontext.Tbl_table.Delete(intID);
                if (executeResult.Success)
                {//删除成功，要删物理表
                    // The DROP runs only after the metadata row was deleted, and its outcome
                    // becomes the returned result.
                    executeResult=_Qy_Dbcontext.FetchBaseDbLogic().ExecuteSQLWithResult("DROP TABLE " + tbl_table.CODE);
                }
                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;
                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }
        }
        #endregion

        #region 字段管理
        //获取字段列表
        public void FetchFieldList(HttpContext context)
        {
            // Lists the fields of one table, page by page, with optional keyword, sort and
            // report-driven filters, then writes JSON.
            Result<Tbl_field> result = new Result<Tbl_field>();
            try
            {
                string orderBy = context.Request["ORDERBY"];
                string orderType = context.Request["ORDERTYPE"];
                string pageIndex = context.Request["PAGEINDEX"];
                string SHOWINBOX = context.Request["SHOWINBOX"];
                string ELEM_ID = context.Request["ELEM_ID"];
                string P_ELEM_ID = context.Request["P_ELEM_ID"];
                string SETTINGTYPE = context.Request["SETTINGTYPE"];
                string TABLEID = context.Request["PID"];
                string RPTID = context.Request["RPTID"];
                string KEYWORD = context.Request["KEYWORD"];
                // The table id comes from PID, or else from the TABLEID of the report given by
                // RPTID. If neither resolves, the method returns before writing any response.
                if (string.IsNullOrEmpty(TABLEID)) {
                    if (string.IsNullOrEmpty(RPTID))
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(RPTID)) {
                        Rpt_report rpt_report = _Qy_Dbcontext.Rpt_report.Fetch(Convert.ToInt32(RPTID));
                        if (rpt_report == null) {
                            return;
                        }
                        TABLEID = rpt_report.TABLEID.ToInt().ToString();
                        if (string.IsNullOrEmpty(TABLEID))
                        {
                            return;
                        }
                    }
                    
                }
                
                
                PagedQuery pagedQuery = new PagedQuery();
                //排序
                pagedQuery.IdField = "ID";
                //页码
                pagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);
                // Only codes 1 and 2 set a sort column here; ORDERTYPE "0" appends desc and
                // anything else appends asc.
                if (!string.IsNullOrEmpty(orderBy))
                {
                    switch (orderBy)
                    {
                        case "1":
                            pagedQuery.SortClause = "NAME ";
                            break;
                        case "2":
                            pagedQuery.SortClause = "CODE ";
                            break;
                    }
                    pagedQuery.SortClause += orderType == "0" ? "desc" : "asc";
                }
                else
                {
                    // Without ORDERBY, fields are listed by their SORT value ascending.
                    pagedQuery.SortClause = "SORT asc";
                }
                //查询条件
                Tbl_field tbl_field = new Tbl_field();
                // TABLEID must parse as an integer; otherwise Convert throws and the catch returns
                // the error as JSON.
                tbl_field.TABLEID = Convert.ToInt32(TABLEID);
                _PageSize = SHOWINBOX == "true" ? 5 : _PageSize;
                // As for tables, the keyword becomes a "%keyword%" pattern for both NAME and CODE.
                if (!string.IsNullOrEmpty(KEYWORD))
                {
                    tbl_field.NAME = "%" + KEYWORD + "%";
                    tbl_field.CODE = "%" + KEYWORD + "%";
                }
                
               
                _PageSize = SHOWINBOX == "true" ? 5 : _PageSize;
                pagedQuery.PageSize = _PageSize;

                
                // P_ELEM_ID is used only when ELEM_ID is missing.
                if (string.IsNullOrEmpty(ELEM_ID)) {
                    if (!string.IsNullOrEmpty(P_ELEM_ID)) {
                        ELEM_ID = P_ELEM_ID;
                    }
                }
                if (!string.IsNullOrEmpty(ELEM_ID))
                {
                    // When no root is found for the element, no extra filter is added and all
                    // fields of the table are eligible.
                    Rpt_reportstructure root = _ReportBIZ.GETRoot(Convert.ToInt32(ELEM_ID));
                    if (root != null)
                    {
                        Rpt_reportstructure currElem = _Qy_Dbcontext.Rpt_reportstructure.Fetch(Convert.ToInt32(ELEM_ID));
                        if (currElem == null)
                        {
                            return;
                        }
                        //报表类型查询范围
                        if ((currElem.TYPE != null && currElem.TYPE == 13) || "cross_sum_element".Equals(SETTINGTYPE))
                        {
                            pagedQuery.WhereClause = "(TYPE=1 or TYPE=2)";
                        }
                        else if (root.TYPE == 100)
                        {
                            pagedQuery.WhereClause = "DICTYPEID>0";
                        }
                        else {
                            pagedQuery.WhereClause = "(DICTYPEID>0 or (TYPE=1 and ORGKEY=1) or (TYPE=1 and FTABLEID>1) or TYPE=4)";
                        }
                        //检查参数查询特殊条件
                        Rpt_reportstructure rpt_reportstructure = _Qy_Dbcontext.Rpt_reportstructure.Fetch(Convert.ToInt32(ELEM_ID));
                        // For structure TYPE 10 or 11, a FROM_TBLID that differs from the table of
                        // the element's report adds an FTABLEID filter; e.g. report table 3 and
                        // FROM_TBLID 5 give "... and FTABLEID=5".
                        if (rpt_reportstructure.TYPE == 10 || rpt_reportstructure.TYPE == 11) { //检查参数查询特殊条件
                            string FROM_TBLID = context.Request["FROM_TBLID"];
                            if (!string.IsNullOrEmpty(FROM_TBLID)) {
                                Tbl_table tbl_table = _ReportBIZ.FetchTableByRPTID(rpt_reportstructure.REPORTID.ToInt());
                                if (tbl_table != null) {
                                    if (tbl_table.ID.ToInt() != Convert.ToInt32(FROM_TBLID)) {
                                        pagedQuery.WhereClause += " and ";
                                        pagedQuery.WhereClause += "FTABLEID=" + FROM_TBLID;
                                    }
                                }
                            }
                        }
                    }
                }

                //数据查询
                result.Data = _Qy_Dbcontext.Tbl_field.FetchPageList(tbl_field, pagedQuery);
                result.Success = true;
                // Total is counted from pagedQuery alone, so it includes the WhereClause but not
                // the tbl_field conditions used for the page.
                result.Total = _Qy_Dbcontext.Tbl_field.FetchCount(pagedQuery);
               
                //查找表格保留字段
                List<Tbl_field> tbl_fieldList = _Qy_Dbcontext.Tbl_field.FetchList(tbl_field);
                // Reserve lists the IDs of all fields matching the table and keyword, on every
                // page and without the WhereClause; e.g. IDs 4, 9 and 12 give "4,9,12".
                foreach (Tbl_field tmpField in tbl_fieldList)
                {
                    if (!string.IsNullOrEmpty(result.Reserve))
                    {
                        result.Reserve += ",";
                    }
                    result.Reserve += tmpField.ID.ToInt();
                }
                result.PageSize = _PageSize;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }
            string json = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(json);
        }
        //添加字段
        public void AddFieldHND(HttpContext context)
        {
            // Wraps AddField and writes its result as JSON.
            Result<int> result = AddField(context);
            string json = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(json);
        }
        //添加字段
        public Result<int> AddField(HttpContext context)
        {
            // Without ID this adds a field to the table given by PID, adds its column and
            // refreshes related report elements. With ID it edits an owned field and alters the
            // column when type, scale or length change.
            Result<int> result = new Result<int>();
            try
            {
                //获取参数
                string ID = context.Request["ID"];  //ID不为空时，修改
                string NAME = context.Request["NAME"];
                string TYPE = context.Request["TYPE"];
                string LEN = context.Request["LEN"];
                string DECI = context.Request["DECI"];
                string REQ = context.Request["REQ"];
                string ZDBS = context.Request["ZDBS"];
                string WJ = context.Request["WJ"];
                string ORGKEY = context.Request["ORGKEY"];
                string ISDATANAME = context.Request["ISDATANAME"];
                string ISDATACODE = context.Request["ISDATACODE"];
               
                string SORT = context.Request["SORT"];
                string PID = context.Request["PID"];
                //判断必选项
                if (string.IsNullOrEmpty(NAME))
                {
                    result.Success = false;
                    result.ErrorString = "请输入字段名称!";
                    return result;
                }
                if (string.IsNullOrEmpty(TYPE))
                {
                    result.Success = false;
                    result.ErrorString = "请选择字段类型!";
                    return result;
                }
                //更改字段判断
                Tbl_field tbl_field = new Tbl_field();
                Tbl_field tbl_field_old = new Tbl_field();
                // Edit path: the stored field replaces the empty one, is checked for ownership,
                // and its CODE, TYPE, DECIMALS and LENGTH are copied to tbl_field_old to compare
                // later.
                if (!string.IsNullOrEmpty(ID))
                {
                    tbl_field.ID = Convert.ToInt32(ID);
                    tbl_field = _Qy_Dbcontext.Tbl_field.Fetch(new Tbl_field() { ID = tbl_field.ID });
                    if (tbl_field == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    if (tbl_field.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                    tbl_field_old.CODE = tbl_field.CODE.Trim();
                    tbl_field_old.TYPE = tbl_field.TYPE;
                    tbl_field_old.DECIMALS = tbl_field.DECIMALS;
                    tbl_field_old.LENGTH = tbl_field.LENGTH;
                }
                else
                {
                    // On the add path PID is the target table id and is required.
                    if (string.IsNullOrEmpty(PID))
                    {
                        result.Success = false;
                        result.ErrorString = "未选择数据表!";
                        return result;
                    }
                    tbl_field.TABLEID = Convert.ToInt32(PID);
                }
                // The owning table must exist; its CODE names the physical table used by every DDL
                // call below.
                Tbl_table tbl_table = _Qy_Dbcontext.Tbl_table.Fetch(tbl_field.TABLEID.ToInt());
                if (tbl_table == null)
                {
                    result.Success = false;
                    result.ErrorString = "数据表不存在!";
                    return result;
                }
                tbl_field.NAME = NAME;
                if (!string.IsNullOrEmpty(TYPE))
                {
                    tbl_field.TYPE = Convert.ToInt32(TYPE);
                }
                // A given LEN must be an integer. When it is missing, TYPE 3 forces a length of
                // 50, even on edit, and other types keep what they had.
                if (!string.IsNullOrEmpty(LEN))
                {
                    if (!ValidateHelper.IsInt(LEN))
                    {
                        result.Success = false;
                        result.ErrorString = "字段长度格式不对!";
                        return result;
                    }
                    tbl_field.LENGTH = Convert.ToInt32(LEN);
                }else{
                    if(tbl_field.TYPE == 3){
                        tbl_field.LENGTH = 50;
                    }
                }
                // A given DECI must be an integer. When it is missing, TYPE 2 forces 2 decimals,
                // and other types keep what they had.
                if (!string.IsNullOrEmpty(DECI))
                {
                    if (!ValidateHelper.IsInt(DECI))
                    {
                        result.Success = false;
                        result.ErrorString = "字段小数位格式不对!";
                        return result;
                    }
                    tbl_field.DECIMALS = Convert.ToInt32(DECI);
                }
                else
                {
                    if (tbl_field.TYPE == 2)
                    {
                        tbl_field.DECIMALS = 2;
                    }
                }
                // REQ, ZDBS, WJ, ORGKEY, ISDATANAME and ISDATACODE fall back to 0 when missing, so
                // on edit a missing value resets the stored one instead of keeping it.
                if (!string.IsNullOrEmpty(REQ))
                {
                    tbl_field.REQUIRED = Convert.ToInt32(REQ);
                }
                else
                {
                    tbl_field.REQUIRED = 0;
                }
                if (!string.IsNullOrEmpty(ZDBS))
                {
                    tbl_field.DICTYPEID = Convert.ToInt32(ZDBS);
                }
                else
                {
                    tbl_field.DICTYPEID = 0;
                }
                if (!string.IsNullOrEmpty(WJ))
                {
                    tbl_field.FTABLEID= Convert.ToInt32(WJ);
                }
                else
                {
                    tbl_field.FTABLEID = 0;
                }
                if (!string.IsNullOrEmpty(ORGKEY))
                {
                    tbl_field.ORGKEY= Convert.ToInt32(ORGKEY);
                }
                else
                {
                    tbl_field.ORGKEY = 0;
                }
                if (!string.IsNullOrEmpty(ISDATANAME))
                {
                    tbl_field.ISDATANAME = Convert.ToInt32(ISDATANAME);
                }
                else
                {
                    tbl_field.ISDATANAME = 0;
                }
                if (!string.IsNullOrEmpty(ISDATACODE))
                {
                    tbl_field.ISDATACODE = Convert.ToInt32(ISDATACODE);
                }
                else
                {
                    tbl_field.ISDATACODE = 0;
                }
                
                // SORT is checked as an integer but, unlike the flags, is left unchanged when
                // missing.
                if (!string.IsNullOrEmpty(SORT))
                {
                    if (!ValidateHelper.IsInt(SORT))
                    {
                        result.Success = false;
                        result.ErrorString = "字段排序号格式不对!";
                        return result;
                    }
                    tbl_field.SORT = Convert.ToInt32(SORT);
                }

                //判断字段长度小数位修改是否符合要求
                FieldClass oldField = new FieldClass();
                oldField.TableName = tbl_table.CODE;
                oldField.FieldName = tbl_field_old.CODE;
                oldField.FieldType = tbl_field_old.TYPE.ToInt();
                oldField.FieldScale = tbl_field_old.DECIMALS.ToInt();
                oldField.FieldLength = tbl_field_old.LENGTH.ToInt();

                FieldClass newField = new FieldClass();
                newField.TableName = tbl_table.CODE;
                newField.FieldName = tbl_field_old.CODE;
                newField.FieldType = tbl_field.TYPE.ToInt();
                newField.FieldScale = tbl_field.DECIMALS.ToInt();
                newField.FieldLength = tbl_field.LENGTH.ToInt();
                tbl_field.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                tbl_field.EDITTIME = DateTime.Now;

                //保存保存字段定义
                ExecuteResult executeResult = new ExecuteResult();
                // needModify becomes true only after a successful update; it later allows the
                // physical ALTER.
                bool needModify = false;
                if (tbl_field.ID > 0)
                {
                    executeResult = _Qy_Dbcontext.Tbl_field.Update(tbl_field);
                    if (executeResult.Success)
                    {
                        needModify = true;
                    }
                }
                else
                {   //code由系统生成 code= FIELD_当前表的字段总数+1
                    // The code is "FIELD_<n>", where n starts at the table's field count plus one
                    // and moves up until the physical table has no such column; e.g. a count of 3
                    // with FIELD_4 present gives FIELD_5.
                    int count = _Qy_Dbcontext.Tbl_field.FetchCount(new Tbl_field() { TABLEID = tbl_table.ID.ToInt(), USERID = SessionBIZ.FetchCurrUser().USERID });
                    while (_Qy_Dbcontext.Tbl_field.IsFieldExist(new FieldClass() { TableName = tbl_table.CODE, FieldName = "FIELD_" + (count + 1) })) count++;
                    tbl_field.CODE = "FIELD_" + (count + 1);
                    tbl_field.ADDTIME = DateTime.Now;
                    tbl_field.GUID = Guid.NewGuid().ToString();
                    newField.FieldName = tbl_field.CODE;
                    executeResult = _Qy_Dbcontext.Tbl_field.Insert(tbl_field);
                    if (executeResult.Success)
                    {
                        tbl_field.ID = executeResult.ID;
                    }
                }

                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;

                // A failed save stops here, before any column is created or altered.
                if (!executeResult.Success) {//保持字段定义失败
                    result.Success = false;
                    result.ErrorString = "新建字段定义失败:" + executeResult.ResultString;
                    return result;
                }


                //判断物理表中字段是否存在,不存在则新建字段
                if (!_Qy_Dbcontext.Tbl_field.IsFieldExist(newField))
                {
                    executeResult = _Qy_Dbcontext.FetchBaseDbLogic().CreateField(newField);
                    if (!executeResult.Success)
                    {//如果新建字段失败,则报错
                        result.Success = false;
                        result.ErrorString = "新建实际字段失败:" + executeResult.ResultString;
                        return result;
                    }
                }

                //如果名称、类型、小数位  那么删除该表格中的相关要素，并重建
                if (!oldField.FieldCNName.ToStringEx().Equals(newField.FieldCNName)
                    || !oldField.FieldType.Equals(newField.FieldType)
                    || !oldField.FieldScale.Equals(newField.FieldScale)
                    || !oldField.FieldLength.Equals(newField.FieldLength))
                {

                    List<Rpt_report> lstFormRpt = _Qy_Dbcontext.Rpt_report.FetchList(new Rpt_report() { TABLEID = tbl_field.TABLEID.ToInt(), TYPE = 1 });
                    List<Rpt_report> lstListRpt = _Qy_Dbcontext.Rpt_report.FetchList(new Rpt_report() { TABLEID = tbl_field.TABLEID.ToInt(), TYPE = 2 });

                    foreach (Rpt_report rpt in lstFormRpt)
                    {//关联表单编辑 可修改要素
                        Result<int> rst = _ReportBIZ.BatchAddReportElem(rpt.ID.ToString(), "form_field", tbl_field.ID.ToString());
                    }

                    foreach (Rpt_report rpt in lstListRpt)
                    {//关联列表编辑 可修改要素
                        Result<int> rst = _ReportBIZ.BatchAddReportElem(rpt.ID.ToString(), "form_col_title", tbl_field.ID.ToString());
                        rst = _ReportBIZ.BatchAddReportElem(rpt.ID.ToString(), "query_where", tbl_field.ID.ToString());
                    }

                }
                // The physical column is altered only on the edit path and only when type, scale
                // or length changed. This happens after the metadata row has already been updated.
                if (needModify)
                {
                    //判断物理表中字段变更是否符合要求
                    if (!oldField.FieldType.Equals(newField.FieldType)
                        || !oldField.FieldScale.Equals(newField.FieldScale)
                        || !oldField.FieldLength.Equals(newField.FieldLength))
                    {
                        executeResult = _Qy_Dbcontext.FetchBaseDbLogic().ModifyField(oldField, newField);
                        if (!executeResult.Success)
                        {//如果修改字段失败,则报错
                            result.Success = false;
                            result.ErrorString = "修改实际字段失败:" + executeResult.ResultString;
                            return result;
                        }
                    }
                }
                // Data holds the field ID; Success was set when the metadata was saved, and later
                // failures return early with their own message.
                result.Data = new List<int>();
                result.Data.Add(tbl_field.ID.ToInt());
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }
            return result;
        }
        //查看字段
        public void ViewFieldHND(HttpContext context)
        {
            // Serializes FetchField's result with dates to the minute and writes it as JSON.
            Result<Tbl_field> result = FetchField(context);
            string json = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(json);
        }
        //查看字段
        public Result<Tbl_field> FetchField(HttpContext context)
        {
            // Loads one field by ID and builds MSG from related names, without comparing USERID
            // with the session user.
            Result<Tbl_field> result = new Result<Tbl_field>();
            try
            {
                string id = context.Request["ID"];
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int intID = ConvertHelper.stringToInt(id);
                Tbl_field tbl_field = _Qy_Dbcontext.Tbl_field.Fetch(intID);
                if (tbl_field == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // MSG holds the dictionary type name, followed by "#" and the foreign table name
                // when there is one; e.g. "A" and "B" give "A#B", and only a foreign table gives
                // "#B".
                result.MSG = "";
                if (tbl_field.DICTYPEID > 0) {
                    Sz_dictype sz_dictype = _Qy_Dbcontext.Sz_dictype.Fetch(tbl_field.DICTYPEID.ToInt());
                    if(sz_dictype!=null){
                        result.MSG = sz_dictype.NAME;
                    }
                }

                if (tbl_field.FTABLEID > 0)
                {
                    Tbl_table tbl_table = _Qy_Dbcontext.Tbl_table.Fetch(tbl_field.FTABLEID.ToInt());
                    if (tbl_table != null)
                    {
                        result.MSG += "#" + tbl_table.NAME;
                    }
                }

                result.Success = true;
                result.Data = new List<Tbl_field>();
                result.Data.Add(tbl_field);
                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }
        }
        //删除字段
        public void DelFieldHND(HttpContext context)
        {
            // Serializes DelField's result and writes it as JSON.
            Result result = DelField(context);
            string json = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(json);
        }
        //删除字段
        public Result DelField(HttpContext context)
        {
            // Deletion checks, in order, the parameter, the field, its table and ownership. Then
            // it checks for report elements that reference the field, deletes the metadata row and
            // drops the column.
            Result result = new Result();
            try
            {
                string id = context.Request["ID"];
                if (string.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int intID = ConvertHelper.stringToInt(id);
                Tbl_field tbl_field = _Qy_Dbcontext.Tbl_field.Fetch(intID);
                if (tbl_field == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                Tbl_table tbl_table = _Qy_Dbcontext.Tbl_table.Fetch(tbl_field.TABLEID.ToInt());
                if (tbl_table == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到表格！";
                    return result;
                }
                if (tbl_field.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }


                //检查报表要素是否引用此字段
                List<Rpt_reportelement> lst = _Qy_Dbcontext.Rpt_reportelement.FetchList("select * from Rpt_reportelement where (ELEMENTNAME='HBDZD' OR ELEMENTNAME='KBDZD' OR ELEMENTNAME='DBDZD') and userid=" + SessionBIZ.FetchCurrUser().ID);
                if (lst.Count(p => p.ELEMENTVALUE == tbl_field.ID.ToInt().ToString()) > 0)
                {
                    result.Success = false;
                    result.ErrorString = "字段存在报表要素，暂不可删除！";
                    return result;
                }

                // The column is dropped only after the metadata row was deleted, using the table
                // CODE and field CODE loaded before the delete.
                ExecuteResult executeResult = _Qy_Dbcontext.Tbl_field.Delete(intID);
                if (executeResult.Success)
                {//删除成功，要删物理表的字段
                    FieldClass field = new FieldClass();
                    field.TableName = tbl_table.CODE;
                    field.FieldName = tbl_field.CODE;
                    executeResult = _Qy_Dbcontext.FetchBaseDbLogic().DeleteField(field);
                }

                // The result reflects the last step run: the row delete if it failed, otherwise
                // the column drop.
                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;
                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }
        }
        #endregion
    }
}

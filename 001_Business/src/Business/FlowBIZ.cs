/*
 * Serves HTTP requests for workflow definitions (flows), their numbered steps (flow nodes), and
 * the approval state of business records moving through those steps, and answers each request as
 * JSON. Each handler method ending in HND calls a partner method that reads context.Request,
 * validates it, works through the shared _Qy_Dbcontext and returns a Result; the handler then
 * serializes that Result with JsonHelper and writes it with HttpHelper. Saving a flow that is
 * linked to a report recreates a database view named v_ plus the flow CODE, which joins the
 * report's table to fw_flowcurrent and fw_flownode. Submit, Handle and the batch Process overload
 * read record GUIDs and pending rows from that view. Process is the state machine:
 * FetchFlowCurrent loads or builds the record's current-state row, FetchProcessNode picks the
 * acting node by its sequence number SN, and the status and NEXTSN are advanced before the current
 * row is saved and a history row is appended.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Web;
using System.Text.RegularExpressions;
using Model;
using Dornelor;
using Fdb;

namespace Business
{
    /// <summary>
    /// One instance holds one database context and one page size, and every method reads both, so a
    /// change to _PageSize made by one call stays in effect for later calls on the same instance.
    /// </summary>
    public class FlowBIZ
    {
        /// <summary>
        /// Opened with the connection name "fyydbconn" when the instance is created; every query
        /// and save in the class goes through this object.
        /// </summary>
        public Model.Qy_Dbcontext _Qy_Dbcontext = new Model.Qy_Dbcontext("fyydbconn");
        /// <summary>
        /// Default page size for the list methods. FetchFlowList lowers it to 5 when SHOWINBOX is
        /// "true" and does not restore it, so a later FetchFlowNodeList on the same instance also
        /// returns 5 rows per page.
        /// </summary>
        public int _PageSize = 20;
        /// <summary>
        /// Returns one page of flows, filtered by an optional keyword and sorted by request
        /// options, together with the total count and page size. Any exception, including a
        /// non-numeric PAGEINDEX, is caught and reported through Success and ErrorString, and the
        /// JSON response is written in both cases.
        /// </summary>
        public void FetchFlowList(HttpContext context)
        {
            Result<Fw_flow> result = new Result<Fw_flow>();
            try
            {
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string pageindex = context.Request["PAGEINDEX"];
                string showinbox=context.Request["SHOWINBOX"];
                string keyword = context.Request["KEYWORD"];
                

                PagedQuery pageQuery = new PagedQuery();
                pageQuery.IdField = "ID";
                // A missing or empty PAGEINDEX selects page 1; a non-numeric value makes
                // Convert.ToInt32 throw, and the catch block below turns that into an error
                // response.
                pageQuery.PageIndex = string.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);
                if (!string.IsNullOrEmpty(orderby))
                {
                    // ORDERBY "1" sorts by NAME and "2" by CODE. Any other non-empty value matches
                    // no case, so only a direction is appended to whatever SortClause already
                    // held.
                    switch (orderby)
                    {
                        case "1":
                            pageQuery.SortClause = "NAME ";
                            break;
                        case "2":
                            pageQuery.SortClause = "CODE ";
                            break;
                    }
                    // ORDERTYPE "0" gives descending order; any other value, including a missing
                    // one, gives ascending. For example ORDERBY=2 with ORDERTYPE=0 yields "CODE
                    // desc".
                    pageQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    // With no ORDERBY the highest IDs, meaning the most recently inserted flows,
                    // come first.
                    pageQuery.SortClause = "ID desc";
                }
                Fw_flow whereObj = new Fw_flow();
                // The inbox view asks for 5 rows. The value is written back to the field, so it
                // outlives this request on this instance.
                _PageSize=showinbox=="true"? 5:_PageSize;
                if (!string.IsNullOrEmpty(keyword))
                {
                    // The keyword is wrapped in % wildcards and set on both NAME and CODE, so
                    // "abc" becomes "%abc%", a contains-style pattern for each column.
                    whereObj.NAME = "%" + keyword + "%";
                    whereObj.CODE= "%" + keyword + "%";
                }
                pageQuery.PageSize = _PageSize;
                result.Data = _Qy_Dbcontext.Fw_flow.FetchPageList(whereObj, pageQuery);
                result.Success = true;
                result.Total = _Qy_Dbcontext.Fw_flow.FetchCount(pageQuery);
                result.PageSize = _PageSize;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            // Dates in the flow rows are written with seconds.
            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(ret);
        }

        //树型数据HND
        public void FetchAppFlowTreeHND(HttpContext context)
        {
            // Wraps the flat tree list from FetchAppFlowTree in a Result. Dates are serialized
            // with the date only, and failures are reported in ErrorString instead of being
            // thrown.
            Result<fTreeNode> result = new Result<fTreeNode>();
            try
            {
                result.Data = FetchAppFlowTree(context);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd");
            HttpHelper.ResponseJsonWrite(ret); 
        }

        //树型数据GOD
        public List<fTreeNode> FetchAppFlowTree(HttpContext context)
        {
            // Builds a flat node list in which parent links are expressed through PID. It holds
            // one root node, one node per application resource (RESOURCETYPE 1), and, after each
            // application, the flows whose report uses a table belonging to that application. Type
            // marks the level: 0 for the root, 1 for an application, 2 for a flow.
            List<fTreeNode> ret = new List<fTreeNode>();

            // The synthetic root uses Id -1, which cannot clash with the positive database IDs
            // used by the other nodes.
            fTreeNode node = new fTreeNode();
            node.Id = -1;
            node.BizID = 0;
            node.Type = 0;
            node.Name = "所有应用";
            node.PID = 0;
            node.IsOpen = "true";
            node.ParentType = 0;
            node.Icon = "/images/tree_node_yy.png";
            ret.Add(node);

            // Only resources with RESOURCETYPE 1 are treated as applications.
            List<Org_resource> rs_apps = _Qy_Dbcontext.Org_resource.FetchList(new Org_resource() {
                RESOURCETYPE=1
            });
            // Flow node Ids are shifted by the largest application ID so that they do not collide
            // with application Ids in the same tree. For example, with applications 3 and 7 the
            // value of maxid is 7, so flow 2 gets Id 9 and flow 9 gets Id 16. With no applications
            // maxid is 0 and no flows are added.
            int maxid = rs_apps.Count > 0 ? rs_apps.Max(p => ConvertExt.ToInt(p.ID)) : 0;
            foreach (Org_resource resource in rs_apps)
            {
                fTreeNode node_app = new fTreeNode();
                node_app.Id = ConvertExt.ToInt(resource.ID);
                node_app.BizID = ConvertExt.ToInt(resource.ID);
                node_app.Type = 1;
                node_app.Name = resource.NAME;
                // An application's parent comes from its own PID column, so applications can nest
                // under one another.
                node_app.PID = ConvertExt.ToInt(resource.PID); 
                node_app.ParentType = 0;
                node_app.Icon = "/images/tree_node_yy.png"; 
                node_app.IsOpen = "true";
                ret.Add(node_app);

                // Walks flow to report to table: it selects flows whose REPORTID points to a
                // report whose TABLEID points to a table whose pid is this application's ID.
                string sql = "select * from fw_flow where REPORTID in (select id from rpt_report where TABLEID in (select id from tbl_table where pid = "+resource.ID+"))";
                List<Fw_flow> fws = _Qy_Dbcontext.Fw_flow.FetchList(sql);
                foreach (Fw_flow flow in fws)
                {
                    fTreeNode node_flow = new fTreeNode();
                    node_flow.Id = (maxid + ConvertExt.ToInt(flow.ID));
                    // BizID keeps the real flow ID, because Id holds the shifted value used only
                    // for tree links.
                    node_flow.BizID = ConvertExt.ToInt(flow.ID);
                    node_flow.Type = 2;
                    node_flow.Name = flow.NAME;
                    // Attaching the flow under the application uses the unshifted application ID,
                    // which matches node_app.Id.
                    node_flow.PID = resource.ID; 
                    node_flow.ParentType = 0;
                    node_flow.Icon = "/images/tree_node_green.png"; 
                    node_flow.IsOpen = "true";
                    ret.Add(node_flow);
                }
            }


            

            return ret;
        }

        //添加HND
        public void AddFlowHND(HttpContext context)
        {
            //取决于REQUEST内容 修改参数
            Result<int> result = AddFlow(context);

            //返回JSON结果
            string ret = JsonHelper.SerializeObject(result);
            // The default serializer settings are used here, unlike the list and view handlers,
            // which pass a date format.
            HttpHelper.ResponseJsonWrite(ret);
        }

        //添加GOD
        public Result<int> AddFlow(HttpContext context)
        {
             // Creates a flow when ID is empty, or updates the stored flow when ID is given. If
             // the save succeeds and the flow has a REPORTID, it drops and recreates the record
             // view for the flow. On success Data holds the flow ID; otherwise ErrorString holds
             // the first failure message or the exception text.
             Result<int> result = new Result<int>();
            try
            {
                string id = context.Request["ID"];
                string name = context.Request["NAME"];

                string code = context.Request["CODE"];

                string rptid = context.Request["RPTID"];


                string sort = context.Request["SORT"];
                string note = context.Request["NOTE"];
                

               
                
                // Checks run in order: name present, code present, then code format. The first
                // failure returns at once without touching the database.
                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入流程名称!";
                    return result;
                }

                if (string.IsNullOrEmpty(code))
                {
                    result.Success = false;
                    result.ErrorString = "请输入流程标识!";
                    return result;
                }

                // The pattern requires one or more word characters (letters, digits or underscore)
                // and nothing else. CODE is later placed into SQL as part of the view name v_ plus
                // CODE.
                if (!Regex.IsMatch(code, @"^\w+$"))
                {
                    result.Success = false;
                    result.ErrorString = "流程标识只能包含字母、数字和下划线!";
                    return result;
                }


                Fw_flow dataObj = new Fw_flow();
                // For an edit the stored row is loaded first, so fields the request does not
                // overwrite keep their stored values. For a new flow the fresh object keeps its
                // default ID, which leads to Insert below.
                if (!string.IsNullOrEmpty(id))
                {
                    // A non-numeric ID throws here and is reported by the catch block.
                    dataObj.ID = Convert.ToInt32(id);
                    dataObj = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow()
                    {
                        ID=dataObj.ID
                    });

                    if (dataObj == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }
                // NAME and CODE are replaced on every save. If the code of an existing flow
                // changes, the next view is created under the new name.
                dataObj.NAME=name;
                dataObj.CODE=code;
                
                // REPORTID and SORT change only when the request supplies them, so an edit that
                // omits them keeps the stored values. NOTE, by contrast, is assigned even when the
                // request has no NOTE.
                if (!string.IsNullOrEmpty(rptid))
                {
                    dataObj.REPORTID=Convert.ToInt32(rptid);
                }
                if (!string.IsNullOrEmpty(sort))
                {
                    dataObj.SORT=Convert.ToInt32(sort);
                }
                dataObj.NOTE=note;

               
                // The owner column is set to whoever saves last. DelFlow allows deletion only when
                // this matches the current user.
                dataObj.USERID= ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID); 
                dataObj.EDITTIME= DateTime.Now;

              
                ExecuteResult eResult = new ExecuteResult();
                // A positive ID means an existing row and is updated; otherwise ADDTIME and a new
                // GUID are set and the row is inserted.
                if (dataObj.ID > 0)
                {
                    eResult =_Qy_Dbcontext. Fw_flow.Update(dataObj);
                }
                else
                {
                    dataObj.ADDTIME = DateTime.Now;
                    dataObj.GUID = Guid.NewGuid().ToString();
                    eResult = _Qy_Dbcontext.Fw_flow.Insert(dataObj);
                    // The inserted ID is copied back because the view text below embeds the flow
                    // ID and Data returns it to the caller.
                    dataObj.ID = eResult.ID;
                }


                // The view is rebuilt only after a successful save and only for flows linked to a
                // report; a flow without REPORTID just returns its ID.
                if (eResult.Success)//建视图
                {
                    if (dataObj.REPORTID.HasValue)
                    {
                        string sqlview = "DROP VIEW IF EXISTS #viewname#;";
                        // The view lists every row of the report's table with its workflow state.
                        // Rows with no fw_flowcurrent match get defaults: FLOWNODEID 0, BIZSTATUS
                        // 1, NEXTSN 1, BIZGUID and BIZID from the row itself, and BIZSTATUS_TXT
                        // '未提交'. When a state exists, the text is the node's OK_TEXT if BIZSTATUS
                        // is above 1 and RE_TEXT otherwise. CURRFLOWNODESN exposes the current
                        // node's SN, which the batch Process filter reads.
                        sqlview += @"CREATE VIEW #viewname#
                            as
                            select
                            t.*,
                             #flowid# as FLOWID,
                             IF(o.FLOWNODEID IS NULL, 0, o.FLOWNODEID) as FLOWNODEID,
                             IF(o.FLOWNODEID IS NULL, '', n.ROLEIDS) as ROLEIDS,
                             IF(o.FLOWNODEID IS NULL, '', o.LATESTNODEMSG) as LATESTNODEMSG,
                             IF(o.BIZGUID IS NULL, t.GUID, o.BIZGUID) as BIZGUID,
                             IF(o.BIZID IS NULL, t.ID, o.BIZID) AS BIZID,
                               IF(o.BIZSTATUS IS NULL, 1, o.BIZSTATUS) AS BIZSTATUS,
                                IF(o.NEXTSN IS NULL, 1, o.NEXTSN) AS NEXTSN,
                                 IF(o.BIZSTATUS IS NULL, '未提交', IF(o.BIZSTATUS > 1, n.OK_TEXT, RE_TEXT)) AS BIZSTATUS_TXT,
                                       IF(n.SN IS NULL, 0, n.SN) AS CURRFLOWNODESN
                            from #tablecode# t
                            left
                            join fw_flowcurrent o
                            on t.guid = o.BIZGUID and o.flowid = #flowid#
                            left join fw_flownode n
                            on o.FLOWNODEID = n.ID and n.flowid = #flowid#";

                        // Placeholders are filled in by plain text replacement. For example, CODE
                        // "leave" with ID 12 gives a view named v_leave whose joins are restricted
                        // to flowid 12. The table placeholder is filled later, once the table has
                        // been found.
                        sqlview = sqlview.Replace("#viewname#", "v_" + dataObj.CODE);
                        sqlview = sqlview.Replace("#flowid#",  ConvertExt.ToInt(dataObj.ID).ToString());

                        //报表
                        Rpt_report rpt = _Qy_Dbcontext.Rpt_report.Fetch(ConvertExt.ToInt(dataObj.REPORTID));
                        // Here the flow row has already been saved. A missing report or table only
                        // marks the result as failed and leaves the saved flow in place.
                        if (rpt == null)
                        {
                            eResult.Success = false;
                            eResult.ResultString = "未找到关联的报表！";
                        }
                        else
                        {
                            Tbl_table table = _Qy_Dbcontext.Tbl_table.Fetch(ConvertExt.ToInt(rpt.TABLEID));
                            if (table == null)
                            {
                                eResult.Success = false;
                                eResult.ResultString = "未找到关联的数据表！";
                            }
                            else
                            {
                                //数据表 解析  
                                sqlview = sqlview.Replace("#tablecode#", table.CODE);
                                // The DROP and the CREATE run as one SQL string, and this call's
                                // result replaces the save result as the outcome that is reported.
                                eResult = _Qy_Dbcontext.FetchBaseDbLogic().ExecuteSQLWithResult(sqlview);
                            }
                        }


                    }



                }
                


                // The response reflects the last step that ran: the save itself, or the view
                // creation when that happened.
                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;
                if (eResult.Success)
                {
                    //取决于是否需要 返回数据
                    result.Success = eResult.Success;
                    result.ErrorString = eResult.ResultString;
                    // Data carries a single element, the flow ID, which is new on insert and
                    // unchanged on update.
                    result.Data = new List<int>(); 
                    result.Data.Add(ConvertExt.ToInt(dataObj.ID));  
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();

            }

            return result;
        }

        //查看HND
        public void ViewFlowHND(HttpContext context)
        {
            // Dates in the returned flow are serialized down to the minute.
            Result<Fw_flow> result = FetchFlow(context);

            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(ret);
        }

        //取数据GOD
        public Result<Fw_flow> FetchFlow(HttpContext context)
        {
            // Loads one flow by the required ID parameter. A missing ID and an unknown ID each
            // produce their own error message. When the flow is linked to an existing report, MSG
            // carries that report as "id#name".
            Result<Fw_flow> result = new Result<Fw_flow>();
            try
            {
                string idstring = context.Request["ID"];
                if (string.IsNullOrEmpty(idstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idstring);

                Fw_flow dataObj = _Qy_Dbcontext.Fw_flow.Fetch(id); 
                if (dataObj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
              
                // A REPORTID of null or zero skips the lookup, because a lifted comparison with
                // null is false, so MSG then stays unset.
                if(dataObj.REPORTID>0)
                {
                    Rpt_report rpt=_Qy_Dbcontext.Rpt_report.Fetch(ConvertExt.ToInt(dataObj.REPORTID));
                    if(rpt!=null)
                    {
                        // For example, report 5 named "Leave" gives MSG "5#Leave"; the client can
                        // split on # to get the ID and the name.
                        result.MSG=ConvertExt.ToInt(rpt.ID)+"#"+rpt.NAME;
                    }
                }

                result.Success = true;
                result.Data = new List<Fw_flow>();
                result.Data.Add(dataObj);
                return result;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //删除HND
        public void DelFlowHND(HttpContext context)
        {
            //取决于REQUEST内容 修改参数
            Result result = DelFlow(context);

            //返回JSON结果
            string ret = JsonHelper.SerializeObject(result);
            // The default serializer settings are used, so no date format is passed.
            HttpHelper.ResponseJsonWrite(ret);
        }

        //删除GOD
        public Result DelFlow(HttpContext context)
        {
            // Deletes one flow by ID, but only if the current user is the flow's USERID, which is
            // the user who saved it last. Only the fw_flow row is deleted here; its nodes, state
            // rows, history and view are not touched by this method.
            Result result = new Result();
            try
            {
                string idstring = context.Request["ID"];
                if (string.IsNullOrEmpty(idstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idstring);

                Fw_flow dataObj = _Qy_Dbcontext.Fw_flow.Fetch(id); 
                if (dataObj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

              

                //验证不通过 返回fail
                if (dataObj.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                
                //强行删除
                ExecuteResult eResult = _Qy_Dbcontext.Fw_flow.Delete(id);
                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;
                return result;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }



        
        
        //节点数据GOV
        public void FetchFlowNodeList(HttpContext context)
        {
            // Returns one page of nodes for the flow given in PID. Without PID it writes its own
            // error JSON and returns early, because that return skips the shared write at the end
            // of the method.
            Result<Fw_flownode> result = new Result<Fw_flownode>();
            try
            {
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string pageindex = context.Request["PAGEINDEX"];
                string pid = context.Request["PID"];
                if(string.IsNullOrEmpty(pid))
                {
                     result.Success = false;
                     result.ErrorString = "缺少参数 pid！";
                     HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss"));
                     // Without this return the method would go on to the shared write below and
                     // produce a second response body.
                     return;
                }

                PagedQuery pageQuery = new PagedQuery();
                pageQuery.IdField = "ID";
                // Same paging rule as FetchFlowList: empty means page 1, and non-numeric text
                // throws and is caught.
                pageQuery.PageIndex = string.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);
                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            pageQuery.SortClause = "NAME ";
                            break;
                        case "2":
                            // SN is the step number, so this option sorts by step order.
                            pageQuery.SortClause = "SN ";
                            break;
                       
                    }
                    pageQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    // By default steps are listed in processing order, lowest SN first.
                    pageQuery.SortClause = "SN asc";
                }
                Fw_flownode whereObj = new Fw_flownode();
                // PID selects the parent flow; non-numeric text throws and is reported by the
                // catch block.
                whereObj.FLOWID=Convert.ToInt32(pid);
               
                // The filter object also carries the current user's ID, which AddFlowNode writes
                // as USERID on each save.
                whereObj.USERID= ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);

                pageQuery.PageSize = _PageSize;
                result.Data = _Qy_Dbcontext.Fw_flownode.FetchPageList(whereObj, pageQuery);
                result.Success = true;
                result.Total = _Qy_Dbcontext.Fw_flownode.FetchCount( pageQuery);
                result.PageSize = _PageSize;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(ret);
        }

        //添加GOV
        public void AddFlowNodeHND(HttpContext context)
        {


            //取决于REQUEST内容 修改参数
            Result<int> result = AddFlowNode(context);

            //返回JSON结果
            string ret = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(ret);
        }


        //添加GOD
        public Result<int> AddFlowNode(HttpContext context)
        {

            // Creates a node under the flow given in PID, or updates the node given in ID. NAME
            // and SN are required, and the parent flow must exist. After a successful save the
            // node configuration cache is refreshed and Data returns the node ID.
            Result<int> result = new Result<int>();
            try
            {
                string id = context.Request["ID"];
                string name = context.Request["NAME"];
                string sn = context.Request["SN"];  
                // ROLES is kept as text; FetchFlowNode reads it back as comma-separated role IDs
                // such as "3,5".
                string roleids = context.Request["ROLES"];
  
                string okmsg = context.Request["OKMSG"];

                string remsg = context.Request["REMSG"];
              
                string note = context.Request["NOTE"];
                

                string pid = context.Request["PID"];
                
                // Name is checked before SN, and both checks run before any database access.
                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入节点名称!";
                    return result;
                }

                if (string.IsNullOrEmpty(sn))
                {
                    result.Success = false;
                    result.ErrorString = "请输入节点序列号!";
                    return result;
                }


                Fw_flownode dataObj = new Fw_flownode();
                // An edit keeps the node's stored FLOWID and ignores PID, so a node cannot be
                // moved to another flow through this method. Only a new node needs PID.
                if (!string.IsNullOrEmpty(id))
                {
                    dataObj.ID = Convert.ToInt32(id);
                    dataObj = _Qy_Dbcontext.Fw_flownode.Fetch(new Fw_flownode()
                    {
                        ID=dataObj.ID
                    });

                    if (dataObj == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(pid))
                    {
                        result.Success = false;
                        result.ErrorString = "未选择流程!";
                        return result;
                    }
                    dataObj.FLOWID = Convert.ToInt32(pid);
                    
                }

                // The parent flow must exist for both new and edited nodes; for an edit this
                // checks the stored FLOWID.
                Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(ConvertExt.ToInt(dataObj.FLOWID));
                if (flow == null)
                {
                    result.Success = false;
                    result.ErrorString = "流程不存在!";
                    return result;
                }

                dataObj.NAME=name;
                // SN places the node in the flow: FetchProcessNode looks nodes up by FLOWID and
                // SN, SN 1 is the submit step, and the highest SN is the final approval.
                // Non-numeric input throws and is caught.
                dataObj.SN =Convert.ToInt32(sn);
                // ROLEIDS, OK_TEXT, RE_TEXT and NOTE are replaced even when the request omits
                // them. The view shows OK_TEXT or RE_TEXT as the record's status text.
                dataObj.ROLEIDS=roleids;
             
                dataObj.OK_TEXT=okmsg;
                dataObj.RE_TEXT=remsg;
               
                dataObj.NOTE=note;
               
                dataObj.USERID= ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID); 
                dataObj.EDITTIME=DateTime.Now;

              
                ExecuteResult eResult = new ExecuteResult();
                if (dataObj.ID > 0)
                {
                    eResult =_Qy_Dbcontext. Fw_flownode.Update(dataObj);
                }
                else
                {
                    dataObj.ADDTIME = DateTime.Now;
                    dataObj.GUID = Guid.NewGuid().ToString();
                    eResult = _Qy_Dbcontext.Fw_flownode.Insert(dataObj);
                    // The new ID is copied back only after a successful insert, so a failed insert
                    // returns no Data.
                    if (eResult.Success)
                    {
                        dataObj.ID = eResult.ID;
                    }
                    
                }
                

                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;
                if (eResult.Success)
                {
                    // The cache refresh runs only after a successful save, before the response is
                    // built.
                    ConfigCache.UpdateFlowNodeConfig();
                    //取决于是否需要 返回数据
                    result.Data = new List<int>(); 
                    result.Data.Add(ConvertExt.ToInt(dataObj.ID));  
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();

            }

            return result;
        }

        //查看GOV
        public void ViewFlowNodeHND(HttpContext context)
        {
            // Dates in the returned node are serialized down to the minute.
            Result<Fw_flownode> result = FetchFlowNode(context);

            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(ret);
        }

        //取数据GOD
        public Result<Fw_flownode> FetchFlowNode(HttpContext context)
        {
            // Loads one node by ID and, for display, appends the names of its roles to ROLEIDS.
            // The change is made only on the returned object and is not saved.
            Result<Fw_flownode> result = new Result<Fw_flownode>();
            try
            {
                string idstring = context.Request["ID"];
                if (string.IsNullOrEmpty(idstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idstring);

                Fw_flownode dataObj = _Qy_Dbcontext.Fw_flownode.Fetch(id); 
                if (dataObj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }



                // Each role ID in turn is looked up, and the names of the roles that are found are
                // joined with commas. Unknown IDs are skipped. For example, "3,5" with role 3
                // named A and role 5 named B becomes "3,5#A,B".
                if (!string.IsNullOrEmpty(dataObj.ROLEIDS))
                {
                    string rolenames="";
                    string[] roleids=dataObj.ROLEIDS.Split(',');
                    foreach (string roleid in roleids)
                    {
                        // An empty or non-numeric entry, such as the middle item of "3,,5", makes
                        // Convert.ToInt32 throw, and the whole request fails through the catch
                        // block.
                        Org_role role = _Qy_Dbcontext.Org_role.Fetch(Convert.ToInt32(roleid));
                        if (role != null)
                        {
                            if (!string.IsNullOrEmpty(rolenames))
                            {
                                rolenames += ",";
                            }
                            rolenames += role.NAME;
                        }

                    }

                    // If none of the roles is found, ROLEIDS is returned unchanged, with no #
                    // suffix.
                    if (!string.IsNullOrEmpty(rolenames))
                    {
                        dataObj.ROLEIDS += "#" + rolenames;
                    }

                }

               

                result.Success = true;
                result.Data = new List<Fw_flownode>();
                result.Data.Add(dataObj);
                return result;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //删除GOV
        public void DelFlowNodeHND(HttpContext context)
        {
            //取决于REQUEST内容 修改参数
            Result result = DelFlowNode(context);

            //返回JSON结果
            string ret = JsonHelper.SerializeObject(result); 
            // The default serializer settings are used for the delete result.
            HttpHelper.ResponseJsonWrite(ret);
        }

        //删除GOD
        public Result DelFlowNode(HttpContext context)
        {
            // Deletes one node by ID. Ownership is checked against the parent flow's USERID rather
            // than the node's own USERID, so a node whose flow is missing cannot be deleted here.
            Result result = new Result();
            try
            {
                string idstring = context.Request["ID"];
                if (string.IsNullOrEmpty(idstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idstring);

                Fw_flownode dataObj = _Qy_Dbcontext.Fw_flownode.Fetch(id); 
                if (dataObj == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(ConvertExt.ToInt(dataObj.FLOWID));
                if (flow == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到流程！";
                    return result;
                }




                //验证不通过 返回fail
                if (flow.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                
                //强行删除
                ExecuteResult eResult = _Qy_Dbcontext.Fw_flownode.Delete(id);
                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;
                return result;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

     
       
        //流程图GOD
        public Result<FlowChartDS> FetchFlowChartDS(HttpContext context)
        {
            // Needs RPTID and ID; ID is the business record's ID. It finds the flow linked to the
            // report and returns two lists for the flow chart: every node in step order with this
            // record's latest action at that node, and the record's full action history, newest
            // first.
            Result<FlowChartDS> result = new Result<FlowChartDS>();
            try
            {
                string rptidstring = context.Request["RPTID"];
                if (string.IsNullOrEmpty(rptidstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 rptid！";
                    return result;
                }
                int rptid = ConvertHelper.stringToInt(rptidstring);


                string idstring = context.Request["ID"];
                if (string.IsNullOrEmpty(idstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 id！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idstring);

                // The flow is located by its REPORTID, so the report ID acts as the key that the
                // front end holds.
                Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow() { REPORTID = rptid });
                if (flow == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 flow！";
                    return result;
                }


                result.Data = new List<FlowChartDS>();
                FlowChartDS FlowDs = new FlowChartDS();
                FlowDs.REALDS = FetchRealFlowNodeList(ConvertExt.ToInt(flow.ID), id);
                FlowDs.HISTORYDS = FetchHistoryFlowNodeList(ConvertExt.ToInt(flow.ID), id);
                result.Data.Add(FlowDs);
                result.Success = true;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }
        //流程图HND
        public void FetchFlowChartDSHND(HttpContext context)
        {
            // Dates in the chart data are serialized down to the minute.
            Result<FlowChartDS> result = FetchFlowChartDS(context);

            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(ret);
        }
        
        //编号最大
        public int FetchMaxSN(int flowid)
        {
            // Returns the highest SN among the flow's nodes, or 0 when the flow has none. An empty
            // max comes back as null or a database null whose string is empty, and both are caught
            // by the check below. Process and FetchProcessNode use this value to tell the final
            // step from the others.
            object value = _Qy_Dbcontext.Fw_flownode.FetchDataObject(
                "select max(SN) from Fw_flownode where flowid=" +flowid);
            if (value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                return Convert.ToInt32(value);
            }
            return 0;
        }
        //current信息
        public Fw_flowcurrent FetchFlowCurrent(int flowid, int bizid)
        {

            // Returns the stored state row for a flow and record, or a new unsaved row with status
            // 1 and NEXTSN 1 when none exists. Both branches return an object, and the new row
            // keeps its default ID, so Process inserts it instead of updating.
            Fw_flowcurrent flowcurrent = _Qy_Dbcontext.Fw_flowcurrent.Fetch(
                "select * from Fw_flowcurrent where FLOWID=" + flowid + " and BIZID=" + bizid );
            if (flowcurrent == null)
            {
                flowcurrent = new Fw_flowcurrent();
                flowcurrent.FLOWID = flowid;
                flowcurrent.BIZID = bizid;
                flowcurrent.BIZSTATUS = 1;
                flowcurrent.NEXTSN = 1;
                return flowcurrent;
            }
            else
            {
                // A stored row with a null status is treated as status 1, the not-yet-submitted
                // state.
                if (flowcurrent.BIZSTATUS.HasValue == false)
                    flowcurrent.BIZSTATUS = 1; 
                return flowcurrent;
            }
        }
        //candidate flownode
        public Fw_flownode FetchProcessNode(Fw_flowcurrent fw_flowcurrent)
        {

            // Chooses the node that should act next. A status of 1 or less (not submitted,
            // rejected as 0, or withdrawn by Cancel) or a null status selects SN 1, the submit
            // step. It returns null when the current node cannot be loaded or when no node in the
            // flow has the target SN.
            Fw_flownode fw_flownode_current = new Fw_flownode();
            int target_sn = 1;

            //判断是起点还是中间结点吧
            if (fw_flowcurrent.BIZSTATUS > 1)
            {
                fw_flownode_current = _Qy_Dbcontext.Fw_flownode.Fetch(ConvertExt.ToInt(fw_flowcurrent.FLOWNODEID));
                if (fw_flownode_current == null)
                {
                    return null;
                }

                //是终点就树立最大点
                int maxsn = FetchMaxSN(ConvertExt.ToInt(fw_flowcurrent.FLOWID));
                // A record already at the last step stays there. For example, with steps 1 to 3, a
                // record at SN 3 targets SN 3 again.
                if (maxsn == ConvertExt.ToInt(fw_flownode_current.SN))
                {
                    target_sn = maxsn;
                }
                else
                {
                    // Otherwise the target is the next step, raised to NEXTSN when that is higher.
                    // For example, at SN 2 with NEXTSN 3 the target is 3, and at SN 2 with NEXTSN
                    // 4 it is 4.
                    target_sn = ConvertExt.ToInt(fw_flownode_current.SN) + 1;
                    if (fw_flowcurrent.NEXTSN > target_sn) 
                    {
                        target_sn = ConvertExt.ToInt(fw_flowcurrent.NEXTSN);
                    }
                
                }
            }


            return _Qy_Dbcontext.Fw_flownode.Fetch(new Fw_flownode() { FLOWID = ConvertExt.ToInt(fw_flowcurrent.FLOWID), SN = target_sn } );
        
        }
        //AFFIXGUID
        public string FetchBIZGUID(string flowview, int bizid)
        {
            // Reads the BIZGUID column from the given flow view for one record, giving an empty
            // string when no row matches. The view name is placed directly into the SQL, so
            // callers pass "v_" plus the flow CODE.
            object value = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject(
                 "select BIZGUID from " + flowview +" where BIZID=" + bizid);
            if (value == null) return string.Empty;
            return value.ToString();
        }
        /// <summary>
        /// Builds one chart entry per node of the flow, in SN order, describing what this record's
        /// latest action at that node was. STATUS -1 marks a node the record has not reached or
        /// acted on yet.
        /// </summary>
        public List<FlowNode> FetchRealFlowNodeList(int flowid, int bizid)
        {
            //节点信息 
            List<FlowNode> flownodelist = new List<FlowNode>();
            

            // The nodes are sorted in memory by SN, after the fetch, so the chart follows step
            // order whatever order the rows come back in.
            List<Fw_flownode> nodelist = _Qy_Dbcontext.Fw_flownode.FetchList(new Fw_flownode()
            {
                FLOWID=flowid
            }).OrderBy(p => ConvertExt.ToInt(p.SN)).ToList();
            foreach (Fw_flownode flownode in nodelist)
            {
                FlowNode flowchardata = new FlowNode();
                flowchardata.NODENAME = flownode.NAME;
                // The query orders this record's actions at this node newest first, and the row
                // that Fetch returns supplies the node's actor, status, opinion and time.
                Fw_flowhistory flowhis = _Qy_Dbcontext.Fw_flowhistory.Fetch(
                    "select * from Fw_flowhistory where flowid=" + flowid + " and flownodeid=" + ConvertExt.ToInt(flownode.ID) + " and BIZID=" + bizid + " order by AddTime desc");
                if (flowhis == null)
                {
                    flowchardata.STATUS = -1; 
                    
                }
                else
                {
                    // The actor's display name is filled only when the user still exists;
                    // otherwise ACTORNAME stays unset while the rest of the entry is filled.
                    Org_user orguser = _Qy_Dbcontext.Org_user.Fetch(new Org_user { ID =ConvertExt.ToInt( flowhis.ADDUSERID) });
                    if (orguser != null)
                    {
                        flowchardata.ACTORNAME = orguser.CNNAME;
                    }
                    
                    flowchardata.STATUS = ConvertExt.ToInt(flowhis.BIZSTATUS);
                    flowchardata.OPINION = flowhis.OPINION;
                    flowchardata.ACTTIME = flowhis.ADDTIME;
                }
                flownodelist.Add(flowchardata);
            }

            return flownodelist;
        }
        /// <summary>
        /// Lists every recorded action for this record, newest first, each with its node name,
        /// actor, status, opinion, time and any attachments. Missing nodes or users leave the
        /// matching name unset instead of failing.
        /// </summary>
        public List<FlowNode> FetchHistoryFlowNodeList(int flowid, int bizid)
        {
            //节点信息 
            List<FlowNode> flownodelist = new List<FlowNode>();

            List<Fw_flowhistory> flowhislist = _Qy_Dbcontext.Fw_flowhistory.FetchList(
                "select * from Fw_flowhistory where flowid=" + flowid + " and bizid=" + bizid + " order by AddTime desc");
            foreach (Fw_flowhistory flowhis in flowhislist)
            {
                FlowNode flowchardata = new FlowNode();
                Fw_flownode flownode = _Qy_Dbcontext.Fw_flownode.Fetch(new Fw_flownode {  ID=ConvertExt.ToInt(flowhis.FLOWNODEID)});
                if (flownode != null)
                {
                    flowchardata.NODENAME = flownode.NAME;
                }
                Org_user orguser = _Qy_Dbcontext.Org_user.Fetch(new Org_user { ID = ConvertExt.ToInt(flowhis.ADDUSERID) });
                if (orguser != null)
                {
                    flowchardata.ACTORNAME = orguser.CNNAME;
                }
                flowchardata.STATUS = ConvertExt.ToInt(flowhis.BIZSTATUS);
                flowchardata.OPINION = flowhis.OPINION;
                flowchardata.ACTTIME = flowhis.ADDTIME;
                // KEYS starts as an empty list, so entries without attachments serialize an empty
                // list rather than a null.
                flowchardata.KEYS = new List<Key>();

                // Attachments are linked to the action through the shared AFFIXGUID, so every
                // Ot_Affix row carrying that GUID is listed.
                if(!string.IsNullOrEmpty(flowhis.AFFIXGUID))
                {
                    List<Ot_Affix> affixlist=_Qy_Dbcontext.Ot_Affix.FetchList(new Ot_Affix{AFFIXGUID=flowhis.AFFIXGUID});
                    foreach (Ot_Affix affix in affixlist)
                    {
                        Key key=new Key();
                        // Name joins the stored and original file names with #, Code holds the
                        // attachment ID, and Type is the original name's extension, for example
                        // ".pdf" for "a.pdf", or an empty string when there is none.
                        key.Name=affix.CURNAME+"#"+affix.ORINAME;
                        key.Code=ConvertExt.ToInt(affix.ID).ToString();
                        key.Type=Path.GetExtension(affix.ORINAME);
                        flowchardata.KEYS.Add(key);
                    }
                }


                flownodelist.Add(flowchardata);
            }

            return flownodelist;
        }

        
        //审批GOD
        public ExecuteResult Process(Fw_flowhistory fw_flowhistory_obj)
        {
            // Applies one action to one record. It loads or builds the state row, picks the acting
            // node, sets the new status and NEXTSN, saves the state row, and then inserts the
            // history row. For a three-step flow: submitting gives status 2 with NEXTSN 2; the
            // first approval acts at SN 2 and gives status 3 with NEXTSN 3; the second acts at SN
            // 3, the last step, and gives status 4. A one-step flow reaches status 4 on
            // submission.
            ExecuteResult result = new ExecuteResult();


            //current信息
            Fw_flowcurrent fw_flowcurrent = this.FetchFlowCurrent(ConvertExt.ToInt(fw_flowhistory_obj.FLOWID), ConvertExt.ToInt(fw_flowhistory_obj.BIZID));
            if(fw_flowcurrent==null)
            {
                result.Success = false;
                result.ResultString = "current信息缺失";
                return result;
            }

            //准备candidate flownode
            Fw_flownode fw_flownode = this.FetchProcessNode(fw_flowcurrent);
            if (fw_flownode == null)
            {
                result.Success = false;
                result.ResultString = "flownode信息缺失";
                return result;
            }


            // The state row is moved to the chosen node, so FLOWNODEID records the node that has
            // just acted, and the next call advances from that node.
            fw_flowcurrent.BIZID = fw_flowhistory_obj.BIZID;
            fw_flowcurrent.BIZGUID = fw_flowhistory_obj.BIZGUID;
            fw_flowcurrent.FLOWID = ConvertExt.ToInt(fw_flownode.FLOWID);
            fw_flowcurrent.FLOWNODEID = ConvertExt.ToInt(fw_flownode.ID);

            // A history status of 0 means rejection: the record goes to status 0, and
            // FetchProcessNode then sends its next action back to SN 1.
            if (fw_flowhistory_obj.BIZSTATUS == 0)
            {
                fw_flowcurrent.BIZSTATUS = 0; // 驳回
            }
            else
            {
                //MAX SN
                int MaxSN = this.FetchMaxSN(ConvertExt.ToInt(fw_flownode.FLOWID));
                // Only a node below the highest SN leads to an intermediate status; acting at the
                // last step gives status 4.
                if (fw_flownode.SN < MaxSN)
                {
                    if (fw_flownode.SN == 1)
                    {
                        fw_flowcurrent.BIZSTATUS = 2; //提交
                        // NEXTSN is raised to 2 only from its initial 1, so a higher NEXTSN left
                        // from an earlier round is kept when the record is resubmitted.
                        if (fw_flowcurrent.NEXTSN == 1)
                        {
                            //商量出下一级节点
                            fw_flowcurrent.NEXTSN = 2;
                        }

                    }
                    else
                    {
                        fw_flowcurrent.BIZSTATUS = 3;//审批中

                        //商量出下一级节点
                        fw_flowcurrent.NEXTSN = fw_flowcurrent.NEXTSN + 1;
                    }



                }
                else
                {
                    fw_flowcurrent.BIZSTATUS = 4;//审批通过
                }



                
            }

            // The latest message is the current user's display name followed by a submit text at
            // SN 1 or an approval text at any other step.
            fw_flowcurrent.LATESTNODEMSG = SessionBIZ.FetchCurrUser().CNNAME + (fw_flownode.SN == 1 ? "提交" : "审批");

            // A positive ID means the row came from the database and is updated; a row built by
            // FetchFlowCurrent is inserted with its own GUID and with both the add fields and the
            // edit fields set.
            if (fw_flowcurrent.ID > 0)
            {
                fw_flowcurrent.EDITTIME = DateTime.Now;  
                fw_flowcurrent.EDITUSERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                result = _Qy_Dbcontext.Fw_flowcurrent.Update(fw_flowcurrent);
            }
            else
            {
                fw_flowcurrent.ADDTIME = DateTime.Now;  
                fw_flowcurrent.ADDUSERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                fw_flowcurrent.EDITTIME = DateTime.Now;  
                fw_flowcurrent.EDITUSERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                fw_flowcurrent.GUID = Guid.NewGuid().ToString();
                result = _Qy_Dbcontext.Fw_flowcurrent.Insert(fw_flowcurrent);
            }



            //历史记录纪录
            if (result.Success)
            {
                // The history row is stamped with the node that acted, a new GUID, the current
                // user and the time; the caller's object is changed in place.
                fw_flowhistory_obj.FLOWID = ConvertExt.ToInt(fw_flownode.FLOWID);
                fw_flowhistory_obj.FLOWNODEID = ConvertExt.ToInt( fw_flownode.ID);
                fw_flowhistory_obj.GUID = Guid.NewGuid().ToString();
                fw_flowhistory_obj.ADDUSERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);  
                fw_flowhistory_obj.ADDTIME =DateTime.Now;  

                result = _Qy_Dbcontext.Fw_flowhistory.Insert(fw_flowhistory_obj);
            }


            return result;



        }
        //审批GOD 
        public ExecuteResult Process(Fw_flowhistory fw_flowhistory_obj, string where)
        {

            

            //判断bizid是否为指定的，如果是勇士进入审批 否则定位下满足要求的数据
            ExecuteResult result = new ExecuteResult();
            // Applies the same action to many records. A positive BIZID replaces any given filter
            // with that single record. Otherwise a condition is appended that keeps only rows for
            // which the database function IS_WAIT_FOR_AUDIT returns 1, given the current user's
            // role IDs and each row's flow, current step, NEXTSN and status. Matching rows come
            // from the flow's view and are processed one by one.
            if (fw_flowhistory_obj.BIZID > 0)
            {
                where = " BIZID=" + fw_flowhistory_obj.BIZID ;
            }
            else
            {
                if (!string.IsNullOrEmpty(where))
                {
                    where += " and ";
                }
                where += "IS_WAIT_FOR_AUDIT('" + SessionBIZ.FetchCurrUser().ROLEIDS + "',flowid,currflownodesn,nextsn,bizstatus)=1";
            }
            Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow { ID = ConvertExt.ToInt(fw_flowhistory_obj.FLOWID) });
            if (flow == null)
            {
                result.Success = false;
                result.ResultString = "无 flowid";
                return result;
            }
            // The flow CODE names the view created by AddFlow, so this query depends on that view
            // existing.
            DataTable dataTable = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable("select * from v_" + flow.CODE + " where " + where);
            foreach (DataRow dataRow in dataTable.Rows)
            {
                // Each row gets a new history object because Process writes the node, GUID and
                // user into the object it receives. Sharing one object would carry those values
                // from one row to the next.
                Fw_flowhistory fw_flowhistory = new Fw_flowhistory
                {
                    BIZID = Convert.ToInt32(dataRow["BIZID"]),
                    BIZGUID = dataRow["BIZGUID"] != null ? dataRow["BIZGUID"].ToString() : "",
                    FLOWID = fw_flowhistory_obj.FLOWID,
                    OPINION = fw_flowhistory_obj.OPINION,
                    BIZSTATUS = fw_flowhistory_obj.BIZSTATUS,
                    AFFIXGUID = fw_flowhistory_obj.AFFIXGUID
                };

                result = Process(fw_flowhistory);

                // Processing stops at the first failed record, and records handled before it keep
                // their changes. With no matching rows the method reports success.
                if (!result.Success)
                {
                    return result;
                }
            }


            result.Success = true;
            return result;

        }

        //撤销HND
        public void CancelHND(HttpContext context)
        {
            // Dates in the result are serialized down to the minute.
            Result result = Cancel(context);
            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(ret);
        }
        //撤销 
        public Result Cancel(HttpContext context)
        {
            // Withdraws a submission. It needs RPTID and the record ID, and it works only while
            // the record is at status 2, meaning it has been submitted but no later step has acted
            // yet. The state row is then reset so that the next action starts again at SN 1.
            Result result = new Result();
            try
            {
                
                string rptidstring = context.Request["RPTID"];
                if (string.IsNullOrEmpty(rptidstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 rptid！";
                    return result;
                }
                int rptid = ConvertHelper.stringToInt(rptidstring);


                string idstring = context.Request["ID"];
                if (string.IsNullOrEmpty(idstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 id！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idstring);

                Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow() { REPORTID = rptid });
                if (flow == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 flow！";
                    return result;
                }


                Fw_flowcurrent fw_flowcurrent = FetchFlowCurrent(ConvertExt.ToInt(flow.ID), id);
             

                ExecuteResult eResult;
                

                // A record that was never submitted gets status 1 from FetchFlowCurrent and is
                // refused here as well, so status 2 is reached only by a stored row and the Update
                // below has a real ID.
                if (fw_flowcurrent.BIZSTATUS != 2)
                {
                    result.Success = false;
                    result.ErrorString = "审核中的数据无法回撤！";
                    return result;
                }
                // Int32.MinValue is not null, so FetchFlowCurrent keeps it, and because it is at
                // most 1, FetchProcessNode picks SN 1 for the next submission. NEXTSN is left as
                // it was.
                fw_flowcurrent.BIZSTATUS = Int32.MinValue; //未提交
                fw_flowcurrent.FLOWNODEID = 0;
                fw_flowcurrent.LATESTNODEMSG = "取消提交";
               

                fw_flowcurrent.EDITTIME = DateTime.Now;  
                fw_flowcurrent.EDITUSERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);

                eResult= _Qy_Dbcontext.Fw_flowcurrent.Update(fw_flowcurrent);
                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString; 
               

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }

        //提交HND
        public void SubmitHND(HttpContext context)
        {
            
            // Dates in the result are serialized down to the minute.
            Result result = Submit(context);
            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(ret);
        }
        //提交 
        public Result Submit(HttpContext context)
        {
            // Submits one record into its flow. It needs RPTID and ID, reads the record's GUID
            // from the flow's view, and passes a history entry with status 1 and a fixed submit
            // opinion to Process, which moves the record from SN 1 onward.
            Result result = new Result();
            try
            {
                
                string rptidstring = context.Request["RPTID"];
                if (string.IsNullOrEmpty(rptidstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 rptid！";
                    return result;
                }
                int rptid = ConvertHelper.stringToInt(rptidstring);


                string idstring = context.Request["ID"];
                if (string.IsNullOrEmpty(idstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 id！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idstring);

                Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow() { REPORTID = rptid });
                if (flow == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 flow！";
                    return result;
                }

                Fw_flowhistory fw_flowhistory = new Fw_flowhistory();
                fw_flowhistory.BIZID = id;
                // An ID with no row in the view gives an empty GUID, and the submission still goes
                // ahead with that empty value.
                fw_flowhistory.BIZGUID = FetchBIZGUID("v_" + flow.CODE, id);
                fw_flowhistory.FLOWID = ConvertExt.ToInt(flow.ID);
                // Any status other than 0 lets Process advance the record instead of rejecting it;
                // 1 marks this entry as a submission.
                fw_flowhistory.BIZSTATUS = 1;
                fw_flowhistory.OPINION = "提交";



                ExecuteResult eResult = Process(fw_flowhistory);

                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;

               

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }
         
        //办理
        public void HandleHND(HttpContext context)
        {
            // Dates in the result are serialized down to the minute.
            Result result = Handle(context);
            string ret = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(ret);
        }

        //办理
        public Result Handle(HttpContext context)
        {
            // Records an approval or rejection by the current user. STATUS 0 rejects and any other
            // value approves. OPINION is required and AFFIXGUID optionally links attachments. When
            // ONEKEY_AUDIT is "true" the ID is ignored and every record waiting for this user in
            // the flow's view is handled in one call.
            Result result = new Result();
            try
            {
                string rptidstring = context.Request["RPTID"];
                if (string.IsNullOrEmpty(rptidstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 rptid！";
                    return result;
                }
                int rptid = ConvertHelper.stringToInt(rptidstring);

                string batch = context.Request["ONEKEY_AUDIT"];
                string idstring = context.Request["ID"];

                // In batch mode id stays -1, so the batch Process overload sees a BIZID that is
                // not positive and chooses records by the waiting-for-audit condition instead of
                // by ID.
                int id = -1;
                if (batch != "true")
                {
                    if (string.IsNullOrEmpty(idstring))
                    {
                        result.Success = false;
                        result.ErrorString = "缺少参数 id！";
                        return result;
                    }
                    id = ConvertHelper.stringToInt(idstring);
                }

                string statusstring = context.Request["STATUS"];
                if (string.IsNullOrEmpty(statusstring))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 STATUS！";
                    return result;
                }
                int status = ConvertHelper.stringToInt(statusstring);

                string opinion = context.Request["OPINION"];
                if (string.IsNullOrEmpty(opinion))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数 opinion！";
                    return result;
                }


                string affixguid=context.Request["AFFIXGUID"];


                Fw_flow flow = _Qy_Dbcontext.Fw_flow.Fetch(new Fw_flow() { REPORTID = rptid });
                if (flow == null)
                {
                    result.Success = false;
                    result.ErrorString = "无 flow！";
                    return result;
                }

                Fw_flowhistory fw_flowhistory = new Fw_flowhistory();
                fw_flowhistory.BIZID =id;
                // In batch mode this lookup runs with ID -1, and its value is not used, because
                // the batch overload takes each BIZGUID from its own view row.
                fw_flowhistory.BIZGUID = FetchBIZGUID("v_" + flow.CODE, id);
                fw_flowhistory.FLOWID = ConvertExt.ToInt(flow.ID);
                fw_flowhistory.BIZSTATUS =status;
                fw_flowhistory.OPINION =opinion;
                fw_flowhistory.AFFIXGUID = affixguid;

                ExecuteResult eResult = new ExecuteResult();
                // Any ONEKEY_AUDIT value other than exactly "true", including a missing one,
                // handles the single record given by ID.
                if (batch != "true")
                {
                    eResult = Process(fw_flowhistory);
                }
                else
                {
                    eResult = Process(fw_flowhistory,string.Empty);
                }

                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;



            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }

        
        
       
    }
}

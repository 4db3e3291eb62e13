/*
 * Serves the portal's JSON endpoints: a feed of recently edited records, keyword search across
 * configuration tables and across one application's data tables, and per-application visit and row
 * counts. Handler methods ending in HND read request parameters and call a worker method. They
 * wrap its output in a Result carrying Success and ErrorString, serialize that to JSON and write
 * it to the response. Most queries go through one shared Qy_Dbcontext and are scoped to the user
 * from SessionBIZ.FetchCurrUser, so a session user must exist. Application-scoped methods walk a
 * three-level resource tree: an application, its second-level resources, and their third-level
 * resources, each of which may point at a report and through it at a data table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;

using Model;
using Fdb;

using FEach = Dornelor.EasyHelper;
using Dornelor;


namespace Business
{
    /// <summary>
    /// 门户业务处理逻辑类
    /// </summary>
    public class PortalBIZ
    {
        /// <summary>
        /// Shared by every query in the class. Each PortalBIZ instance creates its own context on
        /// the named connection, so separate instances share no connection state through this
        /// field.
        /// </summary>
        public Qy_Dbcontext _Qy_Dbcontext = new Qy_Dbcontext("fyydbconn");

        /// <summary>
        /// Used only for FetchAllResource. SearchApp and FetchLastestApp load that list once and
        /// then filter it in memory instead of querying each level.
        /// </summary>
        public OrgBIZ _OrgBIZ = new OrgBIZ();

        /// <summary>
        /// Supplies the report field lists that SearchApp and FetchLastestApp use to choose which
        /// columns to select and search.
        /// </summary>
        public ReportBIZ _ReportBIZ = new ReportBIZ();

        /// <summary>
        /// Any exception from FetchLastest, including a missing session user, becomes Success false
        /// with the full exception text in ErrorString. The response is written in either case.
        /// </summary>
        public void FetchLastestHND(HttpContext context)
        {
            Result<TKey> result = new Result<TKey>();

            try
            {
                result.Data = FetchLastest();

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;

                result.ErrorString = ex.ToString();
            }

            // The date format makes each TKey.time serialize as a yyyy-MM-dd HH:mm:ss timestamp
            // rather than the serializer's default date form.
            string jsonstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");

            HttpHelper.ResponseJsonWrite(jsonstr);
        }


        /// <summary>
        /// Merges eleven per-table lists into one recent-edits feed. Each list holds the current
        /// user's rows edited in the last ten days, and every row becomes a TKey whose type is the
        /// edit page for its table. The merged list is re-sorted and cut to 11. For example, 4
        /// departments and 9 users give 13 entries, and after sorting the two oldest are dropped.
        /// Empty lists add nothing, so the result can be empty.
        /// </summary>
        public List<TKey> FetchLastest()
        {
            List<TKey> tkeyList = new List<TKey>();

            // Each of these calls runs its own query and reads the session user again, so one
            // failing query aborts the whole feed.
            List<Org_depart> departList = FetchLastestDepart();

            List<Org_user> userList = FetchLastestUser();

            List<Org_role> roleList = FetchLastestRole();

            List<Org_resource> resourceList = FetchLastestResource();

            List<Tbl_table> tblList = FetchLastestTbl();

            List<Tbl_field> fieldList = FetchLastestField();

            List<Fw_flow> flowList = FetchLastestFlow();

            List<Fw_flownode> flownodeList = FetchLastestFlownode();

            List<Rpt_report> rptList = FetchLastestReport();

            List<Sz_dictype> dictypeList = FetchLastestDictype();

            List<Sz_dic> dicList = FetchLastestDic();

            foreach (Org_depart depart in departList)
            {
                // name is the display text, value is the record ID as text, and type is the page
                // opened for that record. The later loops fill the same four fields from their own
                // tables.
                TKey tkey = new TKey();
                tkey.name = depart.NAME;
                tkey.value = depart.ID.ToString();
                tkey.type = "departadd.html";
                // time carries the row's EDITTIME and is the only sort key for the merged feed.
                tkey.time = depart.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Org_user user in userList)
            {
                TKey tkey = new TKey();
                // Users are labelled by CNNAME rather than NAME, unlike every other table in this
                // feed.
                tkey.name = user.CNNAME;
                tkey.value = user.ID.ToString();
                tkey.type = "useradd.html";
                tkey.time = user.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Org_role role in roleList)
            {
                TKey tkey = new TKey();
                tkey.name = role.NAME;
                tkey.value = role.ID.ToString();
                tkey.type = "roleadd.html";
                tkey.time = role.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Org_resource resource in resourceList)
            {
                TKey tkey = new TKey();
                tkey.name = resource.NAME;
                tkey.value = resource.ID.ToString();
                tkey.type = "privilegeadd.html";
                tkey.time = resource.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Tbl_table tbl in tblList)
            {
                TKey tkey = new TKey();
                tkey.name = tbl.NAME;
                tkey.value = tbl.ID.ToString();
                tkey.type = "tableadd.html";
                tkey.time = tbl.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Tbl_field field in fieldList)
            {
                TKey tkey = new TKey();
                tkey.name = field.NAME;
                tkey.value = field.ID.ToString();
                tkey.type = "fieldadd.html";
                tkey.time = field.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Fw_flow flow in flowList)
            {
                TKey tkey = new TKey();
                tkey.name = flow.NAME;
                tkey.value = flow.ID.ToString();
                tkey.type = "flowadd.html";
                tkey.time = flow.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Fw_flownode flownode in flownodeList)
            {
                TKey tkey = new TKey();
                tkey.name = flownode.NAME;
                tkey.value = flownode.ID.ToString();
                tkey.type = "flownodeadd.html";
                tkey.time = flownode.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Rpt_report rpt in rptList)
            {
                TKey tkey = new TKey();
                tkey.name = rpt.NAME;
                tkey.value = rpt.ID.ToString();
                tkey.type = "reportadd.html";
                tkey.time = rpt.EDITTIME;
                tkeyList.Add(tkey);
            }


            foreach (Sz_dictype dictype in dictypeList)
            {
                TKey tkey = new TKey();
                tkey.name = dictype.NAME;
                tkey.value = dictype.ID.ToString();
                tkey.type = "dictypeadd.html";
                tkey.time = dictype.EDITTIME;
                tkeyList.Add(tkey);
            }

            foreach (Sz_dic dic in dicList)
            {
                TKey tkey = new TKey();
                tkey.name = dic.NAME;
                tkey.value = dic.ID.ToString();
                tkey.type = "dicadd.html";
                tkey.time = dic.EDITTIME;
                tkeyList.Add(tkey);
            }


            // OrderByDescending is a stable sort, so entries with equal times keep the order of
            // the loops above, with departments first and dictionary items last.
            tkeyList = tkeyList.OrderByDescending(p => p.time).ToList();

            // Take(11) alone would give the same result on shorter lists; the check only skips an
            // extra copy.
            if (tkeyList.Count >= 11)
            {
                tkeyList = tkeyList.Take(11).ToList();
            }


            return tkeyList;
        }

       
        /// <summary>
        /// Returns the current user's departments edited within the last ten days, newest first.
        /// The cut-off is DateTime.Now minus 10 days in server local time, formatted as yyyy-MM-dd
        /// HH:mm:ss. Run at 14:30, it keeps rows edited since 14:30 ten days earlier. The user ID
        /// is read from the session on every call.
        /// </summary>
        public List<Org_depart> FetchLastestDepart()
        {
            string sql = "select * from Org_depart where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";
            
            return this._Qy_Dbcontext.Org_depart.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query as FetchLastestDepart, run against Org_user.
        /// </summary>
        public List<Org_user> FetchLastestUser()
        {
            string sql = "select * from Org_user where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Org_user.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Org_role.
        /// </summary>
        public List<Org_role> FetchLastestRole()
        {
            string sql = "select * from Org_role where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Org_role.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Org_resource.
        /// </summary>
        public List<Org_resource> FetchLastestResource()
        {
            string sql = "select * from Org_resource where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Org_resource.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Tbl_table.
        /// </summary>
        public List<Tbl_table> FetchLastestTbl()
        {
            string sql = "select * from Tbl_table where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Tbl_table.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Tbl_field.
        /// </summary>
        public List<Tbl_field> FetchLastestField()
        {
            string sql = "select * from Tbl_field where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Tbl_field.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Fw_flow.
        /// </summary>
        public List<Fw_flow> FetchLastestFlow()
        {
            string sql = "select * from Fw_flow where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Fw_flow.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Fw_flownode.
        /// </summary>
        public List<Fw_flownode> FetchLastestFlownode()
        {
            string sql = "select * from Fw_flownode where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Fw_flownode.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Rpt_report.
        /// </summary>
        public List<Rpt_report> FetchLastestReport()
        {
            string sql = "select * from Rpt_report where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Rpt_report.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Sz_dictype.
        /// </summary>
        public List<Sz_dictype> FetchLastestDictype()
        {
            string sql = "select * from Sz_dictype where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Sz_dictype.FetchList(sql);
        }

        /// <summary>
        /// Same ten-day, current-user query, run against Sz_dic.
        /// </summary>
        public List<Sz_dic> FetchLastestDic()
        {
            string sql = "select * from Sz_dic where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            return this._Qy_Dbcontext.Sz_dic.FetchList(sql);
        }


        /// <summary>
        /// For each application, collects the IDs of its third-level resources (children of its
        /// children) and counts Sz_accesslog rows whose three_navid is in that set. Key.Name holds
        /// the application name and Key.Code the count as text. It runs one query per application
        /// and one per second-level resource, plus one count per application.
        /// </summary>
        public List<Dornelor.Key> FetchVisits(List<Org_resource> app_List)
        {
            List<Dornelor.Key> keyList=new List<Key>();

            foreach (Org_resource app in app_List)
            {
                Key key = new Key();
                key.Name = app.NAME;

                string three_navids=string.Empty;

                // Children are fetched by example with PID set. Here PID equals the application's
                // own ID, whereas SearchApp and FetchLastestApp match second-level resources on
                // the negated application ID.
                List<Org_resource> tworesources = this._Qy_Dbcontext.Org_resource.FetchList(new Org_resource(){ PID=app.ID.ToInt()});

                foreach (Org_resource two_res in tworesources)
                {
                    List<Org_resource> threeresources = this._Qy_Dbcontext.Org_resource.FetchList(new Org_resource() { PID = two_res.ID.ToInt() });

                    foreach (Org_resource three_res in threeresources)
                    {
                        // Builds a comma-separated list such as 12,15,31 with no leading or
                        // trailing comma.
                        if (!string.IsNullOrEmpty(three_navids))
                        {
                            three_navids += ",";
                        }
                        three_navids += three_res.ID.ToInt();
                    }
                }

                // With no third-level resources the list would be "()", which is not a valid IN
                // clause. Using "-1" keeps the SQL well formed as "(-1)".
                if (string.IsNullOrEmpty(three_navids))
                {
                    three_navids = "-1";
                }

                three_navids = "(" + three_navids + ")";

                // Not filtered by user or date, so this counts every logged access to any of the
                // application's third-level resources.
                string sql = "select count(1) from Sz_accesslog where three_navid in " + three_navids ;

                object countobj = this._Qy_Dbcontext.Sz_accesslog.FetchDataObject(sql);
                
                int count = 0 ;

                // A null or empty scalar leaves the count at 0 instead of reaching
                // Convert.ToInt32.
                if (countobj != null && !string.IsNullOrEmpty(countobj.ToString()))
                {
                    count = Convert.ToInt32(countobj);
                }

                key.Code = count.ToString();

                keyList.Add(key);

            }

            return keyList;
        }

        /// <summary>
        /// Gathers the distinct table codes reached from each third-level resource through its
        /// report, runs select count(1) on each table, and stores the sum in Key.Code. For example,
        /// resources whose reports point at tables A, A and B count A once, so 120 rows in A and 30
        /// in B give "150". Unlike SearchApp, reports of every TYPE are included here.
        /// </summary>
        public List<Key> FetchSize(List<Org_resource> app_List)
        {
            List<Dornelor.Key> keyList=new List<Key>();


            foreach (Org_resource app in app_List)
            {
                Key key = new Key();
                key.Name = app.NAME;

                List<string> valueList = new List<string>();

                List<Org_resource> tworesources = this._Qy_Dbcontext.Org_resource.FetchList(new Org_resource() { PID = app.ID.ToInt() });

                foreach (Org_resource two_res in tworesources)
                {
                    List<Org_resource> threeresources = this._Qy_Dbcontext.Org_resource.FetchList(new Org_resource() { PID = two_res.ID.ToInt() });

                    foreach (Org_resource three_res in threeresources)
                    {

                        // Resources without a report, and reports without a table, add nothing to
                        // the list.
                        Rpt_report rpt = this._Qy_Dbcontext.Rpt_report.Fetch(three_res.REPORTID.ToInt());

                        if (rpt != null)
                        {
                            Tbl_table tbl = this._Qy_Dbcontext.Tbl_table.Fetch(rpt.TABLEID.ToInt());

                            if (tbl != null)
                            {
                                // Deduplicates by table code so a table used by several resources
                                // counts once per application. The list is rebuilt for each
                                // application, so one table can count toward several applications.
                                if (valueList.Count(p => p.Equals(tbl.CODE)) == 0)
                                {
                                    valueList.Add(tbl.CODE);
                                }
                            }
                        }
                    }

                   
                }


                int count = 0;
                foreach (string tblname in valueList)
                {
                    // Runs through the base database logic rather than an entity set, because the
                    // table name comes from data at run time.
                    object countobj = this._Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select count(1) from " + tblname);

                    if (countobj != null && !string.IsNullOrEmpty(countobj.ToString()))
                    {
                        int tmp = Convert.ToInt32(countobj);

                        count += tmp;
                    }
                }

                key.Code = count.ToString();

                keyList.Add(key);

            }

            return keyList;
        }

        /// <summary>
        /// A non-numeric PAGEINDEX makes Search throw before its try block, so that exception also
        /// leaves this handler uncaught.
        /// </summary>
        public void SearchHND(HttpContext context)
        {
            string keyword = context.Request["KEYWORD"];

            string pageindex = context.Request["PAGEINDEX"];

            Result<SearchItem> result = Search(keyword, pageindex);
            
            string jsonstr=JsonHelper.SerializeObject(result);

            HttpHelper.ResponseJsonWrite(jsonstr);
        }

        
        /// <summary>
        /// Searches eleven configuration tables for the current user's matching rows and labels
        /// each hit with its module name. It then sorts all hits by edit time and returns one page
        /// of 20. Total is the hit count before paging: 45 hits give Total 45, page 1 returns items
        /// 1–20, and page 3 skips 40 and returns the last 5.
        /// </summary>
        public Result<SearchItem> Search(string keyword, string pageindex)
        {
            // An empty or missing page index means page 1. A page index of 0 or less gives Skip a
            // negative count, which LINQ treats as zero.
            int pindex = string.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);

            int psize = 20;

            Result<SearchItem> result = new Result<SearchItem>();
            // Data starts as an empty list, so the result never carries a null list.
            result.Data = new List<SearchItem>();

            try
            {
                // The keyword is wrapped in % on both sides, and a null keyword gives "%%". How
                // the pattern is matched is left to FetchList. Each query filters on the session
                // user's ID.
                List<Org_depart> departList = this._Qy_Dbcontext.Org_depart.FetchList(new Org_depart() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Org_depart depart in departList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = depart.ID.ToInt();
                    item.Module = "部门";
                    item.Content = depart.NAME;
                    // EditTime is stored as fixed-width yyyy-MM-dd HH:mm:ss text, so the later
                    // string sort follows chronological order.
                    item.EditTime = depart.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }


                // Users match on CNNAME; every other table matches on NAME.
                List<Org_user> userList = this._Qy_Dbcontext.Org_user.FetchList(new Org_user() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), CNNAME = "%" + keyword + "%" });

                foreach (Org_user user in userList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = user.ID.ToInt();
                    item.Module = "用户";
                    item.Content = user.CNNAME;
                    item.EditTime = user.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }


                List<Org_role> roleList = this._Qy_Dbcontext.Org_role.FetchList(new Org_role() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Org_role role in roleList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = role.ID.ToInt();
                    item.Module = "角色";
                    item.Content = role.NAME;
                    item.EditTime = role.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }


                List<Org_resource> resourceList = this._Qy_Dbcontext.Org_resource.FetchList(new Org_resource() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Org_resource resource in resourceList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = resource.ID.ToInt();
                    item.Module = "资源";
                    item.Content = resource.NAME;
                    item.EditTime = resource.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }


                List<Tbl_table> tblList = this._Qy_Dbcontext.Tbl_table.FetchList(new Tbl_table() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Tbl_table tbl in tblList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = tbl.ID.ToInt();
                    item.Module = "表格";
                    item.Content = tbl.NAME;
                    item.EditTime = tbl.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }

                List<Tbl_field> fieldList = this._Qy_Dbcontext.Tbl_field.FetchList(new Tbl_field() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Tbl_field field in fieldList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = field.ID.ToInt();
                    item.Module = "字段";
                    item.Content = field.NAME;
                    item.EditTime = field.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }


                List<Fw_flow> flowList = this._Qy_Dbcontext.Fw_flow.FetchList(new Fw_flow() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Fw_flow flow in flowList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = flow.ID.ToInt();
                    item.Module = "流程";
                    item.Content = flow.NAME;
                    item.EditTime = flow.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }


                List<Fw_flownode> flownodeList = this._Qy_Dbcontext.Fw_flownode.FetchList(new Fw_flownode() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Fw_flownode flownode in flownodeList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = flownode.ID.ToInt();
                    item.Module = "流程节点";
                    item.Content = flownode.NAME;
                    item.EditTime = flownode.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }

                List<Rpt_report> rptList = this._Qy_Dbcontext.Rpt_report.FetchList(new Rpt_report() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Rpt_report rpt in rptList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = rpt.ID.ToInt();
                    item.Module = "报表";
                    item.Content = rpt.NAME;
                    item.EditTime = rpt.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }

                List<Sz_dictype> dictypeList = this._Qy_Dbcontext.Sz_dictype.FetchList(new Sz_dictype() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Sz_dictype dictype in dictypeList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = dictype.ID.ToInt();
                    item.Module = "字典分类";
                    item.Content = dictype.NAME;
                    item.EditTime = dictype.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }

                List<Sz_dic> dicList = this._Qy_Dbcontext.Sz_dic.FetchList(new Sz_dic() { USERID = SessionBIZ.FetchCurrUser().ID.ToInt(), NAME = "%" + keyword + "%" });

                foreach (Sz_dic dic in dicList)
                {
                    SearchItem item = new SearchItem();
                    item.ID = dic.ID.ToInt();
                    item.Module = "字典项";
                    item.Content = dic.NAME;
                    item.EditTime = dic.EDITTIME.ToDateString("yyyy-MM-dd HH:mm:ss");

                    result.Data.Add(item);
                }

                // Sorting comes before paging, so each page is a slice of the newest-first list
                // across all tables, not of one table.
                result.Data = result.Data.OrderByDescending(p => p.EditTime).ToList();

                result.Success = true;
                result.PageSize = psize;
                // Captured before Skip and Take so it reports all hits rather than the page
                // length.
                result.Total = result.Data.Count;
                // Page n starts at item (n-1)*20. A page past the end gives an empty Data list
                // with Success still true.
                result.Data = result.Data.Skip((pindex - 1) * psize).ToList();
                result.Data = result.Data.Take(psize).ToList();
            }
            catch (Exception ex)
            {
                // On failure, Data keeps whatever items were added before the exception, unsorted
                // and unpaged.
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }
        
        
        /// <summary>
        /// SearchApp reads its own parameters from the request and returns errors in the Result
        /// instead of throwing, so this handler only serializes and writes.
        /// </summary>
        public void SearchAppHND(HttpContext context)
        {
            Result<SearchItem> result = SearchApp(context);

            string jsonstr = JsonHelper.SerializeObject(result);

            HttpHelper.ResponseJsonWrite(jsonstr);
        }

        /// <summary>
        /// Searches the data tables of one application. From the full resource list it takes
        /// second-level resources whose PID equals the negated APPID, then their children. Each
        /// child whose report has TYPE 2 and a table contributes that table once. Selected columns
        /// are the TYPE 3 fields that FetchFieldListByRPTID returns for the report with argument
        /// KBDZD, matched with LIKE against %keyword% and limited to rows the current user added.
        /// </summary>
        public Result<SearchItem> SearchApp(HttpContext context)
        {
            Result<SearchItem> result = new Result<SearchItem>();
            result.Data = new List<SearchItem>();

           
            string appid = context.Request["APPID"];

            string keyword = context.Request["KEYWORD"];

            string pageindex = context.Request["PAGEINDEX"];

            int psize = 20;

            int intappid = -1;

            int pindex = 1;

            // A missing APPID returns Success false with an empty Data list, and nothing is
            // queried.
            if (string.IsNullOrEmpty(appid))
            {
                result.Success = false;
                result.ErrorString = "appid为空";
            }
            else
            {
                try
                {
                    // Parsing sits inside the try, so a non-numeric PAGEINDEX or APPID yields an
                    // error result rather than an exception, unlike Search.
                    if (!string.IsNullOrEmpty(pageindex))
                    {
                        pindex = Convert.ToInt32(pageindex);
                    }

                    intappid = Convert.ToInt32(appid);

                    List<string> valueList = new List<string>();

                    // Loaded once; both tree levels below are then filtered in memory.
                    List<Org_resource> resList = this._OrgBIZ.FetchAllResource();

                    // Second-level resources are matched on the negated application ID, so for
                    // APPID 7 only resources with PID -7 qualify.
                    List<Org_resource> tworesources = resList.Where(p => p.PID.ToInt() == -intappid).ToList();

                    foreach (Org_resource two_res in tworesources)
                    {
                        // PID is compared with ID directly here, whereas the level above converts
                        // both sides with ToInt.
                        List<Org_resource> threeresources = resList.Where(p => p.PID == two_res.ID).ToList();

                        foreach (Org_resource three_res in threeresources)
                        {
                            Rpt_report rpt = this._Qy_Dbcontext.Rpt_report.Fetch(three_res.REPORTID.ToInt());

                            if (rpt != null)
                            {
                                if (rpt.TYPE == 2)
                                {
                                   
                                    Tbl_table tbl= this._Qy_Dbcontext.Tbl_table.Fetch(rpt.TABLEID.ToInt());

                                    if (tbl != null)
                                    {

                                        // valueList holds table codes already searched, so a table
                                        // reached through several resources is queried once. Only
                                        // the first resource that reaches it supplies RPTID and
                                        // THREE_NAVID.
                                        if (valueList.Count(p => p.Equals(tbl.CODE)) == 0)
                                        {
                                            // The code is recorded before the checks below. If
                                            // this resource is skipped by a continue, later
                                            // resources pointing at the same table are not tried
                                            // either.
                                            valueList.Add(tbl.CODE);

                                            string listfields = string.Empty;

                                            string tmpwhere = string.Empty;

                                            NHashtable hashtable = new NHashtable();

                                            List<Tbl_field> qhfields = this._ReportBIZ.FetchFieldListByRPTID(rpt.ID.ToInt(), "KBDZD");

                                            if (qhfields.Count == 0)
                                            {
                                                // This continue moves on to the next third-level
                                                // resource.
                                                continue;
                                            }

                                            foreach (Tbl_field field in qhfields )
                                            {
                                                if (field.TYPE == 3)
                                                {
                                                    if (!string.IsNullOrEmpty(tmpwhere))
                                                    {
                                                        tmpwhere += " or ";
                                                    }

                                                    if (!string.IsNullOrEmpty(listfields))
                                                    {
                                                        listfields += ",";
                                                    }

                                                    // listfields and tmpwhere grow together, so one is
                                                    // empty exactly when the other is.
                                                    listfields += field.CODE;

                                                    // Each field gets its own named parameter. With
                                                    // fields A and B the condition reads "A like @A or B
                                                    // like @B", and the hashtable holds "%keyword%"
                                                    // under both names.
                                                    tmpwhere += field.CODE + " like @" + field.CODE;

                                                    hashtable.Add(field.CODE, "%"+keyword+"%");
                                                }
                                            }

                                            // With no TYPE 3 field there is nothing to search, so
                                            // this table yields no items.
                                            if (!string.IsNullOrEmpty(listfields))
                                            {
                                                // The first child of the third-level resource with
                                                // ACTIONTYPE 1 to 4 supplies the report used to open
                                                // a hit. Without one, or without its report, the
                                                // table is skipped.
                                                Org_resource submodule = resList.FirstOrDefault(p => p.PID.ToInt() == three_res.ID.ToInt() && p.ACTIONTYPE >= 1 && p.ACTIONTYPE <= 4);

                                                if (submodule == null)
                                                {
                                                    continue;
                                                }

                                                Rpt_report qkbreport = this._Qy_Dbcontext.Rpt_report.Fetch(submodule.REPORTID.ToInt());

                                                if (qkbreport == null)
                                                {
                                                    continue;
                                                }

                                                if (!string.IsNullOrEmpty(tmpwhere))
                                                {
                                                    // The parentheses keep the OR group from binding to
                                                    // the user filter, giving "(A like @A or B like @B)
                                                    // and adduserid=5".
                                                    tmpwhere = "(" + tmpwhere + ")";

                                                    tmpwhere += " and ";

                                                }

                                                //模糊查询时，按名称查，且只查询当前用户
                                                listfields = "ID,EDITTIME,"+ listfields;

                                            
                                                // Always appended, so every table only returns rows
                                                // whose adduserid is the session user's ID.
                                                tmpwhere += "adduserid=" + SessionBIZ.FetchCurrUser().ID.ToString();

                                                // The table name comes from tbl.CODE and goes into
                                                // the SQL text, while the keyword travels only as
                                                // parameters.
                                                string sql = "select " + listfields + " from " + tbl.CODE + " where " + tmpwhere;

                                                DataTable resultTable = this._Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable(sql, hashtable);

                                                foreach (DataRow row in resultTable.Rows)
                                                {
                                                    SearchItem item = new SearchItem();
                                                    // ID and EDITTIME are always selected, so they can
                                                    // be read by name. If ID converts to an empty
                                                    // string, Convert.ToInt32 throws and the whole
                                                    // search becomes an error result.
                                                    item.ID =Convert.ToInt32(row["ID"].ToString());
                                                    item.RPTID = qkbreport.ID.ToInt();
                                                    item.THREE_NAVID = three_res.ID.ToInt();
                                                    item.Module = tbl.NAME;


                                                    // Content becomes the first selected column, in
                                                    // SELECT order, whose text contains the keyword.
                                                    // IndexOf is case-sensitive, so if the database's
                                                    // LIKE ignores case, a matched row may leave Content
                                                    // null. An empty keyword matches the first column.
                                                    foreach (DataColumn column in resultTable.Columns)
                                                    {
                                                        if (column.ColumnName == "ID" || column.ColumnName=="EDITTIME")
                                                        {
                                                            continue;
                                                        }

                                                        object value = row[column.ColumnName];

                                                        if (value != null)
                                                        {

                                                            //如果匹配字段，那么首个匹配的字段则为结果字段
                                                            if (value.ToString().IndexOf(keyword) > -1)
                                                            {
                                                                item.Content = value.ToString();
                                                                break;
                                                            }

                                                        }
                                                    }


                                                    // The EDITTIME text is parsed back to a DateTime and
                                                    // reformatted, so every item sorts on the same
                                                    // yyyy-MM-dd HH:mm:ss string.
                                                    item.EditTime = Convert.ToDateTime(row["EDITTIME"].ToString()).ToDateString("yyyy-MM-dd HH:mm:ss");

                                                    result.Data.Add(item);
                                                }
                                            }



                                        }
                                    }
                                   
                                }
                            }
                        }


                        
                    }

                    // Sorting and paging match Search: Total counts all hits, and page n returns
                    // items (n-1)*20+1 through n*20.
                    result.Data = result.Data.OrderByDescending(p => p.EditTime).ToList();

                    result.Success = true;
                    result.PageSize = psize;
                    result.Total = result.Data.Count;
                    result.Data = result.Data.Skip((pindex - 1) * psize).ToList();
                    result.Data = result.Data.Take(psize).ToList();
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.ErrorString = ex.ToString();
                }
               
            }

            return result;
        }

        /// <summary>
        /// A missing or non-numeric APPID, and any failure inside FetchLastestApp, all become
        /// Success false with the exception text. The response is written either way.
        /// </summary>
        public void FetchLastestAppHND(HttpContext context)
        {
            Result<TKey> result = new Result<TKey>();

            try
            {
                string appid = context.Request["APPID"];

                int intappid = -1;

                if (string.IsNullOrEmpty(appid))
                {
                    throw new Exception("appid为空");
                }
                else
                {
                    intappid = Convert.ToInt32(appid);
                }

                result.Data = FetchLastestApp(intappid);

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;

                result.ErrorString = ex.ToString();
            }

            string jsonstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");

            HttpHelper.ResponseJsonWrite(jsonstr);
        }

        /// <summary>
        /// Lists the current user's records edited in the last ten days across one application's
        /// data tables, newest first, at most 11. It walks the same tree as SearchApp but labels
        /// each record only by the first field returned for the report. Each record opens through a
        /// sub-resource whose ACTIONTYPE is exactly 4, and the link is stored in TKey.type.
        /// </summary>
        public List<TKey> FetchLastestApp(int appid)
        {
            List<TKey> tkeyList = new List<TKey>();

            List<string> valueList = new List<string>();

            List<Org_resource> resList = this._OrgBIZ.FetchAllResource();

            List<Org_resource> tworesources = resList.Where(p => p.PID.ToInt() == -appid).ToList();


            foreach (Org_resource two_res in tworesources)
            {
                List<Org_resource> threeresources = resList.Where(p => p.PID == two_res.ID).ToList();

                foreach (Org_resource three_res in threeresources)
                {
                    Rpt_report rpt = this._Qy_Dbcontext.Rpt_report.Fetch(three_res.REPORTID.ToInt());

                    if (rpt != null)
                    {
                        if (rpt.TYPE == 2)
                        {

                            Tbl_table tbl = this._Qy_Dbcontext.Tbl_table.Fetch(rpt.TABLEID.ToInt());

                            if (tbl != null)
                            {
                                if (valueList.Count(p => p.Equals(tbl.CODE)) == 0)
                                {
                                    // As in SearchApp, the code is marked as seen before the
                                    // checks that may skip it.
                                    valueList.Add(tbl.CODE);

                                    string listfields = string.Empty;

                                    string tmpwhere = string.Empty;


                                    List<Tbl_field> qhfields = this._ReportBIZ.FetchFieldListByRPTID(rpt.ID.ToInt(), "KBDZD");

                                    if (qhfields.Count == 0)
                                    {
                                        continue;
                                    }

                                    // Only the first field of the list is used, both as the
                                    // selected column and as the label.
                                    Tbl_field qhfield = qhfields[0];

                                    listfields = qhfield.CODE;


                                    // Only a sub-resource with ACTIONTYPE 4 qualifies here, unlike
                                    // SearchApp, which accepts 1 to 4.
                                    Org_resource submodule = resList.FirstOrDefault(p => p.PID.ToInt() == three_res.ID.ToInt() && p.ACTIONTYPE == 4);

                                    if (submodule == null)
                                    {
                                        continue;
                                    }

                                    Rpt_report qkbreport = this._Qy_Dbcontext.Rpt_report.Fetch(submodule.REPORTID.ToInt());

                                    if (qkbreport == null)
                                    {
                                        continue;
                                    }


                                    //最近10天
                                    listfields = "ID,EDITTIME," + listfields;


                                    // Uses the same ten-day local cut-off as FetchLastestDepart,
                                    // but filters on the adduserid column.
                                    tmpwhere += "edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and adduserid=" + SessionBIZ.FetchCurrUser().ID.ToString();

                                    string sql = "select " + listfields + " from " + tbl.CODE + " where " + tmpwhere + " order by edittime desc";

                                    // The query has no @ placeholders, so no parameter table is
                                    // passed.
                                    DataTable resultTable = this._Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable(sql);

                                    foreach (DataRow row in resultTable.Rows)
                                    {
                                        TKey item = new TKey();
                                        // A database null in the label column becomes an empty
                                        // name, because DBNull converts to an empty string.
                                        item.name = row[qhfield.CODE].ToString();
                                        item.value = row["ID"].ToString();
                                        // The link carries the opening report, the record ID and
                                        // the third-level resource ID, for example
                                        // /viewforapp.html?rptid=9&id=42&three_navid=17.
                                        item.type = "/viewforapp.html?rptid=" + qkbreport.ID.ToInt() + "&id=" + item.value + "&three_navid=" + three_res.ID.ToInt();
                                        item.time = Convert.ToDateTime(row["EDITTIME"].ToString());

                                        tkeyList.Add(item);
                                    }



                                }
                            }

                        }
                    }
                }



            }

            // Each table's rows arrive newest first only within that table, so the merged list is
            // sorted again before the cut to 11.
            tkeyList = tkeyList.OrderByDescending(p => p.time).ToList();

            if (tkeyList.Count >= 11)
            {
                tkeyList = tkeyList.Take(11).ToList();
            }

            return tkeyList;
        }
    }

}

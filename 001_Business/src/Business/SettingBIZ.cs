/*
 * Serves settings screens over HTTP: dictionary types and items, the current user's profile and
 * password, sync-party records, and access-log browsing. The request-facing methods read form or
 * query values from the HttpContext request, call the _Qy_Dbcontext data context, pack the outcome
 * into a Result object and write it as JSON through HttpHelper.ResponseJsonWrite. Several
 * operations are split into an ...HND method that only serializes and a worker that returns the
 * Result, so the worker can be called without writing a response. Ownership checks compare a
 * record's USERID with SessionBIZ.FetchCurrUser().ID, and the instance field _PageSize is shared
 * by the paged list methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using Fdb;

using IPlugin;

using System.Configuration;
using System.Configuration.Provider;


using Dornelor;
using Model;
using System.Web.Security;
using System.Web;
using System.Data.SqlClient;
namespace Business
{
    /// <summary>
    /// 设置
    /// </summary>
    public class SettingBIZ
    {
        /// <summary>
        /// Data context opened with the named connection string. One is created per SettingBIZ
        /// instance, and every method below reads and writes through it.
        /// </summary>
        public Qy_Dbcontext _Qy_Dbcontext = new Qy_Dbcontext("fyydbconn");


        /// <summary>
        /// Page size for the paged list methods. FetchDictypeList and FetchDicList assign 5 to this
        /// field itself when SHOWINBOX is "true", so later calls on the same instance keep 5
        /// instead of 20.
        /// </summary>
        public int _PageSize = 20;

        /// <summary>
        /// Fixed integer returned as-is; unlike DeployMode and WINVER it is not read from
        /// configuration.
        /// </summary>
        public static int Ver
        {
            get { return 2025748; }
        }

        /// <summary>
        /// 部署模式
        /// </summary>
        public static string DeployMode
        {
            get
            {
                try
                {
                    // The AppSettings indexer gives null, not an exception, when the key is
                    // absent, so a missing deploymode yields null; the "local" fallback applies
                    // only when reading configuration throws.
                    return ConfigurationManager.AppSettings["deploymode"];
                }
                catch
                {
                    return "local";
                }
            }
        }

        /// <summary>
        /// 版本号
        /// </summary>
        public static string WINVER
        {
            get
            {
                try
                {
                    // Same pattern as DeployMode: null for a missing winver key, and an empty
                    // string only if reading configuration throws.
                    return ConfigurationManager.AppSettings["winver"];
                }
                catch
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// 取得字典类列表
        /// </summary>
        /// <param name="context"></param>
        public void FetchDictypeList(HttpContext context)
        {
            // Writes one page of the current user's dictionary types as JSON, driven by ORDERBY,
            // ORDERTYPE, PAGEINDEX, SHOWINBOX and KEYWORD. Every failure, including unparsable
            // numbers, is caught and reported through Success=false and ErrorString.
            Result<Sz_dictype> result = new Result<Sz_dictype>();
            try
            {
                //排序字段 1 按名称 2 按编码
                string orderby = context.Request["ORDERBY"];
                //排序方式 0 降序 其他 升序
                string ordertype = context.Request["ORDERTYPE"];
                string pageIndex = context.Request["PAGEINDEX"];

                PagedQuery PagedQuery = new PagedQuery();
                PagedQuery.IdField = "ID";

                // A missing PAGEINDEX means page 1; a non-numeric one makes Convert.ToInt32 throw,
                // which ends in the catch below.
                PagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);

                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            PagedQuery.SortClause = "NAME ";
                            break;
                        case "2":
                            PagedQuery.SortClause = "CODE ";
                            break;
                    }

                    // The direction word is appended to the column chosen above: ORDERBY=2 with
                    // ORDERTYPE=0 gives "CODE desc", and any ORDERTYPE other than "0", including
                    // none, gives ascending.
                    PagedQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    // Without ORDERBY the highest IDs come first.
                    PagedQuery.SortClause = "ID desc";
                }

                Sz_dictype queryModel = new Sz_dictype();
                // Restricts the list to types whose USERID is the signed-in user's ID.
                queryModel.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                string inbox = context.Request["SHOWINBOX"];
                string keyword = context.Request["KEYWORD"];
                // Inbox view shows 5 rows; this writes the shared field, so the smaller size
                // persists on this instance.
                _PageSize = inbox == "true" ? 5 : _PageSize;


                if (!string.IsNullOrEmpty(keyword))
                {
                    // The keyword is wrapped in % wildcards on both NAME and CODE; with no keyword
                    // both properties stay unset.
                    queryModel.NAME = "%" + keyword + "%";
                    queryModel.CODE = "%" + keyword + "%";
                }

                PagedQuery.PageSize = _PageSize;
                // queryModel carries the filters (USERID and the keyword patterns) and PagedQuery
                // carries paging and ordering; both go to FetchPageList.
                result.Data = _Qy_Dbcontext.Sz_dictype.FetchPageList(queryModel, PagedQuery);
                result.Success = true;
                // Total is counted from PagedQuery alone; queryModel is not passed to FetchCount.
                result.Total = _Qy_Dbcontext.Sz_dictype.FetchCount(PagedQuery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            // The JSON is written after the try/catch, so a response is sent for success and
            // failure alike.
            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 取得字典项列表 - 树结构使用
        /// </summary>
        /// <param name="context"></param>
        public void FetchDicList(HttpContext context)
        {
            // Writes one page of dictionary items for the dictionary type linked to a table field:
            // FIELDID leads to a Tbl_field row, its DICTYPEID to an Sz_dictype row, and that
            // type's ID filters Sz_dic.
            Result<Sz_dic> result = new Result<Sz_dic>();
            try
            {
                string fieldid = context.Request["FIELDID"];
                if (string.IsNullOrEmpty(fieldid))
                {
                    // Returning here skips the JSON write that follows the try block, so a request
                    // without FIELDID gets no body at all; the same holds for the returns below.
                    return;
                }

                //排序字段 1 按名称 2 按编码
                string orderby = context.Request["ORDERBY"];
                //排序方式 0 降序 其他 升序
                string ordertype = context.Request["ORDERTYPE"];
                string pageIndex = context.Request["PAGEINDEX"];

                PagedQuery PagedQuery = new PagedQuery();
                PagedQuery.IdField = "ID";

                PagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);

                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            PagedQuery.SortClause = "NAME ";
                            break;
                        case "2":
                            PagedQuery.SortClause = "CODE ";
                            break;
                    }

                    PagedQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    // Default order is the items' own sort value, then their code.
                    PagedQuery.SortClause = "sort asc,code asc";
                }

                Tbl_field thefield = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(fieldid));
                // A missing field, or a field with no DICTYPEID, has no item list to show, so
                // nothing is written.
                if (thefield == null || !thefield.DICTYPEID.HasValue)
                {
                    return;
                }

                // The referenced type must still exist; a DICTYPEID with no matching row also ends
                // with no response body.
                Sz_dictype dictype = _Qy_Dbcontext.Sz_dictype.Fetch(ConvertExt.ToInt(thefield.DICTYPEID));
                if (dictype == null)
                {
                    return;
                }

                string inbox = context.Request["SHOWINBOX"];
                string keyword = context.Request["KEYWORD"];
                _PageSize = inbox == "true" ? 5 : _PageSize;

                Sz_dic queryModel = new Sz_dic();
                // Filters by the resolved type's ID only; no USERID filter is set on this query
                // model, unlike FetchDictypeList.
                queryModel.TYPEID = ConvertExt.ToInt(dictype.ID);

                if (!string.IsNullOrEmpty(keyword))
                {
                    queryModel.NAME = "%" + keyword + "%";
                    queryModel.CODE = "%" + keyword + "%";
                }

                PagedQuery.PageSize = _PageSize;
                result.Data = _Qy_Dbcontext.Sz_dic.FetchPageList(queryModel, PagedQuery);
                // Reserve is set to "list" only in this method among the list writers.
                result.Reserve = "list";
                result.Success = true;
                result.Total = _Qy_Dbcontext.Sz_dic.FetchCount(PagedQuery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 取得字典树
        /// </summary>
        /// <param name="context"></param>
        public void FetchDicTreeList(HttpContext context)
        {
            // Builds a flat node list for a tree: one root, one node per dictionary type of the
            // current user, and one per item of those types, each naming its parent through PID.
            // Type marks the level (-1 root, 0 type, 1 top-level item, 2 child item), while BizID
            // keeps the database ID.
            Result<fTreeNode> result = new Result<fTreeNode>();
            try
            {
                result.Data = new List<fTreeNode>();
                //树的根结点 - 字典
                fTreeNode basenode = new fTreeNode();
                // The root uses Id -1 so type nodes can point to it with PID -1 without clashing
                // with database IDs.
                basenode.Id = -1;
                basenode.BizID = 0;
                basenode.Type = -1;
                basenode.Name = "字典";
                basenode.PID = 0;
                basenode.ParentType = -1;
                basenode.Icon = "/images/tree_node.png";
                result.Data.Add(basenode);

                Sz_dictype queryModel = new Sz_dictype();
                queryModel.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);

                // Only the signed-in user's types are loaded; items are limited to these types
                // below.
                List<Sz_dictype> typelist = _Qy_Dbcontext.Sz_dictype.FetchList(queryModel);
                foreach (Sz_dictype dictype in typelist)
                {
                    basenode = new fTreeNode();
                    basenode.IsOpen = "true";
                    basenode.Id = dictype.ID;
                    basenode.BizID = dictype.ID;
                    basenode.Type = 0;
                    basenode.Name = dictype.NAME;
                    basenode.PID = -1;
                    basenode.ParentType = 0;
                    basenode.Icon = "/images/tree_node.png";
                    result.Data.Add(basenode);
                }

                // maxD is the largest type ID, or 0 when the user has no types. Item node IDs are
                // shifted by it so that, as long as item IDs are positive, they land above every
                // type node ID in the shared Id space.
                int maxD = typelist.Count > 0 ? typelist.Max(p => ConvertExt.ToInt(p.ID)) : 0;
                // Loads every item and filters in memory to those whose TYPEID belongs to one of
                // the user's types.
                List<Sz_dic> diclist = _Qy_Dbcontext.Sz_dic.FetchList().Where(p => typelist.Any(t => t.ID == p.TYPEID)).ToList();
                foreach (Sz_dic dic in diclist)
                {
                    basenode = new fTreeNode();
                    basenode.IsOpen = "true";
                    //这样就有一个单独的空间了，crazy
                    basenode.Id = maxD + dic.ID;
                    basenode.BizID = dic.ID;
                    basenode.Type = 1;
                    basenode.Name = dic.NAME + "[" + dic.CODE + "]";

                    // Child items point at their parent item's shifted ID: with maxD 7, an item
                    // whose PID is 3 gets PID 10, the node built for item 3.
                    if (dic.PID > 0)
                    {
                        basenode.Type = 2;
                        basenode.PID = maxD + ConvertExt.ToInt(dic.PID);
                    }
                    else
                    {
                        basenode.Type = 1;
                        // Top-level items hang under their type node, whose Id is the unshifted
                        // type ID.
                        basenode.PID = ConvertExt.ToInt(dic.TYPEID);
                    }
                    basenode.Icon = "/images/tree_node.png";
                    result.Data.Add(basenode);
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            // Dates use a date-only format here, unlike the other list writers.
            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd");
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 添加字典类处理
        /// </summary>
        /// <param name="context"></param>
        public void AddDictypeHND(HttpContext context)
        {
            // Thin wrapper: AddDictype does the work, and this method only serializes and writes
            // the result.
            Result<int> result = AddDictype(context);

            string s = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 添加字典类
        /// </summary>
        /// <param name="context"></param>
        public Result<int> AddDictype(HttpContext context)
        {
            // Inserts a dictionary type, or updates one when ID is given. NAME is required, and
            // CODE, SORT and NOTE are optional. On success Data holds the record's ID.
            Result<int> result = new Result<int>();

            try
            {
                string id = context.Request["ID"];
                string name = context.Request["NAME"];
                string code = context.Request["CODE"];
                string sort = context.Request["SORT"];
                string dicnote = context.Request["NOTE"];

                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入分类名称!";
                    return result;
                }

                Sz_dictype thedictype = new Sz_dictype();
                if (!string.IsNullOrEmpty(id))
                {
                    // The ID is parsed only to build the lookup; the fetched record then replaces
                    // the new object, so edits start from the stored values.
                    thedictype.ID = Convert.ToInt32(id);

                    thedictype = _Qy_Dbcontext.Sz_dictype.Fetch(new Sz_dictype { ID = thedictype.ID });
                    if (thedictype == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    // A type owned by another user gets the same not-found style of answer as a
                    // missing one, so the caller cannot tell the two apart.
                    if (thedictype.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                }

                thedictype.NAME = name;
                thedictype.CODE = code;
                // A blank SORT leaves the fetched sort unchanged on edit and unset on insert.
                if (!string.IsNullOrEmpty(sort))
                    thedictype.SORT = Convert.ToInt32(sort);
                thedictype.NOTE = dicnote;
                // Ownership is assigned to the current user on every save; on edit the check above
                // has already required it to match.
                thedictype.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                thedictype.EDITTIME = DateTime.Now;

                ExecuteResult eResult = new ExecuteResult();

                // ID is greater than 0 only when an existing record was fetched; a new object goes
                // to Insert.
                if (thedictype.ID > 0)
                    eResult = _Qy_Dbcontext.Sz_dictype.Update(thedictype);
                else
                {
                    thedictype.ADDTIME = DateTime.Now;
                    // ADDTIME and GUID are set only on insert, so edits keep their creation
                    // values.
                    thedictype.GUID = Guid.NewGuid().ToString();
                    eResult = _Qy_Dbcontext.Sz_dictype.Insert(thedictype);
                }

                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;

                if (eResult.Success)
                {
                    result.Data = new List<int>();
                    // On insert this reports whatever ID the object holds after Insert returns.
                    result.Data.Add(ConvertExt.ToInt(thedictype.ID));
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                // ex.ToString() places the full exception text, stack trace included, in
                // ErrorString.
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 查看字典类处理
        /// </summary>
        /// <param name="context"></param>
        public void ViewDictypeHND(HttpContext context)
        {
            // Serializes FetchDictype's result with minute precision on dates.
            Result<Sz_dictype> result = FetchDictype(context);

            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(s);
        }

        public Result<Sz_dictype> FetchDictype(HttpContext context)
        {
            // Returns the dictionary type with the requested ID as a one-element Data list. The
            // lookup is by ID only, with no USERID comparison here.
            Result<Sz_dictype> result = new Result<Sz_dictype>();

            try
            {
                string idStr = context.Request["ID"];
                if (string.IsNullOrEmpty(idStr))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idStr);

                Sz_dictype thedictype = _Qy_Dbcontext.Sz_dictype.Fetch(id);
                if (thedictype == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                result.Success = true;
                result.Data = new List<Sz_dictype>();
                result.Data.Add(thedictype);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }


        /// <summary>
        /// 添加字典项处理
        /// </summary>
        /// <param name="context"></param>
        public void AddDicHND(HttpContext context)
        {
            // Wrapper around AddDic that writes its Result as JSON.
            Result<int> result = AddDic(context);

            string s = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 添加字典项
        /// </summary>
        /// <param name="context"></param>
        public Result<int> AddDic(HttpContext context)
        {
            // Inserts or updates a dictionary item. NAME and CODE are required, CODE must be
            // unique within the item's type, and a new item needs TYPEID or PID to find its type.
            Result<int> result = new Result<int>();
            try
            {
                string id = context.Request["ID"];
                string typeid = context.Request["TYPEID"];
                string pid = context.Request["PID"];
                string name = context.Request["NAME"];
                string code = context.Request["CODE"];
                string sort = context.Request["SORT"];
                string dicnote = context.Request["NOTE"];

                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入项名称!";
                    return result;
                }

                // CODE is required for items, unlike types, because the duplicate check below and
                // FetchDic(string, string) look items up by it.
                if (string.IsNullOrEmpty(code))
                {
                    result.Success = false;
                    result.ErrorString = "请输入项标识!";
                    return result;
                }

                Sz_dic thedic = new Sz_dic();

                if (!string.IsNullOrEmpty(id))
                {
                    thedic.ID = Convert.ToInt32(id);

                    // Editing starts from the stored item; TYPEID and PID in the request are
                    // ignored on this path, so an edit cannot move an item to another type or
                    // parent.
                    thedic = _Qy_Dbcontext.Sz_dic.Fetch(new Sz_dic { ID = thedic.ID });
                    if (thedic == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    if (thedic.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                }
                else
                {
                    // For a new item, TYPEID wins when both values are sent, and PID is then not
                    // stored.
                    if (!string.IsNullOrEmpty(typeid))
                    {
                        thedic.TYPEID = Convert.ToInt32(typeid);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(pid))
                        {
                            result.Success = false;
                            result.ErrorString = "无 TYPEID或PID!";
                            return result;
                        }

                        // With only PID, the item becomes a child and takes its type from the
                        // parent; if the parent is not found, TYPEID stays unset.
                        thedic.PID = Convert.ToInt32(pid);
                        Sz_dic pdic = _Qy_Dbcontext.Sz_dic.Fetch(new Sz_dic { ID = thedic.PID.Value });
                        if (pdic != null)
                        {
                            thedic.TYPEID = pdic.TYPEID;
                        }
                    }
                }

                //检查编码是否重复
                NHashtable parms = new NHashtable();
                parms.Add("CODE", code);

                // Counts items with the same CODE in the same type, excluding this record's own ID
                // so an unchanged code passes on edit. CODE goes in as the @CODE parameter, while
                // TYPEID and ID are written into the SQL text.
                int dupicnt = _Qy_Dbcontext.FetchBaseDbLogic().FetchCount("select count(1) from Sz_dic where TYPEID=" + thedic.TYPEID + " and ID<>" + thedic.ID + " and CODE = @CODE", parms);
                if (dupicnt > 0)
                {
                    result.Success = false;
                    result.ErrorString = "字典项标识重复!";
                    return result;
                }

                thedic.NAME = name;
                thedic.CODE = code;
                // A blank SORT becomes int.MinValue on both insert and edit, replacing any fetched
                // value, whereas AddDictype keeps the fetched sort.
                if (!string.IsNullOrEmpty(sort))
                    thedic.SORT = Convert.ToInt32(sort);
                else
                    thedic.SORT = int.MinValue;
                thedic.NOTE = dicnote;
                thedic.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                thedic.EDITTIME = DateTime.Now;

                ExecuteResult eResult = new ExecuteResult();

                // Same insert-or-update choice as AddDictype: only a fetched record has an ID
                // greater than 0.
                if (thedic.ID > 0)
                    eResult = _Qy_Dbcontext.Sz_dic.Update(thedic);
                else
                {
                    thedic.ADDTIME = DateTime.Now;
                    thedic.GUID = Guid.NewGuid().ToString();
                    eResult = _Qy_Dbcontext.Sz_dic.Insert(thedic);
                }

                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;

                if (eResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(ConvertExt.ToInt(thedic.ID));
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 查看字典项处理
        /// </summary>
        /// <param name="context"></param>
        public void ViewDicHND(HttpContext context)
        {
            // Serializes FetchDic's result with minute precision on dates.
            Result<Sz_dic> result = FetchDic(context);

            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(s);
        }

        public Result<Sz_dic> FetchDic(HttpContext context)
        {
            // Returns the item with the requested ID as a one-element list, looked up by ID only.
            Result<Sz_dic> result = new Result<Sz_dic>();

            try
            {
                string idStr = context.Request["ID"];
                if (string.IsNullOrEmpty(idStr))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idStr);

                Sz_dic thedic = _Qy_Dbcontext.Sz_dic.Fetch(id);
                if (thedic == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                result.Success = true;
                result.Data = new List<Sz_dic>();
                result.Data.Add(thedic);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        /// <summary>
        /// 删除字典类处理
        /// </summary>
        /// <param name="context"></param>
        public void DelDictypeHND(HttpContext context)
        {
            // Wrapper that writes DelDictype's Result as JSON.
            Result result = DelDictype(context);

            string s = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(s);
        }

        public Result DelDictype(HttpContext context)
        {
            // Deletes a dictionary type by ID after checking that it belongs to the current user.
            // The same not-found message is used for a missing ID and for another user's record.
            Result result = new Result();

            try
            {
                string idStr = context.Request["ID"];
                if (string.IsNullOrEmpty(idStr))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idStr);

                Sz_dictype thedictype = _Qy_Dbcontext.Sz_dictype.Fetch(id);
                if (thedictype == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if (thedictype.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // Only the type row is deleted through Sz_dictype.Delete; no items are touched in
                // this method.
                ExecuteResult eResult = _Qy_Dbcontext.Sz_dictype.Delete(id);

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


        /// <summary>
        /// 删除字典项处理
        /// </summary>
        /// <param name="context"></param>
        public void DelDicHND(HttpContext context)
        {
            // Wrapper that writes DelDic's Result as JSON.
            Result result = DelDic(context);

            string s = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(s);
        }

        public Result DelDic(HttpContext context)
        {
            // Deletes one dictionary item with the same existence and ownership checks as
            // DelDictype; items whose PID points to it are not touched here.
            Result result = new Result();

            try
            {
                string idStr = context.Request["ID"];
                if (string.IsNullOrEmpty(idStr))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idStr);

                Sz_dic thedic = _Qy_Dbcontext.Sz_dic.Fetch(id);
                if (thedic == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if (thedic.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                ExecuteResult eResult = _Qy_Dbcontext.Sz_dic.Delete(id);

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

        /// <summary>
        /// 查看当前用户处理
        /// </summary>
        /// <param name="context"></param>
        public void ViewCurrUserHND(HttpContext context)
        {
            // Writes the signed-in user as JSON with minute precision on dates.
            Result<Org_user> result = FetchCurrUser(context);

            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 当前用户取得
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Result<Org_user> FetchCurrUser(HttpContext context)
        {
            // Wraps SessionBIZ.FetchCurrUser in a one-element Result. Success is set before the
            // call, so only an exception from it turns Success false.
            Result<Org_user> result = new Result<Org_user>();

            try
            {
                result.Success = true;
                result.Data = new List<Org_user>();
                result.Data.Add(SessionBIZ.FetchCurrUser());
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }


        /// <summary>
        /// 更新当前用户处理
        /// </summary>
        /// <param name="context"></param>
        public void UpdateCurrUserHND(HttpContext context)
        {
            // Wrapper that writes UpdateCurrUser's Result as JSON.
            Result<int> result = UpdateCurrUser(context);

            string s = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 更新当前用户
        /// </summary>
        /// <param name="context"></param>
        public Result<int> UpdateCurrUser(HttpContext context)
        {
            // Saves ZWM, EMAIL and MOBILE into the signed-in user's CNNAME, EMAIL and PHONE. No
            // value is checked, so an absent field sets its property to null before Update.
            Result<int> result = new Result<int>();
            try
            {
                string zwm = context.Request["ZWM"];
                string email = context.Request["EMAIL"];
                string mobile = context.Request["MOBILE"];

                // Changes are made on the Org_user object returned by SessionBIZ.FetchCurrUser,
                // which is then passed to Org_user.Update.
                Org_user theuser = SessionBIZ.FetchCurrUser();
                theuser.CNNAME = zwm;
                theuser.EMAIL = email;
                theuser.PHONE = mobile;

                theuser.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                theuser.EDITTIME = DateTime.Now;

                ExecuteResult eResult = _Qy_Dbcontext.Org_user.Update(theuser);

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
        /// <summary>
        /// 更新当前用户密码处理
        /// </summary>
        /// <param name="context"></param>
        public void UpdatePWDHND(HttpContext context)
        {
            // Wrapper that writes UpdatePWD's Result as JSON.
            Result result = UpdatePWD(context);

            string s = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 更新当前用户密码
        /// </summary>
        /// <param name="context"></param>
        public Result UpdatePWD(HttpContext context)
        {
            // Changes the signed-in user's password. Checks run in order, each returning its own
            // message: old password present, both new entries present, new entries equal, old
            // password matching the stored hash.
            Result result = new Result();
            try
            {
                string oldpwd = context.Request["OLDPWD"];
                string newpwd1 = context.Request["NEWPWD1"];
                string newpwd2 = context.Request["NEWPWD2"];

                if (string.IsNullOrEmpty(oldpwd))
                {
                    result.Success = false;
                    result.ErrorString = "请输入原密码！";
                    return result;
                }
                if (string.IsNullOrEmpty(newpwd1))
                {
                    result.Success = false;
                    result.ErrorString = "请输入新密码！";
                    return result;
                }
                if (string.IsNullOrEmpty(newpwd2))
                {
                    result.Success = false;
                    result.ErrorString = "请输入确认新密码！";
                    return result;
                }

                if (newpwd1 != newpwd2)
                {
                    result.Success = false;
                    result.ErrorString = "两次密码输入不一致！";
                    return result;
                }

                Org_user theuser = SessionBIZ.FetchCurrUser();
                // HashPasswordForStoringInConfigFile returns the MD5 digest as uppercase hex. The
                // comparison with PASSWORD is exact, so stored values must be in that same form.
                string _oldpwd = FormsAuthentication.HashPasswordForStoringInConfigFile(oldpwd, "MD5");
                if (_oldpwd != theuser.PASSWORD)
                {
                    result.Success = false;
                    result.ErrorString = "原密码错误！";
                    return result;
                }

                // The new password is stored in the same hashed form that the check above compares
                // against.
                theuser.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile(newpwd1, "MD5");

                theuser.EDITTIME = DateTime.Now;

                ExecuteResult eResult = _Qy_Dbcontext.Org_user.Update(theuser);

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
 

        /// <summary>
        /// 取得同步方列表
        /// </summary>
        /// <param name="context"></param>
        public void FetchSyncappList(HttpContext context)
        {
            // Writes one page of sync-party records; ORDERBY 1, 2 and 3 sort by THIRDNAME, APPNAME
            // and APPID. Unlike the dictionary lists there is no USERID filter and no SHOWINBOX
            // handling, but the shared _PageSize is used as it stands.
            Result<Sz_syncapp> result = new Result<Sz_syncapp>();
            try
            {
                //排序字段 1 按同步方名称 2 按应用名称 3 按应用ID
                string orderby = context.Request["ORDERBY"];
                //排序方式 0 降序 其他 升序
                string ordertype = context.Request["ORDERTYPE"];
                string pageIndex = context.Request["PAGEINDEX"];

                //模糊查詢
                string keyword = context.Request["KEYWORD"];
                PagedQuery PagedQuery = new PagedQuery();
                PagedQuery.IdField = "ID";

                PagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);

                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            PagedQuery.SortClause = "THIRDNAME ";
                            break;
                        case "2":
                            PagedQuery.SortClause = "APPNAME ";
                            break;
                        case "3":
                            PagedQuery.SortClause = "APPID ";
                            break;

                    }

                    PagedQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    PagedQuery.SortClause = "ID desc";
                }

                Sz_syncapp queryModel = new Sz_syncapp();


                // One keyword is applied, with % wildcards, to all three name and ID fields.
                if (!string.IsNullOrEmpty(keyword))
                {
                    queryModel.THIRDNAME = "%" + keyword + "%";
                    queryModel.APPNAME = "%" + keyword + "%";
                    queryModel.APPID = "%" + keyword + "%";
                }

                PagedQuery.PageSize = _PageSize;
                result.Data = _Qy_Dbcontext.Sz_syncapp.FetchPageList(queryModel, PagedQuery);
                result.Success = true;
                result.Total = _Qy_Dbcontext.Sz_syncapp.FetchCount(PagedQuery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 添加同步调用处理
        /// </summary>
        /// <param name="context"></param>
        public void AddSyncAppHND(HttpContext context)
        {
            Result<int> result = AddSyncApp(context);

            string s = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 添加同步方
        /// </summary>
        /// <param name="context"></param>
        public Result<int> AddSyncApp(HttpContext context)
        {
            // Inserts or updates a sync-party record. TBFMC, YYMC and YYID are required and stored
            // as THIRDNAME, APPNAME and APPID, while MY goes to APPSECRET without a check.
            Result<int> result = new Result<int>();

            try
            {
                string id = context.Request["ID"];
                string tbfmc = context.Request["TBFMC"];
                string yymc = context.Request["YYMC"];
                string yyid = context.Request["YYID"];
                string my = context.Request["MY"];
                string st = context.Request["STATUS"];

                // The three required fields are checked in order, and only the first missing one
                // is reported.
                if (string.IsNullOrEmpty(tbfmc))
                {
                    result.Success = false;
                    result.ErrorString = "请输入同步方名称!";
                    return result;
                }
                if (string.IsNullOrEmpty(yymc))
                {
                    result.Success = false;
                    result.ErrorString = "请输入应用名称!";
                    return result;
                }

                if (string.IsNullOrEmpty(yyid))
                {
                    result.Success = false;
                    result.ErrorString = "请输入应用ID!";
                    return result;
                }

                Sz_syncapp thesyncapp = new Sz_syncapp();

                // With an ID, the stored record is loaded, and it must exist and belong to the
                // current user before any field is changed.
                if (!string.IsNullOrEmpty(id))
                {
                    thesyncapp.ID = Convert.ToInt32(id);

                    thesyncapp = _Qy_Dbcontext.Sz_syncapp.Fetch(new Sz_syncapp { ID = thesyncapp.ID });

                    if (thesyncapp == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    // A record owned by another user is reported as not found.
                    if (thesyncapp.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                }

                thesyncapp.THIRDNAME = tbfmc;
                thesyncapp.APPNAME = yymc;
                thesyncapp.APPID = yyid;
                thesyncapp.APPSECRET = my;

                // STATUS is 1 only for the exact string "1"; anything else, including a missing
                // value, stores 0.
                thesyncapp.STATUS = "1".Equals(st) ? 1 : 0;

                thesyncapp.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                thesyncapp.EDITTIME = DateTime.Now;

                ExecuteResult eResult = new ExecuteResult();

                if (thesyncapp.ID > 0)
                    eResult = _Qy_Dbcontext.Sz_syncapp.Update(thesyncapp);
                else
                {
                    // Only ADDTIME is added on insert; no GUID is set here, unlike the dictionary
                    // records.
                    thesyncapp.ADDTIME = DateTime.Now;
                    eResult = _Qy_Dbcontext.Sz_syncapp.Insert(thesyncapp);
                }

                result.Success = eResult.Success;
                result.ErrorString = eResult.ResultString;

                if (eResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(ConvertExt.ToInt(thesyncapp.ID));
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 查看同步调用处理
        /// </summary>
        /// <param name="context"></param>
        public void ViewSyncAppHND(HttpContext context)
        {
            // Writes FetchSyncApp's result with minute precision on dates.
            Result<Sz_syncapp> result = FetchSyncApp(context);

            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(s);
        }

        public Result<Sz_syncapp> FetchSyncApp(HttpContext context)
        {
            // Returns the sync-party record with the requested ID, looked up by ID only, with
            // every field of the model in the Data list.
            Result<Sz_syncapp> result = new Result<Sz_syncapp>();

            try
            {
                string idStr = context.Request["ID"];
                if (string.IsNullOrEmpty(idStr))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idStr);

                Sz_syncapp model = _Qy_Dbcontext.Sz_syncapp.Fetch(id);
                if (model == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                result.Success = true;
                result.Data = new List<Sz_syncapp>();
                result.Data.Add(model);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        /// <summary>
        /// 删除同步调用处理
        /// </summary>
        /// <param name="context"></param>
        public void DelSyncAppHND(HttpContext context)
        {
            // Wrapper that writes DelSyncApp's Result as JSON.
            Result result = DelSyncApp(context);

            string s = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(s);
        }

        public Result DelSyncApp(HttpContext context)
        {
            // Deletes a sync-party record by ID after the same existence and ownership checks used
            // by the other delete methods.
            Result result = new Result();

            try
            {
                string idStr = context.Request["ID"];
                if (string.IsNullOrEmpty(idStr))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idStr);

                Sz_syncapp thesyncapp = _Qy_Dbcontext.Sz_syncapp.Fetch(id);
                if (thesyncapp == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if (thesyncapp.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                ExecuteResult eResult = _Qy_Dbcontext.Sz_syncapp.Delete(id);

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


        /// <summary>
        /// 日志处理
        /// </summary>
        /// <param name="context"></param>
        public void FetchLogList(HttpContext context)
        {
            // Writes one page of the current user's access-log rows, each wrapped in
            // Sz_accesslog_EX with a readable PAGENAME. Filters are KEYWORD on URL and IP, DATE
            // for one calendar day, and MODULE for the operation type.
            Result<Sz_accesslog_EX> result = new Result<Sz_accesslog_EX>();
            // Data is created before the try, so rows added before a failure remain in the
            // serialized list even though Success turns false.
            result.Data = new List<Sz_accesslog_EX>();
            try
            {
                string pageIndex = context.Request["PAGEINDEX"];
                //操作类型 1 查看  2 添加 3 修改 4 删除
                string optype = context.Request["MODULE"];
                string keyword = context.Request["KEYWORD"];
                //操作日期
                string curdate = context.Request["DATE"];

                //排序字段 1操作类型 2按日期 3按IP
                string orderby = context.Request["ORDERBY"];
                //排序方式 0 降 其他 升
                string ordertype = context.Request["ORDERTYPE"];

                PagedQuery PagedQuery = new PagedQuery();
                PagedQuery.IdField = "ID";
                PagedQuery.SortClause = "ID desc";
                // PAGEINDEX follows the other lists: missing means page 1, and a non-numeric value
                // throws.
                PagedQuery.PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex);

                Sz_accesslog queryModel = new Sz_accesslog();
                // Only the signed-in user's log rows are read.
                queryModel.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);

                PagedQuery.PageSize = _PageSize;

                if (!string.IsNullOrEmpty(keyword))
                {
                    queryModel.URL = "%" + keyword + "%";
                    queryModel.IP = "%" + keyword + "%";
                }

                if (!string.IsNullOrEmpty(curdate))
                {
                    // Convert.ToDateTime parses with the current culture; a value it cannot read
                    // throws and ends in the catch.
                    DateTime viewDate = Convert.ToDateTime(curdate);
                    // Selects one calendar day by comparing year, month and day of addtime
                    // separately. For example, a parsed date with month 3 and day 5 adds
                    // month(addtime)=3 and day(addtime)=5 beside the year test; the numbers are
                    // written straight into WhereClause.
                    PagedQuery.WhereClause = "year(addtime)=" + viewDate.Year + " and month(addtime)=" + viewDate.Month + " and day(addtime)=" + viewDate.Day;
                }

                if (!string.IsNullOrEmpty(optype))
                {
                    // A non-numeric MODULE makes Convert.ToInt32 throw.
                    queryModel.MODULE = Convert.ToInt32(optype);
                }
                if (!string.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            PagedQuery.SortClause = "MODULE ";
                            break;
                        case "2":
                            PagedQuery.SortClause = "ADDTIME ";
                            break;
                        case "3":
                            PagedQuery.SortClause = "IP ";
                            break;
                    }

                    PagedQuery.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    // Without ORDERBY the highest IDs come first, as with the other lists.
                    PagedQuery.SortClause = "id desc";
                }

                // Authority is the host plus any non-default port, without a scheme; a log URL is
                // labelled only if it starts with exactly this text followed by one of the codes.
                string webRoot = HttpContext.Current.Request.Url.Authority;
                // The URL table is rebuilt on every call.
                List<Key> url = CreateURLList();

                List<Sz_accesslog> loglist = _Qy_Dbcontext.Sz_accesslog.FetchPageList(queryModel, PagedQuery);

                foreach (Sz_accesslog log in loglist)
                {
                    Sz_accesslog_EX ex = new Sz_accesslog_EX(log);
                    // log.URL is read for each key, so a row with a null URL throws and the whole
                    // page is reported as failed.
                    foreach (Key key in url)
                    {
                        string s1 = webRoot + key.Code;
                        // The loop never stops at a match, so the last matching key wins. Example:
                        // a URL ending in /handler.ashx?optype=add_dictype starts with both the
                        // add_dic code and the add_dictype code; add_dictype comes later in the
                        // list, so PAGENAME ends as the type-create name. The == comparison is
                        // ordinal and case-sensitive.
                        if (log.URL.Length >=s1.Length && log.URL.Substring(0, s1.Length) == s1)
                        {
                            ex.PAGENAME = key.Name;
                        }
                        else
                        {
                        }
                    }
                    // Rows that match no key get the fallback name.
                    if (string.IsNullOrEmpty(ex.PAGENAME))
                        ex.PAGENAME = "其他";
                    result.Data.Add(ex);
                }

                result.Success = true;
                // Total is counted from PagedQuery only; queryModel is not passed to FetchCount.
                result.Total = _Qy_Dbcontext.Sz_accesslog.FetchCount(PagedQuery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(s);
        }

        /// <summary>
        /// 查看日志处理
        /// </summary>
        /// <param name="context"></param>
        public void ViewLogHND(HttpContext context)
        {
            // Writes FetchLog's result with second precision on dates.
            Result<Sz_accesslog_EX> result = FetchLog(context);

            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(s);
        }

        public Result<Sz_accesslog_EX> FetchLog(HttpContext context)
        {
            // Returns one access-log row with its PAGENAME, after checking that it belongs to the
            // current user. Page names are resolved by the same last-match-wins prefix loop as
            // FetchLogList, and a null URL throws here too.
            Result<Sz_accesslog_EX> result = new Result<Sz_accesslog_EX>();
            try
            {
                string idStr = context.Request["ID"];
                if (string.IsNullOrEmpty(idStr))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idStr);

                Sz_accesslog model = _Qy_Dbcontext.Sz_accesslog.Fetch(id);
                if (model == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if (model.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                Sz_accesslog_EX ex = new Sz_accesslog_EX(model);
                string webRoot = HttpContext.Current.Request.Url.Authority;

                List<Key> url = CreateURLList();
                foreach (Key key in url)
                {
                    string s1 = webRoot + key.Code;
                    if (ex.URL.Length >= s1.Length && ex.URL.Substring(0, s1.Length) == s1)
                    {
                        ex.PAGENAME = key.Name;
                    }
                    else
                    {

                    }
                }
                if (string.IsNullOrEmpty(ex.PAGENAME))
                    ex.PAGENAME = "其他";

                result.Success = true;
                result.Data = new List<Sz_accesslog_EX>();
                result.Data.Add(ex);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //URL字典
        public List<Key> CreateURLList()
        {
            // Builds the table of path codes and display names used to label log URLs. Order
            // matters because callers keep the last matching prefix, so every code that extends
            // another must come after it: add_depart# after add_depart, add_dictype after add_dic,
            // add_flownode after add_flow, add_report_elem after add_report, and
            // update_curruserpwd after update_curruser.
            List<Key> list = new List<Key>();
            Key k = new Key();

            k.Code = "/biz/depart/departtree.html";
            k.Name = "部门列表页面";
            list.Add(k);

            k = new Key(); k.Code = "/biz/depart/departadd.html"; k.Name = "部门新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_depart"; k.Name = "部门新建"; list.Add(k);
            // The # variant matches only when the logged URL has # right after add_depart; because
            // it comes after the plain code, it overrides that code's name.
            k = new Key(); k.Code = "/handler.ashx?optype=add_depart#"; k.Name = "部门编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_depart"; k.Name = "部门删除"; list.Add(k);

            k = new Key(); k.Code = "/biz/depart/usertree.html"; k.Name = "用户列表页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/depart/useradd.html"; k.Name = "用户新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_user"; k.Name = "用户新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_user#"; k.Name = "用户编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_user"; k.Name = "用户删除"; list.Add(k);

            k = new Key(); k.Code = "/biz/dic/dictree.html"; k.Name = "字典列表页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/dic/dictypeadd.html"; k.Name = "字典类新建页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/dic/dicadd.html"; k.Name = "字典项新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_dic"; k.Name = "字典项新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_dic#"; k.Name = "字典项编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_dic"; k.Name = "字典项删除"; list.Add(k);
            // add_dic is a prefix of add_dictype, and del_dic of del_dictype, so these type
            // entries must stay below the item entries in order to win.
            k = new Key(); k.Code = "/handler.ashx?optype=add_dictype"; k.Name = "字典类新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_dictype#"; k.Name = "字典类编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_dictype"; k.Name = "字典类删除"; list.Add(k);

            k = new Key(); k.Code = "/biz/flow/flowlist.html"; k.Name = "流程列表页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/flow/flowadd.html"; k.Name = "流程新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_flow"; k.Name = "流程新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_flow#"; k.Name = "流程编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_flow"; k.Name = "流程删除"; list.Add(k);
            k = new Key(); k.Code = "/biz/flow/nodelist.html"; k.Name = "流程设计页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/flow/nodeadd.html"; k.Name = "流程节点新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_flownode"; k.Name = "流程节点新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_flownode#"; k.Name = "流程节点编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_flownode"; k.Name = "流程节点删除"; list.Add(k);

            k = new Key(); k.Code = "/biz/table/tablelist.html"; k.Name = "表格列表页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/table/tableadd.html"; k.Name = "表格新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_table"; k.Name = "表格新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_table#"; k.Name = "表格编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_table"; k.Name = "表格删除"; list.Add(k);
            k = new Key(); k.Code = "/biz/table/fieldlist.html"; k.Name = "表格设计页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/table/fieldadd.html"; k.Name = "字段新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_field"; k.Name = "字段新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_field#"; k.Name = "字段编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_field"; k.Name = "字段删除"; list.Add(k);

            k = new Key(); k.Code = "/biz/privilege/privilegetree.html"; k.Name = "资源树页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/privilege/privilegeadd.html"; k.Name = "资源新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_resource"; k.Name = "资源新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_resource#"; k.Name = "资源编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_resource"; k.Name = "资源删除"; list.Add(k);
            k = new Key(); k.Code = "/biz/privilege/rolelist.html"; k.Name = "角色列表页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/privilege/roleadd.html"; k.Name = "角色新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_role"; k.Name = "角色新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_role#"; k.Name = "角色编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_role"; k.Name = "角色删除"; list.Add(k);

            k = new Key(); k.Code = "/biz/report/reportlist.html"; k.Name = "报表列表页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/report/reportadd.html"; k.Name = "报表新建页面"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_report"; k.Name = "报表新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_report#"; k.Name = "报表编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_report"; k.Name = "报表删除"; list.Add(k);
            k = new Key(); k.Code = "/biz/report/reportdesign.html"; k.Name = "报表设计页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/report/reportelemadd.html"; k.Name = "报表元素新建页面"; list.Add(k);
            // Placed after add_report so that element URLs are not labelled as report creation.
            k = new Key(); k.Code = "/handler.ashx?optype=add_report_elem"; k.Name = "报表元素新建"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=add_report_elem#"; k.Name = "报表元素编辑"; list.Add(k);
            k = new Key(); k.Code = "/handler.ashx?optype=del_report_elem"; k.Name = "报表元素删除"; list.Add(k);

            k = new Key(); k.Code = "/biz/setting/log.html"; k.Name = "日志列表页面"; list.Add(k);

            k = new Key(); k.Code = "/biz/setting/pwdupdate.html"; k.Name = "密码修改页面"; list.Add(k);
            k = new Key(); k.Code = "/biz/setting/userinfo.html"; k.Name = "我的页面"; list.Add(k);

            k = new Key(); k.Code = "/handler.ashx?optype=update_curruser"; k.Name = "我的基础信息修改"; list.Add(k);
            // Kept after update_curruser, which is a prefix of this code.
            k = new Key(); k.Code = "/handler.ashx?optype=update_curruserpwd"; k.Name = "密码修改"; list.Add(k);


            return list;
        }


        /// <summary>
        /// 根据字典编码取得当前key
        /// dictype:字典码
        /// diccode:值key
        /// </summary>
        /// <returns></returns>

        public Sz_dic FetchDic(string dictype, string diccode)
        {
            // Finds a dictionary item by type CODE and item CODE. All types are loaded without a
            // USERID filter, and the first with an exactly equal CODE is used; null is returned
            // when no type or no item matches.
            Sz_dictype type = _Qy_Dbcontext.Sz_dictype.FetchList().FirstOrDefault(p => string.Equals(p.CODE, dictype));
            if (type == null)
                return null;
            // Items of that type are read through FetchList with TYPEID set on the query model.
            List<Sz_dic> list = _Qy_Dbcontext.Sz_dic.FetchList(new Sz_dic { TYPEID = ConvertExt.ToInt(type.ID) });

            // diccode must not be null, since Equals is called on it. The match is ordinal and
            // case-sensitive, and the first match wins.
            return list.FirstOrDefault(p => diccode.Equals(p.CODE));
        }

        /// <summary>
        /// 获取字典
        /// </summary>
        /// <param name="context"></param>

        public void FetchALLDic(HttpContext context)
        {
            // Writes every dictionary item of every type as Key entries: Name, Code, PCode for the
            // parent item's code, and Type for the type's code. No user filter is applied; both
            // tables are loaded once and joined in memory.
            Result<Key> result = new Result<Key>();
            result.Data = new List<Key>();
            try
            {

                List<Sz_dictype> typelist = _Qy_Dbcontext.Sz_dictype.FetchList();
                List<Sz_dic> diclist = _Qy_Dbcontext.Sz_dic.FetchList();
                foreach (Sz_dic dic in diclist)
                {
                    Key key = new Key();
                    key.Name = dic.NAME;
                    key.Code = dic.CODE;

                    if (dic.PID > 0)
                    {
                        // The parent is looked up in the already loaded list, so each child costs
                        // a linear scan; a PID that matches nothing yields an empty PCode.
                        Sz_dic pDIC = diclist.FirstOrDefault(p => p.ID == dic.PID);
                        key.PCode = pDIC == null ? "" : pDIC.CODE;
                    }
                    else
                    {
                        // Top-level items get "0" as PCode, which differs from the empty string
                        // used for a missing parent.
                        key.PCode = "0";
                    }

                    // If the item's type is not found, Type keeps its default value on the new
                    // Key.
                    Sz_dictype type = typelist.FirstOrDefault(p => p.ID == dic.TYPEID);
                    if (type != null)
                    {
                        key.Type = type.CODE;
                    }
                    result.Data.Add(key);
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string s = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            HttpHelper.ResponseJsonWrite(s);
        }
    }
}

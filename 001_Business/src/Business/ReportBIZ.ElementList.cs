/*
 * Builds and edits the element tree of a report stored through _Qy_Dbcontext. FetchReportElemList
 * reads a report id from the request, loads the report's structure rows and their elements, and
 * writes them as one flat JSON list of tree nodes, led by a synthetic node for the report itself.
 * BatchAddReportElem takes a report id, a batch kind and a comma-separated list of field ids,
 * creates or reuses one structure row per field, and stores that field's elements. The HttpContext
 * overload only reads the request values, and the HND methods serialize the Result and write it to
 * the response. Structures created here get PID 0, which the tree reader places under the report's
 * root node.
 */
using Dornelor;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Business
{
    public partial class ReportBIZ
    {
        /// <summary>
        /// Reads RPTID and returns the report plus all of its structure rows as tree nodes in one
        /// Result. Any exception, including a missing or non-numeric RPTID, becomes Success false
        /// with the exception text in ErrorString, and a JSON response is written in both cases.
        /// </summary>
        public void FetchReportElemList(HttpContext context)
        {
            int rptid = 0;
            string RPTID = context.Request["RPTID"];

            Result<fTreeNode> result = new Result<fTreeNode>();

            try
            {
                // An absent or empty RPTID is reported the same way as an unknown report, through
                // the exception caught below.
                if (string.IsNullOrEmpty(RPTID))
                {
                    throw new Exception("无报表！");
                }
                else
                {
                    // A non-numeric value throws FormatException here, and the catch below turns
                    // it into an error Result.
                    rptid = Convert.ToInt32(RPTID);
                }


                result.Data = new List<fTreeNode>();

                // A report id that fetches nothing is treated exactly like a missing RPTID.
                Rpt_report rpt = _Qy_Dbcontext.Rpt_report.Fetch(rptid);
                if (rpt == null)
                {
                    throw new Exception("无报表！");
                }

                // Synthetic root standing for the report itself. Its Id of -1 is the PID that
                // top-level structure nodes are given below, and BizID carries the real report id.
                fTreeNode parent = new fTreeNode();
                parent.Id = -1;
                parent.BizID = rpt.ID.ToInt();
                parent.Type = 0;
                parent.Name = rpt.NAME;
                parent.PID = 0;
                parent.IsOpen = "true";
                parent.ParentType = rpt.TYPE.ToInt();
                parent.Icon = "/images/tree_node.png";
                result.Data.Add(parent);

                // Fetches every structure row of the report by example. Ordering by TYPE groups
                // node kinds, and because OrderBy is stable, rows with equal TYPE keep the order
                // they were fetched in.
                List<Rpt_reportstructure> rptstructlist = _Qy_Dbcontext.Rpt_reportstructure.FetchList(new Rpt_reportstructure() { REPORTID = rptid });

                rptstructlist = rptstructlist.OrderBy(p => p.TYPE).ToList();

                foreach (Rpt_reportstructure n in rptstructlist)
                {
                    string showname = "未知";

                    string elemname = "";

                    // One element query is made per structure row, so the number of queries grows
                    // with the structure count.
                    List<Rpt_reportelement> rptelemlst = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement() { STRUCTUREID = n.ID.ToInt() });

                    // Maps the structure TYPE to a display label and to the element name whose
                    // value decorates that label. Types 100 and 200 share one mapping. Any TYPE
                    // not listed keeps the default label and searches for an empty element name.
                    switch (n.TYPE)
                    {
                        case 1:
                            showname = "普通标题";
                            elemname = "ABTMC";
                            break;
                        case 2:
                            showname = "复合标题";
                            elemname = "BBTMC";
                            break;
                        case 3:
                            showname = "计算标题";
                            elemname = "CBTMC";
                            break;
                        case 4:
                            showname = "查询条件";
                            elemname = "DBDZD";
                            break;
                        case 5:
                            showname = "汇总要素";
                            elemname = "EJSFS";
                            break;
                        case 6:
                            showname = "表单域";
                            elemname = "HBDZD";
                            break;
                        case 7:
                            showname = "标签页";
                            elemname = "IBQYMC";
                            break;
                        case 8:
                            showname = "列标题";
                            elemname = "KBDZD";
                            break;
                        case 9:
                            showname = "从列表";
                            elemname = "JCLBXZ";
                            break;
                        case 10:
                            showname = "聚合标题";
                            elemname = "LBTMC";
                            break;
                        case 11:
                            showname = "复合标题";
                            elemname = "MFZZD";
                            break;
                        case 12:
                            showname = "汇总要素";
                            elemname = "NBTMC";
                            break;
                        case 13:
                            showname = "汇总要素";
                            elemname = "OHZZD";
                            break;
                        case 14:
                            showname = "扩展过程";
                            elemname = "PKZGCMC";
                            break;
                        case 15:
                            showname = "扩展插件";
                            elemname = "QKZLXMC";
                            break;
                        case 16:
                            showname = "挂载按钮";
                            elemname = "RGZANMC";
                            break;
                        case 100:
                            showname = "方向";
                            elemname = "FXMC";
                            break;
                        case 200:
                            showname = "方向";
                            elemname = "FXMC";
                            break;
                        default:
                            break;

                    }
                    // Only the first element with the chosen name is used. When there is none, the
                    // node shows only the bare label.
                    Rpt_reportelement rpt_reportelement = rptelemlst.FirstOrDefault(p => p.ELEMENTNAME == elemname);

                    if (rpt_reportelement != null)
                    {
                        switch (n.TYPE)
                        {
                            // Type 5 turns the element value into an aggregate name: "1" gives
                            // label_SUM, and any other value gives label_COUNT.
                            case 5:
                                showname += "_" + (rpt_reportelement.ELEMENTVALUE == "1" ? "SUM" : "COUNT");
                                break;
                            // These types store a field id in ELEMENTVALUE, and the field's NAME
                            // is appended. For example, value "37" pointing to a field named
                            // Amount gives label_Amount. A non-numeric value throws and fails the
                            // whole tree request.
                            case 4:
                            case 6:
                            case 8:
                            case 11:
                            case 13:
                                if (!string.IsNullOrEmpty(rpt_reportelement.ELEMENTVALUE))
                                {
                                    Tbl_field tbl_field = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(rpt_reportelement.ELEMENTVALUE));
                                    if (tbl_field != null)
                                    {
                                        showname += "_" + tbl_field.NAME;
                                        // Type 11 also gets a field-kind suffix. Field TYPE 4
                                        // gives the date suffix. Otherwise the dictionary,
                                        // organization and foreign-key checks run in that order,
                                        // so a field with both DICTYPEID and FTABLEID set shows
                                        // only the dictionary suffix, and a field with none of
                                        // them gets no suffix.
                                        if (n.TYPE == 11)
                                        {
                                            switch (tbl_field.TYPE)
                                            {
                                                case 4:
                                                    showname += "_日期型";
                                                    break;
                                                default:
                                                    if (tbl_field.DICTYPEID > 0)
                                                    {
                                                        showname += "_字典型";
                                                    }
                                                    else if (tbl_field.ORGKEY == 1)
                                                    {
                                                        showname += "_组织型";
                                                    }
                                                    else if (tbl_field.FTABLEID > 0)
                                                    {
                                                        showname += "_外键型";
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                                break;
                            // Type 9 stores another report's id, and that report's NAME is
                            // appended when the report exists.
                            case 9:
                                if (!string.IsNullOrEmpty(rpt_reportelement.ELEMENTVALUE))
                                {
                                    Rpt_report rptref = _Qy_Dbcontext.Rpt_report.Fetch(Convert.ToInt32(rpt_reportelement.ELEMENTVALUE));
                                    if (rptref != null)
                                    {
                                        showname += "_" + rptref.NAME;
                                    }
                                }
                                break;
                            // Every other type that matched an element appends the raw element
                            // value as it is stored.
                            default:
                                showname += "_" + rpt_reportelement.ELEMENTVALUE;
                                break;
                        }
                    }

                    fTreeNode node = new fTreeNode();
                    node.Id = n.ID.ToInt();
                    node.BizID = n.ID.ToInt();
                    node.Type = n.TYPE.ToInt();
                    node.Name = showname;
                    // Top-level structures with PID 0 are hung under the synthetic root -1. For
                    // example, PID 0 becomes -1 and PID 12 stays 12, so the client can rebuild the
                    // hierarchy from the flat list.
                    node.PID = n.PID.ToInt() == 0 ? -1 : n.PID.ToInt();
                    node.ParentType = rpt.TYPE.ToInt();
                    node.Icon = "/images/tree_node.png";
                    node.IsOpen = "true"; 
                    // More carries the TYPE of the structure that GETRoot returns for this node's
                    // id, and stays unset when GETRoot returns null.
                    Rpt_reportstructure rootrptstruct = GETRoot(n.ID.ToInt());
                    if (rootrptstruct != null)
                    {
                        node.More = rootrptstruct.TYPE.ToString();
                    }
                    result.Data.Add(node);

                }

                // MSG carries the report TYPE, so the caller gets it without reading the root
                // node.
                result.MSG = rpt.TYPE.ToInt().ToString();

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            // Dates in the payload are formatted as yyyy-MM-dd.
            string content = JsonHelper.SerializeObject(result, "yyyy-MM-dd");
            HttpHelper.ResponseJsonWrite(content);
        }

        /// <summary>
        /// Handler wrapper that runs the batch add and writes its Result as JSON, so the caller
        /// gets a response on success and on failure.
        /// </summary>
        public void BatchAddReportElemHND(HttpContext context)
        {
            Result<int> result = BatchAddReportElem(context);
            string content = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(content);
        }

        /// <summary>
        /// Pulls RPTID, TYPE and FIELDIDS from the request unchanged. All validation happens in the
        /// string overload.
        /// </summary>
        public Result<int> BatchAddReportElem(HttpContext context)
        {
            string RPTID = context.Request["RPTID"];

            string TYPE = context.Request["TYPE"];

            string FIELDIDS = context.Request["FIELDIDS"];

            return BatchAddReportElem(RPTID, TYPE, FIELDIDS);
        }

        /// <summary>
        /// Adds one element per comma-separated field id, of the kind named by type: form_field,
        /// form_col_title or query_where. Each field gets its own new structure row unless a stored
        /// element already holds the same field id, in which case that structure is reused. The
        /// method returns at the first failing write with that write's message, and it does nothing
        /// itself to writes that already succeeded.
        /// </summary>
        public Result<int> BatchAddReportElem(string rptid, string type, string fieldids)
        {
            Result<int> result = new Result<int>();
            try
            {
                List<Rpt_reportelement> rpt_reportelementlst = new List<Rpt_reportelement>();
                ExecuteResult er = new ExecuteResult();
                Rpt_report rpt = new Rpt_report();

                // One structure object is reused for every field in the loop. Its ID is reset on
                // each iteration, while its other values carry over from earlier inserts.
                Rpt_reportstructure RPT_reportstructure = new Rpt_reportstructure();

                // With an empty rptid no report lookup happens, and REPORTID stays unset on the
                // structure.
                if (!string.IsNullOrEmpty(rptid))
                {
                    rpt.ID = Convert.ToInt32(rptid);
                    rpt = _Qy_Dbcontext.Rpt_report.Fetch(rpt);
                    if (rpt == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    RPT_reportstructure.REPORTID = rpt.ID.ToInt();
                }

                 // Each recognized batch kind fixes the structure TYPE (6, 8 or 4) and the element
                 // name, and creates one element per id. For example, fieldids "3,7" gives two
                 // elements with values "3" and "7". An unrecognized kind builds no elements, so
                 // the loop below does nothing and the call reports success.
                 switch (type)
                {
                    case "form_field":
                        if (string.IsNullOrEmpty(fieldids))
                        {
                            result.Success = false;
                            result.ErrorString = "未选择字段!";
                            return result;
                        }
                        RPT_reportstructure.TYPE = 6;
                        String[] formfieldids = fieldids.Split(',');
                        foreach (string fieldid in formfieldids)
                        {
                            rpt_reportelementlst.Add(new Rpt_reportelement() { ELEMENTNAME = "HBDZD", ELEMENTVALUE = fieldid });
                        }
                        break;
                    case "form_col_title":
                         if (string.IsNullOrEmpty(fieldids))
                         {
                             result.Success = false;
                             result.ErrorString = "未选择字段!";
                             return result;
                         }
                        RPT_reportstructure.TYPE = 8;
                        String[] colfieldids = fieldids.Split(',');
                        foreach (string fieldid in colfieldids)
                        {
                            rpt_reportelementlst.Add(new Rpt_reportelement() { ELEMENTNAME = "KBDZD", ELEMENTVALUE = fieldid });
                        } 
                        break;
                     case "query_where":
                        if (string.IsNullOrEmpty(fieldids))
                        {
                            result.Success = false;
                            result.ErrorString = "未选择字段!";
                            return result;
                        }
                        RPT_reportstructure.TYPE = 4;
                        String[] wherefieldids = fieldids.Split(',');
                        foreach (string fieldid in wherefieldids)
                        {
                            rpt_reportelementlst.Add(new Rpt_reportelement() { ELEMENTNAME = "DBDZD", ELEMENTVALUE = fieldid });
                        }
                        break;
                     default:
                        break;
                }


                // Existing elements for this report and structure type are loaded once, before the
                // loop. A field id repeated inside the same fieldids is therefore checked only
                // against rows stored before this call.
                List<Rpt_reportelement> reportelemlist = FetchReportElementList(RPT_reportstructure.REPORTID.ToInt(), RPT_reportstructure.TYPE.ToInt());

                foreach (Rpt_reportelement rpt_reportelement in rpt_reportelementlst)
                {
                    // Reset so that an id left over from the previous field is not taken as an
                    // existing structure.
                    RPT_reportstructure.ID = 0;
                    if (RPT_reportstructure.TYPE == 4 || RPT_reportstructure.TYPE == 6 || RPT_reportstructure.TYPE == 8)
                    {
                        // All three element names built above contain BDZD, so every new element
                        // is checked. An existing element with the same name and the same
                        // non-empty field id supplies the structure to reuse.
                        if (rpt_reportelement.ELEMENTNAME.Contains("BDZD"))
                        {
                            Rpt_reportelement exist = reportelemlist.FirstOrDefault(p => p.ELEMENTNAME.Equals(rpt_reportelement.ELEMENTNAME) && !string.IsNullOrEmpty(p.ELEMENTVALUE) && p.ELEMENTVALUE.Equals(rpt_reportelement.ELEMENTVALUE));
                            if (exist != null)
                            {
                                RPT_reportstructure.ID = exist.STRUCTUREID.ToInt();
                            }
                        }
                    }

                    #region foreach save Rpt_reportstructure and set Rpt_reportelement.StructureID

                    // With no match, a new top-level structure (PID 0) owned by the current
                    // session user is inserted. The element is then inserted under the id that the
                    // insert result returns.
                    if (RPT_reportstructure.ID <= 0)
                    {
                        RPT_reportstructure.PID = 0;
                        RPT_reportstructure.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                        RPT_reportstructure.ADDTIME = DateTime.Now;
                        er = _Qy_Dbcontext.Rpt_reportstructure.Insert(RPT_reportstructure);
                        if (!er.Success)
                        {
                            result.Success = er.Success;
                            result.ErrorString = er.ResultString;
                            return result;
                        }
                        else
                        {
                            // The generated id is kept on the shared structure object and stamped
                            // on the element. This is the link that ties the element to its
                            // structure.
                            RPT_reportstructure.ID = er.ID.ToInt();
                            rpt_reportelement.STRUCTUREID = RPT_reportstructure.ID.ToInt();
                            rpt_reportelement.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                            rpt_reportelement.ADDTIME = DateTime.Now;
                            rpt_reportelement.EDITTIME = DateTime.Now;
                            er = _Qy_Dbcontext.Rpt_reportelement.Insert(rpt_reportelement);
                            if (!er.Success)
                            {
                                result.Success = er.Success;
                                result.ErrorString = er.ResultString;
                                return result;
                            }
                        }
                    }
                    else
                    {
                        //只写修改时间：共用对象上的PID、用户、新增时间是上一条新增的
                        er = _Qy_Dbcontext.Rpt_reportstructure.Update(new Rpt_reportstructure() { ID = RPT_reportstructure.ID, EDITTIME = DateTime.Now });
                        if (!er.Success)
                        {
                            result.Success = er.Success;
                            result.ErrorString = er.ResultString;
                            return result;
                        }
                        // When a structure is reused, no element row is inserted at this point.
                        // Only the structure id is set, and the type-specific step below uses it.
                        rpt_reportelement.STRUCTUREID = RPT_reportstructure.ID.ToInt();
                    }
                    #endregion

                    #region update Rpt_reportelement's type

                    // For query conditions (4) and form fields (6), a further element is written
                    // that classifies the field's kind from its TYPE, FTABLEID, DICTYPEID and
                    // ORGKEY. Column titles (8) skip this step.
                    if (RPT_reportstructure.TYPE == 4 || RPT_reportstructure.TYPE == 6)
                    {
                        // ELEMENTVALUE still holds the field id at this point. A non-numeric id
                        // throws and is reported through the catch below, and a field that is not
                        // found gets nothing more written.
                        Tbl_field f = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(rpt_reportelement.ELEMENTVALUE));
                        if (f != null)
                        {
                            if (RPT_reportstructure.TYPE == 4)
                            {
                                // Query-condition mapping, for example: field TYPE 1 with FTABLEID
                                // set gives "1" and without it gives "2"; TYPE 3 with DICTYPEID 5
                                // gives "3" and without a dictionary gives "1"; TYPE 4 gives "7";
                                // unlisted types give "1".
                                rpt_reportelement.ELEMENTNAME = "DKJBXXS";
                                switch (f.TYPE)
                                {
                                    case 1:
                                        if (f.FTABLEID > 0)
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "1";
                                        }
                                        else
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "2";
                                        }
                                        break;
                                    case 2:
                                        rpt_reportelement.ELEMENTVALUE = "2";
                                        break;
                                    case 3:
                                        if (f.DICTYPEID > 0)
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "3";
                                        }
                                        else
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "1";
                                        }
                                        break;
                                    case 4:
                                        rpt_reportelement.ELEMENTVALUE = "7";
                                        break;
                                    default:
                                        rpt_reportelement.ELEMENTVALUE = "1";
                                        break;
                                }
                            }
                            else if (RPT_reportstructure.TYPE == 6)
                            {
                                // Form-field mapping checks FTABLEID before ORGKEY for TYPE 1, so
                                // a field with both set gets "7". TYPE 4 gives "8", TYPE 5 gives
                                // "2", and unlisted types give "1".
                                rpt_reportelement.ELEMENTNAME = "HKJBXXS";
                                switch (f.TYPE)
                                {
                                    case 1:
                                        if (f.FTABLEID > 0)
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "7";
                                        }
                                        else if (f.ORGKEY == 1)
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "9";
                                        }
                                        else
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "1";
                                        }
                                        break;
                                    case 3:
                                        if (f.DICTYPEID > 0)
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "3";
                                        }
                                        else
                                        {
                                            rpt_reportelement.ELEMENTVALUE = "1";
                                        }
                                        break;
                                    case 4:
                                        rpt_reportelement.ELEMENTVALUE = "8";
                                        break;
                                    case 5:
                                        rpt_reportelement.ELEMENTVALUE = "2";
                                        break;
                                    default:
                                        rpt_reportelement.ELEMENTVALUE = "1";
                                        break;
                                }
                            }

                            // Upsert keyed on element name and structure id: it inserts when no
                            // such row exists and otherwise overwrites the stored row by its id.
                            Rpt_reportelement is_reportelement = _Qy_Dbcontext.Rpt_reportelement.Fetch(new Rpt_reportelement() { ELEMENTNAME = rpt_reportelement.ELEMENTNAME, STRUCTUREID = rpt_reportelement.STRUCTUREID.ToInt() });
                            if (is_reportelement == null)
                            {
                                rpt_reportelement.ID = 0;//上面已插入的元素行之外再加一行
                                er = _Qy_Dbcontext.Rpt_reportelement.Insert(rpt_reportelement);
                            }
                            else
                            {
                                rpt_reportelement.ID = is_reportelement.ID.ToInt();
                                er = _Qy_Dbcontext.Rpt_reportelement.Update(rpt_reportelement);
                            }
                            if (!er.Success)
                            {
                                result.Success = er.Success;
                                result.ErrorString = er.ResultString;
                                return result;
                            }
                        }
                    }
                    #endregion
                }

                // Success is set only after every field has been handled. Any failing write has
                // already returned early with its own ResultString.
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
        /// Wraps AddReportElem the same way as the batch handler, serializing the Result and
        /// writing it as JSON.
        /// </summary>
        public void AddReportElemHND(HttpContext context)
        {
            Result<int> result = AddReportElem(context);
            string content = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(content);
        }
   
    }
}

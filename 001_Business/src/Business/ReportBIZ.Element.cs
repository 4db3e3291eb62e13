/*
 * Saves and loads the configuration of one node of a report layout: a Rpt_reportstructure row and
 * the Rpt_reportelement rows that hold its named values. AddReportElem reads a TYPE string and
 * that type's request keys, maps the string to a numeric structure TYPE, runs duplicate and
 * grouping checks, and then saves the structure followed by its elements. For TYPE 14 it also
 * replaces a stored procedure built from the submitted body. FetchReportElem goes the other way:
 * it maps the stored numeric TYPE back to the same strings and passes the loaded elements to
 * SetReport helpers before returning them. The two HND methods wrap the fetch methods and write
 * their results as JSON, and every method goes through the shared _Qy_Dbcontext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Dornelor;
using System.Web;
using System.Data;
using Fdb;

namespace Business
{
    public partial class ReportBIZ
    {
        /// <summary>
        /// Creates or updates one structure and its elements from the request. On success Data
        /// holds the structure ID. Failures come back through Success and ErrorString rather than
        /// as exceptions, and any exception thrown inside is caught and its full text is returned.
        /// </summary>
        public Result<int> AddReportElem(HttpContext context)
        {
            Result<int> result = new Result<int>();

            try
            {
                // Elements are added in request-key order. The TYPE 14 step near the end reads
                // values by position (index 0 and index 3), so the order of the Add calls in that
                // branch must be kept.
                List<Rpt_reportelement> list = new List<Rpt_reportelement>();

                #region 取参数

                // A non-empty ID means an existing structure is being edited. RPTID names the
                // report for a new structure, PID is the parent node, and TYPE selects the switch
                // branch below.
                string ID = context.Request["ID"];
                string PID = context.Request["PID"];
                string RPTID = context.Request["RPTID"];
                string TYPE = context.Request["TYPE"];
                
                #endregion

                #region 参数检验

                // r is reused for the structure save and then for each element save, so by the end
                // it describes only the last database operation that ran.
                ExecuteResult r = new ExecuteResult();               
                
                Rpt_report report = new Rpt_report();
                Rpt_reportstructure structure = new Rpt_reportstructure();

                // A non-numeric RPTID makes Convert.ToInt32 throw, and the outer catch turns that
                // into an error result. A report that does not exist returns an error before
                // anything is written.
                if (!string.IsNullOrEmpty(RPTID))
                {
                    report.ID = Convert.ToInt32(RPTID);
                    report = _Qy_Dbcontext.Rpt_report.Fetch(report);
                    if (report == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    // The new structure is linked to the loaded report. This link is lost if ID is
                    // also given, because the fetch below replaces the whole object.
                    structure.REPORTID = report.ID.ToInt();
                }
                // This check runs after the RPTID block, so when both ID and RPTID are sent the
                // stored structure wins, along with its own REPORTID and TYPE.
                if (!string.IsNullOrEmpty(ID))
                {
                    structure = _Qy_Dbcontext.Rpt_reportstructure.Fetch(Convert.ToInt32(ID));
                    if (structure == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                } 
                #endregion

                #region 对各类型取数据

                // Each case sets the numeric structure TYPE and stores each request key as an
                // element, using the key itself as ELEMENTNAME. A key that is missing from the
                // request is stored with a null value. A TYPE that matches no case leaves the list
                // empty and leaves structure.TYPE as it was, but the structure is still saved.
                switch (TYPE)
                {
                    #region 报表表单字段
                    // form_field maps to structure type 6 and stores four values.
                    case "form_field":
                        string HKJBXXS = context.Request["HKJBXXS"];
                        string HGSEXP = context.Request["HGSEXP"];
                        string HSZBQY = context.Request["HSZBQY"];
                        string HKJTS = context.Request["HKJTS"];

                        structure.TYPE = 6;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "HKJBXXS",
                            ELEMENTVALUE = HKJBXXS
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "HGSEXP",
                            ELEMENTVALUE = HGSEXP
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "HSZBQY",
                            ELEMENTVALUE = HSZBQY
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "HKJTS",
                            ELEMENTVALUE = HKJTS
                        });

                        break; 
                    #endregion
                    #region 报表标签页
                    // form_tabpage maps to type 7 and stores a name value and a sort value, both
                    // as raw strings.
                    case "form_tabpage":
                        string IBQYMC = context.Request["IBQYMC"];
                        string ISORT = context.Request["ISORT"];

                        structure.TYPE = 7;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "IBQYMC",
                            ELEMENTVALUE = IBQYMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "ISORT",
                            ELEMENTVALUE = ISORT
                        });
                        break; 
                    #endregion
                    #region 嵌入明细表
                    // form_fromlist maps to type 9. FetchReportElem later gives JCLBXZ to
                    // SetReportFromListElement.
                    case "form_fromlist":
                        string JCLBXZ = context.Request["JCLBXZ"];
                        string JSZBQY = context.Request["JSZBQY"];

                        structure.TYPE = 9;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "JCLBXZ",
                            ELEMENTVALUE = JCLBXZ
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "JSZBQY",
                            ELEMENTVALUE = JSZBQY
                        });

                        break; 
                    #endregion
                    #region //扩展处理过程
                    // form_extendpro maps to type 14. Its five elements are added in a fixed
                    // order, with PKZGCMC first and PKZGCT fourth, because the procedure step
                    // reads them by position.
                    case "form_extendpro":
                        string PKZGCMC = context.Request["PKZGCMC"];
                        string PKZGCRC = context.Request["PKZGCRC"];
                        string PKZGCCC = context.Request["PKZGCCC"];
                        string PKZGCT = context.Request["PKZGCT"];
                        string PKZTRIGGER = context.Request["PKZTRIGGER"];

                        structure.TYPE = 14;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "PKZGCMC",
                            ELEMENTVALUE = PKZGCMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "PKZGCRC",
                            ELEMENTVALUE = PKZGCRC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "PKZGCCC",
                            ELEMENTVALUE = PKZGCCC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "PKZGCT",
                            ELEMENTVALUE = PKZGCT
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "PKZTRIGGER",
                            ELEMENTVALUE = PKZTRIGGER
                        });

                        break; 
                    #endregion
                    #region //扩展处理插件
                    // form_extendplugin maps to type 15 and stores three values, with no checks on
                    // them.
                    case "form_extendplugin":
                        string QKZDLLMC = context.Request["QKZDLLMC"];
                        string QKZLXMC = context.Request["QKZLXMC"];
                        string QKZTRIGGER = context.Request["QKZTRIGGER"];

                        structure.TYPE = 15;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "QKZDLLMC",
                            ELEMENTVALUE = QKZDLLMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "QKZLXMC",
                            ELEMENTVALUE = QKZLXMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "QKZTRIGGER",
                            ELEMENTVALUE = QKZTRIGGER
                        });

                        break; 
                    #endregion
                    #region 报表挂载按钮
                    // form_mountbutton maps to type 16 and stores five values as given.
                    case "form_mountbutton":
                        string RGZANMC = context.Request["RGZANMC"];
                        string RMBYSXH = context.Request["RMBYSXH"];
                        string RMBWJMC = context.Request["RMBWJMC"];
                        string RMBID = context.Request["RMBID"];
                        string RFUNNAME = context.Request["RFUNNAME"];

                        structure.TYPE = 16;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "RGZANMC",
                            ELEMENTVALUE = RGZANMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "RMBYSXH",
                            ELEMENTVALUE = RMBYSXH
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "RMBWJMC",
                            ELEMENTVALUE = RMBWJMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "RMBID",
                            ELEMENTVALUE = RMBID
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "RFUNNAME",
                            ELEMENTVALUE = RFUNNAME
                        });

                        break; 
                    #endregion
                    #region 报表列标题
                    // form_col_title maps to type 8, one of the three types that go through the
                    // duplicate-binding check below.
                    case "form_col_title":
                        string KZDKD = context.Request["KZDKD"];
                        string KGSEXP = context.Request["KGSEXP"];

                        structure.TYPE = 8;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "KZDKD",
                            ELEMENTVALUE = KZDKD
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "KGSEXP",
                            ELEMENTVALUE = KGSEXP
                        });

                        break; 
                    #endregion
                    #region 列表型分组
                    // group_jh_title maps to type 10. Its LFZZD value is among the grouping fields
                    // that the group_fh_title check collects from other structures.
                    case "group_jh_title":
                        string LBTMC = context.Request["LBTMC"];
                        string LLYSJB = context.Request["LLYSJB"];
                        string LFZZD = context.Request["LFZZD"];
                        string LFZZ = context.Request["LFZZ"];

                        structure.TYPE = 10;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "LBTMC",
                            ELEMENTVALUE = LBTMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "LLYSJB",
                            ELEMENTVALUE =  LLYSJB
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "LFZZD",
                            ELEMENTVALUE = LFZZD
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "LFZZ",
                            ELEMENTVALUE = LFZZ
                        });

                        break; 
                    #endregion
                    #region 列表型分组合计
                    // group_sum_element maps to type 12 and stores three values.
                    case "group_sum_element":
                        string NBTMC = context.Request["NBTMC"];
                        string NHZFS = context.Request["NHZFS"];
                        string NHZZD = context.Request["NHZZD"];

                        structure.TYPE = 12;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "NBTMC",
                            ELEMENTVALUE = NBTMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "NHZFS",
                            ELEMENTVALUE = NHZFS
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "NHZZD",
                            ELEMENTVALUE = NHZZD
                        });

                        break; 
                    #endregion
                    #region 复合型分组
                    // group_fh_title maps to type 11. MFZZD is the grouping field that the check
                    // below validates against the other grouping fields of the same report.
                    case "group_fh_title":
                        string MLYSJB = context.Request["MLYSJB"];
                        string MFZZD = context.Request["MFZZD"];
                        string MFZZ = context.Request["MFZZ"];
                        string MDDDGXB = context.Request["MDDDGXB"];
                        string MFZFS = context.Request["MFZFS"];

                        structure.TYPE = 11;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "MLYSJB",
                            ELEMENTVALUE = MLYSJB
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "MFZZD",
                            ELEMENTVALUE = MFZZD
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "MFZZ",
                            ELEMENTVALUE = MFZZ
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "MDDDGXB",
                            ELEMENTVALUE = MDDDGXB
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "MFZFS",
                            ELEMENTVALUE = MFZFS
                        });

                        break; 
                    #endregion
                    #region 计算标题
                    // calcu_title maps to type 3. It is the only branch that checks required
                    // inputs, and it returns before anything is saved when the title or the
                    // calculation mode is empty.
                    case "calcu_title":
                        string CBTMC = context.Request["CBTMC"];
                        string CJSFS = context.Request["CJSFS"];
                        string CJSEXP = context.Request["CJSEXP"];
                        string CSORT = context.Request["CSORT"];

                        if (string.IsNullOrEmpty(CBTMC))
                        {
                            result.Success = false;
                            result.ErrorString = "请输入标题名称!";
                            return result;
                        }
                        if (string.IsNullOrEmpty(CJSFS))
                        {
                            result.Success = false;
                            result.ErrorString = "请选择计算方式!";
                            return result;
                        }

                        structure.TYPE = 3;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "CBTMC",
                            ELEMENTVALUE = CBTMC
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "CJSFS",
                            ELEMENTVALUE = CJSFS
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "CJSEXP",
                            ELEMENTVALUE = CJSEXP
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "CSORT",
                            ELEMENTVALUE = CSORT
                        });

                        break; 
                    #endregion
                    #region 报表查询条件
                    // query_where maps to type 4. DBDZD is the one element here whose name
                    // contains "BDZD", which is what the duplicate-binding check looks for.
                    case "query_where":
                        string DBDZD = context.Request["DBDZD"];
                        string DKJBXXS = context.Request["DKJBXXS"];
                        string DGSEXP = context.Request["DGSEXP"];

                        structure.TYPE = 4;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "DBDZD",
                            ELEMENTVALUE =  DBDZD
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "DKJBXXS",
                            ELEMENTVALUE =  DKJBXXS
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "DGSEXP",
                            ELEMENTVALUE =  DGSEXP
                        });

                        break; 
                    #endregion
                    #region 报表交叉汇总
                    // cross_sum_element maps to type 13 and stores two values.
                    case "cross_sum_element":
                        string OHZFS = context.Request["OHZFS"];
                        string OHZZD = context.Request["OHZZD"];

                        structure.TYPE = 13;

                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "OHZFS",
                            ELEMENTVALUE =  OHZFS
                        });
                        list.Add(new Rpt_reportelement()
                        {
                            ELEMENTNAME = "OHZZD",
                            ELEMENTVALUE =  OHZZD
                        });

                        break; 
                    #endregion
                }

                #endregion
                        
                #region 赋值
                // An edited structure keeps its stored PID, and the request PID is ignored. A new
                // structure takes PID from the request, or 0 when none is sent. For example, PID
                // "12" gives PID 12, and an absent PID gives 0.
                if (structure.ID > 0)
                {
                    PID = structure.PID.ToString();
                }
                else
                {
                    if (!string.IsNullOrEmpty(PID))
                    {
                        structure.PID = Convert.ToInt32(PID);
                    }
                    else
                    {
                        structure.PID = 0;
                    }
                }
                #endregion

                #region 替换表名中的$
                // For types 4, 6 and 8, the same field value may be bound by only one structure in
                // a report. Example: if structure 9 already holds DBDZD=55 and structure 7 submits
                // DBDZD=55, the save is rejected. Structure 9 re-saving 55 passes because the IDs
                // match. A new structure (ID 0) is always rejected on a match.
                if (structure.TYPE == 4 || structure.TYPE == 6 || structure.TYPE == 8)
                {
                    Rpt_reportelement element = list.FirstOrDefault(p => p.ELEMENTNAME.Contains("BDZD"));
                    // Existing elements are loaded for the same report and numeric type, so
                    // bindings are compared only among structures of the same kind.
                    List<Rpt_reportelement> glist = FetchReportElementList(Convert.ToInt32(structure.REPORTID), Convert.ToInt32(structure.TYPE));
                    if (element != null)
                    {
                        Rpt_reportelement glistele = glist.FirstOrDefault(p => p.ELEMENTNAME.Equals(element.ELEMENTNAME) && !string.IsNullOrEmpty(p.ELEMENTVALUE) && p.ELEMENTVALUE.Equals(element.ELEMENTVALUE));
                        if (glistele != null)
                        {
                            if (structure.ID == 0 || structure.ID != glistele.STRUCTUREID)
                            {
                                result.Success = false;
                                result.ErrorString = "字段重复绑定！";
                                return result;
                            }
                        }
                    }
                }
                #endregion

                #region 校验分组标题
                // For compound grouping, this collects the non-empty LFZZD and MFZZD values of the
                // report's other structures. Those values are field IDs that are compared with the
                // submitted MFZZD field.
                if (TYPE == "group_fh_title")
                {
                    // When editing, the subquery leaves out the current structure, so its own
                    // earlier grouping value is not counted against it.
                    string sql = "select * from Rpt_reportelement where STRUCTUREID in (select ID from Rpt_reportstructure where REPORTID=" + structure.REPORTID + (structure.ID==0?"":" and ID<>"+structure.ID )+ ") and (ELEMENTNAME = 'LFZZD' OR ELEMENTNAME = 'MFZZD')";
                    List<Rpt_reportelement> glist = _Qy_Dbcontext.Rpt_reportelement.FetchList(sql);                    
                    glist = glist.Where(p=>!string.IsNullOrEmpty(p.ELEMENTVALUE)).ToList();
                    Rpt_reportelement glistele = list.FirstOrDefault(p => p.ELEMENTNAME == "MFZZD");
                    if (glistele != null)
                    {
                        // The element value is read as a Tbl_field ID. A null value converts to 0,
                        // while an empty or non-numeric value throws and is reported through the
                        // catch.
                        Tbl_field groupfield = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(glistele.ELEMENTVALUE));
                        if (groupfield != null)
                        {
                            // A field of TYPE 4 skips the grouping-compatibility checks entirely.
                            if (groupfield.TYPE == 4)
                            {
                                // 时间型
                            }
                            else if (groupfield.ORGKEY == 1)
                            {
                                // An ORGKEY field requires every other grouping value to be this
                                // same field ID. Example: field 30 with others [30, 30] passes,
                                // and [30, 41] gives 1 != 2 and is rejected. With no other
                                // grouping fields, 0 == 0 passes.
                                if (glist.Count(p => p.ELEMENTVALUE == groupfield.ID.ToString()) != glist.Count)
                                {
                                    result.Success = false;
                                    result.ErrorString = "Y方向当存在组织型分组字段时，必须是同一个组织型分组字段，不能再有其他分组字段！";
                                    return result;
                                }
                            }
                            else if (groupfield.DICTYPEID > 0)
                            {
                                // A dictionary field is rejected if any other grouping field in
                                // the report is an ORGKEY field. Fields that are neither TYPE 4,
                                // ORGKEY nor dictionary pass with no check.
                                foreach (var item in glist)
                                {
                                    if (string.IsNullOrEmpty(item.ELEMENTVALUE)) continue;
                                    Tbl_field grpfdi = _Qy_Dbcontext.Tbl_field.Fetch(Convert.ToInt32(item.ELEMENTVALUE));
                                    if (grpfdi != null && grpfdi.ORGKEY == 1)
                                    {
                                        result.Success = false;
                                        result.ErrorString = "Y方向当存在组织型分组字段时，必须是同一个组织型分组字段，不能再有其他分组字段！";
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                    
                }
                #endregion

                #region 保存
                // Editing updates the row and stamps EDITTIME. The structure's own ID is copied
                // into r.ID because the next block always takes structure.ID from r.ID.
                if (structure.ID > 0)
                {
                    structure.EDITTIME = DateTime.Now;
                    r = _Qy_Dbcontext.Rpt_reportstructure.Update(structure);
                    r.ID = structure.ID.ToInt();
                }
                else
                {
                    // A new structure is stamped with the current session user and ADDTIME, and
                    // the ID from the insert result becomes its ID.
                    structure.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                    structure.ADDTIME = DateTime.Now;
                    r = _Qy_Dbcontext.Rpt_reportstructure.Insert(structure);
                }

                if (r.Success)
                {
                    // After this step both paths hold the saved structure ID, which links the
                    // element rows saved below.
                    structure.ID = r.ID;
                    foreach (Rpt_reportelement one in list)
                    {
                        // Looking up an existing row by STRUCTUREID and ELEMENTNAME lets a re-save
                        // update that row instead of adding a duplicate. Stored elements whose
                        // names are absent from the new list are left untouched.
                        if (structure.ID > 0)
                        {
                            Rpt_reportelement element = _Qy_Dbcontext.Rpt_reportelement.Fetch(new Rpt_reportelement()
                            {
                                STRUCTUREID = structure.ID.ToInt(),
                                ELEMENTNAME = one.ELEMENTNAME
                            });
                            if (element != null)
                            {
                                one.ID = element.ID;
                            }
                        }

                        if (one.ID > 0)
                        {
                            one.EDITTIME = DateTime.Now;
                            r = _Qy_Dbcontext.Rpt_reportelement.Update(one);
                        }
                        else
                        {
                            // Only new element rows are given the structure link, the user, and
                            // both timestamps.
                            one.STRUCTUREID = structure.ID.ToInt();
                            one.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                            one.ADDTIME = DateTime.Now;
                            one.EDITTIME = DateTime.Now;
                            r = _Qy_Dbcontext.Rpt_reportelement.Insert(one);
                        }

                        // Saving stops at the first failed element. The structure and any elements
                        // saved before it stay saved, and the failure reaches the result through
                        // r.
                        if (!r.Success)
                        {
                            break;
                        }
                        
                    }
                } 
                #endregion

                #region 返回结果
                // The result mirrors the last operation. With no elements, that is the structure
                // save itself.
                result.Success = r.Success;
                result.ErrorString = r.ResultString;
                if (r.Success)
                {
                    // TYPE 14 also creates a database procedure. This runs after the structure and
                    // elements have been saved, so any rejection below still leaves those rows
                    // stored.
                    if (structure.TYPE == 14)
                    {
                        // A count of 5 means the form_extendpro branch built the list, so index 0
                        // is PKZGCMC and index 3 is PKZGCT. Any other count takes the else path,
                        // which sets Success to false but still falls through to set Data.
                        if (list.Count == 5)
                        {
                            string PKZGCMC = list[0].ELEMENTVALUE;
                            string PKZGCT = list[3].ELEMENTVALUE;
                            // The name is quoted as a MySQL identifier, with embedded backticks
                            // doubled. For example, a`b becomes `a``b`.
                            string procName = "`" + (PKZGCMC ?? "").Replace("`", "``") + "`";

                            #region // 拼接处理过程

                            

                            if (string.IsNullOrEmpty(PKZGCMC))
                            {
                                result.Success = false;
                                result.ErrorString = "扩展过程名称不能为空！";
                                return result;
                            }
                            if (string.IsNullOrEmpty(PKZGCT))
                            {
                                result.Success = false;
                                result.ErrorString = "扩展过程体不能为空！";
                                return result;
                            }
                            // The match is on the lowercased body anywhere in the text, so a word
                            // such as "deleted" in a column name also rejects the body.
                            if (PKZGCT.ToLower().IndexOf("delete") > -1)
                            {
                                result.Success = false;
                                result.ErrorString = "扩展过程体中不能包含delete关键字！";
                                return result;
                            }
                            // Each whitespace character is replaced by exactly one space, so the
                            // positions in lowerct line up with the positions in PKZGCT.ToLower(),
                            // and the Substring below can use indexes found in lowerct.
                            string lowerct = System.Text.RegularExpressions.Regex.Replace(PKZGCT.ToLower(), @"\s", " ");//制表符、换行等空白都按空格查找
                            // Each "update " is followed to its table name, and that table must
                            // exist and belong to the current user. Example: "UPDATE\t t_sales set
                            // a=1" gives index 7, the skip moves start to 8, the next space is at
                            // 15, and tablecode is "t_sales".
                            int index = lowerct.IndexOf("update ");
                            while (index > -1)
                            {
                                index += 7;
                                // start defaults to the text length. If only spaces follow "update
                                // ", IndexOf from the end returns -1 and the body is reported as a
                                // syntax error.
                                int start = PKZGCT.ToLower().Length;
                                for (int i = index; i < PKZGCT.ToLower().Length; i++)
                                {
                                    if (lowerct[i] != ' ')
                                    {
                                        start = i;
                                        break;
                                    }
                                }
                                int end = lowerct.IndexOf(" ", start);
                                // A table name that ends the body with no space after it also
                                // counts as a syntax error.
                                if (end == -1)
                                {
                                    result.Success = false;
                                    result.ErrorString = "扩展过程体语法错误！";
                                    return result;
                                }
                                // The code is taken from lowercased text, so the Tbl_table lookup
                                // always uses a lowercase CODE.
                                string tablecode = PKZGCT.ToLower().Substring(start, end - start);
                                Tbl_table table = _Qy_Dbcontext.Tbl_table.Fetch(new Tbl_table() { CODE = tablecode });
                                if (table == null)
                                {
                                    result.Success = false;
                                    result.ErrorString = "扩展过程体中表【" + tablecode + "】不存在！";
                                    return result;
                                }
                                // Only tables whose USERID equals the current user may be the
                                // target of an update in the body.
                                if (table.USERID != SessionBIZ.FetchCurrUser().ID.ToInt())
                                {
                                    result.Success = false;
                                    result.ErrorString = "扩展过程体无权对表【" + tablecode + "】进行编辑操作！";
                                    return result;
                                }
                                // After skipping "update ", index is at most the text length. When
                                // it is exactly the length, nothing can follow and the loop ends.
                                // Otherwise the search resumes there, and -1 ends the loop.
                                if (index < PKZGCT.ToLower().Length)
                                {
                                    index = lowerct.IndexOf("update ", index);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            //校验通过后再删旧过程
                            r = _Qy_Dbcontext.FetchBaseDbLogic().ExecuteSQLWithResult("drop procedure if exists " + procName);
                            if (!r.Success)
                            {
                                result.Success = false;
                                result.ErrorString = "删除存储过程失败！";
                                return result;
                            }
                            string sql = "";
                            // The body is inserted verbatim inside a labelled block. The text in
                            // and out parameters, strin and result, are available to it, and the
                            // label lets the body leave the block early.
                            sql += "create procedure " + procName + "(in strin text,out result text)\n";
                            sql += "pro_label:begin\n";
                            sql += PKZGCT + "\n";
                            sql += "end\n";

                            r = _Qy_Dbcontext.FetchBaseDbLogic().ExecuteSQLWithResult(sql);

                            if (!r.Success)
                            {
                                result.Success = false;
                                result.ErrorString = "新建存储过程失败！";
                                return result;
                            }
                            #endregion
                        }
                        else
                        {
                            result.Success = false;
                            result.ErrorString = "参数不全";
                        }
                    }

                    // The saved structure ID is returned as a one-item list.
                    result.Data = new List<int>();
                    result.Data.Add(structure.ID.ToInt());
                }
                #endregion
            }
            catch (Exception e)
            {
                // ToString includes the exception type and stack trace along with the message.
                result.Success = false;
                result.ErrorString = e.ToString();
            }
            return result;
        }

        /// <summary>
        /// Handler wrapper: runs FetchKeyList and writes the result as JSON, with dates formatted
        /// to the minute.
        /// </summary>
        public void FetchKeyListHND(HttpContext context)
        {
            Result<object> result = FetchKeyList(context);

            string json = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(json);
        }

        /// <summary>
        /// Returns a key list for the front end, depending on TYPE. RPTID is required and must
        /// resolve to a table through FetchTableByRPTID. Any TYPE other than the two cases still
        /// returns Success with no MSG or KeyList set.
        /// </summary>
        public Result<object> FetchKeyList(HttpContext context)
        {
            Result<object> result = new Result<object>();
            try
            {
                string RPTID = context.Request["RPTID"];
                string TYPE = context.Request["TYPE"];

                if (string.IsNullOrEmpty(RPTID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数RPTID！";
                    return result;
                }

                // A non-numeric RPTID throws here, and the catch below reports it.
                Tbl_table table = this.FetchTableByRPTID(Convert.ToInt32(RPTID));
                if (table == null)
                {
                    result.Success = false;
                    result.ErrorString = "关联的表格不存在！";
                    return result;
                }

                // MSG echoes the TYPE that was handled, so the caller can tell which key list it
                // received.
                switch (TYPE)
                {
                    case "form_fromlist":
                        result.MSG = "form_fromlist";
                        result.KeyList = this.SetTabPageKeyList(Convert.ToInt32(RPTID));
                        break;
                    // For compound grouping, the only key offered is the report's own table, with
                    // its ID as the code.
                    case "group_fh_title":
                        result.MSG = "group_fh_title";
                        result.KeyList = new List<Key>();
                        result.KeyList.Add(new Key()
                        {
                            Name = table.NAME,
                            Code = table.ID.ToString()
                        }); 
                        break;
                }

                result.Success = true;

                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }
        }

        /// <summary>
        /// Handler wrapper: runs FetchReportElem and writes the result as JSON, in the same date
        /// format as FetchKeyListHND.
        /// </summary>
        public void ViewReportElemHND(HttpContext context)
        {
            Result<Rpt_reportelement> result = FetchReportElem(context);

            string json = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            HttpHelper.ResponseJsonWrite(json);
        }

        /// <summary>
        /// Loads one structure by ID together with its elements. It maps the numeric TYPE back to
        /// the strings AddReportElem accepts, plus common_title, complex_title and sum_element for
        /// 1, 2 and 5, which AddReportElem never assigns. For some types it passes the list and
        /// chosen element names to SetReport helpers.
        /// </summary>
        public Result<Rpt_reportelement> FetchReportElem(HttpContext context)
        {
            Result<Rpt_reportelement> result = new Result<Rpt_reportelement>();
            try
            {
                #region 取参数
                string ID = context.Request["ID"];
                if (string.IsNullOrEmpty(ID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int id = ConvertHelper.stringToInt(ID);
                Rpt_reportstructure structure = _Qy_Dbcontext.Rpt_reportstructure.Fetch(id);
                if (structure == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // Elements are filtered by STRUCTUREID only, so every stored element of this
                // structure is returned, whatever its name.
                List<Rpt_reportelement> list = _Qy_Dbcontext.Rpt_reportelement.FetchList(new Rpt_reportelement()
                {
                    STRUCTUREID = structure.ID.ToInt()
                });
                // A TYPE outside 1 to 16 leaves MSG unset, but the call still succeeds with the
                // raw list.
                switch (structure.TYPE.ToInt())
                {
                    case 1:
                        result.MSG = "common_title";
                        break;
                    case 2:
                        result.MSG = "complex_title";
                        SetReportDictypeElement(list, "BZDFLBS");
                        break;
                    case 3:
                        result.MSG = "calcu_title";
                        break;
                    case 4:
                        result.MSG = "query_where";
                        SetReportFieldElement(list, "DBDZD");
                        break;
                    case 5:
                        result.MSG = "sum_element";
                        SetReportFieldElement(list, "EJSZD");
                        SetReportFieldElement(list, "EFZTJZD");
                        break;
                    case 6:
                        result.MSG = "form_field";
                        result.KeyList = this.SetTabPageKeyList(structure.REPORTID.ToInt());
                        SetReportFieldElement(list, "HBDZD");
                        break;
                    case 7:
                        result.MSG = "form_tabpage";
                        break;
                    case 8:
                        result.MSG = "form_col_title";
                        SetReportFieldElement(list, "KBDZD");
                        break;
                    case 9:
                        result.MSG = "form_fromlist";
                        result.KeyList = this.SetTabPageKeyList(structure.REPORTID.ToInt());
                        SetReportFromListElement(list, "JCLBXZ");
                        break;
                    case 10:
                        result.MSG = "group_jh_title";
                        SetReportTableElement(list, "LLYSJB", 0);
                        // SetReportFieldElement returns the grouping field, which decides how LFZZ
                        // is handled. DICTYPEID is checked before ORGKEY, so a field with both
                        // takes the dictionary path.
                        Tbl_field fld = SetReportFieldElement(list, "LFZZD");
                        if (fld != null)
                        {
                            if (fld.DICTYPEID > 0)
                            {
                                SetReportDicElement(list,fld.DICTYPEID.ToInt(), "LFZZ");
                            }
                            else if (fld.ORGKEY == 1)
                            {
                                SetReportOrgElement(list, "LFZZ");
                            }
                        }
                        break;
                    case 11:
                        result.MSG = "group_fh_title";
                        // Unlike type 10, which passes 0, type 11 passes the structure's report ID
                        // to SetReportTableElement.
                        SetReportTableElement(list, "MLYSJB", structure.REPORTID.ToInt());
                        Tbl_field groupfield = SetReportFieldElement(list, "MFZZD");
                        if (groupfield != null)
                        {
                            if (groupfield.DICTYPEID > 0)
                            {
                                SetReportDicElement(list, groupfield.DICTYPEID.ToInt(), "MFZZ");
                            }
                            else if (groupfield.ORGKEY == 1)
                            {
                                SetReportOrgElement(list, "MFZZ");
                            }
                            // For grouping fields other than TYPE 4, MFZFS is blanked, or added
                            // empty if missing, so the returned list always has that entry.
                            // Nothing in this method saves the change.
                            if (groupfield.TYPE != 4)
                            {
                                Rpt_reportelement mf = list.FirstOrDefault(p => p.ELEMENTNAME == "MFZFS");
                                if (mf != null)
                                {
                                    mf.ELEMENTVALUE = "";
                                }
                                else
                                {
                                    list.Add(new Rpt_reportelement()
                                    {
                                        ELEMENTNAME = "MFZFS",
                                        ELEMENTVALUE = ""
                                    });
                                }
                            }
                        }                        
                        // MDDDGXB is handled for every type 11 structure, even when no grouping
                        // field was found.
                        SetReportTableElement(list, "MDDDGXB", 0);
                        break;
                    case 12:
                        result.MSG = "group_sum_element";
                        SetReportFieldElement(list, "NHZZD");
                        break;
                    case 13:
                        result.MSG = "cross_sum_element";
                        SetReportFieldElement(list, "OHZZD");
                        break;
                    case 14:
                        result.MSG = "form_extendpro";
                        break;
                    case 15:
                        result.MSG = "form_extendplugin";
                        break;
                    case 16:
                        result.MSG = "form_mountbutton";
                        break;
                }

                // The report ID is returned as a string in Reserve, alongside the element list in
                // Data.
                result.Reserve = structure.REPORTID.ToInt().ToString();

                result.Success = true;
                result.Data = list;
                return result;
                #endregion
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
                return result;
            }
        }
    }
}

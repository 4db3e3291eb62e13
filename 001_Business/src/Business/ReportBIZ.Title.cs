/*
 * Turns a cross report's structure tree into the flat Key lists used as its titles, where each key
 * points to its parent through PCode = parent Code and carries a filter fragment in Reserve2.
 * Fetch_Title_List walks aggregate (10) and composite (11) structure nodes depth-first and expands
 * each one into keys in TempKeyList, taking the items from dictionary codes, departments, months
 * or years, or rows of a source table. BuildTitleDependency then ANDs each ancestor's filter onto
 * its descendants, and BuildCalcuTitle adds calculated titles to the X or Y list.
 * BuildTitleChildCount rewrites Type into "detail#level#count", so BuildCalcuTitle has to run
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdb;
using Model;
using Dornelor;
using System.Data;
namespace Business
{
    /// <summary>
    /// 统计报表相关处理
    /// </summary>
    public partial class ReportBIZ
    {
        /// <summary>
        /// 生成所有叶子节点
        /// </summary>
        public List<Model.Rpt_reportstructure> Fetch_Leaf_Title_List(Cross_Report cross_report, int pid, int x_or_y)
        {
            List<Model.Rpt_reportstructure> r = new List<Model.Rpt_reportstructure>();
            // Only structure nodes of TYPE 3, 10 or 11 count as titles; children of any other type
            // are neither returned nor descended into.
            List<Model.Rpt_reportstructure> reportstructures = cross_report.All_Structure_List.Where(p => p.PID == pid && (p.TYPE == 3 || p.TYPE == 10 || p.TYPE == 11)).ToList();
            foreach (Model.Rpt_reportstructure child_structure in reportstructures)
            {

                // A node is a leaf when it has no title-type children; otherwise its leaves
                // replace it. Example: node 1 with children 2 (no children) and 3 (children 4, 5)
                // yields 2, 4, 5.
                int child_count = cross_report.All_Structure_List.Count(p => p.PID == child_structure.ID.ToInt() && (p.TYPE == 3 || p.TYPE == 10 || p.TYPE == 11));
                if (child_count == 0)
                {
                    r.Add(child_structure);
                }
                else
                {

                    List<Model.Rpt_reportstructure> children = Fetch_Leaf_Title_List(cross_report, child_structure.ID.ToInt(), x_or_y);
                    foreach (Model.Rpt_reportstructure child in children)
                    {
                        r.Add(child);
                    }              
                }
            }
            return r;
        }
        /// <summary>
        /// 生成所有标题层次关系
        /// </summary>
        public List<Model.Rpt_reportstructure> Fetch_Structure_Title_List(Cross_Report cross_report, int pid, int x_or_y)
        {
            List<Model.Rpt_reportstructure> r = new List<Model.Rpt_reportstructure>();
            List<Model.Rpt_reportstructure> reportstructures = cross_report.All_Structure_List.Where(p => p.PID == pid && (p.TYPE == 3 || p.TYPE == 10 || p.TYPE == 11)).ToList();
            foreach (Model.Rpt_reportstructure child_structure in reportstructures)
            {
             

                // Each node is added before its descendants, giving a depth-first pre-order list;
                // for the tree above this is 2, 3, 4, 5.
                r.Add(child_structure);

                List<Model.Rpt_reportstructure> children = Fetch_Structure_Title_List(cross_report, child_structure.ID.ToInt(), x_or_y);
                foreach (Model.Rpt_reportstructure child in children)
                {
                    r.Add(child);
                }
                
            }
            return r;
        }

        public void BuildCalcuTitle(Model.Cross_Report cross_report, int x_or_y)
        {
            // The chosen list belongs to cross_report and is edited in place, so later steps see
            // the inserted keys.
            List<Key> title_list = x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List;
            foreach (Model.CALCU_TITLE calcu_title in cross_report.Calcu_Title_List)
            {
                // The calculated title is matched by ID to its structure node, and that node's PID
                // identifies the title it sits under.
                Model.Rpt_reportstructure calcu_structure = cross_report.All_Structure_List.FirstOrDefault(p => p.ID == calcu_title.ID);
                if (x_or_y == 1)
                {
                    // On the X side, siblings are keys whose PCode equals the parent structure ID
                    // as text; if the parent has no keys, the calculated title is skipped.
                    List<Key> keys = title_list.Where(p => p.PCode == calcu_structure.PID.ToInt().ToString()).ToList();
                    if (keys.Count > 0)
                    {
                        Key first_key = keys[0];
                        Key last_key = keys[keys.Count - 1];
                        Key calcu_key = new Key();
                        calcu_key.Name = calcu_title.NAME;
                        calcu_key.Code = calcu_title.ID.ToInt().ToString();
                        calcu_key.PCode = calcu_structure.PID.ToInt().ToString();
                        // first_key.Type must still be a plain level number; after
                        // BuildTitleChildCount has made it "detail#…", Convert.ToInt32 throws.
                        int type =Convert.ToInt32( first_key.Type);
                        calcu_key.Type = "calcu#"+type+"#0";
                        calcu_key.Reserve1 = calcu_title.ID.ToInt();
                        calcu_key.Reserve2 = calcu_title.EXP;
                        // A title with an expression goes to the front of the whole list; one
                        // without goes right after the last sibling. Example: [A(P5), B(P5),
                        // C(P6)] with parent 5 becomes [A, B, calc, C].
                        if (!string.IsNullOrEmpty(calcu_title.EXP))
                        {
                            title_list.Insert(0, calcu_key);
                        }
                        else
                        {
                            for (int i = 0; i < title_list.Count; i++)
                            {
                                if (title_list[i].Code == last_key.Code)
                                {
                                    // Adding at the end and inserting at i + 1 give the same
                                    // position; the search stops at the first key whose Code
                                    // matches.
                                    if (i == title_list.Count - 1)
                                    {
                                        title_list.Add(calcu_key);
                                    }
                                    else
                                    {
                                        title_list.Insert(i + 1, calcu_key);
                                    }
                                    break;
                                }
                            }
                        }
                    }

                }
                else
                {
                    // On the Y side the calculated title is repeated under every key generated
                    // from the parent structure (Reserve1 holds the structure ID). Each copy is
                    // one level deeper than its parent.
                    List<Key> keys = title_list.Where(p => p.Reserve1 == calcu_structure.PID).ToList();
                    foreach (Key pkey in keys)
                    {
                        Key calcu_key = new Key();
                        calcu_key.Name = calcu_title.NAME;
                        // Example: parent key "7_3" and calculated ID 20 give Code "7_3_20", PCode
                        // "7_3", and Type "calcu#(parent level + 1)#0".
                        calcu_key.Code = pkey.Code + "_" + calcu_title.ID.ToInt().ToString();
                        calcu_key.PCode = pkey.Code;
                        int type = Convert.ToInt32(pkey.Type) + 1;
                        calcu_key.Type = "calcu#" + type.ToString() +"#0";
                        calcu_key.Reserve1 = calcu_title.ID.ToInt();
                        // Reserve2 is copied from the parent key's first existing child with its
                        // value zeroed, e.g. "month_F=3" becomes "month_F=0". This happens only
                        // when the text holds exactly one '='; otherwise Reserve2 stays unset.
                        Key tk = title_list.FirstOrDefault(p => !string.IsNullOrEmpty(p.PCode) && p.PCode.Equals(pkey.Code));
                        if (tk != null)
                        {
                            if (!string.IsNullOrEmpty(tk.Reserve2))
                            {
                                string[] reserve2 = tk.Reserve2.Split('=');
                                if (reserve2.Length == 2)
                                {
                                    calcu_key.Reserve2 = tk.Reserve2.Replace("=" + reserve2[1], "=0");
                                }
                            }

                        }
                        // The copy is appended at the end of the list. Enumeration is not
                        // disturbed because keys was materialised with ToList.
                        title_list.Add(calcu_key);
                    }
                }

            }
        }

        /// <summary>
        /// 按父标题递归查找所有标题项
        /// </summary>
        public void Fetch_Title_List(Cross_Report cross_report, int root_structure_id,int level)
        {
            // Only aggregate (10) and composite (11) nodes are expanded. The level argument is
            // written as text into each key's Type and grows by one per recursion.
            List<Model.Rpt_reportstructure> reportstructures = cross_report.All_Structure_List.Where(p => p.PID == root_structure_id && (p.TYPE == 10 || p.TYPE == 11)).ToList();
            foreach (Model.Rpt_reportstructure child_structure in reportstructures)
            {
                List<Key> temp_title_list = new List<Key>();
                if (child_structure.TYPE == 10)
                {
                    // Every aggregate node must have a matching JH_TITLE; a missing one aborts the
                    // whole build.
                    Model.JH_TITLE jh_temp = cross_report.Jh_Title_List.FirstOrDefault(p => p.ID == child_structure.ID.ToInt());
                    if (jh_temp == null)
                    {
                        throw new Exception("未找到聚合标题 " + child_structure.ID.ToInt());
                    }
                    // An aggregate node yields exactly one key, whose Code is its structure ID.
                    Key main_key = new Key()
                    {
                        Name = jh_temp.NAME,
                        Code = child_structure.ID.ToInt().ToString(),
                        PCode = root_structure_id.ToString(),
                        Type = level.ToString(),
                        Reserve1 = child_structure.ID.ToInt()
                    };

                    Model.Tbl_field jh_field = Fetch_GroupField(child_structure, cross_report);
                    if (jh_field != null)
                    {
                        if (jh_field.DICTYPEID > 0)
                        {
                            // With a dictionary-backed group field, Reserve2 becomes an OR over
                            // the selected codes. For example, field F with codes A and B gives
                            // F='A' OR F='B'. A non-empty GROUP_VALS limits the codes through
                            // QuoteGroupVals.
                            List<Model.Sz_dic> sz_dics = _Qy_Dbcontext.Sz_dic.FetchList("select * from Sz_dic where typeid=" + jh_field.DICTYPEID + (string.IsNullOrEmpty(jh_temp.GROUP_VALS) ? "" : " and code in (" + QuoteGroupVals(jh_temp.GROUP_VALS) + ")") + " order by code asc");
                            foreach (Model.Sz_dic sz_dic in sz_dics)
                            {
                                if (!string.IsNullOrEmpty(main_key.Reserve2))
                                {
                                    main_key.Reserve2 += " OR ";
                                }
                                main_key.Reserve2 += jh_field.CODE + "='" + sz_dic.CODE + "'";
                            }
                        }
                    }
                    temp_title_list.Add(main_key);

                }
                else if (child_structure.TYPE == 11)
                {
                    Model.FH_TITLE fh_temp = cross_report.Fh_Title_List.FirstOrDefault(p => p.ID == child_structure.ID.ToInt());
                    if (fh_temp == null)
                    {
                        throw new Exception("未找到复合标题 " + child_structure.ID.ToInt());
                    }

                    Model.Tbl_table main_table = Fetch_FromTable(child_structure, cross_report);
                    Model.Tbl_field group_field = Fetch_GroupField(child_structure, cross_report);
                    // Three group-field kinds enumerate their own items: dictionary, department
                    // key (ORGKEY 1) and TYPE 4 (month or year). Anything else, including no group
                    // field, falls to the source-table branch.
                    if(group_field!=null&&(group_field.DICTYPEID > 0||group_field.ORGKEY==1||group_field.TYPE==4))
                    {
                        if (group_field != null)
                        {
                            if (group_field.DICTYPEID > 0)
                            {
                                if(!string.IsNullOrEmpty(fh_temp.GROUP_VALS))
                                {
                                    // GROUP_VALS is rewritten in place as a quoted list, so
                                    // "a,b'c" becomes "'a','b''c'", and the new text stays on the
                                    // FH_TITLE held by cross_report.
                                    string types = string.Empty;
                                    string[] items = fh_temp.GROUP_VALS.Split(',');
                                    foreach (string item in items)
                                    {
                                        if (!string.IsNullOrEmpty(types))
                                        {
                                            types += ",";
                                        }
                                        types += "'" + item.Replace("'", "''") + "'";
                                    }
                                    fh_temp.GROUP_VALS = types;
                                }
                                // The query sorts by code, then OrderBy puts the items back in
                                // GROUP_VALS order by matching each quoted code. When GROUP_VALS
                                // is empty, every index is -1, and the stable sort keeps the code
                                // order.
                                List<Model.Sz_dic> sz_dics = _Qy_Dbcontext.Sz_dic.FetchList("select * from Sz_dic where typeid=" + group_field.DICTYPEID + (string.IsNullOrEmpty(fh_temp.GROUP_VALS) ? "" : " and code in (" + fh_temp.GROUP_VALS + ")") + " order by code asc").OrderBy(p => Array.IndexOf(fh_temp.GROUP_VALS.Split(','), "'" + p.CODE.Replace("'", "''") + "'")).ToList();
                                // Parent keys are those already made for the parent structure
                                // (Reserve1 equals this node's PID); the recursion adds them to
                                // TempKeyList before descending. If there are none, a key holding
                                // only the root ID serves as the single parent.
                                List<Key> member_temp_title_list = cross_report.TempKeyList.Where(p => p.Reserve1 == child_structure.PID).ToList();
                                if (member_temp_title_list.Count == 0)
                                {
                                    member_temp_title_list.Add(new Key() { Code = root_structure_id.ToString() });
                                }
                                foreach (Key member_temp_title in member_temp_title_list)
                                {
                                    foreach (Model.Sz_dic sz_dic in sz_dics)
                                    {
                                        Key main_key = new Key();
                                        main_key.Name = sz_dic.NAME;
                                        if (string.IsNullOrEmpty(member_temp_title.PCode))
                                        {
                                            // That root-only key has no PCode, so item codes are
                                            // simply structureId_dicCode.
                                            main_key.Code = child_structure.ID.ToInt().ToString() + "_" + sz_dic.CODE;
                                        }
                                        else
                                        {
                                            //父标题有多项时加父标题编码，各父标题下的编码才不重复
                                            main_key.Code = child_structure.ID.ToInt().ToString() + (member_temp_title_list.Count > 1 ? "_" + member_temp_title.Code : "") + "_" + sz_dic.CODE;
                                        }
                                        main_key.PCode = member_temp_title.Code;
                                        main_key.Type = level.ToString();
                                        main_key.Reserve1 = child_structure.ID.ToInt();
                                        // The per-item filter quotes the dictionary code, e.g.
                                        // F='A'.
                                        main_key.Reserve2 = group_field.CODE + "='" + sz_dic.CODE + "'";
                                        temp_title_list.Add(main_key);
                                    }

                                }
                            }
                            else if (group_field.ORGKEY == 1)
                            {
                                // GROUP_VALS is read as department IDs through JoinGroupIds, so
                                // any non-numeric entry throws before the query runs.
                                List<Model.Org_depart> departs = _Qy_Dbcontext.Org_depart.FetchList("select * from Org_depart where pid>=-1" + (string.IsNullOrEmpty(fh_temp.GROUP_VALS) ? "" : " and id in (" + JoinGroupIds(fh_temp.GROUP_VALS) + ")") + " order by code asc");
                                List<Key> keys = new List<Key>();
                                if (departs.Count > 0)
                                {
                                    // The smallest PID in the selection is passed, with level - 1,
                                    // to _OrgBIZ.FetchDepartListByLevel as the starting parent.
                                    int min_pid = departs.Min(p => p.PID.ToInt());
                                    List<Model.Org_depart> depart_records = _OrgBIZ.FetchDepartListByLevel(departs, min_pid, level - 1, 0);
                                    foreach (Model.Org_depart depart_record in depart_records)
                                    {
                                        Key main_key = new Key();
                                        main_key.Name = depart_record.NAME;
                                        main_key.Code = child_structure.ID.ToInt().ToString() + "_" + depart_record.ID;
                                        // Departments with PID 0 hang directly under the root; the
                                        // others under "root_PID", e.g. root 5 and PID 12 give
                                        // "5_12".
                                        main_key.PCode = root_structure_id.ToString() + (depart_record.PID == 0 ? "" : "_" + depart_record.PID);
                                        main_key.Type = level.ToString();
                                        main_key.Reserve1 = child_structure.ID.ToInt();
                                        // Department filters are unquoted numbers, e.g. F=12.
                                        main_key.Reserve2 = group_field.CODE + "=" + depart_record.ID;
                                        keys.Add(main_key);
                                    }
                                    temp_title_list.AddRange(keys);
                                }
                            }
                            else if (group_field.TYPE == 4)
                            {
                                List<Key> keys = new List<Key>();
                                // GROUP_TYPE 1 gives twelve fixed items with codes structureId_1
                                // to structureId_12 and filters "month_F=i"; any other value gives
                                // years.
                                if (fh_temp.GROUP_TYPE == 1)
                                {
                                    for (int i = 1; i < 13; i++)
                                    {
                                        Key main_key = new Key();
                                        main_key.Name = i + "月";
                                        main_key.Code = child_structure.ID.ToInt().ToString() + "_" + i;
                                        main_key.PCode = root_structure_id.ToString();
                                        main_key.Type = level.ToString();
                                        main_key.Reserve1 = child_structure.ID.ToInt();
                                        main_key.Reserve2 = "month_" + group_field.CODE + "=" + i;
                                        keys.Add(main_key);
                                    }
                                }
                                else
                                {
                                    //年
                                    object obj_min=_Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select min(year(" + group_field.CODE + ")) from " + cross_report.Tbl_Table.CODE);
                                    object obj_max = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select max(year(" + group_field.CODE + ")) from " + cross_report.Tbl_Table.CODE);
                                    // The year range comes from the report table's data, e.g. min
                                    // 2019 and max 2021 give three keys. A null or empty minimum
                                    // yields no year keys.
                                    if (obj_min != null && !string.IsNullOrEmpty(obj_min.ToString()))
                                    {
                                        int min = Convert.ToInt32(obj_min);
                                        int max = Convert.ToInt32(obj_max);
                                        for (int i = min; i <= max; i++)
                                        {
                                            Key main_key = new Key();
                                            main_key.Name = i + "年";
                                            main_key.Code = child_structure.ID.ToInt().ToString() + "_" + i;
                                            main_key.PCode = root_structure_id.ToString();
                                            main_key.Type = level.ToString();
                                            main_key.Reserve1 = child_structure.ID.ToInt();
                                            main_key.Reserve2 = "year_" + group_field.CODE + "=" + i;
                                            keys.Add(main_key);
                                        }
                                    }
                                   
                                }
                                temp_title_list.AddRange(keys);
                            }
                        }
                    }
                    else{
                        // Without a usable group field, items are the rows of the node's source
                        // table.
                        string main_name = "";
                        ///找到要素中维度要素或者日期时间要素或者文字要素名称
                        List<Model.Tbl_field> fields = _Qy_Dbcontext.Tbl_field.FetchList(new Model.Tbl_field()
                        {
                            TABLEID = main_table.ID.ToInt()
                        });
                        // The source table must define fields; a table without any aborts the
                        // build.
                        if (fields.Count == 0)
                        {
                            throw new Exception("复合标题对应的来源数据表未定义字段");
                        }
                        // The first TYPE 3 field by SORT, then ID, supplies the item names;
                        // otherwise the first field in list order is used.
                        Model.Tbl_field main_field = fields.OrderBy(p => p.SORT.ToInt()).ThenBy(p => p.ID).Where(p => p.TYPE == 3).FirstOrDefault();
                        if (main_field != null)
                        {
                            main_name = main_field.CODE;
                        }
                        else
                        {
                            main_name = fields.FirstOrDefault().CODE;
                        }
                        ///找到父标题的表名
                        Model.Rpt_reportstructure pstructure = cross_report.All_Structure_List.FirstOrDefault(p => p.ID == root_structure_id);
                        // The parent structure must exist in All_Structure_List, because its
                        // source table decides how rows link to parent items.
                        if (pstructure == null)
                        {
                            throw new Exception("复合标题对应的父标题");
                        }
                        string parent_field_name = "";
                        string child_field_name = "";
                        int rel_mode = 0;
                        Model.Tbl_table rel_table = new Model.Tbl_table();
                        // Without a parent table, no link field is set and every row hangs
                        // directly under the root ID.
                        Model.Tbl_table ptable = Fetch_FromTable(pstructure, cross_report);
                        if (ptable != null)
                        {
                            // A direct link is a field of this table that references the parent
                            // table. Without one, the relation table named by RELATION_TABLEID
                            // must hold one field referencing each table, or the build throws.
                            Model.Tbl_field pfield = fields.FirstOrDefault(p => p.FTABLEID == ptable.ID);
                            if (pfield == null)
                            {
                                rel_table = _Qy_Dbcontext.Tbl_table.Fetch(fh_temp.RELATION_TABLEID);
                                if (rel_table == null)
                                {
                                    throw new Exception("复合标题与父级复合标题未建立任何关联关系");
                                }
                                Model.Tbl_field cfield = _Qy_Dbcontext.Tbl_field.Fetch(new Model.Tbl_field()
                                {
                                    TABLEID = rel_table.ID.ToInt(),
                                    FTABLEID = main_table.ID.ToInt()
                                });
                                if (cfield == null)
                                {
                                    throw new Exception("复合标题在关系表中未找到对应c字段");
                                }
                                Model.Tbl_field pcfield = _Qy_Dbcontext.Tbl_field.Fetch(new Model.Tbl_field()
                                {
                                    TABLEID = rel_table.ID.ToInt(),
                                    FTABLEID = ptable.ID.ToInt()
                                });
                                if (pcfield == null)
                                {
                                    throw new Exception("复合标题在关系表中未找到对应p字段");
                                }
                                child_field_name = cfield.CODE;
                                parent_field_name = pcfield.CODE;
                                rel_mode = 1;
                            }
                            else
                            {
                                parent_field_name = pfield.CODE;
                            }
                        }
   
                        string sql = string.Empty;
                        if (rel_mode == 0)
                        {
                            // Direct mode selects ID, the name column and, if present, the parent
                            // link column from the source table aliased t.
                            sql = "select t.ID,t." + main_name + (string.IsNullOrEmpty(parent_field_name) ? "" : ",t." + parent_field_name) + " from " + main_table.CODE + " t";
                        }
                        else
                        {
                            // Relation mode reads distinct child/parent ID pairs from the relation
                            // table, joining both tables on their ID columns.
                            sql = "select distinct t.ID as t_ID,t." + main_name + " as t_" + main_name + ",p.ID as p_ID from " + rel_table.CODE + " m left join " + main_table.CODE + " t on m." + child_field_name + "=t.ID " +
                                " left join " + ptable.CODE + " p on m." + parent_field_name + "=p.ID";
                        }
                        // Both queries join org_user on t.adduserid so that the data-scope
                        // condition from _OrgBIZ can filter rows by the adding user.
                        sql += " left join org_user u on t.adduserid=u.id";
                        sql = sql + " where " + _OrgBIZ.GetDataScopeWhere();

                        DataTable dtable = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataTable(sql);
                        foreach (DataRow row in dtable.Rows)
                        {
                            Key main_key = new Key();
                            if (rel_mode == 0)
                            {
                                main_key.Name = row[main_name].ToString();
                                main_key.Code = child_structure.ID.ToInt().ToString() + "_" + row["ID"];
                                // PCode repeats the parent structure's own "structureId_rowId"
                                // pattern so that rows link to the right parent item. Example:
                                // root 5 with parent value 12 gives "5_12".
                                main_key.PCode = root_structure_id.ToString() + (string.IsNullOrEmpty(parent_field_name) ? "" : "_" + row[parent_field_name]);
                                // Reserve2 is set only when a group field exists; otherwise
                                // BuildTitleDependency supplies only the ancestors' filters.
                                if (group_field!=null)
                                {
                                    main_key.Reserve2 = group_field.CODE + "=" + row["ID"];
                                }
                            }
                            else
                            {
                                main_key.Name = row["t_" + main_name].ToString();
                                // Each parent/child pair gets its own key, e.g. "7_12_30" under
                                // "5_12", so a child shared by several parents stays unique.
                                main_key.Code = child_structure.ID.ToInt().ToString() + "_" + row["p_ID"] + "_" + row["t_ID"];
                                main_key.PCode = root_structure_id.ToString() + "_" + row["p_ID"];
                                if (group_field != null)
                                {
                                    main_key.Reserve2 = group_field.CODE + "=" + row["t_ID"];
                                }
                            }
                            main_key.Type = level.ToString();
                            main_key.Reserve1 = child_structure.ID.ToInt();
                            temp_title_list.Add(main_key);
                        }
                    }                

                }
                // Keys go into TempKeyList before recursing, so the child structures can find them
                // as parents.
                foreach (Key main_key in temp_title_list)
                {
                    cross_report.TempKeyList.Add(main_key);
                }

                // The child node is expanded one level deeper.
                Fetch_Title_List(cross_report, child_structure.ID.ToInt(), level + 1);

            }

        }

        public void BuildTitleDependency(Cross_Report cross_report,string rootcode, int x_or_y)
        {
            List<Key> title_list = x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List;
            // Children are keys whose PCode equals rootcode; the first call passes the top-level
            // code.
            List<Key> child_keys = title_list.Where(p => p.PCode == rootcode).ToList();
            foreach (Key key in child_keys)
            {
                Key pkey = title_list.FirstOrDefault(p => p.Code == key.PCode);
                if (pkey != null)
                {
                    // The parent's already-combined filter is appended. Because parents are
                    // handled before their children, each key ends up with its whole ancestor
                    // chain. Example: parent "F='A'" and child "G=3" give "G=3 AND F='A'".
                    if (!string.IsNullOrEmpty(pkey.Reserve2))
                    {
                        if (!string.IsNullOrEmpty(key.Reserve2))
                        {
                            key.Reserve2 += " AND ";
                        }
                        key.Reserve2 += pkey.Reserve2;
                    }
                }
                // The recursion descends only after the key's own Reserve2 is final.
                BuildTitleDependency(cross_report, key.Code, x_or_y);
            }
        }

        public void BuildTitleChildCount(Model.Cross_Report cross_report, string rootcode, int x_or_y)
        {
            List<Key> title_list = x_or_y == 1 ? cross_report.X_Title_List : cross_report.Y_Title_List;
            List<Key> child_keys = title_list.Where(p => p.PCode == rootcode).ToList();
            foreach (Key key in child_keys)
            {
                // Calculated keys already carry "calcu#level#0" and keep it.
                if (key.Type.IndexOf("calcu") == -1)
                {
                    // Type becomes "detail#level#count", with the count taken from GETChildCount
                    // for this key's code. A second pass would prefix an already rewritten Type.
                    key.Type = "detail#" + key.Type+ "#"+GETChildCount(cross_report, key.Code, x_or_y);                                      
                }
                BuildTitleChildCount(cross_report, key.Code, x_or_y);
            }
        }

        private static string QuoteGroupVals(string group_vals)
        {
            // Each entry is trimmed, stripped of one pair of enclosing quotes with doubled quotes
            // undone, then re-escaped and quoted. For example, "a, 'b', c'd" gives
            // "'a','b','c''d'", and already quoted input comes out unchanged.
            return string.Join(",", group_vals.Split(',')
                .Select(p => p.Trim())
                .Select(p => p.Length >= 2 && p.StartsWith("'") && p.EndsWith("'") ? p.Substring(1, p.Length - 2).Replace("''", "'") : p)
                .Select(p => "'" + p.Replace("'", "''") + "'")
                .ToArray());
        }

        private static string JoinGroupIds(string group_vals)
        {
            // Each entry is trimmed, stripped of quotes and parsed as a long, so " '007'" becomes
            // "7". Non-numeric entries throw a FormatException and values out of range throw an
            // OverflowException.
            return string.Join(",", group_vals.Split(',')
                .Select(p => long.Parse(p.Trim().Trim('\'')).ToString())
                .ToArray());
        }
    }
}

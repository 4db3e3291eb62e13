/*
 * Gathers everything one cross report works from into a single object. It holds the report and
 * table definitions and the filter as both a clause and an NHashtable. It also holds the X and Y
 * root structures with their leaf and title lists, the title, sum and calculated-title lists, the
 * per-region data sets and the resulting DataTable.
 */
using System.Collections.Generic;
using Dornelor;
using System.Data;

namespace Model
{
    public class Cross_Report
    {
        public Rpt_report Rpt_Report { set; get; }

        public Tbl_table Tbl_Table { set; get; }

        public string WhereClause { set; get; }

        public NHashtable WhereHashtable { set; get; }

        public Rpt_reportstructure X_Root { set; get; }

        public Rpt_reportstructure Y_Root { set; get; }

        public List<Rpt_reportstructure> All_Structure_List { set; get; }

        public List<JH_TITLE> Jh_Title_List { set; get; }

        public List<FH_TITLE> Fh_Title_List { set; get; }

        public List<SUM_ELEM> Sum_Elem_List { set; get; }

        public List<CALCU_TITLE> Calcu_Title_List { set; get; }

        public List<Rpt_reportstructure> X_Leaf_Title_List { set; get; }

        public List<Rpt_reportstructure> Y_Leaf_Title_List { set; get; }

        public List<Key> X_Title_List { set; get; }

        public List<Key> Y_Title_List { set; get; }
        
        public List<Key> TempKeyList { set; get; }

        public List<REGION_DS> Region_Ds_List { set; get; }

        public DataTable DataSource { set; get; }

        public Cross_Report() 
        {
            // Only TempKeyList is created here, so every other list and reference starts null
            // until it is assigned.
            TempKeyList = new List<Key>();
        }
    }
}

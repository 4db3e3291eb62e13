/*
 * Extends a report record with four extra text properties, set by the caller after construction
 * and null until then, so one object carries both the copied report fields and related display
 * values.
 */
using Model;
using Business;

namespace Business
{
    public class Rpt_report_EX : Rpt_report
    {
        /// <summary>
        /// Copies the listed properties one by one from the given report, so a null argument throws
        /// NullReferenceException at the first read.
        /// </summary>
        public Rpt_report_EX(Rpt_report rpt_Report)
        {
            ID = rpt_Report.ID;
            NAME = rpt_Report.NAME;
            CODE = rpt_Report.CODE;
            TYPE = rpt_Report.TYPE;
            SORT = rpt_Report.SORT;
            NOTE = rpt_Report.NOTE;
            MGROUPLAYOUT = rpt_Report.MGROUPLAYOUT;
            GROUPWHEREFIELDID = rpt_Report.GROUPWHEREFIELDID;
            TABLEID = rpt_Report.TABLEID;
            DSFIELDIDS = rpt_Report.DSFIELDIDS;
            FGROUPWHEREFIELDID = rpt_Report.FGROUPWHEREFIELDID;
            ADDTIME = rpt_Report.ADDTIME;
            EDITTIME = rpt_Report.EDITTIME;
            USERID = rpt_Report.USERID;
            GUID = rpt_Report.GUID;
        }

        public string TYPE_TEXT { get; set; }

        public string APPNAME { get; set; }

        public string TABLE_CODE { get; set; }

        public string TABLE_NAME { get; set; }
    }
}

/*
 * Builds a downloadable Excel import template for a data table and looks up report elements stored
 * in the database. Down_IMPTL resolves the table from the report ID in the request and finds that
 * table's type 1 report. It turns each of that report's HBDZD fields into a text column, writes
 * one blank row to an .xlsx file under ~/Affix/file/ and streams the file back. The private
 * helpers query Rpt_report and Rpt_reportelement through the shared _Qy_Dbcontext by table ID,
 * report type or structure type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using System.Web;
using Dornelor;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;

namespace Business
{
    public partial class ReportBIZ
    {
        public Qy_Dbcontext _Qy_Dbcontext = new Qy_Dbcontext("fyydbconn");

        public OrgBIZ _OrgBIZ = new OrgBIZ();
        public AffixBIZ _AffixBIZ = new AffixBIZ();
        public SettingBIZ _SettingBIZ = new SettingBIZ();

        public int _PageSize = 20;
        /// <summary>
        /// 导入导出模板
        /// </summary>
        /// <param name="context"></param>
        public void Down_IMPTL(HttpContext context)
        {
            // A missing or empty RPTID ends the request with nothing written, and a non-numeric
            // one makes Convert.ToInt32 throw in the lookup below.
            string rptID = context.Request["RPTID"];
            if (string.IsNullOrEmpty(rptID))
            {
                return;
            }

            DataTable tempDt = new DataTable();

            Tbl_table currentTable = FetchTableByRPTID(Convert.ToInt32(rptID));
            if (currentTable == null)
            {
                return;
            }

            // The columns come from the table's TYPE = 1 report, not from the report named in
            // RPTID, and without such a report no file is produced.
            Rpt_report hbdzdReport = _Qy_Dbcontext.Rpt_report.Fetch("select * from Rpt_report where TYPE = 1 and TABLEID = " + Dornelor.ConvertExt.ToInt(currentTable.ID));
            if (hbdzdReport == null)
            {
                return;
            }
            List<Tbl_field> fieldList = FetchFieldListByRPTID(Dornelor.ConvertExt.ToInt(hbdzdReport.ID), "HBDZD");

            foreach (Tbl_field field in fieldList)
            {
                // Each header joins the field's NAME and CODE with an underscore, so NAME Amount
                // and CODE AMT give Amount_AMT.
                tempDt.Columns.Add(field.NAME + "_" + field.CODE, typeof(string));
            }

            DataRow tempDr = tempDt.NewRow();
            // One empty row is added under the header, and the download below runs only when
            // DataTableToExcel returns more than zero.
            tempDt.Rows.Add(tempDr);

            //导出的文件名
            string fileName = currentTable.NAME + "导入模板.xlsx";
            string path = context.Server.MapPath("~/Affix/file/") + fileName;
            ExcelHelper excelHelper = new ExcelHelper(path);

            int rowCount = excelHelper.DataTableToExcel(tempDt, currentTable.NAME, true);
            if (rowCount > 0)
            {
                HttpHelper.DownLoadFile(fileName, path);
            }

        }

        private Rpt_report FetchReport(int tblID, int rptType)
        {
            return _Qy_Dbcontext.Rpt_report.Fetch("select * from Rpt_report where TABLEID=" + tblID + " and TYPE=" + rptType);
        }

        private Rpt_reportelement FetchReportElement(int tblID, int rptType, int fieldID, string elementName)
        {
            Rpt_reportelement eModel;
            Rpt_reportelement model = new Rpt_reportelement();

            Rpt_report report = FetchReport(tblID, rptType);
            if (report == null)
            {
                return null;
            };

            List<Rpt_reportelement> tempReportEleList = _Qy_Dbcontext.Rpt_reportelement.FetchList("select * from Rpt_reportelement where STRUCTUREID in (select ID from Rpt_reportstructure where REPORTID = " + report.ID + ")");

            // This is the element that binds fieldID: its ELEMENTNAME contains BDZD and its value
            // as text equals the ID. The first match wins.
            eModel = tempReportEleList.FirstOrDefault(p => p.ELEMENTNAME.Contains("BDZD") && Dornelor.ConvertExt.ToStringEx(p.ELEMENTVALUE) == fieldID.ToString());

            if (eModel == null)
            {
                return null;
            }


            // The result is the element named elementName in the same structure as that binding
            // element, or null if there is none.
            model = tempReportEleList.FirstOrDefault(p => p.STRUCTUREID == Dornelor.ConvertExt.ToInt(eModel.STRUCTUREID) && p.ELEMENTNAME == elementName);

            if (model == null)
            {
                return null;
            }

            return model;
        }

        private List<Rpt_reportelement> FetchReportElementList(int reportID, int structureType)
        {
            // Unlike FetchReportElement, which searches every structure of the report, this lookup
            // keeps only structures of the given TYPE.
            string sql = "select * from rpt_reportelement where STRUCTUREID in (select id from  rpt_reportstructure where REPORTID = " + reportID + " and TYPE = " + structureType + ")";
            return _Qy_Dbcontext.Rpt_reportelement.FetchList(sql);
        }
    }
}

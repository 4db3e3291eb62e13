namespace sysavio.biz.report
{
    public partial class reportpreview
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.SELBOX selbox1;
    }
}

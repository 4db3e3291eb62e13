namespace sysavio.biz.report
{
    public partial class reportdesign
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.SELBOX selbox1;
        protected global::sysavio.uc.DELBOX delbox1;
    }
}

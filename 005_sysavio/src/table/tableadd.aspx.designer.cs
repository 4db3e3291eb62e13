namespace sysavio.biz.table
{
    public partial class tableadd
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.SELBOX selbox1;
    }
}

namespace sysavio.biz.flow
{
    public partial class nodeadd
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.SELBOX selbox1;
    }
}

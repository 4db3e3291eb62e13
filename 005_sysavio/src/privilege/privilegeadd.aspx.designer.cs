namespace sysavio.biz.privilege
{
    public partial class privilegeadd
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.SELBOX selbox1;
    }
}

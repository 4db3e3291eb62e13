namespace sysavio.biz.privilege
{
    public partial class rolelist
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.DELBOX delbox1;
    }
}

namespace sysavio.biz.privilege
{
    public partial class privilegetree
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.DELBOX delbox1;
    }
}

namespace sysavio.biz.setting
{
    public partial class syncapplist
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.DELBOX delbox1;
    }
}

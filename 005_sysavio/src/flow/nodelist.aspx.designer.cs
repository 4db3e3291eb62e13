namespace sysavio.biz.flow
{
    public partial class nodelist
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.DELBOX delbox1;
    }
}

namespace sysavio.biz.depart
{
    public partial class usertree
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.DELBOX delbox1;
    }
}

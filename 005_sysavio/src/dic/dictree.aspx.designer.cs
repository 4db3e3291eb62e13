namespace sysavio.biz.dic
{
    public partial class dictree
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.DELBOX delbox1;
    }
}

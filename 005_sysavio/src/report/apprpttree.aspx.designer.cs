namespace sysavio.biz.report
{
    public partial class apprpttree
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::sysavio.uc.DELBOX delbox1;
    }
}

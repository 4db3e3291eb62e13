/*
 * Extends an access log row with a page name. The constructor copies all nine Sz_accesslog
 * properties, and PAGENAME is left for the caller to fill.
 */
namespace Model
{
    public class Sz_accesslog_EX : Sz_accesslog
    {
        public Sz_accesslog_EX(Sz_accesslog sz_accesslog)
        {
            // A null argument throws at this first read.
            this.ID = sz_accesslog.ID;
            this.USERID = sz_accesslog.USERID;
            this.URL = sz_accesslog.URL;
            this.MODULE = sz_accesslog.MODULE;
            this.IP = sz_accesslog.IP;
            this.ADDTIME = sz_accesslog.ADDTIME;
            this.REFER_URL = sz_accesslog.REFER_URL;
            this.THREE_NAVID = sz_accesslog.THREE_NAVID;
            this.FROMSS = sz_accesslog.FROMSS;
        }

        public string PAGENAME { get; set; }
    }
}

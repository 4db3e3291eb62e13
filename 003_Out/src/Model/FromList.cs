/*
 * Links a report id to a tab page id.
 */
namespace Model
{
    public class FromList
    {
        public int RPTID { get; set; }

        public int TABPAGEID { get; set; }

    }
}

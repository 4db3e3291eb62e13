/*
 * Holds one search result. Its edit time is kept as text rather than as a DateTime.
 */
namespace Model
{
    public class SearchItem
    {
        public int ID { get; set; }//记录id
        public string Module { get; set; }//所属模块
        public string Content { get; set; }//搜索内容
        public string EditTime { get; set; }//编辑时间
        public int RPTID { get; set; }//对应表格ID
        public int THREE_NAVID { get; set; }//栏目ID
        
    }
}

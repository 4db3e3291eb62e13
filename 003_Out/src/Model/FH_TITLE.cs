/*
 * Holds one grouping title definition: the source table, group field, a group values string, a
 * related table and a group type.
 */
namespace Model
{
    public class FH_TITLE
    {
        public int ID { get; set; }

        public int FROM_TABLEID { get; set; }

        public int GROUP_FIELDID { get; set; }

        public string GROUP_VALS { get; set; }

        public int RELATION_TABLEID { get; set; }

        public int GROUP_TYPE { get; set; }
    }
}

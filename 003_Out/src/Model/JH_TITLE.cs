/*
 * Holds a named grouping title: its source table, its group field and a string of group values.
 */
namespace Model
{
    public class JH_TITLE
    {
        public int ID { get; set; }

        public string NAME { get; set; }

        public int FROM_TABLEID { get; set; }

        public int GROUP_FIELDID { get; set; }

        public string GROUP_VALS { get; set; }
    }
}

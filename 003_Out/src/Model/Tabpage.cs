/*
 * Holds one tab page's id, name and sort order.
 */
namespace Model
{
    public class Tabpage
    {
        public int ID { get; set; }

        public string NAME { get; set; }

        public int SORT { get; set; }

    }
}

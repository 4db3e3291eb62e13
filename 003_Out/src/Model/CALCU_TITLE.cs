/*
 * Holds one calculated title: its name, a type code, an expression string and a sort order.
 */
namespace Model
{
    public class CALCU_TITLE
    {
        public int ID { get; set; }
        public string NAME { get; set; }
        public int TYPE { get; set; }
        public string EXP { get; set; }
        public int SORT { get; set; }
    }
}

/*
 * Describes one sum element with a parent id, name, type code and field id.
 */
namespace Model
{
    public class SUM_ELEM
    {
        public int ID { get; set; }

        public int PID { get; set; }

        public string NAME { get; set; }

        public int TYPE { get; set; }

        public int FIELDID { get; set; }
    }
}

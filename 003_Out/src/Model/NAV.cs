/*
 * Describes one navigation entry with an id and PID, a type code, an icon, name, URL, template
 * name and function name.
 */
namespace Model
{
    public class NAV
    {
        public int ID { get; set; }

        public int PID { get; set; }

        public int TYPE { get; set; }

        public string ICON { get; set; }

        public string NAME { get; set; }

        public string URL { get; set; }

        public string TEMPLATENAME { get; set; }

        public string FUNNAME { get; set; }
    }
}

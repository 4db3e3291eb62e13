/*
 * Names an extension plugin and gives its DLL name and a trigger code.
 */
namespace Model
{
    public class ExtendPlugin
    {
        public int ID { get; set; }

        public string NAME { get; set; }

        public string DLLNAME { get; set; }

        public int TRIGGER { get; set; }
    }
}

/*
 * Names an extension procedure by id and name, with a trigger code.
 */
namespace Model
{
    public class ExtendPro
    {
        public int ID { get; set; }

        public string NAME { get; set; }

        public int TRIGGER { get; set; }
    }
}

/*
 * Holds one button record: an integer id plus five string properties that are stored as given.
 */
namespace Model
{
    public class MountButton
    {
        public int ID { get; set; }

        public string RGZANMC { get; set; }

        public string RMBYSXH { get; set; }

        public string RMBWJMC { get; set; }

        public string RMBID { get; set; }

        public string RFUNNAME { get; set; }
    }
}

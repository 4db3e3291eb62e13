/*
 * Describes one displayed column: its field id, code and name, minimum width, an expression, an
 * image flag, a Key list and a sort order.
 */
using System.Collections.Generic;
using Dornelor;

namespace Model
{
    public class ColField
    {
        public int FIELDID { get; set; }
        public string FIELDCODE { get; set; }
        public string FIELDNAME { get; set; }
        public int MINWIDTH { get; set; }
        public string EXP { get; set; }
        public int ISONEIMG { get; set; }
        public List<Key> KEYS { get; set; }
        public int SORT { get; set; }
    }
}

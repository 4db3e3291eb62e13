/*
 * Describes one query input: its field code and name, foreign table id, control type, expression,
 * dictionary type id, Key options and sort order.
 */
using System.Collections.Generic;
using Dornelor;

namespace Model
{
    public class QueryField
    {
        public string FIELDCODE { get; set; }
        public string FIELDNAME { get; set; }
        public int FTABLEID { get; set; }
        public int CONTROLTYPE { get; set; }
        public string EXP { get; set; }
        public int DICTYPEID { get; set; }
        public List<Key> KEYS { get; set; }
        public int SORT { get; set; }
    }
}

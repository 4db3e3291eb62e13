/*
 * Holds the data for one X and Y region: its group fields, a DataTable and the number of decimal
 * places.
 */
using System.Collections.Generic;
using System.Data;

namespace Model
{
    public class REGION_DS
    {
        public int X_ID { get; set; }

        public int Y_ID { get; set; }

        public List<Tbl_field> Y_GROUP_FIELDS { get; set; }

        public DataTable DS { get; set; }

        public int DECIMALS { get; set; }
    }
}

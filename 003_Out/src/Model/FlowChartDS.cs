/*
 * Pairs two FlowNode lists, one for the running flow and one for its history.
 */
using System.Collections.Generic;

namespace Model
{
    public class FlowChartDS
    {
        public List<FlowNode> REALDS { get; set; }

        public List<FlowNode> HISTORYDS { get; set; }
    }
}

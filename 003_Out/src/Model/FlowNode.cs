/*
 * Describes one step shown in a flow: the node name, a status code, an opinion, the actor name, a
 * nullable action time and a Key list.
 */
using System;
using System.Collections.Generic;
using Dornelor;

namespace Model
{
    public class FlowNode
    {
        public string NODENAME { get; set; }

        public int STATUS { get; set; }

        public string OPINION { get; set; }

        public string ACTORNAME { get; set; }

        public DateTime? ACTTIME { get; set; }

        //递交时需要录入的字段信息
        public List<Key> KEYS { get; set; }
    }
}

/*
 * Bundles an Org_role with a Res string and a resource tree list that starts empty.
 */
using System.Collections.Generic;
using Dornelor;

namespace Model
{
    public class Org_role_ex
    {
        public Org_role Org_role { set; get; }

        public string Res;

        public List<fTreeNode> ResourceTree = new List<fTreeNode>();

    }
}

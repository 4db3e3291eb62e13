/*
 * Collects portal data in four lists, each created empty: resource apps, Lastest, visits and size.
 */
using System.Collections.Generic;
using Dornelor;

namespace Model
{
    public class PORTAL_OBJ
    {
        public List<Org_resource> Org_Resource_App_List = new List<Org_resource>();
        public List<TKey> Lastest = new List<TKey>();
        public List<Key> visits = new List<Key>();
        public List<Key> size = new List<Key>();
    }
}

/*
 * A recursive tree node in which children holds nodes of the same type. children stays null until
 * assigned, so code that walks the tree must check it first.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.NghiepVuKho.TruyVanVacXin
{
    public class ObjCapVacxin_TreeBO
    {
        public string title { get; set; }
        public string key { get; set; }
        public bool expanded { get; set; }
        public List<ObjCapVacxin_TreeBO> children { get; set; }
        public short level { get; set; }
        public int id { get; set; }
    }
}

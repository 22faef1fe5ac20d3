/*
 * Page model grouping the over-one rows by locality, two single summary rows, and a regional list.
 */
using System.Collections.Generic;
using Business.CommonBusiness;

namespace Business.CommonBusiness
{
    public class TCTETren1Tuoi_VIEW
    {
        public List<TCTETren1Tuoi> DataDiaPhuong { get; set; }
        public TCTETren1Tuoi DataCong { get; set; }
        public TCTETren1Tuoi DataCongDon { get; set; }
        public List<TCTETren1Tuoi> DataMien{ get; set; } 
    }
}

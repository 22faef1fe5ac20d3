/*
 * Groups TCTEMau03TCMR rows the same way TCTEMau02TCMR_VIEW groups its rows: per-row lists, a
 * TiemTaiCoSo counterpart list, three single total rows and a DataMien list, all null until set.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class TCTEMau03TCMR_VIEW
    {
        public List<TCTEMau03TCMR> DataDiaPhuong { set; get; }
        public List<TCTEMau03TCMR> DataDiaPhuongTiemTaiCoSo { set; get; }
        public TCTEMau03TCMR DataCong { get; set; }
        public TCTEMau03TCMR DataCongTiemTaiCoSo { get; set; }
        public TCTEMau03TCMR DataCongDon { get; set; }
        public TCTEMau03TCMR DataCongDonTiemTaiCoSo { get; set; }
        public List<TCTEMau03TCMR> DataMien { get; set; }
    }
}

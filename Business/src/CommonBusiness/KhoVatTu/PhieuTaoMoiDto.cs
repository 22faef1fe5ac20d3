/*
 * Holds values for a new record: a code, a place and two Model.TCMR lookup lists, named here with
 * full type names.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness.KhoVatTu
{
    public class PhieuTaoMoiDto
    {
        public string MaPhieu { get; set; }
        public string DiaDiem { get; set; }
        public List<Model.TCMR.LOAI_VAT_TU> DsLoaiVatTu { get; set; }
        public List<Model.TCMR.CHI_THI_TINH_TRANG_VAC_XIN> DsChiThi { get; set; }
    }
}

/*
 * Holds values for editing an existing record: a code, place, two Model.TCMR lookup lists, a name,
 * a note, the transaction id and the date as text.
 */
using Model.TCMR;
using System.Collections.Generic;

namespace Business.CommonBusiness.KhoVatTu
{
    public class PhieuSuaDto
    {
        public string MaPhieu { get; set; }
        public string DiaDiem { get; set; }
        public List<LOAI_VAT_TU> DsLoaiVatTu { get; set; }
        public List<CHI_THI_TINH_TRANG_VAC_XIN> DsChiThi { get; set; }
        public string CanBoXuat { get; set; }
        public string GhiChu { get; set; }
        public decimal GiaoDichId { get; set; }
        /// <summary>
        /// NgayXuat is a string, so any date formatting is done before it is assigned.
        /// </summary>
        public string NgayXuat { get; set; }
    }
}

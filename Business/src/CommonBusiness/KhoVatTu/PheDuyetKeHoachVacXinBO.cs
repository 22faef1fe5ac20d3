/*
 * PheDuyetKeHoachVacXinBO derives from OrderedDto and holds header values plus a list of
 * PheDuyetKeHoachChiTietBO lines. Each line repeats KE_HOACH_VAC_XIN_ID and carries proposed and
 * approved quantities.
 */
using Business.DTO;
using System.Collections.Generic;

namespace Business.CommonBusiness.KhoVatTu
{
    public class PheDuyetKeHoachVacXinBO : OrderedDto
    {
        public decimal KE_HOACH_VAC_XIN_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public int NAM { get; set; }
        public int TRANG_THAI { get; set; }
        public decimal NGUOI_PHE_DUYET { get; set; }
        /// <summary>
        /// Lines are matched to the header only through their own KE_HOACH_VAC_XIN_ID field, which
        /// is set separately.
        /// </summary>
        public List<PheDuyetKeHoachChiTietBO> DsVatTu { get; set; }
    }
    public class PheDuyetKeHoachChiTietBO
    {
        public decimal KE_HOACH_VAC_XIN_CHI_TIET_ID { get; set; }
        public decimal KE_HOACH_VAC_XIN_ID { get; set; }
        public decimal VAT_TU_ID { get; set; }
        public decimal SO_LUONG_DE_XUAT { get; set; }
        public decimal SO_LUONG_PHE_DUYET { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public decimal NGUOI_SUA { get; set; }
        public string GHI_CHU { get; set; }
        /// <summary>
        /// TEN_VAT_TU is display text, held beside VAT_TU_ID.
        /// </summary>
        public string TEN_VAT_TU { get; set; }
    }
}

/*
 * Describes a header record and its detail lines. DuTruBO derives from OrderedDto and holds the
 * header values plus two lists: DsVatTu of DuTruChiTietBO rows and DsTatCaVatTu of
 * GiaoDichVatTuDto.
 */
using Business.DTO;
using Model.TCMR;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.KhoVatTu
{
    public class DuTruBO : OrderedDto
    {
        public decimal KE_HOACH_DU_TRU_ID { get; set; }
        public string MA_DU_TRU { get; set; }
        public DateTime? NGAY_DE_XUAT { get; set; }
        public int TRANG_THAI { get; set; }
        public string GHI_CHU { get; set; }
        public string LY_DO_TU_CHOI { get; set; }
        public DateTime? TU_NGAY { get; set; }
        public DateTime? DEN_NGAY { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public decimal NGUOI_SUA { get; set; }
        /// <summary>
        /// CO_SO_ID is a nullable int, while the other ids here are non-nullable decimals that read
        /// 0 when unset.
        /// </summary>
        public int? CO_SO_ID { get; set; }
        public decimal NGUOI_PHE_DUYET { get; set; }
        public string TenCoSoNhap { get; set; }
        public List<GiaoDichVatTuDto> DsTatCaVatTu { get; set; }
        /// <summary>
        /// These rows can be matched to the header through their own KE_HOACH_DU_TRU_ID, which
        /// nothing here keeps in step with the header's value.
        /// </summary>
        public List<DuTruChiTietBO> DsVatTu { get; set; }
    }

    public class DuTruChiTietBO
    {
        public decimal KE_HOACH_DU_TRU_CHI_TIET_ID { get; set; }
        /// <summary>
        /// This is the header's id repeated on each row. It is set separately, so a row can carry
        /// any value, including 0.
        /// </summary>
        public decimal KE_HOACH_DU_TRU_ID { get; set; }
        public decimal VAT_TU_ID { get; set; }
        /// <summary>
        /// The proposed and approved quantities are separate decimals. Nothing in this class links
        /// or checks one against the other.
        /// </summary>
        public decimal SO_LUONG_DE_XUAT { get; set; }
        public decimal SO_LUONG_PHE_DUYET { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public decimal NGUOI_SUA { get; set; }
        public string GHI_CHU { get; set; }
        public string TEN_VAT_TU { get; set; }
    }
}

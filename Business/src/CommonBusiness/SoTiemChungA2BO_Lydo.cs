/*
 * Holds the same kind of wide per-DOI_TUONG_ID record as SoTiemChungA2BO, but redeclares every
 * member instead of inheriting, so a change to one class does not reach the other. It also adds
 * LY_DO_NGUNG_THEO_DOI, the IPV_1 to IPV_3 dates with their statuses, TRE_DUOC_BAO_VE_UVSS and
 * DU_MUI_BAI_LIET. Every member is a plain auto-property with no logic.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class SoTiemChungA2BO_Lydo
    {
        public Decimal DOI_TUONG_ID { get; set; }
        public Int32? TINH_ID { get; set; }
        public String TEN_TINH { get; set; }
        public Int32? HUYEN_ID { get; set; }
        public String TEN_HUYEN { get; set; }
        public Int32? XA_ID { get; set; }
        public String TEN_XA { get; set; }
        public Int32? THON_AP_ID { get; set; }
        public String TEN_THON_AP { get; set; }
        public String DIA_CHI { get; set; }
        /// <summary>
        /// As in SoTiemChungA2BO, the DANG_KY ids other than THON_AP_DANG_KY_ID are non-nullable,
        /// so an unset id reads 0 rather than null.
        /// </summary>
        public Int32 TINH_DANG_KY_ID { get; set; }
        public Int32 HUYEN_DANG_KY_ID { get; set; }
        public Int32 XA_DANG_KY_ID { get; set; }
        public Int32? THON_AP_DANG_KY_ID { get; set; }
        public String TEN_TINH_DANG_KY { get; set; }
        public String TEN_HUYEN_DANG_KY { get; set; }
        public String TEN_XA_DANG_KY { get; set; }
        public String TEN_THON_AP_DANG_KY { get; set; }
        public String DIA_CHI_DANG_KY { get; set; }
        public String TEN_DAN_TOC { get; set; }
        public String HO_TEN { get; set; }
        public String MA_DOI_TUONG { get; set; }
        public Int16? GIOI_TINH { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public String HO_TEN_ME { get; set; }
        public String HO_TEN_BO { get; set; }
        public String HO_TEN_NGUOI_BAO_HO { get; set; }
        public String DIEN_THOAI_ME { get; set; }
        public String DIEN_THOAI_BO { get; set; }
        public String DIEN_THOAI_NGUOI_BAO_HO { get; set; }
        public Int16? NGUOI_CHAM_SOC { get; set; }
        public Int32? VACXIN_ID { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public Int32? THU_TU_MUI_TIEM { get; set; }
        /// <summary>
        /// DPT_VGB_HIB is an Int32?, while the numbered DPT_VGB_HIB_1 to DPT_VGB_HIB_3 below are
        /// DateTime?, so the unnumbered name does not hold a date.
        /// </summary>
        public Int32? DPT_VGB_HIB { get; set; }
        /// <summary>
        /// IPV is Int32? here, unlike the DateTime? IPV of SoTiemChungA2BO. The dated values sit in
        /// IPV_1 to IPV_3 below.
        /// </summary>
        public Int32? IPV { get; set; }
        public Int16? VGBSS_24H { get; set; }
        public Int16? SEO { get; set; }
        public Int16? TRANG_THAI_MUI_TIEM { get; set; }
        public DateTime? BCG_NGAY_TIEM { get; set; }
        public Int16? BCG_SEO { get; set; }
        public DateTime? VGBSS_NGAY_TIEM { get; set; }
        /// <summary>
        /// VGBSS_TRUOC_24H is an Int16? value whose date is kept separately in
        /// NGAY_VGBSS_TRUOC_24H. SoTiemChungA2KhangNguyenBO uses the same name for a DateTime?, so
        /// the two can't be copied across directly.
        /// </summary>
        public Int16? VGBSS_TRUOC_24H { get; set; }
        public DateTime? NGAY_VGBSS_TRUOC_24H { get; set; }
        public DateTime? NGAY_VGBSS_SAU_24H { get; set; }
        public DateTime? DPT_VGB_HIB_1 { get; set; }
        public DateTime? DPT_VGB_HIB_2 { get; set; }
        public DateTime? DPT_VGB_HIB_3 { get; set; }
        public DateTime? OPV_1 { get; set; }
        public DateTime? OPV_2 { get; set; }
        public DateTime? OPV_3 { get; set; }
        public DateTime? IPV_1 { get; set; }
        public DateTime? IPV_2 { get; set; }
        public DateTime? IPV_3 { get; set; }
        public DateTime? SOI_1 { get; set; }
        public Int16? TCDD { get; set; }
        public DateTime? DPT_4 { get; set; }
        public DateTime? MR { get; set; }
        public Int16? SO_MUI_UV_ME_TIEM { get; set; }
        public Int16? LICH_SU_TIEM_ACTIVE { get; set; }
        public DateTime? VNNB_1 { get; set; }
        public DateTime? VNNB_2 { get; set; }
        public DateTime? VNNB_3 { get; set; }
        public DateTime? TA_1 { get; set; }
        public DateTime? TA_2 { get; set; }
        public DateTime? THUONG_HAN { get; set; }
        /// <summary>
        /// This is a free-text string that stays null unless set, and nothing links it to the
        /// NGUNG_THEO_DOI value below.
        /// </summary>
        public String LY_DO_NGUNG_THEO_DOI { get; set; }

        /// <summary>
        /// Both collections start null and must be created by the caller before entries are added.
        /// </summary>
        public Dictionary<string, Int32?> DsVacxinDichVu { get; set; }
        public List<NgayTiemDichVu> DsVacxinDVDoiTuong { get; set; }
        public String GHI_CHU { get; set; }
        public Int16? VGBSS_TRANG_THAI { get; set; }
        public Int16? BCG_TRANG_THAI { get; set; }
        public Int16? DPT_VGB_HIB_1_TRANG_THAI { get; set; }
        public Int16? DPT_VGB_HIB_2_TRANG_THAI { get; set; }
        public Int16? DPT_VGB_HIB_3_TRANG_THAI { get; set; }
        public Int16? OPV_1_TRANG_THAI { get; set; }
        public Int16? OPV_2_TRANG_THAI { get; set; }
        public Int16? OPV_3_TRANG_THAI { get; set; }
        public Int16? IPV_1_TRANG_THAI { get; set; }
        public Int16? IPV_2_TRANG_THAI { get; set; }
        public Int16? IPV_3_TRANG_THAI { get; set; }
        public Int16? SOI_1_TRANG_THAI { get; set; }
        public Int16? MR_TRANG_THAI { get; set; }
        public Int16? DPT_4_TRANG_THAI { get; set; }
        public Int16? VNNB_1_TRANG_THAI { get; set; }
        public Int16? VNNB_2_TRANG_THAI { get; set; }
        public Int16? VNNB_3_TRANG_THAI { get; set; }
        public Int16? TA_1_TRANG_THAI { get; set; }
        public Int16? TA_2_TRANG_THAI { get; set; }
        public Int16? THUONG_HAN_TRANG_THAI { get; set; }
        public Int16 DA_XOA { get; set; }
        public Int16 NGUNG_THEO_DOI { get; set; }
        /// <summary>
        /// The Int16? TRE_DUOC_BAO_VE_UVSS and DU_MUI_BAI_LIET sit beside the dates NGAY_BVUVSS and
        /// NGAY_DU_MUI_BAI_LIET. Nothing here keeps a value consistent with its date.
        /// </summary>
        public Int16? TRE_DUOC_BAO_VE_UVSS { get; set; }
        public Int16? DU_MUI_BAI_LIET { get; set; }
        /// <summary>
        /// These upper-case names differ from SoTiemChungA2BO's lower-case ngay_du_mui_bai_liet,
        /// ngay_bvuvss and phan_ung_cha_id, which matters to any case-sensitive mapping by name.
        /// </summary>
        public DateTime? NGAY_DU_MUI_BAI_LIET { get; set; }
        public DateTime? NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public DateTime? NGAY_BVUVSS { get; set; }
        public Int16? PHAN_UNG_CHA_ID { get; set; }
    }
}

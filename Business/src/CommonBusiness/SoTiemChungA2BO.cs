/*
 * Holds one wide record per DOI_TUONG_ID as plain auto-properties with no logic. It mixes identity
 * fields, two address sets and a single-dose block (VACXIN_ID, NGAY_TIEM, THU_TU_MUI_TIEM,
 * TRANG_THAI_MUI_TIEM). It also has many fixed date columns, most paired with an Int16?
 * _TRANG_THAI field. Extra per-item values go in DsVacxinDichVu and in DsVacxinDVDoiTuong, whose
 * elements are NgayTiemDichVu. Nothing ties the fixed columns to the single-dose block; whatever
 * fills the object decides which ones are set.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class SoTiemChungA2BO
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
        /// The DANG_KY ids are non-nullable Int32 except THON_AP_DANG_KY_ID, so a missing value
        /// reads as 0. This differs from the nullable TINH_ID, HUYEN_ID and XA_ID above, where a
        /// missing value is null.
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
        public Int32? DPT_VGB_HIB { get; set; }
        public Int16? VGBSS_24H { get; set; }
        public Int16? SEO { get; set; }
        public Int16? TRANG_THAI_MUI_TIEM { get; set; }
        public DateTime? BCG_NGAY_TIEM { get; set; }
        public Int16? BCG_SEO { get; set; }
        public DateTime? VGBSS_NGAY_TIEM { get; set; }
        public Int16? VGBSS_TRUOC_24H { get; set; }
        public DateTime? NGAY_VGBSS_TRUOC_24H { get; set; }
        public DateTime? NGAY_VGBSS_SAU_24H { get; set; }
        public DateTime? DPT_VGB_HIB_1 { get; set; }
        public DateTime? DPT_VGB_HIB_2 { get; set; }
        public DateTime? DPT_VGB_HIB_3 { get; set; }
        public DateTime? OPV_1 { get; set; }
        public DateTime? OPV_2 { get; set; }
        public DateTime? OPV_3 { get; set; }
        /// <summary>
        /// IPV is a DateTime? here, while SoTiemChungA2BO_Lydo declares IPV as Int32? and adds
        /// IPV_1 to IPV_3. A value can't move between the two classes under this name without
        /// conversion.
        /// </summary>
        public DateTime? IPV { get; set; }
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
		/// Both collections are null until assigned, so a caller must create them before adding
		/// entries. The dictionary is keyed by string, so Add with a repeated key throws, while
		/// indexer assignment overwrites the earlier value.
		/// </summary>
		public Dictionary<string, Int32?> DsVacxinDichVu { get; set; }
        public  List<NgayTiemDichVu> DsVacxinDVDoiTuong { get; set; }
        public String GHI_CHU { get; set; }
        public Int16? VGBSS_TRANG_THAI { get; set; }
        public Int16? BCG_TRANG_THAI { get; set; }
        public Int16? DPT_VGB_HIB_1_TRANG_THAI { get; set; }
        public Int16? DPT_VGB_HIB_2_TRANG_THAI { get; set; }
        public Int16? DPT_VGB_HIB_3_TRANG_THAI { get; set; }
        public Int16? OPV_1_TRANG_THAI { get; set; }
        public Int16? OPV_2_TRANG_THAI { get; set; }
        public Int16? OPV_3_TRANG_THAI { get; set; }
        public Int16? SOI_1_TRANG_THAI { get; set; }
        public Int16? MR_TRANG_THAI { get; set; }
        public Int16? DPT_4_TRANG_THAI { get; set; }
        public Int16? VNNB_1_TRANG_THAI { get; set; }
        public Int16? VNNB_2_TRANG_THAI { get; set; }
        public Int16? VNNB_3_TRANG_THAI { get; set; }
        public Int16? TA_1_TRANG_THAI { get; set; }
        public Int16? TA_2_TRANG_THAI { get; set; }
        public Int16? THUONG_HAN_TRANG_THAI { get; set; }
		/// <summary>
		/// DA_XOA and NGUNG_THEO_DOI are non-nullable Int16 and default to 0 when not set.
		/// </summary>
		public Int16 DA_XOA { get; set; }
        public Int16 NGUNG_THEO_DOI { get; set; }
		/// <summary>
		/// These three names are lower-case, while SoTiemChungA2BO_Lydo spells them
		/// NGAY_DU_MUI_BAI_LIET, NGAY_BVUVSS and PHAN_UNG_CHA_ID. A case-sensitive match by name
		/// between the two classes will not pair them.
		/// </summary>
		public DateTime? ngay_du_mui_bai_liet { get; set; }
        public DateTime? NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public DateTime? ngay_bvuvss { get; set; }
        public Int16? phan_ung_cha_id { get; set; }
    }
}

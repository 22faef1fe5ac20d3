/*
 * Flat data row for one DOI_TUONG_ID that holds identity, family contacts, current and registered
 * address, and the date, status and place of each named dose. SoTiemChungA2BONewGr extends it with
 * a list of child rows of the same base type, so one object can act as a group header over several
 * records. The class has no logic: dates stay null when a dose is missing, and the number and flag
 * fields keep their defaults unless a caller sets them.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    // class dung chung cho A2 dia ban
    public class SoTiemChungA2BONew
    {
        /// <summary>
        /// Decimal key; other classes here use long or decimal for their person ids.
        /// </summary>
        public decimal DOI_TUONG_ID { get; set; }

        /// <summary>
        /// Current-address ids are nullable, so a missing level stays null rather than 0.
        /// </summary>
        public int? TINH_ID { get; set; }
        public string TEN_TINH { get; set; }
        public int? HUYEN_ID { get; set; }
        public string TEN_HUYEN { get; set; }
        public int? XA_ID { get; set; }

        public string TEN_XA { get; set; }
        public int? THON_AP_ID { get; set; }
        public string TEN_THON_AP { get; set; }
        public string DIA_CHI { get; set; }
        /// <summary>
        /// The registered-address ids are non-nullable ints; an unset one reads as 0, not null.
        /// </summary>
        public int TINH_DANG_KY_ID { get; set; }
        public int HUYEN_DANG_KY_ID { get; set; }
        public int XA_DANG_KY_ID { get; set; }
        public int? THON_AP_DANG_KY_ID { get; set; }
        public string TEN_TINH_DANG_KY { get; set; }
        public string TEN_HUYEN_DANG_KY { get; set; }
        public string TEN_XA_DANG_KY { get; set; }
        public string TEN_THON_AP_DANG_KY { get; set; }


        public string DIA_CHI_DANG_KY { get; set; }
        public string TEN_DAN_TOC { get; set; }
        public string HO_TEN { get; set; }
        public string MA_DOI_TUONG { get; set; }
        /// <summary>
        /// Nullable short; the values it takes are set by the code that fills this row.
        /// </summary>
        public short? GIOI_TINH { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public string HO_TEN_ME { get; set; }
        public string HO_TEN_BO { get; set; }
        public string HO_TEN_NGUOI_BAO_HO { get; set; }
        public string DIEN_THOAI_ME { get; set; }
        public string DIEN_THOAI_BO { get; set; }
        public string DIEN_THOAI_NGUOI_BAO_HO { get; set; }

        public short? NGUOI_CHAM_SOC { get; set; }

        public string DON_VI_TAO_TRE { get; set; }
        public DateTime? NGAY_TAO { get; set; }

        /// <summary>
        /// VACXIN_ID, NGAY_TIEM, THU_TU_MUI_TIEM and TRANG_THAI_MUI_TIEM describe one dose at a
        /// time, as opposed to the per-dose columns further down.
        /// </summary>
        public int? VACXIN_ID { get; set; }

        public DateTime? NGAY_TIEM { get; set; }
        public int? THU_TU_MUI_TIEM { get; set; }



        /// <summary>
        /// An int? count-style field, distinct from the DateTime? dose columns DPT_VGB_HIB_1 to _3
        /// below.
        /// </summary>
        public int? DPT_VGB_HIB { get; set; }
        public int? IPV { get; set; }
        public short? VGBSS_24H { get; set; }
        public short? SEO { get; set; }
        public short? TRANG_THAI_MUI_TIEM { get; set; }
        public DateTime? BCG_NGAY_TIEM { get; set; }
        public short? BCG_SEO { get; set; }
        public DateTime? VGBSS_NGAY_TIEM { get; set; }
        /// <summary>
        /// The VGBSS dose is carried as a flag plus two separate dates, one for each side of the
        /// 24-hour mark.
        /// </summary>
        public short? VGBSS_TRUOC_24H { get; set; }
        public DateTime? NGAY_VGBSS_TRUOC_24H { get; set; }
        public DateTime? NGAY_VGBSS_SAU_24H { get; set; }
        /// <summary>
        /// Per-dose date columns; each stays null when that dose has no recorded date.
        /// </summary>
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
        public short? TCDD { get; set; }
        public DateTime? DPT_4 { get; set; }
        public DateTime? MR { get; set; }
        public short? SO_MUI_UV_ME_TIEM { get; set; }
        public short? LICH_SU_TIEM_ACTIVE { get; set; }
        public DateTime? VNNB_1 { get; set; }
        public DateTime? VNNB_2 { get; set; }
        public DateTime? VNNB_3 { get; set; }
        public DateTime? TA_1 { get; set; }
        public DateTime? TA_2 { get; set; }
        public DateTime? THUONG_HAN { get; set; }
        /// <summary>
        /// String-keyed map with nullable int values; keys and values are chosen by the code that
        /// fills it.
        /// </summary>
        public Dictionary<string, int?> DsVacxinDichVu { get; set; }
        /// <summary>
        /// List of per-person NgayTiemDichVuNew entries, kept beside the dictionary above.
        /// </summary>
        public List<NgayTiemDichVuNew> DsVacxinDVDoiTuong { get; set; }
        public string GHI_CHU { get; set; }
        /// <summary>
        /// Status columns mirror the date columns one to one, such as OPV_1 with OPV_1_TRANG_THAI.
        /// </summary>
        public short? VGBSS_TRANG_THAI { get; set; }
        public short? BCG_TRANG_THAI { get; set; }
        public short? DPT_VGB_HIB_1_TRANG_THAI { get; set; }
        public short? DPT_VGB_HIB_2_TRANG_THAI { get; set; }
        public short? DPT_VGB_HIB_3_TRANG_THAI { get; set; }
        public short? OPV_1_TRANG_THAI { get; set; }
        public short? OPV_2_TRANG_THAI { get; set; }
        public short? OPV_3_TRANG_THAI { get; set; }
        public short? IPV_1_TRANG_THAI { get; set; }
        public short? IPV_2_TRANG_THAI { get; set; }
        public short? IPV_3_TRANG_THAI { get; set; }
        public short? SOI_1_TRANG_THAI { get; set; }
        public short? MR_TRANG_THAI { get; set; }
        public short? DPT_4_TRANG_THAI { get; set; }
        public short? VNNB_1_TRANG_THAI { get; set; }
        public short? VNNB_2_TRANG_THAI { get; set; }
        public short? VNNB_3_TRANG_THAI { get; set; }
        public short? TA_1_TRANG_THAI { get; set; }
        public short? TA_2_TRANG_THAI { get; set; }
        public short? THUONG_HAN_TRANG_THAI { get; set; }
        /// <summary>
        /// Non-nullable shorts, so an unset row reads DA_XOA = 0 and NGUNG_THEO_DOI = 0.
        /// </summary>
        public short DA_XOA { get; set; }
        public short NGUNG_THEO_DOI { get; set; }
        public string LY_DO_NGUNG_THEO_DOI { get; set; }

        /// <summary>
        /// Place-of-dose strings; TA_1, TA_2 and THUONG_HAN have dates and statuses but no NOI_TIEM
        /// field here.
        /// </summary>
        public string NOI_TIEM { get; set; }
        public string NOI_TIEM_VGBSS { get; set; }
        public string NOI_TIEM_BCG { get; set; }
        public string NOI_TIEM_DPT_VGB_Hib1 { get; set; }
        public string NOI_TIEM_DPT_VGB_Hib2 { get; set; }
        public string NOI_TIEM_DPT_VGB_Hib3 { get; set; }
        public string NOI_TIEM_OPV1 { get; set; }
        public string NOI_TIEM_OPV2 { get; set; }
        public string NOI_TIEM_OPV3 { get; set; }
        public string NOI_TIEM_IPV1 { get; set; }
        public string NOI_TIEM_IPV2 { get; set; }
        public string NOI_TIEM_IPV3 { get; set; }
        public string NOI_TIEM_SOI1 { get; set; }
        public string NOI_TIEM_SOI2MR { get; set; }
        public string NOI_TIEM_DPT4 { get; set; }
        public string NOI_TIEM_VNNB1 { get; set; }
        public string NOI_TIEM_VNNB2 { get; set; }
        public string NOI_TIEM_VNNB3 { get; set; }

        /// <summary>
        /// Each int flag is paired with a nullable date; the flag defaults to 0 and the date to
        /// null.
        /// </summary>
        public int TIEM_CHUNG_DAY_DU { get; set; }
        public DateTime? NGAY_TIEM_CHUNG_DAY_DU { get; set; }

        public int DU_MUI_BAI_LIET { get; set; }
        public DateTime? NGAY_DU_MUI_BAI_LIET { get; set; }

        public int TRE_DUOC_BAO_VE_UVSS { get; set; }
        public DateTime? NGAY_BVUVSS { get; set; }

        /// <summary>
        /// Defaults to false; nothing in this class sets it.
        /// </summary>
        public bool Finish { get; set; }
    }

    /// <summary>
    /// Group row: inherits every field of the base row and adds Childs, which stays null until
    /// assigned.
    /// </summary>
    public class SoTiemChungA2BONewGr : SoTiemChungA2BONew
    {
        public List<SoTiemChungA2BONew> Childs { get; set; }
    }
}

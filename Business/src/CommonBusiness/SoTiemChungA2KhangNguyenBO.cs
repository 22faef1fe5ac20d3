/*
 * Holds one wide record per DOI_TUONG_ID as plain auto-properties, laid out as numbered date
 * columns (LAO, VGB_1 to VGB_4_PLUS, BACH_HAU_1 to BACH_HAU_4, HO_GA_, UON_VAN_, BAI_LIET_, HIB_
 * and others). It has none of the _TRANG_THAI status pairs used by SoTiemChungA2BO. The single
 * dose is keyed by KHANG_NGUYEN_ID and STT rather than VACXIN_ID and THU_TU_MUI_TIEM, and there
 * are no service collections. The OPV_ and IPV_ columns are strings, matching SoTiemChungOPVIPV by
 * name and type.
 */
using System;

namespace Business.CommonBusiness
{
    public class SoTiemChungA2KhangNguyenBO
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
        public Int32 TINH_DANG_KY_ID { get; set; }
        public Int32 HUYEN_DANG_KY_ID { get; set; }
        public Int32 XA_DANG_KY_ID { get; set; }
        public Int32? THON_AP_DANG_KY_ID { get; set; }
        public String TEN_TINH_DANG_KY { get; set; }
        public String TEN_HUYEN_DANG_KY { get; set; }
        public String TEN_XA_DANG_KY { get; set; }
        public String TEN_THON_AP_DANG_KY { get; set; }
        public String TEN_DAN_TOC { get; set; }
        public String DIA_CHI_DANG_KY { get; set; }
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
        public Int32? KHANG_NGUYEN_ID { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        /// <summary>
        /// STT and STT_VGB are Int16?, narrower than the Int32? THU_TU_MUI_TIEM of the other record
        /// classes. Copying an order number into them needs a cast, and a value above 32767
        /// overflows.
        /// </summary>
        public Int16? STT { get; set; }
        public Int16? VGBSS_24H { get; set; }
        public Int16? STT_VGB { get; set; }
        public DateTime? LAO { get; set; }
        public DateTime? VGBSS { get; set; }
        /// <summary>
        /// Here VGBSS_TRUOC_24H and VGBSS_SAU_24H are DateTime?, while the Int16? values use the
        /// shorter names VGBSS_TRUOC_24 and VGBSS_SAU_24. In SoTiemChungA2BO the name
        /// VGBSS_TRUOC_24H is an Int16?.
        /// </summary>
        public DateTime? VGBSS_TRUOC_24H { get; set; }
        public DateTime? VGBSS_SAU_24H { get; set; }
        public Int16? VGBSS_TRUOC_24 { get; set; }
        public Int16? VGBSS_SAU_24 { get; set; }
        public DateTime? VGB_1 { get; set; }
        public DateTime? VGB_2 { get; set; }
        public DateTime? VGB_3 { get; set; }
        public DateTime? VGB_4_PLUS { get; set; }
        public Int32? DUONG_DUNG { get; set; }
        public DateTime? BACH_HAU_1 { get; set; }
        public DateTime? BACH_HAU_2 { get; set; }
        public DateTime? BACH_HAU_3 { get; set; }
        public DateTime? BACH_HAU_4 { get; set; }
        public DateTime? HO_GA_1 { get; set; }
        public DateTime? HO_GA_2 { get; set; }
        public DateTime? HO_GA_3 { get; set; }
        public DateTime? HO_GA_4 { get; set; }
        public DateTime? UON_VAN_1 { get; set; }
        public DateTime? UON_VAN_2 { get; set; }
        public DateTime? UON_VAN_3 { get; set; }
        public DateTime? UON_VAN_4 { get; set; }
        public DateTime? BAI_LIET_1 { get; set; }
        public DateTime? BAI_LIET_2 { get; set; }
        public DateTime? BAI_LIET_3 { get; set; }
        public DateTime? HIB_1 { get; set; }
        public DateTime? HIB_2 { get; set; }
        public DateTime? HIB_3 { get; set; }
        /// <summary>
        /// OPV_1 through IPV_5 are strings, not DateTime?, so any date in them is text whose format
        /// this class doesn't fix. SoTiemChungOPVIPV declares the same nine names with the same
        /// type.
        /// </summary>
        public String OPV_1 { get; set; }
        public String OPV_2 { get; set; }
        public String OPV_3 { get; set; }
        public String OPV_4 { get; set; }
        public String IPV_1 { get; set; }
        public String IPV_2 { get; set; }
        public String IPV_3 { get; set; }
        public String IPV_4 { get; set; }
        public String IPV_5 { get; set; }
        public Int16? DU_MUI_BAI_LIET { get; set; }
        public DateTime? SOI_1 { get; set; }
        public DateTime? SOI_2 { get; set; }
        public DateTime? RUBELLA { get; set; }
        public DateTime? RUBELLA_2 { get; set; }
        public DateTime? VNNB_1 { get; set; }
        public DateTime? VNNB_2 { get; set; }
        public DateTime? VNNB_3 { get; set; }
        public DateTime? TA_1 { get; set; }
        public DateTime? TA_2 { get; set; }
        public DateTime? THUONG_HAN { get; set; }
        public Int16? TCDD { get; set; }
        public Int16? SO_MUI_UV_ME_TIEM { get; set; }
        /// <summary>
        /// DA_XOA, NGUNG_THEO_DOI and IS_ACTIVE are non-nullable Int16 and default to 0.
        /// </summary>
        public Int16 DA_XOA { get; set; }
        public Int16 NGUNG_THEO_DOI { get; set; }
        public Int16 IS_ACTIVE { get; set; }
        /// <summary>
        /// The dates NGAY_TCDD, NGAY_BVUVSS and NGAY_DMBL sit beside the Int16? TCDD, BAO_VE_UVSS
        /// and DU_MUI_BAI_LIET. Nothing here keeps a value consistent with its date.
        /// </summary>
        public DateTime? NGAY_TCDD { get; set; }
        public Int16? BAO_VE_UVSS { get; set; }
        public DateTime? NGAY_BVUVSS { get; set; }
        public DateTime? NGAY_DMBL { get; set; }
    }
}

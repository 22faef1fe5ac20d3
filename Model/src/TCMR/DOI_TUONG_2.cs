/*
 * Wide entity row keyed by a decimal DOI_TUONG_2_ID, with no navigation properties, so every
 * related table is reached through plain id columns in queries. DOI_TUONG_NGAY_TIEM refers to it
 * through a nullable decimal DOI_TUONG_2_ID of the same type, so that comparison needs no
 * conversion.
 */
namespace Model.TCMR
{
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public partial class DOI_TUONG_2
    {
        [Key]
        public decimal DOI_TUONG_2_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public Nullable<System.DateTime> NGAY_SINH { get; set; }
        public Nullable<short> GIOI_TINH { get; set; }
        public string DIA_CHI { get; set; }
        public Nullable<int> THON_AP_ID { get; set; }
        /// <summary>
        /// XA_ID, HUYEN_ID and TINH_ID are non-nullable ints, so Entity Framework maps them as
        /// required and an instance that never sets them holds 0. THON_AP_ID above, by contrast,
        /// may be null.
        /// </summary>
        public int XA_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public string TEN_BO { get; set; }
        public string CMT_BO { get; set; }
        public string DIEN_THOAI_BO { get; set; }
        public string TEN_ME { get; set; }
        public string CMT_ME { get; set; }
        public string DIEN_THOAI_ME { get; set; }
        public string TEN_NGUOI_BAO_HO { get; set; }
        public string CMT_NGUOI_BAO_HO { get; set; }
        public string DIEN_THOAI_NGUOI_BAO_HO { get; set; }
        /// <summary>
        /// Nullable decimal, unlike the Nullable&lt;int&gt; COSO_ID in DM_NGUOIDUNG and
        /// DM_DONVI_QL. Matching the two converts the int to decimal, which is exact for every int
        /// value.
        /// </summary>
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Nullable<short> DAN_TOC_ID { get; set; }
        public Nullable<short> TON_GIAO_ID { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string MA_DINH_DANH { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<short> NGUOI_CHAM_SOC { get; set; }
        public Nullable<short> NGUNG_THEO_DOI { get; set; }
        /// <summary>
        /// These DANG_KY ids are nullable decimals, while TINH_ID, HUYEN_ID and XA_ID are ints. For
        /// example, comparing TINH_ID 12 with TINH_DANG_KY_ID 12 converts the int to decimal and
        /// they match, and a null never matches.
        /// </summary>
        public Nullable<decimal> TINH_DANG_KY_ID { get; set; }
        public Nullable<decimal> HUYEN_DANG_KY_ID { get; set; }
        public Nullable<decimal> XA_DANG_KY_ID { get; set; }
        /// <summary>
        /// Nullable short here, so code that tests it has to handle null as well as its numeric
        /// values.
        /// </summary>
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<short> TIEM_CHUNG_DAY_DU { get; set; }
        public Nullable<System.DateTime> NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public Nullable<short> SO_MUI_UVSS_ME_TIEM { get; set; }
        public Nullable<short> TRE_DUOC_BAO_VE_UVSS { get; set; }
        public string HO_TEN_EN { get; set; }
        public Nullable<short> NAM_SINH_ME { get; set; }
        public Nullable<short> NAM_SINH_BO { get; set; }
        public Nullable<short> NAM_SINH_NGUOI_BAO_HO { get; set; }
        public string TEN_ME_EN { get; set; }
        public string TEN_BO_EN { get; set; }
        public string TEN_NGUOI_BAO_HO_EN { get; set; }
        public string DIA_CHI_DANG_KY { get; set; }
        public Nullable<int> THON_AP_DANG_KY_ID { get; set; }
        public string GHI_CHU { get; set; }
        public string PID { get; set; }
        public Nullable<short> SO_MUI_UV_DA_TIEM { get; set; }
        public string NGUON_TAO { get; set; }
        public string NGUON_SUA { get; set; }
        public Nullable<short> DU_MUI_BAI_LIET { get; set; }
        public Nullable<System.DateTime> NGAY_DU_MUI_BAI_LIET { get; set; }
        public Nullable<System.DateTime> NGAY_BVUVSS { get; set; }
        public Nullable<System.DateTime> NGAY_CAP_NHAT_SDT { get; set; }
        /// <summary>
        /// DT_T_COVID and DU_MUI_COVID are nullable decimals, while DU_MUI_BAI_LIET above is a
        /// nullable short, so code that reads both has to handle the two types separately.
        /// </summary>
        public Nullable<decimal> DT_T_COVID { get; set; }
        public Nullable<decimal> DU_MUI_COVID { get; set; }
        public Nullable<System.DateTime> NGAY_DU_MUI_COVID { get; set; }
        public string THE_BHYT { get; set; }
        public Nullable<decimal> HSSK_ID { get; set; }
        public string MA_DD_YTE { get; set; }
        public string MA_COSO_DUYET { get; set; }
        public string NGHE_NGHIEP { get; set; }
        public string NOI_CONG_TAC { get; set; }
        public Nullable<decimal> NOI_QUAN_LY { get; set; }
        public string EMAIL { get; set; }
        public Nullable<decimal> QUOC_GIA_ID { get; set; }
        public Nullable<decimal> DON_VI_QUAN_LY { get; set; }
    }
}

/*
 * Record of one KHAM_SANG_LOC row shaped differently from KhamSangLocBO: it keeps the shared
 * header, measurement and conclusion fields but replaces CAU_HOI_1 to CAU_HOI_8 and their _SS
 * answers with two numbered COVID answer sets, and adds readings and free-text fields. No property
 * computes anything.
 */
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// As in its sibling classes, only KHAM_SANG_LOC_ID and KE_HOACH_TIEM_ID are non-nullable and
    /// read 0 when unset.
    /// </summary>
    public class KhamSangLocCanBoPhanLoai6BO
    {
        public string TEN_CAN_BO { get; set; }
        public DateTime? NGAY_KHAM_SANG_LOC { get; set; }
        public decimal? PHAN_LOAI { get; set; }
        public string CAU_HOI_9_GHI_CHU { get; set; }
        public decimal? CAN_NANG { get; set; }
        public decimal? KET_QUA_HBSAG { get; set; }
        public decimal? KSL_CHUYEN_KHOA { get; set; }
        public string CHUYEN_KHOA { get; set; }
        public string LY_DO { get; set; }
        public string KET_QUA_CHUYEN_KHOA { get; set; }
        public string KET_LUAN { get; set; }
        public decimal? DA_XET_NGHIEM_HBSAG { get; set; }
        public decimal? THAN_NHIET { get; set; }
        public decimal KHAM_SANG_LOC_ID { get; set; }
        public decimal? CAN_BO_KHAM_SANG_LOC_ID { get; set; }
        public decimal? DOI_TUONG_ID { get; set; }
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public short? DU_DIEU_KIEN_TIEM { get; set; }
        public short? IS_ACTIVE { get; set; }
        public decimal? TUOI_THAI { get; set; }
        /// <summary>
        /// First answer set, numbered 1 to 8; each answer is a nullable short so an unanswered item
        /// stays null.
        /// </summary>
        public short? CAU_HOI_COVID_1 { get; set; }
        public short? CAU_HOI_COVID_2 { get; set; }
        public short? CAU_HOI_COVID_3 { get; set; }
        public short? CAU_HOI_COVID_4 { get; set; }
        public short? CAU_HOI_COVID_5 { get; set; }
        public short? CAU_HOI_COVID_6 { get; set; }
        public short? CAU_HOI_COVID_7 { get; set; }
        public short? CAU_HOI_COVID_8 { get; set; }
        /// <summary>
        /// Second answer set, numbered 1 to 15 under the V2 prefix; both sets sit side by side, so
        /// one record can carry either set or both.
        /// </summary>
        public short? CAU_HOI_COVID_V2_1 { get; set; }
        public short? CAU_HOI_COVID_V2_2 { get; set; }
        public short? CAU_HOI_COVID_V2_3 { get; set; }
        public short? CAU_HOI_COVID_V2_4 { get; set; }
        public short? CAU_HOI_COVID_V2_5 { get; set; }
        public short? CAU_HOI_COVID_V2_6 { get; set; }
        public short? CAU_HOI_COVID_V2_7 { get; set; }
        public short? CAU_HOI_COVID_V2_8 { get; set; }
        public short? CAU_HOI_COVID_V2_9 { get; set; }
        public short? CAU_HOI_COVID_V2_10 { get; set; }
        public short? CAU_HOI_COVID_V2_11 { get; set; }
        public short? CAU_HOI_COVID_V2_12 { get; set; }
        public short? CAU_HOI_COVID_V2_13 { get; set; }
        public short? CAU_HOI_COVID_V2_14 { get; set; }
        public short? CAU_HOI_COVID_V2_15 { get; set; }
        /// <summary>
        /// MACH, NHIP_THO and SPO2 are nullable decimals while HUYET_AP is a string, so that value
        /// is kept as entered text and is neither checked nor parsed here.
        /// </summary>
        public decimal? MACH { get; set; }
        public string HUYET_AP { get; set; }
        public decimal? NHIP_THO { get; set; }
        public decimal? SPO2 { get; set; }
        public string DI_UNG { get; set; }
        public string DI_UNG_DI_NGUYEN { get; set; }
        public string CHUYEN_DEN { get; set; }
        public string NGHE_NGHIEP { get; set; }
        public string DON_VI { get; set; }
        public decimal? MAU_MOI { get; set; }
        public string LOAI_VACXIN { get; set; }
        public string BENH_CAP_TINH { get; set; }
        public string BENH_MAN_TINH { get; set; }
        public string BENH_MAN_TINH_KHOI { get; set; }
    }
}

/*
 * Holds the same properties, with the same names and types, as KhamSangLocBO, but the two are
 * unrelated classes: a value of one cannot be passed where the other is expected, and a field
 * added to one must be added to the other by hand.
 */
using System;

namespace Business.CommonBusiness
{
    public class KhamSangLocCanBoPhanLoai5BO
    {
        public string TEN_CAN_BO { get; set; }
        public short? CAU_HOI_4_SS { get; set; }
        public short? CAU_HOI_5_SS { get; set; }
        public short? CAU_HOI_6_SS { get; set; }
        public DateTime? NGAY_KHAM_SANG_LOC { get; set; }
        public decimal? PHAN_LOAI { get; set; }
        public string CAU_HOI_9_GHI_CHU { get; set; }
        public short? CAU_HOI_3_SS { get; set; }
        public decimal? CAN_NANG { get; set; }
        public decimal? KET_QUA_HBSAG { get; set; }
        public decimal? KSL_CHUYEN_KHOA { get; set; }
        public string CHUYEN_KHOA { get; set; }
        public string LY_DO { get; set; }
        public string KET_QUA_CHUYEN_KHOA { get; set; }
        public string KET_LUAN { get; set; }
        public decimal? DA_XET_NGHIEM_HBSAG { get; set; }
        public decimal? THAN_NHIET { get; set; }
        public short? CAU_HOI_2_SS { get; set; }
        public string CAU_HOI_9 { get; set; }
        /// <summary>
        /// As in KhamSangLocBO, the two non-nullable decimal keys read 0 when unset, and
        /// CAU_HOI_1_SS is decimal? unlike the short? _SS answers around it.
        /// </summary>
        public decimal KHAM_SANG_LOC_ID { get; set; }
        public decimal? CAN_BO_KHAM_SANG_LOC_ID { get; set; }
        public decimal? DOI_TUONG_ID { get; set; }
        public short? CAU_HOI_1 { get; set; }
        public short? CAU_HOI_2 { get; set; }
        public short? CAU_HOI_3 { get; set; }
        public decimal? CAU_HOI_1_SS { get; set; }
        public short? CAU_HOI_4 { get; set; }
        public short? CAU_HOI_6 { get; set; }
        public short? CAU_HOI_7 { get; set; }
        public short? CAU_HOI_8 { get; set; }
        public decimal KE_HOACH_TIEM_ID { get; set; }
        public short? DU_DIEU_KIEN_TIEM { get; set; }
        public short? IS_ACTIVE { get; set; }
        public short? CAU_HOI_5 { get; set; }
        public decimal? TUOI_THAI { get; set; }
    }
}

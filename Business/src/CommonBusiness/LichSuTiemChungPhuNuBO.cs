/*
 * Flat record keyed by LICH_SU_TIEM_ID, holding two location sets, one in TINH_ID, HUYEN_ID and
 * XA_ID and one in the _THUONG_TRU_ID fields, plus lot strings and item IDs.
 */
using System;

namespace Business.CommonBusiness
{
    public class LichSuTiemChungPhuNuBO
    {
        public decimal? CAN_BO_TIEM { get; set; }
        public decimal? CO_SO_ID { get; set; }
        public string DIA_DIEM_TIEM_KHAC { get; set; }
        public decimal? DOI_TUONG_ID { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? HUYEN_THUONG_TRU_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
        public decimal? KE_HOACH_TIEM_PHU_NU_ID { get; set; }
        public decimal? LICH_SU_MANG_THAI_ID { get; set; }
        public decimal LICH_SU_TIEM_ID { get; set; }
        public string LO_DUNG_MOI { get; set; }
        public string LO_VACXIN { get; set; }
        public short? LOAI_DICH_VU { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public short? THU_TU_MUI_TIEM { get; set; }
        public int? TINH_ID { get; set; }
        public int? TINH_THUONG_TRU_ID { get; set; }
        public short? TRANG_THAI_MUI_TIEM { get; set; }
        public decimal? VAC_XIN_ID { get; set; }
        public decimal? VAT_TU_DUNG_MOI_ID { get; set; }
        public decimal? VAT_TU_VAC_XIN_ID { get; set; }
        public int? XA_ID { get; set; }
        public int? XA_THUONG_TRU_ID { get; set; }
        public string DIA_DIEM_TIEM { get; set; }
        /// <summary>
        /// Unlike NGAY_TIEM, THANG_MANG_THAI is a non-nullable DateTime, so an object that never
        /// sets it holds DateTime.MinValue rather than null.
        /// </summary>
        public DateTime THANG_MANG_THAI { get; set; }
    }
}

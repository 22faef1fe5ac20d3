/*
 * A nullable property bag for one LichSuTiemBO record: the row's ids and links, vaccine, dose
 * order, date, lot and route, and the facility's location and classification. Only LICH_SU_TIEM_ID
 * is non-nullable, so every other field can be null and must be checked before use.
 */
using System;

namespace Business.CommonBusiness.Elasticsearch
{
    public class LichSuTiemBO
    {
        public Nullable<decimal> VI_TRI_TIEM { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public string LO_DUNG_MOI { get; set; }
        public Nullable<int> VACXIN_ID { get; set; }
        public Nullable<short> THU_TU_MUI_TIEM { get; set; }
        public Nullable<decimal> LICH_SU_MANG_THAI_ID { get; set; }
        /// <summary>
        /// MUI_TIEM_THEO_KE_HOACH, VACXIN_THEO_KE_HOACH and THU_TU_MUI_TIEM_KE_HOACH are stored
        /// beside VACXIN_ID and THU_TU_MUI_TIEM as separate values, and nothing here keeps them
        /// equal.
        /// </summary>
        public Nullable<int> MUI_TIEM_THEO_KE_HOACH { get; set; }
        public Nullable<short> LOAI_CO_SO_TIEM { get; set; }
        public Nullable<int> VACXIN_THEO_KE_HOACH { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> THEO_DOI_SAU_TIEM_ID { get; set; }
        public Nullable<short> SO_MUI_UV { get; set; }
        public Nullable<short> THU_TU_MUI_TIEM_KE_HOACH { get; set; }
        public Nullable<decimal> LOAI_DICH_VU { get; set; }
        public decimal LICH_SU_TIEM_ID { get; set; }
        public Nullable<System.DateTime> NGAY_TIEM { get; set; }
        public Nullable<int> MUI_TIEM_ID { get; set; }
        public Nullable<decimal> CAN_BO_TIEM { get; set; }
        public Nullable<short> DUONG_TIEM { get; set; }
        public Nullable<decimal> VAT_TU_VACXIN_ID { get; set; }
        public Nullable<decimal> VAT_TU_DUNG_MOI_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID { get; set; }
        public Nullable<short> SEO { get; set; }
        public Nullable<short> VGBSS_24H { get; set; }
        public string DIA_DIEM_TIEM_KHAC { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public string LO_VACXIN { get; set; }
        public Nullable<decimal> KE_HOACH_TIEM_ID { get; set; }
        public Nullable<short> TRANG_THAI_MUI_TIEM { get; set; }
        public Nullable<short> HINH_THUC_TIEM_CHUNG { get; set; }
        /// <summary>
        /// These facility ids are decimal? while DoiTuongLichSuTiemBo holds CO_SO_TINH_ID and its
        /// siblings as int, so copying needs a cast and a default for null.
        /// </summary>
        public Nullable<decimal> CO_SO_TINH_ID { get; set; }
        public Nullable<decimal> CO_SO_HUYEN_ID { get; set; }
        public Nullable<decimal> CO_SO_XA_ID { get; set; }
        public Nullable<int> CO_SO_PHAN_LOAI { get; set; }
        public Nullable<int> CO_SO_CAP { get; set; }
    }
}

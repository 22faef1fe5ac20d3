/*
 * Holds one record per DOI_TUONG_ID as plain auto-properties with no logic. It uses the same
 * address block as the other record classes, a single SO_DIEN_THOAI in place of the parent contact
 * fields, a single-dose block, and the UV_1 to UV_5 date columns.
 */
using System;

namespace Business.CommonBusiness
{
    public class SoTiemChungA2PhuNuBO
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
        public String DIA_CHI_DANG_KY { get; set; }
        public String HO_TEN { get; set; }
        public String MA_DOI_TUONG { get; set; }
        public Int16? GIOI_TINH { get; set; }
        public String SO_DIEN_THOAI { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public Int32? VACXIN_ID { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public Int32? THU_TU_MUI_TIEM { get; set; }
        public Int16? TCDD { get; set; }
        public Int16? LICH_SU_TIEM_ACTIVE { get; set; }
        public Int16? TRANG_THAI_MUI_TIEM { get; set; }
        public DateTime? UV_1 { get; set; }
        public DateTime? UV_2 { get; set; }
        public DateTime? UV_3 { get; set; }
        public DateTime? UV_4 { get; set; }
        public DateTime? UV_5 { get; set; }
        /// <summary>
        /// TINH_TRANG_MANG_THAI is Int16?, the same type as SearchDoiTuongBO.TinhTrangMangThai, so
        /// a filter value compares with it without conversion.
        /// </summary>
        public Int16? TINH_TRANG_MANG_THAI { get; set; }

        /// <summary>
        /// Each UV_n date has its own Int16? UV_n_TRANG_THAI. The two are set independently, so a
        /// status can exist with no date, and a date with no status.
        /// </summary>
        public Int16? UV_1_TRANG_THAI { get; set; }
        public Int16? UV_2_TRANG_THAI { get; set; }
        public Int16? UV_3_TRANG_THAI { get; set; }
        public Int16? UV_4_TRANG_THAI { get; set; }
        public Int16? UV_5_TRANG_THAI { get; set; }
        public String GHI_CHU { get; set; }
    }
}

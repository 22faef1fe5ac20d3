/*
 * A flat row of person, family, address and vaccine-lot fields, with all dates kept as strings.
 * The three symptom dates are separate properties, and each can be null on its own.
 */
namespace Business.CommonBusiness
{
    public class DanhSachThongKePhanUngThongThuongSauTiem
    {
        public decimal DOI_TUONG_2_ID { get; set; }
        public string HO_TEN { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string NGAY_SINH { get; set; }
        /// <summary>
        /// GIOI_TINH, NGUOI_CHAM_SOC and NGUNG_THEO_DOI are non-nullable int codes, so an unset
        /// value reads as 0 and cannot be told apart from a stored 0.
        /// </summary>
        public int GIOI_TINH { get; set; }
        public string TEN_DAN_TOC { get; set; }
        public string HO_TEN_ME { get; set; }
        public string HO_TEN_BO { get; set; }
        public string HO_TEN_NGUOI_BAO_HO { get; set; }
        public int NGUOI_CHAM_SOC { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string TENTINH { get; set; }
        public string TENHUYEN { get; set; }
        public string TENXA { get; set; }
        public string TEN_THON_AP { get; set; }
        public decimal VACXIN_ID { get; set; }
        public string LO_VACXIN { get; set; }
        /// <summary>
        /// There is one string date per symptom column. A null string is the only way a row records
        /// that symptom as absent.
        /// </summary>
        public string NGAY_SOT_NHO_HON_BANG_39_DO { get; set; }
        public string NGAY_SUNG_DAU { get; set; }
        public string NGAY_TRIEU_CHUNG_KHAC { get; set; }
        public int NGUNG_THEO_DOI { get; set; }

        public string TEN_VACXIN { get; set; }
        public string LOAI_VAC_XIN { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public string SO_DANG_KY { get; set; }
        public string HAN_DUNG { get; set; }

    }
}

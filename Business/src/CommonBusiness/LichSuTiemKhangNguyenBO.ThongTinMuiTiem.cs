/*
 * Holds one row from the vaccination history queries, with each property named after a column
 * alias in their SELECT lists.
 */
namespace Business.CommonBusiness
{
    public partial class LichSuTiemKhangNguyenBO
    {
        public decimal LICH_SU_TIEM_ID { get; set; }
        public string NGAY_TIEM { get; set; }
        public string KHANG_NGUYEN_ID { get; set; }
        public string TEN_KHANG_NGUYEN { get; set; }
        public decimal VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string DS_KHANG_NGUYEN { get; set; }
        public string TCMR { get; set; }
        public string DUONG_DUNG { get; set; }
        /// <summary>
        /// STT is filled by the per-antigen form from lstkn.stt, while THU_TU_MUI_TIEM and
        /// SO_MUI_UV come only from the viewMode form.
        /// </summary>
        public int STT { get; set; }
        public int THU_TU_MUI_TIEM { get; set; }
        public int SO_MUI_UV { get; set; }
        public string TRANG_THAI_MUI_TIEM { get; set; }
        public int LOAI_CO_SO_TIEM { get; set; }
        public decimal CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }

        /// <summary>
        /// Each location id reads back 0 when its nullable backing value is null; for example,
        /// _tinhId null makes TINH_ID 0. The backing properties are public, so either one can be
        /// set.
        /// </summary>
        public decimal TINH_ID { get { return _tinhId ?? 0; } set { _tinhId = value; } }
        public decimal? _tinhId { get; set; }
        public decimal HUYEN_ID { get { return _huyenId ?? 0; } set { _huyenId = value; } }
        public decimal? _huyenId { get; set; }
        public decimal XA_ID { get { return _xaId ?? 0; } set { _xaId = value; } }
        public decimal? _xaId { get; set; }

        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }

        public string DIA_DIEM_TIEM_KHAC { get; set; }

        /// <summary>
        /// Filled only by the viewMode queries, from the creating user's facility.
        /// </summary>
        public string TEN_CO_SO_CAP_NHAT { get; set; }
        public decimal STT_DPT_VGB_HIB { get; set; }
    }
}

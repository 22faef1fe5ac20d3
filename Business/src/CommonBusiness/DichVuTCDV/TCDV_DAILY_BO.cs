/*
 * Data carriers with no logic: flat records, request and response shapes with lowercase property
 * names, and payment history rows. The lowercase classes have no JsonProperty attributes, so
 * Newtonsoft.Json uses the C# names themselves as JSON keys, while TcdvDichVu_PM_BO mixes
 * attributed and unattributed properties. Several fields appear in more than one class with
 * different types, so copying between classes needs explicit conversion.
 */
using System;
namespace Business.CommonBusiness.DichVuTCDV
{
    /// <summary>
    /// Mixes UPPER_SNAKE and PascalCase property names. NGAY_TAO is a non-nullable DateTime, so an
    /// unset instance reads DateTime.MinValue.
    /// </summary>
    public class TCDV_DAILY_BO
    {
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
        public string DIA_CHI { get; set; }
        public string EMAIL { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string GIAY_PHEP_KINH_DOANH { get; set; }
        public string MA_SO_THUE { get; set; }
        public string LINK_TRUY_CAP { get; set; }
        public string NDD_HO_TEN { get; set; }
        public string NDD_CHUC_VU { get; set; }
        public string NDD_SO_CMND { get; set; }
        public string NDD_DIEN_THOAI { get; set; }
        public string NDD_EMAIL { get; set; }
        public string NDD_STK_NGAN_HANG { get; set; }
        public string NDD_DIA_CHI_MO_TK { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string CTV_SO_DIEN_THOAI { get; set; }
        public DateTime NGAY_TAO { get; set; }
        public decimal? NguoiTao { get; set; }
        public decimal? NguoiSua { get; set; }
        public short TrangThai { get; set; }
        public decimal? CoSoId { get; set; }
        public string FileDinhKem { get; set; }
        /// <summary>
        /// A non-nullable decimal that defaults to 0 rather than null when not set.
        /// </summary>
        public decimal SoDuTaiKhoan { get; set; }
        public string TenTaiKhoan { get; set; }
        public string MA_CO_SO { get; set; }
        public string TEN_CO_SO { get; set; }
        public decimal DAI_LY_ID { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public int TRAI_NGHIEM { get; set; }
        public decimal? DV_TRAI_NGHIEM_ID { get; set; }
        public int LOAI_DICH_VU { get; set; }
        public decimal? DICH_VU_PHAN_MEM_ID { get; set; }
        /// <summary>
        /// Non-nullable here, while TcdvDichVu_PM_BO declares the same-named field as decimal?, so
        /// copying from there needs a null check.
        /// </summary>
        public decimal TCDV_QUY_MO_PHAN_MEM_ID { get; set; }
        public int? DONG_BO_BCCS { get; set; }
        public string MA_CONG_TAC_VIEN_MG { get; set; }
        public string CTV_SO_DIEN_THOAI_MG { get; set; }
    }
    /// <summary>
    /// Here tinh_id is int while huyen_id and xa_id are int?. TCDV_DAILY_BO uses int for all three,
    /// so a null huyen_id or xa_id must be handled when mapping between them.
    /// </summary>
    public class API_TCDV_DAILY_BO
    {
        public string ma_co_so { get; set; }
        public string ten_co_so { get; set; }
        public string tai_khoan_tcqg { get; set; }
        public int tinh_id { get; set; }
        public int? huyen_id { get; set; }
        public int? xa_id { get; set; }
        public string dia_chi { get; set; }
        public string email { get; set; }
        public string dien_thoai { get; set; }
        public string so_dkkd { get; set; }
        public string mst { get; set; }
        /// <summary>
        /// A nested object that serializes as JSON null when unset, not as an empty object.
        /// </summary>
        public NGUOI_DAI_DIEN_BO nguoi_dai_dien { get; set; }
    }
    public class NGUOI_DAI_DIEN_BO
    {
        public string ho_ten { get; set; }
        public string chuc_vu { get; set; }
        public string email { get; set; }
        public string dien_thoai { get; set; }
        public string tknh { get; set; }
        public string noi_dang_ky_tknh { get; set; }
    }
    /// <summary>
    /// A response envelope with an int code, a message and a typed data payload; data can be null,
    /// so check it before use.
    /// </summary>
    public class KET_QUA_DANG_KY_CS_DV
    {
        public int code { get; set; }
        public string message { get; set; }
        public DATA_DANG_KY_CS_DV data { get; set; }
    }
    public class DATA_DANG_KY_CS_DV
    {
        public string link_truy_cap { get; set; }
        public string ten_dang_nhap { get; set; }
        public string mat_khau { get; set; }
    }
    /// <summary>
    /// The same code, message and data envelope as KET_QUA_DANG_KY_CS_DV, with DATA_DANG_NHAP
    /// holding two token strings.
    /// </summary>
    public class KET_QUA_DANG_NHAP
    {
        public int code { get; set; }
        public string message { get; set; }
        public DATA_DANG_NHAP data { get; set; }
    }
    public class DATA_DANG_NHAP
    {
        public string token { get; set; }
        public string token_type { get; set; }
    }
    public class GET_TAI_LIEU
    {
        public string DUONG_DAN { get; set; }
        public string TEN_TAI_LIEU_GOC { get; set; }
        public int LOAI_TAI_LIEU { get; set; }
    }
    public class TcdvDichVuBO
    {
        public decimal DichVuId { get; set; }
        public string MaDichVu { get; set; }
        public string TenDichVu { get; set; }
        public string MoTa { get; set; }
        public decimal PhiDichVu { get; set; }
        public int LoaiDichVu { get; set; }
        public int ThoiGianNhan { get; set; }
        public int DonViThoiGian { get; set; }
        public decimal GiaBan { get; set; }
        public int SoTinNhan { get; set; }
        public decimal? NguoiTao { get; set; }
        public decimal? NguoiSua { get; set; }
    }
    /// <summary>
    /// Properties with JsonProperty use snake_case keys. SO_MUI_TIEM, SO_MUI_TIEM_TOI_DA and
    /// TCDV_QUY_MO_PHAN_MEM_ID have no attribute and serialize under their C# names.
    /// </summary>
    public class TcdvDichVu_PM_BO
    {

        [Newtonsoft.Json.JsonProperty("dich_vu_id")]
        public decimal DICH_VU_ID { get; set; }
        [Newtonsoft.Json.JsonProperty("ma_dich_vu")]
        public string MA_DICH_VU { get; set; }
        [Newtonsoft.Json.JsonProperty("ten_dich_vu")]
        public string TEN_DICH_VU { get; set; }
        [Newtonsoft.Json.JsonProperty("thoi_gian_su_dung")]
        public int? THOI_GIAN_SU_DUNG { get; set; }
        [Newtonsoft.Json.JsonProperty("don_vi_thoi_gian_su_dung")]
        public int? DON_VI_THOI_GIAN_SU_DUNG { get; set; }
        [Newtonsoft.Json.JsonProperty("phi_dich_vu")]
        public decimal PHI_DICH_VU { get; set; }
        [Newtonsoft.Json.JsonProperty("loai_dich_vu")]
        public int LOAI_DICH_VU { get; set; }
        public decimal SO_MUI_TIEM { get; set; }
        [Newtonsoft.Json.JsonProperty("mo_ta")]
        public string MO_TA { get; set; }
        /// <summary>
        /// JsonIgnore drops NGUOI_TAO and NGUOI_SUA both when writing and when reading JSON, so
        /// they must be set in code.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public decimal? NGUOI_TAO { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public decimal? NGUOI_SUA { get; set; }
        /// <summary>
        /// An int here, while TcdvQuyMoPhanMemBO holds SO_MUI_TIEM_TOI_DA as a decimal, so
        /// assigning from that class needs an explicit cast.
        /// </summary>
        public int SO_MUI_TIEM_TOI_DA { get; set; }
        public decimal? TCDV_QUY_MO_PHAN_MEM_ID { get; set; }
    }
    public class TcdvDichVuDangKyBO
    {
        /// <summary>
        /// Nullable ids allow an instance without DichVuDangKyId or DoiTuongId. DichVuId and both
        /// dates are non-nullable and default to 0 and DateTime.MinValue.
        /// </summary>
        public decimal? DichVuDangKyId { get; set; }
        public decimal? DoiTuongId { get; set; }
        public string MaDoiTuong { get; set; }
        public decimal DichVuId { get; set; }
        public DateTime NgayBatDau { get; set; }
        public DateTime NgayHetHan { get; set; }
        public string DienThoaiNhanTin { get; set; }
        public int? LoaiVi { get; set; }
    }
    public class TcdvThueBaoSmsBO
    {
        public decimal TCDV_THUE_BAO_SMS_ID { get; set; }
        public decimal? DOI_TUONG_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public decimal DICH_VU_ID { get; set; }
        public DateTime NGAY_BAT_DAU { get; set; }
        public DateTime NGAY_HET_HAN { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public decimal? DAI_LY_ID { get; set; }
    }
    public class TcdvLichSuNapTienBO
    {
        public int RowNo { get; set; }
        public decimal LichSuNapTienId { get; set; }
        public string MaTheCao { get; set; }
        public string SoSeri { get; set; }
        public DateTime NgayNap { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public decimal SoTien { get; set; }
        public string MaCongTacVien { get; set; }
        public string TenDangNhap { get; set; }
        public string TenCoSo { get; set; }
        public string SoDienThoai { get; set; }
        public string BillCode { get; set; }
        /// <summary>
        /// NgayGioNapSTR is a separate string beside the DateTime NgayNap; nothing here formats one
        /// from the other.
        /// </summary>
        public string NgayGioNapSTR { get; set; }
    }
    /// <summary>
    /// Property names are lowercase and become JSON keys as they are. A lowercase return would be a
    /// C# keyword and would need an @ prefix.
    /// </summary>
    public class LichSuDongBoVtpayLenBCCSBO
    {
        public decimal ID{ get; set; }
        public decimal RowNo{ get; set; }
        public string createusercode{ get; set; }
        public string custname{ get; set; }
        public string companyname{ get; set; }
        public string address{ get; set; }
        public string tin{ get; set; }
        public string telnumber{ get; set; }
        public string transcode{ get; set; }
        public string paymethod{ get; set; }
        public string email{ get; set; }
        public string paymethodtype{ get; set; }
        public string stockmodelcode{ get; set; }
        /// <summary>
        /// amount is a string and amount_number a separate decimal; neither is parsed from the
        /// other here.
        /// </summary>
        public string amount{ get; set; }
        public decimal amount_number { get; set; }
        public string saletransdate{ get; set; }
        public string revenueobjectcode{ get; set; }
        public string transtype{ get; set; }
        public string saletranstype{ get; set; }
        public string Return{ get; set; }
        public string createdate{ get; set; }
        public string responsecode{ get; set; }
        public string responsename{ get; set; }
        public string transactionid{ get; set; }
    }
    public class TcdvLichSuNapTienVtpayBO
    {
        public decimal ID { get; set; }
        public string BILLCODE{ get; set; }
        public string PRIORITY{ get; set; }
        public string TYPE{ get; set; }
        public string MERCHANT_CODE{ get; set; }
        public string ORDER_ID{ get; set; }
        public decimal AMOUNT{ get; set; }
        public string VERSION{ get; set; }
        public string CUST_MSISDN{ get; set; }
        public string ERROR_CODE{ get; set; }
        /// <summary>
        /// PAYMENT_STATUS is int?, so an absent status stays null rather than 0.
        /// </summary>
        public int? PAYMENT_STATUS{ get; set; }
        public string VT_TRANSACTION_ID{ get; set; }
        public string CHECK_SUM { get; set; }
        public decimal? DAI_LY_ID { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
    }
    public class TcdvQuyMoPhanMemBO
    {
        public decimal TCDV_QUY_MO_PHAN_MEM_ID { get; set; }
        public decimal SO_MUI_TIEM_TOI_DA { get; set; }
        public int IS_ACTIVE { get; set; }
    }
    public class TcdvThueBaoPhanMemBO
    {
        public decimal TcdvThueBaoPhanMemId { get; set; }
        public decimal CoSoId { get; set; }
        public decimal DaiLyId { get; set; }
        public DateTime NgayTao { get; set; }
        public DateTime? NgaySua { get; set; }
        public decimal TcdvDichVuPhanMemId { get; set; }
        /// <summary>
        /// HanSuDung is non-nullable while NgaySua is nullable, so an unset HanSuDung reads
        /// DateTime.MinValue.
        /// </summary>
        public DateTime HanSuDung { get; set; }
    }
}

/*
 * Carries agent data of the TCDV service: the agent record read for one facility, the paged search
 * filter and one search result row. The record and the row both hold two balances, matching the
 * two wallet types of WalletTypeConstant. SO_DU_TAI_KHOAN is the scratch-card balance and
 * SO_DU_TAI_KHOAN_VTPAY is the Viettel Pay one.
 */
using System;

namespace Business.CommonBusiness.DichVuTCDV
{
    /// <summary>
    /// An active agent of a facility (TCDV_DAI_LY), read by GetDaiLyByCoSoId.
    /// </summary>
    public class TcdvDaiLyBO
    {
        /// <summary>
        /// Nullable, while CoSoId is not, so an unset facility reads 0 but an unset agent id stays
        /// null.
        /// </summary>
        public decimal? DaiLyId { get; set; }
        public decimal CoSoId { get; set; }
        public string MaDaiLy { get; set; }
        public string SoDienThoai { get; set; }
        public byte? TrangThai { get; set; }
        public DateTime? NgayTao { get; set; }
        public decimal? NguoiTao { get; set; }
        public DateTime? NgaySua { get; set; }
        public decimal? NguoiSua { get; set; }
        public string MaCongTacVien { get; set; }
        /// <summary>
        /// The scratch-card balance defaults to 0 when unset, but the Viettel Pay one below stays
        /// null, so code adding the two must handle null.
        /// </summary>
        public decimal SoDuTaiKhoan { get; set; }
        public decimal? SoDuTaiKhoanVtpay { get; set; }
    }
    /// <summary>
    /// Paged agent search; a null filter is not applied.
    /// </summary>
    public class GetTcdvDaiLyInput
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// Besides null, CommonConstants defines -1 (PHAN_LOAI_CO_SO.TAT_CA) as no filter on
        /// facility type.
        /// </summary>
        public int? LoaiCoSo { get; set; }
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? XaId { get; set; }
        /// <summary>
        /// Besides null, CommonConstants defines -1 (TRANG_THAI_DAI_LY.TAT_CA) as no filter on
        /// agent state.
        /// </summary>
        public int? TrangThai { get; set; }
        public string TaiKhoan_MaCongTacVien_TenKhachHang { get; set; }
    }
    /// <summary>
    /// One agent row of the search, with its facility, place names and software subscription.
    /// </summary>
    public class GetTcdvDaiLyOutput
    {
        public int RowNo { get; set; }
        public string TEN_CO_SO { get; set; }
        public decimal? TINH_ID { get; set; }
        public decimal? HUYEN_ID { get; set; }
        public decimal? XA_ID { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public short? LOAI_CO_SO { get; set; }
        public decimal DAI_LY_ID { get; set; }
        public string MA_DAI_LY { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public byte? TRANG_THAI { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        /// <summary>
        /// Same balance pair as TcdvDaiLyBO: the first reads 0 when unset, the second can be null.
        /// </summary>
        public decimal SO_DU_TAI_KHOAN { get; set; }
        public decimal? SO_DU_TAI_KHOAN_VTPAY { get; set; }
        public string LINK_TRUY_CAP { get; set; }
        public string TENDANGNHAP { get; set; }
        public string TK_QUAN_TRI { get; set; }
        public string TEN_DICH_VU { get; set; }
        public decimal? TCDV_DICH_VU_PHAN_MEM_ID { get; set; }
        /// <summary>
        /// Kept as a nullable DateTime, unlike the text HAN_SU_DUNG of GetQuyMoCSTCOutput, so
        /// formatting is left to whoever shows it.
        /// </summary>
        public DateTime? HAN_SU_DUNG { get; set; }
        public short? DONG_BO_BCCS { get; set; }
        /// <summary>
        /// Compared with ENUM_LOAI_DICH_VU, where 1 marks a text-message package.
        /// </summary>
        public short? LOAI_DICH_VU { get; set; }
    }
}

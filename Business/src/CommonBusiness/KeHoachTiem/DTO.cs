/*
 * Data carriers for Newtonsoft.Json with no logic of their own: JsonProperty maps each member to a
 * fixed JSON key, and JsonIgnore members stay out of the JSON and only hold values in memory.
 * ThanhPhanBuoiTiemOutputDto, TheoDoiSauTiemDto and ThucHienTiemDto nest other DTOs, including
 * PhanUngSauTiemBO from Business.CommonBusiness.NiisBO, so a single payload forms one JSON tree.
 */
using System;
using System.Collections.Generic;
using Business.CommonBusiness.NiisBO;
using Newtonsoft.Json;

namespace Business.CommonBusiness.KeHoachTiem
{
    public class KhamSangLocDto
    {
        /// <summary>
        /// Keys mix upper-case and lower snake_case within the same class, and output writes each
        /// one exactly as mapped; JsonProperty("X") and PropertyName = "x" are the same setting.
        /// </summary>
        [JsonProperty("KE_HOACH_TIEM_ID")]
        public long? KeHoachTiemId { get; set; }
        [JsonProperty("DANH_SACH_TRE_TIEM_ID")]
        public long? DanhSachTreTiemId { get; set; }
        [JsonProperty("KHAM_SANG_LOC_ID")]
        public long? KhamSangLocId { get; set; }
        /// <summary>
        /// Because DoiTuongId is ignored, the JSON form names the record only through MaDoiTuong.
        /// </summary>
        [JsonIgnore]
        public long? DoiTuongId { get; set; }
        [JsonProperty("MA_DOI_TUONG")]
        public string MaDoiTuong { get; set; }
        [JsonProperty("PHAN_LOAI")]
        public int? PhanLoai { get; set; }
        [JsonProperty("NOI_DUNG")]
        public string NoiDung { get; set; }
        /// <summary>
        /// Dates here travel as strings and this class does not parse them.
        /// </summary>
        [JsonProperty(PropertyName = "ngay_kham_sang_loc")]
        public string NgayKhamSangLoc { get; set; }
        [JsonProperty(PropertyName = "can_bo_kham_sang_loc_id")]
        public decimal? CanBoKhamSangLocId { get; set; }
        [JsonProperty(PropertyName = "ten_can_bo_kham_sang_loc")]
        public string TenCanBoKhamSangLoc { get; set; }
        [JsonProperty(PropertyName = "du_dieu_kien_tiem")]
        public short? DuDieuKienTiem { get; set; }
        [JsonProperty(PropertyName = "ket_luan")]
        public short? KetLuan { get; set; }
    }
    public class ThanhPhanBuoiTiemOutputDto
    {
        [JsonProperty("phu_trach")]
        public CanBoBuoiTiemDto PhuTrach { get; set; }
        [JsonProperty("kham_sang_loc")]
        public List<CanBoBuoiTiemDto> KhamSangLoc { get; set; }
        [JsonProperty("theo_doi_sau_tiem")]
        public List<CanBoBuoiTiemDto> TheoDoiSauTiem { get; set; }
        [JsonProperty("tiep_don")]
        public List<CanBoBuoiTiemDto> TiepDon { get; set; }
        [JsonProperty("thuc_hien_tiem")]
        public List<CanBoBuoiTiemDto> ThucHienTiem { get; set; }
        [JsonProperty("ky_thu_moi")]
        public CanBoBuoiTiemDto KyThuMoi { get; set; }
    }
    public class TheoDoiSauTiemDto
    {
        [JsonProperty("can_bo_theo_doi_id")]
        public long? CanBoTheoDoiId { get; set; }
        [JsonProperty("ten_can_bo_theo_doi")]
        public string TenCanBoTheoDoi { get; set; }
        [JsonProperty("phan_ung_sau_tiem")]
        public PhanUngSauTiemBO PhanUngSauTiem { get; set; }
    }
    public class ThucHienTiemDto
    {
        /// <summary>
        /// HoanThanhTiem is a non-nullable bool, so a payload without the key reads false.
        /// </summary>
        [JsonProperty("hoan_thanh_tiem")]
        public bool HoanThanhTiem { get; set; }
        [JsonProperty("thoi_gian_hoan_thanh")]
        public string ThoiGianHoanThanh { get; set; }
        [JsonProperty("can_bo_tiem_id")]
        public long? CanBoTiemId { get; set; }
        [JsonProperty("ds_vacxin")]
        public List<DanhSachVacxinTiemDto> DsVacxinTiem { get; set; }
    }

    public class TiepDonDto
    {
        [JsonProperty("TIEP_DON_ID")]
        public long? TiepDonId { get; set; }
        [JsonProperty("NGAY_TIEP_DON")]
        public string NgayTiepDon { get; set; }
        /// <summary>
        /// DtNgayTiepDon is ignored in JSON, and nothing here links it to NgayTiepDon, so whichever
        /// one a caller fills, the other keeps its default.
        /// </summary>
        [JsonIgnore]
        public DateTime DtNgayTiepDon { get; set; }
        [JsonProperty("CAN_BO_TIEP_DON_ID")]
        public long? CanBoTiepDonId { get; set; }
        [JsonProperty("TEN_CAN_BO_TIEP_DON")]
        public string TenCanBoTiepDon { get; set; }
        [JsonIgnore]
        public long DoiTuongId { get; set; }
        [JsonProperty("MA_DOI_TUONG")]
        public string MaDoiTuong { get; set; }
        /// <summary>
        /// KeHoachTiemId and DanhSachTreTiemId are non-nullable long here, unlike in
        /// KhamSangLocDto, so a missing key reads 0 rather than null.
        /// </summary>
        [JsonProperty("KE_HOACH_TIEM_ID")]
        public long KeHoachTiemId { get; set; }
        [JsonProperty("DANH_SACH_TRE_TIEM_ID")]
        public long DanhSachTreTiemId { get; set; }
    }
}

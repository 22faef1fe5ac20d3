/*
 * Describes one scheduled entry for Newtonsoft JSON, with snake_case names set by JsonProperty, a
 * nested vaccine list and a nested DoiTuongBO. Two dates are sent as strings. Each is paired with
 * an ignored DateTime property whose setter also rewrites the string, so setting the DateTime form
 * keeps both in step.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class DanhSachHenTiemBO
    {
        /// <summary>
        /// The backing fields change only through the DateTime setters. Setting or deserializing
        /// the string properties leaves them untouched, so the DateTime getters can lag behind the
        /// strings.
        /// </summary>
        private DateTime _dtNgayDuDinhTiem;
        private DateTime? _dtThoiGianMoiTiem;

        [JsonProperty("ke_hoach_tiem_id")]
        public long KeHoachTiemId { get; set; }

        [JsonProperty("ke_hoach_tiem_chi_tiet_id")]
        public long KeHoachTiemChiTietId { get; set; }

        [JsonProperty("ngay_du_dinh_tiem")]
        public string NgayDuDinhTiem { get; set; }
        [JsonIgnore]
        public DateTime DtNgayDuDinhTiem
        {
            get => _dtNgayDuDinhTiem;
            set
            {
                _dtNgayDuDinhTiem = value;
                // The custom format gives a two-digit day, a two-digit month and a four-digit
                // year, and drops the time. The '/' is replaced by the current culture's date
                // separator.
                NgayDuDinhTiem = value.ToString("dd/MM/yyyy");
            }
        }

        [JsonProperty("thu_tu_ngay_tiem")]
        public int ThuTuNgayTiem { get; set; }

        [JsonProperty("danh_sach_tre_tiem_id")]
        public long DanhSachTreTiemId { get; set; }

        [JsonProperty("thoi_gian_tiem")]
        public int ThoiGianTiem { get; set; }

        [JsonProperty("trang_thai")]
        public int? TrangThai { get; set; }

        [JsonProperty("da_moi_tiem")]
        public int? DaMoiTiem { get; set; }

        [JsonProperty("thoi_gian_moi_tiem")]
        public string ThoiGianMoiTiem { get; set; }
        [JsonIgnore]
        public DateTime? DtThoiGianMoiTiem
        {
            get => _dtThoiGianMoiTiem;
            set
            {
                _dtThoiGianMoiTiem = value;
                // A null value also clears the string, so both forms are null together.
                if (value != null) ThoiGianMoiTiem = value.Value.ToString("dd/MM/yyyy");
                else
                    ThoiGianMoiTiem = null;
            }
        }

        [JsonProperty("loai_doi_tuong")]
        public short? LoaiDoiTuong { get; set; }

        [JsonProperty("ngay_gio_hen_tiem")]
        public string NgayGioHenTiem { get; set; }

        [JsonProperty("loai_gio_hen_tiem")]
        public short? LoaiGioHenTiem { get; set; }

        [JsonProperty("ds_vacxin")]
        public List<DanhSachHenTiemVacxinBO> DsVacxin { get; set; }

        [JsonProperty("doi_tuong")]
        public DoiTuongBO DoiTuong { get; set; }
    }
}

/*
 * Declares three flat records: two bound to snake_case keys by JsonProperty and
 * LichSuTiemUpdateModel, keyed by its own property names.
 */
using System;
using Newtonsoft.Json;

namespace NiisApiGateway.Models.LichSuTiem
{
    public class KiemTraMuiTiemModel
    {
        /// <summary>
        /// DsMaDoiTuong carries any number of entries, including none, under one key; the three
        /// filters below are nullable, so an absent key stays null rather than 0.
        /// </summary>
        [JsonProperty(PropertyName = "ds_ma_doi_tuong")]
        public string[] DsMaDoiTuong { get; set; }
        [JsonProperty(PropertyName = "khang_nguyen_id")]
        public int? KhangNguyenId { get; set; }
        [JsonProperty(PropertyName = "vacxin_id")]
        public int? VacxinId { get; set; }
        [JsonProperty(PropertyName = "thu_tu_mui_tiem")]
        public int? ThuTuMuiTiem { get; set; }
    }

    public class ThemKetQuaTiemModel
    {
        [JsonProperty(PropertyName = "hssk_id")]
        public int? HSSK_ID { get; set; }
        [JsonProperty(PropertyName = "ho_ten")]
        public string hoTen { get; set; }
        [JsonProperty(PropertyName = "ngay_sinh")]
        public string ngaySinh { get; set; }
        /// <summary>
        /// tinh, huyen and xa sit under keys ending in _id but are typed string, unlike the int?
        /// ids in CoSoModel.
        /// </summary>
        [JsonProperty(PropertyName = "tinh_id")]
        public string tinh { get; set; }
        [JsonProperty(PropertyName = "huyen_id")]
        public string huyen { get; set; }
        [JsonProperty(PropertyName = "xa_id")]
        public string xa { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string soDienThoai { get; set; }
        [JsonProperty(PropertyName = "ten_vacxin")]
        public string tenVacXin { get; set; }
        [JsonProperty(PropertyName = "thu_tu_mui_tiem")]
        public int? thuTuMuiTiem { get; set; }
        [JsonProperty(PropertyName = "so_lo_vacxin")]
        public string soLoVacxin { get; set; }
        [JsonProperty(PropertyName = "ke_hoach_tiem_id")]
        public string KeHoachTiemID { get; set; }
        [JsonProperty(PropertyName = "ngay_tiem")]
        public string ngayTiem { get; set; }
        /// <summary>
        /// ma_cskcb and ten_can_bo_tiem use property names identical to their keys, while the other
        /// properties in this class do not.
        /// </summary>
        [JsonProperty(PropertyName = "ma_cskcb")]
        public string ma_cskcb { get; set;  }
        [JsonProperty(PropertyName = "ten_can_bo_tiem")]
        public string ten_can_bo_tiem { get; set; }
    }

    public class LichSuTiemUpdateModel
    {
        /// <summary>
        /// With no attributes the keys are lich_su_tiem_id and ket_qua; lich_su_tiem_id is Decimal,
        /// so fractional JSON numbers are accepted.
        /// </summary>
        public Decimal lich_su_tiem_id { get; set; }
        public Int32 ket_qua { get; set; }
    }
}

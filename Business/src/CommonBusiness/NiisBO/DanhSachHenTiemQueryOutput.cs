/*
 * Receives one flat result row holding the JSON-visible scalar fields of DanhSachHenTiemBO, the
 * person's details and a single vaccine entry side by side. No JsonProperty is set, so property
 * names double as JSON names. The four vaccine columns line up one to one with
 * DanhSachHenTiemVacxinBO's properties.
 */
using Newtonsoft.Json;
using System;

namespace Business.CommonBusiness.NiisBO
{
    public class DanhSachHenTiemQueryOutput
    {
        public long ke_hoach_tiem_id { get; set; }
        public long ke_hoach_tiem_chi_tiet_id { get; set; }
        /// <summary>
        /// Kept as a string, so it can be copied straight to NgayDuDinhTiem without going through
        /// the DtNgayDuDinhTiem setter.
        /// </summary>
        public string ngay_du_dinh_tiem { get; set; }
        public int thu_tu_ngay_tiem { get; set; }
        public long danh_sach_tre_tiem_id { get; set; }
        /// <summary>
        /// doi_tuong_id has no counterpart in DanhSachHenTiemBO, which carries the person only as a
        /// nested object.
        /// </summary>
        public long doi_tuong_id { get; set; }
        public int thoi_gian_tiem { get; set; }
        public int? trang_thai { get; set; }
        public int? da_moi_tiem { get; set; }
        public string thoi_gian_moi_tiem { get; set; }
        public short? loai_doi_tuong { get; set; }
        public string ngay_gio_hen_tiem { get; set; }
        public short? loai_gio_hen_tiem { get; set; }
        public string ma_doi_tuong { get; set; }
        public string ho_ten { get; set; }
        /// <summary>
        /// ho_ten_en and dt_ngay_sinh are hidden from Newtonsoft JSON in both directions, so they
        /// exist only in memory. Nothing here ties dt_ngay_sinh to ngay_sinh.
        /// </summary>
        [JsonIgnore]
        public string ho_ten_en { get; set; }
        public string ngay_sinh { get; set; }
        [JsonIgnore]
        public DateTime? dt_ngay_sinh { get; set; }
        public short? gioi_tinh { get; set; }
        public string ten_bo { get; set; }
        public string cmt_bo { get; set; }
        public string dien_thoai_bo { get; set; }
        public int? nam_sinh_bo { get; set; }
        public string ten_me { get; set; }
        public string cmt_me { get; set; }
        public string dien_thoai_me { get; set; }
        public int? nam_sinh_me { get; set; }
        public string ten_nguoi_bao_ho { get; set; }
        public string cmt_nguoi_bao_ho { get; set; }
        public string dien_thoai_nguoi_bao_ho { get; set; }
        public int? nam_sinh_nguoi_bao_ho { get; set; }
        public short? nguoi_cham_soc { get; set; }
        public int? dan_toc_id { get; set; }
        public string ten_dan_toc { get; set; }
        public int? ton_giao_id { get; set; }
        public string ten_ton_giao { get; set; }
        public string so_dien_thoai { get; set; }
        public string ma_dinh_danh { get; set; }
        public string the_bhyt { get; set; }
        public short? tiem_chung_day_du { get; set; }
        public string ngay_tiem_chung_day_du { get; set; }
        public string ho_khau_dia_chi { get; set; }
        public int? ho_khau_thon_ap_id { get; set; }
        public string ho_khau_ten_thon_ap { get; set; }
        /// <summary>
        /// The xa, huyen and tinh ids of both addresses are non-nullable, so a missing value reads
        /// as 0. The thon_ap ids stay nullable.
        /// </summary>
        public int ho_khau_xa_id { get; set; }
        public string ho_khau_ten_xa { get; set; }
        public int ho_khau_huyen_id { get; set; }
        public string ho_khau_ten_huyen { get; set; }
        public int ho_khau_tinh_id { get; set; }
        public string ho_khau_ten_tinh { get; set; }
        public string tam_tru_dia_chi { get; set; }
        public int? tam_tru_thon_ap_id { get; set; }
        public string tam_tru_ten_thon_ap { get; set; }
        public int tam_tru_xa_id { get; set; }
        public string tam_tru_ten_xa { get; set; }
        public int tam_tru_huyen_id { get; set; }
        public string tam_tru_ten_huyen { get; set; }
        public int tam_tru_tinh_id { get; set; }
        public string tam_tru_ten_tinh { get; set; }
        public int? vacxin_id { get; set; }
        /// <summary>
        /// The vaccine columns are nullable, so a row without a vaccine carries nulls.
        /// danh_sach_vacxin_tiem_id needs a value chosen for null before it is copied to the
        /// non-nullable long on DanhSachHenTiemVacxinBO.
        /// </summary>
        public long? danh_sach_vacxin_tiem_id { get; set; }
        public short? thu_tu_mui_tiem { get; set; }
        public string ten_vacxin { get; set; }
        public string ghi_chu { get; set; }
    }
}

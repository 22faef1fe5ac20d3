/*
 * Represents a booking for Newtonsoft JSON whose visible shape is the booking fields plus a nested
 * doi_tuong and a ds_vacxin list. Every property in the two regions and the three single-vaccine
 * fields is JsonIgnore'd, so none is written to or filled from JSON. They hold flat values next to
 * the nested objects, and nothing in this class copies between the flat and nested forms.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class DatTiemBO
    {
        /// <summary>
        /// Both ids are non-nullable decimal and trang_thai is a non-nullable int, so each reads as
        /// 0 when absent from the JSON.
        /// </summary>
        public decimal lich_dat_tiem_id { get; set; }
        public decimal thue_bao_id { get; set; }
        public string dien_thoai_dat_tiem { get; set; }
        /// <summary>
        /// ngay_dat_tiem and thoi_gian_dat_tiem are plain strings, and no format is applied or
        /// checked here.
        /// </summary>
        public string ngay_dat_tiem { get; set; }
        public string thoi_gian_dat_tiem { get; set; }
        public string email { get; set; }
        public int trang_thai { get; set; }
        public string ghi_chu { get; set; }
        public DoiTuongBO doi_tuong { get; set; }

        #region Parent or Child

        [JsonIgnore]
        public string ma_doi_tuong { get; set; }
        [JsonIgnore]
        public string ho_ten { get; set; }
        [JsonIgnore]
        public string ngay_sinh { get; set; }
        [JsonIgnore]
        public short? gioi_tinh { get; set; }
        [JsonIgnore]
        public int? dan_toc_id { get; set; }
        [JsonIgnore]
        public string so_dien_thoai { get; set; }
        [JsonIgnore]
        public string cmnd { get; set; }
        /// <summary>
        /// The address ids are non-nullable int, so an unset value is 0, whereas dan_toc_id and the
        /// nam_sinh fields stay nullable.
        /// </summary>
        [JsonIgnore]
        public int ho_khau_tinh_id { get; set; }
        [JsonIgnore]
        public int ho_khau_huyen_id { get; set; }
        [JsonIgnore]
        public int ho_khau_xa_id { get; set; }
        [JsonIgnore]
        public string ho_khau_dia_chi { get; set; }
        [JsonIgnore]
        public int tam_tru_tinh_id { get; set; }
        [JsonIgnore]
        public int tam_tru_huyen_id { get; set; }
        [JsonIgnore]
        public int tam_tru_xa_id { get; set; }
        [JsonIgnore]
        public string tam_tru_dia_chi { get; set; }
        [JsonIgnore]
        public short? tiem_chung_day_du { get; set; }
        [JsonIgnore]
        public string ngay_tiem_chung_day_du { get; set; }
        [JsonIgnore]
        public short? so_mui_uvss_me_tiem { get; set; }
        [JsonIgnore]
        public short? tre_duoc_bao_ve_uvss { get; set; }
        #endregion

        #region Người chăm sóc

        [JsonIgnore]
        public string ten_me { get; set; }
        [JsonIgnore]
        public int? nam_sinh_me { get; set; }
        [JsonIgnore]
        public string dien_thoai_me { get; set; }
        [JsonIgnore]
        public string cmt_me { get; set; }

        [JsonIgnore]
        public string ten_bo { get; set; }
        [JsonIgnore]
        public int? nam_sinh_bo { get; set; }
        [JsonIgnore]
        public string dien_thoai_bo { get; set; }
        [JsonIgnore]
        public string cmt_bo { get; set; }

        [JsonIgnore]
        public string ten_nguoi_bao_ho { get; set; }
        [JsonIgnore]
        public int? nam_sinh_nguoi_bao_ho { get; set; }
        [JsonIgnore]
        public string cmt_nguoi_bao_ho { get; set; }
        [JsonIgnore]
        public string dien_thoai_nguoi_bao_ho { get; set; }

        #endregion

        public List<VacxinBO> ds_vacxin { get; set; }
        /// <summary>
        /// vacxin_id holds a single value beside the ds_vacxin list. It defaults to 0 and is never
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public int vacxin_id { get; set; }
        [JsonIgnore]
        public string ten_vacxin { get; set; }
        [JsonIgnore]
        public string khang_nguyen { get; set; }

    }
}

/*
 * Maps a detailed reaction report. It reuses KetQuaPhanUngSauTiem for result items and
 * NoiXuTriSauTiemBO for treatment places, and it adds free text for other results and history. All
 * dates, including NGAY_TU_VONG, stay raw strings. Numeric codes are nullable shorts, so an absent
 * key stays null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Business.CommonBusiness.NiisBO
{
    public class PhanUngNangBO
    {
        [JsonProperty(PropertyName = "ngay_phan_ung")]
        public string NGAY_PHAN_UNG { get; set; }

        /// <summary>
        /// Both lists may be null when their keys are missing, so callers should check before
        /// enumerating.
        /// </summary>
        [JsonProperty(PropertyName = "ket_qua")]
        public List<KetQuaPhanUngSauTiem> KET_QUA { get; set; }

        [JsonProperty(PropertyName = "ket_qua_khac")]
        public string KET_QUA_KHAC { get; set; }

        [JsonProperty(PropertyName = "tien_su_benh_tat")]
        public string TIEN_SU_BENH_TAT { get; set; }

        [JsonProperty(PropertyName = "xu_tri_sau_tiem")]
        public short? XU_TRI_SAU_TIEM { get; set; }

        [JsonProperty(PropertyName = "noi_xu_tri")]
        public List<NoiXuTriSauTiemBO> NOI_XU_TRI { get; set; }

        [JsonProperty(PropertyName = "tinh_trang_hien_tai")]
        public short? TINH_TRANG_HIEN_TAI { get; set; }

        [JsonProperty(PropertyName = "ghi_chu_tinh_trang_hien_tai")]
        public string GHI_CHU_TINH_TRANG_HIEN_TAI { get; set; }

        [JsonProperty(PropertyName = "ngay_tu_vong")]
        public string NGAY_TU_VONG { get; set; }

        [JsonProperty(PropertyName = "nguoi_xu_tri")]
        public string NGUOI_XU_TRI { get; set; }

        [JsonProperty(PropertyName = "nguoi_bao_cao")]
        public string NGUOI_BAO_CAO { get; set; }
    }
}

/*
 * Groups one reaction report: a numeric type plus three optional sub-objects. Nothing here ties
 * LOAI_PHAN_UNG to which sub-object is filled.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness.NiisBO
{
    public class PhanUngSauTiemBO
    {
        /// <summary>
        /// Non-nullable, so it reads 0 when the key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "loai_phan_ung")]
        public short LOAI_PHAN_UNG { get; set; }

        [JsonProperty(PropertyName = "phan_ung_thong_thuong")]
        public PhanUngThongThuongBO PHAN_UNG_THONG_THUONG { get; set; }

        [JsonProperty(PropertyName = "phan_ung_nang")]
        public PhanUngNangBO PHAN_UNG_NANG { get; set; }

        [JsonProperty(PropertyName = "phan_ung_khac")]
        public PhanUngKhacBO PHAN_UNG_KHAC { get; set; }
    }
}

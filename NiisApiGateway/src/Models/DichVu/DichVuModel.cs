/*
 * Declares several flat records that Newtonsoft.Json binds to snake_case keys.
 */
using Newtonsoft.Json;

namespace NiisApiGateway.Models.DichVu
{
    public class DangKyDichVuModel
    {
        [JsonProperty(PropertyName = "ma_dich_vu")]
        public string MaDichVu { get; set; }
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MaDoiTuong { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SoDienThoai { get; set; }
        /// <summary>
        /// LoaiVi is int? here, so a missing "loai_vi" stays null; in GuiTinNhanModel the same key
        /// is a plain int and a missing value becomes 0 instead.
        /// </summary>
        [JsonProperty(PropertyName = "loai_vi")]
        public int? LoaiVi { get; set; }
    }

    public class DoiSoDienThoaiModel
    {
        /// <summary>
        /// Uses the positional JsonProperty constructor, which sets the same key as PropertyName =
        /// ... does in the other classes.
        /// </summary>
        [JsonProperty("ma_doi_tuong")]
        public string MaDoiTuong { get; set; }
        [JsonProperty("ma_dich_vu")]
        public string MaDichVu { get; set; }
        [JsonProperty("so_dien_thoai_cu")]
        public string SoDienThoaiCu { get; set; }
        [JsonProperty("so_dien_thoai_moi")]
        public string SoDienThoaiMoi { get; set; }
    }

    public class GuiTinNhanModel
    {
        [JsonProperty(PropertyName = "ma_doi_tuong")]
        public string MaDoiTuong { get; set; }
        [JsonProperty(PropertyName = "so_dien_thoai")]
        public string SoDienThoai { get; set; }
        [JsonProperty(PropertyName = "noi_dung")]
        public string NoiDung { get; set; }
        /// <summary>
        /// Non-nullable, so an absent "loai_vi" cannot be told apart from an explicit 0.
        /// </summary>
        [JsonProperty(PropertyName = "loai_vi")]
        public int LoaiVi { get; set; }
    }

    public class NapTienModel
    {
        [JsonProperty(PropertyName = "ma_the_cao")]
        public string MaTheCao { get; set; }
        [JsonProperty(PropertyName = "so_seri")]
        public string SoSeri { get; set; }
    }

    public class DangKyPhanMemModel
    {
        /// <summary>
        /// Upper-case properties map to lower-case keys; SO_LUONG is a plain int defaulting to 0
        /// while LOAI_VI may stay null.
        /// </summary>
        [JsonProperty(PropertyName = "ma_dich_vu")]
        public string MA_DICH_VU { get; set; }
        [JsonProperty(PropertyName = "so_luong")]
        public int SO_LUONG { get; set; }
        [JsonProperty(PropertyName = "loai_vi")]
        public int? LOAI_VI { get; set; }
    }
}

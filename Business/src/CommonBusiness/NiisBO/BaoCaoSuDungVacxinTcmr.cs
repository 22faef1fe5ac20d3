/*
 * Maps one row of a vaccine usage report to snake_case JSON keys through Newtonsoft JsonProperty
 * attributes, so the keys stay fixed even if a C# property is renamed. The counts are non-nullable
 * ints that read as 0 when a key is absent, while the text fields stay null.
 */
namespace Business.CommonBusiness.NiisBO
{
    #region using
    using Newtonsoft.Json;
    #endregion

    public class BaoCaoSuDungVacxinTcmr
    {
        [JsonProperty(PropertyName = "ten_vat_tu")]
        public string TenVatTu { get; set; }

        [JsonProperty(PropertyName = "so_doi_tuong_duoc_tiem")]
        public int SoDoiTuongDuocTiem { get; set; }

        [JsonProperty(PropertyName = "so_ton_tai_kho_don_vi")]
        public int SoTonTaiKhoDonVi { get; set; }

        [JsonProperty(PropertyName = "so_ton_tai_tuyen_duoi")]
        public int SoTonTaiTuyenDuoi { get; set; }

        [JsonProperty(PropertyName = "so_moi_nhan")]
        public int SoMoiNhan { get; set; }

        [JsonProperty(PropertyName = "so_cap_phat")]
        public int SoCapPhat { get; set; }

        [JsonProperty(PropertyName = "so_su_dung")]
        public int SoSuDung { get; set; }

        [JsonProperty(PropertyName = "so_huy_tai_kho_don_vi")]
        public int SoHuyTaiKhoDonVi { get; set; }

        [JsonProperty(PropertyName = "so_huy_tai_tuyen_duoi")]
        public int SoHuyTaiTuyenDuoi { get; set; }

        [JsonProperty(PropertyName = "so_hien_con_tai_don_vi_so_luong")]
        public int SoHienConTaiDonViSoLuong { get; set; }

        [JsonProperty(PropertyName = "so_hien_con_tai_don_vi_han_dung_gan_nhat")]
        public string SoHienConTaiDonViHanDungGanNhat { get; set; }

        [JsonProperty(PropertyName = "so_hien_con_tai_tuyen_duoi")]
        public int SoHienConTaiTuyenDuoi { get; set; }

        /// <summary>
        /// The JSON key here reads han_dung while the property name reads HanSuDung; clients only
        /// ever see the key, so any matching must go by the attribute.
        /// </summary>
        [JsonProperty(PropertyName = "so_hien_con_han_dung_gan_nhat")]
        public string SoHienConHanSuDungGanNhat { get; set; }

        [JsonProperty(PropertyName = "so_hien_con_su_dung_trong_may_thang")]
        public int SoHienConSuDungTrongMayThang { get; set; }

        /// <summary>
        /// The only nullable count: a missing or null value stays null instead of becoming 0, and
        /// it is written back as null unless the serializer settings skip nulls.
        /// </summary>
        [JsonProperty(PropertyName = "he_so_su_dung")]
        public int? HeSoSuDung { get; set; }

        [JsonProperty(PropertyName = "ghi_chu")]
        public string GhiChu { get; set; }
    }
}

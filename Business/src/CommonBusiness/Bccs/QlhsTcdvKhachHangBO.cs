/*
 * Describes a JSON document whose top level holds a basic-info object, a list of papers, a
 * representative, a subscription object and a list of attachments, each mapped to a nested class
 * by Newtonsoft.Json attributes. Alongside these, QlhsTcdvKhachHangBO carries flat copies of many
 * nested fields marked JsonIgnore. Those copies are never read from or written to JSON, and
 * nothing in this file copies values between them and the nested objects. The caller must
 * therefore fill each side it needs.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Business.CommonBusiness.Bccs
{
    public class QlhsTcdvKhachHangBO
    {
        [JsonProperty(PropertyName = "thong_tin_co_ban")]
        public ThongTinCoBanBO ThongTinCoBan { get; set; }

        [JsonProperty(PropertyName = "ds_giay_to")]
        public List<GiayTo> DsGiayTo { get; set; }

        [JsonProperty(PropertyName = "nguoi_dai_dien")]
        public NguoiDaiDien NguoiDaiDien { get; set; }

        [JsonProperty(PropertyName = "thue_bao")]
        public ThueBao ThueBao { get; set; }

        [JsonProperty(PropertyName = "ds_ho_so_dinh_kem")]
        public List<HoSoDinhKem> DsHoSoDinhKem { get; set; }

        /// <summary>
        /// Json.NET ignores this property in both directions, so setting it does not change the
        /// serialized ThongTinCoBan.TenKhachHang.
        /// </summary>
        [JsonIgnore]
        public string TenKhachHang { get; set; }

        [JsonIgnore]
        public string MaKhachHang { get; set; }

        [JsonIgnore]
        public string DiaChi { get; set; }

        [JsonIgnore]
        public string DienThoaiLienHe { get; set; }

        [JsonIgnore]
        public string Email { get; set; }

        /// <summary>
        /// The flat long ids default to 0 when not set, unlike the string copies, which stay null.
        /// </summary>
        [JsonIgnore]
        public long MaTinh { get; set; }

        [JsonIgnore]
        public string TenTinh { get; set; }

        [JsonIgnore]
        public long MaHuyen { get; set; }

        [JsonIgnore]
        public string TenHuyen { get; set; }

        [JsonIgnore]
        public long MaXa { get; set; }

        [JsonIgnore]
        public string TenXa { get; set; }

        [JsonIgnore]
        public string NddHoTen { get; set; }

        [JsonIgnore]
        public string NddChucVu { get; set; }

        [JsonIgnore]
        public string NddCMT { get; set; }

        /// <summary>
        /// TaiKhoanTcqg and TK_TCQG are both ignored flat strings. Only ThueBao.TaiKhoanTcqg
        /// reaches JSON, under the key tk_tcqg.
        /// </summary>
        [JsonIgnore]
        public string TaiKhoanTcqg { get; set; }

        [JsonIgnore]
        public string GPKD { get; set; }

        [JsonIgnore]
        public string MST { get; set; }

        [JsonIgnore]
        public string TK_TCQG { get; set; }

        [JsonIgnore]
        public string NgayBatDau { get; set; }

        [JsonIgnore]
        public string NgayKetThuc { get; set; }

        [JsonIgnore]
        public string MaGoiCuoc { get; set; }

        [JsonIgnore]
        public string TenGoiCuoc { get; set; }

        [JsonIgnore]
        public string MaCTV { get; set; }

        [JsonIgnore]
        public string NgayTacDong { get; set; }
    }

    public class ThongTinCoBanBO
    {
        [JsonProperty("ten_khach_hang")]
        public string TenKhachHang { get; set; }

        [JsonProperty("ma_khach_hang")]
        public string MaKhachHang { get; set; }

        [JsonProperty("dia_chi")]
        public string DiaChi { get; set; }

        [JsonProperty("dien_thoai_lien_he")]
        public string DienThoaiLienHe { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// The long keys are non-nullable. A missing key leaves 0, and a JSON null makes Json.NET
        /// throw under its default settings.
        /// </summary>
        [JsonProperty("ma_tinh")]
        public long MaTinh { get; set; }

        [JsonProperty("ten_tinh")]
        public string TenTinh { get; set; }

        [JsonProperty("ma_huyen")]
        public long MaHuyen { get; set; }

        [JsonProperty("ten_huyen")]
        public string TenHuyen { get; set; }

        [JsonProperty("ma_xa")]
        public long MaXa { get; set; }

        [JsonProperty("ten_xa")]
        public string TenXa { get; set; }
    }

    public class GiayTo
    {
        /// <summary>
        /// LoaiGiayTo is a non-nullable int, so a paper without this key deserializes with 0.
        /// </summary>
        [JsonProperty("loai_giay_to")]
        public int LoaiGiayTo { get; set; }

        [JsonProperty("ten_loai_giay_to")]
        public string TenLoaiGiayTo { get; set; }

        [JsonProperty("so_giay_to")]
        public string SoGiayTo { get; set; }
    }

    public class NguoiDaiDien
    {
        [JsonProperty("ho_ten")]
        public string HoTen { get; set; }

        [JsonProperty("chuc_vu")]
        public string ChucVu { get; set; }

        [JsonProperty("cmt")]
        public string CMT { get; set; }
    }

    public class ThueBao
    {
        [JsonProperty("tk_tcqg")]
        public string TaiKhoanTcqg { get; set; }

        /// <summary>
        /// Dates here are plain strings, so Json.NET passes them through without parsing or
        /// checking their format.
        /// </summary>
        [JsonProperty("ngay_bat_dau")]
        public string NgayBatDau { get; set; }

        [JsonProperty("ngay_ket_thuc")]
        public string NgayKetThuc { get; set; }

        [JsonProperty("ma_goi_cuoc")]
        public string MaGoiCuoc { get; set; }

        [JsonProperty("ten_goi_cuoc")]
        public string TenGoiCuoc { get; set; }

        [JsonProperty("ma_ctv")]
        public string MaCTV { get; set; }

        [JsonProperty("ngay_tac_dong")]
        public string NgayTacDong { get; set; }
    }

    public class HoSoDinhKem
    {
        [JsonProperty("loai_ho_so")]
        public int LoaiHoSo { get; set; }

        [JsonProperty("ten_ho_so")]
        public string TenHoSo { get; set; }

        /// <summary>
        /// Id is a non-nullable decimal. A JSON number is read into it, and a JSON null throws
        /// under Json.NET's default settings.
        /// </summary>
        [JsonProperty("id")]
        public decimal Id { get; set; }
    }
}

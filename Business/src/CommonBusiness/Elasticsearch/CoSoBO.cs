/*
 * Plain data holders made only of auto-properties, with no logic or validation, so any value a
 * caller or deserializer sets is kept as given. Objects nest into one graph: GIAODICH,
 * GIAODICHCHINHAP, GIAODICHCAPPHAT and DANHSACHGIAODICH each carry a list of
 * DANHSACHGIAODICHVATTU, and each such line can embed a VATTU. Several classes hold both a raw id
 * and an embedded object for the same thing, such as HUYEN_ID next to HUYEN. Nothing here keeps
 * such a pair in step. No collection property has an initializer, so every list stays null until a
 * caller assigns one.
 */
using System;
using System.Collections.Generic;
using Model.TCMR;

namespace Business.CommonBusiness.Elasticsearch
{

    /// <summary>
    /// Non-nullable COSO_ID, HINHTHUC and PHANLOAI read 0 when never set, while the other ids and
    /// flags are nullable and stay null; COSO_ID_CHA refers to another CoSoBO by id only, not by
    /// object reference.
    /// </summary>
    public class CoSoBO
    {
        public string TEN_CO_SO_EN { get; set; }
        public short? VUNG_MIEN_ID { get; set; }
        public int? COSO_ID_CHA { get; set; }
        public short HINHTHUC { get; set; }
        public short? IS_ACTIVE { get; set; }
        public short PHANLOAI { get; set; }
        public int? HUYEN_ID { get; set; }
        public short? TINH_ID { get; set; }
        public string DIACHI { get; set; }
        public string TENCOSO { get; set; }
        public int? XA_ID { get; set; }
        public int COSO_ID { get; set; }
        /// <summary>
        /// Name of the place the facility reports for, and the ids of its direct children.
        /// </summary>
        public string TEN_DIAPHUONG { get; set; }
        /// <summary>
        /// COSO_CON has no initializer, so a facility with no children may hold either null or an
        /// empty list, and readers need to handle both.
        /// </summary>
        public List<int> COSO_CON { get; set; }
    }

    /// <summary>
    /// Upper-case members and the PascalCase search fields further down are separate
    /// auto-properties, so filling HO_TEN or MA_DOI_TUONG leaves HoTenUnSigned and MaDoiTuong
    /// untouched unless a caller copies them over.
    /// </summary>
    public class DoiTuongBO
    {
        public string type { get; set; }
        public decimal DOI_TUONG_2_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public short? NGUOI_CHAM_SOC { get; set; }
        public short? NGUNG_THEO_DOI { get; set; }
        /// <summary>
        /// The *_DANG_KY_ID values are decimal? here, while TinhDangKyId, HuyenDangKyId and
        /// XaDangKyId below are int?, so moving a value between the two sets needs an explicit
        /// conversion.
        /// </summary>
        public decimal? TINH_DANG_KY_ID { get; set; }
        public decimal? HUYEN_DANG_KY_ID { get; set; }
        public decimal? XA_DANG_KY_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
        public short? TIEM_CHUNG_DAY_DU { get; set; }
        public DateTime? NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public short? SO_MUI_UVSS_ME_TIEM { get; set; }
        public short? TRE_DUOC_BAO_VE_UVSS { get; set; }
        public string HO_TEN_EN { get; set; }
        public decimal? NGUOI_SUA { get; set; }
        public short? NAM_SINH_ME { get; set; }
        public short? NAM_SINH_NGUOI_BAO_HO { get; set; }
        public string TEN_ME_EN { get; set; }
        public string TEN_BO_EN { get; set; }
        public string TEN_NGUOI_BAO_HO_EN { get; set; }
        public string DIA_CHI_DANG_KY { get; set; }
        public int? THON_AP_DANG_KY_ID { get; set; }
        public string GHI_CHU { get; set; }
        public string PID { get; set; }
        public short? SO_MUI_UV_DA_TIEM { get; set; }
        public string NGUON_TAO { get; set; }
        public string NGUON_SUA { get; set; }
        public short? NAM_SINH_BO { get; set; }
        public short? DU_MUI_BAI_LIET { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public short? GIOI_TINH { get; set; }
        public string DIA_CHI { get; set; }
        public int? THON_AP_ID { get; set; }
        /// <summary>
        /// XA_ID, HUYEN_ID, TINH_ID and both VUNG_MIEN ids are non-nullable, so an unset value
        /// reads 0 rather than null, unlike the *_DANG_KY_ID fields above.
        /// </summary>
        public int XA_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public string TEN_BO { get; set; }
        public DateTime? NGAY_SUA { get; set; }
        public string CMT_BO { get; set; }
        public string TEN_ME { get; set; }
        public string CMT_ME { get; set; }
        public string DIEN_THOAI_ME { get; set; }
        public string TEN_NGUOI_BAO_HO { get; set; }
        public string CMT_NGUOI_BAO_HO { get; set; }
        public string DIEN_THOAI_NGUOI_BAO_HO { get; set; }
        public decimal? CO_SO_ID { get; set; }
        public short? DAN_TOC_ID { get; set; }
        public string TEN_DAN_TOC { get; set; }
        public short? TON_GIAO_ID { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string MA_DINH_DANH { get; set; }
        public string THE_BHYT { get; set; }
        public string DIEN_THOAI_BO { get; set; }
        public DateTime? NGAY_DU_MUI_BAI_LIET { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int VUNG_MIEN_DANG_KY_ID { get; set; }
        public string TEN_THON_AP { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_VUNG_MIEN { get; set; }
        public string TEN_THON_AP_DANG_KY { get; set; }
        public string TEN_XA_DANG_KY { get; set; }
        public string TEN_HUYEN_DANG_KY { get; set; }
        public string TEN_TINH_DANG_KY { get; set; }
        public string TEN_VUNG_MIEN_DANG_KY { get; set; }
        public DateTime? NGAY_BVUVSS { get; set; }
        /// <summary>
        /// JsonIgnore keeps ACTION_TYPE out of Newtonsoft.Json output and leaves it at 0 when an
        /// object is read from JSON, so its value only lives on the in-memory instance that set it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int ACTION_TYPE { get; set; }

        /// <summary>
        /// None of the four LICH_SU lists is initialized, so code that appends entries must create
        /// the list first or it will hit a null reference.
        /// </summary>
        public List<LichSuTiemBO> LICH_SU_TIEM { get; set; }
        public List<LichSuTiemKhangNguyenBO> LICH_SU_TIEM_KHANG_NGUYEN { get; set; }
        public List<LichSuIpvBO> LICH_SU_IPV { get; set; }
        public List<LichSuMangThaiBO> LICH_SU_MANG_THAI { get; set; }

        // The fields the quick subject search (DoiTuong2Business.BuildQueryContainer) filters on.
        public string MaDoiTuong { get; set; }
        public decimal? NguoiTao { get; set; }
        public short? IsActive { get; set; }
        public string HoTenUnSigned { get; set; }
        public string TenBoUnSigned { get; set; }
        public string TenMeUnSigned { get; set; }
        public string SoCmtUnSigned { get; set; }
        public int? TinhDangKyId { get; set; }
        public int? HuyenDangKyId { get; set; }
        public int? XaDangKyId { get; set; }
    }
    /// <summary>
    /// KHONHAP and KHOXUAT declare the same members; IS_ACTIVE is a non-nullable int here, so a
    /// missing value reads 0.
    /// </summary>
    public class KHONHAP
    {
        public int KHO_ID { get; set; }
        public string MA_KHO { get; set; }
        public string TEN_KHO { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        /// <summary>
        /// HUYEN and TINH are Model.TCMR objects set independently of HUYEN_ID and TINH_ID, so
        /// either side can be filled while the other stays null.
        /// </summary>
        public HUYEN HUYEN { get; set; }
        public int? TINH_ID { get; set; }
        public TINH TINH { get; set; }
        public int? LOAI_KHO { get; set; }
        public int IS_ACTIVE { get; set; }
    }
    public class KHOXUAT
    {
        public int KHO_ID { get; set; }
        public string MA_KHO { get; set; }
        public string TEN_KHO { get; set; }
        public int? HUYEN_ID { get; set; }
        public int? XA_ID { get; set; }
        public HUYEN HUYEN { get; set; }
        public int? TINH_ID { get; set; }
        public TINH TINH { get; set; }
        public int? LOAI_KHO { get; set; }
        public int IS_ACTIVE { get; set; }
    }
    /// <summary>
    /// NGAY_TAO is a DateTime but NGAY_SUA is a string, so NGAY_SUA carries whatever text it was
    /// given with no parsing here; the NGUOI_TAO and NGUOI_SUA ids are non-nullable and read 0 when
    /// unset.
    /// </summary>
    public class NHACUNGCAP
    {
        public int NHA_CUNG_CAP_ID { get; set; }
        public string TEN_NHA_CUNG_CAP { get; set; }
        public int NGUOI_TAO { get; set; }
        public DateTime NGAY_TAO { get; set; }
        public int NGUOI_SUA { get; set; }
        public string NGAY_SUA { get; set; }
        public int IS_ACTIVE { get; set; }
    }

    /// <summary>
    /// Every member except VACXINDUNGCU is nullable, so a VATTU built with only an id leaves the
    /// rest null, while VACXINDUNGCU reads 0.
    /// </summary>
    public class VATTU
    {
        public int? VAT_TU_ID { get; set; }
        public int? LOAI_VAT_TU_ID { get; set; }
        public string TEN_VAT_TU { get; set; }
        public int? IS_ACTIVE { get; set; }
        public int? TCMR { get; set; }
        /// <summary>
        /// Vaccine or supply kind, matched against the report's LOAI_VAC_XIN.
        /// </summary>
        public short VACXINDUNGCU { get; set; }
    }

    public class NHASANXUAT
    {
        public int NHA_SAN_XUAT_ID { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public int IS_ACTIVE { get; set; }
        public int QUOC_GIA_ID { get; set; }
        public string GHI_CHU { get; set; }
    }
    /// <summary>
    /// One LOAI_GIAO_DICH value applies to the whole list of lines.
    /// </summary>
    public class DANHSACHGIAODICH
    {
        public List<DANHSACHGIAODICHVATTU> DANH_SACH_GIAO_DICH_VAT_TU { get; set; }
        public int LOAI_GIAO_DICH { get; set; }
    }
    /// <summary>
    /// VAT_TU_ID and the embedded VAT_TU are set independently, so VAT_TU may be null even when
    /// VAT_TU_ID is filled.
    /// </summary>
    public class DANHSACHGIAODICHVATTU
    {
        public int GIAO_DICH_VAT_TU_ID { get; set; }
        public int GIAO_DICH_ID { get; set; }
        public int VAT_TU_ID { get; set; }
        public VATTU VAT_TU { get; set; }
        public string SO_LO { get; set; }
        /// <summary>
        /// SO_LUONG is decimal, so fractional quantities such as 0.5 are kept exactly rather than
        /// rounded.
        /// </summary>
        public decimal SO_LUONG { get; set; }
        public int IS_ACTIVE { get; set; }
        /// <summary>
        /// HAN_DUNG is a non-nullable DateTime and holds DateTime.MinValue when unset, whereas
        /// NGAY_HET_HAN below can be null.
        /// </summary>
        public DateTime HAN_DUNG { get; set; }
        /// <summary>
        /// Goods details of the line as the allocation report reads them.
        /// </summary>
        public int LOAI_HANG_HOA_ID { get; set; }
        public string NHOM_HANG_HOA { get; set; }
        public string TEN_HANG_HOA { get; set; }
        public int? HANG_SAN_XUAT_ID { get; set; }
        public string NUOC_NHA_SAN_XUAT { get; set; }
        public DateTime? NGAY_HET_HAN { get; set; }
        public string HAN_BAO_QUAN_SU_DUNG { get; set; }
        public string DON_VI { get; set; }
    }
    /// <summary>
    /// SO_LO and SoLo are separate properties, as are HAN_DUNG as a DateTime and NgayHetHan as
    /// text, so filling one leaves its partner at its default.
    /// </summary>
    public class ResultLine
    {
        public string Name { get; set; }
        public decimal Value { get; set; }
        public int? KhoID { get; set; }
        /// <summary>
        /// VatTuID is decimal? while VATTU.VAT_TU_ID is int?, so comparing them needs a conversion.
        /// </summary>
        public decimal? VatTuID { get; set; }
        public string SO_LO { get; set; }
        public DateTime HAN_DUNG { get; set; }
        /// <summary>
        /// Goods details of a manufacturer line of the allocation report; NgayHetHan is dd/MM/yyyy.
        /// </summary>
        public int HangSanXuatID { get; set; }
        public int LoaiHangHoaID { get; set; }
        public string NhomHangHoa { get; set; }
        public string SoLo { get; set; }
        public string NgayHetHan { get; set; }
        public string TenLoaiHangHoa { get; set; }
        public string HanBaoQuanSuDung { get; set; }
        public string Donvi { get; set; }
    }
    /// <summary>
    /// KHO_NHAP_ID and KHO_XUAT_ID are both nullable, so an instance can carry one side only;
    /// NHA_CUNG_CAP is embedded as a whole object rather than referenced by id.
    /// </summary>
    public class GIAODICH
    {
        public int GIAO_DICH_ID { get; set; }
        public int LOAI_GIAO_DICH { get; set; }
        public DateTime NGAY_GIAO_DICH { get; set; }
        public int? KHO_NHAP_ID { get; set; }
        public int? KHO_XUAT_ID { get; set; }
        public NHACUNGCAP NHA_CUNG_CAP { get; set; }
        public int TRANG_THAI_GIAO_DICH_ID { get; set; }
        public DateTime NGAY_SUA { get; set; }
        public int IS_ACTIVE { get; set; }
        public List<DANHSACHGIAODICHVATTU> DANH_SACH_GIAO_DICH_VAT_TU { get; set; }
        public string type { get; set; }
        public DateTime NGAY_PHAT_SINH { get; set; }
    }
    /// <summary>
    /// Holds a subset of GIAODICH's members, without KHO_XUAT_ID, NHA_CUNG_CAP or NGAY_PHAT_SINH,
    /// so only the KHO_NHAP side can be recorded.
    /// </summary>
    public class GIAODICHCHINHAP
    {
        public int GIAO_DICH_ID { get; set; }
        public int LOAI_GIAO_DICH { get; set; }
        public DateTime NGAY_GIAO_DICH { get; set; }
        public int? KHO_NHAP_ID { get; set; }
        public int TRANG_THAI_GIAO_DICH_ID { get; set; }
        public DateTime NGAY_SUA { get; set; }
        public int IS_ACTIVE { get; set; }
        public List<DANHSACHGIAODICHVATTU> DANH_SACH_GIAO_DICH_VAT_TU { get; set; }
        public string type { get; set; }
    }
    /// <summary>
    /// Beyond the GIAODICH-style members it adds MA_GIAO_DICH and embeds both KHO_XUAT and
    /// KHO_NHAP, each typed KHOXUAT, beside their nullable ids.
    /// </summary>
    public class GIAODICHCAPPHAT
    {
        public int GIAO_DICH_ID { get; set; }
        public int LOAI_GIAO_DICH { get; set; }
        public string MA_GIAO_DICH { get; set; }
        public DateTime NGAY_GIAO_DICH { get; set; }
        public int? KHO_XUAT_ID { get; set; }
        public KHOXUAT KHO_XUAT { get; set; }
        public int? KHO_NHAP_ID { get; set; }
        public KHOXUAT KHO_NHAP { get; set; }
        public int TRANG_THAI_GIAO_DICH_ID { get; set; }
        public DateTime NGAY_SUA { get; set; }
        public int IS_ACTIVE { get; set; }
        public List<DANHSACHGIAODICHVATTU> DANH_SACH_GIAO_DICH_VAT_TU { get; set; }
        public string type { get; set; }
    }
}

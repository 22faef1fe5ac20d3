/*
 * Declares plain data holders for report output rows, per-person report lists and report filter
 * input. No type here holds logic, so every count, ratio and total is set by whatever code fills
 * these objects. The *_VIEW wrappers, TPPNCoThaiMau05KQPNCT_View and
 * GetTcteVacXinCoBanTheoKhangNguyenInputView each pair a list of rows with single rows of the same
 * row type, so the list and the extra rows share one shape. DanhSachDoiTuongBaoCaoCommon is the
 * shared base for three per-person list types, and each of them adds its own nullable date columns
 * and Int16 flags.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.BaoCao
{
    /// <summary>
    /// No property has an initializer, so DataDiaPhuong, DataCong and DataCongDon stay null until
    /// assigned. A consumer must check or assign them before reading their members.
    /// </summary>
    public class BaoCaoTT34BOMau1_VIEW
    {
        public List<BaoCaoTT34BOMau1> DataDiaPhuong { get; set; }
        public BaoCaoTT34BOMau1 DataCong { get; set; }
        public BaoCaoTT34BOMau1 DataCongDon { get; set; }
    }
    public class BaoCaoTT34BOMau2_VIEW
    {
        public List<BaoCaoTT34BOMau2> DataDiaPhuong { get; set; }
        public BaoCaoTT34BOMau2 DataCong { get; set; }
        public BaoCaoTT34BOMau2 DataCongDon { get; set; }
    }
    public class BaoCaoTT34BOMau3_VIEW
    {
        public List<BaoCaoTT34BOMau3> DataDiaPhuong { get; set; }
        public BaoCaoTT34BOMau3 DataCong { get; set; }
        public BaoCaoTT34BOMau3 DataCongDon { get; set; }
    }
    /// <summary>
    /// Count columns are int and default to 0, so a row that was never filled reads as all zeros
    /// rather than as missing. Only TEN_DIA_PHUONG and MA_CSKCB can be null.
    /// </summary>
    public class BaoCaoTT34BOMau1
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_TRE_DUOI_1_TUOI { get; set; }
        public int BCG { get; set; }
        public int VGBSS_TRUOC_24 { get; set; }
        public int VGBSS_SAU_24 { get; set; }
        public int DPT1 { get; set; }
        public int DPT2 { get; set; }
        public int DPT3 { get; set; }
        public int OPV1 { get; set; }
        public int OPV2 { get; set; }
        public int OPV3 { get; set; }
        public int IPV { get; set; }
        public int SOI { get; set; }
        public int SO_TRE_DUOC_BAO_VE_UVSS { get; set; }
        public string MA_CSKCB { get; set; }
    }

    /// <summary>
    /// Holds the columns shared by the per-person list rows. ngay_sinh and co_so_id are nullable,
    /// while doi_tuong_id and gioi_tinh are value types that read 0 when unset.
    /// </summary>
    public class DanhSachDoiTuongBaoCaoCommon
    {
        public decimal doi_tuong_id { get; set; }
        public string ma_doi_tuong { get; set; }
        public string ho_ten { get; set; }
        public DateTime? ngay_sinh { get; set; }
        public Int16 gioi_tinh { get; set; }
        public string ho_ten_me { get; set; }
        public string ho_ten_bo { get; set; }
        public string dien_thoai_me { get; set; }
        public string dien_thoai_bo { get; set; }
        public string ten_tinh_dang_ky { get; set; }
        public string ten_huyen_dang_ky { get; set; }
        public string ten_xa_dang_ky { get; set; }
        public string ten_thon_ap_dang_ky { get; set; }
        public string ten_dan_toc { get; set; }
        public decimal? co_so_id { get; set; }
    }
    public class DanhSachDoiTuongBaoCaoTT34 : DanhSachDoiTuongBaoCaoCommon
    {
        /// <summary>
        /// Redeclaring co_so_id hides the inherited property instead of overriding it. Code holding
        /// this object as DanhSachDoiTuongBaoCaoCommon reads and writes the base copy, and code
        /// holding it as DanhSachDoiTuongBaoCaoTT34 uses this one, so the two values can differ.
        /// </summary>
        public decimal? co_so_id { get; set; }
        /// <summary>
        /// Int16 flags read 0 when unset, and no value of them is checked in this class.
        /// </summary>
        public Int16 quanly_vanglai { get; set; }
        /// <summary>
        /// Each column is a nullable date, so a null and a set date are the only two states a
        /// column can have.
        /// </summary>
        public DateTime? bcg { get; set; }
        public DateTime? vgb24h { get; set; }
        public DateTime? dpt1 { get; set; }
        public DateTime? dpt2 { get; set; }
        public DateTime? dpt3 { get; set; }
        public DateTime? bl1 { get; set; }
        public DateTime? bl2 { get; set; }
        public DateTime? bl3 { get; set; }
        public DateTime? ipv { get; set; }
        public DateTime? soi { get; set; }
        public DateTime? ngay_bvuvss { get; set; }
        public Int16 ngung_theo_doi { get; set; }
    }
    /// <summary>
    /// Unlike DanhSachDoiTuongBaoCaoTT34, this type and DanhSachDoiTuongBaoCaoTT34Mau3 keep the
    /// inherited co_so_id, so base-typed and derived-typed references see the same value.
    /// </summary>
    public class DanhSachDoiTuongBaoCaoTT34Mau2 : DanhSachDoiTuongBaoCaoCommon
    {
        public Int16 quanly_vanglai { get; set; }
        public DateTime? soi_rubella { get; set; }
        public DateTime? dpt4 { get; set; }
        public DateTime? vnnb_mui_1 { get; set; }
        public DateTime? vnnb_mui_2 { get; set; }
        public DateTime? vnnb_mui_3 { get; set; }
        public Int16 ngung_theo_doi { get; set; }
    }
    public class DanhSachDoiTuongBaoCaoTT34Mau3 : DanhSachDoiTuongBaoCaoCommon
    {
        public Int16 quanly_vanglai { get; set; }
        public DateTime? uv_1 { get; set; }
        public DateTime? uv_2 { get; set; }
        public DateTime? uv_3 { get; set; }
        public DateTime? uv_4 { get; set; }
        public DateTime? uv_5 { get; set; }
        public Int16 ngung_theo_doi { get; set; }
    }
    /// <summary>
    /// Coso_Id is a non-nullable decimal while Id is nullable, so an unset Coso_Id reads 0 and
    /// cannot be told apart from a stored 0.
    /// </summary>
    public class DanhSachCoSo
    {
        public decimal Coso_Id { get; set; }
        public string TenCoSo { get; set; }
        public decimal? Id { get; set; }
    }

    /// <summary>
    /// This is the row type held by BaoCaoTT34BOMau2_VIEW. As in the Mau1 row, every count is int
    /// and defaults to 0.
    /// </summary>
    public class BaoCaoTT34BOMau2
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int TRE_18_THANG { get; set; }
        public int SOI_RUBELLA { get; set; }
        public int DPT4 { get; set; }
        public int VNNB_MUI_1_2_SO_DOI_TUONG { get; set; }
        public int VNNB_MUI_1 { get; set; }
        public int VNNB_MUI_2 { get; set; }
        public int VNNB_MUI_3_SO_DOI_TUONG { get; set; }
        public int VNNB_MUI_3 { get; set; }
        public string MA_CSKCB { get; set; }
    }
    /// <summary>
    /// This is the row type held by BaoCaoTT34BOMau3_VIEW. Its counts likewise default to 0, and
    /// MA_CSKCB is the only other nullable member.
    /// </summary>
    public class BaoCaoTT34BOMau3
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int PN_SO_DOI_TUONG { get; set; }
        public int PN_UV1 { get; set; }
        public int PN_UV2 { get; set; }
        public int PN_UV3 { get; set; }
        public int PN_UV4 { get; set; }
        public int PN_UV5 { get; set; }
        public int CHET_SO_SINH { get; set; }
        public int CHET_SO_SINH_DA_DIEU_TRA { get; set; }
        public int UVSS_TONG_SO { get; set; }
        public int UVSS_DA_DIEU_TRA { get; set; }
        public int UVSS_CHET { get; set; }
        public string MA_CSKCB { get; set; }
    }

    /// <summary>
    /// Both date ranges are strings, so their format is fixed and parsed by the consumer, not here,
    /// and an unset one stays null. The int ids, CoSoId and the type selectors default to 0 when
    /// the caller does not set them.
    /// </summary>
    public class GetKetQuaTiemVGBViewBO
    {
        public int CapId { get; set; }
        public int VungMienId { get; set; }
        public int TinhId { get; set; }
        public int HuyenId { get; set; }
        public int XaId { get; set; }
        public string TuNgay { get; set; }
        public string ToiNgay { get; set; }
        public decimal CoSoId { get; set; }
        public int LoaiDoiTuong { get; set; }
        public int LoaiSoLieu { get; set; }
        public string ThucHienTuNgay { get; set; }
        public string ThucHienToiNgay { get; set; }
        public int PhanLoai { get; set; }
        public int LoaiNgaySinh { get; set; }
        public string LoaiVacXin { get; set; }
    }
    /// <summary>
    /// The rate columns are decimal and sit beside the int counts they go with. No code here
    /// derives them, so they are not updated when the counts change and must be computed and stored
    /// by the filler.
    /// </summary>
    public class KetQuaTiemVGBBO
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_DOI_TUONG { get; set; }
        public int BCG { get; set; }
        public decimal TyLeBCG { get; set; }
        public int VGBSS_TRUOC_24 { get; set; }
        public decimal TyLe_VGB_TRUOC_24 { get; set; }
        public int VGBSS_SAU_24 { get; set; }
        public decimal TyLe_VGB_SAU_24 { get; set; }
        public string TENTINH { get; set; }
        public string TENHUYEN { get; set; }
        public string TENXA { get; set; }
        public int DPT1 { get; set; }
        public int DPT2 { get; set; }
        public int DPT3 { get; set; }
        public int DPT4 { get; set; }
        public int OPV1 { get; set; }
        public int OPV2 { get; set; }
        public int OPV3 { get; set; }
        public int IPV { get; set; }
        public int SOI1 { get; set; }
        public int RUBELA { get; set; }
        public int VNNB1 { get; set; }
        public int VNNB2 { get; set; }
        public int VNNB3 { get; set; }
    }

    /// <summary>
    /// Unlike the other wrappers, this one has no DataCongDon, only the list and one single row.
    /// </summary>
    public class KetQuaTiemVGBBOInputView
    {
        public List<KetQuaTiemVGBBO> DataDiaPhuong { get; set; }
        public KetQuaTiemVGBBO DataCong { get; set; }
    }

    /// <summary>
    /// Every date and most id columns are nullable, so a row with no value for a column keeps null
    /// instead of DateTime.MinValue or 0. The single VACXIN_ID, THU_TU_MUI_TIEM and NGAY_TIEM set
    /// sits beside the per-column dates, and no code here ties them together.
    /// </summary>
    public class DSTRETIEMCHUNGTAIBENHVIEN
    {
        public decimal DOI_TUONG_ID { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public int? GIOI_TINH { get; set; }
        public string HO_TEN_BO_ME { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_THON_AP { get; set; }
        public decimal? VACXIN_ID { get; set; }
        public Int16? VGBSS_24H { get; set; }
        public Int16? THU_TU_MUI_TIEM { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public DateTime? BCG { get; set; }
        public DateTime? VGBSS_TRUOC_24H { get; set; }
        public DateTime? VGBSS_SAU_24H { get; set; }
        public DateTime? DPT1 { get; set; }
        public DateTime? DPT2 { get; set; }
        public DateTime? DPT3 { get; set; }
        public DateTime? DPT4 { get; set; }
        public DateTime? OPV1 { get; set; }
        public DateTime? OPV2 { get; set; }
        public DateTime? OPV3 { get; set; }
        public DateTime? IPV { get; set; }
        public DateTime? SOI1 { get; set; }
        public DateTime? RUBELA { get; set; }
        public DateTime? VNNB1 { get; set; }
        public DateTime? VNNB2 { get; set; }
        public DateTime? VNNB3 { get; set; }
    }


    public class TPPNCoThaiMau05KQPNCT_View
    {
        public List<TPPNCoThaiMau05KQPNCT> DataDiaPhuong { get; set; }
        public TPPNCoThaiMau05KQPNCT DataCong { get; set; }
        public TPPNCoThaiMau05KQPNCT DataCongDon { get; set; }
        /// <summary>
        /// LoaiSoLieu is an int that defaults to 0 when unset, and nothing in this class reads it.
        /// </summary>
        public int LoaiSoLieu { get; set; }
    }
    public class TPPNCoThaiMau05KQPNCT
    {
        /// <summary>
        /// DIA_PHUONG_ID is long here but int in TCTEVacXinCoBanTheoKhangNguyen. Copying from this
        /// type into that one needs an explicit narrowing cast, which overflows for values above
        /// int.MaxValue.
        /// </summary>
        public long DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_DOI_TUONG { get; set; }
        public int UV1 { get; set; }
        public int UV2 { get; set; }
        public int UV3 { get; set; }
        public int UV4 { get; set; }
        public int UV5 { get; set; }
        public int UV2P { get; set; }
        public int UV2P_CDT { get; set; }
        public int TONG_SO_CHET_SS { get; set; }
        public int SO_CHET_SS_DIEU_TRA { get; set; }
        public int SO_UVSS { get; set; }
        public int SO_UVSS_DIEU_TRA { get; set; }
    }

    /// <summary>
    /// Declares no members, so an instance carries no data.
    /// </summary>
    public class GetTcteVacXinCoBanTheoKhangNguyenInputViewBO
    {

    }
    public class GetTcteVacXinCoBanTheoKhangNguyenInputView
    {
        public List<TCTEVacXinCoBanTheoKhangNguyen> DataDiaPhuong { get; set; }
        public TCTEVacXinCoBanTheoKhangNguyen DataCong { get; set; }
        public TCTEVacXinCoBanTheoKhangNguyen DataCongDon { get; set; }

    }
    /// <summary>
    /// The ratio columns are double here, not decimal as in KetQuaTiemVGBBO, so moving values
    /// between the two needs a conversion and can pick up binary rounding. Like the counts, they
    /// default to 0.
    /// </summary>
    public class TCTEVacXinCoBanTheoKhangNguyen
    {
        public int DIA_PHUONG_ID {get;set;}
        public string TEN_DIA_PHUONG {get;set;}
        public int SO_TRE_DUOI_1_TUOI {get;set;}
        public int BCG {get;set;}
        public double TY_LE_BCG {get;set;}
        public int VGBSS_TRUOC_24 {get;set;}
        public double TY_LE_TRUOC_24{get;set;}
        public int VGBSS_SAU_24{get;set;}
        public int VGB1{get;set;}
        public int VGB2{get;set;}
        public int VGB3{get;set;}
        public double TY_LE_VGB3{get;set;}
        public int VGB4{get;set;}
        public int OPV1{get;set;}
        public int OPV2{get;set;}
        public int OPV3_PLUS{get;set;}
        public int IPV1{get;set;}
        public int IPV2{get;set;}
        public int IPV3_PLUS{get;set;}
        public int DU_BL{get;set;}
        public double TY_LE_DU_BL{get;set;}
        public int BACHHAU1{get;set;}
        public int BACHHAU2{get;set;}
        public int BACHHAU3{get;set;}
        public double TY_LE_BH3{get;set;}
        public int HOGA1{get;set;}
        public int HOGA2{get;set;}
        public int HOGA3{get;set;}
        public double TY_LE_HG3{get;set;}
        public int UONVAN1{get;set;}
        public int UONVAN2{get;set;}
        public int UONVAN3{get;set;}
        public double TY_LE_UV3{get;set;}
        public int HIB1{get;set;}
        public int HIB2{get;set;}
        public int HIB3{get;set;}
        public double TY_LE_HIB3{get;set;}
        public int SOI{get;set;}
        public double TY_LE_SOI{get;set;}
        public int TCDD{get;set;}
        public double TY_LE_TCDD{get;set;}
        public int PHONG_UVSS{get;set;}
        public double TY_LE_PHONG_UVSS{get;set;}

    }
}

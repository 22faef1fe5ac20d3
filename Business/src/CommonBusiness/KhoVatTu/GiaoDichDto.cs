/*
 * Groups three record shapes for one transaction id. GiaoDichDto derives from OrderedDto and
 * combines the transaction's own fields, item lines in GiaoDichVatTuDto lists, and several lookup
 * lists of Model.TCMR entities and sibling DTOs. LichSuGiaoDichDto repeats GiaoDichId and
 * TrangThaiGiaoDichId with its own id and audit fields, so history rows can be matched to a
 * transaction by that id. DsPhieuXuatDto pairs a transaction id with its code.
 */
using Business.DTO;
using Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.KhoVatTu
{
    public class GiaoDichDto : OrderedDto
    {
        /// <summary>
        /// A non-nullable decimal, so an unset id reads 0. GiaoDichVatTuDto.GiaoDichId is nullable
        /// instead.
        /// </summary>
        public decimal GiaoDichId { get; set; }
        public int LoaiGiaoDich { get; set; }
        public string MaLoaiGiaoDich { get; set; }
        public string MaGiaoDich { get; set; }
        public DateTime? NgayGiaoDich { get; set; }
        public decimal? NguoiXuat { get; set; }
        public decimal? NguoiNhap { get; set; }
        public decimal? KhoXuat { get; set; }
        public decimal? KhoNhap { get; set; }
        public decimal? NguonGiaoDichId { get; set; }
        public int? TrangThaiGiaoDichId { get; set; }
        public string GhiChu { get; set; }
        public decimal? NguoiTao { get; set; }
        public DateTime? NgayTao { get; set; }
        public decimal? NguoiSua { get; set; }
        public DateTime? NgaySua { get; set; }
        public string MaGiaoDichEn { get; set; }
        public string CanBoNhap { get; set; }
        public string CanBoXuat { get; set; }        
        public string TenCoSoNhap { get; set; }
        public decimal? CoSoNhapId { get; set; }
        public string  TenDonViXuat { get; set; }
        public decimal? CoSoXuatId { get; set; }
        /// <summary>
        /// DsVatTu and DsTatCaVatTu share the element type GiaoDichVatTuDto. They are separate
        /// lists, and nothing here keeps one a subset of the other.
        /// </summary>
        public List<GiaoDichVatTuDto> DsVatTu { get; set; }
        public string TenDonViCha { get; set; }
        public int HanDungKho { get; set; }
        public List<GiaoDichVatTuDto> DsTatCaVatTu { get; set; }
        public List<NGUON_CUNG_CAP> DsNguonCungCap { get; set; }
        /// <summary>
        /// DsChiThiNhietDo, DsChiThiDongBang and DsChiThi all hold CHI_THI_TINH_TRANG_VAC_XIN. They
        /// are filled independently.
        /// </summary>
        public List<CHI_THI_TINH_TRANG_VAC_XIN> DsChiThiNhietDo { get; set; }
        public List<CHI_THI_TINH_TRANG_VAC_XIN>  DsChiThiDongBang{ get; set; }
        public List<NhaCungCapVatTuDto> DsNhaCungCap { get; set; }
        public List<NhaSanXuatDto> DsNhaSanXuat { get; set; }
        /// <summary>
        /// Both totals are strings, so any summing and formatting is done before they are assigned.
        /// This class computes nothing.
        /// </summary>
        public string TongTien { get; set; }
        public string TongTienBangChu { get; set; }
        public string MaGiaoDichXuat { get; set; }
        public DateTime?  NgayGiaoDichXuat { get; set; }
        public List<DsPhieuXuatDto> DsPhieuXuat { get; set; }
        public List<LOAI_VAT_TU> ListLoaiVatTu { get; set; }
        public List<CoSoBO> ListCoSoCapDuoi { get; set; }
        public List<CHI_THI_TINH_TRANG_VAC_XIN> DsChiThi { get; set; }
    }

    public class LichSuGiaoDichDto
    {

        public decimal LichSuGiaoDichId { get; set; }
        /// <summary>
        /// Holds the same value as GiaoDichDto.GiaoDichId for the transaction that this history row
        /// belongs to.
        /// </summary>
        public decimal GiaoDichId { get; set; }
        public int? TrangThaiGiaoDichId { get; set; }
        public DateTime? NgayGiaoDich { get; set; }
        public decimal? NguoiTao { get; set; }
        public DateTime? NgayTao { get; set; }
        public decimal? NguoiSua { get; set; }
        public DateTime? NgaySua { get; set; }
    }

    public class DsPhieuXuatDto
    {
        /// <summary>
        /// Each entry pairs a transaction id with its code. GiaoDichDto.DsPhieuXuat holds a list of
        /// them.
        /// </summary>
        public decimal GiaoDichId { get; set; }
        public string MaGiaoDich { get; set; }
    }
}

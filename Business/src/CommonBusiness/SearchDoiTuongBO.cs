/*
 * Bundles search filters and paging values with no logic of its own. A nullable filter lets a
 * caller tell "not given" (null) from a real value such as 0. LoaiDiaChi, PageSize and PageNumber
 * are non-nullable and read 0 when unset.
 */
using System;

namespace Business.CommonBusiness
{
    public class SearchDoiTuongBO
    {
        public Int16 LoaiDiaChi { get; set; }
        public Int16? VungMienId { get; set; }
        public Int32? TinhId { get; set; }
        public Int32? HuyenId { get; set; }
        public Int32? XaId { get; set; }
        public Int32? ThonApId { get; set; }
        public Decimal? DonViTao { get; set; }
        public Int16? DanTocId { get; set; }
        /// <summary>
        /// The birth-date bounds and ngaySinh are plain strings, and nothing here parses them or
        /// checks their format.
        /// </summary>
        public String NgaySinhTu { get; set; }
        public String NgaySinhToi { get; set; }
        public String MaDoiTuong { get; set; }
        public String TenDoiTuong { get; set; }
        public String TenBo { get; set; }
        public String TenMe { get; set; }
        public String TenNguoiGiamHo { get; set; }
        public String maCoSoDuyet { get; set; }
        public String ngaySinh { get; set; }
        public String theBHYT { get; set; }
        public String MaDinhDanh { get; set; }
        public String SoDienThoai { get; set; }
        public Int16? LuaTuoi { get; set; }
        public Int16? GioiTinh { get; set; }
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
        public Int16? TinhTrangTheoDoi { get; set; }
        public Int16? TinhTrangMangThai { get; set; }
    }
}

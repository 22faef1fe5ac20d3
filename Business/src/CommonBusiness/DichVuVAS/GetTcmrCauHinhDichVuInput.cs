/*
 * Two filter shapes, both using System for Int16. The first adds paging and a name filter. The
 * second drops those and adds a required LoaiDichVu.
 */
using System;

namespace Business.CommonBusiness.DichVuVAS
{
    public class GetTcmrCauHinhDichVuInput
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? CoSoId { get; set; }
        public Int16? Cap { get; set; }
        public string TenCoSo { get; set; }
    }
    /// <summary>
    /// LoaiDichVu is non-nullable, so it reads 0 unless a caller sets it.
    /// </summary>
    public class SearchDichVuCauHinhBO
    {
        public int? TinhId { get; set; }
        public int? HuyenId { get; set; }
        public int? CoSoId { get; set; }
        public Int16? Cap { get; set; }
        public Int16 LoaiDichVu { get; set; }
    }
}

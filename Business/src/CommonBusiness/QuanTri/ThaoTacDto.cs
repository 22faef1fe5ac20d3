/*
 * Flat record extending OrderedDto and linked to a ChucNangDto by ChucNangId; its ThuTuHienThi is
 * a string, unlike the short? in ChucNangDto.
 */
using Business.DTO;

namespace Business.CommonBusiness.QuanTri
{
    public class ThaoTacDto : OrderedDto
    {
        public int ThaoTacId { get; set; }
        public string TenThaoTac { get; set; }
        public string Url { get; set; }
        public short? IsMenu { get; set; }
        public short? TrangThai { get; set; }
        public string ThuTuHienThi { get; set; }
        public int ChucNangId { get; set; }
    }
}

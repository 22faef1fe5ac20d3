/*
 * Holds a short status code and free-text fields for one record. NgayTuVong is nullable and stays
 * null unless set, while TinhTrangHienTai defaults to 0.
 */
using System;

namespace Business.CommonBusiness
{
    public class ThongTinXuTriBO
    {
        public short TinhTrangHienTai { get; set; }
        public DateTime? NgayTuVong { get; set; }
        public string NoiXuTri { get; set; }
        public string NguoiXuTri { get; set; }
        public string TienSu { get; set; }
        public string MoTaTinhTrang { get; set; }
        public string NguoiBaoCao { get; set; }
    }
}

/*
 * A row of strings with one nested list, so each row can carry any number of VacXinDocBO entries.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class TreHenTiem_FileDocBO
    {
        public string TT { get; set; }
        public string MaDoiTuong { get; set; }
        public string HoTenTre { get; set; }
        public string NgaySinh { get; set; }
        public string GioiTinh { get; set; }
        public string HoTen_NCS { get; set; }
        public string CMT_NCS { get; set; }
        public string NamSinh_NCS { get; set; }
        public string SDT_NCS { get; set; }
        public string DiaChi { get; set; }
        /// <summary>
        /// Null until assigned, not an empty list, so readers must check it before iterating.
        /// </summary>
        public List<VacXinDocBO> ListVacXin { get; set; }
        public string LyDoNho { get; set; }
    }
}

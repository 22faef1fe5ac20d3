/*
 * Row shape for the report in HinhThucNhacTiemBusiness; its property names match that query's
 * column aliases.
 */
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class HinhThucNhacTiemBO
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SoDKNhanSMS { get; set; }
        public int So_DK_STCDT { get; set; }
        public int SoTK_STCDT_HoatDong { get; set; }
    }
}

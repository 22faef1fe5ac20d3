/*
 * Holds one dose row: its parent MUITIEM_ID, detail id, names, count, order and HINHTHUCTIEM, plus
 * the LICHSUTIEM_ID it links to. KHANGNGUYEN_ID is held as text, not as a number.
 */
using System;

namespace Business.CommonBusiness
{
    public class MuiTiemTheoLichTiemBO
    {
        public Int32 MUITIEM_ID { get; set; }
        public Int16 MUITIEM_CHITIET_ID { get; set; }
        public string TENMUICHITIET { get; set; }
        public Int16 SOMUI { get; set; }
        public string TENMUITIEM { get; set; }
        public Int16 THUTUMUITIEM { get; set; }
        public Int16 HINHTHUCTIEM { get; set; }
        public Int64 LICHSUTIEM_ID { get; set; }
        public String KHANGNGUYEN_ID { get; set; }
    }
}

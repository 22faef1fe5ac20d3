/*
 * Flat record with no logic. NGUOITIEM_ID is a long and COSO_ID an int, both zero when unset.
 * NGAYTAO is a non-nullable DateTime, unlike NGAYSUA and LAST_MODIFIED_DATE, so it cannot hold
 * null.
 */
using System;
namespace Business.CommonBusiness
{
    public class DanhSachNguoiTiemBO
    {
        
        public string CHUTHICH { get; set; }

        public int COSO_ID { get; set; }

        public short? IS_ACTIVE { get; set; }

        public DateTime? LAST_MODIFIED_DATE { get; set; }

        public DateTime? NGAYSUA { get; set; }

        public DateTime NGAYTAO { get; set; }

        public string NGUOISUA { get; set; }

        public string NGUOITAO { get; set; }

        public long NGUOITIEM_ID { get; set; }

        public string TENNGUOITIEM { get; set; }

        public string TENCOSO { get; set; }
    }
}

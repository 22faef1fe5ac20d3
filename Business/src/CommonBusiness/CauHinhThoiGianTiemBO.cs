/*
 * Links a MUITIEM_CHITIET_ID_TRUOC to a MUITIEM_CHITIET_ID_SAU with a SONGAY value. Every number
 * is an Int16, so SONGAY cannot exceed 32767.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class CauHinhThoiGianTiemBO
    {
        public Int16 CAUHINH_THOIGIAN_TIEM_ID { get; set; }
        public Int16 MUITIEM_CHITIET_ID_SAU { get; set; }
        public Int16 MUITIEM_CHITIET_ID_TRUOC { get; set; }
        public Int16 SONGAY { get; set; }
        public String TENMUICHITIET_SAU { get; set; }
        public String TENMUICHITIET_TRUOC { get; set; }
    }
}

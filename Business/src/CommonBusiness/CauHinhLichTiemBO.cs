/*
 * One serializable row per LICHTIEM_ID. Its area ids mix types: TINH_ID is a nullable Int16,
 * HUYEN_ID and XA_ID are nullable ints, and COSO_ID is a required Int32.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class CauHinhLichTiemBO
    {
        public Int32 LICHTIEM_ID { get; set; }
        public Nullable<Int16> TINH_ID { get; set; }
        public Int32 COSO_ID { get; set; }
        public Nullable<Int16> NGAYTIEMDUKIEN { get; set; }
        public Nullable<DateTime> NGAYTAO { get; set; }
        public Decimal NGUOITAO { get; set; }
        public Int16 ISACTIVATE { get; set; }
        public Nullable<int> HUYEN_ID { get; set; }
        public Nullable<int> XA_ID { get; set; }
    }
}

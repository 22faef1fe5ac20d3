/*
 * Plain record with no logic. MUITIEM_CHITIET_ID, MUITIEM_ID and THUTUMUITIEM are non-nullable
 * shorts that default to 0, and the rest are nullable or strings.
 */
using System;
namespace Business.CommonBusiness
{
    public class DanhSachMuiTiemChiTietBO
    {
        public short? IS_ACTIVE { get; set; }

        public DateTime? LAST_MODIFIED_DATE { get; set; }

        public short MUITIEM_CHITIET_ID { get; set; }

        public short MUITIEM_ID { get; set; }

        public DateTime? NGAYSUA { get; set; }

        public DateTime? NGAYTAO { get; set; }

        public string NGUOISUA { get; set; }

        public string NGUOITAO { get; set; }

        public string TENMUICHITIET { get; set; }

        /// <summary>
        /// THANGTIEMMIN and THANGTIEMMAX are independent short? values, and nothing here ensures
        /// the minimum does not exceed the maximum.
        /// </summary>
        public short? THANGTIEMMAX { get; set; }

        public short? THANGTIEMMIN { get; set; }

        public short THUTUMUITIEM { get; set; }

        public string TENMUITIEM { get; set; }
    }
}

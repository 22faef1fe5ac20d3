/*
 * Plain property bag with no logic. COSO_ID is the only non-nullable value-type field and reads 0
 * when unset; every other value-type field is nullable and reads null.
 */
using System;

namespace Business.CommonBusiness
{
    public class CoSoNewBO
    {
        public decimal COSO_ID { get; set; }
        public string DIACHI { get; set; }
        public string DIENTHOAI { get; set; }
        public string EMAIL { get; set; }
        public string FAX { get; set; }
        public short? HINHTHUC { get; set; }
        public int? HUYEN_ID { get; set; }
        public short? IS_ACTIVE { get; set; }
        public DateTime? LAST_MODIFIED_DATE { get; set; }
        public string MACOSO { get; set; }
        public DateTime? NGAYSUA { get; set; }
        public DateTime? NGAYTAO { get; set; }
        public string NGUOISUA { get; set; }
        public string NGUOITAO { get; set; }
        public short? PHANLOAI { get; set; }
        public string TENCOSO { get; set; }
        public int? TINH_ID { get; set; }
        public string WEBSITE { get; set; }
        public int? XA_ID { get; set; }
        /// <summary>
        /// TENTINH, TENHUYEN and TENXA are separate strings beside TINH_ID, HUYEN_ID and XA_ID. The
        /// class does not derive the names from the ids, so the caller must fill both.
        /// </summary>
        public String TENTINH { get; set; }
        public String TENHUYEN { get; set; }
        public String TENXA { get; set; }
        public String TEN_HINHTUC { get; set; }
    }
}

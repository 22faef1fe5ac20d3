/*
 * Plain entity class with no key attribute and no navigation properties. Every member is an
 * auto-property.
 */
namespace Model.TCMR
{
    using System;
    
    public partial class DM_DONVI_QL
    {
        public int DM_DONVI_QL_ID { get; set; }
        /// <summary>
        /// MA_DONVI_QL and PHANCAP_QL are not nullable, so Entity Framework maps them as required.
        /// An instance that never sets them holds 0.
        /// </summary>
        public int MA_DONVI_QL { get; set; }
        public string TEN_DONVI_QL { get; set; }
        public short PHANCAP_QL { get; set; }
        public Nullable<int> COSO_ID { get; set; }
        public string CHUTHICH { get; set; }
        public Nullable<System.DateTime> NGAYTAO { get; set; }
        public string NGUOITAO { get; set; }
        public Nullable<System.DateTime> NGAYSUA { get; set; }
        public string NGUOISUA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<System.DateTime> LAST_MODIFIED_DATE { get; set; }
    }
}

/*
 * Mutable record holding short keys, optional short values, three optional dates, two name strings
 * and a bool flag. It only stores data and performs no checks or conversions.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class DMKetquaPhanungtiem
    {
        public string CHITIETTHONGTIN { get; set; }

        public short DOPHANUNG { get; set; }

        /// <summary>
        /// ID_CHA is nullable, so a null here is distinct from a stored 0.
        /// </summary>
        public Nullable<short> ID_CHA { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }

        public Nullable<System.DateTime> LAST_MODIFIED_DATE { get; set; }

        public Nullable<System.DateTime> NGAYSUA { get; set; }

        public Nullable<System.DateTime> NGAYTAO { get; set; }

        public string NGUOISUA { get; set; }

        public string NGUOITAO { get; set; }

        public short PHANUNGTIEM_ID { get; set; }

        public string TENPHANUNG { get; set; }
        /// <summary>
        /// IS_SELECT is a plain bool, so it starts false and can never be null, unlike the nullable
        /// IS_ACTIVE above.
        /// </summary>
        public bool IS_SELECT { get; set; }
        public string TENPHANUNG_EN { get; set; }
    }
}

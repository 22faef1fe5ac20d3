/*
 * A serializable row with identity, CO_SO_ID, lookup codes and their display names, audit stamps
 * and contact fields. CAN_BO_ID is the only numeric field that cannot be null.
 */
using System;

namespace Business.CommonBusiness
{
    [Serializable]
    public class CanBoBO
    {
        /// <summary>
        /// ANH_CHU_KY is a string, so any image held here is text, not bytes.
        /// </summary>
        public string ANH_CHU_KY { get; set; }
        public Decimal CAN_BO_ID { get; set; }
        public Nullable<Int16> CHUC_VU { get; set; }
        public Nullable<Decimal> CO_SO_ID { get; set; }
        public String GHI_CHU { get; set; }
        /// <summary>
        /// IS_ACTIVE is a nullable decimal here but an Int16 on BC_TIEMCHUNGBO, so shared checks
        /// need a conversion.
        /// </summary>
        public Nullable<Decimal> IS_ACTIVE { get; set; }
        public Nullable<DateTime> NGAY_SUA { get; set; }
        public Nullable<DateTime> NGAY_TAO { get; set; }
        public Nullable<Decimal> NGUOI_SUA { get; set; }
        public Nullable<Decimal> NGUOI_TAO { get; set; }
        public String TEN_CAN_BO { get; set; }
        public String TEN_CHUC_VU { get; set; }
        public Nullable<Int16> TRINH_DO_CHUYEN_MON { get; set; }
        public String TEN_TRINH_DO { get; set; }
        public String DIENTHOAI { get; set; }
    }
}

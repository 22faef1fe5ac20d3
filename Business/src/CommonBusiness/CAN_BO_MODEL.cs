/*
 * Holds one CAN_BO_ID and TEN_CAN_BO with optional VAI_TRO and NGUOI_KY_THU_MOI values. All its
 * fields can be null.
 */
using System;

namespace Business.CommonBusiness
{
    public class CAN_BO_MODEL
    {
        public Decimal? CAN_BO_ID { get; set; }
        public String TEN_CAN_BO { get; set; }
        public Int16? VAI_TRO { get; set; }
        public Decimal? NGUOI_KY_THU_MOI { get; set; }
    }
}

/*
 * Holds query parameters as plain properties. Every numeric field except SAP_XEP_ID is
 * non-nullable, so an unset value reads as 0 and can't be told apart from a real 0. TU_NGAY and
 * TOI_NGAY are unchecked strings.
 */
using System;

namespace Business.CommonBusiness
{
    public class SearchParamTruyVanVXLoBO
    {
        public Decimal VAC_XIN_ID { get; set; }
        public String SO_LO { get; set; }
        public String TU_NGAY { get; set; }
        public String TOI_NGAY { get; set; }
        public Int16 CAP { get; set; }
        public String TT { get; set; }
        public Int32 CO_SO_ID { get; set; }
        public Int32 DIA_PHUONG_ID { get; set; }
        public Int16 PHAN_LOAI { get; set; }
        public Decimal KHO_ID { get; set; }
        public Int32 THANG { get; set; }
        public Int32 NAM { get; set; }
        public Int32? SAP_XEP_ID { get; set; }


    }
}

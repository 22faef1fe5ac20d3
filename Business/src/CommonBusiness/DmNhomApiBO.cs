/*
 * Mutable row with a decimal key, a name, two short codes and audit fields. NGAY_TAO is
 * non-nullable, so when unset it reads DateTime.MinValue, while NGAY_SUA can be null.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class DmNhomApiBO
    {
        public Decimal NHOM_ID { get; set; }
        public String TEN_NHOM { get; set; }
        public Int16 LOAI_NHOM { get; set; }
        public Int16 IS_ACTIVE { get; set; }
        public DateTime NGAY_TAO { get; set; }

        public DateTime? NGAY_SUA { get; set; }
        public string NGUOITAO { get; set; }

        public String NGUOISUA { get; set; }
    }
}

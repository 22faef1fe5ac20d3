/*
 * Holds one row as two int fields and a string, with no behaviour.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class DmNgheNghiepBO
    {
        public Int32 DM_NGHENHGIEP_ID { get; set; }
        public Int32 NHOM { get; set; }
        public string NOI_DUNG { get; set; }

    }

}

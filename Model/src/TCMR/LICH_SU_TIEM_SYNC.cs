/*
 * Holds one record with a composite key: Column(Order) ranks DOI_TUONG_ID first and ACTION_TIME
 * second, so a DOI_TUONG_ID may repeat only with a different ACTION_TIME.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    public class LICH_SU_TIEM_SYNC
    {
        [Key, Column(Order = 0)]
        public decimal DOI_TUONG_ID { get; set; }
        [Key, Column(Order = 1)]
        public DateTime ACTION_TIME { get; set; }
        public Nullable<short> ACTION_TYPE { get; set; }
        //0 create, 1 update, 2 delete
    }
}

/*
 * Each instance is one attached-file record: an original name, a storage name and a path, plus an
 * active flag and creator/editor stamps; every field except ID can be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    public class TAI_LIEU_DINH_KEM
    {
        /// <summary>
        /// ID carries no [Key] attribute; TCDV_DL_TL_DINH_KEM has a nullable TAI_LIEU_DINH_KEM_ID
        /// with the matching name and decimal type.
        /// </summary>
        public decimal ID { get; set; }
        public string TEN_TAI_LIEU_GOC { get; set; }
        public string TEN_TAI_LIEU_LUU_TRU { get; set; }
        public string DUONG_DAN { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
    }
}

/*
 * Declares a record keyed by a decimal BAO_CAO_ID through the DataAnnotations Key attribute. Every
 * other value except NAM is wrapped in Nullable, so a missing figure stays null rather than
 * turning into zero.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BAO_CAO_SO_DOI_TUONG
    {
        [Key]
        public decimal BAO_CAO_ID { get; set; }

        public Nullable<decimal> SO_TRE_DUOI_1T { get; set; }

        public Nullable<decimal> SO_TRE_18_THANG { get; set; }

        public Nullable<decimal> SO_DOI_TUONG_TIEM_VNNB_1_2 { get; set; }

        public Nullable<decimal> SO_DOI_TUONG_TIEM_VNNB_3 { get; set; }

        public Nullable<decimal> SO_DOI_TUONG_TIEM_THUONG_HAN { get; set; }

        public Nullable<decimal> SO_DOI_TUONG_TIEM_TA { get; set; }

        public Nullable<decimal> SO_PHU_NU_CO_THAI { get; set; }

        public Nullable<decimal> SO_PHU_NU_DO_TUOI_SINH_DE { get; set; }

        public Nullable<decimal> DAN_SO_TRUNG_BINH { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }

        public Nullable<decimal> XA_ID { get; set; }

        public Nullable<decimal> CO_SO_ID { get; set; }

        public Nullable<DateTime> CREATED_DATE { get; set; }

        public Nullable<DateTime> MODIFIED_DATE { get; set; }

        public Nullable<decimal> AUTHOR_ID { get; set; }

        /// <summary>
        /// NAM is the only non-nullable field besides the key, so an object built without setting
        /// it carries 0, not null.
        /// </summary>
        public short NAM { get; set; }
    }
}

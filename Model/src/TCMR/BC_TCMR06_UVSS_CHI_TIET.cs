/*
 * Keyed detail row about one child, tied to a header by a required BAO_CAO_ID. It holds names, an
 * address, a required short GIOI_TINH that reads as 0 when unset, birth and death dates, and four
 * nullable short flags.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class BC_TCMR06_UVSS_CHI_TIET
    {
        [Key]
        public decimal BAO_CAO_CHI_TIET_ID { get; set; }

        public decimal BAO_CAO_ID { get; set; }

        public Nullable<DateTime> NGAY_TAO { get; set; }

        public Nullable<DateTime> NGAY_SUA { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public string HO_TEN_TRE { get; set; }

        public short GIOI_TINH { get; set; }

        public string HO_TEN_ME { get; set; }

        public string DIA_CHI { get; set; }

        /// <summary>
        /// NGAY_SINH and NGAY_CHET are non-nullable DateTime values, so an unset one reads as
        /// DateTime.MinValue, and the class does not check that NGAY_CHET falls after NGAY_SINH.
        /// </summary>
        public DateTime NGAY_SINH { get; set; }

        public DateTime NGAY_CHET { get; set; }

        public Nullable<short> DUOC_DIEU_TRA { get; set; }

        public Nullable<short> UON_VAN_SO_SINH { get; set; }

        public Nullable<short> SO_LIEU_UVSS_ME_TIEM_CO_PHIEU { get; set; }

        public Nullable<short> SO_LIEU_UVSS_ME_TIEM_KO_PHIEU { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }
    }
}

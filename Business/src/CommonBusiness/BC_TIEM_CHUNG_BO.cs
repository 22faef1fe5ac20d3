/*
 * Three related shapes. A header carries period, area and status fields. Value rows link by
 * BC_TIEM_CHUNG_ID and ATTRIBUTE_ID to a string VALUE, and attribute rows map an ATTRIBUTE_ID to
 * its MA_TIEU_CHI.
 */
using System;

namespace Business.CommonBusiness
{
    public class BC_TIEMCHUNGBO
    {
        public Int16 LOAI_BAO_CAO { get; set; }
        public Int32 THANG { get; set; }
        public Int32 NAM { get; set; }
        public Nullable<int> TINH_ID { get; set; }
        public Nullable<int> HUYEN_ID { get; set; }
        public Nullable<int> XA_ID { get; set; }
        /// <summary>
        /// CO_SO_ID is a nullable decimal while the other area ids are nullable ints, so comparing
        /// them needs a conversion.
        /// </summary>
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Int16 TRANG_THAI { get; set; }
        public String GHI_CHU { get; set; }
        public Int16 IS_ACTIVE { get; set; }
        public Nullable<int> CAP { get; set; }
        public Nullable<int> PHAN_LOAI { get; set; }
    }

    public class BC_TIEM_CHUNG_VALUE_BO
    {
        public decimal BC_TIEM_CHUNG_ID { get; set; }
        public decimal ATTRIBUTE_ID { get; set; }
        /// <summary>
        /// Stored as text, so a numeric value must be parsed before any arithmetic.
        /// </summary>
        public string VALUE { get; set; }
    }

    public class BC_TIEM_CHUNG_ATTRIBUTE_BO
    {
        public Decimal ATTRIBUTE_ID { get; set; }
        public String MA_TIEU_CHI { get; set; }
    }
}

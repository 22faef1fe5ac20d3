/*
 * Mutable line record with a decimal quantity, an optional unit price, lot text, two optional
 * dates, several optional decimal keys and a short TCMR flag. It performs no validation.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class DanhSachVatTuNhapTuNCCBO
    {
        public decimal VAT_TU_ID { get; set; }

        public string TEN_VAT_TU { get; set; }

        /// <summary>
        /// SO_LUONG is non-nullable, so an unset quantity reads 0 rather than null, while DON_GIA
        /// below can be null.
        /// </summary>
        public decimal SO_LUONG { get; set; }
        public string DON_VI_TINH { get; set; }

        public string QUY_CACH_DONG_GOI { get; set; }

        public Nullable<decimal>  DON_GIA { get; set; }

        public string SO_LO { get; set; }

        public Nullable<System.DateTime> NGAY_SAN_XUAT { get; set; }

        public Nullable<System.DateTime> HAN_SU_DUNG { get; set; }

        public Nullable<decimal> CHI_THI_DONG_BANG_ID { get; set; }

        public Nullable<decimal> CHI_THI_NHIET_DO_ID { get; set; }

        public decimal GIAO_DICH_VAT_TU { get; set; }

        public Nullable<decimal> NHA_SAN_XUAT_ID { get; set; }

        public Nullable<decimal> NHA_CUNG_CAP_ID { get; set; }

        public Nullable<decimal> NGUON_CUNG_CAP_ID { get; set; }

        /// <summary>
        /// SO_LUONG_QUY_DOI is stored beside SO_LUONG; the class does not derive either value from
        /// the other.
        /// </summary>
        public Nullable<decimal> SO_LUONG_QUY_DOI { get; set; }

        public string NHA_SAN_XUAT { get; set; }

        //0 binh thuong, 1 tcmr
        public short TCMR { get; set; }

        /// <summary>
        /// LOAI_VAT_TU_ID is non-nullable and defaults to 0 when unset.
        /// </summary>
        public decimal LOAI_VAT_TU_ID { get; set; }
        
    }
}

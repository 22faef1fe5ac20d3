/*
 * Mutable record combining decimal and short keys, many nullable decimal quantities, lot and name
 * text, two optional dates and two optional long indicator references. Most amounts are nullable,
 * so arithmetic on them needs a null check or a default, since null plus a number yields null. The
 * class only holds data.
 */
using Model.TCMR;
using System;

namespace Business.CommonBusiness
{
    public class DanhSachVatTuBO
    {
        public Nullable<short> DON_VI_TINH_ID { get; set; }

        public Nullable<short> DON_VI_TINH_QUY_DOI { get; set; }

        public Nullable<short> IS_ACTIVE { get; set; }

        public decimal LOAI_VAT_TU_ID { get; set; }

        public Nullable<System.DateTime> NGAY_SUA { get; set; }

        public Nullable<System.DateTime> NGAY_TAO { get; set; }

        public Nullable<decimal> NGUOI_SUA { get; set; }

        public Nullable<decimal> NGUOI_TAO { get; set; }

        public Nullable<decimal> NHA_SAN_XUAT_ID { get; set; }

        public string QUY_CACH_DONG_GOI { get; set; }

        public Nullable<decimal> SO_LUONG_QUY_DOI { get; set; }

        public string TEN_VAT_TU { get; set; }

        public decimal VAT_TU_ID { get; set; }
        /// <summary>
        /// SO_LUONG_TON_TRONG_KHO and SO_LUONG_TON_GOC are separate properties, and nothing in the
        /// class keeps them in step.
        /// </summary>
        public Nullable<decimal> SO_LUONG_TON_TRONG_KHO { get; set; }
        public Nullable<decimal> SO_LUONG_TON_GOC { get; set; }
        public string SO_LO { get; set; }
        public string TEN_NHA_SAN_XUAT { get; set; }
        public Nullable<System.DateTime> NGAY_SAN_XUAT { get; set; }
        public Nullable<System.DateTime> HAN_SU_DUNG { get; set; }
        public Nullable<decimal> GIA_DON_VI { get; set; }
        //dong bang/nhiet do
        public Nullable<long> CHI_THI_DONG_BANG { get; set; }
        /// <summary>
        /// These indicators are nullable long here but nullable decimal in
        /// DanhSachVatTuNhapTuNCCBO, so moving a value between the two needs an explicit cast.
        /// </summary>
        public Nullable<long> CHI_THI_NHIET_DO { get; set; }

        public Nullable<decimal> SO_LIEU_XUAT { get; set; }
        /// <summary>
        /// SO_LIEU_XUAT and SO_LUONG_DA_XUAT are independent, and the class never compares either
        /// one with the stock values above.
        /// </summary>
        public Nullable<decimal> SO_LUONG_DA_XUAT { get; set; }


        public string DON_VI_TINH { get; set;}
        /// <summary>
        /// KHO_VAT_TU_ID is non-nullable, so an unset value reads 0.
        /// </summary>
        public decimal KHO_VAT_TU_ID { get; set; }
        /// <summary>
        /// TCMR is a nullable short here but a plain short in DanhSachVatTuNhapTuNCCBO, so copying
        /// from here into that class needs a default for null.
        /// </summary>
        public short? TCMR { get; set; }


        
    }
}

/*
 * Holds one flat row per recorded case. It joins person and address names, vaccine and lot
 * details, facility and injection date, and free-text fields with a KET_QUA code.
 */
using System;

namespace Business.CommonBusiness
{
    public class BaoCaoTaiBienNang
    {
        /// <summary>
        /// DOI_TUONG_ID is a decimal, but VAT_TU_ID and VACXIN_ID are ints. BV_TreTiemVGBSS
        /// declares VACXIN_ID as a nullable decimal, so joining across the two needs a conversion.
        /// </summary>
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN { get; set; }
        public Nullable<short> GIOI_TINH { get; set; }
        public Nullable<System.DateTime> NGAY_SINH { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_THON_AP { get; set; }
        public string DIA_CHI { get; set; }
        public int VAT_TU_ID { get; set; }
        public int VACXIN_ID { get; set; }
        public string LOAI_VACXIN_SU_DUNG { get; set; }
        public string TEN_THUONG_MAI { get; set; }
        public string SO_LO { get; set; }
        public Nullable<System.DateTime> HAN_DUNG { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public string NHA_CUNG_CAP { get; set; }
        public string TEN_CO_SO_TIEM { get; set; }
        /// <summary>
        /// NGAY_TIEM is non-nullable while NGAY_SINH and HAN_DUNG are nullable. An unset injection
        /// date therefore reads DateTime.MinValue, not null.
        /// </summary>
        public System.DateTime NGAY_TIEM { get; set; }
        public Nullable<decimal> VI_TRI_TIEM { get; set; }
        public string TRIEU_CHUNG { get; set; }
        public string XU_TRI { get; set; }
        public short KET_QUA { get; set; }
        public string NGUYEN_NHAN { get; set; }
        public string GHI_CHU { get; set; }
        public string MO_TA_TINH_TRANG { get; set; }
        public Nullable<short> TCMR { get; set; }
    }
}

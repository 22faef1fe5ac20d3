/*
 * Holds one row of identity, area ids, product, CO_SO and status fields. A group class collects
 * these rows under GROUP_ID and GROUP_NAME, and neither class has logic.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class PL09TaiBienNangBO
    {
        /// <summary>
        /// DOI_TUONG_ID and PHAN_UNG_ID are decimal rather than integer, and VAT_TU_ID is decimal?,
        /// so integer ids from other rows convert into them implicitly.
        /// </summary>
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN { get; set; }
        public Int16? GIOI_TINH { get; set; }
        public DateTime? NGAY_SINH { get; set; }
        public int? THON_AP_ID { get; set; }
        public int XA_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public string DIA_CHI { get; set; }
        public decimal? VAT_TU_ID { get; set; }
        public int VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string TEN_THUONG_MAI { get; set; }
        public string SO_LO { get; set; }
        /// <summary>
        /// HAN_DUNG is a string here, unlike the DateTime used in the PL07 and PL08 rows, so it
        /// holds whatever text is assigned, with no date parsing.
        /// </summary>
        public string HAN_DUNG { get; set; }
        public string NHA_SAN_XUAT { get; set; }
        public string NHA_CUNG_CAP { get; set; }
        public int CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public Int16? VI_TRI_TIEM { get; set; }
        public decimal PHAN_UNG_ID { get; set; }
        public string TEN_PHAN_UNG { get; set; }
        public string NOI_XU_TRI { get; set; }
        public string NOI_XU_TRI_KHAC { get; set; }
        public Int16? TINH_TRANG { get; set; }
        public string MO_TA_TINH_TRANG { get; set; }
    }

    public class PL09TaiBienNangBOGroup
    {
        public int GROUP_ID { get; set; }
        public string GROUP_NAME { get; set; }
        public List<PL09TaiBienNangBO> DS_PHAN_UNG { get; set; }
    }
}

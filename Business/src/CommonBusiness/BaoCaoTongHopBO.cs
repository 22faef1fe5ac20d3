using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Du lieu bao cao tong hop
    /// </summary>
    public class BaoCaoTongHopBO
    {
        /// <summary>
        /// TINH_ID
        /// </summary>
        public Nullable<decimal> TINH_ID { get; set; }
        /// <summary>
        /// TINH
        /// </summary>
        public string TINH { get; set; }
        /// <summary>
        /// SO_HUYEN_THUOC_TINH
        /// </summary>
        public decimal SO_HUYEN_THUOC_TINH { get; set; }
        /// <summary>
        /// SO_LUONG_XA_TU_TAO
        /// </summary>
        public decimal SO_LUONG_XA_TU_TAO { get; set; }
        /// <summary>
        /// SO_LUONG_XA_CO_DT_QL
        /// </summary>
        public decimal SO_LUONG_XA_CO_DT_QL { get; set; }
        /// <summary>
        /// SO_LUONG_BV
        /// </summary>
        public decimal SO_LUONG_BV { get; set; }
        /// <summary>
        /// SO_LUONG_TCDV
        /// </summary>
        public decimal SO_LUONG_TCDV { get; set; }
        /// <summary>
        /// TONG_DT_QL_TREN_HT
        /// </summary>
        public decimal TONG_DT_QL_TREN_HT { get; set; }
        /// <summary>
        /// TONG_DT_DUOI1T_QL_TREN_HT
        /// </summary>
        public decimal TONG_DT_DUOI1T_QL_TREN_HT { get; set; }
        /// <summary>
        /// TONG_DT_DUOI2T_QL_TREN_HT
        /// </summary>
        public decimal TONG_DT_DUOI2T_QL_TREN_HT { get; set; }
        /// <summary>
        /// SO_NHOM_DT_TRUNG
        /// </summary>
        public decimal SO_NHOM_DT_TRUNG { get; set; }
        /// <summary>
        /// SO_DT_TRUNG
        /// </summary>
        public decimal SO_DT_TRUNG { get; set; }
        /// <summary>
        /// SO_NHOM_DT_TRUNG_DUOI1T
        /// </summary>
        public decimal SO_NHOM_DT_TRUNG_DUOI1T { get; set; }
        /// <summary>
        /// SO_DT_TRUNG_DUOI1T
        /// </summary>
        public decimal SO_DT_TRUNG_DUOI1T { get; set; }
    }
}

using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using System;

namespace Business.CommonBusiness
{
    public class BCTCMR07VuDichBO
    {
        /// <summary>
        /// BAO_CAO_ID
        /// </summary>
        public decimal BAO_CAO_ID { get; set; }
        /// <summary>
        /// TEN_DIA_PHUONG
        /// </summary>
        public string TEN_DIA_PHUONG { get; set; }
        /// <summary>
        /// NGAY_KHOI_PHAT
        /// </summary>
        public Nullable<DateTime> NGAY_KHOI_PHAT { get; set; }
        /// <summary>
        /// BAO_CAO_CHI_TIET_ID
        /// </summary>
        public Nullable<decimal> BAO_CAO_CHI_TIET_ID { get; set; }
        /// <summary>
        /// DUOI_1T_MAC
        /// </summary>
        public Nullable<decimal> DUOI_1T_MAC { get; set; }
        /// <summary>
        /// DUOI_1T_TIEM_VACXIN
        /// </summary>
        public Nullable<decimal> DUOI_1T_TIEM_VACXIN { get; set; }
        /// <summary>
        /// DUOI_1T_CHET
        /// </summary>
        public Nullable<decimal> DUOI_1T_CHET { get; set; }
        /// <summary>
        /// TU_1T_4T_MAC
        /// </summary>
        public Nullable<decimal> TU_1T_4T_MAC { get; set; }
        /// <summary>
        /// TU_1T_4T_TIEM_VACXIN
        /// </summary>
        public Nullable<decimal> TU_1T_4T_TIEM_VACXIN { get; set; }
        /// <summary>
        /// TU_1T_4T_CHET
        /// </summary>
        public Nullable<decimal> TU_1T_4T_CHET { get; set; }
        /// <summary>
        /// TU_5T_9T_MAC
        /// </summary>
        public Nullable<decimal> TU_5T_9T_MAC { get; set; }
        /// <summary>
        /// TU_5T_9T_TIEM_VACXIN
        /// </summary>
        public Nullable<decimal> TU_5T_9T_TIEM_VACXIN { get; set; }
        /// <summary>
        /// TU_5T_9T_CHET
        /// </summary>
        public Nullable<decimal> TU_5T_9T_CHET { get; set; }
        /// <summary>
        /// TU_10T_14T_MAC
        /// </summary>
        public Nullable<decimal> TU_10T_14T_MAC { get; set; }
        /// <summary>
        /// TU_10T_14T_TIEM_VACXIN
        /// </summary>
        public Nullable<decimal> TU_10T_14T_TIEM_VACXIN { get; set; }
        /// <summary>
        /// TU_10T_14T_CHET
        /// </summary>
        public Nullable<decimal> TU_10T_14T_CHET { get; set; }
        /// <summary>
        /// TU_15T_MAC
        /// </summary>
        public Nullable<decimal> TU_15T_MAC { get; set; }
        /// <summary>
        /// TU_15T_TIEM_VACXIN
        /// </summary>
        public Nullable<decimal> TU_15T_TIEM_VACXIN { get; set; }
        /// <summary>
        /// TU_15T_CHET
        /// </summary>
        public Nullable<decimal> TU_15T_CHET { get; set; }
        /// <summary>
        /// TONG_SO_MAC
        /// </summary>
        public Nullable<decimal> TONG_SO_MAC { get; set; }
        /// <summary>
        /// TONG_SO_TIEM_VACXIN
        /// </summary>
        public Nullable<decimal> TONG_SO_TIEM_VACXIN { get; set; }
        /// <summary>
        /// TONG_SO_CHET
        /// </summary>
        public Nullable<decimal> TONG_SO_CHET { get; set; }
        /// <summary>
        /// SO_PHIEU_DIEU_TRA
        /// </summary>
        public Nullable<decimal> SO_PHIEU_DIEU_TRA { get; set; }
        /// <summary>
        /// KQXN_SO_MAU
        /// </summary>
        public Nullable<decimal> KQXN_SO_MAU { get; set; }
        /// <summary>
        /// KQXN_DUONG_TINH
        /// </summary>
        public Nullable<decimal> KQXN_DUONG_TINH { get; set; }
        /// <summary>
        /// THOI_GIAN_DICH_TU_NGAY
        /// </summary>
        public string THOI_GIAN_DICH_TU_NGAY { get; set; }
        /// <summary>
        /// THOI_GIAN_DICH_TOI_NGAY
        /// </summary>
        public string THOI_GIAN_DICH_TOI_NGAY { get; set; }
        /// <summary>
        /// TRANG_THAI
        /// </summary>
        public short TRANG_THAI { get; set; }
        /// <summary>
        /// DIA_PHUONG_ID
        /// </summary>
        public Nullable<int> DIA_PHUONG_ID { get; set; }
        /// <summary>
        /// XA_ID
        /// </summary>
        public Nullable<int> XA_ID { get; set; }
        /// <summary>
        /// HUYEN_ID
        /// </summary>
        public Nullable<int> HUYEN_ID { get; set; }
        /// <summary>
        /// TINH_ID
        /// </summary>
        public Nullable<int> TINH_ID { get; set; }
        /// <summary>
        /// CAP
        /// </summary>
        public short CAP { get; set; }
        /// <summary>
        /// THANG
        /// </summary>
        public short THANG { get; set; }
        /// <summary>
        /// NAM
        /// </summary>
        public short NAM { get; set; }
        /// <summary>
        /// BENH_TRUYEN_NHIEM_ID
        /// </summary>
        public int BENH_TRUYEN_NHIEM_ID { get; set; }
        /// <summary>
        /// NGUOI_TAO
        /// </summary>
        public decimal NGUOI_TAO { get; set; }
    }
}

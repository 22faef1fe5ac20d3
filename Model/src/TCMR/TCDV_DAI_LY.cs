using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Bang dai ly
    /// </summary>
    public class TCDV_DAI_LY
    {
        /// <summary>
        /// Primary key of the agent; other records refer to it through DAI_LY_ID, DAI_LY_CHUYEN_ID
        /// and DAI_LY_NHAN_ID.
        /// </summary>
        [Key]
        public decimal DAI_LY_ID { get; set; }
        /// <summary>
        /// Not nullable, so every agent row must name a facility; 0 is stored when none is set.
        /// </summary>
        public decimal CO_SO_ID { get; set; }

        /// <summary>
        /// Ma
        /// </summary>
        public string MA_DAI_LY { get; set; }

        /// <summary>
        /// Trang thai
        /// </summary>
        public Nullable<byte> IS_ACTIVE { get; set; }

        /// <summary>
        /// So dien thoai tai khoan dai ly
        /// </summary>
        public string SO_DIEN_THOAI { get; set; }

        /// <summary>
        /// Trang thai
        /// </summary>
        public Nullable<byte> TRANG_THAI { get; set; }

        /// <summary>
        /// Audit fields. The creator and editor are decimal ids here, while some other records hold
        /// them as strings.
        /// </summary>
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }

        /// <summary>
        /// Collaborator code. The same string appears on registrations, send history and transfers,
        /// linking those rows to it by value.
        /// </summary>
        public string MA_CONG_TAC_VIEN { get; set; }

        /// <summary>
        /// Main balance, not nullable, so a new agent starts at 0. TCDV_BIEN_DONG_SO_DU records the
        /// before and after values of each change to it.
        /// </summary>
        public decimal SO_DU_TAI_KHOAN { get; set; }

        /// <summary>
        /// Thong tin giay phep kinh doanh
        /// </summary>
        public string GIAY_PHEP_KINH_DOANH { get; set; }

        /// <summary>
        /// Ma so thue
        /// </summary>
        public string MA_SO_THUE { get; set; }

        /// <summary>
        /// Ho ten sdang ky
        /// </summary>
        public string NDD_HO_TEN { get; set; }

        /// <summary>
        /// Chuc vu nguoi dang ky
        /// </summary>
        public string NDD_CHUC_VU { get; set; }

        /// <summary>
        /// Dien thoai nguoi dang ky
        /// </summary>
        public string NDD_DIEN_THOAI { get; set; }

        /// <summary>
        /// Email nguoi dang ky
        /// </summary>
        public string NDD_EMAIL { get; set; }

        /// <summary>
        /// So tai khoan ngan hang cua nguoi dang ky
        /// </summary>
        public string NDD_STK_NGAN_HANG { get; set; }

        /// <summary>
        /// Dia chi mo tai khoang cua nguoi dang ky
        /// </summary>
        public string NDD_DIA_CHI_MO_TK { get; set; }

        /// <summary>
        /// So DT COngtac vien
        /// </summary>
        public string CTV_SO_DIEN_THOAI { get; set; }

        /// <summary>
        /// Link truy cap tang vien
        /// </summary>
        public string LINK_TRUY_CAP { get; set; }

        /// <summary>
        /// TK quan tri
        /// </summary>
        public string TK_QUAN_TRI { get; set; }

        /// <summary>
        /// Mss quan tri
        /// </summary>
        public string MK_QUAN_TRI { get; set; }

        /// <summary>
        /// So CMND/Hộ chiếu đại diện
        /// </summary>
        public string NDD_SO_CMND { get; set; }

        /// <summary>
        /// Dat tiem
        /// </summary>
        public Nullable<short> DAT_TIEM { get; set; }

        /// <summary>
        /// So du tai khoang du phong vtpay
        /// </summary>
        public Nullable<decimal> SO_DU_TAI_KHOAN_VTPAY { get; set; }

        /// <summary>
        /// Quy mo phan mem
        /// </summary>
        public Nullable<decimal> TCDV_QUY_MO_PHAN_MEM_ID { get; set; }

        /// <summary>
        /// 0: chua gui; 1 da gui
        /// </summary>
        public Nullable<short> DONG_BO_BCCS { get; set; }
    }
}

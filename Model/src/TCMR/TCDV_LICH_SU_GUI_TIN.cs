using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Lich su gui tin
    /// </summary>
    public class TCDV_LICH_SU_GUI_TIN
    {
        /// <summary>
        /// Primary key. SO_TIEN is a string while the other amounts in these records are decimal,
        /// so it must be parsed before summing.
        /// </summary>
        [Key]
        public decimal LICH_SU_GUI_TIN_ID { get; set; }

        /// <summary>
        /// Dich vu dang ky
        /// </summary>
        public Nullable<decimal> DICH_VU_DANG_KY_ID { get; set; }

        /// <summary>
        /// Doi tuong
        /// </summary>
        public Nullable<decimal> DOI_TUONG_ID { get; set; }

        /// <summary>
        /// So dien thoai
        /// </summary>
        public string SO_DIEN_THOAI { get; set; }

        /// <summary>
        /// Noi dung
        /// </summary>
        public string NOI_DUNG { get; set; }

        /// <summary>
        /// Ngay gui
        /// </summary>
        public Nullable<System.DateTime> NGAY_GUI { get; set; }

        /// <summary>
        /// Nguoi gui
        /// </summary>
        public Nullable<decimal> NGUOI_GUI { get; set; }

        /// <summary>
        /// Trang thai
        /// </summary>
        public Nullable<short> TRANG_THAI { get; set; }

        /// <summary>
        /// Ma doi tuong
        /// </summary>
        public string MA_DOI_TUONG { get; set; }

        /// <summary>
        /// Co so y te
        /// </summary>
        public Nullable<decimal> CO_SO_ID { get; set; }

        /// <summary>
        /// Ma dai ly
        /// </summary>
        public Nullable<decimal> DAI_LY_ID { get; set; }

        /// <summary>
        /// So tin nhan duoc dang ky trong goi cuoc
        /// </summary>
        public Nullable<short> SO_TIN_NHAN { get; set; }

        /// <summary>
        /// So tien cho 1 tin nhan
        /// </summary>
        public string SO_TIEN { get; set; }

        /// <summary>
        /// Cong tac vien
        /// </summary>
        public string MA_CONG_TAC_VIEN { get; set; }

        /// <summary>
        /// 1: mobifone, 2: Vinaphone
        /// </summary>
        public Nullable<short> MOBILE_NETWORK { get; set; }

        /// <summary>
        /// 1: ví chính mặc định, 2: ví phụ
        /// </summary>
        public Nullable<short> LOAI_VI { get; set; }

        /// <summary>
        /// 0: chua gui; 1 da gui
        /// </summary>
        public Nullable<short> GUI_BCCS { get; set; }
        /// <summary>
        /// Null until GUI_BCCS marks the row as sent.
        /// </summary>
        public Nullable<System.DateTime> NGAY_GUI_BCCS { get; set; }
    }
}

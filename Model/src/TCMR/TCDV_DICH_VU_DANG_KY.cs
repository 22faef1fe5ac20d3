using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Bang dich vu dang ky
    /// </summary>
    public class TCDV_DICH_VU_DANG_KY
    {
        /// <summary>
        /// Primary key. Start, expiry and renewal dates are all nullable, so an open-ended
        /// registration is possible.
        /// </summary>
        [Key]
        public decimal DICH_VU_DANG_KY_ID { get; set; }

        /// <summary>
        /// Doi tuong id
        /// </summary>
        public Nullable<decimal> DOI_TUONG_ID { get; set; }

        /// <summary>
        /// Dich vu id
        /// </summary>
        public Nullable<decimal> DICH_VU_ID { get; set; }

        /// <summary>
        /// Ngay bat dau
        /// </summary>
        public Nullable<System.DateTime> NGAY_BAT_DAU { get; set; }

        /// <summary>
        /// Ngay het han dich vu
        /// </summary>
        public Nullable<System.DateTime> NGAY_HET_HAN { get; set; }

        /// <summary>
        ///Ngay gia hạn
        /// </summary>
        public Nullable<System.DateTime> NGAY_GIA_HAN { get; set; }

        /// <summary>
        /// Trang thai
        /// </summary>
        public Nullable<byte> IS_ACTIVE { get; set; }

        /// <summary>
        /// Số tin nhắn đã nhận
        /// </summary>
        public Nullable<int> SO_TIN_NHAN { get; set; }

        /// <summary>
        /// Điện thoai để nhắn tin
        /// </summary>
        public string DIEN_THOAI_NHAN_TIN { get; set; }

        /// <summary>
        /// Số tin nhắn còn lại
        /// </summary>
        public Nullable<int> SO_TIN_NHAN_CON_LAI { get; set; }

        /// <summary>
        /// Người tạo
        /// </summary>
        public Nullable<decimal> NGUOI_TAO { get; set; }
        /// <summary>
        /// Creation time; pairs with NGUOI_TAO above.
        /// </summary>
        public Nullable<System.DateTime> NGAY_TAO { get; set; }

        /// <summary>
        /// Edit audit fields, both nullable until the row is first edited.
        /// </summary>
        public Nullable<decimal> NGUOI_SUA { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }

        /// <summary>
        /// Cong tac vien
        /// </summary>
        public string MA_CONG_TAC_VIEN { get; set; }

        /// <summary>
        /// Dai ly
        /// </summary>
        public Nullable<decimal> DAI_LY_ID { get; set; }

        /// <summary>
        /// Ma doi tuong
        /// </summary>
        public string MA_DOI_TUONG { get; set; }

        /// <summary>
        /// 1 mobifone, 2 vinaphone
        /// </summary>
        public Nullable<short> MOBILE_NETWORK { get; set; }

        /// <summary>
        /// Registrant name, kept as free text apart from the person record.
        /// </summary>
        public string TEN_NGUOI_DANG_KY { get; set; }
        /// <summary>
        /// Subscription id held as long, while TCDV_THUE_BAO_SMS keys on decimal, so joins need a
        /// conversion.
        /// </summary>
        public Nullable<long> TCDV_THUE_BAO_SMS_ID { get; set; }

        /// <summary>
        /// 1: ví chính, 2: ví phụ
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

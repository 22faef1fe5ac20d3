using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    /// <summary>
    /// Phan anh bang So_do_co_the
    /// </summary>
    public class SO_DO_CO_THE
    {
        [Key]
        public decimal SO_DO_CO_THE_ID { get; set; } //1 - SO_DO_CO_THE_ID

        /// <summary>
        /// DOI TUONG ID
        /// </summary>
        public Nullable<decimal> DOI_TUONG_ID { get; set; } //2 - DOI_TUONG_ID

        /// <summary>
        /// gam
        /// </summary>
        public Nullable<decimal> CAN_NANG { get; set; } //3 - CAN_NANG

        public Nullable<DateTime> NGAY_DO { get; set; } //4 - NGAY_DO

        /// <summary>
        /// Marks a measurement taken at birth.
        /// </summary>
        public Nullable<short> SO_SINH { get; set; } //5 - SO_SINH

        /// <summary>
        /// cm
        /// </summary>
        public Nullable<decimal> CHIEU_CAO { get; set; } //6 - CHIEU_CAO

        public Nullable<DateTime> NGAY_TAO { get; set; } //7 - NGAY_TAO

        public Nullable<decimal> NGUOI_TAO { get; set; } //8 - NGUOI_TAO

        public Nullable<DateTime> NGAY_SUA { get; set; } //9 - NGAY_SUA

        public Nullable<decimal> NGUOI_SUA { get; set; } //10 - NGUOI_SUA

        /// <summary>
        /// Trang thai
        /// 0, 1
        /// </summary>
        public Nullable<short> IS_ACTIVE { get; set; } //11 - IS_ACTIVE

        /// <summary>
        /// dv can nang
        /// </summary>
        public Nullable<short> DON_VI_CAN_NANG { get; set; } //12 - DON_VI_CAN_NANG

        /// <summary>
        /// dv chieu cao
        /// </summary>
        public Nullable<short> DON_VI_CHIEU_CAO { get; set; } //13 - DON_VI_CHIEU_CAO

        /// <summary>
        /// uong vitamin A
        /// (0- khong uong, 1- uống)
        /// NULL: miễn phí
        /// </summary>
        public Nullable<byte> UONG_VITAMIN_A { get; set; } //14 - UONG_VITAMIN_A

        /// <summary>
        /// bu sua me
        /// </summary>
        public Nullable<byte> BU_SUA_ME { get; set; } //15 - BU_SUA_ME

        /// <summary>
        /// ke hoach dinh duong id
        /// </summary>
        public Nullable<decimal> KE_HOACH_DINH_DUONG_ID { get; set; } //16 - KE_HOACH_DINH_DUONG_ID

        /// <summary>
        /// danh sách theo dõi dinh dưỡng
        /// </summary>
        public Nullable<decimal> DANH_SACH_TRE_DINH_DUONG_ID { get; set; } //17 - DANH_SACH_TRE_DINH_DUONG_ID

        /// <summary>
        /// Loại cấp nhật sổ đo (nếu là số 8 thì gửi bản tin SMS) - danh sách trẻ ĐD
        /// </summary>
        public Nullable<short> LOAI_CAP_NHAT { get; set; }

    }

}

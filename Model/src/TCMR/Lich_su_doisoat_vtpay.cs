/*
 * Holds one record keyed by LS_DOISOAT_VTPAY_ID; LOAI_CDR, TRANG_THAI, both DateTime members,
 * NGUOI_TAO and IS_ACTIVE are non-nullable, so any left unset read 0 or DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Model.TCMR
{
    public class LICH_SU_DOISOAT_VTPAY
    {
        [Key]
        public decimal LS_DOISOAT_VTPAY_ID { get; set; }
        public string TEN_FILE { get; set; }
        /// <summary>
        /// FILE_URL and LINK_FTP_SERVER hold whatever string is assigned; the class does not check
        /// their format.
        /// </summary>
        public string FILE_URL { get; set; }
        public short LOAI_CDR { get; set; }
        public string LINK_FTP_SERVER { get; set; }
        /**
         * Metadata chi tiết kết quả thực thi đối soát (thành công, không có file, lỗi...)
         */
        public string MO_TA_KET_QUA { get; set; }
        public short TRANG_THAI { get; set; }
        public DateTime NGAY_TAO { get; set; }
        public DateTime NGAY_SUA { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public string NGUOI_SUA { get; set; }
        public short IS_ACTIVE { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations;

using System.ComponentModel.DataAnnotations.Schema;

namespace Model.TCMR
{
    /// <summary>
    /// Doi tuong tam thoi (dang ky kiem tra)
    /// </summary>
    public class STC_DOI_TUONG_TAM
    {
        /// <summary>
        /// Primary key, held as decimal like every key in these records; THUE_BAO_ID and the other
        /// id fields hold values of this same type, so comparisons need no conversion.
        /// </summary>
        [Key]
        public decimal STC_DOI_TUONG_TAM_ID { get; set; }

        /// <summary>
        /// Ho ten
        /// </summary>
        public string HO_TEN { get; set; }

        /// <summary>
        /// Gioi tinh
        /// </summary>
        public short GIOI_TINH { get; set; }

        /// <summary>
        /// Ngay sinh
        /// </summary>
        public System.DateTime NGAY_SINH { get; set; }

        /// <summary>
        /// Dan toc
        /// </summary>
        public System.Nullable<short> DAN_TOC { get; set; }

        /// <summary>
        /// So dien thoai
        /// </summary>
        public string SO_DIEN_THOAI { get; set; }

        /// <summary>
        /// Tinh dang ky
        /// </summary>
        public int TINH_DANG_KY { get; set; }

        /// <summary>
        /// Huyen dang ky
        /// </summary>
        public int HUYEN_DANG_KY { get; set; }

        /// <summary>
        /// Xa dang ky
        /// </summary>
        public int XA_DANG_KY { get; set; }

        /// <summary>
        /// Thon ap dang ky
        /// </summary>
        public System.Nullable<int> THON_AP_DANG_KY { get; set; }

        /// <summary>
        /// Dia chi
        /// </summary>
        public string DIA_CHI { get; set; }

        /// <summary>
        /// Trang thai
        /// </summary>
        public short TRANG_THAI { get; set; }

        /// <summary>
        /// Id CSDL thuê bao
        /// </summary>
        public System.Nullable<decimal> THUE_BAO_ID { get; set; }

        /// <summary>
        /// Quan he voi chu ho
        /// </summary>
        public System.Nullable<short> QUAN_HE { get; set; }

        /// <summary>
        /// Ho va ten - Tieng Anh
        /// </summary>
        public string HO_TEN_EN { get; set; }
    }
}

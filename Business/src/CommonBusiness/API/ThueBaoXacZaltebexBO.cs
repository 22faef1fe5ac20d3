/*
 * Two property bags with the same field names in the same order. ThueBaoXacZaltebexBO keeps its
 * five dates as strings, ThueBaoXacZaltebexBO_Old keeps them as DateTime?, and every other field
 * has the same type in both. Each also carries a list of IMAGES_XACMINH name/content pairs and a
 * XACMINH_IMAGE_SHOW list of THUE_BAO_XAC_ZALTEBEX_IMAGE from Model.TCMR. Neither class has logic
 * or JSON attributes, so keys follow the property names.
 */
using System;
using System.Collections.Generic;

using Model.TCMR;
using Newtonsoft.Json;

namespace Business.CommonBusiness.API
{
    /// <summary>
    /// The dates here are strings. ThueBaoXacZaltebexBO_Old holds the same fields as DateTime?, so
    /// converting between the two types needs explicit parsing and formatting.
    /// </summary>
    public class ThueBaoXacZaltebexBO
    {
        /// <summary>
        /// HUYEN_ID, TINH_ID and XA_ID are decimal? and VUNG_MIEN_ID is Int16?, so each of them can
        /// be left null.
        /// </summary>
        public decimal? HUYEN_ID { get; set; }
        public decimal? TINH_ID { get; set; }
        public string KET_QUA_XU_LY { get; set; }
        public string NGAY_XU_LY { get; set; }
        public decimal? NGUOI_XU_LY { get; set; }
        public string TEN_NGUOI_XU_LY { get; set; }
        /// <summary>
        /// TRANG_THAI is a byte? code stored next to the TEN_TRANG_THAI text, and nothing here
        /// keeps the two in step.
        /// </summary>
        public byte? TRANG_THAI { get; set; }
        public string TEN_TRANG_THAI { get; set; }
        public string NGAY_SUA { get; set; }
        public string NGAY_TAO { get; set; }
        public decimal? NGUOI_SUA { get; set; }
        public string TEN_NGUOI_SUA { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public string TEN_NGUOI_TAO { get; set; }
        public decimal? XA_ID { get; set; }
        public Int16? IS_ACTIVE { get; set; }
        /// <summary>
        /// TENCOSO is not looked up from COSO_ID here, so the two are set independently, and the
        /// same holds for TEN_VACXIN and VACXIN_ID.
        /// </summary>
        public decimal COSO_ID { get; set; }
        public string TENCOSO { get; set; }
        public string NGAY_HEN { get; set; }
        /// <summary>
        /// THU_TU_MUI_TIEM is byte?, so it holds 0 to 255 or null.
        /// </summary>
        public byte? THU_TU_MUI_TIEM { get; set; }
        public string NGAY_TIEM { get; set; }
        public decimal VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string TEN_KHANGNGUYEN { get; set; }
        public decimal? LICH_SU_TIEM_ID { get; set; }
        /// <summary>
        /// LOAI_HINH_XAC_ZALTEBEX, COSO_ID, VACXIN_ID, THUE_BAO_ID, DOI_TUONG_ID and XAC_ZALTEBEX_ID are
        /// non-nullable. When not supplied they default to 0, which is not the same as absent.
        /// </summary>
        public byte LOAI_HINH_XAC_ZALTEBEX { get; set; }
        public decimal THUE_BAO_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public decimal XAC_ZALTEBEX_ID { get; set; }
        public string NOI_DUNG_XAC_ZALTEBEX { get; set; }
        public Int16? VUNG_MIEN_ID { get; set; }
        /// <summary>
        /// IMAGES and XACMINH_IMAGE_SHOW stay null unless assigned, and they are separate lists
        /// with different element types.
        /// </summary>
        public List<IMAGES_XACMINH> IMAGES { get; set; }
        public List<THUE_BAO_XAC_ZALTEBEX_IMAGE> XACMINH_IMAGE_SHOW { get; set; }
    }
    /// <summary>
    /// A FILENAME and a CONTENT string, with no size or format check.
    /// </summary>
    public class IMAGES_XACMINH
    {
        public string FILENAME { get; set; }
        public string CONTENT { get; set; }
    }

    /// <summary>
    /// Only NGAY_XU_LY, NGAY_SUA, NGAY_TAO, NGAY_HEN and NGAY_TIEM differ from
    /// ThueBaoXacZaltebexBO, as DateTime? instead of string.
    /// </summary>
    public class ThueBaoXacZaltebexBO_Old
    {
        public decimal? HUYEN_ID { get; set; }
        public decimal? TINH_ID { get; set; }
        public string KET_QUA_XU_LY { get; set; }
        public DateTime? NGAY_XU_LY { get; set; }
        public decimal? NGUOI_XU_LY { get; set; }
        public string TEN_NGUOI_XU_LY { get; set; }
        public byte? TRANG_THAI { get; set; }
        public string TEN_TRANG_THAI { get; set; }
        public DateTime? NGAY_SUA { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public decimal? NGUOI_SUA { get; set; }
        public string TEN_NGUOI_SUA { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public string TEN_NGUOI_TAO { get; set; }
        public decimal? XA_ID { get; set; }
        public Int16? IS_ACTIVE { get; set; }
        public decimal COSO_ID { get; set; }
        public string TENCOSO { get; set; }
        public DateTime? NGAY_HEN { get; set; }
        public byte? THU_TU_MUI_TIEM { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public decimal VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public string TEN_KHANGNGUYEN { get; set; }
        public decimal? LICH_SU_TIEM_ID { get; set; }
        public byte LOAI_HINH_XAC_ZALTEBEX { get; set; }
        public decimal THUE_BAO_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public decimal XAC_ZALTEBEX_ID { get; set; }
        public string NOI_DUNG_XAC_ZALTEBEX { get; set; }
        public Int16? VUNG_MIEN_ID { get; set; }
        public List<IMAGES_XACMINH> IMAGES { get; set; }
        public List<THUE_BAO_XAC_ZALTEBEX_IMAGE> XACMINH_IMAGE_SHOW { get; set; }
    }
}

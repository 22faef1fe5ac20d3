/*
 * One request record with no logic. Several int ids come paired with separate _STRING fields.
 */
using System;

namespace Business.CommonBusiness.DanhMuc
{
    public class YeuCauDonViBO
    {
        public int YEUCAU_DONVI_ID { get; set; }
        public string MA_YEU_CAU { get; set; }
        public string TIEU_DE { get; set; }
        public int NGUOI_TAO { get; set; }
        public string NOI_DUNG { get; set; }
        public int TRANGTHAI { get; set; }
        /// <summary>
        /// NGUOI_XULY and NGUOI_XULY_STRING are independent properties, so setting one doesn't
        /// update the other; the same holds for DONVIXULY.
        /// </summary>
        public int NGUOI_XULY { get; set; }
        public string NGUOI_XULY_STRING { get; set; }
        public int DONVIXULY { get; set; }
        public string DONVIXULY_STRING { get; set; }
        public DateTime? NGAYGUI { get; set; }
        public DateTime? NGAYBATDAU { get; set; }
        public DateTime? NGAYKETTHUC { get; set; }
        public DateTime? NGAYCAPNHAT { get; set; }
        public int NHOM_DICH_VU { get; set; }
        public string KETQUA { get; set; }
    }
}

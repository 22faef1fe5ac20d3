/*
 * A vaccine row that also builds two display strings from its own data.
 */
using System;
using System.Linq;

namespace Business.CommonBusiness
{
    public class Vacxin2BO
    {
        public const string TIEM_CHUNG_MO_RONG_STRING = "Tiêm chủng mở rộng";
        public const string TIEM_CHUNG_DICH_VU_STRING = "Tiêm chủng dịch vụ";

        public const int TIEM_CHUNG_MO_RONG = 1;
        public const int TIEM_CHUNG_DICH_VU = 2;

        public short? LOAI_DICH_VU { get; set; }
        public string TEN_THUONG_MAI { get; set; }
        public string TEN_VACXIN { get; set; }
        public int VACXIN_ID { get; set; }
        public string DS_TEN_KHANG_NGUYEN { get; set; }
        public string DS_TEN_LOAI_DICH_VU { get; set; }
        public IQueryable<string> KHANG_NGUYEN { get; set; }
        public IQueryable<short> KHANG_NGUYEN_ID { get; set; }

        /// <summary>
        /// Joins the KHANG_NGUYEN names with ", ", so A and B give "A, B". Because KHANG_NGUYEN is
        /// an IQueryable, the join enumerates it and runs the underlying query at that moment. A
        /// null KHANG_NGUYEN makes String.Join throw ArgumentNullException.
        /// </summary>
        public string GetDsTenKhangNguyen()
        {
            return String.Join(", ", KHANG_NGUYEN);
        }

        /// <summary>
        /// Returns TIEM_CHUNG_MO_RONG_STRING only when LOAI_DICH_VU equals 1. The short? is lifted
        /// for the comparison, so null, 2 or any other value gives TIEM_CHUNG_DICH_VU_STRING.
        /// </summary>
        public string GetTenLoaiDichVu()
        {
            return LOAI_DICH_VU == TIEM_CHUNG_MO_RONG
                ? TIEM_CHUNG_MO_RONG_STRING
                : TIEM_CHUNG_DICH_VU_STRING;
        }
    }
}

/*
 * Holds one schedule row and converts its age value plus unit code into display text or a day
 * count. Both conversions switch on the same codes 1 to 4 and throw ArgumentException for any
 * other code.
 */
using System;

namespace Business.CommonBusiness.DanhMuc
{
    public class PhacDoTiemChungRutGonBO
    {
        public decimal PHAC_DO_ID { get; set; }
        public int KHANG_NGUYEN_ID { get; set; }
        public string TEN_KHANG_NGUYEN { get; set; }
        public short THU_TU { get; set; }
        public short? TONG_SO_MUI { get; set; }
        public string MO_TA { get; set; }
        public short TUOI_TIEM { get; set; }
        public short DON_VI_TUOI_TIEM { get; set; }
        /// <summary>
        /// Computed on every read, so reading it while DON_VI_TUOI_TIEM is still at its default 0
        /// throws.
        /// </summary>
        public string DON_VI_TUOI_TIEM_STRING
        {
            get
            {
                switch (DON_VI_TUOI_TIEM)
                {
                    case 1: return "Ngày";
                    case 2: return "Tuần";
                    case 3: return "Tháng";
                    case 4: return "Năm";
                    default:
                        throw new ArgumentException("Đơn vị tuổi tiêm không hợp lệ");

                }
            }
        }

        /// <summary>
        /// A stored value that TinhTuoiTiemQuyDoi does not write; callers must assign its result
        /// here themselves.
        /// </summary>
        public int TUOI_TIEM_QUY_DOI { get; set; }

        /// <summary>
        /// Uses fixed factors of 7, 30 and 365 days. For example, TUOI_TIEM 2 with unit 3 gives 2 *
        /// 30 = 60. A short times an int yields an int, and the largest short times 365 still fits.
        /// </summary>
        public int TinhTuoiTiemQuyDoi()
        {
            int temp = 0;
            switch (DON_VI_TUOI_TIEM)
            {
                case 1: temp = TUOI_TIEM; break;
                case 2: temp = TUOI_TIEM * 7; break;
                case 3: temp = TUOI_TIEM * 30; break;
                case 4: temp = TUOI_TIEM * 365; break;
                default:
                    throw new ArgumentException("Đơn vị tuổi tiêm không hợp lệ");
            }
            return temp;
        }

    }

    
}

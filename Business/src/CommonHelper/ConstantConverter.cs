/*
 * Turns small numeric codes into fixed Vietnamese display labels through three static switch
 * lookups, one for each code family. The methods share no state and can be called in any order.
 * Every code outside a method's listed cases falls back to the same catch-all label, and so does a
 * null code in the one method that accepts a nullable value.
 */
using System.Web;

namespace Business.CommonHelper
{
    public class ConstantConverter
    {
        /// <summary>
        /// Codes 1 to 4 get their own labels. A null code and any other value, such as 0 or 7, both
        /// return the catch-all label.
        /// </summary>
        public static string VI_TRI_TIEM_TEXT(short? vitritiem)
        {
            if (vitritiem != null)
            {
                switch (vitritiem)
                {
                    case 1:
                        return "Cánh tay";
                    case 2:
                        return "Bắp đùi";
                    case 3:
                        return "Mông";
                    case 4:
                        return "Uống";
                    default:
                        return "Không rõ";
                }
            }
            else
            {
                return "Không rõ";
            }
        }

        /// <summary>
        /// Codes 1 to 4 get their own labels, so 4 is distinct from the catch-all returned for 0, 5
        /// or negative values.
        /// </summary>
        public static string TINH_TRANG_TEXT(short tinhtrang)
        {
            switch (tinhtrang)
            {
                case 1:
                    return "Khỏi";
                case 2:
                    return "Di chứng";
                case 3:
                    return "Tử vong";
                case 4:
                    return "Khác";
                default:
                    return "Không rõ";
            }
        }

        /// <summary>
        /// Codes 1 to 6 get their own labels, so 6 has a label of its own that differs from the
        /// catch-all returned for 0, 7 or negative values.
        /// </summary>
        public static string NOI_XU_TRI_TEXT(short noixutri)
        {
            switch (noixutri)
            {
                case 1:
                    return "Tại nhà";
                case 2:
                    return "Trạm y tế";
                case 3:
                    return "Bệnh viện tuyến huyện";
                case 4:
                    return "Bệnh viện tuyến tỉnh, trung ương";
                case 5:
                    return "Y tế tư nhân";
                case 6:
                    return "Khác";
                default:
                    return "Không rõ";
            }
        }
    }
}

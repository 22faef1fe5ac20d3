using System.Linq;

namespace NiisCore.Validation
{
    public static class ValidationUtil
    {
        /// <summary>
        /// A strong password has 8 to 100 characters (the length DmNguoidungBusiness accepts) and
        /// holds a lower-case letter, an upper-case letter, a digit and a sign.
        /// </summary>
        public static bool KiemTraMatKhauManh(string matKhau)
        {
            return matKhau != null && matKhau.Length >= 8 && matKhau.Length <= 100
                && matKhau.Any(char.IsLower) && matKhau.Any(char.IsUpper)
                && matKhau.Any(char.IsDigit) && matKhau.Any(c => !char.IsLetterOrDigit(c));
        }
    }
}

/*
 * Three integer codes, 0 to 2, exposed as static fields for comparison.
 */
namespace Business.CommonHelper
{
    public class LoaiDVQLEnum
    {
        public static int Cuc = 0;
        public static int So = 1;
        public static int Truong = 2;
    }
}

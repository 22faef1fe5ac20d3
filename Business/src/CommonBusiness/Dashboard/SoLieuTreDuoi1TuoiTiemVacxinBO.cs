/*
 * Pairs a THANG_NAM string key with an int SO_LUONG count for one chart point.
 */
namespace Business.CommonBusiness.Dashboard
{
    public class SoLieuTreDuoi1TuoiTiemVacxinBO
    {
        public string THANG_NAM { get; set; }
        public int SO_LUONG { get; set; }

    }
}

/*
 * Pairs a list of per-area rows with one more row of the same type, which nothing here computes
 * from the list.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class ThongKeSoLieuTiemMoiView
    {
        public List<ThongKeSoLieuTiemMoiBO> DataDiaPhuong { get; set; }
        public ThongKeSoLieuTiemMoiBO DataCong { get; set; }
    }
}

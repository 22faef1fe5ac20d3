/*
 * Pairs a list of per-location report rows with one separate HinhThucNhacTiemBO.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class HinhThucNhacTiemView
    {
        public List<HinhThucNhacTiemBO> DataDiaPhuong { get; set; }
        public HinhThucNhacTiemBO DataCong { get; set; }
    }
}

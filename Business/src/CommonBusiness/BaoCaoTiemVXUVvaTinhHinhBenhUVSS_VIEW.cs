/*
 * Bundles rows of the older BaoCaoTiemVXUVvaTinhHinhBenhUVSS type, not the New variant, into three
 * lists and four single-row totals. None of these are initialized, so each is null until set.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class BaoCaoTiemVXUVvaTinhHinhBenhUVSS_VIEW
    {
        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> DataDiaPhuong { get; set; }

        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> DataDiaPhuongTiemTaiCoSo { get; set; }

        /// <summary>
        /// The totals form two pairs, DataCong and DataCongDon, and each has a TiemTaiCoSo
        /// counterpart that mirrors the two locality lists.
        /// </summary>
        public BaoCaoTiemVXUVvaTinhHinhBenhUVSS DataCong { get; set; }
        public BaoCaoTiemVXUVvaTinhHinhBenhUVSS DataCongTiemTaiCoSo { get; set; }
        public BaoCaoTiemVXUVvaTinhHinhBenhUVSS DataCongDon { get; set; }
        public BaoCaoTiemVXUVvaTinhHinhBenhUVSS DataCongDonTiemTaiCoSo { get; set; }
        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSS> DataMien { get; set; }
    }
}

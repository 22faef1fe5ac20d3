/*
 * Request and result models for the 0502 report. The search object carries level, area ids, date
 * ranges as strings, year and facility. Each result row holds counts for one locality, and the
 * view object packs the locality rows with two single summary rows.
 */
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class TCUVPNMau0502KetQuaBO
    {
        /// <summary>
        /// Nullable id and level, so a summary row can carry no locality.
        /// </summary>
        public decimal? DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
        public int? CAP { get; set; }
        /// <summary>
        /// Counts are decimal, unlike the int counts in the TCTE rows.
        /// </summary>
        public decimal SO_DOI_TUONG { get; set; }
        public decimal UV1 { get; set; }
        public decimal UV2 { get; set; }
        public decimal UV3 { get; set; }
        public decimal UV4 { get; set; }
        public decimal UV5 { get; set; }
        public decimal UV5_PLUS { get; set; }
        public decimal PU_NHE { get; set; }
        public decimal PU_NGHIEMTRONG { get; set; }
    }

    public class TCUVPN0502SearchBO
    {
        public int CAP_ID { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        /// <summary>
        /// Dates travel as strings; parsing and format checks happen wherever they are read.
        /// </summary>
        public string TU_NGAY { get; set; }
        public string TOI_NGAY { get; set; }
        public int LoaiNgaySinh { get; set; }
        /// <summary>
        /// Optional year; the area ids above are non-nullable and read 0 when unset.
        /// </summary>
        public int? NAM { get; set; }
        public string ThucHienTuNgay { get; set; }
        public string ThucHienToiNgay { get; set; }
        public int CO_SO_ID { get; set; }
    }

    public class TCUVPN0502SearchBOInputView
    {
        public List<TCUVPNMau0502KetQuaBO> DataDiaPhuong { get; set; }
        public TCUVPNMau0502KetQuaBO DataCongDon { get; set; }
        public TCUVPNMau0502KetQuaBO DataCong { get; set; }
    }
}

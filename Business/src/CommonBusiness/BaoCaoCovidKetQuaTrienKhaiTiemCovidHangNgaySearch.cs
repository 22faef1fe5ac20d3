/*
 * Carries the filters of one report request together with the rows to save. The search class adds
 * area, date, VACXIN_ID and grouping filters to the paging fields it inherits from
 * DataTableAjaxPostModels, and each KetQuaTrienKhaiTiemCovidHangNgaySaveBO is one row of
 * LIST_BAO_CAO_SAVE. Every id here is a plain int, so a filter left unset stays 0 rather than
 * null, unlike the int? filters of the other report search classes.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Du lieu bao cao
    /// </summary>
    public class BaoCaoCovidKetQuaTrienKhaiTiemCovidHangNgaySearch : DataTableAjaxPostModels
    {
        /// <summary>
        /// CAP_ID
        /// </summary>
        public int CAP_ID { get; set; }
        /// <summary>
        /// VUNG_MIEN_ID
        /// </summary>
        public int VUNG_MIEN_ID { get; set; }
        /// <summary>
        /// TINH_ID
        /// </summary>
        public int TINH_ID { get; set; }
        /// <summary>
        /// HUYEN_ID
        /// </summary>
        public int HUYEN_ID { get; set; }
        /// <summary>
        /// CO_SO_ID
        /// </summary>
        public int CO_SO_ID { get; set; }

        /// <summary>
        /// THOI_GIAN
        /// </summary>
        public string NGAY_BAO_CAO { get; set; }


        /// <summary>
        /// NGAY, THANG and NAM are separate ints beside the string NGAY_BAO_CAO; nothing here
        /// derives one from the other.
        /// </summary>
        public int NGAY { get; set; }

        public int THANG { get; set; }
        public int NAM { get; set; }
        /// <summary>
        /// VACXIN_ID through LOAI_DICH_VU are non-nullable, so each stays 0 when not set.
        /// </summary>
        public int VACXIN_ID { get; set; }
        public int DOT { get; set; }
        public int NHOM_CSTC { get; set; }
        public int LOAI_DICH_VU { get; set; }
        /// <summary>
        /// Danh sách báo cáo đã save
        /// </summary>
        public List<KetQuaTrienKhaiTiemCovidHangNgaySaveBO> LIST_BAO_CAO_SAVE { get; set; }
        /// <summary>
        /// BaoCaoSearchParamBO carries a list of this same type under the same name.
        /// </summary>
        public List<BC_TCMR04_TIEM_UV_BO> LIST_UVSS_SAVE { get; set; }
    }
    /// <summary>
    /// Holds the figures for one COSO_ID and VACXIN_ID, with TEN_CO_SO and TEN_VACXIN stored next
    /// to the ids.
    /// </summary>
    public class KetQuaTrienKhaiTiemCovidHangNgaySaveBO
    {
        /// <summary>
        /// Only the two ids are nullable; every decimal below is non-nullable, so an unset value
        /// reads as 0.
        /// </summary>
        public decimal? COSO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public decimal? VACXIN_ID { get; set; }
        public string TEN_VACXIN { get; set; }
        public decimal SDT_TN { get; set; }
        public decimal SDT_K_DYT { get; set; }
        public decimal SDT_HT { get; set; }
        public decimal SDT_CCD { get; set; }
        public decimal SDT_T_M1 { get; set; }
        public decimal SDT_T_M2 { get; set; }
        public decimal SO_VX_SUDUNG { get; set; }
        public decimal SO_VX_HUY { get; set; }
        public decimal SDT_PU_NHE { get; set; }
        public decimal SDT_PU_DAU_SUNG_TCT { get; set; }
        public decimal SDT_PU_NON { get; set; }
        public decimal SDT_PU_TC_DAUBUNG { get; set; }
        public decimal SDT_PU_SOT_DUOI_39 { get; set; }
        public decimal SDT_PU_SOT_TREN_39 { get; set; }
        public decimal SDT_PU_DAUHONG { get; set; }
        public decimal SDT_PU_ONLANH { get; set; }
        public decimal SDT_PU_DAUDAU { get; set; }
        public decimal SDT_PU_PHATBAN { get; set; }
        public decimal SDT_PU_TC_KHAC { get; set; }
        public decimal SDT_PU_TAI_BIEN_NANG { get; set; }
        /// <summary>
        /// GHI_CHU is the only free-form text besides the two TEN_ fields.
        /// </summary>
        public string GHI_CHU { get; set; }

    }

}

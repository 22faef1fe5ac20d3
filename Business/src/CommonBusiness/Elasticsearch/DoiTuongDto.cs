/*
 * Holds one DoiTuongDto row, with ids as long where DoiTuongCovidBO uses decimal. The seven
 * properties marked with Nest's [Ignore] are flat LichSuMangThaiDto columns and are left out of
 * the document NEST maps and serializes. LICH_SU_MANG_THAI is an IEnumerable of LichSuMangThaiDto
 * with the same value fields. So the flat columns of one row can fill one list item, and only the
 * list reaches the indexed document.
 */
using System;
using System.Collections.Generic;
using Nest;
using Newtonsoft.Json;

namespace Business.CommonBusiness.Elasticsearch
{
    /// <summary>
    /// There is no DOI_TUONG_ID here, only DOI_TUONG_2_ID, and it is a non-nullable long that
    /// defaults to 0.
    /// </summary>
    public class DoiTuongDto
    {
        public long DOI_TUONG_2_ID { get; set; }
        public Nullable<short> NGUOI_CHAM_SOC { get; set; }
        public Nullable<short> NGUNG_THEO_DOI { get; set; }
        public Nullable<long> TINH_DANG_KY_ID { get; set; }
        public Nullable<long> HUYEN_DANG_KY_ID { get; set; }
        public Nullable<long> XA_DANG_KY_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<short> TIEM_CHUNG_DAY_DU { get; set; }
        public Nullable<System.DateTime> NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public Nullable<short> SO_MUI_UVSS_ME_TIEM { get; set; }
        public Nullable<short> TRE_DUOC_BAO_VE_UVSS { get; set; }
        public string HO_TEN_EN { get; set; }
        public Nullable<long> NGUOI_SUA { get; set; }
        public Nullable<short> NAM_SINH_ME { get; set; }
        public Nullable<short> NAM_SINH_NGUOI_BAO_HO { get; set; }
        public string TEN_ME_EN { get; set; }
        public string TEN_BO_EN { get; set; }
        public string TEN_NGUOI_BAO_HO_EN { get; set; }
        public string DIA_CHI_DANG_KY { get; set; }
        public Nullable<int> THON_AP_DANG_KY_ID { get; set; }
        public string GHI_CHU { get; set; }
        public string PID { get; set; }
        public Nullable<short> SO_MUI_UV_DA_TIEM { get; set; }
        public string NGUON_TAO { get; set; }
        public string NGUON_SUA { get; set; }
        public Nullable<short> NAM_SINH_BO { get; set; }
        public Nullable<short> DU_MUI_BAI_LIET { get; set; }
        public Nullable<long> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public Nullable<System.DateTime> NGAY_SINH { get; set; }
        public Nullable<short> GIOI_TINH { get; set; }
        public string DIA_CHI { get; set; }
        public Nullable<int> THON_AP_ID { get; set; }
        public int XA_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public string TEN_BO { get; set; }
        public Nullable<System.DateTime> NGAY_SUA { get; set; }
        public string CMT_BO { get; set; }
        public string TEN_ME { get; set; }
        public string CMT_ME { get; set; }
        public string DIEN_THOAI_ME { get; set; }
        public string TEN_NGUOI_BAO_HO { get; set; }
        public string CMT_NGUOI_BAO_HO { get; set; }
        public string DIEN_THOAI_NGUOI_BAO_HO { get; set; }
        public Nullable<long> CO_SO_ID { get; set; }
        public Nullable<short> DAN_TOC_ID { get; set; }
        public string TEN_DAN_TOC { get; set; }
        public Nullable<short> TON_GIAO_ID { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string MA_DINH_DANH { get; set; }
        public string DIEN_THOAI_BO { get; set; }
        public Nullable<System.DateTime> NGAY_DU_MUI_BAI_LIET { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int VUNG_MIEN_DANG_KY_ID { get; set; }
        public string TEN_THON_AP { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_VUNG_MIEN { get; set; }
        public string TEN_THON_AP_DANG_KY { get; set; }
        public string TEN_XA_DANG_KY { get; set; }
        public string TEN_HUYEN_DANG_KY { get; set; }
        public string TEN_TINH_DANG_KY { get; set; }
        public string TEN_VUNG_MIEN_DANG_KY { get; set; }
        public Nullable<System.DateTime> NGAY_BVUVSS { get; set; }

        /// <summary>
        /// This and the six [Ignore] fields below map onto LichSuMangThaiDto: LICH_SU_MANG_THAI_ID
        /// to LICH_SU_MANG_THAI_ID, LICH_SU_MANG_THAI_DOI_TUONG_ID to DOI_TUONG_ID,
        /// LICH_SU_MANG_THAI_IS_ACTIVE to IS_ACTIVE, and the rest by equal name and type.
        /// </summary>
        [Ignore]
        public Nullable<long> LICH_SU_MANG_THAI_ID { get; set; }

        /// <summary>
        /// The prefix keeps this apart from the row's own DOI_TUONG_2_ID. A prefix-free name would
        /// read as the subject's id rather than the history row's.
        /// </summary>
        [Ignore]
        public Nullable<long> LICH_SU_MANG_THAI_DOI_TUONG_ID { get; set; }

        [Ignore]
        public Nullable<int> LAN_MANG_THAI { get; set; }

        [Ignore]
        public Nullable<DateTime> NGAY_MANG_THAI { get; set; }

        /// <summary>
        /// The prefix separates this from the subject's own IS_ACTIVE, which is a short? while this
        /// one is an int?.
        /// </summary>
        [Ignore]
        public Nullable<int> LICH_SU_MANG_THAI_IS_ACTIVE { get; set; }

        [Ignore]
        public Nullable<short> TRANG_THAI { get; set; }

        [Ignore]
        public Nullable<DateTime> NGAY_SINH_EM_BE { get; set; }

        /// <summary>
        /// Null until assigned. Being an IEnumerable, it may be a lazy sequence, so materialise it
        /// before enumerating it more than once.
        /// </summary>
        public IEnumerable<LichSuMangThaiDto> LICH_SU_MANG_THAI { get; set; }
    }

    /// <summary>
    /// Every field is nullable, unlike LichSuMangThaiBO whose LAN_MANG_THAI, NGAY_MANG_THAI and
    /// IS_ACTIVE are not. Copying a null from here into that class needs a default, for example 0
    /// or DateTime.MinValue.
    /// </summary>
    public class LichSuMangThaiDto
    {
        public Nullable<long> LICH_SU_MANG_THAI_ID { get; set; }
        public Nullable<long> DOI_TUONG_ID { get; set; }
        public Nullable<int> LAN_MANG_THAI { get; set; }
        public Nullable<DateTime> NGAY_MANG_THAI { get; set; }
        public Nullable<int> IS_ACTIVE { get; set; }
        public Nullable<short> TRANG_THAI { get; set; }
        public Nullable<DateTime> NGAY_SINH_EM_BE { get; set; }
    }
}

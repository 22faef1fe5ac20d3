/*
 * A flat vaccination-history document for Elasticsearch. Each document holds the subject's fields,
 * a registration set of region ids, the injection site and its region ids, and per-dose details.
 * It also nests a collection of per-antigen dose orders. Properties marked with Nest's Ignore
 * attribute are left out when Nest maps or serializes the document. Those ignored properties
 * mirror fields that LichSuTiemKhangNguyenDto carries inside the nested collection.
 */
using System;
using System.Collections.Generic;
using Nest;
namespace Business.CommonBusiness.Elasticsearch
{
    public class LichSuTiemDto
    {
        /// <summary>
        /// This is long, while LichSuIpvBO and LichSuTiemKhangNguyenBO hold the same id as decimal,
        /// so copying between them needs a conversion.
        /// </summary>
        public long DOI_TUONG_ID { get; set; }

        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public DateTime NGAY_SINH { get; set; }
        public short? GIOI_TINH { get; set; }
        public long CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        /// <summary>
        /// DT_IS_ACTIVE and LST_IS_ACTIVE further down are two separate active flags, kept side by
        /// side in one document.
        /// </summary>
        public int DT_IS_ACTIVE { get; set; }
        public DateTime? NGAY_DU_MUI_BAI_LIET { get; set; }
        public int DU_MUI_BAI_LIET { get; set; }
        public int TRE_DUOC_BAO_VE_UVSS { get; set; }
        public DateTime? NGAY_BVUVSS { get; set; }
        public int TIEM_CHUNG_DAY_DU { get; set; }
        public DateTime? NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public int NGUNG_THEO_DOI { get; set; }
        /// <summary>
        /// The DANG_KY group of region ids is distinct from the injection-site region ids further
        /// down, so the two location sets can differ within one document.
        /// </summary>
        public int VUNG_MIEN_DANG_KY_ID { get; set; }
        public int TINH_DANG_KY_ID { get; set; }
        public int HUYEN_DANG_KY_ID { get; set; }
        public int XA_DANG_KY_ID { get; set; }
        public int THON_AP_DANG_KY_ID { get; set; }
        public int HINH_THUC_TIEM_CHUNG { get; set; }
        public long LICH_SU_TIEM_ID { get; set; }
        public long? LICH_SU_MANG_THAI_ID { get; set; }
        public DateTime? NGAY_PHAN_UNG { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public long? THEO_DOI_SAU_TIEM_ID { get; set; }
        public int? PHAN_UNG_CHA_ID { get; set; }
        public int SEO { get; set; }


        /// <summary>
        /// CO_SO_TIEM_ID is nullable, unlike CO_SO_ID above, and its name and region ids form a
        /// second location set.
        /// </summary>
        public long? CO_SO_TIEM_ID { get; set; }
        public string TEN_CO_SO_TIEM { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
        public int THON_AP_ID { get; set; }

        /// <summary>
        /// A third set of region ids with the CO_SO_ prefix, separate from both the registration
        /// set and the injection-site set.
        /// </summary>
        public int CO_SO_VUNG_MIEN_ID { get; set; }
        public int CO_SO_TINH_ID { get; set; }
        public int CO_SO_HUYEN_ID { get; set; }
        public int CO_SO_XA_ID { get; set; }

        public string DIA_CHI { get; set; }
        public int? DPT_VGB_HIB { get; set; }
        public int? THU_TU_DPT_VGB_HIB { get; set; }
        public int? IPV { get; set; }
        public int? THU_TU_IPV { get; set; }
        public int VACXIN_ID { get; set; }
        public string LO_VACXIN { get; set; }
        public string LO_DUNG_MOI { get; set; }
        public int? TCMR { get; set; }
        public int? THU_TU_MUI_TIEM { get; set; }
        public int? SO_MUI_UV { get; set; }
        public int? VGBSS_24H { get; set; }
        public int LST_IS_ACTIVE { get; set; }
        /// <summary>
        /// Loại cơ sở tiêm
        /// 1 - Tiêm chủng
        /// 2 - Tiêm vaccine dịch vụ
        /// 3- Phòng khám
        /// 4 - Bệnh viện
        /// 5 - Khác
        /// </summary>
        public short? LOAI_CO_SO_TIEM { get; set; }
        /// <summary>
        /// This nested collection is mapped normally, while the flat antigen fields below are
        /// ignored by Nest.
        /// </summary>
        public IEnumerable<LichSuTiemKhangNguyenDto> LICH_SU_TIEM_KHANG_NGUYEN { get; set; }
        /// <summary>
        /// Ignored by Nest, so it never reaches the index. The same-named field in
        /// LichSuTiemKhangNguyenDto is the indexed copy.
        /// </summary>
        [IgnoreAttribute]
        public int KHANG_NGUYEN_ID { get; set; }
        /// <summary>
        /// Ignored like KHANG_NGUYEN_ID; the indexed value lives in the nested collection entries.
        /// </summary>
        [IgnoreAttribute]
        /// <summary>
        /// số mũi tiêm theo nhóm ek
        /// </summary>
        public int THU_TU_MUI_TIEM_KHANG_NGUYEN { get; set; }
        [IgnoreAttribute]
        public int? THU_TU_MUI_VGB { get; set; }
        [IgnoreAttribute]
        public int? THU_TU_MUI_VNNB { get; set; }
    }
}

/*
 * A plain property class with no behaviour that carries one DoiTuongCovidBO record: flat identity,
 * family, address and vaccination-status fields, plus four nested history lists of LichSuTiemBO,
 * LichSuTiemKhangNguyenBO, LichSuIpvBO and LichSuMangThaiBO items. Each address appears twice,
 * once as ids with names and once with the _DANG_KY suffix. The suffixed ids are nullable
 * decimals. The unsuffixed XA_ID, HUYEN_ID and TINH_ID are plain ints. Newtonsoft.Json serializes
 * every property except ACTION_TYPE.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.Elasticsearch
{
    public class DoiTuongCovidBO
    {
        /// <summary>
        /// With default Newtonsoft naming this is written as the lowercase key "type", unlike the
        /// upper-case keys around it.
        /// </summary>
        public string type { get; set; }
        public decimal DOI_TUONG_2_ID { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public Nullable<short> NGUOI_CHAM_SOC { get; set; }
        public Nullable<short> NGUNG_THEO_DOI { get; set; }
        public Nullable<decimal> TINH_DANG_KY_ID { get; set; }
        public Nullable<decimal> HUYEN_DANG_KY_ID { get; set; }
        public Nullable<decimal> XA_DANG_KY_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<short> TIEM_CHUNG_DAY_DU { get; set; }
        public Nullable<System.DateTime> NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public Nullable<short> SO_MUI_UVSS_ME_TIEM { get; set; }
        public Nullable<short> TRE_DUOC_BAO_VE_UVSS { get; set; }
        public string HO_TEN_EN { get; set; }
        public Nullable<decimal> NGUOI_SUA { get; set; }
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
        public Nullable<decimal> NGUOI_TAO { get; set; }
        public Nullable<System.DateTime> NGAY_TAO { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public Nullable<System.DateTime> NGAY_SINH { get; set; }
        public Nullable<short> GIOI_TINH { get; set; }
        public string DIA_CHI { get; set; }
        public Nullable<int> THON_AP_ID { get; set; }
        /// <summary>
        /// XA_ID, HUYEN_ID and TINH_ID are non-nullable, so a record without them holds 0. Test for
        /// 0, not null, unlike the Nullable&lt;decimal&gt; registered ids above.
        /// </summary>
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
        public Nullable<decimal> CO_SO_ID { get; set; }
        public Nullable<short> DAN_TOC_ID { get; set; }
        public string TEN_DAN_TOC { get; set; }
        public Nullable<short> TON_GIAO_ID { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string MA_DINH_DANH { get; set; }
        public string DIEN_THOAI_BO { get; set; }
        public Nullable<System.DateTime> NGAY_DU_MUI_BAI_LIET { get; set; }
        /// <summary>
        /// Both region ids are plain ints, so a missing value reads as 0, while THON_AP_ID and
        /// THON_AP_DANG_KY_ID can be null.
        /// </summary>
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
        /// JsonIgnore keeps ACTION_TYPE out of the JSON that Newtonsoft.Json writes, and it is
        /// skipped on reading too, so a deserialized object always holds 0 here.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int ACTION_TYPE { get; set; }
        /// <summary>
        /// None of the four lists is initialised, so each is null until assigned; enumerate only
        /// after a null check.
        /// </summary>
        public List<LichSuTiemBO> LICH_SU_TIEM { get; set; }
        public List<LichSuTiemKhangNguyenBO> LICH_SU_TIEM_KHANG_NGUYEN { get; set; }
        public List<LichSuIpvBO> LICH_SU_IPV { get; set; }
        public List<LichSuMangThaiBO> LICH_SU_MANG_THAI { get; set; }

        /// <summary>
        /// These are decimal? while the other status fields such as DU_MUI_BAI_LIET are short?, so
        /// a value moved between them needs a conversion.
        /// </summary>
        public decimal? DT_T_COVID { get; set; }
        public decimal? DU_MUI_COVID { get; set; }
        public Nullable<System.DateTime> NGAY_DU_MUI_COVID { get; set; }
        public string THE_BHYT { get; set; }
        public decimal? HSSK_ID { get; set; }

        public string MA_DD_YTE { get; set; }

        public string MA_COSO_DUYET { get; set; }

        public Nullable<System.DateTime> NGAY_CAP_NHAT_SDT { get; set; }

        // The fields the quick COVID subject search (DoiTuong2CovidBusiness.BuildQueryContainerCovid)
        // filters on.
        public string MA_SO_THUE { get; set; }
        public string HO_TEN_UNSIGNED { get; set; }
        public string FIRST_NAME { get; set; }
        public string LAST_NAME { get; set; }
        /// <summary>
        /// Unlike its neighbours this name is in Pascal case, so it is written as
        /// "RemovePhoneNumber" with default serializer naming.
        /// </summary>
        public short? RemovePhoneNumber { get; set; }
    }
}

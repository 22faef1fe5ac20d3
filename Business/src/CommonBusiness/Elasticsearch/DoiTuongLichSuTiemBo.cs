/*
 * Joins one vaccination-history row (LICH_SU_TIEM_ID, vaccine, dose order, date, facility) to a
 * copy of its subject's identity, address and completion fields. Each row carries the facility's
 * location (CO_SO_*) next to the subject's current and registered location. Active state is held
 * three times: DT_IS_ACTIVE, LST_IS_ACTIVE and IS_ACTIVE. Per-antigen dose numbers sit in nested
 * LichSuTiemKhangNguyenDongBo lists.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.Elasticsearch
{
    public class DoiTuongLichSuTiemBo
    {
        /// <summary>
        /// A string key separate from LICH_SU_TIEM_ID, which is the non-nullable decimal below and
        /// defaults to 0 when unset.
        /// </summary>
        public string Key { get; set; }
        public decimal LICH_SU_TIEM_ID { get; set; }
        public Nullable<decimal> DOI_TUONG_ID { get; set; }

        public Nullable<int> VACXIN_ID { get; set; }
        public Nullable<short> TCMR { get; set; }
        public Nullable<int> KHANG_NGUYEN_ID { get; set; }

        public Nullable<short> THU_TU_MUI_TIEM { get; set; }
        public Nullable<short> SO_MUI_UV { get; set; }
        public Nullable<short> THU_TU_MUI_TIEM_KHANG_NGUYEN { get; set; }

        public Nullable<System.DateTime> NGAY_TIEM { get; set; }
        public Nullable<short> SEO { get; set; }
        public Nullable<short> VGBSS_24H { get; set; }

        /// <summary>
        /// Non-nullable here, so an unset value is 0, while LichSuTiemBO declares the same field as
        /// short?.
        /// </summary>
        public short HINH_THUC_TIEM_CHUNG { get; set; }
        public Nullable<decimal> CO_SO_ID { get; set; }
        public string TEN_CO_SO { get; set; }
        public Nullable<decimal> CO_SO_TIEM_ID { get; set; }
        public Nullable<decimal> LICH_SU_MANG_THAI_ID { get; set; }
        public string TEN_CO_SO_TIEM { get; set; }



        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public Nullable<System.DateTime> NGAY_SINH { get; set; }
        public Nullable<short> GIOI_TINH { get; set; }
        public string DIA_CHI { get; set; }
        public Nullable<int> THON_AP_ID { get; set; }
        /// <summary>
        /// All location ids from here to VUNG_MIEN_DANG_KY_ID are non-nullable ints, so a missing
        /// level reads as 0, except THON_AP_ID and THON_AP_DANG_KY_ID. DoiTuongCovidBO keeps its
        /// registered ids as decimal?, so copying them in needs both a cast and a null default.
        /// </summary>
        public int XA_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int TINH_ID { get; set; }

        public int VUNG_MIEN_ID { get; set; }
        public int CO_SO_VUNG_MIEN_ID { get; set; }
        public int CO_SO_XA_ID { get; set; }
        public int CO_SO_HUYEN_ID { get; set; }
        public int CO_SO_TINH_ID { get; set; }

        public Nullable<int> THON_AP_DANG_KY_ID { get; set; }
        public int XA_DANG_KY_ID { get; set; }
        public int HUYEN_DANG_KY_ID { get; set; }
        public int TINH_DANG_KY_ID { get; set; }
        public int VUNG_MIEN_DANG_KY_ID { get; set; }



        public Nullable<short> TIEM_CHUNG_DAY_DU { get; set; }
        public Nullable<System.DateTime> NGAY_TIEM_CHUNG_DAY_DU { get; set; }
        public Nullable<short> DU_MUI_BAI_LIET { get; set; }
        public Nullable<System.DateTime> NGAY_DU_MUI_BAI_LIET { get; set; }
        public Nullable<short> TRE_DUOC_BAO_VE_UVSS { get; set; }
        public Nullable<System.DateTime> NGAY_BVUVSS { get; set; }
        public Nullable<short> NGUNG_THEO_DOI { get; set; }
        /// <summary>
        /// DT_IS_ACTIVE and LST_IS_ACTIVE are separate fields, so a row can show an active
        /// vaccination of an inactive subject or the reverse; filters that need both must test
        /// each.
        /// </summary>
        public Nullable<short> DT_IS_ACTIVE { get; set; }
        public Nullable<short> LST_IS_ACTIVE { get; set; }


        /// <summary>
        /// These four pairs are independent short? values; nothing in this class sets THU_TU_IPV
        /// when IPV is set.
        /// </summary>
        public Nullable<short> IPV { get; set; }
        public Nullable<short> THU_TU_IPV { get; set; }
        public Nullable<short> DPT_VGB_HIB { get; set; }
        public Nullable<short> THU_TU_DPT_VGB_HIB { get; set; }


        public Nullable<short> PHAN_UNG_CHA_ID { get; set; }
        public Nullable<System.DateTime> NGAY_PHAN_UNG { get; set; }
        public Nullable<long> THEO_DOI_SAU_TIEM_ID { get; set; }


        public Nullable<short> LOAI_CO_SO_TIEM { get; set; }

        /// <summary>
        /// Null until assigned, like KHANG_NGUYENs below.
        /// </summary>
        public List<LichSuTiemKhangNguyenDongBo> LICH_SU_TIEM_KHANG_NGUYEN { get; set; }

        /// <summary>
        /// Read by the report filters; the synchronisation above does not fill them.
        /// </summary>
        public List<LichSuTiemKhangNguyenDongBo> KHANG_NGUYENs { get; set; }
        public Nullable<System.DateTime> NGAY_CAP_NHAT { get; set; }
        public Nullable<int> CAP_NGUOI_TIEM_ID { get; set; }
        public Nullable<int> CAP_GHI_NHAN_ID { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
        public Nullable<short> LOAI_BAO_CAO { get; set; }
        public Nullable<short> REFUSE_SESSION { get; set; }
        public Nullable<short> INJECTED_SESSION { get; set; }
        /// <summary>
        /// These short? flags keep null distinct from 0, so a filter on == 0 skips rows where the
        /// flag was never set.
        /// </summary>
        public Nullable<short> MOI_TIEM_DU_2_THANG_NAM_CDC { get; set; }
        public Nullable<short> DA_LAY_HET_PHIEU_CUA_XA { get; set; }
        public Nullable<short> EXPORT_MAU_02_01_TONG_HUYEN { get; set; }
        public Nullable<short> EXPORT_MAU_02_01_TONG_XA { get; set; }
        public Nullable<short> EXPORT_MAU_02_01_TONG_KP { get; set; }
        public Nullable<short> EXPORT_MAU_02_01_TONG_TODAN { get; set; }
        public Nullable<decimal> WARD_ID { get; set; }
        public Nullable<decimal> DISTRICT_ID { get; set; }
        public Nullable<decimal> KHOMPHO_ID { get; set; }
        public Nullable<decimal> TODAN_ID { get; set; }
    }

    /// <summary>
    /// One per-antigen entry: the antigen id with its own dose order, plus separate THU_TU_MUI_VGB
    /// and THU_TU_MUI_VNNB counters and an active flag, all nullable.
    /// </summary>
    public class LichSuTiemKhangNguyenDongBo
    {
        public Nullable<int> KHANG_NGUYEN_ID { get; set; }
        public Nullable<short> THU_TU_MUI_TIEM_KHANG_NGUYEN { get; set; }
        public Nullable<short> THU_TU_MUI_VGB { get; set; }
        public Nullable<short> THU_TU_MUI_VNNB { get; set; }
        public Nullable<short> IS_ACTIVE { get; set; }
    }
}

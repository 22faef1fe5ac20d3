/*
 * Plain data shapes with no behaviour: two view containers that group report rows, flat row types
 * for two report forms, and small lookup rows. Each view class uses the same pattern for one row
 * type: a DataDiaPhuong list, a matching list with a TiemTaiTYT or TiemTaiCoSo suffix, three
 * single total rows, and a DataMien list. Nothing here fills or checks these members. Whoever
 * builds a view must set each one, because lists and rows left unset stay null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class TCTEDuoi1Tuoi_VIEW
    {
        public List<TCTEDuoi1Tuoi> DataDiaPhuong { set; get; }
        public List<TCTEDuoi1Tuoi> DataDiaPhuongTiemTaiTYT { set; get; }
        /// <summary>
        /// DataCong and the other single members use the same type as the list entries, so a total
        /// row has the same column layout as each row in the lists.
        /// </summary>
        public TCTEDuoi1Tuoi DataCong { get; set; }
        public TCTEDuoi1Tuoi DataCongTiemTaiTYT { get; set; }
        public TCTEDuoi1Tuoi DataCongDon { get; set; }
        public TCTEDuoi1Tuoi DataCongDonTiemTaiTYT { get; set; }
        public List<TCTEDuoi1Tuoi> DataMien { get; set; }
    }

    public class TCTEMau02TCMR_VIEW
    {
        public List<TCTEMau02TCMR> DataDiaPhuong { set; get; }
        public List<TCTEMau02TCMR> DataDiaPhuongTiemTaiCoSo { set; get; }
        public TCTEMau02TCMR DataCong { get; set; }
        public TCTEMau02TCMR DataCongTiemTaiCoSo { get; set; }
        public TCTEMau02TCMR DataCongDon { get; set; }
        public TCTEMau02TCMR DataCongDonTiemTaiCoSo { get; set; }
        public List<TCTEMau02TCMR> DataMien { get; set; }
    }

    /// <summary>
    /// Each unsuffixed counter has a _CS counterpart, except SO_TRE_18_THANG and the
    /// SO_DOI_TUONG_TIEM_* counts. Those counts are stored beside VNNB1/VNNB2, VNNB3 and THUONGHAN
    /// and are not computed from them here.
    /// </summary>
    public class TCTEMau03TCMR
    {
        public string TEN_DIA_PHUONG { set; get; }
        public int SO_TRE_18_THANG { set; get; }
        public int MR { set; get; }
        public int DPT4 { set; get; }
        public int VNNB1 { set; get; }
        public int VNNB2 { set; get; }
        public int SO_DOI_TUONG_TIEM_VNNB_1_2 { set; get; }
        public int VNNB3 { set; get; }
        public int SO_DOI_TUONG_TIEM_VNNB_3 { set; get; }
        public int THUONGHAN { set; get; }
        public int SO_DOI_TUONG_TIEM_THUONG_HAN { set; get; }
        public int MR_CS { set; get; }
        public int DPT4_CS { set; get; }
        public int VNNB1_CS { set; get; }
        public int VNNB2_CS { set; get; }
        public int VNNB3_CS { set; get; }
        public int THUONGHAN_CS { set; get; }
    }

    /// <summary>
    /// All counters are non-nullable int, so a row built without values reports 0 rather than null.
    /// The _CS block mirrors only some unsuffixed counters: SO_*, IPV2 and PU_* have no _CS
    /// counterpart.
    /// </summary>
    public class TCTEMau02TCMR
    {
        public string TEN_DIA_PHUONG { set; get; }
        public int SO_TRE_DUOI_1_TUOI { set; get; }
        public int SO_TCDD { set; get; }
        public int SO_TIEM_DU_8MUI { set; get; }
        public int SO_DU_BL { set; get; }
        public int SO_DU_BL_NG { set; get; }
        public int SO_TRE_DUOC_BAO_VE_UVSS { set; get; }
        public int VGBSS_TRUOC_24 { set; get; }
        public int VGBSS_SAU_24 { set; get; }
        public int BCG { set; get; }
        public int DPT1 { set; get; }
        public int DPT2 { set; get; }
        public int DPT3 { set; get; }
        public int OPV1 { set; get; }
        public int OPV2 { set; get; }
        public int OPV3 { set; get; }
        public int IPV { set; get; }
        public int IPV2 { set; get; }
        public int SOI1 { set; get; }
        public int PU_NHE { set; get; }
        public int PU_NANG { set; get; }
        public int VGBSS_TRUOC_24_CS { set; get; }
        public int VGBSS_SAU_24_CS { set; get; }
        public int BCG_CS { set; get; }
        public int DPT1_CS { set; get; }
        public int DPT2_CS { set; get; }
        public int DPT3_CS { set; get; }
        public int OPV1_CS { set; get; }
        public int OPV2_CS { set; get; }
        public int OPV3_CS { set; get; }
        public int IPV_CS { set; get; }
        public int SOI1_CS { set; get; }
    }

    public class DSTinh
    {
        public string TENTINH { get; set; }

        public int TINH_ID { get; set; }
    }

    /// <summary>
    /// NGAY_TIEM and VGBSS_24H are nullable, so a row can exist without a date or that flag, while
    /// the int ids read 0 when unset.
    /// </summary>
    public class DSMuiTiem
    {
        public int VACXIN_ID { get; set; }

        public DateTime? NGAY_TIEM { get; set; }

        public int MUI_TIEM_ID { get; set; }

        public int THU_TU_MUI_TIEM { get; set; }

        public short? VGBSS_24H { get; set; }
    }
}

/*
 * Shapes a daily report. BC_02_01BO is one row of int counts with double TY_LE_ fields beside
 * them, plus area ids, names and date strings. GetBC_02_01BOInputView carries a list of such rows
 * along with two more rows of the same type. BC_TINH_HINH_SU_DUNG_TAI_KHOAN is a separate per-area
 * row of account counts. None of these classes computes anything; every value is stored exactly as
 * it is set.
 */
namespace Business.CommonBusiness.TaoBaoCaoTheoNgay
{
    using System.Collections.Generic;

    public class BC_02_01BO
    {
        public string TEN_DIA_PHUONG { get; set; }
        public int SO_TRE_DUOI_1_TUOI { get; set; }
        public int BCG { get; set; }
        public double TY_LE_BCG { get; set; }
        public int VGBSS_TRUOC_24 { get; set; }
        public double TY_LE_TRUOC_24 { get; set; }
        public int VGBSS_SAU_24 { get; set; }
        public int VGB1 { get; set; }
        public int VGB2 { get; set; }
        public int VGB3 { get; set; }
        /// <summary>
        /// This line declares two properties, the double TY_LE_VGB3 and the int VGB4, so any edit
        /// here must keep both.
        /// </summary>
        public double TY_LE_VGB3 { get; set; } public int VGB4 { get; set; }
        public int BACHHAU1 { get; set; }
        public int BACHHAU2 { get; set; }
        public int BACHHAU3 { get; set; }
        public double TY_LE_BH3 { get; set; }
        public int HIB1 { get; set; }
        public int HIB2 { get; set; }
        public int HIB3 { get; set; }
        public double TY_LE_HIB3 { get; set; }
        public int OPV1 { get; set; }
        public int OPV2 { get; set; }
        public int OPV3_PLUS { get; set; }
        public int IPV1 { get; set; }
        public int IPV2 { get; set; }
        public int IPV3_PLUS { get; set; }
        public int DU_BL { get; set; }
        public double TY_LE_DU_BL { get; set; }
        public int SOI { get; set; }
        public double TY_LE_SOI { get; set; }
        public int TCDD { get; set; }
        public double TY_LE_TCDD { get; set; }
        public int PHONG_UVSS { get; set; }
        public double TY_LE_PHONG_UVSS { get; set; }

        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
        public string TEN_VUNG_MIEN { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        /// <summary>
        /// These dates are strings, so their format is whatever the filler writes; nothing here
        /// parses them.
        /// </summary>
        public string NGAY_TIEM { get; set; }
        public string NGAY_TAO { get; set; }
        public string NGAY_SUA { get; set; }
        public int LOCATIONID { get; set; }
    }

    public class GetBC_02_01BOInputView
    {
        /// <summary>
        /// Starts null, so a caller must assign a list before adding any rows.
        /// </summary>
        public List<BC_02_01BO> DataDiaPhuong { get; set; }
        /// <summary>
        /// DataCong and DataCongDon are separate objects of the row type, not entries of
        /// DataDiaPhuong.
        /// </summary>
        public BC_02_01BO DataCong { get; set; }
        public BC_02_01BO DataCongDon { get; set; }
    }
    public class BC_TINH_HINH_SU_DUNG_TAI_KHOAN
    {
        public int VUNG_MIEN_ID { get; set; }
        public string TEN_VUNG_MIEN { get; set; }
        public int TINH_ID { get; set; }
        public string TENTINH { get; set; }
        public int HUYEN_ID { get; set; }
        public string TENHUYEN { get; set; }
        public int XA_ID { get; set; }
        public string TENXA { get; set; }
        public int TONGSO_TAIKHOAN { get; set; }
        public int TONGSO_TAIKHOAN_ACTIVE { get; set; }
        public int COSO_ID { get; set; }
        public int LOAI_CO_SO { get; set; }
        public int TONGSO_DN { get; set; }
        /// <summary>
        /// Held as an int rather than a date, unlike NGAY_DANG_NHAP below.
        /// </summary>
        public int NGAY_TONG_HOP { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public System.DateTime NGAY_DANG_NHAP { get; set; }

    }
}

/*
 * Holds one row of fields with no behavior. DOI_TUONG_2_ID, KE_HOACH_TIEM_ID,
 * DANH_SACH_TRE_DINH_DUONG_ID and SO_DO_CO_THE_ID are non-nullable decimals that read 0 when
 * unset. GIOI_TINH and GIOI_TINH_STR, and likewise NGAY_SINH and NGAY_SINH_STR, are stored side by
 * side and not derived from each other.
 */
using System;

namespace Business.CommonBusiness
{
    public class DanhSachThongTinTreDinhDuongBO
    {
        public decimal DOI_TUONG_2_ID { get; set; }

        public string MA_DOI_TUONG { get; set; }

        public string HO_TEN { get; set; }

        public string HO_TEN_EN { get; set; }

        public DateTime? NGAY_SINH { get; set; }

        public short? GIOI_TINH { get; set; }

        public string DIA_CHI { get; set; }

        public string TEN_NGUOI_CHAM_SOC { get; set; }

        public string TEN_NGUOI_CHAM_SOC_EN { get; set; }

        public string SO_DIEN_THOAI { get; set; }

        public short THOI_GIAN_TIEM { get; set; }

        public decimal KE_HOACH_TIEM_ID { get; set; }
        public int VACXIN_ID { get; set; }
        public short THU_TU_MUI_TIEM { get; set; }
        public int TRANG_THAI { get; set; }

        public string NGAY_SINH_STR { get; set; }
        public decimal? XA_DANG_KY_ID { get; set; }
        public int VANG_LAI { get; set; }
        public string TEN_BO { get; set; }
        public string TEN_ME { get; set; }
        public short? NGUOI_CHAM_SOC { get; set; }
        public short? LOAI_DOI_TUONG { get; set; }
        public string GIOI_TINH_STR { get; set; }
        /// <summary>
        /// CAN_NANG and CHIEU_CAO are strings, so this class does no numeric parsing, unit handling
        /// or range check on them.
        /// </summary>
        public string CAN_NANG { get; set; }
        public string CHIEU_CAO { get; set; }
        public short? UONG_VITAMIN_A { get; set; }
        public short? DA_MOI_TIEM { get; set; }
        public decimal DANH_SACH_TRE_DINH_DUONG_ID { get; set; }
        public decimal SO_DO_CO_THE_ID { get; set; }        
    }
}

/*
 * Behavior-free row object with public auto-properties. The three List properties have no
 * initializer, so they are null until a caller assigns them and must be created before anything is
 * added. Non-nullable numeric fields such as DOI_TUONG_ID, VAC_XIN_ID and TRANG_THAI_ID read zero
 * when unset, while the DateTime? and short? fields read null.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class DanhSachHenTiemDichVuBO
    {
      
        public decimal DOI_TUONG_ID { get; set; }

        public string MA_DOI_TUONG { get; set; }

        public string HO_TEN { get; set; }

        public string HO_TEN_EN { get; set; }

        public DateTime? NGAY_SINH { get; set; }

        public short? LOAI_KE_HOACH_TIEM { get; set; }

        public DateTime? NGAY_DU_DINH_TIEM { get; set; }

        public string DIA_CHI { get; set; }

        public string TEN_ME { get; set; }

        public string TEN_ME_EN { get; set; }

        public string DIEN_THOAI { get; set; }

        public decimal KE_HOACH_TIEM_CHI_TIET_ID { get; set; }

        public short THOI_GIAN_TIEM { get; set; }

        public short? DONE { get; set; }

        public decimal KE_HOACH_TIEM_ID { get; set; }

        public int VAC_XIN_ID { get; set; }

        public short THU_TU_MUI_TIEM { get; set; }

        public string TRANG_THAI { get; set; }

        public int TRANG_THAI_ID { get; set; }

        public string MUI_TIEM { get; set; }

        public short BUOI_TIEM { get; set; }
        
        public List<string> ListMuiTiemExport { get; set; }

        public List<int?> ListVacXinExport { get; set; }

        /// <summary>
        /// MUI_TIEM_ID is a string, MUI_TIEM_ID_NEW an int and LIST_MUI_TIEM_ID a List&lt;int&gt;;
        /// the class neither converts between them nor keeps them in step.
        /// </summary>
        public string MUI_TIEM_ID { get; set; }
        public int MUI_TIEM_ID_NEW { get; set; }
        public string TEN_MUI_TIEM { get; set; }
        
        public List<int> LIST_MUI_TIEM_ID { get; set; }
        public string MUI_DA_TIEM_THAY_THE { get; set; }
        public string VAC_XIN_THAY_THE { get; set; }
        /// <summary>
        /// NGAY_SINH_STR is stored separately and is not computed from NGAY_SINH here.
        /// </summary>
        public string NGAY_SINH_STR { get; set; }
        public decimal? XA_DANG_KY_ID { get; set; }
        public int VANG_LAI { get; set; }
        public string DS_VACXIN_FILTER { get; set; }
        public short? LOAI_DOI_TUONG { get; set; }
    }
}

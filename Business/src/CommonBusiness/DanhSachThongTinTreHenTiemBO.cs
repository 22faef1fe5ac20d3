/*
 * Flat carrier for one row with no behavior. The two List<string> properties lack initializers and
 * stay null until assigned, so code that adds to them must create them first. NGAY_DU_DINH_TIEM
 * and NGAY_HET_HAN are non-nullable DateTime, unlike NGAY_SINH, so an unset value is
 * DateTime.MinValue rather than null.
 */
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness
{
    public class DanhSachThongTinTreHenTiemBO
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

        public decimal KE_HOACH_TIEM_CHI_TIET_ID { get; set; }

        public short THOI_GIAN_TIEM { get; set; }

        public short? DONE { get; set; }

        public decimal KE_HOACH_TIEM_ID { get; set; }

        public int VACXIN_ID { get; set; }

        public short THU_TU_MUI_TIEM { get; set; }
        public int TRANG_THAI_TIEM_ID { get; set; }
        public string MUI_TIEM { get; set; }

        public short BUOI_TIEM { get; set; }
        
        public List<string> ListMuiTiemExport { get; set; }

        /// <summary>
        /// ListVacXinExport is a List&lt;string&gt; here, whereas DanhSachHenTiemDichVuBO uses
        /// List&lt;int?&gt; under the same name, so values cannot be copied between the two without
        /// conversion.
        /// </summary>
        public List<string> ListVacXinExport { get; set; }
      
        public string MUI_DA_TIEM_THAY_THE { get; set; }
        
        public string VAC_XIN_THAY_THE { get; set; }
        
        public DateTime NGAY_DU_DINH_TIEM { get; set; }
        /// <summary>
        /// DS_VACXIN, DS_VACXIN_FILTER and ListKhangNguyen are single strings, so any joining or
        /// splitting of several values happens outside this class.
        /// </summary>
        public string DS_VACXIN { get; set; }
        public string DS_VACXIN_FILTER { get; set; }
        public string NGAY_SINH_STR { get; set; }
        public decimal? XA_DANG_KY_ID { get; set; }
        public int VANG_LAI { get; set; }
        public string ListKhangNguyen { get; set; }
        public string TEN_BO { get; set; }
        public string TEN_ME { get; set; }
        public short? NGUOI_CHAM_SOC { get; set; }
        public short? LOAI_DOI_TUONG { get; set; }
        public short? DA_MOI_TIEM { get; set; }

        public decimal? DOI_TUONG_ID_DSDK { get; set; }
        public DateTime NGAY_HET_HAN { get; set; }
        public string HSSK_ID { get; set; }
        public string NGHE_NGHIEP { get; set; }
        public string NOI_CONG_TAC { get; set; }
        public string MA_DINH_DANH { get; set; }
    }
}

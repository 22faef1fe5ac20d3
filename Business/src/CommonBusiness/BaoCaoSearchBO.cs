using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Thong tin tim kiem bao cao
    /// </summary>
    public class BaoCaoSearchBO : DataTableAjaxPostModels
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
        /// XA_ID
        /// </summary>
        public int XA_ID { get; set; }
        /// <summary>
        /// CO_SO_ID
        /// </summary>
        public int CO_SO_ID { get; set; }

        public int CO_SO_ID_CHA { get; set; }

        public int KHO_ID { get; set; }


        /// <summary>
        /// YEAR hien tai
        /// </summary>
        public int YEAR {get;set;}
        /// <summary>
        /// TU_NGAY
        /// </summary>
        public string TU_NGAY { get; set; }
        /// <summary>
        /// TOI_NGAY
        /// </summary>
        public string TOI_NGAY { get; set; }

        /// <summary>
        /// KhangNguyenIDs
        /// </summary>
        public string KhangNguyenIDs { get; set; }

        /// <summary>
        /// VACXIN_IDs
        /// </summary>
        public string VACXIN_IDs { get; set; }

        /// <summary>
        /// TU_NGAY
        /// </summary>
        public DateTime dtTU_NGAY { get; set; }
        /// <summary>
        /// TOI_NGAY
        /// </summary>
        public DateTime dtTOI_NGAY { get; set; }
        /// <summary>
        /// NGAYDAU TUAN TU_NGAY
        /// </summary>
        public string NGAYSINH_TU_NGAY { get; set; }
        /// <summary>
        /// NGAYDAU TUAN TOI_NGAY
        /// </summary>
        public string NGAYSINH_TOI_NGAY { get; set; }
        /// <summary>
        /// LOAI_VAC_XIN
        /// </summary>
        public short LOAI_VAC_XIN { get; set; }
        /// <summary>
        /// BENH_ID
        /// </summary>
        public int BENH_ID { get; set; }
        /// <summary>
        /// TEN_BENH
        /// </summary>
        public string TEN_BENH { get; set; }

        public int PageNumber { get; set; }

        public int PageSize { get; set; }
        /// <summary>
        /// loại cơ sở
        /// </summary>
        public short LOAI_CO_SO { get; set; }
        /// <summary>
        /// VAT_TU_ID
        /// </summary>
        public string VAT_TU_ID { get; set; }
        /// <summary>
        /// DS_DICH_VU_ID
        /// </summary>
        public List<decimal> DS_DICH_VU_ID { get; set; }

		/// <summary>
        /// DS_DICH_VU_ID(string ngan cach dau ,)) lúc post sẽ convert sang List dịch vụ
        /// </summary>
        public string STRING_DS_DICH_VU_ID { get; set; }
        /// <summary>
		/// LOAI_BAO_CAO:Loại báo cáo 
        /// </summary>
        public short LOAI_BAO_CAO { get; set; }

        /// <summary>
        /// LOAI_TY_LE
        // Loại tỷ lệ: 
        // 0: Tỷ lệ cao
        // 1: Tỷ lệ rớt
        // 2: Giật lùi
        /// </summary>
        public int LOAI_TY_LE { get; set; }
        /// <summary>
        /// TEN_VAT_TU
        /// </summary>
        public string TEN_VAT_TU { get; set; }

        /// <summary>
        /// THANG_NAM
        /// </summary>
        public string THANG_NAM { get; set; }

        /// <summary>
        /// THANG hien tai
        /// </summary>
        public int THANG { get; set; }
        /// <summary>
        /// NAM hien tai
        /// </summary>
        public int NAM { get; set; }
        /// <summary>
        /// USER_DANG_NHAP
        /// </summary>
        public decimal USER_DANG_NHAP { get; set; }
        /// <summary>
        /// NGAY_CUOI_THANG_TRUOC
        /// </summary>
        public string NGAY_CUOI_THANG_TRUOC { set; get; }
        /// <summary>
        /// LOAI_DICH_VU
        /// </summary>
        public Nullable<short> LOAI_DICH_VU { get; set; }

        public string MA_CONG_TAC_VIEN { get; set; }
        /// <summary>
        /// TRẠNG THÁI (0.chưa gửi,1.đã gửi,2.gửi thất bại,3.bổ sung)
		/// -1. Không lọc theo tr?ng thái
        /// </summary>
        public int TRANG_THAI { get; set; }

        /// <summary>
        /// SO DIEN THOAI CÔNG TÁC VIÊN 
        /// </summary>
        public string SO_DIEN_THOAI_CSTC { get; set; }

        /// <summary>
        /// MA TIEM CHUNG CUA NGUOI THEO DOI VIEC CHI TRA
        /// </summary>
        public string MA_TIEM_CHUNG_VTPAY { get; set; }

        /// <summary>
        /// DO TUOI BI ANH HUONG (TINH NGAY)
        /// </summary>
        public int DO_TUOI { get; set; }

        /// <summary>
        /// Loai so lieu
        /// </summary>
        public int LOAI_SO_LIEU { get; set; }
        /// <summary>
        /// danh sách loại cơ sở
        /// </summary>
        public List<int> LST_LOAI_CO_SO { get; set; }
        /// <summary>
        /// chuỗi loại cơ sở
        /// </summary>
        public string LOAI_CO_SO_STR { get; set; }
        /// <summary>
        /// PHAN_LOAI
        /// 0. Trong ?? án
        /// 2. Ngoài ?? án
        /// </summary>
        public int PHAN_LOAI { get; set; }
        /// <summary>
        /// HINH_THUC_TIM_KIEM_CO_SO
        /// 0. Tìm tất cả
        /// 1. Tìm theo loại
        /// 2. VỪa tìm tất cả và theo loại
        /// </summary>
        public short HINH_THUC_TIM_KIEM_CO_SO
        {
            get
            {
                if (LOAI_CO_SO_STR != null && LOAI_CO_SO_STR.Length > 0)
                {
                    string[] dsLoaiCoSo = LOAI_CO_SO_STR.Split(',');
                    LST_LOAI_CO_SO = dsLoaiCoSo.Select(x => int.Parse(x)).ToList();
                }
                if (LST_LOAI_CO_SO != null && LST_LOAI_CO_SO.Contains(0))
                {
                    return LST_LOAI_CO_SO.Count == 1 ? (short)0 : (short)2;
                }
                return 1;
            }
        }
        public int VACXIN_ID { get; set; }

        public int LOAI_PHAN_UNG { get; set; }

        public string SO_DIEN_THOAI_GUI_TIN_NHAN { get; set; } //Dành cho việc gửi link báo cáo và tra cứu mã QR
        public int LOAI_DOI_TUONG { get; set; }

        public int LOAI_NGAY_TIEM { get; set; }

        public int LOAI_NGAY_SINH { get; set; }

        /// <summary>
        /// Filters of the stock-transaction searches: unit of measure, the warehouses a transfer
        /// takes from, goes to and is received at, and the approval date range.
        /// </summary>
        public int LOAI_DVT { get; set; }
        public int KHO_LAY_VAC_XIN_ID { get; set; }
        public int KHO_CHUYEN_DEN_ID { get; set; }
        public int KHO_CHUYEN_NHAN_DEN_ID { get; set; }
        public string DATE_FROM { get; set; }
        public string DATE_TO { get; set; }

        /// <summary>
        /// Range on the transaction time, as numbers, the transaction kinds to export, and the
        /// page (from 1) of PageSize transactions to read.
        /// </summary>
        public long FromDate { get; set; }
        public long ToDate { get; set; }
        public List<int> lGDExport { get; set; }
        public int CurrentPage { get; set; }
    }
}

/*
 * Checks whether a phone number matches the paid record stored for a transaction command, and
 * declares the plain data classes used for vaccination, nutrition and business reports.
 * CheckGiaHan opens a connection from GetDbConnection, runs one parameterised Oracle query through
 * Dapper and turns the result into a two-part reply: a status code ("0" or "1") and a message. The
 * remaining classes hold no logic beyond one computed property and one constructor. Their
 * upper-case property names follow the column names used in the queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using DAL.Mongo;
using Business.Business;
using Business.CommonBusiness.Elasticsearch;
using Nest;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness.DanhMuc;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        //Hàm kiểm tra số đăng ký dịch vụ thuê bao gia hạn có trùng thuê bao đăng ký mới
        public async Task<Tuple<string, string>> CheckGiaHan(string msisdn, string transaction_id)
        {
            // Any exception, including a failed open or query, is caught and returned as ("1",
            // e.ToString()). Callers therefore get the same status code for a match and for an
            // error, and can only tell them apart by the message text. The method is async but
            // contains no await, so all of its work runs synchronously before the task is
            // returned.
            try
            {
                // The using block disposes the connection on every path, including the early
                // return and an exception thrown after Open.
                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();
                    // Returns the first row's SO_DIEN_THOAI_NHAN_TIN among rows whose COMMAND
                    // equals transaction_id and whose PAYMENT_STATUS is 1. It returns null when no
                    // row matches. If several rows match, the query has no ORDER BY, so which
                    // number is compared is not fixed.
                    string numberCheck = connection.QueryFirstOrDefault<string>(
                     " select SO_DIEN_THOAI_NHAN_TIN " +
                     " from DOI_TUONG_NHAC_LICH_VAS " +
                     " WHERE COMMAND  = :COMMAND and PAYMENT_STATUS = 1 "
                     , new { COMMAND = transaction_id });
                    // The comparison is exact and ordinal, so the same number written in another
                    // format does not match and the result is ("0", "OK"). A null or empty result
                    // also falls through to ("0", "OK"). Only an identical, non-empty stored
                    // number produces code "1".
                    if (!string.IsNullOrEmpty(numberCheck) && numberCheck == msisdn)
                    {
                        // This explicit Close duplicates what disposal does at the end of the
                        // using block; the return that follows still leaves through the using.
                        connection.Close();
                        return new Tuple<string, string>("1", " Chi tiet LH  18001234 nhanh 4 (mien phi) de duoc tu van");
                    }                        
                    connection.Close();
                    return new Tuple<string, string>("0", "OK");
                }
            }catch(Exception e)
            {
                return new Tuple<string, string>("1", e.ToString());
            }

        }
    }
    /// <summary>
    /// Three integer counters with no behaviour of their own.
    /// </summary>
    public class VNNB
    {
        public int VNNB1 { set; get; }
        public int VNNB2 { set; get; }
        public int VNNB3 { set; get; }
    }
    /// <summary>
    /// Row for a vaccinated person. Every date is nullable, so a missing NGAY_SINH, NGAY_TIEM or
    /// VNNB1–VNNB3 value stays null instead of becoming a default DateTime.
    /// </summary>
    public class DoiTuongTiem
    {
        public decimal DOI_TUONG_ID { set; get; }
        public DateTime? NGAY_SINH { set; get; }
        public string HO_TEN { set; get; }
        public DateTime? NGAY_TIEM { set; get; }
        public short? STT { set; get; }
        public DateTime? VNNB1 { set; get; }
        public DateTime? VNNB2 { set; get; }
        public DateTime? VNNB3 { set; get; }
    }
    /// <summary>
    /// Search filter for report 06. It carries both the THANG_NAM string and separate THANG and NAM
    /// integers, and the code here does not keep them consistent with each other. PageNumber
    /// defaults to 0 when it is not set.
    /// </summary>
    public class BaoCao06SearchBO
    {
        public int CAP_ID { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
        public int CO_SO_ID { get; set; }
        public string THANG_NAM { get; set; }
        public int THANG { get; set; }
        public int NAM { get; set; }

        public int PageNumber { get; set; }
    }
    /// <summary>
    /// Report 06 row. NGAY_SINH and NGAY_CHET are plain strings, so no date parsing or validation
    /// happens in this class.
    /// </summary>
    public class BaoCao06UVSSBO
    {
        public int TYPE { get; set; }
        public decimal? BAO_CAO_ID { get; set; }
        public int CAP { get; set; }
        public decimal? BAO_CAO_CHI_TIET_ID { get; set; }
        public string HO_TEN_TRE { get; set; }
        public short? GIOI_TINH { get; set; }
        public string HO_TEN_ME { get; set; }
        public string DIA_CHI { get; set; }
        public string NGAY_SINH { get; set; }
        public string NGAY_CHET { get; set; }
        public short? DUOC_DIEU_TRA { get; set; }
        public short? UON_VAN_SO_SINH { get; set; }
        public short? SO_LIEU_UVSS_ME_TIEM_CO_PHIEU { get; set; }
        public short? SO_LIEU_UVSS_ME_TIEM_KO_PHIEU { get; set; }
        public string THANG_NAM { get; set; }
        public short? THANG { get; set; }
        public short? NAM { get; set; }
        public short NGUOI_TAO { get; set; }
        public short? TRANG_THAI { get; set; }
        public int CAP_ID { get; set; }
        public int VUNG_MIEN_ID { get; set; }
        public int TINH_ID { get; set; }
        public int HUYEN_ID { get; set; }
        public int XA_ID { get; set; }
    }

    public class DiaPhuongBO
    {
        public int DIA_PHUONG_ID { get; set; }
        public string TEN_DIA_PHUONG { get; set; }
    }
    public class BaoCaoCapPhatVacxinBO
    {
        public string TEN_DIA_PHUONG { set; get; }
        public string TEN_VAT_TU { set; get; }
        public decimal? PHANLOAI { set; get; }

        public decimal? SO_LUONG { set; get; }
        public decimal? KHO_ID { set; get; }
    }
    public class BaoCaoChiTietKhachHangBO
    {
        public string TEN_TINH { set; get; }
        public string TEN_HUYEN { set; get; }
        public string TEN_XA { set; get; }
        public string TEN_CO_SO_Y_TE { set; get; }
        public string TEN_DANG_NHAP { set; get; }
        public string MA_CONG_TAC_VIEN { set; get; }

        public decimal TONG_THUE_BAO_DANG_KY_MOI { set; get; }
        public decimal TONG_THUE_BAO_NOI_MANG { set; get; }
        public decimal TONG_THUE_BAO_NGOAI_MANG { set; get; }
        public decimal TONG_THUE_BAO_HET_HAN { set; get; }
        public decimal TONG_THUE_BAO_DANG_HOAT_DONG { set; get; }
        public decimal TONG_NAP_TIEN_TAI_KHOAN { set; get; }
        public decimal TONG_PHI_DICH_VU { set; get; }
        public decimal TONG_GIA_BAN { set; get; }
        public decimal SO_TIN_NHAN_DA_GUI_NGOAI_MANG { set; get; }
        public decimal TONG_SO_TIN_NHAN_DA_GUI { set; get; }
        /// <summary>
        /// Computed on each read as the total minus the off-network count. For example, 100 sent
        /// and 30 off-network gives 70. It has no setter, so it cannot be assigned directly, and it
        /// goes negative if the off-network count exceeds the total.
        /// </summary>
        public decimal SO_TIN_NHAN_DA_GUI_NOI_MANG { get { return (TONG_SO_TIN_NHAN_DA_GUI - SO_TIN_NHAN_DA_GUI_NGOAI_MANG); } }
        public decimal TONG_SO_THUE_BAO_DA_GUI { set; get; }
        //dai ly
        public decimal DAI_LY_ID { set; get; }
    }

    /// <summary>
    /// Nutrition report header plus attribute fields. TIEU_CHI stays null until it is assigned.
    /// </summary>
    public class BaoCaoDinhDuongBO
    {
        public int THANG { get; set; }
        public int NAM { get; set; }
        public decimal CO_SO_ID { get; set; }
        public decimal BAO_CAO_ID { get; set; }
        public List<TieuChiKeyValueBO> TIEU_CHI { get; set; }
        public string TEN_THUOC_TINH { get; set; }
        public int VALUE { get; set; }
        public int ATTRIBUTE_ID { get; set; }
        public short TRANG_THAI { get; set; }
        public string TENCOSO { get; set; }
    }
    public class BCDinhDuongAttributeBO
    {
        public int ATTRIBUTE_ID { get; set; }
        public string TEN_THUOC_TINH { get; set; }
        public int BAT_BUOC { get; set; }
        public int KIEU_DU_LIEU { get; set; }
        public int PARENT_ATTRIBUTE_ID { get; set; }
    }
    public class TieuChiDinhDuongBatBuocBO
    {
        public long TRE_DUOI_2_TUOI { get; set; }
        public long TRE_TRAI_DUOI_5_TUOI { get; set; }
        public long TRE_GAI_DUOI_5_TUOI { set; get; }
        public long TRE_DUOI_6_THANG { set; get; }
        public long TRE_SO_SINH_SONG { get; set; }
        public long SO_PHU_NU_DANG_MANG_THAI { set; get; }
        public long SO_PHU_NU_TUOI_SINH_DE { get; set; }
    }
    /// <summary>
    /// A single criterion value keyed by ATTRIBUTE_ID. VALUE is long here, while
    /// BaoCaoDinhDuongBO.VALUE is int.
    /// </summary>
    public class TieuChiKeyValueBO
    {
        public int ATTRIBUTE_ID { get; set; }
        public long VALUE { get; set; }
        public string TEN_THUOC_TINH { get; set; }
    }
    /// <summary>
    /// One attribute value of a nutrition report. The value can sit in NUMBER_VAL, STRING_VAL or
    /// DATE_VAL, all nullable, and KIEU_DU_LIEU accompanies them. The class itself does not enforce
    /// which one is filled.
    /// </summary>
    public class BaoCaoHoatDongDinhDuongBO
    {
        public int? RowNo { get; set; }
        public decimal? BAO_CAO_ID { get; set; }
        public int? NAM { set; get; }
        public int? THANG { set; get; }
        public int? CO_SO_ID { set; get; }
        public short? TRANG_THAI { set; get; }
        public decimal? ATTRIBUTE_ID { get; set; }
        public string TEN_THUOC_TINH { get; set; }
        public short? BAT_BUOC { get; set; }
        public short? KIEU_DU_LIEU { get; set; }
        public decimal? NUMBER_VAL { get; set; }
        public string STRING_VAL { get; set; }
        public DateTime? DATE_VAL { get; set; }
        public string TEN_CO_SO { get; set; }
        public string TEN_TINH { get; set; }
        public string TEN_HUYEN { get; set; }
    }

    // báo cáo kinh doanh
    public class BaoCaoKinhDoanhBO
    {
        public string TEN_TINH { get; set; }
        public string MA_CHI_NHANH { get; set; }
        public string TEN_HUYEN { get; set; }
        public string TEN_XA { get; set; }
        public string TEN_CO_SO_TIEM_CHUNG { get; set; }
        public decimal DICH_VU_ID { get; set; }
        public string TEN_DICH_VU { get; set; }
        public decimal DON_GIA { get; set; }
        public decimal SO_LUONG { get; set; }
        public decimal THANH_TIEN { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        /// <summary>
        /// Per-service breakdown for a single row. It is null until it is assigned, unlike the
        /// lists in BaoCaoDoanhThuTheoGoiCuocBO.
        /// </summary>
        public List<BC_DOANH_THU_DICH_VU> DS_DOANH_THU_DICH_VU { get; set; }
    }

    /// <summary>
    /// Wraps the detail rows together with the per-service totals, so both can be returned as one
    /// object.
    /// </summary>
    public class BC_KINH_DOANH
    {
        public List<BaoCaoKinhDoanhBO> SO_LIEU { get; set; }
        public List<SUM_DOANH_THU_DICH_VU> DS_SUM_DOANH_THU { get; set; }
    }

    public class BC_DOANH_THU_DICH_VU
    {
        public decimal DICH_VU_ID { get; set; }
        public string TEN_DICH_VU { get; set; }
        public decimal DON_GIA { get; set; }
        public decimal SO_LUONG { get; set; }
        /// <summary>
        /// THANH_TIEN is stored, not derived. Nothing here checks that it equals DON_GIA ×
        /// SO_LUONG; for example, 2 units at 50 could still carry any amount.
        /// </summary>
        public decimal THANH_TIEN { get; set; }
    }

    /// <summary>
    /// Summary row that identifies a service only by TEN_DICH_VU and DON_GIA, since it has no
    /// DICH_VU_ID field.
    /// </summary>
    public class SUM_DOANH_THU_DICH_VU
    {
        public string TEN_DICH_VU { get; set; }
        public decimal DON_GIA { get; set; }
        public decimal SUM_SO_LUONG { get; set; }
        public decimal SUM_THANH_TIEN { get; set; }
    }

    // báo cáo doanh thu theo gói cước
    public class BaoCaoDoanhThuTheoGoiCuocBO
    {
        /// <summary>
        /// Both lists are created empty, so code that builds this report can call Add right away
        /// without null checks.
        /// </summary>
        public BaoCaoDoanhThuTheoGoiCuocBO()
        {
            dsBaoCaoDoanhThu = new List<BaoCaoKinhDoanhBO>();
            dsTongCongTheoDichVu = new List<BC_DOANH_THU_DICH_VU>();
        }
        public List<BaoCaoKinhDoanhBO> dsBaoCaoDoanhThu { get; set; }
        public List<BC_DOANH_THU_DICH_VU> dsTongCongTheoDichVu { get; set; }
    }

    // báo cáo chi phí CTV
    public class CHI_PHI_CTV
    {
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public string NGAY_SINH { get; set; }
        public string DIEN_THOAI_NHAN_TIN { get; set; }
        public string NGAY_DANG_KY { get; set; }

        public string TEN_DICH_VU { get; set; }
        public decimal PHI_DICH_VU { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public decimal DICH_VU_DANG_KY_ID { get; set; }
        public int GUI_BCCS { get; set; }
    }

    //Dich vu co tac vien
    public class DICH_VU_DANG_KY_BO
    {
        public string MA_DICH_VU { get; set; }
        public decimal PHI_DICH_VU { get; set; }
        public string MA_CONG_TAC_VIEN { get; set; }
        public string TEN_NGUOI_DANG_KY { get; set; }
        public string NGAY_DANG_KY { get; set; }
        public decimal DICH_VU_DANG_KY_ID { get; set; }
        public string KEY_VALUE { get; set; }
    }
}

/*
 * Looks up active rows (is_active = 0) of doi_tuong_2_covid, and once of doi_tuong_2, through
 * Dapper with colon-prefixed bind parameters. Two methods list the distinct noi_cong_tac values
 * for an area or a creating user. The others return whole records that match on name, gender,
 * birth date, phone, insurance card, identity number or code, so callers can check whether a
 * person already exists. Names are upper-cased on both sides before comparing, and birth dates
 * arrive as ddMMyyyy strings converted by TO_DATE. Optional filters are appended to the SQL
 * together with their parameter, and each method runs a single query through the inherited Query
 * and returns it as a list.
 */
using AutoMapper;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Business.CommonBusiness;
using System.Data.OleDb;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Returns distinct workplaces of active rows that were either created by user_id or fall
        /// in the given area. Each area id applies only when it is non-null and positive. With none
        /// set, the area branch reduces to 1=1, so every active row with a workplace qualifies, not
        /// just the user's own.
        /// </summary>
        public List<string> GetAllDonViCongTacByMaCoSoDuyetTinhHUyenXa(int? tinh_id, int? huyen_id, int? xa_id, decimal user_id)
        {
            // The text ends with two open parentheses, one for the OR group and one for the area
            // group; they stay open until the closing step below, so any area clause must be
            // appended before it.
            string SQL = @"select distinct noi_cong_tac
                            from doi_tuong_2_covid
                            where is_active = 0 
                            and noi_cong_tac is not null
                            and ( NGUOI_TAO =:NGUOI_TAO  OR ( 1=1
                            ";
            var parameters = new DynamicParameters();
            parameters.Add("NGUOI_TAO", user_id);

            if (tinh_id != null && tinh_id > 0)
            {
                // The area group opens with an always-true condition, so the province, district
                // and commune clauses are all appended after it with "and".
                SQL += "  and tinh_id = :tinh_id ";
                parameters.Add("tinh_id", tinh_id);
            }
            if (huyen_id != null && huyen_id > 0)
            {
                SQL += "  and huyen_id = :huyen_id ";
                parameters.Add("huyen_id", huyen_id);
            }
            if (xa_id != null && xa_id > 0)
            {
                SQL += "  and xa_id = :xa_id ";
                parameters.Add("xa_id", xa_id);
            }
            // Closes the area group and then the OR group. For example, tinh_id 5 and huyen_id 0
            // give "... OR ( 1=1 and tinh_id = :tinh_id ))", and the district is skipped.
            SQL += " ))";

            var result = Query<string>(SQL, parameters).ToList();
            return result;
        }

        /// <summary>
        /// A positive huyen_id wins: it filters by district alone and ignores tinh_id. Otherwise it
        /// filters by province, and a null tinh_id binds null, so "TINH_ID = :tinh_id" is never
        /// true and the list is empty. Results are sorted by workplace.
        /// </summary>
        public List<string> GetAllDonViCongTacTuyenDuoiByMaCoSoDuyet(short? tinh_id, short? huyen_id)
        {
            if (huyen_id != null && huyen_id > 0)
            {
                string SQL = @" SELECT DISTINCT noi_cong_tac
                            FROM doi_tuong_2_covid
                            WHERE is_active   = 0
                            AND huyen_id = :huyen_id
                            AND noi_cong_tac IS NOT NULL
                            ORDER BY noi_cong_tac ";
                var parameters = new DynamicParameters();
                parameters.Add("huyen_id", huyen_id);
                var result = Query<string>(SQL, parameters).ToList();
                return result;
            }
            else
            {
                string SQL = @" SELECT DISTINCT noi_cong_tac
                            FROM doi_tuong_2_covid
                            WHERE is_active   = 0
                            AND TINH_ID = :tinh_id
                            AND noi_cong_tac IS NOT NULL
                            ORDER BY noi_cong_tac ";
                var parameters = new DynamicParameters();
                parameters.Add("tinh_id", tinh_id);
                var result = Query<string>(SQL, parameters).ToList();
                return result;
            }
        }
        /// <summary>
        /// Matches on upper-cased name and exact phone among active rows. hoTen must be non-null
        /// because ToUpper is called on it. Birth date narrows the match only when ngaySinh is
        /// non-empty, so an empty date returns everyone with that name and phone.
        /// </summary>
        public List<DOI_TUONG_2_COVID> GetDoiTuongByHoTenAndSoDienThoaiAndNgaySinh(string hoTen, string soDienThoai, string ngaySinh)
        {
            string SQL = @"select 
                            * 
                            from doi_tuong_2_covid 
                            where UPPER(ho_ten) = :hoTen 
                            and so_dien_thoai = :soDienThoai 
                            and is_active = 0
                            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("hoTen", hoTen.ToUpper());
            parameters.Add("soDienThoai", soDienThoai);
            if (!string.IsNullOrEmpty(ngaySinh))
            {
                parameters.Add("ngaySinh", ngaySinh);
                // ngaySinh must be ddMMyyyy, e.g. "05031990" for 5 March 1990. trunc on both sides
                // drops the time of day, so a stored value of 5 March 1990 at 14:00 still matches.
                SQL += " and trunc(ngay_sinh) = trunc(to_date(:ngaySinh, 'ddMMyyyy'))";
            }

            var result = Query<DOI_TUONG_2_COVID>(SQL, parameters).ToList();
            return result;
        }
        /// <summary>
        /// Finds duplicates by health insurance card within the registration province. Card,
        /// upper-cased name, gender, day of birth and tinh_dang_ky_id must all match. TenDoiTuong
        /// must be non-null, and a null card or province binds null and matches nothing.
        /// </summary>
        public List<DOI_TUONG_2_COVID> CheckTrung_BHYT_Oracle(SearchDoiTuongBO searchBO)
        {
            string SQL = @"select * 
                            from doi_tuong_2_covid 
                            where 
                            the_bhyt = :theBHYT 
                            and UPPER(ho_ten) = :TenDoiTuong 
                            and gioi_tinh = :GioiTinh 
                            and trunc(ngay_sinh) = trunc(TO_DATE(:ngaySinh,'ddMMyyyy'))
                            and is_active = 0
                            and tinh_dang_ky_id = :tinhId
                            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("theBHYT", searchBO.theBHYT);
            parameters.Add("TenDoiTuong", searchBO.TenDoiTuong.ToUpper());
            parameters.Add("ngaySinh", searchBO.ngaySinh);
            parameters.Add("GioiTinh", searchBO.GioiTinh);
            parameters.Add("tinhId", searchBO.TinhId);
            var result = Query<DOI_TUONG_2_COVID>(SQL, parameters).ToList();
            return result;
        }
        /// <summary>
        /// Same check as the insurance card lookup above, with ma_dinh_danh compared against
        /// MaDinhDanh in place of the_bhyt.
        /// </summary>
        public List<DOI_TUONG_2_COVID> CheckTrung_CMND_Oracle(SearchDoiTuongBO searchBO)
        {
            string SQL = @"select * 
                            from doi_tuong_2_covid 
                            where 
                            ma_dinh_danh = :cmnd 
                            and UPPER(ho_ten) = :TenDoiTuong 
                            and gioi_tinh = :GioiTinh 
                            and trunc(ngay_sinh) = trunc(TO_DATE(:ngaySinh,'ddMMyyyy'))
                            and is_active = 0
                            and tinh_dang_ky_id = :tinhId
                            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("cmnd", searchBO.MaDinhDanh);
            parameters.Add("TenDoiTuong", searchBO.TenDoiTuong.ToUpper());
            parameters.Add("ngaySinh", searchBO.ngaySinh);
            parameters.Add("GioiTinh", searchBO.GioiTinh);
            parameters.Add("tinhId", searchBO.TinhId);
            var result = Query<DOI_TUONG_2_COVID>(SQL, parameters).ToList();
            return result;
        }

        /// <summary>
        /// Name, gender and birth date are always compared. Province, district, commune and phone
        /// narrow the match only when supplied. The birth date is compared without trunc, so it
        /// matches only stored values whose time part is midnight.
        /// </summary>
        public List<DOI_TUONG_2_COVID> CheckTrung_DoiTuong_Oracle(SearchDoiTuongBO searchBO)
        {
            string SQL = @"select * 
                            from doi_tuong_2_covid 
                            where 
                            UPPER(ho_ten) = :TenDoiTuong 
                            and gioi_tinh = :GioiTinh 
                            and ngay_sinh = TO_DATE(:ngaySinh,'ddMMyyyy')
                            and is_active = 0
                            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("TenDoiTuong", searchBO.TenDoiTuong.ToUpper());
            parameters.Add("GioiTinh", searchBO.GioiTinh);
            parameters.Add("ngaySinh", searchBO.ngaySinh);
            if (searchBO.TinhId != null)
            {

                parameters.Add("tinhId", searchBO.TinhId);
                SQL += " and tinh_dang_ky_id = :tinhId ";
            }
          
            if (searchBO.HuyenId != null) {
                parameters.Add("huyenId", searchBO.HuyenId);
                SQL += " and huyen_dang_ky_id = :huyenId ";
            }
           
            if (searchBO.XaId != null)
            {
                parameters.Add("xaId", searchBO.XaId);
                SQL += " and xa_dang_ky_id = :xaId ";
            }
               
            // The phone is trimmed before binding, so " 0912345678 " is compared as "0912345678".
            if (!string.IsNullOrEmpty(searchBO.SoDienThoai))
            {
                parameters.Add("soDienThoai", searchBO.SoDienThoai.Trim());
                SQL += " and so_dien_thoai = :soDienThoai ";
            }
            var result = Query<DOI_TUONG_2_COVID>(SQL, parameters).ToList();
            return result;
        }
        /// <summary>
        /// Searches doi_tuong_2 rather than doi_tuong_2_covid, matching code and gender among
        /// active rows. Name and birth date in searchBO play no part here.
        /// </summary>
        public List<DOI_TUONG_2> CheckTrung_DoiTuong_Oracle_ImportDoiTuong(SearchDoiTuongBO searchBO)
        {
            string SQL = @"   SELECT *
                                    FROM doi_tuong_2
                                    WHERE MA_DOI_TUONG = :MA_DOI_TUONG
                                    and gioi_tinh = :GioiTinh 
                                    and is_active = 0
                            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("MA_DOI_TUONG", searchBO.MaDoiTuong);
            parameters.Add("GioiTinh", searchBO.GioiTinh);
            var result = Query<DOI_TUONG_2>(SQL, parameters).ToList();
            return result;
        }
    }
}

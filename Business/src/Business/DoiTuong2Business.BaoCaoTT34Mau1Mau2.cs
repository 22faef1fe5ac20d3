/*
 * Builds and runs Oracle report queries over completed dose records for two report forms, and
 * returns the rows as report classes. Every method first splices the facility SQL from
 * BuildCSTiemChung into a TEMP_CO_SO_TIEM_CHUNG common table expression. The dose queries then
 * narrow records with two fragments chosen from the search object: LOAI_TY_LE compares a person's
 * own facility with the dose facility, and LOAI_BAO_CAO picks the vaccination form and, for some
 * values, an age cap. They first select the people who had a dose in the date range, then pivot
 * those people's doses into one row each. All four methods bind the same six values and handle
 * errors the same way.
 */
using Business.CommonBusiness.BaoCao;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        #region Báo cáo 34 Mẫu 1
        /// <summary>
        /// Returns one row per person with a dose date in the range, each column holding a dose
        /// date picked out by vaccine and dose order. An empty list comes back when nothing
        /// matches; a query error is passed on to the caller.
        /// </summary>
        public async Task<List<DanhSachDoiTuongBaoCaoTT34>> LayDanhSachMuiTiemTrenDiaBan_TT34_Mau1_Async(CommonBusiness.BaoCaoSearchBO searchBO, CommonBusiness.UserInfoBO userInfo)
        {
            // The facility SQL is inlined as raw text, so it must be a complete SELECT that yields
            // a COSO_ID column; both CTEs below join on cs.COSO_ID.
            string sqlCSTiemChung = BuildCSTiemChung(searchBO);

            //Lấy cơ sở tiêm chủng
            string WHERECSTiemChung = "";
            // LOAI_TY_LE 1 keeps only doses given at the person's own facility (dt.co_so_id). A
            // value of 2 keeps only doses given elsewhere, and any other value adds no condition.
            // The fragment is written against the alias dt, so every query it is spliced into must
            // name its person source dt and carry co_so_id.
            switch (searchBO.LOAI_TY_LE)
            {
                case 1:
                    WHERECSTiemChung += " and dt.co_so_id = lst.CO_SO_ID ";
                    break;
                case 2:
                    WHERECSTiemChung += " and dt.co_so_id != lst.CO_SO_ID ";
                    break;
                default:
                    break;
            }

            // LOAI_BAO_CAO 1 keeps form 1 doses for people at most 36 months old on TOI_NGAY, 2
            // keeps form 2 doses with no age check, and any other value keeps form 2 doses plus
            // form 1 doses under the same age cap. months_between returns a fractional count, so a
            // child 36.4 months old at TOI_NGAY is dropped while one exactly 36 months old is
            // kept.
            string whereLoaiTre = "";
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                // :TOI_NGAY here is bound by the same TOI_NGAY value added below, so the age is
                // measured at the end of the report range.
                whereLoaiTre += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 " +
                                "   AND months_between(TO_DATE(:TOI_NGAY,'DD/MM/RRRR'),dt.ngay_sinh) <= 36  ";

            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                whereLoaiTre += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
            }
            else
            {
                whereLoaiTre += " AND ( (lst.HINH_THUC_TIEM_CHUNG = 2 ) or (lst.HINH_THUC_TIEM_CHUNG = 1  AND months_between(TO_DATE(:TOI_NGAY,'DD/MM/RRRR'),dt.ngay_sinh) <= 36 ))  ";
            }

            // TEMP_DOI_TUONG picks each person with an active completed dose (trang_thai_mui_tiem
            // = 2) at a listed facility, dated within TU_NGAY..TOI_NGAY; trunc drops the time, so
            // a dose late on TOI_NGAY still counts. TEMP_DATA1 reads all those people's completed
            // doses with no date limit and maps each to a column by vaccine id, flag or dose
            // order. It groups by person, and MAX skips nulls: two bl1 rows leave the later date,
            // and no match leaves null. The fragments are reapplied inside, which is why
            // TEMP_DOI_TUONG carries ngay_sinh and co_so_id.
            string SQL = $@" WITH TEMP_CO_SO_TIEM_CHUNG AS ( {sqlCSTiemChung})
                                    ,TEMP_DOI_TUONG AS (
                                         SELECT DISTINCT
                                             dt.doi_tuong_2_id   AS doi_tuong_id,
                                             dt.ngay_sinh,
                                             dt.co_so_id
                                         FROM
                                            lich_su_tiem_2 lst
                                            JOIN TEMP_CO_SO_TIEM_CHUNG cs ON LST.CO_SO_ID = cs.COSO_ID
                                            JOIN doi_tuong_2 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id  AND dt.is_active = 0 AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2
                                        WHERE
                                            lst.ngay_tiem IS NOT NULL
                                            AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) 
                                            {whereLoaiTre}{WHERECSTiemChung}  
                                    ),
                                    TEMP_DATA1 AS (
                                    SELECT DOI_TUONG_ID,
                                        MAX(BCG) BCG,
                                        MAX(vgb24h) vgb24h,
                                        MAX(dpt1) dpt1,
                                        MAX(dpt2) dpt2,
                                        MAX(dpt3) dpt3,
                                        MAX(bl1) bl1,
                                        MAX(bl2) bl2,
                                        MAX(bl3) bl3,
                                        MAX(ipv) ipv,
                                        MAX(soi) soi
                                        FROM (SELECT DISTINCT
                                            lst.doi_tuong_id   AS doi_tuong_id,
                                            lst.co_so_id,
                                            CASE WHEN lst.vacxin_id = 2  THEN lst.NGAY_TIEM END bcg,
                                            CASE WHEN lst.vacxin_id = 1  AND lst.vgbss_24h = 0 THEN lskh.NGAY_TIEM END vgb24h,
                                            CASE WHEN vx.dpt_vgb_hib = 1 AND ls_dpt.thu_tu_mui_tiem = 1 THEN lst.NGAY_TIEM END dpt1,
                                            CASE WHEN vx.dpt_vgb_hib = 1  AND ls_dpt.thu_tu_mui_tiem = 2 THEN lst.NGAY_TIEM END dpt2,
                                            CASE WHEN vx.dpt_vgb_hib = 1  AND ls_dpt.thu_tu_mui_tiem = 3 THEN lst.NGAY_TIEM END dpt3,
                                            CASE WHEN lst.vacxin_id = 4  AND lst.thu_tu_mui_tiem = 1 THEN lst.NGAY_TIEM END bl1,
                                            CASE WHEN lst.vacxin_id = 4  AND lst.thu_tu_mui_tiem = 2 THEN lst.NGAY_TIEM END bl2,
                                            CASE WHEN lst.vacxin_id = 4  AND lst.thu_tu_mui_tiem = 3 THEN lst.NGAY_TIEM END bl3,
                                            CASE WHEN vx.ipv = 1 AND lsipv.thu_tu_mui_tiem = 1 THEN lst.NGAY_TIEM END ipv,
                                            CASE WHEN lskh.khang_nguyen_id = 8 AND lskh.stt = 1 THEN lst.NGAY_TIEM END soi
                                        FROM
                                            lich_su_tiem_2 lst 
                                            JOIN TEMP_DOI_TUONG dt ON dt.doi_tuong_id = lst.doi_tuong_id AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2
                                            JOIN TEMP_CO_SO_TIEM_CHUNG CS ON CS.COSO_ID = LST.CO_SO_ID
                                            JOIN vacxin_2 vx ON lst.vacxin_id = vx.vacxin_id AND vx.is_active = 0 AND vx.tcmr = 1
                                            LEFT JOIN lich_su_dpt_vgb_hib ls_dpt ON lst.lich_su_tiem_id = ls_dpt.lich_su_tiem_id
                                            LEFT JOIN lich_su_tiem_khang_nguyen lskh ON lskh.lich_su_tiem_id = lst.lich_su_tiem_id 
                                            LEFT JOIN LICH_SU_IPV lsipv ON lsipv.lich_su_tiem_id = lst.lich_su_tiem_id
                                        WHERE
                                            lst.ngay_tiem IS NOT NULL
                                            {whereLoaiTre}
                                            {WHERECSTiemChung}
                                            ) P GROUP BY DOI_TUONG_ID
                                        ) 
                                        SELECT * FROM  TEMP_DATA1";

            // The same six values are bound in every method here; only TU_NGAY and TOI_NGAY appear
            // in the SQL text written in this file, and TO_DATE reads them with a day/month/year
            // mask.
            var param = new DynamicParameters();
            param.Add("P_XA_ID", searchBO.XA_ID);
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            param.Add("P_TINH_ID", searchBO.TINH_ID);
            param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            param.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            var lstData = new List<DanhSachDoiTuongBaoCaoTT34>();
            try
            {
                // No await occurs in the method, so the query runs synchronously and the returned
                // task is already complete; the 360 timeout applies to this single command.
                lstData = Query<DanhSachDoiTuongBaoCaoTT34>(SQL, param, commandTimeout: 360)
                .ToList();
            }
            catch (Exception e)
            {
                // The exception is written to the console and then passed on to the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                throw;
            }
            finally
            {
            }
            // An empty list means no person had a matching dose in the range, never a failure,
            // because failures leave through the rethrow.
            return lstData;
        }

        /// <summary>
        /// Returns the personal and registration columns for every person counted by the first
        /// method, plus people picked by ngay_bvuvss in the range. The two sets are combined with
        /// UNION, so exact duplicate rows collapse to one.
        /// </summary>
        public async Task<List<DanhSachDoiTuongBaoCaoTT34>> LayDanhSachTiemChungTreTrenDiaBan_TT34_Mau1_Async(CommonBusiness.BaoCaoSearchBO searchBO, CommonBusiness.UserInfoBO userInfo)
        {
            string sqlCSTiemChung = BuildCSTiemChung(searchBO);

            //Lấy cơ sở tiêm chủng
            string WHERECSTiemChung = "";
            // The same choice as in the first method, but written against the alias d, which is
            // what TEMP_DOI_TUONG here calls the person table.
            switch (searchBO.LOAI_TY_LE)
            {
                case 1:
                    WHERECSTiemChung += " and d.co_so_id = lst.CO_SO_ID ";
                    break;
                case 2:
                    WHERECSTiemChung += " and d.co_so_id != lst.CO_SO_ID ";
                    break;
                default:
                    break;
            }

            // The age cap refers to d.ngay_sinh for the same reason. The form and age rules match
            // the first method, so on the dose side both lists select the same people.
            string whereLoaiTre = "";
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                whereLoaiTre += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 " +
                                "   AND months_between(TO_DATE(:TOI_NGAY,'DD/MM/RRRR'),d.ngay_sinh) <= 36  ";

            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                whereLoaiTre += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
            }
            else
            {
                whereLoaiTre += " AND ( (lst.HINH_THUC_TIEM_CHUNG = 2 ) or (lst.HINH_THUC_TIEM_CHUNG = 1  AND months_between(TO_DATE(:TOI_NGAY,'DD/MM/RRRR'),d.ngay_sinh) <= 36 ))  ";
            }

            // TEMP_DOI_TUONG applies the first method's dose filters and also joins vacxin_2,
            // keeping active vaccines flagged tcmr = 1. The lookup joins are LEFT JOINs, so a
            // missing lookup id gives a null name instead of dropping the person. TEMP_BVUVSS
            // needs no dose: registered at a listed facility, tre_duoc_bao_ve_uvss = 1,
            // ngay_bvuvss in range, at most 36 months old at TOI_NGAY. LOAI_BAO_CAO and LOAI_TY_LE
            // don't apply. UNION needs both CTEs to list the same columns in the same order, so a
            // column added to one must be added to the other.
            string SQL = $@" WITH TEMP_CO_SO_TIEM_CHUNG AS ( {sqlCSTiemChung})
                                    ,TEMP_DOI_TUONG AS (
                                         SELECT DISTINCT
                                             d.doi_tuong_2_id   AS doi_tuong_id,
                                             initcap(d.ho_ten) AS ho_ten,
                                             d.ma_doi_tuong,
                                             d.ngay_sinh,
                                             d.gioi_tinh,
                                             initcap(d.ten_me) AS ho_ten_me,
                                             initcap(d.ten_bo) AS ho_ten_bo,
                                             initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                             d.dien_thoai_me,
                                             d.dien_thoai_bo,
                                             d.dien_thoai_nguoi_bao_ho,
                                             d.nguoi_cham_soc,
                                             d.dia_chi_dang_ky,
                                             t_dk.tentinh       AS ten_tinh_dang_ky,
                                             h2.tenhuyen        AS ten_huyen_dang_ky,
                                             x2.tenxa           AS ten_xa_dang_ky,
                                             ta2.ten_thon_ap    AS ten_thon_ap_dang_ky,
                                             dtoc.ten_dan_toc,
                                             d.ngay_bvuvss,
                                             d.ngung_theo_doi,
                                             d.co_so_id
                                        FROM
                                            lich_su_tiem_2 lst
                                            JOIN TEMP_CO_SO_TIEM_CHUNG cs ON LST.CO_SO_ID = cs.COSO_ID
                                            JOIN doi_tuong_2 d ON d.doi_tuong_2_id = lst.doi_tuong_id  AND d.is_active = 0 AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2
                                            JOIN vacxin_2 vx ON lst.vacxin_id = vx.vacxin_id AND vx.tcmr = 1 AND vx.is_active = 0 
                                            LEFT JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                            LEFT JOIN huyen h2 ON d.huyen_dang_ky_id = h2.huyen_id
                                            LEFT JOIN xa x2 ON d.xa_dang_ky_id = x2.xa_id
                                            LEFT JOIN thon_ap ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id
                                            LEFT JOIN dan_toc dtoc ON d.dan_toc_id = dtoc.dan_toc_id
                                            WHERE
                                            lst.ngay_tiem IS NOT NULL
                                            AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) 
                                            {whereLoaiTre}{WHERECSTiemChung}
                                    )  ,
                                    TEMP_BVUVSS AS (
                                         SELECT DISTINCT
                                             d.doi_tuong_2_id   AS doi_tuong_id,
                                             initcap(d.ho_ten) AS ho_ten,
                                             d.ma_doi_tuong,
                                             d.ngay_sinh,
                                             d.gioi_tinh,
                                             initcap(d.ten_me) AS ho_ten_me,
                                             initcap(d.ten_bo) AS ho_ten_bo,
                                             initcap(d.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                             d.dien_thoai_me,
                                             d.dien_thoai_bo,
                                             d.dien_thoai_nguoi_bao_ho,
                                             d.nguoi_cham_soc,
                                             d.dia_chi_dang_ky,
                                             t_dk.tentinh       AS ten_tinh_dang_ky,
                                             h2.tenhuyen        AS ten_huyen_dang_ky,
                                             x2.tenxa           AS ten_xa_dang_ky,
                                             ta2.ten_thon_ap    AS ten_thon_ap_dang_ky,
                                             dtoc.ten_dan_toc,
                                             d.ngay_bvuvss,
                                             d.ngung_theo_doi,d.co_so_id
                                        FROM
                                            doi_tuong_2 d
                                            JOIN TEMP_CO_SO_TIEM_CHUNG cs ON d.CO_SO_ID = cs.COSO_ID AND d.is_active = 0
                                            LEFT JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                            LEFT JOIN huyen h2 ON d.huyen_dang_ky_id = h2.huyen_id
                                            LEFT JOIN xa x2 ON d.xa_dang_ky_id = x2.xa_id
                                            LEFT JOIN thon_ap ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id
                                            LEFT JOIN dan_toc dtoc ON d.dan_toc_id = dtoc.dan_toc_id
                                        WHERE d.ngay_bvuvss IS NOT NULL and d.tre_duoc_bao_ve_uvss = 1
                                          AND trunc(ngay_bvuvss) BETWEEN TO_DATE(:TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY, 'DD/MM/YYYY') 
                                          AND months_between(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'), d.ngay_sinh) <= 36 )
                                         SELECT * FROM  TEMP_DOI_TUONG UNION SELECT * FROM TEMP_BVUVSS
                                     ";

            // Bound as in the first method. TEMP_BVUVSS reuses TU_NGAY and TOI_NGAY for its own
            // date range and age check.
            var param = new DynamicParameters();
            param.Add("P_XA_ID", searchBO.XA_ID);
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            param.Add("P_TINH_ID", searchBO.TINH_ID);
            param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            param.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            var lstData = new List<DanhSachDoiTuongBaoCaoTT34>();
            try
            {
                // The same result class as the dose list is used, so these detail rows and the
                // pivot rows share one type. The query runs synchronously here too.
                lstData = Query<DanhSachDoiTuongBaoCaoTT34>(SQL, param, commandTimeout: 360)
                .ToList();
            }
            catch (Exception e)
            {
                // As in the first method, the exception is written to the console and passed on
                // to the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                throw;
            }
            finally
            {
            }
            return lstData;
        }

        /// <summary>
        /// Returns the facility rows that the other methods join against, including facilities with
        /// no doses, since no dose table is joined. No date, form or age filter is applied in the
        /// text built here.
        /// </summary>
        public async Task<List<DanhSachCoSo>> LayDanhSachCoSoTheoDiaBan_TT34_Mau1_Async(CommonBusiness.BaoCaoSearchBO searchBO, CommonBusiness.UserInfoBO userInfo)
        {
            string sqlCSTiemChung = BuildCSTiemChung(searchBO);

            // The CTE wrapper reselects the facility query unchanged, so the same bound names
            // serve it as in the other methods.
            string SQL = $@" WITH TEMP_CO_SO_TIEM_CHUNG AS ( {sqlCSTiemChung})
                                 SELECT * FROM  TEMP_CO_SO_TIEM_CHUNG";

            var param = new DynamicParameters();
            param.Add("P_XA_ID", searchBO.XA_ID);
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            param.Add("P_TINH_ID", searchBO.TINH_ID);
            param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            param.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            var lstData = new List<DanhSachCoSo>();
            try
            {
                lstData = Query<DanhSachCoSo>(SQL, param, commandTimeout: 360)
                .ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                // A failure is passed on to the caller, so it is not mistaken for an area with
                // no facilities.
                throw;
            }
            finally
            {
            }
            // An empty list here means the facility query matched nothing for the given search
            // values.
            return lstData;
        }
        #endregion

        #region Báo cáo 34 Mẫu 2
        /// <summary>
        /// Same two-stage shape as the first form's dose list, pivoting a different set of columns:
        /// soi_rubella, dpt4 and three vnnb doses.
        /// </summary>
        public async Task<List<DanhSachDoiTuongBaoCaoTT34Mau2>> LayDanhSachMuiTiemTrenDiaBan_TT34_Mau2_Async(CommonBusiness.BaoCaoSearchBO searchBO, CommonBusiness.UserInfoBO userInfo)
        {
            string sqlCSTiemChung = BuildCSTiemChung(searchBO);

            //Lấy cơ sở tiêm chủng
            string WHERECSTiemChung = "";
            // Same LOAI_TY_LE rule as in the first form, again against the alias dt.
            switch (searchBO.LOAI_TY_LE)
            {
                case 1:
                    WHERECSTiemChung += " and dt.co_so_id = lst.CO_SO_ID ";
                    break;
                case 2:
                    WHERECSTiemChung += " and dt.co_so_id != lst.CO_SO_ID ";
                    break;
                default:
                    break;
            }

            // Unlike the first form, no age cap applies for any LOAI_BAO_CAO value.
            string whereLoaiTre = "";
            if (searchBO.LOAI_BAO_CAO == 1)
            {
                whereLoaiTre += " AND lst.HINH_THUC_TIEM_CHUNG  = 1 ";

            }
            else if (searchBO.LOAI_BAO_CAO == 2)
            {
                whereLoaiTre += " AND lst.HINH_THUC_TIEM_CHUNG  = 2 ";
            }
            else
            {
                // The default keeps rows whose form is 1 or 2 and drops any other form value.
                whereLoaiTre += " AND ( lst.HINH_THUC_TIEM_CHUNG = 2 or lst.HINH_THUC_TIEM_CHUNG = 1 )  ";
            }

            // The person step matches the first form. In the pivot, vacxin_2 is joined without the
            // active or tcmr filter, so those checks sit inside the CASE expressions that carry
            // them. Only the antigen table is LEFT JOINed, and a dose with several antigen rows
            // yields several rows that MAX folds back into one date per column. The vnnb columns
            // take their date from the antigen row rather than from the dose row.
            string SQL = $@" WITH TEMP_CO_SO_TIEM_CHUNG AS ( {sqlCSTiemChung})
                                    ,TEMP_DOI_TUONG AS (
                                         SELECT DISTINCT
                                             dt.doi_tuong_2_id   AS doi_tuong_id,
                                             dt.ngay_sinh,
                                             dt.co_so_id
                                         FROM
                                            lich_su_tiem_2 lst
                                            JOIN TEMP_CO_SO_TIEM_CHUNG cs ON LST.CO_SO_ID = cs.COSO_ID
                                            JOIN doi_tuong_2 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id  AND dt.is_active = 0 AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2
                                        WHERE
                                            lst.ngay_tiem IS NOT NULL
                                            AND ( trunc(lst.ngay_tiem) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) 
                                            {whereLoaiTre}{WHERECSTiemChung}  
                                    ),
                                    TEMP_DATA1 AS (
                                    SELECT DOI_TUONG_ID,
                                        MAX(soi_rubella) soi_rubella,
                                        MAX(dpt4) dpt4,
                                        MAX(vnnb_mui_1) vnnb_mui_1,
                                        MAX(vnnb_mui_2) vnnb_mui_2,
                                        MAX(vnnb_mui_3) vnnb_mui_3
                                        FROM (SELECT DISTINCT
                                            lst.doi_tuong_id   AS doi_tuong_id,
                                            lst.co_so_id,
                                            CASE WHEN lst.vacxin_id = 10 AND lskh.KHANG_NGUYEN_ID = 8 AND lskh.STT = 2  AND vx.is_active = 0 AND vx.tcmr = 1 THEN lst.NGAY_TIEM END soi_rubella,
                                            CASE WHEN lst.vacxin_id = 5 AND lskh.STT = 4 THEN lst.NGAY_TIEM END dpt4,
                                            CASE WHEN lskh.khang_nguyen_id = 9  AND lskh.stt = 1  AND vx.is_active = 0 AND vx.tcmr = 1 THEN lskh.NGAY_TIEM END vnnb_mui_1,
                                            CASE WHEN lskh.khang_nguyen_id = 9  AND lskh.stt = 2  AND vx.is_active = 0 AND vx.tcmr = 1 THEN lskh.NGAY_TIEM END vnnb_mui_2,
                                            CASE WHEN lskh.khang_nguyen_id = 9  AND lskh.stt = 3  AND vx.is_active = 0 AND vx.tcmr = 1 THEN lskh.NGAY_TIEM END vnnb_mui_3
                                        FROM
                                            lich_su_tiem_2 lst 
                                            JOIN TEMP_DOI_TUONG dt ON dt.doi_tuong_id = lst.doi_tuong_id AND lst.is_active = 0 AND lst.trang_thai_mui_tiem = 2
                                            JOIN TEMP_CO_SO_TIEM_CHUNG CS ON CS.COSO_ID = LST.CO_SO_ID
                                            JOIN vacxin_2 vx ON lst.vacxin_id = vx.vacxin_id
                                            LEFT JOIN lich_su_tiem_khang_nguyen lskh ON lskh.lich_su_tiem_id = lst.lich_su_tiem_id 
                                        WHERE
                                            lst.ngay_tiem IS NOT NULL
                                            {whereLoaiTre}
                                            {WHERECSTiemChung}
                                            ) P GROUP BY DOI_TUONG_ID
                                        ) 
                                        SELECT * FROM  TEMP_DATA1";

            // Bound exactly as in the first form.
            var param = new DynamicParameters();
            param.Add("P_XA_ID", searchBO.XA_ID);
            param.Add("TU_NGAY", searchBO.TU_NGAY);
            param.Add("TOI_NGAY", searchBO.TOI_NGAY);
            param.Add("P_TINH_ID", searchBO.TINH_ID);
            param.Add("P_HUYEN_ID", searchBO.HUYEN_ID);
            param.Add("P_VUNG_MIEN_ID", searchBO.VUNG_MIEN_ID);
            var lstData = new List<DanhSachDoiTuongBaoCaoTT34Mau2>();
            try
            {
                // Runs synchronously, as no await occurs. The rows map onto the Mau2 class, whose
                // pivot columns differ from the first form's.
                lstData = Query<DanhSachDoiTuongBaoCaoTT34Mau2>(SQL, param, commandTimeout: 360)
                .ToList();
            }
            catch (Exception e)
            {
                // The error is written to the console and passed on to the caller.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                throw;
            }
            finally
            {
            }
            // An empty list means no person had a matching dose in the range, because failures
            // leave through the rethrow above.
            return lstData;
        }
        #endregion
    }
}

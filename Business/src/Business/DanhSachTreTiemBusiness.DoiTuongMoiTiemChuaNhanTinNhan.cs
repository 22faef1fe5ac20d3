/*
 * Builds SQL queries with Dapper to list the danh_sach_tre_tiem rows of a vaccination plan that
 * are active and whose DA_MOI_TIEM is null or 0, together with a phone number to message. The two
 * async methods follow the same steps: fill the IS_ACTIVE and DA_MOI_TIEM literals with
 * AppendFormat, bind the plan, day and vaccine parameters, optionally append a village filter,
 * order by name and run QueryAsync. The first takes phone numbers and remaining message counts
 * from active service registrations. The Covid variant reads the phone from doi_tuong_2_covid and
 * requires a pending tin_nhan_moi_tiem row. The synchronous method opens its own connection and
 * covers a whole plan.
 */
#region Import
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data.Entity;
using Model;
using System.Net.Http;
using log4net;
using Dapper;
using Newtonsoft.Json.Linq;
using Model.TCMR;
using MongoDB.Driver;
using MongoDB.Bson.Serialization;
using Business.CommonBusiness.MongoDB;
using MongoDB.Bson;
using Elasticsearch.Net;

#endregion

namespace Business.Business
{
    /// <summary>
    /// DANH_SACH_TRE_TIEM_Business
    /// </summary>
    public partial class DanhSachTreTiemBusiness : GenericBussiness<Model.TCMR.DANH_SACH_TRE_TIEM>
    {
        /// <summary>
        /// Returns the entries for plan KeHoachTiemId on day ThuTuNgayTiem of that plan. Only
        /// entries whose DOI_TUONG_ID has at least one active registration with messages left and
        /// no past expiry are returned. dsVacxinIds is bound into the vaccine join, and dsThonApIds
        /// optionally narrows by registered village.
        /// </summary>
        public async Task<List<global::Business.CommonBusiness.DoiTuongMoiTiemBO>> GetDanhSachDoiTuongMoiTiemChuaNhanTinNhan(decimal KeHoachTiemId, short ThuTuNgayTiem
            , List<int> dsVacxinIds = null
            , int[] dsThonApIds = null)
        {
            StringBuilder sqlSelect = new StringBuilder();
            // AppendFormat puts (short)0 into both {0} and {1}, so every IS_ACTIVE test compares
            // with 0 and NVL(DA_MOI_TIEM,0) = 0 also keeps null rows. The :name bind variables
            // pass through untouched. TBL_DVDK groups registrations by DOI_TUONG_ID and phone and
            // keeps the highest SO_TIN_NHAN_CON_LAI, so one entry with two phones gives two rows.
            // The inner join on TBL_DVDK drops entries without such a registration. GIO_TIEM maps
            // THOI_GIAN_TIEM 1 to '08:00' and 2 to '13:30', and any other value to null.
            // DS_VACXIN_ID lists the detail's vaccine ids sorted and comma separated, for example
            // "3,7", or -1 when it has none.
            sqlSelect.AppendFormat(@"WITH TBL_DVDK AS
                              (SELECT dvdk.DOI_TUONG_ID,
                                dvdk.DIEN_THOAI_NHAN_TIN,
                                MAX(dvdk.SO_TIN_NHAN_CON_LAI) SO_TIN_NHAN_CON_LAI
                              FROM dich_vu_dang_ky dvdk
                              JOIN dich_vu dv
                              ON dv.DICH_VU_ID             = dvdk.DICH_VU_ID
                              AND dv.IS_ACTIVE             = {0}
                              WHERE dvdk.IS_ACTIVE         = {0}
                              AND dvdk.SO_TIN_NHAN_CON_LAI > 0
                              AND (dvdk.NGAY_HET_HAN      IS NULL
                              OR TRUNC(dvdk.NGAY_HET_HAN) >= TRUNC(sysdate))
                              GROUP BY dvdk.DIEN_THOAI_NHAN_TIN,
                                dvdk.DOI_TUONG_ID
                              )
                            SELECT DISTINCT dstt.DANH_SACH_TRE_TIEM_ID,
                              dstt.DOI_TUONG_ID,
                              dt.MA_DOI_TUONG,
                              dt.HO_TEN,
                              NVL(dt.THON_AP_DANG_KY_ID, -1) THON_AP_ID,
                              dt.NGAY_SINH,
                              dvdk.DIEN_THOAI_NHAN_TIN,
                              NVL(dvdk.SO_TIN_NHAN_CON_LAI, 0) SO_TIN_NHAN_CON_LAI,
                              TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'DD/MM/YYYY') NGAY_TIEM,
                              dstt.NGAY_GIO_HEN_TIEM,
                              dstt.THOI_GIAN_TIEM,
                              TO_CHAR(dstt.THOI_GIAN_MOI_TIEM, 'DD/MM/YYYY HH24:MI') THOI_GIAN_MOI_TIEM,
                              dstt.LOAI_GIO_HEN_TIEM,
                              (
                              CASE
                                WHEN dstt.THOI_GIAN_TIEM = 1
                                THEN '08:00'
                                WHEN dstt.THOI_GIAN_TIEM = 2
                                THEN '13:30'
                              END ) GIO_TIEM,
                              NVL(
                              (SELECT LISTAGG (TO_CHAR (vacxin_id), ',') WITHIN GROUP (
                              ORDER BY vacxin_id)
                              FROM vacxin_2
                              WHERE vacxin_id IN
                                (SELECT vacxin_id
                                FROM danh_sach_vacxin_tiem
                                WHERE ke_hoach_tiem_chi_tiet_id = khtct.ke_hoach_tiem_chi_tiet_id
                                )
                              ), -1) AS DS_VACXIN_ID
                            FROM danh_sach_tre_tiem dstt
                            JOIN ke_hoach_tiem_chi_tiet khtct
                            ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                            AND khtct.IS_ACTIVE               = {0}
                            LEFT JOIN DANH_SACH_VACXIN_TIEM vx
                            ON vx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                            AND (vx.vacxin_id              IN :dsVacxinIds
                            OR vx.vacxin_id                IS NULL)
                            JOIN ke_hoach_tiem kht
                            ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                            AND kht.IS_ACTIVE       = {0}
                            JOIN doi_tuong_2 dt
                            ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                            AND dt.IS_ACTIVE     = {0}
                            JOIN TBL_DVDK dvdk
                            ON dvdk.DOI_TUONG_ID        = dstt.DOI_TUONG_ID
                            WHERE dstt.IS_ACTIVE        = {0}
                            AND kht.KE_HOACH_TIEM_ID    = :keHoachTiemId
                            AND khtct.THU_TU_NGAY_TIEM  = :thuTuNgayTiem
                            AND NVL(dstt.DA_MOI_TIEM,0) = {1}", (short)0, (short)0);

            // The names must match the :dsVacxinIds, :keHoachTiemId and :thuTuNgayTiem
            // placeholders in the SQL text. For IN clauses, Dapper expands a list parameter into
            // one bind value per element.
            var classParams = new DynamicParameters();
            classParams.Add("dsVacxinIds", dsVacxinIds);
            classParams.Add("keHoachTiemId", KeHoachTiemId);
            classParams.Add("thuTuNgayTiem", ThuTuNgayTiem);

            // -1 means "no registered village", which matches THON_AP_ID being NVL(..., -1) in the
            // output. For [-1, 5, 9], rows with a null village or a village in (5, 9) are kept.
            // For [-1], only rows with a null village are kept. For [5, 9], only villages 5 and 9
            // are kept. A null or empty array adds no filter.
            string sThonAps = "";
            if (dsThonApIds != null && dsThonApIds.Length > 0)
            {
                if (dsThonApIds.Contains(-1))
                {
                    var lstId = dsThonApIds.Where(t => t != -1).ToArray();
                    if (lstId.Length > 0)
                    {
                        sThonAps = " And ((dt.thon_ap_dang_ky_id is null) OR (dt.thon_ap_dang_ky_id IN :thonApIds1)) ";
                        // The -1 is stripped before binding, and thonApIds1 is only added on the
                        // branches whose clause references it.
                        classParams.Add("thonApIds1", lstId);
                    }
                    else
                    {
                        sThonAps = "AND dt.thon_ap_dang_ky_id is null ";
                    }
                }
                else
                {
                    sThonAps = " AND dt.thon_ap_dang_ky_id IN :thonApIds1 ";
                    classParams.Add("thonApIds1", dsThonApIds);
                }
            }

            // Appended straight after the last WHERE condition, so the fragment must begin with
            // AND. It must also come before ORDER BY.
            sqlSelect.Append(sThonAps);


            // ORDER BY has to be the final clause, so it is appended after every optional filter.
            sqlSelect.Append(" ORDER BY dt.HO_TEN");

            // Runs the finished text with the collected parameters and materialises the rows into
            // a list of DoiTuongMoiTiemBO.
            return (await QueryAsync<global::Business.CommonBusiness.DoiTuongMoiTiemBO>(sqlSelect.ToString(), classParams, commandType: CommandType.Text)).ToList();
        }

        /// <summary>
        /// This method has the same signature and filters as the method above, with three
        /// differences. Subjects come from doi_tuong_2_covid, and the phone is that table's
        /// SO_DIEN_THOAI. There is no service-registration join, so SO_TIN_NHAN_CON_LAI is not
        /// selected. An entry appears only if it has an active tin_nhan_moi_tiem row with
        /// TRANG_THAI = 0.
        /// </summary>
        public async Task<List<global::Business.CommonBusiness.DoiTuongMoiTiemBO>> Covid_GetDanhSachDoiTuongMoiTiemChuaNhanTinNhan(decimal KeHoachTiemId, short ThuTuNgayTiem
           , List<int> dsVacxinIds = null
           , int[] dsThonApIds = null)
        {
            StringBuilder sqlSelect = new StringBuilder();
            // The placeholders are filled as in the method above, so every IS_ACTIVE test and the
            // DA_MOI_TIEM test compare with 0. DISTINCT collapses identical rows when an entry has
            // several matching tin_nhan_moi_tiem rows, since no column from that table is
            // selected.
            sqlSelect.AppendFormat(@"
                            SELECT DISTINCT dstt.DANH_SACH_TRE_TIEM_ID,
                              dstt.DOI_TUONG_ID,
                              dt.MA_DOI_TUONG,
                              dt.HO_TEN,
                              NVL(dt.THON_AP_DANG_KY_ID, -1) THON_AP_ID,
                              dt.NGAY_SINH,
                              dt.SO_DIEN_THOAI AS DIEN_THOAI_NHAN_TIN,                              
                              TO_CHAR(khtct.NGAY_DU_DINH_TIEM, 'DD/MM/YYYY') NGAY_TIEM,
                              dstt.NGAY_GIO_HEN_TIEM,
                              dstt.THOI_GIAN_TIEM,
                              TO_CHAR(dstt.THOI_GIAN_MOI_TIEM, 'DD/MM/YYYY HH24:MI') THOI_GIAN_MOI_TIEM,
                              dstt.LOAI_GIO_HEN_TIEM,
                              (
                              CASE
                                WHEN dstt.THOI_GIAN_TIEM = 1
                                THEN '08:00'
                                WHEN dstt.THOI_GIAN_TIEM = 2
                                THEN '13:30'
                              END ) GIO_TIEM,
                              NVL(
                              (SELECT LISTAGG (TO_CHAR (vacxin_id), ',') WITHIN GROUP (
                              ORDER BY vacxin_id)
                              FROM vacxin_2
                              WHERE vacxin_id IN
                                (SELECT vacxin_id
                                FROM danh_sach_vacxin_tiem
                                WHERE ke_hoach_tiem_chi_tiet_id = khtct.ke_hoach_tiem_chi_tiet_id
                                )
                              ), -1) AS DS_VACXIN_ID
                            FROM danh_sach_tre_tiem dstt
                            JOIN ke_hoach_tiem_chi_tiet khtct
                            ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                            AND khtct.IS_ACTIVE               = {0}
                            LEFT JOIN DANH_SACH_VACXIN_TIEM vx
                            ON vx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                            AND (vx.vacxin_id              IN :dsVacxinIds
                            OR vx.vacxin_id                IS NULL)
                            JOIN ke_hoach_tiem kht
                            ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                            AND kht.IS_ACTIVE       = {0}
                            JOIN doi_tuong_2_covid dt
                            ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID
                            AND dt.IS_ACTIVE     = {0}
                            JOIN tin_nhan_moi_tiem tnmt ON tnmt.danh_sach_tre_tiem_id = dstt.danh_sach_tre_tiem_id AND tnmt.TRANG_THAI = 0 and tnmt.is_active = {0}
                            WHERE dstt.IS_ACTIVE        = {0}
                            AND kht.KE_HOACH_TIEM_ID    = :keHoachTiemId
                            AND khtct.THU_TU_NGAY_TIEM  = :thuTuNgayTiem
                            AND NVL(dstt.DA_MOI_TIEM,0) = {1}", (short)0, (short)0);

            // These three placeholders are always bound. thonApIds1 is added below only when the
            // village clause needs it.
            var classParams = new DynamicParameters();
            classParams.Add("dsVacxinIds", dsVacxinIds);
            classParams.Add("keHoachTiemId", KeHoachTiemId);
            classParams.Add("thuTuNgayTiem", ThuTuNgayTiem);

            // The village filter uses the same -1 convention as the method above and matches on
            // doi_tuong_2_covid.thon_ap_dang_ky_id.
            string sThonAps = "";
            if (dsThonApIds != null && dsThonApIds.Length > 0)
            {
                if (dsThonApIds.Contains(-1))
                {
                    var lstId = dsThonApIds.Where(t => t != -1).ToArray();
                    if (lstId.Length > 0)
                    {
                        sThonAps = " And ((dt.thon_ap_dang_ky_id is null) OR (dt.thon_ap_dang_ky_id IN :thonApIds1)) ";
                        classParams.Add("thonApIds1", lstId);
                    }
                    else
                    {
                        sThonAps = "AND dt.thon_ap_dang_ky_id is null ";
                    }
                }
                else
                {
                    sThonAps = " AND dt.thon_ap_dang_ky_id IN :thonApIds1 ";
                    classParams.Add("thonApIds1", dsThonApIds);
                }
            }

            // The filter text starts with AND and is placed after the DA_MOI_TIEM condition and
            // before ORDER BY.
            sqlSelect.Append(sThonAps);


            sqlSelect.Append(" ORDER BY dt.HO_TEN");

            // Returns the rows as a list ordered by HO_TEN.
            return (await QueryAsync<global::Business.CommonBusiness.DoiTuongMoiTiemBO>(sqlSelect.ToString(), classParams, commandType: CommandType.Text)).ToList();
        }

        /// <summary>
        /// Synchronous lookup over every day of plan KeHoachTiemId, with no day, vaccine or village
        /// filter. It returns each active entry whose DA_MOI_TIEM is null or 0, paired with the
        /// phone of an active registration that has messages left. The active flags are written as
        /// literal 0 in the text rather than formatted in.
        /// </summary>
        public List<global::Business.CommonBusiness.DoiTuongMoiTiemBO> GetDsDoiTuongDkdvTrongKeHoach(decimal KeHoachTiemId)
        {
            // ngay_du_dinh_tiem is aliased as ngay_gio_hen_tiem so Dapper maps the planned date
            // into that property of DoiTuongMoiTiemBO. The registration join is not grouped, so an
            // entry appears once per distinct phone it has registered.
            string sql = "select distinct dstt.danh_sach_tre_tiem_id ,\r\n" +
                "                                    dvdk.dien_thoai_nhan_tin,  kct.ngay_du_dinh_tiem as ngay_gio_hen_tiem\r\n" +
                "                           from danh_sach_tre_tiem dstt\r\n                           join ke_hoach_tiem_chi_tiet kct on dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id and kct.is_active = 0\r\n" +
                "                           join dich_vu_dang_ky dvdk on dstt.doi_tuong_id  = dvdk.doi_tuong_id\r\n" +
                "                           and dvdk.is_active   = 0\r\n" +
                "                           and dvdk.so_tin_nhan_con_lai > 0\r\n" +
                "                           and (dvdk.ngay_het_han      is null\r\n" +
                "                               or trunc(dvdk.ngay_het_han) >= sysdate)\r\n" +
                "                           where dstt.is_active     = 0\r\n" +
                "                           and (dstt.da_moi_tiem   is null or dstt.da_moi_tiem      = 0)\r\n" +
                "                           and kct.ke_hoach_tiem_id = :keHoachTiemId";

            // The using block disposes the connection even if the query throws.
            using (IDbConnection db = GetDbConnection())
            {
                db.Open();
                var classParams = new DynamicParameters();
                classParams.Add("keHoachTiemId", KeHoachTiemId);
                // With buffered: true, Dapper reads every row into memory before returning, so the
                // list is complete before the connection is closed.
                var list = db.Query<global::Business.CommonBusiness.DoiTuongMoiTiemBO>(sql, classParams, buffered: true).ToList();
                db.Close();
                return list;
            }
        }
    }
}

/*
 * Reads vaccination history rows (LICH_SU_TIEM_2) for one subject, plan or vaccine, and manages
 * the staging table lich_su_tiem_cv_sync_hssk that holds records waiting to be sent onward. Two
 * lookups filter the entity set `All` with LINQ; the rest run parameterised SQL through the
 * inherited Dapper-style `Query`/`Execute` helpers. UpdateDuLieuKhongThucHienTiem writes
 * THUC_HIEN_TIEM rows through `context.Database` inside one transaction. The staging methods fit
 * together: one of the two batch readers picks rows to send, GetLichSuTiemImportById fetches a
 * single staged row, and DeleteLstImportDongBoHssk removes staged rows by history id.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.Business
{
    public partial class LichSuTiem2Business: GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Returns every history row for the given plan and subject whose IS_ACTIVE equals the
        /// DANG_HOAT_DONG constant. It gives an empty list, not null, when nothing matches.
        /// </summary>
        public List<LICH_SU_TIEM_2> GetDsLichSuTiemByKeHoachVaDoiTuong(decimal keHoachTiemId, decimal doiTuongId)
        {
            return All.Where(o => o.IS_ACTIVE == (int)TcmrConstant.TrangThaiHoatDong.DANG_HOAT_DONG
                                    && o.KE_HOACH_TIEM_ID == keHoachTiemId
                                    && o.DOI_TUONG_ID == doiTuongId).ToList();
        }

        /// <summary>
        /// Uses the same filter as GetDsLichSuTiemByKeHoachVaDoiTuong but takes only one row. With
        /// no ordering, which row comes back is not defined when several match. It returns null
        /// when none match.
        /// </summary>
        public LICH_SU_TIEM_2 GetCurrentLstByKeHoachAndDoiTuong(decimal keHoachTiemId, decimal doiTuongId)
        {
            return All.Where(o => o.IS_ACTIVE == (int)TcmrConstant.TrangThaiHoatDong.DANG_HOAT_DONG
                                    && o.KE_HOACH_TIEM_ID == keHoachTiemId
                                    && o.DOI_TUONG_ID == doiTuongId).FirstOrDefault();
        }

        /// <summary>
        /// COUNT(*) always returns exactly one row, so FirstOrDefault yields the count and is 0
        /// when the subject has no matching rows. Only rows with trang_thai_mui_tiem 2 or 3 and a
        /// non-null SO_MUI_UV are counted.
        /// </summary>
        public int CountSoMuiUvDaTiem(decimal doiTuongId)
        {
            string query = @"SELECT COUNT(*) FROM LICH_SU_TIEM_2 WHERE IS_ACTIVE = 0 AND DOI_TUONG_ID = :doiTuongId AND  trang_thai_mui_tiem IN (2,3) and SO_MUI_UV is not null";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doiTuongId", doiTuongId);
            return Query<int>(query, dynamicParameters, commandType: CommandType.Text).FirstOrDefault();
        }

        /// <summary>
        /// Returns one CO_SO_ID per matching row, so duplicates are kept and nulls may appear. If
        /// doiTuongId is null, the SQL comparison `= NULL` is never true and the list is empty.
        /// </summary>
        public List<decimal?> LayCoSoIdChoDoiTuongThucHienTiem4Buoc(decimal? doiTuongId)
        {
            string query = @"SELECT l.CO_SO_ID FROM LICH_SU_TIEM_2 l WHERE l.IS_ACTIVE = 0 AND l.DOI_TUONG_ID =:doiTuongId AND l.KE_HOACH_TIEM_ID IS NOT NULL";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doiTuongId", doiTuongId);
            return Query<decimal?>(query, dynamicParameters, commandType: CommandType.Text).ToList();
        }

        /// <summary>
        /// The user and subject tables are inner-joined, and all three tables must have IS_ACTIVE =
        /// 0. A history row whose creator or subject is missing or inactive is therefore not found.
        /// NGAY_NHAP_LICH_SU comes back as text formatted by TO_CHAR, for example 05/03/2021 14:07.
        /// </summary>
        public ThongTinLichSuTiemModel GetNgayTaoLichSuTiemByMaDoiTuong(string maDoiTuong, int vacXinId, short thuTuMuiTiem)
        {
            string query = @"SELECT dmnd.TENDANGNHAP TEN_DANG_NHAP,
                              TO_CHAR(lst.NGAY_TAO, 'DD/MM/YYYY HH24:MI') NGAY_NHAP_LICH_SU
                            FROM LICH_SU_TIEM_2 lst
                            JOIN DOI_TUONG_2 dt
                            ON lst.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                            JOIN DM_NGUOIDUNG dmnd
                            ON lst.NGUOI_TAO        = dmnd.DM_NGUOIDUNG_ID
                            WHERE lst.IS_ACTIVE     = 0
                            AND dt.IS_ACTIVE        = 0
                            AND dmnd.IS_ACTIVE      = 0
                            AND dt.MA_DOI_TUONG     = :maDoiTuong
                            AND lst.VACXIN_ID       = :vacXinId
                            AND lst.THU_TU_MUI_TIEM = :thuTuMuiTiem";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("maDoiTuong", maDoiTuong);
            dynamicParameters.Add("vacXinId", vacXinId);
            dynamicParameters.Add("thuTuMuiTiem", thuTuMuiTiem);
            // If several rows match the code, vaccine and dose order, the first one the database
            // returns is used.
            var data = Query<ThongTinLichSuTiemModel>(query, dynamicParameters, commandType: CommandType.Text).FirstOrDefault();
            // Callers never get null. When nothing is found they get an empty model with default
            // property values.
            if (data == null)
            {
                data = new ThongTinLichSuTiemModel();
            }
            return data;
        }

        /// <summary>
        /// Creates missing THUC_HIEN_TIEM rows for history rows that have a plan (KE_HOACH_TIEM_ID)
        /// and TRANG_THAI_MUI_TIEM = 2. It runs in two steps: first pick the subjects, then insert
        /// per subject. Each call handles at most 100 history rows, so a large backlog needs
        /// repeated calls.
        /// </summary>
        public void UpdateDuLieuKhongThucHienTiem()
        {
            // Oracle applies ROWNUM before ORDER BY here. The 100-row cap is taken from whichever
            // rows qualify first, and only those rows are then made distinct and sorted.
            string queryDtId = @"select distinct lst.doi_tuong_id
                                                        from LICH_SU_TIEM_2 lst
                                                        where lst.is_active = 0 and lst.TRANG_THAI_MUI_TIEM = 2 
                                                        and lst.KE_HOACH_TIEM_ID is not null and lst.doi_tuong_id is not null
                                                        and not exists (select * from thuc_hien_tiem tht where tht.doi_tuong_id = lst.doi_tuong_id and tht.ke_hoach_tiem_id = lst.ke_hoach_tiem_id)
                                                        and ROWNUM <= 100 
                                                        order by lst.doi_tuong_id desc";
            var lstId = Query<decimal>(queryDtId, null, commandType: CommandType.Text).ToList();
            // An empty selection skips the transaction entirely.
            if (lstId != null && lstId.Count() > 0)
            {
                // All inserts for the batch share one transaction, so they are either all
                // committed together or all rolled back together.
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        // For one subject, this groups its qualifying rows by plan and inserts one
                        // THUC_HIEN_TIEM row per plan with the fixed values 1, 1, 1 and IS_ACTIVE
                        // 0. Example: if a subject has three qualifying rows under plan 10 and one
                        // under plan 12, exactly two rows are inserted. The NOT EXISTS check
                        // inside the insert skips any subject-plan pair that already has a
                        // THUC_HIEN_TIEM row, so repeated runs do not duplicate pairs.
                        string queryInsert = @" INSERT
                                                INTO THUC_HIEN_TIEM
                                                  ( DOI_TUONG_ID,
                                                  KE_HOACH_TIEM_ID,
                                                  SO_MUI_DA_TIEM, 
                                                  SO_MUI_DA_CAP_NHAT_TRANG_THAI,
                                                  HOAN_THANH_TIEM, 
                                                  IS_ACTIVE
                                                  )
                                                SELECT  lst1.doi_tuong_id  AS DOI_TUONG_ID,
                                                        lst1.KE_HOACH_TIEM_ID as ke_hoach_tiem_id
                                                        , 1 as SO_MUI_DA_TIEM
                                                        , 1 as SO_MUI_DA_CAP_NHAT_TRANG_THAI
                                                        , 1 as HOAN_THANH_TIEM
                                                        , 0
                                                   from (
                                                          select lst.ke_hoach_tiem_id, lst.doi_tuong_id, count(*) as so_mui_da_tiem
                                                          from LICH_SU_TIEM_2 lst
                                                          where lst.is_active =0 and lst.TRANG_THAI_MUI_TIEM = 2 
                                                          and lst.doi_tuong_id =:pDOI_TUONG_ID
                                                          and lst.KE_HOACH_TIEM_ID is not null 
                                                          and not exists (select * from thuc_hien_tiem tht where tht.doi_tuong_id = lst.doi_tuong_id and tht.ke_hoach_tiem_id = lst.ke_hoach_tiem_id)
                                                          group by lst.ke_hoach_tiem_id, lst.doi_tuong_id
                                                          ) lst1";
                        // One parameter list is reused across the loop. It is cleared each time so
                        // that only the current subject id is bound to :pDOI_TUONG_ID.
                        List<Oracle.ManagedDataAccess.Client.OracleParameter> lstOraParameter = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();

                        foreach (var i in lstId)
                        {
                            lstOraParameter.Clear();
                            lstOraParameter.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pDOI_TUONG_ID", i));
                            context.Database.ExecuteSqlCommand(queryInsert, lstOraParameter.ToArray());
                        }
                        // The commit is reached only after every subject's insert has succeeded.
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        // Any exception undoes every insert made in this call. The method then
                        // returns without rethrowing, so the caller cannot tell a failed run from
                        // one that had nothing to do.
                        transaction.Rollback();
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Returns all columns of every row for the subject with is_active = 0, whatever the dose
        /// status, in no set order.
        /// </summary>
        public List<LICH_SU_TIEM_2> GetDsLichSuTiemByDoiTuongId(decimal doiTuongId)
        {
            string query = $@"
                        SELECT
                            *
                        FROM
                            lich_su_tiem_2
                        WHERE
                            doi_tuong_id = :doiTuongId
                            AND is_active = 0
                        ";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doiTuongId", doiTuongId);
            var data = Query<LICH_SU_TIEM_2>(query, dynamicParameters, commandType: CommandType.Text).ToList();
            return data;
        }

        /// <summary>
        /// Lists the subject's rows with trang_thai_mui_tiem = 2 whose vaccine has covid = 1. The
        /// column aliases are the names matched to LichSuTiem2BO properties. Because both joins are
        /// inner joins, a row whose vaccine or facility id has no match in vacxin_2 or
        /// cosotiemchung is left out.
        /// </summary>
        public List<LichSuTiem2BO> GetDsLichSuTiemVacXinByDoiTuongId(decimal doiTuongId)
        {
            string query = $@"
                        SELECT
                            vx.vacxin_id    vacxin_id,
                            vx.TEN_VACXIN   VACXIN_NAME,
                            lst.ngay_tiem   ngay_tiem,
                            lst.lo_vacxin   ten_lo_vac_xin,
                            cs.tencoso      DIA_DIEM_TIEM
                        FROM
                            lich_su_tiem_2 lst
                        JOIN vacxin_2 vx on lst.vacxin_id = vx.vacxin_id
                        join cosotiemchung cs on lst.co_so_id = cs.coso_id
                        WHERE
                            lst.doi_tuong_id = :doiTuongId
                            AND lst.is_active = 0
                            and lst.trang_thai_mui_tiem = 2
                            and vx.covid = 1
                        ";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doiTuongId", doiTuongId);
            var data = Query<LichSuTiem2BO>(query, dynamicParameters, commandType: CommandType.Text).ToList();
            return data;
        }

        /// <summary>
        /// Finds the subject's row for this vaccine with thu_tu_mui_tiem = 1 and
        /// trang_thai_mui_tiem = 2. It returns null if there is none, and an arbitrary one if
        /// several exist.
        /// </summary>
        public LICH_SU_TIEM_2 GetMui1(decimal doiTuongId, int vacxinId)
        {
            string query = $@"
                        SELECT
                            *
                        FROM
                            lich_su_tiem_2
                        WHERE
                            doi_tuong_id = :doiTuongId
                            AND is_active = 0
                            and thu_tu_mui_tiem = 1
                            and trang_thai_mui_tiem = 2
                            and vacxin_id = :vacxinId
                        ";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doiTuongId", doiTuongId);
            dynamicParameters.Add("vacxinId", vacxinId);
            var data = Query<LICH_SU_TIEM_2>(query, dynamicParameters, commandType: CommandType.Text).FirstOrDefault();
            return data;
        }

        /// <summary>
        /// Works like GetMui1 but with thu_tu_mui_tiem = 2.
        /// </summary>
        public LICH_SU_TIEM_2 GetMui2(decimal doiTuongId, int vacxinId)
        {
            string query = $@"
                        SELECT
                            *
                        FROM
                            lich_su_tiem_2
                        WHERE
                            doi_tuong_id = :doiTuongId
                            AND is_active = 0
                            and thu_tu_mui_tiem = 2
                            and trang_thai_mui_tiem = 2
                            and vacxin_id = :vacxinId
                        ";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doiTuongId", doiTuongId);
            dynamicParameters.Add("vacxinId", vacxinId);
            var data = Query<LICH_SU_TIEM_2>(query, dynamicParameters, commandType: CommandType.Text).FirstOrDefault();
            return data;
        }

        /// <summary>
        /// Rows come back unordered. The vaccine must also have is_active = 0, otherwise its
        /// history rows are dropped by the join filter.
        /// </summary>
        public List<LichSuTiem2BO> GetDsLichSuTiemByDoiTuongId2(decimal doiTuongId)
        {
            string query = $@"
                        SELECT
                            l.doi_tuong_id,
                            l.ngay_tiem,
                            v.ten_vacxin,
                            l.vacxin_id
                        FROM
                            lich_su_tiem_2 l
                            join vacxin_2 v on l.vacxin_id = v.vacxin_id
                        WHERE
                            l.is_active = 0
                            and l.trang_thai_mui_tiem = 2
                            and v.is_active = 0
                            and l.doi_tuong_id = :doiTuongId
                        ";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doiTuongId", doiTuongId);
            var data = Query<LichSuTiem2BO>(query, dynamicParameters, commandType: CommandType.Text).ToList();
            return data;
        }

        /// <summary>
        /// The comparison ignores case because both sides are lowered, and it only looks among rows
        /// with phan_ung_cha_id = 5. When several descriptions match, the first id returned is
        /// used. Null means no match.
        /// </summary>
        public string covidGetPhanUngSauTiemIDByMoTa(string moTa)
        {
            string query = "select phan_ung_sau_tiem_id from phan_ung_sau_tiem where lower(mo_ta) = lower(:moTa) and phan_ung_cha_id = 5";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("moTa", moTa);
            var listIds = Query<string>(query, dynamicParameters, commandType: CommandType.Text).ToList();
            if (listIds.Count > 0)
            {
                return listIds.First();
            }
            return null;
        }
        /// <summary>
        /// This overload adds a vaccine filter to GetDsLichSuTiemByDoiTuongId2 and sorts the
        /// results by ngay_tiem, earliest first.
        /// </summary>
        public List<LichSuTiem2BO> GetDsLichSuTiemByDoiTuongId2(decimal doiTuongId, decimal vacxinId)
        {
            string query = $@"
                        SELECT
                            l.doi_tuong_id,
                            l.ngay_tiem,
                            v.ten_vacxin,
                            l.vacxin_id
                        FROM
                            lich_su_tiem_2 l
                            join vacxin_2 v on l.vacxin_id = v.vacxin_id
                        WHERE
                            l.is_active = 0
                            and l.trang_thai_mui_tiem = 2
                            and v.is_active = 0
                            and l.doi_tuong_id = :doiTuongId
                            and l.vacxin_id = :vacxinId
                        order by
                            l.ngay_tiem
                        ";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("doiTuongId", doiTuongId);
            dynamicParameters.Add("vacxinId", vacxinId);
            var data = Query<LichSuTiem2BO>(query, dynamicParameters, commandType: CommandType.Text).ToList();
            return data;
        }

        /// <summary>
        /// Picks a batch from a single day: the earliest calendar day (trunc of ngay_tiem) that
        /// still has rows with so_lan_gui below 5. Within that day, RANK ordered by co_so_id gives
        /// 1 to every row sharing the smallest facility id, so the batch covers one facility.
        /// Example: pending rows on that day with co_so_id 7, 7 and 9 rank 1, 1 and 3, so the two
        /// rows for facility 7 are returned. ROWNUM &lt; 100 caps the result at 99 rows.
        /// </summary>
        public List<LICH_SU_TIEM_CV_SYNC_HSSK> GetLichSuTiemImportToSyncHssk()
        {
            string query = $@"
                        SELECT *
                            FROM
                              (SELECT lich_su_tiem_2_id,
                                doi_tuong_2_id ,
                                co_so_id,
                                ngay_tiem,
                                so_lan_gui,
                                RANK() OVER( PARTITION BY trunc(ngay_tiem) ORDER BY co_so_id ) AS my_rank
                              FROM lich_su_tiem_cv_sync_hssk
                              WHERE trunc(ngay_tiem) =
                                ( SELECT MIN(trunc(ngay_tiem)) FROM lich_su_tiem_cv_sync_hssk WHERE so_lan_gui < 5
                                )
                              AND so_lan_gui < 5
                              )
                            WHERE my_rank = 1 and ROWNUM < 100
                        ";
            var data = Query<LICH_SU_TIEM_CV_SYNC_HSSK>(query, null, commandType: CommandType.Text).ToList();
            return data;
        }

        /// <summary>
        /// Unlike the single-day reader, this one spans all days. It sorts pending staged rows
        /// (so_lan_gui below 5) by ngay_tiem in the inner query, so the outer ROWNUM &lt; 100 keeps
        /// the 99 earliest. Rows are dropped when the subject has no hssk_id, or when the subject
        /// or the history row is not IS_ACTIVE = 0. The aliases match the property names of
        /// LichSuTiemImportSyncHssk.
        /// </summary>
        public List<CommonBusiness.EHealth.LichSuTiemImportSyncHssk> GetLichSuTiemImportToSyncHssk2()
        {
            string query = $@"
                        SELECT
                            *
                        FROM
                            (
                                SELECT
                                    lst.lich_su_tiem_2_id   AS lich_su_tiem_id,
                                    dt.hssk_id              AS patientid,
                                    cs.ma_cskcb             AS healthfacilitiesid,
                                    lst2.thu_tu_mui_tiem    AS injectionnumber,
                                    lst.ngay_tiem           AS ngaytiem,
                                    vx.vacxin_id            AS vaccineid,
                                    vx.ten_thuong_mai       AS vaccinenamevi,
                                    lst2.lo_vacxin          AS batchnumber,
                                    lst.so_lan_gui          AS so_lan_gui
                                FROM
                                    lich_su_tiem_cv_sync_hssk lst
                                    JOIN doi_tuong_2_covid dt ON dt.doi_tuong_2_id = lst.doi_tuong_2_id
                                    JOIN cosotiemchung cs ON cs.coso_id = lst.co_so_id
                                    JOIN lich_su_tiem_2 lst2 ON lst2.lich_su_tiem_id = lst.lich_su_tiem_2_id
                                    JOIN vacxin_2 vx ON lst2.vacxin_id = vx.vacxin_id
                                WHERE
                                    so_lan_gui < 5
                                    AND dt.hssk_id IS NOT NULL
                                    and lst2.is_active = 0
                                    and dt.is_active = 0
                                ORDER BY
                                    lst.ngay_tiem
                            )
                        WHERE
                            ROWNUM < 100
                        ";
            var data = Query<CommonBusiness.EHealth.LichSuTiemImportSyncHssk>(query, null, commandType: CommandType.Text).ToList();
            return data;
        }

        /// <summary>
        /// Returns the staged row for this history id, or null if it is no longer staged, for
        /// example after DeleteLstImportDongBoHssk has removed it.
        /// </summary>
        public LICH_SU_TIEM_CV_SYNC_HSSK GetLichSuTiemImportById(decimal lichSuTiemId)
        {
            string query = $@"
                        SELECT *
                        FROM lich_su_tiem_cv_sync_hssk
                        where lich_su_tiem_2_id = :lichSuTiemId
                        ";
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("lichSuTiemId", lichSuTiemId);
            var data = Query<LICH_SU_TIEM_CV_SYNC_HSSK>(query, dynamicParameters, commandType: CommandType.Text).FirstOrDefault();
            return data;
        }

        public bool DeleteLstImportDongBoHssk(List<decimal> dsLstId)
        {
            try
            {
                // Dapper expands a list bound to `in :dsLstId` into one parameter per element, so
                // every id in dsLstId is matched.
                string query = $@"
                       delete from lich_su_tiem_cv_sync_hssk where lich_su_tiem_2_id in :dsLstId
                        ";
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("dsLstId", dsLstId);
                Execute(query, dynamicParameters, commandType: CommandType.Text);
                return true;
            }
            catch
            {
                // Any database error is reported only as false. The exception is not rethrown, and
                // nothing that was deleted before the failure is undone here.
                return false;
            }
        }
    }
}

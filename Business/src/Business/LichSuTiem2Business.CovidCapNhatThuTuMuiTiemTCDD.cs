/*
 * Recomputes one subject's derived data from LICH_SU_TIEM_2 and rewrites the flags stored on the
 * subject row. The Covid method does this in order: it renumbers records per vaccine, then
 * rebuilds LICH_SU_TIEM_KHANG_NGUYEN, LICH_SU_IPV and LICH_SU_DPT_VGB_HIB by delete-then-insert,
 * then recomputes the NGAY_DU_MUI_BAI_LIET fields. Last, it decides TIEM_CHUNG_DAY_DU from the
 * freshly rebuilt KHANG_NGUYEN rows, so that check must stay after the rebuild. KiemTraTCDD runs
 * the same TIEM_CHUNG_DAY_DU check against DOI_TUONG_2, using whatever the KHANG_NGUYEN table
 * already holds. Both then call a marking method and an Elasticsearch sync whose failures are
 * ignored, and a third method deletes the subject's rows from a sync table.
 */
using AutoMapper;
using Business.Business.Elasticsearch;
using Dapper;
using Model.TCMR;
using Nest;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Rebuilds every derived table and flag for one subject id in a fixed order: per-vaccine
        /// numbering, the LICH_SU_TIEM_KHANG_NGUYEN rows, the IPV and DPT-VGB-HiB tables, the
        /// NGAY_DU_MUI_BAI_LIET fields, and then the TIEM_CHUNG_DAY_DU fields. The last step reads
        /// the rebuilt KHANG_NGUYEN rows, so it must come after them. Each rebuild deletes the
        /// subject's rows before inserting, so rows from an earlier run never remain beside new
        /// ones.
        /// </summary>
        public async Task CovidCapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD(decimal doiTuongId)
        {
            try
            {
                // Every statement except the TIEM_CHUNG_DAY_DU lookup goes through this one
                // connection; that lookup runs through the `context` object instead.
                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();
                    // Sets thu_tu_mui_tiem on each active record with trang_thai_mui_tiem 2 or 3
                    // to its RANK within the same subject and vaccine, ordered by ngay_tiem. RANK
                    // gives equal dates the same number and then skips, so dates D1, D1, D2 are
                    // numbered 1, 1, 3. Oracle sorts NULL dates last in ascending order, so
                    // undated records get the highest numbers. Records outside the outer WHERE
                    // keep their old value because the UPDATE never touches them.
                    var strUpdateThuTu = @"UPDATE lich_su_tiem_2 l
                                        SET l.thu_tu_mui_tiem =
                                                (SELECT r.stt
                                                    FROM (SELECT RANK ()
                                                                OVER (PARTITION BY ls2.doi_tuong_id, ls2.vacxin_id
                                                                    ORDER BY ls2.ngay_tiem)
                                                                    AS stt,
                                                                ls2.lich_su_tiem_id as lst_id
                                                            FROM lich_su_tiem_2 ls2
                                                        WHERE     ls2.trang_thai_mui_tiem IN (2, 3)
                                                                AND ls2.doi_tuong_id = :doiTuongId1
                                                                AND ls2.is_active = 0) r
                                                WHERE r.lst_id = l.lich_su_tiem_id)
                                        WHERE     l.is_active = 0
                                            AND l.doi_tuong_id = :doiTuongId2
                                            AND l.trang_thai_mui_tiem IN (2, 3)";

                    // Each placeholder gets its own named parameter with the same id: one for the
                    // inner ranking query and one for the outer row filter.
                    var param = new DynamicParameters();
                    param.Add("doiTuongId1", doiTuongId);
                    param.Add("doiTuongId2", doiTuongId);
                    await connection.ExecuteAsync(strUpdateThuTu, param);

                    // Clears the subject's LICH_SU_TIEM_KHANG_NGUYEN rows so the insert below
                    // rebuilds them from scratch instead of adding rows next to old ones.
                    string strSql =
                     @"DELETE FROM LICH_SU_TIEM_KHANG_NGUYEN
                                    WHERE DOI_TUONG_ID = :doiTuongId1";
                    var parameters = new DynamicParameters();
                    parameters.Add("doiTuongId1", doiTuongId);
                    await connection.ExecuteAsync(strSql, parameters);

                    // Produces one row for each pair of a record and an active VACXIN_KHANG_NGUYEN
                    // mapping of its vaccine, so a record whose vaccine maps to three
                    // KHANG_NGUYEN_ID values yields three rows. Only trang_thai_mui_tiem 2 with a
                    // non-null NGAY_TIEM counts here, unlike the 2-or-3 numbering above. STT ranks
                    // rows within each KHANG_NGUYEN_ID by date, with LICH_SU_TIEM_ID breaking
                    // ties: ids 10 and 12 on D1 and id 11 on D2 give 1, 2, 3. STT_VGB restarts
                    // that numbering for each VGBSS_24H value.
                    strSql =
                        @"INSERT INTO LICH_SU_TIEM_KHANG_NGUYEN (DOI_TUONG_ID,
                                                                    LICH_SU_TIEM_ID,
                                                                    VGBSS_24H,
                                                                    KHANG_NGUYEN_ID,
                                                                    STT,
                                                                    STT_VGB,
                                                                    NGAY_TIEM)
                                    SELECT :doiTuongId1 AS DOI_TUONG_ID,
                                        lst.LICH_SU_TIEM_ID AS LICH_SU_TIEM_ID,
                                        lst.VGBSS_24H AS VGBSS_24H,
                                        kn.KHANG_NGUYEN_ID AS KHANG_NGUYEN_ID,
                                        RANK ()
                                        OVER (PARTITION BY kn.KHANG_NGUYEN_ID
                                                ORDER BY lst.NGAY_TIEM, lst.LICH_SU_TIEM_ID ASC)
                                            AS STT,
                                        RANK ()
                                        OVER (PARTITION BY kn.KHANG_NGUYEN_ID, lst.VGBSS_24H
                                                ORDER BY lst.NGAY_TIEM, lst.LICH_SU_TIEM_ID ASC)
                                            AS STT_VGB,
                                        lst.NGAY_TIEM
                                    FROM LICH_SU_TIEM_2 lst, VACXIN_KHANG_NGUYEN kn
                                    WHERE     lst.DOI_TUONG_ID = :doiTuongId2
                                        AND lst.TRANG_THAI_MUI_TIEM = 2
                                        AND lst.VACXIN_ID = kn.VACXIN_ID
                                        AND lst.IS_ACTIVE = 0
                                        AND kn.IS_ACTIVE = 0
                                        AND lst.NGAY_TIEM IS NOT NULL
                                ORDER BY kn.KHANG_NGUYEN_ID ASC, lst.NGAY_TIEM ASC";
                    // Both names carry the same id: one fills the constant DOI_TUONG_ID column and
                    // the other filters LICH_SU_TIEM_2.
                    var parameters_tuong_tac = new DynamicParameters();
                    parameters_tuong_tac.Add("doiTuongId1", doiTuongId);
                    parameters_tuong_tac.Add("doiTuongId2", doiTuongId);
                    await connection.ExecuteAsync(strSql, parameters_tuong_tac);


                    // Lich su tiem IPV
                    string strSqlIPV = "DELETE FROM LICH_SU_IPV WHERE DOI_TUONG_ID = :DoiTuongId";
                    // Removes the subject's LICH_SU_IPV rows before they are rebuilt below.
                    await connection.ExecuteAsync(strSqlIPV, new { DoiTuongId = doiTuongId });

                    // Copies every active trang_thai_mui_tiem 2 record whose vaccine has ipv = 1,
                    // ranked per subject by date and then by id, so records of different ipv
                    // vaccines share one sequence. The inner join on DOI_TUONG_2_COVID supplies
                    // tinh_dang_ky_id, huyen_dang_ky_id and xa_dang_ky_id. Because of that join,
                    // nothing is inserted unless the subject row exists there with is_active = 0.
                    strSqlIPV = @"INSERT INTO lich_su_ipv (doi_tuong_id,
                                                                         lich_su_tiem_id,
                                                                         vacxin_id,
                                                                         ngay_tiem,
                                                                         tinh_dang_ky_id,
                                                                         huyen_dang_ky_id,
                                                                         xa_dang_ky_id,
                                                                         thu_tu_mui_tiem)
                                                   SELECT l.doi_tuong_id,
                                                          l.lich_su_tiem_id,
                                                          l.vacxin_id,
                                                          l.ngay_tiem,
                                                          d.tinh_dang_ky_id,
                                                          d.huyen_dang_ky_id,
                                                          d.xa_dang_ky_id,
                                                          RANK ()
                                                          OVER (PARTITION BY l.doi_tuong_id
                                                                ORDER BY l.ngay_tiem, l.lich_su_tiem_id ASC)
                                                             AS thu_tu_mui_tiem
                                                     FROM doi_tuong_2_covid d
                                                          JOIN lich_su_tiem_2 l ON d.doi_tuong_2_id = l.doi_tuong_id and l.TRANG_THAI_MUI_TIEM = 2
                                                          JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                                    WHERE     v.ipv = 1
                                                          AND d.is_active = 0
                                                          AND l.is_active = 0
                                                          AND l.doi_tuong_id = :DoiTuongId";
                    await connection.ExecuteAsync(strSqlIPV, new { DoiTuongId = doiTuongId });

                    // Resets both fields first so that a subject who no longer qualifies ends with
                    // NULL and 0; the conditional update below writes only when a qualifying date
                    // exists.
                    var strSqlKtraGanMũi = @"UPDATE DOI_TUONG_2_COVID
                                            SET NGAY_DU_MUI_BAI_LIET = NULL, DU_MUI_BAI_LIET = 0
                                            WHERE DOI_TUONG_2_ID = :doiTuongId1";
                    var parameters5 = new DynamicParameters();
                    parameters5.Add("doiTuongId1", doiTuongId);
                    await connection.ExecuteAsync(strSqlKtraGanMũi, parameters5);

                    // Takes the subject's active trang_thai_mui_tiem 2 records whose vaccine maps
                    // to KHANG_NGUYEN_ID 2 and numbers them by date, with DUONG_DUNG 0 before 1 on
                    // the same date. It also keeps a running count of DUONG_DUNG = 1 records up to
                    // each date. The earliest record that is third or later and has a count above
                    // zero gives NGAY_DU_MUI_BAI_LIET. Example: flags 0, 0, 1 on D1, D2, D3 give
                    // D3, and flags 1, 0, 0 also give D3. The subquery is repeated in WHERE so a
                    // subject with no such record keeps the reset values.
                    strSqlKtraGanMũi = @" UPDATE DOI_TUONG_2_COVID dtp
                                                SET dtp.NGAY_DU_MUI_BAI_LIET =
                                                  (SELECT MIN(NGAY_TIEM)
                                                  FROM
                                                    (SELECT ROW_NUMBER () OVER (PARTITION BY DOI_TUONG_ID order by NGAY_TIEM,duong_dung) tt,
                                                      DOI_TUONG_ID,
                                                      TEN_VACXIN,
                                                      --DUONG_DUNG,
                                                      NGAY_TIEM,
                                                      SUM (DUONG_DUNG) OVER (PARTITION BY DOI_TUONG_ID order by NGAY_TIEM) DUONG_DUNG
                                                    FROM
                                                      (SELECT a.DOI_TUONG_ID ,
                                                        b.TEN_VACXIN,
                                                        CASE
                                                          WHEN b.DUONG_DUNG = 1
                                                          THEN 1
                                                          ELSE 0
                                                        END DUONG_DUNG ,
                                                        a.NGAY_TIEM
                                                      FROM LICH_SU_TIEM_2 a
                                                      JOIN VACXIN_2 b
                                                      ON a.VACXIN_ID = b.VACXIN_ID
                                                      JOIN VACXIN_KHANG_NGUYEN c
                                                      ON c.VACXIN_ID          = b.VACXIN_ID
                                                      WHERE c.KHANG_NGUYEN_ID = 2
                                                      AND a.DOI_TUONG_ID      = :DOI_TUONG_ID1
                                                          and a.is_active=0
                                                          and a.trang_thai_mui_tiem = 2
                                                      ORDER BY a.NGAY_TIEM
                                                      )
                                                    )
                                                  WHERE tt      >= 3
                                                  AND DUONG_DUNG > 0
                                                  ),
                                                  DU_MUI_BAI_LIET      = 1
                                                WHERE dtp.IS_ACTIVE    = 0
                                                AND dtp.DOI_TUONG_2_ID = :DOI_TUONG_ID2
                                                AND (
                                                    SELECT MIN(NGAY_TIEM)
                                                  FROM
                                                    (SELECT ROW_NUMBER () OVER (PARTITION BY DOI_TUONG_ID order by NGAY_TIEM,duong_dung) tt,
                                                      DOI_TUONG_ID,
                                                      TEN_VACXIN,
                                                      --DUONG_DUNG,
                                                      NGAY_TIEM,
                                                      SUM (DUONG_DUNG) OVER (PARTITION BY DOI_TUONG_ID order by NGAY_TIEM) DUONG_DUNG
                                                    FROM
                                                      (SELECT a.DOI_TUONG_ID ,
                                                        b.TEN_VACXIN,
                                                        CASE
                                                          WHEN b.DUONG_DUNG = 1
                                                          THEN 1
                                                          ELSE 0
                                                        END DUONG_DUNG ,
                                                        a.NGAY_TIEM
                                                      FROM LICH_SU_TIEM_2 a
                                                      JOIN VACXIN_2 b
                                                      ON a.VACXIN_ID = b.VACXIN_ID
                                                      JOIN VACXIN_KHANG_NGUYEN c
                                                      ON c.VACXIN_ID          = b.VACXIN_ID
                                                      WHERE c.KHANG_NGUYEN_ID = 2
                                                      AND a.DOI_TUONG_ID      = :DOI_TUONG_ID3
                                                        and a.is_active=0
                                                        and a.trang_thai_mui_tiem = 2
                                                      ORDER BY a.NGAY_TIEM
                                                      )
                                                    )
                                                  WHERE tt      >= 3
                                                  AND DUONG_DUNG > 0
                                                    ) is not null
                                                 ";
                    // Three names are needed because the id appears in the SET subquery, the row
                    // filter and the WHERE subquery.
                    var parameters_insert = new DynamicParameters();
                    parameters_insert.Add("DOI_TUONG_ID1", doiTuongId);
                    parameters_insert.Add("DOI_TUONG_ID2", doiTuongId);
                    parameters_insert.Add("DOI_TUONG_ID3", doiTuongId);
                    await connection.ExecuteAsync(strSqlKtraGanMũi, parameters_insert);

                    // DPT-VIÊM GAN B- HiB.
                    await connection.ExecuteAsync("DELETE FROM LICH_SU_DPT_VGB_HIB WHERE DOI_TUONG_ID = :DoiTuongId"
                                    , new { DoiTuongId = doiTuongId });
                    // Rebuilds LICH_SU_DPT_VGB_HIB after the delete just above. It copies every
                    // active trang_thai_mui_tiem 2 record whose vaccine is active and has
                    // dpt_vgb_hib = 1, numbered per subject by date with LICH_SU_TIEM_ID breaking
                    // ties.
                    strSqlKtraGanMũi = @"INSERT
                                                    INTO lich_su_dpt_vgb_hib
                                                        (
                                                        doi_tuong_id,
                                                        lich_su_tiem_id,
                                                        vacxin_id,
                                                        ngay_tiem,
                                                        thu_tu_mui_tiem
                                                        )
                                                    SELECT l.doi_tuong_id,
                                                        l.lich_su_tiem_id,
                                                        l.vacxin_id,
                                                        l.ngay_tiem,
                                                        RANK () OVER (PARTITION BY l.doi_tuong_id ORDER BY l.ngay_tiem, l.lich_su_tiem_id ASC) AS thu_tu_mui_tiem
                                                    FROM lich_su_tiem_2 l
                                                    JOIN vacxin_2 v
                                                    ON l.vacxin_id            = v.vacxin_id
                                                    WHERE l.doi_tuong_id      = :DoiTuongId
                                                    AND v.is_active           = 0
                                                    AND v.dpt_vgb_hib         = 1
                                                    AND l.TRANG_THAI_MUI_TIEM = 2
                                                    AND l.is_active           = 0";
                    await connection.ExecuteAsync(strSqlKtraGanMũi, new { DoiTuongId = doiTuongId });

                    // kiem tra TCDD

                    var strSqlKtraTCDD = @"UPDATE DOI_TUONG_2_COVID
                                            SET NGAY_TIEM_CHUNG_DAY_DU = NULL, TIEM_CHUNG_DAY_DU = 0
                                            WHERE DOI_TUONG_2_ID = :doiTuongId1";
                    // Clears TIEM_CHUNG_DAY_DU and its date before re-evaluating, so a subject who
                    // stops qualifying is left at NULL and 0.
                    var parameters2 = new DynamicParameters();
                    parameters2.Add("doiTuongId1", doiTuongId);
                    await connection.ExecuteAsync(strSqlKtraTCDD, parameters2);

                    // The rs block picks one LICH_SU_TIEM_ID for KHANG_NGUYEN_ID 2. Records are
                    // ordered by date, ROWNUM numbers them in that order, and DUONG_DUNG_CS counts
                    // DUONG_DUNG = 1 records up to each date. It returns the earliest record with
                    // ROWNUM 3 or more and a count above zero, the same rule used for
                    // NGAY_DU_MUI_BAI_LIET. The main query renumbers the subject's
                    // LICH_SU_TIEM_KHANG_NGUYEN rows with ROW_NUMBER per KHANG_NGUYEN_ID by date.
                    // It keeps rows that belong to the rs record or that match a listed
                    // KHANG_NGUYEN_ID at its listed position.
                    strSqlKtraTCDD = @"with rs as (
                                                SELECT  distinct first_value(lich_su_tiem_id) over (order by ngay_tiem)
                                                  FROM
                                                    (SELECT ROWNUM tt,
                                                  DOI_TUONG_ID,
                                                  TEN_VACXIN,
                                                  LICH_SU_TIEM_ID,
                                                  NGAY_TIEM,
                                                  DUONG_DUNG,
                                                  SUM (DUONG_DUNG) OVER (PARTITION BY DOI_TUONG_ID order by NGAY_TIEM,duong_dung) DUONG_DUNG_CS
                                                FROM
                                                  (SELECT a.DOI_TUONG_ID ,
                                                    b.TEN_VACXIN,
                                                    CASE
                                                      WHEN b.DUONG_DUNG = 1
                                                      THEN 1
                                                      ELSE 0
                                                    END DUONG_DUNG ,
                                                    a.NGAY_TIEM,
                                                    a.LICH_SU_TIEM_ID
                                                  FROM LICH_SU_TIEM_2 a
                                                  JOIN VACXIN_2 b
                                                  ON a.VACXIN_ID = b.VACXIN_ID
                                                  JOIN VACXIN_KHANG_NGUYEN c
                                                  ON c.VACXIN_ID          = b.VACXIN_ID
                                                  WHERE c.KHANG_NGUYEN_ID = 2
                                                  AND a.DOI_TUONG_ID      = :DOI_TUONG_2_ID
                                                  and a.is_active=0
                                                  and a.trang_thai_mui_tiem = 2
                                                  ORDER BY a.NGAY_TIEM
                                                  ) )  WHERE tt >= 3 AND DUONG_DUNG_CS > 0
                                                )
                                                select NGAY_TIEM NgayTiemCuoi, DOI_TUONG_ID DOI_TUONG_2_ID from (
                                                select count(DISTINCT khang_nguyen_id) as total , max(NGAY_TIEM) NGAY_TIEM, DOI_TUONG_ID from (
                                                SELECT a.DOI_TUONG_ID,
                                                    a.LICH_SU_TIEM_ID,
                                                    a.KHANG_NGUYEN_ID,
                                                    a.NGAY_TIEM,
                                                    --a.STT ,
                                                    ROW_NUMBER () OVER (PARTITION BY a.KHANG_NGUYEN_ID ORDER BY a.NGAY_TIEM ) STT
                                                  FROM LICH_SU_TIEM_KHANG_NGUYEN a
                                                  WHERE a.DOI_TUONG_ID = :DOI_TUONG_2_ID
                                                 ) where  
                                                 (LICH_SU_TIEM_ID in (select * from rs))
                                                or (KHANG_NGUYEN_ID = 3 and STT = 3)
                                                or (KHANG_NGUYEN_ID = 5 and STT = 3)
                                                or (KHANG_NGUYEN_ID = 8 and STT = 1)
                                                or (KHANG_NGUYEN_ID = 172 and STT = 3)
                                                or (KHANG_NGUYEN_ID = 270 and STT = 1)
                                                or (KHANG_NGUYEN_ID = 290 and STT = 3)
                                                or (KHANG_NGUYEN_ID = 291 and STT = 3)
                                                group by DOI_TUONG_ID
                                                ) where total =8 ";
                    List<OracleParameter> parameters3 = new List<OracleParameter>();
                    parameters3.Add(new OracleParameter("DOI_TUONG_2_ID", doiTuongId));
                    // Kept rows are grouped by subject, and a group survives only if it spans
                    // exactly eight distinct KHANG_NGUYEN_ID values. Its latest kept NGAY_TIEM
                    // comes back as NgayTiemCuoi. The explicit conditions cover seven ids:
                    // position 3 for ids 3, 5, 172, 290 and 291, and position 1 for ids 8 and 270.
                    // If rs is empty, the kept rows span at most those seven ids, so no row comes
                    // back and FirstOrDefault yields null; the same happens whenever the count is
                    // not eight.
                    var objs = context.Database.SqlQuery<ThongTinTCDD>(strSqlKtraTCDD, parameters3.ToArray()).FirstOrDefault();
                    // Only a qualifying subject gets the flag; otherwise the reset values written
                    // above stay.
                    if (objs != null)
                    {
                        // Writes NgayTiemCuoi and sets the flag; the nvl guard treats a NULL flag
                        // as 0 and skips rows already at 1.
                        strSqlKtraTCDD = @"UPDATE DOI_TUONG_2_COVID dtp 
                                                    SET dtp.NGAY_TIEM_CHUNG_DAY_DU = :NgayTiem, 
                                                    dtp.TIEM_CHUNG_DAY_DU = 1 
                                                    where dtp.DOI_TUONG_2_ID=:DOI_TUONG_2_ID and nvl(dtp.TIEM_CHUNG_DAY_DU,0) != 1 ";
                        var parameters4 = new DynamicParameters();
                        parameters4.Add("NgayTiem", objs.NGAYTIEMCUOI);
                        parameters4.Add("DOI_TUONG_2_ID", doiTuongId);
                        await connection.ExecuteAsync(strSqlKtraTCDD, parameters4);
                    }
                    // Invoked without await, after all the rewrites above and before the search
                    // sync.
                    CovidDanhDauDoiTuongDongBoLichSuTiem(doiTuongId);
                    // Elasticsearch sync failures are caught and dropped, so a failing sync does
                    // not make this method fail.
                    try
                    {
                        var elasticsearchBusiness = new ElasticsearchBusiness();
                        await elasticsearchBusiness.CovidDongBoTheoDoiTuong(doiTuongId);
                    }
                    catch (Exception) { }
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                // Logged and then rethrown, so callers still see the exception.
                log.Error("Loi cap nhat lich su tiem", e);
                throw e;
            }
        }

        /// <summary>
        /// Deletes the subject's rows from lich_su_tiem_cv_sync_hssk through the `context` object.
        /// The body has no await, so the delete has finished by the time the returned task is
        /// handed back.
        /// </summary>
        public async Task XoaLstInLichSuTiemCvSyncHssk(decimal doiTuongId)
        {
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("pDOI_TUONG_ID", doiTuongId));
            string query = "delete from lich_su_tiem_cv_sync_hssk where doi_tuong_2_id = :pDOI_TUONG_ID";
            context.Database.ExecuteSqlCommand(query, parameters.ToArray());
        }

        /// <summary>
        /// Re-evaluates TIEM_CHUNG_DAY_DU for a DOI_TUONG_2 row with the same rule as the Covid
        /// method. It does not rebuild LICH_SU_TIEM_KHANG_NGUYEN, so the result reflects whatever
        /// that table last held for the subject.
        /// </summary>
        public async Task KiemTraTCDD(decimal doiTuongId)
        {
            try
            {
                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();
                    // kiem tra TCDD

                    var strSqlKtraTCDD = @"UPDATE DOI_TUONG_2
                                            SET NGAY_TIEM_CHUNG_DAY_DU = NULL, TIEM_CHUNG_DAY_DU = 0
                                            WHERE DOI_TUONG_2_ID = :doiTuongId1";
                    // Clears the DOI_TUONG_2 flag and date first, so a subject who no longer
                    // qualifies ends at NULL and 0.
                    var parameters2 = new DynamicParameters();
                    parameters2.Add("doiTuongId1", doiTuongId);
                    await connection.ExecuteAsync(strSqlKtraTCDD, parameters2);

                    // Same query text as in the Covid method: kept rows must span eight distinct
                    // KHANG_NGUYEN_ID values, and NgayTiemCuoi is the latest kept date.
                    strSqlKtraTCDD = @"with rs as (
                                                SELECT  distinct first_value(lich_su_tiem_id) over (order by ngay_tiem)
                                                  FROM
                                                    (SELECT ROWNUM tt,
                                                  DOI_TUONG_ID,
                                                  TEN_VACXIN,
                                                  LICH_SU_TIEM_ID,
                                                  NGAY_TIEM,
                                                  DUONG_DUNG,
                                                  SUM (DUONG_DUNG) OVER (PARTITION BY DOI_TUONG_ID order by NGAY_TIEM,duong_dung) DUONG_DUNG_CS
                                                FROM
                                                  (SELECT a.DOI_TUONG_ID ,
                                                    b.TEN_VACXIN,
                                                    CASE
                                                      WHEN b.DUONG_DUNG = 1
                                                      THEN 1
                                                      ELSE 0
                                                    END DUONG_DUNG ,
                                                    a.NGAY_TIEM,
                                                    a.LICH_SU_TIEM_ID
                                                  FROM LICH_SU_TIEM_2 a
                                                  JOIN VACXIN_2 b
                                                  ON a.VACXIN_ID = b.VACXIN_ID
                                                  JOIN VACXIN_KHANG_NGUYEN c
                                                  ON c.VACXIN_ID          = b.VACXIN_ID
                                                  WHERE c.KHANG_NGUYEN_ID = 2
                                                  AND a.DOI_TUONG_ID      = :DOI_TUONG_2_ID
                                                  and a.is_active=0
                                                  and a.trang_thai_mui_tiem = 2
                                                  ORDER BY a.NGAY_TIEM
                                                  ) )  WHERE tt >= 3 AND DUONG_DUNG_CS > 0
                                                )
                                                select NGAY_TIEM NgayTiemCuoi, DOI_TUONG_ID DOI_TUONG_2_ID from (
                                                select count(DISTINCT khang_nguyen_id) as total , max(NGAY_TIEM) NGAY_TIEM, DOI_TUONG_ID from (
                                                SELECT a.DOI_TUONG_ID,
                                                    a.LICH_SU_TIEM_ID,
                                                    a.KHANG_NGUYEN_ID,
                                                    a.NGAY_TIEM,
                                                    --a.STT ,
                                                    ROW_NUMBER () OVER (PARTITION BY a.KHANG_NGUYEN_ID ORDER BY a.NGAY_TIEM ) STT
                                                  FROM LICH_SU_TIEM_KHANG_NGUYEN a
                                                  WHERE a.DOI_TUONG_ID = :DOI_TUONG_2_ID
                                                 ) where  
                                                 (LICH_SU_TIEM_ID in (select * from rs))
                                                or (KHANG_NGUYEN_ID = 3 and STT = 3)
                                                or (KHANG_NGUYEN_ID = 5 and STT = 3)
                                                or (KHANG_NGUYEN_ID = 8 and STT = 1)
                                                or (KHANG_NGUYEN_ID = 172 and STT = 3)
                                                or (KHANG_NGUYEN_ID = 270 and STT = 1)
                                                or (KHANG_NGUYEN_ID = 290 and STT = 3)
                                                or (KHANG_NGUYEN_ID = 291 and STT = 3)
                                                group by DOI_TUONG_ID
                                                ) where total =8 ";
                    List<OracleParameter> parameters3 = new List<OracleParameter>();
                    parameters3.Add(new OracleParameter("DOI_TUONG_2_ID", doiTuongId));
                    // Null when the subject does not qualify, which leaves the reset values in
                    // place.
                    var objs = context.Database.SqlQuery<ThongTinTCDD>(strSqlKtraTCDD, parameters3.ToArray()).FirstOrDefault();

                    if (objs != null)
                    {
                        // Targets DOI_TUONG_2, not DOI_TUONG_2_COVID; the nvl guard skips rows
                        // whose flag is already 1.
                        strSqlKtraTCDD = @"UPDATE DOI_TUONG_2 dtp 
                                                            SET dtp.NGAY_TIEM_CHUNG_DAY_DU = :NgayTiem, 
                                                            dtp.TIEM_CHUNG_DAY_DU = 1 
                                                            where dtp.DOI_TUONG_2_ID=:DOI_TUONG_2_ID and nvl(dtp.TIEM_CHUNG_DAY_DU,0) != 1 ";
                        var parameters4 = new DynamicParameters();
                        parameters4.Add("NgayTiem", objs.NGAYTIEMCUOI);
                        parameters4.Add("DOI_TUONG_2_ID", doiTuongId);
                        await connection.ExecuteAsync(strSqlKtraTCDD, parameters4);
                    }
                    // Calls the non-Covid marking method here and DongBoTheoDoiTuong below,
                    // instead of the Covid variants, to match the DOI_TUONG_2 table updated here.
                    DanhDauDoiTuongDongBoLichSuTiem(doiTuongId);

                    // Sync errors are swallowed, so only database failures reach the outer catch.
                    try
                    {
                        var elasticsearchBusiness = new ElasticsearchBusiness();
                        await elasticsearchBusiness.DongBoTheoDoiTuong(doiTuongId);
                    }
                    catch (Exception)
                    {
                    }
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                // Logged with the same message as in the Covid method, then rethrown.
                log.Error("Loi cap nhat lich su tiem", e);
                throw e;
            }
        }
    }
}

/*
 * Rebuilds all derived vaccination data for one subject id in a fixed sequence of SQL statements.
 * It renumbers dose order in LICH_SU_TIEM_2, then rebuilds the per-antigen rows, the IPV rows and
 * the DPT_VGB_HIB rows from those doses. It then resets and recomputes the polio and
 * full-immunization flags on DOI_TUONG_2 and finally pushes the subject to Elasticsearch. Each
 * derived table is emptied for the subject before it is refilled, so running it twice gives the
 * same rows. Order matters: the full-immunization check reads LICH_SU_TIEM_KHANG_NGUYEN, which the
 * earlier insert has just rebuilt.
 */
#region

using AutoMapper;
using Dapper;
using global::Business.Business.Elasticsearch;
using log4net;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

#endregion


namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<Model.TCMR.LICH_SU_TIEM_2>
    {

        /// <summary>
        /// Returns no value. A failure in any SQL step is logged and rethrown, while a failure
        /// during the Elasticsearch sync at the end is logged and swallowed.
        /// </summary>
        public async Task CapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD(decimal doiTuongId)
        {
            // The outer catch at the end of this method logs every database error under one fixed
            // message and rethrows it to the caller.
            try
            {
                // The using block disposes the connection when the block exits, including when a
                // statement throws partway through the sequence.
                using (var conn = GetDbConnection())
                {
                    // Opening the connection explicitly keeps this one connection open for every
                    // Dapper call below. Dapper opens and closes a closed connection on each call
                    // by itself.
                    conn.Open();

                    var parameter = new DynamicParameters();

                    // Ranks each dose within its (subject, vaccine) pair by NGAY_TIEM and writes
                    // the rank into thu_tu_mui_tiem. Only rows with status 2 or 3 and IS_ACTIVE =
                    // 0 are ranked, and the outer WHERE uses the same filter, so every updated row
                    // finds its rank. RANK gives tied dates the same number and then skips: doses
                    // on days 10, 40 and 40 become 1, 2, 2. Rows with other statuses keep their
                    // old value.
                    string sqlLst = @"UPDATE lich_su_tiem_2 l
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
                                            AND l.trang_thai_mui_tiem IN (2, 3)"; //cập nhật lịch sử tiêm vác xin
                    // Each placeholder in the SQL gets its own entry, and both carry the same id.
                    parameter.Add("doiTuongId1", doiTuongId);
                    parameter.Add("doiTuongId2", doiTuongId);


                    await conn.ExecuteAsync(sqlLst, parameter).ConfigureAwait(false);

                    // Clears the subject's antigen rows so that the insert below starts from
                    // nothing. Without this step, a rerun would add a second copy of every row.
                    string sqlDeletelstkn = @"DELETE FROM LICH_SU_TIEM_KHANG_NGUYEN
                                    WHERE DOI_TUONG_ID = :doiTuongId1"; //xóa các số thứ tự tiêm chủng truóc khi insert lại
                    var parameterdeletelstkn = new DynamicParameters();
                    parameterdeletelstkn.Add("doiTuongId1", doiTuongId);

                    await conn.ExecuteAsync(sqlDeletelstkn, parameterdeletelstkn).ConfigureAwait(false);

                    // Joins each administered dose (status 2, active, with a non-null date) to
                    // every antigen its vaccine covers in VACXIN_KHANG_NGUYEN, so a combined
                    // vaccine yields one row per antigen. STT ranks doses per antigen by date,
                    // with LICH_SU_TIEM_ID breaking ties: two day-10 doses with ids 7 and 9,
                    // followed by a day-50 dose, get 1, 2 and 3. STT_VGB applies the same ranking
                    // separately within each VGBSS_24H value. Unlike the first update, status 3
                    // rows are not counted here.
                    string sqlLstkn = @"INSERT INTO LICH_SU_TIEM_KHANG_NGUYEN (DOI_TUONG_ID,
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
                                ORDER BY kn.KHANG_NGUYEN_ID ASC, lst.NGAY_TIEM ASC";//cập nhật lich_su_tiem_khang_nguyen
                    // Both placeholders receive the same subject id.
                    var parameterlstkn = new DynamicParameters();
                    parameterlstkn.Add("doiTuongId1", doiTuongId);
                    parameterlstkn.Add("doiTuongId2", doiTuongId);


                    await conn.ExecuteAsync(sqlLstkn, parameterlstkn).ConfigureAwait(false);

                    // Clears the subject's IPV rows before they are rebuilt, for the same reason
                    // as the antigen delete above.
                    string sqlDeleteIPV = @"DELETE FROM LICH_SU_IPV WHERE DOI_TUONG_ID = :DoiTuongId";
                    await conn.ExecuteAsync(sqlDeleteIPV, new { DoiTuongId = doiTuongId }).ConfigureAwait(false);

                    // Takes the subject's administered, active doses of every vaccine flagged ipv
                    // = 1 and copies in the registration area ids from DOI_TUONG_2. The doses are
                    // numbered across all such vaccines together, not per vaccine, ordered by date
                    // and then by LICH_SU_TIEM_ID. Nothing is inserted when the subject's
                    // DOI_TUONG_2 row has is_active other than 0.
                    string sqlCntIvp = @"INSERT INTO lich_su_ipv (doi_tuong_id,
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
                                                     FROM doi_tuong_2 d
                                                          JOIN lich_su_tiem_2 l ON d.doi_tuong_2_id = l.doi_tuong_id and l.TRANG_THAI_MUI_TIEM = 2
                                                          JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                                    WHERE     v.ipv = 1
                                                          AND d.is_active = 0
                                                          AND l.is_active = 0
                                                          AND l.doi_tuong_id = :DoiTuongId";
            
              await conn.ExecuteAsync(sqlCntIvp, new { DoiTuongId = doiTuongId });
                    // Resets the polio completion date and flag first. If the recompute below
                    // finds no qualifying date, the subject ends with DU_MUI_BAI_LIET = 0 and a
                    // null date.
                    string sqlDeletedutp = @"UPDATE DOI_TUONG_2
                                            SET NGAY_DU_MUI_BAI_LIET = NULL, DU_MUI_BAI_LIET = 0
                                            WHERE DOI_TUONG_2_ID = :doiTuongId1";
                    var parameterDeletedutp = new DynamicParameters();
                    parameterDeletedutp.Add("doiTuongId1", doiTuongId);

                    await conn.ExecuteAsync(sqlDeletedutp, parameterDeletedutp).ConfigureAwait(false);

                    // Covers doses of vaccines linked to antigen id 2 (status 2, active). Each
                    // dose gets a flag of 1 when the vaccine's DUONG_DUNG is 1 and 0 otherwise.
                    // Doses are numbered by date and then flag, and a running sum of flags is kept
                    // by date. The chosen date is the earliest one whose row number is 3 or more
                    // and whose running sum is above 0. Example: flags 0, 0, 0, 1 on days 10, 40,
                    // 70, 100 give day 100. If the first dose is flagged instead, the result is
                    // day 70.
                    string sqlDtp = @" UPDATE DOI_TUONG_2 dtp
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
                                                 "; //cập nhật đủ mũi bại liệt
                    // The SQL names three placeholders, one per subquery copy plus the row filter,
                    // and all three take the same subject id.
                    var parameterDutp = new DynamicParameters();
                    parameterDutp.Add("DOI_TUONG_ID1", doiTuongId);
                    parameterDutp.Add("DOI_TUONG_ID2", doiTuongId);
                    parameterDutp.Add("DOI_TUONG_ID3", doiTuongId);


                    await conn.ExecuteAsync(sqlDtp, parameterDutp).ConfigureAwait(false);


                    // Clears the subject's DPT_VGB_HIB rows before the insert below refills them.
                    await conn.ExecuteAsync(@"DELETE FROM LICH_SU_DPT_VGB_HIB WHERE DOI_TUONG_ID = :DoiTuongId", new { DoiTuongId = doiTuongId });

                    // Takes the subject's administered, active doses of active vaccines flagged
                    // dpt_vgb_hib = 1. They are numbered across all those vaccines by date and
                    // then LICH_SU_TIEM_ID. There is no join to DOI_TUONG_2, so rows are written
                    // whatever the subject row's is_active value.
                    string sqlDPT_VGB_HIB = @"INSERT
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

                    await conn.ExecuteAsync(sqlDPT_VGB_HIB, new { DoiTuongId = doiTuongId }).ConfigureAwait(false);


                    // Resets the full-immunization date and flag, so the subject counts as not
                    // fully immunized unless the check below returns a row.
                    string sqlDeleteNgayhoanthanh = @"UPDATE DOI_TUONG_2
                                            SET NGAY_TIEM_CHUNG_DAY_DU = NULL, TIEM_CHUNG_DAY_DU = 0
                                            WHERE DOI_TUONG_2_ID = :doiTuongId1";
                    var parameterDeleteNgayhoanthanh = new DynamicParameters();
                    parameterDeleteNgayhoanthanh.Add("doiTuongId1", doiTuongId);

                    await conn.ExecuteAsync(sqlDeleteNgayhoanthanh, parameterDeleteNgayhoanthanh).ConfigureAwait(false);


                    // The rs block repeats the polio rule on antigen 2 doses. It uses ROWNUM in
                    // date order and a running sum ordered by date then flag, and keeps the
                    // LICH_SU_TIEM_ID of the earliest row with position 3 or more and a positive
                    // sum. The main query renumbers the just-rebuilt LICH_SU_TIEM_KHANG_NGUYEN
                    // rows per antigen by date. It keeps the rs dose plus the listed
                    // antigen/position pairs, and counts distinct antigen ids with the latest kept
                    // date.
                    string sqlNgayhoanthanhtiem = @"with rs as (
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

                    // The query runs through the Entity Framework context rather than the Dapper
                    // connection, so it takes OracleParameter objects instead of
                    // DynamicParameters.
                    var parameterCheckngayhoanthanh = new List<OracleParameter>();
                    parameterCheckngayhoanthanh.Add(new OracleParameter("DOI_TUONG_2_ID", doiTuongId));
                    // bound by position: the query names :DOI_TUONG_2_ID twice
                    parameterCheckngayhoanthanh.Add(new OracleParameter("DOI_TUONG_2_ID", doiTuongId));

                    // FirstOrDefault yields null when no group reaches the total of 8. In that
                    // case nothing more is written and both reset values stay.
                    var dataNgayhoanthanh = context.Database.SqlQuery<ThongTinTCDD>(sqlNgayhoanthanhtiem, parameterCheckngayhoanthanh.ToArray()).FirstOrDefault();

                    // The completion date and flag are written only when the check above returned
                    // a row.
                    if (dataNgayhoanthanh != null)
                    {
                        // The nvl guard treats a null TIEM_CHUNG_DAY_DU as 0, so the update also
                        // applies to rows whose flag was never set.
                        var parameter2 = new DynamicParameters();
                        // cập nhật ngày hoàn thành tiêm chủng đầy đủ
                        string sqlUpdateNgayhoanthanh = @"UPDATE DOI_TUONG_2 dtp 
                                                    SET dtp.NGAY_TIEM_CHUNG_DAY_DU = :NgayTiem, 
                                                    dtp.TIEM_CHUNG_DAY_DU = 1 
                                                    where dtp.DOI_TUONG_2_ID=:DOI_TUONG_2_ID and nvl(dtp.TIEM_CHUNG_DAY_DU,0) != 1 ";
                        // The date written is the latest kept dose date from the check query.
                        parameter2.Add("NgayTiem", dataNgayhoanthanh.NGAYTIEMCUOI);
                        parameter2.Add("DOI_TUONG_2_ID", doiTuongId);


                        await conn.ExecuteAsync(sqlUpdateNgayhoanthanh, parameter2).ConfigureAwait(false);
                    }
                    // The Elasticsearch sync sits in its own try block. A failure there is logged
                    // only, the database changes above stay in place, and the caller still sees
                    // success.
                    try
                    {
                        ElasticsearchBusiness elsTienDo = new ElasticsearchBusiness();
                        // Pushes the subject record first and then the subject's vaccination
                        // history, which is called with a second argument of 0.
                        await elsTienDo.DongBoTheoDoiTuong(doiTuongId).ConfigureAwait(false);
                        await elsTienDo.DongBoLichSuTiemTheoDoiTuong(doiTuongId, 0).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message, ex);
                    }
                    conn.Close();
                }

            }
            catch (Exception ex)
            {
                // The message is logged together with the exception, and the exception is then
                // passed on, so callers still see every database failure.
                log.Error("Loi cap nhat lich su tiem",ex);
                throw ex;
            }
        }


    }
}

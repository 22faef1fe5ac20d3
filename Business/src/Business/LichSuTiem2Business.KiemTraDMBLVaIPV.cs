/*
 * Recomputes per-subject vaccination summaries straight in Oracle and reads dose history for
 * display. KiemTraDMBL rewrites the DOI_TUONG_2 date and flag for antigen 2. KiemTraIPV rebuilds
 * one subject's LICH_SU_IPV rows. Both open their own connection from GetDbConnection, run their
 * statements in order with Dapper, then log and rethrow any failure. The getters filter active
 * rows (IS_ACTIVE = 0), either with LINQ over All or context, or with raw SQL through
 * context.Database.SqlQuery mapped onto ThongTinTiemChungBO.
 */
using AutoMapper;
using Business.CommonBusiness;
using Dapper;
using DAL.Repository;
using log4net;
using MongoDB.Driver;
using Model.TCMR;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// Sets NGAY_DU_MUI_BAI_LIET to the date a subject first qualifies under the rule in the
        /// second statement, and sets DU_MUI_BAI_LIET to 1. If the subject does not qualify, both
        /// columns stay at NULL and 0.
        /// </summary>
        public async Task KiemTraDMBL(decimal doiTuongId)
        {
            try
            {
                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();
                    // The reset runs first because the recompute below only touches the row when a
                    // qualifying date exists. Without it, a subject whose doses no longer qualify
                    // would keep a stale date and flag.
                    string sql_update_open = @"UPDATE DOI_TUONG_2
                                            SET NGAY_DU_MUI_BAI_LIET = NULL, DU_MUI_BAI_LIET = 0
                                            WHERE DOI_TUONG_2_ID = :doiTuongId1";

                    DynamicParameters parameter_update = new DynamicParameters();
                    parameter_update.Add("doiTuongId1", doiTuongId);
                    await connection.ExecuteAsync(sql_update_open, parameter_update);
                    // The query keeps active, status-2 doses of vaccines linked to KHANG_NGUYEN_ID
                    // 2. It numbers them by date, then by a 0/1 flag for DUONG_DUNG = 1. It also
                    // keeps a running count of flagged doses by date, and doses sharing a date get
                    // one total that includes all of them. The earliest date with row number >= 3
                    // and count > 0 wins. For example, doses on d1 (flag 1), d2 (0) and d3 (0)
                    // give d3. Doses d1, d2 and d3 all flagged 0, then d4 flagged 1, give d4.
                    string sql = @" UPDATE DOI_TUONG_2 dtp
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
                    // Each placeholder has its own name and all three carry doiTuongId. The
                    // subqueries compare it with LICH_SU_TIEM_2.DOI_TUONG_ID, and the outer filter
                    // compares it with DOI_TUONG_2_ID.
                    DynamicParameters parameter = new DynamicParameters();
                    parameter.Add("DOI_TUONG_ID1", doiTuongId);
                    parameter.Add("DOI_TUONG_ID2", doiTuongId);
                    parameter.Add("DOI_TUONG_ID3", doiTuongId);
                    await connection.ExecuteAsync(sql, parameter);
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so callers still see the failure. A
                // failure in the second statement leaves the reset from the first one in place.
                log.Error($"Loi cap nhat lich su tiem", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds LICH_SU_IPV for one subject by deleting all of its rows and reinserting them
        /// from current dose history. Calling it repeatedly therefore converges on the same
        /// contents rather than adding duplicates.
        /// </summary>
        public async Task KiemTraIPV(decimal doiTuongId)
        {
            try
            {
                using (IDbConnection connection = GetDbConnection())
                {
                    connection.Open();
                    // The delete runs before the insert so that doses that were removed,
                    // deactivated or changed status since the last run disappear. It also stops
                    // the insert from stacking a second copy of the same rows.
                    string sqlDelete = @"DELETE FROM LICH_SU_IPV WHERE DOI_TUONG_ID = :DoiTuongId";
                    await connection.ExecuteAsync(sqlDelete, new { DoiTuongId = doiTuongId });
                    // Only status-2 doses of vaccines with ipv = 1 are copied, and both the
                    // subject and the dose must be active. Each copy takes the subject's
                    // tinh_dang_ky_id, huyen_dang_ky_id and xa_dang_ky_id. thu_tu_mui_tiem ranks
                    // doses by date, with lich_su_tiem_id breaking ties. For example, ids 10 and
                    // 11 on d1 plus id 12 on d2 give ranks 1, 2 and 3.
                    string sql = @"INSERT INTO lich_su_ipv (doi_tuong_id,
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
                    await connection.ExecuteAsync(sql, new { DoiTuongId = doiTuongId });
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown like KiemTraDMBL. If the insert fails after the delete
                // succeeds, the subject's LICH_SU_IPV rows stay removed.
                log.Error($"Loi cap nhat lich su tiem", ex);
                throw ex;
            }
        }

        private void DanhDauDoiTuongDongBoLichSuTiem(decimal doiTuongId)
        {
        }

        private void CovidDanhDauDoiTuongDongBoLichSuTiem(decimal doiTuongId)
        {
        }
        /// <summary>
        /// Returns the latest NGAY_TIEM among active records that match the plan, subject and
        /// status. It sorts descending and takes the first match, and returns null when nothing
        /// matches.
        /// </summary>
        public DateTime? GetNgayTiemLonNhat(decimal KeHoachTiemID, decimal DoiTuongID, short TrangThaiMuiTiem)
        {
            LICH_SU_TIEM_2 record = All.Where(o => o.IS_ACTIVE == 0
            && o.KE_HOACH_TIEM_ID == KeHoachTiemID
            && o.DOI_TUONG_ID == DoiTuongID
            && o.TRANG_THAI_MUI_TIEM == TrangThaiMuiTiem).OrderByDescending(p => p.NGAY_TIEM).FirstOrDefault();

            return record?.NGAY_TIEM;
        }
        /// <summary>
        /// Queries context.LICH_SU_TIEM_2 directly instead of All and returns the first active
        /// record linked to this follow-up id, or null. There is no ordering, so if several rows
        /// match, the database decides which one comes back.
        /// </summary>
        public LICH_SU_TIEM_2 GetLichSuTiemByTheoDoiSauTiemId(decimal theoDoiSauTiemId)
        {
            LICH_SU_TIEM_2 record = context.LICH_SU_TIEM_2.Where(l => l.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemId && l.IS_ACTIVE == 0).FirstOrDefault();

            return record;
        }
        /// <summary>
        /// Same as GetNgayTiemLonNhat, but any plan id in the list qualifies, so it gives the
        /// latest date across several plans. An empty list matches no record and yields null.
        /// </summary>
        public DateTime? GetNgayTiemLonNhatNew(List<decimal> ListKeHoachTiemID, decimal DoiTuongID, short TrangThaiMuiTiem)
        {
            LICH_SU_TIEM_2 record = All.Where(o => o.IS_ACTIVE == 0
             && ListKeHoachTiemID.Contains(o.KE_HOACH_TIEM_ID.Value)
             && o.DOI_TUONG_ID == DoiTuongID
             && o.TRANG_THAI_MUI_TIEM == TrangThaiMuiTiem).OrderByDescending(p => p.NGAY_TIEM).FirstOrDefault();

            return record?.NGAY_TIEM;
        }

        /// <summary>
        /// The inner joins drop any dose without a matching CAN_BO row, follow-up row or reaction
        /// row. The aliases match ThongTinTiemChungBO property names so SqlQuery can map them.
        /// DISTINCT only removes fully identical rows, so one dose with two reaction times comes
        /// back as two rows.
        /// </summary>
        public List<ThongTinTiemChungBO> GetThongTinTiemChung(decimal DoiTuongID, decimal KeHoachTiemID)
        {
            string query = @"select distinct vx.TEN_VACXIN TenVacXin, lst.THU_TU_MUI_TIEM ThuTuMuiTiem, cb.TEN_CAN_BO TenCanBo, lst.NGAY_TIEM NgayTiem, lspu.NGAY_PHAN_UNG NgayGioPhanUng 
                            from LICH_SU_TIEM_2 lst
                            join VACXIN_2 vx on lst.VACXIN_ID = vx.VACXIN_ID
                            join CAN_BO cb on lst.CAN_BO_TIEM = cb.CAN_BO_ID
                            join THEO_DOI_SAU_TIEM tdst on lst.DOI_TUONG_ID = tdst.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID = tdst.KE_HOACH_TIEM_ID
                            join LICH_SU_PHAN_UNG_SAU_TIEM lspu on tdst.THEO_DOI_SAU_TIEM_ID = lspu.THEO_DOI_SAU_TIEM_ID
                            where lst.IS_ACTIVE = 0
                            and vx.IS_ACTIVE = 0
                            and tdst.IS_ACTIVE = 0
                            and lspu.IS_ACTIVE = 0
                            and lst.DOI_TUONG_ID = :doiTuongID
                            and lst.KE_HOACH_TIEM_ID = :keHoachTiemID
                            and lst.TRANG_THAI_MUI_TIEM = 2";
            // The parameters are added in the order their placeholders appear in the query text.
            List<OracleParameter> OracleParameter = new List<OracleParameter>();
            OracleParameter.Add(new OracleParameter("doiTuongID", DoiTuongID));
            OracleParameter.Add(new OracleParameter("keHoachTiemID", KeHoachTiemID));
            return context.Database.SqlQuery<ThongTinTiemChungBO>(query, OracleParameter.ToArray()).ToList();
        }

        /// <summary>
        /// Multi-plan variant of GetThongTinTiemChung. It LEFT JOINs CAN_BO, so doses with no
        /// matching staff record are still returned with TenCanBo null. The plan filter is built as
        /// ORed bind parameters, one per list entry.
        /// </summary>
        public List<ThongTinTiemChungBO> GetThongTinTiemChungDV(decimal DoiTuongID, List<decimal> ListKeHoachTiemID)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select distinct vx.TEN_VACXIN TenVacXin, lst.THU_TU_MUI_TIEM ThuTuMuiTiem, ");
            sql.Append(@" cb.TEN_CAN_BO TenCanBo, lst.NGAY_TIEM NgayTiem, lspu.NGAY_PHAN_UNG NgayGioPhanUng ");
            sql.Append(@" from LICH_SU_TIEM_2 lst ");
            sql.Append(@" join VACXIN_2 vx on lst.VACXIN_ID = vx.VACXIN_ID ");
            sql.Append(@" left join CAN_BO cb on lst.CAN_BO_TIEM = cb.CAN_BO_ID ");
            sql.Append(@" join THEO_DOI_SAU_TIEM tdst on lst.DOI_TUONG_ID = tdst.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID = tdst.KE_HOACH_TIEM_ID ");
            sql.Append(@" join LICH_SU_PHAN_UNG_SAU_TIEM lspu on tdst.THEO_DOI_SAU_TIEM_ID = lspu.THEO_DOI_SAU_TIEM_ID ");
            sql.Append(@" where lst.IS_ACTIVE = 0 ");
            sql.Append(@" and vx.IS_ACTIVE = 0 ");
            sql.Append(@" and tdst.IS_ACTIVE = 0 ");
            sql.Append(@" and tdst.IS_ACTIVE = 0 ");
            sql.Append(@" and lspu.IS_ACTIVE = 0 ");
            sql.Append(@" and lst.DOI_TUONG_ID = :doiTuongID ");
            sql.Append(@" and lst.TRANG_THAI_MUI_TIEM = 2 ");
            // The parenthesis opened here is only closed by the loop's last iteration. The list
            // therefore needs at least one id for the SQL to be complete.
            sql.Append(@" and ( ");

            List<OracleParameter> OracleParameter = new List<OracleParameter>();
            OracleParameter.Add(new OracleParameter("doiTuongID", DoiTuongID));

            // Each id gets its own numbered bind parameter, so values are never spliced into the
            // SQL text. For [5, 7] the loop appends "(lst.KE_HOACH_TIEM_ID = :keHoachTiemID0 ) OR
            // (lst.KE_HOACH_TIEM_ID = :keHoachTiemID1 ))". doiTuongID is added first, matching the
            // order of placeholders in the text.
            for (int i = 0; i < ListKeHoachTiemID.Count; i++)
            {
                string paramName = "keHoachTiemID" + i;
                OracleParameter.Add(new OracleParameter(paramName, ListKeHoachTiemID[i]));
                if (i < ListKeHoachTiemID.Count - 1)
                {
                    sql.Append(@"  (lst.KE_HOACH_TIEM_ID = :" + paramName + " ) OR ");
                }
                else
                {
                    sql.Append(@"  (lst.KE_HOACH_TIEM_ID = :" + paramName + " ))");
                }
            }

            // Runs the assembled SQL with the collected parameters and maps each row onto
            // ThongTinTiemChungBO by the column aliases.
            return context.Database.SqlQuery<ThongTinTiemChungBO>(sql.ToString(), OracleParameter.ToArray()).ToList();
        }
    }   
}

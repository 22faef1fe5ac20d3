/*
 * Recomputes vaccination bookkeeping for one doi_tuong after its LICH_SU_TIEM_2 history changes.
 * It ranks that person's doses per vaccine into thu_tu_mui_tiem, then rebuilds the person's
 * LICH_SU_TIEM_KHANG_NGUYEN rows with per-antigen ordinals. When a vaccine id is given, it sets
 * DU_MUI_COVID if the highest dose order equals the largest LAN_TIEM in that vaccine's
 * PHAC_DO_KHANG_NGUYEN rows. Finally it calls DanhDauDoiTuongDongBoLichSuTiem and the
 * Elasticsearch sync. The statements run in this order on one connection, so later steps read the
 * ranks written by the first UPDATE.
 */
using Business.Business.Elasticsearch;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class LichSuTiem2Business : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// doiTuongId is matched against both DOI_TUONG_ID and DOI_TUONG_2_ID columns; a vac_xin_id
        /// of zero or less skips only the completion check.
        /// </summary>
        public async Task CapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDDCoVid(decimal doiTuongId, int vac_xin_id)
        {
            try
            {
                using (var cnn = GetDbConnection())
                {
                    cnn.Open();
                    var dp = new DynamicParameters();

                    // RANK partitions by vaccine, so each vaccine's doses count from 1, ordered by
                    // ngay_tiem; equal dates share a rank and leave a gap, e.g. dates d1, d1, d2
                    // give 1, 1, 3. The subquery and the outer WHERE use the same filters, so
                    // every updated row finds a rank.
                    var sql = $@"UPDATE lich_su_tiem_2 l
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
                    // Both placeholders get the same id so the ranked subset and the updated rows
                    // cover the same person.
                    dp.Add("doiTuongId1", doiTuongId);
                    dp.Add("doiTuongId2", doiTuongId);
                    await cnn.ExecuteAsync(sql, dp);

                    // Clearing the person's rows first makes the following INSERT a full rebuild;
                    // without it, each call would add duplicate rows.
                    var xoaLsstkn = $@"DELETE FROM LICH_SU_TIEM_KHANG_NGUYEN
                                    WHERE DOI_TUONG_ID = :doiTuongId1";
                    var dp_xoaLsstkn = new DynamicParameters();
                    dp_xoaLsstkn.Add($"doiTuongId1", doiTuongId);
                    await cnn.ExecuteAsync(xoaLsstkn, dp_xoaLsstkn);


                    // Joining on VACXIN_ID yields one row per antigen of each dose, so a dose of a
                    // vaccine with three antigens produces three rows. STT ranks within an antigen
                    // by date and then LICH_SU_TIEM_ID, which breaks same-day ties. STT_VGB ranks
                    // separately within each VGBSS_24H value. Only status 2 doses with a date are
                    // included, unlike the status 2 or 3 ranking above.
                    var truyVanLsstkn = $@"INSERT INTO LICH_SU_TIEM_KHANG_NGUYEN (DOI_TUONG_ID,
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
                    var dp_truyVanLsstkn = new DynamicParameters();
                    dp_truyVanLsstkn.Add("doiTuongId1", doiTuongId);
                    dp_truyVanLsstkn.Add("doiTuongId2", doiTuongId);
                    await cnn.ExecuteAsync(truyVanLsstkn, dp_truyVanLsstkn);

                    if (vac_xin_id > 0)
                    {
                        // NVL turns "no active doses of this vaccine" into 0, and the constant
                        // LAN_TIEM column fills the other field of ThongTinTCDDCovid; this reads
                        // the ranks written by the first UPDATE.
                        string sql_lan_tiem = $@"select nvl(max(l.THU_TU_MUI_TIEM),0) THU_TU_MUI_TIEM, 0 LAN_TIEM  from lich_su_tiem_2 l
                                                    where l.vacxin_id = :VACXIN_ID
                                                    and l.doi_tuong_id         = :DOI_TUONG_2_ID
                                                    and l.is_active          = 0 ";
                        var oracleParams = new List<OracleParameter>();
                        oracleParams.Add(new OracleParameter("VACXIN_ID", vac_xin_id));
                        oracleParams.Add(new OracleParameter("DOI_TUONG_2_ID", doiTuongId));

                        // An aggregate without GROUP BY returns one row even when nothing matches,
                        // so the null check is a guard rather than an expected case.
                        var laytinhinh_lan_tiem = context.Database.SqlQuery<ThongTinTCDDCovid>(sql_lan_tiem, oracleParams.ToArray()).FirstOrDefault();
                        if (laytinhinh_lan_tiem != null)
                        {
                            // Takes the largest LAN_TIEM across the protocol rows of every antigen
                            // of the vaccine; THU_TU_MUI_TIEM is a constant 0 here.
                            string sql_lanmuitoithieu = $@"SELECT 0 THU_TU_MUI_TIEM, nvl(MAX(c.LAN_TIEM),0) LAN_TIEM
                                                FROM VACXIN_2 a
                                                JOIN VACXIN_KHANG_NGUYEN b
                                                ON a.VACXIN_ID = b.VACXIN_ID
                                                JOIN PHAC_DO_KHANG_NGUYEN c
                                                ON b.KHANG_NGUYEN_ID = c.KHANG_NGUYEN_ID
                                                WHERE a.IS_ACTIVE    = 0
                                                AND b.IS_ACTIVE      =0
                                                AND c.IS_ACTIVE      = 0
                                                AND a.VACXIN_ID      =:VACXIN_ID  ";

                            var oracleParams1 = new List<OracleParameter>();
                            oracleParams1.Add(new OracleParameter("VACXIN_ID", vac_xin_id));

                            var laytinhinhlanmuitieutoithieu = context.Database.SqlQuery<ThongTinTCDDCovid>(sql_lanmuitoithieu, oracleParams1.ToArray()).FirstOrDefault();
                            // Only an exact match counts: with a highest dose order of 2 and a
                            // maximum LAN_TIEM of 2 the flags are set, but an order of 3 against 2
                            // does not set them. The LAN_TIEM > 0 test keeps a vaccine with no
                            // protocol rows and no doses, where both sides are 0, from matching.
                            if (laytinhinhlanmuitieutoithieu != null && laytinhinh_lan_tiem.THU_TU_MUI_TIEM == laytinhinhlanmuitieutoithieu.LAN_TIEM && laytinhinhlanmuitieutoithieu.LAN_TIEM > 0)
                            {
                                var dp_tt_1 = new DynamicParameters();


                                // The NVL condition leaves rows already flagged untouched, so
                                // NGAY_DU_MUI_COVID keeps the database time of the first
                                // completion.
                                var sql_tt_1 = $@"UPDATE DOI_TUONG_2 dtp 
                                                    SET dtp.DU_MUI_COVID = 1, 
                                                    dtp.NGAY_DU_MUI_COVID = sysdate
                                                    where dtp.DOI_TUONG_2_ID=:DOI_TUONG_2_ID and nvl(dtp.DU_MUI_COVID,0) != 1 ";
                                dp_tt_1.Add("NgayTiem", DateTime.Now);
                                dp_tt_1.Add("DOI_TUONG_2_ID", doiTuongId);
                                await cnn.ExecuteAsync(sql_tt_1, dp_tt_1);

                                var dp_tt_2 = new DynamicParameters();


                                // Applies the same flag and date to DOI_TUONG_2_COVID under the
                                // same first-time-only condition.
                                var sql_tt_2 = $@"UPDATE DOI_TUONG_2_COVID dtp 
                                                    SET dtp.DU_MUI_COVID = 1, 
                                                    dtp.NGAY_DU_MUI_COVID = sysdate
                                                    where dtp.DOI_TUONG_2_ID=:DOI_TUONG_2_ID and nvl(dtp.DU_MUI_COVID,0) != 1 ";
                                dp_tt_2.Add("NgayTiem", DateTime.Now);
                                dp_tt_2.Add("DOI_TUONG_2_ID", doiTuongId);
                                await cnn.ExecuteAsync(sql_tt_2, dp_tt_2);
                            }
                        }
                    }

                    // Runs whether or not the completion flags were set.
                    DanhDauDoiTuongDongBoLichSuTiem(doiTuongId);

                    try
                    {
                        // Exceptions from the Elasticsearch sync are caught here and never reach
                        // the outer handler, so the database changes made above remain and the
                        // method still returns normally.
                        ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                        await elasticsearchBusiness.CovidDongBoTheoDoiTuong(doiTuongId);
                    }
                    catch (Exception ex) { }

                    cnn.Close();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Statements already executed in this method stay applied; the error is logged and
                // then rethrown to the caller.
                log.Error("Loi cap nhat lich su tiem", ex);
                throw ex;
            }
        }
    }
}

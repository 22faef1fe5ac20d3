/*
 * Reverses the vaccination records one subject has under one vaccination plan, and checks whether
 * a subject is still listed in an open plan. The reversal runs on one database transaction: it
 * flips IS_ACTIVE from 0 to 1 on reception, screening and injection rows, then on the follow-up
 * record and its reaction and treatment rows, then on the injection-history rows, deleting their
 * antigen, IPV and DPT-VGB-HIB detail rows. It then calls SoDoCoTheBusiness for the subject and
 * resets the subject's listing status. Any failure rolls every step back and rethrows.
 */
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using System.Data.Entity;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Every helper business object is built on this class's own context, so their Save calls
        /// and the raw SQL go through the transaction opened below.
        /// </summary>
        public void XoaDuLieuTiemCuaDoiTuongPhatsinh(decimal doiTuongId, decimal keHoachTiemId, decimal userId)
        {
            using (var tran = context.Database.BeginTransaction())
            {
                try
                {
                    TheoDoiSauTiemBusiness _theoDoiSTBussiness = new TheoDoiSauTiemBusiness(context);
                    LichSuTiem2Business _lstus = new LichSuTiem2Business(context);
                    var _dsttBus = new DanhSachTreTiemBusiness(context);

                    // The same two parameters serve the three UPDATEs and the two SELECTs that
                    // follow. They are added plan first, subject second, matching the order the
                    // placeholders appear in each statement.
                    List<OracleParameter> lstParam = new List<OracleParameter>();
                    lstParam.Add(new OracleParameter("pKE_HOACH_TIEM_ID", keHoachTiemId));
                    lstParam.Add(new OracleParameter("pDOI_TUONG_ID", doiTuongId));

                    // Each UPDATE only touches rows still at IS_ACTIVE = 0, so running the method
                    // twice leaves already-flipped rows alone and simply updates nothing.
                    var sql = @"UPDATE TIEP_DON td
                                SET td.IS_ACTIVE          = 1
                                WHERE td.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                AND td.DOI_TUONG_ID       = :pDOI_TUONG_ID
                                AND td.IS_ACTIVE = 0";

                    context.Database.ExecuteSqlCommand(sql, lstParam.ToArray());

                    sql = @"UPDATE KHAM_SANG_LOC ksl
                            SET ksl.IS_ACTIVE          = 1
                            WHERE ksl.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                            AND ksl.DOI_TUONG_ID       = :pDOI_TUONG_ID
                            AND ksl.IS_ACTIVE = 0";

                    context.Database.ExecuteSqlCommand(sql, lstParam.ToArray());

                    //update xoa thuc hien tiem
                    sql = @"UPDATE THUC_HIEN_TIEM tht
                                    SET tht.IS_ACTIVE          = 1
                                    WHERE tht.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                    AND tht.DOI_TUONG_ID       = :pDOI_TUONG_ID
                                    AND tht.IS_ACTIVE = 0";

                    context.Database.ExecuteSqlCommand(sql, lstParam.ToArray());

                    // Only the first matching follow-up row is taken; if several match, the rest
                    // keep IS_ACTIVE = 0 and their reaction and treatment rows are not touched.
                    sql = @"select *
                                from THEO_DOI_SAU_TIEM tdst
                                where tdst.IS_ACTIVE = 0 
                                and tdst.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                AND tdst.DOI_TUONG_ID       = :pDOI_TUONG_ID";
                    var dataTDST = context.Database.SqlQuery<THEO_DOI_SAU_TIEM>(sql, lstParam.ToArray()).FirstOrDefault();
                    if (dataTDST != null)
                    {
                        dataTDST.IS_ACTIVE = 1;
                        dataTDST.NGAY_SUA = DateTime.Now;
                        dataTDST.NGUOI_SUA = userId;
                        _theoDoiSTBussiness.Save(dataTDST);

                        // The reaction and treatment UPDATEs depend on the follow-up id, so they
                        // run only when a follow-up row was found. Both statements reuse this one
                        // parameter list.
                        List<OracleParameter> lstParam2 = new List<OracleParameter>();
                        var sql2 = @"UPDATE LICH_SU_PHAN_UNG_SAU_TIEM lspu
                                    SET lspu.IS_ACTIVE              = 1
                                    WHERE lspu.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID
                                    AND lspu.IS_ACTIVE             = 0";
                        lstParam2.Add(new OracleParameter("pTHEO_DOI_ID", dataTDST.THEO_DOI_SAU_TIEM_ID));
                        context.Database.ExecuteSqlCommand(sql2, lstParam2.ToArray());

                        sql2 = @"UPDATE XU_TRI_SAU_TIEM xt
                                    SET xt.IS_ACTIVE              = 1
                                    WHERE xt.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID
                                    AND xt.IS_ACTIVE              = 0";
                        context.Database.ExecuteSqlCommand(sql2, lstParam2.ToArray());
                    }

                    sql = @"SELECT *
                                FROM LICH_SU_TIEM_2 lst
                                WHERE lst.IS_ACTIVE      = 0
                                AND lst.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                AND lst.DOI_TUONG_ID     = :pDOI_TUONG_ID";
                    // Unlike the follow-up step, every matching history row is processed, and each
                    // gets its own flip, save and detail deletion.
                    var listLSTM = context.Database.SqlQuery<LICH_SU_TIEM_2>(sql, lstParam.ToArray()).ToList();
                    if (listLSTM != null && listLSTM.Count > 0)
                    {
                        foreach (var item in listLSTM)
                        {
                            item.IS_ACTIVE = 1;
                            item.NGAY_SUA = DateTime.Now;
                            item.NGUOI_SUA = userId;
                            _lstus.Save(item);

                            List<OracleParameter> lstParam2 = new List<OracleParameter>();
                            // One anonymous PL/SQL block deletes the three kinds of detail rows in
                            // a single round trip. Each placeholder has its own distinct name, so
                            // every occurrence is bound by its own parameter.
                            var sql2 = @"begin
                                                              DELETE FROM LICH_SU_TIEM_KHANG_NGUYEN WHERE LICH_SU_TIEM_ID = :pLICH_SU_TIEM_ID_1 and doi_tuong_id=:pDOI_TUONG_ID_1;
                                                              DELETE FROM LICH_SU_IPV   WHERE lich_su_tiem_id = :pLICH_SU_TIEM_ID_2 and doi_tuong_id=:pDOI_TUONG_ID_2;
                                                              DELETE FROM LICH_SU_DPT_VGB_HIB WHERE LICH_SU_TIEM_ID = :pLICH_SU_TIEM_ID_3 and doi_tuong_id=:pDOI_TUONG_ID_3;
                                           end;

                        ";
                            // The six parameters are added in the same order as the placeholders
                            // in the block, alternating history id and subject id. Where binding
                            // is by position, this order must not change.
                            lstParam2.Add(new OracleParameter("pLICH_SU_TIEM_ID_1", item.LICH_SU_TIEM_ID));
                            lstParam2.Add(new OracleParameter("pDOI_TUONG_ID_1", doiTuongId));
                            lstParam2.Add(new OracleParameter("pLICH_SU_TIEM_ID_2", item.LICH_SU_TIEM_ID));
                            lstParam2.Add(new OracleParameter("pDOI_TUONG_ID_2", doiTuongId));
                            lstParam2.Add(new OracleParameter("pLICH_SU_TIEM_ID_3", item.LICH_SU_TIEM_ID));
                            lstParam2.Add(new OracleParameter("pDOI_TUONG_ID_3", doiTuongId));
                            context.Database.ExecuteSqlCommand(sql2, lstParam2.ToArray());
                        }
                    }

                    // This runs after the history rows are handled and before the listing status
                    // is reset, still inside the transaction.
                    SoDoCoTheBusiness _soDoCoTheBus = new SoDoCoTheBusiness(context);
                    _soDoCoTheBus.XoaSoDoCoTheSoSinh(doiTuongId);

                    // The join restricts the listing row to detail lines of the given plan, and
                    // both the listing row and the plan detail must be at IS_ACTIVE = 0.
                    sql = @"select dstt.* 
                                from DANH_SACH_TRE_TIEM dstt
                                join KE_HOACH_TIEM_CHI_TIET khct on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khct.KE_HOACH_TIEM_CHI_TIET_ID
                                where dstt.IS_ACTIVE = 0
                                and khct.IS_ACTIVE = 0
                                and khct.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                and dstt.DOI_TUONG_ID = :pDOI_TUONG_ID";
                    var dataDSTT = context.Database.SqlQuery<DANH_SACH_TRE_TIEM>(sql, lstParam.ToArray()).FirstOrDefault();
                    if (dataDSTT != null)
                    {
                        // Here the status column TRANG_THAI is set to 0 instead of flipping
                        // IS_ACTIVE, so the row stays visible to queries filtering on IS_ACTIVE =
                        // 0, such as KiemTraDoiTuongDaTrongKeHoachTiemChua.
                        dataDSTT.TRANG_THAI = 0;
                        dataDSTT.NGAY_SUA = DateTime.Now;
                        dataDSTT.NGUOI_SUA = userId;
                        _dsttBus.Save(dataDSTT);
                    }
                    // Commit is reached only if every statement and Save above succeeded; an
                    // exception at any step skips it and goes to the rollback.
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // The exception is rethrown after rollback, so a caller can tell a failed
                    // reversal from a successful one.
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the plan id only when the subject is listed in that plan and the plan is open.
        /// Listing row, plan detail and plan must all be at IS_ACTIVE = 0, and the plan must have
        /// done = 0. Because the plan id is also filtered, the list holds at most one entry; an
        /// empty list means no such listing.
        /// </summary>
        public List<KeHoachTiemDTOPortal> KiemTraDoiTuongDaTrongKeHoachTiemChua(decimal DoiTuongId, decimal ke_hoach_tiem_id)
        {
            // DISTINCT collapses the several listing rows a subject has across a plan's detail
            // lines, e.g. three detail lines give one id, not three.
            string query = @" SELECT DISTINCT k.ke_hoach_tiem_id
                                    FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                    ON kct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                                    JOIN ke_hoach_tiem k
                                    ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                    JOIN doi_tuong_2 dt
                                    ON dt.doi_tuong_2_id    = dstt.doi_tuong_id
                                    WHERE dt.doi_tuong_2_id = :DoiTuongId
                                    AND dstt.is_active      = 0
                                    AND kct.is_active       = 0
                                    AND k.done              = 0
                                    AND k.is_active         = 0
                                    AND k.ke_hoach_tiem_id  = :ke_hoach_tiem_id
                                ";

            // The Dapper parameter names match the :DoiTuongId and :ke_hoach_tiem_id placeholders
            // in the query, so each value reaches its own placeholder.
            DynamicParameters dyParam = new DynamicParameters();
            dyParam.Add("DoiTuongId", DoiTuongId);
            dyParam.Add("ke_hoach_tiem_id", ke_hoach_tiem_id);
            return Query<KeHoachTiemDTOPortal>(query, dyParam).ToList();
        }
    }
}

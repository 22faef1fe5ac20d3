/*
 * Reads and writes the per-session dose list (DANH_SACH_VACXIN_TIEM), whose rows are identified by
 * session ID, vaccine ID and dose number. Writes go through the repository built in the
 * constructor: Save inserts or updates one entity and commits, and DeleteDanhSachVacxinTiemByKHTCT
 * uses Save to set IS_ACTIVE, while XoaDanhSachVacxinTiem sets the same flag with a direct UPDATE.
 * Reads take three routes: LINQ over context, SQL through Entity Framework's Database API, and SQL
 * through the base helpers Query, QueryFirst and GetDbConnection. No method here deletes rows
 * physically; reads that filter keep only IS_ACTIVE 0 in SQL or NOT_IS_ACTIVE in LINQ, so whether
 * a method applies that filter decides whether removed rows appear. Several SQL readers also join
 * the person listing, history and vaccine tables to report, per person, which doses are due and
 * what was already recorded.
 */
using Payment.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using Model.TCMR;
using Business.CommonBusiness;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System.Threading.Tasks;

namespace Business.Business
{
    public class DanhSachVacxinTiemBusiness : GenericBussiness<DANH_SACH_VACXIN_TIEM>
    {
        /// <summary>
        /// The base receives null, and repository is then set here to a
        /// DanhSachVacXinTiemRepository built on the given context, which is null when the caller
        /// passes none; Save and DeleteDanhSachVacxinTiemByKHTCT both work through this repository.
        /// </summary>
        public DanhSachVacxinTiemBusiness(Entities context = null)
            : base(null)
        {
            repository = new DAL.Repository.DanhSachVacXinTiemRepository(context);
        }

        /// <summary>
        /// Save Danh_Sach_Vacxin_Tiem
        /// </summary>
        /// <param name="dsvt"></param>
        /// <returns></returns>
        public decimal Save(DANH_SACH_VACXIN_TIEM dsvt)
        {
            try
            {
                // An ID of 0 marks an entity that has never been stored, so it is inserted; any
                // other value is treated as an existing row and updated, so a caller that sets a
                // nonzero ID on a new entity gets an update rather than an insert.
                if (dsvt.DANH_SACH_VACXIN_TIEM_ID == 0)
                {
                    repository.Insert(dsvt);
                }
                else
                {
                    repository.Update(dsvt);
                }
                // Insert and Update only stage the change and this call writes it, so the ID
                // returned next is read after the write; for an insert it holds the new key only
                // if the save puts the key back on dsvt.
                repository.Save();
                return dsvt.DANH_SACH_VACXIN_TIEM_ID;
            }
            catch (Exception ex)
            {
                // Any failure from the repository reaches the caller as a plain Exception that
                // carries the same message text.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lists the dose rows of one session that pass the NOT_IS_ACTIVE filter, with the
        /// MUI_TIEM_ID, vaccine and dose number of each. VACXIN_ID and THU_TU_MUI_TIEM are read
        /// through .Value, so both columns are expected to be filled on live rows.
        /// </summary>
        public List<MuiTiem2BO> GetDanhSachVacxinTiemByKeHoachTiemChiTiet(decimal KE_HOACH_TIEM_CHI_TIET_ID)
        {
            return context.DANH_SACH_VACXIN_TIEM.Where(dsvxt =>
                    dsvxt.KE_HOACH_TIEM_CHI_TIET_ID == KE_HOACH_TIEM_CHI_TIET_ID &&
                    dsvxt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE)
                .Select(dsvxt => new MuiTiem2BO
                {
                    MUI_TIEM_ID = dsvxt.MUI_TIEM_ID,
                    VACXIN_ID = dsvxt.VACXIN_ID.Value,
                    THU_TU_MUI_TIEM = dsvxt.THU_TU_MUI_TIEM.Value
                }).ToList();
        }

        /// <summary>
        /// Same rows as GetDanhSachVacxinTiemByKeHoachTiemChiTiet, but only vaccine and dose number
        /// are filled: a null dose number comes back as 0 instead of going through .Value, and
        /// MUI_TIEM_ID stays at its default.
        /// </summary>
        public List<MuiTiem2BO> GetDanhSachVacxinVaThuTuTiemByKHTCT(decimal KE_HOACH_TIEM_CHI_TIET_ID)
        {
            return context.DANH_SACH_VACXIN_TIEM.Where(dsvxt =>
                dsvxt.KE_HOACH_TIEM_CHI_TIET_ID == KE_HOACH_TIEM_CHI_TIET_ID &&
                dsvxt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE
                ).Select(dsvxt => new MuiTiem2BO
                {
                    VACXIN_ID = dsvxt.VACXIN_ID.Value,
                    THU_TU_MUI_TIEM = dsvxt.THU_TU_MUI_TIEM != null ? dsvxt.THU_TU_MUI_TIEM.Value : (short)0
                }).ToList();
        }
        /// <summary>
        /// Batch form over several sessions: Contains over ListKHTCTID becomes an IN list in the
        /// query, and each result carries its KE_HOACH_TIEM_CHI_TIET_ID so the caller can group by
        /// session. A null dose number maps to 0, and an empty ID list matches no rows.
        /// </summary>
        public List<MuiTiem2BO> GetDanhSachVacxinVaThuTuTiemByListKHTCT(List<decimal> ListKHTCTID)
        {
            return context.DANH_SACH_VACXIN_TIEM.Where(dsvxt =>
                ListKHTCTID.Contains(dsvxt.KE_HOACH_TIEM_CHI_TIET_ID) &&
                dsvxt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE
                ).Select(dsvxt => new MuiTiem2BO
                {
                    MUI_TIEM_ID = dsvxt.MUI_TIEM_ID,
                    VACXIN_ID = dsvxt.VACXIN_ID.Value,
                    THU_TU_MUI_TIEM = dsvxt.THU_TU_MUI_TIEM != null ? dsvxt.THU_TU_MUI_TIEM.Value : (short)0,
                    KE_HOACH_TIEM_CHI_TIET_ID = dsvxt.KE_HOACH_TIEM_CHI_TIET_ID
                }).ToList();
        }

        /// <summary>
        /// Pairs each live dose row of the session with live MUI_TIEM_2 rows that have the same
        /// vaccine and dose number. SelectMany followed by Where acts as an inner join: a dose row
        /// with no match drops out, and one with several matches appears once per match.
        /// TEN_MUI_TIEM comes from MUI_TIEM_2, while MUI_TIEM_ID comes from the session row.
        /// </summary>
        public List<MuiTiem2BO> GetDanhSachVacxinTiemByKeHoachTiemChiTietNew(decimal KE_HOACH_TIEM_CHI_TIET_ID)
        {
            return context.DANH_SACH_VACXIN_TIEM.Where(dsvxt =>
                dsvxt.KE_HOACH_TIEM_CHI_TIET_ID == KE_HOACH_TIEM_CHI_TIET_ID &&
                dsvxt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE)
                .SelectMany(dsvxt => context.MUI_TIEM_2, (dsvxt, mt) => new { dsvxt, mt })
                .Where(x => x.mt.VACXIN_ID == x.dsvxt.VACXIN_ID &&
                             x.mt.THU_TU_MUI_TIEM == x.dsvxt.THU_TU_MUI_TIEM &&
                             x.dsvxt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE &&
                             x.mt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE)
                .Select(x => new MuiTiem2BO
                {
                    MUI_TIEM_ID = x.dsvxt.MUI_TIEM_ID,
                    TEN_MUI_TIEM = x.mt.TEN_MUI_TIEM,
                    VACXIN_ID = x.mt.VACXIN_ID.Value,
                    THU_TU_MUI_TIEM = x.mt.THU_TU_MUI_TIEM
                }).ToList();
        }

        /// <summary>
        /// Runs the same join as GetDanhSachVacxinTiemByKeHoachTiemChiTietNew but returns the
        /// MUI_TIEM_ID of each matched MUI_TIEM_2 row. The same ID repeats when several session
        /// rows match one MUI_TIEM_2 row.
        /// </summary>
        public List<int> GetListVacXinIDTheoKeHoachNew(decimal KE_HOACH_TIEM_CHI_TIET_ID)
        {
            return context.DANH_SACH_VACXIN_TIEM.Where(dsvxt =>
                dsvxt.KE_HOACH_TIEM_CHI_TIET_ID == KE_HOACH_TIEM_CHI_TIET_ID &&
                dsvxt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE)
                .SelectMany(dsvxt => context.MUI_TIEM_2, (dsvxt, mt) => new { dsvxt, mt })
                .Where(x => x.mt.VACXIN_ID == x.dsvxt.VACXIN_ID &&
                             x.mt.THU_TU_MUI_TIEM == x.dsvxt.THU_TU_MUI_TIEM &&
                             x.dsvxt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE &&
                             x.mt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE)
                .Select(x => x.mt.MUI_TIEM_ID)
                .ToList();
        }

        public List<VacXinTheoKeHoach> GetDanhSachVacXinTiem(decimal DOI_TUONG_ID, decimal KE_HOACH_TIEM_CHI_TIET_ID)
        {
            // For each live vaccine of the session this gives the person's next dose number: the
            // highest THU_TU_MUI_TIEM among their live LICH_SU_TIEM_2 rows with the status passed
            // below, plus 1. Example: history doses 1 and 2 give 3, and no such history gives
            // NVL(null,0)+1 = 1. The maximum covers all of the person's history for that vaccine,
            // not only this plan, and GROUP BY folds several dose rows of one vaccine into one
            // result.
            string sql = @"SELECT VACXIN_ID as VacxinID,  TEN_VACXIN as TenVacXin, (NVL(MaxDaTiem,0) + 1) as ThuTuMuiTiem 
                        FROM (   
                        SELECT vx.VACXIN_ID VACXIN_ID, vx.TEN_VACXIN TEN_VACXIN,     
                        (SELECT MAX(lst.THU_TU_MUI_TIEM)     
                        FROM LICH_SU_TIEM_2 lst     WHERE vx.VACXIN_ID          = lst.VACXIN_ID     AND lst.DOI_TUONG_ID        = :pDOI_TUONG_ID    
                        AND lst.TRANG_THAI_MUI_TIEM = :pTRANG_THAI_MUI_TIEM     AND lst.IS_ACTIVE           = 0     ) MaxDaTiem   
                        FROM VACXIN_2 vx   
                        JOIN DANH_SACH_VACXIN_TIEM dsvt ON dsvt.VACXIN_ID = vx.VACXIN_ID   
                        JOIN KE_HOACH_TIEM_CHI_TIET khtct on dsvt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                        WHERE vx.IS_ACTIVE = 0 
                        and dsvt.IS_ACTIVE = 0
                        and khtct.IS_ACTIVE = 0
                        and khtct.KE_HOACH_TIEM_CHI_TIET_ID = :pKHTCT_ID
                        GROUP BY vx.VACXIN_ID,     vx.TEN_VACXIN   ) ";

            // The parameters are added in the order their placeholders appear in the SQL, which
            // keeps them correct whether the provider binds by name or by position; keep both in
            // step when editing.
            var parammeter = new List<OracleParameter>();
            parammeter.Add(new OracleParameter("pDOI_TUONG_ID", DOI_TUONG_ID));
            // The status value 2 is fixed here rather than taken from the caller, so only history
            // rows with exactly that TRANG_THAI_MUI_TIEM count towards the maximum.
            parammeter.Add(new OracleParameter("pTRANG_THAI_MUI_TIEM", (short)2));
            parammeter.Add(new OracleParameter("pKHTCT_ID", KE_HOACH_TIEM_CHI_TIET_ID));
            // SqlQuery fills VacXinTheoKeHoach from the column aliases VacxinID, TenVacXin and
            // ThuTuMuiTiem, so those aliases must keep matching the property names.
            return context.Database.SqlQuery<VacXinTheoKeHoach>(sql, parammeter.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the doses due for one person in one session, along with any lot, diluent, date,
        /// status and staff already recorded for that dose under the same plan. The history join
        /// matches on vaccine, plan and dose number, so each listed dose takes its own record.
        /// KhangNguyenVGBSS is above 0 only when three things hold: the vaccine has a live antigen
        /// link with ID 3, the person is at most one month old by MONTHS_BETWEEN on truncated dates,
        /// and the vaccine has exactly one VACXIN_KHANG_NGUYEN row. That count includes inactive
        /// rows. The value is summed over the antigen join rows of each group. SO_MUI_UV does not
        /// enter the query.
        /// </summary>
        public List<VacXinTiemBO> GetDanhSachVacXinKemSoLoDaTiem(decimal DOI_TUONG_ID, decimal KE_HOACH_TIEM_CHI_TIET_ID, int SO_MUI_UV)
        {
            // The inner query yields one row per dose row, per live listing row of the person, per
            // live antigen link. The LEFT JOIN means a vaccine with no live antigen link still
            // yields a row, scored 0. Example: a 20-day-old person listed once, and a vaccine
            // whose only VACXIN_KHANG_NGUYEN row is a live link with ID 3, give 1; the same person
            // listed twice for the session doubles the join rows and gives 2. In the outer LEFT
            // JOIN, a dose with no history gets 0 from NVL for status, staff and tetanus count,
            // and null for lot, diluent and date.
            string sql = @"SELECT temp.VACXIN_ID AS VacxinID,
                                    temp.TEN_VACXIN AS TenVacXin,
                                    temp.THU_TU_MUI_TIEM AS ThuTuMuiTiem,
                                    temp.KhangNguyenVGBSS,
                                    NVL (tt.TRANG_THAI_MUI_TIEM, 0) TrangThaiTiem,
                                    tt.VAT_TU_VACXIN_ID VatTuVacxinIDDaChon,
                                    tt.LO_VACXIN SoLoVacxinDaChon,
                                    tt.VAT_TU_DUNG_MOI_ID VatTuDungMoiIDDaChon,
                                    tt.LO_DUNG_MOI SoLoDungMoiDaChon,
                                    tt.NGAY_TIEM NgayDaTiem,
                                    NVL (tt.SO_MUI_UV, 0) SoMuiUonVan,
                                    tt.LICH_SU_MANG_THAI_ID LichSuMangThaiID,
                                    NVL (tt.CAN_BO_TIEM, 0) CanBoIDDaTiem,
                                    tt.VGBSS_24H VgbssTruoc24h
                                FROM (  SELECT 
                                        a.VACXIN_ID,
                                        a.TEN_VACXIN,
                                        a.THU_TU_MUI_TIEM,
                                        a.KE_HOACH_TIEM_ID,
                                        SUM(KhangNguyenVGBSS) as KhangNguyenVGBSS
                                        FROM
                                        (
                                        SELECT vx.VACXIN_ID VACXIN_ID,
                                          vx.TEN_VACXIN TEN_VACXIN,
                                          dsvt.THU_TU_MUI_TIEM THU_TU_MUI_TIEM,
                                          khtct.KE_HOACH_TIEM_ID,
                                          (
                                          CASE
                                            WHEN vxkn.KHANG_NGUYEN_ID                       = 3
                                            AND MONTHS_BETWEEN(TRUNC(sysdate), TRUNC(d.ngay_sinh)) <= 1
                                            AND (SELECT COUNT(*) FROM VACXIN_KHANG_NGUYEN vxkn1 where vxkn1.VACXIN_ID = vx.VACXIN_ID) = 1
                                            THEN 1
                                            ELSE 0
                                          END) AS KhangNguyenVGBSS
                                        FROM VACXIN_2 vx
                                        JOIN DANH_SACH_VACXIN_TIEM dsvt
                                        ON dsvt.VACXIN_ID = vx.VACXIN_ID
                                        JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                        ON dsvt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                        JOIN DANH_SACH_TRE_TIEM dstt
                                        ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                        JOIN DOI_TUONG_2 d
                                        ON dstt.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                        AND d.IS_ACTIVE      = 0
                                        LEFT JOIN VACXIN_KHANG_NGUYEN vxkn
                                        ON vx.VACXIN_ID                     = vxkn.VACXIN_ID
                                        AND vxkn.IS_ACTIVE                  = 0
                                        WHERE vx.IS_ACTIVE                  = 0
                                        AND dsvt.IS_ACTIVE                  = 0
                                        AND khtct.IS_ACTIVE                 = 0
                                        AND dstt.IS_ACTIVE                  = 0
                                        AND khtct.KE_HOACH_TIEM_CHI_TIET_ID = :pKHTCT_ID
                                        AND dstt.DOI_TUONG_ID               = :pDOI_TUONG_ID
                                        ) a
                                        GROUP BY 
                                        a.VACXIN_ID,
                                        a.TEN_VACXIN,
                                        a.THU_TU_MUI_TIEM,
                                        a.KE_HOACH_TIEM_ID
                                            ) temp
                                    LEFT JOIN
                                    (SELECT lst.VACXIN_ID,
                                            lst.SO_MUI_UV,
                                            lst.LICH_SU_MANG_THAI_ID,
                                            lst.KE_HOACH_TIEM_ID,
                                            lst.THU_TU_MUI_TIEM,
                                            lst.TRANG_THAI_MUI_TIEM,
                                            lst.VAT_TU_VACXIN_ID,
                                            lst.LO_VACXIN,
                                            lst.VAT_TU_DUNG_MOI_ID,
                                            lst.LO_DUNG_MOI,
                                            lst.NGAY_TIEM,
                                            lst.CAN_BO_TIEM,
                                            lst.VGBSS_24H
                                        FROM LICH_SU_TIEM_2 lst
                                        WHERE lst.DOI_TUONG_ID = :pDOI_TUONG_ID AND lst.IS_ACTIVE = 0) tt
                                        ON     temp.VACXIN_ID = tt.VACXIN_ID
                                            AND tt.KE_HOACH_TIEM_ID = temp.KE_HOACH_TIEM_ID
                                            AND tt.THU_TU_MUI_TIEM = temp.THU_TU_MUI_TIEM";

            // The SQL uses :pDOI_TUONG_ID in two places, and both are filled from this one entry.
            var parameters_hc = new DynamicParameters();
            parameters_hc.Add("pDOI_TUONG_ID", DOI_TUONG_ID);
            parameters_hc.Add("pKHTCT_ID", KE_HOACH_TIEM_CHI_TIET_ID);
            // The connection from GetDbConnection is opened here, and the using block disposes it
            // even if the query throws. ToList reads every row before Close, so the returned list
            // no longer needs the connection. Columns map to VacXinTiemBO by the aliases in the
            // SELECT.
            using (var connection_hc = GetDbConnection())
            {
                connection_hc.Open();
                List<VacXinTiemBO> result = connection_hc.Query<VacXinTiemBO>(sql, parameters_hc).ToList();
                connection_hc.Close();
                return result;
            };
        }

        /// <summary>
        /// Same query and parameters as GetDanhSachVacXinKemSoLoDaTiem, except that birth date and
        /// the live check come from DOI_TUONG_2_COVID instead of DOI_TUONG_2. DOI_TUONG_ID must
        /// therefore be a DOI_TUONG_2_ID of that table, or the inner join drops every row.
        /// </summary>
        public List<VacXinTiemBO> GetDanhSachVacXinKemSoLoDaTiemCovid(decimal DOI_TUONG_ID, decimal KE_HOACH_TIEM_CHI_TIET_ID, int SO_MUI_UV)
        {
            string sql = @"SELECT temp.VACXIN_ID AS VacxinID,
                                    temp.TEN_VACXIN AS TenVacXin,
                                    temp.THU_TU_MUI_TIEM AS ThuTuMuiTiem,
                                    temp.KhangNguyenVGBSS,
                                    NVL (tt.TRANG_THAI_MUI_TIEM, 0) TrangThaiTiem,
                                    tt.VAT_TU_VACXIN_ID VatTuVacxinIDDaChon,
                                    tt.LO_VACXIN SoLoVacxinDaChon,
                                    tt.VAT_TU_DUNG_MOI_ID VatTuDungMoiIDDaChon,
                                    tt.LO_DUNG_MOI SoLoDungMoiDaChon,
                                    tt.NGAY_TIEM NgayDaTiem,
                                    NVL (tt.SO_MUI_UV, 0) SoMuiUonVan,
                                    tt.LICH_SU_MANG_THAI_ID LichSuMangThaiID,
                                    NVL (tt.CAN_BO_TIEM, 0) CanBoIDDaTiem,
                                    tt.VGBSS_24H VgbssTruoc24h
                                FROM (  SELECT 
                                        a.VACXIN_ID,
                                        a.TEN_VACXIN,
                                        a.THU_TU_MUI_TIEM,
                                        a.KE_HOACH_TIEM_ID,
                                        SUM(KhangNguyenVGBSS) as KhangNguyenVGBSS
                                        FROM
                                        (
                                        SELECT vx.VACXIN_ID VACXIN_ID,
                                          vx.TEN_VACXIN TEN_VACXIN,
                                          dsvt.THU_TU_MUI_TIEM THU_TU_MUI_TIEM,
                                          khtct.KE_HOACH_TIEM_ID,
                                          (
                                          CASE
                                            WHEN vxkn.KHANG_NGUYEN_ID                       = 3
                                            AND MONTHS_BETWEEN(TRUNC(sysdate), TRUNC(d.ngay_sinh)) <= 1
                                            AND (SELECT COUNT(*) FROM VACXIN_KHANG_NGUYEN vxkn1 where vxkn1.VACXIN_ID = vx.VACXIN_ID) = 1
                                            THEN 1
                                            ELSE 0
                                          END) AS KhangNguyenVGBSS
                                        FROM VACXIN_2 vx
                                        JOIN DANH_SACH_VACXIN_TIEM dsvt
                                        ON dsvt.VACXIN_ID = vx.VACXIN_ID
                                        JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                        ON dsvt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                        JOIN DANH_SACH_TRE_TIEM dstt
                                        ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                        JOIN DOI_TUONG_2_COVID d
                                        ON dstt.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                        AND d.IS_ACTIVE      = 0
                                        LEFT JOIN VACXIN_KHANG_NGUYEN vxkn
                                        ON vx.VACXIN_ID                     = vxkn.VACXIN_ID
                                        AND vxkn.IS_ACTIVE                  = 0
                                        WHERE vx.IS_ACTIVE                  = 0
                                        AND dsvt.IS_ACTIVE                  = 0
                                        AND khtct.IS_ACTIVE                 = 0
                                        AND dstt.IS_ACTIVE                  = 0
                                        AND khtct.KE_HOACH_TIEM_CHI_TIET_ID = :pKHTCT_ID
                                        AND dstt.DOI_TUONG_ID               = :pDOI_TUONG_ID
                                        ) a
                                        GROUP BY 
                                        a.VACXIN_ID,
                                        a.TEN_VACXIN,
                                        a.THU_TU_MUI_TIEM,
                                        a.KE_HOACH_TIEM_ID
                                            ) temp
                                    LEFT JOIN
                                    (SELECT lst.VACXIN_ID,
                                            lst.SO_MUI_UV,
                                            lst.LICH_SU_MANG_THAI_ID,
                                            lst.KE_HOACH_TIEM_ID,
                                            lst.THU_TU_MUI_TIEM,
                                            lst.TRANG_THAI_MUI_TIEM,
                                            lst.VAT_TU_VACXIN_ID,
                                            lst.LO_VACXIN,
                                            lst.VAT_TU_DUNG_MOI_ID,
                                            lst.LO_DUNG_MOI,
                                            lst.NGAY_TIEM,
                                            lst.CAN_BO_TIEM,
                                            lst.VGBSS_24H
                                        FROM LICH_SU_TIEM_2 lst
                                        WHERE lst.DOI_TUONG_ID = :pDOI_TUONG_ID AND lst.IS_ACTIVE = 0) tt
                                        ON     temp.VACXIN_ID = tt.VACXIN_ID
                                            AND tt.KE_HOACH_TIEM_ID = temp.KE_HOACH_TIEM_ID
                                            AND tt.THU_TU_MUI_TIEM = temp.THU_TU_MUI_TIEM";

            var parameters_hc = new DynamicParameters();
            parameters_hc.Add("pDOI_TUONG_ID", DOI_TUONG_ID);
            parameters_hc.Add("pKHTCT_ID", KE_HOACH_TIEM_CHI_TIET_ID);
            using (var connection_hc = GetDbConnection())
            {
                connection_hc.Open();
                List<VacXinTiemBO> result = connection_hc.Query<VacXinTiemBO>(sql, parameters_hc).ToList();
                connection_hc.Close();
                return result;
            };
        }

        public List<VacXinTiemBO> GetDanhSachVacXinKemSoLoDaTiemByListKHTCT(decimal DOI_TUONG_ID, List<decimal> ListKeHoachTiemChiTietID, int SO_MUI_UV)
        {
            // Differs from the single-session query in two ways: the session filter is an IN list,
            // and the IS_ACTIVE condition on DANH_SACH_TRE_TIEM is commented out, so the person's
            // doses are returned even when their listing row is inactive. GROUP BY and the history
            // join use KE_HOACH_TIEM_ID, so two listed sessions of one plan with the same vaccine
            // and dose number fold into one result row and share one history record.
            string sql = @"SELECT temp.VACXIN_ID AS VacxinID,
                                    temp.TEN_VACXIN AS TenVacXin,
                                    temp.THU_TU_MUI_TIEM AS ThuTuMuiTiem,
                                    temp.KhangNguyenVGBSS,
                                    NVL (tt.TRANG_THAI_MUI_TIEM, 0) TrangThaiTiem,
                                    tt.VAT_TU_VACXIN_ID VatTuVacxinIDDaChon,
                                    tt.LO_VACXIN SoLoVacxinDaChon,
                                    tt.VAT_TU_DUNG_MOI_ID VatTuDungMoiIDDaChon,
                                    tt.LO_DUNG_MOI SoLoDungMoiDaChon,
                                    tt.NGAY_TIEM NgayDaTiem,
                                    tt.VGBSS_24H VgbssTruoc24h,
                                    NVL (tt.CAN_BO_TIEM, 0) CanBoIDDaTiem,
                                    NVL (tt.SO_MUI_UV, 0) SoMuiUonVan,
                                    tt.LICH_SU_MANG_THAI_ID LichSuMangThaiID
                                FROM ( 
                                      SELECT 
                                        a.VACXIN_ID,
                                        a.TEN_VACXIN,
                                        a.THU_TU_MUI_TIEM,
                                        a.KE_HOACH_TIEM_ID,
                                        SUM(KhangNguyenVGBSS) as KhangNguyenVGBSS
                                        FROM
                                        (
                                        SELECT vx.VACXIN_ID VACXIN_ID,
                                          vx.TEN_VACXIN TEN_VACXIN,
                                          dsvt.THU_TU_MUI_TIEM THU_TU_MUI_TIEM,
                                          khtct.KE_HOACH_TIEM_ID,
                                          (
                                          CASE
                                            WHEN vxkn.KHANG_NGUYEN_ID                       = 3
                                            AND MONTHS_BETWEEN(TRUNC(sysdate), TRUNC(d.ngay_sinh)) <= 1
                                            AND (SELECT COUNT(*) FROM VACXIN_KHANG_NGUYEN vxkn1 where vxkn1.VACXIN_ID = vx.VACXIN_ID) = 1
                                            THEN 1
                                            ELSE 0
                                          END) AS KhangNguyenVGBSS
                                        FROM VACXIN_2 vx
                                        JOIN DANH_SACH_VACXIN_TIEM dsvt
                                        ON dsvt.VACXIN_ID = vx.VACXIN_ID
                                        JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                        ON dsvt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                        JOIN DANH_SACH_TRE_TIEM dstt
                                        ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                        JOIN DOI_TUONG_2 d
                                        ON dstt.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                        AND d.IS_ACTIVE      = 0
                                        LEFT JOIN VACXIN_KHANG_NGUYEN vxkn
                                        ON vx.VACXIN_ID                     = vxkn.VACXIN_ID
                                        AND vxkn.IS_ACTIVE                  = 0
                                        WHERE vx.IS_ACTIVE                  = 0
                                        AND dsvt.IS_ACTIVE                  = 0
                                        AND khtct.IS_ACTIVE                 = 0
                                       -- AND dstt.IS_ACTIVE                  = 0
                                        AND ( khtct.KE_HOACH_TIEM_CHI_TIET_ID IN (:pKeHoachTiemChiTietIds))
                                        AND dstt.DOI_TUONG_ID               = :pDOI_TUONG_ID
                                        ) a
                                        GROUP BY 
                                        a.VACXIN_ID,
                                        a.TEN_VACXIN,
                                        a.THU_TU_MUI_TIEM,
                                        a.KE_HOACH_TIEM_ID
                                    ) temp

                                    LEFT JOIN
                                    (SELECT lst.VACXIN_ID,
                                            lst.SO_MUI_UV,
                                            lst.LICH_SU_MANG_THAI_ID,
                                            lst.KE_HOACH_TIEM_ID,
                                            lst.THU_TU_MUI_TIEM,
                                            lst.TRANG_THAI_MUI_TIEM,
                                            lst.VAT_TU_VACXIN_ID,
                                            lst.LO_VACXIN,
                                            lst.VAT_TU_DUNG_MOI_ID,
                                            lst.LO_DUNG_MOI,
                                            lst.NGAY_TIEM,
                                            lst.CAN_BO_TIEM,
                                            lst.VGBSS_24H
                                        FROM LICH_SU_TIEM_2 lst
                                        WHERE lst.DOI_TUONG_ID = :pDOI_TUONG_ID AND lst.IS_ACTIVE = 0) tt
                                        ON     temp.VACXIN_ID = tt.VACXIN_ID
                                            AND tt.KE_HOACH_TIEM_ID = temp.KE_HOACH_TIEM_ID
                                            AND tt.THU_TU_MUI_TIEM = temp.THU_TU_MUI_TIEM";

            var parameters_hc = new DynamicParameters();
            parameters_hc.Add("pDOI_TUONG_ID", DOI_TUONG_ID);
            // ToArray hands Dapper an enumerable value, which it expands into one bind value per
            // ID for the IN clause.
            parameters_hc.Add("pKeHoachTiemChiTietIds", ListKeHoachTiemChiTietID.ToArray());
            using (var connection_hc = GetDbConnection())
            {
                connection_hc.Open();
                List<VacXinTiemBO> result = connection_hc.Query<VacXinTiemBO>(sql, parameters_hc).ToList();
                connection_hc.Close();
                return result;
            };
        }
        /// <summary>
        /// For each given session, this marks the live dose rows inactive one by one through Save.
        /// ret is overwritten on every pass, so the returned text reflects only the last session:
        /// the first message if that session had live rows, the second if it had none. An empty
        /// list returns string.Empty. On an exception the error is logged and the error text is
        /// returned, and rows saved before the failure stay changed.
        /// </summary>
        public string DeleteDanhSachVacxinTiemByKHTCT(List<KE_HOACH_TIEM_CHI_TIET> listKeHoachTiemChiTiet)
        {
            string ret = string.Empty;
            try
            {
                foreach (var itemKHCT in listKeHoachTiemChiTiet)
                {
                    var listDSVXT = All
                        .Where(o => o.KE_HOACH_TIEM_CHI_TIET_ID == itemKHCT.KE_HOACH_TIEM_CHI_TIET_ID &&
                                                o.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE);
                    if (listDSVXT != null && listDSVXT.Count() > 0)
                    {
                        foreach (DANH_SACH_VACXIN_TIEM itemDSVXT in listDSVXT)
                        {
                            if (itemDSVXT != null)
                            {
                                // Removal here is only this flag change: the row stays in the
                                // table, and the NOT_IS_ACTIVE filters used by the readers in this
                                // class skip it from now on.
                                itemDSVXT.IS_ACTIVE = SMSConstant.IS_ACTIVE;
                                // For a row that already has its ID, Save takes the update branch
                                // and commits at once, so each row is written in its own save.
                                Save(itemDSVXT);
                            }
                        }
                        ret = "Xóa danh sách vacxin tiêm thành công";
                    }
                    else
                    {
                        ret = "Không có danh sách vacxin tiêm nào trong hệ thống";
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.Message + "\n" + ex.StackTrace);
                ret = "Có lỗi khi xóa danh sách vacxin tiêm";
            }
            return ret;
        }

        /// <summary>
        /// Returns the full DANH_SACH_VACXIN_TIEM rows of one session that pass the NOT_IS_ACTIVE
        /// filter, read through All rather than through context.
        /// </summary>
        public List<DANH_SACH_VACXIN_TIEM> GetListByKeHoachTiemChiTietID(decimal KeHoachTiemChiTietID)
        {
            var listDSVXT = All
                .Where(o => o.KE_HOACH_TIEM_CHI_TIET_ID == KeHoachTiemChiTietID &&
                                                o.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE).ToList();

            return listDSVXT;
        }

        /// <summary>
        /// Returns the vaccine IDs of the session's live dose rows, but only when the person has a
        /// live listing row in that session; otherwise the list is empty. Because the join is on
        /// session ID alone, each dose row appears once per live listing row of the person: a
        /// vaccine with doses 1 and 2 gives its ID twice, and a person listed twice doubles every
        /// entry. VACXIN_ID is cast to int.
        /// </summary>
        public List<int> GetListVacXinIDTheoKeHoach(decimal KeHoachTiemChiTietID, decimal DoiTuongID)
        {
            return context.DANH_SACH_VACXIN_TIEM
                    .Join(context.DANH_SACH_TRE_TIEM, dsvt => dsvt.KE_HOACH_TIEM_CHI_TIET_ID, dstt => dstt.KE_HOACH_TIEM_CHI_TIET_ID, (dsvt, dstt) => new { dsvt, dstt })
                            .Where(x => x.dsvt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE &&
                                        x.dstt.IS_ACTIVE == SMSConstant.NOT_IS_ACTIVE &&
                                        x.dsvt.KE_HOACH_TIEM_CHI_TIET_ID == KeHoachTiemChiTietID &&
                                        x.dstt.DOI_TUONG_ID == DoiTuongID)
                                    .Select(x => (int)x.dsvt.VACXIN_ID).ToList();


        }

        public List<DoiTuongVacxin> GetDsDoiTuongSuaMuiTiem(decimal KeHoachTiemId)
        {
            // Produces one row per listed person, per live dose row, for each live session of the
            // plan. The LEFT JOINs keep people in sessions that have no live dose rows, with null
            // vaccine fields, and keep a dose row whose vaccine is inactive, with a null
            // TEN_VACXIN. Only listing rows whose TRANG_THAI is 1 or null are kept, and the rows
            // are sorted by HO_TEN.
            string sqlCommand = @"SELECT dt2.DOI_TUONG_2_ID,khct.KE_HOACH_TIEM_CHI_TIET_ID,khct.THU_TU_NGAY_TIEM,
                          dt2.MA_DOI_TUONG, dt2.HO_TEN, dt2.HO_TEN_EN,
                          dt2.GIOI_TINH,dstt.TRANG_THAI,
                          dt2.NGAY_SINH,dstt.THOI_GIAN_TIEM, dstt.LOAI_DOI_TUONG,
                          dsvt.VACXIN_ID, dsvt.THU_TU_MUI_TIEM, v.TEN_VACXIN
                        FROM KE_HOACH_TIEM_CHI_TIET khct
                        JOIN DANH_SACH_TRE_TIEM dstt
                        ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID and dstt.IS_ACTIVE = 0
                        JOIN DOI_TUONG_2 dt2
                        ON dstt.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID and dt2.IS_ACTIVE = 0
                        LEFT JOIN DANH_SACH_VACXIN_TIEM dsvt
                        ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID and dsvt.IS_ACTIVE = 0
                        LEFT JOIN VACXIN_2 v ON dsvt.VACXIN_ID = v.VACXIN_ID and v.IS_ACTIVE = 0
                        WHERE khct.KE_HOACH_TIEM_ID       = :keHoachTiemId
                        AND khct.IS_ACTIVE = 0 AND (dstt.TRANG_THAI = 1 OR dstt.TRANG_THAI IS NULL)
                        ORDER BY dt2.HO_TEN";

            var dynamicParameter = new DynamicParameters();
            dynamicParameter.Add("keHoachTiemId", KeHoachTiemId);

            // The SELECT uses raw column names without aliases, so DoiTuongVacxin is filled by
            // those names.
            return Query<DoiTuongVacxin>(sqlCommand, dynamicParameter).ToList();
        }

        public List<MuiTiemTheoKeHoach> GetDsMuiTiemTheoKeHoach(decimal KeHoachTiemId)
        {
            // Gives one row per live session of the plan that has at least one live dose of a live
            // vaccine. Each row carries a code of its doses: vaccine ID, '*', dose number, joined
            // by ',' with no space, ordered by numeric vaccine ID and then dose. Example: vaccine
            // 12 dose 2 and vaccine 5 dose 1 give "5*1,12*2". GetKHTCTCungMuiTiem joins with ", ",
            // so these strings do not match there unchanged.
            string sqlCommand = @"SELECT DISTINCT khct.KE_HOACH_TIEM_CHI_TIET_ID KeHoachTiemChiTietId,
                            LISTAGG (TO_CHAR (v.VACXIN_ID) || '*' || dsvt.THU_TU_MUI_TIEM, ',')
                            WITHIN GROUP (ORDER BY v.VACXIN_ID, dsvt.THU_TU_MUI_TIEM) AS DinhDangMuiTiem
                            FROM KE_HOACH_TIEM_CHI_TIET khct
                            JOIN DANH_SACH_VACXIN_TIEM dsvt
                            ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID and dsvt.IS_ACTIVE = 0
                            JOIN VACXIN_2 v ON dsvt.VACXIN_ID = v.VACXIN_ID and v.IS_ACTIVE = 0
                            WHERE khct.KE_HOACH_TIEM_ID       = :keHoachTiemId
                            AND khct.IS_ACTIVE = 0
                            group by khct.KE_HOACH_TIEM_CHI_TIET_ID";

            var dynamicParameter = new DynamicParameters();
            dynamicParameter.Add("keHoachTiemId", KeHoachTiemId);

            return Query<MuiTiemTheoKeHoach>(sqlCommand, dynamicParameter).ToList();
        }

        /// <summary>
        /// Sets IS_ACTIVE to 1 on the session's rows for the given vaccine and dose number and
        /// returns the number of rows changed, where 0 means none matched. The WHERE has no
        /// IS_ACTIVE condition, so rows that are already inactive are updated and counted again.
        /// The command runs on its own, outside repository.Save.
        /// </summary>
        public async Task<int> XoaDanhSachVacxinTiem(decimal KeHoachTiemChiTiet, int VacxinId, short ThuTuMuiTiem)
        {
            var sqlDelete = @"update DANH_SACH_VACXIN_TIEM
                            set IS_ACTIVE = 1
                            where KE_HOACH_TIEM_CHI_TIET_ID = :KeHoachTiemChiTiet
                            and VACXIN_ID = :VacxinId and THU_TU_MUI_TIEM = :ThuTuMuiTiem";

            // Listed in the order the placeholders appear in the SQL, as in GetDanhSachVacXinTiem.
            var parammeters = new List<OracleParameter>();
            parammeters.Add(new OracleParameter("KeHoachTiemChiTiet", KeHoachTiemChiTiet));
            parammeters.Add(new OracleParameter("VacxinId", VacxinId));
            parammeters.Add(new OracleParameter("ThuTuMuiTiem", ThuTuMuiTiem));

            return await context.Database.ExecuteSqlCommandAsync(sqlDelete, parammeters.ToArray());
        }

        public decimal GetKHTCTByVacxinAndThuTu(decimal KeHoachTiemId, int VacxinId, short ThuTuMuiTiem)
        {
            // Finds a live session of the plan that holds a live dose row for this vaccine and
            // dose number. The SQL has no ORDER BY, so when several sessions qualify the result is
            // whichever row comes back first.
            var sqlSelect = @"select dsvxt.KE_HOACH_TIEM_CHI_TIET_ID from DANH_SACH_VACXIN_TIEM dsvxt
                            join KE_HOACH_TIEM_CHI_TIET  khtct on dsvxt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID and khtct.IS_ACTIVE = 0
                            where khtct.KE_HOACH_TIEM_ID = :KeHoachTiemId
                            and dsvxt.IS_ACTIVE = 0
                            and dsvxt.VACXIN_ID = :VacxinId and dsvxt.THU_TU_MUI_TIEM = :ThuTuMuiTiem";
            var dynamicParam = new DynamicParameters();
            dynamicParam.Add("KeHoachTiemId", KeHoachTiemId);
            dynamicParam.Add("VacxinId", VacxinId);
            dynamicParam.Add("ThuTuMuiTiem", ThuTuMuiTiem);

            // The ID is read as int and then widened to decimal for the caller.
            return (decimal)QueryFirst<int>(sqlSelect, dynamicParam);
        }

        public int DemSoVacXinCuaDoiTuong(decimal danhSachTreTiemId)
        {
            // Counts the dose rows of the session that the given listing row belongs to. Neither
            // table is filtered on IS_ACTIVE, so a session with three dose rows, one of them
            // inactive, gives 3, and an inactive listing row is still counted.
            var sqlSelect = @"select count(*) from DANH_SACH_VACXIN_TIEM dsvxt
                        join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID = dsvxt.KE_HOACH_TIEM_CHI_TIET_ID
                        where dstt.DANH_SACH_TRE_TIEM_ID = :danhSachTreTiemId";
            var dynamicParam = new DynamicParameters();
            dynamicParam.Add("danhSachTreTiemId", danhSachTreTiemId);

            return QueryFirst<int>(sqlSelect, dynamicParam);
        }

        /// <summary>
        /// Finds the plan session whose live doses form exactly the string muiTiemJoin. The format
        /// is vaccine ID, '*', dose number, joined by ", " (comma and space), ordered by numeric
        /// vaccine ID and then dose. For example, vaccine 5 dose 1 and vaccine 12 dose 2 give "5*1,
        /// 12*2". Only sessions with at least one live person are considered. QueryFirst gives 0
        /// when no session matches and takes the first one when several match.
        /// </summary>
        public decimal GetKHTCTCungMuiTiem(string muiTiemJoin, decimal keHoachTiemId)
        {
            // Only live dose rows of live vaccines enter each session's string. The DISTINCT
            // subquery over DANH_SACH_TRE_TIEM keeps one row per session, so the number of people
            // listed does not repeat entries; joining the listing table directly with two people
            // would turn "5*1, 12*2" into "5*1, 5*1, 12*2, 12*2".
            var sqlSelect = @"select k.KE_HOACH_TIEM_CHI_TIET_ID from(
                            SELECT kct.KE_HOACH_TIEM_CHI_TIET_ID, LISTAGG (TO_CHAR (v.VACXIN_ID) || '*' || vx.THU_TU_MUI_TIEM, ', ')
                                                                WITHIN GROUP (ORDER BY v.VACXIN_ID, vx.THU_TU_MUI_TIEM)
                                                                AS MUI_TIEM
                            FROM DANH_SACH_VACXIN_TIEM vx
                            JOIN VACXIN_2 v on v.IS_ACTIVE = 0 and v.VACXIN_ID = vx.VACXIN_ID
                            join KE_HOACH_TIEM_CHI_TIET kct on vx.KE_HOACH_TIEM_CHI_TIET_ID = kct.KE_HOACH_TIEM_CHI_TIET_ID  and kct.IS_ACTIVE = 0
                            join (select distinct KE_HOACH_TIEM_CHI_TIET_ID from DANH_SACH_TRE_TIEM where IS_ACTIVE = 0) tt on tt.KE_HOACH_TIEM_CHI_TIET_ID = kct.KE_HOACH_TIEM_CHI_TIET_ID
                            where kct.KE_HOACH_TIEM_ID = :keHoachTiemId and vx.IS_ACTIVE = 0
                            group by kct.KE_HOACH_TIEM_CHI_TIET_ID) k
                            where k.MUI_TIEM = :muiTiemJoin";

            var dyParams = new DynamicParameters();
            dyParams.Add("keHoachTiemId", keHoachTiemId);
            // muiTiemJoin is compared with the whole aggregated string, so separator, spacing and
            // order must match exactly: "5*1,12*2" does not equal "5*1, 12*2".
            dyParams.Add("muiTiemJoin", muiTiemJoin);

            return QueryFirst<decimal>(sqlSelect, dyParams);
        }

        /// <summary>
        /// Get Ds vacxin tiem,tiêm bổ sung
        /// </summary>
        /// <param name="DOI_TUONG_ID"></param>
        /// <param name="KE_HOACH_TIEM_ID"></param>
        /// <returns></returns>
        public List<LichSuTiem2_TenvacxinBO> GetDanhSach_Tenvacxin_NhapBoSung(decimal DOI_TUONG_ID, decimal KE_HOACH_TIEM_ID)
        {
            List<LichSuTiem2_TenvacxinBO> dataRes = new List<LichSuTiem2_TenvacxinBO>();
            // Returns the vaccine name of every dose row in the plan's live sessions where the
            // person has a live listing row. Dose rows and vaccines are not filtered on IS_ACTIVE,
            // so removed dose rows still contribute names, and a vaccine with several doses
            // repeats its name once per dose row. Each unqualified is_active refers to the table
            // of its own subquery.
            var sqlSelect = @"  SELECT
                                vx.ten_vacxin
                            FROM
                                danh_sach_vacxin_tiem dsvxt
                                JOIN vacxin_2 vx ON vx.vacxin_id = dsvxt.vacxin_id
                            WHERE
                                dsvxt.ke_hoach_tiem_chi_tiet_id IN (
                                    SELECT
                                        dstt.ke_hoach_tiem_chi_tiet_id
                                    FROM
                                        danh_sach_tre_tiem dstt
                                    WHERE
                                        doi_tuong_id = :DOI_TUONG_ID
                                        AND is_active = 0
                                        AND dstt.ke_hoach_tiem_chi_tiet_id IN (
                                            SELECT
                                                khtct.ke_hoach_tiem_chi_tiet_id
                                            FROM
                                                ke_hoach_tiem_chi_tiet khtct
                                            WHERE
                                                ke_hoach_tiem_id = :KE_HOACH_TIEM_ID
                                                AND is_active = 0
                                        )
                                )";
            var dynamicParam = new DynamicParameters();
            dynamicParam.Add("KE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);
            dynamicParam.Add("DOI_TUONG_ID", DOI_TUONG_ID);

            // The empty list created at the start is replaced by this result, and the query's
            // column ten_vacxin is what fills LichSuTiem2_TenvacxinBO.
            dataRes = Query<LichSuTiem2_TenvacxinBO>(sqlSelect, dynamicParam).ToList();


            return dataRes;
        }

    


    }
}

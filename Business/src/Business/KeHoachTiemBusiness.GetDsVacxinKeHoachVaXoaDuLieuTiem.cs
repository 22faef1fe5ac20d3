/*
 * Reads vaccination plans, their per-day detail rows, the subjects listed on them and the vaccines
 * scheduled for each subject, and soft-deletes one subject's recorded vaccination work within a
 * plan. Every query treats IS_ACTIVE = 0 as a live row and IS_ACTIVE = 1 as a deleted one, and the
 * delete method writes that same flag instead of removing rows. The read methods pass
 * DynamicParameters to the class's Query helper, while the count and the delete go through
 * context.Database with OracleParameter lists. Date inputs are strings in day/month/year form, and
 * both sides are truncated to whole days before comparison.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web;


namespace Business.Business
{
    public partial class KeHoachTiemBusiness
    {
        /// <summary>
        /// Counts the active plans at facility coSoID whose start day falls in the optional range
        /// and that have at least one active subject listed on an active detail row. The inner
        /// query groups by the plan id together with columns of that same plan row, giving one row
        /// per plan. SUM(NVL2(...)) counts that plan's listed subjects, and the outer WHERE drops
        /// plans whose sum is zero. For example, three plans in range where one lists nobody
        /// returns 2. A subject whose DOI_TUONG_2 row is inactive is not counted.
        /// </summary>
        public int GetTongSoNgayTiem(String tuNgay, String toiNgay, int coSoID)
        {
            // The LEFT JOIN to THUC_HIEN_TIEM can repeat a subject's row, but that only raises a
            // sum that is already above zero, so it does not change the count.
            String sql = @" SELECT COUNT(*) FROM 
                                (SELECT k.KE_HOACH_TIEM_ID, SUM(NVL2(dstt.DOI_TUONG_ID,1,0))     AS TONG_DOI_TUONG
                                    FROM ke_hoach_tiem k
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                    ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                    LEFT JOIN
                                        (SELECT dstt1.*
                                        FROM danh_sach_tre_tiem dstt1
                                            JOIN doi_tuong_2 d ON d.doi_tuong_2_id = dstt1.doi_tuong_id
                                        WHERE dstt1.is_active                   = 0
                                              AND d.is_active                   = 0
                                        ) dstt ON kct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                                    LEFT JOIN
                                        ( SELECT * FROM thuc_hien_tiem WHERE is_active = 0
                                        ) tht
                                    ON (dstt.doi_tuong_id     = tht.doi_tuong_id
                                    AND tht.ke_hoach_tiem_id  = k.ke_hoach_tiem_id)
                                    WHERE k.is_active         = 0
                                    AND kct.is_active         = 0
                                    AND (:tuNgay1            IS NULL
                                    OR trunc(k.ngay_bat_dau) >= TRUNC(to_date(:tuNgay2,'dd/mm/yyyy')))
                                    AND (:toiNgay1           IS NULL
                                    OR trunc(k.ngay_bat_dau) <= TRUNC(to_date(:toiNgay2,'dd/mm/yyyy')))
                                    AND k.co_so_id            = :coso_id 
                                    GROUP BY k.KE_HOACH_TIEM_ID, k.DONE, TRUNC(k.ngay_bat_dau))
                            WHERE TONG_DOI_TUONG > 0";

            // Each placeholder gets its own parameter even where tuNgay1 and tuNgay2 carry the
            // same value, and the list follows the order in which the placeholders appear in the
            // SQL, so keep both in step when editing the query. An IS NULL test leaves that side
            // of the range open when its bound value arrives as SQL NULL.
            List<OracleParameter> paramList = new List<OracleParameter>();
            paramList.Add(new OracleParameter("tuNgay1", tuNgay));
            paramList.Add(new OracleParameter("tuNgay2", tuNgay));
            paramList.Add(new OracleParameter("toiNgay1", toiNgay));
            paramList.Add(new OracleParameter("toiNgay2", toiNgay));
            paramList.Add(new OracleParameter("coso_id", coSoID));

            // COUNT(*) yields a single row, and FirstOrDefault would give 0 if none came back.
            return context.Database.SqlQuery<int>(sql, paramList.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Returns the ids of active plans at facility coSoId that list subject doiTuongId on an
        /// active detail row planned for the given day. The match is on the detail row's
        /// NGAY_DU_DINH_TIEM, not the plan's start date. Nothing removes duplicates, so a plan with
        /// two matching detail or list rows appears twice.
        /// </summary>
        public List<decimal> GetDsKeHoachTiemId(String ngayBatDau,int coSoId,decimal doiTuongId)
        {
            String sql = @"SELECT kht.KE_HOACH_TIEM_ID
                            FROM KE_HOACH_TIEM kht
                            JOIN KE_HOACH_TIEM_CHI_TIET khtct
                            ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                            JOIN DANH_SACH_TRE_TIEM dstt
                            ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                            WHERE kht.CO_SO_ID = :pCO_SO_ID
                            AND TRUNC(khtct.NGAY_DU_DINH_TIEM) = TRUNC(to_date(:pNGAY_TIEM, 'dd/MM/yyyy'))
                            AND dstt.DOI_TUONG_ID = :pDOI_TUONG_ID
                            AND kht.IS_ACTIVE = 0
                            AND khtct.IS_ACTIVE = 0
                            AND dstt.IS_ACTIVE = 0";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("pCO_SO_ID", coSoId);
            parameters.Add("pNGAY_TIEM", ngayBatDau);
            parameters.Add("pDOI_TUONG_ID", doiTuongId);
            return Query<decimal>(sql, parameters).ToList();
        }

        /// <summary>
        /// Uses the same filter as GetDsKeHoachTiemId, extended to the active DANH_SACH_VACXIN_TIEM
        /// rows of each matching detail row. Each result carries the vaccine id, the dose order and
        /// the detail row id. Despite its name, ngayBatDau is compared with the detail row's
        /// planned day. Vaccine rows are joined by detail row, not by subject, so every subject
        /// listed on that day gets the day's whole vaccine list.
        /// </summary>
        public List<VACXIN_BO> GetDsVacxinKeHoachByNgayBatDau(String ngayBatDau, int coSoId, decimal doiTuongId)
        {
            String sql = @"SELECT dsvt.VACXIN_ID,
                                  dsvt.THU_TU_MUI_TIEM,
                                  dsvt.KE_HOACH_TIEM_CHI_TIET_ID
                                FROM KE_HOACH_TIEM kht
                                JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                                JOIN DANH_SACH_TRE_TIEM dstt
                                ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                                JOIN DANH_SACH_VACXIN_TIEM dsvt
                                ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID
                                WHERE kht.CO_SO_ID                 = :pCO_SO_ID
                                AND TRUNC(khtct.NGAY_DU_DINH_TIEM) = TRUNC(to_date(:pNGAY_TIEM, 'dd/MM/yyyy'))
                                AND dstt.DOI_TUONG_ID              = :pDOI_TUONG_ID
                                AND kht.IS_ACTIVE                  = 0
                                AND khtct.IS_ACTIVE                = 0
                                AND dstt.IS_ACTIVE                 = 0
                                AND dsvt.IS_ACTIVE = 0";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("pCO_SO_ID", coSoId);
            parameters.Add("pNGAY_TIEM", ngayBatDau);
            parameters.Add("pDOI_TUONG_ID", doiTuongId);
            return Query<VACXIN_BO>(sql, parameters).ToList();
        }

        /// <summary>
        /// Drops the facility and day filters and takes every active detail row of plan
        /// keHoachTiemId on which the subject is listed. A subject listed on several days of one
        /// plan therefore gets the vaccine rows of all those days, which KE_HOACH_TIEM_CHI_TIET_ID
        /// tells apart.
        /// </summary>
        public List<VACXIN_BO> GetDsVacxinKeHoachByKeHoachTiem(decimal keHoachTiemId,decimal doiTuongId)
        {
            String sql = @"SELECT dsvt.VACXIN_ID,
                                  dsvt.THU_TU_MUI_TIEM,
                                  dsvt.KE_HOACH_TIEM_CHI_TIET_ID
                                FROM KE_HOACH_TIEM kht
                                JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                                JOIN DANH_SACH_TRE_TIEM dstt
                                ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                                JOIN DANH_SACH_VACXIN_TIEM dsvt
                                ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID
                                WHERE kht.KE_HOACH_TIEM_ID                 = :pKE_HOACH_TIEM_ID
                                AND dstt.DOI_TUONG_ID              = :pDOI_TUONG_ID
                                AND kht.IS_ACTIVE                  = 0
                                AND khtct.IS_ACTIVE                = 0
                                AND dstt.IS_ACTIVE                 = 0
                                AND dsvt.IS_ACTIVE = 0";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("pKE_HOACH_TIEM_ID", keHoachTiemId);
            parameters.Add("pDOI_TUONG_ID", doiTuongId);
            return Query<VACXIN_BO>(sql, parameters).ToList();
        }

        /// <summary>
        /// Works like GetDsVacxinKeHoachByKeHoachTiem, but adds the vaccine name from VACXIN_2 and
        /// omits the detail row id. The inner join together with vx.IS_ACTIVE = 0 drops scheduled
        /// vaccines whose VACXIN_2 row is inactive. Results are sorted by name, and a vaccine
        /// scheduled on two days shows up twice, with only THU_TU_MUI_TIEM to tell the rows apart.
        /// </summary>
        public List<DS_VACXIN_KE_HOACH> GetDsVacxinKeHoach(decimal keHoachTiemId, decimal doiTuongId)
        {
            String sql = @"SELECT dsvt.VACXIN_ID,
                                  vx.TEN_VACXIN,
                                  dsvt.THU_TU_MUI_TIEM
                                FROM KE_HOACH_TIEM kht
                                JOIN KE_HOACH_TIEM_CHI_TIET khtct
                                ON kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                                JOIN DANH_SACH_TRE_TIEM dstt
                                ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                                JOIN DANH_SACH_VACXIN_TIEM dsvt
                                ON khtct.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID
                                JOIN VACXIN_2 vx
                                ON dsvt.VACXIN_ID          = vx.VACXIN_ID
                                WHERE kht.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                AND dstt.DOI_TUONG_ID      = :pDOI_TUONG_ID
                                AND kht.IS_ACTIVE          = 0
                                AND khtct.IS_ACTIVE        = 0
                                AND dstt.IS_ACTIVE         = 0
                                AND dsvt.IS_ACTIVE         = 0
                                AND vx.IS_ACTIVE           = 0
                                ORDER BY vx.TEN_VACXIN";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("pKE_HOACH_TIEM_ID", keHoachTiemId);
            parameters.Add("pDOI_TUONG_ID", doiTuongId);
            return Query<DS_VACXIN_KE_HOACH>(sql, parameters).ToList();
        }

        /// <summary>
        /// Builds one summary row per day index of an active plan, with expected and vaccinated
        /// counts split by THOI_GIAN_TIEM values 1 and 2 and also in total.
        /// </summary>
        public List<ChiTietKeHoachTiem> GetChiTietKeHoachTiem(decimal KeHoachTiemId)
        {
            // NgayKeHoach is the start date plus the day index minus one, so index 1 is the start
            // day itself and index 3 is two days later. Subjects come from both DOI_TUONG_2 and
            // DOI_TUONG_2_COVID through a UNION, which also drops identical rows. The LEFT JOINs
            // keep a day with nobody listed, and its counts come out 0 because COUNT skips the
            // null DOI_TUONG_ID. A subject counts as vaccinated when an active THUC_HIEN_TIEM row
            // for the same plan has so_mui_da_tiem above zero. That match is made by plan, not by
            // day.
            String sql = @"select 
                                TO_CHAR(k.NGAY_BAT_DAU, 'dd/MM/yyyy') NgayBatDau,
                                TO_CHAR(k.NGAY_BAT_DAU + kct.THU_TU_NGAY_TIEM - 1, 'dd/MM/yyyy') NgayKeHoach, kct.THU_TU_NGAY_TIEM ThuTuNgayTiem,
                                SUM (CASE WHEN dstt.THOI_GIAN_TIEM = 1 THEN 1 ELSE 0 END) AS DuKienSang,
                                SUM (CASE WHEN tht.so_mui_da_tiem > 0 AND dstt.THOI_GIAN_TIEM = 1 THEN 1 ELSE 0 END) AS DaTiemSang,
                                SUM (CASE WHEN dstt.THOI_GIAN_TIEM = 2 THEN 1 ELSE 0 END) AS DuKienChieu,
                                SUM (CASE WHEN tht.so_mui_da_tiem > 0 AND dstt.THOI_GIAN_TIEM = 2 THEN 1 ELSE 0 END) AS DaTiemChieu,
                                COUNT(dstt.DOI_TUONG_ID) AS TongDuKien,
                                SUM (CASE WHEN tht.so_mui_da_tiem > 0 THEN 1 ELSE 0 END) AS TongDaTiem
                                FROM ke_hoach_tiem k
                                JOIN ke_hoach_tiem_chi_tiet kct ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id and kct.IS_ACTIVE = 0
                                LEFT JOIN
                                   ((SELECT dstt1.DOI_TUONG_ID, dstt1.THOI_GIAN_TIEM ,dstt1.ke_hoach_tiem_chi_tiet_id
                                    FROM danh_sach_tre_tiem dstt1
                                    join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt1.DOI_TUONG_ID and dt.is_active = 0
                                    WHERE dstt1.is_active = 0)
                                    UNION
                                    (SELECT dstt2.DOI_TUONG_ID, dstt2.THOI_GIAN_TIEM ,dstt2.ke_hoach_tiem_chi_tiet_id
                                    FROM danh_sach_tre_tiem dstt2
                                    join DOI_TUONG_2_COVID dt on dt.DOI_TUONG_2_ID = dstt2.DOI_TUONG_ID and dt.is_active = 0
                                    WHERE dstt2.is_active = 0)
                                    ) dstt
                                  ON kct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                                LEFT JOIN (SELECT * FROM thuc_hien_tiem
                                            WHERE is_active = 0) tht
                                  ON (dstt.doi_tuong_id = tht.doi_tuong_id AND tht.ke_hoach_tiem_id = k.ke_hoach_tiem_id)
  
                                WHERE k.IS_ACTIVE = 0 
                                AND k.KE_HOACH_TIEM_ID = :keHoachTiemId
                                GROUP BY kct.THU_TU_NGAY_TIEM,TO_CHAR(k.NGAY_BAT_DAU, 'dd/MM/yyyy') ,TO_CHAR(k.NGAY_BAT_DAU + kct.THU_TU_NGAY_TIEM - 1, 'dd/MM/yyyy')
                                ORDER BY kct.THU_TU_NGAY_TIEM";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("keHoachTiemId", KeHoachTiemId);
            return Query<ChiTietKeHoachTiem>(sql, parameters).ToList();
        }

        /// <summary>
        /// Returns the plan's DIA_DIEM_TIEM, or an empty string when no active plan has that id or
        /// when its location column is null.
        /// </summary>
        public string LayDiaDiemTiemTrongKeHoachTiem(decimal KeHoachTiemId)
        {
            String sql = @"SELECT kht.DIA_DIEM_TIEM
                                FROM KE_HOACH_TIEM kht
                                WHERE kht.IS_ACTIVE =0 
                                AND kht.KE_HOACH_TIEM_ID =:pKE_HOACH_TIEM_ID";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("pKE_HOACH_TIEM_ID", KeHoachTiemId);
            var data = Query<string>(sql, parameters).FirstOrDefault();
            if (data != null)
            {
                return data;
            }
            return "";
        }

        /// <summary>
        /// Soft-deletes one subject's records for one plan in a single transaction. In order, it
        /// removes the reception, screening and vaccination rows, then the post-vaccination
        /// follow-up with its reaction and treatment rows, then the vaccination history, then the
        /// body-chart data, and finally it resets the subject's list entry. userId and the current
        /// time are stamped only on rows changed through a helper's Save, while the bulk UPDATEs
        /// set IS_ACTIVE alone.
        /// </summary>
        public void XoaDuLieuTiemCuaDoiTuong(decimal doiTuongId, decimal keHoachTiemId, decimal userId)
        {
            using (var dbContextTransaction = this.context.Database.BeginTransaction())
            {
                try
                {
                    // Each helper is handed this context, the one the transaction was begun on,
                    // rather than a new one.
                    var thgBusiness = new TheoDoiSauTiemBusiness(this.context);
                    var lstBusiness = new LichSuTiem2Business(this.context);
                    var dstBusiness = new DanhSachTreTiemBusiness(this.context);
                    // One parameter list serves the three UPDATEs and the two SELECTs keyed by
                    // plan and subject. ToArray builds a fresh array for each call, but the
                    // OracleParameter objects inside it are the same ones each time.
                    List<OracleParameter> oracleParameters = new List<OracleParameter>();
                    oracleParameters.Add(new OracleParameter("pKE_HOACH_TIEM_ID", keHoachTiemId));
                    oracleParameters.Add(new OracleParameter("pDOI_TUONG_ID", doiTuongId));
                    // The IS_ACTIVE = 0 guard leaves already deleted rows untouched, so for these
                    // three tables a second run for the same subject and plan changes nothing.
                    var sqlUpdateTiepDon = @"UPDATE TIEP_DON td
                                SET td.IS_ACTIVE          = 1
                                WHERE td.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                AND td.DOI_TUONG_ID       = :pDOI_TUONG_ID
                                AND td.IS_ACTIVE = 0";
                    this.context.Database.ExecuteSqlCommand(
                           sqlUpdateTiepDon,
                           oracleParameters.ToArray());

                    var sqlUpdateKSL = @"UPDATE KHAM_SANG_LOC ksl
                            SET ksl.IS_ACTIVE          = 1
                            WHERE ksl.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                            AND ksl.DOI_TUONG_ID       = :pDOI_TUONG_ID
                            AND ksl.IS_ACTIVE = 0";
                    this.context.Database.ExecuteSqlCommand(
                           sqlUpdateKSL,
                           oracleParameters.ToArray());

                    var sqlUpdateHT = @"UPDATE THUC_HIEN_TIEM tht
                                    SET tht.IS_ACTIVE          = 1
                                    WHERE tht.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                    AND tht.DOI_TUONG_ID       = :pDOI_TUONG_ID
                                    AND tht.IS_ACTIVE = 0";
                    this.context.Database.ExecuteSqlCommand(
                           sqlUpdateHT,
                           oracleParameters.ToArray());

                    // Only the first active follow-up row returned is deactivated, together with
                    // its child rows. Any further matching follow-up row is not touched.
                    var sqlTHEODOI = @"select *
                                from THEO_DOI_SAU_TIEM tdst
                                where tdst.IS_ACTIVE = 0 
                                and tdst.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                AND tdst.DOI_TUONG_ID       = :pDOI_TUONG_ID";
                    var theoDoi = this.context.Database.SqlQuery<THEO_DOI_SAU_TIEM>(
                           sqlTHEODOI,
                           oracleParameters.ToArray()).FirstOrDefault();
                    if (theoDoi != null)
                    {
                        theoDoi.IS_ACTIVE = 1;
                        theoDoi.NGAY_SUA = DateTime.Now;
                        theoDoi.NGUOI_SUA = userId;
                        thgBusiness.Save(theoDoi);
                        // The reaction and treatment tables are keyed by THEO_DOI_SAU_TIEM_ID, so
                        // they can only be reached after the follow-up row has been read. This
                        // separate list holds that id for both UPDATEs.
                        List<OracleParameter> oracleParametersTHEODOI = new List<OracleParameter>();
                        var sqlUpdateLSPUSauTiem = @"UPDATE LICH_SU_PHAN_UNG_SAU_TIEM lspu
                                    SET lspu.IS_ACTIVE              = 1
                                    WHERE lspu.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID
                                    AND lspu.IS_ACTIVE             = 0";
                        oracleParametersTHEODOI.Add(new OracleParameter("pTHEO_DOI_ID", theoDoi.THEO_DOI_SAU_TIEM_ID));
                        this.context.Database.ExecuteSqlCommand(
                              sqlUpdateLSPUSauTiem,
                              oracleParametersTHEODOI.ToArray());

                        var sqlUpdateSauTiem = @"UPDATE XU_TRI_SAU_TIEM xt
                                    SET xt.IS_ACTIVE              = 1
                                    WHERE xt.THEO_DOI_SAU_TIEM_ID = :pTHEO_DOI_ID
                                    AND xt.IS_ACTIVE              = 0";
                        this.context.Database.ExecuteSqlCommand(
                              sqlUpdateSauTiem,
                              oracleParametersTHEODOI.ToArray());
                    }

                    // Every active history row for the plan and subject is loaded and saved one at
                    // a time, which is how each one gets NGAY_SUA and NGUOI_SUA.
                    var sqlUpdateLST = @"SELECT *
                                FROM LICH_SU_TIEM_2 lst
                                WHERE lst.IS_ACTIVE      = 0
                                AND lst.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                AND lst.DOI_TUONG_ID     = :pDOI_TUONG_ID";
                    var lst = this.context.Database.SqlQuery<LICH_SU_TIEM_2>(
                           sqlUpdateLST,
                           oracleParameters.ToArray()).ToList();
                    if (lst != null && lst.Count > 0)
                    {
                        foreach (var item in lst)
                        {
                            item.IS_ACTIVE = 1;
                            item.NGAY_SUA = DateTime.Now;
                            item.NGUOI_SUA = userId;
                            lstBusiness.Save(item);
                        }
                    }
                    // The subject id is passed alone, so whatever this call removes is not limited
                    // to the current plan.
                    var scct = new SoDoCoTheBusiness(this.context);
                    scct.XoaSoDoCoTheSoSinh(doiTuongId);

                    // The list entry is found through an active detail row of this plan. It keeps
                    // IS_ACTIVE = 0 and only TRANG_THAI is reset to 0, so the subject still counts
                    // as expected in GetChiTietKeHoachTiem. It no longer counts as vaccinated
                    // there, because its THUC_HIEN_TIEM rows were deactivated above.
                    var sqlUpdateDstt = @"select dstt.* 
                                from DANH_SACH_TRE_TIEM dstt
                                join KE_HOACH_TIEM_CHI_TIET khct on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khct.KE_HOACH_TIEM_CHI_TIET_ID
                                where dstt.IS_ACTIVE = 0
                                and khct.IS_ACTIVE = 0
                                and khct.KE_HOACH_TIEM_ID = :pKE_HOACH_TIEM_ID
                                and dstt.DOI_TUONG_ID = :pDOI_TUONG_ID";
                    var dstt = this.context.Database.SqlQuery<DANH_SACH_TRE_TIEM>(
                           sqlUpdateDstt,
                           oracleParameters.ToArray()).FirstOrDefault();
                    if (dstt != null)
                    {
                        dstt.TRANG_THAI = 0;
                        dstt.NGAY_SUA = DateTime.Now;
                        dstt.NGUOI_SUA = userId;
                        dstBusiness.Save(dstt);
                    }
                    dbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back all steps. The exception is then rethrown, so the
                    // caller learns that nothing changed.
                    dbContextTransaction.Rollback();
                    throw;
                }
            }
        }
    }
}

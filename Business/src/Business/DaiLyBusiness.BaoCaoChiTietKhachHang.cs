/*
 * Builds and runs two Oracle reporting queries, each assembled as text in a StringBuilder with its
 * Dapper DynamicParameters collected alongside. GetBaoCaoChiTietKhachHang merges per-agent top-up
 * totals with per-agent subscription totals for a date range. It then adds a running subscription
 * count and attaches sent-message counts from the message log. GetSoLieuTreTheoDoTuoi counts
 * children under five per province, district and commune in three age bands, split by whether they
 * have an active service registration. Both add each optional location filter's condition and
 * parameter together, then return the rows from this.Query as a list.
 */
using System.Linq;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;
using Dapper;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class DaiLyBusiness : GenericBussiness<Model.TCMR.DAI_LY>
    {
        /// <summary>
        /// Returns one row per province, district, commune, facility, login name and collaborator
        /// code, built in nested levels: stn and tn are aggregated separately, merged by a full
        /// outer join into dt, extended with a cumulative count into dt3, then joined to
        /// registrations and message logs. Oracle parses SearchParam.TU_NGAY and TOI_NGAY with the
        /// mask dd/mm/yyyy, so they must arrive as text in that form.
        /// </summary>
        public List<BaoCaoChiTietKhachHangBO> GetBaoCaoChiTietKhachHang(BaoCaoSearchBO SearchParam)
        {
            // parameters collects bind values as date ranges and optional conditions are appended;
            // each name added must match a :placeholder written into oSQL.
            var parameters = new DynamicParameters();
            var oSQL = new StringBuilder();

            // The upper-case aliases are the column names of the result set handed to Query for
            // BaoCaoChiTietKhachHangBO.
            oSQL.Append("SELECT dt3.TEN_TINH, ");
            oSQL.Append("  dt3.TEN_HUYEN, ");
            oSQL.Append("  dt3.TEN_XA, ");
            oSQL.Append("  dt3.dai_ly_id, ");
            oSQL.Append("  dt3.ten_co_so TEN_CO_SO_Y_TE, ");
            oSQL.Append("  dt3.ten_dang_nhap TEN_DANG_NHAP, ");
            oSQL.Append("  dt3.ma_ctv MA_CONG_TAC_VIEN, ");
            oSQL.Append("  dt3.tong_thue_bao TONG_THUE_BAO_DANG_KY_MOI, ");
            oSQL.Append("  dt3.noi_mang TONG_THUE_BAO_NOI_MANG, ");
            oSQL.Append("  dt3.ngoai_mang TONG_THUE_BAO_NGOAI_MANG, ");
            oSQL.Append("  dt3.so_tien_da_nap TONG_NAP_TIEN_TAI_KHOAN, ");
            oSQL.Append("  dt3.tieu_dung TONG_PHI_DICH_VU, ");
            oSQL.Append("  dt3.toan_bo_goi_cuoc TONG_GIA_BAN, ");
            oSQL.Append("  dt3.het_han TONG_THUE_BAO_HET_HAN, ");
            oSQL.Append("  dt3.thue_bao_luy_ke TONG_THUE_BAO_DANG_HOAT_DONG, ");
            // Counts log rows, not registrations: a registration with three log entries adds 3,
            // and one with no log adds 0 because the LEFT JOIN leaves lg.LOG_TIN_NHAN_ID null,
            // which COUNT skips.
            oSQL.Append("  COUNT(lg.LOG_TIN_NHAN_ID) AS TONG_SO_TIN_NHAN_DA_GUI, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            // A log row with MOBILE_NETWORK equal to 1, or null, fails the <> test and adds 0
            // here.
            oSQL.Append("    WHEN lg.MOBILE_NETWORK <> 1 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END )                                     AS SO_TIN_NHAN_DA_GUI_NGOAI_MANG, ");
            // DISTINCT collapses several registrations sharing one phone number into a single
            // subscriber; null numbers from unmatched LEFT JOIN rows are not counted.
            oSQL.Append("  COUNT(DISTINCT dvdk4.dien_thoai_nhan_tin) AS TONG_SO_THUE_BAO_DA_GUI ");
            oSQL.Append("FROM ");
            oSQL.Append("  (SELECT dt.ten_tinh, ");
            oSQL.Append("    dt.ten_huyen, ");
            oSQL.Append("    dt.ten_xa, ");
            oSQL.Append("    dt.dai_ly_id, ");
            oSQL.Append("    dt.ten_co_so, ");
            oSQL.Append("    dt.ten_dang_nhap, ");
            oSQL.Append("    dt.ma_ctv, ");
            oSQL.Append("    dt.tong_thue_bao, ");
            oSQL.Append("    dt.noi_mang, ");
            oSQL.Append("    dt.ngoai_mang, ");
            oSQL.Append("    dt.so_tien_da_nap, ");
            oSQL.Append("    dt.tieu_dung, ");
            oSQL.Append("    dt.toan_bo_goi_cuoc, ");
            oSQL.Append("    dt.het_han, ");
            // thue_bao_luy_ke counts every registration created by any user of the agent's
            // facility, with no date range and no is_active test on dvdk3, so it is a running
            // total rather than a figure for the period.
            oSQL.Append("    COUNT(dvdk3.dich_vu_dang_ky_id) AS thue_bao_luy_ke ");
            oSQL.Append("  FROM ");
            // NVL2(a, a, b) yields a when it is not null, otherwise b; after the full outer join a
            // group found only in tn has every stn column null, so its names come from tn, and the
            // reverse for a group found only in stn.
            oSQL.Append("    (SELECT NVL2 (stn.tentinh, stn.tentinh, tn.tentinh)                      AS ten_tinh, ");
            oSQL.Append("      NVL2 (stn.tenhuyen, stn.tenhuyen, tn.tenhuyen)                         AS ten_huyen, ");
            oSQL.Append("      NVL2 (stn.tenxa, stn.tenxa, tn.tenxa)                                  AS ten_xa, ");
            oSQL.Append("      NVL2 (stn.dai_ly_id, stn.dai_ly_id, tn.dai_ly_id)                      AS dai_ly_id, ");
            oSQL.Append("      NVL2 (stn.tencoso, stn.tencoso, tn.tencoso)                            AS ten_co_so, ");
            oSQL.Append("      NVL2 (stn.ten_dang_nhap, stn.ten_dang_nhap, tn.ten_dang_nhap)          AS ten_dang_nhap, ");
            oSQL.Append("      NVL2 (stn.ma_cong_tac_vien, stn.ma_cong_tac_vien, tn.ma_cong_tac_vien) AS ma_ctv, ");
            // Missing subscription counts become 0 so noi_mang can be subtracted; for example
            // tong_thue_bao 10 with ngoai_mang 3 gives noi_mang 7. The money columns
            // so_tien_da_nap, tieu_dung and toan_bo_goi_cuoc stay null when their side of the join
            // is absent.
            oSQL.Append("      NVL(tn.tong_thue_bao,0)                                                AS tong_thue_bao, ");
            oSQL.Append("      (NVL(tn.tong_thue_bao,0) - NVL(tn.ngoai_mang, 0))                      AS noi_mang, ");
            oSQL.Append("      NVL(tn.ngoai_mang, 0)                                                  AS ngoai_mang, ");
            oSQL.Append("      stn.so_tien_da_nap, ");
            oSQL.Append("      tn.tieu_dung, ");
            oSQL.Append("      tn.toan_bo_goi_cuoc, ");
            // het_han is the constant 0 for every row.
            oSQL.Append("      0 AS het_han ");
            oSQL.Append("    FROM ");
            // stn: top-up amounts summed per location, agent, facility, and the login name and
            // collaborator code recorded on each top-up.
            oSQL.Append("      (SELECT t.tentinh, ");
            oSQL.Append("        h.tenhuyen, ");
            oSQL.Append("        x.tenxa, ");
            oSQL.Append("        dl.dai_ly_id, ");
            oSQL.Append("        c.tencoso, ");
            oSQL.Append("        lsnt.ten_dang_nhap, ");
            oSQL.Append("        lsnt.ma_cong_tac_vien, ");
            oSQL.Append("        SUM (so_tien) AS so_tien_da_nap ");
            oSQL.Append("      FROM dai_ly dl ");
            oSQL.Append("      JOIN cosotiemchung c ");
            oSQL.Append("      ON dl.co_so_id = c.coso_id ");
            oSQL.Append("      JOIN lich_su_nap_tien_dai_ly lsnt ");
            oSQL.Append("      ON dl.dai_ly_id = lsnt.dai_ly_id ");
            oSQL.Append("      JOIN tinh t ");
            oSQL.Append("      ON c.tinh_id = t.tinh_id ");
            oSQL.Append("      LEFT JOIN huyen h ");
            oSQL.Append("      ON c.huyen_id = h.huyen_id ");
            oSQL.Append("      LEFT JOIN xa x ");
            oSQL.Append("      ON c.xa_id         = x.xa_id ");
            // Only rows whose is_active is 0 are used; JOIN tinh drops facilities without a
            // matching province, while district and commune are optional.
            oSQL.Append("      WHERE c.is_active  = 0 ");
            oSQL.Append("      AND dl.is_active   = 0 ");
            // TRUNC strips the time of day, so both bounds are inclusive whole days: a top-up late
            // on the TOI_NGAY day still counts.
            oSQL.Append("      AND TRUNC(lsnt.ngay_nap) >= TO_DATE (:TU_NGAY1, 'dd/mm/yyyy') ");
            oSQL.Append("      AND TRUNC(lsnt.ngay_nap) <= TO_DATE (:TOI_NGAY1, 'dd/mm/yyyy') ");

            // Each subquery has its own pair of parameter names (suffix 1, 2, 3), all carrying the
            // same two values; the names added here must match the placeholders above.
            parameters.Add("TU_NGAY1", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY1", SearchParam.TOI_NGAY);

            oSQL.Append("      GROUP BY t.tentinh, ");
            oSQL.Append("        h.tenhuyen, ");
            oSQL.Append("        x.tenxa, ");
            oSQL.Append("        lsnt.ten_dang_nhap, ");
            oSQL.Append("        dl.dai_ly_id, ");
            oSQL.Append("        c.tencoso, ");
            oSQL.Append("        lsnt.ma_cong_tac_vien ");
            oSQL.Append("      ) stn ");
            oSQL.Append("    FULL OUTER JOIN ");
            // tn: registrations created by users of the agent's facility, grouped by the creator's
            // login name and the registration's collaborator code, with their count, the count
            // outside network 1, and the summed service fee and sale price of the joined service
            // rows.
            oSQL.Append("      (SELECT t.tentinh, ");
            oSQL.Append("        h.tenhuyen, ");
            oSQL.Append("        x.tenxa, ");
            oSQL.Append("        dl.dai_ly_id, ");
            oSQL.Append("        c.tencoso, ");
            oSQL.Append("        dm.tendangnhap AS ten_dang_nhap, ");
            oSQL.Append("        dvdk.ma_cong_tac_vien, ");
            // COUNT(*) counts the joined registration and service rows of the group.
            oSQL.Append("        COUNT(*) AS tong_thue_bao, ");
            oSQL.Append("        SUM( ");
            oSQL.Append("        CASE ");
            oSQL.Append("          WHEN dvdk.MOBILE_NETWORK <> 1 ");
            oSQL.Append("          THEN 1 ");
            oSQL.Append("          ELSE 0 ");
            oSQL.Append("        END )               AS ngoai_mang, ");
            oSQL.Append("        SUM(dv.phi_dich_vu) AS tieu_dung, ");
            oSQL.Append("        SUM(dv.gia_ban)     AS toan_bo_goi_cuoc ");
            oSQL.Append("      FROM dai_ly dl ");
            oSQL.Append("      JOIN cosotiemchung c ");
            oSQL.Append("      ON dl.co_so_id = c.coso_id ");
            oSQL.Append("      JOIN dm_nguoidung dm ");
            oSQL.Append("      ON dm.coso_id = c.coso_id ");
            oSQL.Append("      JOIN dich_vu_dang_ky dvdk ");
            oSQL.Append("      ON dvdk.nguoi_tao = dm.dm_nguoidung_id ");
            oSQL.Append("      JOIN dich_vu dv ");
            oSQL.Append("      ON dvdk.dich_vu_id = dv.dich_vu_id ");
            oSQL.Append("      JOIN tinh t ");
            oSQL.Append("      ON c.tinh_id = t.tinh_id ");
            oSQL.Append("      LEFT JOIN huyen h ");
            oSQL.Append("      ON c.huyen_id = h.huyen_id ");
            oSQL.Append("      LEFT JOIN xa x ");
            oSQL.Append("      ON c.xa_id             = x.xa_id ");
            oSQL.Append("      WHERE c.is_active      = 0 ");
            oSQL.Append("      AND dl.is_active       = 0 ");
            oSQL.Append("      AND dm.is_active       = 0 ");
            oSQL.Append("      AND dvdk.is_active     = 0 ");
            oSQL.Append("      AND dv.is_active       = 0 ");
            // The period is taken from the registration's ngay_bat_dau column.
            oSQL.Append("      AND TRUNC(dvdk.ngay_bat_dau) >= to_date(:TU_NGAY2,'dd/mm/yyyy') ");
            oSQL.Append("      AND TRUNC(dvdk.ngay_bat_dau) <= to_date(:TOI_NGAY2,'dd/mm/yyyy') ");

            parameters.Add("TU_NGAY2", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY2", SearchParam.TOI_NGAY);

            oSQL.Append("      GROUP BY t.tentinh, ");
            oSQL.Append("        h.tenhuyen, ");
            oSQL.Append("        x.tenxa, ");
            oSQL.Append("        dm.tendangnhap, ");
            oSQL.Append("        dl.dai_ly_id, ");
            oSQL.Append("        c.tencoso, ");
            oSQL.Append("        dvdk.ma_cong_tac_vien ");
            // DECODE treats two NULLs as equal, so a facility whose district or commune did not
            // match (LEFT JOINs), or a row with no collaborator code, still yields one merged row
            // rather than one per side.
            oSQL.Append("      ) tn ON (stn.tentinh   = tn.tentinh ");
            oSQL.Append("    AND DECODE(stn.tenhuyen, tn.tenhuyen, 1, 0) = 1 ");
            oSQL.Append("    AND DECODE(stn.tenxa, tn.tenxa, 1, 0) = 1 ");
            oSQL.Append("    AND stn.tencoso          = tn.tencoso ");
            oSQL.Append("    AND stn.ten_dang_nhap    = tn.ten_dang_nhap ");
            oSQL.Append("    AND DECODE(stn.ma_cong_tac_vien, tn.ma_cong_tac_vien, 1, 0) = 1) ");
            oSQL.Append("    ) dt ");
            // dt is joined back to the agent, its facility and all of that facility's users so the
            // LEFT JOIN below can collect every registration those users created; rows whose
            // agent, facility or user has is_active other than 0 drop out here.
            oSQL.Append("  JOIN dai_ly dl3 ");
            oSQL.Append("  ON dt.dai_ly_id = dl3.dai_ly_id ");
            oSQL.Append("  JOIN cosotiemchung c3 ");
            oSQL.Append("  ON (dl3.co_so_id = c3.coso_id) ");
            oSQL.Append("  JOIN dm_nguoidung dm3 ");
            oSQL.Append("  ON (dm3.coso_id = dl3.co_so_id) ");
            oSQL.Append("  LEFT JOIN dich_vu_dang_ky dvdk3 ");
            oSQL.Append("  ON (dm3.dm_nguoidung_id = dvdk3.nguoi_tao) ");
            oSQL.Append("  WHERE dl3.is_active     = 0 ");
            oSQL.Append("  AND c3.is_active        = 0 ");
            oSQL.Append("  AND dm3.is_active       = 0 ");
            // Grouping by every dt column keeps one row per merged dt row while COUNT aggregates
            // the joined registrations.
            oSQL.Append("  GROUP BY dt.ten_tinh, ");
            oSQL.Append("    dt.ten_huyen, ");
            oSQL.Append("    dt.ten_xa, ");
            oSQL.Append("    dt.dai_ly_id, ");
            oSQL.Append("    dt.ten_co_so, ");
            oSQL.Append("    dt.ten_dang_nhap, ");
            oSQL.Append("    dt.ma_ctv, ");
            oSQL.Append("    dt.tong_thue_bao, ");
            oSQL.Append("    dt.noi_mang, ");
            oSQL.Append("    dt.ngoai_mang, ");
            oSQL.Append("    dt.so_tien_da_nap, ");
            oSQL.Append("    dt.tieu_dung, ");
            oSQL.Append("    dt.toan_bo_goi_cuoc, ");
            oSQL.Append("    dt.het_han ");
            oSQL.Append("  ) dt3 ");
            // The outer level joins the same agent, facility and users again; the registration
            // join conditions then narrow them to the row's own login name and collaborator code.
            oSQL.Append("JOIN dai_ly dl4 ");
            oSQL.Append("ON dt3.dai_ly_id = dl4.dai_ly_id ");
            oSQL.Append("JOIN cosotiemchung c4 ");
            oSQL.Append("ON (dl4.co_so_id = c4.coso_id) ");
            oSQL.Append("JOIN dm_nguoidung dm4 ");
            oSQL.Append("ON (dm4.coso_id = dl4.co_so_id) ");
            // All registration filters sit in the ON clause, so a dt3 row with no matching
            // registration or log still appears, with zero message counts.
            oSQL.Append("LEFT JOIN DICH_VU_DANG_KY dvdk4 ");
            oSQL.Append("ON (dvdk4.nguoi_tao     = dm4.dm_nguoidung_id ");
            oSQL.Append("AND dvdk4.is_active     = 0 ");
            // A dt3 row with a null ma_ctv matches no registration here, because = with null is
            // never true, so its message counts stay 0.
            oSQL.Append("AND dm4.tendangnhap     = dt3.ten_dang_nhap ");
            oSQL.Append("AND dt3.ma_ctv          = dvdk4.ma_cong_tac_vien ");
            oSQL.Append("AND TRUNC(dvdk4.ngay_bat_dau) >= to_date(:TU_NGAY3,'dd/mm/yyyy') ");
            oSQL.Append("AND TRUNC(dvdk4.ngay_bat_dau) <= to_date(:TOI_NGAY3,'dd/mm/yyyy')) ");

            // Third copy of the date range, for the registrations whose messages are counted.
            parameters.Add("TU_NGAY3", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY3", SearchParam.TOI_NGAY);

            oSQL.Append("LEFT JOIN LOG_TIN_NHAN lg ");
            oSQL.Append("ON (lg.DICH_VU_DANG_KY_ID = dvdk4.DICH_VU_DANG_KY_ID) ");

            //add where       
            oSQL.Append("WHERE 1=1 ");
            // -1 means no province filter; any other value, including 0, filters on c4.TINH_ID.
            if (SearchParam.TINH_ID != -1)
            {
                oSQL.Append("AND c4.TINH_ID   = :pTINH_ID ");
                parameters.Add("pTINH_ID", SearchParam.TINH_ID);
            }
            // Both 0 and -1 mean no district filter; the commune test below follows the same rule.
            if (SearchParam.HUYEN_ID != 0 && SearchParam.HUYEN_ID != -1)
            {
                oSQL.Append("AND c4.HUYEN_ID   = :pHUYEN_ID ");
                parameters.Add("pHUYEN_ID", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID != 0 && SearchParam.XA_ID != -1)
            {
                oSQL.Append("AND c4.XA_ID   = :pXA_ID ");
                parameters.Add("pXA_ID", SearchParam.XA_ID);
            }
            // Same grouping columns as dt3 plus thue_bao_luy_ke, so the message aggregates are
            // computed once per dt3 row.
            oSQL.Append("GROUP BY dt3.ten_tinh, ");
            oSQL.Append("  dt3.ten_huyen, ");
            oSQL.Append("  dt3.ten_xa, ");
            oSQL.Append("  dt3.dai_ly_id, ");
            oSQL.Append("  dt3.ten_co_so, ");
            oSQL.Append("  dt3.ten_dang_nhap, ");
            oSQL.Append("  dt3.ma_ctv, ");
            oSQL.Append("  dt3.tong_thue_bao, ");
            oSQL.Append("  dt3.noi_mang, ");
            oSQL.Append("  dt3.ngoai_mang, ");
            oSQL.Append("  dt3.so_tien_da_nap, ");
            oSQL.Append("  dt3.tieu_dung, ");
            oSQL.Append("  dt3.toan_bo_goi_cuoc, ");
            oSQL.Append("  dt3.het_han, ");
            oSQL.Append("  dt3.thue_bao_luy_ke ");
            // Rows sort by province, district, facility name, login name and collaborator code;
            // commune name is not a sort key.
            oSQL.Append("ORDER BY dt3.ten_tinh, ");
            oSQL.Append("  dt3.ten_huyen, ");
            oSQL.Append("  dt3.ten_co_so, ");
            oSQL.Append("  dt3.ten_dang_nhap, ");
            oSQL.Append("  dt3.ma_ctv");
            // Query receives the finished text and the parameters collected along the way; ToList
            // materialises the rows.
            return this.Query<BaoCaoChiTietKhachHangBO>(oSQL.ToString(), parameters).ToList();
        }
        /// <summary>
        /// Returns one row per province, district and commune holding at least one child with
        /// is_active 0 born less than 365*5 days ago, with nine counts: a total, a registered and
        /// an unregistered figure for each of three age bands.
        /// </summary>
        public List<SoLieuTreTheoDoTuoiBO> GetSoLieuTreTheoDoTuoi(BaoCaoSearchBO SearchParam)
        {
            var parameters = new DynamicParameters();
            var oSQL = new StringBuilder();
            oSQL.Append("SELECT t.TENTINH TEN_TINH, h.TENHUYEN TEN_HUYEN, x.tenxa TEN_XA, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            // Age is in days: sysdate minus the birth date truncated to midnight. sysdate keeps
            // its time of day, so a child born 364 days ago gives about 364.4 at 10:00 and still
            // counts as under one.
            oSQL.Append("    WHEN (sysdate - TRUNC(d.ngay_sinh)) < 365 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS DUOI_1T_TONG, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            // A child counts as registered when it appears in dv, i.e. has at least one
            // registration whose is_active is 0; each band's TONG equals its DA_DKDV plus its
            // CHUA_DKDV.
            oSQL.Append("    WHEN dv.DOI_TUONG_ID               IS NOT NULL ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh)) < 365 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS DUOI_1T_DA_DKDV, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            oSQL.Append("    WHEN dv.DOI_TUONG_ID               IS NULL ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh)) < 365 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS DUOI_1T_CHUA_DKDV, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            // Band edges use 365-day years: 365 to under 730 days here, 730 to under 1825 days in
            // the next band, so leap days move the edges a day away from calendar birthdays.
            oSQL.Append("    WHEN (sysdate - TRUNC(d.ngay_sinh))  >= 365 ");
            oSQL.Append("    AND (sysdate  - TRUNC(d.ngay_sinh)) < 365 *2 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS TU_1T_DEN_2T_TONG, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            oSQL.Append("    WHEN dv.DOI_TUONG_ID               IS NOT NULL ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh))  >= 365 ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh)) < 365 *2 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS TU_1T_DEN_2T_DA_DKDV, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            oSQL.Append("    WHEN dv.DOI_TUONG_ID               IS NULL ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh))  >= 365 ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh)) < 365 *2 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS TU_1T_DEN_2T_CHUA_DKDV, ");

            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            oSQL.Append("    WHEN (sysdate - TRUNC(d.ngay_sinh))  >= 365*2 ");
            oSQL.Append("    AND (sysdate  - TRUNC(d.ngay_sinh)) < 365 *5 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS TU_2T_DEN_5T_TONG, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            oSQL.Append("    WHEN dv.DOI_TUONG_ID               IS NOT NULL ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh))  >= 365*2 ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh)) < 365 *5 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS TU_2T_DEN_5T_DA_DKDV, ");
            oSQL.Append("  SUM( ");
            oSQL.Append("  CASE ");
            oSQL.Append("    WHEN dv.DOI_TUONG_ID               IS NULL ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh))  >= 365*2 ");
            oSQL.Append("    AND (sysdate - TRUNC(d.ngay_sinh)) < 365 *5 ");
            oSQL.Append("    THEN 1 ");
            oSQL.Append("    ELSE 0 ");
            oSQL.Append("  END ) AS TU_2T_DEN_5T_CHUA_DKDV ");

            oSQL.Append("FROM tinh t ");
            oSQL.Append("LEFT JOIN huyen h  ON t.tinh_id = h.tinh_id ");
            oSQL.Append("LEFT JOIN xa x  ON h.huyen_id = x.huyen_id ");
            // Although huyen and xa are LEFT JOINed, this inner join on x.xa_id keeps only
            // locations that have a commune with matching children.
            oSQL.Append("JOIN doi_tuong_2 d ");
            oSQL.Append("ON d.xa_dang_ky_id = x.xa_id ");
            // DISTINCT leaves at most one dv row per child, so a child with several active
            // registrations is still counted once.
            oSQL.Append("LEFT JOIN (select distinct DOI_TUONG_ID from dich_vu_dang_ky where IS_ACTIVE = 0 )dv ");
            oSQL.Append("ON dv.DOI_TUONG_ID                  = d.DOI_TUONG_2_ID ");
            oSQL.Append("WHERE d.is_active                   = 0 ");
            // Only positive ids filter here; 0, -1 or any other non-positive value leaves that
            // location level unfiltered.
            if (SearchParam.TINH_ID > 0)
            {
                oSQL.Append("AND t.TINH_ID   = :tinhId ");
                parameters.Add("tinhId", SearchParam.TINH_ID);
            }
            if (SearchParam.HUYEN_ID > 0)
            {
                oSQL.Append("AND h.HUYEN_ID   = :huyenId ");
                parameters.Add("huyenId", SearchParam.HUYEN_ID);
            }
            if (SearchParam.XA_ID > 0)
            {
                oSQL.Append("AND x.XA_ID   = :xaId ");
                parameters.Add("xaId", SearchParam.XA_ID);
            }
            // Children aged 1825 days or more, or with a null birth date, are excluded before
            // grouping, so every counted child falls in exactly one of the three bands.
            oSQL.Append("AND (sysdate - TRUNC(d.ngay_sinh)) < 365 * 5 ");
            oSQL.Append("GROUP BY t.tentinh, h.TENHUYEN,  x.TENXA ");
            // NLSSORT with NLS_SORT=vietnamese orders the names by Vietnamese collation rather
            // than by raw character codes.
            oSQL.Append("ORDER BY NLSSORT(t.tentinh, 'NLS_SORT=vietnamese'), NLSSORT(h.TENHUYEN, 'NLS_SORT=vietnamese'), NLSSORT(x.TENXA, 'NLS_SORT=vietnamese')");
            return this.Query<SoLieuTreTheoDoTuoiBO>(oSQL.ToString(), parameters).ToList(); ;
        }
    }
}

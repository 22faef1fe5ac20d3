/*
 * Reads and writes yearly per-area plans of item quantities. Each plan is a header row in
 * KE_HOACH_VAC_XIN, keyed by DIA_PHUONG_ID and NAM, with line rows per VAT_TU_ID in
 * KE_HOACH_VAC_XIN_CHI_TIET that hold a proposed and an approved quantity. The read methods pick
 * the areas a user sees from UserInfoBO.HinhThuc and build an Oracle query around that list: a
 * grid of items per area (XemKeHoach), a paged list of plans (TimKiemPhieuTuyenDuoi), or one plan
 * with its lines (KeHoachVacXinChiTiet). The insert, edit and approval methods write through an
 * OracleCommand the caller supplies, so the caller owns the connection and any transaction; a
 * header has to be inserted first because the id it returns is what each line carries.
 * ThayDoiTrangThaiKeHoachVacXin and XoaKeHoach instead open their own transaction on the inherited
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using Dapper;
using System.Data;
using System.Transactions;
using Business.CommonBusiness;
using Business.CommonBusiness.KhoVatTu;
using Business.CommonHelper;
using Oracle.ManagedDataAccess.Client;
using Business.DTO;

namespace Business.Business.KhoVatTu
{
    /// <summary>
    /// Holds no fields of its own: every method builds its SQL and parameters locally and runs them
    /// through members inherited from GenericBussiness&lt;dynamic&gt;, such as Query, QueryFirst,
    /// GetNextSEQValue, GetDbConnection and context.
    /// </summary>
    public class KeHoachVacXinBusiness : GenericBussiness<dynamic>
    {
        /// <summary>
        /// Returns, for year Nam, one row per area and item in a proposal set plus approval rows,
        /// so both quantities can be shown side by side. The area list comes from HinhThuc. The
        /// user's own plan is found through P_DIA_PHUONG_ID, which is derived near the end from the
        /// most specific positive id on userInfo. P_NAM filters both the user's own plan and the
        /// subordinate plans.
        /// </summary>
        public List<KeHoachVacXinResult> XemKeHoach(int Nam, UserInfoBO userInfo)
        {
            string queryKhuVuc = "";
            DynamicParameters param = new DynamicParameters();
            // Every branch yields TEN_DIA_PHUONG, DIA_PHUONG_ID and CAP_DUOI. CAP_DUOI 0 marks the
            // user's own unit and 1 marks the units listed below it, and the later SQL uses this
            // flag to decide which rows show lower-level proposals and which get an approval row.
            switch (userInfo.HinhThuc)
            {
                // HinhThuc 4 yields only the user's facility, as CAP_DUOI 0 with the facility's
                // XA_ID as its area id, so it lines up with a plan stored under that XA_ID. GROUP
                // BY folds repeated name and XA_ID pairs from the join into one row.
                case 4:
                    queryKhuVuc = @" SELECT
                    cs.TENCOSO as TEN_DIA_PHUONG,
                    x.XA_ID as DIA_PHUONG_ID,
                    0 as CAP_DUOI 
                    FROM
                    COSOTIEMCHUNG cs
                    LEFT JOIN XA x on cs.XA_ID = x.XA_ID
                    where cs.HINHTHUC = 4
                    and cs.PHANLOAI = 0
                    and cs.IS_ACTIVE = 0
                    and x.IS_ACTIVE = 0
                    and cs.COSO_ID = :P_CO_SO_ID
                    GROUP BY cs.TENCOSO, x.XA_ID
                  ";
                    param.Add("P_CO_SO_ID", userInfo.CoSoTiemID);
                    break;
                // HinhThuc 3 lists every active XA under the user's HuyenID as CAP_DUOI 1, plus
                // that HUYEN itself as CAP_DUOI 0. The one P_HUYEN_ID value feeds both halves of
                // the UNION ALL.
                case 3:
                    queryKhuVuc = @" SELECT x.TENXA AS TEN_DIA_PHUONG,
                      x.XA_ID      AS DIA_PHUONG_ID,
                      1 CAP_DUOI
                    FROM XA x
                    WHERE x.IS_ACTIVE = 0
                    AND x.HUYEN_ID     = :P_HUYEN_ID
                    UNION ALL
                    SELECT h.TENHUYEN AS TEN_DIA_PHUONG,
                      h.HUYEN_ID      AS DIA_PHUONG_ID,
                      0 CAP_DUOI
                    FROM HUYEN h
                    WHERE h.HUYEN_ID = :P_HUYEN_ID
                    AND h.IS_ACTIVE = 0  ";
                    param.Add("P_HUYEN_ID", userInfo.HuyenID);
                    break;
                // The same shape one level up: the active HUYEN of the user's TinhID as CAP_DUOI 1
                // and the TINH itself as CAP_DUOI 0.
                case 2:
                    queryKhuVuc = @" SELECT h.TENHUYEN AS TEN_DIA_PHUONG,
                      h.HUYEN_ID   AS DIA_PHUONG_ID,
                      1 CAP_DUOI
                      FROM HUYEN h
                    WHERE h.IS_ACTIVE = 0
                    AND h.TINH_ID     = :P_TINH_ID
                    UNION ALL
                    SELECT t.TENTINH AS TEN_DIA_PHUONG,
                      t.TINH_ID      AS DIA_PHUONG_ID,
                      0 CAP_DUOI
                    FROM TINH t
                    WHERE t.TINH_ID = :P_TINH_ID
                    AND t.IS_ACTIVE = 0 ";
                    param.Add("P_TINH_ID", userInfo.TinhID);
                    break;
                // The same shape for the active TINH whose VUNG_MIEN equals the user's VungMienID,
                // with the VUNG_MIEN row as CAP_DUOI 0.
                case 1:
                    queryKhuVuc = @" SELECT t.TENTINH AS TEN_DIA_PHUONG,
                          t.TINH_ID      AS DIA_PHUONG_ID,
                          1 CAP_DUOI
                        FROM TINH t
                        WHERE t.IS_ACTIVE = 0
                        AND t.VUNG_MIEN     = :P_VUNG_MIEN_ID
                        UNION ALL
                        SELECT vm.TEN_VUNG_MIEN AS TEN_DIA_PHUONG,
                          vm.VUNG_MIEN_ID      AS DIA_PHUONG_ID,
                          0 CAP_DUOI
                        FROM VUNG_MIEN vm
                        WHERE vm.VUNG_MIEN_ID = :P_VUNG_MIEN_ID
                        AND vm.IS_ACTIVE = 0 ";
                    param.Add("P_VUNG_MIEN_ID", userInfo.VungMienID);
                    break;
                // Any other HinhThuc lists all active TINH as CAP_DUOI 1 and adds a constant
                // 'Trung ương' row with area id 0 from dual as CAP_DUOI 0. This branch adds no
                // parameter of its own.
                default:
                    queryKhuVuc = @" SELECT TO_CHAR(t.TENTINH) AS TEN_DIA_PHUONG,
                      t.TINH_ID               AS DIA_PHUONG_ID,
                      1 CAP_DUOI
                    FROM TINH t
                    WHERE t.IS_ACTIVE = 0
                    UNION ALL
                    SELECT 'Trung ương' AS TEN_DIA_PHUONG,
                      0                 AS DIA_PHUONG_ID,
                      0 CAP_DUOI
                    FROM dual ";
                    break;
            }

            // dia_phuong is the area list chosen above, vattu holds the active items with TCMR =
            // 1, and table_temp is their cross join, so every area gets a row for every such item
            // even where no plan exists; 3 areas and 10 items give 30 rows. The text ends with a
            // comma, so both branches below must open with one more CTE before the final SELECT.
            string sql = $@" 
                WITH dia_phuong AS
                ({queryKhuVuc}
                ),
                vattu AS
                (SELECT vt.VAT_TU_ID,
                vt.TEN_VAT_TU,
                vt.STT_TCMR
                FROM VAT_TU vt
                WHERE vt.TCMR    = 1
                AND vt.IS_ACTIVE = 0
                ),
                table_temp as(
                SELECT dp.TEN_DIA_PHUONG, dp.DIA_PHUONG_ID, dp.CAP_DUOI,
                vt.TEN_VAT_TU, vt.VAT_TU_ID, vt.STT_TCMR
                FROM dia_phuong dp , vattu vt
                ), ";

            // For a facility user only its own plan matters: table_chinh holds that plan's lines
            // for P_DIA_PHUONG_ID and P_NAM. The two UNION ALL halves label each item 'Đề xuất'
            // with the proposed quantity or 'Được duyệt' with the approved one. Items with no
            // stored line get plan id 0, status 0, DU_LIEU_CU 0 and quantity 0 through NVL, so
            // DU_LIEU_CU 1 is what marks a stored line.
            if (userInfo.HinhThuc == 4)
            {
                sql += @" table_chinh as(
                SELECT
                  khvx.KE_HOACH_VAC_XIN_ID,
                  khvx.DIA_PHUONG_ID,
                  khvx.TRANG_THAI,
                  khvx.LY_DO_TU_CHOI AS GHI_CHU,
                  khvxct.VAT_TU_ID,
                  khvxct.SO_LUONG_DE_XUAT,
                  khvxct.GHI_CHU AS GHI_CHU_CT,
                  khvxct.SO_LUONG_PHE_DUYET,
                  1 as DU_LIEU_CU
                FROM KE_HOACH_VAC_XIN khvx
                JOIN KE_HOACH_VAC_XIN_CHI_TIET khvxct on khvx.KE_HOACH_VAC_XIN_ID = khvxct.KE_HOACH_VAC_XIN_ID
                where khvx.IS_ACTIVE = 0
                and khvxct.IS_ACTIVE = 0
                and khvx.DIA_PHUONG_ID = :P_DIA_PHUONG_ID
                and khvx.NAM = :P_NAM
                )
                SELECT * FROM (
                    SELECT NVL(vtc.KE_HOACH_VAC_XIN_ID, 0) AS KE_HOACH_VAC_XIN_ID,
                      'Đề xuất' AS TEN_DIA_PHUONG,
                      vt.DIA_PHUONG_ID,
                      vt.CAP_DUOI,
                      vt.TEN_VAT_TU,
                      vt.VAT_TU_ID,
                      NVL(vtc.DU_LIEU_CU, 0) AS DU_LIEU_CU,
                      NVL(vtc.TRANG_THAI, 0) AS TRANG_THAI,
                      vtc.GHI_CHU,
                      vtc.GHI_CHU_CT,
                      NVL(vtc.SO_LUONG_DE_XUAT, 0) AS SO_LUONG,
                      vt.STT_TCMR
                    FROM table_temp vt
                    LEFT JOIN table_chinh vtc
                    ON vt.VAT_TU_ID      = vtc.VAT_TU_ID
                    AND vt.DIA_PHUONG_ID = vtc.DIA_PHUONG_ID

                    UNION ALL

                    SELECT
                      NVL(vtc.KE_HOACH_VAC_XIN_ID, 0) AS KE_HOACH_VAC_XIN_ID,
                      'Được duyệt' as TEN_DIA_PHUONG ,
                      vt.DIA_PHUONG_ID,
                      vt.CAP_DUOI,
                      vt.TEN_VAT_TU,
                      vt.VAT_TU_ID,
                      NVL(vtc.DU_LIEU_CU, 0) AS DU_LIEU_CU,
                      NVL(vtc.TRANG_THAI, 0) AS TRANG_THAI,
                      vtc.GHI_CHU,
                      vtc.GHI_CHU_CT,
                      NVL(vtc.SO_LUONG_PHE_DUYET, 0) AS SO_LUONG,
                      vt.STT_TCMR
                    FROM table_temp vt
                    LEFT JOIN table_chinh vtc
                    ON vt.VAT_TU_ID      = vtc.VAT_TU_ID
                    AND vt.DIA_PHUONG_ID = vtc.DIA_PHUONG_ID

                    )

                    ORDER BY TEN_DIA_PHUONG, STT_TCMR ";
            }
            else
            {
                // table_phu gathers the proposed quantities of every CAP_DUOI 1 plan for the year,
                // and table_chinh holds the user's own plan. In the first half the own row is
                // labelled 'Đề xuất' and subordinate rows keep their area name. Because
                // table_chinh only matches P_DIA_PHUONG_ID, subordinate rows take SO_LUONG from
                // table_phu, with plan id, status and DU_LIEU_CU at 0, and SO_LUONG stays null
                // when neither has a line. The second half adds approved quantities for the own
                // row only, and CAP_DUOI leads the ORDER BY so the own rows come first.
                sql += $@"
                  table_phu as
                  (
                  SELECT khvx.KE_HOACH_VAC_XIN_ID,
                    khvx.DIA_PHUONG_ID,
                    khvx.TRANG_THAI,
                    khvxct.VAT_TU_ID,
                    khvxct.SO_LUONG_DE_XUAT,
                    1 AS DU_LIEU_CU
                  FROM
                  KE_HOACH_VAC_XIN khvx
                  JOIN KE_HOACH_VAC_XIN_CHI_TIET khvxct
                  ON khvx.KE_HOACH_VAC_XIN_ID = khvxct.KE_HOACH_VAC_XIN_ID
                  WHERE khvx.IS_ACTIVE        = 0
                  AND khvxct.IS_ACTIVE        = 0
                  AND khvx.DIA_PHUONG_ID      in (
                  select DIA_PHUONG_ID from dia_phuong
                  where dia_phuong.CAP_DUOI = 1
                  )
                  AND khvx.NAM                = :P_NAM
                  ),
                table_chinh as(
                SELECT
                  khvx.KE_HOACH_VAC_XIN_ID,
                  khvx.DIA_PHUONG_ID,
                  khvx.TRANG_THAI,
                  khvx.LY_DO_TU_CHOI AS GHI_CHU,
                  khvxct.GHI_CHU AS GHI_CHU_CT,
                  khvxct.VAT_TU_ID,
                  khvxct.SO_LUONG_DE_XUAT,
                  khvxct.SO_LUONG_PHE_DUYET,
                  1 as DU_LIEU_CU
                FROM KE_HOACH_VAC_XIN khvx
                JOIN KE_HOACH_VAC_XIN_CHI_TIET khvxct on khvx.KE_HOACH_VAC_XIN_ID = khvxct.KE_HOACH_VAC_XIN_ID
                where khvx.IS_ACTIVE = 0
                and khvxct.IS_ACTIVE = 0
                and khvx.DIA_PHUONG_ID = :P_DIA_PHUONG_ID
                and khvx.NAM = :P_NAM
                )
                select * from (
                select 
                NVL(vtc.KE_HOACH_VAC_XIN_ID, 0) as KE_HOACH_VAC_XIN_ID,
                (case when vt.CAP_DUOI = 0 then 'Đề xuất' else TO_CHAR(vt.TEN_DIA_PHUONG) end) as TEN_DIA_PHUONG , 
                vt.DIA_PHUONG_ID,
                vt.CAP_DUOI,
                vt.TEN_VAT_TU, 
                vt.VAT_TU_ID,
                NVL(vtc.DU_LIEU_CU, 0) as DU_LIEU_CU, 
                NVL(vtc.TRANG_THAI, 0) as TRANG_THAI,
                vtc.GHI_CHU,
                vtc.GHI_CHU_CT,
                NVL(vtc.SO_LUONG_DE_XUAT,vtp.SO_LUONG_DE_XUAT) AS SO_LUONG, 
                vt.STT_TCMR 
                from table_temp vt
                left join table_chinh vtc on vt.VAT_TU_ID = vtc.VAT_TU_ID and vt.DIA_PHUONG_ID = vtc.DIA_PHUONG_ID
                LEFT JOIN table_phu vtp
                ON vt.VAT_TU_ID      = vtp.VAT_TU_ID
                AND vt.DIA_PHUONG_ID = vtp.DIA_PHUONG_ID


                UNION ALL

                SELECT
                    NVL(vtc.KE_HOACH_VAC_XIN_ID, 0) AS KE_HOACH_VAC_XIN_ID,
                    'Được duyệt' as TEN_DIA_PHUONG ,
                    vt.DIA_PHUONG_ID,
                    vt.CAP_DUOI,
                    vt.TEN_VAT_TU,
                    vt.VAT_TU_ID,
                    NVL(vtc.DU_LIEU_CU, 0) AS DU_LIEU_CU,
                    NVL(vtc.TRANG_THAI, 0) AS TRANG_THAI,
                    vtc.GHI_CHU,
                    vtc.GHI_CHU_CT,
                    NVL(vtc.SO_LUONG_PHE_DUYET, 0) AS SO_LUONG,
                    vt.STT_TCMR
                FROM table_temp vt
                LEFT JOIN table_chinh vtc
                ON vt.VAT_TU_ID      = vtc.VAT_TU_ID
                AND vt.DIA_PHUONG_ID = vtc.DIA_PHUONG_ID
                where vt.CAP_DUOI = 0
                )
                ORDER BY CAP_DUOI, TEN_DIA_PHUONG, STT_TCMR";
            }

            sql += @" 
            ";

            // P_DIA_PHUONG_ID is the first positive id in the order XaID, HuyenID, TinhID,
            // VungMienID; a null id fails the lifted > 0 test and is skipped. For example, XaID
            // null and HuyenID 12 gives 12. If none is positive the value stays null, and since =
            // NULL matches no row in SQL, table_chinh is then empty and the own rows carry no
            // stored plan data.
            decimal? diaphuongid = null;
            if (userInfo.XaID > 0 && userInfo.XaID != null)
            {
                diaphuongid = userInfo.XaID == null ? (decimal?)null : (decimal)userInfo.XaID;
            }
            else if (userInfo.HuyenID > 0 && userInfo.HuyenID != null)
            {
                diaphuongid = userInfo.HuyenID == null ? (decimal?)null : (decimal)userInfo.HuyenID;
            }
            else if (userInfo.TinhID > 0 && userInfo.TinhID != null)
            {
                diaphuongid = userInfo.TinhID == null ? (decimal?)null : (decimal)userInfo.TinhID;
            }
            else if (userInfo.VungMienID > 0 && userInfo.VungMienID != null)
            {
                diaphuongid = userInfo.VungMienID == null ? (decimal?)null : (decimal)userInfo.VungMienID;
            }
            param.Add("P_DIA_PHUONG_ID", diaphuongid);
            param.Add("P_NAM", Nam);
            // Assuming one stored line per plan and item, a facility user gets two rows per item,
            // and any other user gets one row per area and item plus one approval row per item.
            return Query<KeHoachVacXinResult>(sql, param).ToList();
        }

        /// <summary>
        /// Inserts a plan header through the caller's command and returns its new id, which
        /// ThemMoiBangKeHoachVacXinChitiet expects as KE_HOACH_VAC_XIN_ID on each line. The id is
        /// taken from KE_HOACH_VAC_XIN_SEQ before the insert. IS_ACTIVE is written as 0 and
        /// TRANG_THAI as 1, the values that the reads and the edit guards in this class look for.
        /// </summary>
        public decimal ThemMoiBangKeHoachVacXin(KeHoachVacXin KeHoachVacXin, OracleCommand command)
        {
            decimal _keHoachVacXinId = GetNextSEQValue("KE_HOACH_VAC_XIN_SEQ");
            command.CommandText = $@"INSERT
                                    INTO KE_HOACH_VAC_XIN
                                      (
                                        KE_HOACH_VAC_XIN_ID,
                                        DIA_PHUONG_ID,
                                        NAM,
                                        IS_ACTIVE,
                                        NGUOI_TAO,
                                        NGAY_TAO,
                                        LY_DO_TU_CHOI,
                                        CO_SO_ID,
                                        TRANG_THAI
                                      )
                                      VALUES
                                      (
                                        :P_KE_HOACH_VAC_XIN_ID,
                                        :P_DIA_PHUONG_ID,
                                        :P_NAM,
                                        0,
                                        :P_NGUOI_TAO,
                                        SYSDATE,
                                        :P_LY_DO_TU_CHOI,
                                        :P_CO_SO_ID,
                                        1
                                      )";
            // The command is reused across calls, so the previous statement's parameters are
            // cleared first. The new ones are added in the order their placeholders appear, which
            // is what counts when the command binds by position, as ODP.NET does by default.
            command.Parameters.Clear();

            command.Parameters.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID", _keHoachVacXinId));
            command.Parameters.Add(new OracleParameter("P_DIA_PHUONG_ID", KeHoachVacXin.DIA_PHUONG_ID));
            command.Parameters.Add(new OracleParameter("P_NAM", KeHoachVacXin.NAM));
            command.Parameters.Add(new OracleParameter("P_NGUOI_TAO", KeHoachVacXin.NGUOI_TAO));
            command.Parameters.Add(new OracleParameter("P_LY_DO_TU_CHOI", KeHoachVacXin.LY_DO_TU_CHOI));
            command.Parameters.Add(new OracleParameter("P_CO_SO_ID", KeHoachVacXin.CO_SO_ID));
            // If the insert throws, the exception reaches the caller, which owns the transaction,
            // and no id is returned.
            command.ExecuteNonQuery();
            return _keHoachVacXinId;
        }

        /// <summary>
        /// Inserts one line with its proposed quantity under an existing header id and returns the
        /// line's own id from KE_HOACH_VAC_XIN_CHI_TIET_SEQ. SO_LUONG_PHE_DUYET and GHI_CHU are not
        /// written here; CapNhatBangKeHoachVacXinChiTiet sets them later by this line id.
        /// </summary>
        public decimal ThemMoiBangKeHoachVacXinChitiet(KeHoachVacXinChiTiet KeHoachVacXinChiTiet, OracleCommand command)
        {
            decimal KeHoachVacXinChiTietId = GetNextSEQValue("KE_HOACH_VAC_XIN_CHI_TIET_SEQ");
            command.CommandText = $@"INSERT
                                    INTO KE_HOACH_VAC_XIN_CHI_TIET
                                      (
                                        KE_HOACH_VAC_XIN_CHI_TIET_ID,
                                        KE_HOACH_VAC_XIN_ID,
                                        VAT_TU_ID,
                                        SO_LUONG_DE_XUAT,
                                        IS_ACTIVE,
                                        NGUOI_TAO,
                                        NGAY_TAO
                                      )
                                      VALUES
                                      (
                                        :P_KE_HOACH_VAC_XIN_CHI_TIET_ID,
                                        :P_KE_HOACH_VAC_XIN_ID,
                                        :P_VAT_TU_ID,
                                        :P_SO_LUONG_DE_XUAT,
                                        0,
                                        :P_NGUOI_TAO,
                                        Sysdate
                                      )";
            // The parameters are cleared for the same reason as in the header insert, then added
            // in placeholder order.
            command.Parameters.Clear();

            command.Parameters.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_CHI_TIET_ID", KeHoachVacXinChiTietId));
            command.Parameters.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID", KeHoachVacXinChiTiet.KE_HOACH_VAC_XIN_ID));
            command.Parameters.Add(new OracleParameter("P_VAT_TU_ID", KeHoachVacXinChiTiet.VAT_TU_ID));
            command.Parameters.Add(new OracleParameter("P_SO_LUONG_DE_XUAT", KeHoachVacXinChiTiet.SO_LUONG_DE_XUAT));
            command.Parameters.Add(new OracleParameter("P_NGUOI_TAO", KeHoachVacXinChiTiet.NGUOI_TAO));
            command.ExecuteNonQuery();
            return KeHoachVacXinChiTietId;
        }

        /// <summary>
        /// Counts the active headers for the given NAM and DIA_PHUONG_ID and returns that count.
        /// When the count is above 0, the out id is the first id a second query returns; otherwise
        /// it is 0. With two active headers for the same year and area the count is 2, and because
        /// the second query has no ORDER BY, which id comes back is not fixed.
        /// </summary>
        public int KiemTraTonTaiKeHoachVacXin(KeHoachVacXin KeHoachVacXin, out decimal keHoachVacXinId)
        {
            string sql = $@" SELECT count(*) FROM KE_HOACH_VAC_XIN where NAM = :P_NAM and DIA_PHUONG_ID = :P_DIA_PHUONG_ID and IS_ACTIVE = 0 ";
            DynamicParameters param = new DynamicParameters();
            param.Add("P_NAM", KeHoachVacXin.NAM);
            param.Add("P_DIA_PHUONG_ID", KeHoachVacXin.DIA_PHUONG_ID);
            // count(*) always returns exactly one row, so QueryFirst cannot find the result empty.
            var c = QueryFirst<int>(sql, param);
            if (c > 0)
            {
                string sql2 = $@" SELECT KE_HOACH_VAC_XIN_ID FROM KE_HOACH_VAC_XIN where NAM = :P_NAM and DIA_PHUONG_ID = :P_DIA_PHUONG_ID and IS_ACTIVE = 0 ";
                DynamicParameters param2 = new DynamicParameters();
                param2.Add("P_NAM", KeHoachVacXin.NAM);
                param2.Add("P_DIA_PHUONG_ID", KeHoachVacXin.DIA_PHUONG_ID);
                // FirstOrDefault over decimals gives 0 if the rows are gone by the time this
                // second query runs, so the out id can be 0 even when the method returns a
                // positive count.
                keHoachVacXinId = Query<decimal>(sql2, param2).ToList().FirstOrDefault();
                return c;
            }
            else
            {
                keHoachVacXinId = 0;
                return c;
            }
        }

        /// <summary>
        /// Sets an existing header back to status 1, clears LY_DO_TU_CHOI (Oracle stores '' as
        /// NULL) and stamps NGUOI_SUA and NGAY_SUA. The header id comes from the kehoachvacxin
        /// argument; the object supplies only NGUOI_SUA. Under the TRANG_THAI IN (1,4) guard, a
        /// header in any other status is left as it is without an error, and nothing is returned to
        /// show it.
        /// </summary>
        public void SuaBangKeHoachVacXin(KeHoachVacXin KeHoachVacXin, OracleCommand command, decimal kehoachvacxin)
        {
            command.CommandText = $@"Update KE_HOACH_VAC_XIN set
                                        NGUOI_SUA = :P_NGUOI_SUA,
										TRANG_THAI = 1,
										LY_DO_TU_CHOI = '',
                                        NGAY_SUA = SYSDATE
                                    WHERE KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID
                                        AND TRANG_THAI IN (1,4)
                                ";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("P_NGUOI_SUA", KeHoachVacXin.NGUOI_SUA));
            command.Parameters.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID", kehoachvacxin));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Overwrites the proposed quantity of the line matched by plan id and VAT_TU_ID and clears
        /// its GHI_CHU. It runs under the same status 1 or 4 guard, checked through a scalar
        /// subquery on the header. If the item has no line yet, no row changes and nothing is
        /// inserted. The plan id is bound twice under two names because each placeholder occurrence
        /// needs its own parameter when binding is by position.
        /// </summary>
        public void SuaBangKeHoachVacXinChitiet(KeHoachVacXinChiTiet KeHoachVacXinChiTiet, OracleCommand command)
        {
            command.CommandText = $@"Update KE_HOACH_VAC_XIN_CHI_TIET set
                                        NGUOI_SUA = :P_NGUOI_SUA,
                                        NGAY_SUA = SYSDATE,
										GHI_CHU = '',
                                        SO_LUONG_DE_XUAT = :P_SO_LUONG_DE_XUAT
                                    WHERE KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID
                                    AND VAT_TU_ID =:P_VAT_TU_ID
                                    AND (SELECT kh.TRANG_THAI
                                            FROM KE_HOACH_VAC_XIN kh
                                            WHERE kh.KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID1) in (1,4)
                                ";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("P_NGUOI_SUA", KeHoachVacXinChiTiet.NGUOI_SUA));
            command.Parameters.Add(new OracleParameter("P_SO_LUONG_DE_XUAT", KeHoachVacXinChiTiet.SO_LUONG_DE_XUAT));
            command.Parameters.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID", KeHoachVacXinChiTiet.KE_HOACH_VAC_XIN_ID));
            command.Parameters.Add(new OracleParameter("P_VAT_TU_ID", KeHoachVacXinChiTiet.VAT_TU_ID));
            command.Parameters.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID1", KeHoachVacXinChiTiet.KE_HOACH_VAC_XIN_ID));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets TRANG_THAI on one active header in a transaction of its own, without checking the
        /// current status. Status 4 also writes lyDoTuChoi into LY_DO_TU_CHOI; any other status
        /// leaves that column as it is.
        /// </summary>
        public void ThayDoiTrangThaiKeHoachVacXin(decimal KeHoachVacxin_ID, int trangthai, string lyDoTuChoi = "")
        {
            // Inside this block, plain context is the transaction while this.context is the
            // inherited field, so Commit and Rollback go to the transaction and the SQL runs
            // through the field.
            using (var context = this.context.Database.BeginTransaction())
            {
                try
                {
                    // {{0}} in the interpolated string leaves a literal {0}, which string.Format
                    // fills with SQLLyDo. For trangthai 4 the SET becomes LY_DO_TU_CHOI =
                    // :P_LY_DO_TU_CHOI, TRANG_THAI = :P_TRANG_THAI; for 2 it is a blank followed
                    // by TRANG_THAI = :P_TRANG_THAI.
                    string sql = $@" UPDATE KE_HOACH_VAC_XIN
                        set {{0}}
                        TRANG_THAI = :P_TRANG_THAI
                        where KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID
                        and IS_ACTIVE = 0 ";
                    var paramlist = new List<OracleParameter>();
                    var SQLLyDo = " ";
                    // The reason parameter is added before TRANG_THAI and the id because its
                    // placeholder comes first in the text, giving the order reason, 4, id; without
                    // it the list is status, id.
                    if (trangthai == 4) //ly do ko phe duyet
                    {
                        SQLLyDo = " LY_DO_TU_CHOI = :P_LY_DO_TU_CHOI, ";
                        paramlist.Add(new OracleParameter("P_LY_DO_TU_CHOI", lyDoTuChoi));
                    }
                    paramlist.Add(new OracleParameter("P_TRANG_THAI", trangthai));
                    paramlist.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID", KeHoachVacxin_ID));
                    this.context.Database.ExecuteSqlCommand(string.Format(sql, SQLLyDo), paramlist.ToArray());
                    context.Commit();
                }
                catch (Exception ex)
                {
                    // Rolling back before rethrowing keeps no partial update and still lets the
                    // caller see the failure.
                    context.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Soft-deletes a plan by setting IS_ACTIVE to 1 on the header and then on its lines, in
        /// one transaction. The header must match both the id and diaphuongid. A null diaphuongid
        /// makes = NULL match nothing, so soDong is 0, the lines are left as they are, and the
        /// transaction commits with no change.
        /// </summary>
        public void XoaKeHoach(decimal KeHoachVacXin_ID, decimal? diaphuongid)
        {
            using (var context = this.context.Database.BeginTransaction())
            {
                try
                {
                    string sql = $@" UPDATE KE_HOACH_VAC_XIN
                        set IS_ACTIVE = 1
                        where KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID
                        and DIA_PHUONG_ID = :P_DIA_PHUONG_ID
                        and IS_ACTIVE = 0";
                    var paramlist = new List<OracleParameter>();

                    paramlist.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID", KeHoachVacXin_ID));
                    paramlist.Add(new OracleParameter("P_DIA_PHUONG_ID", diaphuongid));
                    // soDong counts the header rows changed; it is also 0 when the plan is already
                    // inactive or belongs to another area.
                    var soDong = this.context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());

                    // The lines are deactivated by plan id, only when the header update matched a
                    // row, inside the same transaction.
                    string sql2 = $@" UPDATE KE_HOACH_VAC_XIN_CHI_TIET
                                                set IS_ACTIVE = 1
                                                where KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID
                                                and IS_ACTIVE = 0 ";
                    var paramlist2 = new List<OracleParameter>();
                    paramlist2.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID", KeHoachVacXin_ID));

                    if (soDong > 0)
                    {
                        this.context.Database.ExecuteSqlCommand(sql2, paramlist2.ToArray());
                    }
                    context.Commit();
                }
                catch (Exception ex)
                {
                    context.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns one page of plans for year Nam in the areas below the user, or in the facility's
        /// own area for HinhThuc 4. TotalItem comes from a separate count query over the same
        /// filters. Unlike XemKeHoach, these area lists carry no CAP_DUOI and no row for the user's
        /// own unit.
        /// </summary>
        public PagedList<PheDuyetKeHoachVacXinBO> TimKiemPhieuTuyenDuoi(string TenTuyenDuoi, int Nam, int trangthai, UserInfoBO userInfo,
           int pageSize, int pageNumber)
        {
            using (IDbConnection _cnn = GetDbConnection())
            {
                _cnn.Open();
                var queryKhuVuc = "";
                DynamicParameters param = new DynamicParameters();
                // These branches mirror XemKeHoach without the own-unit half; the default lists
                // all active TINH and has no area id 0 row.
                switch (userInfo.HinhThuc)
                {
                    case 4:
                        queryKhuVuc = @" SELECT
                    cs.TENCOSO as TEN_DIA_PHUONG,
                    x.XA_ID as DIA_PHUONG_ID
                    FROM
                    COSOTIEMCHUNG cs
                    LEFT JOIN XA x on cs.XA_ID = x.XA_ID
                    where cs.HINHTHUC = 4
                    and cs.PHANLOAI = 0
                    and cs.IS_ACTIVE = 0
                    and x.IS_ACTIVE = 0
                    and cs.COSO_ID = :P_CO_SO_ID
                    GROUP BY cs.TENCOSO, x.XA_ID
                  ";
                        param.Add("P_CO_SO_ID", userInfo.CoSoTiemID);
                        break;
                    case 3:
                        queryKhuVuc = @" SELECT x.TENXA AS TEN_DIA_PHUONG,
                      x.XA_ID      AS DIA_PHUONG_ID
                    FROM XA x
                    WHERE x.IS_ACTIVE = 0
                    AND x.HUYEN_ID     = :P_HUYEN_ID ";
                        param.Add("P_HUYEN_ID", userInfo.HuyenID);
                        break;
                    case 2:
                        queryKhuVuc = @" SELECT h.TENHUYEN AS TEN_DIA_PHUONG,
                      h.HUYEN_ID      AS DIA_PHUONG_ID
                    FROM HUYEN h
                    WHERE h.IS_ACTIVE = 0
                    AND h.TINH_ID     = :P_TINH_ID ";
                        param.Add("P_TINH_ID", userInfo.TinhID);
                        break;
                    case 1:
                        queryKhuVuc = @" SELECT t.TENTINH AS TEN_DIA_PHUONG,
                          t.TINH_ID      AS DIA_PHUONG_ID
                        FROM TINH t
                        WHERE t.IS_ACTIVE = 0
                        AND t.VUNG_MIEN     = :P_VUNG_MIEN_ID
                       ";
                        param.Add("P_VUNG_MIEN_ID", userInfo.VungMienID);
                        break;
                    default:
                        queryKhuVuc = $@"
                    SELECT TO_CHAR(t.TENTINH) AS TEN_DIA_PHUONG,
                      t.TINH_ID               AS DIA_PHUONG_ID
                    FROM TINH t
                    WHERE t.IS_ACTIVE = 0 ";
                        break;
                }
                // {{0}} leaves a literal {0} between the CTE and the SELECT, so the same text can
                // be wrapped as either a count or a page query below. P_TRANG_THAI -1 returns
                // every status and any other value returns that status only. Status 1 is always
                // excluded, so asking for 1 gives an empty page. RowNo numbers all matching rows
                // by DIA_PHUONG_ID before paging.
                string sql = $@" WITH dia_phuong AS
                  ( {queryKhuVuc}
                  )
                 {{0}}
                SELECT
                  kh.KE_HOACH_VAC_XIN_ID,
                  dp.TEN_DIA_PHUONG,
                  kh.TRANG_THAI,
                  ROW_NUMBER() OVER(ORDER BY dp.DIA_PHUONG_ID) AS RowNo
                  FROM KE_HOACH_VAC_XIN kh
                 JOIN dia_phuong dp on kh.DIA_PHUONG_ID = dp.DIA_PHUONG_ID
                  where kh.IS_ACTIVE = 0
                  and kh.NAM = :P_NAM
                  and (kh.TRANG_THAI = :P_TRANG_THAI OR  :P_TRANG_THAI = -1 )
                  and kh.TRANG_THAI != 1
                    ";
                param.Add("P_NAM", Nam);
                param.Add("P_TRANG_THAI", trangthai);
                // The clause is appended before the wrapping below so it ends up inside the
                // parentheses. The search text goes only into a bind value, so braces or quotes in
                // it cannot disturb string.Format or the SQL.
                if (!String.IsNullOrEmpty(TenTuyenDuoi))
                {
                    // The name is uppercased and matched, diacritics kept, against the stored
                    // TEN_DIA_PHUONG, uppercased.
                    sql = sql + " AND UPPER(dp.TEN_DIA_PHUONG) LIKE :P_TEN_DIA_PHUONG ";
                    param.Add("P_TEN_DIA_PHUONG", String.Format("%{0}%", TenTuyenDuoi.ToUpper()));
                }
                // The result reads WITH dia_phuong AS (...) SELECT COUNT(*) FROM ( SELECT kh... ).
                // It runs before fromRn and toRn are added, so only the filter parameters are
                // bound.
                var item_count_str = string.Format(sql, @" SELECT COUNT(*) FROM ( ") + " )";
                var totalRow = SqlMapper.QueryFirst<int>(_cnn, item_count_str, param: param);
                // The same text wrapped as SELECT * FROM ( ... ) p and cut to the RowNo range, so
                // the page and the count always see the same filters.
                var query_str = string.Format(sql, @" SELECT * FROM ( ") + " ) p WHERE p.RowNo >= :fromRn AND p.RowNo <= :toRn ORDER BY p.RowNo ";
                // pageNumber is 1-based: pageSize 20 and pageNumber 3 give rows 41 to 60.
                // pageNumber 0 gives -19 to 0 and pageSize 0 gives 1 to 0, and both return an
                // empty page.
                var fromRow = pageSize * (pageNumber - 1) + 1;
                var toRow = pageSize * (pageNumber);

                param.Add("fromRn", fromRow);
                param.Add("toRn", toRow);
                var list = SqlMapper.Query<PheDuyetKeHoachVacXinBO>(_cnn, query_str, param: param).ToList();
                _cnn.Close();
                return new PagedList<PheDuyetKeHoachVacXinBO>()
                {
                    DataList = list,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalItem = totalRow
                };

            }
        }

        /// <summary>
        /// Loads one active header, taking its name from COSOTIEMCHUNG through CO_SO_ID, and then
        /// puts its active lines, ordered by STT_TCMR, into DsVatTu. Because the join is inner, a
        /// header whose CO_SO_ID matches no facility comes back from the first query as null.
        /// </summary>
        public PheDuyetKeHoachVacXinBO KeHoachVacXinChiTiet(decimal kehoachvacxinid)
        {
            using (IDbConnection _cnn = GetDbConnection())
            {
                string sql = $@"
                        SELECT
                          khvx.KE_HOACH_VAC_XIN_ID,
                          khvx.NAM,
                          khvx.TRANG_THAI,
                          cs.TENCOSO AS TEN_DIA_PHUONG
                        FROM KE_HOACH_VAC_XIN khvx
                        JOIN COSOTIEMCHUNG cs
                        ON khvx.CO_SO_ID            = cs.COSO_ID
                        WHERE khvx.IS_ACTIVE        = 0
                        AND khvx.KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID
                ";
                var result = SqlMapper.Query<PheDuyetKeHoachVacXinBO>(_cnn, sql,
                    new { P_KE_HOACH_VAC_XIN_ID = kehoachvacxinid }).FirstOrDefault();
                // For an id of 0 or below the line query is skipped and the header result is
                // returned as it is. The using block closes the connection on every path.
                if (kehoachvacxinid > 0)
                {
                    string sql2 = $@"
                          SELECT 
                          khvxct.KE_HOACH_VAC_XIN_CHI_TIET_ID,
                          khvxct.KE_HOACH_VAC_XIN_ID,
                          khvxct.VAT_TU_ID,
                          khvxct.SO_LUONG_DE_XUAT,
                          khvxct.SO_LUONG_PHE_DUYET,
                          vt.TEN_VAT_TU
                        FROM KE_HOACH_VAC_XIN_CHI_TIET khvxct
                        JOIN KE_HOACH_VAC_XIN khvx on khvxct.KE_HOACH_VAC_XIN_ID = khvx.KE_HOACH_VAC_XIN_ID
                        JOIN VAT_TU vt on khvxct.VAT_TU_ID = vt.VAT_TU_ID
                        WHERE khvx.IS_ACTIVE = 0 and khvxct.IS_ACTIVE = 0 
                              and khvx.KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID
                        ORDER BY vt.STT_TCMR

                    ";
                    var resultCT = SqlMapper.Query<PheDuyetKeHoachChiTietBO>(_cnn, sql2, new { P_KE_HOACH_VAC_XIN_ID = kehoachvacxinid }).ToList();
                    result.DsVatTu = resultCT;
                    _cnn.Close();
                }
                return result;
            }
        }

        /// <summary>
        /// Writes an approval decision, TRANG_THAI and NGUOI_PHE_DUYET, to a header through the
        /// caller's command. It matches by id alone, with no IS_ACTIVE or current-status condition.
        /// When given the same command as CapNhatBangKeHoachVacXinChiTiet, both run under whatever
        /// transaction the caller opened.
        /// </summary>
        public void CapNhatBangKeHoachVacXin(PheDuyetKeHoachVacXinBO kehoach, OracleCommand command)
        {
            try
            {
                command.CommandText = @"UPDATE KE_HOACH_VAC_XIN
                                    SET 
                                        TRANG_THAI   = :P_TRANG_THAI,
                                        NGUOI_PHE_DUYET   = :P_NGUOI_PHE_DUYET
                                    WHERE KE_HOACH_VAC_XIN_ID = :P_KE_HOACH_VAC_XIN_ID ";
                command.Parameters.Clear();

                command.Parameters.Add(new OracleParameter("P_TRANG_THAI", kehoach.TRANG_THAI));
                command.Parameters.Add(new OracleParameter("P_NGUOI_PHE_DUYET", kehoach.NGUOI_PHE_DUYET));
                command.Parameters.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_ID", kehoach.KE_HOACH_VAC_XIN_ID));
                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the approved quantity and GHI_CHU of one line and stamps NGUOI_SUA and NGAY_SUA. It
        /// matches only KE_HOACH_VAC_XIN_CHI_TIET_ID, the id KeHoachVacXinChiTiet returns for each
        /// line, and does not look at the plan id or VAT_TU_ID.
        /// </summary>
        public void CapNhatBangKeHoachVacXinChiTiet(PheDuyetKeHoachChiTietBO kehoachchitietBO, OracleCommand command)
        {
            try
            {
                command.CommandText = @" UPDATE KE_HOACH_VAC_XIN_CHI_TIET
                                    SET 
                                        SO_LUONG_PHE_DUYET = :P_SO_LUONG_PHE_DUYET,
                                        GHI_CHU = :P_GHI_CHU,
                                        NGUOI_SUA    = :P_NGUOI_SUA,
                                        NGAY_SUA     = SYSDATE
                                    WHERE KE_HOACH_VAC_XIN_CHI_TIET_ID = :P_KE_HOACH_VAC_XIN_CHI_TIET_ID ";
                command.Parameters.Clear();

                command.Parameters.Add(new OracleParameter("P_SO_LUONG_PHE_DUYET", kehoachchitietBO.SO_LUONG_PHE_DUYET));
                command.Parameters.Add(new OracleParameter("P_GHI_CHU", kehoachchitietBO.GHI_CHU));
                command.Parameters.Add(new OracleParameter("P_NGUOI_SUA", kehoachchitietBO.NGUOI_SUA));
                command.Parameters.Add(new OracleParameter("P_KE_HOACH_VAC_XIN_CHI_TIET_ID", kehoachchitietBO.KE_HOACH_VAC_XIN_CHI_TIET_ID));
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The null is typed as Model.TCMR.Entities so that it binds to a base constructor taking
        /// that type.
        /// </summary>
        public KeHoachVacXinBusiness() : base((Model.TCMR.Entities)null)
        {
        }
    }
}

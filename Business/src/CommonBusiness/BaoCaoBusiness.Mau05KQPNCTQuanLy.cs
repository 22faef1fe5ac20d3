/*
 * Builds one Oracle query out of common table expressions, runs it, and returns one row per listed
 * area followed by a single totals row. The search filters decide which areas are listed and which
 * columns tie persons and report rows to those areas. These column choices are spliced into the
 * SQL text, while ids, dates and the report level are bound as named parameters. Each measure is
 * computed twice. The plain version covers the TU_NGAY to TOI_NGAY window and feeds the per-area
 * rows. The '_CD' version starts at the beginning of TU_NGAY's year and feeds only the totals row.
 */
using System.Collections.Generic;
using System.Linq;
using Model;
using System.Text;
using Business.CommonBusiness.BaoCao;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one zero-filled row per area from COSO_TEMP, then a last row with null id and
        /// name holding the start-of-year totals. The SQL parses TU_NGAY and TOI_NGAY with
        /// TO_DATE(..., 'DD/MM/YYYY'), so they are expected in that form.
        /// </summary>
        public List<TPPNCoThaiMau05KQPNCT> LayDuLieuBaoCao_05KQPNCT_QuanLy(BaoCaoSearchBO SearchParam)
        {
            // Parameters are collected by name and only bound when Query runs at the end, so
            // adding them after the text is built is fine.
            var parames = new Dapper.DynamicParameters();
            // Q_COSO is the SELECT that lists the areas. PN_COSOSOSANH is the DOI_TUONG_2 column
            // (alias d) compared with an area id. PN_COT1 is the report column (alias bc) that
            // death rows are grouped by and matched to areas. COT_SO_CHET_SS is the bc column
            // narrowed to the searched unit. All four come from fixed literals in the branches
            // below.
            string Q_COSO = "", PN_COSOSOSANH = "", PN_COT1 = "", COT_SO_CHET_SS = "";
            // Compared with bc.CAP, so only reports of this level are counted: 4 for a commune or
            // district search, 3 for a province search, 2 otherwise.
            int CAP;
            // Value for :DIA_PHUONG_ID, which is bound only when CAP_ID is at least 2. It is set
            // in the first three branches and keeps -1 in the other two.
            long DIA_PHUONG_ID = -1;

            // Branches are tested from narrowest to widest and the first positive id wins, so a
            // search carrying both XA_ID and TINH_ID is handled as a commune search.
            if (SearchParam.XA_ID > 0)
            {
                // Lists only the chosen commune, and persons are matched on XA_DANG_KY_ID.
                // Concatenating (short)0 writes the digit 0 into the SQL text.
                Q_COSO = "SELECT XA_ID DIA_PHUONG_ID, TENXA TEN_DIA_PHUONG FROM XA WHERE IS_ACTIVE = " + (short)0 + " AND XA_ID = :XA_ID ";
                parames.Add("XA_ID", SearchParam.XA_ID);
                DIA_PHUONG_ID = SearchParam.XA_ID;
                PN_COSOSOSANH = " d.XA_DANG_KY_ID ";
                COT_SO_CHET_SS = " bc.XA_ID ";
                PN_COT1 = " bc.XA_ID ";
                CAP = 4;
            }
            else if (SearchParam.HUYEN_ID > 0)
            {
                // Lists the district's communes. Death reports are narrowed by bc.HUYEN_ID but
                // grouped by bc.XA_ID, so each commune row gets its own counts.
                Q_COSO = "SELECT XA_ID DIA_PHUONG_ID, TENXA TEN_DIA_PHUONG FROM XA WHERE IS_ACTIVE = " + (short)0 + " AND HUYEN_ID = :HUYEN_ID ";
                parames.Add("HUYEN_ID", SearchParam.HUYEN_ID);
                DIA_PHUONG_ID = SearchParam.HUYEN_ID;
                PN_COSOSOSANH = " d.XA_DANG_KY_ID ";
                COT_SO_CHET_SS = " bc.HUYEN_ID ";
                PN_COT1 = " bc.XA_ID ";
                CAP = 4;
            }
            else if (SearchParam.TINH_ID > 0)
            {
                // Lists the province's districts. Persons are matched on HUYEN_DANG_KY_ID, and
                // reports are narrowed by bc.TINH_ID and grouped by bc.HUYEN_ID.
                Q_COSO = "SELECT HUYEN_ID DIA_PHUONG_ID, TENHUYEN TEN_DIA_PHUONG FROM HUYEN WHERE IS_ACTIVE = " + (short)0 + " AND TINH_ID = :TINH_ID ";
                parames.Add("TINH_ID", SearchParam.TINH_ID);
                DIA_PHUONG_ID = SearchParam.TINH_ID;
                PN_COSOSOSANH = " d.HUYEN_DANG_KY_ID ";
                COT_SO_CHET_SS = " bc.TINH_ID ";
                PN_COT1 = " bc.HUYEN_ID ";
                CAP = 3;
            }
            else if (SearchParam.VUNG_MIEN_ID > 0)
            {
                // Lists provinces whose VUNG_MIEN equals the chosen id. Grouping and matching use
                // the province columns, as in the unfiltered case.
                Q_COSO = "SELECT TINH_ID DIA_PHUONG_ID, TENTINH TEN_DIA_PHUONG FROM TINH WHERE IS_ACTIVE = " + (short)0 + " AND VUNG_MIEN = :VUNG_MIEN_ID ";
                parames.Add("VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
                PN_COSOSOSANH = " d.TINH_DANG_KY_ID ";
                COT_SO_CHET_SS = " bc.TINH_ID ";
                PN_COT1 = " bc.TINH_ID ";
                CAP = 2;
            }
            else
            {
                // No area filter: every active province is listed and no area parameter is added
                // here.
                Q_COSO = "SELECT TINH_ID DIA_PHUONG_ID, TENTINH TEN_DIA_PHUONG FROM TINH WHERE IS_ACTIVE = " + (short)0 + " ";
                PN_COSOSOSANH = " d.TINH_DANG_KY_ID ";
                COT_SO_CHET_SS = " bc.TINH_ID ";
                PN_COT1 = " bc.TINH_ID ";
                CAP = 2;
            }
            // CTEs are appended in this order: COSO_TEMP, VX_UV, PN_SDT_CD/PN_SDT, PN_MT_CD/PN_MT,
            // PN_UV2P/PN_UV2P_CD, PN_UV/PN_UV_CD, SCSS/SCSS_CD, DATA_CD. Each may refer only to
            // names appended before it, so the order must stay. Every block ends with a comma
            // except DATA_CD, which runs straight into the main SELECT.
            StringBuilder sectionSQL = new StringBuilder();
            // COSO_TEMP yields DIA_PHUONG_ID and TEN_DIA_PHUONG for the listed areas. Every
            // per-area row of the result comes from it, even when all counts are zero.
            sectionSQL.AppendFormat(@"WITH COSO_TEMP AS({0}), ", Q_COSO);

            // VX_UV holds active vaccines whose lower-cased KHANG_NGUYEN is 'uốn ván'.
            // PN_SDT(_CD), appended next, counts distinct DOI_TUONG_2 persons with GIOI_TINH = 1
            // per area. Each must have an active pregnancy record with TRANG_THAI = 1 that starts
            // no earlier than 280 days before the window start and no later than TOI_NGAY. Its
            // NGAY_SINH_EM_BE must also be null or not before the start of TU_NGAY's year. Because
            // the WHERE tests lsmt columns, areas with no such record get no row, and the final
            // SELECT turns that into 0.
            sectionSQL.Append(@"VX_UV AS
                          (SELECT VACXIN_ID
                          FROM VACXIN_2
                          WHERE IS_ACTIVE         = 0
                          AND LOWER(KHANG_NGUYEN) = 'uốn ván'
                          ), ");
            //GET DS PN

            sectionSQL.AppendFormat(@"PN_SDT_CD AS (
                                    SELECT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                                    c.TEN_DIA_PHUONG                AS TEN_DIA_PHUONG,
                                    COUNT(DISTINCT d.DOI_TUONG_2_ID) SO_DOI_TUONG
                                    FROM COSO_TEMP c
                                  LEFT JOIN DOI_TUONG_2 d
                                  ON {0} = c.DIA_PHUONG_ID
                                  AND d.GIOI_TINH       = 1
                                  AND d.IS_ACTIVE       = 0
                                  LEFT JOIN LICH_SU_MANG_THAI lsmt
                                  ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                                  AND lsmt.IS_ACTIVE  = 0
                                  AND lsmt.TRANG_THAI = 1
                                  WHERE (TRUNC(lsmt.NGAY_MANG_THAI) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year') - 280
                                  AND (TRUNC(lsmt.NGAY_MANG_THAI)   <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')))
                                  AND ((lsmt.NGAY_SINH_EM_BE        IS NOT NULL
                                  AND TRUNC(lsmt.NGAY_SINH_EM_BE)   >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year'))
                                  OR (lsmt.NGAY_SINH_EM_BE          IS NULL) ))
                                  GROUP BY c.DIA_PHUONG_ID, c.TEN_DIA_PHUONG
                                  ),
                                  PN_SDT AS (
                                    SELECT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                                    c.TEN_DIA_PHUONG                AS TEN_DIA_PHUONG,
                                    COUNT(DISTINCT d.DOI_TUONG_2_ID) SO_DOI_TUONG
                                    FROM COSO_TEMP c
                                  LEFT JOIN DOI_TUONG_2 d
                                  ON {0} = c.DIA_PHUONG_ID
                                  AND d.GIOI_TINH       = 1
                                  AND d.IS_ACTIVE       = 0
                                  LEFT JOIN LICH_SU_MANG_THAI lsmt
                                  ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                                  AND lsmt.IS_ACTIVE  = 0
                                  AND lsmt.TRANG_THAI = 1
                                  WHERE (TRUNC(lsmt.NGAY_MANG_THAI) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')) - 280
                                  AND (TRUNC(lsmt.NGAY_MANG_THAI)   <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')))
                                  AND ((lsmt.NGAY_SINH_EM_BE        IS NOT NULL
                                  AND TRUNC(lsmt.NGAY_SINH_EM_BE)   >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year'))
                                  OR (lsmt.NGAY_SINH_EM_BE          IS NULL) ))
                                  GROUP BY c.DIA_PHUONG_ID, c.TEN_DIA_PHUONG
                                  ), ", PN_COSOSOSANH);
            //GET DS PN DA MANG THAI VA UV
            sectionSQL.AppendFormat(@"PN_MT_CD AS
                          ( SELECT DISTINCT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                            c.TEN_DIA_PHUONG                AS TEN_DIA_PHUONG,
                            LST.DOI_TUONG_ID,
                            lst.SO_MUI_UV,
                            lst.TRANG_THAI_MUI_TIEM,
                            lsmt.NGAY_MANG_THAI
                          FROM COSO_TEMP c
                          JOIN DOI_TUONG_2 d
                          ON {0} = c.DIA_PHUONG_ID
                          AND d.GIOI_TINH = 1
                          AND d.IS_ACTIVE    = 0
                          LEFT JOIN LICH_SU_MANG_THAI lsmt
                          ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                          AND lsmt.IS_ACTIVE  = 0
                          AND lsmt.TRANG_THAI = 1
                          LEFT JOIN LICH_SU_TIEM_2 lst
                          ON lst.DOI_TUONG_ID         = d.DOI_TUONG_2_ID
                          AND lst.IS_ACTIVE           = 0
                          AND lst.TRANG_THAI_MUI_TIEM = 2
                          AND TRUNC(lst.NGAY_TIEM) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year')
                          AND TRUNC(lst.NGAY_TIEM) <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                          AND lst.VACXIN_ID          IN
                            (SELECT VACXIN_ID FROM VX_UV
                            )
                          WHERE (TRUNC(lsmt.NGAY_MANG_THAI)                                         >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year') - 280
                          AND (TRUNC(lsmt.NGAY_MANG_THAI)                                           <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')))
                          AND ((lsmt.NGAY_SINH_EM_BE                                                IS NOT NULL
                          AND TRUNC(lsmt.NGAY_SINH_EM_BE)              >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year'))
                          OR (lsmt.NGAY_SINH_EM_BE                                                  IS NULL) ))
                          ), PN_MT AS (
                          SELECT DISTINCT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                            c.TEN_DIA_PHUONG                AS TEN_DIA_PHUONG,
                            LST.DOI_TUONG_ID,
                            lst.SO_MUI_UV,
                            lst.TRANG_THAI_MUI_TIEM
                          FROM COSO_TEMP c
                          LEFT JOIN DOI_TUONG_2 d
                          ON {0} = c.DIA_PHUONG_ID
                          AND d.GIOI_TINH       = 1
                          AND d.IS_ACTIVE       = 0
                          LEFT JOIN LICH_SU_MANG_THAI lsmt
                          ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                          AND lsmt.IS_ACTIVE  = 0
                          AND lsmt.TRANG_THAI = 1
                          LEFT JOIN LICH_SU_TIEM_2 lst
                          ON lst.DOI_TUONG_ID         = d.DOI_TUONG_2_ID
                          AND lst.IS_ACTIVE           = 0
                          AND lst.TRANG_THAI_MUI_TIEM = 2
                          AND TRUNC(lst.NGAY_TIEM) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'))
                          AND TRUNC(lst.NGAY_TIEM) <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                          AND lst.VACXIN_ID          IN
                            (SELECT VACXIN_ID FROM VX_UV
                            )
                          WHERE (TRUNC(lsmt.NGAY_MANG_THAI) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')) - 280
                          AND (TRUNC(lsmt.NGAY_MANG_THAI)   <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')))
                          AND ((lsmt.NGAY_SINH_EM_BE        IS NOT NULL
                          AND TRUNC(lsmt.NGAY_SINH_EM_BE)   >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')))
                          OR (lsmt.NGAY_SINH_EM_BE          IS NULL) ))
                          ), ", PN_COSOSOSANH);
            //LAY DS PNUONG VAN TU 2 MUI TRO LEN
            sectionSQL.Append(@"PN_UV2P AS
                          (SELECT DIA_PHUONG_ID,
                            TEN_DIA_PHUONG,
                            COUNT(DISTINCT DOI_TUONG_ID) UV2P
                          FROM PN_MT
                          WHERE SO_MUI_UV >= 2
                          GROUP BY DIA_PHUONG_ID,
                            TEN_DIA_PHUONG
                          ),
                          PN_UV2P_CD AS
                          (SELECT DIA_PHUONG_ID,
                            TEN_DIA_PHUONG,
                            COUNT(DISTINCT DOI_TUONG_ID) UV2P
                          FROM PN_MT_CD
                          WHERE SO_MUI_UV >= 2
                          GROUP BY DIA_PHUONG_ID,
                            TEN_DIA_PHUONG
                          ), ");
            //LAY DS UV
            sectionSQL.Append(@"PN_UV AS
                          (SELECT DIA_PHUONG_ID,
                            TEN_DIA_PHUONG,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 1
                              THEN 1
                              ELSE 0
                            END) UV1,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 2
                              THEN 1
                              ELSE 0
                            END) UV2,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 3
                              THEN 1
                              ELSE 0
                            END) UV3,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 4
                              THEN 1
                              ELSE 0
                            END) UV4,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 5
                              THEN 1
                              ELSE 0
                            END) UV5
                          FROM PN_MT
                          GROUP BY DIA_PHUONG_ID,
                            TEN_DIA_PHUONG
                          ),
                          PN_UV_CD AS
                          (SELECT DIA_PHUONG_ID,
                            TEN_DIA_PHUONG,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 1
                              THEN 1
                              ELSE 0
                            END) UV1,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 2
                              THEN 1
                              ELSE 0
                            END) UV2,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 3
                              THEN 1
                              ELSE 0
                            END) UV3,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 4
                              THEN 1
                              ELSE 0
                            END) UV4,
                            SUM(
                            CASE
                              WHEN SO_MUI_UV = 5
                              THEN 1
                              ELSE 0
                            END) UV5
                          FROM PN_MT_CD
                          GROUP BY DIA_PHUONG_ID,
                            TEN_DIA_PHUONG
                          ), ");

            //LAY DATA BAO CAO CHET
            sectionSQL.AppendFormat(@"SCSS AS
                          (
                          SELECT {0} DIA_PHUONG_ID,
                            COUNT(bcct.BAO_CAO_CHI_TIET_ID) TONG_SO_CHET_SS,
                            SUM(
                            CASE
                              WHEN bcct.DUOC_DIEU_TRA = 1
                              THEN 1
                              ELSE 0
                            END) SO_CHET_SS_DIEU_TRA,
                            SUM(
                            CASE
                              WHEN bcct.UON_VAN_SO_SINH = 1
                              THEN 1
                              ELSE 0
                            END) SO_UVSS,
                            SUM(
                            CASE
                              WHEN bcct.UON_VAN_SO_SINH = 1
                              AND bcct.DUOC_DIEU_TRA    = 1
                              THEN 1
                              ELSE 0
                            END) SO_UVSS_DIEU_TRA
                          FROM BC_TCMR06_UVSS bc,
                            BC_TCMR06_UVSS_CHI_TIET bcct
                          WHERE bcct.BAO_CAO_ID = bc.BAO_CAO_ID
                          AND TRUNC(bcct.NGAY_CHET) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                          AND bc.TRANG_THAI  = 1
                          AND bc.IS_ACTIVE   = 0
                          AND bcct.IS_ACTIVE = 0
                          AND bc.CAP      = :CAP1", PN_COT1);
            // SCSS, begun above, counts active detail rows with NGAY_CHET inside TU_NGAY..TOI_NGAY
            // that belong to active reports with TRANG_THAI = 1 at level :CAP1. It gives four
            // counts per PN_COT1 value: all rows, DUOC_DIEU_TRA = 1, UON_VAN_SO_SINH = 1, and
            // both. The narrowing to the searched unit is added only when CAP_ID is at least 2.
            if (SearchParam.CAP_ID >= 2)
            {
                // Narrows by the unit's own column. For a district search, rows are kept where
                // bc.HUYEN_ID equals the district id and are then split by bc.XA_ID in the GROUP
                // BY.
                sectionSQL.AppendFormat(@" AND {0} = :DIA_PHUONG_ID ", COT_SO_CHET_SS);
                // The first three branches set this value to the searched id.
                parames.Add("DIA_PHUONG_ID", DIA_PHUONG_ID);
            }
            // Closes SCSS with a GROUP BY on the same column it selects, so each area id appears
            // at most once. SCSS_CD repeats the four counts, but its NGAY_CHET range starts at the
            // beginning of TU_NGAY's year instead of TU_NGAY. Between them, the dose CTEs work the
            // same way. PN_MT(_CD) keeps distinct rows of area, person and SO_MUI_UV for
            // LICH_SU_TIEM_2 doses with TRANG_THAI_MUI_TIEM = 2 of VX_UV vaccines given in the
            // window. PN_UV2P counts distinct persons with SO_MUI_UV of at least 2. PN_UV counts
            // rows with SO_MUI_UV 1 to 5 in UV1..UV5. For example, one person with dose rows 1 and
            // 2 adds one each to UV1, UV2 and UV2P.
            sectionSQL.AppendFormat(@" GROUP BY {0}
                          ),
                          SCSS_CD AS
                          (SELECT {0} DIA_PHUONG_ID,
                            COUNT(bcct.BAO_CAO_CHI_TIET_ID) TONG_SO_CHET_SS,
                            SUM(
                            CASE
                              WHEN bcct.DUOC_DIEU_TRA = 1
                              THEN 1
                              ELSE 0
                            END) SO_CHET_SS_DIEU_TRA,
                            SUM(
                            CASE
                              WHEN bcct.UON_VAN_SO_SINH = 1
                              THEN 1
                              ELSE 0
                            END) SO_UVSS,
                            SUM(
                            CASE
                              WHEN bcct.UON_VAN_SO_SINH = 1
                              AND bcct.DUOC_DIEU_TRA    = 1
                              THEN 1
                              ELSE 0
                            END) SO_UVSS_DIEU_TRA
                          FROM BC_TCMR06_UVSS bc,
                            BC_TCMR06_UVSS_CHI_TIET bcct
                          WHERE bcct.BAO_CAO_ID = bc.BAO_CAO_ID
                          AND TRUNC(bcct.NGAY_CHET) BETWEEN TRUNC(TO_DATE(:TU_NGAY,'DD/MM/YYYY'),'YEAR') AND TRUNC(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                          AND bc.TRANG_THAI  = 1
                          AND bc.IS_ACTIVE   = 0
                          AND bcct.IS_ACTIVE = 0
                          AND bc.CAP      = :CAP2 ", PN_COT1);
            // The same condition as for SCSS, so SCSS_CD is narrowed to the same unit.
            if (SearchParam.CAP_ID >= 2)
            {
                sectionSQL.AppendFormat(@" AND {0} = :DIA_PHUONG_ID ", COT_SO_CHET_SS);
                // The same name and value were already added for SCSS. Dapper's DynamicParameters
                // keeps one entry per name, so the query still binds a single :DIA_PHUONG_ID.
                parames.Add("DIA_PHUONG_ID", DIA_PHUONG_ID);
            }
            // Closes SCSS_CD with its trailing comma, because DATA_CD is appended next.
            sectionSQL.AppendFormat(@" GROUP BY {0} ), ", PN_COT1);

            // Each date is bound once by name and reused by every CTE that refers to :TU_NGAY or
            // :TOI_NGAY.
            parames.Add("TU_NGAY", SearchParam.TU_NGAY);
            parames.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // CAP1 and CAP2 carry the same value, so SCSS and SCSS_CD read reports of the same
            // level.
            parames.Add("CAP1", CAP);
            parames.Add("CAP2", CAP);
            //TREN XUONG LAP TIEN
            //GET BAO CAO GHEP DATA TREN XUONG
            sectionSQL.Append(@"DATA_CD AS
                          (SELECT SUM(SO_DOI_TUONG) SO_DOI_TUONG, SUM(UV1) UV1,
                            SUM(UV2) UV2,
                            SUM(UV3) UV3,
                            SUM(UV4) UV4,
                            SUM(UV5) UV5,
                            SUM(UV2P) UV2P,
                            SUM(TONG_SO_CHET_SS) TONG_SO_CHET_SS,
                            SUM(SO_CHET_SS_DIEU_TRA) SO_CHET_SS_DIEU_TRA,
                            SUM(SO_UVSS) SO_UVSS,
                            SUM(SO_UVSS_DIEU_TRA) SO_UVSS_DIEU_TRA
                          FROM
                            (SELECT p.DIA_PHUONG_ID,
                              p.TEN_DIA_PHUONG,
                              s.SO_DOI_TUONG,
                              p.UV1,
                              p.UV2,
                              p.UV3,
                              p.UV4,
                              p.UV5,
                              n.UV2P,
                              NVL(scss.TONG_SO_CHET_SS,0) TONG_SO_CHET_SS,
                              NVL(scss.SO_CHET_SS_DIEU_TRA,0) SO_CHET_SS_DIEU_TRA,
                              NVL(scss.SO_UVSS,0) SO_UVSS,
                              NVL(scss.SO_UVSS_DIEU_TRA,0) SO_UVSS_DIEU_TRA
                            FROM PN_UV_CD p
                            LEFT JOIN PN_UV2P_CD n
                            ON p.DIA_PHUONG_ID = n.DIA_PHUONG_ID
                            LEFT JOIN PN_SDT_CD s
                            ON s.DIA_PHUONG_ID = p.DIA_PHUONG_ID
                            LEFT JOIN SCSS_CD scss
                            ON p.DIA_PHUONG_ID = scss.DIA_PHUONG_ID
                            )
                          )
                        SELECT *
                        FROM
                          (SELECT c.DIA_PHUONG_ID,
                            c.TEN_DIA_PHUONG,
                            NVL(s.SO_DOI_TUONG,0) SO_DOI_TUONG,
                            NVL(p.UV1,0) UV1,
                            NVL(p.UV2,0) UV2,
                            NVL(p.UV3,0) UV3,
                            NVL(p.UV4,0) UV4,
                            NVL(p.UV5,0) UV5,
                            NVL(N.UV2P,0) UV2P,
                            NVL(scss.TONG_SO_CHET_SS,0) TONG_SO_CHET_SS,
                            NVL(scss.SO_CHET_SS_DIEU_TRA,0) SO_CHET_SS_DIEU_TRA,
                            NVL(scss.SO_UVSS,0) SO_UVSS,
                            NVL(scss.SO_UVSS_DIEU_TRA,0) SO_UVSS_DIEU_TRA
                          FROM COSO_TEMP c
                          LEFT JOIN PN_UV p
                          ON c.DIA_PHUONG_ID = p.DIA_PHUONG_ID
                          LEFT JOIN PN_UV2P n
                          ON c.DIA_PHUONG_ID = n.DIA_PHUONG_ID
                          LEFT JOIN PN_SDT s
                          ON s.DIA_PHUONG_ID = p.DIA_PHUONG_ID
                          LEFT JOIN SCSS
                          ON c.DIA_PHUONG_ID = scss.DIA_PHUONG_ID
                          ORDER BY NLSSORT(TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')
                          ) BTN
                        UNION ALL
                        SELECT NULL AS DIA_PHUONG_ID,
                          NULL      AS TEN_DIA_PHUONG,
                          SO_DOI_TUONG,
                          UV1,
                          UV2,
                          UV3,
                          UV4,
                          UV5,
                          UV2P,
                          TONG_SO_CHET_SS,
                          SO_CHET_SS_DIEU_TRA,
                          SO_UVSS,
                          SO_UVSS_DIEU_TRA
                        FROM DATA_CD");
            // DATA_CD starts from PN_UV_CD areas, left-joins the other '_CD' CTEs, and sums each
            // column. Since it aggregates without GROUP BY it always returns exactly one row,
            // whose sums are null when PN_UV_CD is empty. The main SELECT left-joins COSO_TEMP to
            // the plain-window CTEs and replaces missing counts with 0 through NVL. It sorts areas
            // with the Vietnamese collation, then appends the DATA_CD row with null id and name
            // through UNION ALL. ToList runs the query and materialises the rows.
            return Query<TPPNCoThaiMau05KQPNCT>(sectionSQL.ToString(), parames).ToList();
        }
    }
}

/*
 * Builds and runs two Oracle queries that count vaccine doses given to children younger than 730
 * days. Each query returns one row per reporting unit and ends with a totals row. Each method
 * writes a facility-set CTE into CS_FILTER and splices it into the main WITH clause through
 * AppendFormat. All filters are bound into one DynamicParameters object, which goes to the
 * inherited Query method. The TWKV method groups facilities by province and can narrow them by
 * region. The Tinh method takes the direct children of one facility and groups doses under each
 * child. Both repeat the same per-day counting CTE, so a change to a counting rule has to be made
 * in both SQL strings.
 */
using Business.CommonBusiness.BaoCao;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region MẪU 03-TT/TCTE-01
        /// <summary>
        /// Returns one row per active province, limited to the chosen region when VUNG_MIEN_ID is
        /// above zero. Each row counts doses from TU_NGAY through TOI_NGAY, and a last totals row
        /// with a null name follows. Provinces with no doses still appear, with zeros, because the
        /// province list is outer-joined to the counts and each sum is wrapped in NVL.
        /// LST_LOAI_CO_SO must not be null, because its Count is read without a check.
        /// </summary>
        public List<TCTEVXCBMoRongMau03TTTCTE01> LayDuLieuBaoCao_03TTTCTE01_TiemDuocTWKV(BaoCaoSearchBO SearchParam)
        {
            // One parameter object collects every bind value added below, including those added in
            // the middle of building the SQL text.
            DynamicParameters parameters = new DynamicParameters();

            string CS_FILTER = "";

            // COSO_TEMP holds active facilities with HINHTHUC = 2 in active provinces, each tagged
            // with its province id and name. The CTE text is left without its closing parenthesis
            // so the optional filters below can be appended inside it.
            CS_FILTER = @" COSO_TEMP AS
                              (SELECT cs.COSO_ID, cs.TINH_ID DIA_PHUONG_ID,
                                l.TENTINH TEN_DIA_PHUONG,
                                cs.PHANLOAI
                              FROM COSOTIEMCHUNG cs, TINH l
                              WHERE cs.TINH_ID = l.TINH_ID AND cs.IS_ACTIVE = 0 AND l.IS_ACTIVE = 0 AND cs.HINHTHUC = 2 ";

            // Dapper expands the list into a parenthesised bind list, which is why no parentheses
            // follow IN. When the list is empty the condition is left out, so every facility type
            // is included.
            if (SearchParam.LST_LOAI_CO_SO.Count > 0)
            {
                CS_FILTER += @" AND cs.PHANLOAI IN :P_LOAI_CO_SO ";
                parameters.Add("P_LOAI_CO_SO", SearchParam.LST_LOAI_CO_SO);
            }

            // Only values above zero apply the region condition, so 0 means all regions.
            if (SearchParam.VUNG_MIEN_ID > 0)
            {
                CS_FILTER += " AND l.VUNG_MIEN =:p_vung_mien_id";
                parameters.Add("p_vung_mien_id", SearchParam.VUNG_MIEN_ID);
            }

            // Closes COSO_TEMP and adds COSO_TEMP_ALL, which is the selected facilities plus the
            // facilities below them in the COSO_ID_CHA tree. Each descendant is keyed by its own
            // TINH_ID, not by the province of the facility it descends from. Descendants are not
            // checked again against HINHTHUC, type or region. Under Oracle's hierarchical query
            // rules the IS_ACTIVE condition is applied after the tree walk, so inactive rows are
            // dropped but the walk still passes through them to their children.
            CS_FILTER += @"), COSO_TEMP_ALL AS (
                              SELECT COSO_ID, DIA_PHUONG_ID FROM COSO_TEMP
                              UNION ALL
                              SELECT COSO_ID, TINH_ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE = 0
                              CONNECT BY PRIOR COSO_ID = COSO_ID_CHA
                              START WITH COSO_ID_CHA IN (SELECT COSO_ID FROM COSO_TEMP)
                              ) ";
            // The template below is used as a composite format string, so any literal brace added
            // to it must be doubled or AppendFormat throws a FormatException.
            StringBuilder sqlQuery = new StringBuilder();

            // DATA_TEMP counts distinct dose ids per province and calendar day. Each column
            // matches one vaccine id with one dose order, or with one value of the VGBSS_24H flag.
            // The WHERE conditions on LST and DT drop outer-joined rows that have no dose, so only
            // days with doses remain. The window starts on 1 January of TU_NGAY's year so the
            // totals row can reuse it. Age example: for a child born 01/01/2022, a dose on
            // 31/12/2023 is 729 days and counts, and a dose on 01/01/2024 is 730 days and is
            // excluded.
            sqlQuery.AppendFormat(@"WITH {0},
                                      DATA_TEMP AS
                                      (SELECT CAP.DIA_PHUONG_ID DIA_PHUONG_ID,
                                        TRUNC(LST.NGAY_TIEM) NGAY_TIEM,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 2
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BCG,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID = 1
                                          AND LST.VGBSS_24H  = 0
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) VGB24,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID = 1
                                          AND LST.VGBSS_24H  = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) VGBS24,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM1,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 2
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM2,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 3
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM3,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV1,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 2
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV2,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 3
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV3,
                                        COUNT (DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 52
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) IPV,
                                        COUNT (DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 8
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) SOI,
                                        0 DPV
                                      FROM COSO_TEMP_ALL CAP
                                      LEFT JOIN LICH_SU_TIEM_2 LST 
                                      ON LST.CO_SO_ID = CAP.COSO_ID
                                      LEFT JOIN DOI_TUONG_2 DT
                                      ON LST.DOI_TUONG_ID                            = DT.DOI_TUONG_2_ID
                                      WHERE DT.IS_ACTIVE                             = 0
                                      AND LST.TRANG_THAI_MUI_TIEM                    = 2
                                      AND NVL(DT.NGUNG_THEO_DOI,0)                   = 0
                                      AND LST.IS_ACTIVE                              = 0
                                      AND TRUNC(LST.NGAY_TIEM)                      >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'),'year')
                                      AND TRUNC(LST.NGAY_TIEM)                      <= TRUNC(TO_DATE(:P_TOINGAY, 'DD/MM/RRRR'))
                                      AND TRUNC(LST.NGAY_TIEM) - TRUNC(DT.NGAY_SINH) < 730
                                      GROUP BY CAP.DIA_PHUONG_ID,
                                        TRUNC(LST.NGAY_TIEM)
                                      ),
                                      CS_DATA_TEMP AS
                                      (
                                      SELECT CS.TEN_DIA_PHUONG, CS.DIA_PHUONG_ID,
                                        0 SODT,
                                        NVL(SUM(T.BCG),0) BCG,
                                        NVL(SUM(T.VGB24),0) VGB24,
                                        NVL(SUM(T.VGBS24),0) VGBS24,
                                        NVL(SUM(T.QUINVAXEM1),0) QUINVAXEM1,
                                        NVL(SUM(T.QUINVAXEM2),0) QUINVAXEM2,
                                        NVL(SUM(T.QUINVAXEM3),0) QUINVAXEM3,
                                        NVL(SUM(T.BOPV1),0) BOPV1,
                                        NVL(SUM(T.BOPV2),0) BOPV2,
                                        NVL(SUM(T.BOPV3),0) BOPV3,
                                        NVL(SUM(T.IPV),0) IPV,
                                        NVL(SUM(T.SOI),0) SOI,
                                        0 DPV
                                      FROM (SELECT TENTINH TEN_DIA_PHUONG,
                                        TINH_ID DIA_PHUONG_ID
                                      FROM TINH
                                      WHERE IS_ACTIVE = 0", CS_FILTER);

            // This text goes into the still-open province subquery of CS_DATA_TEMP, so the listed
            // provinces follow the same region as COSO_TEMP. It has to be appended before the next
            // Append closes that subquery. A second bind name carries the same region value.
            if (SearchParam.VUNG_MIEN_ID > 0)
            {
                sqlQuery.Append(" AND VUNG_MIEN =:p_vung_mien_id1");
                parameters.Add("p_vung_mien_id1", SearchParam.VUNG_MIEN_ID);
            }

            // Closes the province list and outer-joins it to DATA_TEMP, keeping only days on or
            // after TU_NGAY, so province rows cover TU_NGAY through TOI_NGAY. The UNION ALL totals
            // row instead sums DATA_TEMP from 1 January of TOI_NGAY's year. For example, TU_NGAY
            // 01/04/2023 with TOI_NGAY 30/06/2023 gives province rows for April to June and a
            // total for January to June. An aggregate without GROUP BY returns one row even over
            // no data, so the totals row is always present. Its null name sorts last under
            // Oracle's default ascending order.
            sqlQuery.Append(@") CS
                                      LEFT JOIN DATA_TEMP T
                                      ON T.DIA_PHUONG_ID = CS.DIA_PHUONG_ID
                                      AND T.NGAY_TIEM    >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'))
                                      GROUP BY CS.TEN_DIA_PHUONG, CS.DIA_PHUONG_ID
                                      UNION ALL
                                      SELECT NULL AS TEN_DIA_PHUONG, 99999999999 DIA_PHUONG_ID,
                                        0 SODT,
                                        NVL(SUM(T.BCG),0) BCG,
                                        NVL(SUM(T.VGB24),0) VGB24,
                                        NVL(SUM(T.VGBS24),0) VGBS24,
                                        NVL(SUM(T.QUINVAXEM1),0) QUINVAXEM1,
                                        NVL(SUM(T.QUINVAXEM2),0) QUINVAXEM2,
                                        NVL(SUM(T.QUINVAXEM3),0) QUINVAXEM3,
                                        NVL(SUM(T.BOPV1),0) BOPV1,
                                        NVL(SUM(T.BOPV2),0) BOPV2,
                                        NVL(SUM(T.BOPV3),0) BOPV3,
                                        NVL(SUM(T.IPV),0) IPV,
                                        NVL(SUM(T.SOI),0) SOI,
                                        NVL(SUM(T.DPV),0) DPV
                                      FROM DATA_TEMP T
                                      WHERE NGAY_TIEM >= TRUNC(TO_DATE(:P_TOINGAY, 'DD/MM/RRRR'),'year')
                                      )
                                    SELECT TEN_DIA_PHUONG TEN_DIA_PHUONG,
                                      0 SO_TRE_DUOI_1_TUOI,
                                      BCG BCG,
                                      VGB24 VGBSS_TRUOC_24,
                                      VGBS24 VGBSS_SAU_24,
                                      QUINVAXEM1 QUINVAXEM1,
                                      QUINVAXEM2 QUINVAXEM2,
                                      QUINVAXEM3 QUINVAXEM3,
                                      BOPV1 BOPV1,
                                      BOPV2 BOPV2,
                                      BOPV3 BOPV3,
                                      IPV IPV,
                                      SOI SOI,
                                      0 SO_TRE_DUOC_BAO_VE_UVSS
                                    FROM CS_DATA_TEMP A
                                    ORDER BY NLSSORT(A.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')");

            parameters.Add("P_NAM", SearchParam.YEAR);
            // The SQL parses both dates with TO_DATE using the 'DD/MM/RRRR' mask. Each of these
            // bind names is referenced more than once in the text.
            parameters.Add("P_TUNGAY", SearchParam.TU_NGAY);
            parameters.Add("P_TOINGAY", SearchParam.TOI_NGAY);

            // The aliases in the outer SELECT, such as VGB24 renamed to VGBSS_TRUOC_24, set the
            // column names the result rows are read under.
            List<TCTEVXCBMoRongMau03TTTCTE01> lst_result = Query<TCTEVXCBMoRongMau03TTTCTE01>(sqlQuery.ToString(), param: parameters).ToList();
            return lst_result;
        }

        /// <summary>
        /// Produces the same counts as the TWKV method, but for the active direct children of the
        /// facility CO_SO_ID. Each child gets one row, and doses at the child and at every facility
        /// below it are credited to that child. Rows are ordered by PHANLOAI and then by Vietnamese
        /// name order. The totals row is given PHANLOAI 100, so it sorts after children whose
        /// PHANLOAI is below 100. If CO_SO_ID has no matching children, only the all-zero totals
        /// row comes back.
        /// </summary>
        public List<TCTEVXCBMoRongMau03TTTCTE01> LayDuLieuBaoCao_03TTTCTE01_TiemDuocTinh(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters parameters = new DynamicParameters();

            string CS_FILTER = "";

            // COSO_TEMP keys each child by its own COSO_ID. A child with PHANLOAI 0 is named after
            // its district, and the name is null when no active district matches HUYEN_ID; any
            // other child keeps its facility name. Unlike the TWKV method, no HINHTHUC or region
            // condition applies.
            CS_FILTER = @" COSO_TEMP AS
                          (SELECT cs.COSO_ID DIA_PHUONG_ID,
                            (
                            CASE
                              WHEN CS.PHANLOAI = 0
                              THEN
                                (SELECT TENHUYEN FROM HUYEN WHERE HUYEN_ID = CS.HUYEN_ID AND IS_ACTIVE = 0
                                )
                              ELSE CS.TENCOSO
                            END) TEN_DIA_PHUONG,
                            cs.PHANLOAI
                          FROM COSOTIEMCHUNG cs
                          WHERE cs.IS_ACTIVE = 0
                          AND cs.COSO_ID_CHA = :CO_SO_ID ";

            // This value is bound on every call because children are always selected by
            // COSO_ID_CHA equal to it.
            parameters.Add("CO_SO_ID", SearchParam.CO_SO_ID);

            // The type filter narrows only the direct children. Facilities reached below them
            // through the tree walk are not checked against it, and an empty list means no type
            // filter at all.
            if (SearchParam.LST_LOAI_CO_SO.Count > 0)
            {
                CS_FILTER += @" AND cs.PHANLOAI IN :P_LOAI_CO_SO ";
                parameters.Add("P_LOAI_CO_SO", SearchParam.LST_LOAI_CO_SO);
            }

            // The first branch maps each child facility to itself. The hierarchical branch adds
            // active descendants below the children, each keyed to the child it rolls up to (the
            // root row's parent id). Duplicate paths are harmless because doses are counted with
            // COUNT(DISTINCT).
            CS_FILTER += @"), COSO_TEMP_ALL AS
                          ( SELECT DIA_PHUONG_ID COSO_ID, DIA_PHUONG_ID FROM COSO_TEMP
                          UNION ALL
                          SELECT COSO_ID,
                            CONNECT_BY_ROOT COSO_ID_CHA DIA_PHUONG_ID
                          FROM COSOTIEMCHUNG
                          WHERE IS_ACTIVE            = 0
                            CONNECT BY PRIOR COSO_ID = COSO_ID_CHA
                            START WITH COSO_ID_CHA  IN
                            (SELECT DIA_PHUONG_ID FROM COSO_TEMP
                            )
                          ) ";
            StringBuilder sqlQuery = new StringBuilder();

            // {0} receives CS_FILTER, and literal braces in this template would need doubling.
            // DATA_TEMP counts doses per day the same way as in the TWKV method, with the same
            // year-start lower bound and the same 730-day age limit. Here it is keyed by child
            // facility id. CS_DATA_TEMP outer-joins COSO_TEMP to DATA_TEMP for days on or after
            // TU_NGAY, so children with no doses get zeros. The totals row sums DATA_TEMP from 1
            // January of TOI_NGAY's year through TOI_NGAY.
            sqlQuery.AppendFormat(@"WITH {0},
                                      DATA_TEMP AS
                                      (SELECT CAP.DIA_PHUONG_ID DIA_PHUONG_ID,
                                        TRUNC(LST.NGAY_TIEM) NGAY_TIEM,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 2
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BCG,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID = 1
                                          AND LST.VGBSS_24H  = 0
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) VGB24,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID = 1
                                          AND LST.VGBSS_24H  = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) VGBS24,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM1,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 2
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM2,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 3
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM3,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV1,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 2
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV2,
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 3
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV3,
                                        COUNT (DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 52
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) IPV,
                                        COUNT (DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 8
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) SOI,
                                        0 DPV
                                      FROM COSO_TEMP_ALL CAP
                                      LEFT JOIN LICH_SU_TIEM_2 LST 
                                      ON LST.CO_SO_ID = CAP.COSO_ID
                                      LEFT JOIN DOI_TUONG_2 DT
                                      ON LST.DOI_TUONG_ID                            = DT.DOI_TUONG_2_ID
                                      WHERE DT.IS_ACTIVE                             = 0
                                      AND LST.TRANG_THAI_MUI_TIEM                    = 2
                                      AND NVL(DT.NGUNG_THEO_DOI,0)                   = 0
                                      AND LST.IS_ACTIVE                              = 0
                                      AND TRUNC(LST.NGAY_TIEM)                      >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'),'year')
                                      AND TRUNC(LST.NGAY_TIEM)                      <= TRUNC(TO_DATE(:P_TOINGAY, 'DD/MM/RRRR'))
                                      AND TRUNC(LST.NGAY_TIEM) - TRUNC(DT.NGAY_SINH) < 730
                                      GROUP BY CAP.DIA_PHUONG_ID,
                                        TRUNC(LST.NGAY_TIEM)
                                      ),
                                      CS_DATA_TEMP AS
                                      (SELECT T1.TEN_DIA_PHUONG,
                                        T1.DIA_PHUONG_ID,
                                        T1.PHANLOAI,
                                        0 SODT,
                                        NVL(SUM(T.BCG),0) BCG,
                                        NVL(SUM(T.VGB24),0) VGB24,
                                        NVL(SUM(T.VGBS24),0) VGBS24,
                                        NVL(SUM(T.QUINVAXEM1),0) QUINVAXEM1,
                                        NVL(SUM(T.QUINVAXEM2),0) QUINVAXEM2,
                                        NVL(SUM(T.QUINVAXEM3),0) QUINVAXEM3,
                                        NVL(SUM(T.BOPV1),0) BOPV1,
                                        NVL(SUM(T.BOPV2),0) BOPV2,
                                        NVL(SUM(T.BOPV3),0) BOPV3,
                                        NVL(SUM(T.IPV),0) IPV,
                                        NVL(SUM(T.SOI),0) SOI,
                                        0 DPV
                                      FROM COSO_TEMP T1
                                      LEFT JOIN DATA_TEMP T
                                      ON T1.DIA_PHUONG_ID = T.DIA_PHUONG_ID
                                      AND T.NGAY_TIEM    >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'))
                                      GROUP BY T1.DIA_PHUONG_ID,
                                        T1.TEN_DIA_PHUONG,
                                        T1.PHANLOAI
                                      UNION ALL
                                      SELECT  NULL AS TEN_DIA_PHUONG,
                                        99999999999 DIA_PHUONG_ID,
                                        100 PHANLOAI,
                                        0 SODT,
                                        NVL(SUM(T.BCG),0) BCG,
                                        NVL(SUM(T.VGB24),0) VGB24,
                                        NVL(SUM(T.VGBS24),0) VGBS24,
                                        NVL(SUM(T.QUINVAXEM1),0) QUINVAXEM1,
                                        NVL(SUM(T.QUINVAXEM2),0) QUINVAXEM2,
                                        NVL(SUM(T.QUINVAXEM3),0) QUINVAXEM3,
                                        NVL(SUM(T.BOPV1),0) BOPV1,
                                        NVL(SUM(T.BOPV2),0) BOPV2,
                                        NVL(SUM(T.BOPV3),0) BOPV3,
                                        NVL(SUM(T.IPV),0) IPV,
                                        NVL(SUM(T.SOI),0) SOI,
                                        NVL(SUM(T.DPV),0) DPV
                                      FROM DATA_TEMP T
                                      WHERE NGAY_TIEM >= TRUNC(TO_DATE(:P_TOINGAY, 'DD/MM/RRRR'),'year')
                                      )
                                    SELECT TEN_DIA_PHUONG TEN_DIA_PHUONG,
                                      0 SO_TRE_DUOI_1_TUOI,
                                      BCG BCG,
                                      VGB24 VGBSS_TRUOC_24,
                                      VGBS24 VGBSS_SAU_24,
                                      QUINVAXEM1 QUINVAXEM1,
                                      QUINVAXEM2 QUINVAXEM2,
                                      QUINVAXEM3 QUINVAXEM3,
                                      BOPV1 BOPV1,
                                      BOPV2 BOPV2,
                                      BOPV3 BOPV3,
                                      IPV IPV,
                                      SOI SOI,
                                      0 SO_TRE_DUOC_BAO_VE_UVSS
                                    FROM  CS_DATA_TEMP A
                                    ORDER BY A.PHANLOAI, NLSSORT(A.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')", CS_FILTER);

            // Dates are bound in the same text form the 'DD/MM/RRRR' mask expects, just as in the
            // TWKV method.
            parameters.Add("P_NAM", SearchParam.YEAR);
            parameters.Add("P_TUNGAY", SearchParam.TU_NGAY);
            parameters.Add("P_TOINGAY", SearchParam.TOI_NGAY);

            // Rows come back in the order set by PHANLOAI and then by name, with the totals row
            // placed by its PHANLOAI of 100.
            List<TCTEVXCBMoRongMau03TTTCTE01> lst_result = Query<TCTEVXCBMoRongMau03TTTCTE01>(sqlQuery.ToString(), param: parameters).ToList();
            return lst_result;
        }
        #endregion



    }
}

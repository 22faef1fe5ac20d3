/*
 * Builds and runs an Oracle report query. For a chosen level it lists the administrative units in
 * scope. For each unit it counts the target children, the children marked as protected by
 * TRE_DUOC_BAO_VE_UVSS, and the doses given per vaccine and dose number, then adds one total row.
 * LayDuLieuBaoCao_03TTTCTE01_QuanLy picks two things: the SQL that lists the units, and the
 * DOI_TUONG_2 column that ties each child to a unit. It splices both into one WITH statement,
 * binds the year and date parameters, and maps each result row to TCTEVXCBMoRongMau03TTTCTE01. The
 * private builder returns a separate column list of conditional counts over rows aliased kn and
 * lst.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AutoMapper.QueryableExtensions;
using Dapper;
using Business.Business;
using Business.CommonBusiness.BaoCao;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns only a SELECT column list, with no FROM clause. The caller must supply a FROM
        /// that defines the aliases kn and lst, and usually a GROUP BY for its other columns. The
        /// text starts with a space and has no trailing comma, so it can be followed directly by "
        /// FROM ...".
        /// </summary>
        private string BuildQuerySelectDataTCTE01KN1TTCMRFromTable()
        {
            // Each column is SUM(CASE ... THEN 1 ELSE 0) over rows matching one KHANG_NGUYEN_ID
            // plus a dose number in STT, or a VGBSS_24H value of 0 or 1. So a group with no
            // matching rows yields 0 for that column rather than NULL. The IPV column is the only
            // one that tests lst.VACXIN_ID and lst.THU_TU_MUI_TIEM instead of kn columns.
            return " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.VGBSS_24H=0 THEN 1 ELSE 0 END) AS VGBSS_TRUOC_24, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.VGBSS_24H=1 THEN 1 ELSE 0 END) AS VGBSS_SAU_24, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.STT=1 THEN 1 ELSE 0 END) AS VGB1, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.STT=2 THEN 1 ELSE 0 END) AS VGB2, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=3 AND kn.STT=3 THEN 1 ELSE 0 END) AS VGB3, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=270 AND kn.STT=1 THEN 1 ELSE 0 END) AS BCG, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=5 AND kn.STT=1 THEN 1 ELSE 0 END) AS BACHHAU1, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=5 AND kn.STT=2 THEN 1 ELSE 0 END) AS BACHHAU2, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=5 AND kn.STT=3 THEN 1 ELSE 0 END) AS BACHHAU3, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=290 AND kn.STT=1 THEN 1 ELSE 0 END) AS HOGA1, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=290 AND kn.STT=2 THEN 1 ELSE 0 END) AS HOGA2, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=290 AND kn.STT=3 THEN 1 ELSE 0 END) AS HOGA3, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=291 AND kn.STT=1 THEN 1 ELSE 0 END) AS UONVAN1, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=291 AND kn.STT=2 THEN 1 ELSE 0 END) AS UONVAN2, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=291 AND kn.STT=3 THEN 1 ELSE 0 END) AS UONVAN3, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=172 AND kn.STT=1 THEN 1 ELSE 0 END) AS HIB1, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=172 AND kn.STT=2 THEN 1 ELSE 0 END) AS HIB2, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=172 AND kn.STT=3 THEN 1 ELSE 0 END) AS HIB3, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=2 AND kn.STT=1 THEN 1 ELSE 0 END) AS OPV1, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=2 AND kn.STT=2 THEN 1 ELSE 0 END) AS OPV2, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=2 AND kn.STT=3 THEN 1 ELSE 0 END) AS OPV3, " +
                   " SUM (CASE WHEN lst.VACXIN_ID=52 AND lst.THU_TU_MUI_TIEM=1 THEN 1 ELSE 0 END) AS IPV, " +
                   " SUM (CASE WHEN kn.KHANG_NGUYEN_ID=8 AND kn.STT=1 THEN 1 ELSE 0 END) AS SOI ";
        }


        /// <summary>
        /// SearchParam.CAP_ID selects which units become report rows. Below 2 gives TINH rows,
        /// optionally narrowed by VUNG_MIEN_ID. Exactly 2 gives the HUYEN rows of TINH_ID, 3 gives
        /// the XA rows of HUYEN_ID, and any other value gives the single XA row of XA_ID. The
        /// result holds one row per unit, followed by a row with ID 99999999999 and a null name
        /// that carries the totals.
        /// </summary>
        public List<TCTEVXCBMoRongMau03TTTCTE01> LayDuLieuBaoCao_03TTTCTE01_QuanLy(BaoCaoSearchBO SearchParam)
        {
            // Parameters are bound by name to the colon-prefixed placeholders. Each branch below
            // adds only the placeholders its unit query uses, and the year and date parameters are
            // added after the SQL is built.
            DynamicParameters parameters = new DynamicParameters();

            // Holds the DOI_TUONG_2 column (alias dt) matched against CAP_TEMP.ID. It is
            // substituted for every {1} in the main SQL: in the join of DT_1T, in DATA_TEMP's
            // SELECT, its EXISTS filter and its GROUP BY. Oracle treats the unquoted alias dt and
            // DT as the same name.
            string join_string = "";
            // Holds the unit query placed as {0} inside CAP_TEMP. It must return exactly the two
            // columns TENCOSO and ID, because later parts of the main SQL read both names.
            string select_string = "";
            #region Build dieu kien query 
            // The first comparison is "< 2", so a CAP_ID of 0, a negative value or 1 all take the
            // TINH branch.
            if (SearchParam.CAP_ID < 2)
            {
                select_string = @"SELECT TINH.TENTINH TENCOSO,
                          TINH.TINH_ID ID
                          FROM TINH
                          WHERE TINH.IS_ACTIVE = 0 ";
                // The VUNG_MIEN filter and its parameter are added only when VUNG_MIEN_ID is
                // positive. A zero or negative value lists every TINH row that passes the
                // IS_ACTIVE test.
                if (SearchParam.VUNG_MIEN_ID > 0)
                {
                    select_string += " AND VUNG_MIEN = :VUNG_MIEN";
                    parameters.Add("VUNG_MIEN", SearchParam.VUNG_MIEN_ID);
                }
                // At this level children are grouped by the TINH they are registered in.
                join_string = "dt.TINH_DANG_KY_ID";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // Lists the HUYEN rows of one TINH. The TINH row must also pass its IS_ACTIVE = 0
                // test, otherwise no units are returned.
                select_string = @"SELECT HUYEN.TENHUYEN TENCOSO,
                            HUYEN.HUYEN_ID ID
                          FROM HUYEN
                          JOIN TINH
                          ON HUYEN.TINH_ID      = TINH.TINH_ID
                          WHERE HUYEN.IS_ACTIVE = 0
                          AND TINH.IS_ACTIVE    = 0
                          AND TINH.TINH_ID      = :TINH_ID ";
                parameters.Add("TINH_ID", SearchParam.TINH_ID);
                // At this level children are matched on the HUYEN they are registered in.
                join_string = "dt.HUYEN_DANG_KY_ID";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // Lists the XA rows under one HUYEN. It checks IS_ACTIVE on both the XA and its
                // HUYEN.
                select_string = @"SELECT XA.TENXA TENCOSO,
                            XA.XA_ID ID
                          FROM XA
                          JOIN HUYEN
                          ON XA.HUYEN_ID      = HUYEN.HUYEN_ID
                          WHERE HUYEN.IS_ACTIVE = 0
                          AND XA.IS_ACTIVE    = 0
                          AND HUYEN.HUYEN_ID      = :HUYEN_ID ";
                parameters.Add("HUYEN_ID", SearchParam.HUYEN_ID);
                // This branch and the final one both match on XA_DANG_KY_ID. They differ only in
                // whether a whole HUYEN or a single XA is listed.
                join_string = "dt.XA_DANG_KY_ID";
            }
            else
            {
                // Reached for any CAP_ID above 3. It yields at most one unit, the XA given by
                // XA_ID.
                select_string = @"SELECT XA.TENXA TENCOSO,
                            XA.XA_ID ID
                          FROM XA
                          WHERE XA.IS_ACTIVE    = 0
                          AND XA.XA_ID      = :XA_ID ";
                parameters.Add("XA_ID", SearchParam.XA_ID);
                join_string = "dt.XA_DANG_KY_ID";
            }
            #endregion

            // AppendFormat treats {0} and {1} as placeholders. Any literal brace later added to
            // the SQL text must be doubled, or formatting throws.
            StringBuilder sqlStr = new StringBuilder();

            // The WITH query runs in stages. DT_1T counts children per unit. DATA_TEMP counts
            // doses per unit and day, from 1 January of P_TUNGAY's year through P_TOINGAY.
            // CS_DATA_TEMP sums those per unit from P_TUNGAY on and appends one total row. The
            // final SELECT joins in DT_1T with Oracle's (+) outer join. Both birth-date ranges use
            // "< TO_DATE(:P_TOINGAY) + 1", so the whole end day counts. SODT counts births in year
            // N-1 when P_NAM equals the current year N, and in P_NAM otherwise. DATA_TEMP keeps
            // only administered doses (TRANG_THAI_MUI_TIEM = 2) given fewer than 730 days after
            // birth. COUNT(DISTINCT LICH_SU_TIEM_ID) counts each record once per group.
            sqlStr.AppendFormat(@"WITH CAP_TEMP AS ({0}),
                                    DT_1T AS
                                      (SELECT CAP.ID,
                                        SUM (
                                        CASE
                                          WHEN DT.TRE_DUOC_BAO_VE_UVSS = 1
                                          AND TRUNC(DT.NGAY_SINH)     >= TO_DATE(:P_TUNGAY, 'DD/MM/RRRR')
                                          AND TRUNC(DT.NGAY_SINH)      < TO_DATE(:P_TOINGAY, 'DD/MM/RRRR') + 1
                                          THEN 1
                                          ELSE 0
                                        END) DPV_TK,
                                        SUM (
                                            CASE
                                              WHEN DT.TRE_DUOC_BAO_VE_UVSS = 1
                                              AND TRUNC(DT.NGAY_SINH)     >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'), 'year')
                                              AND TRUNC(DT.NGAY_SINH)      < TO_DATE(:P_TOINGAY, 'DD/MM/RRRR') + 1
                                              THEN 1
                                              ELSE 0
                                            END) DPV,
                                        SUM(
                                        CASE
                                          WHEN extract (YEAR FROM sysdate)     = :P_NAM
                                          AND extract (YEAR FROM DT.NGAY_SINH) = :P_NAM - 1
                                          THEN 1
                                          WHEN extract (YEAR FROM sysdate)    != :P_NAM
                                          AND extract (YEAR FROM DT.NGAY_SINH) = :P_NAM
                                          THEN 1
                                          ELSE 0
                                        END) SODT
                                      FROM DOI_TUONG_2 DT
                                      JOIN CAP_TEMP CAP
                                      ON {1} = CAP.ID
                                      AND DT.IS_ACTIVE       = 0
                                      AND NVL(DT.NGUNG_THEO_DOI,0) = 0
                                      GROUP BY CAP.ID
                                      ),
                                    DATA_TEMP AS
                                      (
                                      SELECT {1} ID,
                                        TRUNC(LST.NGAY_TIEM) NGAY_TIEM,
                                        -- BCG (LAO)
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 2
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BCG,
                                        -- VGB < 24H
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID = 1
                                          AND LST.VGBSS_24H  = 0
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) VGB24,
                                        -- VGB > 24H
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID = 1
                                          AND LST.VGBSS_24H  = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) VGBS24,
                                        -- QUINVAXEM1
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM1,
                                        -- QUINVAXEM2
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 2
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM2,
                                        -- QUINVAXEM3
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 3
                                          AND LST.THU_TU_MUI_TIEM = 3
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) QUINVAXEM3,
                                        -- BOPV1
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV1,
                                        -- BOPV2
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 2
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV2,
                                        -- BOPV3
                                        COUNT( DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 4
                                          AND LST.THU_TU_MUI_TIEM = 3
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) BOPV3,
                                        -- IPV
                                        COUNT (DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 52
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) IPV,
                                        -- SOI
                                        COUNT (DISTINCT
                                        CASE
                                          WHEN LST.VACXIN_ID      = 8
                                          AND LST.THU_TU_MUI_TIEM = 1
                                          THEN LST.LICH_SU_TIEM_ID
                                          ELSE NULL
                                        END) SOI,
                                        0 DPV
                                      FROM LICH_SU_TIEM_2 LST
                                      JOIN DOI_TUONG_2 DT
                                      ON LST.DOI_TUONG_ID = DT.DOI_TUONG_2_ID
                                      AND EXISTS 
                                        (SELECT 1 FROM CAP_TEMP WHERE {1} = CAP_TEMP.ID
                                        )
                                      WHERE DT.IS_ACTIVE                             = 0
                                      AND LST.TRANG_THAI_MUI_TIEM                    = 2 -- DA TIEM
                                      AND NVL(DT.NGUNG_THEO_DOI,0)                   = 0
                                      AND LST.IS_ACTIVE                              = 0
                                      AND TRUNC(LST.NGAY_TIEM)                      >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'),'year')
                                      AND TRUNC(LST.NGAY_TIEM)                      <= TRUNC(TO_DATE(:P_TOINGAY, 'DD/MM/RRRR'))
                                      AND TRUNC(LST.NGAY_TIEM) - TRUNC(DT.NGAY_SINH) < 730
                                      GROUP BY {1},
                                        TRUNC(LST.NGAY_TIEM)
                                      ),
                                        CS_DATA_TEMP AS
                                          (SELECT T1.TENCOSO,
                                            T1.ID,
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
                                          FROM CAP_TEMP T1
                                          LEFT JOIN DATA_TEMP T
                                          ON T1.ID         = T.ID
                                          AND T.NGAY_TIEM >= TRUNC(TO_DATE(:P_TUNGAY, 'DD/MM/RRRR'))
                                          GROUP BY T1.TENCOSO,
                                            T1.ID
                                          UNION ALL
                                          SELECT NULL AS TENCOSO,
                                            99999999999 ID,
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
                                        SELECT TENCOSO TEN_DIA_PHUONG,
                                          NVL(
                                          CASE
                                            WHEN A.ID = 99999999999
                                            THEN
                                              (SELECT SUM(SODT) FROM DT_1T
                                              )
                                            ELSE B.SODT
                                          END,0) SO_TRE_DUOI_1_TUOI,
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
                                          NVL(
                                          CASE
                                            WHEN A.ID = 99999999999
                                            THEN
                                              (SELECT SUM(DPV) FROM DT_1T
                                              )
                                            ELSE B.DPV_TK
                                          END,0) SO_TRE_DUOC_BAO_VE_UVSS
                                        FROM CS_DATA_TEMP A,
                                          DT_1T B
                                        WHERE A.ID = B.ID (+)
                                        ORDER BY A.ID",select_string,join_string);
            // P_NAM is compared with extract(YEAR ...) values, so it must hold a numeric year.
            parameters.Add("P_NAM", SearchParam.YEAR);
            // The SQL reads P_TUNGAY and P_TOINGAY through TO_DATE(..., 'DD/MM/RRRR'), so each is
            // expected as day/month/year text. Each name is used several times in the statement,
            // yet it is added only once here.
            parameters.Add("P_TUNGAY", SearchParam.TU_NGAY);
            parameters.Add("P_TOINGAY", SearchParam.TOI_NGAY);
            // The total row has ID 99999999999, so no DT_1T row joins to it. The final CASE
            // therefore fills its child counts by summing all of DT_1T, while unit rows take their
            // own DT_1T values or 0 through NVL. ORDER BY A.ID places the total row after every
            // unit whose ID is smaller.
            return Query<TCTEVXCBMoRongMau03TTTCTE01>(sqlStr.ToString(), parameters).ToList();
        }
    }
}

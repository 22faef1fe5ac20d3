/*
 * Builds and runs one Oracle query that counts tetanus doses among pregnant women, grouped by the
 * province of the vaccination facility, with an optional region filter and a date range. The SQL
 * is a chain of WITH clauses: starting facilities and their descendants, matching vaccines, two
 * sets of woman and dose rows, per-province counts over each set, and one totals row. Province
 * rows count doses from TU_NGAY to TOI_NGAY. The appended totals row counts from the start of
 * TU_NGAY's year to TOI_NGAY. SO_DOI_TUONG is 0 in every row.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region 05 KQPNCT TW và KV theo năm
        /// <summary>
        /// Returns one row per COSO_TEMP facility, sorted by province name under Vietnamese
        /// collation, each carrying its province's counts with nulls turned into 0. After these
        /// comes one totals row whose DIA_PHUONG_ID and TEN_DIA_PHUONG are null. A province with
        /// several matching facilities therefore appears once per facility.
        /// </summary>
        public List<TPPNCoThaiMau05KQPNCT> LayDuLieuBaoCao_05KQPNCT_TiemDuocTWKV(BaoCaoSearchBO SearchParam)
        {
            // Collects bind parameters as the SQL grows. The region parameter is added only
            // together with its clause, so the text and the parameter set stay in step.
            var p = new DynamicParameters();
            // The text has no WITH keyword, which is prefixed when it enters the builder. It
            // leaves the subquery's parenthesis open so that the optional region filter can still
            // be appended inside it.
            var str_COSO_TEMP = @" COSO_TEMP AS
                              (SELECT cs.COSO_ID, cs.TINH_ID DIA_PHUONG_ID,
                                l.TENTINH TEN_DIA_PHUONG,
                                cs.PHANLOAI
                              FROM COSOTIEMCHUNG cs, TINH l
                              WHERE cs.TINH_ID = l.TINH_ID AND cs.IS_ACTIVE = 0 AND l.IS_ACTIVE = 0 AND cs.HINHTHUC = 2 AND cs.PHANLOAI = 0";
            // A VUNG_MIEN_ID of 0 or less applies no region filter, so every province with a
            // matching facility is reported.
            if (SearchParam.VUNG_MIEN_ID > 0)
            {
                str_COSO_TEMP += " AND l.VUNG_MIEN =:p_vung_mien_id";
                p.Add("p_vung_mien_id", SearchParam.VUNG_MIEN_ID);
            }
            // Closes COSO_TEMP and adds every active facility below it in the COSO_ID_CHA
            // hierarchy, walking down from its direct children. Descendants keep their own
            // TINH_ID. A child facility in another province is therefore counted under that
            // province. Such counts reach the totals row, but they appear as a province row only
            // if that province has its own COSO_TEMP facility.
            str_COSO_TEMP += @"), COSO_TEMP_ALL AS (
                              SELECT COSO_ID, DIA_PHUONG_ID FROM COSO_TEMP
                              UNION ALL
                              SELECT COSO_ID, TINH_ID DIA_PHUONG_ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE = 0
                              CONNECT BY PRIOR COSO_ID = COSO_ID_CHA
                              START WITH COSO_ID_CHA IN (SELECT COSO_ID FROM COSO_TEMP)
                              ) ";
            StringBuilder sql = new StringBuilder();
            // WITH is written only here. Each later block ends with a comma except DATA_CD, which
            // runs straight into the main SELECT.
            sql.AppendFormat("WITH {0}, ", str_COSO_TEMP);
            // Vaccines are matched by comparing the lower-cased KHANG_NGUYEN with one fixed
            // antigen name. Any other spelling or accenting in that column leaves the vaccine out
            // of every count.
            sql.Append(@"VX_UV AS
                          (SELECT VACXIN_ID
                          FROM VACXIN_2
                          WHERE IS_ACTIVE         = 0
                          AND LOWER(KHANG_NGUYEN) = 'uốn ván'
                          ), ");
            // PN_MT_CD and PN_MT differ only in where their window starts: PN_MT_CD starts at the
            // beginning of TU_NGAY's year, PN_MT at TU_NGAY itself. For example, TU_NGAY 15/03
            // gives 01/01 of that year and 15/03 respectively. Both take women with an active
            // injection at a COSO_TEMP_ALL facility and their active pregnancy records, then left
            // join tetanus doses given inside the window. The WHERE keeps pregnancies dated from
            // 280 days before the window start up to TOI_NGAY, with no birth date or a birth date
            // on or after the window start. A woman with no qualifying dose still yields a row,
            // but with null DOI_TUONG_ID and SO_MUI_UV.
            sql.AppendFormat(@"PN_MT_CD AS
                          ( SELECT DISTINCT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                            LST.DOI_TUONG_ID,
                            lst.SO_MUI_UV,
                            lsmt.NGAY_MANG_THAI
                          FROM COSO_TEMP_ALL c
                          LEFT JOIN LICH_SU_TIEM_2 lst_cs
                          ON lst_cs.CO_SO_ID = c.COSO_ID
                          AND lst_cs.IS_ACTIVE = 0
                          JOIN DOI_TUONG_2 d
                          ON lst_cs.DOI_TUONG_ID = d.DOI_TUONG_2_ID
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
                          ), PN_MT AS
                          ( SELECT DISTINCT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                            LST.DOI_TUONG_ID,
                            lst.SO_MUI_UV,
                            lsmt.NGAY_MANG_THAI
                          FROM COSO_TEMP_ALL c
                          LEFT JOIN LICH_SU_TIEM_2 lst_cs
                          ON lst_cs.CO_SO_ID = c.COSO_ID
                          AND lst_cs.IS_ACTIVE = 0
                          JOIN DOI_TUONG_2 d
                          ON lst_cs.DOI_TUONG_ID = d.DOI_TUONG_2_ID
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
                          AND TRUNC(lst.NGAY_TIEM) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'))
                          AND TRUNC(lst.NGAY_TIEM) <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                          AND lst.VACXIN_ID          IN
                            (SELECT VACXIN_ID FROM VX_UV
                            )
                          WHERE (TRUNC(lsmt.NGAY_MANG_THAI)                                         >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')) - 280
                          AND (TRUNC(lsmt.NGAY_MANG_THAI)                                           <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')))
                          AND ((lsmt.NGAY_SINH_EM_BE                                                IS NOT NULL
                          AND TRUNC(lsmt.NGAY_SINH_EM_BE)              >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')))
                          OR (lsmt.NGAY_SINH_EM_BE                                                  IS NULL) ))
                          ), ");
            // Counts distinct women per province whose SO_MUI_UV is 2 or more; a null SO_MUI_UV
            // fails the test. A woman with rows for doses 2 and 3 counts once here. The CD variant
            // does the same over the year-to-date rows.
            sql.Append(@"PN_UV2P AS
                          (SELECT DIA_PHUONG_ID,
                            COUNT(DISTINCT DOI_TUONG_ID) UV2P
                          FROM PN_MT
                          WHERE SO_MUI_UV >= 2
                          GROUP BY DIA_PHUONG_ID
                          ),
                          PN_UV2P_CD AS
                          (SELECT DIA_PHUONG_ID,
                            COUNT(DISTINCT DOI_TUONG_ID) UV2P
                          FROM PN_MT_CD
                          WHERE SO_MUI_UV >= 2
                          GROUP BY DIA_PHUONG_ID
                          ), ");
            // Sums rows per exact SO_MUI_UV value from 1 to 5, not distinct women. Rows are
            // distinct on province, woman, dose number and pregnancy date, so a woman with two
            // pregnancy records in the window adds 2. A woman with rows for doses 1 and 2 adds to
            // both UV1 and UV2. Null values fall in no column, and values above 5 are counted only
            // in UV2P.
            sql.Append(@"PN_UV AS
                          (SELECT DIA_PHUONG_ID,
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
                          GROUP BY DIA_PHUONG_ID
                          ),
                          PN_UV_CD AS
                          (SELECT DIA_PHUONG_ID,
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
                          GROUP BY DIA_PHUONG_ID
                          ), ");
            // DATA_CD sums the year-to-date counts over all areas into one row. Its LEFT JOIN
            // keeps every area of PN_UV_CD, so an area with no woman at two or more doses still
            // adds its dose counts to the total.
            sql.Append(@"DATA_CD AS
                          (SELECT 0 SO_DOI_TUONG,
                            SUM(UV1) UV1,
                            SUM(UV2) UV2,
                            SUM(UV3) UV3,
                            SUM(UV4) UV4,
                            SUM(UV5) UV5,
                            SUM(UV2P) UV2P
                          FROM
                            (SELECT p.DIA_PHUONG_ID,
                              p.UV1,
                              p.UV2,
                              p.UV3,
                              p.UV4,
                              p.UV5,
                              n.UV2P
                            FROM PN_UV_CD p
                            LEFT JOIN PN_UV2P_CD n
                            ON p.DIA_PHUONG_ID = n.DIA_PHUONG_ID
                            )
                          )
                        SELECT *
                        FROM
                          (SELECT c.DIA_PHUONG_ID,
                            c.TEN_DIA_PHUONG,
                            0 SO_DOI_TUONG,
                            NVL(p.UV1,0) UV1,
                            NVL(p.UV2,0) UV2,
                            NVL(p.UV3,0) UV3,
                            NVL(p.UV4,0) UV4,
                            NVL(p.UV5,0) UV5,
                            NVL(N.UV2P,0) UV2P
                          FROM COSO_TEMP c
                          LEFT JOIN PN_UV p
                          ON c.DIA_PHUONG_ID = p.DIA_PHUONG_ID
                          LEFT JOIN PN_UV2P n
                          ON c.DIA_PHUONG_ID = n.DIA_PHUONG_ID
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
                          UV2P
                        FROM DATA_CD");
            // The SQL parses both dates with the 'DD/MM/YYYY' format and truncates them to whole
            // days, so every injection on the TOI_NGAY day itself is included.
            p.Add("TU_NGAY", SearchParam.TU_NGAY);
            p.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // Passes the finished SQL and parameters to the inherited Query and copies the result
            // into a list. The final SELECT's column names must match TPPNCoThaiMau05KQPNCT's
            // properties for Dapper to fill them.
            return Query<TPPNCoThaiMau05KQPNCT>(sql.ToString(), p).ToList();
        }
        #endregion
    }
}

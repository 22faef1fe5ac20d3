/*
 * Builds and runs two Oracle queries that tally, per site, the LICH_SU_TIEM_2 injections of VX_UV
 * vaccines given to people with GIOI_TINH 1 who have a matching LICH_SU_MANG_THAI record. Each
 * method appends a chain of CTEs to a StringBuilder in dependency order: the site list, the
 * vaccine list, injection rows for the TU_NGAY to TOI_NGAY period and for the year-to-date span,
 * per-site tallies by SO_MUI_UV, distinct-person counts, and the assembled output. The first
 * method picks either one site or the children of a site, based on XA_ID and HUYEN_ID. The second
 * always takes the children of a site and credits every descendant's injections to its top-level
 * child. Both return the same columns and three kinds of row: one per site, one with DIA_PHUONG_ID
 * 999999999 carrying a cross-site distinct count in UV2P_CDT, and one with null DIA_PHUONG_ID
 * holding year-to-date totals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using Business.Business;

using Business.CommonBusiness.BaoCao;
using System.Xml.Serialization;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns report rows for the sites chosen by SearchParam. The per-site columns use the
        /// TU_NGAY to TOI_NGAY period, and the final totals row uses the span from 1 January of
        /// TU_NGAY's year to TOI_NGAY. XA_ID and HUYEN_ID only choose how the site list is built;
        /// the id actually bound is CO_SO_ID in both branches.
        /// </summary>
        public List<TPPNCoThaiMau05KQPNCT> LayDuLieuBaoCao_05KQPNCT_TiemDuocHuyenXa(BaoCaoSearchBO SearchParam)
        {
            // Holds the named bind values: the site id goes in inside the branch below, while
            // TU_NGAY and TOI_NGAY are added after most of the SQL text is built.
            DynamicParameters param = new DynamicParameters();
            // Holds the body of the COSO_TEMP CTE; whatever it selects must expose DIA_PHUONG_ID,
            // TEN_DIA_PHUONG and PHANLOAI, because the later CTEs join on the id, group on the
            // name and sort on PHANLOAI.
            string temp_dm_xa = "";
            // XA_ID is tested before HUYEN_ID, so when both are positive the single-site query is
            // used and HUYEN_ID is ignored.
            if (SearchParam.XA_ID > 0)
            {
                // Yields at most one row: the active site whose COSO_ID equals the bound id, named
                // by its own TENCOSO. The concatenated 0 makes the filter read IS_ACTIVE = 0.
                temp_dm_xa = "SELECT cs.COSO_ID DIA_PHUONG_ID, cs.TENCOSO TEN_DIA_PHUONG, cs.PHANLOAI FROM COSOTIEMCHUNG cs WHERE IS_ACTIVE = " + 0 + " AND COSO_ID = :COSO_ID ";
                // The :COSO_ID placeholder is filled from CO_SO_ID, not from XA_ID.
                param.Add("COSO_ID", SearchParam.CO_SO_ID);
            }
            else
            {
                // Reached only when XA_ID is zero or negative; a positive HUYEN_ID switches to
                // listing the children of CO_SO_ID.
                if (SearchParam.HUYEN_ID > 0)
                {
                    // Lists the active direct children of the bound site. A child with PHANLOAI 0
                    // takes TENXA from its active XA row through a scalar subquery, and any other
                    // child keeps TENCOSO. If that subquery finds no row the name is null; if it
                    // finds more than one, Oracle raises an error for the whole query.
                    temp_dm_xa = @"SELECT cs.COSO_ID DIA_PHUONG_ID, 
                        CASE WHEN cs.PHANLOAI = 0 THEN (SELECT TENXA FROM XA WHERE XA_ID = cs.XA_ID AND IS_ACTIVE = 0) 
                        ELSE cs.TENCOSO END TEN_DIA_PHUONG, cs.PHANLOAI FROM COSOTIEMCHUNG cs WHERE cs.IS_ACTIVE = " + 0 + " AND cs.coso_id_cha = :CO_SO_ID_CHA ";
                    // The search site is bound as the parent, so it supplies the rows through its
                    // children and is not a row itself.
                    param.Add("CO_SO_ID_CHA", SearchParam.CO_SO_ID);
                }
            }

            // The CTEs are appended so that each refers only to ones defined before it. Every
            // fragment except the last ends with a comma, which keeps the WITH list well-formed as
            // pieces are concatenated.
            StringBuilder sql = new StringBuilder();
            // The site query is wrapped as the COSO_TEMP definition. temp_dm_xa is passed as a
            // format argument, not used as the format string, so its content is inserted as is.
            sql.AppendFormat("WITH COSO_TEMP AS({0}), ", temp_dm_xa);
            // Collects the active vaccine ids whose KHANG_NGUYEN, lowercased, equals the literal
            // shown. Both injection CTEs filter on this list, so a vaccine whose antigen is stored
            // under a different spelling is not counted anywhere.
            sql.Append(@"VX_UV AS
                          (SELECT VACXIN_ID
                          FROM VACXIN_2
                          WHERE IS_ACTIVE         = 0
                          AND LOWER(KHANG_NGUYEN) = 'uốn ván'
                          ), ");

            // PN_MT_CD and PN_MT join each COSO_TEMP site to its active LICH_SU_TIEM_2 rows that
            // have TRANG_THAI_MUI_TIEM 2 and a VX_UV vaccine, then to the DOI_TUONG_2 person with
            // GIOI_TINH 1, then to that person's active LICH_SU_MANG_THAI rows with TRANG_THAI 1.
            // The WHERE tests lsmt columns, so rows where any LEFT JOIN found nothing drop out.
            // The window starts at TU_NGAY for PN_MT and at 1 January of that year for PN_MT_CD.
            // NGAY_MANG_THAI may be up to 280 days before that start, and NGAY_SINH_EM_BE must be
            // null or on or after it.
            sql.AppendFormat(@"PN_MT_CD AS
                          ( SELECT DISTINCT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                            c.TEN_DIA_PHUONG                AS TEN_DIA_PHUONG,
                            LST.DOI_TUONG_ID,
                            lst.SO_MUI_UV,
                            lsmt.NGAY_MANG_THAI
                          FROM COSO_TEMP c
                          LEFT JOIN LICH_SU_TIEM_2 lst
                          ON lst.CO_SO_ID = c.DIA_PHUONG_ID
                          AND lst.IS_ACTIVE = 0
                          AND lst.TRANG_THAI_MUI_TIEM = 2
                          AND TRUNC(lst.NGAY_TIEM) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year')
                          AND TRUNC(lst.NGAY_TIEM) <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                          AND lst.VACXIN_ID          IN
                            (SELECT VACXIN_ID FROM VX_UV
                            )
                          LEFT JOIN DOI_TUONG_2 d
                          ON lst.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                          AND d.IS_ACTIVE    = 0
                          AND d.GIOI_TINH = 1
                          LEFT JOIN LICH_SU_MANG_THAI lsmt
                          ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                          AND lsmt.IS_ACTIVE  = 0
                          AND lsmt.TRANG_THAI = 1
                          WHERE (TRUNC(lsmt.NGAY_MANG_THAI)                                         >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year') - 280
                          AND (TRUNC(lsmt.NGAY_MANG_THAI)                                           <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')))
                          AND ((lsmt.NGAY_SINH_EM_BE                                                IS NOT NULL
                          AND TRUNC(lsmt.NGAY_SINH_EM_BE)              >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year'))
                          OR (lsmt.NGAY_SINH_EM_BE                                                  IS NULL) ))
                          ), PN_MT AS
                          ( SELECT DISTINCT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                            c.TEN_DIA_PHUONG                AS TEN_DIA_PHUONG,
                            LST.DOI_TUONG_ID,
                            lst.SO_MUI_UV,
                            lsmt.NGAY_MANG_THAI
                          FROM COSO_TEMP c
                          LEFT JOIN LICH_SU_TIEM_2 lst
                          ON lst.CO_SO_ID = c.DIA_PHUONG_ID
                          AND lst.IS_ACTIVE = 0
                          AND lst.TRANG_THAI_MUI_TIEM = 2
                          AND TRUNC(lst.NGAY_TIEM) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'))
                          AND TRUNC(lst.NGAY_TIEM) <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                          AND lst.VACXIN_ID          IN
                            (SELECT VACXIN_ID FROM VX_UV
                            )
                          LEFT JOIN DOI_TUONG_2 d
                          ON lst.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                          AND d.IS_ACTIVE    = 0
                          AND d.GIOI_TINH = 1
                          LEFT JOIN LICH_SU_MANG_THAI lsmt
                          ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                          AND lsmt.IS_ACTIVE  = 0
                          AND lsmt.TRANG_THAI = 1
                          WHERE (TRUNC(lsmt.NGAY_MANG_THAI)                                         >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')) - 280
                          AND (TRUNC(lsmt.NGAY_MANG_THAI)                                           <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')))
                          AND ((lsmt.NGAY_SINH_EM_BE                                                IS NOT NULL
                          AND TRUNC(lsmt.NGAY_SINH_EM_BE)              >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')))
                          OR (lsmt.NGAY_SINH_EM_BE                                                  IS NULL) ))
                          
                          ), ");

            // PN_UV2P counts, per site, the distinct people in PN_MT whose SO_MUI_UV is 2 or more.
            // PN_UV2P_FULL and PN_UV2P_CD count the same across all sites at once, for the period
            // and for year-to-date. A person with dose 2 at site A and dose 3 at site B adds 1 to
            // each site's UV2P, 2 in total, but only 1 to PN_UV2P_FULL. A NULL SO_MUI_UV fails the
            // test and is never counted.
            sql.Append(@"PN_UV2P AS
                          (SELECT DIA_PHUONG_ID,
                            TEN_DIA_PHUONG,
                            COUNT(DISTINCT DOI_TUONG_ID) UV2P
                          FROM PN_MT
                          WHERE SO_MUI_UV >= 2
                          GROUP BY DIA_PHUONG_ID,
                            TEN_DIA_PHUONG
                          ),
                          PN_UV2P_FULL AS
                            ( SELECT COUNT(DISTINCT DOI_TUONG_ID) UV2P FROM PN_MT WHERE SO_MUI_UV >= 2
                            ),
                          PN_UV2P_CD AS
                          (SELECT COUNT(DISTINCT DOI_TUONG_ID) UV2P FROM PN_MT_CD WHERE SO_MUI_UV >= 2
                          ), ");

            // PN_UV and PN_UV_CD tally rows per site into UV1 to UV5 by exact SO_MUI_UV. The
            // DISTINCT in the source CTEs leaves one row per site, person, SO_MUI_UV and
            // NGAY_MANG_THAI. These are row counts, not distinct people, so one person with two
            // qualifying pregnancy records at a site adds 2 to that column. A value outside 1 to 5
            // falls into no column. Sites without rows are absent here and are filled with zeros
            // in DATA_CDT.
            sql.Append(@"PN_UV AS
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
            // Each date placeholder appears many times in the text but takes one named value,
            // which every TO_DATE call reads with the DD/MM/YYYY mask.
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // DATA_CD stacks the per-site UV1 to UV5 of PN_UV_CD with the single row of PN_UV2P_CD
            // and sums them into one year-to-date row. PN_UV2P_CD is an ungrouped COUNT that
            // always returns one row, so the sums come out 0 rather than NULL when nothing
            // matched. DATA_CDT lists every COSO_TEMP site with NVL-zeroed period counts, sorted
            // by PHANLOAI then Vietnamese collation. It then appends a 999999999 row whose only
            // nonzero field, UV2P_CDT, is the PN_UV2P_FULL count.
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
                              0 UV2P
                            FROM PN_UV_CD p
                            UNION ALL
                            SELECT NULL DIA_PHUONG_ID,
                              0 UV1,
                              0 UV2,
                              0 UV3,
                              0 UV4,
                              0 UV5,
                              UV2P
                            FROM PN_UV2P_CD
                            )
                          ),
                          DATA_CDT AS
                          (SELECT DIA_PHUONG_ID,
                            TEN_DIA_PHUONG,
                            SO_DOI_TUONG,
                            UV1,
                            UV2,
                            UV3,
                            UV4,
                            UV5,
                            UV2P,
                            0 UV2P_CDT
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
                            ORDER BY c.PHANLOAI,
                              NLSSORT(TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')
                            ) BTN
                          UNION ALL
                          SELECT 999999999 DIA_PHUONG_ID,
                            NULL TEN_DIA_PHUONG,
                            0 SO_DOI_TUONG,
                            0 UV1,
                            0 UV2,
                            0 UV3,
                            0 UV4,
                            0 UV5,
                            0 UV2P,
                            UV2P UV2P_CDT
                          FROM PN_UV2P_FULL
                          )
                        SELECT DIA_PHUONG_ID,
                          TEN_DIA_PHUONG,
                          SO_DOI_TUONG,
                          UV1,
                          UV2,
                          UV3,
                          UV4,
                          UV5,
                          UV2P,
                          UV2P_CDT
                        FROM DATA_CDT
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
                          0 UV2P_CDT
                        FROM DATA_CD");
            // The three kinds of returned row differ by DIA_PHUONG_ID. A site id marks a site row,
            // 999999999 marks the row with the cross-site period count, and null marks the row
            // whose columns hold the DATA_CD year-to-date totals. ToList runs the query and
            // materializes every row at once.
            return Query<TPPNCoThaiMau05KQPNCT>(sql.ToString(), param).ToList();
        }

        /// <summary>
        /// Returns the same columns and row kinds as the method above, but always for the direct
        /// children of CO_SO_ID, with no branch on XA_ID or HUYEN_ID. Each child's counts include
        /// injections recorded at any active site beneath it.
        /// </summary>
        public List<TPPNCoThaiMau05KQPNCT> LayDuLieuBaoCao_05KQPNCT_TiemDuocTinh(BaoCaoSearchBO SearchParam)
        {
            // All three bind values are added only after the full SQL text is built; their names
            // must match the :CO_SO_ID_CHA, :TU_NGAY and :TOI_NGAY placeholders.
            DynamicParameters param = new DynamicParameters();
            // COSO_TEMP_ALL maps every site in the subtree to the direct child it rolls up to. The
            // hierarchical part emits the root row's COSO_ID_CHA as DIA_PHUONG_ID, which is the
            // top-level child, so sites at any depth are counted in that child's row. A site with
            // PHANLOAI 0 is named after its district from HUYEN.
            string temp_dm_xa = @" COSO_TEMP AS
                              (SELECT cs.COSO_ID, cs.COSO_ID DIA_PHUONG_ID, CASE WHEN cs.PHANLOAI = 0 
                                THEN (SELECT TENHUYEN FROM HUYEN WHERE HUYEN_ID = cs.HUYEN_ID AND IS_ACTIVE = 0) 
                                ELSE cs.TENCOSO END TEN_DIA_PHUONG,
                                cs.PHANLOAI
                              FROM COSOTIEMCHUNG cs
                              WHERE cs.COSO_ID_CHA = :CO_SO_ID_CHA AND cs.IS_ACTIVE = 0),
                              COSO_TEMP_ALL AS (
                              SELECT COSO_ID, DIA_PHUONG_ID FROM COSO_TEMP
                              UNION ALL
                              SELECT COSO_ID, CONNECT_BY_ROOT COSO_ID_CHA DIA_PHUONG_ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE = 0
                              CONNECT BY PRIOR COSO_ID = COSO_ID_CHA
                              START WITH COSO_ID_CHA IN (SELECT COSO_ID FROM COSO_TEMP)
                              ) ";
            // The order of appends matters as before: COSO_TEMP_ALL reads COSO_TEMP, the injection
            // CTEs read COSO_TEMP_ALL, and DATA_CDT reads COSO_TEMP again.
            StringBuilder sql = new StringBuilder();
            // temp_dm_xa already carries the COSO_TEMP and COSO_TEMP_ALL names and their AS
            // clauses. The wrapper therefore adds only WITH and the trailing comma, unlike the
            // COSO_TEMP AS({0}) wrapper in the first method.
            sql.AppendFormat("WITH {0}, ", temp_dm_xa);
            // Selects the same vaccine list as in the first method, on the lowercased KHANG_NGUYEN
            // literal.
            sql.Append(@"VX_UV AS
                          (SELECT VACXIN_ID
                          FROM VACXIN_2
                          WHERE IS_ACTIVE         = 0
                          AND LOWER(KHANG_NGUYEN) = 'uốn ván'
                          ), ");

            // Injections are matched on c.COSO_ID, but the CTEs output c.DIA_PHUONG_ID, so an
            // injection two levels below child C is credited to C. No name column is carried;
            // DATA_CDT takes names from COSO_TEMP. DISTINCT runs on the child id, so the same
            // person, SO_MUI_UV and NGAY_MANG_THAI found at two sites under one child gives one
            // row. PN_MT joins DOI_TUONG_2 with an inner JOIN and PN_MT_CD with a LEFT JOIN.
            // Because the WHERE tests lsmt columns, both drop rows that lack a matching person and
            // pregnancy record.
            sql.AppendFormat(@"PN_MT_CD AS
                          ( SELECT DISTINCT c.DIA_PHUONG_ID AS DIA_PHUONG_ID,
                            LST.DOI_TUONG_ID,
                            lst.SO_MUI_UV,
                            lsmt.NGAY_MANG_THAI
                          FROM COSO_TEMP_ALL c
                          LEFT JOIN LICH_SU_TIEM_2 lst
                          ON lst.CO_SO_ID = c.COSO_ID
                          AND lst.IS_ACTIVE = 0
                          AND lst.TRANG_THAI_MUI_TIEM = 2
                          AND TRUNC(lst.NGAY_TIEM) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'),'year')
                          AND TRUNC(lst.NGAY_TIEM) <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                          AND lst.VACXIN_ID          IN
                            (SELECT VACXIN_ID FROM VX_UV
                            )
                          LEFT JOIN DOI_TUONG_2 d
                          ON lst.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                          AND d.GIOI_TINH = 1
                          AND d.IS_ACTIVE    = 0
                          LEFT JOIN LICH_SU_MANG_THAI lsmt
                          ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                          AND lsmt.IS_ACTIVE  = 0
                          AND lsmt.TRANG_THAI = 1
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
                          LEFT JOIN LICH_SU_TIEM_2 lst
                          ON lst.CO_SO_ID = c.COSO_ID
                          AND lst.IS_ACTIVE = 0
                          AND lst.TRANG_THAI_MUI_TIEM = 2
                          AND TRUNC(lst.NGAY_TIEM) >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY'))
                          AND TRUNC(lst.NGAY_TIEM) <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY'))
                          AND lst.VACXIN_ID          IN
                            (SELECT VACXIN_ID FROM VX_UV
                            )
                          JOIN DOI_TUONG_2 d
                          ON lst.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                          AND d.GIOI_TINH = 1
                          AND d.IS_ACTIVE    = 0
                          LEFT JOIN LICH_SU_MANG_THAI lsmt
                          ON d.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                          AND lsmt.IS_ACTIVE  = 0
                          AND lsmt.TRANG_THAI = 1
                          WHERE (TRUNC(lsmt.NGAY_MANG_THAI)                                         >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')) - 280
                          AND (TRUNC(lsmt.NGAY_MANG_THAI)                                           <= TRUNC(TO_DATE(:TOI_NGAY, 'DD/MM/YYYY')))
                          AND ((lsmt.NGAY_SINH_EM_BE                                                IS NOT NULL
                          AND TRUNC(lsmt.NGAY_SINH_EM_BE)              >= TRUNC(TO_DATE(:TU_NGAY, 'DD/MM/YYYY')))
                          OR (lsmt.NGAY_SINH_EM_BE                                                  IS NULL) ))
                          ), ");

            // Grouped on DIA_PHUONG_ID alone, so a person seen at several sites under one child
            // counts once for that child. PN_UV2P_FULL and PN_UV2P_CD still count each person once
            // across all children together.
            sql.Append(@"PN_UV2P AS
                          (SELECT DIA_PHUONG_ID,
                            COUNT(DISTINCT DOI_TUONG_ID) UV2P
                          FROM PN_MT
                          WHERE SO_MUI_UV >= 2
                          GROUP BY DIA_PHUONG_ID
                          ),
                          PN_UV2P_FULL AS
                            ( SELECT COUNT(DISTINCT DOI_TUONG_ID) UV2P FROM PN_MT WHERE SO_MUI_UV >= 2
                            ),
                          PN_UV2P_CD AS
                          (SELECT COUNT(DISTINCT DOI_TUONG_ID) UV2P FROM PN_MT_CD WHERE SO_MUI_UV >= 2
                          ), ");

            // Per-SO_MUI_UV row tallies keyed only by the top-level child id. They count the
            // DISTINCT rows of PN_MT and PN_MT_CD, so duplicates merged there are counted once
            // here.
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
            // DATA_CD and DATA_CDT have the same shape as in the first method. DATA_CDT starts
            // from COSO_TEMP rather than COSO_TEMP_ALL, so only direct children get rows, each
            // holding the totals of its whole subtree.
            sql.Append(@"  DATA_CD AS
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
                              0 UV2P
                            FROM PN_UV_CD p
                            UNION ALL
                            SELECT NULL DIA_PHUONG_ID,
                              0 UV1,
                              0 UV2,
                              0 UV3,
                              0 UV4,
                              0 UV5,
                              UV2P
                            FROM PN_UV2P_CD
                            )
                          ),
                          DATA_CDT AS
                          (SELECT DIA_PHUONG_ID,
                            TEN_DIA_PHUONG,
                            SO_DOI_TUONG,
                            UV1,
                            UV2,
                            UV3,
                            UV4,
                            UV5,
                            UV2P,
                            0 UV2P_CDT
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
                            ORDER BY c.PHANLOAI,
                              NLSSORT(TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')
                            ) BTN
                          UNION ALL
                          SELECT 999999999 DIA_PHUONG_ID,
                            NULL TEN_DIA_PHUONG,
                            0 SO_DOI_TUONG,
                            0 UV1,
                            0 UV2,
                            0 UV3,
                            0 UV4,
                            0 UV5,
                            0 UV2P,
                            UV2P UV2P_CDT
                          FROM PN_UV2P_FULL
                          )
                        SELECT DIA_PHUONG_ID,
                          TEN_DIA_PHUONG,
                          SO_DOI_TUONG,
                          UV1,
                          UV2,
                          UV3,
                          UV4,
                          UV5,
                          UV2P,
                          UV2P_CDT
                        FROM DATA_CDT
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
                          0 UV2P_CDT
                        FROM DATA_CD");
            // The bound site is the parent of the report rows. It is in neither COSO_TEMP nor
            // COSO_TEMP_ALL, so injections recorded at the parent itself are not counted.
            param.Add("CO_SO_ID_CHA", SearchParam.CO_SO_ID);
            // TU_NGAY sets the start of the period windows, and its year gives 1 January for the
            // year-to-date windows; TOI_NGAY closes both.
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // The result has the same three row kinds as the first method: child sites, the
            // 999999999 row, and the null-id year-to-date row.
            return Query<TPPNCoThaiMau05KQPNCT>(sql.ToString(), param).ToList();
        }
    }

}

/*
 * Builds and runs one Oracle query that reports completed injections and registered subjects for
 * each top-level vaccination unit: cosotiemchung rows with hinhthuc = 2 and is_active = 0,
 * optionally limited to one region. Four CTEs feed each other in order. cs_temp picks the
 * top-level units, and cs_temp_all adds every unit below them in the parent tree. so_dt counts
 * subjects per province and so_lieu counts injections per province. The final select joins both
 * counts back to cs_temp by tinh_id. The SQL text is assembled piece by piece, with optional
 * fragments appended between fixed ones, so the fragments must stay in the order shown for the
 * brackets and the CTE list to close. Both overloads build identical text and differ only in the
 * arguments passed to Query.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Dapper;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;


namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per top-level unit. LoaiNgaySinh and LoaiSoLieu each add a date filter
        /// only when equal to 1, and every other value, including 0, leaves that filter out.
        /// LoaiDoiTuong picks between two ways of tying injections to a unit, and every value other
        /// than 1 takes the second way.
        /// </summary>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapKVTWThemNgaySinh(GetKetQuaTiemVGBViewBO SearchParam)
        {
            // Any failure, whether in SQL, a bind or a connection, is passed on to the caller, so
            // an error is not mistaken for a region with no units.
            try
            {
                // Collects the named binds. A placeholder written as :p_vung_mien_id in the text
                // pairs with the name p_vung_mien_id added here, so each name must match its
                // fragment exactly.
                var p = new DynamicParameters();
                // cs_temp is left open at the end of this literal. Its closing bracket is the
                // first character of the next fixed fragment, so the optional region filter can
                // still land inside its WHERE clause. The left joins to Tinh, Huyen and Xa keep a
                // unit even when its province, district or commune id has no match; those name
                // columns then come back NULL.
                var sql = @"
              WITH cs_temp AS ( SELECT cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              cs.TINH_ID,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE  cs.hinhthuc = 2
                            AND cs.is_active = 0 ";
                // A VungMienId of zero or below adds no region condition, so qualifying top-level
                // units from all regions are reported.
                if (SearchParam.VungMienId > 0)
                {
                    sql += " AND cs.vung_mien_id =:p_vung_mien_id";
                    p.Add("p_vung_mien_id", SearchParam.VungMienId);
                }
                // cs_temp_all holds the top-level units plus every unit below them. Oracle's
                // CONNECT BY walks from a parent COSO_ID to the children whose COSO_ID_CHA points
                // at it, and START WITH begins at the direct children of cs_temp units. The
                // IS_ACTIVE test is applied to the rows reached by the walk. For example, a
                // top-level unit A with child B and grandchild C yields rows A, B and C, each
                // keeping its own tinh_id for the later per-province grouping. so_dt then counts
                // active subjects by the unit of the user in NGUOI_TAO, whatever LoaiDoiTuong is.
                sql += @" ), cs_temp_all AS (
                                    SELECT coso_id,
                                        tinh_id  , TENTINH, TENHUYEN, TENXA
                                        from cs_temp
                                        UNION ALL
                                     SELECT c.coso_id, c.tinh_id, t.TENTINH, h.TENHUYEN, x.TENXA
                                         FROM COSOTIEMCHUNG c
                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID
                                         WHERE c.IS_ACTIVE            = 0 
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA  IN
                                           (SELECT coso_id FROM cs_temp )
                                ), so_dt AS (
                                    SELECT
                                        dt.tinh_id,
                                        SUM(dt.so_doi_tuong) so_doi_tuong
                                    FROM
                                        (
                                            SELECT
                                                COUNT(*) so_doi_tuong,
                                                nd.coso_id,
                                                cs.tinh_id
                                            FROM
                                                doi_tuong_2 dt
                                                JOIN dm_nguoidung nd ON nd.dm_nguoidung_id = dt.nguoi_tao
                                                JOIN cs_temp_all cs ON cs.coso_id = nd.coso_id
                                            WHERE
                                                dt.is_active = 0
                                           ";
                // Limits the subject count to birth dates in the range. trunc drops the time of
                // day, and BETWEEN includes both end days. No bind is added here: the p_tu_ngay
                // and p_den_ngay values are added further down, in the LoaiNgaySinh block among
                // the so_lieu filters. Both blocks must keep the same condition, or these
                // placeholders would be left without values.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    sql += @"    AND   trunc(dt.ngay_sinh) BETWEEN TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";

                }
                // Closes so_dt by summing the per-unit counts into one figure per province. For
                // example, units with 12 and 30 subjects in the same tinh_id give so_doi_tuong =
                // 42. so_lieu then sums the per-unit injection counts of its inner select the same
                // way, giving one row per tinh_id.
                sql += @"  GROUP BY
                                                nd.coso_id,
                                                cs.tinh_id
                                        ) dt
                                    GROUP BY
                                        dt.tinh_id
                                ),so_lieu AS (
                                    SELECT
                                        sl.tinh_id,
                                        SUM(sl.vgbss_truoc_24) vgbss_truoc_24,
                                        SUM(sl.vgbss_sau_24) vgbss_sau_24,
                                        SUM(sl.bcg) bcg,
                                        SUM(sl.DPT1) DPT1,
                                        SUM(sl.DPT2) DPT2,
                                        SUM(sl.DPT3) DPT3,
                                        SUM(sl.OPV1) OPV1,
                                        SUM(sl.OPV2) OPV2,
                                        SUM(sl.OPV3) OPV3,
                                        SUM(sl.IPV) IPV,
                                        SUM(sl.SOI1) SOI1,
                                        SUM(sl.RUBELA) RUBELA,
                                        SUM(sl.DPT4) DPT4,
                                        SUM(sl.VNNB1) VNNB1,
                                        SUM(sl.VNNB2) VNNB2,
                                        SUM(sl.VNNB3) VNNB3
                                    FROM
                                        (
                                            SELECT  ";
                // The coso_id expression chosen here must match the first GROUP BY column appended
                // by the matching branch near the end. Mode 1 takes the unit of the user who
                // created the subject. Any other value takes the unit written on the injection
                // record.
                if (SearchParam.LoaiDoiTuong == 1)//Đối tượng tại đơn vị
                {
                    sql += " nd.coso_id, ";
                }
                else//Lịch sử tiêm tại đơn vị
                {
                    sql += " ls.CO_SO_ID as coso_id, ";
                }
                // Each column counts the distinct lich_su_tiem_id values whose VACXIN_ID, and for
                // most columns THU_TU_MUI_TIEM, match the pair in its CASE; any other record
                // yields NULL, which COUNT skips. For example, a record with VACXIN_ID = 3 and
                // THU_TU_MUI_TIEM = 2 adds one to DPT2 and nothing elsewhere. IPV tests only
                // VACXIN_ID, so every dose order of that id counts. The two vgbss columns split
                // VACXIN_ID = 1 by VGBSS_24H being 0 or 1. DISTINCT stops a record repeated by the
                // joins from counting twice within one group.
                sql += @" 
                                                cs.tinh_id,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                        WHEN ls.VACXIN_ID = 1 AND ls.VGBSS_24H = 0 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                        END
                                                ),0) vgbss_truoc_24,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 1 AND ls.VGBSS_24H = 1 THEN ls.lich_su_tiem_id
                                                            ELSE NULL
                                                        END
                                                ),0) vgbss_sau_24,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 2 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) bcg,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) DPT1,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) DPT2,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) DPT3,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) OPV1,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) OPV2,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) OPV3,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 52 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) IPV,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 6 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) SOI1,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 10 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) RUBELA,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 5 and ls.THU_TU_MUI_TIEM = 4 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) DPT4,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) VNNB1,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) VNNB2,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) VNNB3
                                            FROM ";
                // In mode 1 the unit is reached through the subject's creator, and ls is joined
                // only by DOI_TUONG_ID. All of a subject's injection records therefore count for
                // the unit that registered the subject, whatever CO_SO_ID they carry.
                if (SearchParam.LoaiDoiTuong == 1)//Đối tượng tại đơn vị
                {
                    sql += @" doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID = dt.NGUOI_TAO
                                                       join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID
                                                       join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID = ls.DOI_TUONG_ID

                                              ";
                }
                else//Lịch sử tiêm tại đơn vị
                {
                    // In the other mode each injection record reaches cs_temp_all through its own
                    // CO_SO_ID, and DM_NGUOIDUNG is not joined. A record counts wherever it names
                    // a unit in the tree, regardless of who created the subject.
                    sql += @"  doi_tuong_2 dt
                                                       join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                                                       join cs_temp_all cs on cs.COSO_ID = ls.CO_SO_ID

                                                 ";
                }
                // Only active subjects and active injection records with TRANG_THAI_MUI_TIEM = 2
                // are counted. Records in any other status add nothing to any column in either
                // mode.
                sql += @"  WHERE
                                                dt.is_active = 0
                                                AND   ls.is_active = 0
                                                AND   ls.TRANG_THAI_MUI_TIEM = 2
                                              ";
                // Applies the birth-date range to the counted injections. The two binds added here
                // are also the ones the so_dt fragment above refers to, so this block and that one
                // must stay under the same test. The bound values go through TO_DATE with a
                // day/month/year mask.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    sql += @"  AND   trunc(dt.ngay_sinh) BETWEEN TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                    p.Add("p_tu_ngay", SearchParam.TuNgay);
                    p.Add("p_den_ngay", SearchParam.ToiNgay);

                }
                // Separately limits injections by NGAY_TIEM. Its binds end in 3, so they can be
                // set alongside the birth-date pair without clashing. When both switches are 1 the
                // two ranges combine with AND. With LoaiSoLieu other than 1, injections of every
                // date are counted.
                if(SearchParam.LoaiSoLieu == 1)
                {
                    sql += @" AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    p.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay);
                    p.Add("p_den_ngay3", SearchParam.ThucHienToiNgay);
                }
                
                // Closes the inner select with a GROUP BY on nd.coso_id, matching the coso_id
                // picked for its SELECT list in mode 1. It then closes the subquery as sl and
                // groups so_lieu by tinh_id.
                if (SearchParam.LoaiDoiTuong == 1)//Đối tượng tại đơn vị
                {
                    sql += @" GROUP BY
                                        nd.coso_id,
                                        cs.tinh_id
                                        ) sl
                                    GROUP BY
                                        sl.tinh_id ";
                }
                else//Lịch sử tiêm tại đơn vị
                {
                    // Groups by the same ls.CO_SO_ID expression that the SELECT list aliased as
                    // coso_id. It then closes sl and groups by tinh_id exactly as the mode 1
                    // branch does.
                    sql += @" group by ls.CO_SO_ID, cs.tinh_id
                                        ) sl
                                    GROUP BY
                                        sl.tinh_id ";
                }

                    // The leading bracket closes so_lieu. The main select starts from cs_temp, so
                    // only top-level units appear as rows. Both counts join on tinh_id, so each
                    // unit carries the totals of its whole province: two top-level units in one
                    // province show the same figures. A province without subjects or matching
                    // injections gets NULL in those columns through the left joins. nlssort with
                    // NLS_SORT=vietnamese orders names by Vietnamese linguistic rules within each
                    // PHANLOAI.
                    sql += @"   
                 
                                ) SELECT cs.tencoso TEN_DIA_PHUONG, d.so_doi_tuong, cs.TENTINH, 
                                  cs.TENHUYEN, cs.TENXA, cs.coso_id,
                                  sl.vgbss_truoc_24,
                                  sl.vgbss_sau_24,
                                  sl.bcg,
                                  sl.DPT1,
                                  sl.DPT2,
                                  sl.DPT3,
                                  sl.OPV1,
                                  sl.OPV2,
                                  sl.OPV3,
                                  sl.IPV,
                                  sl.SOI1,
                                  sl.RUBELA,
                                  sl.DPT4,
                                  sl.VNNB1,
                                  sl.VNNB2,
                                  sl.VNNB3
                                  FROM
                                    cs_temp cs
                                    LEFT JOIN so_dt d ON d.tinh_id = cs.tinh_id
                                    LEFT JOIN so_lieu sl ON sl.tinh_id = cs.tinh_id
                                ORDER BY
                                    cs.phanloai,
                                    nlssort(cs.tencoso,'NLS_SORT=vietnamese')";
                // Runs the assembled text with the collected binds. When no unit qualifies for
                // cs_temp, the result is an empty list rather than null.
                return Query<KetQuaTiemVGBBO>(sql, p).ToList();
            }
            catch (Exception)
            {
                // throw without an operand rethrows the caught exception with its original stack
                // trace.
                throw;
            }
        }
        /// <summary>
        /// Produces the same report with SQL text identical to the overload above; cnn supplies
        /// NIIS_VALUE, which is passed to Query alongside the text and binds. Neither overload
        /// calls the other, so any change to the query must be made in both.
        /// </summary>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapKVTWThemNgaySinh(Model.TCMR.TCMR_TYPE cnn, GetKetQuaTiemVGBViewBO SearchParam)
        {
            try
            {
                var p = new DynamicParameters();
                // Opens cs_temp with the same top-level unit filter. The bracket stays open for
                // the optional region condition that follows.
                var sql = @"
              WITH cs_temp AS ( SELECT cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              cs.TINH_ID,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE  cs.hinhthuc = 2
                            AND cs.is_active = 0 ";
                // Zero or a negative VungMienId reports units from every region. The bind is added
                // only together with its fragment.
                if (SearchParam.VungMienId > 0)
                {
                    sql += " AND cs.vung_mien_id =:p_vung_mien_id";
                    p.Add("p_vung_mien_id", SearchParam.VungMienId);
                }
                // cs_temp_all adds every active unit reached through COSO_ID_CHA below the
                // top-level units, and so_dt counts subjects by their creator's unit. This is
                // unchanged from the other overload.
                sql += @" ), cs_temp_all AS (
                                    SELECT coso_id,
                                        tinh_id  , TENTINH, TENHUYEN, TENXA
                                        from cs_temp
                                        UNION ALL
                                     SELECT c.coso_id, c.tinh_id, t.TENTINH, h.TENHUYEN, x.TENXA
                                         FROM COSOTIEMCHUNG c
                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID
                                         WHERE c.IS_ACTIVE            = 0 
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA  IN
                                           (SELECT coso_id FROM cs_temp )
                                ), so_dt AS (
                                    SELECT
                                        dt.tinh_id,
                                        SUM(dt.so_doi_tuong) so_doi_tuong
                                    FROM
                                        (
                                            SELECT
                                                COUNT(*) so_doi_tuong,
                                                nd.coso_id,
                                                cs.tinh_id
                                            FROM
                                                doi_tuong_2 dt
                                                JOIN dm_nguoidung nd ON nd.dm_nguoidung_id = dt.nguoi_tao
                                                JOIN cs_temp_all cs ON cs.coso_id = nd.coso_id
                                            WHERE
                                                dt.is_active = 0
                                           ";
                // The birth-date placeholders here get their values from the LoaiNgaySinh block in
                // the so_lieu filters further down, which uses the same condition.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    sql += @"    AND   trunc(dt.ngay_sinh) BETWEEN TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";

                }
                sql += @"  GROUP BY
                                                nd.coso_id,
                                                cs.tinh_id
                                        ) dt
                                    GROUP BY
                                        dt.tinh_id
                                ),so_lieu AS (
                                    SELECT
                                        sl.tinh_id,
                                        SUM(sl.vgbss_truoc_24) vgbss_truoc_24,
                                        SUM(sl.vgbss_sau_24) vgbss_sau_24,
                                        SUM(sl.bcg) bcg,
                                        SUM(sl.DPT1) DPT1,
                                        SUM(sl.DPT2) DPT2,
                                        SUM(sl.DPT3) DPT3,
                                        SUM(sl.OPV1) OPV1,
                                        SUM(sl.OPV2) OPV2,
                                        SUM(sl.OPV3) OPV3,
                                        SUM(sl.IPV) IPV,
                                        SUM(sl.SOI1) SOI1,
                                        SUM(sl.RUBELA) RUBELA,
                                        SUM(sl.DPT4) DPT4,
                                        SUM(sl.VNNB1) VNNB1,
                                        SUM(sl.VNNB2) VNNB2,
                                        SUM(sl.VNNB3) VNNB3
                                    FROM
                                        (
                                            SELECT  ";
                // This coso_id choice must agree with the GROUP BY branch appended near the end of
                // the method. Both blocks test LoaiDoiTuong == 1.
                if (SearchParam.LoaiDoiTuong == 1)//Đối tượng tại đơn vị
                {
                    sql += " nd.coso_id, ";
                }
                else//Lịch sử tiêm tại đơn vị
                {
                    sql += " ls.CO_SO_ID as coso_id, ";
                }
                // Same sixteen count columns as above. Each is a distinct count of lich_su_tiem_id
                // over records matching its VACXIN_ID, dose-order or VGBSS_24H condition.
                sql += @" 
                                                cs.tinh_id,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                        WHEN ls.VACXIN_ID = 1 AND ls.VGBSS_24H = 0 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                        END
                                                ),0) vgbss_truoc_24,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 1 AND ls.VGBSS_24H = 1 THEN ls.lich_su_tiem_id
                                                            ELSE NULL
                                                        END
                                                ),0) vgbss_sau_24,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 2 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) bcg,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) DPT1,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) DPT2,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 3 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) DPT3,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) OPV1,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) OPV2,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 4 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) OPV3,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 52 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) IPV,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 6 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) SOI1,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 10 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) RUBELA,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 5 and ls.THU_TU_MUI_TIEM = 4 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) DPT4,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 1 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) VNNB1,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 2 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) VNNB2,
                                                nvl(COUNT(DISTINCT
                                                        CASE
                                                            WHEN ls.VACXIN_ID = 7 and ls.THU_TU_MUI_TIEM = 3 THEN ls.lich_su_tiem_id
                                                        ELSE NULL
                                                    END
                                                ),0) VNNB3
                                            FROM ";
                // In mode 1 injections are tied to the unit of the subject's creator, not to the
                // CO_SO_ID on the record.
                if (SearchParam.LoaiDoiTuong == 1)//Đối tượng tại đơn vị
                {
                    sql += @" doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID = dt.NGUOI_TAO
                                                       join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID
                                                       join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID = ls.DOI_TUONG_ID

                                              ";
                }
                else//Lịch sử tiêm tại đơn vị
                {
                    // Otherwise each record is tied to the unit named in its own CO_SO_ID.
                    sql += @"  doi_tuong_2 dt
                                                       join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                                                       join cs_temp_all cs on cs.COSO_ID = ls.CO_SO_ID

                                                 ";
                }
                // Counts only active rows with TRANG_THAI_MUI_TIEM = 2, as in the first overload.
                sql += @"  WHERE
                                                dt.is_active = 0
                                                AND   ls.is_active = 0
                                                AND   ls.TRANG_THAI_MUI_TIEM = 2
                                              ";
                // These binds also serve the so_dt birth-date fragment, so the two conditions must
                // stay identical.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    sql += @"  AND   trunc(dt.ngay_sinh) BETWEEN TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                    p.Add("p_tu_ngay", SearchParam.TuNgay);
                    p.Add("p_den_ngay", SearchParam.ToiNgay);

                }
                // Injection-date range with its own bind names. It is applied only when LoaiSoLieu
                // is 1.
                if(SearchParam.LoaiSoLieu == 1)
                {
                    sql += @" AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    p.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay);
                    p.Add("p_den_ngay3", SearchParam.ThucHienToiNgay);
                }
                
                // The GROUP BY must name the same expression as the coso_id in the SELECT list
                // chosen earlier.
                if (SearchParam.LoaiDoiTuong == 1)//Đối tượng tại đơn vị
                {
                    sql += @" GROUP BY
                                        nd.coso_id,
                                        cs.tinh_id
                                        ) sl
                                    GROUP BY
                                        sl.tinh_id ";
                }
                else//Lịch sử tiêm tại đơn vị
                {
                    sql += @" group by ls.CO_SO_ID, cs.tinh_id
                                        ) sl
                                    GROUP BY
                                        sl.tinh_id ";
                }

                    // Returns one row per top-level unit with its province totals, ordered by
                    // PHANLOAI and the Vietnamese sort of the unit name.
                    sql += @"   
                 
                                ) SELECT cs.tencoso TEN_DIA_PHUONG, d.so_doi_tuong, cs.TENTINH, 
                                  cs.TENHUYEN, cs.TENXA, cs.coso_id,
                                  sl.vgbss_truoc_24,
                                  sl.vgbss_sau_24,
                                  sl.bcg,
                                  sl.DPT1,
                                  sl.DPT2,
                                  sl.DPT3,
                                  sl.OPV1,
                                  sl.OPV2,
                                  sl.OPV3,
                                  sl.IPV,
                                  sl.SOI1,
                                  sl.RUBELA,
                                  sl.DPT4,
                                  sl.VNNB1,
                                  sl.VNNB2,
                                  sl.VNNB3
                                  FROM
                                    cs_temp cs
                                    LEFT JOIN so_dt d ON d.tinh_id = cs.tinh_id
                                    LEFT JOIN so_lieu sl ON sl.tinh_id = cs.tinh_id
                                ORDER BY
                                    cs.phanloai,
                                    nlssort(cs.tencoso,'NLS_SORT=vietnamese')";
                // Unlike the first overload, passes cnn.NIIS_VALUE to Query between the text and
                // the binds. An empty cs_temp again gives an empty list.
                return Query<KetQuaTiemVGBBO>(sql, cnn.NIIS_VALUE, p).ToList();
            }
            catch (Exception)
            {
                // As in the first overload, the exception reaches the caller unchanged.
                throw;
            }
        }
    }
}

/*
 * Builds and runs two Oracle report queries that count registered subjects and vaccination records
 * per vaccine and dose, and return one KetQuaTiemVGBBO row per reporting facility. Both methods
 * build the SQL text piece by piece from the GetKetQuaTiemVGBViewBO search options, adding the
 * matching named values to a DynamicParameters object as they go, and then hand both to the
 * inherited Query helper. Each query picks the reporting facilities, expands them through the
 * COSOTIEMCHUNG parent tree into their active descendants, counts subjects and vaccinations in
 * separate subqueries, and left-joins both counts back onto the reporting facilities. The first
 * method totals the descendants under each direct child of one given facility; the second totals
 * by province over facilities with hinhthuc 2. Query failures are rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Dapper;
using Model.TCMR;
using static Dapper.SqlMapper;
using Business.CommonBusiness.BaoCao;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Lay so lieu bao cao ket qua tiem vgb cap kvtw cap Tinh them ngay sinh
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapTinhThemNgaySinh(Model.TCMR.TCMR_TYPE cnn, GetKetQuaTiemVGBViewBO SearchParam)
        {
            // The catch block only rethrows, so a database or mapping error reaches the caller
            // with its original stack trace and no partial list is ever returned.
            try
            {
                // Collects the named values for the :p_ placeholders; each name is added without
                // the colon and must match the placeholder text exactly, or Oracle reports an
                // unbound variable when the query runs.
                DynamicParameters _params = new DynamicParameters();
                // cs_temp holds the active direct children of :p_co_so_id, and these are the rows
                // the report returns. cs_temp_all maps every facility to the cs_temp child it
                // falls under: each child maps to itself, and the CONNECT BY walk starts at rows
                // whose parent is a cs_temp child, so CONNECT_BY_ROOT COSO_ID_CHA carries that
                // child's id down the whole branch. For example, with p_co_so_id 100, child 10,
                // grandchild 11 under 10 and 12 under 11, the result is (10,10), (11,10) and
                // (12,10). The WHERE in the hierarchical query is applied after the walk, so it
                // drops inactive rows without cutting off the rows below them.
                string sql = @" WITH cs_temp AS 
                          ( SELECT cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE cs.coso_id_cha = :p_co_so_id
                            AND cs.is_active = 0 
                          ),
                        cs_temp_all as (
                                    SELECT coso_id, coso_id COSO_ID_CHA, TENTINH, TENHUYEN, TENXA  from cs_temp
                                        UNION ALL
                                    SELECT c.coso_id, CONNECT_BY_ROOT c.COSO_ID_CHA COSO_ID_CHA, t.TENTINH, h.TENHUYEN, x.TENXA
                                         FROM COSOTIEMCHUNG c
                                             LEFT JOIN Tinh t on t.TINH_ID = c.TINH_ID
                                             LEFT JOIN Huyen h on h.HUYEN_ID = c.HUYEN_ID
                                             LEFT JOIN Xa x on x.XA_ID = c.XA_ID
                                         WHERE c.IS_ACTIVE            = 0
                                           CONNECT BY PRIOR c.COSO_ID = c.COSO_ID_CHA
                                           START WITH c.COSO_ID_CHA  IN
                                           (SELECT coso_id FROM cs_temp
                        )),
                        so_dt AS(
                            select dt.COSO_ID_CHA, SUM(dt.SO_DOI_TUONG) SO_DOI_TUONG from(
                            SELECT
                               count(*) so_doi_tuong, nd.coso_id, cs.COSO_ID_CHA
                            FROM
                               doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                               join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID
                            WHERE
                               dt.is_active = 0
                             ";
                // When LoaiNgaySinh is 1, only subjects born within the requested range are
                // counted; otherwise so_dt counts every active subject. The values for these
                // placeholders are added further down, under the second LoaiNgaySinh check, and
                // that is still before the query runs.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    // trunc removes the time of day from the birth date, so BETWEEN includes the
                    // whole of the end day. The inputs must be day/month/year text, because
                    // TO_DATE parses them with the format DD/MM/YYYY.
                    sql += @"  AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                   
                }

                #region connect query

                // Closes so_dt in two steps: the inner query counts subjects per creating user's
                // facility and cs_temp child, and the outer query sums those counts per cs_temp
                // child. If two descendants of child 10 have 3 and 4 subjects, so_dt holds (10,
                // 7). The text then opens so_lieu, which sums the per-facility vaccine counts the
                // same way.
                sql += @"  group by  nd.coso_id, cs.COSO_ID_CHA) dt GROUP BY dt.COSO_ID_CHA
                             ),
                             so_lieu AS
                             (
                             select sl.COSO_ID_CHA, 
                            SUM(sl.vgbss_truoc_24) vgbss_truoc_24 ,
                             SUM(sl.vgbss_sau_24) vgbss_sau_24 ,
                             SUM(sl.bcg) bcg ,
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
                             from(
                             SELECT ";
                // LoaiDoiTuong decides which facility a vaccination is credited to. With 1, it is
                // the facility of the user who created the subject; with any other value, it is
                // the facility stored on the vaccination record itself.
                if (SearchParam.LoaiDoiTuong == 1) {
                     // Must agree with the join chosen after FROM, which brings in nd only when
                     // LoaiDoiTuong is 1.
                     sql += " nd.coso_id, ";
                } else {
                    // Aliased to coso_id so the outer SUM query sees the same column name
                    // whichever branch was taken.
                    sql += " ls.CO_SO_ID as coso_id, ";
                }
                // Each column counts distinct lich_su_tiem_id values whose VACXIN_ID and dose
                // number (THU_TU_MUI_TIEM) match its CASE, so one record lands in at most one
                // column. For example, a record with VACXIN_ID 3 and THU_TU_MUI_TIEM 2 counts only
                // in DPT2. VACXIN_ID 1 is split by VGBSS_24H, 0 into vgbss_truoc_24 and 1 into
                // vgbss_sau_24, whatever its dose number. VACXIN_ID 52 counts every dose in IPV,
                // and DPT4 is taken from VACXIN_ID 5, dose 4.
                sql += @" cs.COSO_ID_CHA,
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
                // Picks the join path that matches the coso_id expression already written into the
                // SELECT list. The GROUP BY added later has to repeat the same choice.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    // This path reaches cs_temp_all through the subject's creating user, so every
                    // vaccination of a subject counts under that user's branch, wherever the
                    // record itself was entered.
                    sql += @" doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                               join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID
                               join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
  
                      ";
                }
                else {
                    // This path joins cs_temp_all on the record's CO_SO_ID, so a vaccination
                    // counts under the branch of the facility on the record, and records from
                    // facilities outside the tree drop out of the inner join.
                    sql += @"  doi_tuong_2 dt
                               join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                               join cs_temp_all cs on cs.COSO_ID = ls.CO_SO_ID
                         ";
                }
                // Both the subject and the vaccination record must be active; no condition on the
                // record's status is added in this method.
                sql += @"   WHERE
                               dt.is_active = 0 and ls.IS_ACTIVE=0
                           ";
                // Repeats the birth-date condition of so_dt inside so_lieu, so the subject counts
                // and the vaccine counts cover the same birth range.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    // Uses the same :p_tu_ngay and :p_den_ngay placeholders as the so_dt
                    // condition, so the single pair of values added below serves both places.
                    sql += @"  AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                    // Added only inside this branch, which keeps the parameter set in step with
                    // the placeholders: when LoaiNgaySinh is not 1, neither the placeholders nor
                    // the values exist.
                    _params.Add("p_tu_ngay", SearchParam.TuNgay);
                    // ToiNgay supplies the inclusive upper bound of the birth-date range and is
                    // passed unchanged as day/month/year text.
                    _params.Add("p_den_ngay", SearchParam.ToiNgay);
                }
                // Always needed, because cs_temp filters on :p_co_so_id in every variant of the
                // query. If no active facility has this parent, cs_temp is empty and the method
                // returns an empty list.
                _params.Add("p_co_so_id", SearchParam.CoSoId);

                // When LoaiSoLieu is 1, vaccinations are further limited to the ThucHienTuNgay to
                // ThucHienToiNgay period. These separate placeholders keep the vaccination dates
                // apart from the birth-date values.
                if (SearchParam.LoaiSoLieu == 1)
                {
                    // trunc on NGAY_TIEM makes the whole end day count, in the same way as the
                    // birth-date condition.
                    sql += @" AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    // Bound as day/month/year text for TO_DATE, like the other date inputs.
                    _params.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay);
                    // Upper bound of the vaccination-date period, included in the range.
                    _params.Add("p_den_ngay3", SearchParam.ThucHienToiNgay);
                }
                // The inner GROUP BY must group by the same facility expression placed in the
                // SELECT list at the LoaiDoiTuong check; a mismatch makes Oracle reject the
                // statement as not a GROUP BY expression.
                if (SearchParam.LoaiDoiTuong == 1) {
                    // Groups by creating user's facility and cs_temp child, then the outer level
                    // sums per child, in the same way as so_dt.
                    sql += @" group by nd.coso_id, cs.COSO_ID_CHA) sl GROUP BY sl.COSO_ID_CHA ";
                } else {
                    // Groups by the record's own facility, matching the ls.CO_SO_ID column
                    // selected in this mode.
                    sql += @" group by ls.CO_SO_ID, cs.COSO_ID_CHA) sl GROUP BY sl.COSO_ID_CHA ";
                }
                // Starts from cs_temp, so every direct child appears even with no data. When a
                // child has no subjects or no vaccinations, the left joins leave so_doi_tuong or
                // the vaccine columns NULL rather than 0. Rows are ordered by PHANLOAI and then by
                // name under Oracle's Vietnamese linguistic sort. TEN_DIA_PHUONG and the other
                // aliases are the column names the rows carry into KetQuaTiemVGBBO.
                sql += @"   
                             )
                             SELECT cs.tencoso TEN_DIA_PHUONG, d.so_doi_tuong, cs.TENTINH, 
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
                             FROM cs_temp cs  
                             left join so_dt d on d.COSO_ID_CHA = cs.coso_id
                            LEFT JOIN so_lieu sl ON sl.COSO_ID_CHA = cs.coso_id
                            order by cs.PHANLOAI, NLSSORT(cs.tencoso, 'NLS_SORT=vietnamese')";
                #endregion
                // Passes the finished SQL, cnn.NIIS_VALUE and the collected parameters to the
                // inherited Query helper, and copies the results into a list.
                return Query<KetQuaTiemVGBBO>(sql,cnn.NIIS_VALUE, _params).ToList();
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original exception and stack trace instead of wrapping or
                // resetting them.
                throw;
            }
            // Not reached, because a query failure is passed on to the caller.
            return new List<KetQuaTiemVGBBO>();
        }

        /// <summary>
        /// Lay so lieu bao cao ket qua tiem vgb cap kvtw cap Kvtw
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapKVTW(GetKetQuaTiemVGBViewBO SearchParam)
        {
            // As in the first method, the catch only rethrows, so the caller either receives the
            // full result list or sees the original exception.
            try
            {
                // Parameters here are added conditionally (region) or always (birth range), and
                // each added name has a matching placeholder in the final SQL.
                DynamicParameters _params = new DynamicParameters();
                // cs_temp holds the active facilities with hinhthuc 2; these are the rows the
                // report returns. Unlike the first method, it also selects TINH_ID, because all
                // totals in this query are matched to the report rows by province id rather than
                // by facility id.
                string sql = @"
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

                // A VungMienId of 0 or less adds no region condition, so every active hinhthuc 2
                // facility is listed; a positive value keeps only facilities whose vung_mien_id
                // equals it.
                if (SearchParam.VungMienId > 0)
                {
                    // Appended before the CTE is closed, so the condition sits inside cs_temp's
                    // WHERE clause.
                    sql += " AND cs.vung_mien_id =:p_vung_mien_id";
                    // Added only when the placeholder is written, which keeps the parameter set
                    // and the SQL text in step.
                    _params.Add("p_vung_mien_id", SearchParam.VungMienId);
                }
                // cs_temp_all keeps each facility's own tinh_id, so counts are totalled by the
                // province of the facility where they occur, not by the tree they came from. If
                // two report facilities share a tinh_id, both rows show the same province totals.
                // so_dt always applies the birth-date range here, with no LoaiNgaySinh switch.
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
                                         WHERE c.IS_ACTIVE = 0 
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
                                                AND   trunc(dt.ngay_sinh) BETWEEN TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY')
                                            GROUP BY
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
                                            SELECT ";
                // Same crediting rule as the first method: with LoaiDoiTuong 1 a vaccination is
                // credited to the facility of the user who created the subject, and otherwise to
                // the facility on the record.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    // Pairs with the nd join and the nd.coso_id GROUP BY chosen below for the same
                    // flag value.
                    sql += " nd.coso_id, ";
                }
                else {
                    // Aliased to coso_id so the outer level, which groups only by tinh_id, reads
                    // the same shape in both modes.
                    sql += " ls.CO_SO_ID as coso_id, ";
                }
                // The vaccine columns use the same VACXIN_ID and dose rules as the first method,
                // but they are grouped under cs.tinh_id instead of a parent facility id. The outer
                // so_lieu level then sums them per province.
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
                // Must match the facility column chosen above; only this branch brings in the nd
                // alias that the LoaiDoiTuong 1 GROUP BY refers to.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    // Reaches the province through the subject's creating user, so all of a
                    // subject's vaccinations count under that user's facility province.
                    sql += @" doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID = dt.NGUOI_TAO
                                                       join cs_temp_all cs on cs.COSO_ID = nd.COSO_ID
                                                       join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID = ls.DOI_TUONG_ID
                                              ";
                }
                else {
                    // Reaches the province through the record's CO_SO_ID; records whose facility
                    // is not in cs_temp_all are dropped by the inner join.
                    sql += @"  doi_tuong_2 dt
                                                       join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                                                       join cs_temp_all cs on cs.COSO_ID = ls.CO_SO_ID
                                                 ";
                }
                // This method counts only records with TRANG_THAI_MUI_TIEM equal to 2, and the
                // birth-date range is always applied, so it repeats the so_dt condition and both
                // subqueries cover the same subjects.
                sql += @"  WHERE
                                                dt.is_active = 0
                                                AND   ls.is_active = 0
                                                AND   ls.TRANG_THAI_MUI_TIEM = 2
                                                AND   trunc(dt.ngay_sinh) BETWEEN TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY')";
                // Always added, because both so_dt and so_lieu use :p_tu_ngay in this method; the
                // text must be day/month/year, as TO_DATE requires.
                _params.Add("p_tu_ngay", SearchParam.TuNgay);
                // Inclusive upper birth-date bound for both subqueries, in the same DD/MM/YYYY
                // text form.
                _params.Add("p_den_ngay", SearchParam.ToiNgay);

                // LoaiSoLieu 1 adds the vaccination-date period, exactly as in the first method,
                // with its own placeholders.
                if (SearchParam.LoaiSoLieu == 1)
                {
                    // trunc on NGAY_TIEM makes the whole end day of the period count.
                    sql += @" AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    // Start of the vaccination period, as day/month/year text.
                    _params.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay);
                    // End of the vaccination period, included in the range.
                    _params.Add("p_den_ngay3", SearchParam.ThucHienToiNgay);
                }
                // The inner GROUP BY must repeat the facility expression chosen for the SELECT
                // list, or Oracle rejects the statement.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    // Groups by creating user's facility and province first; the outer GROUP BY
                    // then gives one row per tinh_id for the final join.
                    sql += @" GROUP BY
                                        nd.coso_id,
                                        cs.tinh_id
                                        ) sl
                                    GROUP BY
                                        sl.tinh_id ";
                }
                else {
                    // Record-facility variant of the same two-level grouping, ending in one
                    // so_lieu row per province.
                    sql += @" group by ls.CO_SO_ID, cs.tinh_id
                                        ) sl
                                    GROUP BY
                                        sl.tinh_id ";
                }
                // Every cs_temp facility appears; the province totals are attached through tinh_id
                // and stay NULL when the province has no matching subjects or records. Sorting is
                // by PHANLOAI and then by the Vietnamese linguistic order of the facility name.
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
                // Unlike the first method, this call passes no cnn value, only the SQL text and
                // parameters, to the inherited Query helper, and copies the mapped rows into a
                // list.
                return Query<KetQuaTiemVGBBO>(sql, _params).ToList();
            }
            catch (Exception ex)
            {
                // Rethrows with the original stack trace, leaving all handling to the caller.
                throw;
            }
            // Not reached, because an exception is passed on to the caller.
            return new List<KetQuaTiemVGBBO>();
        }
    }
}

/*
 * Builds and runs one Oracle query that reports, for each vaccination facility, how many subjects
 * were registered and how many completed doses of each vaccine and dose order were given. The
 * facility set comes first as the cs_temp CTE, which holds either one facility or the children of
 * a parent facility. so_dt then counts subjects per facility, so_lieu counts doses per facility,
 * and the final SELECT left-joins both onto cs_temp. SearchParam flags switch on optional
 * birth-date and injection-date filters and decide whether a dose is credited to the facility of
 * the user who created the subject or to the facility on the dose record. The SQL text is
 * assembled in a fixed order, while all values travel only as bind parameters.
 */
using Business.Business;
using DAL;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using MongoDB.Bson;
using MongoDB.Driver;
using Business.CommonBusiness.BaoCao;
using Model.TCMR;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per facility in cs_temp, ordered by PHANLOAI and then by facility name
        /// under Vietnamese collation. cnn supplies the NIIS_VALUE that is passed to Query together
        /// with the SQL.
        /// </summary>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapHuyenXaThemNgaySinh(TCMR_TYPE cnn, GetKetQuaTiemVGBViewBO SearchParam)
        {
            try {

                // Collects every bind value, since the SQL text holds only :name placeholders.
                // Each name is added once, even when its placeholder appears in two CTEs.
                var parameters = new DynamicParameters();
                string sqlCon = "";
                // XaId is checked before HuyenId, so when both are positive the report covers only
                // the single facility whose coso_id matches. In either scope the id bound to
                // :p_co_so_id comes from CoSoId, not from XaId or HuyenId.
                if (SearchParam.XaId > 0)
                {
                    sqlCon = $@"  SELECT 
                              cs.coso_id ,
                              cs.tencoso,
                              cs.PHANLOAI,
                              t.TENTINH,
                              h.TENHUYEN,
                              x.TENXA
                            FROM cosotiemchung cs
                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID
                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID
                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID
                            WHERE cs.coso_id = :p_co_so_id
                            AND cs.is_active = 0 ";
                }
                else if (SearchParam.HuyenId > 0)
                {
                    // District scope selects every active facility whose coso_id_cha equals the
                    // given id, and each such facility becomes one report row.
                    sqlCon = $@" SELECT cs.coso_id ,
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
                        ";
                }
                string query = "";
                // so_dt counts subject rows under the facility of the user who created them
                // (NGUOI_TAO), limited to facilities in cs_temp. The subject total therefore
                // always follows the creating user, whatever LoaiDoiTuong is.
                query = $@"WITH cs_temp AS 
                          ({sqlCon}
                          ),
                        so_dt AS(
                        SELECT
                           count(*) so_doi_tuong, nd.coso_id
                        FROM
                           doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                           join cs_temp cs on cs.COSO_ID = nd.COSO_ID
                        WHERE
                           dt.is_active = 0
                        ";
                // The birth-date filter is written into both so_dt and so_lieu, so the subject
                // total and the dose counts cover the same birth range. The range is inclusive,
                // trunc drops the time part, and the strings must be in DD/MM/YYYY form. The
                // :p_tu_ngay and :p_den_ngay values are added only in the later so_lieu block, and
                // that one binding serves both occurrences.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    query = query + $@"  AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                }
                // Closes so_dt with its GROUP BY and opens the so_lieu CTE, so the text appended
                // next lands inside its SELECT list.
                query = query + $@" group by  nd.coso_id
                         ),
                         so_lieu AS
                         (
                         SELECT ";
                // LoaiDoiTuong chooses which facility a dose is credited to, and this column, the
                // FROM joins and the GROUP BY must all follow the same choice. For example, a
                // subject created by a user of facility 10 who got a dose recorded at facility 20
                // counts under 10 when LoaiDoiTuong is 1 and under 20 otherwise.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    query = query + $" nd.coso_id, ";
                }
                else
                {
                    query = query + $" ls.CO_SO_ID as coso_id, ";
                }
                // Each column counts distinct dose ids that match one VACXIN_ID and, for most
                // columns, one THU_TU_MUI_TIEM, so a dose with VACXIN_ID 3 and THU_TU_MUI_TIEM 2
                // adds only to DPT2. The two vgbss columns split VACXIN_ID 1 by VGBSS_24H, and IPV
                // counts VACXIN_ID 52 at any dose order. DISTINCT keeps a dose counted once even
                // if the joins repeat its row.
                query = query + $@"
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
                // Creator attribution reaches cs_temp through the subject's creating user, so a
                // dose given elsewhere still counts for the creator's facility.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    query += $@" doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                           join cs_temp cs on cs.COSO_ID = nd.COSO_ID
                           join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                      ";
                }
                else
                {
                    // Dose attribution matches cs_temp on the dose's own CO_SO_ID, so a dose is
                    // counted where it was recorded.
                    query += $@" doi_tuong_2 dt 
                           join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                           join cs_temp cs on cs.COSO_ID = ls.CO_SO_ID
                         ";
                }

                // Counts only rows where both the subject and the dose have is_active 0, and only
                // doses with TRANG_THAI_MUI_TIEM 2.
                query += $@"   WHERE
                           dt.is_active = 0 and ls.IS_ACTIVE = 0 AND   ls.TRANG_THAI_MUI_TIEM = 2
                           ";
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    query += $" AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                    parameters.Add("p_tu_ngay", SearchParam.TuNgay);
                    parameters.Add("p_den_ngay", SearchParam.ToiNgay);
                }

                // Bound on every call, because the WHERE clause of cs_temp uses it in either
                // scope.
                parameters.Add("p_co_so_id", SearchParam.CoSoId);
                //so lieu
                if (SearchParam.LoaiSoLieu == 1)
                {
                    // The injection-date window has its own parameter names, so it can apply
                    // together with the birth-date filter. It narrows only so_lieu and leaves the
                    // subject total in so_dt unchanged.
                    query += $" AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    parameters.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay);
                    parameters.Add("p_den_ngay3", SearchParam.ThucHienToiNgay);
                }
                // The GROUP BY must use the same column chosen as coso_id in the SELECT list;
                // otherwise Oracle rejects the non-grouped expression.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    query += $@" group by nd.coso_id
                         ) ";
                }
                else
                {
                    query += $@" group by ls.CO_SO_ID
                         ) ";
                }

                // Starting from cs_temp with left joins keeps every facility in the result, even
                // one with no subjects or doses. For such a facility, so_doi_tuong and the dose
                // columns come back null rather than 0, because the nvl sits inside so_lieu.
                query += $@" SELECT cs.tencoso TEN_DIA_PHUONG, d.so_doi_tuong, cs.TENTINH, 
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
                         left join so_dt d on d.coso_id = cs.coso_id
                        LEFT JOIN so_lieu sl ON sl.coso_id = cs.coso_id
                         order by cs.PHANLOAI, NLSSORT(cs.tencoso, 'NLS_SORT=vietnamese')";
                // The query text is complete only at this point. ToList reads all rows before the
                // method returns, so a database error raised while reading still surfaces inside
                // the try.
                return Query<KetQuaTiemVGBBO>(query, cnn.NIIS_VALUE, parameters).ToList();
            }
            catch (Exception ex)
            {
                // Any failure while building or running the query is passed on to the caller, so
                // it is not mistaken for a scope with no facilities.
                throw;
            }


        }
    }
}

/*
 * Builds and runs Oracle report queries that, for each active site in a chosen scope, count the
 * children born in a date range and the completed doses per vaccine and dose number. Both methods
 * assemble one WITH statement from three parts: cs_temp picks the sites, so_dt counts children per
 * site of the user who created each child record, and so_lieu counts doses. The final SELECT
 * left-joins both counts onto cs_temp, so each site in cs_temp yields one row. Flags on
 * GetKetQuaTiemVGBViewBO choose which site a dose is credited to and whether dose dates are
 * filtered. The second method differs only in making the birth-date filter optional.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Dapper;
using log4net;
using Model;
using Newtonsoft.Json;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        #region bao cao 06/BC-TCMR
        /// <summary>
        /// Returns one row per vaccination site in scope: the number of children born in
        /// TuNgay..ToiNgay and the per-vaccine, per-dose counts of doses given to those children.
        /// Any exception is passed on to the caller, so a failed query is not mistaken for a
        /// period with no data.
        /// </summary>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapHuyenXa(GetKetQuaTiemVGBViewBO SearchParam)
        {
            try
            {
                // Each bind value is added next to the SQL fragment that uses it. Every :name in
                // the finished text needs a value in this collection before Query runs. The SQL
                // names carry a colon prefix; the names added here do not.
                DynamicParameters parameters = new DynamicParameters();
                string coso = "";
                // Scope rule: XaId takes precedence over HuyenId. With XaId set, only the site
                // CoSoId itself is reported. With HuyenId set, the reported sites are the ones
                // whose coso_id_cha is CoSoId. If neither is above zero, coso stays empty, cs_temp
                // has no body and the statement fails; the catch passes that error on.
                if (SearchParam.XaId > 0)
                {
                    // Site-level scope: the site whose coso_id equals CoSoId, if its is_active is
                    // 0. The province, district and commune joins are LEFT JOINs, so the site
                    // stays in the report even when one of its area ids has no match; that area
                    // name is then null.
                    coso = "  SELECT \r\n                              cs.coso_id ,\r\n                              cs.tencoso,\r\n                              cs.PHANLOAI,\r\n                              t.TENTINH,\r\n                              h.TENHUYEN,\r\n                              x.TENXA\r\n                            FROM cosotiemchung cs\r\n                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID\r\n                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID\r\n                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID\r\n                            WHERE cs.coso_id = :p_co_so_id\r\n                            AND cs.is_active = 0 ";
                }
                else if (SearchParam.HuyenId > 0)
                {
                    // District-level scope: every active site whose parent id coso_id_cha is
                    // CoSoId. The parent site itself is not matched by this filter.
                    coso = " SELECT cs.coso_id ,\r\n                              cs.tencoso,\r\n                              cs.PHANLOAI,\r\n                              t.TENTINH,\r\n                              h.TENHUYEN,\r\n                              x.TENXA\r\n                            FROM cosotiemchung cs\r\n                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID\r\n                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID\r\n                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID\r\n                            WHERE cs.coso_id_cha = :p_co_so_id\r\n                            AND cs.is_active = 0 \r\n                        ";
                }                

                string sql = "";
                // so_dt finds each child's site through the user in NGUOI_TAO. Joining cs_temp
                // drops children of sites outside the scope. trunc removes the time of day, so a
                // child born late on the ToiNgay day is still counted. A site with no matching
                // children has no so_dt row.
                sql = @"WITH cs_temp AS 
                          ("+coso+@"
                          ),
                        so_dt AS(
                        SELECT
                           count(*) so_doi_tuong, nd.coso_id
                        FROM
                           doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                           join cs_temp cs on cs.COSO_ID = nd.COSO_ID
                        WHERE
                           dt.is_active = 0
                        AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY')
                        group by  nd.coso_id
                         ),
                         so_lieu AS
                         (
                         SELECT ";
                // Picks the site a dose is credited to. With LoaiDoiTuong 1 it is the site of the
                // user who created the child record; otherwise it is the site recorded on the dose
                // itself. Example: a child created by a user of site A and given a dose at site B
                // counts for A with 1, and for B otherwise.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    sql += " nd.coso_id, ";
                }
                else
                {
                    sql += " ls.CO_SO_ID as coso_id, ";
                }
                    // Each column counts distinct lich_su_tiem_id values that match one VACXIN_ID
                    // and, for most columns, one THU_TU_MUI_TIEM. Because of DISTINCT, a dose row
                    // repeated by the joins counts once. Example: one child with VACXIN_ID 3 doses
                    // at order 1 and order 2 adds 1 to DPT1 and 1 to DPT2, and 0 to DPT3. A
                    // VACXIN_ID 1 dose is counted only when VGBSS_24H is 0 or 1. IPV ignores dose
                    // order. A dose that matches no CASE still keeps its site's group, but adds to
                    // no column.
                    sql+= @"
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
                // Creator-site path: child, then creating user, then that user's site, which must
                // be in cs_temp. Then every dose of the child is joined, wherever it was given.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    sql += @" doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                           join cs_temp cs on cs.COSO_ID = nd.COSO_ID
                           join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                      ";
                }
                else
                {
                    // Dose-site path: the scope test uses ls.CO_SO_ID, so the site that created
                    // the child record plays no part.
                    sql+= @" doi_tuong_2 dt 
                           join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                           join cs_temp cs on cs.COSO_ID = ls.CO_SO_ID
                         ";
                }
                // Counts only child and dose rows with is_active 0 and doses with
                // TRANG_THAI_MUI_TIEM 2. The birth-date window matches the one in so_dt, so both
                // counts cover the same birth cohort.
                sql+= @"   WHERE
                           dt.is_active = 0 and ls.IS_ACTIVE = 0 AND   ls.TRANG_THAI_MUI_TIEM = 2
                           AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";

                // The dates are bound as given and parsed by TO_DATE with the DD/MM/YYYY mask, so
                // TuNgay and ToiNgay must be day/month/year strings. p_tu_ngay and p_den_ngay each
                // appear in both so_dt and so_lieu.
                parameters.Add("p_co_so_id", SearchParam.CoSoId, null, null, null);
                parameters.Add("p_tu_ngay", SearchParam.TuNgay, null, null, null);
                parameters.Add("p_den_ngay", SearchParam.ToiNgay, null, null, null);

                // With LoaiSoLieu 1, doses are further limited to NGAY_TIEM within
                // ThucHienTuNgay..ThucHienToiNgay. This filter does not touch so_dt. Example: a
                // child born inside TuNgay..ToiNgay and vaccinated after ThucHienToiNgay adds 1 to
                // so_doi_tuong but nothing to the dose columns.
                if (SearchParam.LoaiSoLieu == 1)
                {
                    sql += " AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    parameters.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay, null, null, null);
                    parameters.Add("p_den_ngay3", SearchParam.ThucHienToiNgay, null, null, null);
                }

                // The grouping key must be the same expression selected as coso_id above.
                // Otherwise Oracle rejects the statement, and the catch passes that error on.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    sql += @" group by nd.coso_id
                         ) ";
                }
                else
                {
                    sql += @" group by ls.CO_SO_ID
                         ) ";
                }
                // cs_temp drives the result, so sites with no children or no doses still appear.
                // Their so_doi_tuong or dose columns come back null: the nvl calls inside so_lieu
                // apply only to sites that have a so_lieu row. Rows are ordered by PHANLOAI, then
                // by tencoso under Vietnamese linguistic sorting rather than binary order.
                sql += @" SELECT cs.tencoso TEN_DIA_PHUONG, d.so_doi_tuong, cs.TENTINH, 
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
                // Runs the assembled text with the bound values and turns the rows into a list. If
                // cs_temp finds no sites, the list is empty.
                List<KetQuaTiemVGBBO> list = Query<KetQuaTiemVGBBO>(sql, parameters,
                    null, true, null, CommandType.Text).ToList();
                return list;
            }
            catch (Exception e)
            {
                // The exception is passed on to the caller.
                throw;
            }
        }

        /// <summary>
        /// Builds the same per-site report as the method above, except that the birth-date window
        /// is applied only when LoaiNgaySinh is 1. With any other value, so_doi_tuong counts all
        /// active children of each site and dose counts are not limited by birth date. TuNgay and
        /// ToiNgay are then not bound. Scope, dose crediting and the dose-date filter follow the
        /// same rules as above.
        /// </summary>
        public List<KetQuaTiemVGBBO> GetSoLieuBaoCaoKetQuaTiemVGBCapHuyenXaThemNgaySinh(GetKetQuaTiemVGBViewBO SearchParam)
        {
            try
            {
                DynamicParameters parameters = new DynamicParameters();
                string coso = "";
                // Same scope rule as the first method: XaId above zero selects the site CoSoId,
                // otherwise HuyenId above zero selects its child sites.
                if (SearchParam.XaId > 0)
                {
                    coso = "  SELECT \r\n                              cs.coso_id ,\r\n                              cs.tencoso,\r\n                              cs.PHANLOAI,\r\n                              t.TENTINH,\r\n                              h.TENHUYEN,\r\n                              x.TENXA\r\n                            FROM cosotiemchung cs\r\n                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID\r\n                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID\r\n                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID\r\n                            WHERE cs.coso_id = :p_co_so_id\r\n                            AND cs.is_active = 0 ";
                }
                else if (SearchParam.HuyenId > 0)
                {
                    coso = " SELECT cs.coso_id ,\r\n                              cs.tencoso,\r\n                              cs.PHANLOAI,\r\n                              t.TENTINH,\r\n                              h.TENHUYEN,\r\n                              x.TENXA\r\n                            FROM cosotiemchung cs\r\n                            LEFT JOIN Tinh t on t.TINH_ID = cs.TINH_ID\r\n                            LEFT JOIN Huyen h on h.HUYEN_ID = cs.HUYEN_ID\r\n                            LEFT JOIN Xa x on x.XA_ID = cs.XA_ID\r\n                            WHERE cs.coso_id_cha = :p_co_so_id\r\n                            AND cs.is_active = 0 \r\n                        ";
                }

                string sql = "";
                sql = @"WITH cs_temp AS 
                          (" + coso + @"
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
                // so_dt gets the birth-date window only with LoaiNgaySinh 1. Its binds are added
                // further down, under the same test.
                if(SearchParam.LoaiNgaySinh == 1)
                {
                    sql += @"  AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                }
                    
                // Closes so_dt and groups it by the creating user's site, whether or not the date
                // filter was added.
                sql+= @" group by  nd.coso_id
                         ),
                         so_lieu AS
                         (
                         SELECT ";
                // Dose crediting works as in the first method: the creating user's site with
                // LoaiDoiTuong 1, otherwise the dose's own site.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    sql += " nd.coso_id, ";
                }
                else
                {
                    sql += " ls.CO_SO_ID as coso_id, ";
                }
                // These counters are an identical copy of the first method's, with the same
                // aliases. Editing only one copy makes the two reports count differently.
                sql += @"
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
                // Creator-site path: the scope is checked on the creating user's site, and all
                // doses of the child are joined.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    sql += @" doi_tuong_2 dt JOIN DM_NGUOIDUNG nd on nd.DM_NGUOIDUNG_ID=dt.NGUOI_TAO
                           join cs_temp cs on cs.COSO_ID = nd.COSO_ID
                           join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                      ";
                }
                else
                {
                    // Dose-site path: the scope is checked on ls.CO_SO_ID.
                    sql += @" doi_tuong_2 dt 
                           join LICH_SU_TIEM_2 ls on dt.DOI_TUONG_2_ID=ls.DOI_TUONG_ID
                           join cs_temp cs on cs.COSO_ID = ls.CO_SO_ID
                         ";
                }
                // Active rows and TRANG_THAI_MUI_TIEM 2 are always required. The birth-date
                // condition is appended only below.
                sql += @"   WHERE
                           dt.is_active = 0 and ls.IS_ACTIVE = 0 AND   ls.TRANG_THAI_MUI_TIEM = 2
                           ";
                // This test must stay the same as the one at the so_dt filter. These are the only
                // places p_tu_ngay and p_den_ngay are bound, and both CTEs use them under the same
                // flag.
                if (SearchParam.LoaiNgaySinh == 1)
                {
                    sql += @" AND trunc(dt.ngay_sinh) between TO_DATE(:p_tu_ngay,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY') ";
                    parameters.Add("p_tu_ngay", SearchParam.TuNgay, null, null, null);
                    parameters.Add("p_den_ngay", SearchParam.ToiNgay, null, null, null);
                }
                    
                // Bound in every case, because both branches of the scope query use :p_co_so_id.
                parameters.Add("p_co_so_id", SearchParam.CoSoId, null, null, null);
                

                // The dose-date filter is independent of LoaiNgaySinh. With LoaiNgaySinh not 1 and
                // LoaiSoLieu 1, the dose columns count doses given within
                // ThucHienTuNgay..ThucHienToiNgay to children of any birth date.
                if (SearchParam.LoaiSoLieu == 1)
                {
                    sql += " AND trunc(ls.NGAY_TIEM)between TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') AND TO_DATE(:p_den_ngay3,'DD/MM/YYYY') ";
                    parameters.Add("p_tu_ngay3", SearchParam.ThucHienTuNgay, null, null, null);
                    parameters.Add("p_den_ngay3", SearchParam.ThucHienToiNgay, null, null, null);
                }

                // The grouping key repeats the coso_id expression chosen for the so_lieu SELECT.
                // It must change together with that expression.
                if (SearchParam.LoaiDoiTuong == 1)
                {
                    sql += @" group by nd.coso_id
                         ) ";
                }
                else
                {
                    sql += @" group by ls.CO_SO_ID
                         ) ";
                }
                // Same final projection and ordering as the first method. Sites without so_dt or
                // so_lieu rows keep null counts.
                sql += @" SELECT cs.tencoso TEN_DIA_PHUONG, d.so_doi_tuong, cs.TENTINH, 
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
                // Runs the assembled text and returns the rows as a list. The list is empty when
                // the scope finds no sites.
                List<KetQuaTiemVGBBO> list = Query<KetQuaTiemVGBBO>(sql, parameters,
                    null, true, null, CommandType.Text).ToList();
                return list;
            }
            catch (Exception e)
            {
                // As above, any failure, including a missing scope id, is passed on to the
                // caller.
                throw;
            }
        }
        #endregion
    }
}

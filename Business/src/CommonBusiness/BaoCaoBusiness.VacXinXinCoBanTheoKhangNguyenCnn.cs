/*
 * Builds and runs Oracle SQL reports that count vaccine doses per location, returning one typed
 * row per location. Each method follows the same pattern: it takes every location from
 * BuildQueryAllLocations and LEFT JOINs an aggregated subquery built from the shared location
 * helpers on LocationId. It then binds TU_NGAY, TOI_NGAY, P_NAM and, when CAP_ID is positive,
 * PARENTID, and maps the rows through the inherited Query method. The helper fragments must be
 * appended in a fixed order: select list, from, where, group by, order by.
 */
using System.Collections.Generic;
using System.Linq;
using Model;
using DAL;
using Dapper;
using Business.CommonBusiness.BaoCao;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        #region Bao Cao dat_vacxin_co_ban_theo_khang_nguyen
        /// <summary>
        /// Returns one row per location with dose counts for several antigen ids, filtered to
        /// completed doses in the TU_NGAY to TOI_NGAY window for children born in YEAR minus 1 or
        /// later.
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // NVL2(x,x,0) yields x when the joined aggregate exists and 0 otherwise, so locations
            // absent from DATA2 report zero rather than null. The columns selected as literal 0
            // are always zero in this query's output.
            string sql =
                                        @" SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,
                              0                                                 AS SO_TRE_DUOI_1_TUOI,
                              0                                                 AS SO_TCDD ,
                              0                                                 AS SO_TIEM_DU_8MUI,
                              0                                                 AS SO_TRE_DUOC_BAO_VE_UVSS ,
                              NVL2(DATA2.BCG,DATA2.BCG,0)                       AS BCG,
                              NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,
                              NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0)     AS VGBSS_SAU_24,
                              NVL2(DATA2.VGB1,DATA2.VGB1,0)                     AS VGB1,
                              NVL2(DATA2.VGB2,DATA2.VGB2,0)                     AS VGB2,
                              NVL2(DATA2.VGB3,DATA2.VGB3,0)                     AS VGB3,
                              NVL2(DATA2.VGB3,DATA2.VGB4,0)                     AS VGB4,

                              NVL2(DATA2.OPV1,DATA2.OPV1,0)                     AS OPV1,
                              NVL2(DATA2.OPV2,DATA2.OPV2,0)                     AS OPV2,
                              NVL2(DATA2.OPV3,DATA2.OPV3,0)                     AS OPV3_PLUS,
                              0                                                 AS IPV1,
                              0                                                 AS IPV2,
                              0                                                 AS IPV3_PLUS,
                              0                                                 AS DU_BL,

                              NVL2(DATA2.BACHHAU1,DATA2.BACHHAU1,0)             AS BACHHAU1,
                              NVL2(DATA2.BACHHAU2,DATA2.BACHHAU2,0)             AS BACHHAU2,
                              NVL2(DATA2.BACHHAU3,DATA2.BACHHAU3,0)             AS BACHHAU3,

                              NVL2(DATA2.HOGA1,DATA2.HOGA1,0)                   AS HOGA1,
                              NVL2(DATA2.HOGA2,DATA2.HOGA2,0)                   AS HOGA2,
                              NVL2(DATA2.HOGA3,DATA2.HOGA3,0)                   AS HOGA3,

                              NVL2(DATA2.UONVAN1,DATA2.UONVAN1,0)               AS UONVAN1,
                              NVL2(DATA2.UONVAN2,DATA2.UONVAN2,0)               AS UONVAN2,
                              NVL2(DATA2.UONVAN3,DATA2.UONVAN3,0)               AS UONVAN3,

                              NVL2(DATA2.HIB1,DATA2.HIB1,0)                     AS HIB1,
                              NVL2(DATA2.HIB2,DATA2.HIB2,0)                     AS HIB2,
                              NVL2(DATA2.HIB3,DATA2.HIB3,0)                     AS HIB3,
                             
                              NVL2(DATA2.SOI,DATA2.SOI,0)                       AS SOI ";
            // AllLocation drives the outer query, so every location it lists appears in the result
            // even when no dose matches.
            sql += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            // The location select fragment is concatenated directly before the SUM expressions, so
            // it must end in a way that lets the aggregate columns follow it.
            sql += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Each SUM counts joined rows for one antigen id and dose order (STT), limited to
            // doses given before the child was 24 months old by MONTHS_BETWEEN. For example, a
            // child born 10/01/2019 and dosed 09/01/2021 gives about 23.97 and is counted, while a
            // dose on 10/01/2021 gives exactly 24 and is not. VGBSS_TRUOC_24 counts antigen-3 rows
            // flagged vgbss_24h = 0 or given on the calendar day of birth. VGBSS_SAU_24 counts
            // rows flagged 1 and given on a different day. The OPV columns use COUNT DISTINCT on
            // LICH_SU_TIEM_ID, so a dose joined to several kn rows is counted only once. SOI has
            // no age limit.
            sql += @"  SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3                          
                         -- AND (kn.VGBSS_24H      =0 OR kn.NGAY_TIEM = dt.NGAY_SINH )
                            AND (kn.vgbss_24h = 0 OR trunc(dt.ngay_sinh) = trunc(lst.ngay_tiem)) 
                          THEN 1
                          ELSE 0
                        END) AS VGBSS_TRUOC_24,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3                          
                          AND ( kn.VGBSS_24H       =1 and trunc(dt.ngay_sinh) <> trunc(lst.ngay_tiem) )
                          THEN 1
                          ELSE 0
                        END) AS VGBSS_SAU_24,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.STT             =1
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS VGB1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.STT             =2
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS VGB2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.STT             =3
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS VGB3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID = 3
                          AND kn.STT              > 3
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS VGB4,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=270
                          AND kn.STT             =1
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS BCG,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=5
                          AND kn.STT             =1
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS BACHHAU1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=5
                          AND kn.STT             =2
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS BACHHAU2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=5
                          AND kn.STT             =3
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS BACHHAU3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=290
                          AND kn.STT             =1
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS HOGA1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=290
                          AND kn.STT             =2
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS HOGA2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=290
                          AND kn.STT             =3
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS HOGA3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=291
                          AND kn.STT             =1
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS UONVAN1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=291
                          AND kn.STT             =2
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS UONVAN2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=291
                          AND kn.STT             =3
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS UONVAN3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=172
                          AND kn.STT             =1
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS HIB1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=172
                          AND kn.STT             =2
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS HIB2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=172
                          AND kn.STT             =3
                          AND MONTHS_BETWEEN( kn.NGAY_TIEM, dt.NGAY_SINH ) < 24 
                          THEN 1
                          ELSE 0
                        END) AS HIB3,
                        COUNT( DISTINCT
                        CASE
                          WHEN lst.VACXIN_ID = 4
                          AND lst.THU_TU_MUI_TIEM      = 1
                          THEN lst.LICH_SU_TIEM_ID
                          ELSE NULL
                        END) AS OPV1,
                        COUNT( DISTINCT
                        CASE
                          WHEN lst.VACXIN_ID = 4
                          AND lst.THU_TU_MUI_TIEM      = 2
                          THEN lst.LICH_SU_TIEM_ID
                          ELSE NULL
                        END) AS OPV2,
                        COUNT( DISTINCT
                        CASE
                          WHEN lst.VACXIN_ID = 4
                          AND lst.THU_TU_MUI_TIEM      >=3
                          THEN lst.LICH_SU_TIEM_ID
                          ELSE NULL
                        END) AS OPV3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=8
                          AND kn.STT             =1
                          THEN 1
                          ELSE 0
                        END) AS SOI ";

            // Comma joins are resolved by the WHERE conditions. Without the dt-to-lst and
            // lst-to-kn equalities below, the result would be a cross product.
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            // The location from fragment must introduce the alias l, because the WHERE clause
            // filters on l.IS_ACTIVE.
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // (short)0 concatenates as the text 0, so the filter is IS_ACTIVE=0 inlined into the
            // SQL rather than bound.
            sql += " WHERE dt.IS_ACTIVE=" + (short)0;
            sql += " AND l.IS_ACTIVE=" + (short)0;
            sql += "  AND lst.IS_ACTIVE=" + (short)0;
            // The birth-year filter keeps children born in P_NAM - 1 or later, so YEAR 2020 keeps
            // birth years 2019 and up. TRUNC removes the time of day, so a dose at any hour on
            // TOI_NGAY is inside the BETWEEN. The TO_DATE mask means TU_NGAY and TOI_NGAY must be
            // strings in DD/MM/YYYY form. NVL treats a null NGUNG_THEO_DOI as 0, so those children
            // are kept. The clause ends at "XA_DANG_KY_ID=", which leaves the right-hand side to
            // the next fragment.
            sql += @"  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 and lst.HINH_THUC_TIEM_CHUNG = 1 AND  (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";
            // Completes the XA_DANG_KY_ID comparison opened above. It must be appended immediately
            // after that string.
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            // The grouping fragment must match the non-aggregated columns from the select
            // fragment, or Oracle rejects the GROUP BY.
            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);

            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // Closes the subquery. DATA2 must expose LocationId for the join to AllLocation.
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


            // PARENTID is bound only when CAP_ID is positive. With CAP_ID zero or negative, the
            // SQL must not reference :PARENTID.
            var _p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                _p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // Dates are bound as the raw strings from SearchParam and converted inside Oracle by
            // TO_DATE.
            _p.Add("TU_NGAY", SearchParam.TU_NGAY);
            _p.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            _p.Add("P_NAM", SearchParam.YEAR);

            // Runs on the connection selected by cnn.NIIS_VALUE. Result columns map by alias onto
            // TCTEVacXinCoBanTheoKhangNguyen properties.
            var ret = Query<TCTEVacXinCoBanTheoKhangNguyen>(sql, cnn.NIIS_VALUE, _p).ToList();
            return ret;
        }
        #endregion

        #region baocao IPV
        /// <summary>
        /// Returns, per location, how many children have DU_MUI_BAI_LIET set to 1 and a
        /// NGAY_DU_MUI_BAI_LIET inside the TU_NGAY to TOI_NGAY window. Children must be born in
        /// YEAR minus 1 or later.
        /// </summary>
        public List<TCTEIPV> LayDuLieuBaoCao_01KN1TTCMR_IPV(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // Only the location name and SO_IPV are selected. Locations without matches get 0
            // through NVL2.
            string sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_IPV,DATA2.SO_IPV,0) AS SO_IPV ";
            sql += "FROM (SELECT ";
            sql += BuildQueryAllLocations(SearchParam);
            sql += ") AllLocation ";
            sql += " LEFT JOIN (SELECT ";
            sql += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // This query reads only DOI_TUONG_2 with no dose-history join, so each child row adds
            // at most 1 to SO_IPV.
            sql += " SUM (CASE WHEN c.DU_MUI_BAI_LIET=1 THEN 1 ELSE 0 END) AS SO_IPV ";
            // Here the child table uses the alias c instead of dt. The location fragments appended
            // around it are the same ones used with dt elsewhere.
            sql += " FROM DOI_TUONG_2 c ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            sql += " WHERE l.IS_ACTIVE=" + (short)0;
            sql += "  AND c.IS_ACTIVE=" + (short)0;

            // Rows with a null NGAY_DU_MUI_BAI_LIET are excluded before the date range is tested.
            // TRUNC makes the whole TOI_NGAY day count.
            sql += "  AND c.NGAY_DU_MUI_BAI_LIET IS NOT NULL AND  (TRUNC(c.NGAY_DU_MUI_BAI_LIET) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1  AND NVL(c.NGUNG_THEO_DOI,0) = 0  AND c.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);

            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            // The parameter set is identical to the other reports, including PARENTID only when
            // CAP_ID is positive.
            var _p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                _p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            _p.Add("TU_NGAY", SearchParam.TU_NGAY);
            _p.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            _p.Add("P_NAM", SearchParam.YEAR);

            // Rows map onto TCTEIPV by the aliases TEN_DIA_PHUONG and SO_IPV.
            var ret = Query<TCTEIPV>(sql, cnn.NIIS_VALUE, _p).ToList();
            return ret;
        }

        /// <summary>
        /// Counts IPV doses per location by dose order from LICH_SU_IPV rows. Each row is joined to
        /// a completed dose in the TU_NGAY to TOI_NGAY window, for children born in YEAR minus 1 or
        /// later.
        /// </summary>
        public List<TCTE_LOAI_IPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_IPV(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // The outer select exposes IPV1, IPV2 and IPV3_PLUS, zero-filled for locations that
            // DATA2 lacks.
            string sql =
                                                    @" SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,
                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,
                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,
                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";
            sql += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            sql += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // THU_TU_MUI_TIEM of 1 and 2 go to their own columns, and any value of 3 or more goes
            // to IPV3_PLUS. Each LICH_SU_IPV row adds 1, so two IPV rows linked to one dose
            // history row are counted twice.
            sql += @"  SUM (
                        CASE
                          WHEN ipv.THU_TU_MUI_TIEM=1
                          THEN 1
                          ELSE 0
                        END) AS IPV1,
                        SUM (
                        CASE
                          WHEN ipv.THU_TU_MUI_TIEM=2
                          THEN 1
                          ELSE 0
                        END) AS IPV2,
                       SUM (
                        CASE
                          WHEN ipv.THU_TU_MUI_TIEM >= 3
                          THEN 1
                          ELSE 0
                        END) AS IPV3_PLUS ";
            // LICH_SU_IPV is reached through LICH_SU_TIEM_ID, so only IPV rows whose dose history
            // row passes the filters below are counted.
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_IPV ipv ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            sql += " WHERE dt.IS_ACTIVE=" + (short)0;
            sql += " AND l.IS_ACTIVE=" + (short)0;
            sql += "  AND lst.IS_ACTIVE=" + (short)0;
            // These filters match the main antigen report: active rows, TRANG_THAI_MUI_TIEM = 2,
            // HINH_THUC_TIEM_CHUNG = 1, a non-null NGAY_TIEM, and a birth year of P_NAM - 1 or
            // later. XA_DANG_KY_ID is left open for the location where fragment.
            sql += @"  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID and lst.HINH_THUC_TIEM_CHUNG = 1  and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 AND   (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') )  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);

            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


            // The bindings follow the same rule as the other reports. TU_NGAY is required here
            // because the SQL uses it in the BETWEEN.
            var _p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                _p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            _p.Add("TU_NGAY", SearchParam.TU_NGAY);
            _p.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            _p.Add("P_NAM", SearchParam.YEAR);

            // Results map onto TCTE_LOAI_IPV through the IPV1, IPV2 and IPV3_PLUS aliases.
            var ret = Query<TCTE_LOAI_IPV>(sql, cnn.NIIS_VALUE, _p).ToList();
            return ret;
        }
        #endregion


        /// <summary>
        /// Cumulative form of the IPV count. Instead of the TU_NGAY to TOI_NGAY window, it counts
        /// doses from the start of calendar year YEAR through TOI_NGAY, for children born in YEAR
        /// minus 2 or later.
        /// </summary>
        public List<TCTE_LOAI_IPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_IPV_CongDon_cnn(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // The select list and aggregates match the non-cumulative IPV query, so both fill
            // TCTE_LOAI_IPV the same way.
            string sql =
                                                    @" SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,
                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,
                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,
                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";
            sql += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            sql += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            sql += @"  SUM (
                        CASE
                          WHEN ipv.THU_TU_MUI_TIEM=1
                          THEN 1
                          ELSE 0
                        END) AS IPV1,
                        SUM (
                        CASE
                          WHEN ipv.THU_TU_MUI_TIEM=2
                          THEN 1
                          ELSE 0
                        END) AS IPV2,
                       SUM (
                        CASE
                          WHEN ipv.THU_TU_MUI_TIEM >= 3
                          THEN 1
                          ELSE 0
                        END) AS IPV3_PLUS ";
            sql += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_IPV ipv ";
            sql += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            sql += " WHERE dt.IS_ACTIVE=" + (short)0;
            sql += " AND l.IS_ACTIVE=" + (short)0;
            sql += "  AND lst.IS_ACTIVE=" + (short)0;
            // EXTRACT(year) = :P_NAM sets the lower bound of the window to 1 January of YEAR. The
            // TRUNC comparison sets the upper bound at the end of the TOI_NGAY day. For example,
            // YEAR 2021 and TOI_NGAY 30/06/2021 cover 01/01/2021 to 30/06/2021, with birth years
            // of 2019 or later. If TOI_NGAY lies in a later year than YEAR, the whole of YEAR is
            // counted.
            sql += @"  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID and lst.HINH_THUC_TIEM_CHUNG = 1  and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 2  AND  EXTRACT(year FROM lst.NGAY_TIEM)=:P_NAM AND TRUNC(lst.NGAY_TIEM) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY')  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";
            sql += BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            sql += "GROUP BY ";
            sql += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);

            sql += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sql += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


            var _p = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
            {
                _p.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // TU_NGAY is bound like in the other reports, although this SQL's date filter uses
            // only P_NAM and TOI_NGAY.
            _p.Add("TU_NGAY", SearchParam.TU_NGAY);
            _p.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            _p.Add("P_NAM", SearchParam.YEAR);

            // Executes on cnn.NIIS_VALUE and materializes the rows with ToList before returning
            // them.
            var ret = Query<TCTE_LOAI_IPV>(sql, cnn.NIIS_VALUE, _p).ToList();
            return ret;
        }
    }
}

/*
 * Builds and runs Oracle report queries that count completed vaccinations per location. Each query
 * selects every location from the BuildQueryAllLocations fragment and LEFT JOINs it to a grouped
 * subquery, DATA2, on LocationId, so locations with no matching shots still appear with zero
 * counts. The per-location fragments (select, from, where, group by, order by, parent id) come
 * from shared builders and are spliced between fixed SQL text. Filters come from BaoCaoSearchBO
 * and are bound by name through Dapper DynamicParameters. Two overloads count IPV doses by dose
 * order; the third counts several antigens and OPV doses for the year up to an end date.
 */
using Business.Business;
using Business.CommonBusiness.BaoCao;
using Dapper;
using Model;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        
        /// <summary>
        /// Counts IPV doses per location on the connection selected by cnn.NIIS_VALUE. The result
        /// has at least one row for each AllLocation row.
        /// </summary>
        public List<TCTE_LOAI_IPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_IPV_02(TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            
            // NVL2(x, x, 0) returns x when it is not null and 0 otherwise. DATA2 columns are null
            // for locations that the LEFT JOIN did not match.
            String SqlQuery = " SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,\r\n                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,\r\n                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,\r\n                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";
            SqlQuery += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            // The location select fragment must expose LocationId for the join condition. It must
            // also end ready for the SUM list, which is appended straight after it.
            SqlQuery += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            // Each LICH_SU_IPV row counts in exactly one column by THU_TU_MUI_TIEM. For example,
            // rows with orders 1, 2, 3 and 4 give IPV1=1, IPV2=1 and IPV3_PLUS=2. A row with order
            // 0 or null counts nowhere.
            SqlQuery += "  SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV2,\r\n                       SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM >= 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV3_PLUS ";
            // The comma list gives inner joins, with their join conditions in the WHERE clause
            // below. The alias l used there is not among these three tables, so it has to come
            // from the appended location FROM fragment.
            SqlQuery += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_IPV ipv " + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The short casts concatenate as the literal 0, so only rows whose IS_ACTIVE is 0 are
            // kept. Only shots with TRANG_THAI_MUI_TIEM 2 and a non-null NGAY_TIEM are counted.
            SqlQuery += " WHERE dt.IS_ACTIVE=" + ((short)0) + " AND l.IS_ACTIVE=" + ((short)0) + "  AND lst.IS_ACTIVE=" + ((short)0) + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID  ";

            DynamicParameters Params = new DynamicParameters();

            // When LOAI_SO_LIEU is not 1, no limit is placed on the vaccination date, and every
            // qualifying shot is counted.
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                // TRUNC removes the time of day, so BETWEEN includes both whole end days. TU_NGAY
                // and TOI_NGAY are strings that TO_DATE must be able to parse as DD/MM/YYYY.
                SqlQuery += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
                Params.Add("TU_NGAY", SearchParam.TU_NGAY);
                Params.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // This is a half-open range on the birth date. Adding 1 to the end date lets a
                // birth at any time on NGAYSINH_TOI_NGAY pass, while births on the following day
                // are excluded.
                SqlQuery += " AND dt.NGAY_SINH  >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND dt.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                Params.Add("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                Params.Add("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);

            }
            else
            {
                // Without an explicit birth-date range, the filter keeps children born in year
                // YEAR-1 or later. For example, YEAR Y keeps births in Y-1, Y and any later year.
                SqlQuery += " AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1  ";
                Params.Add("P_NAM", SearchParam.YEAR);

            }
            // The where fragment supplies the right-hand side of the XA_DANG_KY_ID comparison. The
            // text it returns is followed directly by "GROUP BY " with no separator, so it must
            // end in whitespace.
            SqlQuery += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= " + BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            SqlQuery += "GROUP BY ";
            // Grouping by the location columns yields one aggregate row per location, and the
            // outer join matches those rows on LocationId.
            SqlQuery += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            SqlQuery += "  ";

            // This ORDER BY sits inside the DATA2 subquery. The outer query adds no ORDER BY of
            // its own.
            SqlQuery += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);


            // The join keeps every AllLocation row. A location with no counted shots gets null
            // DATA2 columns, which the outer NVL2 turns into 0.
            SqlQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // PARENTID is bound only for a positive CAP_ID. The literal SQL here never names it,
            // so any reference to it must come from the location fragments.
            if (SearchParam.CAP_ID > 0)
            {
                Params.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // The empty list is replaced by the query result. It is returned only if no exception
            // occurs.
            List<TCTE_LOAI_IPV> lstCoVerageRateEntityModel = new List<TCTE_LOAI_IPV>();
            try
            {
                // The command timeout is 20 seconds. Any exception, not only a timeout, is written
                // to the console and rethrown.
                lstCoVerageRateEntityModel = this.Query<TCTE_LOAI_IPV>(SqlQuery, cnn.NIIS_VALUE, Params, null, buffered: true, 20, CommandType.Text).ToList();
            }
            catch (Exception x)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(x);
                throw;
            }

            return lstCoVerageRateEntityModel;


        }
        /// <summary>
        /// Builds the same IPV query as the overload above. It runs through the Query overload that
        /// takes no connection value.
        /// </summary>
        public List< TCTE_LOAI_IPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_IPV_02(BaoCaoSearchBO SearchParam)
        {

            // As in the other overload, NVL2 maps the null DATA2 columns of unmatched locations to
            // 0.
            String SqlQuery = " SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,\r\n                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,\r\n                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,\r\n                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";
            SqlQuery += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            SqlQuery += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            // Same dose-order bucketing as the other overload: orders 1, 2 and 3 or higher each
            // get their own column.
            SqlQuery += "  SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV1,\r\n                        SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM=2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV2,\r\n                       SUM (\r\n                        CASE\r\n                          WHEN ipv.THU_TU_MUI_TIEM >= 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) AS IPV3_PLUS ";
            SqlQuery += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_IPV ipv " + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Rows count only when IS_ACTIVE is 0 on dt, l and lst. Each shot must also have
            // status 2 and a vaccination date.
            SqlQuery += " WHERE dt.IS_ACTIVE=" + ((short)0) + " AND l.IS_ACTIVE=" + ((short)0) + "  AND lst.IS_ACTIVE=" + ((short)0) + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID  ";

            DynamicParameters Params = new DynamicParameters();

            // When LOAI_SO_LIEU is 1, the count is limited to shots given between TU_NGAY and
            // TOI_NGAY, with both whole days included.
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                SqlQuery += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
                Params.Add("TU_NGAY", SearchParam.TU_NGAY);
                Params.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }
            // LOAI_BAO_CAO 1 selects an explicit birth-date range. Any other value filters on
            // birth year relative to YEAR instead.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                SqlQuery += " AND dt.NGAY_SINH  >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND dt.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                Params.Add("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                Params.Add("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            else
            {
                SqlQuery += " AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1  ";
                Params.Add("P_NAM", SearchParam.YEAR);
            }
            // The where fragment finishes the XA_DANG_KY_ID comparison and must leave trailing
            // whitespace before GROUP BY.
            SqlQuery += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= " + BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            SqlQuery += "GROUP BY ";
            SqlQuery += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            SqlQuery += "  ";

            SqlQuery += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);


            // Joining DATA2 by LocationId keeps the locations that had no matching shots.
            SqlQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // The parent id is bound under the name PARENTID only when CAP_ID is above zero.
            if (SearchParam.CAP_ID > 0)
            {
                Params.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            List<TCTE_LOAI_IPV> lstCoVerageRateEntityModel = new List<TCTE_LOAI_IPV>();
            try
            {
                // The command timeout is 20 seconds. Any exception is written to the console and
                // rethrown.
                lstCoVerageRateEntityModel = this.Query<TCTE_LOAI_IPV>(SqlQuery, Params, null, buffered: true, 20, CommandType.Text).ToList();
            }
            catch (Exception x)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(x);
                throw;
            }

            return lstCoVerageRateEntityModel;


        }
        /// <summary>
        /// Counts shots per location for several antigens, for the year YEAR, up to TOI_NGAY. The
        /// query runs with the provider's default command timeout. There is no try/catch, so
        /// exceptions reach the caller unchanged.
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            // Columns with no source in DATA2, such as SO_TRE_DUOI_1_TUOI, SO_TCDD, the IPV
            // columns and DU_BL, are the constant 0 in every row. The subquery column OPV3 is
            // returned under the name OPV3_PLUS.
            String SqlQuery = " SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,\r\n                        0 AS SO_TRE_DUOI_1_TUOI, \r\n                        0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS ,\r\n                        NVL2(DATA2.BCG,DATA2.BCG,0)                       AS BCG,\r\n                        NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,\r\n                        NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0)     AS VGBSS_SAU_24,\r\n                        NVL2(DATA2.VGB1,DATA2.VGB1,0)                     AS VGB1,\r\n                        NVL2(DATA2.VGB2,DATA2.VGB2,0)                     AS VGB2,\r\n                        NVL2(DATA2.VGB3,DATA2.VGB3,0)                     AS VGB3,\r\n                        NVL2(DATA2.VGB3,DATA2.VGB4,0)                     AS VGB4,\r\n\r\n                        NVL2(DATA2.OPV1,DATA2.OPV1,0)                     AS OPV1,\r\n                        NVL2(DATA2.OPV2,DATA2.OPV2,0)                     AS OPV2,\r\n                        NVL2(DATA2.OPV3,DATA2.OPV3,0)                     AS OPV3_PLUS,\r\n                        0                                                 AS IPV1,\r\n                        0                                                 AS IPV2,\r\n                        0                                                 AS IPV3_PLUS,\r\n                        0                                                 AS DU_BL,\r\n\r\n                        NVL2(DATA2.BACHHAU1,DATA2.BACHHAU1,0)             AS BACHHAU1,\r\n                        NVL2(DATA2.BACHHAU2,DATA2.BACHHAU2,0)             AS BACHHAU2,\r\n                        NVL2(DATA2.BACHHAU3,DATA2.BACHHAU3,0)             AS BACHHAU3,\r\n\r\n                        NVL2(DATA2.HOGA1,DATA2.HOGA1,0)                   AS HOGA1,\r\n                        NVL2(DATA2.HOGA2,DATA2.HOGA2,0)                   AS HOGA2,\r\n                        NVL2(DATA2.HOGA3,DATA2.HOGA3,0)                   AS HOGA3,\r\n\r\n                        NVL2(DATA2.UONVAN1,DATA2.UONVAN1,0)               AS UONVAN1,\r\n                        NVL2(DATA2.UONVAN2,DATA2.UONVAN2,0)               AS UONVAN2,\r\n                        NVL2(DATA2.UONVAN3,DATA2.UONVAN3,0)               AS UONVAN3,\r\n\r\n                        NVL2(DATA2.HIB1,DATA2.HIB1,0)                     AS HIB1,\r\n                        NVL2(DATA2.HIB2,DATA2.HIB2,0)                     AS HIB2,\r\n                        NVL2(DATA2.HIB3,DATA2.HIB3,0)                     AS HIB3,\r\n                             \r\n                        NVL2(DATA2.SOI,DATA2.SOI,0)                       AS SOI ";

            SqlQuery += "FROM (SELECT ";
            SqlQuery += BuildQueryAllLocations(SearchParam);
            SqlQuery += ") AllLocation ";
            SqlQuery += " LEFT JOIN (SELECT ";

            // The location select fragment must end so that the aggregate list can follow it
            // directly.
            SqlQuery += BuildQuerySelectLocationsForLichSuTiem(SearchParam);

            // Most columns sum the matching LICH_SU_TIEM_KHANG_NGUYEN rows for a given
            // khang_nguyen_id and stt. The OPV columns are built differently: they count distinct
            // lich_su_tiem_id values for vacxin_id 4. The join to kn repeats each shot once per
            // antigen row, so a shot with three kn rows still adds only 1 to opv1. vgbss_truoc_24
            // and vgbss_sau_24 split khang_nguyen_id 3 rows by vgbss_24h 0 and 1.
            SqlQuery += "   SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 3 AND kn.vgbss_24h = 0\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END) AS vgbss_truoc_24,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 3 AND kn.vgbss_24h = 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END) AS vgbss_sau_24,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 3\r\n                        AND kn.stt = 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END) AS vgb1,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 3\r\n                        AND kn.stt = 2\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END) AS vgb2,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 3\r\n                        AND kn.stt = 3\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END) AS vgb3,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 3\r\n                        AND kn.stt = 4\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END ) AS vgb4,\r\n                      \r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 270\r\n                        AND kn.stt = 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS BCG,\r\n                      \r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 5\r\n                        AND kn.stt = 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS BACHHAU1,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 5\r\n                        AND kn.stt = 2\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS BACHHAU2,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 5\r\n                        AND kn.stt = 3\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS BACHHAU3,\r\n                      \r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 290\r\n                        AND kn.stt = 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS HOGA1,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 290\r\n                        AND kn.stt = 2\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS HOGA2,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 290\r\n                        AND kn.stt = 3\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS HOGA3,\r\n                      \r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 291\r\n                        AND kn.stt = 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS UONVAN1,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 291\r\n                        AND kn.stt = 2\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS UONVAN2,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 291\r\n                        AND kn.stt = 3\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS UONVAN3,\r\n                      \r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 172\r\n                        AND kn.stt = 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS HIB1,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 172\r\n                        AND kn.stt = 2\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS HIB2,\r\n                      SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 172\r\n                        AND kn.stt = 3\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END  ) AS HIB3,\r\n                      \r\n                       COUNT (DISTINCT\r\n                         CASE\r\n                            WHEN lst.vacxin_id = 4 AND lst.thu_tu_mui_tiem = 1\r\n                            THEN lst.lich_su_tiem_id\r\n                            ELSE NULL\r\n                         END)  AS opv1,\r\n                       COUNT (DISTINCT\r\n                         CASE\r\n                            WHEN lst.vacxin_id = 4 AND lst.thu_tu_mui_tiem = 2\r\n                            THEN lst.lich_su_tiem_id\r\n                            ELSE NULL\r\n                         END) AS opv2,\r\n                       COUNT (DISTINCT\r\n\r\n                         CASE\r\n                            WHEN lst.vacxin_id = 4 AND lst.thu_tu_mui_tiem >= 3\r\n                            THEN lst.lich_su_tiem_id\r\n                            ELSE NULL\r\n                         END) AS opv3,\r\n                         \r\n                         SUM (\r\n                      CASE\r\n                        WHEN kn.khang_nguyen_id = 8\r\n                        AND kn.stt = 1\r\n                        THEN 1\r\n                        ELSE 0\r\n                      END)  AS SOI  ";

            // The kn table multiplies rows per shot. This is why the OPV counts rely on COUNT
            // DISTINCT rather than SUM.
            SqlQuery += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn " + BuildQueryFromLocationsForLichSuTiem(SearchParam) + "  ";

            // This filter keeps only HINH_THUC_TIEM_CHUNG 1 shots given in year P_NAM on or before
            // TOI_NGAY, which makes a year-to-date total. It also keeps only children born in year
            // P_NAM-2 or later. The same active flags, the status 2 and the non-null date rules
            // apply as in the IPV queries.
            SqlQuery += " WHERE dt.IS_ACTIVE=" + ((short)0) + " AND l.IS_ACTIVE=" + ((short)0) + "  AND lst.IS_ACTIVE=" + ((short)0) + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL  AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID and lst.HINH_THUC_TIEM_CHUNG = 1" + " and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 2 " + " AND   EXTRACT(year FROM lst.NGAY_TIEM)=:P_NAM " + " AND TRUNC(lst.NGAY_TIEM) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " + "" + " AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= " + BuildQueryWhereLocationsForLichSuTiem(SearchParam);

            SqlQuery += "GROUP BY ";
            SqlQuery += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            SqlQuery += "  ";

            // This ORDER BY applies inside DATA2. The outer row order is not fixed by this query.
            SqlQuery += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // The LEFT JOIN keeps every location, and NVL2 turns missing counts into 0.
            SqlQuery += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";
            // The literal SQL here refers to :P_NAM and :TOI_NGAY. TOI_NGAY must be a DD/MM/YYYY
            // string.
            DynamicParameters Params = new DynamicParameters();
            Params.Add("YEAR1", SearchParam.YEAR);
            Params.Add("YEAR2", SearchParam.YEAR);
            Params.Add("YEAR3", SearchParam.YEAR);
            Params.Add("YEAR4", SearchParam.YEAR);

            Params.Add("TU_NGAY", SearchParam.TU_NGAY);
            Params.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            Params.Add("P_NAM", SearchParam.YEAR);

            if (SearchParam.CAP_ID > 0)
            {
                Params.Add("PARENT_ID", BuildQueryGetParentId(SearchParam));
            }
            if (SearchParam.CAP_ID > 0)
            {
                Params.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // A null commandTimeout leaves Dapper with the provider's default timeout. Buffered
            // mode loads all rows before ToList copies them.
            var lstTCTEVacXinCoBanTheoKhangNguyen = this.Query<TCTEVacXinCoBanTheoKhangNguyen>(SqlQuery, Params, null, true, null, CommandType.Text).ToList();

            // Returns one or more rows per AllLocation row, with any counts that did not match set
            // to zero.
            return lstTCTEVacXinCoBanTheoKhangNguyen;
        }




    }
}

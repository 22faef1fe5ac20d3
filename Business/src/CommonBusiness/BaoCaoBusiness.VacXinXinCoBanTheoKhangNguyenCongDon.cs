/*
 * Builds and runs Oracle SQL that counts completed vaccination doses per location for cumulative
 * reports, one row per location. Each method pairs a list of all locations from
 * BuildQueryAllLocations with a LEFT JOINed subquery DATA2 that groups dose rows by location, so
 * locations with no doses still appear with zeros. The subquery is assembled from shared helper
 * fragments in a fixed order: select columns, FROM joins, WHERE tail, GROUP BY and ORDER BY. Dates
 * and the parent location id are bound as named parameters through Dapper's DynamicParameters
 * before the query runs.
 */
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Model;
using System.Data.OleDb;
using Dapper;
using Business.CommonBusiness.DanhMuc;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Business.CommonBusiness.BaoCao;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    { 

        #region 2                
        /// <summary>
        /// Returns per-location counts for the basic schedule, broken down by antigen id and dose
        /// order (kn.STT), plus OPV counts taken from the dose record itself. Columns aliased as
        /// constant 0 (infant count, IPV, DU_BL and others) are not computed here and always come
        /// back as zero.
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_CongDonByDiaPhuong_02(BaoCaoSearchBO SearchParam)
        {
            // NVL2(x, x, 0) yields x when the joined value is not null and 0 otherwise, which
            // turns the missing DATA2 row of a location without doses into zeros.
            string sqlStr = @" SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,
                        0 AS SO_TRE_DUOI_1_TUOI, 
                        0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS ,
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

            // The outer FROM is the full location list from BuildQueryAllLocations, so the row
            // count follows that helper and not the dose data.
            sqlStr += "FROM (SELECT ";
            sqlStr += BuildQueryAllLocations(SearchParam);
            sqlStr += ") AllLocation ";

            // BuildQuerySelectLocationsForLichSuTiem supplies the leading columns, including the
            // LocationId used in the final ON clause, and its text has to end so that the
            // aggregate list below can follow it directly.
            sqlStr += " LEFT JOIN (SELECT ";
            sqlStr += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Each SUM adds 1 for every joined dose-antigen row that matches an antigen id and a
            // dose order. Because the FROM clause joins one dose to all of its antigen rows, a
            // single dose that carries several antigens is counted once under each of those
            // antigen columns.
            sqlStr += @"  SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.VGBSS_24H       =0
                          THEN 1
                          ELSE 0
                        END) AS VGBSS_TRUOC_24,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.VGBSS_24H       =1
                          THEN 1
                          ELSE 0
                        END) AS VGBSS_SAU_24,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.STT             =1
                          THEN 1
                          ELSE 0
                        END) AS VGB1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.STT             =2
                          THEN 1
                          ELSE 0
                        END) AS VGB2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.STT             =3
                          THEN 1
                          ELSE 0
                        END) AS VGB3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=3
                          AND kn.STT             =4
                          THEN 1
                          ELSE 0
                        END) AS VGB4,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=270
                          AND kn.STT             =1
                          THEN 1
                          ELSE 0
                        END) AS BCG,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=5
                          AND kn.STT             =1
                          THEN 1
                          ELSE 0
                        END) AS BACHHAU1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=5
                          AND kn.STT             =2
                          THEN 1
                          ELSE 0
                        END) AS BACHHAU2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=5
                          AND kn.STT             =3
                          THEN 1
                          ELSE 0
                        END) AS BACHHAU3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=290
                          AND kn.STT             =1
                          THEN 1
                          ELSE 0
                        END) AS HOGA1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=290
                          AND kn.STT             =2
                          THEN 1
                          ELSE 0
                        END) AS HOGA2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=290
                          AND kn.STT             =3
                          THEN 1
                          ELSE 0
                        END) AS HOGA3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=291
                          AND kn.STT             =1
                          THEN 1
                          ELSE 0
                        END) AS UONVAN1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=291
                          AND kn.STT             =2
                          THEN 1
                          ELSE 0
                        END) AS UONVAN2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=291
                          AND kn.STT             =3
                          THEN 1
                          ELSE 0
                        END) AS UONVAN3,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=172
                          AND kn.STT             =1
                          THEN 1
                          ELSE 0
                        END) AS HIB1,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=172
                          AND kn.STT             =2
                          THEN 1
                          ELSE 0
                        END) AS HIB2,
                        SUM (
                        CASE
                          WHEN kn.KHANG_NGUYEN_ID=172
                          AND kn.STT             =3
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

            // Comma joins with no ON clauses; the pairing conditions sit in the WHERE text below,
            // and BuildQueryFromLocationsForLichSuTiem appends the location tables.
            sqlStr += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            sqlStr += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // The alias l used here has to be declared by the FROM text from the location helper.
            // Only doses with TRANG_THAI_MUI_TIEM = 2 and a non-null NGAY_TIEM are counted, along
            // with active rows.
            sqlStr += " WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL  AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID   ";

            // Parameters are matched by name to the :NAME placeholders in the SQL text, so the
            // order of the Add calls does not matter, but every placeholder used must be added.
            DynamicParameters dParam = new DynamicParameters();

            // Only when LOAI_SO_LIEU is 1 is the injection date limited. For any other value
            // NGAY_TIEM has no range and all dates are counted, while TU_NGAY and TOI_NGAY are
            // left unbound.
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                // TRUNC(..., 'year') moves the start back to the first of January, so this is
                // year-to-date. The "+ 1" with "<" keeps doses that carry a time of day on
                // TOI_NGAY.
                sqlStr += @" AND lst.NGAY_TIEM >= TRUNC(To_Date(:TU_NGAY, 'DD/MM/YYYY'),'year') AND lst.NGAY_TIEM <  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1 ";
                dParam.Add("TU_NGAY", SearchParam.TU_NGAY);
                dParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }


            // Birth date runs from NGAYSINH_TU_NGAY up to the end of NGAYSINH_TOI_NGAY. For
            // example, 01/01/2023 to 31/12/2023 keeps births where 01/01/2023 <= NGAY_SINH <
            // 01/01/2024. The text ends with "XA_DANG_KY_ID= ", so the next fragment must supply
            // the right-hand side.
            sqlStr += @" AND dt.NGAY_SINH  >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND dt.NGAY_SINH  < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1  AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";
            dParam.Add("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
            dParam.Add("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);

            // The WHERE fragment, the GROUP BY list and the ORDER BY are appended in this order
            // because each one continues the previous clause.
            sqlStr += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sqlStr += "GROUP BY ";
            sqlStr += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);

            sqlStr += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            // Joining on LocationId ties each aggregated row to its location in the full list.
            // Unmatched locations keep null DATA2 columns, which NVL2 converts to 0.
            sqlStr += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // When CAP_ID is positive, the parent id from BuildQueryGetParentId is bound under
            // both PARENT_ID and PARENTID. For zero or negative CAP_ID neither name is added.
            if (SearchParam.CAP_ID > 0)
            {
                dParam.Add("PARENT_ID", BuildQueryGetParentId(SearchParam));
            }
            if (SearchParam.CAP_ID > 0)
            {
                dParam.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // Runs the assembled text with the bound parameters and maps each result row by column
            // alias onto TCTEVacXinCoBanTheoKhangNguyen, returning the rows as a list.
            return this.Query<TCTEVacXinCoBanTheoKhangNguyen>(sqlStr, dParam).ToList();
        }

        /// <summary>
        /// Counts IPV doses per location for one report year. Each column counts distinct persons,
        /// not doses, by antigen dose order: 1, 2, or above 2.
        /// </summary>
        public List<TCTE_LOAI_IPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_IPV_CongDon(BaoCaoSearchBO SearchParam)
        {
            string sqlStr = @" SELECT AllLocation.TEN_DIA_PHUONG                    AS TEN_DIA_PHUONG,
                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,
                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,
                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";

            // The same outer pattern as the basic report: every location from
            // BuildQueryAllLocations, with IPV counts LEFT JOINed on LocationId.
            sqlStr += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";

            sqlStr += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // COUNT(DISTINCT doi_tuong_2_id) counts a person once per column even when joins yield
            // several rows for them. CASE without ELSE gives null, which COUNT skips, so rows with
            // another STT or duong_dung are ignored.
            sqlStr += @"  count (distinct CASE WHEN lstkn.stt = 1 AND vx.duong_dung = 1 THEN dt.doi_tuong_2_id END) AS IPV1,
                       count (distinct CASE WHEN lstkn.stt = 2 AND vx.duong_dung = 1 THEN dt.doi_tuong_2_id END) AS IPV2,
                       count (distinct CASE WHEN lstkn.stt > 2 AND vx.duong_dung = 1 THEN dt.doi_tuong_2_id END) AS IPV3_PLUS ";

            // LICH_SU_IPV takes part only through the join on LICH_SU_TIEM_ID, so a dose is
            // counted only if it has at least one IPV record.
            sqlStr += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst ,   LICH_SU_TIEM_KHANG_NGUYEN lstkn, LICH_SU_IPV ipv , vacxin_khang_nguyen   vx_kn, vacxin_2 vx";
            sqlStr += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // Birth year must be at least P_NAM - 1 and the birth date no later than TOI_NGAY; the
            // dose must fall in year P_NAM and no later than TOI_NGAY. For example, with P_NAM
            // 2024 and TOI_NGAY 30/06/2024, children born from 01/01/2023 are counted for doses
            // dated 01/01/2024 through 30/06/2024. The antigen is fixed to khang_nguyen_id 2.
            sqlStr += " WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID   AND lstkn.lich_su_tiem_id = lst.lich_su_tiem_id AND lstkn.khang_nguyen_id = vx_kn.khang_nguyen_id AND vx_kn.is_active = 0 AND lst.vacxin_id = vx.vacxin_id AND vx.is_active = 0 AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID" +
                             " and EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1 AND TRUNC(dt.NGAY_SINH) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') AND  EXTRACT(year FROM lst.NGAY_TIEM)=:P_NAM AND TRUNC(lst.NGAY_TIEM) <= TO_DATE(:TOI_NGAY,'DD/MM/YYYY') " +
                             " AND vx_kn.khang_nguyen_id = 2";


            // NVL treats a null NGUNG_THEO_DOI as 0, so only persons whose value is null or 0 are
            // kept.
            sqlStr += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";

            // The location WHERE fragment appended next completes this comparison.
            sqlStr += " AND dt.XA_DANG_KY_ID= ";

            sqlStr += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sqlStr += "GROUP BY ";
            sqlStr += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);

            sqlStr += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            sqlStr += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // The parameter object is created after the SQL is built. That is fine because binding
            // is by name at query time.
            DynamicParameters dParam = new DynamicParameters();

            if (SearchParam.CAP_ID > 0)
            {
                dParam.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            dParam.Add("TU_NGAY", SearchParam.TU_NGAY);
            dParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            // P_NAM takes SearchParam.YEAR, and the SQL uses it both as the dose year and, minus
            // one, as the earliest birth year.
            dParam.Add("P_NAM", SearchParam.YEAR);
            return this.Query<TCTE_LOAI_IPV>(sqlStr, dParam).ToList();
        }


        /// <summary>
        /// An alternative IPV report that counts dose rows by the dose order stored on LICH_SU_IPV,
        /// rather than distinct persons. It uses the same date windows as the basic report, applied
        /// without any LOAI_SO_LIEU condition.
        /// </summary>
        public List<TCTE_LOAI_IPV> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_IPV_CongDon_02(BaoCaoSearchBO SearchParam)
        {
            string sqlStr = @" SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,
                               NVL2(DATA2.IPV1,DATA2.IPV1,0)                     AS IPV1,
                               NVL2(DATA2.IPV2,DATA2.IPV2,0)                     AS IPV2,
                               NVL2(DATA2.IPV3_PLUS,DATA2.IPV3_PLUS,0)           AS IPV3_PLUS ";

            sqlStr += " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";

            sqlStr += " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Each SUM adds 1 per joined row. A dose with two IPV records of order 1 therefore
            // adds 2 to IPV1, and any order of 3 or more goes into IPV3_PLUS.
            sqlStr += @"  SUM (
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

            // Only three dose tables are joined here, with no antigen or vaccine tables, so the
            // counts depend only on LICH_SU_IPV.THU_TU_MUI_TIEM.
            sqlStr += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_IPV ipv ";
            sqlStr += BuildQueryFromLocationsForLichSuTiem(SearchParam);

            // Dose dates run from 1 January of TU_NGAY's year up to the end of TOI_NGAY, and birth
            // dates are filtered by the same inclusive-end pattern as in the basic report. These
            // filters are always applied.
            sqlStr += " WHERE dt.IS_ACTIVE=0 AND l.IS_ACTIVE=0  AND lst.IS_ACTIVE=0  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID  AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=ipv.LICH_SU_TIEM_ID AND  lst.NGAY_TIEM >= TRUNC(To_Date(:TU_NGAY, 'DD/MM/YYYY'),'year') AND lst.NGAY_TIEM <  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') + 1  AND dt.NGAY_SINH >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') "+ 
                             " AND dt.NGAY_SINH < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 "+
                             " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 "+
                             " AND dt.XA_DANG_KY_ID= ";

            sqlStr += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sqlStr += "GROUP BY ";
            sqlStr += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);

            sqlStr += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            sqlStr += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            // All four date placeholders in the WHERE text are bound below, and PARENTID is added
            // only for a positive CAP_ID.
            DynamicParameters dParam = new DynamicParameters();

            if (SearchParam.CAP_ID > 0)
            {
                dParam.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            dParam.Add("TU_NGAY", SearchParam.TU_NGAY);
            dParam.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            dParam.Add("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
            dParam.Add("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            // Returns one TCTE_LOAI_IPV per row of the location list, with zeros where a location
            // had no matching IPV doses.
            return this.Query<TCTE_LOAI_IPV>(sqlStr, dParam).ToList();
        }
        #endregion               
    }
}

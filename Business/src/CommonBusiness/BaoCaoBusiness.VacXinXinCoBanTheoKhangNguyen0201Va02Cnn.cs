/*
 * Builds and runs two Oracle SQL aggregate queries that count given doses per location for a
 * vaccination report, returning one TCTEVacXinCoBanTheoKhangNguyen row per location. Each method
 * joins fixed column text with location fragments from the BuildQuery helpers and its own filters.
 * It then left-joins the per-location counts (DATA2) onto the full location list (AllLocation), so
 * a location with no doses still appears, with zeros. Filter values are passed as Dapper bind
 * parameters, while the location pieces are spliced in as text. After its query returns, the first
 * method replaces each row's BCG count with the result of a separate per-location call.
 */
namespace Business.CommonBusiness
{
    using AutoMapper;
    using DAL.Mongo;
    using Dapper;
    using Hl7.Fhir.Model;
    using Model;
    using Model.TCMR;
    using Newtonsoft.Json;
    using NPOI.SS.Formula.Functions;
    using Payment.Utility;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Web.WebSockets;
    using global::Business.CommonBusiness.BaoCao;

    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Counts doses per location for the 0201 report. The SQL is built in a fixed order: select
        /// list, AllLocation, inner select, FROM, WHERE, GROUP BY, ORDER BY, then the join. Each
        /// helper's output lands in the clause it is appended to. Most counts are SUMs of 1/0 CASE
        /// flags over joined LICH_SU_TIEM_KHANG_NGUYEN rows, so each matching row adds one to one
        /// column.
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao0201_VacXinXinCoBanTheoKhangNguyen(Model.TCMR.TCMR_TYPE cnn,
            BaoCaoSearchBO SearchParam)
        {

            // NVL2(x, x, 0) gives x when it is not null and 0 otherwise. A location with no
            // matching doses has no DATA2 row, so after the LEFT JOIN every DATA2 column is null
            // for it. Columns written as a constant 0, such as SO_TRE_DUOI_1_TUOI or IPV1, are not
            // computed here and always come back as zero.
            string sqlString = @" SELECT AllLocation.LocationId AS DIA_PHUONG_ID,
                                AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,
                              0                                                 AS SO_TRE_DUOI_1_TUOI,
                              0                                                 AS SO_TCDD ,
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

                              NVL2(DATA2.HIB1,DATA2.HIB1,0)                     AS HIB1,
                              NVL2(DATA2.HIB2,DATA2.HIB2,0)                     AS HIB2,
                              NVL2(DATA2.HIB3,DATA2.HIB3,0)                     AS HIB3,
                             
                              NVL2(DATA2.SOI,DATA2.SOI,0)                       AS SOI ";
            // AllLocation is the outer side of the join, so the number of returned rows follows
            // the locations from BuildQueryAllLocations, not the number of doses found.
            sqlString = sqlString + " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            // The inner SELECT opens here and stays open until ') DATA2' is appended after the
            // GROUP BY and ORDER BY fragments. The SUM columns below follow the helper's select
            // items directly.
            sqlString = sqlString + " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // The VGB columns split KHANG_NGUYEN_ID = 3 rows by STT. VGB4 uses STT >= 4, so rows
            // with STT 4 and 5 both land in VGB4. The two VGBSS columns count only STT = 1 rows
            // and differ by VGBSS_24H. For example, a row with STT 1 and VGBSS_24H 0 adds one to
            // both VGB1 and VGBSS_TRUOC_24.
            sqlString +=
                @"    SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                   and kn.STT = 1
                   and  kn.vgbss_24h = 0
                THEN 1
                ELSE 0
            END) AS vgbss_truoc_24,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                    and kn.STT = 1
                   and  kn.vgbss_24h = 1
                   THEN 1
                ELSE 0
            END) AS vgbss_sau_24,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                     AND kn.stt = 1 
                     THEN 1
                ELSE 0
            END) AS vgb1,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                     AND kn.stt = 2
                  THEN 1
                ELSE 0
            END) AS vgb2,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                     AND kn.stt = 3
                    THEN 1
                ELSE 0
            END) AS vgb3,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 3
                     AND kn.stt >= 4
                  THEN 1
                ELSE 0
            END) AS vgb4,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 270 
                     AND kn.stt = 1 
                     THEN 1
                ELSE 0
            END) AS bcg,-- BCG: lao
            SUM(CASE
                WHEN kn.khang_nguyen_id = 5 
                     AND kn.stt = 1
                 THEN 1
                ELSE 0
            END) AS bachhau1, --DPT1
            SUM(CASE
                WHEN kn.khang_nguyen_id = 5
                     AND kn.stt = 2
                THEN 1
                ELSE 0
            END) AS bachhau2,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 5
                     AND kn.stt = 3
                THEN 1
                ELSE 0
            END) AS bachhau3,
        
            SUM(CASE
                WHEN kn.khang_nguyen_id = 172
                     AND kn.stt = 1
                THEN 1
                ELSE 0
            END) AS hib1,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 172
                     AND kn.stt = 2
                THEN 1
                ELSE 0
            END) AS hib2,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 172
                     AND kn.stt = 3
                THEN 1
                ELSE 0
            END) AS hib3,
            COUNT(DISTINCT CASE
                WHEN lst.vacxin_id = 4
                     AND lst.thu_tu_mui_tiem = 1 THEN lst.lich_su_tiem_id
                ELSE NULL
            END) AS opv1,
            COUNT(DISTINCT CASE
                WHEN lst.vacxin_id = 4
                     AND lst.thu_tu_mui_tiem = 2 THEN lst.lich_su_tiem_id
                ELSE NULL
            END) AS opv2,
            COUNT(DISTINCT CASE
                WHEN lst.vacxin_id = 4
                     AND lst.thu_tu_mui_tiem >= 3 THEN lst.lich_su_tiem_id
                ELSE NULL
            END) AS opv3,
            SUM(CASE
                WHEN kn.khang_nguyen_id = 8
                     AND kn.stt = 1 THEN 1
                ELSE 0
            END) AS soi";
            
            // These three tables are comma-joined, with the join conditions in the WHERE text. A
            // LICH_SU_TIEM_2 row therefore appears once per matching LICH_SU_TIEM_KHANG_NGUYEN
            // row. That is why the OPV columns use COUNT(DISTINCT LICH_SU_TIEM_ID): a shot linked
            // to three antigen rows counts once there, where a SUM would count it three times.
            sqlString += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            // The location FROM fragment is appended before WHERE so that the conditions, grouping
            // and ordering that follow can refer to its tables.
            sqlString += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // (short)0 is concatenated as the literal text 0, so IS_ACTIVE is compared to a
            // constant, not a bind parameter. Only rows with TRANG_THAI_MUI_TIEM = 2, a non-null
            // NGAY_TIEM and HINH_THUC_TIEM_CHUNG = 1 are counted. TRUNC drops the time of day, so
            // a shot at any hour on TOI_NGAY is inside the range. A null NGUNG_THEO_DOI is treated
            // as 0. With P_NAM = N, children born in year N-2 or later are kept; one born in N-3
            // is left out.
            sqlString += " WHERE dt.IS_ACTIVE=" + (short)0 + " AND l.IS_ACTIVE=" + (short)0 + "  AND lst.IS_ACTIVE=" + (short)0 +
                         "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID " +
                         " AND kn.doi_tuong_id = lst.doi_tuong_id "+
                         " AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID " +                          
                         "and lst.HINH_THUC_TIEM_CHUNG = 1"
                         + " AND  (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) " +
                         " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 " +
                         " AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 2 " +
                         " AND dt.XA_DANG_KY_ID= ";

            // The text so far ends with 'XA_DANG_KY_ID= ', so this fragment becomes the right-hand
            // side of that comparison.
            sqlString += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            // The GROUP BY fragment gives DATA2 one row per location key. The ORDER BY fragment
            // sits inside the subquery, so by itself it does not fix the order of the outer rows.
            sqlString += "GROUP BY ";
            sqlString += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sqlString += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            // The join key is LocationId on both sides, so the inner select must expose a column
            // with that name. AllLocation rows with no match get nulls, which the NVL2 columns
            // turn into 0.
            sqlString += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            DynamicParameters param = new DynamicParameters();
            // PARENTID is bound only when CAP_ID is positive. With CAP_ID of 0 or below, the
            // command carries no PARENTID parameter.
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }
            // The SQL parses TU_NGAY and TOI_NGAY with TO_DATE and the 'DD/MM/YYYY' mask.
            param.Add("TU_NGAY", SearchParam.TU_NGAY);
            param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            param.Add("P_NAM", SearchParam.YEAR);

            // Runs the text command on the connection chosen by cnn.NIIS_VALUE. ToList
            // materializes every row before the BCG loop below touches them.
            var model = this.Query<TCTEVacXinCoBanTheoKhangNguyen>(sqlString, cnn.NIIS_VALUE, param, commandType: System.Data.CommandType.Text).ToList();
            
            // The BCG count from the SQL is overwritten on every row by
            // LayDanhSachTiemChungLaoTheoDiaBan, called with that row's DIA_PHUONG_ID and 270. The
            // call runs once per row, so 40 locations mean 40 calls after the main query. This
            // loop depends on the DIA_PHUONG_ID column selected above.
            model.ForEach(tt =>
            {               
                tt.BCG = LayDanhSachTiemChungLaoTheoDiaBan(SearchParam, tt.DIA_PHUONG_ID, 270);
            });

            return model;
        }

        /// <summary>
        /// Builds the variant report. Its date and birth filters depend on LOAI_SO_LIEU and
        /// LOAI_BAO_CAO. It adds the HOGA and UONVAN columns and returns no DIA_PHUONG_ID column.
        /// Any query failure, including the 20-second timeout, is written to the console and rethrown.
        /// </summary>
        public List<TCTEVacXinCoBanTheoKhangNguyen> LayDuLieuBaoCao_VacXinXinCoBanTheoKhangNguyen_02(Model.TCMR.TCMR_TYPE cnn,
            BaoCaoSearchBO SearchParam)
        {
            // Uses the same NVL2 pattern as the 0201 query. SO_TIEM_DU_8MUI is an extra
            // constant-zero column here, and the HOGA and UONVAN columns are filled from
            // KHANG_NGUYEN_ID 290 and 291.
            string sqlString = @" SELECT AllLocation.TEN_DIA_PHUONG                   AS TEN_DIA_PHUONG,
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
            sqlString = sqlString + " FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";
            sqlString = sqlString + " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // Unlike the 0201 query, the VGBSS columns here count KHANG_NGUYEN_ID = 3 rows of any
            // STT. So a row with STT 2 and VGBSS_24H 1 adds one to VGBSS_SAU_24 and to VGB2. VGB4
            // matches only STT = 4, so an STT 5 row falls in no VGB column. OPV again uses
            // COUNT(DISTINCT LICH_SU_TIEM_ID), with THU_TU_MUI_TIEM 3 and above going to OPV3.
            sqlString += @"  SUM (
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
            sqlString += " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn ";
            sqlString += BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Compared with the 0201 query, there is no HINH_THUC_TIEM_CHUNG filter here. The two
            // dose tables are also matched only through LICH_SU_TIEM_ID. The text ends on a
            // complete condition, so each optional filter below can start with AND.
            sqlString += " WHERE dt.IS_ACTIVE=" + (short)0 + " AND l.IS_ACTIVE=" + (short)0 + "  AND lst.IS_ACTIVE=" + (short)0
                         + "  AND lst.TRANG_THAI_MUI_TIEM = 2 AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID " 
                         + " AND lst.NGAY_TIEM IS NOT NULL AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID  ";
            // The parameter bag is created before the optional filters because each branch binds
            // only the names its own SQL text uses.
            DynamicParameters param = new DynamicParameters();
            // When LOAI_SO_LIEU is not 1, no shot-date range is applied, so doses of any date are
            // counted and TU_NGAY and TOI_NGAY are not bound.
            if(SearchParam.LOAI_SO_LIEU == 1) // ngay tiem
            {
                sqlString += " AND (TRUNC(lst.NGAY_TIEM) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) ";
                param.Add("TU_NGAY", SearchParam.TU_NGAY);
                param.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            }
            // In this branch the birth filter is by date, not year. The upper bound is
            // TO_DATE(...) + 1 with <, so a birth at any time on NGAYSINH_TOI_NGAY is kept, and
            // one at midnight the next day is not.
            if (SearchParam.LOAI_BAO_CAO == 1) // tong hop theo ngay sinh
            {
                sqlString += @" AND dt.NGAY_SINH  >= TO_DATE(:P_NGAYSINH_TU_NGAY, 'dd/MM/yyyy') AND dt.NGAY_SINH  < TO_DATE(:P_NGAYSINH_TOI_NGAY, 'dd/MM/yyyy') + 1 ";
                param.Add("P_NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                param.Add("P_NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            else // tong hop theo nam
            {
                // With P_NAM = N, births in year N-1 or later are kept, one year narrower than the
                // N-2 cutoff of the 0201 query. P_NAM is bound only in this branch.
                sqlString += @" AND EXTRACT (YEAR FROM dt.NGAY_SINH) >= :P_NAM - 1  ";
                param.Add("P_NAM", SearchParam.YEAR);   
            }
            
            // The location filter is appended after the optional filters. The text ends with
            // XA_DANG_KY_ID=, so the next fragment becomes its right-hand side.
            sqlString += " AND NVL(dt.NGUNG_THEO_DOI,0) = 0  AND dt.XA_DANG_KY_ID= ";            
            sqlString += BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            sqlString += "GROUP BY ";
            sqlString += BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            sqlString += BuildQueryOrderByLocationsForLichSuTiem(SearchParam);
            sqlString += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";

            
            // PARENTID is bound only when CAP_ID is positive, as in the 0201 query. Binding it
            // after the SQL is complete is fine, since Dapper matches parameters by name.
            if (SearchParam.CAP_ID > 0)
            {
                param.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // The list is created first and is then filled by the query below.
            var model = new List<TCTEVacXinCoBanTheoKhangNguyen>();
            try
            {
                // The command timeout is 20 seconds. Any exception, not only a timeout, is caught
                // below, written to the console and rethrown to the caller.
                model = this.Query<TCTEVacXinCoBanTheoKhangNguyen>(sqlString, cnn.NIIS_VALUE, param, commandTimeout: 20, commandType: System.Data.CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // The error is written to the console and then passed on to the caller, so a
                // failure is not mistaken for a report with no data.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // A throw with no operand rethrows the same exception with its original stack
                // trace.
                throw;
            }
            
            // This line is reached only when the query succeeds. Unlike the 0201 method, no
            // per-row BCG replacement is done here, so BCG is the count the SQL returned.
            return model;
        }
    }
}

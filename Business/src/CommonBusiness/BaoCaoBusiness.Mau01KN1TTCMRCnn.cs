/*
 * Builds data for the 01/KNTTCMR report sections. One private method builds a NEST query over
 * GIAODICHCAPPHAT transactions, filtered by a date range, the active flag and an optional
 * warehouse. Three public methods build Oracle SQL text and run it with Dapper parameters. Each
 * SQL method lists every location from BuildQueryAllLocations, left-joins a per-location aggregate
 * subquery and turns missing counts into 0. The shared location fragments are appended in a fixed
 * order: select, from, where, group by, then order by.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DAL;
using System.Linq;
using System.Text.RegularExpressions;
using Nest;
using Model;
using System.Web;
using Newtonsoft.Json;
using Business.CommonBusiness.Elasticsearch;
using Dapper;
using log4net;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : Business.GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        #region Built query trang cấp phát
        /// <summary>
        /// Returns a NEST filter that combines a date window on NGAY_GIAO_DICH, IS_ACTIVE matching
        /// 0 and, when KHO_ID is non-zero, a filter on transaction type and warehouse.
        /// </summary>
        private QueryContainer BuildQueryContainerAdvancedCapPhat(QueryContainerDescriptor<GIAODICHCAPPHAT> query
                                                    , string TU_NGAY
                                                    , string TOI_NGAY
                                                    , int KHO_ID
                                                    , bool BaoCaoPN = false)
        {
            // Moves the upper bound to the last millisecond of the given day, so a TOI_NGAY of day
            // D covers D up to 23:59:59.999. DateTime.Parse reads both strings with the current
            // culture and throws on bad input.
            DateTime toiNgay = DateTime.Parse(TOI_NGAY).AddDays(1).AddMilliseconds(-1);
            DateTime tuNgay = DateTime.Parse(TU_NGAY);

            // Starts as null. NEST's && treats a null container as absent, so the first
            // combination below yields just the lower date bound.
            QueryContainer queryContainer = null;


            //ngay giao dich tu
            queryContainer = queryContainer && query
                .DateRange(m => m
                    .Field(f => f.NGAY_GIAO_DICH)
                    .GreaterThanOrEquals(tuNgay)
                );

            //ngay giao dich den
            queryContainer = queryContainer && query
                .DateRange(m => m
                    .Field(f => f.NGAY_GIAO_DICH)
                    .LessThanOrEquals(toiNgay)
                );

            // Only transactions whose IS_ACTIVE matches "0" are kept.
            queryContainer = queryContainer && query
                .Match(m => m
                    .Field(f => f.IS_ACTIVE)
                    .Query("0")
                );
            // A KHO_ID of 0 means no warehouse filter is added.
            if (KHO_ID != 0)
            {
                // Base case: transaction type 4, the outgoing transfer in the inline code list.
                QueryContainer queryContainerLoaiGiaoDich = query
                    .Match(m => m
                        .Field(f => f.LOAI_GIAO_DICH)
                        .Query("4")//0: nhập điều chuyển, 1: nhập hàng , 2: nhập khác, 3: xuất khác, 4: xuất điều chuyển, 5: xuất huỷ
                    );
                // Narrows type 4 to transfers whose source warehouse KHO_XUAT_ID is the requested
                // one.
                queryContainerLoaiGiaoDich = queryContainerLoaiGiaoDich
                    && (query
                        .Match(m => m
                            .Field(f => f.KHO_XUAT_ID)
                            .Query(KHO_ID.ToString())//0: nhập điều chuyển, 1: nhập hàng , 2: nhập khác, 3: xuất khác, 4: xuất điều chuyển, 5: xuất huỷ
                    ));
                // With BaoCaoPN the filter becomes KHO_NHAP_ID = KHO_ID AND (type 3 OR (type 4 AND
                // KHO_XUAT_ID = KHO_ID)). The KHO_NHAP_ID condition applies to both alternatives.
                if (BaoCaoPN == true)
                {
                    // Widens the filter to type 3 OR the type-4 transfer condition built above.
                    queryContainerLoaiGiaoDich = query
                        .Match(m => m
                            .Field(f => f.LOAI_GIAO_DICH)
                            .Query("3")//0: nhập điều chuyển, 1: nhập hàng , 2: nhập khác, 3: xuất khác, 4: xuất điều chuyển, 5: xuất huỷ
                        )
                        || queryContainerLoaiGiaoDich;
                    // Wraps the whole alternative so it also requires KHO_NHAP_ID to equal KHO_ID.
                    queryContainerLoaiGiaoDich = query
                        .Match(m => m
                            .Field(f => f.KHO_NHAP_ID)
                            .Query(KHO_ID.ToString())//0: nhập điều chuyển, 1: nhập hàng , 2: nhập khác, 3: xuất khác, 4: xuất điều chuyển, 5: xuất huỷ
                        )
                        && queryContainerLoaiGiaoDich;
                }
                // The warehouse clause is ANDed onto the date and active filters.
                queryContainer = queryContainer && queryContainerLoaiGiaoDich;
            }
            return queryContainer;
        }
        #endregion

        #region 01 - Báo cáo 01/KNTTCMR - Tiem dung cu

        /// <summary>
        /// For each location, SO_TCDD sums rows with TIEM_CHUNG_DAY_DU = 1, and SO_TIEM_DU_8MUI
        /// counts every matching DOI_TUONG_2 row. Rows must have a full-vaccination date inside the
        /// search window.
        /// </summary>
        public List<TCTETCDD> LayDuLieuBaoCao_01KN1TTCMR_TCDD(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            // NVL2(x, x, 0) gives 0 for locations that have no row in the joined aggregate.
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG, NVL2(DATA2.SO_TCDD,DATA2.SO_TCDD,0) AS SO_TCDD,NVL2(DATA2.SO_TIEM_DU_8MUI,DATA2.SO_TIEM_DU_8MUI,0) AS SO_TIEM_DU_8MUI ";
            query += "FROM (SELECT ";
            query = query + BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";

            query = query + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " SUM (CASE WHEN c.TIEM_CHUNG_DAY_DU=1 THEN 1 ELSE 0 END) AS SO_TCDD,  COUNT (c.DOI_TUONG_2_ID) AS SO_TIEM_DU_8MUI ";
            query += " FROM DOI_TUONG_2 c ";

            query = query + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // TRUNC drops the time part so that BETWEEN includes the whole end day. The year
            // filter admits births in YEAR-1 or later; for example, YEAR N keeps people born in
            // N-1 or N. The text ends with "XA_DANG_KY_ID=", so the where fragment appended next
            // must supply the right-hand side.
            query = query + " WHERE l.IS_ACTIVE="
                    + (short)ActiveType.Hoatdong + "  AND c.IS_ACTIVE=" + (short)ActiveType.Hoatdong
                    + "  AND c.NGAY_TIEM_CHUNG_DAY_DU IS NOT NULL AND  (TRUNC(c.NGAY_TIEM_CHUNG_DAY_DU) BETWEEN TO_DATE(:TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:TOI_NGAY,'DD/MM/YYYY') ) and EXTRACT (YEAR FROM c.NGAY_SINH) >= :P_NAM - 1 " +
                    "  AND NVL(c.NGUNG_THEO_DOI,0) = 0 " +
                    " AND c.XA_DANG_KY_ID= ";


            query = query + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";

            query = query + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query = query + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


            var parameters = new DynamicParameters();
            // PARENTID is bound only for a positive CAP_ID.
            if (SearchParam.CAP_ID > 0)
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));

            // Both dates are strings that the SQL parses with the DD/MM/YYYY format.
            parameters.Add("TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            parameters.Add("P_NAM", SearchParam.YEAR);
            // Runs the query against the connection named by cnn.NIIS_VALUE and materialises the
            // rows into a list.
            return Query<TCTETCDD>(query, cnn.NIIS_VALUE, parameters, commandType: CommandType.Text).ToList();
        }

        #endregion

        #region 02 - Báo cáo 01/KNTTCMR - Doi Tuong Dang Tiem
        
        /// <summary>
        /// Returns one row per location with SO_TRE_DUOI_1T. BAO_CAO_ID, XA_ID and CO_SO_ID are
        /// constant zeros, and NAM is YEAR written directly into the SQL text.
        /// </summary>
        public List<BaoCaoSoDoiTuongBO> LayDuLieuBaoCao_01KN1TTCMR_SoDoiTuong(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_CO_SO, 0 AS BAO_CAO_ID,  0 AS XA_ID , 0 AS CO_SO_ID, " + SearchParam.YEAR.ToString() + " AS NAM, NVL2(DATA2.SO_TRE_DUOI_1T,DATA2.SO_TRE_DUOI_1T,0) AS SO_TRE_DUOI_1T ";
            query += " FROM (SELECT ";
            query = query + BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";

            query += BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            // If the database's current year equals YEAR, this counts births in YEAR-1. Otherwise
            // it counts births in YEAR. The four placeholders have distinct names and are all
            // bound to YEAR further down.
            query += "  SUM (CASE WHEN EXTRACT (YEAR FROM sysdate) = :P_NAM1 AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM2 - 1 THEN 1 " +
                     " WHEN EXTRACT (YEAR FROM sysdate) != :P_NAM3 AND EXTRACT (YEAR FROM sdt.NGAY_SINH) = :P_NAM4 THEN 1 ELSE 0 END) AS SO_TRE_DUOI_1T ";
            query += " FROM DOI_TUONG_2 sdt, COSOTIEMCHUNG cs ";

            query = query + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // Links each person to their facility through CO_SO_ID and keeps only facilities whose
            // IS_ACTIVE is 0. Grouping is by the facility's XA_ID, while the previous report
            // groups by XA_DANG_KY_ID.
            query = query + " WHERE sdt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND l.IS_ACTIVE="
                    + (short)ActiveType.Hoatdong + "  AND sdt.IS_ACTIVE = " + (short)ActiveType.Hoatdong
                    + " AND NVL(sdt.NGUNG_THEO_DOI,0) = 0 " +
                    " AND cs.XA_ID  = ";
            query = query + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";

            query = query + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query = query + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";


            var parameters = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));

            parameters.Add("P_NAM1", SearchParam.YEAR);
            parameters.Add("P_NAM2", SearchParam.YEAR);
            parameters.Add("P_NAM3", SearchParam.YEAR);
            parameters.Add("P_NAM4", SearchParam.YEAR);
            return Query<BaoCaoSoDoiTuongBO>(query, cnn.NIIS_VALUE, parameters, commandType: CommandType.Text).ToList();
        }
        #endregion

        #region 03 - Báo cáo 01/KNTTCMR - BVUVSS

        /// <summary>
        /// Counts, per location, the people flagged TRE_DUOC_BAO_VE_UVSS = 1 who were born in the
        /// report year.
        /// </summary>
        public List<TCTEBVUVSS> LayDuLieuBaoCao_01KN1TTCMR_BVUVSS(Model.TCMR.TCMR_TYPE cnn, BaoCaoSearchBO SearchParam)
        {
            string query = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,  NVL2(DATA2.SO_TRE_DUOC_BAO_VE_UVSS,DATA2.SO_TRE_DUOC_BAO_VE_UVSS,0) AS SO_TRE_DUOC_BAO_VE_UVSS  ";
            query += "FROM (SELECT ";
            query = query + BuildQueryAllLocations(SearchParam);
            query += ") AllLocation ";
            query += " LEFT JOIN (SELECT ";
            query = query + BuildQuerySelectLocationsForLichSuTiem(SearchParam);
            query += " COUNT (dt.DOI_TUONG_2_ID) AS SO_TRE_DUOC_BAO_VE_UVSS  FROM DOI_TUONG_2 dt , COSOTIEMCHUNG cs ";

            query = query + BuildQueryFromLocationsForLichSuTiem(SearchParam);
            // The birth range is half-open, running from 01/01/Year_1 inclusive to 01/01/Year_2
            // exclusive. With YEAR N, Year_2 is N+1, so the range covers exactly year N.
            query = query + " WHERE dt.CO_SO_ID = cs.COSO_ID and cs.IS_ACTIVE = 0 AND dt.IS_ACTIVE="
                    + (short)ActiveType.Hoatdong + " AND dt.TRE_DUOC_BAO_VE_UVSS=1 " +
                    " AND dt.NGAY_SINH  >= TO_DATE('01/01/' || :Year_1, 'dd/MM/yyyy') AND dt.NGAY_SINH  < TO_DATE('01/01/' || :Year_2, 'dd/MM/yyyy') " +
                     " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 " +
                     " AND cs.XA_ID = ";
            query = query + BuildQueryWhereLocationsForLichSuTiem(SearchParam);
            query += "GROUP BY ";

            query = query + BuildQueryGroupByLocationsForLichSuTiem(SearchParam);
            query = query + BuildQueryOrderByLocationsForLichSuTiem(SearchParam);

            query += ") DATA2  ON DATA2.LocationId=AllLocation.LocationId ";



            var parameters = new DynamicParameters();
            if (SearchParam.CAP_ID > 0)
                parameters.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            parameters.Add("Year_1", SearchParam.YEAR);
            parameters.Add("Year_2", SearchParam.YEAR + 1);
            return Query<TCTEBVUVSS>(query, cnn.NIIS_VALUE, parameters, commandType: CommandType.Text).ToList();
        }

        #endregion
    }


}

/*
 * Builds and runs one Oracle query for the 03_TTTCTE_01 report, which counts, per location,
 * children under one year old and doses given by vaccine and dose order within a year. The public
 * method assembles the SQL text from the private builders, and every builder branches on the same
 * two inputs. LOAI_SO_LIEU 1 groups doses by the child's registered commune, and any other value
 * groups them by vaccination facility. CAP_ID 0 to 4 picks the location tables and the level that
 * is grouped on. A full location list (AllLocation) is left-joined to aggregated dose counts
 * (DATA2) on LocationId, so locations with no doses still appear. The builders share the table
 * aliases l, x, h, m, t and cs, and the bind names :PARENTID and :COSO_ID they emit must match the
 * parameters the public method adds.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Dapper;
using System.Data;
using Business.CommonBusiness.BaoCao;
using Business.CommonHelper;
using AutoMapper;
using Newtonsoft.Json;
using System.Net.Http;
using System.Dynamic;
using System.Net;
using static System.Net.WebRequestMethods;
using System.Net.NetworkInformation;
using System.Reflection.Emit;
using Hl7.Fhir.Model;
#endregion

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>

    {
        #region 03_TTTCTE_01
        /// <summary>
        /// Lấy danh sách báo cáo 03_TTTCTE_01 (THEO ĐỊA PHƯƠNG)
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<TCTEVXCBMoRongMau03TTTCTE01> LayDuLieuBaoCao_03TTTCTE01_CongDonByDiaPhuong(BaoCaoSearchBO SearchParam)
        {
            // args is passed by ref into BuildQueryAllLocations_03TTTCTE01, which adds the
            // facility-type list parameters to it, so args must exist before the SQL is assembled.
            var args = new DynamicParameters();
            // The scalar subquery counts children for each AllLocation row by joining through the
            // same location tables as the dose query and matching the level column to
            // AllLocation.LocationId. The YEAR1 to YEAR4 test picks the birth year: when the
            // report year equals the current year, children born the year before are counted;
            // otherwise children born in the report year are counted. DATA2 sums doses given in
            // YEAR5, on or before TOI_NGAY, and at most 730 days after birth. Rows whose
            // NGUNG_THEO_DOI is null count as 0.
            string sql = "SELECT AllLocation.TEN_DIA_PHUONG AS TEN_DIA_PHUONG,"
             + "  (SELECT COUNT(*) FROM DOI_TUONG_2 dt2 "
             + BuildQueryFromLocationsForLichSuTiem_03TTTCTE01(SearchParam)
             + "  WHERE dt2.IS_ACTIVE=" + 0
             + " AND l.IS_ACTIVE=" + 0
             + "  AND dt2.XA_DANG_KY_ID                      = " + BuildQueryWhereLocationsForLichSuTiem_03TTTCTE01(SearchParam)
             + " AND " + BuildQueryLocationIdColumn_03TTTCTE01(SearchParam) + " = AllLocation.LocationId "
             + "  AND ((EXTRACT (YEAR FROM sysdate) = :YEAR1 AND EXTRACT(YEAR FROM dt2.NGAY_SINH) = :YEAR2 - 1)"
             + "   OR (EXTRACT (YEAR FROM sysDATE) != :YEAR3 AND EXTRACT(YEAR FROM dt2.NGAY_SINH) = :YEAR4))"
             + "   ) AS SO_TRE_DUOI_1_TUOI,"
             + "  0 AS SO_TCDD , 0 AS SO_TIEM_DU_8MUI, 0 AS SO_TRE_DUOC_BAO_VE_UVSS , "
             + BuildQuerySelectData03TTTCTE01FromJoin() + "FROM (SELECT " + BuildQueryAllLocations_03TTTCTE01(SearchParam, ref args) + ") AllLocation "
             + " LEFT JOIN (SELECT " + BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01(SearchParam)
             + BuildQuerySelectData03TTTCTE01FromTable()
             + " FROM DOI_TUONG_2 dt, LICH_SU_TIEM_2 lst, LICH_SU_TIEM_KHANG_NGUYEN kn "+ BuildQueryFromLocationsForLichSuTiem_03TTTCTE01(SearchParam)
             + " WHERE dt.IS_ACTIVE=" + 0
             + " AND l.IS_ACTIVE=" + 0
             + "  AND lst.IS_ACTIVE=" + 0
             + "  AND lst.TRANG_THAI_MUI_TIEM = 2"
             + " AND dt.DOI_TUONG_2_ID=lst.DOI_TUONG_ID "
             + " AND lst.NGAY_TIEM IS NOT NULL "
             + " AND lst.LICH_SU_TIEM_ID=kn.LICH_SU_TIEM_ID"
             + " AND   EXTRACT(year FROM lst.NGAY_TIEM)=:YEAR5 "
             + " AND TRUNC(lst.NGAY_TIEM) <=  TO_DATE(:TOI_NGAY,'DD/MM/YYYY') "
             + " AND TRUNC(lst.NGAY_TIEM) - TRUNC(dt.NGAY_SINH)  <= 365 * 2 " 
             + " AND NVL(dt.NGUNG_THEO_DOI,0) = 0 ";
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                sql += " AND dt.XA_DANG_KY_ID= "; //bao cao theo dia chi dang ky
            }
            else
            {
                sql += " AND lst.CO_SO_ID= "; //bao cao theo noi tiem
            }
            // The text returned here starts with the right-hand side of the equality opened just
            // above (x.XA_ID, l.XA_ID or cs.COSO_ID) and then adds its join conditions, so it must
            // come immediately after that line.
            sql += BuildQueryWhereLocationsForLichSuTiem_03TTTCTE01(SearchParam);
            // GROUP BY must list every non-aggregated column chosen by
            // BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01, so a column added there must also
            // be added to the group-by builder. The alias DATA2 and its LocationId are the names
            // used by the NVL2 columns and by the ON clause.
            sql += "GROUP BY " + BuildQueryGroupByAllLocations_03TTTCTE01(SearchParam)
            + BuildQueryOrderByLocationsForLichSuTiem_03TTTCTE01(SearchParam)
            + ") DATA2  "
            + "ON DATA2.LocationId=AllLocation.LocationId ";
            // Facility mode binds :COSO_ID when one facility is chosen (CO_SO_ID above -1), which
            // the WHERE builder tests the same way. It also binds it at CAP_ID 4, where the
            // AllLocation list itself filters on :COSO_ID.
            if (SearchParam.LOAI_SO_LIEU == 0 && (SearchParam.CO_SO_ID > -1 || SearchParam.CAP_ID == 4))
            {
                args.Add("COSO_ID", SearchParam.CO_SO_ID);
            }
            //PARENTID
            if (SearchParam.CAP_ID > 0)
            {
                // CAP_ID 0 emits no :PARENTID, and facility mode at CAP_ID 4 filters by :COSO_ID
                // instead, so the parameter is skipped in those cases. Every other combination
                // references :PARENTID in the SQL.
                if (SearchParam.LOAI_SO_LIEU != 0 || SearchParam.CAP_ID != 4)
                    args.Add("PARENTID", BuildQueryGetParentId(SearchParam));
            }

            // Each occurrence of the year has its own bind name, and all of them are set to the
            // report year. YEAR2 is used in the SQL as YEAR2 - 1 to reach the previous birth year.
            args.Add("YEAR1", SearchParam.YEAR);
            args.Add("YEAR2", SearchParam.YEAR);
            args.Add("YEAR3", SearchParam.YEAR);
            args.Add("YEAR4", SearchParam.YEAR);
            args.Add("YEAR5", SearchParam.YEAR);
            // The SQL converts TOI_NGAY with TO_DATE and the DD/MM/YYYY mask, so its value must
            // match that format.
            args.Add("TOI_NGAY", SearchParam.TOI_NGAY);
            return Query<TCTEVXCBMoRongMau03TTTCTE01>(sql, args, commandType: System.Data.CommandType.Text).ToList();
        }
        private String BuildQuerySelectData03TTTCTE01FromJoin()
        {
            // NVL2(x, x, 0) yields x when it is not null and 0 otherwise, so a location with no
            // matching DATA2 row from the LEFT JOIN reports zeros instead of nulls. Each alias
            // here must match a SUM alias in BuildQuerySelectData03TTTCTE01FromTable.
            String sql = " NVL2(DATA2.VGBSS_TRUOC_24,DATA2.VGBSS_TRUOC_24,0) AS VGBSS_TRUOC_24,"
            + "NVL2(DATA2.VGBSS_SAU_24,DATA2.VGBSS_SAU_24,0) AS VGBSS_SAU_24,"
            + "NVL2(DATA2.BCG,DATA2.BCG,0) AS BCG,"
            + "NVL2(DATA2.QUINVAXEM1,DATA2.QUINVAXEM1,0) AS QUINVAXEM1,"
            + "NVL2(DATA2.QUINVAXEM2,DATA2.QUINVAXEM2,0) AS QUINVAXEM2,"
            + "NVL2(DATA2.QUINVAXEM3,DATA2.QUINVAXEM3,0) AS QUINVAXEM3,"
            + "NVL2(DATA2.BOPV1,DATA2.BOPV1,0) AS BOPV1,"
            + "NVL2(DATA2.BOPV2,DATA2.BOPV2,0) AS BOPV2,"
            + "NVL2(DATA2.BOPV3,DATA2.BOPV3,0) AS BOPV3,"
            + "NVL2(DATA2.IPV,DATA2.IPV,0) AS IPV,"
            + "NVL2(DATA2.SOI,DATA2.SOI,0) AS SOI ";
            return sql;
        }
        private String BuildQuerySelectData03TTTCTE01FromTable()
        {
            // Each column counts joined dose rows for one VACXIN_ID, split by THU_TU_MUI_TIEM dose
            // order, or for VACXIN_ID 1 by the VGBSS_24H value 0 or 1. The conditions exclude one
            // another, so a row with VACXIN_ID 3 and THU_TU_MUI_TIEM 2 adds 1 to QUINVAXEM2 and to
            // no other column.
            String sql = " SUM (CASE WHEN lst.VACXIN_ID = 1 AND lst.VGBSS_24H = 0 THEN 1 ELSE 0 END) AS VGBSS_TRUOC_24, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 1 AND lst.VGBSS_24H = 1 THEN 1 ELSE 0 END) AS VGBSS_SAU_24, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 2 AND lst.THU_TU_MUI_TIEM = 1 THEN 1 ELSE 0 END) AS BCG, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 3 AND lst.THU_TU_MUI_TIEM = 1 THEN 1 ELSE 0 END) AS QUINVAXEM1, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 3 AND lst.THU_TU_MUI_TIEM = 2 THEN 1 ELSE 0 END) AS QUINVAXEM2, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 3 AND lst.THU_TU_MUI_TIEM = 3 THEN 1 ELSE 0 END) AS QUINVAXEM3, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 280 AND lst.THU_TU_MUI_TIEM = 1 THEN 1 ELSE 0 END) AS BOPV1, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 280 AND lst.THU_TU_MUI_TIEM = 2 THEN 1 ELSE 0 END) AS BOPV2, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 280 AND lst.THU_TU_MUI_TIEM = 3 THEN 1 ELSE 0 END) AS BOPV3, "
                       + " SUM (CASE WHEN lst.VACXIN_ID= 52 AND lst.THU_TU_MUI_TIEM= 1 THEN 1 ELSE 0 END) AS IPV, "
                       + " SUM (CASE WHEN lst.VACXIN_ID = 8 AND lst.THU_TU_MUI_TIEM = 1 THEN 1 ELSE 0 END) AS SOI ";
            return sql;
        }
        /// <summary>
        /// Returns the column that holds the LocationId for the current mode and level.
        /// </summary>
        private String BuildQueryLocationIdColumn_03TTTCTE01(BaoCaoSearchBO SearchParam)
        {
            // This gives the column that the under-one subquery compares with
            // AllLocation.LocationId. For the same inputs it must name the column that
            // BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01 aliases as LocationId. CAP_ID 3,
            // CAP_ID 4 and any value outside 0 to 2 all fall through to l.XA_ID.
            if (SearchParam.LOAI_SO_LIEU != 1)
                return "cs.COSO_ID";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
                return "l.TINH_ID";
            if (SearchParam.CAP_ID == 2)
                return "l.HUYEN_ID";
            return "l.XA_ID";
        }
        /// <summary>
        /// Xây dựng mệnh đề SELECT dành cho vùng miền,tỉnh,huyện,xã
        /// </summary>
        /// <param name="SearchParam">Search parameter</param>
        /// <returns>Mệnh đề SELECT</returns>
        private String BuildQueryAllLocations_03TTTCTE01(BaoCaoSearchBO SearchParam, ref DynamicParameters args)
        {
            // Returns the column list and the FROM and WHERE parts of the AllLocation subquery,
            // which fixes the rows of the report. Only CAP_ID 0 to 4 add text here.
            String sql = "";
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                if (SearchParam.CAP_ID == 0) // 'ALL
                {
                    // CAP_ID 0 lists every province with IS_ACTIVE 0, has no parent filter and is
                    // the only level that also returns VUNG_MIEN_ID.
                    sql += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID " +
                           " FROM TINH l WHERE l.IS_ACTIVE=" + 0 + "  ";
                }
                else if (SearchParam.CAP_ID == 1) // 'VUNG MIEN
                {
                    // CAP_ID 1 to 3 each list the children of :PARENTID one step down: provinces
                    // of a region, districts of a province, and communes of a district.
                    sql += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG " +
                           "  FROM TINH l WHERE l.IS_ACTIVE=" + 0 +
                           "  AND l.VUNG_MIEN=:PARENTID ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG " +
                           "  FROM HUYEN l WHERE l.IS_ACTIVE=" + 0 +
                           "  AND l.TINH_ID=:PARENTID ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG " +
                           "  FROM XA l WHERE l.IS_ACTIVE=" + 0 +
                           "  AND l.HUYEN_ID=:PARENTID ";
                }
                else if (SearchParam.CAP_ID == 4) // xa
                {
                    // CAP_ID 4 lists only the commune whose id is :PARENTID itself, so it yields
                    // at most one row.
                    sql += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG " +
                           "  FROM XA l WHERE l.IS_ACTIVE=" + 0 +
                           "  AND l.XA_ID=:PARENTID ";
                }
                // In this mode AllLocation is sorted by the level's l id. In facility mode
                // AllLocation gets no ORDER BY.
                sql += BuildQueryOrderByLocationsForLichSuTiem_03TTTCTE01(SearchParam);
            }
            else
            {
                // Adds the LST_LOAI_CO_SO values to args and returns the text that is placed
                // inside IN (...). This runs before the branches, although only
                // HINH_THUC_TIM_KIEM_CO_SO 1 and 2 use the list.
                var lstLoaiCoSoParam = CommonConvert.InsertDapperParameters(ref args, SearchParam.LST_LOAI_CO_SO, "dsLoaiCoSo");
                var loaicoso = "";
                // capid raises CAP_ID 0 to 1. The HINHTHUC value for PHANLOAI 0 facilities is
                // Math.Min(capid, 3) + 1, so CAP_ID 0 or 1 gives 2, CAP_ID 2 gives 3, and CAP_ID 3
                // or 4 both give 4.
                int capid = SearchParam.CAP_ID < 2 ? 1 : SearchParam.CAP_ID;
                if (SearchParam.HINH_THUC_TIM_KIEM_CO_SO == 0)
                {
                    loaicoso = "HINHTHUC = " + (Math.Min(capid, 3) + 1) + " AND PHANLOAI = 0";
                }
                else if (SearchParam.HINH_THUC_TIM_KIEM_CO_SO == 1)
                {
                    // Search mode 1 uses CAP_ID itself as HINHTHUC, for example 2 at CAP_ID 2, and
                    // takes PHANLOAI from the bound list.
                    loaicoso = "HINHTHUC = " + SearchParam.CAP_ID + " AND PHANLOAI IN (" + lstLoaiCoSoParam + ")";
                }
                else
                {
                    // The other search mode joins both conditions with OR. Zero is removed from
                    // the list because the first half already matches PHANLOAI 0, and the shorter
                    // list is bound again under the same prefix.
                    var lstLoaiCoSoParamNoZero = SearchParam.LST_LOAI_CO_SO.Where(x => x != 0).ToList();
                    lstLoaiCoSoParam = CommonConvert.InsertDapperParameters(ref args, lstLoaiCoSoParamNoZero, "dsLoaiCoSo");
                    loaicoso = "((HINHTHUC = " + (Math.Min(capid, 3) + 1) + " AND PHANLOAI = 0) OR (HINHTHUC = " + SearchParam.CAP_ID + " AND PHANLOAI IN (" + lstLoaiCoSoParam + "))) ";
                }
                if (SearchParam.CAP_ID == 0) // 'ALL
                {
                    // Facility mode returns one row per active facility (cs) joined to its
                    // province, with the province id returned as DIA_PHUONG_ID.
                    sql += " cs.COSO_ID AS LocationId, l.TINH_ID AS DIA_PHUONG_ID, cs.TENCOSO AS TEN_DIA_PHUONG" +
                           " , l.VUNG_MIEN AS VUNG_MIEN_ID " +
                           " FROM COSOTIEMCHUNG cs,TINH l WHERE cs.TINH_ID = l.TINH_ID AND cs.IS_ACTIVE =" + 0 + 
                           " AND l.IS_ACTIVE=" + 0
                           + "  ";
                    // The facility-type condition is added only when LST_LOAI_CO_SO has entries.
                    // With an empty list, every active facility in scope is listed.
                    if (SearchParam.LST_LOAI_CO_SO.Count > 0)
                    {
                        sql += " AND " + loaicoso + " ";
                    }
                }
                else if (SearchParam.CAP_ID == 1) // 'VUNG MIEN
                {
                    sql += " cs.COSO_ID AS LocationId, l.TINH_ID AS DIA_PHUONG_ID, cs.TENCOSO AS TEN_DIA_PHUONG" +
                           "  FROM COSOTIEMCHUNG cs, TINH l WHERE cs.TINH_ID = l.TINH_ID AND cs.IS_ACTIVE =" + 0 +
                           " AND l.IS_ACTIVE=" + 0 +
                           "  AND l.VUNG_MIEN=:PARENTID ";
                    if (SearchParam.LST_LOAI_CO_SO.Count > 0)
                    {
                        sql += " AND " + loaicoso + " ";
                    }
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += " cs.COSO_ID AS LocationId, l.TINH_ID AS DIA_PHUONG_ID, cs.TENCOSO AS TEN_DIA_PHUONG" +
                           "  FROM COSOTIEMCHUNG cs, TINH l WHERE cs.TINH_ID = l.TINH_ID AND cs.IS_ACTIVE =" + 0 + 
                        " AND l.IS_ACTIVE=" + 0 +
                        "  AND l.TINH_ID=:PARENTID ";
                    if (SearchParam.LST_LOAI_CO_SO.Count > 0)
                    {
                        sql += " AND " + loaicoso + " ";
                    }
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    // CAP_ID 3 joins facilities through HUYEN and returns the district id as
                    // DIA_PHUONG_ID.
                    sql += " cs.COSO_ID AS LocationId, l.HUYEN_ID AS DIA_PHUONG_ID, cs.TENCOSO AS TEN_DIA_PHUONG" +
                           "  FROM COSOTIEMCHUNG cs, HUYEN l WHERE cs.HUYEN_ID = l.HUYEN_ID AND cs.IS_ACTIVE =" + 0 + 
                        " AND l.IS_ACTIVE=" + 0 +
                        "  AND l.HUYEN_ID=:PARENTID ";
                    if (SearchParam.LST_LOAI_CO_SO.Count > 0)
                    {
                        sql += " AND " + loaicoso + " ";
                    }
                }
                else if (SearchParam.CAP_ID == 4) // xa
                {
                    // CAP_ID 4 lists the one facility bound to :COSO_ID, with no location table
                    // and no facility-type filter. DIA_PHUONG_ID repeats the facility id here.
                    sql += " cs.COSO_ID AS LocationId, cs.COSO_ID AS DIA_PHUONG_ID, cs.TENCOSO AS TEN_DIA_PHUONG" +
                           "  FROM COSOTIEMCHUNG cs WHERE cs.IS_ACTIVE =" + 0 + 
                        "  AND cs.COSO_ID=:COSO_ID ";
                }
            }
            return sql;
        }
        /// <summary>
        /// Xây dựng mệnh đề SELECT dành cho vùng miền,tỉnh,huyện,xã
        /// </summary>
        /// <param name="SearchParam">Search parameter</param>
        /// <returns>Mệnh đề SELECT</returns>
        private String BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01(BaoCaoSearchBO SearchParam)
        {
            // Returns the leading columns of DATA2, each followed by a comma because the SUM
            // columns come next. LocationId must be the same column that AllLocation uses, so the
            // ON DATA2.LocationId=AllLocation.LocationId join lines up.
            String sql = "";
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1) // 'ALL|| 'VUNG MIEN
                {
                    sql += "l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += "l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG , ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG , ";
                }
                else if (SearchParam.CAP_ID == 4) //'XA
                {
                    sql += "l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG , ";
                }
            }
            else
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1 || SearchParam.CAP_ID == 2) // 'ALL|| 'VUNG MIEN || 'TINH
                {
                    sql += "cs.COSO_ID AS LocationId, l.TINH_ID AS DIA_PHUONG_ID, cs.TENCOSO AS TEN_DIA_PHUONG , ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += "cs.COSO_ID AS LocationId, l.HUYEN_ID AS DIA_PHUONG_ID, cs.TENCOSO AS TEN_DIA_PHUONG , ";
                }
                else if (SearchParam.CAP_ID == 4) // 'XA
                {
                    // At CAP_ID 4 in facility mode, DIA_PHUONG_ID is the commune id from the l
                    // alias, whereas AllLocation repeats the facility id.
                    sql += "cs.COSO_ID AS LocationId, l.XA_ID AS DIA_PHUONG_ID, cs.TENCOSO AS TEN_DIA_PHUONG , ";
                }
            }
            return sql;
        }
        /// <summary>
        /// Xây dựng bảng điều kiện JOIN giữa các bảng vùng miền,tỉnh,huyện,xã 03_TTTCTE_01
        /// </summary>
        /// <param name="SearchParam">Search Parameter</param>
        /// <returns>Bảng điều kiện JOIN</returns>
        private String BuildQueryFromLocationsForLichSuTiem_03TTTCTE01(BaoCaoSearchBO SearchParam)
        {
            // Returns extra FROM entries, each starting with a comma, which are appended after the
            // tables the caller has already listed (dt2, or dt, lst and kn). The aliases chosen
            // here are the ones the WHERE, select and group-by builders refer to, and l is always
            // the location table whose columns are selected.
            String sql = "";
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1) // 'ALL|| 'VUNG MIEN
                {
                    sql += ",XA x,HUYEN h,VUNG_MIEN m, TINH l ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += ",XA x,HUYEN l,TINH t ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += ",XA l,HUYEN h ";
                }
                else if (SearchParam.CAP_ID == 4) //'XA
                {
                    sql += ",XA l ";
                }
            }
            else
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1) // 'ALL|| 'VUNG MIEN
                {
                    sql += ",VUNG_MIEN m, TINH l, COSOTIEMCHUNG cs ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += ",TINH l, COSOTIEMCHUNG cs ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += ",HUYEN l, COSOTIEMCHUNG cs ";
                }
                else if (SearchParam.CAP_ID == 4) //'XA
                {
                    sql += ", XA l, COSOTIEMCHUNG cs ";
                }
            }
            return sql;
        }
        /// <summary>
        /// Xây dựng bảng điều kiện WHERE giữa các bảng vùng miền,tỉnh,huyện,xã 03_TTTCTE_01
        /// </summary>
        /// <param name="SearchParam">Search Parameter</param>
        /// <returns>Bảng điều kiện WHERE</returns>
        private String BuildQueryWhereLocationsForLichSuTiem_03TTTCTE01(BaoCaoSearchBO SearchParam)
        {
            // The output begins with the right-hand side of an equality that the caller has
            // started. For example, 'dt.XA_DANG_KY_ID= ' plus ' x.XA_ID AND x.HUYEN_ID=h.HUYEN_ID
            // ...' chains the commune up through the FROM builder's tables to the level table.
            String sql = "";
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1) // 'ALL|| 'VUNG MIEN
                {
                    sql += " x.XA_ID AND x.HUYEN_ID=h.HUYEN_ID AND h.TINH_ID=l.TINH_ID AND l.VUNG_MIEN=m.VUNG_MIEN_ID ";
                    // CAP_ID 0 has no parent filter, so all regions are included, while CAP_ID 1
                    // narrows the result to region :PARENTID.
                    if (SearchParam.CAP_ID == 1)
                        sql += " AND m.VUNG_MIEN_ID=:PARENTID ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += " x.XA_ID AND x.HUYEN_ID=l.HUYEN_ID AND l.TINH_ID=t.TINH_ID AND t.TINH_ID=:PARENTID ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += " l.XA_ID AND l.HUYEN_ID=h.HUYEN_ID AND h.HUYEN_ID=:PARENTID ";

                }
                else if (SearchParam.CAP_ID == 4) //'XA
                {
                    sql += " l.XA_ID AND l.XA_ID=:PARENTID ";
                }
            }
            else
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1) // 'ALL|| 'VUNG MIEN
                {
                    // In facility mode the leading cs.COSO_ID completes 'lst.CO_SO_ID= ' in the
                    // dose query.
                    sql += " cs.COSO_ID AND l.VUNG_MIEN=m.VUNG_MIEN_ID AND cs.TINH_ID = l.TINH_ID ";
                    if (SearchParam.CAP_ID == 1)
                        sql += " AND m.VUNG_MIEN_ID=:PARENTID ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += " cs.COSO_ID AND cs.TINH_ID = l.TINH_ID AND l.TINH_ID = :PARENTID ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += " cs.COSO_ID AND l.HUYEN_ID=:PARENTID AND cs.HUYEN_ID = l.HUYEN_ID ";

                }
                else if (SearchParam.CAP_ID == 4) //'XA
                {
                    // CAP_ID 4 ties the commune to the facility's XA_ID and has no :PARENTID
                    // filter; the facility is narrowed by :COSO_ID below.
                    sql += " cs.COSO_ID AND l.XA_ID = cs.XA_ID ";
                }
                // A CO_SO_ID of -1 or lower selects no single facility. A higher value narrows
                // both the child count and the dose query to that facility, and the public method
                // binds :COSO_ID under the same test.
                if (SearchParam.CO_SO_ID > -1)
                {
                    sql += " AND cs.COSO_ID = :COSO_ID ";
                }
            }
            return sql;
        }
        /// <summary>
        /// xay dung nhóm tất cả các vùng miền tỉnh huyện xã
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        private String BuildQueryGroupByAllLocations_03TTTCTE01(BaoCaoSearchBO SearchParam)
        {
            // Lists the grouping keys of DATA2, which must cover every non-SUM column from
            // BuildQuerySelectLocationsForLichSuTiem_03TTTCTE01 for the same inputs.
            String sql = "";
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1) // 'ALL|| 'VUNG MIEN
                {
                    sql += " l.TINH_ID,l.TENTINH ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += " l.HUYEN_ID,l.TENHUYEN ";
                }
                else if (SearchParam.CAP_ID == 3 || SearchParam.CAP_ID == 4) // 'HUYEN || 'XA
                {
                    sql += " l.XA_ID,l.TENXA ";
                }
                sql += ",l.THU_TU ";
            }
            else
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1) // 'ALL|| 'VUNG MIEN
                {
                    sql += " cs.TENCOSO, l.TINH_ID ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += " cs.TENCOSO, l.TINH_ID  ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += " cs.TENCOSO, l.HUYEN_ID ";
                }
                else if (SearchParam.CAP_ID == 4) // 'XA
                {
                    sql += " cs.TENCOSO, l.XA_ID ";
                }
                // cs.COSO_ID keeps each facility in its own group, even when two facilities share
                // a TENCOSO.
                sql += " ,cs.COSO_ID ";

            }
            return sql;
        }
        #endregion
        /// <summary>
        /// Xây dựng mệnh đề ORDER BY dành cho vùng miền,tỉnh,huyện,xã
        /// </summary>
        /// <param name="SearchParam">Search parameter</param>
        /// <returns>Mệnh đề ORDER BY</returns>
        private String BuildQueryOrderByLocationsForLichSuTiem_03TTTCTE01(BaoCaoSearchBO SearchParam)
        {
            // Used in two places: inside AllLocation in registration mode, and inside DATA2 in
            // both modes. Facility mode sorts by facility name at every level.
            String sql = " ORDER BY ";
            if (SearchParam.LOAI_SO_LIEU == 1)
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1) // 'ALL|| 'VUNG MIEN
                {
                    sql += " l.TINH_ID ASC ";
                }
                else if (SearchParam.CAP_ID == 2) // 'TINH
                {
                    sql += " l.HUYEN_ID ASC ";
                }
                else if (SearchParam.CAP_ID == 3 || SearchParam.CAP_ID == 4) // 'HUYEN || 'XA
                {
                    sql += " l.XA_ID ASC ";
                }
            }
            else
            {
                if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1 || SearchParam.CAP_ID == 2) // 'ALL|| 'VUNG MIEN || 'TINH
                {
                    sql += " cs.TENCOSO ASC ";
                }
                else if (SearchParam.CAP_ID == 3) // 'HUYEN
                {
                    sql += " cs.TENCOSO ASC ";
                }
                else if (SearchParam.CAP_ID == 4) // 'XA
                {
                    sql += " cs.TENCOSO ASC ";
                }
            }
            return sql;
        }
    }
}

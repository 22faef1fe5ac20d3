/*
 * Builds two Oracle statistics reports as raw SQL text and runs them through the Entity Framework
 * context, mapping each result row onto a report object by column alias. The first report lists
 * one row per TINH, HUYEN or XA, chosen by CAP_ID, and each column is a correlated scalar subquery
 * that counts records tied to that row's LocationId. The second report lists one row per
 * COSOTIEMCHUNG facility chosen by BuildConditionQurey, with counting subqueries correlated on
 * CS.COSO_ID. Date bounds arrive as DD/MM/YYYY strings and are bound as Oracle parameters, while
 * the other filter values are written into the text as integers. The second report gathers its
 * parameters in the shared coSoParams list while its SQL string is being assembled, so the text
 * and the list must be built in the same call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAL;
using NPOI.HSSF.UserModel;
using Oracle.ManagedDataAccess.Client;
using System.Transactions;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.POIFS.FileSystem;
using System.Data.OleDb;
using System.Data.Entity;
using NPOI.SS.Util;
using Model;
using Model.TCMR;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    /// <summary>
    /// Each instance creates its own Entities context. The two public report methods share no other
    /// state, except that the facility report rebuilds coSoParams on every call.
    /// </summary>
    public class ThongKeSuDungTaiKhoanBusiness
    {
        /// <summary>
        /// Used only for Database.SqlQuery, which fills each result property from the column whose
        /// alias has the same name. Renaming an alias in the SQL without renaming the property
        /// leaves that property with no matching column.
        /// </summary>
        public Entities context;
        /// <summary>
        /// Holds the parameters for the facility report, filled by DateParam in the order its
        /// placeholders are written. ThongKeSuDungTKTuyenCoSo replaces it with a new list at the
        /// start of each call.
        /// </summary>
        private List<OracleParameter> coSoParams = new List<OracleParameter>();
        public ThongKeSuDungTaiKhoanBusiness()
        {
            context = new Entities();
        }
        #region Thống kê sử dụng tài khoản tuyến quản lý
        /// <summary>
        /// Assembles one SELECT whose FROM is the AllLocation derived table and whose 13 count
        /// columns come from the Build* helpers, then runs it. CAP_ID picks the listed level: 0
        /// lists every TINH row, 1 the TINH rows of one VUNG_MIEN, 2 the HUYEN rows of one TINH and
        /// 3 the XA rows of one HUYEN. Each helper's subquery refers to AllLocation.LocationId, so
        /// it is evaluated once per listed row.
        /// </summary>
        public List<ThongKeSuDungTaiKhoanTuyenQuanLyBO> ThongKeSuDungTKTuyenQuanLy(BaoCaoSearchBO SearchParam)
        {
            // Each alias must match a property of ThongKeSuDungTaiKhoanTuyenQuanLyBO. The int
            // passed to each date-using helper both picks its filter and becomes the suffix of its
            // placeholders, :TU_NGAYn and :TOI_NGAYn, so the numbers 1 to 10 must stay unique
            // among those helpers. BuildTYTQuery binds no dates, so its types 1 to 3 can repeat
            // those numbers.
            string sql = @" SELECT AllLocation.TEN_DIA_PHUONG AS DiaPhuong , " + BuildTYTQuery(SearchParam, 1) + @" as SoTYT, " +
                            BuildTYTQuery(SearchParam, 2) + @" as SoBenhVienPhongSinh, " +
                            BuildTYTQuery(SearchParam, 3) + @" as SoCSTCDV, " +
                            BuildTreQuery(SearchParam, 1) + @" as SoTreDuoi1Tuoi, " +
                            BuildTreQuery(SearchParam, 2) + @" as SoTre1Den5Tuoi, " +
                            BuildTreQuery(SearchParam, 3) + @" as SoPhuNu15Den35, " +
                            BuildSoPhuNuMangThaiQuery(SearchParam, 4) + @" as SoPhuNuCoThai, " +
                            BuildDemTrungQuery(SearchParam, 5) + @" as SoDTTrungLap, " +
                            BuildDTQuery(SearchParam, 6) + @" as SoDTNgungTheoDoi, " +
                            BuildDTQuery(SearchParam, 7) + @" as SoDTBiXoa, " +
                            BuildKHTiemQuery(SearchParam, 8) + @" as SoTYTTaoKHTiem, " +
                            BuildPhieuCapPhat(SearchParam, 9) + @" as SoPhieuNhapCapPhat, " +
                            BuildPhieuCapPhat(SearchParam, 10) + @" as SoPhieuXuatCapPhattCapPhat
                        ";
            // BuildQueryAllLocations returns the column list and the FROM, WHERE and ORDER BY
            // parts without the SELECT keyword, which is added here. Every subquery above reaches
            // this derived table through the alias AllLocation.
            sql += @" FROM (SELECT " + BuildQueryAllLocations(SearchParam) + ") AllLocation ";

            //Building Params
            List<OracleParameter> listParam = new List<OracleParameter>();
            // All ten pairs carry the same TU_NGAY and TOI_NGAY strings. They have separate names
            // so that each placeholder occurrence has a parameter of its own.
            listParam.Add(new OracleParameter("TU_NGAY1", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY1", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY2", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY2", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY3", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY3", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY4", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY4", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY5", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY5", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY6", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY6", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY7", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY7", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY8", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY8", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY9", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY9", SearchParam.TOI_NGAY));
            listParam.Add(new OracleParameter("TU_NGAY10", SearchParam.TU_NGAY));
            listParam.Add(new OracleParameter("TOI_NGAY10", SearchParam.TOI_NGAY));
            // At CAP_ID 0 the SQL contains no :PARENTID, so the parameter is added only at the
            // other levels. Its value comes from BuildQueryGetParentId: for example, it is
            // VUNG_MIEN_ID when CAP_ID is 1.
            if (SearchParam.CAP_ID != 0)
            {
                listParam.Add(new OracleParameter("PARENTID", BuildQueryGetParentId(SearchParam)));
            }
            // ToList runs the query at once and returns one result object per AllLocation row.
            return context.Database.SqlQuery<ThongKeSuDungTaiKhoanTuyenQuanLyBO>(sql, listParam.ToArray()).ToList();
        }
        /// <summary>
        /// Returns a subquery that counts COSOTIEMCHUNG rows with is_active = 0 in the current
        /// location, narrowed by type: 1 keeps hinhthuc = 4, 2 keeps phanloai = 2 and 3 keeps
        /// phanloai = 1. For any other type whereHinhThuc stays empty and all such rows are
        /// counted. No dates are involved, so the count ignores the report period.
        /// </summary>
        private string BuildTYTQuery(BaoCaoSearchBO SearchParam, int type)
        {
            //1: trạm y tế
            //2: Pknsbv
            //3: cstcdv
            string whereHinhThuc = "";
            if (type == 1)
            {
                whereHinhThuc = " and cstc.hinhthuc=4 ";
            }
            else if (type == 2)
            {
                whereHinhThuc = " and cstc.phanloai=2 ";
            }
            else if (type == 3)
            {
                whereHinhThuc = " and cstc.phanloai=1 ";

            }
            string select = "";
            //Đếm số trạm y tế trên toàn quốc
            if (SearchParam.CAP_ID == 0)
            {

                // CAP_ID 0 and 1 both list TINH rows, so both match on tinh_id. CAP_ID 2 matches
                // on huyen_id and 3 on xa_id, which are the facility's own location columns.
                select += "(select count(*) from COSOTIEMCHUNG cstc where cstc.tinh_id = AllLocation.LocationId and cstc.is_active= 0 " + whereHinhThuc + " )";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                select += "(select count(*) from COSOTIEMCHUNG cstc where cstc.tinh_id = AllLocation.LocationId and cstc.is_active= 0 " + whereHinhThuc + ")";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                select += "(select count(*) from COSOTIEMCHUNG cstc where cstc.huyen_id = AllLocation.LocationId and cstc.is_active= 0 " + whereHinhThuc + ")";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                select += "(select count(*) from COSOTIEMCHUNG cstc where cstc.xa_id = AllLocation.LocationId and cstc.is_active= 0 " + whereHinhThuc + ")";
            }
            return select;
        }
        /// <summary>
        /// Counts DOI_TUONG_2 rows created in the period whose age at creation,
        /// MONTHS_BETWEEN(NGAY_TAO, NGAY_SINH), falls in the band chosen by type. Each row is
        /// credited to the location of the facility of the user in nguoi_tao, not to the row's own
        /// address columns.
        /// </summary>
        private string BuildTreQuery(BaoCaoSearchBO SearchParam, int type)
        {
            //1:duois 1 tuoi
            //2: 1-5 tuoi
            //3: 15-35 tuoi
            string wherePhanLoai = "";
            // Type 1 keeps ages below 12 months and type 2 keeps 12 to 60 months inclusive. Type 3
            // works in whole years, keeping FLOOR(months/12) from 15 to 35. For example, 11.9
            // months falls in type 1 and 60 months in type 2; 431 months floors to 35 years and
            // still falls in type 3.
            if (type == 1)
            {
                wherePhanLoai = @" And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  <12 ";
            }
            else if (type == 2)
            {
                wherePhanLoai = @" And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  >= 12  And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  <= 60 ";
            }
            else if (type == 3)
            {
                wherePhanLoai = @" And FLOOR(MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)/12)  >= 15  And FLOOR(MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)/12)  <= 35 ";
            }
            string select = "";
            if (SearchParam.CAP_ID == 0)
            {
                // At CAP_ID 0 and 1, the facility's xa_id must belong to an XA row with is_active
                // = 0 whose HUYEN lies in the current TINH. The end bound is TO_DATE(:TOI_NGAYn),
                // which is midnight at the start of the end date, plus INTERVAL '1' DAY. Rows
                // created at any time on the end date are therefore counted, and because BETWEEN
                // is inclusive, so is a row stamped exactly at the following midnight.
                select += "(Select count(*) " +
                            "from DOI_TUONG_2 dt " +
                            "Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                            "Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id " +
                            "WHERE dt.IS_ACTIVE = 0 " +
                            "And cs.is_active = 0 " +
                            "And nd.is_active = 0 " +
                            wherePhanLoai + " AND dt.NGAY_TAO between TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY') + INTERVAL '1' DAY " +
                            " And cs.xa_id  in ( select xa_id from xa where xa.is_active = 0 And huyen_id in " +
                            "(select huyen_id from huyen where tinh_id =  AllLocation.LocationId ) ) " +
                            ") ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // This is the same text as CAP_ID 0, since both levels list TINH rows. The
                // is_active tests on cs and nd sit in WHERE, so rows whose creator or facility the
                // left joins did not find are not counted.
                select += "(Select count(*) " +
                            "from DOI_TUONG_2 dt " +
                            "Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                            "Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id " +
                            "WHERE dt.IS_ACTIVE = 0 " +
                            "And cs.is_active = 0 " +
                            "And nd.is_active = 0 " +
                            wherePhanLoai + " AND dt.NGAY_TAO between TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY') + INTERVAL '1' DAY " +
                            " And cs.xa_id  in ( select xa_id from xa where xa.is_active = 0 And huyen_id in " +
                            "(select huyen_id from huyen where tinh_id =  AllLocation.LocationId ) ) " +
                            ") ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // At HUYEN level, the facility's xa must be an XA row with is_active = 0 directly
                // under the current HUYEN.
                select += "(Select count(*) " +
                            "from DOI_TUONG_2 dt " +
                            " Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                            " Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id " +
                            " WHERE dt.IS_ACTIVE = 0 " +
                            "And cs.is_active = 0 " +
                            "And nd.is_active = 0 " +
                            wherePhanLoai + " AND dt.NGAY_TAO between TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY') + INTERVAL '1' DAY " +
                            " And  cs.xa_id  in " +
                            "(select xa_id from xa where xa.is_active = 0 And huyen_id =  AllLocation.LocationId )) ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // At XA level, the facility's XA_ID is compared directly and TRUNC(NGAY_TAO) is
                // tested against the two dates. This covers the whole end date like the added day
                // above, but leaves out the following midnight. This branch does not test
                // is_active on the facility or the user.
                select += " (Select count(*) " +
                            "from DOI_TUONG_2 dt " +
                            " Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                            " Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id " +
                            " WHERE dt.IS_ACTIVE = 0 " + wherePhanLoai +
                            " AND (TRUNC(dt.NGAY_TAO) BETWEEN TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY')) " +
                            "And cs.XA_ID = AllLocation.LocationId" +
                            ") ";
            }

            return select;

        }
        /// <summary>
        /// Counts rows of DOI_TUONG_2 joined to Lich_Su_Mang_Thai whose ngay_sinh_em_be lies in the
        /// period, credited through the creating user's facility as in BuildTreQuery. The count is
        /// over joined rows, so a DOI_TUONG_2 row with two history rows in range adds 2. Only the
        /// value 4 is passed, so the placeholders are :TU_NGAY4 and :TOI_NGAY4.
        /// </summary>
        private string BuildSoPhuNuMangThaiQuery(BaoCaoSearchBO SearchParam, int type)
        {
            string select = "";
            if (SearchParam.CAP_ID == 0)
            {
                // ngay_sinh_em_be is compared without TRUNC or an added day. A value whose time is
                // after midnight on the end date therefore falls outside the range.
                select += " (Select count(*) " +
                            "From Doi_Tuong_2 dt " +
                            "Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                            " Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                            " Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id " +
                            " WHERE dt.IS_ACTIVE = 0 " +
                            "AND ls.ngay_sinh_em_be between TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY') " +
                            " And cs.XA_ID in (Select Xa_id From Xa Where Huyen_id in (Select huyen_id From Huyen Where tinh_id = AllLocation.LocationId) ) " +
                            ") ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                select += " (Select count(*) " +
                            "From Doi_Tuong_2 dt " +
                            "Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                            " Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                            " Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id " +
                            " WHERE dt.IS_ACTIVE = 0 " +
                            "AND ls.ngay_sinh_em_be between TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY') " +
                            " And cs.XA_ID in (Select Xa_id From Xa Where Huyen_id in (Select huyen_id From Huyen Where tinh_id = AllLocation.LocationId) ) " +
                            ") ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                select += " (Select count(*) " +
                            "From Doi_Tuong_2 dt " +
                            "Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                            " Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                            " Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id " +
                            " WHERE dt.IS_ACTIVE = 0 " +
                            "AND ls.ngay_sinh_em_be between TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY') " +
                            " And cs.XA_ID in (Select Xa_id From Xa Where Huyen_id = AllLocation.LocationId) " +
                            ") ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                select += " (Select count(*) " +
                            "From Doi_Tuong_2 dt " +
                            " Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                            " Left join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                            " Left join COSOTIEMCHUNG cs on cs.COSO_ID = nd.coso_id " +
                            " WHERE dt.IS_ACTIVE = 0 " +
                            "AND ls.ngay_sinh_em_be between TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY') " +
                            "And cs.XA_ID = AllLocation.LocationId) ";
            }

            return select;
        }
        /// <summary>
        /// Counts groups of repeated DOI_TUONG_2 rows. The inner query groups rows created in the
        /// period by ho_ten, ngay_sinh, gioi_tinh and the three *_dang_ky_id columns, and the outer
        /// query counts the groups of more than one row whose registration id matches the location.
        /// Three rows sharing all six values add 1, not 3. Unlike BuildTreQuery, the location comes
        /// from the row's own *_dang_ky_id columns.
        /// </summary>
        private string BuildDemTrungQuery(BaoCaoSearchBO SearchParam, int type)
        {
            string select = "";
            if (SearchParam.CAP_ID == 0)
            {
                // The inner grouping runs over every location, and tinh_dang_ky_id is filtered
                // outside it. This works because that column is part of the group key.
                select = @"(select count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id
                              FROM doi_tuong_2
                             WHERE is_active = 0 And TRUNC(doi_tuong_2.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY') 
                             group by ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id  ) where counts > 1 and tinh_dang_ky_id = AllLocation.LocationId)";
            }
            else if (SearchParam.CAP_ID == 1)
            {

                select = @"(select count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id
                              FROM doi_tuong_2
                             WHERE is_active = 0 And TRUNC(doi_tuong_2.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY') 
                             group by ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id  ) where counts > 1 and tinh_dang_ky_id = AllLocation.LocationId)";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // At HUYEN level the match is on huyen_dang_ky_id, and at XA level below it is on
                // xa_dang_ky_id.
                select = @"(select count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id
                              FROM doi_tuong_2
                             WHERE is_active = 0 And TRUNC(doi_tuong_2.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY') 
                             group by ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id  ) where counts > 1 and huyen_dang_ky_id = AllLocation.LocationId)";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                select = @"(select count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id
                              FROM doi_tuong_2
                             WHERE doi_tuong_2.is_active = 0 And TRUNC(doi_tuong_2.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY') 
                             group by ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id  ) where counts > 1 and xa_dang_ky_id = AllLocation.LocationId)";
            }

            return select;
        }
        /// <summary>
        /// Builds the row source and WHERE clause for the chosen type, then appends the location
        /// test with a leading And, so whereDT must leave an open WHERE clause. The location comes
        /// from the DOI_TUONG_2 row's own TINH_ID, HUYEN_ID or XA_ID.
        /// </summary>
        private string BuildDTQuery(BaoCaoSearchBO SearchParam, int type)
        {
            //6: đối tượng ngừng theo dõi
            //7: đối tượng bị xóa
            string whereDT = "";
            if (type == 6)
            {
                // Type 6 counts rows with IS_ACTIVE = 0 and ngung_theo_doi = 1 that have a
                // Doi_Tuong_Ngung_Theo_Doi row with trang_thai = 1 created in the period. The
                // count is over joined rows, so two such rows for one record add 2.
                whereDT = " Left Join Doi_Tuong_Ngung_Theo_Doi ntd on dt.doi_tuong_2_id = ntd.doi_tuong_id " +
                             " WHERE dt.IS_ACTIVE = 0 " +
                             "AND dt.ngung_theo_doi = 1 AND ntd.trang_thai=1 And TRUNC(ntd.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + ", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + ", 'DD/MM/YYYY') ";
            }
            else if (type == 7)
            {
                // Type 7 counts rows with IS_ACTIVE = 1 whose NGAY_SUA, truncated to the day, lies
                // within the period.
                whereDT = " WHERE dt.IS_ACTIVE = 1 And TRUNC(dt.NGAY_SUA) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY')";
            }

            string select = "";

            if (SearchParam.CAP_ID == 0)
            {
                select += @" (Select count(*) From Doi_Tuong_2 dt " + whereDT + @" And dt.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                select += @" (Select count(*) From Doi_Tuong_2 dt " + whereDT + @" And dt.TINH_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                select += @" (Select count(*) From Doi_Tuong_2 dt " + whereDT + @" And dt.HUYEN_ID = AllLocation.LocationId) ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                select += @" (Select count(*) From Doi_Tuong_2 dt " + whereDT + @" And dt.XA_ID = AllLocation.LocationId) ";
            }

            return select;
        }
        /// <summary>
        /// For CAP_ID 0 to 2, the inner query groups ke_hoach_tiem rows with is_active = 0 created
        /// in the period by facility, keeping only facilities with is_active = 0 and hinhthuc = 4.
        /// The outer query counts the groups whose xa_id lies in the location. The result is a
        /// number of facilities rather than rows, so a facility with five rows adds 1.
        /// </summary>
        private string BuildKHTiemQuery(BaoCaoSearchBO SearchParam, int type)
        {
            string select = "";

            if (SearchParam.CAP_ID == 0)
            {
                select += @"(
                    Select count(*) From ( 
                        Select count(*), k.co_so_id, cs.tencoso, cs.xa_id from ke_hoach_tiem k     
                        Join cosotiemchung cs on cs.coso_id = k.co_so_id
                        Left Join dm_nguoidung nd on nd.dm_nguoidung_id = k.nguoi_tao    
                        Where cs.is_active= 0 And cs.hinhthuc=4 and k.is_active = 0  And TRUNC(k.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY')  Group by k.co_so_id,cs.tencoso, cs.xa_id
                        ) Where
                            xa_id in (select xa_id from xa where huyen_id in (select huyen.huyen_id from huyen where huyen.tinh_id = AllLocation.LocationId )) ) ";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                select += @"(
                    Select count(*) From ( 
                        Select count(*), k.co_so_id, cs.tencoso, cs.xa_id from ke_hoach_tiem k     
                        Join cosotiemchung cs on cs.coso_id = k.co_so_id
                        Left Join dm_nguoidung nd on nd.dm_nguoidung_id = k.nguoi_tao    
                        Where cs.is_active= 0 And cs.hinhthuc=4 and k.is_active = 0  And TRUNC(k.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY')  Group by k.co_so_id,cs.tencoso, cs.xa_id
                        ) Where
                            xa_id in (select xa_id from xa where huyen_id in (select huyen.huyen_id from huyen where huyen.tinh_id = AllLocation.LocationId )) ) ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                select += @"(
                    Select count(*) From ( 
                        Select count(*), k.co_so_id, cs.tencoso, cs.xa_id from ke_hoach_tiem k     
                        Join cosotiemchung cs on cs.coso_id = k.co_so_id
                        Left Join dm_nguoidung nd on nd.dm_nguoidung_id = k.nguoi_tao    
                        Where cs.is_active= 0 And cs.hinhthuc=4 and k.is_active = 0  And TRUNC(k.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY')  Group by k.co_so_id,cs.tencoso, cs.xa_id
                        ) Where
                            xa_id in (select xa_id from xa where huyen_id=AllLocation.LocationId) ) ";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // At XA level the subquery returns 1 when any matching facility in the XA has a
                // qualifying row, and 0 otherwise. An XA with two such facilities shows 1 here but
                // adds 2 to its HUYEN at CAP_ID 2. The test kht.is_active = 0 in WHERE drops
                // facilities that have no ke_hoach_tiem row, so the left join acts as an inner
                // join.
                select += @"(select Case When count(*) > 0 then 1 else 0 end from COSOTIEMCHUNG cstc 
                        Left Join KE_HOACH_TIEM kht on cstc.COSO_ID = kht.CO_SO_ID
                        Left Join dm_nguoidung nd on nd.dm_nguoidung_id = kht.nguoi_tao
                     where cstc.is_active = 0 And cstc.hinhthuc = 4 and kht.is_active = 0
                        And cstc.xa_id =  AllLocation.LocationId  And TRUNC(kht.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY')  )";
            }

            return select;
        }
        /// <summary>
        /// Counts places with at least one giao_dich of the chosen kind created in the period by a
        /// user of a facility there. Type 9 maps to loai_giao_dich 2 and type 10 to 4, and both are
        /// written into the SQL as literals. Each transaction is linked through gd.nguoi_tao to
        /// dm_nguoidung and then to that user's facility, and the kho named in kho_nhap must have
        /// is_active = 0.
        /// </summary>
        private string BuildPhieuCapPhat(BaoCaoSearchBO SearchParam, int type)
        {
            string type2 = "";
            if (type == 9)
            {
                type2 = "2"; //phiếu nhập
            }
            else if (type == 10)
            {
                type2 = "4"; //phiếu xuất
            }
            string select = "";

            if (SearchParam.CAP_ID == 0)
            {
                // For CAP_ID 0 and 1, the inner query groups qualifying rows by HUYEN. The outer
                // count is therefore the number of HUYEN in the TINH with at least one such
                // transaction, and a HUYEN with many transactions adds 1.
                select += @" ( select count (*) from ( select x.HUYEN_id,x.Tinh_id from Huyen x 
                            left join cosotiemchung cs on cs.HUYEN_id = x.HUYEN_id
                            left join dm_nguoidung nd on nd.coso_id = cs.coso_id
                            left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID
                            left join kho k on gd.kho_nhap = k.kho_id
                            Where gd.is_active = 0 and cs.is_active = 0 
                            And gd.loai_giao_dich = " + type2 + @" and k.is_active = 0  And TRUNC(gd.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY')   Group by x.HUYEN_id,x.Tinh_id ) where Tinh_id =  AllLocation.LocationId )";
            }
            else if (SearchParam.CAP_ID == 1)
            {

                select += @" ( select count (*) from ( select x.HUYEN_id,x.Tinh_id from Huyen x 
                            left join cosotiemchung cs on cs.HUYEN_id = x.HUYEN_id
                            left join dm_nguoidung nd on nd.coso_id = cs.coso_id
                            left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID
                            left join kho k on gd.kho_nhap = k.kho_id
                            Where gd.is_active = 0 and cs.is_active = 0 
                            And gd.loai_giao_dich = " + type2 + @" and k.is_active = 0 And TRUNC(gd.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY')   Group by x.HUYEN_id,x.Tinh_id ) where Tinh_id =  AllLocation.LocationId )";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // At HUYEN level the two kinds differ. Type 9 counts the XA under the HUYEN that
                // have a qualifying transaction, while type 10 returns 1 or 0 for whether the
                // HUYEN has any. For example, a HUYEN with three such XA gives 3 for type 9 but 1
                // for type 10.
                if (type2 == "2")
                {
                    select += @" ( select count (*) from ( select x.xa_id, x.HUYEN_id from Xa x 
                            left join cosotiemchung cs on cs.xa_id = x.xa_id
                            left join dm_nguoidung nd on nd.coso_id = cs.coso_id
                            left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID
                            left join kho k on gd.kho_nhap = k.kho_id
                            Where gd.is_active = 0 and cs.is_active = 0 
                            And gd.loai_giao_dich = " + type2 + @" and k.is_active = 0  And TRUNC(gd.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY')  Group by x.xa_id, x.HUYEN_id ) where HUYEN_id =  AllLocation.LocationId )";
                }
                else
                {
                    select += @" (select case when count(*) > 0 then 1 else 0 end counts from Huyen x 
                            left join cosotiemchung cs on cs.huyen_id = x.huyen_id
                            left join dm_nguoidung nd on nd.coso_id = cs.coso_id
                            left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID
                            left join kho k on gd.kho_nhap = k.kho_id
                            Where x.huyen_id = AllLocation.LocationId and gd.is_active = 0 and cs.is_active = 0 
                            And gd.loai_giao_dich = " + type2 + @" and k.is_active = 0  And TRUNC(gd.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY') ) ";
                }
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // At XA level both kinds return 1 when the XA has any qualifying transaction and 0
                // otherwise.
                select += @" ( select case when count(*) > 0 then 1 else 0 end counts from Xa x 
                            left join cosotiemchung cs on cs.xa_id = x.xa_id
                            left join dm_nguoidung nd on nd.coso_id = cs.coso_id
                            left join giao_dich gd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID
                            left join kho k on gd.kho_nhap = k.kho_id
                            Where x.Xa_id = AllLocation.LocationId and gd.is_active = 0 and cs.is_active = 0 
                            And gd.loai_giao_dich = " + type2 + @" and k.is_active = 0 
                            And TRUNC(gd.NGAY_TAO) between TO_DATE(:TU_NGAY" + type.ToString() + @", 'DD/MM/YYYY') And TO_DATE(:TOI_NGAY" + type.ToString() + @", 'DD/MM/YYYY') ) ";
            }

            return select;
        }
        //String build query all locations
        private string BuildQueryAllLocations(BaoCaoSearchBO SearchParam)
        {
            // Returns the body of the AllLocation derived table without its SELECT. Each branch
            // exposes LocationId and TEN_DIA_PHUONG, the two columns the outer query and every
            // subquery rely on. Every level except CAP_ID 0 filters on :PARENTID, and CAP_ID 4
            // selects the single XA whose id is that value.
            string SQLString = "";
            // Cấp quốc gia
            if (SearchParam.CAP_ID == 0)
            {
                SQLString += @"l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG , l.VUNG_MIEN AS VUNG_MIEN_ID  FROM TINH l WHERE l.IS_ACTIVE="
                    + "0" + "  ";
            }
            // Cấp vùng miền --> danh sách tỉnh
            else if (SearchParam.CAP_ID == 1)
            {
                SQLString += @"l.TINH_ID AS LocationId, l.TENTINH AS TEN_DIA_PHUONG   FROM TINH l WHERE l.IS_ACTIVE="
                    + "0" + "  AND l.VUNG_MIEN=:PARENTID ";
            }
            // Cấp Tỉnh --> danh sách huyện
            else if (SearchParam.CAP_ID == 2)
            {
                SQLString += @"l.HUYEN_ID AS LocationId, l.TENHUYEN AS TEN_DIA_PHUONG   FROM HUYEN l WHERE l.IS_ACTIVE="
                    + "0" + "  AND l.TINH_ID=:PARENTID ";
            }
            // Cấp Huyện --> danh sách Xã
            else if (SearchParam.CAP_ID == 3)
            {
                SQLString += @"l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE="
                    + "0" + "  AND l.HUYEN_ID=:PARENTID ";
            }
            //Cấp xã --> Xã
            else if (SearchParam.CAP_ID == 4)
            {
                SQLString += @"l.XA_ID AS LocationId, l.TENXA AS TEN_DIA_PHUONG   FROM XA l WHERE l.IS_ACTIVE="
                    + "0" + "  AND l.XA_ID=:PARENTID ";
            }
            // Adds an ORDER BY on the id column of the level being listed.
            SQLString += BuildQueryOrderByLocations(SearchParam);
            return SQLString;
        }
        //Build Order by for Locations
        private string BuildQueryOrderByLocations(BaoCaoSearchBO SearchParam)
        {
            // Sorts on TINH_ID for CAP_ID 0 and 1, HUYEN_ID for 2, and XA_ID for 3 and 4. These
            // match the table BuildQueryAllLocations reads at each level.
            string order = " ORDER BY ";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                order += @" l.TINH_ID ASC ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                order += @" l.HUYEN_ID ASC ";
            }
            else if (SearchParam.CAP_ID == 3 || SearchParam.CAP_ID == 4)
            {
                order += @" l.XA_ID ASC ";
            }
            return order;
        }
        /// <summary>
        /// Returns the id bound to :PARENTID: the filter value one level above the listed rows, or
        /// the XA itself at CAP_ID 4. It returns 0 for CAP_ID values outside 1 to 4. The caller
        /// never calls it for CAP_ID 0.
        /// </summary>
        private int BuildQueryGetParentId(BaoCaoSearchBO SearchParam)
        {
            // Nếu là cấp Cấp vùng miền --> danh sách tỉnh
            if (SearchParam.CAP_ID == 1)
            {
                return SearchParam.VUNG_MIEN_ID;
            }
            // Nếu là cấp Tỉnh --> các Huyện
            else if (SearchParam.CAP_ID == 2)
            {
                return SearchParam.TINH_ID;
            }
            // Nếu là cấp Huyện --> các Xã
            else if (SearchParam.CAP_ID == 3)
            {
                return SearchParam.HUYEN_ID;
            }
            // Nếu là cấp Xã --> Xã
            else if (SearchParam.CAP_ID == 4)
            {
                return SearchParam.XA_ID;
            }
            return 0;
        }
        #endregion

        #region Thống kê sử dụng tài khoản tuyến cơ sở
        /// <summary>
        /// Lists one row per facility from COSOTIEMCHUNG, filtered by BuildConditionQurey, with 19
        /// counting subqueries correlated on CS.COSO_ID. Each helper calls DateParam while its
        /// string is built, and C# evaluates the concatenation left to right. Parameters NGAY_CS1
        /// to NGAY_CS38 are therefore added in the same order as their placeholders appear in the
        /// text.
        /// </summary>
        public List<ThongKeSuDungTaiKhoanTuyenCoSoBO> ThongKeSuDungTKTuyenCoSo(BaoCaoSearchBO SearchParam)
        {
            // Starts a fresh list so that this call's numbering begins at 1 and no parameters are
            // left over from an earlier call on the same object. Because the list lives on the
            // instance, two overlapping calls on one object would mix their parameters.
            coSoParams = new List<OracleParameter>();
            string sql = @" SELECT 
                            CS.TENCOSO as CoSo,
                            CS.PHANLOAI as PhanLoai,   
                            '' as LoaiHinhCoSo, " +
                            BuildQueryTreTheoCoSo(SearchParam, 1) + @" AS SoTreDuoi1Tuoi, " +
                            BuildQueryTreTheoCoSo(SearchParam, 2) + @" AS SoTre1Den5Tuoi, " +
                            BuildQueryTreTheoCoSo(SearchParam, 3) + @" AS SoPhuNu15Den35, " +
                            BuildQueryPhuNuTheoCoSo(SearchParam) + @" AS SoPhuNuCoThai, " +
                            BuildQueryDTTungLapTheoCoSo(SearchParam, 1) + @" AS SoDTTrungLapTrenDiaBan, " +
                            BuildQueryDTTungLapTheoCoSo(SearchParam, 2) + @" AS SoDTTrungLapDoCSTao, " +
                            BuildQueryDoiTuongTheoCoSo(SearchParam, 1) + @" AS SoDTNgungTheoDoi, " +
                            BuildQueryDoiTuongTheoCoSo(SearchParam, 2) + @" AS SoDTBiXoa, " +
                            BuildQueryKHTiem(SearchParam, 1) + @" AS SoKHTiemTreEmDuocLap, " +
                            BuildQueryKHTiem(SearchParam, 2) + @" AS SoKHTiemUVChoPN, " +
                            BuildQueryTiepDon(SearchParam) + @" AS SoNhapLieuTheoQT4Buoc, " +
                            BuildQueryPhieuCapPhatCoSo(SearchParam, 2) + @" AS SoPhieuNhapCapPhat, " +
                            BuildQueryPhieuCapPhatCoSo(SearchParam, 5) + @" AS SoPhieuXuat, " +
                            BuildQuerySoLanSuaBaoCao(SearchParam, 1) + @" AS SoLanSuaBC02_01, " +
                            BuildQuerySoLanSuaBaoCao(SearchParam, 3) + @" AS SoLanSuaBC02_03, " +
                            BuildQuerySoLanSuaBaoCao(SearchParam, 4) + @" AS SoLanSuaBC03_01, " +
                            BuildQuerySoLanSuaBaoCao(SearchParam, 6) + @" AS SoLanSuaBC03_03, " +
                            BuildQuerySoLanSuaBaoCao(SearchParam, 7) + @" AS SoLanSuaBC04, " +
                            BuildQuerySoLanSuaBaoCao(SearchParam, 8) + @" AS SoLanSuaBC05_01 ";
            // The FROM clause adds no parameters, because BuildConditionQurey writes its integer
            // filters into the text. Its fragments are appended right after IS_ACTIVE=0, which is
            // why each one begins with AND.
            sql += @" FROM (SELECT COSO_ID, TENCOSO, XA_ID, HUYEN_ID, TINH_ID, VUNG_MIEN_ID,PHANLOAI FROM COSOTIEMCHUNG WHERE IS_ACTIVE="
                + "0" + BuildConditionQurey(SearchParam) + @") CS ";
            // coSoParams is read only here, after the whole SQL string has been built, so it holds
            // one entry per :NGAY_CSn placeholder.
            return context.Database.SqlQuery<ThongKeSuDungTaiKhoanTuyenCoSoBO>(sql, coSoParams.ToArray()).ToList();
        }
        /// <summary>
        /// Registers a new parameter named NGAY_CS plus the next position and returns its
        /// placeholder. On an empty list, the first call yields :NGAY_CS1 and the second :NGAY_CS2.
        /// A null value is stored as DBNull.Value and binds as SQL NULL. TO_DATE of NULL is NULL
        /// and a BETWEEN against it is never true, so that subquery finds no rows.
        /// </summary>
        private string DateParam(string value)
        {
            string name = "NGAY_CS" + (coSoParams.Count + 1);
            coSoParams.Add(new OracleParameter(name, (object)value ?? DBNull.Value));
            return ":" + name;
        }
        /// <summary>
        /// Returns the extra WHERE conditions for the facility list. A non-zero CO_SO_ID returns at
        /// once and selects just that facility. Otherwise PHANLOAI is limited to LOAI_CO_SO, or to
        /// 0, 1 and 2 when LOAI_CO_SO is -1, and each non-zero VUNG_MIEN_ID, TINH_ID and HUYEN_ID
        /// adds an equality filter.
        /// </summary>
        private string BuildConditionQurey(BaoCaoSearchBO SearchParam)
        {
            int htId = 0;
            string Condition = "";
            if (SearchParam.CO_SO_ID != 0)
            {
                return " AND COSO_ID = " + SearchParam.CO_SO_ID;
            }
            if (SearchParam.LOAI_CO_SO != -1)
            {
                Condition += " AND PHANLOAI = " + SearchParam.LOAI_CO_SO;
            }
            else
            {
                Condition += " AND PHANLOAI in (0, 1, 2 ) ";
            }

            if (SearchParam.VUNG_MIEN_ID != 0)
            {
                Condition += " AND VUNG_MIEN_ID = " + SearchParam.VUNG_MIEN_ID;
                // htId records the lowest level given, because each later check overwrites it.
                // VUNG_MIEN_ID alone gives 2, a TINH_ID gives 3 and a HUYEN_ID gives 4, whatever
                // was set above it.
                htId = 2;
            }

            if (SearchParam.TINH_ID != 0)
            {
                Condition += " AND TINH_ID = " + SearchParam.TINH_ID;
                htId = 3;
            }

            if (SearchParam.HUYEN_ID != 0)
            {
                Condition += " AND HUYEN_ID = " + SearchParam.HUYEN_ID;
                htId = 4;
            }

            // Facilities with PHANLOAI 0 must have HINHTHUC equal to htId, and all others HINHTHUC
            // one less. For example, with TINH_ID set and HUYEN_ID 0, htId is 3: PHANLOAI 0 rows
            // need HINHTHUC 3 and other rows HINHTHUC 2. With no location set, htId stays 0,
            // giving 0 and -1.
            Condition += " AND ((PHANLOAI = 0 AND HINHTHUC = "
                + htId + ") OR (PHANLOAI != 0"
                + " AND HINHTHUC = " + (htId - 1) + " ) ) ";
            return Condition;
        }
        /// <summary>
        /// Uses the same age bands as BuildTreQuery, but credits a DOI_TUONG_2 row to the facility
        /// of its creating user. The period test uses TRUNC(NGAY_TAO), which covers the whole end
        /// date. The two DateParam calls run in order, so the start date always gets the lower
        /// parameter number.
        /// </summary>
        private string BuildQueryTreTheoCoSo(BaoCaoSearchBO SearchParam, int type)
        {
            string wherePhanLoai = "";
            if (type == 1)
            {
                wherePhanLoai = @" And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  <12 ";
            }
            else if (type == 2)
            {
                wherePhanLoai = @" And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  >= 12  And MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)  <= 60 ";
            }
            else if (type == 3)
            {
                wherePhanLoai = @" And FLOOR(MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)/12)  >= 15  And FLOOR(MONTHS_BETWEEN(dt.NGAY_TAO,dt.NGAY_SINH)/12)  <= 35 ";
            }
            return " (Select count(*) From DOI_TUONG_2 dt " +
                    " LEFT JOIN DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                    " WHERE dt.IS_ACTIVE = 0"
                        + wherePhanLoai + " AND (TRUNC(dt.NGAY_TAO) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + ",'DD/MM/YYYY') And TO_DATE(" + DateParam(SearchParam.TOI_NGAY) + ",'DD/MM/YYYY'))  And nd.COSO_ID = CS.COSO_ID) ";
        }
        /// <summary>
        /// Counts joined DOI_TUONG_2 and Lich_Su_Mang_Thai rows whose ngay_sinh_em_be, truncated to
        /// the day, lies in the period, credited to the creating user's facility. A record with two
        /// history rows in range adds 2. Because of TRUNC, the whole end date counts here, unlike
        /// in BuildSoPhuNuMangThaiQuery.
        /// </summary>
        private string BuildQueryPhuNuTheoCoSo(BaoCaoSearchBO SearchParam)
        {
            return " (Select count(*) " +
                    "From Doi_Tuong_2 dt " +
                    "Left Join Lich_Su_Mang_Thai ls on ls.doi_tuong_id = dt.doi_tuong_2_id " +
                    " LEFT JOIN DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " +
                    " WHERE dt.IS_ACTIVE = 0" +
                    " AND TRUNC(ls.ngay_sinh_em_be) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + ",'DD/MM/YYYY') And TO_DATE(" + DateParam(SearchParam.TOI_NGAY) + ",'DD/MM/YYYY') " +
                    " And nd.COSO_ID = CS.COSO_ID) ";
        }
        /// <summary>
        /// Both kinds count groups with more than one member, formed from rows created in the
        /// period that share ho_ten, ngay_sinh, gioi_tinh and the three *_dang_ky_id columns. Type
        /// 1 adds the row's own co_so_id to the group key, and type 2 adds the creating user's
        /// coso_id. Two identical rows credited to different facilities therefore form no group,
        /// while four identical rows at one facility add 1.
        /// </summary>
        private string BuildQueryDTTungLapTheoCoSo(BaoCaoSearchBO SearchParam, int type)
        {
            //1: Đối tượng trùng được lập trên địa bàn
            //2: Đối tượng trùng do CSTC tạo
            string whereCorrClause = "";
            if (type == 1)
            {
                whereCorrClause = @"(SELECT Count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id,co_so_id  FROM doi_tuong_2  WHERE doi_tuong_2.IS_ACTIVE = "
                        + "0" + @" And TRUNC(doi_tuong_2.NGAY_TAO) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + @",'DD/MM/YYYY') And TO_DATE("
                        + DateParam(SearchParam.TOI_NGAY) + @",'DD/MM/YYYY')  Group By ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id, co_so_id ) where counts > 1 and co_so_id = CS.COSO_ID)";
            }
            else if (type == 2)
            {
                whereCorrClause = @"(SELECT Count(*) from ( SELECT count(*) as counts, ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id, nd.coso_id  FROM doi_tuong_2 dt  Left Join DM_NGUOIDUNG nd on dt.nguoi_tao = nd.DM_NGUOIDUNG_ID  WHERE dt.IS_ACTIVE ="
                        + "0" + @" And TRUNC(dt.NGAY_TAO) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + @",'DD/MM/YYYY') And TO_DATE("
                        + DateParam(SearchParam.TOI_NGAY) + @",'DD/MM/YYYY')  Group By ho_ten,ngay_sinh,gioi_tinh,tinh_dang_ky_id,huyen_dang_ky_id,xa_dang_ky_id, nd.coso_id ) where counts > 1 and coso_id = CS.COSO_ID)";
            }
            return whereCorrClause;
        }
        /// <summary>
        /// Type 1 counts rows with IS_ACTIVE = 0 joined to Doi_Tuong_Ngung_Theo_Doi rows with
        /// trang_thai = 1 created in the period. Type 2 counts rows with IS_ACTIVE = 1 whose
        /// NGAY_SUA lies in the period. Both credit the creating user's facility, and the final And
        /// relies on whereDT having opened a WHERE clause.
        /// </summary>
        private string BuildQueryDoiTuongTheoCoSo(BaoCaoSearchBO SearchParam, int type)
        {
            string whereDT = "";
            if (type == 1)
            {
                whereDT = " Left Join Doi_Tuong_Ngung_Theo_Doi ntd on dt.doi_tuong_2_id = ntd.doi_tuong_id " +
                            " WHERE dt.IS_ACTIVE = 0" +
                            " AND ntd.trang_thai=1 And TRUNC(ntd.NGAY_TAO) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + ",'DD/MM/YYYY') And TO_DATE(" + DateParam(SearchParam.TOI_NGAY) + ",'DD/MM/YYYY') ";
            }
            else if (type == 2)
            {
                whereDT = @" WHERE dt.IS_ACTIVE = 1 And TRUNC(dt.NGAY_SUA) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + @",'DD/MM/YYYY') And TO_DATE(" + DateParam(SearchParam.TOI_NGAY) + @",'DD/MM/YYYY') ";
            }
            return @" (Select count(*) From DOI_TUONG_2 dt  LEFT JOIN DM_NGUOIDUNG nd on dt.nguoi_tao = nd.dm_nguoidung_id " + whereDT + @" And nd.COSO_ID = CS.COSO_ID) ";
        }
        /// <summary>
        /// Counts the facility's ke_hoach_tiem rows with IS_ACTIVE = 0 and LOAI_KE_HOACH equal to
        /// type (1 or 2 here) that were created in the period. The lowercase alias cs names the
        /// same table as CS in the outer query, because Oracle folds unquoted identifiers to upper
        /// case.
        /// </summary>
        private string BuildQueryKHTiem(BaoCaoSearchBO SearchParam, int type)
        {
            return @"(select count(*) FROM KE_HOACH_TIEM kht   where kht.CO_SO_ID = cs.COSO_ID And kht.IS_ACTIVE = "
                            + "0" + @" And LOAI_KE_HOACH = " + type + @" And TRUNC(kht.NGAY_TAO) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + @",'DD/MM/YYYY') And TO_DATE(" + DateParam(SearchParam.TOI_NGAY) + @",'DD/MM/YYYY') )";
        }
        /// <summary>
        /// Counts distinct doi_tuong_id values received at the facility in the period. The inner
        /// query groups tiep_don rows by doi_tuong_id and by the coso_id of the user who created
        /// the linked ke_hoach_tiem, so one record received three times adds 1. Both joins are
        /// inner, so a tiep_don row with no matching plan or plan creator is not counted.
        /// </summary>
        private string BuildQueryTiepDon(BaoCaoSearchBO SearchParam)
        {
            return @"( Select count (*) From (Select doi_tuong_id, nd.coso_id, count(*) from tiep_don td  Join ke_hoach_tiem kht on kht.ke_hoach_tiem_id = td.ke_hoach_tiem_id  Join dm_nguoidung nd on nd.dm_nguoidung_id = kht.nguoi_tao  Where " +
                            @" TRUNC(td.NGAY_TIEP_DON) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + @",'DD/MM/YYYY') And TO_DATE(" + DateParam(SearchParam.TOI_NGAY) + @",'DD/MM/YYYY') " +
                            @" Group by td.doi_tuong_id,nd.coso_id) where coso_id = cs.coso_id ) ";
        }
        /// <summary>
        /// Counts giao_dich rows with is_active = 0 whose loai_giao_dich equals type and that were
        /// created in the period by a user of the facility. The caller passes 2 and 5, and unlike
        /// BuildPhieuCapPhat, the value is used as given.
        /// </summary>
        private string BuildQueryPhieuCapPhatCoSo(BaoCaoSearchBO SearchParam, int type)
        {
            return @" ( Select Count(*) From giao_dich gd Left Join dm_nguoidung nd on gd.nguoi_tao = nd.DM_NGUOIDUNG_ID Left Join kho k on gd.kho_nhap = k.kho_id Where gd.is_active = "
                        + "0" + @" And gd.loai_giao_dich = " + type + "And nd.coso_id = CS.COSO_ID And TRUNC(gd.NGAY_TAO) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + @",'DD/MM/YYYY') And TO_DATE(" + DateParam(SearchParam.TOI_NGAY) + @",'DD/MM/YYYY') ) ";
        }
        /// <summary>
        /// Counts the facility's reports of one loai_bao_cao with trang_thai 2 or 3 and IS_ACTIVE =
        /// 0 that were sent in the period, then subtracts one so the first report is not counted.
        /// Three reports give 2, one gives 0, and none gives 0 through the else branch.
        /// </summary>
        private string BuildQuerySoLanSuaBaoCao(BaoCaoSearchBO SearchParam, int type)
        {
            return @" ( Select
                             ( case  when count(*) >1 then  count(*) -1  else  0 end)
                             from Bc_tiem_chung bc  Where bc.loai_bao_cao = " + type + @" and (bc.trang_thai = 3 OR bc.trang_thai = 2)  And bc.IS_ACTIVE = " +
                        "0" + @" And co_so_id = CS.COSO_ID  And TRUNC(bc.NGAY_GUI) BETWEEN TO_DATE(" + DateParam(SearchParam.TU_NGAY) + @",'DD/MM/YYYY') And TO_DATE(" + DateParam(SearchParam.TOI_NGAY) + @",'DD/MM/YYYY') ) ";
        }
        #endregion
    }
}

/*
 * Builds and runs two raw Oracle SQL aggregations for the TCMR04 report. Each method fills a
 * parameter list and passes it, with the query text, to the class's context.Database.SqlQuery,
 * which maps result columns onto BC_TCMR04_TIEM_UV_BO properties by name. The first method returns
 * one row per facility in COSOTIEMCHUNG that passes fixed filters, left-joined to the detail
 * figures of reports one level below the caller's level, with missing figures shown as 0. The
 * second sums every detail row of such reports for one district into a single total row. Both
 * derive the report level as CAP_ID + 1, read THANG and NAM from the search object, and return
 * null when the query throws.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Oracle.ManagedDataAccess.Client;


using Business.CommonBusiness;
namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {

        /// <summary>
        /// Returns one row per matching facility, carrying the figures of its detail row from that
        /// month's reports one level below SearchParam.CAP_ID. The SQL is built in pieces because
        /// the location filter depends on the level. CAP_ID 2 filters by TINH_ID and CAP_ID 3
        /// filters by HUYEN_ID and TINH_ID. Any other value adds no location filter, so every
        /// facility and every matching report of the month is included. On success it returns a
        /// list, which may be empty; on any exception it returns null.
        /// </summary>
        public List<BC_TCMR04_TIEM_UV_BO> GetTongHopBaoCaoTiemVaPhongUVSS(BaoCaoSearchParamBO SearchParam)
        {
            // Parameters are added in the same order as their placeholders appear in the final
            // text: location ids, then capId, idParent2, thang and nam. Keep that order when
            // editing, because ODP.NET binds by position unless BindByName is set.
            List<OracleParameter> lstParam = new List<OracleParameter>();
            StringBuilder sqlCommand = new StringBuilder();
            // parentCap drives both branches and the derived report level. For CAP_ID 2 the query
            // reads reports with CAP 3; for CAP_ID 3 it reads reports with CAP 4.
            int parentCap = SearchParam.CAP_ID;



            string sql = "";

            // The outer select takes each facility's XA_ID and name with a constant CAP of 3.
            // NVL2(x, x, 0) returns x when it is not null and 0 otherwise, so every figure becomes
            // 0 when the left join found no detail row. The derived table ds_xa lists facilities
            // with IS_ACTIVE = 0, PHANLOAI = 0 and HINHTHUC = 4, and its WHERE clause is left open
            // for the level filter appended next.
            sql = @"SELECT ds_xa.XA_ID DIA_PHUONG_ID
                           , ds_xa.TEN_DIA_PHUONG TEN_DIA_PHUONG
                           , 3 CAP
                           , NVL2(bc04_chiTiet_2.PNCT_SO_DOI_TUONG,bc04_chiTiet_2.PNCT_SO_DOI_TUONG,0) PNCT_SO_DOI_TUONG
                           , NVL2(bc04_chiTiet_2.PNCT_UV1,bc04_chiTiet_2.PNCT_UV1,0) PNCT_UV1
                           , NVL2(bc04_chiTiet_2.PNCT_UV1_QUAN_LY,bc04_chiTiet_2.PNCT_UV1_QUAN_LY,0) PNCT_UV1_QUAN_LY
                           , NVL2(bc04_chiTiet_2.PNCT_UV2,bc04_chiTiet_2.PNCT_UV2,0) PNCT_UV2
                           , NVL2(bc04_chiTiet_2.PNCT_UV2_QUAN_LY,bc04_chiTiet_2.PNCT_UV2_QUAN_LY,0) PNCT_UV2_QUAN_LY
                           , NVL2(bc04_chiTiet_2.PNCT_UV3,bc04_chiTiet_2.PNCT_UV3,0) PNCT_UV3
                           , NVL2(bc04_chiTiet_2.PNCT_UV3_QUAN_LY,bc04_chiTiet_2.PNCT_UV3_QUAN_LY,0) PNCT_UV3_QUAN_LY
                           , NVL2(bc04_chiTiet_2.PNCT_UV4,bc04_chiTiet_2.PNCT_UV4,0) PNCT_UV4
                           , NVL2(bc04_chiTiet_2.PNCT_UV4_QUAN_LY,bc04_chiTiet_2.PNCT_UV4_QUAN_LY,0) PNCT_UV4_QUAN_LY
                           , NVL2(bc04_chiTiet_2.PNCT_UV5,bc04_chiTiet_2.PNCT_UV5,0) PNCT_UV5
                           , NVL2(bc04_chiTiet_2.PNCT_UV5_QUAN_LY,bc04_chiTiet_2.PNCT_UV5_QUAN_LY,0) PNCT_UV5_QUAN_LY
      
                           , NVL2(bc04_chiTiet_2.PNKCT_SO_DOI_TUONG,bc04_chiTiet_2.PNKCT_SO_DOI_TUONG,0) PNKCT_SO_DOI_TUONG
                           , NVL2(bc04_chiTiet_2.PNKCT_UV1,bc04_chiTiet_2.PNKCT_UV1,0) PNKCT_UV1  
                           , NVL2(bc04_chiTiet_2.PNKCT_UV1_QUAN_LY,bc04_chiTiet_2.PNKCT_UV1_QUAN_LY,0) PNKCT_UV1_QUAN_LY  
                           , NVL2(bc04_chiTiet_2.PNKCT_UV2,bc04_chiTiet_2.PNKCT_UV2,0) PNKCT_UV2  
                           , NVL2(bc04_chiTiet_2.PNKCT_UV2_QUAN_LY,bc04_chiTiet_2.PNKCT_UV2_QUAN_LY,0) PNKCT_UV2_QUAN_LY                               
                           , NVL2(bc04_chiTiet_2.PNKCT_UV3,bc04_chiTiet_2.PNKCT_UV3,0) PNKCT_UV3                             
                           , NVL2(bc04_chiTiet_2.PNKCT_UV3_QUAN_LY,bc04_chiTiet_2.PNKCT_UV3_QUAN_LY,0) PNKCT_UV3_QUAN_LY
                           , NVL2(bc04_chiTiet_2.CHET_SO_SINH_TONG,bc04_chiTiet_2.CHET_SO_SINH_TONG,0) CHET_SO_SINH_TONG
                           , NVL2(bc04_chiTiet_2.CHET_SO_SINH_DIEU_TRA,bc04_chiTiet_2.CHET_SO_SINH_DIEU_TRA,0) CHET_SO_SINH_DIEU_TRA
                           , NVL2(bc04_chiTiet_2.UVSS_MAC ,bc04_chiTiet_2.UVSS_MAC,0) UVSS_MAC          
                           , NVL2(bc04_chiTiet_2.UVSS_DIEU_TRA,bc04_chiTiet_2.UVSS_DIEU_TRA,0) UVSS_DIEU_TRA
                           , NVL2(bc04_chiTiet_2.UVSS_CHET,bc04_chiTiet_2.UVSS_CHET,0) UVSS_CHET
                           , NVL2(bc04_chiTiet_2.PUSTC_NHE,bc04_chiTiet_2.PUSTC_NHE,0) PUSTC_NHE
                          , NVL2(bc04_chiTiet_2.PUSTC_NANG,bc04_chiTiet_2.PUSTC_NANG,0) PUSTC_NANG
                    FROM
                        (SELECT 
                                               TENCOSO TEN_DIA_PHUONG,
                                               XA_ID
                                              FROM COSOTIEMCHUNG
                                              WHERE IS_ACTIVE =0 
                                              AND PHANLOAI    = 0
                                              AND HINHTHUC    = 4
                            ";
            // The facility filter must be appended before the text that closes ds_xa with its
            // ORDER BY. The leading space in each fragment keeps the SQL tokens apart.
            if (parentCap == 2)
            {
                // In this branch P_TINH_ID is the first placeholder in the text, so it is also the
                // first parameter in the list.
                sql = sql + @" AND TINH_ID     = :P_TINH_ID ";
                lstParam.Add(new OracleParameter("P_TINH_ID", SearchParam.TINH_ID));
            }
            else if (parentCap == 3)
            {
                // Both district and province are checked here. P_HUYEN_ID precedes P_TINH_ID both
                // in the text and in the list.
                sql = sql + @" AND HUYEN_ID    =:P_HUYEN_ID ";
                sql = sql + " AND TINH_ID     =:P_TINH_ID ";
                lstParam.Add(new OracleParameter("P_HUYEN_ID", SearchParam.HUYEN_ID));
                lstParam.Add(new OracleParameter("P_TINH_ID", SearchParam.TINH_ID));
            }
            // Closes ds_xa and opens the left-joined detail subquery. It reads detail rows of
            // BC_TCMR04_TIEM_UV_CHI_TIET with IS_ACTIVE = 0 whose parent in BC_TCMR04_TIEM_UV has
            // IS_ACTIVE = 0, TRANG_THAI = 1 and the CAP bound below. Because it is a left join, a
            // facility with no such detail row still appears, with zeroes. If several detail rows
            // share one DIA_PHUONG_ID, for example from two matching reports in the month, that
            // facility appears once per row.
            sql = sql + @"  ORDER BY  TEN_DIA_PHUONG) ds_xa
                    LEFT JOIN (SELECT bc04_chiTiet_1.DIA_PHUONG_ID 
                                                  , bc04_chiTiet_1.BAO_CAO_ID
                                                  , bc04_chiTiet_1.TEN_DIA_PHUONG
                                                  , bc04_chiTiet_1.CAP      
                                                  , NVL2(bc04_chiTiet_1.PNCT_SO_DOI_TUONG,bc04_chiTiet_1.PNCT_SO_DOI_TUONG,0) PNCT_SO_DOI_TUONG
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV1,bc04_chiTiet_1.PNCT_UV1,0) PNCT_UV1
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV1_QUAN_LY,bc04_chiTiet_1.PNCT_UV1_QUAN_LY,0) PNCT_UV1_QUAN_LY
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV2,bc04_chiTiet_1.PNCT_UV2,0) PNCT_UV2
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV2_QUAN_LY,bc04_chiTiet_1.PNCT_UV2_QUAN_LY,0) PNCT_UV2_QUAN_LY
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV3,bc04_chiTiet_1.PNCT_UV3,0) PNCT_UV3
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV3_QUAN_LY,bc04_chiTiet_1.PNCT_UV3_QUAN_LY,0) PNCT_UV3_QUAN_LY
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV4,bc04_chiTiet_1.PNCT_UV4,0) PNCT_UV4
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV4_QUAN_LY,bc04_chiTiet_1.PNCT_UV4_QUAN_LY,0) PNCT_UV4_QUAN_LY
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV5,bc04_chiTiet_1.PNCT_UV5,0) PNCT_UV5
                                                   , NVL2(bc04_chiTiet_1.PNCT_UV5_QUAN_LY,bc04_chiTiet_1.PNCT_UV5_QUAN_LY,0) PNCT_UV5_QUAN_LY
      
                                                   , NVL2(bc04_chiTiet_1.PNKCT_SO_DOI_TUONG,bc04_chiTiet_1.PNKCT_SO_DOI_TUONG,0) PNKCT_SO_DOI_TUONG
                                                   , NVL2(bc04_chiTiet_1.PNKCT_UV1,bc04_chiTiet_1.PNKCT_UV1,0) PNKCT_UV1  
                                                   , NVL2(bc04_chiTiet_1.PNKCT_UV1_QUAN_LY,bc04_chiTiet_1.PNKCT_UV1_QUAN_LY,0) PNKCT_UV1_QUAN_LY  
                                                   , NVL2(bc04_chiTiet_1.PNKCT_UV2,bc04_chiTiet_1.PNKCT_UV2,0) PNKCT_UV2  
                                                   , NVL2(bc04_chiTiet_1.PNKCT_UV2_QUAN_LY,bc04_chiTiet_1.PNKCT_UV2_QUAN_LY,0) PNKCT_UV2_QUAN_LY                               
                                                   , NVL2(bc04_chiTiet_1.PNKCT_UV3,bc04_chiTiet_1.PNKCT_UV3,0) PNKCT_UV3                             
                                                   , NVL2(bc04_chiTiet_1.PNKCT_UV3_QUAN_LY,bc04_chiTiet_1.PNKCT_UV3_QUAN_LY,0) PNKCT_UV3_QUAN_LY
                                                   , NVL2(bc04_chiTiet_1.CHET_SO_SINH_TONG,bc04_chiTiet_1.CHET_SO_SINH_TONG,0) CHET_SO_SINH_TONG
                                                   , NVL2(bc04_chiTiet_1.CHET_SO_SINH_DIEU_TRA,bc04_chiTiet_1.CHET_SO_SINH_DIEU_TRA,0) CHET_SO_SINH_DIEU_TRA
                                                   , NVL2(bc04_chiTiet_1.UVSS_MAC ,bc04_chiTiet_1.UVSS_MAC,0) UVSS_MAC          
                                                   , NVL2(bc04_chiTiet_1.UVSS_DIEU_TRA,bc04_chiTiet_1.UVSS_DIEU_TRA,0) UVSS_DIEU_TRA
                                                   , NVL2(bc04_chiTiet_1.UVSS_CHET,bc04_chiTiet_1.UVSS_CHET,0) UVSS_CHET
                                                   , NVL2(bc04_chiTiet_1.PUSTC_NHE,bc04_chiTiet_1.PUSTC_NHE,0) PUSTC_NHE
                                                  , NVL2(bc04_chiTiet_1.PUSTC_NANG,bc04_chiTiet_1.PUSTC_NANG,0) PUSTC_NANG
                                                   FROM BC_TCMR04_TIEM_UV_CHI_TIET bc04_chiTiet_1
                                                   JOIN (SELECT bc04.BAO_CAO_ID 
                                                                                 FROM BC_TCMR04_TIEM_UV bc04
                                                                                 WHERE   bc04.IS_ACTIVE =0 AND bc04.TRANG_THAI = 1 AND bc04.CAP = :capId ";
            // Example: CAP_ID 3 binds capId = 4, so only reports filed at level 4 are read. This
            // parameter comes after any P_ location ids, matching its place in the text.
            lstParam.Add(new OracleParameter("capId", parentCap + 1));

            // Same branching as the facility filter, now restricting the parent reports. For any
            // other CAP_ID, no idParent2 is added and the text gets no such placeholder, so the
            // list and the text stay in step.
            if (parentCap == 2)
            {
                sql = sql + @" AND bc04.TINH_ID =:idParent2 ";
                lstParam.Add(new OracleParameter("idParent2", SearchParam.TINH_ID));
            }
            else if (parentCap == 3)
            {
                // For CAP_ID 3 the reports are matched only by district, while the facilities were
                // matched by both district and province.
                sql = sql + @" AND bc04.HUYEN_ID =:idParent2 ";

                lstParam.Add(new OracleParameter("idParent2", SearchParam.HUYEN_ID));
            }
            // Closes the report subquery with the month and year filters and joins detail rows to
            // reports on BAO_CAO_ID, keeping only active detail rows. It then attaches each detail
            // row to the facility whose XA_ID equals its DIA_PHUONG_ID. The \r\n escapes are only
            // whitespace inside the SQL.
            sql = sql + " AND bc04.THANG =:thang AND bc04.NAM =:nam) BC04\r\n                                                       ON bc04_chiTiet_1.BAO_CAO_ID = BC04.BAO_CAO_ID\r\n                                                   WHERE   bc04_chiTiet_1.IS_ACTIVE = 0)  bc04_chiTiet_2\r\n                                                             \r\n                    ON bc04_chiTiet_2.DIA_PHUONG_ID =ds_xa.XA_ID";


            sqlCommand.Append(sql);
            // THANG and NAM are bound as strings, after all branch-dependent parameters, because
            // thang and nam are the last placeholders in the text.
            lstParam.Add(new OracleParameter("thang", SearchParam.THANG.ToString()));

            // nam must stay last in the list, matching the final placeholder in the text.
            lstParam.Add(new OracleParameter("nam", SearchParam.NAM.ToString()));
            try
            {
                // SqlQuery runs the text with the parameter array and maps each column onto the BO
                // property of the same name. Every column alias in the outer SELECT must therefore
                // keep matching a property name.
                var lstData = context.Database
                       .SqlQuery<BC_TCMR04_TIEM_UV_BO>
                       (sqlCommand.ToString(), lstParam.ToArray()).ToList();

                // A query that matched no facilities gives a list with zero items, which is
                // returned as is.
                if (lstData != null)
                {
                    return lstData;
                }
                else
                {
                    return new List<BC_TCMR04_TIEM_UV_BO>();
                }
            }
            catch (Exception)
            {
                // Any failure, including a binding mismatch or a column that cannot be mapped, is
                // swallowed and seen by the caller only as null. This differs from the empty list
                // returned when nothing matched, so callers must test for both.
                return null;
            }
        }

        /// <summary>
        /// Returns one total row for the district HUYEN_ID. It sums every active detail row of
        /// reports with IS_ACTIVE = 0, TRANG_THAI = 1 and CAP = CAP_ID + 1 for that district, month
        /// and year. The row carries the fixed markers DIA_PHUONG_ID 0, TEN_DIA_PHUONG 'h' and CAP
        /// 2 rather than values from the data. The HUYEN_ID argument, not SearchParam, decides the
        /// district, and CAP_ID only decides the report level.
        /// </summary>
        public BC_TCMR04_TIEM_UV_BO GetTongHopBaoCaoTiemVaPhongUVSS_CapTinh(BaoCaoSearchParamBO SearchParam, decimal HUYEN_ID)
        {
            List<OracleParameter> lstParam = new List<OracleParameter>();
            StringBuilder sqlCommand = new StringBuilder();
            // The level comes from the search object, while the district comes from the separate
            // argument, so a caller can loop over districts with one SearchParam.
            int parentCap = SearchParam.CAP_ID;



            string sql = "";

            // The innermost subquery pulls the raw detail columns plus the parent report's
            // HUYEN_ID, and the middle one turns each null figure into 0 through NVL2 before the
            // outer SUM. Example: if a column is NULL in all three matched rows, the middle select
            // turns each into 0, and SUM gives 0 instead of NULL. With no matched rows at all, the
            // aggregate has no GROUP BY, so it still returns exactly one row, and each SUM in it
            // is NULL.
            sql = @"SELECT 0 DIA_PHUONG_ID
                               ,'h' TEN_DIA_PHUONG
                               ,2 CAP
                               ,Sum(bc_04_TungHuyen.PNCT_SO_DOI_TUONG) PNCT_SO_DOI_TUONG   
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV1)  PNCT_UV1
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV1_QUAN_LY)  PNCT_UV1_QUAN_LY
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV2)  PNCT_UV2
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV2_QUAN_LY)  PNCT_UV2_QUAN_LY
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV3)  PNCT_UV3
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV3_QUAN_LY)  PNCT_UV3_QUAN_LY
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV4)  PNCT_UV4
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV4_QUAN_LY)  PNCT_UV4_QUAN_LY
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV5)  PNCT_UV5
                                                                          , Sum(bc_04_TungHuyen.PNCT_UV5_QUAN_LY)  PNCT_UV5_QUAN_LY
                                                                          , Sum(bc_04_TungHuyen.PNKCT_SO_DOI_TUONG) PNKCT_SO_DOI_TUONG
                                                                          , Sum(bc_04_TungHuyen.PNKCT_UV1)   PNKCT_UV1       
                                                                          , Sum(bc_04_TungHuyen.PNKCT_UV1_QUAN_LY)   PNKCT_UV1_QUAN_LY       
                                                                          , Sum(bc_04_TungHuyen.PNKCT_UV2)   PNKCT_UV2       
                                                                          , Sum(bc_04_TungHuyen.PNKCT_UV2_QUAN_LY)   PNKCT_UV2_QUAN_LY                                   
                                                                          , Sum(bc_04_TungHuyen.PNKCT_UV3)   PNKCT_UV3                                  
                                                                          , Sum(bc_04_TungHuyen.PNKCT_UV3_QUAN_LY)   PNKCT_UV3_QUAN_LY
                                                                          , Sum(bc_04_TungHuyen.CHET_SO_SINH_TONG)   CHET_SO_SINH_TONG
                                                                          , Sum(bc_04_TungHuyen.CHET_SO_SINH_DIEU_TRA)   CHET_SO_SINH_DIEU_TRA
                                                                          , Sum(bc_04_TungHuyen.UVSS_MAC)   UVSS_MAC                
                                                                          , Sum(bc_04_TungHuyen.UVSS_DIEU_TRA)   UVSS_DIEU_TRA
                                                                          , Sum(bc_04_TungHuyen.UVSS_CHET)   UVSS_CHET
                                                                          , Sum(bc_04_TungHuyen.PUSTC_NHE)   PUSTC_NHE
                                                                          , Sum(bc_04_TungHuyen.PUSTC_NANG)  PUSTC_NANG
                        FROM (
                                          SELECT bc04_chiTiet_2.HUYEN_ID   
                                                   , bc04_chiTiet_2.CAP
                                                   , NVL2(bc04_chiTiet_2.PNCT_SO_DOI_TUONG,bc04_chiTiet_2.PNCT_SO_DOI_TUONG,0) PNCT_SO_DOI_TUONG
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV1,bc04_chiTiet_2.PNCT_UV1,0) PNCT_UV1
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV1_QUAN_LY,bc04_chiTiet_2.PNCT_UV1_QUAN_LY,0) PNCT_UV1_QUAN_LY
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV2,bc04_chiTiet_2.PNCT_UV2,0) PNCT_UV2
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV2_QUAN_LY,bc04_chiTiet_2.PNCT_UV2_QUAN_LY,0) PNCT_UV2_QUAN_LY
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV3,bc04_chiTiet_2.PNCT_UV3,0) PNCT_UV3
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV3_QUAN_LY,bc04_chiTiet_2.PNCT_UV3_QUAN_LY,0) PNCT_UV3_QUAN_LY
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV4,bc04_chiTiet_2.PNCT_UV4,0) PNCT_UV4
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV4_QUAN_LY,bc04_chiTiet_2.PNCT_UV4_QUAN_LY,0) PNCT_UV4_QUAN_LY
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV5,bc04_chiTiet_2.PNCT_UV5,0) PNCT_UV5
                                                   , NVL2(bc04_chiTiet_2.PNCT_UV5_QUAN_LY,bc04_chiTiet_2.PNCT_UV5_QUAN_LY,0) PNCT_UV5_QUAN_LY
      
                                                   , NVL2(bc04_chiTiet_2.PNKCT_SO_DOI_TUONG,bc04_chiTiet_2.PNKCT_SO_DOI_TUONG,0) PNKCT_SO_DOI_TUONG
                                                   , NVL2(bc04_chiTiet_2.PNKCT_UV1,bc04_chiTiet_2.PNKCT_UV1,0) PNKCT_UV1  
                                                   , NVL2(bc04_chiTiet_2.PNKCT_UV1_QUAN_LY,bc04_chiTiet_2.PNKCT_UV1_QUAN_LY,0) PNKCT_UV1_QUAN_LY  
                                                   , NVL2(bc04_chiTiet_2.PNKCT_UV2,bc04_chiTiet_2.PNKCT_UV2,0) PNKCT_UV2       
                                                   , NVL2(bc04_chiTiet_2.PNKCT_UV2_QUAN_LY,bc04_chiTiet_2.PNKCT_UV2_QUAN_LY,0) PNKCT_UV2_QUAN_LY                                 
                                                   , NVL2(bc04_chiTiet_2.PNKCT_UV3,bc04_chiTiet_2.PNKCT_UV3,0) PNKCT_UV3                           
                                                   , NVL2(bc04_chiTiet_2.PNKCT_UV3_QUAN_LY,bc04_chiTiet_2.PNKCT_UV3_QUAN_LY,0) PNKCT_UV3_QUAN_LY
                                                   , NVL2(bc04_chiTiet_2.CHET_SO_SINH_TONG,bc04_chiTiet_2.CHET_SO_SINH_TONG,0) CHET_SO_SINH_TONG
                                                   , NVL2(bc04_chiTiet_2.CHET_SO_SINH_DIEU_TRA,bc04_chiTiet_2.CHET_SO_SINH_DIEU_TRA,0) CHET_SO_SINH_DIEU_TRA
                                                   , NVL2(bc04_chiTiet_2.UVSS_MAC ,bc04_chiTiet_2.UVSS_MAC,0) UVSS_MAC          
                                                   , NVL2(bc04_chiTiet_2.UVSS_DIEU_TRA,bc04_chiTiet_2.UVSS_DIEU_TRA,0) UVSS_DIEU_TRA
                                                   , NVL2(bc04_chiTiet_2.UVSS_CHET,bc04_chiTiet_2.UVSS_CHET,0) UVSS_CHET
                                                   , NVL2(bc04_chiTiet_2.PUSTC_NHE,bc04_chiTiet_2.PUSTC_NHE,0) PUSTC_NHE
                                                  , NVL2(bc04_chiTiet_2.PUSTC_NANG,bc04_chiTiet_2.PUSTC_NANG,0) PUSTC_NANG
                                            FROM
                                                (SELECT
                                                                  BC04.HUYEN_ID 
                                                                          ,bc04_chiTiet_1.DIA_PHUONG_ID 
                                                                          , bc04_chiTiet_1.BAO_CAO_ID
                                                                          , bc04_chiTiet_1.TEN_DIA_PHUONG
                                                                          , bc04_chiTiet_1.CAP      
                                                                          , bc04_chiTiet_1.PNCT_SO_DOI_TUONG
                                                                          , bc04_chiTiet_1.PNCT_UV1
                                                                          , bc04_chiTiet_1.PNCT_UV1_QUAN_LY
                                                                          , bc04_chiTiet_1.PNCT_UV2
                                                                          , bc04_chiTiet_1.PNCT_UV2_QUAN_LY
                                                                          , bc04_chiTiet_1.PNCT_UV3
                                                                          , bc04_chiTiet_1.PNCT_UV3_QUAN_LY
                                                                          , bc04_chiTiet_1.PNCT_UV4
                                                                          , bc04_chiTiet_1.PNCT_UV4_QUAN_LY
                                                                          , bc04_chiTiet_1.PNCT_UV5
                                                                          , bc04_chiTiet_1.PNCT_UV5_QUAN_LY        
                                                                          , bc04_chiTiet_1.PNKCT_SO_DOI_TUONG
                                                                          , bc04_chiTiet_1.PNKCT_UV1    
                                                                          , bc04_chiTiet_1.PNKCT_UV1_QUAN_LY      
                                                                          , bc04_chiTiet_1.PNKCT_UV2      
                                                                          , bc04_chiTiet_1.PNKCT_UV2_QUAN_LY                                  
                                                                          , bc04_chiTiet_1.PNKCT_UV3                                 
                                                                          , bc04_chiTiet_1.PNKCT_UV3_QUAN_LY
                                                                          , bc04_chiTiet_1.CHET_SO_SINH_TONG
                                                                          , bc04_chiTiet_1.CHET_SO_SINH_DIEU_TRA
                                                                          , bc04_chiTiet_1.UVSS_MAC                
                                                                          , bc04_chiTiet_1.UVSS_DIEU_TRA
                                                                          , bc04_chiTiet_1.UVSS_CHET
                                                                          , bc04_chiTiet_1.PUSTC_NHE
                                                                          , bc04_chiTiet_1.PUSTC_NANG
                                                                           FROM BC_TCMR04_TIEM_UV_CHI_TIET bc04_chiTiet_1
                                                                           JOIN (SELECT bc04.BAO_CAO_ID ,bc04.HUYEN_ID
                                                                                                         FROM BC_TCMR04_TIEM_UV bc04
                                                                                                         WHERE   bc04.IS_ACTIVE =0 AND bc04.TRANG_THAI = 1 AND bc04.CAP = :capId  
                                                                                                         AND bc04.HUYEN_ID =:idParent
                                                                               
                                                                                 
                                                                                                         AND bc04.THANG =:thang AND bc04.NAM =:nam) BC04
                                                                               ON bc04_chiTiet_1.BAO_CAO_ID = BC04.BAO_CAO_ID
                                                                           WHERE   bc04_chiTiet_1.IS_ACTIVE = 0) bc04_chiTiet_2               
                                                              
                    
                                            ) bc_04_TungHuyen";

            // The text is fixed here, so the parameters simply follow its placeholder order:
            // capId, idParent, thang, nam.
            sqlCommand.Append(sql);
            // Example: CAP_ID 2 binds capId = 3, so reports filed at level 3 are summed.
            lstParam.Add(new OracleParameter("capId", parentCap + 1));

            // The decimal district id is bound in its string form.
            lstParam.Add(new OracleParameter("idParent", HUYEN_ID.ToString()));

            // Unlike the list method, THANG and NAM are bound here as their own values, not as
            // strings.
            lstParam.Add(new OracleParameter("thang", SearchParam.THANG));

            lstParam.Add(new OracleParameter("nam", SearchParam.NAM));
            try
            {
                // FirstOrDefault takes the single aggregate row, mapped by column name onto the BO
                // as in the list method.
                var lstData = context.Database
                       .SqlQuery<BC_TCMR04_TIEM_UV_BO>
                       (sqlCommand.ToString(), lstParam.ToArray()).FirstOrDefault();

                // The aggregate always returns a row, so this branch is taken even when no report
                // matched. In that case the sums in the data are NULL.
                if (lstData != null)
                {
                    return lstData;
                }
                else
                {
                    // Falls back to a default-constructed BO, whose values are whatever that class
                    // initialises.
                    return new BC_TCMR04_TIEM_UV_BO();
                }
            }
            catch (Exception)
            {
                // An exception yields null, which callers must tell apart from a row of figures.
                return null;
            }
        }
    }
}

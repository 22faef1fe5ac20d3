/*
 * Reads and saves a monthly report that has one header row in BC_TCMR04_TIEM_UV and detail rows in
 * BC_TCMR04_TIEM_UV_CHI_TIET. Reads use raw Oracle SQL on the Entity Framework context, and saves
 * go through the generic repository. Each header lookup keeps only active rows (IS_ACTIVE = 0) for
 * a level (CAP), a location column picked by that level (TINH_ID at 2, HUYEN_ID at 3, XA_ID at 4),
 * a month and a year. The detail readers use that header lookup as a subquery to fetch its rows. A
 * separate query builds zero-filled rows from HUYEN. Every query method catches all exceptions and
 * returns null, so callers should treat null differently from an empty list.
 */
using AutoMapper;
using Business.CommonBusiness;
using DAL.Repository;
using log4net;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// The base constructor receives null. The repository is then built over the context passed
        /// in, or over a new Entities instance when none is given.
        /// </summary>
        public BCTCMR_04_TiemVaTinhHinhUVSSBusiness(Model.TCMR.Entities context = null)
            : base((Model.TCMR.Entities)null)
        {
            if (context == null){
                context = new Model.TCMR.Entities();}
            repository = new GenericRepository<BC_TCMR04_TIEM_UV>(context);
        }

        /// <summary>
        /// No parameter here is named context, so context refers to the inherited member. The
        /// repository is built over whatever the base constructor set from the connection string.
        /// </summary>
        public BCTCMR_04_TiemVaTinhHinhUVSSBusiness(string connectionString)
            : base(connectionString)
        {
            repository = new GenericRepository<BC_TCMR04_TIEM_UV>(context);
        }

        #region  PRIVATE
        /// <summary>
        /// Kiểm tra tồn tại báo cáo
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <param name="coso"></param>
        /// <returns></returns>
        public BC_TCMR04_TIEM_UV KiemTraBCTonTai(BaoCaoSearchParamBO SearchParam, Model.TCMR.COSOTIEMCHUNG coso)
        {
            // Parameters are added in the same order as their placeholders appear in the SQL text,
            // so the list matches whether the provider binds by name or by position.
            var Parameters = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();

            string query = "";
            query = @" SELECT *
                     FROM BC_TCMR04_TIEM_UV bc04
                     WHERE   bc04.IS_ACTIVE =0 AND bc04.CAP = :idCap ";
            // CAP picks which location column is filtered. Any value other than 2, 3 or 4 adds no
            // location filter, so the query then matches every active header at that level for the
            // month and year.
            int capId = SearchParam.CAP_ID;
            Parameters.Add(new OracleParameter("idCap", capId));
            if (capId == 2)
            {
                query += @" AND bc04.TINH_ID =:idLocation ";
                Parameters.Add(new OracleParameter("idLocation", SearchParam.TINH_ID));
            }
            else if (capId == 3)
            {
                query += @" AND bc04.HUYEN_ID =:idLocation ";
                Parameters.Add(new OracleParameter("idLocation", SearchParam.HUYEN_ID));
            }
            else if (capId == 4)
            {
                // At level 4 the id comes from coso.XA_ID instead of SearchParam, so coso must be
                // non-null only on this branch.
                query += @" AND bc04.XA_ID =:idLocation ";
                Parameters.Add(new OracleParameter("idLocation", coso.XA_ID));
            }
            query += " AND bc04.THANG =:thang AND bc04.NAM =:nam ";
            strSql.Append(query);
            // Month and year are bound as strings made from SearchParam, so 3 becomes "3" and 2024
            // becomes "2024" when compared with THANG and NAM.
            Parameters.Add(new OracleParameter("thang", SearchParam.THANG.ToString()));
            Parameters.Add(new OracleParameter("nam", SearchParam.NAM.ToString()));
            try
            {
                // FirstOrDefault returns null when no active header matches. There is no ORDER BY,
                // so if several headers match, which one comes back is not fixed.
                var lstRes = this.context.Database.SqlQuery<BC_TCMR04_TIEM_UV>(strSql.ToString(), Parameters.ToArray()).FirstOrDefault();
                return lstRes;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Kiểm tra có dữ liệu để tạo báo cáo
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <param name="coso"></param>
        /// <returns></returns>
        public BC_TCMR04_TIEM_UV CheckDSTiemVXUVvaTinhHinhBenhUVSS(BaoCaoSearchParamBO SearchParam, Model.TCMR.COSOTIEMCHUNG coso)
        {
            // Runs the same header lookup as KiemTraBCTonTai with the same filters and parameter
            // order. A non-null result means an active header exists for this level, location,
            // month and year.
            var Parameters = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();

            string query = "";
            query = @" SELECT *
                     FROM BC_TCMR04_TIEM_UV bc04
                     WHERE   bc04.IS_ACTIVE =0 AND bc04.CAP = :idCap ";
            int capId = SearchParam.CAP_ID;
            Parameters.Add(new OracleParameter("idCap", capId));
            if (capId == 2)
            {
                query += @" AND bc04.TINH_ID =:idLocation ";
                Parameters.Add(new OracleParameter("idLocation", SearchParam.TINH_ID));
            }
            else if (capId == 3)
            {
                query += @" AND bc04.HUYEN_ID =:idLocation ";
                Parameters.Add(new OracleParameter("idLocation", SearchParam.HUYEN_ID));
            }
            else if (capId == 4)
            {
                query += @" AND bc04.XA_ID =:idLocation ";
                Parameters.Add(new OracleParameter("idLocation", coso.XA_ID));
            }
            query += " AND bc04.THANG =:thang AND bc04.NAM =:nam ";
            strSql.Append(query);
            Parameters.Add(new OracleParameter("thang", SearchParam.THANG.ToString()));
            Parameters.Add(new OracleParameter("nam", SearchParam.NAM.ToString()));
            try
            {
                // Returns the first matching header, or null when there is none or when the query
                // throws.
                var lstRes = this.context.Database.SqlQuery<BC_TCMR04_TIEM_UV>(strSql.ToString(), Parameters.ToArray()).FirstOrDefault();
                return lstRes;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lấy danh sách tiêm và TH UVSS sau khi tạo
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <param name="coso"></param>
        /// <returns></returns>
        public List<BC_TCMR04_TIEM_UV_BO> GetDSTiemVXUVvaTinhHinhBenhUVSS(BaoCaoSearchParamBO SearchParam, Model.TCMR.COSOTIEMCHUNG coso)
        {
            var Parameters = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();

            string query = "";
            // Selects every detail row of the matching active header. Each NVL2(x, x, 0) turns a
            // null count into 0 and leaves other values unchanged: a null PNCT_UV1 comes back as
            // 0, and 5 stays 5. Unlike the edit and create readers, this query also returns the
            // _QUAN_LY columns. The column aliases match the BO property names, which lets
            // SqlQuery map them.
            query = @"SELECT bc04_chiTiet.DIA_PHUONG_ID 
                              , bc04_chiTiet.TEN_DIA_PHUONG
                              , bc04_chiTiet.CAP
      
                              , NVL2(bc04_chiTiet.PNCT_SO_DOI_TUONG,bc04_chiTiet.PNCT_SO_DOI_TUONG, 0) PNCT_SO_DOI_TUONG
                              , NVL2(bc04_chiTiet.PNCT_UV1,bc04_chiTiet.PNCT_UV1,0) PNCT_UV1
                              , NVL2(bc04_chiTiet.PNCT_UV1_QUAN_LY,bc04_chiTiet.PNCT_UV1_QUAN_LY,0) PNCT_UV1_QUAN_LY
                              , NVL2(bc04_chiTiet.PNCT_UV2,bc04_chiTiet.PNCT_UV2,0) PNCT_UV2
                              , NVL2(bc04_chiTiet.PNCT_UV2_QUAN_LY,bc04_chiTiet.PNCT_UV2_QUAN_LY,0) PNCT_UV2_QUAN_LY
                              , NVL2(bc04_chiTiet.PNCT_UV3,bc04_chiTiet.PNCT_UV3,0) PNCT_UV3
                              , NVL2(bc04_chiTiet.PNCT_UV3_QUAN_LY,bc04_chiTiet.PNCT_UV3_QUAN_LY,0) PNCT_UV3_QUAN_LY
                              , NVL2(bc04_chiTiet.PNCT_UV4,bc04_chiTiet.PNCT_UV4,0) PNCT_UV4
                              , NVL2(bc04_chiTiet.PNCT_UV4_QUAN_LY,bc04_chiTiet.PNCT_UV4_QUAN_LY,0) PNCT_UV4_QUAN_LY
                              , NVL2(bc04_chiTiet.PNCT_UV5,bc04_chiTiet.PNCT_UV5,0) PNCT_UV5
                              , NVL2(bc04_chiTiet.PNCT_UV5_QUAN_LY,bc04_chiTiet.PNCT_UV5_QUAN_LY,0) PNCT_UV5_QUAN_LY
      
                              , NVL2(bc04_chiTiet.PNKCT_SO_DOI_TUONG,bc04_chiTiet.PNKCT_SO_DOI_TUONG,0) PNKCT_SO_DOI_TUONG
                              , NVL2(bc04_chiTiet.PNKCT_UV1,bc04_chiTiet.PNKCT_UV1,0)        PNKCT_UV1
                              , NVL2(bc04_chiTiet.PNKCT_UV1_QUAN_LY,bc04_chiTiet.PNKCT_UV1_QUAN_LY ,0)     PNKCT_UV1_QUAN_LY
                              , NVL2(bc04_chiTiet.PNKCT_UV2,bc04_chiTiet.PNKCT_UV2,0)     PNKCT_UV2
                              , NVL2(bc04_chiTiet.PNKCT_UV2_QUAN_LY ,bc04_chiTiet.PNKCT_UV2_QUAN_LY ,0)    PNKCT_UV2_QUAN_LY                             
                              , NVL2(bc04_chiTiet.PNKCT_UV3,bc04_chiTiet.PNKCT_UV3,0)      PNKCT_UV3                         
                              , NVL2(bc04_chiTiet.PNKCT_UV3_QUAN_LY,bc04_chiTiet.PNKCT_UV3_QUAN_LY,0) PNKCT_UV3_QUAN_LY
                              , NVL2(bc04_chiTiet.CHET_SO_SINH_TONG,bc04_chiTiet.CHET_SO_SINH_TONG,0) CHET_SO_SINH_TONG
                              , NVL2(bc04_chiTiet.CHET_SO_SINH_DIEU_TRA,bc04_chiTiet.CHET_SO_SINH_DIEU_TRA,0) CHET_SO_SINH_DIEU_TRA
                              , NVL2(bc04_chiTiet.UVSS_MAC,bc04_chiTiet.UVSS_MAC,0)        UVSS_MAC         
                              , NVL2(bc04_chiTiet.UVSS_DIEU_TRA,bc04_chiTiet.UVSS_DIEU_TRA,0) UVSS_DIEU_TRA
                              , NVL2(bc04_chiTiet.UVSS_CHET,bc04_chiTiet.UVSS_CHET,0) UVSS_CHET
                              , NVL2(bc04_chiTiet.PUSTC_NHE,bc04_chiTiet.PUSTC_NHE,0) PUSTC_NHE
                              , NVL2(bc04_chiTiet.PUSTC_NANG,bc04_chiTiet.PUSTC_NANG,0) PUSTC_NANG
                               FROM BC_TCMR04_TIEM_UV_CHI_TIET bc04_chiTiet
                               WHERE bc04_chiTiet.BAO_CAO_ID = (SELECT bc04.BAO_CAO_ID 
                                                             FROM BC_TCMR04_TIEM_UV bc04
                                                             WHERE   bc04.IS_ACTIVE =0 AND bc04.CAP = :capId ";
            // The location filter is appended inside the open subquery, so it narrows which
            // header's BAO_CAO_ID is used, not the detail rows themselves.
            int capId = SearchParam.CAP_ID;
            Parameters.Add(new OracleParameter("capId", capId));
            if (capId == 2)
            {
                query += @" AND bc04.TINH_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", SearchParam.TINH_ID));
            }
            else if (capId == 3)
            {
                query += @" AND bc04.HUYEN_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", SearchParam.HUYEN_ID));
            }
            else if (capId == 4)
            {
                query += @" AND bc04.XA_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", coso.XA_ID));
            }
            // The closing parenthesis ends the scalar subquery. If no header matches, the subquery
            // yields null, the equality is never true, and the result is an empty list. If more
            // than one active header matches, Oracle raises a single-row subquery error, which the
            // catch turns into null.
            query += " AND bc04.THANG =:thang AND bc04.NAM =:nam) AND bc04_chiTiet.IS_ACTIVE = 0 ORDER BY   bc04_chiTiet.TEN_DIA_PHUONG";
            strSql.Append(query);
            Parameters.Add(new OracleParameter("thang", SearchParam.THANG.ToString()));
            Parameters.Add(new OracleParameter("nam", SearchParam.NAM.ToString()));
            try
            {
                // ToList runs the query and materializes all detail rows, sorted by
                // TEN_DIA_PHUONG.
                var lstRes = this.context.Database.SqlQuery<BC_TCMR04_TIEM_UV_BO>(strSql.ToString(), Parameters.ToArray()).ToList();
                if (lstRes != null)
                {
                    return lstRes;
                }
                return new List<BC_TCMR04_TIEM_UV_BO>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion


        #region TỈNH, HUYỆN, KHÚC XẠ

        /// <summary>
        /// Tạo danh sách tiêm và TH UVSS
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<BC_TCMR04_TIEM_UV_BO> GetDS_TaoCapTinh_TiemVXUVvaTinhHinhBenhUVSS(BaoCaoSearchParamBO SearchParam)
        {
            // Builds one row per active HUYEN whose TINH_ID matches SearchParam.TINH_ID. It uses
            // HUYEN_ID as DIA_PHUONG_ID and TENHUYEN as TEN_DIA_PHUONG, fixes CAP at 2, and sets
            // every count column to literal 0. No report table is read, so the rows reflect only
            // the current district list, sorted by name.
            var Parameters = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();

            string query = "";
            // The _QUAN_LY columns are not selected, so those BO properties are not filled from
            // this query.
            query = @"SELECT h.HUYEN_ID DIA_PHUONG_ID
                             , h.TENHUYEN  TEN_DIA_PHUONG
                             , 2    CAP       
                             , 0    PNCT_SO_DOI_TUONG
                             , 0    PNCT_UV1
                             , 0    PNCT_UV2
                             , 0    PNCT_UV3
                             , 0    PNCT_UV4
                             , 0    PNCT_UV5      
                             , 0    PNKCT_SO_DOI_TUONG
                             , 0    PNKCT_UV1       
                             , 0    PNKCT_UV2                                   
                             , 0    PNKCT_UV3
                             , 0    CHET_SO_SINH_TONG
                             , 0    CHET_SO_SINH_DIEU_TRA
                             , 0    UVSS_MAC                
                             , 0    UVSS_DIEU_TRA
                             , 0    UVSS_CHET
                             , 0    PUSTC_NHE
                             , 0    PUSTC_NANG
                                                  FROM HUYEN h 
                                                  WHERE h.IS_ACTIVE =0  AND h.TINH_ID = :idParent  
                                                  ORDER BY h.TENHUYEN";
            // Only one parameter is bound. A TINH_ID with no active HUYEN rows gives an empty
            // list.
            Parameters.Add(new OracleParameter("idParent", SearchParam.TINH_ID));
            strSql.Append(query);
            try
            {
                var lstRes = this.context.Database.SqlQuery<BC_TCMR04_TIEM_UV_BO>(strSql.ToString(), Parameters.ToArray()).ToList();
                if (lstRes != null)
                {
                    return lstRes;
                }
                return new List<BC_TCMR04_TIEM_UV_BO>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lấy danh sách tiêm và TH UVSS mới tạo
        /// </summary>
        /// <param name="THANG_BAO_CAO"></param>
        /// <param name="THANG"></param>
        /// <param name="NAM"></param>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public List<BC_TCMR04_TIEM_UV_BO> GetTaoTiemVXUVvaTinhHinhBenhUVSS(String THANG_BAO_CAO, String THANG, String NAM, UserInfoBO userInfo)
        {
            // Reads the detail rows of the active header for the caller's own level and location,
            // taken from userInfo instead of a search object. Month and year are bound exactly as
            // the strings passed in, with no conversion.
            var Parameters = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();

            string query = "";
            // Counts are selected without NVL2, so null columns come back as stored. The _QUAN_LY
            // columns are not read.
            query = @"SELECT bc04_chiTiet.DIA_PHUONG_ID 
                              , bc04_chiTiet.TEN_DIA_PHUONG
                              , bc04_chiTiet.CAP
      
                              , bc04_chiTiet.PNCT_SO_DOI_TUONG
                              , bc04_chiTiet.PNCT_UV1
                              , bc04_chiTiet.PNCT_UV2
                              , bc04_chiTiet.PNCT_UV3
                              , bc04_chiTiet.PNCT_UV4
                              , bc04_chiTiet.PNCT_UV5
      
                              , bc04_chiTiet.PNKCT_SO_DOI_TUONG
                              , bc04_chiTiet.PNKCT_UV1       
                              , bc04_chiTiet.PNKCT_UV2                                   
                              , bc04_chiTiet.PNKCT_UV3
                              , bc04_chiTiet.CHET_SO_SINH_TONG
                              , bc04_chiTiet.CHET_SO_SINH_DIEU_TRA
                              , bc04_chiTiet.UVSS_MAC                
                              , bc04_chiTiet.UVSS_DIEU_TRA
                              , bc04_chiTiet.UVSS_CHET
                              , bc04_chiTiet.PUSTC_NHE
                              , bc04_chiTiet.PUSTC_NANG
                               FROM BC_TCMR04_TIEM_UV_CHI_TIET bc04_chiTiet
                               WHERE bc04_chiTiet.BAO_CAO_ID = (SELECT bc04.BAO_CAO_ID 
                                                             FROM BC_TCMR04_TIEM_UV bc04
                                                             WHERE   bc04.IS_ACTIVE =0 AND bc04.CAP = :capId ";
            // userInfo.RoleID is used as the CAP value. RoleID 2 filters by TinhID, 3 by HuyenID
            // and 4 by XaID; any other value leaves the header unfiltered by location.
            int capId = userInfo.RoleID;
            Parameters.Add(new OracleParameter("capId", capId));
            if (capId == 2)
            {
                query += @" AND bc04.TINH_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", userInfo.TinhID));
            }
            else if (capId == 3)
            {
                query += @" AND bc04.HUYEN_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", userInfo.HuyenID));
            }
            else if (capId == 4)
            {
                query += @" AND bc04.XA_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", userInfo.XaID));
            }

            // No ORDER BY is added here, so the order of the detail rows is not fixed, unlike the
            // other detail readers.
            query += " AND bc04.THANG =:thang AND bc04.NAM =:nam) AND bc04_chiTiet.IS_ACTIVE = 0";

            strSql.Append(query);
            // thang and nam are added after idParent to follow the placeholder order in the
            // finished SQL.
            Parameters.Add(new OracleParameter("thang", THANG));
            Parameters.Add(new OracleParameter("nam", NAM));

            try
            {
                // The scalar subquery behaves as in the other detail readers: no match gives an
                // empty list, and several matching headers raise an error, which becomes null.
                var lstRes = this.context.Database.SqlQuery<BC_TCMR04_TIEM_UV_BO>(strSql.ToString(), Parameters.ToArray()).ToList();
                if (lstRes != null)
                {
                    return lstRes;
                }
                return new List<BC_TCMR04_TIEM_UV_BO>();
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Lưu báo cáo
        /// </summary>
        /// <param name="BaoCao"></param>
        /// <returns></returns>
        public decimal SaveBC04(BC_TCMR04_TIEM_UV BaoCao)
        {
            // A BAO_CAO_ID of 0 marks a new header, which is inserted. Any other id is treated as
            // an existing row and updated. Each branch calls Save itself, so the change is written
            // before the id is read back.
            try
            {
                if (BaoCao.BAO_CAO_ID == 0)
                {
                    this.repository.Insert(BaoCao);
                    this.repository.Save();
                }
                else //update
                {
                    this.repository.Update(BaoCao);
                    this.repository.Save();
                }
                // The id is read from the entity after saving. For an insert it reflects any key
                // the save wrote back onto the entity.
                return BaoCao.BAO_CAO_ID;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message. The
                // original exception type, inner exception and stack trace are not kept.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sửa lại danh sách tiêm và TH UVSS
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <param name="coso"></param>
        /// <returns></returns>
        public List<BC_TCMR04_TIEM_UV_BO> GetSuaTiemVXUVvaTinhHinhBenhUVSS(BaoCaoSearchParamBO SearchParam, Model.TCMR.COSOTIEMCHUNG coso)
        {
            // Returns the same detail rows as GetDSTiemVXUVvaTinhHinhBenhUVSS, with the same
            // filters and ordering. The difference is that counts are not passed through NVL2, so
            // nulls stay null, and the _QUAN_LY columns are left out.
            var Parameters = new List<OracleParameter>();
            StringBuilder strSql = new StringBuilder();

            string query = "";
            query = @"SELECT bc04_chiTiet.DIA_PHUONG_ID 
                              , bc04_chiTiet.TEN_DIA_PHUONG
                              , bc04_chiTiet.CAP
      
                              , bc04_chiTiet.PNCT_SO_DOI_TUONG
                              , bc04_chiTiet.PNCT_UV1
                              , bc04_chiTiet.PNCT_UV2
                              , bc04_chiTiet.PNCT_UV3
                              , bc04_chiTiet.PNCT_UV4
                              , bc04_chiTiet.PNCT_UV5
      
                              , bc04_chiTiet.PNKCT_SO_DOI_TUONG
                              , bc04_chiTiet.PNKCT_UV1       
                              , bc04_chiTiet.PNKCT_UV2                                   
                              , bc04_chiTiet.PNKCT_UV3
                              , bc04_chiTiet.CHET_SO_SINH_TONG
                              , bc04_chiTiet.CHET_SO_SINH_DIEU_TRA
                              , bc04_chiTiet.UVSS_MAC                
                              , bc04_chiTiet.UVSS_DIEU_TRA
                              , bc04_chiTiet.UVSS_CHET
                              , bc04_chiTiet.PUSTC_NHE
                              , bc04_chiTiet.PUSTC_NANG
                               FROM BC_TCMR04_TIEM_UV_CHI_TIET bc04_chiTiet
                               WHERE bc04_chiTiet.BAO_CAO_ID = (SELECT bc04.BAO_CAO_ID 
                                                             FROM BC_TCMR04_TIEM_UV bc04
                                                             WHERE   bc04.IS_ACTIVE =0 AND bc04.CAP = :capId ";
            // SearchParam.CAP_ID picks the location column, as in the other readers. At level 4,
            // coso supplies XA_ID and must be non-null.
            int capId = SearchParam.CAP_ID;
            Parameters.Add(new OracleParameter("capId", capId));
            if (capId == 2)
            {
                query += @" AND bc04.TINH_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", SearchParam.TINH_ID));
            }
            else if (capId == 3)
            {
                query += @" AND bc04.HUYEN_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", SearchParam.HUYEN_ID));
            }
            else if (capId == 4)
            {
                query += @" AND bc04.XA_ID =:idParent ";
                Parameters.Add(new OracleParameter("idParent", coso.XA_ID));
            }

            // Closes the subquery, keeps only active detail rows and sorts them by TEN_DIA_PHUONG.
            query += " AND bc04.THANG =:thang AND bc04.NAM =:nam) AND bc04_chiTiet.IS_ACTIVE = 0 ORDER BY   bc04_chiTiet.TEN_DIA_PHUONG";

            strSql.Append(query);
            Parameters.Add(new OracleParameter("thang", SearchParam.THANG.ToString()));
            Parameters.Add(new OracleParameter("nam", SearchParam.NAM.ToString()));

            try
            {
                // An empty list means no matching header or no active detail rows. Null means the
                // query threw, for example when several active headers match.
                var lstRes = this.context.Database.SqlQuery<BC_TCMR04_TIEM_UV_BO>(strSql.ToString(), Parameters.ToArray()).ToList();
                if (lstRes != null)
                {
                    return lstRes;
                }
                return new List<BC_TCMR04_TIEM_UV_BO>();
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

    }
}

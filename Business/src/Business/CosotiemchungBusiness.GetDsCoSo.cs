/*
 * Looks up vaccination facilities in the COSOTIEMCHUNG table by area, classification and level,
 * and returns either one facility id, a list of id/name pairs, or full facility rows. Each method
 * starts from a fixed SELECT and adds AND clauses only for the filters that were supplied. Every
 * filter value is bound as a named parameter. Queries run through one of three paths:
 * context.Database.SqlQuery with OracleParameter, the inherited Query helper, or Dapper on a
 * connection from GetDbConnection. No state is shared between methods, and each call builds its
 * own query text and parameters, so they can be called in any order.
 */
using Business.CommonBusiness;
using Business.DTO;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class CosotiemchungBusiness : GenericBussiness<COSOTIEMCHUNG>
    {
        /// <summary>
        /// Lấy đơn vị tiêm phòng quản lý hiện trạng Văn chuyển rác y tế
        /// </summary>
        /// <param name="tinhID">Mã Tỉnh</param>
        /// <param name="huyenId">Mã Huyện</param>
        /// <param name="xaId">Mã Xã</param>
        /// <param name="vungMien">Mã Vùng Miền</param>
        /// <returns></returns>
        public int GetCoSoIdYTDPByParams(int? tinhID, int? huyenId, int? xaId, int? vungMien)
        {
            /// Tạo danh sách Parameters key - value
            List<OracleParameter> parameters = new List<OracleParameter>();
            /// Tạo điều kiện khởi tạo
            var additionQuery = "";

            StringBuilder query = new StringBuilder();

            /// Kiểm tra xem có phải điều kiện Xã không
            if (xaId > 0)
            {
                /// Tạo tiếp điều kiện Xã
                additionQuery = @" AND cs.TINH_ID =:pTinhId
                         AND cs.HUYEN_ID =:pHuyenId
                         AND cs.XA_ID =:pXaId
                         AND cs.HINHTHUC = 3 ";

                /// Tạo thêm keys và values
                parameters.Add(new OracleParameter("pTinhId", tinhID));
                // Parameters are added in the same order their placeholders appear in
                // additionQuery, which keeps the binding correct even if the provider binds by
                // position rather than by name.
                parameters.Add(new OracleParameter("pHuyenId", huyenId));
                parameters.Add(new OracleParameter("pXaId", xaId));
            }
            /// Nếu mà không phải điều kiện Xã
            else
            {
                /// Kiểm tra xem có phải điều kiện Huyện ko
                if (huyenId > 0)
                {
                    /// Tạo điều kiện Huyện
                    additionQuery = @" AND cs.TINH_ID =:pTinhId
                         AND cs.HUYEN_ID =:pHuyenId
                         AND cs.HINHTHUC = 3 ";

                    // A null or non-positive xaId reaches this branch, because a lifted comparison
                    // such as null > 0 is false. With huyenId 12 and tinhId 1, the query matches
                    // TINH_ID 1, HUYEN_ID 12 and HINHTHUC 3.
                    parameters.Add(new OracleParameter("pTinhId", tinhID));
                    parameters.Add(new OracleParameter("pHuyenId", huyenId));
                }
                /// Nếu không phải điều kiện Huyện
                else 
                {
                    /// Kiểm tra xem có phải điều kiện Tỉnh không
                    if (tinhID > 0)
                    {
                        /// Tạo điều kiện Tỉnh
                        additionQuery = @" AND cs.TINH_ID =:pTinhId 
                         AND cs.HINHTHUC = 2 ";

                        // The province level uses HINHTHUC 2 and ignores vungMien, even when
                        // vungMien is also supplied.
                        parameters.Add(new OracleParameter("pTinhId", tinhID));
                    }
                    /// Nếu không phải điều kiện tỉnh
                    else 
                    {
                        /// Kiểm tra có phải điều kiện Vùng Miền
                        if (vungMien > 0)
                        {
                            /// Tạo điều kiện vùng miền
                            additionQuery = @" AND cs.VUNG_MIEN_ID =:pVungMienId 
                             AND cs.HINHTHUC = 1 ";

                            // The region filter is used only when tinhID, huyenId and xaId are all
                            // null or non-positive. If vungMien is also not positive, the branch
                            // below matches HINHTHUC 0 with no area filter at all.
                            parameters.Add(new OracleParameter("pVungMienId", vungMien));
                        }
                        /// Còn lại là toàn quốc
                        else 
                        {
                            /// Tạo điều kiện Toàn Quốc
                            additionQuery = @" AND cs.HINHTHUC = 0 ";
                        }
                    }
                }
            }

            /// Tạo câu truy vấn
            query.Append(@"SELECT cs.COSO_ID FROM COSOTIEMCHUNG cs
                         WHERE cs.IS_ACTIVE =0 ");
            // additionQuery starts with a space and sits between the IS_ACTIVE filter and the
            // trailing PHANLOAI/LINH_VUC filters, so every branch yields a well-formed WHERE
            // clause.
            query.Append(additionQuery);
            query.Append(@" AND cs.PHANLOAI =0 
                         AND cs.LINH_VUC =1 ");

            // FirstOrDefault returns 0 when no row matches. If several rows match, it returns
            // whichever comes first, since there is no ORDER BY.
            return context.Database.SqlQuery<int>(query.ToString(), parameters.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Runs the same query as the region branch of GetCoSoIdYTDPByParams, with PHANLOAI 0,
        /// HINHTHUC 1 and LINH_VUC 1 hard-coded. It returns 0 when nothing matches.
        /// </summary>
        public int GetCoSoIdByVungMienId(int vungMienId)
        {
            string query = @"SELECT COSO_ID
                    FROM COSOTIEMCHUNG
                    WHERE PHANLOAI   = 0
                    AND IS_ACTIVE    = 0
                    AND HINHTHUC     = 1
                    AND LINH_VUC     = 1
                    AND VUNG_MIEN_ID = :pVUNG_MIEN_ID";

            DynamicParameters parameter = new DynamicParameters();
            parameter.Add("pVUNG_MIEN_ID", vungMienId);

            // This goes through the inherited Query helper with Dapper DynamicParameters, instead
            // of the OracleParameter list used above.
            return Query<int>(query, parameter).FirstOrDefault();
        }

        /// <summary>
        /// A null loaiCoSo or tinhId means no filter on that column. A null huyenId or xaId instead
        /// requires the column itself to be NULL. For example, tinhId 1 with both others null
        /// returns only facilities with TINH_ID 1 and no district or commune.
        /// </summary>
        public async Task<List<CoSoDTO>> GetDsCoSo(int? loaiCoSo, int? tinhId, int? huyenId, int? xaId)
        {
            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT
                                    COSO_ID AS CO_SO_ID,
                                    TENCOSO AS TEN_CO_SO
                                FROM
                                    COSOTIEMCHUNG
                                WHERE
                                    IS_ACTIVE = 0");
            DynamicParameters parametter = new DynamicParameters();
            if (loaiCoSo != null)
            {
                query.AppendLine("AND PHANLOAI = :LoaiCoSo");
                parametter.Add("LoaiCoSo", loaiCoSo);
            }
            if (tinhId != null)
            {
                query.AppendLine(" AND TINH_ID = :TinhId");
                parametter.Add("TinhId", tinhId);
            }
            if (huyenId != null)
            {
                query.AppendLine(" AND HUYEN_ID = :HuyenId");
                parametter.Add("HuyenId", huyenId);
            }
            else
            {
                // This restricts results to the level above district, rather than leaving the
                // district unfiltered.
                query.AppendLine(" AND HUYEN_ID IS NULL");
            }
            if (xaId != null)
            {
                query.AppendLine(" AND XA_ID = :XaId");
                parametter.Add("XaId", xaId);
            }
            else
            {
                query.AppendLine("AND XA_ID IS NULL");
            }
            // A fresh connection is opened per call and disposed by the using block when the
            // method returns.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Dapper fills CoSoDTO by matching the column aliases CO_SO_ID and TEN_CO_SO to
                // its members.
                var result = await connection.QueryAsync<CoSoDTO>(query.ToString(), parametter);
                connection.Close();
                return result.ToList();
            }
        }

        /// <summary>
        /// Applies the same filter rules as GetDsCoSo, but the inner join keeps only facilities
        /// that have a DAI_LY row with IS_ACTIVE 0. A facility with several such rows is returned
        /// once per row, since there is no DISTINCT.
        /// </summary>
        public async Task<List<CoSoDTO>> GetDsDaiLy(int? loaiCoSo, int? tinhId, int? huyenId, int? xaId)
        {
            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT
                                    cs.COSO_ID AS CO_SO_ID,
                                    cs.TENCOSO AS TEN_CO_SO
                                FROM
                                    COSOTIEMCHUNG cs
                                JOIN DAI_LY dl on dl.CO_SO_ID = cs.COSO_ID
                                WHERE
                                    cs.IS_ACTIVE = 0  and dl.IS_ACTIVE = 0 ");
            DynamicParameters parametter = new DynamicParameters();
            if (loaiCoSo != null)
            {
                query.AppendLine("AND cs.PHANLOAI = :LoaiCoSo");
                parametter.Add("LoaiCoSo", loaiCoSo);
            }
            if (tinhId != null)
            {
                query.AppendLine(" AND cs.TINH_ID = :TinhId");
                parametter.Add("TinhId", tinhId);
            }
            if (huyenId != null)
            {
                query.AppendLine(" AND cs.HUYEN_ID = :HuyenId");
                parametter.Add("HuyenId", huyenId);
            }
            else
            {
                query.AppendLine(" AND cs.HUYEN_ID IS NULL");
            }
            if (xaId != null)
            {
                query.AppendLine(" AND cs.XA_ID = :XaId");
                parametter.Add("XaId", xaId);
            }
            else
            {
                query.AppendLine("AND cs.XA_ID IS NULL");
            }
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var result = await connection.QueryAsync<CoSoDTO>(query.ToString(), parametter);
                connection.Close();
                return result.ToList();
            }
        }

        /// <summary>
        /// hinhThuc starts at 0, and each supplied area filter overwrites it in order: region 2,
        /// province 3, district 4. The most specific area supplied therefore decides the level,
        /// while every supplied area still adds its own filter.
        /// </summary>
        public async Task<List<CoSoDTO>> GetDsCoSoBaoCao(int[] dsLoaiCoSoIds, int? vungMienId, int? tinhId, int? huyenId)
        {
            int hinhThuc = 0;
            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT
                                    COSO_ID AS CO_SO_ID,
                                    TENCOSO AS TEN_CO_SO
                                FROM
                                    COSOTIEMCHUNG
                                WHERE
                                    IS_ACTIVE = 0");
            DynamicParameters parametter = new DynamicParameters();
            if (dsLoaiCoSoIds != null && dsLoaiCoSoIds.Length > 0)
            {
                // Dapper expands the int array into an IN list with one parameter per element. A
                // null or empty array skips the PHANLOAI filter entirely.
                query.AppendLine(" AND PHANLOAI IN :LoaiCoSo");
                parametter.Add("LoaiCoSo", dsLoaiCoSoIds);
            }
            if (vungMienId != null)
            {
                query.AppendLine(" AND VUNG_MIEN_ID = :VungMienId");
                parametter.Add("VungMienId", vungMienId);
                hinhThuc = 2;
            }
            if (tinhId != null)
            {
                query.AppendLine(" AND TINH_ID = :TinhId");
                parametter.Add("TinhId", tinhId);
                hinhThuc = 3;
            }
            if (huyenId != null)
            {
                query.AppendLine(" AND HUYEN_ID = :HuyenId ");
                parametter.Add("HuyenId", huyenId);
                hinhThuc = 4;
            }
            // PHANLOAI 0 rows must sit exactly at hinhThuc, and all other types one level lower.
            // With only tinhId 7, for example, hinhThuc is 3, so the query returns PHANLOAI 0 rows
            // with HINHTHUC 3 plus other types with HINHTHUC 2. With no area at all, the values
            // compared are 0 and -1.
            query.AppendLine(" AND ((PHANLOAI = 0 AND HINHTHUC = :HinhThuc) OR (PHANLOAI != 0 AND HINHTHUC = :HinhThuc -1 )) ");
            parametter.Add("HinhThuc", hinhThuc);
            // Sorting by PHANLOAI first groups each facility type together, with names sorted
            // within each group.
            query.AppendLine(" ORDER BY PHANLOAI, TENCOSO ");
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var result = await connection.QueryAsync<CoSoDTO>(query.ToString(), parametter);
                connection.Close();
                return result.ToList();
            }
        }
        /// <summary>
        /// Unlike GetDsCoSoBaoCao, every PHANLOAI must match the single hinhThuc value. An extra
        /// NULL check on HUYEN_ID or XA_ID, kept in vbHInhthuc, narrows the level further.
        /// </summary>
        public async Task<List<CoSoDTO>> GetDsCoSoBaoCaoTHCSDTtheoDT(int[] dsLoaiCoSoIds, int? vungMienId, int? tinhId, int? huyenId)
        {
            int hinhThuc = 0;
            string vbHInhthuc = "";
            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT
                                    COSO_ID AS CO_SO_ID,
                                    TENCOSO AS TEN_CO_SO
                                FROM
                                    COSOTIEMCHUNG
                                WHERE
                                    IS_ACTIVE = 0");
            DynamicParameters parametter = new DynamicParameters();
            if (dsLoaiCoSoIds != null && dsLoaiCoSoIds.Length > 0)
            {
                query.AppendLine(" AND PHANLOAI IN :LoaiCoSo");
                parametter.Add("LoaiCoSo", dsLoaiCoSoIds);
            }
            // Both branches set hinhThuc 2 and HUYEN_ID null, so with no area supplied the query
            // returns all HINHTHUC 2 facilities that have no district.
            if (vungMienId == null)
            {
                vbHInhthuc = " AND HUYEN_ID is null ";
                hinhThuc = 2;
            }
            if (vungMienId != null)
            {
                query.AppendLine(" AND VUNG_MIEN_ID = :VungMienId ");
                parametter.Add("VungMienId", vungMienId);
                hinhThuc = 2;
                vbHInhthuc = "AND HUYEN_ID is null ";
            }
            if (tinhId != null)
            {
                query.AppendLine(" AND TINH_ID = :TinhId ");
                parametter.Add("TinhId", tinhId);
                hinhThuc = 3;
                // At province level, hinhThuc is 3 and facilities must have no commune; district
                // rows are still allowed.
                vbHInhthuc = "AND XA_ID is null";
            }
            if (huyenId != null)
            {
                query.AppendLine(" AND HUYEN_ID = :HuyenId ");
                parametter.Add("HuyenId", huyenId);
                hinhThuc = 4;
                // Supplying a district sets hinhThuc 4 and clears the extra NULL check. HUYEN_ID
                // is then already fixed by the parameter.
                vbHInhthuc = "";
            }
            // vbHInhthuc is always one of the fixed literals above and is appended as raw SQL
            // text, while every user value stays a bound parameter.
            query.AppendLine("  AND HINHTHUC = :HinhThuc  " + vbHInhthuc);
            parametter.Add("HinhThuc", hinhThuc);
            query.AppendLine(" ORDER BY PHANLOAI, TENCOSO ");
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var result = await connection.QueryAsync<CoSoDTO>(query.ToString(), parametter);
                connection.Close();
                return result.ToList();
            }
        }
        /// <summary>
        /// Follows GetDsCoSoBaoCaoTHCSDTtheoDT, with an added commune filter that also sets
        /// hinhThuc 4 and clears the extra NULL check.
        /// </summary>
        public async Task<List<CoSoDTO>> GetDsCoSoBaoCaoCovid(int[] dsLoaiCoSoIds, int? vungMienId, int? tinhId, int? huyenId, int? xaId)
        {
            int hinhThuc = 0;
            string vbHInhthuc = "";
            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT
                                    COSO_ID AS CO_SO_ID,
                                    TENCOSO AS TEN_CO_SO
                                FROM
                                    COSOTIEMCHUNG
                                WHERE
                                    IS_ACTIVE = 0");
            DynamicParameters parametter = new DynamicParameters();
            if (dsLoaiCoSoIds != null && dsLoaiCoSoIds.Length > 0)
            {
                query.AppendLine(" AND PHANLOAI IN :LoaiCoSo");
                parametter.Add("LoaiCoSo", dsLoaiCoSoIds);
            }
            if (vungMienId == null)
            {
                vbHInhthuc = " AND HUYEN_ID is null ";
                hinhThuc = 2;
            }
            if (vungMienId != null)
            {
                query.AppendLine(" AND VUNG_MIEN_ID = :VungMienId ");
                parametter.Add("VungMienId", vungMienId);
                hinhThuc = 2;
                vbHInhthuc = "AND HUYEN_ID is null ";
            }
            if (tinhId != null)
            {
                query.AppendLine(" AND TINH_ID = :TinhId ");
                parametter.Add("TinhId", tinhId);
                hinhThuc = 3;
                vbHInhthuc = "AND XA_ID is null";
            }
            if (huyenId != null)
            {
                query.AppendLine(" AND HUYEN_ID = :HuyenId ");
                parametter.Add("HuyenId", huyenId);
                hinhThuc = 4;
                vbHInhthuc = "";
            }
            // With tinhId 1, huyenId null and xaId 9, for example, the province step first adds
            // XA_ID is null. This step then replaces it, giving TINH_ID 1, XA_ID 9 and HINHTHUC 4.
            if (xaId != null)
            {
                query.AppendLine(" AND XA_ID = :xaID ");
                parametter.Add("xaID", xaId);
                hinhThuc = 4;
                vbHInhthuc = "";
            }
            query.AppendLine("  AND HINHTHUC = :HinhThuc  " + vbHInhthuc);
            parametter.Add("HinhThuc", hinhThuc);
            query.AppendLine(" ORDER BY PHANLOAI, TENCOSO ");
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var result = await connection.QueryAsync<CoSoDTO>(query.ToString(), parametter);
                connection.Close();
                return result.ToList();
            }
        }


        /// <summary>
        /// The query is fixed to PHANLOAI 2, and each non-null area id narrows it further. cosoID
        /// is applied only when it is positive, so 0 or a negative value returns the whole filtered
        /// list.
        /// </summary>
        public async Task<List<CoSoDTO>> GetDsTenBenhVien(int? vungMienId, int? tinhId, int? huyenId, int? cosoID)
        {
            StringBuilder query = new StringBuilder();
            query.Append(@"SELECT
                                    COSO_ID AS CO_SO_ID,
                                    TENCOSO AS TEN_CO_SO
                                FROM
                                    COSOTIEMCHUNG
                                WHERE
                                    IS_ACTIVE = 0 AND PHANLOAI = 2 ");
            DynamicParameters parametter = new DynamicParameters();

            if (vungMienId != null)
            {
                query.AppendLine(" AND VUNG_MIEN_ID = :VungMienId ");
                parametter.Add("VungMienId", vungMienId);
            }
            if (tinhId != null)
            {
                query.AppendLine(" AND TINH_ID = :TinhId ");
                parametter.Add("TinhId", tinhId);
            }
            if (huyenId != null)
            {
                query.AppendLine(" AND HUYEN_ID = :HuyenId ");
                parametter.Add("HuyenId", huyenId);
            }

            if (cosoID != null && cosoID > 0)
            {
                query.AppendLine(" AND COSO_ID = :CoSoID ");
                parametter.Add("CoSoID", cosoID);
            }
            // Oracle accepts the select-list alias CO_SO_ID in ORDER BY, so results come back
            // sorted by facility id.
            query.AppendLine(" ORDER BY CO_SO_ID ");

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var result = await connection.QueryAsync<CoSoDTO>(query.ToString(), parametter);
                connection.Close();
                return result.ToList();
            }
        }

        /// <summary>
        /// Finds the facility linked to a login name. The inner join to DM_NGUOIDUNG requires an
        /// active user row. The left joins keep the facility even when its province, district or
        /// commune id has no matching row, in which case those name fields come back null.
        /// </summary>
        public CoSoDTO LayThongTinCoSoByTaiKhoan(string TenTaiKhoan)
        {
            string query = @" SELECT 
            cs.COSO_ID as CO_SO_ID,
            cs.TENCOSO as TEN_CO_SO,
            cs.EMAIL,
            cs.DIACHI as DIA_CHI,
            cs.DIENTHOAI as DIEN_THOAI,
            t.TINH_ID,
            t.TENTINH as TEN_TINH,
            h.TENHUYEN as TEN_HUYEN,
            h.HUYEN_ID,
            x.TENXA as TEN_XA,
            x.XA_ID
            FROM COSOTIEMCHUNG cs 
            JOIN DM_NGUOIDUNG nd on cs.COSO_ID = nd.COSO_ID 
            LEFT JOIN TINH t on cs.TINH_ID = t.TINH_ID
            LEFT JOIN HUYEN h on cs.HUYEN_ID = h.HUYEN_ID
            LEFT JOIN XA x on cs.XA_ID = x.XA_ID
            where
            cs.IS_ACTIVE = 0
            and nd.IS_ACTIVE = 0
            and UPPER(nd.TENDANGNHAP) = :P_TENDANGNHAP ";

            DynamicParameters parameter = new DynamicParameters();
            // The parameter is upper-cased here and compared with UPPER(TENDANGNHAP), which makes
            // the match case-insensitive. TenTaiKhoan must not be null, or ToUpper throws.
            parameter.Add("P_TENDANGNHAP", TenTaiKhoan.ToUpper());

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The method returns the first matching row, or null when no active user/facility
                // pair matches.
                var result = connection.Query<CoSoDTO>(query.ToString(), parameter).FirstOrDefault();
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Loads every active, named facility in one province. The selected column names map onto
        /// CoSoCache members by name.
        /// </summary>
        public List<CoSoCache> GetAllCoSoTiemChung(int tinhId)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine(@" SELECT  COSO_ID, TENCOSO, TINH_ID, HUYEN_ID, XA_ID, VUNG_MIEN_ID, PHANLOAI, HINHTHUC
                                    FROM COSOTIEMCHUNG cstc
                                    WHERE cstc.IS_ACTIVE = 0 and cstc.tencoso is not null and cstc.TINH_ID = :tinhId");
            DynamicParameters parameter = new DynamicParameters();
            parameter.Add("tinhId", tinhId);
            return Query<CoSoCache>(query.ToString(), parameter).ToList();
        }
        /// <summary>
        /// Lấy danh sách các cơ sở tiên chủng cấp xã để bổ sung thông tin cho các add on
        /// </summary>
        /// <returns></returns>
        public List<COSOTIEMCHUNG> GetAllCoSoXa()
        {
            // The only filters applied are IS_ACTIVE 0 and a non-null ma_cskcb; there is no level
            // or area filter. SELECT * fills every COSOTIEMCHUNG column.
            StringBuilder query = new StringBuilder();
            query.AppendLine(@" 
                                SELECT
                                     *
                                 FROM
                                     cosotiemchung
                                 WHERE
                                     is_active = 0
                                     AND ma_cskcb IS NOT NULL
                                ");
            return Query<COSOTIEMCHUNG>(query.ToString()).ToList();
        }

        /// <summary>
        /// Returns all active facilities with PHANLOAI 2 as full rows, with no area filter.
        /// </summary>
        public List<COSOTIEMCHUNG> GetAllCoSoBenhVien()
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine(@" SELECT * 
                                    FROM COSOTIEMCHUNG cstc
                                    WHERE cstc.IS_ACTIVE = 0
                                    AND cstc.PHANLOAI =2");
            return Query<COSOTIEMCHUNG>(query.ToString()).ToList();
        }
        /// <summary>
        /// Only TENCOSO is selected, so every other member of the returned COSOTIEMCHUNG keeps its
        /// default value. The result is null when the id is missing or the facility is not active.
        /// </summary>
        public COSOTIEMCHUNG GetTenBenhVienByID(int idBV)
        {
            StringBuilder query = new StringBuilder();
            List<OracleParameter> ListPamaram = new List<OracleParameter>();
            query.AppendLine(@" SELECT TENCOSO 
                                    FROM COSOTIEMCHUNG cstc
                                    WHERE cstc.IS_ACTIVE = 0
                                    AND cstc.COSO_ID =:pCoSoID ");
            ListPamaram.Add(new OracleParameter("pCoSoID", idBV));
            // This DynamicParameters object carries the value into the query; ListPamaram is not
            // passed to Query.
            DynamicParameters parameter = new DynamicParameters();
            parameter.Add("pCoSoID", idBV);
            return Query<COSOTIEMCHUNG>(query.ToString(), parameter).FirstOrDefault();
        }
    }
}

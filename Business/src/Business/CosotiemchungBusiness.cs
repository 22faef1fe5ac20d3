/*
 * Reads and updates vaccination facility rows (COSOTIEMCHUNG) through three paths: LINQ over All
 * or context, raw SQL through context.Database.SqlQuery, and the inherited Query/QueryAsync
 * helpers fed with Dapper DynamicParameters. Most lookups keep only active rows and narrow them by
 * area (region, province, district or commune id) and by the PHANLOAI and HINHTHUC codes. The two
 * LayDanhSachCoSoByCoSoQuanLy methods take their area filter from the managing facility passed in,
 * so the caller's own facility decides which rows come back. The name search builds one SQL text
 * and uses it for both a paged query and a count query, so the two agree on which rows match.
 * LuuThietLap is the only write: it updates a facility's contact fields.
 */
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using AutoMapper;
using Business.DTO;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness.DanhMuc;

namespace Business.Business
{
    public partial class CosotiemchungBusiness : GenericBussiness<COSOTIEMCHUNG>
    {
        /// <summary>
        /// Loads one active facility with its province, district and commune names. The left joins
        /// keep a facility even when an area id has no matching row; the name for that id is then
        /// null.
        /// </summary>
        public async Task<CoSoDTO> GetCoSoDtoById(int cosoId)
        {

            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string sql = @"SELECT c.COSO_ID as CO_SO_ID, c.DIACHI as DIA_CHI, c.DIENTHOAI as DIEN_THOAI, c.EMAIL,
                                    c.TENCOSO as TEN_CO_SO,
                                    c.MACOSO as MA_CO_SO,
                                    c.HINHTHUC as CAP_CO_SO,  
                                    c.PHANLOAI as LOAI_CO_SO,
                                    c.TINH_ID, c.HUYEN_ID, c.XA_ID, t.TENTINH as TEN_TINH, h.TENHUYEN as TEN_HUYEN, x.TENXA as TEN_XA
                                          FROM cosotiemchung c
                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                         WHERE c.is_active = 0 AND c.coso_id = :cosoId";
                var parameters = new DynamicParameters();
                parameters.Add("cosoId", cosoId);
                // The id is sent as the bound parameter :cosoId rather than pasted into the SQL
                // text.
                var coSo = await QueryFirstAsync<CoSoDTO>(sql, parameters, transaction: null);
                connection.Close();
                return coSo;
            }
        }

        public COSOTIEMCHUNG GetCoSoTinhByTinhID(int TinhID)
        {
            // The first active facility in the province with PHANLOAI 0 and HINHTHUC 2.
            // GetCoSoBenhVienByCap pairs level 2 with a province filter. Returns null when none
            // matches.
            return All.Where(o => o.TINH_ID == (int?)TinhID && o.IS_ACTIVE == ((short)0) && o.PHANLOAI == 0 && o.HINHTHUC == 2).FirstOrDefault();
        }

        public COSOTIEMCHUNG GetCoSoHuyenByHuyenID(int HuyenID)
        {
            // Same as the province lookup, but by district with HINHTHUC 3, the level
            // GetCoSoBenhVienByCap pairs with a district filter.
            return context.COSOTIEMCHUNG.Where(o => o.HUYEN_ID == (int?)HuyenID && o.IS_ACTIVE == ((short)0) && o.PHANLOAI == 0 && o.HINHTHUC == 3).FirstOrDefault();
        }

        /// <summary>
        /// Lists active facilities of type loai_co_so at level cap_xem. cap_xem is used twice: as
        /// the HINHTHUC value and to pick the area column that cap_id must match.
        /// </summary>
        public List<CoSoDTO> GetCoSoBenhVienByCap(short loai_co_so, int cap_xem, decimal? cap_id)
        {
            StringBuilder sbSql = new StringBuilder();
            List<OracleParameter> init_params = new List<OracleParameter>();
            sbSql.AppendLine(@" SELECT * 
                                    FROM COSOTIEMCHUNG cstc
                                    WHERE cstc.IS_ACTIVE = 0
                                    AND cstc.PHANLOAI =:loai_co_so
                                    AND cstc.HINHTHUC =:hinh_thuc");
            #region Add param
            init_params.Add(new OracleParameter("loai_co_so", loai_co_so));
            init_params.Add(new OracleParameter("hinh_thuc", cap_xem));
            #endregion
            #region Tìm toàn quốc, khu vực, tỉnh, huyện
            // 0 adds no area filter, 1 filters by region, 2 by province and 3 by district. Any
            // other value also adds no area filter, so only type and level narrow the rows. CAP_ID
            // is bound only in the branches that use it.
            if (cap_xem == 0)
            {
                //toàn quốc
                sbSql.AppendLine("   ");
            }
            else if (cap_xem == 1)
            {
                //vùng miền
                sbSql.AppendLine(" AND cstc.VUNG_MIEN_ID =:CAP_ID ");
                init_params.Add(new OracleParameter("CAP_ID", cap_id));
            }
            else if (cap_xem == 2)
            {
                sbSql.AppendLine(" AND cstc.TINH_ID =:CAP_ID  ");
                init_params.Add(new OracleParameter("CAP_ID", cap_id));
            }
            else if (cap_xem == 3)
            {
                sbSql.AppendLine(" AND cstc.HUYEN_ID =:CAP_ID ");
                init_params.Add(new OracleParameter("CAP_ID", cap_id));
            }
            #endregion

            // Runs through the EF context with OracleParameter objects, not through the Dapper
            // helpers that the other queries use.
            var list_coso = context.Database.SqlQuery<COSOTIEMCHUNG>(sbSql.ToString(), init_params.ToArray()).ToList();

            // An empty result returns null, not an empty list, so callers must check for null
            // before iterating.
            if (list_coso != null && list_coso.Count > 0)
            {
                // Only the id and name are copied into each DTO. Every other CoSoDTO field keeps
                // its default value.
                return list_coso.Select(c => new CoSoDTO { CO_SO_ID = c.COSO_ID, TEN_CO_SO = c.TENCOSO }).ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the facilities that the given facility manages, as id and name pairs.
        /// </summary>
        public List<CoSoDTO> LayDanhSachCoSoByCoSoQuanLy(COSOTIEMCHUNG coso)
        {
            var sql = new StringBuilder();
            var parameters = new DynamicParameters();

            sql.AppendLine(@"  SELECT  cstc.COSO_ID CO_SO_ID,
                                                cstc.TENCOSO TEN_CO_SO
                                        FROM COSOTIEMCHUNG cstc
                                        WHERE cstc.IS_ACTIVE =0 ");

            // KetHopTYT facilities see every active facility in their own area, at the scope named
            // by their HINHTHUC. BenhVien and YTeDuPhong facilities see only themselves. Any other
            // PHANLOAI, or a HINHTHUC outside the four cases, adds no filter, so every active
            // facility is returned.
            switch (coso.PHANLOAI)
            {
                case Constants.PHAN_LOAI_COSO.KetHopTYT:
                    {
                        switch (coso.HINHTHUC)
                        {
                            case Constants.PHAM_VI_DOI_TUONG.Tinh:
                                sql.AppendLine(" AND cstc.TINH_ID =:pTINH_ID ");
                                parameters.Add("pTINH_ID", coso.TINH_ID);
                                break;
                            case Constants.PHAM_VI_DOI_TUONG.VungMien:
                                sql.AppendLine(" AND cstc.VUNG_MIEN_ID =:pVUNG_MIEN_ID  ");
                                parameters.Add("pVUNG_MIEN_ID", coso.VUNG_MIEN_ID);
                                break;
                            case Constants.PHAM_VI_DOI_TUONG.Huyen:
                                sql.AppendLine(" AND cstc.HUYEN_ID =:pHUYEN_ID ");
                                parameters.Add("pHUYEN_ID", coso.HUYEN_ID);
                                break;
                            case Constants.PHAM_VI_DOI_TUONG.Xa:
                                sql.AppendLine(" AND cstc.XA_ID =:pXA_ID ");
                                parameters.Add("pXA_ID", coso.XA_ID);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                // BenhVien and YTeDuPhong share one branch by falling through the empty case.
                case Constants.PHAN_LOAI_COSO.BenhVien:
                case Constants.PHAN_LOAI_COSO.YTeDuPhong:
                    {
                        sql.AppendLine(" AND cstc.COSO_ID =:pCOSO_BV_ID ");
                        parameters.Add("pCOSO_BV_ID", coso.COSO_ID);
                        break;
                    }
            }

            return Query<CoSoDTO>(sql.ToString(), parameters).ToList();
        }

        /// <summary>
        /// Keyword search over the facilities that coso manages, 20 rows per page. It applies the
        /// same area filter as LayDanhSachCoSoByCoSoQuanLy, then matches the keyword against the
        /// facility, commune, district or province name.
        /// </summary>
        public List<CoSoDTO> LayDanhSachCoSoByCoSoQuanLyTheoKey(COSOTIEMCHUNG coso, string keyword, int page)
        {
            var sql = new StringBuilder();
            var parameters = new DynamicParameters();

            // ROW_NUMBER gives every matching row a 1-based position in name order. The outer
            // query then keeps only one page of these positions.
            sql.AppendLine(@"SELECT * FROM (SELECT c.coso_id AS CO_SO_ID, 
                              c.tencoso AS TEN_CO_SO,
                              t.tentinh AS TEN_TINH,
                              h.tenhuyen AS TEN_HUYEN,
                              x.tenxa AS TEN_XA,
                              ROW_NUMBER() OVER (ORDER BY c.tencoso, x.tenxa, h.tenhuyen, t.tentinh) as ROW_NO
                            FROM cosotiemchung c
                            LEFT JOIN tinh t
                            ON c.tinh_id = t.tinh_id
                            LEFT JOIN huyen h
                            ON c.huyen_id = h.huyen_id
                            LEFT JOIN xa x
                            ON c.xa_id = x.xa_id
                            WHERE  c.is_active = 0 ");

            // This switch matches the one in LayDanhSachCoSoByCoSoQuanLy, except that the columns
            // carry the c alias of this query.
            switch (coso.PHANLOAI)
            {
                case Constants.PHAN_LOAI_COSO.KetHopTYT:
                    {
                        switch (coso.HINHTHUC)
                        {
                            case Constants.PHAM_VI_DOI_TUONG.Tinh:
                                sql.AppendLine(" AND c.TINH_ID =:pTINH_ID ");
                                parameters.Add("pTINH_ID", coso.TINH_ID);
                                break;
                            case Constants.PHAM_VI_DOI_TUONG.VungMien:
                                sql.AppendLine(" AND c.VUNG_MIEN_ID =:pVUNG_MIEN_ID  ");
                                parameters.Add("pVUNG_MIEN_ID", coso.VUNG_MIEN_ID);
                                break;
                            case Constants.PHAM_VI_DOI_TUONG.Huyen:
                                sql.AppendLine(" AND c.HUYEN_ID =:pHUYEN_ID ");
                                parameters.Add("pHUYEN_ID", coso.HUYEN_ID);
                                break;
                            case Constants.PHAM_VI_DOI_TUONG.Xa:
                                sql.AppendLine(" AND c.XA_ID =:pXA_ID ");
                                parameters.Add("pXA_ID", coso.XA_ID);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                case Constants.PHAN_LOAI_COSO.BenhVien:
                case Constants.PHAN_LOAI_COSO.YTeDuPhong:
                    {
                        sql.AppendLine(" AND c.COSO_ID =:pCOSO_BV_ID ");
                        parameters.Add("pCOSO_BV_ID", coso.COSO_ID);
                        break;
                    }
            }

            // Paging bounds are computed in C# and joined into the SQL text. Page 1 gives ROW_NO 1
            // to 20 and page 3 gives 41 to 60. Page 0 gives -19 to 0, which matches no row.
            sql.AppendLine(
                            @" AND (lower(c.tencoso) LIKE LOWER(:keyword1)
                                OR lower(t.tentinh) LIKE LOWER(:keyword2)
                                OR lower(h.tenhuyen) LIKE LOWER(:keyword3)
                                OR lower(x.tenxa) LIKE LOWER(:keyword4))                         
                                          
                            order by c.tencoso, x.tenxa, h.tenhuyen, t.tentinh) WHERE ROW_NO >= " + ((page - 1) * 20 + 1) + " AND ROW_NO <=" + (page * 20) + " ORDER BY ROW_NO");

            // Lowercased, trimmed and wrapped in % so that LIKE matches the keyword anywhere in a
            // name. For example, " Ha " becomes "%ha%". A null keyword throws here, because
            // ToLower is called on it.
            string _keyword = string.Format("%{0}%", keyword.ToLower().Trim());

            // The same pattern is bound under four names, one for each LIKE placeholder in the
            // SQL.
            parameters.Add("keyword1", _keyword);
            parameters.Add("keyword2", _keyword);
            parameters.Add("keyword3", _keyword);
            parameters.Add("keyword4", _keyword);

            return Query<CoSoDTO>(sql.ToString(), parameters).ToList();
        }

        /// <summary>
        /// Active facilities, optionally narrowed by type, level and area. Null type or level adds
        /// no filter, and area ids that are null, zero or negative are skipped.
        /// </summary>
        public List<COSOTIEMCHUNG> GetCoSoTiemByTinhHuyenXa(int? TinhID, int? HuyenId, int? XaId, int? phanLoai = null,  int? hinhThuc = null)
        {
            StringBuilder sqlStr = new StringBuilder(@"SELECT * FROM COSOTIEMCHUNG WHERE IS_ACTIVE = 0");
            var parameters = new DynamicParameters();

            if (phanLoai.HasValue)
            {
                // Rows whose PHANLOAI is 10 match whatever phanLoai is given; the HINHTHUC filter
                // below treats 10 the same way.
                sqlStr.Append(" AND (PHANLOAI = :phanLoai OR PHANLOAI = 10)");
                parameters.Add("phanLoai", phanLoai);
            }

            if (hinhThuc.HasValue)
            {
                sqlStr.Append(" AND (HINHTHUC = :hinhThuc OR HINHTHUC = 10)");
                parameters.Add("hinhThuc", hinhThuc);
            }

            // The area filters combine with AND. Passing a province and a district keeps only rows
            // that match both ids.
            if (TinhID.HasValue && TinhID > 0)
            {
                sqlStr.Append(" AND TINH_ID = :tinhId");
                parameters.Add("tinhId", TinhID);
            }

            if (HuyenId.HasValue && HuyenId > 0)
            {
                sqlStr.Append(" AND HUYEN_ID = :huyenId");
                parameters.Add("huyenId", HuyenId);
            }

            if (XaId.HasValue && XaId > 0)
            {
                sqlStr.Append(" AND XA_ID = :xaId");
                parameters.Add("xaId", XaId);
            }

            return Query<COSOTIEMCHUNG>(sqlStr.ToString(), parameters).ToList();
        }

        /// <summary>
        /// Filters only by province, district and commune, skipping ids that are null, zero or
        /// negative. Without any ids it returns every active facility.
        /// </summary>
        public List<COSOTIEMCHUNG> GetCoSoTiemByTinhHuyenXaTiemCovidTuyenDuoi(int? TinhID, int? HuyenId, int? XaId, int? phanLoai = null, int? hinhThuc = null)
        {
            StringBuilder sqlStr = new StringBuilder(@"SELECT * FROM COSOTIEMCHUNG WHERE IS_ACTIVE = 0");
            var parameters = new DynamicParameters();
            
            if (TinhID.HasValue && TinhID > 0)
            {
                sqlStr.Append(" AND TINH_ID = :tinhId");
                parameters.Add("tinhId", TinhID);
            }

            if (HuyenId.HasValue && HuyenId > 0)
            {
                sqlStr.Append(" AND HUYEN_ID = :huyenId");
                parameters.Add("huyenId", HuyenId);
            }

            if (XaId.HasValue && XaId > 0)
            {
                sqlStr.Append(" AND XA_ID = :xaId");
                parameters.Add("xaId", XaId);
            }

            return Query<COSOTIEMCHUNG>(sqlStr.ToString(), parameters).ToList();
        }

        /// <summary>
        /// Overwrites the address, phone and email of one active facility, all three at once. A
        /// null argument is written as is.
        /// </summary>
        public bool LuuThietLap(decimal? cosoId, string email, string dienThoai, string diaChi)
        {

            using (IDbConnection connection = GetDbConnection())
            {
                string sql = @"UPDATE COSOTIEMCHUNG
                                SET DIACHI    = :DiaChi,
                                  DIENTHOAI   = :DienThoai,
                                  EMAIL       = :Email
                                WHERE COSO_ID = :CoSoId
                                AND IS_ACTIVE  = :IsActive";
                var parameters = new DynamicParameters();
                parameters.Add("DiaChi", diaChi);
                parameters.Add("DienThoai", dienThoai);
                parameters.Add("Email", email);
                parameters.Add("CoSoId", cosoId);
                // IS_ACTIVE is part of the WHERE clause, so an inactive facility is not updated
                // and the method returns false.
                parameters.Add("IsActive", (short)Constants.ACTIVE);
                connection.Open();
                var result = connection.Execute(sql, parameters);
                connection.Close();
                // True only when exactly one row changed. No matching row gives false.
                return result == 1;
            }
        }

        /// <summary>
        /// The facility of a user account; null when the account or its facility is missing.
        /// </summary>
        public COSOTIEMCHUNG GetCoSoByNguoiDungID(decimal nguoiDungId)
        {
            // An inner join, so a user whose COSO_ID matches no facility yields null. The
            // facility's IS_ACTIVE value is not checked here.
            return (from nd in context.DM_NGUOIDUNG
                    join cs in context.COSOTIEMCHUNG on nd.COSO_ID equals cs.COSO_ID
                    where nd.DM_NGUOIDUNG_ID == nguoiDungId
                    select cs).FirstOrDefault();
        }

        /// <summary>
        /// True when the facility is listed (GIA_TRI) under the system setting
        /// PHAN_QUYEN_KINH_DOANH: its business reports then cover every facility.
        /// </summary>
        public bool CheckPhanQuyenKinhDoanhNorrodorICT(int? coSoId)
        {
            // The id is compared as text, because GIA_TRI holds it as a string in CAUHINH_HETHONG.
            var giaTri = coSoId.ToString();
            return context.CAUHINH_HETHONG.Any(o => o.LOAI_CAU_HINH == "PHAN_QUYEN_KINH_DOANH" && o.GIA_TRI == giaTri);
        }

        /// <summary>
        /// An active facility by id, or null.
        /// </summary>
        public COSOTIEMCHUNG GetCoSoByCoSoID(decimal? coSoId)
        {
            // A null coSoId matches no row, so the result is null.
            return All.FirstOrDefault(o => o.COSO_ID == coSoId && o.IS_ACTIVE == Constants.ACTIVE);
        }

        /// <summary>
        /// The first active facility of the level hinhThuc (HINHTHUC) in the area; a null argument
        /// adds no filter.
        /// </summary>
        public COSOTIEMCHUNG GetCoSoByParams(int? tinhId, int? huyenId, int? xaId, int? hinhThuc, int? vungMienId = null, int? phanLoai = null)
        {
            // Ordered by COSO_ID, so among several matches the one with the lowest id is returned,
            // which keeps the result stable from call to call.
            return All.Where(o => o.IS_ACTIVE == Constants.ACTIVE
                        && (tinhId == null || o.TINH_ID == tinhId) && (huyenId == null || o.HUYEN_ID == huyenId) && (xaId == null || o.XA_ID == xaId)
                        && (hinhThuc == null || o.HINHTHUC == hinhThuc) && (vungMienId == null || o.VUNG_MIEN_ID == vungMienId)
                        && (phanLoai == null || o.PHANLOAI == phanLoai))
                .OrderBy(o => o.COSO_ID).FirstOrDefault();
        }

        /// <summary>
        /// Active facilities whose name holds the keyword (any case), of type loaiCoSo (PHANLOAI;
        /// -1 for all), numbered by name for paging.
        /// </summary>
        private const string SQL_TIM_KIEM_CO_SO = @"SELECT c.COSO_ID as CO_SO_ID, c.DIACHI as DIA_CHI, c.DIENTHOAI as DIEN_THOAI, c.EMAIL,
                                    c.TENCOSO as TEN_CO_SO, c.HINHTHUC as CAP_CO_SO, c.PHANLOAI as LOAI_CO_SO,
                                    c.TINH_ID, c.HUYEN_ID, c.XA_ID, t.TENTINH as TEN_TINH, h.TENHUYEN as TEN_HUYEN, x.TENXA as TEN_XA,
                                    ROW_NUMBER() OVER (ORDER BY c.TENCOSO, c.COSO_ID) AS RN
                                FROM cosotiemchung c
                                    LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                    LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                    LEFT JOIN xa x ON c.xa_id = x.xa_id
                                WHERE c.is_active = 0 AND LOWER(c.TENCOSO) LIKE '%' || :keyword || '%'
                                    AND (:loaiCoSo1 = -1 OR c.PHANLOAI = :loaiCoSo2)";

        /// <summary>
        /// Searches all facility types by passing the all-types value from CommonConstants.
        /// </summary>
        public Task<List<CoSoDTO>> TimKiemCoSo(string keyword, int pageNumber, int pageSize)
        {
            return TimKiemCoSo(keyword, (int)CommonConstants.PHAN_LOAI_CO_SO.TAT_CA, pageNumber, pageSize);
        }

        public Task<int> TimKiemCount(string keyword)
        {
            return TimKiemCoSoCount(keyword, (int)CommonConstants.PHAN_LOAI_CO_SO.TAT_CA);
        }

        /// <summary>
        /// TuKhoa, LoaiCoSo, PageNumber and PageSize from input go straight to the shared search.
        /// input must not be null.
        /// </summary>
        public Task<List<CoSoDTO>> TimKiemCoSoTiemChungNangCao(TimKiemCoSoTiemChungInput input)
        {
            return TimKiemCoSo(input.TuKhoa, input.LoaiCoSo, input.PageNumber, input.PageSize);
        }

        /// <summary>
        /// Counts with the same keyword and type as TimKiemCoSoTiemChungNangCao, so the total
        /// agrees with the pages it returns.
        /// </summary>
        public Task<int> TimKiemCoSoTiemChungNangCaoCount(TimKiemCoSoTiemChungInput input)
        {
            return TimKiemCoSoCount(input.TuKhoa, input.LoaiCoSo);
        }

        /// <summary>
        /// Pages are numbered from 1: page 2 of size 20 holds rows 21 to 40.
        /// </summary>
        private async Task<List<CoSoDTO>> TimKiemCoSo(string keyword, int loaiCoSo, int pageNumber, int pageSize)
        {
            // fromRn and toRn are 1-based and inclusive. Page 1 of size 10 gives RN 1 to 10.
            var parameters = ThamSoTimKiemCoSo(keyword, loaiCoSo);
            parameters.Add("fromRn", (pageNumber - 1) * pageSize + 1);
            parameters.Add("toRn", pageNumber * pageSize);
            // The RN numbering in SQL_TIM_KIEM_CO_SO sorts by TENCOSO and then COSO_ID, so
            // facilities with equal names keep a fixed order across pages.
            var sql = "SELECT * FROM (" + SQL_TIM_KIEM_CO_SO + ") cs WHERE cs.RN >= :fromRn AND cs.RN <= :toRn ORDER BY cs.RN";
            return (await QueryAsync<CoSoDTO>(sql, parameters)).ToList();
        }

        private async Task<int> TimKiemCoSoCount(string keyword, int loaiCoSo)
        {
            // Wraps the same SQL text as the paged query, so the count covers exactly the rows the
            // pages hold. COUNT returns one row, so First finds a value.
            return (await QueryAsync<int>("SELECT COUNT(1) FROM (" + SQL_TIM_KIEM_CO_SO + ") cs", ThamSoTimKiemCoSo(keyword, loaiCoSo))).First();
        }

        /// <summary>
        /// Builds the parameters shared by the search and the count. The keyword is lowercased here
        /// because the SQL lowercases only TENCOSO.
        /// </summary>
        private static DynamicParameters ThamSoTimKiemCoSo(string keyword, int loaiCoSo)
        {
            var parameters = new DynamicParameters();
            // A null keyword becomes an empty string, so the pattern is just '%%' and every active
            // name of the chosen type matches.
            parameters.Add("keyword", (keyword ?? "").Trim().ToLower());
            // The type is bound twice, once for each placeholder in the "all types or this type"
            // test.
            parameters.Add("loaiCoSo1", loaiCoSo);
            parameters.Add("loaiCoSo2", loaiCoSo);
            return parameters;
        }
    }
}

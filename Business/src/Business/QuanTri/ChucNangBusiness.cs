/*
 * Reads and writes function records in DM_CHUCNANG with hand-written SQL run by the inherited
 * Query, QueryFirst and Execute helpers, and each DTO property is filled from its SQL alias. The
 * by-id lookups return one ChucNangDto, GetDsChucNang returns one page plus the total match count,
 * and GetDsThaoTac lists the operations under a function. Create, SaveEdit and Delete return the
 * affected row count. Delete also removes the function's rows in DM_THAOTAC through
 * ThaoTacBusiness, which keeps the two tables in step.
 */
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using DAL.Repository;
using Business.CommonBusiness.QuanTri;
using Business.DTO;
using Dapper;

namespace Business.Business.QuanTri
{
    public class ChucNangBusiness : GenericBussiness<Model.TCMR.DM_CHUCNANG>
    {
        /// <summary>
        /// The base gets null, and the repository is built here from the given context, which may
        /// itself be null.
        /// </summary>
        public ChucNangBusiness(Model.TCMR.Entities context = null) : base(null) {
            repository = new GenericRepository<DM_CHUCNANG>(context);
        }

        #region Common Function
        /// <summary>
        /// Selects the full column set, Icon included. Get below returns the same fields except
        /// Icon.
        /// </summary>
        public ChucNangDto GetChucNangById(int chucNangId)
        {
            string query_string = @"SELECT DM_CHUCNANG_ID AS ChucNangId,
                                    MA_CHUCNANG AS MaChucNang,
                                    TEN_CHUCNANG AS TenChucNang,
                                    TRANGTHAI AS TrangThai,
                                    URL AS Url,
                                    TT_HIENTHI AS ThuTuHienThi,
                                    IS_HIDDEN AS IsHidden,
                                    ICON as Icon 
                            FROM DM_CHUCNANG 
                            WHERE DM_CHUCNANG_ID = :chucNangId";

            ChucNangDto input = QueryFirst<ChucNangDto>(query_string, new { chucNangId = chucNangId });

            return input;
        }
        #endregion

        /// <summary>
        /// Runs two queries with the same %keyword% filter. The first counts all matches for
        /// TotalItem. The second numbers the matches by TT_HIENTHI with ROW_NUMBER and keeps only
        /// the requested page. A null or empty keyword becomes %%, which matches every row whose
        /// name is not null.
        /// </summary>
        public PagedList<ChucNangDto> GetDsChucNang(string keyword, int pageNumber, int pageSize)
        {
            string query_string_total = @"SELECT COUNT (*)
                                  FROM DM_CHUCNANG
                                 WHERE TEN_CHUCNANG LIKE :keyword";

            int totalItem = QueryFirst<int>(query_string_total, new { keyword = string.Format("%{0}%", keyword) });

            string query_string_paging = @"SELECT *
                              FROM (SELECT DM_CHUCNANG_ID AS ChucNangId,
                                           MA_CHUCNANG AS MaChucNang,
                                           TEN_CHUCNANG AS TenChucNang,
                                           TRANGTHAI AS TrangThai,
                                           URL AS Url,
                                           TT_HIENTHI AS ThuTuHienThi,
                                           IS_HIDDEN AS IsHidden,
                                           ICON as Icon,
                                           ROW_NUMBER () OVER (ORDER BY TT_HIENTHI ASC) AS RowNo
                                      FROM DM_CHUCNANG
                                     WHERE TEN_CHUCNANG LIKE :keyword) c
                             WHERE c.RowNo >= :fromRn AND c.RowNo <= :toRn";

            // Row bounds are 1-based and inclusive: page 3 of size 10 gives fromRn 21 and toRn 30,
            // and page 1 gives 1 to 10. A page past the end yields an empty list while TotalItem
            // still holds the full count.
            var list_chUc_nang = Query<ChucNangDto>(query_string_paging, new
            {
                keyword = string.Format("%{0}%", keyword),
                fromRn = (pageNumber - 1) * pageSize + 1,
                toRn = pageNumber * pageSize
            }).ToList();

            PagedList<ChucNangDto> result = new PagedList<ChucNangDto>()
            {
                DataList = list_chUc_nang,
                PageNumber = pageNumber,
                PageSize = pageSize,
                TotalItem = totalItem
            };

            return result;
        }

        /// <summary>
        /// Icon is not selected, so the returned DTO keeps Icon at its default value.
        /// </summary>
        public ChucNangDto Get(int chucNangId)
        {
            string query = @"SELECT DM_CHUCNANG_ID AS ChucNangId,
                                    MA_CHUCNANG AS MaChucNang,
                                    TEN_CHUCNANG AS TenChucNang,
                                    TRANGTHAI AS TrangThai,
                                    URL AS Url,
                                    TT_HIENTHI AS ThuTuHienThi,
                                    IS_HIDDEN AS IsHidden
                                FROM DM_CHUCNANG WHERE DM_CHUCNANG_ID = :chucNangId";

            var input = QueryFirst<ChucNangDto>(query, new { chucNangId = chucNangId });

            return input;
        }

        /// <summary>
        /// Returns only the rows removed from DM_CHUCNANG, so the operations removed afterwards are
        /// not counted. The operation cleanup runs even when no function row matched.
        /// </summary>
        public int Delete(int chucNangId)
        {
            string query = @"DELETE FROM DM_CHUCNANG WHERE DM_CHUCNANG_ID = :chucNangId";

            var affectedRows = Execute(query, new { chucNangId = chucNangId });

            // Xóa chức năng xong, tiến hành xóa hết thao tác của chức năng đó:

            this.GetBusiness<ThaoTacBusiness>().DeleteByChucNangId(chucNangId);

            return affectedRows;
        }

        

        /// <summary>
        /// Binds MaChucNang, TenChucNang, TrangThai, NguoiTao, Url, ThuTuHienThi, IsHidden and Icon
        /// by name from the DTO. NGAYTAO takes the server's SYSDATE, and the id column is left to
        /// the database.
        /// </summary>
        public int Create(ChucNangDto input)
        {
            string query = @"INSERT INTO DM_CHUCNANG (MA_CHUCNANG,
                                                 TEN_CHUCNANG,
                                                 TRANGTHAI,
                                                 NGAYTAO,
                                                 NGUOITAO,
                                                 URL,
                                                 TT_HIENTHI,
                                                 IS_HIDDEN,
                                                 ICON)
                             VALUES ( :MaChucNang,
                                     :TenChucNang,
                                     :TrangThai,
                                     SYSDATE,
                                     :NguoiTao,
                                     :Url,
                                     :ThuTuHienThi,
                                     :IsHidden,
                                     :Icon)";

            return Execute(query, input);
        }

        /// <summary>
        /// Overwrites the code, name, URL, display order and hidden flag of the row matching
        /// input.ChucNangId. TRANGTHAI, ICON and the creation fields keep their stored values. A
        /// return of 0 means no row had that id.
        /// </summary>
        public int SaveEdit(ChucNangDto input)
        {
            string query = @"UPDATE DM_CHUCNANG SET MA_CHUCNANG = :MaChucNang, TEN_CHUCNANG = :TenChucNang, URL = :Url, TT_HIENTHI = :ThuTuHienThi, IS_HIDDEN = :IsHidden WHERE DM_CHUCNANG_ID = :ChucNangId";

            return Execute(query, input);
        }

        /// <summary>
        /// THAOTAC is read into Url. Rows come back in display order, and a function without
        /// operations gives an empty list.
        /// </summary>
        public List<ThaoTacDto> GetDsThaoTac(int chucNangId)
        {
            string query = @"SELECT DM_THAOTAC_ID as ThaoTacId, 
                                    THAOTAC as Url, 
                                    TEN_THAOTAC as TenThaoTac, 
                                    TRANGTHAI as TrangThai, 
                                    DM_CHUCNANG_ID as ChucNangId, 
                                    TT_HIENTHI as ThuTuHienThi, 
                                    IS_MENU as IsMenu
                                  FROM DM_THAOTAC 
                                WHERE DM_CHUCNANG_ID = :chucNangId ORDER BY TT_HIENTHI";

            var result = this.Query<ThaoTacDto>(query, new { chucNangId = chucNangId }).ToList();

            return result;
        }
    }
}

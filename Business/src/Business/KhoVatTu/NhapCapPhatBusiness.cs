/*
 * Reads GIAO_DICH rows of fixed transaction types through Dapper, and each method opens its own
 * connection from GetDbConnection. TimKiem builds a page query and a count query side by side. It
 * appends each optional filter and its parameter to both, so the total matches the filtered set.
 * It then wraps the page query to cut one ROW_NUMBER window out of rows ordered by transaction
 * date, newest first. GetDsPhieuXuatCapPhat returns only the id and code of transactions of
 * another type and status for one receiving warehouse.
 */
using Business.CommonBusiness.KhoVatTu;
using Business.CommonHelper;
using Business.DTO;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.Business.KhoVatTu
{
    public class NhapCapPhatBusiness : GenericBussiness<object>
    {

        /// <summary>
        /// Returns one page of active type-2 transactions whose receiving warehouse is active, plus
        /// the total of all matching rows. Null or empty string filters and a null coSoId are not
        /// applied.
        /// </summary>
        public PagedList<CommonBusiness.KhoVatTu.GiaoDichDto> TimKiem(string maGiaoDich, string ngayGiaoDichTuNgay,
                                                string ngayGiaoDichToiNgay, decimal? coSoId, int pageSize, int pageNumber)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                string query = @"SELECT gd.giao_dich_id AS GiaoDichId,
                                        gd.loai_giao_dich AS LoaiGiaoDich,
                                        gd.ma_giao_dich AS MaGiaoDich,
                                        gd.ma_giao_dich_en AS MaGiaoDichEn,
                                        gd.ngay_giao_dich AS NgayGiaoDich,
                                        gd.nguoi_xuat AS NguoiXuat,
                                        gd.nguoi_nhap AS NguoiNhap,
                                        gd.kho_xuat AS KhoXuat,
                                        gd.kho_nhap AS KhoNhap,
                                        gd.nguon_giao_dich_id AS NguonGiaoDichId,
                                        gd.trang_thai_giao_dich_id AS TrangThaiGiaoDichId,
                                        gd.ghi_chu AS GhiChu,
                                        gd.nguoi_tao AS NguoiTao,
                                        gd.ngay_tao AS NgayTao,
                                        gd.nguoi_sua AS NguoiSua,
                                        gd.ngay_sua AS NgaySua,
                                        gd.can_bo_nhap AS CanBoNhap,
                                        gd.can_bo_xuat AS CanBoXuat,
                                        ROW_NUMBER () OVER (ORDER BY gd.ngay_giao_dich DESC) AS RowNo
                                    FROM giao_dich gd JOIN kho k ON (gd.kho_nhap = k.kho_id)
                                    WHERE     gd.is_active = 0
                                        AND k.is_active = 0
                                        AND gd.loai_giao_dich = :loaiGiaoDich";

                string queryCount = @"SELECT COUNT (*)
                                      FROM giao_dich gd JOIN kho k ON (gd.kho_nhap = k.kho_id)
                                     WHERE     gd.is_active = 0
                                           AND k.is_active = 0
                                           AND gd.loai_giao_dich = :loaiGiaoDich";

                // Row numbers start at 1 and both bounds are inclusive: pageSize 20 with
                // pageNumber 3 gives rows 41 to 60. A pageNumber of 0 gives an upper bound of 0,
                // so the page is empty but the count is still filled.
                int fromRn = pageSize * (pageNumber - 1) + 1;
                int toRn = pageSize * pageNumber;

                var parameters = new DynamicParameters();
                var parametersCount = new DynamicParameters();

                // The count query uses the same :loaiGiaoDich placeholder, so the type goes into
                // both parameter sets.
                parameters.Add("loaiGiaoDich", 2);
                parametersCount.Add("loaiGiaoDich", 2);

                if (coSoId != null)
                {
                    query += " AND k.co_so_quan_ly = :coSoId";
                    queryCount += " AND k.co_so_quan_ly = :coSoId";
                    parameters.Add("coSoId", coSoId);
                    parametersCount.Add("coSoId", coSoId);
                }

                // The code is upper-cased, passed through ConvertToUnSign, then wrapped in % on
                // both sides so it matches anywhere in ma_giao_dich_en; input ab is turned into AB
                // before conversion.
                if (!string.IsNullOrEmpty(maGiaoDich))
                {
                    query += " AND gd.ma_giao_dich_en LIKE :maGiaoDichEn";
                    queryCount += " AND gd.ma_giao_dich_en LIKE :maGiaoDichEn";
                    parameters.Add("maGiaoDichEn", string.Format("%{0}%", CommonConvert.ConvertToUnSign(maGiaoDich.ToUpper())));
                    parametersCount.Add("maGiaoDichEn", string.Format("%{0}%", CommonConvert.ConvertToUnSign(maGiaoDich.ToUpper())));
                }

                if (!string.IsNullOrEmpty(ngayGiaoDichTuNgay))
                {
                    // The start date must be a dd/mm/yyyy string. TO_DATE yields midnight of that
                    // day, so the whole start day is included, and a string in another format
                    // makes Oracle fail when the query runs.
                    query += @" AND gd.ngay_giao_dich >= TO_DATE ( :ngayGiaoDichTuNgay, 'dd/mm/yyyy')";
                    queryCount += " AND gd.ngay_giao_dich >= TO_DATE ( :ngayGiaoDichTuNgay, 'dd/mm/yyyy')";
                    parameters.Add("ngayGiaoDichTuNgay", ngayGiaoDichTuNgay);
                    parametersCount.Add("ngayGiaoDichTuNgay", ngayGiaoDichTuNgay);
                }

                if (!string.IsNullOrEmpty(ngayGiaoDichToiNgay))
                {
                    // Adding 1 moves the bound to midnight of the following day, so with < every
                    // time on the end day itself is included.
                    query += @" AND gd.ngay_giao_dich < TO_DATE ( :ngayGiaoDichToiNgay, 'dd/mm/yyyy') + 1";
                    queryCount += " AND gd.ngay_giao_dich < TO_DATE ( :ngayGiaoDichToiNgay, 'dd/mm/yyyy') + 1";
                    parameters.Add("ngayGiaoDichToiNgay", ngayGiaoDichToiNgay);
                    parametersCount.Add("ngayGiaoDichToiNgay", ngayGiaoDichToiNgay);
                }

                // ROW_NUMBER cannot be filtered in the WHERE of its own SELECT, so the filtered
                // query is nested and the RowNo range is applied outside; numbering covers only
                // rows that passed every filter.
                query = @"SELECT * FROM (" + query + ") p WHERE p.RowNo >= :fromRn AND p.RowNo <= :toRn ORDER BY p.RowNo";

                // Only the page query has paging placeholders, so these bounds are not added to
                // the count parameters.
                parameters.Add("fromRn", fromRn);
                parameters.Add("toRn", toRn);

                var giaoDichs = connection.Query<CommonBusiness.KhoVatTu.GiaoDichDto>(query, parameters).ToList();
                var count = connection.QueryFirst<int>(queryCount, parametersCount);

                connection.Close();

                return new PagedList<CommonBusiness.KhoVatTu.GiaoDichDto>
                {
                    DataList = giaoDichs,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalItem = count
                };
            }
        }

        /// <summary>
        /// Lists the id and code of active type-4 transactions with status 1 whose receiving
        /// warehouse is khoId, newest transaction date first.
        /// </summary>
        public List<DsPhieuXuatDto> GetDsPhieuXuatCapPhat(decimal khoId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                string query = @"SELECT gd.GIAO_DICH_ID GiaoDichId,
                              gd.MA_GIAO_DICH MaGiaoDich
                            FROM GIAO_DICH gd
                            JOIN LOAI_GIAO_DICH lgd
                            ON gd.LOAI_GIAO_DICH           = lgd.LOAI_GIAO_DICH_ID
                            WHERE gd.IS_ACTIVE             = 0
                            AND lgd.IS_ACTIVE              = 0
                            AND gd.TRANG_THAI_GIAO_DICH_ID = :trangThaiGiaoDichId
                            AND lgd.LOAI_GIAO_DICH_ID      = :loaiGiaoDich
                            AND gd.KHO_NHAP                = :khoId
                            ORDER BY gd.NGAY_GIAO_DICH DESC";

                var parameters = new DynamicParameters();

                parameters.Add("trangThaiGiaoDichId", (short)1);
                parameters.Add("loaiGiaoDich", 4);
                parameters.Add("khoId", khoId);

                connection.Close();

                // The rows are read through the inherited Query method with these parameters, not
                // through the local connection, which is already closed at this point.
                return Query<DsPhieuXuatDto>(query, parameters).ToList();
            }
        }
    }
}

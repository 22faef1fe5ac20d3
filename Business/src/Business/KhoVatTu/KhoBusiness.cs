/*
 * Data access for warehouse issue slips: a paged search over transactions, one slip's detail with
 * its material lines, and two lookup lists. Each method opens its own connection and runs SQL
 * through Dapper, with bind variables written with a colon prefix. The search builds a data query
 * and a matching count query in step. The count covers every match, while the data query returns
 * only the requested page. The detail method loads the header first and fetches material lines
 * only when a header was found.
 */
using Business.CommonBusiness.KhoVatTu;
using Business.CommonHelper;
using Dapper;
using Business.DTO;
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness: GenericBussiness<KHO_VAT_TU>
    {
        /// <summary>
        /// This parameterless overload is picked for calls with no arguments, rather than the one
        /// with an optional context. It assigns no repository itself.
        /// </summary>
        public KhoBusiness() : base(null) { }

        /// <summary>
        /// Creates a KhoVatTuRepository over the given context, which may be null, and stores it in
        /// the inherited repository field.
        /// </summary>
        public KhoBusiness(Model.TCMR.Entities context = null) : base(null)
        {
            repository = new KhoVatTuRepository(context);
        }

        /// <summary>
        /// TrangThai : -1 	: tất cả,  1 : Chưa nhập,  2 : Đã nhập
        /// </summary>
        /// <param name="donViNhan">-1 hoac null: tất cả </param>
        /// <param name="TrangThai">mac dinh tat ca</param>
        public PagedList<GiaoDichDto> TimKiemPhieuXuat(short loaiGiaoDich, string maGiaoDich, string ngayGiaoDichTuNgay, string ngayGiaoDichToiNgay, int? coSoTiemID, int pageSize, int pageNumber, decimal? donViNhan = -1, decimal? TrangThai = -1)
        {
            // Sentinel for donViNhan: -1 means no filter on the receiving warehouse.
            const int tatCa = -1;
            // For TrangThai, 1 keeps slips whose status id is anything but 2. Any value other than
            // 1 or 2, including -1 and null, applies no status filter.
            const int chuaNhap = 1;
            const int daXacNhan = 2;
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // Only slips whose issuing warehouse joins an active kho row are returned. RowNo
                // numbers the matches newest first, with giao_dich_id as the tie breaker, so page
                // boundaries are stable.
                var queryStr = @"SELECT gd.giao_dich_id AS GiaoDichId,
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
                                        ROW_NUMBER () OVER (ORDER BY gd.ngay_giao_dich DESC, gd.giao_dich_id DESC) AS RowNo
                                    FROM giao_dich gd JOIN kho k ON (gd.kho_xuat = k.kho_id)
                                    WHERE     gd.is_active = 0
                                        AND k.is_active = 0
                                        AND gd.loai_giao_dich = :loaiGiaoDich";
                // The count query repeats the same FROM and WHERE text so that TotalItem matches
                // the set being paged. Every filter below must be appended to both strings.
                var queryGetTotalStr = @"SELECT COUNT (*)
                                      FROM giao_dich gd JOIN kho k ON (gd.kho_xuat = k.kho_id)
                                     WHERE     gd.is_active = 0
                                           AND k.is_active = 0
                                           AND gd.loai_giao_dich = :loaiGiaoDich";

                // The page bounds are 1-based and inclusive. For example, pageSize 20 and
                // pageNumber 3 give rows 41 to 60. A pageNumber of 0 gives -19 to 0, which matches
                // no RowNo.
                var fromRows = pageSize * (pageNumber - 1) + 1;
                var toRows = pageSize * pageNumber;

                // Two parameter sets are kept because only the data query carries fromRn and toRn.
                // The count query gets the same filter values without the paging bounds.
                var parameters = new Dapper.DynamicParameters();
                var parameters2 = new Dapper.DynamicParameters();

                parameters.Add("loaiGiaoDich", loaiGiaoDich);
                parameters2.Add("loaiGiaoDich", loaiGiaoDich);

                if (coSoTiemID.HasValue)
                {
                    // Restricts results to issuing warehouses managed by the given facility.
                    queryStr += " AND k.co_so_quan_ly = :coSoId";
                    queryGetTotalStr += " AND k.co_so_quan_ly = :coSoId";

                    parameters.Add("coSoId", coSoTiemID);
                    parameters2.Add("coSoId", coSoTiemID);
                }

                // A null donViNhan or -1 skips this filter and falls through to the type-4 rule
                // below.
                if (donViNhan.HasValue && donViNhan != tatCa)
                {
                    queryStr += " AND gd.kho_nhap       = :donViNhan";
                    queryGetTotalStr += "  AND gd.kho_nhap       = :donViNhan";

                    parameters.Add("donViNhan", donViNhan);
                    parameters2.Add("donViNhan", donViNhan);
                }
                else
                    if (loaiGiaoDich == 4)
                {
                    // When no receiving warehouse is chosen and loaiGiaoDich is 4, receivers are
                    // limited to warehouses of active facilities whose parent is coSoTiemID. If
                    // coSoTiemID is null, the equality with NULL matches no rows. The k inside the
                    // subquery is its own alias and does not refer to the outer kho.
                    queryStr += @" AND gd.kho_nhap       IN (SELECT k.KHO_ID 
                                FROM COSOTIEMCHUNG cstc
                                JOIN KHO k
                                ON cstc.COSO_ID = k.CO_SO_QUAN_LY
                                WHERE cstc.COSO_ID_CHA = :pCoSoId2
                                AND cstc.IS_ACTIVE = 0)";
                    queryGetTotalStr += @"  AND gd.kho_nhap       IN (SELECT k.KHO_ID 
                                FROM COSOTIEMCHUNG cstc
                                JOIN KHO k
                                ON cstc.COSO_ID = k.CO_SO_QUAN_LY
                                WHERE cstc.COSO_ID_CHA = :pCoSoId2
                                AND cstc.IS_ACTIVE = 0)";

                    parameters.Add("pCoSoId2", coSoTiemID);
                    parameters2.Add("pCoSoId2", coSoTiemID);
                }
                if (TrangThai == chuaNhap)
                {
                    // "Not yet received" means any status id other than 2, so it also keeps rows
                    // whose status is anything besides 2.
                    queryStr += " AND gd.trang_thai_giao_dich_id      != 2";
                    queryGetTotalStr += "  AND gd.trang_thai_giao_dich_id      != 2";
                }
                else if (TrangThai == daXacNhan)
                {
                    queryStr += " AND gd.trang_thai_giao_dich_id      = 2";
                    queryGetTotalStr += "  AND gd.trang_thai_giao_dich_id      = 2";
                }

                if (!string.IsNullOrEmpty(maGiaoDich))
                {
                    // This is a contains-match on ma_giao_dich_en rather than on ma_giao_dich. The
                    // input is uppercased and passed through ConvertToUnSign before being wrapped
                    // in %. For example, "ab" becomes "%AB%" after ToUpper.
                    queryStr += " AND gd.ma_giao_dich_en LIKE :maGiaoDichEn";
                    queryGetTotalStr += " AND gd.ma_giao_dich_en LIKE :maGiaoDichEn";

                    parameters.Add("maGiaoDichEn", string.Format("%{0}%", maGiaoDich.ToUpper().ConvertToUnSign()));
                    parameters2.Add("maGiaoDichEn", string.Format("%{0}%", maGiaoDich.ToUpper().ConvertToUnSign()));
                }

                if (!string.IsNullOrEmpty(ngayGiaoDichTuNgay))
                {
                    // Dates arrive as dd/mm/yyyy strings and are parsed by Oracle TO_DATE. A
                    // malformed string fails when the query runs. The lower bound is inclusive.
                    queryStr += " AND gd.ngay_giao_dich >= TO_DATE ( :ngayGiaoDichTuNgay, 'dd/mm/yyyy')";
                    queryGetTotalStr += " AND gd.ngay_giao_dich >= TO_DATE ( :ngayGiaoDichTuNgay, 'dd/mm/yyyy')";

                    parameters.Add("ngayGiaoDichTuNgay", ngayGiaoDichTuNgay);
                    parameters2.Add("ngayGiaoDichTuNgay", ngayGiaoDichTuNgay);
                }

                if (!string.IsNullOrEmpty(ngayGiaoDichToiNgay))
                {
                    // Adding 1 to the parsed date and using a strict less-than includes every time
                    // on the end day, up to but not including midnight of the following day.
                    queryStr += " AND gd.ngay_giao_dich < TO_DATE ( :ngayGiaoDichToiNgay, 'dd/mm/yyyy') + 1";
                    queryGetTotalStr += " AND gd.ngay_giao_dich < TO_DATE ( :ngayGiaoDichToiNgay, 'dd/mm/yyyy') + 1";

                    parameters.Add("ngayGiaoDichToiNgay", ngayGiaoDichToiNgay);
                    parameters2.Add("ngayGiaoDichToiNgay", ngayGiaoDichToiNgay);
                }

                // The RowNo alias cannot be filtered in the WHERE clause of the same SELECT level,
                // so the filtered query is wrapped and the page range is applied outside. This
                // must stay after all filters are appended.
                queryStr = "SELECT * FROM (" + queryStr + ") p WHERE p.RowNo >= :fromRn AND p.RowNo <= :toRn ORDER BY p.RowNo";
                parameters.Add("fromRn", fromRows);
                parameters.Add("toRn", toRows);

                // The page rows and the total are read in two separate round trips on the same
                // connection.
                var items = connection.Query<GiaoDichDto>(queryStr, parameters).ToList();
                var totalRows = connection.QueryFirst<int>(queryGetTotalStr, parameters2);

                connection.Close();

                // TotalItem is the unpaged count, so callers can work out the page count from it
                // and PageSize.
                return new PagedList<GiaoDichDto>()
                {
                    DataList = items,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalItem = totalRows
                };
            }
        }

        /// <summary>
        /// Returns one transaction header with its material lines, or null when no matching active
        /// header exists.
        /// </summary>
        public GiaoDichDto ChiTietPhieuXuat(decimal giaoDichId)
        {
            // No Open call is made here. Dapper opens a closed connection for each Query and
            // closes it afterwards. The using block disposes the connection on both paths.
            using (var connection = GetDbConnection())
            {
                // The inner joins require an active issuing warehouse and an active managing
                // facility, whose name and id fill TenDonViXuat and CoSoXuatId. The LEFT JOIN
                // subquery resolves the receiving facility name from kho_nhap through an active
                // facility row. It leaves TenCoSoNhap null when none matches.
                var queryStr = @"SELECT gd.giao_dich_id AS GiaoDichId,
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
                                            c.tencoso As TenDonViXuat,
                                            c.coso_id as CoSoXuatId,
                                          gdxuat.don_vi_nhan TenCoSoNhap
                                        FROM giao_dich gd JOIN kho k ON (gd.kho_xuat = k.kho_id) JOIN cosotiemchung c ON (k.co_so_quan_ly = c.coso_id)
                                        LEFT JOIN
                                          (SELECT cstc_nhap.tencoso don_vi_nhan,
                                            kn.KHO_ID
                                           FROM kho kn
                                           JOIN cosotiemchung cstc_nhap
                                           ON kn.co_so_quan_ly       = cstc_nhap.coso_id and cstc_nhap.is_active =0
                                          ) gdxuat ON gdxuat.kho_id = gd.kho_nhap
                                        WHERE gd.is_active = 0 AND k.is_active = 0 AND c.is_active = 0 AND gd.giao_dich_id = :giaoDichId";

                // Inner joins drop any line whose manufacturer, manufacturer-material link, or
                // either unit row is missing or has a nonzero is_active. Supplier and the two
                // indicator lookups are LEFT JOINs, so those fields may be null. Rows are ordered
                // by material name, then expiry date.
                var getLstQueryStr = @"SELECT gdvt.GIAO_DICH_VAT_TU_ID AS GiaoDichVatTuId,
                                                   gdvt.GIAO_DICH_ID AS GiaoDichId,
                                                   gdvt.VAT_TU_ID AS VatTuId,
                                                   gdvt.SO_LO AS SoLo,
                                                   gdvt.SO_LUONG AS SoLuong,
                                                   gdvt.DON_GIA AS DonGia,
                                                   gdvt.CHI_THI_DONG_BANG_ID AS ChiThiDongBangId,
                                                   gdvt.CHI_THI_NHIET_DO_ID AS ChiThiNhietDoId,
                                                   gdvt.NGAY_SAN_XUAT AS NgaySanXuat,
                                                   gdvt.HAN_DUNG AS HanDung,
                                                   gdvt.NGUOI_TAO AS NguoiTao,
                                                   gdvt.NGUOI_SUA AS NguoiSua,
                                                   gdvt.NGAY_TAO AS NgayTao,
                                                   gdvt.NGAY_SUA AS NgaySua,
                                                   gdvt.NHA_SAN_XUAT_ID AS NhaSanXuatId,
                                                   gdvt.NHA_CUNG_CAP_ID AS NhaCungCapId,
                                                   gdvt.NGUON_CUNG_CAP_ID AS NguonCungCapId,
                                                   vt.TEN_VAT_TU AS TenVatTu,
                                                   ncc.TEN_NHA_CUNG_CAP AS TenNhaCungCap,
                                                   nsx.TEN_NHA_SAN_XUAT AS TenNhaSanXuat,
                                                   vtnsx.DON_VI_TINH AS DonViTinh,
                                                   dvt.MO_TA AS MoTaDonViTinh,
                                                   vtnsx.DON_VI_TINH_QUY_DOI AS DonViTinhQuyDoi,
                                                   dvtqd.MO_TA AS MoTaDonViTinhQuyDoi,
                                                   vtnsx.SO_LUONG_QUY_DOI AS SoLuongQuyDoi,
                                                   vtnsx.QUY_CACH_DONG_GOI AS QuyCachDongGoi,
                                                   ttnd.TEN AS ChiThiNhietDoSTR,
                                                   ttdb.TEN  AS ChiThiDongBangSTR
                                              FROM giao_dich_vat_tu gdvt
                                                   JOIN vat_tu vt ON gdvt.vat_tu_id = vt.vat_tu_id
                                                   JOIN nha_san_xuat nsx
                                                      ON (    gdvt.nha_san_xuat_id = nsx.nha_san_xuat_id
                                                          AND nsx.is_active = 0)
                                                   JOIN vat_tu_nha_san_xuat vtnsx
                                                      ON (    vtnsx.nha_san_xuat_id = nsx.nha_san_xuat_id
                                                          AND vtnsx.vat_tu_id = gdvt.vat_tu_id
                                                          AND vtnsx.is_active = 0)
                                                   JOIN don_vi_tinh dvt
                                                      ON (vtnsx.don_vi_tinh = dvt.don_vi_tinh_id AND dvt.is_active = 0)
                                                   JOIN don_vi_tinh dvtqd
                                                      ON (    vtnsx.don_vi_tinh_quy_doi = dvtqd.don_vi_tinh_id
                                                          AND dvtqd.is_active = 0)
                                                   LEFT JOIN nha_cung_cap ncc
                                                      ON (    gdvt.nha_cung_cap_id = ncc.nha_cung_cap_id
                                                          AND ncc.is_active = 0)
                                                    LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ttnd ON ttnd.IS_ACTIVE = 0 AND ttnd.CHI_THI_ID = gdvt.CHI_THI_NHIET_DO_ID
                                                    LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ttdb ON ttdb.IS_ACTIVE = 0 AND ttdb.CHI_THI_ID = gdvt.CHI_THI_DONG_BANG_ID
                                             WHERE     gdvt.is_active = 0
                                                   AND vt.is_active = 0
                                                   AND gdvt.giao_dich_id = :giaoDichId
                                                 ORDER BY vt.TEN_VAT_TU, gdvt.HAN_DUNG ";
                // The same parameter object serves both queries, since each binds only
                // :giaoDichId.
                var parameters = new Dapper.DynamicParameters(new { giaoDichId = giaoDichId });

                var item = connection.Query<GiaoDichDto>(queryStr, parameters).FirstOrDefault();

                if (item != null)
                {
                    // The lines are read only after a header was found. They pass through
                    // SapXepVatTuKemTheoDungMoi before being stored on DsVatTu.
                    var lst = connection.Query<GiaoDichVatTuDto>(getLstQueryStr, parameters).ToList();
                    item.DsVatTu = SapXepVatTuKemTheoDungMoi(lst);
                    connection.Close();
                }
                return item;
            }
        }

        /// <summary>
        /// Lists every LOAI_VAT_TU row with is_active = 0, the same flag value all queries in this
        /// class filter on.
        /// </summary>
        public List<LOAI_VAT_TU> GetDsLoaiVatTu()
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // The query text is built only from a constant, so no caller input is placed into
                // the SQL.
                var queryStr = string.Format("select * from LOAI_VAT_TU where is_active = {0}", (short)0);
                var items = connection.Query<LOAI_VAT_TU>(queryStr).ToList();
                connection.Close();

                return items;
            }
        }

        /// <summary>
        /// This reads the same CHI_THI_TINH_TRANG_VAC_XIN table that the detail query joins twice
        /// for its freeze and temperature indicator names. It returns every row with is_active = 0.
        /// </summary>
        public List<CHI_THI_TINH_TRANG_VAC_XIN> GetDsChiThiDongBangNhietDo()
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // As in GetDsLoaiVatTu, the formatted value is the constant 0.
                var queryStr = string.Format("select * from CHI_THI_TINH_TRANG_VAC_XIN where is_active = {0}", (short)0);
                var items = connection.Query<CHI_THI_TINH_TRANG_VAC_XIN>(queryStr).ToList();
                connection.Close();

                return items;
            }
        }
    }
}

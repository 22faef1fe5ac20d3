/*
 * Reads and soft-deletes material-transaction data in Oracle, using Dapper for queries and a
 * caller-supplied OracleCommand for the update. Every query opens its own connection from
 * GetDbConnection and reads only rows whose IS_ACTIVE is 0. XoaBangGiaoDichVatTu sets IS_ACTIVE to
 * 1, which hides that GIAO_DICH_VAT_TU row from later reads. The stock listing and the
 * transaction-detail loader both pass their query results through SapXepVatTuKemTheoDungMoi before
 * returning, so callers get that method's result rather than the raw query order.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using Model.TCMR;
using Business.CommonBusiness.KhoVatTu;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness: GenericBussiness<KHO_VAT_TU>
    {
        /// <summary>
        /// Returns null when no GIAO_DICH_VAT_TU row has this id with IS_ACTIVE = 0. A null id is
        /// bound as NULL, and the equality test then matches nothing, so the result is also null.
        /// </summary>
        public GiaoDichVatTuDto GetGiaoDichVatTuByGiaoDichVatTuId(decimal? GiaoDichVatTuId)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var param = new DynamicParameters();
                // Only five columns are selected, so every other property of the returned
                // GiaoDichVatTuDto keeps its default value. The id is bound as a parameter rather
                // than placed into the string.
                string sql = $@"SELECT  gdvt.GIAO_DICH_VAT_TU_ID GiaoDichVatTuId,
                                        gdvt.SO_LUONG SoLuong,
                                        gdvt.NGAY_SUA NgaySua,
                                        gdvt.NGAY_TAO NgayTao,
                                        gdvt.NGUOI_TAO NguoiTao
                                FROM GIAO_DICH_VAT_TU     gdvt                               
                                WHERE gdvt.GIAO_DICH_VAT_TU_ID =:pGiaoDichVatTuId AND gdvt.IS_ACTIVE =0";
                param.Add("pGiaoDichVatTuId", GiaoDichVatTuId);
                var dsChiTietGiaoDich = conn.Query<GiaoDichVatTuDto>(sql, param).FirstOrDefault();
                conn.Close();
                return dsChiTietGiaoDich;
            }
        }
        /// <summary>
        /// The caller owns the command, its connection and any transaction around it. This method
        /// overwrites CommandText and clears all parameters, so anything set on the command
        /// beforehand is discarded.
        /// </summary>
        public void XoaBangGiaoDichVatTu(GiaoDichVatTuDto giaoDichVatTu, OracleCommand command)
        {
            command.CommandText = @"UPDATE GIAO_DICH_VAT_TU 
                                    SET  NGAY_SUA  = SYSDATE,
                                         NGUOI_SUA  =:pNguoiSua ,
                                         IS_ACTIVE = 1
                                    WHERE GIAO_DICH_VAT_TU_ID =:pGiaoDichVatTuId  AND IS_ACTIVE =0";
            // Clearing is required because the same command may carry parameters from an earlier
            // statement, and leftover values would be bound along with these.
            command.Parameters.Clear();
            // Parameters are added in the same order as the placeholders, pNguoiSua then
            // pGiaoDichVatTuId. ODP.NET binds by position unless BindByName is set, so reordering
            // these calls would swap the values.
            command.Parameters.Add(new OracleParameter("pNguoiSua", giaoDichVatTu.NguoiSua));
            command.Parameters.Add(new OracleParameter("pGiaoDichVatTuId", giaoDichVatTu.GiaoDichVatTuId));
            // If the row is already at IS_ACTIVE = 1 or the id does not exist, the update matches
            // no rows and raises no exception.
            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Lists stock lines with positive quantity for one facility. LOAI_VAT_TU_ID of -1 disables
        /// the material-type filter, and LOAI_VACXIN of 0 disables the TCMR filter. HanDungKho is
        /// the day window used to flag stock that will expire soon.
        /// </summary>
        public List<GiaoDichVatTuDto> LayDsVatTuTheoLoaiVatTuLoaiVacXin(long LOAI_VAT_TU_ID, long LOAI_VACXIN, decimal CoSoId, decimal HanDungKho)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                // TinhTrangSuDung is 1 when today is past HAN_DUNG, 2 when expiry is more than 0
                // and at most hanSuDungKho days away, and otherwise 0. With a window of 30, an
                // expiry 10 days ahead gives 2 and one 45 days ahead gives 0. An expiry exactly
                // equal to TRUNC(SYSDATE) meets neither test, so it gives 0. SoLuong is read into
                // both SoLuong and SoLuongGoc, so the two start equal. The manufacturer and unit
                // joins are LEFT JOINs with the IS_ACTIVE test inside ON, so an inactive
                // manufacturer or unit leaves the names null instead of dropping the row. The
                // VAT_TU_NHA_SAN_XUAT join on manufacturer is narrowed to the same material by the
                // WHERE clause.
                var sql = $@"SELECT vt.VAT_TU_ID            AS VatTuId,
                                      vt.LOAI_VAT_TU_ID       AS LoaiVatTuId,
                                      vt.TEN_VAT_TU           AS TenVatTu ,
                                      khoct.SO_LUONG          AS SoLuong,
                                      khoct.SO_LUONG          AS SoLuongGoc,
                                      khoct.SO_LO             AS SoLo,
                                      nsx.TEN_NHA_SAN_XUAT    AS TenNhaSanXuat, 
                                      nsx.NHA_SAN_XUAT_ID     AS NhaSanXuatId, 
                                      khoct.HAN_DUNG          AS HanSuDung,
                                      khoct.DON_GIA           AS DonGia, 
                                      vtnsx.QUY_CACH_DONG_GOI AS QuyCachDongGoi,
                                      vtnsx.SO_LUONG_QUY_DOI  AS SoLuongQuyDoi,
                                      dvt.MO_TA               AS MoTaDonViTinh,  
                                      khoct.KHO_CHI_TIET_ID     AS KhoChiTietId, 
                                      vt.TCMR                 AS TCMR,
                                  CASE WHEN TRUNC(SYSDATE) > khoct.HAN_DUNG THEN 1
                                  WHEN (khoct.HAN_DUNG - TRUNC(SYSDATE) > 0 AND khoct.HAN_DUNG - TRUNC(SYSDATE) <= :hanSuDungKho) THEN 2
                                  ELSE 0 END AS TinhTrangSuDung,
                                TO_CHAR(khoct.HAN_DUNG ,'DD/MM/YYYY')      AS HanSuDungFormat
                                FROM VAT_TU vt
                                JOIN KHO_CHI_TIET khoct
                                ON vt.VAT_TU_ID = khoct.VAT_TU_ID
                                JOIN KHO k
                                ON khoct.KHO_ID = k.KHO_ID 
                                JOIN COSOTIEMCHUNG cstc
                                ON k.CO_SO_QUAN_LY = cstc.COSO_ID 
                                JOIN VAT_TU_NHA_SAN_XUAT vtnsx
                                ON khoct.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID 
                                LEFT JOIN NHA_SAN_XUAT nsx
                                ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                                AND nsx.IS_ACTIVE        = 0
                                LEFT JOIN DON_VI_TINH dvt
                                ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH
                                AND dvt.IS_ACTIVE     = 0
                                WHERE   khoct.SO_LUONG    > 0
                                AND vtnsx.VAT_TU_ID   = khoct.VAT_TU_ID
                                AND vt.IS_ACTIVE      = 0
                                AND vtnsx.IS_ACTIVE   = 0 
                                AND k.IS_ACTIVE       = 0
                                AND cstc.IS_ACTIVE    = 0
                                AND cstc.COSO_ID     = :pCoSoId ";

                // hanSuDungKho and pCoSoId are always present in the base SQL, so they are always
                // bound. The optional parameters are added only when their clause is appended.
                DynamicParameters param = new DynamicParameters();
                param.Add("hanSuDungKho", HanDungKho);
                param.Add("pCoSoId", CoSoId);
                // The extra conditions start with "and" because they are appended after the
                // existing WHERE clause. They must come before the ORDER BY, which is added last.
                if (LOAI_VAT_TU_ID != -1)
                {
                    sql += $" and vt.LOAI_VAT_TU_ID = :pLoaiVatTuId";
                    param.Add("pLoaiVatTuId", LOAI_VAT_TU_ID);
                }
                if (LOAI_VACXIN != 0)
                {
                    sql += $" and vt.TCMR = :pLoaiVacXin";
                    param.Add("pLoaiVacXin", LOAI_VACXIN);
                }
                // Rows are sorted by material name, and within one name by earliest expiry first.
                // This order is what SapXepVatTuKemTheoDungMoi receives.
                sql += $" ORDER BY vt.TEN_VAT_TU, khoct.HAN_DUNG";
                var dsVatTuTonKho = conn.Query<GiaoDichVatTuDto>(sql, param).ToList();
                var list = SapXepVatTuKemTheoDungMoi(dsVatTuTonKho);
                conn.Close();
                return list;
            }
        }
        /// <summary>
        /// Returns null when no active transaction header matches, and in that case DsVatTu is
        /// never filled. The connection is not opened explicitly: Dapper opens a closed connection
        /// for each query and closes it afterwards.
        /// </summary>
        public GiaoDichDto GiaoDichChiTietNhapKho(decimal giaoDichId)
        {
            using (var conn = GetDbConnection())
            {
                // The header is tied to its receiving warehouse (kho_nhap) and that warehouse's
                // facility, which supplies TenCoSoNhap and CoSoNhapId. The header, warehouse and
                // facility must all be active, or no row is returned. The gdXuat subquery looks up
                // the source transaction named by NGUON_GIAO_DICH_ID and the facility of its
                // issuing warehouse (KHO_XUAT). When there is no source transaction, the four
                // gdXuat fields are null.
                string sql = $@"SELECT gd.giao_dich_id       AS GiaoDichId,
                                      gd.loai_giao_dich          AS LoaiGiaoDich,
                                      gd.ma_giao_dich            AS MaGiaoDich,
                                      gd.ma_giao_dich_en         AS MaGiaoDichEn,
                                      gd.ngay_giao_dich          AS NgayGiaoDich,
                                      gd.nguoi_xuat              AS NguoiXuat,
                                      gd.nguoi_nhap              AS NguoiNhap,
                                      gd.kho_xuat                AS KhoXuat,
                                      gd.kho_nhap                AS KhoNhap,
                                      gd.nguon_giao_dich_id      AS NguonGiaoDichId,
                                      gd.trang_thai_giao_dich_id AS TrangThaiGiaoDichId,
                                      gd.ghi_chu                 AS GhiChu,
                                      gd.nguoi_tao               AS NguoiTao,
                                      gd.ngay_tao                AS NgayTao,
                                      gd.nguoi_sua               AS NguoiSua,
                                      gd.ngay_sua                AS NgaySua,
                                      gd.can_bo_nhap             AS CanBoNhap,
                                      gd.can_bo_xuat             AS CanBoXuat,
                                      c.tencoso                  AS TenCoSoNhap,
                                      c.coso_id                  AS CoSoNhapId,
                                      gdXuat.TenDonViXuat,
                                      gdXuat.CanBoXuat,
                                      gdXuat.NgayGiaoDichXuat,
                                      gdXuat.MaGiaoDichXuat
                                    FROM giao_dich gd
                                    JOIN kho k
                                    ON (gd.kho_nhap = k.kho_id)
                                    JOIN cosotiemchung c
                                    ON (k.co_so_quan_ly = c.coso_id)
                                    LEFT JOIN
                                      (SELECT gd.GIAO_DICH_ID AS GIAO_DICH_ID,
                                        cstc.tencoso          AS TenDonViXuat,
                                        gd.CAN_BO_XUAT        AS CanBoXuat,
                                        gd.NGAY_GIAO_DICH     AS NgayGiaoDichXuat,
                                        gd.MA_GIAO_DICH       AS MaGiaoDichXuat
                                      FROM GIAO_DICH gd
                                      JOIN KHO kx
                                      ON gd.KHO_XUAT = kx.KHO_ID
                                      JOIN COSOTIEMCHUNG cstc
                                      ON kx.CO_SO_QUAN_LY             = cstc.COSO_ID
                                      ) gdXuat ON gdxuat.GIAO_DICH_ID = gd.NGUON_GIAO_DICH_ID
                                    WHERE gd.is_active                = 0
                                    AND k.is_active                   = 0
                                    AND c.is_active                   = 0
                                    AND gd.giao_dich_id               = :giaoDichId";

                // The anonymous object binds giaoDichId by name to the :giaoDichId placeholder.
                // The same object is reused for the line query below.
                var giaoDich = conn.Query<GiaoDichDto>(sql, new { giaoDichId }).FirstOrDefault();
                if (giaoDich != null)
                {

                    // Manufacturer, material-manufacturer and both unit joins are inner joins. A
                    // line whose manufacturer, unit or converted unit has no active match is
                    // therefore left out of DsVatTu. Supplier and the two indicator lookups are
                    // LEFT JOINs, so those names may be null. CHI_THI_TINH_TRANG_VAC_XIN is joined
                    // twice, once through CHI_THI_NHIET_DO_ID and once through
                    // CHI_THI_DONG_BANG_ID, to give separate temperature and freeze indicator
                    // names.
                    sql = $@"SELECT gdvt.GIAO_DICH_VAT_TU_ID AS GiaoDichVatTuId,
                                                  gdvt.GIAO_DICH_ID             AS GiaoDichId,
                                                  gdvt.VAT_TU_ID                AS VatTuId,
                                                  gdvt.SO_LO                    AS SoLo,
                                                  gdvt.SO_LUONG                 AS SoLuong,
                                                  gdvt.DON_GIA                  AS DonGia,
                                                  gdvt.CHI_THI_DONG_BANG_ID     AS ChiThiDongBangId,
                                                  gdvt.CHI_THI_NHIET_DO_ID      AS ChiThiNhietDoId,
                                                  gdvt.NGAY_SAN_XUAT            AS NgaySanXuat,
                                                  gdvt.HAN_DUNG                 AS HanDung,
                                                  gdvt.NGUOI_TAO                AS NguoiTao,
                                                  gdvt.NGUOI_SUA                AS NguoiSua,
                                                  gdvt.NGAY_TAO                 AS NgayTao,
                                                  gdvt.NGAY_SUA                 AS NgaySua,
                                                  gdvt.NHA_SAN_XUAT_ID          AS NhaSanXuatId,
                                                  gdvt.NHA_CUNG_CAP_ID          AS NhaCungCapId,
                                                  gdvt.NGUON_CUNG_CAP_ID        AS NguonCungCapId,
                                                  gdvt.SO_DANG_KY        AS SoDangKy,
                                                  vt.TEN_VAT_TU                 AS TenVatTu,
                                                  vt.LOAI_VAT_TU_ID LoaiVatTuId,
                                                  ncc.TEN_NHA_CUNG_CAP      AS TenNhaCungCap,
                                                  nsx.TEN_NHA_SAN_XUAT      AS TenNhaSanXuat,
                                                  vtnsx.DON_VI_TINH         AS DonViTinh,
                                                  dvt.MO_TA                 AS MoTaDonViTinh,
                                                  vtnsx.DON_VI_TINH_QUY_DOI AS DonViTinhQuyDoi,
                                                  dvtqd.MO_TA               AS MoTaDonViTinhQuyDoi,
                                                  vtnsx.SO_LUONG_QUY_DOI    AS SoLuongQuyDoi,
                                                  vtnsx.QUY_CACH_DONG_GOI   AS QuyCachDongGoi,
                                                  ttnd.TEN                  AS ChiThiNhietDoSTR,
                                                  ttdb.TEN                  AS ChiThiDongBangSTR
                                                FROM giao_dich_vat_tu gdvt
                                                JOIN vat_tu vt
                                                ON gdvt.vat_tu_id = vt.vat_tu_id
                                                JOIN nha_san_xuat nsx
                                                ON ( gdvt.nha_san_xuat_id = nsx.nha_san_xuat_id
                                                AND nsx.is_active         = 0)
                                                JOIN vat_tu_nha_san_xuat vtnsx
                                                ON ( vtnsx.nha_san_xuat_id = nsx.nha_san_xuat_id
                                                AND vtnsx.vat_tu_id        = gdvt.vat_tu_id
                                                AND vtnsx.is_active        = 0)
                                                JOIN don_vi_tinh dvt
                                                ON (vtnsx.don_vi_tinh = dvt.don_vi_tinh_id
                                                AND dvt.is_active     = 0)
                                                JOIN don_vi_tinh dvtqd
                                                ON ( vtnsx.don_vi_tinh_quy_doi = dvtqd.don_vi_tinh_id
                                                AND dvtqd.is_active            = 0)
                                                LEFT JOIN nha_cung_cap ncc
                                                ON ( gdvt.nha_cung_cap_id = ncc.nha_cung_cap_id
                                                AND ncc.is_active         = 0)
                                                LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ttnd ON ttnd.IS_ACTIVE = 0 AND ttnd.CHI_THI_ID = gdvt.CHI_THI_NHIET_DO_ID
                                                LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ttdb ON ttdb.IS_ACTIVE = 0 AND ttdb.CHI_THI_ID = gdvt.CHI_THI_DONG_BANG_ID
                                                WHERE gdvt.is_active  = 0
                                                AND vt.is_active      = 0
                                                AND gdvt.giao_dich_id = :giaoDichId
                                                ORDER BY vt.TEN_VAT_TU, gdvt.HAN_DUNG";

                    var vatTu = conn.Query<GiaoDichVatTuDto>(sql, new { giaoDichId }).ToList();

                    // DsVatTu holds the result of SapXepVatTuKemTheoDungMoi, not the raw rows,
                    // which came back ordered by material name and expiry.
                    giaoDich.DsVatTu = SapXepVatTuKemTheoDungMoi(vatTu);
                    conn.Close();
                }
                return giaoDich;
            }
        }
    }
}

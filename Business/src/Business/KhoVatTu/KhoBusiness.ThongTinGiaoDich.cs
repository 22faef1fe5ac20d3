/*
 * Reads warehouse and inventory-transaction data from Oracle for KhoBusiness: transaction headers
 * seen from the exporting or the importing warehouse, transaction lines, stock rows, warehouses
 * and child facilities. Most methods open a connection from GetDbConnection and map rows with
 * Dapper. GetKhoChiTiet goes through the Entity Framework context, and three lookups use the
 * class's own Query helper. Transaction lines are tied to KHO_CHI_TIET stock rows by matching
 * material, price, lot, expiry, supplier and manufacturer rather than by a key, with NVL on both
 * sides so that two NULLs count as equal. The methods are independent of each other, keep no state
 * of their own, and return null or an empty list when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using Model;
using Model.TCMR;
using AutoMapper;
using MongoDB.Driver;
using MongoDB.Bson.Serialization;
using System.Web;
using Newtonsoft.Json.Linq;
using Business.CommonBusiness.KhoVatTu;
using Business.CommonBusiness.Elasticsearch;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness : GenericBussiness<KHO_VAT_TU>
    {
        /// <summary>
        /// Loads one transaction header seen from the exporting side. The warehouse is joined
        /// through KHO_XUAT, and the facility that manages that warehouse supplies TenDonViXuat and
        /// CoSoXuatId. The header, the warehouse and the facility all need IS_ACTIVE = 0, so a
        /// transaction with no export warehouse, or whose warehouse or facility fails that filter,
        /// returns null.
        /// </summary>
        public GiaoDichDto GetThongTinGiaoDichXuat(decimal giaoDichId)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var sql = @"SELECT gd.giao_dich_id AS GiaoDichId,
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
                                            c.coso_id as CoSoXuatId
                                        FROM giao_dich gd JOIN kho k ON (gd.kho_xuat = k.kho_id) JOIN cosotiemchung c ON (k.co_so_quan_ly = c.coso_id)
                                        WHERE gd.is_active = 0 AND k.is_active = 0 AND c.is_active = 0 AND gd.giao_dich_id = :giaoDichId";
                // The id is the primary key, so at most one row is expected; FirstOrDefault turns
                // an empty result into null.
                var rs = conn.Query<GiaoDichDto>(sql, new { giaoDichId }).FirstOrDefault();
                conn.Close();
                return rs;
            }
        }

        /// <summary>
        /// Loads one transaction header seen from the importing side. The warehouse is joined
        /// through KHO_NHAP, and the managing facility supplies TenCoSoNhap and CoSoNhapId. The
        /// source transaction named by NGUON_GIAO_DICH_ID is attached through a LEFT JOIN to add
        /// the export facility name, officer, date and code. When there is no source transaction,
        /// those four fields come back null and the header is still returned.
        /// </summary>
        public GiaoDichDto GetThongTinGiaoDichNhap(decimal giaoDichId)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var sql = @"SELECT gd.giao_dich_id       AS GiaoDichId,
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
                // Returns null when the id does not exist or when the header, the import warehouse
                // or its facility fails the IS_ACTIVE = 0 filter.
                var rs = conn.Query<GiaoDichDto>(sql, new { giaoDichId }).FirstOrDefault();
                conn.Close();
                return rs;
            }
        }

        /// <summary>
        /// Lists the warehouses of the facilities whose parent is coSoId, with each facility's
        /// name. The inner join on KHO leaves out a child facility that has no warehouse. A child
        /// with several warehouses appears once per warehouse.
        /// </summary>
        public List<CoSoBO> GetDsCapDuoiSearch(int coSoId)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                // NLSSORT with the Vietnamese linguistic sort orders names by Vietnamese collation
                // instead of by raw character codes.
                var sql = @"SELECT k.KHO_ID,
                              cstc.TENCOSO
                            FROM COSOTIEMCHUNG cstc
                            JOIN KHO k
                            ON cstc.COSO_ID = k.CO_SO_QUAN_LY
                            WHERE cstc.COSO_ID_CHA = :pCO_SO_ID
                            AND cstc.IS_ACTIVE = 0
                            ORDER BY   NLSSORT(cstc.TENCOSO, 'NLS_SORT=vietnamese')";
                var query = new DynamicParameters();
                query.Add("pCO_SO_ID", coSoId);
                var rs = conn.Query<CoSoBO>(sql, query).ToList();
                conn.Close();
                return rs;
            }
        }
        /// <summary>
        /// Finds the stock row in warehouse khoId that holds exactly this material with the given
        /// price, lot, expiry, supplier and manufacturer. Each nullable column is wrapped in NVL
        /// with the same substitute value on both sides. Without that, a NULL column compared with
        /// a NULL parameter would yield unknown and the row would never match. With it, a NULL
        /// parameter matches a NULL column. Returns null when no stock row has that combination.
        /// </summary>
        public KhoChiTietDto GetKhoChiTiet(decimal khoId, decimal vatTuId, string soLo, DateTime? hanDung, decimal? nhaSanXuatId, decimal? donGia, decimal? nhaCungCapId)
        {
            var sql = $@"SELECT kct.KHO_CHI_TIET_ID KhoChiTietId,
                                      kct.VAT_TU_ID VatTuId,
                                      kct.NHA_CUNG_CAP_ID NhaCungCapId,
                                      kct.NHA_SAN_XUAT_ID NhaSanXuatId,
                                      kct.NGUON_CUNG_CAP_ID NguonCungCapId,
                                      kct.SO_LUONG SoLuong,
                                      kct.DON_GIA DonGia,
                                      kct.SO_LO SoLo,
                                      kct.HAN_DUNG HanDung
                                    FROM KHO_CHI_TIET kct
                                    WHERE kct.VAT_TU_ID       = :vatTuId
                                    AND NVL(kct.DON_GIA, 9999999999999) = NVL(:donGia, 9999999999999)
                                    AND NVL(kct.SO_LO, '9999999999999') = NVL(:soLo, '9999999999999')
                                    AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(:hanDung, to_date('01/01/9999', 'dd/mm/yyyy'))
                                    AND NVL(kct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(:nhaCungCapId, 9999999999999)
                                    AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(:nhaSanXuatId, 9999999999999)
                                    AND kct.KHO_ID            = :khoId";
            // The parameters are added in the same order as the placeholders appear in the SQL, so
            // binding works whether the provider binds by position or by name. Reordering either
            // side would break that correspondence.
            var param = new List<OracleParameter>();
            param.Add(new OracleParameter("vatTuId", vatTuId));
            param.Add(new OracleParameter("donGia", donGia));
            param.Add(new OracleParameter("soLo", soLo));
            param.Add(new OracleParameter("hanDung", hanDung));
            param.Add(new OracleParameter("nhaCungCapId", nhaCungCapId));
            param.Add(new OracleParameter("nhaSanXuatId", nhaSanXuatId));
            param.Add(new OracleParameter("khoId", khoId));
            // This runs through the Entity Framework context rather than Dapper, so it needs
            // OracleParameter objects instead of an anonymous object or DynamicParameters.
            var data = context.Database.SqlQuery<KhoChiTietDto>(sql, param.ToArray()).FirstOrDefault();

            return data;
        }

        /// <summary>
        /// Lists the active lines of one transaction. Each line carries its material, supplier and
        /// manufacturer names, units and conversion factor, and the names of its temperature and
        /// freeze indicators. The inner joins to manufacturer, material-by-manufacturer and both
        /// unit tables drop any line that lacks one of those rows. Supplier and indicators are LEFT
        /// JOINs, so a missing one only leaves its name null.
        /// </summary>
        public List<GiaoDichVatTuDto> LayDsGiaoDichVatTuByGiaoDich(decimal giaoDichId)
        {
            using (var conn = GetDbConnection())
            {
                // No conn.Open here. Dapper opens a closed connection for the query and closes it
                // afterwards.
                var sql = @"SELECT gdvt.GIAO_DICH_VAT_TU_ID AS GiaoDichVatTuId,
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
                                                  ttnd.TEN AS ChiThiNhietDoSTR,
                                                  ttdb.TEN  AS ChiThiDongBangSTR,
                                                  khoct.KHO_CHI_TIET_ID     AS KhoChiTietId
                                                FROM giao_dich_vat_tu gdvt
                                                JOIN vat_tu vt
                                                ON gdvt.vat_tu_id = vt.vat_tu_id
                                                LEFT JOIN giao_dich gdk
                                                ON gdk.GIAO_DICH_ID = gdvt.GIAO_DICH_ID
                                                LEFT JOIN KHO_CHI_TIET khoct
                                                ON ( gdvt.VAT_TU_ID = khoct.VAT_TU_ID
                                                AND khoct.KHO_ID = NVL(gdk.KHO_XUAT, gdk.KHO_NHAP)
                                                AND NVL(khoct.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                                AND NVL(khoct.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                                AND NVL(khoct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                                AND NVL(khoct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999)
                                                AND NVL(khoct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999))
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
                                                ORDER BY vt.TEN_VAT_TU";
                // The stock row is looked up in NVL(KHO_XUAT, KHO_NHAP), which is the export
                // warehouse when the transaction has one and the import warehouse otherwise. A
                // line with no matching stock row keeps KhoChiTietId null because that join is a
                // LEFT JOIN.
                var rs = conn.Query<GiaoDichVatTuDto>(sql, new { giaoDichId }).ToList();
                conn.Close();
                return rs;
            }
        }

        /// <summary>
        /// Returns the first active warehouse managed by the facility, or null. The query has no
        /// ORDER BY, so if a facility manages several active warehouses, which one comes back is
        /// not fixed.
        /// </summary>
        public KhoDto GetKhoByCoSoID(decimal CoSoId)
        {
            var sql = @"SELECT k.KHO_ID KhoId,
                                   k.TEN_KHO TenKho
                            FROM KHO k
                            WHERE k.CO_SO_QUAN_LY =:pCoSoId AND k.IS_ACTIVE =0 ";
            var p = new DynamicParameters();
            p.Add("pCoSoId", CoSoId);
            var rs = this.Query<KhoDto>(sql, param: p).FirstOrDefault();
            return rs;
        }

        /// <summary>
        /// Looks up an active warehouse by id and includes the managing facility in CoSoQuanLy.
        /// Returns null when the id is missing or the warehouse fails the IS_ACTIVE = 0 filter.
        /// </summary>
        public KhoDto GetKhoById(decimal KhoId)
        {
            var sql = @"SELECT k.KHO_ID KhoId,
                                    k.TEN_KHO TenKho,
                                    k.CO_SO_QUAN_LY CoSoQuanLy
                            FROM KHO k
                            WHERE k.KHO_ID =:pKhoId AND k.IS_ACTIVE =0 ";
            var p = new DynamicParameters();
            p.Add("pKhoId", KhoId);
            var rs = this.Query<KhoDto>(sql, param: p).FirstOrDefault();
            return rs;
        }

        /// <summary>
        /// SELECT * relies on Dapper matching column names to LichSuGiaoDichDto properties, so
        /// columns without a matching property are ignored. With several active history rows for
        /// the transaction, the first one returned is used, and no order is imposed.
        /// </summary>
        public LichSuGiaoDichDto GetLichSuGiaoDichByGiaoDichId(decimal giaoDichId)
        {
            var sql = @"SELECT * 
                            FROM LICH_SU_GIAO_DICH lsgd
                            WHERE lsgd.IS_ACTIVE =0 AND lsgd.GIAO_DICH_ID =:pGiaoDichId ";
            var p = new DynamicParameters();
            p.Add("pGiaoDichId", giaoDichId);
            var rs = this.Query<LichSuGiaoDichDto>(sql, param: p).FirstOrDefault();
            return rs;
        }

        /// <summary>
        /// Builds the list shown when editing a transaction. Every stock row of warehouse KhoId is
        /// paired with this transaction's line for the same material, price, lot, expiry, supplier
        /// and manufacturer, if there is one. Each row then shows both the quantity on hand
        /// (SoLuongTon) and the quantity already entered (SoLuong, 0 when there is no line).
        /// LoaiVatTu -1 and LoaiVacXin 0 mean no filter on material type or TCMR.
        /// </summary>
        public List<GiaoDichVatTuDto> GetDsGiaoDichVatTuEdit(int LoaiVatTu, int LoaiVacXin, decimal GiaoDichId , decimal KhoId, decimal HanDungKho)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var p = new DynamicParameters();

                // TinhTrangSuDung is 1 when the expiry date is before today. It is 2 when the
                // expiry is more than 0 and at most hanSuDungKho days away, and 0 otherwise.
                // Worked example with hanSuDungKho = 30: expiry today+10 gives 10, which is
                // greater than 0 and at most 30, so 2. Expiry today gives 0, which is neither past
                // nor greater than 0, so 0. A NULL expiry fails every comparison and also gives 0.
                var sql = @"SELECT vt.VAT_TU_ID VatTuId, vt.LOAI_VAT_TU_ID LoaiVatTuId,
                                  vt.TEN_VAT_TU TenVatTu, kct.SO_LUONG SoLuongTon, 
                                  NVL(gdvt.SO_LUONG ,0) SoLuong,
                                  kct.SO_LO SoLo, nsx.TEN_NHA_SAN_XUAT NhaSanXuat,
                                  kct.HAN_DUNG HanSuDung, kct.DON_GIA DonGia,
                                  vtnsx.QUY_CACH_DONG_GOI QuyCachDongGoi, vtnsx.SO_LUONG_QUY_DOI SoLuongQuyDoi,
                                  dvt.MO_TA MoTaDonViTinh,
                                  kct.KHO_CHI_TIET_ID KhoChiTietId, vt.TCMR LoaiVatTu,
                                  CASE WHEN TRUNC(SYSDATE) > kct.HAN_DUNG THEN 1
                                  WHEN (kct.HAN_DUNG - TRUNC(SYSDATE) > 0 AND kct.HAN_DUNG - TRUNC(SYSDATE) <= :hanSuDungKho) THEN 2
                                  ELSE 0 END AS TinhTrangSuDung,
                                  gdvt.CHI_THI_DONG_BANG_ID   AS ChiThiDongBangId,
                                  gdvt.CHI_THI_NHIET_DO_ID    AS ChiThiNhietDoId,
                                   gdvt.GIAO_DICH_VAT_TU_ID   AS GiaoDichVatTuId
                                FROM  KHO_CHI_TIET kct
                                JOIN VAT_TU vt ON vt.VAT_TU_ID = kct.VAT_TU_ID
                                JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON kct.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID AND vtnsx.IS_ACTIVE = 0
                                LEFT JOIN LOAI_VAT_TU loaivt ON vt.LOAI_VAT_TU_ID = loaivt.LOAI_VAT_TU_ID AND loaivt.IS_ACTIVE = 0
                                LEFT JOIN NHA_SAN_XUAT nsx ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE  = 0
                                LEFT JOIN DON_VI_TINH dvt ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH AND dvt.IS_ACTIVE     = 0
                                LEFT JOIN (
                                  select * FROM giao_dich_vat_tu gdvt WHERE gdvt.is_active  = 0  AND gdvt.giao_dich_id = :giaoDichId
                                ) gdvt ON gdvt.VAT_TU_ID        = kct.VAT_TU_ID  
                                 AND NVL(kct.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                 AND NVL(kct.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                 AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                 AND NVL(kct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999)
                                 AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                                WHERE kct.KHO_ID    = :khoId
                                AND vtnsx.VAT_TU_ID = kct.VAT_TU_ID AND vt.IS_ACTIVE = 0
                                AND (gdvt.SO_LUONG > 0 OR kct.SO_LUONG > 0)";
                // Oracle date subtraction yields days, so HanDungKho is compared as a number of
                // days.
                p.Add("hanSuDungKho", HanDungKho);
                p.Add("giaoDichId", GiaoDichId);
                p.Add("khoId", KhoId);
                // The filters are appended with a leading "and", which is valid only because the
                // base query already ends inside its WHERE clause. Any text appended there must
                // keep that form.
                if (LoaiVatTu != -1)
                {
                    sql += " and vt.LOAI_VAT_TU_ID = :pLoaiVatTuId";
                    p.Add("pLoaiVatTuId", LoaiVatTu);
                }
                if (LoaiVacXin != 0)
                {
                    sql += " and vt.TCMR = :pLoaiVacXin";
                    p.Add("pLoaiVacXin", LoaiVacXin);
                }

                // The last WHERE condition keeps a stock row that has stock left, or that has a
                // positive quantity on this transaction. A lot fully used up by this transaction
                // therefore still appears for editing. For rows with no transaction line,
                // gdvt.SO_LUONG is NULL and only kct.SO_LUONG > 0 can keep them.
                var rs = conn.Query<GiaoDichVatTuDto>(sql, param: p).ToList();
                conn.Close();
                // The rows are not ordered by the SQL. The list is passed through
                // SapXepVatTuKemTheoDungMoi before being returned.
                return SapXepVatTuKemTheoDungMoi(rs);
            }

        }

        /// <summary>
        /// Finds this transaction's active line that corresponds to a given stock row. The stock
        /// row is picked by its id, and the line must match it on material, price, lot, expiry,
        /// supplier and manufacturer, with the same NVL substitutes so that NULLs match. The
        /// warehouse itself is not compared. Returns the first match, or null when the transaction
        /// has no such line.
        /// </summary>
        public GiaoDichVatTuDto GetGiaoDichVatTuXuatTheoGiaoDichVaKhoChiTiet(decimal KhoChiTietId, decimal GiaoDichId)
        {
            using (var conn = GetDbConnection())
            {
                conn.Open();
                var p = new DynamicParameters();
                var sql = $@"SELECT  gdvt.GIAO_DICH_VAT_TU_ID GiaoDichVatTuId,
                                         gdvt.VAT_TU_ID AS VatTuId,
                                         gdvt.SO_LUONG SoLuong,
                                         gdvt.SO_LO SoLo,
                                         gdvt.DON_GIA DonGia,
                                         gdvt.HAN_DUNG AS HanDung,
                                         gdvt.NHA_SAN_XUAT_ID AS NhaSanXuatId,
                                         gdvt.NHA_CUNG_CAP_ID AS NhaCungCapId,
                                         gdvt.NGUON_CUNG_CAP_ID AS NguonCungCapId,
                                         gdvt.NGAY_SUA NgaySua,
                                         gdvt.NGAY_TAO NgayTao,
                                         gdvt.NGUOI_TAO NguoiTao
                                FROM GIAO_DICH_VAT_TU gdvt
                                JOIN KHO_CHI_TIET kct
                                ON gdvt.VAT_TU_ID        = kct.VAT_TU_ID
                                    AND NVL(kct.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                    AND NVL(kct.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                    AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                    AND NVL(kct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999)
                                    AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)                                
                                    
                                 WHERE kct.KHO_CHI_TIET_ID    = :khoChiTietId
                                 AND gdvt.GIAO_DICH_ID = :giaoDichId
                                 AND gdvt.IS_ACTIVE = 0           
                    ";
                p.Add("khoChiTietId", KhoChiTietId);
                p.Add("giaoDichId", GiaoDichId);
                var rs = conn.Query<GiaoDichVatTuDto>(sql, param: p).FirstOrDefault();
                conn.Close();
                return rs;
            }
        }
    }
}

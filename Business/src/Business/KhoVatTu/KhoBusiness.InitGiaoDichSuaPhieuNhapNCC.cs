/*
 * Reads warehouse transaction and material data from Oracle with raw SQL: through Dapper on a
 * connection from GetDbConnection, and through the Entity Framework context for the stock-card
 * query. InitGiaoDichSuaPhieuNhapNCC runs two queries in sequence. It first reads the transaction
 * header, and only if that exists does it read the item lines, whose stock and expiry columns are
 * computed relative to the header's transaction date. The two material lists return VAT_TU rows
 * with IS_ACTIVE 0, one of them also filtered to TCMR = 1. LayTatCatGiaoDichXemTheKhoByParam lists
 * the transaction lines of one material at one facility, each with the balance just before it. The
 * stock sums in both item queries follow one rule: types 1–3 add to the receiving warehouse and
 * types 4–8 subtract from the issuing one.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.KhoVatTu;
using Dapper;
using log4net;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness : GenericBussiness<KHO_VAT_TU>
    {
        /// <summary>
        /// Returns the header of transaction giaoDichId with its item lines in DsVatTu, or null
        /// when no header matches. hanDungKho is the day count used to flag lots near expiry. khoId
        /// selects the warehouse whose stock is computed for each line, and the code does not
        /// compare it with the header's KhoNhap.
        /// </summary>
        public GiaoDichDto InitGiaoDichSuaPhieuNhapNCC(decimal giaoDichId, int hanDungKho, decimal khoId)
        {
            // The using block disposes the connection on every path, including the null-header
            // return and any exception, where the explicit Close below is not reached.
            using (var conn = GetDbConnection())
            {
                // The inner joins require the receiving warehouse and its managing facility to
                // exist with IS_ACTIVE 0, otherwise no header row comes back. gdXuat is a left
                // join on NGUON_GIAO_DICH_ID. The source transaction's issuing unit name, issuer,
                // date and code are filled only when the header points to a source transaction
                // whose issuing warehouse and facility resolve; otherwise they stay null.
                string sql = @"SELECT gd.giao_dich_id       AS GiaoDichId,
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
                // FirstOrDefault keeps the first row and yields null when none matches, which
                // skips the item query and becomes the return value.
                var data = conn.Query<GiaoDichDto>(sql, new { giaoDichId }).FirstOrDefault();

                if (data != null)
                {
                    // Lines come back ordered by material name, then expiry. Inner joins drop any
                    // line that is not IS_ACTIVE 0 or whose material, manufacturer,
                    // material-manufacturer pair or either unit is missing or inactive; supplier
                    // and indicator names are left joins and may be null. TinhTrangSuDung compares
                    // HAN_DUNG with the truncated transaction day: 1 when already past, 2 when 0
                    // to hanSuDungKho days remain, else 0, which also covers a null HAN_DUNG. With
                    // hanDungKho 30, expiry 10 days out gives 2, 40 days gives 0, and one day
                    // before gives 1.
                    string sqlDsVatTu = @"SELECT gdvt.GIAO_DICH_VAT_TU_ID AS GiaoDichVatTuId,
                                      gdvt.GIAO_DICH_ID             AS GiaoDichId,
                                      gdvt.VAT_TU_ID                AS VatTuId,
                                      gdvt.SO_LO                    AS SoLo,
                                      TonLucXuat.SO_LUONG           AS SoLuongTonLucGiaoDich,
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
                                      gdvt.SO_DANG_KY               AS SoDangKy,
                                      vt.TEN_VAT_TU                 AS TenVatTu,
                                      ncc.TEN_NHA_CUNG_CAP          AS TenNhaCungCap,
                                      nsx.TEN_NHA_SAN_XUAT          AS TenNhaSanXuat,
                                      vtnsx.DON_VI_TINH             AS DonViTinh,
                                      dvt.MO_TA                     AS MoTaDonViTinh,
                                      vtnsx.DON_VI_TINH_QUY_DOI     AS DonViTinhQuyDoi,
                                      dvtqd.MO_TA                   AS MoTaDonViTinhQuyDoi,
                                      vtnsx.SO_LUONG_QUY_DOI        AS SoLuongQuyDoi,
                                      vtnsx.QUY_CACH_DONG_GOI       AS QuyCachDongGoi,
                                      ttnd.TEN                      AS ChiThiNhietDoSTR,
                                      ttdb.TEN                      AS ChiThiDongBangSTR,
                                      CASE
                                        WHEN TRUNC(to_date(:ngayGiaoDich1, 'DD/MM/YYYY HH24:MI')) > gdvt.HAN_DUNG
                                        THEN 1
                                        WHEN (gdvt.HAN_DUNG - TRUNC(to_date(:ngayGiaoDich2, 'DD/MM/YYYY HH24:MI'))  >= 0
                                        AND gdvt.HAN_DUNG   - TRUNC(to_date(:ngayGiaoDich3, 'DD/MM/YYYY HH24:MI')) <= :hanSuDungKho)
                                        THEN 2
                                        ELSE 0
                                      END AS TinhTrangSuDung
                                    FROM giao_dich_vat_tu gdvt
                                    JOIN vat_tu vt
                                    ON gdvt.vat_tu_id  = vt.vat_tu_id
                                    AND gdvt.is_active = 0
                                    AND vt.IS_ACTIVE   = 0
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
                                    LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ttnd
                                    ON ttnd.IS_ACTIVE   = 0
                                    AND ttnd.CHI_THI_ID = gdvt.CHI_THI_NHIET_DO_ID
                                    LEFT JOIN CHI_THI_TINH_TRANG_VAC_XIN ttdb
                                    ON ttdb.IS_ACTIVE   = 0
                                    AND ttdb.CHI_THI_ID = gdvt.CHI_THI_DONG_BANG_ID
                                    LEFT JOIN
                                      (SELECT TongNhapXuat.VAT_TU_ID,
                                        TongNhapXuat.SO_LO,
                                        TongNhapXuat.DON_GIA,
                                        TongNhapXuat.NHA_CUNG_CAP_ID,
                                        TongNhapXuat.HAN_SU_DUNG HAN_DUNG,
                                        TongNhapXuat.NHA_SAN_XUAT_ID,
                                        SUM(
                                        CASE
                                          WHEN (TongNhapXuat.LOAI_GIAO_DICH IN (1, 2, 3)
                                          AND TongNhapXuat.NGAY_GIAO_DICH   <= to_date(:toiNgay1, 'DD/MM/YYYY HH24:MI:SS')
                                          AND TongNhapXuat.KHO_NHAP          = TongNhapXuat.KHO_ID)
                                          THEN TongNhapXuat.SO_LUONG
                                          ELSE 0
                                        END) - SUM(
                                        CASE
                                          WHEN (TongNhapXuat.LOAI_GIAO_DICH IN (4, 5, 6, 7, 8)
                                          AND TongNhapXuat.NGAY_GIAO_DICH   <= to_date(:toiNgay2, 'DD/MM/YYYY HH24:MI:SS')
                                          AND TongNhapXuat.KHO_XUAT          = TongNhapXuat.KHO_ID)
                                          THEN TongNhapXuat.SO_LUONG
                                          ELSE 0
                                        END) AS SO_LUONG
                                      FROM
                                        (SELECT vt.VAT_TU_ID,
                                          gdvt.SO_LO,
                                          gdvt.DON_GIA,
                                          gdvt.NHA_CUNG_CAP_ID,
                                          gd.LOAI_GIAO_DICH,
                                          gd.KHO_NHAP,
                                          gd.KHO_XUAT,
                                          gdvt.SO_LUONG,
                                          k.KHO_ID,
                                          gdvt.HAN_DUNG HAN_SU_DUNG,
                                          vtnsx.NHA_SAN_XUAT_ID,
                                          gd.NGAY_GIAO_DICH
                                        FROM GIAO_DICH gd
                                        JOIN GIAO_DICH_VAT_TU gdvt
                                        ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID
                                        AND gdvt.IS_ACTIVE   =0
                                        JOIN VAT_TU vt
                                        ON gdvt.VAT_TU_ID = vt.VAT_TU_ID
                                        AND vt.IS_ACTIVE  = 0
                                        JOIN KHO k
                                        ON k.IS_ACTIVE         = 0
                                        AND ((k.KHO_ID         = gd.KHO_NHAP
                                        AND gd.loai_giao_dich IN (1, 2, 3))
                                        OR (k.KHO_ID           = gd.KHO_XUAT
                                        AND gd.loai_giao_dich IN (4, 5, 6, 7, 8 )) )
                                        JOIN VAT_TU_NHA_SAN_XUAT vtnsx
                                        ON vtnsx.IS_ACTIVE       = 0
                                        AND gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID
                                        AND vtnsx.VAT_TU_ID      = vt.VAT_TU_ID
                                        AND vt.VAT_TU_ID         = vtnsx.VAT_TU_ID
                                        LEFT JOIN NHA_SAN_XUAT nsx
                                        ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                                        AND nsx.IS_ACTIVE        = 0
                                        WHERE gd.IS_ACTIVE       = 0
                                        AND k.KHO_ID             = :khoId1
                                        ) TongNhapXuat
                                      GROUP BY TongNhapXuat.VAT_TU_ID,
                                        TongNhapXuat.SO_LO,
                                        TongNhapXuat.DON_GIA,
                                        TongNhapXuat.NHA_CUNG_CAP_ID,
                                        TongNhapXuat.HAN_SU_DUNG,
                                        TongNhapXuat.NHA_SAN_XUAT_ID
                                      ) TonLucXuat ON TonLucXuat.VAT_TU_ID = gdvt.VAT_TU_ID
                                        AND NVL(gdvt.DON_GIA, 9999999999999) = NVL(TonLucXuat.DON_GIA, 9999999999999)
                                        AND NVL(gdvt.SO_LO, '9999999999999') = NVL(TonLucXuat.SO_LO, '9999999999999')
                                        AND NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(TonLucXuat.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                        AND NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999) = NVL(TonLucXuat.NHA_CUNG_CAP_ID, 9999999999999)
                                        AND NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999) = NVL(TonLucXuat.NHA_SAN_XUAT_ID, 9999999999999)
                                   
                                    WHERE gdvt.giao_dich_id                = :giaoDichId2
                                    ORDER BY vt.TEN_VAT_TU, gdvt.HAN_DUNG";
                    // Oracle parses ngayGiaoDich with 'DD/MM/YYYY HH24:MI' and toiNgay with
                    // 'DD/MM/YYYY HH24:MI:SS', so the format strings must change together. toiNgay
                    // keeps the seconds, so the bound ends at the transaction instant itself.
                    var ngayGiaoDich = data.NgayGiaoDich.Value.ToString("dd/MM/yyyy HH:mm");
                    // Both strings read NgayGiaoDich.Value, so a header without a transaction date
                    // throws InvalidOperationException before the item query runs.
                    var toiNgay = data.NgayGiaoDich.Value.ToString("dd/MM/yyyy HH:mm:ss");
                    DynamicParameters parameters = new DynamicParameters();
                    // Each placeholder in the SQL has its own parameter name, so the shared date
                    // string is added once per occurrence; adding or renaming an occurrence in the
                    // SQL needs a matching entry here.
                    parameters.Add("ngayGiaoDich1", ngayGiaoDich);
                    parameters.Add("ngayGiaoDich2", ngayGiaoDich);
                    parameters.Add("ngayGiaoDich3", ngayGiaoDich);
                    // hanSuDungKho is compared with a difference of Oracle dates, which is
                    // measured in days.
                    parameters.Add("hanSuDungKho", hanDungKho);
                    parameters.Add("toiNgay1", toiNgay);
                    parameters.Add("toiNgay2", toiNgay);
                    // khoId1 restricts TonLucXuat to this warehouse's item movements. It sums them
                    // per material, lot, price, supplier, expiry and manufacturer, up to and
                    // including the toiNgay instant, as receipts of types 1–3 minus issues of
                    // types 4–8. The join back wraps each key in NVL with the same sentinel on
                    // both sides, so NULL matches NULL, and a line with no matching movement gets
                    // a null stock. Because the bound is inclusive, take 100 received earlier and
                    // 30 issued: if this transaction received 50 into khoId at that instant,
                    // SoLuongTonLucGiaoDich is 120.
                    parameters.Add("khoId1", khoId);
                    // giaoDichId2 limits the outer item query to this header's lines; the header
                    // query bound giaoDichId under its own name.
                    parameters.Add("giaoDichId2", giaoDichId);
                    // Dapper maps columns onto GiaoDichVatTuDto properties by their aliases, so an
                    // alias changed in sqlDsVatTu must still match a DTO property name.
                    var dataSource = conn.Query<GiaoDichVatTuDto>(sqlDsVatTu, parameters).ToList();
                    // SapXepVatTuKemTheoDungMoi receives the lines already sorted by material name
                    // and expiry, and its result is what the caller sees in DsVatTu.
                    data.DsVatTu = SapXepVatTuKemTheoDungMoi(dataSource);
                    conn.Close();
                }
                return data;
            }
        }

        /// <summary>
        /// Returns every VAT_TU row whose IS_ACTIVE is 0, in no specified order; SELECT * relies on
        /// column names matching VAT_TU properties for Dapper's mapping.
        /// </summary>
        public List<VAT_TU> LayTatCaVatTu()
        {
            using (var conn = GetDbConnection())
            {
                var sql = "SELECT * FROM VAT_TU WHERE IS_ACTIVE =0 ";

                var data = conn.Query<VAT_TU>(sql).ToList();
                conn.Close();
                return data;
            }
        }

        /// <summary>
        /// Same as LayTatCaVatTu but keeps only rows with TCMR = 1 and sorts them by TEN_VAT_TU.
        /// </summary>
        public List<VAT_TU> LayTatCaVatTuTCMR()
        {
            using (var conn = GetDbConnection())
            {
                var sql = "SELECT * FROM VAT_TU WHERE IS_ACTIVE =0 AND TCMR = 1 ORDER BY TEN_VAT_TU";

                var data = conn.Query<VAT_TU>(sql).ToList();
                conn.Close();
                return data;
            }
        }

        /// <summary>
        /// Returns stock-card lines for material VAC_XIN_ID at facility CO_SO_ID, newest first,
        /// optionally narrowed by lot text and a day range. Each row carries TON_DAU, the balance
        /// of the same lot just before that line. By the same rules, adding SO_LUONG for types 1–3
        /// or subtracting it for types 4–8 gives the balance after it. NGAY_GIAO_DICH and HAN_DUNG
        /// come back as text formatted by TO_CHAR.
        /// </summary>
        public List<DoiTuongTheKhoBO> LayTatCatGiaoDichXemTheKhoByParam(SearchParamTruyVanVXLoBO SearchParam)
        {
            // pc collects the bind values in step with the placeholders appended to query.
            List<OracleParameter> pc = new List<OracleParameter>();
            StringBuilder query = new StringBuilder();

            // TON_DAU is a correlated subquery evaluated for each outer row. DS_GIAODICH_2 holds
            // every movement of the material touching a warehouse of the facility; a receipt
            // counts only against its receiving warehouse and an issue only against its issuing
            // one. Only movements strictly earlier than the outer row count, with equal
            // NGAY_GIAO_DICH broken by smaller GIAO_DICH_ID: with ids 10 and 11 at one instant, 10
            // enters the balance of 11 but not the reverse. Lots match on price, lot number,
            // expiry and manufacturer through NVL sentinels; the supplier is not part of this key.
            query.Append(@"SELECT gd.GIAO_DICH_ID, 
                              gd.LOAI_GIAO_DICH,
                              TO_CHAR(gd.NGAY_GIAO_DICH, 'dd/mm/yyyy HH24:MI:SS') NGAY_GIAO_DICH,
                              gd.MA_GIAO_DICH,
                              nsx.TEN_NHA_SAN_XUAT, 
                              gdvt.DON_GIA,  
                              gdvt.SO_LO,  
                              ncc.TEN_NHA_CUNG_CAP ,
                              TO_CHAR(gdvt.HAN_DUNG, 'dd/mm/yyyy') HAN_DUNG,  
                              gd.GHI_CHU,
                              gdvt.SO_LUONG,
                              gdvt.NHA_SAN_XUAT_ID,
                              ( SELECT  SUM(CASE
                                               WHEN DS_GIAODICH_2.LOAI_GIAO_DICH IN (1,2,3) AND DS_GIAODICH_2.KHO_NHAP IS NOT NULL
                                                    AND (DS_GIAODICH_2.NGAY_GIAO_DICH < gd.NGAY_GIAO_DICH 
                                                         OR ( DS_GIAODICH_2.NGAY_GIAO_DICH = gd.NGAY_GIAO_DICH 
                                                              AND  DS_GIAODICH_2.GIAO_DICH_ID < gd.GIAO_DICH_ID))                                                 
                                                    AND NVL(DS_GIAODICH_2.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                                    AND NVL(DS_GIAODICH_2.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                                    AND NVL(DS_GIAODICH_2.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                         
                                                    AND NVL(DS_GIAODICH_2.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                                                    AND DS_GIAODICH_2.KHO_NHAP = DS_GIAODICH_2.KHO_ID
                                                THEN DS_GIAODICH_2.SO_LUONG
                                                ELSE 0
                                      END)  
                                      -
                                      SUM (CASE
                                                WHEN DS_GIAODICH_2.LOAI_GIAO_DICH IN (4,5,6,7,8)AND DS_GIAODICH_2.KHO_XUAT IS NOT NULL
                                                     AND DS_GIAODICH_2.KHO_XUAT = DS_GIAODICH_2.KHO_ID
                                                     AND ( DS_GIAODICH_2.NGAY_GIAO_DICH < gd.NGAY_GIAO_DICH 
                                                           OR ( DS_GIAODICH_2.NGAY_GIAO_DICH = gd.NGAY_GIAO_DICH 
                                                                AND  DS_GIAODICH_2.GIAO_DICH_ID < gd.GIAO_DICH_ID))
                                                    AND NVL(DS_GIAODICH_2.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                                    AND NVL(DS_GIAODICH_2.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                                    AND NVL(DS_GIAODICH_2.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                              
                                                    AND NVL(DS_GIAODICH_2.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)

                                                 THEN DS_GIAODICH_2.SO_LUONG
                                                 ELSE 0
                                             END)                                                                             
                                         FROM (
                                                 SELECT gd.GIAO_DICH_ID, gd.LOAI_GIAO_DICH ,gd.KHO_NHAP , gd.KHO_XUAT, kho.KHO_ID ,gd.NGAY_GIAO_DICH, gdvt.SO_LUONG,
                                                       gdvt.VAT_TU_ID, gdvt.NHA_SAN_XUAT_ID, gdvt.SO_LO,gdvt.HAN_DUNG, gdvt.DON_GIA , gdvt.NHA_CUNG_CAP_ID                                                    
                                                 FROM GIAO_DICH gd, GIAO_DICH_VAT_TU gdvt,KHO kho,COSOTIEMCHUNG coso
                                                 WHERE gd.IS_ACTIVE = 0 
                                                    AND gdvt.IS_ACTIVE =0
                                                    AND kho.IS_ACTIVE             = 0
                                                    AND coso.IS_ACTIVE            = 0
                                                    AND gdvt.GIAO_DICH_ID         = gd.GIAO_DICH_ID
                                                    AND gdvt.VAT_TU_ID            =:VAT_TU_ID_2 
                                                    AND (gd.KHO_NHAP               =kho.KHO_ID OR gd.KHO_XUAT =kho.KHO_ID)
                                                    AND kho.CO_SO_QUAN_LY         =coso.COSO_ID 
                                                    AND coso.COSO_ID = :CO_SO_ID_2 
                                                 ORDER BY gd.NGAY_GIAO_DICH DESC, gd.GIAO_DICH_ID DESC                                                                
                                               ) DS_GIAODICH_2 
                              ) AS TON_DAU
      
                         FROM GIAO_DICH gd
                          JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE   =0
                          JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE = 0
                          JOIN KHO k ON k.IS_ACTIVE = 0 
                               AND ((k.KHO_ID = gd.KHO_NHAP and gd.loai_giao_dich in (1, 2, 3))  
                                     OR (k.KHO_ID = gd.KHO_XUAT AND gd.loai_giao_dich in (4, 5, 6, 7, 8 )) )
                          JOIN COSOTIEMCHUNG cs ON cs.COSO_ID = k.CO_SO_QUAN_LY AND cs.IS_ACTIVE = 0  
                          LEFT JOIN XA x ON x.XA_ID = cs.XA_ID and x.IS_ACTIVE = 0
                          LEFT JOIN HUYEN h ON h.HUYEN_ID = cs.HUYEN_ID and h.IS_ACTIVE = 0
                          LEFT JOIN TINH t ON t.TINH_ID = cs.TINH_ID and t.IS_ACTIVE = 0
                          LEFT JOIN VUNG_MIEN v ON v.VUNG_MIEN_ID = cs.VUNG_MIEN_ID and v.IS_ACTIVE = 0
                          LEFT JOIN NHA_SAN_XUAT nsx ON nsx.NHA_SAN_XUAT_ID =gdvt.NHA_SAN_XUAT_ID and nsx.IS_ACTIVE =0                                                        
                          LEFT JOIN NHA_CUNG_CAP ncc ON ncc.NHA_CUNG_CAP_ID =gdvt.NHA_CUNG_CAP_ID and ncc.IS_ACTIVE =0     
  
                        WHERE gd.IS_ACTIVE            = 0                                                         
                          AND vt.VAT_TU_ID  =:VAT_TU_ID_1 
                          AND cs.COSO_ID = :CO_SO_ID_1     
                        ");

            // Parameters are listed in the order their placeholders appear in the SQL text: the
            // subquery's _2 pair, then the outer _1 pair, then the optional filters in the order
            // they are appended. Keeping that order matters when the Oracle command binds by
            // position, which ODP.NET does unless BindByName is set.
            pc.Add(new OracleParameter("VAT_TU_ID_2", SearchParam.VAC_XIN_ID));
            pc.Add(new OracleParameter("CO_SO_ID_2", SearchParam.CO_SO_ID));
            // The _1 pair filters the outer rows. There, a transaction is tied to its receiving
            // warehouse for types 1–3 and to its issuing warehouse for types 4–8, and that
            // warehouse's facility must be CO_SO_ID. A line therefore appears only on the card of
            // the facility owning that side of the movement.
            pc.Add(new OracleParameter("VAT_TU_ID_1", SearchParam.VAC_XIN_ID));
            pc.Add(new OracleParameter("CO_SO_ID_1", SearchParam.CO_SO_ID));

            // Case-insensitive substring match: the input is trimmed, upper-cased and searched
            // inside the upper-cased lot, so input ab1 matches lot XAB12. Whitespace-only input
            // adds no filter, and a line with a null SO_LO never matches once the filter is on.
            if (!String.IsNullOrWhiteSpace(SearchParam.SO_LO))
            {
                query.Append(" AND INSTR(UPPER(gdvt.SO_LO),:pSO_LO)   > 0 ");
                pc.Add(new OracleParameter("pSO_LO", SearchParam.SO_LO.ToUpper().Trim()));
            }

            // TRUNC removes the time of day, so both bounds are inclusive whole days, and a
            // transaction late on the TOI_NGAY day still qualifies. to_date reads each bound with
            // the DD/MM/YYYY mask.
            if (SearchParam.TU_NGAY != null)
            {
                query.Append(" AND TRUNC(gd.NGAY_GIAO_DICH) >= to_date(:TU_NGAY, 'DD/MM/YYYY') ");
                pc.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            }

            // Checked independently of TU_NGAY, so either bound alone gives an open-ended range.
            if (SearchParam.TOI_NGAY != null)
            {
                query.Append("  AND TRUNC(gd.NGAY_GIAO_DICH) <= to_date(:TOI_NGAY, 'DD/MM/YYYY') ");
                pc.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            }

            // Newest first, and among equal timestamps the higher GIAO_DICH_ID first, mirroring
            // the tie rule TON_DAU uses.
            query.Append("  ORDER BY gd.NGAY_GIAO_DICH DESC, gd.GIAO_DICH_ID DESC");

            // Runs through the Entity Framework context rather than a Dapper connection; SqlQuery
            // maps result columns to DoiTuongTheKhoBO properties by name, and ToList executes the
            // query immediately.
            return context.Database.SqlQuery<DoiTuongTheKhoBO>(query.ToString(), pc.ToArray()).ToList();
        }
    }
}

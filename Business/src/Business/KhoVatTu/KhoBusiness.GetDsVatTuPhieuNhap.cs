/*
 * Reads and changes the material lines of warehouse transactions in Oracle, where IS_ACTIVE = 0
 * marks a live row and 1 a removed one. XoaPhieuXuat removes a transaction inside one
 * ReadCommitted transaction. It flags the header and its history rows, adds the line quantities
 * back to matching KHO_CHI_TIET rows of one warehouse, and only then flags the lines, because the
 * stock step reads lines that are still live. CapNhatTrangThaiGiaoDich runs on a command the
 * caller supplies. The two list methods read one transaction's live lines with a shelf-life
 * status, and the edit variant adds the batch's warehouse balance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Business.CommonBusiness.KhoVatTu;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness : GenericBussiness<KHO_VAT_TU>
    {
        /// <summary>
        /// Soft-deletes transaction giaoDichId and puts its line quantities back into warehouse
        /// khoId, writing userId as NGUOI_SUA on every touched row. Each of the four statements
        /// filters on IS_ACTIVE = 0, so calling again after a successful run changes nothing and
        /// cannot add the stock back a second time. Any failure rolls back all four statements and
        /// rethrows the original exception.
        /// </summary>
        public void XoaPhieuXuat(decimal giaoDichId, decimal userId, decimal khoId)
        {
            #region code thay doi luong kho set is_active = 1
            // The connection is built from the DapperContext connection string, and the using
            // block disposes it even when the catch rethrows.
            using (var connecttion = new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                connecttion.Open();
                var command = connecttion.CreateCommand();
                // The header, history, stock and line updates either all commit together or are
                // all undone together.
                var transaction = connecttion.BeginTransaction(IsolationLevel.ReadCommitted);
                // Every statement below runs through this one command, so they all carry this
                // transaction.
                command.Transaction = transaction;
                try
                {

                    //Xóa Giao dich  
                    command.CommandText = @"UPDATE GIAO_DICH gd
                                            SET gd.IS_ACTIVE      = 1,
                                              gd.NGAY_SUA         = SYSDATE,
                                              gd.NGUOI_SUA        = :nguoiSua
                                            WHERE gd.GIAO_DICH_ID = :giaoDichId
                                            AND gd.IS_ACTIVE      = 0";
                    // Parameters are added in the order their placeholders appear in the text.
                    // OracleCommand binds by position unless BindByName is set, so reordering
                    // these calls would pair values with the wrong placeholders.
                    command.Parameters.Add(new OracleParameter("nguoiSua", userId));
                    command.Parameters.Add(new OracleParameter("giaoDichId", giaoDichId));
                    // Matching no row is not an error here: the affected-row count of this and
                    // each later statement is not checked, so a wrong or already removed id simply
                    // updates nothing.
                    command.ExecuteNonQuery();

                    //Xóa lịch sử giao dịch  
                    command.CommandText = @"UPDATE LICH_SU_GIAO_DICH lsgd
                                            SET lsgd.IS_ACTIVE      = 1,
                                              lsgd.NGAY_SUA         = SYSDATE,
                                              lsgd.NGUOI_SUA        = :nguoiSua
                                            WHERE lsgd.GIAO_DICH_ID = :giaoDichId
                                            AND lsgd.IS_ACTIVE      = 0";
                    //Xóa Paramater đã tồn tại
                    command.Parameters.Clear();

                    // Parameters from the previous statement were cleared first. Left in place, a
                    // second nguoiSua and giaoDichId would be appended and the positional binding
                    // would no longer line up.
                    command.Parameters.Add(new OracleParameter("nguoiSua", userId));
                    command.Parameters.Add(new OracleParameter("giaoDichId", giaoDichId));
                    // History rows of the transaction get the same removal flag and audit stamp as
                    // the header.
                    command.ExecuteNonQuery();

                    //Cập nhật lại tồn kho  

                    command.CommandText = @"UPDATE KHO_CHI_TIET kct
                                            SET kct.SO_LUONG = kct.SO_LUONG +
                                              (SELECT SUM(gdvt.SO_LUONG)
                                              FROM GIAO_DICH_VAT_TU gdvt
                                              WHERE gdvt.VAT_TU_ID        = kct.VAT_TU_ID                                             
                                              AND NVL(kct.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                              AND NVL(kct.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                              AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                              AND NVL(kct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999)
                                              AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                                              AND gdvt.GIAO_DICH_ID       = :giaoDichId1
                                              AND gdvt.IS_ACTIVE          = 0
                                              ),
                                              NGAY_SUA  = SYSDATE,
                                              NGUOI_SUA = :nguoiSua
                                            WHERE EXISTS
                                              (SELECT *
                                              FROM GIAO_DICH_VAT_TU gdvt
                                              WHERE gdvt.VAT_TU_ID        = kct.VAT_TU_ID                                              
                                              AND NVL(kct.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                              AND NVL(kct.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                              AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                              AND NVL(kct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999)
                                              AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                                              AND gdvt.GIAO_DICH_ID       = :giaoDichId2
                                              AND gdvt.IS_ACTIVE          = 0
                                              )
                                            AND kct.KHO_ID = :khoId";
                    // Each KHO_CHI_TIET row of warehouse khoId receives the sum of this
                    // transaction's live lines that share its material, price, lot, expiry,
                    // supplier and manufacturer. NVL on both sides lets two NULLs in a column
                    // count as equal. For example, a stock row holding 100 with matching lines of
                    // 30 and 20 becomes 150. WHERE EXISTS limits the update to rows with at least
                    // one match, because SUM over no rows is NULL and SO_LUONG + NULL would blank
                    // the stock.
                    command.Parameters.Clear();
                    // There are four binds in placeholder order: giaoDichId1 in the SUM subquery,
                    // nguoiSua, giaoDichId2 in the EXISTS subquery, then khoId. The id is bound
                    // twice because each placeholder takes its own positional slot.
                    command.Parameters.Add(new OracleParameter("giaoDichId1", giaoDichId));
                    command.Parameters.Add(new OracleParameter("nguoiSua", userId));
                    command.Parameters.Add(new OracleParameter("giaoDichId2", giaoDichId));
                    command.Parameters.Add(new OracleParameter("khoId", khoId));
                    // This must run before the lines are flagged below. Both subqueries read only
                    // lines with IS_ACTIVE = 0, so flagging them first would make the update find
                    // nothing and leave stock unchanged. Lines with no matching stock row in this
                    // warehouse add nothing, and no stock row is created for them.
                    command.ExecuteNonQuery();

                    //Xoá Phiếu giao dịch chi tiết  
                    command.CommandText = @"UPDATE GIAO_DICH_VAT_TU
                                        SET IS_ACTIVE      = 1,
                                          NGAY_SUA         = SYSDATE,
                                          NGUOI_SUA        = :nguoiSua
                                        WHERE GIAO_DICH_ID = :giaoDichId
                                        AND IS_ACTIVE = 0";
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("nguoiSua", userId));
                    command.Parameters.Add(new OracleParameter("giaoDichId", giaoDichId));
                    // This is the last data step. After it, the lines no longer match IS_ACTIVE =
                    // 0, which is what makes a repeated call a no-op for stock.
                    command.ExecuteNonQuery();

                    //commit
                    transaction.Commit();
                    // Commit has already succeeded at this point. Closing here is followed by the
                    // using block's dispose.
                    connecttion.Close();
                }
                catch (Exception)
                {
                    // Rollback undoes whichever of the four statements had already run. The bare
                    // throw then passes the original exception and stack trace to the caller.
                    transaction.Rollback();
                    connecttion.Close();
                    throw;
                }
            }
            #endregion
        }

        /// <summary>
        /// Sets TRANG_THAI_GIAO_DICH_ID to 2 on transaction giaoDichId if it is still live, and
        /// stamps the modify date and userId. It runs on the caller's command, so the connection,
        /// any transaction and the commit belong to the caller. Whatever parameters the command
        /// held before are discarded by the Clear.
        /// </summary>
        public void CapNhatTrangThaiGiaoDich(decimal giaoDichId, decimal userId, OracleCommand command)
        {
            command.CommandText = @"UPDATE GIAO_DICH
                                    SET TRANG_THAI_GIAO_DICH_ID = :trangThaiGiaoDich,
                                      NGAY_SUA                  = SYSDATE,
                                      NGUOI_SUA                 = :nguoiSua
                                    WHERE GIAO_DICH_ID          = :giaoDichId
                                      AND IS_ACTIVE = 0";
            command.Parameters.Clear();
            // Bound in placeholder order (status, user, id) so positional binding pairs them
            // correctly. The status is passed as a short.
            command.Parameters.Add(new OracleParameter("trangThaiGiaoDich", (short)2));
            command.Parameters.Add(new OracleParameter("nguoiSua", userId));
            command.Parameters.Add(new OracleParameter("giaoDichId", giaoDichId));
            // The affected-row count is ignored, so a missing or removed transaction is skipped
            // without error.
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the live lines of transaction giaoDichId with material, supplier and
        /// manufacturer names, unit and conversion data, indicator names and a usage status. The
        /// status is judged against NgayGiaoDich, which must follow the DD/MM/YYYY HH24:MI mask.
        /// hanDungKho is the number of days ahead that counts toward status 2. Inner joins drop any
        /// line whose material, manufacturer, manufacturer link or either unit lacks a live row,
        /// while supplier and indicator names may come back null.
        /// </summary>
        public List<GiaoDichVatTuDto> GetDsVatTuThemPhieuNhap(decimal giaoDichId, string NgayGiaoDich, int hanDungKho)
        {
            using (IDbConnection sqlConnection = GetDbConnection())
            {
                sqlConnection.Open();


                // TinhTrangSuDung compares HAN_DUNG with the transaction date cut to midnight. It
                // is 1 when expiry is before that day, 2 when expiry falls 0 to hanSuDungKho days
                // after it, and 0 otherwise. With hanSuDungKho = 30, expiry one day before gives
                // 1, the same day or 5 days after gives 2, and 45 days after gives 0. A NULL
                // HAN_DUNG fails both tests and yields 0. Rows are ordered by material name, then
                // expiry.
                string sql = @"SELECT gdvt.GIAO_DICH_VAT_TU_ID AS GiaoDichVatTuId,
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
                                                   ttdb.TEN  AS ChiThiDongBangSTR,
                                                    CASE
                                        WHEN TRUNC(to_date(:ngayGiaoDich1, 'DD/MM/YYYY HH24:MI')) > gdvt.HAN_DUNG
                                        THEN 1
                                        WHEN (gdvt.HAN_DUNG - TRUNC(to_date(:ngayGiaoDich2, 'DD/MM/YYYY HH24:MI'))  >= 0
                                        AND gdvt.HAN_DUNG   - TRUNC(to_date(:ngayGiaoDich3, 'DD/MM/YYYY HH24:MI')) <= :hanSuDungKho)
                                        THEN 2
                                        ELSE 0
                                      END AS TinhTrangSuDung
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
                                                ORDER BY vt.TEN_VAT_TU, gdvt.HAN_DUNG";
                var dynamicParameters = new DynamicParameters();
                // A null or empty date falls back to the current time, formatted as dd/MM/yyyy
                // HH:mm to match the to_date mask in the SQL.
                var ngayGiaoDich = string.IsNullOrEmpty(NgayGiaoDich) ? DateTime.Now.ToString("dd/MM/yyyy HH:mm") : NgayGiaoDich;
                // The same date string is bound once for each of the three places the SQL uses it.
                dynamicParameters.Add("ngayGiaoDich1", ngayGiaoDich);
                dynamicParameters.Add("ngayGiaoDich2", ngayGiaoDich);
                dynamicParameters.Add("ngayGiaoDich3", ngayGiaoDich);
                dynamicParameters.Add("hanSuDungKho", hanDungKho);
                dynamicParameters.Add("giaoDichId", giaoDichId);
                // Dapper maps each column to the GiaoDichVatTuDto property named by its alias.
                var lstResult = sqlConnection.Query<GiaoDichVatTuDto>(sql, dynamicParameters).ToList();

                sqlConnection.Close();

                // The list, ordered by name and expiry, goes through SapXepVatTuKemTheoDungMoi,
                // and that method's result is what the caller receives.
                return SapXepVatTuKemTheoDungMoi(lstResult);
            }
        }
        /// <summary>
        /// Returns the same rows and usage status as GetDsVatTuThemPhieuNhap, plus
        /// SoLuongTonLucGiaoDich: the balance of the line's batch in warehouse khoId up to the
        /// transaction date. A batch is the combination of material, lot, price, supplier, expiry
        /// and manufacturer. The balance comes through a LEFT JOIN, so a line whose batch never
        /// moved through this warehouse keeps its row with a null balance.
        /// </summary>
        public List<GiaoDichVatTuDto> GetDsVatTuSuaPhieuNhap(decimal giaoDichId, string NgayGiaoDich, int hanDungKho, decimal khoId)
        {
            using (IDbConnection sqlConnection = GetDbConnection())
            {
                sqlConnection.Open();

                // TonLucXuat totals each batch over live transactions. Types 1, 2 and 3 add their
                // quantity when KHO_NHAP is khoId, and types 4 to 8 subtract it when KHO_XUAT is
                // khoId. Only transactions dated at or before the cutoff count, compared to the
                // minute with no day truncation. Example: additions of 100 and 50 and a
                // subtraction of 30 before the cutoff, plus a subtraction of 20 after it, give
                // 120. The line's live flag is checked inside the material join, which as an inner
                // join filters just as a WHERE would.
                string sql = @"SELECT gdvt.GIAO_DICH_VAT_TU_ID AS GiaoDichVatTuId,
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
                                          AND TongNhapXuat.NGAY_GIAO_DICH   <= to_date(:toiNgay1, 'DD/MM/YYYY HH24:MI')
                                          AND TongNhapXuat.KHO_NHAP          = TongNhapXuat.KHO_ID)
                                          THEN TongNhapXuat.SO_LUONG
                                          ELSE 0
                                        END) - SUM(
                                        CASE
                                          WHEN (TongNhapXuat.LOAI_GIAO_DICH IN (4, 5, 6, 7, 8)
                                          AND TongNhapXuat.NGAY_GIAO_DICH   <= to_date(:toiNgay2, 'DD/MM/YYYY HH24:MI')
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
                var dynamicParameters = new DynamicParameters();
                // As in the add variant, an empty date falls back to now in the format the to_date
                // mask expects.
                var ngayGiaoDich = string.IsNullOrEmpty(NgayGiaoDich) ? DateTime.Now.ToString("dd/MM/yyyy HH:mm") : NgayGiaoDich;
                dynamicParameters.Add("ngayGiaoDich1", ngayGiaoDich);
                dynamicParameters.Add("ngayGiaoDich2", ngayGiaoDich);
                dynamicParameters.Add("ngayGiaoDich3", ngayGiaoDich);
                dynamicParameters.Add("hanSuDungKho", hanDungKho);
                // The balance cutoff reuses the same date string as the status, so the status and
                // the balance describe the same moment.
                dynamicParameters.Add("toiNgay1", ngayGiaoDich);
                dynamicParameters.Add("toiNgay2", ngayGiaoDich);
                // khoId restricts only the balance subquery. The lines themselves are selected by
                // transaction id alone, whatever warehouse they belong to.
                dynamicParameters.Add("khoId1", khoId);
                dynamicParameters.Add("giaoDichId2", giaoDichId);
                // Dapper fills SoLuongTonLucGiaoDich from the joined balance, leaving it empty
                // where the LEFT JOIN found no batch.
                var lstResult = sqlConnection.Query<GiaoDichVatTuDto>(sql, dynamicParameters).ToList();

                sqlConnection.Close();

                // The sorted list passes through SapXepVatTuKemTheoDungMoi exactly as in the add
                // variant.
                return SapXepVatTuKemTheoDungMoi(lstResult);
            }
        }

    }
}

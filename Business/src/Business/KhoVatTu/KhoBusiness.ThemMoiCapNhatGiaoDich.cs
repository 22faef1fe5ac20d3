/*
 * Records warehouse stock movements in an Oracle database and reads one transaction back. It
 * writes per-warehouse stock detail rows (KHO_CHI_TIET), transaction headers (GIAO_DICH), their
 * status history (LICH_SU_GIAO_DICH) and transaction line items (GIAO_DICH_VAT_TU). Every write
 * method takes an OracleCommand from the caller, replaces its CommandText, clears its Parameters
 * and executes at once. A caller can therefore run a sequence of these calls on one command and
 * its connection, committing or rolling back together. ThemMoiBangGiaoDich returns the new header
 * id, which the caller then places in the history and line-item DTOs before inserting them.
 * Inserts write IS_ACTIVE as 0 and the read filters on 0, while removing a line item sets it to 1.
 */
using Business.CommonBusiness.KhoVatTu;
using Dapper;
using log4net;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Linq;

namespace Business.Business.KhoVatTu
{
    public partial class KhoBusiness : GenericBussiness<KHO_VAT_TU>
    {
        /// <summary>
        /// Inserts one stock detail row for a warehouse and item from the DTO, on the caller's
        /// command, so it joins whatever transaction that command carries. NHA_CUNG_CAP_ID is
        /// always written as null whatever the DTO holds, and NGAY_TAO comes from the database
        /// clock. No KHO_CHI_TIET_ID is supplied or read back, so a caller that needs the new row's
        /// id must look it up afterwards.
        /// </summary>
        public void ThemMoiKhoChiTiet(KhoChiTietDto khoChiTiet, OracleCommand command)
        {
            command.CommandText = @"INSERT
                                        INTO KHO_CHI_TIET
                                          (
                                            KHO_ID,
                                            VAT_TU_ID,
                                            NHA_CUNG_CAP_ID,
                                            NHA_SAN_XUAT_ID,
                                            NGUON_CUNG_CAP_ID,
                                            SO_LUONG,
                                            DON_GIA,
                                            SO_LO,
                                            HAN_DUNG,
                                            NGUOI_TAO,
                                            NGAY_TAO,
                                            CO_SO_ID,
                                            SOLONHAP_ID
                                          )
                                          VALUES
                                          (
                                            :khoId,
                                            :vatTuId,
                                            null,
                                            :nhaSanXuatId,
                                            :nguonCungCapId,
                                            :soLuong,
                                            :donGia,
                                            :soLo,
                                            TO_DATE(:hanDung, 'DD/MM/YYYY'),
                                            :nguoiTao,
                                            SYSDATE,
                                            :coSoId,
                                            :solonhapId
                                          )";
            // Clearing is required because the same command is reused across calls, and parameters
            // left from an earlier statement would otherwise be bound as well. The Add calls below
            // follow the placeholder order in the SQL. This order matters because ODP.NET binds by
            // position unless BindByName is set on the command, so keep the two in step when
            // editing either.
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("khoId",khoChiTiet.KhoId));
            command.Parameters.Add(new OracleParameter("vatTuId", khoChiTiet.VatTuId));
            command.Parameters.Add(new OracleParameter("nhaSanXuatId", khoChiTiet.NhaSanXuatId));
            command.Parameters.Add(new OracleParameter("nguonCungCapId", khoChiTiet.NguonCungCapId));
            command.Parameters.Add(new OracleParameter("soLuong", khoChiTiet.SoLuong));
            command.Parameters.Add(new OracleParameter("donGia", khoChiTiet.DonGia));
            command.Parameters.Add(new OracleParameter("soLo", khoChiTiet.SoLo));
            // The expiry is sent as a day/month/four-digit-year string to match the TO_DATE mask,
            // so any time of day is dropped. When HanDung has no value, null is passed instead,
            // and TO_DATE of null leaves the column empty.
            command.Parameters.Add(new OracleParameter("hanDung", khoChiTiet.HanDung.HasValue? khoChiTiet.HanDung.Value.ToString("dd/MM/yyyy") : null));
            command.Parameters.Add(new OracleParameter("nguoiTao", khoChiTiet.NguoiTao));
            command.Parameters.Add(new OracleParameter("coSoId", khoChiTiet.CoSoId));
            command.Parameters.Add(new OracleParameter("solonhapId", khoChiTiet.SoLoNhapId));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets SO_LUONG to the DTO value outright rather than changing it relative to the stored
        /// amount. It also stamps NGAY_SUA from the server clock and overwrites SOLONHAP_ID even
        /// when the DTO value is null. Only the row with the given KHO_CHI_TIET_ID changes. An
        /// unknown id updates nothing and raises no error, because the affected-row count is not
        /// checked.
        /// </summary>
        public void CapNhatKhoChiTiet(KhoChiTietDto khoChiTiet, OracleCommand command)
        {
            command.CommandText = @"UPDATE KHO_CHI_TIET
                                        SET SO_LUONG          = :soLuong,
                                          NGAY_SUA            = SYSDATE,
                                          NGUOI_SUA           = :nguoiSua,
                                          SOLONHAP_ID         = :solonhapId
                                        WHERE KHO_CHI_TIET_ID = :khoChiTietId";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("soLuong", khoChiTiet.SoLuong));
            command.Parameters.Add(new OracleParameter("nguoiSua", khoChiTiet.NguoiSua));
            command.Parameters.Add(new OracleParameter("solonhapId", khoChiTiet.SoLoNhapId));
            command.Parameters.Add(new OracleParameter("khoChiTietId", khoChiTiet.KhoChiTietId));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Cập nhập kho chi tiết khi xuất sử dụng
        /// </summary>
        /// <param name="khoChiTiet"></param>
        /// <param name="command"></param>
        public void CapNhatKhoChiTietXSD(KhoChiTietDto khoChiTiet, OracleCommand command)
        {
            // The lot id is written only when it is present and greater than zero. Otherwise the
            // second statement runs and keeps the stored SOLONHAP_ID. For example, a SoLoNhapId of
            // null or 0 leaves the row's existing lot link in place.
            if (khoChiTiet.SoLoNhapId!=null && khoChiTiet.SoLoNhapId > 0)
            {
                // Subtracts in SQL from the value currently stored instead of setting a new total,
                // so a stored 50 with SoLuong 8 becomes 42. Each call subtracts again, so running
                // it twice for one issue lowers the stock twice. The statement puts no floor under
                // the result.
                command.CommandText = @"UPDATE KHO_CHI_TIET
                                        SET SO_LUONG          = SO_LUONG - :value,
                                          NGAY_SUA            = SYSDATE,
                                          NGUOI_SUA           = :nguoiSua,
                                          SOLONHAP_ID         = :solonhapId
                                        WHERE KHO_CHI_TIET_ID = :khoChiTietId";
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("value", khoChiTiet.SoLuong));
                command.Parameters.Add(new OracleParameter("nguoiSua", khoChiTiet.NguoiSua));
                command.Parameters.Add(new OracleParameter("solonhapId", khoChiTiet.SoLoNhapId));
                command.Parameters.Add(new OracleParameter("khoChiTietId", khoChiTiet.KhoChiTietId));
            }
            else
            {
                command.CommandText = @"UPDATE KHO_CHI_TIET
                                        SET SO_LUONG          = SO_LUONG - :value,
                                          NGAY_SUA            = SYSDATE,
                                          NGUOI_SUA           = :nguoiSua
                                        WHERE KHO_CHI_TIET_ID = :khoChiTietId";
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("value", khoChiTiet.SoLuong));
                command.Parameters.Add(new OracleParameter("nguoiSua", khoChiTiet.NguoiSua));
                command.Parameters.Add(new OracleParameter("khoChiTietId", khoChiTiet.KhoChiTietId));
            }
            // One execute serves both branches, after the chosen branch has set the text and its
            // matching parameters.
            command.ExecuteNonQuery();
        }

        public decimal ThemMoiBangGiaoDich(GiaoDichDto giaoDichDto, OracleCommand command)
        {
            // The id is drawn from GIAO_DICH_SEQ before the insert, so the method can return it
            // without reading the row back. Callers pass it on as GiaoDichId to the history and
            // line-item inserts. An Oracle sequence value is not given back on rollback, so a
            // failed insert leaves a gap in the ids.
            var giaoDichId = GetNextSEQValue("GIAO_DICH_SEQ");
            // New headers start with IS_ACTIVE 0, the value GetThongTinGiaoDich requires, and take
            // NGAY_TAO from SYSDATE. NGUOI_NHAP/NGUOI_XUAT and KHO_NHAP/KHO_XUAT share lines but
            // are still separate placeholders in the positional order.
            command.CommandText = @"INSERT
                                    INTO GIAO_DICH
                                      (
                                        GIAO_DICH_ID,
                                        LOAI_GIAO_DICH,
                                        MA_GIAO_DICH,
                                        NGAY_GIAO_DICH,
                                        NGUOI_NHAP,NGUOI_XUAT,
                                        KHO_NHAP,
                                        KHO_XUAT,
                                        NGUON_GIAO_DICH_ID,
                                        TRANG_THAI_GIAO_DICH_ID,
                                        GHI_CHU,
                                        NGUOI_TAO,
                                        NGAY_TAO,
                                        IS_ACTIVE,
                                        CAN_BO_NHAP,
                                        CAN_BO_XUAT,
                                        MA_GIAO_DICH_EN
                                      )
                                      VALUES
                                      (
                                        :giaoDichId,
                                        :loaiGiaoDich,
                                        :maGiaoDich,
                                        TO_DATE(:ngayGiaoDich, 'DD/MM/YYYY HH24:MI'),
                                        :nguoiNhap,:nguoiXuat,
                                        :khoNhap,:khoXuat,
                                        :nguonGiaoDichId,
                                        :trangThaiGiaoDichId,
                                        :ghiChu,
                                        :nguoiTao,
                                        SYSDATE,
                                        0,
                                        :canBoNhap,
                                        :canBoXuat,
                                        :maGiaoDichEn
                                      )";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("giaoDichId", giaoDichId));
            command.Parameters.Add(new OracleParameter("loaiGiaoDich", giaoDichDto.LoaiGiaoDich));
            command.Parameters.Add(new OracleParameter("maGiaoDich", giaoDichDto.MaGiaoDich));
            // NgayGiaoDich must have a value. Calling .Value on an empty nullable throws
            // InvalidOperationException before the insert runs, although the sequence value has
            // already been taken by then. The value is formatted to the minute to match the
            // 'DD/MM/YYYY HH24:MI' mask, so a time of 14:07:45 is stored as 14:07.
            command.Parameters.Add(new OracleParameter("ngayGiaoDich", giaoDichDto.NgayGiaoDich.Value.ToString("dd/MM/yyyy HH:mm")));
            command.Parameters.Add(new OracleParameter("nguoiNhap", giaoDichDto.NguoiNhap));
            command.Parameters.Add(new OracleParameter("nguoiXuat", giaoDichDto.NguoiXuat));
            command.Parameters.Add(new OracleParameter("khoNhap", giaoDichDto.KhoNhap));
            command.Parameters.Add(new OracleParameter("khoXuat", giaoDichDto.KhoXuat));
            command.Parameters.Add(new OracleParameter("nguonGiaoDichId", giaoDichDto.NguonGiaoDichId));
            command.Parameters.Add(new OracleParameter("trangThaiGiaoDichId", giaoDichDto.TrangThaiGiaoDichId));
            command.Parameters.Add(new OracleParameter("ghiChu", giaoDichDto.GhiChu));
            command.Parameters.Add(new OracleParameter("nguoiTao", giaoDichDto.NguoiTao));
            command.Parameters.Add(new OracleParameter("canBoNhap", giaoDichDto.CanBoNhap));
            command.Parameters.Add(new OracleParameter("canBoXuat", giaoDichDto.CanBoXuat));
            command.Parameters.Add(new OracleParameter("maGiaoDichEn", giaoDichDto.MaGiaoDichEn));
            command.ExecuteNonQuery();
            return giaoDichId;
        }

        /// <summary>
        /// Adds one status history row. The DTO's GiaoDichId links it to a GIAO_DICH header, such
        /// as the id returned by ThemMoiBangGiaoDich. The row starts with IS_ACTIVE 0 and takes
        /// NGAY_TAO from the server clock.
        /// </summary>
        public void ThemMoiBangLichSuGiaoDich(LichSuGiaoDichDto lsgd, OracleCommand command)
        {
            command.CommandText = @"INSERT
                                    INTO LICH_SU_GIAO_DICH
                                      (
                                        GIAO_DICH_ID,
                                        TRANG_THAI_GIAO_DICH_ID,
                                        NGAY_GIAO_DICH,
                                        NGUOI_TAO,
                                        NGAY_TAO,
                                        IS_ACTIVE
                                      )
                                      VALUES
                                      (
                                        :giaoDichId,
                                        :trangThaiGiaoDichId,
                                        TO_DATE(:ngayGiaoDich, 'DD/MM/YYYY HH24:MI'),
                                        :nguoiTao,
                                        SYSDATE,
                                        0
                                      )";

            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("giaoDichId", lsgd.GiaoDichId));
            command.Parameters.Add(new OracleParameter("trangThaiGiaoDichId", lsgd.TrangThaiGiaoDichId));
            // Follows the same rule as the header insert: NgayGiaoDich must have a value or .Value
            // throws, and seconds are dropped by the minute-level format.
            command.Parameters.Add(new OracleParameter("ngayGiaoDich", lsgd.NgayGiaoDich.Value.ToString("dd/MM/yyyy HH:mm")));
            command.Parameters.Add(new OracleParameter("nguoiTao", lsgd.NguoiTao));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts one line item under a transaction, copying its item, lot, quantity, price,
        /// indicator ids, expiry, maker, supplier, source, registration number and lot-entry id
        /// from the DTO. Unlike the stock detail insert, this one does write NHA_CUNG_CAP_ID from
        /// the DTO.
        /// </summary>
        public void ThemMoiBangGiaoDichVatTu(GiaoDichVatTuDto gdvtDto, OracleCommand command)
        {
            command.CommandText = @"INSERT
                                    INTO GIAO_DICH_VAT_TU
                                      (
                                        GIAO_DICH_ID,
                                        VAT_TU_ID,
                                        SO_LO,
                                        SO_LUONG,
                                        DON_GIA,
                                        CHI_THI_DONG_BANG_ID,
                                        CHI_THI_NHIET_DO_ID,
                                        HAN_DUNG,
                                        NGUOI_TAO,
                                        NGAY_TAO,
                                        IS_ACTIVE,
                                        NHA_SAN_XUAT_ID,
                                        NHA_CUNG_CAP_ID,
                                        NGUON_CUNG_CAP_ID,
                                        SO_DANG_KY,
                                        SOLONHAP_ID
                                      )
                                      VALUES
                                      (
                                        :giaoDichId,
                                        :vatTuId,
                                        :soLo,
                                        :soLuong,
                                        :donGia,
                                        :chiThiDongBang,
                                        :chiThiNhietDo,
                                        TO_DATE(:hanDung, 'DD/MM/YYYY'),
                                        :nguoiTao,
                                        SYSDATE,
                                        0,
                                        :nhaSanXuatId,
                                        :nhaCungCapId,
                                        :nguonCungCapId,
                                        :sodangky,
                                        :solonhapId
                                      )";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("giaoDichId", gdvtDto.GiaoDichId));
            command.Parameters.Add(new OracleParameter("vatTuId", gdvtDto.VatTuId));
            command.Parameters.Add(new OracleParameter("soLo", gdvtDto.SoLo));
            command.Parameters.Add(new OracleParameter("soLuong", gdvtDto.SoLuong));
            command.Parameters.Add(new OracleParameter("donGia", gdvtDto.DonGia));
            command.Parameters.Add(new OracleParameter("chiThiDongBang", gdvtDto.ChiThiDongBangId));
            command.Parameters.Add(new OracleParameter("chiThiNhietDo", gdvtDto.ChiThiNhietDoId));
            // A missing HanDung is passed as null, so TO_DATE yields null and no expiry is stored.
            // A present one loses its time part.
            command.Parameters.Add(new OracleParameter("hanDung", gdvtDto.HanDung.HasValue? gdvtDto.HanDung.Value.ToString("dd/MM/yyyy") : null));
            command.Parameters.Add(new OracleParameter("nguoiTao", gdvtDto.NguoiTao));
            command.Parameters.Add(new OracleParameter("nhaSanXuatId", gdvtDto.NhaSanXuatId));
            command.Parameters.Add(new OracleParameter("nhaCungCapId", gdvtDto.NhaCungCapId));
            command.Parameters.Add(new OracleParameter("nguonCungCapId", gdvtDto.NguonCungCapId));
            command.Parameters.Add(new OracleParameter("sodangky", gdvtDto.SoDangKy));
            command.Parameters.Add(new OracleParameter("solonhapId", gdvtDto.SoLoNhapId));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Rewrites every editable column of one line item from the DTO, so any DTO field left null
        /// clears the stored value. GIAO_DICH_ID, VAT_TU_ID and SOLONHAP_ID are not changed by this
        /// statement.
        /// </summary>
        public void CapNhatBangGiaoDichVatTu(GiaoDichVatTuDto gdvtDto, OracleCommand command)
        {
            // The IS_ACTIVE = 0 condition means a line item already removed by
            // XoaBanGhiGiaoDichVatTu is left as it is, and no error is raised.
            command.CommandText = @"UPDATE GIAO_DICH_VAT_TU
                                    SET NGAY_SUA              = SYSDATE,
                                      NGUOI_SUA               = :nguoiSua,
                                      SO_LUONG                = :soLuong,
                                      CHI_THI_NHIET_DO_ID     = :chiThiNhietDoId,
                                      CHI_THI_DONG_BANG_ID    = :chiThiDongBangId,
                                        SO_LO = :soLo,
                                        DON_GIA = :donGia,
                                        NHA_SAN_XUAT_ID = :nhaSanXuatId,
                                        NHA_CUNG_CAP_ID = :nhaCungCapId,
                                        NGUON_CUNG_CAP_ID = :nguonCungCapId,
                                        HAN_DUNG = :hanDung,
                                        SO_DANG_KY = :sodangky
                                    WHERE GIAO_DICH_VAT_TU_ID = :gdvtId
                                    AND IS_ACTIVE             = 0";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("nguoiSua", gdvtDto.NguoiSua));
            command.Parameters.Add(new OracleParameter("soLuong", gdvtDto.SoLuong));
            command.Parameters.Add(new OracleParameter("chiThiNhietDoId", gdvtDto.ChiThiNhietDoId));
            command.Parameters.Add(new OracleParameter("chiThiDongBangId", gdvtDto.ChiThiDongBangId));
            command.Parameters.Add(new OracleParameter("soLo", gdvtDto.SoLo));
            command.Parameters.Add(new OracleParameter("donGia", gdvtDto.DonGia));
            command.Parameters.Add(new OracleParameter("nhaSanXuatId", gdvtDto.NhaSanXuatId));
            command.Parameters.Add(new OracleParameter("nhaCungCapId", gdvtDto.NhaCungCapId));
            command.Parameters.Add(new OracleParameter("nguonCungCapId", gdvtDto.NguonCungCapId));
            // Here HanDung is bound as the DTO value itself with no TO_DATE mask. The insert, by
            // contrast, sends a formatted day-level string.
            command.Parameters.Add(new OracleParameter("hanDung", gdvtDto.HanDung));
            command.Parameters.Add(new OracleParameter("sodangky", gdvtDto.SoDangKy));
            command.Parameters.Add(new OracleParameter("gdvtId", gdvtDto.GiaoDichVatTuId));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes a line item by setting IS_ACTIVE to 1 and recording who removed it and when; the
        /// row itself stays in the table. Because of the IS_ACTIVE = 0 condition, a second call
        /// matches nothing, so the first NGAY_SUA and NGUOI_SUA are kept.
        /// </summary>
        public void XoaBanGhiGiaoDichVatTu(GiaoDichVatTuDto gdvtDto, OracleCommand command)
        {
            command.CommandText = @"UPDATE GIAO_DICH_VAT_TU
                                        SET IS_ACTIVE      = 1,
                                          NGAY_SUA         = SYSDATE,
                                          NGUOI_SUA        = :nguoiSua
                                        WHERE GIAO_DICH_VAT_TU_ID = :gdvtId
                                        AND IS_ACTIVE = 0";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("nguoiSua", gdvtDto.NguoiSua));
            command.Parameters.Add(new OracleParameter("gdvtId", gdvtDto.GiaoDichVatTuId));
            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Updates the editable header fields of one transaction. LOAI_GIAO_DICH, KHO_XUAT,
        /// NGUON_GIAO_DICH_ID and TRANG_THAI_GIAO_DICH_ID are not touched. Unlike the line-item
        /// statements, there is no IS_ACTIVE condition, so inactive headers are updated too.
        /// </summary>
        public void CapNhatBangGiaoDich(GiaoDichDto giaoDich, OracleCommand command)
        {
            try
            {
                command.CommandText = @"UPDATE GIAO_DICH
                                    SET NGAY_GIAO_DICH = :ngayGiaoDich,
                                      NGUOI_NHAP       = :nguoiNhap,
                                      CAN_BO_NHAP      = :canBoNhap,
                                      NGUOI_XUAT       = :nguoiXuat,
                                      CAN_BO_XUAT      = :canBoXuat,
                                      NGUOI_SUA        = :nguoiSua,
                                      NGAY_SUA         = SYSDATE,
                                      GHI_CHU          = :ghiChu,
                                      MA_GIAO_DICH     = :maGiaoDich,
                                      MA_GIAO_DICH_EN  = :maGiaoDichEn,
                                      KHO_NHAP         = :khoNhap
                                    WHERE GIAO_DICH_ID = :giaoDichId";
                command.Parameters.Clear();
                // NgayGiaoDich is bound as the DTO value directly, not through .Value or the
                // minute-level string used on insert. So an empty value does not throw here, and
                // the seconds are not trimmed in C#.
                command.Parameters.Add(new OracleParameter("ngayGiaoDich", giaoDich.NgayGiaoDich));
                command.Parameters.Add(new OracleParameter("nguoiNhap", giaoDich.NguoiNhap));
                command.Parameters.Add(new OracleParameter("canBoNhap", giaoDich.CanBoNhap));
                command.Parameters.Add(new OracleParameter("nguoiXuat", giaoDich.NguoiXuat));
                command.Parameters.Add(new OracleParameter("canBoXuat", giaoDich.CanBoXuat));
                command.Parameters.Add(new OracleParameter("nguoiSua", giaoDich.NguoiSua));
                command.Parameters.Add(new OracleParameter("ghiChu", giaoDich.GhiChu));
                command.Parameters.Add(new OracleParameter("maGiaoDich", giaoDich.MaGiaoDich));
                command.Parameters.Add(new OracleParameter("maGiaoDichEn", giaoDich.MaGiaoDichEn));
                command.Parameters.Add(new OracleParameter("khoNhap", giaoDich.KhoNhap));
                command.Parameters.Add(new OracleParameter("giaoDichId", giaoDich.GiaoDichId));
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {

                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the database error exactly as if there were no catch.
                throw;
            }
            }
        /// <summary>
        /// Sets the date on every history row of the transaction, because the filter is
        /// GIAO_DICH_ID alone. A header with several status rows therefore ends up with the same
        /// NGAY_GIAO_DICH on all of them. The status id and creator are left unchanged.
        /// </summary>
        public void CapNhatBangLichSuGiaoDich(LichSuGiaoDichDto lsgd, OracleCommand command)
        {
            command.CommandText = @"UPDATE LICH_SU_GIAO_DICH
                                        SET NGAY_GIAO_DICH = :ngayGiaoDich,
                                          NGUOI_SUA        = :nguoiSua,
                                          NGAY_SUA         = sysdate
                                        WHERE GIAO_DICH_ID = :giaoDichId";
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("ngayGiaoDich", lsgd.NgayGiaoDich));
            command.Parameters.Add(new OracleParameter("nguoiSua", lsgd.NguoiSua));
            command.Parameters.Add(new OracleParameter("giaoDichId", lsgd.GiaoDichId));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads one transaction header together with its type code through Dapper. Dapper fills
        /// GiaoDichDto by matching the column aliases to property names, so renaming an alias or a
        /// property leaves that field at its default without any error.
        /// </summary>
        public GiaoDichDto GetThongTinGiaoDich(decimal giaoDichId)
        {
            var query = @"SELECT lgd.MA_LOAI_GIAO_DICH MaLoaiGiaoDich,
                              gd.KHO_XUAT KhoXuat,
                              gd.KHO_NHAP KhoNhap,
                              gd.GIAO_DICH_ID GiaoDichId,
                              gd.NGUOI_XUAT NguoiXuat,
                              gd.NGAY_GIAO_DICH NgayGiaoDich,
                              gd.MA_GIAO_DICH MaGiaoDich,
                              gd.GHI_CHU GhiChu,
                              gd.CAN_BO_XUAT CanBoXuat,
                              gd.NGUON_GIAO_DICH_ID NguonGiaoDichId,
                              gd.NGAY_TAO NgayTao,
                              gd.NGUOI_TAO NguoiTao,
                              gd.TRANG_THAI_GIAO_DICH_ID TrangThaiGiaoDichId
                            FROM GIAO_DICH gd
                            JOIN LOAI_GIAO_DICH lgd
                            ON gd.LOAI_GIAO_DICH  = lgd.LOAI_GIAO_DICH_ID
                            WHERE gd.GIAO_DICH_ID = :giaoDichId
                            AND gd.IS_ACTIVE      = 0
                            AND lgd.IS_ACTIVE     = 0 ";
            // Only the id is bound here. The inner join and both IS_ACTIVE = 0 checks mean a
            // removed transaction, a removed type, or a header whose type id has no LOAI_GIAO_DICH
            // row all return no row.
            var param = new DynamicParameters();
            param.Add("giaoDichId", giaoDichId);
            // FirstOrDefault returns null when no row matches, so callers must check the result.
            // Fields not selected, such as NguoiNhap, CanBoNhap and the LoaiGiaoDich id, stay at
            // their defaults on the returned object.
            var data = Query<GiaoDichDto>(query, param,null,true,null,CommandType.Text).FirstOrDefault();
            return data;
        }
    }
}

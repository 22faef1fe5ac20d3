/*
 * Lists and deletes receipts and loads lookup lists for entering them, keeping KHO_CHI_TIET stock
 * quantities in step with each receipt's GIAO_DICH_VAT_TU lines. TimKiem pages GIAO_DICH rows of
 * loai_giao_dich 1 through Dapper on its own connection. XoaPhieuNhap soft-deletes one whole
 * receipt inside an Entity Framework transaction and subtracts its lines from stock;
 * XoaGiaoDichVatTuVaCapNhatKho does the same for chosen lines on a command the caller owns.
 * SoLuongTonSauKhiXoaPhieu computes, without writing, the quantities the whole-receipt deletion
 * would leave, using the same row matching. Throughout, IS_ACTIVE = 0 marks a live row and
 * deletion sets it to 1, and lines match stock rows on item, price, lot, expiry and manufacturer,
 * with NVL so that two NULLs compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.TCMR;
using Business.CommonBusiness.BaoCao;
using System.Data;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using DAL.Repository;
using Dapper;
using Business.DTO;
using Business.CommonHelper;
using System.Data.Entity;
using Business.CommonBusiness.KhoVatTu;

namespace Business.Business.KhoVatTu
{
    /// <summary>
    /// Methods reach the database in two ways: through the context from GenericBussiness
    /// (XoaPhieuNhap, GetKhoChiTiet) or through a fresh connection from GetDbConnection (TimKiem,
    /// SoLuongTonSauKhiXoaPhieu).
    /// </summary>
    public class NhapTuNhaCungCapBusiness : GenericBussiness<Model.TCMR.GIAO_DICH>
    {
        /// <summary>
        /// Sets up no repository itself; only the constructor that takes a context builds a
        /// GiaoDichRepository.
        /// </summary>
        public NhapTuNhaCungCapBusiness() : base() { }
        public NhapTuNhaCungCapBusiness(Model.TCMR.Entities context = null)
            : base()
        {
            // The repository receives the same context argument, which defaults to null when none
            // is passed.
            this.repository = new DAL.Repository.GiaoDichRepository(context);
        }

        /// <summary>
        /// Returns one page of live receipts whose receiving warehouse is also live, newest first,
        /// together with the total match count for the pager. The page query and the count query
        /// are built side by side with identical filters, so any new filter must be added to both
        /// or TotalItem will disagree with the rows.
        /// </summary>
        public PagedList<GiaoDichDto> TimKiem(string maGiaoDich, string ngayGiaoDichTuNgay, string ngayGiaoDichToiNgay, decimal? coSoId, int pageSize, int pageNumber)
        {
            // The using block disposes the connection even when a query throws, so the explicit
            // Close further down matters only on success.
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                // RowNo numbers the filtered rows by ngay_giao_dich descending; it is computed
                // inside this inner query so the outer wrapper can cut a page from the numbered
                // result.
                StringBuilder sql = new StringBuilder(@"SELECT gd.giao_dich_id AS GiaoDichId,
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
                                        AND gd.loai_giao_dich = :loaiGiaoDich");

                // Same FROM and WHERE as the page query but with no row window, giving the count
                // of every matching receipt.
                StringBuilder sqlTotal = new StringBuilder(@"SELECT COUNT (*)
                                      FROM giao_dich gd JOIN kho k ON (gd.kho_nhap = k.kho_id)
                                     WHERE     gd.is_active = 0
                                           AND k.is_active = 0
                                           AND gd.loai_giao_dich = :loaiGiaoDich");

                // The row window is inclusive at both ends: pageSize 20 and pageNumber 3 give rows
                // 41 to 60. pageNumber 1 starts at row 1, while pageNumber 0 gives the window -19
                // to 0 and so an empty list.
                int fromRn = (pageSize * (pageNumber - 1)) + 1;
                int toRn = pageSize * pageNumber;
                // Two parameter bags are needed because the count query has no fromRn or toRn
                // placeholders.
                DynamicParameters parameters = new DynamicParameters();
                DynamicParameters parametersTotal = new DynamicParameters();
                // The type filter is a bind parameter but its value is fixed at 1, so this search
                // only ever lists that one transaction type.
                parameters.Add("loaiGiaoDich", 1);
                parametersTotal.Add("loaiGiaoDich", 1);
                // A null coSoId skips the facility filter and searches warehouses of every
                // facility.
                if (coSoId != null)
                {
                    sql.Append(" AND k.co_so_quan_ly = :coSoId");
                    sqlTotal.Append(" AND k.co_so_quan_ly = :coSoId");
                    parameters.Add("coSoId", coSoId);
                    parametersTotal.Add("coSoId", coSoId);
                }

                if (!String.IsNullOrEmpty(maGiaoDich))
                {
                    // The search text matches as a substring anywhere in ma_giao_dich_en: it is
                    // upper-cased, passed through CommonConvert.ConvertToUnSign and wrapped in %
                    // on both sides.
                    sql.Append(" AND gd.ma_giao_dich_en LIKE :maGiaoDichEn");
                    sqlTotal.Append(" AND gd.ma_giao_dich_en LIKE :maGiaoDichEn");
                    parameters.Add("maGiaoDichEn", String.Format("%{0}%", CommonConvert.ConvertToUnSign(maGiaoDich.ToUpper())));
                    parametersTotal.Add("maGiaoDichEn", String.Format("%{0}%", CommonConvert.ConvertToUnSign(maGiaoDich.ToUpper())));
                }

                // Oracle parses the date strings with the dd/mm/yyyy mask; an empty or null string
                // leaves that end of the range open, and a string in another format makes the
                // query fail.
                if (!String.IsNullOrEmpty(ngayGiaoDichTuNgay))
                {
                    sql.Append(" AND gd.ngay_giao_dich >= TO_DATE ( :ngayGiaoDichTuNgay, 'dd/mm/yyyy')");
                    sqlTotal.Append(" AND gd.ngay_giao_dich >= TO_DATE ( :ngayGiaoDichTuNgay, 'dd/mm/yyyy')");
                    parameters.Add("ngayGiaoDichTuNgay", ngayGiaoDichTuNgay);
                    parametersTotal.Add("ngayGiaoDichTuNgay", ngayGiaoDichTuNgay);
                }

                if (!String.IsNullOrEmpty(ngayGiaoDichToiNgay))
                {
                    // Adding 1 to the parsed date moves the bound to midnight of the following
                    // day, so together with < every time of day on the end date is still included.
                    sql.Append(" AND gd.ngay_giao_dich < TO_DATE ( :ngayGiaoDichToiNgay, 'dd/mm/yyyy') + 1");
                    sqlTotal.Append(" AND gd.ngay_giao_dich < TO_DATE ( :ngayGiaoDichToiNgay, 'dd/mm/yyyy') + 1");
                    parameters.Add("ngayGiaoDichToiNgay", ngayGiaoDichToiNgay);
                    parametersTotal.Add("ngayGiaoDichToiNgay", ngayGiaoDichToiNgay);
                }

                // The RowNo window is applied in an outer query because ROW_NUMBER is evaluated
                // after the inner WHERE; only the wrapped form can filter on it.
                string sqlTotalRow = "SELECT * FROM (" + sql + ") p WHERE p.RowNo >= :fromRn AND p.RowNo <= :toRn ORDER BY p.RowNo";
                parameters.Add("fromRn", fromRn);
                parameters.Add("toRn", toRn);
                // Columns carry aliases equal to the GiaoDichDto property names, which is how
                // Dapper maps them onto the DTO.
                var list = cnn.Query<GiaoDichDto>(sqlTotalRow, parameters).ToList();
                // COUNT(*) always yields exactly one row, so QueryFirst has a value to read even
                // when nothing matches, giving 0.
                int totalItem = cnn.QueryFirst<int>(sqlTotal.ToString(), parametersTotal);
                cnn.Close();
                return new PagedList<GiaoDichDto>
                {
                    DataList = list,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalItem = totalItem
                };
            }
        }

        /// <summary>
        /// Soft-deletes a whole receipt and takes its line quantities out of warehouse khoId's
        /// stock, all in one transaction. For N_CAP and N_TRA receipts it also sets the status of
        /// the source transaction to 1.
        /// </summary>
        public void XoaPhieuNhap(decimal giaoDichId, decimal userId, decimal khoNhap, decimal? nguonGiaoDichId, string maLoaiGiaoDich, decimal khoId, DateTime? ngayGiaoDich)
        {
            // Every statement below runs through context.Database inside this transaction, so
            // either all the updates stand or, on any exception, none of them do.
            using (var dbContextTransaction = context.Database.BeginTransaction())
            {
                try
                {
                    // The list is cleared and refilled before each statement with new
                    // OracleParameter objects; values are added in the order their placeholders
                    // appear in the SQL text, since Oracle commands bind by position unless set to
                    // bind by name.
                    List<OracleParameter> sqlParams = new List<OracleParameter>();

                    // The IS_ACTIVE = 0 guard means a receipt that is already deleted is not
                    // touched again, and its modifier and time stay as they were.
                    string sqlGiaoDich = @"UPDATE GIAO_DICH gd
                                            SET gd.IS_ACTIVE      = 1,
                                              gd.NGAY_SUA         = SYSDATE,
                                              gd.NGUOI_SUA        = :nguoiSua
                                            WHERE gd.GIAO_DICH_ID = :giaoDichId
                                            AND gd.IS_ACTIVE      = 0";

                    sqlParams.Add(new OracleParameter("nguoiSua", userId));
                    sqlParams.Add(new OracleParameter("giaoDichId", giaoDichId));
                    context.Database.ExecuteSqlCommand(sqlGiaoDich, sqlParams.ToArray());

                    // History rows of the receipt are deactivated the same way, with the same
                    // guard against rows already inactive.
                    string sqlLichSuGiaoDich = @"UPDATE LICH_SU_GIAO_DICH
                                        SET IS_ACTIVE      = 1,
                                          NGUOI_SUA        = :nguoiSua,
                                          NGAY_SUA         = sysdate
                                        WHERE GIAO_DICH_ID = :giaoDichId
                                         AND IS_ACTIVE = 0";

                    sqlParams.Clear();
                    sqlParams.Add(new OracleParameter("nguoiSua", userId));
                    sqlParams.Add(new OracleParameter("giaoDichId", giaoDichId));
                    context.Database.ExecuteSqlCommand(sqlLichSuGiaoDich, sqlParams.ToArray());


                    // Subtracts from each stock row of warehouse khoId the summed quantity of the
                    // receipt's live lines matching it on item, price, lot, expiry and
                    // manufacturer; supplier is not part of the match here. The EXISTS clause
                    // limits the update to rows with at least one such line, so the subtracted SUM
                    // is never NULL for a row that is updated. Example: stock 100 and one matching
                    // line of 30 leave 70.
                    string sqlKhoChiTiet = @"UPDATE KHO_CHI_TIET kct
                                            SET kct.SO_LUONG = kct.SO_LUONG -
                                              (SELECT SUM(gdvt.SO_LUONG)
                                              FROM GIAO_DICH_VAT_TU gdvt
                                              WHERE gdvt.VAT_TU_ID        = kct.VAT_TU_ID
                                              AND NVL(kct.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                              AND NVL(kct.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                              AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                          --  AND NVL(kct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999)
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
                                         --   AND NVL(kct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999)
                                              AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                                             
                                              AND gdvt.GIAO_DICH_ID       = :giaoDichId2
                                              AND gdvt.IS_ACTIVE          = 0
                                              )
                                            AND kct.KHO_ID = :khoId";

                    // Each subquery needs its own id placeholder, so giaoDichId is bound twice, in
                    // textual order with nguoiSua between them and khoId last.
                    sqlParams.Clear();
                    sqlParams.Add(new OracleParameter("giaoDichId1", giaoDichId));
                    sqlParams.Add(new OracleParameter("nguoiSua", userId));
                    sqlParams.Add(new OracleParameter("giaoDichId2", giaoDichId));
                    sqlParams.Add(new OracleParameter("khoId", khoId));
                    // If two live lines of the receipt share the same item, price, lot, expiry and
                    // manufacturer, the subquery sums them, so the stock row loses both.
                    context.Database.ExecuteSqlCommand(sqlKhoChiTiet, sqlParams.ToArray());

                    // Lines are deactivated only after the stock update, because that update reads
                    // only lines with IS_ACTIVE = 0; in the reverse order it would find no lines
                    // and stock would stay unchanged. For the same reason, repeating the call for
                    // one receipt subtracts nothing more.
                    string sqlGiaoDichVatTu = @"UPDATE GIAO_DICH_VAT_TU
                                        SET IS_ACTIVE      = 1,
                                          NGAY_SUA         = SYSDATE,
                                          NGUOI_SUA        = :nguoiSua
                                        WHERE GIAO_DICH_ID = :giaoDichId
                                        AND IS_ACTIVE = 0";

                    sqlParams.Clear();
                    sqlParams.Add(new OracleParameter("nguoiSua", userId));
                    sqlParams.Add(new OracleParameter("giaoDichId", giaoDichId));
                    context.Database.ExecuteSqlCommand(sqlGiaoDichVatTu, sqlParams.ToArray());

                    // Exact, case-sensitive comparison; any other code, including null, skips the
                    // source update.
                    if ("N_CAP".Equals(maLoaiGiaoDich) || "N_TRA".Equals(maLoaiGiaoDich))
                    {


                        // Sets the status of a still-live transaction to 1 and stamps who changed
                        // it and when.
                        string sqlGiaoDichTra = @"UPDATE GIAO_DICH gd
                                            SET gd.TRANG_THAI_GIAO_DICH_ID = 1,
                                              gd.NGAY_SUA         = SYSDATE,
                                              gd.NGUOI_SUA        = :nguoiSua
                                            WHERE gd.GIAO_DICH_ID = :giaoDichId
                                            AND gd.IS_ACTIVE      = 0";

                        sqlParams.Clear();
                        sqlParams.Add(new OracleParameter("nguoiSua", userId));
                        // The :giaoDichId placeholder here receives nguonGiaoDichId, so the row
                        // updated is the source transaction, not the receipt being deleted; a null
                        // nguonGiaoDichId compares with = and matches no row.
                        sqlParams.Add(new OracleParameter("giaoDichId", nguonGiaoDichId));
                        context.Database.ExecuteSqlCommand(sqlGiaoDichTra, sqlParams.ToArray());
                    }
                    // Nothing done above persists until this commit succeeds.
                    dbContextTransaction.Commit();
                }
                catch (Exception)
                {
                    // Undoes every update made so far, then rethrows the original exception to the
                    // caller with its stack trace intact.
                    dbContextTransaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Computes, without changing anything, what each affected stock row of warehouse khoId
        /// would hold after XoaPhieuNhap: its current quantity minus the summed matching live lines
        /// of the receipt, one value per stock row. The matching matches XoaPhieuNhap's, supplier
        /// excluded, so the two queries must be kept in step. Example: stock 10 and matching lines
        /// of 4 and 8 give -2. Values come back in no set order and without the stock row ids.
        /// </summary>
        public List<int> SoLuongTonSauKhiXoaPhieu(decimal giaoDichId, decimal khoId)
        {
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                string sqlKhoChiTiet = @"SELECT 
                          kct.SO_LUONG -
                          (SELECT SUM(gdvt.SO_LUONG)
                          FROM GIAO_DICH_VAT_TU gdvt
                          WHERE gdvt.VAT_TU_ID                                       = kct.VAT_TU_ID
                          AND NVL(kct.DON_GIA, 9999999999999)                        = NVL(gdvt.DON_GIA, 9999999999999)
                          AND NVL(kct.SO_LO, '9999999999999')                        = NVL(gdvt.SO_LO, '9999999999999')
                          AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                          AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999)                = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                          AND gdvt.GIAO_DICH_ID                                      = :giaoDichId1
                          AND gdvt.IS_ACTIVE                                         = 0
                          ) as soluong
                        FROM KHO_CHI_TIET kct
                        WHERE EXISTS
                          (SELECT *
                          FROM GIAO_DICH_VAT_TU gdvt
                          WHERE gdvt.VAT_TU_ID                                       = kct.VAT_TU_ID
                          AND NVL(kct.DON_GIA, 9999999999999)                        = NVL(gdvt.DON_GIA, 9999999999999)
                          AND NVL(kct.SO_LO, '9999999999999')                        = NVL(gdvt.SO_LO, '9999999999999')
                          AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                          AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999)                = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                          AND gdvt.GIAO_DICH_ID                                      = :giaoDichId2
                          AND gdvt.IS_ACTIVE                                         = 0
                          )
                        AND kct.KHO_ID = :khoId";

                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("giaoDichId1", giaoDichId);
                parameters.Add("giaoDichId2", giaoDichId);
                parameters.Add("khoId", khoId);
                // An empty list means no live line of the receipt matches any stock row in that
                // warehouse.
                return cnn.Query<int>(sqlKhoChiTiet, parameters).ToList();
            }
        }

        /// <summary>
        /// Removes chosen lines of one receipt: subtracts their quantities from warehouse khoId's
        /// stock, then deactivates them. It runs on the caller's command and so on whatever
        /// connection and transaction that command carries; it opens, commits and rolls back
        /// nothing. Unlike XoaPhieuNhap, the stock match here also requires equal NHA_CUNG_CAP_ID.
        /// </summary>
        public void XoaGiaoDichVatTuVaCapNhatKho(decimal giaoDichId, decimal userId, decimal khoId, List<GiaoDichVatTuDto> dsVatTuCanXoa, OracleCommand command)
        {
            try
            {
                // One placeholder per selected line is generated for each IN list, as :gdvtIdA0,
                // :gdvtIdA1 and so on, and the same with B; only names go into the text while the
                // ids are bound as parameters. An empty dsVatTuCanXoa produces IN () and Oracle
                // rejects the statement.
                string sqlKhoChiTiet = @"UPDATE KHO_CHI_TIET kct
                                            SET kct.SO_LUONG = kct.SO_LUONG -
                                              (SELECT SUM(gdvt.SO_LUONG)
                                              FROM GIAO_DICH_VAT_TU gdvt
                                              WHERE gdvt.VAT_TU_ID        = kct.VAT_TU_ID
                                              AND NVL(kct.DON_GIA, 9999999999999) = NVL(gdvt.DON_GIA, 9999999999999)
                                              AND NVL(kct.SO_LO, '9999999999999') = NVL(gdvt.SO_LO, '9999999999999')
                                              AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(gdvt.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                                              AND NVL(kct.NHA_CUNG_CAP_ID, 9999999999999) = NVL(gdvt.NHA_CUNG_CAP_ID, 9999999999999)
                                              AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(gdvt.NHA_SAN_XUAT_ID, 9999999999999)
                                             
                                              AND gdvt.GIAO_DICH_ID       = :giaoDichId1
                                              AND gdvt.GIAO_DICH_VAT_TU_ID in (" + String.Join(",", dsVatTuCanXoa.Select((o, i) => ":gdvtIdA" + i).ToArray()) + @")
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
                                              AND gdvt.GIAO_DICH_VAT_TU_ID in (" + String.Join(",", dsVatTuCanXoa.Select((o, i) => ":gdvtIdB" + i).ToArray()) + @")
                                              AND gdvt.IS_ACTIVE          = 0
                                              )
                                            AND kct.KHO_ID = :khoId";

                // Only the lines in dsVatTuCanXoa are subtracted from stock, and the same lines
                // are deactivated afterwards.
                command.CommandText = sqlKhoChiTiet;
                // The same command object serves both statements, so the parameters of any earlier
                // statement must be removed before binding.
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("giaoDichId1", giaoDichId));
                // Parameters follow the textual order of their placeholders: giaoDichId1, the A
                // list, nguoiSua, giaoDichId2, the B list, then khoId. Example: two selected lines
                // give eight parameters in all.
                for (int i = 0; i < dsVatTuCanXoa.Count; i++)
                    command.Parameters.Add(new OracleParameter("gdvtIdA" + i, dsVatTuCanXoa[i].GiaoDichVatTuId));
                command.Parameters.Add(new OracleParameter("nguoiSua", userId));
                command.Parameters.Add(new OracleParameter("giaoDichId2", giaoDichId));
                for (int i = 0; i < dsVatTuCanXoa.Count; i++)
                    command.Parameters.Add(new OracleParameter("gdvtIdB" + i, dsVatTuCanXoa[i].GiaoDichVatTuId));
                command.Parameters.Add(new OracleParameter("khoId", khoId));
                command.ExecuteNonQuery();

                // Deactivation goes by line id alone, without the receipt id; lines already
                // inactive are left unchanged.
                string giaoDichVatTuId = String.Join(",", dsVatTuCanXoa.Select((o, i) => ":giaoDichVatTuId" + i).ToArray());
                string sqlGiaoDichVatTu = @"UPDATE GIAO_DICH_VAT_TU
                                        SET IS_ACTIVE      = 1,
                                          NGAY_SUA         = SYSDATE,
                                          NGUOI_SUA        = :nguoiSua
                                        WHERE GIAO_DICH_VAT_TU_ID in (" + giaoDichVatTuId + ") AND IS_ACTIVE = 0";
                // This must come after the stock update, since that update only counts lines that
                // are still live.
                command.CommandText = sqlGiaoDichVatTu;
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("nguoiSua", userId));
                for (int i = 0; i < dsVatTuCanXoa.Count; i++)
                    command.Parameters.Add(new OracleParameter("giaoDichVatTuId" + i, dsVatTuCanXoa[i].GiaoDichVatTuId));
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up the stock row in warehouse khoId that matches an item's batch attributes and
        /// returns it, or null when none matches. A missing optional attribute becomes an IS NULL
        /// test instead of an equality, and only stock rows with no NHA_CUNG_CAP_ID are considered.
        /// </summary>
        public KhoChiTietDto GetKhoChiTiet(decimal khoId, decimal vatTuId, string soLo, DateTime? hanDung, decimal? nhaSanXuatId, decimal? donGia, decimal? nhaCungCapId)
        {
            List<OracleParameter> sqlParams = new List<OracleParameter>();

            var mySql = new StringBuilder();
            mySql.Append(@"SELECT kct.KHO_CHI_TIET_ID KhoChiTietId, ");
            mySql.Append(@"  kct.VAT_TU_ID VatTuId, ");
            mySql.Append(@"  kct.NHA_CUNG_CAP_ID NhaCungCapId, ");
            mySql.Append(@"  kct.NHA_SAN_XUAT_ID NhaSanXuatId, ");
            mySql.Append(@"  kct.NGUON_CUNG_CAP_ID NguonCungCapId, ");
            mySql.Append(@"  kct.SO_LUONG SoLuong, ");
            mySql.Append(@"  kct.DON_GIA DonGia, ");
            mySql.Append(@"  kct.SO_LO SoLo, ");
            mySql.Append(@"  kct.HAN_DUNG HanDung ");
            mySql.Append(@"FROM KHO_CHI_TIET kct ");
            // Each condition is appended with a trailing space so the next fragment joins onto it
            // cleanly.
            mySql.Append(@"WHERE kct.VAT_TU_ID       = :vatTuId ");
            sqlParams.Add(new OracleParameter("vatTuId", vatTuId));

            // A null donGia matches rows whose DON_GIA is NULL or 0, so those two values are
            // treated alike here.
            if (donGia != null)
            {
                mySql.Append(@"AND kct.DON_GIA           = :donGia ");
                sqlParams.Add(new OracleParameter("donGia", donGia));
            }
            else
                mySql.Append(@"AND (kct.DON_GIA IS NULL OR kct.DON_GIA = 0) ");

            // An empty string is treated like null and matches only rows without a SO_LO.
            if (!string.IsNullOrEmpty(soLo))
            {
                mySql.Append(@"AND kct.SO_LO             = :soLo ");
                sqlParams.Add(new OracleParameter("soLo", soLo));
            }
            else
                mySql.Append(@"AND kct.SO_LO IS NULL ");

            if (hanDung != null)
            {
                mySql.Append(@"AND kct.HAN_DUNG          = :hanDung ");
                sqlParams.Add(new OracleParameter("hanDung", hanDung));
            }
            else
                mySql.Append(@"AND kct.HAN_DUNG IS NULL ");

            // Added unconditionally, so every call looks only at rows with NHA_CUNG_CAP_ID NULL.
            mySql.Append(@"AND kct.NHA_CUNG_CAP_ID IS NULL ");

            // Bound with = in every case, so a null nhaSanXuatId matches no row, unlike the other
            // optional values.
            mySql.Append(@"AND kct.NHA_SAN_XUAT_ID   = :nhaSanXuatId ");
            mySql.Append(@"AND kct.KHO_ID            = :khoId");
            sqlParams.Add(new OracleParameter("nhaSanXuatId", nhaSanXuatId));
            sqlParams.Add(new OracleParameter("khoId", khoId));

            // If several rows satisfy the filters, the first one the database returns is taken, in
            // no set order.
            return this.context.Database.SqlQuery<KhoChiTietDto>(mySql.ToString(), sqlParams.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Lists live items that have a live manufacturer link whose unit, manufacturer and item
        /// type are also live, one entry per item, sorted by TenVatTu.
        /// </summary>
        public List<GiaoDichVatTuDto> GetDsVatTu(int HinhThuc)
        {
            var query = @"SELECT vtnsx.VAT_TU_ID VatTuId,
                                  vt.TEN_VAT_TU TenVatTu,
                                  vt.TCMR TCMR,
                                  vt.LOAI_VAT_TU_ID LoaiVatTuId,
                                  vtnsx.SO_LUONG_QUY_DOI SoLuongQuyDoi,
                                  vtnsx.QUY_CACH_DONG_GOI QuyCachDongGoi,
                                  vtnsx.NHA_SAN_XUAT_ID NhaSanXuatId,
                                  vtnsx.DON_VI_TINH DonViTinh,
                                  vtnsx.DON_VI_TINH_QUY_DOI DonViTinhQuyDoi,
                                  dvt.MO_TA MoTaDonViTinh
                                FROM VAT_TU vt
                                JOIN VAT_TU_NHA_SAN_XUAT vtnsx
                                ON vt.VAT_TU_ID = vtnsx.VAT_TU_ID
                                JOIN DON_VI_TINH dvt
                                ON vtnsx.DON_VI_TINH = dvt.DON_VI_TINH_ID
                                JOIN NHA_SAN_XUAT nsx
                                ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                                JOIN LOAI_VAT_TU lvt
                                ON vt.LOAI_VAT_TU_ID = lvt.LOAI_VAT_TU_ID
                                WHERE vt.IS_ACTIVE   = 0
                                AND vtnsx.IS_ACTIVE  = 0
                                AND dvt.IS_ACTIVE    = 0
                                AND nsx.IS_ACTIVE    = 0
                                AND lvt.IS_ACTIVE    = 0";

            // The join yields one row per item and manufacturer link; grouping on VatTuId keeps
            // only the first row of each, so SoLuongQuyDoi, QuyCachDongGoi, NhaSanXuatId and the
            // unit fields come from whichever link the database returned first, since the SQL has
            // no ORDER BY.
            return this.Query<GiaoDichVatTuDto>(query)
                .GroupBy(o => o.VatTuId)
                .Select(p => p.First())
                .OrderBy(m => m.TenVatTu).ToList();
        }

        /// <summary>
        /// Loads only rows with IS_ACTIVE = 0, id and name columns only.
        /// </summary>
        public List<NGUON_CUNG_CAP> GetDsNguonCungCap()
        {            
            return this.Query<NGUON_CUNG_CAP>(@"SELECT ncc.NGUON_CUNG_CAP_ID,
                              ncc.TEN_NGUON_CUNG_CAP
                            FROM NGUON_CUNG_CAP ncc
                            WHERE ncc.IS_ACTIVE = 0")
                             .ToList();
        }

        /// <summary>
        /// One row per supplier and item pair among live links to live suppliers, sorted by
        /// supplier name; a supplier appears once for each item it is linked to, so a caller can
        /// narrow the list by VatTuId.
        /// </summary>
        public List<NhaCungCapVatTuDto> GetDsNhaCungCap()
        {            
            // DISTINCT removes repeated link rows that carry the same supplier, name and item.
            return this.Query<NhaCungCapVatTuDto>(@"SELECT DISTINCT ncc.NHA_CUNG_CAP_ID NhaCungCapId,
                              ncc.TEN_NHA_CUNG_CAP TenNhaCungCap,
                              vtncc.VAT_TU_ID VatTuId
                            FROM VAT_TU_NHA_CUNG_CAP vtncc
                            JOIN NHA_CUNG_CAP ncc
                            ON vtncc.NHA_CUNG_CAP_ID = ncc.NHA_CUNG_CAP_ID
                            WHERE ncc.IS_ACTIVE      = 0
                            AND vtncc.IS_ACTIVE      = 0
                            ORDER BY ncc.TEN_NHA_CUNG_CAP")
                .ToList();
        }
        /// <summary>
        /// One row per item and manufacturer link together with its packaging and unit description,
        /// for live links whose manufacturer and unit are live, sorted by manufacturer name.
        /// </summary>
        public List<NhaSanXuatDto> GetDsNhaSanXuat()
        {
          // DISTINCT keeps rows apart when the same item and manufacturer pair differs in
          // packaging, conversion quantity or unit description.
          return  this.Query<NhaSanXuatDto>(@"SELECT DISTINCT vtnsx.VAT_TU_ID VatTuId,
                          nsx.NHA_SAN_XUAT_ID NhaSanXuatId,
                          nsx.TEN_NHA_SAN_XUAT TenNhaSanXuat,
                          vtnsx.QUY_CACH_DONG_GOI QuyCachDongGoi,
                          vtnsx.SO_LUONG_QUY_DOI SoLuongQuyDoi,
                          dvt.MO_TA MoTaDonViTinh
                        FROM VAT_TU_NHA_SAN_XUAT vtnsx
                        JOIN NHA_SAN_XUAT nsx
                        ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                        JOIN DON_VI_TINH dvt
                        ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH
                        WHERE vtnsx.IS_ACTIVE = 0
                        AND nsx.IS_ACTIVE     = 0
                        AND dvt.IS_ACTIVE     = 0
                        ORDER BY nsx.TEN_NHA_SAN_XUAT")
                .ToList();
        }
    }
}

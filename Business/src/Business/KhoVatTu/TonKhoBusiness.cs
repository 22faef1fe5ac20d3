/*
 * Reads warehouse stock for display and reconciles it against transaction history, using Dapper
 * SQL on connections from GetDbConnection. The two search methods follow the same path. They load
 * the warehouse configuration through CauHinhKhoBusiness, which supplies the expiry window and
 * quantity bounds, with local defaults. They build a base query, append optional filters with
 * matching bind parameters, and map the rows to TonKhoDto. KiemTraTonKhoLechVoiTheKho recomputes
 * each lot's balance from transactions and returns lots whose stored quantity differs.
 * CapNhatKhoChiTiet takes one such returned row and writes its computed value back.
 * LayKhoIDTheoDieuKienChon turns an area or facility selection into a single warehouse id, and
 * each method opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using Business.CommonBusiness.KhoVatTu;
using System.Linq;
using System.Data.Entity;
using Dapper;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Model;
using System.Dynamic;
using System.Data;
using Model.TCMR;
using Payment.Utility;
using Newtonsoft.Json;
using Business.Business;

namespace Business.Business.KhoVatTu
{
    /// <summary>
    /// Declares no fields of its own and relies on the inherited context and GetDbConnection, so
    /// calls share no state beyond what the base holds.
    /// </summary>
    public class TonKhoBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// Passes a null Entities to the base constructor. The SQL methods use GetDbConnection
        /// instead, but both search methods still hand this.context to CauHinhKhoBusiness.
        /// </summary>
        public TonKhoBusiness() : base((Model.TCMR.Entities)null)
        {
        }

        /// <summary>
        /// Tìm kiếm tồn kho hiện có
        /// </summary>
        /// <param name="tieuChiLoc">0: Danh sách vắc xin hiện có, 1: Tồn kho theo vắc xin</param>
        public List<TonKhoDto> TimKiemTonKhoHienCon(decimal khoId, short loaiVatTu, short tieuChiLoc, short giaTriLoc, short NguonCungCap, String DsVacxin)
        {
            // Fallbacks used when the configuration lookup yields null: an expiry window of 90
            // days, a minimum of 1000 and a maximum of 10000.
            int hanSuDungKho = 90, mucToiThieu = 1000, mucToiDa = 10000;
            // Loaded once before the connection opens, so every later `cauHinhKho?.X ?? default`
            // in this call reads from the same object.
            var cauHinhKho = new CauHinhKhoBusiness(this.context).GetCauHinhKho(khoId);

            using (IDbConnection conn = GetDbConnection())
            {
                // The using block disposes the connection even if building or running the query
                // throws.
                conn.Open();
                // Named binds are collected here as filters are appended. Each :name placed into
                // the SQL text needs a matching Add, or Oracle rejects the statement as having
                // unbound variables.
                var param = new DynamicParameters();
                string sql = string.Empty;
                // A tieuChiLoc of 0 gives one row per KHO_CHI_TIET lot with an expiry status. Any
                // other value, not only 1, takes the grouped per-item branch.
                if (tieuChiLoc == 0)
                {
                    // Lot-level listing with one row per stock detail record. TinhTrangSuDung is 1
                    // when expired, 2 when expiring within the window (today counts), and 0
                    // otherwise. QuyCachDongGoi divides the quantity by the manufacturer's
                    // conversion factor and shows 0 when that factor is null or 0.
                    sql = "SELECT  ROW_NUMBER () OVER(ORDER BY vt.TEN_VAT_TU, kvt.HAN_DUNG) as RowNo,\r\n" +
                                         "vt.VAT_TU_ID VatTuId,vt.LOAI_VAT_TU_ID LoaiVatTuId, vt.TEN_VAT_TU TenVatTu, kvt.SO_LO SoLo, kvt.DON_GIA DonGia,\r\n" +
                                         "NVL(kvt.SO_LUONG,0) SoLuong, TO_CHAR(NVL((kvt.SO_LUONG / NULLIF(vtnsx.SO_LUONG_QUY_DOI, 0)), 0)) QuyCachDongGoi,\r\n" +
                                         "kvt.HAN_DUNG HanSuDung,  nsx.TEN_NHA_SAN_XUAT as NhaSanXuat, ncc.TEN_NGUON_CUNG_CAP as NguonCungCap,\r\n" +
                                         "CASE WHEN TRUNC(SYSDATE) > kvt.HAN_DUNG THEN 1\r\n" +
                                         "WHEN (kvt.HAN_DUNG - TRUNC(SYSDATE) >= 0 AND kvt.HAN_DUNG - TRUNC(SYSDATE) <= :hanSuDungKho) THEN 2\r\n" +
                                         "ELSE 0 END AS TinhTrangSuDung, dvt.MO_TA DonViTinh, dvtqd.MO_TA DonViTinhQuyDoi\r\n" +
                                "FROM Kho_CHI_TIET kvt\r\n" +
                                "LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON kvt.VAT_TU_ID = vtnsx.VAT_TU_ID\r\n" +
                                "AND kvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID\r\n" +
                                "LEFT JOIN NHA_SAN_XUAT nsx on kvt.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID\r\n" +
                                "LEFT JOIN NGUON_CUNG_CAP ncc on kvt.NGUON_CUNG_CAP_ID = ncc.NGUON_CUNG_CAP_ID\r\n" +
                                "LEFT JOIN DON_VI_TINH dvt on dvt.IS_ACTIVE = 0 and dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH\r\n" +
                                "LEFT JOIN DON_VI_TINH dvtqd on dvtqd.IS_ACTIVE = 0 and dvtqd.DON_VI_TINH_ID = vtnsx.DON_VI_TINH_QUY_DOI" +
                                " \r\n" +
                                "LEFT JOIN VAT_TU vt ON kvt.VAT_TU_ID    = vt.VAT_TU_ID\r\n" +
                                "--LEFT JOIN vacxin_2 vx ON vt.vat_tu_id = vx.vat_tu_id\r\n" +
                                "WHERE kvt.KHO_ID    = :khoId";
                    // The window is counted in days because Oracle date subtraction yields days.
                    // With a 90-day window, a lot expiring 30 days from today gives 30 and status
                    // 2. One that expired yesterday gives -1 and status 1, and one 91 days out
                    // gives status 0. A lot of 100 with SO_LUONG_QUY_DOI 10 shows QuyCachDongGoi
                    // "10".
                    param.Add("hanSuDungKho", cauHinhKho?.HAN_SU_DUNG ?? hanSuDungKho);
                    param.Add("khoId", khoId);
                    // Zero or a negative value means all categories. A positive value is compared
                    // with vt.TCMR, not with LOAI_VAT_TU_ID.
                    if (loaiVatTu > 0)
                    {
                        sql += " AND vt.TCMR = :loaiVatTu ";
                        param.Add("loaiVatTu", loaiVatTu);
                    }
                    // Same convention as the category filter: only a positive source id narrows
                    // the result.
                    if (NguonCungCap > 0)
                    {
                        sql += " AND kvt.NGUON_CUNG_CAP_ID = :NguonCungCap ";
                        param.Add("NguonCungCap", NguonCungCap);
                    }
                    // A negative giaTriLoc skips expiry filtering. Values above 2 pass this test
                    // but add no condition, so they behave like no filter.
                    if (giaTriLoc >= 0)
                    {
                        if (giaTriLoc == 1)
                        {
                            // Keeps only lots that match status 1. A lot whose HAN_DUNG is today
                            // is not counted as expired.
                            sql += " AND TRUNC(SYSDATE) > kvt.HAN_DUNG ";
                        }
                        else if (giaTriLoc == 2)
                        {
                            // Uses the same band as status 2, so every row returned here carries
                            // TinhTrangSuDung 2. The window is bound a second time under another
                            // name with the same value.
                            sql += " AND kvt.HAN_DUNG - TRUNC(SYSDATE) >= 0 AND kvt.HAN_DUNG - TRUNC(SYSDATE) <= :hanSuDungKho2 ";
                            param.Add("hanSuDungKho2", cauHinhKho?.HAN_SU_DUNG ?? hanSuDungKho);
                        }
                        else if (giaTriLoc == 0)
                        {
                            // Keeps lots beyond the window, matching status 0. With a 90-day
                            // window, a lot expiring in exactly 90 days is excluded here and
                            // belongs to band 2.
                            sql += " AND kvt.HAN_DUNG - TRUNC(SYSDATE) > :hanSuDungKho2  ";
                            param.Add("hanSuDungKho2", cauHinhKho?.HAN_SU_DUNG ?? hanSuDungKho);
                        }
                    }
                    // Appended after all optional filters and always present. Zero-quantity lots
                    // are hidden. Because vtnsx.IS_ACTIVE is tested in WHERE, lots with no
                    // matching VAT_TU_NHA_SAN_XUAT row drop out despite the LEFT JOIN.
                    sql += " AND kvt.SO_LUONG   <> 0 AND vt.IS_ACTIVE    = 0 AND vtnsx.IS_ACTIVE = 0";
                }
                else
                {
                    // Sums KHO_CHI_TIET quantities per item across its lots, ordered by item name.
                    // No lot, expiry or status columns are selected, so those TonKhoDto properties
                    // are left unset.
                    sql = "SELECT ROW_NUMBER () OVER(ORDER BY vt.TEN_VAT_TU) AS RowNo,\r\n" +
                              "kvt.VAT_TU_ID VatTuId, vt.TEN_VAT_TU TenVatTu,\r\n" +
                              "vt.LOAI_VAT_TU_ID LoaiVatTuId, SUM(kvt.SO_LUONG) SoLuong\r\n" +
                            "FROM KHO_CHI_TIET kvt\r\n" +
                            "LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON kvt.VAT_TU_ID = vtnsx.VAT_TU_ID\r\n" +
                            "AND kvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID\r\n" +
                            "LEFT JOIN VAT_TU vt ON kvt.VAT_TU_ID = vt.VAT_TU_ID\r\n" +
                            "--LEFT JOIN vacxin_2 vx ON vt.vat_tu_id = vx.vat_tu_id\r\n" +
                            "WHERE kvt.KHO_ID      =:khoId";
                    param.Add("khoId", khoId);
                    if (loaiVatTu > 0)
                    {
                        sql += " AND vt.TCMR = :loaiVatTu ";
                        param.Add("loaiVatTu", loaiVatTu);
                    }
                    // Unlike the lot branch, the fixed filters come before the band filters here.
                    // Since every condition is ANDed, the order only affects the SQL text.
                    sql += " AND kvt.SO_LUONG <> 0 AND vt.IS_ACTIVE = 0 AND vtnsx.IS_ACTIVE = 0 ";
                    // Here giaTriLoc selects a quantity band: 0 is below the minimum, 1 is above
                    // the maximum, and 2 lies between them inclusive. A negative value or one
                    // above 2 adds nothing.
                    if (giaTriLoc >= 0)
                    {
                        if (giaTriLoc == 0)
                        {
                            // The bounds are tested against each lot row's quantity before GROUP
                            // BY, not against the summed total. For example, with a minimum of
                            // 1000, lots of 800 and 900 both pass and sum to 1700.
                            sql += " AND NVL(kvt.SO_LUONG,0) < :mucToiThieu ";
                            param.Add("mucToiThieu", cauHinhKho?.MUC_TOI_THIEU ?? mucToiThieu);
                        }
                        else if (giaTriLoc == 1)
                        {
                            sql += " AND NVL(kvt.SO_LUONG,0) > :mucToiDa ";
                            param.Add("mucToiDa", cauHinhKho?.MUC_TOI_DA ?? mucToiDa);
                        }
                        else if (giaTriLoc == 2)
                        {
                            // Both ends are inclusive, so with the defaults a lot of exactly 1000
                            // or 10000 is in range. Bands 0 and 1 are exclusive and never overlap
                            // band 2.
                            sql += " AND NVL(kvt.SO_LUONG,0) >= :mucToiThieu AND NVL(kvt.SO_LUONG,0) <= :mucToiDa ";
                            param.Add("mucToiThieu", cauHinhKho?.MUC_TOI_THIEU ?? mucToiThieu);
                            param.Add("mucToiDa", cauHinhKho?.MUC_TOI_DA ?? mucToiDa);
                        }
                    }
                    // The grouping columns match the non-aggregated select list, as Oracle
                    // requires. ROW_NUMBER is evaluated after grouping, so numbering follows the
                    // sorted item names.
                    sql += " GROUP BY kvt.VAT_TU_ID, vt.TEN_VAT_TU, vt.LOAI_VAT_TU_ID";
                }
                // Dapper matches column aliases to TonKhoDto property names. Renaming an alias
                // leaves its property unset without any error.
                var result = conn.Query<TonKhoDto>(sql, param).ToList();
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Lấy tồn đã xuất chưa nhập
        /// </summary>
        /// <param name="tieuChiLoc">0: Danh sách vắc xin hiện có, 1: Tồn kho theo vắc xin</param>
        public List<TonKhoDto> TimKiemTonKhoDaXuatChuaNhap(decimal khoId, short loaiVatTu, short tieuChiLoc, short giaTriLoc)
        {
            // Same defaults and configuration lookup as the stock search, applied here to
            // transaction lines instead of stored lots.
            int hanSuDungKho = 90, mucToiThieu = 1000, mucToiDa = 10000;
            var cauHinhKho = new CauHinhKhoBusiness(this.context).GetCauHinhKho(khoId);

            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                var param = new DynamicParameters();
                string sql = string.Empty;
                if (tieuChiLoc == 0)
                {
                    // Lists transaction lines from transactions whose KHO_XUAT is this warehouse,
                    // with the same lot columns and expiry status as the stock search. VAT_TU is
                    // an inner join, so lines for inactive items are excluded. A missing or
                    // inactive manufacturer link only makes QuyCachDongGoi show "0".
                    sql = "SELECT  ROW_NUMBER () OVER(ORDER BY vt.TEN_VAT_TU, gdvt.HAN_DUNG) AS RowNo,\r\n" +
                                      " vt.VAT_TU_ID VatTuId, vt.LOAI_VAT_TU_ID LoaiVatTuId, vt.TEN_VAT_TU TenVatTu,\r\n" +
                                      "gdvt.SO_LO SoLo, NVL(gdvt.SO_LUONG,0) SoLuong,\r\n" +
                                      "TO_CHAR(NVL((gdvt.SO_LUONG / NULLIF(vtnsx.SO_LUONG_QUY_DOI, 0)), 0)) QuyCachDongGoi,\r\n" +
                                      "gdvt.HAN_DUNG HanSuDung,\r\n" +
                                      "CASE WHEN TRUNC(SYSDATE) > gdvt.HAN_DUNG THEN 1\r\n" +
                                      "WHEN (gdvt.HAN_DUNG - TRUNC(SYSDATE) >= 0 AND gdvt.HAN_DUNG - TRUNC(SYSDATE) <= :hanSuDungKho) THEN 2\r\n" +
                                      "ELSE 0 END AS TinhTrangSuDung\r\n" +
                                    "FROM GIAO_DICH gd\r\n" +
                                    "JOIN GIAO_DICH_VAT_TU gdvt ON gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID AND gdvt.IS_ACTIVE = 0\r\n" +
                                    "LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON gdvt.VAT_TU_ID = vtnsx.VAT_TU_ID AND vtnsx.IS_ACTIVE = 0\r\n" +
                                    "AND gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID\r\n" +
                                    "JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE = 0\r\n" +
                                    "JOIN LOAI_GIAO_DICH lgd ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID\r\n" +
                                 "WHERE gd.KHO_XUAT    = :khoId AND gd.IS_ACTIVE = 0 AND lgd.HINH_THUC = 1";
                    // Bound before any filter is appended because the SELECT list always
                    // references :hanSuDungKho.
                    param.Add("hanSuDungKho", cauHinhKho?.HAN_SU_DUNG ?? hanSuDungKho);
                    param.Add("khoId", khoId);
                    if (loaiVatTu > 0)
                    {
                        sql += " AND vt.TCMR = :loaiVatTu ";
                        param.Add("loaiVatTu", loaiVatTu);
                    }
                    // The expiry bands mirror the stock search: 1 is expired, 2 is within the
                    // window and 0 is beyond it. A negative value or any other value adds nothing.
                    if (giaTriLoc >= 0)
                    {
                        if (giaTriLoc == 1)
                        {
                            sql += " AND TRUNC(SYSDATE) > gdvt.HAN_DUNG ";
                        }
                        else if (giaTriLoc == 2)
                        {
                            sql += " AND gdvt.HAN_DUNG - TRUNC(SYSDATE) >= 0 AND gdvt.HAN_DUNG - TRUNC(SYSDATE) <= :hanSuDungKho2 ";
                            param.Add("hanSuDungKho2", cauHinhKho?.HAN_SU_DUNG ?? hanSuDungKho);
                        }
                        else if (giaTriLoc == 0)
                        {
                            sql += " AND gdvt.HAN_DUNG - TRUNC(SYSDATE) > :hanSuDungKho2  ";
                            param.Add("hanSuDungKho2", cauHinhKho?.HAN_SU_DUNG ?? hanSuDungKho);
                        }
                    }
                    // Applied last and unconditionally: only transactions with
                    // TRANG_THAI_GIAO_DICH_ID 1 and type code X_CAP or X_TRA are kept. The
                    // parentheses stop the OR from escaping the surrounding AND chain.
                    sql += " AND gd.TRANG_THAI_GIAO_DICH_ID = 1\r\n" +
                                "AND (lgd.MA_LOAI_GIAO_DICH = 'X_CAP' OR lgd.MA_LOAI_GIAO_DICH ='X_TRA' )";
                }
                else
                {
                    // Sums line quantities per item over the same set of transactions. Neither
                    // branch of this method excludes zero quantities.
                    sql = "SELECT ROW_NUMBER () OVER(ORDER BY vt.TEN_VAT_TU) AS RowNo, gdvt.VAT_TU_ID VatTuId, \r\n" +
                                "vt.TEN_VAT_TU TenVatTu,vt.LOAI_VAT_TU_ID LoaiVatTuId, \r\n" +
                                "SUM(gdvt.SO_LUONG) SoLuong\r\n" +
                                "FROM GIAO_DICH gd \r\n" +
                                "JOIN GIAO_DICH_VAT_TU gdvt  ON gd.GIAO_DICH_ID = gdvt.GIAO_DICH_ID  AND gdvt.IS_ACTIVE = 0 \r\n" +
                                "LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx  ON gdvt.VAT_TU_ID = vtnsx.VAT_TU_ID AND vtnsx.IS_ACTIVE = 0\r\n" +
                                "AND gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID \r\n" +
                                "JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE  = 0\r\n" +
                                "JOIN LOAI_GIAO_DICH lgd  ON gd.LOAI_GIAO_DICH = lgd.LOAI_GIAO_DICH_ID\r\n" +
                            "WHERE gd.KHO_XUAT    = :khoId";
                    param.Add("khoId", khoId);
                    if (loaiVatTu > 0)
                    {
                        sql += " AND vt.TCMR = :loaiVatTu ";
                        param.Add("loaiVatTu", loaiVatTu);
                    }
                    // Applies the same transaction filters as the lot branch, placed before the
                    // quantity band.
                    sql += " AND gd.IS_ACTIVE = 0 AND lgd.HINH_THUC = 1 AND gd.TRANG_THAI_GIAO_DICH_ID = 1\r\n" +
                                "AND (lgd.MA_LOAI_GIAO_DICH = 'X_CAP' OR lgd.MA_LOAI_GIAO_DICH = 'X_TRA') ";
                    // Uses the same quantity bands as the stock search, tested on each transaction
                    // line before grouping. The summed SoLuong can therefore fall outside the
                    // chosen band.
                    if (giaTriLoc >= 0)
                    {
                        if (giaTriLoc == 0)
                        {
                            sql += " AND NVL(gdvt.SO_LUONG,0) < :mucToiThieu ";
                            param.Add("mucToiThieu", cauHinhKho?.MUC_TOI_THIEU ?? mucToiThieu);
                        }
                        else if (giaTriLoc == 1)
                        {
                            sql += " AND NVL(gdvt.SO_LUONG,0) > :mucToiDa ";
                            param.Add("mucToiDa", cauHinhKho?.MUC_TOI_DA ?? mucToiDa);
                        }
                        else if (giaTriLoc == 2)
                        {
                            sql += " AND NVL(gdvt.SO_LUONG,0) >= :mucToiThieu AND NVL(gdvt.SO_LUONG,0) <= :mucToiDa ";
                            param.Add("mucToiThieu", cauHinhKho?.MUC_TOI_THIEU ?? mucToiThieu);
                            param.Add("mucToiDa", cauHinhKho?.MUC_TOI_DA ?? mucToiDa);
                        }
                    }
                    // Groups by gdvt.VAT_TU_ID, the same column the SELECT returns as VatTuId.
                    sql += " GROUP BY gdvt.VAT_TU_ID, vt.TEN_VAT_TU, vt.LOAI_VAT_TU_ID";
                }

                var result = conn.Query<TonKhoDto>(sql, param).ToList();
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Picks a warehouse id from the most specific positive selector, checking facility, then
        /// district, then province, then region. Comparing a null int? with 0 is false, so a null
        /// selector is skipped just like zero.
        /// </summary>
        public decimal LayKhoIDTheoDieuKienChon(int? VungMien_ID, int? Tinh_ID, int? Huyen_ID, int? CoSo_ID)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                var param = new DynamicParameters();
                string sql = string.Empty;
                // The facility id is matched against cs.XA_ID with no HINHTHUC filter. The other
                // branches each require HINHTHUC 3, 2 or 1 respectively.
                if (CoSo_ID > 0)
                {
                    sql = @"SELECT k.KHO_ID FROM 
                                COSOTIEMCHUNG cs
                                JOIN KHO k on cs.COSO_ID = k.CO_SO_QUAN_LY
                                where k.IS_ACTIVE = 0 
                                and cs.IS_ACTIVE = 0 
                                and cs.XA_ID = :P_COSO_ID
                                and ROWNUM = 1";
                    param.Add("P_COSO_ID", CoSo_ID);
                }
                else if (Huyen_ID > 0)
                {
                    // Takes the first active warehouse managed by an active facility in the
                    // district with HINHTHUC 3. ROWNUM = 1 keeps a single row, and no ORDER BY
                    // decides which row that is.
                    sql = @"SELECT k.KHO_ID FROM 
                                COSOTIEMCHUNG cs
                                JOIN KHO k on cs.COSO_ID = k.CO_SO_QUAN_LY
                                where k.IS_ACTIVE = 0 
                                and cs.IS_ACTIVE = 0 
                                and cs.HUYEN_ID = :P_HUYEN_ID
                                AND cs.HINHTHUC = 3
                                and ROWNUM = 1";
                    param.Add("P_HUYEN_ID", Huyen_ID);
                }
                else if (Tinh_ID > 0)
                {
                    // Province level, with the same query shape as the district branch and
                    // HINHTHUC 2.
                    sql = @"SELECT k.KHO_ID FROM 
                                COSOTIEMCHUNG cs
                                JOIN KHO k on cs.COSO_ID = k.CO_SO_QUAN_LY
                                where k.IS_ACTIVE = 0 
                                and cs.IS_ACTIVE = 0 
                                and cs.TINH_ID = :P_TINH_ID
                                AND cs.HINHTHUC = 2
                                and ROWNUM = 1";
                    param.Add("P_TINH_ID", Tinh_ID);
                }
                else if (VungMien_ID > 0)
                {
                    // Region level, with the same query shape and HINHTHUC 1.
                    sql = @"SELECT k.KHO_ID FROM 
                                COSOTIEMCHUNG cs
                                JOIN KHO k on cs.COSO_ID = k.CO_SO_QUAN_LY
                                where k.IS_ACTIVE = 0 
                                and cs.IS_ACTIVE = 0 
                                and cs.VUNG_MIEN_ID = :P_VUNGMIEN_ID
                                AND cs.HINHTHUC = 1
                                and ROWNUM = 1";
                    param.Add("P_VUNGMIEN_ID", VungMien_ID);
                }
                else
                {
                    // With no positive selector, returns this fixed id without running a query.
                    // The using block still disposes the connection that was already opened.
                    return 16266;
                }
                // FirstOrDefault yields 0 when nothing matches, so callers receive 0 rather than
                // an exception for an area with no warehouse.
                var result = conn.Query<decimal>(sql, param).FirstOrDefault();
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Kiểm tra tồn kho có bị lệch với thẻ kho theo chi tiết kho hay không.
        /// </summary>
        public List<KiemTraTonKhoLechVoiTheKho> KiemTraTonKhoLechVoiTheKho(decimal khoId)
        {
            using (IDbConnection conn = GetDbConnection())
            {

                conn.Open();
                // The lot-key match wraps each column in NVL with a sentinel so that two nulls
                // compare equal. Without this, a lot missing its number, price, expiry or
                // manufacturer would never match and would be reported against a computed 0. The
                // WHERE tests on vtnsx and vt refer to the KHO_CHI_TIET side, so only lots with a
                // stored row are returned. A lot is reported only when its two quantities differ,
                // with null treated as 0.
                var param = new DynamicParameters();
                // The TongNhapXuat subquery collects active lines where the warehouse is KHO_NHAP
                // for types 1–3 or KHO_XUAT for types 4–8. TonLucXuat then nets them per item,
                // lot, price, expiry and manufacturer as receipts minus issues. For example,
                // receipts of 100 and 50 with an issue of 30 give 120. A stored 110 then yields a
                // row with SoLuongTonLucGiaoDich 120 and SoLuongTon 110.
                string sql = @" SELECT kct.KHO_CHI_TIET_ID,
                              NVL(TonLucXuat.SO_LUONG,0) as SoLuongTonLucGiaoDich,
                              NVL(kct.SO_LUONG,0) as SoLuongTon
                            FROM KHO_CHI_TIET kct
                            JOIN VAT_TU vt
                            ON vt.VAT_TU_ID = kct.VAT_TU_ID
                            JOIN VAT_TU_NHA_SAN_XUAT vtnsx
                            ON kct.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID
                            AND vtnsx.IS_ACTIVE = 0
                            LEFT JOIN LOAI_VAT_TU loaivt
                            ON vt.LOAI_VAT_TU_ID = loaivt.LOAI_VAT_TU_ID
                            AND loaivt.IS_ACTIVE = 0
                            LEFT JOIN NHA_SAN_XUAT nsx
                            ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                            AND nsx.IS_ACTIVE = 0
                            LEFT JOIN DON_VI_TINH dvt
                            ON dvt.DON_VI_TINH_ID = vtnsx.DON_VI_TINH
                            AND dvt.IS_ACTIVE = 0
                            FULL OUTER JOIN
                              (SELECT TongNhapXuat.KHO_ID,
                                TongNhapXuat.VAT_TU_ID,
                                TongNhapXuat.SO_LO,
                                TongNhapXuat.DON_GIA,
                                TongNhapXuat.HAN_SU_DUNG HAN_DUNG,
                                TongNhapXuat.NHA_SAN_XUAT_ID,
                                SUM(
                                CASE
                                  WHEN(TongNhapXuat.LOAI_GIAO_DICH      IN(1, 2, 3)
                                  AND TongNhapXuat.KHO_NHAP = TongNhapXuat.KHO_ID)
                                  THEN TongNhapXuat.SO_LUONG
                                  ELSE 0
                                END) - SUM(
                                CASE
                                  WHEN(TongNhapXuat.LOAI_GIAO_DICH      IN(4, 5, 6, 7, 8)
                                  AND TongNhapXuat.KHO_XUAT = TongNhapXuat.KHO_ID)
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
                                  gdvt.NGUON_CUNG_CAP_ID,
                                  vtnsx.NHA_SAN_XUAT_ID,
                                  gd.NGAY_GIAO_DICH
                                FROM GIAO_DICH gd
                                JOIN GIAO_DICH_VAT_TU gdvt
                                ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID
                                AND gdvt.IS_ACTIVE = 0
                                JOIN VAT_TU vt
                                ON gdvt.VAT_TU_ID = vt.VAT_TU_ID
                                AND vt.IS_ACTIVE = 0
                                JOIN KHO k
                                ON k.IS_ACTIVE = 0
                                AND((k.KHO_ID = gd.KHO_NHAP
                                AND gd.loai_giao_dich IN(1, 2, 3))
                                OR(k.KHO_ID = gd.KHO_XUAT
                                AND gd.loai_giao_dich IN(4, 5, 6, 7, 8)))
                                JOIN VAT_TU_NHA_SAN_XUAT vtnsx
                                ON vtnsx.IS_ACTIVE = 0
                                AND gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID
                                AND vtnsx.VAT_TU_ID = vt.VAT_TU_ID
                                AND vt.VAT_TU_ID = vtnsx.VAT_TU_ID
                                LEFT JOIN NHA_SAN_XUAT nsx
                                ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID
                                AND nsx.IS_ACTIVE = 0
                                WHERE gd.IS_ACTIVE = 0
                                AND k.KHO_ID = :khoId
                                ) TongNhapXuat
                              GROUP BY TongNhapXuat.KHO_ID,
                                TongNhapXuat.VAT_TU_ID,
                                TongNhapXuat.SO_LO,
                                TongNhapXuat.DON_GIA,
                                TongNhapXuat.HAN_SU_DUNG,
                                TongNhapXuat.NHA_SAN_XUAT_ID
                              ) TonLucXuat ON TonLucXuat.KHO_ID = kct.KHO_ID
                            AND TonLucXuat.VAT_TU_ID = kct.VAT_TU_ID
                            AND NVL(kct.DON_GIA, 9999999999999)                        = NVL(TonLucXuat.DON_GIA, 9999999999999)
                            AND NVL(kct.SO_LO, '9999999999999')                        = NVL(TonLucXuat.SO_LO, '9999999999999')
                            AND NVL(kct.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy')) = NVL(TonLucXuat.HAN_DUNG, to_date('01/01/9999', 'dd/mm/yyyy'))
                            AND NVL(kct.NHA_SAN_XUAT_ID, 9999999999999) = NVL(TonLucXuat.NHA_SAN_XUAT_ID, 9999999999999)
                            WHERE(tonlucxuat.KHO_ID = :khoId
                            OR kct.KHO_ID = :khoId)
                            AND(kct.SO_LUONG != 0
                            OR TonLucXuat.SO_LUONG != 0)
                            AND vtnsx.VAT_TU_ID = kct.VAT_TU_ID
                            AND vt.IS_ACTIVE = 0
                            AND NVL(kct.SO_LUONG, 0)!= NVL(TonLucXuat.SO_LUONG, 0)
                            ORDER BY kct.kho_chi_tiet_id
                ";
                // :khoId appears in both the subquery and the outer WHERE and is bound once by
                // name.
                param.Add("khoId", khoId);
                var res = conn.Query<KiemTraTonKhoLechVoiTheKho>(sql, param).ToList();
                conn.Close();
                // The query result is never null, so both branches return a list, empty when every
                // lot agrees with its history.
                if (res.Count > 0)
                {
                    return res;
                }
                else
                {
                    return new List<KiemTraTonKhoLechVoiTheKho>();
                }
            }
        }

        /// <summary>
        /// Writes one computed balance back to KHO_CHI_TIET, using a row shaped like those returned
        /// by KiemTraTonKhoLechVoiTheKho.
        /// </summary>
        public void CapNhatKhoChiTiet(KiemTraTonKhoLechVoiTheKho kho)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                var param = new DynamicParameters();
                // The SO_LUONG = :P_SO_LUONG condition makes this a compare-and-set that applies
                // only if the stored quantity is still the one seen during the check. For example,
                // if the check saw 110 and computed 120, but another write has since set it to
                // 105, no row changes and no error is raised.
                string sql = @"
                update KHO_CHI_TIET set SO_LUONG = :SoLuongTonLucGiaoDich where KHO_CHI_TIET_ID = :P_KHO_CHI_TIET_ID
                and SO_LUONG = :P_SO_LUONG
                ";
                param.Add("SoLuongTonLucGiaoDich", kho.SoLuongTonLucGiaoDich);
                param.Add("P_KHO_CHI_TIET_ID", kho.KHO_CHI_TIET_ID);
                param.Add("P_SO_LUONG", kho.SoLuongTon);
                // The statement is sent through Query, and its result is neither inspected nor
                // returned, so nothing reports whether a row matched.
                var res = conn.Query<int>(sql, param).ToList();
            }
        }
    }
}

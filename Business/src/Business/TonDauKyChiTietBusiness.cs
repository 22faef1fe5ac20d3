/*
 * Reads and writes opening-stock detail rows (TON_DAU_KY_CHI_TIET) for a warehouse, keyed by
 * material, lot, manufacture date, expiry and manufacturer, in an Oracle database. Save goes
 * through the generic repository, while the other methods run raw SQL through the inherited
 * context's Database. Several queries derive balances from GIAO_DICH transaction lines: types 1, 2
 * and 3 add quantity to the receiving warehouse (KHO_NHAP), and types 4 to 8 subtract it from the
 * issuing one (KHO_XUAT). LayDsVatTuTonTrongThang adds the stored detail rows for the start date's
 * month to movements from that date on, so those rows carry the earlier balance into its result.
 */
using DAL.Repository;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using Model;

namespace Business.Business
{
    public class TonDauKyChiTietBusiness : GenericBussiness<TON_DAU_KY_CHI_TIET>
    {
        /// <summary>
        /// The base is built with null, and the repository is then replaced with one over the
        /// supplied context, which is passed on as is. Save depends on this repository, while the
        /// raw-SQL methods use the inherited context member instead.
        /// </summary>
        public TonDauKyChiTietBusiness(Entities context = null)
            : base(null)
        {
            this.repository = new GenericRepository<TON_DAU_KY_CHI_TIET>(context);
        }
        /// <summary>
        /// An ID of 0 marks a new row, so it is inserted; any other ID is treated as an existing
        /// row and updated. Changes are written by repository.Save before the method returns the
        /// entity's ID as it stands after that save.
        /// </summary>
        public decimal Save(TON_DAU_KY_CHI_TIET TonDauKyChiTiet)
        {
            try
            {
                if (TonDauKyChiTiet.TON_DAU_KY_CHI_TIET_ID == 0)
                {
                    repository.Insert(TonDauKyChiTiet);
                }
                else
                {
                    repository.Update(TonDauKyChiTiet);
                }
                repository.Save();
                return TonDauKyChiTiet.TON_DAU_KY_CHI_TIET_ID;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the message; the original
                // exception type, stack trace and inner exceptions are not passed on.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns at most one detail row that matches every key. When a nullable key has no value,
        /// the query requires NULL in that column rather than ignoring the key. Example: SoLo = ""
        /// and NhaSanXuatID = null give "SO_LO IS NULL" and "NHA_SAN_XUAT_ID IS NULL", so a row
        /// with lot "A1" is never returned.
        /// </summary>
        public TON_DAU_KY_CHI_TIET GetByParams(decimal TonDauKyID, decimal KhoID, decimal VatTuID, decimal? NhaSanXuatID, string SoLo, DateTime? HanDung)
        {
            var parameters = new List<OracleParameter>();
            var sql = new StringBuilder("");
            sql.Append("SELECT * ");
            sql.Append("FROM TON_DAU_KY_CHI_TIET o ");
            sql.Append("WHERE o.KHO_ID = :pKHO_ID ");
            // Parameters are appended in the same order as their placeholders appear in the SQL
            // text. Keep that order when adding conditions.
            parameters.Add(new OracleParameter("pKHO_ID", KhoID));
            // Null and empty string are handled the same way here, so an empty lot can only match
            // a NULL SO_LO column, not a stored empty string.
            if (!string.IsNullOrEmpty(SoLo))
            {
                sql.Append(" AND o.SO_LO = :pSO_LO ");
                parameters.Add(new OracleParameter("pSO_LO", SoLo));
            }
            else
            {
                sql.Append(" AND o.SO_LO IS NULL ");
            }
            // The parameter receives the full DateTime, so any time-of-day part must equal the
            // stored HAN_DUNG. The query uses no TRUNC here, unlike the period queries below.
            if (HanDung.HasValue)
            {
                sql.Append("AND o.HAN_DUNG = :pHAN_DUNG ");
                parameters.Add(new OracleParameter("pHAN_DUNG", HanDung));
            }
            else
            {
                sql.Append("AND o.HAN_DUNG IS NULL ");
            }
            sql.Append("AND o.TON_DAU_KY_ID = :pTON_DAU_KY_ID ");
            sql.Append("AND o.VAT_TU_ID = :pVAT_TU_ID ");
            // The condition is chosen here, but its parameter is added after pTON_DAU_KY_ID and
            // pVAT_TU_ID. That keeps the parameter list in placeholder order, because this clause
            // comes last in the text.
            sql.Append(NhaSanXuatID.HasValue ? "AND o.NHA_SAN_XUAT_ID = :pNHA_SAN_XUAT_ID " : "AND o.NHA_SAN_XUAT_ID IS NULL ");
            // The zero is concatenated into the text as a literal, not bound; the result is "AND
            // o.IS_ACTIVE   = 0".
            sql.Append("AND o.IS_ACTIVE   = " + 0);
            parameters.Add(new OracleParameter("pTON_DAU_KY_ID", TonDauKyID));
            parameters.Add(new OracleParameter("pVAT_TU_ID", VatTuID));
            if (NhaSanXuatID.HasValue)
                parameters.Add(new OracleParameter("pNHA_SAN_XUAT_ID", NhaSanXuatID));
            // FirstOrDefault gives null when nothing matches. If several rows match, the query has
            // no ORDER BY, so which one comes first is not fixed.
            return context.Database.SqlQuery<TON_DAU_KY_CHI_TIET>(sql.ToString(), parameters.ToArray()).FirstOrDefault();
        }
        /// <summary>
        /// Inserts one row with the entity's values for 20 columns. The ID column is not listed,
        /// and this method neither sets the entity's ID nor uses repository change tracking.
        /// </summary>
        public void ThemMoi(TON_DAU_KY_CHI_TIET TonDauKyChiTiet)
        {
            string query = @"Insert into TON_DAU_KY_CHI_TIET (KHO_ID,TON_DAU_KY_ID,VAT_TU_ID,GIAO_DICH_ID,SO_LUONG,DON_GIA,NGAY_SAN_XUAT,HAN_DUNG,SO_LO,CHI_THI_DONG_BANG,CHI_THI_NHIET_DO,NHA_SAN_XUAT_ID,NHA_CUNG_CAP_ID,NGUON_CUNG_CAP_ID,GHI_CHU,NGUOI_TAO,NGAY_TAO,NGUOI_SUA,NGAY_SUA,IS_ACTIVE) values 
                            (:KHO_ID, :TON_DAU_KY_ID, :VAT_TU_ID, :GIAO_DICH_ID, :SO_LUONG, :DON_GIA, :NGAY_SAN_XUAT, :HAN_DUNG, :SO_LO, :CHI_THI_DONG_BANG, :CHI_THI_NHIET_DO, :NHA_SAN_XUAT_ID, :NHA_CUNG_CAP_ID, :NGUON_CUNG_CAP_ID, :GHI_CHU, :NGUOI_TAO, :NGAY_TAO, :NGUOI_SUA, :NGAY_SUA, :IS_ACTIVE)";
            // Each parameter name matches a placeholder, and they are added in the order the
            // placeholders appear in the VALUES list.
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("KHO_ID", TonDauKyChiTiet.KHO_ID));
            parameters.Add(new OracleParameter("TON_DAU_KY_ID", TonDauKyChiTiet.TON_DAU_KY_ID));
            parameters.Add(new OracleParameter("VAT_TU_ID", TonDauKyChiTiet.VAT_TU_ID));
            parameters.Add(new OracleParameter("GIAO_DICH_ID", TonDauKyChiTiet.GIAO_DICH_ID));
            parameters.Add(new OracleParameter("SO_LUONG", TonDauKyChiTiet.SO_LUONG));
            parameters.Add(new OracleParameter("DON_GIA", TonDauKyChiTiet.DON_GIA));
            parameters.Add(new OracleParameter("NGAY_SAN_XUAT", TonDauKyChiTiet.NGAY_SAN_XUAT));
            parameters.Add(new OracleParameter("HAN_DUNG", TonDauKyChiTiet.HAN_DUNG));
            parameters.Add(new OracleParameter("SO_LO", TonDauKyChiTiet.SO_LO));
            parameters.Add(new OracleParameter("CHI_THI_DONG_BANG", TonDauKyChiTiet.CHI_THI_DONG_BANG));
            parameters.Add(new OracleParameter("CHI_THI_NHIET_DO", TonDauKyChiTiet.CHI_THI_NHIET_DO));
            parameters.Add(new OracleParameter("NHA_SAN_XUAT_ID", TonDauKyChiTiet.NHA_SAN_XUAT_ID));
            parameters.Add(new OracleParameter("NHA_CUNG_CAP_ID", TonDauKyChiTiet.NHA_CUNG_CAP_ID));
            parameters.Add(new OracleParameter("NGUON_CUNG_CAP_ID", TonDauKyChiTiet.NGUON_CUNG_CAP_ID));
            parameters.Add(new OracleParameter("GHI_CHU", TonDauKyChiTiet.GHI_CHU));
            parameters.Add(new OracleParameter("NGUOI_TAO", TonDauKyChiTiet.NGUOI_TAO));
            parameters.Add(new OracleParameter("NGAY_TAO", TonDauKyChiTiet.NGAY_TAO));
            parameters.Add(new OracleParameter("NGUOI_SUA", TonDauKyChiTiet.NGUOI_SUA));
            parameters.Add(new OracleParameter("NGAY_SUA", TonDauKyChiTiet.NGAY_SUA));
            parameters.Add(new OracleParameter("IS_ACTIVE", TonDauKyChiTiet.IS_ACTIVE));
            context.Database.ExecuteSqlCommand(query, parameters.ToArray());
        }
        //Thêm mới tự động từ xuất nhập
        public void ThemMoiTuDuLieuNhapXuat(decimal TonDauKyID, decimal KhoID, string TuNgay, string ToiNgay, decimal? NguoiTao)
        {
            // Inserts one detail row per warehouse, material, lot, manufacture date, expiry and
            // manufacturer group. Its quantity is the net movement between TuNgay and ToiNgay,
            // inclusive by calendar day, with both dates given as 'DD/MM/YYYY' strings. Example:
            // receipts of 100 and 20 (type 1) and an issue of 30 (type 5) give SO_LUONG 90. There
            // is no HAVING clause, so groups netting to 0 or below are still inserted. The
            // manufacturer joins are LEFT JOINs, so lines with no matching active
            // VAT_TU_NHA_SAN_XUAT row land in a group with NULL manufacturer. NGAY_TAO is the
            // database's SYSDATE and IS_ACTIVE is 0.
            string query = @"INSERT INTO TON_DAU_KY_CHI_TIET
                           (KHO_ID,TON_DAU_KY_ID,VAT_TU_ID,GIAO_DICH_ID,SO_LUONG,DON_GIA,NGAY_SAN_XUAT,HAN_DUNG,SO_LO,CHI_THI_DONG_BANG,CHI_THI_NHIET_DO,NHA_SAN_XUAT_ID,NHA_CUNG_CAP_ID,NGUON_CUNG_CAP_ID,GHI_CHU,NGUOI_TAO,NGAY_TAO,NGUOI_SUA,NGAY_SUA,IS_ACTIVE)

                           (SELECT tbl.KHO_ID,:TON_DAU_KY_ID, tbl.VAT_TU_ID,null,
                            (SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH IN (1,2,3)                            
                              AND tbl.KHO_NHAP               = tbl.KHO_ID)
                              THEN tbl.SO_LUONG
                              ELSE 0
                            END) - SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH IN (4,5,6,7,8)                              
                              AND tbl.KHO_XUAT               = tbl.KHO_ID)
                              THEN tbl.SO_LUONG
                              ELSE 0
                            END)) AS SO_LUONG,null,
                            tbl.NGAY_SAN_XUAT,
                            tbl.HAN_SU_DUNG,
                            tbl.SO_LO,null,null,
                            tbl.NHA_SAN_XUAT_ID,
                            null,
                            null,
                            null,
                            :NGUOI_TAO,
                            SYSDATE,
                            null,
                            null,
                            0
                          FROM
                            (SELECT vt.VAT_TU_ID, gdvt.SO_LO, gd.LOAI_GIAO_DICH, gd.KHO_NHAP, gd.KHO_XUAT,
                              gdvt.SO_LUONG, k.KHO_ID, gdvt.NGAY_SAN_XUAT, gdvt.HAN_DUNG HAN_SU_DUNG,
                              gdvt.DON_GIA GIA_DON_VI, gdvt.CHI_THI_DONG_BANG_ID, gdvt.CHI_THI_NHIET_DO_ID,
                              vtnsx.NHA_SAN_XUAT_ID, gd.NGAY_GIAO_DICH
                            FROM GIAO_DICH gd
                            JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE    = 0
                            JOIN VAT_TU vt  ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE      = 0
                            JOIN KHO k ON k.IS_ACTIVE = 0 AND ((k.KHO_ID  = gd.KHO_NHAP AND gd.loai_giao_dich IN (1, 2, 3))
                              OR (k.KHO_ID  = gd.KHO_XUAT  AND gd.loai_giao_dich IN (4, 5, 6, 7, 8 )) )
                            LEFT JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID and  vtnsx.IS_ACTIVE   = 0 and vt.VAT_TU_ID = vtnsx.VAT_TU_ID
                            LEFT JOIN NHA_SAN_XUAT nsx ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE = 0
                            WHERE gd.IS_ACTIVE    = 0                             
                            )tbl
                          WHERE tbl.KHO_ID = :KHO_ID  
                          AND TRUNC(tbl.NGAY_GIAO_DICH) >= TRUNC(to_date(:TU_NGAY, 'DD/MM/YYYY'))
                          AND TRUNC(tbl.NGAY_GIAO_DICH) <= TRUNC(to_date(:TOI_NGAY, 'DD/MM/YYYY'))
                          GROUP BY tbl.KHO_ID, tbl.VAT_TU_ID, tbl.SO_LO, tbl.NGAY_SAN_XUAT, tbl.HAN_SU_DUNG, tbl.NHA_SAN_XUAT_ID)";
            // The parameters follow the order of the placeholders in the statement: TON_DAU_KY_ID
            // and NGUOI_TAO in the SELECT list, then KHO_ID, TU_NGAY and TOI_NGAY in the WHERE
            // clause.
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("TON_DAU_KY_ID", TonDauKyID));
            parameters.Add(new OracleParameter("NGUOI_TAO", NguoiTao));
            parameters.Add(new OracleParameter("KHO_ID", KhoID));
            parameters.Add(new OracleParameter("TU_NGAY", TuNgay));
            parameters.Add(new OracleParameter("TOI_NGAY", ToiNgay));
            context.Database.ExecuteSqlCommand(query, parameters.ToArray());
        }
        /// <summary>
        /// Computes the same per-group net movement as ThemMoiTuDuLieuNhapXuat but returns it
        /// instead of inserting it. Columns the aggregate does not produce are filled with 0 or
        /// null literals so every mapped property has a column, and KHO_ID comes back as 0 rather
        /// than the warehouse.
        /// </summary>
        public List<TON_DAU_KY_CHI_TIET> GetByGiaoDichTrongThang(decimal KhoID, string TuNgay, string ToiNgay)
        {
            // Unlike the insert above, VAT_TU_NHA_SAN_XUAT and NHA_SAN_XUAT are inner joins here.
            // Lines without an active matching manufacturer are dropped, so the two methods can
            // disagree for the same period. The KHO join only keeps types 1 to 3 on the receiving
            // side and 4 to 8 on the issuing side, so lines of any other type never reach the
            // sums.
            string query = @"SELECT tbl.VAT_TU_ID, 0 TON_DAU_KY_CHI_TIET_ID, 0 TON_DAU_KY_ID, 0 KHO_ID, null GIAO_DICH_ID, 
                             null CHI_THI_DONG_BANG, null CHI_THI_NHIET_DO, null DON_GIA, null GHI_CHU,0 IS_ACTIVE, null CO_SO_ID,
                                null NGAY_SUA, null NGAY_TAO, null NGUOI_SUA, null NGUOI_TAO, null NGUON_CUNG_CAP_ID, null NHA_CUNG_CAP_ID,
                            (SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH IN (1,2,3)                            
                              AND tbl.KHO_NHAP               = tbl.KHO_ID)
                              THEN tbl.SO_LUONG
                              ELSE 0
                            END) - SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH IN (4,5,6,7,8)                              
                              AND tbl.KHO_XUAT               = tbl.KHO_ID)
                              THEN tbl.SO_LUONG
                              ELSE 0
                            END)) AS SO_LUONG,
                            tbl.NGAY_SAN_XUAT,
                            tbl.HAN_SU_DUNG HAN_DUNG,
                            tbl.SO_LO,
                            tbl.NHA_SAN_XUAT_ID
                          FROM
                            (SELECT vt.VAT_TU_ID, gdvt.SO_LO, gd.LOAI_GIAO_DICH, gd.KHO_NHAP, gd.KHO_XUAT,
                              gdvt.SO_LUONG, k.KHO_ID, gdvt.NGAY_SAN_XUAT, gdvt.HAN_DUNG HAN_SU_DUNG,
                              gdvt.DON_GIA GIA_DON_VI, gdvt.CHI_THI_DONG_BANG_ID, gdvt.CHI_THI_NHIET_DO_ID,
                              vtnsx.NHA_SAN_XUAT_ID, gd.NGAY_GIAO_DICH, gd.GIAO_DICH_ID
                            FROM GIAO_DICH gd
                            JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE    = 0
                            JOIN VAT_TU vt  ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE      = 0
                            JOIN KHO k ON k.IS_ACTIVE = 0 AND ((k.KHO_ID  = gd.KHO_NHAP AND gd.loai_giao_dich IN (1, 2, 3))
                              OR (k.KHO_ID  = gd.KHO_XUAT  AND gd.loai_giao_dich IN (4, 5, 6, 7, 8 )) )
                            JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID and  vtnsx.IS_ACTIVE   = 0 and vt.VAT_TU_ID = vtnsx.VAT_TU_ID
                            JOIN NHA_SAN_XUAT nsx ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE = 0
                            WHERE gd.IS_ACTIVE    = 0                             
                            )tbl
                          WHERE tbl.KHO_ID = :KHO_ID  
                          AND TRUNC(tbl.NGAY_GIAO_DICH) >= TRUNC(to_date(:TU_NGAY, 'DD/MM/YYYY'))
                          AND TRUNC(tbl.NGAY_GIAO_DICH) <= TRUNC(to_date(:TOI_NGAY, 'DD/MM/YYYY'))
                          GROUP BY tbl.KHO_ID, tbl.VAT_TU_ID, tbl.SO_LO, tbl.NGAY_SAN_XUAT, tbl.HAN_SU_DUNG, tbl.NHA_SAN_XUAT_ID";
            // The parameters are bound in placeholder order: KHO_ID, TU_NGAY, TOI_NGAY.
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("KHO_ID", KhoID));
            parameters.Add(new OracleParameter("TU_NGAY", TuNgay));
            parameters.Add(new OracleParameter("TOI_NGAY", ToiNgay));
            return context.Database.SqlQuery<TON_DAU_KY_CHI_TIET>(query, parameters.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the stock per group for the period by adding two row sets. One is the stored
        /// detail rows for the month and year of TuNgay. The other is movements from TuNgay through
        /// ToiNgay. Example: a stored opening of 50 for lot A, plus a receipt of 30 and an issue of
        /// 10 in range, gives 70.
        /// </summary>
        public List<TON_DAU_KY_CHI_TIET> LayDsVatTuTonTrongThang(decimal KhoID, DateTime TuNgay, DateTime ToiNgay)
        {
            // The outer GROUP BY also includes DON_GIA and the two indicator columns. An opening
            // row and its movements only merge when those values match as well; otherwise they
            // come back as separate rows for the same lot. The movement half filters only "on or
            // after TuNgay" in WHERE, while ToiNgay sits inside each CASE. Lines after ToiNgay
            // still create groups but add 0, so such a group can appear with SO_LUONG 0.
            string query = @"SELECT tbl.VAT_TU_ID, tbl.SO_LO,
                            tbl.NGAY_SAN_XUAT, tbl.HAN_SU_DUNG HAN_DUNG,
                            tbl.DON_GIA, tbl.CHI_THI_DONG_BANG_ID CHI_THI_DONG_BANG, tbl.CHI_THI_NHIET_DO_ID CHI_THI_NHIET_DO,
                            tbl.NHA_SAN_XUAT_ID, SUM(tbl.SO_LUONG) SO_LUONG,
                            0 TON_DAU_KY_CHI_TIET_ID, 0 TON_DAU_KY_ID, 0 KHO_ID, null GIAO_DICH_ID, 
                            null GHI_CHU,0 IS_ACTIVE, null CO_SO_ID,
                            null NGAY_SUA, null NGAY_TAO, null NGUOI_SUA, null NGUOI_TAO, null NGUON_CUNG_CAP_ID, null NHA_CUNG_CAP_ID
                        FROM
                        (
                        ( SELECT tbl.VAT_TU_ID, tbl.SO_LO,
                            tbl.NGAY_SAN_XUAT, tbl.HAN_SU_DUNG,
                            tbl.GIA_DON_VI DON_GIA,
                            tbl.CHI_THI_DONG_BANG_ID, tbl.CHI_THI_NHIET_DO_ID,
                            tbl.NHA_SAN_XUAT_ID,
                            SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH      IN (1, 2, 3)
                              AND TRUNC(tbl.NGAY_GIAO_DICH) <= TRUNC(to_date(:pTOI_NGAY1, 'DD/MM/YYYY'))
                              AND tbl.KHO_NHAP               = tbl.KHO_ID)
                              THEN tbl.SO_LUONG
                              ELSE 0
                            END) - SUM(
                            CASE
                              WHEN (tbl.LOAI_GIAO_DICH      IN (4, 5, 6, 7, 8)
                              AND TRUNC(tbl.NGAY_GIAO_DICH) <= TRUNC(to_date(:pTOI_NGAY2, 'DD/MM/YYYY'))
                              AND tbl.KHO_XUAT               = tbl.KHO_ID)
                              THEN tbl.SO_LUONG
                              ELSE 0
                            END) AS SO_LUONG
                          FROM
                            (SELECT vt.VAT_TU_ID, gdvt.SO_LO, gd.LOAI_GIAO_DICH,
                              gd.KHO_NHAP, gd.KHO_XUAT, gdvt.SO_LUONG, k.KHO_ID,
                              gdvt.NGAY_SAN_XUAT, gdvt.HAN_DUNG HAN_SU_DUNG,
                              gdvt.DON_GIA GIA_DON_VI, gdvt.CHI_THI_DONG_BANG_ID,
                              gdvt.CHI_THI_NHIET_DO_ID, vtnsx.NHA_SAN_XUAT_ID, gd.NGAY_GIAO_DICH
                            FROM GIAO_DICH gd
                            JOIN GIAO_DICH_VAT_TU gdvt ON gdvt.GIAO_DICH_ID = gd.GIAO_DICH_ID AND gdvt.IS_ACTIVE    =0
                            JOIN VAT_TU vt ON gdvt.VAT_TU_ID = vt.VAT_TU_ID AND vt.IS_ACTIVE = 0
                            JOIN KHO k ON k.IS_ACTIVE  = 0 AND ((k.KHO_ID = gd.KHO_NHAP AND gd.loai_giao_dich IN (1, 2, 3))
                                OR (k.KHO_ID = gd.KHO_XUAT AND gd.loai_giao_dich IN (4, 5, 6, 7, 8 )) )
                            JOIN VAT_TU_NHA_SAN_XUAT vtnsx ON vtnsx.IS_ACTIVE = 0 AND  gdvt.NHA_SAN_XUAT_ID = vtnsx.NHA_SAN_XUAT_ID AND vtnsx.VAT_TU_ID = vt.VAT_TU_ID   AND vt.VAT_TU_ID = vtnsx.VAT_TU_ID
                            LEFT JOIN NHA_SAN_XUAT nsx  ON vtnsx.NHA_SAN_XUAT_ID = nsx.NHA_SAN_XUAT_ID AND nsx.IS_ACTIVE = 0
   
                            WHERE gd.IS_ACTIVE    = 0
                            )tbl
                          WHERE tbl.KHO_ID       = :pKHO_ID1
                          AND trunc(tbl.NGAY_GIAO_DICH) >= TRUNC(to_date(:pTU_NGAY, 'DD/MM/YYYY'))
                          GROUP BY tbl.KHO_ID, tbl.VAT_TU_ID,
                            tbl.SO_LO, tbl.NGAY_SAN_XUAT, tbl.HAN_SU_DUNG,
                            tbl.GIA_DON_VI, tbl.CHI_THI_DONG_BANG_ID, tbl.CHI_THI_NHIET_DO_ID, tbl.NHA_SAN_XUAT_ID
                        )
                        UNION ALL
                            ( SELECT tdkct.VAT_TU_ID, tdkct.SO_LO,
                                tdkct.NGAY_SAN_XUAT, tdkct.HAN_DUNG HAN_SU_DUNG, tdkct.DON_GIA,
                                tdkct.CHI_THI_DONG_BANG CHI_THI_DONG_BANG_ID,
                                tdkct.CHI_THI_NHIET_DO CHI_THI_NHIET_DO_ID,
                                tdkct.NHA_SAN_XUAT_ID, tdkct.SO_LUONG
                                FROM TON_DAU_KY tdk
                                  JOIN TON_DAU_KY_CHI_TIET tdkct
                                  ON tdk.TON_DAU_KY_ID            = tdkct.TON_DAU_KY_ID
                                  WHERE tdk.THANG                 = :pTHANG
                                  AND tdk.NAM                     = :pNAM
                                  AND tdk.IS_ACTIVE               = 0
                                  AND tdkct.IS_ACTIVE             = 0
                                   AND tdkct.KHO_ID          = :pKHO_ID2
  
                            )
                        ) tbl
                        GROUP BY  tbl.VAT_TU_ID, tbl.SO_LO, tbl.NGAY_SAN_XUAT,
                            tbl.HAN_SU_DUNG, tbl.DON_GIA, tbl.CHI_THI_DONG_BANG_ID,
                            tbl.CHI_THI_NHIET_DO_ID, tbl.NHA_SAN_XUAT_ID";
            // Each placeholder has its own parameter, even where two carry the same value
            // (pTOI_NGAY1/2, pKHO_ID1/2), and they are added in the order the placeholders occur
            // in the text.
            List<OracleParameter> parameters = new List<OracleParameter>();
            // Dates are passed as strings built with the pattern that mirrors the SQL's
            // 'DD/MM/YYYY' mask, and to_date parses them in the query.
            parameters.Add(new OracleParameter("pTOI_NGAY1", ToiNgay.ToString("dd/MM/yyyy")));
            parameters.Add(new OracleParameter("pTOI_NGAY2", ToiNgay.ToString("dd/MM/yyyy")));
            parameters.Add(new OracleParameter("pKHO_ID1", KhoID));
            parameters.Add(new OracleParameter("pTU_NGAY", TuNgay.ToString("dd/MM/yyyy")));
            // Only TuNgay chooses which stored opening rows are read. Its day is ignored, and
            // ToiNgay's month plays no part. Example: TuNgay 15/03 and ToiNgay 10/05 still read
            // the opening rows for March.
            parameters.Add(new OracleParameter("pTHANG", TuNgay.Month));
            parameters.Add(new OracleParameter("pNAM", TuNgay.Year));
            parameters.Add(new OracleParameter("pKHO_ID2", KhoID));
            return context.Database.SqlQuery<TON_DAU_KY_CHI_TIET>(query, parameters.ToArray()).ToList();
        }

        /// <summary>
        /// Returns the stored detail rows as they are, for the warehouse and the month and year of
        /// TuNgay. The day of TuNgay is ignored. An empty list comes back when no active header or
        /// detail row exists for that month.
        /// </summary>
        public List<TON_DAU_KY_CHI_TIET> LayDsVatTuTonChiTiet(decimal KhoID, DateTime TuNgay)
        {
            // Only tdkct's columns are selected, so the header table serves only to filter by
            // month, year and IS_ACTIVE.
            string query = @"SELECT tdkct.*
                           FROM TON_DAU_KY tdk
                           JOIN TON_DAU_KY_CHI_TIET tdkct
                           ON tdk.TON_DAU_KY_ID            = tdkct.TON_DAU_KY_ID
                           WHERE tdk.THANG                 = :pTHANG
                           AND tdk.NAM                     = :pNAM
                           AND tdk.IS_ACTIVE               = 0
                           AND tdkct.IS_ACTIVE             = 0
                           AND tdkct.KHO_ID          = :pKHO_ID";
            // The parameters are bound in the order the placeholders appear: month, year,
            // warehouse.
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("pTHANG", TuNgay.Month));
            parameters.Add(new OracleParameter("pNAM", TuNgay.Year));
            parameters.Add(new OracleParameter("pKHO_ID", KhoID));
            return context.Database.SqlQuery<TON_DAU_KY_CHI_TIET>(query, parameters.ToArray()).ToList();
        }
    }
}

/*
 * Reads and writes supply forecast requests (KE_HOACH_DU_TRU) and their item lines
 * (KE_HOACH_DU_TRU_CHI_TIET) in an Oracle database. The read methods open their own connection
 * from GetDbConnection and map rows with Dapper. The header and line insert and update methods
 * instead run on an OracleCommand passed in by the caller, so the caller decides which connection
 * and transaction those statements share; a header is inserted first, and the ID it returns is set
 * on each line. The delete and status-change methods open their own transaction on
 * context.Database. No statement here physically removes a row: IS_ACTIVE = 0 marks a live row,
 * deletes set it to 1, and edits only reach requests whose TRANG_THAI is 1 or 4.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Business.CommonBusiness.KhoVatTu;
using Business.DTO;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System.Data.Entity;
using Business.CommonHelper;

namespace Business.Business.KhoVatTu
{
    /// <summary>
    /// Holds no state of its own. It reaches the database in two ways, both inherited:
    /// GetDbConnection for Dapper reads and for the sequence lookups, and context.Database for the
    /// transactional raw SQL in the delete and status methods.
    /// </summary>
    public class KeHoachDuTruBusiness : GenericBussiness<object>
    {
        public KeHoachDuTruBusiness() : base((Entities)null)
        {
        }

        /// <summary>
        /// Returns one page of a site's live requests, newest NGAY_TAO first, plus the total match
        /// count. The page and count SQL are built in step, so TotalItem always counts the same
        /// rows the pages are cut from. A trangthai of -1 turns off the status filter, because the
        /// "OR :P_TRANG_THAI = -1" branch is then true for every row.
        /// </summary>
        public PagedList<DuTruBO> TimKiem(string maGiaoDich, string ngayTaoTuNgay, string ngayTaoToiNgay, int trangthai,
            decimal? coSoId, int pageSize, int pageNumber)
        {
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                // ROW_NUMBER numbers the filtered rows before paging, so RowNo 1 is the most
                // recently created request that matches.
                string lastSql = @" SELECT 
                                    dt.KE_HOACH_DU_TRU_ID,
                                    dt.MA_DU_TRU,
                                    dt.NGAY_DE_XUAT,
                                    dt.TRANG_THAI,
                                    ROW_NUMBER () OVER (ORDER BY dt.NGAY_TAO DESC) AS RowNo
                                    FROM KE_HOACH_DU_TRU dt
                                    JOIN COSOTIEMCHUNG cs on dt.CO_SO_ID = cs.COSO_ID
                                    where dt.IS_ACTIVE = 0
                                    and cs.IS_ACTIVE = 0
                                    and dt.CO_SO_ID = :P_CO_SO_ID 
                                    and (dt.TRANG_THAI = :P_TRANG_THAI OR  :P_TRANG_THAI = -1 )
                                    ";
                // Same joins and filters as lastSql but without RowNo, giving the unpaged total.
                string lastSqlCount = @"SELECT COUNT (*)
                                        FROM KE_HOACH_DU_TRU dt
                                        JOIN COSOTIEMCHUNG cs on dt.CO_SO_ID = cs.COSO_ID
                                        where dt.IS_ACTIVE = 0
                                        and cs.IS_ACTIVE = 0
                                        and dt.CO_SO_ID = :P_CO_SO_ID 
                                        and (dt.TRANG_THAI = :P_TRANG_THAI OR  :P_TRANG_THAI = -1 ) ";
                // The page bounds are 1-based and inclusive. For example, pageSize 20 and
                // pageNumber 3 give fromRow 41 and toRow 60, and pageNumber 1 gives 1 to 20.
                int fromRow = pageSize * (pageNumber - 1) + 1;
                int toRow = pageSize * pageNumber;

                // The count query gets its own parameter bag because it has no :fromRn or :toRn
                // placeholders, and the two bags must hold exactly the names each SQL text uses.
                var param = new DynamicParameters();
                var paramCount = new DynamicParameters();
                param.Add("P_CO_SO_ID", coSoId);
                paramCount.Add("P_CO_SO_ID", coSoId);

                param.Add("P_TRANG_THAI", trangthai);
                paramCount.Add("P_TRANG_THAI", trangthai);

                // The code filter is a case-insensitive substring match. The input is upper-cased
                // and passed through ConvertToUnSign, then wrapped in % on both sides, so "ab"
                // becomes "%AB%" when ConvertToUnSign leaves it unchanged.
                if (!String.IsNullOrEmpty(maGiaoDich))
                {
                    lastSql = lastSql + " AND dt.MA_DU_TRU LIKE :P_MA_DU_TRU";
                    lastSqlCount = lastSqlCount + " AND dt.MA_DU_TRU LIKE :P_MA_DU_TRU";
                    if (object.Equals("%", maGiaoDich))
                    {
                        param.Add("P_MA_DU_TRU",
                            string.Format("%/{0}%  ESCAPE /", (maGiaoDich.ToUpper()).ConvertToUnSign()));
                        paramCount.Add("P_MA_DU_TRU",
                            string.Format("%/{0}% ESCAPE /", (maGiaoDich.ToUpper()).ConvertToUnSign()));
                    }
                    else
                    {
                        param.Add("P_MA_DU_TRU", string.Format("%{0}%", (maGiaoDich.ToUpper()).ConvertToUnSign()));
                        paramCount.Add("P_MA_DU_TRU", string.Format("%{0}%", (maGiaoDich.ToUpper()).ConvertToUnSign()));
                    }
                }

                // The from-date is a 'dd/mm/yyyy' string that Oracle parses with TO_DATE, so a
                // string in any other layout fails in the database, not here.
                if (!string.IsNullOrEmpty(ngayTaoTuNgay))
                {
                    lastSql = lastSql + " AND dt.NGAY_DE_XUAT >= TO_DATE ( :P_NGAY_TAO_TU_NGAY, 'dd/mm/yyyy')";
                    lastSqlCount = lastSqlCount + " AND dt.NGAY_DE_XUAT >= TO_DATE ( :P_NGAY_TAO_TU_NGAY, 'dd/mm/yyyy')";
                    param.Add("P_NGAY_TAO_TU_NGAY", ngayTaoTuNgay);
                    paramCount.Add("P_NGAY_TAO_TU_NGAY", ngayTaoTuNgay);
                }

                // The "+ 1" moves the bound to midnight at the start of the next day. The strict
                // "<" therefore keeps every time on the given end day, which a plain "<=" against
                // midnight would drop.
                if (!string.IsNullOrEmpty(ngayTaoToiNgay))
                {
                    lastSql = lastSql + " AND dt.NGAY_DE_XUAT < TO_DATE ( :P_NGAY_TAO_TOI_NGAY, 'dd/mm/yyyy') + 1";
                    lastSqlCount = lastSqlCount + " AND dt.NGAY_DE_XUAT < TO_DATE ( :P_NGAY_TAO_TOI_NGAY, 'dd/mm/yyyy') + 1";
                    param.Add("P_NGAY_TAO_TOI_NGAY", ngayTaoToiNgay);
                    paramCount.Add("P_NGAY_TAO_TOI_NGAY", ngayTaoToiNgay);
                }

                // Paging is done by wrapping the filtered query and keeping RowNo between the two
                // bounds. The filters have to be appended before this line, because after it
                // lastSql ends with the outer ORDER BY.
                lastSql = "SELECT * FROM (" + lastSql + ") p WHERE p.RowNo >= :fromRn AND p.RowNo <= :toRn ORDER BY p.RowNo";

                param.Add("fromRn", fromRow);
                param.Add("toRn", toRow);


                // The page is read first and the total second, as two separate statements on the
                // same open connection.
                var dt = cnn.Query<DuTruBO>(lastSql, param, buffered: true).ToList();
                int total = cnn.QueryFirst<int>(lastSqlCount, paramCount);
                cnn.Close();
                return new PagedList<DuTruBO>
                {
                    DataList = dt,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalItem = total
                };
            }
        }

        /// <summary>
        /// Same paging, code, date and status filters as TimKiem, but it lists requests from sites
        /// whose COSO_ID_CHA equals coSoId rather than the site's own requests. It also always
        /// leaves out TRANG_THAI 1, even when trangthai is -1.
        /// </summary>
        public PagedList<DuTruBO> TimKiemPhieuTuyenDuoi(string maGiaoDich, string ngayTaoTuNgay, string ngayTaoToiNgay,
            int trangthai, decimal? coSoId, int pageSize, int pageNumber)
        {
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                string lastSql = @" SELECT 
                                    dt.KE_HOACH_DU_TRU_ID,
                                    dt.MA_DU_TRU,
                                    dt.NGAY_DE_XUAT,
                                    dt.TRANG_THAI,
                                    ROW_NUMBER () OVER (ORDER BY dt.NGAY_TAO DESC) AS RowNo
                                    FROM KE_HOACH_DU_TRU dt
                                    JOIN COSOTIEMCHUNG cs on dt.CO_SO_ID = cs.COSO_ID
                                    where dt.IS_ACTIVE = 0
                                    and cs.IS_ACTIVE = 0
                                    AND cs.COSO_ID_CHA    = :P_CO_SO_ID
                                    and (dt.TRANG_THAI = :P_TRANG_THAI OR  :P_TRANG_THAI = -1 )
                                    and dt.TRANG_THAI != 1
                                    ";
                string lastSqlCount = @"SELECT COUNT (*)
                                        FROM KE_HOACH_DU_TRU dt
                                        JOIN COSOTIEMCHUNG cs on dt.CO_SO_ID = cs.COSO_ID
                                        where dt.IS_ACTIVE = 0
                                        and cs.IS_ACTIVE = 0
                                        AND cs.COSO_ID_CHA    = :P_CO_SO_ID
                                        and (dt.TRANG_THAI = :P_TRANG_THAI OR  :P_TRANG_THAI = -1 ) 
                                        and dt.TRANG_THAI != 1
                                    ";
                // Same 1-based inclusive bounds as TimKiem: for example, pageSize 10 and
                // pageNumber 2 give rows 11 to 20.
                int fromRow = pageSize * (pageNumber - 1) + 1;
                int toRow = pageSize * pageNumber;

                var param = new DynamicParameters();
                var paramCount = new DynamicParameters();
                param.Add("P_CO_SO_ID", coSoId);
                paramCount.Add("P_CO_SO_ID", coSoId);

                param.Add("P_TRANG_THAI", trangthai);
                paramCount.Add("P_TRANG_THAI", trangthai);

                // Same substring match on MA_DU_TRU as TimKiem, upper-cased and run through
                // ConvertToUnSign.
                if (!String.IsNullOrEmpty(maGiaoDich))
                {
                    lastSql = lastSql + " AND dt.MA_DU_TRU LIKE :P_MA_DU_TRU";
                    lastSqlCount = lastSqlCount + " AND dt.MA_DU_TRU LIKE :P_MA_DU_TRU";
                    if (object.Equals("%", maGiaoDich))
                    {
                        param.Add("P_MA_DU_TRU",
                            string.Format("%/{0}%  ESCAPE /", (maGiaoDich.ToUpper()).ConvertToUnSign()));
                        paramCount.Add("P_MA_DU_TRU",
                            string.Format("%/{0}% ESCAPE /", (maGiaoDich.ToUpper()).ConvertToUnSign()));
                    }
                    else
                    {
                        param.Add("P_MA_DU_TRU", string.Format("%{0}%", (maGiaoDich.ToUpper()).ConvertToUnSign()));
                        paramCount.Add("P_MA_DU_TRU", string.Format("%{0}%", (maGiaoDich.ToUpper()).ConvertToUnSign()));
                    }
                }

                // Same whole-day date range handling as TimKiem, with the end date extended by one
                // day and compared with "<".
                if (!string.IsNullOrEmpty(ngayTaoTuNgay))
                {
                    lastSql = lastSql + " AND dt.NGAY_DE_XUAT >= TO_DATE ( :P_NGAY_TAO_TU_NGAY, 'dd/mm/yyyy')";
                    lastSqlCount = lastSqlCount + " AND dt.NGAY_DE_XUAT >= TO_DATE ( :P_NGAY_TAO_TU_NGAY, 'dd/mm/yyyy')";
                    param.Add("P_NGAY_TAO_TU_NGAY", ngayTaoTuNgay);
                    paramCount.Add("P_NGAY_TAO_TU_NGAY", ngayTaoTuNgay);
                }

                if (!string.IsNullOrEmpty(ngayTaoToiNgay))
                {
                    lastSql = lastSql + " AND dt.NGAY_DE_XUAT < TO_DATE ( :P_NGAY_TAO_TOI_NGAY, 'dd/mm/yyyy') + 1";
                    lastSqlCount = lastSqlCount + " AND dt.NGAY_DE_XUAT < TO_DATE ( :P_NGAY_TAO_TOI_NGAY, 'dd/mm/yyyy') + 1";
                    param.Add("P_NGAY_TAO_TOI_NGAY", ngayTaoToiNgay);
                    paramCount.Add("P_NGAY_TAO_TOI_NGAY", ngayTaoToiNgay);
                }

                // Paging wrapper, applied after all optional filters have been appended.
                lastSql = "SELECT * FROM (" + lastSql + ") p WHERE p.RowNo >= :fromRn AND p.RowNo <= :toRn ORDER BY p.RowNo";

                param.Add("fromRn", fromRow);
                param.Add("toRn", toRow);


                var dt = cnn.Query<DuTruBO>(lastSql, param, buffered: true).ToList();
                int total = cnn.QueryFirst<int>(lastSqlCount, paramCount);
                cnn.Close();
                return new PagedList<DuTruBO>
                {
                    DataList = dt,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalItem = total
                };
            }
        }

        /// <summary>
        /// Builds the list of active supplies to choose from. A supply survives only if it, its
        /// manufacturer link, unit, manufacturer and supply type are all active.
        /// </summary>
        public List<GiaoDichVatTuDto> GetDsVatTu()
        {
            const string sql =
                @"SELECT vtnsx.VAT_TU_ID VatTuId,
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
                                AND lvt.IS_ACTIVE    = 0
            ";

            // One supply can appear once per manufacturer row, so the rows are grouped by VatTuId
            // and the first of each group is kept. The SQL has no ORDER BY, so which
            // manufacturer's packaging and unit fields come through depends on the order Oracle
            // returns the rows. The result is then sorted by name.
            return
                Query<GiaoDichVatTuDto>(sql, commandType: CommandType.Text)
                    .GroupBy(o => o.VatTuId)
                    .Select(p => p.First())
                    .OrderBy(m => m.TenVatTu)
                    .ToList();
        }

        /// <summary>
        /// Counts the site's live requests whose NGAY_DE_XUAT falls on the database server's
        /// current day. TRUNC on both sides drops the time of day, so any time on that day matches.
        /// Under SQL rules a null CoSoTiemID compares as unknown, so the count is 0.
        /// </summary>
        public int LayTongSoPhieuHomNay(int? CoSoTiemID)
        {
            using (IDbConnection cnn = GetDbConnection())
            {
                cnn.Open();
                const string sqlCount =
                               @"select count(*) from KE_HOACH_DU_TRU where IS_ACTIVE = 0 and TRUNC(NGAY_DE_XUAT) = TRUNC(SySDATE)
                                and CO_SO_ID = :P_CO_SO_ID ";

                var param = new DynamicParameters();
                param.Add("P_CO_SO_ID", CoSoTiemID);
                int total = cnn.QueryFirst<int>(sqlCount, param);
                cnn.Close();
                return total;
            }
        }
        /// <summary>
        /// Inserts a request header through the caller's command and returns the new key, which
        /// callers put on each line before ThemMoiBangKeHoachDuTruChiTiet. NGAY_TAO is the database
        /// clock, IS_ACTIVE is 0 and TRANG_THAI always starts at 1, whatever the DuTruBO holds.
        /// </summary>
        public decimal ThemMoiBangKeHoachDuTru(DuTruBO keHoachDuTru, OracleCommand command)
        {
            // The key comes from GetNextSEQValue for this sequence before the insert runs, so it
            // is known without reading the row back.
            var seq_TembId = GetNextSEQValue("KE_HOACH_DU_TRU_SEQ");
            const string sqlDataInsert =
                @"INSERT
                                    INTO KE_HOACH_DU_TRU
                                      (
                                        KE_HOACH_DU_TRU_ID,
                                        MA_DU_TRU,
                                        NGUOI_TAO,
                                        NGAY_TAO,
                                        IS_ACTIVE,
                                        GHI_CHU,
                                        CO_SO_ID,
                                        NGAY_DE_XUAT,
                                        TU_NGAY,
                                        DEN_NGAY,
                                        TRANG_THAI
                                      )
                                      VALUES
                                      (
                                        :P_KE_HOACH_DU_TRU_ID,
                                        :P_MA_DU_TRU,
                                        :P_NGUOI_TAO,
                                        sysdate,
                                        0,
                                        :P_GHI_CHU,
                                        :P_CO_SO_ID,
                                        :P_NGAY_DE_XUAT,
                                        :P_TU_NGAY,
                                        :P_DEN_NGAY,
                                        1
                                      )";

            command.CommandText = sqlDataInsert;
            // The command may be reused across several inserts and updates, so its old parameters
            // are cleared before this statement's parameters are added.
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("P_KE_HOACH_DU_TRU_ID", seq_TembId));
            command.Parameters.Add(new OracleParameter("P_MA_DU_TRU", keHoachDuTru.MA_DU_TRU));
            command.Parameters.Add(new OracleParameter("P_NGUOI_TAO", keHoachDuTru.NGUOI_TAO));
            command.Parameters.Add(new OracleParameter("P_GHI_CHU", keHoachDuTru.GHI_CHU));
            command.Parameters.Add(new OracleParameter("CO_SO_ID", keHoachDuTru.CO_SO_ID));
            command.Parameters.Add(new OracleParameter("P_NGAY_DE_XUAT", keHoachDuTru.NGAY_DE_XUAT));
            command.Parameters.Add(new OracleParameter("P_TU_NGAY", keHoachDuTru.TU_NGAY));
            command.Parameters.Add(new OracleParameter("P_DEN_NGAY", keHoachDuTru.DEN_NGAY));
           
            command.ExecuteNonQuery();
            return seq_TembId;
        }
        /// <summary>
        /// Inserts one item line for an existing header through the caller's command and returns
        /// the line's new key. The KE_HOACH_DU_TRU_ID on the DuTruChiTietBO must already hold the
        /// header's key. The new line starts live, with NGAY_TAO taken from the database clock.
        /// </summary>
        public decimal ThemMoiBangKeHoachDuTruChiTiet(DuTruChiTietBO duTruChiTietBo, OracleCommand command)
        {
            var seq_DePhieuID = GetNextSEQValue("KE_HOACH_DU_TRU_CHI_TIET_SEQ");
            const string sqlDataInsert =
                @"INSERT
                                    INTO KE_HOACH_DU_TRU_CHI_TIET
                                      (
                                        KE_HOACH_DU_TRU_CHI_TIET_ID,
                                        KE_HOACH_DU_TRU_ID,
                                        VAT_TU_ID,
                                        SO_LUONG_DE_XUAT,
                                        NGUOI_TAO,
                                        NGAY_TAO,
                                        IS_ACTIVE,
                                        GHI_CHU
                                      )
                                      VALUES
                                      (
                                        :P_KE_HOACH_DU_TRU_CHI_TIET_ID,
                                        :P_KE_HOACH_DU_TRU_ID,
                                        :P_VAT_TU_ID,
                                        :P_SO_LUONG_DE_XUAT,
                                        :P_NGUOI_TAO,
                                        Sysdate,
                                        0,
                                        :P_GHI_CHU
                                      )";

            command.CommandText = sqlDataInsert;
            // Clears the parameters left from the header insert or an earlier line on the same
            // command.
            command.Parameters.Clear();
            command.Parameters.Add(new OracleParameter("P_KE_HOACH_DU_TRU_CHI_TIET_ID", seq_DePhieuID));
            command.Parameters.Add(new OracleParameter("P_KE_HOACH_DU_TRU_ID", duTruChiTietBo.KE_HOACH_DU_TRU_ID));
            command.Parameters.Add(new OracleParameter("P_VAT_TU_ID", duTruChiTietBo.VAT_TU_ID));
            command.Parameters.Add(new OracleParameter("P_SO_LUONG_DE_XUAT", duTruChiTietBo.SO_LUONG_DE_XUAT));
            command.Parameters.Add(new OracleParameter("P_NGUOI_TAO", duTruChiTietBo.NGUOI_TAO));
            command.Parameters.Add(new OracleParameter("P_GHI_CHU", duTruChiTietBo.GHI_CHU));

            command.ExecuteNonQuery();
            return seq_DePhieuID;
        }

        /// <summary>
        /// Loads one live request header with its site name and, when found, its live item lines.
        /// Returns null if no live header has this ID. The lines are joined to VAT_TU for their
        /// names and ordered by line key, so they come back in insertion order of the sequence.
        /// </summary>
        public DuTruBO KeHoachDuTruChiTiet(decimal kehoachdutruID)
        {
            using (IDbConnection cnn = GetDbConnection())
            {
                const string sqlStr = @"
                        SELECT 
                            dt.KE_HOACH_DU_TRU_ID,
                            dt.MA_DU_TRU,
                            dt.NGAY_DE_XUAT,
                            dt.TU_NGAY,
                            dt.DEN_NGAY,
                            dt.GHI_CHU,
                            dt.LY_DO_TU_CHOI,
                            dt.NGUOI_TAO,
                            dt.CO_SO_ID,
                            dt.TRANG_THAI,
                            dt.NGUOI_PHE_DUYET,
                            cs.TENCOSO as TenCoSoNhap
                            FROM 
                            KE_HOACH_DU_TRU dt
                            JOIN COSOTIEMCHUNG cs on dt.CO_SO_ID = cs.COSO_ID
                            where
                            dt.IS_ACTIVE = 0 and
                            dt.KE_HOACH_DU_TRU_ID = :P_KE_HOACH_DU_TRU_ID
                ";

                var keHoach
                    = cnn.Query<DuTruBO>(sqlStr, new { P_KE_HOACH_DU_TRU_ID = kehoachdutruID }).FirstOrDefault();


                // The lines query only runs when the header exists. If it is skipped, DsVatTu
                // keeps whatever value DuTruBO gives it by default.
                if (keHoach != null && kehoachdutruID > 0)
                {
                    const string lastSql = @"
                        SELECT 
                          dtct.KE_HOACH_DU_TRU_CHI_TIET_ID,
                          dtct.KE_HOACH_DU_TRU_ID,
                          dtct.VAT_TU_ID,
                          dtct.GHI_CHU,
                          dtct.SO_LUONG_DE_XUAT,
                          dtct.SO_LUONG_PHE_DUYET,
                          vt.TEN_VAT_TU
                        FROM KE_HOACH_DU_TRU_CHI_TIET dtct
                        JOIN KE_HOACH_DU_TRU dt on dtct.KE_HOACH_DU_TRU_ID = dt.KE_HOACH_DU_TRU_ID
                        JOIN VAT_TU vt on dtct.VAT_TU_ID = vt.VAT_TU_ID
                        WHERE dt.IS_ACTIVE = 0 and dtct.IS_ACTIVE = 0 
                              and dtct.KE_HOACH_DU_TRU_ID = :P_KE_HOACH_DU_TRU_ID
                        ORDER BY dtct.KE_HOACH_DU_TRU_CHI_TIET_ID

                    ";
                    var timDuTruList = cnn.Query<DuTruChiTietBO>(lastSql, new { P_KE_HOACH_DU_TRU_ID = kehoachdutruID })
                        .ToList();
                    keHoach.DsVatTu = timDuTruList;
                    cnn.Close();
                }
                
                return keHoach;
            }
        }

        /// <summary>
        /// Soft-deletes a request and all of its live lines inside one transaction. If either
        /// update throws, both are rolled back and the exception reaches the caller. If the ID does
        /// not belong to CoSoTiemID, neither statement matches any row and nothing changes, without
        /// an error.
        /// </summary>
        public void XoaPhieuDuTru(decimal KeHoachDuTru_ID, int? CoSoTiemID)
        {
            using (DbContextTransaction trans = context.Database.BeginTransaction())
            {
                try
                {
                    #region Xóa Kế Hoạch Dự Trù

                    // The header update only matches a live row of the given site.
                    string sqlDelete = " UPDATE KE_HOACH_DU_TRU\r\n" +
                                                "                        set IS_ACTIVE = 1\r\n" +
                                                "                        where KE_HOACH_DU_TRU_ID = :P_KE_HOACH_DU_TRU_ID\r\n" +
                                                "                        and CO_SO_ID = :P_CO_SO_ID\r\n" +
                                                "                        and IS_ACTIVE = 0";

                    var param = new List<OracleParameter>();
                    param.Add(new OracleParameter("P_KE_HOACH_DU_TRU_ID", KeHoachDuTru_ID));
                    param.Add(new OracleParameter("P_CO_SO_ID", CoSoTiemID));



                    context.Database.ExecuteSqlCommand(sqlDelete, param.ToArray());

                    #endregion

                    #region Xóa Kế Hoạch Dự Trù Chi Tiết

                    // The lines are soft-deleted by request ID, and only when the request belongs
                    // to the same site.
                    sqlDelete = " UPDATE KE_HOACH_DU_TRU_CHI_TIET\r\n" +
                                        "                                                set IS_ACTIVE = 1\r\n" +
                                        "                                                where KE_HOACH_DU_TRU_ID = :P_KE_HOACH_DU_TRU_ID\r\n" +
                                        "                                                and KE_HOACH_DU_TRU_ID IN (SELECT KE_HOACH_DU_TRU_ID FROM KE_HOACH_DU_TRU WHERE CO_SO_ID = :P_CO_SO_ID)\r\n" +
                                        "                                                and IS_ACTIVE = 0 ";

                    param = new List<OracleParameter>();
                    param.Add(new OracleParameter("P_KE_HOACH_DU_TRU_ID", KeHoachDuTru_ID));
                    param.Add(new OracleParameter("P_CO_SO_ID", CoSoTiemID));

                    context.Database.ExecuteSqlCommand(sqlDelete, param.ToArray());

                    #endregion

                    // Commit only after both updates, so a header and its lines are never left
                    // with different IS_ACTIVE values by this method.
                    trans.Commit();

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }



        }

        /// <summary>
        /// Rewrites a request header's editable fields through the caller's command, stamping
        /// NGAY_SUA with the database clock. The WHERE clause limits the change to headers in
        /// status 1 or 4. Any other status leaves the row untouched without an exception, because
        /// the affected-row count from ExecuteNonQuery is not checked.
        /// </summary>
        public void CapNhatBangKeHoachDuTru(DuTruBO dutru, OracleCommand command)
        {
            const string sqlDataInsert =@"UPDATE KE_HOACH_DU_TRU
                                    SET 
                                        MA_DU_TRU    = :P_MA_DU_TRU,
                                        NGUOI_SUA    = :P_NGUOI_SUA,
                                        NGAY_SUA     = SYSDATE,
                                        GHI_CHU      = :P_GHI_CHU,
                                        NGAY_DE_XUAT = :P_NGAY_DE_XUAT,
                                        TU_NGAY      = :P_TU_NGAY,
                                        DEN_NGAY     = :P_DEN_NGAY,
                                        TRANG_THAI   = :P_TRANG_THAI,
                                        NGUOI_PHE_DUYET   = :P_NGUOI_PHE_DUYET
                                    WHERE KE_HOACH_DU_TRU_ID = :P_KE_HOACH_DU_TRU_ID 
                                        AND TRANG_THAI IN (1,4)
                                    ";
            try
            {
                command.CommandText = sqlDataInsert;
                // Clears parameters left on the shared command by earlier statements.
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("P_MA_DU_TRU", dutru.MA_DU_TRU));
                command.Parameters.Add(new OracleParameter("P_NGUOI_SUA", dutru.NGUOI_SUA));
                command.Parameters.Add(new OracleParameter("P_GHI_CHU", dutru.GHI_CHU));
                command.Parameters.Add(new OracleParameter("P_NGAY_DE_XUAT", dutru.NGAY_DE_XUAT));
                command.Parameters.Add(new OracleParameter("P_TU_NGAY", dutru.TU_NGAY));
                command.Parameters.Add(new OracleParameter("P_DEN_NGAY", dutru.DEN_NGAY));
                command.Parameters.Add(new OracleParameter("P_TRANG_THAI", dutru.TRANG_THAI));
                command.Parameters.Add(new OracleParameter("P_NGUOI_PHE_DUYET", dutru.NGUOI_PHE_DUYET));
                command.Parameters.Add(new OracleParameter("P_KE_HOACH_DU_TRU_ID", dutru.KE_HOACH_DU_TRU_ID));
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Soft-deletes the given lines by key, stamping the editor and time. Lines that are
        /// already inactive are skipped by the IS_ACTIVE = 0 condition.
        /// </summary>
        public void XoaKeHoachDuTruChiTiet(decimal userId, List<DuTruChiTietBO> dsVatTuCanXoa, OracleCommand command)
        {
            try
            {
                var dsId = dsVatTuCanXoa.Select(o => (object)o.KE_HOACH_DU_TRU_CHI_TIET_ID).ToList();
                // Builds one bind placeholder per line so no key is pasted into the SQL text. For
                // three lines the clause becomes "in (:P_ID_0,:P_ID_1,:P_ID_2)". An empty list
                // gives "in ()", which Oracle rejects, so callers must pass at least one line.
                var stringId = string.Join(",", dsId.Select((o, i) => ":P_ID_" + i).ToArray());
                var sql = @"UPDATE KE_HOACH_DU_TRU_CHI_TIET
                                        SET IS_ACTIVE      = 1,
                                          NGAY_SUA         = SYSDATE,
                                          NGUOI_SUA        = :P_NGUOI_SUA
                                        WHERE KE_HOACH_DU_TRU_CHI_TIET_ID in (" + stringId + ") AND IS_ACTIVE = 0";

                command.CommandText = sql;
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("P_NGUOI_SUA", userId));
                // The parameter names use the same index as the placeholders built above, so each
                // P_ID_i carries the key at position i.
                for (int i = 0; i < dsId.Count; i++)
                {
                    command.Parameters.Add(new OracleParameter("P_ID_" + i, dsId[i]));
                }
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rewrites one item line, including the approved quantity, through the caller's command.
        /// The scalar subquery lets the update through only while the header named by the line's
        /// KE_HOACH_DU_TRU_ID is in status 1 or 4. If that header is in another status, or no
        /// header has that ID, the line is left unchanged without an error.
        /// </summary>
        public void CapNhatBangKeHoachDuTruChiTiet(DuTruChiTietBO dutrchitietBO, OracleCommand command)
        {
            const string sqlDataInsert = @" UPDATE KE_HOACH_DU_TRU_CHI_TIET
                                    SET 
                                        VAT_TU_ID    = :P_VAT_TU_ID,
                                        SO_LUONG_DE_XUAT = :P_SO_LUONG_DE_XUAT,
                                        SO_LUONG_PHE_DUYET = :P_SO_LUONG_PHE_DUYET,
                                        GHI_CHU = :P_GHI_CHU,
                                        NGUOI_SUA    = :P_NGUOI_SUA,
                                        NGAY_SUA     = SYSDATE
                                    WHERE KE_HOACH_DU_TRU_CHI_TIET_ID = :P_KE_HOACH_DU_TRU_CHI_TIET_ID
                                       AND (SELECT kh.TRANG_THAI
                                            FROM KE_HOACH_DU_TRU kh
                                            WHERE kh.KE_HOACH_DU_TRU_ID = :P_KE_HOACH_DU_TRU_ID) in (1,4)  ";
            try
            {
                command.CommandText = sqlDataInsert;
                command.Parameters.Clear();
                command.Parameters.Add(new OracleParameter("P_VAT_TU_ID", dutrchitietBO.VAT_TU_ID));
                command.Parameters.Add(new OracleParameter("P_SO_LUONG_DE_XUAT", dutrchitietBO.SO_LUONG_DE_XUAT));
                command.Parameters.Add(new OracleParameter("P_SO_LUONG_PHE_DUYET", dutrchitietBO.SO_LUONG_PHE_DUYET));
                command.Parameters.Add(new OracleParameter("P_GHI_CHU", dutrchitietBO.GHI_CHU));
                command.Parameters.Add(new OracleParameter("P_NGUOI_SUA", dutrchitietBO.NGUOI_SUA));
                command.Parameters.Add(new OracleParameter("P_KE_HOACH_DU_TRU_CHI_TIET_ID",
                    dutrchitietBO.KE_HOACH_DU_TRU_CHI_TIET_ID));
                command.Parameters.Add(new OracleParameter("P_KE_HOACH_DU_TRU_ID", dutrchitietBO.KE_HOACH_DU_TRU_ID));
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets a live request's TRANG_THAI in its own transaction. The lines are not touched, and
        /// an ID with no live header changes nothing. Only status 4 also writes lyDoTuChoi into
        /// LY_DO_TU_CHOI; any other status leaves the stored reason as it was.
        /// </summary>
        public void ThayDoiTrangThaiPhieuDuTru(decimal KeHoachDuTru_ID, int trangthai, string lyDoTuChoi = "")
        {
            using (DbContextTransaction trans = context.Database.BeginTransaction())
            {
                try
                {
                    #region Cập Nhật Trạng Thái Kế Hoạch Dự Trù

                    // {0} is replaced below by either a blank or an extra assignment, so the SET
                    // clause takes one of two shapes.
                    string sqlDelete = " UPDATE KE_HOACH_DU_TRU\r\n" +
                                       "                        set {0}\r\n" +
                                                "                        TRANG_THAI = :P_TRANG_THAI\r\n" +
                                                "                        where KE_HOACH_DU_TRU_ID = :P_KE_HOACH_DU_TRU_ID\r\n" +
                                                "                        and IS_ACTIVE = 0 ";

                    var param = new List<OracleParameter>();
                    string temp = " ";
                    // With trangthai 4 the SET clause becomes "LY_DO_TU_CHOI = :P_LY_DO_TU_CHOI,
                    // TRANG_THAI = :P_TRANG_THAI". The reason's parameter is added before
                    // P_TRANG_THAI, so the parameters follow the order their placeholders appear
                    // in the SQL. Any other value leaves only the TRANG_THAI assignment and no
                    // reason parameter.
                    if(trangthai == 4)
                    {
                        temp = " LY_DO_TU_CHOI = :P_LY_DO_TU_CHOI, ";
                        param.Add(new OracleParameter("P_LY_DO_TU_CHOI", lyDoTuChoi));
                    }
                    param.Add(new OracleParameter("P_TRANG_THAI", trangthai));
                    param.Add(new OracleParameter("P_KE_HOACH_DU_TRU_ID", KeHoachDuTru_ID));

                    context.Database.ExecuteSqlCommand(string.Format(sqlDelete, temp), param.ToArray());

                    #endregion


                    // Only one statement runs, but it goes through the transaction so a failure is
                    // rolled back and then rethrown.
                    trans.Commit();

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }



        }
    }
}

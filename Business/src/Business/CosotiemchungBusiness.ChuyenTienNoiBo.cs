/*
 * Looks up vaccination facility (COSOTIEMCHUNG) rows by name, district, province, classification
 * or code, and reads and moves balances between agent (dai_ly) rows. Most methods go through the
 * base Query helper. The agent methods and the two write methods open their own connection from
 * GetDbConnection and call Dapper on it directly, and GetCoSoByMaCSKCB queries the LINQ context.
 * Most queries on COSOTIEMCHUNG keep only rows whose IS_ACTIVE is 0. The transfer method writes
 * two history rows and then adjusts the receiver's and sender's balances inside one transaction.
 * It reports failure by returning false, not by throwing.
 */
using Business.DTO;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using Business.CommonBusiness;
using Business.CommonBusiness.QuanTri;

namespace Business.Business
{
    public partial class CosotiemchungBusiness : GenericBussiness<COSOTIEMCHUNG>
    {
        /// <summary>
        /// Searches facility names as a case-insensitive substring, with optional paging; RowNo is
        /// Oracle's ROWNUM from the inner query, which has no ORDER BY, so pages follow the order
        /// the database returns rows in.
        /// </summary>
        public List<COSOTIEMCHUNG> GetCoSoForMobile(string strTenCoSo, int PageNumber, int PageSize)
        {
            try
            {
                // An empty keyword makes the pattern '%%', which matches every non-null TENCOSO.
                if (string.IsNullOrEmpty(strTenCoSo))
                {
                    strTenCoSo = "";
                }
                var param = new DynamicParameters();
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.AppendLine(@" SELECT COSO_ID, TENCOSO, TINH_ID, HUYEN_ID, XA_ID, VUNG_MIEN_ID, ROWNUM AS RowNo
                                    FROM COSOTIEMCHUNG cstc
                                    WHERE cstc.IS_ACTIVE = 0
                                    AND LOWER(cstc.TENCOSO) LIKE '%'||:pKeyword||'%' ");
                // Only when both arguments are 0 is paging skipped and every match returned. If
                // just one is 0, the paging branch runs: PageNumber 0 with PageSize 10 gives rows
                // -9..0, and PageSize 0 gives maxrow 0, so either way the result is empty.
                if (PageNumber == 0 && PageSize == 0)
                {
                    // Lowercased so it compares against LOWER(cstc.TENCOSO) in the SQL.
                    param.Add("pKeyword", strTenCoSo.ToLower());
                    return Query<COSOTIEMCHUNG>(strBuilder.ToString(), param).ToList();
                }
                else
                {
                    // Page bounds are 1-based and inclusive; for example, PageNumber 3 with
                    // PageSize 10 gives minrow 21 and maxrow 30.
                    var minrow = ((PageNumber - 1) * PageSize) + 1;
                    var maxrow = (PageSize * PageNumber);
                    // The ROWNUM alias is filtered in an outer query because Oracle assigns ROWNUM
                    // as rows are produced, so a condition like ROWNUM >= 21 in the same query
                    // would return nothing.
                    var sql = "SELECT * FROM ( " + strBuilder.ToString() + " ) CS3 WHERE RowNo >= " + minrow + " AND RowNo <= " + maxrow;
                    param.Add("pKeyword", strTenCoSo.ToLower());
                    return Query<COSOTIEMCHUNG>(sql, param).ToList();
                }

            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Returns active facilities of one district with PHANLOAI 0, 1 or 2, lowest PHANLOAI
        /// first. Columns are aliased to the CoSoDTO names CO_SO_ID and TEN_CO_SO. A null HuyenId
        /// binds SQL NULL, and "= NULL" matches no row.
        /// </summary>
        public List<CoSoDTO> GetCoSoForHuyenId(int? HuyenId)
        {
            var param = new DynamicParameters();
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine(@" SELECT COSO_ID as CO_SO_ID, TENCOSO as TEN_CO_SO, TINH_ID, HUYEN_ID, XA_ID, VUNG_MIEN_ID
                                    FROM COSOTIEMCHUNG cstc
                                    WHERE cstc.huyen_id = :Huyen_id and cstc.phanloai in (0,1,2) and cstc.IS_ACTIVE = 0
                                    order by cstc.phanloai asc");
            param.Add("Huyen_id", HuyenId);
            try
            {
                return Query<CoSoDTO>(strBuilder.ToString(), param).ToList();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Same shape as GetCoSoForHuyenId, but the inner join keeps only facilities that appear in
        /// TCDV_DAI_LY, and there is no PHANLOAI filter. A facility listed more than once in
        /// TCDV_DAI_LY is returned once per listing.
        /// </summary>
        public List<CoSoDTO> GetCoSoForHuyenIdTCDV(int? HuyenId)
        {
            DynamicParameters param = new DynamicParameters();
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine(@"  SELECT COSO_ID AS CO_SO_ID,
                                          TENCOSO      AS TEN_CO_SO,
                                          TINH_ID,
                                          HUYEN_ID,
                                          XA_ID,
                                          VUNG_MIEN_ID
                                       FROM TCDV_DAI_LY a
                                        join COSOTIEMCHUNG cstc on a.CO_SO_ID = cstc.COSO_ID
                                        WHERE cstc.huyen_id = :Huyen_id
                                        AND cstc.IS_ACTIVE  = 0
                                        ORDER BY cstc.phanloai ASC ");
            param.Add("Huyen_id", HuyenId);
            try
            {
                return Query<CoSoDTO>(strBuilder.ToString(), param).ToList();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Narrows a district's active facilities by Loai: 1 keeps PHANLOAI 0, 2 keeps PHANLOAI 1
        /// and 2, and any other value applies no classification filter.
        /// </summary>
        public List<CoSoDTO> GetCoSoForHuyenIdAndLoai(int? HuyenId, int Loai)
        {
            var param = new DynamicParameters();
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine(@" SELECT COSO_ID as CO_SO_ID, TENCOSO as TEN_CO_SO, TINH_ID, HUYEN_ID, XA_ID, VUNG_MIEN_ID
                                    FROM COSOTIEMCHUNG cstc
                                    WHERE cstc.huyen_id = :Huyen_id ");
            if (Loai == 1)
            {
                strBuilder.AppendLine(" And cstc.phanloai = 0 ");
            }
            else if (Loai == 2)
            {
                strBuilder.AppendLine(" And cstc.phanloai in (1,2) ");
            }
            // Appended after the optional clause so each condition still begins with AND and the
            // ORDER BY stays last.
            strBuilder.AppendLine(@" and cstc.IS_ACTIVE = 0
                                       order by cstc.phanloai asc");
            param.Add("Huyen_id", HuyenId);
            try
            {
                return Query<CoSoDTO>(strBuilder.ToString(), param).ToList();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Lists active agents with their facility code, id and name. A value of -1 for tinhId or
        /// huyenId drops that filter. Because the WHERE clause tests cs.is_active, agents with no
        /// matching facility are excluded. As a result, the nvl default shows up only for matched
        /// facilities whose macoso is null.
        /// </summary>
        public List<ChuyenTienNoiBoBO> GetDanhSachDaiLy(int tinhId, int huyenId)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                var sql = @"SELECT
                                    nvl(cs.macoso, 'Không có') ma_co_so,
                                    cs.coso_id   co_so_id,
                                    d.dai_ly_id,
                                    cs.tencoso ten_co_so
                                FROM
                                    dai_ly d
                                    LEFT JOIN cosotiemchung cs ON d.co_so_id = cs.coso_id
                                WHERE
                                    d.is_active = 0
                                    and cs.is_active = 0
                                ";

                // -1 is the "all provinces" sentinel; any other value, including 0, becomes an
                // equality filter.
                if (tinhId != -1)
                {
                    sql = sql + " and cs.tinh_id = :tinhId ";
                }

                if (huyenId != -1)
                {
                    sql = sql + " and cs.huyen_id = :huyenId";
                }

                // Both parameters are added whatever the sentinels are; the SQL text decides which
                // of them it refers to.
                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("tinhId", tinhId);
                dynamicParameters.Add("huyenId", huyenId);

                // The connection is opened by Dapper for this call and disposed by the using
                // block.
                return conn.Query<ChuyenTienNoiBoBO>(sql, dynamicParameters).ToList();
            }
        }

        /// <summary>
        /// Reads one agent's two balances, so_du_tai_khoan and so_du_tai_khoan_vtpay, with its
        /// collaborator code and facility. It returns null when the dai_ly_id does not exist. There
        /// is no filter on cs here, so the LEFT JOIN keeps the agent even without a facility,
        /// leaving the facility fields null and ma_co_so at its nvl default.
        /// </summary>
        public ChuyenTienNoiBoBO GetSoDu(int daiLyId)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                var sql = @"SELECT
                                    nvl(cs.macoso, 'Không có') ma_co_so,
                                    cs.coso_id   co_so_id,
                                    d.so_du_tai_khoan,
                                    d.so_du_tai_khoan_vtpay,
                                    d.dai_ly_id,
                                    d.ma_cong_tac_vien
                                FROM
                                    dai_ly d
                                    LEFT JOIN cosotiemchung cs ON d.co_so_id = cs.coso_id
                                WHERE
                                    d.dai_ly_id =:daiLyId";

                DynamicParameters dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("daiLyId", daiLyId);
                return conn.Query<ChuyenTienNoiBoBO>(sql, dynamicParameters).FirstOrDefault();
            }
        }

        /// <summary>
        /// Moves soTienChuyen from daiLyChuyenId to daiLyNhanId in four steps: insert a
        /// sent-history row, insert a received-history row, credit the receiver, then debit the
        /// sender. All four run in one transaction, so they commit together or roll back together.
        /// It returns true only after the commit; any exception is logged and yields false. For
        /// example, soTienChuyen 50000 with loaiTaiKhoan 2 adds 50000 to the receiver's
        /// so_du_tai_khoan_vtpay and subtracts 50000 from the sender's.
        /// </summary>
        public bool ThucHienChuyeTien(int soTienChuyen,
                                        int daiLyChuyenId,
                                        int daiLyNhanId,
                                        string moTa,
                                        string ghiChu,
                                        int loaiTaiKhoan,
                                        string maCtvChuyen,
                                        string maCtvNhan,
                                        int nguoiTaoId)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                // The connection must be open before BeginTransaction can be called on it.
                conn.Open();

                using (IDbTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // A single parameter set serves all four statements; each statement only
                        // references the names it needs.
                        DynamicParameters dynamicParameters = new DynamicParameters();
                        dynamicParameters.Add("soTienChuyen", soTienChuyen);
                        dynamicParameters.Add("daiLyChuyenId", daiLyChuyenId);
                        dynamicParameters.Add("daiLyNhanId", daiLyNhanId);
                        dynamicParameters.Add("moTa", moTa);
                        dynamicParameters.Add("ghiChu", ghiChu);
                        dynamicParameters.Add("maCtvChuyen", maCtvChuyen);
                        dynamicParameters.Add("maCtvNhan", maCtvNhan);
                        dynamicParameters.Add("nguoiTaoId", nguoiTaoId);
                        // The modifier written by both balance updates is the same user id as the
                        // creator of the history rows.
                        dynamicParameters.Add("nguoiSua", nguoiTaoId);

                        // Both history rows take SYSDATE for both of their date columns and
                        // IS_ACTIVE 0.
                        var sqlLSChuyen = @"    
                                            INSERT INTO tcmr_lich_su_chuyen_tien_vtpay (
                                                    dai_ly_chuyen_id,
                                                    ma_cong_tac_vien_chuyen,
                                                    amount,
                                                    dai_ly_nhan_id,
                                                    ma_cong_tac_vien_nhan,
                                                    mo_ta,
                                                    ghi_chu,
                                                    is_active,
                                                    ngay_chuyen,
                                                    ngay_tao,
                                                    nguoi_tao
                                                ) VALUES (
                                                    :daiLyChuyenId,
                                                    :maCtvChuyen,
                                                    :soTienChuyen,
                                                    :daiLyNhanId,
                                                    :maCtvNhan,
                                                    :moTa,
                                                    :ghiChu,
                                                    0,
                                                    SYSDATE,
                                                    SYSDATE,
                                                    :nguoiTaoId
                                                )";
                        conn.Execute(sqlLSChuyen, dynamicParameters);

                        var sqlLSNhan = @"
                                            INSERT INTO tcmr_lich_su_nhan_tien_vtpay (
                                                dai_ly_chuyen_id,
                                                ma_cong_tac_vien_chuyen,
                                                amount,
                                                dai_ly_nhan_id,
                                                ma_cong_tac_vien_nhan,
                                                mo_ta,
                                                ghi_chu,
                                                is_active,
                                                ngay_nhan,
                                                ngay_tao,
                                                nguoi_tao
                                            ) VALUES (
                                                :daiLyChuyenId,
                                                :maCtvChuyen,
                                                :soTienChuyen,
                                                :daiLyNhanId,
                                                :maCtvNhan,
                                                :moTa,
                                                :ghiChu,
                                                0,
                                                SYSDATE,
                                                SYSDATE,
                                                :nguoiTaoId
                                            )
                                        ";
                        conn.Execute(sqlLSNhan, dynamicParameters);

                        // The SET clause ends with a comma, so one balance assignment must follow
                        // for the statement to be valid SQL.
                        var sqlNhan = @"update dai_ly
                                            set
                                                ngay_sua = sysdate,
                                                nguoi_sua = :nguoiSua, ";
                        // loaiTaiKhoan 1 targets so_du_tai_khoan and 2 targets
                        // so_du_tai_khoan_vtpay. Any other value leaves the dangling comma before
                        // WHERE. The update then fails, so the transaction rolls back, the history
                        // inserts are undone as well, and the method returns false.
                        if (loaiTaiKhoan == 1)
                        {
                            var taiKhoan = " so_du_tai_khoan = so_du_tai_khoan + :soTienChuyen ";
                            sqlNhan += taiKhoan;
                        }
                        else if (loaiTaiKhoan == 2)
                        {
                            var taiKhoanVTpay = " so_du_tai_khoan_vtpay = so_du_tai_khoan_vtpay + :soTienChuyen ";
                            sqlNhan += taiKhoanVTpay;
                        }

                        // The receiver is credited before the sender is debited; since both run in
                        // the transaction, the order matters only for which statement's failure
                        // triggers the rollback.
                        sqlNhan += " where dai_ly_id = :daiLyNhanId";

                        conn.Execute(sqlNhan, dynamicParameters);

                        var sqlChuyen = @"update dai_ly
                                            set
                                                ngay_sua = sysdate,
                                                nguoi_sua = :nguoiSua, ";

                        // Uses the same account choice as the credit above, so the money leaves
                        // and arrives in the same kind of balance.
                        if (loaiTaiKhoan == 1)
                        {
                            var taiKhoan = " so_du_tai_khoan = so_du_tai_khoan - :soTienChuyen ";
                            sqlChuyen += taiKhoan;
                        }
                        else if (loaiTaiKhoan == 2)
                        {
                            var taiKhoanVTpay = " so_du_tai_khoan_vtpay = so_du_tai_khoan_vtpay - :soTienChuyen ";
                            sqlChuyen += taiKhoanVTpay;
                        }

                        sqlChuyen += " where dai_ly_id = :daiLyChuyenId";

                        conn.Execute(sqlChuyen, dynamicParameters);

                        // Commit comes before Close; the using blocks also dispose the transaction
                        // and connection on every path.
                        transaction.Commit();
                        conn.Close();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Rolling back undoes whichever of the four statements had already run
                        // before the exception.
                        transaction.Rollback();
                        // Only the exception message is logged; the exception itself is swallowed
                        // and the caller sees false.
                        log.Error("Lỗi thực hiện chuyển tiền: " + ex.Message);
                        conn.Close();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets MA_CSKCB on the facility whose COSO_ID equals maCoso, inside a transaction. The
        /// affected-row count is not checked, so a maCoso with no matching row still returns true.
        /// Database errors are logged and return false.
        /// </summary>
        public bool ThucHienMapCSKCB (int maCoso,string  maCSKCB)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();

                using (IDbTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        DynamicParameters dynamicParameters = new DynamicParameters();
                        dynamicParameters.Add("maCSKCB", maCSKCB);
                        dynamicParameters.Add("maCoso", maCoso);

                        var sqlLSChuyen = @"UPDATE  COSOTIEMCHUNG SET MA_CSKCB =: maCSKCB WHERE COSO_ID =:maCoso";
                        conn.Execute(sqlLSChuyen, dynamicParameters);

                        transaction.Commit();
                        conn.Close();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        log.Error("Lỗi map tài khoản: " + ex.Message);
                        conn.Close();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every column of the active facilities in the given district and province that
        /// have PHANLOAI 0 and HINHTHUC 4, mapped straight onto the entity.
        /// </summary>
        public List<COSOTIEMCHUNG> GetAllCoSoTuyenHuyen(int huyenId,int tinhId)
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine(@"SELECT *
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4 ");

            var param = new DynamicParameters();
            param.Add("P_HUYEN_ID", huyenId);
            param.Add("P_TINH_ID", tinhId);

            return Query<COSOTIEMCHUNG>(strBuilder.ToString(), param).ToList();
        }

        /// <summary>
        /// Returns one row per active PHANLOAI 0 facility in the province whose district is also
        /// active, matched on both HUYEN_ID and TINH_ID. The entity is reused as a carrier: TENCOSO
        /// holds the district name TENHUYEN and ID holds HUYEN_ID, while the SQL filters by
        /// province only.
        /// </summary>
        public List<COSOTIEMCHUNG> GetAllCoSoTuyenTinh(int huyenId, int tinhId)
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine(@"SELECT a.COSO_ID,
                                          b.TENHUYEN TENCOSO,
                                          b.HUYEN_ID ID
                                        FROM COSOTIEMCHUNG a
                                        JOIN HUYEN b on a.HUYEN_ID = b.HUYEN_ID AND a.TINH_ID    = b.TINH_ID
                                        WHERE a.IS_ACTIVE  =0
                                        AND b.IS_ACTIVE          =0
                                        AND a.PHANLOAI   = 0
                                        AND b.TINH_ID            = :P_TINH_ID ");

            var param = new DynamicParameters();
            param.Add("P_HUYEN_ID", huyenId);
            param.Add("P_TINH_ID", tinhId);

            return Query<COSOTIEMCHUNG>(strBuilder.ToString(), param).ToList();
        }

        public COSOTIEMCHUNG GetCoSoByMaCSKCB(string maCskcb)
        {
            // Compares MA_CSKCB case-insensitively by upper-casing both sides, keeps only
            // IS_ACTIVE 0, and returns the first match or null.
            var coSo = context.COSOTIEMCHUNG.Where(o => o.MA_CSKCB.ToUpper().Equals(maCskcb.ToUpper()) && o.IS_ACTIVE == (short)0).FirstOrDefault<COSOTIEMCHUNG>();
            return coSo;
        }

        /// <summary>
        /// Finds the facility of the user whose login name (tendangnhap) equals the argument, with
        /// an exact, case-sensitive comparison and no IS_ACTIVE filter. It returns null when no
        /// user matches, and the first row if the name matches several users.
        /// </summary>
        public COSOTIEMCHUNG GetCoSoBy_Ma_Coso_Duyet(string ma_coso_duyet)
        {
            string sql = @"
                            select cs.* from dm_nguoidung nd join cosotiemchung cs on nd.coso_id = cs.coso_id where nd.tendangnhap = :ma_coso_duyet
                         ";
            var param = new DynamicParameters();
            param.Add("ma_coso_duyet", ma_coso_duyet);
            return Query<COSOTIEMCHUNG>(sql, param).FirstOrDefault();
        }
        
    }
}

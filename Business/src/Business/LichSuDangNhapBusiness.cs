/*
 * Records login attempts and manages temporary IP locks against Oracle tables, using raw SQL
 * through the entity context. One set of methods works on LICH_SU_DANG_NHAP and STC_IP_LOCK, and
 * the Tablet-suffixed twins do the same on the NIIS_ tables. The read methods return attempts from
 * the last minute, where 1/1440 of a day is 60 seconds. KiemTraTrangThaiKhoaIp reports whether an
 * unlock time still lies in the future. The lock methods set that time to the database clock plus
 * 1/144 of a day, which is ten minutes. Attempt times written by SQL and the lock checks use
 * sysdate, the database's clock, not the application's.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Business.CommonHelper;
using DAL;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public class LichSuDangNhapBusiness : GenericBussiness<LICH_SU_DANG_NHAP>
    {
        public LichSuDangNhapBusiness(Entities context = null) : base(context)
        {
            this.repository = new LichSuDangNhapRepository(context);
        }

        public decimal Save(LICH_SU_DANG_NHAP lsdn)
        {
            try
            {
                // An ID of 0 is inserted, and any other ID is updated.
                if (lsdn.LICH_SU_DANG_NHAP_ID == 0)
                {
                    this.repository.Insert(lsdn);
                }
                else
                {
                    this.repository.Update(lsdn);
                }
                this.repository.Save();
                // The ID is read from the entity after repository.Save, so for an insert it
                // reports the key as the entity holds it once saving is done.
                return lsdn.LICH_SU_DANG_NHAP_ID;
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception and its type are not passed on.
                throw new Exception(ex.Message);
            }
        }

        public void ThemMoiLichSuDangNhap(LICH_SU_DANG_NHAP lsdn)
        {
            // The attempt time is taken from the database's sysdate, not from the entity. The
            // statement lists no ID column.
            string sql = @"insert into lich_su_dang_nhap (ma_thiet_bi, ten_dang_nhap, mat_khau, thoi_gian_dang_nhap, trang_thai_dang_nhap, ip_address)
                          values(:ma_thiet_bi, :ten_dang_nhap, :mat_khau, sysdate, :trang_thai_dang_nhap, :ip_address)";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("ma_thiet_bi", lsdn.MA_THIET_BI));
            parameters.Add(new OracleParameter("ten_dang_nhap", lsdn.TEN_DANG_NHAP));
            parameters.Add(new OracleParameter("mat_khau", lsdn.MAT_KHAU));
            parameters.Add(new OracleParameter("trang_thai_dang_nhap", lsdn.TRANG_THAI_DANG_NHAP));
            parameters.Add(new OracleParameter("ip_address", lsdn.IP_ADDRESS));
            this.context.Database.ExecuteSqlCommand(sql, parameters.ToArray());
        }

        public void ThemMoiNiisLichSuDangNhap(NIIS_LICH_SU_DANG_NHAP lsdn)
        {
            string sql = @"insert into niis_lich_su_dang_nhap (ten_dang_nhap, thoi_gian_dang_nhap, trang_thai_dang_nhap, ip_address)
                          values(:ten_dang_nhap, sysdate, :trang_thai_dang_nhap, :ip_address)";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("ten_dang_nhap", lsdn.TEN_DANG_NHAP));
            parameters.Add(new OracleParameter("trang_thai_dang_nhap", lsdn.TRANG_THAI_DANG_NHAP));
            parameters.Add(new OracleParameter("ip_address", lsdn.IP_ADDRESS));
            this.context.Database.ExecuteSqlCommand(sql, parameters.ToArray());
        }

        /// <summary>
        /// Returns up to five attempts for one user name and device code within the minute ending
        /// at TimeCheck, newest first. Example: a TimeCheck of 10:05:00 covers 10:04:00 through
        /// 10:05:00 inclusive.
        /// </summary>
        public List<LICH_SU_DANG_NHAP> GetListTop5LichSuDangNhapNewest(string TenDangNhap, string MaThietBi, DateTime TimeCheck)
        {
            StringBuilder sqlPaging = new StringBuilder();
            List<OracleParameter> parameters = new List<OracleParameter>();

            sqlPaging.Append(@"SELECT * FROM
                            ( SELECT * FROM LICH_SU_DANG_NHAP LSDN");
            sqlPaging.Append(" WHERE ");
            // An empty or null device code matches only rows whose MA_THIET_BI is NULL, not all
            // devices.
            if (!String.IsNullOrEmpty(MaThietBi))
            {
                sqlPaging.Append(" LSDN.MA_THIET_BI LIKE :MTB ESCAPE '\\' AND ");
                // The device code is passed through CommonConvert.ToOracleSearchEqualNameText
                // before it is bound to the LIKE placeholder.
                parameters.Add(new OracleParameter("MTB", CommonHelper.CommonConvert.ToOracleSearchEqualNameText(MaThietBi)));
            }
            else
            {
                sqlPaging.Append(" LSDN.MA_THIET_BI IS NULL AND ");
            }
            // The inner query sorts newest first, so the outer ROWNUM <= 5 keeps the five most
            // recent rows, and ORDER BY ROWNUM keeps that order.
            sqlPaging.Append(@"LSDN.TEN_DANG_NHAP LIKE :TDN ESCAPE '\'
                         AND LSDN.THOI_GIAN_DANG_NHAP >= (:TimeCheck -1/1440)
                         AND LSDN.THOI_GIAN_DANG_NHAP <= :TimeCheck
                         ORDER BY LSDN.THOI_GIAN_DANG_NHAP DESC
                         )
                         WHERE ROWNUM <= 5
                         ORDER BY ROWNUM");

            parameters.Add(new OracleParameter("TDN", CommonHelper.CommonConvert.ToOracleSearchEqualNameText(TenDangNhap)));
            // TimeCheck is bound explicitly as an Oracle DATE, so subtracting 1/1440 in SQL is
            // date arithmetic that moves back one minute.
            parameters.Add(new OracleParameter("TimeCheck", OracleDbType.Date, TimeCheck, ParameterDirection.Input));

            var items = this.context.Database.SqlQuery<LICH_SU_DANG_NHAP>(sqlPaging.ToString(), parameters.ToArray()).ToList();
            return items;
        }

        public List<LICH_SU_DANG_NHAP> GetTop5LichSuDangNhapNewest(string IpAddress)
        {
            string sql = @"select * from lich_su_dang_nhap where ip_address = :ipAddr and thoi_gian_dang_nhap >= (sysdate - 1/1440) order by thoi_gian_dang_nhap desc";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("ipAddr", IpAddress));
            // The SQL itself has no row limit; Take(5) stops reading after the first five rows of
            // the newest-first result.
            return this.context.Database.SqlQuery<LICH_SU_DANG_NHAP>(sql.ToString(), parameters.ToArray()).Take(5).ToList();
        }

        public List<NIIS_LICH_SU_DANG_NHAP> GetTop5LichSuDangNhapTabletNewest(string IpAddress)
        {
            string sql = @"select * from niis_lich_su_dang_nhap where ip_address = :ipAddr and thoi_gian_dang_nhap >= (sysdate - 1/1440) order by thoi_gian_dang_nhap desc";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("ipAddr", IpAddress));
            return this.context.Database.SqlQuery<NIIS_LICH_SU_DANG_NHAP>(sql.ToString(), parameters.ToArray()).Take(5).ToList();
        }

        /// <summary>
        /// Counts lock rows for the IP whose unlock time is still ahead of sysdate; a result above
        /// 0 means the IP is currently locked, and expired rows are not counted.
        /// </summary>
        public int KiemTraTrangThaiKhoaIp(string IpAddress)
        {
            string sql = @"select count(*) from stc_ip_lock where ip_address = :ipAddr and thoi_gian_mo_khoa > sysdate";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("ipAddr", IpAddress));
            return this.context.Database.SqlQuery<int>(sql.ToString(), parameters.ToArray()).FirstOrDefault();
        }

        public int KiemTraTrangThaiKhoaIpTablet(string IpAddress)
        {
            string sql = @"select count(*) from niis_ip_lock where ip_address = :ipAddr and thoi_gian_mo_khoa > sysdate";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("ipAddr", IpAddress));
            return this.context.Database.SqlQuery<int>(sql.ToString(), parameters.ToArray()).FirstOrDefault();
        }

        /// <summary>
        /// Tries an UPDATE first so that an IP keeps one lock row that is refreshed on each call.
        /// It falls back to an INSERT only when no row was updated, and throws if that insert does
        /// not affect exactly one row. Example: a lock taken at 14:00 ends at 14:10.
        /// </summary>
        public void KhoaDiaChiIpDoDangNhapSai(string IpAddress)
        {
            string sqlUpdate = @"update stc_ip_lock set thoi_gian_mo_khoa = (sysdate + 1/144) where ip_address = :ipAddr";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("ipAddr", IpAddress));
            if (this.context.Database.ExecuteSqlCommand(sqlUpdate, parameters.ToArray()) < 1)
            {
                string sqlInsert = @"insert into stc_ip_lock(ip_address, thoi_gian_mo_khoa) values(:ipAddr, (sysdate + 1/144))";
                // The same parameter array serves both statements, since each uses only :ipAddr.
                if (this.context.Database.ExecuteSqlCommand(sqlInsert, parameters.ToArray()) != 1)
                {
                    throw new Exception("Không thể khóa địa chỉ Ip client.");
                }
            }
        }

        public void KhoaDiaChiIpDoDangNhapSaiTablet(string IpAddress)
        {
            string sqlUpdate = @"update niis_ip_lock set thoi_gian_mo_khoa = (sysdate + 1/144) where ip_address = :ipAddr";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("ipAddr", IpAddress));
            if (this.context.Database.ExecuteSqlCommand(sqlUpdate, parameters.ToArray()) < 1)
            {
                string sqlInsert = @"insert into niis_ip_lock(ip_address, thoi_gian_mo_khoa) values(:ipAddr, (sysdate + 1/144))";
                if (this.context.Database.ExecuteSqlCommand(sqlInsert, parameters.ToArray()) != 1)
                {
                    throw new Exception("Không thể khóa địa chỉ Ip client.");
                }
            }
        }

        public void ThemMoiLichSuDangNhapNew(string ten_dang_nhap, int co_so_id)
        {
            // The key is taken from the LICH_SU_DANG_NHAP_2_SEQ sequence before the insert and
            // bound as :id.
            decimal LICH_SU_DANG_NHAP_2_ID = GetNextSEQValue("LICH_SU_DANG_NHAP_2_SEQ");
            string sql = @"insert into lich_su_dang_nhap_2 (LICH_SU_DANG_NHAP_2_ID, tendangnhap, ngay_dang_nhap, coso_id)
                          values(:id, :ten_dang_nhap, sysdate, :co_so_id)";
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("id", LICH_SU_DANG_NHAP_2_ID));
            parameters.Add(new OracleParameter("ten_dang_nhap", ten_dang_nhap));
            parameters.Add(new OracleParameter("co_so_id", co_so_id));

            this.context.Database.ExecuteSqlCommand(sql, parameters.ToArray());
        }
    }
}

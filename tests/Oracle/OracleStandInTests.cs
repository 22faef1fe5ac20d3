using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using SqlTool;
using Xunit;

// The Oracle database through Model.TCMR.Entities, raw SQL and Dapper, as the business classes use it
// (here MariaDB in Oracle mode, started by scripts/start.sh, behind the Oracle client stand-in).
public class OracleStandInTests
{
    static long next;
    // Negative, so the rows never raise the numbers the database hands out to the program's own inserts.
    static decimal NewId() => -(DateTime.UtcNow.Ticks / 100 + Interlocked.Increment(ref next));

    static DM_NGUOIDUNG AddUser(string name, short isActive)
    {
        var user = new DM_NGUOIDUNG { DM_NGUOIDUNG_ID = NewId(), TENDANGNHAP = name, IS_ACTIVE = isActive, EMAIL = "x@niis.vn", TIMESTAMP = 5 };
        using (var db = new Entities())
        {
            db.DM_NGUOIDUNG.Add(user);
            db.SaveChanges();
        }
        return user;
    }

    [Fact]
    public void LoginLookup_FindsTheActiveUser_ByUpperCasedName()
    {
        var name = "Nv_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        AddUser(name, 1);
        var active = AddUser(name, 0);
        using (var db = new Entities())
        {
            // DmNguoidungBusiness.GetNguoiDungByTenDangNhap
            var tenDangNhap = name.ToLower();
            var user = db.DM_NGUOIDUNG.Where(o => o.TENDANGNHAP.ToUpper().Equals(tenDangNhap.ToUpper()) && o.IS_ACTIVE == 0).FirstOrDefault();
            Assert.Equal(active.DM_NGUOIDUNG_ID, user.DM_NGUOIDUNG_ID);
            Assert.Null(db.DM_NGUOIDUNG.Where(o => o.TENDANGNHAP.ToUpper().Equals("NOBODY") && o.IS_ACTIVE == 0).FirstOrDefault());
            // string + in LINQ is text concatenation, not addition
            Assert.Equal(name + " <x@niis.vn>", db.DM_NGUOIDUNG.Where(o => o.DM_NGUOIDUNG_ID == active.DM_NGUOIDUNG_ID).Select(o => o.TENDANGNHAP + " <" + o.EMAIL + ">").Single());
        }
    }

    [Fact]
    public void SaveChanges_InsertsAndUpdates_NumbersReadBackAsOracleNumbers()
    {
        var user = AddUser("Nv_" + Guid.NewGuid().ToString("N").Substring(0, 8), 0);
        using (var db = new Entities())
        {
            var row = db.DM_NGUOIDUNG.Find(user.DM_NGUOIDUNG_ID);
            Assert.Equal("5", row.TIMESTAMP.ToString());
            row.EMAIL = "moi@niis.vn";
            row.TIMESTAMP = 6.5m;
            db.SaveChanges();
        }
        using (var db = new Entities())
        {
            var row = db.DM_NGUOIDUNG.Single(o => o.DM_NGUOIDUNG_ID == user.DM_NGUOIDUNG_ID);
            Assert.Equal("moi@niis.vn", row.EMAIL);
            Assert.Equal(6.5m, row.TIMESTAMP);
        }
        // a key the code leaves at 0 is numbered by the database and read back (LichSuDangNhapBusiness.Save returns it)
        var first = new LICH_SU_DANG_NHAP { TEN_DANG_NHAP = "nv", THOI_GIAN_DANG_NHAP = DateTime.Now };
        var second = new LICH_SU_DANG_NHAP { TEN_DANG_NHAP = "nv", THOI_GIAN_DANG_NHAP = DateTime.Now };
        using (var db = new Entities())
        {
            db.LICH_SU_DANG_NHAP.Add(first);
            db.LICH_SU_DANG_NHAP.Add(second);
            db.SaveChanges();
        }
        Assert.True(first.LICH_SU_DANG_NHAP_ID > 0);
        Assert.NotEqual(first.LICH_SU_DANG_NHAP_ID, second.LICH_SU_DANG_NHAP_ID);
    }

    [Fact]
    public void RawSql_BindsOracleParameters_ByPosition_WithSysdateAndDateFunctions()
    {
        var user = AddUser("Nv_" + Guid.NewGuid().ToString("N").Substring(0, 8), 0);
        using (var db = new Entities())
        {
            // DmNguoidungBusiness.CapNhatThoiGianDangNhapGanNhat
            string queryUpdate = @"UPDATE DM_NGUOIDUNG SET LAST_LOGIN_DATE = SYSDATE
                                WHERE DM_NGUOIDUNG_ID = :pDM_NGUOIDUNG_ID";
            Assert.Equal(1, db.Database.ExecuteSqlCommand(queryUpdate, new OracleParameter("pDM_NGUOIDUNG_ID", user.DM_NGUOIDUNG_ID)));
            var login = db.Database.SqlQuery<DateTime?>("SELECT LAST_LOGIN_DATE FROM DM_NGUOIDUNG WHERE DM_NGUOIDUNG_ID = :id",
                new OracleParameter("id", user.DM_NGUOIDUNG_ID)).Single();
            Assert.InRange(login.Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            // without BindByName each placeholder takes the next parameter, whatever its name
            var sql = @"SELECT COUNT(*) FROM DM_NGUOIDUNG WHERE DM_NGUOIDUNG_ID = :id
                        AND (:tuNgay1 IS NULL OR TRUNC(LAST_LOGIN_DATE) >= TRUNC(TO_DATE(:tuNgay2, 'dd/mm/yyyy')))
                        AND MONTHS_BETWEEN(SYSDATE, LAST_LOGIN_DATE) < 1 AND TO_CHAR(LAST_LOGIN_DATE, 'hh24:mi') <> 'x:y'";
            var today = DateTime.Now.ToString("dd/MM/yyyy");
            Assert.Equal(1, db.Database.SqlQuery<int>(sql, new OracleParameter("a", user.DM_NGUOIDUNG_ID), new OracleParameter("b", today), new OracleParameter("c", today)).Single());
            Assert.Equal(0, db.Database.SqlQuery<int>(sql, new OracleParameter("a", user.DM_NGUOIDUNG_ID), new OracleParameter("b", "x"), new OracleParameter("c", "01/01/2999")).Single());
            // Oracle binds '' as NULL
            Assert.Equal(1, db.Database.SqlQuery<int>(sql, new OracleParameter("a", user.DM_NGUOIDUNG_ID), new OracleParameter("b", ""), new OracleParameter("c", "")).Single());
            // a placeholder left without its parameter fails as on Oracle
            Assert.ThrowsAny<Exception>(() => db.Database.SqlQuery<int>(sql, new OracleParameter("a", user.DM_NGUOIDUNG_ID)).Single());
        }
    }

    [Fact]
    public void SequenceNextval_GivesTheNextKey_ForARawInsert()
    {
        using (var db = new Entities())
        {
            // DichVuChiTietBusiness.GetNextSEQValue, LichSuDangNhapBusiness.ThemMoiLichSuDangNhapNew
            var id = db.Database.SqlQuery<decimal>("select " + "LICH_SU_DANG_NHAP_2_SEQ" + ".nextval from dual").FirstOrDefault();
            Assert.Equal(id + 1, db.Database.SqlQuery<decimal>("select LICH_SU_DANG_NHAP_2_SEQ.nextval from dual").FirstOrDefault());
            string sql = @"insert into lich_su_dang_nhap_2 (LICH_SU_DANG_NHAP_2_ID, tendangnhap, ngay_dang_nhap, coso_id)
                          values(:id, :ten_dang_nhap, sysdate, :co_so_id)";
            db.Database.ExecuteSqlCommand(sql, new OracleParameter("id", id), new OracleParameter("ten_dang_nhap", "nv"), new OracleParameter("co_so_id", 7));
            Assert.Equal(7m, db.Database.SqlQuery<decimal>("SELECT COSO_ID FROM LICH_SU_DANG_NHAP_2 WHERE LICH_SU_DANG_NHAP_2_ID = :id", new OracleParameter("id", id)).Single());
        }
    }

    [Fact]
    public void Dapper_AndArrayBoundBatch_OnOracleConnection()
    {
        var coSo = NewId();
        var helper = new OracleHelper();
        helper.OpenAndBeginTransaction();
        var ok = helper.ExecuteSqlBatch("INSERT INTO LICH_SU_DANG_NHAP_2 (LICH_SU_DANG_NHAP_2_ID, TENDANGNHAP, NGAY_DANG_NHAP, COSO_ID) VALUES (LICH_SU_DANG_NHAP_2_SEQ.NEXTVAL, :ten, :ngay, :coso)",
            new List<OracleParameter>
            {
                new OracleParameter("coso", OracleDbType.Decimal, new[] { coSo, coSo }, ParameterDirection.Input),
                new OracleParameter("ten", OracleDbType.Varchar2, new[] { "a", "b" }, ParameterDirection.Input),
                new OracleParameter("ngay", OracleDbType.Date, new[] { DateTime.Today, DateTime.Today.AddDays(-1) }, ParameterDirection.Input),
            }, 2);
        helper.SaveAndClose();
        Assert.True(ok);

        using (var conn = new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
        {
            var rows = conn.Query<LichSuRow>("SELECT TENDANGNHAP, NGAY_DANG_NHAP, COSO_ID FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID = :coso ORDER BY TENDANGNHAP", new { coso = coSo }).ToList();
            Assert.Equal(new[] { "a", "b" }, rows.Select(r => r.TENDANGNHAP));
            Assert.Equal(DateTime.Today.AddDays(-1), rows[1].NGAY_DANG_NHAP);
            Assert.Equal(coSo, rows[0].COSO_ID);
            Assert.Equal(2m, conn.ExecuteScalar("SELECT COUNT(*) FROM LICH_SU_DANG_NHAP_2 WHERE COSO_ID = :coso", new { coso = coSo }));
        }
    }

    class LichSuRow { public string TENDANGNHAP { get; set; } public DateTime NGAY_DANG_NHAP { get; set; } public decimal COSO_ID { get; set; } }
}

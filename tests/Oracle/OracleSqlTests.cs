using System;
using System.Configuration;
using System.Data;
using System.Linq;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// The Oracle constructs of the jobs' raw SQL that the Oracle client stand-in rewrites for MariaDB, run as
// the business classes run them (Dapper on an OracleConnection, EF's Database.SqlQuery); each test works
// inside a transaction that it rolls back.
public class OracleSqlTests
{
    // read from a Configuration of its own: under Mono the shared ConnectionStrings can come back empty while
    // another test class loads its own section (BulkSmsTests' appSettings) on another thread
    static readonly string Cs = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["DapperContext"].ConnectionString;

    static OracleConnection Open()
    {
        var c = new OracleConnection(Cs);
        c.Open();
        return c;
    }

    [Fact]
    public void DateArithmetic_AddsDaysToDates_AndSubtractsDatesIntoDays()
    {
        using (var c = Open())
        using (var tx = c.BeginTransaction())
        {
            // NiisKeHoachTiemBusiness.Search: the day after ToiNgay, exclusive
            c.Execute("INSERT INTO ke_hoach_tiem (ke_hoach_tiem_id, co_so_id, ngay_bat_dau, so_ngay_tiem, is_active) VALUES (-7, -7, :ngay, 1, 0)", new { ngay = new DateTime(2024, 3, 5, 22, 30, 0) });
            const string search = @"SELECT COUNT(1) FROM ke_hoach_tiem k WHERE k.co_so_id = :cosoId
                                 AND k.ngay_bat_dau >= TO_DATE ( :ngayBatDauTuNgay, 'dd/mm/yyyy')
                                 AND k.ngay_bat_dau < TO_DATE ( :ngayBatDauToiNgay, 'dd/mm/yyyy') + 1";
            Assert.Equal(1, c.QuerySingle<int>(search, new { cosoId = -7, ngayBatDauTuNgay = "05/03/2024", ngayBatDauToiNgay = "05/03/2024" }));
            Assert.Equal(0, c.QuerySingle<int>(search, new { cosoId = -7, ngayBatDauTuNgay = "01/03/2024", ngayBatDauToiNgay = "04/03/2024" }));

            // NiisKhoVatTuBusiness.XemTonKho: expired, within the warning days, later
            foreach (var days in new[] { -1, 10, 40 })
                c.Execute("INSERT INTO kho_chi_tiet (kho_id, vat_tu_id, so_luong, han_dung) VALUES (-7, 1, 5, :hanDung)", new { hanDung = DateTime.Today.AddDays(days) });
            var state = c.Query<int>(@"SELECT (CASE WHEN kct.han_dung < trunc(SYSDATE) THEN 1
                                        WHEN ( kct.han_dung >= trunc(SYSDATE) AND kct.han_dung <= :nguongcanhbao2 + trunc(SYSDATE) ) THEN 2
                                        ELSE 0 END) AS tinh_trang_han_su_dung
                                    FROM kho_chi_tiet kct WHERE kct.kho_id = -7 AND kct.han_dung <= trunc(sysdate) + :nguongcanhbao ORDER BY kct.han_dung",
                new { nguongcanhbao2 = 30, nguongcanhbao = 60 });
            Assert.Equal(new[] { 1, 2, 0 }, state);

            // NiisDinhDuongBusiness.GetDsChiSoDinhDuong: a DATE less a DATE is days
            Assert.Equal(3m, c.QuerySingle<decimal>("SELECT ROUND ( (TRUNC (k.ngay_bat_dau) - to_date(:ngaySinh,'dd/mm/yyyy')) / 30) FROM ke_hoach_tiem k WHERE k.ke_hoach_tiem_id = :id",
                new { ngaySinh = "05/12/2023", id = -7 }));
        }
    }

    [Fact]
    public void Listagg_AndOneArgumentToChar_GiveOraclesText()
    {
        using (var c = Open())
        using (var tx = c.BeginTransaction())
        {
            // NiisKeHoachTiemBusiness.ThongTinChiTietKeHoachTiem: the plan's vaccines, by name
            foreach (var (id, ten) in new[] { (-71, "OPV"), (-72, "BCG") })
            {
                c.Execute("INSERT INTO vacxin_2 (vacxin_id, ten_vacxin, is_active) VALUES (:id, :ten, 0)", new { id, ten });
                c.Execute("INSERT INTO ke_hoach_tiem_vacxin (ke_hoach_vacxin_id, ke_hoach_tiem_id, vacxin_id, is_active) VALUES (:id, -7, :id, 0)", new { id });
            }
            Assert.Equal("BCG, OPV", c.QuerySingle<string>(@"SELECT LISTAGG(TO_CHAR(v.ten_vacxin), ', ') WITHIN GROUP(
                                    ORDER BY v.ten_vacxin) AS vacxin
                                FROM ke_hoach_tiem_vacxin kv JOIN vacxin_2 v ON kv.vacxin_id = v.vacxin_id AND v.is_active = 0
                                WHERE kv.ke_hoach_tiem_id = :kehoachtiemid GROUP BY kv.ke_hoach_tiem_id", new { kehoachtiemid = -7 }));

            // PhacDoKhangNguyenBusiness.GetListVacXinTiemTheoKNCoBan
            var ten2 = c.Query<string>(@"SELECT CASE WHEN PD.LAN_TIEM = 0 THEN TO_CHAR('VGBSS') ELSE TO_CHAR(PD.TEN || ' ' || PD.LAN_TIEM) END
                                FROM (SELECT 0 LAN_TIEM, 'Sởi' TEN FROM dual UNION ALL SELECT 2, 'Sởi' FROM dual) PD ORDER BY PD.LAN_TIEM");
            Assert.Equal(new[] { "VGBSS", "Sởi 2" }, ten2);
        }
    }

    [Fact]
    public void Systimestamp_StampsTheRow_ThatTheGuardedUpdateFindsAgain()
    {
        using (var db = new Entities())
        using (var tx = db.Database.BeginTransaction())
        {
            // DoiTuong2Business.SinhMaDoiTuong
            db.Database.ExecuteSqlCommand(@"insert into MA_DOI_TUONG(ma_doi_tuong_max, xa_id, nam, ngay_cap_nhat, is_active) 
                                                    values (:maDoiTuongMax, :xaId, :nam, systimestamp, 0)",
                new OracleParameter("maDoiTuongMax", "-7" + "20240001"), new OracleParameter("xaId", -7), new OracleParameter("nam", 2024));
            var model = db.MA_DOI_TUONG.Single(m => m.XA_ID == -7 && m.IS_ACTIVE == 0 && m.NAM == 2024);
            Assert.InRange(model.NGAY_CAP_NHAT, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            var updated = db.Database.ExecuteSqlCommand(@"update ma_doi_tuong 
                                                        set ma_doi_tuong_max = :maDoiTuongMax1
                                                        , ngay_cap_nhat = systimestamp
                                                        where ma_doi_tuong_max = :maDoiTuongMax2 and ngay_cap_nhat = :ngayCapNhatCu and is_active = 0",
                new OracleParameter("maDoiTuongMax1", "-7" + "20240002"), new OracleParameter("maDoiTuongMax2", model.MA_DOI_TUONG_MAX),
                new OracleParameter("ngayCapNhatCu", OracleDbType.TimeStamp, model.NGAY_CAP_NHAT, ParameterDirection.Input));
            Assert.Equal(1, updated);
        }
    }

    [Fact]
    public void OracleTextContains_MatchesThePhrase_AsWholeWords()
    {
        using (var c = Open())
        using (var tx = c.BeginTransaction())
        {
            foreach (var (id, ten) in new[] { (-71, "nguyen van an"), (-72, "tran van anh") })
                c.Execute("INSERT INTO doi_tuong_2 (doi_tuong_2_id, ho_ten_en, xa_id, huyen_id, tinh_id, is_active) VALUES (:id, :ten, -7, -7, -7, 0)", new { id, ten });
            // NiisDoiTuongBusiness.BuildQueryBySearchCondition: the keyword goes in braces
            const string sql = "SELECT COUNT(*) FROM doi_tuong_2 d WHERE d.is_active = 0 AND d.XA_ID = :xaId and contains(d.ho_ten_en, :keyword) > 0 ";
            Assert.Equal(1, c.QuerySingle<int>(sql, new { xaId = -7, keyword = "{van an}" }));
            Assert.Equal(2, c.QuerySingle<int>(sql, new { xaId = -7, keyword = "{VAN}" }));
            Assert.Equal(0, c.QuerySingle<int>(sql, new { xaId = -7, keyword = "{nguyen an}" }));
        }
    }

    [Fact]
    public void DeleteWithTableAlias_DeletesOnlyTheFacilitysRow()
    {
        using (var c = Open())
        using (var tx = c.BeginTransaction())
        {
            c.Execute("INSERT INTO cosotiemchung (coso_id, phanloai, hinhthuc, is_active) VALUES (-7, 1, 1, 0)");
            c.Execute("INSERT INTO tcdv_dai_ly (dai_ly_id, co_so_id, so_du_tai_khoan, is_active) VALUES (-7, -7, 0, 0)");
            c.Execute("INSERT INTO ngay_le (ngay_le_id, dai_ly_id, ngay, is_active) VALUES (-7, -7, SYSDATE, 0)");
            // DatTiemBusiness.XoaNgayLe
            const string sql = @"DELETE
                            FROM ngay_le nl
                            WHERE nl.is_active = 0
                            AND nl.ngay_le_id  = :NgayLeId
                            AND EXISTS
                              (SELECT *
                              FROM tcdv_dai_ly dl
                              JOIN cosotiemchung c
                              ON dl.co_so_id     = c.coso_id
                              WHERE dl.is_active =0
                              AND c.is_active    = 0
                              AND dl.dai_ly_id   = nl.dai_ly_id
                              AND c.coso_id      = :CoSoId
                              )";
            Assert.Equal(0, c.Execute(sql, new { CoSoId = -8, NgayLeId = -7 }));
            Assert.Equal(1, c.Execute(sql, new { CoSoId = -7, NgayLeId = -7 }));
        }
    }

    [Fact]
    public void WindowOrderBy_TakesTheSourceColumn_NotTheSelectListAlias()
    {
        using (var c = Open())
        using (var tx = c.BeginTransaction())
        {
            c.Execute("INSERT INTO vacxin_2 (vacxin_id, ten_vacxin, duong_dung, is_active) VALUES (-71, 'OPV', 1, 0)");
            c.Execute("INSERT INTO vacxin_2 (vacxin_id, ten_vacxin, duong_dung, is_active) VALUES (-72, 'IPV', 2, 0)");
            foreach (var (vacxin, month) in new[] { (-72, 1), (-71, 2), (-72, 3), (-72, 4) })
                c.Execute("INSERT INTO lich_su_tiem_2 (doi_tuong_id, vacxin_id, ngay_tiem, is_active, trang_thai_mui_tiem) VALUES (-7, :vacxin, :ngay, 0, 2)",
                    new { vacxin, ngay = new DateTime(2024, month, 1) });
            // LichSuTiem2Business.CapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD: the polio course is done from the third dose on, once one is oral
            var du = c.QuerySingle<DateTime>(@"SELECT MIN(NGAY_TIEM)
                                                  FROM
                                                    (SELECT ROW_NUMBER () OVER (PARTITION BY DOI_TUONG_ID order by NGAY_TIEM,duong_dung) tt,
                                                      DOI_TUONG_ID,
                                                      NGAY_TIEM,
                                                      SUM (DUONG_DUNG) OVER (PARTITION BY DOI_TUONG_ID order by NGAY_TIEM) DUONG_DUNG
                                                    FROM
                                                      (SELECT a.DOI_TUONG_ID ,
                                                        CASE
                                                          WHEN b.DUONG_DUNG = 1
                                                          THEN 1
                                                          ELSE 0
                                                        END DUONG_DUNG ,
                                                        a.NGAY_TIEM
                                                      FROM LICH_SU_TIEM_2 a
                                                      JOIN VACXIN_2 b
                                                      ON a.VACXIN_ID = b.VACXIN_ID
                                                      WHERE a.DOI_TUONG_ID      = :DOI_TUONG_ID1
                                                          and a.is_active=0
                                                          and a.trang_thai_mui_tiem = 2
                                                      ORDER BY a.NGAY_TIEM
                                                      )
                                                    )
                                                  WHERE tt      >= 3
                                                  AND DUONG_DUNG > 0", new { DOI_TUONG_ID1 = -7 });
            Assert.Equal(new DateTime(2024, 3, 1), du);
        }
    }

    [Fact]
    public void TwoStatementsInOneCommand_AreRefused_AndNeitherRuns()
    {
        using (var c = Open())
        using (var tx = c.BeginTransaction())
        {
            c.Execute("INSERT INTO kham_sang_loc (kham_sang_loc_id, cau_hoi_covid_v2_1, is_active) VALUES (-7, 0, 0)");
            // a ';' inside the SET list: Oracle refuses the command
            var ex = Assert.ThrowsAny<Exception>(() => c.Execute(@"UPDATE  KHAM_SANG_LOC
                                     SET CAU_HOI_COVID_V2_1 = :CAU_HOI_COVID_V2_1,
                                    CAU_HOI_COVID_V2_2 = :CAU_HOI_COVID_V2_2;
                CAU_HOI_COVID_V2_3 = :CAU_HOI_COVID_V2_3
                WHERE KHAM_SANG_LOC_ID = :khamsanglocID", new { CAU_HOI_COVID_V2_1 = 1, CAU_HOI_COVID_V2_2 = 1, CAU_HOI_COVID_V2_3 = 1, khamsanglocID = -7 }));
            Assert.Contains("ORA-00933", ex.Message);
            Assert.Equal(0, c.QuerySingle<int>("SELECT cau_hoi_covid_v2_1 FROM kham_sang_loc WHERE kham_sang_loc_id = -7"));
        }
    }
}

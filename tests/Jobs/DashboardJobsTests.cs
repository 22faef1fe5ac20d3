using System;
using System.Linq;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using NiisApiGateway.Resources;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// DashboardController over HTTP against the started site (scripts/start.sh): a public province
// facility (PHANLOAI 0, HINHTHUC 2) of JobSite, its areas given GSO ids, and the subjects, doses
// and antigens each test inserts.
public class DashboardJobsTests
{
    private static JobSite Tinh(short hinhThuc = 2)
    {
        var site = JobSite.Create(new string[0], hinhThuc: hinhThuc, phanLoai: 0);
        Exec("UPDATE TINH SET GSO_ID = :a WHERE TINH_ID = :b", "T" + site.Name, site.TinhId);
        Exec("UPDATE HUYEN SET GSO_ID = :a, THU_TU = 1 WHERE HUYEN_ID = :b", "H" + site.Name, site.HuyenId);
        Exec("UPDATE XA SET GSO_ID = :a WHERE XA_ID = :b", "X" + site.Name, site.XaId);
        return site;
    }

    private static long Sql(string sql, params object[] values)
    {
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            return JobSite.Insert(db, sql, values);
        }
    }

    private static void Exec(string sql, params object[] values)
    {
        using (var db = new Entities())
            db.Database.ExecuteSqlCommand(sql, values.Select((v, i) => new OracleParameter("p" + i, v ?? DBNull.Value)).ToArray());
    }

    /// <summary>A live subject registered in the site's commune (or the given district and commune).</summary>
    private static long DoiTuong(JobSite site, DateTime ngaySinh, DateTime? ngayTcdd = null, short gioiTinh = 0, short isActive = 0, int? huyen = null, int? xa = null)
    {
        return Sql(@"INSERT INTO DOI_TUONG_2 (XA_ID, HUYEN_ID, TINH_ID, TINH_DANG_KY_ID, HUYEN_DANG_KY_ID, XA_DANG_KY_ID, NGAY_SINH, GIOI_TINH, IS_ACTIVE, TIEM_CHUNG_DAY_DU, NGAY_TIEM_CHUNG_DAY_DU)
            VALUES (:a, :b, :c, :d, :e, :f, :g, :h, :i, :j, :k)", xa ?? site.XaId, huyen ?? site.HuyenId, site.TinhId, site.TinhId, huyen ?? site.HuyenId, xa ?? site.XaId,
            ngaySinh, gioiTinh, isActive, ngayTcdd == null ? null : (short?)1, ngayTcdd);
    }

    private static int KhangNguyen(string ten, short isActive = 0)
    {
        return (int)Sql("INSERT INTO KHANGNGUYEN (TENKHANGNGUYEN, IS_ACTIVE) VALUES (:a, :b)", ten, isActive);
    }

    private static int Huyen(JobSite site, string ten, int thuTu)
    {
        return (int)Sql("INSERT INTO HUYEN (MAHUYEN, TINH_ID, TENHUYEN, IS_ACTIVE, GEO_CODE, THU_TU) VALUES (:a, :b, :c, 0, :d, :e)", ten, site.TinhId, ten, "G" + ten, thuTu);
    }

    private static void Tiem(long doiTuong, int khangNguyen, int stt, DateTime ngay)
    {
        var lichSu = Sql("INSERT INTO LICH_SU_TIEM_2 (DOI_TUONG_ID, NGAY_TIEM, IS_ACTIVE) VALUES (:a, :b, 0)", doiTuong, ngay);
        Exec("INSERT INTO LICH_SU_TIEM_KHANG_NGUYEN (LICH_SU_TIEM_ID, KHANG_NGUYEN_ID, STT, DOI_TUONG_ID, NGAY_TIEM) VALUES (:a, :b, :c, :d, :e)", lichSu, khangNguyen, stt, doiTuong, ngay);
    }

    private static string Ngay(DateTime d) { return d.ToString("dd/MM/yyyy"); }

    [Fact]
    public void SoLieuTongQuan_CountsTheProvincesLiveSubjectsByGroup()
    {
        var site = Tinh();
        var today = DateTime.Today;
        DoiTuong(site, today.AddMonths(-3));
        DoiTuong(site, today.AddMonths(-10));
        DoiTuong(site, today.AddMonths(-20));
        var me = DoiTuong(site, today.AddYears(-25), gioiTinh: 1);
        Func<long, short, long> mangThai = (id, trangThai) => Sql("INSERT INTO LICH_SU_MANG_THAI (DOI_TUONG_ID, NGAY_MANG_THAI, IS_ACTIVE, TRANG_THAI) VALUES (:a, :b, 0, :c)", id, today.AddMonths(-2), trangThai);
        mangThai(me, 1);
        mangThai(DoiTuong(site, today.AddYears(-30), gioiTinh: 1), 2); // a pregnancy that ended
        DoiTuong(site, today.AddYears(-40), gioiTinh: 1);
        DoiTuong(site, today.AddYears(-25));
        DoiTuong(site, today.AddMonths(-3), isActive: 1);
        Exec("UPDATE DOI_TUONG_2 SET NGUNG_THEO_DOI = 1 WHERE DOI_TUONG_2_ID = :a", DoiTuong(site, today.AddMonths(-3)));

        var r = site.Get("dashboard/tinh/solieutongquan");
        Assert.Equal(100, r.Code);
        var d = r.Data;
        Assert.Equal(new[] { 7, 2, 1, 1, 1, 2, 1 }, new[] { "tong_doi_tuong", "tre_duoi_1t", "tre_1t_5t", "tre_2t_10t", "tre_18th_24th", "phu_nu_15t_35t", "phu_nu_co_thai" }.Select(k => (int)d[k]));
    }

    [Fact]
    public void BieuDoTcddTinh_GivesEachDistrictItsChildrenUnderOne_AndThoseFullyImmunisedThisMonth()
    {
        var site = Tinh();
        var today = DateTime.Today;
        var khac = Huyen(site, "Huyen khac " + site.Name, 2);
        DoiTuong(site, today.AddMonths(-5), today);
        DoiTuong(site, today.AddMonths(-8), today.AddMonths(-1).AddDays(-today.Day + 1));
        DoiTuong(site, today.AddMonths(-2));
        DoiTuong(site, today.AddMonths(-30), today);

        var r = site.Get("dashboard/tinh/bieudotcdd");
        Assert.Equal(100, r.Code);
        Assert.Equal(new[] { (site.HuyenId, 3, 1, "H" + site.Name), (khac, 0, 0, "GHuyen khac " + site.Name) },
            r.Data.Select(x => ((int)x["DIAPHUONG_ID"], (int)x["TONG_SO_TRE"], (int)x["SO_DOI_TUONG_TCDD"], (string)x["GEO_CODE"])).OrderBy(x => x.Item1 != site.HuyenId));
    }

    [Fact]
    public void BieuDoTcddDiaPhuong_ListsTheProvincesDistricts()
    {
        var site = Tinh();
        var khac = Huyen(site, "Huyen khac " + site.Name, 0);
        var r = site.Get("dashboard/tinh/bieudotcdd_diaphuong?fromDate=01/01/2023&toDate=31/01/2023");
        Assert.Equal(100, r.Code);
        Assert.Equal(new[] { khac, site.HuyenId }, r.Data.Select(x => (int)x["dia_phuong_id"]));
        var dong = r.Data[1];
        Assert.Equal(("Huyen " + site.Name, "H" + site.Name, 3), ((string)dong["ten_dia_phuong"], (string)dong["geo_code"], (int)dong["cap_dia_phuong"]));
        Assert.InRange((int)dong["tiem_chung_day_du"], 0, (int)dong["tong_doi_tuong"] - 1);
    }

    [Fact]
    public void BieuDoTcKhangNguyenTinh_NamesTheAntigenForEachDistrict()
    {
        var site = Tinh();
        var kn = KhangNguyen("Soi " + site.Name);
        var r = site.Get("dashboard/tinh/bieudo_tc_khangnguyen?fromDate=01/01/2023&toDate=31/01/2023&khang_nguyen_id=" + kn);
        Assert.Equal(100, r.Code);
        var dong = Assert.Single(r.Data);
        Assert.Equal((site.HuyenId, kn, "Soi " + site.Name), ((int)dong["dia_phuong_id"], (int)dong["khang_nguyen_id"], (string)dong["ten_khang_nguyen"]));
        Assert.InRange((int)dong["da_tiem"], 0, (int)dong["tong_doi_tuong"] - 1);
    }

    [Fact]
    public void BieuDoTienDoTinh_GivesOneEntryPerMonthOfThePeriod()
    {
        var site = Tinh();
        var r = site.Get("dashboard/tinh/bieu_do_tien_do_tiem_chung_duoi_1_tuoi?fromDate=01/03/2023&toDate=31/05/2023");
        Assert.Equal(100, r.Code);
        Assert.Equal(new[] { (3, 2023), (4, 2023), (5, 2023) }, r.Data.Select(x => ((int)x["thang"], (int)x["nam"])));
        Assert.All(r.Data, x => Assert.InRange((int)x["so_tiem_chung_day_du"], 10, (int)x["tong_so_doi_tuong"]));
    }

    [Fact]
    public void BieuDoTopTcKhangNguyen_TakesTheFirstDistricts()
    {
        var site = Tinh();
        Huyen(site, "Huyen khac " + site.Name, 2);
        var kn = KhangNguyen("Lao " + site.Name);
        var r = site.Get("dashboard/tinh/bieudo_top_tc_khangnguyen?fromDate=01/01/2023&toDate=31/01/2023&sap_xep=1&top=1&khang_nguyen_id=" + kn);
        Assert.Equal(100, r.Code);
        var dong = Assert.Single(r.Data);
        Assert.Equal((site.HuyenId, "Lao " + site.Name), ((int)dong["dia_phuong_id"], (string)dong["ten_khang_nguyen"]));
    }

    [Fact]
    public void BieuDoTheoLoaiHinhDichVu_GivesARowPerRequestedAntigenAndDose()
    {
        var site = Tinh();
        var a = KhangNguyen("Ho ga " + site.Name);
        var b = KhangNguyen("Bach hau " + site.Name);
        var r = site.Get($"dashboard/tinh/bieu_do_tiem_chung_theo_loai_hinh_dich_vu?fromDate=01/01/2023&toDate=31/01/2023&ds_khang_nguyen={b}&ds_khang_nguyen={a}&ds_thu_tu_mui_tiem=1&ds_thu_tu_mui_tiem=3");
        Assert.Equal(100, r.Code);
        Assert.Equal(new[] { (b, "Bach hau " + site.Name, 1), (a, "Ho ga " + site.Name, 3) },
            r.Data.Select(x => ((int)x["khang_nguyen_id"], (string)x["ten_khang_nguyen"], (int)x["thu_tu_mui_tiem"])));
        Assert.All(r.Data, x => Assert.InRange((int)x["so_luong_can_tiem"], 200, 299));
    }

    [Fact]
    public void TienDoTcddDuoi1Tuoi_CountsTheProvincesChildrenFullyImmunisedEachMonth()
    {
        var site = Tinh();
        DoiTuong(site, new DateTime(2022, 9, 15), new DateTime(2023, 4, 10));
        DoiTuong(site, new DateTime(2022, 12, 1), new DateTime(2023, 5, 20));
        DoiTuong(site, new DateTime(2023, 1, 10));
        DoiTuong(site, new DateTime(2022, 3, 1), new DateTime(2023, 4, 1));

        var r = site.Post("dashboard/bieu_do_tien_do_tiem_chung_duoi_1_tuoi", new { tu_ngay = "01/03/2023", den_ngay = "31/05/2023", cap = 2, dia_ban_id = "T" + site.Name });
        Assert.Equal(100, r.Code);
        var d = r.Data;
        Func<string, int[]> so = k => d[k].Select(x => (int)x).ToArray();
        Assert.Equal(new[] { "T3", "T4", "T5" }, d["ListThang"].Select(x => (string)x));
        Assert.Equal(new[] { 0, 1, 1 }, so("Data"));
        Assert.Equal(new[] { 0, 1, 2 }, so("SoTreLuyke"));
        Assert.Equal(new[] { 3, 3, 3 }, so("TongTreThang"));
        Assert.Equal(new[] { 0, 33, 67 }, so("LuyKe"));
        Assert.Equal(67, (int)d["Max"]);
    }

    [Fact]
    public void BieuDoTcdd_OfADistrict_GivesEachCommuneItsChildrenUnderOne_AndThoseFullyImmunised()
    {
        var site = Tinh();
        var xa2 = (int)Sql("INSERT INTO XA (MAXA, HUYEN_ID, TENXA, IS_ACTIVE, GEO_CODE) VALUES (:a, :b, :c, 0, :d)", site.Name, site.HuyenId, "A xa " + site.Name, "X2" + site.Name);
        DoiTuong(site, new DateTime(2023, 1, 5), new DateTime(2023, 6, 5));
        DoiTuong(site, new DateTime(2023, 2, 5), new DateTime(2023, 6, 30), xa: xa2);
        DoiTuong(site, new DateTime(2023, 3, 5), xa: xa2);
        DoiTuong(site, new DateTime(2023, 3, 5), new DateTime(2023, 7, 1), xa: xa2);

        var r = site.Post("dashboard/bieudotcdd", new { tu_ngay = "01/06/2023", den_ngay = "30/06/2023", cap = 3, dia_ban_id = "H" + site.Name });
        Assert.Equal(100, r.Code);
        Assert.Equal(new[] { (xa2, "A xa " + site.Name, 3, 1), (site.XaId, "Xa " + site.Name, 1, 1) },
            r.Data.Select(x => ((int)x["DIAPHUONG_ID"], (string)x["TENDIAPHUONG"], (int)x["TONG_SO_TRE"], (int)x["SO_DOI_TUONG_TCDD"])));
    }

    [Fact]
    public void BieuDoTcKhangNguyen_OfTheProvince_CountsEachDistrictsChildrenGivenTheAntigenInThePeriod()
    {
        var site = Tinh();
        var kn = KhangNguyen("Bai liet " + site.Name);
        var khac = KhangNguyen("Rota " + site.Name);
        Tiem(DoiTuong(site, new DateTime(2023, 1, 5)), kn, 1, new DateTime(2023, 6, 5));
        Tiem(DoiTuong(site, new DateTime(2023, 1, 5)), kn, 1, new DateTime(2023, 7, 5));
        Tiem(DoiTuong(site, new DateTime(2023, 1, 5)), khac, 1, new DateTime(2023, 6, 5));
        DoiTuong(site, new DateTime(2023, 1, 5));

        var r = site.Post("dashboard/bieudo_tc_khangnguyen", new { tu_ngay = "01/06/2023", den_ngay = "30/06/2023", khang_nguyen_id = kn, cap = 2, dia_ban_id = "T" + site.Name });
        Assert.Equal(100, r.Code);
        var dong = Assert.Single(r.Data);
        Assert.Equal((site.HuyenId, "Huyen " + site.Name, "H" + site.Name, 3, "Bai liet " + site.Name, 4, 1),
            ((int)dong["dia_phuong_id"], (string)dong["ten_dia_phuong"], (string)dong["geo_code"], (int)dong["cap_dia_phuong"], (string)dong["ten_khang_nguyen"], (int)dong["tong_doi_tuong"], (int)dong["da_tiem"]));
    }

    [Fact]
    public void Charts_RefuseFacilitiesOfOtherLevelsAndAreasOutsideTheirOwn()
    {
        var xa = Tinh(hinhThuc: 4);
        var tinh = Tinh();
        var huyen = Tinh(hinhThuc: 3);
        var thang = new { tu_ngay = "01/06/2023", den_ngay = "30/06/2023" };
        Action<JobSite.Reply> refused = r => Assert.Equal((500, NiisResources.ERROR_NOT_AUTHORIZED), (r.Code, (string)r.Json["message"]));
        // Only a province facility reads the province charts; a commune facility reads only its commune.
        refused(xa.Get("dashboard/tinh/bieudotcdd_diaphuong?fromDate=01/01/2023&toDate=31/01/2023"));
        refused(huyen.Get("dashboard/tinh/bieu_do_tien_do_tiem_chung_duoi_1_tuoi?fromDate=01/01/2023&toDate=31/01/2023"));
        refused(xa.Post("dashboard/bieudotcdd", new { thang.tu_ngay, thang.den_ngay, cap = 4, dia_ban_id = "X" + xa.Name }));
        refused(xa.Post("dashboard/bieu_do_tien_do_tiem_chung_duoi_1_tuoi", new { thang.tu_ngay, thang.den_ngay, cap = 3, dia_ban_id = "H" + xa.Name }));
        Assert.Equal(100, xa.Post("dashboard/bieu_do_tien_do_tiem_chung_duoi_1_tuoi", new { thang.tu_ngay, thang.den_ngay, cap = 4, dia_ban_id = "X" + xa.Name }).Code);
        // Another province's areas, and a district facility asking for its province.
        refused(tinh.Post("dashboard/bieudotcdd", new { thang.tu_ngay, thang.den_ngay, cap = 2, dia_ban_id = "T" + xa.Name }));
        refused(tinh.Post("dashboard/bieudo_tc_khangnguyen", new { thang.tu_ngay, thang.den_ngay, khang_nguyen_id = 1, cap = 3, dia_ban_id = "H" + xa.Name }));
        refused(huyen.Post("dashboard/bieudo_tc_khangnguyen", new { thang.tu_ngay, thang.den_ngay, khang_nguyen_id = 1, cap = 2, dia_ban_id = "T" + huyen.Name }));
    }

    [Fact]
    public void Charts_RefuseBadDatesAndPeriodsAcrossYears_AndUnknownAreas()
    {
        var site = Tinh();
        Action<JobSite.Reply, string> refused = (r, message) => Assert.Equal((500, message), (r.Code, (string)r.Json["message"]));
        refused(site.Get("dashboard/tinh/bieudo_top_tc_khangnguyen?fromDate=2023-01-01&toDate=31/01/2023&sap_xep=1&top=1&khang_nguyen_id=1"), NiisResources.ERROR_DATE_INVALID);
        refused(site.Post("dashboard/bieudotcdd", new { tu_ngay = "01/06/2023", den_ngay = "31/6/2023", cap = 2, dia_ban_id = "T" + site.Name }), NiisResources.ERROR_DATE_INVALID);
        refused(site.Post("dashboard/bieu_do_tien_do_tiem_chung_duoi_1_tuoi", new { tu_ngay = "01/12/2022", den_ngay = "31/01/2023", cap = 2, dia_ban_id = "T" + site.Name }), NiisResources.ERROR_NGAY_BAT_DAU_VA_NGAY_CUOI_PHAI_TRONG_CUNG_MOT_NAM);
        refused(site.Post("dashboard/bieudo_tc_khangnguyen", new { tu_ngay = "01/06/2023", den_ngay = "30/06/2023", khang_nguyen_id = 1, cap = 2, dia_ban_id = "T" + site.Name + "x" }), NiisResources.ERROR_SERVER);
    }
}

/*
 * Checks the nutrition endpoints and the z-score arithmetic behind them. The HTTP test writes
 * reference rows and measurements straight into Oracle through Exec, then reads them back through
 * a JobSite and compares scores, status texts and order. The last test calls NiisDinhDuongBusiness
 * directly to pin down the formula within ±3 SD and its linear extension past it. ChiSo replaces
 * whatever row its sex, kind and month already had, so reruns on the same database see only the
 * values set here.
 */
using System;
using System.Linq;
using System.Net;
using Business.Business.NiisBusiness;
using Business.CommonBusiness.NiisBO;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// DinhDuongController over HTTP against the started site (scripts/start.sh), with a subject, its
// measurements and the reference rows of its age month inserted first.
public class DinhDuongJobsTests
{
    /// <summary>
    /// Values become parameters p0, p1, … in argument order, so they must follow the order of the
    /// :a, :b, … placeholders in the SQL, whatever those are named.
    /// </summary>
    private static void Exec(string sql, params object[] values)
    {
        using (var db = new Entities())
            db.Database.ExecuteSqlCommand(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray());
    }

    /// <summary>The reference row of a sex, kind (1 height, 2 weight) and month, in place of any the table held.</summary>
    private static void ChiSo(short gioiTinh, short loai, short thang, decimal l, decimal m, decimal s)
    {
        // Deleting first leaves exactly one row for the key, so the endpoint can only score
        // against the L, M and S given here.
        Exec("DELETE FROM CHI_SO_DINH_DUONG WHERE GIOI_TINH = :a AND LOAI_CHI_SO = :b AND THANG = :c", gioiTinh, loai, thang);
        // The bands are laid out around m: MEDIAN = M, LOW_k = M − k and HIGH_k = M + k, so m 8.25
        // gives HIGH_3 11.25, as ZScore_GivesTheReferenceTable checks.
        Exec("INSERT INTO CHI_SO_DINH_DUONG (GIOI_TINH, LOAI_CHI_SO, THANG, MEDIAN, LOW_1, LOW_2, LOW_3, HIGH_1, HIGH_2, HIGH_3, L, M, S) VALUES (:a, :b, :c, :d, :e, :f, :g, :h, :i, :j, :k, :l, :m)",
            gioiTinh, loai, thang, m, m - 1, m - 2, m - 3, m + 1, m + 2, m + 3, l, m, s);
    }

    /// <summary>
    /// By the tests' own figures, DON_VI_CAN_NANG 1 takes grams (8800 reads back as 8.8) and 2
    /// takes kilograms, and DON_VI_CHIEU_CAO 2 takes metres; IS_ACTIVE 0 is a live row, and 1 is
    /// left out of the history.
    /// </summary>
    private static void SoDo(long doiTuongId, DateTime ngayDo, decimal canNang, short donViCanNang, decimal chieuCao, short isActive = 0, short donViChieuCao = 1)
    {
        Exec(@"INSERT INTO SO_DO_CO_THE (DOI_TUONG_ID, NGAY_DO, CAN_NANG, DON_VI_CAN_NANG, CHIEU_CAO, DON_VI_CHIEU_CAO, BU_SUA_ME, UONG_VITAMIN_A, IS_ACTIVE)
            VALUES (:a, :b, :c, :d, :e, :f, 1, 0, :g)", doiTuongId, ngayDo, canNang, donViCanNang, chieuCao, donViChieuCao, isActive);
    }

    [Fact]
    public void LichSuDinhDuong_ScoresEachActiveMeasurementAgainstItsAgeMonth()
    {
        var site = JobSite.Create(new[] { "dinh_duong/{ma_doi_tuong}" });
        var ngaySinh = DateTime.Today.AddYears(-1);
        var id = LichSuTiemJobsTests.DoiTuong(site, "DD" + site.Name, ngaySinh, gioiTinh: 2);
        // With L = 1 the score is (X/M − 1)/S: height 72.6 against M 66 and S 0.04 gives 0.1/0.04
        // = 2.5, and weight 6 kg against M 8 and S 0.1 gives −0.25/0.1 = −2.5; 8.8 kg gives +1 and
        // 66 cm gives 0.
        ChiSo(2, 1, 6, 1, 66, 0.04m);
        ChiSo(2, 2, 6, 1, 8, 0.1m);
        SoDo(id, ngaySinh.AddDays(180), 8800, 1, 66);      // 8.8 kg at month 6: weight +1, height 0
        SoDo(id, ngaySinh.AddDays(185), 6, 2, 72.6m);      // month 6 too: weight -2.5, height +2.5
        SoDo(id, ngaySinh.AddDays(30), 4, 2, 50, isActive: 1);
        SoDo(id, ngaySinh.AddDays(3), 3, 2, 49);           // month 0: no reference row

        var r = site.Get("dinh_duong/DD" + site.Name);
        Assert.Equal(100, r.Code);
        // Three rows: the IS_ACTIVE 1 measurement at day 30 is dropped, while the month-0 one
        // stays even though no reference row matches it.
        Assert.Equal(3, r.Data.Count());
        // Newest first: day 185 comes before day 180 and day 3.
        Assert.Equal(-2.5, (double)r.Data[0]["wfascore"], 6);
        Assert.Equal(2.5, (double)r.Data[0]["hfascore"], 6);
        Assert.Equal("SDD thể nhẹ cân", (string)r.Data[0]["wfastatus"]);
        Assert.Equal("Dài/Cao hơn bình thường", (string)r.Data[0]["hfastatus"]);
        var sau = r.Data[1];
        Assert.Equal(ngaySinh.AddDays(180).ToString("dd/MM/yyyy"), (string)sau["ngay_do"]);
        Assert.Equal(8.8, (double)sau["can_nang"], 6);
        Assert.Equal(1.0, (double)sau["wfascore"], 6);
        Assert.Equal(0.0, (double)sau["hfascore"], 6);
        Assert.Equal("Cân nặng bình thường", (string)sau["wfastatus"]);
        Assert.Equal("Chiều dài/cao bình thường", (string)sau["hfastatus"]);
        Assert.Equal(1, (int)sau["bu_sua_me"]);
        Assert.Equal(ngaySinh.AddDays(3).ToString("dd/MM/yyyy"), (string)r.Data[2]["ngay_do"]);

        // 0.726 m in unit 2 must score like 72.6 cm; at day 186 it becomes the newest row, so it
        // is Data[0].
        SoDo(id, ngaySinh.AddDays(186), 6, 2, 0.726m, donViChieuCao: 2);   // the same height in metres
        Assert.Equal(2.5, (double)site.Get("dinh_duong/DD" + site.Name).Data[0]["hfascore"], 6);

        // An unknown subject code comes back as an HTTP 500 status rather than as a coded reply.
        Assert.Equal(HttpStatusCode.InternalServerError, site.Get("dinh_duong/khong" + site.Name).Status);
    }

    [Fact]
    public void ZScore_GivesTheReferenceTable()
    {
        var site = JobSite.Create(new[] { "dinh_duong/z_score" });
        ChiSo(1, 2, 7, -0.5m, 8.25m, 0.11m);
        var r = site.Get("dinh_duong/z_score");
        Assert.Equal(100, r.Code);
        // Other rows may already sit in the table, so the one written above is picked out by its
        // key.
        var row = r.Data.Single(x => (int)x["gioi_tinh"] == 1 && (int)x["loai_chi_so"] == 2 && (int)x["thang"] == 7);
        Assert.Equal(8.25m, (decimal)row["m"]);
        Assert.Equal(-0.5m, (decimal)row["l"]);
        Assert.Equal(0.11m, (decimal)row["s"]);
        Assert.Equal(11.25m, (decimal)row["high_3"]);
    }

    [Fact]
    public void ZScores_FollowTheLmsCurveWithin3Sd_AndGoOnLinearlyBeyond()
    {
        var b = new NiisDinhDuongBusiness();
        Func<double, double> wfa = x => b.TinhChiSoCanNangTheoTuoi(new ChiSoDinhDuongBO { CanNang = x, Lwfa = 0.5, Mwfa = 10, Swfa = 0.1 });
        // L 0.5, M 10 and S 0.1 put the −3, −2, +2 and +3 SD values at 10·(1+kLS)^2 = 7.225, 8.1,
        // 12.1 and 13.225; 12.1 scores exactly 2, 14 scores about 3.689, and 6 scores −3 −
        // 1.225/0.875 = −4.4.
        Func<double, double> hfa = x => b.TinhChiSoChieuCaoTheoTuoi(new ChiSoDinhDuongBO { ChieuCao = x, Lhfa = 0.5, Mhfa = 10, Shfa = 0.1 });
        // within: ((X/M)^L - 1)/(L*S)
        Assert.Equal((Math.Sqrt(1.21) - 1) / 0.05, wfa(12.1), 9);
        // Both kinds get the same L, M and S, so equal results show that weight-for-age and
        // height-for-age share one formula.
        Assert.Equal(hfa(12.1), wfa(12.1), 9);
        // beyond +3: the +3 SD value M*(1+3LS)^(1/L) = 13.225, one SD more per (13.225 - 12.1) of value
        Assert.Equal(3 + (14 - 13.225) / (13.225 - 12.1), wfa(14), 9);
        // below -3: the -3 SD value 7.225, one SD less per (8.1 - 7.225)
        Assert.Equal(-3 + (6 - 7.225) / (8.1 - 7.225), hfa(6), 9);
    }
}

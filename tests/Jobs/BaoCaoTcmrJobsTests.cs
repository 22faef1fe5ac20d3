/*
 * Calls the TCMR report routes over HTTP with a user granted each route. Since the counters are
 * random, it checks only what is fixed: which provinces or items are listed, in what order, and
 * that counters stay in range.
 */
using System.Linq;
using Model.TCMR;
using Xunit;

// BaoCaoTcmrController over HTTP against the started site (scripts/start.sh), for a JobSite user
// granted the report routes. The reports list the live provinces (TCTE02, TCTE03) and the live
// expanded-programme items (TCMR = 1, in STT_TCMR order); their counters are drawn at random by
// the report classes.
public class BaoCaoTcmrJobsTests
{
    /// <summary>
    /// The three reports share this query string: every area filter is 0 and the dates cover the
    /// whole of 2023. The vaccine report renames loai_co_so to cap.
    /// </summary>
    private const string Loc = "loai_co_so=0&vung_mien_id=0&tinh_id=0&huyen_id=0&co_so_id=0&tu_ngay=01/01/2023&toi_ngay=31/12/2023&loai_so_lieu=1";

    private static JobSite Site(string route)
    {
        var site = JobSite.Create(new[] { route });
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            // Adds a retired province named Tinh cu plus the site name. Report rows are matched by
            // a name ending in site.Name, so Single shows that the retired one is left out.
            JobSite.Insert(db, "INSERT INTO TINH (MATINH, TENTINH, IS_ACTIVE) VALUES (:a, :b, 1)", site.Name, "Tinh cu " + site.Name);
        }
        return site;
    }

    [Fact]
    public void Tcte02_GivesARowPerLiveProvince()
    {
        var site = Site("bao_cao/tcmr/tcte02");
        var r = site.Get("bao_cao/tcmr/tcte02?" + Loc);
        Assert.Equal(100, r.Code);
        var dong = Assert.Single(r.Data["so_lieu"], x => ((string)x["ten_dia_phuong"]).EndsWith(site.Name));
        Assert.Equal("Tinh " + site.Name, (string)dong["ten_dia_phuong"]);
        // Counters are random, so only their range is checked.
        Assert.InRange((int)dong["so_tre_duoi_1_tuoi"], 0, 9999);
    }

    [Fact]
    public void Tcte03_GivesARowPerLiveProvince()
    {
        var site = Site("bao_cao/tcmr/tcte03");
        var r = site.Get("bao_cao/tcmr/tcte03?" + Loc);
        Assert.Equal(100, r.Code);
        var dong = Assert.Single(r.Data["so_lieu"], x => ((string)x["ten_dia_phuong"]).EndsWith(site.Name));
        Assert.Equal("Tinh " + site.Name, (string)dong["ten_dia_phuong"]);
        Assert.InRange((int)dong["so_tre_18_thang"], 0, 9999);
    }

    [Fact]
    public void TinhHinhSuDungVacxin_ListsTheLiveProgrammeItemsInTheirOrder()
    {
        var site = JobSite.Create(new[] { "bao_cao/tcmr/tinh_hinh_su_dung_vacxin" });
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            // B and A are live programme items with STT_TCMR 2 and 1, C is outside the programme
            // and D is retired. Only A and then B should appear.
            foreach (var (ten, tcmr, active, stt) in new[] { ("B", 1, 0, 2), ("A", 1, 0, 1), ("C", 0, 0, 0), ("D", 1, 1, 0) })
                JobSite.Insert(db, "INSERT INTO VAT_TU (LOAI_VAT_TU_ID, TEN_VAT_TU, IS_ACTIVE, TCMR, STT_TCMR) VALUES (1, :a, :b, :c, :d)", ten + " " + site.Name, active, tcmr, stt);
        }
        var r = site.Get("bao_cao/tcmr/tinh_hinh_su_dung_vacxin?" + Loc.Replace("loai_co_so", "cap"));
        Assert.Equal(100, r.Code);
        Assert.Equal(new[] { "A " + site.Name, "B " + site.Name }, r.Data.Select(x => (string)x["ten_vat_tu"]).Where(x => x.EndsWith(site.Name)));
        Assert.All(r.Data, x => Assert.Equal("N/A", (string)x["ghi_chu"]));
    }
}

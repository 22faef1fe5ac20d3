/*
 * Checks the catalog routes, the staff list and the facility lookup over HTTP. Each test adds its
 * own rows named after its JobSite so they can be told apart in shared catalogs. IS_ACTIVE 0 marks
 * a live row and 1 a retired one, and most tests check that only live rows come back. Lists are
 * matched by id or by a name carrying site.Name, since other runs leave their rows in the same
 * tables.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using NiisApiGateway.Resources;
using Xunit;

// DanhMucController, DanTocController, CanBoController and CoSoTiemChungController over HTTP
// against the started site (scripts/start.sh), with the rows of JobSite and their own rows.
public class CatalogJobsTests
{
    /// <summary>
    /// Opens the connection before handing it to JobSite.Insert, and returns the id that Insert
    /// reports for the new row.
    /// </summary>
    private static long Row(string sql, params object[] values)
    {
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            return JobSite.Insert(db, sql, values);
        }
    }

    /// <summary>
    /// Fails the test unless the route answers code 100, then treats Data as an array.
    /// </summary>
    private static JArray List(JobSite site, string route)
    {
        var r = site.Get(route);
        Assert.Equal(100, r.Code);
        return (JArray)r.Data;
    }

    /// <summary>
    /// Takes one field from each element so the tests can check that retired names are absent.
    /// </summary>
    private static List<string> Names(JToken list, string field)
    {
        return list.Select(x => (string)x[field]).ToList();
    }

    [Fact]
    public void DanhSachTinhHuyenXa_GivesTheWholeAdministrativeTree()
    {
        var site = JobSite.Create(new[] { "don_vi_hanh_chinh/tinh_huyen_xa" });
        var r = site.Get("don_vi_hanh_chinh/tinh_huyen_xa");
        Assert.Equal(100, r.Code);
        // The tree comes back as three flat lists linked by ids; here the site's district must
        // point at its province through tinh_id.
        Assert.Equal("Tinh " + site.Name, (string)r.Data["danhSachTinh"].Single(t => (int)t["tinh_id"] == site.TinhId)["ten_tinh"]);
        Assert.Equal(site.TinhId, (int)r.Data["danhSachHuyen"].Single(h => (int)h["huyen_id"] == site.HuyenId)["tinh_id"]);
        Assert.Equal("Xa " + site.Name, (string)r.Data["danhSachXa"].Single(x => (int)x["xa_id"] == site.XaId)["ten_xa"]);
    }

    [Fact]
    public void DanhSachThonAp_GivesTheCommunesLiveHamlets()
    {
        var site = JobSite.Create(new[] { "don_vi_hanh_chinh/thon_ap" });
        var id = Row("INSERT INTO THON_AP (TEN_THON_AP, XA_ID, IS_ACTIVE) VALUES (:a, :b, 0)", "Thon " + site.Name, site.XaId);
        // Adds a retired hamlet in the same commune, so Single below proves that only the live one
        // is listed.
        Row("INSERT INTO THON_AP (TEN_THON_AP, XA_ID, IS_ACTIVE) VALUES (:a, :b, 1)", "Thon cu " + site.Name, site.XaId);
        var thon = List(site, "don_vi_hanh_chinh/thon_ap?xa_id=" + site.XaId).Single();
        Assert.Equal(id, (long)thon["thon_ap_id"]);
        Assert.Equal("Thon " + site.Name, (string)thon["ten_thon_ap"]);
    }

    [Fact]
    public void PhanUngSauTiem_GivesTheReactionTree_WithoutAGrant()
    {
        // No grant is given, so this route is open to any signed-in user.
        var site = JobSite.Create(new string[0]);
        var cha = Row("INSERT INTO PHAN_UNG_SAU_TIEM (MO_TA, IS_ACTIVE) VALUES (:a, 0)", "Sot " + site.Name);
        // The child is found by its description and must point at the parent's id.
        Row("INSERT INTO PHAN_UNG_SAU_TIEM (MO_TA, PHAN_UNG_CHA_ID, IS_ACTIVE) VALUES (:a, :b, 0)", "Sot cao " + site.Name, cha);
        var con = List(site, "phan_ung_sau_tiem").Single(p => (string)p["ten_phan_ung"] == "Sot cao " + site.Name);
        Assert.Equal(cha, (long)con["phan_ung_cha_id"]);
    }

    [Fact]
    public void DanhMucVacxin_GivesLiveVaccinesWithTheirPlainNames()
    {
        var site = JobSite.Create(new[] { "vacxin" });
        var id = Row("INSERT INTO VACXIN_2 (TEN_VACXIN, KHANG_NGUYEN, TCMR, IS_ACTIVE) VALUES (:a, 'VGB', 1, 0)", "Viêm gan B " + site.Name);
        var vacxin = List(site, "vacxin").Single(v => (long)v["vacxin_id"] == id);
        // The plain name is the lower-cased name without diacritics, so Viêm gan B becomes viem
        // gan b.
        Assert.Equal("viem gan b " + site.Name, (string)vacxin["ten_khong_dau"]);
        Assert.Equal("VGB", (string)vacxin["khang_nguyen"]);
        Assert.Equal(1, (int)vacxin["tcmr"]);
    }

    /// <summary>Antigen ids the basic-dose list is limited to (their rows are made when missing).</summary>
    private static string KhangNguyenCoBan(int id)
    {
        // Inserts only when the id is missing, so runs reuse antigens 291 and 8, and the returned
        // name may come from an earlier run. The id is passed twice, for :a and :c, because values
        // are bound by order.
        Row("INSERT INTO KHANGNGUYEN (KHANGNGUYEN_ID, TENKHANGNGUYEN, THU_TU_HIEN_THI, IS_ACTIVE) SELECT :a, :b, 1, 0 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM KHANGNGUYEN WHERE KHANGNGUYEN_ID = :c)", id, "Khang nguyen " + id, id);
        using (var db = new Entities())
            return db.KHANGNGUYEN.Single(k => k.KHANGNGUYEN_ID == id).TENKHANGNGUYEN;
    }

    private static void PhacDo(int khangNguyenId, params int[] lanTiem)
    {
        foreach (var lan in lanTiem)
            Row("INSERT INTO PHAC_DO_KHANG_NGUYEN (PHAC_DO_ID, KHANG_NGUYEN_ID, LAN_TIEM, IS_ACTIVE) SELECT COALESCE(MAX(PHAC_DO_ID), 0) + 1, :a, :b, 0 FROM PHAC_DO_KHANG_NGUYEN", khangNguyenId, lan);
    }

    [Fact]
    public void DanhSachMuiKhangNguyenCoBan_NamesEachDoseOfTheBasicAntigens()
    {
        var site = JobSite.Create(new[] { "khang_nguyen/mui_co_ban" });
        var ten = KhangNguyenCoBan(291);
        PhacDo(291, 0, 1);
        // The result is filtered to antigen 291 because the list spans every antigen.
        var ds = List(site, "khang_nguyen/mui_co_ban").Where(k => (int)k["KhangNguyenID"] == 291).ToList();
        // Dose 0 of 291 is named VGBSS, while dose 1 is the antigen's name followed by its dose
        // number.
        Assert.Equal("VGBSS", (string)ds.Single(k => (int)k["LanTiem"] == 0)["TenKhangNguyen"]);
        Assert.Equal(ten + " 1", (string)ds.Single(k => (int)k["LanTiem"] == 1)["TenKhangNguyen"]);
    }

    [Fact]
    public void DanhSachMuiKhangNguyenCoBan_KeepsDosesZeroToThreeOfTheListedAntigens_ButTheSecondOfAntigen8()
    {
        var site = JobSite.Create(new[] { "khang_nguyen/mui_co_ban" });
        KhangNguyenCoBan(291);
        KhangNguyenCoBan(8);
        // Antigen 291 gets doses 2 to 4 and antigen 8 gets doses 1 and 2; a new antigen outside
        // the list gets dose 1.
        PhacDo(291, 2, 3, 4);
        PhacDo(8, 1, 2);
        var khac = (int)Row("INSERT INTO KHANGNGUYEN (TENKHANGNGUYEN, IS_ACTIVE) VALUES (:a, 0)", "KN " + site.Name);
        PhacDo(khac, 1);
        var ds = List(site, "khang_nguyen/mui_co_ban").Select(k => (int)k["KhangNguyenID"] + "/" + (int)k["LanTiem"]).ToList();
        // Rows for antigen 291 dose 2 pile up across runs, so a count of 1 shows that each antigen
        // and dose appears once.
        Assert.Equal(1, ds.Count(k => k == "291/2"));
        Assert.Contains("291/3", ds);
        Assert.Contains("8/1", ds);
        // Dose 4 is past the kept range of 0 to 3, dose 2 of antigen 8 is left out of that range,
        // and the new antigen is not in the list at all.
        Assert.DoesNotContain("291/4", ds);
        Assert.DoesNotContain("8/2", ds);
        Assert.DoesNotContain(khac + "/1", ds);
    }

    [Fact]
    public void DanhMucKhangNguyen_GivesLiveAntigens()
    {
        var site = JobSite.Create(new[] { "khang_nguyen" });
        var id = Row("INSERT INTO KHANGNGUYEN (TENKHANGNGUYEN, IS_ACTIVE) VALUES (:a, 0)", "KN " + site.Name);
        Assert.Equal("KN " + site.Name, (string)List(site, "khang_nguyen").Single(k => (long)k["khang_nguyen_id"] == id)["ten_khang_nguyen"]);
    }

    [Fact]
    public void DanhMucChucVuAndTrinhDoChuyenMon_GiveLiveTitles_WithoutAGrant()
    {
        // No grant is given, as with the reaction tree.
        var site = JobSite.Create(new string[0]);
        var cv = Row("INSERT INTO CHUC_VU (TEN_CHUC_VU, IS_ACTIVE) VALUES (:a, 0)", "Truong tram " + site.Name);
        var td = Row("INSERT INTO TRINH_DO_CHUYEN_MON (TEN_TRINH_DO, IS_ACTIVE) VALUES (:a, 0)", "Bac si " + site.Name);
        Assert.Equal("Truong tram " + site.Name, (string)List(site, "chuc_vu").Single(c => (long)c["chuc_vu_id"] == cv)["ten_chuc_vu"]);
        Assert.Equal("Bac si " + site.Name, (string)List(site, "trinh_do_chuyen_mon").Single(c => (long)c["trinh_do_chuyen_mon_id"] == td)["ten_trinh_do"]);
    }

    [Fact]
    public void DanhSachDanToc_GivesLiveEthnicGroups()
    {
        var site = JobSite.Create(new[] { "dan_toc" });
        var id = Row("INSERT INTO DAN_TOC (TEN_DAN_TOC, TEN_GOI_KHAC, IS_ACTIVE) VALUES (:a, :b, 0)", "Dan toc " + site.Name, "Goi khac " + site.Name);
        var danToc = List(site, "dan_toc").Single(d => (long)d["dan_toc_id"] == id);
        Assert.Equal("Dan toc " + site.Name, (string)danToc["ten_dan_toc"]);
        Assert.Equal("Goi khac " + site.Name, (string)danToc["ten_goi_khac"]);
    }

    [Fact]
    public void Catalogs_LeaveOutRetiredRows()
    {
        // All retired rows share one name, so a single DoesNotContain per catalog covers them.
        var site = JobSite.Create();
        var cu = "cu " + site.Name;
        Row("INSERT INTO TINH (MATINH, TENTINH, IS_ACTIVE) VALUES (:a, :b, 1)", cu, cu);
        // The retired district and commune hang under the site's live province and district, so
        // only their own flag can keep them out.
        Row("INSERT INTO HUYEN (MAHUYEN, TINH_ID, TENHUYEN, IS_ACTIVE) VALUES (:a, :b, :c, 1)", cu, site.TinhId, cu);
        Row("INSERT INTO XA (MAXA, HUYEN_ID, TENXA, IS_ACTIVE) VALUES (:a, :b, :c, 1)", cu, site.HuyenId, cu);
        Row("INSERT INTO PHAN_UNG_SAU_TIEM (MO_TA, IS_ACTIVE) VALUES (:a, 1)", cu);
        Row("INSERT INTO VACXIN_2 (TEN_VACXIN, IS_ACTIVE) VALUES (:a, 1)", cu);
        Row("INSERT INTO KHANGNGUYEN (TENKHANGNGUYEN, IS_ACTIVE) VALUES (:a, 1)", cu);
        Row("INSERT INTO CHUC_VU (TEN_CHUC_VU, IS_ACTIVE) VALUES (:a, 1)", cu);
        Row("INSERT INTO TRINH_DO_CHUYEN_MON (TEN_TRINH_DO, IS_ACTIVE) VALUES (:a, 1)", cu);
        Row("INSERT INTO DAN_TOC (TEN_DAN_TOC, IS_ACTIVE) VALUES (:a, 1)", cu);
        var tree = site.Get("don_vi_hanh_chinh/tinh_huyen_xa").Data;
        Assert.DoesNotContain(cu, Names(tree["danhSachTinh"], "ten_tinh"));
        Assert.DoesNotContain(cu, Names(tree["danhSachHuyen"], "ten_huyen"));
        Assert.DoesNotContain(cu, Names(tree["danhSachXa"], "ten_xa"));
        Assert.DoesNotContain(cu, Names(List(site, "phan_ung_sau_tiem"), "ten_phan_ung"));
        Assert.DoesNotContain(cu, Names(List(site, "vacxin"), "ten_vacxin"));
        Assert.DoesNotContain(cu, Names(List(site, "khang_nguyen"), "ten_khang_nguyen"));
        Assert.DoesNotContain(cu, Names(List(site, "chuc_vu"), "ten_chuc_vu"));
        Assert.DoesNotContain(cu, Names(List(site, "trinh_do_chuyen_mon"), "ten_trinh_do"));
        Assert.DoesNotContain(cu, Names(List(site, "dan_toc"), "ten_dan_toc"));
    }

    [Fact]
    public void DanhSachCanBo_GivesTheFacilitysStaffWithTitleAndQualification()
    {
        var site = JobSite.Create(new[] { "can_bo" });
        var cv = Row("INSERT INTO CHUC_VU (TEN_CHUC_VU, IS_ACTIVE) VALUES (:a, 0)", "Truong tram " + site.Name);
        var td = Row("INSERT INTO TRINH_DO_CHUYEN_MON (TEN_TRINH_DO, IS_ACTIVE) VALUES (:a, 0)", "Bac si " + site.Name);
        var id = Row("INSERT INTO CAN_BO (TEN_CAN_BO, CO_SO_ID, CHUC_VU, TRINH_DO_CHUYEN_MON_ID, GHI_CHU, IS_ACTIVE) VALUES (:a, :b, :c, :d, 'ghi chu', 0)", "Can bo " + site.Name, site.CoSoId, cv, td);
        // The facility is new, so its single staff member is the row just added.
        var canBo = List(site, "can_bo").Single();
        Assert.Equal(id, (long)canBo["can_bo_id"]);
        Assert.Equal("Can bo " + site.Name, (string)canBo["ho_ten"]);
        Assert.Equal("Truong tram " + site.Name, (string)canBo["ten_chuc_vu"]);
        // trinh_do holds the qualification id and ten_trinh_do holds its name.
        Assert.Equal(td, (long)canBo["trinh_do"]);
        Assert.Equal("Bac si " + site.Name, (string)canBo["ten_trinh_do"]);
        Assert.Equal("ghi chu", (string)canBo["ghi_chu"]);
    }

    [Fact]
    public void DanhSachCanBo_KeepsLiveStaffOfTheTokensFacilityOnly_EvenWithARetiredTitle()
    {
        var site = JobSite.Create(new[] { "can_bo" });
        var other = JobSite.New(new string[0]);
        // With a retired title, the staff member is still listed with the title id, but the title
        // name comes back null.
        var cv = Row("INSERT INTO CHUC_VU (TEN_CHUC_VU, IS_ACTIVE) VALUES ('cu', 1)");
        var id = Row("INSERT INTO CAN_BO (TEN_CAN_BO, CO_SO_ID, CHUC_VU, IS_ACTIVE) VALUES ('A', :a, :b, 0)", site.CoSoId, cv);
        // B is retired and C belongs to another facility, so neither may show up.
        Row("INSERT INTO CAN_BO (TEN_CAN_BO, CO_SO_ID, IS_ACTIVE) VALUES ('B', :a, 1)", site.CoSoId);
        Row("INSERT INTO CAN_BO (TEN_CAN_BO, CO_SO_ID, IS_ACTIVE) VALUES ('C', :a, 0)", other.CoSoId);
        var canBo = List(site, "can_bo").Single();
        Assert.Equal(id, (long)canBo["can_bo_id"]);
        Assert.Equal(cv, (long)canBo["chuc_vu"]);
        Assert.Null((string)canBo["ten_chuc_vu"]);
    }

    [Fact]
    public void XemChiTietCoSo_GivesTheFacilityWithItsArea()
    {
        // The hinhThuc and phanLoai passed to Create come back as cap_co_so 3 and loai_co_so 2.
        var site = JobSite.Create(new[] { "co_so_tiem_chung/{co_so_id}" }, hinhThuc: 3, phanLoai: 2);
        var r = site.Get("co_so_tiem_chung/" + site.CoSoId);
        Assert.Equal(100, r.Code);
        Assert.Equal("Co so " + site.Name, (string)r.Data["ten_co_so"]);
        Assert.Equal(3, (int)r.Data["cap_co_so"]);
        Assert.Equal(2, (int)r.Data["loai_co_so"]);
        Assert.Equal(site.HuyenId, (int)r.Data["huyen_id"]);
        Assert.Equal("Tinh " + site.Name, (string)r.Data["ten_tinh"]);
        Assert.Equal("Huyen " + site.Name, (string)r.Data["ten_huyen"]);
        Assert.Equal("Xa " + site.Name, (string)r.Data["ten_xa"]);
    }

    [Fact]
    public void XemChiTietCoSo_RefusesUnknownAndDeletedFacilities()
    {
        var site = JobSite.Create(new[] { "co_so_tiem_chung/{co_so_id}" });
        var deleted = JobSite.New(new string[0]);
        // IS_ACTIVE = 1 marks this facility deleted; it and the missing id -1 must get the same
        // refusal.
        Row("UPDATE COSOTIEMCHUNG SET IS_ACTIVE = 1 WHERE COSO_ID = :a", deleted.CoSoId);
        foreach (var id in new[] { deleted.CoSoId, -1 })
        {
            var r = site.Get("co_so_tiem_chung/" + id);
            Assert.Equal(500, r.Code);
            Assert.Equal(NiisResources.FACILITY_THE_HEALTH_FACILITY_IS_DELETED_OR_DOES_NOT_EXIST, (string)r.Json["message"]);
        }
    }

    [Fact]
    public void TimKiemCoSo_FindsFacilitiesByNameInAnyCase_WithoutAToken()
    {
        var site = JobSite.New(new string[0]);
        // No token is sent and the keyword is upper-cased. The name belongs only to this site, so
        // exactly one match is counted.
        var r = JobSite.Send(HttpMethod.Get, "co_so_tiem_chung/tim_kiem?keyword=" + site.Name.ToUpper() + "&page_size=10&page_number=1", null, null);
        Assert.Equal(100, r.Code);
        Assert.Equal(1, (int)r.Data["total_items"]);
        var coSo = r.Data["data_list"].Single();
        Assert.Equal(site.CoSoId, (int)coSo["co_so_id"]);
        Assert.Equal("Dia chi " + site.Name, (string)coSo["dia_chi"]);
        Assert.Equal("Xa " + site.Name, (string)coSo["ten_xa"]);
    }

    [Fact]
    public void TimKiemCoSo_PagesByName_AndCountsEveryMatch()
    {
        var site = JobSite.Create(new[] { "co_so_tiem_chung/tim_kiem" });
        // b is live and c is retired, and both names contain the site's name.
        var b = Row("INSERT INTO COSOTIEMCHUNG (TENCOSO, PHANLOAI, HINHTHUC, IS_ACTIVE) VALUES (:a, 1, 4, 0)", "Co so " + site.Name + " b");
        Row("INSERT INTO COSOTIEMCHUNG (TENCOSO, PHANLOAI, HINHTHUC, IS_ACTIVE) VALUES (:a, 1, 4, 1)", "Co so " + site.Name + " c");
        // Page 2 of size 1 holds the second live match, b, after the site's own facility.
        // total_items counts both matches, not just the page.
        var r = site.Get("co_so_tiem_chung/tim_kiem?keyword=" + site.Name + "&page_size=1&page_number=2");
        Assert.Equal(2, (int)r.Data["total_items"]);
        Assert.Equal(b, (long)r.Data["data_list"].Single()["co_so_id"]);
    }

    [Fact]
    public void TimKiemCoSoNangCao_FiltersByKeywordAndFacilityType()
    {
        var site = JobSite.Create(new[] { "co_so_tiem_chung/tim_kiem" }, phanLoai: 2);
        // The keyword is padded with spaces and upper-cased, so it must be trimmed and matched
        // without regard to case. loai_co_so 2 is the site's type, -1 takes any type and 1 matches
        // nothing here.
        System.Func<int, JobSite.Reply> tim = loai => site.Post("co_so_tiem_chung/tim_kiem", new { tu_khoa = " " + site.Name.ToUpper() + " ", loai_co_so = loai, page_size = 5, page_number = 1 });
        var r = tim(2);
        Assert.Equal(100, r.Code);
        Assert.Equal(1, (int)r.Data["total_items"]);
        var coSo = r.Data["data_list"].Single();
        // This search answers with upper-case field names, unlike the GET search.
        Assert.Equal(site.CoSoId, (int)coSo["CO_SO_ID"]);
        Assert.Equal(site.Email, (string)coSo["EMAIL"]);
        Assert.Equal("Tinh " + site.Name, (string)coSo["TEN_TINH"]);
        Assert.Equal(1, (int)tim(-1).Data["total_items"]);
        Assert.Empty(tim(1).Data["data_list"]);
    }
}

/*
 * Reads an agent's customer profile and its attached documents through the BCCS routes, using the
 * account name as the lookup key. Each test builds an agent for its own JobSite with Tcdv and
 * DinhKem. The file test also writes a real file under the folder the settings name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Configuration;
using Xunit;

// BccsQlhsTcdvController over HTTP against the started site: an agent's customer profile and its
// attached documents, read from the folder the site's settings name.
public class BccsJobsTests
{
    /// <summary>
    /// Both routes are granted to the test user; the braces are route templates, not URLs.
    /// </summary>
    private static readonly string[] Routes = { "api/qlhs_tcdv/khach_hang/{tk_tcqg}", "api/qlhs_tcdv/khach_hang/{tk_tcqg}/dinh_kem/{id}" };

    /// <summary>
    /// Inserts a document row and links it to the agent with a document type. It returns the
    /// document id, which the profile lists and the download route takes.
    /// </summary>
    private static long DinhKem(long daiLy, string ten, string duongDan, int loai)
    {
        var id = Tcdv.Insert("INSERT INTO TAI_LIEU_DINH_KEM (TEN_TAI_LIEU_GOC, DUONG_DAN, IS_ACTIVE) VALUES (:a, :b, 0)", ten, duongDan);
        Tcdv.Insert("INSERT INTO TCDV_DL_TL_DINH_KEM (DAI_LY_ID, TAI_LIEU_DINH_KEM_ID, LOAI_TAI_LIEU, IS_ACTIVE) VALUES (:a, :b, :c, 0)", daiLy, id, loai);
        return id;
    }

    [Fact]
    public void GetHskh_AnswersTheAgentsProfile_FromItsAccount()
    {
        var site = JobSite.Create(Routes);
        var quyMo = Tcdv.Insert("INSERT INTO TCDV_QUY_MO_PHAN_MEM (SO_MUI_TIEM_TOI_DA, IS_ACTIVE) VALUES (-2, 0)");
        var daiLy = Tcdv.DaiLy(site, 0, 0, quyMo);
        var goi = Tcdv.Insert(@"INSERT INTO TCDV_DICH_VU_PHAN_MEM (MA_DICH_VU, TEN_DICH_VU, PHI_DICH_VU, IS_ACTIVE, THOI_GIAN_SU_DUNG, DON_VI_THOI_GIAN, LOAI_DICH_VU, TCDV_QUY_MO_PHAN_MEM_ID)
            VALUES (:a, 'Goi phan mem', 1000, 0, 12, 2, 1, :b)", "PM" + site.Name, quyMo);
        // numbered from the sequences the program draws from
        var thueBao = Tcdv.Sql<long>("SELECT TCDV_THUE_BAO_PHAN_MEM_SEQ.NEXTVAL FROM DUAL");
        Tcdv.Exec("INSERT INTO TCDV_THUE_BAO_PHAN_MEM (TCDV_THUE_BAO_PHAN_MEM_ID, CO_SO_ID, DAI_LY_ID, IS_ACTIVE, TCDV_DICH_VU_PHAN_MEM_ID, HAN_SU_DUNG) VALUES (:a, :b, :c, 0, :d, :e)",
            thueBao, site.CoSoId, daiLy, goi, new DateTime(2031, 5, 4));
        Tcdv.Exec(@"INSERT INTO TCDV_DANG_KY_PHAN_MEM (TCDV_DANG_KY_PHAN_MEM_ID, CO_SO_ID, DAI_LY_ID, TCDV_THUE_BAO_PHAN_MEM_ID, NGAY_TAO, NGAY_BAT_DAU, IS_ACTIVE, MA_CONG_TAC_VIEN)
            VALUES (TCDV_DANG_KY_PHAN_MEM_SEQ.NEXTVAL, :a, :b, :c, :d, :e, 0, 'CTV9')", site.CoSoId, daiLy, thueBao, new DateTime(2030, 5, 4), new DateTime(2030, 5, 6));
        // Types 2 and 4 come back named Hợp đồng and CMT Người đại diện.
        var hopDong = DinhKem(daiLy, "hop_dong.pdf", "x", 2);
        var cmt = DinhKem(daiLy, "cmt.jpg", "y", 4);

        // This route's reply is read through Json, with capitalised Code and Data keys.
        var r = site.Get("api/qlhs_tcdv/khach_hang/" + site.UserName);
        Assert.Equal(100, (int)r.Json["Code"]);
        var hoSo = r.Json["Data"];
        Assert.Equal(("Co so " + site.Name, daiLy.ToString(), "Tinh " + site.Name, "Xa " + site.Name), ((string)hoSo["thong_tin_co_ban"]["ten_khach_hang"],
            (string)hoSo["thong_tin_co_ban"]["ma_khach_hang"], (string)hoSo["thong_tin_co_ban"]["ten_tinh"], (string)hoSo["thong_tin_co_ban"]["ten_xa"]));
        Assert.Equal("MST" + site.Name, (string)hoSo["ds_giay_to"].Single()["so_giay_to"]);
        Assert.Equal("Dai dien " + site.Name, (string)hoSo["nguoi_dai_dien"]["ho_ten"]);
        var thue = hoSo["thue_bao"];
        // Dates come back as dd/MM/yyyy: NGAY_TAO of 4 May 2030 is ngay_bat_dau, HAN_SU_DUNG of 4
        // May 2031 is ngay_ket_thuc, and NGAY_BAT_DAU of 6 May 2030 is ngay_tac_dong.
        Assert.Equal((site.UserName, "PM" + site.Name, "04/05/2030", "04/05/2031", "06/05/2030", "CTV9"), ((string)thue["tk_tcqg"], (string)thue["ma_goi_cuoc"],
            (string)thue["ngay_bat_dau"], (string)thue["ngay_ket_thuc"], (string)thue["ngay_tac_dong"], (string)thue["ma_ctv"]));
        // The list is sorted before comparing, so the order the API lists documents in does not
        // matter.
        Assert.Equal(new[] { hopDong + " Hợp đồng", cmt + " CMT Người đại diện" },
            hoSo["ds_ho_so_dinh_kem"].Select(x => (long)x["id"] + " " + (string)x["ten_ho_so"]).OrderBy(x => x));

        // An unknown account still answers Code 100, with Data null.
        r = site.Get("api/qlhs_tcdv/khach_hang/x" + site.UserName);
        Assert.Equal((100, true), ((int)r.Json["Code"], r.Json["Data"].Type == Newtonsoft.Json.Linq.JTokenType.Null));
    }

    [Fact]
    public void TaiDinhKem_SendsTheStoredFile_UnderItsOriginalName()
    {
        var site = JobSite.Create(Routes);
        var daiLy = Tcdv.DaiLy(site, 0, 0);
        // the site runs in the checkout root (scripts/start.sh), where the folder setting starts
        var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        // Files go into a folder named after the site, so tests do not share paths.
        var folder = Path.Combine(root, ConfigurationManager.AppSettings["TCDV_TAI_LIEU_DINH_KEM"], site.Name);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "hd.pdf"), "hop dong " + site.Name);
        // DUONG_DAN is stored relative to the settings folder, and the original name hop_dong.pdf
        // differs from the stored hd.pdf.
        var id = DinhKem(daiLy, "hop_dong.pdf", site.Name + "/hd.pdf", 2);

        // A plain HttpClient is used because the reply is the file itself, not the JSON envelope
        // that JobSite reads.
        var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", site.Token);
        var file = http.GetAsync(JobSite.Url + "/api/qlhs_tcdv/khach_hang/" + site.UserName + "/dinh_kem/" + id).Result;
        Assert.Equal(HttpStatusCode.OK, file.StatusCode);
        // The download is named after TEN_TAI_LIEU_GOC, not after the stored file.
        Assert.Equal("hop_dong.pdf", file.Content.Headers.ContentDisposition.FileName);
        Assert.Equal("hop dong " + site.Name, file.Content.ReadAsStringAsync().Result);
        // Appending 9 gives a different id that is not linked to this agent, and the request ends
        // in HTTP 500.
        Assert.Equal(HttpStatusCode.InternalServerError, http.GetAsync(JobSite.Url + "/api/qlhs_tcdv/khach_hang/" + site.UserName + "/dinh_kem/" + id + "9").Result.StatusCode);
    }
}

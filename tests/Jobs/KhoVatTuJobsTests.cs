/*
 * Tests KhoVatTuController over HTTP by inserting rows straight into the database through Entities
 * and then comparing the site's JSON replies, or the changed rows, against them. NewKho builds one
 * facility's warehouse, its settings and one vaccine. Lot, Phieu and Dong then add stock lots,
 * vouchers and voucher lines that refer to it. Each test builds its own facilities, so no test
 * depends on another's rows. A reply code of 100 is success, and Fails checks the code 500 and
 * message of a refused call.
 */
using System;
using System.Linq;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using NiisApiGateway.Resources;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// KhoVatTuController over HTTP against the started site (scripts/start.sh): the stock of a
// facility's warehouse (KHO_CHI_TIET lots), its receipts of allocations (GIAO_DICH type 2), the
// allocations issued to it (type 4) and its use issues (type 5), with the rows inserted first.
public class KhoVatTuJobsTests
{
    /// <summary>
    /// Every route these tests call; only the facility under test is created with it, while the
    /// other facilities come from JobSite.New with an empty array.
    /// </summary>
    private static readonly string[] Routes =
    {
        "kho_vat_tu/ton_kho", "kho_vat_tu/nhap_cap_phat/tim_kiem", "kho_vat_tu/xuat_su_dung/tim_kiem",
        "kho_vat_tu/xuat_cap_phat/tim_kiem", "kho_vat_tu/xuat_cap_phat/{phieu_xuat_cap_phat_id}",
        "kho_vat_tu/nhap_cap_phat/{phieu_nhap_cap_phat_id}", "kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}",
        "kho_vat_tu/nhap_cap_phat", "kho_vat_tu/xuat_su_dung", "kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}/cap_nhat",
        "kho_vat_tu/xuat_su_dung/{phieu_xuat_su_dung_id}/xoa", "kho_vat_tu/nhap_cap_phat/{phieu_nhap_cap_phat_id}/xoa",
    };

    /// <summary>A facility's warehouse (expiry warning 30 days, stock bounds 50..500) and one vaccine of one maker.</summary>
    private class Kho
    {
        /// <summary>
        /// The site whose facility (Site.CoSoId) owns the warehouse and whose Post and Get calls
        /// run as that facility.
        /// </summary>
        public JobSite Site;
        /// <summary>
        /// Ids of the inserted KHO, VAT_TU, NHA_SAN_XUAT and VACXIN_2 rows; Lot, Phieu and Dong
        /// copy them into the rows they add.
        /// </summary>
        public long KhoId, VatTuId, NsxId, VacxinId;
        /// <summary>
        /// Name of both the supply and the vaccine, "Vacxin " plus the site name; tests match
        /// ten_vat_tu, ten_vacxin and error messages against it.
        /// </summary>
        public string Ten;
    }

    /// <summary>
    /// Inserts one row and returns what JobSite.Insert returns, which every caller uses as the new
    /// row's id.
    /// </summary>
    private static long Ins(string sql, params object[] values)
    {
        using (var db = new Entities())
        {
            // The context's connection is opened before JobSite.Insert is given the context.
            db.Database.Connection.Open();
            return JobSite.Insert(db, sql, values);
        }
    }

    /// <summary>
    /// Runs a query and returns its first row, or default(T) when there are none (0 for decimal).
    /// </summary>
    private static T Sql<T>(string sql, params object[] values)
    {
        // The values become OracleParameters named p0, p1 and so on, whatever the :a, :b names in
        // the SQL say. They therefore bind by position, which is ODP.NET's default, so the order
        // of values must follow the order of placeholders.
        using (var db = new Entities())
            return db.Database.SqlQuery<T>(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray()).FirstOrDefault();
    }

    /// <summary>
    /// Current quantity of one stock lot, read back after a call to check how it moved the stock.
    /// </summary>
    private static decimal SoLuong(long khoChiTietId)
    {
        return Sql<decimal>("SELECT SO_LUONG FROM KHO_CHI_TIET WHERE KHO_CHI_TIET_ID = :a", khoChiTietId);
    }

    /// <summary>
    /// Each row takes the site's name, so the rows of different tests carry different codes and
    /// names.
    /// </summary>
    private static Kho NewKho(JobSite site)
    {
        var k = new Kho { Site = site, Ten = "Vacxin " + site.Name };
        k.KhoId = Ins("INSERT INTO KHO (MA_KHO, TEN_KHO, CO_SO_QUAN_LY, IS_ACTIVE) VALUES (:a, :b, :c, 0)", site.Name, "Kho " + site.Name, site.CoSoId);
        // Warehouse settings: a 30-day expiry warning and stock bounds 50 and 500. The tests'
        // expected tinh_trang_han_su_dung values and the 'under minimum' filter follow from these
        // numbers.
        Ins("INSERT INTO CAU_HINH_KHO (KHO_ID, HAN_SU_DUNG, MUC_TOI_THIEU, MUC_TOI_DA, IS_ACTIVE) VALUES (:a, 30, 50, 500, 0)", k.KhoId);
        // Unit "Lo"; the vaccine-maker link below uses it with a conversion of 10, so lots report
        // ten_don_vi_tinh "Lo" and so_luong_quy_doi 10.
        var dvt = Ins("INSERT INTO DON_VI_TINH (MA_DON_VI_TINH, MO_TA, LOAI_DON_VI_TINH, IS_ACTIVE) VALUES (:a, 'Lo', 1, 0)", site.Name);
        k.NsxId = Ins("INSERT INTO NHA_SAN_XUAT (TEN_NHA_SAN_XUAT, IS_ACTIVE) VALUES (:a, 0)", "NSX " + site.Name);
        // Supply type 1 with TCMR = 1; the vaccine row below points at it, which is what vacxin_id
        // lookups go through.
        k.VatTuId = Ins("INSERT INTO VAT_TU (LOAI_VAT_TU_ID, TEN_VAT_TU, IS_ACTIVE, TCMR) VALUES (1, :a, 0, 1)", k.Ten);
        k.VacxinId = Ins("INSERT INTO VACXIN_2 (TEN_VACXIN, VAT_TU_ID, IS_ACTIVE) VALUES (:a, :b, 0)", k.Ten, k.VatTuId);
        Ins("INSERT INTO VAT_TU_NHA_SAN_XUAT (VAT_TU_ID, NHA_SAN_XUAT_ID, DON_VI_TINH, SO_LUONG_QUY_DOI, QUY_CACH_DONG_GOI, IS_ACTIVE) VALUES (:a, :b, :c, 10, 'Hop 10 lo', 0)",
            k.VatTuId, k.NsxId, dvt);
        return k;
    }

    /// <summary>
    /// A facility created with all Routes, used as the facility under test.
    /// </summary>
    private static Kho NewKho() { return NewKho(JobSite.Create(Routes)); }

    /// <summary>A lot in stock, expiring the given number of days from today.</summary>
    private static long Lot(Kho k, decimal soLuong, string soLo, int hanDung, long? vatTuId = null)
    {
        // vatTuId lets a lot hold another supply of the same warehouse (the syringe in
        // TonKhoTheoThamSo). HAN_DUNG is counted from today, so a negative hanDung makes an
        // already expired lot.
        return Ins("INSERT INTO KHO_CHI_TIET (KHO_ID, VAT_TU_ID, NHA_SAN_XUAT_ID, SO_LUONG, SO_LO, HAN_DUNG, CO_SO_ID, NGAY_TAO) VALUES (:a, :b, :c, :d, :e, :f, :g, SYSDATE)",
            k.KhoId, vatTuId ?? k.VatTuId, k.NsxId, soLuong, soLo, DateTime.Today.AddDays(hanDung), k.Site.CoSoId);
    }

    /// <summary>A voucher numbered from GIAO_DICH_SEQ, as the program numbers them.</summary>
    private static long Phieu(int loai, string ma, Kho xuat, Kho nhap, DateTime ngay, long? nguon = null, int trangThai = 1, int isActive = 0)
    {
        // The id is drawn from the sequence first, so the test knows it before the insert. The
        // query gives a decimal, hence the cast.
        var id = (long)Sql<decimal>("SELECT GIAO_DICH_SEQ.NEXTVAL FROM DUAL");
        // A null xuat or nhap leaves KHO_XUAT or KHO_NHAP null, as in use issues (type 5), which
        // have no receiving warehouse. trangThai 1 is the open state and 2 the received state,
        // going by the tests that read TRANG_THAI_GIAO_DICH_ID back. An isActive of 1 marks a
        // voucher as deleted.
        Ins(@"INSERT INTO GIAO_DICH (GIAO_DICH_ID, LOAI_GIAO_DICH, MA_GIAO_DICH, NGAY_GIAO_DICH, KHO_XUAT, KHO_NHAP, NGUON_GIAO_DICH_ID, TRANG_THAI_GIAO_DICH_ID,
            CAN_BO_XUAT, CAN_BO_NHAP, GHI_CHU, IS_ACTIVE, NGAY_TAO) VALUES (:a, :b, :c, :d, :e, :f, :g, :h, 'Can bo xuat', 'Can bo nhap', :i, :j, SYSDATE)",
            id, loai, ma, ngay, xuat?.KhoId, nhap?.KhoId, nguon, trangThai, "Ghi chu " + ma, isActive);
        return id;
    }

    /// <summary>A voucher line of k's vaccine.</summary>
    private static long Dong(long phieu, Kho k, decimal soLuong, string soLo, int hanDung)
    {
        // The line carries k's supply and maker, so the lot with the same SO_LO in k's warehouse
        // is the one the tests expect as its kho_chi_tiet_id.
        return Ins("INSERT INTO GIAO_DICH_VAT_TU (GIAO_DICH_ID, VAT_TU_ID, SO_LO, SO_LUONG, HAN_DUNG, NHA_SAN_XUAT_ID, IS_ACTIVE, NGAY_TAO) VALUES (:a, :b, :c, :d, :e, :f, 0, SYSDATE)",
            phieu, k.VatTuId, soLo, soLuong, DateTime.Today.AddDays(hanDung), k.NsxId);
    }

    /// <summary>
    /// The dd/MM/yyyy form that the API takes in tu_ngay and toi_ngay and gives back in han_dung
    /// and ngay_* fields, the latter followed by " HH:mm".
    /// </summary>
    private static string Ngay(int days) { return DateTime.Today.AddDays(days).ToString("dd/MM/yyyy"); }

    /// <summary>
    /// A refused call answers code 500 with the reason in the JSON's message field, either a
    /// resource text or a literal Vietnamese message.
    /// </summary>
    private static void Fails(JobSite.Reply r, string message)
    {
        Assert.Equal(500, r.Code);
        Assert.Equal(message, (string)r.Json["message"]);
    }

    [Fact]
    public void TonKho_ListsTheFacilitysLotsInStock_WithTheirExpiryStatus()
    {
        var k = NewKho();
        var a = Lot(k, 40, "A", -1);
        var b = Lot(k, 60, "B", 10);
        Lot(k, 0, "C", 100);
        var d = Lot(k, 25, "D", 100);
        // A lot of another facility's warehouse, which must not be listed: with C holding 0, the
        // total is 3 (A, B, D).
        Lot(NewKho(JobSite.New(new string[0])), 99, "X", 100);

        var r = k.Site.Post("kho_vat_tu/ton_kho", new { page_size = 10, page_number = 1 });
        Assert.Equal(100, r.Code);
        Assert.Equal(3, (int)r.Data["total_items"]);
        var lots = (JArray)r.Data["data_list"];
        Assert.Equal(new[] { a, b, d }, lots.Select(l => (long)l["kho_chi_tiet_id"]));
        Assert.Equal(new[] { "A", "B", "D" }, lots.Select(l => (string)l["so_lo"]));
        Assert.Equal(new[] { 40m, 60m, 25m }, lots.Select(l => (decimal)l["so_luong"]));
        // A (expired yesterday) is 1, B (10 days, inside the 30-day warning) is 2, and D (100
        // days) is 0.
        Assert.Equal(new[] { 1, 2, 0 }, lots.Select(l => (int)l["tinh_trang_han_su_dung"]));
        Assert.Equal(Ngay(10), (string)lots[1]["han_dung"]);
        Assert.Equal(k.Ten, (string)lots[1]["ten_vat_tu"]);
        Assert.Equal("Lo", (string)lots[1]["ten_don_vi_tinh"]);
        Assert.Equal(10m, (decimal)lots[1]["so_luong_quy_doi"]);
    }

    [Fact]
    public void TonKho_FiltersByExpiryAndQuantity_AndSumsLotsPerSupply()
    {
        var k = NewKho();
        Lot(k, 40, "A", -1);
        var b = Lot(k, 60, "B", 10);
        var c = Lot(k, 25, "C", 100);
        Func<object, JArray> ton = body => (JArray)k.Site.Post("kho_vat_tu/ton_kho", body).Data["data_list"];

        // hinh_thuc_loc 0 filters lots by expiry status: han_dung 2 keeps only B (10 days), and
        // han_dung 0 keeps only C (100 days).
        Assert.Equal(new[] { b }, ton(new { hinh_thuc_loc = 0, han_dung = 2, page_size = 10, page_number = 1 }).Select(l => (long)l["kho_chi_tiet_id"]));
        Assert.Equal(new[] { c }, ton(new { hinh_thuc_loc = 0, han_dung = 0, page_size = 10, page_number = 1 }).Select(l => (long)l["kho_chi_tiet_id"]));
        // hinh_thuc_loc 1 sums per supply. The expired lot is counted too: 40 + 60 + 25 = 125 in
        // one row.
        var sum = ton(new { hinh_thuc_loc = 1, page_size = 10, page_number = 1 });
        Assert.Equal(125m, (decimal)sum.Single()["so_luong"]);
        Assert.Equal(k.VatTuId, (long)sum.Single()["vat_tu_id"]);
        // lots under the facility's minimum (50) only
        Assert.Equal(65m, (decimal)ton(new { hinh_thuc_loc = 1, so_luong = 0, page_size = 10, page_number = 1 }).Single()["so_luong"]);
    }

    [Fact]
    public void TonKhoTheoThamSo_GivesTheLotsOfOneVaccineOrSupply_ByExpiry()
    {
        var k = NewKho();
        var late = Lot(k, 30, "L", 200);
        var soon = Lot(k, 20, "S", 5);
        // A lot with quantity 0, expected to be left out.
        Lot(k, 0, "E", 50);
        var vatTu = Ins("INSERT INTO VAT_TU (LOAI_VAT_TU_ID, TEN_VAT_TU, IS_ACTIVE) VALUES (2, :a, 0)", "Bom tiem " + k.Site.Name);
        var syringe = Lot(k, 500, "BT", 300, vatTu);

        var r = k.Site.Get("kho_vat_tu/ton_kho?vacxin_id=" + k.VacxinId);
        Assert.Equal(100, r.Code);
        // Lots come back by expiry, S (5 days) before L (200 days). The empty lot E and the
        // syringe lot of another supply are not among them.
        Assert.Equal(new[] { soon, late }, r.Data.Select(l => (long)l["kho_chi_tiet_id"]));
        Assert.Equal(new[] { 2, 0 }, r.Data.Select(l => (int)l["tinh_trang_han_su_dung"]));
        Assert.Equal(k.Ten, (string)r.Data[0]["ten_vacxin"]);

        // vat_tu_id selects by supply instead of vaccine, which reaches the syringe that has no
        // VACXIN_2 row.
        r = k.Site.Get("kho_vat_tu/ton_kho?vat_tu_id=" + vatTu);
        Assert.Equal(syringe, (long)r.Data.Single()["kho_chi_tiet_id"]);
        Assert.Equal(500m, (decimal)r.Data.Single()["so_luong"]);

        // With neither vacxin_id nor vat_tu_id the call is refused.
        Fails(k.Site.Get("kho_vat_tu/ton_kho"), NiisResources.INVENTORY_INVALID_PARAMETERS);
    }

    [Fact]
    public void TimKiemPhieuNhapCapPhat_ListsTheFacilitysLiveReceiptsInTheDates()
    {
        var k = NewKho();
        var src = NewKho(JobSite.New(new string[0]));
        // The allocation issued to k two days ago, in the received state (2). Being type 4, it is
        // not itself a receipt.
        var px = Phieu(4, "PX" + k.Site.Name, src, k, DateTime.Today.AddDays(-2).AddHours(9), trangThai: 2);
        var pn = Phieu(2, "PN" + k.Site.Name, src, k, DateTime.Today.AddDays(-1).AddHours(14).AddMinutes(30), px);
        // A receipt with IS_ACTIVE 1 is deleted and must not be found, although it is in the date
        // range.
        Phieu(2, "PNX" + k.Site.Name, src, k, DateTime.Today.AddDays(-1), px, isActive: 1);

        var r = k.Site.Post("kho_vat_tu/nhap_cap_phat/tim_kiem", new { tu_ngay = Ngay(-1), toi_ngay = Ngay(0), page_size = 10, page_number = 1 });
        Assert.Equal(100, r.Code);
        Assert.Equal(1, (int)r.Data["total_items"]);
        var p = r.Data["data_list"].Single();
        Assert.Equal(pn, (long)p["phieu_nhap_id"]);
        Assert.Equal(px, (long)p["phieu_xuat_id"]);
        Assert.Equal("PX" + k.Site.Name, (string)p["ma_phieu_xuat"]);
        Assert.Equal("Co so " + src.Site.Name, (string)p["ten_co_so_xuat"]);
        // ngay_nhap keeps the receipt's time of day.
        Assert.Equal(Ngay(-1) + " 14:30", (string)p["ngay_nhap"]);

        // The only live receipt is dated yesterday, outside -5..-2, so the search finds nothing.
        r = k.Site.Post("kho_vat_tu/nhap_cap_phat/tim_kiem", new { tu_ngay = Ngay(-5), toi_ngay = Ngay(-2), page_size = 10, page_number = 1 });
        Assert.Equal(0, (int)r.Data["total_items"]);
    }

    [Fact]
    public void TimKiemPhieuXuatSuDung_ListsTheFacilitysUseIssues()
    {
        var k = NewKho();
        var xsd = Phieu(5, "XSD" + k.Site.Name, k, null, DateTime.Today.AddHours(8));
        var other = NewKho(JobSite.New(new string[0]));
        // Another facility's use issue on the same day must not appear in k's results.
        Phieu(5, "XSD" + other.Site.Name, other, null, DateTime.Today);

        var r = k.Site.Post("kho_vat_tu/xuat_su_dung/tim_kiem", new { tu_ngay = Ngay(0), toi_ngay = Ngay(0), page_size = 10, page_number = 1 });
        Assert.Equal(100, r.Code);
        Assert.Equal(1, (int)r.Data["total_items"]);
        var p = r.Data["data_list"].Single();
        Assert.Equal(xsd, (long)p["phieu_xuat_id"]);
        Assert.Equal("Can bo xuat", (string)p["can_bo_xuat"]);
        Assert.Equal(Ngay(0) + " 08:00", (string)p["ngay_xuat"]);
    }

    [Fact]
    public void TimKiemPhieuXuatCapPhat_ListsTheAllocationsIssuedToTheFacility_ByStatus()
    {
        var k = NewKho();
        var src = NewKho(JobSite.New(new string[0]));
        var open = Phieu(4, "PXA" + k.Site.Name, src, k, DateTime.Today.AddHours(9));
        var done = Phieu(4, "PXB" + k.Site.Name, src, k, DateTime.Today.AddHours(7), trangThai: 2);
        // An allocation k issued to src is not one issued to k, so it is left out.
        Phieu(4, "PXC" + k.Site.Name, k, src, DateTime.Today);

        var r = k.Site.Post("kho_vat_tu/xuat_cap_phat/tim_kiem", new { page_size = 10, page_number = 1 });
        Assert.Equal(100, r.Code);
        // open (09:00) is listed before done (07:00), the later voucher first.
        Assert.Equal(new[] { open, done }, r.Data["data_list"].Select(p => (long)p["phieu_xuat_id"]));
        Assert.Equal("Co so " + k.Site.Name, (string)r.Data["data_list"][0]["ten_co_so_nhap"]);
        // trang_thai 1 keeps only the still open allocation.
        r = k.Site.Post("kho_vat_tu/xuat_cap_phat/tim_kiem", new { trang_thai = 1, page_size = 10, page_number = 1 });
        Assert.Equal(open, (long)r.Data["data_list"].Single()["phieu_xuat_id"]);
    }

    [Fact]
    public void TimKiem_ChecksTheDates()
    {
        var k = NewKho();
        // At least one of tu_ngay and toi_ngay is required, and tu_ngay alone is enough.
        Fails(k.Site.Post("kho_vat_tu/nhap_cap_phat/tim_kiem", new { page_size = 10, page_number = 1 }), NiisResources.INVENTORY_ONE_OF_FROM_DATE_OR_TO_DATE_IS_REQUIRED);
        Assert.Equal(100, k.Site.Post("kho_vat_tu/nhap_cap_phat/tim_kiem", new { tu_ngay = Ngay(-1), page_size = 10, page_number = 1 }).Code);
        // A date not in dd/MM/yyyy is refused. These date checks pass without page_size or
        // page_number.
        Fails(k.Site.Post("kho_vat_tu/xuat_su_dung/tim_kiem", new { tu_ngay = "2020-12-17", toi_ngay = Ngay(0) }), NiisResources.INVENTORY_INVALID_FROM_DATE_FORMAT);
        Fails(k.Site.Post("kho_vat_tu/xuat_su_dung/tim_kiem", new { tu_ngay = Ngay(0), toi_ngay = "x" }), NiisResources.INVENTORY_INVALID_TO_DATE_FORMAT);
        // A from-date after the to-date is refused.
        Fails(k.Site.Post("kho_vat_tu/xuat_cap_phat/tim_kiem", new { tu_ngay = Ngay(1), toi_ngay = Ngay(0) }), NiisResources.INVENTORY_FROM_DATE_SHOULD_BE_LESS_THAN_TO_DATE);
    }

    [Fact]
    public void XemChiTietPhieuXuatCapPhat_GivesTheIssuesLines()
    {
        var k = NewKho();
        var src = NewKho(JobSite.New(new string[0]));
        var px = Phieu(4, "PX" + k.Site.Name, src, k, DateTime.Today);
        var line = Dong(px, src, 20, "L1", 5);
        // A line with quantity 0 is not returned.
        Dong(px, src, 0, "L0", 5);

        var r = k.Site.Get("kho_vat_tu/xuat_cap_phat/" + px);
        Assert.Equal(100, r.Code);
        var l = r.Data.Single();
        Assert.Equal(line, (long)l["chi_tiet_phieu_id"]);
        Assert.Equal(20m, (decimal)l["so_luong"]);
        Assert.Equal(src.Ten, (string)l["ten_vat_tu"]);
        // The line expires in 5 days, inside the 30-day warning, hence status 2.
        Assert.Equal(2, (int)l["tinh_trang_han_su_dung"]);
        // An id with no voucher gives an empty list, not an error.
        Assert.Empty(k.Site.Get("kho_vat_tu/xuat_cap_phat/" + (px + 100000)).Data);
    }

    [Fact]
    public void XemChiTietPhieuNhapCapPhat_GivesTheReceiptsLines_WithTheirStockLot()
    {
        var k = NewKho();
        var src = NewKho(JobSite.New(new string[0]));
        var lot = Lot(k, 70, "L1", 60);
        // The receipt's NGUON_GIAO_DICH_ID is a received allocation (type 4, state 2) made inline.
        var pn = Phieu(2, "PN" + k.Site.Name, src, k, DateTime.Today, Phieu(4, "PX" + k.Site.Name, src, k, DateTime.Today, trangThai: 2));
        var line = Dong(pn, k, 20, "L1", 60);

        var r = k.Site.Get("kho_vat_tu/nhap_cap_phat/" + pn);
        Assert.Equal(100, r.Code);
        var l = r.Data.Single();
        Assert.Equal(line, (long)l["chi_tiet_phieu_id"]);
        Assert.Equal(lot, (long)l["kho_chi_tiet_id"]);
        Assert.Equal(20m, (decimal)l["so_luong"]);
        Assert.Equal(Ngay(60), (string)l["han_dung"]);
        Assert.Equal(0, (int)l["tinh_trang_han_su_dung"]);
        // Another facility asking for k's receipt gets an empty list.
        Assert.Empty(NewKho().Site.Get("kho_vat_tu/nhap_cap_phat/" + pn).Data);
    }

    [Fact]
    public void XemChiTietPhieuXuatSuDung_GivesTheIssuesLines()
    {
        var k = NewKho();
        var lot = Lot(k, 70, "L1", 20);
        var xsd = Phieu(5, "XSD" + k.Site.Name, k, null, DateTime.Today);
        var line = Dong(xsd, k, 30, "L1", 20);

        var r = k.Site.Get("kho_vat_tu/xuat_su_dung/" + xsd);
        Assert.Equal(100, r.Code);
        var l = r.Data.Single();
        Assert.Equal(line, (long)l["chi_tiet_phieu_id"]);
        Assert.Equal(lot, (long)l["kho_chi_tiet_id"]);
        Assert.Equal(30m, (decimal)l["so_luong"]);
        // 20 days left, inside the 30-day warning, gives status 2.
        Assert.Equal(2, (int)l["tinh_trang_han_su_dung"]);
    }

    [Fact]
    public void ThemPhieuNhapCapPhat_ReceivesAnAllocation_IntoTheMatchingLotOrANewOne()
    {
        var k = NewKho();
        var src = NewKho(JobSite.New(new string[0]));
        var lot = Lot(k, 10, "L1", 60);
        var px = Phieu(4, "PX" + k.Site.Name, src, k, DateTime.Today);
        Dong(px, src, 20, "L1", 60);

        var r = k.Site.Post("kho_vat_tu/nhap_cap_phat", new
        {
            ma_phieu_nhap = "PN" + k.Site.Name, phieu_xuat_id = px, can_bo_nhap = "Nguyen Van Nhap", ngay_nhap = DateTime.Today.ToString("dd/MM/yyyy") + " 10:15",
            ds_chi_tiet = new object[]
            {
                new { vat_tu_id = k.VatTuId, so_lo = "L1", so_luong = 20, nha_san_xuat_id = k.NsxId, han_dung = Ngay(60) },
                new { vat_tu_id = k.VatTuId, so_lo = "L2", so_luong = 15, nha_san_xuat_id = k.NsxId, han_dung = Ngay(90) },
            }
        });
        // L1 matched the existing lot, so it grows 10 + 20 = 30. L2 matched none, so a new lot of
        // 15 is made. The allocation goes to state 2, and the new receipt points back at it with
        // two live lines.
        Assert.Equal(100, r.Code);
        Assert.Equal(30m, SoLuong(lot));
        Assert.Equal(15m, Sql<decimal>("SELECT SO_LUONG FROM KHO_CHI_TIET WHERE KHO_ID = :a AND SO_LO = 'L2'", k.KhoId));
        Assert.Equal(2, Sql<int>("SELECT TRANG_THAI_GIAO_DICH_ID FROM GIAO_DICH WHERE GIAO_DICH_ID = :a", px));
        var pn = Sql<decimal>("SELECT GIAO_DICH_ID FROM GIAO_DICH WHERE NGUON_GIAO_DICH_ID = :a AND LOAI_GIAO_DICH = 2 AND KHO_NHAP = :b", px, k.KhoId);
        Assert.Equal(2, Sql<int>("SELECT COUNT(*) FROM GIAO_DICH_VAT_TU WHERE GIAO_DICH_ID = :a AND IS_ACTIVE = 0", pn));

        // A phieu_xuat_id with no voucher gives the generic server error.
        Fails(k.Site.Post("kho_vat_tu/nhap_cap_phat", new { ma_phieu_nhap = "PN", phieu_xuat_id = px + 100000, ngay_nhap = "01/01/2024 10:00", ds_chi_tiet = new object[0] }), NiisResources.ERROR_SERVER);
    }

    [Fact]
    public void ThemPhieuXuatSuDung_TakesTheQuantityOutOfTheLot()
    {
        var k = NewKho();
        var lot = Lot(k, 100, "L1", 60);

        var r = k.Site.Post("kho_vat_tu/xuat_su_dung", new
        {
            ma_phieu_xuat = "XSD" + k.Site.Name, can_bo_xuat = "Tran Thi Xuat", ngay_xuat = DateTime.Today.ToString("dd/MM/yyyy") + " 09:00",
            ds_chi_tiet = new[] { new { kho_chi_tiet_id = lot, so_luong = 30, ten_vat_tu = k.Ten } }
        });
        // The lot loses 100 - 30 = 70, and the type-5 voucher holds one live line of 30.
        Assert.Equal(100, r.Code);
        Assert.Equal(70m, SoLuong(lot));
        var xsd = Sql<decimal>("SELECT GIAO_DICH_ID FROM GIAO_DICH WHERE KHO_XUAT = :a AND LOAI_GIAO_DICH = 5", k.KhoId);
        Assert.Equal(30m, Sql<decimal>("SELECT SO_LUONG FROM GIAO_DICH_VAT_TU WHERE GIAO_DICH_ID = :a AND IS_ACTIVE = 0", xsd));
        // The second issue has no ma_phieu_xuat or can_bo_xuat and still goes through, taking the
        // lot from 70 to 40.
        r = k.Site.Post("kho_vat_tu/xuat_su_dung", new
        {
            ngay_xuat = DateTime.Today.ToString("dd/MM/yyyy") + " 10:00",
            ds_chi_tiet = new[] { new { kho_chi_tiet_id = lot, so_luong = 30, ten_vat_tu = k.Ten } }
        });
        Assert.Equal(100, r.Code);
        Assert.Equal(40m, SoLuong(lot));
    }

    [Fact]
    public void ThemPhieuXuatSuDung_RefusesMoreThanInStock_ExpiredLots_AndOtherWarehousesLots()
    {
        var k = NewKho();
        var lot = Lot(k, 100, "L1", 60);
        var expired = Lot(k, 100, "L0", -1);
        var other = Lot(NewKho(JobSite.New(new string[0])), 100, "L9", 60);
        Func<long, int, JobSite.Reply> xuat = (id, n) => k.Site.Post("kho_vat_tu/xuat_su_dung", new
        {
            ma_phieu_xuat = "XSD" + k.Site.Name, ngay_xuat = DateTime.Today.ToString("dd/MM/yyyy") + " 09:00",
            ds_chi_tiet = new[] { new { kho_chi_tiet_id = id, so_luong = n, ten_vat_tu = k.Ten } }
        });

        // 101 from a lot of 100 is refused. So are an expired lot and a lot of another facility's
        // warehouse.
        Fails(xuat(lot, 101), "Số lượng xuất lớn hơn tồn kho");
        Fails(xuat(expired, 1), "Vật tư " + k.Ten + " đã hết hạn");
        Fails(xuat(other, 1), "Không tồn tại vật tư xuất");
        // The refused issues leave the lot whole and write no voucher for k's warehouse.
        Assert.Equal(100m, SoLuong(lot));
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM GIAO_DICH WHERE KHO_XUAT = :a", k.KhoId));
    }

    [Fact]
    public void CapNhatPhieuXuatSuDung_MovesTheLotByTheChangeOfQuantity()
    {
        var k = NewKho();
        var lot = Lot(k, 70, "L1", 60);
        var xsd = Phieu(5, "XSD" + k.Site.Name, k, null, DateTime.Today);
        var line = Dong(xsd, k, 30, "L1", 60);
        Func<long, int, JobSite.Reply> sua = (id, n) => k.Site.Post("kho_vat_tu/xuat_su_dung/" + xsd + "/cap_nhat", new
        {
            phieu_xuat_id = id, ma_phieu_xuat = "XSD2" + k.Site.Name, can_bo_xuat = "Can bo moi", ngay_xuat = DateTime.Today.ToString("dd/MM/yyyy") + " 11:00",
            ds_chi_tiet = new[] { new { kho_chi_tiet_id = lot, so_luong = n, ten_vat_tu = k.Ten } }
        });

        // Raising the line from 30 to 50 takes only the difference, 20, so the lot goes 70 - 20 =
        // 50. The line and the voucher header are rewritten.
        Assert.Equal(100, sua(xsd, 50).Code);
        Assert.Equal(50m, SoLuong(lot));
        Assert.Equal(50m, Sql<decimal>("SELECT SO_LUONG FROM GIAO_DICH_VAT_TU WHERE GIAO_DICH_VAT_TU_ID = :a", line));
        Assert.Equal("Can bo moi", Sql<string>("SELECT CAN_BO_XUAT FROM GIAO_DICH WHERE GIAO_DICH_ID = :a", xsd));

        // 101 is refused with a message naming the supply, and the lot stays at 50.
        Fails(sua(xsd, 101), "Số lượng " + k.Ten + " xuất lớn hơn tồn kho");
        // The phieu_xuat_id in the body differs from the id in the route, so the voucher is
        // refused.
        Fails(sua(xsd + 1, 10), NiisResources.INVENTORY_INVALID_WAREHOUSE_RELEASE_NOTE);
        Assert.Equal(50m, SoLuong(lot));
    }

    [Fact]
    public void XoaPhieuXuatSuDung_PutsTheQuantityBackAndHidesTheIssue()
    {
        var k = NewKho();
        var lot = Lot(k, 70, "L1", 60);
        var xsd = Phieu(5, "XSD" + k.Site.Name, k, null, DateTime.Today);
        // two lines of one lot: both go back
        Dong(xsd, k, 10, "L1", 60);
        Dong(xsd, k, 20, "L1", 60);

        // Both lines go back to the lot: 70 + 10 + 20 = 100.
        Assert.Equal(100, k.Site.Post("kho_vat_tu/xuat_su_dung/" + xsd + "/xoa", null).Code);
        Assert.Equal(100m, SoLuong(lot));
        // After the delete, the voucher's details come back empty.
        Assert.Empty(k.Site.Get("kho_vat_tu/xuat_su_dung/" + xsd).Data);
        // a second delete finds no live line: the lot stays
        Assert.Equal(100, k.Site.Post("kho_vat_tu/xuat_su_dung/" + xsd + "/xoa", null).Code);
        Assert.Equal(100m, SoLuong(lot));
    }

    [Fact]
    public void XoaPhieuNhapCapPhat_TakesTheReceiptBackOut_UnlessItWasIssued()
    {
        var k = NewKho();
        var src = NewKho(JobSite.New(new string[0]));
        var lot = Lot(k, 30, "L1", 60);
        var px = Phieu(4, "PX" + k.Site.Name, src, k, DateTime.Today, trangThai: 2);
        var pn = Phieu(2, "PN" + k.Site.Name, src, k, DateTime.Today, px);
        Dong(pn, k, 20, "L1", 60);
        var lot2 = Lot(k, 5, "L2", 60);
        var px2 = Phieu(4, "PX2" + k.Site.Name, src, k, DateTime.Today, trangThai: 2);
        var pn2 = Phieu(2, "PN2" + k.Site.Name, src, k, DateTime.Today, px2);
        Dong(pn2, k, 20, "L2", 60);

        // The 20 received leave the lot: 30 - 20 = 10. The source allocation goes back to open
        // (1), and the receipt is marked deleted (IS_ACTIVE 1).
        Assert.Equal(100, k.Site.Post("kho_vat_tu/nhap_cap_phat/" + pn + "/xoa", null).Code);
        Assert.Equal(10m, SoLuong(lot));
        Assert.Equal(1, Sql<int>("SELECT TRANG_THAI_GIAO_DICH_ID FROM GIAO_DICH WHERE GIAO_DICH_ID = :a", px));
        Assert.Equal(1, Sql<int>("SELECT IS_ACTIVE FROM GIAO_DICH WHERE GIAO_DICH_ID = :a", pn));

        // 15 of the 20 received were already used: deleting would leave -15
        Fails(k.Site.Post("kho_vat_tu/nhap_cap_phat/" + pn2 + "/xoa", null), "Xóa phiếu dẫn đến vật tư bị âm kho.");
        // The refused delete leaves the lot at 5.
        Assert.Equal(5m, SoLuong(lot2));
        // An unknown receipt id gives the generic server error.
        Fails(k.Site.Post("kho_vat_tu/nhap_cap_phat/" + (pn + 100000) + "/xoa", null), NiisResources.ERROR_SERVER);
    }
}

/*
 * Exercises the vaccination-plan routes over HTTP with data built straight in the database. Each
 * test calls NewPlan, which signs in a fresh JobSite user (and so a fresh facility) granted
 * Routes, then inserts staff, a vaccine, a one-day plan, the day's planned dose, a subject and
 * that subject's appointment row. Requests go through the site's Get/Post/Put/Delete with the
 * bearer token, and results are checked on the envelope code (100 on success, 500 on refusal) and
 * on rows read back with Sql. The appointment row's TRANG_THAI, read by TrangThai, moves 0, 1, 2,
 * 3 as reception, screening and vaccination are saved, and falls back a step when one is
 * cancelled.
 */
using System;
using System.Linq;
using Elasticsearch.Net;
using Model.TCMR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NiisApiGateway.Resources;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// KeHoachTiemController over HTTP against the started site (scripts/start.sh): a facility's
// vaccination plans, their staff and appointment lists, and the four steps of a session
// (reception, screening, vaccination, follow-up), with the rows of NewPlan.
public class KeHoachTiemJobsTests
{
    /// <summary>
    /// Route templates in the same text as their DM_API links. JobSite.New grants each string by
    /// exact LINK_API match, so the placeholders stay in braces here. Requests use p.Url and p.Tre,
    /// which carry real ids.
    /// </summary>
    const string Plan = "ke_hoach_tiem/{ke_hoach_tiem_id}", List = Plan + "/danh_sach_hen_tiem", Child = List + "/{danh_sach_tre_tiem_id}";
    /// <summary>
    /// Handing this list to JobSite.Create limits the user's grants to these eight links instead of
    /// every [PhanQuyenApi] link. Routes outside the list, such as /ket_thuc, /vacxin and
    /// /thuc_hien_tiem, get no grant row.
    /// </summary>
    static readonly string[] Routes = { Plan, Plan + "/thanh_phan_buoi_tiem", Plan + "/tim_kiem_doi_tuong_bo_sung", List, List + "/bo_sung", Child, Child + "/tiep_don", Child + "/kham_sang_loc" };

    // A plan of the site's facility starting 05/03/2024 with one day, a vaccine planned for the plan
    // and the day (dose 1), two staff and one child (not yet received) on the day's list.
    class KeHoach
    {
        /// <summary>
        /// The signed-in user. Its CoSoId is the facility that owns the plan, so another NewPlan's
        /// user belongs to a different facility.
        /// </summary>
        public JobSite Site;
        /// <summary>
        /// Every id comes from JobSite.Insert's LAST_INSERT_ID read. NgayId is the plan's single
        /// day, DsId the child's row on that day's appointment list, and CanBo1 and CanBo2 are
        /// staff of the facility.
        /// </summary>
        public long Id, NgayId, DsId, DoiTuongId, VacxinId, CanBo1, CanBo2;
        /// <summary>
        /// Ma is the subject's code (site name plus "a"). Url is "ke_hoach_tiem/{Id}", and Tre is
        /// the child's route under it, "ke_hoach_tiem/{Id}/danh_sach_hen_tiem/{DsId}".
        /// </summary>
        public string Ma, Url, Tre;
    }

    /// <summary>
    /// The inserts run in dependency order: the plan before its day, and the day before its planned
    /// dose and its appointment row, because each one binds ids returned by the earlier ones. Each
    /// call creates its own site and facility, so two calls never share a plan, a subject or staff.
    /// </summary>
    static KeHoach NewPlan()
    {
        // Create throws InvalidOperationException when POST /auth does not answer with code 100,
        // so a failing sign-in stops the test here.
        var p = new KeHoach { Site = JobSite.Create(Routes) };
        var s = p.Site;
        // Assertions write this date as "05/03/2024", day first, in the dd/MM/yyyy form the routes
        // use.
        var ngay = new DateTime(2024, 3, 5);
        using (var db = new Entities())
        {
            // Opening the connection by hand keeps one session for the whole block. JobSite.Insert
            // reads LAST_INSERT_ID in a second command, and that read only returns this insert's
            // id while both commands share the session.
            db.Database.Connection.Open();
            // IS_ACTIVE 0 marks a live row in this schema. The delete routes tested below set it
            // to 1.
            p.CanBo1 = JobSite.Insert(db, "INSERT INTO CAN_BO (TEN_CAN_BO, CO_SO_ID, IS_ACTIVE) VALUES (:a, :b, 0)", "Can bo 1 " + s.Name, s.CoSoId);
            p.CanBo2 = JobSite.Insert(db, "INSERT INTO CAN_BO (TEN_CAN_BO, CO_SO_ID, IS_ACTIVE) VALUES (:a, :b, 0)", "Can bo 2 " + s.Name, s.CoSoId);
            p.VacxinId = JobSite.Insert(db, "INSERT INTO VACXIN_2 (TEN_VACXIN, IS_ACTIVE) VALUES (:a, 0)", "Vacxin " + s.Name);
            // One day of plan (SO_NGAY_TIEM 1) at "Tram " plus the site name, which
            // KeHoachTiemChiTiet_SumsUpThePlan reads back as dia_diem_tiem.
            p.Id = JobSite.Insert(db, "INSERT INTO KE_HOACH_TIEM (NGAY_BAT_DAU, SO_NGAY_TIEM, CO_SO_ID, IS_ACTIVE, LOAI_KE_HOACH, HINH_THUC_TIEM_CHUNG, DIA_DIEM_TIEM) VALUES (:a, 1, :b, 0, 1, 1, :c)",
                ngay, s.CoSoId, "Tram " + s.Name);
            // Day number 1 is the THU_TU_NGAY_TIEM that bo_sung addresses. Day 2 does not exist,
            // which is why BoSungDoiTuong gets "Ngày tiêm không thuộc kế hoạch" for it.
            p.NgayId = JobSite.Insert(db, "INSERT INTO KE_HOACH_TIEM_CHI_TIET (THU_TU_NGAY_TIEM, NGAY_DU_DINH_TIEM, KE_HOACH_TIEM_ID, IS_ACTIVE) VALUES (1, :a, :b, 0)", ngay, p.Id);
            // The plan-level vaccine, whose name the plan search reports as "vacxin".
            JobSite.Insert(db, "INSERT INTO KE_HOACH_TIEM_VACXIN (VACXIN_ID, KE_HOACH_TIEM_ID, IS_ACTIVE) VALUES (:a, :b, 0)", p.VacxinId, p.Id);
            // The day's planned dose: the plan vaccine with dose order 1. It is what a child's
            // ds_vacxin and /vacxin show as "{VacxinId}:1" until that child gets a list of its
            // own.
            JobSite.Insert(db, "INSERT INTO DANH_SACH_VACXIN_TIEM (KE_HOACH_TIEM_CHI_TIET_ID, MUI_TIEM_ID, VACXIN_ID, THU_TU_MUI_TIEM, IS_ACTIVE) VALUES (:a, 0, :b, 1, 0)", p.NgayId, p.VacxinId);
            // p.Ma is assigned inside the call so the code stored and the code the tests compare
            // are the same string.
            p.DoiTuongId = NewSubject(db, s, p.Ma = s.Name + "a", "Be An", 0);
            // THOI_GIAN_TIEM 1 and TRANG_THAI 0 (not received). The filter buoi_tiem 1 with
            // trang_thai_tiem 0 matches this row and not the second row added in
            // LayDanhSachHenTiem.
            p.DsId = JobSite.Insert(db, "INSERT INTO DANH_SACH_TRE_TIEM (KE_HOACH_TIEM_CHI_TIET_ID, DOI_TUONG_ID, THOI_GIAN_TIEM, IS_ACTIVE, TRANG_THAI) VALUES (:a, :b, 1, 0, 0)", p.NgayId, p.DoiTuongId);
        }
        // Url and Tre are built after the block because they need the ids from the inserts.
        p.Url = "ke_hoach_tiem/" + p.Id;
        p.Tre = p.Url + "/danh_sach_hen_tiem/" + p.DsId;
        return p;
    }

    /// <summary>
    /// Puts residence and registered area in the site's commune, district and province, stores
    /// HO_TEN_EN as the lower-cased name and TEN_ME as "Me " plus the name, which the appointment
    /// route returns as the caregiver. The birth date defaults to 1 January 2024. The caller must
    /// pass a context whose connection is already open, for the reason given in NewPlan.
    /// </summary>
    static long NewSubject(Entities db, JobSite s, string ma, string hoTen, short gioiTinh, DateTime? ngaySinh = null)
    {
        return JobSite.Insert(db, @"INSERT INTO DOI_TUONG_2 (MA_DOI_TUONG, HO_TEN, HO_TEN_EN, NGAY_SINH, GIOI_TINH, XA_ID, HUYEN_ID, TINH_ID, XA_DANG_KY_ID, HUYEN_DANG_KY_ID, TINH_DANG_KY_ID, TEN_ME, IS_ACTIVE)
            VALUES (:a, :b, :c, :d, :e, :f, :g, :h, :i, :j, :k, :l, 0)", ma, hoTen, hoTen.ToLower(), ngaySinh ?? new DateTime(2024, 1, 1), gioiTinh,
            s.XaId, s.HuyenId, s.TinhId, s.XaId, s.HuyenId, s.TinhId, "Me " + hoTen);
    }

    /// <summary>
    /// Insert for code outside a using block: it opens its own context and connection so the insert
    /// and the LAST_INSERT_ID read share one session.
    /// </summary>
    static long Insert(string sql, params object[] values)
    {
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            return JobSite.Insert(db, sql, values);
        }
    }

    /// <summary>
    /// Reads one value. The values bind by position as p0, p1 and so on, whatever names the
    /// placeholders carry. FirstOrDefault turns an empty result into default(T): 0 for numbers,
    /// null for strings. Unlike JobSite.Insert, a null value is passed on as null and not as
    /// DBNull.Value.
    /// </summary>
    static T Sql<T>(string sql, params object[] values)
    {
        using (var db = new Entities())
            return db.Database.SqlQuery<T>(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray()).FirstOrDefault();
    }

    /// <summary>
    /// Runs a statement without checking how many rows it changed, so an UPDATE whose WHERE matches
    /// nothing passes silently.
    /// </summary>
    static void Exec(string sql, params object[] values)
    {
        using (var db = new Entities())
            db.Database.ExecuteSqlCommand(sql, values.Select((v, i) => new OracleParameter("p" + i, v)).ToArray());
    }

    // The screening form of a child over one month outside hospital (PHAN_LOAI 5): question 2 and
    // "other contraindications" (9) answered yes.
    static string NoiDung(int phanLoai = 5) => JsonConvert.SerializeObject(new
    {
        PHAN_LOAI = phanLoai, CAN_NANG = 8.5, THAN_NHIET = 36.8,
        KHAM_SANG_LOC = Enumerable.Range(1, 9).Select(i => new { ID = i, TRA_LOI = i == 2 || i == 9 }),
        CHONG_CHI_DINH_KHAC = "Di ung", DE_NGHI_KHAM_SANG_LOC_TAI_BENH_VIEN = false, LY_DO_KHAM_SANG_LOC_TAI_BENH_VIEN = (string)null
    });

    /// <summary>
    /// A screening request. NOI_DUNG carries the form as a JSON string inside the JSON body, and
    /// phanLoai sets its kind. The time is "dd/MM/yyyy HH:mm", screened by CanBo2, and eligible
    /// (du_dieu_kien_tiem 1).
    /// </summary>
    static object KhamSangLoc(KeHoach p, int phanLoai = 5) => new
    {
        KE_HOACH_TIEM_ID = p.Id, DANH_SACH_TRE_TIEM_ID = p.DsId, NOI_DUNG = NoiDung(phanLoai),
        ngay_kham_sang_loc = "05/03/2024 09:00", can_bo_kham_sang_loc_id = p.CanBo2, du_dieu_kien_tiem = 1
    };

    /// <summary>
    /// A vaccination request: the plan vaccine, dose 1, dose status 2, lot "LO1", given by CanBo1.
    /// thoiGian defaults to 10:30 on the plan day; passing "" or a date without a time triggers the
    /// two refusals in ThucHien_NeedsTheCompletionTime.
    /// </summary>
    static object ThucHien(KeHoach p, string thoiGian = "05/03/2024 10:30") => new
    {
        hoan_thanh_tiem = true, thoi_gian_hoan_thanh = thoiGian, can_bo_tiem_id = p.CanBo1,
        ds_vacxin = new[] { new { vacxin_id = p.VacxinId, thu_tu_mui_tiem = 1, trang_thai_mui_tiem = 2, so_lo_vat_tu_vacxin = "LO1" } }
    };

    /// <summary>
    /// The tests below show the values: 1 after reception, 2 after screening, 3 after vaccination.
    /// Cancelling a screening goes back to 1, and cancelling a reception goes back to 0.
    /// </summary>
    static int TrangThai(KeHoach p) => Sql<int>("SELECT TRANG_THAI FROM DANH_SACH_TRE_TIEM WHERE DANH_SACH_TRE_TIEM_ID = :a", p.DsId);

    /// <summary>
    /// The total of 1 holds only because the site's facility is new, so no other test's plan can
    /// show up in its list.
    /// </summary>
    [Fact]
    public void TimKiem_ListsTheFacilitysPlansStartingInTheRange_WithTheirCountsAndVaccines()
    {
        var p = NewPlan();
        // Status 3 makes the child count in tong_doi_tuong_da_tiem.
        Exec("UPDATE DANH_SACH_TRE_TIEM SET TRANG_THAI = 3 WHERE DANH_SACH_TRE_TIEM_ID = :a", p.DsId);
        // The range is inclusive: 05/03/2024 as the end date still finds a plan starting that day.
        // The empty trang_thai filters nothing.
        var r = p.Site.Get("ke_hoach_tiem?ngay_bat_dau_tu_ngay=01/03/2024&ngay_bat_dau_toi_ngay=05/03/2024&page_number=1&page_size=10&trang_thai=");
        Assert.Equal(100, r.Code);
        Assert.Equal(1, (int)r.Data["total_items"]);
        var plan = r.Data["data_list"][0];
        Assert.Equal(p.Id, (long)plan["ke_hoach_tiem_id"]);
        Assert.Equal("05/03/2024", (string)plan["ngay_bat_dau"]);
        Assert.Equal(1, (int)plan["tong_doi_tuong"]);
        Assert.Equal(1, (int)plan["tong_doi_tuong_da_tiem"]);
        Assert.Equal("Vacxin " + p.Site.Name, (string)plan["vacxin"]);
        // A start date of 06/03/2024, one day after the plan, finds nothing even with an empty end
        // date.
        Assert.Equal(0, (int)p.Site.Get("ke_hoach_tiem?ngay_bat_dau_tu_ngay=06/03/2024&ngay_bat_dau_toi_ngay=&page_number=1&page_size=10&trang_thai=").Data["total_items"]);
        // The plan has not been marked done, so trang_thai 1 finds nothing and trang_thai 0 finds
        // it.
        Assert.Equal(0, (int)p.Site.Get("ke_hoach_tiem?ngay_bat_dau_tu_ngay=01/03/2024&ngay_bat_dau_toi_ngay=&page_number=1&page_size=10&trang_thai=1").Data["total_items"]);
        Assert.Equal(1, (int)p.Site.Get("ke_hoach_tiem?ngay_bat_dau_tu_ngay=01/03/2024&ngay_bat_dau_toi_ngay=&page_number=1&page_size=10&trang_thai=0").Data["total_items"]);
    }

    /// <summary>
    /// A fresh plan has one child on its list, none vaccinated because TRANG_THAI is still 0, and
    /// is not done.
    /// </summary>
    [Fact]
    public void KeHoachTiemChiTiet_SumsUpThePlan()
    {
        var p = NewPlan();
        var r = p.Site.Get(p.Url);
        Assert.Equal(100, r.Code);
        Assert.Equal("Tram " + p.Site.Name, (string)r.Data["dia_diem_tiem"]);
        Assert.Equal(1, (int)r.Data["tong_doi_tuong"]);
        Assert.Equal(0, (int)r.Data["tong_doi_tuong_da_tiem"]);
        Assert.Equal(0, (int)r.Data["hoan_thanh"]);
    }

    /// <summary>
    /// The flag sent as hoan_thanh is stored in KE_HOACH_TIEM.DONE.
    /// </summary>
    [Fact]
    public void CapNhatKeHoachTiem_MarksThePlanDone_OnlyInTheUsersFacility()
    {
        var p = NewPlan();
        var r = p.Site.Post(p.Url, new { hoan_thanh = 1 });
        Assert.Equal(100, r.Code);
        Assert.Equal(1, (int)r.Data["hoan_thanh"]);
        Assert.Equal(1, Sql<int>("SELECT DONE FROM KE_HOACH_TIEM WHERE KE_HOACH_TIEM_ID = :a", p.Id));

        // A second NewPlan brings a user of another facility. Its post to the first plan returns
        // no data and leaves DONE at 1.
        var other = NewPlan();
        Assert.Null(other.Site.Post(p.Url, new { hoan_thanh = 0 }).Data);
        Assert.Equal(1, Sql<int>("SELECT DONE FROM KE_HOACH_TIEM WHERE KE_HOACH_TIEM_ID = :a", p.Id));
    }

    /// <summary>
    /// The seeded roles map to groups 1 phu_trach, 2 tiep_don and 4 thuc_hien_tiem. Role 3
    /// (kham_sang_loc) gets no row, so that group comes back empty. phu_trach is a single object,
    /// while the other groups are arrays.
    /// </summary>
    [Fact]
    public void GetThanhPhanBuoiTiem_GroupsTheStaffByRole()
    {
        var p = NewPlan();
        // ky_thu_moi is read from the plan's NGUOI_KY_THU_MOI column, not from the staff table.
        Exec("UPDATE KE_HOACH_TIEM SET NGUOI_KY_THU_MOI = :a WHERE KE_HOACH_TIEM_ID = :b", p.CanBo2, p.Id);
        // CanBo1 takes roles 1 and 2 and CanBo2 takes roles 2 and 4, so tiep_don lists both,
        // sorted by id before comparing.
        foreach (var (canBo, vaiTro) in new[] { (p.CanBo1, 1), (p.CanBo1, 2), (p.CanBo2, 2), (p.CanBo2, 4) })
            Insert("INSERT INTO THANH_PHAN_BUOI_TIEM (CAN_BO_ID, KE_HOACH_TIEM_ID, VAI_TRO, IS_ACTIVE) VALUES (:a, :b, :c, 0)", canBo, p.Id, vaiTro);
        var r = p.Site.Get(p.Url + "/thanh_phan_buoi_tiem");
        Assert.Equal(100, r.Code);
        Assert.Equal("Can bo 1 " + p.Site.Name, (string)r.Data["phu_trach"]["ten_can_bo"]);
        Assert.Equal(new[] { p.CanBo1, p.CanBo2 }, r.Data["tiep_don"].Select(x => (long)x["can_bo_id"]).OrderBy(x => x));
        Assert.Equal(p.CanBo2, (long)r.Data["thuc_hien_tiem"].Single()["can_bo_id"]);
        Assert.Empty(r.Data["kham_sang_loc"]);
        Assert.Equal(p.CanBo2, (long)r.Data["ky_thu_moi"]["can_bo_id"]);
    }

    /// <summary>
    /// Role numbers follow the body's fields: phu_trach 1, tiep_don 2, kham_sang_loc 3,
    /// thuc_hien_tiem 4, and theo_doi_sau_tiem 5 in the next test. This body therefore yields
    /// "1:CanBo1,2:CanBo2,3:CanBo2,4:CanBo1".
    /// </summary>
    [Fact]
    public void CapNhatThanhPhanBuoiTiem_ReplacesTheStaff_OfTheUsersOwnPlan()
    {
        var p = NewPlan();
        // A role-3 row for CanBo1 that the post must replace. The LISTAGG query reads rows
        // whatever their IS_ACTIVE, so the expected string also shows that no row of this pair is
        // left at all.
        Insert("INSERT INTO THANH_PHAN_BUOI_TIEM (CAN_BO_ID, KE_HOACH_TIEM_ID, VAI_TRO, IS_ACTIVE) VALUES (:a, :b, 3, 0)", p.CanBo1, p.Id);
        // The empty theo_doi_sau_tiem array produces no role-5 row.
        var staff = new { phu_trach = p.CanBo1, tiep_don = new[] { p.CanBo2 }, kham_sang_loc = new[] { p.CanBo2 }, thuc_hien_tiem = new[] { p.CanBo1 }, theo_doi_sau_tiem = new long[0], ky_thu_moi = p.CanBo1 };
        Assert.Equal(100, p.Site.Post(p.Url + "/thanh_phan_buoi_tiem", staff).Code);
        Assert.Equal("1:" + p.CanBo1 + ",2:" + p.CanBo2 + ",3:" + p.CanBo2 + ",4:" + p.CanBo1,
            Sql<string>("SELECT LISTAGG(VAI_TRO || ':' || CAN_BO_ID, ',') WITHIN GROUP (ORDER BY VAI_TRO) FROM THANH_PHAN_BUOI_TIEM WHERE KE_HOACH_TIEM_ID = :a", p.Id));
        // ky_thu_moi is written to the plan's NGUOI_KY_THU_MOI, not to THANH_PHAN_BUOI_TIEM.
        Assert.Equal(p.CanBo1, Sql<long>("SELECT NGUOI_KY_THU_MOI FROM KE_HOACH_TIEM WHERE KE_HOACH_TIEM_ID = :a", p.Id));

        // A user of another facility is refused with code 500 and the plan-not-found message, even
        // though the plan exists.
        var other = NewPlan();
        var r = other.Site.Post(p.Url + "/thanh_phan_buoi_tiem", staff);
        Assert.Equal(500, r.Code);
        Assert.Equal("Kế hoạch tiêm không tồn tại hoặc đã bị xóa", (string)r.Json["message"]);
    }

    /// <summary>
    /// Through /ket_thuc only the non-empty groups become rows: phu_trach as role 1 and
    /// theo_doi_sau_tiem as role 5, giving "1:CanBo2,5:CanBo1".
    /// </summary>
    [Fact]
    public void KetThucKeHoach_SavesTheSessionStaff()
    {
        var p = NewPlan();
        var staff = new { phu_trach = p.CanBo2, tiep_don = new long[0], kham_sang_loc = new long[0], thuc_hien_tiem = new long[0], theo_doi_sau_tiem = new[] { p.CanBo1 }, ky_thu_moi = p.CanBo2 };
        Assert.Equal(100, p.Site.Post(p.Url + "/ket_thuc", staff).Code);
        Assert.Equal("1:" + p.CanBo2 + ",5:" + p.CanBo1,
            Sql<string>("SELECT LISTAGG(VAI_TRO || ':' || CAN_BO_ID, ',') WITHIN GROUP (ORDER BY VAI_TRO) FROM THANH_PHAN_BUOI_TIEM WHERE KE_HOACH_TIEM_ID = :a", p.Id));
    }

    [Fact]
    public void LayDanhSachHenTiem_ListsThePlansChildren_ByKeywordAndStatus()
    {
        // A second child, "Be Binh", is added on the same day with THOI_GIAN_TIEM 2 and TRANG_THAI
        // 1, so every filter below separates the two rows.
        var p = NewPlan();
        long other;
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            other = JobSite.Insert(db, "INSERT INTO DANH_SACH_TRE_TIEM (KE_HOACH_TIEM_CHI_TIET_ID, DOI_TUONG_ID, THOI_GIAN_TIEM, IS_ACTIVE, TRANG_THAI) VALUES (:a, :b, 2, 0, 1)",
                p.NgayId, NewSubject(db, p.Site, p.Site.Name + "b", "Be Binh", 1));
        }
        // Returns the envelope's data, here the array of rows itself.
        Func<object, JToken> list = filter => p.Site.Post(p.Url + "/danh_sach_hen_tiem", filter).Data;
        // With ngay_tiem -1, buoi_tiem 0 and trang_thai_tiem -1 nothing is filtered, and
        // sort_value "asc" puts the first child before the second.
        var all = list(new { ngay_tiem = -1, buoi_tiem = 0, trang_thai_tiem = -1, sort_value = "asc", page_size = 10, page_number = 1 });
        Assert.Equal(new[] { p.DsId, other }, all.Select(x => (long)x["danh_sach_tre_tiem_id"]));
        Assert.Equal(p.Ma, (string)all[0]["doi_tuong"]["ma_doi_tuong"]);
        Assert.Equal(p.VacxinId, (long)all[0]["ds_vacxin"].Single()["vacxin_id"]);
        // The accented keyword "Bình" finds the subject stored as "Be Binh".
        Assert.Equal(other, (long)list(new { ngay_tiem = -1, buoi_tiem = 0, trang_thai_tiem = -1, tu_khoa = "Bình", page_size = 10, page_number = 1 }).Single()["danh_sach_tre_tiem_id"]);
        // Day 1, time slot 1 and status 0 match only the first child's row.
        Assert.Equal(p.DsId, (long)list(new { ngay_tiem = 1, buoi_tiem = 1, trang_thai_tiem = 0, page_size = 10, page_number = 1 }).Single()["danh_sach_tre_tiem_id"]);
    }

    /// <summary>
    /// The hamlet and ethnicity are attached to the subject after NewPlan, and the list must return
    /// their names rather than their ids.
    /// </summary>
    [Fact]
    public void LayDanhSachHenTiem_NamesTheChildsHamletAndEthnicity()
    {
        var p = NewPlan();
        var thon = Insert("INSERT INTO THON_AP (TEN_THON_AP, XA_ID, IS_ACTIVE) VALUES (:a, :b, 0)", "Thon " + p.Site.Name, p.Site.XaId);
        var danToc = Insert("INSERT INTO DAN_TOC (TEN_DAN_TOC, IS_ACTIVE) VALUES (:a, 0)", "Dan toc " + p.Site.Name);
        Exec("UPDATE DOI_TUONG_2 SET THON_AP_ID = :a, DAN_TOC_ID = :b WHERE DOI_TUONG_2_ID = :c", thon, danToc, p.DoiTuongId);
        var doiTuong = p.Site.Post(p.Url + "/danh_sach_hen_tiem", new { ngay_tiem = -1, buoi_tiem = 0, trang_thai_tiem = -1, page_size = 10, page_number = 1 }).Data.Single()["doi_tuong"];
        Assert.Equal("Thon " + p.Site.Name, (string)doiTuong["ho_khau_ten_thon_ap"]);
        Assert.Equal("Dan toc " + p.Site.Name, (string)doiTuong["ten_dan_toc"]);
    }

    /// <summary>
    /// The caregiver listed is the mother's name NewSubject stored, "Me Be An".
    /// </summary>
    [Fact]
    public void ThongTinHenTiemCuaDoiTuong_GivesTheChildsAppointment_AndRefusesAnUnknownOne()
    {
        var p = NewPlan();
        var r = p.Site.Get(p.Tre);
        Assert.Equal(100, r.Code);
        Assert.Equal("05/03/2024", (string)r.Data["ngay_du_dinh_tiem"]);
        Assert.Equal("Be An", (string)r.Data["doi_tuong"]["ho_ten"]);
        Assert.Equal("Me Be An", (string)r.Data["doi_tuong"]["ds_nguoi_cham_soc"].Single()["ho_ten"]);
        Assert.Equal("Vacxin " + p.Site.Name, (string)r.Data["ds_vacxin"].Single()["ten_vacxin"]);
        // List row id 0 does not exist and gives code 500.
        Assert.Equal(500, p.Site.Get(p.Url + "/danh_sach_hen_tiem/0").Code);
        // With the registered province, district and commune cleared, the appointment is still
        // returned with the subject's name.
        Exec("UPDATE DOI_TUONG_2 SET TINH_DANG_KY_ID = NULL, HUYEN_DANG_KY_ID = NULL, XA_DANG_KY_ID = NULL WHERE DOI_TUONG_2_ID = :a", p.DoiTuongId);
        Assert.Equal("Be An", (string)p.Site.Get(p.Tre).Data["doi_tuong"]["ho_ten"]);
    }

    /// <summary>
    /// The delete is soft: it sets IS_ACTIVE to 1, and a second delete then reports the child as
    /// not found.
    /// </summary>
    [Fact]
    public void XoaDoiTuongKhoiKeHoach_RemovesAChildNotYetReceived_AndKeepsOneReceived()
    {
        var p = NewPlan();
        Assert.Equal(100, p.Site.Delete(p.Tre).Code);
        Assert.Equal(1, Sql<int>("SELECT IS_ACTIVE FROM DANH_SACH_TRE_TIEM WHERE DANH_SACH_TRE_TIEM_ID = :a", p.DsId));
        Assert.Equal("Đối tượng không tồn tại hoặc đã bị xóa", (string)p.Site.Delete(p.Tre).Json["message"]);

        var q = NewPlan();
        // TRANG_THAI 1 means reception has been saved. Such a row is refused with code 500 and its
        // message, and it stays live.
        Exec("UPDATE DANH_SACH_TRE_TIEM SET TRANG_THAI = 1 WHERE DANH_SACH_TRE_TIEM_ID = :a", q.DsId);
        var r = q.Site.Delete(q.Tre);
        Assert.Equal(500, r.Code);
        Assert.Equal("Không thể xóa đối tượng đã thực hiện quy trình 4 bước khỏi danh sách hẹn tiêm", (string)r.Json["message"]);
        Assert.Equal(0, Sql<int>("SELECT IS_ACTIVE FROM DANH_SACH_TRE_TIEM WHERE DANH_SACH_TRE_TIEM_ID = :a", q.DsId));
    }

    /// <summary>
    /// The body is an array of additions keyed by the subject's code, the plan and the day number.
    /// The reply's data holds one new list-row id.
    /// </summary>
    [Fact]
    public void BoSungDoiTuong_AddsSubjectsToADayOfThePlan_OnceEach()
    {
        var p = NewPlan();
        string ma = p.Site.Name + "b";
        long doiTuong;
        using (var db = new Entities()) { db.Database.Connection.Open(); doiTuong = NewSubject(db, p.Site, ma, "Be Binh", 1); }
        var r = p.Site.Post(p.Url + "/danh_sach_hen_tiem/bo_sung", new[] { new { MA_DOI_TUONG = ma, KE_HOACH_TIEM_ID = p.Id, THU_TU_NGAY_TIEM = 1, THOI_GIAN_TIEM = 2 } });
        Assert.Equal(100, r.Code);
        var id = (long)r.Data.Single();
        // The new row lands on day 1 with THOI_GIAN_TIEM 2 and TRANG_THAI 0.
        Assert.Equal(doiTuong, Sql<long>("SELECT DOI_TUONG_ID FROM DANH_SACH_TRE_TIEM WHERE DANH_SACH_TRE_TIEM_ID = :a AND KE_HOACH_TIEM_CHI_TIET_ID = :b AND THOI_GIAN_TIEM = 2 AND TRANG_THAI = 0", id, p.NgayId));

        // Posts one addition that must be refused with code 500 and the given message.
        Action<object, string> refused = (input, message) =>
        {
            var e = p.Site.Post(p.Url + "/danh_sach_hen_tiem/bo_sung", new[] { input });
            Assert.Equal(500, e.Code);
            Assert.Equal(message, (string)e.Json["message"]);
        };
        // The same subject on the same day is refused even with a different THOI_GIAN_TIEM.
        refused(new { MA_DOI_TUONG = ma, KE_HOACH_TIEM_ID = p.Id, THU_TU_NGAY_TIEM = 1, THOI_GIAN_TIEM = 1 }, "Đối tượng " + ma + " đã có trong kế hoạch");
        refused(new { MA_DOI_TUONG = ma + "x", KE_HOACH_TIEM_ID = p.Id, THU_TU_NGAY_TIEM = 1, THOI_GIAN_TIEM = 1 }, "Đối tượng " + ma + "x không tồn tại hoặc đã bị xóa");
        refused(new { MA_DOI_TUONG = p.Ma, KE_HOACH_TIEM_ID = p.Id, THU_TU_NGAY_TIEM = 2, THOI_GIAN_TIEM = 1 }, "Ngày tiêm không thuộc kế hoạch");
        // Two rows remain, the seeded one and the one added above, so none of the refusals wrote
        // anything.
        Assert.Equal(2, Sql<int>("SELECT COUNT(*) FROM DANH_SACH_TRE_TIEM WHERE KE_HOACH_TIEM_CHI_TIET_ID = :a", p.NgayId));
    }

    /// <summary>
    /// Search reads the Elasticsearch index, so two documents are written to it directly. Both
    /// share the name; only the first belongs to a subject on the plan, so hasValue is True for it
    /// and False for the other.
    /// </summary>
    [Fact]
    public void TimKiemBoSungDoiTuong_FindsSubjectsInTheIndex_AndTellsWhichAreInThePlan()
    {
        var p = NewPlan();
        // Underscores in the site name become spaces, so the search keyword is made of words.
        string ten = "Be " + p.Site.Name.Replace("_", " ");
        // The address and index name come from Setting, for the reason given above it.
        var index = new ElasticLowLevelClient(new ConnectionConfiguration(new Uri(Setting("ELASTICSEARCH_SERVER"))));
        // The second document gets an id offset by 1,000,000 and the code name plus "z". It has no
        // row on any list of this plan.
        foreach (var (id, ma) in new[] { (p.DoiTuongId, p.Ma), (p.DoiTuongId + 1000000, p.Site.Name + "z") })
            Assert.True(index.Index<StringResponse>(Setting("ELASTICSEARCH_DEFAULT_INDEX"), id.ToString(), PostData.Serializable(new
            {
                DOI_TUONG_2_ID = id, MA_DOI_TUONG = ma, HO_TEN = ten, HO_TEN_EN = ten.ToLower(), NGAY_SINH = new DateTime(2024, 1, 1), IS_ACTIVE = 0,
                TINH_ID = p.Site.TinhId, HUYEN_ID = p.Site.HuyenId, XA_ID = p.Site.XaId, TINH_DANG_KY_ID = p.Site.TinhId, HUYEN_DANG_KY_ID = p.Site.HuyenId, XA_DANG_KY_ID = p.Site.XaId
            }), new IndexRequestParameters { Refresh = Refresh.True }).Success);
        var r = p.Site.Post(p.Url + "/tim_kiem_doi_tuong_bo_sung", new { tu_khoa = ten, page_size = 10, page_number = 1 });
        Assert.Equal(100, r.Code);
        Assert.Equal(2, (int)r.Data["total_items"]);
        // The result order is not asserted: pairs of code and hasValue are sorted before
        // comparing.
        Assert.Equal(new[] { p.Ma + ":True", p.Site.Name + "z:False" },
            r.Data["data_list"].Select(x => (string)x["value"]["ma_doi_tuong"] + ":" + (bool)x["hasValue"]).OrderBy(x => x));
    }

    // Read from the test's config file itself: under Mono, ConfigurationManager.AppSettings reads
    // back empty once an EF context of the same process has loaded its model.
    static string Setting(string key) => System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
        new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
        System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings[key].Value;

    /// <summary>
    /// No document is indexed here. The code is DateTime.Now.Ticks, an 18-digit number beyond 2^53,
    /// so any step that read it as a double would lose its last digits and the search would find
    /// nothing.
    /// </summary>
    [Fact]
    public void TimKiemBoSungDoiTuong_TakesALongNumberAsTheSubjectsCode_FromTheDatabase()
    {
        var p = NewPlan();
        var ma = DateTime.Now.Ticks.ToString();
        Exec("UPDATE DOI_TUONG_2 SET MA_DOI_TUONG = :a WHERE DOI_TUONG_2_ID = :b", ma, p.DoiTuongId);
        var r = p.Site.Post(p.Url + "/tim_kiem_doi_tuong_bo_sung", new { tu_khoa = ma, page_size = 10, page_number = 1 });
        Assert.Equal(1, (int)r.Data["total_items"]);
        var found = r.Data["data_list"].Single();
        Assert.Equal("Be An", (string)found["value"]["ho_ten"]);
        Assert.True((bool)found["hasValue"]);
    }

    [Fact]
    public void LayThongTinTiepDon_GivesTheChildsReception()
    {
        var p = NewPlan();
        // With no reception yet the route still returns data, with TIEP_DON_ID null, and casting a
        // JSON null to string gives null.
        Assert.Null((string)p.Site.Get(p.Tre + "/tiep_don").Data["TIEP_DON_ID"]);
        var id = Insert("INSERT INTO TIEP_DON (NGAY_TIEP_DON, CAN_BO_TIEP_DON, DOI_TUONG_ID, KE_HOACH_TIEM_ID, IS_ACTIVE) VALUES (:a, :b, :c, :d, 0)",
            new DateTime(2024, 3, 5, 8, 30, 0), p.CanBo1, p.DoiTuongId, p.Id);
        var r = p.Site.Get(p.Tre + "/tiep_don");
        Assert.Equal(100, r.Code);
        Assert.Equal(id, (long)r.Data["TIEP_DON_ID"]);
        // The reception time comes back as "dd/MM/yyyy HH:mm".
        Assert.Equal("05/03/2024 08:30", (string)r.Data["NGAY_TIEP_DON"]);
        Assert.Equal("Can bo 1 " + p.Site.Name, (string)r.Data["TEN_CAN_BO_TIEP_DON"]);
        Assert.Equal(p.Ma, (string)r.Data["MA_DOI_TUONG"]);
    }

    /// <summary>
    /// The row is keyed by plan and subject (DOI_TUONG_ID), not by the list-row id that the body
    /// also carries.
    /// </summary>
    [Fact]
    public void ThemThongTinTiepDon_ReceivesTheChild()
    {
        var p = NewPlan();
        var r = p.Site.Post(p.Tre + "/tiep_don", new { NGAY_TIEP_DON = "05/03/2024 08:30", CAN_BO_TIEP_DON_ID = p.CanBo1, KE_HOACH_TIEM_ID = p.Id, DANH_SACH_TRE_TIEM_ID = p.DsId });
        Assert.Equal(100, r.Code);
        Assert.True((bool)r.Data);
        Assert.Equal(1, TrangThai(p));
        Assert.Equal(p.CanBo1, Sql<long>("SELECT CAN_BO_TIEP_DON FROM TIEP_DON WHERE KE_HOACH_TIEM_ID = :a AND DOI_TUONG_ID = :b AND IS_ACTIVE = 0", p.Id, p.DoiTuongId));
    }

    /// <summary>
    /// Each refusal is checked against its resource message, and the status must stay 0 after all
    /// three.
    /// </summary>
    [Fact]
    public void TiepDon_NeedsStaffAndATime_AndASecondOneRewritesTheFirst()
    {
        var p = NewPlan();
        Action<object, string> refused = (input, message) =>
        {
            var r = p.Site.Post(p.Tre + "/tiep_don", input);
            Assert.Equal(500, r.Code);
            Assert.Equal(message, (string)r.Json["message"]);
        };
        refused(new { NGAY_TIEP_DON = "05/03/2024 08:30", KE_HOACH_TIEM_ID = p.Id, DANH_SACH_TRE_TIEM_ID = p.DsId }, NiisResources.PLAN_YOU_SHOULD_ENTER_HEALTH_WORKER_THAT_IS_INRESPONSIBLE_FOR_WELCOMING);
        refused(new { CAN_BO_TIEP_DON_ID = p.CanBo1, KE_HOACH_TIEM_ID = p.Id, DANH_SACH_TRE_TIEM_ID = p.DsId }, NiisResources.PLAN_YOU_SHOULD_ENTER_WELCOMING_DATE_TIME);
        // A date without a time counts as invalid, not as missing.
        refused(new { NGAY_TIEP_DON = "05/03/2024", CAN_BO_TIEP_DON_ID = p.CanBo1, KE_HOACH_TIEM_ID = p.Id, DANH_SACH_TRE_TIEM_ID = p.DsId }, NiisResources.PLAN_INVALID_WELCOMING_DATE_TIME);
        Assert.Equal(0, TrangThai(p));

        // Two successful receptions of the same child: the second rewrites the first, leaving one
        // row that holds CanBo2.
        foreach (var (gio, canBo) in new[] { ("08:30", p.CanBo1), ("09:15", p.CanBo2) })
            Assert.Equal(100, p.Site.Post(p.Tre + "/tiep_don", new { NGAY_TIEP_DON = "05/03/2024 " + gio, CAN_BO_TIEP_DON_ID = canBo, KE_HOACH_TIEM_ID = p.Id, DANH_SACH_TRE_TIEM_ID = p.DsId }).Code);
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM TIEP_DON WHERE KE_HOACH_TIEM_ID = :a", p.Id));
        Assert.Equal(p.CanBo2, Sql<long>("SELECT CAN_BO_TIEP_DON FROM TIEP_DON WHERE KE_HOACH_TIEM_ID = :a", p.Id));
    }

    /// <summary>
    /// The seeded reception has IS_ACTIVE 1. After the update it is found with IS_ACTIVE 0, the new
    /// time 09:45 and CanBo2, so the update makes the row live again. It also moves the list row
    /// from status 0 to 1.
    /// </summary>
    [Fact]
    public void CapNhatThongTinTiepDon_RewritesTheReception_AndRefusesAnUnknownOne()
    {
        var p = NewPlan();
        var id = Insert("INSERT INTO TIEP_DON (NGAY_TIEP_DON, CAN_BO_TIEP_DON, DOI_TUONG_ID, KE_HOACH_TIEM_ID, IS_ACTIVE) VALUES (:a, :b, :c, :d, 1)",
            new DateTime(2024, 3, 5, 8, 30, 0), p.CanBo1, p.DoiTuongId, p.Id);
        var r = p.Site.Put(p.Tre + "/tiep_don", new { TIEP_DON_ID = id, NGAY_TIEP_DON = "05/03/2024 09:45", CAN_BO_TIEP_DON_ID = p.CanBo2, KE_HOACH_TIEM_ID = p.Id, DANH_SACH_TRE_TIEM_ID = p.DsId });
        Assert.Equal(100, r.Code);
        Assert.Equal(1, (int)r.Data);
        Assert.Equal("09:45", Sql<string>("SELECT TO_CHAR(NGAY_TIEP_DON, 'HH24:MI') FROM TIEP_DON WHERE TIEP_DON_ID = :a AND CAN_BO_TIEP_DON = :b AND IS_ACTIVE = 0", id, p.CanBo2));
        Assert.Equal(1, TrangThai(p));

        // A body without TIEP_DON_ID is refused with envelope code 500.
        Assert.Equal(500, p.Site.Put(p.Tre + "/tiep_don", new { NGAY_TIEP_DON = "05/03/2024 09:45", CAN_BO_TIEP_DON_ID = p.CanBo2 }).Code);
        // An unknown TIEP_DON_ID is checked on the HTTP status rather than the envelope code.
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, p.Site.Put(p.Tre + "/tiep_don", new { TIEP_DON_ID = id + 1000000, NGAY_TIEP_DON = "05/03/2024 09:45", CAN_BO_TIEP_DON_ID = p.CanBo2 }).Status);
    }

    [Fact]
    public void XoaThongTinTiepDon_CancelsTheReception()
    {
        var p = NewPlan();
        var id = Insert("INSERT INTO TIEP_DON (NGAY_TIEP_DON, CAN_BO_TIEP_DON, DOI_TUONG_ID, KE_HOACH_TIEM_ID, IS_ACTIVE) VALUES (:a, :b, :c, :d, 0)",
            new DateTime(2024, 3, 5, 8, 30, 0), p.CanBo1, p.DoiTuongId, p.Id);
        // Status 1 is set by hand, as reception would, so the delete can be seen to put it back to
        // 0.
        Exec("UPDATE DANH_SACH_TRE_TIEM SET TRANG_THAI = 1 WHERE DANH_SACH_TRE_TIEM_ID = :a", p.DsId);
        Assert.Equal(100, p.Site.Delete(p.Tre + "/tiep_don").Code);
        Assert.Equal(1, Sql<int>("SELECT IS_ACTIVE FROM TIEP_DON WHERE TIEP_DON_ID = :a", id));
        Assert.Equal(0, TrangThai(p));
        // Once the reception is inactive, a second delete answers with HTTP 500.
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, p.Site.Delete(p.Tre + "/tiep_don").Status);
    }

    /// <summary>
    /// Form question ID 1 answered false and IDs 2 and 9 answered true become CAU_HOI_1 0,
    /// CAU_HOI_2 1 and CAU_HOI_9 1. The "other contraindications" text goes to CAU_HOI_9_GHI_CHU.
    /// Trailing zeros are trimmed from CAN_NANG so a stored 8.50 still reads "8.5".
    /// </summary>
    [Fact]
    public void ThemThongTinKhamSangLoc_RecordsTheScreening()
    {
        var p = NewPlan();
        var r = p.Site.Post(p.Tre + "/kham_sang_loc", KhamSangLoc(p));
        Assert.Equal(100, r.Code);
        Assert.True((bool)r.Data);
        Assert.Equal(2, TrangThai(p));
        Assert.Equal("0 1 1 Di ung 8.5", Sql<string>(@"SELECT CAU_HOI_1 || ' ' || CAU_HOI_2 || ' ' || CAU_HOI_9 || ' ' || CAU_HOI_9_GHI_CHU || ' ' || TRIM(TRAILING '0' FROM CAN_NANG)
            FROM KHAM_SANG_LOC WHERE KE_HOACH_TIEM_ID = :a AND DOI_TUONG_ID = :b AND PHAN_LOAI = 5 AND IS_ACTIVE = 0", p.Id, p.DoiTuongId));
    }

    /// <summary>
    /// Kind 3 posted twice leaves one live screening for the plan, not two.
    /// </summary>
    [Fact]
    public void ThemThongTinKhamSangLoc_InHospital_RewritesTheChildsScreening_WhenSentAgain()
    {
        var p = NewPlan();
        Assert.True((bool)p.Site.Post(p.Tre + "/kham_sang_loc", KhamSangLoc(p, 3)).Data);
        Assert.True((bool)p.Site.Post(p.Tre + "/kham_sang_loc", KhamSangLoc(p, 3)).Data);
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM KHAM_SANG_LOC WHERE KE_HOACH_TIEM_ID = :a AND IS_ACTIVE = 0", p.Id));
    }

    [Fact]
    public void LayThongTinKhamSangLoc_ShapesTheScreeningByItsKind()
    {
        var p = NewPlan();
        // Before any screening the data is null, not an empty object.
        Assert.Null(p.Site.Get(p.Tre + "/kham_sang_loc").Data);
        // A kind-4 row with only questions 1 (1) and 7 (0) set. The route builds NOI_DUNG from
        // these columns.
        var id = Insert(@"INSERT INTO KHAM_SANG_LOC (KE_HOACH_TIEM_ID, DOI_TUONG_ID, PHAN_LOAI, NGAY_KHAM_SANG_LOC, CAN_BO_KHAM_SANG_LOC_ID, DU_DIEU_KIEN_TIEM, CAN_NANG, CAU_HOI_1, CAU_HOI_7, IS_ACTIVE)
            VALUES (:a, :b, 4, :c, :d, 1, 3.2, 1, 0, 0)", p.Id, p.DoiTuongId, new DateTime(2024, 3, 5, 9, 0, 0), p.CanBo2);
        var r = p.Site.Get(p.Tre + "/kham_sang_loc");
        Assert.Equal(100, r.Code);
        Assert.Equal(id, (long)r.Data["KHAM_SANG_LOC_ID"]);
        Assert.Equal("05/03/2024 09:00", (string)r.Data["ngay_kham_sang_loc"]);
        Assert.Equal("Can bo 2 " + p.Site.Name, (string)r.Data["ten_can_bo_kham_sang_loc"]);
        var noiDung = JObject.Parse((string)r.Data["NOI_DUNG"]);
        Assert.Equal(3.2m, (decimal)noiDung["CAN_NANG"]);
        // Kind 4 has eight questions. Only question 1 is true; question 7 and the questions left
        // unset both come back false.
        Assert.Equal(new[] { true, false, false, false, false, false, false, false }, noiDung["KHAM_SANG_LOC"].Select(x => (bool)x["result"]));
    }

    /// <summary>
    /// Kind 7 gets the generic server error and writes nothing. Kind 4 is accepted once its form
    /// carries TUOI_THAI and the HBsAg fields.
    /// </summary>
    [Fact]
    public void KhamSangLoc_RoutesByTheFormsKind_AndRefusesAnUnknownKind()
    {
        var p = NewPlan();
        var r = p.Site.Post(p.Tre + "/kham_sang_loc", KhamSangLoc(p, 7));
        Assert.Equal(500, r.Code);
        Assert.Equal(NiisResources.ERROR_SERVER, (string)r.Json["message"]);
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM KHAM_SANG_LOC WHERE KE_HOACH_TIEM_ID = :a", p.Id));

        var soSinh = JObject.FromObject(KhamSangLoc(p, 4));
        // NOI_DUNG is a string inside the body, so it is parsed, extended and written back as a
        // string.
        var form = JObject.Parse((string)soSinh["NOI_DUNG"]);
        form["TUOI_THAI"] = 38; form["ME_XN_HBSAg"] = 1; form["KQ_XN_HBSAg"] = 0;
        soSinh["NOI_DUNG"] = form.ToString();
        Assert.Equal(100, p.Site.Post(p.Tre + "/kham_sang_loc", soSinh).Code);
        var noiDung = JObject.Parse((string)p.Site.Get(p.Tre + "/kham_sang_loc").Data["NOI_DUNG"]);
        Assert.Equal(4, (int)noiDung["PHAN_LOAI"]);
        Assert.Equal(38, (int)noiDung["TUOI_THAI"]);
        // The form sent has nine questions, but the kind-4 form read back has eight.
        Assert.Equal(8, noiDung["KHAM_SANG_LOC"].Count());
    }

    [Fact]
    public void CapNhatThongTinKhamSangLoc_RewritesTheLiveScreening()
    {
        var p = NewPlan();
        var id = Insert("INSERT INTO KHAM_SANG_LOC (KE_HOACH_TIEM_ID, DOI_TUONG_ID, PHAN_LOAI, DU_DIEU_KIEN_TIEM, IS_ACTIVE) VALUES (:a, :b, 5, 1, 0)", p.Id, p.DoiTuongId);
        // The update sets DU_DIEU_KIEN_TIEM to 0, KET_LUAN to 1, NOI_DUNG to "{}", CanBo1 and
        // 10:15, which gives the expected "0 1 {} CanBo1 10:15".
        var input = new { KHAM_SANG_LOC_ID = id, NOI_DUNG = "{}", ngay_kham_sang_loc = "05/03/2024 10:15", can_bo_kham_sang_loc_id = p.CanBo1, du_dieu_kien_tiem = 0, ket_luan = 1 };
        var r = p.Site.Put(p.Tre + "/kham_sang_loc", input);
        Assert.Equal(100, r.Code);
        Assert.True((bool)r.Data);
        Assert.Equal("0 1 {} " + p.CanBo1 + " 10:15", Sql<string>("SELECT DU_DIEU_KIEN_TIEM || ' ' || KET_LUAN || ' ' || NOI_DUNG || ' ' || CAN_BO_KHAM_SANG_LOC_ID || ' ' || TO_CHAR(NGAY_KHAM_SANG_LOC, 'HH24:MI') FROM KHAM_SANG_LOC WHERE KHAM_SANG_LOC_ID = :a", id));
        // Once the screening is inactive, the same update answers false rather than an error.
        Exec("UPDATE KHAM_SANG_LOC SET IS_ACTIVE = 1 WHERE KHAM_SANG_LOC_ID = :a", id);
        Assert.False((bool)p.Site.Put(p.Tre + "/kham_sang_loc", input).Data);
    }

    [Fact]
    public void XoaThongTinKhamSangLoc_CancelsTheScreening()
    {
        var p = NewPlan();
        var id = Insert("INSERT INTO KHAM_SANG_LOC (KE_HOACH_TIEM_ID, DOI_TUONG_ID, PHAN_LOAI, IS_ACTIVE) VALUES (:a, :b, 5, 0)", p.Id, p.DoiTuongId);
        // Status 2 is set by hand, as screening would, so the delete can be seen to lower it to 1.
        Exec("UPDATE DANH_SACH_TRE_TIEM SET TRANG_THAI = 2 WHERE DANH_SACH_TRE_TIEM_ID = :a", p.DsId);
        Assert.Equal(100, p.Site.Delete(p.Tre + "/kham_sang_loc").Code);
        Assert.Equal(1, Sql<int>("SELECT IS_ACTIVE FROM KHAM_SANG_LOC WHERE KHAM_SANG_LOC_ID = :a", id));
        Assert.Equal(1, TrangThai(p));
        // A second delete finds no live screening and answers with HTTP 500.
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, p.Site.Delete(p.Tre + "/kham_sang_loc").Status);
    }

    [Fact]
    public void GetDanhSachVacxinTiem_ListsTheDaysVaccines()
    {
        var p = NewPlan();
        // The child has no list of its own, so the day's planned dose "VacxinId:1" is returned.
        var r = p.Site.Get(p.Tre + "/vacxin");
        Assert.Equal(100, r.Code);
        Assert.Equal(p.VacxinId + ":1", string.Join(",", r.Data.Select(x => x["vacxin_id"] + ":" + x["thu_tu_mui_tiem"])));
        // List row id 0 does not exist and gives code 500.
        Assert.Equal(500, p.Site.Get(p.Url + "/danh_sach_hen_tiem/0/vacxin").Code);
    }

    [Fact]
    public void CapNhatDanhSachVacxinTiem_GivesTheChildAListOfItsOwn()
    {
        // The second child on the same day shows that the new list belongs to one child only.
        var p = NewPlan();
        long other;
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            other = JobSite.Insert(db, "INSERT INTO DANH_SACH_TRE_TIEM (KE_HOACH_TIEM_CHI_TIET_ID, DOI_TUONG_ID, THOI_GIAN_TIEM, IS_ACTIVE, TRANG_THAI) VALUES (:a, :b, 1, 0, 0)",
                p.NgayId, NewSubject(db, p.Site, p.Site.Name + "b", "Be Binh", 1));
        }
        // Sets dose order 2 for this child.
        Assert.Equal(100, p.Site.Post(p.Tre + "/vacxin", new[] { new { vacxin_id = p.VacxinId, thu_tu_mui_tiem = 2 } }).Code);
        Assert.Equal(p.VacxinId + ":2", string.Join(",", p.Site.Get(p.Tre + "/vacxin").Data.Select(x => x["vacxin_id"] + ":" + x["thu_tu_mui_tiem"])));
        // The other child on the same day still gets the day's dose 1.
        Assert.Equal(p.VacxinId + ":1", string.Join(",", p.Site.Get(p.Url + "/danh_sach_hen_tiem/" + other + "/vacxin").Data.Select(x => x["vacxin_id"] + ":" + x["thu_tu_mui_tiem"])));
        // The child's appointment date stays on the plan day.
        Assert.Equal("05/03/2024", (string)p.Site.Get(p.Tre).Data["ngay_du_dinh_tiem"]);
    }

    /// <summary>
    /// With no history the next dose is 1. Dose 2 recorded with status 2 and dose 5 with status 3
    /// give 3: the dose after 2, so the status-3 record of dose 5 does not count.
    /// </summary>
    [Fact]
    public void TinhToanMuiTiem_GivesTheDoseAfterTheLastOneGiven()
    {
        var p = NewPlan();
        Assert.Equal(1, (int)p.Site.Post(p.Tre + "/tinh_toan_thu_tu_mui_tiem", new { vacxin_id = p.VacxinId }).Data["thu_tu_mui_tiem"]);
        Insert("INSERT INTO LICH_SU_TIEM_2 (DOI_TUONG_ID, VACXIN_ID, THU_TU_MUI_TIEM, TRANG_THAI_MUI_TIEM, NGAY_TIEM, IS_ACTIVE) VALUES (:a, :b, 2, 2, :c, 0)", p.DoiTuongId, p.VacxinId, new DateTime(2024, 2, 1));
        Insert("INSERT INTO LICH_SU_TIEM_2 (DOI_TUONG_ID, VACXIN_ID, THU_TU_MUI_TIEM, TRANG_THAI_MUI_TIEM, NGAY_TIEM, IS_ACTIVE) VALUES (:a, :b, 5, 3, :c, 0)", p.DoiTuongId, p.VacxinId, new DateTime(2024, 2, 2));
        var r = p.Site.Post(p.Tre + "/tinh_toan_thu_tu_mui_tiem", new { vacxin_id = p.VacxinId });
        Assert.Equal(100, r.Code);
        Assert.Equal(3, (int)r.Data["thu_tu_mui_tiem"]);
    }

    /// <summary>
    /// The woman, born 1990, has three history rows with SO_MUI_UV 1: two of the plan vaccine and
    /// one of uonVan. uonVan differs from the plan vaccine only by its VACXIN_KHANG_NGUYEN row with
    /// antigen 291.
    /// </summary>
    [Fact]
    public void TinhToanMuiTiem_CountsAWomansTetanusDosesOfEveryVaccine()
    {
        var p = NewPlan();
        long uonVan, woman;
        using (var db = new Entities())
        {
            db.Database.Connection.Open();
            uonVan = JobSite.Insert(db, "INSERT INTO VACXIN_2 (TEN_VACXIN, IS_ACTIVE) VALUES (:a, 0)", "UV " + p.Site.Name);
            JobSite.Insert(db, "INSERT INTO VACXIN_KHANG_NGUYEN (VACXIN_ID, KHANG_NGUYEN_ID, IS_ACTIVE) VALUES (:a, 291, 0)", uonVan);
            woman = NewSubject(db, p.Site, p.Site.Name + "w", "Chi Hoa", 1, new DateTime(1990, 1, 1));
            foreach (var vacxin in new[] { p.VacxinId, p.VacxinId, uonVan })
                JobSite.Insert(db, "INSERT INTO LICH_SU_TIEM_2 (DOI_TUONG_ID, VACXIN_ID, THU_TU_MUI_TIEM, TRANG_THAI_MUI_TIEM, SO_MUI_UV, NGAY_TIEM, IS_ACTIVE) VALUES (:a, :b, 1, 2, 1, :c, 0)", woman, vacxin, new DateTime(2020, 1, 1));
        }
        // The list row is moved to the woman so the route computes for her.
        Exec("UPDATE DANH_SACH_TRE_TIEM SET DOI_TUONG_ID = :a WHERE DANH_SACH_TRE_TIEM_ID = :b", woman, p.DsId);
        // For uonVan all three rows count, whatever their vaccine, so the answer is 3 + 1 = 4. For
        // the plan vaccine it is 2, the dose after dose 1.
        Assert.Equal(4, (int)p.Site.Post(p.Tre + "/tinh_toan_thu_tu_mui_tiem", new { vacxin_id = uonVan }).Data["thu_tu_mui_tiem"]);
        Assert.Equal(2, (int)p.Site.Post(p.Tre + "/tinh_toan_thu_tu_mui_tiem", new { vacxin_id = p.VacxinId }).Data["thu_tu_mui_tiem"]);
    }

    [Fact]
    public void LayThongTinThucHienTiem_ListsTheDosesToGive()
    {
        // With nothing recorded, the doses to give are the day's planned dose, dose 1 of the plan
        // vaccine.
        var p = NewPlan();
        var r = p.Site.Get(p.Tre + "/thuc_hien_tiem");
        Assert.Equal(100, r.Code);
        Assert.Equal(p.VacxinId, (long)r.Data["ds_vacxin"].Single()["vacxin_id"]);
        Assert.Equal(1, (int)r.Data["ds_vacxin"].Single()["thu_tu_mui_tiem"]);
    }

    [Fact]
    public void ThucHienTiem_RecordsTheSessionAndItsDosesInTheHistory()
    {
        var p = NewPlan();
        // A second vaccine that is not planned for the day, sent with dose status 3 and no lot.
        var second = Insert("INSERT INTO VACXIN_2 (TEN_VACXIN, IS_ACTIVE) VALUES (:a, 0)", "OPV " + p.Site.Name);
        var input = JObject.FromObject(ThucHien(p));
        ((JArray)input["ds_vacxin"]).Add(JObject.FromObject(new { vacxin_id = second, thu_tu_mui_tiem = 1, trang_thai_mui_tiem = 3 }));
        Assert.Equal(100, p.Site.Post(p.Tre + "/thuc_hien_tiem", input).Code);
        // Status 3 marks the child vaccinated.
        Assert.Equal(3, TrangThai(p));
        Assert.Equal("1 10:30", Sql<string>("SELECT HOAN_THANH_TIEM || ' ' || TO_CHAR(THOI_GIAN_HOAN_THANH, 'HH24:MI') FROM THUC_HIEN_TIEM WHERE KE_HOACH_TIEM_ID = :a AND DOI_TUONG_ID = :b AND IS_ACTIVE = 0", p.Id, p.DoiTuongId));
        // Each dose becomes a history row stamped with the plan, the facility and CanBo1. The
        // missing lot concatenates as empty, hence the trailing ":".
        Assert.Equal(p.VacxinId + ":2:1:LO1," + second + ":3:1:", Sql<string>(
            @"SELECT LISTAGG(VACXIN_ID || ':' || TRANG_THAI_MUI_TIEM || ':' || THU_TU_MUI_TIEM || ':' || LO_VACXIN, ',') WITHIN GROUP (ORDER BY VACXIN_ID)
              FROM LICH_SU_TIEM_2 WHERE DOI_TUONG_ID = :a AND KE_HOACH_TIEM_ID = :b AND CO_SO_ID = :c AND CAN_BO_TIEM = :d AND IS_ACTIVE = 0", p.DoiTuongId, p.Id, p.Site.CoSoId, p.CanBo1));
    }

    [Fact]
    public void ThucHienTiem_NeedsTheCompletionTime_AndUpdatesTheDosesOnceRecorded()
    {
        var p = NewPlan();
        // Both bad times get PARAM_INVALID as the message, with the specific reason in data.
        foreach (var (thoiGian, message) in new[] { ("", NiisResources.PLAN_COMPLETION_TIME_IS_REQUIRED), ("05/03/2024", NiisResources.PLAN_INVALID_COMPLETION_TIME) })
        {
            var r = p.Site.Post(p.Tre + "/thuc_hien_tiem", ThucHien(p, thoiGian));
            Assert.Equal(500, r.Code);
            Assert.Equal(NiisResources.PARAM_INVALID, (string)r.Json["message"]);
            Assert.Equal(message, (string)r.Data);
        }
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM THUC_HIEN_TIEM WHERE KE_HOACH_TIEM_ID = :a", p.Id));

        Assert.Equal(100, p.Site.Post(p.Tre + "/thuc_hien_tiem", ThucHien(p)).Code);
        // Sql takes the first row; only one exists after the first save.
        var lichSu = Sql<long>("SELECT LICH_SU_TIEM_ID FROM LICH_SU_TIEM_2 WHERE DOI_TUONG_ID = :a", p.DoiTuongId);
        var again = JObject.FromObject(ThucHien(p, "06/03/2024 08:00"));
        // Passing the saved history id makes the second save update that row instead of adding
        // one.
        again["ds_vacxin"][0]["lich_su_tiem_id"] = lichSu;
        again["ds_vacxin"][0]["so_lo_vat_tu_vacxin"] = "LO2";
        Assert.Equal(100, p.Site.Post(p.Tre + "/thuc_hien_tiem", again).Code);
        // Only one history row is left, now carrying lot LO2 and the date from the new completion
        // time.
        Assert.Equal("LO2 06/03/2024", Sql<string>("SELECT LISTAGG(LO_VACXIN || ' ' || TO_CHAR(NGAY_TIEM, 'dd/mm/yyyy'), ',') WITHIN GROUP (ORDER BY LICH_SU_TIEM_ID) FROM LICH_SU_TIEM_2 WHERE DOI_TUONG_ID = :a", p.DoiTuongId));
        Assert.Equal(1, Sql<int>("SELECT COUNT(*) FROM THUC_HIEN_TIEM WHERE KE_HOACH_TIEM_ID = :a", p.Id));
    }

    // Reactions 5 and 7 of the catalog (a common reaction, 7 with its own text), added when missing.
    static void PhanUngThongThuong()
    {
        // Inserts only when the id is missing, so repeated calls and other tests' rows do no harm.
        // The id is bound twice, to :a and :c, because binding is by position and each placeholder
        // takes a value of its own.
        foreach (var id in new[] { 5, 7 })
            Exec("INSERT INTO PHAN_UNG_SAU_TIEM (PHAN_UNG_SAU_TIEM_ID, MO_TA, PHAN_UNG_CHA_ID, IS_ACTIVE) SELECT :a, :b, 2, 0 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM PHAN_UNG_SAU_TIEM WHERE PHAN_UNG_SAU_TIEM_ID = :c)",
                id, "Phan ung " + id, id);
    }

    /// <summary>
    /// The follow-up time is written "HH:mm dd/MM/yyyy", the reverse of the other routes.
    /// ket_qua_khac is stored on reaction 7 only.
    /// </summary>
    static object TheoDoi(KeHoach p) => new
    {
        can_bo_theo_doi_id = p.CanBo2,
        phan_ung_sau_tiem = new { loai_phan_ung = 2, phan_ung_thong_thuong = new { ngay_phan_ung = "11:00 05/03/2024", ket_qua = new[] { new { ma_ket_qua = 5 }, new { ma_ket_qua = 7 } }, ket_qua_khac = "Quay khoc" } }
    };

    /// <summary>
    /// The vaccination must be saved first: the follow-up links the session's history rows through
    /// THEO_DOI_SAU_TIEM_ID.
    /// </summary>
    [Fact]
    public void TheoDoiSauTiem_RecordsTheFollowUpOfTheSessionsDoses()
    {
        var p = NewPlan();
        PhanUngThongThuong();
        Assert.Equal(100, p.Site.Post(p.Tre + "/thuc_hien_tiem", ThucHien(p)).Code);
        Assert.Equal(100, p.Site.Post(p.Tre + "/theo_doi_sau_tiem", TheoDoi(p)).Code);
        var theoDoi = Sql<long>("SELECT THEO_DOI_SAU_TIEM_ID FROM THEO_DOI_SAU_TIEM WHERE KE_HOACH_TIEM_ID = :a AND DOI_TUONG_ID = :b AND CAN_BO_THEO_DOI_ID = :c AND IS_ACTIVE = 0", p.Id, p.DoiTuongId, p.CanBo2);
        Assert.Equal(theoDoi, Sql<long>("SELECT THEO_DOI_SAU_TIEM_ID FROM LICH_SU_TIEM_2 WHERE DOI_TUONG_ID = :a", p.DoiTuongId));
        // One reaction row per code, with the text on 7 only: "5:,7:Quay khoc".
        Assert.Equal("5:,7:Quay khoc", Sql<string>("SELECT LISTAGG(PHAN_UNG_ID || ':' || PHAN_UNG_KHAC, ',') WITHIN GROUP (ORDER BY PHAN_UNG_ID) FROM LICH_SU_PHAN_UNG_SAU_TIEM WHERE THEO_DOI_SAU_TIEM_ID = :a", theoDoi));
    }

    /// <summary>
    /// Without a saved vaccination the follow-up is refused, nothing is stored, and reading it also
    /// gives code 500.
    /// </summary>
    [Fact]
    public void TheoDoiSauTiem_NeedsTheChildVaccinatedInThePlan()
    {
        var p = NewPlan();
        var r = p.Site.Post(p.Tre + "/theo_doi_sau_tiem", TheoDoi(p));
        Assert.Equal(500, r.Code);
        Assert.Equal(0, Sql<int>("SELECT COUNT(*) FROM THEO_DOI_SAU_TIEM WHERE KE_HOACH_TIEM_ID = :a", p.Id));
        Assert.Equal(500, p.Site.Get(p.Tre + "/theo_doi_sau_tiem").Code);
    }

    [Fact]
    public void LayThongTinTheoDoiSauTiem_GivesTheFollowUpAndItsReactions()
    {
        var p = NewPlan();
        PhanUngThongThuong();
        // A follow-up built by hand with CanBo1, so the returned name must come from the stored
        // staff id.
        var theoDoi = Insert("INSERT INTO THEO_DOI_SAU_TIEM (KE_HOACH_TIEM_ID, DOI_TUONG_ID, CAN_BO_THEO_DOI_ID, IS_ACTIVE) VALUES (:a, :b, :c, 0)", p.Id, p.DoiTuongId, p.CanBo1);
        // Reaction 5 without text and 7 with text, both at 11:00 on the plan day.
        foreach (var (phanUng, khac) in new[] { (5, (string)null), (7, "Quay khoc") })
            Insert("INSERT INTO LICH_SU_PHAN_UNG_SAU_TIEM (PHAN_UNG_ID, THEO_DOI_SAU_TIEM_ID, NGAY_PHAN_UNG, PHAN_UNG_KHAC, IS_ACTIVE) VALUES (:a, :b, :c, :d, 0)", phanUng, theoDoi, new DateTime(2024, 3, 5, 11, 0, 0), khac);
        var r = p.Site.Get(p.Tre + "/theo_doi_sau_tiem");
        Assert.Equal(100, r.Code);
        Assert.Equal("Can bo 1 " + p.Site.Name, (string)r.Data["ten_can_bo_theo_doi"]);
        var phanUngs = r.Data["phan_ung_sau_tiem"];
        Assert.Equal(2, (int)phanUngs["loai_phan_ung"]);
        // The reaction time comes back in the same "HH:mm dd/MM/yyyy" form the post uses.
        Assert.Equal("11:00 05/03/2024", (string)phanUngs["phan_ung_thong_thuong"]["ngay_phan_ung"]);
        Assert.Equal(new[] { 5, 7 }, phanUngs["phan_ung_thong_thuong"]["ket_qua"].Select(x => (int)x["ma_ket_qua"]).OrderBy(x => x));
        Assert.Equal("Quay khoc", (string)phanUngs["phan_ung_thong_thuong"]["ket_qua_khac"]);
    }
}

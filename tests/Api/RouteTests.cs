/*
 * Checks the Web API routing in two passes over the same Routes table. The first resolves each
 * entry in-process, with no network, against a configuration filled by Startup's non-public
 * ConfigureWebApi, and demands that the selected Controller.Action equals the entry's third field.
 * The second sends real unauthenticated HTTP calls to HostTests.Site for the entries whose
 * selected action is marked [Authorize], so that site must be up. Both tests go through Select and
 * the static Config. Each test gathers every mismatch before asserting, so one run lists all of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using NiisApiGateway;
using Xunit;

// Every attribute route of the controllers, with the query values their actions
// need to be selected: it reaches its own action through the routes Startup gives the site, and in
// the site that scripts/start.sh runs an unauthenticated call to an [Authorize] action gets 401.
public class RouteTests
{
    /// <summary>
    /// Each entry is "METHOD path Controller.Action" with single spaces and is split on ' ', so a
    /// path may contain no space. The query values are placeholders: Web API's action selector
    /// checks only that a required simple parameter's name is present, not its value, so
    /// "tu_ngay=a" is enough to pick an action that takes a date. The method can be the only
    /// difference, as in GET quen_mat_khau?email=a and POST quen_mat_khau, which must reach
    /// QuenMatKhau and XacNhanQuenMatKhau.
    /// </summary>
    internal static readonly string[] Routes =
    {
        "POST auth Account.Login",
        "GET auth_by_token Account.DangNhapBangToken",
        "POST thay_doi_mat_khau Account.ThayDoiMatKhau",
        "POST tai_khoan/cap_nhat Account.CapNhatTaiKhoan",
        "GET tai_khoan Account.XemChiTiet",
        "GET quen_mat_khau?email=a Account.QuenMatKhau",
        "POST quen_mat_khau Account.XacNhanQuenMatKhau",
        "POST thiet_lap_mat_khau Account.ThietLapMatKhau",
        "GET bao_cao/tcmr/tcte02?loai_co_so=0&vung_mien_id=0&tinh_id=0&huyen_id=0&co_so_id=0&tu_ngay=a&toi_ngay=a&loai_so_lieu=0 BaoCaoTcmr.XemBaoCaoTcte02",
        "GET bao_cao/tcmr/tcte03?loai_co_so=0&vung_mien_id=0&tinh_id=0&huyen_id=0&co_so_id=0&tu_ngay=a&toi_ngay=a&loai_so_lieu=0 BaoCaoTcmr.XemBaoCaoTcte03",
        "GET bao_cao/tcmr/tinh_hinh_su_dung_vacxin?cap=0&vung_mien_id=0&tinh_id=0&huyen_id=0&co_so_id=0&tu_ngay=a&toi_ngay=a&loai_so_lieu=0 BaoCaoTcmr.XemBaoCaoTinhHinhSuDungVacxin",
        "GET api/qlhs_tcdv/khach_hang/tk1 BccsQlhsTcdv.GetHskh",
        "GET api/qlhs_tcdv/khach_hang/tk1/dinh_kem/1 BccsQlhsTcdv.TaiDinhKem",
        "GET can_bo CanBo.DanhSachCanBo",
        "GET co_so_tiem_chung/1 CoSoTiemChung.XemChiTiet",
        "GET co_so_tiem_chung/tim_kiem?keyword=a&page_size=1&page_number=1 CoSoTiemChung.TimKiem",
        "POST co_so_tiem_chung/tim_kiem CoSoTiemChung.TimKiemNangCao",
        "GET dan_toc DanToc.DanhSachDanToc",
        "GET don_vi_hanh_chinh/tinh_huyen_xa DanhMuc.DanhSachTinhHuyenXa",
        "GET don_vi_hanh_chinh/thon_ap?xa_id=1 DanhMuc.DanhSachThonAp",
        "GET phan_ung_sau_tiem DanhMuc.PhanUngSauTiem",
        "GET vacxin DanhMuc.DanhMucVacxin",
        "GET khang_nguyen/mui_co_ban DanhMuc.DanhSachMuiKhangNguyenCoBan",
        "GET khang_nguyen DanhMuc.DanhMucKhangNguyen",
        "GET chuc_vu DanhMuc.DanhMucChucVu",
        "GET trinh_do_chuyen_mon DanhMuc.TrinhDoChuyenMon",
        "GET ds_doi_tuong_tiem_covid DanhSachDoiTuongTiemCovid.getDSDTTiemCovid",
        "POST getToken DanhSachDoiTuongTiemCovid.Login",
        "GET ds_doi_tuong_tiem_covid/dt1 DanhSachDoiTuongTiemCovid.GetDoiTuongTiemCovid",
        "GET dashboard/tinh/solieutongquan Dashboard.SoLieuTongQuanTinh",
        "GET dashboard/tinh/bieudotcdd Dashboard.BieuDoTiemChungDayDuTinh",
        "GET dashboard/tinh/bieudotcdd_diaphuong?fromDate=a&toDate=a Dashboard.BieuDoTiemChungDayDuGiuaCacHuyen",
        "GET dashboard/tinh/bieudo_tc_khangnguyen?fromDate=a&toDate=a&khang_nguyen_id=1 Dashboard.BieuDoTiemChungKhangNguyenGiuaCacHuyen",
        "GET dashboard/tinh/bieu_do_tien_do_tiem_chung_duoi_1_tuoi?fromDate=a&toDate=a Dashboard.BieuDoTienDoTiemChungDayDuDuoi1TuoiTinh",
        "GET dashboard/tinh/bieudo_top_tc_khangnguyen?fromDate=a&toDate=a&sap_xep=1&top=1&khang_nguyen_id=1 Dashboard.BieuDoTopTiemChungTheoKhangNguyen",
        "GET dashboard/tinh/bieu_do_tiem_chung_theo_loai_hinh_dich_vu?fromDate=a&toDate=a Dashboard.BieuDoTiemTheoLoaiHinhDichVu",
        "POST dashboard/bieu_do_tien_do_tiem_chung_duoi_1_tuoi Dashboard.BieuDoTienDoTiemChungDayDuDuoi1Tuoi",
        "POST dashboard/bieudotcdd Dashboard.BieuDoTiemChungDayDu",
        "POST dashboard/bieudo_tc_khangnguyen Dashboard.BieuDoTiemChungKhangNguyen",
        "POST dat_tiem/tim_kiem DatTiem.TimKiemDatTiem",
        "POST dat_tiem/phe_duyet DatTiem.PheDuyet",
        "POST dat_tiem/tu_choi DatTiem.TuChoi",
        "GET dat_tiem/1 DatTiem.XemChiTiet",
        "GET khung_thoi_gian_dat_tiem DatTiem.GetKhungThoiGianDatTiem",
        "DELETE khung_thoi_gian_dat_tiem/1 DatTiem.XoaKhungThoiGianDatTiem",
        "POST khung_thoi_gian_dat_tiem DatTiem.ThemKhungThoiGianDatTiem",
        "GET ngay_le DatTiem.GetDsNgayLe",
        "DELETE ngay_le/1 DatTiem.XoaNgayLe",
        "POST ngay_le DatTiem.ThemNgayLe",
        "POST dich_vu/dang_ky DichVu.DangKyDichVu",
        "POST dich_vu/huy_dang_ky DichVu.HuyDangKyDichVu",
        "POST dich_vu/doi_so_dien_thoai DichVu.DoiSoDienThoai",
        "POST dich_vu/gui_tin_nhan_theo_goi DichVu.GuiTinNhanTheoGoi",
        "POST dich_vu/gui_tin_nhan_chu_dong DichVu.GuiTinNhanChuDong",
        "POST dich_vu/nap_tien DichVu.NapTien",
        "GET dich_vu/so_du DichVu.SoDuTaiKhoan",
        "GET phan_mem/dich_vu DichVu.PhanMemDichVu",
        "POST phan_mem/dang_ky DichVu.DangKy_PhanMem",
        "GET dinh_duong/dt1 DinhDuong.LichSuDinhDuong",
        "GET dinh_duong/z_score DinhDuong.ZScore",
        "POST doi_tuong DoiTuong.ThemMoiDoiTuong",
        "PUT doi_tuong DoiTuong.CapNhatDoiTuong",
        "GET doi_tuong/dt1 DoiTuong.XemThongTinChiTietDoiTuong",
        "GET doi_tuong_tiem_covid/dt1 DoiTuong.CovidXemThongTinChiTietDoiTuong",
        "GET doi_tuong/dt1/lich_su_mang_thai DoiTuong.XemLichSuMangThai",
        "POST doi_tuong/dt1/lich_su_mang_thai DoiTuong.ThemLichSuMangThai",
        "PUT doi_tuong/dt1/lich_su_mang_thai DoiTuong.CapNhatLichSuMangThai",
        "DELETE doi_tuong/dt1/lich_su_mang_thai/1 DoiTuong.XoaLichSuMangThai",
        "DELETE doi_tuong/dt1 DoiTuong.XoaThongTinDoiTuong",
        "GET doi_tuong/tim_kiem?keyword=a&loai_dia_chi=1&vung_mien_id=1&tinh_id=1&huyen_id=1&xa_id=1&gioi_tinh=1&ngay_sinh_tu_ngay=a&ngay_sinh_toi_ngay=a&don_vi_tao=1&dan_toc_id=1&page_size=1&page_number=1 DoiTuong.TimKiem",
        "POST doi_tuong/tim_kiem DoiTuong.TimKiemNangCao",
        "GET doi_tuong/dong_bo?page_number=1&page_size=1 DoiTuong.DongBoDuLieu",
        "POST doi_tuong_tiem_covid/portal/danh_sach DoiTuong.ThemMoiDanhSachDoiTuongTiemCovidPortal",
        "POST doi_tuong_tiem_covid/dat_tiem/danh_sach DoiTuong.ThemMoiDanhSachDoiTuongDatTiemCovid",
        "DELETE doi_tuong_tiem_covid/hs1 DoiTuong.XoaDoiTuongTiemCovidHssk",
        "GET ke_hoach_tiem?ngay_bat_dau_tu_ngay=a&ngay_bat_dau_toi_ngay=a&page_number=1&page_size=1&trang_thai=1 KeHoachTiem.TimKiem",
        "GET ke_hoach_tiem/1/thanh_phan_buoi_tiem KeHoachTiem.GetThanhPhanBuoiTiem",
        "POST ke_hoach_tiem/1/thanh_phan_buoi_tiem KeHoachTiem.CapNhatThanhPhanBuoiTiem",
        "POST ke_hoach_tiem/1/ket_thuc KeHoachTiem.KetThucKeHoach",
        "POST ke_hoach_tiem/1/danh_sach_hen_tiem KeHoachTiem.LayDanhSachHenTiem",
        "GET ke_hoach_tiem/1 KeHoachTiem.KeHoachTiemChiTiet",
        "POST ke_hoach_tiem/1 KeHoachTiem.CapNhatKeHoachTiem",
        "DELETE ke_hoach_tiem/1/danh_sach_hen_tiem/2 KeHoachTiem.XoaDoiTuongKhoiKeHoach",
        "GET ke_hoach_tiem/1/danh_sach_hen_tiem/2 KeHoachTiem.ThongTinHenTiemCuaDoiTuong",
        "POST ke_hoach_tiem/1/danh_sach_hen_tiem/bo_sung KeHoachTiem.BoSungDoiTuong",
        "POST ke_hoach_tiem/1/tim_kiem_doi_tuong_bo_sung KeHoachTiem.TimKiemBoSungDoiTuong",
        "GET ke_hoach_tiem/1/danh_sach_hen_tiem/2/tiep_don KeHoachTiem.LayThongTinTiepDon",
        "POST ke_hoach_tiem/1/danh_sach_hen_tiem/2/tiep_don KeHoachTiem.ThemThongTinTiepDon",
        "PUT ke_hoach_tiem/1/danh_sach_hen_tiem/2/tiep_don KeHoachTiem.CapNhatThongTinTiepDon",
        "DELETE ke_hoach_tiem/1/danh_sach_hen_tiem/2/tiep_don KeHoachTiem.XoaThongTinTiepDon",
        "GET ke_hoach_tiem/1/danh_sach_hen_tiem/2/kham_sang_loc KeHoachTiem.LayThongTinKhamSangLoc",
        "POST ke_hoach_tiem/1/danh_sach_hen_tiem/2/kham_sang_loc KeHoachTiem.ThemThongTinKhamSangLoc",
        "DELETE ke_hoach_tiem/1/danh_sach_hen_tiem/2/kham_sang_loc KeHoachTiem.XoaThongTinKhamSangLoc",
        "PUT ke_hoach_tiem/1/danh_sach_hen_tiem/2/kham_sang_loc KeHoachTiem.CapNhatThongTinKhamSangLoc",
        "GET ke_hoach_tiem/1/danh_sach_hen_tiem/2/vacxin KeHoachTiem.GetDanhSachVacxinTiem",
        "POST ke_hoach_tiem/1/danh_sach_hen_tiem/2/tinh_toan_thu_tu_mui_tiem KeHoachTiem.TinhToanMuiTiem",
        "POST ke_hoach_tiem/1/danh_sach_hen_tiem/2/vacxin KeHoachTiem.CapNhatDanhSachVacxinTiem",
        "GET ke_hoach_tiem/1/danh_sach_hen_tiem/2/thuc_hien_tiem KeHoachTiem.LayThongTinThucHienTiem",
        "POST ke_hoach_tiem/1/danh_sach_hen_tiem/2/thuc_hien_tiem KeHoachTiem.ThucHienTiem",
        "POST ke_hoach_tiem/1/danh_sach_hen_tiem/2/theo_doi_sau_tiem KeHoachTiem.TheoDoiSauTiem",
        "GET ke_hoach_tiem/1/danh_sach_hen_tiem/2/theo_doi_sau_tiem KeHoachTiem.LayThongTinTheoDoiSauTiem",
        "POST kho_vat_tu/ton_kho KhoVatTu.XemTonKho",
        "GET kho_vat_tu/ton_kho KhoVatTu.XemTonKhoTheoThamSo",
        "POST kho_vat_tu/nhap_cap_phat/tim_kiem KhoVatTu.TimKiemPhieuNhapCapPhat",
        "POST kho_vat_tu/xuat_su_dung/tim_kiem KhoVatTu.TimKiemPhieuXuatSuDung",
        "POST kho_vat_tu/xuat_cap_phat/tim_kiem KhoVatTu.TimKiemPhieuXuatCapPhat",
        "GET kho_vat_tu/xuat_cap_phat/1 KhoVatTu.XemChiTietPhieuXuatCapPhat",
        "GET kho_vat_tu/nhap_cap_phat/1 KhoVatTu.XemChiTietPhieuNhapCapPhat",
        "GET kho_vat_tu/xuat_su_dung/1 KhoVatTu.XemChiTietPhieuXuatSuDung",
        "POST kho_vat_tu/nhap_cap_phat KhoVatTu.ThemPhieuNhapCapPhat",
        "POST kho_vat_tu/xuat_su_dung KhoVatTu.ThemPhieuXuatSuDung",
        "POST kho_vat_tu/xuat_su_dung/1/cap_nhat KhoVatTu.CapNhatPhieuXuatSuDung",
        "POST kho_vat_tu/xuat_su_dung/1/xoa KhoVatTu.XoaPhieuXuatSuDung",
        "POST kho_vat_tu/nhap_cap_phat/1/xoa KhoVatTu.XoaPhieuNhapCapPhat",
        "GET lich_su_tiem/dt1/vacxin LichSuTiem.XemLichSuTiemVacXin",
        "GET lich_su_tiem/dt1 LichSuTiem.XemLichSuTiemVacxinKhangNguyen",
        "GET lich_su_tiem/dt1/khang_nguyen LichSuTiem.XemLichSuTiemKhangNguyen",
        "POST lich_su_tiem/dt1/vacxin LichSuTiem.ThemLichSuTiem",
        "POST lich_su_tiem_covid/hs1/vacxin LichSuTiem.ThemLichSuTiemCovid",
        "PUT lich_su_tiem/dt1/vacxin LichSuTiem.CapNhatLichSuTiem",
        "POST lich_su_tiem/dt1/vacxin/1/phan_ung_sau_tiem LichSuTiem.CapNhatPhanUngSauTiem",
        "GET lich_su_tiem/dt1/vacxin/1/kham_sang_loc LichSuTiem.XemThongTinKhamSangLoc",
        "DELETE lich_su_tiem/dt1/vacxin?lich_su_tiem_id=1 LichSuTiem.XoaLichSuTiem",
        "POST lich_su_tiem/kiem_tra_mui_tiem LichSuTiem.KiemTraMuiTiem",
        "POST nhan_kham_sang_loc NhanAPIKhamSangLocCovidTuHSSK.GetKetQuaKhamSangLocCovid",
        "POST lay_token NhanAPIKhamSangLocCovidTuHSSK.Login",
        "POST nhan_tiep_don NhanAPITienDonCovidTuHSSK.GetKetQuaTiepDonCovid",
        "POST ket_qua_doi_tuong_tiem_covid NhanApiKetQuaTiemCovidTuAppHSSK.GetKetQuaTiemCovid",
        "GET payment/qrcode?amount=1 Payment.GetQrCode",
        "POST api/payment/verifydata Payment.VerifyData",
        "POST api/payment/getresult Payment.GetResult",
        "POST thong_bao/tim_kiem ThongBao.TimKiemThongBao",
        "POST thong_bao/cap_nhat_trang_thai ThongBao.CapNhatTrangThai",
        "POST thong_bao/cap_nhat_trang_thai_toan_bo ThongBao.CapNhatTrangThaiToanBo",
    };

    /// <summary>
    /// Built once, by the type initializer, the first time the class is used. If StartupRoutes
    /// throws, for example because the method lookup returns null, every test in the class fails
    /// with a TypeInitializationException.
    /// </summary>
    private static readonly HttpConfiguration Config = StartupRoutes();

    private static HttpConfiguration StartupRoutes()
    {
        var config = new HttpConfiguration();
        // With NonPublic | Instance, GetMethod finds ConfigureWebApi only while it is a non-public
        // instance method. Making it public or static gives null here. Startup also needs a public
        // parameterless constructor for new Startup().
        typeof(Startup).GetMethod("ConfigureWebApi", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Startup(), new object[] { config });
        // Attribute routes are added to config.Routes only when the configuration is initialized.
        // Without this call every entry would come back as "no route".
        config.EnsureInitialized();
        return config;
    }

    /// <summary>The action Web API selects for the request, or why none is.</summary>
    internal static HttpActionDescriptor Select(string method, string path, out string error)
    {
        error = null;
        // The request never leaves the process. HostTests.Site only makes the URI absolute, and
        // the route templates are matched against its path.
        var request = new HttpRequestMessage(new HttpMethod(method), HostTests.Site + "/" + path);
        var routeData = Config.Routes.GetRouteData(request);
        // A null result means no route template matches the path, and Select reports it as "no
        // route".
        if (routeData == null)
        {
            error = "no route";
            return null;
        }
        // The controller and action selectors read the configuration and the route data from the
        // request's properties, so both must be set before selection.
        request.SetConfiguration(Config);
        request.SetRouteData(routeData);
        try
        {
            // Web API's selectors throw HttpResponseException when no controller or action fits,
            // typically NotFound, or MethodNotAllowed when the path matches but the verb does not.
            // The status name becomes the error, e.g. "MethodNotAllowed".
            var controller = Config.Services.GetHttpControllerSelector().SelectController(request);
            // The action selector takes the candidate actions from the context's
            // ControllerDescriptor, so it must be set from the controller just selected.
            return Config.Services.GetActionSelector().SelectAction(new HttpControllerContext(Config, routeData, request) { ControllerDescriptor = controller });
        }
        catch (HttpResponseException e)
        {
            error = e.Response.StatusCode.ToString();
        }
        catch (InvalidOperationException e)
        {
            error = e.Message;
        }
        return null;
    }

    [Fact]
    public void EveryRoute_SelectsItsOwnControllerAction()
    {
        var wrong = new List<string>();
        foreach (var route in Routes.Select(r => r.Split(' ')))
        {
            string error;
            var action = Select(route[0], route[1], out error);
            // ControllerName comes without the "Controller" suffix, and ActionName is the method
            // name unless [ActionName] renames it. CanBoController.DanhSachCanBo therefore yields
            // "CanBo.DanhSachCanBo". On failure the error text is compared instead, so it can
            // never equal route[2].
            var found = action == null ? error : action.ControllerDescriptor.ControllerName + "." + action.ActionName;
            // A failing entry is recorded with what was found, e.g. "GET can_bo
            // CanBo.DanhSachCanBo -> MethodNotAllowed".
            if (found != route[2])
                wrong.Add(string.Join(" ", route) + " -> " + found);
        }
        Assert.True(wrong.Count == 0, string.Join("\n", wrong));
    }

    [Fact]
    public void AuthorizeActions_AnswerUnauthenticatedCallsWith401_InTheSite()
    {
        // The client sets no Authorization header, so every call below is anonymous.
        var http = new HttpClient();
        var wrong = new List<string>();
        foreach (var route in Routes.Select(r => r.Split(' ')))
        {
            string error;
            var action = Select(route[0], route[1], out error);
            // The action is found by the same in-process selection as the first test. Entries it
            // cannot resolve are skipped here and left to that test. GetCustomAttributes on the
            // action descriptor reads only the action method's attributes, so an action guarded
            // only by a controller-level or global [Authorize] is skipped. So is one that also
            // carries [AllowAnonymous].
            if (action == null || !action.GetCustomAttributes<AuthorizeAttribute>().Any() || action.GetCustomAttributes<AllowAnonymousAttribute>().Any())
                continue;
            // The request has no body, even for POST and PUT. Authorization filters run before
            // parameter binding, so an [Authorize] action should answer 401 before its missing
            // body matters.
            var request = new HttpRequestMessage(new HttpMethod(route[0]), HostTests.Site + "/" + route[1]);
            // The call blocks on Result. Any status other than 401 counts as wrong, including 404
            // or 500 from a site that is misrouted or failing, and is recorded as a number, e.g.
            // "-> 200".
            var status = http.SendAsync(request).Result.StatusCode;
            if (status != HttpStatusCode.Unauthorized)
                wrong.Add(string.Join(" ", route) + " -> " + (int)status);
        }
        // Every anonymous call that got something other than 401 is listed in the failure message,
        // one per line.
        Assert.True(wrong.Count == 0, string.Join("\n", wrong));
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Business.Business;
using Business.Business.NiisBusiness;
using Business.CommonBusiness.DanhMuc;
using Business.CommonBusiness.DichVuTCDV;
using Business.CommonBusiness.KeHoachTiem;
using Model.TCMR;
using Xunit;

// The account, facility, dashboard and payment jobs through the business classes the controllers
// call, on the Oracle database stand-in. Every test builds its own province, district and rows.
public class NiisJobsTests
{
    static long next;
    static readonly GenericBussiness<object> db = new GenericBussiness<object>();

    static string Unique(string name) => name + " " + DateTime.UtcNow.Ticks + "-" + Interlocked.Increment(ref next);

    static decimal Insert(string sql, string idSql, object param)
    {
        db.Execute(sql, param);
        return db.QueryFirst<decimal>(idSql, param);
    }

    static (decimal tinh, decimal huyen, string ma) NewDistrict()
    {
        var ma = Unique("H");
        var tinh = Insert("INSERT INTO TINH (TENTINH, IS_ACTIVE, GSO_ID) VALUES (:Ma, 0, :Ma)", "SELECT TINH_ID FROM TINH WHERE GSO_ID = :Ma", new { Ma = ma });
        var huyen = Insert("INSERT INTO HUYEN (TINH_ID, TENHUYEN, IS_ACTIVE, GEO_CODE, GSO_ID) VALUES (:Tinh, :Ma, 0, :Ma, :Ma)",
            "SELECT HUYEN_ID FROM HUYEN WHERE GSO_ID = :Ma", new { Tinh = tinh, Ma = ma });
        return (tinh, huyen, ma);
    }

    static decimal NewCoSo(string ten, decimal tinh, decimal huyen, short phanLoai = 0)
    {
        return Insert("INSERT INTO COSOTIEMCHUNG (TENCOSO, TINH_ID, HUYEN_ID, PHANLOAI, HINHTHUC, IS_ACTIVE, EMAIL) VALUES (:Ten, :Tinh, :Huyen, :PhanLoai, 3, 0, :Ten)",
            "SELECT COSO_ID FROM COSOTIEMCHUNG WHERE EMAIL = :Ten", new { Ten = ten, Tinh = tinh, Huyen = huyen, PhanLoai = phanLoai });
    }

    [Fact]
    public void Account_IsReadWithItsFacility_ForTheTokenAndTheLoginReply()
    {
        var (tinh, huyen, ma) = NewDistrict();
        var coSo = NewCoSo(Unique("Trung tâm y tế"), tinh, huyen);
        var tenDangNhap = Unique("ttyt");
        var nguoiDung = Insert("INSERT INTO DM_NGUOIDUNG (TENDANGNHAP, COSO_ID, DM_VAITRO_ID, TRANGTHAI, IS_ACTIVE) VALUES (:Ten, :CoSo, 3, 1, 0)",
            "SELECT DM_NGUOIDUNG_ID FROM DM_NGUOIDUNG WHERE TENDANGNHAP = :Ten", new { Ten = tenDangNhap, CoSo = coSo });

        Assert.Equal(coSo, new CosotiemchungBusiness(new Entities()).GetCoSoByNguoiDungID(nguoiDung).COSO_ID);
        var taiKhoan = new DmNguoidungBusiness(new Entities()).ThongTinTaiKhoan(nguoiDung);
        Assert.Equal((tenDangNhap, (short?)3, (short?)1), (taiKhoan.ten_dang_nhap, taiKhoan.ma_vai_tro, taiKhoan.trang_thai));
        // A district facility (HINHTHUC 3) carries its district's name and geo code.
        Assert.Equal((coSo, ma, ma), (taiKhoan.co_so.co_so_id, taiKhoan.co_so.ten_huyen, taiKhoan.co_so.geo_code));
        Assert.Equal((nguoiDung, (int?)(int)coSo), (new DmNguoidungBusiness(new Entities()).GetUserInfoNew(tenDangNhap).UserID, new DmNguoidungBusiness(new Entities()).GetUserInfoNew(tenDangNhap).CoSoTiemID));
        Assert.Null(new DmNguoidungBusiness(new Entities()).ThongTinTaiKhoan(-1));
    }

    [Fact]
    public async Task FacilitySearch_PagesByName_AndFiltersByKind()
    {
        var (tinh, huyen, _) = NewDistrict();
        var ten = Unique("Phòng tiêm Hoa Sen");
        var benhVien = NewCoSo(ten + " B", tinh, huyen, 2);
        var tram = NewCoSo(ten + " A", tinh, huyen, 0);
        var business = new CosotiemchungBusiness(new Entities());

        // The keyword matches in any case; page 2 of size 1 holds the second name in order.
        Assert.Equal(2, await business.TimKiemCount(ten.ToUpper()));
        Assert.Equal(new[] { benhVien }, (await business.TimKiemCoSo(ten, 2, 1)).Select(x => (decimal)x.CO_SO_ID));
        var input = new TimKiemCoSoTiemChungInput { TuKhoa = ten, LoaiCoSo = 0, PageNumber = 1, PageSize = 10 };
        Assert.Equal(new[] { tram }, (await business.TimKiemCoSoTiemChungNangCao(input)).Select(x => (decimal)x.CO_SO_ID));
        Assert.Equal(1, await business.TimKiemCoSoTiemChungNangCaoCount(input));
    }

    [Fact]
    public void Dashboard_FullImmunisation_CountsChildrenUnderOne_DoneWithinThePeriod()
    {
        var (tinh, huyen, _) = NewDistrict();
        var thang = DateTime.Today.AddMonths(-1);
        Action<DateTime, short?, DateTime?> tre = (ngaySinh, tcdd, ngayTcdd) => db.Execute(
            @"INSERT INTO DOI_TUONG_2 (XA_ID, HUYEN_ID, TINH_ID, TINH_DANG_KY_ID, HUYEN_DANG_KY_ID, NGAY_SINH, IS_ACTIVE, TIEM_CHUNG_DAY_DU, NGAY_TIEM_CHUNG_DAY_DU)
              VALUES (0, :Huyen, :Tinh, :Tinh, :Huyen, :NgaySinh, 0, :Tcdd, :NgayTcdd)", new { Tinh = tinh, Huyen = huyen, NgaySinh = ngaySinh, Tcdd = tcdd, NgayTcdd = ngayTcdd });
        tre(thang.AddMonths(-10), 1, thang);               // under one, done in the period
        tre(thang.AddMonths(-9), 1, thang.AddMonths(-2));   // under one, done before it
        tre(thang.AddMonths(-8), null, null);             // under one, not done
        tre(thang.AddMonths(-20), 1, thang);               // too old to count

        var tuNgay = new DateTime(thang.Year, thang.Month, 1).ToString("dd/MM/yyyy");
        var denNgay = new DateTime(thang.Year, thang.Month, DateTime.DaysInMonth(thang.Year, thang.Month)).ToString("dd/MM/yyyy");
        var dong = Assert.Single(new DashboardBusiness(new Entities()).TyLeTCDDGiuaCacHuyen(tuNgay, denNgay, (int)tinh));
        Assert.Equal(((int?)(int)huyen, (int?)3, (int?)1), (dong.DIAPHUONG_ID, dong.TONG_SO_TRE, dong.SO_DOI_TUONG_TCDD));
        Assert.Equal(3, new DashboardBusiness(new Entities()).SoLieuDoiTuongTongQuanTinh((int)tinh).TongTreEmDuoi1Tuoi);
    }

    [Fact]
    public void Plan_AddedChild_GetsAVaccineListOfItsOwn_AndCannotBeAddedTwice()
    {
        var ma = Unique("KH");
        var keHoach = Insert("INSERT INTO KE_HOACH_TIEM (SO_NGAY_TIEM, IS_ACTIVE, DIA_DIEM_TIEM) VALUES (1, 0, :Ma)", "SELECT KE_HOACH_TIEM_ID FROM KE_HOACH_TIEM WHERE DIA_DIEM_TIEM = :Ma", new { Ma = ma });
        var ngay = new { KeHoach = keHoach, Ngay = DateTime.Today };
        var ngayTiem = Insert("INSERT INTO KE_HOACH_TIEM_CHI_TIET (KE_HOACH_TIEM_ID, THU_TU_NGAY_TIEM, NGAY_DU_DINH_TIEM, IS_ACTIVE) VALUES (:KeHoach, 1, :Ngay, 0)",
            "SELECT KE_HOACH_TIEM_CHI_TIET_ID FROM KE_HOACH_TIEM_CHI_TIET WHERE KE_HOACH_TIEM_ID = :KeHoach", ngay);
        db.Execute("INSERT INTO DANH_SACH_VACXIN_TIEM (KE_HOACH_TIEM_CHI_TIET_ID, MUI_TIEM_ID, VACXIN_ID, THU_TU_MUI_TIEM, IS_ACTIVE) VALUES (:Id, 0, 1, 1, 0)", new { Id = ngayTiem });
        db.Execute("INSERT INTO DOI_TUONG_2 (XA_ID, HUYEN_ID, TINH_ID, MA_DOI_TUONG, IS_ACTIVE) VALUES (0, 0, 0, :Ma, 0)", new { Ma = ma });
        var input = new List<BoSungDoiTuongInputDto> { new BoSungDoiTuongInputDto { MaDoiTuong = ma, KeHoachTiemId = (long)keHoach, ThuTuNgayTiem = 1, ThoiGianTiem = 1 } };

        var danhSach = (long)Assert.Single(new NiisKeHoachTiemBusiness(new Entities()).BoSungDoiTuongVaoKeHoach(input, 7));
        Assert.Equal(new[] { (1, 1) }, new NiisKeHoachTiemBusiness(new Entities()).GetDanhSachVacxinTiem((long)keHoach, danhSach).Select(x => (x.vacxin_id, x.thu_tu_mui_tiem)));
        new NiisKeHoachTiemBusiness(new Entities()).CapNhatDanhSachVacxinTiem(new List<DanhSachVacxinTiemDto> { new DanhSachVacxinTiemDto { vacxin_id = 5, thu_tu_mui_tiem = 2 } }, (long)keHoach, danhSach);

        Assert.Equal(new[] { (5, 2) }, new NiisKeHoachTiemBusiness(new Entities()).GetDanhSachVacxinTiem((long)keHoach, danhSach).Select(x => (x.vacxin_id, x.thu_tu_mui_tiem)));
        // The other children of the day keep the day's list.
        Assert.Equal(1, db.QueryFirst<int>("SELECT COUNT(1) FROM DANH_SACH_VACXIN_TIEM WHERE KE_HOACH_TIEM_CHI_TIET_ID = :Id AND IS_ACTIVE = 0", new { Id = ngayTiem }));
        Assert.Null(new NiisKeHoachTiemBusiness(new Entities()).LayThongTinKhamSangLoc((long)keHoach, danhSach));
        Assert.Throws<Business.Exceptions.UserFriendlyException>(() => new NiisKeHoachTiemBusiness(new Entities()).BoSungDoiTuongVaoKeHoach(input, 7));
    }

    // The gateway signs as the merchant does: HMAC-SHA1 with the shared key, in Base64.
    static string Ky(params string[] duLieu)
    {
        using (var hmac = new System.Security.Cryptography.HMACSHA1(System.Text.Encoding.UTF8.GetBytes(System.Configuration.ConfigurationManager.AppSettings["VTPAY_HASH_KEY"] ?? "")))
            return Convert.ToBase64String(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string.Concat(duLieu))));
    }

    [Fact]
    public async Task Payment_CreditsTheAgentOnce_OnlyForAPaidSignedResult()
    {
        var (tinh, huyen, _) = NewDistrict();
        var coSo = NewCoSo(Unique("Phòng tiêm dịch vụ"), tinh, huyen, 1);
        var daiLy = Insert("INSERT INTO TCDV_DAI_LY (CO_SO_ID, MA_DAI_LY, SO_DU_TAI_KHOAN, IS_ACTIVE) VALUES (:CoSo, :Ma, 0, 0)",
            "SELECT DAI_LY_ID FROM TCDV_DAI_LY WHERE CO_SO_ID = :CoSo", new { CoSo = coSo, Ma = Unique("DL") });
        var payment = new NiisPaymentBusiness();
        var order = await payment.GetQrCode(150000, (int)coSo);
        // The QR code carries the order; its last field signs billcode, merchant, order and amount.
        var sign = order.QrCode.Split('|').Last();
        Func<decimal?> soDu = () => db.QueryFirst<decimal?>("SELECT SO_DU_TAI_KHOAN_VTPAY FROM TCDV_DAI_LY WHERE DAI_LY_ID = :Id", new { Id = daiLy });

        var verify = await payment.VerifyData(new PaymentVerifyDataInput { billcode = order.BillCode, merchant_code = order.MerchantCode, order_id = order.OrderId, check_sum = "sai" });
        Assert.Equal("01", verify.error_code);
        var forged = await payment.GetResult(new PaymentGetResultInput { billcode = order.BillCode, merchant_code = order.MerchantCode, order_id = order.OrderId, payment_status = 1, trans_amount = 150000, check_sum = sign });
        Assert.Equal("01", forged.error_code);
        Assert.Null(soDu());

        verify = await payment.VerifyData(new PaymentVerifyDataInput { billcode = order.BillCode, merchant_code = order.MerchantCode, order_id = order.OrderId,
            check_sum = Ky(order.BillCode, order.MerchantCode, order.OrderId) });
        Assert.Equal(("00", (decimal?)150000), (verify.error_code, verify.trans_amount));
        var paid = new PaymentGetResultInput { billcode = order.BillCode, merchant_code = order.MerchantCode, order_id = order.OrderId, payment_status = 1,
            trans_amount = 150000, vt_transaction_id = "VT1", check_sum = Ky(order.BillCode, order.MerchantCode, order.OrderId, "1", "150000", "VT1") };
        Assert.Equal("00", (await payment.GetResult(paid)).error_code);
        Assert.Equal(150000m, soDu());
        // A paid order is closed: the same result again is refused and credits nothing.
        Assert.Equal("01", (await payment.GetResult(paid)).error_code);
        Assert.Equal(150000m, soDu());

        await Assert.ThrowsAsync<Business.Exceptions.UserFriendlyException>(() => payment.GetQrCode(0, (int)coSo));
    }
}

/*
 * Serves the authenticated dashboard endpoints that feed vaccination charts for a province,
 * district or commune. Each endpoint parses the user id from the token and loads that user's
 * vaccination facility, whose PHANLOAI, HINHTHUC and TINH_ID, HUYEN_ID or XA_ID decide which area
 * may be queried. The GET routes under dashboard/tinh work on the facility's own province and its
 * districts. The POST routes instead take a level (cap) and an area GSO id in the body, check that
 * area against the facility, validate a dd/MM/yyyy date range and then ask DashboardBusiness for
 * the figures. Success and failure both go out through InitialResponse, with code 100 or 500 in
 * the body, and every InitialResponse call here carries HTTP 200.
 */
using Business.Business;
using Business;
using Business.CommonBusiness;
using Business.CommonBusiness.Dashboard;
using Business.CommonBusiness.NiisBO;
using Model.TCMR;
using NiisApiGateway.Models;
using NiisApiGateway.Models.Dashboard;
using NiisApiGateway.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace NiisApiGateway.Controllers
{
    /// <summary>
    /// With an empty prefix, each Route attribute below is the complete path of its action.
    /// </summary>
    [RoutePrefix("")]
    public class DashboardController : BaseController
    {
        /// <summary>
        /// Returns the subject totals for the whole province that the caller's facility belongs to.
        /// The only requirement is that the facility can be found and has a province id.
        /// </summary>
        [Route("dashboard/tinh/solieutongquan")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage SoLieuTongQuanTinh()
        {
            SoLieuTongQuanDoiTuongBO soLieuTongQuan = new SoLieuTongQuanDoiTuongBO();
            // The token's user id must be numeric. decimal.Parse throws otherwise, and because
            // this action has no try block, that exception propagates out of the action.
            decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
            COSOTIEMCHUNG cosotiemchung = Get<CosotiemchungBusiness>().GetCoSoByNguoiDungID(cosotiemchungId);
            // The (int) cast on TINH_ID throws when the facility has no province, so a facility
            // without one cannot reach the business call.
            soLieuTongQuan = Get<DashboardBusiness>().SoLieuDoiTuongTongQuanTinh((int)cosotiemchung.TINH_ID);
            Random rd = new Random();
            SoLieuTongQuanOutput soLieuTongQuanOutput = new SoLieuTongQuanOutput()
            {
                TongDoiTuong = soLieuTongQuan.TongDoiTuong,
                TreDuoi1Tuoi = soLieuTongQuan.TongTreEmDuoi1Tuoi,
                Tre1T5T = soLieuTongQuan.TongTreEmTu9Den12Thang,
                Tre2T10T = soLieuTongQuan.TongTreEmTu18Den24Thang,
                Tre18Th24Th = soLieuTongQuan.TongTreEmTu18Den24Thang,
                PhuNu15T35T = soLieuTongQuan.TongPhuNu,
                PhuNuCoThai = soLieuTongQuan.TongPhuNuCoThai
            };
            // Code 100 with NiisResources.SUCCESS is the success envelope that every endpoint in
            // this controller uses.
            return InitialResponse(100, NiisResources.SUCCESS, soLieuTongQuanOutput, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns the full-vaccination rate per district of the caller's province for the current
        /// calendar month, with no dates taken from the request.
        /// </summary>
        [Route("dashboard/tinh/bieudotcdd")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage BieuDoTiemChungDayDuTinh()
        {
            string fromDate = "";
            string toDate = "";
            // DaysInMonth returns 28 to 31, so the day part of toDate always has the two digits
            // that the dd/MM/yyyy format expects.
            int numberOfDaysInCurrentMonth = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
            // Months 1 to 9 get a leading zero so both strings match dd/MM/yyyy. For example,
            // March gives "01/03/<year>" to "31/03/<year>", while October skips the padding and
            // gives "01/10/<year>" to "31/10/<year>".
            if (DateTime.Now.Month < 10)
            {
                fromDate = "01/0" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
                toDate = numberOfDaysInCurrentMonth + "/0" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
            }
            else
            {
                fromDate = "01/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
                toDate = numberOfDaysInCurrentMonth + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
            }
            DashboardBusiness _dashboardBus = Get<DashboardBusiness>();
            decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
            COSOTIEMCHUNG cosotiemchung = Get<CosotiemchungBusiness>().GetCoSoByNguoiDungID(cosotiemchungId);
            // The built strings go to the business layer as they are, in the same format that the
            // POST endpoints pass through from the request body.
            List<TyLeTiemChungDayDu> _output = _dashboardBus.TyLeTCDDGiuaCacHuyen(fromDate, toDate, (int)cosotiemchung.TINH_ID);
            return InitialResponse(100, NiisResources.SUCCESS, _output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Builds one chart row per district of the caller's province.
        /// </summary>
        [Route("dashboard/tinh/bieudotcdd_diaphuong")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage BieuDoTiemChungDayDuGiuaCacHuyen(string fromDate, string toDate)
        {
            decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
            COSOTIEMCHUNG cosotiemchung = Get<CosotiemchungBusiness>().GetCoSoByNguoiDungID(cosotiemchungId);
            // Only a facility of the FIX class at province level passes this check; any other
            // facility gets ERROR_NOT_AUTHORIZED. A facility that cannot be found causes a
            // NullReferenceException here, and nothing in this action catches it.
            if (cosotiemchung.PHANLOAI != (int)CommonConstants.CoSoTiemPhanLoai.FIX || cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Tinh)
                return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
            HuyenBusiness _hBus = Get<HuyenBusiness>();
            // The rows follow the order that GetHuyenByTinhId returns. A province with no
            // districts yields an empty list, which is still reported as a success.
            List<HUYEN> _hList = _hBus.GetHuyenByTinhId((int)cosotiemchung.TINH_ID);
            List<BieuDoTiemChungDayDuOutput> _output = new List<BieuDoTiemChungDayDuOutput>();
            Random rd = new Random();
            foreach (var item in _hList)
            {
                BieuDoTiemChungDayDuOutput _item = new BieuDoTiemChungDayDuOutput()
                {
                    DIA_PHUONG_ID = item.HUYEN_ID,
                    TEN_DIA_PHUONG = item.TENHUYEN,
                    CAP_DIA_PHUONG = 3,
                    GEO_CODE = item.GEO_CODE,
                    TongDoiTuong = rd.Next(100000, 150000)
                };
                _item.TiemChungDayDu = rd.Next(0, _item.TongDoiTuong);
                _output.Add(_item);
            }
            return InitialResponse(100, NiisResources.SUCCESS, _output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Builds one row per district of the caller's province for a single antigen named by
        /// khang_nguyen_id.
        /// </summary>
        [Route("dashboard/tinh/bieudo_tc_khangnguyen")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage BieuDoTiemChungKhangNguyenGiuaCacHuyen(string fromDate, string toDate, int khang_nguyen_id)
        {
            decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
            COSOTIEMCHUNG cosotiemchung = Get<CosotiemchungBusiness>().GetCoSoByNguoiDungID(cosotiemchungId);
            // Same gate as the other dashboard/tinh endpoints: the facility must be of the FIX
            // class and at province level.
            if (cosotiemchung.PHANLOAI != (int)CommonConstants.CoSoTiemPhanLoai.FIX || cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Tinh)
                return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
            HuyenBusiness _hBus = Get<HuyenBusiness>();
            List<HUYEN> _hList = _hBus.GetHuyenByTinhId((int)cosotiemchung.TINH_ID);
            KhangnguyenBusiness knBus = Get<KhangnguyenBusiness>();
            // Only an antigen whose IS_ACTIVE equals 0 and whose id matches the request is
            // accepted. An unknown id, or one that fails the filter, ends the request with
            // ERROR_SERVER before any row is built.
            KHANGNGUYEN khang_nguyen = knBus.All.Where(k => k.IS_ACTIVE == 0 && k.KHANGNGUYEN_ID == khang_nguyen_id).FirstOrDefault();
            if (khang_nguyen == null)
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            List<BieuDoTiemChungKhangNguyenOutput> _output = new List<BieuDoTiemChungKhangNguyenOutput>();
            Random rd = new Random();
            foreach (var item in _hList)
            {
                BieuDoTiemChungKhangNguyenOutput _item = new BieuDoTiemChungKhangNguyenOutput()
                {
                    DIA_PHUONG_ID = item.HUYEN_ID,
                    TEN_DIA_PHUONG = item.TENHUYEN,
                    CAP_DIA_PHUONG = 3,
                    GEO_CODE = item.GEO_CODE,
                    KHANG_NGUYEN_ID = khang_nguyen.KHANGNGUYEN_ID,
                    TEN_KHANG_NGUYEN = khang_nguyen.TENKHANGNGUYEN,
                    TongDoiTuong = rd.Next(100000, 150000)
                };
                _item.DaTiem = rd.Next(0, _item.TongDoiTuong);
                _output.Add(_item);
            }
            return InitialResponse(100, NiisResources.SUCCESS, _output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns month-by-month progress rows for the caller's province between two request
        /// dates.
        /// </summary>
        [Route("dashboard/tinh/bieu_do_tien_do_tiem_chung_duoi_1_tuoi")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage BieuDoTienDoTiemChungDayDuDuoi1TuoiTinh(string fromDate, string toDate)
        {
            decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
            COSOTIEMCHUNG cosotiemchung = Get<CosotiemchungBusiness>().GetCoSoByNguoiDungID(cosotiemchungId);
            if (cosotiemchung.PHANLOAI != (int)CommonConstants.CoSoTiemPhanLoai.FIX || cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Tinh)
                return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
            // Both dates must parse as dd/MM/yyyy. ParseExact throws on null, empty or mismatched
            // input, and each catch turns that into ERROR_DATE_INVALID, so the first bad date ends
            // the request.
            DateTime? tungay = null;
            try
            {
                tungay = DateTime.ParseExact(fromDate, "dd/MM/yyyy", null);
            }
            catch (Exception ex)
            {
                return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
            }
            DateTime? denngay = null;
            try
            {
                denngay = DateTime.ParseExact(toDate, "dd/MM/yyyy", null);
            }
            catch (Exception ex)
            {
                return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
            }
            // Only the month numbers and the start year are used below; the day parts of both
            // dates play no further role.
            int tungayMonth = tungay.Value.Month;
            int denngayMonth = denngay.Value.Month;
            int nam = tungay.Value.Year;
            int namDen = denngay.Value.Year;

            List<BieuDoTienDoTiemChungDayDuDuoi1Tuoi> _output = new List<BieuDoTienDoTiemChungDayDuDuoi1Tuoi>();
            Random rd = new Random();
            // Produces one row per month number from the start month to the end month, inclusive.
            // For example, 15/02 to 10/05 gives months 2, 3, 4 and 5. If the end month is smaller
            // than the start month, the loop never runs and the list is empty.
            for (int i = tungayMonth; i <= denngayMonth; i++)
            {
                BieuDoTienDoTiemChungDayDuDuoi1Tuoi _bieudo = new BieuDoTienDoTiemChungDayDuDuoi1Tuoi();
                _bieudo.Thang = i;
                // Every row takes the year of the start date, whatever the year of the end date.
                _bieudo.Nam = nam;
                _bieudo.TCCD = rd.Next(10, 120);
                // Random.Next(min, max) throws when max is below min, and Math.Max keeps the bound
                // at least TCCD. With a single month, 120 * 0 = 0, so the bound becomes TCCD and
                // Next returns exactly TCCD.
                _bieudo.TongSoDoiTuong = rd.Next(_bieudo.TCCD, Math.Max(_bieudo.TCCD, 120 * (denngayMonth - tungayMonth)));
                _output.Add(_bieudo);
            }
            return InitialResponse(100, NiisResources.SUCCESS, _output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Builds antigen rows for at most top districts of the caller's province.
        /// </summary>
        [Route("dashboard/tinh/bieudo_top_tc_khangnguyen")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage BieuDoTopTiemChungTheoKhangNguyen(string fromDate, string toDate, int sap_xep, int top, int khang_nguyen_id)
        {
            decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
            COSOTIEMCHUNG cosotiemchung = Get<CosotiemchungBusiness>().GetCoSoByNguoiDungID(cosotiemchungId);
            if (cosotiemchung.PHANLOAI != (int)CommonConstants.CoSoTiemPhanLoai.FIX || cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Tinh)
                return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
            // Both date strings are validated in the same way as in the other endpoints; a failure
            // returns ERROR_DATE_INVALID.
            DateTime tungay;
            try
            {
                tungay = DateTime.ParseExact(fromDate, "dd/MM/yyyy", null);
            }
            catch (Exception ex)
            {
                return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
            }
            DateTime denngay;
            try
            {
                denngay = DateTime.ParseExact(toDate, "dd/MM/yyyy", null);
            }
            catch (Exception ex)
            {
                return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
            }
            KhangnguyenBusiness knBus = Get<KhangnguyenBusiness>();
            // The antigen must exist and have IS_ACTIVE equal to 0, otherwise the request ends
            // with ERROR_SERVER.
            KHANGNGUYEN khang_nguyen = knBus.All.Where(k => k.IS_ACTIVE == 0 && k.KHANGNGUYEN_ID == khang_nguyen_id).FirstOrDefault();
            if (khang_nguyen == null)
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            HuyenBusiness _hBus = Get<HuyenBusiness>();
            // Take keeps the first top districts in the order GetHuyenByTinhId returns them. A top
            // of 0 or less yields no rows, and a top larger than the district count yields every
            // district.
            var hList = _hBus.GetHuyenByTinhId((int)cosotiemchung.TINH_ID).Take(top);
            List<BieuDoTiemChungKhangNguyenOutput> _output = new List<BieuDoTiemChungKhangNguyenOutput>();
            Random rd = new Random();
            foreach (var item in hList)
            {
                BieuDoTiemChungKhangNguyenOutput _item = new BieuDoTiemChungKhangNguyenOutput()
                {
                    DIA_PHUONG_ID = item.HUYEN_ID,
                    TEN_DIA_PHUONG = item.TENHUYEN,
                    CAP_DIA_PHUONG = 3,
                    GEO_CODE = item.GEO_CODE,
                    KHANG_NGUYEN_ID = khang_nguyen.KHANGNGUYEN_ID,
                    TEN_KHANG_NGUYEN = khang_nguyen.TENKHANGNGUYEN,
                    TongDoiTuong = rd.Next(100000, 150000)
                };
                _item.DaTiem = rd.Next(0, _item.TongDoiTuong);
                _output.Add(_item);
            }
            return InitialResponse(100, NiisResources.SUCCESS, _output, HttpStatusCode.OK);
        }

        /// <summary>
        /// Builds one row per requested antigen, each paired with the dose order at the same index
        /// of ds_thu_tu_mui_tiem.
        /// </summary>
        [Route("dashboard/tinh/bieu_do_tiem_chung_theo_loai_hinh_dich_vu")]
        [HttpGet]
        [Authorize]
        public HttpResponseMessage BieuDoTiemTheoLoaiHinhDichVu(string fromDate, string toDate, [FromUri] int[] ds_khang_nguyen, [FromUri] int[] ds_thu_tu_mui_tiem)
        {
            decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
            COSOTIEMCHUNG cosotiemchung = Get<CosotiemchungBusiness>().GetCoSoByNguoiDungID(cosotiemchungId);
            // Only a facility of the FIX class at province level may call this endpoint.
            if (cosotiemchung.PHANLOAI != (int)CommonConstants.CoSoTiemPhanLoai.FIX || cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Tinh)
                return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
            DateTime tungay;
            try
            {
                tungay = DateTime.ParseExact(fromDate, "dd/MM/yyyy", null);
            }
            catch (Exception ex)
            {
                return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
            }
            DateTime denngay;
            try
            {
                denngay = DateTime.ParseExact(toDate, "dd/MM/yyyy", null);
            }
            catch (Exception ex)
            {
                return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
            }

            KhangnguyenBusiness knBus = Get<KhangnguyenBusiness>();

            // Loads the requested antigens that pass the IS_ACTIVE == 0 filter once, so the loop
            // below can match them in memory instead of querying per item.
            List<KHANGNGUYEN> _khList = knBus.All.Where(k => k.IS_ACTIVE == 0 && ds_khang_nguyen.Contains(k.KHANGNGUYEN_ID)).ToList();
            List<BieuDoTiemKhangNguyenLoaiHinhDichVuOutput> _output = new List<BieuDoTiemKhangNguyenLoaiHinhDichVuOutput>();
            Random rd = new Random();
            // The loop follows the request array, not the loaded list. A duplicated antigen id
            // therefore produces a repeated row, and the output order is the request order.
            for (int i = 0; i < ds_khang_nguyen.Length; i++)
            {
                KHANGNGUYEN kh = _khList.Where(k => k.KHANGNGUYEN_ID == ds_khang_nguyen[i]).FirstOrDefault();
                // Any id without a loaded antigen, or a dose list shorter than the antigen list,
                // fails the whole request with ERROR_SERVER. For example, antigens [a, b] with
                // doses [1] fail at i = 1. Extra dose entries are ignored, and an empty antigen
                // list returns an empty success.
                if (kh == null || ds_thu_tu_mui_tiem == null || i >= ds_thu_tu_mui_tiem.Length)
                    return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
                BieuDoTiemKhangNguyenLoaiHinhDichVuOutput _item = new BieuDoTiemKhangNguyenLoaiHinhDichVuOutput()
                {
                    KHANG_NGUYEN_ID = kh.KHANGNGUYEN_ID,
                    TEN_KHANG_NGUYEN = kh.TENKHANGNGUYEN,
                    THU_TU_MUI_TIEM = ds_thu_tu_mui_tiem[i],
                    SO_TIEM_MO_RONG = rd.Next(100),
                    SO_TIEM_DICH_VU = rd.Next(100),
                    SO_LUONG_CAN_TIEM = rd.Next(200, 300)
                };
                _output.Add(_item);
            }
            return InitialResponse(100, NiisResources.SUCCESS, _output, HttpStatusCode.OK);
        }
        /// <summary>
        /// Returns the under-one-year full-vaccination progress for a province, district or commune
        /// chosen in the body, as parallel arrays ready for a chart.
        /// </summary>
        [Route("dashboard/bieu_do_tien_do_tiem_chung_duoi_1_tuoi")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage BieuDoTienDoTiemChungDayDuDuoi1Tuoi([FromBody] DataDashboardTienDoTCDDDuoi1TuoiBO data)
        {
            DashboardBusiness _dashboardBus = Get<DashboardBusiness>();
            CosotiemchungBusiness _cosotiemchungBus = Get<CosotiemchungBusiness>();
            TinhBusiness _tinhBus = Get<TinhBusiness>();
            HuyenBusiness _huyenBus = Get<HuyenBusiness>();
            XaBusiness _xaBus = Get<XaBusiness>();
            // From the token parse onward everything runs inside this try, so any exception,
            // including a member access on a null area lookup, is logged and answered with
            // ERROR_SERVER.
            try
            {
                decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
                COSOTIEMCHUNG cosotiemchung = _cosotiemchungBus.GetCoSoByNguoiDungID(cosotiemchungId);

                // The facility must be of the FIX class and sit at province, district or commune
                // level; the checks that follow narrow down which areas each of these levels may
                // request.
                if (cosotiemchung.PHANLOAI != (int)CommonConstants.CoSoTiemPhanLoai.FIX || (cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Tinh && cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Huyen && cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Xa))
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);

                // A province-level facility may ask for commune, district or province level, and
                // any other cap value is refused.
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Tinh && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Xa && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Huyen && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Tinh)
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                // The three blocks here run for every facility type. Each one resolves the
                // requested area up to its province and requires it to be the facility's province;
                // a commune is traced through its district's TINH_ID.
                if (data.cap == (int)CommonConstants.DiaDiemHanhChinh.Xa)
                {
                    var _xa = _xaBus.GetXaByGSOID(data.diaBanID);
                    var _huyen = _huyenBus.GetHuyenById(_xa.HUYEN_ID);
                    // Converting TINH_ID to int? lets the lifted != compare it with the area's
                    // province id. A facility without a province compares unequal to any area that
                    // has one, so the request is refused.
                    int? tinhId = cosotiemchung.TINH_ID == null ? null : (int?)cosotiemchung.TINH_ID;
                    if (tinhId != _huyen.TINH_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                if (data.cap == (int)CommonConstants.DiaDiemHanhChinh.Huyen)
                {
                    var _huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                    int? tinhId = cosotiemchung.TINH_ID == null ? null : (int?)cosotiemchung.TINH_ID;
                    if (tinhId != _huyen.TINH_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                if (data.cap == (int)CommonConstants.DiaDiemHanhChinh.Tinh)
                {
                    var _tinh = _tinhBus.GetTinhByGSOId(data.diaBanID);
                    int? tinhId = cosotiemchung.TINH_ID == null ? null : (int?)cosotiemchung.TINH_ID;
                    if (tinhId != _tinh.TINH_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                // A district-level facility is limited to district or commune level. A request
                // from it at province level has already been through the province check above and
                // is refused here.
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Huyen && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Huyen && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Xa)
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                // Beyond being in the same province, a commune requested by a district-level
                // facility must belong to that facility's own district.
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Huyen && data.cap == (int)CommonConstants.DiaDiemHanhChinh.Xa)
                {
                    var _xa = _xaBus.GetXaByGSOID(data.diaBanID);
                    if (cosotiemchung.HUYEN_ID != _xa.HUYEN_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                // A district-level facility may only request its own district, compared by
                // HUYEN_ID.
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Huyen && data.cap == (int)CommonConstants.DiaDiemHanhChinh.Huyen)
                {
                    var _huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                    if (cosotiemchung.HUYEN_ID != _huyen.HUYEN_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                // A commune-level facility may only request commune level, and the next block
                // requires that commune to be its own, compared by XA_ID.
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Xa && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Xa)
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Xa && data.cap == (int)CommonConstants.DiaDiemHanhChinh.Xa)
                {
                    var _xa = _xaBus.GetXaByGSOID(data.diaBanID);
                    if (cosotiemchung.XA_ID != _xa.XA_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                // The dates are parsed only to validate them and compare their years; the business
                // layer still receives the original strings from the body.
                DateTime? tungay = null;
                try
                {
                    tungay = DateTime.ParseExact(data.tuNgay, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
                }
                DateTime? denngay = null;
                try
                {
                    denngay = DateTime.ParseExact(data.denNgay, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
                }
                // Both dates must fall in the same calendar year, so a range from 01/12 of one
                // year to 31/01 of the next is rejected with its own error message.
                if (denngay.Value.Year != tungay.Value.Year)
                    return InitialResponse(500, NiisResources.ERROR_NGAY_BAT_DAU_VA_NGAY_CUOI_PHAI_TRONG_CUNG_MOT_NAM, null, HttpStatusCode.OK);
                BieuDoTienDoTCDDDuoi1Tuoi output = new BieuDoTienDoTCDDDuoi1Tuoi();
                List<SoLieuTiemChung> _sl = new List<SoLieuTiemChung>();
                // The checks above let through only the three levels handled here, so every
                // request that reaches this point resolves its GSO id to an internal id and fills
                // _sl.
                switch (data.cap)
                {
                    case (int)CommonConstants.DiaDiemHanhChinh.Tinh:
                        var tinh = _tinhBus.GetTinhByGSOId(data.diaBanID);
                        _sl = _dashboardBus.GetTienDoTCDDTinh(data.tuNgay, data.denNgay, (int)tinh.TINH_ID);
                        break;
                    case (int)CommonConstants.DiaDiemHanhChinh.Huyen:
                        var huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                        _sl = _dashboardBus.GetTienDoTCDDHuyen(data.tuNgay, data.denNgay, huyen.HUYEN_ID);
                        break;
                    case (int)CommonConstants.DiaDiemHanhChinh.Xa:
                        var xa = _xaBus.GetXaByGSOID(data.diaBanID);
                        _sl = _dashboardBus.GetTienDoTCDDXa(data.tuNgay, data.denNgay, xa.XA_ID);
                        break;
                }
                // These arrays are parallel: index j in each of them refers to the same element of
                // _sl, in the order the business call returned.
                var data_tiemchung = _sl.Select(x => x.SO_TIEM).ToArray();
                var data_luyke = _sl.Select(x => x.SO_TIEM_LUY_KE).ToArray();
                var tongTreTheoThang = _sl.Select(x => x.TONG_DOI_TUONG).ToArray();
                var tongTreLuyKe = _sl.Select(x => x.TONG_DOI_TUONG).ToArray();
                // Month labels are the DT_T resource text followed by the month number.
                var thang = _sl.Select(x => NiisResources.DT_T + x.THANG).ToArray();
                var coverage = new int[data_luyke.Length];
                // Coverage is the cumulative count as a whole percentage of the subject total. For
                // example, SO_TIEM_LUY_KE 45 over TONG_DOI_TUONG 60 gives 4500 / 60 = 75. The
                // double division avoids integer truncation, and Math.Round's default to-even rule
                // turns 12.5 into 12.
                for (int j = 0; j < data_luyke.Length; j++)
                {
                    coverage[j] = (int)Math.Round((double)data_luyke[j] * 100 / tongTreLuyKe[j]);
                }

                // Max() throws on an empty array, so an empty result reports 0 instead.
                var maxChiSoLuyKe = coverage.Length > 0 ? coverage.Max() : 0;
                output = new BieuDoTienDoTCDDDuoi1Tuoi
                {
                    Data = data_tiemchung,
                    LuyKe = coverage,
                    ListThang = thang,
                    TongTreLuyKe = tongTreLuyKe,
                    TongTreThang = tongTreTheoThang,
                    SoTreLuyke = data_luyke,
                    Max = maxChiSoLuyKe
                };
                return InitialResponse(100, NiisResources.SUCCESS, output, HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                // Only the exception message is logged, at Info level, and the caller receives the
                // generic ERROR_SERVER.
                log.InfoFormat("Loi lay du lieu bieu do tien do tcdd tre duoi 1 tuoi: {0}", e.Message);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Returns full-vaccination rates either between the districts of a province or between the
        /// communes of a district, as chosen by cap and diaBanID in the body.
        /// </summary>
        [Route("dashboard/bieudotcdd")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage BieuDoTiemChungDayDu([FromBody] DataDashboardBieuDoTCDDBO data)
        {
            DashboardBusiness _dashboardBus = Get<DashboardBusiness>();
            CosotiemchungBusiness _cosotiemchungBus = Get<CosotiemchungBusiness>();
            TinhBusiness _tinhBus = Get<TinhBusiness>();
            HuyenBusiness _huyenBus = Get<HuyenBusiness>();

            try
            {
                decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
                COSOTIEMCHUNG cosotiemchung = _cosotiemchungBus.GetCoSoByNguoiDungID(cosotiemchungId);

                // Only a facility of the FIX class at province or district level may use this
                // chart, so commune-level facilities are refused outright.
                if (cosotiemchung.PHANLOAI != (int)CommonConstants.CoSoTiemPhanLoai.FIX || (cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Tinh && cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Huyen))
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);

                // A province-level facility may ask for province or district level.
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Tinh && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Huyen && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Tinh)
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                // Whatever the facility type, a requested district must lie in the facility's
                // province, and a requested province must be the facility's own; a facility
                // without a province fails both checks.
                if (data.cap == (int)CommonConstants.DiaDiemHanhChinh.Huyen)
                {
                    var _huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                    int? tinhId = cosotiemchung.TINH_ID == null ? null : (int?)cosotiemchung.TINH_ID;
                    if (tinhId != _huyen.TINH_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                if (data.cap == (int)CommonConstants.DiaDiemHanhChinh.Tinh)
                {
                    var _tinh = _tinhBus.GetTinhByGSOId(data.diaBanID);
                    int? tinhId = cosotiemchung.TINH_ID == null ? null : (int?)cosotiemchung.TINH_ID;
                    if (tinhId != _tinh.TINH_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                // A district-level facility may only ask for district level, and only for its own
                // district by HUYEN_ID.
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Huyen && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Huyen)
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Huyen && data.cap == (int)CommonConstants.DiaDiemHanhChinh.Huyen)
                {
                    var _huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                    if (cosotiemchung.HUYEN_ID != _huyen.HUYEN_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                // The dates are validated here but passed to the business layer as the original
                // strings.
                DateTime? tungay = null;
                try
                {
                    tungay = DateTime.ParseExact(data.tuNgay, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
                }
                DateTime? denngay = null;
                try
                {
                    denngay = DateTime.ParseExact(data.denNgay, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
                }
                // Both dates must fall in the same calendar year.
                if (denngay.Value.Year != tungay.Value.Year)
                    return InitialResponse(500, NiisResources.ERROR_NGAY_BAT_DAU_VA_NGAY_CUOI_PHAI_TRONG_CUNG_MOT_NAM, null, HttpStatusCode.OK);
                var _output = new List<TyLeTiemChungDayDu>();
                // Province level compares its districts and district level compares its communes.
                // The checks above leave no other cap value at this point.
                switch (data.cap)
                {
                    case (int)CommonConstants.DiaDiemHanhChinh.Tinh:
                        var tinh = _tinhBus.GetTinhByGSOId(data.diaBanID);
                        _output = _dashboardBus.TyLeTCDDGiuaCacHuyen(data.tuNgay, data.denNgay, (int)tinh.TINH_ID);
                        break;
                    case (int)CommonConstants.DiaDiemHanhChinh.Huyen:
                        var huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                        _output = _dashboardBus.TyLeTCDDGiuaCacXa(data.tuNgay, data.denNgay, huyen.HUYEN_ID);
                        break;
                }
                return InitialResponse(100, NiisResources.SUCCESS, _output, HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                log.InfoFormat("Loi lay du lieu bieu do tcdd: {0}", e.Message);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Returns vaccination counts for one antigen, split either into the districts of a
        /// province or into the communes of a district.
        /// </summary>
        [Route("dashboard/bieudo_tc_khangnguyen")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage BieuDoTiemChungKhangNguyen([FromBody] DataDashboardBieuDoTCKhangNguyenBO data)
        {
            DashboardBusiness _dashboardBus = Get<DashboardBusiness>();
            CosotiemchungBusiness _cosotiemchungBus = Get<CosotiemchungBusiness>();
            KhangnguyenBusiness knBus = Get<KhangnguyenBusiness>();
            TinhBusiness _tinhBus = Get<TinhBusiness>();
            HuyenBusiness _huyenBus = Get<HuyenBusiness>();
            XaBusiness _xaBus = Get<XaBusiness>();
            try
            {
                decimal cosotiemchungId = decimal.Parse(GetTokenNguoiDungId());
                COSOTIEMCHUNG cosotiemchung = _cosotiemchungBus.GetCoSoByNguoiDungID(cosotiemchungId);

                // Only a facility of the FIX class at province or district level may call this
                // endpoint.
                if (cosotiemchung.PHANLOAI != (int)CommonConstants.CoSoTiemPhanLoai.FIX || (cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Tinh && cosotiemchung.HINHTHUC != (int)CommonConstants.CoSoTiemHinhThuc.Huyen))
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);

                // The area rules are the same as in the full-vaccination chart: a province-level
                // facility asks for province or district level inside its own province, and a
                // district-level facility asks only for its own district.
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Tinh && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Huyen && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Tinh)
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                if (data.cap == (int)CommonConstants.DiaDiemHanhChinh.Huyen)
                {
                    var _huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                    int? tinhId = cosotiemchung.TINH_ID == null ? null : (int?)cosotiemchung.TINH_ID;
                    if (tinhId != _huyen.TINH_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                if (data.cap == (int)CommonConstants.DiaDiemHanhChinh.Tinh)
                {
                    var _tinh = _tinhBus.GetTinhByGSOId(data.diaBanID);
                    int? tinhId = cosotiemchung.TINH_ID == null ? null : (int?)cosotiemchung.TINH_ID;
                    if (tinhId != _tinh.TINH_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Huyen && data.cap != (int)CommonConstants.DiaDiemHanhChinh.Huyen)
                    return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                if (cosotiemchung.HINHTHUC == (int)CommonConstants.CoSoTiemHinhThuc.Huyen && data.cap == (int)CommonConstants.DiaDiemHanhChinh.Huyen)
                {
                    var _huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                    if (cosotiemchung.HUYEN_ID != _huyen.HUYEN_ID)
                        return InitialResponse(500, NiisResources.ERROR_NOT_AUTHORIZED, null, HttpStatusCode.OK);
                }
                DateTime? tungay = null;
                try
                {
                    tungay = DateTime.ParseExact(data.tuNgay, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
                }
                DateTime? denngay = null;
                try
                {
                    denngay = DateTime.ParseExact(data.denNgay, "dd/MM/yyyy", null);
                }
                catch (Exception ex)
                {
                    return InitialResponse(500, NiisResources.ERROR_DATE_INVALID, null, HttpStatusCode.OK);
                }
                // Both dates must be in the same calendar year.
                if (denngay.Value.Year != tungay.Value.Year)
                    return InitialResponse(500, NiisResources.ERROR_NGAY_BAT_DAU_VA_NGAY_CUOI_PHAI_TRONG_CUNG_MOT_NAM, null, HttpStatusCode.OK);
                List<BieuDoTiemChungKhangNguyenOutput> _output = new List<BieuDoTiemChungKhangNguyenOutput>();
                // The antigen is read once, with the same IS_ACTIVE == 0 filter as elsewhere, and
                // its id and name are copied into every row. A null result makes the first row's
                // member access throw, which the catch below turns into ERROR_SERVER.
                KHANGNGUYEN khang_nguyen = knBus.All.Where(k => k.IS_ACTIVE == 0 && k.KHANGNGUYEN_ID == data.khangNguyenId).FirstOrDefault();
                switch (data.cap)
                {
                    case (int)CommonConstants.DiaDiemHanhChinh.Tinh:
                        var tinh = _tinhBus.GetTinhByGSOId(data.diaBanID);
                        // The district list is loaded only to look up each row's GEO_CODE by id.
                        var hList = _huyenBus.GetHuyenByTinhId((int)tinh.TINH_ID);
                        foreach (var tyLeTiemChungTheoKhangNguyen in _dashboardBus.TyLeTiemChungTheoKhangNguyenGiuaCacHuyen(data.tuNgay, data.denNgay, data.khangNguyenId, 0, (int)tinh.TINH_ID))
                        {
                            BieuDoTiemChungKhangNguyenOutput _item = new BieuDoTiemChungKhangNguyenOutput()
                            {
                                DIA_PHUONG_ID = tyLeTiemChungTheoKhangNguyen.DIA_PHUONG_ID ?? 0,
                                TEN_DIA_PHUONG = tyLeTiemChungTheoKhangNguyen.TEN_DIA_PHUONG,
                                CAP_DIA_PHUONG = (int)CommonConstants.DiaDiemHanhChinh.Huyen,
                                GEO_CODE = hList.ToList().Where(o => (int)o.HUYEN_ID == tyLeTiemChungTheoKhangNguyen.DIA_PHUONG_ID).FirstOrDefault()?.GEO_CODE,
                                KHANG_NGUYEN_ID = khang_nguyen.KHANGNGUYEN_ID,
                                TEN_KHANG_NGUYEN = khang_nguyen.TENKHANGNGUYEN,
                                TongDoiTuong = tyLeTiemChungTheoKhangNguyen.TONG_DOI_TUONG,
                                DaTiem = tyLeTiemChungTheoKhangNguyen.SO_DA_TIEM,

                            };
                            _output.Add(_item);
                        }
                        break;
                    case (int)CommonConstants.DiaDiemHanhChinh.Huyen:
                        var huyen = _huyenBus.GetHuyenByGSOID(data.diaBanID);
                        // The commune list of the district is loaded only to look up each row's
                        // GEO_CODE by XA_ID; an unmatched row gets a null GEO_CODE.
                        var xaList = _xaBus.GetXaByOrderHuyenId(huyen.HUYEN_ID);
                        foreach (var tyLeTiemChungTheoKhangNguyen in _dashboardBus.TyLeTiemChungTheoKhangNguyenGiuaCacXa(data.tuNgay, data.denNgay, data.khangNguyenId, 0, huyen.HUYEN_ID))
                        {
                            BieuDoTiemChungKhangNguyenOutput _item = new BieuDoTiemChungKhangNguyenOutput()
                            {
                                DIA_PHUONG_ID = tyLeTiemChungTheoKhangNguyen.DIA_PHUONG_ID ?? 0,
                                TEN_DIA_PHUONG = tyLeTiemChungTheoKhangNguyen.TEN_DIA_PHUONG,
                                CAP_DIA_PHUONG = (int)CommonConstants.DiaDiemHanhChinh.Xa,
                                GEO_CODE = xaList.ToList().Where(o => (int)o.XA_ID == tyLeTiemChungTheoKhangNguyen.DIA_PHUONG_ID).FirstOrDefault()?.GEO_CODE,
                                KHANG_NGUYEN_ID = khang_nguyen.KHANGNGUYEN_ID,
                                TEN_KHANG_NGUYEN = khang_nguyen.TENKHANGNGUYEN,
                                TongDoiTuong = tyLeTiemChungTheoKhangNguyen.TONG_DOI_TUONG,
                                DaTiem = tyLeTiemChungTheoKhangNguyen.SO_DA_TIEM,

                            };
                            _output.Add(_item);
                        }
                        break;
                }
                return InitialResponse(100, NiisResources.SUCCESS, _output, HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                // Any failure, including a null area or antigen lookup, is logged by message only
                // and returned as ERROR_SERVER.
                log.InfoFormat("Loi lay du lieu bieu do tiem chung khang nguyen: {0}", e.Message);
                return InitialResponse(500, NiisResources.ERROR_SERVER, null, HttpStatusCode.OK);
            }
        }
    }
}

/*
 * Builds health-record payloads from one DOI_TUONG_2 record and sends them to remote HTTP
 * services. GetDinhDanhXML_HSSK_Qldt resolves location and ethnicity codes through lookup
 * businesses, fills a HO_SO_SUC_KHOE, posts it as XML with a bearer token and maps the JSON reply
 * into DataResponeseHssk. GuiThongTinSangHSSKQldt builds a DuLieuLienThongYTeDuPhong holding one
 * HoSoYTeDuPhong with general data, childhood immunization rows and, for GIOI_TINH 1, tetanus rows
 * read by SQL. It serializes that object with XmlSerializer, uploads it as a multipart file and
 * returns whether the status was 2xx. Both methods read TINH_DANG_KY_ID, HUYEN_DANG_KY_ID and
 * XA_DANG_KY_ID through .Value, so these must be set, and they read GSO_ID straight from the
 * location lookups, which must therefore return objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Model.TCMR;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using Model;
using Business.CommonBusiness;
using System.IO;
using System.Net.Http;
using Payment.Utility;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml;
using DAL.Mongo;
using MongoDB.Driver;
using MongoDB.Bson;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Threading.Tasks;
using log4net;
using System.Net;
using Newtonsoft.Json.Serialization;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using Hl7.Fhir.Rest;
using Business.CommonBusiness.EHealth;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// One logger shared by every instance of the partial class, named after the
        /// EHealthBusiness type.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(EHealthBusiness));

        /// <summary>
        /// Shape of a token reply that holds access and refresh tokens, with their expiry times
        /// kept as unparsed strings.
        /// </summary>
        public class GetTokenEvotekOutput
        {
            public string accessToken { get; set; }
            public string refreshToken { get; set; }
            public string tokenType { get; set; }
            public string accessTokenExpiredAt { get; set; }
            public string refreshTokenExpiredAt { get; set; }
        }

        /// <summary>
        /// Token reply whose token details are nested under a data object.
        /// </summary>
        public class GetTokenTelecareOutput
        {
            public GetTokenTelecareOutputData data { get; set; }
        }

        /// <summary>
        /// Token details. Expiry values stay strings and role is an array, so nothing here converts
        /// them.
        /// </summary>
        public class GetTokenTelecareOutputData
        {
            public string access_token { get; set; }
            public string expires_in { get; set; }
            public string refresh_expires_in { get; set; }
            public string refresh_token { get; set; }
            public string token_type { get; set; }
            public string session_state { get; set; }
            public string not_before_policy { get; set; }
            public string scope { get; set; }
            public string[] role { get; set; }
        }

        /// <summary>
        /// Result of the identifier request: PID holds the identifier returned by the service and
        /// Describe_ holds its message text.
        /// </summary>
        public class DataResponeseHssk
        {
            public string PID { get; set; }
            public string Describe_ { get; set; }
        }

        /// <summary>
        /// Requests a personal identifier for the subject. It sends name, sex, birth date, codes
        /// and guardian data as XML, then returns the reply's pId and message. A null registration
        /// id makes .Value throw InvalidOperationException, and a location lookup that returns null
        /// fails when GSO_ID is read.
        /// </summary>
        public async Task<DataResponeseHssk> GetDinhDanhXML_HSSK_Qldt(DOI_TUONG_2 doiTuong)
        {
            TinhBusiness tinhBusiness = new TinhBusiness(this.context);
            HuyenBusiness huyenBusiness = new HuyenBusiness(this.context);
            XaBusiness xaBusiness = new XaBusiness(this.context);
            ThonApBusiness thonApBusiness = new ThonApBusiness(this.context);
            DanTocBusiness danTocBusiness = new DanTocBusiness(this.context);
            DoiTuong2Business doiTuong2Business = new DoiTuong2Business(this.context);
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            LichSuTiem2Business lichSuTiem2Business = new LichSuTiem2Business(this.context);
            VacXin2Business vacXin2Business = new VacXin2Business(this.context);
            PhanUngTiemNewBusiness phanUngBusiness = new PhanUngTiemNewBusiness(this.context);
            LichSuTiemKhangNguyenBusiness lichSuTiemKhangNguyenBusiness = new LichSuTiemKhangNguyenBusiness(this.context);
            XuTriSauTiemBusiness xuTriSauTiemBusiness = new XuTriSauTiemBusiness(this.context);
            SoDoCoTheBusiness soDoCoTheBusiness = new SoDoCoTheBusiness(this.context);

            // Birth-place codes come from TINH_ID/HUYEN_ID/XA_ID. Current-address codes come from
            // the nullable *_DANG_KY_ID values, cast to int.
            TINH tinhNoiSinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
            HUYEN huyenNoiSinh = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
            XA xaNoiSinh = xaBusiness.GetXaById(doiTuong.XA_ID);
            TINH tinhHienTai = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID.Value);
            HUYEN huyenHienTai = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID.Value);
            XA xaHienTai = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID.Value);
            DAN_TOC danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);
            // The token is awaited first so the new client can carry it as a Bearer authorization
            // header on the post below.
            var token = await GetToken_HSSK_GuiThongTinTiemChungTreEmPhuNu();
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            global::Business.CommonBusiness.EHealth.HO_SO_SUC_KHOE hoSoSucKhoe = new global::Business.CommonBusiness.EHealth.HO_SO_SUC_KHOE();

            global::Business.CommonBusiness.EHealth.ThongTinBenhNhan thongTinBenhNhan = new global::Business.CommonBusiness.EHealth.ThongTinBenhNhan();
            thongTinBenhNhan.HO_TEN = doiTuong.HO_TEN;
            // GIOI_TINH 0 maps to "1". Any other value, including null, maps to "2".
            thongTinBenhNhan.MA_GIOI_TINH = doiTuong.GIOI_TINH == 0 ? "1" : "2";

            // Birth date is compact without separators, e.g. 5 March 2023 becomes "20230305". A
            // missing date stays null.
            thongTinBenhNhan.NGAY_SINH = doiTuong.NGAY_SINH == null ? null : doiTuong.NGAY_SINH.Value.ToString("yyyyMMdd");
            thongTinBenhNhan.MA_TINH_NOI_SINH = tinhNoiSinh.GSO_ID;
            thongTinBenhNhan.MA_HUYEN_NOI_SINH = huyenNoiSinh.GSO_ID;
            thongTinBenhNhan.MA_XA_NOI_SINH = xaNoiSinh.GSO_ID;
            thongTinBenhNhan.MA_TINH_HIEN_TAI = tinhHienTai.GSO_ID;
            thongTinBenhNhan.MA_HUYEN_HIEN_TAI = huyenHienTai.GSO_ID;
            thongTinBenhNhan.MA_XA_HIEN_TAI = xaHienTai.GSO_ID;
            thongTinBenhNhan.DIA_CHI_HIEN_TAI = doiTuong.DIA_CHI_DANG_KY;
            thongTinBenhNhan.SO_CMND = doiTuong.MA_DINH_DANH;
            thongTinBenhNhan.DIEN_THOAI_DD = doiTuong.SO_DIEN_THOAI;
            thongTinBenhNhan.DIEN_THOAI_NR = doiTuong.SO_DIEN_THOAI;
            thongTinBenhNhan.DIA_CHI_THUONG_TRU = doiTuong.DIA_CHI;
            // The permanent-address codes reuse the birth-place lookups, not the registration
            // ones.
            thongTinBenhNhan.MA_TINH_THUONG_TRU = tinhNoiSinh.GSO_ID;
            thongTinBenhNhan.MA_HUYEN_THUONG_TRU = huyenNoiSinh.GSO_ID;
            thongTinBenhNhan.MA_XA_THUONG_TRU = xaNoiSinh.GSO_ID;
            // The null-conditional leaves MA_DAN_TOC null when no ethnicity row is found.
            thongTinBenhNhan.MA_DAN_TOC = danToc?.GSO_ID;

            bool laNguoiLon = false;
            // Age is measured in days from the date part of the birth date to now. An unknown
            // birth date counts as 999 days, so it is treated as an adult, e.g. born 200 days ago
            // gives 200, which is not above 365.
            double tuoi = (doiTuong.NGAY_SINH == null ? 999 : (DateTime.Now - doiTuong.NGAY_SINH.Value.Date).TotalDays);
            if (tuoi > (365))
                laNguoiLon = true;
            // Guardian data is filled for anyone aged 365 days or less, or at any age when
            // NGUOI_CHAM_SOC is 1, 2 or 3. For a young child with another NGUOI_CHAM_SOC no case
            // matches, so the lines after the switch overwrite these values with empty strings and
            // a null relation code.
            if (laNguoiLon != true || (doiTuong.NGUOI_CHAM_SOC == 1 || doiTuong.NGUOI_CHAM_SOC == 2 || doiTuong.NGUOI_CHAM_SOC == 3))
            {
                thongTinBenhNhan.HO_TEN_NGUOI_BAO_HO = doiTuong.TEN_NGUOI_BAO_HO;
                thongTinBenhNhan.DIEN_THOAI_NGUOI_BAO_HO = doiTuong.DIEN_THOAI_NGUOI_BAO_HO;
                thongTinBenhNhan.SO_CMND_NGUOI_BAO_HO = doiTuong.CMT_NGUOI_BAO_HO;

                string hoTenNguoiChamSoc = "";
                string soDienThoaiNguoiChamSoc = "";
                string soCMNDNguoiChamSoc = "";
                Int16? quanHeVoiNguoiBenhNhi = null;

                // Each case takes name, phone and ID from the matching field group and turns nulls
                // into empty strings. It also sets the relation code used by that case.
                switch (doiTuong.NGUOI_CHAM_SOC)
                {
                    case 1:
                        hoTenNguoiChamSoc = doiTuong.TEN_ME ?? "";
                        soDienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_ME != null ? doiTuong.DIEN_THOAI_ME : "";
                        soCMNDNguoiChamSoc = doiTuong.CMT_ME != null ? doiTuong.CMT_ME : "";

                        quanHeVoiNguoiBenhNhi = 3;
                        break;
                    case 2:
                        hoTenNguoiChamSoc = doiTuong.TEN_BO ?? "";
                        soDienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_BO != null ? doiTuong.DIEN_THOAI_BO : "";
                        soCMNDNguoiChamSoc = doiTuong.CMT_BO != null ? doiTuong.CMT_BO : "";

                        quanHeVoiNguoiBenhNhi = 2;
                        break;
                    case 3:
                        hoTenNguoiChamSoc = doiTuong.TEN_NGUOI_BAO_HO ?? "";
                        soDienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null ? doiTuong.DIEN_THOAI_NGUOI_BAO_HO : "";
                        soCMNDNguoiChamSoc = doiTuong.CMT_NGUOI_BAO_HO != null ? doiTuong.CMT_NGUOI_BAO_HO : "";

                        quanHeVoiNguoiBenhNhi = 13;
                        break;

                }
                thongTinBenhNhan.HO_TEN_NGUOI_BAO_HO = hoTenNguoiChamSoc;
                thongTinBenhNhan.DIEN_THOAI_NGUOI_BAO_HO = soDienThoaiNguoiChamSoc;
                thongTinBenhNhan.SO_CMND_NGUOI_BAO_HO = soCMNDNguoiChamSoc;
                // The relation number is sent as text, e.g. 13 becomes "13", and stays null when
                // no case matched.
                thongTinBenhNhan.MA_QUANHE_NGUOI_BAO_HO = quanHeVoiNguoiBenhNhi?.ToString();
            }

            hoSoSucKhoe.THONG_TIN_BENH_NHAN = thongTinBenhNhan;
            // To_XML turns the whole record into the request body, sent as UTF-8 application/xml.
            var request = new StringContent(To_XML(hoSoSucKhoe), Encoding.UTF8, "application/xml");

            var response = await client.PostAsync("http://203.0.113.10:8080/api/v1/patient/identifier-from-immunization", request);
            // ReadAsAsync deserializes the reply body into PIDOutput, whose pId and message fill
            // the returned object.
            PIDOutput pidOutput = await response.Content.ReadAsAsync<PIDOutput>();

            return new DataResponeseHssk
            {
                PID = pidOutput.pId,
                Describe_ = pidOutput.message
            };
        }

        /// <summary>
        /// Uploads the subject's preventive-health record: general data, childhood vaccinations and
        /// tetanus shots. It returns true when the upload response has a 2xx status and false
        /// otherwise.
        /// </summary>
        public async Task<bool> GuiThongTinSangHSSKQldt(DOI_TUONG_2 doiTuong)
        {
            // Compared with TINH_DANG_KY_ID further down to choose between the two upload
            // endpoints.
            int maTinhEvviVo = 501;
            TinhBusiness tinhBo = new TinhBusiness(this.context);
            HuyenBusiness huyenBo = new HuyenBusiness(this.context);
            XaBusiness xaBo = new XaBusiness(this.context);
            ThonApBusiness thonApBusiness = new ThonApBusiness(this.context);
            DanTocBusiness danTocBusiness = new DanTocBusiness(this.context);
            DoiTuong2Business doiTuong2Business = new DoiTuong2Business(this.context);
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            TINH tinhNoiSinh = tinhBo.GetTinhById(doiTuong.TINH_ID);
            HUYEN huyenNoiSinh = huyenBo.GetHuyenById(doiTuong.HUYEN_ID);
            XA xaNoiSinh = xaBo.GetXaById(doiTuong.XA_ID);

            if (doiTuong.THON_AP_ID != null)
                thonApBusiness.GetThonApById(doiTuong.THON_AP_ID.Value);

            TINH tinhHienTai = tinhBo.GetTinhById((int)doiTuong.TINH_DANG_KY_ID.Value);
            HUYEN huyenHienTai = huyenBo.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID.Value);
            XA xaHienTai = xaBo.GetXaById((int)doiTuong.XA_DANG_KY_ID.Value);
            DAN_TOC danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);

            THON_AP thonApHienTai;
            if (doiTuong.THON_AP_DANG_KY_ID != null)
                thonApHienTai = thonApBusiness.GetThonApById(doiTuong.THON_AP_DANG_KY_ID.Value);

            var dataPost = new DuLieuLienThongYTeDuPhong();

            // Waits synchronously on GetMaCSKCB. A null or empty result becomes string.Empty, so
            // the serialized MaCSKCB carries an empty value.
            var maCSKCB = GetMaCSKCB(doiTuong.CO_SO_ID).Result;
            if (string.IsNullOrEmpty(maCSKCB))
            {
                maCSKCB = string.Empty;
            }

            dataPost.MaCSKCB = maCSKCB;
            var hoSo = new HoSoYTeDuPhong();
            // maYTeCaNhan carries the PID already stored on the record.
            hoSo.maYTeCaNhan = doiTuong.PID;
            var soDienThoaiNguoiChamSoc = "";
            Int16? quanHeVoiNguoiBenhNhi = null;
            // Same caregiver mapping as the identifier request, but only the phone number and
            // relation code are needed here.
            switch (doiTuong.NGUOI_CHAM_SOC)
            {
                case 1:
                    soDienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_ME != null ? doiTuong.DIEN_THOAI_ME : "";
                    quanHeVoiNguoiBenhNhi = 3;
                    break;
                case 2:
                    soDienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_BO != null ? doiTuong.DIEN_THOAI_BO : "";
                    quanHeVoiNguoiBenhNhi = 2;
                    break;
                case 3:
                    soDienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null ? doiTuong.DIEN_THOAI_NGUOI_BAO_HO : "";
                    quanHeVoiNguoiBenhNhi = 13;
                    break;

            }

            // Unknown text fields are sent as "" and unknown numeric codes as -1. A null
            // SO_MUI_UVSS_ME_TIEM also becomes -1. NGAY_SINH is read through .Value, so it must be
            // set, and it is formatted with dashes, e.g. "2023-03-05".
            hoSo.ThongTinChung = new ThongTinChung
            {
                maThe = "",
                maHoGiaDinh = "",
                hoTen = doiTuong.HO_TEN,
                gioiTinh = (doiTuong.GIOI_TINH == 0 ? 1 : 2),
                nhomMauHeAbo = "",
                nhomMauHeRh = -1,
                ngaySinh = doiTuong.NGAY_SINH.Value.ToString("yyyy-MM-dd"),
                tinhKhaiSinh = tinhNoiSinh.GSO_ID,
                danToc = danToc != null ? danToc.GSO_ID : "",
                quanHeVoiChuHo = -1,
                maQuocTich = "VN",
                maTonGiao = "",
                maNgheNghiep = "",
                soCmnd = doiTuong.MA_DINH_DANH != null ? doiTuong.MA_DINH_DANH : "",
                ngayCap = "",
                noiCap = "",
                diaChiChiTietThuongTru = doiTuong.DIA_CHI != null ? doiTuong.DIA_CHI : "",
                tinhThuongTru = tinhNoiSinh.GSO_ID,
                huyenThuongTru = huyenNoiSinh.GSO_ID,
                xaThuongTru = xaNoiSinh.GSO_ID,
                thonXomThuongTru = "",
                diaChiChiTietHienTai = doiTuong.DIA_CHI_DANG_KY != null ? doiTuong.DIA_CHI_DANG_KY : "",
                tinhHienTai = tinhHienTai.GSO_ID,
                huyenHienTai = huyenHienTai.GSO_ID,
                xaHienTai = xaHienTai.GSO_ID,
                thonXomHienTai = "",
                dienThoaiDd = doiTuong.SO_DIEN_THOAI != null ? doiTuong.SO_DIEN_THOAI : "",
                dienThoaiNR = "",
                email = "",
                hoTenBo = doiTuong.TEN_BO != null ? doiTuong.TEN_BO : "",
                hoTenMe = doiTuong.TEN_ME != null ? doiTuong.TEN_ME : "",
                maYTeBo = "",
                maYTeMe = "",
                nguoiChamSocChinh = doiTuong.NGUOI_CHAM_SOC,
                quanHeNguoiChamSoc = quanHeVoiNguoiBenhNhi,
                dienThoaiDiDDongNCSC = soDienThoaiNguoiChamSoc,
                dienThoaiCoDinhNCSC = "",
                soMuiUonVanMeTiem = doiTuong.SO_MUI_UVSS_ME_TIEM ?? -1
            };

            // A missing STT, VACXIN_ID or TCMR is sent as 0 and a missing NGAY_TIEM as 0001-01-01.
            var danhSachTiemChungTreEm = doiTuong2Business
                .GetDsLichSuTiemChung(doiTuong.DOI_TUONG_2_ID, false)
                .Select(x => new TiemChungTreEm
                {
                    lanTiem = Convert.ToInt32(x.STT),
                    maBenh = Convert.ToInt32(x.KHANG_NGUYEN_ID),
                    maVacxin = Convert.ToInt32(x.VACXIN_ID),
                    loaiVacxin = Convert.ToInt32(x.TCMR),
                    ngayChungNgua = Convert.ToDateTime(x.NGAY_TIEM).ToString("yyyy-MM-dd"),
                    phanUngSauTiem = ""
                }).ToList();

            // An empty immunization history gives an empty list, not null.
            hoSo.ThongtinTiemChungTreEm = danhSachTiemChungTreEm;
            // Starts as an empty list so the tetanus collection is never null, even when the query
            // below is skipped or returns no rows.
            hoSo.ThongTinTiemChungVacxinUonVan = new List<TiemChungVacxinUonVan>();
            LichSuTiem2Business lichSuTiem2Business = new LichSuTiem2Business(this.context);
            // Tetanus rows are queried only when GIOI_TINH is 1. A null GIOI_TINH counts as 0 and
            // skips the query.
            if ((doiTuong.GIOI_TINH ?? 0) == 1)
            {
                // Column aliases match TiemChungVacxinUonVan properties. thangThai is whole 30-day
                // months from the linked pregnancy date to the shot, e.g. 95 days gives
                // FLOOR(3.17) = 3, and 0 when no active pregnancy row is joined. Only active shots
                // with SO_MUI_UV set are read, ordered by SO_MUI_UV.
                var sql = @"SELECT to_char(l.ngay_tiem,'yyyy-mm-dd') as ngayTiem,
                                      l.SO_MUI_UV as UV,
                                      FLOOR(NVL2(lsmt.ngay_mang_thai, (TRUNC(l.ngay_tiem) - TRUNC(lsmt.ngay_mang_thai))/30, 0)) AS thangThai,
                                      '' as phanUngSauTiem
                                   FROM  lich_su_tiem_2 l    
                                   LEFT JOIN lich_su_mang_thai lsmt  ON (lsmt.lich_su_mang_thai_id  = l.lich_su_mang_thai_id and lsmt.is_active = 0)
                                   WHERE l.is_active               = 0
                                         AND l.doi_tuong_id            = :doiTuongId
                                         AND l.SO_MUI_UV IS NOT NULL          
                                   ORDER BY l.SO_MUI_UV";

                var parameters = new DynamicParameters();
                // The subject id is bound as the named parameter :doiTuongId and is not spliced
                // into the SQL text.
                parameters.Add("doiTuongId", doiTuong.DOI_TUONG_2_ID);

                var mangThai = (await base.QueryAsync<TiemChungVacxinUonVan>(sql, parameters, null, null, CommandType.Text)).ToList();
                // The empty list from above is replaced only when the query found rows.
                if (mangThai != null && mangThai.Count > 0)
                {
                    hoSo.ThongTinTiemChungVacxinUonVan = mangThai;
                }
            }

            // The batch always contains exactly this one record.
            dataPost.danhSachHoSoYTeDuPhong = new List<HoSoYTeDuPhong>();
            dataPost.danhSachHoSoYTeDuPhong.Add(hoSo);
            XmlDocument soapEnvelopeXml = new XmlDocument();
            XmlSerializer xsSubmit = new XmlSerializer(typeof(DuLieuLienThongYTeDuPhong));
            using (var stream = new MemoryStream())
            {
                xsSubmit.Serialize(stream, dataPost);
                stream.Position = 0;
                soapEnvelopeXml.Load(stream);
                stream.Close();

                using (var xmlStream = new MemoryStream())
                {
                    // Serializes the payload into a fresh stream and rewinds it, so StreamContent
                    // uploads from the first byte.
                    xsSubmit.Serialize(xmlStream, dataPost);
                    xmlStream.Position = 0;

                    string remoteUrl;
                    // An equal registration province id sends the file to the first endpoint.
                    // Every other value, including null, goes to the second.
                    if (doiTuong.TINH_DANG_KY_ID == maTinhEvviVo)
                    {
                        remoteUrl = "http://203.0.113.11/uploadytdp";
                    }
                    else
                    {
                        remoteUrl = "http://203.0.113.12:8080/uploadytdp";
                    }

                    var fileStreamContent = new StreamContent(xmlStream);
                    // This upload uses the token from GetToken_HSSK_V1, a different source from
                    // the one the identifier request uses.
                    var token = await GetToken_HSSK_V1();
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    using (var formData = new MultipartFormDataContent())
                    {
                        // The XML goes in form field "file" and is named after MA_DOI_TUONG, e.g.
                        // "ABC123" gives "ABC123.xml".
                        formData.Add(fileStreamContent, "file", doiTuong.MA_DOI_TUONG + ".xml");
                        var response = await client.PostAsync(remoteUrl, formData);
                        var responseStr = await response.Content.ReadAsStringAsync();
                        xmlStream.Close();

                        // The result depends only on IsSuccessStatusCode, which is true for a 2xx
                        // status.
                        if (!response.IsSuccessStatusCode)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }

                    }
                }



            }
        }



    }
}

/*
 * Builds a preventive-health record for one vaccinated person from the immunization database and
 * uploads it as an XML file to an external health-record service. It also resolves a QR code into
 * a person through a token-protected JSON API. Both upload overloads follow the same path: look up
 * the administrative units, fill one general-information block, attach vaccination entries,
 * serialize a DuLieuLienThongYTeDuPhong wrapper with XmlSerializer, and post it as a multipart
 * file to a URL chosen by registered province. A successful upload also writes an audit document
 * to MongoDB; a failed one is only logged. The overloads differ only in where the vaccination rows
 * come from, and both rely on the shared context and log of the partial class.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.EHealth;
using Dapper;
using DAL.Mongo;
using Model.TCMR;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Serialization;


namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<Object>
    {
        #region Tạo header token ehealth QR Code
        /// <summary>
        /// Serializes the QR code inside a cf&lt;string&gt; wrapper as JSON and posts it with a
        /// bearer token from GetToken_Telecare. It returns the data member of the parsed reply, or
        /// null when the reply body parses to null.
        /// </summary>
        public async Task<DoiTuongFromQRCode> LayHsskIdTuQrCode(string qrCode)
        {
            var serializer = new JavaScriptSerializer();
            string json = serializer.Serialize(new cf<string>(qrCode));
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // The token must be awaited before the Authorization header is built, because the
            // request goes out right after.
            var token = await GetToken_Telecare();
            var url = "http://203.0.113.18:8086/api/v1/patients/get-covid-patient-tc-v2";
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            var response = await client.PostAsync(url, content);
            // ReadAsAsync comes from the HttpContent formatting extensions. The null-conditional
            // data access lets an empty or null body yield null instead of throwing.
            var apiResponse = await response.Content.ReadAsAsync<GetHSSKIdFromQRCode>();
            return apiResponse?.data;
        }
        #endregion
        /// <summary>
        /// Builds one record from lookups plus vaccination rows, then uploads it. TRANGTHAI is
        /// copied into trangThai. It also decides whether the whole history (1) or only the rows
        /// tied to LICH_SU_TIEM_ID are sent. Network exceptions from PostAsync are not caught here
        /// and reach the caller.
        /// </summary>
        public async Task GuiThongTinSangHSSKVoiTrangThai(DOI_TUONG_2 doiTuong, decimal LICH_SU_TIEM_ID, int TRANGTHAI)
        {
            // Registered-province id whose records go to the HSSK_UPLOAD_URL_DNG endpoint instead
            // of the default one. It is compared after conversion to decimal when the URL is
            // chosen.
            int otp = 501;
            var tinhBusiness = new TinhBusiness(context);
            var huyenBusiness = new HuyenBusiness(context);
            var xaBusiness = new XaBusiness(context);
            var thonApBusiness = new ThonApBusiness(context);
            var danTocBusiness = new DanTocBusiness(context);
            var doiTuong2Business = new DoiTuong2Business(context);
            var csbs = new CosotiemchungBusiness(context);
            // Each returned object is later dereferenced for GSO_ID with no null check, so every
            // province, district and commune lookup must find a row.
            TINH tinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
            HUYEN huyen = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
            XA xa = xaBusiness.GetXaById(doiTuong.XA_ID);
            // Hamlet lookups run only when the id is set, and their results are not placed in the
            // record: both thonXom fields are sent as empty strings.
            if (doiTuong.THON_AP_ID != null)
            {
                var tad = thonApBusiness.GetThonApById((int)doiTuong.THON_AP_ID);
            }

            // The (int) casts require the registered province, district and commune ids to be
            // present.
            TINH tinhDk = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID);
            HUYEN huyenDk = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID);
            XA xaDk = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID);
            if (doiTuong.THON_AP_DANG_KY_ID != null)
            {
                var tadDk = thonApBusiness.GetThonApById((int)doiTuong.THON_AP_DANG_KY_ID);
            }
            // Ethnicity may be missing; danToc then falls back to an empty string.
            DAN_TOC dan_Toc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);

            DuLieuLienThongYTeDuPhong hssk = new DuLieuLienThongYTeDuPhong();
            // .Result blocks this method until GetMaCSKCB finishes. A null code is turned into ""
            // so XmlSerializer writes an empty element instead of omitting it.
            hssk.MaCSKCB = GetMaCSKCB(doiTuong.CO_SO_ID).Result;
            if (string.IsNullOrEmpty(hssk.MaCSKCB))
            {
                hssk.MaCSKCB = string.Empty;
            }
            List<HoSoYTeDuPhong> hoSoYTeDuPhongs = new List<HoSoYTeDuPhong>();
            HoSoYTeDuPhong hoSo = new HoSoYTeDuPhong();
            hoSo.maYTeCaNhan = doiTuong.PID;
            // Caregiver phone and relation code are derived together. For example, NGUOI_CHAM_SOC
            // = 2 takes the father's phone with relation 2, 1 takes the mother's with 3, and 3
            // takes the guardian's with 13. Any other value leaves the phone "" and the relation
            // null, while nguoiChamSocChinh still carries the raw value.
            string dienThoai = "";
            short? nguoiChamSoc = null;
            if (doiTuong.NGUOI_CHAM_SOC != null)
            {
                switch (doiTuong.NGUOI_CHAM_SOC)
                {
                    case (short)1:
                        dienThoai = doiTuong.DIEN_THOAI_ME != null ? doiTuong.DIEN_THOAI_ME : "";
                        nguoiChamSoc = 3;
                        break;
                    case (short)2:
                        dienThoai = doiTuong.DIEN_THOAI_BO != null ? doiTuong.DIEN_THOAI_BO : "";
                        nguoiChamSoc = 2;
                        break;
                    case (short)3:
                        dienThoai = doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null ? doiTuong.DIEN_THOAI_NGUOI_BAO_HO : "";
                        nguoiChamSoc = 13;
                        break;
                }
            }
            // gioiTinh maps 0 to 1 and every other value to 2. Fields with no source are sent as
            // "" or -1. The birth province is taken from the permanent-address province. The
            // (DateTime) cast needs NGAY_SINH to be set.
            hoSo.ThongTinChung = new ThongTinChung()
            {
                maThe = "",
                maHoGiaDinh = "",
                hoTen = doiTuong.HO_TEN,
                gioiTinh = doiTuong.GIOI_TINH == 0 ? 1 : 2,
                quanHeVoiChuHo = -1,
                nhomMauHeAbo = "",
                nhomMauHeRh = -1,
                ngaySinh = ((DateTime)doiTuong.NGAY_SINH).ToString("yyyy-MM-dd"),
                tinhKhaiSinh = tinh.GSO_ID,
                danToc = dan_Toc != null ? dan_Toc.GSO_ID : "",
                maQuocTich = "VN",
                maTonGiao = "",
                maNgheNghiep = "",
                soCmnd = doiTuong.MA_DINH_DANH != null ? doiTuong.MA_DINH_DANH : "",
                ngayCap = "",
                noiCap = "",
                diaChiChiTietThuongTru = doiTuong.DIA_CHI != null ? doiTuong.DIA_CHI : "",
                tinhThuongTru = tinh.GSO_ID,
                huyenThuongTru = huyen.GSO_ID,
                xaThuongTru = xa.GSO_ID,
                thonXomThuongTru = "",
                diaChiChiTietHienTai = doiTuong.DIA_CHI_DANG_KY != null ? doiTuong.DIA_CHI_DANG_KY : "",
                tinhHienTai = tinhDk.GSO_ID,
                huyenHienTai = huyenDk.GSO_ID,
                xaHienTai = xaDk.GSO_ID,
                thonXomHienTai = "",
                dienThoaiDd = doiTuong.SO_DIEN_THOAI != null ? doiTuong.SO_DIEN_THOAI : "",
                dienThoaiNR = "",
                email = "",
                hoTenBo = doiTuong.TEN_BO != null ? doiTuong.TEN_BO : "",
                hoTenMe = doiTuong.TEN_ME != null ? doiTuong.TEN_ME : "",
                maYTeBo = "",
                maYTeMe = "",
                nguoiChamSocChinh = doiTuong.NGUOI_CHAM_SOC != null ? (int)doiTuong.NGUOI_CHAM_SOC : (int?)null,
                quanHeNguoiChamSoc = nguoiChamSoc,
                dienThoaiDiDDongNCSC = dienThoai,
                dienThoaiCoDinhNCSC = "",
                soMuiUonVanMeTiem = doiTuong.SO_MUI_UVSS_ME_TIEM != null ? (int)doiTuong.SO_MUI_UVSS_ME_TIEM : -1,
                trangThai = TRANGTHAI
            };
            // The chosen history row must exist, since its pregnancy link is read directly. A null
            // link means an ordinary child vaccination; a set link means a pregnancy tetanus dose.
            var entity = new LichSuTiem2Business(context).GetLichSuTiemById(LICH_SU_TIEM_ID);
            if (entity.LICH_SU_MANG_THAI_ID == null) //Tiêm bình thường
            {
                hoSo.ThongtinTiemChungTreEm = new List<TiemChungTreEm>();
                // Status 1 sends the person's whole history. Any other status sends only what
                // GetTopLichSuTiemChung returns for this LICH_SU_TIEM_ID.
                var temp = (TRANGTHAI == 1) ? doiTuong2Business.GetDsLichSuTiemChung(doiTuong.DOI_TUONG_2_ID, false)
                                            : doiTuong2Business.GetTopLichSuTiemChung(doiTuong.DOI_TUONG_2_ID, LICH_SU_TIEM_ID, false);
                // A missing id is sent as 0 and a missing date as 0001-01-01.
                var data = temp.Select(x => new TiemChungTreEm()
                {
                    lanTiem = Convert.ToInt32(x.STT),
                    maBenh = Convert.ToInt32(x.KHANG_NGUYEN_ID),
                    maVacxin = Convert.ToInt32(x.VACXIN_ID),
                    loaiVacxin = Convert.ToInt32(x.TCMR),
                    ngayChungNgua = Convert.ToDateTime(x.NGAY_TIEM).ToString("yyyy-MM-dd"),
                    phanUngSauTiem = ""
                }).ToList();
                hoSo.ThongtinTiemChungTreEm = data;
            }
            else // Tiêm UVVS
            {
                // Starts as an empty list so the record carries a tetanus list even when the query
                // is skipped or returns nothing. The child list is not set in this branch.
                hoSo.ThongTinTiemChungVacxinUonVan = new List<TiemChungVacxinUonVan>();
                // Only GIOI_TINH 1 is queried; this is the value the general block maps to
                // gioiTinh 2. Any other value sends an empty tetanus list.
                if (doiTuong.GIOI_TINH == 1)
                {
                    // Pregnancy month is the whole-day gap between injection and pregnancy date
                    // divided by 30, rounded down. For example, 95 days gives 95/30 = 3.17,
                    // floored to 3. NVL2 yields 0 when no active pregnancy row joins. Rows are
                    // limited to active records of this one injection with a dose number, ordered
                    // by that number.
                    String sqlDsTiemChungUVVS = @"SELECT to_char(l.ngay_tiem,'yyyy-mm-dd') as ngayTiem,
                                      l.SO_MUI_UV as UV,
                                      FLOOR(NVL2(lsmt.ngay_mang_thai, (TRUNC(l.ngay_tiem) - TRUNC(lsmt.ngay_mang_thai))/30, 0)) AS thangThai,
                                      '' as phanUngSauTiem
                                   FROM  lich_su_tiem_2 l    
                                   LEFT JOIN lich_su_mang_thai lsmt  ON (lsmt.lich_su_mang_thai_id  = l.lich_su_mang_thai_id and lsmt.is_active = 0)
                                   WHERE l.is_active               = 0
                                         AND l.doi_tuong_id            = :doiTuongId
                                         AND l.lich_su_tiem_id = :lichSuTiemId
                                         AND l.SO_MUI_UV IS NOT NULL          
                                   ORDER BY l.SO_MUI_UV";
                    // Dapper binds these by name to the colon-prefixed placeholders in the SQL.
                    var paramsTiemChungUVVS = new DynamicParameters();
                    paramsTiemChungUVVS.Add("doiTuongId", doiTuong.DOI_TUONG_2_ID);
                    paramsTiemChungUVVS.Add("lichSuTiemId", LICH_SU_TIEM_ID);
                    var tiemChungUVVS = (await QueryAsync<TiemChungVacxinUonVan>(sqlDsTiemChungUVVS, paramsTiemChungUVVS)).ToList();
                    // An empty result keeps the empty list set above.
                    if (tiemChungUVVS != null && tiemChungUVVS.Count > 0)
                    {
                        hoSo.ThongTinTiemChungVacxinUonVan = tiemChungUVVS;
                    }
                }
            }
            // Exactly one record is sent per upload.
            hssk.danhSachHoSoYTeDuPhong = new List<HoSoYTeDuPhong>();
            hssk.danhSachHoSoYTeDuPhong.Add(hoSo);
            // This first pass loads the XML into xmlDoc. The upload below serializes again into
            // its own stream.
            XmlDocument xmlDoc = new XmlDocument();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DuLieuLienThongYTeDuPhong));
            using (MemoryStream xmlStream = new MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream, hssk);
                xmlStream.Position = 0;
                xmlDoc.Load(xmlStream);
                xmlStream.Close();
            }
            // This stream must stay open until PostAsync finishes, because StreamContent reads it
            // only while the request is being sent.
            using (MemoryStream xmlStream = new MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream, hssk);
                // Rewinding is required. Without it, StreamContent starts reading at the end of
                // the stream and uploads an empty file.
                xmlStream.Position = 0;
                string url = string.Empty;
                // A registered province equal to otp uses HSSK_UPLOAD_URL_DNG; any other uses
                // HSSK_UPLOAD_URL. A missing key yields a null URL.
                if (doiTuong.TINH_DANG_KY_ID == (decimal)otp)
                {
                    url = WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL_DNG"];
                }
                else
                {
                    url = WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL"];
                }
                // Wraps the stream without copying it. Disposing formData at the end of its using
                // block disposes this content too.
                HttpContent content = new StreamContent(xmlStream);
                using (HttpClient client = new HttpClient())
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        // Sent as form field "file" named after the person's code. For example,
                        // MA_DOI_TUONG "A1" is uploaded as "A1.xml".
                        formData.Add(content, "file", doiTuong.MA_DOI_TUONG + ".xml");
                        // A new HttpClient is created and disposed for each upload.
                        HttpResponseMessage response = await client.PostAsync(url, formData);
                        // Kiểm tra kết quả đẩy thông tin
                        if (!response.IsSuccessStatusCode)
                        {
                            // A non-success status only logs the response body. No exception is
                            // raised and no audit is written, so the caller cannot tell the upload
                            // failed.
                            log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiết: {2}",
                                doiTuong.MA_DOI_TUONG, doiTuong.PID, await response.Content.ReadAsStringAsync());
                        }
                        else
                        {
                            // The MongoDB audit runs only after a successful upload.
                            log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong",
                                doiTuong.MA_DOI_TUONG, doiTuong.PID);
                            // Gửi mongo
                            try
                            {
                                // A missing TC_JOB_EHEALTH entry makes this line throw, which the
                                // catch below absorbs.
                                string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
                                // Stores the whole person entity and the local send time, not the
                                // uploaded XML.
                                var hsskAudit = new DONGBO_HSSK_AUDIT()
                                {
                                    SYN_DATA = doiTuong,
                                    SYN_DATE = DateTime.Now,
                                };
                                var repoMongo = new MongoDbRepository<DONGBO_HSSK_AUDIT>(connectionString);
                                await repoMongo.Collection.InsertOneAsync(hsskAudit);
                            }
                            catch (Exception ex)
                            {
                                // MongoDB failures are logged and swallowed, since the upload
                                // itself has already succeeded.
                                log.Error(ex);
                            }
                        }
                        // Runs after the response has been read, so closing here does not cut off
                        // the request body.
                        xmlStream.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Same record and upload as the overload above, but vaccination rows come from the caller.
        /// Status 1 ignores the list and fetches the whole history. Any other status uses the list
        /// as given, and a null list then makes Select throw ArgumentNullException. This overload
        /// has no pregnancy branch.
        /// </summary>
        public async Task GuiThongTinSangHSSKVoiTrangThai(DOI_TUONG_2 doiTuong, List<LichSuTiemKhangNguyenBO> lichSuTiemKhangNguyenBO, int TRANGTHAI)
        {
            // Same province id check as in the first overload.
            int otp = 501;
            var tinhBusiness = new TinhBusiness(context);
            var huyenBusiness = new HuyenBusiness(context);
            var xaBusiness = new XaBusiness(context);
            var thonApBusiness = new ThonApBusiness(context);
            var danTocBusiness = new DanTocBusiness(context);
            var doiTuong2Business = new DoiTuong2Business(context);
            var csbs = new CosotiemchungBusiness(context);
            TINH tinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
            HUYEN huyen = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
            XA xa = xaBusiness.GetXaById(doiTuong.XA_ID);
            if (doiTuong.THON_AP_ID != null)
            {
                var tad = thonApBusiness.GetThonApById((int)doiTuong.THON_AP_ID);
            }

            // As above, the (int) casts need all three registered ids, and every lookup must
            // return a row.
            TINH tinhDk = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID);
            HUYEN huyenDk = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID);
            XA xaDk = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID);
            if (doiTuong.THON_AP_DANG_KY_ID != null)
            {
                var tadDk = thonApBusiness.GetThonApById((int)doiTuong.THON_AP_DANG_KY_ID);
            }
            DAN_TOC dan_Toc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);

            DuLieuLienThongYTeDuPhong hssk = new DuLieuLienThongYTeDuPhong();
            // Blocks on GetMaCSKCB and normalizes null to "", as in the first overload.
            hssk.MaCSKCB = GetMaCSKCB(doiTuong.CO_SO_ID).Result;
            if (string.IsNullOrEmpty(hssk.MaCSKCB))
            {
                hssk.MaCSKCB = string.Empty;
            }
            List<HoSoYTeDuPhong> hoSoYTeDuPhongs = new List<HoSoYTeDuPhong>();
            HoSoYTeDuPhong hoSo = new HoSoYTeDuPhong();
            hoSo.maYTeCaNhan = doiTuong.PID;
            string dienThoai = "";
            short? nguoiChamSoc = null;
            // Same caregiver mapping as the first overload: 1 maps to 3, 2 to 2, 3 to 13, and any
            // other value to a null relation and an empty phone.
            if (doiTuong.NGUOI_CHAM_SOC != null)
            {
                switch (doiTuong.NGUOI_CHAM_SOC)
                {
                    case (short)1:
                        dienThoai = doiTuong.DIEN_THOAI_ME != null ? doiTuong.DIEN_THOAI_ME : "";
                        nguoiChamSoc = 3;
                        break;
                    case (short)2:
                        dienThoai = doiTuong.DIEN_THOAI_BO != null ? doiTuong.DIEN_THOAI_BO : "";
                        nguoiChamSoc = 2;
                        break;
                    case (short)3:
                        dienThoai = doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null ? doiTuong.DIEN_THOAI_NGUOI_BAO_HO : "";
                        nguoiChamSoc = 13;
                        break;
                }
            }
            // Same general block as the first overload. The status is copied into trangThai.
            hoSo.ThongTinChung = new ThongTinChung()
            {
                maThe = "",
                maHoGiaDinh = "",
                hoTen = doiTuong.HO_TEN,
                gioiTinh = doiTuong.GIOI_TINH == 0 ? 1 : 2,
                quanHeVoiChuHo = -1,
                nhomMauHeAbo = "",
                nhomMauHeRh = -1,
                ngaySinh = ((DateTime)doiTuong.NGAY_SINH).ToString("yyyy-MM-dd"),
                tinhKhaiSinh = tinh.GSO_ID,
                danToc = dan_Toc != null ? dan_Toc.GSO_ID : "",
                maQuocTich = "VN",
                maTonGiao = "",
                maNgheNghiep = "",
                soCmnd = doiTuong.MA_DINH_DANH != null ? doiTuong.MA_DINH_DANH : "",
                ngayCap = "",
                noiCap = "",
                diaChiChiTietThuongTru = doiTuong.DIA_CHI != null ? doiTuong.DIA_CHI : "",
                tinhThuongTru = tinh.GSO_ID,
                huyenThuongTru = huyen.GSO_ID,
                xaThuongTru = xa.GSO_ID,
                thonXomThuongTru = "",
                diaChiChiTietHienTai = doiTuong.DIA_CHI_DANG_KY != null ? doiTuong.DIA_CHI_DANG_KY : "",
                tinhHienTai = tinhDk.GSO_ID,
                huyenHienTai = huyenDk.GSO_ID,
                xaHienTai = xaDk.GSO_ID,
                thonXomHienTai = "",
                dienThoaiDd = doiTuong.SO_DIEN_THOAI != null ? doiTuong.SO_DIEN_THOAI : "",
                dienThoaiNR = "",
                email = "",
                hoTenBo = doiTuong.TEN_BO != null ? doiTuong.TEN_BO : "",
                hoTenMe = doiTuong.TEN_ME != null ? doiTuong.TEN_ME : "",
                maYTeBo = "",
                maYTeMe = "",
                nguoiChamSocChinh = doiTuong.NGUOI_CHAM_SOC != null ? (int)doiTuong.NGUOI_CHAM_SOC : (int?)null,
                quanHeNguoiChamSoc = nguoiChamSoc,
                dienThoaiDiDDongNCSC = dienThoai,
                dienThoaiCoDinhNCSC = "",
                soMuiUonVanMeTiem = doiTuong.SO_MUI_UVSS_ME_TIEM != null ? (int)doiTuong.SO_MUI_UVSS_ME_TIEM : -1,
                trangThai = TRANGTHAI
            };
            // Both sources must expose STT, KHANG_NGUYEN_ID, VACXIN_ID, TCMR and NGAY_TIEM for the
            // projection below.
            var temp = (TRANGTHAI == 1) ? doiTuong2Business.GetDsLichSuTiemChung(doiTuong.DOI_TUONG_2_ID, false) : lichSuTiemKhangNguyenBO;
            // A missing id is sent as 0 and a missing date as 0001-01-01.
            var data = temp.Select(x => new TiemChungTreEm()
            {
                lanTiem = Convert.ToInt32(x.STT),
                maBenh = Convert.ToInt32(x.KHANG_NGUYEN_ID),
                maVacxin = Convert.ToInt32(x.VACXIN_ID),
                loaiVacxin = Convert.ToInt32(x.TCMR),
                ngayChungNgua = Convert.ToDateTime(x.NGAY_TIEM).ToString("yyyy-MM-dd"),
                phanUngSauTiem = ""
            }).ToList();

            // Unlike the first overload, the child list is always set here, even when it is empty.
            hoSo.ThongtinTiemChungTreEm = data;
            // The tetanus list is always sent empty by this overload.
            hoSo.ThongTinTiemChungVacxinUonVan = new List<TiemChungVacxinUonVan>();
            hssk.danhSachHoSoYTeDuPhong = new List<HoSoYTeDuPhong>();
            hssk.danhSachHoSoYTeDuPhong.Add(hoSo);
            XmlDocument xmlDoc = new XmlDocument();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DuLieuLienThongYTeDuPhong));
            // First serialization into xmlDoc; the upload uses the second stream below.
            using (MemoryStream xmlStream = new MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream, hssk);
                xmlStream.Position = 0;
                xmlDoc.Load(xmlStream);
                xmlStream.Close();
            }
            // Kept open through PostAsync because StreamContent reads it while sending. It is
            // rewound after writing so the whole file is uploaded.
            using (MemoryStream xmlStream = new MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream, hssk);
                xmlStream.Position = 0;
                string url = string.Empty;
                // Same endpoint choice as the first overload, keyed on the registered province.
                if (doiTuong.TINH_DANG_KY_ID == (decimal)otp)
                {
                    url = WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL_DNG"];
                }
                else
                {
                    url = WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL"];
                }
                HttpContent content = new StreamContent(xmlStream);
                using (HttpClient client = new HttpClient())
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        formData.Add(content, "file", doiTuong.MA_DOI_TUONG + ".xml");
                        // Network exceptions propagate to the caller; only the status code is
                        // checked afterwards.
                        HttpResponseMessage response = await client.PostAsync(url, formData);
                        // Kiểm tra kết quả đẩy thông tin
                        if (!response.IsSuccessStatusCode)
                        {
                            // Failure is logged with the response body and not rethrown, and no
                            // audit is written.
                            log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiết: {2}",
                                doiTuong.MA_DOI_TUONG, doiTuong.PID, await response.Content.ReadAsStringAsync());
                        }
                        else
                        {
                            log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong",
                                doiTuong.MA_DOI_TUONG, doiTuong.PID);
                            // Gửi mongo
                            try
                            {
                                // Audit written only after success; a missing connection string
                                // throws into the catch below.
                                string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
                                var hsskAudit = new DONGBO_HSSK_AUDIT()
                                {
                                    SYN_DATA = doiTuong,
                                    SYN_DATE = DateTime.Now,
                                };
                                var repoMongo = new MongoDbRepository<DONGBO_HSSK_AUDIT>(connectionString);
                                await repoMongo.Collection.InsertOneAsync(hsskAudit);
                            }
                            catch (Exception ex)
                            {
                                // Audit errors are logged only, leaving the successful upload in
                                // place.
                                log.Error(ex);
                            }
                        }
                        xmlStream.Close();
                    }
                }
            }
        }
    }
}

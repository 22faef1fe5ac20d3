/*
 * Builds an XML health-record payload for one person (DOI_TUONG_2) and uploads it as a multipart
 * file to a configured HSSK endpoint, then logs the result and writes an audit document to
 * MongoDB. Both methods follow the same path. They look up the birth and registered administrative
 * units and the ethnicity, map them to their GSO_ID codes, pick the caregiver phone, fill
 * ThongTinChung, serialize DuLieuLienThongYTeDuPhong with XmlSerializer and choose the upload URL
 * by registered province. GuiThongTinSangHSSKVoiTrangThai takes its tetanus list and status from
 * the caller and audits only a successful upload. GuiThongTinSangHSSK loads the vaccination
 * history itself and audits both outcomes with the user, SYN_ID and filter.
 */
using Business.CommonBusiness.EHealth;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Net.Http;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Threading.Tasks;
using DAL.Mongo;
using Model.TCMR;
using log4net;
using System.Configuration;
using System;
using System.Web.Configuration;
using System.Linq;
using Dapper;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// Sends one person with a caller-supplied tetanus vaccination list and status.
        /// TINH_DANG_KY_ID, HUYEN_DANG_KY_ID, XA_DANG_KY_ID and NGAY_SINH must have values, and
        /// every unit lookup must return an object, because their results are dereferenced without
        /// checks. An exception from a lookup or from the POST reaches the caller; only the audit
        /// insert is guarded.
        /// </summary>
        public async Task GuiThongTinSangHSSKVoiTrangThai(DOI_TUONG_2 doiTuong, List<TiemChungVacxinUonVan> tiemChungVacxinUonVanBO, int TRANGTHAI)
        {
            // Compared with TINH_DANG_KY_ID further down to choose between the two upload URL
            // settings.
            var tinhDoiTuongHaiDuong = 501;
            var tinhBusiness = new TinhBusiness(context);
            var huyenBusiness = new HuyenBusiness(context);
            var xaBusiness = new XaBusiness(context);
            var thonApBusiness = new ThonApBusiness(context);
            var danTocBusiness = new DanTocBusiness(context);
            var doiTuongBusiness = new DoiTuong2Business(context);
            var coSoTiemChungBusiness = new CosotiemchungBusiness(context);

            // The birth unit IDs feed both the birth province and the permanent-address
            // (ThuongTru) fields of ThongTinChung.
            var tinhKhaiSinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
            var huyenKhaiSinh = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
            var xaKhaiSinh = xaBusiness.GetXaById(doiTuong.XA_ID);
            var thonTrungHoc = doiTuong.THON_AP_ID.HasValue ? thonApBusiness.GetThonApById(doiTuong.THON_AP_ID.Value) : null;
            // Calling .Value throws if the registered ID is null, and the decimal is cast to int
            // for the lookup.
            var tinhHienTai = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID.Value);
            var huyenHienTai = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID.Value);
            var xaHienTai = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID.Value);
            var thonHienTai = doiTuong.THON_AP_DANG_KY_ID.HasValue ? thonApBusiness.GetThonApById(doiTuong.THON_AP_DANG_KY_ID.Value) : null;
            var danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);
            var hssk = new DuLieuLienThongYTeDuPhong();
            // Gets the facility code for CO_SO_ID by blocking on the task's Result. A null or
            // empty code is turned into an empty string, so the field is still written as an empty
            // value.
            hssk.MaCSKCB = GetMaCSKCB(doiTuong.CO_SO_ID).Result;
            if (string.IsNullOrEmpty(hssk.MaCSKCB))
            {
                hssk.MaCSKCB = string.Empty;
            }
            var danhSachHoSo = new List<HoSoYTeDuPhong>();
            var hoSo = new HoSoYTeDuPhong();
            // The person's PID is the record key (maYTeCaNhan) sent to HSSK.
            hoSo.maYTeCaNhan = doiTuong.PID;
            var sdt = "";
            short? qhnccId = null;
            // Selects the main caregiver's mobile number and relation code. For example,
            // NGUOI_CHAM_SOC equal to QuanHe.BO gives the father's phone, with relation BO. Any
            // value outside ME, BO and GIAM_HO_KHAC leaves the phone as "" and the relation as
            // null, and a null phone on a matched case also becomes "".
            switch (doiTuong.NGUOI_CHAM_SOC)
            {
                case (short)QuanHe.ME:
                    sdt = doiTuong.DIEN_THOAI_ME != null ? doiTuong.DIEN_THOAI_ME : "";
                    qhnccId = (short)QuanHe.ME;
                    break;
                case (short)QuanHe.BO:
                    sdt = doiTuong.DIEN_THOAI_BO != null ? doiTuong.DIEN_THOAI_BO : "";
                    qhnccId = (short)QuanHe.BO;
                    break;
                case (short)QuanHe.GIAM_HO_KHAC:
                    sdt = doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null ? doiTuong.DIEN_THOAI_NGUOI_BAO_HO : "";
                    qhnccId = (short)QuanHe.GIAM_HO_KHAC;
                    break;
            }

            // Unknown text fields are sent as "" and unknown numeric codes as -1. gioiTinh maps
            // GIOI_TINH 0 to 1 and every other value to 2. ngaySinh uses the yyyy-MM-dd format.
            // The permanent address uses the birth units and the current address uses the
            // registered units. A null SO_MUI_UVSS_ME_TIEM becomes -1, and trangThai carries the
            // caller's TRANGTHAI.
            hoSo.ThongTinChung = new ThongTinChung
            {
                maThe = "",
                maHoGiaDinh = "",
                hoTen = doiTuong.HO_TEN,
                quanHeVoiChuHo = -1,
                gioiTinh = doiTuong.GIOI_TINH == 0 ? 1 : 2,
                nhomMauHeAbo = "",
                nhomMauHeRh = -1,
                ngaySinh = doiTuong.NGAY_SINH.Value.ToString("yyyy-MM-dd"),
                tinhKhaiSinh = tinhKhaiSinh.GSO_ID,
                danToc = danToc != null ? danToc.GSO_ID : "",
                maQuocTich = "VN",
                maTonGiao = "",
                maNgheNghiep = "",
                soCmnd = doiTuong.MA_DINH_DANH != null ? doiTuong.MA_DINH_DANH : "",
                ngayCap = "",
                noiCap = "",
                diaChiChiTietThuongTru = doiTuong.DIA_CHI != null ? doiTuong.DIA_CHI : "",
                tinhThuongTru = tinhKhaiSinh.GSO_ID,
                huyenThuongTru = huyenKhaiSinh.GSO_ID,
                xaThuongTru = xaKhaiSinh.GSO_ID,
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
                quanHeNguoiChamSoc = qhnccId,
                dienThoaiDiDDongNCSC = sdt,
                dienThoaiCoDinhNCSC = "",
                soMuiUonVanMeTiem = doiTuong.SO_MUI_UVSS_ME_TIEM ?? -1,
                trangThai = TRANGTHAI,
            };

            // In this path the child vaccination list is sent empty, and the tetanus list is used
            // exactly as the caller passed it.
            hoSo.ThongtinTiemChungTreEm = new List<TiemChungTreEm>();
            hoSo.ThongTinTiemChungVacxinUonVan = tiemChungVacxinUonVanBO;
            hssk.danhSachHoSoYTeDuPhong = new List<HoSoYTeDuPhong>();
            hssk.danhSachHoSoYTeDuPhong.Add(hoSo);

            // The payload is serialized into an XmlDocument first, and then again below for the
            // upload.
            XmlDocument xmlDocument = new XmlDocument();
            XmlSerializer serializer = new XmlSerializer(typeof(DuLieuLienThongYTeDuPhong));
            using (MemoryStream xmlStream = new MemoryStream())
            {
                serializer.Serialize(xmlStream, hssk);
                // Serialize leaves the stream at its end, so it is rewound before XmlDocument
                // reads it.
                xmlStream.Position = 0;
                xmlDocument.Load(xmlStream);
                xmlStream.Close();
            }

            // A second stream holds the bytes that are uploaded; it is rewound so StreamContent
            // sends the payload from its first byte.
            using (MemoryStream xmlStream = new MemoryStream())
            {
                serializer.Serialize(xmlStream, hssk);
                xmlStream.Position = 0;
                var urlUpload = string.Empty;
                // A registered province equal to tinhDoiTuongHaiDuong uses the HSSK_UPLOAD_URL_DNG
                // setting; every other province uses HSSK_UPLOAD_URL.
                if (doiTuong.TINH_DANG_KY_ID == (decimal)tinhDoiTuongHaiDuong)
                {
                    urlUpload = WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL_DNG"];
                }
                else
                {
                    urlUpload = WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL"];
                }
                var form = new StreamContent(xmlStream);
                using (var client = new HttpClient())
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        // The XML is posted as the form part "file", named after MA_DOI_TUONG; for
                        // example, MA_DOI_TUONG "A1" gives "A1.xml".
                        formData.Add(form, "file", doiTuong.MA_DOI_TUONG + ".xml");
                        var response = await client.PostAsync(urlUpload, formData);
                        // A non-success status only logs the response body here; no audit record
                        // is written for failures in this method.
                        if (!response.IsSuccessStatusCode)
                        {
                            log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiết: {2}",
                                doiTuong.MA_DOI_TUONG, doiTuong.PID, await response.Content.ReadAsStringAsync());
                        }
                        else
                        {
                            log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong",
                                doiTuong.MA_DOI_TUONG, doiTuong.PID);

                            // The audit insert is wrapped so that a missing connection string or a
                            // MongoDB error is logged without failing an upload that already
                            // succeeded.
                            try
                            {
                                var connectionString = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
                                var auditObj = new DONGBO_HSSK_AUDIT
                                {
                                    SYN_DATA = doiTuong,
                                    SYN_DATE = DateTime.Now
                                };
                                // A new repository is created for each call, using the
                                // TC_JOB_EHEALTH connection string.
                                var collection = new MongoDbRepository<DONGBO_HSSK_AUDIT>(connectionString);
                                await collection.Collection.InsertOneAsync(auditObj);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);
                            }
                        }
                        xmlStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as GuiThongTinSangHSSKVoiTrangThai, but the vaccination data is loaded from
        /// the database here. userID and filter are stored in the audit records for both success
        /// and failure, and trangThai is not set, so it keeps its default.
        /// </summary>
        public async Task GuiThongTinSangHSSK(DOI_TUONG_2 doiTuong, int userID, DONGBO_HSSK_FILTER filter)
        {
            var tinhDoiTuongHaiDuong = 501;
            var tinhBusiness = new TinhBusiness(context);
            var huyenBusiness = new HuyenBusiness(context);
            var xaBusiness = new XaBusiness(context);
            var thonApBusiness = new ThonApBusiness(context);
            var danTocBusiness = new DanTocBusiness(context);
            var doiTuongBusiness = new DoiTuong2Business(context);
            var coSoTiemChungBusiness = new CosotiemchungBusiness(context);

            var tinhKhaiSinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
            var huyenKhaiSinh = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
            var xaKhaiSinh = xaBusiness.GetXaById(doiTuong.XA_ID);
            var thonTrungHoc = doiTuong.THON_AP_ID.HasValue ? thonApBusiness.GetThonApById(doiTuong.THON_AP_ID.Value) : null;
            var tinhHienTai = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID.Value);
            var huyenHienTai = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID.Value);
            var xaHienTai = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID.Value);
            var thonHienTai = doiTuong.THON_AP_DANG_KY_ID.HasValue ? thonApBusiness.GetThonApById(doiTuong.THON_AP_DANG_KY_ID.Value) : null;
            var danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);
            var hssk = new DuLieuLienThongYTeDuPhong();
            // Awaits the facility code; a null or empty result is normalized to an empty string
            // below.
            hssk.MaCSKCB = await GetMaCSKCB(doiTuong.CO_SO_ID);
            if (string.IsNullOrEmpty(hssk.MaCSKCB))
            {
                hssk.MaCSKCB = string.Empty;
            }
            var danhSachHoSo = new List<HoSoYTeDuPhong>();
            var hoSo = new HoSoYTeDuPhong();
            hoSo.maYTeCaNhan = doiTuong.PID;
            var sdt = "";
            short? qhnccId = null;
            // Same caregiver rule as the first method: only ME, BO and GIAM_HO_KHAC set a phone
            // and a relation code.
            switch (doiTuong.NGUOI_CHAM_SOC)
            {
                case (short)QuanHe.ME:
                    sdt = doiTuong.DIEN_THOAI_ME != null ? doiTuong.DIEN_THOAI_ME : "";
                    qhnccId = (short)QuanHe.ME;
                    break;
                case (short)QuanHe.BO:
                    sdt = doiTuong.DIEN_THOAI_BO != null ? doiTuong.DIEN_THOAI_BO : "";
                    qhnccId = (short)QuanHe.BO;
                    break;
                case (short)QuanHe.GIAM_HO_KHAC:
                    sdt = doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null ? doiTuong.DIEN_THOAI_NGUOI_BAO_HO : "";
                    qhnccId = (short)QuanHe.GIAM_HO_KHAC;
                    break;
            }

            // Built the same way as in the first method, except that trangThai is omitted.
            hoSo.ThongTinChung = new ThongTinChung
            {
                maThe = "",
                maHoGiaDinh = "",
                hoTen = doiTuong.HO_TEN,
                quanHeVoiChuHo = -1,
                gioiTinh = doiTuong.GIOI_TINH == 0 ? 1 : 2,
                nhomMauHeAbo = "",
                nhomMauHeRh = -1,
                ngaySinh = doiTuong.NGAY_SINH.Value.ToString("yyyy-MM-dd"),
                tinhKhaiSinh = tinhKhaiSinh.GSO_ID,
                danToc = danToc != null ? danToc.GSO_ID : "",
                maQuocTich = "VN",
                maTonGiao = "",
                maNgheNghiep = "",
                soCmnd = doiTuong.MA_DINH_DANH != null ? doiTuong.MA_DINH_DANH : "",
                ngayCap = "",
                noiCap = "",
                diaChiChiTietThuongTru = doiTuong.DIA_CHI != null ? doiTuong.DIA_CHI : "",
                tinhThuongTru = tinhKhaiSinh.GSO_ID,
                huyenThuongTru = huyenKhaiSinh.GSO_ID,
                xaThuongTru = xaKhaiSinh.GSO_ID,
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
                quanHeNguoiChamSoc = qhnccId,
                dienThoaiDiDDongNCSC = sdt,
                dienThoaiCoDinhNCSC = "",
                soMuiUonVanMeTiem = doiTuong.SO_MUI_UVSS_ME_TIEM ?? -1,
            };

            // The vaccination history rows for the person are turned into one TiemChungTreEm entry
            // each, in the order they are returned.
            var lichSuTiemKhangNguyens = doiTuongBusiness.GetDsLichSuTiemChung(doiTuong.DOI_TUONG_2_ID, false);
            // A missing STT, VACXIN_ID or TCMR is sent as 0 and a missing NGAY_TIEM as 0001-01-01.
            var tiemChungTreEmList = lichSuTiemKhangNguyens.Select(x =>
            {
                // lanTiem comes from STT, maBenh from KHANG_NGUYEN_ID and loaiVacxin from TCMR.
                // Convert.ToInt32 throws an OverflowException for values outside the Int32 range,
                // and phanUngSauTiem is always sent empty.
                return new TiemChungTreEm
                {
                    lanTiem = Convert.ToInt32(x.STT),
                    maBenh = Convert.ToInt32(x.KHANG_NGUYEN_ID),
                    maVacxin = Convert.ToInt32(x.VACXIN_ID),
                    loaiVacxin = Convert.ToInt32(x.TCMR),
                    ngayChungNgua = Convert.ToDateTime(x.NGAY_TIEM).ToString("yyyy-MM-dd"),
                    phanUngSauTiem = ""
                };
            }).ToList();

            hoSo.ThongtinTiemChungTreEm = tiemChungTreEmList;

            // Starts as an empty list, so a person who is skipped or has no rows still sends an
            // empty tetanus section.
            hoSo.ThongTinTiemChungVacxinUonVan = new List<TiemChungVacxinUonVan>();
            var lichSuTiemBusiness = new LichSuTiem2Business(context);
            // Tetanus history is queried only when GIOI_TINH is 1, which the mapping above sends
            // as gioiTinh 2.
            if (doiTuong.GIOI_TINH == 1)
            {
                // Selects the active tetanus shots (is_active = 0, SO_MUI_UV not null) for the
                // person, ordered by dose number. The LEFT JOIN keeps shots that have no active
                // pregnancy record, and their thangThai is 0. Otherwise thangThai is the whole
                // number of 30-day periods from ngay_mang_thai to the shot; for example, 95 days
                // gives 95/30 = 3.17, which is floored to 3. The column aliases match the
                // TiemChungVacxinUonVan properties that Dapper fills by name.
                var query = @"SELECT to_char(l.ngay_tiem,'yyyy-mm-dd') as ngayTiem,
                                      l.SO_MUI_UV as UV,
                                      FLOOR(NVL2(lsmt.ngay_mang_thai, (TRUNC(l.ngay_tiem) - TRUNC(lsmt.ngay_mang_thai))/30, 0)) AS thangThai,
                                      '' as phanUngSauTiem
                                   FROM  lich_su_tiem_2 l    
                                   LEFT JOIN lich_su_mang_thai lsmt  ON (lsmt.lich_su_mang_thai_id  = l.lich_su_mang_thai_id and lsmt.is_active = 0)
                                   WHERE l.is_active               = 0
                                         AND l.doi_tuong_id            = :doiTuongId
                                         AND l.SO_MUI_UV IS NOT NULL          
                                   ORDER BY l.SO_MUI_UV";

                // Binds the person ID to the :doiTuongId placeholder in the SQL.
                var keys = new DynamicParameters();
                keys.Add("doiTuongId", doiTuong.DOI_TUONG_2_ID);
                var tiemChungVacxinUonVanBO = (await QueryAsync<TiemChungVacxinUonVan>(query, commandType: System.Data.CommandType.Text, param: keys)).ToList();

                // The result replaces the empty default only when at least one row came back.
                if (tiemChungVacxinUonVanBO != null && tiemChungVacxinUonVanBO.Count > 0)
                {
                    hoSo.ThongTinTiemChungVacxinUonVan = tiemChungVacxinUonVanBO;
                }
            }

            // The envelope always holds exactly one record, this person's.
            hssk.danhSachHoSoYTeDuPhong = new List<HoSoYTeDuPhong>();
            hssk.danhSachHoSoYTeDuPhong.Add(hoSo);

            XmlDocument xmlDocument = new XmlDocument();
            XmlSerializer serializer = new XmlSerializer(typeof(DuLieuLienThongYTeDuPhong));
            using (MemoryStream xmlStream = new MemoryStream())
            {
                serializer.Serialize(xmlStream, hssk);
                xmlStream.Position = 0;
                xmlDocument.Load(xmlStream);
                xmlStream.Close();
            }

            using (MemoryStream xmlStream = new MemoryStream())
            {
                serializer.Serialize(xmlStream, hssk);
                xmlStream.Position = 0;
                var urlUpload = string.Empty;
                // Same URL choice as in the first method, keyed on the registered province.
                if (doiTuong.TINH_DANG_KY_ID == (decimal)tinhDoiTuongHaiDuong)
                {
                    urlUpload = WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL_DNG"];
                }
                else
                {
                    urlUpload = WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL"];
                }
                var form = new StreamContent(xmlStream);
                using (var client = new HttpClient())
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        // The uploaded form part is again named "file", with the file name
                        // MA_DOI_TUONG + ".xml".
                        formData.Add(form, "file", doiTuong.MA_DOI_TUONG + ".xml");
                        var response = await client.PostAsync(urlUpload, formData);
                        // On failure, a FAILED audit record is written first, and then the error
                        // and the response body are logged.
                        if (!response.IsSuccessStatusCode)
                        {
                            try
                            {
                                //Cập nhật trạng thái vào mongo khi dữ liệu lỗi
                                var connectionString = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
                                // A null filter makes filter.SYN_ID throw inside the try; the
                                // catch logs it and no audit record is stored.
                                var auditObj = new DONGBO_HSSK_AUDIT
                                {
                                    SYN_DATA = doiTuong,
                                    SYN_DATE = DateTime.Now,
                                    SYN_USER = userID,
                                    SYN_ID = filter.SYN_ID,
                                    SYN_STATUS = (int)DongBoHSSKStatus.FAILED,
                                    SYN_FILTER = filter
                                };
                                // The FAILED record goes to the same collection as the SUCCESS
                                // record below, and the two differ only in SYN_STATUS.
                                var collection = new MongoDbRepository<DONGBO_HSSK_AUDIT>(connectionString);
                                await collection.Collection.InsertOneAsync(auditObj);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);
                            }
                            log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiết: {2}",
                                doiTuong.MA_DOI_TUONG, doiTuong.PID, await response.Content.ReadAsStringAsync());
                        }
                        else
                        {
                            // On success, the result is logged before the SUCCESS audit record is
                            // inserted.
                            log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong",
                                doiTuong.MA_DOI_TUONG, doiTuong.PID);

                            try
                            {
                                var connectionString = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
                                // The SUCCESS audit stores the whole person object along with the
                                // time, user, SYN_ID and filter, so records from one
                                // synchronization run share the same SYN_ID.
                                var auditObj = new DONGBO_HSSK_AUDIT
                                {
                                    SYN_DATA = doiTuong,
                                    SYN_DATE = DateTime.Now,
                                    SYN_USER = userID,
                                    SYN_ID = filter.SYN_ID,
                                    SYN_STATUS = (int)DongBoHSSKStatus.SUCCESS,
                                    SYN_FILTER = filter
                                };
                                var collection = new MongoDbRepository<DONGBO_HSSK_AUDIT>(connectionString);
                                await collection.Collection.InsertOneAsync(auditObj);
                            }
                            catch (Exception ex)
                            {
                                // A failed audit insert is only logged; the method still completes
                                // normally after a successful upload.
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

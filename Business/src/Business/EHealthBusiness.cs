/*
 * Sends vaccination subjects and their immunization results to the HSSK health-record system,
 * either directly over HTTP or through a MongoDB collection used as a queue. GuiThongTinSangHSSK
 * builds an XML profile from address, ethnicity and vaccination-history lookups, uploads it as a
 * multipart file with a bearer token, and writes an audit document to MongoDB. For COVID results,
 * the decimal-id overload stores a MuiTiemCovid document in the TC_JOB_EHEALTH collection.
 * GetListKetQuaTiemDongBo reads documents sent fewer than three times, and the JSON overload posts
 * one of them. UpdateSoLanGuiKetQuaTiem and DeleteKetQuaTiemDongBoThanhCong then bump the counter
 * or remove records, so a record stays in the queue until it is deleted or has been counted three
 * times.
 */
using AutoMapper;
using Business.Business.KhoVatTu;
using Business.CommonBusiness;
using Business.CommonBusiness.EHealth;
using Business.CommonBusiness.KhoVatTu;
using DAL;
using DAL.Mongo;
using Dapper;
using log4net;
using Model.TCMR;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Đẩy thông tin đối tượng sang hệ thống hồ sơ sức khỏe
        /// </summary>
        /// <param name="doiTuong"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<bool> GuiThongTinSangHSSK(DOI_TUONG_2 doiTuong)
        {
            // Compared with TINH_DANG_KY_ID further down to choose between the HSSK_UPLOAD_URL_DNG
            // and HSSK_UPLOAD_URL settings.
            int dung_ngai = 501;
            TinhBusiness tinhBus = new TinhBusiness(context);
            HuyenBusiness huyenBus = new HuyenBusiness(context);
            XaBusiness xaBus = new XaBusiness(context);
            ThonApBusiness thonApBus = new ThonApBusiness(context);
            DanTocBusiness danTocBus = new DanTocBusiness(context);
            DoiTuong2Business doiTuongBus = new DoiTuong2Business(context);
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(context);


            // The birth-address lookups feed tinhKhaiSinh and the thuongTru fields of
            // ThongTinChung, and GSO_ID is read from them without a null check.
            TINH tinhKhaiSinh = tinhBus.GetTinhById(doiTuong.TINH_ID);
            HUYEN huyenKhaiSinh = huyenBus.GetHuyenById(doiTuong.HUYEN_ID);
            XA xaKhaiSinh = xaBus.GetXaById(doiTuong.XA_ID);
            if (doiTuong.THON_AP_ID != null)
                thonApBus.GetThonApById(doiTuong.THON_AP_ID.Value);

            // The registration ids are read with .Value, so a null TINH_DANG_KY_ID,
            // HUYEN_DANG_KY_ID or XA_DANG_KY_ID throws InvalidOperationException before anything
            // is sent; these lookups feed the hienTai fields.
            TINH tinhThuongTru = tinhBus.GetTinhById((int)doiTuong.TINH_DANG_KY_ID.Value);
            HUYEN huyenThuongTru = huyenBus.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID.Value);
            XA xaThuongTru = xaBus.GetXaById((int)doiTuong.XA_DANG_KY_ID.Value);
            if (doiTuong.THON_AP_DANG_KY_ID != null)
                thonApBus.GetThonApById(doiTuong.THON_AP_DANG_KY_ID.Value);

            // danToc may be null; the mapping below sends "" in that case.
            DAN_TOC danToc = danTocBus.GetDanTocById(doiTuong.DAN_TOC_ID);

            CommonBusiness.EHealth.DuLieuLienThongYTeDuPhong datalienthongHSSK = new CommonBusiness.EHealth.DuLieuLienThongYTeDuPhong();
            // Null is turned into string.Empty because XmlSerializer leaves out a null string
            // property entirely but writes an empty element for "".
            datalienthongHSSK.MaCSKCB = GetMaCSKCB(doiTuong.CO_SO_ID).Result;
            if (string.IsNullOrEmpty(datalienthongHSSK.MaCSKCB))
            {
                datalienthongHSSK.MaCSKCB = string.Empty;
            }
            List<HoSoYTeDuPhong> listHoSoHSSK = new List<HoSoYTeDuPhong>();
            HoSoYTeDuPhong hoSoHSSK = new HoSoYTeDuPhong();
            // The subject's PID is the personal health id that the audit and error log lines also
            // report.
            hoSoHSSK.maYTeCaNhan = doiTuong.PID;

            // người chăm sóc chính
            string dienThoaiNCSC = "";
            short? quanHeNCSC = null;
            // Maps the caregiver code to a phone number and a relation code: 1 gives the mother's
            // phone with relation 3, 2 gives the father's phone with relation 2, and 3 gives the
            // guardian's phone with relation 13. Any other value, including null, leaves the phone
            // "" and the relation null.
            switch (doiTuong.NGUOI_CHAM_SOC)
            {
                case 1:
                    dienThoaiNCSC = doiTuong.DIEN_THOAI_ME != null ? doiTuong.DIEN_THOAI_ME : "";
                    quanHeNCSC = 3;  //mẹ
                    break;
                case 2:
                    dienThoaiNCSC = doiTuong.DIEN_THOAI_BO != null ? doiTuong.DIEN_THOAI_BO : "";
                    quanHeNCSC = 2;  //Bố
                    break;
                case 3:
                    dienThoaiNCSC = doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null ? doiTuong.DIEN_THOAI_NGUOI_BAO_HO : "";
                    quanHeNCSC = 13; //khác
                    break;
                default:
                    break;
            }

            // Unknown text fields are sent as "" and unknown numeric codes as -1. GIOI_TINH 0 maps
            // to 1 and every other value to 2, so GIOI_TINH 1 is sent as 2. NGAY_SINH is read with
            // .Value and must not be null. The thuongTru fields come from the
            // TINH_ID/HUYEN_ID/XA_ID lookups and the hienTai fields from the *_DANG_KY_ID lookups.
            hoSoHSSK.ThongTinChung = new ThongTinChung()
            {
                maThe = "",
                maHoGiaDinh = "",
                hoTen = doiTuong.HO_TEN,
                quanHeVoiChuHo = -1,
                gioiTinh = (doiTuong.GIOI_TINH == 0) ? 1 : 2,
                nhomMauHeAbo = "",
                nhomMauHeRh = -1,

                ngaySinh = doiTuong.NGAY_SINH.Value.ToString("yyyy-MM-dd"),
                tinhKhaiSinh = tinhKhaiSinh.GSO_ID,
                danToc = danToc != null ? danToc.GSO_ID : "",
                maQuocTich = "VN",
                maTonGiao = "",
                maNgheNghiep = "",
                soCmnd = (doiTuong.MA_DINH_DANH != null ? doiTuong.MA_DINH_DANH : ""),
                ngayCap = "",
                noiCap = "",

                diaChiChiTietThuongTru = (doiTuong.DIA_CHI != null ? doiTuong.DIA_CHI : ""),
                tinhThuongTru = tinhKhaiSinh.GSO_ID,
                huyenThuongTru = huyenKhaiSinh.GSO_ID,
                xaThuongTru = xaKhaiSinh.GSO_ID,
                thonXomThuongTru = "",
                diaChiChiTietHienTai = (doiTuong.DIA_CHI_DANG_KY != null ? doiTuong.DIA_CHI_DANG_KY : ""),
                tinhHienTai = tinhThuongTru.GSO_ID,
                huyenHienTai = huyenThuongTru.GSO_ID,
                xaHienTai = xaThuongTru.GSO_ID,
                thonXomHienTai = "",
                dienThoaiDd = (doiTuong.SO_DIEN_THOAI != null ? doiTuong.SO_DIEN_THOAI : ""),
                dienThoaiNR = "",
                email = "",

                hoTenBo = (doiTuong.TEN_BO != null ? doiTuong.TEN_BO : ""),
                hoTenMe = (doiTuong.TEN_ME != null ? doiTuong.TEN_ME : ""),
                maYTeBo = "",
                maYTeMe = "",
                nguoiChamSocChinh = doiTuong.NGUOI_CHAM_SOC,
                quanHeNguoiChamSoc = quanHeNCSC,
                dienThoaiDiDDongNCSC = dienThoaiNCSC,
                dienThoaiCoDinhNCSC = "",
                soMuiUonVanMeTiem = (doiTuong.SO_MUI_UVSS_ME_TIEM == null ? -1 : doiTuong.SO_MUI_UVSS_ME_TIEM.Value)
            };

            // A missing STT, VACXIN_ID or TCMR is sent as 0 and a missing NGAY_TIEM as 0001-01-01.
            var lstLichSuTiem = doiTuongBus.GetDsLichSuTiemChung(doiTuong.DOI_TUONG_2_ID, false)
                .Select(x => new TiemChungTreEm()
                {
                    lanTiem = Convert.ToInt32(x.STT),
                    maBenh = Convert.ToInt32(x.KHANG_NGUYEN_ID),
                    maVacxin = Convert.ToInt32(x.VACXIN_ID),
                    loaiVacxin = Convert.ToInt32(x.TCMR),
                    ngayChungNgua = Convert.ToDateTime(x.NGAY_TIEM).ToString("yyyy-MM-dd"),
                    phanUngSauTiem = ""
                }).ToList();

            hoSoHSSK.ThongtinTiemChungTreEm = lstLichSuTiem;

            // Starts as an empty list, so the tetanus section is always present; it stays empty
            // unless the query below returns rows.
            hoSoHSSK.ThongTinTiemChungVacxinUonVan = new List<TiemChungVacxinUonVan>();

            // Lay lich su tiem uon van
            LichSuTiem2Business lstBus = new LichSuTiem2Business(context);
            // Only subjects with GIOI_TINH 1 (sent as gender 2 above) have their tetanus doses
            // queried.
            if (doiTuong.GIOI_TINH == 1)
            {
                // Selects active doses that have a tetanus dose number, ordered by that number.
                // thangThai is the whole number of 30-day blocks between the pregnancy date and
                // the injection date, for example 95 days gives FLOOR(3.17) = 3. It is 0 when the
                // dose has no active pregnancy record.
                string sqlLstTiem = @"SELECT to_char(l.ngay_tiem,'yyyy-mm-dd') as ngayTiem,
                                      l.SO_MUI_UV as UV,
                                      FLOOR(NVL2(lsmt.ngay_mang_thai, (TRUNC(l.ngay_tiem) - TRUNC(lsmt.ngay_mang_thai))/30, 0)) AS thangThai,
                                      '' as phanUngSauTiem
                                   FROM  lich_su_tiem_2 l    
                                   LEFT JOIN lich_su_mang_thai lsmt  ON (lsmt.lich_su_mang_thai_id  = l.lich_su_mang_thai_id and lsmt.is_active = 0)
                                   WHERE l.is_active               = 0
                                         AND l.doi_tuong_id            = :doiTuongId
                                         AND l.SO_MUI_UV IS NOT NULL          
                                   ORDER BY l.SO_MUI_UV";
                var paramsLstTiem = new DynamicParameters();
                paramsLstTiem.Add("doiTuongId", doiTuong.DOI_TUONG_2_ID);

                var lstLichSuTiemUonVan = (await QueryAsync<TiemChungVacxinUonVan>(sqlLstTiem, paramsLstTiem)).ToList();

                // An empty result keeps the default empty list rather than replacing it.
                if (lstLichSuTiemUonVan != null && lstLichSuTiemUonVan.Count > 0)
                {
                    hoSoHSSK.ThongTinTiemChungVacxinUonVan = lstLichSuTiemUonVan;
                }
            }

            // Each upload carries exactly one HoSoYTeDuPhong, the record of this subject.
            datalienthongHSSK.danhSachHoSoYTeDuPhong = new List<HoSoYTeDuPhong>();
            datalienthongHSSK.danhSachHoSoYTeDuPhong.Add(hoSoHSSK);

            XmlDocument doc = new XmlDocument();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DuLieuLienThongYTeDuPhong));

            using (MemoryStream stm = new MemoryStream())
            {
                xmlSerializer.Serialize(stm, datalienthongHSSK);
                stm.Position = 0;
                doc.Load(stm);
                stm.Close();
            }

            // The payload is serialized into this stream, which becomes the uploaded file;
            // Position is reset to 0 so that StreamContent reads from the start.
            using (var xmlStream = new MemoryStream())
            {
                xmlSerializer.Serialize(xmlStream, datalienthongHSSK);
                xmlStream.Position = 0;

                string remoteUrl = string.Empty;    // Url upload ket qua tiem file xml
                // Example: a subject whose TINH_DANG_KY_ID is 501 uses HSSK_UPLOAD_URL_DNG; any
                // other value, including null, uses HSSK_UPLOAD_URL.
                if (doiTuong.TINH_DANG_KY_ID == dung_ngai)
                {
                    remoteUrl = ConfigurationManager.AppSettings["HSSK_UPLOAD_URL_DNG"];
                }
                else
                {
                    remoteUrl = ConfigurationManager.AppSettings["HSSK_UPLOAD_URL"];
                }
                HttpContent fileStreamContent = new StreamContent(xmlStream);

                // The bearer token comes from GetToken_HSSK_V1, while the COVID JSON methods use
                // GetToken_HSSK_New.
                string token = await GetToken_HSSK_V1();

                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                using (var formData = new MultipartFormDataContent())
                {
                    // The form field is named "file" and the file name is MA_DOI_TUONG plus
                    // ".xml".
                    formData.Add(fileStreamContent, "file", doiTuong.MA_DOI_TUONG + ".xml");

                    var response = await client.PostAsync(remoteUrl, formData);
                    var strResponse = await response.Content.ReadAsStringAsync();

                    xmlStream.Close();

                    // On a non-success status an audit document with SYN_STATUS 0 is written. A
                    // MongoDB failure at that point is only logged, and the method still returns
                    // false.
                    if (!response.IsSuccessStatusCode)
                    {
                        // Gui data loi vao collection DONGBO_HSSK_AUDIT
                        try
                        {
                            string mongoConnectionString = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
                            DONGBO_HSSK_AUDIT data_fail = new DONGBO_HSSK_AUDIT()
                            {
                                SYN_DATA = doiTuong,
                                SYN_DATE = DateTime.Now,
                                SYN_STATUS = 0
                            };
                            MongoDbRepository<DONGBO_HSSK_AUDIT> repoDongBoHssk_Fail = new MongoDbRepository<DONGBO_HSSK_AUDIT>(mongoConnectionString);
                            await repoDongBoHssk_Fail.Collection.InsertOneAsync(data_fail);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                        log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiết: {2}", doiTuong.MA_DOI_TUONG, doiTuong.PID, await response.Content.ReadAsStringAsync());
                        return false;
                    }
                    else
                    {
                        // On success the audit document leaves SYN_STATUS at its default. A
                        // MongoDB failure here is logged and rethrown, so the caller gets an
                        // exception instead of true even though the upload succeeded.
                        log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong", doiTuong.MA_DOI_TUONG, doiTuong.PID);

                        // Gui data vao collection DONGBO_HSSK_AUDIT
                        try
                        {
                            string mongoConnectionString = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
                            DONGBO_HSSK_AUDIT data_success = new DONGBO_HSSK_AUDIT()
                            {
                                SYN_DATA = doiTuong,
                                SYN_DATE = DateTime.Now
                            };
                            MongoDbRepository<DONGBO_HSSK_AUDIT> repoDongBoHssk = new MongoDbRepository<DONGBO_HSSK_AUDIT>(mongoConnectionString);
                            await repoDongBoHssk.Collection.InsertOneAsync(data_success);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                            throw ex;
                        }
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Does not call HSSK; it builds the dose record and inserts it into the TC_JOB_EHEALTH
        /// MongoDB collection, where GetListKetQuaTiemDongBo finds it later. It returns true unless
        /// a step throws.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GuiThongTinKetQuaTiemCovidSangHSSK(decimal DoiTuongID, int lichSuTiemId, decimal KeHoachTiemID)
        {
            DoiTuong2CovidBusiness doiTuongBus = new DoiTuong2CovidBusiness(context);
            LichSuTiem2Business lsTiemBus = new LichSuTiem2Business(context);
            CosotiemchungBusiness csBus = new CosotiemchungBusiness(context);
            CanBoBusiness canboBus = new CanBoBusiness(context);
            KhoVatTuBusiness khoVatTuBus = new KhoVatTuBusiness(context);
            KhoVatTu.KhoBusiness khoBus = new KhoVatTu.KhoBusiness();

            var muiTiemCovid = new CommonBusiness.EHealth.MuiTiemCovid();
            muiTiemCovid.doiTuongId = DoiTuongID;

            // Only the first vaccine lot of the plan is used. When the plan has none,
            // khoChiTietDto stays a new empty instance, so HanDung falls back to default(DateTime)
            // for expiryDate.
            var vacxinSoLo = khoVatTuBus.GetDanhSachSoLoVacXin(KeHoachTiemID).FirstOrDefault();
            KhoChiTietDto khoChiTietDto = new KhoChiTietDto();
            if (vacxinSoLo != null)
            {
                khoChiTietDto = khoBus.GetKhoChiTietById(vacxinSoLo.VatTuID);
            }

            // The record returned for the dose becomes the document that is stored; the date
            // fields below are filled from its nullable ngay_sinh and ngay_tiem.
            muiTiemCovid = lsTiemBus.GetKetQuaTiemDongBoByLichSuTiemId(lichSuTiemId);
            if (muiTiemCovid.ngay_sinh.HasValue)
            {
                muiTiemCovid.birthday = convertDateTimeToLongMilliseconds(muiTiemCovid.ngay_sinh.GetValueOrDefault());
            }

            if (khoChiTietDto != null)
            {
                muiTiemCovid.expiryDate = convertDateTimeToLongMilliseconds(khoChiTietDto.HanDung.GetValueOrDefault());
            }

            // A missing ngay_tiem becomes default(DateTime) before conversion, while a missing
            // ngay_sinh leaves birthday unset.
            muiTiemCovid.injectionDate = convertDateTimeToLongMilliseconds(muiTiemCovid.ngay_tiem.GetValueOrDefault());
            // The explicit decimal-to-int cast drops any fraction, so 12.7 becomes 12, and it
            // throws OverflowException outside the int range.
            muiTiemCovid.planIdTC = (int)KeHoachTiemID;

            MongoDbRepository<CommonBusiness.EHealth.MuiTiemCovid> repoMuiTiem = new MongoDbRepository<CommonBusiness.EHealth.MuiTiemCovid>(ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString);
            await repoMuiTiem.Collection.InsertOneAsync(muiTiemCovid);

            return true;
        }

        /// <summary>
        /// The list is sent in a single POST. The method returns false on a non-success status
        /// without logging the response and does not touch MongoDB.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GuiKetQuaTiemImportSangHssk(List<LichSuTiemImportSyncHssk> lstKqTiem)
        {
            // Chuyen đổi dateTime thành date với long type
            var lstKqTiemConverted = new List<LichSuTiemImportSyncHssk>();
            foreach (var kqTiem in lstKqTiem)
            {
                // injectionDate is set on each caller's object in place, so the serialized
                // lstKqTiem already carries the converted values.
                kqTiem.injectionDate = convertDateTimeToLongMilliseconds(kqTiem.ngayTiem);
                lstKqTiemConverted.Add(kqTiem);
            }

            string body = JsonConvert.SerializeObject(lstKqTiem);
            log.InfoFormat("Gui ket qua tiem sang HSSK: Body: {0}", body);
            var content = new StringContent(body, Encoding.UTF8, "application/json");

            string token = await GetToken_HSSK_New();
            string uri = "http://10.254.143.37:8003/api/v1/immunization/covid-patient-result/save-covid-patient-result-hssk";

            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await client.PostAsync(uri, content);
            var strResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Posts one queued dose as JSON with a token from GetToken_HSSK_New. It logs the body and
        /// the outcome and returns false on a non-success status; it neither updates nor deletes
        /// the MongoDB record.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GuiThongTinKetQuaTiemCovidSangHSSK(CommonBusiness.EHealth.MuiTiemCovid thongTinMuiTiem)
        {
            string body = JsonConvert.SerializeObject(thongTinMuiTiem);
            log.InfoFormat("Gui ket qua tiem sang HSSK: Body: {0}", body);
            var content = new StringContent(body, Encoding.UTF8, "application/json");

            string token = await GetToken_HSSK_New();
            string uri = "http://10.254.143.37:8003/api/v1/immunization/covid-patient-result/save-hssk";

            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await client.PostAsync(uri, content);
            var strResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                log.ErrorFormat("Gui ket qua tiem sang HSSK: Co loi. Doi tuong id {0}, ke hoach tiem id {1}. Response: {2}", thongTinMuiTiem.doiTuongId, thongTinMuiTiem.planIdTC, await response.Content.ReadAsStringAsync());
                return false;
            }

            log.InfoFormat("Gui ket qua tiem sang HSSK: Thanh Cong. Doi tuong id {0}, ke hoach tiem id {1}", thongTinMuiTiem.doiTuongId, thongTinMuiTiem.planIdTC);
            return true;
        }

        /// <summary>
        /// Finds the document by id and writes the passed object's so_lan_gui plus one, so a count
        /// of 1 in the passed object is stored as 2. The value comes from the caller's copy, not
        /// from the stored document.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateSoLanGuiKetQuaTiem(CommonBusiness.EHealth.MuiTiemCovid thongTinMuiTiem)
        {
            MongoDbRepository<CommonBusiness.EHealth.MuiTiemCovid> repoMuiTiem = new MongoDbRepository<CommonBusiness.EHealth.MuiTiemCovid>(ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString);
            var filter =
                Builders<CommonBusiness.EHealth.MuiTiemCovid>.Filter.Eq(x => x.id, thongTinMuiTiem.id);
            var update = Builders<CommonBusiness.EHealth.MuiTiemCovid>.Update
                .Set(x => x.so_lan_gui, thongTinMuiTiem.so_lan_gui + 1);
            await repoMuiTiem.Collection.UpdateOneAsync(filter, update);
            return;
        }

        /// <summary>
        /// Removes every document whose id is in the list; an empty list matches nothing.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteKetQuaTiemDongBoThanhCong(List<ObjectId> lstKetQuaTiemId)
        {
            MongoDbRepository<CommonBusiness.EHealth.MuiTiemCovid> repoMuiTiem = new MongoDbRepository<CommonBusiness.EHealth.MuiTiemCovid>(ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString);

            var filter = Builders<CommonBusiness.EHealth.MuiTiemCovid>.Filter.In(x => x.id, lstKetQuaTiemId);
            await repoMuiTiem.Collection.DeleteManyAsync(filter);
            return;
        }

        /// <summary>
        /// Returns only documents whose so_lan_gui is below 3, that is 0, 1 or 2. After three
        /// increments by UpdateSoLanGuiKetQuaTiem a record no longer appears here, but it stays in
        /// the collection until deleted.
        /// </summary>
        public List<CommonBusiness.EHealth.MuiTiemCovid> GetListKetQuaTiemDongBo()
        {
            MongoDbRepository<CommonBusiness.EHealth.MuiTiemCovid> repoMuiTiem = new MongoDbRepository<CommonBusiness.EHealth.MuiTiemCovid>(ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString);

            var filter = Builders<CommonBusiness.EHealth.MuiTiemCovid>.Filter.Lt(x => x.so_lan_gui, 3);
            var lstKetQuaTiem = repoMuiTiem.Collection.Find(filter).ToList();

            return lstKetQuaTiem;
        }
    }
}

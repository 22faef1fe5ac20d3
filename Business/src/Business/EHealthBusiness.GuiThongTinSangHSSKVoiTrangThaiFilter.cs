/*
 * Builds a preventive-health record for one vaccination subject and uploads it as an XML file to a
 * configured endpoint. GuiThongTinSangHSSKVoiTrangThai resolves address and ethnicity codes
 * through other business classes and gets the facility code from GetMaCSKCB. It then collects the
 * child vaccination history and, for GIOI_TINH 1, tetanus doses from SQL. The record is wrapped in
 * a DuLieuLienThongYTeDuPhong and posted as multipart form data. Whether the HTTP post succeeds or
 * fails, a DONGBO_HSSK_AUDIT document with the matching status is written to MongoDB and a log
 * line is written.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Model.TCMR;
using Business.CommonBusiness.EHealth;
using System.Xml.Serialization;
using System.Web.Configuration;
using MongoDB.Driver;
using MongoDB.Bson;
using DAL.Mongo;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// NGAY_SINH must have a value, because .Value is read below. The province, district and
        /// commune lookups must also return non-null objects, because their GSO_ID is read without
        /// checks. TRANGTHAI is passed through unchanged as the record's trangThai. Exceptions from
        /// the lookups, the SQL queries or the HTTP call are not caught here and reach the caller
        /// with no audit row written.
        /// </summary>
        public async Task GuiThongTinSangHSSKVoiTrangThai(DOI_TUONG_2 doiTuong, int userID, DONGBO_HSSK_FILTER filter, int TRANGTHAI)
        {
            // Compared with TINH_DANG_KY_ID to pick between the two upload URL settings.
            int mst = 501;
            TinhBusiness tinhBusiness = new TinhBusiness(context);
            HuyenBusiness huyenBusiness = new HuyenBusiness(context);
            XaBusiness xaBusiness = new XaBusiness(context);
            ThonApBusiness thonApBusiness = new ThonApBusiness(context);
            DanTocBusiness danTocBusiness = new DanTocBusiness(context);
            DoiTuong2Business doiTuongBusiness = new DoiTuong2Business(context);
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(context);

            // The birth-registration address fills both the tinhKhaiSinh and the
            // permanent-residence codes below.
            var tinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
            var huyen = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
            var xa = xaBusiness.GetXaById(doiTuong.XA_ID);
            if (doiTuong.THON_AP_ID != null)
                thonApBusiness.GetThonApById((int)doiTuong.THON_AP_ID);

            // The registered address fills the "HienTai" (current) fields of the record.
            var tinhHienTai = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID);
            var huyenHienTai = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID);
            var xaHienTai = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID);
            if (doiTuong.THON_AP_DANG_KY_ID != null)
                thonApBusiness.GetThonApById((int)doiTuong.THON_AP_DANG_KY_ID);

            // May be null; the danToc field below falls back to an empty string in that case.
            var danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);

            DuLieuLienThongYTeDuPhong hssk = new DuLieuLienThongYTeDuPhong();
            hssk.MaCSKCB = await GetMaCSKCB(doiTuong.CO_SO_ID);
            // Null is turned into an empty string so the serialized payload always carries a
            // MaCSKCB value.
            if (string.IsNullOrEmpty(hssk.MaCSKCB))
            {
                hssk.MaCSKCB = string.Empty;
            }

            HoSoYTeDuPhong hoSo = new HoSoYTeDuPhong();

            hoSo.maYTeCaNhan = doiTuong.PID;
            string dienThoaiNguoiChamSoc;
            short? quanHeVoiNguoiChamSoc = null;
            // Picks the caregiver's phone and relationship code from NGUOI_CHAM_SOC. For example,
            // 2 gives the father's phone with code 2, and 3 gives the guardian's phone with code
            // 13. Any other value, including null, leaves the phone empty and the relationship
            // null. A missing phone for the chosen caregiver becomes "".
            if (doiTuong.NGUOI_CHAM_SOC == 1)
            {
                dienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_ME != null ? doiTuong.DIEN_THOAI_ME : "";
                quanHeVoiNguoiChamSoc = 3;
            }
            else
                if (doiTuong.NGUOI_CHAM_SOC == 2)
            {
                dienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_BO != null ? doiTuong.DIEN_THOAI_BO : "";
                quanHeVoiNguoiChamSoc = 2;
            }
            else
            if (doiTuong.NGUOI_CHAM_SOC == 3)
            {
                dienThoaiNguoiChamSoc = doiTuong.DIEN_THOAI_NGUOI_BAO_HO != null ? doiTuong.DIEN_THOAI_NGUOI_BAO_HO : "";
                quanHeVoiNguoiChamSoc = 13;
            }
            else { dienThoaiNguoiChamSoc = ""; }
            // Fields with no source data are filled with "" or -1 rather than left null. gioiTinh
            // maps GIOI_TINH 0 to 1 and every other value to 2. A null tetanus count on the
            // mother's side becomes -1.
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
                tinhKhaiSinh = tinh.GSO_ID,
                danToc = danToc != null ? danToc.GSO_ID : "",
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
                tinhHienTai = tinhHienTai.GSO_ID,
                huyenHienTai = huyenHienTai.GSO_ID,
                xaHienTai = xaHienTai.GSO_ID,
                thonXomHienTai = "",
                dienThoaiDd = doiTuong.SO_DIEN_THOAI != null ? doiTuong.SO_DIEN_THOAI : "",
                dienThoaiNR = "",
                email = "",
                hoTenBo = doiTuong.TEN_BO != null? doiTuong.TEN_BO:"",
                hoTenMe = doiTuong.TEN_ME != null ? doiTuong.TEN_ME : "",
                maYTeBo = "",
                maYTeMe = "",
                nguoiChamSocChinh = (int?)doiTuong.NGUOI_CHAM_SOC,
                quanHeNguoiChamSoc = quanHeVoiNguoiChamSoc,
                dienThoaiDiDDongNCSC = dienThoaiNguoiChamSoc,
                dienThoaiCoDinhNCSC = "",
                soMuiUonVanMeTiem = doiTuong.SO_MUI_UVSS_ME_TIEM != null ? (int)doiTuong.SO_MUI_UVSS_ME_TIEM : -1,
                trangThai = TRANGTHAI
            };

            // Each history row becomes one TiemChungTreEm entry. Convert.ToInt32 turns a null
            // source value into 0. Convert.ToDateTime turns a null date into DateTime.MinValue,
            // which is written as "0001-01-01".
            var ThongtinTiemChungTreEmBO = doiTuongBusiness.GetDsLichSuTiemChung(doiTuong.DOI_TUONG_2_ID, false);
            List<TiemChungTreEm> ThongtinTiemChungTreEm = new List<TiemChungTreEm>();
            ThongtinTiemChungTreEm = (from x in ThongtinTiemChungTreEmBO
                                      select new TiemChungTreEm
                                      {
                                          lanTiem = Convert.ToInt32(x.STT),
                                          maBenh = Convert.ToInt32(x.KHANG_NGUYEN_ID),
                                          maVacxin = Convert.ToInt32(x.VACXIN_ID),
                                          loaiVacxin = Convert.ToInt32(x.TCMR),
                                          ngayChungNgua = Convert.ToDateTime(x.NGAY_TIEM).ToString("yyyy-MM-dd"),
                                          phanUngSauTiem = ""
                                      }).ToList();
            hoSo.ThongtinTiemChungTreEm = ThongtinTiemChungTreEm;

            //Get ThongTinTiemChungVacxinUonVan, chi lay khi tre em la nu
            hoSo.ThongTinTiemChungVacxinUonVan = new List<TiemChungVacxinUonVan>();
            LichSuTiem2Business lichSuTiem2Business = new LichSuTiem2Business(context);
            if (doiTuong.GIOI_TINH == 1)
            {
                // Only active injections with a tetanus dose number are read, ordered by that
                // number. thangThai is the floor of the days between the injection and the linked
                // pregnancy date divided by 30; for example, 95 days gives 3. Without an active
                // pregnancy link, thangThai is 0.
                String sql = @"SELECT to_char(l.ngay_tiem,'yyyy-mm-dd') as ngayTiem,
                                      l.SO_MUI_UV as UV,
                                      FLOOR(NVL2(lsmt.ngay_mang_thai, (TRUNC(l.ngay_tiem) - TRUNC(lsmt.ngay_mang_thai))/30, 0)) AS thangThai,
                                      '' as phanUngSauTiem
                                   FROM  lich_su_tiem_2 l    
                                   LEFT JOIN lich_su_mang_thai lsmt  ON (lsmt.lich_su_mang_thai_id  = l.lich_su_mang_thai_id and lsmt.is_active = 0)
                                   WHERE l.is_active               = 0
                                         AND l.doi_tuong_id            = :doiTuongId
                                         AND l.SO_MUI_UV IS NOT NULL          
                                   ORDER BY l.SO_MUI_UV";
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("doiTuongId", doiTuong.DOI_TUONG_2_ID);
                var list = (await QueryAsync<TiemChungVacxinUonVan>(sql, parameters, null, null, CommandType.Text)).ToList();
                // When the query returns nothing, the empty list set above stays in place, so the
                // element is still serialized.
                if (list != null && list.Count > 0)
                {
                    hoSo.ThongTinTiemChungVacxinUonVan = list;
                }
            }

                // Each payload carries exactly one HoSoYTeDuPhong.
                hssk.danhSachHoSoYTeDuPhong = new List<HoSoYTeDuPhong>();
            hssk.danhSachHoSoYTeDuPhong.Add(hoSo);

            XmlDocument hsskDocument = new XmlDocument();
            XmlSerializer serializer = new XmlSerializer(typeof(DuLieuLienThongYTeDuPhong));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, hssk);
                stream.Position = 0;
                hsskDocument.Load(stream);
                stream.Close();
            }

            using (var xmlStream = new MemoryStream())
            {
                // The upload serializes into its own stream and rewinds it to position 0. Without
                // the rewind, StreamContent would read from the end and send an empty file.
                serializer.Serialize(xmlStream, hssk);
                xmlStream.Position = 0;

                string url = string.Empty;
                // If TINH_DANG_KY_ID matches mst, the HSSK_UPLOAD_URL_DNG setting is used;
                // otherwise HSSK_UPLOAD_URL is used.
                if (doiTuong.TINH_DANG_KY_ID == mst)
                {
                    url = System.Web.Configuration.WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL_DNG"];
                }
                else
                {
                    url = System.Web.Configuration.WebConfigurationManager.AppSettings["HSSK_UPLOAD_URL"];
                }
                StreamContent content = new StreamContent(xmlStream);

                using (var client = new HttpClient())
                {
                    using (var formData = new MultipartFormDataContent())
                    {
                        // The receiving side gets the XML under the form field "file", named after
                        // MA_DOI_TUONG with an ".xml" extension.
                        formData.Add(content, "file", doiTuong.MA_DOI_TUONG + ".xml");
                        HttpResponseMessage response = await client.PostAsync(url, formData);
                        // A non-success status is handled without throwing. The FAILED audit is
                        // written first, then the response body is logged.
                        if (!response.IsSuccessStatusCode)
                        {
                            // Errors while writing the audit are logged and swallowed, so the
                            // error log line that follows is still written.
                            try
                            {
                                // The "TC_JOB_EHEALTH" connection string opens the MongoDB
                                // repository that holds the sync audit collection.
                                string strConnectJob = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;

                                DONGBO_HSSK_AUDIT audit = new DONGBO_HSSK_AUDIT();
                                // The audit stores the whole subject object and the filter that
                                // triggered the sync, linked by filter.SYN_ID.
                                audit.SYN_DATA = doiTuong;
                                audit.SYN_DATE = DateTime.Now;
                                audit.SYN_USER = userID;
                                audit.SYN_ID = filter.SYN_ID;
                                audit.SYN_STATUS = (int)DongBoHSSKStatus.FAILED;
                                audit.SYN_FILTER = filter;
                                MongoDbRepository<DONGBO_HSSK_AUDIT> configRepoHSSK = new MongoDbRepository<DONGBO_HSSK_AUDIT>(strConnectJob);
                                await configRepoHSSK.Collection.InsertOneAsync(audit);
                            }
                            catch (Exception e)
                            {
                                log.Error(e);
                            }

                            log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiết: {2}", doiTuong.MA_DOI_TUONG, doiTuong.PID, await response.Content.ReadAsStringAsync());
                        }
                        else
                        {
                            // The success path logs first and then writes an audit with SUCCESS
                            // status. A failed insert is only logged.
                            log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong", doiTuong.MA_DOI_TUONG, doiTuong.PID);
                            try
                            {
                                string strConnectJob = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;

                                DONGBO_HSSK_AUDIT audit = new DONGBO_HSSK_AUDIT();
                                audit.SYN_DATA = doiTuong;
                                audit.SYN_DATE = DateTime.Now;
                                audit.SYN_USER = userID;
                                audit.SYN_ID = filter.SYN_ID;
                                audit.SYN_STATUS = (int)DongBoHSSKStatus.SUCCESS;
                                audit.SYN_FILTER = filter;

                                MongoDbRepository<DONGBO_HSSK_AUDIT> configRepoHSSK = new MongoDbRepository<DONGBO_HSSK_AUDIT>(strConnectJob);
                                await configRepoHSSK.Collection.InsertOneAsync(audit);
                            }
                            catch (Exception e)
                            {
                                log.Error(e);
                            }
                        }
                        xmlStream.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Returns MA_CSKCB of the active facility row whose COSO_ID matches.
        /// QueryFirstOrDefaultAsync yields null when no row matches or when cosoId is null, since
        /// an equality test against NULL matches nothing in SQL. The caller turns that null into an
        /// empty string.
        /// </summary>
        public async Task<string> GetMaCSKCB(decimal? cosoId)
        {
            String sql = "SELECT MA_CSKCB FROM COSOTIEMCHUNG WHERE IS_ACTIVE = 0 AND COSO_ID = :CoSoId";
            // The connection from GetDbConnection is opened explicitly before Dapper runs the
            // query and is disposed by the using block even if the query throws.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                string result = await connection.QueryFirstOrDefaultAsync<string>(sql, new { CoSoId = cosoId });
                connection.Close();
                return result;
            }
        }
    }
}

/*
 * Builds a health record for one vaccination subject and uploads it as an XML file over HTTP. The
 * method reads the subject's row and resolves addresses, ethnicity and caregiver through lookup
 * services that share one context. It then turns each vaccination history entry into an entry with
 * its antigens, post-vaccination reactions, facility and treatment, and adds a body measurement
 * record. These parts are put into one HO_SO_SUC_KHOE object, serialized with XmlSerializer and
 * posted as multipart form data with a bearer token. The result says whether the remote side
 * answered with a success status, and exceptions from lookups or transport reach the caller.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.EHealth;
using Model.TCMR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.Xml;
using System.Net.Http.Headers;
using System.Net;
using Payment.Utility;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns true when the upload gets a 2xx status and false for any other status. pid
        /// becomes the record's health identifier, and TRANGTHAI, when given, becomes the exchange
        /// status.
        /// </summary>
        public async Task<bool> GuiThongTinTiemChungTreEmPhuNu(DOI_TUONG_2 doiTuong, string pid, int? TRANGTHAI)
        {
            try
            {
                #region Thong tin benh nhan
                // Every lookup service is built on the same context, so all reads in this method
                // go through one data context.
                var tinhBusiness = new TinhBusiness(context);
                var huyenBusiness = new HuyenBusiness(context);
                var xaBusiness = new XaBusiness(context);
                var thonApBusiness = new ThonApBusiness(context);
                var danTocBusiness = new DanTocBusiness(context);
                var doiTuong2Bussiness = new DoiTuong2Business(context);
                var coSoTiemChungBusiness = new CosotiemchungBusiness(context);
                var lichSuTiemBusiness2 = new LichSuTiem2Business(context);
                var vacXin2Bussiness = new VacXin2Business(context);
                var phanUngTiemNewBusiness = new PhanUngTiemNewBusiness(context);
                var lichSuTiemKhangNguyenBusiness = new LichSuTiemKhangNguyenBusiness(context);
                var xuTriSauTiemBusiness = new XuTriSauTiemBusiness(context);
                var soDoCoTheBusiness = new SoDoCoTheBusiness(context);
                // Birthplace and permanent-address fields come from TINH_ID, HUYEN_ID and XA_ID.
                // The current address comes from the registered ids, which are read with .Value,
                // so the subject must have all three set or an InvalidOperationException is
                // thrown.
                var tinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
                var huyen = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
                var xa = xaBusiness.GetXaById(doiTuong.XA_ID);
                var thonAp = doiTuong.THON_AP_ID != null ? thonApBusiness.GetThonApById(doiTuong.THON_AP_ID.Value) : null;
                var tinhDangKy = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID.Value);
                var huyenDangKy = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID.Value);
                var xaDangKy = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID.Value);
                var thonApDangKy = doiTuong.THON_AP_DANG_KY_ID != null ? thonApBusiness.GetThonApById(doiTuong.THON_AP_DANG_KY_ID.Value) : null;
                var danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);
                // The history list is fetched once, and each of its rows becomes one entry in
                // TIEN_SU_TIEM_CHUNG.
                var lstLsTiem = lichSuTiemBusiness2.GetDsLichSuTiemByDoiTuongId(doiTuong.DOI_TUONG_2_ID);
                var dienThoai = "";
                short? maQuanHe = null;
                // NGUOI_CHAM_SOC decides whose phone is sent and which relation code goes with it:
                // 1 takes the mother's phone with code 3, 2 the father's with code 2, and 3 the
                // guardian's with code 13. Any other value, or none, leaves the phone empty and
                // the relation code unset.
                if (doiTuong.NGUOI_CHAM_SOC != null)
                {
                    switch (doiTuong.NGUOI_CHAM_SOC.Value)
                    {
                        case 1:
                            dienThoai = doiTuong.DIEN_THOAI_ME ?? ""; maQuanHe = 3;
                            break;
                        case 2:
                            dienThoai = doiTuong.DIEN_THOAI_BO ?? ""; maQuanHe = 2;
                            break;
                        case 3:
                            dienThoai = doiTuong.DIEN_THOAI_NGUOI_BAO_HO ?? ""; maQuanHe = 13;
                            break;
                    }
                }

                // Two variables have nearly the same name here: thongTin is the whole record and
                // thongtin is its patient section.
                var thongTin = new HO_SO_SUC_KHOE();

                var thongtin = new ThongTinBenhNhan();
                thongtin.MA_DINH_DANH_Y_TE = pid;
                thongtin.HO_TEN = doiTuong.HO_TEN;
                // Dates in the patient section use yyyyMMdd, and a missing date becomes an empty
                // string.
                thongtin.NGAY_SINH = doiTuong.NGAY_SINH.HasValue ? doiTuong.NGAY_SINH.Value.ToString("yyyyMMdd") : "";
                // Only a gender of exactly 0 maps to male; any other value, and a missing one,
                // maps to female. GIOI_TINH carries the raw number, with a missing value sent as
                // 0.
                thongtin.MA_GIOI_TINH = doiTuong.GIOI_TINH != null && doiTuong.GIOI_TINH.Value == 0 ? "male" : "female";
                thongtin.GIOI_TINH = doiTuong.GIOI_TINH.GetValueOrDefault().ToString();
                thongtin.MA_TINH_NOI_SINH = tinh.GSO_ID;
                // Address strings go from province to district to commune, joined by a comma and a
                // space.
                thongtin.DIA_CHI_THUONG_TRU = tinh.TENTINH + ", " + huyen.TENHUYEN + ", " + xa.TENXA;
                thongtin.MA_TINH_THUONG_TRU = tinh.GSO_ID;
                thongtin.TINH_THUONG_TRU = tinh.TENTINH;
                thongtin.MA_HUYEN_THUONG_TRU = huyen.GSO_ID;
                thongtin.HUYEN_THUONG_TRU = huyen.TENHUYEN;
                thongtin.MA_XA_THUONG_TRU = xa.GSO_ID;
                thongtin.XA_THUONG_TRU = xa.TENXA;
                thongtin.DIA_CHI_HIEN_TAI = tinhDangKy.TENTINH + ", " + huyenDangKy.TENHUYEN + ", " + xaDangKy.TENXA;
                thongtin.MA_TINH_HIEN_TAI = tinhDangKy.GSO_ID;
                thongtin.TINH_HIEN_TAI = tinhDangKy.TENTINH;
                thongtin.MA_HUYEN_HIEN_TAI = huyenDangKy.GSO_ID;
                thongtin.HUYEN_HIEN_TAI = huyenDangKy.TENHUYEN;
                thongtin.MA_XA_HIEN_TAI = xaDangKy.GSO_ID;
                thongtin.XA_HIEN_TAI = xaDangKy.TENXA;
                thongtin.DAN_TOC = danToc.TEN_DAN_TOC;
                thongtin.HO_TEN_BO = doiTuong.TEN_BO;
                thongtin.HO_TEN_ME = doiTuong.TEN_ME;
                thongtin.HO_TEN_NGUOI_BAO_HO = doiTuong.TEN_NGUOI_BAO_HO;
                thongtin.DIEN_THOAI_NGUOI_BAO_HO = dienThoai;
                // When the caregiver switch matched nothing, the relation code is left out rather
                // than sent as an empty string.
                if (maQuanHe != null)
                {
                    thongtin.MA_QUANHE_NGUOI_BAO_HO = maQuanHe.Value.ToString();
                }

                thongtin.SO_CMND_NGUOI_BAO_HO = doiTuong.CMT_NGUOI_BAO_HO;
                if (TRANGTHAI != null)
                {
                    thongtin.TRANG_THAI_LIEN_THONG = TRANGTHAI.Value.ToString();
                }
                else
                {
                    thongtin.TRANG_THAI_LIEN_THONG = "1";//chua lien thong
                }
                // Counters and flags that are missing are sent as "0".
                thongtin.SO_MUI_UV = (doiTuong.SO_MUI_UVSS_ME_TIEM ?? 0).ToString();
                thongtin.TRE_DUOC_BAO_VE_UVSS = (doiTuong.TRE_DUOC_BAO_VE_UVSS ?? 0).ToString();
                thongtin.NGAY_BVUVSS = doiTuong.NGAY_BVUVSS.HasValue ? doiTuong.NGAY_BVUVSS.Value.ToString("yyyyMMdd") : "";
                thongtin.TIEM_CHUNG_DAY_DU = (doiTuong.TIEM_CHUNG_DAY_DU ?? 0).ToString();
                thongtin.NGAY_TIEM_CHUNG_DAY_DU = doiTuong.NGAY_TIEM_CHUNG_DAY_DU.HasValue ? doiTuong.NGAY_TIEM_CHUNG_DAY_DU.Value.ToString("yyyyMMdd") : "";
                thongtin.DU_MUI_BAI_LIET = (doiTuong.DU_MUI_BAI_LIET ?? 0).ToString();
                thongtin.NGAY_DU_MUI_BAI_LIET = doiTuong.NGAY_DU_MUI_BAI_LIET.HasValue ? doiTuong.NGAY_DU_MUI_BAI_LIET.Value.ToString("yyyyMMdd") : "";

                var listTienSu = new List<CHI_TIET_TIEN_SU_TIEM_CHUNG>();
                foreach (var item in lstLsTiem)
                {
                    var chiTietTienSuTiem = new CHI_TIET_TIEN_SU_TIEM_CHUNG();
                    // The vaccine row is fetched only to read its TCMR value, with a missing
                    // VACXIN_ID looked up as 0. MA_VAC_XIN takes the id's text, which is empty
                    // when the id is missing.
                    var vacXin = vacXin2Bussiness.GetVacXinByID(item.VACXIN_ID.GetValueOrDefault());
                    chiTietTienSuTiem.MA_VAC_XIN = item.VACXIN_ID.ToString();
                    chiTietTienSuTiem.TEN_VAC_XIN = vacXin2Bussiness.GetTenVacxinById(item.VACXIN_ID);
                    var listKhangNguyen = new List<KHANG_NGUYEN>();
                    var lstKhangNguyenBos = lichSuTiemKhangNguyenBusiness.GetDsLstKnByLichSuTiemId(item.LICH_SU_TIEM_ID);
                    // Each antigen of this dose gets the dose's sequence number in STT_VGB, and
                    // that number defaults to 0.
                    foreach (var e in lstKhangNguyenBos)
                    {
                        var khangNguyen = new KHANG_NGUYEN();
                        khangNguyen.MA = e.KHANG_NGUYEN_ID.ToString();
                        khangNguyen.TEN = e.TEN_KHANG_NGUYEN;
                        khangNguyen.STT_VGB = (item.THU_TU_MUI_TIEM ?? 0).ToString();
                        khangNguyen.VGBSS_24H = e.VGBSS_24h.ToString();
                        listKhangNguyen.Add(khangNguyen);
                    }
                    chiTietTienSuTiem.MUI_TIEM_ID = item.LICH_SU_TIEM_ID.ToString();
                    chiTietTienSuTiem.DS_KHANG_NGUYEN = listKhangNguyen;
                    // A status of 0 or a missing status is sent as 1, and any other value is sent
                    // as it is. The text label says vaccinated only for status 2.
                    chiTietTienSuTiem.MA_TRANG_THAI = item.TRANG_THAI_MUI_TIEM.GetValueOrDefault() == 0 ? 1 : item.TRANG_THAI_MUI_TIEM.GetValueOrDefault();
                    chiTietTienSuTiem.TRANG_THAI = item.TRANG_THAI_MUI_TIEM == 2 ? "Đã chủng ngừa" : "Chưa chủng ngừa";
                    chiTietTienSuTiem.LOAI_VAC_XIN = vacXin.TCMR != null ? vacXin.TCMR.Value : 0;
                    // Only forms 1, 2 and 3 are kept. Anything else is sent as null, including a
                    // missing value, which GetValueOrDefault turns into 0.
                    int? maTiemChung = item.HINH_THUC_TIEM_CHUNG.GetValueOrDefault();
                    if (maTiemChung != 1 && maTiemChung != 2 && maTiemChung != 3)
                        maTiemChung = null;
                    chiTietTienSuTiem.HINH_THUC_TIEM = maTiemChung;
                    chiTietTienSuTiem.LO_VAC_XIN = item.LO_VACXIN == null ? "" : item.LO_VACXIN;
                    // A missing injection date becomes DateTime.MinValue and is sent as
                    // 00010101000000.
                    chiTietTienSuTiem.NGAY_CHUNG_NGUA = item.NGAY_TIEM.GetValueOrDefault().ToString("yyyyMMddHHmmss");
                    var lsPUS = phanUngTiemNewBusiness.GetListPUSauTiemByLichSuTiemId(item.LICH_SU_TIEM_ID);
                    // Reaction fields are filled only when at least one reaction exists; otherwise
                    // they stay at their defaults.
                    if (lsPUS != null && lsPUS.Count > 0)
                    {
                        var lstPUCha = phanUngTiemNewBusiness.GetListPhanUngCha();
                        // The summary code comes from the first reaction through
                        // GetMaPhanUngSauTiem. Its description is taken from the entry in the
                        // parent reaction list that has the same id.
                        chiTietTienSuTiem.MA_PHAN_UNG_SAU_TIEM = GetMaPhanUngSauTiem(lsPUS.FirstOrDefault());
                        chiTietTienSuTiem.PHAN_UNG_SAU_TIEM = lstPUCha.Where(o => o.PHAN_UNG_SAU_TIEM_ID == chiTietTienSuTiem.MA_PHAN_UNG_SAU_TIEM).FirstOrDefault().MO_TA;
                        chiTietTienSuTiem.KET_QUA = new List<KET_QUA>();
                        foreach (var itemPUS in lsPUS)
                        {
                            var kq = new KET_QUA();
                            // Each reaction becomes one KET_QUA, and its code is the reaction id
                            // passed through MapPhanUngSauTiemId.
                            kq.MA_KET_QUA = MapPhanUngSauTiemId((int)itemPUS.PHAN_UNG_SAU_TIEM_ID).ToString();
                            kq.TEN_KET_QUA = itemPUS.MO_TA;
                            // Each description is appended with a trailing comma and space;
                            // concatenating null with a string yields the string. After the loop
                            // the last two characters are cut off, so reactions A and B give "A,
                            // B, " and then "A, B".
                            chiTietTienSuTiem.MO_TA_KET_QUA = chiTietTienSuTiem.MO_TA_KET_QUA + itemPUS.MO_TA + ", ";
                            chiTietTienSuTiem.KET_QUA.Add(kq);
                        }
                        chiTietTienSuTiem.MO_TA_KET_QUA = chiTietTienSuTiem.MO_TA_KET_QUA.Substring(0, chiTietTienSuTiem.MO_TA_KET_QUA.Length - 2);
                    }

                    COSOTIEMCHUNG coSoTiemChung;
                    // Without a facility id the facility is guessed from the registered province,
                    // district and commune, taking the first match. If nothing matches, the
                    // facility code and name are left empty.
                    if (item.CO_SO_ID == null)
                    {
                        coSoTiemChung = coSoTiemChungBusiness.GetCoSoTiemByTinhHuyenXa(
                            item.TINH_DANG_KY_ID != null ? (int)item.TINH_DANG_KY_ID.Value : (int?)null
                            , item.HUYEN_DANG_KY_ID != null ? (int)item.HUYEN_DANG_KY_ID.Value : (int?)null,
                            item.XA_DANG_KY_ID != null ? (int)item.XA_DANG_KY_ID.Value : (int?)null, null, null).FirstOrDefault();
                    }
                    else
                    {
                        coSoTiemChung = coSoTiemChungBusiness.GetCoSoByCoSoID((int)item.CO_SO_ID.Value);
                    }
                    chiTietTienSuTiem.MA_NOI_TIEM = coSoTiemChung?.COSO_ID.ToString();
                    chiTietTienSuTiem.NOI_TIEM = coSoTiemChung?.TENCOSO;
                    chiTietTienSuTiem.CO_SEO = item.SEO;
                    chiTietTienSuTiem.VGBSS_24H = item.VGBSS_24H;
                    //mui tiem thu 1
                    chiTietTienSuTiem.SO_THU_TU_MUI = item.THU_TU_MUI_TIEM ?? 1;
                    //Xu tri PUSTS
                    var xuTri = xuTriSauTiemBusiness.GetXuTriSauTiemByLichSuTiemId(item.LICH_SU_TIEM_ID);
                    // When a treatment record exists, XU_TRI_PHAN_UNG_SAU_TIEM is set to 1 and the
                    // record's fields are copied, with the death date in yyyyMMddHHmmss or null.
                    // Without a record the flag is 0 and the other treatment fields stay unset.
                    if (xuTri != null)
                    {
                        chiTietTienSuTiem.XU_TRI_PHAN_UNG_SAU_TIEM = 1;
                        chiTietTienSuTiem.TIEN_SU_BENH_TAT = xuTri.TIEN_SU;
                        chiTietTienSuTiem.NOI_XU_TRI = xuTri.NOI_XU_TRI;
                        chiTietTienSuTiem.NGUOI_XU_TRI = xuTri.NGUOI_XU_TRI;
                        chiTietTienSuTiem.CACH_XU_TRI = xuTri.CACH_XU_TRI;
                        chiTietTienSuTiem.TINH_TRANG_HIEN_TAI = xuTri.TINH_TRANG;
                        chiTietTienSuTiem.MO_TA_TINH_TRANG = xuTri.MO_TA_TINH_TRANG;
                        chiTietTienSuTiem.NGAY_TU_VONG = (xuTri.NGAY_TU_VONG != null ? xuTri.NGAY_TU_VONG.GetValueOrDefault().ToString("yyyyMMddHHmmss") : null);
                        chiTietTienSuTiem.NGUOI_BAO_CAO = xuTri.NGUOI_BAO_CAO;
                        chiTietTienSuTiem.MO_TA = xuTri.KET_LUAN;
                    }
                    else
                    {
                        chiTietTienSuTiem.XU_TRI_PHAN_UNG_SAU_TIEM = 0;
                    }
                    listTienSu.Add(chiTietTienSuTiem);
                }


                // SO_DO_CO_THE is always present in the record; only its detail is null when the
                // subject has no measurement record.
                var soDoCoThe = new SoDoCoThe();
                var chiTietSoDo = new ChiTietSoDoCoThe();
                var soDoCoTheNew = soDoCoTheBusiness.GetSoDoCoTheByDoiTuongId(doiTuong.DOI_TUONG_2_ID);
                if (soDoCoTheNew != null)
                {
                    chiTietSoDo.NGAY_DO = soDoCoTheNew.NGAY_DO.GetValueOrDefault().ToString("yyyyMMddHHmmss");
                    // Age in months counts only the year and month differences and ignores days. A
                    // child born in month 11 and measured in month 2 of the next year gives 1 * 12
                    // + (2 - 11) = 3.
                    chiTietSoDo.THANG_TUOI = ((soDoCoTheNew.NGAY_DO.GetValueOrDefault().Year - doiTuong.NGAY_SINH.GetValueOrDefault().Year) * 12 +
                        (soDoCoTheNew.NGAY_DO.GetValueOrDefault().Month - doiTuong.NGAY_SINH.GetValueOrDefault().Month)).ToString();
                    chiTietSoDo.CAN_NANG = soDoCoTheNew.CAN_NANG;
                    chiTietSoDo.DON_VI_CAN_NANG = soDoCoTheNew.DON_VI_CAN_NANG;
                    chiTietSoDo.CHIEU_CAO = soDoCoTheNew.CHIEU_CAO;
                    chiTietSoDo.DON_VI_CHIEU_CAO = soDoCoTheNew.DON_VI_CHIEU_CAO;
                    chiTietSoDo.BU_SUA_ME = soDoCoTheNew.BU_SUA_ME;
                    chiTietSoDo.UONG_VITAMIN_A = soDoCoTheNew.UONG_VITAMIN_A;
                    soDoCoThe.CHI_TIET_SO_DO_CO_THE = chiTietSoDo;
                }
                else
                {
                    soDoCoThe.CHI_TIET_SO_DO_CO_THE = null;
                }
                #endregion
                // The patient section, the history entries and the measurement are attached only
                // after all lookups finish, so any lookup exception stops the method before
                // anything is sent.
                thongTin.THONG_TIN_BENH_NHAN = thongtin;
                thongTin.TIEN_SU_TIEM_CHUNG = listTienSu;
                thongTin.SO_DO_CO_THE = soDoCoThe;

                XmlDocument xmlDocument = new XmlDocument();
                XmlSerializer ser = new XmlSerializer(typeof(HO_SO_SUC_KHOE));
                using (MemoryStream stream = new MemoryStream())
                {
                    ser.Serialize(stream, thongTin);
                    stream.Position = 0;
                    xmlDocument.Load(stream);
                    stream.Close();
                }
                // The record is serialized into its own stream and rewound to position 0, so the
                // multipart content reads the XML from the start.
                using (var ms1 = new MemoryStream())
                {
                    ser.Serialize(ms1, thongTin);
                    ms1.Position = 0;
                    string url = "http://10.207.149.240:8080/api/v1/dataexchange/uploadytdp";
                    var fileContent = new StreamContent(ms1);

                    using (var formData = new MultipartFormDataContent())
                    {
                        
                        // A bearer token is fetched on every call and set on a new HttpClient
                        // before the request is sent.
                        var token = await GetToken_HSSK_GuiThongTinTiemChungTreEmPhuNu();
                        var httpClient = new HttpClient();
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        // The XML is attached as a file named after MA_DOI_TUONG with an .xml
                        // extension.
                        formData.Add(CreateFileContent(ms1, doiTuong.MA_DOI_TUONG + ".xml", null));
                        var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
                        {
                            Content = formData
                        };
                        // The request is sent only after the multipart body holds the file, and
                        // the response body is read before the status is checked.
                        var response = await httpClient.SendAsync(requestMessage);
                        await response.Content.ReadAsStringAsync();
                        ms1.Close();
                        // Both outcomes log the subject code, the pid and the response body; only
                        // a success status returns true.
                        if (response.IsSuccessStatusCode)
                        {
                            string tmp1 = doiTuong.MA_DOI_TUONG;
                            string tmp2 = pid;
                            var chitiet = await response.Content.ReadAsStringAsync();
                            log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong. Chi tiet: {2}", tmp1, tmp2, chitiet);
                            tmp1 = null;
                            tmp2 = null;
                            return true;
                        }
                        else
                        {
                            string tmp1 = doiTuong.MA_DOI_TUONG;
                            string tmp2 = pid;
                            var chitiet = await response.Content.ReadAsStringAsync();
                            log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiet: {2}", tmp1, tmp2, chitiet);
                            tmp1 = null;
                            tmp2 = null;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A throw with no argument rethrows the same exception and keeps its stack trace,
                // so callers see lookup and HTTP failures directly.
                throw;
            }
        }
    }
}

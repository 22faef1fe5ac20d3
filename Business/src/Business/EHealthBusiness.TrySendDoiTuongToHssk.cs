/*
 * Builds one health-record payload for a single DOI_TUONG_2, serialises it to XML, and uploads it
 * as a multipart file in an authenticated POST. It first resolves the permanent and registered
 * address lookups, the ethnicity and the carer contact. Each vaccination-history row becomes a
 * detail entry, filled from its antigens, reactions, facility and treatment lookups. A
 * body-measurement record, if one exists, is added last. Every lookup service shares this.context.
 * The method returns whether the response status was a success. Lookup or network exceptions are
 * not caught here and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Model;
using Model.TCMR;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Business.CommonBusiness.EHealth;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<Object>
    {

        /// <summary>
        /// Preconditions: TINH_DANG_KY_ID, HUYEN_DANG_KY_ID and XA_DANG_KY_ID must have values,
        /// because they are cast to Int32. The province, district, commune and ethnicity lookups
        /// must return objects, because their members are read without null checks further down.
        /// </summary>
        public async Task<Boolean> TrySendDoiTuongToHssk(DOI_TUONG_2 doiTuong) {
            TinhBusiness tinhBusiness = new TinhBusiness(this.context);
            HuyenBusiness huyenBusiness = new HuyenBusiness(this.context);
            XaBusiness xaBusiness = new XaBusiness(this.context);
            ThonApBusiness thonApBusiness = new ThonApBusiness(this.context);
            DanTocBusiness danTocBusiness = new DanTocBusiness(this.context);
            DoiTuong2Business doiTuong2Business = new DoiTuong2Business(this.context);
            CosotiemchungBusiness coSoBusiness = new CosotiemchungBusiness(this.context);
            LichSuTiem2Business lstBusiness = new LichSuTiem2Business(this.context);
            VacXin2Business vacXin2Business = new VacXin2Business(this.context);
            PhanUngTiemNewBusiness phanUngTiemNewBusiness = new PhanUngTiemNewBusiness(this.context);
            LichSuTiemKhangNguyenBusiness lstknBusiness = new LichSuTiemKhangNguyenBusiness(this.context);
            XuTriSauTiemBusiness xutriBusiness = new XuTriSauTiemBusiness(this.context);
            SoDoCoTheBusiness soDoCoTheBusiness = new SoDoCoTheBusiness(this.context);

            // These permanent-address lookups feed both the DIA_CHI_THUONG_TRU text and the GSO_ID
            // codes. The province's GSO_ID is also reused as MA_TINH_NOI_SINH.
            TINH tinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
            HUYEN huyen = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
            XA xa = xaBusiness.GetXaById(doiTuong.XA_ID);

            TINH tinhHienTai;
            HUYEN huyenHienTai;
            XA xaHienTai;
            DAN_TOC danToc;
            List<LICH_SU_TIEM_2> dsLichSuTiem;

            if (doiTuong.THON_AP_ID != null)
            {
                THON_AP thonAp = thonApBusiness.GetThonApById((Int32)doiTuong.THON_AP_ID);
            }

            // Casting a Nullable<int> that has no value throws InvalidOperationException, so a
            // subject with no registered address stops the send here.
            tinhHienTai = tinhBusiness.GetTinhById((Int32)doiTuong.TINH_DANG_KY_ID);
            huyenHienTai = huyenBusiness.GetHuyenById((Int32)doiTuong.HUYEN_DANG_KY_ID);
            xaHienTai = xaBusiness.GetXaById((Int32)doiTuong.XA_DANG_KY_ID);

            if (doiTuong.THON_AP_DANG_KY_ID != null)
            {
                THON_AP thonApHienTai = thonApBusiness.GetThonApById((Int32)doiTuong.THON_AP_DANG_KY_ID);
            }

            danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);
            // If the subject has no history rows, the loop below adds nothing and
            // TIEN_SU_TIEM_CHUNG is sent as an empty list.
            dsLichSuTiem = lstBusiness.GetDsLichSuTiemByDoiTuongId(doiTuong.DOI_TUONG_2_ID);

            // NGUOI_CHAM_SOC picks the contact and relationship code. 1 gives DIEN_THOAI_ME with
            // code 3, 2 gives DIEN_THOAI_BO with code 2, and 3 gives DIEN_THOAI_NGUOI_BAO_HO with
            // code 13. Any other value, or null, leaves the phone as "" and the code as null, so
            // MA_QUANHE_NGUOI_BAO_HO is never assigned.
            string sdtNguoiChamSoc = "";
            short? maQuanHeNguoiBaoHo = null;
            if (doiTuong.NGUOI_CHAM_SOC == (Int16)1)
            {
                sdtNguoiChamSoc = doiTuong.DIEN_THOAI_ME ?? "";
                maQuanHeNguoiBaoHo = (Int16)3;
            }
            else if (doiTuong.NGUOI_CHAM_SOC == (Int16)2)
            {
                sdtNguoiChamSoc = doiTuong.DIEN_THOAI_BO ?? "";
                maQuanHeNguoiBaoHo = (Int16)2;
            }
            else if(doiTuong.NGUOI_CHAM_SOC == (Int16)3)
            {
                sdtNguoiChamSoc = doiTuong.DIEN_THOAI_NGUOI_BAO_HO ?? "";
                maQuanHeNguoiBaoHo = (Int16)13;
            }

            HO_SO_SUC_KHOE hoSoSucKhoe = new HO_SO_SUC_KHOE();
            ThongTinBenhNhan thongTinBenhNhan = new ThongTinBenhNhan();

            thongTinBenhNhan.MA_DINH_DANH_Y_TE = doiTuong.PID;
            thongTinBenhNhan.HO_TEN = doiTuong.HO_TEN;
            // Dates are sent as yyyyMMdd; for example, 2 March 2020 becomes "20200302". A missing
            // date becomes "".
            thongTinBenhNhan.NGAY_SINH = doiTuong.NGAY_SINH.HasValue ? doiTuong.NGAY_SINH.Value.ToString("yyyyMMdd") : "";
            // Only a GIOI_TINH of 0 gives "male"; any other value, null included, gives "female".
            // The numeric GIOI_TINH turns null into "0".
            thongTinBenhNhan.MA_GIOI_TINH = doiTuong.GIOI_TINH == 0 ? "male" : "female";
            thongTinBenhNhan.GIOI_TINH = doiTuong.GIOI_TINH.GetValueOrDefault().ToString();
            thongTinBenhNhan.MA_TINH_NOI_SINH = tinh.GSO_ID;

            // The address text runs from province to district to commune, joined by ", ".
            thongTinBenhNhan.DIA_CHI_THUONG_TRU = tinh.TENTINH + ", " + huyen.TENHUYEN + ", " + xa.TENXA;
            thongTinBenhNhan.MA_TINH_THUONG_TRU = tinh.GSO_ID;
            thongTinBenhNhan.TINH_THUONG_TRU = tinh.TENTINH;
            thongTinBenhNhan.MA_HUYEN_THUONG_TRU = huyen.GSO_ID;
            thongTinBenhNhan.HUYEN_THUONG_TRU = huyen.TENHUYEN;
            thongTinBenhNhan.MA_XA_THUONG_TRU = xa.GSO_ID;
            thongTinBenhNhan.XA_THUONG_TRU = xa.TENXA;

            // The current address comes from the *_DANG_KY_ID lookups, not from the
            // permanent-address IDs.
            thongTinBenhNhan.DIA_CHI_HIEN_TAI = tinhHienTai.TENTINH + ", " + huyenHienTai.TENHUYEN + ", " + xaHienTai.TENXA;
            thongTinBenhNhan.MA_TINH_HIEN_TAI = tinhHienTai.GSO_ID;
            thongTinBenhNhan.TINH_HIEN_TAI = tinhHienTai.TENTINH;
            thongTinBenhNhan.MA_HUYEN_HIEN_TAI = huyenHienTai.GSO_ID;
            thongTinBenhNhan.HUYEN_HIEN_TAI = huyenHienTai.TENHUYEN;
            thongTinBenhNhan.MA_XA_HIEN_TAI = xaHienTai.GSO_ID;
            thongTinBenhNhan.XA_HIEN_TAI = xaHienTai.TENXA;

            thongTinBenhNhan.DAN_TOC = danToc.TEN_DAN_TOC;
            thongTinBenhNhan.HO_TEN_BO = doiTuong.TEN_BO;
            thongTinBenhNhan.HO_TEN_ME = doiTuong.TEN_ME;
            thongTinBenhNhan.HO_TEN_NGUOI_BAO_HO = doiTuong.TEN_NGUOI_BAO_HO;
            thongTinBenhNhan.DIEN_THOAI_NGUOI_BAO_HO = sdtNguoiChamSoc;
            if (maQuanHeNguoiBaoHo != null)
                thongTinBenhNhan.MA_QUANHE_NGUOI_BAO_HO = maQuanHeNguoiBaoHo.ToString();

            thongTinBenhNhan.SO_CMND_NGUOI_BAO_HO = doiTuong.CMT_NGUOI_BAO_HO;
            // TRANG_THAI_LIEN_THONG is always sent as "1".
            thongTinBenhNhan.TRANG_THAI_LIEN_THONG = "1";
            // GetValueOrDefault turns null flags and counts into "0", so the payload never carries
            // an empty value for these fields.
            thongTinBenhNhan.SO_MUI_UV = doiTuong.SO_MUI_UVSS_ME_TIEM.GetValueOrDefault().ToString();
            thongTinBenhNhan.TRE_DUOC_BAO_VE_UVSS = doiTuong.TRE_DUOC_BAO_VE_UVSS.GetValueOrDefault().ToString();
            thongTinBenhNhan.NGAY_BVUVSS = doiTuong.NGAY_BVUVSS.HasValue ? doiTuong.NGAY_BVUVSS.Value.ToString("yyyyMMdd") : "";
            thongTinBenhNhan.TIEM_CHUNG_DAY_DU = doiTuong.TIEM_CHUNG_DAY_DU.GetValueOrDefault().ToString();
            thongTinBenhNhan.NGAY_TIEM_CHUNG_DAY_DU = doiTuong.NGAY_TIEM_CHUNG_DAY_DU.HasValue ? doiTuong.NGAY_TIEM_CHUNG_DAY_DU.Value.ToString("yyyyMMdd") : "";
            thongTinBenhNhan.DU_MUI_BAI_LIET = doiTuong.DU_MUI_BAI_LIET.GetValueOrDefault().ToString();
            thongTinBenhNhan.NGAY_DU_MUI_BAI_LIET = doiTuong.NGAY_DU_MUI_BAI_LIET.HasValue ? doiTuong.NGAY_DU_MUI_BAI_LIET.Value.ToString("yyyyMMdd") : "";

            List<CHI_TIET_TIEN_SU_TIEM_CHUNG> dsTienSuTiem = new List<CHI_TIET_TIEN_SU_TIEM_CHUNG>();

            // Each history row produces exactly one CHI_TIET_TIEN_SU_TIEM_CHUNG, in the order the
            // lookup returned the rows.
            foreach (LICH_SU_TIEM_2 lst in dsLichSuTiem)
            {

                CHI_TIET_TIEN_SU_TIEM_CHUNG chiTietTienSuTiem = new CHI_TIET_TIEN_SU_TIEM_CHUNG();
                // A null VACXIN_ID is looked up as ID 0. The result is read at LOAI_VAC_XIN
                // without a null check, so that lookup must return an object.
                VACXIN_2 vacXin = vacXin2Business.GetVacXinByID(lst.VACXIN_ID ?? 0);

                // ToString on a Nullable<int> with no value gives "", so MA_VAC_XIN is empty when
                // VACXIN_ID is null.
                chiTietTienSuTiem.MA_VAC_XIN = lst.VACXIN_ID.ToString();
                chiTietTienSuTiem.TEN_VAC_XIN = vacXin2Business.GetTenVacxinById(lst.VACXIN_ID);

                List<global::Business.CommonBusiness.EHealth.KHANG_NGUYEN> dsKhangNguyen = new List<global::Business.CommonBusiness.EHealth.KHANG_NGUYEN>();

                // Each antigen entry copies its parent row's THU_TU_MUI_TIEM into STT_VGB, with
                // null becoming "0". VGBSS_24H comes from the antigen record itself.
                foreach (global::Business.CommonBusiness.LichSuTiemKhangNguyenBO knBo in lstknBusiness.GetDsLstKnByLichSuTiemId(lst.LICH_SU_TIEM_ID))
                {
                    global::Business.CommonBusiness.EHealth.KHANG_NGUYEN knXml = new global::Business.CommonBusiness.EHealth.KHANG_NGUYEN();

                    knXml.MA = knBo.KHANG_NGUYEN_ID.ToString();
                    knXml.TEN = knBo.TEN_KHANG_NGUYEN;
                    knXml.STT_VGB = lst.THU_TU_MUI_TIEM.GetValueOrDefault().ToString();
                    knXml.VGBSS_24H = knBo.VGBSS_24h.ToString();

                    dsKhangNguyen.Add(knXml);
                }

                chiTietTienSuTiem.MUI_TIEM_ID = lst.LICH_SU_TIEM_ID.ToString();
                chiTietTienSuTiem.DS_KHANG_NGUYEN = dsKhangNguyen;

                // A null or 0 TRANG_THAI_MUI_TIEM is sent as 1, and any other value is kept. The
                // text label only checks for 2, so 2 gets the first label and every other value
                // gets the second.
                chiTietTienSuTiem.MA_TRANG_THAI = lst.TRANG_THAI_MUI_TIEM.GetValueOrDefault() == 0 ? 1 : lst.TRANG_THAI_MUI_TIEM.GetValueOrDefault();
                chiTietTienSuTiem.TRANG_THAI = lst.TRANG_THAI_MUI_TIEM == 2 ? "Đã chủng ngừa" : "Chưa chủng ngừa";
                chiTietTienSuTiem.LOAI_VAC_XIN = vacXin.TCMR.GetValueOrDefault();

                // Null becomes 0 here, and only 1, 2 or 3 pass through to HINH_THUC_TIEM; anything
                // else is sent as null.
                int? hinhThuc = lst.HINH_THUC_TIEM_CHUNG.GetValueOrDefault();

                chiTietTienSuTiem.HINH_THUC_TIEM = (hinhThuc == 1 || hinhThuc == 2 || hinhThuc == 3) ? hinhThuc : null;

                chiTietTienSuTiem.LO_VAC_XIN = lst.LO_VACXIN ?? "";
                // A missing NGAY_TIEM formats DateTime.MinValue, which is "00010101000000".
                chiTietTienSuTiem.NGAY_CHUNG_NGUA = lst.NGAY_TIEM.GetValueOrDefault().ToString("yyyyMMddHHmmss");

                List<PHAN_UNG_SAU_TIEM> dsPhanUngSauTiem = phanUngTiemNewBusiness.GetListPUSauTiemByLichSuTiemId(lst.LICH_SU_TIEM_ID);

                // Reaction fields are filled only when at least one reaction exists; otherwise
                // they stay at their defaults.
                if (dsPhanUngSauTiem != null && dsPhanUngSauTiem.Count > 0)
                {

                    List<PHAN_UNG_SAU_TIEM> phanUngCha = phanUngTiemNewBusiness.GetListPhanUngCha();
                    // The summary code comes from the first reaction through GetMaPhanUngSauTiem.
                    // Its description is read from the parent-reaction list, so a parent with that
                    // ID must exist, because MO_TA is taken directly from FirstOrDefault.
                    chiTietTienSuTiem.MA_PHAN_UNG_SAU_TIEM = this.GetMaPhanUngSauTiem(dsPhanUngSauTiem.FirstOrDefault());
                    chiTietTienSuTiem.PHAN_UNG_SAU_TIEM = phanUngCha.Where(o => o.PHAN_UNG_SAU_TIEM_ID == chiTietTienSuTiem.MA_PHAN_UNG_SAU_TIEM).FirstOrDefault().MO_TA;

                    chiTietTienSuTiem.KET_QUA = new List<global::Business.CommonBusiness.EHealth.KET_QUA>();

                    foreach (PHAN_UNG_SAU_TIEM pu in dsPhanUngSauTiem)
                    {
                        global::Business.CommonBusiness.EHealth.KET_QUA ketQua = new global::Business.CommonBusiness.EHealth.KET_QUA();

                        // Each reaction's own ID is mapped through MapPhanUngSauTiemId for
                        // MA_KET_QUA. Its description is also appended to MO_TA_KET_QUA followed
                        // by ", ", and appending to a null string starts from empty.
                        ketQua.MA_KET_QUA = this.MapPhanUngSauTiemId((Int32)pu.PHAN_UNG_SAU_TIEM_ID).ToString();
                        ketQua.TEN_KET_QUA = pu.MO_TA;

                        chiTietTienSuTiem.MO_TA_KET_QUA += (pu.MO_TA + ", ");

                        chiTietTienSuTiem.KET_QUA.Add(ketQua);
                    }

                    // This removes the trailing separator; for example, "A, B, " becomes "A, B".
                    // The branch is only entered with at least one reaction, so the string is
                    // always at least two characters long here.
                    chiTietTienSuTiem.MO_TA_KET_QUA = chiTietTienSuTiem.MO_TA_KET_QUA.Substring(0, chiTietTienSuTiem.MO_TA_KET_QUA.Length - 2);
                }

                COSOTIEMCHUNG coSo;

                // Without a CO_SO_ID, the first facility matching the row's registered province,
                // district and commune is used, with null IDs passed through unchanged. Otherwise
                // the facility is fetched by its ID.
                if (lst.CO_SO_ID == null)
                {
                    coSo = coSoBusiness.GetCoSoTiemByTinhHuyenXa(lst.TINH_DANG_KY_ID == null ? (Int32?)null : (Int32)lst.TINH_DANG_KY_ID, lst.HUYEN_DANG_KY_ID == null ? (Int32?)null : (Int32)lst.HUYEN_DANG_KY_ID, lst.XA_DANG_KY_ID == null ? (Int32?)null : (Int32)lst.XA_DANG_KY_ID, null, null).FirstOrDefault();
                }
                else
                {
                    coSo = coSoBusiness.GetCoSoByCoSoID((Int32)lst.CO_SO_ID);
                }

                // When no facility is found, both MA_NOI_TIEM and NOI_TIEM are sent as null.
                chiTietTienSuTiem.MA_NOI_TIEM = coSo != null ? coSo.COSO_ID.ToString() : null;

                chiTietTienSuTiem.NOI_TIEM = coSo != null ? coSo.TENCOSO : null;
                chiTietTienSuTiem.CO_SEO = lst.SEO;
                chiTietTienSuTiem.VGBSS_24H = lst.VGBSS_24H;
                // A missing dose number defaults to 1 and is narrowed to Int16.
                chiTietTienSuTiem.SO_THU_TU_MUI = (Int16)(lst.THU_TU_MUI_TIEM.HasValue ? lst.THU_TU_MUI_TIEM.GetValueOrDefault() : 1);

                // If a treatment record exists, the flag is set to 1 and its fields are copied.
                // Otherwise the flag is 0 and those fields are left unassigned.
                XU_TRI_SAU_TIEM xuTriSauTiem = xutriBusiness.GetXuTriSauTiemByLichSuTiemId(lst.LICH_SU_TIEM_ID);

                if (xuTriSauTiem != null)
                {
                    chiTietTienSuTiem.XU_TRI_PHAN_UNG_SAU_TIEM = 1;

                    chiTietTienSuTiem.TIEN_SU_BENH_TAT = xuTriSauTiem.TIEN_SU;
                    chiTietTienSuTiem.NOI_XU_TRI = xuTriSauTiem.NOI_XU_TRI;
                    chiTietTienSuTiem.NGUOI_XU_TRI = xuTriSauTiem.NGUOI_XU_TRI;
                    chiTietTienSuTiem.CACH_XU_TRI = xuTriSauTiem.CACH_XU_TRI;
                    chiTietTienSuTiem.TINH_TRANG_HIEN_TAI = xuTriSauTiem.TINH_TRANG;
                    chiTietTienSuTiem.MO_TA_TINH_TRANG = xuTriSauTiem.MO_TA_TINH_TRANG;
                    // The death date uses the yyyyMMddHHmmss format; null stays null instead of
                    // becoming MinValue.
                    chiTietTienSuTiem.NGAY_TU_VONG = xuTriSauTiem.NGAY_TU_VONG != null ? xuTriSauTiem.NGAY_TU_VONG.GetValueOrDefault().ToString("yyyyMMddHHmmss") : null;
                    chiTietTienSuTiem.NGUOI_BAO_CAO = xuTriSauTiem.NGUOI_BAO_CAO;
                    chiTietTienSuTiem.MO_TA = xuTriSauTiem.KET_LUAN;
                }
                else
                {
                    chiTietTienSuTiem.XU_TRI_PHAN_UNG_SAU_TIEM = 0;
                }
                dsTienSuTiem.Add(chiTietTienSuTiem);
            }

            SoDoCoThe soDoCoThe = new SoDoCoThe();
            ChiTietSoDoCoThe chiTietSoDoCoThe = new ChiTietSoDoCoThe();

            // Only the single measurement record returned for the subject is sent.
            SO_DO_CO_THE soDo = soDoCoTheBusiness.GetSoDoCoTheByDoiTuongId(doiTuong.DOI_TUONG_2_ID);

            if (soDo != null)
            {
                chiTietSoDoCoThe.NGAY_DO = soDo.NGAY_DO.GetValueOrDefault().ToString("yyyyMMddHHmmss");
                // Age in months counts calendar months and ignores days. Born 31 Jan 2020 and
                // measured 1 Mar 2020 gives (2020−2020)×12+3−1 = 2. A missing birth or measurement
                // date is treated as year 1, month 1.
                chiTietSoDoCoThe.THANG_TUOI = ((soDo.NGAY_DO.GetValueOrDefault().Year - doiTuong.NGAY_SINH.GetValueOrDefault().Year) * 12 + soDo.NGAY_DO.GetValueOrDefault().Month - doiTuong.NGAY_SINH.GetValueOrDefault().Month).ToString();
                chiTietSoDoCoThe.CAN_NANG = soDo.CAN_NANG;
                chiTietSoDoCoThe.DON_VI_CAN_NANG = soDo.DON_VI_CAN_NANG;
                chiTietSoDoCoThe.CHIEU_CAO = soDo.CHIEU_CAO;
                chiTietSoDoCoThe.DON_VI_CHIEU_CAO = soDo.DON_VI_CHIEU_CAO;
                chiTietSoDoCoThe.BU_SUA_ME = soDo.BU_SUA_ME;
                chiTietSoDoCoThe.UONG_VITAMIN_A = soDo.UONG_VITAMIN_A;

                soDoCoThe.CHI_TIET_SO_DO_CO_THE = chiTietSoDoCoThe;
            }
            else
            {
                // Without a measurement, the SO_DO_CO_THE wrapper is still sent, but with a null
                // detail.
                soDoCoThe.CHI_TIET_SO_DO_CO_THE = null;
            }

            hoSoSucKhoe.THONG_TIN_BENH_NHAN = thongTinBenhNhan;
            hoSoSucKhoe.TIEN_SU_TIEM_CHUNG = dsTienSuTiem;
            hoSoSucKhoe.SO_DO_CO_THE = soDoCoThe;

            XmlDocument doc = new XmlDocument();
            // The serializer is built for the EHealth HO_SO_SUC_KHOE type and is reused for both
            // streams below.
            XmlSerializer ser = new XmlSerializer(typeof(global::Business.CommonBusiness.EHealth.HO_SO_SUC_KHOE));
            using (MemoryStream memoryStream = new MemoryStream())
            {
                ser.Serialize(memoryStream, hoSoSucKhoe);
                // Position is rewound so that doc.Load reads the XML from its start; otherwise it
                // would read at the end of the stream and see no data.
                memoryStream.Position = 0;

                doc.Load(memoryStream);
                memoryStream.Close();
            }

            // A second serialisation fills the stream that is uploaded. Position is reset so the
            // file part sends the whole XML.
            using (MemoryStream stream = new MemoryStream())
            {
                ser.Serialize(stream, hoSoSucKhoe);
                stream.Position = 0;

                String url = "http://203.0.113.10:8080/api/v1/dataexchange/uploadytdp";

                StreamContent content = new StreamContent(stream);

                // A new token is requested on every call and sent as a Bearer authorization
                // header.
                String token = await this.GetToken_HSSK_New();

                HttpClient httpClient = new HttpClient();

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                using (MultipartFormDataContent formData = new MultipartFormDataContent())
                {
                    // The XML goes up as one file part named after MA_DOI_TUONG with an ".xml"
                    // extension, built by CreateFileContent.
                    formData.Add(this.CreateFileContent(stream, doiTuong.MA_DOI_TUONG + ".xml"));

                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = formData
                    };
                    // SendAsync throws on transport failures, and those exceptions are not caught
                    // here. Only a received response leads to logging and a boolean result.
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    await response.Content.ReadAsStringAsync();

                    // Closing the stream is safe at this point, because the request body has
                    // already been fully sent.
                    stream.Close();

                    // A non-success status logs the subject code, PID and response body as an
                    // error and returns false. A success logs the same details as info and returns
                    // true.
                    if (!response.IsSuccessStatusCode)
                    {
                        String responseBody = await response.Content.ReadAsStringAsync();
                        log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiet: {2}", doiTuong.MA_DOI_TUONG, doiTuong.PID, responseBody);
                        return false;
                    }
                    else
                    {
                        String responseBody = await response.Content.ReadAsStringAsync();
                        log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong. Chi tiet: {2}", doiTuong.MA_DOI_TUONG, doiTuong.PID, responseBody);
                        return true;
                    }
                }
            }
        }

    }
}

/*
 * Builds one vaccination subject's health record and uploads it as an XML file over HTTP, then
 * records the outcome in a MongoDB audit collection. SendForHSSK fills HO_SO_SUC_KHOE in three
 * parts. Patient data comes from the subject plus lookups of province, district, commune and
 * ethnicity. Vaccination history comes from dose rows with their antigens, reactions, treatment
 * and facility. Body measurements come from one measurement record. XmlSerializer writes the
 * object into a MemoryStream. The stream is posted as multipart form data with a Bearer token. The
 * HTTP status decides both the return value and the audit entry's SYN_STATUS.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.EHealth;
using DAL;
using DAL.Mongo;
using log4net;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Configuration;
using System.Xml;
using System.Xml.Serialization;

namespace Business.Business
{
	public partial class EHealthBusiness : GenericBussiness<object>
	{
		/// <summary>
		/// Returns true only when the upload response has a success status. Otherwise it returns
		/// false. Audit-write failures are logged and never change the result. The subject's
		/// registered province, district and commune ids must have values.
		/// </summary>
		public async Task<bool> SendForHSSK(DOI_TUONG_2 doiTuong, int userID, DONGBO_HSSK_FILTER filter = null)
		{
			bool result;
			TinhBusiness tinhBusiness = new TinhBusiness(context);
			HuyenBusiness huyenBusiness = new HuyenBusiness(context);
			XaBusiness xaBusiness = new XaBusiness(context);
			ThonApBusiness thonApBusiness = new ThonApBusiness(context);
			DanTocBusiness danTocBusiness = new DanTocBusiness(context);
			_ = new DoiTuong2Business(context);
			CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(context);
			LichSuTiem2Business lichSuTiem2Business = new LichSuTiem2Business(context);
			VacXin2Business vacXinBusiness = new VacXin2Business(context);
			PhanUngTiemNewBusiness phanUngTiemNewBusiness = new PhanUngTiemNewBusiness(context);
			LichSuTiemKhangNguyenBusiness lichSuTiemKhangNguyenBusiness = new LichSuTiemKhangNguyenBusiness(context);
			XuTriSauTiemBusiness xuTriSauTiemBusiness = new XuTriSauTiemBusiness(context);
			SoDoCoTheBusiness soDoCoTheBusiness = new SoDoCoTheBusiness(context);
			TINH tinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
			HUYEN huyen = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
			XA xa = xaBusiness.GetXaById(doiTuong.XA_ID);
			if (doiTuong.THON_AP_ID.HasValue)
			{
				thonApBusiness.GetThonApById(doiTuong.THON_AP_ID.Value);
			}
			// The registered address ids are read with .Value and cast to int, so a null id throws
			// InvalidOperationException before anything is sent.
			TINH tinhDangKy = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID.Value);
			HUYEN huyenDangKy = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID.Value);
			XA xaDangKy = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID.Value);
			if (doiTuong.THON_AP_DANG_KY_ID.HasValue)
			{
				thonApBusiness.GetThonApById(doiTuong.THON_AP_DANG_KY_ID.Value);
			}
			DAN_TOC danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);
			List<LICH_SU_TIEM_2> dsLichSuTiem = lichSuTiem2Business.GetDsLichSuTiemByDoiTuongId(doiTuong.DOI_TUONG_2_ID);
			string dienThoaiNguoiBaoHo = "";
			short? maQuanHe = null;
			// NGUOI_CHAM_SOC picks the caregiver phone and relation code. 1 gives the mother's
			// phone and code 3. 2 gives the father's phone and code 2. 3 gives the guardian's
			// phone and code 13. Any other value leaves the phone empty and the code null, so
			// MA_QUANHE_NGUOI_BAO_HO is never set.
			switch (doiTuong.NGUOI_CHAM_SOC)
			{
			case 1:
				dienThoaiNguoiBaoHo = ((doiTuong.DIEN_THOAI_ME == null) ? "" : doiTuong.DIEN_THOAI_ME);
				maQuanHe = 3;
				break;
			case 2:
				dienThoaiNguoiBaoHo = ((doiTuong.DIEN_THOAI_BO == null) ? "" : doiTuong.DIEN_THOAI_BO);
				maQuanHe = 2;
				break;
			case 3:
				dienThoaiNguoiBaoHo = ((doiTuong.DIEN_THOAI_NGUOI_BAO_HO == null) ? "" : doiTuong.DIEN_THOAI_NGUOI_BAO_HO);
				maQuanHe = 13;
				break;
			}
			HO_SO_SUC_KHOE hoSoSucKhoe = new HO_SO_SUC_KHOE();
			ThongTinBenhNhan thongTinBenhNhan = new ThongTinBenhNhan();
			thongTinBenhNhan.MA_DINH_DANH_Y_TE = doiTuong.PID;
			thongTinBenhNhan.HO_TEN = doiTuong.HO_TEN;
			// Dates are sent as eight digits, year then month then day, and a missing date becomes
			// an empty string.
			thongTinBenhNhan.NGAY_SINH = (doiTuong.NGAY_SINH.HasValue ? doiTuong.NGAY_SINH.Value.ToString("yyyyMMdd") : "");
			// Only GIOI_TINH equal to 0 maps to "male". Any other value, including null, maps to
			// "female", while GIOI_TINH itself sends "0" for null.
			thongTinBenhNhan.MA_GIOI_TINH = doiTuong.GIOI_TINH == 0 ? "male" : "female";
			thongTinBenhNhan.GIOI_TINH = doiTuong.GIOI_TINH.GetValueOrDefault().ToString();
			thongTinBenhNhan.MA_TINH_NOI_SINH = tinh.GSO_ID;
			// Address text joins province, district and commune names with ", ", from the largest
			// unit down. The same order is used for the current address below.
			thongTinBenhNhan.DIA_CHI_THUONG_TRU = tinh.TENTINH + ", " + huyen.TENHUYEN + ", " + xa.TENXA;
			thongTinBenhNhan.MA_TINH_THUONG_TRU = tinh.GSO_ID;
			thongTinBenhNhan.TINH_THUONG_TRU = tinh.TENTINH;
			thongTinBenhNhan.MA_HUYEN_THUONG_TRU = huyen.GSO_ID;
			thongTinBenhNhan.HUYEN_THUONG_TRU = huyen.TENHUYEN;
			thongTinBenhNhan.MA_XA_THUONG_TRU = xa.GSO_ID;
			thongTinBenhNhan.XA_THUONG_TRU = xa.TENXA;
			thongTinBenhNhan.DIA_CHI_HIEN_TAI = tinhDangKy.TENTINH + ", " + huyenDangKy.TENHUYEN + ", " + xaDangKy.TENXA;
			thongTinBenhNhan.MA_TINH_HIEN_TAI = tinhDangKy.GSO_ID;
			thongTinBenhNhan.TINH_HIEN_TAI = tinhDangKy.TENTINH;
			thongTinBenhNhan.MA_HUYEN_HIEN_TAI = huyenDangKy.GSO_ID;
			thongTinBenhNhan.HUYEN_HIEN_TAI = huyenDangKy.TENHUYEN;
			thongTinBenhNhan.MA_XA_HIEN_TAI = xaDangKy.GSO_ID;
			thongTinBenhNhan.XA_HIEN_TAI = xaDangKy.TENXA;
			thongTinBenhNhan.DAN_TOC = danToc.TEN_DAN_TOC;
			thongTinBenhNhan.HO_TEN_BO = doiTuong.TEN_BO;
			thongTinBenhNhan.HO_TEN_ME = doiTuong.TEN_ME;
			thongTinBenhNhan.HO_TEN_NGUOI_BAO_HO = doiTuong.TEN_NGUOI_BAO_HO;
			thongTinBenhNhan.DIEN_THOAI_NGUOI_BAO_HO = dienThoaiNguoiBaoHo;
			if (maQuanHe.HasValue)
			{
				thongTinBenhNhan.MA_QUANHE_NGUOI_BAO_HO = maQuanHe.Value.ToString();
			}
			thongTinBenhNhan.SO_CMND_NGUOI_BAO_HO = doiTuong.CMT_NGUOI_BAO_HO;
			thongTinBenhNhan.TRANG_THAI_LIEN_THONG = "1";
			// Nullable flags and counts go through GetValueOrDefault, so a missing value is sent
			// as "0" rather than omitted.
			thongTinBenhNhan.SO_MUI_UV = doiTuong.SO_MUI_UVSS_ME_TIEM.GetValueOrDefault().ToString();
			thongTinBenhNhan.TRE_DUOC_BAO_VE_UVSS = doiTuong.TRE_DUOC_BAO_VE_UVSS.GetValueOrDefault().ToString();
			thongTinBenhNhan.NGAY_BVUVSS = (doiTuong.NGAY_BVUVSS.HasValue ? doiTuong.NGAY_BVUVSS.Value.ToString("yyyyMMdd") : "");
			thongTinBenhNhan.TIEM_CHUNG_DAY_DU = doiTuong.TIEM_CHUNG_DAY_DU.GetValueOrDefault().ToString();
			thongTinBenhNhan.NGAY_TIEM_CHUNG_DAY_DU = (doiTuong.NGAY_TIEM_CHUNG_DAY_DU.HasValue ? doiTuong.NGAY_TIEM_CHUNG_DAY_DU.Value.ToString("yyyyMMdd") : "");
			thongTinBenhNhan.DU_MUI_BAI_LIET = doiTuong.DU_MUI_BAI_LIET.GetValueOrDefault().ToString();
			thongTinBenhNhan.NGAY_DU_MUI_BAI_LIET = (doiTuong.NGAY_DU_MUI_BAI_LIET.HasValue ? doiTuong.NGAY_DU_MUI_BAI_LIET.Value.ToString("yyyyMMdd") : "");
			List<CHI_TIET_TIEN_SU_TIEM_CHUNG> dsTienSuTiem = new List<CHI_TIET_TIEN_SU_TIEM_CHUNG>();
			// Each history row becomes one entry and triggers its own lookups of vaccine,
			// antigens, reactions, facility and treatment. The database work therefore grows with
			// the length of the history.
			foreach (LICH_SU_TIEM_2 lichSuTiem in dsLichSuTiem)
			{
				CHI_TIET_TIEN_SU_TIEM_CHUNG chiTietTienSuTiem = new CHI_TIET_TIEN_SU_TIEM_CHUNG();
				// A null VACXIN_ID looks up id 0. The returned vaccine is dereferenced for
				// LOAI_VAC_XIN, so it must exist.
				VACXIN_2 vacXin = vacXinBusiness.GetVacXinByID(lichSuTiem.VACXIN_ID.GetValueOrDefault());
				chiTietTienSuTiem.MA_VAC_XIN = lichSuTiem.VACXIN_ID.ToString();
				chiTietTienSuTiem.TEN_VAC_XIN = vacXinBusiness.GetTenVacxinById(lichSuTiem.VACXIN_ID);
				List<KHANG_NGUYEN> dsKhangNguyen = new List<KHANG_NGUYEN>();
				// Every antigen of the dose gets STT_VGB from the dose order number, which is 0
				// when null, so all antigens of one dose share it.
				foreach (LichSuTiemKhangNguyenBO khangNguyenBO in lichSuTiemKhangNguyenBusiness.GetDsLstKnByLichSuTiemId(lichSuTiem.LICH_SU_TIEM_ID))
				{
					KHANG_NGUYEN khangNguyen = new KHANG_NGUYEN();
					khangNguyen.MA = khangNguyenBO.KHANG_NGUYEN_ID.ToString();
					khangNguyen.TEN = khangNguyenBO.TEN_KHANG_NGUYEN;
					khangNguyen.STT_VGB = lichSuTiem.THU_TU_MUI_TIEM.GetValueOrDefault().ToString();
					khangNguyen.VGBSS_24H = khangNguyenBO.VGBSS_24h.ToString();
					dsKhangNguyen.Add(khangNguyen);
				}
				chiTietTienSuTiem.MUI_TIEM_ID = lichSuTiem.LICH_SU_TIEM_ID.ToString();
				chiTietTienSuTiem.DS_KHANG_NGUYEN = dsKhangNguyen;
				// A status of 0 or null is sent as code 1, and other codes pass unchanged. The
				// text reads "Đã chủng ngừa" only for status 2, so null yields code 1 with "Chưa
				// chủng ngừa".
				chiTietTienSuTiem.MA_TRANG_THAI = lichSuTiem.TRANG_THAI_MUI_TIEM.GetValueOrDefault() == 0 ? 1 : lichSuTiem.TRANG_THAI_MUI_TIEM.GetValueOrDefault();
				chiTietTienSuTiem.TRANG_THAI = lichSuTiem.TRANG_THAI_MUI_TIEM == 2 ? "Đã chủng ngừa" : "Chưa chủng ngừa";
				chiTietTienSuTiem.LOAI_VAC_XIN = vacXin.TCMR.GetValueOrDefault();
				// Only methods 1, 2 and 3 are kept. Any other value, including a null that
				// GetValueOrDefault turned into 0, is sent as null.
				int? hinhThucTiem = lichSuTiem.HINH_THUC_TIEM_CHUNG.GetValueOrDefault();
				if (hinhThucTiem != 1 && hinhThucTiem != 2 && hinhThucTiem != 3)
				{
					hinhThucTiem = null;
				}
				chiTietTienSuTiem.HINH_THUC_TIEM = hinhThucTiem;
				chiTietTienSuTiem.LO_VAC_XIN = lichSuTiem.LO_VACXIN ?? "";
				// A missing injection date formats DateTime.MinValue, giving "00010101000000".
				chiTietTienSuTiem.NGAY_CHUNG_NGUA = lichSuTiem.NGAY_TIEM.GetValueOrDefault().ToString("yyyyMMddHHmmss");
				List<PHAN_UNG_SAU_TIEM> dsPhanUngSauTiem = phanUngTiemNewBusiness.GetListPUSauTiemByLichSuTiemId(lichSuTiem.LICH_SU_TIEM_ID);
				// Reaction fields are filled only when at least one reaction exists. Otherwise
				// MA_PHAN_UNG_SAU_TIEM, KET_QUA and MO_TA_KET_QUA keep their defaults.
				if (dsPhanUngSauTiem != null && dsPhanUngSauTiem.Count > 0)
				{
					List<PHAN_UNG_SAU_TIEM> dsPhanUngCha = phanUngTiemNewBusiness.GetListPhanUngCha();
					// The first reaction alone chooses the summary code. Its description is taken
					// from the parent reaction list, which must contain that code because
					// FirstOrDefault's result is dereferenced.
					chiTietTienSuTiem.MA_PHAN_UNG_SAU_TIEM = GetMaPhanUngSauTiem(dsPhanUngSauTiem.FirstOrDefault());
					chiTietTienSuTiem.PHAN_UNG_SAU_TIEM = dsPhanUngCha.Where((PHAN_UNG_SAU_TIEM o) => o.PHAN_UNG_SAU_TIEM_ID == chiTietTienSuTiem.MA_PHAN_UNG_SAU_TIEM).FirstOrDefault().MO_TA;
					chiTietTienSuTiem.KET_QUA = new List<KET_QUA>();
					foreach (PHAN_UNG_SAU_TIEM phanUng in dsPhanUngSauTiem)
					{
						KET_QUA ketQua = new KET_QUA();
						// Each reaction's id is translated by MapPhanUngSauTiemId before being
						// sent as the result code.
						ketQua.MA_KET_QUA = MapPhanUngSauTiemId((int)phanUng.PHAN_UNG_SAU_TIEM_ID).ToString();
						ketQua.TEN_KET_QUA = phanUng.MO_TA;
						chiTietTienSuTiem.MO_TA_KET_QUA += phanUng.MO_TA + ", ";
						chiTietTienSuTiem.KET_QUA.Add(ketQua);
					}
					// Each description was appended with ", ", so the last two characters are
					// dropped. For example, "A" and "B" build "A, B, ", which becomes "A, B". The
					// branch guarantees at least one entry, so the length is never below 2.
					chiTietTienSuTiem.MO_TA_KET_QUA = chiTietTienSuTiem.MO_TA_KET_QUA.Substring(0, chiTietTienSuTiem.MO_TA_KET_QUA.Length - 2);
				}
				// Without CO_SO_ID, the first facility registered for the record's province,
				// district and commune stands in. An empty match leaves the facility code and name
				// empty.
				COSOTIEMCHUNG coSoTiemChung = ((!lichSuTiem.CO_SO_ID.HasValue) ? cosotiemchungBusiness.GetCoSoTiemByTinhHuyenXa((int?)lichSuTiem.TINH_DANG_KY_ID, (int?)lichSuTiem.HUYEN_DANG_KY_ID, (int?)lichSuTiem.XA_DANG_KY_ID, null, null).FirstOrDefault() : cosotiemchungBusiness.GetCoSoByCoSoID((int)lichSuTiem.CO_SO_ID.Value));
				chiTietTienSuTiem.MA_NOI_TIEM = coSoTiemChung?.COSO_ID.ToString();
				chiTietTienSuTiem.NOI_TIEM = coSoTiemChung?.TENCOSO;
				chiTietTienSuTiem.CO_SEO = lichSuTiem.SEO;
				chiTietTienSuTiem.VGBSS_24H = lichSuTiem.VGBSS_24H;
				// A null dose number defaults to 1 here, unlike STT_VGB above, which defaults to
				// 0.
				chiTietTienSuTiem.SO_THU_TU_MUI = lichSuTiem.THU_TU_MUI_TIEM ?? 1;
				XU_TRI_SAU_TIEM xuTri = xuTriSauTiemBusiness.GetXuTriSauTiemByLichSuTiemId(lichSuTiem.LICH_SU_TIEM_ID);
				// A treatment record sets the flag to 1 and copies its details. A null death date
				// stays null instead of being formatted.
				if (xuTri != null)
				{
					chiTietTienSuTiem.XU_TRI_PHAN_UNG_SAU_TIEM = 1;
					chiTietTienSuTiem.TIEN_SU_BENH_TAT = xuTri.TIEN_SU;
					chiTietTienSuTiem.NOI_XU_TRI = xuTri.NOI_XU_TRI;
					chiTietTienSuTiem.NGUOI_XU_TRI = xuTri.NGUOI_XU_TRI;
					chiTietTienSuTiem.CACH_XU_TRI = xuTri.CACH_XU_TRI;
					chiTietTienSuTiem.TINH_TRANG_HIEN_TAI = xuTri.TINH_TRANG;
					chiTietTienSuTiem.MO_TA_TINH_TRANG = xuTri.MO_TA_TINH_TRANG;
					chiTietTienSuTiem.NGAY_TU_VONG = ((!xuTri.NGAY_TU_VONG.HasValue) ? null : xuTri.NGAY_TU_VONG.GetValueOrDefault().ToString("yyyyMMddHHmmss"));
					chiTietTienSuTiem.NGUOI_BAO_CAO = xuTri.NGUOI_BAO_CAO;
					chiTietTienSuTiem.MO_TA = xuTri.KET_LUAN;
				}
				else
				{
					chiTietTienSuTiem.XU_TRI_PHAN_UNG_SAU_TIEM = 0;
				}
				dsTienSuTiem.Add(chiTietTienSuTiem);
			}
			SoDoCoThe soDoCoThe = new SoDoCoThe();
			ChiTietSoDoCoThe chiTietSoDoCoThe = new ChiTietSoDoCoThe();
			SO_DO_CO_THE soDo = soDoCoTheBusiness.GetSoDoCoTheByDoiTuongId(doiTuong.DOI_TUONG_2_ID);
			if (soDo != null)
			{
				chiTietSoDoCoThe.NGAY_DO = soDo.NGAY_DO.GetValueOrDefault().ToString("yyyyMMddHHmmss");
				// Age in months counts calendar months and ignores days. Birth in month 11 and
				// measurement in month 2 of the next year give 1*12 + 2 - 11 = 3.
				int thangTuoi = (soDo.NGAY_DO.GetValueOrDefault().Year - doiTuong.NGAY_SINH.GetValueOrDefault().Year) * 12 + soDo.NGAY_DO.GetValueOrDefault().Month - doiTuong.NGAY_SINH.GetValueOrDefault().Month;
				chiTietSoDoCoThe.THANG_TUOI = thangTuoi.ToString();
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
				// Without a measurement, SO_DO_CO_THE is still sent, but its detail is null.
				soDoCoThe.CHI_TIET_SO_DO_CO_THE = null;
			}
			hoSoSucKhoe.THONG_TIN_BENH_NHAN = thongTinBenhNhan;
			hoSoSucKhoe.TIEN_SU_TIEM_CHUNG = dsTienSuTiem;
			hoSoSucKhoe.SO_DO_CO_THE = soDoCoThe;
			XmlDocument xmlDocument = new XmlDocument();
			XmlSerializer serializer = new XmlSerializer(typeof(HO_SO_SUC_KHOE));
			using (MemoryStream memoryStream = new MemoryStream())
			{
				serializer.Serialize(memoryStream, hoSoSucKhoe);
				memoryStream.Position = 0L;
				xmlDocument.Load(memoryStream);
				memoryStream.Close();
			}
			using (MemoryStream xmlStream = new MemoryStream())
			{
				// The record is serialized again into the stream that is uploaded. The position is
				// rewound to 0 so the request content is read from the start instead of from the
				// end.
				serializer.Serialize(xmlStream, hoSoSucKhoe);
				xmlStream.Position = 0L;
				// The upload endpoint comes from the HSSK_LIENTHONG_XML_URL app setting.
				string url = WebConfigurationManager.AppSettings["HSSK_LIENTHONG_XML_URL"];
				new StreamContent(xmlStream);
				// Each call fetches a token and creates a new HttpClient that carries it as the
				// Bearer authorization header.
				string hsskNewToken = await GetToken_HSSK_New();
				HttpClient httpClient = new HttpClient();
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", hsskNewToken);
				using (MultipartFormDataContent mutipart = new MultipartFormDataContent())
				{
					// The XML is attached as one file part named after MA_DOI_TUONG with an .xml
					// extension.
					mutipart.Add(CreateFileContent(xmlStream, doiTuong.MA_DOI_TUONG + ".xml", null));
					HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
					{
						Content = mutipart
					};
					// The stream is closed only after SendAsync has completed and the response
					// body has been read.
					HttpResponseMessage response = await httpClient.SendAsync(request);
					await response.Content.ReadAsStringAsync();
					xmlStream.Close();
					// A non-success status stores an audit entry with SYN_STATUS 0, logs the
					// response body as an error and returns false.
					if (!response.IsSuccessStatusCode)
					{
						try
						{
							// The audit entry stores the whole subject and the filter in the
							// database named by the TC_JOB_EHEALTH connection string.
							string connectionString = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
							await new MongoDbRepository<DAL.Mongo.DONGBO_HSSK_AUDIT>(connectionString).Collection.InsertOneAsync(new DAL.Mongo.DONGBO_HSSK_AUDIT
							{
								SYN_DATA = doiTuong,
								SYN_DATE = DateTime.Now,
								SYN_USER = userID,
								SYN_ID = filter.SYN_ID,
								SYN_STATUS = 0,
								SYN_FILTER = filter
							}, null, default(System.Threading.CancellationToken));
						}
						catch (Exception exception)
						{
							// Logging here keeps an audit failure from escaping, so the HTTP
							// outcome still decides the result.
							log.Error(exception);
						}
						// The body is read again so the server's explanation appears in the error
						// log next to MA_DOI_TUONG and PID.
						string responseBody = await response.Content.ReadAsStringAsync();
						log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiet: {2}", doiTuong.MA_DOI_TUONG, doiTuong.PID, responseBody);
						result = false;
					}
					else
					{
						// On success, the response body is logged at info level before the audit
						// entry with SYN_STATUS 1 is written.
						string responseBody = await response.Content.ReadAsStringAsync();
						log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong. Chi tiet: {2}", doiTuong.MA_DOI_TUONG, doiTuong.PID, responseBody);
						try
						{
							string connectionString = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
							await new MongoDbRepository<DAL.Mongo.DONGBO_HSSK_AUDIT>(connectionString).Collection.InsertOneAsync(new DAL.Mongo.DONGBO_HSSK_AUDIT
							{
								SYN_DATA = doiTuong,
								SYN_DATE = DateTime.Now,
								SYN_USER = userID,
								SYN_ID = filter.SYN_ID,
								SYN_STATUS = 1,
								SYN_FILTER = filter
							}, null, default(System.Threading.CancellationToken));
						}
						catch (Exception exception)
						{
							log.Error(exception);
						}
						// True is returned even when the audit write above failed, because that
						// exception was caught and logged.
						result = true;
					}
				}
			}
			return result;
		}
	}
}

/*
 * Builds an HL7 FHIR R4 document Bundle from one vaccination subject record and that subject's
 * vaccination history, serializes it to XML and posts it with a bearer token to a remote
 * health-record service. GuiThongTinSangHSSK_HL7R4 first looks up address units, ethnicity and
 * facility data through business objects that share the class's context. It then adds a
 * Composition, a Patient and two RelatedPerson entries. For each history row it adds an
 * Immunization followed by its Observation entries. Resources point at each other through
 * "Type/id" strings built from fresh GUIDs, so each id is assigned before any reference to it is
 * built. On a success status the method logs the result and writes an audit document to MongoDB.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.EHealth;
using DAL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using Newtonsoft.Json;
using System.Web.Security;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using log4net;
using DAL.Mongo;
using MongoDB.Driver;
using MongoDB.Bson.Serialization.Attributes;
using Hl7.Fhir.Serialization;
using Hl7.Fhir.Model;

namespace Business.Business
{
    public partial class EHealthBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns true only when the POST gets a success status code and false on any other
        /// status. A failed audit insert is logged and does not change the result. Exceptions
        /// thrown by the lookups or by the HTTP call are not caught here and reach the caller. Each
        /// call generates new GUIDs for every resource, so sending the same subject twice produces
        /// different resource ids; only the identifiers stay stable between sends.
        /// </summary>
        public async Task<bool> GuiThongTinSangHSSK_HL7R4(Model.TCMR.DOI_TUONG_2 doiTuong)
        {
            // Every lookup object is built over the same context field, so all reads in this
            // method go through one shared context.
            TinhBusiness tinhBusiness = new TinhBusiness(context);
            HuyenBusiness huyenBusiness = new HuyenBusiness(context);
            XaBusiness xaBusiness = new XaBusiness(context);
            ThonApBusiness thonApBusiness = new ThonApBusiness(context);
            DanTocBusiness danTocBusiness = new DanTocBusiness(context);

            DoiTuong2Business doiTuongBusiness = new DoiTuong2Business(context);
            CosotiemchungBusiness cosoBusiness = new CosotiemchungBusiness(context);
            LichSuTiem2Business lichSuTiem2Business = new LichSuTiem2Business(context);
            VacXin2Business vacXin2Business = new VacXin2Business(context);
            PhanUngTiemNewBusiness phanUngTiemNewBusiness = new PhanUngTiemNewBusiness(context); 
            LichSuTiemKhangNguyenBusiness lichSuTiemKhangNguyenBusiness = new LichSuTiemKhangNguyenBusiness(context);
            XuTriSauTiemBusiness xuTriSauTiemBusiness = new XuTriSauTiemBusiness(context);

            // Permanent-address units; their GSO_ID and names become the province, district and
            // commune codings of the Home address below.
            var tinh = tinhBusiness.GetTinhById(doiTuong.TINH_ID);
            var huyen = huyenBusiness.GetHuyenById(doiTuong.HUYEN_ID);
            var xa = xaBusiness.GetXaById(doiTuong.XA_ID);

            if (doiTuong.THON_AP_ID != null)
            {
                thonApBusiness.GetThonApById((int)doiTuong.THON_AP_ID);
            }

            // Registered-address units, used for the codings of the Temp address. These three ids
            // are cast to int before the lookups.
            var tinhHienTai = tinhBusiness.GetTinhById((int)doiTuong.TINH_DANG_KY_ID);
            var huyenHienTai = huyenBusiness.GetHuyenById((int)doiTuong.HUYEN_DANG_KY_ID);
            var xaHienTai = xaBusiness.GetXaById((int)doiTuong.XA_DANG_KY_ID);

            if (doiTuong.THON_AP_DANG_KY_ID != null)
            {
                thonApBusiness.GetThonApById((int)doiTuong.THON_AP_DANG_KY_ID);
            }
            // The ethnicity record supplies only the display name; the code sent is DAN_TOC_ID
            // itself.
            var danToc = danTocBusiness.GetDanTocById(doiTuong.DAN_TOC_ID);
            DuLieuLienThongYTeDuPhong duLieuLienThong = new DuLieuLienThongYTeDuPhong();
            // This facility code becomes the value of the patient's MaBenhNhan identifier, added
            // after the vaccination-status extensions.
            string maCSKCB = await GetMaCSKCB(doiTuong.CO_SO_ID);
            if (string.IsNullOrEmpty(duLieuLienThong.MaCSKCB))
            {
                duLieuLienThong.MaCSKCB = string.Empty;
            }
            doiTuongBusiness.GetDsLichSuTiemChung(doiTuong.DOI_TUONG_2_ID, false);
            // Each row of this list becomes one Immunization plus its Observations. If the list is
            // empty, the bundle holds only the Composition, the Patient and the two RelatedPerson
            // entries.
            List<Model.TCMR.LICH_SU_TIEM_2> dsLichSuTiem = lichSuTiem2Business.GetDsLichSuTiemByDoiTuongId(doiTuong.DOI_TUONG_2_ID);
            Bundle bundle = new Bundle();
            // A Document-type bundle is stamped with local time; the Composition is added as its
            // first entry, which FHIR document bundles require.
            bundle.Type = Bundle.BundleType.Document;
            DateTime now = DateTime.Now;
            bundle.Timestamp = (now);
   
            /// Khai báo thông tin bệnh nhân
            Bundle.EntryComponent patientEntry = new Bundle.EntryComponent();
            Patient patient = new Patient();
            // A random id is assigned here, before the Patient is filled, because the Composition
            // section, the RelatedPersons and each Immunization reference "Patient/" plus this id.
            patient.Id = Guid.NewGuid().ToString();

            // PID is the patient identifier that stays stable across sends, unlike the random
            // resource id.
            Identifier patientId = new Identifier("http://hssk.kcb.vn/identifier", doiTuong.PID);
            patient.Identifier = new List<Identifier>() { patientId };

            /// Khai báo người thân
            Bundle.EntryComponent fatherEntry = new Bundle.EntryComponent();
            // Both RelatedPerson objects get their ids now so that the Patient's link entries can
            // reference them before the objects themselves are filled in.
            RelatedPerson person = new RelatedPerson();
            person.Id = Guid.NewGuid().ToString();
            Bundle.EntryComponent motherEntry = new Bundle.EntryComponent();

            RelatedPerson mother = new RelatedPerson();
            mother.Id = Guid.NewGuid().ToString();

            /// Khai báo thong tin composition
            Bundle.EntryComponent compositionEntry = new Bundle.EntryComponent();
            // The Composition is the document header; each vaccination row adds another section to
            // it later in the loop.
            Composition com = new Composition();
            com.Status = CompositionStatus.Final;
            com.Id = Guid.NewGuid().ToString();
            // The date is taken from FhirDateTime's string form of the current local time.
            com.Date = new FhirDateTime(DateTime.Now).Value;
            CodeableConcept type = new CodeableConcept();
            type.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/LoaiHssk", "HSSK_TC", "Thông tin lịch sử tiêm chủng"));
            type.Text = "Thông tin lịch sử tiêm chủng";
            com.Type = type;
            com.Author.Add(new ResourceReference { Display = "MOH" });
            // String concatenation with a null HO_TEN leaves just the fixed prefix.
            com.Title = "Thông tin lịch sử tiêm chủng bệnh nhân " + doiTuong.HO_TEN;

            // The first section only points at the patient through a relative "Patient/{id}"
            // reference.
            Composition.SectionComponent section = new Composition.SectionComponent();
            section.Title = "Thông tin định danh";
            var subject = new ResourceReference("Patient/" + patient.Id);
            section.Entry.Add(subject);
            com.Section.Add(section);

            // Every entry's FullUrl reuses its resource's GUID, so each fullUrl and its resource
            // id carry the same value.
            compositionEntry.FullUrl = "urn:uuid:" + com.Id;
            compositionEntry.Resource = com;
            bundle.Entry.Add(compositionEntry);

            // Số mũi uốn ván mẹ đã tiêm
            Extension extensionSMDMTIV = new Extension();
            extensionSMDMTIV.Url = "http://dmdc.kcb.vn/extension/TTBN/soMuiUV";
            // A null count is sent as "0". The value goes out as a string, e.g. 2 doses becomes
            // "2".
            extensionSMDMTIV.Value = new FhirString((doiTuong.SO_MUI_UVSS_ME_TIEM ?? 0).ToString());
            patient.Extension.Add(extensionSMDMTIV);

            // Ngày bảo vệ UVSS
            Extension extensionNBVTCUVSS = new Extension();
            extensionNBVTCUVSS.Url = "http://dmdc.kcb.vn/extension/TTBN/ngayUVSS";
            // The date is filled only when TRE_DUOC_BAO_VE_UVSS is 1; otherwise an empty
            // FhirDateTime is sent. If the flag is 1 but NGAY_BVUVSS is null, GetValueOrDefault
            // yields DateTime.MinValue.
            extensionNBVTCUVSS.Value = doiTuong.TRE_DUOC_BAO_VE_UVSS == 1 ? new FhirDateTime(doiTuong.NGAY_BVUVSS.GetValueOrDefault()) : new FhirDateTime();
            patient.Extension.Add(extensionNBVTCUVSS);

            // Trẻ bảo vệ UVSS
            Extension extensionTreBVUVSS = new Extension();
            extensionTreBVUVSS.Url = "http://dmdc.kcb.vn/extension/TTBN/treEmBVUVSS";
            // A null flag is sent as "0", matching the date rule above, where only 1 produces a
            // date.
            extensionTreBVUVSS.Value = new FhirString((doiTuong.TRE_DUOC_BAO_VE_UVSS ?? 0).ToString());
            patient.Extension.Add(extensionTreBVUVSS);

            // Trẻ EM THUỘC TRÊN LÃNH THỔ
            Extension extensionTre = new Extension();
            extensionTre.Url = "http://dmdc.kcb.vn/extension/TTBN/TTLT";
            // This extension is always "1", whatever the record says.
            extensionTre.Value = new FhirString("1");
            patient.Extension.Add(extensionTre);

            // Extension dân tộc
            Extension extensionDanToc = new Extension();
            extensionDanToc.Url = "http://dmdc.kcb.vn/extension/dmdcdantoc";
            CodeableConcept extensionValueCodeableConceptDanToc = new CodeableConcept();
            // The coding pairs the numeric DAN_TOC_ID, as text, with the looked-up name, and the
            // same name is repeated as the concept text.
            extensionValueCodeableConceptDanToc.Coding.Add(new Coding("http://dmdc.kcb.vn/extension/dmdcdantoc", doiTuong.DAN_TOC_ID.ToString(), danToc.TEN_DAN_TOC));
            extensionValueCodeableConceptDanToc.Text = danToc.TEN_DAN_TOC;
            extensionDanToc.Value = extensionValueCodeableConceptDanToc;
            patient.Extension.Add(extensionDanToc);

            ////Tiêm chủng đầy đủ
            Extension extension_TCDD = new Extension();
            extension_TCDD.Url = "http://dmdc.kcb.vn/extension/TiemChung/TiemChungDayDu";
            // Same pattern as the tetanus flag: a null becomes "0", and the date below is sent
            // only when the value is exactly 1.
            extension_TCDD.Value = new FhirString((doiTuong.TIEM_CHUNG_DAY_DU ?? 0).ToString());
            patient.Extension.Add(extension_TCDD);

            ////Ngày tiêm chủng đầy đủ
            Extension extension_NTCDD = new Extension();
            extension_NTCDD.Url = "http://dmdc.kcb.vn/extension/TiemChung/NgayTiemChungDayDu";
            // A flag of 1 with a null date sends DateTime.MinValue; any other flag sends an empty
            // FhirDateTime.
            extension_NTCDD.Value = doiTuong.TIEM_CHUNG_DAY_DU == 1 ? new FhirDateTime(doiTuong.NGAY_TIEM_CHUNG_DAY_DU.GetValueOrDefault()) : new FhirDateTime();
            patient.Extension.Add(extension_NTCDD);

            //Dư mui bai liệt
            Extension extension_DMBL = new Extension();
            extension_DMBL.Url = "http://dmdc.kcb.vn/extension/TiemChung/DuMuiBaiLiet";
            // The polio flag and its date follow the same null-to-"0" and equals-1 rules as the
            // two extensions above.
            extension_DMBL.Value = new FhirString((doiTuong.DU_MUI_BAI_LIET ?? 0).ToString());
            patient.Extension.Add(extension_DMBL);

            //ngày Dư mui bai liệt
            Extension extension_NDMBL = new Extension();
            extension_NDMBL.Url = "http://dmdc.kcb.vn/extension/TiemChung/NgayDuMuiBaiLiet";
            extension_NDMBL.Value = doiTuong.DU_MUI_BAI_LIET == 1 ? new FhirDateTime(doiTuong.NGAY_DU_MUI_BAI_LIET.GetValueOrDefault()) : new FhirDateTime();
            patient.Extension.Add(extension_NDMBL);

            //Mã bệnh nhân
            patient.Identifier.Add(new Identifier("https://www.moh.gov.vn/identifier/MaBenhNhan", maCSKCB));

            /// Tên đối tượng
            HumanName patientName = new HumanName();
            // Only the full name text is sent; no given or family parts are split out.
            patientName.Text = doiTuong.HO_TEN;
            patient.Name.Add(patientName);

            ///Điện thoại
            ContactPoint patientPhone = new ContactPoint();
            // The subject's phone is always marked as a mobile number.
            patientPhone.System = ContactPoint.ContactPointSystem.Phone;
            patientPhone.Use = ContactPoint.ContactPointUse.Mobile;
            patientPhone.Value = doiTuong.SO_DIEN_THOAI;
            patient.Telecom.Add(patientPhone);

            // Giới tính 0 Nam | 1 Nữ
            patient.Gender = doiTuong.GIOI_TINH == 0 ? AdministrativeGender.Male : AdministrativeGender.Female;

            /// Ngày sinh
            patient.BirthDate = doiTuong.NGAY_SINH?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";

            /// Địa chỉ quê quán
            Address address_home = new Address();
            // The home address carries three DVHC-coded extensions, province then district then
            // commune, each coding GSO_ID with the unit name.
            Extension extensionTinh = new Extension();
            extensionTinh.Url = "http://dmdc.kcb.vn/extension/DiaChi/Tinh";
            var tinhCD = new CodeableConcept();
            tinhCD.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/DVHC", tinh.GSO_ID, tinh.TENTINH));
            tinhCD.Text = tinh.TENTINH;
            extensionTinh.Value = tinhCD;

            Extension extensionHuyen = new Extension();
            extensionHuyen.Url = "http://dmdc.kcb.vn/extension/DiaChi/Huyen";
            var huyenCD = new CodeableConcept();
            huyenCD.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/DVHC", huyen.GSO_ID, huyen.TENHUYEN));
            huyenCD.Text = huyen.TENHUYEN;
            extensionHuyen.Value = huyenCD;

            Extension extensionXa = new Extension();
            extensionXa.Url = "http://dmdc.kcb.vn/extension/DiaChi/Xa";
            var xaCD = new CodeableConcept();
            xaCD.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/DVHC", xa.GSO_ID, xa.TENXA));
            xaCD.Text = xa.TENXA;
            extensionXa.Value = xaCD;

            address_home.Extension.Add(extensionTinh);
            address_home.Extension.Add(extensionHuyen);
            address_home.Extension.Add(extensionXa);
            // Use Home pairs these permanent-address codings with the free-text DIA_CHI.
            address_home.Use = Address.AddressUse.Home;
            address_home.Text = doiTuong.DIA_CHI;

            /// Địa chỉ hiện tại
            Address address_now = new Address();
            // The registered address repeats the same three-extension structure using the
            // registered-address lookups.
            Extension extensionTinhHT = new Extension();
            extensionTinhHT.Url = "http://dmdc.kcb.vn/extension/DiaChi/Tinh";
            var tinhHT = new CodeableConcept();
            tinhHT.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/DVHC", tinhHienTai.GSO_ID, tinhHienTai.TENTINH));
            tinhHT.Text = tinhHienTai.TENTINH;
            extensionTinhHT.Value = tinhHT;

            Extension extensionHuyenHT = new Extension();
            extensionHuyenHT.Url = "http://dmdc.kcb.vn/extension/DiaChi/Huyen";
            var huyenHT = new CodeableConcept();
            huyenHT.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/DVHC", huyenHienTai.GSO_ID, huyenHienTai.TENHUYEN));
            huyenHT.Text = huyenHienTai.TENHUYEN;
            extensionHuyenHT.Value = huyenHT;

            Extension extensionXaHT = new Extension();
            extensionXaHT.Url = "http://dmdc.kcb.vn/extension/DiaChi/Xa";
            var xaHT = new CodeableConcept();
            xaHT.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/DVHC", xaHienTai.GSO_ID, xaHienTai.TENXA));
            xaHT.Text = xaHienTai.TENXA;
            extensionXaHT.Value = xaHT;

            address_now.Extension.Add(extensionTinhHT);
            address_now.Extension.Add(extensionHuyenHT);
            address_now.Extension.Add(extensionXaHT);
            // The registered address is tagged Temp and carries DIA_CHI_DANG_KY as text.
            address_now.Use = Address.AddressUse.Temp;
            address_now.Text = doiTuong.DIA_CHI_DANG_KY;

            // A third address, tagged Work, repeats the registered-address text with no coded
            // extensions.
            Address address_temp = new Address();
            address_temp.Use = Address.AddressUse.Work;
            address_temp.Text = doiTuong.DIA_CHI_DANG_KY;

            // Addresses are added in the order Home, Temp, Work.
            patient.Address.Add(address_home);
            patient.Address.Add(address_now);
            patient.Address.Add(address_temp);

            ///Người bảo hộ
            Patient.ContactComponent familyContact = new Patient.ContactComponent();
            // The guardian's identity number travels as a string extension on the contact, not as
            // a FHIR identifier.
            Extension extensionCMND = new Extension();
            extensionCMND.Url = "http://dmdc.kcb.vn/extension/NguoiBaoHo/CMND";
            extensionCMND.Value = new FhirString(doiTuong.CMT_NGUOI_BAO_HO);
            familyContact.Extension.Add(extensionCMND);

            CodeableConcept rel = new CodeableConcept();
            // The guardian relationship is the fixed code FTH with no display text.
            rel.Coding.Add(new Coding("http://dmdc.kcb.vn/dmdcmoiquanhegiadinh", "FTH"));
            familyContact.Relationship.Add(rel);
            familyContact.Name = new HumanName();
            familyContact.Name.Text = doiTuong.TEN_NGUOI_BAO_HO;

            ContactPoint familyContactPhone = new ContactPoint();
            familyContactPhone.System = ContactPoint.ContactPointSystem.Phone;
            familyContactPhone.Value = doiTuong.DIEN_THOAI_NGUOI_BAO_HO;
            familyContact.Telecom.Add(familyContactPhone);

            patient.Contact.Add(familyContact);
            // Tạo liên kết Patient với RelatedPerson
            Patient.LinkComponent linkfather = new Patient.LinkComponent();
            // Both links use type Refer and point at the RelatedPerson ids assigned above; the
            // RelatedPerson entries themselves are added after the Patient entry.
            linkfather.Other = new ResourceReference("RelatedPerson/" + person.Id);
            linkfather.Type = Patient.LinkType.Refer;

            Patient.LinkComponent linkmother = new Patient.LinkComponent();
            linkmother.Other = new ResourceReference("RelatedPerson/" + mother.Id);
            linkmother.Type = Patient.LinkType.Refer;

            patient.Link.Add(linkfather);
            patient.Link.Add(linkmother);

            // Thêm vào Entry
            patientEntry.FullUrl = "urn:uuid:" + patient.Id;
            // The Patient entry is added second, after the Composition entry.
            patientEntry.Resource = patient;
            bundle.Entry.Add(patientEntry);

            // The father and mother both carry the subject's MA_DINH_DANH as their identifier and
            // reference the patient back by id.
            person.Identifier.Add(new Identifier("http://hssk.kcb.vn/identifier", doiTuong.MA_DINH_DANH));
            person.Patient = new ResourceReference("Patient/" + patient.Id);
            CodeableConcept fatherCodeableConcept = new CodeableConcept();
            // The father is coded FTH and the mother MTH, with fixed display and text values.
            fatherCodeableConcept.Coding.Add(new Coding("http://dmdc.kcb.vn/dmdccskcb", "FTH", "Bố"));
            fatherCodeableConcept.Text = "bố";
            person.Relationship.Add(fatherCodeableConcept);
            HumanName fathername = new HumanName();
            fathername.Text = doiTuong.TEN_BO;
            person.Name.Add(fathername);
            // The father entry goes in third and the mother entry fourth, before any vaccination
            // entries.
            fatherEntry.FullUrl = "urn:uuid:" + person.Id;
            fatherEntry.Resource = person;
            bundle.Entry.Add(fatherEntry);

            mother.Identifier.Add(new Identifier("http://hssk.kcb.vn/identifier", doiTuong.MA_DINH_DANH));
            mother.Patient = new ResourceReference("Patient/" + patient.Id);
            CodeableConcept motherCodeableConcept = new CodeableConcept();
            motherCodeableConcept.Coding.Add(new Coding("http://dmdc.kcb.vn/dmdccskcb", "MTH", "Mẹ"));
            motherCodeableConcept.Text = "Mẹ";
            mother.Relationship.Add(motherCodeableConcept);
            HumanName mothername = new HumanName();
            mothername.Text = doiTuong.TEN_ME;
            mother.Name.Add(mothername);

            motherEntry.FullUrl = "urn:uuid:" + mother.Id;
            motherEntry.Resource = mother;
            bundle.Entry.Add(motherEntry);

            /// Thong tin lich su tiem chung
            foreach (var item in dsLichSuTiem)
            {
                // A null VACXIN_ID is passed as 0. The result is read for its TCMR value in the
                // LoaiVacXin extension.
                Model.TCMR.VACXIN_2 vaccine = vacXin2Business.GetVacXinByID(item.VACXIN_ID.GetValueOrDefault());
                // The reaction list is used twice: once joined into a description string and once
                // to create one Observation per reaction.
                List<Model.TCMR.PHAN_UNG_SAU_TIEM> dsPu = phanUngTiemNewBusiness.GetListPUSauTiemByLichSuTiemId(item.LICH_SU_TIEM_ID);

                Bundle.EntryComponent immuEntry = new Bundle.EntryComponent();
                Immunization immu = new Immunization();
                immu.Id = Guid.NewGuid().ToString();
                // LICH_SU_TIEM_ID is the identifier that stays stable for the dose between sends,
                // while immu.Id is new on each send.
                immu.Identifier = new List<Identifier>() { new Identifier("https://dmdc.kcb.vn/identifier/muiTiemID", item.LICH_SU_TIEM_ID.ToString()) };
                immu.Status = Immunization.ImmunizationStatusCodes.Completed;

                Extension extentionTrangThai = new Extension();
                extentionTrangThai.Url = "http://dmdc.kcb.vn/extension/TiemChung/TrangThai";
                // A null or 0 status is sent as code "1"; any other value is sent as its own
                // number. The display is "Đã chủng ngừa" only for 2. For example, null gives ("1",
                // "Chưa chủng ngừa"), 2 gives ("2", "Đã chủng ngừa") and 3 gives ("3", "Chưa chủng
                // ngừa").
                extentionTrangThai.Value = new CodeableConcept("http://dmdc.kcb.vn/extension/TiemChung/TrangThai", item.TRANG_THAI_MUI_TIEM.GetValueOrDefault() == 0 ? "1" : item.TRANG_THAI_MUI_TIEM.ToString(), item.TRANG_THAI_MUI_TIEM == 2 ? "Đã chủng ngừa" : "Chưa chủng ngừa");
                immu.Extension.Add(extentionTrangThai);

                Extension extentionLoaiVacXin = new Extension();
                extentionLoaiVacXin.Url = "http://dmdc.kcb.vn/extension/TiemChung/LoaiVacXin";
                extentionLoaiVacXin.Value = new FhirString(vaccine.TCMR.ToString());
                immu.Extension.Add(extentionLoaiVacXin);

                Extension extentionLoaiVacXin24 = new Extension();
                extentionLoaiVacXin24.Url = "http://dmdc.kcb.vn/extension/TiemChung/VGBBss24h";
                extentionLoaiVacXin24.Value = new FhirString(item.VGBSS_24H.ToString());
                immu.Extension.Add(extentionLoaiVacXin24);

                // Descriptions are joined with ", " and then the trailing two characters are cut.
                // For example, "Sốt" and "Sưng" become "Sốt, Sưng, " and then "Sốt, Sưng". With no
                // reactions the string stays empty and Substring is skipped.
                string doTa = "";
                if (dsPu != null && dsPu.Count > 0)
                {
                    foreach (var pu in dsPu)
                    {
                        doTa += pu.MO_TA + ", ";
                    }
                    doTa = doTa.Substring(0, doTa.Length - 2);
                }

                Extension extentionMOTAKQ = new Extension();
                extentionMOTAKQ.Url = "https://www.moh.gov.vn/extension/TiemChung/MO_TA_KET_QUA";
                extentionMOTAKQ.Value = new FhirString(doTa);
                immu.Extension.Add(extentionMOTAKQ);

                Extension extentionSEO = new Extension();
                extentionSEO.Url = "http://dmdc.kcb.vn/extension/TiemChung/CoSeo";
                extentionSEO.Value = new FhirString(item.SEO.ToString());
                immu.Extension.Add(extentionSEO);

                // A null lot number is sent as an empty string.
                immu.LotNumber = item.LO_VACXIN ?? "";
                // The vaccine name comes from a second lookup by id and serves as both the coding
                // display and the concept text, next to the id as the code.
                string tenVacXin = vacXin2Business.GetTenVacxinById(item.VACXIN_ID);
                CodeableConcept vaccineCode = new CodeableConcept();
                vaccineCode.Coding.Add(new Coding("http://dmdc.kcb.vn/CodeSystem/Vaccine", item.VACXIN_ID.ToString(), tenVacXin));
                vaccineCode.Text = tenVacXin;
                immu.VaccineCode = vaccineCode;
                immu.Patient = new ResourceReference("Patient/" + patient.Id);
                // A null injection date becomes DateTime.MinValue.
                immu.Occurrence = new FhirDateTime(item.NGAY_TIEM.GetValueOrDefault());
                // The facility is looked up by this dose's own CO_SO_ID. The Location reference
                // has an empty reference string and carries only the facility name as display.
                string tenCoSoTiem = cosoBusiness.GetCoSoByCoSoID((int)item.CO_SO_ID).TENCOSO;
                immu.Location = new ResourceReference("", tenCoSoTiem);

                // Each antigen of the dose becomes one TargetDisease in a single ProtocolApplied,
                // and every dose gets the same DoseNumber of 4.
                var ltKN = lichSuTiemKhangNguyenBusiness.GetDsLstKnByLichSuTiemId(item.LICH_SU_TIEM_ID);
                var protocol = new Immunization.ProtocolAppliedComponent();
                foreach (var kn in ltKN)
                {
                    CodeableConcept codeKN = new CodeableConcept();
                    codeKN.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/KhangNguyen", kn.KHANG_NGUYEN_ID.ToString(), kn.TEN_KHANG_NGUYEN));
                    codeKN.Text = kn.TEN_KHANG_NGUYEN;
                    protocol.TargetDisease.Add(codeKN);
                }
                protocol.DoseNumber = new PositiveInt(4);
                immu.ProtocolApplied.Add(protocol);

                immuEntry.FullUrl = "urn:uuid:" + immu.Id;
                immuEntry.Resource = immu;
                // Each dose adds its own top-level section to the Composition. That section holds
                // a nested subsection referencing this Immunization and an Appointment id
                // generated on the spot.
                var section2 = new Composition.SectionComponent();
                section2.Title = "Thông tin tiền sử tiêm chủng";

                var sectionLichHen = new Composition.SectionComponent();
                sectionLichHen.Title = "Lịch hẹn khám";
                sectionLichHen.Entry.Add(new ResourceReference("Immunization/" + immu.Id));
                sectionLichHen.Entry.Add(new ResourceReference("Appointment/" + Guid.NewGuid().ToString()));
                section2.Section.Add(sectionLichHen);

                com.Section.Add(section2);
                // Observation entries are collected here so that they can be appended to the
                // bundle right after their Immunization entry.
                Bundle.EntryComponent dsPuEntry = new Bundle.EntryComponent();
                List<Bundle.EntryComponent> dsPuEntries = new List<Bundle.EntryComponent>();

                // Each reaction becomes an Observation coded by PHAN_UNG_SAU_TIEM_ID, with the
                // result of GetMaPhanUngSauTiem as display and MO_TA as text. A ReactionComponent
                // on the Immunization points at that Observation.
                if (dsPu != null && dsPu.Count > 0)
                {
                    foreach (var pu in dsPu)
                    {
                        Observation observation = new Observation();
                        observation.Id = Guid.NewGuid().ToString();
                        observation.Status = ObservationStatus.Final;
                        var code = new CodeableConcept();
                        code.Coding.Add(new Coding("https://www.moh.gov.vn/CodeSystem/Observation", pu.PHAN_UNG_SAU_TIEM_ID.ToString(), GetMaPhanUngSauTiem(pu).ToString()));
                        code.Text = pu.MO_TA;
                        observation.Code = code;


                        Immunization.ReactionComponent reactionComponent = new Immunization.ReactionComponent();

                        reactionComponent.Detail = new ResourceReference("Observation/" + observation.Id);
                        immu.Reaction.Add(reactionComponent);

                        dsPuEntry = new Bundle.EntryComponent();
                        dsPuEntry.FullUrl = "urn:uuid:" + observation.Id;
                        dsPuEntry.Resource = observation;
                        dsPuEntries.Add(dsPuEntry);
                    }
                }
                else
                {
                    // With no reactions, one Observation with only a status is still created and
                    // referenced, so every Immunization carries at least one reaction.
                    Observation observation = new Observation();
                    observation.Id = Guid.NewGuid().ToString();
                    observation.Status = ObservationStatus.Final;
                    Immunization.ReactionComponent reactionComponent = new Immunization.ReactionComponent();
                    reactionComponent.Detail = new ResourceReference("Observation/" + observation.Id);
                    immu.Reaction.Add(reactionComponent);

                    dsPuEntry = new Bundle.EntryComponent();
                    dsPuEntry.FullUrl = "urn:uuid:" + observation.Id;
                    dsPuEntry.Resource = observation;
                    dsPuEntries.Add(dsPuEntry);
                }

                // A death-date Observation is added only when a post-vaccination handling record
                // exists and has NGAY_TU_VONG set. It is coded with the LOINC code the code labels
                // "Date and time of death".
                var xtst = xuTriSauTiemBusiness.GetXuTriSauTiemByLichSuTiemId(item.LICH_SU_TIEM_ID);
                if (xtst != null)
                {
                    if (xtst.NGAY_TU_VONG != null)
                    {
                        Observation observation = new Observation();
                        observation.Id = Guid.NewGuid().ToString();
                        observation.Status = ObservationStatus.Final;
                        observation.Value = xtst.NGAY_TU_VONG != null ? new FhirDateTime(xtst.NGAY_TU_VONG.GetValueOrDefault()) : new FhirDateTime();
                        CodeableConcept codeTime = new CodeableConcept();
                        codeTime.Coding.Add(new Coding("https://loinc.org/81956-5/", "81956-5", "Date and time of death"));
                        codeTime.Text = "Date and time of death";
                        observation.Code = codeTime;

                        Immunization.ReactionComponent pu = new Immunization.ReactionComponent();
                        pu.Detail = new ResourceReference("Observation/" + observation.Id);
                        immu.Reaction.Add(pu);

                        Bundle.EntryComponent fullUrlEntry = new Bundle.EntryComponent();
                        fullUrlEntry.FullUrl = "urn:uuid:" + observation.Id;
                        fullUrlEntry.Resource = observation;
                        dsPuEntries.Add(fullUrlEntry);
                    }
                }

                // The entry order for each dose is its Immunization followed by its Observations.
                // The full bundle is therefore Composition, Patient, father, mother, then these
                // groups in history order.
                bundle.Entry.Add(immuEntry);
                foreach (var item2 in dsPuEntries)
                {
                    bundle.Entry.Add(item2);
                }

            }

            // Serialize the Bundle to XML
            FhirXmlSerializer serializer = new FhirXmlSerializer();
            // The whole bundle is serialized to one XML string before the token is fetched.
            string xmlText = serializer.SerializeToString(bundle);


            string remoteUrl = "http://10.207.149.240:8080/hssk/tiemchung/hl7/fhir/bundle";


            // A new HttpClient is created and disposed on each call.
            using (HttpClient client = new HttpClient())
            {
                // A token is fetched on each call and sent as a Bearer authorization header.
                var syncToken = await GetToken_HSSK_New();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", syncToken);

                // The FHIR XML is sent as a UTF-8 body with content type text/plain.
                var content = new StringContent(xmlText, Encoding.UTF8, "text/plain");

                var response = await client.PostAsync(remoteUrl, content);

                string responseContent = await response.Content.ReadAsStringAsync();

                // Only the status code decides success; the response body is read only for
                // logging.
                if (response.IsSuccessStatusCode)
                {
                    log.InfoFormat("Gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK thanh cong. Chi tiet: {2}", doiTuong.MA_DOI_TUONG, doiTuong.PID, await response.Content.ReadAsStringAsync());
                    try
                    {
                        // Reading .ConnectionString throws when the TC_JOB_EHEALTH entry is
                        // absent. That exception is caught below like any other audit failure.
                        string connectString = ConfigurationManager.ConnectionStrings["TC_JOB_EHEALTH"].ConnectionString;
                        // The audit document stores the whole source record together with the
                        // local send time.
                        var auditBase = new DONGBO_HSSK_AUDIT()
                        {
                            SYN_DATA = doiTuong,
                            SYN_DATE = DateTime.Now
                        };
                        MongoDbRepository<DONGBO_HSSK_AUDIT> repository = new MongoDbRepository<DONGBO_HSSK_AUDIT>(connectString);

                        await repository.Collection.InsertOneAsync(auditBase);
                    }
                    catch(Exception ex)
                    {
                        // Audit errors are logged and swallowed, so a successful send still
                        // returns true.
                        log.Error(ex);
                    }
                    return true;
                }
                else
                {
                    log.ErrorFormat("Khong the gui thong tin doi tuong {0} voi ma PID {1} sang he thong HSSK. Chi tiet: {2}", doiTuong.MA_DOI_TUONG, doiTuong.PID, await response.Content.ReadAsStringAsync());
                    // A non-success status logs the response body and returns false without
                    // writing an audit record.
                    return false;
                }
            }
        }
    }
}

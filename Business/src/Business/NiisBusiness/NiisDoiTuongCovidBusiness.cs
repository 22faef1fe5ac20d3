/*
 * Creates, updates and reads COVID vaccination records in DOI_TUONG_2_COVID. Creation and update
 * both copy a DoiTuongCovidBO onto the entity and turn country and facility codes into ids. They
 * then pick a vaccination site from the registration commune, fold the caregiver list into fixed
 * mother, father and guardian columns, save through the inherited repository and push the record
 * to Elasticsearch by DOI_TUONG_2_ID. Update must find the live row by HSSK_ID and write Mongo
 * audit entries before it overwrites any field. Reads use Dapper SQL filtered on IS_ACTIVE = 0,
 * and Tranform turns the flat caregiver columns back into a list.
 */
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using Dapper;
using DAL;
using DAL.Mongo;
using DAL.Repository;
using Model.TCMR;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using UserInfoBO = Business.CommonBusiness.UserInfoBO;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// Business logic for DOI_TUONG_2_COVID rows on top of GenericBussiness. The class is not
    /// partial, so repository, context, All, log and GetBusiness, which are used below without a
    /// declaration here, come from the base class.
    /// </summary>
    public class NiisDoiTuongCovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Assigns no repository of its own, so repository is whatever the base constructor leaves.
        /// A call with no arguments binds here rather than to the overload below, because C#
        /// prefers the candidate that needs no default argument filled in.
        /// </summary>
        public NiisDoiTuongCovidBusiness() : base()
        {
        }

        /// <summary>
        /// A null context is passed straight to the repository.
        /// </summary>
        public NiisDoiTuongCovidBusiness(Entities context = null) : base()
        {
            // Inside this constructor, context is the parameter, which hides the inherited field.
            // The repository therefore uses the caller's context. Helpers built later from the
            // field, such as CosotiemchungBusiness and ThongBaoBusiness, use whatever the base
            // constructor put there.
            this.repository = new DoiTuong2CovidRepository(context);
        }

        /// <summary>
        /// The base constructor is expected to have set context from the connection string before
        /// the repository is built from it.
        /// </summary>
        public NiisDoiTuongCovidBusiness(string connectionString) : base(connectionString)
        {
            // Here no parameter hides the field, so the repository and every helper created later
            // from context share the same one.
            this.repository = new DoiTuong2CovidRepository(context);
        }

        /// <summary>
        /// Returns the new entity after it is saved. The steps run in a fixed order: user lookup,
        /// field copy, code-to-id lookups, approver and site selection with an optional
        /// notification, caregiver columns, creation stamps, insert and save, and finally indexing.
        /// Any lookup or parse that throws stops the method before repository.Insert is reached.
        /// </summary>
        public DOI_TUONG_2_COVID ThemMoiTreEmTiemCovid(DoiTuongCovidBO doiTuongCovidBO, string userName)
        {
            // The user and country helpers come from GetBusiness, while the site and object
            // helpers below are created on this instance's context field.
            var dmNguoiDungBusiness = GetBusiness<DmNguoidungBusiness>();
            var quocGiaBusiness = GetBusiness<QuocGiaBusiness>();
            // userInfo supplies UserID for NGUOI_TAO and the caller's site id and name for the
            // notification. It is first read at the site comparison when a site matches, and
            // otherwise at the NGUOI_TAO stamp, so a null result fails there rather than here.
            UserInfoBO userInfo = dmNguoiDungBusiness.GetUserInfoNew(userName);
            CosotiemchungBusiness cosoBusiness = new CosotiemchungBusiness(context);
            // DoiTuong2Business is used here only to generate MA_DOI_TUONG.
            DoiTuong2Business doiTuongBusiness = new DoiTuong2Business(context);
            DOI_TUONG_2_COVID doiTuongCovid = new DOI_TUONG_2_COVID();

            // The subject's name is only trimmed, not title-cased as caregiver names are, and a
            // null HO_TEN throws here. HO_TEN_EN holds the trimmed, lower-cased name passed
            // through ConvertToUnSign.
            doiTuongCovid.HO_TEN = doiTuongCovidBO.HO_TEN.Trim();
            doiTuongCovid.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongCovidBO.HO_TEN.Trim().ToLower());

            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_SINH))
            {
                // ParseExact needs the whole string to fit the pattern. dd and MM require two
                // digits, so "3/7/2015" throws FormatException. The '/' in the pattern matches
                // CurrentCulture's date separator, so "03/07/2015" parses only under a culture
                // whose separator is '/'. The same holds for every ParseExact below.
                doiTuongCovid.NGAY_SINH = DateTime.ParseExact(doiTuongCovidBO.NGAY_SINH, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }

            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_BVUVSS))
            {
                // An empty NGAY_BVUVSS leaves the date null on the new record.
                doiTuongCovid.NGAY_BVUVSS = DateTime.ParseExact(doiTuongCovidBO.NGAY_BVUVSS, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }

            // NGAY_SINH.Value is read unconditionally, so a request without NGAY_SINH throws here
            // even though the parse above is optional. The generated code takes the
            // permanent-address commune and the birth year, for example 2015 for "03/07/2015".
            doiTuongCovid.MA_DOI_TUONG = doiTuongBusiness.SinhMaDoiTuong(doiTuongCovidBO.HO_KHAU_XA_ID, doiTuongCovid.NGAY_SINH.Value.Year);
            // Phone, identity number, e-mail and the other plain fields are copied as received,
            // without the trimming applied to names, so surrounding spaces are stored with them.
            doiTuongCovid.SO_DIEN_THOAI = doiTuongCovidBO.SO_DIEN_THOAI;
            // The request's CMND field is stored in MA_DINH_DANH, and the audit and the read query
            // use the same pairing.
            doiTuongCovid.MA_DINH_DANH = doiTuongCovidBO.CMND;
            doiTuongCovid.DAN_TOC_ID = (short?)doiTuongCovidBO.DAN_TOC_ID;
            // Permanent-address (HO_KHAU) ids fill TINH_ID, HUYEN_ID and XA_ID. Temporary-address
            // (TAM_TRU) ids fill the *_DANG_KY_ID columns, and the same TAM_TRU ids drive the site
            // lookup below.
            doiTuongCovid.TINH_ID = doiTuongCovidBO.HO_KHAU_TINH_ID;
            doiTuongCovid.HUYEN_ID = doiTuongCovidBO.HO_KHAU_HUYEN_ID;
            doiTuongCovid.XA_ID = doiTuongCovidBO.HO_KHAU_XA_ID;
            doiTuongCovid.DIA_CHI = doiTuongCovidBO.HO_KHAU_DIA_CHI;
            doiTuongCovid.TINH_DANG_KY_ID = doiTuongCovidBO.TAM_TRU_TINH_ID;
            doiTuongCovid.HUYEN_DANG_KY_ID = doiTuongCovidBO.TAM_TRU_HUYEN_ID;
            doiTuongCovid.XA_DANG_KY_ID = doiTuongCovidBO.TAM_TRU_XA_ID;
            doiTuongCovid.DIA_CHI_DANG_KY = doiTuongCovidBO.TAM_TRU_DIA_CHI;
            doiTuongCovid.SO_MUI_UVSS_ME_TIEM = doiTuongCovidBO.SO_MUI_UVSS_ME_TIEM;
            doiTuongCovid.TRE_DUOC_BAO_VE_UVSS = doiTuongCovidBO.TRE_DUOC_BAO_VE_UVSS;
            doiTuongCovid.NGUOI_CHAM_SOC = (short?)doiTuongCovidBO.NGUOI_CHAM_SOC;
            doiTuongCovid.GIOI_TINH = doiTuongCovidBO.GIOI_TINH;
            // New records start with NGUNG_THEO_DOI set to 0, and the update path never changes
            // it.
            doiTuongCovid.NGUNG_THEO_DOI = (short?)0;
            doiTuongCovid.DT_T_COVID = doiTuongCovidBO.DT_T_COVID;
            doiTuongCovid.THE_BHYT = doiTuongCovidBO.THE_BHYT;
            doiTuongCovid.MA_DD_YTE = doiTuongCovidBO.MA_DD_YTE;
            // The HSSK_ID stored here is the key that CapNhatThongTinTreEmTiemCovid later uses to
            // find this record among live rows.
            doiTuongCovid.HSSK_ID = doiTuongCovidBO.HSSK_ID;
            doiTuongCovid.DU_MUI_COVID = doiTuongCovidBO.DU_MUI_COVID;
            doiTuongCovid.EMAIL = doiTuongCovidBO.EMAIL;
            doiTuongCovid.NOI_CONG_TAC = doiTuongCovidBO.NOI_CONG_TAC;
            doiTuongCovid.NGHE_NGHIEP = doiTuongCovidBO.NGHE_NGHIEP;
            // An empty country code leaves QUOC_GIA_ID null on the new record.
            if (!string.IsNullOrEmpty(doiTuongCovidBO.QUOC_GIA_ID))
            {
                // The incoming QUOC_GIA_ID is a country code. It is translated to the numeric id
                // here, and an unknown code makes quocGia null and throws.
                var quocGia = quocGiaBusiness.getQuocGiaByMa(doiTuongCovidBO.QUOC_GIA_ID);
                doiTuongCovid.QUOC_GIA_ID = quocGia.QUOC_GIA_ID;
            }
            // An empty NOI_QUAN_LY leaves the column null.
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NOI_QUAN_LY))
            {
                // NOI_QUAN_LY arrives as a facility code (MA_CSKCB) and is stored as the
                // facility's COSO_ID. An unknown code throws on the null result.
                var coSo = cosoBusiness.GetCoSoByMaCSKCB(doiTuongCovidBO.NOI_QUAN_LY);
                doiTuongCovid.NOI_QUAN_LY = coSo.COSO_ID;
            }
            // The completion date is parsed independently of DU_MUI_COVID, so a date can be stored
            // with the flag unset, or the reverse.
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_DU_MUI_COVID))
            {
                doiTuongCovid.NGAY_DU_MUI_COVID = DateTime.ParseExact(doiTuongCovidBO.NGAY_DU_MUI_COVID, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }
            // MA_COSO_DUYET stores the login name of a user attached to the approving site, not
            // the site code itself. If no site matches, the field stays unset.
            var cosoDuyet = cosoBusiness.GetCoSoByMaCSKCB(doiTuongCovidBO.MA_COSO_DUYET);
            // Unlike NOI_QUAN_LY, MA_COSO_DUYET is looked up with no emptiness check, so a null or
            // empty code still reaches GetCoSoByMaCSKCB, and the field stays unset only if that
            // lookup returns null.
            if (cosoDuyet != null)
            {
                // If the approving site has no user, user is null and reading TENDANGNHAP throws.
                var user = dmNguoiDungBusiness.GetByCoSoId(cosoDuyet.COSO_ID);
                doiTuongCovid.MA_COSO_DUYET = user.TENDANGNHAP;
            }

            // The vaccination site is looked up from the temporary (registration) address, not the
            // permanent one, filtered to sites of type DIEM_TIEM. If no site matches, CO_SO_ID is
            // left unset and no notification is sent.
            var coSoTiem = cosoBusiness.GetCoSoByParams(
                               doiTuongCovidBO.TAM_TRU_TINH_ID,
                               doiTuongCovidBO.TAM_TRU_HUYEN_ID,
                               doiTuongCovidBO.TAM_TRU_XA_ID,
                               (int?)Constants.PHAM_VI_DOI_TUONG.Xa,
                               null, 0
                    );
            if (coSoTiem != null)
            {
                // COSO_ID is cast to decimal? to fit CO_SO_ID, and the notification below casts it
                // back to int.
                doiTuongCovid.CO_SO_ID = (decimal?)coSoTiem.COSO_ID;

                // Sau khi xử lý thông tin xong nguoi dung tạo trong cơ sở khác
                // Thực hiện gửi thông báo cho cán bộ cơ sở tiêm tiếp nhận.
                if (userInfo.CoSoTiemID.HasValue && coSoTiem.COSO_ID != userInfo.CoSoTiemID)
                {
                    // The notification needs the caller to belong to a site and the chosen site to
                    // be a different one. Example: a caller from site 12 creating a record whose
                    // registration commune resolves to site 40 notifies site 40 from site 12. If
                    // the commune resolves to site 12, or the caller has no site, nothing is sent.
                    // The record is not yet saved here, so the notification carries the name and
                    // generated code but no DOI_TUONG_2_ID.
                    ThongBaoBusiness thongBaoBusiness = new ThongBaoBusiness(context);
                    // The target site id comes from CO_SO_ID just assigned, cast from decimal to
                    // int.
                    thongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuongCovid.CO_SO_ID, userInfo.TenCoSo, doiTuongCovid.HO_TEN, doiTuongCovid.MA_DOI_TUONG);
                }
            }


            // Each caregiver fills one fixed set of columns by QUAN_HE: 1 for the mother columns,
            // 2 for the father columns, and any other value for the guardian columns. If two
            // entries share a relation, the later one overwrites the earlier.
            if (doiTuongCovidBO.DS_NGUOI_CHAM_SOC != null && doiTuongCovidBO.DS_NGUOI_CHAM_SOC.Count > 0)
            {
                foreach (var nguoiChamSoc in doiTuongCovidBO.DS_NGUOI_CHAM_SOC)
                {
                    if (nguoiChamSoc.QUAN_HE == 1)
                    {
                        // HO_TEN must be non-null, because Trim is called before any check. An
                        // all-blank name becomes an empty string, which FirstLetterToUpper turns
                        // into null.
                        doiTuongCovid.TEN_ME = FirstLetterToUpper(nguoiChamSoc.HO_TEN.Trim());
                        // The unsigned form is built from the trimmed, lower-cased raw name, not
                        // from the title-cased value stored in TEN_ME.
                        doiTuongCovid.TEN_ME_EN = CommonConvert.ConvertToUnSign(nguoiChamSoc.HO_TEN.Trim().ToLower());
                        // NAM_SINH is narrowed to short?, and a missing year stays null.
                        doiTuongCovid.NAM_SINH_ME = (short?)nguoiChamSoc.NAM_SINH;
                        // Empty phone and identity numbers become null, and others are trimmed. A
                        // phone made only of spaces is not empty, so it passes the check and is
                        // stored as an empty string after Trim.
                        doiTuongCovid.DIEN_THOAI_ME = String.IsNullOrEmpty(nguoiChamSoc.SO_DIEN_THOAI) ? null : nguoiChamSoc.SO_DIEN_THOAI.Trim();
                        doiTuongCovid.CMT_ME = String.IsNullOrEmpty(nguoiChamSoc.CMND) ? null : nguoiChamSoc.CMND.Trim();
                        // The caregiver flagged MAC_DINH 1 overrides the NGUOI_CHAM_SOC value
                        // copied from the request. If several are flagged, the last one in the
                        // list wins.
                        if (nguoiChamSoc.MAC_DINH == 1)
                        {
                            doiTuongCovid.NGUOI_CHAM_SOC = 1;
                        }
                    }
                    else if (nguoiChamSoc.QUAN_HE == 2)
                    {
                        // The same column set as the mother branch, written to the father columns.
                        doiTuongCovid.TEN_BO = FirstLetterToUpper(nguoiChamSoc.HO_TEN.Trim());
                        doiTuongCovid.TEN_BO_EN = CommonConvert.ConvertToUnSign(nguoiChamSoc.HO_TEN.Trim().ToLower());
                        doiTuongCovid.NAM_SINH_BO = (short?)nguoiChamSoc.NAM_SINH;
                        doiTuongCovid.DIEN_THOAI_BO = String.IsNullOrEmpty(nguoiChamSoc.SO_DIEN_THOAI) ? null : nguoiChamSoc.SO_DIEN_THOAI.Trim();
                        doiTuongCovid.CMT_BO = String.IsNullOrEmpty(nguoiChamSoc.CMND) ? null : nguoiChamSoc.CMND.Trim();
                        if (nguoiChamSoc.MAC_DINH == 1)
                        {
                            doiTuongCovid.NGUOI_CHAM_SOC = 2;
                        }
                    }
                    else
                    {
                        // Guardian columns are filled the same way. The read path later labels
                        // them QUAN_HE 3, whatever relation value arrived here.
                        doiTuongCovid.TEN_NGUOI_BAO_HO = FirstLetterToUpper(nguoiChamSoc.HO_TEN.Trim());
                        doiTuongCovid.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(nguoiChamSoc.HO_TEN.Trim().ToLower());
                        doiTuongCovid.NAM_SINH_NGUOI_BAO_HO = (short?)nguoiChamSoc.NAM_SINH;
                        doiTuongCovid.DIEN_THOAI_NGUOI_BAO_HO = String.IsNullOrEmpty(nguoiChamSoc.SO_DIEN_THOAI) ? null : nguoiChamSoc.SO_DIEN_THOAI.Trim();
                        doiTuongCovid.CMT_NGUOI_BAO_HO = String.IsNullOrEmpty(nguoiChamSoc.CMND) ? null : nguoiChamSoc.CMND.Trim();
                        if (nguoiChamSoc.MAC_DINH == 1)
                        {
                            doiTuongCovid.NGUOI_CHAM_SOC = 3;
                        }
                    }
                }
            }

            // IS_ACTIVE 0 marks a live row. Every lookup in this class filters on IS_ACTIVE = 0,
            // so a different value would hide the record.
            doiTuongCovid.IS_ACTIVE = 0;
            // NGAY_TAO uses the server's local clock.
            doiTuongCovid.NGAY_TAO = DateTime.Now;
            doiTuongCovid.NGUOI_TAO = userInfo.UserID;
            // NGUON_TAO marks rows created through this API path.
            doiTuongCovid.NGUON_TAO = "api";
            // Insert and Save have no try here. A save failure reaches the caller without the
            // logging that the update path adds, and the indexing step below does not run.
            repository.Insert(doiTuongCovid);
            repository.Save();
            // Indexing runs only after the row is saved, so DOI_TUONG_2_ID is already populated.
            // An indexing failure is logged and does not undo the insert, so the search index may
            // lag the database.
            try
            {
                // A new ElasticsearchBusiness is built for each call and is given only the saved
                // id.
                var elasticsearchBusiness = new Elasticsearch.ElasticsearchBusiness();
                elasticsearchBusiness.CovidDongBoTheoDoiTuong(doiTuongCovid.DOI_TUONG_2_ID);
            }
            catch (Exception ex) { log.Error(ex); }
            // The returned entity is the one just inserted, including the generated MA_DOI_TUONG
            // and the chosen CO_SO_ID.
            return doiTuongCovid;
        }

        /// <summary>
        /// ToTitleCase uses the current culture and leaves words written entirely in capitals
        /// unchanged, so "NGUYEN VAN A" stays as it is. Null or empty input returns null rather
        /// than an empty string.
        /// </summary>
        public string FirstLetterToUpper(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // Example: "nguyen van a" becomes "Nguyen Van A", and "nGUYEN" becomes "Nguyen",
                // because the rest of each word is lower-cased unless the whole word is in
                // capitals. A string of spaces is not empty, so it comes back unchanged.
                return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str);
            }

            return null;
        }

        /// <summary>
        /// Returns the first live record for the HSSK id, or null. If several rows share the id,
        /// which one is returned depends on the query order.
        /// </summary>
        public DOI_TUONG_2_COVID GetDoiTuongByHsskID(decimal hsskID)
        {
            // Rows whose HSSK_ID is null never match, since comparing null with a value is false.
            return All.Where(o => o.HSSK_ID == hsskID && o.IS_ACTIVE == 0).FirstOrDefault();
        }

        /// <summary>
        /// Updates the live record matching HSSK_ID. Audit entries are written first, then the
        /// fields are overwritten, saved and reindexed. A save failure is logged and rethrown;
        /// an indexing failure is only logged.
        /// </summary>
        public async Task CapNhatThongTinTreEmTiemCovid(DoiTuongCovidBO doiTuongCovidBO, string userName)
        {
            // userInfo is fetched before the audit because every audit entry records the caller's
            // site name and login.
            var cosoBusiness = new CosotiemchungBusiness(context);
            var dmNguoiDungBusiness = GetBusiness<DmNguoidungBusiness>();
            var quocGiaBusiness = GetBusiness<QuocGiaBusiness>();
            UserInfoBO userInfo = dmNguoiDungBusiness.GetUserInfoNew(userName);
            // Requires HSSK_ID on the input. The record is found only among rows with IS_ACTIVE 0,
            // so an inactive or unknown HSSK_ID is refused here, before the audit and any change.
            var doiTuongCovid = GetDoiTuongByHsskID(doiTuongCovidBO.HSSK_ID.Value);
            if (doiTuongCovid == null)
                throw new Exceptions.UserFriendlyException("Đối tượng không tồn tại hoặc đã bị xóa");

            // The audit runs before any field below is overwritten, because it compares the stored
            // values with the incoming ones. If it ran after the assignments, every comparison
            // would see equal values and no change would be logged. Audit failures are only
            // logged, so the update still goes ahead without an audit trail.
            try { await CovidGhiLogTacDongDuLieuDoiTuong(doiTuongCovid, doiTuongCovidBO, userInfo); }
            catch (Exception ex) { log.Error(ex); }

            // A null HO_TEN has already thrown inside the audit, where the error was only logged.
            // Here it propagates and stops the update before anything is saved.
            doiTuongCovid.HO_TEN = doiTuongCovidBO.HO_TEN.Trim();
            doiTuongCovid.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongCovidBO.HO_TEN.Trim().ToLower());

            // An empty NGAY_SINH keeps the stored birth date, even though the audit has already
            // logged it as a change to an empty value.
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_SINH))
            {
                doiTuongCovid.NGAY_SINH = DateTime.ParseExact(doiTuongCovidBO.NGAY_SINH, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }

            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_BVUVSS))
            {
                doiTuongCovid.NGAY_BVUVSS = DateTime.ParseExact(doiTuongCovidBO.NGAY_BVUVSS, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }

            // The fields copied without a guard, from here down to NGHE_NGHIEP, overwrite the
            // stored value even when the request holds null.
            doiTuongCovid.GIOI_TINH = doiTuongCovidBO.GIOI_TINH;
            doiTuongCovid.SO_DIEN_THOAI = doiTuongCovidBO.SO_DIEN_THOAI;
            doiTuongCovid.MA_DINH_DANH = doiTuongCovidBO.CMND;
            // DAN_TOC_ID.Value is read here, so a null ethnicity throws on update, although
            // creation accepts null.
            doiTuongCovid.DAN_TOC_ID = (short?)doiTuongCovidBO.DAN_TOC_ID.Value;
            // Address ids follow the same permanent and temporary split as on creation.
            doiTuongCovid.TINH_ID = doiTuongCovidBO.HO_KHAU_TINH_ID;
            doiTuongCovid.HUYEN_ID = doiTuongCovidBO.HO_KHAU_HUYEN_ID;
            doiTuongCovid.XA_ID = doiTuongCovidBO.HO_KHAU_XA_ID;
            doiTuongCovid.DIA_CHI = doiTuongCovidBO.HO_KHAU_DIA_CHI;
            doiTuongCovid.TINH_DANG_KY_ID = doiTuongCovidBO.TAM_TRU_TINH_ID;
            doiTuongCovid.HUYEN_DANG_KY_ID = doiTuongCovidBO.TAM_TRU_HUYEN_ID;
            doiTuongCovid.XA_DANG_KY_ID = doiTuongCovidBO.TAM_TRU_XA_ID;
            doiTuongCovid.DIA_CHI_DANG_KY = doiTuongCovidBO.TAM_TRU_DIA_CHI;
            // Unlike creation, the update copies no NGUOI_CHAM_SOC from the request. The stored
            // value changes only through a caregiver flagged MAC_DINH 1 in the loop below.
            doiTuongCovid.SO_MUI_UVSS_ME_TIEM = doiTuongCovidBO.SO_MUI_UVSS_ME_TIEM;
            doiTuongCovid.TRE_DUOC_BAO_VE_UVSS = doiTuongCovidBO.TRE_DUOC_BAO_VE_UVSS;
            doiTuongCovid.DT_T_COVID = doiTuongCovidBO.DT_T_COVID;
            doiTuongCovid.THE_BHYT = doiTuongCovidBO.THE_BHYT;
            doiTuongCovid.MA_DD_YTE = doiTuongCovidBO.MA_DD_YTE;
            doiTuongCovid.NOI_CONG_TAC = doiTuongCovidBO.NOI_CONG_TAC;
            doiTuongCovid.EMAIL = doiTuongCovidBO.EMAIL;
            doiTuongCovid.NGHE_NGHIEP = doiTuongCovidBO.NGHE_NGHIEP;
            // As on creation, an unknown country or facility code throws on the null lookup
            // result. Here, though, an empty code keeps the stored value instead of leaving it
            // null.
            if (!string.IsNullOrEmpty(doiTuongCovidBO.QUOC_GIA_ID))
            {
                var quocGia = quocGiaBusiness.getQuocGiaByMa(doiTuongCovidBO.QUOC_GIA_ID);
                doiTuongCovid.QUOC_GIA_ID = quocGia.QUOC_GIA_ID;
            }
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NOI_QUAN_LY))
            {
                var coSo = cosoBusiness.GetCoSoByMaCSKCB(doiTuongCovidBO.NOI_QUAN_LY);
                doiTuongCovid.NOI_QUAN_LY = coSo.COSO_ID;
            }
            // Unlike the date below, DU_MUI_COVID is always copied, so a null in the request
            // clears the stored value.
            doiTuongCovid.DU_MUI_COVID = doiTuongCovidBO.DU_MUI_COVID;
            // An empty NGAY_DU_MUI_COVID keeps the stored date rather than clearing it.
            if (!string.IsNullOrEmpty(doiTuongCovidBO.NGAY_DU_MUI_COVID))
            {
                doiTuongCovid.NGAY_DU_MUI_COVID = DateTime.ParseExact(doiTuongCovidBO.NGAY_DU_MUI_COVID, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }

            // The site lookup repeats the creation logic with the new registration ids.
            var coSoTiem = cosoBusiness.GetCoSoByParams(
                               doiTuongCovidBO.TAM_TRU_TINH_ID,
                               doiTuongCovidBO.TAM_TRU_HUYEN_ID,
                               doiTuongCovidBO.TAM_TRU_XA_ID,
                               (int?)Constants.PHAM_VI_DOI_TUONG.Xa,
                               null, 0
                    );
            // If no site matches the new registration address, the previous CO_SO_ID is kept.
            // Unlike creation, the update sends no notification.
            if (coSoTiem != null)
            {
                doiTuongCovid.CO_SO_ID = (decimal?)coSoTiem.COSO_ID;
            }

            // The approver lookup also repeats the creation logic. When no site matches, the
            // stored MA_COSO_DUYET is kept.
            var cosoDuyet = cosoBusiness.GetCoSoByMaCSKCB(doiTuongCovidBO.MA_COSO_DUYET);
            if (cosoDuyet != null)
            {
                var user = dmNguoiDungBusiness.GetByCoSoId(cosoDuyet.COSO_ID);
                doiTuongCovid.MA_COSO_DUYET = user.TENDANGNHAP;
            }

            // The same caregiver mapping as on creation. Relations missing from the list keep
            // their stored columns, since nothing here clears them.
            if (doiTuongCovidBO.DS_NGUOI_CHAM_SOC != null && doiTuongCovidBO.DS_NGUOI_CHAM_SOC.Count > 0)
            {
                foreach (var nguoiChamSoc in doiTuongCovidBO.DS_NGUOI_CHAM_SOC)
                {
                    if (nguoiChamSoc.QUAN_HE == 1)
                    {
                        doiTuongCovid.TEN_ME = FirstLetterToUpper(nguoiChamSoc.HO_TEN.Trim());
                        doiTuongCovid.TEN_ME_EN = CommonConvert.ConvertToUnSign(nguoiChamSoc.HO_TEN.Trim().ToLower());
                        doiTuongCovid.NAM_SINH_ME = (short?)nguoiChamSoc.NAM_SINH;
                        doiTuongCovid.DIEN_THOAI_ME = String.IsNullOrEmpty(nguoiChamSoc.SO_DIEN_THOAI) ? null : nguoiChamSoc.SO_DIEN_THOAI.Trim();
                        doiTuongCovid.CMT_ME = String.IsNullOrEmpty(nguoiChamSoc.CMND) ? null : nguoiChamSoc.CMND.Trim();
                        // The stored NGUOI_CHAM_SOC is not reset first. A list with no flagged
                        // entry therefore keeps the old default caregiver, even if that relation
                        // is no longer in the list.
                        if (nguoiChamSoc.MAC_DINH == 1)
                        {
                            doiTuongCovid.NGUOI_CHAM_SOC = 1;
                        }
                    }
                    else if (nguoiChamSoc.QUAN_HE == 2)
                    {
                        doiTuongCovid.TEN_BO = FirstLetterToUpper(nguoiChamSoc.HO_TEN.Trim());
                        doiTuongCovid.TEN_BO_EN = CommonConvert.ConvertToUnSign(nguoiChamSoc.HO_TEN.Trim().ToLower());
                        doiTuongCovid.NAM_SINH_BO = (short?)nguoiChamSoc.NAM_SINH;
                        doiTuongCovid.DIEN_THOAI_BO = String.IsNullOrEmpty(nguoiChamSoc.SO_DIEN_THOAI) ? null : nguoiChamSoc.SO_DIEN_THOAI.Trim();
                        doiTuongCovid.CMT_BO = String.IsNullOrEmpty(nguoiChamSoc.CMND) ? null : nguoiChamSoc.CMND.Trim();
                        if (nguoiChamSoc.MAC_DINH == 1)
                        {
                            doiTuongCovid.NGUOI_CHAM_SOC = 2;
                        }
                    }
                    else
                    {
                        doiTuongCovid.TEN_NGUOI_BAO_HO = FirstLetterToUpper(nguoiChamSoc.HO_TEN.Trim());
                        doiTuongCovid.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(nguoiChamSoc.HO_TEN.Trim().ToLower());
                        doiTuongCovid.NAM_SINH_NGUOI_BAO_HO = (short?)nguoiChamSoc.NAM_SINH;
                        doiTuongCovid.DIEN_THOAI_NGUOI_BAO_HO = String.IsNullOrEmpty(nguoiChamSoc.SO_DIEN_THOAI) ? null : nguoiChamSoc.SO_DIEN_THOAI.Trim();
                        doiTuongCovid.CMT_NGUOI_BAO_HO = String.IsNullOrEmpty(nguoiChamSoc.CMND) ? null : nguoiChamSoc.CMND.Trim();
                        if (nguoiChamSoc.MAC_DINH == 1)
                        {
                            doiTuongCovid.NGUOI_CHAM_SOC = 3;
                        }
                    }
                }
            }

            // NGUOI_TAO and NGAY_TAO are left untouched; only the modification fields are stamped.
            doiTuongCovid.NGAY_SUA = DateTime.Now;
            // NGUOI_SUA takes the caller's user id from userInfo.
            doiTuongCovid.NGUOI_SUA = userInfo.UserID;
            doiTuongCovid.NGUON_SUA = "api";
            // Save errors are logged and rethrown, so the indexing step below runs only after a
            // successful save.
            try
            {
                repository.Update(doiTuongCovid);
                repository.Save();
            }
            catch (Exception ex) { log.Error(ex); throw; }
            try
            {
                // Indexing uses the same id as on creation and runs only once the save above has
                // returned.
                var elasticsearchBusiness = new Elasticsearch.ElasticsearchBusiness();
                elasticsearchBusiness.CovidDongBoTheoDoiTuong(doiTuongCovid.DOI_TUONG_2_ID);
            }
            catch (Exception ex) { log.Error(ex); }
        }

        /// <summary>
        /// Returns the live record with the given object code. The hint asks Oracle to use the
        /// MA_DOI_TUONG index. QueryFirstAsync is expected to fail when no row matches.
        /// </summary>
        public async Task<DOI_TUONG_2_COVID> CovidGetByMaDoiTuong(string MaDoiTuong)
        {
            // The bind variable name must match the anonymous object's property MaDoiTuong.
            string sql = @"SELECT /*+ index(d DOI_TUONG_MA_DOI_TUONG) */ d.*
                                FROM doi_tuong_2_covid d
                                WHERE d.is_active = 0 and d.ma_doi_tuong = :MaDoiTuong";
            // Dapper matches the selected column names to the entity's property names, so d.*
            // fills each property whose name equals a column.
            return await this.QueryFirstAsync<DOI_TUONG_2_COVID>(sql, new { MaDoiTuong = MaDoiTuong });
        }

        /// <summary>
        /// Writes one DATA_AUDIT document to Mongo per changed field and returns whether any field
        /// changed. It must be called with doiTuongCovid still holding the stored values. Each
        /// insert is awaited in turn, so a failure stops the remaining fields from being logged,
        /// and entries already written stay.
        /// </summary>
        public async Task<bool> CovidGhiLogTacDongDuLieuDoiTuong(DOI_TUONG_2_COVID doiTuongCovid, DoiTuongCovidBO doiTuongCovidBO, UserInfoBO userInfo)
        {
            // isDirty is set just before each entry is built. If an insert then throws, the method
            // exits with the exception and never returns the flag.
            bool isDirty = false;
            // DataAudit is reused across branches, and each branch replaces it with a new object
            // before inserting.
            DATA_AUDIT DataAudit;
            // A single timestamp is shared by every entry of this call, so one update's changes
            // can be grouped by CHANGED_DATE.
            DateTime ChangeDate = DateTime.Now;

            #region Lưu thay đổi Thông tin chung 
            // The comparison uses the trimmed input, but NEW_VALUE records the raw input. Trailing
            // spaces alone therefore do not produce an entry.
            if (doiTuongCovid.HO_TEN != doiTuongCovidBO.HO_TEN.Trim())
            {
                isDirty = true;
                // Each entry records the row id, the caller's site name and login, the column name
                // with its display label, the table, and the old and new values as text. Every
                // later branch follows the same shape.
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HO_TEN",
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ và tên",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.HO_TEN,
                    NEW_VALUE = doiTuongCovidBO.HO_TEN
                };
                // A fresh MongoDbRepository is created for every entry and nothing is batched, so
                // five changed fields mean five separate InsertOneAsync calls, awaited one after
                // another.
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // Dates are compared as dd/MM/yyyy text, so a time-of-day difference is ignored. A
            // null stored birth date throws here, and an empty incoming date always counts as a
            // change.
            if (!doiTuongCovid.NGAY_SINH.Value.ToString("dd/MM/yyyy").Equals(doiTuongCovidBO.NGAY_SINH, StringComparison.CurrentCulture))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGAY_SINH",
                    CHANGED_COLUMN_DISPLAY_NAME = "Ngày sinh",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.NGAY_SINH.Value.ToString("dd/MM/yyyy"),
                    NEW_VALUE = doiTuongCovidBO.NGAY_SINH
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // This two-sided check treats null and a value as different in either direction. Two
            // nulls are equal. Null against "" counts as a change, because "".Equals(null) is
            // false.
            if ((doiTuongCovid.SO_DIEN_THOAI != null
                && !doiTuongCovid.SO_DIEN_THOAI.Equals(doiTuongCovidBO.SO_DIEN_THOAI))
                || (doiTuongCovidBO.SO_DIEN_THOAI != null
                && !doiTuongCovidBO.SO_DIEN_THOAI.Equals(doiTuongCovid.SO_DIEN_THOAI)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_DIEN_THOAI",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.SO_DIEN_THOAI,
                    NEW_VALUE = doiTuongCovidBO.SO_DIEN_THOAI
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // The identity number is checked like the phone. Example: stored "123" against
            // incoming "123 " is logged, because neither side is trimmed here, and the update then
            // stores the incoming value as received.
            if ((doiTuongCovid.MA_DINH_DANH != null
                && !doiTuongCovid.MA_DINH_DANH.Equals(doiTuongCovidBO.CMND))
                || (doiTuongCovidBO.CMND != null
                && !doiTuongCovidBO.CMND.Equals(doiTuongCovid.MA_DINH_DANH)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "MA_DINH_DANH",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.MA_DINH_DANH,
                    NEW_VALUE = doiTuongCovidBO.CMND
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // Ethnicity is logged by name, not id. Each non-null id is looked up, and a missing
            // name becomes an empty string.
            if (doiTuongCovid.DAN_TOC_ID != doiTuongCovidBO.DAN_TOC_ID)
            {
                isDirty = true;
                // Names are looked up only after a difference is found. A null result from
                // GetDanTocById would throw when TEN_DAN_TOC is read.
                DanTocBusiness danTocBusiness = new DanTocBusiness(context);
                var danTocOld = (doiTuongCovid.DAN_TOC_ID != null) ? danTocBusiness.GetDanTocById((short)doiTuongCovid.DAN_TOC_ID).TEN_DAN_TOC : string.Empty;
                var danTocNew = (doiTuongCovidBO.DAN_TOC_ID != null) ? danTocBusiness.GetDanTocById((short)doiTuongCovidBO.DAN_TOC_ID).TEN_DAN_TOC : string.Empty;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DAN_TOC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Dân tộc",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = danTocOld,
                    NEW_VALUE = danTocNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // A district or province id change is logged by the names returned for the old and new
            // ids.
            if (doiTuongCovid.TINH_ID != doiTuongCovidBO.HO_KHAU_TINH_ID)
            {
                // The lifted != treats a stored 5 against an incoming null as a change, and null
                // against null as equal.
                isDirty = true;
                TinhBusiness tinhBusiness = new TinhBusiness(context);
                // Both permanent-address ids go to the name lookup as they are, including null.
                var tinhOld = tinhBusiness.GetTenTinhByTinhID(doiTuongCovid.TINH_ID);
                var tinhNew = tinhBusiness.GetTenTinhByTinhID(doiTuongCovidBO.HO_KHAU_TINH_ID);
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TINH_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = tinhOld,
                    NEW_VALUE = tinhNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // The district and commune checks repeat the province pattern with their own name
            // lookups.
            if (doiTuongCovid.HUYEN_ID != doiTuongCovidBO.HO_KHAU_HUYEN_ID)
            {
                isDirty = true;
                HuyenBusiness huyenBusiness = new HuyenBusiness(context);
                var huyenOld = huyenBusiness.GetTenHuyenByHuyenID(doiTuongCovid.HUYEN_ID);
                var huyenNew = huyenBusiness.GetTenHuyenByHuyenID(doiTuongCovidBO.HO_KHAU_HUYEN_ID);
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HUYEN_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = huyenOld,
                    NEW_VALUE = huyenNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            if (doiTuongCovid.XA_ID != doiTuongCovidBO.HO_KHAU_XA_ID)
            {
                isDirty = true;
                XaBusiness xaBusiness = new XaBusiness(context);
                var xaOld = xaBusiness.GetTenXaByXaID(doiTuongCovid.XA_ID);
                var xaNew = xaBusiness.GetTenXaByXaID(doiTuongCovidBO.HO_KHAU_XA_ID);
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "XA_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Hộ khẩu)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = xaOld,
                    NEW_VALUE = xaNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // Both counts are widened to int? so that null compares equal to null and unequal to
            // any number. For example, stored 2 against incoming null logs "2" → "".
            var soMuiUvDaTiem = doiTuongCovid.SO_MUI_UV_DA_TIEM.HasValue ? (int)doiTuongCovid.SO_MUI_UV_DA_TIEM : (int?)null;
            var soMuiUvssMeTiem = doiTuongCovidBO.SO_MUI_UVSS_ME_TIEM.HasValue ? (int)doiTuongCovidBO.SO_MUI_UVSS_ME_TIEM : (int?)null;
            if (soMuiUvDaTiem != soMuiUvssMeTiem)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "SO_MUI_UV_DA_TIEM",
                    CHANGED_COLUMN_DISPLAY_NAME = "Số mũi uốn ván đã tiêm",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = (doiTuongCovid.SO_MUI_UV_DA_TIEM == null) ? "" : doiTuongCovid.SO_MUI_UV_DA_TIEM.ToString(),
                    NEW_VALUE = (doiTuongCovidBO.SO_MUI_UVSS_ME_TIEM == null) ? "" : doiTuongCovidBO.SO_MUI_UVSS_ME_TIEM.ToString(),
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            if (doiTuongCovid.TINH_DANG_KY_ID != doiTuongCovidBO.TAM_TRU_TINH_ID)
            {
                isDirty = true;
                TinhBusiness tinhBusiness = new TinhBusiness(context);
                // A null stored registration id logs an empty string. The same applies to the
                // district and commune checks below.
                var tinhDangKyTiemChungOld = doiTuongCovid.TINH_DANG_KY_ID != null ? tinhBusiness.GetTenTinhByTinhID((int)doiTuongCovid.TINH_DANG_KY_ID) : string.Empty;
                // Only the stored side is guarded against null here. The incoming id goes to the
                // lookup as it is.
                var tinhDangKyTiemChungNew = tinhBusiness.GetTenTinhByTinhID(doiTuongCovidBO.TAM_TRU_TINH_ID);
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TINH_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = tinhDangKyTiemChungOld,
                    NEW_VALUE = tinhDangKyTiemChungNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            if (doiTuongCovid.HUYEN_DANG_KY_ID != doiTuongCovidBO.TAM_TRU_HUYEN_ID)
            {
                isDirty = true;
                HuyenBusiness huyenBusiness = new HuyenBusiness(context);
                var huyenDangKyTiemChungOld = doiTuongCovid.HUYEN_DANG_KY_ID != null ? huyenBusiness.GetTenHuyenByHuyenID((int)doiTuongCovid.HUYEN_DANG_KY_ID) : string.Empty;
                var huyenDangKyTiemChungNew = huyenBusiness.GetTenHuyenByHuyenID(doiTuongCovidBO.TAM_TRU_HUYEN_ID);
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HUYEN_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = huyenDangKyTiemChungOld,
                    NEW_VALUE = huyenDangKyTiemChungNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            if (doiTuongCovid.XA_DANG_KY_ID != doiTuongCovidBO.TAM_TRU_XA_ID)
            {
                isDirty = true;
                XaBusiness xaBusiness = new XaBusiness(context);
                var xaDangKyTiemChungOld = doiTuongCovid.XA_DANG_KY_ID != null ? xaBusiness.GetTenXaByXaID((int)doiTuongCovid.XA_DANG_KY_ID) : string.Empty;
                var xaDangKyTiemChungNew = xaBusiness.GetTenXaByXaID(doiTuongCovidBO.TAM_TRU_XA_ID);
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "XA_DANG_KY_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Đăng ký tiêm)",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = xaDangKyTiemChungOld,
                    NEW_VALUE = xaDangKyTiemChungNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // The flag is shown as "Có" only for 1. Any other value, including null, is shown as
            // "Không", so a null-to-0 change logs "Không" → "Không".
            if (doiTuongCovid.TRE_DUOC_BAO_VE_UVSS != doiTuongCovidBO.TRE_DUOC_BAO_VE_UVSS)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TRE_DUOC_BAO_VE_UVSS",
                    CHANGED_COLUMN_DISPLAY_NAME = "Bảo vệ UVSS",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.TRE_DUOC_BAO_VE_UVSS == 1 ? "Có" : "Không",
                    NEW_VALUE = doiTuongCovidBO.TRE_DUOC_BAO_VE_UVSS == 1 ? "Có" : "Không"
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // Display mapping: 1 is Mẹ, 2 is Bố, and anything else, including null, is Khác. The
            // compared value is the request's NGUOI_CHAM_SOC, not the MAC_DINH override applied
            // later during the update.
            if (doiTuongCovid.NGUOI_CHAM_SOC != doiTuongCovidBO.NGUOI_CHAM_SOC)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGUOI_CHAM_SOC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Người chăm sóc",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = (doiTuongCovid.NGUOI_CHAM_SOC == 2) ? "Bố" : ((doiTuongCovid.NGUOI_CHAM_SOC == 1) ? "Mẹ" : "Khác"),
                    NEW_VALUE = (doiTuongCovidBO.NGUOI_CHAM_SOC == 2) ? "Bố" : ((doiTuongCovidBO.NGUOI_CHAM_SOC == 1) ? "Mẹ" : "Khác")
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }
            #endregion

            #region Lưu thay đổi của MẸ
            // The audit takes the first entry with QUAN_HE 1, while the update loop keeps the last
            // one. With a single entry per relation, both see the same person.
            NGUOI_CHAM_SOC me = doiTuongCovidBO.DS_NGUOI_CHAM_SOC != null ? doiTuongCovidBO.DS_NGUOI_CHAM_SOC.Where(x => x.QUAN_HE == 1).FirstOrDefault() : null;
            // A missing mother becomes "", not null. A stored null name then still logs a change
            // to "", since "".Equals(null) is false.
            var TenMeNew = (me != null) ? me.HO_TEN : "";
            // The stored name was title-cased on save, while TenMeNew is raw input, so "nguyen thi
            // b" against the stored "Nguyen Thi B" is logged as a change.
            if ((doiTuongCovid.TEN_ME != null
                && !doiTuongCovid.TEN_ME.Equals(TenMeNew, StringComparison.CurrentCulture))
                || (TenMeNew != null
                && !TenMeNew.Equals(doiTuongCovid.TEN_ME)))
            {
                // Only one half of the condition needs to hold. The first half compares with
                // CurrentCulture and the second ordinally. A name in precomposed Unicode against
                // the same name in decomposed form passes the first half but fails the second, so
                // it is still logged.
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Họ tên Mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.TEN_ME,
                    NEW_VALUE = TenMeNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // Both sides are int?, so a null and a missing value are equal and no entry is
            // written.
            int? NamSinhMeNew = me == null ? null : me.NAM_SINH;
            if ((doiTuongCovid.NAM_SINH_ME != null || NamSinhMeNew.HasValue)
                && doiTuongCovid.NAM_SINH_ME != NamSinhMeNew)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.NAM_SINH_ME != null ? doiTuongCovid.NAM_SINH_ME.ToString() : String.Empty,
                    NEW_VALUE = NamSinhMeNew.HasValue ? NamSinhMeNew.ToString() : String.Empty
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // The stored phone was trimmed on save, but the incoming one is raw here, so
            // surrounding spaces alone log a change.
            var DienThoaiMeNew = me != null ? me.SO_DIEN_THOAI : null;
            if ((doiTuongCovid.DIEN_THOAI_ME != null
                && !doiTuongCovid.DIEN_THOAI_ME.Equals(DienThoaiMeNew, StringComparison.CurrentCulture))
                || (DienThoaiMeNew != null
                && !DienThoaiMeNew.Equals(doiTuongCovid.DIEN_THOAI_ME)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.DIEN_THOAI_ME,
                    NEW_VALUE = DienThoaiMeNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // A missing mother gives null here, so a stored null identity number with no mother
            // produces no entry.
            var CMTMeNew = me != null ? me.CMND : null;
            if ((doiTuongCovid.CMT_ME != null
                && !doiTuongCovid.CMT_ME.Equals(CMTMeNew, StringComparison.CurrentCulture))
                || (CMTMeNew != null
                && !CMTMeNew.Equals(doiTuongCovid.CMT_ME)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_ME",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Mẹ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.CMT_ME,
                    NEW_VALUE = CMTMeNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }
            #endregion

            #region Lưu thay đổi của BỐ
            // The father is the first entry with QUAN_HE 2, with the same first-versus-last
            // difference from the update loop as the mother.
            NGUOI_CHAM_SOC bo = doiTuongCovidBO.DS_NGUOI_CHAM_SOC != null ? doiTuongCovidBO.DS_NGUOI_CHAM_SOC.Where(x => x.QUAN_HE == 2).FirstOrDefault() : null;
            // A missing father gives "", so a stored null name logs a change to an empty value, as
            // for the mother.
            var TenBoNew = (bo != null) ? bo.HO_TEN : "";
            if ((doiTuongCovid.TEN_BO != null
                && !doiTuongCovid.TEN_BO.Equals(TenBoNew, StringComparison.CurrentCulture))
                || (TenBoNew != null
                && !TenBoNew.Equals(doiTuongCovid.TEN_BO)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tên Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.TEN_BO,
                    NEW_VALUE = TenBoNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            int? NamSinhBoNew = bo == null ? null : bo.NAM_SINH;
            if ((doiTuongCovid.NAM_SINH_BO != null || NamSinhBoNew.HasValue)
                && doiTuongCovid.NAM_SINH_BO != NamSinhBoNew)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.NAM_SINH_BO != null ? doiTuongCovid.NAM_SINH_BO.ToString() : string.Empty,
                    NEW_VALUE = NamSinhBoNew.HasValue ? NamSinhBoNew.ToString() : string.Empty
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // A missing father gives "" here, while the mother's and guardian's phone default to
            // null. A stored null phone then logs a change to "".
            var DienThoaiBoNew = bo != null ? bo.SO_DIEN_THOAI : "";
            // Both halves compare ordinally here, unlike the mother's phone check.
            if ((doiTuongCovid.DIEN_THOAI_BO != null
                && !doiTuongCovid.DIEN_THOAI_BO.Equals(DienThoaiBoNew))
                || (DienThoaiBoNew != null
                && !DienThoaiBoNew.Equals(doiTuongCovid.DIEN_THOAI_BO)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.DIEN_THOAI_BO,
                    NEW_VALUE = DienThoaiBoNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // A missing father's identity number defaults to null, unlike his name and phone.
            var CMTBoNew = bo != null ? bo.CMND : null;
            if ((doiTuongCovid.CMT_BO != null
                && !doiTuongCovid.CMT_BO.Equals(CMTBoNew))
                || (CMTBoNew != null
                && !CMTBoNew.Equals(doiTuongCovid.CMT_BO)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_BO",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Bố",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.CMT_BO,
                    NEW_VALUE = CMTBoNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            #endregion

            #region Lưu thay đổi của NGƯỜI GIÁM HỘ
            // Only QUAN_HE 3 is read for the guardian, although the update loop writes the
            // guardian columns for any relation other than 1 and 2.
            NGUOI_CHAM_SOC nguoiBaoHo = doiTuongCovidBO.DS_NGUOI_CHAM_SOC != null ? doiTuongCovidBO.DS_NGUOI_CHAM_SOC.Where(x => x.QUAN_HE == 3).FirstOrDefault() : null;
            // A missing guardian gives null, so a stored null name with no guardian produces no
            // entry.
            var TenNguoiBaoHoNew = (nguoiBaoHo != null) ? nguoiBaoHo.HO_TEN : null;
            // The incoming guardian name is raw while the stored one was title-cased, so
            // lower-case input logs a change, as with the mother.
            if ((doiTuongCovid.TEN_NGUOI_BAO_HO != null
                && !doiTuongCovid.TEN_NGUOI_BAO_HO.Equals(TenNguoiBaoHoNew))
                || (TenNguoiBaoHoNew != null
                && !TenNguoiBaoHoNew.Equals(doiTuongCovid.TEN_NGUOI_BAO_HO)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "TEN_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Tên người bảo hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.TEN_NGUOI_BAO_HO,
                    NEW_VALUE = TenNguoiBaoHoNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // The guardian's year follows the same int? rule as the mother's, so null against a
            // missing guardian writes nothing.
            int? NamSinhNguoiBaoHoNew = nguoiBaoHo == null ? null : nguoiBaoHo.NAM_SINH;
            if ((doiTuongCovid.NAM_SINH_NGUOI_BAO_HO != null || NamSinhNguoiBaoHoNew.HasValue)
                && doiTuongCovid.NAM_SINH_NGUOI_BAO_HO != NamSinhNguoiBaoHoNew)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NAM_SINH_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Năm sinh người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.NAM_SINH_NGUOI_BAO_HO != null ? doiTuongCovid.NAM_SINH_NGUOI_BAO_HO.ToString() : string.Empty,
                    NEW_VALUE = NamSinhNguoiBaoHoNew.HasValue ? NamSinhNguoiBaoHoNew.ToString() : string.Empty
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            var DienThoaiNguoiBaoHoNew = nguoiBaoHo != null ? nguoiBaoHo.SO_DIEN_THOAI : null;
            if ((doiTuongCovid.DIEN_THOAI_NGUOI_BAO_HO != null
                && !doiTuongCovid.DIEN_THOAI_NGUOI_BAO_HO.Equals(DienThoaiNguoiBaoHoNew))
                || (DienThoaiNguoiBaoHoNew != null
                && !DienThoaiNguoiBaoHoNew.Equals(doiTuongCovid.DIEN_THOAI_NGUOI_BAO_HO)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DIEN_THOAI_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "Điện thoại người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.DIEN_THOAI_NGUOI_BAO_HO,
                    NEW_VALUE = DienThoaiNguoiBaoHoNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            var CMTNguoiBaoHoNew = nguoiBaoHo != null ? nguoiBaoHo.CMND : null;
            if ((doiTuongCovid.CMT_NGUOI_BAO_HO != null
                && !doiTuongCovid.CMT_NGUOI_BAO_HO.Equals(CMTNguoiBaoHoNew))
                || (CMTNguoiBaoHoNew != null
                && !CMTNguoiBaoHoNew.Equals(doiTuongCovid.CMT_NGUOI_BAO_HO)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "CMT_NGUOI_BAO_HO",
                    CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD Người giám hộ",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.CMT_NGUOI_BAO_HO,
                    NEW_VALUE = CMTNguoiBaoHoNew
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }
            #endregion

            #region Lưu thay đổi Thông tin Covid
            // A null on either side is written as an empty string in the entry.
            if (doiTuongCovid.DT_T_COVID != doiTuongCovidBO.DT_T_COVID)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DT_T_COVID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Đối tượng tiêm Covid",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = (doiTuongCovid.DT_T_COVID == null) ? "" : doiTuongCovid.DT_T_COVID.ToString(),
                    NEW_VALUE = (doiTuongCovidBO.DT_T_COVID == null) ? "" : doiTuongCovidBO.DT_T_COVID.ToString()
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // The update copies DU_MUI_COVID without a guard, so this entry matches what is then
            // saved, including a change to null.
            if (doiTuongCovid.DU_MUI_COVID != doiTuongCovidBO.DU_MUI_COVID)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "DU_MUI_COVID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Đủ mũi Covid",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = (doiTuongCovid.DU_MUI_COVID == null) ? "" : doiTuongCovid.DU_MUI_COVID.ToString(),
                    NEW_VALUE = (doiTuongCovidBO.DU_MUI_COVID == null) ? "" : doiTuongCovidBO.DU_MUI_COVID.ToString()
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // The completion date is compared only when one is stored. Setting a date on a record
            // that had none is never logged.
            if (doiTuongCovid.NGAY_DU_MUI_COVID != null)
            {
                // An empty incoming date fails this comparison and is logged as a change to an
                // empty value, though the update then keeps the stored date.
                if (!doiTuongCovid.NGAY_DU_MUI_COVID.Value.ToString("dd/MM/yyyy").Equals(doiTuongCovidBO.NGAY_DU_MUI_COVID, StringComparison.CurrentCulture))
                {
                    isDirty = true;
                    DataAudit = new DATA_AUDIT
                    {
                        ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                        CHANGED_BY_ORG = userInfo.TenCoSo,
                        CHANGED_BY_USER = userInfo.Username,
                        CHANGED_COLUMN = "NGAY_DU_MUI_COVID",
                        CHANGED_COLUMN_DISPLAY_NAME = "Ngày đủ mũi Covid",
                        CHANGED_DATE = ChangeDate,
                        CHANGED_TABLE = "DOI_TUONG_2_COVID",
                        OLD_VALUE = doiTuongCovid.NGAY_DU_MUI_COVID.Value.ToString("dd/MM/yyyy"),
                        NEW_VALUE = doiTuongCovidBO.NGAY_DU_MUI_COVID
                    };
                    MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                    await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
                }
            }

            // THE_BHYT uses the two-sided check, so null and empty text count as different.
            if ((doiTuongCovid.THE_BHYT != null
                && !doiTuongCovid.THE_BHYT.Equals(doiTuongCovidBO.THE_BHYT))
                || (doiTuongCovidBO.THE_BHYT != null
                && !doiTuongCovidBO.THE_BHYT.Equals(doiTuongCovid.THE_BHYT)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "THE_BHYT",
                    CHANGED_COLUMN_DISPLAY_NAME = "Thẻ BHYT",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.THE_BHYT,
                    NEW_VALUE = doiTuongCovidBO.THE_BHYT
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // HSSK_ID is also the lookup key for the record, so this only differs if the lookup
            // and the request disagree.
            if (doiTuongCovid.HSSK_ID != doiTuongCovidBO.HSSK_ID)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "HSSK_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "HSSK ID",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = (doiTuongCovid.HSSK_ID == null) ? "" : doiTuongCovid.HSSK_ID.ToString(),
                    NEW_VALUE = (doiTuongCovidBO.HSSK_ID == null) ? "" : doiTuongCovidBO.HSSK_ID.ToString()
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // MA_DD_YTE is checked the same way.
            if ((doiTuongCovid.MA_DD_YTE != null
                && !doiTuongCovid.MA_DD_YTE.Equals(doiTuongCovidBO.MA_DD_YTE))
                || (doiTuongCovidBO.MA_DD_YTE != null
                && !doiTuongCovidBO.MA_DD_YTE.Equals(doiTuongCovid.MA_DD_YTE)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "MA_DD_YTE",
                    CHANGED_COLUMN_DISPLAY_NAME = "Mã định danh y tế",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.MA_DD_YTE,
                    NEW_VALUE = doiTuongCovidBO.MA_DD_YTE
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // NGHE_NGHIEP is compared with a plain != rather than the two-sided check used for the
            // other text fields.
            if (doiTuongCovid.NGHE_NGHIEP != doiTuongCovidBO.NGHE_NGHIEP)
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NGHE_NGHIEP",
                    CHANGED_COLUMN_DISPLAY_NAME = "Nghề nghiệp",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.NGHE_NGHIEP,
                    NEW_VALUE = doiTuongCovidBO.NGHE_NGHIEP
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }

            // The country is compared by code. The stored id is resolved to its code, and the
            // incoming code is resolved to an id, so either side alone can trigger the entry.
            var quocGiaBusiness = GetBusiness<QuocGiaBusiness>();
            #region Quoc gia id
            Model.TCMR.QUOC_GIA oldQuocGia = null;
            Model.TCMR.QUOC_GIA newQuocGia = null;
            if (doiTuongCovid.QUOC_GIA_ID != null)
            {
                // GetByID receives the stored id cast to decimal.
                oldQuocGia = quocGiaBusiness.GetByID((decimal)doiTuongCovid.QUOC_GIA_ID);
            }

            if (!string.IsNullOrEmpty(doiTuongCovidBO.QUOC_GIA_ID))
            {
                // An unknown incoming code leaves newQuocGia null. Only the first half of the
                // condition below can then fire, and it does whenever a country is stored.
                newQuocGia = quocGiaBusiness.getQuocGiaByMa(doiTuongCovidBO.QUOC_GIA_ID);
            }

            // An empty incoming code with a stored country logs a change from the old code to an
            // empty or null value.
            if ((oldQuocGia != null && !oldQuocGia.MA_QUOC_GIA.Equals(doiTuongCovidBO.QUOC_GIA_ID))
                || (newQuocGia != null && newQuocGia.QUOC_GIA_ID != doiTuongCovid.QUOC_GIA_ID))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "QUOC_GIA_ID",
                    CHANGED_COLUMN_DISPLAY_NAME = "Quốc gia",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = oldQuocGia != null ? oldQuocGia.MA_QUOC_GIA : null,
                    NEW_VALUE = doiTuongCovidBO.QUOC_GIA_ID
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }
            #endregion

            // NOI_CONG_TAC closes the list with the two-sided check.
            if ((doiTuongCovid.NOI_CONG_TAC != null
                && !doiTuongCovid.NOI_CONG_TAC.Equals(doiTuongCovidBO.NOI_CONG_TAC))
                || (doiTuongCovidBO.NOI_CONG_TAC != null
                && !doiTuongCovidBO.NOI_CONG_TAC.Equals(doiTuongCovid.NOI_CONG_TAC)))
            {
                isDirty = true;
                DataAudit = new DATA_AUDIT
                {
                    ROW_ID = doiTuongCovid.DOI_TUONG_2_ID,
                    CHANGED_BY_ORG = userInfo.TenCoSo,
                    CHANGED_BY_USER = userInfo.Username,
                    CHANGED_COLUMN = "NOI_CONG_TAC",
                    CHANGED_COLUMN_DISPLAY_NAME = "Nơi công tác",
                    CHANGED_DATE = ChangeDate,
                    CHANGED_TABLE = "DOI_TUONG_2_COVID",
                    OLD_VALUE = doiTuongCovid.NOI_CONG_TAC,
                    NEW_VALUE = doiTuongCovidBO.NOI_CONG_TAC
                };
                MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT> { };
                await mongoDbRepository.Collection.InsertOneAsync(DataAudit);
            }
            #endregion

            // CapNhatThongTinTreEmTiemCovid awaits this method but discards the result.
            return isDirty;
        }

        /// <summary>
        /// Reads the live record into the request shape: dates as dd/mm/yyyy text, and column
        /// aliases matching the DoiTuongCovidBO names (CMND, HO_KHAU_*, TAM_TRU_*). Caregivers stay
        /// as flat columns until Tranform builds the list.
        /// </summary>
        public async Task<DoiTuongCovidBO> GetDoiTuongByMaDoiTuong(string MaDoiTuong)
        {
            // In Oracle's to_char, mm is the month, unlike .NET, where mm means minutes.
            // 'dd/mm/yyyy' therefore yields text such as 03/07/2015, matching the shape that
            // ParseExact expects on update. ngay_du_mui_covid is selected without to_char.
            string sql = @"SELECT       d.doi_tuong_2_id as doi_tuong_id,
                                       d.ma_doi_tuong,
                                       d.ho_ten,
                                       to_char(d.ngay_sinh,'dd/mm/yyyy') as ngay_sinh,
                                       d.gioi_tinh,
                                       d.dan_toc_id,
                                       d.so_dien_thoai,
                                       d.ma_dinh_danh AS cmnd,
                                       d.tiem_chung_day_du,
                                       d.ngay_tiem_chung_day_du,
                                       d.so_mui_uvss_me_tiem,
                                       d.tre_duoc_bao_ve_uvss,
                                       d.nguoi_cham_soc,
                                       d.ten_me,
                                       d.dien_thoai_me,
                                       d.nam_sinh_me,
                                       d.cmt_me,
                                       d.ten_bo,
                                       d.dien_thoai_bo,
                                       d.nam_sinh_bo,
                                       d.cmt_bo,
                                       d.ten_nguoi_bao_ho,
                                       d.dien_thoai_nguoi_bao_ho,
                                       d.nam_sinh_nguoi_bao_ho,
                                       d.cmt_nguoi_bao_ho,
                                       d.tinh_id AS ho_khau_tinh_id,
                                       d.huyen_id AS ho_khau_huyen_id,
                                       d.xa_id AS ho_khau_xa_id,
                                       d.dia_chi AS ho_khau_dia_chi,
                                       d.tinh_dang_ky_id AS tam_tru_tinh_id,
                                       d.huyen_dang_ky_id AS tam_tru_huyen_id,
                                       d.xa_dang_ky_id AS tam_tru_xa_id,
                                       d.dia_chi_dang_ky AS tam_tru_dia_chi,
                                       d.dt_t_covid,
                                       d.du_mui_covid,
                                       d.ngay_du_mui_covid,
                                       d.the_bhyt,
                                       d.hssk_id,
                                       d.ma_dd_yte,
                                       d.ma_coso_duyet
                          FROM DOI_TUONG_2_COVID d
                          WHERE d.IS_ACTIVE = 0 AND d.MA_DOI_TUONG = :MaDoiTuong";
            // The parameter name has no colon, and Dapper binds it to :MaDoiTuong in the SQL.
            var param = new DynamicParameters();
            param.Add("MaDoiTuong", MaDoiTuong);
            // Columns missing from the select list, such as EMAIL, NGHE_NGHIEP, NOI_CONG_TAC,
            // QUOC_GIA_ID and NOI_QUAN_LY, stay at their defaults. Oracle returns unquoted aliases
            // in upper case, and Dapper's matching ignores case, so they reach the upper-case BO
            // properties.
            return await this.QueryFirstAsync<DoiTuongCovidBO>(sql, param);
        }

        /// <summary>
        /// The inverse of the caregiver loop in the insert and update paths. Each non-null name
        /// becomes a list entry with QUAN_HE 1, 2 or 3. MAC_DINH is 1 only for the relation named
        /// by NGUOI_CHAM_SOC, so at most one entry is the default.
        /// </summary>
        public DoiTuongCovidBO Tranform(DoiTuongCovidBO doiTuongBO)
        {
            // Only the listed fields are carried over. The flat caregiver columns are not, since
            // they reappear in DS_NGUOI_CHAM_SOC, and NGUOI_CHAM_SOC itself is left at its
            // default.
            var doiTuong = new DoiTuongCovidBO
            {
                DOI_TUONG_ID = doiTuongBO.DOI_TUONG_ID,
                MA_DOI_TUONG = doiTuongBO.MA_DOI_TUONG,
                HO_TEN = doiTuongBO.HO_TEN,
                NGAY_SINH = doiTuongBO.NGAY_SINH,
                GIOI_TINH = doiTuongBO.GIOI_TINH,
                DAN_TOC_ID = doiTuongBO.DAN_TOC_ID,
                SO_DIEN_THOAI = doiTuongBO.SO_DIEN_THOAI,
                CMND = doiTuongBO.CMND,
                TIEM_CHUNG_DAY_DU = doiTuongBO.TIEM_CHUNG_DAY_DU,
                NGAY_TIEM_CHUNG_DAY_DU = doiTuongBO.NGAY_TIEM_CHUNG_DAY_DU,
                TRE_DUOC_BAO_VE_UVSS = doiTuongBO.TRE_DUOC_BAO_VE_UVSS,
                BAO_VE_UVSS = doiTuongBO.BAO_VE_UVSS,
                SO_MUI_UVSS_ME_TIEM = doiTuongBO.SO_MUI_UVSS_ME_TIEM,
                HO_KHAU_TINH_ID = doiTuongBO.HO_KHAU_TINH_ID,
                HO_KHAU_HUYEN_ID = doiTuongBO.HO_KHAU_HUYEN_ID,
                HO_KHAU_XA_ID = doiTuongBO.HO_KHAU_XA_ID,
                HO_KHAU_DIA_CHI = doiTuongBO.HO_KHAU_DIA_CHI,
                TAM_TRU_TINH_ID = doiTuongBO.TAM_TRU_TINH_ID,
                TAM_TRU_HUYEN_ID = doiTuongBO.TAM_TRU_HUYEN_ID,
                TAM_TRU_XA_ID = doiTuongBO.TAM_TRU_XA_ID,
                TAM_TRU_DIA_CHI = doiTuongBO.TAM_TRU_DIA_CHI,
                DT_T_COVID = doiTuongBO.DT_T_COVID,
                DU_MUI_COVID = doiTuongBO.DU_MUI_COVID,
                NGAY_DU_MUI_COVID = doiTuongBO.NGAY_DU_MUI_COVID,
                THE_BHYT = doiTuongBO.THE_BHYT,
                HSSK_ID = doiTuongBO.HSSK_ID,
                MA_DD_YTE = doiTuongBO.MA_DD_YTE,
                MA_COSO_DUYET = doiTuongBO.MA_COSO_DUYET
            };

            // The list is always created, and it is empty when no caregiver names are stored.
            doiTuong.DS_NGUOI_CHAM_SOC = new List<NGUOI_CHAM_SOC>();
            // Only null is skipped, so an empty stored name still yields an entry with an empty
            // HO_TEN.
            if (doiTuongBO.TEN_ME != null)
            {
                NGUOI_CHAM_SOC e = new NGUOI_CHAM_SOC { HO_TEN = doiTuongBO.TEN_ME, NAM_SINH = doiTuongBO.NAM_SINH_ME, CMND = doiTuongBO.CMT_ME, SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_ME, QUAN_HE = 1 };
                // Example: NGUOI_CHAM_SOC 2 with a mother and a father stored gives the mother
                // MAC_DINH 0 and the father MAC_DINH 1. NGUOI_CHAM_SOC 3 with no guardian name
                // gives no flagged entry at all.
                if (doiTuongBO.NGUOI_CHAM_SOC == 1)
                    e.MAC_DINH = 1;
                else
                    e.MAC_DINH = 0;
                doiTuong.DS_NGUOI_CHAM_SOC.Add(e);
            }
            if (doiTuongBO.TEN_BO != null)
            {
                NGUOI_CHAM_SOC e = new NGUOI_CHAM_SOC { HO_TEN = doiTuongBO.TEN_BO, NAM_SINH = doiTuongBO.NAM_SINH_BO, CMND = doiTuongBO.CMT_BO, SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_BO, QUAN_HE = 2 };
                if (doiTuongBO.NGUOI_CHAM_SOC == 2)
                    e.MAC_DINH = 1;
                else
                    e.MAC_DINH = 0;
                doiTuong.DS_NGUOI_CHAM_SOC.Add(e);
            }
            // A stored guardian is always labelled QUAN_HE 3, the only guardian relation the audit
            // reads.
            if (doiTuongBO.TEN_NGUOI_BAO_HO != null)
            {
                NGUOI_CHAM_SOC e = new NGUOI_CHAM_SOC { HO_TEN = doiTuongBO.TEN_NGUOI_BAO_HO, NAM_SINH = doiTuongBO.NAM_SINH_NGUOI_BAO_HO, CMND = doiTuongBO.CMT_NGUOI_BAO_HO, SO_DIEN_THOAI = doiTuongBO.DIEN_THOAI_NGUOI_BAO_HO, QUAN_HE = 3 };
                if (doiTuongBO.NGUOI_CHAM_SOC == 3)
                    e.MAC_DINH = 1;
                else
                    e.MAC_DINH = 0;
                doiTuong.DS_NGUOI_CHAM_SOC.Add(e);
            }

            // Entries appear in the fixed order mother, father, guardian.
            return doiTuong;
        }

        /// <summary>
        /// Returns the live pregnancy-history rows for the object, with dates as DD/MM/YYYY text.
        /// An empty list is returned when there are none.
        /// </summary>
        public async Task<List<LichSuMangThaiBO>> GetLichSuMangThai(decimal doiTuongId)
        {
            // TO_CHAR turns both dates into DD/MM/YYYY text, and a null date stays null.
            string sql = @"SELECT LICH_SU_MANG_THAI_ID,
                                   LAN_MANG_THAI,
                                   TO_CHAR (NGAY_MANG_THAI, 'DD/MM/YYYY') AS NGAY_MANG_THAI,
                                   TRANG_THAI,
                                   TO_CHAR (NGAY_SINH_EM_BE, 'DD/MM/YYYY') AS NGAY_SINH_EM_BE,
                                   DOI_TUONG_ID
                              FROM LICH_SU_MANG_THAI
                             WHERE IS_ACTIVE = 0 AND DOI_TUONG_ID = :doiTuongId";
            var param = new DynamicParameters();
            param.Add("doiTuongId", doiTuongId);
            // ToList copies the Dapper results into a new list.
            return (await this.QueryAsync<LichSuMangThaiBO>(sql, param)).ToList();
        }
    }
}

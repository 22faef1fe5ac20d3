/*
 * Creates and updates child records of type DOI_TUONG_2 from API input. Both paths copy fields
 * from a business object and pick a vaccination site from the temporary-residence address. They
 * fold the caregiver list into mother, father and guardian columns, save through the repository,
 * then resync the record to Elasticsearch. Creation also inserts pregnancy-history rows, writes a
 * MongoDB audit entry and may send a notification to another site. Updating loads the record by
 * MA_DOI_TUONG and logs the data change before overwriting fields. Search-sync errors are logged
 * and swallowed, so the saved data stands even if the index is not refreshed.
 */
using AutoMapper;
using Business.Business.Elasticsearch;
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using DAL.Mongo;
using MongoDB.Driver;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using Dapper;
using System.Threading.Tasks;
using Business.Business.NiisBusiness;
using Newtonsoft.Json;
using System.Globalization;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using Newtonsoft.Json.Linq;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Builds a new record flagged DT_T_COVID = 1, IS_ACTIVE = 0 and NGUON_TAO "api", saves it
        /// and returns it. HO_TEN must be non-null because it is trimmed unguarded. The generated
        /// MA_DOI_TUONG is written back into doiTuongBO and into each pregnancy-history item, so
        /// the caller sees the codes in its own input objects.
        /// </summary>
        public DOI_TUONG_2 ThemMoiTreEmCovid(DoiTuongCovidBO doiTuongBO, string userName)
        {
            var DT_T_COVID = 1;
            // userInfo supplies the creator id, username and site name used below, and its
            // CoSoTiemID decides whether a notification is sent.
            var userInfo = this.GetBusiness<DmNguoidungBusiness>().GetUserInfoNew(userName);

            var coSoBusiness = new CosotiemchungBusiness(context);
            var doiTuongBusiness = new DoiTuong2Business(context);


            var obj = new DOI_TUONG_2();
            obj.HO_TEN = doiTuongBO.HO_TEN.Trim();
            obj.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.HO_TEN.Trim().ToLower());
            // Dates must match "dd/MM/yyyy" exactly. For example, "05/03/2021" becomes 5 March
            // 2021, while "5/3/2021" or any other shape throws FormatException.
            if (!string.IsNullOrEmpty(doiTuongBO.NGAY_SINH))
                obj.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NGAY_SINH, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

            if (!string.IsNullOrEmpty(doiTuongBO.NGAY_BVUVSS))
                obj.NGAY_BVUVSS = DateTime.ParseExact(doiTuongBO.NGAY_BVUVSS, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

            // The code is generated from the household commune and the birth year. If NGAY_SINH
            // was empty, nothing has set obj.NGAY_SINH, so .Value throws here.
            obj.MA_DOI_TUONG = doiTuongBusiness.SinhMaDoiTuong(doiTuongBO.HO_KHAU_XA_ID, obj.NGAY_SINH.Value.Year);
            obj.SO_DIEN_THOAI = doiTuongBO.SO_DIEN_THOAI;
            obj.MA_DINH_DANH = doiTuongBO.CMND;
            obj.DAN_TOC_ID = (short?)doiTuongBO.DAN_TOC_ID;
            obj.TINH_ID = doiTuongBO.HO_KHAU_TINH_ID;
            obj.HUYEN_ID = doiTuongBO.HO_KHAU_HUYEN_ID;
            obj.XA_ID = doiTuongBO.HO_KHAU_XA_ID;
            obj.DIA_CHI = doiTuongBO.HO_KHAU_DIA_CHI;
            obj.TINH_DANG_KY_ID = doiTuongBO.TAM_TRU_TINH_ID;
            obj.HUYEN_DANG_KY_ID = doiTuongBO.TAM_TRU_HUYEN_ID;
            obj.XA_DANG_KY_ID = doiTuongBO.TAM_TRU_XA_ID;
            obj.DIA_CHI_DANG_KY = doiTuongBO.TAM_TRU_DIA_CHI;
            obj.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SO_MUI_UVSS_ME_TIEM;
            obj.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.TRE_DUOC_BAO_VE_UVSS;
            obj.NGUOI_CHAM_SOC = doiTuongBO.NGUOI_CHAM_SOC;
            obj.GIOI_TINH = doiTuongBO.GIOI_TINH;
            // Set to 0 on creation. The update path changes it only when the caller sends a value.
            obj.NGUNG_THEO_DOI = 0;
            // The site is looked up from the temporary-residence province, district and commune,
            // with a fixed fourth argument of 4. If no site matches, CO_SO_ID stays unset and no
            // notification is considered.
            var noiDangKyTiem = coSoBusiness.GetCoSoByParams(doiTuongBO.TAM_TRU_TINH_ID, doiTuongBO.TAM_TRU_HUYEN_ID, doiTuongBO.TAM_TRU_XA_ID, 4);
            if (noiDangKyTiem != null)
            {
                obj.CO_SO_ID = noiDangKyTiem.COSO_ID;
                // A notification is sent only when the site found for the temporary address
                // differs from the creating user's own site; a user without a site sends none.
                if (userInfo.CoSoTiemID.HasValue && noiDangKyTiem.COSO_ID != userInfo.CoSoTiemID)
                {
                    var thongBaoBusiness = new ThongBaoBusiness(context);
                    thongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)obj.CO_SO_ID.Value, userInfo.TenCoSo, obj.HO_TEN, obj.MA_DOI_TUONG);
                }
            }
            // Each caregiver fills one group of columns by QUAN_HE: 1 fills the mother columns, 2
            // the father columns, and any other value the guardian columns. A later item with the
            // same relation overwrites an earlier one. An item with MAC_DINH = 1 replaces the
            // NGUOI_CHAM_SOC copied earlier with 1, 2 or 3, and if several are marked, the last
            // one wins.
            if (doiTuongBO.DS_NGUOI_CHAM_SOC != null && doiTuongBO.DS_NGUOI_CHAM_SOC.Count > 0)
            {
                foreach (var item in doiTuongBO.DS_NGUOI_CHAM_SOC)
                {
                    if (item.QUAN_HE == 1)
                    {
                        obj.TEN_ME = FirstLetterToUpper(item.HO_TEN.Trim());
                        obj.TEN_ME_EN = CommonConvert.ConvertToUnSign(item.HO_TEN.Trim().ToLower());
                        // The cast keeps a missing birth year as null instead of failing.
                        obj.NAM_SINH_ME = (short?)(item.NAM_SINH == null ? null : item.NAM_SINH);
                        obj.DIEN_THOAI_ME = string.IsNullOrEmpty(item.SO_DIEN_THOAI) ? null : item.SO_DIEN_THOAI.Trim();
                        obj.CMT_ME = string.IsNullOrEmpty(item.CMND) ? null : item.CMND.Trim();
                        if (item.MAC_DINH == 1)
                        {
                            obj.NGUOI_CHAM_SOC = 1;
                        }
                    }
                    else if (item.QUAN_HE == 2)
                    {
                        obj.TEN_BO = FirstLetterToUpper(item.HO_TEN.Trim());
                        obj.TEN_BO_EN = CommonConvert.ConvertToUnSign(item.HO_TEN.Trim().ToLower());
                        obj.NAM_SINH_BO = (short?)(item.NAM_SINH == null ? null : item.NAM_SINH);
                        obj.DIEN_THOAI_BO = string.IsNullOrEmpty(item.SO_DIEN_THOAI) ? null : item.SO_DIEN_THOAI.Trim();
                        obj.CMT_BO = string.IsNullOrEmpty(item.CMND) ? null : item.CMND.Trim();
                        if (item.MAC_DINH == 1)
                        {
                            obj.NGUOI_CHAM_SOC = 2;
                        }
                    }
                    else
                    {
                        obj.TEN_NGUOI_BAO_HO = FirstLetterToUpper(item.HO_TEN.Trim());
                        obj.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(item.HO_TEN.Trim().ToLower());
                        obj.NAM_SINH_NGUOI_BAO_HO = (short?)(item.NAM_SINH == null ? null : item.NAM_SINH);
                        obj.DIEN_THOAI_NGUOI_BAO_HO = string.IsNullOrEmpty(item.SO_DIEN_THOAI) ? null : item.SO_DIEN_THOAI.Trim();
                        obj.CMT_NGUOI_BAO_HO = string.IsNullOrEmpty(item.CMND) ? null : item.CMND.Trim();
                        if (item.MAC_DINH == 1)
                        {
                            obj.NGUOI_CHAM_SOC = 3;
                        }
                    }
                }
            }
            obj.IS_ACTIVE = 0;
            obj.NGAY_TAO = DateTime.Now;
            obj.NGUOI_TAO = userInfo.UserID;
            obj.NGUON_TAO = "api";
            obj.DT_T_COVID = DT_T_COVID;
            // The record is saved before the history rows are built, because those rows and the
            // audit entry read obj.DOI_TUONG_2_ID afterwards.
            repository.Insert(obj);
            repository.Save();

            if (doiTuongBO.DS_LICH_SU_MANG_THAI != null)
            {
                var lichSuMangThaiBusiness = this.GetBusiness<LichSuMangThaiBusiness>();
                foreach (var item in doiTuongBO.DS_LICH_SU_MANG_THAI)
                {
                    LICH_SU_MANG_THAI obj_child = new LICH_SU_MANG_THAI();
                    // Each history row takes its own id from the LICH_SU_MANG_THAI_SEQ sequence
                    // before insertion. All rows are then saved together after the loop.
                    obj_child.LICH_SU_MANG_THAI_ID = lichSuMangThaiBusiness.GetNextSEQValue("LICH_SU_MANG_THAI_SEQ");
                    obj_child.DOI_TUONG_ID = obj.DOI_TUONG_2_ID;
                    // NGAY_MANG_THAI is required and parsed with the current culture, so a blank
                    // value throws. NGAY_SINH_EM_BE is optional and left unset when blank.
                    obj_child.NGAY_MANG_THAI = DateTime.ParseExact(item.NGAY_MANG_THAI, "dd/MM/yyyy", null);
                    if (!string.IsNullOrWhiteSpace(item.NGAY_SINH_EM_BE))
                    {
                        obj_child.NGAY_SINH_EM_BE = DateTime.ParseExact(item.NGAY_SINH_EM_BE, "dd/MM/yyyy", null);
                    }
                    obj_child.LAN_MANG_THAI = item.LAN_MANG_THAI;
                    obj_child.TRANG_THAI = item.TRANG_THAI;
                    obj_child.IS_ACTIVE = 0;
                    lichSuMangThaiBusiness.Insert(obj_child);

                    item.MA_DOI_TUONG = obj.MA_DOI_TUONG;
                    item.LICH_SU_MANG_THAI_ID = obj_child.LICH_SU_MANG_THAI_ID;
                }

                lichSuMangThaiBusiness.Save();
            }

            //Trường hợp tạo mới
            doiTuongBO.MA_DOI_TUONG = obj.MA_DOI_TUONG;

            // The audit entry marks the whole row as newly created, with an empty old value and a
            // creation marker as the new value.
            var mdl = new DATA_AUDIT
            {
                ROW_ID = obj.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2",
                OLD_VALUE = "",
                NEW_VALUE = "Tạo mới"
            };
            var rp = new MongoDbRepository<DATA_AUDIT>();
            // The returned task is not awaited, so the method goes on and returns without waiting
            // for the audit write to finish.
            rp.Collection.InsertOneAsync(mdl, null, default);

            // A sync error is only logged. The method still returns the saved record.
            try
            {
                var service = new ElasticsearchBusiness();
                service.DongBoTheoDoiTuong(obj.DOI_TUONG_2_ID);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            return obj;
        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise it title-cases each word with the
        /// current culture, so "nguyen van a" becomes "Nguyen Van A". .NET's ToTitleCase leaves
        /// words that are entirely uppercase unchanged.
        /// </summary>
        public string FirstLetterToUpper(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str);
        }

        /// <summary>
        /// Loads the existing record by MA_DOI_TUONG, records the change, overwrites its fields in
        /// place, saves, and resyncs the search index. Unlike creation, it sends no notification
        /// and does not touch NGAY_TAO, IS_ACTIVE or the pregnancy history.
        /// </summary>
        public async Task CapNhatThongTinTreEm(DoiTuongBO doiTuongBO, string userName)
        {
            var coSoBusiness = new CosotiemchungBusiness(context);
            var userBusiness = this.GetBusiness<DmNguoidungBusiness>();
            var userInfo = userBusiness.GetUserInfoNew(userName);



            DOI_TUONG_2 doiTuong = await GetByMaDoiTuong(doiTuongBO.MA_DOI_TUONG);

            try
            {
                // This runs before any field is overwritten, so the logger receives the unchanged
                // entity alongside the incoming values. A failure is logged and the update
                // continues.
                await GhiLogTacDongDuLieuDoiTuong(doiTuong, doiTuongBO, userInfo);
            }
            catch (Exception e)
            {
                log.Error(e);
            }

            doiTuong.HO_TEN = doiTuongBO.HO_TEN.Trim();
            doiTuong.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.HO_TEN.Trim().ToLower());
            // The birth date is replaced only when one is supplied; otherwise the stored date is
            // kept.
            if (!string.IsNullOrEmpty(doiTuongBO.NGAY_SINH))
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NGAY_SINH, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

            doiTuong.GIOI_TINH = doiTuongBO.GIOI_TINH;
            doiTuong.SO_DIEN_THOAI = doiTuongBO.SO_DIEN_THOAI;
            doiTuong.MA_DINH_DANH = doiTuongBO.CMND;
            // The update also copies THE_BHYT, GHI_CHU and both THON_AP ids, which the creation
            // path does not set.
            doiTuong.THE_BHYT = doiTuongBO.THE_BHYT;
            doiTuong.GHI_CHU = doiTuongBO.GHI_CHU;
            doiTuong.DAN_TOC_ID = (short?)doiTuongBO.DAN_TOC_ID;
            doiTuong.TINH_ID = doiTuongBO.HO_KHAU_TINH_ID;
            doiTuong.HUYEN_ID = doiTuongBO.HO_KHAU_HUYEN_ID;
            doiTuong.XA_ID = doiTuongBO.HO_KHAU_XA_ID;
            doiTuong.THON_AP_ID = doiTuongBO.HO_KHAU_THON_AP_ID;
            doiTuong.DIA_CHI = doiTuongBO.HO_KHAU_DIA_CHI;
            doiTuong.TINH_DANG_KY_ID = doiTuongBO.TAM_TRU_TINH_ID;
            doiTuong.HUYEN_DANG_KY_ID = doiTuongBO.TAM_TRU_HUYEN_ID;
            doiTuong.XA_DANG_KY_ID = doiTuongBO.TAM_TRU_XA_ID;
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.TAM_TRU_THON_AP_ID;
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.TAM_TRU_DIA_CHI;
            doiTuong.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SO_MUI_UVSS_ME_TIEM;
            doiTuong.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.TRE_DUOC_BAO_VE_UVSS;
            // A null NGUNG_THEO_DOI keeps the stored value instead of clearing it.
            if (doiTuongBO.NGUNG_THEO_DOI != null)
            {
                doiTuong.NGUNG_THEO_DOI = doiTuongBO.NGUNG_THEO_DOI;
            }
            // When the flag is 1, the supplied date is used, or the birth date as a fallback. For
            // example, an empty NGAY_BVUVSS with NGAY_SINH "01/02/2022" stores 1 February 2022.
            // Any other flag value clears the date.
            if (doiTuong.TRE_DUOC_BAO_VE_UVSS == 1)
            {
                if (!string.IsNullOrEmpty(doiTuongBO.NGAY_BVUVSS))
                    doiTuong.NGAY_BVUVSS = DateTime.ParseExact(doiTuongBO.NGAY_BVUVSS, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                else
                    doiTuong.NGAY_BVUVSS = doiTuong.NGAY_SINH;
            }
            else
            {
                doiTuong.NGAY_BVUVSS = null;
            }
            // If no site matches the new temporary address, the existing CO_SO_ID is kept.
            var noiDangKyTiem = coSoBusiness.GetCoSoByParams(doiTuongBO.TAM_TRU_TINH_ID, doiTuongBO.TAM_TRU_HUYEN_ID, doiTuongBO.TAM_TRU_XA_ID, 4);
            if (noiDangKyTiem != null)
            {
                doiTuong.CO_SO_ID = noiDangKyTiem.COSO_ID;
            }

            // Same mapping as in creation. Columns for relations missing from the list keep their
            // old values. NGUOI_CHAM_SOC changes only when an item has MAC_DINH = 1, because this
            // path does not copy it from doiTuongBO.
            if (doiTuongBO.DS_NGUOI_CHAM_SOC != null && doiTuongBO.DS_NGUOI_CHAM_SOC.Count > 0)
            {
                foreach (var item in doiTuongBO.DS_NGUOI_CHAM_SOC)
                {
                    if (item.QUAN_HE == 1)
                    {
                        doiTuong.TEN_ME = FirstLetterToUpper(item.HO_TEN.Trim());
                        doiTuong.TEN_ME_EN = CommonConvert.ConvertToUnSign(item.HO_TEN.Trim().ToLower());
                        doiTuong.NAM_SINH_ME = (short?)(item.NAM_SINH == null ? null : item.NAM_SINH);
                        doiTuong.DIEN_THOAI_ME = string.IsNullOrEmpty(item.SO_DIEN_THOAI) ? null : item.SO_DIEN_THOAI.Trim();
                        doiTuong.CMT_ME = string.IsNullOrEmpty(item.CMND) ? null : item.CMND.Trim();
                        if (item.MAC_DINH == 1)
                        {
                            doiTuong.NGUOI_CHAM_SOC = 1;
                        }
                    }
                    else if (item.QUAN_HE == 2)
                    {
                        doiTuong.TEN_BO = FirstLetterToUpper(item.HO_TEN.Trim());
                        doiTuong.TEN_BO_EN = CommonConvert.ConvertToUnSign(item.HO_TEN.Trim().ToLower());
                        doiTuong.NAM_SINH_BO = (short?)(item.NAM_SINH == null ? null : item.NAM_SINH);
                        doiTuong.DIEN_THOAI_BO = string.IsNullOrEmpty(item.SO_DIEN_THOAI) ? null : item.SO_DIEN_THOAI.Trim();
                        doiTuong.CMT_BO = string.IsNullOrEmpty(item.CMND) ? null : item.CMND.Trim();
                        if (item.MAC_DINH == 1)
                        {
                            doiTuong.NGUOI_CHAM_SOC = 2;
                        }
                    }
                    else
                    {
                        doiTuong.TEN_NGUOI_BAO_HO = FirstLetterToUpper(item.HO_TEN.Trim());
                        doiTuong.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(item.HO_TEN.Trim().ToLower());
                        doiTuong.NAM_SINH_NGUOI_BAO_HO = (short?)(item.NAM_SINH == null ? null : item.NAM_SINH);
                        doiTuong.DIEN_THOAI_NGUOI_BAO_HO = string.IsNullOrEmpty(item.SO_DIEN_THOAI) ? null : item.SO_DIEN_THOAI.Trim();
                        doiTuong.CMT_NGUOI_BAO_HO = string.IsNullOrEmpty(item.CMND) ? null : item.CMND.Trim();
                        if (item.MAC_DINH == 1)
                        {
                            doiTuong.NGUOI_CHAM_SOC = 3;
                        }
                    }
                }
            }
            // Only the modification stamps are set here; creation stamps stay as stored.
            doiTuong.NGAY_SUA = DateTime.Now;
            doiTuong.NGUOI_SUA = userInfo.UserID;
            doiTuong.NGUON_SUA = "api";
            repository.Update(doiTuong);
            repository.Save();

            // As in creation, a search-sync failure is logged and the database update stands.
            try
            {
                var service = new ElasticsearchBusiness();
                service.DongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }
    }
}

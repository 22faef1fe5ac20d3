/*
 * Creates DOI_TUONG_2 records in three ways and follows each insert with a MongoDB audit entry and
 * an Elasticsearch resync of the new row. ThemMoiTreEm and ThemMoiDoiTuongKhac build the entity
 * from a DoiTuongBO form object. They generate MA_DOI_TUONG from the registered commune and birth
 * year, attach the vaccination site matched to the registered address, may notify that site, and
 * then save through the generic repository. ThemMoiDoiTuongCovid instead takes an entity the
 * caller has already filled in, id included, and writes it with one parameterised SQL insert. All
 * three then write the same creation audit entry and call
 * ElasticsearchBusiness.DongBoTheoDoiTuong, logging any sync error rather than rethrowing it.
 */
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
        /// <summary>
        /// Builds, saves and indexes a child record from the form and returns the saved entity.
        /// XaDangKyId and NgaySinh are needed in practice because both are read through .Value when
        /// the code is generated. A missing commune or an empty birth date makes the call throw
        /// before anything is inserted.
        /// </summary>
        public async Task<Model.TCMR.DOI_TUONG_2> ThemMoiTreEm(DoiTuongBO doiTuongBO, UserInfoBO userInfo)
        {
            // The site lookup service is built on this object's own context.
            CosotiemchungBusiness CosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            Model.TCMR.DOI_TUONG_2 doiTuong = new Model.TCMR.DOI_TUONG_2();
            doiTuong.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            // HO_TEN_EN keeps a second form of the name, trimmed, lowercased and passed through
            // ConvertToUnSign, next to HO_TEN. The mother, father and guardian names below get the
            // same pair of values.
            doiTuong.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower());
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // ParseExact accepts only the dd/MM/yyyy layout, so "05/03/2020" gives 5 March
                // 2020 and any other layout throws FormatException. The "/" in the pattern stands
                // for the current culture's date separator, so under a culture with a different
                // separator the input must use that separator.
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.NgayBvuvss))
            {
                // Parsed with the same rule as the birth date; an empty value leaves NGAY_BVUVSS
                // unset.
                doiTuong.NGAY_BVUVSS = DateTime.ParseExact(doiTuongBO.NgayBvuvss, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }
            // The code is built from the registered commune id and the birth year, so a birth date
            // of 05/03/2020 passes 2020. It has to be generated before the site lookup, because
            // the notification below includes it.
            doiTuong.MA_DOI_TUONG = this.SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, doiTuong.NGAY_SINH.Value.Year);
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;
            doiTuong.TINH_ID = doiTuongBO.TinhId;
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;
            doiTuong.XA_ID = doiTuongBO.XaId;
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;
            // A null registered id stays null and any other value is converted to decimal?. The
            // next two lines follow the same rule.
            doiTuong.TINH_DANG_KY_ID = (doiTuongBO.TinhDangKyId == null) ? null : (decimal?)doiTuongBO.TinhDangKyId;
            doiTuong.HUYEN_DANG_KY_ID = (doiTuongBO.HuyenDangKyId == null) ? null : (decimal?)doiTuongBO.HuyenDangKyId;
            doiTuong.XA_DANG_KY_ID = (doiTuongBO.XaDangKyId == null) ? null : (decimal?)doiTuongBO.XaDangKyId;
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
            doiTuong.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SoMuiUVSS;
            doiTuong.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.BVUVSS;
            doiTuong.NGUOI_CHAM_SOC = doiTuongBO.NguoiChamSoc;
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;
            //Tim theo tinh huyen xa thôn
            var coSo = CosotiemchungBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4, null, 0);
            // The site is matched on the registered province, district and commune ids, not on the
            // current address. When no site is found, CO_SO_ID stays unset and no notification is
            // sent.
            if (coSo != null)
            {
                doiTuong.CO_SO_ID = coSo.COSO_ID;

                // The other station is notified only when the matched station differs from the
                // user's own station; this branch is skipped when userInfo.CoSoTiemID has no value.
                if (userInfo.CoSoTiemID.HasValue && coSo.COSO_ID != userInfo.CoSoTiemID)
                {
                    ThongBaoBusiness ThongBaoBusiness = new ThongBaoBusiness(this.context);
                    // Runs before the record is inserted. It passes the creator's user id and site
                    // id, the matched site id, the creator's site name, and the child's name and
                    // newly generated code.
                    ThongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuong.CO_SO_ID.Value, userInfo.TenCoSo, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }

            // Each optional parent or guardian field is copied only when it has a value. A null or
            // empty string leaves the column unset instead of storing an empty value, and stored
            // strings are trimmed.
            if (!string.IsNullOrEmpty(doiTuongBO.TenMe))
            {
                doiTuong.TEN_ME = doiTuongBO.TenMe.Trim();
                doiTuong.TEN_ME_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenMe.Trim().ToLower());
            }

            // A nullable year, copied only when it has a value.
            if (doiTuongBO.NamSinhMe != null)
            {
                doiTuong.NAM_SINH_ME = doiTuongBO.NamSinhMe;
            }

            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiMe))
            {
                doiTuong.DIEN_THOAI_ME = doiTuongBO.DienThoaiMe.Trim();
            }

            if (!string.IsNullOrEmpty(doiTuongBO.CmtMe))
            {
                doiTuong.CMT_ME = doiTuongBO.CmtMe.Trim();
            }

            if (!string.IsNullOrEmpty(doiTuongBO.TenBo))
            {
                doiTuong.TEN_BO = doiTuongBO.TenBo.Trim();
                doiTuong.TEN_BO_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenBo.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhBo != null)
            {
                doiTuong.NAM_SINH_BO = doiTuongBO.NamSinhBo;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiBo))
            {
                doiTuong.DIEN_THOAI_BO = doiTuongBO.DienThoaiBo.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtBo))
            {
                doiTuong.CMT_BO = doiTuongBO.CmtBo.Trim();
            }

            // The form's guardian fields map to the *_NGUOI_BAO_HO columns, following the same
            // rules as the parent fields.
            if (!string.IsNullOrEmpty(doiTuongBO.TenNguoiGiamHo))
            {
                doiTuong.TEN_NGUOI_BAO_HO = doiTuongBO.TenNguoiGiamHo.Trim();
                doiTuong.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenNguoiGiamHo.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhNguoiGiamHo != null)
            {
                doiTuong.NAM_SINH_NGUOI_BAO_HO = doiTuongBO.NamSinhNguoiGiamHo;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiNguoiGiamHo))
            {
                doiTuong.DIEN_THOAI_NGUOI_BAO_HO = doiTuongBO.DienThoaiNguoiGiamHo.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtNguoiGiamHo))
            {
                doiTuong.CMT_NGUOI_BAO_HO = doiTuongBO.CmtNguoiGiamHo.Trim();
            }
            doiTuong.GHI_CHU = doiTuongBO.GhiChu;
            doiTuong.GIOI_TINH = doiTuongBO.GioiTinh;
            // New records start live (IS_ACTIVE 0) whatever the form sends.
            doiTuong.IS_ACTIVE = IS_ACTIVE.ACTIVE;
            // NGAY_TAO uses the server's local time, as does CHANGED_DATE in the audit entry
            // below.
            doiTuong.NGAY_TAO = DateTime.Now;
            doiTuong.NGUOI_TAO = userInfo.UserID;

            // Save commits the insert. The audit entry and index sync that follow read
            // DOI_TUONG_2_ID from the saved entity, so they must stay after this call.
            this.repository.Insert(doiTuong);
            this.repository.Save();

            //Lưu lịch sử thay đổi
            var log = new DATA_AUDIT
            {
                ROW_ID = doiTuong.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2",
                OLD_VALUE = "",
                NEW_VALUE = ("Tạo mới")
            };

            // The audit entry goes to a separate MongoDB store, outside the relational save above.
            // It names the whole row rather than one column, with an empty old value.
            MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT>();
            mongoDbRepository.Collection.InsertOneAsync(log);

            //Đồng bộ Elasticsearch
            try
            {
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                // A sync failure is logged and swallowed, so the record that is already saved is
                // still returned, even if the search index has not been updated.
                await elasticsearchBusiness.DongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                GenericBussiness<Model.TCMR.DOI_TUONG_2>.log.Error(ex);
            }
            return doiTuong;
        }
        /// <summary>
        /// Inserts an entity the caller has built, using raw SQL instead of the repository.
        /// DOI_TUONG_2_ID and MA_DOI_TUONG are written exactly as given, so the caller must supply
        /// them. No code is generated and no site lookup or notification runs. Only the 25 listed
        /// columns are written, so NGAY_TAO and NGUOI_TAO, among others, are not set here.
        /// </summary>
        public async Task<Model.TCMR.DOI_TUONG_2> ThemMoiDoiTuongCovid(Model.TCMR.DOI_TUONG_2 doiTuong, UserInfoBO userInfo)
        {
            try
            {
                // Each parameter name matches a :NAME placeholder in the statement below. Adding a
                // column needs a dyParam entry plus the column name and its placeholder at
                // matching positions in both lists.
                DynamicParameters dyParam = new DynamicParameters();
                dyParam.Add("DOI_TUONG_2_ID", doiTuong.DOI_TUONG_2_ID);
                dyParam.Add("MA_DOI_TUONG", doiTuong.MA_DOI_TUONG);
                dyParam.Add("TINH_DANG_KY_ID", doiTuong.TINH_DANG_KY_ID);
                dyParam.Add("TINH_ID", doiTuong.TINH_ID);
                dyParam.Add("HUYEN_DANG_KY_ID", doiTuong.HUYEN_DANG_KY_ID);
                dyParam.Add("HUYEN_ID", doiTuong.HUYEN_ID);
                dyParam.Add("XA_DANG_KY_ID", doiTuong.XA_DANG_KY_ID);
                dyParam.Add("XA_ID", doiTuong.XA_ID);
                dyParam.Add("HO_TEN", doiTuong.HO_TEN);
                dyParam.Add("HSSK_ID", doiTuong.HSSK_ID);
                dyParam.Add("IS_ACTIVE", doiTuong.IS_ACTIVE);
                dyParam.Add("MA_COSO_DUYET", doiTuong.MA_COSO_DUYET);
                dyParam.Add("MA_DD_YTE", doiTuong.MA_DD_YTE);
                dyParam.Add("MA_DINH_DANH", doiTuong.MA_DINH_DANH);
                dyParam.Add("CO_SO_ID", doiTuong.CO_SO_ID);
                dyParam.Add("DT_T_COVID", doiTuong.DT_T_COVID);
                dyParam.Add("DU_MUI_COVID", doiTuong.DU_MUI_COVID);
                dyParam.Add("HO_TEN_EN", doiTuong.HO_TEN_EN);
                dyParam.Add("GIOI_TINH", doiTuong.GIOI_TINH);
                dyParam.Add("DAN_TOC_ID", doiTuong.DAN_TOC_ID);
                dyParam.Add("DIA_CHI", doiTuong.DIA_CHI);
                dyParam.Add("DIA_CHI_DANG_KY", doiTuong.DIA_CHI_DANG_KY);
                dyParam.Add("SO_DIEN_THOAI", doiTuong.SO_DIEN_THOAI);
                dyParam.Add("GHI_CHU", doiTuong.GHI_CHU);
                dyParam.Add("NGAY_SINH", doiTuong.NGAY_SINH);
                var sqldr = new System.Text.StringBuilder();
                // Values are bound through parameters and never spliced into the text, so a name
                // or address containing quotes cannot change the statement.
                sqldr.Append("insert into DOI_TUONG_2(DOI_TUONG_2_ID, MA_DOI_TUONG, TINH_DANG_KY_ID, TINH_ID, HUYEN_DANG_KY_ID,\r\n");
                sqldr.Append("HUYEN_ID,XA_DANG_KY_ID,XA_ID,HO_TEN,HSSK_ID,IS_ACTIVE,MA_COSO_DUYET,MA_DD_YTE,MA_DINH_DANH,CO_SO_ID,DT_T_COVID,DU_MUI_COVID,HO_TEN_EN,\r\n");
                sqldr.Append("GIOI_TINH,DAN_TOC_ID,DIA_CHI,DIA_CHI_DANG_KY,SO_DIEN_THOAI,GHI_CHU,NGAY_SINH) \r\n");
                sqldr.Append("                                                    values(:DOI_TUONG_2_ID, :MA_DOI_TUONG, :TINH_DANG_KY_ID, :TINH_ID, :HUYEN_DANG_KY_ID,\r\n");
                sqldr.Append(":HUYEN_ID,:XA_DANG_KY_ID,:XA_ID,:HO_TEN,:HSSK_ID,:IS_ACTIVE,:MA_COSO_DUYET,:MA_DD_YTE,:MA_DINH_DANH,:CO_SO_ID,:DT_T_COVID,:DU_MUI_COVID,:HO_TEN_EN,\r\n");
                sqldr.Append(":GIOI_TINH,:DAN_TOC_ID,:DIA_CHI,:DIA_CHI_DANG_KY,:SO_DIEN_THOAI,:GHI_CHU,:NGAY_SINH)");

                // Runs the insert through the shared Query helper with the bound parameters.
                var query = this.Query<Model.TCMR.DOI_TUONG_2>(sqldr.ToString(), dyParam, commandType: 
                                CommandType.Text).ToList();

            }
            catch( Exception e)
            {
                // Insert errors are logged here and passed on to the caller, so no audit entry or
                // index refresh runs for a row that was not saved.
                GenericBussiness<Model.TCMR.DOI_TUONG_2>.log.Error(e);
                throw;
            }
            // This is the same audit entry the other two methods write. It is reached only when
            // the insert above did not throw.
            var log = new DATA_AUDIT
            {
                ROW_ID = doiTuong.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2",
                OLD_VALUE = "",
                NEW_VALUE = ("Tạo mới")
            };

            MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT>();
            mongoDbRepository.Collection.InsertOneAsync(log);

            //Đồng bộ Elasticsearch
            try
            {
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                // Sync errors are logged and swallowed here, as in ThemMoiTreEm.
                await elasticsearchBusiness.DongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                GenericBussiness<Model.TCMR.DOI_TUONG_2>.log.Error(ex);
            }
            // Returns the same instance that was passed in; this method does not modify it.
            return doiTuong;
        }
        /// <summary>
        /// Creates a non-child record using the same flow as ThemMoiTreEm: code generation, site
        /// matching, an optional notification, the repository save, the audit entry and the sync.
        /// It maps only the person's own fields. It skips the BVUVSS date, the UVSS dose count, the
        /// protection flag, the caregiver and every parent and guardian field.
        /// </summary>
        public async Task<Model.TCMR.DOI_TUONG_2> ThemMoiDoiTuongKhac(DoiTuongBO doiTuongBO, UserInfoBO userInfo)
        {
            CosotiemchungBusiness CosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            Model.TCMR.DOI_TUONG_2 doiTuong = new Model.TCMR.DOI_TUONG_2();
            doiTuong.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            doiTuong.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower());
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", CultureInfo.CurrentCulture);
            }
            // Same precondition as in ThemMoiTreEm: an empty NgaySinh or a missing XaDangKyId
            // makes .Value throw here.
            doiTuong.MA_DOI_TUONG = this.SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, doiTuong.NGAY_SINH.Value.Year);
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;
            doiTuong.TINH_ID = doiTuongBO.TinhId;
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;
            doiTuong.XA_ID = doiTuongBO.XaId;
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;
            doiTuong.TINH_DANG_KY_ID = (doiTuongBO.TinhDangKyId == null) ? null : (decimal?)doiTuongBO.TinhDangKyId;
            doiTuong.HUYEN_DANG_KY_ID = (doiTuongBO.HuyenDangKyId == null) ? null : (decimal?)doiTuongBO.HuyenDangKyId;
            doiTuong.XA_DANG_KY_ID = (doiTuongBO.XaDangKyId == null) ? null : (decimal?)doiTuongBO.XaDangKyId;
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;

            //Tim theo tinh huyen xa thôn
            var coSo = CosotiemchungBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4, null, 0);
            // With no site match, CO_SO_ID stays unset. A match that differs from the user's own
            // site triggers a notification, as in ThemMoiTreEm.
            if (coSo != null)
            {
                doiTuong.CO_SO_ID = coSo.COSO_ID;

                if (userInfo.CoSoTiemID.HasValue && coSo.COSO_ID != userInfo.CoSoTiemID)
                {
                    ThongBaoBusiness ThongBaoBusiness = new ThongBaoBusiness(this.context);
                    ThongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuong.CO_SO_ID.Value, userInfo.TenCoSo, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }
            doiTuong.GHI_CHU = doiTuongBO.GhiChu;
            doiTuong.GIOI_TINH = doiTuongBO.GioiTinh;
            doiTuong.IS_ACTIVE = IS_ACTIVE.ACTIVE;
            doiTuong.NGAY_TAO = DateTime.Now;
            doiTuong.NGUOI_TAO = userInfo.UserID;

            this.repository.Insert(doiTuong);
            // The DOI_TUONG_2_ID used by the audit entry and the sync below is read from the
            // entity saved here.
            this.repository.Save();

            //Lưu lịch sử thay đổi
            var log = new DATA_AUDIT
            {
                ROW_ID = doiTuong.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2",
                OLD_VALUE = "",
                NEW_VALUE = ("Tạo mới")
            };

            MongoDbRepository<DATA_AUDIT> mongoDbRepository = new MongoDbRepository<DATA_AUDIT>();
            mongoDbRepository.Collection.InsertOneAsync(log);

            //Đồng bộ Elasticsearch
            try
            {
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                // A sync error is only logged, and the saved record is still returned.
                await elasticsearchBusiness.DongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                GenericBussiness<Model.TCMR.DOI_TUONG_2>.log.Error(ex);
            }
            return doiTuong;
        }
    }
}

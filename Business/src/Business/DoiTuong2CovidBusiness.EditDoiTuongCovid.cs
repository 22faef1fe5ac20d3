/*
 * Applies an edit form for one COVID vaccination subject to its stored row. Each field of the
 * business object is compared with the loaded entity, a DATA_AUDIT document is written to MongoDB
 * for every difference, and the new value is then copied over. Location and ethnicity ids are
 * logged as names, looked up through the Tinh, Huyen, Xa, ThonAp and DanToc businesses on the same
 * context. The registration location is compared to choose notifications before it is overwritten,
 * and the owning facility is looked up again from it. After the main row is saved, the pregnancy
 * history rows are upserted or soft-deleted to match the submitted arrays, and the subject is then
 * re-synced to Elasticsearch.
 */
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using DAL.Repository;
using Model;
using Model.TCMR;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<Model.TCMR.DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Edits the subject identified by doiTuongBO.DoiTuongId on behalf of userInfo, acting from
        /// facility cosoId. DoiTuongId must have a value, because .Value throws otherwise. Every
        /// audit insert is awaited before the repository save, so audit documents already written
        /// stay in MongoDB even if a later step throws.
        /// </summary>
        public async Task EditDoiTuongCovid(DoiTuongBO doiTuongBO, UserInfoBO userInfo, int cosoId)
        {
            // Set to true whenever any audited field differs. It is read only once, to decide
            // whether to send the "information changed" notification.
            bool ketquathaydoi = false;
            // One timestamp is shared by every audit record of this edit, so all changes from a
            // single save carry the same CHANGED_DATE and can be grouped together.
            var dateData = DateTime.Now;
            var cosotiemchungrepo = new CosotiemchungBusiness(context);
            // The loaded entity is both the source of the old values and the object that gets
            // mutated and saved. Later steps dereference it without a null check.
            var entityOld = GetDoiTuongByID(doiTuongBO.DoiTuongId.Value);
            // The stored name is compared with the trimmed input, so " ABC " against a stored
            // "ABC" counts as no change. NEW_VALUE, however, records the input exactly as typed,
            // before trimming.
            if (entityOld.HO_TEN != doiTuongBO.TenDoiTuong.Trim())
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "HO_TEN", CHANGED_COLUMN_DISPLAY_NAME = "Họ và tên", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.HO_TEN, NEW_VALUE = doiTuongBO.TenDoiTuong });
            }
            entityOld.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            // Derived from the lowercased, trimmed name through ConvertToUnSign. It is recomputed
            // on every edit, even when the name is unchanged.
            entityOld.HO_TEN_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.ToLower().Trim());
            // The stored birth date is formatted as dd/MM/yyyy and compared as text with the input
            // string. NGAY_SINH must already have a value, since .Value throws when it is null. If
            // the input is empty, the texts differ and an audit record is written, but the check
            // below leaves the stored date unchanged.
            if (!entityOld.NGAY_SINH.Value.ToString("dd/MM/yyyy").Equals(doiTuongBO.NgaySinh, StringComparison.CurrentCulture))
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "NGAY_SINH", CHANGED_COLUMN_DISPLAY_NAME = "Ngày sinh", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2",         OLD_VALUE = entityOld.NGAY_SINH.Value.ToString("dd/MM/yyyy"), NEW_VALUE = doiTuongBO.NgaySinh });
            }
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // Throws FormatException if the text does not exactly match dd/MM/yyyy. For
                // example, "5/3/2000" fails, while "05/03/2000" parses to 5 March 2000.
                entityOld.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }
            if (entityOld.NGUNG_THEO_DOI != doiTuongBO.NgungTheoDoi)
            {
                ketquathaydoi = true;
                // Audited as labels rather than numbers: 0 is logged as "Tắt" and any other value
                // as "Bật".
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "NGUNG_THEO_DOI", CHANGED_COLUMN_DISPLAY_NAME = "Ngừng theo dõi", CHANGED_DATE = dateData,         CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.NGUNG_THEO_DOI == 0 ? "Tắt" : "Bật", NEW_VALUE = doiTuongBO.NgungTheoDoi == 0 ? "Tắt" : "Bật" });
            }
            entityOld.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            if (entityOld.SO_DIEN_THOAI != doiTuongBO.DienThoai)
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "SO_DIEN_THOAI", CHANGED_COLUMN_DISPLAY_NAME = "Số điện thoại", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.SO_DIEN_THOAI, NEW_VALUE = doiTuongBO.DienThoai });
            }
            entityOld.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            if (entityOld.MA_DINH_DANH != doiTuongBO.CMT)
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "MA_DINH_DANH", CHANGED_COLUMN_DISPLAY_NAME = "CMT/CCCD", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.MA_DINH_DANH, NEW_VALUE = doiTuongBO.CMT });
            }
            entityOld.MA_DINH_DANH = doiTuongBO.CMT;
            if (entityOld.THE_BHYT != doiTuongBO.TheBHYT)
            {
                ketquathaydoi = true;
                // From here on, several fields log CHANGED_TABLE as "DOI_TUONG_2_COVID" instead of
                // "DOI_TUONG_2". Anything that filters audit records by table has to query both
                // labels.
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "THE_BHYT", CHANGED_COLUMN_DISPLAY_NAME = "THE BHYT", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2_COVID", OLD_VALUE = entityOld.THE_BHYT, NEW_VALUE = doiTuongBO.TheBHYT });
            }
            entityOld.THE_BHYT = doiTuongBO.TheBHYT;
            if (entityOld.NGHE_NGHIEP != doiTuongBO.NgheNghiep)
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "NGHE_NGHIEP", CHANGED_COLUMN_DISPLAY_NAME = "Nghề nghiệp", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2_COVID", OLD_VALUE = entityOld.NGHE_NGHIEP, NEW_VALUE = doiTuongBO.NgheNghiep });
            }
            entityOld.NGHE_NGHIEP = doiTuongBO.NgheNghiep;
            if (entityOld.NOI_CONG_TAC != doiTuongBO.NoiCongTac)
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "NOI_CONG_TAC", CHANGED_COLUMN_DISPLAY_NAME = "Nơi công tác", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2_COVID", OLD_VALUE = entityOld.NOI_CONG_TAC, NEW_VALUE = doiTuongBO.NoiCongTac });
            }
            entityOld.NOI_CONG_TAC = doiTuongBO.NoiCongTac;
            {
                // Nullable comparison: null against null counts as equal, and null against a value
                // counts as a change. Nullable ToString yields an empty string when there is no
                // value, so a cleared id is logged as "".
                if (entityOld.NOI_QUAN_LY != doiTuongBO.NoiQuanLyId)
                {
                    ketquathaydoi = true;
                    await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "NOI_QUAN_LY", CHANGED_COLUMN_DISPLAY_NAME = "Nơi quản lý", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2_COVID", OLD_VALUE = entityOld.NOI_QUAN_LY.ToString(), NEW_VALUE = doiTuongBO.NoiQuanLyId.ToString() });
                }
                // Converts the nullable input to decimal? to match the column type, keeping null
                // as null.
                entityOld.NOI_QUAN_LY = (doiTuongBO.NoiQuanLyId != null ? (decimal?)doiTuongBO.NoiQuanLyId : null);
            }
            {
                if (entityOld.DT_T_COVID != doiTuongBO.DtTCovid)
                {
                    ketquathaydoi = true;
                    await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "DT_T_COVID", CHANGED_COLUMN_DISPLAY_NAME = "DT_T_COVID", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2_COVID", OLD_VALUE = entityOld.DT_T_COVID.ToString(), NEW_VALUE = doiTuongBO.DtTCovid.ToString() });
                }
                entityOld.DT_T_COVID = (doiTuongBO.DtTCovid != null ? (decimal?)doiTuongBO.DtTCovid : null);
            }
            if (entityOld.EMAIL != doiTuongBO.Email)
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "EMAIL", CHANGED_COLUMN_DISPLAY_NAME = "Email", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2_COVID", OLD_VALUE = entityOld.EMAIL, NEW_VALUE = doiTuongBO.Email });
            }
            entityOld.EMAIL = doiTuongBO.Email;
            {
                if (entityOld.QUOC_GIA_ID != doiTuongBO.QuocGiaId)
                {
                    ketquathaydoi = true;
                    await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "QUOC_GIA", CHANGED_COLUMN_DISPLAY_NAME = "Quốc Gia", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2_COVID", OLD_VALUE = entityOld.QUOC_GIA_ID.ToString(), NEW_VALUE = doiTuongBO.QuocGiaId.ToString() });
                }
                entityOld.QUOC_GIA_ID = (doiTuongBO.QuocGiaId != null ? (decimal?)doiTuongBO.QuocGiaId : null);
            }
            if (entityOld.DAN_TOC_ID != doiTuongBO.DanTocId)
            {
                ketquathaydoi = true;
                var repoDanToc = new DanTocBusiness(context);
                // Both the old and the new ethnicity are logged by name, each looked up after a
                // short cast. A null id on either side is logged as an empty string rather than
                // looked up.
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "DAN_TOC", CHANGED_COLUMN_DISPLAY_NAME = "Dân tộc", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2",         OLD_VALUE = entityOld.DAN_TOC_ID != null ? repoDanToc.GetDanTocById((short)entityOld.DAN_TOC_ID).TEN_DAN_TOC : string.Empty, NEW_VALUE = doiTuongBO.DanTocId != null ? repoDanToc.GetDanTocById((short)doiTuongBO.DanTocId).TEN_DAN_TOC : string.Empty });
            }
            entityOld.DAN_TOC_ID = doiTuongBO.DanTocId;
            if (entityOld.TINH_ID != doiTuongBO.TinhId)
            {
                ketquathaydoi = true;
                var repoTinh = new TinhBusiness(context);
                // Both ids are passed to the name lookup as they are, including null, so the
                // logged text for a missing province depends on GetTenTinhByTinhID.
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "TINH_ID", CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Hộ khẩu)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = repoTinh.GetTenTinhByTinhID(entityOld.TINH_ID), NEW_VALUE = repoTinh.GetTenTinhByTinhID(doiTuongBO.TinhId) });
            }
            entityOld.TINH_ID = doiTuongBO.TinhId;
            if (entityOld.HUYEN_ID != doiTuongBO.HuyenId)
            {
                ketquathaydoi = true;
                var repoHuyen = new HuyenBusiness(context);
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "HUYEN_ID", CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Hộ khẩu)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = repoHuyen.GetTenHuyenByHuyenID(entityOld.HUYEN_ID), NEW_VALUE = repoHuyen.GetTenHuyenByHuyenID(doiTuongBO.HuyenId) });
            }
            entityOld.HUYEN_ID = doiTuongBO.HuyenId;
            if (entityOld.XA_ID != doiTuongBO.XaId)
            {
                ketquathaydoi = true;
                var repoXa = new XaBusiness(context);
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "XA_ID", CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Hộ khẩu)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = repoXa.GetTenXaByXaID(entityOld.XA_ID), NEW_VALUE = repoXa.GetTenXaByXaID(doiTuongBO.XaId) });
            }
            entityOld.XA_ID = doiTuongBO.XaId;
            if (entityOld.THON_AP_ID != doiTuongBO.ThonApId)
            {
                ketquathaydoi = true;
                var repoThonAp = new ThonApBusiness(context);
                // Hamlet ids are cast to int only when present. A missing id is logged as an empty
                // string.
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "THON_AP_ID", CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Hộ khẩu)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2",         OLD_VALUE = entityOld.THON_AP_ID != null ? repoThonAp.GetTenThonByThonID((int)entityOld.THON_AP_ID) : string.Empty, NEW_VALUE = doiTuongBO.ThonApId != null ? repoThonAp.GetTenThonByThonID((int)doiTuongBO.ThonApId) : string.Empty });
            }
            entityOld.THON_AP_ID = doiTuongBO.ThonApId;
            // Null-aware text comparison. With old null and new "X", the second clause is true;
            // with old "X" and new null, "X".Equals(null) is false, so the first clause is true.
            // When both are null, neither clause holds and no audit is written.
            if (entityOld.DIA_CHI != null && !entityOld.DIA_CHI.Equals(doiTuongBO.DiaChiChiTiet, StringComparison.CurrentCulture) || doiTuongBO.DiaChiChiTiet != null && !doiTuongBO.DiaChiChiTiet.Equals(entityOld.DIA_CHI))
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "DIA_CHI", CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Hộ khẩu)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.DIA_CHI, NEW_VALUE = doiTuongBO.DiaChiChiTiet });
            }
            entityOld.DIA_CHI = doiTuongBO.DiaChiChiTiet;
            if (entityOld.DIA_CHI_DANG_KY != null && !entityOld.DIA_CHI_DANG_KY.Equals(doiTuongBO.DiaChiDangKyChiTiet, StringComparison.CurrentCulture) || doiTuongBO.DiaChiDangKyChiTiet != null && !doiTuongBO.DiaChiDangKyChiTiet.Equals(entityOld.DIA_CHI_DANG_KY))
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "DIA_CHI_DANG_KY", CHANGED_COLUMN_DISPLAY_NAME = "Địa chỉ chi tiết (Đăng ký tiêm)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.DIA_CHI_DANG_KY, NEW_VALUE = doiTuongBO.DiaChiDangKyChiTiet });
            }
            entityOld.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
            // Gender is written as 1 on every edit, whatever the form holds, and no audit record
            // is produced for it.
            entityOld.GIOI_TINH = 1;
            if (entityOld.GHI_CHU != doiTuongBO.GhiChu)
            {
                ketquathaydoi = true;
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "GHI_CHU", CHANGED_COLUMN_DISPLAY_NAME = "Ghi chú", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.GHI_CHU, NEW_VALUE = doiTuongBO.GhiChu });
            }
            entityOld.GHI_CHU = doiTuongBO.GhiChu;
            if (entityOld.SO_MUI_UV_DA_TIEM != doiTuongBO.SoMuiUVDaTiem)
            {
                ketquathaydoi = true;
                // Null counts are logged as an empty string; otherwise the number is logged as
                // text.
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "SO_MUI_UV_DA_TIEM", CHANGED_COLUMN_DISPLAY_NAME = "Số mũi uốn ván đã tiêm", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.SO_MUI_UV_DA_TIEM == null ? "" : entityOld.SO_MUI_UV_DA_TIEM.ToString(), NEW_VALUE = doiTuongBO.SoMuiUVDaTiem == null ? "" : doiTuongBO.SoMuiUVDaTiem.ToString() });
            }
            entityOld.SO_MUI_UV_DA_TIEM = doiTuongBO.SoMuiUVDaTiem;
            // The facility performing the edit, not the subject's facility. Its location is
            // compared against the subject's registration location below.
            var coso = cosotiemchungrepo.GetCoSoByCoSoID(cosoId);
            var repoThongBao = new ThongBaoBusiness(context);
            if (ketquathaydoi)
            {
                // Runs before the registration fields are overwritten, so it compares the acting
                // facility with the subject's previous registration location. If any of province,
                // district or commune differs, the subject's owning facility is notified of the
                // information change. CO_SO_ID is cast to int, so it must not be null here.
                if (coso.TINH_ID != entityOld.TINH_DANG_KY_ID || coso.HUYEN_ID != entityOld.HUYEN_DANG_KY_ID || coso.XA_ID != entityOld.XA_DANG_KY_ID)
                {
                    repoThongBao.TaoThongBaoThayDoiThongTinDoiTuong(userInfo.UserID, cosoId, (int)entityOld.CO_SO_ID, coso.TENCOSO, entityOld.HO_TEN, entityOld.MA_DOI_TUONG);
                }
            }

            // Looks for a facility at the newly submitted registration location, using the fixed
            // extra arguments shown. If none is found, CO_SO_ID keeps its previous value.
            COSOTIEMCHUNG cos = cosotiemchungrepo.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4, null, 0);
            if (cos != null)
            {
                entityOld.CO_SO_ID = (decimal?)cos.COSO_ID;
            }

            // This check has to precede the assignments below; once TINH_DANG_KY_ID and the others
            // are overwritten, old and new would always be equal. The notification targets
            // CO_SO_ID, which by now may already be the facility just resolved for the new
            // location.
            if (entityOld.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId || entityOld.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId || entityOld.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                repoThongBao = new ThongBaoBusiness(context);
                repoThongBao.TaoThongBaoThayDoiDiaDiemTiem(userInfo.UserID, cosoId, (int)entityOld.CO_SO_ID, coso.TENCOSO, entityOld.HO_TEN, entityOld.MA_DOI_TUONG);
            }
            if (entityOld.TINH_DANG_KY_ID != doiTuongBO.TinhDangKyId)
            {
                ketquathaydoi = true;
                var repoTinh = new TinhBusiness(context);
                // Old registration ids are cast to int and looked up only when present. New ones
                // are read through .Value under the same null guard.
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "TINH_DANG_KY_ID", CHANGED_COLUMN_DISPLAY_NAME = "Tỉnh/Thành phố (Đăng ký tiêm)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.TINH_DANG_KY_ID != null ? repoTinh.GetTenTinhByTinhID((int)entityOld.TINH_DANG_KY_ID) : string.Empty, NEW_VALUE = doiTuongBO.TinhDangKyId != null ? repoTinh.GetTenTinhByTinhID(doiTuongBO.TinhDangKyId.Value) : string.Empty });
            }
            entityOld.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId;

            if (entityOld.HUYEN_DANG_KY_ID != doiTuongBO.HuyenDangKyId)
            {
                ketquathaydoi = true;
                var repoHuyen = new HuyenBusiness(context);
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "HUYEN_DANG_KY_ID", CHANGED_COLUMN_DISPLAY_NAME = "Quận/Huyện (Đăng ký tiêm)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.HUYEN_DANG_KY_ID != null ? repoHuyen.GetTenHuyenByHuyenID((int)entityOld.HUYEN_DANG_KY_ID) : string.Empty, NEW_VALUE = doiTuongBO.HuyenDangKyId != null ? repoHuyen.GetTenHuyenByHuyenID(doiTuongBO.HuyenDangKyId.Value) : string.Empty });
            }
            entityOld.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId;
            if (entityOld.XA_DANG_KY_ID != doiTuongBO.XaDangKyId)
            {
                ketquathaydoi = true;
                var repoXa = new XaBusiness(context);
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "XA_DANG_KY_ID", CHANGED_COLUMN_DISPLAY_NAME = "Xã/Phường (Đăng ký tiêm)", CHANGED_DATE = dateData,         CHANGED_TABLE = "DOI_TUONG_2", OLD_VALUE = entityOld.XA_DANG_KY_ID != null ? repoXa.GetTenXaByXaID((int)entityOld.XA_DANG_KY_ID) : string.Empty, NEW_VALUE = doiTuongBO.XaDangKyId != null ? repoXa.GetTenXaByXaID(doiTuongBO.XaDangKyId.Value) : string.Empty });
            }
            entityOld.XA_DANG_KY_ID = doiTuongBO.XaDangKyId;
            if (entityOld.THON_AP_DANG_KY_ID != doiTuongBO.ThonApDangKyId)
            {
                ketquathaydoi = true;
                var repoThonAp = new ThonApBusiness(context);
                await new MongoDbRepository<DATA_AUDIT>().Collection.InsertOneAsync(new DATA_AUDIT { ROW_ID = entityOld.DOI_TUONG_2_ID, CHANGED_BY_ORG = userInfo.TenCoSo, CHANGED_BY_USER = userInfo.Username, CHANGED_COLUMN = "THON_AP_DANG_KY_ID", CHANGED_COLUMN_DISPLAY_NAME = "Thôn/Ấp (Đăng ký tiêm)", CHANGED_DATE = dateData, CHANGED_TABLE = "DOI_TUONG_2",         OLD_VALUE = entityOld.THON_AP_DANG_KY_ID != null ? repoThonAp.GetTenThonByThonID((int)entityOld.THON_AP_DANG_KY_ID) : string.Empty, NEW_VALUE = doiTuongBO.ThonApDangKyId != null ? repoThonAp.GetTenThonByThonID((int)doiTuongBO.ThonApDangKyId) : string.Empty });
            }
            entityOld.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            // 0 is the same live-row value that the pregnancy history queries below filter on,
            // where 1 marks a removed row. Saving an edit therefore always leaves the subject
            // live.
            entityOld.IS_ACTIVE = 0;
            entityOld.NGAY_SUA = DateTime.Now;
            // Together with NGAY_SUA, this stamps the last editor on the row itself, separately
            // from the per-field audit trail.
            entityOld.NGUOI_SUA = userInfo.UserID;

            // Persists the subject row first. The pregnancy history below is saved through its own
            // repository in later calls, so a failure there does not undo this save.
            repository.Update(entityOld);
            repository.Save();//  bang covid

            // History is synchronised only when both arrays are present and non-empty. An empty
            // submission leaves existing rows untouched rather than deleting them. NgayMangThai,
            // TrangThai and NgaySinhEmBe are indexed in step with LanMangThai, so each must be at
            // least as long.
            if (doiTuongBO.LanMangThai != null && doiTuongBO.NgayMangThai != null && doiTuongBO.LanMangThai.Length != 0 && doiTuongBO.NgayMangThai.Length != 0)
            {
                var rslichsumangthaiRepository = new LichSuMangThaiRepository(context);
                for (int i = 0; i < doiTuongBO.LanMangThai.Length; i++)
                {
                    var lmt = (short)doiTuongBO.LanMangThai[i];
                    // Matches a live history row of this subject by pregnancy number. If several
                    // rows share that number, only the first one returned is updated.
                    var itemlsmt = context.LICH_SU_MANG_THAI.Where(l => l.IS_ACTIVE == (short)0
                                                                        && l.LAN_MANG_THAI == lmt
                                                                        && l.DOI_TUONG_ID == doiTuongBO.DoiTuongId).FirstOrDefault();
                    if (itemlsmt != null)
                    {
                        itemlsmt.DOI_TUONG_ID = entityOld.DOI_TUONG_2_ID;
                        itemlsmt.LAN_MANG_THAI = (short)doiTuongBO.LanMangThai[i];
                        // ParseExact throws on a malformed date. Rows already saved by earlier
                        // iterations remain saved.
                        itemlsmt.NGAY_MANG_THAI = DateTime.ParseExact(doiTuongBO.NgayMangThai[i], "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        itemlsmt.IS_ACTIVE = 0;
                        itemlsmt.TRANG_THAI = (short)doiTuongBO.TrangThai[i];
                        itemlsmt.NGAY_SUA = DateTime.Now;
                        itemlsmt.NGUOI_SUA = userInfo.UserID;
                        if (!string.IsNullOrEmpty(doiTuongBO.NgaySinhEmBe[i]))
                        {
                            itemlsmt.NGAY_SINH_EM_BE = DateTime.ParseExact(doiTuongBO.NgaySinhEmBe[i], "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            // On update, an empty baby birth date clears the stored value. On
                            // insert, it is simply left unset.
                            itemlsmt.NGAY_SINH_EM_BE = null;
                        }

                        rslichsumangthaiRepository.Update(itemlsmt);
                        // Each row is saved on its own inside the loop, so a failure part-way
                        // keeps the rows processed before it.
                        rslichsumangthaiRepository.Save();
                    }
                    else
                    {
                        var itemnewlsmt = new LICH_SU_MANG_THAI();
                        itemnewlsmt.DOI_TUONG_ID = entityOld.DOI_TUONG_2_ID;
                        itemnewlsmt.LAN_MANG_THAI = (short)doiTuongBO.LanMangThai[i];
                        itemnewlsmt.NGAY_MANG_THAI = DateTime.ParseExact(doiTuongBO.NgayMangThai[i], "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        itemnewlsmt.IS_ACTIVE = 0;
                        itemnewlsmt.TRANG_THAI = (short)doiTuongBO.TrangThai[i];
                        itemnewlsmt.NGAY_TAO = DateTime.Now;
                        itemnewlsmt.NGUOI_TAO = userInfo.UserID;
                        if (!string.IsNullOrEmpty(doiTuongBO.NgaySinhEmBe[i]))
                        {
                            itemnewlsmt.NGAY_SINH_EM_BE = DateTime.ParseExact(doiTuongBO.NgaySinhEmBe[i], "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        }
                        rslichsumangthaiRepository.Insert(itemnewlsmt);
                        rslichsumangthaiRepository.Save();
                    }

                }
                // Every live row of this subject whose pregnancy number was not submitted is
                // selected for soft deletion. For example, with stored numbers 1, 2 and 3 and a
                // submitted [1, 3], only row 2 is selected.
                var lstdelete = context.LICH_SU_MANG_THAI.Where(l => l.IS_ACTIVE == (short)0
                                                                     && !doiTuongBO.LanMangThai.Contains((int)l.LAN_MANG_THAI)
                                                                     && l.DOI_TUONG_ID == doiTuongBO.DoiTuongId).ToList();
                if (lstdelete != null && lstdelete.Count > 0)
                {
                    foreach (LICH_SU_MANG_THAI item in lstdelete)
                    {
                        item.NGAY_SUA = DateTime.Now;
                        item.NGUOI_SUA = userInfo.UserID;
                        // Soft delete: the row is marked with IS_ACTIVE 1 instead of being
                        // removed, and the editor and time are stamped on it.
                        item.IS_ACTIVE = 1;
                        rslichsumangthaiRepository.Update(item);
                    }
                    // One save commits all the soft deletions together.
                    rslichsumangthaiRepository.Save();
                }
            }
            // The Elasticsearch sync runs after every database save. Any exception is logged and
            // swallowed, so the edit stays committed and the caller sees success even if the index
            // was not updated.
            try
            {
                new ElasticsearchBusiness().CovidDongBoTheoDoiTuong(entityOld.DOI_TUONG_2_ID);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}

/*
 * Creates a new COVID vaccination subject record from a DoiTuongBO, in two variants. The import
 * variant also stores the subject's earlier doses, the antigen links for each dose and one sync
 * row per dose; the API variant stores only the subject. Both copy the same fields and generate
 * the subject code from the registration commune and the birth year. Both look up the registered
 * facility from the registration province, district and commune, and may raise a notification to
 * that facility. The database writes run inside a transaction on the shared context, and only
 * after that transaction commits is an audit entry added to a MongoDB collection.
 */
using AutoMapper;
using Business.CommonBusiness;
using Dapper;
using DAL;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using Model;
using Model.TCMR;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Globalization;
namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Builds the subject row, then opens one transaction that inserts it. For every element of
        /// lsTiem, the same transaction saves the dose, links it to every antigen id in
        /// lstKhangNguyen and adds a sync row. Any failure inside the transaction rolls everything
        /// back and rethrows, so no audit entry is written. NgaySinh must be a non-empty yyyyMMdd
        /// string, XaDangKyId must have a value and lsTiem must not be null, or the call throws. An
        /// empty lsTiem commits only the subject row.
        /// </summary>
        public async System.Threading.Tasks.Task<DOI_TUONG_2_COVID> ThemMoiDoiTuongVaLstImport(DoiTuongBO doiTuongBO, List<Model.TCMR.LICH_SU_TIEM_2> lsTiem, UserInfoBO userInfo, List<string> lstKhangNguyen)
        {
            // The helper businesses receive this.context, the same context whose Database
            // transaction is opened further down.
            LichSuTiem2Business lsTiemTienLanBusiness = new LichSuTiem2Business(this.context);
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            LichSuTiemKhangNguyenBusiness lsTiemKNBusiness = new LichSuTiemKhangNguyenBusiness(this.context);
            DOI_TUONG_2_COVID result = new DOI_TUONG_2_COVID();

            // The search copy is the trimmed name, lower-cased and passed through ConvertToUnSign,
            // stored next to the original. TenDoiTuong must not be null or Trim throws. The
            // mother, father and guardian names follow the same pattern.
            result.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            result.HO_TEN_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower());
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // ParseExact accepts only the exact eight-digit form, so "20210315" gives 15 March
                // 2021. Any other shape throws FormatException before anything is saved.
                result.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "yyyyMMdd", CultureInfo.CurrentCulture);
            }
            
            // Both .Value reads need their inputs. With an empty NgaySinh the birth date stays
            // null and this line throws InvalidOperationException; it throws the same way when
            // XaDangKyId is null. For the example date above, the year passed is 2021.
            result.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, result.NGAY_SINH.Value.Year);

            result.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            result.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            result.MA_DINH_DANH = doiTuongBO.CMT;
            result.DAN_TOC_ID = doiTuongBO.DanTocId;
            result.TINH_ID = doiTuongBO.TinhId;
            result.HUYEN_ID = doiTuongBO.HuyenId;
            result.XA_ID = doiTuongBO.XaId;
            result.THON_AP_ID = doiTuongBO.ThonApId;
            result.DIA_CHI = doiTuongBO.DiaChiChiTiet;

            // Nullable ids are copied as decimal?, so a missing id stays null rather than becoming
            // 0.
            result.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId == null ? (decimal?)null : (decimal)doiTuongBO.TinhDangKyId;
            result.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId == null ? (decimal?)null : (decimal)doiTuongBO.HuyenDangKyId;
            result.XA_DANG_KY_ID = doiTuongBO.XaDangKyId == null ? (decimal?)null : (decimal)doiTuongBO.XaDangKyId;
            result.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            result.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
           
            result.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SoMuiUVSS;
            result.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.BVUVSS;
            result.NGUOI_CHAM_SOC = doiTuongBO.NguoiChamSoc;
            result.MA_DD_YTE = doiTuongBO.DonViCongTac;

            // The facility is looked up from the registration address, not the residence address.
            // When no facility matches, CO_SO_ID is left unset and no notification is sent. The
            // notification call happens here, before the insert and outside the transaction opened
            // later.
            var cosotiem = cosotiemchungBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, (short)4, null, 0);
            if (cosotiem != null)
            {
                result.CO_SO_ID = cosotiem.COSO_ID;
                // A notification goes out only when the person's facility differs from the user's;
                // a user without a facility sends none.
                if (userInfo.CoSoTiemID.HasValue && cosotiem.COSO_ID != userInfo.CoSoTiemID)
                {
                    ThongBaoBusiness thongBaoBusiness = new ThongBaoBusiness(context);
                    thongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)result.CO_SO_ID.Value, userInfo.TenCoSo, result.HO_TEN, result.MA_DOI_TUONG);
                }
            }
            // Parent and guardian fields are copied only when present, and are trimmed. Absent
            // ones stay as the new entity has them. A whitespace-only value passes IsNullOrEmpty
            // and is stored as an empty string after Trim.
            if (!string.IsNullOrEmpty(doiTuongBO.TenMe))
            {
                result.TEN_ME = doiTuongBO.TenMe.Trim();
                result.TEN_ME_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenMe.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhMe != null)
            {
                result.NAM_SINH_ME = doiTuongBO.NamSinhMe;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiMe))
            {
                result.DIEN_THOAI_ME = doiTuongBO.DienThoaiMe.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtMe))
            {
                result.CMT_ME = doiTuongBO.CmtMe.Trim();
            }

            if (!string.IsNullOrEmpty(doiTuongBO.TenBo))
            {
                result.TEN_BO = doiTuongBO.TenBo.Trim();
                result.TEN_BO_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenBo.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhBo != null)
            {
                result.NAM_SINH_BO = doiTuongBO.NamSinhBo;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiBo))
            {
                result.DIEN_THOAI_BO = doiTuongBO.DienThoaiBo.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtBo))
            {
                result.CMT_BO = doiTuongBO.CmtBo.Trim();
            }

            if (!string.IsNullOrEmpty(doiTuongBO.TenNguoiGiamHo))
            {
                result.TEN_NGUOI_BAO_HO = doiTuongBO.TenNguoiGiamHo.Trim();
                result.TEN_NGUOI_BAO_HO_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenNguoiGiamHo.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhNguoiGiamHo != null)
            {
                result.NAM_SINH_NGUOI_BAO_HO = doiTuongBO.NamSinhNguoiGiamHo;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiNguoiGiamHo))
            {
                result.DIEN_THOAI_NGUOI_BAO_HO = doiTuongBO.DienThoaiNguoiGiamHo.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtNguoiGiamHo))
            {
                result.CMT_NGUOI_BAO_HO = doiTuongBO.CmtNguoiGiamHo.Trim();
            }

            result.GHI_CHU = doiTuongBO.GhiChu;
            result.GIOI_TINH = doiTuongBO.GioiTinh;
            // New subjects start with IS_ACTIVE 0 and a creation stamp in server local time.
            result.IS_ACTIVE = 0;
            result.NGAY_TAO = DateTime.Now;
            result.NGUOI_TAO = userInfo.UserID;
            // This check uses IsNullOrWhiteSpace, unlike the IsNullOrEmpty checks above. A blank
            // or whitespace-only approver code therefore falls back to the current user's
            // Username.
            if (!string.IsNullOrWhiteSpace(doiTuongBO.MaCosoDuyet))
            {
                result.MA_COSO_DUYET = doiTuongBO.MaCosoDuyet;
            }
            else
            {
                result.MA_COSO_DUYET = userInfo.Username;
            }
            result.THE_BHYT = doiTuongBO.TheBHYT;
            result.NGHE_NGHIEP = doiTuongBO.NgheNghiep;
            result.NOI_CONG_TAC = doiTuongBO.NoiCongTac;
            result.NOI_QUAN_LY = doiTuongBO.NoiQuanLyId == null ? (decimal?)null : (decimal)doiTuongBO.NoiQuanLyId;
            // Convert.ToDecimal is applied only when a value is given; otherwise DT_T_COVID keeps
            // its default.
            if (doiTuongBO.DtTCovid != null)
            {
                result.DT_T_COVID = Convert.ToDecimal(doiTuongBO.DtTCovid);
            }
            result.EMAIL = doiTuongBO.Email;
            result.QUOC_GIA_ID = doiTuongBO.QuocGiaId == null ? (decimal?)null : (decimal)doiTuongBO.QuocGiaId;
            result.DU_MUI_COVID = doiTuongBO.DuMuiCovid == null ? (decimal?)null : (decimal)doiTuongBO.DuMuiCovid;
            result.NGAY_DU_MUI_COVID = doiTuongBO.NgayDuMuiCovid;

            // Everything from the subject insert to the last sync row commits or rolls back
            // together. The audit entry below sits outside this scope.
            using (var scope = context.Database.BeginTransaction())
            {
                try
                {
                    // Insert and Save come before the dose loop because every child row reads
                    // result.DOI_TUONG_2_ID after this save.
                    this.repository.Insert(result);
                    this.repository.Save();
                    
                    foreach (var item in lsTiem)
                    {
                        // Each dose is bound to the new subject before it is saved. The rest of
                        // the loop reads item.LICH_SU_TIEM_ID for the antigen and sync rows, so
                        // this save must come first.
                        item.DOI_TUONG_ID = result.DOI_TUONG_2_ID;
                        lsTiemTienLanBusiness.Save(item);
                        // A null or empty antigen list skips the links. Otherwise every dose gets
                        // one link per antigen, so 2 doses with ["1","3"] give 4 rows. The same
                        // antigen list applies to every dose.
                        if (lstKhangNguyen!=null && lstKhangNguyen.Count>0)
                        {
                            foreach (var kn in lstKhangNguyen)
                            {
                                // Decimal.Parse throws FormatException on a non-numeric id, which
                                // rolls the whole transaction back. Dose date and order are copied
                                // from the dose, and a null THU_TU_MUI_TIEM stays a null STT.
                                var lsTiemKN = new LICH_SU_TIEM_KHANG_NGUYEN()
                                {
                                    KHANG_NGUYEN_ID = Decimal.Parse(kn),
                                    LICH_SU_TIEM_ID = item.LICH_SU_TIEM_ID,
                                    DOI_TUONG_ID = result.DOI_TUONG_2_ID,
                                    NGAY_TIEM = item.NGAY_TIEM,
                                    STT = item.THU_TU_MUI_TIEM == null ? (byte?)null : (byte)item.THU_TU_MUI_TIEM,
                                };
                                // Each link is saved on its own, right after it is inserted.
                                lsTiemKNBusiness.Insert(lsTiemKN);
                                lsTiemKNBusiness.Save();
                            }
                        }

                        // One sync row is written per dose, using raw SQL through Dapper with
                        // colon-prefixed named parameters bound from DynamicParameters.
                        string insScript = "insert into lich_su_tiem_cv_sync_hssk(lich_su_tiem_2_id, doi_tuong_2_id, co_so_id, ngay_tiem, so_lan_gui)\r\n"
                                         + "values(:lich_su_tiem_2_id, :doi_tuong_2_id, :co_so_id, :ngay_tiem, :so_lan_gui)\r\n";
                        var paramsInsert = new DynamicParameters();
                        paramsInsert.Add("lich_su_tiem_2_id", item.LICH_SU_TIEM_ID);
                        paramsInsert.Add("doi_tuong_2_id", result.DOI_TUONG_2_ID);
                        // co_so_id is the logged-in user's facility, which may be null and may
                        // differ from the subject's CO_SO_ID. so_lan_gui starts at 0.
                        paramsInsert.Add("co_so_id", userInfo.CoSoTiemID);
                        paramsInsert.Add("ngay_tiem", item.NGAY_TIEM);
                        paramsInsert.Add("so_lan_gui", 0);
                        Execute(insScript, paramsInsert, commandType: CommandType.Text);
                    }
                    // Commit is reached only after every dose, link and sync row has succeeded.
                    scope.Commit();
                }
                catch
                {
                    // Rolls back and then rethrows, so the caller sees the original exception and
                    // the audit step is skipped.
                    scope.Rollback();
                    throw;
                }
            }
            // The audit entry is built only after a successful commit. It records the new row id,
            // the user name and the user's facility name, with an empty OLD_VALUE and fixed labels
            // for column and new value.
            DATA_AUDIT auditLog = new DATA_AUDIT()
            {
                ROW_ID = result.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2_COVID",
                OLD_VALUE = "",
                NEW_VALUE = "Tạo mới"
            };
            MongoDbRepository<DATA_AUDIT> MongoDBDataAudits = new MongoDbRepository<DATA_AUDIT>();
            MongoDBDataAudits.Collection.InsertOneAsync(auditLog);
            // The returned entity carries the DOI_TUONG_2_ID read after the save, which is the
            // same id used for the child rows and the audit entry.
            return result;
        }

        /// <summary>
        /// Does the same field mapping, facility lookup, notification and audit as
        /// ThemMoiDoiTuongVaLstImport, but writes no dose history, antigen links or sync rows. Here
        /// the transaction wraps only the subject insert. The same preconditions on TenDoiTuong,
        /// NgaySinh and XaDangKyId apply, and a bad date string throws before any write.
        /// </summary>
        public async System.Threading.Tasks.Task<DOI_TUONG_2_COVID> ThemMoiDoiTuongTiemCovidTuAPI(DoiTuongBO doiTuongBO, UserInfoBO userInfo)
        {
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            DOI_TUONG_2_COVID result = new DOI_TUONG_2_COVID();

            result.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            result.HO_TEN_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower());
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                result.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "yyyyMMdd", CultureInfo.CurrentCulture);
            }
            
            // As in the import path, this throws when the birth date was empty or XaDangKyId is
            // null.
            result.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, result.NGAY_SINH.Value.Year);

            result.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            result.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            result.MA_DINH_DANH = doiTuongBO.CMT;
            result.DAN_TOC_ID = doiTuongBO.DanTocId;
            result.TINH_ID = doiTuongBO.TinhId;
            result.HUYEN_ID = doiTuongBO.HuyenId;
            result.XA_ID = doiTuongBO.XaId;
            result.THON_AP_ID = doiTuongBO.ThonApId;
            result.DIA_CHI = doiTuongBO.DiaChiChiTiet;

            result.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId == null ? (decimal?)null : (decimal)doiTuongBO.TinhDangKyId;
            result.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId == null ? (decimal?)null : (decimal)doiTuongBO.HuyenDangKyId;
            result.XA_DANG_KY_ID = doiTuongBO.XaDangKyId == null ? (decimal?)null : (decimal)doiTuongBO.XaDangKyId;
            result.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            result.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;

            result.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SoMuiUVSS;
            result.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.BVUVSS;
            result.NGUOI_CHAM_SOC = doiTuongBO.NguoiChamSoc;
            result.MA_DD_YTE = doiTuongBO.DonViCongTac;

            // The facility comes from the registration address. The notification below is sent
            // before the insert and outside the transaction, so it is raised even if the insert
            // later fails.
            var cosotiem = cosotiemchungBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, (short)4, null, 0);
            if (cosotiem != null)
            {
                result.CO_SO_ID = cosotiem.COSO_ID;
                if (userInfo.CoSoTiemID.HasValue && cosotiem.COSO_ID != userInfo.CoSoTiemID)
                {
                    ThongBaoBusiness thongBaoBusiness = new ThongBaoBusiness(context);
                    thongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)result.CO_SO_ID.Value, userInfo.TenCoSo, result.HO_TEN, result.MA_DOI_TUONG);
                }
            }
            if (!string.IsNullOrEmpty(doiTuongBO.TenMe))
            {
                result.TEN_ME = doiTuongBO.TenMe.Trim();
                result.TEN_ME_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenMe.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhMe != null)
            {
                result.NAM_SINH_ME = doiTuongBO.NamSinhMe;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiMe))
            {
                result.DIEN_THOAI_ME = doiTuongBO.DienThoaiMe.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtMe))
            {
                result.CMT_ME = doiTuongBO.CmtMe.Trim();
            }

            if (!string.IsNullOrEmpty(doiTuongBO.TenBo))
            {
                result.TEN_BO = doiTuongBO.TenBo.Trim();
                result.TEN_BO_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenBo.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhBo != null)
            {
                result.NAM_SINH_BO = doiTuongBO.NamSinhBo;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiBo))
            {
                result.DIEN_THOAI_BO = doiTuongBO.DienThoaiBo.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtBo))
            {
                result.CMT_BO = doiTuongBO.CmtBo.Trim();
            }

            if (!string.IsNullOrEmpty(doiTuongBO.TenNguoiGiamHo))
            {
                result.TEN_NGUOI_BAO_HO = doiTuongBO.TenNguoiGiamHo.Trim();
                result.TEN_NGUOI_BAO_HO_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenNguoiGiamHo.Trim().ToLower());
            }
            if (doiTuongBO.NamSinhNguoiGiamHo != null)
            {
                result.NAM_SINH_NGUOI_BAO_HO = doiTuongBO.NamSinhNguoiGiamHo;
            }
            if (!string.IsNullOrEmpty(doiTuongBO.DienThoaiNguoiGiamHo))
            {
                result.DIEN_THOAI_NGUOI_BAO_HO = doiTuongBO.DienThoaiNguoiGiamHo.Trim();
            }
            if (!string.IsNullOrEmpty(doiTuongBO.CmtNguoiGiamHo))
            {
                result.CMT_NGUOI_BAO_HO = doiTuongBO.CmtNguoiGiamHo.Trim();
            }

            result.GHI_CHU = doiTuongBO.GhiChu;
            result.GIOI_TINH = doiTuongBO.GioiTinh;
            result.IS_ACTIVE = 0;
            result.NGAY_TAO = DateTime.Now;
            result.NGUOI_TAO = userInfo.UserID;
            // A blank or whitespace-only approver code falls back to the user's Username.
            if (!string.IsNullOrWhiteSpace(doiTuongBO.MaCosoDuyet))
            {
                result.MA_COSO_DUYET = doiTuongBO.MaCosoDuyet;
            }
            else
            {
                result.MA_COSO_DUYET = userInfo.Username;
            }
            result.THE_BHYT = doiTuongBO.TheBHYT;
            result.NGHE_NGHIEP = doiTuongBO.NgheNghiep;
            result.NOI_CONG_TAC = doiTuongBO.NoiCongTac;
            result.NOI_QUAN_LY = doiTuongBO.NoiQuanLyId == null ? (decimal?)null : (decimal)doiTuongBO.NoiQuanLyId;
            if (doiTuongBO.DtTCovid != null)
            {
                result.DT_T_COVID = Convert.ToDecimal(doiTuongBO.DtTCovid);
            }
            result.EMAIL = doiTuongBO.Email;
            result.QUOC_GIA_ID = doiTuongBO.QuocGiaId == null ? (decimal?)null : (decimal)doiTuongBO.QuocGiaId;
            result.DU_MUI_COVID = doiTuongBO.DuMuiCovid == null ? (decimal?)null : (decimal)doiTuongBO.DuMuiCovid;
            result.NGAY_DU_MUI_COVID = doiTuongBO.NgayDuMuiCovid;

            // The transaction holds a single insert. A failed save rolls back and rethrows, which
            // skips the audit.
            using (var scope = context.Database.BeginTransaction())
            {
                try
                {
                    this.repository.Insert(result);
                    this.repository.Save();                   
                    scope.Commit();
                }
                catch
                {
                    scope.Rollback();
                    throw;
                }
            }
            // Written only after the commit succeeds, with the same shape as the audit entry in
            // the import path.
            DATA_AUDIT auditLog = new DATA_AUDIT()
            {
                ROW_ID = result.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2_COVID",
                OLD_VALUE = "",
                NEW_VALUE = "Tạo mới"
            };
            MongoDbRepository<DATA_AUDIT> MongoDBDataAudits = new MongoDbRepository<DATA_AUDIT>();
            MongoDBDataAudits.Collection.InsertOneAsync(auditLog);
            return result;
        }
    }
}

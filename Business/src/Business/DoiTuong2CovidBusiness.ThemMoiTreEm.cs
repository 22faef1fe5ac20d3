/*
 * Adds record-handling steps for the DOI_TUONG_2_COVID entity: reading pregnancy history, reading
 * one record by id, generating unique record codes, and creating a new child record. ThemMoiTreEm
 * drives the main path. It maps the input object onto a new entity and gets a code from
 * SinhMaDoiTuong. It then picks a facility, which may trigger a notification, inserts and saves
 * through the repository, writes an audit entry to MongoDB and syncs the record to Elasticsearch.
 * SinhMaDoiTuong keeps one MA_DOI_TUONG row per commune and year as a shared counter and guards it
 * with a retry loop.
 */
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using Business.CommonHelper;
using DAL.Mongo;
using log4net.Appender;
using MongoDB.Driver;
using Newtonsoft.Json;
using Nest;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<Model.TCMR.DOI_TUONG_2_COVID>
    {
        /// <summary>
        /// Returns only rows with IS_ACTIVE 0 for the given id, ordered by LAN_MANG_THAI ascending;
        /// the list is empty when none match.
        /// </summary>
        public List<Model.TCMR.LICH_SU_MANG_THAI> GetDsLichSuMangThai(decimal doiTuongId)
        {
            return context.LICH_SU_MANG_THAI.Where(l => l.IS_ACTIVE == 0
                && l.DOI_TUONG_ID == doiTuongId).OrderBy(l => l.LAN_MANG_THAI).ToList();
        }

        /// <summary>
        /// Reads through Database.SqlQuery, so the returned entity is not tracked by the context
        /// and changes to it are not saved by a later context save.
        /// </summary>
        public async Task<Model.TCMR.DOI_TUONG_2_COVID> GetDoiTuongByIdNonTrackingState(decimal DoiTuongID)
        {
            var strSql = string.Format("SELECT * FROM DOI_TUONG_2_COVID WHERE IS_ACTIVE = {0} AND DOI_TUONG_2_ID = :DoiTuongID", (short)0);
            var lstParams = new List<OracleParameter>();
            lstParams.Add(new OracleParameter("DoiTuongID", DoiTuongID));
            Model.TCMR.DOI_TUONG_2_COVID doiTuong = await context.Database.SqlQuery<Model.TCMR.DOI_TUONG_2_COVID>(strSql, lstParams.ToArray()).FirstOrDefaultAsync();
            // No active row matched, so LICH_SU_GOP_DOI_TUONG is checked for rows whose
            // DOI_TUONG_ID_NGUON is this id. If any exist, the record is read again without the
            // IS_ACTIVE filter, so an inactive record named in that history is still returned.
            // Otherwise the result is null.
            if (doiTuong == null)
            {
                var sqlStr = "SELECT * from LICH_SU_GOP_DOI_TUONG where DOI_TUONG_ID_NGUON = :DoiTuongID";
                var lstDtSauGop = Query<Model.TCMR.LICH_SU_GOP_DOI_TUONG>(sqlStr, new { DoiTuongID });
                if (lstDtSauGop != null && lstDtSauGop.Count() > 0)
                {
                    var sqlStrCuoi = "SELECT * FROM DOI_TUONG_2_COVID WHERE DOI_TUONG_2_ID = :DoiTuongID";
                    var lstParamsCuoi = new List<OracleParameter>();
                    lstParamsCuoi.Add(new OracleParameter("DoiTuongID", DoiTuongID));
                    doiTuong = await context.Database.SqlQuery<Model.TCMR.DOI_TUONG_2_COVID>(sqlStrCuoi, lstParams.ToArray()).FirstOrDefaultAsync();
                }
            }
            return doiTuong;
        }

        /// <summary>
        /// Returns a code made of the xaId digits, the year and a four-digit counter. It loops
        /// until an update or insert on MA_DOI_TUONG changes exactly one row, and throws if more
        /// than one row changes.
        /// </summary>
        public string SinhMaDoiTuong(int xaId, int namSinh)
        {
            int result;
            while (true)
            {
                var strSql = string.Format("select * from MA_DOI_TUONG where xa_id = {0} and nam = {1} and is_active = {2}", xaId, namSinh, (short)0);
                // AsNoTracking makes each pass take MA_DOI_TUONG_MAX and NGAY_CAP_NHAT straight
                // from the database, not from an entity the context already holds, which the retry
                // loop relies on.
                var maDoiTuong = context.MA_DOI_TUONG.AsNoTracking().Where(m => m.XA_ID == xaId && m.IS_ACTIVE == 0 && m.NAM == namSinh).FirstOrDefault();
                var lstParams1 = new List<OracleParameter>();

                if (maDoiTuong != null)
                {
                    // Bumps the counter of the stored max code, read after the xaId and year
                    // prefix. Example: xa 12345 and year 2021 give "123452021" plus 4 digits, so
                    // the counter starts at index 9 there.
                    string maDoiTuongMoi = string.Format("{0}{1}{2:D4}", xaId, namSinh, int.Parse(maDoiTuong.MA_DOI_TUONG_MAX.Substring(string.Format("{0}{1}", xaId, namSinh).Length)) + 1);
                    // Matching on both the old max code and the old NGAY_CAP_NHAT makes this an
                    // optimistic check. If another caller changed the row after the read, no row
                    // matches, the result is 0, and the loop rereads and tries again with the
                    // newer value.
                    string strSql1 = "update ma_doi_tuong \r\n" +
                                                        "set ma_doi_tuong_max = :maDoiTuongMax1\r\n" +
                                                        ", ngay_cap_nhat = systimestamp\r\n" +
                                                        "where ma_doi_tuong_max = :maDoiTuongMax2 and ngay_cap_nhat = :ngayCapNhatCu and is_active = 0";
                    lstParams1.Clear();
                    lstParams1.Add(new OracleParameter("maDoiTuongMax1", maDoiTuongMoi));
                    lstParams1.Add(new OracleParameter("maDoiTuongMax2", maDoiTuong.MA_DOI_TUONG_MAX));
                    lstParams1.Add(new OracleParameter("ngayCapNhatCu", OracleDbType.TimeStamp, maDoiTuong.NGAY_CAP_NHAT, ParameterDirection.Input));
                    result = context.Database.ExecuteSqlCommand(strSql1, lstParams1.ToArray());
                    // Zero rows means the row moved on since the read, so the loop retries. One
                    // row means this caller claimed the new code.
                    if (result == 0)
                    {
                        continue;
                    }
                    else if (result == 1)
                    {
                        return maDoiTuongMoi;
                    }
                    else
                    {
                        throw new Exception(string.Format("Không thể sinh mã đối tượng. Code = {0}", result));
                    }
                }
                else
                {
                    // No active counter row exists yet for this commune and year, so numbering
                    // starts at 0001. Example: xaId 12345 and year 2021 give "1234520210001".
                    string maDoiTuongMoi = string.Format("{0}{1}0001", xaId, namSinh);
                    string strSql1 = "insert into MA_DOI_TUONG(ma_doi_tuong_max, xa_id, nam, ngay_cap_nhat, is_active) \r\n" +
                                                    "values (:maDoiTuongMax, :xaId, :nam, systimestamp, 0)";
                    lstParams1.Clear();
                    lstParams1.Add(new OracleParameter("maDoiTuongMax", maDoiTuongMoi));
                    lstParams1.Add(new OracleParameter("xaId", xaId));
                    lstParams1.Add(new OracleParameter("nam", namSinh));
                    try
                    {
                        // Zero rows loops back to reread the table. One row means this caller
                        // created the counter row and owns the first code.
                        result = context.Database.ExecuteSqlCommand(strSql1, lstParams1.ToArray());
                        if (result == 0)
                        {
                            continue;
                        }
                        else if (result == 1)
                        {
                            return maDoiTuongMoi;
                        }
                        else
                        {
                            throw new Exception(string.Format("Không thể sinh mã đối tượng. Code = {0}", result));
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        // When the insert throws this exception type, only the error number is
                        // read, and the loop then starts again. The next pass rereads MA_DOI_TUONG
                        // and can take the update path if a row now exists.
                        var err = ex.Number;
                    }
                }
            }
        }

        /// <summary>
        /// Creates, saves and returns a new child record built from doiTuongBO. A code is generated
        /// first, then address, parent and guardian fields are copied, then the row is inserted and
        /// saved. The audit entry and Elasticsearch sync run last, and both need the saved id.
        /// </summary>
        public async Task<Model.TCMR.DOI_TUONG_2_COVID> ThemMoiTreEm(CommonBusiness.DoiTuongBO doiTuongBO, UserInfoBO userInfo)
        {
            var coSoBusiness = new CosotiemchungBusiness(context);
            var doiTuong = new Model.TCMR.DOI_TUONG_2_COVID();
            // TenDoiTuong must not be null. HO_TEN_EN holds the trimmed, lowercased name passed
            // through ConvertToUnSign.
            doiTuong.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            doiTuong.HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower());
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // Dates must be in dd/MM/yyyy form, such as "05/03/2021"; any other form makes
                // ParseExact throw.
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }
            if (!string.IsNullOrEmpty(doiTuongBO.NgayBvuvss))
            {
                doiTuong.NGAY_BVUVSS = DateTime.ParseExact(doiTuongBO.NgayBvuvss, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }
            // XaDangKyId and NGAY_SINH must both have values, since .Value throws when they are
            // null. A missing NgaySinh therefore fails here before anything is inserted. The
            // counter row in MA_DOI_TUONG is written by this call, before the record itself.
            doiTuong.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, doiTuong.NGAY_SINH.Value.Year);
            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;
            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;
            doiTuong.TINH_ID = doiTuongBO.TinhId;
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;
            doiTuong.XA_ID = doiTuongBO.XaId;
            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;
            doiTuong.TINH_DANG_KY_ID = (doiTuongBO.TinhDangKyId == null ? (decimal?)null : (decimal?)doiTuongBO.TinhDangKyId);
            doiTuong.HUYEN_DANG_KY_ID = (doiTuongBO.HuyenDangKyId == null ? (decimal?)null : (decimal?)doiTuongBO.HuyenDangKyId);
            doiTuong.XA_DANG_KY_ID = (doiTuongBO.XaDangKyId == null ? (decimal?)null : (decimal?)doiTuongBO.XaDangKyId);
            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;
            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;
            doiTuong.SO_MUI_UVSS_ME_TIEM = doiTuongBO.SoMuiUVSS;
            doiTuong.TRE_DUOC_BAO_VE_UVSS = doiTuongBO.BVUVSS;
            doiTuong.NGUOI_CHAM_SOC = doiTuongBO.NguoiChamSoc;
            doiTuong.MA_DD_YTE = doiTuongBO.DonViCongTac;

            // Looks up a facility for the registered province, district and commune, passing the
            // fixed arguments 4, null and 0. When none is found, CO_SO_ID stays unset and no
            // notification is sent.
            var coSoTiem = coSoBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4, null, 0);
            if (coSoTiem != null)
            {
                doiTuong.CO_SO_ID = (decimal)coSoTiem.COSO_ID;
                // A notification goes out only when the child is assigned to a facility other than
                // the creating user's; a user without a facility sends none.
                if (userInfo.CoSoTiemID.HasValue && coSoTiem.COSO_ID != userInfo.CoSoTiemID)
                {
                    var thongBaoBusiness = new ThongBaoBusiness(context);
                    // The notification carries the generated code and the facility id, so it must
                    // run after SinhMaDoiTuong and after CO_SO_ID is set.
                    thongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuong.CO_SO_ID.Value, userInfo.TenCoSo, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }
            // Mother, father and guardian fields are set only when supplied. Strings are trimmed,
            // and each name also gets the lowercased ConvertToUnSign form, as with HO_TEN_EN.
            if (!string.IsNullOrEmpty(doiTuongBO.TenMe))
            {
                doiTuong.TEN_ME = doiTuongBO.TenMe.Trim();
                doiTuong.TEN_ME_EN = CommonConvert.ConvertToUnSign(doiTuongBO.TenMe.Trim().ToLower());
            }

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
            // New rows start active with IS_ACTIVE 0, the value that the lookups above filter on.
            doiTuong.IS_ACTIVE = 0;
            doiTuong.NGAY_TAO = DateTime.Now;
            doiTuong.NGUOI_TAO = userInfo.UserID;
            doiTuong.MA_COSO_DUYET = userInfo.Username;
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;
            doiTuong.NGHE_NGHIEP = doiTuongBO.NgheNghiep;
            doiTuong.NOI_CONG_TAC = doiTuongBO.NoiCongTac;
            doiTuong.NOI_QUAN_LY = doiTuongBO.NoiQuanLyId == null ? (decimal?)null : (decimal?)doiTuongBO.NoiQuanLyId;
            // DtTCovid is copied only when present; Convert.ToDecimal throws if its value cannot
            // be converted.
            if (doiTuongBO.DtTCovid != null)
            {
                doiTuong.DT_T_COVID = Convert.ToDecimal(doiTuongBO.DtTCovid);
            }
            doiTuong.EMAIL = doiTuongBO.Email;
            doiTuong.QUOC_GIA_ID = (doiTuongBO.QuocGiaId == null ? (decimal?)null : (decimal?)doiTuongBO.QuocGiaId);
            // After Save, DOI_TUONG_2_ID is read from the entity for the audit row and the
            // Elasticsearch sync, so these steps must stay after the save.
            repository.Insert(doiTuong);
            repository.Save();

            // Records the creation as one change covering every column, with an empty old value.
            var dataAudit = new DAL.Mongo.DATA_AUDIT()
            {
                ROW_ID = doiTuong.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2",
                OLD_VALUE = "",
                NEW_VALUE = "Tạo mới"
            };

            MongoDbRepository<DAL.Mongo.DATA_AUDIT> data_audit = new MongoDbRepository<DAL.Mongo.DATA_AUDIT>();
            data_audit.Collection.InsertOneAsync(dataAudit);

            // Sync errors are logged and swallowed, so the saved record is still returned even
            // when Elasticsearch is not updated.
            try
            {
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                await elasticsearchBusiness.CovidDongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            return doiTuong;
        }

    }
}

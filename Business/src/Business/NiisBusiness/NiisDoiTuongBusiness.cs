/*
 * Looks up, soft-deletes and creates vaccination subjects in the DOI_TUONG_2 table. Lookups and
 * deletion run raw SQL through Dapper with colon-prefixed bind names. Creation goes through the
 * repository and the Entities context. A record counts as live while IS_ACTIVE is 0, and deletion
 * sets it to 1. After deleting or creating a subject, the code writes the change and then re-syncs
 * that subject to Elasticsearch; creation also writes a MongoDB audit entry before the sync. Sync
 * failures are only logged, so the database change stands even if the search index lags.
 */
using Business.Exceptions;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Web;
using Model.TCMR;
using Dapper;
using Business.CommonBusiness.NiisBO;
using Business.CommonHelper;
using Business.Business.Elasticsearch;
using System.Globalization;
using DAL;
using DAL.Repository;
using Business.CommonBusiness;
using DAL.Mongo;
using MongoDB.Driver;
using DoiTuongBO = Business.CommonBusiness.NiisBO.DoiTuongBO;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using LichSuMangThaiBO = Business.CommonBusiness.NiisBO.LichSuMangThaiBO;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
        public NiisDoiTuongBusiness() : base() { }
        /// <summary>
        /// Builds the repository over the given context; the null default lets callers omit it and
        /// leaves the choice of context to DoiTuong2Repository.
        /// </summary>
        public NiisDoiTuongBusiness(Entities context = null) : base()
        {
            this.repository = new DoiTuong2Repository(context);
        }

        /// <summary>
        /// Khởi tạo contructor để sử dụng cho unit test
        /// </summary>
        /// <param name="connectionString"></param>
        public NiisDoiTuongBusiness(string connectionString) : base(connectionString)
        {
            // this.context here is the one the base constructor set up from the connection string,
            // so the repository shares it.
            this.repository = new DoiTuong2Repository(this.context);
        }

        /// <summary>
        /// Trả về đối tượng id dựa theo mã đối tượng
        /// </summary>
        /// <param name="maDoiTuong"></param>
        /// <returns></returns>
        public async Task<decimal?> GetDoiTuongIdByMaDoiTuong(string maDoiTuong)
        {
            // The connection is disposed by the using block, so the explicit Close below is not
            // what releases it on an exception.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // IS_ACTIVE = 0 marks a live row, so a soft-deleted subject with the same code
                // yields no result and the method returns null.
                string sql = @"SELECT DOI_TUONG_2_ID FROM DOI_TUONG_2 WHERE IS_ACTIVE = 0 AND MA_DOI_TUONG = :maDoiTuong";

                var parameters = new DynamicParameters();
                parameters.Add("maDoiTuong", maDoiTuong);

                var id = await connection.QueryFirstOrDefaultAsync<decimal?>(sql, param: parameters);

                connection.Close();

                return id;
            }
        }

        /// <summary>
        /// Soft-deletes one subject by code and returns the number of DOI_TUONG_2 rows updated; 0
        /// means the row exists but did not match the NGUON_SUA filter, and vaccination history is
        /// then left untouched.
        /// </summary>
        public async Task<int> XoaDoiTuongTheoMa(string MaDoiTuong, decimal NguoiSua)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Resolves the ID first because the history update below is keyed by DOI_TUONG_ID,
                // not by the code.
                decimal? doiTuongId = await GetDoiTuongIdByMaDoiTuong(MaDoiTuong);

                // A missing or already-deleted subject is reported by exception rather than by a 0
                // return.
                if (!doiTuongId.HasValue)
                {
                    throw new DoiTuongKhongTonTaiException("Đối tượng có mã " + MaDoiTuong + " đã bị xóa hoặc không tồn tại");
                }

                // Only rows whose NGUON_SUA is "api" are deleted, so a subject last edited through
                // another source is left active and the method returns 0.
                string sqlXoaDoiTuong = @"UPDATE DOI_TUONG_2
                                                   SET IS_ACTIVE = 1, NGUOI_SUA = :NguoiSua, NGAY_SUA = SYSDATE
                                                 WHERE MA_DOI_TUONG = :MaDoiTuong AND IS_ACTIVE = 0 AND NGUON_SUA = :NguonSua";

                var parameters = new DynamicParameters();
                parameters.Add("NguoiSua", NguoiSua);
                parameters.Add("MaDoiTuong", MaDoiTuong);
                parameters.Add("NguonSua", "api");
                int soDoiTuongXoaThanhCong = await connection.ExecuteAsync(sqlXoaDoiTuong, parameters);

                if (soDoiTuongXoaThanhCong > 0)
                {
                    // The format inserts the constant 1, so every vaccination history row of the
                    // subject is deactivated, whatever its own state or source.
                    string sqlXoaLST = String.Format("UPDATE LICH_SU_TIEM_2 SET IS_ACTIVE = {0}, NGUOI_SUA = :NguoiSua, NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DoiTuongID", (short)1);
                    DynamicParameters parameters1 = new DynamicParameters();
                    parameters1.Add("NguoiSua", NguoiSua);
                    parameters1.Add("DoiTuongID", doiTuongId);

                    await connection.ExecuteAsync(sqlXoaLST, parameters1);

                    // The connection is closed before the search sync, which does not use it.
                    connection.Close();

                    try
                    {
                        ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                        // Re-indexes the subject by ID so that the search index reflects the new
                        // IS_ACTIVE state.
                        elasticsearchBusiness.DongBoTheoDoiTuong(doiTuongId.Value);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and swallowed, so the caller still gets the delete
                        // count even when indexing fails.
                        log.Error(ex);
                    }
                }

                return soDoiTuongXoaThanhCong;
            }
        }

        public async Task<DOI_TUONG_2> GetByMaDoiTuong(string MaDoiTuong)
        {
            // The optimizer hint asks Oracle to use the DOI_TUONG_MA_DOI_TUONG index for the code
            // lookup; only live rows are considered.
            string sql = @"SELECT /*+ index(d DOI_TUONG_MA_DOI_TUONG) */ d.*
                                FROM doi_tuong_2 d
                                WHERE d.is_active = 0 and d.ma_doi_tuong = :MaDoiTuong";
            return await QueryFirstAsync<DOI_TUONG_2>(sql, new { MaDoiTuong = MaDoiTuong });
        }

        /// <summary>
        /// Duplicate check on name and identity number: the name compare ignores case, while
        /// MA_DINH_DANH must match exactly.
        /// </summary>
        public bool KiemTrungDoiTuong(DoiTuongBO doiTuongBO)
        {
            string strSqlCountCMND = @"SELECT d.DOI_TUONG_2_ID
                                FROM doi_tuong_2 d
                                WHERE d.is_active = 0 and lower(d.ho_ten) = lower(:HoTen) and d.ma_dinh_danh = :CMND";
            // The query selects an ID, not a count, so the result is true when a matching row's ID
            // is at least 1.
            return QueryFirst<long>(strSqlCountCMND, new { HoTen = doiTuongBO.HO_TEN, CMND = doiTuongBO.CMND }) >= 1;
        }

        /// <summary>
        /// Creates a child subject from the API input, saves it with its pregnancy history, and
        /// returns the saved entity; the caller's doiTuongBO and its pregnancy items get the
        /// generated code and IDs written back.
        /// </summary>
        public DOI_TUONG_2 ThemMoiTreEm(DoiTuongBO doiTuongBO, string userName)
        {
            UserInfoBO userInfo = GetBusiness<DmNguoidungBusiness>().GetUserInfoNew(userName);

            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(this.context);
            DoiTuong2Business doiTuong2Business = new DoiTuong2Business(this.context);
            // Name fields are trimmed, and the _EN copy is lower-cased and passed through
            // ConvertToUnSign. The subject code comes from the registered-address commune and the
            // birth year, so NGAY_SINH must be a valid dd/MM/yyyy date here: for example,
            // 05/03/2020 passes year 2020 to SinhMaDoiTuong.
            DOI_TUONG_2 doiTuong = new DOI_TUONG_2
            {
                HO_TEN = doiTuongBO.HO_TEN.Trim(),
                HO_TEN_EN = CommonConvert.ConvertToUnSign(doiTuongBO.HO_TEN.Trim().ToLower()),
                NGAY_SINH = string.IsNullOrEmpty(doiTuongBO.NGAY_SINH) ? (DateTime?)null : DateTime.ParseExact(doiTuongBO.NGAY_SINH, "dd/MM/yyyy", CultureInfo.CurrentCulture),
                NGAY_BVUVSS = string.IsNullOrEmpty(doiTuongBO.NGAY_BVUVSS) ? (DateTime?)null : DateTime.ParseExact(doiTuongBO.NGAY_BVUVSS, "dd/MM/yyyy", CultureInfo.CurrentCulture),
                MA_DOI_TUONG = doiTuong2Business.SinhMaDoiTuong(doiTuongBO.HO_KHAU_XA_ID, DateTime.ParseExact(doiTuongBO.NGAY_SINH, "dd/MM/yyyy", CultureInfo.CurrentCulture).Year),
                SO_DIEN_THOAI = doiTuongBO.SO_DIEN_THOAI,
                MA_DINH_DANH = doiTuongBO.CMND,
                THE_BHYT = doiTuongBO.THE_BHYT,
                DAN_TOC_ID = (short?)doiTuongBO.DAN_TOC_ID,
                TINH_ID = doiTuongBO.HO_KHAU_TINH_ID,
                HUYEN_ID = doiTuongBO.HO_KHAU_HUYEN_ID,
                XA_ID = doiTuongBO.HO_KHAU_XA_ID,
                THON_AP_ID = doiTuongBO.HO_KHAU_THON_AP_ID,
                DIA_CHI = doiTuongBO.HO_KHAU_DIA_CHI,
                TINH_DANG_KY_ID = doiTuongBO.TAM_TRU_TINH_ID,
                HUYEN_DANG_KY_ID = doiTuongBO.TAM_TRU_HUYEN_ID,
                XA_DANG_KY_ID = doiTuongBO.TAM_TRU_XA_ID,
                THON_AP_DANG_KY_ID = doiTuongBO.TAM_TRU_THON_AP_ID,
                DIA_CHI_DANG_KY = doiTuongBO.TAM_TRU_DIA_CHI,
                SO_MUI_UVSS_ME_TIEM = doiTuongBO.SO_MUI_UVSS_ME_TIEM,
                TRE_DUOC_BAO_VE_UVSS = doiTuongBO.TRE_DUOC_BAO_VE_UVSS,
                NGUOI_CHAM_SOC = doiTuongBO.NGUOI_CHAM_SOC,
                GIOI_TINH = doiTuongBO.GIOI_TINH,
                NGUNG_THEO_DOI = 0,
                GHI_CHU = doiTuongBO.GHI_CHU
            };

            // When the child is marked protected, NGAY_BVUVSS is taken from the input if given.
            // Otherwise it falls back to the birth date, so an input of 05/03/2020 with no
            // protection date stores 05/03/2020.
            if (doiTuong.TRE_DUOC_BAO_VE_UVSS == 1)
            {
                if (!string.IsNullOrEmpty(doiTuongBO.NGAY_BVUVSS))
                {
                    doiTuong.NGAY_BVUVSS = DateTime.ParseExact(doiTuongBO.NGAY_BVUVSS, "dd/MM/yyyy", null);
                }
                else
                {
                    doiTuong.NGAY_BVUVSS = doiTuong.NGAY_SINH;
                }
            }
            //Xác định cơ sở tiêm thuộc đối tượng
            COSOTIEMCHUNG cosotiemchung = cosotiemchungBusiness.GetCoSoByParams(doiTuongBO.TAM_TRU_TINH_ID, doiTuongBO.TAM_TRU_HUYEN_ID, doiTuongBO.TAM_TRU_XA_ID, Constants.PHAM_VI_DOI_TUONG.Xa, null);
            // The facility is resolved from the temporary-residence province, district and commune
            // at commune scope; if none is found, CO_SO_ID stays unset.
            if (cosotiemchung != null)
            {
                doiTuong.CO_SO_ID = cosotiemchung.COSO_ID;
                // A notice is sent only when the facility chosen from the temporary address
                // differs from the user's own; a user without a facility sends none.
                if (userInfo.CoSoTiemID.HasValue && cosotiemchung.COSO_ID != userInfo.CoSoTiemID)
                {
                    ThongBaoBusiness thongBaoBusiness = new ThongBaoBusiness(context);
                    thongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuong.CO_SO_ID, userInfo.TenCoSo, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }

            // Each caregiver fills the mother, father or guardian fields by QUAN_HE, and any
            // relation other than ME or BO counts as guardian. A later entry of the same relation
            // overwrites an earlier one, and the last entry with MAC_DINH 1 sets NGUOI_CHAM_SOC.
            // Names are stored with a capitalised first letter; phone and ID are trimmed, and
            // empty values become null.
            if (doiTuongBO.DS_NGUOI_CHAM_SOC != null && doiTuongBO.DS_NGUOI_CHAM_SOC.Count > 0)
            {
                foreach (NGUOI_CHAM_SOC nguoichamsoc in doiTuongBO.DS_NGUOI_CHAM_SOC)
                {
                    if (nguoichamsoc.QUAN_HE == (short)QuanHe.ME)
                    {
                        doiTuong.TEN_ME = FirstLetterToUpper(nguoichamsoc.HO_TEN.Trim());
                        doiTuong.TEN_ME_EN = CommonConvert.ConvertToUnSign(nguoichamsoc.HO_TEN.Trim().ToLower());
                        doiTuong.NAM_SINH_ME = (short?)nguoichamsoc.NAM_SINH;
                        doiTuong.DIEN_THOAI_ME = string.IsNullOrEmpty(nguoichamsoc.SO_DIEN_THOAI) ? null : nguoichamsoc.SO_DIEN_THOAI.Trim();
                        doiTuong.CMT_ME = string.IsNullOrEmpty(nguoichamsoc.CMND) ? null : nguoichamsoc.CMND.Trim();
                        if (nguoichamsoc.MAC_DINH == 1)
                        {
                            doiTuong.NGUOI_CHAM_SOC = (short)QuanHe.ME;
                        }
                    }
                    else if (nguoichamsoc.QUAN_HE == (short)QuanHe.BO)
                    {
                        doiTuong.TEN_BO = FirstLetterToUpper(nguoichamsoc.HO_TEN.Trim());
                        doiTuong.TEN_BO_EN = CommonConvert.ConvertToUnSign(nguoichamsoc.HO_TEN.Trim().ToLower());
                        doiTuong.NAM_SINH_BO = (short?)nguoichamsoc.NAM_SINH;
                        doiTuong.DIEN_THOAI_BO = string.IsNullOrEmpty(nguoichamsoc.SO_DIEN_THOAI) ? null : nguoichamsoc.SO_DIEN_THOAI.Trim();
                        doiTuong.CMT_BO = string.IsNullOrEmpty(nguoichamsoc.CMND) ? null : nguoichamsoc.CMND.Trim();
                        if (nguoichamsoc.MAC_DINH == 1)
                        {
                            doiTuong.NGUOI_CHAM_SOC = (short)QuanHe.BO;
                        }
                    }
                    else
                    {
                        doiTuong.TEN_NGUOI_BAO_HO = FirstLetterToUpper(nguoichamsoc.HO_TEN.Trim());
                        doiTuong.TEN_NGUOI_BAO_HO_EN = CommonConvert.ConvertToUnSign(nguoichamsoc.HO_TEN.Trim().ToLower());
                        doiTuong.NAM_SINH_NGUOI_BAO_HO = (short?)nguoichamsoc.NAM_SINH;
                        doiTuong.DIEN_THOAI_NGUOI_BAO_HO = string.IsNullOrEmpty(nguoichamsoc.SO_DIEN_THOAI) ? null : nguoichamsoc.SO_DIEN_THOAI.Trim();
                        doiTuong.CMT_NGUOI_BAO_HO = string.IsNullOrEmpty(nguoichamsoc.CMND) ? null : nguoichamsoc.CMND.Trim();
                        if (nguoichamsoc.MAC_DINH == 1)
                        {
                            doiTuong.NGUOI_CHAM_SOC = (short)QuanHe.GIAM_HO_KHAC;
                        }
                    }
                }

            }

            // The row is stored as live and created from "api". Save runs before the pregnancy and
            // audit steps because both read DOI_TUONG_2_ID from the saved entity.
            doiTuong.IS_ACTIVE = 0;
            doiTuong.NGAY_TAO = DateTime.Now;
            doiTuong.NGUOI_TAO = userInfo.UserID;
            doiTuong.NGUON_TAO = "api";
            repository.Insert(doiTuong);
            repository.Save();

            // LICH_SU_MANG_THAI
            if (doiTuongBO.DS_LICH_SU_MANG_THAI != null)
            {
                // One LichSuMangThaiBusiness instance inserts all pregnancy rows, so a single Save
                // at the end commits them together.
                var business = GetBusiness<LichSuMangThaiBusiness>();
                foreach (LichSuMangThaiBO lichSuMangThaiBO in doiTuongBO.DS_LICH_SU_MANG_THAI)
                {
                    LICH_SU_MANG_THAI item = new LICH_SU_MANG_THAI();
                    // The primary key comes from the LICH_SU_MANG_THAI_SEQ sequence before insert,
                    // so the ID can be copied back to the input item.
                    item.LICH_SU_MANG_THAI_ID = business.GetNextSEQValue("LICH_SU_MANG_THAI_SEQ");
                    item.DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID;
                    // NGAY_MANG_THAI is parsed without an empty check, unlike NGAY_SINH_EM_BE,
                    // which is optional and set only when non-blank.
                    item.NGAY_MANG_THAI = DateTime.ParseExact(lichSuMangThaiBO.NGAY_MANG_THAI, "dd/MM/yyyy", null);
                    if (!String.IsNullOrWhiteSpace(lichSuMangThaiBO.NGAY_SINH_EM_BE))
                    {
                        item.NGAY_SINH_EM_BE = DateTime.ParseExact(lichSuMangThaiBO.NGAY_SINH_EM_BE, "dd/MM/yyyy", null);
                    }
                    item.LAN_MANG_THAI = lichSuMangThaiBO.LAN_MANG_THAI;
                    item.TRANG_THAI = lichSuMangThaiBO.TRANG_THAI;
                    item.IS_ACTIVE = 0;
                    business.Insert(item);
                    // Writes the subject code and new row ID back into the caller's pregnancy
                    // items.
                    lichSuMangThaiBO.MA_DOI_TUONG = doiTuong.MA_DOI_TUONG;
                    lichSuMangThaiBO.LICH_SU_MANG_THAI_ID = item.LICH_SU_MANG_THAI_ID;
                }
                business.Save();
            }



            // Returns the generated subject code to the caller through the input object as well as
            // the entity.
            doiTuongBO.MA_DOI_TUONG = doiTuong.MA_DOI_TUONG;
            // The audit entry records creation of the whole record: the column is "Toàn bộ", with
            // an empty old value and "Tạo mới" as the new one.
            DATA_AUDIT dataAudit = new DATA_AUDIT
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
            var mongoRepositoryHistory = new MongoDbRepository<DATA_AUDIT>();
            // The MongoDB insert is started without being awaited, so the method continues to
            // indexing and returns without waiting for the audit write to finish.
            mongoRepositoryHistory.Collection.InsertOneAsync(dataAudit);

            try
            {
                ElasticsearchBusiness elasticsearchBusiness = new ElasticsearchBusiness();
                // Indexes the new subject by its saved ID; as with deletion, a failure is only
                // logged and the created entity is still returned.
                elasticsearchBusiness.DongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            return doiTuong;
        }
    }
}

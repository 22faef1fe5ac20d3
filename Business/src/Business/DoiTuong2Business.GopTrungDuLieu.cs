/*
 * Merges several DOI_TUONG_2 subject records into one newly created record, and provides the reads
 * and checks used around that merge. GetDoiTuongByListID loads candidate records with their doses,
 * vitamin A plans, body measurements and service registrations. ValidateTrungThongTin compares
 * chosen columns across the candidates. GopTrungDuLieuAsync inserts the merged record, copies or
 * moves the selected child rows through the private CapNhat helpers, and then retires the old
 * records and their doses. Throughout, IS_ACTIVE = 0 marks a live row and 1 marks a retired one,
 * and ChuanHoaDanhSachId rebuilds each comma-separated id list from parsed numbers before it is
 * placed into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Business.DTO;
using Dapper;
using Model.TCMR;
using System.Data;
using log4net;
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonHelper;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using Oracle.ManagedDataAccess.Client;
using Newtonsoft.Json.Linq;
using Elasticsearch.Net;
using Nest;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Hàm lấy thông tin đối tượng theo danh sách ID, kèm theo lịch sử tiêm, kế hoạch uống vitaminA, số đo cơ thể và các dịch vụ đăng ký
        /// </summary>
        public List<DOI_TUONG_DTO> GetDoiTuongByListID(string lsID)
        {
            // Any exception from the main query or from a child query makes the method return null
            // instead of a partial or empty list, so callers must treat null as failure.
            try
            {
                // The address columns join commune, district and province names as "xa - huyen -
                // tinh". The parent and guardian columns append " - " and the phone only when the
                // phone is not null, so a mother with no phone shows just her name.
                // NGUOI_TAO_STRING is the facility of the creating user, found only when both user
                // and facility are active. The whole id list is bound as one string and expanded
                // by SPLIT.
                string queryString = @"SELECT
                             DT2.*, (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh from xa x, huyen h, tinh t
                                    where x.xa_id = DT2.XA_DANG_KY_ID and h.huyen_id = DT2.HUYEN_DANG_KY_ID and t.tinh_id = DT2.TINH_DANG_KY_ID) DIA_CHI_TAM_TRU,
                                    (select x.tenxa || ' - ' || h.tenhuyen || ' - ' || t.tentinh from xa x, huyen h, tinh t
                                    where x.xa_id = DT2.xa_id and h.huyen_id = DT2.huyen_id and t.tinh_id = DT2.tinh_id) HO_KHAU_THUONG_TRU,
                                   (DT2.TEN_ME || NVL2(DT2.DIEN_THOAI_ME,' - ' || DT2.DIEN_THOAI_ME , '')  ) THONG_TIN_ME, 
                                   (DT2.TEN_BO || NVL2(DT2.DIEN_THOAI_BO,' - ' || DT2.DIEN_THOAI_BO,'' )  ) THONG_TIN_BO, 
                                   (DT2.TEN_NGUOI_BAO_HO || NVL2(DT2.DIEN_THOAI_NGUOI_BAO_HO, ' - ' || DT2.DIEN_THOAI_NGUOI_BAO_HO,'' ) ) THONG_TIN_NGUOI_GIAM_HO,
                                    (Select TEN_DAN_TOC FROM DAN_TOC WHERE DAN_TOC_ID = DT2.DAN_TOC_ID) DAN_TOC,
                                    (SELECT cs.tencoso FROM DM_NGUOIDUNG nd, COSOTIEMCHUNG  cs
                                        WHERE nd.dm_nguoidung_id= DT2.NGUOI_TAO AND nd.coso_id = cs.coso_id And cs.is_active=0 and nd.is_active=0 ) NGUOI_TAO_STRING
                            FROM DOI_TUONG_2 DT2                            
                            WHERE DT2.IS_ACTIVE    = 0 
                            AND DT2.DOI_TUONG_2_ID in (SELECT COLUMN_VALUE FROM TABLE (SPLIT (:pDoiTuongId))) order by DT2.NGAY_TAO ";
                DynamicParameters parameterCollection = new DynamicParameters();
                parameterCollection.Add("pDoiTuongId", lsID);
                List<DOI_TUONG_DTO> listDoiTuong = Query<DOI_TUONG_DTO>(queryString, parameterCollection).ToList();
                // Each returned record triggers four more queries, so loading three records costs
                // 1 + 3 × 4 = 13 round trips. The child lists are assigned onto the DTOs in place.
                foreach (DOI_TUONG_DTO dt in listDoiTuong)
                {
                    // Only active doses are returned, newest first, with the vaccine name and
                    // facility name resolved by subqueries.
                    string queryLichSuTiem = @"SELECT LICH_SU_TIEM_ID, ls.VACXIN_ID, (SELECT TEN_VACXIN From VACXIN_2 where VACXIN_ID = ls.VACXIN_ID) TEN_VACXIN,
                            THU_TU_MUI_TIEM, TRANG_THAI_MUI_TIEM, NGAY_TIEM,
                            (SELECT TENCOSO FROM COSOTIEMCHUNG CS WHERE CS.COSO_ID = LS.CO_SO_ID ) NOI_TIEM
                            FROM LICH_SU_TIEM_2 ls
                            WHERE ls.IS_ACTIVE=0 And ls.doi_tuong_id = :pDoiTuongId order by ls.NGAY_TIEM DESC";
                    parameterCollection = new DynamicParameters();
                    parameterCollection.Add("pDoiTuongId", dt.DOI_TUONG_2_ID);
                    List<LICH_SU_TIEM_DTO> lsTiem = Query<LICH_SU_TIEM_DTO>(queryLichSuTiem, parameterCollection).ToList();
                    dt.LICH_SU_TIEM = lsTiem;

                    // Plans are reached through the enrollment table, and both the enrollment row
                    // and the plan must be active.
                    string queryKeHoach = @"SELECT kh.KE_HOACH_DINH_DUONG_ID, kh.NGAY_BAT_DAU
                            FROM DANH_SACH_TRE_DINH_DUONG ct
                            JOIN KE_HOACH_DINH_DUONG kh
                            ON kh.KE_HOACH_DINH_DUONG_ID=ct.KE_HOACH_DINH_DUONG_ID
                            where ct.DOI_TUONG_ID=:pDoiTuongId and kh.IS_ACTIVE=0 And ct.IS_ACTIVE=0";
                    parameterCollection = new DynamicParameters();
                    parameterCollection.Add("pDoiTuongId", dt.DOI_TUONG_2_ID);
                    List<KE_HOACH_UONG_VITAMINA_DTO> listKHUVit = Query<KE_HOACH_UONG_VITAMINA_DTO>(queryKeHoach, parameterCollection).ToList();
                    dt.KE_HOACH_UONG_VITAMINA = listKHUVit;

                    // Only active measurements are returned, in no fixed order since the query has
                    // no ORDER BY.
                    string queryCanNang = @"SELECT SO_DO_CO_THE_ID, NGAY_DO
                            FROM SO_DO_CO_THE                        
                            where DOI_TUONG_ID=:pDoiTuongId and IS_ACTIVE=0";
                    parameterCollection = new DynamicParameters();
                    parameterCollection.Add("pDoiTuongId", dt.DOI_TUONG_2_ID);
                    List<DINH_DUONG_DTO> ddds = Query<DINH_DUONG_DTO>(queryCanNang, parameterCollection).ToList();
                    dt.DINH_DUONG = ddds;

                    // Registrations are joined to DICH_VU for the service name, and only active
                    // registrations are returned.
                    string string_chien_dich = @"
                        select a.DICH_VU_DANG_KY_ID, a.DICH_VU_ID, a.DIEN_THOAI_NHAN_TIN, a.SO_TIN_NHAN, a.SO_TIN_NHAN_CON_LAI,
                               a.TEN_NGUOI_DANG_KY, a.MA_CONG_TAC_VIEN, a.DAI_LY_ID, a.LOAI_VI, b.TEN_DICH_VU from DICH_VU_DANG_KY a
                        join DICH_VU b on a.DICH_VU_ID = b.DICH_VU_ID
                        where a.IS_ACTIVE = 0 and a.DOI_TUONG_ID = :DOI_TUONG_ID
                        ";
                    parameterCollection = new DynamicParameters();
                    parameterCollection.Add("DOI_TUONG_ID", dt.DOI_TUONG_2_ID);
                    List<DICH_VU_DANG_KY_DTO_GT> dsDichVu = Query<DICH_VU_DANG_KY_DTO_GT>(string_chien_dich, parameterCollection).ToList();
                    dt.DICH_VU_DANG_KY = dsDichVu;
                }

                return listDoiTuong;

            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Thực hiện gộp đối tượng
        /// </summary>
        public async Task<DOI_TUONG_2> GopTrungDuLieuAsync(DOI_TUONG_DTO DoiTuongGopDTO, UserInfoBO user = null)
        {
            // Declared outside the try so the catch and finally can reach it. It stays null until
            // the transaction begins, which the null-conditional calls below rely on.
            System.Data.Entity.DbContextTransaction transaction = null;
            try
            {
                LichSuTiem2Business lichsutiemBiz = GetBusiness<LichSuTiem2Business>();

                //Tạo mới đối tượng từ thông tin gửi lên
                var config = new MapperConfiguration(cfg =>
                {
                    // A mapper is built on each call with a single DTO-to-entity map, so
                    // properties the DTO shares by name with DOI_TUONG_2 are copied onto the new
                    // entity.
                    cfg.CreateMap<DOI_TUONG_DTO, DOI_TUONG_2>();
                });
                IMapper mapper = config.CreateMapper();

                DOI_TUONG_2 doituong = mapper.Map<DOI_TUONG_DTO, DOI_TUONG_2>(DoiTuongGopDTO);
                // The creation stamps, IS_ACTIVE and NGUNG_THEO_DOI are set here whatever the
                // client sent, so the new record starts live with NGUNG_THEO_DOI at 0.
                doituong.NGAY_TAO = DateTime.Now;
                // The user parameter defaults to null, but it is dereferenced here without a
                // check. A null user throws, and the outer catch logs it and passes it on.
                doituong.NGUOI_TAO = user.UserID;
                doituong.IS_ACTIVE = 0;
                doituong.NGUNG_THEO_DOI = 0;

                // Each _EN column is filled from ConvertToUnSign of its source name, or set to
                // empty text when that name is null or empty, so these columns are never left
                // null.
                doituong.HO_TEN_EN = !string.IsNullOrEmpty(doituong.HO_TEN) ? CommonConvert.ConvertToUnSign(doituong.HO_TEN) : "";
                doituong.TEN_BO_EN = !string.IsNullOrEmpty(doituong.TEN_BO) ? CommonConvert.ConvertToUnSign(doituong.TEN_BO) : "";
                doituong.TEN_ME_EN = !string.IsNullOrEmpty(doituong.TEN_ME) ? CommonConvert.ConvertToUnSign(doituong.TEN_ME) : "";
                doituong.TEN_NGUOI_BAO_HO_EN = !string.IsNullOrEmpty(doituong.TEN_NGUOI_BAO_HO) ? CommonConvert.ConvertToUnSign(doituong.TEN_NGUOI_BAO_HO) : "";

                // Insert and Save must run before every later step, because each of them reads
                // DOI_TUONG_2_ID of the new record as the merge target.
                repository.Insert(doituong);
                repository.Save();

                // Search index sync for the new record is best effort: a failure is logged and the
                // merge carries on.
                try
                {
                    Elasticsearch.ElasticsearchBusiness elasticBiz = new Elasticsearch.ElasticsearchBusiness();
                    await elasticBiz.DongBoTheoDoiTuong(doituong.DOI_TUONG_2_ID).ConfigureAwait(false);
                    await elasticBiz.DongBoLichSuTiemTheoDoiTuong(doituong.DOI_TUONG_2_ID, 0).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                }

                // A single audit row marks the whole record as created, and its NEW_VALUE lists
                // the merged codes from DANH_SACH_MA_DT.
                DATA_AUDIT data = new DATA_AUDIT();
                data.ROW_ID = doituong.DOI_TUONG_2_ID;
                data.CHANGED_BY_USER = user.Username;
                data.CHANGED_BY_ORG = user.TenCoSo;
                data.CHANGED_COLUMN = "Toàn bộ";
                data.CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ";
                data.CHANGED_DATE = DateTime.Now;
                data.CHANGED_TABLE = "DOI_TUONG_2";
                data.OLD_VALUE = "";
                data.NEW_VALUE = "Tạo mới do Gộp đối tượng từ các đối tượng: " + DoiTuongGopDTO.DANH_SACH_MA_DT;

                MongoDbRepository<DATA_AUDIT> mongo = new MongoDbRepository<DATA_AUDIT>();
                await mongo.Collection.InsertOneAsync(data);

                //Cập nhật lại lịch sử tiêm của đối tượng này
                if (DoiTuongGopDTO.DANH_SACH_LICH_SU_TIEM_ID != null && DoiTuongGopDTO.DANH_SACH_LICH_SU_TIEM_ID.Trim() != "")
                {
                    // Whitespace-only dose lists are skipped by the Trim check. The vitamin A and
                    // service checks below reject only null and empty strings.
                    await CapNhatLichSuTiemSauGopAsync(doituong, DoiTuongGopDTO.DANH_SACH_LICH_SU_TIEM_ID, user);
                }
                // The moves below and the retiring of the old records share one transaction on
                // this context, so a failure that reaches the catch below rolls them all back and
                // leaves the old records as they were. The new record, its audit row and its
                // copied doses are saved before it, as the index sync and the dose renumbering
                // read them over connections of their own.
                transaction = context.Database.BeginTransaction();
                //Cập nhật lại dinh dưỡng của đối tượng này
                if (DoiTuongGopDTO.DANH_SACH_DINH_DUONG_ID != null && DoiTuongGopDTO.DANH_SACH_DINH_DUONG_ID.Trim() != "")
                {
                    CapNhatDinhDuong(doituong, DoiTuongGopDTO.DANH_SACH_DINH_DUONG_ID, user);
                }

                //Cập nhật lại kế hoạch uống vitaminA của đối tượng này
                if (DoiTuongGopDTO.DANH_SACH_KE_HOACH_VITAMINA_ID != null && DoiTuongGopDTO.DANH_SACH_KE_HOACH_VITAMINA_ID != "")
                {
                    // DANH_SACH_ID, the old record ids, is passed so the old enrollments and
                    // reminders can be found and retired or moved.
                    CapNhatKeHoachVitaminA(doituong.DOI_TUONG_2_ID, DoiTuongGopDTO.DANH_SACH_KE_HOACH_VITAMINA_ID, DoiTuongGopDTO.DANH_SACH_ID, user);
                }
                //Cập nhật lại dịch vụ gioi thieu này
                if (DoiTuongGopDTO.DANH_SACH_DICH_VU_DANG_KY_ID != null && DoiTuongGopDTO.DANH_SACH_DICH_VU_DANG_KY_ID != "")
                {
                    CapNhatDichVuDangKyGop(doituong.DOI_TUONG_2_ID, DoiTuongGopDTO.DANH_SACH_DICH_VU_DANG_KY_ID, DoiTuongGopDTO.DANH_SACH_ID, user);

                }
                //Thực hiện cập nhật thông tin đối tượng cũ
                List<string> dsDoiTuong = new List<string>();
                if (DoiTuongGopDTO.DANH_SACH_ID != null && DoiTuongGopDTO.DANH_SACH_ID != "")
                {
                    // Empty entries are dropped, so "12,,15" yields two ids. A non-numeric id
                    // throws at Convert.ToInt64.
                    dsDoiTuong = DoiTuongGopDTO.DANH_SACH_ID.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    foreach (string id in dsDoiTuong)
                    {
                        long doituongid = Convert.ToInt64(id);
                        DOI_TUONG_2 doituongcu = repository.Find(doituongid);
                        // Find is used without a null check, so an unknown id throws and aborts
                        // the merge. When an old record carries the same code as the new one, "G"
                        // is appended, so "ABC123" becomes "ABC123G" and the two codes differ.
                        if (doituongcu.MA_DOI_TUONG == doituong.MA_DOI_TUONG)
                        {
                            doituongcu.MA_DOI_TUONG = doituongcu.MA_DOI_TUONG + "G";
                        }

                        // The old record is retired with IS_ACTIVE = 1 rather than deleted, and it
                        // is stamped with the merging user.
                        doituongcu.IS_ACTIVE = 1;
                        doituongcu.NGUOI_SUA = user.UserID;
                        doituongcu.NGAY_SUA = DateTime.Now;
                        repository.Update(doituongcu);
                        repository.Save();
                        //Lưu quá trình thông tin đối tượng
                        string selectLichSuTiem = "SELECT * FROM LICH_SU_TIEM_2 WHERE IS_ACTIVE=0 AND DOI_TUONG_ID=:DOI_TUONG_ID";
                        DynamicParameters parameterLichSuTiem = new DynamicParameters();
                        parameterLichSuTiem.Add("DOI_TUONG_ID", doituongid);
                        var lichSuTiem = Query<LICH_SU_TIEM_2>(selectLichSuTiem, parameterLichSuTiem);
                        var listID = lichSuTiem.Select(x => x.LICH_SU_TIEM_ID);
                        string queryLuulichSuTiem = @"INSERT INTO LICH_SU_GOP_DOI_TUONG 
                                            (DOI_TUONG_ID_NGUON,DOI_TUONG_ID_DICH,TRANG_THAI,NGAY_TAO,NGUOI_TAO,LICH_SU_TIEM_ID) 
                                            VALUES (:DOI_TUONG_ID_NGUON,:DOI_TUONG_ID_DICH,0,:NGAY_TAO,:NGUOI_TAO,:LICH_SU_TIEM_ID)";
                        var dbQueryLSTiem = new List<OracleParameter>();
                        dbQueryLSTiem.Add(new OracleParameter("DOI_TUONG_ID_NGUON", doituongid));
                        dbQueryLSTiem.Add(new OracleParameter("DOI_TUONG_ID_DICH", doituong.DOI_TUONG_2_ID));
                        dbQueryLSTiem.Add(new OracleParameter("NGAY_TAO", DateTime.Now));
                        dbQueryLSTiem.Add(new OracleParameter("NGUOI_TAO", user.UserID));
                        dbQueryLSTiem.Add(new OracleParameter("LICH_SU_TIEM_ID", string.Join(",", listID)));
                        context.Database.ExecuteSqlCommand(queryLuulichSuTiem, dbQueryLSTiem.ToArray());
                        //Update lại lịch sử tiêm cũ
                        string updateLSTiem = "UPDATE LICH_SU_TIEM_2 SET IS_ACTIVE = 1, NGUOI_SUA = " + user.UserID.ToString() + ", NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DOI_TUONG_ID";
                        context.Database.ExecuteSqlCommand(updateLSTiem, new OracleParameter("DOI_TUONG_ID", doituongid));
                    }
                }
                // SaveChanges flushes the tracked updates before Commit makes the moves and
                // retirements permanent together.
                context.SaveChanges();
                transaction.Commit();

                // The old records are reindexed only after the commit, so the index reads them
                // once their retirement is committed. Each failure is logged and the loop moves on
                // to the next id.
                foreach (string id in dsDoiTuong)
                {
                    long idDoiTuong = Convert.ToInt64(id);
                    try
                    {
                        Elasticsearch.ElasticsearchBusiness elasticBiz = new Elasticsearch.ElasticsearchBusiness();
                        await elasticBiz.DongBoTheoDoiTuong(idDoiTuong).ConfigureAwait(false);
                        await elasticBiz.DongBoLichSuTiemTheoDoiTuong(idDoiTuong, 0).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                }
                return doituong;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // The rollback runs only if BeginTransaction was reached, and throw rethrows the
                // original exception to the caller.
                transaction?.Rollback();
                throw;
            }
            finally
            {
                // Dispose is skipped when the failure came before the transaction began.
                transaction?.Dispose();
            }
        }
        /// <summary>
        /// Hàm thực cập nhật lịch sử tiêm sau khi gộp đối tượng trùng
        /// </summary>
        private async Task CapNhatLichSuTiemSauGopAsync(DOI_TUONG_2 doituong, string dsLichSuTiemID, UserInfoBO user = null)
        {
            // All failures are logged and swallowed, so the merge continues. Doses handled before
            // a failing id stay copied, and later ids are skipped.
            try
            {
                LichSuTiem2Business lichSuTiemBusiness = GetBusiness<LichSuTiem2Business>();
                List<string> id_LTs = new List<string>();
                // A list containing a comma is split with empty entries dropped. Otherwise the
                // whole string is taken as a single id.
                if (dsLichSuTiemID.Contains(","))
                {
                    id_LTs = dsLichSuTiemID.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    id_LTs.Add(dsLichSuTiemID);
                }
                foreach (string id in id_LTs)
                {
                    decimal lichsutiemid = Convert.ToDecimal(id);
                    // Each source dose is loaded, its key reset to 0 and its owner set to the new
                    // record before it goes to ThemLichSuMuiTiem. The source record's doses are
                    // retired later in GopTrungDuLieuAsync by DOI_TUONG_ID.
                    LICH_SU_TIEM_2 lichsutiem = lichSuTiemBusiness.Find(lichsutiemid);
                    lichsutiem.LICH_SU_TIEM_ID = 0;
                    lichsutiem.DOI_TUONG_ID = doituong.DOI_TUONG_2_ID;

                    lichsutiem.NGAY_TAO = DateTime.Now;
                    lichsutiem.NGUOI_TAO = user.UserID;
                    lichsutiem.IS_ACTIVE = 0;
                    // The residence ids come from the new record's registered commune, district
                    // and province. A null id throws at .Value and is caught below.
                    lichsutiem.XA_THUONG_TRU_ID = (int)doituong.XA_DANG_KY_ID.Value;
                    lichsutiem.HUYEN_THUONG_TRU_ID = (int)doituong.HUYEN_DANG_KY_ID.Value;
                    lichsutiem.TINH_THUONG_TRU_ID = (int)doituong.TINH_DANG_KY_ID.Value;
                    await lichSuTiemBusiness.ThemLichSuMuiTiem(lichsutiem);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        /// <summary>
        /// Hàm thực hiện cập nhật đinh dưỡng cho đối tượng
        /// </summary>
        private void CapNhatDinhDuong(DOI_TUONG_2 doituong, string dsDinhDuongID, UserInfoBO user = null)
        {
            // Failures are logged and swallowed, so entries processed before a failing id stay
            // done and the caller is not stopped.
            try
            {
                SoDoCoTheBusiness dinhduongBusiness = GetBusiness<SoDoCoTheBusiness>();
                List<string> id_DDs = new List<string>();
                if (dsDinhDuongID.Contains(","))
                {
                    // This Split keeps empty entries, so "4,,7" produces an empty id that throws
                    // at Convert.ToDecimal after 4 has already been handled.
                    id_DDs = dsDinhDuongID.Split(',').ToList();
                }
                else
                {
                    id_DDs.Add(dsDinhDuongID);
                }
                foreach (string id in id_DDs)
                {
                    // The original id is kept in dinhduongid because the entity's key is zeroed
                    // next. The copy is saved under the new record first, and only then is
                    // XoaSoDoCoTheBySoDoID called with the original id.
                    decimal dinhduongid = Convert.ToDecimal(id);
                    SO_DO_CO_THE dinhduong = dinhduongBusiness.Find(dinhduongid);
                    dinhduong.SO_DO_CO_THE_ID = 0;
                    dinhduong.DOI_TUONG_ID = doituong.DOI_TUONG_2_ID;
                    dinhduong.NGAY_TAO = DateTime.Now;
                    dinhduong.NGUOI_TAO = user.UserID;
                    dinhduong.IS_ACTIVE = 0;
                    dinhduongBusiness.Save(dinhduong);
                    dinhduongBusiness.XoaSoDoCoTheBySoDoID(dinhduongid);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        /// <summary>
        /// Hàm thực hiện cập nhật lịch uống vitaminA cho đối tượg
        /// </summary>
        private void CapNhatKeHoachVitaminA(decimal doituongID, string dsKeHoachID, string dsDoiTuong, UserInfoBO user = null)
        {
            // The SQL here runs on the shared context inside the merge transaction. Exceptions are
            // logged and swallowed, so they never reach the rollback in GopTrungDuLieuAsync.
            try
            {
                DANH_SACH_TRE_DINH_DUONG ddds = new DANH_SACH_TRE_DINH_DUONG();
                LichSuTiem2Business lichSuTiemBusiness = GetBusiness<LichSuTiem2Business>();
                List<string> id_KHs = new List<string>();
                if (dsKeHoachID.Contains(","))
                {
                    id_KHs = dsKeHoachID.Split(',').ToList();
                }
                else
                {
                    id_KHs.Add(dsKeHoachID);
                }
                foreach (string id in id_KHs)
                {
                    decimal khid = Convert.ToDecimal(id);

                    // One new enrollment row is inserted per plan, keyed by the next
                    // DANH_SACH_TRE_DINH_DUONG_SEQ value, with LOAI_DOI_TUONG 2 and the new record
                    // as DOI_TUONG_ID.
                    string query = @"
                        INSERT INTO DANH_SACH_TRE_DINH_DUONG
                        (DANH_SACH_TRE_DINH_DUONG_ID, KE_HOACH_DINH_DUONG_ID, DOI_TUONG_ID, TRANG_THAI, LOAI_DOI_TUONG, NGAY_TAO, NGUOI_TAO, IS_ACTIVE)
                        VALUES
                        (:DANH_SACH_TRE_DINH_DUONG_ID, :KE_HOACH_DINH_DUONG_ID, :DOI_TUONG_ID, 0, :LOAI_DOI_TUONG, Sysdate, :NGUOI_TAO, 0)";
                    var dbQuery = new List<OracleParameter>();
                    dbQuery.Add(new OracleParameter("DANH_SACH_TRE_DINH_DUONG_ID", GetNextSEQValue("DANH_SACH_TRE_DINH_DUONG_SEQ")));
                    dbQuery.Add(new OracleParameter("KE_HOACH_DINH_DUONG_ID", khid));
                    dbQuery.Add(new OracleParameter("DOI_TUONG_ID", doituongID));
                    dbQuery.Add(new OracleParameter("LOAI_DOI_TUONG", 2));
                    dbQuery.Add(new OracleParameter("NGUOI_TAO", user.UserID));
                    context.Database.ExecuteSqlCommand(query, dbQuery.ToArray());
                }
                // Every enrollment linking a listed plan to a listed old record is then set
                // inactive. The rows just inserted are not matched, because their DOI_TUONG_ID is
                // the new record's id, which is not in dsDoiTuong.
                string queryDeleteDanhSachTreDinhDuong = "Update DANH_SACH_TRE_DINH_DUONG set IS_ACTIVE = 1"
                        + " where KE_HOACH_DINH_DUONG_ID in (" + ChuanHoaDanhSachId(dsKeHoachID) + ") and DOI_TUONG_ID in (" + ChuanHoaDanhSachId(dsDoiTuong) + ") ";
                context.Database.ExecuteSqlCommand(queryDeleteDanhSachTreDinhDuong);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Moves service registrations and their pending reminders from the old records to the new
        /// one. Failures are logged and swallowed.
        /// </summary>
        private void CapNhatDichVuDangKyGop(decimal doituongID, string dsDichVuID, string dsDoiTuong, UserInfoBO user = null)
        {
            try
            {
                //Thực hiện chuyển dịch vụ đăng ký qua đối tượng mới
                string squeryUpdateLTSDoiTuongGoc = "update DICH_VU_DANG_KY set DOI_TUONG_ID = " + doituongID.ToString() + " where DICH_VU_DANG_KY_ID in (" + ChuanHoaDanhSachId(dsDichVuID) + ")";
                // Registrations are moved, not copied: each listed row gets the new DOI_TUONG_ID
                // whatever its current owner.
                context.Database.ExecuteSqlCommand(squeryUpdateLTSDoiTuongGoc);
                //Thực hiện chuyển các lịch nhận tin để giới thiệu qua đối tượng mới
                string squeryUpdateLNTDoiTuong = "update LICH_NHAN_TIN set DOI_TUONG_ID = " + doituongID.ToString() + " where DOI_TUONG_ID in (" + ChuanHoaDanhSachId(dsDoiTuong) + ")  and DICH_VU_DANG_KY_ID in (" + ChuanHoaDanhSachId(dsDichVuID) + ") and THOI_GIAN_GUI is null and THOI_GIAN_NHAC > trunc(sysdate -1)";
                // A reminder moves only if it belongs to both a listed old record and a listed
                // registration, has not been sent, and is due after trunc(sysdate - 1), the
                // midnight that began yesterday. At 09:00 today, a pending reminder for yesterday
                // afternoon moves, while one for two days ago stays with the old record.
                context.Database.ExecuteSqlCommand(squeryUpdateLNTDoiTuong);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Chuyển danh sách ID phân cách bởi dấu phẩy thành danh sách số hợp lệ
        /// </summary>
        private static string ChuanHoaDanhSachId(string dsId)
        {
            // Each entry is trimmed, parsed as an invariant-culture decimal and printed back, so "
            // 12, 007" becomes "12,7". An empty or non-numeric entry throws FormatException, and a
            // null list throws before splitting.
            return string.Join(",", dsId.Split(',').Select(x => Convert.ToDecimal(x.Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Hàm thực hiện so sánh các thông tin của đối tượng xem có giống nhau không
        /// </summary>
        public JObject ValidateTrungThongTin(string dsDoiTuongID, List<string> LIST_TIEU_CHI_LOC)
        {
            JObject resul = new JObject();
            using (var connection = GetDbConnection())
            {
                // Each criterion, once uppercased, must name a DOI_TUONG_2 property, or
                // ArgumentException is thrown. The names then go into the SELECT list exactly as
                // given.
                if (LIST_TIEU_CHI_LOC.Any(x => typeof(DOI_TUONG_2).GetProperty(x.ToUpper()) == null))
                {
                    throw new ArgumentException("Tiêu chí lọc không hợp lệ");
                }
                var listTieuChiSoSanh = string.Join(",", LIST_TIEU_CHI_LOC);
                // Only the id, the chosen columns and NGAY_TAO are selected, so the other
                // properties of the returned entities stay at their defaults.
                string queryGetData = @"SELECT DOI_TUONG_2_ID, " + listTieuChiSoSanh + ", NGAY_TAO FROM DOI_TUONG_2 WHERE DOI_TUONG_2_ID IN (" + ChuanHoaDanhSachId(dsDoiTuongID) + ")";
                var queryResult = Query<DOI_TUONG_2>(queryGetData).ToList();

                var oType = typeof(DOI_TUONG_2);

                if (queryResult != null && queryResult.Count() > 0)
                {

                    // The first row is the reference, and each later row is compared with it
                    // criterion by criterion. The first difference returns Status 1 at once, and
                    // row order is whatever the database returns because there is no ORDER BY.
                    DOI_TUONG_2 doituong = queryResult[0];
                    for (int i = 1; i < queryResult.Count(); i++)
                    {
                        DOI_TUONG_2 curDoiTuong = queryResult[i];
                        foreach (string tieuchi in LIST_TIEU_CHI_LOC)
                        {
                            string tenTieuChi = tieuchi.ToUpper();
                            var property = oType.GetProperty(tenTieuChi);
                            if (tenTieuChi == "NGAY_SINH")
                            {
                                // Birth dates are compared as dd/MM/yyyy text, so two values on
                                // the same day with different times match. A null formats as empty
                                // text.
                                string dobOld = string.Format("{0:dd/MM/yyyy}", property.GetValue(doituong));
                                string dobCurrent = string.Format("{0:dd/MM/yyyy}", property.GetValue(curDoiTuong));
                                if (dobOld != dobCurrent)
                                {
                                    resul.Add("Status", 1);
                                    resul.Add("Message", "");
                                    return resul;
                                }
                                continue;
                            }
                            // Other criteria are compared by ToString with null read as empty, so
                            // a null and an empty string count as equal.
                            string valueOld = property.GetValue(doituong) != null ? property.GetValue(doituong).ToString() : "";
                            string valueCurrent = property.GetValue(curDoiTuong) != null ? property.GetValue(curDoiTuong).ToString() : "";
                            if (valueOld != valueCurrent)
                            {
                                resul.Add("Status", 1);
                                resul.Add("Message", "");
                                return resul;
                            }
                        }
                    }

                }

            }
            // Status 0 means no difference was found, which also covers results of zero or one
            // row.
            resul.Add("Status", 0);
            resul.Add("Message", "");
            return resul;
        }
    }
}

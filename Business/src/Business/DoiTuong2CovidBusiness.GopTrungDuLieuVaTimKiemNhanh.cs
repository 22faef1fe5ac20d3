/*
 * Merges several person records into one new record and offers two paged quick searches over
 * records whose IS_ACTIVE is 0. The merge maps the DTO to a new row, saves it, syncs it to
 * Elasticsearch and writes a Mongo audit entry. It then copies the chosen vaccination-history rows
 * onto the new record. Next it retires each source record by setting IS_ACTIVE to 1, logs the
 * merge in LICH_SU_GOP_DOI_TUONG, deactivates the source's history rows and finally resyncs every
 * source to Elasticsearch. Search reads either Oracle with ROWNUM paging or the Elasticsearch
 * index, and both return the same five fields.
 */
using AutoMapper;
using Business.Business.Elasticsearch;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DoiTuongCovidBO = Business.CommonBusiness.Elasticsearch.DoiTuongCovidBO;
using Business.CommonHelper;
using Business.DTO;
using Dapper;
using DAL;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using Model.TCMR;
using Nest;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DoiTuong2CovidBusiness : GenericBussiness<DOI_TUONG_2_COVID>
    {
        public async Task<DOI_TUONG_2_COVID> GopTrungDuLieuAsync(DOI_TUONG_DTO DoiTuongGopDTO, UserInfoBO user = null)
        {
            // Any exception that reaches this outer catch is logged and turns into a null result,
            // so callers must check for null. Rows saved before the failure stay saved, including
            // the new record inserted a few lines below.
            try
            {
                LichSuTiem2Business lichSuTiemBusiness = GetBusiness<LichSuTiem2Business>();
                // The mapper configuration is built again on every call, and only DOI_TUONG_DTO to
                // DOI_TUONG_2_COVID is mapped.
                var config = new AutoMapper.MapperConfiguration(cfg => {
                    cfg.CreateMap<DOI_TUONG_DTO, DOI_TUONG_2_COVID>();
                });
      
                IMapper mapper = config.CreateMapper();
                var doituong = mapper.Map<DOI_TUONG_DTO, DOI_TUONG_2_COVID>(DoiTuongGopDTO);
                doituong.NGAY_TAO = DateTime.Now;
                doituong.NGUOI_TAO = user.UserID;
                // The new record is created with IS_ACTIVE 0, the value the searches below filter
                // on; retired sources get 1.
                doituong.IS_ACTIVE = 0;
                doituong.NGUNG_THEO_DOI = 0;
                // Accent-free copies of the four name fields back unsigned matching; a null or
                // empty source name gives "" rather than null.
                doituong.HO_TEN_EN = !string.IsNullOrEmpty(doituong.HO_TEN) ? CommonConvert.ConvertToUnSign(doituong.HO_TEN) : "";
                doituong.TEN_BO_EN = !string.IsNullOrEmpty(doituong.TEN_BO) ? CommonConvert.ConvertToUnSign(doituong.TEN_BO) : "";
                doituong.TEN_ME_EN = !string.IsNullOrEmpty(doituong.TEN_ME) ? CommonConvert.ConvertToUnSign(doituong.TEN_ME) : "";
                doituong.TEN_NGUOI_BAO_HO_EN = !string.IsNullOrEmpty(doituong.TEN_NGUOI_BAO_HO) ? CommonConvert.ConvertToUnSign(doituong.TEN_NGUOI_BAO_HO) : "";
                
                // The insert is saved at once so that DOI_TUONG_2_ID is filled before the
                // Elasticsearch sync, the audit and the history copy use it.
                repository.Insert(doituong);
                repository.Save();
                // An indexing failure is only logged, so the merge goes on even if the search
                // index lags behind the database.
                try
                {
                    ElasticsearchBusiness elasticsearch = new ElasticsearchBusiness();
                    await elasticsearch.CovidDongBoTheoDoiTuong(doituong.DOI_TUONG_2_ID);
                }
                catch(Exception e)
                {
                    log.Error(e);
                }

                DATA_AUDIT audit = new DATA_AUDIT()
                {
                    ROW_ID = doituong.DOI_TUONG_2_ID,
                    CHANGED_BY_USER = user.Username,
                    CHANGED_BY_ORG = user.TenCoSo,
                    CHANGED_COLUMN = "Toàn bộ",
                    CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                    CHANGED_DATE = DateTime.Now,
                    CHANGED_TABLE = "DOI_TUONG_2",
                    OLD_VALUE = "",
                    NEW_VALUE = "Tạo mới do Gộp đối tượng từ các đối tượng: " + DoiTuongGopDTO.DANH_SACH_MA_DT
                };
                var repoAudit = new MongoDbRepository<DATA_AUDIT>();
                await repoAudit.Collection.InsertOneAsync(audit);

                // Whitespace-only lists are skipped as well as null, because of the Trim check.
                if (DoiTuongGopDTO.DANH_SACH_LICH_SU_TIEM_ID != null && DoiTuongGopDTO.DANH_SACH_LICH_SU_TIEM_ID.Trim() != "")
                {
                    await CapNhatLichSuTiemSauGopAsync(doituong, DoiTuongGopDTO.DANH_SACH_LICH_SU_TIEM_ID, user);
                }

                List<string> lsIDDoiTuong = new List<string>();
                if (DoiTuongGopDTO.DANH_SACH_ID != null && DoiTuongGopDTO.DANH_SACH_ID != "")
                {                    
                    var strDsID = DoiTuongGopDTO.DANH_SACH_ID;
                    // Empty entries are dropped. For example, "12,,15" gives the IDs 12 and 15.
                    lsIDDoiTuong = strDsID.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Each source is retired in order, and each one's database changes run before
                    // the next source is read.
                    foreach (var strID in lsIDDoiTuong)
                    {
                        // A non-numeric entry throws here and ends in the null result, after any
                        // earlier sources have already been retired.
                        var idDoiTuong = Convert.ToInt64(strID);

                        // An ID with no matching row gives null, and the dereference on the next
                        // line throws into the outer catch.
                        DOI_TUONG_2_COVID doiTuongGopDel = repository.Find(idDoiTuong);
                        // Codes are kept distinct from the new record: a source with the same
                        // code, say "ABC", becomes "ABCG".
                        if (doiTuongGopDel.MA_DOI_TUONG == doituong.MA_DOI_TUONG)
                        {
                            doiTuongGopDel.MA_DOI_TUONG += "G";
                        }
                        doiTuongGopDel.IS_ACTIVE = 1;
                        doiTuongGopDel.NGUOI_SUA = user.UserID;
                        doiTuongGopDel.NGAY_SUA = DateTime.Now;

                        repository.Update(doiTuongGopDel);
                        repository.Save();
                        // Day doi tuong da gop sang HSSK
                        try
                        {
                            // Failures here are logged by message only, so the loop carries on
                            // with the same source's history rows.
                            await GetBusiness<EHealthBusiness>().XoaDoiTuongCovidToHSSK(doiTuongGopDel.DOI_TUONG_2_ID);

                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Loi day doi tuong tao moi sang HSSK. Chi tiet: {0}", e.Message);
                        }

                        var sql = @"SELECT * FROM LICH_SU_TIEM_2 WHERE IS_ACTIVE=0 AND DOI_TUONG_ID=:DOI_TUONG_ID";
                        DynamicParameters parameterTiem = new DynamicParameters();
                        parameterTiem.Add("DOI_TUONG_ID", idDoiTuong);
                        // The Select is lazy. It is enumerated by String.Join when the insert
                        // parameters are built, which happens before the UPDATE below sets these
                        // rows to IS_ACTIVE 1, so the log gets the IDs that were still active.
                        var lsLsTiemIds = Query<LICH_SU_TIEM_2>(sql, parameterTiem).Select(x => x.LICH_SU_TIEM_ID);

                        sql = @"INSERT INTO LICH_SU_GOP_DOI_TUONG 
                                            (DOI_TUONG_ID_NGUON,DOI_TUONG_ID_DICH,TRANG_THAI,NGAY_TAO,NGUOI_TAO,LICH_SU_TIEM_ID) 
                                            VALUES (:DOI_TUONG_ID_NGUON,:DOI_TUONG_ID_DICH,0,:NGAY_TAO,:NGUOI_TAO,:LICH_SU_TIEM_ID)";
                        var listParam = new List<OracleParameter>();
                        listParam.Add(new OracleParameter("DOI_TUONG_ID_NGUON", idDoiTuong));
                        listParam.Add(new OracleParameter("DOI_TUONG_ID_DICH", doituong.DOI_TUONG_2_ID));
                        listParam.Add(new OracleParameter("NGAY_TAO", DateTime.Now));
                        listParam.Add(new OracleParameter("NGUOI_TAO", user.UserID));
                        // History IDs are stored as one comma-joined string. For example, IDs 5
                        // and 8 give "5,8", and a source with no active history gives "".
                        listParam.Add(new OracleParameter("LICH_SU_TIEM_ID", String.Join(",", lsLsTiemIds)));
                        // ExecuteSqlCommand runs straight away against the database, not through
                        // the SaveChanges call after the loop.
                        context.Database.ExecuteSqlCommand(sql, listParam.ToArray());
                        sql = "UPDATE LICH_SU_TIEM_2 SET IS_ACTIVE = 1, NGUOI_SUA = :NGUOI_SUA, NGAY_SUA = sysdate WHERE DOI_TUONG_ID = :DOI_TUONG_ID";
                        context.Database.ExecuteSqlCommand(sql, new OracleParameter("NGUOI_SUA", user.UserID), new OracleParameter("DOI_TUONG_ID", idDoiTuong));
                    }
                }
                context.SaveChanges();

                // Sources are resynced only after all of them are retired, so the index sees
                // IS_ACTIVE 1. Each sync failure is logged alone and does not stop the rest.
                foreach (var strID in lsIDDoiTuong)
                {
                    var idDoiTuong = Convert.ToInt64(strID);
                    try
                    {
                        ElasticsearchBusiness elasticsearch = new ElasticsearchBusiness();
                        await elasticsearch.CovidDongBoTheoDoiTuong((decimal)idDoiTuong);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                }

                return doituong;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Copies each listed vaccination-history row onto the merged record, giving it the merged
        /// record's ID, a zero LICH_SU_TIEM_ID, new creation data and the record's registered
        /// commune, district and province.
        /// </summary>
        private async Task CapNhatLichSuTiemSauGopAsync(DOI_TUONG_2_COVID doituong, string dsLichSuTiemID, UserInfoBO user = null)
        {
            try
            {
                LichSuTiem2Business lichSuTiemBusiness = GetBusiness<LichSuTiem2Business>();
                List<string> lsIDLSTiem = new List<string>();
                // Without a comma the whole string is used as one ID. "7" gives ["7"] and "7,9"
                // gives 7 and 9, while a trailing comma as in "7," leaves just 7.
                if(dsLichSuTiemID.Contains(","))
                {
                    lsIDLSTiem = dsLichSuTiemID.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    lsIDLSTiem.Add(dsLichSuTiemID);
                }
                foreach (var strID in lsIDLSTiem)
                {
                    var idLSTiem = Convert.ToDecimal(strID);

                    // The found row is changed in place. Its ID is cleared before it goes to
                    // ThemLichSuMuiTiem, and a missing ID gives null and throws on the next line.
                    LICH_SU_TIEM_2 lichSuTiem = lichSuTiemBusiness.Find(idLSTiem);
                    lichSuTiem.LICH_SU_TIEM_ID = 0;
                    lichSuTiem.DOI_TUONG_ID = doituong.DOI_TUONG_2_ID;
                    lichSuTiem.NGAY_TAO = DateTime.Now;
                    lichSuTiem.NGUOI_TAO = user.UserID;
                    lichSuTiem.IS_ACTIVE = 0;
                    lichSuTiem.XA_THUONG_TRU_ID = (int)doituong.XA_DANG_KY_ID;
                    lichSuTiem.HUYEN_THUONG_TRU_ID = (int)doituong.HUYEN_DANG_KY_ID;
                    lichSuTiem.TINH_THUONG_TRU_ID = (int)doituong.TINH_DANG_KY_ID;
                    
                    await lichSuTiemBusiness.ThemLichSuMuiTiem(lichSuTiem);
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged and passed on, so the merge stops before any source is
                // retired.
                log.Error(ex);
                throw;
            }
        }



        /// <summary>
        /// Pages over active rows with ROWNUM, which the inner query numbers after its filters are
        /// applied. No ORDER BY is given, so row order is whatever Oracle returns.
        /// </summary>
        public PagedList<DOI_TUONG_2_COVID> TimKiemNhanhDoiTuongCovidOracle(int? tinhId, int? huyenId, int? xaId, string keyword, UserInfoBO userInfo, int phanloai, int pageSize, int pageNumber)
        {
            // The names are as given: isEnd is the first row number and isStart the last. With
            // pageNumber 3 and pageSize 20, rows 41 to 60 are returned.
            int isEnd = (pageNumber - 1) * pageSize + 1;
            int isStart = pageNumber * pageSize;

            DynamicParameters parameter = new DynamicParameters();
            string sql = @" select * from 
                                        ( SELECT a.*, rownum AS ROW_NO FROM DOI_TUONG_2_COVID a WHERE a.IS_ACTIVE = 0 
                                       ";
            if (tinhId.HasValue)
            {
                sql += @" AND a.TINH_DANG_KY_ID =:TINH_DANG_KY_ID ";
                parameter.Add("TINH_DANG_KY_ID", tinhId);
            }
            if (huyenId.HasValue)
            {
                sql += @" AND a.HUYEN_DANG_KY_ID =:HUYEN_DANG_KY_ID ";
                parameter.Add("HUYEN_DANG_KY_ID", huyenId);
            }
            if (xaId.HasValue)
            {
                sql += @" AND a.XA_DANG_KY_ID =:XA_DANG_KY_ID ";
                parameter.Add("XA_DANG_KY_ID", xaId);
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword is matched case-insensitively against the four columns joined
                // together, so a match can cross the boundary between two columns.
                sql += @" and upper(a.HO_TEN||a.SO_DIEN_THOAI||a.MA_DOI_TUONG||a.MA_DINH_DANH) like ('%'||upper(:P_KEY_SEARCH) ||'%') ";
                parameter.Add("P_KEY_SEARCH", keyword);
            }
            sql += @"   
                                 ) t
                                           WHERE t.ROW_NO >= :startIndex
                                AND t.ROW_NO   <= :endIndex ";
            parameter.Add("startIndex", isEnd);
            parameter.Add("endIndex", isStart);
            // Rows are read as DOI_TUONG_2 and copied field by field into DOI_TUONG_2_COVID
            // further down.
            var data = Query<DOI_TUONG_2>(sql, parameter);

            DynamicParameters parameterCount = new DynamicParameters();
            // The count query repeats the same filters without paging. It fetches every matching
            // row, and they are counted in memory when TotalItem is set.
            string strCountSql = @" select * from DOI_TUONG_2_COVID WHERE IS_ACTIVE = 0 
                    ";
            if (tinhId.HasValue)
            {
                strCountSql += @" AND TINH_DANG_KY_ID =:TINH_DANG_KY_ID ";
                parameterCount.Add("TINH_DANG_KY_ID", tinhId);
            }
            if (huyenId.HasValue)
            {
                strCountSql += @" AND HUYEN_DANG_KY_ID =:HUYEN_DANG_KY_ID ";
                parameterCount.Add("HUYEN_DANG_KY_ID", huyenId);
            }
            if (xaId.HasValue)
            {
                strCountSql += @" AND XA_DANG_KY_ID =:XA_DANG_KY_ID ";
                parameterCount.Add("XA_DANG_KY_ID", xaId);
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                strCountSql += @" and upper(HO_TEN||SO_DIEN_THOAI||MA_DOI_TUONG||MA_DINH_DANH) like ('%'||upper(:P_KEY_SEARCH) ||'%') ";
                parameterCount.Add("P_KEY_SEARCH", keyword);
            }
            var strCount = Query<DOI_TUONG_2>(strCountSql, parameterCount);
			
            List<DOI_TUONG_2> dt = data.ToList();
            List<DOI_TUONG_2_COVID> dsDoiTuong = new List<DOI_TUONG_2_COVID>();
            // Only the ID, name, birth date, sex and DU_MUI_COVID are carried over, and the
            // Elasticsearch search copies the same five.
            foreach(DOI_TUONG_2 d in dt)
            {
                DOI_TUONG_2_COVID newDoiTuong = new DOI_TUONG_2_COVID();
                newDoiTuong.DOI_TUONG_2_ID = d.DOI_TUONG_2_ID;
                newDoiTuong.HO_TEN = d.HO_TEN;
                newDoiTuong.NGAY_SINH = d.NGAY_SINH;
                newDoiTuong.GIOI_TINH = d.GIOI_TINH;
                newDoiTuong.DU_MUI_COVID = d.DU_MUI_COVID;
                dsDoiTuong.Add(newDoiTuong);
            }

            var result = new PagedList<DOI_TUONG_2_COVID>
            {
                DataList = dsDoiTuong,
                PageNumber = pageNumber,
                PageSize = pageSize,
                TotalItem = strCount.ToList().Count(),
            };
            return result;
        }

        public PagedList<DOI_TUONG_2_COVID> TimKiemNhanhDoiTuongCovidElastic(int? tinhId, int? huyenId, int? xaId, string keyword, UserInfoBO userInfo, int phanloai, int pageSize, int pageNumber)
        {
            // The index name comes from app settings, and a missing key makes ToString throw.
            string defaultIndex = System.Configuration.ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();
            var data = GetElasticClient().Search<DoiTuongCovidBO>(s => s
                .Index(Indices.Index(defaultIndex))
                .Type(Types.Type("doi_tuong_2_covid"))
                .From(pageSize * (pageNumber - 1))
                .Size(pageSize)
                .Query(q => BuildQueryContainerCovid(q, tinhId, huyenId, xaId, keyword, userInfo, phanloai))
                .Sort(q => q
                    .Descending(f => f.NGAY_SINH)
                    .Descending(f => f.DOI_TUONG_2_ID)));

            var dt = data.Documents.ToList();
            List<DOI_TUONG_2_COVID> dsDoiTuong = new List<DOI_TUONG_2_COVID>();
            foreach (DoiTuongCovidBO d in dt)
            {
                DOI_TUONG_2_COVID newDoiTuong = new DOI_TUONG_2_COVID();
                newDoiTuong.DOI_TUONG_2_ID = d.DOI_TUONG_2_ID;
                newDoiTuong.HO_TEN = d.HO_TEN;
                newDoiTuong.NGAY_SINH = d.NGAY_SINH;
                newDoiTuong.GIOI_TINH = d.GIOI_TINH;
                newDoiTuong.DU_MUI_COVID = d.DU_MUI_COVID;
                dsDoiTuong.Add(newDoiTuong);
            }
            var result = new PagedList<DOI_TUONG_2_COVID>
            {
                DataList = dsDoiTuong,
                PageNumber = pageNumber,
                PageSize = pageSize,
                TotalItem = (int)data.Total,
            };

            return result;
        }
        /// <summary>
        /// Replaces only the first item equal to oldValue and does nothing if none matches. For
        /// example, ["a","b","a"] with "a" to "x" becomes ["x","b","a"].
        /// </summary>
        private void ConvertItem(List<string> OriginalList, string oldValue, string newValue)
        {
            int index = OriginalList.FindIndex((i) => i.Equals(oldValue));
            if (index != -1) {
                OriginalList[index] = newValue;
            }
        }
    }
}

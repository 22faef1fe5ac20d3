/*
 * Reads message send logs from two stores. LichSuTinNhan filters, sorts and pages a MongoDB log
 * collection, then adds the person's details, which it looks up by code. The other methods run SQL
 * against the log_tin_nhan and doi_tuong_2 tables through the inherited Query and Execute, with
 * Dapper parameters. GetLogTinNhan and GetSoLuongTinNhan build the same filtered join: the first
 * returns one page through nested ROWNUM selects, the second counts every match.
 * UpdateTinNhanMoiTiem marks invitation messages as processed for a batch of ids.
 */
using Business.CommonBusiness.DichVuVAS.TinNhan;
using Business.CommonBusiness.MongoDB;
using Business.DTO;
using Dapper;
using DAL.Mongo;
using DAL.Mongo.TinNhan;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using Newtonsoft.Json;
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public class TinNhanBusiness : GenericBussiness<Object>
    {
        /// <summary>
        /// Mongo repository for the log collection; only LichSuTinNhan reads it, while the SQL
        /// methods go through the base class.
        /// </summary>
        private MongoDbRepository<LOG_TIN_NHAN> _repository;

        #region Contructor
        public TinNhanBusiness() : base(null)
        {
            this._repository = new MongoDbRepository<LOG_TIN_NHAN>();
        }

        #endregion

        /// <summary>
        /// Returns one page of a person's message log, newest first, with the total match count for
        /// the same filter.
        /// </summary>
        public async Task<PagedList<LogTinNhanBO>> LichSuTinNhan(string maDoiTuong, string soDienThoai, string tuNgay, string toiNgay, int pageNumber, int pageSize)
        {
            var doiTuong = await GetBusiness<DoiTuong2Business>().GetDoiTuongByMaDoiTuong(maDoiTuong); // lấy thông tin mã đối tượng
            if (doiTuong == null)
            {
                // The person is looked up before any filter is built, so an unknown code throws
                // here and no log query runs.
                throw new ArgumentNullException("Mã đối tượng không tồn tại");
            }
            #region Filter
            var filterBuilder = Builders<LOG_TIN_NHAN>.Filter;
            var filter = filterBuilder.Empty; // khai báo câu filter
            if (!string.IsNullOrEmpty(maDoiTuong))
            {
                // This assignment replaces the empty filter, and each later condition is ANDed
                // onto it with &=.
                filter = filterBuilder.Eq(x => x.DOI_TUONG_ID, doiTuong.DOI_TUONG_2_ID); // điều kiện lọc theo mã đối tượng
            }
            if (!string.IsNullOrEmpty(soDienThoai))
            {
                filter &= filterBuilder.Eq(x => x.SO_DIEN_THOAI, soDienThoai); // điều kiện lọc theo số điện thoại
            }
            if (!string.IsNullOrEmpty(tuNgay))
            {
                // ParseExact demands exactly dd/MM/yyyy and throws FormatException on any other
                // text; the resulting midnight is an inclusive lower bound.
                filter &= filterBuilder.Gte(x => x.THOI_GIAN_GUI, DateTime.ParseExact(tuNgay, "dd/MM/yyyy", null)); // điều kiện lọc theo ngày
            }
            if (!string.IsNullOrEmpty(toiNgay))
            {
                // Adding one day and using Lt keeps every message sent at any time on the toiNgay
                // day itself, up to the next midnight.
                filter &= filterBuilder.Lt(x => x.THOI_GIAN_GUI, DateTime.ParseExact(toiNgay, "dd/MM/yyyy", null).AddDays(1));
            }
            #endregion


            #region query
            // Name, code and birth date come from the one looked-up person, so they are the same
            // on every row. Reading NGAY_SINH.Value requires that birth date to be set.
            var projection = Builders<LOG_TIN_NHAN>.Projection.Expression<LogTinNhanBO>(p => new LogTinNhanBO
                                                                                        {
                                                                                            MA_DOI_TUONG = doiTuong.MA_DOI_TUONG,
                                                                                            NGAY_SINH = doiTuong.NGAY_SINH.Value,
                                                                                            HO_TEN = doiTuong.HO_TEN,
                                                                                            LOAI_TIN_NHAN = p.LOAI_TIN_NHAN,
                                                                                            THOI_GIAN_GUI = p.THOI_GIAN_GUI,
                                                                                            SO_DIEN_THOAI = p.SO_DIEN_THOAI,
                                                                                            NOI_DUNG = p.NOI_DUNG
                                                                                        });
            var sortDefinition = Builders<LOG_TIN_NHAN>.Sort.Descending(x => x.THOI_GIAN_GUI);
            // Skip is (pageNumber - 1) * pageSize after the descending sort; for example, page 3
            // of size 20 skips 40 documents and takes the next 20.
            var data = _repository.Collection.Find(filter).Project(projection).Sort(sortDefinition).Skip((pageNumber - 1) * pageSize).Limit(pageSize).ToList(); // tuong ung query
            #endregion

            #region count
            // The count uses the filter without Skip or Limit, so it covers every matching
            // document, and it is cast to int for the page object.
            var TotalItem = _repository.Collection.Count(filter);
            #endregion
            return new PagedList<LogTinNhanBO>
            {
                DataList = data,
                PageNumber = pageNumber,
                PageSize = pageSize,
                TotalItem = (int)TotalItem
            };
        }

        /// <summary>
        /// Returns one page of logs, newest first, for a date range and optional area and phone
        /// filters; on any exception it returns null instead of throwing.
        /// </summary>
        public List<LogTinNhanBO> GetLogTinNhan(decimal? tinh_id, decimal? huyen_id, decimal? xa_id, string tungay, string toingay, int pageSize, int pageNumber, string soDienThoaiGuiTinNhan)
        {
            int defautValue = -1;
            try
            {
                var data = new List<LogTinNhanBO>();
                var builderQuery = string.Empty;
                var queryRownum = string.Empty;
                var query = string.Empty;

                // to_date parses both date strings with the 'dd mm yy' mask, and the "+ 1" on the
                // upper bound includes the whole end day.
                builderQuery = @"Select 
                                dt2.ho_ten,
                                dt2.ngay_sinh,
                                ltn.so_dien_thoai,
                                ltn.noi_dung,
                                ltn.log_tin_nhan_id
                            from 
                                log_tin_nhan ltn
                                join doi_tuong_2 dt2
                                on ltn.doi_tuong_id = dt2.doi_tuong_2_id 
                            where 
                                ltn.thoi_gian_gui >= to_date(:tu_ngay, 'dd mm yy') and ltn.thoi_gian_gui < to_date(:toi_ngay, 'dd mm yy') + 1
                            ";

                var parameters = new DynamicParameters();
                parameters.Add("tu_ngay", tungay);
                parameters.Add("toi_ngay", toingay);

                int high_limit = pageNumber * pageSize;
                int low_limit = (pageNumber - 1) * pageSize;
                parameters.Add("high_limit", high_limit);
                parameters.Add("low_limit", low_limit);

                // A null id or the value -1 means no filter at that level; any other value adds an
                // equality condition and its bind parameter.
                if (tinh_id != null && tinh_id != defautValue)
                {
                    parameters.Add("tinh_id", tinh_id);
                    builderQuery += " and dt2.tinh_id = :tinh_id ";
                }
                if (huyen_id != null && huyen_id != defautValue)
                {
                    parameters.Add("huyen_id", huyen_id);
                    builderQuery += " and dt2.huyen_id = :huyen_id ";
                }
                if (xa_id != null && xa_id != defautValue)
                {
                    parameters.Add("xa_id", xa_id);
                    builderQuery += " and dt2.xa_id = :xa_id ";
                }
                // Only null skips the phone filter, so an empty string still adds a condition that
                // matches an empty phone number.
                if(soDienThoaiGuiTinNhan != null)
                {
                    parameters.Add("so_dien_thoai", soDienThoaiGuiTinNhan);
                    builderQuery += " and ltn.so_dien_thoai = :so_dien_thoai ";
                }
                // The ordering sits in the innermost query, so the ROWNUM numbers assigned by the
                // wrapping select follow send time, newest first.
                builderQuery += " order by ltn.thoi_gian_gui desc ";



                // The middle select numbers the ordered rows and stops at high_limit; the outer
                // select drops rows numbered up to low_limit. For example, page 2 of size 10 gives
                // high 20 and low 10, so rows 11 to 20 are kept.
                queryRownum = queryRownum + @"select
                                ho_ten,
                                ngay_sinh,
                                so_dien_thoai,
                                noi_dung,
                                log_tin_nhan_id,
                                rownum as r
                            from (" + builderQuery + @" )
                            where rownum <= :high_limit
                            ";
                query = query + @"select
                                ho_ten,
                                ngay_sinh,
                                so_dien_thoai,
                                noi_dung,
                                log_tin_nhan_id
                            from (" + queryRownum + @" )
                            where r > :low_limit
                            ";

                data = this.Query<LogTinNhanBO>(query, parameters).ToList();
                return data;
            }
            catch
            {
                // Any database or parameter error becomes null, so callers must check for null
                // instead of catching an exception.
                return null;
            }
            
        }
        /// <summary>
        /// Counts all rows that match the same filters as GetLogTinNhan; on any exception it
        /// returns 0.
        /// </summary>
        public Int32 GetSoLuongTinNhan(decimal? tinh_id, decimal? huyen_id, decimal? xa_id, string tungay, string toingay, int pageSize, int pageNumber, string soDienThoaiGuiTinNhan)
        {
            int defautValue = -1;
            try
            {
                var builderQuery = string.Empty;



                builderQuery = @"Select 
                                dt2.ho_ten,
                                dt2.ngay_sinh,
                                ltn.so_dien_thoai,
                                ltn.noi_dung,
                                ltn.log_tin_nhan_id
                            from 
                                log_tin_nhan ltn
                                join doi_tuong_2 dt2
                                on ltn.doi_tuong_id = dt2.doi_tuong_2_id 
                            where 
                                ltn.thoi_gian_gui >= to_date(:tu_ngay, 'dd mm yy') and ltn.thoi_gian_gui < to_date(:toi_ngay, 'dd mm yy') + 1
                            ";

                var parameters = new DynamicParameters();
                parameters.Add("tu_ngay", tungay);
                parameters.Add("toi_ngay", toingay);

                int high_limit = pageNumber * pageSize;
                int low_limit = (pageNumber - 1) * pageSize;
                parameters.Add("high_limit", high_limit);
                parameters.Add("low_limit", low_limit);

                if (tinh_id != null && tinh_id != defautValue)
                {
                    parameters.Add("tinh_id", tinh_id);
                    builderQuery += " and dt2.tinh_id = :tinh_id ";
                }
                if (huyen_id != null && huyen_id != defautValue)
                {
                    parameters.Add("huyen_id", huyen_id);
                    builderQuery += " and dt2.huyen_id = :huyen_id ";
                }
                if (xa_id != null && xa_id != defautValue)
                {
                    parameters.Add("xa_id", xa_id);
                    builderQuery += " and dt2.xa_id = :xa_id ";
                }
                if (soDienThoaiGuiTinNhan != null)
                {
                    parameters.Add("so_dien_thoai", soDienThoaiGuiTinNhan);
                    builderQuery += " and ltn.so_dien_thoai = :so_dien_thoai ";
                }
                builderQuery += " order by ltn.thoi_gian_gui desc ";

                // The count is taken by loading every matching row and counting the list in
                // memory, not with a SQL count.
                return this.Query<LogTinNhanBO>(builderQuery, parameters).ToList().Count;
            }
            catch
            {
                return 0;
            }
            
        }

        /// <summary>
        /// Fetches one log row, with its person's name, birth date and person id, by log id.
        /// </summary>
        public LogTinNhanBO GetLogTinNhanById(decimal LOG_TIN_NHAN_ID)
        {
            try
            {
                var data = new LogTinNhanBO();
                var builderQuery = string.Empty;


                builderQuery = @"Select 
                                dt2.ho_ten,
                                dt2.ngay_sinh,
                                ltn.so_dien_thoai,
                                ltn.noi_dung,
                                ltn.log_tin_nhan_id,
                                ltn.doi_tuong_id
                            from 
                                log_tin_nhan ltn
                                join doi_tuong_2 dt2
                                on ltn.doi_tuong_id = dt2.doi_tuong_2_id 
                            where 
                                ltn.log_tin_nhan_id = :LOG_TIN_NHAN_ID
                ";
                var parameters = new DynamicParameters();
                parameters.Add("LOG_TIN_NHAN_ID", LOG_TIN_NHAN_ID);

                // FirstOrDefault returns null when no row has this id, the same value the catch
                // returns on an error.
                return this.Query<LogTinNhanBO>(builderQuery, parameters).FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sets trang_thai to 1 on every tin_nhan_moi_tiem row whose danh_sach_tre_tiem_id is in
        /// the given list.
        /// </summary>
        public void UpdateTinNhanMoiTiem(List<ThongTinDoiTuongMoiTiem> DanhSachDoiTuongMoiTiem)
        {
            LogTinNhanBO data = new LogTinNhanBO();
            string query = string.Empty;


            query = @"UPDATE tin_nhan_moi_tiem
                        SET
                            trang_thai = 1
                        WHERE
                            danh_sach_tre_tiem_id IN :dsTreTiemId
            ";
            var parameters = new DynamicParameters();
            // Dapper expands a list parameter after IN into one bind value per element; a null
            // list makes Select throw before any SQL runs.
            parameters.Add("dsTreTiemId", DanhSachDoiTuongMoiTiem.Select(x => x.DanhSachTreTiemID).ToList());

            this.Execute(query, parameters);
        }
    }
}

/*
 * Copies per-DOI_TUONG_ID history rows from the Oracle database into Elasticsearch and assembles
 * GIAO_DICH records for indexing. Two paging loops walk a DOI_TUONG_ID range in fixed-size steps.
 * For each page, a query joins ELASTIC_SYNC to a history table and groups the rows into DoiTuongBO
 * objects. A bulk builder turns these into update-with-upsert pairs, which the low-level client
 * posts and KiemTraKetQuaBulk checks. A time-window variant reads IPV rows for ids listed in
 * LICH_SU_TIEM_SYNC, and helper methods clear those sync rows and store the sync time as text. The
 * GIAO_DICH methods queue ids, read the oldest queued ones, load a transaction with its linked
 * rows, and build index or delete bulk lines.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using Elasticsearch.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Business.Business.Elasticsearch
{
    public partial class ElasticsearchBusiness : GenericBussiness<Object>
    {

        #region dong bo ipv

        /// <summary>
        /// Page variant: selects IPV rows for ids greater than lastDoiTuongId and up to
        /// lastDoiTuongId + size. For example, lastDoiTuongId 200 and size 100 covers ids above 200
        /// through 300. The inner join keeps only ids present in both ELASTIC_SYNC and LICH_SU_IPV,
        /// so an id with no IPV rows yields nothing.
        /// </summary>
        private async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoiLichSuIpv(decimal lastDoiTuongId, int size)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var sql = @"SELECT l.DOI_TUONG_ID,
                                        l.LICH_SU_TIEM_ID ,
                                        l.VACXIN_ID,
                                        l.NGAY_TIEM,
                                        l.THU_TU_MUI_TIEM
                                    FROM ELASTIC_SYNC es
                                    JOIN LICH_SU_IPV l
                                    ON es.id   = l.DOI_TUONG_ID
                                    WHERE es.id > :minDoiTuongId and es.id <= :minDoiTuongId + :pageSize";
                // Dapper maps the selected columns onto LichSuIpvBO properties by name, and the
                // same :minDoiTuongId value fills both places it appears.
                var dsLsTiem = await connection.QueryAsync<LichSuIpvBO>(sql, new { minDoiTuongId = lastDoiTuongId, pageSize = size });
                // Dapper buffers QueryAsync results by default, so the rows stay readable after
                // the connection closes here.
                connection.Close();

                // When no rows match, this produces an empty list; the loop callers skip the push
                // by checking Count.
                if (dsLsTiem != null)
                {
                    // Each group becomes one DoiTuongBO keyed by the id and holding all its rows.
                    // For example, three rows for id 205 give one object with a three-entry
                    // LICH_SU_IPV list. The full list is sent, so the stored array is replaced as
                    // a whole.
                    var grpDsLsTiem = dsLsTiem.GroupBy(x => x.DOI_TUONG_ID);
                    var dsDoiTuong = new List<DoiTuongBO>();
                    foreach (var item in grpDsLsTiem)
                    {
                        DoiTuongBO doiTuong = new DoiTuongBO();
                        doiTuong.DOI_TUONG_2_ID = item.Key;
                        doiTuong.LICH_SU_IPV = new List<LichSuIpvBO>();
                        foreach (LichSuIpvBO ipv in item)
                        {
                            doiTuong.LICH_SU_IPV.Add(ipv);
                        }
                        dsDoiTuong.Add(doiTuong);
                    }
                    return dsDoiTuong;
                }

                return null;
            }
        }

        /// <summary>
        /// Time-window variant: picks every id with a LICH_SU_TIEM_SYNC action after lastSync and
        /// at or before timeSync. It then returns all IPV rows for those ids, not only the ones
        /// that changed.
        /// </summary>
        private async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoiLichSuIpv(DateTime? lastSync, DateTime timeSync)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var sql = @"SELECT l.DOI_TUONG_ID,
                                        l.LICH_SU_TIEM_ID ,
                                        l.VACXIN_ID,
                                        l.NGAY_TIEM,
                                        l.THU_TU_MUI_TIEM
                                    FROM LICH_SU_IPV l
                                    WHERE l.DOI_TUONG_ID IN (SELECT es.DOI_TUONG_ID FROM LICH_SU_TIEM_SYNC es
                                    WHERE es.ACTION_TIME > TO_DATE(:startTime,'dd/mm/yyyy hh24:mi:ss')
                                    AND es.ACTION_TIME  <= TO_DATE(:endTime,'dd/mm/yyyy hh24:mi:ss'))";
                // Both bounds are passed as text in the format the TO_DATE pattern parses; .NET MM
                // and HH line up with Oracle mm and hh24. A null lastSync becomes
                // DateTime.MinValue, so the window then starts at the earliest possible time.
                var dsLsTiem = await connection.QueryAsync<LichSuIpvBO>(sql, new
                {
                    startTime = lastSync == null ? DateTime.MinValue.ToString("dd/MM/yyyy HH:mm:ss") : lastSync.Value.ToString("dd/MM/yyyy HH:mm:ss"),
                    endTime = timeSync.ToString("dd/MM/yyyy HH:mm:ss")
                });
                connection.Close();

                if (dsLsTiem != null)
                {
                    var grpDsLsTiem = dsLsTiem.GroupBy(x => x.DOI_TUONG_ID);
                    var dsDoiTuong = new List<DoiTuongBO>();
                    foreach (var item in grpDsLsTiem)
                    {
                        DoiTuongBO doiTuong = new DoiTuongBO();
                        doiTuong.DOI_TUONG_2_ID = item.Key;
                        doiTuong.LICH_SU_IPV = new List<LichSuIpvBO>();
                        foreach (LichSuIpvBO ipv in item)
                        {
                            doiTuong.LICH_SU_IPV.Add(ipv);
                        }
                        dsDoiTuong.Add(doiTuong);
                    }
                    return dsDoiTuong;
                }

                return null;
            }
        }

        /// <summary>
        /// Sends one bulk request per page, building a client from the ELASTICSEARCH_SERVER app
        /// setting on each call.
        /// </summary>
        private async Task DongBoDuLieuLichSuIpvSangElasticSearch(List<DoiTuongBO> dsDoiTuong)
        {
            var settings = new ConnectionConfiguration(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]));
            var client = new ElasticLowLevelClient(settings);
            object[] body = BuildLichSuIpvBulkData(dsDoiTuong);
            // MultiJson writes each array element as its own line, giving the newline-delimited
            // action/source pairs the bulk API reads. Each action must stay directly before its
            // doc.
            var response = await client.BulkAsync<StringResponse>(PostData.MultiJson(body));
            // A failed bulk throws here, so the paging loop stops before it reaches its cleanup
            // call for the page.
            KiemTraKetQuaBulk(response);
        }

        /// <summary>
        /// The bulk API can succeed at HTTP level while single items fail, which it reports through
        /// the top-level "errors" flag, so both are checked. An empty body or a missing "errors"
        /// key casts to null and passes.
        /// </summary>
        private static void KiemTraKetQuaBulk(StringResponse response)
        {
            if (!response.Success || (!string.IsNullOrEmpty(response.Body) && (bool?)JObject.Parse(response.Body)["errors"] == true))
            {
                // DebugInformation carries the request and response details, and any transport
                // exception is kept as the inner exception.
                throw new Exception("Bulk request failed: " + response.DebugInformation, response.OriginalException);
            }
        }

        /// <summary>
        /// Emits two elements per DoiTuongBO: an update action keyed by DOI_TUONG_2_ID on type
        /// doi_tuong_2 in the configured default index, then its partial document. Two objects give
        /// four elements.
        /// </summary>
        private object[] BuildLichSuIpvBulkData(List<DoiTuongBO> dsDoiTuong)
        {
            string index = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            var body = new List<object>();

            foreach (var item in dsDoiTuong)
            {
                body.Add(new { update = new { _index = index, _type = "doi_tuong_2", _id = item.DOI_TUONG_2_ID.ToString() } });
                // The doc holds only LICH_SU_IPV, so other fields already stored on that document
                // are kept. doc_as_upsert creates the document from this partial doc if it does
                // not exist yet.
                body.Add(new { doc = new { item.LICH_SU_IPV }, doc_as_upsert = true });
            }

            return body.ToArray();
        }

        #endregion

        /// <summary>
        /// Deletes every LICH_SU_TIEM_SYNC row at or before timeSync. This is the same boundary as
        /// the time window's upper bound, so rows written later stay for the next window.
        /// </summary>
        private void XoaDuLieuDoiTuongThayDoiLichSuTiemDaDongBo(DateTime timeSync)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                var sql = @"DELETE FROM lich_su_tiem_sync WHERE action_time <= to_date(:timeSync, 'dd/mm/yyyy hh24:mi:ss')";

                connection.Execute(sql, new { timeSync = timeSync.ToString("dd/MM/yyyy HH:mm:ss") });
                connection.Close();
            }
        }
        /// <summary>
        /// Writes timeSync into the LICH_SU_TIEM_SYNC_TIME row in the same text format the TO_DATE
        /// patterns here expect. If no row has that NAME, the UPDATE changes nothing.
        /// </summary>
        private void CapNhatThoiGianDongBoLichSuTiem(DateTime timeSync)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                var sql = @"UPDATE SYSTEM_PARAMETER SET VALUE = :Value WHERE NAME = :Name";

                connection.Execute(sql, new
                {
                    Value = timeSync.ToString("dd/MM/yyyy HH:mm:ss"),
                    Name = "LICH_SU_TIEM_SYNC_TIME"
                });
                connection.Close();
            }
        }

        #region dong bo lich su tiem

        // đồng bộ từ đầu
        public async Task DongBoLichSuTiem(decimal doiTuongIdMin, decimal doiTuongIdMax, int size)
        {
            // The body always runs at least once, even if doiTuongIdMin exceeds doiTuongIdMax.
            // With min 0, max 250 and size 100, the pages are (0,100], (100,200] and (200,300];
            // then 300 > 250 ends the loop. The last page can therefore reach past max.
            decimal maxDoiTuongId = doiTuongIdMax;
            decimal lastDoiTuongId = doiTuongIdMin;
            
            do
            {
                // The three pushes for a page run in order, and an exception from any of them
                // leaves the loop at once, skipping the remaining steps for that page.
                List<DoiTuongBO> dsDoiTuong = await GetDsDoiTuongThayDoiLichSuTiem(lastDoiTuongId, size);

                if (dsDoiTuong != null && dsDoiTuong.Count > 0)
                {
                    await DongBoDuLieuLichSuTiemSangElasticSearch(dsDoiTuong);
                }
                
                List<DoiTuongBO> dsDoiTuongKhangNguyen = await GetDsDoiTuongThayDoiLichSuTiemKhangNguyen(lastDoiTuongId, size);
                
                if (dsDoiTuongKhangNguyen != null && dsDoiTuongKhangNguyen.Count > 0)
                {
                    await DongDoDuLieuLichSuTiemKhangNguyenSangElasticSearch(dsDoiTuongKhangNguyen);
                }

                List<DoiTuongBO> dsDoiTuongIpv = await GetDsDoiTuongThayDoiLichSuIpv(lastDoiTuongId, size);

                if (dsDoiTuongIpv != null && dsDoiTuongIpv.Count > 0)
                {
                    await DongBoDuLieuLichSuIpvSangElasticSearch(dsDoiTuongIpv);
                }
                
                // This line is reached only when all three pushes for the page completed without
                // throwing.
                await XoaDuLieuDaDongBoThanhCong(lastDoiTuongId, size);

                Console.WriteLine("Synced: lastDoiTuongId = {0}, Size = {1}", lastDoiTuongId, size);

                // The id advances by size whether or not any rows were found, so a range with no
                // data still costs one round of queries per page.
                lastDoiTuongId += size;
            } while (lastDoiTuongId <= maxDoiTuongId);
        }

        /// <summary>
        /// Uses the same paging as DongBoLichSuTiem but handles only LICH_SU_MANG_THAI rows,
        /// including the cleanup call after each page's push.
        /// </summary>
        public async Task DongBoLichSuMangThai(decimal doiTuongIdMin, decimal doiTuongIdMax, int size)
        {
            decimal maxDoiTuongId = doiTuongIdMax;
            decimal lastDoiTuongId = doiTuongIdMin;
            
            do
            {
                List<DoiTuongBO> dsDoiTuong = await GetDsDoiTuongThayDoiLichSuMangThai(lastDoiTuongId, size);
                
                if (dsDoiTuong != null && dsDoiTuong.Count > 0)
                {
                    await DongBoDuLieuLichSuMangThaiSangElasticSearch(dsDoiTuong);
                }

                await XoaDuLieuDaDongBoThanhCong(lastDoiTuongId, size);

                Console.WriteLine("Synced: lastDoiTuongId = {0}, Size = {1}", lastDoiTuongId, size);

                lastDoiTuongId += size;
            } while (lastDoiTuongId <= maxDoiTuongId);
        }

        /// <summary>
        /// Same page window and inner join as the IPV page query, but over lich_su_mang_thai rows.
        /// </summary>
        private async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoiLichSuMangThai(decimal lastDoiTuongId, int size)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                var sql = @"SELECT l.LICH_SU_MANG_THAI_ID,
                                        l.DOI_TUONG_ID,
                                        l.LAN_MANG_THAI,
                                        l.NGAY_MANG_THAI,
                                        l.IS_ACTIVE,
                                        l.TRANG_THAI,
                                        l.NGAY_SINH_EM_BE
                                    FROM elastic_sync es
                                    JOIN lich_su_mang_thai l
                                    ON es.id    = l.doi_tuong_id
                                    WHERE es.id > :minDoiTuongId
                                    AND es.id  <= :minDoiTuongId + :pageSize";

                var dsLsTiem = await connection.QueryAsync<LichSuMangThaiBO>(sql, new { minDoiTuongId = lastDoiTuongId, pageSize = size });

                connection.Close();

                if (dsLsTiem != null)
                {
                    // Groups the rows per DOI_TUONG_ID exactly as the IPV readers do, one
                    // DoiTuongBO per id.
                    var dsLsTiemGroupByDoiTuong = dsLsTiem.GroupBy(x => x.DOI_TUONG_ID);
                    var dsDoiTuong = new List<DoiTuongBO>();

                    foreach (var item in dsLsTiemGroupByDoiTuong)
                    {
                        DoiTuongBO doiTuong = new DoiTuongBO();
                        doiTuong.DOI_TUONG_2_ID = item.Key;
                        doiTuong.LICH_SU_MANG_THAI = new List<LichSuMangThaiBO>();

                        foreach (LichSuMangThaiBO lsMangThai in item)
                        {
                            doiTuong.LICH_SU_MANG_THAI.Add(lsMangThai);
                        }
                        dsDoiTuong.Add(doiTuong);
                    }
                    return dsDoiTuong;
                }

                return null;
            }
        }

        /// <summary>
        /// Mirrors the IPV push: one bulk request per page, validated by KiemTraKetQuaBulk.
        /// </summary>
        private async Task DongBoDuLieuLichSuMangThaiSangElasticSearch(List<DoiTuongBO> dsDoiTuong)
        {
            var settings = new ConnectionConfiguration(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]));
            var client = new ElasticLowLevelClient(settings);
            object[] body = BuildLichSuMangThaiBulkData(dsDoiTuong);
            var response = await client.BulkAsync<StringResponse>(PostData.MultiJson(body));
            KiemTraKetQuaBulk(response);
        }

        private object[] BuildLichSuMangThaiBulkData(List<DoiTuongBO> dsDoiTuong)
        {
            string index = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            var body = new List<object>();

            foreach (var item in dsDoiTuong)
            {
                body.Add(new { update = new { _index = index, _type = "doi_tuong_2", _id = item.DOI_TUONG_2_ID.ToString() } });
                // Only LICH_SU_MANG_THAI goes into the partial doc. Because each flow writes only
                // its own field, the two flows can update the same doi_tuong_2 document without
                // overwriting each other's lists.
                body.Add(new { doc = new { item.LICH_SU_MANG_THAI }, doc_as_upsert = true });
            }

            return body.ToArray();
        }
        #endregion dong bo lich su tiem

        #region them moi tin dang sync
        /// <summary>
        /// them giao dich sync 
        /// actionType
        /// 1 them moi
        /// 2 cap nhat
        /// 3 xoa
        /// </summary>
        /// <param name="giaoDichId"></param>
        /// <param name="actionType"></param>
        public void ThemGiaoDichSync(decimal giaoDichId, int actionType)
        {
            // The action_time comes from the database's sysdate, so queue order follows the
            // database clock. Any exception is swallowed, so the caller cannot tell whether the
            // row was inserted.
            using (IDbConnection connection = GetDbConnection())
            {
                try
                {
                    connection.Open();

                    var sql = @"insert into giao_dich_sync (giao_dich_id, action_time, action_type)
                                values(:giaoDichId, sysdate, :actionType)
                        ";
                    var param = new DynamicParameters();
                    param.Add("giaoDichId", giaoDichId);
                    param.Add("actionType", actionType);


                    connection.Execute(sql, param);
                    connection.Close();
                }
                catch
                {
                    connection.Close();
                }
            }
        }
        
        #endregion
        #region lấy dữ liệu giao dịch

        /// <summary>
        /// lấy 10 bản ghi sync cũ nhất
        /// </summary>
        /// <returns></returns>
        public List<Model.TCMR.GIAO_DICH_SYNC> GetDsGiaoDichSync()
        {
            // Returns up to ten queued rows, oldest first: an empty list when none are queued and
            // null when an exception occurs.
            using (IDbConnection connection = GetDbConnection())
            {
                try
                {
                    connection.Open();

                    // The ORDER BY sits in the subquery because Oracle assigns ROWNUM before an
                    // ORDER BY at the same level. Filtering there would take ten arbitrary rows
                    // and then sort them.
                    var sql = @"select * from (select * from giao_dich_sync order by action_time) where rownum <= 10";

                    var dsGiaoDichSync = connection.Query<Model.TCMR.GIAO_DICH_SYNC>(sql).ToList();

                    connection.Close();

                    return dsGiaoDichSync;
                }
                catch
                {
                    connection.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// lấy thông tin giao dịch vật tư
        /// </summary>
        /// <param name="giaoDichVatTuId"></param>
        /// <returns></returns>
        public GiaoDichVatTuBO GetGiaoDichVatTuById(decimal giaoDichVatTuId)
        {
            // Loads one GIAO_DICH_VAT_TU row and always attaches VAT_TU. NHA_SAN_XUAT,
            // NHA_CUNG_CAP and NGUON_CUNG_CAP are attached only when their ids are set, each
            // through a helper business object built on this class's context.
            using (IDbConnection connection = GetDbConnection())
            {
                try
                {
                    connection.Open();
                    var sql = @"
                            select
                                giao_dich_vat_tu_id,
                                giao_dich_id,
                                vat_tu_id,
                                so_lo,
                                so_luong,
                                don_gia,
                                chi_thi_dong_bang_id,
                                chi_thi_nhiet_do_id,
                                ngay_san_xuat,
                                han_dung,
                                nguoi_tao,
                                ngay_tao,
                                nguoi_sua,
                                ngay_sua,
                                is_active,
                                nha_san_xuat_id,
                                nha_cung_cap_id,
                                nguon_cung_cap_id,
                                so_dang_ky,
                                solonhap_id
                            from
                                giao_dich_vat_tu
                            where
                                giao_dich_vat_tu_id = :giaoDichVatTuId
                            ";
                    var param = new DynamicParameters();
                    param.Add("giaoDichVatTuId", giaoDichVatTuId);

                    // If no row matches, FirstOrDefault yields null, the next member access
                    // throws, and the catch returns null.
                    var gdvt = connection.Query<GiaoDichVatTuBO>(sql, param).FirstOrDefault();

                    var vatTuBSO = new VatTuBusiness(context);
                    var vatTu = vatTuBSO.GetByID(gdvt.VAT_TU_ID);
                    gdvt.VAT_TU = vatTu;
                    if (gdvt.NHA_SAN_XUAT_ID != null)
                    {
                        var nhaSanXuatVatTuBSO = new NhaSanXuatVatTuBusiness(context);
                        var nhaSanXuat = nhaSanXuatVatTuBSO.GetNhaSanXuatById(gdvt.NHA_SAN_XUAT_ID.Value);
                        gdvt.NHA_SAN_XUAT = nhaSanXuat;
                    }

                    if (gdvt.NHA_CUNG_CAP_ID != null)
                    {
                        var nhaCungCapNewBSO = new NhaCungCapNewBusiness(context);
                        var nhaCungCap = nhaCungCapNewBSO.GetByNhaCungCapID(gdvt.NHA_CUNG_CAP_ID.Value);
                        gdvt.NHA_CUNG_CAP = nhaCungCap;
                    }
                    if (gdvt.NGUON_CUNG_CAP_ID != null)
                    {
                        var nhaCungCapVatTuBSO = new NhaCungCapVatTuBusiness(context);
                        var nguonCungCap = nhaCungCapVatTuBSO.GetNguonCungCapById(gdvt.NGUON_CUNG_CAP_ID.Value);
                        gdvt.NGUON_CUNG_CAP = nguonCungCap;
                    }

                    // The connection stays open during the helper lookups and is closed only here
                    // or in the catch.
                    connection.Close();
                    return gdvt;
                }
                catch
                {
                    connection.Close();
                }
                return null;
            }
        }


        /// <summary>
        /// lấy thông tin kho
        /// </summary>
        /// <param name="khoId"></param>
        /// <returns></returns>
        public KhoElasticBO GetKhoByKhoId(int? khoId)
        {
            // Loads one kho row and attaches XA, HUYEN and TINH when their ids are set. Any
            // exception, including a missing row, returns null.
            using (IDbConnection connection = GetDbConnection())
            {
                try
                {
                    connection.Open();
                    var sql = @"
                            select
                                kho_id,
                                ma_kho,
                                ten_kho,
                                dia_diem,
                                co_so_quan_ly,
                                xa_id,
                                huyen_id,
                                tinh_id,
                                loai_kho,
                                nguoi_tao,
                                ngay_tao,
                                nguoi_sua,
                                ngay_sua,
                                is_active,
                                ngay_khoa_so,
                                gio_khoa_so
                            from
                                kho
                            where
                                kho_id = :khoId
                            ";
                    var param = new DynamicParameters();
                    param.Add("khoid", khoId);

                    var kho = connection.Query<KhoElasticBO>(sql, param).FirstOrDefault();

                    if (kho.XA_ID != null)
                    {
                        var xaBSO = new XaBusiness(context);
                        var xa = xaBSO.GetXaById(kho.XA_ID);
                        kho.XA = xa;
                    }
                    if (kho.HUYEN_ID != null)
                    {
                        var huyenBSO = new HuyenBusiness(context);
                        var huyen = huyenBSO.GetHuyenById(kho.HUYEN_ID);
                        kho.HUYEN = huyen;
                    }
                    if (kho.TINH_ID != null)
                    {
                        var tinhBSO = new TinhBusiness(context);
                        var tinh = tinhBSO.GetTinhById(kho.TINH_ID);
                        kho.TINH = tinh;

                    }
                    connection.Close();
                    return kho;
                }
                catch
                {
                    connection.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// lấy thông tin giao dịch
        /// </summary>
        /// <param name="giaoDichId"></param>
        /// <param name="actionType"></param>
        /// <returns></returns>
        public GiaoDichElasticBO GetGiaoDichById(decimal giaoDichId, int actionType)
        {
            // Builds the full document for one GIAO_DICH: its own columns, each GIAO_DICH_VAT_TU
            // item, the supplier and both kho records. Any exception returns null.
            using (IDbConnection connection = GetDbConnection())
            {
                try
                {
                    connection.Open();
                    // kho_xuat and kho_nhap are aliased with an _id suffix so they map onto the id
                    // properties, leaving KHO_XUAT and KHO_NHAP for the loaded objects.
                    var sql = @"
                            select
                                giao_dich_id,
                                loai_giao_dich,
                                ma_giao_dich,
                                ngay_giao_dich,
                                nguoi_xuat,
                                nguoi_nhap,
                                kho_xuat as kho_xuat_id,
                                kho_nhap as kho_nhap_id,
                                nguon_giao_dich_id,
                                nha_cung_cap_id,
                                trang_thai_giao_dich_id,
                                ghi_chu,
                                nguoi_tao,
                                nguoi_sua,
                                ngay_sua,
                                is_active,
                                can_bo_nhap,
                                can_bo_xuat,
                                ma_giao_dich_en
                            from
                                giao_dich
                            where
                                giao_dich_id = :giaoDichId
                            ";
                    var param = new DynamicParameters();
                    param.Add("giaoDichId", giaoDichId);

                    var giaoDich = connection.Query<GiaoDichElasticBO>(sql, param).FirstOrDefault();
                    // type and ACTION_TYPE are stored on the object so BuildBulkGiaoDichData can
                    // choose the bulk operation and both values travel into the indexed document.
                    giaoDich.type = "giao_dich";
                    giaoDich.ACTION_TYPE = actionType;
                    var dsGiaoDichVatTu = new List<GiaoDichVatTuBO>();
                    var giaoDichVatTuBSO = new GiaoDichVatTuBusiness(context);
                    // Each item id is loaded through GetGiaoDichVatTuById, which opens its own
                    // connection, so a transaction with five items adds five separate lookups. An
                    // item whose lookup fails is added as a null entry.
                    var listGiaoDichVatTuId = giaoDichVatTuBSO.GetListGiaoDichVatTuIdByGiaoDichId(giaoDichId);
                    foreach (var giaoDichVatTuId in listGiaoDichVatTuId)
                    {
                        var gdvt = GetGiaoDichVatTuById(giaoDichVatTuId);
                        dsGiaoDichVatTu.Add(gdvt);
                    }

                    giaoDich.DANH_SACH_GIAO_DICH_VAT_TU = dsGiaoDichVatTu;
                    if (giaoDich.NHA_CUNG_CAP_ID != null)
                    {
                        var nhaCungCapNewBSO = new NhaCungCapNewBusiness(context);
                        var nhaCungCap = nhaCungCapNewBSO.GetByNhaCungCapID(giaoDich.NHA_CUNG_CAP_ID.Value);
                        giaoDich.NHA_CUNG_CAP = nhaCungCap;
                    }
                    // GetKhoByKhoId returns null on failure, so a missing kho leaves KHO_XUAT or
                    // KHO_NHAP null instead of aborting the transaction.
                    if (giaoDich.KHO_XUAT_ID != null)
                    {
                        var khox = this.GetKhoByKhoId(giaoDich.KHO_XUAT_ID);
                        giaoDich.KHO_XUAT = khox;
                    }
                    if (giaoDich.KHO_NHAP_ID != null)
                    {
                        var khon = this.GetKhoByKhoId(giaoDich.KHO_NHAP_ID);
                        giaoDich.KHO_NHAP = khon;
                    }

                    connection.Close();
                    return giaoDich;
                }
                catch
                {
                    connection.Close();
                }
                return null;
            }
        }
        #endregion
        /// <summary>
        /// build du lieu bulk giao dich
        /// </summary>
        /// <param name="dsGiaoDich"></param>
        /// <returns></returns>
        public object[] BuildBulkGiaoDichData(List<GiaoDichElasticBO> dsGiaoDich)
        {
            // The index name is fixed here, unlike the history builders, which read theirs from
            // configuration.
            string index = "tc_gd";
            var body = new List<object>();

            foreach (var item in dsGiaoDich)
            {
                // Action types 1 and 2 are both written as index operations carrying the whole
                // object, which replaces any stored document with the same GIAO_DICH_ID.
                if (item.ACTION_TYPE == 1 || item.ACTION_TYPE == 2)
                {
                    // doc_as_upsert chỗ này không cần dùng, vì nếu không tồn tại sẽ insert giao dịch, nếu tồn tại sẽ update
                    body.Add(new { index = new { _index = index, _type = "giao_dich", _id = item.GIAO_DICH_ID } });
                    body.Add(item);
                }
                else if (item.ACTION_TYPE == 3)
                {
                    // A delete takes no source line, so it adds only one element, and any other
                    // ACTION_TYPE adds nothing. For example, action types 1, 3 and 5 give three
                    // elements.
                    body.Add(new { delete = new { _index = index, _type = "giao_dich", _id = item.GIAO_DICH_ID } });
                }
            }
            return body.ToArray();
        }
    }
}

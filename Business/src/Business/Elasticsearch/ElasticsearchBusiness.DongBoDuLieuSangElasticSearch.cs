/*
 * Moves changes to person records from the database into Elasticsearch. It reads a change log
 * between two sync times and sends the changes as one bulk request. There are two parallel paths:
 * one over doi_tuong_elasticsearch_sync and doi_tuong_2 with the ELASTIC_SEARCH_SYNC_TIME
 * parameter, and one over DOI_TUONG_ES_CV_SYNC and doi_tuong_2_covid with
 * ELASTIC_CV_SEARCH_SYNC_TIME. A window runs from the stored last-sync time, exclusive, to a
 * cut-off taken from the database clock, inclusive, and each change row becomes an index, update
 * or delete action keyed by person id. The helpers that store the new cut-off and delete
 * change-log rows up to it act on the same shared tables, so they belong after a successful push
 * of that window, or its changes are lost. Each helper opens its own connection, so the steps do
 * not form one transaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using Elasticsearch.Net;
using Newtonsoft.Json.Linq;

namespace Business.Business.Elasticsearch
{
    public partial class ElasticsearchBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Returns one object per change-log row whose action_time falls after lastSync and at or
        /// before timeSync. Each row is joined to its person row and to the lookup tables that
        /// supply display names for the person's location ids, registered-location ids and
        /// dan_toc_id.
        /// </summary>
        private async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoi(DateTime? lastSync, DateTime timeSync)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // Every join is LEFT, so a log row still comes back when its person row is gone.
                // In that case the person columns map as null or default, while action_type and
                // doi_tuong_id still come from the log. The query has no ORDER BY, so several log
                // rows for one person arrive in whatever order the database chooses, and that
                // order carries into the bulk body.
                var sql = @"SELECT
                                    des.action_type,
                                    des.doi_tuong_id,
                                    d.cmt_bo,
                                    d.cmt_me,
                                    d.cmt_nguoi_bao_ho,
                                    d.co_so_id,
                                    d.dan_toc_id,
                                    d.dia_chi,
                                    d.dia_chi_dang_ky,
                                    d.dien_thoai_bo,
                                    d.dien_thoai_me,
                                    d.dien_thoai_nguoi_bao_ho,
                                    d.doi_tuong_2_id,
                                    d.du_mui_bai_liet,
                                    d.ghi_chu,
                                    d.gioi_tinh,
                                    d.ho_ten,
                                    d.ho_ten_en,
                                    d.huyen_dang_ky_id,
                                    d.huyen_id,
                                    d.is_active,
                                    d.ma_dinh_danh,
                                    d.ma_doi_tuong,
                                    d.nam_sinh_bo,
                                    d.nam_sinh_me,
                                    d.nam_sinh_nguoi_bao_ho,
                                    d.ngay_du_mui_bai_liet,
                                    d.ngay_sinh,
                                    d.ngay_sua,
                                    d.ngay_tao,
                                    d.ngay_tiem_chung_day_du,
                                    d.ngung_theo_doi,
                                    d.nguoi_cham_soc,
                                    d.nguoi_sua,
                                    d.nguoi_tao,
                                    d.nguon_sua,
                                    d.nguon_tao,
                                    d.pid,
                                    d.so_dien_thoai,
                                    d.so_mui_uvss_me_tiem,
                                    d.so_mui_uv_da_tiem,
                                    d.ten_bo,
                                    d.ten_bo_en,
                                    d.ten_me,
                                    d.ten_me_en,
                                    d.ten_nguoi_bao_ho,
                                    d.ten_nguoi_bao_ho_en,
                                    d.thon_ap_dang_ky_id,
                                    d.thon_ap_id,
                                    d.tiem_chung_day_du,
                                    d.tinh_dang_ky_id,
                                    d.tinh_id,
                                    d.ton_giao_id,
                                    d.tre_duoc_bao_ve_uvss,
                                    d.xa_dang_ky_id,
                                    d.xa_id,
                                    v.vung_mien_id,
                                    vdk.vung_mien_id    AS vung_mien_dang_ky_id,
                                    x.tenxa             AS ten_xa,
                                    h.tenhuyen          AS ten_huyen,
                                    t.tentinh           AS ten_tinh,
                                    v.ten_vung_mien,
                                    xdk.tenxa           AS ten_xa_dang_ky,
                                    hdk.tenhuyen        AS ten_huyen_dang_ky,
                                    tdk.tentinh         AS ten_tinh_dang_ky,
                                    vdk.ten_vung_mien   AS ten_vung_mien_dang_ky,
                                    ta.ten_thon_ap,
                                    tadk.ten_thon_ap    AS ten_thon_ap_dang_ky,
                                    dt.ten_dan_toc      AS TEN_DAN_TOC
                                FROM
                                    doi_tuong_elasticsearch_sync des
                                    LEFT JOIN doi_tuong_2 d ON des.doi_tuong_id = d.doi_tuong_2_id
                                    LEFT JOIN xa x ON d.xa_id = x.xa_id
                                    LEFT JOIN huyen h ON d.huyen_id = h.huyen_id
                                    LEFT JOIN tinh t ON d.tinh_id = t.tinh_id
                                    LEFT JOIN vung_mien v ON t.vung_mien = v.vung_mien_id
                                    LEFT JOIN xa xdk ON d.xa_dang_ky_id = xdk.xa_id
                                    LEFT JOIN huyen hdk ON d.huyen_dang_ky_id = hdk.huyen_id
                                    LEFT JOIN tinh tdk ON d.tinh_dang_ky_id = tdk.tinh_id
                                    LEFT JOIN vung_mien vdk ON tdk.vung_mien = vdk.vung_mien_id
                                    LEFT JOIN thon_ap ta ON d.thon_ap_id = ta.thon_ap_id
                                    LEFT JOIN thon_ap tadk ON d.thon_ap_dang_ky_id = tadk.thon_ap_id
                                    LEFT JOIN dan_toc dt ON d.dan_toc_id = dt.dan_toc_id
                                WHERE
                                    des.action_time > TO_DATE(:startTime,'dd/mm/yyyy hh24:mi:ss')
                                    AND des.action_time <= TO_DATE(:endTime,'dd/mm/yyyy hh24:mi:ss')";

                // With no stored last-sync time, the lower bound becomes DateTime.MinValue in the
                // same day/month/year pattern, so the first run reads the whole log up to
                // timeSync. Both bounds are compared at whole seconds through TO_DATE. Because the
                // lower bound is exclusive and the upper inclusive, one run's timeSync can serve
                // as the next run's lastSync without reading a row twice or skipping one.
                var dsDoiTuong = await connection.QueryAsync<DoiTuongBO>(sql,
                    new
                    {
                        startTime = lastSync == null ? DateTime.MinValue.ToString("dd/MM/yyyy HH:mm:ss") : lastSync.Value.ToString("dd/MM/yyyy HH:mm:ss"),
                        endTime = timeSync.ToString("dd/MM/yyyy HH:mm:ss")
                    });

                if (dsDoiTuong != null)
                {
                    foreach (var doiTuong in dsDoiTuong)
                    {
                        // LICH_SU_MANG_THAI rows are fetched with one extra query per change row
                        // on the connection already open, keyed by DOI_TUONG_2_ID from the joined
                        // person row. A window of 500 changes therefore costs 501 queries. Every
                        // LICH_SU_MANG_THAI row for that id is loaded, not only those changed in
                        // the window.
                        var sql1 = @"SELECT * FROM LICH_SU_MANG_THAI WHERE DOI_TUONG_ID = :doiTuongId";
                        var dslichSuMT = await connection.QueryAsync<LichSuMangThaiBO>(sql1, new { doiTuongId = doiTuong.DOI_TUONG_2_ID });
                        doiTuong.LICH_SU_MANG_THAI = dslichSuMT.ToList();
                    }
                }
                connection.Close();
                // Dapper buffers QueryAsync results into a List by default, so AsList hands back
                // the same objects whose LICH_SU_MANG_THAI lists were filled in the loop above.
                return dsDoiTuong.AsList();
            }
        }
        /// <summary>
        /// Same window query and per-row LICH_SU_MANG_THAI load as GetDsDoiTuongThayDoi, but it
        /// reads the DOI_TUONG_ES_CV_SYNC log joined to doi_tuong_2_covid and adds seven person
        /// columns. LICH_SU_MANG_THAI is still read from the shared table by DOI_TUONG_2_ID.
        /// </summary>
        private async Task<List<DoiTuongCovidBO>> CovidGetDsDoiTuongThayDoi(DateTime? lastSync, DateTime timeSync)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sql = @"SELECT
                                    des.action_type,
                                    des.doi_tuong_id,
                                    d.cmt_bo,
                                    d.cmt_me,
                                    d.cmt_nguoi_bao_ho,
                                    d.co_so_id,
                                    d.dan_toc_id,
                                    d.dia_chi,
                                    d.dia_chi_dang_ky,
                                    d.dien_thoai_bo,
                                    d.dien_thoai_me,
                                    d.dien_thoai_nguoi_bao_ho,
                                    d.doi_tuong_2_id,
                                    d.du_mui_bai_liet,
                                    d.ghi_chu,
                                    d.gioi_tinh,
                                    d.ho_ten,
                                    d.ho_ten_en,
                                    d.huyen_dang_ky_id,
                                    d.huyen_id,
                                    d.is_active,
                                    d.ma_dinh_danh,
                                    d.ma_doi_tuong,
                                    d.nam_sinh_bo,
                                    d.nam_sinh_me,
                                    d.nam_sinh_nguoi_bao_ho,
                                    d.ngay_du_mui_bai_liet,
                                    d.ngay_sinh,
                                    d.ngay_sua,
                                    d.ngay_tao,
                                    d.ngay_tiem_chung_day_du,
                                    d.ngung_theo_doi,
                                    d.nguoi_cham_soc,
                                    d.nguoi_sua,
                                    d.nguoi_tao,
                                    d.nguon_sua,
                                    d.nguon_tao,
                                    d.pid,
                                    d.so_dien_thoai,
                                    d.so_mui_uvss_me_tiem,
                                    d.so_mui_uv_da_tiem,
                                    d.ten_bo,
                                    d.ten_bo_en,
                                    d.ten_me,
                                    d.ten_me_en,
                                    d.ten_nguoi_bao_ho,
                                    d.ten_nguoi_bao_ho_en,
                                    d.thon_ap_dang_ky_id,
                                    d.thon_ap_id,
                                    d.tiem_chung_day_du,
                                    d.tinh_dang_ky_id,
                                    d.tinh_id,
                                    d.ton_giao_id,
                                    d.tre_duoc_bao_ve_uvss,
                                    d.xa_dang_ky_id,
                                    d.xa_id,
                                    v.vung_mien_id,
                                    vdk.vung_mien_id    AS vung_mien_dang_ky_id,
                                    x.tenxa             AS ten_xa,
                                    h.tenhuyen          AS ten_huyen,
                                    t.tentinh           AS ten_tinh,
                                    v.ten_vung_mien,
                                    xdk.tenxa           AS ten_xa_dang_ky,
                                    hdk.tenhuyen        AS ten_huyen_dang_ky,
                                    tdk.tentinh         AS ten_tinh_dang_ky,
                                    vdk.ten_vung_mien   AS ten_vung_mien_dang_ky,
                                    ta.ten_thon_ap,
                                    tadk.ten_thon_ap    AS ten_thon_ap_dang_ky,
                                    dt.ten_dan_toc      AS TEN_DAN_TOC,    
                                    d.dt_t_covid,
                                    d.du_mui_covid,
                                    d.ngay_du_mui_covid,
                                    d.the_bhyt,
                                    d.hssk_id,
                                    d.ma_dd_yte,
                                    d.ma_coso_duyet

                                FROM
                                    DOI_TUONG_ES_CV_SYNC des
                                    LEFT JOIN doi_tuong_2_covid d ON des.doi_tuong_id = d.doi_tuong_2_id
                                    LEFT JOIN xa x ON d.xa_id = x.xa_id
                                    LEFT JOIN huyen h ON d.huyen_id = h.huyen_id
                                    LEFT JOIN tinh t ON d.tinh_id = t.tinh_id
                                    LEFT JOIN vung_mien v ON t.vung_mien = v.vung_mien_id
                                    LEFT JOIN xa xdk ON d.xa_dang_ky_id = xdk.xa_id
                                    LEFT JOIN huyen hdk ON d.huyen_dang_ky_id = hdk.huyen_id
                                    LEFT JOIN tinh tdk ON d.tinh_dang_ky_id = tdk.tinh_id
                                    LEFT JOIN vung_mien vdk ON tdk.vung_mien = vdk.vung_mien_id
                                    LEFT JOIN thon_ap ta ON d.thon_ap_id = ta.thon_ap_id
                                    LEFT JOIN thon_ap tadk ON d.thon_ap_dang_ky_id = tadk.thon_ap_id
                                    LEFT JOIN dan_toc dt ON d.dan_toc_id = dt.dan_toc_id
                                WHERE
                                    des.action_time > TO_DATE(:startTime,'dd/mm/yyyy hh24:mi:ss')
                                    AND des.action_time <= TO_DATE(:endTime,'dd/mm/yyyy hh24:mi:ss')";

                // The bounds are formatted exactly as in the non-covid reader, so a null lastSync
                // again means reading the log from the earliest possible time.
                var dsDoiTuong = await connection.QueryAsync<DoiTuongCovidBO>(sql,
                    new
                    {
                        startTime = lastSync == null ? DateTime.MinValue.ToString("dd/MM/yyyy HH:mm:ss") : lastSync.Value.ToString("dd/MM/yyyy HH:mm:ss"),
                        endTime = timeSync.ToString("dd/MM/yyyy HH:mm:ss")
                    });

                if (dsDoiTuong != null)
                {
                    foreach (var doiTuong in dsDoiTuong)
                    {
                        var sql1 = @"SELECT * FROM LICH_SU_MANG_THAI WHERE DOI_TUONG_ID = :doiTuongId";
                        var dslichSuMT = await connection.QueryAsync<LichSuMangThaiBO>(sql1, new { doiTuongId = doiTuong.DOI_TUONG_2_ID });
                        doiTuong.LICH_SU_MANG_THAI = dslichSuMT.ToList();
                    }
                }
                connection.Close();
                return dsDoiTuong.AsList();
            }
        }

        /// <summary>
        /// Reads a stored sync time by parameter name, converting the stored text in SQL with the
        /// same pattern the writers use. QueryFirstOrDefault yields null when no row has that name,
        /// and callers pass that on as lastSync to mean a full read. UpdateLastSync writes under
        /// ELASTIC_SEARCH_SYNC_TIME, so the caller must pass that name to read back what this path
        /// stored.
        /// </summary>
        private DateTime? GetLastSync(string systemParameterName)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // A VALUE that does not match the day/month/year pattern makes TO_DATE raise a
                // database error instead of returning null.
                var sql = @"SELECT TO_DATE(VALUE, 'dd/mm/yyyy hh24:mi:ss') FROM SYSTEM_PARAMETER WHERE NAME = :Name";
                var lastSync = connection.QueryFirstOrDefault<DateTime?>(sql, new { Name = systemParameterName });
                connection.Close();
                return lastSync;
            }
        }

        /// <summary>
        /// The database's clock, so a sync window does not depend on this machine's time.
        /// </summary>
        private async Task<DateTime> GetSysDate()
        {
            using (var connection = GetDbConnection())
            {
                // The connection is not opened here. Dapper opens a closed connection for the
                // query and closes it afterwards, and the using block disposes it.
                return await connection.QueryFirstAsync<DateTime>("SELECT SYSDATE FROM DUAL");
            }
        }

        /// <summary>
        /// Both sync paths take their cut-off from the same database clock, so their windows are
        /// measured on one timeline.
        /// </summary>
        private Task<DateTime> CovidGetSysDate()
        {
            return GetSysDate();
        }

        /// <summary>
        /// Identical to GetLastSync. Its matching writer is CovidUpdateLastSync, which stores under
        /// ELASTIC_CV_SEARCH_SYNC_TIME, so that is the name to pass here for the covid path.
        /// </summary>
        private DateTime? CovidGetLastSync(string systemParameterName)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sql = @"SELECT TO_DATE(VALUE, 'dd/mm/yyyy hh24:mi:ss') FROM SYSTEM_PARAMETER WHERE NAME = :Name";
                var lastSync = connection.QueryFirstOrDefault<DateTime?>(sql, new { Name = systemParameterName });
                connection.Close();
                return lastSync;
            }
        }
        /// <summary>
        /// Stores timeSync as the next window's lower bound, in the text pattern GetLastSync
        /// parses. It only updates an existing row. If no SYSTEM_PARAMETER row has this name, zero
        /// rows change, no error is raised, and GetLastSync keeps returning null, so every run
        /// reads the log from the start.
        /// </summary>
        private void UpdateLastSync(DateTime timeSync)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sql = @"UPDATE SYSTEM_PARAMETER SET VALUE = :Value WHERE NAME = :Name";
                connection.Execute(sql, new { Value = timeSync.ToString("dd/MM/yyyy HH:mm:ss"), Name = "ELASTIC_SEARCH_SYNC_TIME" });
                connection.Close();
            }
        }

        /// <summary>
        /// Same as UpdateLastSync but for the covid path's parameter name. The same rule about a
        /// missing SYSTEM_PARAMETER row applies.
        /// </summary>
        private void CovidUpdateLastSync(DateTime timeSync)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sql = @"UPDATE SYSTEM_PARAMETER SET VALUE = :Value WHERE NAME = :Name";
                connection.Execute(sql, new { Value = timeSync.ToString("dd/MM/yyyy HH:mm:ss"), Name = "ELASTIC_CV_SEARCH_SYNC_TIME" });
                connection.Close();
            }
        }

        /// <summary>
        /// Removes change-log rows up to timeSync. There is no lower bound, so rows older than the
        /// current window, including any left by an earlier run, are removed too.
        /// GetDsDoiTuongThayDoi reads only this table, so a change deleted before it was indexed is
        /// never picked up by a later window.
        /// </summary>
        private void DeleteElasticSync(DateTime timeSync)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // The cut-off is compared at whole seconds, the same way as the inclusive upper
                // bound of the read. With the same timeSync, every row the window read is deleted
                // here.
                var sql = @"DELETE FROM doi_tuong_elasticsearch_sync WHERE action_time <= to_date(:timeSync, 'dd/mm/yyyy hh24:mi:ss')";
                connection.Execute(sql, new { timeSync = timeSync.ToString("dd/MM/yyyy HH:mm:ss") });
                connection.Close();
            }
        }

        /// <summary>
        /// Covid counterpart of DeleteElasticSync over DOI_TUONG_ES_CV_SYNC, with the same
        /// unbounded lower end and the same ordering rule relative to the bulk push.
        /// </summary>
        private void CovidDeleteElasticSync(DateTime timeSync)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sql = @"DELETE FROM DOI_TUONG_ES_CV_SYNC WHERE action_time <= to_date(:timeSync, 'dd/mm/yyyy hh24:mi:ss')";
                connection.Execute(sql, new { timeSync = timeSync.ToString("dd/MM/yyyy HH:mm:ss") });
                connection.Close();
            }
        }

        /// <summary>
        /// Deletes elastic_sync rows by id range rather than by which rows were sent. For example,
        /// with lastDoiTuongId 1000 and size 500 it removes ids above 1000 up to and including
        /// 1500. The named parameter minDoiTuongId is bound once and used in both bounds.
        /// </summary>
        private async Task XoaDuLieuDaDongBoThanhCong(decimal lastDoiTuongId, int size)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                var sql = @"DELETE FROM elastic_sync WHERE id > :minDoiTuongId and id <= :minDoiTuongId + :pageSize";
                await connection.ExecuteAsync(sql, new { minDoiTuongId = lastDoiTuongId, pageSize = size });
                connection.Close();
            }
        }

        /// <summary>
        /// Builds a fresh client from the configured server URI and account on every call. The URI
        /// must be present and absolute, or the Uri constructor throws before any request is made.
        /// </summary>
        public async Task DongBoDuLieuSangElasticSearch(List<DoiTuongBO> dsDoiTuong)
        {
            var settings = new ConnectionConfiguration(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]))
                                    .BasicAuthentication(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_USERNAME], ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_PASSWORD]);

            var lowLevelClient = new ElasticLowLevelClient(settings);

            // The bulk body is a flat sequence: each index or update action object is followed by
            // its source object, while delete actions stand alone.
            object[] bulkData = BuildBulkData(dsDoiTuong);

            if (bulkData.Length == 0)
            {
                return;
            }
            // PostData.MultiJson writes each object as one JSON line, the newline-delimited form
            // the bulk endpoint reads. No index is given in the request path, so every action must
            // carry its own _index.
            var response = await lowLevelClient.BulkAsync<StringResponse>(PostData.MultiJson(bulkData));
            KiemTraKetQuaBulk(response);
        }

        /// <summary>
        /// Covid twin of DongBoDuLieuSangElasticSearch. It uses the same client set-up from
        /// configuration and the same early return on an empty body, builds its actions with
        /// CovidBuildBulkData, and checks the bulk result inline.
        /// </summary>
        public async Task CovidDongBoDuLieuSangElasticSearch(List<DoiTuongCovidBO> dsDoiTuong)
        {
            var settings = new ConnectionConfiguration(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]))
                                    .BasicAuthentication(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_USERNAME], ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_PASSWORD]);

            var lowLevelClient = new ElasticLowLevelClient(settings);

            object[] bulkData = CovidBuildBulkData(dsDoiTuong);

            if (bulkData.Length == 0)
            {
                return;
            }
            // The call throws when the response reports failure, or when the body flags errors and
            // at least one item carries an error. Each item has one property named after its
            // action, which First() selects. For example, [{"create":{"status":409,"error":{}}}]
            // passes the check, while [{"index":{"status":400,"error":{}}}] throws with the whole
            // body in the message.
            var response = await lowLevelClient.BulkAsync<StringResponse>(PostData.MultiJson(bulkData));
            // A create whose document is already in the index (409) counts as done: the per-person
            // sync after a save pushes it before the scheduled run sends the same create.
            if (!response.Success || (response.Body != null && response.Body.Contains("\"errors\":true")
                && JObject.Parse(response.Body)["items"].Children<JObject>().Select(i => i.Properties().First())
                    .Any(a => a.Value["error"] != null && !(a.Name == "create" && (int?)a.Value["status"] == 409))))
            {
                throw new InvalidOperationException("Elasticsearch bulk request failed: " + response.Body);
            }
        }

        /// <summary>
        /// Turns each change row into bulk actions against the configured default index, keyed by
        /// person id and kept in list order. A row whose ACTION_TYPE is any value other than the
        /// three handled adds nothing to the body.
        /// </summary>
        private object[] BuildBulkData(List<DoiTuongBO> dsDoiTuong)
        {
            // The default-index setting must exist. A missing key yields null from AppSettings,
            // and the ToString call on it throws.
            string index = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            List<object> dataInsertOrUpdate = new List<object>();

            foreach (DoiTuongBO doiTuong in dsDoiTuong)
            {
                //1. Insert
                //2. Update
                //3. Delete
                if (doiTuong.ACTION_TYPE == 1)
                {
                    // An index action sends the whole object as the document. This creates the
                    // document, or replaces every field of an existing one with the same id,
                    // including the LICH_SU_MANG_THAI list.
                    dataInsertOrUpdate.Add(new { index = new { _index = index, _type = "doi_tuong_2", _id = doiTuong.DOI_TUONG_2_ID.ToString() } });
                    dataInsertOrUpdate.Add(doiTuong);
                }
                else if (doiTuong.ACTION_TYPE == 2)
                {
                    // An update action merges only the fields in doc into the stored document, and
                    // fields not listed keep their indexed values. No upsert is sent, so an update
                    // for an id not yet in the index comes back as an item error in the bulk
                    // response.
                    dataInsertOrUpdate.Add(new { update = new { _index = index, _type = "doi_tuong_2", _id = doiTuong.DOI_TUONG_2_ID.ToString() } });

                    // The doc is built field by field. A column added to the query reaches the
                    // index on update only if it is also added here, whereas on insert the whole
                    // object is sent.
                    dataInsertOrUpdate.Add(new
                    {
                        doc = new
                        {
                            DOI_TUONG_2_ID = doiTuong.DOI_TUONG_2_ID,
                            NGUOI_CHAM_SOC = doiTuong.NGUOI_CHAM_SOC,
                            NGUNG_THEO_DOI = doiTuong.NGUNG_THEO_DOI,
                            TINH_DANG_KY_ID = doiTuong.TINH_DANG_KY_ID,
                            HUYEN_DANG_KY_ID = doiTuong.HUYEN_DANG_KY_ID,
                            XA_DANG_KY_ID = doiTuong.XA_DANG_KY_ID,
                            IS_ACTIVE = doiTuong.IS_ACTIVE,
                            TIEM_CHUNG_DAY_DU = doiTuong.TIEM_CHUNG_DAY_DU,
                            NGAY_TIEM_CHUNG_DAY_DU = doiTuong.NGAY_TIEM_CHUNG_DAY_DU,
                            SO_MUI_UVSS_ME_TIEM = doiTuong.SO_MUI_UVSS_ME_TIEM,
                            TRE_DUOC_BAO_VE_UVSS = doiTuong.TRE_DUOC_BAO_VE_UVSS,
                            HO_TEN_EN = doiTuong.HO_TEN_EN,
                            NGUOI_SUA = doiTuong.NGUOI_SUA,
                            NAM_SINH_ME = doiTuong.NAM_SINH_ME,
                            NAM_SINH_NGUOI_BAO_HO = doiTuong.NAM_SINH_NGUOI_BAO_HO,
                            TEN_ME_EN = doiTuong.TEN_ME_EN,
                            TEN_BO_EN = doiTuong.TEN_BO_EN,
                            TEN_NGUOI_BAO_HO_EN = doiTuong.TEN_NGUOI_BAO_HO_EN,
                            DIA_CHI_DANG_KY = doiTuong.DIA_CHI_DANG_KY,
                            THON_AP_DANG_KY_ID = doiTuong.THON_AP_DANG_KY_ID,
                            GHI_CHU = doiTuong.GHI_CHU,
                            PID = doiTuong.PID,
                            SO_MUI_UV_DA_TIEM = doiTuong.SO_MUI_UV_DA_TIEM,
                            NGUON_TAO = doiTuong.NGUON_TAO,
                            NGUON_SUA = doiTuong.NGUON_SUA,
                            NAM_SINH_BO = doiTuong.NAM_SINH_BO,
                            DU_MUI_BAI_LIET = doiTuong.DU_MUI_BAI_LIET,
                            NGUOI_TAO = doiTuong.NGUOI_TAO,
                            NGAY_TAO = doiTuong.NGAY_TAO,
                            MA_DOI_TUONG = doiTuong.MA_DOI_TUONG,
                            HO_TEN = doiTuong.HO_TEN,
                            NGAY_SINH = doiTuong.NGAY_SINH,
                            GIOI_TINH = doiTuong.GIOI_TINH,
                            DIA_CHI = doiTuong.DIA_CHI,
                            THON_AP_ID = doiTuong.THON_AP_ID,
                            XA_ID = doiTuong.XA_ID,
                            HUYEN_ID = doiTuong.HUYEN_ID,
                            TINH_ID = doiTuong.TINH_ID,
                            TEN_BO = doiTuong.TEN_BO,
                            NGAY_SUA = doiTuong.NGAY_SUA,
                            CMT_BO = doiTuong.CMT_BO,
                            TEN_ME = doiTuong.TEN_ME,
                            CMT_ME = doiTuong.CMT_ME,
                            DIEN_THOAI_ME = doiTuong.DIEN_THOAI_ME,
                            TEN_NGUOI_BAO_HO = doiTuong.TEN_NGUOI_BAO_HO,
                            CMT_NGUOI_BAO_HO = doiTuong.CMT_NGUOI_BAO_HO,
                            DIEN_THOAI_NGUOI_BAO_HO = doiTuong.DIEN_THOAI_NGUOI_BAO_HO,
                            CO_SO_ID = doiTuong.CO_SO_ID,
                            DAN_TOC_ID = doiTuong.DAN_TOC_ID,
                            TEN_DAN_TOC = doiTuong.TEN_DAN_TOC,
                            TON_GIAO_ID = doiTuong.TON_GIAO_ID,
                            SO_DIEN_THOAI = doiTuong.SO_DIEN_THOAI,
                            MA_DINH_DANH = doiTuong.MA_DINH_DANH,
                            DIEN_THOAI_BO = doiTuong.DIEN_THOAI_BO,
                            NGAY_DU_MUI_BAI_LIET = doiTuong.NGAY_DU_MUI_BAI_LIET,
                            VUNG_MIEN_ID = doiTuong.VUNG_MIEN_ID,
                            VUNG_MIEN_DANG_KY_ID = doiTuong.VUNG_MIEN_DANG_KY_ID,
                            TEN_THON_AP = doiTuong.TEN_THON_AP,
                            TEN_XA = doiTuong.TEN_XA,
                            TEN_HUYEN = doiTuong.TEN_HUYEN,
                            TEN_TINH = doiTuong.TEN_TINH,
                            TEN_VUNG_MIEN = doiTuong.TEN_VUNG_MIEN,
                            TEN_THON_AP_DANG_KY = doiTuong.TEN_THON_AP_DANG_KY,
                            TEN_XA_DANG_KY = doiTuong.TEN_XA_DANG_KY,
                            TEN_HUYEN_DANG_KY = doiTuong.TEN_HUYEN_DANG_KY,
                            TEN_TINH_DANG_KY = doiTuong.TEN_TINH_DANG_KY,
                            TEN_VUNG_MIEN_DANG_KY = doiTuong.TEN_VUNG_MIEN_DANG_KY,
                            ACTION_TYPE = doiTuong.ACTION_TYPE,
                            LICH_SU_MANG_THAI = doiTuong.LICH_SU_MANG_THAI,
                            NGAY_BVUVSS = doiTuong.NGAY_BVUVSS
                        }
                    });
                }
                //Delete
                else if (doiTuong.ACTION_TYPE == 3)
                {
                    // The delete is keyed by DOI_TUONG_ID from the change log rather than
                    // DOI_TUONG_2_ID. When the person row no longer exists, the LEFT JOIN leaves
                    // the person columns empty while the log's id is still set.
                    dataInsertOrUpdate.Add(new { delete = new { _index = index, _type = "doi_tuong_2", _id = doiTuong.DOI_TUONG_ID.ToString() } });
                }
            }
            // An empty input gives an empty array, for which the bulk call is skipped.
            return dataInsertOrUpdate.ToArray();
        }
    }
}

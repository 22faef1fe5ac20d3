/*
 * Reads records listed in sync tables from the database with Dapper and maps them into DoiTuongBO
 * or DoiTuongCovidBO objects, each carrying the row's action_type and the names of its commune,
 * district, province, region, hamlet and ethnic group resolved through lookup joins. Two methods
 * fetch one record by id, and the single-record fetches also attach its LICH_SU_MANG_THAI rows.
 * The other two return pages, one as an id range over elastic_sync and one as a row-number window
 * over changes in a time interval. Each method opens its own connection from GetDbConnection and
 * disposes it before returning, so no connection state is shared between calls.
 */
using Business.CommonBusiness.Elasticsearch;
using Dapper;
using Elasticsearch.Net;
using Nest;
using Nest.JsonNetSerializer;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business.Elasticsearch
{
    public partial class ElasticsearchBusiness : GenericBussiness<object>
    {
        #region sync elasticsearch

        /// <summary>
        /// Returns null when doi_tuong_elasticsearch_sync has no row for the id or that row has no
        /// matching doi_tuong_2 record, because the first query uses an inner join to doi_tuong_2.
        /// Otherwise it returns the mapped record with its LICH_SU_MANG_THAI list filled in.
        /// </summary>
        async Task<DoiTuongBO> GetDoiTuongDongBo(decimal doiTuongId)
        {
            // The using block disposes the connection even if a query throws; in that case the
            // explicit Close below is skipped and disposal releases the connection instead.
            using (var connection = GetDbConnection())
            {
                // Both queries run on this one open connection, one after the other, so it must be
                // opened before the first await.
                connection.Open();
                // Every lookup table is LEFT JOINed, so a record whose xa_id, huyen_id, tinh_id,
                // thon_ap_id or dan_toc_id is null or unmatched is still returned, with the
                // matching name column null. The region is reached through the province: vung_mien
                // joins on tinh.vung_mien, so a missing province also leaves vung_mien_id and
                // ten_vung_mien null. The same chain is repeated with the *_dang_ky_id columns
                // under the xdk/hdk/tdk/vdk/tadk aliases. Aliases such as ten_xa and
                // ten_huyen_dang_ky give the column names Dapper matches to properties.
                string query = @"SELECT
                                    des.action_type,
                                    d.ngay_bvuvss,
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
                                    d.the_bhyt,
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
                                    dt.TEN_DAN_TOC as TEN_DAN_TOC
                                FROM
                                    doi_tuong_elasticsearch_sync des
                                    JOIN doi_tuong_2 d ON des.doi_tuong_id = d.doi_tuong_2_id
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
                                WHERE des.doi_tuong_id = :doiTuongId";
                // Dapper binds the anonymous object's doiTuongId property to the :doiTuongId
                // placeholder by name. QueryFirstOrDefaultAsync yields null for a class type when
                // no row comes back. If the sync table holds more than one row for the id, only
                // the first row returned is used, and with no ORDER BY which row comes first is
                // not fixed.
                var result = await connection.QueryFirstOrDefaultAsync<DoiTuongBO>(query, new { doiTuongId = doiTuongId });
                // History is loaded only for a found record, so a null result skips the second
                // query entirely.
                if (result != null)
                {
                    // Get lich su mang thai
                    string sql = "SELECT * FROM LICH_SU_MANG_THAI WHERE DOI_TUONG_ID = :doiTuongId";
                    // This filters LICH_SU_MANG_THAI by the same id that was used against the sync
                    // table. SELECT * relies on Dapper matching column names to LichSuMangThaiBO
                    // properties; columns without a matching property are ignored.
                    var lsMangThai = await connection.QueryAsync<LichSuMangThaiBO>(sql, new { doiTuongId = doiTuongId });
                    // ToList materialises the rows, so a found record always gets a non-null list,
                    // which is empty when no history rows exist.
                    result.LICH_SU_MANG_THAI = lsMangThai.ToList();
                }
                // Close returns the connection before the method returns; the using block then
                // disposes it.
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Same flow as GetDoiTuongDongBo, but the record comes from DOI_TUONG_ES_CV_SYNC joined to
        /// doi_tuong_2_covid and is mapped to DoiTuongCovidBO. It returns null when either table
        /// lacks the id, and otherwise the record with its LICH_SU_MANG_THAI rows attached.
        /// </summary>
        async Task<DoiTuongCovidBO> GetDoiTuongCovidDongBo(decimal doiTuongId)
        {
            using (var connection = GetDbConnection())
            {
                // The main query and the history query share this one open connection, so it is
                // opened once up front.
                connection.Open();
                // The lookup LEFT JOINs and name aliases are the same as in GetDoiTuongDongBo, so
                // missing places only null the name columns and never drop the record. On top of
                // those, this select adds the columns carried by doi_tuong_2_covid, such as
                // DT_T_COVID, DU_MUI_COVID, NGAY_DU_MUI_COVID, HSSK_ID, MA_DD_YTE, MA_COSO_DUYET,
                // NGHE_NGHIEP, NOI_CONG_TAC, NOI_QUAN_LY, EMAIL and QUOC_GIA_ID. The alias on each
                // of them repeats the column name, so Dapper maps them onto DoiTuongCovidBO
                // properties of the same name.
                string query = @"SELECT
                                    des.action_type,
                                    d.ngay_bvuvss,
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
                                    dt.TEN_DAN_TOC as TEN_DAN_TOC,
                                    d.DT_T_COVID DT_T_COVID,
                                    d.DU_MUI_COVID DU_MUI_COVID,
                                    d.NGAY_DU_MUI_COVID NGAY_DU_MUI_COVID,
                                    d.THE_BHYT THE_BHYT,
                                    d.HSSK_ID HSSK_ID,
                                    d.MA_DD_YTE MA_DD_YTE,
                                    d.MA_COSO_DUYET MA_COSO_DUYET,
                                    d.NGHE_NGHIEP,
                                    d.NOI_CONG_TAC,
                                    d.NOI_QUAN_LY,
                                    d.EMAIL,
                                    d.QUOC_GIA_ID
                                FROM
                                    DOI_TUONG_ES_CV_SYNC des
                                    JOIN doi_tuong_2_covid d ON des.doi_tuong_id = d.doi_tuong_2_id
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
                                WHERE des.doi_tuong_id = :doiTuongId";
                // This returns null when the sync table or doi_tuong_2_covid has no row for the
                // id. If DOI_TUONG_ES_CV_SYNC holds several rows for the id, the first one
                // returned wins.
                var result = await connection.QueryFirstOrDefaultAsync<DoiTuongCovidBO>(query, new { doiTuongId = doiTuongId });
                // The history lookup runs only when a covid record was found, and it reads the
                // same LICH_SU_MANG_THAI table as the non-covid method, keyed by the same id.
                if (result != null)
                {
                    // Get lich su mang thai
                    string sql = "SELECT * FROM LICH_SU_MANG_THAI WHERE DOI_TUONG_ID = :doiTuongId";
                    var lsMangThai = await connection.QueryAsync<LichSuMangThaiBO>(sql, new { doiTuongId = doiTuongId });
                    // The assigned list is never null for a found record; it is empty when there
                    // is no history.
                    result.LICH_SU_MANG_THAI = lsMangThai.ToList();
                }
                // The explicit close runs only on the success path; the using block still disposes
                // the connection if anything above throws.
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Pages through elastic_sync by id range rather than by row count. Each call covers ids in
        /// the half-open range (lastDoiTuongId, lastDoiTuongId + size], so a caller advances by
        /// passing lastDoiTuongId + size on the next call. For example, lastDoiTuongId 1000 and
        /// size 500 read ids 1001 to 1500, and the next call starts from 1500. Gaps in the ids mean
        /// a page can hold fewer than size rows, or none, while higher ids still exist. Records
        /// from this method get no LICH_SU_MANG_THAI list.
        /// </summary>
        async Task<List<DoiTuongBO>> GetDsDoiTuongDongBo(decimal lastDoiTuongId, int size)
        {
            using (var connection = GetDbConnection())
            {
                // Only one query runs here, but the connection is opened explicitly before it to
                // match the other methods.
                connection.Open();
                // elastic_sync is joined on its id column rather than doi_tuong_id, so the paging
                // bounds apply directly to doi_tuong_2_id values. The lookups are LEFT JOINs, so
                // records with missing places are kept with null names. The WHERE clause reuses
                // :minDoiTuongId in both bounds and adds :pageSize to the upper one. The result
                // set has no ORDER BY, so the order of records within a page is not fixed.
                string query = @"SELECT
                                    des.action_type,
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
                                    d.ngay_bvuvss,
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
                                    dt.ten_dan_toc as ten_dan_toc,
                                    d.the_bhyt as the_bhyt
                                FROM
                                    elastic_sync des
                                    JOIN doi_tuong_2 d ON des.id = d.doi_tuong_2_id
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
                                WHERE des.id > :minDoiTuongId and des.id <= :minDoiTuongId + :pageSize";
                // Dapper binds both minDoiTuongId placeholders to the same lastDoiTuongId value
                // and pageSize to size. The addition happens in SQL, so it cannot overflow the C#
                // int.
                var result = await connection.QueryAsync<DoiTuongBO>(query,
                    new { minDoiTuongId = lastDoiTuongId, pageSize = size });

                connection.Close();
                // AsList returns the buffered sequence as a List, and an empty range gives an
                // empty list rather than null.
                return result.AsList();
            }
        }

        /// <summary>
        /// Returns changes whose action_time lies in the half-open window (lastSync, timeSync],
        /// paged by a 1-based row number. Rows are numbered by action_time and then doi_tuong_id,
        /// and the window covers rn from through from + size - 1. For example, from 1 and size 100
        /// read rows 1 to 100, and the next page uses from 101. Passing from 0 would cover rn 0 to
        /// size - 1, which holds only size - 1 rows. The row numbering is recomputed on each call,
        /// so new sync rows inside the window can shift later pages.
        /// </summary>
        async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoi(DateTime? lastSync, DateTime timeSync, int from, int size)
        {
            using (var connection = GetDbConnection())
            {
                // The single paged query runs on this connection, which is opened before the query
                // is issued.
                connection.Open();
                // Unlike the other queries, the commune, district, province and region lookups
                // here, for both address sets, are inner joins. A change is returned only when all
                // of those ids are set and match a row; only hamlet and ethnic group stay LEFT
                // JOINs. One record can appear more than once when the sync table holds several
                // actions for it in the window, one row per action. The inner select exposes rn
                // and des.doi_tuong_id. Dapper fills them only if DoiTuongBO has matching
                // properties, and ignores them otherwise.
                string query = @"SELECT
                                     *
                                 FROM
                                     (
                                         SELECT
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
                                             dt.TEN_DAN_TOC       as TEN_DAN_TOC,
                                             ROW_NUMBER() OVER(
                                                 ORDER BY
                                                     des.action_time,des.doi_tuong_id
                                             ) AS rn
                                         FROM
                                             doi_tuong_elasticsearch_sync des
                                             JOIN doi_tuong_2 d ON des.doi_tuong_id = d.doi_tuong_2_id
                                             JOIN xa x ON d.xa_id = x.xa_id
                                             JOIN huyen h ON d.huyen_id = h.huyen_id
                                             JOIN tinh t ON d.tinh_id = t.tinh_id
                                             JOIN vung_mien v ON t.vung_mien = v.vung_mien_id
                                             JOIN xa xdk ON d.xa_dang_ky_id = xdk.xa_id
                                             JOIN huyen hdk ON d.huyen_dang_ky_id = hdk.huyen_id
                                             JOIN tinh tdk ON d.tinh_dang_ky_id = tdk.tinh_id
                                             JOIN vung_mien vdk ON tdk.vung_mien = vdk.vung_mien_id
                                             LEFT JOIN thon_ap ta ON d.thon_ap_id = ta.thon_ap_id
                                             LEFT JOIN thon_ap tadk ON d.thon_ap_dang_ky_id = tadk.thon_ap_id
                                             LEFT JOIN dan_toc dt ON d.dan_toc_id = dt.dan_toc_id
                                         WHERE
                                             des.action_time > TO_DATE(:startTime,'dd/mm/yyyy hh24:mi:ss')
                                             AND des.action_time <= TO_DATE(:endTime,'dd/mm/yyyy hh24:mi:ss')
                                     ) t
                                 WHERE
                                     rn >= :fromRn
                                     AND rn <= :toRn";

                // Both times are formatted to strings in C# and parsed back in SQL by TO_DATE. In
                // the .NET pattern MM is the month and mm the minutes, which lines up with mm and
                // mi in the database pattern. The string carries whole seconds only, so sub-second
                // parts of lastSync and timeSync are dropped before comparison. A null lastSync
                // falls back to DateTime.MinValue, which formats as 01/01/0001 00:00:00, so every
                // change up to timeSync falls inside the window. toRn is computed in C# as from +
                // size - 1; for example, from 201 and size 100 give 300. Passing a page's timeSync
                // as the next call's lastSync makes consecutive windows meet without overlapping.
                var result = await connection.QueryAsync<DoiTuongBO>(query,
                    new
                    {
                        startTime = lastSync?.ToString("dd/MM/yyyy HH:mm:ss") ?? DateTime.MinValue.ToString("dd/MM/yyyy HH:mm:ss"),
                        endTime = timeSync.ToString("dd/MM/yyyy HH:mm:ss"),
                        fromRn = from,
                        toRn = from + size - 1
                    });

                // The explicit Close is skipped if the query throws, and the using block then
                // disposes the connection instead.
                connection.Close();
                // This returns an empty list, not null, when the window or page holds no rows.
                return result.AsList();
            }
        }


        #endregion
    }
}

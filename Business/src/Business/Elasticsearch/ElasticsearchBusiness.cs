/*
 * Pushes subject and vaccination-history data from the relational database into Elasticsearch
 * through one low-level client built in the constructor. DongBo and CovidDongBo each run an
 * incremental cycle: read the current database time, read the stored last-sync marker, fetch the
 * subjects changed in that window, index them, clear the pending-sync rows and store the new
 * marker. DongBoTheoDoiTuong walks a subject id range in fixed-size batches or re-indexes one
 * subject. DongBoLichSuTiemTheoDoiTuong queries one subject's vaccination records directly with
 * Dapper, folds the per-antigen rows into one document per record and bulk-indexes them.
 */
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using Elasticsearch.Net;
using Model.TCMR;
using Nest;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Security;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;
using Nullable = System.Nullable;

namespace Business.Business.Elasticsearch
{
    public partial class ElasticsearchBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// The one client shared by every sync path in the class; it is created once per instance
        /// and is only read after that.
        /// </summary>
        private readonly ElasticLowLevelClient _lowLevelClient;
        /// <summary>
        /// Passes null to the generic base, so the Elasticsearch code here gets its connection
        /// through GetDbConnection and the client rather than through a base entity set.
        /// </summary>
        public ElasticsearchBusiness()
            : base(null)
        {
            // The server address comes from app settings. The name inferrer returns each property
            // name unchanged. The certificate callback accepts a server certificate only when the
            // SSL policy check reports no errors.
            ConnectionSettings settings = new ConnectionSettings(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]))
                .BasicAuthentication("elastic", "<ELASTICSEARCH_PASSWORD>")
                .DefaultFieldNameInferrer(x => x)
                .ServerCertificateValidationCallback((o, certificate, chain, errors) => errors == SslPolicyErrors.None);
            // The low-level client sends prebuilt JSON bodies, such as the bulk payload assembled
            // in DongBoLichSuTiemTheoDoiTuong.
            _lowLevelClient = new ElasticLowLevelClient(settings);
        }

        /// <summary>
        /// Incremental sync for regular subjects, keyed by the ELASTIC_SEARCH_SYNC_TIME marker; the
        /// steps must run in this order so the stored marker matches the window that was indexed.
        /// </summary>
        public async Task DongBo()
        {
            // The database clock is captured once, before fetching. The same value bounds the
            // fetch, the cleanup and the new marker, so the next run starts exactly where this one
            // stopped.
            DateTime timeSync = await GetSysDate();
            DateTime? lastSync = GetLastSync("ELASTIC_SEARCH_SYNC_TIME");
            List<DoiTuongBO> dsDoiTuong = await GetDsDoiTuongThayDoi(lastSync, timeSync);

            // With a null or empty change list nothing is sent to Elasticsearch and no
            // pending-sync rows are deleted.
            if (dsDoiTuong != null && dsDoiTuong.Count > 0)
            {
                await DongBoDuLieuSangElasticSearch(dsDoiTuong);
                // Runs only after the indexing call has returned. If indexing throws, the rows
                // stay in place and the marker below is not advanced.
                DeleteElasticSync(timeSync);
            }

            // Runs even when nothing changed, so an idle run still moves the marker forward to
            // timeSync.
            UpdateLastSync(timeSync);
        }

        /// <summary>
        /// Same cycle as DongBo, but for COVID subjects, with its own marker key
        /// ELASTIC_CV_SEARCH_SYNC_TIME and its own Covid-prefixed helpers, so the two syncs advance
        /// independently.
        /// </summary>
        public async Task CovidDongBo()
        {
            DateTime timeSync = await CovidGetSysDate();
            DateTime? lastSync = CovidGetLastSync("ELASTIC_CV_SEARCH_SYNC_TIME");
            List<DoiTuongCovidBO> dsDoiTuong = await CovidGetDsDoiTuongThayDoi(lastSync, timeSync);

            if (dsDoiTuong != null && dsDoiTuong.Count > 0)
            {
                await CovidDongBoDuLieuSangElasticSearch(dsDoiTuong);
                CovidDeleteElasticSync(timeSync);
            }

            // Like DongBo, the COVID marker advances even when the change list was empty.
            CovidUpdateLastSync(timeSync);
        }

        /// <summary>
        /// Walks subject ids from doiTuongIdMin upward in steps of size until the step start passes
        /// doiTuongIdMax. Example: min 0, max 1000, size 500 fetches batches starting at 0, 500 and
        /// 1000, then stops at 1500.
        /// </summary>
        public async Task DongBoTheoDoiTuong(decimal doiTuongIdMin, decimal doiTuongIdMax, int size)
        {
            decimal maxDoiTuongId = doiTuongIdMax;

            decimal lastDoiTuongId = doiTuongIdMin;

            // A do-while, so at least one batch is fetched even when doiTuongIdMin is already
            // above doiTuongIdMax.
            do
            {
                List<DoiTuongBO> dsDoiTuong = await GetDsDoiTuongDongBo(lastDoiTuongId, size);

                // An empty batch does not end the loop. A gap in the id range is skipped and the
                // walk goes on to the next step.
                if (dsDoiTuong.Count > 0)
                {
                    await DongBoDuLieuSangElasticSearch(dsDoiTuong);
                    // Deletes the batch's pending rows only after its documents were sent, using
                    // the same start id and size that selected the batch.
                    await XoaDuLieuDaDongBoThanhCong(lastDoiTuongId, size);
                }
                // The cursor advances by size whether or not the batch held any rows.
                lastDoiTuongId = lastDoiTuongId + size;

            } while (lastDoiTuongId <= maxDoiTuongId);
        }

        /// <summary>
        /// Re-indexes a single subject by wrapping it in a one-element list and reusing the batch
        /// indexing path.
        /// </summary>
        public async Task DongBoTheoDoiTuong(decimal doiTuongId)
        {
            
            DoiTuongBO dt = await GetDoiTuongDongBo(doiTuongId);

            await DongBoDuLieuSangElasticSearch(new List<DoiTuongBO>() { dt });
        }

        /// <summary>
        /// Indexes one subject's vaccination records into the configured history index, one
        /// document per record. A lichSuTiemId of null or 0 (the default) selects every record of
        /// the subject, because a lifted comparison with null is false.
        /// </summary>
        public async Task DongBoLichSuTiemTheoDoiTuong(decimal doiTuongId, decimal? lichSuTiemId = 0)
        {
            // The index name comes from app settings, and the document type is fixed to _doc for
            // each action line.
            string indexName = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX];
            string typeName = "_doc";
            using (System.Data.IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Inner joins require the subject's registered province, district and commune, an
                // active (is_active = 0) home facility and an active vaccine. Facility, antigen
                // and dose-order tables are left-joined, so a record with several antigens comes
                // back as several rows. Antigen dose orders for ids 3 and 9 are exposed only
                // through the CASE columns.
                string sql = @"SELECT
                                d.doi_tuong_2_id AS doi_tuong_id,
                                d.ma_doi_tuong,
                                d.ho_ten,
                                d.ngay_sinh,
                                d.gioi_tinh,
                                d.co_so_id,
                                cd.tencoso AS ten_co_so,
                                d.is_active AS dt_is_active,
                                d.ngay_du_mui_bai_liet,
                                d.du_mui_bai_liet,
                                d.tre_duoc_bao_ve_uvss,
                                d.ngay_bvuvss,
                                d.tiem_chung_day_du,
                                d.ngay_tiem_chung_day_du,
                                d.ngung_theo_doi,
                                t.vung_mien AS vung_mien_dang_ky_id,
                                d.tinh_dang_ky_id,
                                t.tentinh AS ten_tinh_dang_ky,
                                d.huyen_dang_ky_id,
                                h.tenhuyen AS ten_huyen_dang_ky,
                                d.xa_dang_ky_id,
                                x.tenxa AS ten_xa_dang_ky,
                                d.thon_ap_dang_ky_id,
                                ta.ten_thon_ap AS ten_thon_ap_dang_ky,
                                t2.vung_mien as co_so_vung_mien_id,                                
                                cd2.tinh_id as co_so_tinh_id,                                
                                t2.tentinh AS co_so_ten_tinh,
                                cd2.huyen_id as co_so_huyen_id,
                                h2.tenhuyen AS co_so_ten_huyen,
                                cd2.xa_id as co_so_xa_id,
                                x2.tenxa AS co_so_ten_xa,
                                d.thon_ap_id,
                                ta2.ten_thon_ap,
                                d.dia_chi,
                                NVL(l.hinh_thuc_tiem_chung, 1) as hinh_thuc_tiem_chung ,
                                l.lich_su_tiem_id,
                                l.thu_tu_mui_tiem,
                                l.lo_vacxin,
                                l.lo_dung_moi,
                                l.vgbss_24h,
                                l.lich_su_mang_thai_id,
                                lk.khang_nguyen_id,
                                lk.stt AS thu_tu_mui_tiem_khang_nguyen,
                                (Case when lk.khang_nguyen_id = 3 then lk.STT_VGB else null end) as THU_TU_MUI_VGB,
                                (Case when lk.khang_nguyen_id = 9 then lk.stt else null end) as THU_TU_MUI_VNNB,
                                l.ngay_tiem,
                                l.seo,
                                l.so_mui_uv,
                                l.co_so_id AS co_so_tiem_id,
                                cd2.tencoso AS ten_co_so_tiem,
                                ls_ipv.thu_tu_mui_tiem AS thu_tu_ipv,
                                ls_dpt.thu_tu_mui_tiem AS thu_tu_dpt_vgb_hib,
                                v.dpt_vgb_hib,
                                v.ipv,
                                v.tcmr,
                                v.vacxin_id,
                                l.is_active AS lst_is_active,
                                l.theo_doi_sau_tiem_id,
                                l.LOAI_CO_SO_TIEM
                            FROM doi_tuong_2                 d 
                                JOIN lich_su_tiem_2              l ON d.doi_tuong_2_id = l.doi_tuong_id
                                JOIN tinh                        t ON d.tinh_dang_ky_id = t.tinh_id
                                JOIN huyen                       h ON d.huyen_dang_ky_id = h.huyen_id
                                JOIN xa                          x ON d.xa_dang_ky_id = x.xa_id
                               
                                LEFT JOIN lich_su_tiem_khang_nguyen   lk ON lk.lich_su_tiem_id = l.lich_su_tiem_id
                                JOIN cosotiemchung               cd ON d.co_so_id = cd.coso_id
                                                         AND cd.is_active = 0

                                LEFT JOIN cosotiemchung cd2 ON l.co_so_id = cd2.coso_id
                                                               AND cd2.is_active = 0

                                LEFT JOIN tinh                        t2 ON cd2.tinh_id = t2.tinh_id
                                LEFT JOIN huyen                       h2 ON cd2.huyen_id = h2.huyen_id
                                LEFT JOIN xa                          x2 ON cd2.xa_id = x2.xa_id

                                JOIN vacxin_2                    v ON l.vacxin_id = v.vacxin_id
                                                   AND v.is_active = 0
                                LEFT JOIN thon_ap ta ON d.thon_ap_dang_ky_id = ta.thon_ap_id
                                LEFT JOIN thon_ap ta2 ON d.thon_ap_id = ta2.thon_ap_id
                                
                                LEFT JOIN lich_su_ipv ls_ipv ON l.lich_su_tiem_id = ls_ipv.lich_su_tiem_id
                                                                AND l.doi_tuong_id = ls_ipv.doi_tuong_id
                                                                AND l.vacxin_id = ls_ipv.vacxin_id
                                LEFT JOIN lich_su_dpt_vgb_hib ls_dpt ON l.lich_su_tiem_id = ls_dpt.lich_su_tiem_id
                                                                        AND l.doi_tuong_id = ls_dpt.doi_tuong_id
                                                                        AND l.vacxin_id = ls_dpt.vacxin_id
                            WHERE
                                d.doi_tuong_2_id = :doituongid                                
                                AND l.doi_tuong_id = :doituongid ";

                // Dapper binds these named parameters to the Oracle-style :name placeholders, so
                // the ids never become part of the SQL text.
                var dynamicParameters = new DynamicParameters();
                dynamicParameters.Add("doituongid", doiTuongId);
                // Adds the record filter only for a positive id; otherwise the query returns every
                // record of the subject.
                if (lichSuTiemId > 0)
                {
                    sql = sql + " AND l.lich_su_tiem_id = :lichsutiemId  ";
                    dynamicParameters.Add("lichsutiemId", lichSuTiemId);
                }
                // ConfigureAwait(false) lets the rest of the method continue off the caller's
                // context; the same open connection is reused for the reaction queries below.
                IEnumerable<LichSuTiemDto> lichSuTiem = await connection
                    .QueryAsync<LichSuTiemDto>(sql, dynamicParameters).ConfigureAwait(false);
                // With no rows, nothing is sent to Elasticsearch and the method only closes the
                // connection.
                if (lichSuTiem != null && lichSuTiem.Count() > 0)
                {
                    List<Object> lichSuTiemElastic = new List<object>();
                    // Grouping on every record-level column folds the per-antigen rows back into
                    // one DTO per record, with the antigen rows as a nested list. NGAY_PHAN_UNG,
                    // PHAN_UNG_CHA_ID and VUNG_MIEN_ID are not selected by the query, so they hold
                    // their defaults here; the reaction fields are filled later. The result is
                    // deferred, so each enumeration reruns the grouping.
                    IEnumerable<LichSuTiemDto> lichSuTiemDtos = lichSuTiem.GroupBy(x => new
                    {
                        x.DIA_CHI,
                        x.DOI_TUONG_ID,
                        x.DPT_VGB_HIB,
                        x.DT_IS_ACTIVE,
                        x.DU_MUI_BAI_LIET,
                        x.HINH_THUC_TIEM_CHUNG,
                        x.HO_TEN,
                        x.HUYEN_DANG_KY_ID,
                        x.CO_SO_HUYEN_ID,
                        x.IPV,
                        x.LICH_SU_MANG_THAI_ID,
                        x.LICH_SU_TIEM_ID,
                        x.LST_IS_ACTIVE,
                        x.MA_DOI_TUONG,
                        x.NGAY_BVUVSS,
                        x.NGAY_DU_MUI_BAI_LIET,
                        x.NGAY_PHAN_UNG,
                        x.NGAY_SINH,
                        x.GIOI_TINH,
                        x.NGAY_TIEM,
                        x.NGAY_TIEM_CHUNG_DAY_DU,
                        x.NGUNG_THEO_DOI,
                        x.SEO,
                        x.SO_MUI_UV,
                        x.TEN_CO_SO,
                        x.TEN_CO_SO_TIEM,
                        x.THEO_DOI_SAU_TIEM_ID,
                        x.THON_AP_DANG_KY_ID,
                        x.THON_AP_ID,
                        x.THU_TU_DPT_VGB_HIB,
                        x.THU_TU_IPV,
                        x.THU_TU_MUI_TIEM,
                        x.TIEM_CHUNG_DAY_DU,
                        x.TINH_DANG_KY_ID,
                        x.CO_SO_TINH_ID,
                        x.TRE_DUOC_BAO_VE_UVSS,
                        x.VACXIN_ID,
                        x.VGBSS_24H,
                        x.VUNG_MIEN_DANG_KY_ID,
                        x.VUNG_MIEN_ID,
                        x.XA_DANG_KY_ID,
                        x.CO_SO_XA_ID,
                        x.PHAN_UNG_CHA_ID,
                        x.CO_SO_ID,
                        x.CO_SO_TIEM_ID,
                        x.TCMR,
                        x.LO_VACXIN,
                        x.LO_DUNG_MOI,
                        x.LOAI_CO_SO_TIEM
                    }).Select(x => new LichSuTiemDto()
                    {
                        CO_SO_ID= x.Key.CO_SO_ID,
                        CO_SO_TIEM_ID= x.Key.CO_SO_TIEM_ID,
                        DIA_CHI= x.Key.DIA_CHI,
                        DOI_TUONG_ID= x.Key.DOI_TUONG_ID,
                        DPT_VGB_HIB= x.Key.DPT_VGB_HIB,
                        DT_IS_ACTIVE= x.Key.DT_IS_ACTIVE,
                        DU_MUI_BAI_LIET= x.Key.DU_MUI_BAI_LIET,
                        HINH_THUC_TIEM_CHUNG= x.Key.HINH_THUC_TIEM_CHUNG,
                        HO_TEN= x.Key.HO_TEN,
                        HUYEN_DANG_KY_ID= x.Key.HUYEN_DANG_KY_ID,
                        CO_SO_HUYEN_ID= x.Key.CO_SO_HUYEN_ID,
                        IPV= x.Key.IPV,
                        LICH_SU_MANG_THAI_ID= x.Key.LICH_SU_MANG_THAI_ID,
                        LICH_SU_TIEM_ID= x.Key.LICH_SU_TIEM_ID,
                        LST_IS_ACTIVE= x.Key.LST_IS_ACTIVE,
                        MA_DOI_TUONG= x.Key.MA_DOI_TUONG,
                        NGAY_BVUVSS= x.Key.NGAY_BVUVSS,
                        NGAY_DU_MUI_BAI_LIET= x.Key.NGAY_DU_MUI_BAI_LIET,
                        NGAY_PHAN_UNG= x.Key.NGAY_PHAN_UNG,
                        NGAY_SINH= x.Key.NGAY_SINH,
                        GIOI_TINH= x.Key.GIOI_TINH,
                        NGAY_TIEM= x.Key.NGAY_TIEM,
                        NGAY_TIEM_CHUNG_DAY_DU= x.Key.NGAY_TIEM_CHUNG_DAY_DU,
                        NGUNG_THEO_DOI= x.Key.NGUNG_THEO_DOI,
                        SEO= x.Key.SEO,
                        SO_MUI_UV= x.Key.SO_MUI_UV,
                        TEN_CO_SO= x.Key.TEN_CO_SO,
                        TEN_CO_SO_TIEM= x.Key.TEN_CO_SO_TIEM,
                        THEO_DOI_SAU_TIEM_ID= x.Key.THEO_DOI_SAU_TIEM_ID,
                        THON_AP_DANG_KY_ID= x.Key.THON_AP_DANG_KY_ID,
                        THON_AP_ID= x.Key.THON_AP_ID,
                        THU_TU_DPT_VGB_HIB= x.Key.THU_TU_DPT_VGB_HIB,
                        THU_TU_IPV= x.Key.THU_TU_IPV,
                        THU_TU_MUI_TIEM= x.Key.THU_TU_MUI_TIEM,
                        TIEM_CHUNG_DAY_DU= x.Key.TIEM_CHUNG_DAY_DU,
                        TINH_DANG_KY_ID= x.Key.TINH_DANG_KY_ID,
                        CO_SO_TINH_ID= x.Key.CO_SO_TINH_ID,
                        TRE_DUOC_BAO_VE_UVSS= x.Key.TRE_DUOC_BAO_VE_UVSS,
                        VACXIN_ID= x.Key.VACXIN_ID,
                        VGBSS_24H= x.Key.VGBSS_24H,
                        VUNG_MIEN_DANG_KY_ID= x.Key.VUNG_MIEN_DANG_KY_ID,
                        VUNG_MIEN_ID= x.Key.VUNG_MIEN_ID,
                        XA_DANG_KY_ID= x.Key.XA_DANG_KY_ID,
                        CO_SO_XA_ID= x.Key.CO_SO_XA_ID,
                        PHAN_UNG_CHA_ID= x.Key.PHAN_UNG_CHA_ID,
                        TCMR = x.Key.TCMR,
                        LO_VACXIN = x.Key.LO_VACXIN,
                        LO_DUNG_MOI = x.Key.LO_DUNG_MOI,
                        LOAI_CO_SO_TIEM=x.Key.LOAI_CO_SO_TIEM,
                        LICH_SU_TIEM_KHANG_NGUYEN = x
                            .Select(y => new LichSuTiemKhangNguyenDto()
                            {
                                KHANG_NGUYEN_ID = y.KHANG_NGUYEN_ID,
                                THU_TU_MUI_TIEM_KHANG_NGUYEN = y.THU_TU_MUI_TIEM_KHANG_NGUYEN,
                                THU_TU_MUI_VNNB = y.THU_TU_MUI_VNNB,

                            })
                    });
                    // True only when exactly one active record (LST_IS_ACTIVE == 0) with vaccine
                    // id 171 has an antigen 9 entry at dose order 1. Zero or two or more such
                    // records leave it false.
                    var VNNB1TiemImojev = lichSuTiemDtos.Where(x => x.LST_IS_ACTIVE == 0
                                                     && x.VACXIN_ID == 171
                                                     && x.LICH_SU_TIEM_KHANG_NGUYEN
                                                     .Where(y => y.KHANG_NGUYEN_ID == 9 && y.THU_TU_MUI_TIEM_KHANG_NGUYEN == 1).Count() > 0)
                                                 .Count() == 1 ? true : false;
                    // This enumeration builds the DTOs that are changed and queued, so edits to
                    // item stick to the objects that get serialized.
                    foreach (var item in lichSuTiemDtos)
                    {
                        // When the flag is set, the antigen list of every record of the subject is
                        // rebuilt, the vaccine 171 record included.
                        if (VNNB1TiemImojev)
                        {
                            List<LichSuTiemKhangNguyenDto> lichSuTheoDois = new List<LichSuTiemKhangNguyenDto>();
                            // Only the antigen id and dose order are copied. THU_TU_MUI_VNNB is
                            // set only for antigen 9 and stays unset for the others, which the
                            // query also left null for them.
                            for (var i = 0; i < item.LICH_SU_TIEM_KHANG_NGUYEN.Count(); i++)
                            {
                                LichSuTiemKhangNguyenDto khangnguyen = new LichSuTiemKhangNguyenDto();
                                khangnguyen.KHANG_NGUYEN_ID = item.LICH_SU_TIEM_KHANG_NGUYEN.ElementAt(i).KHANG_NGUYEN_ID;
                                khangnguyen.THU_TU_MUI_TIEM_KHANG_NGUYEN = item.LICH_SU_TIEM_KHANG_NGUYEN.ElementAt(i).THU_TU_MUI_TIEM_KHANG_NGUYEN;
                                if (item.LICH_SU_TIEM_KHANG_NGUYEN.ElementAt(i).KHANG_NGUYEN_ID == 9)
                                {
                                    // Shifts the antigen 9 count up by one; for example, an
                                    // antigen 9 entry with dose order 2 gets THU_TU_MUI_VNNB = 3.
                                    khangnguyen.THU_TU_MUI_VNNB = item.LICH_SU_TIEM_KHANG_NGUYEN.ElementAt(i).THU_TU_MUI_TIEM_KHANG_NGUYEN + 1;
                                }
                                lichSuTheoDois.Add(khangnguyen);
                            }
                            item.LICH_SU_TIEM_KHANG_NGUYEN = lichSuTheoDois;
                        }
                        // One extra query per record that has a follow-up id; records without one
                        // keep default reaction fields.
                        if (item.THEO_DOI_SAU_TIEM_ID.HasValue)
                        {
                            // Of the active reactions for the follow-up, this keeps one row: the
                            // highest parent reaction id, and among ties the latest reaction date.
                            const string sqlQuery1 = @"SELECT
                                                p.phan_ung_cha_id, l.ngay_phan_ung
                                            FROM
                                                lich_su_phan_ung_sau_tiem l
                                                JOIN phan_ung_sau_tiem           p ON p.phan_ung_sau_tiem_id = l.phan_ung_id
                                            WHERE
                                                l.theo_doi_sau_tiem_id = :theodoisautiemid
                                                AND l.is_active = 0
                                                AND p.is_active = 0
                                            ORDER BY p.PHAN_UNG_CHA_ID DESC, l.NGAY_PHAN_UNG DESC
                                            FETCH FIRST 1 ROWS ONLY";
                            // FirstOrDefault yields null when the follow-up has no active reaction
                            // rows.
                            PHAN_UNG phanung = (await connection.QueryAsync<PHAN_UNG>(sqlQuery1, new { theodoisautiemid = item.THEO_DOI_SAU_TIEM_ID }).ConfigureAwait(false)).FirstOrDefault();

                            // With no reaction row the record keeps the values it had from the
                            // grouping.
                            if (phanung != null)
                            {
                                item.PHAN_UNG_CHA_ID = phanung.PHAN_UNG_CHA_ID;
                                item.NGAY_PHAN_UNG = phanung.NGAY_PHAN_UNG;
                            }
                        }
                        // Bulk action line for the document that follows. Using LICH_SU_TIEM_ID as
                        // _id makes a re-sync overwrite the same document instead of adding a
                        // duplicate.
                        lichSuTiemElastic.Add(new
                        {
                            index = new
                            {
                                _index = indexName,
                                _id = item.LICH_SU_TIEM_ID,
                                _type = typeName
                            }
                        });
                        // The action line and the document must stay adjacent and in this order,
                        // because the bulk body pairs each action with the next line.
                        lichSuTiemElastic.Add(item);
                    }
                    // MultiJson writes each object as its own newline-delimited JSON line, which
                    // is the shape the bulk endpoint expects; all of the subject's records go in
                    // one request.
                    var lichSusTiemResponse = await _lowLevelClient.BulkAsync<StringResponse>(PostData.MultiJson(lichSuTiemElastic));
                    // A failed request is only logged with the subject id and the response body.
                    // Nothing is thrown, so callers cannot tell that the sync failed.
                    if (!lichSusTiemResponse.Success)
                    {
                        log.Error(string.Format("Đồng bộ lịch sử tiêm DOI_TUONG_ID = {0} sang elasticsearch không thành công", doiTuongId));
                        log.Error(lichSusTiemResponse.Body);
                    }
                }
                connection.Close();
            }

        }
        /// <summary>
        /// Re-indexes one COVID subject; when the lookup returns null, nothing is sent.
        /// </summary>
        public async Task CovidDongBoTheoDoiTuong(decimal doiTuongId)
        {
            DoiTuongCovidBO dt = await GetDoiTuongCovidDongBo(doiTuongId);
            // The null check keeps a missing subject from being passed on as a list with a null
            // element.
            if (dt != null)
            {
                await CovidDongBoDuLieuSangElasticSearch(new List<DoiTuongCovidBO>() { dt });
            }
        }
    }

}

/*
 * Reads vaccination history from an Oracle database with Dapper and sends it to Elasticsearch. It
 * also bulk-indexes transaction documents and removes their rows from the giao_dich_sync table.
 * Each read method opens a connection from GetDbConnection and runs one large SELECT. That SELECT
 * flattens a person, a shot, the facilities and the provinces into one DoiTuongLichSuTiemBo per
 * row, and the method returns the rows as a list. The public sync methods take their rows either
 * from a one-day window or from a list of person IDs, and hand them to
 * DongBoDuLieuDoiTuongLichSuTiemSangElasticSearch. Removal from Elasticsearch goes one person at a
 * time through XoaDuLieuDoiTuongLichSuTiemElastic.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Dynamic;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Elasticsearch.Net;
using Model.TCMR;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using System.Data;

namespace Business.Business.Elasticsearch
{
    public partial class ElasticsearchBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Deletes the giao_dich_sync rows matching the given items in one statement. Any exception
        /// from opening or executing is caught and not rethrown, so the returned task completes
        /// normally whether or not rows were removed.
        /// </summary>
        public async Task XoaGiaoDichDaDongBo(List<GIAO_DICH_SYNC> dsGiaoDichSync)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                try
                {
                    connection.Open();
                    // Only each item's ID is used; a repeated ID is harmless inside an IN list.
                    var dsGiaoDichSyncId = new List<decimal>();
                    foreach(GIAO_DICH_SYNC giaoDichSync in dsGiaoDichSync)
                    {
                        dsGiaoDichSyncId.Add(giaoDichSync.ID);
                    }
                    // Dapper expands the list parameter into one bind variable per ID, so three
                    // IDs become an IN list of three placeholders. Oracle accepts at most 1000
                    // expressions in a single IN list.
                    string sql = "DELETE FROM giao_dich_sync where id in :dsGiaoDichSyncId";
                    DynamicParameters parameters = new DynamicParameters();
                    parameters.Add("dsGiaoDichSyncId", dsGiaoDichSyncId);
                    await connection.ExecuteAsync(sql, parameters);
                    // The using block also disposes the connection; closing here ends the session
                    // before the method returns.
                    connection.Close();
                }
                catch
                {
                    // The exception ends here, so the caller gets no sign that the delete failed.
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Sends every given transaction to Elasticsearch in a single bulk request, so the request
        /// size grows with the list.
        /// </summary>
        public async Task DongBoGiaoDichSangElasticsearch(List<GiaoDichElasticBO> dsGiaoDich)
        {
            // The server address comes from app settings under the key held in
            // Constant.ELASTICSEARCH_SERVER. A missing key yields null, and the Uri constructor
            // then throws before any request is made.
            var config = new ConnectionConfiguration(new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER])).BasicAuthentication("elastic", "<ELASTICSEARCH_PASSWORD>");
            // A new client is built on each call, so no connection state carries over between
            // syncs.
            var client = new ElasticLowLevelClient(config);
            // PostData.MultiJson writes each array element as its own newline-terminated JSON
            // line. The bulk endpoint reads those lines in order as action and document lines, so
            // the order BuildBulkGiaoDichData returns them in matters.
            object[] body = BuildBulkGiaoDichData(dsGiaoDich);

            // A failed request, or per-item failures reported by the bulk endpoint, raise an
            // exception here so the caller does not treat the sync as done.
            KiemTraKetQuaBulk(await client.BulkAsync<StringResponse>(PostData.MultiJson(body)));
        }

        /// <summary>
        /// Syncs one day of shots, using the date query with its province and active-person
        /// filters.
        /// </summary>
        public async Task DongBoLichSuTiemNew(DateTime NgayDongBo)
        {
            // The whole day's list is loaded into memory before any of it is sent.
            List<DoiTuongLichSuTiemBo> dsDoiTuongBo = await LayDsDoiTuongLichSuTiemDongBoNew(NgayDongBo);
            await DongBoDuLieuDoiTuongLichSuTiemSangElasticSearch(dsDoiTuongBo);

        }

        /// <summary>
        /// Syncs every shot of the listed people, with no date or province limit.
        /// </summary>
        public async Task DongBoLichSuTiemElastic(List<decimal> DoiTuongIds)
        {
            // A person with no active row matching all the joins yields no entries, so nothing of
            // theirs is sent.
            List<DoiTuongLichSuTiemBo> dsDoiTuongBo = await LayDsDoiTuongLichSuTiemDongBo(DoiTuongIds);
            await DongBoDuLieuDoiTuongLichSuTiemSangElasticSearch(dsDoiTuongBo);

        }

        /// <summary>
        /// Removes each person's data from Elasticsearch in list order, awaiting each call before
        /// the next. If one call throws, the loop stops: earlier people stay removed and later ones
        /// are untouched.
        /// </summary>
        public async Task XoaLichSuTiemElastic(List<decimal> DoiTuongIds)
        {
            // Count() on a List reads its Count property, so each loop check is constant time.
            for (int i = 0; i < DoiTuongIds.Count(); i++)
            {
                // Awaiting inside the loop keeps at most one delete request in flight.
                await XoaDuLieuDoiTuongLichSuTiemElastic(DoiTuongIds[i]);
            }
        }

        /// <summary>
        /// Loads one day's shots in province 101 that have a matching LICH_SU_IPV row; the inner
        /// join drops shots without one. THU_TU_MUI_TIEM comes from the IPV table, not from the
        /// shot. Unlike the main date query, it has no TCMR, pregnancy, reaction or DPT columns and
        /// no filter on dt.IS_ACTIVE.
        /// </summary>
        private async Task<List<DoiTuongLichSuTiemBo>> LayDsDoiTuongLichSuTiemIPVDongBoNew(DateTime NgayDongBo)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Every join here is inner. A shot is dropped if the person's TINH_ID or
                // TINH_DANG_KY_ID has no TINH row, or if either facility ID has no COSOTIEMCHUNG
                // row. Column aliases match the DoiTuongLichSuTiemBo property names Dapper maps
                // onto.
                string sql = @"SELECT
	                                lst.LICH_SU_TIEM_ID,
	                                lst.DOI_TUONG_ID,
	                                lst.VACXIN_ID,
	                                lstipv.THU_TU_MUI_TIEM,
	                                lst.NGAY_TIEM,
	                                lst.SEO,
	                                lst.VGBSS_24H,
                                    Nvl(lst.HINH_THUC_TIEM_CHUNG, 1) as HINH_THUC_TIEM_CHUNG,
	                                cs.COSO_ID as CO_SO_ID,
	                                cs.TENCOSO as TEN_CO_SO,
	                                cst.COSO_ID as CO_SO_TIEM_ID,
	                                cst.TENCOSO as TEN_CO_SO_TIEM,
	                                dt.MA_DOI_TUONG,
	                                dt.HO_TEN,
	                                dt.NGAY_SINH,
	                                dt.GIOI_TINH,
	                                dt.DIA_CHI,
                                    t.VUNG_MIEN as VUNG_MIEN_ID,
	                                lst.TINH_ID,
	                                lst.HUYEN_ID,
	                                lst.XA_ID,
	                                dt.THON_AP_ID,
                                    tdk.VUNG_MIEN as VUNG_MIEN_DANG_KY_ID,
	                                dt.TINH_DANG_KY_ID,
	                                dt.HUYEN_DANG_KY_ID,
	                                dt.XA_DANG_KY_ID,
 	                                dt.THON_AP_DANG_KY_ID,
 	                                dt.TIEM_CHUNG_DAY_DU,
 	                                dt.NGAY_TIEM_CHUNG_DAY_DU,
 	                                dt.DU_MUI_BAI_LIET,
	                                dt.NGAY_DU_MUI_BAI_LIET,
	                                dt.TRE_DUOC_BAO_VE_UVSS,
 	                                dt.NGAY_BVUVSS,
 	                                dt.NGUNG_THEO_DOI,
	                                dt.IS_ACTIVE as DT_IS_ACTIVE,
	                                lst.IS_ACTIVE as LST_IS_ACTIVE
                                FROM
	                                DOI_TUONG_2 dt
	                                JOIN LICH_SU_TIEM_2 lst ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                    JOIN TINH t on t.TINH_ID = dt.TINH_ID
                                    JOIN TINH tdk on tdk.TINH_ID = dt.TINH_DANG_KY_ID
									JOIN LICH_SU_IPV lstipv on lst.LICH_SU_TIEM_ID = lstipv.LICH_SU_TIEM_ID
	                                JOIN COSOTIEMCHUNG cs ON dt.CO_SO_ID = cs.COSO_ID
	                                JOIN COSOTIEMCHUNG cst on lst.CO_SO_ID = cst.COSO_ID
	                                WHERE
                             dt.TINH_ID = 101
                                AND lst.NGAY_TIEM >= :tuNgay
                                AND lst.NGAY_TIEM < :toiNgay
                           --     AND dt.IS_ACTIVE = 0 FETCH FIRST 1000 ROWS ONLY ";

                // The window is half-open, from tuNgay up to but excluding toiNgay. A NgayDongBo
                // at midnight covers that whole day and stops just before the next midnight. A
                // value with a time part, such as 08:00, covers 08:00 through just before 08:00
                // the next day.
                DateTime tuNgay = (DateTime)NgayDongBo;
                DateTime toiNgay = tuNgay.AddDays(1);
                // The anonymous object's property names match the :tuNgay and :toiNgay bind
                // variables by name.
                var result = await connection.QueryAsync<DoiTuongLichSuTiemBo>(sql, new { tuNgay, toiNgay }, null, null, null);
                // The connection is closed here, and the using block disposes it again when the
                // method returns.
                connection.Close();
                return result.ToList();
            }
        }

        /// <summary>
        /// Fetches all active people's records given on one day in TINH_ID 101.
        /// </summary>
        private async Task<List<DoiTuongLichSuTiemBo>> LayDsDoiTuongLichSuTiemDongBoNew(DateTime NgayDongBo)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                // One connection serves this single query and is released when the using block
                // ends.
                connection.Open();
                // HINH_THUC_TIEM_CHUNG falls back to 1 when null. VUNG_MIEN_ID is the region of
                // the person's province (dt.TINH_ID), while TINH_ID, HUYEN_ID and XA_ID come from
                // the shot row. IPV and DPT_VGB_HIB are 1 when LICH_SU_IPV or LICH_SU_DPT_VGB_HIB
                // has a row for the shot and 0 otherwise, with that row's dose number beside them.
                // If either table holds two rows for one shot, the left join returns the shot
                // twice.
                string sql = @"SELECT
	                                lst.LICH_SU_TIEM_ID,
	                                lst.DOI_TUONG_ID,
	                                lst.VACXIN_ID,
                                    v.TCMR,
	                                lst.THU_TU_MUI_TIEM,
	                                lst.NGAY_TIEM,
	                                lst.SEO,
	                                lst.VGBSS_24H,
	                                NVL(lst.HINH_THUC_TIEM_CHUNG, 1) as HINH_THUC_TIEM_CHUNG,
	                                cs.COSO_ID as CO_SO_ID,
	                                cs.TENCOSO as TEN_CO_SO,
	                                cst.COSO_ID as CO_SO_TIEM_ID,
	                                cst.TENCOSO as TEN_CO_SO_TIEM,
	                                dt.MA_DOI_TUONG,
	                                dt.HO_TEN,
	                                dt.NGAY_SINH,
	                                dt.GIOI_TINH,
	                                dt.DIA_CHI,
	                                t.VUNG_MIEN as VUNG_MIEN_ID,
	                                lst.TINH_ID,
	                                lst.HUYEN_ID,
	                                lst.XA_ID,
	                                dt.THON_AP_ID,
                                    tdk.VUNG_MIEN as VUNG_MIEN_DANG_KY_ID,
	                                dt.TINH_DANG_KY_ID,
	                                dt.HUYEN_DANG_KY_ID,
	                                dt.XA_DANG_KY_ID,
 	                                dt.THON_AP_DANG_KY_ID,
 	                                dt.TIEM_CHUNG_DAY_DU,
 	                                dt.NGAY_TIEM_CHUNG_DAY_DU,
 	                                dt.DU_MUI_BAI_LIET,
	                                dt.NGAY_DU_MUI_BAI_LIET,
	                                dt.TRE_DUOC_BAO_VE_UVSS,
 	                                dt.NGAY_BVUVSS,
 	                                dt.NGUNG_THEO_DOI,
	                                dt.IS_ACTIVE as DT_IS_ACTIVE,
	                                lst.IS_ACTIVE as LST_IS_ACTIVE,
	                                lst.LICH_SU_MANG_THAI_ID,
                                    NVL2(lstipv.THU_TU_MUI_TIEM, 1, 0) as IPV,
									lstipv.THU_TU_MUI_TIEM AS THU_TU_IPV,
									NVL2(lstdpt.THU_TU_MUI_TIEM, 1, 0) as DPT_VGB_HIB,
									lstdpt.THU_TU_MUI_TIEM AS THU_TU_DPT_VGB_HIB,
	                                (SELECT pust.PHAN_UNG_CHA_ID from PHAN_UNG_SAU_TIEM pust
										JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust on pust.PHAN_UNG_SAU_TIEM_ID = lspust.PHAN_UNG_ID
										JOIN THEO_DOI_SAU_TIEM st on lspust.theo_doi_sau_tiem_id = st.theo_doi_sau_tiem_id
										WHERE pust.IS_ACTIVE = 0
										and lspust.IS_ACTIVE = 0
										and st.is_active = 0 
										and st.doi_tuong_id = lst.DOI_TUONG_ID
										and st.KE_HOACH_TIEM_ID = lst.KE_HOACH_TIEM_ID
										and rownum = 1
										and pust.PHAN_UNG_CHA_ID > 1
									) AS PHAN_UNG_CHA_ID,
                                    (SELECT lspust.NGAY_PHAN_UNG from PHAN_UNG_SAU_TIEM pust
										JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust on pust.PHAN_UNG_SAU_TIEM_ID = lspust.PHAN_UNG_ID
										JOIN THEO_DOI_SAU_TIEM st on lspust.theo_doi_sau_tiem_id = st.theo_doi_sau_tiem_id
										WHERE pust.IS_ACTIVE = 0
										and lspust.IS_ACTIVE = 0
										and st.is_active = 0 
										and st.doi_tuong_id = lst.DOI_TUONG_ID
										and st.KE_HOACH_TIEM_ID = lst.KE_HOACH_TIEM_ID
										and rownum = 1
										and pust.PHAN_UNG_CHA_ID > 1
									) AS NGAY_PHAN_UNG
                                FROM
	                                DOI_TUONG_2 dt
                                    JOIN LICH_SU_TIEM_2 lst ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                    JOIN VACXIN_2 v ON lst.VACXIN_ID            = v.VACXIN_ID
                                    JOIN TINH t on t.TINH_ID = dt.TINH_ID
                                    JOIN TINH tdk on tdk.TINH_ID = dt.TINH_DANG_KY_ID
	                                JOIN COSOTIEMCHUNG cs ON dt.CO_SO_ID = cs.COSO_ID
	                                JOIN COSOTIEMCHUNG cst on lst.CO_SO_ID = cst.COSO_ID
                                    LEFT JOIN LICH_SU_IPV lstipv on lst.LICH_SU_TIEM_ID = lstipv.LICH_SU_TIEM_ID
									LEFT JOIN LICH_SU_DPT_VGB_HIB lstdpt on lst.LICH_SU_TIEM_ID = lstdpt.LICH_SU_TIEM_ID
	                                WHERE
                                dt.TINH_ID = 101
                                AND lst.NGAY_TIEM >= :tuNgay
                                AND lst.NGAY_TIEM < :toiNgay
                                AND dt.IS_ACTIVE = 0 
";
                // Same half-open one-day window as the IPV query, e.g. a midnight date covers
                // exactly that day.
                DateTime tuNgay = (DateTime)NgayDongBo;
                DateTime toiNgay = tuNgay.AddDays(1);
                // Rows come back one per shot, or more when the left-joined IPV or DPT tables hold
                // several rows for it.
                var result = await connection.QueryAsync<DoiTuongLichSuTiemBo>(sql, new { tuNgay, toiNgay }, null, null, null);
                connection.Close();
                return result.ToList();
            }
        }

        /// <summary>
        /// Fetches the records of the listed people, limited to those with IS_ACTIVE = 0; unlike
        /// the date query it has no province filter, and HINH_THUC_TIEM_CHUNG is
        /// returned as stored, with nulls left null instead of defaulted to 1.
        /// </summary>
        private async Task<List<DoiTuongLichSuTiemBo>> LayDsDoiTuongLichSuTiemDongBo(List<decimal> DoiTuongIds)

        {
            // This query has no date window, so its result size depends only on how many shots the
            // listed people have.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Two scalar subqueries return the parent reaction ID and the reaction date from a
                // post-shot follow-up for the same person and vaccination plan (KE_HOACH_TIEM_ID).
                // They count only active rows and parent IDs above 1; the date query uses the same
                // subqueries. rownum = 1 keeps each subquery to at most one row, as a scalar
                // subquery requires, and each yields null when nothing matches. Here TINH joins on
                // lst.TINH_ID, so VUNG_MIEN_ID is the region where the shot was given.
                string sql = @"SELECT
	                                lst.LICH_SU_TIEM_ID,
	                                lst.DOI_TUONG_ID,
	                                lst.VACXIN_ID,
	                                v.TCMR,
	                                lst.THU_TU_MUI_TIEM,
	                                lst.NGAY_TIEM,
	                                lst.SEO,
	                                lst.VGBSS_24H,
	                                lst.HINH_THUC_TIEM_CHUNG,
	                                cs.COSO_ID as CO_SO_ID,
	                                cs.TENCOSO as TEN_CO_SO,
	                                cst.COSO_ID as CO_SO_TIEM_ID,
	                                cst.TENCOSO as TEN_CO_SO_TIEM,
	                                dt.MA_DOI_TUONG,
	                                dt.HO_TEN,
	                                dt.NGAY_SINH,
	                                dt.GIOI_TINH,
	                                dt.DIA_CHI,
	                                t.VUNG_MIEN as VUNG_MIEN_ID,
	                                lst.TINH_ID,
	                                lst.HUYEN_ID,
	                                lst.XA_ID,
	                                dt.THON_AP_ID,
                                    tdk.VUNG_MIEN as VUNG_MIEN_DANG_KY_ID,
	                                dt.TINH_DANG_KY_ID,
	                                dt.HUYEN_DANG_KY_ID,
	                                dt.XA_DANG_KY_ID,
 	                                dt.THON_AP_DANG_KY_ID,
 	                                dt.TIEM_CHUNG_DAY_DU,
 	                                dt.NGAY_TIEM_CHUNG_DAY_DU,
 	                                dt.DU_MUI_BAI_LIET,
	                                dt.NGAY_DU_MUI_BAI_LIET,
	                                dt.TRE_DUOC_BAO_VE_UVSS,
 	                                dt.NGAY_BVUVSS,
 	                                dt.NGUNG_THEO_DOI,
	                                dt.IS_ACTIVE as DT_IS_ACTIVE,
	                                lst.IS_ACTIVE as LST_IS_ACTIVE,
	                                lst.LICH_SU_MANG_THAI_ID,
									NVL2(lstipv.THU_TU_MUI_TIEM, 1, 0) as IPV,
									lstipv.THU_TU_MUI_TIEM AS THU_TU_IPV,
									NVL2(lstdpt.THU_TU_MUI_TIEM, 1, 0) as DPT_VGB_HIB,
									lstdpt.THU_TU_MUI_TIEM AS THU_TU_DPT_VGB_HIB,
	                                (SELECT pust.PHAN_UNG_CHA_ID from PHAN_UNG_SAU_TIEM pust
										JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust on pust.PHAN_UNG_SAU_TIEM_ID = lspust.PHAN_UNG_ID
										JOIN THEO_DOI_SAU_TIEM st on lspust.theo_doi_sau_tiem_id = st.theo_doi_sau_tiem_id
										WHERE pust.IS_ACTIVE = 0
										and lspust.IS_ACTIVE = 0
										and st.is_active = 0 
										and st.doi_tuong_id = lst.DOI_TUONG_ID
										and st.KE_HOACH_TIEM_ID = lst.KE_HOACH_TIEM_ID
										and rownum = 1
										and pust.PHAN_UNG_CHA_ID > 1
									) AS PHAN_UNG_CHA_ID,
                                    (SELECT lspust.NGAY_PHAN_UNG from PHAN_UNG_SAU_TIEM pust
										JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust on pust.PHAN_UNG_SAU_TIEM_ID = lspust.PHAN_UNG_ID
										JOIN THEO_DOI_SAU_TIEM st on lspust.theo_doi_sau_tiem_id = st.theo_doi_sau_tiem_id
										WHERE pust.IS_ACTIVE = 0
										and lspust.IS_ACTIVE = 0
										and st.is_active = 0 
										and st.doi_tuong_id = lst.DOI_TUONG_ID
										and st.KE_HOACH_TIEM_ID = lst.KE_HOACH_TIEM_ID
										and rownum = 1
										and pust.PHAN_UNG_CHA_ID > 1
									) AS NGAY_PHAN_UNG
                                FROM
	                                DOI_TUONG_2 dt
	                                JOIN LICH_SU_TIEM_2 lst ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                    JOIN VACXIN_2 v ON lst.VACXIN_ID            = v.VACXIN_ID
                                    JOIN TINH t on t.TINH_ID = lst.TINH_ID
                                    JOIN TINH tdk on tdk.TINH_ID = dt.TINH_DANG_KY_ID
	                                JOIN COSOTIEMCHUNG cs ON dt.CO_SO_ID = cs.COSO_ID
	                                JOIN COSOTIEMCHUNG cst on lst.CO_SO_ID = cst.COSO_ID
                                    LEFT JOIN LICH_SU_IPV lstipv on lst.LICH_SU_TIEM_ID = lstipv.LICH_SU_TIEM_ID
									LEFT JOIN LICH_SU_DPT_VGB_HIB lstdpt on lst.LICH_SU_TIEM_ID = lstdpt.LICH_SU_TIEM_ID
	                                WHERE
                                dt.DOI_TUONG_2_ID IN :DoiTuongIds
                                AND dt.IS_ACTIVE = 0 ";

                // Dapper expands DoiTuongIds into one bind variable per ID. That expansion is
                // bound by Oracle's limit of 1000 expressions per IN list.
                var result = await connection.QueryAsync<DoiTuongLichSuTiemBo>(sql, new { DoiTuongIds }, null, null, null);
                connection.Close();
                // ToList gives the caller a list it can count and index.
                return result.ToList();
            }
        }

        /// <summary>
        /// Loads one day's shots in province 101 with one row per antigen, through the inner join
        /// on LICH_SU_TIEM_KHANG_NGUYEN. A shot with no antigen rows is left out, and VGBSS_24H
        /// comes from the antigen row rather than the shot. dt.IS_ACTIVE is not filtered.
        /// </summary>
        private async Task<List<DoiTuongLichSuTiemBo>> LayDsDoiTuongLichSuTiemKhangNguyenDongBoNew(DateTime NgayDongBo)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Key joins the four IDs as text with no separator: DOI_TUONG_ID 7,
                // LICH_SU_TIEM_ID 42, KHANG_NGUYEN_ID 3 and STT 1 give 74231. The antigen row's
                // STT is returned as THU_TU_MUI_TIEM_KHANG_NGUYEN, next to the shot's own
                // THU_TU_MUI_TIEM.
                string sql = @"SELECT
                                    (lst.DOI_TUONG_ID || lst.LICH_SU_TIEM_ID || lstkn.KHANG_NGUYEN_ID || lstkn.STT) as Key,
	                                lst.LICH_SU_TIEM_ID,
	                                lst.DOI_TUONG_ID,
	                                lst.VACXIN_ID,
                                    lstkn.KHANG_NGUYEN_ID,
	                                lst.THU_TU_MUI_TIEM,
                                    lstkn.STT as THU_TU_MUI_TIEM_KHANG_NGUYEN,
	                                lst.NGAY_TIEM,
	                                lst.SEO,
	                                lstkn.VGBSS_24H,
	                                Nvl(lst.HINH_THUC_TIEM_CHUNG, 1) as HINH_THUC_TIEM_CHUNG,
	                                cs.COSO_ID as CO_SO_ID,
	                                cs.TENCOSO as TEN_CO_SO,
	                                cst.COSO_ID as CO_SO_TIEM_ID,
	                                cst.TENCOSO as TEN_CO_SO_TIEM,
	                                dt.MA_DOI_TUONG,
	                                dt.HO_TEN,
	                                dt.NGAY_SINH,
	                                dt.GIOI_TINH,
	                                dt.DIA_CHI,
	                                t.VUNG_MIEN as VUNG_MIEN_ID,
	                                lst.TINH_ID,
	                                lst.HUYEN_ID,
	                                lst.XA_ID,
	                                dt.THON_AP_ID,
                                    tdk.VUNG_MIEN as VUNG_MIEN_DANG_KY_ID,
	                                dt.TINH_DANG_KY_ID,
	                                dt.HUYEN_DANG_KY_ID,
	                                dt.XA_DANG_KY_ID,
 	                                dt.THON_AP_DANG_KY_ID,
 	                                dt.TIEM_CHUNG_DAY_DU,
 	                                dt.NGAY_TIEM_CHUNG_DAY_DU,
 	                                dt.DU_MUI_BAI_LIET,
	                                dt.NGAY_DU_MUI_BAI_LIET,
	                                dt.TRE_DUOC_BAO_VE_UVSS,
 	                                dt.NGAY_BVUVSS,
 	                                dt.NGUNG_THEO_DOI,
	                                dt.IS_ACTIVE as DT_IS_ACTIVE,
	                                lst.IS_ACTIVE as LST_IS_ACTIVE
                                FROM
	                                DOI_TUONG_2 dt
	                                JOIN LICH_SU_TIEM_2 lst ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                    JOIN TINH t on t.TINH_ID = dt.TINH_ID
                                    JOIN TINH tdk on tdk.TINH_ID = dt.TINH_DANG_KY_ID
                                    JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
	                                JOIN COSOTIEMCHUNG cs ON dt.CO_SO_ID = cs.COSO_ID
	                                JOIN COSOTIEMCHUNG cst on lst.CO_SO_ID = cst.COSO_ID
	                                WHERE
                                   dt.TINH_ID = 101
                                AND lst.NGAY_TIEM >= :tuNgay
                                AND lst.NGAY_TIEM < :toiNgay
                              --  AND dt.IS_ACTIVE = 0 FETCH FIRST 1000 ROWS ONLY ";

                // Same half-open window: the shots from NgayDongBo up to but excluding the same
                // time one day later.
                DateTime tuNgay = (DateTime)NgayDongBo;
                DateTime toiNgay = tuNgay.AddDays(1);
                // A shot with three antigen rows comes back as three objects sharing
                // LICH_SU_TIEM_ID and differing in KHANG_NGUYEN_ID and Key.
                var result = await connection.QueryAsync<DoiTuongLichSuTiemBo>(sql, new { tuNgay, toiNgay }, null, null, null);
                connection.Close();
                return result.ToList();
            }
        }

    }
}

/*
 * Reads vaccination history rows with their antigen details from Oracle through Dapper and writes
 * them to, or deletes them from, Elasticsearch. The date-based loader fetches one province's
 * records for a 24-hour window. It folds the per-antigen rows into one DoiTuongLichSuTiemBo per
 * vaccination record, each holding a nested antigen list. The id-based loader returns flat
 * per-antigen rows, each carrying a concatenated Key. Either list has the type that the bulk
 * upload method accepts, while the delete method removes a subject's documents by DOI_TUONG_ID.
 */
using AutoMapper;
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using DAL;
using Elasticsearch.Net;
using Model;
using Nest;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Business.Business.Elasticsearch
{
    public partial class ElasticsearchBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Loads records whose NGAY_TIEM falls in [NgayDongBo, NgayDongBo + 1 day) for subjects
        /// with TINH_ID 101 and IS_ACTIVE 0. It returns one object per vaccination record, with
        /// LICH_SU_TIEM_KHANG_NGUYEN filled from the antigen rows of that record.
        /// </summary>
        private async Task<List<DoiTuongLichSuTiemBo>> LayDsDoiTuongLichSuTiemKhangNguyenDongBoNew2(DateTime NgayDongBo)
        {
            // The using block disposes the connection even if the query throws, so the explicit
            // Close below is only needed on the success path.
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // The join on LICH_SU_TIEM_KHANG_NGUYEN yields one row per antigen row of a
                // record, so the same record repeats. Inner joins drop records lacking the
                // subject's TINH, registration TINH or either facility row. The left joins keep
                // records without IPV or DPT rows, and NVL2 turns their presence into a 1/0 flag.
                // NVL makes a null HINH_THUC_TIEM_CHUNG read as 1. Each reaction subquery returns
                // at most one row (rownum = 1) matched on subject and KE_HOACH_TIEM_ID, or null
                // when none qualifies.
                var query = @"SELECT
	                                lst.LICH_SU_TIEM_ID,
	                                lst.DOI_TUONG_ID,
	                                lst.VACXIN_ID,
                                    lstkn.KHANG_NGUYEN_ID,
	                                lst.THU_TU_MUI_TIEM,
                                    lstkn.STT as THU_TU_MUI_TIEM_KHANG_NGUYEN,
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
                                    JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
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
                                AND dt.IS_ACTIVE = 0 ";

                // The window is half-open and measured from NgayDongBo itself. A midnight value
                // covers exactly that calendar day, while a value at 08:00 covers 08:00 up to
                // 08:00 the next day.
                var result = await connection.QueryAsync<DoiTuongLichSuTiemBo>(query, new
                {
                    tuNgay = NgayDongBo,
                    toiNgay = NgayDongBo.AddDays(1)
                });
                // Closing here releases the connection before the in-memory grouping, which needs
                // only the rows already read.
                connection.Close();
                // On an empty result the grouping is skipped and the else branch returns an empty
                // list.
                if (result.Count() > 0)
                {
                    // The key holds every selected column except KHANG_NGUYEN_ID and
                    // THU_TU_MUI_TIEM_KHANG_NGUYEN, so rows of one record differing only in
                    // antigen fall into one group. Anonymous-type equality compares member by
                    // member, and nulls match nulls. Example: record 345 with antigens 6 (STT 1)
                    // and 7 (STT 2) gives two rows, one group and one object with two antigen
                    // items. Rows differing in any other key column, such as THU_TU_IPV, become
                    // separate objects.
                    var groupLSTK = result.GroupBy(z => new
                    {
                        z.LICH_SU_TIEM_ID,
                        z.DOI_TUONG_ID,
                        z.VACXIN_ID,
                        z.THU_TU_MUI_TIEM,
                        z.NGAY_TIEM,
                        z.SEO,
                        z.VGBSS_24H,
                        z.HINH_THUC_TIEM_CHUNG,
                        z.CO_SO_ID,
                        z.TEN_CO_SO,
                        z.CO_SO_TIEM_ID,
                        z.TEN_CO_SO_TIEM,
                        z.MA_DOI_TUONG,
                        z.HO_TEN,
                        z.NGAY_SINH,
                        z.GIOI_TINH,
                        z.DIA_CHI,
                        z.VUNG_MIEN_ID,
                        z.TINH_ID,
                        z.HUYEN_ID,
                        z.XA_ID,
                        z.THON_AP_ID,
                        z.VUNG_MIEN_DANG_KY_ID,
                        z.TINH_DANG_KY_ID,
                        z.HUYEN_DANG_KY_ID,
                        z.XA_DANG_KY_ID,
                        z.THON_AP_DANG_KY_ID,
                        z.TIEM_CHUNG_DAY_DU,
                        z.NGAY_TIEM_CHUNG_DAY_DU,
                        z.DU_MUI_BAI_LIET,
                        z.NGAY_DU_MUI_BAI_LIET,
                        z.TRE_DUOC_BAO_VE_UVSS,
                        z.NGAY_BVUVSS,
                        z.NGUNG_THEO_DOI,
                        z.DT_IS_ACTIVE,
                        z.LST_IS_ACTIVE,
                        z.LICH_SU_MANG_THAI_ID,
                        z.IPV,
                        z.THU_TU_IPV,
                        z.DPT_VGB_HIB,
                        z.THU_TU_DPT_VGB_HIB,
                        z.PHAN_UNG_CHA_ID,
                        z.NGAY_PHAN_UNG
                    });
                    List<DoiTuongLichSuTiemBo> newResult = new List<DoiTuongLichSuTiemBo>();
                    foreach (var group in groupLSTK)
                    {
                        // Every scalar field is copied from the group key, so all rows of the
                        // group agree on it by construction.
                        var lichSuTiem = new DoiTuongLichSuTiemBo();
                        lichSuTiem.LICH_SU_TIEM_ID = group.Key.LICH_SU_TIEM_ID;
                        lichSuTiem.DOI_TUONG_ID = group.Key.DOI_TUONG_ID;
                        lichSuTiem.VACXIN_ID = group.Key.VACXIN_ID;
                        lichSuTiem.THU_TU_MUI_TIEM = group.Key.THU_TU_MUI_TIEM;
                        lichSuTiem.NGAY_TIEM = group.Key.NGAY_TIEM;
                        lichSuTiem.SEO = group.Key.SEO;
                        lichSuTiem.VGBSS_24H = group.Key.VGBSS_24H;
                        lichSuTiem.HINH_THUC_TIEM_CHUNG = group.Key.HINH_THUC_TIEM_CHUNG;
                        lichSuTiem.CO_SO_ID = group.Key.CO_SO_ID;
                        lichSuTiem.TEN_CO_SO = group.Key.TEN_CO_SO;
                        lichSuTiem.CO_SO_TIEM_ID = group.Key.CO_SO_TIEM_ID;
                        lichSuTiem.TEN_CO_SO_TIEM = group.Key.TEN_CO_SO_TIEM;
                        lichSuTiem.MA_DOI_TUONG = group.Key.MA_DOI_TUONG;
                        lichSuTiem.HO_TEN = group.Key.HO_TEN;
                        lichSuTiem.NGAY_SINH = group.Key.NGAY_SINH;
                        lichSuTiem.GIOI_TINH = group.Key.GIOI_TINH;
                        lichSuTiem.DIA_CHI = group.Key.DIA_CHI;
                        lichSuTiem.VUNG_MIEN_ID = group.Key.VUNG_MIEN_ID;
                        lichSuTiem.TINH_ID = group.Key.TINH_ID;
                        lichSuTiem.HUYEN_ID = group.Key.HUYEN_ID;
                        lichSuTiem.XA_ID = group.Key.XA_ID;
                        lichSuTiem.THON_AP_ID = group.Key.THON_AP_ID;
                        lichSuTiem.VUNG_MIEN_DANG_KY_ID = group.Key.VUNG_MIEN_DANG_KY_ID;
                        lichSuTiem.TINH_DANG_KY_ID = group.Key.TINH_DANG_KY_ID;
                        lichSuTiem.HUYEN_DANG_KY_ID = group.Key.HUYEN_DANG_KY_ID;
                        lichSuTiem.XA_DANG_KY_ID = group.Key.XA_DANG_KY_ID;
                        lichSuTiem.THON_AP_DANG_KY_ID = group.Key.THON_AP_DANG_KY_ID;
                        lichSuTiem.TIEM_CHUNG_DAY_DU = group.Key.TIEM_CHUNG_DAY_DU;
                        lichSuTiem.NGAY_TIEM_CHUNG_DAY_DU = group.Key.NGAY_TIEM_CHUNG_DAY_DU;
                        lichSuTiem.DU_MUI_BAI_LIET = group.Key.DU_MUI_BAI_LIET;
                        lichSuTiem.NGAY_DU_MUI_BAI_LIET = group.Key.NGAY_DU_MUI_BAI_LIET;
                        lichSuTiem.TRE_DUOC_BAO_VE_UVSS = group.Key.TRE_DUOC_BAO_VE_UVSS;
                        lichSuTiem.NGAY_BVUVSS = group.Key.NGAY_BVUVSS;
                        lichSuTiem.NGUNG_THEO_DOI = group.Key.NGUNG_THEO_DOI;
                        lichSuTiem.DT_IS_ACTIVE = group.Key.DT_IS_ACTIVE;
                        lichSuTiem.LST_IS_ACTIVE = group.Key.LST_IS_ACTIVE;
                        lichSuTiem.LICH_SU_MANG_THAI_ID = group.Key.LICH_SU_MANG_THAI_ID;
                        lichSuTiem.IPV = group.Key.IPV;
                        lichSuTiem.THU_TU_IPV = group.Key.THU_TU_IPV;
                        lichSuTiem.DPT_VGB_HIB = group.Key.DPT_VGB_HIB;
                        lichSuTiem.THU_TU_DPT_VGB_HIB = group.Key.THU_TU_DPT_VGB_HIB;
                        lichSuTiem.PHAN_UNG_CHA_ID = group.Key.PHAN_UNG_CHA_ID;
                        lichSuTiem.NGAY_PHAN_UNG = group.Key.NGAY_PHAN_UNG;
                        // The list is created fresh per record, so antigen items never leak
                        // between records.
                        lichSuTiem.LICH_SU_TIEM_KHANG_NGUYEN = new List<LichSuTiemKhangNguyenDongBo>();
                        // GroupBy keeps the source order inside a group, so items follow the order
                        // the rows came back from the query.
                        foreach (var lstkn in group)
                        {
                            var itemLSTKN = new LichSuTiemKhangNguyenDongBo();
                            itemLSTKN.KHANG_NGUYEN_ID = lstkn.KHANG_NGUYEN_ID;
                            itemLSTKN.THU_TU_MUI_TIEM_KHANG_NGUYEN = lstkn.THU_TU_MUI_TIEM_KHANG_NGUYEN;
                            lichSuTiem.LICH_SU_TIEM_KHANG_NGUYEN.Add(itemLSTKN);
                        }
                        // Objects are added in the order their groups first appeared in the
                        // result.
                        newResult.Add(lichSuTiem);
                    }
                    return newResult;
                }
                else
                {
                    // This branch is reached only when the query returned no rows, so it yields an
                    // empty list.
                    return result.ToList();
                }
            }
        }


        /// <summary>
        /// Loads every vaccination record with its antigen rows for the given subject ids, with no
        /// date or province filter, as flat rows. LICH_SU_TIEM_KHANG_NGUYEN is left unset, and each
        /// row carries a Key column instead.
        /// </summary>
        private async Task<List<DoiTuongLichSuTiemBo>> LayDsDoiTuongLichSuTiemKhangNguyenDongBo(List<decimal> DoiTuongIds)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();

                // Key concatenates DOI_TUONG_ID, LICH_SU_TIEM_ID, KHANG_NGUYEN_ID and STT as text
                // with no separator, so 12, 345, 6 and 1 give 1234561. Unlike the date loader,
                // VGBSS_24H comes from the antigen table, HINH_THUC_TIEM_CHUNG has no NVL default,
                // and region t is joined on the record's TINH_ID rather than the subject's. This
                // query selects no IPV, DPT or reaction columns.
                var query = @"SELECT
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
	                                lst.IS_ACTIVE as LST_IS_ACTIVE
                                FROM
	                                DOI_TUONG_2 dt
	                                JOIN LICH_SU_TIEM_2 lst ON dt.DOI_TUONG_2_ID = lst.DOI_TUONG_ID
                                    JOIN TINH t on t.TINH_ID = lst.TINH_ID
                                    JOIN TINH tdk on tdk.TINH_ID = dt.TINH_DANG_KY_ID
                                    JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
	                                JOIN COSOTIEMCHUNG cs ON dt.CO_SO_ID = cs.COSO_ID
	                                JOIN COSOTIEMCHUNG cst on lst.CO_SO_ID = cst.COSO_ID
	                                WHERE
                                dt.DOI_TUONG_2_ID in :DoiTuongIds
                                AND dt.IS_ACTIVE = 0 ";

                // Dapper expands the DoiTuongIds list into one bind parameter per element for the
                // IN clause.
                var result = await connection.QueryAsync<DoiTuongLichSuTiemBo>(query, new
                {
                    DoiTuongIds = DoiTuongIds
                });
                connection.Close();
                // One element is returned per antigen row, so a record with three antigen rows
                // appears three times.
                return result.ToList();
            }
        }

        /// <summary>
        /// Removes from the configured history index, type lich_su_tiem, every document whose
        /// DOI_TUONG_ID matches doiTuongId.
        /// </summary>
        private async Task XoaDuLieuDoiTuongLichSuTiemElastic(decimal doiTuongId)
        {
            var client = GetElasticClient();
            // The index name comes from AppSettings, so the key must be present; a missing key
            // yields null and ToString throws NullReferenceException.
            string defaultIndex = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_LICH_SU_TIEM_INDEX].ToString();
            // Match runs a full-text match against the decimal rendered as a string, and every
            // matching document in the index is deleted.
            client.DeleteByQuery<DoiTuongBO>(query => query
                .Index(defaultIndex)
                .Type("lich_su_tiem")
                .Query(q => q.Match(m => m.Field(f => f.DOI_TUONG_ID).Query(doiTuongId.ToString()))));
        }

        /// <summary>
        /// Sends the records to Elasticsearch in a single bulk request through the low-level
        /// client, then passes the response to KiemTraKetQuaBulk.
        /// </summary>
        private async Task DongBoDuLieuDoiTuongLichSuTiemSangElasticSearch(List<DoiTuongLichSuTiemBo> dsDoiTuongLichSuTiem)
        {
            // The server address is read from AppSettings, and the Uri constructor throws if that
            // value is null or malformed.
            var elasticSearchServer = new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER]);
            // Each call builds its own connection configuration with basic authentication rather
            // than reusing the client from GetElasticClient.
            var connectionConfiguration = new ConnectionConfiguration(elasticSearchServer).BasicAuthentication("elastic", "<ELASTICSEARCH_PASSWORD>");
            var clientX = new ElasticLowLevelClient(connectionConfiguration);
            // BuildDoiTuongLichSuTiemBulkData turns the list into the body items for the bulk
            // request.
            var tasks = BuildDoiTuongLichSuTiemBulkData(dsDoiTuongLichSuTiem);
            // PostData.MultiJson writes each item as its own JSON line, as the bulk endpoint's
            // newline-delimited format expects. The whole list goes out as one request.
            KiemTraKetQuaBulk(await clientX.BulkAsync<StringResponse>(PostData.MultiJson(tasks)));
        }

    }
}

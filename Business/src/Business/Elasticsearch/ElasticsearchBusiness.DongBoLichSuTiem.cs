/*
 * Copies vaccination history from the Oracle database into Elasticsearch, one person's document at
 * a time. DongBoLichSuTiem takes a time window that runs from the stored last sync time to the
 * database's current time. It loads the full shot list and the antigen list of every person logged
 * as changed in that window, groups the rows per person, and sends bulk partial updates that
 * overwrite those arrays on the person's document; an IPV step follows in the same way. The
 * processed change rows are cleared and the new sync time is saved only after every step has run,
 * so an exception leaves the window to be read again. The paged overloads choose people by an id
 * range in a separate sync table, and CovidBuildBulkData turns COVID records into create, update
 * or delete bulk lines for another index.
 */
using Business.CommonBusiness.Elasticsearch;
using Business.CommonHelper;
using Dapper;
using Elasticsearch.Net;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business.Elasticsearch
{
    public partial class ElasticsearchBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Hàm xây dựng dữ liệu bulk để dồng bộ mongodb
        /// </summary>
        /// <param name="dsDoiTuong"></param>
        /// <returns></returns>
        private object[] CovidBuildBulkData(List<DoiTuongCovidBO> dsDoiTuong)
        {
            // If the setting is missing, AppSettings returns null and ToString throws before any
            // bulk line is built.
            var defaultCovidIdx = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_COVID_INDEX].ToString();
            var bulkData = new List<object>();
            foreach (var doiTuong in dsDoiTuong)
            {
                // ACTION_TYPE picks the bulk operation: 1 builds create, 2 builds update, 3 builds
                // delete. Any other value adds nothing for that person.
                if (doiTuong.ACTION_TYPE == 1)
                {
                    // A create action fails for that item if a document with this id already
                    // exists in the index; the next element added is the source document that
                    // belongs to this action line.
                    bulkData.Add(new
                    {
                        create = new
                        {
                            _index = defaultCovidIdx,
                            _type = "doi_tuong_2_covid",
                            _id = doiTuong.DOI_TUONG_2_ID.ToString()
                        }
                    });
                    // The whole record object is serialized as the new document, so every public
                    // property it has is stored, ACTION_TYPE included.
                    bulkData.Add(doiTuong);
                }
                // tạo mới
                else if (doiTuong.ACTION_TYPE == 2)
                {
                    // The action line and the doc line after it must stay adjacent, because the
                    // bulk API reads them as a pair.
                    bulkData.Add(new
                    {
                        update = new
                        {
                            _index = defaultCovidIdx,
                            _type = "doi_tuong_2_covid",
                            _id = doiTuong.DOI_TUONG_2_ID.ToString(),
                        }
                    });
                    // Only the fields listed here are sent, so the stored document keeps any other
                    // field it already has; doc_as_upsert creates the document from this same
                    // field set when the id does not exist yet.
                    bulkData.Add(new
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
                            NGAY_BVUVSS = doiTuong.NGAY_BVUVSS,
                            DT_T_COVID = doiTuong.DT_T_COVID,
                            DU_MUI_COVID = doiTuong.DU_MUI_COVID,
                            NGAY_DU_MUI_COVID = doiTuong.NGAY_DU_MUI_COVID,
                            THE_BHYT = doiTuong.THE_BHYT,
                            HSSK_ID = doiTuong.HSSK_ID,
                            MA_DD_YTE = doiTuong.MA_DD_YTE,
                            MA_COSO_DUYET = doiTuong.MA_COSO_DUYET,
                        },
                        doc_as_upsert = true
                    });
                }
                // cập nhật - xóa
                else if (doiTuong.ACTION_TYPE == 3)
                {
                    // A delete has no source line, so this is the only branch that adds a single
                    // element. Its id comes from DOI_TUONG_ID, not DOI_TUONG_2_ID.
                    bulkData.Add(new
                    {
                        delete = new
                        {
                            _index = defaultCovidIdx,
                            _type = "doi_tuong_2_covid",
                            _id = doiTuong.DOI_TUONG_ID.ToString()
                        }
                    });
                }
            }
            // The array alternates action and body lines except after deletes, for example create,
            // update, delete gives five elements: action, doc, action, doc, action.
            return bulkData.ToArray();
        }

        /// <summary>
        /// Runs one incremental sync pass; the three history kinds are sent in sequence, and each
        /// is skipped when its query finds no person.
        /// </summary>
        public async Task DongBoLichSuTiem()
        {
            /* |--- last time sync ---|-- add to elastic --|
             * |--- Lần đồng bộ trước ---|-- Đồng bộ lần này --|
             * +----------------------+--------------------|---> time
             */
            var timeSync = await GetSysDate();
            // A null value means no time is stored yet, and the queries then start from
            // DateTime.MinValue, which takes in every change row up to timeSync.
            var lastSync = GetLastSync("LICH_SU_TIEM_SYNC_TIME");

            // The window is open at the start and closed at the end: with lastSync 10:00:00 and
            // timeSync 10:05:00, a row stamped 10:00:00 was taken by the previous pass and is
            // skipped, while one stamped 10:05:00 is taken now.
            var dsDoiTuongThayDoiLichSuTiem = await GetDsDoiTuongThayDoiLichSuTiem(lastSync, timeSync);
            if (dsDoiTuongThayDoiLichSuTiem != null && dsDoiTuongThayDoiLichSuTiem.Count > 0)
            {
                await DongBoDuLieuLichSuTiemSangElasticSearch(dsDoiTuongThayDoiLichSuTiem);
            }

            // The same lastSync and timeSync are passed to every query, so all three history kinds
            // cover exactly the same change window.
            var dsDoiTuongThayDoiLichSuTiemKhangNguyen = await GetDsDoiTuongThayDoiLichSuTiemKhangNguyen(lastSync, timeSync);
            if (dsDoiTuongThayDoiLichSuTiemKhangNguyen != null && dsDoiTuongThayDoiLichSuTiemKhangNguyen.Count > 0)
            {
                await DongDoDuLieuLichSuTiemKhangNguyenSangElasticSearch(dsDoiTuongThayDoiLichSuTiemKhangNguyen);
            }

            // Any exception thrown by these awaits ends the method before the cleanup below, so
            // the change rows and the old sync time stay in place for the next pass.
            var dsDoiTuongThayDoiLichSuIpv = await GetDsDoiTuongThayDoiLichSuIpv(lastSync, timeSync);
            if (dsDoiTuongThayDoiLichSuIpv != null && dsDoiTuongThayDoiLichSuIpv.Count > 0)
            {
                await DongBoDuLieuLichSuIpvSangElasticSearch(dsDoiTuongThayDoiLichSuIpv);
            }

            // Clean up
            XoaDuLieuDoiTuongThayDoiLichSuTiemDaDongBo(timeSync);
            // The saved timeSync becomes the next pass's exclusive lower bound; it must be saved
            // after the cleanup and the sends so that a failed pass is not marked as done.
            CapNhatThoiGianDongBoLichSuTiem(timeSync);
        }

        /// <summary>
        /// Returns one DoiTuongBO per changed person, with DOI_TUONG_2_ID and LICH_SU_TIEM set, or
        /// an empty list when the window holds no changes.
        /// </summary>
        private async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoiLichSuTiem(DateTime? lastSync, DateTime timeSync)
        {
            // Each call opens and disposes its own connection; the using block closes it even when
            // the query throws.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // Joining the change log to lich_su_tiem_2 by person returns every shot of a
                // changed person, not just the changed shots. The is_active test sits in the ON
                // clause of the LEFT JOIN, so a shot whose facility is absent or not active 0 is
                // still returned, with null facility columns.
                var query = @"SELECT DISTINCT l. VI_TRI_TIEM,
                                        l. IS_ACTIVE ,
                                        l. LO_DUNG_MOI ,
                                        l. VACXIN_ID ,
                                        l. THU_TU_MUI_TIEM ,
                                        l. LICH_SU_MANG_THAI_ID ,
                                        l. MUI_TIEM_THEO_KE_HOACH ,
                                        l. LOAI_CO_SO_TIEM ,
                                        l. VACXIN_THEO_KE_HOACH ,
                                        l. NGUOI_TAO ,
                                        l. NGUOI_SUA ,
                                        l. NGAY_TAO ,
                                        l. NGAY_SUA ,
                                        l. THEO_DOI_SAU_TIEM_ID ,
                                        l. SO_MUI_UV ,
                                        l. THU_TU_MUI_TIEM_KE_HOACH ,
                                        l. LOAI_DICH_VU ,
                                        l. LICH_SU_TIEM_ID ,
                                        l. NGAY_TIEM ,
                                        l. MUI_TIEM_ID ,
                                        l. CAN_BO_TIEM ,
                                        l. DUONG_TIEM ,
                                        l. VAT_TU_VACXIN_ID ,
                                        l. VAT_TU_DUNG_MOI_ID ,
                                        l. DOI_TUONG_ID ,
                                        l. SEO ,
                                        l. VGBSS_24H ,
                                        l. DIA_DIEM_TIEM_KHAC ,
                                        l. CO_SO_ID ,
                                        l. LO_VACXIN ,
                                        l. KE_HOACH_TIEM_ID ,
                                        l. TRANG_THAI_MUI_TIEM ,
                                        l. HINH_THUC_TIEM_CHUNG ,
                                        c.TINH_ID  AS CO_SO_TINH_ID,
                                        c.HUYEN_ID AS CO_SO_HUYEN_ID,
                                        c.XA_ID    AS CO_SO_XA_ID,
                                        c.PHANLOAI AS CO_SO_PHAN_LOAI,
                                        c.HINHTHUC AS CO_SO_HINH_THUC
                                    FROM lich_su_tiem_sync es
                                    JOIN lich_su_tiem_2 l
                                    ON es.doi_tuong_id = l.doi_tuong_id
                                    LEFT JOIN cosotiemchung c
                                    ON l.co_so_id        = c.coso_id
                                    AND c.is_active      = 0
                                    WHERE es.action_time > TO_DATE(:startTime,'dd/mm/yyyy hh24:mi:ss')
                                    AND es.action_time  <= TO_DATE(:endTime,'dd/mm/yyyy hh24:mi:ss')";
                // The dates are sent as text in dd/MM/yyyy HH:mm:ss to match the TO_DATE mask in
                // the query; both must change together, and fractional seconds are dropped.
                var dsLichSuTiem = await connection.QueryAsync<LichSuTiemBO>(query, new
                {
                    startTime = lastSync.HasValue ? lastSync.Value.ToString("dd/MM/yyyy HH:mm:ss") : DateTime.MinValue.ToString("dd/MM/yyyy HH:mm:ss"),
                    endTime = timeSync.ToString("dd/MM/yyyy HH:mm:ss")
                });
                // Dapper's QueryAsync buffers all rows by default, so the connection can be closed
                // before the rows are grouped.
                connection.Close();
                if (dsLichSuTiem != null)
                {
                    // Grouping gathers every shot of one person into one object, so each person
                    // gets one bulk entry carrying their whole shot list, not one entry per shot.
                    // A person who appears in several change rows in the window still gets each
                    // shot once, as the query returns distinct rows.
                    var dsDoiTuong = dsLichSuTiem.GroupBy(x => x.DOI_TUONG_ID);
                    var result = new List<DoiTuongBO>();
                    foreach (var dsTiem in dsDoiTuong)
                    {
                        var doiTuong = new DoiTuongBO();
                        // DOI_TUONG_ID is nullable here, but the equality join cannot return a
                        // null person id, so Key.Value has a value for every group.
                        doiTuong.DOI_TUONG_2_ID = dsTiem.Key.Value;
                        doiTuong.LICH_SU_TIEM = new List<LichSuTiemBO>();
                        foreach (var lichSuTiem in dsTiem)
                        {
                            doiTuong.LICH_SU_TIEM.Add(lichSuTiem);
                        }
                        result.Add(doiTuong);
                    }
                    return result;
                }
                // Callers test for null as well as for zero Count, so both results mean that
                // nothing is sent.
                return null;
            }
        }

        /// <summary>
        /// Paged variant: it reads the people whose id in elastic_sync falls in the range from
        /// lastDoiTuongId (exclusive) to lastDoiTuongId plus size (inclusive), with the change log
        /// and the time window left out.
        /// </summary>
        private async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoiLichSuTiem(decimal lastDoiTuongId, int size)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The range is on id values, not a row count: with lastDoiTuongId 1000 and size
                // 500, the ids 1001 to 1500 are read, so a page holds at most 500 people and fewer
                // where ids are missing. This query has no DISTINCT, unlike the time-window one.
                var query = @"SELECT l. VI_TRI_TIEM,
                                        l. IS_ACTIVE ,
                                        l. LO_DUNG_MOI ,
                                        l. VACXIN_ID ,
                                        l. THU_TU_MUI_TIEM ,
                                        l. LICH_SU_MANG_THAI_ID ,
                                        l. MUI_TIEM_THEO_KE_HOACH ,
                                        l. LOAI_CO_SO_TIEM ,
                                        l. VACXIN_THEO_KE_HOACH ,
                                        l. NGUOI_TAO ,
                                        l. NGUOI_SUA ,
                                        l. NGAY_TAO ,
                                        l. NGAY_SUA ,
                                        l. THEO_DOI_SAU_TIEM_ID ,
                                        l. SO_MUI_UV ,
                                        l. THU_TU_MUI_TIEM_KE_HOACH ,
                                        l. LOAI_DICH_VU ,
                                        l. LICH_SU_TIEM_ID ,
                                        l. NGAY_TIEM ,
                                        l. MUI_TIEM_ID ,
                                        l. CAN_BO_TIEM ,
                                        l. DUONG_TIEM ,
                                        l. VAT_TU_VACXIN_ID ,
                                        l. VAT_TU_DUNG_MOI_ID ,
                                        l. DOI_TUONG_ID ,
                                        l. SEO ,
                                        l. VGBSS_24H ,
                                        l. DIA_DIEM_TIEM_KHAC ,
                                        l. CO_SO_ID ,
                                        l. LO_VACXIN ,
                                        l. KE_HOACH_TIEM_ID ,
                                        l. TRANG_THAI_MUI_TIEM ,
                                        l. HINH_THUC_TIEM_CHUNG ,
                                        c.TINH_ID  AS CO_SO_TINH_ID,
                                        c.HUYEN_ID AS CO_SO_HUYEN_ID,
                                        c.XA_ID    AS CO_SO_XA_ID,
                                        c.PHANLOAI AS CO_SO_PHAN_LOAI,
                                        c.HINHTHUC AS CO_SO_HINH_THUC
                                    FROM elastic_sync es
                                    JOIN lich_su_tiem_2 l
                                    ON es.id = l.doi_tuong_id
                                    LEFT JOIN cosotiemchung c
                                    ON l.co_so_id        = c.coso_id
                                    AND c.is_active      = 0
                                    WHERE es.id > :minDoiTuongId and es.id <= :minDoiTuongId + :pageSize";
                // The same parameter is used twice in the SQL, for the lower bound and inside the
                // sum for the upper bound.
                var dsLichSuTiem = await connection.QueryAsync<LichSuTiemBO>(query, new
                {
                    minDoiTuongId = lastDoiTuongId,
                    pageSize = size
                });
                connection.Close();
                if (dsLichSuTiem != null)
                {
                    // Grouping works as in the time-window overload, giving one object per person
                    // with their whole shot list.
                    var dsDoiTuong = dsLichSuTiem.GroupBy(x => x.DOI_TUONG_ID);
                    var result = new List<DoiTuongBO>();
                    foreach (var dsTiem in dsDoiTuong)
                    {
                        var doiTuong = new DoiTuongBO();
                        // Here too the inner join on es.id keeps null person ids out, so Key.Value
                        // is always set.
                        doiTuong.DOI_TUONG_2_ID = dsTiem.Key.Value;
                        doiTuong.LICH_SU_TIEM = new List<LichSuTiemBO>();
                        foreach (var lichSuTiem in dsTiem)
                        {
                            doiTuong.LICH_SU_TIEM.Add(lichSuTiem);
                        }
                        result.Add(doiTuong);
                    }
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// Đồng bộ dữ liệu lịch sử thay đổi dữ liệu tiêm sang elasticsearch
        /// </summary>
        /// <param name="dsDoiTuong"></param>
        /// <returns></returns>
        private async Task DongBoDuLieuLichSuTiemSangElasticSearch(List<DoiTuongBO> dsDoiTuong)
        {
            // A new low-level client is built on each call from the configured server address;
            // nothing is cached between calls.
            ElasticLowLevelClient client = new ElasticLowLevelClient(new ConnectionConfiguration(
                                            new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER])));
            // The bulk body holds two lines per person, an update action and its doc.
            var bulkData = BuildLichSuTiemBulkData(dsDoiTuong);
            // The response is read, so a failed request or per-item failures inside the bulk reply
            // raise here.
            var response = await client.BulkAsync<StringResponse>(PostData.MultiJson(bulkData));
            KiemTraKetQuaBulk(response);
        }

        /// <summary>
        /// Hàm xây dựng dữ liệu bulk để dồng bộ elasticsearch
        /// </summary>
        /// <param name="dsDoiTuong"></param>
        /// <returns></returns>
        private object[] BuildLichSuTiemBulkData(List<DoiTuongBO> dsDoiTuong)
        {
            // Writes go to the main default index under type doi_tuong_2, which is different from
            // the COVID index used by CovidBuildBulkData.
            var defaultIdx = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            var bulkData = new List<object>();
            foreach (var doiTuong in dsDoiTuong)
            {
                // The document id is DOI_TUONG_2_ID, which the query methods fill from the
                // DOI_TUONG_ID of the history rows.
                bulkData.Add(new
                {
                    update = new
                    {
                        _index = defaultIdx,
                        _type = "doi_tuong_2",
                        _id = doiTuong.DOI_TUONG_2_ID.ToString(),
                    }
                });
                // A partial update: only LICH_SU_TIEM is replaced, and doc_as_upsert creates the
                // document when it does not exist yet, as for the IPV history.
                bulkData.Add(new
                {
                    doc = new
                    {
                        LICH_SU_TIEM = doiTuong.LICH_SU_TIEM
                    },
                    doc_as_upsert = true
                });
            }
            return bulkData.ToArray();
        }

        /// <summary>
        /// Paged variant for antigen rows; it takes the same id range as the shot-history page, so
        /// one lastDoiTuongId and size cover the same people in both tables.
        /// </summary>
        private async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoiLichSuTiemKhangNguyen(decimal lastDoiTuongId, int size)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // An inner join, so people in the range who have no antigen rows are not returned
                // and their documents get no update.
                var query = @"SELECT l.KHANG_NGUYEN_ID,
                                        l.STT,
                                        l.LICH_SU_TIEM_ID ,
                                        l.DOI_TUONG_ID,
                                        l.VGBSS_24H,
                                        l.STT_VGB,
                                        l.NGAY_TIEM
                                    FROM ELASTIC_SYNC es
                                    JOIN LICH_SU_TIEM_KHANG_NGUYEN l
                                    ON es.id   = l.doi_tuong_id
                                    WHERE es.id > :minDoiTuongId and es.id <= :minDoiTuongId + :pageSize";
                var dsLichSuTiem = await connection.QueryAsync<LichSuTiemKhangNguyenBO>(query, new
                {
                    minDoiTuongId = lastDoiTuongId,
                    pageSize = size
                });
                connection.Close();
                if (dsLichSuTiem != null)
                {
                    var dsDoiTuong = dsLichSuTiem.GroupBy(x => x.DOI_TUONG_ID);
                    var result = new List<DoiTuongBO>();
                    foreach (var dsTiem in dsDoiTuong)
                    {
                        var doiTuong = new DoiTuongBO();
                        // The antigen rows' DOI_TUONG_ID key is assigned directly, with no Value
                        // call, unlike the shot-history methods.
                        doiTuong.DOI_TUONG_2_ID = dsTiem.Key;
                        doiTuong.LICH_SU_TIEM_KHANG_NGUYEN = new List<LichSuTiemKhangNguyenBO>();
                        foreach (var lichSuTiem in dsTiem)
                        {
                            doiTuong.LICH_SU_TIEM_KHANG_NGUYEN.Add(lichSuTiem);
                        }
                        result.Add(doiTuong);
                    }
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// Time-window variant for antigen rows, with the same exclusive start, inclusive end and
        /// MinValue fallback as the shot-history query.
        /// </summary>
        private async Task<List<DoiTuongBO>> GetDsDoiTuongThayDoiLichSuTiemKhangNguyen(DateTime? lastSync, DateTime timeSync)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The IN subquery takes each changed person once however many change rows they
                // have, so antigen rows are not multiplied and no DISTINCT is needed.
                var query = @"SELECT l.KHANG_NGUYEN_ID,
                                        l.STT,
                                        l.LICH_SU_TIEM_ID ,
                                        l.DOI_TUONG_ID,
                                        l.VGBSS_24H,
                                        l.STT_VGB,
                                        l.NGAY_TIEM
                                    FROM LICH_SU_TIEM_KHANG_NGUYEN l
                                    WHERE l.doi_tuong_id IN (SELECT es.doi_tuong_id FROM LICH_SU_TIEM_SYNC es
                                    WHERE es.action_time > TO_DATE(:startTime,'dd/mm/yyyy hh24:mi:ss')
                                    AND es.action_time  <= TO_DATE(:endTime,'dd/mm/yyyy hh24:mi:ss'))";
                // The date format here must also stay in line with the TO_DATE mask in the query.
                var dsLichSuTiem = await connection.QueryAsync<LichSuTiemKhangNguyenBO>(query, new
                {
                    startTime = lastSync.HasValue ? lastSync.Value.ToString("dd/MM/yyyy HH:mm:ss") : DateTime.MinValue.ToString("dd/MM/yyyy HH:mm:ss"),
                    endTime = timeSync.ToString("dd/MM/yyyy HH:mm:ss")
                });
                connection.Close();
                if (dsLichSuTiem != null)
                {
                    // Groups the antigen rows per person, so each person's document gets their
                    // whole antigen list in a single update.
                    var dsDoiTuong = dsLichSuTiem.GroupBy(x => x.DOI_TUONG_ID);
                    var result = new List<DoiTuongBO>();
                    foreach (var dsTiem in dsDoiTuong)
                    {
                        var doiTuong = new DoiTuongBO();
                        doiTuong.DOI_TUONG_2_ID = dsTiem.Key;
                        doiTuong.LICH_SU_TIEM_KHANG_NGUYEN = new List<LichSuTiemKhangNguyenBO>();
                        foreach (var lichSuTiem in dsTiem)
                        {
                            doiTuong.LICH_SU_TIEM_KHANG_NGUYEN.Add(lichSuTiem);
                        }
                        result.Add(doiTuong);
                    }
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// Sends the antigen lists in one bulk request; an empty list is never passed from
        /// DongBoLichSuTiem, because it checks Count first.
        /// </summary>
        private async Task DongDoDuLieuLichSuTiemKhangNguyenSangElasticSearch(List<DoiTuongBO> dsDoiTuong)
        {
            ElasticLowLevelClient client = new ElasticLowLevelClient(new ConnectionConfiguration(
                                            new Uri(ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_SERVER])));
            var bulkData = BuildLichSuTiemKhangNguyenBulkData(dsDoiTuong);
            // As in the shot-history sync, the reply goes to KiemTraKetQuaBulk, so an error
            // reported here stops the pass before the cleanup.
            var response = await client.BulkAsync<StringResponse>(PostData.MultiJson(bulkData));
            KiemTraKetQuaBulk(response);
        }

        /// <summary>
        /// Hàm xây dựng dữ liệu bulk để dồng bộ elasticsearch
        /// </summary>
        /// <param name="dsDoiTuong"></param>
        /// <returns></returns>
        private object[] BuildLichSuTiemKhangNguyenBulkData(List<DoiTuongBO> dsDoiTuong)
        {
            // Uses the same index and type as the shot-history update, so both arrays end up on
            // the same person document.
            var defaultIdx = ConfigurationManager.AppSettings[Constant.ELASTICSEARCH_DEFAULT_INDEX].ToString();
            var bulkData = new List<object>();
            foreach (var doiTuong in dsDoiTuong)
            {
                // The update and doc lines are added as a pair for each person, in list order.
                bulkData.Add(new
                {
                    update = new
                    {
                        _index = defaultIdx,
                        _type = "doi_tuong_2",
                        _id = doiTuong.DOI_TUONG_2_ID.ToString(),
                    }
                });
                // Only LICH_SU_TIEM_KHANG_NGUYEN is replaced, which leaves LICH_SU_TIEM and the
                // other fields as they are; doc_as_upsert creates a document that holds only this
                // array if the person is not indexed yet.
                bulkData.Add(new
                {
                    doc = new
                    {
                        LICH_SU_TIEM_KHANG_NGUYEN = doiTuong.LICH_SU_TIEM_KHANG_NGUYEN
                    },
                    doc_as_upsert = true
                });
            }
            return bulkData.ToArray();
        }
    }
}

/*
 * Rebuilds reporting copies of vaccination history for people queued in doi_tuong_report_sync,
 * working in batches. TongHopDuLieu fixes a cutoff time, then repeatedly reads up to 100 ids
 * queued at or before it, refreshes their Elasticsearch data, deletes and re-inserts their rows in
 * lich_su_tiem_2_full and lich_su_tiem_khang_nguyen_full from doi_tuong_2, lich_su_tiem_2 and the
 * vaccine antigen tables, and finally deletes their queue entries. Each helper opens and closes
 * its own connection from GetDbConnection, with no transaction spanning the steps, so a failure
 * midway leaves earlier steps applied. The loop moves forward only because the last step removes
 * the ids it just read.
 */
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    /// <summary>
    /// The object type argument ties the class to no entity; every query here is raw SQL run
    /// through Dapper on connections from GetDbConnection.
    /// </summary>
    public class TcmrReportJobBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Tổng hợp dữ liệu từ 
        /// DOI_TUONG_2
        /// LICH_SU_TIEM_2
        /// báo cáo có bảng tính tăng tốc độ
        /// </summary>
        public async Task TongHopDuLieu()
        {
            //tag một thời điểm (mục đích để tổng hợp dữ liệu tại 1 thời điểm cụ thể trong source dữ liệu nguồn, tránh cuốn chiếu liên tục)
            DateTime currentDate = DateTime.Now;

            //Tổng hợp để đồng bộ lên EL bằng cách phân trang theo 100
            var elasticBusiness = new Elasticsearch.ElasticsearchBusiness();

            // The loop ends only when a fetch comes back empty, which depends on the final step
            // deleting the batch's queue entries. Entries queued after currentDate are never
            // fetched, so changes arriving during the run cannot keep the loop going. Example: 250
            // queued entries for distinct people at the cutoff are handled as 100, 100 and 50, and
            // the fourth fetch returns nothing.
            while(true)
            {
                // Every page uses the same cutoff, read once before the loop. A person with
                // several queued entries can appear more than once in a page, and the IN lists
                // below accept repeated ids.
                var changedDoiTuongIds = await GetDsDoiTuongThayDoi(currentDate, 100);

                if (changedDoiTuongIds == null || changedDoiTuongIds.Count == 0)
                    break;

                // The batch's index entries are cleared and then re-synced. Both calls finish
                // before any table below is rebuilt, so if either throws, the tables and the queue
                // stay untouched for this batch.
                await elasticBusiness.XoaLichSuTiemElastic(changedDoiTuongIds);

                await elasticBusiness.DongBoLichSuTiemElastic(changedDoiTuongIds);

                // Each rebuild is a delete followed by an insert-select that does not check for
                // existing rows. The delete must run first, or a rerun would duplicate every row
                // for these people.
                await XoaDuLieuLichSuTiemFull(changedDoiTuongIds);
                await TongHopDuLieuLichSuTiemFull(changedDoiTuongIds);
                // The antigen table is rebuilt the same way. Its insert reads lich_su_tiem_2
                // directly, not lich_su_tiem_2_full, so this pair does not depend on the pair
                // above.
                await XoaDuLieuTongHopLichSuTiemKhangNguyenFull(changedDoiTuongIds);
                await TongHopDuLieuLichSuTiemKhangNguyenFull(changedDoiTuongIds);

                // Sync entries are cleared only after the index calls and table rebuilds finish. If any throws,
                // the entries stay and the same people are picked up again next run. A person
                // changed again after currentDate loses that newer entry too, because the delete
                // matches by id only, not by action_time.
                await XoaDoiTuongThayDoiSauKhiDaTongHop(changedDoiTuongIds);
            }
        }

        /// <summary>
        /// Lấy danh sách đối tượng bị thay đổi để đồng bộ
        /// </summary>
        public async Task<List<decimal>> GetDsDoiTuongThayDoi(DateTime currentDate, int pageSize)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                // The connection is opened before Dapper runs. Disposal at the end of the using
                // block also closes it if the query throws.
                connection.Open();

                // The oldest queued entries come first, and the cutoff is inclusive. FETCH FIRST
                // and the colon-prefixed binds are Oracle syntax. Nothing groups by doi_tuong_id,
                // so the same person is returned once per queued entry.
                string sql = @"SELECT
                                    doi_tuong_id
                                FROM
                                    doi_tuong_report_sync
                                WHERE
                                    action_time <= :currentDate
                                ORDER BY
                                    action_time
                                FETCH FIRST :pageSize ROWS ONLY";

                var parameters = new DynamicParameters();
                parameters.Add("currentDate", currentDate);
                // pageSize binds into FETCH FIRST. A value of 0 fetches nothing, which
                // TongHopDuLieu would treat as no work left.
                parameters.Add("pageSize", pageSize);
                // Ids are read as decimal and passed back unchanged as the id list for every later
                // step.
                var result = await connection.QueryAsync<decimal>(sql, parameters);
                connection.Close();
                return result.ToList();
            }
        }       

        /// <summary>
        /// Xóa dữ liệu cũ LICH_SU_TIEM_2_FULL của các đối tượng bị thay đổi
        /// </summary>
        public async Task XoaDuLieuLichSuTiemFull(List<decimal> doiTuongIds)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Dapper expands the array bound to :doiTuongIds into one bind per element inside
                // the IN list. With pages of 100, this stays well under Oracle's limit of 1000
                // expressions in an IN list.
                string sqlDelete = @"DELETE FROM lich_su_tiem_2_full WHERE doi_tuong_id IN :doiTuongIds";

                var parameters = new DynamicParameters();
                parameters.Add("doiTuongIds", doiTuongIds.ToArray());

                // The delete runs through QueryAsync, and its empty result is discarded, so no
                // count of removed rows is kept.
                await connection.QueryAsync<decimal>(sqlDelete, parameters);
                connection.Close();
            }
        }

        /// <summary>
        /// Tổng hợp dữ liệu LICH_SU_TIEM_2_FULL của các đối tượng bị thay đổi
        /// </summary>
        public async Task TongHopDuLieuLichSuTiemFull(List<decimal> doiTuongIds)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Copies each lich_su_tiem_2 row of the batch into lich_su_tiem_2_full and adds
                // TINH/HUYEN/XA_DANG_KY_ID, is_ACTIVE, CO_SO_ID and NGAY_SINH from doi_tuong_2.
                // Only pairs where both is_active columns equal 0 are copied, so DT_ACTIVE is
                // always 0 here. A person whose doi_tuong_2 row has another is_active value gets
                // no rows after the preceding delete. A null NGAY_TIEM becomes the fixed default
                // date, and a null person CO_SO_ID becomes 0.
                string sql = @"insert into LICH_SU_TIEM_2_FULL(
                                                LICH_SU_TIEM_ID,
                                                NGAY_TIEM,
                                                MUI_TIEM_ID,
                                                CAN_BO_TIEM,
                                                DUONG_TIEM,
                                                VAT_TU_VACXIN_ID,
                                                VAT_TU_DUNG_MOI_ID,
                                                DOI_TUONG_ID,
                                                SEO,
                                                TRANG_THAI_MUI_TIEM,
                                                VGBSS_24H,
                                                DIA_DIEM_TIEM_KHAC,
                                                HUYEN_ID,
                                                CO_SO_ID,
                                                LO_VACXIN,
                                                KE_HOACH_TIEM_ID,
                                                LOAI_DICH_VU,
                                                XA_THUONG_TRU_ID,
                                                HUYEN_THUONG_TRU_ID,
                                                TINH_THUONG_TRU_ID,
                                                VI_TRI_TIEM,
                                                IS_ACTIVE,
                                                LO_DUNG_MOI,
                                                VACXIN_ID,
                                                THU_TU_MUI_TIEM,
                                                LICH_SU_MANG_THAI_ID,
                                                MUI_TIEM_THEO_KE_HOACH,
                                                LOAI_CO_SO_TIEM,
                                                VACXIN_THEO_KE_HOACH,
                                                THU_TU_MUI_TIEM_KE_HOACH,
                                                NGUOI_TAO,
                                                NGUOI_SUA,
                                                NGAY_TAO,
                                                NGAY_SUA,
                                                THEO_DOI_SAU_TIEM_ID,
                                                SO_MUI_UV,
                                                TINH_DANG_KY_ID,
                                                HUYEN_DANG_KY_ID,
                                                XA_DANG_KY_ID,
                                                HINH_THUC_TIEM_CHUNG,
                                                XA_ID,
                                                TINH_ID,
                                                STT_DPT,
                                                DT_ACTIVE,
                                                DT_CO_SO_ID,
                                                NGAY_SINH        
                                            )
                                            SELECT 
                                                lst.LICH_SU_TIEM_ID,
                                                NVL( lst.NGAY_TIEM, TO_DATE('01/01/1970', 'DD/MM/YYYY')), 
                                                lst.MUI_TIEM_ID, 
                                                lst.CAN_BO_TIEM, 
                                                lst.DUONG_TIEM, 
                                                lst.VAT_TU_VACXIN_ID, 
                                                lst.VAT_TU_DUNG_MOI_ID,
                                                lst.DOI_TUONG_ID,
                                                lst.SEO, 
                                                lst.TRANG_THAI_MUI_TIEM, 
                                                lst.VGBSS_24H, 
                                                lst.DIA_DIEM_TIEM_KHAC, 
                                                lst.HUYEN_ID, 
                                                lst.CO_SO_ID,
                                                lst.LO_VACXIN, 
                                                lst.KE_HOACH_TIEM_ID,
                                                lst.LOAI_DICH_VU,
                                                lst.XA_THUONG_TRU_ID,
                                                lst.HUYEN_THUONG_TRU_ID, 
                                                lst.TINH_THUONG_TRU_ID,
                                                lst.VI_TRI_TIEM,
                                                lst.IS_ACTIVE,
                                                lst.LO_DUNG_MOI, 
                                                lst.VACXIN_ID, 
                                                lst.THU_TU_MUI_TIEM,
                                                lst.LICH_SU_MANG_THAI_ID,
                                                lst.MUI_TIEM_THEO_KE_HOACH,
                                                lst.LOAI_CO_SO_TIEM,
                                                lst.VACXIN_THEO_KE_HOACH,
                                                lst.THU_TU_MUI_TIEM_KE_HOACH, 
                                                lst.NGUOI_TAO,
                                                lst.NGUOI_SUA, 
                                                lst.NGAY_TAO, 
                                                lst.NGAY_SUA, 
                                                lst.THEO_DOI_SAU_TIEM_ID,
                                                lst.SO_MUI_UV,
                                                d.TINH_DANG_KY_ID,
                                                d.HUYEN_DANG_KY_ID, 
                                                d.XA_DANG_KY_ID,
                                                lst.HINH_THUC_TIEM_CHUNG,
                                                lst.XA_ID, 
                                                lst.TINH_ID, 
                                                lst.STT_DPT,
                                                d.is_ACTIVE,
                                                nvl(d.CO_SO_ID, 0 ),
                                                d.NGAY_SINH
                                                FROM            
                                                    doi_tuong_2 d
                                                    join lich_su_tiem_2 lst on lst.doi_tuong_id = d.doi_tuong_2_id            
                                                where d.doi_tuong_2_id in :doiTuongIds and d.is_active = 0 and lst.is_active = 0";

                var parameters = new DynamicParameters();
                // The same id array drives the insert filter, so the rows inserted cover exactly
                // the people whose rows the delete above removed.
                parameters.Add("doiTuongIds", doiTuongIds.ToArray());

                await connection.QueryAsync<decimal>(sql, parameters);
                connection.Close();
            }
        }

        /// <summary>
        /// Xóa dữ liệu cũ thuộc bảng LICH_SU_TIEM_KHANG_NGUYEN_FULL
        /// </summary>
        public async Task XoaDuLieuTongHopLichSuTiemKhangNguyenFull(List<decimal> doiTuongIds)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // This clears the batch's antigen rows so the insert that follows does not add a
                // second copy of them.
                string sql = @"DELETE FROM lich_su_tiem_khang_nguyen_full WHERE doi_tuong_id IN :doiTuongIds";

                var parameters = new DynamicParameters();
                parameters.Add("doiTuongIds", doiTuongIds.ToArray());

                await connection.QueryAsync<decimal>(sql, parameters);
                connection.Close();
            }
        }

        /// <summary>
        /// Tổng hợp dữ liệu bảng lich_su_tiem_khang_nguyen_full
        /// </summary>
        public async Task TongHopDuLieuLichSuTiemKhangNguyenFull(List<decimal> doiTuongIds)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Writes one row per shot per antigen: a lich_su_tiem_2 row whose vaccine maps to
                // two antigens in vacxin_khang_nguyen yields two rows. Only rows where every
                // joined is_active equals 0 and trang_thai_mui_tiem equals 2 are kept. stt numbers
                // each person's shots per antigen by ngay_tiem, so three matching shots for one
                // antigen get 1, 2 and 3. Oracle sorts a null ngay_tiem last by default, so an
                // undated shot gets the highest stt yet is stored with the fixed default date.
                // Shots with equal dates have no fixed order.
                string sql = @"INSERT INTO lich_su_tiem_khang_nguyen_full (
                                                doi_tuong_id,
                                                lich_su_tiem_id,
                                                khang_nguyen_id,
                                                stt,
                                                ngay_tiem,
                                                lst_active,
                                                trang_thai_mui_tiem,
                                                vac_xin_id,
                                                co_so_id,
                                                dt_active,
                                                ngay_sinh,
                                                ngung_theo_doi,
                                                xa_dang_ky_id,
                                                huyen_dang_ky_id,
                                                tinh_dang_ky_id,
                                                vgbss_24h
                                            )
                                                SELECT
                                                    doi_tuong_id,
                                                    lich_su_tiem_id,
                                                    khang_nguyen_id,
                                                    ROW_NUMBER() OVER(
                                                        PARTITION BY doi_tuong_id, khang_nguyen_id
                                                        ORDER BY
                                                            ngay_tiem
                                                    ) AS stt,
                                                    nvl(ngay_tiem, TO_DATE('01/01/1970', 'DD/MM/YYYY')) AS ngay_tiem,
                                                    lst_active,
                                                    trang_thai_mui_tiem,
                                                    vacxin_id AS vac_xin_id,
                                                    co_so_id,
                                                    dt_active,
                                                    ngay_sinh,
                                                    ngung_theo_doi,
                                                    xa_dang_ky_id,
                                                    huyen_dang_ky_id,
                                                    tinh_dang_ky_id,
                                                    vgbss_24h
                                                FROM
                                                    (
                                                        SELECT
                                                            lst.doi_tuong_id,
                                                            c.khang_nguyen_id,
                                                            lst.ngay_tiem,
                                                            lst.lich_su_tiem_id,
                                                            lst.is_active   AS lst_active,
                                                            lst.trang_thai_mui_tiem,
                                                            lst.vacxin_id,
                                                            lst.co_so_id,
                                                            d.is_active     AS dt_active,
                                                            d.ngay_sinh,
                                                            d.ngung_theo_doi,
                                                            d.xa_dang_ky_id,
                                                            d.huyen_dang_ky_id,
                                                            d.tinh_dang_ky_id,
                                                            lst.vgbss_24h
                                                        FROM
                                                            lich_su_tiem_2              lst
                                                            JOIN vacxin_2               vx ON lst.vacxin_id = vx.vacxin_id
                                                            JOIN vacxin_khang_nguyen    c ON c.vacxin_id = vx.vacxin_id
                                                            JOIN doi_tuong_2            d ON d.doi_tuong_2_id = lst.doi_tuong_id
                                                        WHERE
                                                            lst.is_active = 0
                                                            AND vx.is_active = 0
                                                            AND c.is_active = 0
                                                            AND lst.trang_thai_mui_tiem = 2                
                                                        and d.doi_tuong_2_id IN :doiTuongIds
                                                            AND d.is_active = 0
                                                    ) b";

                var parameters = new DynamicParameters();
                parameters.Add("doiTuongIds", doiTuongIds.ToArray());

                // The window numbering is computed inside this one statement from the source
                // tables, so rows already in the target table never affect stt.
                await connection.QueryAsync<decimal>(sql, parameters);
                connection.Close();
            }
        }

        /// <summary>
        /// Xóa những đối tượng bị thay đổi sau khi đã tổng hợp lại
        /// </summary>
        public async Task XoaDoiTuongThayDoiSauKhiDaTongHop(List<decimal> doiTuongIds)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Removing these entries is what makes the next fetch in TongHopDuLieu return
                // fresh ids or nothing, which ends the loop.
                string sql = @"DELETE FROM DOI_TUONG_REPORT_SYNC WHERE DOI_TUONG_ID IN :doiTuongIds";
                var parameters = new DynamicParameters();

                parameters.Add("doiTuongIds", doiTuongIds.ToArray());

                await connection.QueryAsync<decimal>(sql, parameters);
                connection.Close();
            }
        }
    }
}

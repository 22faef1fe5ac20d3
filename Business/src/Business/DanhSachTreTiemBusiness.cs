/*
 * Manages DANH_SACH_TRE_TIEM records, where IS_ACTIVE 0 means active and 1 means soft-deleted.
 * Deletion never removes rows: it sets IS_ACTIVE to 1 and passes the record to the inherited Save.
 * The plan-wide delete also clears related invitation messages through TinNhanMoiTiemOrcBusiness.
 * Lookups use LINQ over the shared context. GetDsDoiTuongMoiTiem builds raw Oracle SQL run through
 * Dapper, with an optional filter on THON_AP that is added only when IDs are given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;

namespace Business.Business
{
    public partial class DanhSachTreTiemBusiness : GenericBussiness<DANH_SACH_TRE_TIEM>
    {
        public DanhSachTreTiemBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// Finds the active records of every plan detail under the plan, then marks each one
        /// deleted and deletes its messages. It reports the outcome as a Vietnamese status string
        /// instead of throwing. Each record goes through its own Save call, so if an exception
        /// occurs partway, the records already handled stay changed. The long objectId widens
        /// implicitly to the decimal parameter.
        /// </summary>
        public string DeleteDanhSachTreTiemByKeHoachTiemID(long objectId, UserInfoBO user = null)
        {
            // 1 is the deleted marker; every query in this class selects only IS_ACTIVE == 0.
            var DA_XOA = (short)1;
            var result = string.Empty;
            var tinNhanMoiTiemBusiness = new TinNhanMoiTiemOrcBusiness();
            try
            {
                var dsttList = GetDanhSachTreTiemTrongKeHoachTiemAllIsActive(objectId);
                if (dsttList != null && dsttList.Count > 0)
                {
                    foreach (var dstt in dsttList)
                    {
                        if (dstt != null)
                        {
                            dstt.IS_ACTIVE = DA_XOA;
                            Save(dstt);
                            // Runs once per record, after that record's Save, so messages are
                            // removed only for records that were marked deleted.
                            tinNhanMoiTiemBusiness.DeleteByDanhSachTreTiemId(dstt.DANH_SACH_TRE_TIEM_ID);
                        }
                    }
                    result = "Xóa Trẻ tiêm thành công";
                }
                else
                {
                    // Also returned when the plan has no active records, which covers an unknown
                    // plan ID.
                    result = "Không có trẻ tiêm nào trong hệ thống";
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed here; callers can tell failure from success only by
                // the returned text.
                log.Error(ex.Message + "\n" + ex.StackTrace);
                result = "Có lỗi khi xóa trẻ tiêm";
            }
            return result;
        }

        /// <summary>
        /// Matches records to the plan through the KE_HOACH_TIEM_CHI_TIET join, because records
        /// hold only the detail ID. The detail's own IS_ACTIVE is not checked, so records under
        /// inactive details are included.
        /// </summary>
        public List<DANH_SACH_TRE_TIEM> GetDanhSachTreTiemTrongKeHoachTiemAllIsActive(decimal KE_HOACH_TIEM_ID)
        {
            var query = from dst in context.DANH_SACH_TRE_TIEM
                        join khtct in context.KE_HOACH_TIEM_CHI_TIET on dst.KE_HOACH_TIEM_CHI_TIET_ID equals khtct.KE_HOACH_TIEM_CHI_TIET_ID
                        where khtct.KE_HOACH_TIEM_ID == KE_HOACH_TIEM_ID
                        && dst.IS_ACTIVE == 0
                        select dst;
            // A LINQ query expression is never null, so callers always get a list, which is empty
            // when nothing matches.
            if (query != null)
                return query.ToList();
            else
                return null;
        }

        public List<DANH_SACH_TRE_TIEM> GetListByKeHoachTiemChiTietID(decimal KeHoachTiemChiTietID)
        {
            // Selects active records of a single plan detail.
            var models = All.Where(o => o.KE_HOACH_TIEM_CHI_TIET_ID == KeHoachTiemChiTietID && o.IS_ACTIVE == 0);

            return models.ToList();
        }

        public void DeleteByKeHoachTiemChiTietAndDoiTuong(decimal KeHoachTiemChiTietID, decimal DoiTuongID)
        {
            var obj = (short)1;
            // FirstOrDefault marks only one match; if several active records share the same detail
            // and DOI_TUONG, the rest stay active. When nothing matches, the method does nothing.
            var model = All.FirstOrDefault(o =>
                o.IS_ACTIVE == 0 && o.KE_HOACH_TIEM_CHI_TIET_ID == KeHoachTiemChiTietID && o.DOI_TUONG_ID == DoiTuongID);
            if (model != null)
            {
                model.IS_ACTIVE = obj;
                Save(model);
            }
        }

        /// <summary>
        /// Takes a record the caller already loaded, skipping the lookup, and also stamps the
        /// modifier and modification time. A null argument is ignored.
        /// </summary>
        public void DeleteByKeHoachTiemChiTietAndDoiTuongNew(DANH_SACH_TRE_TIEM dsTreTiemOld, decimal userId)
        {
            var obj = (short)1;
            if (dsTreTiemOld != null)
            {
                dsTreTiemOld.IS_ACTIVE = obj;
                dsTreTiemOld.NGAY_SUA = DateTime.Now;
                dsTreTiemOld.NGUOI_SUA = userId;
                Save(dsTreTiemOld);
            }
        }

        public List<DoiTuongMoiTiemBO> GetDsDoiTuongMoiTiem(decimal KeHoachTiemID, List<int> dsVacxinIds = null, int[] dsThonApIds = null)
        {
            // DISTINCT is needed because the LEFT JOIN to DANH_SACH_VACXIN_TIEM can produce one
            // row per vaccine line. THON_AP_ID is -2 when the DOI_TUONG belongs to a different
            // CO_SO than the plan, and -1 when no THON_AP is registered. GIO_TIEM maps
            // THOI_GIAN_TIEM 1 to 08:00 and 2 to 13:30; any other value gives null. DS_VACXIN_ID
            // is a comma list such as "3,8", or -1 when empty. Only subscriptions that are active,
            // unlocked, unexpired and have messages left qualify, and only records not yet invited
            // (DA_MOI_TIEM null or 0).
            var sql = @"SELECT distinct dstt.DANH_SACH_TRE_TIEM_ID ,
                                    dstt.DOI_TUONG_ID,
                                    dt.MA_DOI_TUONG,
                                    dt.HO_TEN ,
                                    (CASE WHEN dt.CO_SO_ID != kht.CO_SO_ID THEN -2
                                    ELSE NVL(dt.THON_AP_DANG_KY_ID, -1) END) THON_AP_ID,
                                    dvdk.DIEN_THOAI_NHAN_TIN ,
                                    NVL(dvdk.SO_TIN_NHAN_CON_LAI, 0) SO_TIN_NHAN_CON_LAI,
                                    (
                                    CASE
                                    WHEN dstt.THOI_GIAN_TIEM = 1
                                    THEN '08:00'
                                    WHEN dstt.THOI_GIAN_TIEM = 2
                                    THEN '13:30'
                                    END ) GIO_TIEM,
                                    dstt.LOAI_GIO_HEN_TIEM,
                                    dstt.NGAY_GIO_HEN_TIEM,
                                    dstt.THOI_GIAN_TIEM,
                                    to_char(kct.NGAY_DU_DINH_TIEM,'dd/mm/yyyy') as NGAY_TIEM,
                                    NVL((SELECT LISTAGG (TO_CHAR (vacxin_id), ',')
                                                WITHIN GROUP (ORDER BY vacxin_id)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                                (SELECT vacxin_id
                                                    FROM danh_sach_vacxin_tiem
                                                WHERE ke_hoach_tiem_chi_tiet_id =
                                                            kct.ke_hoach_tiem_chi_tiet_id)), -1)
                                        AS DS_VACXIN_ID,
                                     NVL(
                                      (SELECT LISTAGG (TO_CHAR (v2.TEN_VACXIN) || ' ' || dsvt.THU_TU_MUI_TIEM, ',') WITHIN GROUP (
                                      ORDER BY v2.vacxin_id)
                                      FROM vacxin_2 v2
                                      LEFT JOIN DANH_SACH_VACXIN_TIEM dsvt ON dsvt.VACXIN_ID = V2.VACXIN_ID
                                      WHERE kct.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID and dsvt.IS_ACTIVE = 0
                                      ), ' ') AS DS_VACXIN
                                FROM DANH_SACH_TRE_TIEM dstt
                                    JOIN KE_HOACH_TIEM_CHI_TIET kct
                                        ON dstt.KE_HOACH_TIEM_CHI_TIET_ID = kct.KE_HOACH_TIEM_CHI_TIET_ID
                                            AND kct.IS_ACTIVE                 = 0
                                    LEFT JOIN DANH_SACH_VACXIN_TIEM vx on vx.KE_HOACH_TIEM_CHI_TIET_ID = kct.KE_HOACH_TIEM_CHI_TIET_ID AND (vx.vacxin_id IN :dsVacxinIds OR vx.vacxin_id IS NULL)
                                    JOIN KE_HOACH_TIEM kht
                                        ON kct.KE_HOACH_TIEM_ID = kht.KE_HOACH_TIEM_ID
                                            AND kht.IS_ACTIVE       = 0
                                    JOIN DOI_TUONG_2 dt
                                        ON dstt.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                                    JOIN DICH_VU_DANG_KY dvdk
                                        ON dstt.DOI_TUONG_ID         = dvdk.DOI_TUONG_ID
                                            AND dvdk.IS_ACTIVE           = 0 AND dvdk.KHOA = 0
                                            AND dvdk.SO_TIN_NHAN_CON_LAI > 0
                                            AND (dvdk.NGAY_HET_HAN      IS NULL
                                                OR TRUNC(dvdk.NGAY_HET_HAN) >= SYSDATE)
                                    JOIN DICH_VU dv
                                        ON dvdk.DICH_VU_ID       = dv.DICH_VU_ID
                                        AND dv.IS_ACTIVE         = 0
                                WHERE dstt.IS_ACTIVE     = 0
                                    AND (dstt.DA_MOI_TIEM   IS NULL
                                        OR dstt.DA_MOI_TIEM      = 0)
                                    AND kct.KE_HOACH_TIEM_ID = :KE_HOACH_TIEM_ID ";
            // The parameter names must match the :KE_HOACH_TIEM_ID and :dsVacxinIds placeholders.
            // Dapper expands list values into IN lists.
            var p = new DynamicParameters();
            p.Add("KE_HOACH_TIEM_ID", KeHoachTiemID);
            p.Add("dsVacxinIds", dsVacxinIds);

            // thoi gian tiem: 1: SANG, 2: CHIEU

            var filter = "";

            // A -1 in the array stands for "no registered THON_AP". For [-1,5,7] the filter is
            // null OR IN (5,7) OR other CO_SO; for [-1] it is null OR other CO_SO; for [5] it is
            // IN (5) OR other CO_SO. DOI_TUONG from another CO_SO pass every filter, which matches
            // their -2 THON_AP_ID. A null or empty array adds no filter.
            if (dsThonApIds != null && dsThonApIds.Length > 0)
            {
                if (dsThonApIds.Contains(-1))
                {
                    var hasThonAp = dsThonApIds.Where(t => t != -1).ToArray();
                    if (hasThonAp.Length > 0)
                    {
                        // The -1 is removed before binding, so it never reaches the IN list.
                        filter =
                            " And ((dt.thon_ap_dang_ky_id is null) OR (dt.thon_ap_dang_ky_id IN :thonApIds1) OR (dt.CO_SO_ID != kht.CO_SO_ID)) ";

                        p.Add("thonApIds1", hasThonAp);
                    }
                    else
                    {
                        filter = @"AND (dt.thon_ap_dang_ky_id is null OR dt.CO_SO_ID != kht.CO_SO_ID)";
                    }
                }
                else
                {
                    filter =
                    @" AND (dt.thon_ap_dang_ky_id IN :thonApIds1 OR dt.CO_SO_ID != kht.CO_SO_ID)";

                    p.Add("thonApIds1", dsThonApIds);
                }

                sql = sql + filter;
            }
            // Appended after any filter, so ORDER BY stays the last clause.
            sql = sql + @" ORDER BY dt.HO_TEN";
            // Runs the SQL through the inherited Query helper and returns the rows as
            // DoiTuongMoiTiemBO objects.
            var query = Query<DoiTuongMoiTiemBO>(sql, p);
            return query.ToList();
        }
    }
}

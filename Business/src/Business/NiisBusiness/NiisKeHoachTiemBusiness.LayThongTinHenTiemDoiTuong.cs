/*
 * Loads the vaccination-appointment data for one child entry in a vaccination plan, checks which
 * subjects already sit in a plan, and lists the vaccines scheduled for an entry's plan day.
 * LayThongTinHenTiemDoiTuong runs one raw SQL query through the inherited Query helper. The query
 * returns one flattened row per vaccine, and the method groups those rows back into a single
 * DanhSachHenTiemBO that holds the subject and its vaccine list. KiemTraDoiTuongTrongKeHoach pairs
 * each given subject with a flag saying whether the plan already holds it. GetDanhSachVacxinTiem
 * and GetThongTinThucHienTiem use the EF context instead of SQL: they first resolve the entry to
 * its plan-day id, then load that day's active vaccine rows.
 */
using AutoMapper;
using Business.CommonBusiness;
using Business.CommonBusiness.NiisBO;
using Business.CommonBusiness.ThongKe;
using Dapper;
using Model.TCMR;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DAL;
using Elasticsearch.Net;
using Nest;
using Z.EntityFramework.Plus;
using Business.CommonBusiness.KeHoachTiem;
using DbType = System.Data.DbType;
using DoiTuongBO = Business.CommonBusiness.NiisBO.DoiTuongBO;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Builds the appointment view of one child-list entry, identified by both the plan id and
        /// the entry id. A row is returned only when the plan, the plan day, the entry and the
        /// subject all pass their is_active = 0 filters and the entry belongs to that plan.
        /// </summary>
        public DanhSachHenTiemBO LayThongTinHenTiemDoiTuong(long keHoachTiemId, long danhSachTreTiemId)
        {
            // Both ids are bound as Oracle-style named parameters, so no input value is
            // concatenated into the SQL text.
            DynamicParameters dynamicParameters = new DynamicParameters();
            // The inner joins on tinh, huyen and xa require the home address to carry a
            // province, district and commune; the temporary address levels and hamlet are
            // optional, via LEFT JOINs.
            string sql = $@"SELECT
                                            k.ke_hoach_tiem_id,
                                            kct.ke_hoach_tiem_chi_tiet_id,
                                            TO_CHAR(kct.ngay_du_dinh_tiem, 'dd/mm/yyyy') AS ngay_du_dinh_tiem,
                                            kct.thu_tu_ngay_tiem,
                                            dstt.danh_sach_tre_tiem_id,
                                            dstt.doi_tuong_id,
                                            dstt.thoi_gian_tiem,
                                            dstt.trang_thai,
                                            dstt.da_moi_tiem,
                                            dstt.thoi_gian_moi_tiem,
                                            dstt.loai_doi_tuong,
                                            nvl2(dstt.ngay_gio_hen_tiem, TO_CHAR(dstt.ngay_gio_hen_tiem, 'dd/mm/yyyy'), NULL) AS ngay_gio_hen_tiem,
                                            dstt.loai_gio_hen_tiem,
                                            d.ma_doi_tuong,
                                            d.ho_ten,
                                            TO_CHAR(d.ngay_sinh, 'dd/mm/yyyy') AS ngay_sinh,
                                            d.gioi_tinh,
                                            d.ten_bo,
                                            d.cmt_bo,
                                            d.dien_thoai_bo,
                                            d.nam_sinh_bo,
                                            d.ten_me,
                                            d.cmt_me,
                                            d.dien_thoai_me,
                                            d.nam_sinh_me,
                                            d.ten_nguoi_bao_ho,
                                            d.cmt_nguoi_bao_ho,
                                            d.dien_thoai_nguoi_bao_ho,
                                            d.nam_sinh_nguoi_bao_ho,
                                            d.nguoi_cham_soc,
                                            d.dan_toc_id,
                                            d.ton_giao_id,
                                            d.so_dien_thoai,
                                            d.ma_dinh_danh,
                                            d.the_bhyt,
                                            d.tiem_chung_day_du,
                                            nvl2(d.ngay_tiem_chung_day_du, TO_CHAR(d.ngay_tiem_chung_day_du, 'dd/mm/yyyy'), NULL) AS ngay_tiem_chung_day_du,
                                            d.dia_chi              AS ho_khau_dia_chi,
                                            d.thon_ap_id           AS ho_khau_thon_ap_id,
                                            ta1.ten_thon_ap        AS ho_khau_ten_thon_ap,
                                            d.xa_id                AS ho_khau_xa_id,
                                            x1.tenxa               AS ho_khau_ten_xa,
                                            d.huyen_id             AS ho_khau_huyen_id,
                                            h1.tenhuyen            AS ho_khau_ten_huyen,
                                            d.tinh_id              AS ho_khau_tinh_id,
                                            t1.tentinh             AS ho_khau_ten_tinh,
                                            d.dia_chi_dang_ky      AS tam_tru_dia_chi,
                                            d.thon_ap_dang_ky_id   AS tam_tru_thon_ap_id,
                                            ta2.ten_thon_ap        AS tam_tru_ten_thon_ap,
                                            d.xa_dang_ky_id        AS tam_tru_xa_id,
                                            x2.tenxa               AS tam_tru_ten_xa,
                                            d.huyen_dang_ky_id     AS tam_tru_huyen_id,
                                            h2.tenhuyen            AS tam_tru_ten_huyen,
                                            d.tinh_dang_ky_id      AS tam_tru_tinh_id,
                                            t2.tentinh             AS tam_tru_ten_tinh,
                                            vt.vacxin_id,
                                            vt.danh_sach_vacxin_tiem_id,
                                            vt.thu_tu_mui_tiem,
                                            v.ten_vacxin
                                        FROM
                                            ke_hoach_tiem            k
                                            JOIN ke_hoach_tiem_chi_tiet   kct ON kct.ke_hoach_tiem_id = k.ke_hoach_tiem_id
                                            JOIN danh_sach_tre_tiem       dstt ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                            JOIN doi_tuong_2              d ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                            JOIN tinh                     t1 ON d.tinh_id = t1.tinh_id
                                            JOIN huyen                    h1 ON d.huyen_id = h1.huyen_id
                                            JOIN xa                       x1 ON d.xa_id = x1.xa_id
                                            LEFT JOIN tinh                     t2 ON d.tinh_dang_ky_id = t2.tinh_id
                                            LEFT JOIN huyen                    h2 ON d.huyen_dang_ky_id = h2.huyen_id
                                            LEFT JOIN xa                       x2 ON d.xa_dang_ky_id = x2.xa_id
                                            LEFT JOIN thon_ap                  ta1 ON d.thon_ap_id = ta1.thon_ap_id
                                            LEFT JOIN thon_ap                  ta2 ON d.thon_ap_dang_ky_id = ta2.thon_ap_id
                                            LEFT JOIN danh_sach_vacxin_tiem    vt ON dstt.ke_hoach_tiem_chi_tiet_id = vt.ke_hoach_tiem_chi_tiet_id
                                                                                  AND vt.is_active = 0
                                            LEFT JOIN vacxin_2                 v ON vt.vacxin_id = v.vacxin_id
                                                                    AND v.is_active = 0
                                        WHERE
                                            k.is_active = 0
                                            AND kct.is_active = 0
                                            AND dstt.is_active = 0
                                            AND d.is_active = 0
                                            AND dstt.danh_sach_tre_tiem_id = :danhsachtretiemid
                                            AND k.ke_hoach_tiem_id = :kehoachtiemid";

            // The names passed to Add must match the :kehoachtiemid and :danhsachtretiemid
            // placeholders in the SQL, without the colon; binding is by name, not by position.
            dynamicParameters.Add("kehoachtiemid", keHoachTiemId, DbType.Int64);
            dynamicParameters.Add("danhsachtretiemid", danhSachTreTiemId, DbType.Int64);
            // The LEFT JOIN to danh_sach_vacxin_tiem repeats every subject and entry column once
            // per vaccine of the plan day. Grouping on all those non-vaccine columns folds the
            // repeats back into one object. For example, a day with three active vaccine rows
            // yields three query rows, one group, and a DsVacxin list of three. A day with no
            // vaccine rows yields one row with null vaccine columns. That row still forms a group,
            // so the entry is returned with an empty vaccine list.
            var result = Query<DanhSachHenTiemQueryOutput>(sql, dynamicParameters).GroupBy(x => new
            {
                x.ke_hoach_tiem_id,
                x.ke_hoach_tiem_chi_tiet_id,
                x.ngay_du_dinh_tiem,
                x.thu_tu_ngay_tiem,
                x.danh_sach_tre_tiem_id,
                x.doi_tuong_id,
                x.thoi_gian_tiem,
                x.trang_thai,
                x.da_moi_tiem,
                x.thoi_gian_moi_tiem,
                x.loai_doi_tuong,
                x.ngay_gio_hen_tiem,
                x.loai_gio_hen_tiem,
                x.ma_doi_tuong,
                x.ho_ten,
                x.ngay_sinh,
                x.gioi_tinh,
                x.ho_khau_dia_chi,
                x.ho_khau_thon_ap_id,
                x.ho_khau_xa_id,
                x.ho_khau_huyen_id,
                x.ho_khau_tinh_id,
                x.ho_khau_ten_thon_ap,
                x.ho_khau_ten_xa,
                x.ho_khau_ten_huyen,
                x.ho_khau_ten_tinh,
                x.tam_tru_dia_chi,
                x.tam_tru_thon_ap_id,
                x.tam_tru_xa_id,
                x.tam_tru_huyen_id,
                x.tam_tru_tinh_id,
                x.tam_tru_ten_thon_ap,
                x.tam_tru_ten_xa,
                x.tam_tru_ten_huyen,
                x.tam_tru_ten_tinh,
                x.ten_bo,
                x.cmt_bo,
                x.dien_thoai_bo,
                x.nam_sinh_bo,
                x.ten_me,
                x.cmt_me,
                x.dien_thoai_me,
                x.nam_sinh_me,
                x.ten_nguoi_bao_ho,
                x.cmt_nguoi_bao_ho,
                x.dien_thoai_nguoi_bao_ho,
                x.nam_sinh_nguoi_bao_ho,
                x.nguoi_cham_soc,
                x.dan_toc_id,
                x.ten_dan_toc,
                x.ton_giao_id,
                x.so_dien_thoai,
                x.ma_dinh_danh,
                x.the_bhyt,
                x.tiem_chung_day_du,
                x.ngay_tiem_chung_day_du,
                x.ghi_chu,
            }).Select(x => new DanhSachHenTiemBO
            {
                KeHoachTiemId = x.Key.ke_hoach_tiem_id,
                KeHoachTiemChiTietId = x.Key.ke_hoach_tiem_chi_tiet_id,
                NgayDuDinhTiem = x.Key.ngay_du_dinh_tiem,
                ThuTuNgayTiem = x.Key.thu_tu_ngay_tiem,
                DanhSachTreTiemId = x.Key.danh_sach_tre_tiem_id,
                ThoiGianTiem = x.Key.thoi_gian_tiem,
                TrangThai = x.Key.trang_thai,
                DaMoiTiem = x.Key.da_moi_tiem,
                ThoiGianMoiTiem = x.Key.thoi_gian_moi_tiem,
                LoaiDoiTuong = x.Key.loai_doi_tuong,
                NgayGioHenTiem = x.Key.ngay_gio_hen_tiem,
                LoaiGioHenTiem = x.Key.loai_gio_hen_tiem,
                DoiTuong = new DoiTuongBO
                {
                    DOI_TUONG_ID = x.Key.doi_tuong_id,
                    MA_DOI_TUONG = x.Key.ma_doi_tuong,
                    HO_TEN = x.Key.ho_ten,
                    NGAY_SINH = x.Key.ngay_sinh,
                    GIOI_TINH = x.Key.gioi_tinh,
                    HO_KHAU_DIA_CHI = x.Key.ho_khau_dia_chi,
                    HO_KHAU_THON_AP_ID = x.Key.ho_khau_thon_ap_id,
                    HO_KHAU_XA_ID = x.Key.ho_khau_xa_id,
                    HO_KHAU_HUYEN_ID = x.Key.ho_khau_huyen_id,
                    HO_KHAU_TINH_ID = x.Key.ho_khau_tinh_id,
                    HO_KHAU_TEN_THON_AP = x.Key.ho_khau_ten_thon_ap,
                    HO_KHAU_TEN_XA = x.Key.ho_khau_ten_xa,
                    HO_KHAU_TEN_HUYEN = x.Key.ho_khau_ten_huyen,
                    HO_KHAU_TEN_TINH = x.Key.ho_khau_ten_tinh,
                    TAM_TRU_DIA_CHI = x.Key.tam_tru_dia_chi,
                    TAM_TRU_THON_AP_ID = x.Key.tam_tru_thon_ap_id,
                    TAM_TRU_XA_ID = x.Key.tam_tru_xa_id,
                    TAM_TRU_HUYEN_ID = x.Key.tam_tru_huyen_id,
                    TAM_TRU_TINH_ID = x.Key.tam_tru_tinh_id,
                    TAM_TRU_TEN_THON_AP = x.Key.tam_tru_ten_thon_ap,
                    TAM_TRU_TEN_XA = x.Key.tam_tru_ten_xa,
                    TAM_TRU_TEN_HUYEN = x.Key.tam_tru_ten_huyen,
                    TAM_TRU_TEN_TINH = x.Key.tam_tru_ten_tinh,
                    TEN_BO = x.Key.ten_bo,
                    CMT_BO = x.Key.cmt_bo,
                    DIEN_THOAI_BO = x.Key.dien_thoai_bo,
                    NAM_SINH_BO = x.Key.nam_sinh_bo,
                    TEN_ME = x.Key.ten_me,
                    CMT_ME = x.Key.cmt_me,
                    DIEN_THOAI_ME = x.Key.dien_thoai_me,
                    NAM_SINH_ME = x.Key.nam_sinh_me,
                    TEN_NGUOI_BAO_HO = x.Key.ten_nguoi_bao_ho,
                    CMT_NGUOI_BAO_HO = x.Key.cmt_nguoi_bao_ho,
                    DIEN_THOAI_NGUOI_BAO_HO = x.Key.dien_thoai_nguoi_bao_ho,
                    NAM_SINH_NGUOI_BAO_HO = x.Key.nam_sinh_nguoi_bao_ho,
                    NGUOI_CHAM_SOC = x.Key.nguoi_cham_soc,
                    DAN_TOC_ID = x.Key.dan_toc_id,
                    TEN_DAN_TOC = x.Key.ten_dan_toc,
                    SO_DIEN_THOAI = x.Key.so_dien_thoai,
                    CMND = x.Key.ma_dinh_danh,
                    THE_BHYT = x.Key.the_bhyt,
                    TIEM_CHUNG_DAY_DU = x.Key.tiem_chung_day_du,
                    NGAY_TIEM_CHUNG_DAY_DU = x.Key.ngay_tiem_chung_day_du,
                    GHI_CHU = x.Key.ghi_chu
                },
                DsVacxin = x.Where(y => y.danh_sach_vacxin_tiem_id != null).Select(y => new DanhSachHenTiemVacxinBO
                {
                    DANH_SACH_VACXIN_TIEM_ID = y.danh_sach_vacxin_tiem_id.GetValueOrDefault(),
                    VACXIN_ID = y.vacxin_id,
                    TEN_VACXIN = y.ten_vacxin,
                    THU_TU_MUI_TIEM = y.thu_tu_mui_tiem,
                }).ToList()
            }).ToList();
            // The list is materialised by ToList above, so each element can be reassigned in place
            // here.
            foreach (var item in result)
            {
                // The object returned by Tranform replaces the DoiTuongBO built in the projection,
                // so callers see only what Tranform returns.
                item.DoiTuong = Tranform(item.DoiTuong);
            }
            // The query filters on a single danh_sach_tre_tiem_id, so at most one group is
            // expected; First throws InvalidOperationException when no row matches, e.g. an
            // inactive record, a mismatched plan id, or a missing province, district or commune on
            // the home address, since those joins are inner joins.
            return result.First();
        }

        /// <summary>
        /// Returns one anonymous { value, hasValue } object per input subject, where hasValue is
        /// true when the subject has an active entry on any active day of the plan. For example,
        /// with inputs 5 and 7 and only 7 on the plan, the result holds {5, false} and {7, true}.
        /// Because the list is filled in parallel, the output order can differ from the input
        /// order, so callers must read value rather than rely on position.
        /// </summary>
        public List<object> KiemTraDoiTuongTrongKeHoach(long keHoachTiemId, List<DoiTuongBO> dsDoiTuong)
        {
            // The query matches on ke_hoach_tiem_id alone and not on a single day. A subject
            // placed on several days of the same plan therefore comes back more than once;
            // Contains below is unaffected by these duplicates.
            var sql = @"SELECT
                                doi_tuong_id
                            FROM
                                danh_sach_tre_tiem       dstt
                                JOIN ke_hoach_tiem_chi_tiet   kct ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                            WHERE
                                kct.ke_hoach_tiem_id = :kehoachtiemid
                                AND dstt.is_active = 0
                                AND kct.is_active = 0
                                AND dstt.doi_tuong_id IN :dsdoituongid";
            var param = new DynamicParameters();
            param.Add("kehoachtiemid", keHoachTiemId, DbType.Int64);
            // Dapper expands an array parameter used after IN into a list of bound values, one per
            // id, so the SQL needs no hand-built IN clause.
            param.Add("dsdoituongid", dsDoiTuong.Select(x => x.DOI_TUONG_ID).ToArray());
            // Every DOI_TUONG_ID must be non-null, because the loop below reads .Value and the
            // cast would throw InvalidOperationException on null.
            var result = Query<long>(sql, param).ToList();
            List<object> finalResult = new List<object>();
            // When the plan holds none of the given subjects, the else branch marks every subject
            // false without searching the id list.
            if (result != null && result.Count > 0)
            {
                // PLINQ runs the lambda on several threads, so every write to the shared List goes
                // through lock; List<T> is not safe for concurrent Add.
                dsDoiTuong.AsParallel().ForAll(item =>
                {
                    // result is a List, so each Contains is a linear scan. The whole check
                    // therefore costs about inputs × matches comparisons.
                    var value = new { value = item, hasValue = result.Contains((long)item.DOI_TUONG_ID.Value) };
                    // The lock covers only the Add; the Contains lookup above reads a list that no
                    // thread writes to during the loop, so it needs no lock.
                    lock (finalResult)
                    {
                        finalResult.Add(value);
                    }
                });
            }
            else
            {
                // Same parallel fill as above, with hasValue fixed to false for every subject.
                dsDoiTuong.AsParallel().ForAll(item =>
                {
                    lock (finalResult)
                    {
                        finalResult.Add(new { value = item, hasValue = false });
                    }
                });
            }

            return finalResult;
        }

        /// <summary>
        /// Lists the vaccine id and dose order for each active vaccine row on the plan day that the
        /// given child entry belongs to. The plan id does not enter either query, so the entry id
        /// alone chooses the result.
        /// </summary>
        public List<DanhSachVacxinTiemDto> GetDanhSachVacxinTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id)
        {
            // First throws InvalidOperationException when no active entry has this id; no empty
            // list is returned in that case.
            var danhSachTreTiemEntity = this.context.DANH_SACH_TRE_TIEM.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id).First();
            // The first query must run before this one, because the plan-day id taken from the
            // loaded entry is what this second filter uses. Vaccine rows are shared by every entry
            // on the same day, so two children on one day get the same list.
            var dsVacxin = this.context.DANH_SACH_VACXIN_TIEM.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.KE_HOACH_TIEM_CHI_TIET_ID == danhSachTreTiemEntity.KE_HOACH_TIEM_CHI_TIET_ID).ToList();
            var result = new List<DanhSachVacxinTiemDto>();
            foreach (var item in dsVacxin)
            {
                DanhSachVacxinTiemDto data = new DanhSachVacxinTiemDto();
                // A row with a null VACXIN_ID or THU_TU_MUI_TIEM throws InvalidOperationException
                // on .Value, which aborts the whole list.
                data.vacxin_id = item.VACXIN_ID.Value;
                data.thu_tu_mui_tiem = item.THU_TU_MUI_TIEM.Value;
                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Returns a ThucHienTiemDto that sets only DsVacxinTiem, built with the same two-step
        /// lookup as GetDanhSachVacxinTiem. The body has no await, so it runs to completion on the
        /// calling thread and hands back an already finished Task.
        /// </summary>
        public async Task<ThucHienTiemDto> GetThongTinThucHienTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id)
        {
            // First throws when no active entry matches; the exception is captured in the returned
            // Task rather than thrown at the call.
            var danhSachTreTiemResult = this.context.DANH_SACH_TRE_TIEM.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id).First();
            var dsVacxin = this.context.DANH_SACH_VACXIN_TIEM.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.KE_HOACH_TIEM_CHI_TIET_ID == danhSachTreTiemResult.KE_HOACH_TIEM_CHI_TIET_ID).ToList();
            List<DanhSachVacxinTiemDto> dsVacxinDto = new List<DanhSachVacxinTiemDto>();
            // This initial instance is never added to the list; it is replaced at the start of
            // every iteration.
            DanhSachVacxinTiemDto vacxinItem = new DanhSachVacxinTiemDto();
            dsVacxin.ForEach(x =>
            {
                // A fresh object is needed on each pass. Reusing one instance would make every
                // list entry the same object, and all of them would show the last row's values.
                vacxinItem = new DanhSachVacxinTiemDto();
                vacxinItem.vacxin_id = x.VACXIN_ID.Value;
                // As in GetDanhSachVacxinTiem, a null dose order or vaccine id throws and fails
                // the whole call.
                vacxinItem.thu_tu_mui_tiem = x.THU_TU_MUI_TIEM.Value;
                dsVacxinDto.Add(vacxinItem);
            });

            var result = new ThucHienTiemDto
            {
                DsVacxinTiem = dsVacxinDto,
            };
            return result;
        }
    }
}

/*
 * Builds and runs one paged SQL query for the children booked into vaccination plan days, then
 * regroups the flat result rows into one DanhSachHenTiemBO per booking entry, with that entry's
 * vaccines attached. Optional filters become extra AND clauses and bind parameters, and a sort
 * clause is chosen from SortKey and SortValue. The inner subquery filters, orders and pages the
 * booking rows. The outer query joins address, ethnicity and vaccine names, which can repeat one
 * booking across several rows. After grouping, the list is sorted again in memory with the same
 * key and the same tie-breaker that the SQL used for paging.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Entity;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Dapper;
using Business.CommonBusiness.NiisBO;
using System.Text;
using Business.CommonHelper;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<Model.TCMR.KE_HOACH_TIEM>
    {
        /// <summary>
        /// get danh sách hẹn tiêm
        /// </summary>
        public IEnumerable<DanhSachHenTiemBO> GetDanhSachHenTiem(GetDanhSachHenTiemInputDto input)
        {
            // Collects the bind values. Every parameter added here must match a :name placeholder
            // appended to the SQL with it, so a filter clause and its p.Add must always be added
            // or removed together.
            DynamicParameters p = new DynamicParameters();

            if (!string.IsNullOrEmpty(input.TuKhoa))
            {
                // This overwrites the caller's input object. The keyword is trimmed, lowercased,
                // passed through CommonConvert.ConvertToUnSign and wrapped in % for a substring
                // LIKE. For example, " An " becomes "%" plus the converted "an" plus "%". It is
                // compared against the *_en and code columns below.
                input.TuKhoa = "%" + CommonConvert.ConvertToUnSign(input.TuKhoa.Trim().ToLower()) + "%";
            }

            // Holds extra AND conditions that are inserted at placeholder {0}, after the fixed
            // is_active = 0 checks. When no filter is given it stays empty, so only active plans,
            // plan days, bookings and children are returned.
            StringBuilder sqlWhereDsTre = new StringBuilder();

            // The plan filter is applied only when an id is supplied, and a null id leaves every
            // plan in scope.
            if (input.KeHoachTiemId.HasValue)
            {
                sqlWhereDsTre.AppendLine(" AND k.ke_hoach_tiem_id = :keHoachTiemId");
                p.Add("keHoachTiemId", input.KeHoachTiemId);
            }

            // -1 means no day filter. Any other value, such as 2, keeps only bookings whose plan
            // day has thu_tu_ngay_tiem = 2.
            if (input.NgayTiem != -1)
            {
                sqlWhereDsTre.AppendLine(" AND kct.thu_tu_ngay_tiem = :ngayTiem");
                p.Add("ngayTiem", input.NgayTiem);
            }

            // For the session filter the sentinel is 0 rather than -1, so 0 can never be used as a
            // real session value to filter on.
            if (input.BuoiTiem != 0)
            {
                sqlWhereDsTre.AppendLine(" AND dstt.thoi_gian_tiem = :buoiTiem");
                p.Add("buoiTiem", input.BuoiTiem);
            }

            // -1 means no status filter. The comparison uses the raw dstt.trang_thai column, not
            // the NVL value that the query selects.
            if (input.TrangThaiTiem != -1)
            {
                sqlWhereDsTre.AppendLine(" AND dstt.trang_thai = :trangThaiTiem");
                p.Add("trangThaiTiem", input.TrangThaiTiem);
            }

            if (!string.IsNullOrEmpty(input.TuKhoa))
            {
                // The same :tuKhoa placeholder appears six times but is bound once by name. A
                // child matches if any one of the six columns contains the keyword.
                sqlWhereDsTre.AppendLine(@" AND (d.ho_ten_en LIKE :tuKhoa
                  OR d.ten_bo_en LIKE :tuKhoa
                  OR d.ten_me_en LIKE :tuKhoa
                  OR d.ma_dinh_danh LIKE :tuKhoa
                  OR d.ma_doi_tuong LIKE :tuKhoa
                  OR d.so_dien_thoai LIKE :tuKhoa)");
                p.Add("tuKhoa", input.TuKhoa);
            }

            // Becomes the ORDER BY text at placeholder {1}. Only fixed column text from the
            // branches below goes into it; the SortKey string itself is never inserted into the
            // SQL.
            StringBuilder sqlWhereSort = new StringBuilder();

            // For every key, any SortValue other than exactly "asc", null included, gives
            // descending order.
            if (input.SortKey == "ma_doi_tuong")
            {
                if (input.SortValue == "asc")
                {
                    sqlWhereSort.AppendLine(" d.ma_doi_tuong");
                }
                else
                {
                    sqlWhereSort.AppendLine(" d.ma_doi_tuong desc");
                }
            }
            else if (input.SortKey == "ngay_sinh")
            {
                if (input.SortValue == "asc")
                {
                    sqlWhereSort.AppendLine(" d.ngay_sinh");
                }
                else
                {
                    sqlWhereSort.AppendLine(" d.ngay_sinh desc");
                }
            }
            else if (input.SortKey == "trang_thai_tiem")
            {
                if (input.SortValue == "asc")
                {
                    // NVL makes a null status sort as 0, which matches the trang_thai value that
                    // the query selects and the in-memory sort later uses.
                    sqlWhereSort.AppendLine(" NVL(dstt.trang_thai, 0)");
                }
                else
                {
                    sqlWhereSort.AppendLine(" NVL(dstt.trang_thai, 0) desc");
                }
            }
            else
            {
                // Any other or null SortKey falls back to ordering by ho_ten_en.
                if (input.SortValue == "asc")
                {
                    sqlWhereSort.AppendLine(" d.ho_ten_en ");
                }
                else
                {
                    sqlWhereSort.AppendLine(" d.ho_ten_en desc");
                }
            }

            // The booking id is appended as a tie-breaker for every key. It gives a fixed total
            // order, so OFFSET pages neither overlap nor skip bookings that share a name, code,
            // birth date or status.
            sqlWhereSort.AppendLine(" , dstt.danh_sach_tre_tiem_id");
            // Paging happens inside subquery d2, before the outer joins, so PageSize counts
            // bookings, not output rows. The province, district and commune joins for both
            // addresses are inner joins, so a paged booking whose ids do not resolve is dropped,
            // and a page can return fewer than PageSize entries. Hamlet and ethnicity are left
            // joins and only yield nulls. The vaccine left join is keyed on the plan day, so each
            // booking repeats once per active vaccine of that day. Dates are formatted in SQL as
            // dd/mm/yyyy strings.
            var sql = string.Format(
                    @"SELECT
                                d2.*,
                                t1.tentinh    AS ho_khau_ten_tinh,
                                h1.tenhuyen   AS ho_khau_ten_huyen,
                                x1.tenxa      AS ho_khau_ten_xa,
                                t2.tentinh    AS tam_tru_ten_tinh,
                                h2.tenhuyen   AS tam_tru_ten_huyen,
                                x2.tenxa      AS tam_tru_ten_xa,
                                ta1.ten_thon_ap AS ho_khau_ten_thon_ap,
                                ta2.ten_thon_ap AS tam_tru_ten_thon_ap,
                                dtoc.ten_dan_toc,
                                vt.vacxin_id,
                                vt.danh_sach_vacxin_tiem_id,
                                vt.thu_tu_mui_tiem,
                                v.ten_vacxin
                            FROM
                                (
                                    SELECT
                                        k.ke_hoach_tiem_id,
                                        kct.ke_hoach_tiem_chi_tiet_id,                                        
                                        to_char(kct.ngay_du_dinh_tiem, 'dd/mm/yyyy') as ngay_du_dinh_tiem,
                                        kct.thu_tu_ngay_tiem,
                                        dstt.danh_sach_tre_tiem_id,
                                        dstt.doi_tuong_id,
                                        dstt.thoi_gian_tiem,
                                        NVL(dstt.trang_thai,0) as trang_thai,
                                        dstt.da_moi_tiem,
                                        dstt.thoi_gian_moi_tiem,
                                        dstt.loai_doi_tuong,
                                        NVL2(dstt.ngay_gio_hen_tiem, to_char(dstt.ngay_gio_hen_tiem, 'dd/mm/yyyy'), null) as ngay_gio_hen_tiem,                                        
                                        dstt.loai_gio_hen_tiem,                                        
                                        d.ma_doi_tuong,
                                        d.ho_ten, d.ho_ten_en,
                                        d.ngay_sinh as dt_ngay_sinh,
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
                                        d.ma_dinh_danh, d.the_bhyt,
                                        d.tiem_chung_day_du,
                                        NVL2(d.ngay_tiem_chung_day_du,to_char(d.ngay_tiem_chung_day_du, 'dd/mm/yyyy'), null) as ngay_tiem_chung_day_du,
                                        d.dia_chi              AS ho_khau_dia_chi,
                                        d.thon_ap_id           AS ho_khau_thon_ap_id,
                                        d.xa_id                AS ho_khau_xa_id,
                                        d.huyen_id             AS ho_khau_huyen_id,
                                        d.tinh_id              AS ho_khau_tinh_id,
                                        d.dia_chi_dang_ky      AS tam_tru_dia_chi,
                                        d.thon_ap_dang_ky_id   AS tam_tru_thon_ap_id,
                                        d.xa_dang_ky_id        AS tam_tru_xa_id,
                                        d.huyen_dang_ky_id     AS tam_tru_huyen_id,
                                        d.tinh_dang_ky_id      AS tam_tru_tinh_id
                                    FROM
                                        ke_hoach_tiem            k
                                        JOIN ke_hoach_tiem_chi_tiet   kct ON kct.ke_hoach_tiem_id = k.ke_hoach_tiem_id
                                        JOIN danh_sach_tre_tiem       dstt ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                        JOIN doi_tuong_2              d ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                    WHERE
                                        k.is_active = 0
                                        AND kct.is_active = 0
                                        AND dstt.is_active = 0
                                        AND d.is_active = 0       
                                        {0}
                                    ORDER BY
                                        {1}
                                    OFFSET :skipCount ROWS FETCH NEXT :maxResultCount ROWS ONLY
                                ) d2
                                JOIN tinh                    t1 ON d2.ho_khau_tinh_id = t1.tinh_id
                                JOIN huyen                   h1 ON d2.ho_khau_huyen_id = h1.huyen_id
                                JOIN xa                      x1 ON d2.ho_khau_xa_id = x1.xa_id
                                JOIN tinh                    t2 ON d2.tam_tru_tinh_id = t2.tinh_id
                                JOIN huyen                   h2 ON d2.tam_tru_huyen_id = h2.huyen_id
                                JOIN xa                      x2 ON d2.tam_tru_xa_id = x2.xa_id
                                LEFT JOIN thon_ap                 ta1 ON d2.ho_khau_thon_ap_id = ta1.thon_ap_id
                                LEFT JOIN thon_ap                 ta2 ON d2.tam_tru_thon_ap_id = ta2.thon_ap_id
                                LEFT JOIN dan_toc                 dtoc ON d2.dan_toc_id = dtoc.dan_toc_id
                                LEFT JOIN danh_sach_vacxin_tiem   vt ON d2.ke_hoach_tiem_chi_tiet_id = vt.ke_hoach_tiem_chi_tiet_id AND vt.is_active = 0
                                LEFT JOIN vacxin_2                v ON vt.vacxin_id = v.vacxin_id  AND v.is_active = 0", sqlWhereDsTre.ToString(), sqlWhereSort.ToString());

            // Page numbers are 1-based. For example, PageNumber 3 with PageSize 20 skips 40
            // bookings and fetches bookings 41 to 60 in the chosen order.
            p.Add("skipCount", (input.PageNumber - 1) * input.PageSize);
            p.Add("maxResultCount", input.PageSize);

            // Rows of the same booking differ only in the vaccine columns, so grouping on every
            // other column gives one group per booking. The booking id in the key keeps distinct
            // bookings apart even when all their other fields agree. A booking whose plan day has
            // no vaccine arrives as one row with null vaccine columns. The HasValue filter then
            // gives it an empty DsVacxin list. NGAY_SINH is formatted as dd/MM/yyyy here, while
            // DT_NGAY_SINH keeps the raw value for sorting. CMND is filled from ma_dinh_danh.
            var raw = this.Query<DanhSachHenTiemQueryOutput>(sql, p)
               .GroupBy(x => new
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
                   x.ho_ten, x.ho_ten_en,
                   x.dt_ngay_sinh,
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
                   x.ngay_tiem_chung_day_du
               })
               .Select(x => new DanhSachHenTiemBO()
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
                   DoiTuong = Tranform(new DoiTuongBO()
                   {
                       DOI_TUONG_ID = x.Key.doi_tuong_id,
                       MA_DOI_TUONG = x.Key.ma_doi_tuong,
                       HO_TEN = x.Key.ho_ten,
                       HO_TEN_EN = x.Key.ho_ten_en,
                       NGAY_SINH = x.Key.dt_ngay_sinh == null ? null : x.Key.dt_ngay_sinh.Value.ToString("dd/MM/yyyy"),
                       DT_NGAY_SINH = x.Key.dt_ngay_sinh,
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
                       NGAY_TIEM_CHUNG_DAY_DU = x.Key.ngay_tiem_chung_day_du
                   }),
                   DsVacxin = x.Where(y => y.danh_sach_vacxin_tiem_id.HasValue)
                           .Select(y => new DanhSachHenTiemVacxinBO()
                           {
                               DANH_SACH_VACXIN_TIEM_ID = y.danh_sach_vacxin_tiem_id.GetValueOrDefault(),
                               VACXIN_ID = y.vacxin_id,
                               TEN_VACXIN = y.ten_vacxin,
                               THU_TU_MUI_TIEM = y.thu_tu_mui_tiem
                           })
                           .ToList()
               }).ToList();

            // The outer SELECT has no ORDER BY of its own, so the order after the joins is not
            // fixed. This sort repeats the SQL paging order, with the same tie-breaker, on the
            // current page only.
            if (input.SortKey == "ma_doi_tuong")
            {
                if (input.SortValue == "asc")
                {
                    // Sorts ascending by child code, and bookings with the same code keep
                    // ascending booking-id order as in the SQL.
                    return raw.OrderBy(x => x.DoiTuong.MA_DOI_TUONG).ThenBy(x => x.DanhSachTreTiemId).ToList();
                }

                // Descending by code only. The booking-id tie-breaker stays ascending, matching
                // the SQL tie-breaker, which has no desc.
                return raw.OrderByDescending(x => x.DoiTuong.MA_DOI_TUONG).ThenBy(x => x.DanhSachTreTiemId).ToList();
            }
            else if (input.SortKey == "ngay_sinh")
            {
                if (input.SortValue == "asc")
                {
                    // DT_NGAY_SINH is compared with the default nullable comparer, so bookings
                    // with no birth date come first in ascending order.
                    return raw.OrderBy(x => x.DoiTuong.DT_NGAY_SINH).ThenBy(x => x.DanhSachTreTiemId).ToList();
                }

                // Descending by birth date, with ties still broken by ascending booking id, the
                // same as the paging order.
                return raw.OrderByDescending(x => x.DoiTuong.DT_NGAY_SINH).ThenBy(x => x.DanhSachTreTiemId).ToList();
            }
            else if (input.SortKey == "trang_thai_tiem")
            {
                if (input.SortValue == "asc")
                {
                    // TrangThai comes from NVL(dstt.trang_thai, 0), so null statuses sort as 0
                    // here, just as they did in the SQL.
                    return raw.OrderBy(x => x.TrangThai).ThenBy(x => x.DanhSachTreTiemId).ToList();
                }

                // Descending by status, so bookings with the same status stay in ascending
                // booking-id order.
                return raw.OrderByDescending(x => x.TrangThai).ThenBy(x => x.DanhSachTreTiemId).ToList();
            }

            // This is the fallback for any SortKey not handled above, matching the ho_ten_en
            // branch of the SQL sort.
            if (input.SortValue == "asc")
            {
                // Sorts by the ho_ten_en name column in ascending order, using the booking id as
                // the tie-breaker.
                return raw.OrderBy(x => x.DoiTuong.HO_TEN_EN).ThenBy(x => x.DanhSachTreTiemId).ToList();
            }

            // Any SortValue other than "asc" reaches this line, so the fallback order is
            // descending by name, with ties broken by ascending booking id.
            return raw.OrderByDescending(x => x.DoiTuong.HO_TEN_EN).ThenBy(x => x.DanhSachTreTiemId).ToList();
        }
    }
}

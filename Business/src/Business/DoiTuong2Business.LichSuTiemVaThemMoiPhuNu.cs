/*
 * Reads a person's vaccination history and registers a new person with pregnancy records. The two
 * history readers first look up the person's IS_ACTIVE value and turn it into the literal "0" or
 * "1" that filters their SQL. viewMode then picks between two shapes: one row per injection
 * record, with the facility of the record and of the creating user, or one row per antigen given
 * in each record. GetLichSuTiemPhuNu returns SO_MUI_UV details for one record, with the pregnancy
 * month worked out in SQL. ThemMoiPhuNu saves the person, then the pregnancy rows, then writes an
 * audit entry to MongoDB and resyncs the person into the search index.
 */
using AutoMapper;
using Business.Business;
using Business.CommonBusiness;
using Business.CommonBusiness.EHealth;
using Dapper;
using DAL.Mongo;
using DATA_AUDIT = DAL.Mongo.DATA_AUDIT;
using DAL.Repository;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Lists the injections of one person. The person's own IS_ACTIVE decides the status
        /// filter: 1 gives "1", and any other value, null, or a person not found gives "0". With
        /// viewMode the result has one row per injection record, newest first. Otherwise it has one
        /// row per antigen linked to each record, ordered by the oldest antigen date first, then
        /// the antigen's display order and the sequence number stt. An id with no matching person
        /// row yields an empty list.
        /// </summary>
        public List<LichSuTiemKhangNguyenBO> GetDsLichSuTiemChungCovid(decimal doiTuongId, bool viewMode)
        {
            // Only "0" or "1" is ever assigned here, and the value is spliced into the SQL text as
            // a literal, while the ids go in as bind parameters.
            var isActiveDoiTuong = "0";

            // The status is read from the DOI_TUONG_2 entity set, while both queries below join
            // the doi_tuong_2_covid table.
            var doiTuong = context.DOI_TUONG_2.Find(doiTuongId);
            if (doiTuong != null)
            {
                var tmpIsActive = doiTuong.IS_ACTIVE;
                // A null IS_ACTIVE compares unequal to 1 in the lifted comparison below, so it
                // keeps the default "0". Example: IS_ACTIVE 1 filters d and l on is_active = 1,
                // and IS_ACTIVE 0 or 2 filters them on 0.
                int? isActive = tmpIsActive.HasValue ? (int)tmpIsActive : (int?)null;
                if (isActive == 1)
                {
                    isActiveDoiTuong = "1";
                }
            }

            if (viewMode)
            {
                // The same status filters both the person row d and each injection record l, so a
                // person whose status is 1 lists only records with status 1. Facility names and
                // ids, with TEN_TINH, TEN_HUYEN and TEN_XA, come from two copies of one inline
                // subquery. c1 matches the record's co_so_id. c2 matches the facility of the user
                // in nguoi_tao through dm_nguoidung, giving TEN_CO_SO_CAP_NHAT. Both are LEFT
                // JOINs limited to facilities with is_active 0, so a record whose facility is
                // missing or inactive still appears with null names.
                var sql = $@"SELECT l.lich_su_tiem_id,
                                             l.trang_thai_mui_tiem,
                                             l.vacxin_id,
                                             l.ngay_tiem,
                                             v.ten_vacxin,
                                             v.KHANG_NGUYEN AS DS_KHANG_NGUYEN,
                                             v.tcmr,
                                             v.DUONG_DUNG,
                                             l.thu_tu_mui_tiem,
                                             l.so_mui_uv,
                                             l.loai_co_so_tiem,
                                             l.co_so_id,
                                             c2.tencoso AS TEN_CO_SO_CAP_NHAT,
                                             c1.tencoso AS TEN_CO_SO,
                                             c1.TINH_ID,
                                             c1.HUYEN_ID,
                                             c1.XA_ID,
                                             c1.TENTINH AS TEN_TINH,
                                             c1.TENHUYEN AS TEN_HUYEN,
                                             c1.TENXA AS TEN_XA,
                                             l.DIA_DIEM_TIEM_KHAC,
                                             lsp.thu_tu_mui_tiem AS STT_DPT_VGB_HIB
                                        FROM doi_tuong_2_covid d
                                             JOIN lich_su_tiem_2 l ON d.doi_tuong_2_id = l.doi_tuong_id
                                             JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c1
                                                ON l.co_so_id = c1.coso_id
                                             LEFT JOIN dm_nguoidung nd on l.nguoi_tao = nd.dm_nguoidung_id

                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c2
                                                ON nd.coso_id = c2.coso_id

                                             LEFT JOIN lich_su_dpt_vgb_hib lsp
                                                ON l.lich_su_tiem_id = lsp.lich_su_tiem_id
                                       WHERE     d.is_active = {isActiveDoiTuong}
                                             AND l.is_active = {isActiveDoiTuong}
                                             AND v.is_active = 0
                                             AND d.doi_tuong_2_id = :doiTuongId
                                    ORDER BY l.ngay_tiem DESC";

                // Oracle bind variables carry the colon only in the SQL text, so the name added
                // here is doiTuongId without it.
                var parameters = new DynamicParameters();
                parameters.Add("doiTuongId", doiTuongId);

                // The aliases in the SELECT line up with LichSuTiemKhangNguyenBO property names. A
                // record with several lich_su_dpt_vgb_hib rows appears once per such row.
                return Query<LichSuTiemKhangNguyenBO>(
                    sql,
                    param: parameters).ToList();
            }

            // This is the per-antigen form. lich_su_tiem_khang_nguyen gives one row per antigen of
            // each injection record, joined to khangnguyen for its name and limited to antigens
            // with is_active 0. Here NGAY_TIEM and STT come from the antigen row, not the record,
            // and only the record's own facility c1 is looked up. Sorting runs ascending by date,
            // then by the antigen's display order and id, so a record with two antigens yields two
            // rows.
            var commandText = $@"SELECT l.lich_su_tiem_id,
                                                 l.trang_thai_mui_tiem,
                                                 l.vacxin_id,
                                                 kn.khangnguyen_id AS KHANG_NGUYEN_ID,
                                                 kn.tenkhangnguyen AS TEN_KHANG_NGUYEN,
                                                 lstkn.stt,
                                                 v.tcmr,v.DUONG_DUNG,
                                                 lstkn.ngay_tiem,
                                                 v.ten_vacxin,
                                                 l.loai_co_so_tiem,
                                                 l.co_so_id,
                                                 c1.tencoso AS TEN_CO_SO,
                                                 c1.TINH_ID,
                                                 c1.HUYEN_ID,
                                                 c1.XA_ID,
                                                 c1.TENTINH AS TEN_TINH,
                                                 c1.TENHUYEN AS TEN_HUYEN,
                                                 c1.TENXA AS TEN_XA,
                                                 l.DIA_DIEM_TIEM_KHAC
                                            FROM doi_tuong_2_covid d
                                                 JOIN lich_su_tiem_khang_nguyen lstkn
                                                    ON d.doi_tuong_2_id = lstkn.doi_tuong_id
                                                 JOIN khangnguyen kn ON lstkn.khang_nguyen_id = kn.khangnguyen_id
                                                 JOIN lich_su_tiem_2 l ON lstkn.lich_su_tiem_id = l.lich_su_tiem_id
                                                 JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                                 LEFT JOIN (SELECT c.coso_id,
                                                                   c.tencoso,
                                                                   c.tinh_id,
                                                                   c.huyen_id,
                                                                   c.xa_id,
                                                                   t.tentinh,
                                                                   h.tenhuyen,
                                                                   x.tenxa
                                                              FROM cosotiemchung c
                                                                   LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                                   LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                                   LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                             WHERE c.is_active = 0) c1
                                                    ON l.co_so_id = c1.coso_id
                                           WHERE     d.is_active = {isActiveDoiTuong}
                                                 AND l.is_active = {isActiveDoiTuong}
                                                 AND v.is_active = 0
                                                 AND d.doi_tuong_2_id = :doiTuongId
                                                 AND kn.is_active = 0
                                        ORDER BY lstkn.ngay_tiem,
                                                 kn.thu_tu_hien_thi,
                                                 kn.khangnguyen_id,
                                                 kn.tenkhangnguyen,
                                                 lstkn.stt";

            var qParameters = new DynamicParameters();
            qParameters.Add("doiTuongId", doiTuongId);

            return Query<LichSuTiemKhangNguyenBO>(
                commandText,
                param: qParameters).ToList();
        }
        /// <summary>
        /// Uses the same two query shapes as GetDsLichSuTiemChungCovid, narrowed to one injection
        /// record by lichSuTiemId. These queries read doi_tuong_2 instead of doi_tuong_2_covid and
        /// put no status filter on the record l itself. The record is therefore returned whatever
        /// its own is_active, as long as the person, vaccine and, in the second shape, antigen
        /// filters pass. The list can still hold several rows, one per linked antigen or per
        /// lich_su_dpt_vgb_hib row in viewMode, and it is empty when the record does not belong to
        /// doiTuongId.
        /// </summary>
        public List<LichSuTiemKhangNguyenBO> GetTopLichSuTiemChung(decimal doiTuongId, decimal lichSuTiemId, bool viewMode)
        {
            // The status literal is worked out as in GetDsLichSuTiemChungCovid: "1" only for
            // IS_ACTIVE 1.
            var isActiveDoiTuong = "0";

            var doiTuong = context.DOI_TUONG_2.Find(doiTuongId);
            if (doiTuong != null)
            {
                var tmpIsActive = doiTuong.IS_ACTIVE;
                int? isActive = tmpIsActive.HasValue ? (int)tmpIsActive : (int?)null;
                if (isActive == 1)
                {
                    isActiveDoiTuong = "1";
                }
            }

            if (viewMode)
            {
                // Both ids are bound and must match together, so a lichSuTiemId belonging to
                // another person matches no row.
                var sql = $@"SELECT l.lich_su_tiem_id,
                                             l.trang_thai_mui_tiem,
                                             l.vacxin_id,
                                             l.ngay_tiem,
                                             v.ten_vacxin,
                                             v.KHANG_NGUYEN AS DS_KHANG_NGUYEN,
                                             v.tcmr,
                                             v.DUONG_DUNG,
                                             l.thu_tu_mui_tiem,
                                             l.so_mui_uv,
                                             l.loai_co_so_tiem,
                                             l.co_so_id,
                                             c2.tencoso AS TEN_CO_SO_CAP_NHAT,
                                             c1.tencoso AS TEN_CO_SO,
                                             c1.TINH_ID,
                                             c1.HUYEN_ID,
                                             c1.XA_ID,
                                             c1.TENTINH AS TEN_TINH,
                                             c1.TENHUYEN AS TEN_HUYEN,
                                             c1.TENXA AS TEN_XA,
                                             l.DIA_DIEM_TIEM_KHAC,
                                             lsp.thu_tu_mui_tiem AS STT_DPT_VGB_HIB
                                        FROM doi_tuong_2 d
                                             JOIN lich_su_tiem_2 l ON d.doi_tuong_2_id = l.doi_tuong_id
                                             JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c1
                                                ON l.co_so_id = c1.coso_id
                                             LEFT JOIN dm_nguoidung nd on l.nguoi_tao = nd.dm_nguoidung_id

                                             LEFT JOIN (SELECT c.coso_id,
                                                               c.tencoso,
                                                               c.tinh_id,
                                                               c.huyen_id,
                                                               c.xa_id,
                                                               t.tentinh,
                                                               h.tenhuyen,
                                                               x.tenxa
                                                          FROM cosotiemchung c
                                                               LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                               LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                               LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                         WHERE c.is_active = 0) c2
                                                ON nd.coso_id = c2.coso_id

                                             LEFT JOIN lich_su_dpt_vgb_hib lsp
                                                ON l.lich_su_tiem_id = lsp.lich_su_tiem_id
                                       WHERE     d.is_active = {isActiveDoiTuong}
                                             AND v.is_active = 0
                                             AND d.doi_tuong_2_id = :doiTuongId
                                             AND l.lich_su_tiem_id = :lichSuTiemId
                                    ORDER BY l.ngay_tiem DESC";

                var parameters = new DynamicParameters();
                parameters.Add("doiTuongId", doiTuongId);
                parameters.Add("lichSuTiemId", lichSuTiemId);

                return Query<LichSuTiemKhangNguyenBO>(
                    sql,
                    param: parameters).ToList();
            }

            // This is the per-antigen form for the one record. Rows appear only for antigens with
            // is_active 0, so a record whose antigens are all inactive returns nothing here, even
            // though the viewMode form would return it.
            var commandText = $@"SELECT l.lich_su_tiem_id,
                                                 l.trang_thai_mui_tiem,
                                                 l.vacxin_id,
                                                 kn.khangnguyen_id AS KHANG_NGUYEN_ID,
                                                 kn.tenkhangnguyen AS TEN_KHANG_NGUYEN,
                                                 lstkn.stt,
                                                 v.tcmr,v.DUONG_DUNG,
                                                 lstkn.ngay_tiem,
                                                 v.ten_vacxin,
                                                 l.loai_co_so_tiem,
                                                 l.co_so_id,
                                                 c1.tencoso AS TEN_CO_SO,
                                                 c1.TINH_ID,
                                                 c1.HUYEN_ID,
                                                 c1.XA_ID,
                                                 c1.TENTINH AS TEN_TINH,
                                                 c1.TENHUYEN AS TEN_HUYEN,
                                                 c1.TENXA AS TEN_XA,
                                                 l.DIA_DIEM_TIEM_KHAC
                                            FROM doi_tuong_2 d
                                                 JOIN lich_su_tiem_khang_nguyen lstkn
                                                    ON d.doi_tuong_2_id = lstkn.doi_tuong_id
                                                 JOIN khangnguyen kn ON lstkn.khang_nguyen_id = kn.khangnguyen_id
                                                 JOIN lich_su_tiem_2 l ON lstkn.lich_su_tiem_id = l.lich_su_tiem_id
                                                 JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                                 LEFT JOIN (SELECT c.coso_id,
                                                                   c.tencoso,
                                                                   c.tinh_id,
                                                                   c.huyen_id,
                                                                   c.xa_id,
                                                                   t.tentinh,
                                                                   h.tenhuyen,
                                                                   x.tenxa
                                                              FROM cosotiemchung c
                                                                   LEFT JOIN tinh t ON c.tinh_id = t.tinh_id
                                                                   LEFT JOIN huyen h ON c.huyen_id = h.huyen_id
                                                                   LEFT JOIN xa x ON c.xa_id = x.xa_id
                                                             WHERE c.is_active = 0) c1
                                                    ON l.co_so_id = c1.coso_id
                                           WHERE     d.is_active = {isActiveDoiTuong}
                                                 AND v.is_active = 0
                                                 AND d.doi_tuong_2_id = :doiTuongId
                                                 AND l.lich_su_tiem_id = :lichSuTiemId
                                                 AND kn.is_active = 0
                                        ORDER BY lstkn.ngay_tiem,
                                                 kn.thu_tu_hien_thi,
                                                 kn.khangnguyen_id,
                                                 kn.tenkhangnguyen,
                                                 lstkn.stt";

            var qParameters = new DynamicParameters();
            qParameters.Add("doiTuongId", doiTuongId);
            qParameters.Add("lichSuTiemId", lichSuTiemId);

            return Query<LichSuTiemKhangNguyenBO>(
                commandText,
                param: qParameters).ToList();
        }

        /// <summary>
        /// Returns the SO_MUI_UV details of one injection record as a TiemChungVacxinUonVan list.
        /// Only a record with is_active 0 and a non-null SO_MUI_UV qualifies; any other record
        /// gives an empty list.
        /// </summary>
        public List<TiemChungVacxinUonVan> GetLichSuTiemPhuNu(decimal lichSuTiemId)
        {
            // The pregnancy is_active check sits in the LEFT JOIN condition, not in WHERE, so a
            // record linked to an inactive or missing pregnancy still returns, only without a
            // pregnancy date. thangThai counts whole 30-day blocks between the truncated pregnancy
            // date and the truncated injection date, and NVL2 gives 0 when there is no pregnancy
            // date. Example: 95 days apart gives 95/30 = 3.17, which FLOOR makes 3, and 29 days
            // gives 0. TRUNC drops the time of day, so the hour of injection adds no fraction.
            // phanUngSauTiem is constant text, not read from any table.
            var commandText = $@"SELECT to_char(l.ngay_tiem,'yyyy-mm-dd') as ngayTiem,
                                      l.SO_MUI_UV as UV,
                                      FLOOR(NVL2(lsmt.ngay_mang_thai, (TRUNC(l.ngay_tiem) - TRUNC(lsmt.ngay_mang_thai))/30, 0)) AS thangThai,
                                      '' as phanUngSauTiem
                                   FROM  lich_su_tiem_2 l    
                                   LEFT JOIN lich_su_mang_thai lsmt  ON (lsmt.lich_su_mang_thai_id  = l.lich_su_mang_thai_id and lsmt.is_active = 0)
                                   WHERE l.is_active               = 0
                                         AND l.lich_su_tiem_id = :lichSuTiemId
                                         AND l.SO_MUI_UV IS NOT NULL          
                                   ORDER BY l.SO_MUI_UV";
            var qParameters = new DynamicParameters();
            qParameters.Add("lichSuTiemId", lichSuTiemId);
            return Query<TiemChungVacxinUonVan>(commandText, param: qParameters).ToList();
        }

        /// <summary>
        /// Builds a new DOI_TUONG_2 from doiTuongBO and saves it. It then saves one
        /// LICH_SU_MANG_THAI row per pregnancy entry, writes a creation audit entry to MongoDB and
        /// resyncs the person into the search index, and it returns the saved entity. No
        /// transaction is opened here and each step saves on its own, so a failure partway leaves
        /// the earlier saves in place.
        /// </summary>
        public async System.Threading.Tasks.Task<DOI_TUONG_2> ThemMoiPhuNu(DoiTuongBO doiTuongBO, UserInfoBO userInfo)
        {
            CosotiemchungBusiness cosotiemchungBusiness = new CosotiemchungBusiness(context);
            DOI_TUONG_2 doiTuong = new DOI_TUONG_2();
            // TenDoiTuong must be non-null, since Trim on null throws. HO_TEN_EN holds the
            // trimmed, lower-cased name passed through CommonConvert.ConvertToUnSign.
            doiTuong.HO_TEN = doiTuongBO.TenDoiTuong.Trim();
            doiTuong.HO_TEN_EN = CommonHelper.CommonConvert.ConvertToUnSign(doiTuongBO.TenDoiTuong.Trim().ToLower());
            if (!string.IsNullOrEmpty(doiTuongBO.NgaySinh))
            {
                // ParseExact accepts only a two-digit day and month and a four-digit year
                // separated by slashes, and throws FormatException on any other shape. An empty
                // NgaySinh skips parsing and leaves NGAY_SINH unset.
                doiTuong.NGAY_SINH = DateTime.ParseExact(doiTuongBO.NgaySinh, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
            }

            // The code is built from the registration commune id and the birth year, so both
            // XaDangKyId and a birth date are required. .Value on a null nullable throws
            // InvalidOperationException before anything is saved.
            doiTuong.MA_DOI_TUONG = SinhMaDoiTuong(doiTuongBO.XaDangKyId.Value, doiTuong.NGAY_SINH.Value.Year);

            doiTuong.NGUNG_THEO_DOI = doiTuongBO.NgungTheoDoi;
            doiTuong.SO_DIEN_THOAI = doiTuongBO.DienThoai;
            doiTuong.MA_DINH_DANH = doiTuongBO.CMT;

            doiTuong.DAN_TOC_ID = doiTuongBO.DanTocId;

            doiTuong.TINH_ID = doiTuongBO.TinhId;
            doiTuong.HUYEN_ID = doiTuongBO.HuyenId;
            doiTuong.XA_ID = doiTuongBO.XaId;

            doiTuong.THON_AP_ID = doiTuongBO.ThonApId;
            doiTuong.DIA_CHI = doiTuongBO.DiaChiChiTiet;

            // These copies keep null as null. XaDangKyId cannot be null by this point, because it
            // was already read through .Value above.
            doiTuong.TINH_DANG_KY_ID = doiTuongBO.TinhDangKyId.HasValue ? (decimal?)doiTuongBO.TinhDangKyId : null;
            doiTuong.HUYEN_DANG_KY_ID = doiTuongBO.HuyenDangKyId.HasValue ? (decimal?)doiTuongBO.HuyenDangKyId : null;
            doiTuong.XA_DANG_KY_ID = doiTuongBO.XaDangKyId.HasValue ? (decimal?)doiTuongBO.XaDangKyId : null;

            doiTuong.THON_AP_DANG_KY_ID = doiTuongBO.ThonApDangKyId;

            doiTuong.DIA_CHI_DANG_KY = doiTuongBO.DiaChiDangKyChiTiet;

            doiTuong.SO_MUI_UV_DA_TIEM = doiTuongBO.SoMuiUVDaTiem;
            doiTuong.THE_BHYT = doiTuongBO.TheBHYT;



            // The facility is looked up from the three registration ids plus the fixed value 4.
            // When none is found, CO_SO_ID stays unset and no notification is made.
            var coSoDangKy = cosotiemchungBusiness.GetCoSoByParams(doiTuongBO.TinhDangKyId, doiTuongBO.HuyenDangKyId, doiTuongBO.XaDangKyId, 4);
            if (coSoDangKy != null)
            {
                doiTuong.CO_SO_ID = coSoDangKy.COSO_ID;
                // The registering facility is notified only when the user works at another
                // facility; a user without one sends none. The notification is created before the
                // person row is inserted, so it is not rolled back if the insert fails.
                if (userInfo.CoSoTiemID.HasValue && coSoDangKy.COSO_ID != userInfo.CoSoTiemID)
                {
                    var thongBaoBusiness = new ThongBaoBusiness(context);
                    // The facility id is narrowed to int here, so it must fit that range.
                    thongBaoBusiness.TaoThongBaoTaoMoiDoiTuong(userInfo.UserID, userInfo.CoSoTiemID.Value, (int)doiTuong.CO_SO_ID.Value, userInfo.TenCoSo, doiTuong.HO_TEN, doiTuong.MA_DOI_TUONG);
                }
            }

            doiTuong.GHI_CHU = doiTuongBO.GhiChu;
            // IS_ACTIVE 0 makes the history readers above filter this person's records on
            // is_active 0. GIOI_TINH is fixed to 1 for every row created here.
            doiTuong.IS_ACTIVE = 0;
            doiTuong.NGAY_TAO = DateTime.Now;
            doiTuong.NGUOI_TAO = userInfo.UserID;
            doiTuong.GIOI_TINH = 1;
            // The pregnancy rows and the audit entry both read DOI_TUONG_2_ID, so this save has to
            // come first for them to get the stored id.
            repository.Insert(doiTuong);
            repository.Save();

            // Pregnancy rows are written only when both LanMangThai and NgayMangThai are non-null
            // and non-empty. The loop runs over LanMangThai and reads NgayMangThai, TrangThai and
            // NgaySinhEmBe at the same index. Those three arrays must therefore be non-null and at
            // least as long, or the loop throws partway.
            if (doiTuongBO.LanMangThai != null && doiTuongBO.NgayMangThai != null && doiTuongBO.LanMangThai.Length > 0 && doiTuongBO.NgayMangThai.Length > 0)
            {
                LichSuMangThaiRepository LichSuMangThaiRepository = new LichSuMangThaiRepository(context);
                for (int i = 0; i < doiTuongBO.LanMangThai.Length; i++)
                {
                    LICH_SU_MANG_THAI lichSuMangThai = new LICH_SU_MANG_THAI();
                    lichSuMangThai.DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID;
                    // LanMangThai and TrangThai values are narrowed to short, so they must fit its
                    // range.
                    lichSuMangThai.LAN_MANG_THAI = (short)doiTuongBO.LanMangThai[i];
                    lichSuMangThai.NGAY_MANG_THAI = DateTime.ParseExact(doiTuongBO.NgayMangThai[i], "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    lichSuMangThai.IS_ACTIVE = 0;
                    lichSuMangThai.NGAY_TAO = DateTime.Now;
                    lichSuMangThai.NGUOI_TAO = userInfo.UserID;
                    lichSuMangThai.TRANG_THAI = (short)doiTuongBO.TrangThai[i];
                    // An empty NgaySinhEmBe entry leaves NGAY_SINH_EM_BE unset; a non-empty one
                    // must follow dd/MM/yyyy.
                    if (!string.IsNullOrEmpty(doiTuongBO.NgaySinhEmBe[i]))
                    {
                        lichSuMangThai.NGAY_SINH_EM_BE = DateTime.ParseExact(doiTuongBO.NgaySinhEmBe[i], "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    LichSuMangThaiRepository.Insert(lichSuMangThai);
                    // Each row is saved on its own. If a later entry fails to parse, the person
                    // and the earlier pregnancy rows stay saved.
                    LichSuMangThaiRepository.Save();
                }
            }

            // One entry records the creation of the whole row: the changed column is marked as all
            // columns, the old value is blank, and the new value marks creation. The user name and
            // the user's facility name are stored as the author.
            DATA_AUDIT audit = new DATA_AUDIT
            {
                ROW_ID = doiTuong.DOI_TUONG_2_ID,
                CHANGED_BY_USER = userInfo.Username,
                CHANGED_BY_ORG = userInfo.TenCoSo,
                CHANGED_COLUMN = "Toàn bộ",
                CHANGED_COLUMN_DISPLAY_NAME = "Toàn bộ",
                CHANGED_DATE = DateTime.Now,
                CHANGED_TABLE = "DOI_TUONG_2",
                OLD_VALUE = "",
                NEW_VALUE = "Tạo mới"
            };
            MongoDbRepository<DATA_AUDIT> auditRepository = new MongoDbRepository<DATA_AUDIT>();
            // The insert task is not awaited, so the method goes on at once and any error from
            // this insert does not surface here.
            auditRepository.Collection.InsertOneAsync(audit);

            // Failures of the search index sync are logged and swallowed, so the saved person is
            // still returned when indexing fails.
            try
            {
                var elasticsearchBusiness = new Elasticsearch.ElasticsearchBusiness();
                await elasticsearchBusiness.DongBoTheoDoiTuong(doiTuong.DOI_TUONG_2_ID).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                log.Error(e);
            }

            return doiTuong;
        }

    }
}

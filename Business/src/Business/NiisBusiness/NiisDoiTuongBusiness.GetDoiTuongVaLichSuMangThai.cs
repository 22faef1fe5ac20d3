/*
 * Reads and maintains, through Oracle SQL run with Dapper parameters, a tracked person's profile
 * and that person's pregnancy-history rows, and pages through the people one user created. Every
 * query and update here touches only rows with IS_ACTIVE = 0, and deletion flips that flag to 1,
 * so removed rows drop out of all reads. Dates cross the boundary as dd/mm/yyyy strings: reads
 * format them with TO_CHAR, the insert parses them in C#, and the checks and the update convert
 * them with TO_DATE. The duplicate-number and date-order checks are separate calls, and neither
 * write method runs them itself. After a write that changed a row, an Elasticsearch sync for the
 * person is attempted and any failure there is only logged.
 */
using Dapper;
using Nest;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Business.CommonBusiness.NiisBO;
using Business.Business.Elasticsearch;
using Model.TCMR;
using DbType = System.Data.DbType;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Lấy thông tin đối tượng
        /// </summary>
        /// <param name="MaDoiTuong"></param>
        /// <returns></returns>
        public async Task<DoiTuongBO> GetDoiTuongByMaDoiTuong(string MaDoiTuong)
        {
            //Lấy thông tin đối tượng
            string sqlGetThongTinCaNhan = @"SELECT
                            d.ma_doi_tuong, 
                            d.doi_tuong_2_id as doi_tuong_id,
                            d.ngung_theo_doi,
                            d.ho_ten,
                            TO_CHAR(d.ngay_sinh, 'dd/mm/yyyy') AS ngay_sinh,
                            d.gioi_tinh,
                            d.dan_toc_id,
                            dt.ten_dan_toc,
                            d.so_dien_thoai,
                            d.ma_dinh_danh         AS cmnd,
                            d.tiem_chung_day_du,
                            nvl2(d.ngay_tiem_chung_day_du, TO_CHAR(d.ngay_tiem_chung_day_du, 'dd/mm/yyyy'), NULL) AS ngay_tiem_chung_day_du,
                            d.so_mui_uvss_me_tiem,
                            d.tre_duoc_bao_ve_uvss,
                            nvl2(d.ngay_bvuvss, TO_CHAR(d.ngay_bvuvss, 'dd/mm/yyyy'), NULL) AS ngay_bvuvss,
                            d.nguoi_cham_soc,
                            d.ten_me,
                            d.dien_thoai_me,
                            d.nam_sinh_me,
                            d.cmt_me,
                            d.ten_bo,
                            d.dien_thoai_bo,
                            d.nam_sinh_bo,
                            d.cmt_bo,
                            d.ten_nguoi_bao_ho,
                            d.dien_thoai_nguoi_bao_ho,
                            d.nam_sinh_nguoi_bao_ho,
                            d.cmt_nguoi_bao_ho,
                            d.tinh_id              AS ho_khau_tinh_id,
                            d.huyen_id             AS ho_khau_huyen_id,
                            d.xa_id                AS ho_khau_xa_id,
                            d.thon_ap_id           AS ho_khau_thon_ap_id,
                            t.tentinh              AS ho_khau_ten_tinh,
                            h.tenhuyen             AS ho_khau_ten_huyen,
                            x.tenxa                AS ho_khau_ten_xa,
                            ta.ten_thon_ap         AS ho_khau_ten_thon_ap,
                            d.dia_chi              AS ho_khau_dia_chi,
                            d.tinh_dang_ky_id      AS tam_tru_tinh_id,
                            d.huyen_dang_ky_id     AS tam_tru_huyen_id,
                            d.xa_dang_ky_id        AS tam_tru_xa_id,
                            d.thon_ap_dang_ky_id   AS tam_tru_thon_ap_id,
                            t_dk.tentinh           AS tam_tru_ten_tinh,
                            h_dk.tenhuyen          AS tam_tru_ten_huyen,
                            x_dk.tenxa             AS tam_tru_ten_xa,
                            ta_dk.ten_thon_ap      AS tam_tru_ten_thon_ap,
                            d.dia_chi_dang_ky      AS tam_tru_dia_chi,
                            d.ghi_chu,
                            d.the_bhyt,
                            t.vung_mien            AS vung_mien_id,
                            t_dk.vung_mien         AS vung_mien_dang_ky_id,
                            ROW_NUMBER() OVER(
                                ORDER BY
                                    d.ngay_sinh DESC
                            ) AS rn
                        FROM
                            doi_tuong_2   d
                            JOIN tinh          t ON d.tinh_id = t.tinh_id
                            JOIN tinh          t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                            JOIN huyen         h ON d.huyen_id = h.huyen_id
                            JOIN huyen         h_dk ON d.huyen_dang_ky_id = h_dk.huyen_id
                            JOIN xa            x ON d.xa_id = x.xa_id
                            JOIN xa            x_dk ON d.xa_dang_ky_id = x_dk.xa_id
                            LEFT JOIN thon_ap       ta ON d.thon_ap_id = ta.thon_ap_id
                                                    AND ta.is_active = 0
                            LEFT JOIN thon_ap       ta_dk ON d.thon_ap_dang_ky_id = ta_dk.thon_ap_id
                                                        AND ta_dk.is_active = 0
                            LEFT JOIN dan_toc       dt ON d.dan_toc_id = dt.dan_toc_id
                                                    AND dt.is_active = 0
                        WHERE
                            d.is_active = 0
                            AND d.ma_doi_tuong = :madoituong";
            // The person is matched by ma_doi_tuong among active rows. Inner joins to tinh, huyen
            // and xa for both the registered (ho_khau) and the temporary (tam_tru) address mean a
            // person whose province, district or commune id has no matching row is not returned at
            // all. Missing hamlet or ethnicity rows only leave those names null, because those are
            // left joins.
            var parameters = new DynamicParameters();
            parameters.Add("madoituong", MaDoiTuong);
            // Birth date and the two protection dates come back already formatted as dd/mm/yyyy
            // text by TO_CHAR, not as date values.
            var doiTuong = await QueryFirstAsync<DoiTuongBO>(sqlGetThongTinCaNhan, parameters);
            
            return doiTuong;
        }

        /// <summary>
        /// Lấy thông tin khai thông tin cơ bản của đối tượng cùng HỒ SƠ SỨC KHỎE là chương trình Phòng chống dịch covid
        /// </summary>
        /// <param name="hsskid"></param>
        /// <returns></returns>
        public async Task<DoiTuongCovidBO> GetDoiTuongCovidByHSSKId(string hsskid)
        {
            //Lấy thông tin đối tượng
            string sqlGetThongTinCaNhan = @"SELECT       d.doi_tuong_2_id as doi_tuong_id,
                                       d.ma_doi_tuong,
                                       d.ho_ten,
                                       to_char(d.ngay_sinh,'dd/mm/yyyy') as ngay_sinh,
                                       d.gioi_tinh,
                                       d.dan_toc_id,
                                       d.so_dien_thoai,
                                       d.ma_dinh_danh AS cmnd,
                                       d.tiem_chung_day_du,
                                       d.ngay_tiem_chung_day_du,
                                       d.so_mui_uvss_me_tiem,
                                       d.tre_duoc_bao_ve_uvss,
                                       d.nguoi_cham_soc,
                                       d.ten_me,
                                       d.dien_thoai_me,
                                       d.nam_sinh_me,
                                       d.cmt_me,
                                       d.ten_bo,
                                       d.dien_thoai_bo,
                                       d.nam_sinh_bo,
                                       d.cmt_bo,
                                       d.ten_nguoi_bao_ho,
                                       d.dien_thoai_nguoi_bao_ho,
                                       d.nam_sinh_nguoi_bao_ho,
                                       d.cmt_nguoi_bao_ho,
                                       d.tinh_id AS ho_khau_tinh_id,
                                       d.huyen_id AS ho_khau_huyen_id,
                                       d.xa_id AS ho_khau_xa_id,
                                       d.dia_chi AS ho_khau_dia_chi,
                                       d.tinh_dang_ky_id AS tam_tru_tinh_id,
                                       d.huyen_dang_ky_id AS tam_tru_huyen_id,
                                       d.xa_dang_ky_id AS tam_tru_xa_id,
                                       d.dia_chi_dang_ky AS tam_tru_dia_chi
                          FROM DOI_TUONG_2_COVID d
                          WHERE d.IS_ACTIVE = 0 AND d.HSSK_ID = :HSSK_ID";
            // This reads DOI_TUONG_2_COVID by HSSK_ID rather than DOI_TUONG_2, and it joins no
            // lookup tables, so addresses and ethnicity come back only as ids. Unlike the lookup
            // by code, ngay_tiem_chung_day_du is selected as the raw column, not as a formatted
            // string.
            var parameters = new DynamicParameters();
            parameters.Add("HSSK_ID", hsskid);
            var doiTuong = await QueryFirstAsync<DoiTuongCovidBO>(sqlGetThongTinCaNhan, parameters);

            return doiTuong;
        }

        /// <summary>
        /// Lấy lịch sử thai kỳ của đối tượng theo Mã đối tượng
        /// </summary>
        /// <param name="doiTuongId"></param>
        /// <returns></returns>
        public async Task<List<LichSuMangThaiBO>> GetLichSuMangThai(decimal doiTuongId)
        {
            // Dates are returned as DD/MM/YYYY text, the same shape ThemLichSuMangThai parses and
            // the check and update statements pass to TO_DATE. A row read here can therefore be
            // edited and sent back without reformatting. Sorting by LAN_MANG_THAI lists
            // pregnancies by their number, not by their date.
            string sqlGetLichSuMangThai = @"SELECT LICH_SU_MANG_THAI_ID,
                                   LAN_MANG_THAI,
                                   TO_CHAR (NGAY_MANG_THAI, 'DD/MM/YYYY') AS NGAY_MANG_THAI,
                                   TRANG_THAI,
                                   TO_CHAR (NGAY_SINH_EM_BE, 'DD/MM/YYYY') AS NGAY_SINH_EM_BE,
                                   DOI_TUONG_ID
                              FROM LICH_SU_MANG_THAI
                             WHERE IS_ACTIVE = 0 AND DOI_TUONG_ID = :doiTuongId order by LAN_MANG_THAI";
            var parameters = new DynamicParameters();
            parameters.Add("doiTuongId", doiTuongId);
            var lichSuThaiKy = await base.QueryAsync<LichSuMangThaiBO>(sqlGetLichSuMangThai, parameters);
            // The query result is materialised into a List, so the rows are read once, here,
            // before the method returns.
            return lichSuThaiKy.ToList();
        }

        /// <summary>
        /// Thêm mới lịch sử thai kỳ
        /// </summary>
        /// <param name="lichSuMangThaiBO"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<decimal> ThemLichSuMangThai(LichSuMangThaiBO lichSuMangThaiBO, decimal userId)
        {
            // The new row is written through the LichSuMangThaiBusiness unit (Insert then Save),
            // not through raw SQL like the other writes in this class.
            var lichSuMangThaiBusiness = GetBusiness<LichSuMangThaiBusiness>();
            //Thêm MỚI

            var lsmtEntity = new LICH_SU_MANG_THAI();
            // The key is drawn from the LICH_SU_MANG_THAI_SEQ sequence before the insert, which is
            // how the method can return the new id without reading it back.
            lsmtEntity.LICH_SU_MANG_THAI_ID = lichSuMangThaiBusiness.GetNextSEQValue("LICH_SU_MANG_THAI_SEQ");
            lsmtEntity.DOI_TUONG_ID = lichSuMangThaiBO.DOI_TUONG_ID;
            // ParseExact with "dd/MM/yyyy" requires the pregnancy date in exactly that shape. For
            // example "15/03/2021" becomes 15 March 2021, while "2021-03-15" or null throws before
            // anything is inserted.
            lsmtEntity.NGAY_MANG_THAI = DateTime.ParseExact(lichSuMangThaiBO.NGAY_MANG_THAI, "dd/MM/yyyy", null);
            // The baby's birth date is optional: null, empty or whitespace leaves NGAY_SINH_EM_BE
            // unassigned on the entity.
            if (!string.IsNullOrWhiteSpace(lichSuMangThaiBO.NGAY_SINH_EM_BE))
            {
                lsmtEntity.NGAY_SINH_EM_BE = DateTime.ParseExact(lichSuMangThaiBO.NGAY_SINH_EM_BE, "dd/MM/yyyy", null);
            }
            lsmtEntity.LAN_MANG_THAI = lichSuMangThaiBO.LAN_MANG_THAI;
            lsmtEntity.TRANG_THAI = lichSuMangThaiBO.TRANG_THAI;
            // Creator and creation time are recorded only on insert; CapNhatLichSuMangThai fills
            // nguoi_sua and ngay_sua instead.
            lsmtEntity.NGUOI_TAO = userId;
            lsmtEntity.NGAY_TAO = DateTime.Now;
            // IS_ACTIVE = 0 marks the row as live, and every read and check in this class filters
            // on that value.
            lsmtEntity.IS_ACTIVE = 0;
            lichSuMangThaiBusiness.Insert(lsmtEntity);
            // Save runs before the sync, so the row is already committed when the Elasticsearch
            // update is attempted.
            lichSuMangThaiBusiness.Save();
            // The sync is best-effort. Any exception, including the InvalidOperationException from
            // .Value when DOI_TUONG_ID is null, is logged and swallowed, so the saved row stays
            // and its id is still returned.
            try
            {
                ElasticsearchBusiness eb = new ElasticsearchBusiness();
                await eb.DongBoTheoDoiTuong(lichSuMangThaiBO.DOI_TUONG_ID.Value);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            return lsmtEntity.LICH_SU_MANG_THAI_ID;
        }

        /// <summary>
        /// Kiểm tra trùng lần mang thai
        /// </summary>
        /// <param name="lichSuMangThaiBO"></param>
        /// <returns></returns>
        public async Task<bool> KiemTraTrungLanMangThai(LichSuMangThaiBO lichSuMangThaiBO)
        {
            // Returns true when an active row for the same person already carries this pregnancy
            // number. For example, if the person already has lan_mang_thai 2, checking 2 returns
            // true and checking 3 returns false. The row's own id is not excluded, so an unchanged
            // number on an existing row also counts as taken.
            string sqlKiemTraTrungLanMangThai = @"SELECT lich_su_mang_thai_id
                              FROM lich_su_mang_thai
                             WHERE     is_active = 0
                                   AND lan_mang_thai = :lanMangThai
                                   AND doi_tuong_id = :doiTuongId";
            var parameters = new DynamicParameters();
            parameters.Add("lanMangThai", lichSuMangThaiBO.LAN_MANG_THAI);
            parameters.Add("doiTuongId", lichSuMangThaiBO.DOI_TUONG_ID);
            // The method's answer depends only on whether a non-null id came back, not on which
            // row it was.
            var id = await QueryFirstAsync<decimal?>(sqlKiemTraTrungLanMangThai, parameters);
            return id.HasValue;
        }

        /// <summary>
        /// Kiểm tra ngày mang thai phải lớn hơn hoặc bằng ngày mang thai trước và phải nhỏ hơn hoặc bằng ngày mang thai tiếp theo
        /// </summary>
        /// <param name="lichSuMangThaiBO"></param>
        /// <returns></returns>
        public async Task<bool> KiemTraNgayMangThaiGiuaCacLanMangThai(LichSuMangThaiBO lichSuMangThaiBO)
        {
            // Returns true when the given date breaks the order of pregnancy numbers. That happens
            // if some later-numbered pregnancy is dated on or before it, or some earlier-numbered
            // one is dated on or after it. Example: with lan 1 on 10/01/2020 and lan 3 on
            // 05/05/2022, a lan 2 dated 01/06/2022 matches lan 3 (3 > 2 and 05/05/2022 <=
            // 01/06/2022), so the result is true. A lan 2 dated 01/06/2021 matches nothing. Equal
            // dates count as a conflict. Rows with the same number never match because both
            // comparisons are strict.
            string sqlKiemTraNgayMangThaiGiuaCacLanMangThai = @"SELECT lich_su_mang_thai_id
                              FROM lich_su_mang_thai
                             WHERE     is_active = 0
                                   AND (   (    lan_mang_thai > :lanMangThai1
                                            AND TRUNC (ngay_mang_thai) <=
                                                   TO_DATE ( :ngayMangThai1, 'dd/mm/yyyy'))
                                        OR (    lan_mang_thai < :lanMangThai2
                                            AND TRUNC (ngay_mang_thai) >=
                                                   TO_DATE ( :ngayMangThai2, 'dd/mm/yyyy')))
                                   AND doi_tuong_id = :doiTuongId";
            // The SQL uses separate placeholders for each side of the OR, so the same number and
            // date are added under two names each. The date is sent as text and converted by
            // TO_DATE, while TRUNC drops any time part of the stored date, so the comparison is by
            // whole day.
            var parameters = new DynamicParameters();
            parameters.Add("lanMangThai1", lichSuMangThaiBO.LAN_MANG_THAI);
            parameters.Add("ngayMangThai1", lichSuMangThaiBO.NGAY_MANG_THAI);
            parameters.Add("lanMangThai2", lichSuMangThaiBO.LAN_MANG_THAI);
            parameters.Add("ngayMangThai2", lichSuMangThaiBO.NGAY_MANG_THAI);
            parameters.Add("doiTuongId", lichSuMangThaiBO.DOI_TUONG_ID);
            var id = await QueryFirstAsync<decimal?>(sqlKiemTraNgayMangThaiGiuaCacLanMangThai, parameters);
            return id.HasValue;
        }

        /// <summary>
        /// Cập nhật lịch sử thai kỳ
        /// </summary>
        /// <param name="lichSuMangThaiBO"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<int> CapNhatLichSuMangThai(LichSuMangThaiBO lichSuMangThaiBO, decimal userId)
        {
            var lichSuMangThaiBusiness = GetBusiness<LichSuMangThaiBusiness>();
            // The update is limited to a row that is active, has this id and belongs to this
            // person. An id from another person or an already deleted row changes nothing.
            // ngay_sua comes from the database clock via SYSDATE, not from DateTime.Now as in the
            // insert.
            string sqlCapNhatMangThai = @"UPDATE lich_su_mang_thai
                                   SET lan_mang_thai = :lanMangThai,
                                       ngay_mang_thai = TO_DATE ( :ngayMangThai, 'dd/mm/yyyy'),
                                       ngay_sinh_em_be =
                                          NVL2 ( :ngaySinhEmBe1,
                                                TO_DATE ( :ngaySinhEmBe2, 'dd/mm/yyyy'),
                                                NULL),
                                       ngay_sua = SYSDATE,
                                       nguoi_sua = :userId,
                                       trang_thai = :trangThai
                                 WHERE     lich_su_mang_thai_id = :lichSuMangThaiId
                                       AND doi_tuong_id = :doiTuongId
                                       AND is_active = 0";
            // NVL2 needs the birth date twice, once as the null test and once for TO_DATE, so it
            // is bound under two names. A null birth date clears ngay_sinh_em_be to NULL;
            // otherwise the text must be dd/mm/yyyy or Oracle rejects the statement.
            var parameters = new DynamicParameters();
            parameters.Add("lanMangThai", lichSuMangThaiBO.LAN_MANG_THAI);
            parameters.Add("ngayMangThai", lichSuMangThaiBO.NGAY_MANG_THAI);
            parameters.Add("ngaySinhEmBe1", lichSuMangThaiBO.NGAY_SINH_EM_BE);
            parameters.Add("ngaySinhEmBe2", lichSuMangThaiBO.NGAY_SINH_EM_BE);
            parameters.Add("userId", userId);
            parameters.Add("trangThai", lichSuMangThaiBO.TRANG_THAI);
            parameters.Add("lichSuMangThaiId", lichSuMangThaiBO.LICH_SU_MANG_THAI_ID);
            parameters.Add("doiTuongId", lichSuMangThaiBO.DOI_TUONG_ID);
            // affectedRows is 0 when the id, person or active filter did not match. In that case
            // no sync is attempted and the caller sees 0.
            var affectedRows = await this.ExecuteAsync(sqlCapNhatMangThai, parameters);
            if(affectedRows > 0)
            {
                // As on insert, a failed Elasticsearch sync, or a null DOI_TUONG_ID, is logged
                // only; the committed update is kept and the row count is still returned.
                try
                {
                    ElasticsearchBusiness eb = new ElasticsearchBusiness();
                    await eb.DongBoTheoDoiTuong(lichSuMangThaiBO.DOI_TUONG_ID.Value);
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
            return affectedRows;
        }

        /// <summary>
        /// Xóa lịch sử thai kỳ
        /// </summary>
        /// <param name="doiTuongId"></param>
        /// <param name="lichSuMangThaiId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<int> XoaLichSuMangThai(decimal doiTuongId, decimal lichSuMangThaiId, decimal userId)
        {
            // Deletion is soft: IS_ACTIVE becomes 1 and the editor and time are recorded, so the
            // row is hidden from every read here but stays in the table. Because the WHERE also
            // needs IS_ACTIVE = 0, deleting the same row a second time updates nothing and returns
            // 0.
            string sqlXoaLichSuMangThai = @"UPDATE LICH_SU_MANG_THAI
                            SET IS_ACTIVE = 1, NGAY_SUA = SYSDATE, NGUOI_SUA = :userId
                            WHERE     LICH_SU_MANG_THAI_ID = :lichSuMangThaiId
                                AND DOI_TUONG_ID = :doiTuongId AND IS_ACTIVE = 0";
            var parameters = new DynamicParameters();
            parameters.Add("userId", userId);
            parameters.Add("lichSuMangThaiId", lichSuMangThaiId);
            parameters.Add("doiTuongId", doiTuongId);
            var affectedRows = await this.ExecuteAsync(sqlXoaLichSuMangThai, parameters);
            // The sync runs only when a row was actually deactivated, using the doiTuongId
            // argument directly rather than a value read from the row.
            if (affectedRows > 0)
            {
                try
                {
                    ElasticsearchBusiness eb = new ElasticsearchBusiness();
                    await eb.DongBoTheoDoiTuong(doiTuongId);
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            }
            return affectedRows;
        }

        /// <summary>
        /// Lấy danh sách đối tượng do người dùng này tạo
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<List<DoiTuongBO>> GetDoiTuongByNguoiTao(decimal userId, int pageSize, int pageNumber)
        {
            // An inner query numbers the user's active records by doi_tuong_2_id, and the outer
            // query keeps the slice from FromRn to ToRn. Page boundaries therefore follow id
            // order, not creation date.
            string sqlGetDoiTuong = @"SELECT * FROM (SELECT     d.doi_tuong_2_id as doi_tuong_id,
                                                        d.ma_doi_tuong,
                                                        d.ho_ten,
                                                        to_char(d.ngay_sinh,'dd/mm/yyyy') as ngay_sinh,
                                                        d.gioi_tinh,
                                                        d.dan_toc_id,
                                                        d.so_dien_thoai,
                                                        d.ma_dinh_danh AS cmnd,
                                                        d.tiem_chung_day_du,
                                                        d.ngay_tiem_chung_day_du,
                                                        d.so_mui_uvss_me_tiem,
                                                        d.tre_duoc_bao_ve_uvss,
                                                        d.nguoi_cham_soc,
                                                        d.ten_me,
                                                        d.dien_thoai_me,
                                                        d.nam_sinh_me,
                                                        d.cmt_me,
                                                        d.ten_bo,
                                                        d.dien_thoai_bo,
                                                        d.nam_sinh_bo,
                                                        d.cmt_bo,
                                                        d.ten_nguoi_bao_ho,
                                                        d.dien_thoai_nguoi_bao_ho,
                                                        d.nam_sinh_nguoi_bao_ho,
                                                        d.cmt_nguoi_bao_ho,
                                                        d.tinh_id AS ho_khau_tinh_id,
                                                        d.huyen_id AS ho_khau_huyen_id,
                                                        d.xa_id AS ho_khau_xa_id,
                                                        d.dia_chi AS ho_khau_dia_chi,
                                                        d.tinh_dang_ky_id AS tam_tru_tinh_id,
                                                        d.huyen_dang_ky_id AS tam_tru_huyen_id,
                                                        d.xa_dang_ky_id AS tam_tru_xa_id,
                                                        d.dia_chi_dang_ky AS tam_tru_dia_chi,
                                                        ROW_NUMBER() OVER(ORDER BY d.doi_tuong_2_id) as RowNo
                                            FROM DOI_TUONG_2 d
                                            WHERE d.IS_ACTIVE = 0 AND d.NGUOI_TAO = :UserId) p WHERE p.RowNo >= :FromRn AND p.RowNo <= :ToRn";
            var parameters = new DynamicParameters();
            parameters.Add("UserId", userId);
            // The bounds are 1-based and inclusive. With pageSize 20 and pageNumber 3, FromRn =
            // 20*2+1 = 41 and ToRn = 60, so rows 41 to 60 come back. With pageNumber 0 the range
            // is -19 to 0 and no rows match.
            parameters.Add("FromRn", (pageSize * (pageNumber - 1)) + 1);
            parameters.Add("ToRn", (pageSize * pageNumber));

            // Unlike the other reads here, this method opens its own connection and calls Dapper's
            // SqlMapper.QueryAsync directly. The using block disposes the connection even if the
            // query throws before Close runs.
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var lstDoiTuong = await SqlMapper.QueryAsync<DoiTuongBO>(connection, sqlGetDoiTuong, parameters);
                connection.Close();

                // The rows are listed inside the using block, so all results are read before the
                // connection is disposed.
                return lstDoiTuong.ToList();
            }
        }
    }
}

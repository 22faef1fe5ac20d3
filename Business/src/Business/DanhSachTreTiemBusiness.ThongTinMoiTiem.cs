/*
 * Reads invitation details for one row of a vaccination list (DANH_SACH_TRE_TIEM) or a nutrition
 * list (DANH_SACH_TRE_DINH_DUONG) from an Oracle database with Dapper, mapping each row onto
 * ThongTinDoiTuongMoiTiem. It also holds the write and count steps that go with sending an
 * invitation: decrementing SO_TIN_NHAN_CON_LAI on a DICH_VU_DANG_KY row, stamping DA_MOI_TIEM on a
 * list row, and counting usable registrations for a phone number. The read methods each open and
 * dispose their own connection. The three helpers take a DbConnection from the caller, so the
 * caller owns opening it and any transaction that should group them.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Business.CommonBusiness.MongoDB;
using Dapper;
using Model.TCMR;
using System.Data.Common;
using Payment.Utility;
using Newtonsoft.Json.Linq;

namespace Business.Business
{
    public partial class DanhSachTreTiemBusiness : GenericBussiness<DANH_SACH_TRE_TIEM>
    {
        /// <summary>
        /// Returns null when the query finds no row. Because DICH_VU_DANG_KY is inner-joined, a
        /// child with no active, unexpired registration that has messages left yields no row. If
        /// several registrations match, the query has no ORDER BY, so the row
        /// QueryFirstOrDefaultAsync keeps is not fixed. When a row is found, DaiLyID may be
        /// replaced and NoiDung is filled in.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> GetNoiDungMoiUong_VTM_A(decimal DanhSachTreTiemID)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // TenKhangNguyen depends on age: ADD_MONTHS(NGAY_SINH,37) > sysdate holds for a
                // child aged 36 months, who gets the vitamin A plus weighing text, but not for one
                // past 37 months, who gets only 'cân đo'. GioHenTiem maps LOAI_GIO_HEN_TIEM
                // 1/2/3/4 to morning, afternoon, empty, or the time of NGAY_GIO_HEN_TIEM. An
                // appointment at 14:30 becomes '14h30', since the doubled quotes in this verbatim
                // string reach Oracle as the "h" literal. Any other type falls back to
                // THOI_GIAN_TIEM with a trailing comma. Dates fall back from the child's
                // appointment to the plan's NGAY_BAT_DAU, and the place falls back from the plan's
                // DIA_DIEM to the facility name.
                var sql = @"  SELECT d.HO_TEN AS HoTen,
                                      d.doi_tuong_2_id as DoiTuongID,
                                      c.TENCOSO     AS TenCoSo,
                                      c.DIENTHOAI   AS DienThoaiLienHe,
                                      (
                                      CASE
                                        WHEN ADD_MONTHS(d.NGAY_SINH,37) > sysdate
                                        THEN 'uống Vitamin A phòng bệnh khô mắt và cân đo'
                                      ELSE 'cân đo' END
                                      ) AS TenKhangNguyen,   
                                      (
                                      CASE
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiSang
                                        THEN 'Buổi sáng'
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiChieu
                                        THEN 'Buổi chiều'
                                        WHEN LOAI_GIO_HEN_TIEM = :CaNgay
                                        THEN ''
                                        WHEN LOAI_GIO_HEN_TIEM = :Gio
                                        THEN TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'HH24""h""MI')
                                        ELSE (
                                          CASE
                                            WHEN THOI_GIAN_TIEM = 1
                                            THEN 'Buổi Sáng,'
                                            WHEN THOI_GIAN_TIEM = 2
                                            THEN 'Buổi Chiều,'
                                            ELSE ''
                                          END)
                                      END) AS GioHenTiem,
                                      (
                                      CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE TO_CHAR (kh.NGAY_BAT_DAU, 'DD/MM/YYYY')
                                      END) AS NgayHenTiem,
                                      (
                                      CASE
                                        WHEN kh.DIA_DIEM IS NOT NULL
                                        THEN TO_CHAR (kh.DIA_DIEM)
                                        ELSE TO_CHAR (c.TENCOSO)
                                      END) AS DiaDiemTiem,
                                      dvdk.DIEN_THOAI_NHAN_TIN SoDienThoai,
                                      dvdk.DAI_LY_ID DaiLyID,
                                      (
                                      CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN dstt.NGAY_GIO_HEN_TIEM
                                        ELSE kh.NGAY_BAT_DAU
                                      END) NgayDuDinhTiem,
                                      dstt.DANH_SACH_TRE_DINH_DUONG_ID DanhSachTreTiemID,
                                      c.COSO_ID CoSoId
                                    FROM DANH_SACH_TRE_DINH_DUONG dstt
                                    JOIN KE_HOACH_DINH_DUONG kh
                                    ON kh.is_active                   = 0
                                    AND dstt.KE_HOACH_DINH_DUONG_ID = kh.KE_HOACH_DINH_DUONG_ID
                                    JOIN cosotiemchung c
                                    ON c.coso_id    = kh.CO_SO_ID
                                    AND c.is_active = 0
                                    JOIN doi_tuong_2 d
                                    ON dstt.doi_tuong_id           = d.doi_tuong_2_id
                                    JOIN dich_vu_dang_ky dvdk
                                        ON     dvdk.is_active = 0
                                            AND dvdk.so_tin_nhan_con_lai > 0
                                            AND (   dvdk.ngay_het_han IS NULL
                                                OR TRUNC (dvdk.ngay_het_han) >= SYSDATE)
                                            AND dvdk.doi_tuong_id = dstt.doi_tuong_id

                                    WHERE dstt.IS_ACTIVE           = 0
                                    AND dstt.DANH_SACH_TRE_DINH_DUONG_ID = :DANH_SACH_TRE_DINH_DUONG_ID ";
                var param = new DynamicParameters();
                param.Add("DANH_SACH_TRE_DINH_DUONG_ID", DanhSachTreTiemID);
                // These four short values feed the :BuoiSang/:BuoiChieu/:CaNgay/:Gio comparisons
                // in the GioHenTiem CASE. Changing one changes which LOAI_GIO_HEN_TIEM code maps
                // to which label.
                param.Add("BuoiSang", (short)1); // loại giờ hẹn tiêm
                param.Add("BuoiChieu", (short)2);
                param.Add("CaNgay", (short)3);
                param.Add("Gio", (short)4);
                var info = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, param);
                if (info != null)
                {
                    // The DaiLyID read from the registration (dvdk.DAI_LY_ID) is overwritten only
                    // when an agency is found for the facility in CoSoId. Otherwise the
                    // registration's value stays.
                    DaiLyBusiness _dlBus = new DaiLyBusiness(context);
                    var daiLy = _dlBus.GetDaiLyByCoSoID(info.CoSoId);
                    if (daiLy != null)
                    {
                        info.DaiLyID = daiLy.DAI_LY_ID;
                    }
                    // GetNoiDungMoiUong gets the whole object after the agency override, so it
                    // sees the final DaiLyID together with the query fields.
                    info.NoiDung = await GetNoiDungMoiUong(info);
                }
                // The using block would also dispose the connection. The explicit Close is skipped
                // when the query throws, and disposal still runs.
                connection.Close();
                return info;
            }
        }
        /// <summary>
        /// Decrements SO_TIN_NHAN_CON_LAI by one on a single matching registration and returns the
        /// affected row count: 0 when none qualifies, 1 otherwise. A registration qualifies when it
        /// is active, has messages left, has not expired, and matches the object and phone number.
        /// Passing dichVuId = -1 matches any DICH_VU_ID.
        /// </summary>
        public async Task<int> TruSoTinNhanConLaiSauKhiGuiTin(DbConnection connection, decimal doiTuongId, int dichVuId, string sdtNhanTin)
        {
            // The inner query orders by NGAY_HET_HAN before ROWNUM = 1 is applied, so the
            // registration expiring soonest is used first. Oracle sorts NULLs last in ascending
            // order, so registrations with no expiry are consumed only after dated ones. ROWNUM =
            // 1 also means the outer = compares against at most one id.
            var sql = @"UPDATE DICH_VU_DANG_KY
                                                        SET SO_TIN_NHAN_CON_LAI = SO_TIN_NHAN_CON_LAI - 1, NGAY_SUA = sysdate, NGUOI_SUA = NULL
                                                        WHERE 
                                                        DICH_VU_DANG_KY_ID = ( 
                                                            SELECT *
                                                            FROM (
                                                                SELECT DICH_VU_DANG_KY_ID
                                                                FROM DICH_VU_DANG_KY
                                                                WHERE IS_ACTIVE     = 0 AND SO_TIN_NHAN_CON_LAI > 0
                                                                AND (NGAY_HET_HAN  IS NULL  OR TRUNC(NGAY_HET_HAN) >= SYSDATE)
                                                                AND DOI_TUONG_ID       = :doiTuongId
                                                                AND (:dichVuId1 = -1 OR DICH_VU_ID   = :dichVuId2)
                                                                AND DIEN_THOAI_NHAN_TIN       = :soDienThoai
                                                                ORDER BY NGAY_HET_HAN
                                                            ) WHERE ROWNUM = 1
                                                        )";
            var param = new DynamicParameters();
            param.Add("doiTuongId", doiTuongId);
            // The same value is bound under two names because the SQL refers to it through two
            // separate placeholders, :dichVuId1 and :dichVuId2.
            param.Add("dichVuId1", dichVuId);
            param.Add("dichVuId2", dichVuId);
            param.Add("soDienThoai", sdtNhanTin);
            return await connection.ExecuteAsync(sql, param);
        }
        /// <summary>
        /// Sets DA_MOI_TIEM to the given status and THOI_GIAN_MOI_TIEM to the database time on one
        /// list row. The update runs synchronously on the caller's connection. An id that is
        /// missing or has IS_ACTIVE other than 0 updates nothing, and the affected count is
        /// discarded, so no error reaches the caller.
        /// </summary>
        public void CapNhatTrangThaiDaMoiTiem(DbConnection connection, decimal DanhSachTreTiemID, short TrangThai)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("UPDATE DANH_SACH_TRE_TIEM ");
            strSql.Append("SET DA_MOI_TIEM              = :TrangThai, ");
            strSql.Append("  THOI_GIAN_MOI_TIEM         = SYSDATE ");
            strSql.Append("WHERE IS_ACTIVE = 0  AND  DANH_SACH_TRE_TIEM_ID = :danhSachTreTiemId");
            var param = new DynamicParameters();
            param.Add("TrangThai", TrangThai);
            param.Add("danhSachTreTiemId", DanhSachTreTiemID);
            connection.Execute(strSql.ToString(), param);
        }
        /// <summary>
        /// Counts registrations for the object and phone number that are active, not locked (KHOA =
        /// 0), have messages left, and are not expired. The result is 0 when none qualify. Because
        /// TRUNC(NGAY_HET_HAN) is compared with SYSDATE, which carries the time of day, an expiry
        /// on day D becomes D at midnight. At 09:00 on day D that is less than SYSDATE, so the
        /// registration is already excluded on its expiry day.
        /// </summary>
        public int KiemTraDoituongDangKyDichVu( DbConnection connection, decimal doiTuongId, string soDienThoai)
        {
            var sql = @"SELECT count(*) FROM DICH_VU_DANG_KY  
                        WHERE DOI_TUONG_ID = :DoiTuongId 
                        AND (NGAY_HET_HAN      IS NULL  OR TRUNC(NGAY_HET_HAN) >= SYSDATE)
                        AND IS_ACTIVE = 0  AND SO_TIN_NHAN_CON_LAI > 0 AND KHOA = 0 AND DIEN_THOAI_NHAN_TIN = :SoDienThoai";
            var param = new DynamicParameters();
            param.Add("DoiTuongId", doiTuongId);
            param.Add("SoDienThoai", soDienThoai);
            // count(*) always returns one row, so the result is the count itself, never the
            // default.
            return connection.QueryFirstOrDefault<int>(sql, param);
        }
        /// <summary>
        /// Vaccination-list counterpart of the nutrition readers. It fills only name, facility,
        /// contact phone, the appointment date (child's own, else the plan detail's
        /// ngay_du_dinh_tiem) and the list id. GioHenTiem, TenKhangNguyen, DaiLyID and NoiDung keep
        /// their defaults. The list row, plan and plan detail are not filtered on IS_ACTIVE; only
        /// the facility is. Returns null when the id matches nothing.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> GetThongTinMoiTiem(decimal DanhSachTreTiemID)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                string sql = @"SELECT d.HO_TEN AS HoTen, c.TENCOSO AS TenCoSo, c.coso_id CoSoId, 
                                    c.DIENTHOAI AS DienThoaiLienHe,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE
                                            TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                    END)
                                        AS NgayHenTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            dstt.NGAY_GIO_HEN_TIEM
                                        ELSE
                                            kct.ngay_du_dinh_tiem
                                    END)
                                        NgayDuDinhTiem,
                                    dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID
                                FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                        ON   dstt.ke_hoach_tiem_chi_tiet_id =
                                                kct.ke_hoach_tiem_chi_tiet_id
                                    JOIN ke_hoach_tiem kht
                                        ON    kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                    JOIN cosotiemchung c ON c.coso_id = kht.co_so_id AND c.is_active = 0
                                    JOIN doi_tuong_2 d ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                WHERE    dstt.DANH_SACH_TRE_TIEM_ID = :DANH_SACH_TRE_TIEM_ID";
                var param = new DynamicParameters();
                param.Add("DANH_SACH_TRE_TIEM_ID", DanhSachTreTiemID);
                var info = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, param);
                connection.Close();
                return info;
            }
        }

        /// <summary>
        /// Same query as GetThongTinMoiTiem except that the person is read from doi_tuong_2_covid
        /// instead of doi_tuong_2, and DoiTuongID is also returned. A list row whose doi_tuong_id
        /// exists only in doi_tuong_2 yields null here.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> Covid_GetThongTinMoiTiem(decimal DanhSachTreTiemID)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                string sql = @"SELECT d.HO_TEN AS HoTen, c.TENCOSO AS TenCoSo, c.coso_id CoSoId, 
                                    c.DIENTHOAI AS DienThoaiLienHe,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE
                                            TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                    END)
                                        AS NgayHenTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            dstt.NGAY_GIO_HEN_TIEM
                                        ELSE
                                            kct.ngay_du_dinh_tiem
                                    END)
                                        NgayDuDinhTiem,
                                    dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID,
                                    d.doi_tuong_2_id as DoiTuongID
                                FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                        ON   dstt.ke_hoach_tiem_chi_tiet_id =
                                                kct.ke_hoach_tiem_chi_tiet_id
                                    JOIN ke_hoach_tiem kht
                                        ON    kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                    JOIN cosotiemchung c ON c.coso_id = kht.co_so_id AND c.is_active = 0
                                    JOIN doi_tuong_2_covid d ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                WHERE    dstt.DANH_SACH_TRE_TIEM_ID = :DANH_SACH_TRE_TIEM_ID";
                var param = new DynamicParameters();
                param.Add("DANH_SACH_TRE_TIEM_ID", DanhSachTreTiemID);
                var info = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, param);
                connection.Close();
                return info;
            }
        }


        /// <summary>
        /// Nutrition-list reader without the registration join used by GetNoiDungMoiUong_VTM_A. A
        /// row comes back even when the child has no usable registration, and neither the list row
        /// nor the plan is filtered on IS_ACTIVE. The date falls back from the child's appointment
        /// to the plan's NGAY_BAT_DAU.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> GetThongTinMoiUong(decimal DanhSachTreTiemID)
        {
            using (var connection = GetDbConnection())
            {
                connection.Open();
                // DANH_SACH_TRE_DINH_DUONG_ID is aliased to DanhSachTreTiemID, so callers receive
                // the nutrition-list id in the same property used for vaccination-list ids.
                string sql = @"SELECT d.HO_TEN AS HoTen,
                              c.TENCOSO     AS TenCoSo,
                              c.coso_id CoSoId,
                              c.DIENTHOAI AS DienThoaiLienHe,
                              (
                              CASE
                                WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                THEN TO_CHAR(dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                ELSE TO_CHAR(kh.NGAY_BAT_DAU, 'DD/MM/YYYY')
                              END) AS NgayHenTiem,
                              (
                              CASE
                                WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                THEN dstt.NGAY_GIO_HEN_TIEM
                              ELSE kh.NGAY_BAT_DAU
                              END) NgayDuDinhTiem,
                              dstt.DANH_SACH_TRE_DINH_DUONG_ID DanhSachTreTiemID
                            FROM DANH_SACH_TRE_DINH_DUONG dstt
                            JOIN KE_HOACH_DINH_DUONG kh
                            ON kh.KE_HOACH_DINH_DUONG_ID = dstt.KE_HOACH_DINH_DUONG_ID
                            JOIN cosotiemchung c
                            ON c.coso_id    = kh.co_so_id
                            AND c.is_active = 0
                            JOIN doi_tuong_2 d
                            ON dstt.doi_tuong_id             = d.doi_tuong_2_id
                            WHERE dstt.DANH_SACH_TRE_DINH_DUONG_ID = :DANH_SACH_TRE_DINH_DUONG_ID ";
                var param = new DynamicParameters();
                param.Add("DANH_SACH_TRE_DINH_DUONG_ID", DanhSachTreTiemID);
                var info = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, param);
                connection.Close();
                return info;
            }
        }
        /// <summary>
        /// Builds data for a schedule-change notice on a vaccination-list row. Unlike
        /// GetThongTinMoiTiem, it requires the list row, plan, plan detail and facility all to be
        /// active. It uses only the plan detail's ngay_du_dinh_tiem, ignoring any per-child
        /// NGAY_GIO_HEN_TIEM.
        /// </summary>
        public async Task<ThongTinDoiTuongMoiTiem> GetNoiDungChuyenLichTiem(decimal DanhSachTreTiemID)
        {
            using (var connection = GetDbConnection())
            {
                // TenKhangNguyen is a comma-joined list of khang_nguyen for every vaccine linked
                // to the plan detail, ordered by ten_vacxin; vaccines A and B give 'A,B'.
                // GioHenTiem is NULL when thoi_gian_tiem is neither 1 nor 2, since the CASE has no
                // ELSE. The facility name is selected without an alias, so it maps onto TenCoSo
                // only if Dapper matches the TENCOSO column name to it.
                var sql = @"SELECT (SELECT listagg(TO_CHAR(khang_nguyen), ',') within GROUP (
                                        ORDER BY ten_vacxin)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                        (SELECT vacxin_id
                                        FROM danh_sach_vacxin_tiem
                                        WHERE ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                        )
                                        ) as TenKhangNguyen,
                                        d.ho_ten as HoTen,
                                        c.tencoso, c.coso_id CoSoId,
                                         (
                                            CASE
                                            WHEN thoi_gian_tiem = 1
                                            THEN 'Buổi sáng'
                                            WHEN thoi_gian_tiem = 2
                                            THEN 'Buổi chiều'
                                            END ) as GioHenTiem, 
                                        TO_CHAR(kct.ngay_du_dinh_tiem,'DD/MM/YYYY') NgayHenTiem,
                                        kct.ngay_du_dinh_tiem NgayDuDinhTiem,
                                        dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID
                                    FROM ke_hoach_tiem k
                                    JOIN cosotiemchung c
                                    ON k.co_so_id = c.coso_id
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                    ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                    JOIN danh_sach_tre_tiem dstt
                                    ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                    JOIN doi_tuong_2 d
                                    ON dstt.doi_tuong_id           = d.doi_tuong_2_id
                                    WHERE dstt.IS_ACTIVE           = 0
                                    AND k.is_active                = 0
                                    AND kct.is_active              = 0
                                    AND c.is_active                = 0
                                    AND dstt.DANH_SACH_TRE_TIEM_ID = :DANH_SACH_TRE_TIEM_ID";
                var param = new DynamicParameters();
                param.Add("DANH_SACH_TRE_TIEM_ID", DanhSachTreTiemID);
                // The connection is opened only after the SQL and parameters are built. Opening
                // here rather than at the start of the using block changes nothing in the result.
                connection.Open();
                var info = await connection.QueryFirstOrDefaultAsync<ThongTinDoiTuongMoiTiem>(sql, param);
                connection.Close();
                return info;
            }

        }
    }
}

/*
 * Builds invitation text messages for people listed in an immunisation plan, a Covid plan or a
 * vitamin A nutrition plan, or for one newly registered subject across all of their plans. Each
 * public method runs one Oracle query through Dapper. The query joins the list rows to their plan,
 * facility and subject, and shapes the display fields in SQL: place, antigen list, time label and
 * a DD/MM/YYYY date. The rows are mapped onto ThongTinDoiTuongMoiTiem and the connection is
 * closed. Then each row's NoiDung is filled by awaiting a template helper, one row after another.
 * The two private helpers fetch a template through MauTinNhanBusiness and replace brace
 * placeholders with the row's fields.
 */
using Business.CommonBusiness.MongoDB;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DanhSachTreTiemBusiness : GenericBussiness<Model.TCMR.DANH_SACH_TRE_TIEM>
    {
        /// <summary>
        /// Returns one row per list entry of the given plan whose plan detail, plan, facility and
        /// subject rows have is_active = 0, and whose subject has an active registration that has
        /// not expired. A subject with several such registrations gets one row per registration,
        /// each with that registration's recipient phone and DaiLyID. DiaDiemTiem prefers the
        /// plan's own place over the facility name. TenKhangNguyen joins the khang_nguyen values of
        /// the detail's vaccines with commas, ordered by vaccine name, so two vaccines give "A,B".
        /// An empty list is returned when nothing matches.
        /// </summary>
        public async Task<List<ThongTinDoiTuongMoiTiem>> GetTinNhanMoiTiemTheoKeHoach(decimal KeHoachTiemId)
        {
            // The using block disposes the connection even if the query throws, so the Close call
            // below is not the only release path.
            using (var connection = GetDbConnection())
            {
                // GioHenTiem follows LOAI_GIO_HEN_TIEM. Codes 1 and 2 give a morning or afternoon
                // label, and 3 gives empty text. Code 4 formats the appointment time, so 14:05
                // becomes 14h05; the doubled quotes of the verbatim string reach Oracle as one
                // pair around the literal h. Any other code falls back to THOI_GIAN_TIEM, whose
                // labels end in a comma. NgayHenTiem and NgayDuDinhTiem both prefer the individual
                // appointment over the detail's planned date, the first as text and the second as
                // a date value.
                string query = @"SELECT d.HO_TEN AS HoTen,
                                    (CASE
                                        WHEN kht.DIA_DIEM_TIEM IS NOT NULL
                                        THEN
                                            kht.DIA_DIEM_TIEM
                                        ELSE
                                            c.TENCOSO
                                    END)
                                        AS DiaDiemTiem,
                                    c.TENCOSO AS TenCoSo,
                                    c.DIENTHOAI AS DienThoaiLienHe,
                                    (SELECT LISTAGG (TO_CHAR (khang_nguyen), ',')
                                                WITHIN GROUP (ORDER BY ten_vacxin)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                                (SELECT vacxin_id
                                                    FROM danh_sach_vacxin_tiem
                                                WHERE ke_hoach_tiem_chi_tiet_id =
                                                            kct.ke_hoach_tiem_chi_tiet_id))
                                        AS TenKhangNguyen,
                                    (CASE
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiSang
                                        THEN
                                            'Buổi sáng'
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiChieu
                                        THEN
                                            'Buổi chiều'
                                        WHEN LOAI_GIO_HEN_TIEM = :CaNgay
                                        THEN
                                            ''
                                        WHEN LOAI_GIO_HEN_TIEM = :Gio
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'HH24""h""MI')
                                        ELSE
                                            (CASE
                                                WHEN THOI_GIAN_TIEM = 1 THEN 'Buổi Sáng,'
                                                WHEN THOI_GIAN_TIEM = 2 THEN 'Buổi Chiều,'
                                                ELSE ''
                                            END)
                                    END)
                                        AS GioHenTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE
                                            TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                    END)
                                        AS NgayHenTiem,
                                    dvdk.DIEN_THOAI_NHAN_TIN SoDienThoai,
                                    dstt.DOI_TUONG_ID DoiTuongID,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            dstt.NGAY_GIO_HEN_TIEM
                                        ELSE
                                            kct.ngay_du_dinh_tiem
                                    END)
                                        NgayDuDinhTiem,
                                    dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID, dvdk.DAI_LY_ID DaiLyID
                                FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                        ON (    kct.is_active = 0
                                            AND dstt.ke_hoach_tiem_chi_tiet_id =
                                                    kct.ke_hoach_tiem_chi_tiet_id)
                                    JOIN ke_hoach_tiem kht
                                        ON (    kht.is_active = 0
                                            AND kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id)
                                    JOIN cosotiemchung c
                                        ON (kht.co_so_id = c.coso_id AND c.is_active = 0)
                                    JOIN doi_tuong_2 d
                                        ON dstt.doi_tuong_id = d.doi_tuong_2_id AND d.is_active = 0
                                    JOIN dich_vu_dang_ky dvdk
                                        ON     dvdk.is_active = 0                                            
                                            AND (   dvdk.ngay_het_han IS NULL
                                                OR TRUNC (dvdk.ngay_het_han) >= SYSDATE)
                                            AND dvdk.doi_tuong_id = dstt.doi_tuong_id
                                WHERE dstt.is_active = 0 AND kct.ke_hoach_tiem_id = :ke_hoach_tiem_id";
                // Dapper binds each property to the :name placeholder with the same name. The
                // short values 1 to 4 are the LOAI_GIO_HEN_TIEM codes that the time CASE tests
                // against.
                var param = new
                {
                    ke_hoach_tiem_id = KeHoachTiemId,
                    BuoiSang = (short)1,
                    BuoiChieu = (short)2,
                    CaNgay = (short)3,
                    Gio = (short)4
                };

                // The query runs synchronously and buffers every row before the connection closes.
                // Columns map to properties through their aliases, so a renamed alias leaves the
                // matching property at its default with no error.
                var lstResult = connection.Query<ThongTinDoiTuongMoiTiem>(query, param).ToList();
                connection.Close();

                // ghép nội dung tin nhắn
                if (lstResult != null && lstResult.Count > 0)
                {
                    // Rows are processed one at a time, each awaiting its own template lookup. A
                    // plan with many rows therefore makes at least that many lookups, and two per
                    // row when the agency template comes back empty.
                    foreach (var item in lstResult)
                    {
                        item.NoiDung = await GetNoiDungMoiTiem(item);
                    }
                }
                return lstResult;

            }
        }
        /// <summary>
        /// Uses the same selection and field shaping as GetTinNhanMoiTiemTheoKeHoach, but subjects
        /// come from doi_tuong_2_covid and no registration table is joined. So no registration or
        /// expiry filter applies, the recipient phone is the subject's own SO_DIEN_THOAI, and
        /// DaiLyID is not selected.
        /// </summary>
        public async Task<List<ThongTinDoiTuongMoiTiem>> GetTinNhanMoiTiemTheoKeHoachCovid(decimal KeHoachTiemId)
        {
            using (var connection = GetDbConnection())
            {
                string query = @" SELECT d.HO_TEN AS HoTen,
                                  (
                                  CASE
                                    WHEN kht.DIA_DIEM_TIEM IS NOT NULL
                                    THEN kht.DIA_DIEM_TIEM
                                    ELSE c.TENCOSO
                                  END)        AS DiaDiemTiem,
                                  c.TENCOSO   AS TenCoSo,
                                  c.DIENTHOAI AS DienThoaiLienHe,
                                  (SELECT LISTAGG (TO_CHAR (khang_nguyen), ',') WITHIN GROUP (
                                  ORDER BY ten_vacxin)
                                  FROM vacxin_2
                                  WHERE vacxin_id IN
                                    (SELECT vacxin_id
                                    FROM danh_sach_vacxin_tiem
                                    WHERE ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                    )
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
                                    ELSE TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                  END) AS NgayHenTiem,
                                  d.SO_DIEN_THOAI SoDienThoai,
                                  dstt.DOI_TUONG_ID DoiTuongID,
                                  (
                                  CASE
                                    WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                    THEN dstt.NGAY_GIO_HEN_TIEM
                                    ELSE kct.ngay_du_dinh_tiem
                                  END) NgayDuDinhTiem,
                                  dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID
                                  --,  dvdk.DAI_LY_ID DaiLyID
                                FROM danh_sach_tre_tiem dstt
                                JOIN ke_hoach_tiem_chi_tiet kct
                                ON ( kct.is_active                 = 0
                                AND dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id)
                                JOIN ke_hoach_tiem kht
                                ON ( kht.is_active       = 0
                                AND kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id)
                                JOIN cosotiemchung c
                                ON (kht.co_so_id = c.coso_id
                                AND c.is_active  = 0)
                                JOIN doi_tuong_2_covid d
                                ON dstt.doi_tuong_id = d.doi_tuong_2_id
                                AND d.is_active      = 0
                                --JOIN dich_vu_dang_ky dvdk ON dvdk.is_active             = 0
                                --AND dvdk.so_tin_nhan_con_lai  > 0
                                --AND ( dvdk.ngay_het_han      IS NULL OR TRUNC (dvdk.ngay_het_han) >= SYSDATE)
                                --AND dvdk.doi_tuong_id         = dstt.doi_tuong_id
                                WHERE dstt.is_active          = 0
                                AND kct.ke_hoach_tiem_id      = :ke_hoach_tiem_id ";
                var param = new
                {
                    ke_hoach_tiem_id = KeHoachTiemId,
                    BuoiSang = (short)1,
                    BuoiChieu = (short)2,
                    CaNgay = (short)3,
                    Gio = (short)4
                };

                // The mapping rules are the same as in the plan-wide query; DaiLyID keeps whatever
                // default the model gives it.
                var lstResult = connection.Query<ThongTinDoiTuongMoiTiem>(query, param).ToList();
                connection.Close();

                // ghép nội dung tin nhắn
                if (lstResult != null && lstResult.Count > 0)
                {
                    foreach (var item in lstResult)
                    {
                        // The Covid text ignores the agency and always uses the type 9 template
                        // described at GetNoiDungMoiTiemCovid.
                        item.NoiDung = await GetNoiDungMoiTiemCovid(item);
                    }
                }
                return lstResult;

            }
        }
        /// <summary>
        /// Selects children on a nutrition plan whose registration has is_active = 0, has not
        /// expired and has so_tin_nhan_con_lai above zero. The registration must also belong to a
        /// service flagged UONG_VITAMIN_A = 1. The plan's NGAY_BAT_DAU stands in for a missing
        /// appointment date, DIA_DIEM replaces the facility name when set, and CoSoId is also
        /// returned. No antigen list is selected, so TenKhangNguyen stays unset.
        /// </summary>
        public async Task<List<ThongTinDoiTuongMoiTiem>> GetTinNhanMoiUongTheoKeHoach(decimal KeHoachDinhDuongId)
        {
            using (var connection = GetDbConnection())
            {
                // DanhSachTreTiemID is filled from DANH_SACH_TRE_DINH_DUONG_ID here. For these
                // rows it identifies a nutrition list entry, not an immunisation list entry, and
                // anything that writes back by this id must use the matching table.
                string query = @" SELECT d.HO_TEN AS HoTen,
                                      d.doi_tuong_2_id as DoiTuongID,
                                      c.TENCOSO     AS TenCoSo,
                                      c.DIENTHOAI   AS DienThoaiLienHe,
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
                                    JOIN DICH_VU dv on dv.DICH_VU_ID = dvdk.DICH_VU_ID
                WHERE dstt.is_active = 0 AND kh.KE_HOACH_DINH_DUONG_ID = :KE_HOACH_DINH_DUONG_ID and dv.UONG_VITAMIN_A = 1  ";
                // The property name KE_HOACH_DINH_DUONG_ID must equal the :KE_HOACH_DINH_DUONG_ID
                // placeholder. The time codes mean the same as in the immunisation queries.
                var param = new
                {
                    KE_HOACH_DINH_DUONG_ID = KeHoachDinhDuongId,
                    BuoiSang = (short)1,
                    BuoiChieu = (short)2,
                    CaNgay = (short)3,
                    Gio = (short)4
                };

                var lstResult = connection.Query<ThongTinDoiTuongMoiTiem>(query, param).ToList();
                connection.Close();

                // ghép nội dung tin nhắn
                if (lstResult != null && lstResult.Count > 0)
                {
                    foreach (var item in lstResult)
                    {
                        // NoiDung comes from GetNoiDungMoiUong rather than the immunisation
                        // template builder, so a different placeholder set may apply.
                        item.NoiDung = await GetNoiDungMoiUong(item);
                    }
                }
                return lstResult;

            }
        }

        /// <summary>
        /// Returns pending invitations for one subject across all plans. An entry qualifies when
        /// da_moi_tiem is null or 0, trang_thai is null or 0, and its plan has not ended.
        /// Registrations must also have messages left and must not have expired. Oracle adds
        /// so_ngay_tiem to ngay_bat_dau as days. With start day D and so_ngay_tiem = 5, the entry
        /// stays selected while trunc(sysdate) is on or before D + 5.
        /// </summary>
        public async Task<List<ThongTinDoiTuongMoiTiem>> GetTinNhanMoiTiemChoDoiTuongMoiDangKy(decimal DoiTuongId)
        {
            using (var connection = GetDbConnection())
            {
                string query = @"SELECT d.HO_TEN AS HoTen,
                                    (CASE
                                        WHEN kht.DIA_DIEM_TIEM IS NOT NULL
                                        THEN
                                            kht.DIA_DIEM_TIEM
                                        ELSE
                                            c.TENCOSO
                                    END)
                                        AS DiaDiemTiem,
                                    c.TENCOSO AS TenCoSo,
                                    c.DIENTHOAI AS DienThoaiLienHe,
                                    (SELECT LISTAGG (TO_CHAR (khang_nguyen), ',')
                                                WITHIN GROUP (ORDER BY ten_vacxin)
                                        FROM vacxin_2
                                        WHERE vacxin_id IN
                                                (SELECT vacxin_id
                                                    FROM danh_sach_vacxin_tiem
                                                WHERE ke_hoach_tiem_chi_tiet_id =
                                                            kct.ke_hoach_tiem_chi_tiet_id))
                                        AS TenKhangNguyen,
                                    (CASE
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiSang
                                        THEN
                                            'Buổi sáng'
                                        WHEN LOAI_GIO_HEN_TIEM = :BuoiChieu
                                        THEN
                                            'Buổi chiều'
                                        WHEN LOAI_GIO_HEN_TIEM = :CaNgay
                                        THEN
                                            ''
                                        WHEN LOAI_GIO_HEN_TIEM = :Gio
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'HH24""h""MI')
                                        ELSE
                                            (CASE
                                                WHEN THOI_GIAN_TIEM = 1 THEN 'Buổi Sáng,'
                                                WHEN THOI_GIAN_TIEM = 2 THEN 'Buổi Chiều,'
                                                ELSE ''
                                            END)
                                    END)
                                        AS GioHenTiem,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            TO_CHAR (dstt.NGAY_GIO_HEN_TIEM, 'DD/MM/YYYY')
                                        ELSE
                                            TO_CHAR (kct.ngay_du_dinh_tiem, 'DD/MM/YYYY')
                                    END)
                                        AS NgayHenTiem,
                                    dvdk.DIEN_THOAI_NHAN_TIN SoDienThoai,
                                    dstt.DOI_TUONG_ID DoiTuongID,
                                    (CASE
                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                        THEN
                                            dstt.NGAY_GIO_HEN_TIEM
                                        ELSE
                                            kct.ngay_du_dinh_tiem
                                    END)
                                        NgayDuDinhTiem,
                                    dstt.DANH_SACH_TRE_TIEM_ID DanhSachTreTiemID, dvdk.DAI_LY_ID DaiLyID
                                FROM danh_sach_tre_tiem dstt
                                    JOIN ke_hoach_tiem_chi_tiet kct
                                        ON (    kct.is_active = 0
                                            AND dstt.ke_hoach_tiem_chi_tiet_id =
                                                    kct.ke_hoach_tiem_chi_tiet_id)
                                    JOIN ke_hoach_tiem kht
                                        ON (    kht.is_active = 0
                                            AND kht.ke_hoach_tiem_id = kct.ke_hoach_tiem_id)
                                    JOIN cosotiemchung c
                                        ON (kht.co_so_id = c.coso_id AND c.is_active = 0)
                                    JOIN doi_tuong_2 d
                                        ON dstt.doi_tuong_id = d.doi_tuong_2_id AND d.is_active = 0
                                    JOIN dich_vu_dang_ky dvdk
                                        ON     dvdk.is_active = 0
                                            AND dvdk.so_tin_nhan_con_lai > 0
                                            AND (   dvdk.ngay_het_han IS NULL
                                                OR TRUNC (dvdk.ngay_het_han) >= SYSDATE)
                                            AND dvdk.doi_tuong_id = dstt.doi_tuong_id
                                WHERE dstt.is_active = 0 AND kht.ngay_bat_dau + kht.so_ngay_tiem >= trunc(sysdate) 
                                    AND dstt.doi_tuong_id = :DoiTuongId AND (dstt.da_moi_tiem IS NULL OR dstt.da_moi_tiem = 0) 
                                    AND (dstt.trang_thai IS NULL OR dstt.trang_thai = :TrangThaiChuaBatDau)";
                // TrangThaiChuaBatDau = 0 feeds the trang_thai test, so both null and 0 pass it.
                // DoiTuongId binds the single subject filter.
                var param = new
                {
                    BuoiSang = (short)1,
                    BuoiChieu = (short)2,
                    CaNgay = (short)3,
                    Gio = (short)4,
                    DoiTuongId = DoiTuongId,
                    DaMoiTiem = 1,
                    TrangThaiChuaBatDau = 0
                };

                // Several plans and several registrations can each add rows for this one subject.
                var lstResult = connection.Query<ThongTinDoiTuongMoiTiem>(query, param).ToList();
                connection.Close();

                // ghép nội dung tin nhắn
                if (lstResult != null && lstResult.Count > 0)
                {
                    foreach (var item in lstResult)
                    {
                        // Uses the same template builder as the plan-wide query, so both kinds of
                        // invitation share one message format.
                        item.NoiDung = await GetNoiDungMoiTiem(item);
                    }
                }
                return lstResult;

            }
        }


        /// <summary>
        /// Looks up the message template for type 2 and fills seven placeholders from the row. The
        /// facility phone is the contact number in the text; it is not the recipient number carried
        /// in SoDienThoai.
        /// </summary>
        private async Task<string> GetNoiDungMoiTiem(ThongTinDoiTuongMoiTiem doiTuong)
        {
            int IdLoaiBieuMau = -1;
            // A non-null facility phone is wrapped in parentheses, so X becomes (X). A null phone
            // gives empty text, so no bare parentheses appear in the message.
            string soDienThoai = doiTuong.DienThoaiLienHe != null ? "(" + doiTuong.DienThoaiLienHe + ")" : "";
            MauTinNhanBusiness _mauTinNhanBus = new MauTinNhanBusiness();
            // The template is first looked up with the row's DaiLyID, so an agency can have its
            // own wording.
            string strNoiDungNhac = await _mauTinNhanBus.GetNoiDungTheoLoaiTinNhan(doiTuong.DaiLyID, 2);
            if (string.IsNullOrEmpty(strNoiDungNhac))
            {
                // A null or empty agency template falls back to the one stored under id -1 for the
                // same type 2.
                strNoiDungNhac = await _mauTinNhanBus.GetNoiDungTheoLoaiTinNhan(IdLoaiBieuMau, 2);
            }


            // Placeholders are matched exactly and case-sensitively. A null field, such as
            // TenKhangNguyen when the detail lists no vaccines, removes its placeholder, because
            // String.Replace treats a null new value as empty. Placeholders in the template that
            // are not in this chain stay in the text as written. The chain needs a non-null
            // template; if both lookups return null, it throws NullReferenceException.
            return strNoiDungNhac
                .Replace("{HO_TEN}", doiTuong.HoTen)
                .Replace("{DIA_DIEM}", doiTuong.DiaDiemTiem)
                .Replace("{KHANG_NGUYEN}", doiTuong.TenKhangNguyen)
                .Replace("{GIO}", doiTuong.GioHenTiem)
                .Replace("{NGAY}", doiTuong.NgayHenTiem)
                .Replace("{TEN_CO_SO}", doiTuong.TenCoSo)
                .Replace("{SO_DIEN_THOAI}", soDienThoai)
                .ToString();
        }
        /// <summary>
        /// Builds Covid text only from the type 9 template stored under id -1, with no agency
        /// lookup and no fallback. It fills four English-named placeholders and leaves any other
        /// braces in the template unchanged.
        /// </summary>
        private async Task<string> GetNoiDungMoiTiemCovid(ThongTinDoiTuongMoiTiem doiTuong)
        {
            int IdLoaiBieuMau = -1;
            MauTinNhanBusiness _mauTinNhanBus = new MauTinNhanBusiness();
            string strNoiDungNhac = await _mauTinNhanBus.GetNoiDungTheoLoaiTinNhan(IdLoaiBieuMau, 9);


            // GioHenTiem may be empty for whole-day appointments, or end in a comma when it came
            // from THOI_GIAN_TIEM. That text is inserted into {TIME} as it is, so the template's
            // punctuation around {TIME} should allow for both forms.
            return strNoiDungNhac
                .Replace("{FULLNAME}", doiTuong.HoTen)
                .Replace("{TIME}", doiTuong.GioHenTiem)
                .Replace("{DATE}", doiTuong.NgayHenTiem)
                .Replace("{PLACE}", doiTuong.DiaDiemTiem);
        }
    }
}

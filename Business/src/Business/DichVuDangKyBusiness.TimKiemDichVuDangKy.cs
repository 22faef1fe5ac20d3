/*
 * Searches service registrations and counts the matches, fetches one registration by id, builds
 * the activation text message from a stored template, and runs small yes/no checks on a subject's
 * registrations. Each list method has a matching count method that must add the same optional
 * filters, so a page and its total agree. Every filter is added as a named bind parameter on a
 * Dapper DynamicParameters object. The list methods page by wrapping the filtered query and
 * cutting on a ROW_NUMBER column. The check methods each open and dispose their own connection
 * from GetDbConnection and query synchronously.
 */
using Business.CommonBusiness;
using Business.CommonHelper;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Business.Business
{
    public partial class DichVuDangKyBusiness : GenericBussiness<DICH_VU_DANG_KY>
    {
        #region Danh sach dich vu dang ky
        /// <summary>
        /// Returns registrations made by users of clinics, optionally limited to clinics in one
        /// province. Empty or blank text filters and a null tinhId are skipped, so with no filters
        /// and pageNumber 0 every matching active row comes back. Use
        /// TimKiemDichVuDangKyTheoDiaBanCount with the same arguments to get the total for paging.
        /// </summary>
        public async Task<List<DichVuDangKyBO>> TimKiemDichVuDangKyTheoDiaBan(string hoTen, string soDienThoai, string tuNgay, string toiNgay, int pageNumber, int pageSize, int? tinhId)
        {
           // One parameter set is shared by all optional filters and by the paging bounds added at
           // the end.
           var parameters = new DynamicParameters();
            // SUBSTR(...,7) returns the phone number from its seventh character on, dropping the
            // first six characters. NVL turns a null KHOA into 0. Rn numbers the rows by
            // NGAY_BAT_DAU newest first, then DOI_TUONG_ID, and the paging step reads that column.
            // Only rows whose five joined tables all have IS_ACTIVE = 0 are kept.
            string sqlScript = @"SELECT dv.TEN_DICH_VU, dv.MA_DICH_VU,
                                   d.DOI_TUONG_2_ID AS DOI_TUONG_ID,
                                   d.HO_TEN,
                                   d.MA_DOI_TUONG,
                                   d.NGAY_SINH,
                                   d.GIOI_TINH,
                                   SUBSTR(dvdk.DIEN_THOAI_NHAN_TIN,7) DIEN_THOAI_NHAN_TIN,
                                   dvdk.TEN_NGUOI_DANG_KY,
                                   dvdk.DICH_VU_DANG_KY_ID,
                                   dvdk.NGAY_BAT_DAU,
                                   NVL(dvdk.KHOA,0) as KHOA,
                                   c.TENCOSO AS TEN_CO_SO,
                                   c.COSO_ID AS CO_SO_ID,
                                   ROW_NUMBER() OVER (ORDER BY dvdk.NGAY_BAT_DAU DESC, dvdk.DOI_TUONG_ID) as Rn
                              FROM DICH_VU dv
                                   JOIN DICH_VU_DANG_KY dvdk ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                   JOIN DOI_TUONG_2 d ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                   JOIN DM_NGUOIDUNG u ON u.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                   JOIN COSOTIEMCHUNG c ON c.COSO_ID = u.COSO_ID
                                   join TINH t on t.tinh_id = c.tinh_id
                             WHERE     d.IS_ACTIVE = 0
                                   AND dv.IS_ACTIVE = 0
                                   AND dvdk.IS_ACTIVE = 0
                                   AND u.IS_ACTIVE = 0
                                   AND c.IS_ACTIVE = 0 
                                    ";
            // The province filter is applied to the clinic's tinh_id.
            if (tinhId != null)
            {
                parameters.Add("tinh_id",tinhId);
                sqlScript += " AND c.tinh_id = :tinh_id ";
            }
            // INSTR > 0 is a substring test, so a partial number matches any stored number that
            // contains it. Only null and empty are skipped here, not whitespace.
            if (!string.IsNullOrEmpty(soDienThoai)) {
                parameters.Add("soDienThoai", soDienThoai);
                sqlScript += " AND INSTR(dvdk.DIEN_THOAI_NHAN_TIN, :soDienThoai) > 0 ";
            }
            // One search box serves two uses. Input with a run of 15 or more digits is treated as
            // a subject code; anything else is treated as a name.
            if (!string.IsNullOrWhiteSpace(hoTen)) {
                // Match finds the run anywhere in the text, and the whole input is then compared
                // for equality. For example, "123456789012345" becomes an exact MA_DOI_TUONG
                // lookup, while "0912345" (7 digits) falls through to the name search.
                Regex rgx = new Regex(@"\d{15,}");
                if (rgx.Match(hoTen).Success)
                {
                    sqlScript += " AND d.MA_DOI_TUONG = :maDoiTuong";
                    parameters.Add("maDoiTuong", hoTen);
                }
                else
                {
                    // The name is stripped of diacritics by ConvertToUnSign and lowercased before
                    // the INSTR test on HO_TEN_EN. INSTR is case-sensitive, so a row matches only
                    // where HO_TEN_EN contains that exact lowered text.
                    sqlScript += " AND INSTR (d.HO_TEN_EN, :hoTen) > 0 ";
                    parameters.Add("hoTen", CommonConvert.ConvertToUnSign(hoTen).ToLower());
                }
            }
            // Both bounds are strings in DD/MM/YYYY form and are parsed by Oracle; text in any
            // other form makes TO_DATE fail at query time.
            if (!string.IsNullOrWhiteSpace(tuNgay))
            {
                sqlScript += " AND dvdk.NGAY_BAT_DAU >= TO_DATE ( :tuNgay, 'DD/MM/YYYY') ";
                parameters.Add("tuNgay", tuNgay);
            }
            if (!string.IsNullOrWhiteSpace(toiNgay))
            {
                // Adding one day and using < keeps the whole end day. A row started at 23:59 on
                // the toiNgay day is kept, and a row from midnight of the next day is not.
                sqlScript += " AND dvdk.NGAY_BAT_DAU < (TO_DATE( :toiNgay, 'DD/MM/YYYY') + 1) ";
                parameters.Add("toiNgay", toiNgay);
            }
            // Paging happens only when pageNumber is positive; 0 or a negative value returns all
            // rows. The WHERE on Rn must be applied in an outer query because Oracle cannot filter
            // on a window result in the same SELECT.
            if (pageNumber > 0)
            {
                var query1 = "SELECT * FROM (" + sqlScript + ") p WHERE p.Rn >= :fromRn AND p.Rn <= :toRn";
                // Inclusive bounds: pageNumber 3 with pageSize 20 gives fromRn 41 and toRn 60,
                // which is rows 41 to 60.
                parameters.Add("fromRn", ((pageNumber - 1) * pageSize) + 1);
                parameters.Add("toRn", pageNumber * pageSize);
                return (await QueryAsync<DichVuDangKyBO>(query1, parameters)).ToList();
            }
            return (await QueryAsync<DichVuDangKyBO>(sqlScript, parameters)).ToList();
        }

        /// <summary>
        /// Gives the total row count for TimKiemDichVuDangKyTheoDiaBan with the same filters, so
        /// the caller can work out the number of pages. Paging arguments are absent because the
        /// count covers every page.
        /// </summary>
        public async Task<int> TimKiemDichVuDangKyTheoDiaBanCount(string hoTen, string soDienThoai, string tuNgay, string toiNgay, int? tinhId)
        {
            var parameters = new DynamicParameters();
            // This count joins the same five tables but not TINH. The province filter below is
            // applied to c.tinh_id directly.
            string sqlScript = @"SELECT COUNT(1)
                              FROM DICH_VU dv
                                   JOIN DICH_VU_DANG_KY dvdk ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                   JOIN DOI_TUONG_2 d ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                   JOIN DM_NGUOIDUNG u ON u.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                   JOIN COSOTIEMCHUNG c ON c.COSO_ID = u.COSO_ID
                             WHERE     d.IS_ACTIVE = 0
                                   AND dv.IS_ACTIVE = 0
                                   AND dvdk.IS_ACTIVE = 0
                                   AND u.IS_ACTIVE = 0
                                   AND c.IS_ACTIVE = 0 ";
            // The phone, name or code, and date filters follow the same rules as in the list
            // method: substring phone match, the 15-digit code test, an unsigned lowercased name,
            // and an inclusive end day.
            if (!string.IsNullOrEmpty(soDienThoai)) {
                parameters.Add("soDienThoai", soDienThoai);
                sqlScript += " AND INSTR(dvdk.DIEN_THOAI_NHAN_TIN, :soDienThoai) > 0 ";
            }
            if (!string.IsNullOrWhiteSpace(hoTen)) {
                Regex rgx = new Regex(@"\d{15,}");
                if (rgx.Match(hoTen).Success)
                {
                    sqlScript += " AND d.MA_DOI_TUONG = :maDoiTuong";
                    parameters.Add("maDoiTuong", hoTen);
                }
                else
                {
                    sqlScript += " AND INSTR (d.HO_TEN_EN, :hoTen) > 0 ";
                    parameters.Add("hoTen", CommonConvert.ConvertToUnSign(hoTen).ToLower());
                }
            }
            if (!string.IsNullOrWhiteSpace(tuNgay))
            {
                sqlScript += " AND dvdk.NGAY_BAT_DAU >= TO_DATE ( :tuNgay, 'DD/MM/YYYY') ";
                parameters.Add("tuNgay", tuNgay);
            }
            if (!string.IsNullOrWhiteSpace(toiNgay))
            {
                sqlScript += " AND dvdk.NGAY_BAT_DAU < (TO_DATE( :toiNgay, 'DD/MM/YYYY') + 1) ";
                parameters.Add("toiNgay", toiNgay);
            }
            // The filter order differs from the list method, but parameters bind by name, so the
            // order does not change the result.
            if (tinhId != null)
            {
                parameters.Add("tinh_id", tinhId);
                sqlScript += " AND c.tinh_id = :tinh_id ";
            }

            // COUNT(1) always returns exactly one row, so QueryFirstAsync does not meet an empty
            // result here.
            return await QueryFirstAsync<int>(sqlScript, parameters);
        }
        /// <summary>
        /// Same search as TimKiemDichVuDangKyTheoDiaBan, but it filters on one clinic through
        /// cosoId instead of a province. It returns DIEN_THOAI_NHAN_TIN in full rather than cut by
        /// SUBSTR. A null cosoId covers all clinics.
        /// </summary>
        public async Task<List<DichVuDangKyBO>> TimKiemDichVuDangKy(string hoTen, string soDienThoai, string tuNgay, string toiNgay, int pageNumber, int pageSize, int? cosoId = null)
        {
            var parameters = new DynamicParameters();
            string sqlScript = @"SELECT dv.TEN_DICH_VU, dv.MA_DICH_VU,
                                   d.DOI_TUONG_2_ID AS DOI_TUONG_ID,
                                   d.HO_TEN,
                                   d.MA_DOI_TUONG,
                                   d.NGAY_SINH,
                                   d.GIOI_TINH,
                                   dvdk.DIEN_THOAI_NHAN_TIN,
                                   dvdk.TEN_NGUOI_DANG_KY,
                                   dvdk.DICH_VU_DANG_KY_ID,
                                   dvdk.NGAY_BAT_DAU,
                                   NVL(dvdk.KHOA,0) as KHOA,
                                   c.TENCOSO AS TEN_CO_SO,
                                   c.COSO_ID AS CO_SO_ID,
                                   ROW_NUMBER() OVER (ORDER BY dvdk.NGAY_BAT_DAU DESC, dvdk.DOI_TUONG_ID) as Rn
                              FROM DICH_VU dv
                                   JOIN DICH_VU_DANG_KY dvdk ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                   JOIN DOI_TUONG_2 d ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                   JOIN DM_NGUOIDUNG u ON u.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                   JOIN COSOTIEMCHUNG c ON c.COSO_ID = u.COSO_ID
                             WHERE     d.IS_ACTIVE = 0
                                   AND dv.IS_ACTIVE = 0
                                   AND dvdk.IS_ACTIVE = 0
                                   AND u.IS_ACTIVE = 0
                                   AND c.IS_ACTIVE = 0 ";
            // The text and date filters match the other search: a substring phone match, a subject
            // code when there is a run of 15 or more digits, an unsigned lowercased name
            // otherwise, and an end day kept in full through +1 with <.
            if (!string.IsNullOrEmpty(soDienThoai)) {
                parameters.Add("soDienThoai", soDienThoai);
                sqlScript += " AND INSTR(dvdk.DIEN_THOAI_NHAN_TIN, :soDienThoai) > 0 ";
            }
            if (!string.IsNullOrWhiteSpace(hoTen)) {
                Regex rgx = new Regex(@"\d{15,}");
                if (rgx.Match(hoTen).Success)
                {
                    sqlScript += " AND d.MA_DOI_TUONG = :maDoiTuong";
                    parameters.Add("maDoiTuong", hoTen);
                }
                else
                {
                    sqlScript += " AND INSTR (d.HO_TEN_EN, :hoTen) > 0 ";
                    parameters.Add("hoTen", CommonConvert.ConvertToUnSign(hoTen).ToLower());
                }
            }
            if (!string.IsNullOrWhiteSpace(tuNgay))
            {
                sqlScript += " AND dvdk.NGAY_BAT_DAU >= TO_DATE ( :tuNgay, 'DD/MM/YYYY') ";
                parameters.Add("tuNgay", tuNgay);
            }
            if (!string.IsNullOrWhiteSpace(toiNgay))
            {
                sqlScript += " AND dvdk.NGAY_BAT_DAU < (TO_DATE( :toiNgay, 'DD/MM/YYYY') + 1) ";
                parameters.Add("toiNgay", toiNgay);
            }
            // The clinic is the one of the user who created the registration (NGUOI_TAO), reached
            // through DM_NGUOIDUNG, not a clinic stored on the registration itself.
            if (cosoId != null)
            {
                sqlScript += " AND c.COSO_ID = :cosoId";
                parameters.Add("cosoId", cosoId);
            }
            // Same paging as above: a positive pageNumber picks rows numbered from
            // (pageNumber-1)*pageSize+1 to pageNumber*pageSize, and otherwise all rows are
            // returned.
            if (pageNumber > 0)
            {
                var query1 = "SELECT * FROM (" + sqlScript + ") p WHERE p.Rn >= :fromRn AND p.Rn <= :toRn";
                parameters.Add("fromRn", ((pageNumber - 1) * pageSize) + 1);
                parameters.Add("toRn", pageNumber * pageSize);
                return (await QueryAsync<DichVuDangKyBO>(query1, parameters)).ToList();
            }
            return (await QueryAsync<DichVuDangKyBO>(sqlScript, parameters)).ToList();
        }

        /// <summary>
        /// Total for TimKiemDichVuDangKy; keep its filters in step with that method so the page
        /// count stays correct.
        /// </summary>
        public async Task<int> TimKiemDichVuDangKyCount(string hoTen, string soDienThoai, string tuNgay, string toiNgay, int? cosoId = null)
        {
            var parameters = new DynamicParameters();
            string sqlScript = @"SELECT COUNT(1)
                              FROM DICH_VU dv
                                   JOIN DICH_VU_DANG_KY dvdk ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                                   JOIN DOI_TUONG_2 d ON dvdk.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                   JOIN DM_NGUOIDUNG u ON u.DM_NGUOIDUNG_ID = dvdk.NGUOI_TAO
                                   JOIN COSOTIEMCHUNG c ON c.COSO_ID = u.COSO_ID
                             WHERE     d.IS_ACTIVE = 0
                                   AND dv.IS_ACTIVE = 0
                                   AND dvdk.IS_ACTIVE = 0
                                   AND u.IS_ACTIVE = 0
                                   AND c.IS_ACTIVE = 0 ";
            if (!string.IsNullOrEmpty(soDienThoai)) {
                parameters.Add("soDienThoai", soDienThoai);
                sqlScript += " AND INSTR(dvdk.DIEN_THOAI_NHAN_TIN, :soDienThoai) > 0 ";
            }
            if (!string.IsNullOrWhiteSpace(hoTen)) {
                Regex rgx = new Regex(@"\d{15,}");
                if (rgx.Match(hoTen).Success)
                {
                    sqlScript += " AND d.MA_DOI_TUONG = :maDoiTuong";
                    parameters.Add("maDoiTuong", hoTen);
                }
                else
                {
                    sqlScript += " AND INSTR (d.HO_TEN_EN, :hoTen) > 0 ";
                    parameters.Add("hoTen", CommonConvert.ConvertToUnSign(hoTen).ToLower());
                }
            }
            if (!string.IsNullOrWhiteSpace(tuNgay))
            {
                sqlScript += " AND dvdk.NGAY_BAT_DAU >= TO_DATE ( :tuNgay, 'DD/MM/YYYY') ";
                parameters.Add("tuNgay", tuNgay);
            }
            if (!string.IsNullOrWhiteSpace(toiNgay))
            {
                sqlScript += " AND dvdk.NGAY_BAT_DAU < (TO_DATE( :toiNgay, 'DD/MM/YYYY') + 1) ";
                parameters.Add("toiNgay", toiNgay);
            }
            if (cosoId != null)
            {
                sqlScript += " AND c.COSO_ID = :cosoId";
                parameters.Add("cosoId", cosoId);
            }
            // Returns the single COUNT(1) value, which is 0 when no rows match.
            return await QueryFirstAsync<int>(sqlScript, parameters);
        }
        #endregion

        /// <summary>
        /// Loads one registration with its service name through the Entity Framework context
        /// instead of Dapper, binding an OracleParameter by name. It returns null when the id does
        /// not exist or either row has IS_ACTIVE other than 0. HO_TEN is not selected here.
        /// </summary>
        public async Task<DichVuDangKyBO> GetDichVuDangKyById(decimal dichVuDangKyId)
        {
            string sqlScript = @"SELECT dv.TEN_DICH_VU,
                                   dvdk.DOI_TUONG_ID,
                                   dvdk.DIEN_THOAI_NHAN_TIN,
                                   dvdk.TEN_NGUOI_DANG_KY,
                                   dvdk.DICH_VU_DANG_KY_ID,
                                   dvdk.NGAY_BAT_DAU,
                                   dvdk.NGAY_HET_HAN
                              FROM DICH_VU dv
                                   JOIN DICH_VU_DANG_KY dvdk ON dv.DICH_VU_ID = dvdk.DICH_VU_ID
                             WHERE     dv.IS_ACTIVE = 0
                                   AND dvdk.IS_ACTIVE = 0
                                   AND dvdk.DICH_VU_DANG_KY_ID = :dichVuDangKyId";
            var parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("dichVuDangKyId", dichVuDangKyId));
            var data = await this.context.Database.SqlQuery<DichVuDangKyBO>(sqlScript, parameters.ToArray()).FirstOrDefaultAsync();
            return data;
        }

        /// <summary>
        /// description: build chuoi MSG gui sms noi dung thong bao dang ky dich vu thanh cong
        /// </summary>
        public async Task<string> BuildNoiDungTinNhanKichHoat(DichVuDangKyBO dichVuDangKy)
        {
            // -1 is passed as the agent id for the fallback template lookup when the
            // registration's own agent has none.
            int daiLyNiisId = -1;
            MauTinNhanBusiness mauTinNhanBusiness = new MauTinNhanBusiness();
            // The agent's own template comes first. An empty or null result leads to a second
            // lookup with -1.
            var msg = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(dichVuDangKy.DAI_LY_ID, (int)LoaiTinNhanEnum.NOI_DUNG_KICH_HOAT_MIVAZA);
            if (string.IsNullOrEmpty(msg))
            {
                msg = await mauTinNhanBusiness.GetNoiDungTheoLoaiTinNhan(daiLyNiisId, (int)LoaiTinNhanEnum.NOI_DUNG_KICH_HOAT_MIVAZA);
            }

            // Both placeholders are replaced literally. If neither lookup gives a template, msg is
            // null and Replace throws. If NGAY_HET_HAN is null, .Value throws
            // InvalidOperationException, so the registration must carry an expiry date.
            return msg
                .Replace("{HO_TEN}", dichVuDangKy.HO_TEN)
                .Replace("{NGAY}", dichVuDangKy.NGAY_HET_HAN.Value.ToString("dd/MM/yyyy"))
                .ToString();
        }

        /// <summary>
        /// Returns the subject's registrations that are active, unlocked (KHOA = 0), have messages
        /// left, and are unexpired. A registration with no expiry date counts as unexpired.
        /// </summary>
        public List<DICH_VU_DANG_KY> KiemTraDoiTuongDangKyDichVu(decimal DoiTuongId) {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // TRUNC(NGAY_HET_HAN) is compared with SYSDATE, which includes the time of day. An
                // expiry on today's date truncates to midnight and is below SYSDATE for the rest
                // of the day, so it is already excluded. The two checks below compare with
                // trunc(SYSDATE) and still keep it.
                return connection.Query<DICH_VU_DANG_KY>
                    (
                  @"SELECT *
                          FROM DICH_VU_DANG_KY
                          WHERE IS_ACTIVE     = 0 AND SO_TIN_NHAN_CON_LAI > 0 AND KHOA = 0
                          AND (NGAY_HET_HAN  IS NULL  OR TRUNC(NGAY_HET_HAN) >= SYSDATE)
                          AND DOI_TUONG_ID       = :doiTuongId", new { doiTuongId = DoiTuongId }).ToList();
            }
        }

        /// <summary>
        /// True when the subject has at least one active, unlocked, unexpired registration for
        /// exactly this phone number. The number of messages left is not checked here.
        /// </summary>
        public bool KiemTraDoiTuongKhongBiChanDichVu(decimal doiTuongId, string soDienThoai) { 
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var data = connection.Query<DICH_VU_DANG_KY>(
                  @"SELECT *
                          FROM DICH_VU_DANG_KY
                          WHERE IS_ACTIVE     = 0 AND KHOA = 0
                          AND (NGAY_HET_HAN  IS NULL  OR TRUNC(NGAY_HET_HAN) >= trunc(SYSDATE))
                          AND DOI_TUONG_ID       = :doiTuongId AND DIEN_THOAI_NHAN_TIN = :SoDienThoai", new { doiTuongId = doiTuongId, SoDienThoai = soDienThoai }).ToList();
                return data != null && data.Count > 0;
            }
        }

        /// <summary>
        /// True only for a locked registration (KHOA = 1) that still has messages left, has not
        /// expired, and whose registrant name starts with the literal 'NIIS'. Oracle treats SUBSTR
        /// start position 0 as 1, so the first four characters are compared.
        /// </summary>
        public bool KiemTraDoiTuongKhongBiChanDichVuVoiPortal(decimal doiTuongId, string soDienThoai)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var data = connection.Query<DICH_VU_DANG_KY>(
                  @"SELECT *
                          FROM DICH_VU_DANG_KY
                          WHERE IS_ACTIVE     = 0 AND SO_TIN_NHAN_CON_LAI > 0 AND KHOA = 1
                          AND (NGAY_HET_HAN  IS NULL  OR TRUNC(NGAY_HET_HAN) >= trunc(SYSDATE))
                          and SUBSTR(TEN_NGUOI_DANG_KY,0,4) = 'NIIS'
                          AND DOI_TUONG_ID       = :doiTuongId AND DIEN_THOAI_NHAN_TIN = :SoDienThoai", new { doiTuongId = doiTuongId, SoDienThoai = soDienThoai }).ToList();
                return data != null && data.Count > 0;
            }
        }

        /// <summary>
        /// Returns false when the subject row has NGUNG_THEO_DOI = 1, and true otherwise. That
        /// includes an id with no DOI_TUONG_2 row at all.
        /// </summary>
        public bool KiemTraDoiTuongNgungGoiTiem(decimal doiTuongId)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var data = connection.Query<DOI_TUONG_2>(
                  @"select * from DOI_TUONG_2 where NGUNG_THEO_DOI = 1 and DOI_TUONG_2_ID = :doiTuongId ", new { doiTuongId = doiTuongId }).ToList();
                if(data!= null && data.Count > 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads the raw registration row synchronously through the base class's Query helper. It
        /// returns null when the id is missing or the row has IS_ACTIVE other than 0.
        /// </summary>
        public DICH_VU_DANG_KY GetDvDangKyById(decimal dichVuDangKyId)
        {
            string sqlScript = @"SELECT *
                          FROM DICH_VU_DANG_KY WHERE IS_ACTIVE = 0
                          AND DICH_VU_DANG_KY_ID  = :dichVuDangKyId";
            var parameters = new DynamicParameters();
            parameters.Add("dichVuDangKyId", dichVuDangKyId);
            return Query<DICH_VU_DANG_KY>(sqlScript,parameters).FirstOrDefault();
        }
    }
}

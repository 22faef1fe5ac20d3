/*
 * Loads, for a list of DOI_TUONG_2 ids, each selected subject's registered address names, latest
 * pregnancy date and recorded SO_MUI_UV doses from Oracle, then folds the one-row-per-dose result
 * into one SoTiemUonVanA23PhuNuBO per subject with five dose slots. Two subqueries pick the
 * subjects: GIOI_TINH = 1 aged 15 or over, and those under 15 with an active LICH_SU_MANG_THAI
 * record. Their UNION ALL feeds the outer query, which adds doses and names. For each dose after
 * its pregnancy date, LaySoThangNgayTiemNgayMangThai2 gives the month gap. A separate Entity
 * Framework query reports whether a subject has a recent pregnancy record tied to a dose.
 */
using DAL.Mongo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Dapper;
using Model.TCMR;
using System.Data.SqlClient;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Data.Entity;
using Model;
using Newtonsoft.Json.Linq;
using DAL;
using System.Web.Hosting;
using Business.CommonBusiness;
namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns one summary per subject that passes PA or PB. An id that fails both, or whose
        /// registered province, district or commune has no matching row, produces nothing. Output
        /// follows NGAY_SINH descending, because GroupBy yields groups in the order their first row
        /// appears.
        /// </summary>
        public List<SoTiemUonVanA23PhuNuBO> GetAllDoiTuongA23PhuNuTiemVacXinUonVan_New(List<decimal> Lst_Doi_Tuong)
        {
            // Dapper expands the list added below into one bind variable per element wherever
            // :LST_DOI_TUONG_ID appears, so both subqueries get the same ids.
            var p = new DynamicParameters();
           

            // Subjects who have reached their 15th birthday. ADD_MONTHS(birth, 180) moves the
            // birth date forward 15 years, so eligibility starts on that day, not the day before.
            // The LEFT JOIN keeps subjects with no pregnancy history, and MAX gives their latest
            // active TRANG_THAI = 1 pregnancy date, or null if there is none. MAX is why every
            // other column is repeated in GROUP BY. Both joins to TINH drop subjects whose
            // residence or registration province id has no TINH row.
            string PA = @"SELECT d.DOI_TUONG_2_ID,
                                               d.HO_TEN,
                                               d.MA_DOI_TUONG,
                                               d.NGAY_SINH,
                                               d.SO_DIEN_THOAI,
                                              -- CASE WHEN d.SO_DIEN_THOAI is not null THEN 'xxxxxx'|| SUBSTR(d.SO_DIEN_THOAI,7)
                                              --       ELSE '' END SO_DIEN_THOAI,
                                               d.GIOI_TINH,
                                               d.DIA_CHI,
                                               d.DAN_TOC_ID,
                                               d.TINH_ID,
                                               d.HUYEN_ID,
                                               d.XA_ID,
                                               d.THON_AP_ID,
                                               d.DIA_CHI_DANG_KY,
                                               d.TINH_DANG_KY_ID,
                                               d.HUYEN_DANG_KY_ID,
                                               d.XA_DANG_KY_ID,
                                               d.THON_AP_DANG_KY_ID,
                                               d.TIEM_CHUNG_DAY_DU,
                                               MAX(lsmt3.NGAY_MANG_THAI) AS NGAY_MANG_THAI
                                          FROM doi_tuong_2 d
                                               JOIN tinh t ON d.tinh_id = t.tinh_id
                                               JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                               LEFT JOIN LICH_SU_MANG_THAI lsmt3
                                                  ON (    lsmt3.IS_ACTIVE = 0
                                                      AND d.DOI_TUONG_2_ID = lsmt3.DOI_TUONG_ID
                                                      AND lsmt3.TRANG_THAI = 1)
                                         WHERE     d.IS_ACTIVE = 0 AND d.GIOI_TINH = 1
                                               AND (  TRUNC (SYSDATE)
                                                    - ADD_MONTHS (TRUNC (d.ngay_sinh), 12 * 15) >= 0) AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID  
                                    GROUP BY d.DOI_TUONG_2_ID,
                                       d.HO_TEN,
                                       d.MA_DOI_TUONG,
                                       d.NGAY_SINH,
                                       d.SO_DIEN_THOAI,
                                       d.GIOI_TINH,
                                       d.DIA_CHI,
                                       d.DAN_TOC_ID,
                                       d.TINH_ID,
                                       d.HUYEN_ID,
                                       d.XA_ID,
                                       d.THON_AP_ID,
                                       d.DIA_CHI_DANG_KY,
                                       d.TINH_DANG_KY_ID,
                                       d.HUYEN_DANG_KY_ID,
                                       d.XA_DANG_KY_ID,
                                       d.THON_AP_DANG_KY_ID,
                                       d.TIEM_CHUNG_DAY_DU";
            // Subjects under 15 are kept only if EXISTS finds an active LICH_SU_MANG_THAI row of
            // any TRANG_THAI, while MAX still reads only TRANG_THAI = 1 rows and may be null. The
            // age test is the exact opposite of PA's, so no subject lands in both halves and UNION
            // ALL adds no duplicates. A null NGAY_SINH fails both tests, so that subject is left
            // out.
            string PB = @"SELECT d.DOI_TUONG_2_ID,
                                                               d.HO_TEN,
                                                               d.MA_DOI_TUONG,
                                                               d.NGAY_SINH,
                                                               d.SO_DIEN_THOAI,
                                                               d.GIOI_TINH,
                                                               d.DIA_CHI,
                                                               d.DAN_TOC_ID,
                                                               d.TINH_ID,
                                                               d.HUYEN_ID,
                                                               d.XA_ID,
                                                               d.THON_AP_ID,
                                                               d.DIA_CHI_DANG_KY,
                                                               d.TINH_DANG_KY_ID,
                                                               d.HUYEN_DANG_KY_ID,
                                                               d.XA_DANG_KY_ID,
                                                               d.THON_AP_DANG_KY_ID,
                                                               d.TIEM_CHUNG_DAY_DU,
                                                               MAX (lsmt3.NGAY_MANG_THAI) AS NGAY_MANG_THAI
                                                          FROM doi_tuong_2 d
                                                               JOIN tinh t ON d.tinh_id = t.tinh_id
                                                               JOIN tinh t_dk ON d.tinh_dang_ky_id = t_dk.tinh_id
                                                               LEFT JOIN LICH_SU_MANG_THAI lsmt3
                                                                  ON (    lsmt3.IS_ACTIVE = 0
                                                                      AND d.DOI_TUONG_2_ID = lsmt3.DOI_TUONG_ID
                                                                      AND lsmt3.TRANG_THAI = 1)
                                                         WHERE     d.IS_ACTIVE = 0 AND d.GIOI_TINH = 1
                                                               AND ( (      TRUNC (SYSDATE)
                                                                          - ADD_MONTHS (TRUNC (d.ngay_sinh), 12 * 15) < 0
                                                                      AND EXISTS
                                                                             (SELECT lich_su_mang_thai_id
                                                                                FROM lich_su_mang_thai
                                                                               WHERE     doi_tuong_id = d.doi_tuong_2_id
                                                                                     AND is_active = 0))) AND d.DOI_TUONG_2_ID IN :LST_DOI_TUONG_ID 
                                                                           GROUP BY d.DOI_TUONG_2_ID,
                                                                           d.HO_TEN,
                                                                           d.MA_DOI_TUONG,
                                                                           d.NGAY_SINH,
                                                                           d.SO_DIEN_THOAI,
                                                                           d.GIOI_TINH,
                                                                           d.DIA_CHI,
                                                                           d.DAN_TOC_ID,
                                                                           d.TINH_ID,
                                                                           d.HUYEN_ID,
                                                                           d.XA_ID,
                                                                           d.THON_AP_ID,
                                                                           d.DIA_CHI_DANG_KY,
                                                                           d.TINH_DANG_KY_ID,
                                                                           d.HUYEN_DANG_KY_ID,
                                                                           d.XA_DANG_KY_ID,
                                                                           d.THON_AP_DANG_KY_ID,
                                                                           d.TIEM_CHUNG_DAY_DU";
            // Yields one row per qualifying dose: only active LICH_SU_TIEM_2 rows with
            // TRANG_THAI_MUI_TIEM 2 or 3 and a dose number are joined. A subject with no such dose
            // still gives one row with null dose columns. TINH_TRANG_MANG_THAI is 1 while today is
            // within ten calendar months of the subquery's latest pregnancy date, for example a
            // date eight months ago, and null for one eleven months ago or none. LAN_MANG_THAI and
            // NGAY_MANG_THAI come from the pregnancy record linked to that dose.
            string sql = @"SELECT d.DOI_TUONG_2_ID DOI_TUONG_ID,
                                 INITCAP (d.HO_TEN) AS HO_TEN,
                                 d.MA_DOI_TUONG,
                                 d.NGAY_SINH,
                                 d.SO_DIEN_THOAI,
                                 d.GIOI_TINH,
                                 dt.TEN_DAN_TOC DAN_TOC,
                                 d.DIA_CHI_DANG_KY as DIA_CHI,
                                 t_dk.TENTINH AS TEN_TINH,
                                 h2.TENHUYEN AS TEN_HUYEN,
                                 x2.TENXA AS TEN_XA,
                                 ta2.TEN_THON_AP AS TEN_THON_AP,
                                 d.TIEM_CHUNG_DAY_DU AS TCDD,
                                 l.NGAY_TIEM,
                                 l.VACXIN_ID,
                                 l.SO_MUI_UV SO_MUI_UV,
                                 l.TRANG_THAI_MUI_TIEM,
                                 lsmt.LAN_MANG_THAI,
                                 lsmt.NGAY_MANG_THAI,
                                 (CASE
                                     WHEN ADD_MONTHS (d.NGAY_MANG_THAI, 10) >= TRUNC (SYSDATE) THEN 1
                                     ELSE NULL
                                  END)
                                    AS TINH_TRANG_MANG_THAI
                                FROM (" + PA + @" UNION ALL " + PB + @") d 
                                LEFT JOIN LICH_SU_TIEM_2 l
                                  ON(d.DOI_TUONG_2_ID = l.DOI_TUONG_ID
                                      AND l.IS_ACTIVE = 0
                                      AND l.TRANG_THAI_MUI_TIEM IN(2, 3)
                                      AND l.SO_MUI_UV IS NOT NULL)
                               
                               JOIN TINH t_dk ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                               JOIN HUYEN h2 ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                               JOIN XA x2 ON d.XA_DANG_KY_ID = x2.XA_ID
                               LEFT JOIN THON_AP ta2 ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                               LEFT JOIN DAN_TOC dt ON dt.DAN_TOC_ID = d.DAN_TOC_ID
                               LEFT JOIN LICH_SU_MANG_THAI lsmt
                                  ON(l.LICH_SU_MANG_THAI_ID = lsmt.LICH_SU_MANG_THAI_ID
                                      AND lsmt.DOI_TUONG_ID = d.DOI_TUONG_2_ID
                                      AND lsmt.IS_ACTIVE = 0)";
            // Rows with the same NGAY_SINH come back in no fixed order.
            sql += " order by d.NGAY_SINH DESC";
            p.Add("LST_DOI_TUONG_ID", Lst_Doi_Tuong);
            var cc = new List<SoTiemUonVanA23PhuNuBO>();

            // Rows are read into memory and grouped. The key fields come from the subject row and
            // its joined names, not from the dose, so a subject's dose rows fall into the same
            // group.
            var x = this.Query<SoTiemUonVanA23PhuNuBO>(sql, (object)p, null, true, null, CommandType.Text).ToList()
                 .GroupBy(z => new
                 {
                     z.DOI_TUONG_ID,
                     z.HO_TEN,
                     z.MA_DOI_TUONG,
                     z.NGAY_SINH,
                     z.SO_DIEN_THOAI,
                     z.DIA_CHI,
                     z.TEN_TINH,
                     z.TEN_HUYEN,
                     z.TEN_XA,
                     z.TEN_THON_AP,
                     z.DAN_TOC,
                     z.TINH_TRANG_MANG_THAI,
                 });
            // Only the key fields are copied. The dose slots stay empty unless a row below fills
            // them, and fields outside the key, such as GIOI_TINH and TCDD, are not carried over.
            foreach (var y in x)
            {
                var item = new SoTiemUonVanA23PhuNuBO()
                {
                    DOI_TUONG_ID = y.Key.DOI_TUONG_ID,
                    HO_TEN = y.Key.HO_TEN,
                    MA_DOI_TUONG = y.Key.MA_DOI_TUONG,
                    NGAY_SINH = y.Key.NGAY_SINH,
                    SO_DIEN_THOAI = y.Key.SO_DIEN_THOAI,
                    DIA_CHI = y.Key.DIA_CHI,
                    TEN_TINH = y.Key.TEN_TINH,
                    TEN_HUYEN = y.Key.TEN_HUYEN,
                    TEN_XA = y.Key.TEN_XA,
                    TEN_THON_AP = y.Key.TEN_THON_AP,
                    DAN_TOC = y.Key.DAN_TOC,
                    TINH_TRANG_MANG_THAI = y.Key.TINH_TRANG_MANG_THAI
                    
                };
                // SO_MUI_UV routes each row into slot 1 to 4, and every dose numbered 5 or more
                // shares slot 5. A later row with the same slot overwrites an earlier one. A row
                // without a dose number matches no branch. LAN_MANG_THAI is rewritten by every
                // matched row, so it keeps the value from the last one read.
                foreach (var z in y)
                {
                    if (z.SO_MUI_UV == 1)
                    {
                        item.Ngay_tiem_UV_1 = z.NGAY_TIEM;

                        item.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        item.TrangThai_1 = z.TRANG_THAI_MUI_TIEM;
                        // The gap is set only when both dates exist and the dose is strictly later
                        // than the pregnancy date. A dose on that day or earlier leaves
                        // ThangThai_1 unset.
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && item.Ngay_tiem_UV_1 > z.NGAY_MANG_THAI)
                        {
                            // A pregnancy date in March and a dose in June of the following year
                            // give 12 + 6 - 3 = 15.
                            item.ThangThai_1 = LaySoThangNgayTiemNgayMangThai2(item.Ngay_tiem_UV_1.Value, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                    else if (z.SO_MUI_UV == 2)
                    {
                        item.Ngay_tiem_UV_2 = z.NGAY_TIEM;

                        item.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        item.TrangThai_2 = z.TRANG_THAI_MUI_TIEM;
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && item.Ngay_tiem_UV_2 > z.NGAY_MANG_THAI)
                        {
                            item.ThangThai_2 = LaySoThangNgayTiemNgayMangThai2(item.Ngay_tiem_UV_2.Value, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                    else if (z.SO_MUI_UV == 3)
                    {
                        item.Ngay_tiem_UV_3 = z.NGAY_TIEM;

                        item.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        item.TrangThai_3 = z.TRANG_THAI_MUI_TIEM;
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && item.Ngay_tiem_UV_3 > z.NGAY_MANG_THAI)
                        {
                            item.ThangThai_3 = LaySoThangNgayTiemNgayMangThai2(item.Ngay_tiem_UV_3.Value, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                    else if (z.SO_MUI_UV == 4)
                    {
                        item.Ngay_tiem_UV_4 = z.NGAY_TIEM;

                        item.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        item.TrangThai_4 = z.TRANG_THAI_MUI_TIEM;
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && item.Ngay_tiem_UV_4 > z.NGAY_MANG_THAI)
                        {
                            item.ThangThai_4 = LaySoThangNgayTiemNgayMangThai2(item.Ngay_tiem_UV_4.Value, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                    else if (z.SO_MUI_UV >= 5)
                    {
                        item.Ngay_tiem_UV_5 = z.NGAY_TIEM;

                        item.LAN_MANG_THAI = z.LAN_MANG_THAI;
                        item.TrangThai_5 = z.TRANG_THAI_MUI_TIEM;
                        if (z.NGAY_MANG_THAI != null && z.NGAY_TIEM != null && item.Ngay_tiem_UV_5 > z.NGAY_MANG_THAI)
                        {
                            item.ThangThai_5 = LaySoThangNgayTiemNgayMangThai2(item.Ngay_tiem_UV_5.Value, (DateTime)z.NGAY_MANG_THAI);
                        }
                    }
                }
                cc.Add(item);
            }
            return cc;
        }
        /// <summary>
        /// Returns the TRANG_THAI of an active, TRANG_THAI = 1 pregnancy record linked to an active
        /// status 2 or 3 dose of the same subject. This holds only while the subject's latest
        /// pregnancy date is under 280 days before today. Because the filter fixes TRANG_THAI at 1,
        /// the result is 1 when such a record exists and 0 otherwise.
        /// </summary>
        public int LayTinhTrangMangThaiChoPhuNuUonVan(decimal? DOI_TUONG_ID)
        {
            // Subtracting dates counts days, so a latest pregnancy date 279 days ago passes and
            // 280 days ago fails. The inner MAX ignores IS_ACTIVE and TRANG_THAI, so a newer
            // inactive record still decides the window.
            var query = @"
                                SELECT  lsmt.TRANG_THAI
                                FROM LICH_SU_MANG_THAI lsmt
                                      JOIN LICH_SU_TIEM_2 lst
                                         ON lst.LICH_SU_MANG_THAI_ID = lsmt.LICH_SU_MANG_THAI_ID
                                WHERE     lsmt.IS_ACTIVE = 0
                                      AND lsmt.TRANG_THAI = 1
                                      AND lsmt.DOI_TUONG_ID = :pDOI_TUONG_ID1
                                      AND lst.DOI_TUONG_ID = :pDOI_TUONG_ID2
                                      AND lst.IS_ACTIVE = 0
                                      AND (lst.TRANG_THAI_MUI_TIEM = 2 OR lst.TRANG_THAI_MUI_TIEM = 3)
                                      AND   TRUNC (SYSDATE)
                                          - (SELECT MAX (lsmt2.NGAY_MANG_THAI)
                                               FROM LICH_SU_MANG_THAI lsmt2
                                              WHERE lsmt2.DOI_TUONG_ID = :pDOI_TUONG_ID3) < 280
                                        ";
            // Each placeholder gets its own parameter. All three carry the same id, so the query
            // is the same whichever placeholder each one binds to.
            List<OracleParameter> parameters = new List<OracleParameter>();
            parameters.Add(new OracleParameter("pDOI_TUONG_ID1", DOI_TUONG_ID));
            parameters.Add(new OracleParameter("pDOI_TUONG_ID2", DOI_TUONG_ID));
            parameters.Add(new OracleParameter("pDOI_TUONG_ID3", DOI_TUONG_ID));

            int tinhTrangMangThai = 0;
            // Any database failure is passed on to the caller instead of being reported as 0.
            try
            {
                // When several dose links match, the first row is used. With no rows the result is
                // null, and the 0 set above is returned.
                var result = context.Database.SqlQuery<int?>(query, parameters.ToArray()).FirstOrDefault();

                if (result.HasValue) tinhTrangMangThai = result.Value;
            }
            catch (Exception)
            {
                throw;
            }
            return tinhTrangMangThai;
        }
        /// <summary>
        /// Counts calendar months from the pregnancy date to the dose date and ignores the day. A
        /// November pregnancy date and a February dose of the next year give 2 - 11 + 12 = 3. A
        /// pregnancy date on the 31st and a dose on the 1st of the next month give 1, and an
        /// earlier dose gives a negative number.
        /// </summary>
        public int LaySoThangNgayTiemNgayMangThai(DateTime NgayTiem, DateTime NgayMangThai)
        {

            return NgayTiem.Month - NgayMangThai.Month +
                    12 * (NgayTiem.Year - NgayMangThai.Year);
        }
        /// <summary>
        /// Uses the same arithmetic as LaySoThangNgayTiemNgayMangThai and is the one the summary
        /// loop calls. The loop calls it only for a dose later than the pregnancy date, so the
        /// result there is zero or more, and zero when both fall in the same month.
        /// </summary>
        public int LaySoThangNgayTiemNgayMangThai2(DateTime NgayTiem, DateTime NgayMangThai)
        {

            return (NgayTiem.Year - NgayMangThai.Year) * 12 + NgayTiem.Month - NgayMangThai.Month;
        }
    }
}

/*
 * Builds and runs one Oracle query that lists the people booked under a single vaccination plan,
 * for printing, with one row per person and plan-detail entry. An inner select joins the plan, its
 * detail days, the booking rows and the person records from DOI_TUONG_2_COVID, and filters them.
 * The same select also builds a one-line address and a caregiver label. The outer select joins the
 * vaccines planned for each detail row and the person's dose history, then folds them into
 * comma-separated text with LISTAGG. C# then appends an optional hamlet filter, the GROUP BY and a
 * chosen ORDER BY, in that order, before running the SQL.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using Model.TCMR;
using Business.CommonBusiness;
using DAL;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {



        /// <summary>
        /// Returns the booked people for plan KE_HOACH_TIEM_ID at facility CO_SO_ID, limited by
        /// plan type, the plan start date DOT_TIEM and optional day, session and status filters.
        /// RBo and RMe are label texts written into the caregiver column. SORT_NAME and SORT_TYPE
        /// pick the ordering, and thonApIds narrows the rows by hamlet. A plan with no matching
        /// rows gives an empty list. Each row's vaccine, dose and antigen columns are aggregated
        /// strings built by the database, not separate rows.
        /// </summary>
        public List<DanhSachThongTinTreHenTiemBO> Covid_GetDanhSachDoiTuongInGiayMoi(decimal KE_HOACH_TIEM_ID
             , int CO_SO_ID
             , short NGAY_TIEM
             , short BUOI_TIEM
             , short TRANG_THAI_TIEM
             , short LOAI_KE_HOACH_TIEM
             , string DOT_TIEM
             , string RBo
             , string RMe
             , string RBoEn, string RMeEn
             , int SORT_NAME
             , int SORT_TYPE
            , List<int> dsVacxinIds, int[] thonApIds)
        {

            string sqlGetDanhSach = string.Empty;
            var listInfoVacxin = new List<DanhSachThongTinTreHenTiemBO>();

            // DIA_CHI joins DIA_CHI_DANG_KY, TEN_THON_AP, TENXA, TENHUYEN and TENTINH with ", "
            // and skips parts that are null. For example, address "12 Street", no hamlet, TENXA
            // "X", no TENHUYEN and TENTINH "T" follows the hamlet ELSE branch, then the TENXA
            // branch, then the TENTINH branch, giving "12 Street, X, T". The address tables are
            // LEFT JOINed so that a person with missing or unknown location ids is still listed.
            // The trailing "WHERE 1=1" lets C# append further conditions with a plain " AND ...".
            sqlGetDanhSach = @"SELECT dsht.DOI_TUONG_2_ID,    
                            dsht.MA_DOI_TUONG,
                            dsht.GIOI_TINH,
                            dsht.THON_AP_DANG_KY_ID,
                            dsht.HO_TEN, 
                            dsht.HO_TEN_EN,
                            dsht.NGAY_SINH, 
                            dsht.DIA_CHI,
                            dsht.TEN_BO,
                            dsht.TEN_ME,
                            dsht.NGUOI_CHAM_SOC,
                            dsht.TEN_NGUOI_CHAM_SOC, 
                            dsht.SO_DIEN_THOAI,
                            dsht.KE_HOACH_TIEM_CHI_TIET_ID,
                            dsht.THOI_GIAN_TIEM , dsht.DA_MOI_TIEM,
                            dsht.NGHE_NGHIEP,
                            dsht.MA_DINH_DANH, dsht.HSSK_ID,
                            dsht.NOI_CONG_TAC,
                            dsht.TRANG_THAI_TIEM_ID,    
                            dsht.NGAY_DU_DINH_TIEM,LISTAGG (TO_CHAR (v.TEN_VACXIN) || ' '|| dsvt.THU_TU_MUI_TIEM, ', ') WITHIN GROUP ( ORDER BY v.TEN_VACXIN, dsvt.THU_TU_MUI_TIEM) AS MUI_TIEM,
                        LISTAGG ( NVL2 (lst.VACXIN_ID, TO_CHAR (v.TEN_VACXIN), '') || ' '|| NVL2 (lst.THU_TU_MUI_TIEM, lst.THU_TU_MUI_TIEM, ''), ', ') WITHIN GROUP (ORDER BY v.TEN_VACXIN, dsvt.THU_TU_MUI_TIEM) AS MUI_DA_TIEM_THAY_THE,         
                        LISTAGG (TO_CHAR (v.khang_nguyen), ',') WITHIN GROUP (  ORDER BY v.khang_nguyen) AS ListKhangNguyen
                        FROM (SELECT DOI_TUONG_2_ID,    
                            MA_DOI_TUONG,
                            GIOI_TINH,
                            THON_AP_DANG_KY_ID,
                            HO_TEN, 
                            HO_TEN_EN,
                            NGAY_SINH, 
                            DIA_CHI,
                            TEN_BO,
                            TEN_ME,
                            NGUOI_CHAM_SOC,
                            TEN_NGUOI_CHAM_SOC, 
                            SO_DIEN_THOAI,
                            KE_HOACH_TIEM_CHI_TIET_ID,
                            THOI_GIAN_TIEM,
                            DA_MOI_TIEM,
                            NGHE_NGHIEP,
                            HSSK_ID,
                            MA_DINH_DANH,
                            NOI_CONG_TAC,
                            TRANG_THAI_TIEM_ID, NGAY_DU_DINH_TIEM, KHT_CO_SO_ID, DT_CO_SO_ID
                        FROM (SELECT       
                              dt2.DOI_TUONG_2_ID, 
                              dt2.MA_DOI_TUONG,
                              dt2.GIOI_TINH,
                              dt2.THON_AP_DANG_KY_ID,
                              dt2.HO_TEN, dt2.HO_TEN_EN,
                              dt2.NGAY_SINH, dt2.NGHE_NGHIEP,
                              dt2.MA_DINH_DANH, dt2.HSSK_ID,
                              dt2.NOI_CONG_TAC,
                              CASE
                                WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL
                                THEN dt2.DIA_CHI_DANG_KY || (
                                        CASE
                                            WHEN ta.TEN_THON_AP IS NOT NULL
                                            THEN ', ' || ta.TEN_THON_AP || (
                                                CASE
                                                    WHEN x.TENXA IS NOT NULL
                                                    THEN ', ' || x.TENXA || (
                                                        CASE
                                                            WHEN h.TENHUYEN IS NOT NULL
                                                            THEN ', ' || h.TENHUYEN || (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', ' || t.TENTINH
                                                                ELSE NULL
                                                             END)
                                                            ELSE (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', ' || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                          END)
                                                        ELSE (
                                                          CASE
                                                            WHEN h.TENHUYEN IS NOT NULL
                                                            THEN ', '
                                                              || h.TENHUYEN
                                                              || (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE (
                                                                  CASE
                                                                    WHEN t.TENTINH IS NOT NULL
                                                                    THEN ', '
                                                                      || t.TENTINH
                                                                    ELSE NULL
                                                                  END)
                                                              END)
                                                            ELSE (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                          END)
                                                      END)
                                                    ELSE (
                                                      CASE
                                                        WHEN x.TENXA IS NOT NULL
                                                        THEN ', '  || x.TENXA || (
                                                          CASE
                                                            WHEN h.TENHUYEN IS NOT NULL
                                                            THEN ', '
                                                              || h.TENHUYEN
                                                              || (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                            ELSE (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                          END)
                                                        ELSE (
                                                          CASE
                                                            WHEN h.TENHUYEN IS NOT NULL
                                                            THEN ', '
                                                              || h.TENHUYEN
                                                              || (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE (
                                                                  CASE
                                                                    WHEN t.TENTINH IS NOT NULL
                                                                    THEN ', '
                                                                      || t.TENTINH
                                                                    ELSE NULL
                                                                  END)
                                                              END)
                                                            ELSE (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                          END)
                                                      END)
                                                  END)
                                                ELSE (
                                                  CASE
                                                    WHEN ta.TEN_THON_AP IS NOT NULL
                                                    THEN ta.TEN_THON_AP || (
                                                      CASE
                                                        WHEN x.TENXA IS NOT NULL
                                                        THEN ', '
                                                          || x.TENXA
                                                          || (
                                                          CASE
                                                            WHEN h.TENHUYEN IS NOT NULL
                                                            THEN ', '
                                                              || h.TENHUYEN
                                                              || (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                            ELSE (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                          END)
                                                        ELSE (
                                                          CASE
                                                            WHEN h.TENHUYEN IS NOT NULL
                                                            THEN ', '
                                                              || h.TENHUYEN
                                                              || (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE (
                                                                  CASE
                                                                    WHEN t.TENTINH IS NOT NULL
                                                                    THEN ', '
                                                                      || t.TENTINH
                                                                    ELSE NULL
                                                                  END)
                                                              END)
                                                            ELSE (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                          END)
                                                      END)
                                                    ELSE (
                                                      CASE
                                                        WHEN x.TENXA IS NOT NULL
                                                        THEN x.TENXA
                                                          || (
                                                          CASE
                                                            WHEN h.TENHUYEN IS NOT NULL
                                                            THEN ', '
                                                              || h.TENHUYEN
                                                              || (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                            ELSE (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                          END)
                                                        ELSE (
                                                          CASE
                                                            WHEN h.TENHUYEN IS NOT NULL
                                                            THEN ', '
                                                              || h.TENHUYEN
                                                              || (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE (
                                                                  CASE
                                                                    WHEN t.TENTINH IS NOT NULL
                                                                    THEN ', '
                                                                      || t.TENTINH
                                                                    ELSE NULL
                                                                  END)
                                                              END)
                                                            ELSE (
                                                              CASE
                                                                WHEN t.TENTINH IS NOT NULL
                                                                THEN ', '
                                                                  || t.TENTINH
                                                                ELSE NULL
                                                              END)
                                                          END)
                                                      END)
                                                  END)
                                              END AS DIA_CHI,
                              dt2.TEN_ME, dt2.TEN_BO, dt2.NGUOI_CHAM_SOC,
                              CASE
                                WHEN dt2.NGUOI_CHAM_SOC = 3
                                THEN dt2.TEN_NGUOI_BAO_HO
                                WHEN (dt2.NGUOI_CHAM_SOC = 1 OR dt2.NGUOI_CHAM_SOC    = 2)
                                THEN NVL2(dt2.TEN_BO, '(' || :rBo || ') ' || dt2.TEN_BO || NVL2(dt2.TEN_ME, ' / (' || :RMe1 || ') ' || dt2.TEN_ME,''), NVL2(dt2.TEN_ME, '(' || :RMe2|| ') ' || dt2.TEN_ME, NULL))
                              END AS TEN_NGUOI_CHAM_SOC,dt2.SO_DIEN_THOAI AS SO_DIEN_THOAI,khct.KE_HOACH_TIEM_CHI_TIET_ID,
                              dstt.THOI_GIAN_TIEM, dstt.DA_MOI_TIEM,
                              NVL (dstt.TRANG_THAI, 0) AS TRANG_THAI_TIEM_ID,
                              (CASE WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL THEN dstt.NGAY_GIO_HEN_TIEM
                                ELSE khct.NGAY_DU_DINH_TIEM END) NGAY_DU_DINH_TIEM,  kht.CO_SO_ID AS KHT_CO_SO_ID, dt2.CO_SO_ID as DT_CO_SO_ID
                            FROM KE_HOACH_TIEM kht
                            JOIN KE_HOACH_TIEM_CHI_TIET khct
                            ON kht.KE_HOACH_TIEM_ID = khct.KE_HOACH_TIEM_ID
                            JOIN DANH_SACH_TRE_TIEM dstt
                            ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                            JOIN DOI_TUONG_2_COVID dt2
                            ON dstt.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID
                            LEFT JOIN THON_AP ta ON dt2.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                            LEFT JOIN XA x
                            ON dt2.XA_DANG_KY_ID = x.XA_ID
                            LEFT JOIN HUYEN h
                            ON dt2.HUYEN_DANG_KY_ID = h.HUYEN_ID
                            LEFT JOIN TINH t
                            ON dt2.TINH_DANG_KY_ID = t.TINH_ID
                            WHERE kht.LOAI_KE_HOACH = :LOAI_KE_HOACH_TIEM
                            AND ( :NGAY_TIEM1  <= 0  OR khct.THU_TU_NGAY_TIEM  = :NGAY_TIEM2)
                            AND kht.NGAY_BAT_DAU   = TRUNC (TO_DATE ( :DOT_TIEM, 'dd/MM/yyyy'))
                            AND ( :BUOI_TIEM1 <= 0 OR dstt.THOI_GIAN_TIEM  = :BUOI_TIEM2)
                            AND khct.KE_HOACH_TIEM_ID  = :KE_HOACH_TIEM_ID
                            AND dt2.IS_ACTIVE  = 0 AND kht.CO_SO_ID  = :CO_SO_ID
                            AND kht.IS_ACTIVE  = 0
                            AND khct.IS_ACTIVE  = 0
                            AND dstt.IS_ACTIVE  = 0
                            AND ( :TRANG_THAI_TIEM1  < 0
                            OR NVL2 (TRANG_THAI, TRANG_THAI, 0) = :TRANG_THAI_TIEM2)
                            )
                          ORDER BY HO_TEN
                          ) dsht
                        LEFT JOIN DANH_SACH_VACXIN_TIEM dsvt
                        ON dsht.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID
                        AND dsvt.IS_ACTIVE                = 0
                        LEFT JOIN VACXIN_2 v  ON dsvt.VACXIN_ID = v.VACXIN_ID
                        LEFT JOIN (SELECT l.DOI_TUONG_ID, l.VACXIN_ID,
                            (
                            CASE
                              WHEN l.VACXIN_ID IN (40,255,12,210,237,238,239,240,241,246,308,328,356)
                              THEN l.SO_MUI_UV
                              WHEN LSP.THU_TU_MUI_TIEM IS NOT NULL
                              THEN LSP.THU_TU_MUI_TIEM
                              ELSE l.THU_TU_MUI_TIEM
                            END) AS THU_TU_MUI_TIEM
                          FROM LICH_SU_TIEM_2 l
                          LEFT JOIN LICH_SU_DPT_VGB_HIB lsp ON l.lich_su_tiem_id = lsp.lich_su_tiem_id
                          WHERE l.IS_ACTIVE = 0
                          AND l.TRANG_THAI_MUI_TIEM = 2
                          ) lst
                        ON ( dsvt.VACXIN_ID      = lst.VACXIN_ID
                        AND dsvt.THU_TU_MUI_TIEM = lst.THU_TU_MUI_TIEM AND dsht.DOI_TUONG_2_ID  = lst.DOI_TUONG_ID)
                        WHERE 1=1 ";

            // Every placeholder occurrence in the SQL has its own name. A value used twice, such
            // as the day, session or status filter, is therefore added twice under two names, and
            // any name in the SQL must be added here with exactly that spelling.
            DynamicParameters param = new DynamicParameters();
            // These labels feed TEN_NGUOI_CHAM_SOC. When NGUOI_CHAM_SOC is 1 or 2, labels RBo "F"
            // and RMe "M" with TEN_BO "A" and TEN_ME "B" give "(F) A / (M) B". With only TEN_ME
            // they give "(M) B", and with only TEN_BO they give "(F) A". When NGUOI_CHAM_SOC is 3
            // the column is TEN_NGUOI_BAO_HO instead, and any other value leaves it null.
            param.Add("rBo", RBo);
            param.Add("RMe1", RMe);
            param.Add("RMe2", RMe);
            param.Add("rBoEn", RBoEn);
            param.Add("RMeEn1", RMeEn);
            param.Add("RMeEn2", RMeEn);
            // Keeps only plans whose LOAI_KE_HOACH equals this value; there is no "any" value for
            // this filter.
            param.Add("LOAI_KE_HOACH_TIEM", LOAI_KE_HOACH_TIEM);
            // A day value of 0 or below switches the day filter off. Otherwise only detail rows
            // whose THU_TU_NGAY_TIEM equals it are kept, so 2 keeps the second day only.
            param.Add("NGAY_TIEM1", NGAY_TIEM);
            param.Add("NGAY_TIEM2", NGAY_TIEM);
            // DOT_TIEM is parsed by Oracle with the mask dd/MM/yyyy and must equal the plan's
            // NGAY_BAT_DAU exactly. A text in another layout fails or mismatches when the query
            // runs, not here.
            param.Add("DOT_TIEM", DOT_TIEM);
            // The session filter works like the day filter: 0 or below means every THOI_GIAN_TIEM,
            // and any other value must match exactly.
            param.Add("BUOI_TIEM1", BUOI_TIEM);
            param.Add("BUOI_TIEM2", BUOI_TIEM);
            // Both the plan id and the facility must match. Plan, detail, booking and person rows
            // are also kept only when their IS_ACTIVE column is 0.
            param.Add("KE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);
            param.Add("CO_SO_ID", CO_SO_ID);
            // The status filter is off only for negative values, so 0 is a real filter. A booking
            // with a null TRANG_THAI is read as status 0, so passing 0 returns both status-0 rows
            // and rows with no status.
            param.Add("TRANG_THAI_TIEM1", TRANG_THAI_TIEM);
            param.Add("TRANG_THAI_TIEM2", TRANG_THAI_TIEM);
            // The hamlet filter works as in the appointment list: -1 stands for "no registered
            // hamlet", and people whose own facility differs from the plan's always stay. Like
            // that list, dsVacxinIds is not applied.
            if (thonApIds != null && thonApIds.Length > 0)
            {
                // -1 is taken out of the id list because it is a marker, not a real hamlet id. For
                // example, { 5, 7, -1 } leaves { 5, 7 } for the IN list, and the -1 is handled
                // below.
                var dsThonAp = thonApIds.Where(t => t != -1).ToArray();
                // When the list held only -1, there is no id to put in an IN list. "1=0" then
                // keeps the clause well formed, so that it can still take the IS NULL and facility
                // alternatives after it.
                string dieuKienThonAp = dsThonAp.Length > 0 ? "dsht.THON_AP_DANG_KY_ID IN :thonApIds" : "1=0";
                // The -1 marker adds rows with no registered hamlet to the rows kept.
                if (thonApIds.Contains(-1))
                    dieuKienThonAp += " OR dsht.THON_AP_DANG_KY_ID IS NULL";
                // The whole alternative is wrapped in parentheses so its ORs cannot loosen the
                // other conditions. For { 5, -1 } the text becomes "AND (dsht.THON_AP_DANG_KY_ID
                // IN :thonApIds OR dsht.THON_AP_DANG_KY_ID IS NULL OR dsht.KHT_CO_SO_ID !=
                // dsht.DT_CO_SO_ID)". A person whose DT_CO_SO_ID is null makes the inequality
                // unknown, so such a person passes only through the hamlet parts. This clause must
                // be appended before the GROUP BY below, because it filters rows before
                // aggregation.
                sqlGetDanhSach = sqlGetDanhSach + " AND (" + dieuKienThonAp + " OR dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID) ";
                // The parameter is added only when the IN placeholder was written above. Dapper
                // expands the array into a parenthesised list of bound values.
                if (dsThonAp.Length > 0)
                    param.Add("thonApIds", dsThonAp);
            }

            // Groups the joined vaccine and history rows back into one row per person and detail
            // entry. Every dsht column in the SELECT is listed here. MUI_TIEM joins "vaccine-name
            // dose" pairs, so two planned rows, A dose 1 and B dose 2, give "A 1, B 2". History
            // rows match on vaccine, dose number and person, with TRANG_THAI_MUI_TIEM 2. For the
            // listed VACXIN_IDs the dose number comes from SO_MUI_UV. Otherwise it is the
            // LICH_SU_DPT_VGB_HIB value when present, else the history row's own number.
            sqlGetDanhSach = sqlGetDanhSach + " GROUP BY dsht.DOI_TUONG_2_ID, dsht.MA_DOI_TUONG,dsht.GIOI_TINH,dsht.THON_AP_DANG_KY_ID,dsht.HO_TEN,dsht.HO_TEN_EN,dsht.NGAY_SINH,dsht.DIA_CHI,dsht.TEN_BO,dsht.TEN_ME,dsht.NGUOI_CHAM_SOC,dsht.TEN_NGUOI_CHAM_SOC, dsht.SO_DIEN_THOAI,dsht.KE_HOACH_TIEM_CHI_TIET_ID,dsht.THOI_GIAN_TIEM,dsht.DA_MOI_TIEM,dsht.NGHE_NGHIEP,dsht.HSSK_ID,dsht.MA_DINH_DANH,dsht.NOI_CONG_TAC,dsht.TRANG_THAI_TIEM_ID ,dsht.NGAY_DU_DINH_TIEM";

            // A SORT_NAME outside 0 to 4 leaves this single space, so no ORDER BY is added and the
            // row order is whatever Oracle returns.
            string OrderByString = " ";

            // SORT_NAME picks the sort key: 0 is HO_TEN_EN, 1 is MA_DOI_TUONG, 2 is NGAY_SINH, 3
            // is TRANG_THAI_TIEM_ID and 4 is DIA_CHI. Every key used is a GROUP BY column, which
            // the grouped query needs in order to sort on it.
            switch (SORT_NAME)
            {
                case 0:
                    // SORT_TYPE 0 sorts ascending, and any other value sorts descending.
                    if (SORT_TYPE == 0)
                    {
                        OrderByString = " ORDER BY   dsht.HO_TEN_EN ";
                    }else
                    {
                        OrderByString = " ORDER BY   dsht.HO_TEN_EN DESC";
                    }
                    break;
                // Sorting by MA_DOI_TUONG has no tie-breaker, so rows with the same code come in
                // no fixed order.
                case 1:
                    if (SORT_TYPE == 0)
                    {
                        OrderByString = " ORDER BY  dsht.MA_DOI_TUONG ";
                    }
                    else
                    {
                        OrderByString = " ORDER BY   dsht.MA_DOI_TUONG DESC";
                    }
                    break;
                // HO_TEN_EN breaks ties between equal birth dates. It stays ascending even when
                // the main key is descending.
                case 2:
                    if (SORT_TYPE == 0)
                    {
                        OrderByString = " ORDER BY  dsht.NGAY_SINH, dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        OrderByString = " ORDER BY   dsht.NGAY_SINH  DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                // Rows with the same status are ordered by HO_TEN_EN ascending in both directions.
                case 3:
                    if (SORT_TYPE == 0)
                    {
                        OrderByString = " ORDER BY  dsht.TRANG_THAI_TIEM_ID, dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        OrderByString = " ORDER BY   dsht.TRANG_THAI_TIEM_ID DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                case 4:
                    if (SORT_TYPE == 0)
                    {
                        // NLSSORT with the vietnamese collation orders the addresses by Oracle's
                        // Vietnamese sort rules rather than by the raw character codes.
                        OrderByString = " ORDER BY  NLSSORT(dsht.DIA_CHI, 'NLS_SORT=vietnamese'), dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        OrderByString = " ORDER BY   NLSSORT(dsht.DIA_CHI, 'NLS_SORT=vietnamese') DESC, dsht.HO_TEN_EN ";
                    }
                    break;
            }

            // The ORDER BY must be the last clause, after the GROUP BY, for the SQL to be valid.
            sqlGetDanhSach = sqlGetDanhSach + OrderByString;
            
            // Runs the finished SQL with the collected parameters through the inherited Query
            // helper and copies the typed rows into a new list for the caller.
            return Query<DanhSachThongTinTreHenTiemBO>(sqlGetDanhSach, param).ToList();


        }
    }
}

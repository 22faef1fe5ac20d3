/*
 * Builds and runs one Oracle query that lists the people booked into one vaccination plan, with
 * their contact details, a composed address and the vaccine doses planned for them. The fixed SQL
 * text is extended in a set order: an optional hamlet condition, then a GROUP BY that folds each
 * person's dose rows into comma-joined strings, then an ORDER BY picked from two sort codes. Every
 * caller value reaches the SQL as a Dapper named parameter; only fixed literals are concatenated
 * into the text. The finished text and parameters go to the inherited Query helper, and the rows
 * come back as a list.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns the people booked into plan KE_HOACH_TIEM_ID. The plan must belong to facility
        /// CO_SO_ID, have type LOAI_KE_HOACH_TIEM and start on the date given in DOT_TIEM.
        /// NGAY_TIEM and BUOI_TIEM narrow the result to one day number and one session only when
        /// greater than 0. TRANG_THAI_TIEM narrows the status only when 0 or more. RBo and RMe are
        /// the labels written before the father's and mother's names. SORT_NAME picks the sort
        /// column (0 to 4). A null or empty thonApIds leaves hamlets unfiltered.
        /// </summary>
        public List<DanhSachThongTinTreHenTiemBO> GetDanhSachDoiTuongInGiayMoi(decimal KE_HOACH_TIEM_ID, int CO_SO_ID, short NGAY_TIEM, short BUOI_TIEM, short TRANG_THAI_TIEM,
            short LOAI_KE_HOACH_TIEM, string DOT_TIEM, string RBo, string RMe, string RBoEn, string RMeEn, int SORT_NAME, int SORT_TYPE, List<int> dsVacxinIds, int[] thonApIds)
        {
            // The statement is built by appending to this string. The fixed text ends in WHERE 1=1
            // so the optional hamlet condition can begin with AND; GROUP BY and then ORDER BY
            // follow. Appending these pieces in any other order would break SQL clause order, and
            // Oracle would reject the statement.
            string lstQuery = string.Empty;
            
            // Three nested selects. The innermost joins plan, plan detail, booked-child and person
            // rows, all requiring IS_ACTIVE = 0, and derives the display columns. The middle one
            // trims the columns and orders by HO_TEN. The outer one attaches planned doses and
            // matching dose history. DIA_CHI joins the registered address, hamlet, commune,
            // district and province names with ', ', skipping each null name. With no registered
            // address, hamlet A, no commune, district B and province C, the result is 'A, B, C'.
            // NGAY_DU_DINH_TIEM is the appointment time when set, otherwise the detail's planned
            // date.
            lstQuery = @"SELECT dsht.DOI_TUONG_2_ID,    
                            dsht.MA_DOI_TUONG,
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
                            dsht.THOI_GIAN_TIEM ,
                            dsht.DA_MOI_TIEM,
                            dsht.DOI_TUONG_ID_DSDK, 
                            dsht.TRANG_THAI_TIEM_ID,    
                            dsht.NGAY_DU_DINH_TIEM,
                            dsht.NGAY_HET_HAN,
                          LISTAGG (TO_CHAR (v.TEN_VACXIN)
                          || ' '
                          || dsvt.THU_TU_MUI_TIEM, ', ') WITHIN GROUP (
                        ORDER BY v.TEN_VACXIN, dsvt.THU_TU_MUI_TIEM) AS MUI_TIEM,
                        LISTAGG (
                                       NVL2 (lst.VACXIN_ID, TO_CHAR (v.TEN_VACXIN), '')
                                    || ' '
                                    || NVL2 (lst.THU_TU_MUI_TIEM, lst.THU_TU_MUI_TIEM, ''),
                                    ', ')
                                 WITHIN GROUP (ORDER BY v.TEN_VACXIN, dsvt.THU_TU_MUI_TIEM)
                                    AS MUI_DA_TIEM_THAY_THE,         
                        LISTAGG (TO_CHAR (v.khang_nguyen), ',') WITHIN GROUP (
                        ORDER BY v.khang_nguyen) AS ListKhangNguyen
                        FROM
                          (SELECT DOI_TUONG_2_ID,    
                            MA_DOI_TUONG,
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
                            THOI_GIAN_TIEM ,
                            DA_MOI_TIEM,
                            DOI_TUONG_ID_DSDK, 
                            TRANG_THAI_TIEM_ID,
                            NGAY_HET_HAN,
                            NGAY_DU_DINH_TIEM, KHT_CO_SO_ID, DT_CO_SO_ID
                          FROM
                            (SELECT       
                              dt2.DOI_TUONG_2_ID, 
                              dt2.MA_DOI_TUONG,
                              dt2.THON_AP_DANG_KY_ID,
                              dt2.HO_TEN, 
                              dt2.HO_TEN_EN,
                              dt2.NGAY_SINH,
                              CASE
                                WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL
                                THEN dt2.DIA_CHI_DANG_KY
                                  || (
                                  CASE
                                    WHEN ta.TEN_THON_AP IS NOT NULL
                                    THEN ', '
                                      || ta.TEN_THON_AP
                                      || (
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
                                  END)
                                ELSE (
                                  CASE
                                    WHEN ta.TEN_THON_AP IS NOT NULL
                                    THEN ta.TEN_THON_AP
                                      || (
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
                              dt2.TEN_ME,
                              dt2.TEN_BO,
                              dt2.NGUOI_CHAM_SOC,
                              CASE
                                WHEN dt2.NGUOI_CHAM_SOC = 3
                                THEN dt2.TEN_NGUOI_BAO_HO
                                WHEN (dt2.NGUOI_CHAM_SOC = 1
                                OR dt2.NGUOI_CHAM_SOC    = 2)
                                THEN NVL2(dt2.TEN_BO, '('
                                  || :rBo
                                  || ') '
                                  || dt2.TEN_BO
                                  || NVL2(dt2.TEN_ME, ' / ('
                                  || :RMe1
                                  || ') '
                                  || dt2.TEN_ME,''), NVL2(dt2.TEN_ME, '('
                                  || :RMe2
                                  || ') '
                                  || dt2.TEN_ME, NULL))
                              END AS TEN_NGUOI_CHAM_SOC, 
                              CASE
                                WHEN dt2.NGUOI_CHAM_SOC = 1
                                THEN dt2.DIEN_THOAI_ME
                                WHEN dt2.NGUOI_CHAM_SOC = 2
                                THEN dt2.DIEN_THOAI_BO
                                WHEN dt2.NGUOI_CHAM_SOC = 3
                                THEN dt2.DIEN_THOAI_NGUOI_BAO_HO
                                ELSE dt2.SO_DIEN_THOAI
                              END AS SO_DIEN_THOAI,
                              khct.KE_HOACH_TIEM_CHI_TIET_ID,
                              dstt.THOI_GIAN_TIEM, 
                              dstt.DA_MOI_TIEM,
                              dvdk.DOI_TUONG_ID_DSDK,
                              dvdk.NGAY_HET_HAN,
                              NVL (dstt.TRANG_THAI, 0) AS TRANG_THAI_TIEM_ID,
                              (
                              CASE
                                WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                THEN dstt.NGAY_GIO_HEN_TIEM
                                ELSE khct.NGAY_DU_DINH_TIEM
                              END) NGAY_DU_DINH_TIEM,  kht.CO_SO_ID AS KHT_CO_SO_ID, dt2.CO_SO_ID as DT_CO_SO_ID
                            FROM KE_HOACH_TIEM kht
                            JOIN KE_HOACH_TIEM_CHI_TIET khct
                            ON kht.KE_HOACH_TIEM_ID = khct.KE_HOACH_TIEM_ID
                            JOIN DANH_SACH_TRE_TIEM dstt
                            ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                            JOIN DOI_TUONG_2 dt2
                            ON dstt.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID
                            LEFT JOIN
                              (SELECT DISTINCT DOI_TUONG_ID DOI_TUONG_ID_DSDK,
                                NGAY_HET_HAN
                              FROM dich_vu_dang_ky
                              WHERE IS_ACTIVE = 0
                              ) dvdk
                            ON dvdk.DOI_TUONG_ID_DSDK = dt2.DOI_TUONG_2_ID
                            LEFT JOIN THON_AP ta
                            ON dt2.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                            LEFT JOIN XA x
                            ON dt2.XA_DANG_KY_ID = x.XA_ID
                            LEFT JOIN HUYEN h
                            ON dt2.HUYEN_DANG_KY_ID = h.HUYEN_ID
                            LEFT JOIN TINH t
                            ON dt2.TINH_DANG_KY_ID              = t.TINH_ID
                            WHERE kht.LOAI_KE_HOACH             = :LOAI_KE_HOACH_TIEM
                            AND ( :NGAY_TIEM1                  <= 0
                            OR khct.THU_TU_NGAY_TIEM            = :NGAY_TIEM2)
                            AND kht.NGAY_BAT_DAU                = TRUNC (TO_DATE ( :DOT_TIEM, 'dd/MM/yyyy'))
                            AND ( :BUOI_TIEM1                  <= 0
                            OR dstt.THOI_GIAN_TIEM              = :BUOI_TIEM2)
                            AND khct.KE_HOACH_TIEM_ID           = :KE_HOACH_TIEM_ID
                            AND dt2.IS_ACTIVE                   = 0
                            AND kht.CO_SO_ID                    = :CO_SO_ID
                            AND kht.IS_ACTIVE                   = 0
                            AND khct.IS_ACTIVE                  = 0
                            AND dstt.IS_ACTIVE                  = 0
                            AND ( :TRANG_THAI_TIEM1             < 0
                            OR NVL2 (TRANG_THAI, TRANG_THAI, 0) = :TRANG_THAI_TIEM2)
                            )
                          ORDER BY HO_TEN
                          ) dsht
                        LEFT JOIN DANH_SACH_VACXIN_TIEM dsvt
                        ON dsht.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID
                        AND dsvt.IS_ACTIVE                = 0
                        LEFT JOIN VACXIN_2 v
                        ON dsvt.VACXIN_ID = v.VACXIN_ID
                        LEFT JOIN
                          (SELECT l.DOI_TUONG_ID,
                            l.VACXIN_ID,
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
                          WHERE l.IS_ACTIVE         = 0
                          AND l.TRANG_THAI_MUI_TIEM = 2
                          ) lst
                        ON ( dsvt.VACXIN_ID      = lst.VACXIN_ID
                        AND dsvt.THU_TU_MUI_TIEM = lst.THU_TU_MUI_TIEM
                        AND dsht.DOI_TUONG_2_ID  = lst.DOI_TUONG_ID)
                        WHERE 1=1 ";

            // Parameters are matched to the SQL by name. Each placeholder occurrence has its own
            // name, so one C# argument is bound once per place it appears, as the suffixed 1 and 2
            // pairs below show.
            var parameters = new DynamicParameters();
            // TEN_NGUOI_CHAM_SOC depends on NGUOI_CHAM_SOC. For 3 it is the guardian's name. For 1
            // or 2 it is built from both parents: with RBo "F", RMe "M", father X and mother Y it
            // reads "(F) X / (M) Y". With only a mother it reads "(M) Y", with neither it is null,
            // and any other NGUOI_CHAM_SOC value also gives null. SO_DIEN_THOAI uses the same
            // code: 1 takes the mother's phone, 2 the father's, 3 the guardian's, and anything
            // else the person's own number.
            parameters.Add("rBo", RBo);
            parameters.Add("RMe1", RMe); parameters.Add("RMe2", RMe);
            parameters.Add("rBoEn", RBoEn);
            parameters.Add("RMeEn1", RMeEn); parameters.Add("RMeEn2", RMeEn);
            // Compared with kht.LOAI_KE_HOACH, so only plans of this type are listed.
            parameters.Add("LOAI_KE_HOACH_TIEM", LOAI_KE_HOACH_TIEM);
            // A value of 0 or less turns the day filter off. For example, 2 keeps only detail rows
            // with THU_TU_NGAY_TIEM = 2, while 0 keeps every day of the plan.
            parameters.Add("NGAY_TIEM1", NGAY_TIEM); parameters.Add("NGAY_TIEM2", NGAY_TIEM); // NGAY_TIEM
            // Parsed by Oracle with the dd/MM/yyyy format and truncated to a day. It is then
            // compared for equality with kht.NGAY_BAT_DAU, so a start date that carries a time of
            // day does not match. Text not in that form makes the query fail when it runs.
            parameters.Add("DOT_TIEM", DOT_TIEM);
            // Same rule as the day filter: 0 or less keeps every session, and a positive value
            // must equal dstt.THOI_GIAN_TIEM.
            parameters.Add("BUOI_TIEM1", BUOI_TIEM); parameters.Add("BUOI_TIEM2", BUOI_TIEM); // BUOI_TIEM
            // The plan id filters the detail rows. Planned doses are joined on the detail id with
            // their IS_ACTIVE test inside the ON clause, so a person with no planned dose is still
            // listed. Their MUI_TIEM then holds only the joining space.
            parameters.Add("KE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);
            // This facility is the plan's. A person's own facility can differ from it, and the
            // hamlet condition below compares the two.
            parameters.Add("CO_SO_ID", CO_SO_ID);
            // The status filter turns off only below 0, because 0 is a real match value. A missing
            // status counts as 0, so 0 selects both. For example, -1 keeps all rows and 0 keeps
            // rows whose status is 0 or null.
            parameters.Add("TRANG_THAI_TIEM1", TRANG_THAI_TIEM); parameters.Add("TRANG_THAI_TIEM2", TRANG_THAI_TIEM);// TRANG_THAI_TIEM

            // The hamlet filter works as in the appointment list: -1 stands for "no registered
            // hamlet", and people whose own facility differs from the plan's always stay. Like
            // that list, dsVacxinIds is not applied.
            if (thonApIds != null && thonApIds.Length > 0)
            {
                // -1 is a marker rather than a hamlet id, so it is removed before the ids are
                // bound.
                var dsThonAp = thonApIds.Where(t => t != -1).ToArray();
                // When -1 was the only entry, no id list remains to test. '1=0' then gives an
                // always-false start that the OR terms below can still extend.
                string dieuKienThonAp = dsThonAp.Length > 0 ? "dsht.THON_AP_DANG_KY_ID IN :thonApIds" : "1=0";
                // The -1 marker adds people with no registered hamlet.
                if (thonApIds.Contains(-1))
                    dieuKienThonAp += " OR dsht.THON_AP_DANG_KY_ID IS NULL";
                // The outer parentheses keep the OR terms inside a single AND. For example, {7,
                // -1} appends "AND (dsht.THON_AP_DANG_KY_ID IN :thonApIds OR
                // dsht.THON_AP_DANG_KY_ID IS NULL OR dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID)" with
                // thonApIds bound to [7]. The test runs on the derived rows before grouping.
                lstQuery = lstQuery + " AND (" + dieuKienThonAp + " OR dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID) ";
                // Bound only when the IN test is in the text. Dapper expands the array into a
                // parenthesised list with one bind per id.
                if (dsThonAp.Length > 0)
                    parameters.Add("thonApIds", dsThonAp);
            }

            // Grouping on every dsht column except the two facility ids folds the dose rows into
            // the LISTAGG strings. MUI_TIEM lists each planned vaccine name with its dose number,
            // and ListKhangNguyen lists the vaccines' khang_nguyen values. MUI_DA_TIEM_THAY_THE
            // fills entries for planned doses matched by a history row with TRANG_THAI_MUI_TIEM =
            // 2 for the same person, vaccine and dose number. That history dose number comes from
            // SO_MUI_UV for a fixed list of vaccine ids, else from LICH_SU_DPT_VGB_HIB, else from
            // the history row. Any column added to the outer SELECT must be added here too.
            lstQuery = lstQuery + " GROUP BY dsht.DOI_TUONG_2_ID, " +
                          "dsht.MA_DOI_TUONG,"
                          + "dsht.THON_AP_DANG_KY_ID,"
                          + "dsht.HO_TEN, "
                          + "dsht.HO_TEN_EN,"
                          + "dsht.NGAY_SINH, "
                          + "dsht.DIA_CHI,"
                          + "dsht.TEN_BO,"
                          + "dsht.TEN_ME,"
                          + "dsht.NGUOI_CHAM_SOC,"
                          + "dsht.TEN_NGUOI_CHAM_SOC, "
                          + "dsht.SO_DIEN_THOAI,"
                          + "dsht.KE_HOACH_TIEM_CHI_TIET_ID,"
                          + "dsht.THOI_GIAN_TIEM, "
                          + "dsht.DA_MOI_TIEM,"
                          + "dsht.TRANG_THAI_TIEM_ID,"
                          + "dsht.DOI_TUONG_ID_DSDK,"
                          + "dsht.NGAY_HET_HAN,"
                          + "dsht.NGAY_DU_DINH_TIEM";

            // A single space is the no-sort value, so appending it still leaves a valid statement.
            String queryOrder = " ";

            // Them Order By
            switch (SORT_NAME)
            {
                // 0 sorts by HO_TEN_EN alone, with no second key.
                case 0:
                    // SORT_TYPE 0 means ascending, and any other value makes the first sort key
                    // descending. In cases 2 to 4 the HO_TEN_EN tie-breaker stays ascending either
                    // way.
                    if (SORT_TYPE == 0)
                    {
                        queryOrder = " ORDER BY  " + " dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        queryOrder = " ORDER BY  " + " dsht.HO_TEN_EN DESC";
                    }
                    break;
                // 1 sorts by MA_DOI_TUONG alone.
                case 1:
                    if (SORT_TYPE == 0)
                    {
                        queryOrder = " ORDER BY  " + "dsht.MA_DOI_TUONG ";
                    }
                    else
                    {
                        queryOrder = " ORDER BY  " + "dsht.MA_DOI_TUONG DESC";
                    }
                    break;
                // 2 sorts by birth date, then HO_TEN_EN among people born on the same date.
                case 2:
                    if (SORT_TYPE == 0)
                    {
                        queryOrder = " ORDER BY  " + "dsht.NGAY_SINH, dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        queryOrder = " ORDER BY  " + "dsht.NGAY_SINH  DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                // 3 sorts by TRANG_THAI_TIEM_ID, which is 0 when the status is missing, then by
                // HO_TEN_EN.
                case 3:
                    if (SORT_TYPE == 0)
                    {
                        queryOrder = " ORDER BY  " + "dsht.TRANG_THAI_TIEM_ID, dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        queryOrder = " ORDER BY  " + "dsht.TRANG_THAI_TIEM_ID DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                // 4 sorts by the composed address.
                case 4:
                    if (SORT_TYPE == 0)
                    {
                        // NLSSORT with the vietnamese linguistic sort compares DIA_CHI by that
                        // language's letter order rather than by raw character codes.
                        queryOrder = " ORDER BY  " + "NLSSORT(dsht.DIA_CHI, 'NLS_SORT=vietnamese'), dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        queryOrder = " ORDER BY  " + "NLSSORT(dsht.DIA_CHI, 'NLS_SORT=vietnamese') DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                // Any other SORT_NAME adds no ORDER BY. The middle select's ORDER BY HO_TEN does
                // not fix the order of the grouped rows, so their order is then whatever Oracle
                // returns.
                default:
                    break;
            }

            // Appended after GROUP BY because ORDER BY has to end the statement.
            lstQuery = lstQuery + queryOrder;
            // Subscription data comes from a LEFT JOIN on distinct active rows, and NGAY_HET_HAN
            // and DOI_TUONG_ID_DSDK are grouping columns. So a person with two different expiry
            // dates yields two rows, and one with none yields a row where both are null. The text
            // and parameters go to the inherited Query helper, and the rows are returned as a
            // list.
            return Query<DanhSachThongTinTreHenTiemBO>(lstQuery, parameters).ToList();
        }

    }
}

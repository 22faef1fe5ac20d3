/*
 * Lists the people booked into one vaccination plan, one row per person per plan detail, by
 * building a single Oracle query string and passing it with its bind values to the class's Query
 * method. The method first fixes the query text and binds every placeholder. It then appends a
 * fixed GROUP BY and, depending on SORT_NAME and SORT_TYPE, one ORDER BY clause chosen from a
 * switch. Plan type, start date, facility and plan id always filter the rows, while day, session
 * and status can each be switched off with a sentinel value. Nothing is kept between calls: each
 * call builds its own SQL text and parameter set.
 */
using Business;
using Business.Business;
using Dapper;
using Business.CommonBusiness;
using Model;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;


namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {

        /// <summary>
        /// Several per-person fields are computed in SQL. When DIA_CHI_DANG_KY is set, each of the
        /// THON_AP, XA, HUYEN and TINH names that is not null is appended after ', '. For example,
        /// registered address '12 A', no THON_AP, XA 'X', no HUYEN and TINH 'T' give '12 A, X, T'.
        /// SO_DIEN_THOAI follows NGUOI_CHAM_SOC: 1 takes DIEN_THOAI_ME, 2 takes DIEN_THOAI_BO, 3
        /// takes DIEN_THOAI_NGUOI_BAO_HO, and any other value takes the person's own SO_DIEN_THOAI.
        /// NGAY_DU_DINH_TIEM is NGAY_GIO_HEN_TIEM from DANH_SACH_TRE_TIEM when that is set, and
        /// otherwise the plan detail's NGAY_DU_DINH_TIEM.
        /// </summary>
        public List<DanhSachThongTinTreHenTiemBO> CovidGetDanhSachDoiTuongInGiayMoiKeHoachTiem(
            decimal KE_HOACH_TIEM_ID,
            int CO_SO_ID,
            short NGAY_TIEM,
            short BUOI_TIEM,
            short TRANG_THAI_TIEM,
            short LOAI_KE_HOACH_TIEM,
            string DOT_TIEM,
            string RBo,
            string RMe,
            string RBoEn,
            string RMeEn,
            int SORT_NAME, int SORT_TYPE)
        {
            // MUI_TIEM lists each active vaccine of the plan detail as name plus dose number,
            // ordered by name and then dose, so vaccine A dose 1 and vaccine B dose 2 give 'A 1, B
            // 2'. ListKhangNguyen joins the vaccines' khang_nguyen values with a bare comma and no
            // space. MUI_DA_TIEM_THAY_THE fills an entry only where LICH_SU_TIEM_2 has a row with
            // IS_ACTIVE = 0 and TRANG_THAI_MUI_TIEM = 2 for the same person, vaccine and dose. For
            // the vaccine ids listed in that subquery, the dose number is read from SO_MUI_UV
            // instead of THU_TU_MUI_TIEM.
            string sql = string.Empty;
            // DOI_TUONG_ID_DSDK in each row holds the person's id when at least one
            // dich_vu_dang_ky row with IS_ACTIVE = 0 names them, and is null otherwise. The
            // DISTINCT in that subquery stops a person with several such rows from being repeated.
            // The vaccine joins are LEFT JOINs, so a plan detail without vaccine rows still
            // returns its person. In that case MUI_TIEM holds a single space, because Oracle's
            // concatenation treats null as empty and ' ' is still added.
            List<DanhSachThongTinTreHenTiemBO> response = new List<DanhSachThongTinTreHenTiemBO>();
            // The SQL has three layers: the innermost query filters the plan's active detail rows
            // and builds DIA_CHI, TEN_NGUOI_CHAM_SOC and SO_DIEN_THOAI per person; the middle one
            // exposes those columns as dsht; the outer one joins the vaccine rows and folds them
            // with LISTAGG, one output row per person per plan detail. The ORDER BY HO_TEN inside
            // dsht does not survive the outer join and GROUP BY, so row order comes only from the
            // sort clause added afterwards.
            sql = @"SELECT dsht.DOI_TUONG_2_ID,    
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
                            JOIN DOI_TUONG_2_COVID dt2
                            ON dstt.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID
                            LEFT JOIN
                              (SELECT DISTINCT DOI_TUONG_ID DOI_TUONG_ID_DSDK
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
                          (SELECT DOI_TUONG_ID,
                            VACXIN_ID,
                            (
                            CASE
                              WHEN VACXIN_ID IN (40,255,12,210,237,238,239,240,241,246,308,328,356)
                              THEN SO_MUI_UV
                              ELSE THU_TU_MUI_TIEM
                            END) AS THU_TU_MUI_TIEM
                          FROM LICH_SU_TIEM_2
                          WHERE IS_ACTIVE         = 0
                          AND TRANG_THAI_MUI_TIEM = 2
                          ) lst
                        ON ( dsvt.VACXIN_ID      = lst.VACXIN_ID
                        AND dsvt.THU_TU_MUI_TIEM = lst.THU_TU_MUI_TIEM
                        AND dsht.DOI_TUONG_2_ID  = lst.DOI_TUONG_ID)
                        WHERE 1=1 ";
            // Each placeholder that appears twice in the SQL gets its own name and value
            // (NGAY_TIEM1/2, BUOI_TIEM1/2, TRANG_THAI_TIEM1/2, RMe1/2), so every occurrence is
            // bound separately. Renaming one in the SQL means renaming it here too, or the query
            // fails with a missing bind.
            var parameter = new DynamicParameters();
            // rBo, RMe1 and RMe2 are the labels placed in front of the father's and mother's
            // names. With NGUOI_CHAM_SOC 1 or 2 and both names present, the text is "(rBo) father
            // / (RMe1) mother"; with only the mother, it is "(RMe2) mother"; with neither, it is
            // null. For NGUOI_CHAM_SOC 3 the guardian name is used, and for any other value the
            // column is null.
            parameter.Add(":rBo", RBo);
            // The mother's label is bound twice because it appears in two NVL2 branches. One is
            // used after the father's name, and the other when only the mother's name exists. Both
            // must receive the same value, or the two layouts would label the mother differently.
            parameter.Add(":RMe1", RMe);
            parameter.Add(":RMe2", RMe);
            // rBoEn, RMeEn1 and RMeEn2 have no placeholder in the SQL text; they are added to the
            // parameter set but never referenced by the query.
            parameter.Add(":rBoEn", RBoEn);
            parameter.Add(":RMeEn1", RMeEn);
            parameter.Add(":RMeEn2", RMeEn);
            // LOAI_KE_HOACH_TIEM has no value that switches it off. It is compared for equality
            // with kht.LOAI_KE_HOACH, so a plan of another type gives an empty list even when
            // KE_HOACH_TIEM_ID matches.
            parameter.Add(":LOAI_KE_HOACH_TIEM", LOAI_KE_HOACH_TIEM);
            // A value of zero or below for NGAY_TIEM turns off the filter on THU_TU_NGAY_TIEM, and
            // the same holds for BUOI_TIEM and THOI_GIAN_TIEM. For example, NGAY_TIEM = 0 returns
            // every day of the plan, while NGAY_TIEM = 2 returns only day 2.
            parameter.Add(":NGAY_TIEM1", NGAY_TIEM);
            // THU_TU_NGAY_TIEM is compared with NGAY_TIEM by exact equality. A positive day number
            // that no plan detail carries therefore gives an empty list rather than an error.
            parameter.Add(":NGAY_TIEM2", NGAY_TIEM);
            // DOT_TIEM must be text in dd/MM/yyyy form, because Oracle parses it with TO_DATE and
            // compares the result to kht.NGAY_BAT_DAU. A string in another format makes Oracle
            // raise a conversion error, and a date that does not match the plan's start date
            // returns no rows.
            parameter.Add(":DOT_TIEM", DOT_TIEM);
            // BUOI_TIEM is compared with dstt.THOI_GIAN_TIEM, the same column returned as
            // THOI_GIAN_TIEM. With a positive BUOI_TIEM, every returned row carries that value.
            // With -1 or 0, rows from every session are returned and THOI_GIAN_TIEM tells them
            // apart.
            parameter.Add(":BUOI_TIEM1", BUOI_TIEM);
            parameter.Add(":BUOI_TIEM2", BUOI_TIEM);
            // The plan is pinned by four conditions at once: this id, LOAI_KE_HOACH, NGAY_BAT_DAU
            // from DOT_TIEM, and CO_SO_ID below. If any of them disagrees with the stored plan
            // row, the query returns nothing rather than failing. An empty list can therefore mean
            // a wrong date, type or facility, as well as an empty plan. Rows of KE_HOACH_TIEM,
            // KE_HOACH_TIEM_CHI_TIET, DANH_SACH_TRE_TIEM and DOI_TUONG_2_COVID are kept only when
            // IS_ACTIVE = 0.
            parameter.Add(":KE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);
            // CO_SO_ID is checked against the plan's facility, not the person's. dt2.CO_SO_ID is
            // selected as DT_CO_SO_ID inside dsht, but the outer SELECT does not return it. People
            // registered at another facility are therefore listed whenever they are booked into
            // this plan.
            parameter.Add(":CO_SO_ID", CO_SO_ID);

            // TRANG_THAI_TIEM has a different threshold from the other filters: only a negative
            // value disables it, because 0 is itself a real status. A missing dstt.TRANG_THAI is
            // treated as 0, so passing 0 selects both rows with status 0 and rows with no status.
            parameter.Add(":TRANG_THAI_TIEM1", TRANG_THAI_TIEM);
            // Traced through the condition: TRANG_THAI_TIEM = -1 keeps every status.
            // TRANG_THAI_TIEM = 2 keeps only rows whose stored status is 2, and never rows with no
            // status.
            parameter.Add(":TRANG_THAI_TIEM2", TRANG_THAI_TIEM);

            // The GROUP BY lists every dsht column so that the three LISTAGG aggregates collapse
            // each person's vaccine rows into one line. A column added to the SELECT has to be
            // added here as well, or Oracle rejects the query as not a GROUP BY expression.
            sql += @" GROUP BY dsht.DOI_TUONG_2_ID, 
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
                          dsht.THOI_GIAN_TIEM, 
                          dsht.DA_MOI_TIEM,
                          dsht.TRANG_THAI_TIEM_ID,
                          dsht.DOI_TUONG_ID_DSDK,   
                          dsht.NGAY_DU_DINH_TIEM";
            // With an unknown SORT_NAME, the command stays a single space and no ORDER BY is
            // added, so rows come back in whatever order Oracle returns them. Any SORT_TYPE other
            // than ASC is treated as descending.
            string sortCommand = " ";
            // Only fixed text taken from this switch is appended to the SQL; SORT_NAME and
            // SORT_TYPE are never concatenated into it directly.
            switch ((SortNameCommand)SORT_NAME)
            {
                // Sorting by name uses HO_TEN_EN, not HO_TEN, presumably an unaccented spelling,
                // so ordering does not depend on how accented characters collate.
                case SortNameCommand.TEN_TRE:
                    // Each ORDER BY text names only dsht columns, or expressions on them, that
                    // appear in the GROUP BY list above, which Oracle needs after grouping. A new
                    // sort option built on any other column would make the query fail.
                    if (SORT_TYPE == (int)SortTypeCommand.ASC)
                    {
                        // HO_TEN_EN is the only key for this option, so rows with the same
                        // HO_TEN_EN value come back in no fixed order relative to each other.
                        sortCommand = " ORDER BY   dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        sortCommand = " ORDER BY   dsht.HO_TEN_EN DESC";
                    }
                    break;
                // Like TEN_TRE, this option adds no second key. A person booked on two plan
                // details shares one MA_DOI_TUONG across both rows, so the relative order of those
                // two rows is not fixed.
                case SortNameCommand.MA_DOI_TUONG:
                    if (SORT_TYPE == (int)SortTypeCommand.ASC)
                    {
                        sortCommand = " ORDER BY  dsht.MA_DOI_TUONG ";
                    }
                    else
                    {
                        sortCommand = " ORDER BY   dsht.MA_DOI_TUONG DESC";
                    }
                    break;
                // NAM_SINH sorts on the whole NGAY_SINH value, with day and month included, not on
                // the year alone. Two people born in the same year are therefore still ordered by
                // full date before name.
                case SortNameCommand.NAM_SINH:
                    if (SORT_TYPE == (int)SortTypeCommand.ASC)
                    {
                        // HO_TEN_EN is a tie-breaker that is always ascending, even when the main
                        // key is descending, so people with the same birth date, status or address
                        // stay in name order.
                        sortCommand = " ORDER BY  dsht.NGAY_SINH, dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        sortCommand = " ORDER BY   dsht.NGAY_SINH  DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                // TRANG_THAI_TIEM_ID is the status with null replaced by 0. Rows that never
                // received a status sort together with status 0, rather than at the end as nulls
                // would.
                case SortNameCommand.TRANG_THAI:
                    if (SORT_TYPE == (int)SortTypeCommand.ASC)
                    {
                        sortCommand = " ORDER BY  dsht.TRANG_THAI_TIEM_ID, dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        sortCommand = " ORDER BY   dsht.TRANG_THAI_TIEM_ID DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                case SortNameCommand.DIA_CHI:
                    if (SORT_TYPE == (int)SortTypeCommand.ASC)
                    {
                        // NLSSORT with vietnamese compares the addresses under Vietnamese
                        // collation rather than by raw byte value. A null DIA_CHI sorts last in
                        // ascending order and first in descending order, which is Oracle's
                        // default.
                        sortCommand = " ORDER BY  NLSSORT(dsht.DIA_CHI, 'NLS_SORT=vietnamese'), dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        // NLSSORT produces a binary sort key for the Vietnamese collation, so DESC
                        // reverses the Vietnamese order itself and not the raw character order.
                        sortCommand = " ORDER BY   NLSSORT(dsht.DIA_CHI, 'NLS_SORT=vietnamese') DESC, dsht.HO_TEN_EN ";
                    }
                    break;
            }
            // The sort text is appended after the GROUP BY because Oracle requires ORDER BY to
            // follow it. Every option starts with a space, so it cannot run into the last grouped
            // column name, NGAY_DU_DINH_TIEM.
            sql += sortCommand;
            // Dapper maps columns to BO properties by name, so the column aliases in the SELECT,
            // such as MUI_TIEM, MUI_DA_TIEM_THAY_THE and ListKhangNguyen, must match the property
            // names. When the plan has no matching rows, the result is an empty list, not null.
            response = this.Query<DanhSachThongTinTreHenTiemBO>(sql, parameter).ToList();

            // KE_HOACH_TIEM_CHI_TIET_ID is part of the grouping, so a person booked on two plan
            // details of the same plan comes back as two elements, each with that detail's own
            // vaccine lists.
            return response;
        }
    }
}

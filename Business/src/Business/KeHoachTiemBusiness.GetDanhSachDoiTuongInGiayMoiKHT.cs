/*
 * Reads the subjects listed under one KE_HOACH_TIEM plan, with their contact and vaccine details,
 * by building a single Oracle SQL statement, binding its filters through Dapper DynamicParameters
 * and running it through the base class's Query. The statement is assembled in a fixed order.
 * First comes the SELECT with its WHERE, then a GROUP BY that folds the per-vaccine join rows back
 * into one row per subject and plan detail, then an ORDER BY chosen from SORT_NAME and SORT_TYPE.
 * The SQL itself composes the display text returned to the caller, such as the joined address, the
 * caregiver label and the vaccine lists.
 */
using Business.CommonBusiness;
using Dapper;
using Model;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<Model.TCMR.KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns one row per DOI_TUONG_2 subject and KE_HOACH_TIEM_CHI_TIET_ID that belongs to
        /// the given KE_HOACH_TIEM_ID, CO_SO_ID, LOAI_KE_HOACH_TIEM and DOT_TIEM start date.
        /// NGAY_TIEM, BUOI_TIEM and TRANG_THAI_TIEM narrow the result further unless they are given
        /// their off values. RBo and RMe are the labels written into TEN_NGUOI_CHAM_SOC. SORT_NAME
        /// picks the sort key and SORT_TYPE its direction. When no row matches, the list comes back
        /// empty.
        /// </summary>
        public List<DanhSachThongTinTreHenTiemBO> GetDanhSachDoiTuongInGiayMoiKeHoachTiem(decimal KE_HOACH_TIEM_ID, int CO_SO_ID, short NGAY_TIEM, short BUOI_TIEM, short TRANG_THAI_TIEM, short LOAI_KE_HOACH_TIEM, string DOT_TIEM, string RBo, string RMe, string RBoEn, string RMeEn, int SORT_NAME, int SORT_TYPE)
        {

            // The statement is built from three appended pieces that must keep this order: the
            // SELECT ending in WHERE 1=1, then the GROUP BY, then the optional ORDER BY. Putting
            // the sort before the grouping would make the SQL invalid for Oracle.
            string strQuery = string.Empty;
            List<DanhSachThongTinTreHenTiemBO> lstThongTinTreDen = new List<DanhSachThongTinTreHenTiemBO>();

            // The inner subquery dsht yields one row per DANH_SACH_TRE_TIEM entry, joined to its
            // KE_HOACH_TIEM_CHI_TIET, KE_HOACH_TIEM and DOI_TUONG_2 rows, all of which must have
            // IS_ACTIVE = 0. THON_AP, XA, HUYEN, TINH and the DISTINCT IS_ACTIVE = 0 DOI_TUONG_ID
            // values of dich_vu_dang_ky are left-joined. A missing match therefore leaves a null
            // column instead of dropping the subject, and DISTINCT stops several registrations
            // from multiplying the row. The outer query then left-joins each IS_ACTIVE = 0
            // DANH_SACH_VACXIN_TIEM entry of the plan detail, its VACXIN_2 row and any matching
            // LICH_SU_TIEM_2 history. WHERE 1=1 filters nothing.
            strQuery = @"SELECT dsht.DOI_TUONG_2_ID,    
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
                            JOIN DOI_TUONG_2 dt2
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

            // Each :name in the SQL is bound here by name. Placeholders the SQL uses twice (RMe,
            // NGAY_TIEM, BUOI_TIEM, TRANG_THAI_TIEM) get two distinct names carrying the same
            // value, so renaming a placeholder in the query means renaming its Add call as well.
            var param = new DynamicParameters();
            // Labels for TEN_NGUOI_CHAM_SOC, used only when NGUOI_CHAM_SOC is 1 or 2. With RBo =
            // "Bo", RMe = "Me", TEN_BO = "X" and TEN_ME = "Y" the column reads "(Bo) X / (Me) Y".
            // With only TEN_BO it is "(Bo) X", with only TEN_ME it is "(Me) Y", and with neither
            // it is null. NGUOI_CHAM_SOC = 3 gives TEN_NGUOI_BAO_HO, and any other value gives
            // null.
            param.Add("rBo", RBo);
            // RMe fills two placeholders. RMe1 follows the father's part when TEN_BO is present,
            // and RMe2 is used when TEN_BO is null and the mother's part stands alone.
            param.Add("RMe1", RMe);
            param.Add("RMe2", RMe);
            param.Add("rBoEn", RBoEn);
            param.Add("RMeEn1", RMeEn);
            param.Add("RMeEn2", RMeEn);
            // Only KE_HOACH_TIEM rows whose LOAI_KE_HOACH equals this value are read.
            param.Add("LOAI_KE_HOACH_TIEM", LOAI_KE_HOACH_TIEM);
            // A NGAY_TIEM of 0 or less turns the day filter off. A positive value keeps only plan
            // details whose THU_TU_NGAY_TIEM equals it, so NGAY_TIEM = 2 keeps rows with
            // THU_TU_NGAY_TIEM = 2, while NGAY_TIEM = 0 keeps every day.
            param.Add("NGAY_TIEM1", NGAY_TIEM);
            param.Add("NGAY_TIEM2", NGAY_TIEM);
            // DOT_TIEM must be text in dd/MM/yyyy form, and Oracle's TO_DATE raises an error for
            // text it cannot parse. The parsed day, truncated to midnight, must equal
            // KE_HOACH_TIEM.NGAY_BAT_DAU exactly, so a start date stored with any other time of
            // day never matches.
            param.Add("DOT_TIEM", DOT_TIEM);
            // BUOI_TIEM follows the same rule as NGAY_TIEM: 0 or less keeps every THOI_GIAN_TIEM,
            // and a positive value keeps only list rows whose THOI_GIAN_TIEM equals it.
            param.Add("BUOI_TIEM1", BUOI_TIEM);
            param.Add("BUOI_TIEM2", BUOI_TIEM);
            // KE_HOACH_TIEM_ID is checked on the plan detail and CO_SO_ID on the plan itself. A
            // plan id that belongs to another CO_SO_ID therefore returns an empty list.
            param.Add("KE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);
            param.Add("CO_SO_ID", CO_SO_ID);
            // Unlike the day and THOI_GIAN_TIEM filters, only a negative TRANG_THAI_TIEM turns the
            // status filter off, because 0 is a real value. A null TRANG_THAI counts as 0, so
            // TRANG_THAI_TIEM = 0 keeps rows with status 0 or no status, and -1 keeps all rows.
            // The returned TRANG_THAI_TIEM_ID uses the same null-to-0 rule.
            param.Add("TRANG_THAI_TIEM1", TRANG_THAI_TIEM);
            param.Add("TRANG_THAI_TIEM2", TRANG_THAI_TIEM);
            // Every non-aggregated column of the SELECT is listed here, and Oracle rejects the
            // statement if a selected dsht column is added without also being added to this list.
            // Grouping folds the per-entry join rows of one subject and plan detail into one row,
            // and LISTAGG gathers them. MUI_TIEM joins "TEN_VACXIN THU_TU_MUI_TIEM" pairs with ",
            // ", ordered by vaccine name then number, so vaccine A number 1 and vaccine B number 2
            // give "A 1, B 2". ListKhangNguyen joins the khang_nguyen values with ",". A subject
            // in two plan details yields two rows.
            strQuery += @" GROUP BY dsht.DOI_TUONG_2_ID, 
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

            // Stays a single space when SORT_NAME is outside 0 to 4, which leaves the statement
            // without an ORDER BY. The ORDER BY HO_TEN inside dsht does not carry through the
            // outer joins and grouping, so the row order is then left to Oracle.
            var Sort = " ";

            // SORT_NAME 0 sorts by HO_TEN_EN, 1 by MA_DOI_TUONG, 2 by NGAY_SINH, 3 by
            // TRANG_THAI_TIEM_ID and 4 by DIA_CHI. SORT_TYPE 0 sorts ascending and any other value
            // descending. In cases 2 to 4 only the main key is reversed, and ties still fall back
            // to HO_TEN_EN ascending.
            switch (SORT_NAME)
            {
                case 0:
                    if (SORT_TYPE == 0)
                    {
                        Sort = " ORDER BY   dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        Sort = " ORDER BY   dsht.HO_TEN_EN DESC";
                    }
                    break;
                case 1:
                    if (SORT_TYPE == 0)
                    {
                        Sort = " ORDER BY  dsht.MA_DOI_TUONG ";
                    }
                    else
                    {
                        Sort = " ORDER BY   dsht.MA_DOI_TUONG DESC";
                    }
                    break;
                case 2:
                    if (SORT_TYPE == 0)
                    {
                        Sort = " ORDER BY  dsht.NGAY_SINH, dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        Sort = " ORDER BY   dsht.NGAY_SINH  DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                // TRANG_THAI_TIEM_ID has already been turned from null into 0 in the query, so
                // subjects without a status sort together with those of status 0.
                case 3:
                    if (SORT_TYPE == 0)
                    {
                        Sort = " ORDER BY  dsht.TRANG_THAI_TIEM_ID, dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        Sort = " ORDER BY   dsht.TRANG_THAI_TIEM_ID DESC, dsht.HO_TEN_EN ";
                    }
                    break;
                case 4:
                    if (SORT_TYPE == 0)
                    {
                        // NLSSORT with NLS_SORT=vietnamese orders the address by Vietnamese
                        // linguistic rules instead of by raw character codes. DIA_CHI is built in
                        // the query from DIA_CHI_DANG_KY, TEN_THON_AP, TENXA, TENHUYEN and
                        // TENTINH, skipping the null parts and joining the rest with ", ". For
                        // example, "12 Road" with THON_AP "A", XA "B", no HUYEN and TINH "D"
                        // becomes "12 Road, A, B, D". If all five parts are null, the address is
                        // null.
                        Sort = " ORDER BY  NLSSORT(dsht.DIA_CHI, 'NLS_SORT=vietnamese'), dsht.HO_TEN_EN ";
                    }
                    else
                    {
                        Sort = " ORDER BY   NLSSORT(dsht.DIA_CHI, 'NLS_SORT=vietnamese') DESC, dsht.HO_TEN_EN ";
                    }
                    break;
            }
            // The sort clause comes last, after the GROUP BY. Every column it names is in the
            // GROUP BY, which Oracle requires when ordering a grouped query.
            strQuery += Sort;

            // Runs the text command with the bound parameters through the base class's Query, and
            // ToList materializes the rows as DanhSachThongTinTreHenTiemBO, matched by column
            // alias. In MUI_DA_TIEM_THAY_THE, an entry gets the vaccine name and history number
            // only when a LICH_SU_TIEM_2 row with IS_ACTIVE = 0 and TRANG_THAI_MUI_TIEM = 2
            // matches the same subject, VACXIN_ID and THU_TU_MUI_TIEM. For the VACXIN_ID values in
            // the query's fixed list, that number comes from SO_MUI_UV. An entry with no match
            // adds only its space, and an entry matched by two history rows appears twice in every
            // list.
            var result = Query<DanhSachThongTinTreHenTiemBO>(strQuery, param, null, true, null, System.Data.CommandType.Text).ToList();
            // Each row's SO_DIEN_THOAI follows NGUOI_CHAM_SOC: 1 gives DIEN_THOAI_ME, 2 gives
            // DIEN_THOAI_BO, 3 gives DIEN_THOAI_NGUOI_BAO_HO, and any other value gives the
            // subject's own SO_DIEN_THOAI. NGAY_DU_DINH_TIEM is the list row's NGAY_GIO_HEN_TIEM
            // when set, otherwise the plan detail's NGAY_DU_DINH_TIEM.
            return result;
        }
    }
}

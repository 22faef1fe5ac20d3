/*
 * Builds and runs one Oracle query that lists the DOI_TUONG_2 subjects linked to a single
 * KE_HOACH_TIEM plan through DANH_SACH_TRE_TIEM. Each result row carries a joined address, a
 * labelled caregiver name, a chosen phone number, an effective appointment date and
 * comma-separated lists of the planned VACXIN_2 doses and their matching history. The SQL text is
 * assembled in a fixed order: the SELECT ending in WHERE 1=1, then an optional THON_AP clause
 * picked from thonApIds, then the GROUP BY tail. Every filter value is passed as a Dapper bind
 * parameter; only the THON_AP clause changes the text itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Model;
using Model.TCMR;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns the rows for plan KE_HOACH_TIEM_ID under CO_SO_ID. NGAY_TIEM and BUOI_TIEM
        /// switch off their filters at zero or below, and TRANG_THAI_TIEM does so below zero.
        /// DOT_TIEM must name the plan's NGAY_BAT_DAU as a dd/MM/yyyy string. RBo, RMe and their En
        /// forms are label texts placed before the parent names. thonApIds narrows rows by
        /// THON_AP_DANG_KY_ID, where -1 stands for rows with no THON_AP. A null or empty thonApIds
        /// applies no such filter.
        /// </summary>
        public List<CommonBusiness.DanhSachThongTinTreHenTiemBO> GetDanhSachTreHenTiem(decimal KE_HOACH_TIEM_ID, int CO_SO_ID, short NGAY_TIEM, short BUOI_TIEM, short TRANG_THAI_TIEM, short LOAI_KE_HOACH_TIEM, string DOT_TIEM, string RBo, string RMe, string RBoEn, string RMeEn, List<int> dsVacxinIds, int[] thonApIds)
        {
            // The final command text is sql, then countSql, then sqlEnd. This order matters
            // because the THON_AP condition has to continue the WHERE clause that sql ends with
            // and has to come before GROUP BY.
            var sql = string.Empty;
            // countSql holds only the optional THON_AP condition. It stays empty when thonApIds is
            // null or empty, so appending it then leaves the query unchanged.
            var countSql = string.Empty;
            // The inner derived table dsht keeps one row for each matching DANH_SACH_TRE_TIEM
            // entry and its DOI_TUONG_2 and precomputes the display fields. DT_CO_SO_ID and
            // KHT_CO_SO_ID are kept there for the THON_AP clause. DIA_CHI starts from
            // DIA_CHI_DANG_KY, TEN_THON_AP or TENXA and adds each later non-NULL part after ', ',
            // so '12 A', 'T', NULL, 'H', NULL gives '12 A, T, H'. SO_DIEN_THOAI takes
            // DIEN_THOAI_ME for NGUOI_CHAM_SOC 1, DIEN_THOAI_BO for 2, DIEN_THOAI_NGUOI_BAO_HO for
            // 3, and otherwise dt2.SO_DIEN_THOAI. NGAY_DU_DINH_TIEM prefers dstt.NGAY_GIO_HEN_TIEM
            // over khct.NGAY_DU_DINH_TIEM.
            sql = @"SELECT dsht.DOI_TUONG_2_ID,
                              dsht.XA_DANG_KY_ID,
                              dsht.THON_AP_DANG_KY_ID,
                              dsht.MA_DOI_TUONG,
                              dsht.HO_TEN,
                              dsht.HO_TEN_EN,
                              dsht.NGAY_SINH,
                              dsht.GIOI_TINH,
                              dsht.DIA_CHI,
                              dsht.TEN_BO,
                              dsht.TEN_ME,
                              dsht.NGUOI_CHAM_SOC,
                              dsht.TEN_NGUOI_CHAM_SOC,
                              dsht.TEN_NGUOI_CHAM_SOC_EN,
                              dsht.SO_DIEN_THOAI,
                              dsht.KE_HOACH_TIEM_CHI_TIET_ID,
                              dsht.THOI_GIAN_TIEM,
                              dsht.LOAI_DOI_TUONG,
                              dsht.DA_MOI_TIEM,
                              dsht.DONE,
                              dsht.KE_HOACH_TIEM_ID,
                              dsht.TRANG_THAI_TIEM_ID,
                              dsht.BUOI_TIEM,
                              dsht.ListMuiTiemExport,
                              dsht.NGAY_DU_DINH_TIEM,
                                 LISTAGG (TO_CHAR (v.TEN_VACXIN) || ' ' || dsvt.THU_TU_MUI_TIEM, ', ')
                                    WITHIN GROUP (ORDER BY v.TEN_VACXIN, dsvt.THU_TU_MUI_TIEM)
                                    AS MUI_TIEM,
                                 LISTAGG (TO_CHAR (v.TEN_VACXIN), ', ')
                                    WITHIN GROUP (ORDER BY v.TEN_VACXIN, dsvt.THU_TU_MUI_TIEM)
                                    AS DS_VACXIN,
                                 LISTAGG (
                                       NVL2 (lst.VACXIN_ID, TO_CHAR (v.TEN_VACXIN), '')
                                    || ' '
                                    || NVL2 (lst.THU_TU_MUI_TIEM, lst.THU_TU_MUI_TIEM, ''),
                                    ', ')
                                 WITHIN GROUP (ORDER BY v.TEN_VACXIN, dsvt.THU_TU_MUI_TIEM)
                                    AS MUI_DA_TIEM_THAY_THE,
                                 LISTAGG (TO_CHAR (v.khang_nguyen), ',')
                                    WITHIN GROUP (ORDER BY v.khang_nguyen)
                                    AS ListKhangNguyen
                            FROM (  SELECT DOI_TUONG_2_ID,
                                           XA_DANG_KY_ID,
                                           THON_AP_DANG_KY_ID,
                                           MA_DOI_TUONG,
                                           HO_TEN,
                                           HO_TEN_EN,
                                           NGAY_SINH,
                                           GIOI_TINH,
                                           DIA_CHI,
                                           TEN_BO, TEN_ME,NGUOI_CHAM_SOC,
                                           TEN_NGUOI_CHAM_SOC,
                                           TEN_NGUOI_CHAM_SOC_EN,
                                           SO_DIEN_THOAI,
                                           KE_HOACH_TIEM_CHI_TIET_ID,
                                           THOI_GIAN_TIEM,
                                           LOAI_DOI_TUONG,
                                           DA_MOI_TIEM, 
                                           DONE,
                                           KE_HOACH_TIEM_ID,
                                           TRANG_THAI_TIEM_ID,
                                           BUOI_TIEM,
                                           ListMuiTiemExport,
                                           NGAY_DU_DINH_TIEM,  DT_CO_SO_ID, KHT_CO_SO_ID
                                      FROM (SELECT /*+ index(khct KE_HOACH_TIEM_FK) */
                                                  dt2.DOI_TUONG_2_ID,
                                                   dt2.XA_DANG_KY_ID,
                                                   dt2.THON_AP_DANG_KY_ID,
                                                   dt2.MA_DOI_TUONG,
                                                   dt2.HO_TEN,
                                                   dt2.HO_TEN_EN,
                                                   dt2.NGAY_SINH,
                                                   dt2.GIOI_TINH,
                                                   CASE
                                                      WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL
                                                      THEN
                                                            dt2.DIA_CHI_DANG_KY
                                                         || (CASE
                                                                WHEN ta.TEN_THON_AP IS NOT NULL
                                                                THEN
                                                                      ', '
                                                                   || ta.TEN_THON_AP
                                                                   || (CASE
                                                                          WHEN x.TENXA IS NOT NULL
                                                                          THEN
                                                                                ', '
                                                                             || x.TENXA
                                                                             || (CASE
                                                                                    WHEN h.TENHUYEN
                                                                                            IS NOT NULL
                                                                                    THEN
                                                                                          ', '
                                                                                       || h.TENHUYEN
                                                                                       || (CASE
                                                                                              WHEN t.TENTINH
                                                                                                      IS NOT NULL
                                                                                              THEN
                                                                                                    ', '
                                                                                                 || t.TENTINH
                                                                                              ELSE
                                                                                                 NULL
                                                                                           END)
                                                                                    ELSE
                                                                                       (CASE
                                                                                           WHEN t.TENTINH
                                                                                                   IS NOT NULL
                                                                                           THEN
                                                                                                 ', '
                                                                                              || t.TENTINH
                                                                                           ELSE
                                                                                              NULL
                                                                                        END)
                                                                                 END)
                                                                          ELSE
                                                                             (CASE
                                                                                 WHEN h.TENHUYEN
                                                                                         IS NOT NULL
                                                                                 THEN
                                                                                       ', '
                                                                                    || h.TENHUYEN
                                                                                    || (CASE
                                                                                           WHEN t.TENTINH
                                                                                                   IS NOT NULL
                                                                                           THEN
                                                                                                 ', '
                                                                                              || t.TENTINH
                                                                                           ELSE
                                                                                              (CASE
                                                                                                  WHEN t.TENTINH
                                                                                                          IS NOT NULL
                                                                                                  THEN
                                                                                                        ', '
                                                                                                     || t.TENTINH
                                                                                                  ELSE
                                                                                                     NULL
                                                                                               END)
                                                                                        END)
                                                                                 ELSE
                                                                                    (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           NULL
                                                                                     END)
                                                                              END)
                                                                       END)
                                                                ELSE
                                                                   (CASE
                                                                       WHEN x.TENXA IS NOT NULL
                                                                       THEN
                                                                             ', '
                                                                          || x.TENXA
                                                                          || (CASE
                                                                                 WHEN h.TENHUYEN
                                                                                         IS NOT NULL
                                                                                 THEN
                                                                                       ', '
                                                                                    || h.TENHUYEN
                                                                                    || (CASE
                                                                                           WHEN t.TENTINH
                                                                                                   IS NOT NULL
                                                                                           THEN
                                                                                                 ', '
                                                                                              || t.TENTINH
                                                                                           ELSE
                                                                                              NULL
                                                                                        END)
                                                                                 ELSE
                                                                                    (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           NULL
                                                                                     END)
                                                                              END)
                                                                       ELSE
                                                                          (CASE
                                                                              WHEN h.TENHUYEN IS NOT NULL
                                                                              THEN
                                                                                    ', '
                                                                                 || h.TENHUYEN
                                                                                 || (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           (CASE
                                                                                               WHEN t.TENTINH
                                                                                                       IS NOT NULL
                                                                                               THEN
                                                                                                     ', '
                                                                                                  || t.TENTINH
                                                                                               ELSE
                                                                                                  NULL
                                                                                            END)
                                                                                     END)
                                                                              ELSE
                                                                                 (CASE
                                                                                     WHEN t.TENTINH
                                                                                             IS NOT NULL
                                                                                     THEN
                                                                                        ', ' || t.TENTINH
                                                                                     ELSE
                                                                                        NULL
                                                                                  END)
                                                                           END)
                                                                    END)
                                                             END)
                                                      ELSE
                                                         (CASE
                                                             WHEN ta.TEN_THON_AP IS NOT NULL
                                                             THEN
                                                                   ta.TEN_THON_AP
                                                                || (CASE
                                                                       WHEN x.TENXA IS NOT NULL
                                                                       THEN
                                                                             ', '
                                                                          || x.TENXA
                                                                          || (CASE
                                                                                 WHEN h.TENHUYEN
                                                                                         IS NOT NULL
                                                                                 THEN
                                                                                       ', '
                                                                                    || h.TENHUYEN
                                                                                    || (CASE
                                                                                           WHEN t.TENTINH
                                                                                                   IS NOT NULL
                                                                                           THEN
                                                                                                 ', '
                                                                                              || t.TENTINH
                                                                                           ELSE
                                                                                              NULL
                                                                                        END)
                                                                                 ELSE
                                                                                    (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           NULL
                                                                                     END)
                                                                              END)
                                                                       ELSE
                                                                          (CASE
                                                                              WHEN h.TENHUYEN IS NOT NULL
                                                                              THEN
                                                                                    ', '
                                                                                 || h.TENHUYEN
                                                                                 || (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           (CASE
                                                                                               WHEN t.TENTINH
                                                                                                       IS NOT NULL
                                                                                               THEN
                                                                                                     ', '
                                                                                                  || t.TENTINH
                                                                                               ELSE
                                                                                                  NULL
                                                                                            END)
                                                                                     END)
                                                                              ELSE
                                                                                 (CASE
                                                                                     WHEN t.TENTINH
                                                                                             IS NOT NULL
                                                                                     THEN
                                                                                        ', ' || t.TENTINH
                                                                                     ELSE
                                                                                        NULL
                                                                                  END)
                                                                           END)
                                                                    END)
                                                             ELSE
                                                                (CASE
                                                                    WHEN x.TENXA IS NOT NULL
                                                                    THEN
                                                                          x.TENXA
                                                                       || (CASE
                                                                              WHEN h.TENHUYEN IS NOT NULL
                                                                              THEN
                                                                                    ', '
                                                                                 || h.TENHUYEN
                                                                                 || (CASE
                                                                                        WHEN t.TENTINH
                                                                                                IS NOT NULL
                                                                                        THEN
                                                                                              ', '
                                                                                           || t.TENTINH
                                                                                        ELSE
                                                                                           NULL
                                                                                     END)
                                                                              ELSE
                                                                                 (CASE
                                                                                     WHEN t.TENTINH
                                                                                             IS NOT NULL
                                                                                     THEN
                                                                                        ', ' || t.TENTINH
                                                                                     ELSE
                                                                                        NULL
                                                                                  END)
                                                                           END)
                                                                    ELSE
                                                                       (CASE
                                                                           WHEN h.TENHUYEN IS NOT NULL
                                                                           THEN
                                                                                 ', '
                                                                              || h.TENHUYEN
                                                                              || (CASE
                                                                                     WHEN t.TENTINH
                                                                                             IS NOT NULL
                                                                                     THEN
                                                                                        ', ' || t.TENTINH
                                                                                     ELSE
                                                                                        (CASE
                                                                                            WHEN t.TENTINH
                                                                                                    IS NOT NULL
                                                                                            THEN
                                                                                                  ', '
                                                                                               || t.TENTINH
                                                                                            ELSE
                                                                                               NULL
                                                                                         END)
                                                                                  END)
                                                                           ELSE
                                                                              (CASE
                                                                                  WHEN t.TENTINH
                                                                                          IS NOT NULL
                                                                                  THEN
                                                                                     ', ' || t.TENTINH
                                                                                  ELSE
                                                                                     NULL
                                                                               END)
                                                                        END)
                                                                 END)
                                                          END)
                                                   END
                                                      AS DIA_CHI,
                                                    dt2.TEN_ME,dt2.TEN_BO, dt2.NGUOI_CHAM_SOC,
                                                   CASE       
                                                    WHEN dt2.NGUOI_CHAM_SOC = 3
                                                    THEN dt2.TEN_NGUOI_BAO_HO
                                                    WHEN (dt2.NGUOI_CHAM_SOC = 1 OR dt2.NGUOI_CHAM_SOC = 2)
                                                    THEN NVL2(dt2.TEN_BO, '(' || :rBo || ') ' || dt2.TEN_BO || NVL2(dt2.TEN_ME, ' / (' || :RMe1 || ') ' || dt2.TEN_ME,''),
                                                                        NVL2(dt2.TEN_ME, '(' || :RMe2 || ') ' || dt2.TEN_ME, NULL))      
        
                                                  END AS TEN_NGUOI_CHAM_SOC,
                                                  CASE
                                                    WHEN dt2.NGUOI_CHAM_SOC = 3
                                                    THEN dt2.TEN_NGUOI_BAO_HO_EN
                                                    WHEN (dt2.NGUOI_CHAM_SOC = 1 OR dt2.NGUOI_CHAM_SOC = 2)
                                                    THEN NVL2(dt2.TEN_BO_EN, '(' || :rBoEn || ') ' || dt2.TEN_BO_EN || NVL2(dt2.TEN_ME_EN, ' / (' || :RMeEn1 || ') ' || dt2.TEN_ME_EN,''),
                                                                        NVL2(dt2.TEN_ME_EN, '(' || :RMeEn2 || ') ' || dt2.TEN_ME_EN, NULL)) 
                                                  END AS TEN_NGUOI_CHAM_SOC_EN,
                                                   CASE
                                                      WHEN dt2.NGUOI_CHAM_SOC = 1
                                                      THEN
                                                         dt2.DIEN_THOAI_ME
                                                      WHEN dt2.NGUOI_CHAM_SOC = 2
                                                      THEN
                                                         dt2.DIEN_THOAI_BO
                                                      WHEN dt2.NGUOI_CHAM_SOC = 3
                                                      THEN
                                                         dt2.DIEN_THOAI_NGUOI_BAO_HO
                                                      ELSE dt2.SO_DIEN_THOAI
                                                   END
                                                      AS SO_DIEN_THOAI,
                                                   khct.KE_HOACH_TIEM_CHI_TIET_ID,
                                                   dstt.THOI_GIAN_TIEM,
                                                   dstt.LOAI_DOI_TUONG,
                                                   dstt.DA_MOI_TIEM, 
                                                   kht.DONE,
                                                   kht.KE_HOACH_TIEM_ID,
                                                   NVL (dstt.TRANG_THAI, 0) AS TRANG_THAI_TIEM_ID,
                                                   -1 AS BUOI_TIEM,
                                                   NULL AS ListMuiTiemExport,
                                                   (CASE
                                                        WHEN dstt.NGAY_GIO_HEN_TIEM IS NOT NULL
                                                        THEN dstt.NGAY_GIO_HEN_TIEM
                                                        ELSE khct.NGAY_DU_DINH_TIEM
                                                    END)   NGAY_DU_DINH_TIEM, kht.CO_SO_ID AS KHT_CO_SO_ID, dt2.CO_SO_ID as DT_CO_SO_ID
                                                   
                                              FROM KE_HOACH_TIEM kht
                                                   JOIN KE_HOACH_TIEM_CHI_TIET khct
                                                      ON kht.KE_HOACH_TIEM_ID = khct.KE_HOACH_TIEM_ID
                                                   JOIN DANH_SACH_TRE_TIEM dstt
                                                      ON khct.KE_HOACH_TIEM_CHI_TIET_ID =
                                                            dstt.KE_HOACH_TIEM_CHI_TIET_ID
                                                   JOIN DOI_TUONG_2 dt2
                                                      ON dstt.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID
                                                    LEFT JOIN THON_AP ta
                                                      ON dt2.THON_AP_DANG_KY_ID = ta.THON_AP_ID
                                                   LEFT JOIN XA x ON dt2.XA_DANG_KY_ID = x.XA_ID
                                                   LEFT JOIN HUYEN h ON dt2.HUYEN_DANG_KY_ID = h.HUYEN_ID
                                                   LEFT JOIN TINH t ON dt2.TINH_DANG_KY_ID = t.TINH_ID
                                             WHERE     kht.LOAI_KE_HOACH = :LOAI_KE_HOACH_TIEM
                                                   AND (   :NGAY_TIEM1 <= 0
                                                        OR khct.THU_TU_NGAY_TIEM = :NGAY_TIEM2)
                                                   AND kht.NGAY_BAT_DAU =
                                                          TRUNC (TO_DATE ( :DOT_TIEM, 'dd/MM/yyyy'))
                                                   AND (   :BUOI_TIEM1 <= 0
                                                        OR dstt.THOI_GIAN_TIEM = :BUOI_TIEM2)
                                                   AND khct.KE_HOACH_TIEM_ID = :KE_HOACH_TIEM_ID
                                                   AND dt2.IS_ACTIVE = 0
                                                   AND kht.CO_SO_ID = :CO_SO_ID
                                                   AND kht.IS_ACTIVE = 0
                                                   AND khct.IS_ACTIVE = 0
                                                   AND dstt.IS_ACTIVE = 0
                                                   AND (   :TRANG_THAI_TIEM1 < 0
                                                        OR NVL2 (TRANG_THAI, TRANG_THAI, 0) =
                                                              :TRANG_THAI_TIEM2))
                                  ORDER BY HO_TEN) dsht
                                 LEFT JOIN DANH_SACH_VACXIN_TIEM dsvt
                                    ON dsht.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID and dsvt.IS_ACTIVE = 0
                                    -- AND (dsvt.VACXIN_ID IN :dsVacxinIds OR dsvt.VACXIN_ID IS NULL)
                                 LEFT JOIN VACXIN_2 v ON dsvt.VACXIN_ID = v.VACXIN_ID
                                 LEFT JOIN (SELECT l.DOI_TUONG_ID, l.VACXIN_ID, (
                                        CASE WHEN l.SO_MUI_UV IS NOT NULL AND  l.VACXIN_ID IN (40,255,12,210,237,238,239,240,241,246,308,328,356) THEN  SO_MUI_UV
                                             WHEN dpt.THU_TU_MUI_TIEM IS NOT NULL THEN dpt.THU_TU_MUI_TIEM
                                            ELSE l.THU_TU_MUI_TIEM END) as THU_TU_MUI_TIEM
                                              FROM LICH_SU_TIEM_2 l LEFT JOIN LICH_SU_DPT_VGB_HIB dpt on l.LICH_SU_TIEM_ID = dpt.LICH_SU_TIEM_ID
                                             WHERE l.IS_ACTIVE = 0 AND l.TRANG_THAI_MUI_TIEM = 2 AND l.CO_SO_ID = :CO_SO_ID ) lst
                                    ON (    dsvt.VACXIN_ID = lst.VACXIN_ID
                                        AND dsvt.THU_TU_MUI_TIEM = lst.THU_TU_MUI_TIEM
                                        AND dsht.DOI_TUONG_2_ID = lst.DOI_TUONG_ID)
                        WHERE 1=1 ";

            // The GROUP BY must list every non-aggregated dsht column of the outer SELECT, so a
            // column added there has to be added here too or Oracle rejects the query. Grouping
            // folds the rows multiplied by the DANH_SACH_VACXIN_TIEM and history joins back into
            // one row per dsht row, and the LISTAGG columns collect them. MUI_TIEM holds 'name
            // dose' items and DS_VACXIN holds names only, both ordered by TEN_VACXIN then
            // THU_TU_MUI_TIEM. ListKhangNguyen joins khang_nguyen values with ',' alone. Planned
            // doses (X,1) and (Y,2) give MUI_TIEM 'X 1, Y 2' and DS_VACXIN 'X, Y'.
            var sqlEnd = @"GROUP BY dsht.DOI_TUONG_2_ID,
                                 dsht.XA_DANG_KY_ID,
                                 dsht.THON_AP_DANG_KY_ID,
                                 dsht.MA_DOI_TUONG,
                                 dsht.HO_TEN,
                                 dsht.HO_TEN_EN,
                                 dsht.NGAY_SINH,
                                 dsht.GIOI_TINH,
                                 dsht.DIA_CHI,
                                 dsht.TEN_BO, dsht.TEN_ME, dsht.NGUOI_CHAM_SOC,
                                 dsht.TEN_NGUOI_CHAM_SOC,
                                 dsht.TEN_NGUOI_CHAM_SOC_EN,
                                 dsht.SO_DIEN_THOAI,
                                 dsht.KE_HOACH_TIEM_CHI_TIET_ID,
                                 dsht.THOI_GIAN_TIEM, 
                                 dsht.LOAI_DOI_TUONG,
                                 dsht.DA_MOI_TIEM, 
                                 dsht.DONE,
                                 dsht.KE_HOACH_TIEM_ID,
                                 dsht.TRANG_THAI_TIEM_ID,
                                 dsht.BUOI_TIEM,
                                 dsht.ListMuiTiemExport,
                                 dsht.NGAY_DU_DINH_TIEM";

            // Each :name placeholder in the SQL gets its value from this set. A value used twice
            // within one test is added under two names with the same value, for example NGAY_TIEM1
            // and NGAY_TIEM2. CO_SO_ID, in contrast, is one entry shared by both of its uses.
            DynamicParameters dynamicParameters = new DynamicParameters();
            // RBo labels the TEN_BO part of TEN_NGUOI_CHAM_SOC and RMe labels the TEN_ME part. For
            // NGUOI_CHAM_SOC 1 or 2 the text is '(RBo) TEN_BO / (RMe) TEN_ME'. It drops the second
            // half when TEN_ME is NULL, and it falls back to '(RMe) TEN_ME' when TEN_BO is NULL.
            // For 3 the text is TEN_NGUOI_BAO_HO, and any other value gives NULL. With labels 'F'
            // and 'M', TEN_BO 'A' and TEN_ME 'B' give '(F) A / (M) B', while TEN_BO NULL gives
            // '(M) B'.
            dynamicParameters.Add("rBo", RBo);
            // RMe1 feeds the ' / (RMe) TEN_ME' suffix used when TEN_BO is present. RMe2 feeds the
            // '(RMe) TEN_ME' text used when it is not. Both carry the same label, so the mother
            // part reads alike in either form.
            dynamicParameters.Add("RMe1", RMe);
            dynamicParameters.Add("RMe2", RMe);
            // The En parameters build TEN_NGUOI_CHAM_SOC_EN the same way from TEN_BO_EN, TEN_ME_EN
            // and TEN_NGUOI_BAO_HO_EN. rBoEn, RMeEn1 and RMeEn2 mirror rBo, RMe1 and RMe2.
            dynamicParameters.Add("rBoEn", RBoEn);
            dynamicParameters.Add("RMeEn1", RMeEn);
            dynamicParameters.Add("RMeEn2", RMeEn);
            // LOAI_KE_HOACH_TIEM must equal KE_HOACH_TIEM.LOAI_KE_HOACH exactly. Unlike the day,
            // session and status filters, it has no value that switches it off.
            dynamicParameters.Add("LOAI_KE_HOACH_TIEM", LOAI_KE_HOACH_TIEM);
            // NGAY_TIEM1 and NGAY_TIEM2 feed the test (:NGAY_TIEM1 <= 0 OR khct.THU_TU_NGAY_TIEM =
            // :NGAY_TIEM2). A value of 0 or less keeps every detail row of the plan, while 2 keeps
            // only rows whose THU_TU_NGAY_TIEM is 2.
            dynamicParameters.Add("NGAY_TIEM1", NGAY_TIEM);
            dynamicParameters.Add("NGAY_TIEM2", NGAY_TIEM);
            // Oracle parses DOT_TIEM with TO_DATE and 'dd/MM/yyyy', truncates it to midnight and
            // compares it for equality with KE_HOACH_TIEM.NGAY_BAT_DAU. A string in another layout
            // makes Oracle raise a conversion error. A null DOT_TIEM matches no row, and neither
            // does a NGAY_BAT_DAU holding a time of day other than midnight.
            dynamicParameters.Add("DOT_TIEM", DOT_TIEM);
            // BUOI_TIEM1 and BUOI_TIEM2 work like the day pair, but against
            // DANH_SACH_TRE_TIEM.THOI_GIAN_TIEM, so zero or below keeps every session. The
            // argument only filters: the BUOI_TIEM column in the result is always -1, and
            // ListMuiTiemExport is always NULL.
            dynamicParameters.Add("BUOI_TIEM1", BUOI_TIEM);
            dynamicParameters.Add("BUOI_TIEM2", BUOI_TIEM);
            // KE_HOACH_TIEM_ID is matched on khct.KE_HOACH_TIEM_ID, and the optimizer hint in the
            // inner SELECT asks Oracle to use the KE_HOACH_TIEM_FK index on khct. Alongside this
            // match, the query requires IS_ACTIVE = 0 on KE_HOACH_TIEM, KE_HOACH_TIEM_CHI_TIET,
            // DANH_SACH_TRE_TIEM and DOI_TUONG_2. For DANH_SACH_VACXIN_TIEM the same test sits
            // inside the LEFT JOIN condition, so its other rows drop out without removing the
            // subject row.
            dynamicParameters.Add("KE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);
            // CO_SO_ID limits KE_HOACH_TIEM and also the LICH_SU_TIEM_2 subquery lst. lst keeps
            // rows with IS_ACTIVE 0 and TRANG_THAI_MUI_TIEM 2. It takes the dose number from
            // SO_MUI_UV for the listed VACXIN_ID values when that is not NULL, else from
            // LICH_SU_DPT_VGB_HIB, else from its own THU_TU_MUI_TIEM. A planned dose matches when
            // subject, VACXIN_ID and dose number all agree, and MUI_DA_TIEM_THAY_THE then lists
            // 'name dose' for it. An unmatched dose contributes a single space. Several matching
            // history rows repeat that dose in every list.
            dynamicParameters.Add("CO_SO_ID", CO_SO_ID);
            // TRANG_THAI_TIEM below zero keeps every status. Otherwise
            // DANH_SACH_TRE_TIEM.TRANG_THAI must equal it, with NULL counted as 0, so passing 0
            // returns rows whose TRANG_THAI is 0 or NULL. The returned TRANG_THAI_TIEM_ID applies
            // the same NULL-to-0 rule. Here 0 is a real filter value, whereas for day and session
            // it disables the filter.
            dynamicParameters.Add("TRANG_THAI_TIEM1", TRANG_THAI_TIEM);
            dynamicParameters.Add("TRANG_THAI_TIEM2", TRANG_THAI_TIEM);
            // With thonApIds null or empty, no THON_AP condition is added, and every row that
            // passes the other filters is returned. Any non-empty array adds a clause that also
            // lets through each row whose dsht.KHT_CO_SO_ID differs from dsht.DT_CO_SO_ID,
            // whatever its THON_AP_DANG_KY_ID.
            if (thonApIds != null && thonApIds.Any())
            {
                // A -1 in thonApIds asks for rows with no THON_AP_DANG_KY_ID, in addition to any
                // other ids. It is not bound as a value.
                if (thonApIds.Contains(-1))
                {
                    // Every -1 entry is removed before binding. Duplicates among the remaining ids
                    // are kept and do not change the IN result.
                    var tempThonApIds = thonApIds.Where(t => t != -1).ToArray();
                    // When -1 was the only kind of entry, tempThonApIds is empty. The else branch
                    // then drops the IN test and keeps only the NULL and CO_SO_ID tests.
                    if (tempThonApIds.Length > 0)
                    {
                        // For example, thonApIds {-1, 5, 7} binds {5, 7}. It keeps rows with no
                        // THON_AP_DANG_KY_ID, rows in THON_AP 5 or 7, and rows whose two CO_SO_ID
                        // values differ. The clause reads dsht columns, which is why
                        // THON_AP_DANG_KY_ID, DT_CO_SO_ID and KHT_CO_SO_ID stay in the inner
                        // SELECT list.
                        countSql = @" And ((dsht.thon_ap_dang_ky_id is null) OR (dsht.thon_ap_dang_ky_id IN :thonApIds1) OR (dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID)) ";
                        // Dapper expands an array bound to IN :thonApIds1 into a parenthesised
                        // list with one bind value per element.
                        dynamicParameters.Add("thonApIds1", tempThonApIds);
                    }
                    else
                    {
                        // thonApIds held only -1, for example {-1} or {-1, -1}, so a row needs a
                        // NULL THON_AP_DANG_KY_ID or differing CO_SO_ID values. This text has no
                        // leading space and relies on the trailing space after WHERE 1=1.
                        countSql = "AND (dsht.thon_ap_dang_ky_id is null OR dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID)";
                    }
                }
                else
                {
                    // With no -1 present, thonApIds {3} keeps rows in THON_AP 3 plus rows with
                    // differing CO_SO_ID values. A row with a NULL THON_AP_DANG_KY_ID fails the IN
                    // test, so it is kept only through the CO_SO_ID comparison.
                    countSql = " AND (dsht.thon_ap_dang_ky_id IN :thonApIds1 OR dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID)";
                    // The whole array is bound here, since it holds no -1 to strip.
                    dynamicParameters.Add("thonApIds1", thonApIds);
                }
            }

            // WHERE 1=1 at the end of sql lets each clause start with AND, so the appended text is
            // valid whether or not a clause was chosen.
            sql += countSql;
            // sqlEnd goes last because GROUP BY must follow every WHERE condition. Clauses ending
            // in ')' can be followed directly by GROUP BY without a space.
            sql += sqlEnd;
            // CommandType.Text runs the assembled string as a plain statement with the collected
            // parameters. ToList then enumerates the results into a list before the method
            // returns.
            var result = Query<CommonBusiness.DanhSachThongTinTreHenTiemBO>(sql, dynamicParameters, commandType: CommandType.Text).ToList();


            // The list is returned as built, with no further sorting or filtering in C#.
            return result;
        }

    }
}

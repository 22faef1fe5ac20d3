/*
 * Runs one Oracle query that lists the subjects from DOI_TUONG_2_COVID booked on a given
 * vaccination plan at a given facility, with their address, caregiver text and vaccine dose lists.
 * A fixed SQL text does the joins, builds the address and caregiver strings and applies the plan,
 * date, session and status filters. A hamlet condition built from the caller's hamlet ids is then
 * appended, and a GROUP BY closes the statement so planned doses and matching history doses can be
 * folded into comma-separated lists. All caller values reach the SQL as bind parameters in one
 * DynamicParameters object, which must hold every placeholder in the final text before Query runs.
 */
using Business.CommonBusiness;
using DAL;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

using System.Linq.Expressions;
using System.Web;
using System.Web.UI;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<Model.TCMR.KE_HOACH_TIEM>
    {
        /// <summary>
        /// Returns the rows for plan KE_HOACH_TIEM_ID whose plan belongs to facility CO_SO_ID, has
        /// type LOAI_KE_HOACH_TIEM and starts on the DOT_TIEM date. Only rows whose plan, plan
        /// detail line, list entry and subject all have IS_ACTIVE = 0 are kept. NGAY_TIEM,
        /// BUOI_TIEM and TRANG_THAI_TIEM are optional filters, each switched off by a sentinel
        /// value. RBo, RMe and their En forms are the labels written before parent names. thonApIds
        /// narrows the result by registered hamlet.
        /// </summary>
        public List<DanhSachThongTinTreHenTiemBO> GetDanhSachDoiTuongCovidHenTiem(decimal KE_HOACH_TIEM_ID, int CO_SO_ID, Int16 NGAY_TIEM, Int16 BUOI_TIEM, Int16 TRANG_THAI_TIEM, Int16 LOAI_KE_HOACH_TIEM, string DOT_TIEM, string RBo, string RMe, string RBoEn, string RMeEn, List<int> dsVacxinIds, int[] thonApIds)
        {
            // The statement is assembled in three pieces in a fixed order: the base text ending in
            // WHERE 1=1, then the optional hamlet condition, then the GROUP BY. The hamlet
            // condition has to land between the other two because it filters dsht rows before
            // grouping. Placed after the GROUP BY list, its leading AND would make the statement
            // invalid.
            string sql = String.Empty;
            // The derived table dsht joins plan, plan detail line, list entry and subject, and
            // left-joins hamlet, commune, district and province, so a subject with missing place
            // ids is still listed. DIA_CHI chains the registered address and the hamlet, commune,
            // district and province names with ', ' and skips each null part. For example, address
            // '12 A', no hamlet, commune 'X', no district and province 'T' give '12 A, X, T'.
            // NGAY_DU_DINH_TIEM takes the entry's appointment time when set, else the detail
            // line's planned date. BUOI_TIEM is fixed at -1 and ListMuiTiemExport at NULL.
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
                              dsht.HSSK_ID,
                              dsht.THE_BHYT,
                              dsht.MA_DINH_DANH,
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
                                           NGAY_DU_DINH_TIEM,  DT_CO_SO_ID, KHT_CO_SO_ID,
                                           HSSK_ID,
                                           THE_BHYT,
                                           MA_DINH_DANH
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
                                                   --CASE
                                                     -- WHEN dt2.NGUOI_CHAM_SOC = 1
                                                     -- THEN
                                                      --   dt2.DIEN_THOAI_ME
                                                     -- WHEN dt2.NGUOI_CHAM_SOC = 2
                                                     -- THEN
                                                     --    dt2.DIEN_THOAI_BO
                                                     -- WHEN dt2.NGUOI_CHAM_SOC = 3
                                                     -- THEN
                                                     --    dt2.DIEN_THOAI_NGUOI_BAO_HO
                                                     -- ELSE dt2.SO_DIEN_THOAI
                                                   --END
                                                   dt2.SO_DIEN_THOAI   AS SO_DIEN_THOAI,
                                                   khct.KE_HOACH_TIEM_CHI_TIET_ID,
                                                   dstt.THOI_GIAN_TIEM,
                                                   dstt.LOAI_DOI_TUONG,
                                                   dstt.DA_MOI_TIEM, 
                                                   kht.DONE,
                                                   kht.KE_HOACH_TIEM_ID,
                                                   dt2.HSSK_ID,
                                                   dt2.THE_BHYT,
                                                   dt2.MA_DINH_DANH,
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
                                                   JOIN DOI_TUONG_2_COVID dt2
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
            // Bind values are collected by name, and the SQL text refers to each one as :name.
            // Several inputs are added twice under suffixed names, such as RMe1 and RMe2 or
            // NGAY_TIEM1 and NGAY_TIEM2. The text uses these inputs in two places under distinct
            // placeholders, and each of those placeholders gets its own entry carrying the same
            // value.
            DynamicParameters param = new DynamicParameters();
            // RBo is the label written before the father's name in TEN_NGUOI_CHAM_SOC when
            // NGUOI_CHAM_SOC is 1 or 2. With RBo 'F', RMe 'M', TEN_BO 'A' and TEN_ME 'B', the
            // column reads '(F) A / (M) B'. With only TEN_ME it reads '(M) B', and with neither
            // name it is NULL. NGUOI_CHAM_SOC 3 shows TEN_NGUOI_BAO_HO instead. Any other value
            // leaves the column NULL, because the CASE has no ELSE.
            param.Add("rBo", RBo);
            // RMe1 is used for the mother's part after the father's name, and RMe2 when the
            // father's name is null. Both carry RMe, so the label is the same in either layout.
            param.Add("RMe1", RMe);
            param.Add("RMe2", RMe);
            // The En labels build TEN_NGUOI_CHAM_SOC_EN the same way from TEN_BO_EN, TEN_ME_EN and
            // TEN_NGUOI_BAO_HO_EN. The two caregiver columns are computed independently, so one
            // can be NULL while the other has text when only one language's names are filled in.
            param.Add("rBoEn", RBoEn);
            // RMeEn1 goes after the father's English name and RMeEn2 stands alone when TEN_BO_EN
            // is null, mirroring RMe1 and RMe2.
            param.Add("RMeEn1", RMeEn);
            param.Add("RMeEn2", RMeEn);
            // Compared with kht.LOAI_KE_HOACH with no sentinel check, so this filter applies on
            // every call.
            param.Add("LOAI_KE_HOACH_TIEM", LOAI_KE_HOACH_TIEM);
            // A NGAY_TIEM of 0 or below switches the day filter off through the :NGAY_TIEM1 <= 0
            // test. A positive value keeps only detail lines whose THU_TU_NGAY_TIEM equals it; for
            // example, 2 keeps lines with THU_TU_NGAY_TIEM = 2.
            param.Add("NGAY_TIEM1", NGAY_TIEM);
            param.Add("NGAY_TIEM2", NGAY_TIEM);
            // DOT_TIEM is parsed by Oracle with TO_DATE in 'dd/MM/yyyy' form, truncated to
            // midnight, then compared for equality with kht.NGAY_BAT_DAU. Text in another format
            // makes the query raise an error. A NGAY_BAT_DAU that carries a time of day other than
            // midnight cannot match.
            param.Add("DOT_TIEM", DOT_TIEM);
            // BUOI_TIEM follows the same sentinel rule as the day filter. A value of 0 or below
            // keeps every session, while a positive value keeps only list entries whose
            // THOI_GIAN_TIEM equals it. The output column BUOI_TIEM stays the constant -1 whatever
            // is passed here.
            param.Add("BUOI_TIEM1", BUOI_TIEM);
            param.Add("BUOI_TIEM2", BUOI_TIEM);
            // The plan id is matched on khct.KE_HOACH_TIEM_ID. Through the inner join to kht, this
            // also fixes the single plan whose type, start date, facility and IS_ACTIVE are
            // checked.
            param.Add("KE_HOACH_TIEM_ID", KE_HOACH_TIEM_ID);
            // CO_SO_ID is bound once but read in two places. It restricts the plan to this
            // facility, and it restricts the history subquery lst to rows with this CO_SO_ID, so
            // history rows recorded under another facility never match a planned dose.
            param.Add("CO_SO_ID", CO_SO_ID);
            // TRANG_THAI_TIEM uses a stricter sentinel than the day and session filters: only a
            // negative value switches it off, so 0 is a real filter. A null TRANG_THAI is read as
            // 0, so TRANG_THAI_TIEM = 0 keeps both entries with status 0 and entries with no
            // status. The output TRANG_THAI_TIEM_ID applies the same null-to-0 rule.
            param.Add("TRANG_THAI_TIEM1", TRANG_THAI_TIEM);
            param.Add("TRANG_THAI_TIEM2", TRANG_THAI_TIEM);
            
            // Left empty when no hamlet ids are given. The base text then runs straight from WHERE
            // 1=1 into the GROUP BY, and no hamlet restriction applies.
            string sqlThonAp = "";
            // A null or empty array means no hamlet filter at all, so every subject passing the
            // inner filters is returned.
            if (thonApIds != null && thonApIds.Length > 0)
            {
                // -1 in the array is a marker, not a hamlet id. It asks for subjects with a null
                // THON_AP_DANG_KY_ID to be included alongside any real ids.
                if (thonApIds.Contains(-1))
                {
                    // The marker is removed before binding so only real ids reach the IN list. For
                    // example, { -1, 5, 7 } leaves { 5, 7 }, and { -1 } alone leaves an empty
                    // array.
                    var dsThonAp1 = thonApIds.Where(t => t != -1).ToArray();
                    // When ids remain, the IN test is combined with the null-hamlet test. When
                    // none remain, the other branch writes a condition with no IN clause, so an
                    // empty list is never bound.
                    if (dsThonAp1.Length > 0)
                    {
                        // Keeps subjects with no hamlet, subjects in one of the listed hamlets,
                        // and every subject whose facility DT_CO_SO_ID differs from the plan's
                        // KHT_CO_SO_ID. This means subjects attached to other facilities are not
                        // removed by the hamlet filter. If either facility id is null, the
                        // inequality is unknown and that alternative does not keep the row.
                        sqlThonAp = " And ((dsht.thon_ap_dang_ky_id is null) OR (dsht.thon_ap_dang_ky_id IN :thonApIds1) OR (dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID)) ";
                        // The whole filtered array is bound as the IN list. The same name
                        // thonApIds1 is used in the other branch, and only one branch runs per
                        // call.
                        param.Add("thonApIds1", dsThonAp1);
                    }
                    else
                    {
                        // Only the marker was given. The condition keeps subjects with no
                        // registered hamlet plus subjects whose facility differs from the plan's,
                        // and drops those placed in any hamlet at the plan's own facility.
                        sqlThonAp = "AND (dsht.thon_ap_dang_ky_id is null OR dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID)";
                    }
                }
                else
                {
                    // Without the marker, a subject with a null hamlet fails the IN test and is
                    // kept only if its facility differs from the plan's. For example, { 5, 7 }
                    // keeps hamlets 5 and 7 and all subjects from other facilities.
                    sqlThonAp = " AND (dsht.thon_ap_dang_ky_id IN :thonApIds1 OR dsht.KHT_CO_SO_ID != dsht.DT_CO_SO_ID)";
                    // No marker needs removing here, so the caller's array is bound as it is.
                    param.Add("thonApIds1", thonApIds);
                }
            }
            // The condition applies to the derived table dsht, after its own WHERE has run and
            // before grouping. That is why it uses dsht-qualified names and the KHT_CO_SO_ID and
            // DT_CO_SO_ID columns that dsht exposes only for this purpose.
            sql += sqlThonAp;
            // Each planned dose joined to a dsht row adds a copy of it, so grouping by every dsht
            // column except the two facility ids folds those copies back together. MUI_TIEM lists
            // 'name dose' pairs and DS_VACXIN the names, both ordered by vaccine name then dose
            // order. ListKhangNguyen lists antigens ordered by antigen and joined with ',' without
            // a space. MUI_DA_TIEM_THAY_THE follows the MUI_TIEM order but shows a pair only where
            // lst matched; an unmatched planned dose contributes just a space.
            sql += @"GROUP BY dsht.DOI_TUONG_2_ID,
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
                                 dsht.NGAY_DU_DINH_TIEM,
                                 dsht.HSSK_ID,
                                 dsht.THE_BHYT,
                                 dsht.MA_DINH_DANH";
            // lst holds active LICH_SU_TIEM_2 rows with TRANG_THAI_MUI_TIEM = 2, matched on
            // subject, vaccine and dose order. For the vaccine ids listed in its CASE, the dose
            // order is SO_MUI_UV when that is present. Otherwise a dose order recorded in
            // LICH_SU_DPT_VGB_HIB takes precedence over the row's own THU_TU_MUI_TIEM. Planned
            // doses come only from DANH_SACH_VACXIN_TIEM rows with IS_ACTIVE = 0. A subject with
            // no planned doses still appears because these joins are LEFT JOINs.
            return Query<DanhSachThongTinTreHenTiemBO>(sql, param).ToList();
        }
        
    }
}

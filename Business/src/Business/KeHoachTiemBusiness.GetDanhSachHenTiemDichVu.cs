/*
 * Builds the appointment list for one facility on one day. A single Oracle query returns each
 * subject enrolled in a matching plan detail, with a composed address, a caregiver label and
 * phone, the planned doses, and which of those doses history already records. The method binds
 * every caller value as a named parameter, runs the query through the base class's Query, and
 * sorts the rows by HO_TEN in memory. The session and status filters are switched off by sentinel
 * values, not by building different SQL. An empty result comes back as null, not as an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using Model.TCMR;
using System.Data;
using Model;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// NGAY_TIEM must be a date string in dd/mm/yyyy form, because the SQL parses it with
        /// TO_DATE and that mask. A string in another form fails inside Oracle, not here. A
        /// BUOI_TIEM at or below zero, or a TRANG_THAI_TIEM below zero, means "any". The four KHT_*
        /// strings filter nothing: they are labels placed in front of the father's and mother's
        /// names, in the plain and the English name columns.
        /// </summary>
        public List<DanhSachHenTiemDichVuBO> GetDanhSachHenTiemDichVu(decimal CO_SO_ID, string NGAY_TIEM, short BUOI_TIEM, short TRANG_THAI_TIEM, string KHT_BO, string KHT_ME, string KHT_BO_EN, string KHT_ME_EN)
        {
            // DIA_CHI chains DIA_CHI_DANG_KY, hamlet, commune, district and province, skipping
            // null parts and putting ", " only between present ones. For example, address "12 A",
            // no hamlet, commune "X1", no district and province "T1" gives "12 A, X1, T1". If all
            // five are null, the result is NULL.
            string query = string.Empty;
            // This list is overwritten by the query result below; it is never returned as is,
            // because the empty case returns null.
            List<DanhSachHenTiemDichVuBO> data = new List<DanhSachHenTiemDichVuBO>();
            // Each :name placeholder in the SQL appears exactly once, so a value needed twice is
            // bound under two names.
            var param = new DynamicParameters();
            // The inner block yields one row per enrolled subject per plan detail. The outer block
            // left-joins that detail's vaccine rows and the completed history (TRANG_THAI_MUI_TIEM
            // = 2), then groups by every dsht column so LISTAGG can fold the doses into one row. A
            // history dose number is SO_MUI_UV when it is set and the vaccine is in the fixed id
            // list. Otherwise it is the DPT/VGB/HIB history dose number if present, else the
            // history row's own. MUI_DA_TIEM_THAY_THE holds the pair where subject, vaccine and
            // dose number match, and a lone space where they don't.
            query = @"SELECT /*+ index(dsvt DSVXT_VACXIN_ID_IDX) */ dsht.*, 
                                LISTAGG(TO_CHAR(V2.TEN_VACXIN) || ' ' || dsvt.THU_TU_MUI_TIEM, ', ') WITHIN GROUP (ORDER BY V2.TEN_VACXIN, 
                            dsvt.THU_TU_MUI_TIEM) AS MUI_TIEM, LISTAGG(NVL2(lst.VACXIN_ID, TO_CHAR(V2.TEN_VACXIN), '') || ' ' || NVL2(lst.THU_TU_MUI_TIEM, lst.THU_TU_MUI_TIEM, ''), ', ') WITHIN GROUP (ORDER BY V2.TEN_VACXIN, 
                            dsvt.THU_TU_MUI_TIEM) AS MUI_DA_TIEM_THAY_THE 
                            FROM (SELECT DOI_TUONG_ID, 
                                        XA_DANG_KY_ID, 
                                        MA_DOI_TUONG, 
                                        HO_TEN, 
                                        HO_TEN_EN, 
                                        NGAY_SINH, 
                                        LOAI_KE_HOACH_TIEM, 
                                        NGAY_DU_DINH_TIEM, 
                                        DIA_CHI, 
                                        TEN_ME, 
                                        TEN_ME_EN, 
                                        DIEN_THOAI, 
                                        KE_HOACH_TIEM_CHI_TIET_ID, 
                                        THOI_GIAN_TIEM, 
                                        DONE, LOAI_DOI_TUONG,
                                        KE_HOACH_TIEM_ID, 
                                        TRANG_THAI, 
                                        TRANG_THAI_ID, 
                                        BUOI_TIEM, 
                                        ListMuiTiemExport 
                                    FROM (SELECT /*+ index(dstt KE_HOACH_TIEM_CHI_TIET_FK, DOI_TUONG_FK) */ dt2.DOI_TUONG_2_ID AS DOI_TUONG_ID, 
                                                dt2.XA_DANG_KY_ID, 
                                                dt2.MA_DOI_TUONG, 
                                                dt2.HO_TEN, 
                                                dt2.HO_TEN_EN, 
                                                dt2.NGAY_SINH, 
                                                kht.LOAI_KE_HOACH AS LOAI_KE_HOACH_TIEM, 
                                                khct.NGAY_DU_DINH_TIEM, 
                                                CASE WHEN dt2.DIA_CHI_DANG_KY IS NOT NULL THEN dt2.DIA_CHI_DANG_KY || CASE WHEN ta.TEN_THON_AP IS NOT NULL THEN ', ' || ta.TEN_THON_AP || CASE WHEN x.TENXA IS NOT NULL THEN ', ' || x.TENXA || CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                                                                                ELSE NULL END 
                                                                                                                                                                                                                                                    ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                                ELSE NULL END END 
                                                                                                                                                                                                ELSE CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                                    ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                                                ELSE NULL END END 
                                                                                                                                                                                                        ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                    ELSE NULL END END END 
                                                                                                                            ELSE CASE WHEN x.TENXA IS NOT NULL THEN ', ' || x.TENXA || CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                                        ELSE NULL END 
                                                                                                                                                                                            ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                    ELSE NULL END END 
                                                                                                                                    ELSE CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                            ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                    ELSE NULL END END 
                                                                                                                                                ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                        ELSE NULL END END END END 
                                                    ELSE CASE WHEN ta.TEN_THON_AP IS NOT NULL THEN ta.TEN_THON_AP || CASE WHEN x.TENXA IS NOT NULL THEN ', ' || x.TENXA || CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                                                            ELSE NULL END 
                                                                                                                                                                                ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                            ELSE NULL END END 
                                                                                                                            ELSE CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                                            ELSE NULL END END 
                                                                                                                                    ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                ELSE NULL END END END 
                                                                ELSE CASE WHEN x.TENXA IS NOT NULL THEN x.TENXA || CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                                                    ELSE NULL END 
                                                                                                                        ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                ELSE NULL END END 
                                                                        ELSE CASE WHEN h.TENHUYEN IS NOT NULL THEN ', ' || h.TENHUYEN || CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                                                                                        ELSE NULL END END 
                                                                                    ELSE CASE WHEN t.TENTINH IS NOT NULL THEN ', ' || t.TENTINH 
                                                                                            ELSE NULL END END END END END AS DIA_CHI, 
                                                CASE
                                                       WHEN dt2.NGUOI_CHAM_SOC = 3
                                                        THEN dt2.TEN_NGUOI_BAO_HO
                                                        WHEN (dt2.NGUOI_CHAM_SOC = 1
                                                        OR dt2.NGUOI_CHAM_SOC    = 2)
                                                        THEN NVL2(dt2.TEN_BO, '(' || :rBo || ') '
                                                          || dt2.TEN_BO
                                                          || NVL2(dt2.TEN_ME, ' / (' || :rMe1 || ') '
                                                          || dt2.TEN_ME,''), NVL2(dt2.TEN_ME, '(' || :rMe2 || ') '
                                                          || dt2.TEN_ME, NULL))
                                                      END AS TEN_ME,
                                                      CASE
                                                        WHEN dt2.NGUOI_CHAM_SOC = 3
                                                        THEN dt2.TEN_NGUOI_BAO_HO_EN
                                                        WHEN (dt2.NGUOI_CHAM_SOC = 1
                                                        OR dt2.NGUOI_CHAM_SOC    = 2)
                                                        THEN NVL2(dt2.TEN_BO_EN, '(' || :rBoEn || ') '
                                                          || dt2.TEN_BO_EN
                                                          || NVL2(dt2.TEN_ME_EN, ' / (' || :rMeEn1 || ') '
                                                          || dt2.TEN_ME_EN,''), NVL2(dt2.TEN_ME_EN, '(' || :rMeEn2 || ') '
                                                          || dt2.TEN_ME_EN, NULL))
                                                      END AS TEN_ME_EN,
                                                CASE WHEN dt2.NGUOI_CHAM_SOC = 1 THEN dt2.DIEN_THOAI_ME 
                                                    WHEN dt2.NGUOI_CHAM_SOC = 2 THEN dt2.DIEN_THOAI_BO 
                                                    WHEN dt2.NGUOI_CHAM_SOC = 3 THEN dt2.DIEN_THOAI_NGUOI_BAO_HO
                                                    ELSE dt2.SO_DIEN_THOAI END AS DIEN_THOAI, 
                                                khct.KE_HOACH_TIEM_CHI_TIET_ID, 
                                                dstt.THOI_GIAN_TIEM, dstt.LOAI_DOI_TUONG,
                                                kht.DONE, 
                                                kht.KE_HOACH_TIEM_ID, 
                                                NULL AS TRANG_THAI, 
                                                NVL(dstt.TRANG_THAI, 0) AS TRANG_THAI_ID, 
                                                -1 AS BUOI_TIEM, 
                                                NULL AS ListMuiTiemExport, 
                                                NULL AS MUI_TIEM_ID, 
                                                -1 AS MUI_TIEM_ID_NEW, 
                                                NULL AS TEN_MUI_TIEM, 
                                                NULL AS LIST_MUI_TIEM_ID 
                                            FROM KE_HOACH_TIEM kht 
                                                JOIN KE_HOACH_TIEM_CHI_TIET khct 
                                                    ON kht.KE_HOACH_TIEM_ID = khct.KE_HOACH_TIEM_ID 
                                                JOIN DANH_SACH_TRE_TIEM dstt 
                                                    ON khct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID 
                                                JOIN DOI_TUONG_2 dt2 
                                                    ON dstt.DOI_TUONG_ID = dt2.DOI_TUONG_2_ID 
                                                LEFT JOIN THON_AP ta 
                                                    ON dt2.THON_AP_DANG_KY_ID = ta.THON_AP_ID 
                                                LEFT JOIN XA x 
                                                    ON dt2.XA_DANG_KY_ID = x.XA_ID 
                                                LEFT JOIN HUYEN h 
                                                    ON dt2.HUYEN_DANG_KY_ID = h.HUYEN_ID 
                                                LEFT JOIN TINH t 
                                                    ON dt2.TINH_DANG_KY_ID = t.TINH_ID 
                                            WHERE kht.CO_SO_ID = :CO_SO_ID AND dt2.IS_ACTIVE = 0 AND kht.IS_ACTIVE = 0
                                            AND (TRUNC(kht.NGAY_BAT_DAU) = TRUNC(TO_DATE(:ngayTiem1, 'dd/mm/yyyy')) 
                                                    OR TRUNC(khct.NGAY_DU_DINH_TIEM) = TRUNC(TO_DATE(:ngayTiem2, 'dd/mm/yyyy'))) 
                                            AND khct.IS_ACTIVE = 0 
                                            AND dstt.IS_ACTIVE = 0) V1 
                                    ORDER BY HO_TEN) dsht 
                                LEFT JOIN DANH_SACH_VACXIN_TIEM dsvt
                                    ON dsht.KE_HOACH_TIEM_CHI_TIET_ID = dsvt.KE_HOACH_TIEM_CHI_TIET_ID and dsvt.IS_ACTIVE = 0
                                 LEFT JOIN VACXIN_2 V2 ON dsvt.VACXIN_ID = V2.VACXIN_ID
                                 LEFT JOIN (SELECT l.DOI_TUONG_ID, l.VACXIN_ID, (
                                        CASE WHEN l.SO_MUI_UV IS NOT NULL AND  l.VACXIN_ID IN (40,255,12,210,237,238,239,240,241,246,308,328,356) THEN  SO_MUI_UV
                                             WHEN dpt.THU_TU_MUI_TIEM IS NOT NULL THEN dpt.THU_TU_MUI_TIEM
                                            ELSE l.THU_TU_MUI_TIEM END) as THU_TU_MUI_TIEM
                                              FROM LICH_SU_TIEM_2 l LEFT JOIN LICH_SU_DPT_VGB_HIB dpt on l.LICH_SU_TIEM_ID = dpt.LICH_SU_TIEM_ID
                                             WHERE l.IS_ACTIVE = 0 AND l.TRANG_THAI_MUI_TIEM = 2) lst
                                    ON dsvt.VACXIN_ID = lst.VACXIN_ID 
                                    AND dsvt.THU_TU_MUI_TIEM = lst.THU_TU_MUI_TIEM 
                                    AND dsht.DOI_TUONG_ID = lst.DOI_TUONG_ID 
                            WHERE 1 = 1 
                            AND (:buoiTiem1 <= 0 OR dsht.THOI_GIAN_TIEM = :buoiTiem2) AND (:trangThaiTiem1 < 0 OR dsht.TRANG_THAI_ID = :trangThaiTiem2)
                            GROUP BY dsht.DOI_TUONG_ID, dsht.LOAI_DOI_TUONG, dsht.XA_DANG_KY_ID, dsht.MA_DOI_TUONG, dsht.HO_TEN, dsht.HO_TEN_EN, dsht.NGAY_SINH, dsht.LOAI_KE_HOACH_TIEM, dsht.NGAY_DU_DINH_TIEM, dsht.DIA_CHI, dsht.TEN_ME, dsht.TEN_ME_EN, dsht.DIEN_THOAI, dsht.KE_HOACH_TIEM_CHI_TIET_ID, dsht.THOI_GIAN_TIEM, dsht.DONE, dsht.KE_HOACH_TIEM_ID, dsht.TRANG_THAI, dsht.TRANG_THAI_ID, dsht.BUOI_TIEM, dsht.ListMuiTiemExport";
            // For care type 1 or 2, TEN_ME is "(rBo) father / (rMe1) mother" when both names
            // exist. For example, labels "B" and "M" with "Nam" and "Lan" give "(B) Nam / (M)
            // Lan". With only the father's name it is "(B) Nam", and with neither it is NULL. Care
            // type 3 uses the guardian's name instead.
            param.Add("rBo", KHT_BO);
            // rMe1 is the label used after " / " when a father's name is present.
            param.Add("RMe1", KHT_ME);
            // rMe2 is the label used when there is no father's name, giving "(label) mother" on
            // its own.
            param.Add("RMe2", KHT_ME);
            // TEN_ME_EN follows the same rules over the _EN name columns. Any care type other than
            // 1, 2 or 3 has no CASE branch, so both name columns come back NULL.
            param.Add("rBoEn", KHT_BO_EN);
            // NGUOI_CHAM_SOC also picks DIEN_THOAI: 1 takes the mother's phone, 2 the father's and
            // 3 the guardian's. Any other value falls back to SO_DIEN_THOAI.
            param.Add("RMeEn1", KHT_ME_EN);
            param.Add("RMeEn2", KHT_ME_EN);
            // Only plans of this facility are read. Plan, detail, enrolment and subject rows must
            // all have IS_ACTIVE = 0, and the vaccine and history rows joined later have the same
            // condition.
            param.Add("CO_SO_ID", CO_SO_ID);
            // A detail matches when either the plan's start date or the detail's planned date
            // falls on this day. TRUNC on both sides drops the time of day, so stored times do not
            // prevent a match.
            param.Add("ngayTiem1", NGAY_TIEM);
            param.Add("ngayTiem2", NGAY_TIEM);
            // With a value of 0 or below, every session passes. A positive value keeps only rows
            // whose THOI_GIAN_TIEM equals it. The BUOI_TIEM output column is a constant -1 and
            // plays no part in this test.
            param.Add("buoiTiem1", BUOI_TIEM);
            param.Add("buoiTiem2", BUOI_TIEM);
            // A negative value passes every status. Zero keeps enrolments whose TRANG_THAI is 0 or
            // NULL, because NVL maps NULL to 0. For example, 2 keeps only rows with TRANG_THAI_ID
            // = 2.
            param.Add("trangThaiTiem1", TRANG_THAI_TIEM);
            param.Add("trangThaiTiem2", TRANG_THAI_TIEM);
            // Each returned row is one grouped subject row. MUI_TIEM lists "vaccine name dose"
            // pairs sorted by vaccine name and then dose, for example "A 1, B 2".
            data = Query<DanhSachHenTiemDichVuBO>(query, param).ToList();
            // No rows at all is turned into a null return, so callers must test for null, not only
            // for an empty list.
            if (data != null && data.Count > 0)
            {
                // The ORDER BY HO_TEN inside the subquery does not control the order after the
                // outer join and GROUP BY, so the final order comes from this in-memory sort by
                // HO_TEN.
                return data.OrderBy(x => x.HO_TEN).ToList();
            }
            // Reached only when the query produced no rows.
            return null;
        }
    }
}

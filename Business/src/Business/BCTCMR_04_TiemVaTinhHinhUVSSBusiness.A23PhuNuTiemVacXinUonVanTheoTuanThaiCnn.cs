/*
 * Builds the tetanus-dose report for women in one scope, with the query sent through the
 * connection that cnn selects. Unlike the overload that takes only SearchParam, this one passes
 * cnn.NIIS_VALUE to Query along with the parameters. A scope subquery is picked from SearchParam
 * and pasted as text into the first CTE. The other CTEs decide which women qualify, and the final
 * SELECT returns one row per woman per matching dose. Those rows are then grouped back into one
 * report row per woman, with doses placed into five slots. Pregnancy weeks for those slots come
 * from LaySoTuanNgayTiemNgayMangThai2, which this overload shares with the other one.
 */
using Business.CommonBusiness;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {  
        /// <summary>
        /// Builds one row per woman (grouped on identity and address) with her
        /// tetanus doses spread into slots 1 to 5; TINH_TRANG_MANG_THAI is set when any of
        /// her rows carries it.
        /// </summary>
        public List<SoTiemUonVanA23PhuNuBO> GetAllDoiTuongA23PhuNuTiemVacXinUonVanTheoTuanThai(Model.TCMR.TCMR_TYPE cnn, CommonBusiness.BaoCao.GetTcte02InputViewBO SearchParam)
        {
            // Only fixed SQL text from the branches below is concatenated into the query. The ids
            // from SearchParam reach Oracle as bind values through the :P_ placeholders, never as
            // part of the string.
            var donViQuery = "";
            // A commune id takes precedence over CapId; otherwise CapId 3, 2, 1 and 0 pick
            // district, province, region and whole-country scope. Any other CapId leaves
            // donViQuery empty, so the WITH clause is invalid SQL and the query fails.
            if (SearchParam.XaId > 0)
            {
                // IS_ACTIVE = 0 is the active flag throughout this query, as in every other table
                // it touches.
                donViQuery = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CapId == 3)
            {
                // District scope also requires PHANLOAI = 0 and HINHTHUC = 4, which the commune
                // branch does not apply.
                donViQuery = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND HUYEN_ID    = :P_HUYEN_ID
                              AND TINH_ID = :P_TINH_ID
                              AND PHANLOAI    = 0
                              AND HINHTHUC = 4
                                                ";
            }
            else if (SearchParam.CapId == 2)
            {
                // Province scope returns one row per active PHANLOAI 0 facility in the province,
                // labelled with its district. The join needs both HUYEN_ID and TINH_ID to match
                // and both rows to be active. Unlike district scope, HINHTHUC is not checked here.
                donViQuery = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              AND HUYEN.TINH_ID    = :P_TINH_ID";
            }
            else if (SearchParam.CapId == 1)
            {
                // Region scope keeps facilities in active provinces whose VUNG_MIEN equals
                // VungMienId. The province, district and commune ids are bound but not read.
                donViQuery = @"SELECT COSOTIEMCHUNG.COSO_ID,
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CapId == 0)
            {
                // Whole-country scope has no placeholders, so every active PHANLOAI 0 facility in
                // an active province is in scope.
                donViQuery = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }
            // COSO_TEMPT must always expose COSO_ID, since both CTEs filter on it; TENCOSO and ID
            // are not read further down.
            var str = @"
            WITH COSO_TEMPT AS
              ("+ donViQuery+ @"
              ),
             Pn_Temp1 AS
                  (SELECT Dt.Doi_Tuong_2_Id Doi_Tuong_Id,
                    Dt.Co_So_Id,
                    Dt.Ngay_Sinh,
                    :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh),
                    Lsmt.Trang_Thai,
                    Lsmt.Ngay_Mang_Thai,
                    CASE
                      WHEN ((Lsmt.Ngay_Mang_Thai) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY') - 280)
                      AND (Lsmt.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY')+ INTERVAL '1' DAY))
                      AND ((Lsmt.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                      OR (Lsmt.Ngay_Sinh_Em_Be)   IS NULL)
                      THEN 1
                      WHEN :p_Nam - Extract(YEAR FROM Dt.Ngay_Sinh) BETWEEN 15 AND 35
                      THEN 2
                      ELSE 0
                    END Loai_Dl
                  FROM Doi_Tuong_2 Dt
                  LEFT JOIN Lich_Su_Mang_Thai Lsmt
                  ON Dt.Doi_Tuong_2_Id         = Lsmt.Doi_Tuong_Id
                  AND Lsmt.Is_Active           = 0
                  AND ((Lsmt.Ngay_Mang_Thai)  >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY')  - 280)
                  AND (Lsmt.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
                  AND ((Lsmt.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                  OR (Lsmt.Ngay_Sinh_Em_Be)   IS NULL)
                  WHERE Dt.Gioi_Tinh           = 1
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt cs WHERE cs.Coso_Id = Dt.Co_So_Id
                    )
                  AND Dt.Is_Active = 0
                  ),
                  Dtql_Temp AS
                  (SELECT T2.Doi_Tuong_Id Doi_Tuong_Id,
                    T2.Co_So_Id Coso_Dk,
                    T1.Co_So_Id Coso_Tiem,
                    T1.Ke_Hoach_Tiem_Id,
                    T1.So_Mui_Uv,
                    T2.Loai_Dl Loai_Dl
                  FROM Lich_Su_Tiem_2 T1
                  JOIN Pn_Temp1 T2
                  ON T1.Doi_Tuong_Id         = T2.Doi_Tuong_Id
                  WHERE T2.Loai_Dl          IN (1, 2)
                  AND T1.Is_Active           = 0
                  AND T1.So_Mui_Uv          IS NOT NULL
                  AND T1.TRANG_THAI_MUI_TIEM = 2
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt cs WHERE cs.Coso_Id = T2.Co_So_Id
                    )
                  AND T1.Ngay_Tiem >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                  AND T1.Ngay_Tiem  < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                  ) ,
                  Dtngoai_Temp AS
                  (SELECT T2.Doi_Tuong_2_Id Doi_Tuong_Id,
                    T2.Co_So_Id Coso_Dk,
                    T1.Co_So_Id Coso_Tiem,
                    T1.Ke_Hoach_Tiem_Id,
                    T1.So_Mui_Uv,
                    CASE
                      WHEN ((T3.Ngay_Mang_Thai) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY')  - 280)
                      AND (T3.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
                      AND ((T3.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                      OR (T3.Ngay_Sinh_Em_Be)   IS NULL)
                      THEN 1
                      WHEN :p_Nam - Extract(YEAR FROM T2.Ngay_Sinh) BETWEEN 15 AND 35
                      THEN 2
                      ELSE 0
                    END Loai_Dl
                  FROM Lich_Su_Tiem_2 T1
                  JOIN Doi_Tuong_2 T2
                  ON T1.Doi_Tuong_Id = T2.Doi_Tuong_2_Id
                  LEFT JOIN Lich_Su_Mang_Thai T3
                  ON T2.Doi_Tuong_2_Id       = T3.Doi_Tuong_Id
                  AND T3.Is_Active           = 0
                  AND T2.Gioi_Tinh           = 1
                  AND ((T3.Ngay_Mang_Thai)  >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY')  - 280)
                  AND (T3.Ngay_Mang_Thai)    < (To_Date(:p_Toi_Ngay, 'DD/MM/YYYY') + INTERVAL '1' DAY))
                  AND ((T3.Ngay_Sinh_Em_Be) >= (To_Date(:p_Tu_Ngay, 'DD/MM/YYYY'))
                  OR (T3.Ngay_Sinh_Em_Be)   IS NULL)
                  WHERE T2.Is_Active         = 0
                  AND T2.Gioi_Tinh           = 1
                  AND T1.Is_Active           = 0
                  AND T1.So_Mui_Uv          IS NOT NULL
                  AND T1.TRANG_THAI_MUI_TIEM = 2
                  AND EXISTS
                    (SELECT Coso_Id FROM Coso_Tempt WHERE Coso_Tempt.Coso_Id = T1.Co_So_Id
                    )
                  AND (T1.Ngay_Tiem) >= To_Date(:p_Tu_Ngay, 'DD/MM/RRRR')
                  AND (T1.Ngay_Tiem)  < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR')+ INTERVAL '1' DAY
                  )
                SELECT 
                  ls.QUAN_LY,
                  d.DOI_TUONG_2_ID DOI_TUONG_ID,
                  INITCAP (d.HO_TEN) AS HO_TEN,
                  d.MA_DOI_TUONG,
                  d.NGAY_SINH,
                  d.SO_DIEN_THOAI,
                  d.GIOI_TINH,
                  dt.TEN_DAN_TOC DAN_TOC,
                  d.DIA_CHI_DANG_KY   AS DIA_CHI,
                  t_dk.TENTINH        AS TEN_TINH,
                  h2.TENHUYEN         AS TEN_HUYEN,
                  x2.TENXA            AS TEN_XA,
                  ta2.TEN_THON_AP     AS TEN_THON_AP,
                  d.TIEM_CHUNG_DAY_DU AS TCDD,
                  l.NGAY_TIEM,
                  l.VACXIN_ID,
                  l.SO_MUI_UV SO_MUI_UV,
                  l.TRANG_THAI_MUI_TIEM,
                  lsmt.LAN_MANG_THAI,
                  lsmt.NGAY_MANG_THAI,
                  (
                  CASE
                    WHEN ADD_MONTHS (lsmt.NGAY_MANG_THAI, 10) >= TRUNC (SYSDATE)
                    THEN 1
                    ELSE NULL
                  END) AS TINH_TRANG_MANG_THAI
                FROM
                  (SELECT T1.Doi_Tuong_Id,
                    1 AS QUAN_LY
                  FROM Dtql_Temp T1
                  WHERE T1.Loai_Dl IN (1, 2)
                  UNION ALL
                  SELECT t.Doi_Tuong_Id,
                    0 AS QUAN_LY
                  FROM Dtngoai_Temp t
                  WHERE t.Loai_Dl IN (1, 2)
                  AND t.Coso_Dk   != t.Coso_Tiem
                  ) Ls
                JOIN DOI_TUONG_2 d
                ON d.DOI_TUONG_2_ID = ls.Doi_Tuong_Id
                LEFT JOIN LICH_SU_TIEM_2 l
                ON(d.DOI_TUONG_2_ID        = l.DOI_TUONG_ID
                AND l.IS_ACTIVE            = 0
                AND l.TRANG_THAI_MUI_TIEM IN(2, 3)
                AND l.SO_MUI_UV           IS NOT NULL)
                JOIN TINH t_dk
                ON d.TINH_DANG_KY_ID = t_dk.TINH_ID
                JOIN HUYEN h2
                ON d.HUYEN_DANG_KY_ID = h2.HUYEN_ID
                JOIN XA x2
                ON d.XA_DANG_KY_ID = x2.XA_ID
                LEFT JOIN THON_AP ta2
                ON d.THON_AP_DANG_KY_ID = ta2.THON_AP_ID
                LEFT JOIN DAN_TOC dt
                ON dt.DAN_TOC_ID = d.DAN_TOC_ID
                LEFT JOIN LICH_SU_MANG_THAI lsmt
                ON(l.LICH_SU_MANG_THAI_ID = lsmt.LICH_SU_MANG_THAI_ID
                AND lsmt.DOI_TUONG_ID     = d.DOI_TUONG_2_ID
                AND lsmt.IS_ACTIVE        = 0) 
       ";

            // Every parameter is added even when the chosen scope query does not reference it; the
            // bind names match the :P_ placeholders regardless of case.
            var check = new List<SoTiemUonVanA23PhuNuBO>();
            // Dapper's DynamicParameters carries these values by name to the Oracle placeholders
            // of the same name.
            var parameters = new DynamicParameters();
            // TuNgay and ToiNgay are read by To_Date with 'DD/MM/YYYY' and 'DD/MM/RRRR', so each
            // must be a day/month/year string. The end of the window is made inclusive by adding
            // one day and comparing with less-than. A pregnancy counts for Loai_Dl 1 if it began
            // up to 280 days before TuNgay.
            parameters.Add("P_TU_NGAY", SearchParam.TuNgay);
            parameters.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            // Age is P_NAM minus the birth year, with no regard to the birthday. A woman born 36
            // years before Year scores 36 and falls outside the 15 to 35 band, even if her
            // birthday comes late in that year.
            parameters.Add("P_NAM", SearchParam.Year);
            parameters.Add("P_TINH_ID", SearchParam.TinhId);
            parameters.Add("P_HUYEN_ID", SearchParam.HuyenId);
            // XaId decides the commune branch only when it is greater than 0. A zero XaId is still
            // bound but no longer referenced.
            parameters.Add("P_XA_ID", SearchParam.XaId);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VungMienId);
            // cap is the finished SQL text, the same string as str.
            var cap = str;
            // Rows arrive one per woman per dose (plus per pregnancy-history match), so the
            // grouping below folds them back to one row per woman.
            var dtTemp = this.Query<SoTiemUonVanA23PhuNuBO>(cap, cnn.NIIS_VALUE, parameters, null, true, null, CommandType.Text).ToList();
            // QUAN_LY is part of the key, so a woman found both as managed (1) and as visiting (0)
            // yields two report rows; the UNION ALL in the SQL also repeats her dose rows, but
            // that only rewrites the same slot.
            foreach (var listAll in dtTemp.GroupBy(z => new { z.QUAN_LY, z.DOI_TUONG_ID, z.HO_TEN, z.MA_DOI_TUONG, z.NGAY_SINH, z.SO_DIEN_THOAI, z.DIA_CHI, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.TEN_THON_AP, z.DAN_TOC }))
            {
                // Max keeps the highest TINH_TRANG_MANG_THAI across her rows. The SQL sets that
                // value to 1 when the linked pregnancy start plus ten months is today or later,
                // and to NULL otherwise. A pregnancy that began nine months ago gives 1, and one
                // that began eleven months ago gives NULL.
                var td = new SoTiemUonVanA23PhuNuBO
                {
                    QUAN_LY = listAll.Key.QUAN_LY,
                    DOI_TUONG_ID = listAll.Key.DOI_TUONG_ID,
                    HO_TEN = listAll.Key.HO_TEN,
                    MA_DOI_TUONG = listAll.Key.MA_DOI_TUONG,
                    NGAY_SINH = listAll.Key.NGAY_SINH,
                    SO_DIEN_THOAI = listAll.Key.SO_DIEN_THOAI,
                    DIA_CHI = listAll.Key.DIA_CHI,
                    TEN_TINH = listAll.Key.TEN_TINH,
                    TEN_HUYEN = listAll.Key.TEN_HUYEN,
                    TEN_XA = listAll.Key.TEN_XA,
                    TEN_THON_AP = listAll.Key.TEN_THON_AP,
                    DAN_TOC = listAll.Key.DAN_TOC,
                    TINH_TRANG_MANG_THAI = listAll.Max(z => z.TINH_TRANG_MANG_THAI),
                };
                // When several rows carry the same dose number, the last one seen wins; row order
                // is not fixed by the SQL, which has no ORDER BY.
                foreach (var item in listAll)
                {
                    // LAN_MANG_THAI is overwritten by every dose, so the row keeps the pregnancy
                    // number of whichever dose was processed last, not of dose 1.
                    if (item.SO_MUI_UV == 1)
                    {
                        // The dose dates come from the final LEFT JOIN on LICH_SU_TIEM_2, which
                        // takes statuses 2 and 3 and has no date window. The CTEs decide only who
                        // qualifies, so these slots can hold doses outside the report period.
                        td.Ngay_tiem_UV_1 = item.NGAY_TIEM;
                        // This value comes from the pregnancy history row linked to this dose
                        // through LICH_SU_MANG_THAI_ID. It is NULL when the dose has no linked
                        // active pregnancy.
                        td.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        // TrangThai_1 keeps the raw dose status, which here is only 2 or 3 because
                        // of the join filter.
                        td.TrangThai_1 = item.TRANG_THAI_MUI_TIEM;
                        // Pregnancy week is only computed when the dose falls strictly after the
                        // conception date; a dose on or before it leaves ThangThai_1 unset.
                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && td.Ngay_tiem_UV_1 > item.NGAY_MANG_THAI) {
                            // In the same calendar year the result is the gap in week-of-year
                            // numbers. A start in week 12 and a dose in week 20 give 8. A gap of
                            // zero or less gives 1, but the guard above already rules out a dose
                            // dated on or before the start.
                            td.ThangThai_1 = LaySoTuanNgayTiemNgayMangThai2(td.Ngay_tiem_UV_1.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                    else if (item.SO_MUI_UV == 2)
                    {
                        // Dose 2 follows the same pattern as dose 1 and overwrites LAN_MANG_THAI
                        // again.
                        td.Ngay_tiem_UV_2 = item.NGAY_TIEM;
                        // LAN_MANG_THAI reflects the last dose processed, whatever its number.
                        td.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        // TrangThai_2 mirrors TrangThai_1 and keeps the raw status of the second
                        // dose, 2 or 3.
                        td.TrangThai_2 = item.TRANG_THAI_MUI_TIEM;
                        // Both dates must be present, because the helper takes non-nullable
                        // DateTime values through .Value.
                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && td.Ngay_tiem_UV_2 > item.NGAY_MANG_THAI) {
                            // Across a year boundary, the weeks left in the start year are added
                            // to the dose's week. A start in week 50 in a year whose last day is
                            // in week 52 gives 2 extra weeks, so a dose in week 3 reads as 5.
                            td.ThangThai_2 = LaySoTuanNgayTiemNgayMangThai2(td.Ngay_tiem_UV_2.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                    else if (item.SO_MUI_UV == 3)
                    {
                        // Dose 3 uses its own slot, status and week fields. Nothing here checks
                        // that doses 1 and 2 are present.
                        td.Ngay_tiem_UV_3 = item.NGAY_TIEM;
                        // This overwrites the pregnancy number set by any earlier dose in the
                        // loop.
                        td.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        // TrangThai_3 keeps the third dose's raw status.
                        td.TrangThai_3 = item.TRANG_THAI_MUI_TIEM;
                        // The strict greater-than leaves ThangThai_3 unset for a dose on the exact
                        // start date.
                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && td.Ngay_tiem_UV_3 > item.NGAY_MANG_THAI) {
                            // ThangThai_3 takes the week count for the third dose, computed in the
                            // same way as for dose 1.
                            td.ThangThai_3 = LaySoTuanNgayTiemNgayMangThai2(td.Ngay_tiem_UV_3.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                    else if (item.SO_MUI_UV == 4)
                    {
                        // Dose 4 fills its own slot, status and week fields in the same pattern.
                        td.Ngay_tiem_UV_4 = item.NGAY_TIEM;
                        // LAN_MANG_THAI is set again here, from this dose's linked pregnancy.
                        td.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        // TrangThai_4 keeps the fourth dose's raw status.
                        td.TrangThai_4 = item.TRANG_THAI_MUI_TIEM;
                        // A missing pregnancy start or dose date leaves ThangThai_4 unset instead
                        // of failing.
                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && td.Ngay_tiem_UV_4 > item.NGAY_MANG_THAI) {
                            // ThangThai_4 is computed from the fourth dose date and this row's
                            // pregnancy start.
                            td.ThangThai_4 = LaySoTuanNgayTiemNgayMangThai2(td.Ngay_tiem_UV_4.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                    else if (item.SO_MUI_UV >= 5)
                    {
                        // Dose numbers 5 and above share this slot. If a woman has doses 5 and 6,
                        // the slot ends with whichever row came last. A row with no dose number
                        // matches none of these branches and changes no slot.
                        td.Ngay_tiem_UV_5 = item.NGAY_TIEM;
                        // The pregnancy number from a fifth or later dose replaces any earlier
                        // one.
                        td.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        // TrangThai_5 follows the same dose that filled Ngay_tiem_UV_5.
                        td.TrangThai_5 = item.TRANG_THAI_MUI_TIEM;
                        // The guard compares the slot just written against this row's pregnancy
                        // start.
                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && td.Ngay_tiem_UV_5 > item.NGAY_MANG_THAI) {
                            // ThangThai_5 follows the same row as Ngay_tiem_UV_5, so both describe
                            // the same dose.
                            td.ThangThai_5 = LaySoTuanNgayTiemNgayMangThai2(td.Ngay_tiem_UV_5.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                }
                // A woman whose LEFT JOIN found no dose row still gets a row here, with all five
                // dose slots left empty.
                check.Add(td);
            }

            // GroupBy keeps the order in which each key first appears in dtTemp, so the list
            // follows that row order. The list is empty when the query returns no rows.
            return check;
        }
    }
}

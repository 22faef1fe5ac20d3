/*
 * Builds a per-woman tetanus vaccination register for a reporting area and a date range, with the
 * pregnancy week at each dose. The first method picks a facility subquery by administrative level
 * and embeds it as the COSO_TEMPT scope of one Oracle query run through Dapper. It then folds the
 * returned rows, one per dose, into one record per woman and management flag. For each dose given
 * after a pregnancy start, it calls LaySoTuanNgayTiemNgayMangThai2, which turns the two dates into
 * a week count from culture week-of-year numbers. No state is kept between calls.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// Returns one SoTiemUonVanA23PhuNuBO per grouping key, with dose slots 1 to 5 filled from
        /// her tetanus doses; an empty query result gives an empty list.
        /// </summary>
        public List<CommonBusiness.SoTiemUonVanA23PhuNuBO> GetAllDoiTuongA23PhuNuTiemVacXinUonVanTheoTuanThai(
            CommonBusiness.BaoCao.GetTcte02InputViewBO SearchParam)
        {

            // Scope subquery chosen by the branches below. Each variant returns COSO_ID, TENCOSO
            // and ID, but only COSO_ID is read later, through the EXISTS checks in the main query.
            var filterCoSoTiem = "";
            // The first matching test wins, so a positive XaId overrides CapId; an XaId of zero or
            // less falls through to the CapId tests.
            if (SearchParam.XaId > 0)
            {
                // Commune scope: facilities of that commune with IS_ACTIVE 0, with no PHANLOAI or
                // HINHTHUC filter.
                filterCoSoTiem = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CapId == 3)
            {
                // CapId 3: facilities of the district and province, limited to PHANLOAI 0 and
                // HINHTHUC 4.
                filterCoSoTiem = @"SELECT COSO_ID,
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
                // CapId 2: facilities of every district with IS_ACTIVE 0 in the province, PHANLOAI
                // 0; TENCOSO and ID carry the district rather than the facility.
                filterCoSoTiem = @"SELECT COSOTIEMCHUNG.COSO_ID,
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
                // CapId 1: facilities of provinces with IS_ACTIVE 0 whose VUNG_MIEN equals
                // P_VUNG_MIEN_ID.
                filterCoSoTiem = @"SELECT COSOTIEMCHUNG.COSO_ID,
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
                // CapId 0: facilities of all provinces with IS_ACTIVE 0, with no region filter.
                filterCoSoTiem = @"SELECT COSOTIEMCHUNG.COSO_ID, 
                            TINH.TENTINH TENCOSO, 
                            TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
            }

            // Pn_Temp1 sets Loai_Dl for each woman registered in scope. It is 1 when a pregnancy
            // started no earlier than 280 days before TuNgay and before the day after ToiNgay,
            // with a null birth date or one on or after TuNgay. Otherwise it is 2 when P_NAM minus
            // her birth year is 15 to 35 inclusive, so a difference of 20 gives 2, and 0
            // otherwise. Dtql_Temp keeps her in-window doses from any facility. Dtngoai_Temp keeps
            // in-window doses given at in-scope facilities to women registered anywhere.
            var sql = @"
            WITH COSO_TEMPT AS
              ("+ filterCoSoTiem + @"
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

            // The final SELECT marks Dtql_Temp rows QUAN_LY 1 and Dtngoai_Temp rows QUAN_LY 0, the
            // latter only when the registered and injecting facilities differ. It then joins every
            // dose with status 2 or 3, of any date. TINH_TRANG_MANG_THAI is 1 when the dose's
            // pregnancy date plus 10 months is today or later, else null.
            var list = new List<CommonBusiness.SoTiemUonVanA23PhuNuBO>();
            var param = new DynamicParameters();
            // The SQL reads TuNgay and ToiNgay through TO_DATE in DD/MM/YYYY form. The end bound
            // is ToiNgay plus one day, exclusive, so the whole last day counts.
            param.Add("P_TU_NGAY", SearchParam.TuNgay);
            param.Add("P_TOI_NGAY", SearchParam.ToiNgay);
            // Every bind is added whatever scope branch ran, even when the chosen subquery does
            // not use it; P_NAM drives the 15 to 35 age test.
            param.Add("P_NAM", SearchParam.Year);
            param.Add("P_TINH_ID", SearchParam.TinhId);
            param.Add("P_HUYEN_ID", SearchParam.HuyenId);
            param.Add("P_XA_ID", SearchParam.XaId);
            param.Add("P_VUNG_MIEN_ID", SearchParam.VungMienId);
            // A woman comes back once per in-window entry times each of her joined doses, so her
            // identity fields repeat across rows. Women lacking a registered province, district or
            // commune are dropped by the inner joins.
            var dataQuery = Query<CommonBusiness.SoTiemUonVanA23PhuNuBO>(sql, param).ToList();
            // TINH_TRANG_MANG_THAI varies with each dose's pregnancy, so it is left out of the key
            // and taken as set when any of her rows sets it.
            var dataGroup = from d in dataQuery
                            group d by new
                            {
                                // QUAN_LY is part of the key, so a woman found both as managed and
                                // as injected elsewhere yields two records; TCDD and GIOI_TINH are
                                // not in the key and are not copied.
                                d.QUAN_LY,

                                d.DOI_TUONG_ID,
                                d.HO_TEN,
                                d.MA_DOI_TUONG,
                                d.NGAY_SINH,
                                d.SO_DIEN_THOAI,
                                d.DIA_CHI,
                                d.TEN_TINH,
                                d.TEN_HUYEN,
                                d.TEN_XA,
                                d.TEN_THON_AP,
                                d.DAN_TOC
                            };

            // Each group becomes one output record; identity fields come from the key, and the
            // dose slots are filled by the inner loop.
            foreach (var d in dataGroup)
            {
                // Max over the nullable values gives null when none of her rows has the flag set.
                var dataDetail = new CommonBusiness.SoTiemUonVanA23PhuNuBO()
                {
                    QUAN_LY = d.Key.QUAN_LY,

                    DOI_TUONG_ID = d.Key.DOI_TUONG_ID,
                    HO_TEN = d.Key.HO_TEN,
                    MA_DOI_TUONG = d.Key.MA_DOI_TUONG,
                    NGAY_SINH = d.Key.NGAY_SINH,
                    SO_DIEN_THOAI = d.Key.SO_DIEN_THOAI,
                    DIA_CHI = d.Key.DIA_CHI,
                    TEN_TINH = d.Key.TEN_TINH,
                    TEN_HUYEN = d.Key.TEN_HUYEN,
                    TEN_XA = d.Key.TEN_XA,
                    TEN_THON_AP = d.Key.TEN_THON_AP,
                    DAN_TOC = d.Key.DAN_TOC,
                    TINH_TRANG_MANG_THAI = d.Max(z => z.TINH_TRANG_MANG_THAI)
                };
                // The query has no ORDER BY, so when rows share a dose number, the later one in
                // result order wins. LAN_MANG_THAI ends as that of whichever dose row came last.
                foreach (var item in d)
                {
                    // SO_MUI_UV picks the slot; the SQL already excludes null values, so each row
                    // reaches one branch when its number is 1 or more.
                    if (item.SO_MUI_UV == 1)
                    {
                        // The slot date is set before the check below, which reads it back from
                        // dataDetail rather than from item.
                        dataDetail.Ngay_tiem_UV_1 = item.NGAY_TIEM;
                        dataDetail.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        dataDetail.TrangThai_1 = item.TRANG_THAI_MUI_TIEM;

                        // The week is computed only when the dose has a linked pregnancy date and
                        // comes after it; otherwise ThangThai_1 keeps its default. Slots 2 to 5
                        // follow the same rule.
                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && dataDetail.Ngay_tiem_UV_1 > item.NGAY_MANG_THAI)
                        {
                            dataDetail.ThangThai_1 = LaySoTuanNgayTiemNgayMangThai2
                                (dataDetail.Ngay_tiem_UV_1.Value, item.NGAY_MANG_THAI.Value);
                        }

                    }
                    else if (item.SO_MUI_UV == 2)
                    {
                        dataDetail.Ngay_tiem_UV_2 = item.NGAY_TIEM;
                        dataDetail.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        dataDetail.TrangThai_2 = item.TRANG_THAI_MUI_TIEM;

                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && dataDetail.Ngay_tiem_UV_2 > item.NGAY_MANG_THAI)
                        {
                            dataDetail.ThangThai_2 = LaySoTuanNgayTiemNgayMangThai2
                                (dataDetail.Ngay_tiem_UV_2.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                    else if (item.SO_MUI_UV == 3)
                    {
                        dataDetail.Ngay_tiem_UV_3 = item.NGAY_TIEM;
                        dataDetail.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        dataDetail.TrangThai_3 = item.TRANG_THAI_MUI_TIEM;

                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && dataDetail.Ngay_tiem_UV_3 > item.NGAY_MANG_THAI)
                        {
                            dataDetail.ThangThai_3 = LaySoTuanNgayTiemNgayMangThai2
                                (dataDetail.Ngay_tiem_UV_3.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                    else if (item.SO_MUI_UV == 4)
                    {
                        dataDetail.Ngay_tiem_UV_4 = item.NGAY_TIEM;
                        dataDetail.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        dataDetail.TrangThai_4 = item.TRANG_THAI_MUI_TIEM;

                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && dataDetail.Ngay_tiem_UV_4 > item.NGAY_MANG_THAI)
                        {
                            dataDetail.ThangThai_4 = LaySoTuanNgayTiemNgayMangThai2
                                (dataDetail.Ngay_tiem_UV_4.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                    else if (item.SO_MUI_UV >= 5)
                    {
                        // Every dose number of 5 or above shares slot 5, so only the last such row
                        // in result order is kept.
                        dataDetail.Ngay_tiem_UV_5 = item.NGAY_TIEM;
                        dataDetail.LAN_MANG_THAI = item.LAN_MANG_THAI;
                        dataDetail.TrangThai_5 = item.TRANG_THAI_MUI_TIEM;

                        if (item.NGAY_MANG_THAI != null && item.NGAY_TIEM != null && dataDetail.Ngay_tiem_UV_5 > item.NGAY_MANG_THAI)
                        {
                            dataDetail.ThangThai_5 = LaySoTuanNgayTiemNgayMangThai2
                                (dataDetail.Ngay_tiem_UV_5.Value, item.NGAY_MANG_THAI.Value);
                        }
                    }
                }
                list.Add(dataDetail);
            }

            return list;
        }
        /// <summary>
        /// Returns a pregnancy week for an injection date by comparing culture week-of-year
        /// numbers, with a floor of 1. The caller passes only injection dates later than the
        /// pregnancy date.
        /// </summary>
        public int LaySoTuanNgayTiemNgayMangThai2(DateTime NgayTiem, DateTime NgayMangThai)
        {
            // Week numbering follows the current culture's calendar, week rule and first weekday,
            // so the same dates can give different results under different cultures.
            var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            var calendar = cultureInfo.Calendar;
            var weekRule = cultureInfo.DateTimeFormat.CalendarWeekRule;
            var firstDayOfWeek = cultureInfo.DateTimeFormat.FirstDayOfWeek;
            // Only calendar years are compared, so a gap of two or more years is handled like a
            // gap of one. A negative value falls to the same-year branch.
            int byYear = NgayTiem.Year - NgayMangThai.Year;
            int weekOfYear = 0;
            if (byYear > 0)
            {
                // Last day of the pregnancy year, used to count the weeks left in that year after
                // the pregnancy week.
                DateTime MangThaiByDate = DateTime.ParseExact("31/12/" + NgayMangThai.Year.ToString(),
                    "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                int tuanThaiOld = calendar.GetWeekOfYear(NgayMangThai, weekRule, firstDayOfWeek);
                int tuanThaiNew = calendar.GetWeekOfYear(MangThaiByDate, weekRule, firstDayOfWeek);
                // Example: pregnancy in week 50, a year ending in week 53 and an injection in week
                // 10 of the next year give addTuan 3 and a result of 13. A zero or negative
                // difference becomes 1.
                int addTuan = tuanThaiNew - tuanThaiOld > 0
                    ? tuanThaiNew - tuanThaiOld : 1;
                weekOfYear = calendar.GetWeekOfYear(NgayTiem, weekRule, firstDayOfWeek) + addTuan;

            }
            else
            {
                // Example: a pregnancy in week 5 and an injection in week 20 give 15; both in the
                // same week give 0, which becomes 1.
                int tuanThai = calendar.GetWeekOfYear(NgayMangThai, weekRule, firstDayOfWeek);
                int tiem = calendar.GetWeekOfYear(NgayTiem, weekRule, firstDayOfWeek);
                weekOfYear = (tiem - tuanThai) > 0
                   ? (tiem - tuanThai) : 1;
            }



            // The value counts week boundaries crossed rather than elapsed days, so a dose in the
            // very next culture week after the start gives 1, the same as the floor.
            return weekOfYear;
        }


    }
}

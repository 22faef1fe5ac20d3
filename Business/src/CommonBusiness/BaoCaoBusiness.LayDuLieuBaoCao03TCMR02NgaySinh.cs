/*
 * Assembles a single SQL statement as text, binds named parameters from BaoCaoSearchBO, runs it
 * through the class's Query method and maps each row onto TCTEMau03TCMR. The text is built in a
 * fixed order: a facility-to-unit list picked by CAP_ID, a CTE of target counts per facility, one
 * data_temp CTE of daily dose counts shaped by LOAI_TY_LE, and a final SELECT that folds
 * facilities into units. LOAI_BAO_CAO and LOAI_NGAY_SINH do not pick whole queries. They splice
 * extra conditions into CASE expressions left open between string literals, so the fragments form
 * valid SQL only when appended in exactly this sequence.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Model;
using System.ServiceModel.Security;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        /// <summary>
        /// Builds and runs one Oracle query that returns a row per reporting unit plus a final
        /// total row, comparing target populations (by birth year relative to SearchParam.YEAR)
        /// with doses given between TU_NGAY and TOI_NGAY. CAP_ID picks the unit level, LOAI_TY_LE
        /// picks residents, visitors or both, LOAI_BAO_CAO picks the HINH_THUC_TIEM_CHUNG value,
        /// and LOAI_NGAY_SINH == 1 switches to an explicit birth-date range.
        /// </summary>
        public List<TCTEMau03TCMR> LayDuLieuBaoCao_03TCMR_02_NgaySinh(BaoCaoSearchBO SearchParam)
        {

            // Stays empty unless CAP_ID is 0 to 4, and cs_temp is built from it, so any other
            // level yields a query with no rows to select from in its first CTE.
            string P_COSO = "";

            // Every branch returns COSO_ID, TENCOSO and ID. The final SELECT groups by ID and
            // TENCOSO, so all facilities that share a unit collapse into one report row whose
            // counts are summed.
            switch (SearchParam.CAP_ID)
            {
                // At this level ID is the commune id for every facility, so rows stay apart only
                // by facility name; two facilities with the same name in one commune would merge.
                case 4:
                    // The commune level tests only IS_ACTIVE and the commune id, with no PHANLOAI
                    // or HINHTHUC condition, so every active facility in the commune is counted.
                    // The three columns must keep this order and count, because cs_temp appends
                    // its total row to this text with UNION ALL, which matches columns by
                    // position.
                    P_COSO = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
                    break;
                // Reports a district by commune. Only facilities with PHANLOAI = 0 and HINHTHUC =
                // 4 in the given province and district are counted.
                case 3:
                    // TENCOSO and ID come from XA, so the report row is the commune, not the
                    // facility. Only the facility's IS_ACTIVE flag is tested; XA itself has no
                    // active check at this level.
                    P_COSO = @" SELECT cs.COSO_ID,
                                x.TENXA TENCOSO,   
                                x.XA_ID ID
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE cs.XA_ID = x.XA_ID
                              AND cs.IS_ACTIVE =0
                              AND cs.HUYEN_ID    = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID
                              AND cs.PHANLOAI    = 0
                              AND cs.HINHTHUC = 4 ";
                    break;
                // Reports a province by district. The province match is applied to HUYEN and
                // joined on both HUYEN_ID and TINH_ID, so a district id reused in another province
                // is not picked up.
                case 2:
                    // Unlike the district level, no HINHTHUC condition applies here, so every
                    // active PHANLOAI = 0 facility of an active district is counted toward that
                    // district.
                    P_COSO = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID
                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID
                              AND COSOTIEMCHUNG.IS_ACTIVE =0
                              AND HUYEN.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                              --AND COSOTIEMCHUNG.HINHTHUC = 3
                              AND HUYEN.TINH_ID    = :P_TINH_ID";
                    break;
                // Reports a region by province; only provinces whose VUNG_MIEN equals
                // P_VUNG_MIEN_ID are included.
                case 1:
                    // Both the facility and the province must be active, so a facility in an
                    // inactive province drops out even when the facility itself is active.
                    P_COSO = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                                and TINH.IS_ACTIVE = 0
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
                    break;
                // Reports the whole country by province, with no parameter; the bound P_* values
                // are simply not referenced here.
                case 0:
                    // Because cs_temp comes from the facility join, a province with no active
                    // PHANLOAI = 0 facility gets no row at all. The outer join in the final SELECT
                    // can only keep units that cs_temp already holds.
                    P_COSO = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID
                              AND COSOTIEMCHUNG.PHANLOAI    = 0
                                and TINH.IS_ACTIVE = 0";
                    break;
            }
            // The fixed text below defines cs_temp and dt_temp and ends with a comma, so the next
            // fragment appended must open the data_temp CTE, and the final SELECT must come last.
            // For the targets, with P_Nam = 2024, te18 counts subjects born from 01/01/2022 up to
            // but not including 01/01/2024, VNNB12 counts those born 2019 through 2023, and te24
            // counts only those born in 2022. Subjects whose NGUNG_THEO_DOI is non-zero are left
            // out of every target, while a NULL value counts as 0 and keeps them in.
            string strSelect = "";
            // The extra cs_temp row with id 9999999999 and a NULL name carries the grand total.
            // The outer join always yields a row for it, and ORDER BY 1 puts it last because no
            // real id is that large. Its target columns come from the row that the final query
            // adds to dt_temp under that id, summing every facility's targets.
            strSelect = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                      (" + P_COSO + @"
                    UNION ALL
                      SELECT 9999999999, NULL, 9999999999 FROM dual
                      ),
                    dt_temp AS
                      (SELECT c.COSO_ID,
                        SUM(
                        CASE
                          WHEN d.ngay_sinh >= To_date('01/01/' || (:P_Nam - 2), 'dd/MM/yyyy' ) and d.ngay_sinh < To_date('01/01/' || (:P_Nam), 'dd/MM/yyyy' )
                          THEN 1
                          ELSE 0
                        END) te18,
                        SUM(
                        CASE
                          WHEN d.ngay_sinh >= To_date('01/01/' || (:P_Nam - 5), 'dd/MM/yyyy' ) and d.ngay_sinh < To_date('01/01/' || (:P_Nam), 'dd/MM/yyyy' )
                          THEN 1
                          ELSE 0
                        END) VNNB12,
                        SUM(
                        CASE
                          WHEN extract(YEAR FROM d.ngay_sinh) = :p_nam - 2
                          THEN 1
                          ELSE 0
                        END) te24
                      FROM DOI_TUONG_2 d,
                        cs_temp c
                      WHERE d.co_so_id = c.COSO_ID
                      AND d.IS_ACTIVE  = 0
                      AND  NVL(d.NGUNG_THEO_DOI,0) = 0 
                      GROUP BY c.COSO_ID
                      ),";

            // LOAI_TY_LE 1 counts only doses given at the subject's own facility (residents).
            // LOAI_TY_LE 2 counts only doses given at another facility (visitors). Any other value
            // stacks both with UNION ALL. Each branch must emit the same twelve dose columns in
            // the same order, because the outer query sums them by name from data_temp.
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // Each SUM(CASE WHEN ...) below is left open after its vaccine and dose
                // conditions. The following if-block appends more AND conditions into that same
                // WHEN before THEN is written, so the append order is what places each filter
                // inside the correct column.
                strSelect += @"
                    data_temp AS
                      (
                      -- Dia ban quan ly
                      SELECT c.coso_id,
                        TRUNC(l.ngay_tiem) ngay_tiem,
                        SUM(
                        CASE
                          WHEN ((l.vacxin_id     = 6
                          AND l.thu_tu_mui_tiem = 2)
                          OR (l.vacxin_id       = 10
                          AND l.thu_tu_mui_tiem = 1))";
                // When no birth-date range is given, each column filters on HINH_THUC_TIEM_CHUNG.
                // Value 1 also requires a birth year of at least P_Nam - 2 (P_Nam - 5 for the JE
                // columns), value 2 has no age limit, and any other LOAI_BAO_CAO accepts either of
                // the two. With P_Nam = 2024, value 1 keeps children born in 2022 or later for MR
                // and DPT, and in 2019 or later for JE.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    // This is the soi2 filter, appended right after the closing parenthesis of the
                    // vaccine-and-dose test. Every fragment starts with AND, so it becomes one
                    // more conjunct of the same WHEN and the CASE stays well formed.
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        // The age test compares birth years, not dates. With P_Nam = 2024 a child
                        // born on 31/12/2022 passes and one born on 31/12/2021 does not, whatever
                        // day the dose was given.
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        // The outer parentheses keep the OR inside this conjunct. Without them,
                        // AND would bind first, and a HINH_THUC 1 dose of any vaccine given to a
                        // young enough child would enter the column. A NULL HINH_THUC_TIEM_CHUNG
                        // matches neither side, so such a dose falls to ELSE 0.
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }

                // The _CS twin of each column adds l.co_so_id = d.co_so_id, meaning the dose was
                // recorded at the subject's own facility.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) soi2,

                        SUM(
                        CASE
                          WHEN ((l.vacxin_id     = 6
                          AND l.thu_tu_mui_tiem = 2)
                          OR (l.vacxin_id       = 10
                          AND l.thu_tu_mui_tiem = 1))
                          AND l.co_so_id        = d.co_so_id
            ";

                // This copy goes into soi2_CS, after its own-facility test. The branch's WHERE
                // clause already requires d.co_so_id = l.co_so_id, so in resident rows each _CS
                // sum comes out equal to its plain twin. The two differ only once visitor rows are
                // added in the combined mode.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }
                // DPT booster columns: every dose of vaccine 5 counts, whatever its dose number.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) soi2_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 5
                       ";

                // This is the dpt4 filter. With LOAI_BAO_CAO 1 and P_Nam = 2024, a child born in
                // 2023 who received two vaccine 5 doses of form 1 inside the window adds 2 to
                // dpt4, because each CASE counts dose rows, not children.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }
                // Closes dpt4 and opens dpt4_CS with only the vaccine test. Its own-facility
                // condition is written after the appended filter, in the literal that follows.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) dpt4,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 5
                       ";
                // This is the dpt4_CS filter. The literal before it ends right after vacxin_id =
                // 5, so both the appended text and the own-facility line that follows must open
                // with AND to chain onto that test.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }
                // The own-facility condition comes after the appended filter here, unlike the
                // other _CS columns; both are plain ANDed terms, so the order does not change the
                // result.
                strSelect += @"
                          AND l.co_so_id = d.co_so_id
                          THEN 1
                          ELSE 0
                        END) dpt4_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 1
";
                // The JE doses 1, 2 and 3 use the P_Nam - 5 age limit, matching the
                // five-birth-year VNNB12 target.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    // This is the vnnb1 filter. The JE age limit reaches three birth years further
                    // back than the MR and DPT limit. With P_Nam = 2024 and LOAI_BAO_CAO 1, a
                    // child born in 2019 passes here, whereas the MR and DPT columns would reject
                    // that birth year.
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                // Closes vnnb1 and opens vnnb1_CS. Each SUM ends with END and an alias that the
                // final SELECT reads by name, so renaming an alias here means renaming it in the
                // outer subquery and in the other branches as well.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb1,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 1
                          AND l.co_so_id        = d.co_so_id
";
                // vnnb1_CS takes the same filter, after its own-facility test. Editing the vnnb1
                // fragment without this one leaves the pair applying different form or age rules.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                // Each CASE yields 1 or 0 per joined dose row, and data_temp groups by facility
                // and truncated day, so each column holds the number of qualifying doses per
                // facility per day.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb1_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 2
";
                // This is the vnnb2 filter, for dose number 2 of vaccine 7. It uses the same P_Nam
                // - 5 window as dose 1, so both doses of one child are judged by one birth-year
                // limit.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb2,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 2
                          AND l.co_so_id        = d.co_so_id
";
                // This is the vnnb2_CS filter. Its own-facility condition was written into the
                // preceding literal, before this fragment.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb2_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 3
            ";

                // This is the vnnb3 filter, for dose number 3. In the final SELECT its target is
                // again VNNB12, the same five-year population used for doses 1 and 2.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb3,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 3
                          AND l.co_so_id        = d.co_so_id
        ";
                // This is the last appended filter of this branch, for vnnb3_CS. Everything after
                // it is written in full: the typhoid columns, the FROM list and the WHERE joins.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                // Typhoid (vaccine 9) columns take no HINH_THUC or age filter, so every completed
                // dose in the date window counts.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb3_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 9
                          THEN 1
                          ELSE 0
                        END) thuonghan,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 9
                          AND l.co_so_id   = d.co_so_id
                          THEN 1
                          ELSE 0
                        END) thuonghan_CS
                      FROM LICH_SU_TIEM_2 l,
                        DOI_TUONG_2 d,
                        cs_temp c
                      WHERE l.doi_tuong_id      = d.doi_tuong_2_id
                      AND d.co_so_id            = c.COSO_ID
                      AND d.co_so_id            = l.co_so_id
                      AND l.is_active           = 0  AND d.is_active           = 0 ";
                // With a birth-date range, that range replaces the per-column age limits and
                // applies once to every column. HINH_THUC is filtered only for LOAI_BAO_CAO 1 or
                // 2; any other value takes both forms. TRUNC drops the time of day, so births on
                // the last day of the range are included.
                if (SearchParam.LOAI_NGAY_SINH == 1)
                {
                    // The NGAYSINH bounds are bound as given and parsed with DD/MM/YYYY, so
                    // 01/01/2023 to 31/12/2023 keeps every birth in 2023. Because this condition
                    // sits in WHERE and not in a CASE, it also limits the typhoid columns, which
                    // take no filter of their own in the other mode.
                    strSelect += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                    // With a birth range, a LOAI_BAO_CAO other than 1 or 2 adds no HINH_THUC
                    // condition at all. Doses with any form value are then counted, including NULL
                    // or values other than 1 and 2. The per-column mode, by contrast, accepts only
                    // 1 or 2.
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += " AND l.HINH_THUC_TIEM_CHUNG = 1";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }

                }
                // Only doses with trang_thai_mui_tiem = 2 are counted. The lower bound is moved
                // back to 1 January of p_Tu_Ngay's year, and the upper bound is the day after
                // p_Toi_Ngay, exclusive, so doses at any time on the last day are kept. Example:
                // 15/03/2024 to 20/03/2024 fetches from 01/01/2024 up to 21/03/2024 00:00.
                strSelect += @"
                      AND l.trang_thai_mui_tiem = 2
                      AND d.is_active           = 0
                      AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')
                      AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      GROUP BY c.coso_id,
                        TRUNC(l.ngay_tiem)
                     )                                                                                                                                                                                                                                           
            ";

            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                // Visitors are grouped by the facility that gave the dose (l.co_so_id joined to
                // cs_temp), not the subject's home facility, and only where these two differ.
                // Their counts go only into the _CS columns; the plain columns are fixed at 0 so
                // they stay in line with the resident branch.
                strSelect += @" 
                    data_temp AS
                      (
                          -- Doi tuong cho khac den co so tiem
                      SELECT c.coso_id,
                        TRUNC(l.ngay_tiem) ngay_tiem,
                        0 soi2,
                        SUM(
                        CASE
                          WHEN ((l.vacxin_id     = 6
                          AND l.thu_tu_mui_tiem = 2)
                          OR (l.vacxin_id       = 10
                          AND l.thu_tu_mui_tiem = 1))
";
                // This is the visitor soi2_CS filter. Visitor rows get filters only in their _CS
                // columns, because the plain columns are literal zeros with no CASE to extend.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }

                // The visitor DPT column uses the P_Nam - 2 age limit, as the resident DPT columns
                // do.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) soi2_CS,
                        0 dpt4,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 5
                  ";
                // This is the visitor dpt4_CS filter. As for residents, vaccine 5 counts on every
                // dose number, with the P_Nam - 2 birth-year limit under LOAI_BAO_CAO 1.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) dpt4_CS,
                        0 vnnb1,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 1
";
                // This is the visitor vnnb1_CS filter. Example: with P_Nam = 2024 and LOAI_BAO_CAO
                // 1, a child born in 2020 whose home facility is A gets a first JE dose at B. That
                // dose adds 1 to B's vnnb1_CS and nothing to A's row.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb1_CS,
                        0 vnnb2,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 2
            ";

                // This is the visitor vnnb2_CS filter, with the same P_Nam - 5 limit as the first
                // dose.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb2_CS,
                        0 vnnb3,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 3
            ";

                // This is the visitor vnnb3_CS filter and the last appended one of this branch.
                // After it, the typhoid column, FROM list and joins are written in full.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }

                // Visitor typhoid counts carry the co_so_id inequality both in the CASE and in
                // WHERE. Every joined visitor row therefore meets it, and thuonghan_CS counts each
                // visitor typhoid dose in the window.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb3_CS,
                        0 thuonghan,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 9
                          AND l.co_so_id  != d.co_so_id
                          THEN 1
                          ELSE 0
                        END) thuonghan_CS
                      FROM LICH_SU_TIEM_2 l,
                        cs_temp c,
                        DOI_TUONG_2 d
                      WHERE l.co_so_id          = c.COSO_ID
                      AND l.doi_tuong_id        = d.doi_tuong_2_id
                      AND l.co_so_id           != d.co_so_id
                      AND l.is_active           = 0 AND d.is_active           = 0 ";
                // The same birth-date and HINH_THUC handling as the resident branch, applied to
                // visitor doses.
                if (SearchParam.LOAI_NGAY_SINH == 1)
                {
                    // The birth range is tested on the visitor's own NGAY_SINH, so a dosing
                    // facility counts only visitors born inside it. As in the resident branch,
                    // this also reaches the typhoid column.
                    strSelect += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }

                }
                // The same year-start-to-end-day dose window as the resident branch, so the outer
                // date filter can be applied uniformly.
                strSelect += @" AND l.trang_thai_mui_tiem = 2
                      AND d.is_active           = 0
                      AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')
                      AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      GROUP BY c.coso_id,
                        TRUNC(l.ngay_tiem)
                      ) ";
            }
            else
            {
                // The combined mode repeats the resident SELECT and then the visitor SELECT under
                // one UNION ALL. A facility can therefore have two data_temp rows for the same
                // day, and the outer query adds them together.
                strSelect += @"  data_temp AS
                      (
                      -- Dia ban quan ly
                      SELECT c.coso_id,
                        TRUNC(l.ngay_tiem) ngay_tiem,
                        SUM(
                        CASE
                          WHEN ((l.vacxin_id     = 6
                          AND l.thu_tu_mui_tiem = 2)
                          OR (l.vacxin_id       = 10
                          AND l.thu_tu_mui_tiem = 1))
                ";
                // The resident half repeats the LOAI_TY_LE 1 text, column for column. A change to
                // a resident column there has to be made here too, or the resident mode and the
                // combined mode give different resident counts.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) soi2,

                        SUM(
                        CASE
                          WHEN ((l.vacxin_id     = 6
                          AND l.thu_tu_mui_tiem = 2)
                          OR (l.vacxin_id       = 10
                          AND l.thu_tu_mui_tiem = 1))
                          AND l.co_so_id        = d.co_so_id
                ";

                // This is soi2_CS in the resident half. In combined output this column also gains
                // visitor doses. If facility A gave 10 MR doses to its own subjects and 3 to
                // visitors, A's row shows MR = 10 and MR_CS = 13.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) soi2_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 5
                           ";

                // This is the dpt4 filter of the resident half. Because the visitor half writes a
                // literal 0 for dpt4, DPT4 in combined output counts resident doses only.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) dpt4,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 5
                        ";
                // This is the dpt4_CS filter of the resident half. It is again placed before the
                // own-facility line that the next literal writes.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }
                strSelect += @"
                          AND l.co_so_id = d.co_so_id
                          THEN 1
                          ELSE 0
                        END) dpt4_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 1
                ";
                // This is vnnb1 in the resident half, with the same P_Nam - 5 limit as the
                // resident mode.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb1,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 1
                          AND l.co_so_id        = d.co_so_id
                ";
                // This is the vnnb1_CS filter of the resident half, placed after its own-facility
                // condition.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb1_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 2
                ";
                // This is the vnnb2 filter of the resident half, for dose number 2.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb2,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 2
                          AND l.co_so_id        = d.co_so_id
            ";
                // This is the vnnb2_CS filter of the resident half.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb2_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 3
                ";

                // This is the vnnb3 filter of the resident half, for dose number 3.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb3,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 3
                          AND l.co_so_id        = d.co_so_id
                ";
                // This is vnnb3_CS of the resident half, the last appended filter before that
                // half's typhoid columns and joins.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                // The resident half's typhoid pair and WHERE joins match the LOAI_TY_LE 1 branch.
                // This text does not close data_temp, because the birth filter, dose window, GROUP
                // BY and UNION ALL still follow inside it.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb3_CS,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 9
                          THEN 1
                          ELSE 0
                        END) thuonghan,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 9
                          AND l.co_so_id   = d.co_so_id
                          THEN 1
                          ELSE 0
                        END) thuonghan_CS
                      FROM LICH_SU_TIEM_2 l,
                        DOI_TUONG_2 d,
                        cs_temp c
                      WHERE l.doi_tuong_id      = d.doi_tuong_2_id
                      AND d.co_so_id            = c.COSO_ID
                      AND d.co_so_id            = l.co_so_id
                      AND l.is_active           = 0  AND d.is_active           = 0 
                    ";
                // Birth-date range filter for the resident half of the combined query.
                if (SearchParam.LOAI_NGAY_SINH == 1)
                {
                    // This birth range covers only the resident half. The visitor half appends its
                    // own copy further down, and leaving either copy out would let that half
                    // ignore NGAYSINH_TU_NGAY and NGAYSINH_TOI_NGAY.
                    strSelect += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }

                }

                // Closes the resident half. The UNION ALL that follows needs the visitor SELECT to
                // have matching column count and order: soi2, soi2_CS, dpt4, dpt4_CS, vnnb1..vnnb3
                // with their _CS twins, thuonghan, thuonghan_CS.
                strSelect += @"
                      AND l.trang_thai_mui_tiem = 2
                      AND d.is_active           = 0
                      AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')
                      AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      GROUP BY c.coso_id,
                        TRUNC(l.ngay_tiem)



                      UNION ALL
                      -- Doi tuong cho khac den co so tiem
                      SELECT c.coso_id,
                        TRUNC(l.ngay_tiem) ngay_tiem,
                        0 soi2,
                        SUM(
                        CASE
                          WHEN ((l.vacxin_id     = 6
                          AND l.thu_tu_mui_tiem = 2)
                          OR (l.vacxin_id       = 10
                          AND l.thu_tu_mui_tiem = 1))
";
                // This is the first visitor filter of the combined query, for soi2_CS. A subject
                // of facility A dosed at B never appears in A's row, because the resident half
                // requires matching facilities. That dose is counted only here, in B's _CS column.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) soi2_CS,
                        0 dpt4,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 5
                      ";
                // This is the visitor dpt4_CS filter of the combined query, with the P_Nam - 2
                // limit.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 2)) ";
                    }
                }

                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) dpt4_CS,
                        0 vnnb1,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 1
";

                // This is the visitor vnnb1_CS filter of the combined query, with the P_Nam - 5
                // limit.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb1_CS,
                        0 vnnb2,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 2
";
                // This is the visitor vnnb2_CS filter of the combined query.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb2_CS,
                        0 vnnb3,
                        SUM(
                        CASE
                          WHEN l.vacxin_id      = 7
                          AND l.thu_tu_mui_tiem = 3
";

                // This is the visitor vnnb3_CS filter and the last appended column filter of the
                // combined query.
                if (SearchParam.LOAI_NGAY_SINH != 1)
                {
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }
                    else
                    {
                        strSelect += @" AND ((l.HINH_THUC_TIEM_CHUNG = 2 ) or (l.HINH_THUC_TIEM_CHUNG = 1 and extract(YEAR FROM d.ngay_sinh) >= :p_nam - 5)) ";
                    }
                }

                // In combined output, THUONGHAN counts residents' typhoid doses given at their own
                // facility. THUONGHAN_CS adds to that the visitors' typhoid doses given at the
                // facility.
                strSelect += @"
                          THEN 1
                          ELSE 0
                        END) vnnb3_CS,
                        0 thuonghan,
                        SUM(
                        CASE
                          WHEN l.vacxin_id = 9
                          AND l.co_so_id  != d.co_so_id
                          THEN 1
                          ELSE 0
                        END) thuonghan_CS
                      FROM LICH_SU_TIEM_2 l,
                        cs_temp c,
                        DOI_TUONG_2 d
                      WHERE l.co_so_id          = c.COSO_ID
                      AND l.doi_tuong_id        = d.doi_tuong_2_id
                      AND l.co_so_id           != d.co_so_id
                      AND l.is_active           = 0  AND d.is_active           = 0 ";
                // Birth-date range filter for the visitor half of the combined query.
                if (SearchParam.LOAI_NGAY_SINH == 1)
                {
                    // This is the birth range for the visitor half. Together with the resident
                    // copy, it makes both sides of the UNION ALL keep the same births.
                    strSelect += " AND (TRUNC(d.NGAY_SINH) BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/YYYY') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/YYYY') ) ";
                    if (SearchParam.LOAI_BAO_CAO == 1)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 1 ";
                    }
                    else if (SearchParam.LOAI_BAO_CAO == 2)
                    {
                        strSelect += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                    }

                }
                // Closes data_temp for the combined mode. Example for the final SELECT: with
                // p_Tu_Ngay 15/03/2024 and p_Toi_Ngay 20/03/2024, unit rows count doses from 15 to
                // 20 March, while the total row counts 1 January to 20 March. The total can
                // therefore exceed the sum of the unit rows whenever doses fall earlier in the
                // year.
                strSelect += @" AND l.trang_thai_mui_tiem = 2
                      AND d.is_active           = 0
                      AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')
                      AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      GROUP BY c.coso_id,
                        TRUNC(l.ngay_tiem)
                      ) ";
            }
            // Per-unit rows take only data_temp days from p_Tu_Ngay through the day after
            // p_Toi_Ngay. The total row sums all of data_temp with no date filter, so it covers
            // everything back to 1 January of p_Tu_Ngay's year. Both outer joins use (+) on the
            // cs_temp side, so a unit with no doses or no targets still appears, with NVL turning
            // its missing sums into 0.
            strSelect += @" SELECT c.id,
                      c.TENCOSO TEN_DIA_PHUONG,
                      NVL(SUM(dt_temp.Te18),0) SO_TRE_18_THANG,
                      NVL(SUM(soi2),0) MR,
                      NVL(SUM(soi2_CS),0) MR_CS,
                      NVL(SUM(dpt4),0) DPT4,
                      NVL(SUM(dpt4_CS),0) DPT4_CS,
                      NVL(SUM(dt_temp.VNNB12),0) SO_DOI_TUONG_TIEM_VNNB_1_2,
                      NVL(SUM(vnnb1),0) VNNB1,
                      NVL(SUM(vnnb1_CS),0) VNNB1_CS,
                      NVL(SUM(vnnb2),0) VNNB2,
                      NVL(SUM(vnnb2_CS),0) VNNB2_CS,
                      NVL(SUM(dt_temp.VNNB12),0) SO_DOI_TUONG_TIEM_VNNB_3,
                      NVL(SUM(vnnb3),0) VNNB3,
                      NVL(SUM(vnnb3_CS),0) VNNB3_CS,
                      NVL(SUM(dt_temp.te24),0) SO_DOI_TUONG_TIEM_THUONG_HAN,
                      NVL(SUM(thuonghan),0) THUONGHAN,
                      NVL(SUM(thuonghan_CS),0) THUONGHAN_CS
                    FROM
                      (SELECT coso_id,
                        SUM(soi2) soi2,
                        SUM(soi2_CS) soi2_CS,
                        SUM(dpt4) dpt4,
                        SUM(dpt4_CS) dpt4_CS,
                        SUM(vnnb1) vnnb1,
                        SUM(vnnb1_CS) vnnb1_CS,
                        SUM(vnnb2) vnnb2,
                        SUM(vnnb2_CS) vnnb2_CS,
                        SUM(vnnb3) vnnb3,
                        SUM(vnnb3_CS) vnnb3_CS,
                        SUM(thuonghan) thuonghan,
                        SUM(thuonghan_CS) thuonghan_CS
                      FROM data_temp
                      WHERE ngay_tiem BETWEEN to_date(:p_Tu_Ngay,'dd/mm/rrrr') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      GROUP BY coso_id
                      UNION ALL
                      SELECT 9999999999 coso_id,
                        SUM(soi2) soi2,
                        SUM(soi2_CS) soi2_CS,
                        SUM(dpt4) dpt4,
                        SUM(dpt4_CS) dpt4_CS,
                        SUM(vnnb1) vnnb1,
                        SUM(vnnb1_CS) vnnb1_CS,
                        SUM(vnnb2) vnnb2,
                        SUM(vnnb2_CS) vnnb2_CS,
                        SUM(vnnb3) vnnb3,
                        SUM(vnnb3_CS) vnnb3_CS,
                        SUM(thuonghan) thuonghan,
                        SUM(thuonghan_CS) thuonghan_CS
                      FROM data_temp
                      ) dt,
                      cs_temp c,
                      (SELECT coso_id, te18, VNNB12, te24 FROM dt_temp
                      UNION ALL
                      SELECT 9999999999, SUM(te18), SUM(VNNB12), SUM(te24) FROM dt_temp) dt_temp
                    WHERE dt.coso_id(+)    = c.coso_id
                    AND dt_temp.coso_id(+) = c.coso_id
                    GROUP BY c.id,
                      c.TENCOSO
                    ORDER BY 1
                      ";


            // Parameters are bound by name. All location and date values are added whatever the
            // level, and the SQL uses only those it references.
            Dapper.DynamicParameters param = new Dapper.DynamicParameters();
            // P_XA_ID is read only by the commune-level facility list.
            param.Add("P_XA_ID", SearchParam.XA_ID);
            // The SQL converts p_Tu_Ngay with to_date and 'dd/mm/rrrr'. data_temp starts at that
            // date's year start, and the unit rows start at the date itself.
            param.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            // p_Toi_Ngay feeds data_temp's exclusive upper bound and the outer BETWEEN. Because
            // data_temp already stops before the day after it, the BETWEEN admits no later day.
            param.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // YEAR drives every birth window. With 2024, the targets and age limits are built from
            // the years 2019, 2022 and 2024.
            param.Add("P_NAM", SearchParam.YEAR);
            // P_TINH_ID is read at the district and province levels, CAP_ID 3 and 2.
            param.Add("P_TINH_ID", SearchParam.TINH_ID);
            // P_HUYEN_ID is read only at CAP_ID 3.
            param.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            // P_VUNG_MIEN_ID is read only at CAP_ID 1.
            param.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            // The birth-date parameters are added only when the SQL contains :NGAYSINH_TU_NGAY and
            // :NGAYSINH_TOI_NGAY, that is, only when LOAI_NGAY_SINH == 1. Both are strings parsed
            // as DD/MM/YYYY.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                param.Add("NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                param.Add("NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }

            // Rows map onto TCTEMau03TCMR by column alias, so renaming any alias in the final
            // SELECT leaves that property unset.
            var result = Query<TCTEMau03TCMR>(strSelect, param).ToList();
            if (result != null)
            {
                return result;
            }
            // On this path callers still receive a list, not null.
            return new List<TCTEMau03TCMR>();

        }
    }
}

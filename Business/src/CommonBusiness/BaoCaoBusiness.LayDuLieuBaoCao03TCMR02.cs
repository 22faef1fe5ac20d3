/*
 * Builds and runs one Oracle query that fills the per-area vaccination report rows
 * (TCTEMau03TCMR), one row per area plus one total row. The SQL is built from text pieces: CAP_ID
 * picks the facility-to-area mapping for the cs_temp CTE, and dt_temp counts the registered
 * subjects in three birth cohorts per facility. LOAI_TY_LE picks which dose rows go into
 * data_temp, and LOAI_BAO_CAO can narrow them by HINH_THUC_TIEM_CHUNG. The final SELECT then sums
 * facility rows into areas. Dapper binds the named parameters, and the inherited Query helper maps
 * the columns to TCTEMau03TCMR by their aliases.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using DAL;
using Business.Business;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// SearchParam supplies the level (CAP_ID), the area keys, the date range (TU_NGAY,
        /// TOI_NGAY), the cohort year (YEAR), the rate type (LOAI_TY_LE) and the report type
        /// (LOAI_BAO_CAO). The result has one row per area ID and name in cs_temp, plus a row with
        /// id 9999999999 and a null name that holds the totals.
        /// </summary>
        public List<TCTEMau03TCMR> LayDuLieuBaoCao_03TCMR_02(BaoCaoSearchBO SearchParam)
        {
            // sqlCoSo must select exactly three columns in this order: COSO_ID, TENCOSO and ID.
            // The sentinel row appended later by UNION ALL has the same three columns, so both
            // parts of cs_temp line up.
            var sqlCoSo = "";
            if (SearchParam.CAP_ID == 4)
            {
                // At level 4 the report lists individual facilities of one commune. ID is the
                // commune's XA_ID and is shared by all of them, so the final GROUP BY on id and
                // TENCOSO keeps one row per facility name.
                sqlCoSo = "SELECT COSO_ID,\r\n                                TENCOSO,   \r\n                                XA_ID ID\r\n                              FROM COSOTIEMCHUNG\r\n                              WHERE IS_ACTIVE =0\r\n                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID";
            }
            else if (SearchParam.CAP_ID == 3)
            {
                // At level 3 each facility row carries its commune's name and ID, so the final
                // GROUP BY on the commune ID and name adds up all qualifying facilities of a
                // commune. Only facilities with PHANLOAI = 0 and HINHTHUC = 4 in the given
                // district and province are included.
                sqlCoSo = " SELECT cs.COSO_ID,\r\n                                x.TENXA TENCOSO,   \r\n                                x.XA_ID ID\r\n                              FROM COSOTIEMCHUNG cs, XA x\r\n                              WHERE cs.XA_ID = x.XA_ID\r\n                              AND cs.IS_ACTIVE =0\r\n                              AND cs.HUYEN_ID    = :P_HUYEN_ID\r\n                              AND cs.TINH_ID = :P_TINH_ID\r\n                              AND cs.PHANLOAI    = 0\r\n                              AND cs.HINHTHUC = 4 ";
            }
            else if (SearchParam.CAP_ID == 2)
            {
                // At level 2 facilities are mapped to their district through both HUYEN_ID and
                // TINH_ID, since the join matches on the pair. The HINHTHUC condition is commented
                // out inside the SQL, so every PHANLOAI = 0 facility of the province counts.
                sqlCoSo = "SELECT COSOTIEMCHUNG.COSO_ID,\r\n                                HUYEN.TENHUYEN TENCOSO,   \r\n                                HUYEN.HUYEN_ID ID\r\n                              FROM COSOTIEMCHUNG, HUYEN\r\n                              WHERE COSOTIEMCHUNG.HUYEN_ID    = HUYEN.HUYEN_ID\r\n                              AND COSOTIEMCHUNG.TINH_ID    = HUYEN.TINH_ID\r\n                              AND COSOTIEMCHUNG.IS_ACTIVE =0\r\n                              AND HUYEN.IS_ACTIVE =0\r\n                              AND COSOTIEMCHUNG.PHANLOAI    = 0\r\n                              --AND COSOTIEMCHUNG.HINHTHUC = 3\r\n                              AND HUYEN.TINH_ID    = :P_TINH_ID";
            }
            else if (SearchParam.CAP_ID == 1)
            {
                // At level 1 facilities are mapped to their province, limited to the provinces
                // whose VUNG_MIEN equals P_VUNG_MIEN_ID.
                sqlCoSo = "SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID\r\n                            FROM COSOTIEMCHUNG, TINH\r\n                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0\r\n                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID\r\n                                and TINH.IS_ACTIVE = 0\r\n                              AND COSOTIEMCHUNG.PHANLOAI    = 0\r\n                                AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID";
            }
            else if (SearchParam.CAP_ID == 0)
            {
                // Level 0 is the same as level 1 without the region filter, so every active
                // province appears.
                sqlCoSo = "SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID\r\n                            FROM COSOTIEMCHUNG, TINH\r\n                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0\r\n                                AND COSOTIEMCHUNG.TINH_ID    = TINH.TINH_ID\r\n                              AND COSOTIEMCHUNG.PHANLOAI    = 0\r\n                                and TINH.IS_ACTIVE = 0";
            }
            var sqlMain = "";
            // The UNION ALL sentinel row gives cs_temp a row with COSO_ID and ID 9999999999 and a
            // null name; the final query joins the total figures to it. dt_temp counts active
            // subjects in DOI_TUONG_2 whose NGUNG_THEO_DOI is null or 0. With P_Nam = N, te18
            // counts births from 1 July of N-2 up to but not including 1 July of N-1, VNNB12
            // counts births in year N-1, and te24 counts births in year N-2.
            sqlMain = "WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap\r\n                      ("
                      + sqlCoSo +
                      "\r\n                    UNION ALL\r\n                      SELECT 9999999999, NULL, 9999999999 FROM dual\r\n                      ),\r\n                    dt_temp AS\r\n                      (SELECT c.COSO_ID,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN d.ngay_sinh >= To_date('01/07/' || (:P_Nam - 2), 'dd/MM/yyyy' ) and d.ngay_sinh < To_date('01/07/' || (:P_Nam - 1), 'dd/MM/yyyy' )\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) te18,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN d.ngay_sinh >= To_date('01/01/' || (:P_Nam - 1), 'dd/MM/yyyy' ) and d.ngay_sinh < To_date('01/01/' || (:P_Nam), 'dd/MM/yyyy' )\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) VNNB12,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN extract(YEAR FROM d.ngay_sinh) = :p_nam - 2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) te24\r\n                      FROM DOI_TUONG_2 d,\r\n                        cs_temp c\r\n                      WHERE d.co_so_id = c.COSO_ID\r\n                      AND d.IS_ACTIVE  = 0\r\n                      AND  NVL(d.NGUNG_THEO_DOI,0) = 0 \r\n                      GROUP BY c.COSO_ID\r\n                      ),";
            // LOAI_TY_LE chooses where doses are counted. With 1, doses are given to subjects
            // registered at the listed facilities. With 2, doses are given at the listed
            // facilities to subjects registered elsewhere. Any other value counts both, combined
            // by UNION ALL.
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // In this branch, data_temp rows come from subjects whose own facility is in
                // cs_temp, wherever the dose was given. Each plain column counts all such doses,
                // and its _CS twin counts only doses given at the subject's own facility
                // (l.co_so_id = d.co_so_id). For example, a second vacxin 6 dose given elsewhere
                // adds 1 to soi2 and 0 to soi2_CS. dpt4 counts every vacxin 5 dose, because its
                // thu_tu_mui_tiem condition is commented out.
                sqlMain +=
                    "\r\n                    data_temp AS\r\n                      (\r\n                      -- Dia ban quan ly\r\n                      SELECT c.coso_id,\r\n                        TRUNC(l.ngay_tiem) ngay_tiem,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN (l.vacxin_id     = 6\r\n                          AND l.thu_tu_mui_tiem = 2)\r\n                          OR (l.vacxin_id       = 10\r\n                          AND l.thu_tu_mui_tiem = 1)\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) soi2,\r\n\r\n                        SUM(\r\n                        CASE\r\n                          WHEN ((l.vacxin_id     = 6\r\n                          AND l.thu_tu_mui_tiem = 2)\r\n                          OR (l.vacxin_id       = 10\r\n                          AND l.thu_tu_mui_tiem = 1))\r\n                          AND l.co_so_id        = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) soi2_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 5\r\n                            --AND l.thu_tu_mui_tiem = 4\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) dpt4,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 5\r\n                            --AND l.thu_tu_mui_tiem = 4\r\n                          AND l.co_so_id = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) dpt4_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb1,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 1\r\n                          AND l.co_so_id        = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb1_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb2,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 2\r\n                          AND l.co_so_id        = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb2_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb3,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 3\r\n                          AND l.co_so_id        = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb3_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 9\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) thuonghan,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 9\r\n                          AND l.co_so_id   = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) thuonghan_CS\r\n                      FROM LICH_SU_TIEM_2 l,\r\n                        DOI_TUONG_2 d,\r\n                        cs_temp c\r\n                      WHERE l.doi_tuong_id      = d.doi_tuong_2_id\r\n                      AND d.co_so_id            = c.COSO_ID\r\n                      AND l.is_active           = 0 ";
                // LOAI_BAO_CAO 1 or 2 limits doses to that HINH_THUC_TIEM_CHUNG value. Any other
                // value adds no condition, so doses of every kind are counted.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    sqlMain += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    sqlMain += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                // Only doses with trang_thai_mui_tiem = 2 and an active subject count. The lower
                // bound is 1 January of the year of p_Tu_Ngay, not p_Tu_Ngay itself, so data_temp
                // holds the whole year up to the end date for the total row. Adding one day to
                // p_Toi_Ngay with a strict less-than includes doses at any time on the end date.
                // Rows are grouped per facility and calendar day, so the final query can filter
                // them by date again.
                sqlMain += "\r\n                      AND l.trang_thai_mui_tiem = 2\r\n                      AND d.is_active           = 0\r\n                      AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')\r\n                      AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY\r\n                      GROUP BY c.coso_id,\r\n                        TRUNC(l.ngay_tiem)\r\n                     )\r\n            ";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                // In this branch each dose is attributed to the facility that gave it (l.co_so_id
                // in cs_temp), and only doses whose subject is registered at a different facility
                // are kept. The plain columns are fixed at 0 and every count goes into the _CS
                // columns. Their column order matches the other branch, which the UNION ALL in the
                // combined case depends on.
                sqlMain += " \r\n                    data_temp AS\r\n                      (\r\n                          -- Doi tuong cho khac den co so tiem\r\n                      SELECT c.coso_id,\r\n                        TRUNC(l.ngay_tiem) ngay_tiem,\r\n                        0 soi2,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN (l.vacxin_id     = 6\r\n                          AND l.thu_tu_mui_tiem = 2)\r\n                          OR (l.vacxin_id       = 10\r\n                          AND l.thu_tu_mui_tiem = 1)\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) soi2_CS,\r\n                        0 dpt4,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 5\r\n                            --AND l.thu_tu_mui_tiem = 4\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) dpt4_CS,\r\n                        0 vnnb1,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb1_CS,\r\n                        0 vnnb2,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb2_CS,\r\n                        0 vnnb3,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb3_CS,\r\n                        0 thuonghan,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 9\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) thuonghan_CS\r\n                      FROM LICH_SU_TIEM_2 l,\r\n                        cs_temp c,\r\n                        DOI_TUONG_2 d\r\n                      WHERE l.co_so_id          = c.COSO_ID\r\n                      AND l.doi_tuong_id        = d.doi_tuong_2_id\r\n                      AND l.co_so_id           != d.co_so_id\r\n                      AND l.is_active           = 0 ";
                // The same optional HINH_THUC_TIEM_CHUNG filter as in the first branch, added here
                // to the other-facility subquery.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    sqlMain += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    sqlMain += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                // The same status, active-subject and date conditions as in the first branch. The
                // subquery also closes the data_temp CTE here.
                sqlMain += " AND l.trang_thai_mui_tiem = 2\r\n                      AND d.is_active           = 0\r\n                      AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')\r\n                      AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY\r\n                      GROUP BY c.coso_id,\r\n                        TRUNC(l.ngay_tiem)\r\n                      ) ";
            }
            else
            {
                // In the combined case data_temp starts with the same own-subject subquery as when
                // LOAI_TY_LE is 1. Its status and date conditions and its UNION ALL part are
                // appended below.
                sqlMain += "  data_temp AS\r\n                      (\r\n                      -- Dia ban quan ly\r\n                      SELECT c.coso_id,\r\n                        TRUNC(l.ngay_tiem) ngay_tiem,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN (l.vacxin_id     = 6\r\n                          AND l.thu_tu_mui_tiem = 2)\r\n                          OR (l.vacxin_id       = 10\r\n                          AND l.thu_tu_mui_tiem = 1)\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) soi2,\r\n\r\n                        SUM(\r\n                        CASE\r\n                          WHEN ((l.vacxin_id     = 6\r\n                          AND l.thu_tu_mui_tiem = 2)\r\n                          OR (l.vacxin_id       = 10\r\n                          AND l.thu_tu_mui_tiem = 1))\r\n                          AND l.co_so_id        = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) soi2_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 5\r\n                            --AND l.thu_tu_mui_tiem = 4\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) dpt4,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 5\r\n                            --AND l.thu_tu_mui_tiem = 4\r\n                          AND l.co_so_id = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) dpt4_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb1,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 1\r\n                          AND l.co_so_id        = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb1_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb2,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 2\r\n                          AND l.co_so_id        = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb2_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb3,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 3\r\n                          AND l.co_so_id        = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb3_CS,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 9\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) thuonghan,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 9\r\n                          AND l.co_so_id   = d.co_so_id\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) thuonghan_CS\r\n                      FROM LICH_SU_TIEM_2 l,\r\n                        DOI_TUONG_2 d,\r\n                        cs_temp c\r\n                      WHERE l.doi_tuong_id      = d.doi_tuong_2_id\r\n                      AND d.co_so_id            = c.COSO_ID\r\n                      AND l.is_active           = 0\r\n                    ";
                // The optional filter here applies only to the own-subject subquery. The
                // other-facility subquery gets its own copy further down.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    sqlMain += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    sqlMain += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                // After the own-subject GROUP BY, UNION ALL appends the other-facility subquery,
                // whose plain columns are 0. A facility and day can then appear twice in
                // data_temp, and the later SUMs add the two rows together. For example, soi2_CS
                // for one facility adds its own subjects' doses given there to the doses it gave
                // to subjects from elsewhere.
                sqlMain += "\r\n                      AND l.trang_thai_mui_tiem = 2\r\n                      AND d.is_active           = 0\r\n                      AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')\r\n                      AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY\r\n                      GROUP BY c.coso_id,\r\n                        TRUNC(l.ngay_tiem)\r\n\r\n\r\n\r\n                      UNION ALL\r\n                      -- Doi tuong cho khac den co so tiem\r\n                      SELECT c.coso_id,\r\n                        TRUNC(l.ngay_tiem) ngay_tiem,\r\n                        0 soi2,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN (l.vacxin_id     = 6\r\n                          AND l.thu_tu_mui_tiem = 2)\r\n                          OR (l.vacxin_id       = 10\r\n                          AND l.thu_tu_mui_tiem = 1)\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) soi2_CS,\r\n                        0 dpt4,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 5\r\n                            --AND l.thu_tu_mui_tiem = 4\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) dpt4_CS,\r\n                        0 vnnb1,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 1\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb1_CS,\r\n                        0 vnnb2,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 2\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb2_CS,\r\n                        0 vnnb3,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id      = 7\r\n                          AND l.thu_tu_mui_tiem = 3\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) vnnb3_CS,\r\n                        0 thuonghan,\r\n                        SUM(\r\n                        CASE\r\n                          WHEN l.vacxin_id = 9\r\n                          THEN 1\r\n                          ELSE 0\r\n                        END) thuonghan_CS\r\n                      FROM LICH_SU_TIEM_2 l,\r\n                        cs_temp c,\r\n                        DOI_TUONG_2 d\r\n                      WHERE l.co_so_id          = c.COSO_ID\r\n                      AND l.doi_tuong_id        = d.doi_tuong_2_id\r\n                      AND l.co_so_id           != d.co_so_id\r\n                      AND l.is_active           = 0 ";
                // This is the filter for the other-facility half of the combined data_temp. It
                // must match the one above so that both halves cover the same kind of doses.
                if (SearchParam.LOAI_BAO_CAO == 1)
                {
                    sqlMain += " AND l.HINH_THUC_TIEM_CHUNG = 1 ";
                }
                else if (SearchParam.LOAI_BAO_CAO == 2)
                {
                    sqlMain += " AND l.HINH_THUC_TIEM_CHUNG = 2 ";
                }
                // This closes both the second subquery and the data_temp CTE, so the final SELECT
                // appended next can follow directly.
                sqlMain += " AND l.trang_thai_mui_tiem = 2\r\n                      AND d.is_active           = 0\r\n                      AND l.ngay_tiem          >= TRUNC(to_date(:p_Tu_Ngay,'dd/mm/rrrr'),'year')\r\n                      AND l.ngay_tiem           < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY\r\n                      GROUP BY c.coso_id,\r\n                        TRUNC(l.ngay_tiem)\r\n                      ) ";
            }
            // The grand-total branch has no ngay_tiem filter, so it sums all of data_temp: from 1
            // January of the start date's year up to the end date. The per-area branch keeps only
            // Tu_Ngay to Toi_Ngay. With Tu_Ngay in March, the total row therefore also counts
            // January and February doses while the area rows do not. The total row is joined
            // through the sentinel coso_id 9999999999, which dt_temp's cohort sizes also carry as
            // their sum over all facilities, and NVL turns missing sums into 0 for areas with no
            // doses.
            sqlMain += " SELECT c.id,\r\n                      c.TENCOSO TEN_DIA_PHUONG,\r\n                      NVL(SUM(dt_temp.Te18),0) SO_TRE_18_THANG,\r\n                      NVL(SUM(soi2),0) MR,\r\n                      NVL(SUM(soi2_CS),0) MR_CS,\r\n                      NVL(SUM(dpt4),0) DPT4,\r\n                      NVL(SUM(dpt4_CS),0) DPT4_CS,\r\n                      NVL(SUM(dt_temp.VNNB12),0) SO_DOI_TUONG_TIEM_VNNB_1_2,\r\n                      NVL(SUM(vnnb1),0) VNNB1,\r\n                      NVL(SUM(vnnb1_CS),0) VNNB1_CS,\r\n                      NVL(SUM(vnnb2),0) VNNB2,\r\n                      NVL(SUM(vnnb2_CS),0) VNNB2_CS,\r\n                      NVL(SUM(dt_temp.te24),0) SO_DOI_TUONG_TIEM_VNNB_3,\r\n                      NVL(SUM(vnnb3),0) VNNB3,\r\n                      NVL(SUM(vnnb3_CS),0) VNNB3_CS,\r\n                      NVL(SUM(dt_temp.te24),0) SO_DOI_TUONG_TIEM_THUONG_HAN,\r\n                      NVL(SUM(thuonghan),0) THUONGHAN,\r\n                      NVL(SUM(thuonghan_CS),0) THUONGHAN_CS\r\n                    FROM\r\n                      (SELECT coso_id,\r\n                        SUM(soi2) soi2,\r\n                        SUM(soi2_CS) soi2_CS,\r\n                        SUM(dpt4) dpt4,\r\n                        SUM(dpt4_CS) dpt4_CS,\r\n                        SUM(vnnb1) vnnb1,\r\n                        SUM(vnnb1_CS) vnnb1_CS,\r\n                        SUM(vnnb2) vnnb2,\r\n                        SUM(vnnb2_CS) vnnb2_CS,\r\n                        SUM(vnnb3) vnnb3,\r\n                        SUM(vnnb3_CS) vnnb3_CS,\r\n                        SUM(thuonghan) thuonghan,\r\n                        SUM(thuonghan_CS) thuonghan_CS\r\n                      FROM data_temp\r\n                      WHERE ngay_tiem BETWEEN to_date(:p_Tu_Ngay,'dd/mm/rrrr') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY\r\n                      GROUP BY coso_id\r\n                      UNION ALL\r\n                      SELECT 9999999999 coso_id,\r\n                        SUM(soi2) soi2,\r\n                        SUM(soi2_CS) soi2_CS,\r\n                        SUM(dpt4) dpt4,\r\n                        SUM(dpt4_CS) dpt4_CS,\r\n                        SUM(vnnb1) vnnb1,\r\n                        SUM(vnnb1_CS) vnnb1_CS,\r\n                        SUM(vnnb2) vnnb2,\r\n                        SUM(vnnb2_CS) vnnb2_CS,\r\n                        SUM(vnnb3) vnnb3,\r\n                        SUM(vnnb3_CS) vnnb3_CS,\r\n                        SUM(thuonghan) thuonghan,\r\n                        SUM(thuonghan_CS) thuonghan_CS\r\n                      FROM data_temp\r\n                      ) dt,\r\n                      cs_temp c,\r\n                      (SELECT coso_id, te18, VNNB12, te24 FROM dt_temp\r\n                      UNION ALL\r\n                      SELECT 9999999999, SUM(te18), SUM(VNNB12), SUM(te24) FROM dt_temp) dt_temp\r\n                    WHERE dt.coso_id(+)    = c.coso_id\r\n                    AND dt_temp.coso_id(+) = c.coso_id\r\n                    GROUP BY c.id,\r\n                      c.TENCOSO\r\n                    ORDER BY 1\r\n                      ";
            // All seven parameters are added whatever the level is, while each level's cs_temp
            // text refers only to the ones it needs. P_NAM and the two date parameters are used in
            // every case.
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("P_XA_ID", SearchParam.XA_ID);
            // The SQL parses TU_NGAY and TOI_NGAY with to_date in day/month/year form, and takes
            // only the year from TU_NGAY to set data_temp's lower bound.
            parameters.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            parameters.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            // YEAR is the cohort year N from which dt_temp builds its birth-date windows. It is
            // independent of the dose date range.
            parameters.Add("P_NAM", SearchParam.YEAR);
            parameters.Add("P_TINH_ID", SearchParam.TINH_ID);
            parameters.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            parameters.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            // Dapper maps each result column to the TCTEMau03TCMR property that has the same name
            // as its alias, for example SO_TRE_18_THANG or MR_CS. Renaming an alias in the SQL
            // text therefore changes which property is filled.
            List<TCTEMau03TCMR> result = Query<TCTEMau03TCMR>(sqlMain, parameters, commandType: System.Data.CommandType.Text).ToList();
            // When Query returns null, the caller still gets an empty list.
            if (result != null)
            {
                return result;
            }
            return new List<TCTEMau03TCMR>();
        }
    }
}

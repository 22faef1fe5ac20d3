/*
 * Builds and runs one Oracle query that returns, for one level of administrative area and one
 * year, a row per area with counts of children in three birth cohorts and counts of completed
 * doses for five vaccine, antigen and dose combinations, plus a grand-total row. The query is
 * built from three named subqueries. cs_temp picks the facilities in scope and gives each one the
 * id and name of the area it is reported under. dt_temp counts subjects per home facility by birth
 * date, and data_temp counts completed doses per injecting facility and day. The final SELECT
 * joins both counts back onto cs_temp and sums them per area. Filters chosen in SearchParam are
 * spliced in as SQL text, while values are bound through DynamicParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data;
using Business.Business;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// CAP_ID, LOAI_CO_SO, LOAI_TY_LE, LOAI_BAO_CAO and LOAI_NGAY_SINH change the SQL text
        /// itself. The year, date and area ids are passed as bind values. Each returned row is
        /// mapped to TCTEMau03TCMR by its column alias.
        /// </summary>
        public List<TCTEMau03TCMR> LayDuLieuBaoCao_03TCMR_02_NgaySinh_New(BaoCaoSearchBO SearchParam)
        {
            #region co_so
            // Every branch must select exactly three columns, facility id, display name and
            // display id, in that order. The UNION ALL sentinel row and the final SELECT both rely
            // on that shape.
            string sql_co_so = "";

            // At commune level each facility keeps its own name and reports under the commune id.
            // The facility filter here is fixed, so LOAI_CO_SO is not read.
            if (SearchParam.CAP_ID == 4)// XA
            {
                sql_co_so = @"SELECT COSO_ID,
                                TENCOSO,   
                                XA_ID ID
                              FROM COSOTIEMCHUNG
                              WHERE IS_ACTIVE =0
                              and phanloai = 0 and hinhthuc = 4
                              AND COSOTIEMCHUNG.XA_ID = :P_XA_ID ";

            }
            else if (SearchParam.CAP_ID == 3) //HUYEN
            {
                // The name and id come from XA, so all facilities in one commune share an id and
                // name. They fold into a single output row at the final GROUP BY.
                sql_co_so = @"SELECT cs.COSO_ID,
                                x.TENXA TENCOSO,   
                                x.XA_ID ID
                              FROM COSOTIEMCHUNG cs, XA x
                              WHERE 
                              cs.IS_ACTIVE =0
                              AND cs.XA_ID = x.XA_ID
                              AND cs.HUYEN_ID  = :P_HUYEN_ID
                              AND cs.TINH_ID = :P_TINH_ID ";

                // Values 1 to 3 each keep one PHANLOAI and hinhthuc pair, and 0 keeps any of the
                // three pairs. Any other value adds no clause, so every active facility in the
                // district is kept.
                switch (SearchParam.LOAI_CO_SO)
                {
                    case 0:
                        sql_co_so += @"AND ( (cs.PHANLOAI=0 AND cs.hinhthuc=4 ) OR (cs.PHANLOAI=1 AND cs.hinhthuc=3 ) OR (cs.PHANLOAI=2 AND cs.hinhthuc=3 ) ) ";
                        break;
                    case 1: // tram cong lap
                        sql_co_so += @"AND cs.PHANLOAI=0 AND cs.hinhthuc=4 ";
                        break;
                    case 2:
                        sql_co_so += @"AND cs.PHANLOAI=1 AND cs.hinhthuc=3 ";
                        break;
                    case 3://nha tu 3tach
                        sql_co_so += @"AND cs.PHANLOAI=2 AND cs.hinhthuc=3 ";
                        break;
                }
            }
            else if (SearchParam.CAP_ID == 2) //TINH
            {
                // At province level facilities are reported under their district's id and name.
                sql_co_so = @"SELECT COSOTIEMCHUNG.COSO_ID,
                                HUYEN.TENHUYEN TENCOSO,   
                                HUYEN.HUYEN_ID ID
                              FROM COSOTIEMCHUNG, HUYEN
                              WHERE  COSOTIEMCHUNG.IS_ACTIVE =0
                              AND COSOTIEMCHUNG.HUYEN_ID = HUYEN.HUYEN_ID
                              AND HUYEN.TINH_ID    = :P_TINH_ID ";

                // Same scheme as the district branch, but PHANLOAI 0 pairs with hinhthuc 3 and
                // PHANLOAI 1 and 2 pair with hinhthuc 2.
                switch (SearchParam.LOAI_CO_SO)
                {
                    case 0:
                        sql_co_so += @"AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ) ) ";
                        break;
                    case 1:
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=3 ";
                        break;
                    case 2:
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case 3:
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                }
            }
            else if (SearchParam.CAP_ID == 1) //VUNG
            {
                // At region level facilities are reported under their province. Only active
                // provinces whose VUNG_MIEN equals the bound region id are included.
                sql_co_so = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID
                            AND TINH.IS_ACTIVE = 0
                            AND TINH.VUNG_MIEN = :P_VUNG_MIEN_ID ";

                switch (SearchParam.LOAI_CO_SO)
                {
                    case 0:
                        sql_co_so += @"AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1) ) ";
                        break;
                    case 1:
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ";
                        break;
                    case 2:
                        // No trailing space is needed here because the text after sql_co_so in the
                        // full query starts with a line break.
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                    case 3:
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=1";
                        break;
                }
            }
            else if (SearchParam.CAP_ID == 0) //QUOC GIA
            {
                // At national level every province is included, with no region filter and no
                // province activity filter.
                sql_co_so = @"SELECT COSOTIEMCHUNG.COSO_ID, TINH.TENTINH TENCOSO, TINH.TINH_ID ID
                            FROM COSOTIEMCHUNG, TINH
                            WHERE COSOTIEMCHUNG.IS_ACTIVE =0
                            AND COSOTIEMCHUNG.TINH_ID = TINH.TINH_ID ";

                switch (SearchParam.LOAI_CO_SO)
                {
                    case 0:
                        // PHANLOAI 0 pairs with hinhthuc 2 here, as at region level, while
                        // PHANLOAI 1 and 2 pair with hinhthuc 0.
                        sql_co_so += @"AND ( (COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2 ) OR (COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0) OR (COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0) ) ";
                        break;
                    case 1:
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=0 AND COSOTIEMCHUNG.hinhthuc=2  ";
                        break;
                    case 2:
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=1 AND COSOTIEMCHUNG.hinhthuc=0";
                        break;
                    case 3:
                        sql_co_so += @"AND COSOTIEMCHUNG.PHANLOAI=2 AND COSOTIEMCHUNG.hinhthuc=0";
                        break;
                }
            }

            #endregion co_so
            // dt_temp counts active subjects with NGUNG_THEO_DOI null or 0 per home facility, in
            // three birth windows set relative to p_nam. For p_nam 2024, te18 counts births from 1
            // July 2022 to 30 June 2023, VNNB12 counts births in 2023, and te24 counts births in
            // 2022. LOAI_TY_LE, LOAI_BAO_CAO and the birth-date filter do not affect these counts.
            string sql = "";

            // The row with id 9999999999 and a NULL name is a sentinel for the grand total. The
            // final query adds a matching total row from data_temp and one from dt_temp, and
            // ORDER BY 1 puts it last because no real id is that large.
            sql = @"WITH cs_temp AS -- Copy thay cac cau lenh tuy tung cap
                      (" + sql_co_so + @"
                    UNION ALL
                      SELECT 9999999999, NULL, 9999999999 FROM dual
                      ),
                    dt_temp AS
                      (SELECT c.COSO_ID,
                        SUM(
                        CASE
                         WHEN d.ngay_sinh >= TO_DATE('01/07/' || (:p_nam - 2),'DD/MM/RRRR')
                         AND d.ngay_sinh <= TO_DATE('30/06/' || (:p_nam - 1),'DD/MM/RRRR') THEN 1
                         ELSE 0
                        END) te18,
                        SUM(
                        CASE
                          WHEN d.ngay_sinh >= TO_DATE('01/01/' || (:p_nam - 1),'DD/MM/RRRR')
                          AND d.ngay_sinh <= TO_DATE('31/12/' || (:p_nam - 1),'DD/MM/RRRR') THEN 1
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

            // data_temp counts doses by injecting facility and injection date for five
            // combinations: vaccine 10 with antigen 8 dose 2, vaccine 5 with antigen 5 dose 4, and
            // vaccine 7 with antigen 9 doses 1, 2 and 3. Through the LEFT JOIN, an injection with
            // no antigen rows still passes the filters but adds 0 to every column. An injection
            // with several matching antigen rows is counted once per matching row.
            sql += @"
                    data_temp AS
                      (
                      
                     SELECT  c.coso_id,
                         l.ngay_tiem   ngay_tiem,
                         SUM(CASE
                             WHEN l.vacxin_id = 10 and lstkn.khang_nguyen_id=8
                                  AND lstkn.stt = 2 THEN 1
                             ELSE 0
                         END) soi2_cs,
                         SUM(CASE
                             WHEN l.vacxin_id = 5 and lstkn.khang_nguyen_id=5
                                  AND lstkn.stt = 4 THEN 1
                             ELSE 0
                         END) dpt4_cs,
                         SUM(CASE
                             WHEN l.vacxin_id = 7 and lstkn.khang_nguyen_id=9
                                  AND lstkn.stt = 1 THEN 1
                             ELSE 0
                         END) vnnb1_cs,
                         SUM(CASE
                             WHEN l.vacxin_id = 7 and lstkn.khang_nguyen_id=9
                                  AND lstkn.stt = 2 THEN 1
                             ELSE 0
                         END) vnnb2_cs,
                         SUM(CASE
                             WHEN l.vacxin_id = 7 and lstkn.khang_nguyen_id=9
                                  AND lstkn.stt = 3 THEN 1
                             ELSE 0
                         END) vnnb3_cs
                       FROM   lich_su_tiem_2 l
                         JOIN vacxin_2 vx ON vx.vacxin_id = l.vacxin_id
                         JOIN doi_tuong_2 d ON d.doi_tuong_2_id = l.doi_tuong_id
                         JOIN cs_temp c ON l.co_so_id = c.coso_id
                         LEFT JOIN lich_su_tiem_khang_nguyen lstkn ON l.lich_su_tiem_id = lstkn.lich_su_tiem_id
                                                                      AND lstkn.doi_tuong_id = l.doi_tuong_id
                      WHERE  vx.tcmr=1
                      AND vx.is_active=0
                      AND l.co_so_id            = c.COSO_ID
                      AND l.is_active           = 0 
                      AND d.is_active           = 0 ";
            // This compares the subject's home facility with the facility that gave the injection.
            // Value 1 keeps only matching ones, and 2 keeps only differing ones. The default keeps
            // both, which drops only rows where either id is NULL, because both comparisons are
            // then unknown.
            switch (SearchParam.LOAI_TY_LE)
            {
                case 1:
                    sql += @" and d.co_so_id = l.CO_SO_ID ";
                    break;
                case 2:
                    sql += @" and d.co_so_id != l.CO_SO_ID ";
                    break;
                default:
                    sql += @" and ( (d.co_so_id = l.CO_SO_ID) OR ( d.co_so_id != l.CO_SO_ID)) ";
                    break;
            }
            // Values 1 and 2 keep only that HINH_THUC_TIEM_CHUNG. Any other value keeps 1 or 2, so
            // rows with a NULL or any other value are still excluded.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                sql += @" AND l.HINH_THUC_TIEM_CHUNG = 1 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                sql += @" AND l.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                sql += @" AND (l.HINH_THUC_TIEM_CHUNG = 2  or l.HINH_THUC_TIEM_CHUNG = 1) ";
            }

            // This birth-date range is applied only when LOAI_NGAY_SINH is 1. Its two bind values
            // are added later under the same condition, so the placeholders and their parameters
            // always appear together.
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                sql += " AND (TO_DATE(d.NGAY_SINH,'DD/MM/RRRR') BETWEEN TO_DATE(:NGAYSINH_TU_NGAY,'DD/MM/RRRR') AND TO_DATE(:NGAYSINH_TOI_NGAY,'DD/MM/RRRR') ) ";
            }
            // Only injections with trang_thai_mui_tiem 2 in year p_nam are kept, and only if dated
            // before the day after p_Toi_Ngay. For example, with p_Toi_Ngay 15/03/2024 an
            // injection on 15/03/2024 counts and one on 16/03/2024 does not. Grouping by day lets
            // the final SELECT apply the from-date per row.
            sql += @"
                      AND l.trang_thai_mui_tiem = 2
                      AND d.is_active           = 0
                      AND extract(YEAR FROM l.ngay_tiem) = :p_nam
                      AND to_date(l.ngay_tiem,'DD/MM/RRRR') < To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY
                      GROUP BY c.coso_id, l.ngay_tiem )";

            // dt sums data_temp per facility for days from p_Tu_Ngay up to one day after
            // p_Toi_Ngay. The (+) outer joins keep every cs_temp row, and NVL turns areas with no
            // data into 0. dt and dt_temp hold at most one row per coso_id, so joining both to a
            // cs_temp row does not multiply counts. GROUP BY c.id, c.TENCOSO then adds up
            // facilities that share an area. For example, two facilities under id 5 with 3 and 4
            // doses give one row with MR_CS 7.
            sql += " SELECT c.id,\r\n                      c.TENCOSO TEN_DIA_PHUONG,\r\n                      NVL(SUM(dt_temp.Te18),0) SO_TRE_18_THANG,\r\n                      NVL(SUM(soi2_CS),0) MR_CS,\r\n                      NVL(SUM(dpt4_CS),0) DPT4_CS,\r\n                      NVL(SUM(dt_temp.VNNB12),0) SO_DOI_TUONG_TIEM_VNNB_1_2,\r\n                      NVL(SUM(vnnb1_CS),0) VNNB1_CS,\r\n                      NVL(SUM(vnnb2_CS),0) VNNB2_CS,\r\n                      NVL(SUM(dt_temp.te24),0) SO_DOI_TUONG_TIEM_VNNB_3,\r\n                      NVL(SUM(vnnb3_CS),0) VNNB3_CS\r\n                    FROM\r\n                      (SELECT coso_id,\r\n                        SUM(soi2_CS) soi2_CS,\r\n                        SUM(dpt4_CS) dpt4_CS,\r\n                        SUM(vnnb1_CS) vnnb1_CS,\r\n                        SUM(vnnb2_CS) vnnb2_CS,\r\n                        SUM(vnnb3_CS) vnnb3_CS\r\n                      FROM data_temp\r\n                      WHERE ngay_tiem BETWEEN to_date(:p_Tu_Ngay,'DD/MM/RRRR') AND To_Date(:p_Toi_Ngay, 'DD/MM/RRRR') + INTERVAL '1' DAY\r\n                      GROUP BY coso_id\r\n                      UNION ALL\r\n                      SELECT 9999999999 coso_id,\r\n                        SUM(soi2_CS) soi2_CS,\r\n                        SUM(dpt4_CS) dpt4_CS,\r\n                        SUM(vnnb1_CS) vnnb1_CS,\r\n                        SUM(vnnb2_CS) vnnb2_CS,\r\n                        SUM(vnnb3_CS) vnnb3_CS\r\n                      FROM data_temp\r\n                      ) dt,\r\n                      cs_temp c,\r\n                      (SELECT coso_id, te18, VNNB12, te24 FROM dt_temp\r\n                      UNION ALL\r\n                      SELECT 9999999999, SUM(te18), SUM(VNNB12), SUM(te24) FROM dt_temp) dt_temp\r\n                    WHERE dt.coso_id(+)    = c.coso_id\r\n                    AND dt_temp.coso_id(+) = c.coso_id\r\n                    GROUP BY c.id,\r\n                      c.TENCOSO\r\n                    ORDER BY 1 ";
            // The seven base parameters are added whatever the level, although each level's SQL
            // references only some of them.
            var params1 = new DynamicParameters();
            params1.Add("P_XA_ID", SearchParam.XA_ID);
            params1.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            params1.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            params1.Add("P_NAM", SearchParam.YEAR);
            params1.Add("P_TINH_ID", SearchParam.TINH_ID);
            params1.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            params1.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            if (SearchParam.LOAI_NGAY_SINH == 1)
            {
                params1.Add("NGAYSINH_TU_NGAY", SearchParam.NGAYSINH_TU_NGAY);
                params1.Add("NGAYSINH_TOI_NGAY", SearchParam.NGAYSINH_TOI_NGAY);
            }
            // The empty list is replaced by the query result on success. On failure the method
            // throws, so this initial value is never returned.
            List<TCTEMau03TCMR> list = new List<TCTEMau03TCMR>();
            // Any failure, including a timeout, is written to the console and rethrown.
            try
            {
                // The rows come back ordered by area id, with the sentinel total row last. Each
                // column is matched to a TCTEMau03TCMR property by its alias.
                list = Query<TCTEMau03TCMR>(sql, params1, null, true, 30, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // This message is printed for every exception type, not only timeouts. The full
                // exception follows it, and the bare throw rethrows with the original stack trace.
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);

                throw;
            }

            return list;
        }
    }
}

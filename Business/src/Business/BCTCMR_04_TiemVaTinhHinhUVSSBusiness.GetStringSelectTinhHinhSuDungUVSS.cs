/*
 * Builds and runs an Oracle report query that returns, for each active area at the chosen level
 * (provinces, districts or communes), the SO_PHU_NU_CO_THAI and SO_PHU_NU_15_35 counts, counts per
 * STT dose number, and PU_NHE and PU_NANG, followed by a row of column sums.
 * getStringSelectTinhHinhSuDungUVSS picks the CO_SO_TIEM_CHUNG_tbl and TINH_HUYEN_XA_tbl CTE texts
 * and their bind values from CAP_ID. It then appends the CTE text from
 * getTableViewTinhHinhSuDungUVSSTheoSoMuiUV and the final select from
 * getStringQuerySelectTinhHinhSuDungUVSS_Cong, and maps the rows to
 * TiemVXUVvaTinhHinhBenhUVSSNew_BO. The two other private builders produce select text over the
 * same CTE names: one joins per-area subqueries directly, and the other yields only the sum row
 * over RESULTS_tbl. CAP_ID drives the CTE choice, the ID column and the sort order, so every
 * builder has to read its values the same way.
 */
using Business.Business;
using Business.CommonBusiness;
using Model;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// Returns select text that, for every row of TINH_HUYEN_XA_tbl, inner-joins seven grouped
        /// subqueries on the area ID column, so the text only works after a WITH list that defines
        /// TINH_HUYEN_XA_tbl and every source CTE it names. Append_String_TINH_HUYEN_XA is used
        /// only in the ORDER BY, not in the select list or the joins.
        /// </summary>
        private string getStringQuerySelectTinhHinhSuDungUVSSDapper(string Append_String_TINH_HUYEN_XA, int CAP_ID)
        {
            string vungmienid = string.Empty;
            string matinh = string.Empty;
            string tenTinh = string.Empty;
            // CAP_ID picks the column triple: 0 or 1 uses province columns, 2 uses district
            // columns, and any other value, 3 and 4 included, uses commune columns. vungmienid
            // holds the *_DANG_KY_ID column of the source CTEs, matinh the ID column of
            // TINH_HUYEN_XA_tbl, and tenTinh its name column.
            if (CAP_ID == 0 || CAP_ID == 1)
            {
                vungmienid = "TINH_DANG_KY_ID";
                matinh = "TINH_ID";
                tenTinh = "TENTINH";
            }
            else if (CAP_ID == 2)
            {
                vungmienid = "HUYEN_DANG_KY_ID";
                matinh = "HUYEN_ID";
                tenTinh = "TENHUYEN";
            }
            else
            {
                vungmienid = "XA_DANG_KY_ID";
                matinh = "XA_ID";
                tenTinh = "TENXA";
            }
            // Each subquery starts from TINH_HUYEN_XA_tbl and LEFT JOINs one source, so every area
            // yields a row in every subquery and the inner JOINs drop none. An area with no match
            // gets one row of NULLs: count(DOI_TUONG_ID) skips the NULL and gives 0, and each CASE
            // gives 0, so SUM gives 0. Example: SO_MUI_UV_PNMT_tbl rows with STT 1, 1 and 2 give
            // SO_PNCT_UV1 = 2, SO_PNCT_UV2 = 1, and 0 for the rest. tbl5 and tbl6 join their
            // source on matinh, the others on vungmienid. tbl7 groups by area, PU_NHE and PU_NANG,
            // so each distinct pair becomes its own row.
            string query = @" 
		                            SELECT tbl1." + matinh + @", tbl1.TEN_DIA_PHUONG, tbl1.SO_PHU_NU_CO_THAI,
		                                    tbl2.SO_PNCT_UV1,tbl2.SO_PNCT_UV2,tbl2.SO_PNCT_UV3,tbl2.SO_PNCT_UV4,tbl2.SO_PNCT_UV5,
		                                    tbl3.SO_PHU_NU_15_35,
		                                    tbl4.SO_PN1535_UV1,tbl4.SO_PN1535_UV2,tbl4.SO_PN1535_UV3,
		                                    tbl5.SO_PNCT_UV1_TN,tbl5.SO_PNCT_UV2_TN,tbl5.SO_PNCT_UV3_TN,tbl5.SO_PNCT_UV4_TN,tbl5.SO_PNCT_UV5_TN,
		                                    tbl6.SO_PN1535_UV1_TN,tbl6.SO_PN1535_UV2_TN,tbl6.SO_PN1535_UV3_TN,
		                                    tbl7.PU_NHE,tbl7.PU_NANG
		                                    FROM 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + matinh + ", TINH_HUYEN_XA_tbl." + tenTinh + @" AS TEN_DIA_PHUONG,
			                                      NVL(count(TONG_SO_PNMT_tbl.DOI_TUONG_ID),0) AS SO_PHU_NU_CO_THAI  
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN TONG_SO_PNMT_tbl ON TINH_HUYEN_XA_tbl." + matinh + " = TONG_SO_PNMT_tbl." + vungmienid + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + matinh + ",TINH_HUYEN_XA_tbl." + tenTinh + @"
		                                    ) tbl1
		                                    JOIN 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + matinh + @", 
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV1,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV2,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV3,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 4 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV4,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 5 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV5
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN SO_MUI_UV_PNMT_tbl  ON TINH_HUYEN_XA_tbl." + matinh + " = SO_MUI_UV_PNMT_tbl." + vungmienid + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + matinh + @"
		                                    ) tbl2 ON tbl1." + matinh + " = tbl2." + matinh + @"
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + matinh + @",
			                                      NVL(count(TONG_SO_PNKMT_tbl.DOI_TUONG_2_ID),0) AS SO_PHU_NU_15_35
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN TONG_SO_PNKMT_tbl ON TINH_HUYEN_XA_tbl." + matinh + " = TONG_SO_PNKMT_tbl." + vungmienid + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + matinh + @"
		                                    ) tbl3 ON  tbl1." + matinh + " = tbl3." + matinh + @"
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + matinh + @",
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV1,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV2,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV3	
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_MUI_UV_PNKMT_15_35_tbl ON TINH_HUYEN_XA_tbl." + matinh + " = SO_MUI_UV_PNKMT_15_35_tbl." + vungmienid + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + matinh + @"
		                                    ) tbl4 ON tbl1." + matinh + " = tbl4." + matinh + @"
		                                    JOIN 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + matinh + @", 
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV1_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV2_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV3_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 4 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV4_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 5 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV5_TN
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN SO_MUI_UV_PNMT_TN_tbl  ON TINH_HUYEN_XA_tbl." + matinh + " = SO_MUI_UV_PNMT_TN_tbl." + matinh + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + matinh + @"
		                                    ) tbl5 ON tbl1." + matinh + " = tbl5." + matinh + @"
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + matinh + @",
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV1_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV2_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV3_TN	
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_MUI_UV_PNKMT_15_35_TN_tbl ON TINH_HUYEN_XA_tbl." + matinh + " = SO_MUI_UV_PNKMT_15_35_TN_tbl." + matinh + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + matinh + @"
		                                    ) tbl6 ON tbl1." + matinh + " = tbl6." + matinh + @"
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + matinh + @",
			                                      NVL(SO_PHAN_UNG_NANG_NHE_tbl.PU_NHE,0) AS PU_NHE,
			                                      NVL(SO_PHAN_UNG_NANG_NHE_tbl.PU_NANG,0) AS PU_NANG
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_PHAN_UNG_NANG_NHE_tbl ON TINH_HUYEN_XA_tbl." + matinh + " = SO_PHAN_UNG_NANG_NHE_tbl." + vungmienid + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + matinh + @",SO_PHAN_UNG_NANG_NHE_tbl.PU_NHE,
			                                      SO_PHAN_UNG_NANG_NHE_tbl.PU_NANG
		                                    ) tbl7 ON tbl1." + matinh + @" = tbl7." + matinh + @"
		                                                              
	                              ";
            string orderstring = "";
            // Districts and communes (CAP_ID 2 or 3) sort by area name; the other levels sort by
            // the column passed in, so "TINH_ID " gives " ORDER BY tbl1.TINH_ID ".
            if (CAP_ID == 3 || CAP_ID == 2)
            {
                orderstring = " ORDER BY tbl1.TEN_DIA_PHUONG ";
            }
            else
            {
                orderstring = " ORDER BY tbl1." + Append_String_TINH_HUYEN_XA;
            }

            string queryString = query + orderstring;
            return queryString;
        }

        /// <summary>
        /// Builds the full WITH query for the level in SearchParam.CAP_ID, binds the region value
        /// and the two date strings, and returns one BO per area plus the sum row. TU_NGAY and
        /// TOI_NGAY are bound as string values, each of them many times under different names.
        /// </summary>
        public List<TiemVXUVvaTinhHinhBenhUVSSNew_BO> getStringSelectTinhHinhSuDungUVSS(BaoCaoSearchBO SearchParam, string TU_NGAY, string TOI_NGAY, int Type)
        {
            try
            {
                String queryStr = string.Empty;
                string TABLE_NAMEs = string.Empty;
                string TABLE_COSO = string.Empty;
                string cap_table = string.Empty;
                // TABLE_NONE goes right after TABLE_NAMEs, whose text ends with a comma, so it has
                // to continue the WITH list with further CTEs, and it is where the RESULTS_tbl
                // read by the final select has to be defined unless that name is a database table.
                string TABLE_NONE = getTableViewTinhHinhSuDungUVSSTheoSoMuiUV(SearchParam.CAP_ID);

                // Placeholders are filled from this list. Under ODP.NET's default binding by
                // position, the order of the Add calls must match the order in which placeholders
                // appear in the final text, so each occurrence gets its own named entry even when
                // the value repeats.
                List<OracleParameter> parameters = new List<OracleParameter>();
                // CAP_ID 0 lists every active province. Level 1 narrows provinces to one
                // VUNG_MIEN. Every level also adds CO_SO_TIEM_CHUNG_tbl, filtered to the chosen
                // region, province, district or commune.
                if (SearchParam.CAP_ID == 0)
                {
                    // Level 0 keeps every COSOTIEMCHUNG and TINH row whose IS_ACTIVE is 0 and uses
                    // no bind variable, so no region parameter is added in this branch.
                    TABLE_COSO = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0
                                                                                          ),";
                    TABLE_NAMEs = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT TINH_ID, TENTINH FROM TINH WHERE IS_ACTIVE = 0
	                                    ),";
                    cap_table = "TINH_ID ";
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    // The CO_SO CTE binds the same region value under a separate name,
                    // VUNG_MIEN_ID_CS, because it is a second placeholder occurrence in the text.
                    TABLE_COSO = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND TINH_ID IN (SELECT TINH_ID FROM TINH WHERE IS_ACTIVE = 0 AND VUNG_MIEN = :VUNG_MIEN_ID_CS)
                                                                                          ),";
                    TABLE_NAMEs = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT TINH_ID, TENTINH FROM TINH WHERE IS_ACTIVE = 0 AND VUNG_MIEN = :VUNG_MIEN_ID
	                                    ),";
                    cap_table = "TINH_ID ";
                    // Added in text order: the CO_SO_TIEM_CHUNG_tbl placeholder comes before the
                    // TINH_HUYEN_XA_tbl one, as do the _CS entries in the branches below.
                    parameters.Add(new OracleParameter("VUNG_MIEN_ID_CS", SearchParam.VUNG_MIEN_ID));
                    parameters.Add(new OracleParameter("VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID));
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    // Level 2 lists the active districts of SearchParam.TINH_ID, so each result
                    // row is one district of that province.
                    TABLE_COSO = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND TINH_ID = :TINH_ID_CS
                                                                                          ),";
                    TABLE_NAMEs = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT HUYEN_ID, TENHUYEN FROM HUYEN WHERE IS_ACTIVE = 0 AND TINH_ID = :TINH_ID
	                                    ),";
                    cap_table = "HUYEN_ID ";
                    parameters.Add(new OracleParameter("TINH_ID_CS", SearchParam.TINH_ID));
                    parameters.Add(new OracleParameter("TINH_ID", SearchParam.TINH_ID));
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    // Level 3 lists the active communes of SearchParam.HUYEN_ID.
                    TABLE_COSO = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND  HUYEN_ID = :HUYEN_ID_CS
                                                                                          ),";
                    TABLE_NAMEs = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT XA_ID, TENXA FROM XA WHERE IS_ACTIVE = 0 AND HUYEN_ID = :HUYEN_ID
	                                    ),";
                    cap_table = "XA_ID ";
                    parameters.Add(new OracleParameter("HUYEN_ID_CS", SearchParam.HUYEN_ID));
                    parameters.Add(new OracleParameter("HUYEN_ID", SearchParam.HUYEN_ID));
                }
                else if (SearchParam.CAP_ID == 4)
                {
                    // Level 4 narrows TINH_HUYEN_XA_tbl to the single commune SearchParam.XA_ID,
                    // so the result holds at most that commune's row plus the sum row.
                    TABLE_COSO = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND XA_ID = :XA_ID_CS
                                                                                          ),";
                    TABLE_NAMEs = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT XA_ID, TENXA FROM XA WHERE IS_ACTIVE = 0 AND XA_ID = :XA_ID
	                                    ),";
                    cap_table = "XA_ID ";
                    parameters.Add(new OracleParameter("XA_ID_CS", SearchParam.XA_ID));
                    parameters.Add(new OracleParameter("XA_ID", SearchParam.XA_ID));
                }
                // The text runs WITH, the CO_SO CTE, the area CTE, the TABLE_NONE text, then the
                // final select. cap_table, e.g. "HUYEN_ID ", becomes the ID column read from
                // RESULTS_tbl and, for levels 0, 1 and 4, the sort key.
                queryStr = "WITH " + TABLE_COSO + TABLE_NAMEs + TABLE_NONE + getStringQuerySelectTinhHinhSuDungUVSS_Cong(cap_table, SearchParam.CAP_ID);
                // The date values follow the region ones because their placeholders sit in
                // TABLE_NONE, after both CTEs. Their order (TU_NGAY_1, TOI_NGAY_1, TU_NGAY_2,
                // TOI_NGAY_2, then TU_NGAY_3, TU_NGAY_4, TOI_NGAY_3 and so on) has to follow the
                // placeholder order in that text. Moving one Add call shifts values into the wrong
                // placeholders under positional binding.
                parameters.Add(new OracleParameter("TU_NGAY_1", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_1", TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_2", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_2", TOI_NGAY));

                parameters.Add(new OracleParameter("TU_NGAY_3", TU_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_4", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_3", TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_5", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_4", TOI_NGAY));

                parameters.Add(new OracleParameter("TU_NGAY_6", TU_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_7", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_5", TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_8", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_6", TOI_NGAY));

                parameters.Add(new OracleParameter("TU_NGAY_9", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_7", TOI_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_8", TOI_NGAY));

                parameters.Add(new OracleParameter("TU_NGAY_10", TU_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_11", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_9", TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_12", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_10", TOI_NGAY));

                // SqlQuery maps result columns to BO properties by column name. ToList runs the
                // query at once, so database errors surface inside this try.
                return context.Database.SqlQuery<TiemVXUVvaTinhHinhBenhUVSSNew_BO>(queryStr, parameters.ToArray()).ToList();
            }
            catch (Exception)
            {
                // throw; rethrows the caught exception with its original stack trace, so callers
                // see the Oracle or mapping error unchanged.
                throw;
            }
        }

        /// <summary>
        /// Wraps RESULTS_tbl: each row is copied with union_order 0, and one extra row gets ID 0, a
        /// NULL name, the SUM of every numeric column and union_order 1. Example: two areas with
        /// SO_PHU_NU_CO_THAI of 4 and 6 give a sum row with 10. If RESULTS_tbl is empty, the
        /// aggregate branch still returns one row, with NULL sums. UNION, unlike UNION ALL, also
        /// drops rows that repeat exactly.
        /// </summary>
        private string getStringQuerySelectTinhHinhSuDungUVSS_Cong(string Append_String_TINH_HUYEN_XA, int CAP_ID)
        {
            string stringOrderBy = "";
            // For CAP_ID 2 or 3 rows sort by name, and Oracle puts NULLs last in ascending order,
            // so the sum row with its NULL name comes last. Other levels sort by union_order
            // first, which keeps the sum row last even though its ID 0 could sort before real IDs.
            if (CAP_ID == 3 || CAP_ID == 2)
            {
                stringOrderBy = " ORDER BY tbl.TEN_DIA_PHUONG ";
            }
            else
            {
                stringOrderBy = " ORDER BY union_order, tbl." + Append_String_TINH_HUYEN_XA;
            }
            // union_order is not in the outer select list, but ordering by it works because it is
            // a column of the inline view tbl. The literals 0 and NULL fill the ID and name
            // positions, so both UNION branches have the same column count.
            return (" SELECT  tbl." + Append_String_TINH_HUYEN_XA + @", tbl.TEN_DIA_PHUONG, tbl.SO_PHU_NU_CO_THAI,
		                            tbl.SO_PNCT_UV1,tbl.SO_PNCT_UV2,tbl.SO_PNCT_UV3,tbl.SO_PNCT_UV4,tbl.SO_PNCT_UV5,
		                            tbl.SO_PHU_NU_15_35,
		                            tbl.SO_PN1535_UV1,tbl.SO_PN1535_UV2,tbl.SO_PN1535_UV3,
		                            tbl.SO_PNCT_UV1_TN,tbl.SO_PNCT_UV2_TN,tbl.SO_PNCT_UV3_TN,tbl.SO_PNCT_UV4_TN,tbl.SO_PNCT_UV5_TN,
		                            tbl.SO_PN1535_UV1_TN,tbl.SO_PN1535_UV2_TN,tbl.SO_PN1535_UV3_TN,
		                            tbl.PU_NHE,tbl.PU_NANG
	                        FROM (
		                            SELECT temp_tbl1." + Append_String_TINH_HUYEN_XA + @", temp_tbl1.TEN_DIA_PHUONG,temp_tbl1.SO_PHU_NU_CO_THAI,
		                            temp_tbl1.SO_PNCT_UV1,temp_tbl1.SO_PNCT_UV2,temp_tbl1.SO_PNCT_UV3,temp_tbl1.SO_PNCT_UV4,temp_tbl1.SO_PNCT_UV5,
		                            temp_tbl1.SO_PHU_NU_15_35,
		                            temp_tbl1.SO_PN1535_UV1,temp_tbl1.SO_PN1535_UV2,temp_tbl1.SO_PN1535_UV3,
		                            temp_tbl1.SO_PNCT_UV1_TN,temp_tbl1.SO_PNCT_UV2_TN,temp_tbl1.SO_PNCT_UV3_TN,temp_tbl1.SO_PNCT_UV4_TN,temp_tbl1.SO_PNCT_UV5_TN,
		                            temp_tbl1.SO_PN1535_UV1_TN,temp_tbl1.SO_PN1535_UV2_TN,temp_tbl1.SO_PN1535_UV3_TN,
		                            temp_tbl1.PU_NHE,temp_tbl1.PU_NANG,
		                            0 AS union_order 
		                            FROM RESULTS_tbl temp_tbl1
		                            UNION 
		                            SELECT 0, NULL, SUM(temp_tbl2.SO_PHU_NU_CO_THAI),
		                            SUM(temp_tbl2.SO_PNCT_UV1) ,SUM(temp_tbl2.SO_PNCT_UV2),SUM(temp_tbl2.SO_PNCT_UV3),SUM(temp_tbl2.SO_PNCT_UV4),SUM(temp_tbl2.SO_PNCT_UV5),
		                            SUM(temp_tbl2.SO_PHU_NU_15_35),
		                            SUM(temp_tbl2.SO_PN1535_UV1),SUM(temp_tbl2.SO_PN1535_UV2),SUM(temp_tbl2.SO_PN1535_UV3),
		                            SUM(temp_tbl2.SO_PNCT_UV1_TN),SUM(temp_tbl2.SO_PNCT_UV2_TN),SUM(temp_tbl2.SO_PNCT_UV3_TN),SUM(temp_tbl2.SO_PNCT_UV4_TN),SUM(temp_tbl2.SO_PNCT_UV5_TN),
		                            SUM(temp_tbl2.SO_PN1535_UV1_TN),SUM(temp_tbl2.SO_PN1535_UV2_TN),SUM(temp_tbl2.SO_PN1535_UV3_TN),
		                            SUM(temp_tbl2.PU_NHE),SUM(temp_tbl2.PU_NANG),
		                            1 AS union_order 
		                            FROM RESULTS_tbl temp_tbl2
	                            ) tbl "
                        + stringOrderBy);
        }

        /// <summary>
        /// Returns only the sum row over RESULTS_tbl, with each column aliased to its BO name.
        /// Unlike the _Cong text, it has no union_order column and no ORDER BY, and its first
        /// column is an unnamed literal 0.
        /// </summary>
        private string getStringQuerySelectTinhHinhSuDungUVSS_CongDon()
        {
            return @" SELECT 0, NULL AS TEN_DIA_PHUONG,SUM(temp_tbl2.SO_PHU_NU_CO_THAI) AS SO_PHU_NU_CO_THAI,
		                           SUM(temp_tbl2.SO_PNCT_UV1) AS SO_PNCT_UV1,
                                   SUM(temp_tbl2.SO_PNCT_UV2) AS SO_PNCT_UV2,
                                   SUM(temp_tbl2.SO_PNCT_UV3) AS SO_PNCT_UV3,
                                   SUM(temp_tbl2.SO_PNCT_UV4) AS SO_PNCT_UV4,
                                   SUM(temp_tbl2.SO_PNCT_UV5) AS SO_PNCT_UV5,
		                           SUM(temp_tbl2.SO_PHU_NU_15_35) AS SO_PHU_NU_15_35,
		                           SUM(temp_tbl2.SO_PN1535_UV1) AS SO_PN1535_UV1,
                                   SUM(temp_tbl2.SO_PN1535_UV2) AS SO_PN1535_UV2,
                                   SUM(temp_tbl2.SO_PN1535_UV3) AS SO_PN1535_UV3,
		                           SUM(temp_tbl2.SO_PNCT_UV1_TN) AS SO_PNCT_UV1_TN,
                                   SUM(temp_tbl2.SO_PNCT_UV2_TN) AS SO_PNCT_UV2_TN,
                                   SUM(temp_tbl2.SO_PNCT_UV3_TN) AS SO_PNCT_UV3_TN,
                                   SUM(temp_tbl2.SO_PNCT_UV4_TN) AS SO_PNCT_UV4_TN,
                                   SUM(temp_tbl2.SO_PNCT_UV5_TN) AS SO_PNCT_UV5_TN,
		                           SUM(temp_tbl2.SO_PN1535_UV1_TN) AS SO_PN1535_UV1_TN,
                                   SUM(temp_tbl2.SO_PN1535_UV2_TN) AS SO_PN1535_UV2_TN,
                                   SUM(temp_tbl2.SO_PN1535_UV3_TN) AS SO_PN1535_UV3_TN,
		                           SUM(temp_tbl2.PU_NHE) AS PU_NHE,
                                   SUM(temp_tbl2.PU_NANG) AS PU_NANG
		                    FROM RESULTS_tbl temp_tbl2";
        }
    }
}

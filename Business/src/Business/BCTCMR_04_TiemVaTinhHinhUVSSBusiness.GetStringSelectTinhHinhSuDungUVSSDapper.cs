/*
 * Builds and runs one Oracle WITH query that reports UV doses and post-injection reactions for
 * GIOI_TINH = 1 people, scoped by the level in SearchParam.CAP_ID.
 * GetStringSelectTinhHinhSuDungUVSSDapper chooses two level-specific CTEs and binds their filter
 * values. The first CTE is the facility set CO_SO_TIEM_CHUNG_tbl and the second is the area set
 * TINH_HUYEN_XA_tbl. It then appends the shared CTE chain from
 * getTableViewTinhHinhSuDungUVSSTheoSoMuiUVDapper and the final SELECT from
 * getStringQuerySelectTinhHinhSuDungUVSSDapper. Both builders receive the same CAP_ID and must
 * agree on the key column the area CTE exposes. The period arrives as 'DD/MM/YYYY' strings bound
 * under many numbered names, and rows map to TiemVXUVvaTinhHinhBenhUVSSNew_BO.
 */
using Business.CommonBusiness;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.Common;
using Model.TCMR;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// Type is not read here. CAP_ID values 0 through 4 each add one pair of area parameters.
        /// Any other value leaves query_cte, query_vung and query_cs empty and adds no area
        /// parameter, so the text goes straight from WITH to the shared CTEs. A null SearchParam
        /// throws on its first member access, which is the CAP_ID read below.
        /// </summary>
        public List<TiemVXUVvaTinhHinhBenhUVSSNew_BO> GetStringSelectTinhHinhSuDungUVSSDapper(BaoCaoSearchBO SearchParam, string TU_NGAY, string TOI_NGAY, int Type)
        {
            try
            {
                //execute string query
                string query = string.Empty;
                //string query nhánh CTE
                string query_cte = string.Empty;
                //string query nhánh quyền xem vùng
                string query_vung = string.Empty;
                //string query nhánh quyền xem cơ sở 
                string query_cs = string.Empty;

                // This is built first but concatenated later. Its SQL reads TINH_HUYEN_XA_tbl and
                // CO_SO_TIEM_CHUNG_tbl, so the two CTE strings set below must come ahead of it in
                // the WITH list, and the concatenation order does that.
                string sql_getView = getTableViewTinhHinhSuDungUVSSTheoSoMuiUVDapper(SearchParam.CAP_ID);

                // This collects every bind value. Each name added here must match a :NAME
                // placeholder in the final text, with one entry per placeholder name.
                var parameter = new DynamicParameters();

                // Level 0 has no area filter. The facility set is every COSOTIEMCHUNG row with
                // IS_ACTIVE = 0, the area set is every such TINH row, and no parameter is added.
                if (SearchParam.CAP_ID == 0)
                {
                    // Each level-specific CTE string ends with a comma because another CTE follows
                    // it in the WITH list.
                    query_cte = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0
                                                                                          ),";
                    query_vung = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT TINH_ID, TENTINH FROM TINH WHERE IS_ACTIVE = 0
	                                    ),";
                    // query_cs names the key column of TINH_HUYEN_XA_tbl at this level: TINH_ID
                    // here, HUYEN_ID at level 2, and XA_ID at levels 3 and 4. It is handed on to
                    // build the final SELECT, and its trailing space is kept.
                    query_cs = @"TINH_ID ";
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    // Level 1 narrows both sets to TINH rows whose VUNG_MIEN equals
                    // SearchParam.VUNG_MIEN_ID. Facilities match through their TINH_ID, and the
                    // area set is those TINH rows.
                    query_cte = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND TINH_ID IN (SELECT TINH_ID FROM TINH WHERE IS_ACTIVE = 0 AND VUNG_MIEN = :VUNG_MIEN_ID_CS)
                                                                                          ),";
                    query_vung = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT TINH_ID, TENTINH FROM TINH WHERE IS_ACTIVE = 0 AND VUNG_MIEN = :VUNG_MIEN_ID
	                                    ),";
                    query_cs = @"TINH_ID ";
                    // The same value is bound twice because each placeholder has its own name: _CS
                    // for the facility CTE and a plain name for the area CTE. Dropping either add
                    // leaves one placeholder unbound. The adds follow the order in which the
                    // placeholders appear in the text.
                    parameter.Add("VUNG_MIEN_ID_CS", SearchParam.VUNG_MIEN_ID);
                    parameter.Add("VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    // Level 2 keeps the facilities of one TINH_ID and uses that TINH's HUYEN rows
                    // as the area set, so the later CTEs key on HUYEN_ID.
                    query_cte = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND TINH_ID = :TINH_ID_CS
                                                                                          ),";
                    query_vung = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT HUYEN_ID, TENHUYEN FROM HUYEN WHERE IS_ACTIVE = 0 AND TINH_ID = :TINH_ID
	                                    ),";
                    query_cs = @"HUYEN_ID ";
                    parameter.Add("TINH_ID_CS", SearchParam.TINH_ID);
                    parameter.Add("TINH_ID", SearchParam.TINH_ID);
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    query_cte = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND  HUYEN_ID = :HUYEN_ID_CS
                                                                                          ),";
                    // Level 3 keeps the facilities of one HUYEN_ID and uses its XA rows as the
                    // area set.
                    query_vung = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT XA_ID, TENXA FROM XA WHERE IS_ACTIVE = 0 AND HUYEN_ID = :HUYEN_ID
	                                    ),";
                    query_cs = @"XA_ID ";
                    parameter.Add("HUYEN_ID_CS", SearchParam.HUYEN_ID);
                    parameter.Add("HUYEN_ID", SearchParam.HUYEN_ID);
                }
                else if (SearchParam.CAP_ID == 4)
                {
                    // Level 4 narrows both sets to a single XA_ID, so the area set holds at most
                    // one row.
                    query_cte = @"CO_SO_TIEM_CHUNG_tbl AS
                                  ( SELECT COSO_ID FROM COSOTIEMCHUNG WHERE IS_ACTIVE =0 AND XA_ID = :XA_ID_CS
                                                                                          ),";
                    query_vung = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT XA_ID, TENXA FROM XA WHERE IS_ACTIVE = 0 AND XA_ID = :XA_ID
	                                    ),";
                    query_cs = @"XA_ID ";
                    parameter.Add("XA_ID_CS", SearchParam.XA_ID);
                    parameter.Add("XA_ID", SearchParam.XA_ID);
                }

                // The parts are joined in this order: facility CTE, area CTE, shared chain, then
                // the final SELECT. The shared chain ends without a comma, so the appended part
                // must begin with the main query.
                query = "WITH " + query_cte + query_vung + sql_getView + getStringQuerySelectTinhHinhSuDungUVSSDapper(query_cs, SearchParam.CAP_ID);

                // Each TU_NGAY_n and TOI_NGAY_n placeholder in the shared chain receives the same
                // TU_NGAY or TOI_NGAY string. There are 12 TU_NGAY names and 10 TOI_NGAY names,
                // added in the order they appear in that text. A placeholder added to the chain
                // needs its name added here as well. Oracle parses these strings with 'DD/MM/YYYY'
                // inside the query, so a badly formatted date fails at execution, not in this
                // method.
                parameter.Add("TU_NGAY_1", TU_NGAY);
                parameter.Add("TOI_NGAY_1", TOI_NGAY);
                parameter.Add("TU_NGAY_2", TU_NGAY);
                parameter.Add("TOI_NGAY_2", TOI_NGAY);
                parameter.Add("TU_NGAY_3", TU_NGAY);
                parameter.Add("TU_NGAY_4", TU_NGAY);
                parameter.Add("TOI_NGAY_3", TOI_NGAY);
                parameter.Add("TU_NGAY_5", TU_NGAY);
                parameter.Add("TOI_NGAY_4", TOI_NGAY);
                parameter.Add("TU_NGAY_6", TU_NGAY);
                parameter.Add("TU_NGAY_7", TU_NGAY);
                parameter.Add("TOI_NGAY_5", TOI_NGAY);
                parameter.Add("TU_NGAY_8", TU_NGAY);
                parameter.Add("TOI_NGAY_6", TOI_NGAY);
                parameter.Add("TU_NGAY_9", TU_NGAY);
                parameter.Add("TOI_NGAY_7", TOI_NGAY);
                parameter.Add("TOI_NGAY_8", TOI_NGAY);
                parameter.Add("TU_NGAY_10", TU_NGAY);
                parameter.Add("TU_NGAY_11", TU_NGAY);
                parameter.Add("TOI_NGAY_9", TOI_NGAY);
                parameter.Add("TU_NGAY_12", TU_NGAY);
                parameter.Add("TOI_NGAY_10", TOI_NGAY);

                // The rows are materialized with ToList before returning, so the query runs inside
                // this try.
                return Query<TiemVXUVvaTinhHinhBenhUVSSNew_BO>(query, parameter).ToList();

            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so callers see the same
                // exception they would get without the try.
                throw;
            }
        }

        /// <summary>
        /// Returns the shared CTE chain for one level, starting with a space, with no WITH keyword
        /// and no trailing comma. Column names are chosen from fixed literals by CAP_ID alone: 0 or
        /// 1 use TINH, 2 uses HUYEN, and any other value uses XA. The chain reads TINH_HUYEN_XA_tbl
        /// and CO_SO_TIEM_CHUNG_tbl, which the caller must define earlier in the same WITH.
        /// </summary>
        private string getTableViewTinhHinhSuDungUVSSTheoSoMuiUVDapper(int CAP_ID)
        {
            // This is the DOI_TUONG_2 column compared with the area set. It is carried through the
            // dose CTEs as the grouping column of SO_PHAN_UNG_NANG_NHE_tbl.
            string query_DANG_KY_ID = string.Empty;
            // This key column is read from TINH_HUYEN_XA_tbl and from LICH_SU_TIEM_2. It must be
            // the column the caller's area CTE selects at the same level.
            string query_XEM = string.Empty;
            // The *_TN_tbl CTEs pick injections by facility, with lst.CO_SO_ID in the facility set
            // and LOAI_CO_SO_TIEM = 0, instead of by the person's area column. They re-check the
            // pregnancy dates or the 15–35 age window themselves. SO_MUI_UV_PNKMT_15_35_TN_tbl
            // also drops anyone already in SO_MUI_UV_PNMT_TN_tbl.
            string query_CO_SO_ID = "CO_SO_ID";
            // The facility key is spelled COSO_ID in CO_SO_TIEM_CHUNG_tbl but CO_SO_ID in
            // LICH_SU_TIEM_2, so two names are kept.
            string query_COSO_ID = "COSO_ID";
            //Trường hợp Admin hoặc Cấp cục (Tức Admin hoặc PK xem trên vùng) là cấp tỉnh
            if (CAP_ID == 0 || CAP_ID == 1)
            {
                // This pairs with the caller's levels 0 and 1, whose area CTE selects TINH_ID.
                query_DANG_KY_ID = "TINH_DANG_KY_ID";
                query_XEM = "TINH_ID";
            }
            //Trường hợp Tỉnh (Tức PK Tỉnh) là cấp huyện
            else if (CAP_ID == 2)
            {
                query_DANG_KY_ID = "HUYEN_DANG_KY_ID";
                query_XEM = "HUYEN_ID";
            }
            //3 Trường hợp Huyện, Trung Tâm Y Tế, Trạm Y Tế Xã (Tức PK Huyện và CSTC) là cấp xã
            else
            {
                // Levels 3 and 4 both land here. The caller's area CTE selects XA_ID in both
                // cases, so the column names line up.
                query_DANG_KY_ID = "XA_DANG_KY_ID";
                query_XEM = "XA_ID";
            }

            // TONG_SO_PNMT_tbl takes area-set people with GIOI_TINH = 1 and a LICH_SU_MANG_THAI
            // row that meets two tests. NGAY_MANG_THAI must fall from TU_NGAY minus 280 days to
            // TOI_NGAY. NGAY_SINH_EM_BE must be on or after TU_NGAY, or null. TONG_SO_PNKMT_tbl
            // takes the other area-set people with GIOI_TINH = 1 by age. TOI_NGAY minus NGAY_SINH
            // must be at least 15*365 = 5475 days, and TU_NGAY minus NGAY_SINH at most 35*365 =
            // 12775 days. NOT IN keeps the two sets disjoint.
            string query = @" TONG_SO_PNMT_tbl AS (
                                            SELECT DISTINCT lsmt.DOI_TUONG_ID, dt." + query_DANG_KY_ID + @" FROM DOI_TUONG_2 dt JOIN LICH_SU_MANG_THAI lsmt ON dt.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                                            AND dt." + query_DANG_KY_ID + @" IN (SELECT " + query_XEM + @" FROM TINH_HUYEN_XA_tbl)
                                            AND dt.GIOI_TINH = 1
                                            AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TRUNC(TO_DATE(:TU_NGAY_1,'DD/MM/YYYY') - 280) AND TRUNC(TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')))
                                            AND (TRUNC(lsmt.NGAY_SINH_EM_BE)>= TRUNC(TO_DATE(:TU_NGAY_2,'DD/MM/YYYY')) OR TRUNC(lsmt.NGAY_SINH_EM_BE) IS NULL)
                                            AND dt.IS_ACTIVE = 0
                                            AND lsmt.IS_ACTIVE = 0  
                                        ),
	
                                        TONG_SO_PNKMT_tbl AS(
                                            SELECT DISTINCT dt.DOI_TUONG_2_ID, dt." + query_DANG_KY_ID + @" FROM DOI_TUONG_2 dt
                                            WHERE dt." + query_DANG_KY_ID + @" IN (SELECT " + query_XEM + @" FROM TINH_HUYEN_XA_tbl)
                                            AND (TRUNC(TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) >= 15*365 AND (TRUNC(TO_DATE(:TU_NGAY_3,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) <= 35*365
                                            AND dt.GIOI_TINH = 1
                                            AND dt.IS_ACTIVE = 0 
                                            AND dt.DOI_TUONG_2_ID NOT IN (SELECT DOI_TUONG_ID FROM TONG_SO_PNMT_tbl)
                                        ), 
	
                                        SO_MUI_UV_PNMT_tbl AS(
                                            SELECT  DISTINCT lst.DOI_TUONG_ID, lst." + query_XEM + @", pnmt." + query_DANG_KY_ID + @" ,lst.SO_MUI_UV STT
                                              FROM LICH_SU_TIEM_2 lst
                                              JOIN TONG_SO_PNMT_tbl pnmt
                                              ON lst.DOI_TUONG_ID = pnmt.DOI_TUONG_ID
                                              WHERE TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_4,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_3,'DD/MM/YYYY'))
                                              AND lst.TRANG_THAI_MUI_TIEM = 2
                                              AND lst.IS_ACTIVE           = 0
                                              AND lst.SO_MUI_UV IS NOT NULL
                                        ),
    
                                        SO_MUI_UV_PNMT_TN_tbl AS(
                                            SELECT  DISTINCT lst.DOI_TUONG_ID, lst." + query_XEM + @",lst.SO_MUI_UV STT
                                            FROM LICH_SU_TIEM_2 lst
                                              JOIN DOI_TUONG_2 dt
                                              ON lst.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                                              AND dt.IS_ACTIVE      = 0
                                              AND dt.GIOI_TINH      = 1
                                              JOIN LICH_SU_MANG_THAI lsmt
                                              ON lst.DOI_TUONG_ID = lsmt.DOI_TUONG_ID   
                                              WHERE lst." + query_CO_SO_ID + @" IN (SELECT " + query_COSO_ID + @" FROM CO_SO_TIEM_CHUNG_tbl)
                                            AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TRUNC(TO_DATE(:TU_NGAY_5,'DD/MM/YYYY') - 280) AND TRUNC(TO_DATE(:TOI_NGAY_4,'DD/MM/YYYY')))
                                              AND (TRUNC(lsmt.NGAY_SINH_EM_BE)>= TRUNC(TO_DATE(:TU_NGAY_6,'DD/MM/YYYY'))
                                              OR TRUNC(lsmt.NGAY_SINH_EM_BE)  IS NULL)
                                              AND TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_7,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_5,'DD/MM/YYYY')) 
                                              AND lst.TRANG_THAI_MUI_TIEM = 2
                                              AND lst.LOAI_CO_SO_TIEM     = 0
                                              AND lst.IS_ACTIVE           = 0 
                                              AND lsmt.IS_ACTIVE          = 0
                                              AND lst.SO_MUI_UV IS NOT NULL
                                        ),
    
                                        SO_MUI_UV_PNKMT_15_35_tbl AS (
                                            SELECT DISTINCT lst.DOI_TUONG_ID, lst." + query_XEM + @", pnkmt." + query_DANG_KY_ID + @",lst.SO_MUI_UV STT
                                              FROM LICH_SU_TIEM_2 lst
                                              JOIN TONG_SO_PNKMT_tbl pnkmt
                                              ON lst.DOI_TUONG_ID = pnkmt.DOI_TUONG_2_ID 
                                              WHERE TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_8,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_6,'DD/MM/YYYY')) 
                                              AND lst.TRANG_THAI_MUI_TIEM = 2
                                              AND lst.IS_ACTIVE           = 0  
                                              AND lst.SO_MUI_UV IS NOT NULL
                                        ),
    
                                        SO_MUI_UV_PNKMT_15_35_TN_tbl AS (
                                            SELECT DISTINCT lst.DOI_TUONG_ID,lst." + query_XEM + @",lst.SO_MUI_UV STT
                                              FROM LICH_SU_TIEM_2 lst 
                                              JOIN DOI_TUONG_2 dt
                                              ON lst.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                                              AND dt.IS_ACTIVE      = 0
                                              AND dt.GIOI_TINH      = 1
                                              WHERE lst." + query_CO_SO_ID + @" IN (SELECT " + query_COSO_ID + @" FROM CO_SO_TIEM_CHUNG_tbl)
                                            AND lst.DOI_TUONG_ID NOT IN (SELECT DISTINCT DOI_TUONG_ID FROM SO_MUI_UV_PNMT_TN_tbl)
                                            AND TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_9,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_7,'DD/MM/YYYY'))
                                              AND (TRUNC(TO_DATE(:TOI_NGAY_8,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) >= 15*365
                                              AND (TRUNC(TO_DATE(:TU_NGAY_10,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) <= 35*365 
                                              AND lst.TRANG_THAI_MUI_TIEM                                           = 2
                                              AND lst.LOAI_CO_SO_TIEM                                               = 0
                                              AND lst.IS_ACTIVE                                                     = 0 
                                              AND lst.SO_MUI_UV IS NOT NULL
                                        ),
	
                                        SO_PHAN_UNG_NANG_NHE_tbl AS (
                                          SELECT temp_tbl." + query_DANG_KY_ID + @" , 
                                          SUM (CASE WHEN (temp_tbl.PHAN_UNG_CHA_ID = 2) THEN 1 ELSE 0 END) AS PU_NHE,
                                          SUM(CASE WHEN (temp_tbl.PHAN_UNG_CHA_ID = 3 OR temp_tbl.PHAN_UNG_CHA_ID IS NULL) THEN 1 ELSE 0 END) AS PU_NANG  
                                          FROM(        
                                            SELECT DISTINCT pnmtuv.DOI_TUONG_ID, pnmtuv." + query_DANG_KY_ID + @", pust.PHAN_UNG_CHA_ID
                                            FROM  SO_MUI_UV_PNMT_tbl pnmtuv
                                            JOIN THEO_DOI_SAU_TIEM tdst ON pnmtuv.DOI_TUONG_ID = tdst.DOI_TUONG_ID
                                            JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust ON  tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                                            JOIN PHAN_UNG_SAU_TIEM pust ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                            WHERE TRUNC(lspust.NGAY_PHAN_UNG) BETWEEN TRUNC(TO_DATE(:TU_NGAY_11,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_9,'DD/MM/YYYY'))
                                            AND lspust.IS_ACTIVE = 0
                                            AND tdst.IS_ACTIVE = 0
                                            AND pust.IS_ACTIVE = 0                  
                                            UNION        
                                            SELECT DISTINCT pnkmtuv.DOI_TUONG_ID, pnkmtuv." + query_DANG_KY_ID + @", pust.PHAN_UNG_CHA_ID
                                            FROM  SO_MUI_UV_PNKMT_15_35_tbl pnkmtuv
                                            JOIN THEO_DOI_SAU_TIEM tdst ON pnkmtuv.DOI_TUONG_ID = tdst.DOI_TUONG_ID
                                            JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust ON  tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                                            JOIN PHAN_UNG_SAU_TIEM pust ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                            WHERE TRUNC(lspust.NGAY_PHAN_UNG) BETWEEN TRUNC(TO_DATE(:TU_NGAY_12,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_10,'DD/MM/YYYY'))
                                            AND lspust.IS_ACTIVE = 0
                                            AND tdst.IS_ACTIVE = 0
                                            AND pust.IS_ACTIVE = 0
                                          ) temp_tbl GROUP BY temp_tbl." + query_DANG_KY_ID + @"
                                        )     

                                        ";
            // The dose CTEs keep injections with NGAY_TIEM in the period, TRANG_THAI_MUI_TIEM = 2
            // and a non-null SO_MUI_UV, exposed as STT, and DISTINCT folds repeated rows.
            // SO_PHAN_UNG_NANG_NHE_tbl matches reactions to people by DOI_TUONG_ID only and counts
            // them per area column. It counts distinct (person, area, PHAN_UNG_CHA_ID) triples
            // whose reaction date falls in the period. Two reactions under parent 2 add 1 to
            // PU_NHE. Parents 2 and 3 add 1 to each column, and a null parent counts toward
            // PU_NANG.
            return query;
        }

    }
}

/*
 * Builds the text of an Oracle query as a chain of common table expressions, which counts people
 * with GIOI_TINH = 1 and their recorded doses of antigen 291 for each row of TINH_HUYEN_XA_tbl.
 * The integer level picks which set of column names (TINH, HUYEN or XA) is spliced into every
 * table, so one template serves three levels. Two cohort tables come from DOI_TUONG_2: people with
 * a matching LICH_SU_MANG_THAI row, and the remaining 15–35 group. Four dose tables build on those
 * cohorts or on the facility list, a reaction table builds on two of them, and RESULTS_tbl joins
 * everything into one row per area.
 */
namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// Returns SQL text only and runs nothing. The string starts directly with the first table
        /// name and ends after RESULTS_tbl, with no WITH keyword and no final SELECT. The caller
        /// must therefore place it after a WITH clause, ending in a comma, that defines
        /// TINH_HUYEN_XA_tbl and CO_SO_TIEM_CHUNG_tbl, and then select from RESULTS_tbl. It holds
        /// 22 bind names, :TU_NGAY_1 to :TU_NGAY_12 and :TOI_NGAY_1 to :TOI_NGAY_10, and each is
        /// used once. Every one needs its own 'DD/MM/YYYY' string: TU values are the period start
        /// and TOI values the period end.
        /// </summary>
        private string getTableViewTinhHinhSuDungUVSS(int CAP_ID)
        {
            // Area column of DOI_TUONG_2 at the chosen level. Both cohort tables filter on it
            // against TINH_HUYEN_XA_tbl and carry it into the two cohort-based dose tables.
            // SO_PHAN_UNG_NANG_NHE_tbl groups by it, and tbl1 to tbl4 and tbl7 match areas through
            // it. In the reaction table, each distinct (person, area, PHAN_UNG_CHA_ID) row counts
            // once: 2 adds to PU_NHE, 3 or NULL adds to PU_NANG, and any other value adds to
            // neither. A person with rows under 2, 2 and NULL therefore adds 1 to each. Reactions
            // are joined by DOI_TUONG_ID only, with NGAY_PHAN_UNG inside the period.
            string strColum_DiaPhuongDangKy_ID = string.Empty;
            // Area ID column; it is the key of TINH_HUYEN_XA_tbl and also a column of
            // LICH_SU_TIEM_2. RESULTS_tbl builds seven subqueries, each starting from
            // TINH_HUYEN_XA_tbl with a LEFT JOIN, so every listed area gets a row of zeros even
            // without data. It then inner-joins them on this ID and sorts by it. tbl5 and tbl6
            // match on the LICH_SU_TIEM_2 value, so facility doses count under the area on the
            // dose record. tbl2 and tbl5 split rows by STT 1 to 5, and tbl4 and tbl6 by STT 1 to
            // 3; other STT values land in no column.
            string strColum_DiaPhuong_ID = string.Empty;
            // Name column of TINH_HUYEN_XA_tbl, returned as TEN_DIA_PHUONG; only tbl1 selects it,
            // grouping by ID and name together.
            string strColum_DiaPhuongTenDP = string.Empty;
            // Facility column of LICH_SU_TIEM_2, the same at every level. All four dose tables
            // keep active LICH_SU_TIEM_2 rows with NGAY_TIEM in the period, TRANG_THAI_MUI_TIEM =
            // 2 and antigen 291 in both VACXIN_KHANG_NGUYEN and LICH_SU_TIEM_KHANG_NGUYEN, made
            // distinct over person, area columns and STT. The two _TN tables replace the cohort
            // join with this column IN CO_SO_TIEM_CHUNG_tbl plus LOAI_CO_SO_TIEM = 0. The first
            // _TN table reapplies the LICH_SU_MANG_THAI window. The second reapplies the 15–35 age
            // test on DOI_TUONG_2 and skips anyone already in the first.
            string strColum_CoSo_ID = "CO_SO_ID";
            // Key column of CO_SO_TIEM_CHUNG_tbl, spelled COSO_ID there but CO_SO_ID on
            // LICH_SU_TIEM_2; the IN subqueries pair the two spellings.
            string strColum_CoSoKhamChua_ID = "COSO_ID";

            // Chooses the level's three column names. Values 0 and 1 both select the TINH columns,
            // and 2 selects HUYEN; every other value, such as 3 or -1, falls to XA. For CAP_ID = 2
            // the cohort filter becomes dt.HUYEN_DANG_KY_ID IN (SELECT HUYEN_ID FROM
            // TINH_HUYEN_XA_tbl).
            if (CAP_ID == 0 || CAP_ID == 1)
            {
                // These names are pasted unquoted into the SQL, so DOI_TUONG_2, LICH_SU_TIEM_2 and
                // TINH_HUYEN_XA_tbl must have columns spelled exactly this way, or Oracle rejects
                // the whole statement as an invalid identifier.
                strColum_DiaPhuongDangKy_ID = "TINH_DANG_KY_ID";
                strColum_DiaPhuong_ID = "TINH_ID";
                strColum_DiaPhuongTenDP = "TENTINH";
            }
            else if (CAP_ID == 2)
            {
                // Used only when CAP_ID is exactly 2; TINH_HUYEN_XA_tbl then has to expose
                // HUYEN_ID and TENHUYEN.
                strColum_DiaPhuongDangKy_ID = "HUYEN_DANG_KY_ID";
                strColum_DiaPhuong_ID = "HUYEN_ID";
                strColum_DiaPhuongTenDP = "TENHUYEN";
            }
            else
            {
                // Fallback set for any CAP_ID other than 0, 1 or 2, so an unexpected level still
                // yields query text rather than an exception.
                strColum_DiaPhuongDangKy_ID = "XA_DANG_KY_ID";
                strColum_DiaPhuong_ID = "XA_ID";
                strColum_DiaPhuongTenDP = "TENXA";
            }

            // The first two tables define the cohorts. A LICH_SU_MANG_THAI row qualifies when
            // NGAY_MANG_THAI lies from 280 days before TU_NGAY through TOI_NGAY, and
            // NGAY_SINH_EM_BE is empty or not before TU_NGAY. A row dated 200 days before the
            // start with no NGAY_SINH_EM_BE counts; one dated 300 days before does not.
            // TONG_SO_PNKMT_tbl takes people whose age in days is at least 15*365 = 5475 at
            // TOI_NGAY and at most 35*365 = 12775 at TU_NGAY. It then drops anyone in
            // TONG_SO_PNMT_tbl, so no person is in both cohorts.
            return $@" TONG_SO_PNMT_tbl AS (
                                            SELECT DISTINCT lsmt.DOI_TUONG_ID, dt.{strColum_DiaPhuongDangKy_ID} FROM DOI_TUONG_2 dt JOIN LICH_SU_MANG_THAI lsmt ON dt.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                                            AND dt.{strColum_DiaPhuongDangKy_ID} IN (SELECT {strColum_DiaPhuong_ID} FROM TINH_HUYEN_XA_tbl)
                                            AND dt.GIOI_TINH = 1
                                            AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TRUNC(TO_DATE(:TU_NGAY_1,'DD/MM/YYYY') - 280) AND TRUNC(TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')))
                                            AND (TRUNC(lsmt.NGAY_SINH_EM_BE)>= TRUNC(TO_DATE(:TU_NGAY_2,'DD/MM/YYYY')) OR TRUNC(lsmt.NGAY_SINH_EM_BE) IS NULL)
                                            AND dt.IS_ACTIVE = 0
                                            AND lsmt.IS_ACTIVE = 0  
                                        ),
	
                                        TONG_SO_PNKMT_tbl AS(
                                            SELECT DISTINCT dt.DOI_TUONG_2_ID, dt.{strColum_DiaPhuongDangKy_ID} FROM DOI_TUONG_2 dt
                                            WHERE dt.{strColum_DiaPhuongDangKy_ID} IN (SELECT {strColum_DiaPhuong_ID} FROM TINH_HUYEN_XA_tbl)
                                            AND (TRUNC(TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) >= 15*365 AND (TRUNC(TO_DATE(:TU_NGAY_3,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) <= 35*365
                                            AND dt.GIOI_TINH = 1
                                            AND dt.IS_ACTIVE = 0 
                                            AND dt.DOI_TUONG_2_ID NOT IN (SELECT DOI_TUONG_ID FROM TONG_SO_PNMT_tbl)
                                        ), 
	
                                        SO_MUI_UV_PNMT_tbl AS(
                                            SELECT  DISTINCT lst.DOI_TUONG_ID, lst.{strColum_DiaPhuong_ID}, pnmt.{strColum_DiaPhuongDangKy_ID}, lstkn.STT
                                            FROM LICH_SU_TIEM_2 lst JOIN TONG_SO_PNMT_tbl pnmt ON lst.DOI_TUONG_ID = pnmt.DOI_TUONG_ID
                                            JOIN VACXIN_KHANG_NGUYEN vxkn on lst.VACXIN_ID = vxkn.VACXIN_ID
                                            JOIN KHANGNGUYEN kn  on vxkn.KHANG_NGUYEN_ID = kn.KHANGNGUYEN_ID
                                            JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID 
                                            AND lst.DOI_TUONG_ID = lstkn.DOI_TUONG_ID 
                                            AND lstkn.KHANG_NGUYEN_ID = 291
                                            WHERE TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_4,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_3,'DD/MM/YYYY'))
                                            AND kn.KHANGNGUYEN_ID = 291
                                            AND lst.TRANG_THAI_MUI_TIEM = 2
                                            AND lst.IS_ACTIVE = 0
                                            AND kn.IS_ACTIVE = 0
                                            AND vxkn.IS_ACTIVE = 0
                                        ),
    
                                        SO_MUI_UV_PNMT_TN_tbl AS(
                                            SELECT  DISTINCT lst.DOI_TUONG_ID, lst.{strColum_DiaPhuong_ID}, lstkn.STT
                                            FROM  LICH_SU_TIEM_2 lst JOIN LICH_SU_MANG_THAI lsmt ON lst.DOI_TUONG_ID = lsmt.DOI_TUONG_ID
                                            JOIN VACXIN_KHANG_NGUYEN vxkn on lst.VACXIN_ID = vxkn.VACXIN_ID
                                            JOIN KHANGNGUYEN kn  on vxkn.KHANG_NGUYEN_ID = kn.KHANGNGUYEN_ID
                                            JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                                            AND lst.DOI_TUONG_ID = lstkn.DOI_TUONG_ID 
                                            AND lstkn.KHANG_NGUYEN_ID = 291
                                            WHERE lst.{strColum_CoSo_ID} IN (SELECT {strColum_CoSoKhamChua_ID} FROM CO_SO_TIEM_CHUNG_tbl)
                                            AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TRUNC(TO_DATE(:TU_NGAY_5,'DD/MM/YYYY') - 280) AND TRUNC(TO_DATE(:TOI_NGAY_4,'DD/MM/YYYY')))
                                            AND (TRUNC(lsmt.NGAY_SINH_EM_BE)>= TRUNC(TO_DATE(:TU_NGAY_6,'DD/MM/YYYY')) OR TRUNC(lsmt.NGAY_SINH_EM_BE) IS NULL)    
                                            AND TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_7,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_5,'DD/MM/YYYY')) 
                                            AND kn.KHANGNGUYEN_ID = 291
                                            AND lst.TRANG_THAI_MUI_TIEM = 2
                                            AND lst.LOAI_CO_SO_TIEM     = 0
                                            AND lst.IS_ACTIVE = 0
                                            AND kn.IS_ACTIVE = 0
                                            AND vxkn.IS_ACTIVE = 0
                                            AND lsmt.IS_ACTIVE = 0 
                                        ),
    
                                        SO_MUI_UV_PNKMT_15_35_tbl AS (
                                            SELECT DISTINCT lst.DOI_TUONG_ID, lst.{strColum_DiaPhuong_ID}, pnkmt.{strColum_DiaPhuongDangKy_ID},lstkn.STT
                                            FROM  LICH_SU_TIEM_2 lst JOIN TONG_SO_PNKMT_tbl pnkmt  ON lst.DOI_TUONG_ID = pnkmt.DOI_TUONG_2_ID
                                            JOIN VACXIN_KHANG_NGUYEN vxkn ON lst.VACXIN_ID = vxkn.VACXIN_ID
                                            JOIN KHANGNGUYEN kn  ON vxkn.KHANG_NGUYEN_ID = kn.KHANGNGUYEN_ID         
                                            JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID 
                                            AND lst.DOI_TUONG_ID = lstkn.DOI_TUONG_ID 
                                            AND lstkn.KHANG_NGUYEN_ID = 291
                                            WHERE TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_8,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_6,'DD/MM/YYYY')) 
                                            AND kn.KHANGNGUYEN_ID = 291
                                            AND lst.TRANG_THAI_MUI_TIEM = 2
                                            AND lst.IS_ACTIVE = 0
                                            AND kn.IS_ACTIVE = 0
                                            AND vxkn.IS_ACTIVE = 0
                                        ),
    
                                        SO_MUI_UV_PNKMT_15_35_TN_tbl AS (
                                            SELECT DISTINCT lst.DOI_TUONG_ID,lst.{strColum_DiaPhuong_ID},lstkn.STT
                                            FROM  LICH_SU_TIEM_2 lst JOIN VACXIN_KHANG_NGUYEN vxkn ON lst.VACXIN_ID = vxkn.VACXIN_ID
                                            JOIN KHANGNGUYEN kn  ON vxkn.KHANG_NGUYEN_ID = kn.KHANGNGUYEN_ID         
                                            JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID 
                                            AND lst.DOI_TUONG_ID = lstkn.DOI_TUONG_ID 
                                            AND lstkn.KHANG_NGUYEN_ID = 291
                                            JOIN DOI_TUONG_2 dt ON lstkn.DOI_TUONG_ID = dt.DOI_TUONG_2_ID AND dt.IS_ACTIVE = 0 AND dt.GIOI_TINH = 1
                                            WHERE lst.{strColum_CoSo_ID} IN (SELECT {strColum_CoSoKhamChua_ID} FROM CO_SO_TIEM_CHUNG_tbl)
                                            AND lst.DOI_TUONG_ID NOT IN (SELECT DISTINCT DOI_TUONG_ID FROM SO_MUI_UV_PNMT_TN_tbl)
                                            AND TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_9,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_7,'DD/MM/YYYY')) 
                                            AND (TRUNC(TO_DATE(:TOI_NGAY_8,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) >= 15*365 AND (TRUNC(TO_DATE(:TU_NGAY_10,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) <= 35*365
                                            AND kn.KHANGNGUYEN_ID = 291
                                            AND lst.TRANG_THAI_MUI_TIEM = 2
                                            AND lst.LOAI_CO_SO_TIEM     = 0
                                            AND lst.IS_ACTIVE = 0
                                            AND kn.IS_ACTIVE = 0
                                            AND vxkn.IS_ACTIVE = 0
                                        ),
	
                                        SO_PHAN_UNG_NANG_NHE_tbl AS (
                                          SELECT temp_tbl.{strColum_DiaPhuongDangKy_ID} , 
                                          SUM (CASE WHEN (temp_tbl.PHAN_UNG_CHA_ID = 2) THEN 1 ELSE 0 END) AS PU_NHE,
                                          SUM(CASE WHEN (temp_tbl.PHAN_UNG_CHA_ID = 3 OR temp_tbl.PHAN_UNG_CHA_ID IS NULL) THEN 1 ELSE 0 END) AS PU_NANG  
                                          FROM(        
                                            SELECT DISTINCT pnmtuv.DOI_TUONG_ID, pnmtuv.{strColum_DiaPhuongDangKy_ID}, pust.PHAN_UNG_CHA_ID
                                            FROM  SO_MUI_UV_PNMT_tbl pnmtuv
                                            JOIN THEO_DOI_SAU_TIEM tdst ON pnmtuv.DOI_TUONG_ID = tdst.DOI_TUONG_ID
                                            JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust ON  tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                                            JOIN PHAN_UNG_SAU_TIEM pust ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                            WHERE TRUNC(lspust.NGAY_PHAN_UNG) BETWEEN TRUNC(TO_DATE(:TU_NGAY_11,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_9,'DD/MM/YYYY'))
                                            AND lspust.IS_ACTIVE = 0
                                            AND tdst.IS_ACTIVE = 0
                                            AND pust.IS_ACTIVE = 0                  
                                            UNION        
                                            SELECT DISTINCT pnkmtuv.DOI_TUONG_ID, pnkmtuv.{strColum_DiaPhuongDangKy_ID}, pust.PHAN_UNG_CHA_ID
                                            FROM  SO_MUI_UV_PNKMT_15_35_tbl pnkmtuv
                                            JOIN THEO_DOI_SAU_TIEM tdst ON pnkmtuv.DOI_TUONG_ID = tdst.DOI_TUONG_ID
                                            JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust ON  tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                                            JOIN PHAN_UNG_SAU_TIEM pust ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                            WHERE TRUNC(lspust.NGAY_PHAN_UNG) BETWEEN TRUNC(TO_DATE(:TU_NGAY_12,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_10,'DD/MM/YYYY'))
                                            AND lspust.IS_ACTIVE = 0
                                            AND tdst.IS_ACTIVE = 0
                                            AND pust.IS_ACTIVE = 0
                                          ) temp_tbl GROUP BY temp_tbl.{strColum_DiaPhuongDangKy_ID}
                                        ),
	                                    RESULTS_tbl AS (
		                                    SELECT tbl1.{strColum_DiaPhuong_ID}, tbl1.TEN_DIA_PHUONG, tbl1.SO_PHU_NU_CO_THAI,
		                                    tbl2.SO_PNCT_UV1,tbl2.SO_PNCT_UV2,tbl2.SO_PNCT_UV3,tbl2.SO_PNCT_UV4,tbl2.SO_PNCT_UV5,
		                                    tbl3.SO_PHU_NU_15_35,
		                                    tbl4.SO_PN1535_UV1,tbl4.SO_PN1535_UV2,tbl4.SO_PN1535_UV3,
		                                    tbl5.SO_PNCT_UV1_TN,tbl5.SO_PNCT_UV2_TN,tbl5.SO_PNCT_UV3_TN,tbl5.SO_PNCT_UV4_TN,tbl5.SO_PNCT_UV5_TN,
		                                    tbl6.SO_PN1535_UV1_TN,tbl6.SO_PN1535_UV2_TN,tbl6.SO_PN1535_UV3_TN,
		                                    tbl7.PU_NHE,tbl7.PU_NANG
		                                    FROM 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID}, TINH_HUYEN_XA_tbl.{strColum_DiaPhuongTenDP} AS TEN_DIA_PHUONG,
			                                      NVL(count(TONG_SO_PNMT_tbl.DOI_TUONG_ID),0) AS SO_PHU_NU_CO_THAI  
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN TONG_SO_PNMT_tbl ON TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID} = TONG_SO_PNMT_tbl.{strColum_DiaPhuongDangKy_ID}
			                                      GROUP BY TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID},TINH_HUYEN_XA_tbl.{strColum_DiaPhuongTenDP}
		                                    ) tbl1
		                                    JOIN 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID}, 
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV1,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV2,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV3,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 4 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV4,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 5 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV5
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN SO_MUI_UV_PNMT_tbl  ON TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID} = SO_MUI_UV_PNMT_tbl.{strColum_DiaPhuongDangKy_ID}
			                                      GROUP BY TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID}
		                                    ) tbl2 ON tbl1.{strColum_DiaPhuong_ID} = tbl2.{strColum_DiaPhuong_ID}
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID},
			                                      NVL(count(TONG_SO_PNKMT_tbl.DOI_TUONG_2_ID),0) AS SO_PHU_NU_15_35
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN TONG_SO_PNKMT_tbl ON TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID} = TONG_SO_PNKMT_tbl.{strColum_DiaPhuongDangKy_ID}
			                                      GROUP BY TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID}
		                                    ) tbl3 ON  tbl1.{strColum_DiaPhuong_ID} = tbl3.{strColum_DiaPhuong_ID}
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID},
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV1,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV2,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV3	
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_MUI_UV_PNKMT_15_35_tbl ON TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID} = SO_MUI_UV_PNKMT_15_35_tbl.{strColum_DiaPhuongDangKy_ID}
			                                      GROUP BY TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID}
		                                    ) tbl4 ON tbl1.{strColum_DiaPhuong_ID} = tbl4.{strColum_DiaPhuong_ID}
		                                    JOIN 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID}, 
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV1_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV2_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV3_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 4 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV4_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 5 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV5_TN
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN SO_MUI_UV_PNMT_TN_tbl  ON TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID} = SO_MUI_UV_PNMT_TN_tbl.{strColum_DiaPhuong_ID}
			                                      GROUP BY TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID}
		                                    ) tbl5 ON tbl1.{strColum_DiaPhuong_ID} = tbl5.{strColum_DiaPhuong_ID}
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID},
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV1_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV2_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV3_TN	
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_MUI_UV_PNKMT_15_35_TN_tbl ON TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID} = SO_MUI_UV_PNKMT_15_35_TN_tbl.{strColum_DiaPhuong_ID}
			                                      GROUP BY TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID}
		                                    ) tbl6 ON tbl1.{strColum_DiaPhuong_ID} = tbl6.{strColum_DiaPhuong_ID}
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID},
			                                      NVL(SO_PHAN_UNG_NANG_NHE_tbl.PU_NHE,0) AS PU_NHE,
			                                      NVL(SO_PHAN_UNG_NANG_NHE_tbl.PU_NANG,0) AS PU_NANG
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_PHAN_UNG_NANG_NHE_tbl ON TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID} = SO_PHAN_UNG_NANG_NHE_tbl.{strColum_DiaPhuongDangKy_ID}
			                                      GROUP BY TINH_HUYEN_XA_tbl.{strColum_DiaPhuong_ID},SO_PHAN_UNG_NANG_NHE_tbl.PU_NHE,
			                                      SO_PHAN_UNG_NANG_NHE_tbl.PU_NANG
		                                    ) tbl7 ON tbl1.{strColum_DiaPhuong_ID} = tbl7.{strColum_DiaPhuong_ID}
		                                    ORDER BY tbl1.{strColum_DiaPhuong_ID}
	                                    )";
        }
    }
}

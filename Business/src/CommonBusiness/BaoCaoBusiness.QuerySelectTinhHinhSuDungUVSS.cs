/*
 * Builds, as strings, the Oracle SQL for a per-location count report over subjects from
 * DOI_TUONG_2, their pregnancy history, their injections filtered to KHANG_NGUYEN_ID 291, and
 * their recorded post-injection reactions, plus a grand-total row. getTableViewTinhHinhSuDungUVSS
 * turns a level number into three column names. It returns a chain of named subqueries ending in
 * RESULTS_tbl, which has one row per location of TINH_HUYEN_XA_tbl. One of the other two methods
 * then supplies the final SELECT over RESULTS_tbl: getStringQuerySelectTinhHinhSuDungUVSS_Cong
 * gives every location row followed by a summed row, and
 * getStringQuerySelectTinhHinhSuDungUVSS_CongDon gives the summed row alone. The methods keep no
 * state, so the caller must place the fragment after a WITH clause that defines TINH_HUYEN_XA_tbl,
 * append one final SELECT, and bind the date placeholders.
 */
using System.Web;
using System.Dynamic;
using Business.Business;
using Oracle.ManagedDataAccess.Client;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
		/// <summary>
        ///     GET STRING SELECT TINH TINH HINH SU DUNG UVSS 
        ///     THEO THÔNG TƯ 26/2017/TT-BYT
        ///     NGÀY TẠO: 20/11/2020
        /// </summary>
        /// <param name="Append_String_TINH_HUYEN_XA"></param>
        /// <returns></returns>
        private string getStringQuerySelectTinhHinhSuDungUVSS_Cong(string Append_String_TINH_HUYEN_XA)
        {
            // Tags each RESULTS_tbl row with union_order 0 and one summed row with union_order 1,
            // so the outer ORDER BY puts the locations first in ascending id and the total last.
            // Because union_order differs, UNION can never merge the total with a location row.
            // The argument is pasted verbatim three times and must be RESULTS_tbl's id column, the
            // idTinhHuyenXa_tbl value for the same CAP_ID. Example: ids 5 and 3 with
            // SO_PHU_NU_CO_THAI 10 and 4 return 3, then 5, then id 0 with a NULL name and 14. An
            // empty RESULTS_tbl still yields the total row, with NULL sums.
            return @" SELECT  tbl." + Append_String_TINH_HUYEN_XA + @", tbl.TEN_DIA_PHUONG, tbl.SO_PHU_NU_CO_THAI,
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
	                            ) tbl
	                        ORDER BY union_order, tbl." + Append_String_TINH_HUYEN_XA;
        }
        /// <summary>
        /// Gives the same summed row as the second branch of the _Cong query, but without the
        /// location rows, the union or the ordering. Each sum is aliased with its RESULTS_tbl
        /// column name, so a reader can fetch the figures under the same names as a location row.
        /// </summary>
        private string getStringQuerySelectTinhHinhSuDungUVSS_CongDon()
        {
            // With no GROUP BY, this aggregate returns exactly one row even when RESULTS_tbl is
            // empty, and in that case every SUM is NULL rather than 0. The leading 0 carries no
            // alias, so Oracle names that column after the expression. Example: location rows with
            // PU_NANG 2 and 5 give PU_NANG 7.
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
        /// <summary>
        /// Each of tbl1 to tbl7 inside RESULTS_tbl starts from TINH_HUYEN_XA_tbl and LEFT JOINs its
        /// source, so a location with no matching data still gets a row, filled with zeros. Dose
        /// columns count DISTINCT rows by STT: only 1 to 5 in the pregnancy groups and 1 to 3 in
        /// the 15_35 groups land in a column. Reactions are taken only for subjects in
        /// SO_MUI_UV_PNMT_tbl or SO_MUI_UV_PNKMT_15_35_tbl. PHAN_UNG_CHA_ID 2 counts as PU_NHE, and
        /// 3 or NULL counts as PU_NANG; any other value counts in neither.
        /// </summary>
        private string getTableViewTinhHinhSuDungUVSS(int CAP_ID)
        {
            // Column of DOI_TUONG_2 that ties a subject to a location at the chosen level.
            // TONG_SO_PNMT_tbl, TONG_SO_PNKMT_tbl, SO_MUI_UV_PNMT_tbl, SO_MUI_UV_PNKMT_15_35_tbl
            // and SO_PHAN_UNG_NANG_NHE_tbl carry it under the same name, and tbl1 to tbl4 and tbl7
            // join TINH_HUYEN_XA_tbl to it.
            string idTinhHuyenXa = string.Empty;
            // Key column of TINH_HUYEN_XA_tbl, also read from LICH_SU_TIEM_2 as the injection
            // record's own location. SO_MUI_UV_PNMT_TN_tbl and SO_MUI_UV_PNKMT_15_35_TN_tbl filter
            // by this injection column instead of the subject's, and tbl5 and tbl6 join on it. The
            // latter CTE drops any subject already in the former, so a subject counts in at most
            // one of the two. It is also RESULTS_tbl's first column.
            string idTinhHuyenXa_tbl = string.Empty;
            // Name column of TINH_HUYEN_XA_tbl. Only tbl1 reads it, groups by it together with the
            // id, and renames it TEN_DIA_PHUONG.
            string tenTinhHuyen_tbl = string.Empty;

            // CAP_ID 0 and 1 produce identical SQL, and 2 selects the second set. Every other
            // value, such as 3 or -1, falls to the last branch. Each branch sets all three names,
            // so the empty-string defaults never reach the SQL, and TINH_HUYEN_XA_tbl must always
            // contain columns named after the chosen key and name.
            if (CAP_ID == 0 || CAP_ID == 1)
            {
                // For CAP_ID 0 or 1, subjects are matched to locations through dt.TINH_DANG_KY_ID,
                // and the CTEs that carry it expose a column under this same name for the
                // RESULTS_tbl joins.
                idTinhHuyenXa = "TINH_DANG_KY_ID";
                // Spliced after both the TINH_HUYEN_XA_tbl name and the lst alias, so this name
                // must exist in TINH_HUYEN_XA_tbl and LICH_SU_TIEM_2 alike.
                idTinhHuyenXa_tbl = "TINH_ID";
                // TINH_HUYEN_XA_tbl must hold this column when CAP_ID is 0 or 1; its value fills
                // TEN_DIA_PHUONG in each location row.
                tenTinhHuyen_tbl = "TENTINH";
            }
            else if (CAP_ID == 2)
            {
                // For CAP_ID 2, subjects are matched through dt.HUYEN_DANG_KY_ID instead, with the
                // same name repeated in the carrying CTEs.
                idTinhHuyenXa = "HUYEN_DANG_KY_ID";
                // Must exist both in TINH_HUYEN_XA_tbl and in LICH_SU_TIEM_2 when CAP_ID is 2.
                idTinhHuyenXa_tbl = "HUYEN_ID";
                // Supplies TEN_DIA_PHUONG when CAP_ID is 2.
                tenTinhHuyen_tbl = "TENHUYEN";
            }
            else
            {
                // Reached for any CAP_ID other than 0, 1 or 2; subjects are then matched through
                // dt.XA_DANG_KY_ID.
                idTinhHuyenXa = "XA_DANG_KY_ID";
                // Must exist both in TINH_HUYEN_XA_tbl and in LICH_SU_TIEM_2 for this fallback
                // branch.
                idTinhHuyenXa_tbl = "XA_ID";
                // Supplies TEN_DIA_PHUONG for the fallback branch.
                tenTinhHuyen_tbl = "TENXA";
            }

            // The 22 placeholders, TU_NGAY_1 to 12 and TOI_NGAY_1 to 10, each appear once and are
            // all parsed as 'DD/MM/YYYY'. TU_NGAY values serve only as lower bounds or start
            // points, and TOI_NGAY values only as upper bounds or end points. TONG_SO_PNMT_tbl
            // keeps pregnancies dated from 280 days before the start through the end, with a birth
            // date on or after the start or none; a 01/01/2020 start opens the window on
            // 27/03/2019. TONG_SO_PNKMT_tbl needs an age of at least 15*365 = 5475 days at the
            // start and at most 35*365 = 12775 days at the end, and it excludes TONG_SO_PNMT_tbl
            // subjects.
            return @" TONG_SO_PNMT_tbl AS (
                                            SELECT DISTINCT lsmt.DOI_TUONG_ID, dt."+idTinhHuyenXa+@" FROM DOI_TUONG_2 dt JOIN LICH_SU_MANG_THAI lsmt ON dt.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID
                                            AND dt."+idTinhHuyenXa+@" IN (SELECT "+idTinhHuyenXa_tbl+@" FROM TINH_HUYEN_XA_tbl)
                                            AND dt.GIOI_TINH = 1
                                            AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TRUNC(TO_DATE(:TU_NGAY_1,'DD/MM/YYYY') - 280) AND TRUNC(TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')))
                                            AND (TRUNC(lsmt.NGAY_SINH_EM_BE)>= TRUNC(TO_DATE(:TU_NGAY_2,'DD/MM/YYYY')) OR TRUNC(lsmt.NGAY_SINH_EM_BE) IS NULL)
                                            AND dt.IS_ACTIVE = 0
                                            AND lsmt.IS_ACTIVE = 0  
                                        ),
	
                                        TONG_SO_PNKMT_tbl AS(
                                            SELECT DISTINCT dt.DOI_TUONG_2_ID, dt."+idTinhHuyenXa+@" FROM DOI_TUONG_2 dt
                                            WHERE dt."+idTinhHuyenXa+@" IN (SELECT "+idTinhHuyenXa_tbl+@" FROM TINH_HUYEN_XA_tbl)
                                            AND (TRUNC(TO_DATE(:TU_NGAY_3,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) >= 15*365 AND (TRUNC(TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) <= 35*365
                                            AND dt.GIOI_TINH = 1
                                            AND dt.IS_ACTIVE = 0 
                                            AND dt.DOI_TUONG_2_ID NOT IN (SELECT DOI_TUONG_ID FROM TONG_SO_PNMT_tbl)
                                        ), 
	
                                        SO_MUI_UV_PNMT_tbl AS(
                                            SELECT  DISTINCT lst.DOI_TUONG_ID, lst."+ idTinhHuyenXa_tbl +@", pnmt."+idTinhHuyenXa+@", lstkn.STT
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
                                            SELECT  DISTINCT lst.DOI_TUONG_ID, lst."+ idTinhHuyenXa_tbl + @", lstkn.STT
                                            FROM  LICH_SU_TIEM_2 lst JOIN LICH_SU_MANG_THAI lsmt ON lst.DOI_TUONG_ID = lsmt.DOI_TUONG_ID
                                            JOIN VACXIN_KHANG_NGUYEN vxkn on lst.VACXIN_ID = vxkn.VACXIN_ID
                                            JOIN KHANGNGUYEN kn  on vxkn.KHANG_NGUYEN_ID = kn.KHANGNGUYEN_ID
                                            JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID
                                            AND lst.DOI_TUONG_ID = lstkn.DOI_TUONG_ID 
                                            AND lstkn.KHANG_NGUYEN_ID = 291
                                            WHERE lst."+ idTinhHuyenXa_tbl + @" IN (SELECT "+idTinhHuyenXa_tbl+@" FROM TINH_HUYEN_XA_tbl)
                                            AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TRUNC(TO_DATE(:TU_NGAY_5,'DD/MM/YYYY') - 280) AND TRUNC(TO_DATE(:TOI_NGAY_4,'DD/MM/YYYY')))
                                            AND (TRUNC(lsmt.NGAY_SINH_EM_BE)>= TRUNC(TO_DATE(:TU_NGAY_6,'DD/MM/YYYY')) OR TRUNC(lsmt.NGAY_SINH_EM_BE) IS NULL)    
                                            AND TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_7,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_5,'DD/MM/YYYY')) 
                                            AND kn.KHANGNGUYEN_ID = 291
                                            AND lst.TRANG_THAI_MUI_TIEM = 2
                                            AND lst.IS_ACTIVE = 0
                                            AND kn.IS_ACTIVE = 0
                                            AND vxkn.IS_ACTIVE = 0
                                            AND lsmt.IS_ACTIVE = 0 
                                        ),
    
                                        SO_MUI_UV_PNKMT_15_35_tbl AS (
                                            SELECT DISTINCT lst.DOI_TUONG_ID, lst."+ idTinhHuyenXa_tbl+@", pnkmt."+idTinhHuyenXa+@",lstkn.STT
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
                                            SELECT DISTINCT lst.DOI_TUONG_ID,lst."+ idTinhHuyenXa_tbl + @",lstkn.STT
                                            FROM  LICH_SU_TIEM_2 lst JOIN VACXIN_KHANG_NGUYEN vxkn ON lst.VACXIN_ID = vxkn.VACXIN_ID
                                            JOIN KHANGNGUYEN kn  ON vxkn.KHANG_NGUYEN_ID = kn.KHANGNGUYEN_ID         
                                            JOIN LICH_SU_TIEM_KHANG_NGUYEN lstkn ON lst.LICH_SU_TIEM_ID = lstkn.LICH_SU_TIEM_ID 
                                            AND lst.DOI_TUONG_ID = lstkn.DOI_TUONG_ID 
                                            AND lstkn.KHANG_NGUYEN_ID = 291
                                            JOIN DOI_TUONG_2 dt ON lstkn.DOI_TUONG_ID = dt.DOI_TUONG_2_ID 
                                            WHERE lst." + idTinhHuyenXa_tbl + @" IN (SELECT "+idTinhHuyenXa_tbl+@" FROM TINH_HUYEN_XA_tbl)
                                            AND lst.DOI_TUONG_ID NOT IN (SELECT DISTINCT DOI_TUONG_ID FROM SO_MUI_UV_PNMT_TN_tbl)
                                            AND TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_9,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_7,'DD/MM/YYYY')) 
                                            AND (TRUNC(TO_DATE(:TU_NGAY_10,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) >= 15*365 AND (TRUNC(TO_DATE(:TOI_NGAY_8,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) <= 35*365
                                            AND dt.GIOI_TINH = 1
                                            AND dt.IS_ACTIVE = 0
                                            AND kn.KHANGNGUYEN_ID = 291
                                            AND lst.TRANG_THAI_MUI_TIEM = 2
                                            AND lst.IS_ACTIVE = 0
                                            AND kn.IS_ACTIVE = 0
                                            AND vxkn.IS_ACTIVE = 0
                                        ),
	
                                        SO_PHAN_UNG_NANG_NHE_tbl AS (
                                          SELECT temp_tbl." + idTinhHuyenXa + @" , 
                                          SUM (CASE WHEN (temp_tbl.PHAN_UNG_CHA_ID = 2) THEN 1 ELSE 0 END) AS PU_NHE,
                                          SUM(CASE WHEN (temp_tbl.PHAN_UNG_CHA_ID = 3 OR temp_tbl.PHAN_UNG_CHA_ID IS NULL) THEN 1 ELSE 0 END) AS PU_NANG  
                                          FROM(        
                                            SELECT DISTINCT pnmtuv.DOI_TUONG_ID, pnmtuv." + idTinhHuyenXa + @", pust.PHAN_UNG_CHA_ID
                                            FROM  SO_MUI_UV_PNMT_tbl pnmtuv
                                            JOIN THEO_DOI_SAU_TIEM tdst ON pnmtuv.DOI_TUONG_ID = tdst.DOI_TUONG_ID
                                            JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust ON  tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                                            JOIN PHAN_UNG_SAU_TIEM pust ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                            WHERE TRUNC(lspust.NGAY_PHAN_UNG) BETWEEN TRUNC(TO_DATE(:TU_NGAY_11,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_9,'DD/MM/YYYY'))
                                            AND lspust.IS_ACTIVE = 0
                                            AND tdst.IS_ACTIVE = 0
                                            AND pust.IS_ACTIVE = 0                  
                                            UNION        
                                            SELECT DISTINCT pnkmtuv.DOI_TUONG_ID, pnkmtuv." + idTinhHuyenXa + @", pust.PHAN_UNG_CHA_ID
                                            FROM  SO_MUI_UV_PNKMT_15_35_tbl pnkmtuv
                                            JOIN THEO_DOI_SAU_TIEM tdst ON pnkmtuv.DOI_TUONG_ID = tdst.DOI_TUONG_ID
                                            JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust ON  tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID
                                            JOIN PHAN_UNG_SAU_TIEM pust ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                            WHERE TRUNC(lspust.NGAY_PHAN_UNG) BETWEEN TRUNC(TO_DATE(:TU_NGAY_12,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_10,'DD/MM/YYYY'))
                                            AND lspust.IS_ACTIVE = 0
                                            AND tdst.IS_ACTIVE = 0
                                            AND pust.IS_ACTIVE = 0
                                          ) temp_tbl GROUP BY temp_tbl."+idTinhHuyenXa+@"
                                        ),
	                                    RESULTS_tbl AS (
		                                    SELECT tbl1." + idTinhHuyenXa_tbl + @", tbl1.TEN_DIA_PHUONG, tbl1.SO_PHU_NU_CO_THAI,
		                                    tbl2.SO_PNCT_UV1,tbl2.SO_PNCT_UV2,tbl2.SO_PNCT_UV3,tbl2.SO_PNCT_UV4,tbl2.SO_PNCT_UV5,
		                                    tbl3.SO_PHU_NU_15_35,
		                                    tbl4.SO_PN1535_UV1,tbl4.SO_PN1535_UV2,tbl4.SO_PN1535_UV3,
		                                    tbl5.SO_PNCT_UV1_TN,tbl5.SO_PNCT_UV2_TN,tbl5.SO_PNCT_UV3_TN,tbl5.SO_PNCT_UV4_TN,tbl5.SO_PNCT_UV5_TN,
		                                    tbl6.SO_PN1535_UV1_TN,tbl6.SO_PN1535_UV2_TN,tbl6.SO_PN1535_UV3_TN,
		                                    tbl7.PU_NHE,tbl7.PU_NANG
		                                    FROM 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @", TINH_HUYEN_XA_tbl."+tenTinhHuyen_tbl+@" AS TEN_DIA_PHUONG,
			                                      NVL(count(TONG_SO_PNMT_tbl.DOI_TUONG_ID),0) AS SO_PHU_NU_CO_THAI  
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN TONG_SO_PNMT_tbl ON TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @" = TONG_SO_PNMT_tbl." + idTinhHuyenXa + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @",TINH_HUYEN_XA_tbl." + tenTinhHuyen_tbl + @"
		                                    ) tbl1
		                                    JOIN 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @", 
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV1,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV2,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV3,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 4 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV4,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 5 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV5
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN SO_MUI_UV_PNMT_tbl  ON TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @" = SO_MUI_UV_PNMT_tbl." + idTinhHuyenXa + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @"
		                                    ) tbl2 ON tbl1."+ idTinhHuyenXa_tbl + @" = tbl2." + idTinhHuyenXa_tbl + @"
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @",
			                                      NVL(count(TONG_SO_PNKMT_tbl.DOI_TUONG_2_ID),0) AS SO_PHU_NU_15_35
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN TONG_SO_PNKMT_tbl ON TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @" = TONG_SO_PNKMT_tbl." + idTinhHuyenXa + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @"
		                                    ) tbl3 ON  tbl1." + idTinhHuyenXa_tbl + @" = tbl3." + idTinhHuyenXa_tbl + @"
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @",
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV1,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV2,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV3	
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_MUI_UV_PNKMT_15_35_tbl ON TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @" = SO_MUI_UV_PNKMT_15_35_tbl." + idTinhHuyenXa + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl."+ idTinhHuyenXa_tbl + @"
		                                    ) tbl4 ON tbl1." + idTinhHuyenXa_tbl + @" = tbl4." + idTinhHuyenXa_tbl + @"
		                                    JOIN 
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @", 
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV1_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV2_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV3_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 4 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV4_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 5 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV5_TN
			                                      FROM TINH_HUYEN_XA_tbl   
			                                      LEFT JOIN SO_MUI_UV_PNMT_TN_tbl  ON TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @" = SO_MUI_UV_PNMT_TN_tbl." + idTinhHuyenXa_tbl + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @"
		                                    ) tbl5 ON tbl1." + idTinhHuyenXa_tbl + @" = tbl5." + idTinhHuyenXa_tbl + @"
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @",
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV1_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV2_TN,
			                                      NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV3_TN	
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_MUI_UV_PNKMT_15_35_TN_tbl ON TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @" = SO_MUI_UV_PNKMT_15_35_TN_tbl." + idTinhHuyenXa_tbl + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @"
		                                    ) tbl6 ON tbl1." + idTinhHuyenXa_tbl + @" = tbl6." + idTinhHuyenXa_tbl + @"
		                                    JOIN
		                                    (
			                                      SELECT TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @",
			                                      NVL(SO_PHAN_UNG_NANG_NHE_tbl.PU_NHE,0) AS PU_NHE,
			                                      NVL(SO_PHAN_UNG_NANG_NHE_tbl.PU_NANG,0) AS PU_NANG
			                                      FROM TINH_HUYEN_XA_tbl  
			                                      LEFT JOIN SO_PHAN_UNG_NANG_NHE_tbl ON TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @" = SO_PHAN_UNG_NANG_NHE_tbl." + idTinhHuyenXa + @"
			                                      GROUP BY TINH_HUYEN_XA_tbl." + idTinhHuyenXa_tbl + @",SO_PHAN_UNG_NANG_NHE_tbl.PU_NHE,
			                                      SO_PHAN_UNG_NANG_NHE_tbl.PU_NANG
		                                    ) tbl7 ON tbl1." + idTinhHuyenXa_tbl + @" = tbl7." + idTinhHuyenXa_tbl + @"
		                                    ORDER BY tbl1." + idTinhHuyenXa_tbl + @"
	                                    )";
        }
    }
}

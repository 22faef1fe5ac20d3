/*
 * Builds an Oracle SQL fragment of chained named subqueries that count women and their recorded
 * vaccination doses and post-vaccination reactions, per area, at the level chosen by CAP_ID, and
 * separately looks up one stored report row. The fragment opens with a subquery name and no WITH
 * keyword. It reads from TINH_HUYEN_XA_tbl and CO_SO_TIEM_CHUNG_tbl without defining them, so the
 * caller must place it after a WITH clause that defines both and ends in a comma. The caller must
 * also follow it with a query that reads RESULTS_tbl. Every bind parameter :TU_NGAY_1..12 and
 * :TOI_NGAY_1..10 must be bound as a DD/MM/YYYY string.
 */
using Dapper;
using System;
using System.Linq;
using Business.Business;
using Business.CommonBusiness;
using DAL;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class BCTCMR_04_TiemVaTinhHinhUVSSBusiness : GenericBussiness<Model.TCMR.BC_TCMR04_TIEM_UV>
    {
        /// <summary>
        /// Picks column names by level and concatenates them into the SQL text, so CAP_ID selects
        /// which area columns every subquery joins and groups on. Each later subquery reads the
        /// ones defined before it, so their order in the string cannot change. The dates stay bind
        /// parameters, and each parameter name appears exactly once.
        /// </summary>
        private string getTableViewTinhHinhSuDungUVSSTheoSoMuiUV(int CAP_ID)
        {
            //môt số biến để tiện cho mã nguồn bên dưới
            string DKID_TEMP = String.Empty; // DKID_TEMP là biến lưu thông tin đăng ký id : theo cấp
            // With DKID_TEMP, this names the same level's columns on two different sides:
            // DKID_TEMP is read from DOI_TUONG_2, while ID_TEMP is read from TINH_HUYEN_XA_tbl and
            // LICH_SU_TIEM_2.
            string ID_TEMP = String.Empty; // ID_TEMP là biến lưu thông tin sinh sống ID : theo cấp
            // Only RESULTS_tbl uses this, to read the area's display name from TINH_HUYEN_XA_tbl.
            string TEN_DIA_PHUONG_TEMP = String.Empty; // TEN_DIA_PHUONG_TEMP là biến lưu Tên : theo cấp
        
            //các biến trên lần lượt khởi tạo theo cấp
            string CO_SO_ID = "CO_SO_ID";
            // The two spellings differ on purpose. CO_SO_ID is the column on LICH_SU_TIEM_2 and
            // COSO_ID is the column on CO_SO_TIEM_CHUNG_tbl, and neither varies with CAP_ID.
            string COSO_ID = "COSO_ID";
            // Levels 0 and 1 share the TINH_* columns, level 2 uses the HUYEN_* columns, and any
            // other value, including negatives, falls through to the XA_* columns.
            if (CAP_ID == 0 || CAP_ID == 1)
            {
                // The three names must stay consistent within a level, because subqueries join
                // DKID_TEMP values against ID_TEMP values.
                DKID_TEMP = "TINH_DANG_KY_ID";
                ID_TEMP = "TINH_ID";
                TEN_DIA_PHUONG_TEMP = "TENTINH";
            }
            else if (CAP_ID == 2)
            {
                // Level 2 uses the HUYEN_* columns. The same three assignments are mirrored in
                // each branch.
                DKID_TEMP = "HUYEN_DANG_KY_ID";
                ID_TEMP = "HUYEN_ID";
                TEN_DIA_PHUONG_TEMP = "TENHUYEN";
            }
            else
            {
                // Any CAP_ID other than 0, 1 or 2 lands here, so an unexpected level still
                // produces valid SQL at the XA_* level.
                DKID_TEMP = "XA_DANG_KY_ID";
                ID_TEMP = "XA_ID";
                TEN_DIA_PHUONG_TEMP = "TENXA";
            }

            // TONG_SO_PNMT_tbl holds active DOI_TUONG_2 rows with GIOI_TINH = 1 whose
            // LICH_SU_MANG_THAI record has NGAY_MANG_THAI from 280 days before TU_NGAY up to
            // TOI_NGAY, and whose NGAY_SINH_EM_BE is on or after TU_NGAY or still null. For
            // example, TU_NGAY 01/03/2020 gives a lower bound of 26/05/2019. DISTINCT keeps one
            // row per person and area even when several matching records exist.
            string sql = " TONG_SO_PNMT_tbl AS (" +
                                            " SELECT DISTINCT lsmt.DOI_TUONG_ID, dt." + DKID_TEMP + " FROM DOI_TUONG_2 dt JOIN LICH_SU_MANG_THAI lsmt ON dt.DOI_TUONG_2_ID = lsmt.DOI_TUONG_ID" +
                                            " AND dt." + DKID_TEMP + " IN (SELECT " + ID_TEMP + " FROM TINH_HUYEN_XA_tbl)" +
                                            " AND dt.GIOI_TINH = 1" +
                                            " AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TRUNC(TO_DATE(:TU_NGAY_1,'DD/MM/YYYY') - 280) AND TRUNC(TO_DATE(:TOI_NGAY_1,'DD/MM/YYYY')))" +
                                            " AND (TRUNC(lsmt.NGAY_SINH_EM_BE)>= TRUNC(TO_DATE(:TU_NGAY_2,'DD/MM/YYYY')) OR TRUNC(lsmt.NGAY_SINH_EM_BE) IS NULL)" +
                                            " AND dt.IS_ACTIVE = 0" +
                                            " AND lsmt.IS_ACTIVE = 0  " +
                                        "),";

            // TONG_SO_PNKMT_tbl holds the complementary group. The NOT IN against TONG_SO_PNMT_tbl
            // keeps the two groups disjoint, so no person is counted in both.
            sql += " TONG_SO_PNKMT_tbl AS(";
            // The age window counts 365-day years: at TOI_NGAY the person must be at least 15*365
            // = 5475 days old, and at TU_NGAY at most 35*365 = 12775 days old. Leap days are not
            // counted, so the cut-off can be a few days from the calendar birthday.
            sql += " SELECT DISTINCT dt.DOI_TUONG_2_ID, dt." + DKID_TEMP + " FROM DOI_TUONG_2 dt" +
                                            " WHERE dt." + DKID_TEMP + " IN (SELECT " + ID_TEMP + " FROM TINH_HUYEN_XA_tbl)" +
                                            " AND (TRUNC(TO_DATE(:TOI_NGAY_2,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) >= 15*365 AND (TRUNC(TO_DATE(:TU_NGAY_3,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) <= 35*365" +
                                            " AND dt.GIOI_TINH = 1" +
                                            " AND dt.IS_ACTIVE = 0 " +
                                            " AND dt.DOI_TUONG_2_ID NOT IN (SELECT DOI_TUONG_ID FROM TONG_SO_PNMT_tbl)" +
                                        "), ";

            // SO_MUI_UV_PNMT_tbl lists the doses given to the TONG_SO_PNMT_tbl group inside the
            // date range. SO_MUI_UV is renamed STT, and rows with a null SO_MUI_UV are dropped so
            // every dose has a number for RESULTS_tbl to bucket.
            sql += " SO_MUI_UV_PNMT_tbl AS(";
            // The row carries both the dose record's own area column (ID_TEMP) and the person's
            // area column (DKID_TEMP). RESULTS_tbl groups this subquery by DKID_TEMP, so doses are
            // credited to where the person is registered. DISTINCT collapses repeated records of
            // the same dose number for a person.
            sql += " SELECT  DISTINCT lst.DOI_TUONG_ID, lst." + ID_TEMP + ", pnmt." + DKID_TEMP + " ,lst.SO_MUI_UV STT" +
                                              " FROM LICH_SU_TIEM_2 lst" +
                                              " JOIN TONG_SO_PNMT_tbl pnmt" +
                                              " ON lst.DOI_TUONG_ID = pnmt.DOI_TUONG_ID" +
                                              " WHERE TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_4,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_3,'DD/MM/YYYY'))" +
                                              " AND lst.TRANG_THAI_MUI_TIEM = 2" + //Đã tiêm
                                              " AND lst.IS_ACTIVE           = 0" +
                                              " AND lst.SO_MUI_UV IS NOT NULL" +
                                        "),";

            // SO_MUI_UV_PNMT_TN_tbl repeats the pregnancy conditions from TONG_SO_PNMT_tbl
            // directly rather than reusing it, so it is not limited by the person's area. Instead
            // it keeps only doses given at facilities listed in CO_SO_TIEM_CHUNG_tbl with
            // LOAI_CO_SO_TIEM = 0.
            sql += " SO_MUI_UV_PNMT_TN_tbl AS(";
            // Without a DKID_TEMP column, RESULTS_tbl can only group this by the dose record's
            // ID_TEMP, meaning the place of vaccination. A person with several matching pregnancy
            // records still yields one row per dose number because of DISTINCT.
            sql += " SELECT  DISTINCT lst.DOI_TUONG_ID, lst." + ID_TEMP + ",lst.SO_MUI_UV STT" +
                                            " FROM LICH_SU_TIEM_2 lst" +
                                              " JOIN DOI_TUONG_2 dt" +
                                              " ON lst.DOI_TUONG_ID = dt.DOI_TUONG_2_ID" +
                                              " AND dt.IS_ACTIVE      = 0" +
                                              " AND dt.GIOI_TINH      = 1" +
                                              " JOIN LICH_SU_MANG_THAI lsmt" +
                                              " ON lst.DOI_TUONG_ID = lsmt.DOI_TUONG_ID   " +
                                              " WHERE lst." + CO_SO_ID + " IN (SELECT " + COSO_ID + " FROM CO_SO_TIEM_CHUNG_tbl)" +
                                            " AND (TRUNC(lsmt.NGAY_MANG_THAI) BETWEEN TRUNC(TO_DATE(:TU_NGAY_5,'DD/MM/YYYY') - 280) AND TRUNC(TO_DATE(:TOI_NGAY_4,'DD/MM/YYYY')))" +
                                              " AND (TRUNC(lsmt.NGAY_SINH_EM_BE)>= TRUNC(TO_DATE(:TU_NGAY_6,'DD/MM/YYYY'))" +
                                              " OR TRUNC(lsmt.NGAY_SINH_EM_BE)  IS NULL)" +
                                              " AND TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_7,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_5,'DD/MM/YYYY')) " +
                                              " AND lst.TRANG_THAI_MUI_TIEM = 2" +
                                              " AND lst.LOAI_CO_SO_TIEM     = 0" +
                                              " AND lst.IS_ACTIVE           = 0 " +
                                              " AND lsmt.IS_ACTIVE          = 0" +
                                              " AND lst.SO_MUI_UV IS NOT NULL" +
                                        "),";

            // SO_MUI_UV_PNKMT_15_35_tbl mirrors SO_MUI_UV_PNMT_tbl for the disjoint
            // TONG_SO_PNKMT_tbl group, so it inherits that group's age window and area filter.
            sql += " SO_MUI_UV_PNKMT_15_35_tbl AS (";
            // The join column is DOI_TUONG_2_ID, because TONG_SO_PNKMT_tbl selects that column
            // rather than DOI_TUONG_ID.
            sql += " SELECT DISTINCT lst.DOI_TUONG_ID, lst." + ID_TEMP + ", pnkmt." + DKID_TEMP + ",lst.SO_MUI_UV STT" +
                                              " FROM LICH_SU_TIEM_2 lst" +
                                              " JOIN TONG_SO_PNKMT_tbl pnkmt" +
                                              " ON lst.DOI_TUONG_ID = pnkmt.DOI_TUONG_2_ID " +
                                              " WHERE TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_8,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_6,'DD/MM/YYYY')) " +
                                              " AND lst.TRANG_THAI_MUI_TIEM = 2" +
                                              " AND lst.IS_ACTIVE           = 0  " +
                                              " AND lst.SO_MUI_UV IS NOT NULL" +
                                        "),";

            // SO_MUI_UV_PNKMT_15_35_TN_tbl is the facility-based counterpart of
            // SO_MUI_UV_PNMT_TN_tbl. Anyone already counted there is excluded, so the two facility
            // groups stay disjoint in the same way as the area groups.
            sql += " SO_MUI_UV_PNKMT_15_35_TN_tbl AS (";
            // The age window is recomputed here from DOI_TUONG_2 with the same 5475 and 12775 day
            // limits, because this subquery does not go through TONG_SO_PNKMT_tbl. Grouping later
            // uses the dose record's ID_TEMP, as for the other facility subquery.
            sql += " SELECT DISTINCT lst.DOI_TUONG_ID,lst." + ID_TEMP + ",lst.SO_MUI_UV STT" +
                                              " FROM LICH_SU_TIEM_2 lst " +
                                              " JOIN DOI_TUONG_2 dt" +
                                              " ON lst.DOI_TUONG_ID = dt.DOI_TUONG_2_ID" +
                                              " AND dt.IS_ACTIVE      = 0" +
                                              " AND dt.GIOI_TINH      = 1" +
                                              " WHERE lst." + CO_SO_ID + " IN (SELECT " + COSO_ID + " FROM CO_SO_TIEM_CHUNG_tbl)" +
                                            " AND lst.DOI_TUONG_ID NOT IN (SELECT DISTINCT DOI_TUONG_ID FROM SO_MUI_UV_PNMT_TN_tbl)" +
                                            " AND TRUNC(lst.NGAY_TIEM) BETWEEN TRUNC(TO_DATE(:TU_NGAY_9,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_7,'DD/MM/YYYY'))" +
                                              " AND (TRUNC(TO_DATE(:TOI_NGAY_8,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) >= 15*365" +
                                              " AND (TRUNC(TO_DATE(:TU_NGAY_10,'DD/MM/YYYY')) - TRUNC(dt.NGAY_SINH)) <= 35*365 " +
                                              " AND lst.TRANG_THAI_MUI_TIEM                                           = 2" +
                                              " AND lst.LOAI_CO_SO_TIEM                                               = 0" +
                                              " AND lst.IS_ACTIVE                                                     = 0 " +
                                              " AND lst.SO_MUI_UV IS NOT NULL" +
                                        "),";

            // Counts reactions per DKID_TEMP for people in the two area-based dose subqueries
            // only. The facility-based subqueries are not included. Reactions are reached through
            // THEO_DOI_SAU_TIEM, then LICH_SU_PHAN_UNG_SAU_TIEM, then PHAN_UNG_SAU_TIEM, and only
            // reaction dates inside the range count. The inner DISTINCT and UNION leave one row
            // per person, area and PHAN_UNG_CHA_ID. A person whose reactions have both 2 and 3 is
            // therefore counted once in PU_NHE and once in PU_NANG. A null PHAN_UNG_CHA_ID counts
            // as PU_NANG, and any other value counts in neither column.
            sql += " SO_PHAN_UNG_NANG_NHE_tbl AS (" +
                                          " SELECT temp_tbl." + DKID_TEMP + " , " +
                                          " SUM (CASE WHEN (temp_tbl.PHAN_UNG_CHA_ID = 2) THEN 1 ELSE 0 END) AS PU_NHE," +
                                          " SUM(CASE WHEN (temp_tbl.PHAN_UNG_CHA_ID = 3 OR temp_tbl.PHAN_UNG_CHA_ID IS NULL) THEN 1 ELSE 0 END) AS PU_NANG  " +
                                          " FROM(        " +
                                            " SELECT DISTINCT pnmtuv.DOI_TUONG_ID, pnmtuv." + DKID_TEMP + ", pust.PHAN_UNG_CHA_ID" +
                                            " FROM  SO_MUI_UV_PNMT_tbl pnmtuv" +
                                            " JOIN THEO_DOI_SAU_TIEM tdst ON pnmtuv.DOI_TUONG_ID = tdst.DOI_TUONG_ID" +
                                            " JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust ON  tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID" +
                                            " JOIN PHAN_UNG_SAU_TIEM pust ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID" +
                                            " WHERE TRUNC(lspust.NGAY_PHAN_UNG) BETWEEN TRUNC(TO_DATE(:TU_NGAY_11,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_9,'DD/MM/YYYY'))" +
                                            " AND lspust.IS_ACTIVE = 0" +
                                            " AND tdst.IS_ACTIVE = 0" +
                                            " AND pust.IS_ACTIVE = 0                  " +
                                            " UNION        " +
                                            " SELECT DISTINCT pnkmtuv.DOI_TUONG_ID, pnkmtuv." + DKID_TEMP + ", pust.PHAN_UNG_CHA_ID" +
                                            " FROM  SO_MUI_UV_PNKMT_15_35_tbl pnkmtuv" +
                                            " JOIN THEO_DOI_SAU_TIEM tdst ON pnkmtuv.DOI_TUONG_ID = tdst.DOI_TUONG_ID" +
                                            " JOIN LICH_SU_PHAN_UNG_SAU_TIEM lspust ON  tdst.THEO_DOI_SAU_TIEM_ID = lspust.THEO_DOI_SAU_TIEM_ID" +
                                            " JOIN PHAN_UNG_SAU_TIEM pust ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID" +
                                            " WHERE TRUNC(lspust.NGAY_PHAN_UNG) BETWEEN TRUNC(TO_DATE(:TU_NGAY_12,'DD/MM/YYYY')) AND TRUNC(TO_DATE(:TOI_NGAY_10,'DD/MM/YYYY'))" +
                                            " AND lspust.IS_ACTIVE = 0" +
                                            " AND tdst.IS_ACTIVE = 0" +
                                            " AND pust.IS_ACTIVE = 0" +
                                          ") temp_tbl GROUP BY temp_tbl." + DKID_TEMP +
                                        "),";

            // RESULTS_tbl gives one row per TINH_HUYEN_XA_tbl area. Each of the seven subqueries
            // starts from that table with a LEFT JOIN and groups by ID_TEMP, so areas with no
            // matches still appear with zeros, and the inner JOINs on ID_TEMP then line them up.
            // COUNT of a non-matching left join is already 0, and NVL turns the null SUM into 0.
            // For example, two women with dose 1 and one with dose 2 give SO_PNCT_UV1 = 2 and
            // SO_PNCT_UV2 = 1. Dose numbers above 5 (or above 3 for the 15-35 columns) are counted
            // nowhere. tbl5 and tbl6 match on ID_TEMP, while the others match on DKID_TEMP. tbl7
            // also groups by PU_NHE and PU_NANG, which works because SO_PHAN_UNG_NANG_NHE_tbl has
            // one row per area.
            sql += " RESULTS_tbl AS ("+ 

		                                    " SELECT tbl1." + ID_TEMP + ", tbl1.TEN_DIA_PHUONG, tbl1.SO_PHU_NU_CO_THAI,"+
		                                    " tbl2.SO_PNCT_UV1,tbl2.SO_PNCT_UV2,tbl2.SO_PNCT_UV3,tbl2.SO_PNCT_UV4,tbl2.SO_PNCT_UV5,"+
		                                    " tbl3.SO_PHU_NU_15_35,"+
		                                    " tbl4.SO_PN1535_UV1,tbl4.SO_PN1535_UV2,tbl4.SO_PN1535_UV3,"+
		                                    " tbl5.SO_PNCT_UV1_TN,tbl5.SO_PNCT_UV2_TN,tbl5.SO_PNCT_UV3_TN,tbl5.SO_PNCT_UV4_TN,tbl5.SO_PNCT_UV5_TN,"+
		                                    " tbl6.SO_PN1535_UV1_TN,tbl6.SO_PN1535_UV2_TN,tbl6.SO_PN1535_UV3_TN,"+
		                                    " tbl7.PU_NHE,tbl7.PU_NANG"+
		                                    " FROM "+ 
		                                    " ("+ 
			                                      " SELECT TINH_HUYEN_XA_tbl." + ID_TEMP + ", TINH_HUYEN_XA_tbl." + TEN_DIA_PHUONG_TEMP + " AS TEN_DIA_PHUONG,"+ 
			                                      " NVL(count(TONG_SO_PNMT_tbl.DOI_TUONG_ID),0) AS SO_PHU_NU_CO_THAI  "+ 
			                                      " FROM TINH_HUYEN_XA_tbl   "+ 
			                                      " LEFT JOIN TONG_SO_PNMT_tbl ON TINH_HUYEN_XA_tbl." + ID_TEMP + " = TONG_SO_PNMT_tbl." + DKID_TEMP + ""+ 
			                                      " GROUP BY TINH_HUYEN_XA_tbl." + ID_TEMP + ",TINH_HUYEN_XA_tbl." + TEN_DIA_PHUONG_TEMP + ""+ 
		                                    " ) tbl1"+ 
		                                    " JOIN "+ 
		                                    " ("+ 
			                                      " SELECT TINH_HUYEN_XA_tbl." + ID_TEMP + ", "+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV1,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV2,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV3,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 4 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV4,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_tbl.STT = 5 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV5"+ 
			                                      " FROM TINH_HUYEN_XA_tbl   "+ 
			                                      " LEFT JOIN SO_MUI_UV_PNMT_tbl  ON TINH_HUYEN_XA_tbl." + ID_TEMP + " = SO_MUI_UV_PNMT_tbl." + DKID_TEMP + ""+ 
			                                      " GROUP BY TINH_HUYEN_XA_tbl." + ID_TEMP + ""+ 
		                                    " ) tbl2 ON tbl1." + ID_TEMP + " = tbl2." + ID_TEMP +""+ 
		                                    " JOIN"+ 
		                                    " ("+ 
			                                      " SELECT TINH_HUYEN_XA_tbl." + ID_TEMP + ","+
			                                      " NVL(count(TONG_SO_PNKMT_tbl.DOI_TUONG_2_ID),0) AS SO_PHU_NU_15_35 "+
			                                      " FROM TINH_HUYEN_XA_tbl   "+ 
			                                      " LEFT JOIN TONG_SO_PNKMT_tbl ON TINH_HUYEN_XA_tbl." + ID_TEMP + " = TONG_SO_PNKMT_tbl." + DKID_TEMP + ""+ 
			                                      " GROUP BY TINH_HUYEN_XA_tbl." + ID_TEMP + ""+ 
		                                    " ) tbl3 ON  tbl1." + ID_TEMP + " = tbl3." + ID_TEMP + ""+ 
		                                    " JOIN"+ 
		                                    " ("+ 
			                                      " SELECT TINH_HUYEN_XA_tbl." + ID_TEMP + ","+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV1,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV2,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV3	"+ 
			                                      " FROM TINH_HUYEN_XA_tbl  "+ 
			                                      " LEFT JOIN SO_MUI_UV_PNKMT_15_35_tbl ON TINH_HUYEN_XA_tbl." + ID_TEMP + " = SO_MUI_UV_PNKMT_15_35_tbl." + DKID_TEMP + ""+ 
			                                      " GROUP BY TINH_HUYEN_XA_tbl." + ID_TEMP + ""+ 
		                                    " ) tbl4 ON tbl1." + ID_TEMP + " = tbl4." + ID_TEMP + ""+ 
		                                    " JOIN "+ 
		                                    " ("+ 
			                                      " SELECT TINH_HUYEN_XA_tbl." + ID_TEMP + ", "+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV1_TN,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV2_TN,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV3_TN,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 4 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV4_TN,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNMT_TN_tbl.STT = 5 THEN 1 ELSE 0 END),0) AS SO_PNCT_UV5_TN"+ 
			                                      " FROM TINH_HUYEN_XA_tbl   "+ 
			                                      " LEFT JOIN SO_MUI_UV_PNMT_TN_tbl  ON TINH_HUYEN_XA_tbl." + ID_TEMP + " = SO_MUI_UV_PNMT_TN_tbl." + ID_TEMP +""+ 
			                                      " GROUP BY TINH_HUYEN_XA_tbl." + ID_TEMP + ""+ 
		                                    " ) tbl5 ON tbl1." + ID_TEMP + " = tbl5." + ID_TEMP + ""+ 
		                                    " JOIN"+ 
		                                    " ("+ 
			                                      " SELECT TINH_HUYEN_XA_tbl." + ID_TEMP + ","+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 1 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV1_TN,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 2 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV2_TN,"+ 
			                                      " NVL(SUM (CASE WHEN SO_MUI_UV_PNKMT_15_35_TN_tbl.STT = 3 THEN 1 ELSE 0 END),0) AS SO_PN1535_UV3_TN	"+ 
			                                      " FROM TINH_HUYEN_XA_tbl  "+ 
			                                      " LEFT JOIN SO_MUI_UV_PNKMT_15_35_TN_tbl ON TINH_HUYEN_XA_tbl." + ID_TEMP + " = SO_MUI_UV_PNKMT_15_35_TN_tbl." + ID_TEMP + ""+ 
			                                      " GROUP BY TINH_HUYEN_XA_tbl." + ID_TEMP + ""+ 
		                                    " ) tbl6 ON tbl1." + ID_TEMP + " = tbl6." + ID_TEMP + ""+ 
		                                    " JOIN"+ 
		                                    " ("+ 
			                                      " SELECT TINH_HUYEN_XA_tbl." + ID_TEMP + ","+ 
			                                      " NVL(SO_PHAN_UNG_NANG_NHE_tbl.PU_NHE,0) AS PU_NHE,"+ 
			                                      " NVL(SO_PHAN_UNG_NANG_NHE_tbl.PU_NANG,0) AS PU_NANG"+ 
			                                      " FROM TINH_HUYEN_XA_tbl  "+ 
			                                      " LEFT JOIN SO_PHAN_UNG_NANG_NHE_tbl ON TINH_HUYEN_XA_tbl." + ID_TEMP + " = SO_PHAN_UNG_NANG_NHE_tbl." + DKID_TEMP + ""+ 
			                                      " GROUP BY TINH_HUYEN_XA_tbl." + ID_TEMP + ",SO_PHAN_UNG_NANG_NHE_tbl.PU_NHE,"+ 
			                                      " SO_PHAN_UNG_NANG_NHE_tbl.PU_NANG"+ 
		                                    " ) tbl7 ON tbl1." + ID_TEMP + " = tbl7." + ID_TEMP + ""+ 
		                                    " ORDER BY tbl1." + ID_TEMP + ""+ 
	                                    ")";
            // The returned text ends with the closing parenthesis of RESULTS_tbl and no trailing
            // comma, so the caller's SQL must continue with a main query rather than another named
            // subquery.
            return sql;
        }

        #region ===========================  BCTCMR_04 Báo Cáo Tiêm UV =============================
        /// <summary>
        /// Returns the first row of All that matches the month, year, TINH_ID and level in
        /// SearchParam and whose IS_ACTIVE equals Constant.IS_ACTIVE, or null when none matches. It
        /// does not run the SQL built above.
        /// </summary>
        public Model.TCMR.BC_TCMR04_TIEM_UV GetBC04UVByTinhCap(BaoCaoSearchParamBO SearchParam)
        {
            // CAP_ID is cast to int and Constant.IS_ACTIVE to short so they compare with the
            // model's CAP and IS_ACTIVE types. When several rows match, the one All yields first
            // is returned.
            return All.FirstOrDefault(o => o.THANG == SearchParam.THANG && o.NAM == SearchParam.NAM
            && o.TINH_ID == SearchParam.TINH_ID && o.CAP == (int)SearchParam.CAP_ID && o.IS_ACTIVE == (short)Constant.IS_ACTIVE);
        }
        #endregion
    }
}

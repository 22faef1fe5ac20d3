/*
 * Builds Oracle SQL for a vaccination report class and runs it through the Entity Framework
 * context as raw SQL, mapping the result columns onto report row types. The first method opens a
 * WITH clause with a location CTE. That CTE lists the active provinces, districts or communes for
 * the level in CAP_ID. The rest of the text comes from other helpers of the class. The second
 * method reads one facility's newborn vaccination rows and merges each child's rows into a single
 * record. The third returns a WHERE fragment that chains commune, district, province and region
 * aliases for a level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Oracle.ManagedDataAccess.Client;
using System.Data.Entity;
using Business.Business;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// TU_NGAY and TOI_NGAY are passed through as strings and are bound to every numbered date
        /// placeholder. Type 1 selects the per-period query and any other value selects the
        /// cumulative one.
        /// </summary>
        public List<BaoCaoTiemVXUVvaTinhHinhBenhUVSSNew> getStringSelectTinhHinhSuDungUVSS(BaoCaoSearchBO SearchParam, string TU_NGAY, string TOI_NGAY, int Type)
        {
            try
            {
                string query = string.Empty;
                string query_tableName = string.Empty;
                string query_condition = string.Empty;
                // Called first because its text must follow the location CTE. Each CTE below ends
                // with a comma, so by SQL syntax querySelect has to begin with another CTE
                // definition.
                string querySelect = getTableViewTinhHinhSuDungUVSS(SearchParam.CAP_ID);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // Levels: 0 is all active provinces, 1 is provinces of one region, 2 is districts
                // of one province, 3 is communes of one district, and 4 is a single commune. Any
                // other CAP_ID leaves query_tableName and query_condition empty and adds no
                // location parameter, so WITH is followed directly by querySelect.
                if (SearchParam.CAP_ID == 0)
                {
                    query_tableName = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT TINH_ID, TENTINH FROM TINH WHERE IS_ACTIVE = 0
	                                    ),";
                    // The id column name is passed only to the Type 1 builder. The cumulative
                    // builder takes no arguments.
                    query_condition = "TINH_ID ";
                }
                else if (SearchParam.CAP_ID == 1)
                {
                    query_tableName = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT TINH_ID, TENTINH FROM TINH WHERE IS_ACTIVE = 0 AND VUNG_MIEN = :VUNG_MIEN_ID
	                                    ),";
                    query_condition = "TINH_ID ";
                    // The parameter name matches the :VUNG_MIEN_ID placeholder without its colon.
                    // Only the chosen level adds a location parameter, so the list holds at most
                    // one before the dates.
                    parameters.Add(new OracleParameter("VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID));
                }
                else if (SearchParam.CAP_ID == 2)
                {
                    query_tableName = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT HUYEN_ID, TENHUYEN FROM HUYEN WHERE IS_ACTIVE = 0 AND TINH_ID = :TINH_ID
	                                    ),";
                    query_condition = "HUYEN_ID ";
                    parameters.Add(new OracleParameter("TINH_ID", SearchParam.TINH_ID));
                }
                else if (SearchParam.CAP_ID == 3)
                {
                    query_tableName = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT XA_ID, TENXA FROM XA WHERE IS_ACTIVE = 0 AND HUYEN_ID = :HUYEN_ID
	                                    ),";
                    query_condition = "XA_ID ";
                    parameters.Add(new OracleParameter("HUYEN_ID", SearchParam.HUYEN_ID));
                }
                else if (SearchParam.CAP_ID == 4)
                {
                    query_tableName = @"TINH_HUYEN_XA_tbl AS (
		                                    SELECT XA_ID, TENXA FROM XA WHERE IS_ACTIVE = 0 AND XA_ID = :XA_ID
	                                    ),";
                    query_condition = "XA_ID ";
                    parameters.Add(new OracleParameter("XA_ID", SearchParam.XA_ID));
                }
                if (Type == 1)
                {
                    query = "WITH " + query_tableName + querySelect + getStringQuerySelectTinhHinhSuDungUVSS_Cong(query_condition);
                }
                else
                {
                    query = "WITH " + query_tableName + querySelect + getStringQuerySelectTinhHinhSuDungUVSS_CongDon();
                }
                // These numbered names must exist in the assembled SQL. The location parameter
                // sits first, and the dates follow in a fixed interleaved order, which should
                // track the order their placeholders appear in case the command binds by position
                // rather than by name. Adding a placeholder to a helper means adding a matching
                // entry here.
                parameters.Add(new OracleParameter("TU_NGAY_1", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_1", TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_2", TU_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_3", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_2", TOI_NGAY));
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
                parameters.Add(new OracleParameter("TU_NGAY_10", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_8", TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_11", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_9", TOI_NGAY));
                parameters.Add(new OracleParameter("TU_NGAY_12", TU_NGAY));
                parameters.Add(new OracleParameter("TOI_NGAY_10", TOI_NGAY));
                // The query runs and is fully materialized. Result columns are matched to
                // BaoCaoTiemVXUVvaTinhHinhBenhUVSSNew properties by name.
                return context.Database.SqlQuery<BaoCaoTiemVXUVvaTinhHinhBenhUVSSNew>(query, parameters.ToArray()).ToList();
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so callers see the database exception
                // unchanged.
                throw;
            }
        }

        /// <summary>
        /// Dates are bound as dd/mm/yyyy strings and compared on truncated days, so both ends are
        /// inclusive. Rows must belong to the facility cosoId and have TRANG_THAI_MUI_TIEM = 2. A
        /// row qualifies either through antigen 3 with VGBSS_24H filled in, or as the first dose of
        /// vaccine 2.
        /// </summary>
        public List<BV_TreTiemVGBSS> BaoCaoTreTiemVacxinVGBSS_BenhVien(int cosoId, BaoCaoSearchBO SearchParam)
        {
            // These ids are compared with each row's VACXIN_ID to decide which output fields the
            // row fills.
            int VgbVaccineId = 1;
            int BCGvaccineId = 2;
            List<OracleParameter> parameters = new List<OracleParameter>();
            string query = @"SELECT DISTINCT dt.DOI_TUONG_2_ID as DOI_TUONG_ID, dt.HO_TEN  as HO_VA_TEN_TRE, dt.GIOI_TINH, dt.NGAY_SINH,
                                   sdct.CAN_NANG, sdct.DON_VI_CAN_NANG, dt.TEN_ME, dt.DIEN_THOAI_ME, t.TENTINH as TEN_TINH , h.TENHUYEN as TEN_HUYEN,
                                   x.TENXA as TEN_XA ,  dt.DIA_CHI_DANG_KY , lst_kn.VGBSS_24H ,  to_char (lst_kn.NGAY_TIEM , 'dd/mm/yyyy') NGAY_TIEM,lst.LO_VACXIN as SO_LO_VAC_XIN
                           ,lst.VACXIN_ID
                            FROM DOI_TUONG_2 dt
                                 left join TINH t on t.TINH_ID = dt.TINH_DANG_KY_ID and t.IS_ACTIVE = 0
                                 left join HUYEN h on h.HUYEN_ID = dt.HUYEN_DANG_KY_ID and h.IS_ACTIVE =0
                                 left join XA x on x.XA_ID = dt.XA_DANG_KY_ID  and x.IS_ACTIVE =0
                                 join LICH_SU_TIEM_2 lst on lst.DOI_TUONG_ID = dt.DOI_TUONG_2_ID 
                                 join LICH_SU_TIEM_KHANG_NGUYEN lst_kn on lst_kn.LICH_SU_TIEM_ID = lst.LICH_SU_TIEM_ID
                                 left join SO_DO_CO_THE sdct on sdct.DOI_TUONG_ID = dt.DOI_TUONG_2_ID  and sdct.IS_ACTIVE =0   and sdct.SO_SINH = 1
                            WHERE dt.IS_ACTIVE =0 and lst.IS_ACTIVE =0 and lst.TRANG_THAI_MUI_TIEM = 2 and lst.CO_SO_ID =:cosoTiem
                                  and trunc(lst_kn.NGAY_TIEM) >= trunc(TO_DATE(:TU_NGAY,'DD/MM/YYYY'))  
                                  and trunc(lst_kn.NGAY_TIEM) <= trunc(TO_DATE(:TOI_NGAY,'DD/MM/YYYY'))
                                   
                                  and (
                                       (lst_kn.VGBSS_24H is not null  and lst_kn.khang_nguyen_id = 3)
                                        OR
                                       ( lst.VACXIN_ID =2 and lst.thu_tu_mui_tiem =1)
                                       )
                            ORDER by dt.HO_TEN   ";
            // The names match :cosoTiem, :TU_NGAY and :TOI_NGAY in the query text, and are added
            // in the order those placeholders appear.
            parameters.Add(new OracleParameter("cosoTiem", cosoId));
            parameters.Add(new OracleParameter("TU_NGAY", SearchParam.TU_NGAY));
            parameters.Add(new OracleParameter("TOI_NGAY", SearchParam.TOI_NGAY));
            List<BV_TreTiemVGBSS> lstTemp = new List<BV_TreTiemVGBSS>();
            // Rows are grouped by the child's identity and display fields, so each child normally
            // yields one output record. Because weight is part of the key, a child with two
            // birth-measurement rows of different CAN_NANG produces two groups, and so two output
            // records.
            var lstGroupTreTiem = context.Database.SqlQuery<BV_TreTiemVGBSS>(query, parameters.ToArray())
                                                .ToList().GroupBy(z => new { z.DOI_TUONG_ID, z.HO_VA_TEN_TRE, z.GIOI_TINH, z.NGAY_SINH, z.CAN_NANG, z.DON_VI_CAN_NANG, z.TEN_ME, z.DIEN_THOAI_ME, z.TEN_TINH, z.TEN_HUYEN, z.TEN_XA, z.DIA_CHI_DANG_KY }).ToList();
            foreach (var group in lstGroupTreTiem)
            {
                BV_TreTiemVGBSS bvVgbss = new BV_TreTiemVGBSS
                {
                    DOI_TUONG_ID = group.Key.DOI_TUONG_ID,
                    HO_VA_TEN_TRE = group.Key.HO_VA_TEN_TRE,
                    GIOI_TINH = group.Key.GIOI_TINH,
                    NGAY_SINH = group.Key.NGAY_SINH,
                    CAN_NANG = group.Key.CAN_NANG,
                    DON_VI_CAN_NANG = group.Key.DON_VI_CAN_NANG,
                    TEN_ME = group.Key.TEN_ME,
                    DIEN_THOAI_ME = group.Key.DIEN_THOAI_ME,
                    TEN_TINH = group.Key.TEN_TINH,
                    TEN_HUYEN = group.Key.TEN_HUYEN,
                    TEN_XA = group.Key.TEN_XA,
                    DIA_CHI_DANG_KY = group.Key.DIA_CHI_DANG_KY
                };
                // Later rows overwrite earlier ones. For example, if a group holds two rows with
                // VACXIN_ID 2, the BCG date and lot come from whichever arrives last, and row
                // order follows the HO_TEN sort, not the injection date. A row admitted through
                // the antigen-3 branch with a VACXIN_ID other than 1 or 2 fills nothing.
                foreach (var item in group)
                {
                    if (item.VACXIN_ID == BCGvaccineId)
                    {
                        bvVgbss.NGAY_TIEM_BCG = item.NGAY_TIEM;
                        bvVgbss.SO_LO_VAC_XIN_BCG = item.SO_LO_VAC_XIN;
                    }
                    if (item.VACXIN_ID == VgbVaccineId)
                    {
                        bvVgbss.VGBSS_24H = item.VGBSS_24H;
                        bvVgbss.NGAY_TIEM_VGBSS = item.NGAY_TIEM;
                        bvVgbss.SO_LO_VAC_XIN_VGBSS = item.SO_LO_VAC_XIN;
                    }
                }
                // A child with only a BCG row keeps the VGBSS fields unset, and the reverse holds
                // for a child with only a VGBSS row.
                lstTemp.Add(bvVgbss);

            }

            // GroupBy keeps the order of first appearance, so the list stays sorted by child name.
            return lstTemp;
        }
        /// <summary>
        /// The fragment starts with a bare column reference, so it reads correctly only when
        /// appended after text that compares against it. For CAP_ID 1 to 4 the caller must bind
        /// PARENT_ID. Alias l changes meaning by level: province for 0 and 1, district for 2, and
        /// commune for 3 and 4.
        /// </summary>
        private string BuildQueryWhereLocationsForLichSuTiemNew(BaoCaoSearchBO SearchParam)
        {
            string strResult = "";
            if (SearchParam.CAP_ID == 0 || SearchParam.CAP_ID == 1)
            {
                // Levels 0 and 1 share the full chain from commune through district and province
                // up to region. Only level 1 adds the region filter.
                strResult += " x.XA_ID AND x.HUYEN_ID=h.HUYEN_ID AND h.TINH_ID=l.TINH_ID AND l.VUNG_MIEN=m.VUNG_MIEN_ID ";
                if (SearchParam.CAP_ID == 1)
                    strResult += " AND m.VUNG_MIEN_ID=:PARENT_ID ";
            }
            else if (SearchParam.CAP_ID == 2)
                strResult += " x.XA_ID AND x.HUYEN_ID=l.HUYEN_ID AND l.TINH_ID=t.TINH_ID AND t.TINH_ID=:PARENT_ID ";
            else if (SearchParam.CAP_ID == 3)
                strResult += " l.XA_ID AND l.HUYEN_ID=h.HUYEN_ID AND h.HUYEN_ID=:PARENT_ID ";
            else if (SearchParam.CAP_ID == 4)
                strResult += " l.XA_ID AND l.XA_ID=:PARENT_ID ";

            // An empty string is returned for any CAP_ID outside 0 to 4.
            return strResult;
        }
    }
}

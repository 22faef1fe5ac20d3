/*
 * Finds sites in COSOTIEMCHUNG for one province, optionally narrowed by district and by part of
 * the site name, and reports each one's average monthly count of LICH_SU_TIEM_2 records with
 * status 2 over the last six full months, along with its package, fee, maximum dose count and
 * expiry. The filter SQL is built first as a WITH block, the aggregation query is wrapped around
 * it, and optional filters must be appended before GROUP BY. One DynamicParameters object carries
 * every bind variable, first for the count query and then for the ROW_NUMBER paged query.
 */
using Business.CommonBusiness.DichVuTCDV;
using Business.DTO;
using Dapper;
using Model.TCMR;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Business.Business
{
    public class QuyMoCSTCBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// The base gets a null Entities, and TimKiem reads data only through the connection from
        /// GetDbConnection.
        /// </summary>
        public QuyMoCSTCBusiness() : base((Entities)null)
        {
        }

        /// <summary>
        /// TinhId is always bound, so a null province matches no site, while PageNumber is expected
        /// to start at 1.
        /// </summary>
        public async Task<PagedList<GetQuyMoCSTCOutput>> TimKiem(QuyMoCSTC_BO input)
        {
            // AddMonths clamps the day, so 31 August becomes 29 February in a leap year, and the
            // next line resets it to day 1 anyway.
            DateTime previous6Months = DateTime.Today.AddMonths(-6);
            DateTime previousMonthOfPrevious6Months = new DateTime(previous6Months.Year, previous6Months.Month, 1);
            // Window is the six full calendar months before the current one: on 2024-08-15, the
            // start is 01/02/2024 and this end is 31/07/2024.
            DateTime previous12Months = previousMonthOfPrevious6Months.AddMonths(6).AddDays(-1);
            // These strings use the same dd/MM/yyyy pattern that TO_DATE parses in the SQL.
            string TU_NGAY = previousMonthOfPrevious6Months.ToString("dd/MM/yyyy");
            string DEN_NGAY = previous12Months.ToString("dd/MM/yyyy");

            using (var connection = GetDbConnection())
            {
                // mo ket noi
                connection.Open();

                // dynamicparameter giúp add tham số rất là gọn
                DynamicParameters parameters = new DynamicParameters();

                // The LEFT JOINs keep a site even when its TINH_ID or HUYEN_ID has no matching
                // row; the names then come back empty.
                String SQL_CoSo = $@" SELECT cs.COSO_ID,
                                cs.TENCOSO,
                                t.TINH_ID,
                                t.TENTINH,
                                h.HUYEN_ID,
                                NVL(to_char(h.TENHUYEN), '') as TENHUYEN
                              FROM COSOTIEMCHUNG cs
                              LEFT JOIN TINH t on cs.TINH_ID = t.TINH_ID
                              LEFT JOIN HUYEN h on cs.HUYEN_ID = h.HUYEN_ID
                              WHERE cs.IS_ACTIVE = 0
                              AND cs.PHANLOAI    = 1
                              AND cs.TINH_ID = :P_TINH_ID ";
                parameters.Add("P_TINH_ID", input.TinhId);
                // A null or non-positive district id adds no filter, which returns every district
                // of the province.
                if (input.HuyenId != null && input.HuyenId > 0)
                {
                    SQL_CoSo += " AND cs.HUYEN_ID = :P_HUYEN_ID ";
                    parameters.Add("P_HUYEN_ID", input.HuyenId);
                }

                // The dose count is divided by the six months and rounded, so 50 records give
                // 8.33. Because the join is LEFT, a site with no records still appears with 0.
                // Each distinct package and expiry from the subscription joins forms its own
                // group, so one site can return several rows. WHERE 1 = 1 lets each optional
                // filter start with AND.
                String SQL = $@" 
                WITH cs_temp AS
                ({SQL_CoSo}
                )
                SELECT 
                  cs.TENTINH,
                  cs.TENHUYEN,
                  cs.TENCOSO,
                  cs.COSO_ID, 
                  ROUND(COUNT(ls.LICH_SU_TIEM_ID) / 6,2) as SOMUITIEMTRUNGBINH,
                  dvpm.TEN_DICH_VU  AS GOICUOC,
                  dvpm.PHI_DICH_VU,
                  dvpm.SO_MUI_TIEM_MAX,
                  To_Char(tbpm.HAN_SU_DUNG, 'dd/MM/yyyy') as HAN_SU_DUNG
                  FROM 
                  cs_temp cs
                  LEFT JOIN LICH_SU_TIEM_2 ls on cs.COSO_ID = ls.co_so_id and ls.TRANG_THAI_MUI_TIEM  = 2
                    and ls.NGAY_TIEM >= TO_DATE(:P_TU_NGAY, 'dd/MM/yyyy') and ls.NGAY_TIEM < TO_DATE(:P_DEN_NGAY, 'dd/MM/yyyy') + 1
                    and NVL(ls.IS_ACTIVE,0) = 0
                  LEFT JOIN TCDV_THUE_BAO_PHAN_MEM tbpm on cs.COSO_ID = tbpm.CO_SO_ID
                  LEFT JOIN TCDV_DICH_VU_PHAN_MEM dvpm on tbpm.TCDV_DICH_VU_PHAN_MEM_ID = dvpm.TCDV_DICH_VU_PHAN_MEM_ID
                  where 1 = 1
                 
                ";
                // The end date is inclusive because the query compares against the end date plus
                // one day, which also keeps doses given during the last day.
                parameters.Add("P_TU_NGAY", TU_NGAY);
                parameters.Add("P_DEN_NGAY", DEN_NGAY);

                if (!string.IsNullOrEmpty(input.TenCoSo))
                {
                    // INSTR on lowered text is a case-insensitive substring match on the site
                    // name.
                    SQL += "AND INSTR(LOWER(cs.TENCOSO),LOWER(:P_TEN_CO_SO)) > 0  ";
                    parameters.Add("P_TEN_CO_SO", input.TenCoSo);
                }

                // GROUP BY and ORDER BY go last, so any new filter must be appended before this
                // line.
                SQL += @"   GROUP BY  
                          cs.TENTINH,
                          cs.TENHUYEN,
                          cs.TENCOSO,
                          cs.COSO_ID,
                          dvpm.TEN_DICH_VU, 
                          dvpm.PHI_DICH_VU,
                          dvpm.SO_MUI_TIEM_MAX,
                          tbpm.HAN_SU_DUNG
                         ORDER BY  
                          cs.TENTINH,
                          cs.TENHUYEN,
                          cs.TENCOSO ";

                //Paging
                String PAGED_SQL = string.Format(@" SELECT DS.*,
                                            ROW_NUMBER() OVER(ORDER BY TENTINH, TENHUYEN, TENCOSO) AS ROWNO 
                                            FROM ({0}) DS ", SQL);
                // The count is taken on the same filtered, grouped query, so the total matches the
                // rows that paging draws from.
                String COUNT_SQL = string.Format(" SELECT COUNT(*) FROM ({0}) ", SQL);

                //count tong so ban ghi
                int countTotal = await connection.QueryFirstOrDefaultAsync<int>(COUNT_SQL, parameters);
                //lay list co phan trang
                SQL = string.Format(" SELECT * FROM ({0}) WHERE RowNo >= :FromRn AND RowNo <= :ToRn ORDER BY RowNo ", PAGED_SQL);
                // Page numbers start at 1. Page 2 with size 20 covers rows 21 to 40.
                parameters.Add("FromRn", (input.PageNumber - 1) * input.PageSize + 1);
                // ToRn is inclusive, and a page past the last row returns an empty list.
                parameters.Add("ToRn", input.PageNumber * input.PageSize);
                // The count query ran before FromRn and ToRn were added. This query reuses every
                // earlier bind plus those two.
                var lst = await connection.QueryAsync<GetQuyMoCSTCOutput>(SQL, parameters);
                connection.Close();

                // TotalItem counts the rows across all pages, while DataList holds only the
                // requested page.
                return new PagedList<GetQuyMoCSTCOutput>()
                {
                    PageNumber = input.PageNumber,
                    PageSize = input.PageSize,
                    DataList = lst.ToList(),
                    TotalItem = countTotal,
                };
            }
        }
    }
}

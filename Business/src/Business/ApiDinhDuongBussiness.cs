/*
 * Returns growth measurements for one subject and the reference growth table for one gender and
 * index type. GetDanhSachDinhDuong turns raw measurements into one row per whole month of age,
 * adds the reference bounds for that month, and pages the list in SQL. It then runs a separate
 * count query that repeats the filters and the per-month rule without the reference join and
 * without paging, giving the total for the caller. LayDanhSachChiSoDinhDuong reads the reference
 * rows themselves, ordered by month.
 */
using Business.CommonBusiness;
using Business.CommonBusiness.API;
using Dapper;
using Model.TCMR;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.Business
{
    public class ApiDinhDuongBussiness : GenericBussiness<object>
    {
        public ApiDinhDuongBussiness():base(null)
        {            
        }

        /// <summary>
        /// Returns one page of per-month measurements. Through tong it also gives the total number
        /// of months that have a measurement, so the caller can work out how many pages there are.
        /// </summary>
        public List<Dinh_Duong_BO> GetDanhSachDinhDuong(decimal doi_tuong_id, int page_number, int page_size, out int tong)
        {
            // Works in layers from the inside out. First, each SO_DO_CO_THE row gets its age in
            // whole months as the floor of MONTHS_BETWEEN(measure date, birth date). It is then
            // left-joined to CHI_SO_DINH_DUONG on gender and that month. SUM(CASE) turns type 1
            // into the chieu_cao bounds and type 2 into the can_nang bounds. Grouping includes
            // SO_DO_CO_THE_ID, so there is still one row per measurement, and months with no
            // reference row get null bounds. Next, ROW_NUMBER keeps one row per month: the latest
            // date, with ties going to the highest id. Finally the rows are ordered by date
            // descending.
            string sql = @"
                    SELECT *
                    FROM
                      (SELECT x.*,
                          ROWNUM rn
                        FROM
                          (SELECT b.CAN_NANG,
                            b.CHIEU_CAO,
                            b.DON_VI_CAN_NANG,
                            b.DON_VI_CHIEU_CAO,
                            b.NGAY_DO_DATE,
                            b.NGAY_DO,
                            b.thang_tuoi,
                            b.UONG_VITAMIN_A,
                            b.BU_SUA_ME,
                            b.chieu_cao_low_1,
                            b.chieu_cao_high_1,
                            b.can_nang_low_1,
                            b.can_nang_high_1
                          FROM
                            (SELECT a.CAN_NANG,
                              a.CHIEU_CAO,
                              a.DON_VI_CAN_NANG,
                              a.DON_VI_CHIEU_CAO,
                              a.NGAY_DO,
                              a.NGAY_DO_DATE,
                              a.thang_tuoi,
                              a.UONG_VITAMIN_A,
                              a.BU_SUA_ME,
                              a.chieu_cao_low_1,
                              a.chieu_cao_high_1,
                              a.can_nang_low_1,
                              a.can_nang_high_1,
                              ROW_NUMBER() OVER (PARTITION BY a.thang_tuoi ORDER BY A.NGAY_DO_DATE DESC, a.SO_DO_CO_THE_ID DESC) rnk
                            FROM
                              (SELECT sdct.CAN_NANG,
                                sdct.SO_DO_CO_THE_ID,
                                sdct.CHIEU_CAO,
                                sdct.DON_VI_CAN_NANG,
                                sdct.DON_VI_CHIEU_CAO,
                                sdct.NGAY_DO                                      AS NGAY_DO_DATE,
                                TO_CHAR(sdct.NGAY_DO, 'dd/MM/yyyy')               AS NGAY_DO,
                                Floor(MONTHS_BETWEEN(sdct.NGAY_DO, dt.NGAY_SINH)) AS thang_tuoi,
                                NVL(sdct.UONG_VITAMIN_A,0)                        AS UONG_VITAMIN_A,
                                NVL(sdct.BU_SUA_ME,0)                             AS BU_SUA_ME,
                                SUM(
                                CASE
                                  WHEN dd.loai_chi_so = 1
                                  THEN dd.LOW_1
                                END) AS chieu_cao_low_1,
                                SUM(
                                CASE
                                  WHEN dd.loai_chi_so = 1
                                  THEN dd.HIGH_1
                                END) AS chieu_cao_high_1,
                                SUM(
                                CASE
                                  WHEN dd.loai_chi_so = 2
                                  THEN dd.LOW_1
                                END) AS can_nang_low_1,
                                SUM(
                                CASE
                                  WHEN dd.loai_chi_so = 2
                                  THEN dd.HIGH_1
                                END) AS can_nang_high_1
                              FROM SO_DO_CO_THE sdct
                              JOIN DOI_TUONG_2 dt
                              ON sdct.DOI_TUONG_ID = dt.DOI_TUONG_2_ID
                              LEFT JOIN CHI_SO_DINH_DUONG dd
                              ON dd.GIOI_TINH         = dt.GIOI_TINH
                              AND dd.THANG            = Floor(MONTHS_BETWEEN(sdct.NGAY_DO, dt.NGAY_SINH))
                              WHERE sdct.DOI_TUONG_ID = :P_DOI_TUONG_ID
                              AND dt.IS_ACTIVE        = 0
                              AND sdct.IS_ACTIVE      = 0
                              GROUP BY sdct.CAN_NANG,
                                sdct.SO_DO_CO_THE_ID,
                                sdct.CHIEU_CAO,
                                sdct.DON_VI_CAN_NANG,
                                sdct.DON_VI_CHIEU_CAO,
                                sdct.NGAY_DO ,
                                TO_CHAR(sdct.NGAY_DO, 'dd/MM/yyyy') ,
                                Floor(MONTHS_BETWEEN(sdct.NGAY_DO, dt.NGAY_SINH)),
                                NVL(sdct.UONG_VITAMIN_A,0) ,
                                NVL(sdct.BU_SUA_ME,0)
                              ) a
                            ) b
                          WHERE rnk = 1
                          ORDER BY b.NGAY_DO_DATE DESC
                          )x
                      )
                    WHERE rn > (:page_number - 1) * :page_size
                    AND rn  <= :page_number  * :page_size";
            // The sort sits inside the subquery because Oracle assigns ROWNUM before the ORDER BY
            // at the same level. Numbering the already sorted rows lets the outer rn filter cut
            // pages in date order.
            var parameters = new DynamicParameters();
            parameters.Add("P_DOI_TUONG_ID", doi_tuong_id);

            // Lấy tất cả
            if (page_number == -1)
            {
                // A page_number of -1 is turned into page 1 with 9999 rows, which returns
                // everything up to that limit. Other values go straight into the window. For
                // example, page_number 0 gives rn > -page_size and rn <= 0, which is an empty
                // page.
                page_number = 1;
                page_size = 9999;
            }
            // The window keeps rows with rn > (page_number - 1) * page_size and rn <= page_number
            // * page_size. Page 2 of size 10 gives rows 11 to 20.
            parameters.Add("page_number", page_number);
            parameters.Add("page_size", page_size);
            /*Kết quả trả về*/
            List<Dinh_Duong_BO> result = Query<Dinh_Duong_BO>(sql, parameters, commandType: CommandType.Text).ToList();

            // Applies the same subject and is_active filters and the same per-month ROW_NUMBER
            // rule, but skips the reference join, so it counts one row per month of age across all
            // pages.
            string Sql_count = @"
                SELECT COUNT(*)
                FROM (
                SELECT 
                          b.CAN_NANG,
                          b.CHIEU_CAO,
                          b.DON_VI_CAN_NANG,
                          b.DON_VI_CHIEU_CAO,
                          b.NGAY_DO,
                          b.thang_tuoi,
                          b.UONG_VITAMIN_A,
                          b.BU_SUA_ME
                        FROM (
                        SELECT a.CAN_NANG,
                          a.CHIEU_CAO,
                          a.DON_VI_CAN_NANG,
                          a.DON_VI_CHIEU_CAO,
                          a.NGAY_DO,
                          a.thang_tuoi,
                          a.UONG_VITAMIN_A,
                          a.BU_SUA_ME,
                          ROW_NUMBER() OVER (PARTITION BY a.thang_tuoi ORDER BY A.NGAY_DO_DATE desc, a.SO_DO_CO_THE_ID DESC) rnk
                        FROM
                          (SELECT sdct.CAN_NANG,
                            sdct.SO_DO_CO_THE_ID,
                            sdct.CHIEU_CAO,
                            sdct.DON_VI_CAN_NANG,
                            sdct.DON_VI_CHIEU_CAO,
                            sdct.NGAY_DO as NGAY_DO_DATE,
                            TO_CHAR(sdct.NGAY_DO, 'dd/MM/yyyy')               AS NGAY_DO,
                            Floor(MONTHS_BETWEEN(sdct.NGAY_DO, dt.NGAY_SINH)) AS thang_tuoi,
                            NVL(sdct.UONG_VITAMIN_A,0)                        AS UONG_VITAMIN_A,
                            NVL(sdct.BU_SUA_ME,0)                             AS BU_SUA_ME
                          FROM SO_DO_CO_THE sdct
                          JOIN DOI_TUONG_2 dt
                          ON sdct.DOI_TUONG_ID    = dt.DOI_TUONG_2_ID
                          WHERE sdct.DOI_TUONG_ID = :P_DOI_TUONG_ID
                          AND dt.IS_ACTIVE        = 0
                          AND sdct.IS_ACTIVE      = 0
                          ORDER BY sdct.NGAY_DO DESC
                          ) a) b where rnk = 1
                    )
                ";
            // A separate parameter set is built because the count text binds only P_DOI_TUONG_ID
            // and has no paging placeholders.
            var paramMeta = new DynamicParameters();
            paramMeta.Add("P_DOI_TUONG_ID", doi_tuong_id);
            // tong is set whatever page was asked for, including a page past the end that returns
            // an empty list.
            tong = QueryFirst<int>(Sql_count, paramMeta, commandType: CommandType.Text);
            return result;
        }

        /// <summary>
        /// Hàm lấy danh sách chỉ số dinh dưỡng from DB
        /// </summary>
        public List<CHI_SO_DINH_DUONG_BO> LayDanhSachChiSoDinhDuong(int gioi_tinh, int loai_chi_so)
        {
            // Returns every month row for the given gender and index type, in ascending month
            // order. In the measurement query, type 1 feeds the chieu_cao columns and type 2 the
            // can_nang columns.
            string sql = @"
                SELECT 
                    csdd.GIOI_TINH,
                    csdd.LOAI_CHI_SO,
                    csdd.THANG,
                    csdd.MEDIAN,
                    csdd.LOW_1,
                    csdd.LOW_2,
                    csdd.LOW_3,
                    csdd.HIGH_1,
                    csdd.HIGH_2,
                    csdd.HIGH_3
                    FROM CHI_SO_DINH_DUONG csdd
                    where csdd.GIOI_TINH = :P_GIOI_TINH
                    and csdd.LOAI_CHI_SO = :P_LOAI_CHI_SO
                    ORDER BY  csdd.THANG
            ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("P_GIOI_TINH", gioi_tinh);
            parameters.Add("P_LOAI_CHI_SO", loai_chi_so);
            /*Kết quả trả về*/
            return Query<CHI_SO_DINH_DUONG_BO>(sql, parameters, commandType: CommandType.Text).ToList(); ;
        } 
        
    }
}

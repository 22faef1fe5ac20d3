/*
 * Builds three summary reports from Oracle through Dapper: one row per tinh, one row per huyen of
 * a given tinh, and one row per xa of a given huyen. Each method runs a single query that starts
 * from the area table and left-joins three aggregates: a sum of lich_su_nap_tien_dai_ly.so_tien, a
 * sum of dich_vu.phi_dich_vu over dich_vu_dang_ky rows, and a PIVOT counting registrations for
 * dich_vu_id 1 to 6. The three queries use the same date window and is_active filters. They differ
 * only in the grouping column, the area filter and the ordering. The methods keep no shared state
 * and can be called in any order, each opening its own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Dapper;
using Business.CommonBusiness.DichVuVAS;
using System.Threading.Tasks;

namespace Business.Business.DichVuTinNhan
{
    /// <summary>
    /// Holds no fields of its own; every method builds its SQL, binds parameters by name and
    /// returns the rows as a list.
    /// </summary>
    public class BaoCaoKinhDoanhTongHopBusiness : GenericBussiness<Object>
    {
        public BaoCaoKinhDoanhTongHopBusiness() : base(null)
        {
        }

        /// <summary>
        /// Returns one row for every tinh, including a tinh with no matching activity, because all
        /// three aggregates are left-joined. tuNgay and toiNgay are plain strings that Oracle
        /// parses with to_date in dd/mm/yyyy form. Any other format fails when the query runs, not
        /// when the method is called.
        /// </summary>
        public async Task<List<BaoCaoKinhDoanhTongHopBO>> XemBaoCaoTrungUong(String tuNgay, String toiNgay)
        {
            var sqlSelect = new StringBuilder();
            // Both bounds cover whole days: rows are kept from midnight of tuNgay up to midnight
            // after toiNgay, so a row stamped late on the toiNgay day still counts. Only rows
            // whose is_active equals 0 in every joined table contribute, and the top-up sum takes
            // only rows with CODE '00'. The two revenue columns come back NULL for a tinh without
            // matching rows, while the six NVL-wrapped counts come back 0. Rows are sorted by
            // tentinh using Oracle's Vietnamese linguistic sort.
            sqlSelect.Append(@"SELECT t.tinh_id as dia_phuong_id,
                                      t.tentinh as ten_dia_phuong,
                                      tc.doanh_thu_the_cao,
                                      td.doanh_thu_tieu_dung,
                                      NVL(goi_dv.thue_bao_tcmr_1n,0) as thue_bao_tcmr_1n,
                                      NVL(goi_dv.thue_bao_tcmr_2n,0) as thue_bao_tcmr_2n,
                                      NVL(goi_dv.thue_bao_tcmr_3n,0) as thue_bao_tcmr_3n,
                                      NVL(goi_dv.thue_bao_tcdv_1n,0) as thue_bao_tcdv_1n,
                                      NVL(goi_dv.thue_bao_tcdv_2n,0) as thue_bao_tcdv_2n,
                                      NVL(goi_dv.thue_bao_tcdv_3n,0) as thue_bao_tcdv_3n
                                    FROM tinh t
                                    LEFT JOIN
                                      (SELECT c.tinh_id,
                                        SUM(lsnt.so_tien) AS doanh_thu_the_cao
                                      FROM cosotiemchung c
                                      JOIN dai_ly dl
                                      ON c.coso_id = dl.co_so_id
                                      JOIN lich_su_nap_tien_dai_ly lsnt
                                      ON dl.dai_ly_id    = lsnt.dai_ly_id
                                      WHERE c.is_active  = 0
                                      AND dl.is_active   = 0
                                      AND lsnt.NGAY_NAP >= to_date(:tuNgay, 'dd/mm/yyyy')
                                      AND lsnt.NGAY_NAP  < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                      AND lsnt.CODE      = '00'
                                      GROUP BY c.tinh_id
                                      ) tc ON t.tinh_id = tc.tinh_id
                                    LEFT JOIN
                                      (SELECT c.tinh_id,
                                        SUM(dv.phi_dich_vu) AS doanh_thu_tieu_dung
                                      FROM cosotiemchung c
                                      JOIN dai_ly dl
                                      ON c.coso_id = dl.co_so_id
                                      JOIN dich_vu_dang_ky dvdk
                                      ON dl.dai_ly_id = dvdk.dai_ly_id
                                      JOIN dich_vu dv
                                      ON dvdk.dich_vu_id     = dv.dich_vu_id
                                      WHERE c.is_active      = 0
                                      AND dl.is_active       = 0
                                      AND dvdk.is_active     = 0
                                      AND dv.is_active       = 0
                                      AND dvdk.NGAY_BAT_DAU >= to_date(:tuNgay, 'dd/mm/yyyy')
                                      AND dvdk.ngay_bat_dau  < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                      GROUP BY c.tinh_id
                                      ) td ON t.tinh_id = td.tinh_id
                                    LEFT JOIN
                                      (SELECT *
                                      FROM
                                        (SELECT c.tinh_id,
                                          dvdk.dich_vu_id
                                        FROM cosotiemchung c
                                        JOIN dai_ly dl
                                        ON c.coso_id = dl.co_so_id
                                        JOIN dich_vu_dang_ky dvdk
                                        ON dl.dai_ly_id                             = dvdk.dai_ly_id
                                        WHERE c.is_active                           = 0
                                        AND dl.is_active                            = 0
                                        AND dvdk.is_active                          = 0
                                        AND dvdk.NGAY_BAT_DAU                      >= to_date(:tuNgay, 'dd/mm/yyyy')
                                        AND dvdk.ngay_bat_dau                       < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                        ) pivot ( COUNT(dich_vu_id) FOR dich_vu_id                                   IN (1 AS thue_bao_tcmr_1n, 2 AS thue_bao_tcmr_2n, 3 AS thue_bao_tcmr_3n,4 AS thue_bao_tcdv_1n,5 AS thue_bao_tcdv_2n,6 AS thue_bao_tcdv_3n) )
                                      ) goi_dv ON t.tinh_id                         = goi_dv.tinh_id order by NLSSORT(t.tentinh,'NLS_SORT=vietnamese')");
            // Dapper binds these by name; each placeholder appears three times in the SQL but
            // needs only one entry here.
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("tuNgay", tuNgay);
            dynamicParameters.Add("toiNgay", toiNgay);
           
            // The using block disposes the connection even when the query throws, in which case
            // the explicit Close below is never reached.
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Dapper fills BaoCaoKinhDoanhTongHopBO by matching each column alias to a member
                // name, so renaming an alias such as dia_phuong_id changes which member receives
                // the value.
                var result = await conn.QueryAsync<BaoCaoKinhDoanhTongHopBO>(sqlSelect.ToString(), dynamicParameters);
                conn.Close();
                return result.ToList();
            }
        }

        /// <summary>
        /// Same report one level down: one row per huyen whose tinh_id equals tinhId. The tinh
        /// filter is repeated inside every aggregate, which limits each sum and count to
        /// cosotiemchung rows of that tinh before grouping. A null tinhId compares as unknown
        /// everywhere and yields an empty list. There is no ORDER BY, so the database decides the
        /// row order.
        /// </summary>
        public async Task<List<BaoCaoKinhDoanhTongHopBO>> XemBaoCaoTuyenTinh(String tuNgay, String toiNgay, Int32? tinhId)
        {
            var sqlSelect = new StringBuilder();
            // PIVOT groups by every column it does not pivot, so its inner select must list only
            // the grouping column and dich_vu_id. An extra column there would split one huyen into
            // several rows and duplicate it after the join. Registrations whose dich_vu_id is
            // outside 1 to 6 are not counted. For example, a huyen with two registrations of id 1
            // and one of id 5 gets thue_bao_tcmr_1n 2, thue_bao_tcdv_2n 1 and 0 in the other four.
            // These counts do not join dich_vu, so dich_vu.is_active has no effect on them.
            sqlSelect.Append(@"SELECT h.huyen_id AS dia_phuong_id,
                                          h.tenhuyen      AS ten_dia_phuong,
                                          tc.doanh_thu_the_cao,
                                          td.doanh_thu_tieu_dung,
                                          NVL(goi_dv.thue_bao_tcmr_1n,0) as thue_bao_tcmr_1n,
                                          NVL(goi_dv.thue_bao_tcmr_2n,0) as thue_bao_tcmr_2n,
                                          NVL(goi_dv.thue_bao_tcmr_3n,0) as thue_bao_tcmr_3n,
                                          NVL(goi_dv.thue_bao_tcdv_1n,0) as thue_bao_tcdv_1n,
                                          NVL(goi_dv.thue_bao_tcdv_2n,0) as thue_bao_tcdv_2n,
                                          NVL(goi_dv.thue_bao_tcdv_3n,0) as thue_bao_tcdv_3n
                                        FROM tinh t
                                        JOIN huyen h
                                        ON t.tinh_id = h.tinh_id
                                        LEFT JOIN
                                          (SELECT c.huyen_id,
                                            SUM(lsnt.so_tien) AS doanh_thu_the_cao
                                          FROM cosotiemchung c
                                          JOIN dai_ly dl
                                          ON c.coso_id = dl.co_so_id
                                          JOIN lich_su_nap_tien_dai_ly lsnt
                                          ON dl.dai_ly_id    = lsnt.dai_ly_id
                                          WHERE c.is_active  = 0
                                          AND dl.is_active   = 0
                                          AND lsnt.NGAY_NAP >= to_date(:tuNgay, 'dd/mm/yyyy')
                                          AND lsnt.NGAY_NAP  < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                          AND lsnt.CODE      = '00'
                                          AND c.tinh_id      = :tinhId
                                          GROUP BY c.huyen_id
                                          ) tc ON h.huyen_id = tc.huyen_id
                                        LEFT JOIN
                                          (SELECT c.huyen_id,
                                            SUM(dv.phi_dich_vu) AS doanh_thu_tieu_dung
                                          FROM cosotiemchung c
                                          JOIN dai_ly dl
                                          ON c.coso_id = dl.co_so_id
                                          JOIN dich_vu_dang_ky dvdk
                                          ON dl.dai_ly_id = dvdk.dai_ly_id
                                          JOIN dich_vu dv
                                          ON dvdk.dich_vu_id     = dv.dich_vu_id
                                          WHERE c.is_active      = 0
                                          AND dl.is_active       = 0
                                          AND dvdk.is_active     = 0
                                          AND dv.is_active       = 0
                                          AND dvdk.NGAY_BAT_DAU >= to_date(:tuNgay, 'dd/mm/yyyy')
                                          AND dvdk.ngay_bat_dau  < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                          AND c.tinh_id          = :tinhId
                                          GROUP BY c.huyen_id
                                          ) td ON h.huyen_id = td.huyen_id
                                        LEFT JOIN
                                          (SELECT *
                                          FROM
                                            (SELECT c.huyen_id,
                                              dvdk.dich_vu_id
                                            FROM cosotiemchung c
                                            JOIN dai_ly dl
                                            ON c.coso_id = dl.co_so_id
                                            JOIN dich_vu_dang_ky dvdk
                                            ON dl.dai_ly_id                             = dvdk.dai_ly_id
                                            WHERE c.is_active                           = 0
                                            AND dl.is_active                            = 0
                                            AND dvdk.is_active                          = 0
                                            AND dvdk.NGAY_BAT_DAU                      >= to_date(:tuNgay, 'dd/mm/yyyy')
                                            AND dvdk.ngay_bat_dau                       < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                            AND c.tinh_id                               = :tinhId
                                            ) pivot ( COUNT(dich_vu_id) FOR dich_vu_id IN (1 AS thue_bao_tcmr_1n, 2 AS thue_bao_tcmr_2n, 3 AS thue_bao_tcmr_3n,4 AS thue_bao_tcdv_1n,5 AS thue_bao_tcdv_2n,6 AS thue_bao_tcdv_3n) )
                                          ) goi_dv ON h.huyen_id                        = goi_dv.huyen_id
                                        WHERE h.tinh_id                                 = :tinhId");
            // The date strings are passed unchanged for Oracle to parse.
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("tuNgay", tuNgay);
            dynamicParameters.Add("toiNgay", toiNgay);
            // tinhId is passed as a nullable value and fills four placeholders: the outer WHERE
            // and one inside each aggregate.
            dynamicParameters.Add("tinhId", tinhId);

            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // Each call is independent: the connection opened above serves this single query
                // and is disposed right after.
                var result = await conn.QueryAsync<BaoCaoKinhDoanhTongHopBO>(sqlSelect.ToString(), dynamicParameters);
                conn.Close();
                return result.ToList();
            }
        }

        /// <summary>
        /// One row per xa whose huyen_id equals huyenId, built like the huyen report but grouped by
        /// c.xa_id. The inner joins to huyen and tinh keep only an xa whose huyen and tinh rows
        /// both exist. A null huyenId yields an empty list.
        /// </summary>
        public async Task<List<BaoCaoKinhDoanhTongHopBO>> XemBaoCaoTuyenHuyen(String tuNgay, String toiNgay, Int32? huyenId)
        {
            var sqlSelect = new StringBuilder();
            // Each xa's figures come from cosotiemchung rows carrying that xa_id and the given
            // huyen_id, so a coso whose huyen_id does not match the xa table's huyen is left out.
            // The fee sum adds phi_dich_vu once per registration row: one dai_ly with two
            // registrations of a service whose fee is 10000 contributes 20000.
            sqlSelect.Append(@"SELECT x.xa_id AS dia_phuong_id,
                                      x.tenxa      AS ten_dia_phuong,
                                      tc.doanh_thu_the_cao,
                                      td.doanh_thu_tieu_dung,
                                      NVL(goi_dv.thue_bao_tcmr_1n,0) as thue_bao_tcmr_1n,
                                      NVL(goi_dv.thue_bao_tcmr_2n,0) as thue_bao_tcmr_2n,
                                      NVL(goi_dv.thue_bao_tcmr_3n,0) as thue_bao_tcmr_3n,
                                      NVL(goi_dv.thue_bao_tcdv_1n,0) as thue_bao_tcdv_1n,
                                      NVL(goi_dv.thue_bao_tcdv_2n,0) as thue_bao_tcdv_2n,
                                      NVL(goi_dv.thue_bao_tcdv_3n,0) as thue_bao_tcdv_3n
                                    FROM tinh t
                                    JOIN huyen h
                                    ON t.tinh_id = h.tinh_id
                                    JOIN xa x
                                    ON h.huyen_id = x.huyen_id
                                    LEFT JOIN
                                      (SELECT c.xa_id,
                                        SUM(lsnt.so_tien) AS doanh_thu_the_cao
                                      FROM cosotiemchung c
                                      JOIN dai_ly dl
                                      ON c.coso_id = dl.co_so_id
                                      JOIN lich_su_nap_tien_dai_ly lsnt
                                      ON dl.dai_ly_id    = lsnt.dai_ly_id
                                      WHERE c.is_active  = 0
                                      AND dl.is_active   = 0
                                      AND lsnt.NGAY_NAP >= to_date(:tuNgay, 'dd/mm/yyyy')
                                      AND lsnt.NGAY_NAP  < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                      AND lsnt.CODE      = '00'
                                      AND c.huyen_id      = :huyenId
                                      GROUP BY c.xa_id
                                      ) tc ON x.xa_id = tc.xa_id
                                    LEFT JOIN
                                      (SELECT c.xa_id,
                                        SUM(dv.phi_dich_vu) AS doanh_thu_tieu_dung
                                      FROM cosotiemchung c
                                      JOIN dai_ly dl
                                      ON c.coso_id = dl.co_so_id
                                      JOIN dich_vu_dang_ky dvdk
                                      ON dl.dai_ly_id = dvdk.dai_ly_id
                                      JOIN dich_vu dv
                                      ON dvdk.dich_vu_id     = dv.dich_vu_id
                                      WHERE c.is_active      = 0
                                      AND dl.is_active       = 0
                                      AND dvdk.is_active     = 0
                                      AND dv.is_active       = 0
                                      AND dvdk.NGAY_BAT_DAU >= to_date(:tuNgay, 'dd/mm/yyyy')
                                      AND dvdk.ngay_bat_dau  < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                      AND c.huyen_id          = :huyenId
                                      GROUP BY c.xa_id
                                      ) td ON x.xa_id = td.xa_id
                                    LEFT JOIN
                                      (SELECT *
                                      FROM
                                        (SELECT c.xa_id,
                                          dvdk.dich_vu_id
                                        FROM cosotiemchung c
                                        JOIN dai_ly dl
                                        ON c.coso_id = dl.co_so_id
                                        JOIN dich_vu_dang_ky dvdk
                                        ON dl.dai_ly_id                             = dvdk.dai_ly_id
                                        WHERE c.is_active                           = 0
                                        AND dl.is_active                            = 0
                                        AND dvdk.is_active                          = 0
                                        AND dvdk.NGAY_BAT_DAU                      >= to_date(:tuNgay, 'dd/mm/yyyy')
                                        AND dvdk.ngay_bat_dau                       < to_date(:toiNgay, 'dd/mm/yyyy') + 1
                                        AND c.huyen_id                               = :huyenId
                                        ) pivot ( COUNT(dich_vu_id) FOR dich_vu_id IN (1 AS thue_bao_tcmr_1n, 2 AS thue_bao_tcmr_2n, 3 AS thue_bao_tcmr_3n,4 AS thue_bao_tcdv_1n,5 AS thue_bao_tcdv_2n,6 AS thue_bao_tcdv_3n) )
                                      ) goi_dv ON x.xa_id                        = goi_dv.xa_id
                                    WHERE x.huyen_id                                 = :huyenId");
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("tuNgay", tuNgay);
            dynamicParameters.Add("toiNgay", toiNgay);
            // huyenId fills the outer WHERE and the filter inside each of the three aggregates.
            dynamicParameters.Add("huyenId", huyenId);

            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();
                // The result carries the same columns as the other two reports, so all three map
                // into the same BO type.
                var result = await conn.QueryAsync<BaoCaoKinhDoanhTongHopBO>(sqlSelect.ToString(), dynamicParameters);
                conn.Close();
                return result.ToList();
            }
        }
    }
}

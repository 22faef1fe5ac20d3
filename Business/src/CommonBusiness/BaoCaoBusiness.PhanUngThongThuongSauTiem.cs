/*
 * Builds and runs two Oracle-style SQL reports, through Dapper parameters, over post-vaccination
 * reaction records whose reaction id is 5, 6 or 7. Both filter by a date range, an optional
 * vaccine, an optional reaction type and one location level chosen in the order commune, district,
 * then province or region. Both add a comma-joined antigen list per vaccine and lot details taken
 * from supply-import records. The first returns counts per vaccine, lot and facility. The second
 * returns one row per matched reaction with its injection date. Each runs through the inherited
 * Query method, logs failures to the console and rethrows them.
 */
using Business.Business;
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System;


namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per (vaccine, lot, facility) with distinct reaction-record counts per
        /// type. For example, a lot with two type-5 records and one type-7 record gives
        /// sot_nho_hon_39 = 2, sung_dau_viem = 0, khac = 1. The SQL is built from a fixed head, a
        /// location join chosen below, a location predicate, then fixed filters and the remaining
        /// CTEs.
        /// </summary>
        public List<ThongKePhanUngThongThuongSauTiem> LayDuLieuPhanUngThongThuongSauTiem(BaoCaoSearchBO SearchParam)
        {

            // query_xa carries the location JOIN and the WHERE keyword itself, and query_xa_2
            // carries a predicate ending in "and". Every branch below must set both, because the
            // date filter appended later assumes a WHERE is already open and a preceding "and" is
            // in place.
            string query_xa = "";
            string query_xa_2 = "";
            DynamicParameters dic = new DynamicParameters();
            // A positive XA_ID wins even when HUYEN_ID or TINH_ID are also set. Only the chosen
            // level's bind name appears in the SQL text, so only that parameter is added.
            if (SearchParam.XA_ID > 0)
            {
                // In this branch :p_xa is always a positive number, so the predicate requires
                // x.xa_id to match. Subjects whose registered commune has no row with is_active =
                // 0 are therefore excluded despite the LEFT JOIN.
                query_xa = @"LEFT JOIN xa x ON x.xa_id = dt.xa_dang_ky_id AND x.is_active = 0 where ";
                query_xa_2 = @"(:p_xa IS NULL OR x.xa_id = :p_xa) and ";
                dic.Add("p_xa", SearchParam.XA_ID);
            }
            else if (SearchParam.HUYEN_ID > 0)
            {
                query_xa = @"LEFT JOIN huyen h ON dt.huyen_dang_ky_id = h.huyen_id AND h.is_active = 0 where ";
                query_xa_2 = @"(:p_huyen IS NULL OR h.huyen_id = :p_huyen) and ";
                dic.Add("p_huyen", SearchParam.HUYEN_ID);
            }
            else
            {
                // The region filter applies only when no province is chosen. VUNG_MIEN_ID 2 with
                // TINH_ID 0 binds p_vungmien = 2 and p_tinh = null, matching every province in
                // region 2. TINH_ID 15 binds p_vungmien = null and p_tinh = 15. With both null,
                // every subject passes, including those without a matching province row. A
                // negative TINH_ID with a region set also leaves both null, because the region
                // test needs TINH_ID == 0.
                query_xa = @"LEFT JOIN tinh t ON dt.tinh_dang_ky_id = t.tinh_id AND t.is_active = 0 where ";
                query_xa_2 = @"(:p_vungmien IS NULL OR t.vung_mien = :p_vungmien ) AND ( :p_tinh IS NULL OR t.tinh_id = :p_tinh) and ";
                dic.Add("p_vungmien", (SearchParam.VUNG_MIEN_ID > 0 && SearchParam.TINH_ID == 0) ? SearchParam.VUNG_MIEN_ID : (int?)null);
                dic.Add("p_tinh", SearchParam.TINH_ID <= 0 ? (int?)null : SearchParam.TINH_ID);
            }
            // COUNT(DISTINCT ...) counts each reaction record once even when the joins repeat it.
            // Only vaccines with tcmr = 1 enter temp_data. data2 joins antigen names per vaccine,
            // and the final inner JOIN drops vaccines with no active antigen link. data3 groups
            // supply rows by lot number alone, taking MAX of each column separately, so the values
            // may come from different rows. The final LEFT JOIN to data3 keeps lots with no supply
            // row, with nulls in those columns. The inner JOIN to cosotiemchung drops rows whose
            // co_so_id has no match there.
            string query = @"WITH temp_data AS (
                            SELECT
                                lst.lo_vacxin,
                                lst.vacxin_id,
                                lst.co_so_id,
                                COUNT(DISTINCT CASE
                                    WHEN lspu.phan_ung_id = 5 THEN lspu.lich_su_phan_ung_sau_tiem_id
                                END) sot_nho_hon_39,
                                COUNT(DISTINCT CASE
                                    WHEN lspu.phan_ung_id = 6 THEN lspu.lich_su_phan_ung_sau_tiem_id
                                END) sung_dau_viem,
                                COUNT(DISTINCT CASE
                                    WHEN lspu.phan_ung_id = 7 THEN lspu.lich_su_phan_ung_sau_tiem_id
                                END) khac
                            FROM
                                lich_su_phan_ung_sau_tiem lspu
                                JOIN theo_doi_sau_tiem td ON td.theo_doi_sau_tiem_id = lspu.theo_doi_sau_tiem_id and td.is_active = 0
                                JOIN lich_su_tiem_2 lst ON lst.theo_doi_sau_tiem_id = td.theo_doi_sau_tiem_id AND lst.is_active = 0
                                JOIN vacxin_2 vx ON vx.vacxin_id = lst.vacxin_id AND vx.is_active = 0
                                JOIN doi_tuong_2 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id and dt.is_active = 0 " + query_xa;
            // Appends the location predicate right after the WHERE opened by query_xa. Its
            // trailing "and" joins it to the date condition that follows.
            if (query_xa_2.Length > 0)
            {
                query += query_xa_2;
            }
            // Both bounds are parsed with the 'dd/mm/yyyy' format, so TU_NGAY and TOI_NGAY must be
            // text in that form. trunc drops the time of day, so an injection at 15:00 on the
            // TOI_NGAY day still falls inside the range.
            query += @"trunc(lst.ngay_tiem) >= TO_DATE(:p_tungay, 'dd/mm/yyyy')
                                AND trunc(lst.ngay_tiem) <= TO_DATE(:p_denngay, 'dd/mm/yyyy')
                                AND (:p_vacxin is null or lst.vacxin_id = :p_vacxin)
                                AND (:p_loaipu is null or lspu.phan_ung_id = :p_loaipu)
                                AND lspu.is_active = 0
                                AND lspu.phan_ung_id in (5,6,7)
                                AND vx.tcmr = 1
                            GROUP BY
                                lst.vacxin_id,
                                lst.lo_vacxin,
                                lst.co_so_id
                        ), data2 AS(
                            SELECT
                                vx.vacxin_id,
                                LISTAGG(kn.tenkhangnguyen, ', ') WITHIN GROUP(
                                    ORDER BY
                                        vxkn.vacxin_id
                                ) AS loai_vac_xin
                            FROM
                                (
                                    SELECT
                                        temp_data.vacxin_id
                                    FROM
                                        temp_data
                                    GROUP BY
                                        temp_data.vacxin_id
                                ) vx
                                JOIN vacxin_khang_nguyen vxkn ON vxkn.vacxin_id = vx.vacxin_id
                                                                 AND vxkn.is_active = 0
                                JOIN khangnguyen kn ON vxkn.khang_nguyen_id = kn.khangnguyen_id and kn.is_active = 0
                            GROUP BY
                                vx.vacxin_id
                        ), data3 AS(
                            SELECT
                                MAX(vtn.han_dung) han_dung,
                                MAX(vtn.so_dang_ky) so_dang_ky,
                                vtn.so_lo,
                                MAX(nsx.ten_nha_san_xuat) ten_nha_san_xuat
                            FROM
                                temp_data
                                JOIN giao_dich_vat_tu_nhap vtn ON vtn.so_lo = temp_data.lo_vacxin
                                JOIN nha_san_xuat nsx ON nsx.nha_san_xuat_id = vtn.nha_san_xuat_id
                            GROUP BY
                                vtn.so_lo
                        )
                        SELECT
                            data2.loai_vac_xin,
                            vx.ten_vacxin,
                            data3.ten_nha_san_xuat,
                            data3.so_dang_ky,
                            data3.han_dung,
                            temp_data.lo_vacxin,
                            temp_data.sot_nho_hon_39,
                            temp_data.sung_dau_viem,
                            temp_data.khac,
                            vx.vacxin_id as ma_vacxin,
                            cst.ma_cskcb as ma_cskcb
                        FROM
                            temp_data
                            JOIN data2 ON temp_data.vacxin_id = data2.vacxin_id
                            JOIN vacxin_2 vx ON vx.vacxin_id = temp_data.vacxin_id
                            JOIN cosotiemchung cst ON temp_data.co_so_id = cst.coso_id
                            LEFT JOIN data3 ON temp_data.lo_vacxin = data3.so_lo";

            dic.Add("p_tungay", SearchParam.TU_NGAY);
            dic.Add("p_denngay", SearchParam.TOI_NGAY);
            // A zero or negative VACXIN_ID or LOAI_PHAN_UNG binds null, which turns that filter
            // off. A LOAI_PHAN_UNG outside 5–7 still meets the fixed IN (5,6,7) test, so it yields
            // no rows. LOAI_PHAN_UNG 6 leaves only sung_dau_viem able to be non-zero.
            dic.Add("p_vacxin", (SearchParam.VACXIN_ID <= 0) ? (int?)null : (int?)SearchParam.VACXIN_ID);
            dic.Add("p_loaipu", (SearchParam.LOAI_PHAN_UNG <= 0) ? (int?)null : (int?)SearchParam.LOAI_PHAN_UNG);
            // A failed query is written to the console and then passed on to the caller.
            var queryResult = new List<ThongKePhanUngThongThuongSauTiem>();
            
            try
            {
                // Columns map to ThongKePhanUngThongThuongSauTiem by name, so renaming a SQL alias
                // breaks that mapping. No matching rows gives an empty list.
                queryResult = Query<ThongKePhanUngThongThuongSauTiem>(query, dic, null, true, 10).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                // throw without an operand rethrows the caught exception with its original stack
                // trace.
                throw;
            }
            
            return queryResult;
        }

        /// <summary>
        /// Returns one row per matched reaction record rather than counts. The SQL text is fixed
        /// and joins all three location tables, so all four location parameters are always bound,
        /// with null for the unused levels. Unlike the count report, this query has no tcmr filter.
        /// </summary>
        public List<DanhSachNgayPhanUng> LayDuLieuNgayPhanUng(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters dic = new DynamicParameters();
            // The priority matches the count report: commune, then district, then province or
            // region.
            if (SearchParam.XA_ID > 0)
            {
                dic.Add("p_xa", SearchParam.XA_ID);
                dic.Add("p_huyen", null);
                dic.Add("p_vungmien", null);
                dic.Add("p_tinh", null);
            }
            else if (SearchParam.HUYEN_ID > 0)
            {
                dic.Add("p_xa", null);
                dic.Add("p_huyen", SearchParam.HUYEN_ID);
                dic.Add("p_vungmien", null);
                dic.Add("p_tinh", null);
            }
            else
            {
                dic.Add("p_xa", null);
                dic.Add("p_huyen", null);
                // The same region rule applies here: region only when TINH_ID is exactly 0.
                dic.Add("p_vungmien", (SearchParam.VUNG_MIEN_ID > 0 && SearchParam.TINH_ID == 0) ? SearchParam.VUNG_MIEN_ID : (int?)null);
                dic.Add("p_tinh", SearchParam.TINH_ID <= 0 ? (int?)null : SearchParam.TINH_ID);
            }

            // ngay_tiem is returned as DD/MM/YYYY text, not as a date value. Here the date range
            // compares trunc(lst.ngay_tiem).
            string query = @"WITH temp_dt AS (
                                SELECT
                                dt.doi_tuong_2_id,
                                lst.vacxin_id,
                                lst.lo_vacxin,
                                lspu.phan_ung_id,
                                TO_CHAR(lst.ngay_tiem, 'DD/MM/YYYY') AS ngay_tiem
                            FROM
                                lich_su_phan_ung_sau_tiem lspu
                                JOIN theo_doi_sau_tiem td ON td.theo_doi_sau_tiem_id = lspu.theo_doi_sau_tiem_id
                                                             AND td.is_active = 0
                                JOIN lich_su_tiem_2 lst ON lst.theo_doi_sau_tiem_id = td.theo_doi_sau_tiem_id
                                                           AND lst.is_active = 0
                                JOIN doi_tuong_2 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                                       AND dt.is_active = 0
                                LEFT JOIN tinh t ON dt.tinh_dang_ky_id = t.tinh_id
                                                    AND t.is_active = 0
                                LEFT JOIN huyen h ON dt.huyen_dang_ky_id = h.huyen_id
                                                     AND h.is_active = 0
                                LEFT JOIN xa x ON dt.xa_dang_ky_id = x.xa_id
                                                  AND x.is_active = 0
                            WHERE
                                lspu.phan_ung_id IN (
                                    5,
                                    6,
                                    7
                                )
                                AND lspu.is_active = 0
                                AND ( :p_vungmien IS NULL
                                      OR t.vung_mien = :p_vungmien )
                                AND ( :p_tinh IS NULL
                                      OR t.tinh_id = :p_tinh )
                                AND ( :p_huyen IS NULL
                                      OR h.huyen_id = :p_huyen )
                                AND ( :p_xa IS NULL
                                      OR x.xa_id = :p_xa )
                                AND trunc(lst.ngay_tiem) >= TO_DATE(:p_tungay, 'dd/mm/yyyy')
                                AND trunc(lst.ngay_tiem) <= TO_DATE(:p_denngay, 'dd/mm/yyyy')
                                AND ( :p_vacxin IS NULL
                                      OR lst.vacxin_id = :p_vacxin )
                                AND ( :p_loaipu IS NULL
                                      OR lspu.phan_ung_id = :p_loaipu )
                            ORDER BY
                                dt.doi_tuong_2_id
                            ), data2 AS (
                                SELECT
                                    vx.vacxin_id,
                                    LISTAGG(kn.tenkhangnguyen, ', ') WITHIN GROUP(
                                        ORDER BY
                                            vxkn.vacxin_id
                                    ) AS loai_vac_xin
                                FROM
                                    (
                                        SELECT
                                            temp_dt.vacxin_id
                                        FROM
                                            temp_dt
                                        GROUP BY
                                            temp_dt.vacxin_id
                                    ) vx
                                    JOIN vacxin_khang_nguyen vxkn ON vxkn.vacxin_id = vx.vacxin_id
                                                                     AND vxkn.is_active = 0
                                    JOIN khangnguyen kn ON vxkn.khang_nguyen_id = kn.khangnguyen_id and kn.is_active = 0
                                GROUP BY
                                    vx.vacxin_id
                            ), data3 AS (
                                SELECT
                                    MAX(vtn.han_dung) han_dung,
                                    MAX(vtn.so_dang_ky) so_dang_ky,
                                    vtn.so_lo,
                                    MAX(nsx.ten_nha_san_xuat) ten_nha_san_xuat
                                FROM
                                    temp_dt
                                    JOIN giao_dich_vat_tu_nhap vtn ON vtn.so_lo = temp_dt.lo_vacxin
                                    JOIN nha_san_xuat nsx ON nsx.nha_san_xuat_id = vtn.nha_san_xuat_id
                                GROUP BY
                                    vtn.so_lo
                            )
                            SELECT
                                tdt.*,
                                vx.ten_vacxin,
                                data2.loai_vac_xin,
                                data3.ten_nha_san_xuat,
                                data3.so_dang_ky,
                                data3.han_dung
                            FROM
                                temp_dt tdt
                                JOIN data2 ON tdt.vacxin_id = data2.vacxin_id
                                JOIN vacxin_2 vx ON tdt.vacxin_id = vx.vacxin_id
                                                            AND vx.is_active = 0
                                LEFT JOIN data3 ON tdt.lo_vacxin = data3.so_lo";

            // Same date-text format and null conversion as in the count report.
            dic.Add("p_tungay", SearchParam.TU_NGAY);
            dic.Add("p_denngay", SearchParam.TOI_NGAY);
            dic.Add("p_vacxin", (SearchParam.VACXIN_ID <= 0) ? (int?)null : (int?)SearchParam.VACXIN_ID);
            dic.Add("p_loaipu", (SearchParam.LOAI_PHAN_UNG <= 0) ? (int?)null : (int?)SearchParam.LOAI_PHAN_UNG);
            var queryResult = new List<DanhSachNgayPhanUng>();
            try
            {
                // As in the count report, a failure is logged to the console and then passed on
                // to the caller.
                queryResult = Query<DanhSachNgayPhanUng>(query, dic, null, true, 10).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }

            return queryResult;
        }
    }
}

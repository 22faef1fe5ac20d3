/*
 * Builds two report queries over post-vaccination reaction records, counting only vaccines whose
 * tcmr is 1, and runs each as parameterized text SQL through the inherited Query method. Both
 * methods first pick an area filter from the search object so that at most one of the four area
 * variables is non-null, then bind the date range, vaccine and reaction type. In the SQL, a null
 * variable means "no filter". LayDanhSachDoiTuongPhanUng returns distinct person, vaccine and lot
 * rows for reactions 5, 6 and 7. LayDuLieuPhanUngNang returns injection-level rows for reactions
 * under parent reaction 3, joined with handling, manufacturer and supplier data. The methods share
 * no state; each builds its own parameters and result list.
 */
using Business.Business;
using DAL;
using DAL.Repository;
using Dapper;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI.WebControls;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns the people who had a reaction with id 5, 6 or 7 after a vaccine whose tcmr is 1,
        /// inside the requested area and date range. The GROUP BY lists every selected source
        /// column, so it works like DISTINCT: a person with several matching reactions for the same
        /// vaccine and lot appears once, while the same person with two lots gives two rows.
        /// </summary>
        public List<DanhSachThongKePhanUngThongThuongSauTiem> LayDanhSachDoiTuongPhanUng(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters objParam = new DynamicParameters();
            // The most specific area wins: commune, then district, then province, then region. For
            // example, XA_ID 12 with HUYEN_ID 3 binds only p_xa = 12. The district is left null,
            // so the SQL checks only that the commune matches.
            if (SearchParam.XA_ID > 0)
            {
                objParam.Add("p_xa", SearchParam.XA_ID);
                // Every branch binds all four area names because the SQL text refers to each of
                // them. A placeholder left unbound would make the command fail.
                objParam.Add("p_huyen", null);
                objParam.Add("p_vungmien", null);
                objParam.Add("p_tinh", null);
            }
            else if (SearchParam.HUYEN_ID > 0)
            {
                objParam.Add("p_xa", null);
                objParam.Add("p_huyen", SearchParam.HUYEN_ID);
                objParam.Add("p_vungmien", null);
                objParam.Add("p_tinh", null);
            }
            else
            {
                objParam.Add("p_xa", null);
                objParam.Add("p_huyen", null);

                // The region is used only when no province is given. VUNG_MIEN_ID 2 with TINH_ID 0
                // binds p_vungmien = 2 and p_tinh = null. VUNG_MIEN_ID 2 with TINH_ID 7 binds
                // p_vungmien = null and p_tinh = 7. A negative TINH_ID leaves both null, because
                // it is neither 0 nor positive, so no area filter applies.
                int? dem;
                if (SearchParam.VUNG_MIEN_ID > 0 && SearchParam.TINH_ID == 0)
                {
                    dem = SearchParam.VUNG_MIEN_ID;
                }else dem = null;
                objParam.Add("p_vungmien", dem);

                // p_tinh is set for any positive TINH_ID, so a province and a region are never
                // both non-null.
                int? img;
                if (SearchParam.TINH_ID > 0) img = SearchParam.TINH_ID;
                else img = null;
                objParam.Add("p_tinh", img);
            }

            // The inner joins keep a reaction only when its follow-up, injection, vaccine and
            // person rows all have is_active 0. Area tables are left-joined, so a person with no
            // registered province or district still appears when every area variable is null. Any
            // non-null area variable drops that person, because comparing a null column never
            // yields true. trunc drops the time part of ngay_tiem, so the whole end day is
            // included. Both date variables are parsed by TO_DATE as day/month/year text.
            string sql_dataDetail = @"SELECT 
                                dt.doi_tuong_2_id,
                                initcap(dt.ho_ten) AS ho_ten,
                                dt.ma_doi_tuong,
                                TO_CHAR(dt.ngay_sinh,'DD/MM/YYYY') as ngay_sinh,
                                dt.gioi_tinh,
                                dat.ten_dan_toc,
                                initcap(dt.ten_me) AS ho_ten_me,
                                initcap(dt.ten_bo) AS ho_ten_bo,
                                initcap(dt.ten_nguoi_bao_ho) AS ho_ten_nguoi_bao_ho,
                                dt.nguoi_cham_soc,
                                dt.so_dien_thoai,
                                t.tentinh,
                                h.tenhuyen,
                                x.tenxa,
                                ta.ten_thon_ap,
                                dt.ngung_theo_doi,
                                lst.vacxin_id,
                                lst.lo_vacxin
                            FROM
                                lich_su_phan_ung_sau_tiem lspu
                                JOIN theo_doi_sau_tiem td ON td.theo_doi_sau_tiem_id = lspu.theo_doi_sau_tiem_id
                                                             AND td.is_active = 0
                                JOIN lich_su_tiem_2 lst ON lst.theo_doi_sau_tiem_id = td.theo_doi_sau_tiem_id
                                                           AND lst.is_active = 0
                                JOIN vacxin_2 vx ON lst.vacxin_id = vx.vacxin_id
                                                        AND vx.is_active = 0
                                JOIN doi_tuong_2 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                                       AND dt.is_active = 0
                                LEFT JOIN dan_toc dat ON dt.dan_toc_id = dat.dan_toc_id
                                LEFT JOIN tinh t ON dt.tinh_dang_ky_id = t.tinh_id
                                                    AND t.is_active = 0
                                LEFT JOIN huyen h ON dt.huyen_dang_ky_id = h.huyen_id
                                                     AND h.is_active = 0
                                LEFT JOIN xa x ON dt.xa_dang_ky_id = x.xa_id
                                                  AND x.is_active = 0
                                LEFT JOIN thon_ap ta ON dt.thon_ap_dang_ky_id = ta.thon_ap_id
                            WHERE
                                lspu.phan_ung_id IN (
                                    5,
                                    6,
                                    7
                                )
                                AND vx.tcmr = 1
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
                            GROUP BY
                                dt.doi_tuong_2_id,
                                dt.ho_ten,
                                dt.ma_doi_tuong,
                                dt.ngay_sinh,
                                dt.gioi_tinh,
                                dat.ten_dan_toc,
                                dt.ten_me,
                                dt.ten_bo,
                                dt.ten_nguoi_bao_ho,
                                dt.so_dien_thoai,
                                dt.nguoi_cham_soc,
                                t.tentinh,
                                h.tenhuyen,
                                x.tenxa,
                                ta.ten_thon_ap,
                                dt.ngung_theo_doi,
                                lst.vacxin_id,
                                lst.lo_vacxin"; 

            // TU_NGAY and TOI_NGAY are passed as they stand and parsed only by TO_DATE in the SQL.
            // If either is null, every date comparison is unknown and the query returns no rows.
            objParam.Add("p_tungay", SearchParam.TU_NGAY);
            objParam.Add("p_denngay", SearchParam.TOI_NGAY);
            // A zero or negative id becomes null, which the SQL reads as "any vaccine" or "any
            // reaction type". The cast to int? gives the conditional a nullable type, so null is
            // allowed in one branch and the id in the other.
            objParam.Add("p_vacxin", SearchParam.VACXIN_ID <= 0 ? null : (int?)SearchParam.VACXIN_ID);
            objParam.Add("p_loaipu", SearchParam.LOAI_PHAN_UNG <= 0 ? null : (int?)SearchParam.LOAI_PHAN_UNG);

            // The empty list is returned only if nothing replaces it. A failed query never returns
            // it, because the catch block rethrows.
            List<DanhSachThongKePhanUngThongThuongSauTiem> listData = new List<DanhSachThongKePhanUngThongThuongSauTiem>();
            // Any failure of the query, not only a timeout, is written to the console and then
            // passed on to the caller.
            try
            {
                // ToList materializes every row before the method returns, so callers get a plain
                // list and not a deferred sequence.
                listData = Query<DanhSachThongKePhanUngThongThuongSauTiem>(sql_dataDetail, objParam, null, true, 10, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return listData;
        }

        /// <summary>
        /// Returns one row per injection and handling record for reactions whose parent reaction is
        /// 3, with vaccine, lot, manufacturer, supplier, facility and handling details. The area,
        /// date, vaccine and reaction-type parameters follow the same rules as
        /// LayDanhSachDoiTuongPhanUng, so a change to the filter rules must be made in both
        /// methods.
        /// </summary>
        public List<ThongKePhanUngNang> LayDuLieuPhanUngNang(BaoCaoSearchBO SearchParam)
        {
            DynamicParameters objParam = new DynamicParameters();
            // Same precedence as the first method: commune, then district, then province, then
            // region. Only one area variable ends up non-null.
            if (SearchParam.XA_ID > 0)
            {
                objParam.Add("p_xa", SearchParam.XA_ID);
                objParam.Add("p_huyen", null);
                objParam.Add("p_vungmien", null);
                objParam.Add("p_tinh", null);
            }
            else if (SearchParam.HUYEN_ID > 0)
            {
                objParam.Add("p_xa", null);
                objParam.Add("p_huyen", SearchParam.HUYEN_ID);
                objParam.Add("p_vungmien", null);
                objParam.Add("p_tinh", null);
            }
            else
            {
                objParam.Add("p_xa", null);
                objParam.Add("p_huyen", null);

                // As in the first method, the region applies only when TINH_ID is 0. A positive
                // TINH_ID overrides it.
                int? dem;
                if (SearchParam.VUNG_MIEN_ID > 0 && SearchParam.TINH_ID == 0)
                {
                    dem = SearchParam.VUNG_MIEN_ID;
                }
                else dem = null;
                objParam.Add("p_vungmien", dem);

                int? img;
                if (SearchParam.TINH_ID > 0) img = SearchParam.TINH_ID;
                else img = null;
                objParam.Add("p_tinh", img);
            }
            // temp_dt groups the matching reactions by injection, and LISTAGG joins their
            // descriptions in reaction-id order. For example, two matching reactions on one
            // injection yield "first description, second description". Because p_loaipu filters
            // lspu.phan_ung_id before grouping, setting it leaves only that one reaction's
            // description in trieu_chung. temp_doituong adds one row per person, with the address
            // computed by get_dia_chi. temp_ncc matches import transactions by lot number text
            // alone, so one lot imported in several transactions gives one output row per
            // transaction. temp_xutri keeps handling records with tinh_trang 1 to 4, and its GROUP
            // BY removes exact duplicates. In the final select, the inner join to temp_xutri drops
            // injections that have no such handling record, and several distinct handling rows
            // multiply the output. The left join to temp_ncc keeps injections with no matching
            // import, leaving the manufacturer and supplier columns null.
            string sql_dataDetail = @"WITH temp_dt AS (
                                SELECT
                                    dt.doi_tuong_2_id,
                                    lst.lich_su_tiem_id,
                                    lst.vacxin_id,
                                    lst.lo_vacxin,
                                    lst.co_so_id,
                                    lst.theo_doi_sau_tiem_id,
                                    lst.ngay_tiem,
                                    lst.vi_tri_tiem,
                                    LISTAGG(pust.mo_ta, ', ') WITHIN GROUP(
                                        ORDER BY
                                            pust.phan_ung_sau_tiem_id
                                    ) AS trieu_chung
                                FROM
                                    lich_su_phan_ung_sau_tiem lspu
                                    JOIN phan_ung_sau_tiem pust ON lspu.phan_ung_id = pust.phan_ung_sau_tiem_id
                                                                   AND pust.is_active = 0
                                    JOIN theo_doi_sau_tiem td ON td.theo_doi_sau_tiem_id = lspu.theo_doi_sau_tiem_id
                                                                 AND td.is_active = 0
                                    JOIN lich_su_tiem_2 lst ON lst.theo_doi_sau_tiem_id = td.theo_doi_sau_tiem_id
                                                               AND lst.is_active = 0
                                    JOIN vacxin_2 vx ON lst.vacxin_id = vx.vacxin_id
                                                        AND vx.is_active = 0
                                    JOIN doi_tuong_2 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                                           AND dt.is_active = 0
                                    LEFT JOIN tinh t ON dt.tinh_dang_ky_id = t.tinh_id
                                                        AND t.is_active = 0
                                    LEFT JOIN huyen h ON dt.huyen_dang_ky_id = h.huyen_id
                                                         AND h.is_active = 0
                                    LEFT JOIN xa x ON dt.xa_dang_ky_id = x.xa_id
                                                      AND x.is_active = 0
                                    LEFT JOIN thon_ap ta ON dt.thon_ap_dang_ky_id = ta.thon_ap_id
                                                            AND ta.is_active = 0
                                WHERE
                                    ( :p_vungmien IS NULL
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
                                    AND pust.phan_ung_cha_id = 3
                                    AND lspu.is_active = 0
                                    AND vx.tcmr = 1
                                GROUP BY
                                    dt.doi_tuong_2_id,
                                    lst.lich_su_tiem_id,
                                    lst.vacxin_id,
                                    lst.lo_vacxin,
                                    lst.co_so_id,
                                    lst.theo_doi_sau_tiem_id,
                                    lst.ngay_tiem,
                                    lst.vi_tri_tiem
                                ORDER BY
                                    dt.doi_tuong_2_id
                            ), temp_doituong AS (
                                SELECT DISTINCT
                                    dt.doi_tuong_2_id,
                                    dt.ho_ten,
                                    dt.gioi_tinh,
                                    TO_CHAR(dt.ngay_sinh, 'DD/MM/YYYY') AS ngay_sinh,
                                    get_dia_chi(dt.doi_tuong_2_id) AS diachi
                                FROM
                                    temp_dt td
                                    JOIN doi_tuong_2 dt ON td.doi_tuong_2_id = dt.doi_tuong_2_id
                            ), temp_ncc AS (
                                SELECT
                                    nsx.ten_nha_san_xuat,
                                    vtn.so_dang_ky,
                                    vtn.so_lo AS lo_vacxin,
                                    vtn.han_dung,
                                    ncc.ten_nha_cung_cap
                                FROM
                                    nha_san_xuat nsx
                                    JOIN giao_dich_vat_tu_nhap vtn ON vtn.nha_san_xuat_id = nsx.nha_san_xuat_id
                                                                      AND vtn.is_active = 0
                                    JOIN nha_cung_cap ncc ON ncc.nha_cung_cap_id = vtn.nha_cung_cap_id
                                                             AND ncc.is_active = 0
                                WHERE
                                    vtn.so_lo IN (SELECT tdt.lo_vacxin FROM temp_dt tdt)
                            ), temp_xutri AS (
                                SELECT
                                    temp_dt.theo_doi_sau_tiem_id,
                                    xt.cach_xu_tri,
                                    xt.tinh_trang,
                                    xt.ket_luan
                                FROM
                                    temp_dt
                                    JOIN xu_tri_sau_tiem xt ON temp_dt.theo_doi_sau_tiem_id = xt.theo_doi_sau_tiem_id
                                                               AND xt.is_active = 0
                                WHERE
                                        xt.tinh_trang IN (
                                            1,
                                            2,
                                            3,
                                            4
                                        )
                                GROUP BY
                                    temp_dt.theo_doi_sau_tiem_id,
                                    xt.cach_xu_tri,
                                    xt.tinh_trang,
                                    xt.ket_luan
                            )
                            SELECT
                                dt.ho_ten,
                                dt.gioi_tinh,
                                dt.ngay_sinh,
                                dt.diachi,
                                vx.ten_vacxin,
                                ncc.ten_nha_san_xuat,
                                ncc.so_dang_ky,
                                dtt.lo_vacxin,
                                TO_CHAR(ncc.han_dung, 'DD/MM/YYYY') AS han_dung,
                                ncc.ten_nha_cung_cap,
                                cst.tencoso,
                                TO_CHAR(dtt.ngay_tiem, 'DD/MM/YYYY') AS ngay_tiem,
                                dtt.trieu_chung,
                                xt.cach_xu_tri,
                                xt.tinh_trang,
                                xt.ket_luan,
                                vx.vacxin_id as ma_vacxin,
                                cst.ma_cskcb as ma_cskcb,
                                dtt.vi_tri_tiem

                            FROM
                                temp_dt dtt
                                JOIN temp_doituong dt ON dtt.doi_tuong_2_id = dt.doi_tuong_2_id
                                JOIN vacxin_2 vx ON dtt.vacxin_id = vx.vacxin_id
                                JOIN cosotiemchung cst ON dtt.co_so_id = cst.coso_id
                                JOIN temp_xutri xt ON dtt.theo_doi_sau_tiem_id = xt.theo_doi_sau_tiem_id
                                LEFT JOIN temp_ncc ncc ON dtt.lo_vacxin = ncc.lo_vacxin";

            // As in the first method, the dates must be day/month/year text for TO_DATE. A null
            // date yields an empty result.
            objParam.Add("p_tungay", SearchParam.TU_NGAY);
            objParam.Add("p_denngay", SearchParam.TOI_NGAY);
            // Zero or negative vaccine and reaction-type ids are bound as null, which removes that
            // filter.
            objParam.Add("p_vacxin", SearchParam.VACXIN_ID <= 0 ? null : (int?)SearchParam.VACXIN_ID);
            objParam.Add("p_loaipu", SearchParam.LOAI_PHAN_UNG <= 0 ? null : (int?)SearchParam.LOAI_PHAN_UNG);

            // This empty list is replaced by the query result. On failure the exception propagates
            // to the caller instead of returning it.
            List<ThongKePhanUngNang> listData = new List<ThongKePhanUngNang>();
            // Any exception is caught and written to the console, then passed on to the
            // caller.
            try
            {
                // ToList runs the query and reads every row into memory before the method returns.
                listData = Query<ThongKePhanUngNang>(sql_dataDetail, objParam, null, true, 10, CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(ex);
                throw;
            }
            return listData;
        }
    }
}

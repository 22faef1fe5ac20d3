/*
 * Two report queries return VxcbBM04BO rows that count dose records with trang_thai_mui_tiem = 2
 * for vaccine ids 10, 5 and 7. Vaccine 7 is split by dose order 1 to 3, and a dose counts only if
 * it was given before the child was 730 days old. Each query picks a list of units and expands
 * each one through the cosotiemchung parent tree with CONNECT BY. It counts records per facility,
 * sums them per listing key, and left-joins the sums back so that every listed unit gets a row.
 * The first method keys rows by the direct children of one parent; the second lists province-level
 * units and keys them by tinh_id. Both bind the same values from GetVxcbBM04InputViewBO and run
 * the SQL through the inherited Query method.
 */
using System;
using System.Collections.Generic;
using Model;
using Business.Business;
using Business.CommonBusiness.BaoCao;
using DAL;
using System.Linq;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Builds the BM04 figures for one parent unit, with one row per direct active child whose
        /// phanloai is in LoaiCoSo. Each row totals doses given anywhere in that child's subtree.
        /// The TuNgay, ToiNgay and Year values are passed as strings and parsed by Oracle as
        /// DD/MM/YYYY, so any other format makes the query fail. A failure is passed on to the
        /// caller, so it is not mistaken for "no units".
        /// </summary>
        public List<VxcbBM04BO> GetSoLieuBaoCaoVxcbBM04TiemDuocCapTinh(GetVxcbBM04InputViewBO SearchParam)
        {
            try
            {
                // Besides the date window, a record passes only if the dose record and the child
                // both have is_active = 0, the child's ngung_theo_doi is 0 or null, and the
                // vaccine has TCMR = 1. The dose must also be under 730 days after birth: a dose
                // on day 729 counts, a dose on day 730 does not.
                var p = new Dapper.DynamicParameters();
                
                #region sql
                // cs_temp holds the listed units. cs_temp_all pairs every facility in their
                // subtrees with the listed unit it hangs under, and the first UNION ALL branch
                // pairs each listed unit with itself. CONNECT_BY_ROOT COSO_ID_CHA takes the parent
                // id of the starting row, which is a cs_temp unit, so a grandchild facility is
                // credited to that listed unit. Oracle applies the is_active filter after walking
                // the tree, so an active facility below an inactive one is still included.
                string sql = @"WITH cs_temp AS 
                          (select coso_id, tencoso ten_dia_phuong, PHANLOAI from cosotiemchung where coso_id_cha = :p_co_so_id and is_active = 0 and phanloai in :p_phan_loai 
                          ),
                cs_temp_all as (
                                    SELECT coso_id, coso_id COSO_ID_CHA  from cs_temp
                                        UNION ALL
                                    SELECT coso_id, CONNECT_BY_ROOT COSO_ID_CHA COSO_ID_CHA
                                         FROM COSOTIEMCHUNG
                                         WHERE IS_ACTIVE            = 0
                                           CONNECT BY PRIOR COSO_ID = COSO_ID_CHA
                                           START WITH COSO_ID_CHA  IN
                                           (SELECT coso_id FROM cs_temp
                        )),
                 so_lieu AS
                  (
                  select sl.COSO_ID_CHA, 
                             SUM(sl.SOI_RUBELLA) SOI_RUBELLA ,SUM(sl.SOI_RUBELLA_CONG_DON) SOI_RUBELLA_CONG_DON,
                             SUM(sl.DPT) DPT ,SUM(sl.DPT_CONG_DON) DPT_CONG_DON,  
                             SUM(sl.VNNB1) VNNB1,  SUM(sl.VNNB1_CONG_DON) VNNB1_CONG_DON,
                             SUM(sl.VNNB2) VNNB2,  SUM(sl.VNNB2_CONG_DON) VNNB2_CONG_DON,
                             SUM(sl.VNNB3) VNNB3,  SUM(sl.VNNB3_CONG_DON) VNNB3_CONG_DON
                             from(
                  SELECT l.co_so_id, cs.COSO_ID_CHA,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 10 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay1,'DD/MM/YYYY')  THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) SOI_RUBELLA,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 5 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay2,'DD/MM/YYYY') THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) DPT,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 1 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB1,
                     nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 2 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay4,'DD/MM/YYYY') THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB2,
                     nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 3 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay5,'DD/MM/YYYY') THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB3,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 10 and l.trang_thai_mui_tiem = 2 THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) SOI_RUBELLA_CONG_DON,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 5 and l.trang_thai_mui_tiem = 2  THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) DPT_CONG_DON,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 1 and l.trang_thai_mui_tiem = 2 THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB1_CONG_DON,
                     nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 2 and l.trang_thai_mui_tiem = 2 THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB2_CONG_DON,
                     nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 3 and l.trang_thai_mui_tiem = 2 THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB3_CONG_DON
                    FROM
                        cs_temp_all cs 
                        JOIN lich_su_tiem_2 l ON l.is_active = 0 AND cs.COSO_ID = l.CO_SO_ID
                        JOIN doi_tuong_2 d on l.doi_tuong_id = d.doi_tuong_2_id
                        JOIN VACXIN_2 v on v.TCMR = 1 and v.vacxin_id = l.VACXIN_ID
                    WHERE
                        trunc(l.ngay_tiem) BETWEEN TO_DATE('01/01/' ||(:p_year3), 'dd/MM/yyyy') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY')
                        and TRUNC(l.ngay_tiem) - TRUNC(d.ngay_sinh) < 365 * 2
                        AND   d.is_active = 0
                        AND   nvl(d.ngung_theo_doi,0) = 0
                    GROUP BY l.co_so_id, cs.COSO_ID_CHA ) sl GROUP BY sl.COSO_ID_CHA
                    )
                            SELECT cs.TEN_DIA_PHUONG, 0 TRE_18T_TUOI, 0 SO_DOI_TUONG_VNNB3 , t.*
                            FROM cs_temp cs
                            left join so_lieu t on t.COSO_ID_CHA = cs.coso_id
                            order by cs.PHANLOAI, NLSSORT(cs.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')
                          ";
                #endregion

                // p_co_so_id is the parent whose direct children become the report rows;
                // facilities further down are folded into those rows rather than listed on their
                // own.
                p.Add("p_co_so_id", SearchParam.CoSoId);
                // LoaiCoSo must be a comma-separated list of integers with no blanks, for example
                // "1,2" gives [1, 2]. A value like "1,,2" makes int.Parse throw, and that
                // exception reaches the caller. Dapper expands the array into an IN list, so an
                // empty array is not expected here.
                string[] loaiCoSoList = SearchParam.LoaiCoSo.Split(',').ToArray();
                p.Add("p_phan_loai", loaiCoSoList.Select(int.Parse).ToArray());
                // All five TuNgay binds carry the same value, so the five non-cumulative columns
                // share one start day. A record dated from January 1 of Year up to the day before
                // TuNgay counts only in the matching _CONG_DON column. If TuNgay is earlier than
                // January 1 of Year, the outer BETWEEN still cuts records off at January 1, so
                // each pair of columns comes out equal.
                p.Add("p_tu_ngay1", SearchParam.TuNgay);
                p.Add("p_tu_ngay2", SearchParam.TuNgay);
                p.Add("p_tu_ngay3", SearchParam.TuNgay);
                p.Add("p_tu_ngay4", SearchParam.TuNgay);
                p.Add("p_tu_ngay5", SearchParam.TuNgay);
                // Year is appended to '01/01/' and parsed as DD/MM/YYYY, so it must be the year
                // number alone. It opens the window that both column sets share.
                p.Add("p_year3", SearchParam.Year);
                // ToiNgay closes the window inclusively, because both sides are compared after
                // trunc drops the time of day. COUNT DISTINCT on lich_su_tiem_id counts each
                // record once per column within a facility, and the outer SUM then adds the
                // per-facility counts for each listed unit.
                p.Add("p_den_ngay", SearchParam.ToiNgay);

                // A unit with no matching doses still gets a row from the left join, but its
                // figure columns come back null rather than 0. TRE_18T_TUOI and SO_DOI_TUONG_VNNB3
                // are always 0 from the SQL. Rows are ordered by phanloai, then by Vietnamese
                // collation of the unit name.
                List<VxcbBM04BO> data = Query<VxcbBM04BO>(sql, p).ToList();
                return data;
            }
            catch (Exception)
            {
                // Any error, including a bad date string, a parse failure or a database fault, is
                // passed on to the caller.
                throw;
            }
        }

        /// <summary>
        /// Builds the same BM04 figures, but lists province-level units (hinhthuc = 2, phanloai =
        /// 0), optionally limited to one region. Figures are grouped by tinh_id. The query also
        /// requires phanloai IN LoaiCoSo, so a LoaiCoSo list that lacks 0 returns no rows. As with
        /// the provincial version, any exception is passed on to the caller.
        /// </summary>
        public List<VxcbBM04BO> GetSoLieuBaoCaoVxcbBM04TiemDuocCapKVTW(GetVxcbBM04InputViewBO SearchParam)
        {
            try
            {
                var p = new Dapper.DynamicParameters();

                #region sql
                // The SQL is built in three pieces so that the optional region filter lands inside
                // cs_temp, before the closing parenthesis that the next piece starts with.
                string sql = @"WITH cs_temp AS (
                                    SELECT
                                        coso_id,
                                        tinh_id,
                                        tencoso TEN_DIA_PHUONG,
                                        phanloai
                                    FROM
                                        cosotiemchung
                                    WHERE
                                        phanloai = 0 and is_active = 0
                                        AND   hinhthuc = 2 AND phanloai in :p_phan_loai ";
                // A VungMienId of zero or less leaves out both the region filter and its bind, so
                // every matching province-level unit is listed. p_vung_mien_id is added only when
                // its placeholder is in the SQL.
                if (SearchParam.VungMienId > 0) { sql += " AND vung_mien_id =:p_vung_mien_id"; p.Add("p_vung_mien_id", SearchParam.VungMienId); }
                // Unlike the provincial query, descendants here keep their own tinh_id rather than
                // their root's, and so_lieu groups by tinh_id. A facility is therefore credited to
                // whichever listed unit has the same tinh_id as the facility. If two listed units
                // share a tinh_id, both of their rows show the same summed figures; figures for a
                // tinh_id matching no listed unit appear in no row.
                sql += @" ),cs_temp_all AS (
                                    SELECT coso_id,
                                        tinh_id  from cs_temp
                                        UNION ALL
                                    SELECT
                                        coso_id,
                                        tinh_id
                                    FROM
                                        cosotiemchung
                                    WHERE
                                        is_active = 0
                                    CONNECT BY
                                        PRIOR coso_id = coso_id_cha
                                    START WITH coso_id_cha IN (
                                        SELECT
                                            coso_id
                                        FROM
                                            cs_temp
                                    )
                                ),
                 so_lieu AS
                  (
                  select  sl.tinh_id,
                             SUM(sl.SOI_RUBELLA) SOI_RUBELLA ,SUM(sl.SOI_RUBELLA_CONG_DON) SOI_RUBELLA_CONG_DON,
                             SUM(sl.DPT) DPT ,SUM(sl.DPT_CONG_DON) DPT_CONG_DON,  
                             SUM(sl.VNNB1) VNNB1,  SUM(sl.VNNB1_CONG_DON) VNNB1_CONG_DON,
                             SUM(sl.VNNB2) VNNB2,  SUM(sl.VNNB2_CONG_DON) VNNB2_CONG_DON,
                             SUM(sl.VNNB3) VNNB3,  SUM(sl.VNNB3_CONG_DON) VNNB3_CONG_DON
                             from(
                  SELECT l.co_so_id, cs.tinh_id,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 10 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay1,'DD/MM/YYYY')  THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) SOI_RUBELLA,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 5 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay2,'DD/MM/YYYY') THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) DPT,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 1 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay3,'DD/MM/YYYY') THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB1,
                     nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 2 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay4,'DD/MM/YYYY') THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB2,
                     nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 3 and l.trang_thai_mui_tiem = 2 and trunc(l.ngay_tiem) >= TO_DATE(:p_tu_ngay5,'DD/MM/YYYY') THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB3,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 10 and l.trang_thai_mui_tiem = 2 THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) SOI_RUBELLA_CONG_DON,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 5 and l.trang_thai_mui_tiem = 2  THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) DPT_CONG_DON,
                    nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 1 and l.trang_thai_mui_tiem = 2 THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB1_CONG_DON,
                     nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 2 and l.trang_thai_mui_tiem = 2 THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB2_CONG_DON,
                     nvl(COUNT(DISTINCT
                        CASE
                            WHEN l.vacxin_id = 7 and l.thu_tu_mui_tiem = 3 and l.trang_thai_mui_tiem = 2 THEN l.lich_su_tiem_id
                            ELSE NULL
                        END
                    ),0) VNNB3_CONG_DON
                    FROM                        
                        cs_temp_all cs 
                        JOIN lich_su_tiem_2 l ON l.is_active = 0 AND cs.coso_id = l.co_so_id
                        JOIN doi_tuong_2 d on l.doi_tuong_id = d.doi_tuong_2_id
                        JOIN VACXIN_2 v on v.TCMR = 1 and v.vacxin_id = l.VACXIN_ID
                    WHERE
                        trunc(l.ngay_tiem) BETWEEN TO_DATE('01/01/' ||(:p_year3), 'dd/MM/yyyy') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY')
                        and TRUNC(l.ngay_tiem) - TRUNC(d.ngay_sinh) < 365 * 2
                        AND   d.is_active = 0
                        AND   nvl(d.ngung_theo_doi,0) = 0
                    GROUP BY l.co_so_id, cs.tinh_id ) sl GROUP BY sl.tinh_id
                    )
                            SELECT cs.TEN_DIA_PHUONG, 0 TRE_18T_TUOI, 0 SO_DOI_TUONG_VNNB3 , sl.*
                            FROM cs_temp cs
                            LEFT JOIN so_lieu sl ON sl.tinh_id = cs.tinh_id
                            order by cs.PHANLOAI, NLSSORT(cs.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')
                          ";
                #endregion

                p.Add("p_co_so_id", SearchParam.CoSoId);
                // LoaiCoSo is parsed as in the provincial query. Because cs_temp also demands
                // phanloai = 0, only whether 0 is in the list affects the result.
                string[] loaiCoSoList = SearchParam.LoaiCoSo.Split(',').ToArray();
                p.Add("p_phan_loai", loaiCoSoList.Select(int.Parse).ToArray());
                // The date binds match the provincial query: TuNgay starts the five non-cumulative
                // columns, and January 1 of Year and ToiNgay bound every count.
                p.Add("p_tu_ngay1", SearchParam.TuNgay);
                p.Add("p_tu_ngay2", SearchParam.TuNgay);
                p.Add("p_tu_ngay3", SearchParam.TuNgay);
                p.Add("p_tu_ngay4", SearchParam.TuNgay);
                p.Add("p_tu_ngay5", SearchParam.TuNgay);
                p.Add("p_year3", SearchParam.Year);
                p.Add("p_den_ngay", SearchParam.ToiNgay);

                // Rows come back in phanloai order, then by Vietnamese name order. A province with
                // no matching doses keeps its row, with null figures from the left join.
                List<VxcbBM04BO> data = Query<VxcbBM04BO>(sql, p).ToList();
                return data;
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }
    }
}

/*
 * Builds and runs one Oracle SQL report for a chosen set of areas. For each area it counts the
 * subjects born in a date range and the vaccination records given in the same range, split by
 * antigen and dose number. The area ids on the search input decide two things: which area table
 * supplies the rows, and which registration column on DOI_TUONG_2 groups the counts. The query is
 * built in pieces: an area list CTE, a births CTE and a doses CTE, then a final join ordered by
 * the area name under Vietnamese collation. No state is kept between calls.
 */
using DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using Business.Business;
using Business.CommonBusiness.BaoCao;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Returns one row per area at the level below the most specific area id given. Each row
        /// holds the births in the date range and the dose counts per antigen and dose number. Any
        /// exception is passed on to the caller, so a failure is not mistaken for an area with no
        /// data.
        /// </summary>
        public List<MienDichCongDongBO> GetSoLieuBaoCaoMDCD(GetMdcdInputViewBO SearchParam)
        {
            try
            {
                // Holds every bind value for the query: the single area id added in the branch
                // below and the four date values added just before execution. Each name added here
                // must match a placeholder in the SQL text.
                DynamicParameters param = new DynamicParameters();
                // diaPhuongSqlQuery becomes the body of cs_temp and must return columns named
                // dia_phuong_id and ten_dia_phuong. dkyFieldName is the expression, on DOI_TUONG_2
                // d or tinh t, that both counting CTEs compare with dia_phuong_id and group on, so
                // it must name the same level as the area list.
                string diaPhuongSqlQuery = "";
                string dkyFieldName = "";

                // The checks run from the finest level up, and the first positive id wins while
                // any coarser ids are ignored. For example, XaId 5 with TinhId 2 lists only xa 5.
                // This branch lists that one xa row itself rather than the areas below it, and
                // groups subjects by their registered xa.
                if (SearchParam.XaId > 0)
                {
                    diaPhuongSqlQuery = "select xa_id dia_phuong_id, tenxa ten_dia_phuong from xa where xa_id = :p_xa_id";
                    param.Add("p_xa_id", SearchParam.XaId);
                    dkyFieldName = " d.xa_dang_ky_id ";
                }
                else if (SearchParam.HuyenId > 0)
                {
                    // A positive HuyenId lists every xa in that huyen and groups subjects by
                    // registered xa, giving one output row per xa that has subjects.
                    diaPhuongSqlQuery = "select xa_id dia_phuong_id, tenxa ten_dia_phuong from xa where huyen_id = :p_huyen_id ";
                    param.Add("p_huyen_id", SearchParam.HuyenId);
                    dkyFieldName = "d.xa_dang_ky_id";
                }
                else if (SearchParam.TinhId > 0)
                {
                    // A positive TinhId lists the huyen rows of that tinh and groups subjects by
                    // their registered huyen.
                    diaPhuongSqlQuery = "select huyen_id dia_phuong_id, tenhuyen ten_dia_phuong from huyen where tinh_id = :p_tinh_id ";
                    param.Add("p_tinh_id", SearchParam.TinhId);
                    dkyFieldName = "d.huyen_dang_ky_id";
                }
                else if (SearchParam.VungMienId > 0)
                {
                    // A positive VungMienId lists the tinh rows whose vung_mien matches and groups
                    // by the subject's registered tinh. Whenever VungMienId is positive, the
                    // checks below leave out the tinh t join, which this branch does not need
                    // because it groups on a column of d.
                    diaPhuongSqlQuery = "select tinh_id dia_phuong_id, tentinh ten_dia_phuong from tinh where vung_mien = :p_vung_mien_id ";
                    param.Add("p_vung_mien_id", SearchParam.VungMienId);
                    dkyFieldName = "d.tinh_dang_ky_id";
                }
                else
                {
                    // With no positive id, every vung_mien row is listed and no area bind is
                    // added. Grouping is on t.vung_mien, which only exists through the tinh t join
                    // that the VungMienId checks below add in this case, reached through each
                    // subject's registered tinh.
                    diaPhuongSqlQuery = "select vung_mien_id dia_phuong_id, ten_vung_mien ten_dia_phuong from vung_mien";
                    dkyFieldName = "t.vung_mien";
                }


                string SQL = "";
                // so_dt counts, per area, the subjects whose birth date falls in the range, and
                // trunc drops any time part so a birth late on the end day still counts. Subjects
                // outside the range add 0 instead of being filtered out, so an area with
                // registered subjects but no births in range still gets a row with SO_DOI_TUONG 0.
                // The FROM clause is left open here and completed by the branch below.
                SQL = $@"WITH cs_temp AS 
                          ({diaPhuongSqlQuery}
                          ),
                 so_dt AS
                  (SELECT {dkyFieldName} dia_phuong_id,
                    SUM(
                                    CASE
                                      WHEN trunc(d.ngay_sinh) BETWEEN TO_DATE(:P_TU_NGAY1,'DD/MM/YYYY') AND TO_DATE(:P_DEN_NGAY1,'DD/MM/YYYY')
                                      THEN 1
                                      ELSE 0
                                    END) SO_DOI_TUONG
                  FROM DOI_TUONG_2 d,";

                // When VungMienId is not positive, the tinh table is joined on the subject's
                // registered tinh so that t.vung_mien can be used. This also happens when a finer
                // id is chosen without a region id; there it only requires each subject's
                // tinh_dang_ky_id to match a tinh row. Otherwise only cs_temp is added and the
                // WHERE clause starts directly with the area match.
                if (SearchParam.VungMienId <= 0)
                {
                    SQL += "cs_temp c, tinh t WHERE d.tinh_dang_ky_id = t.tinh_id AND ";
                }
                else
                {
                    SQL += "cs_temp c WHERE ";
                }

                // Completes so_dt with the area match and the active filters (is_active 0,
                // NGUNG_THEO_DOI 0 or null), then opens data_temp. Each data_temp column counts
                // distinct LICH_SU_TIEM_ID values for one khang_nguyen_id and one stt value or
                // range. A record joined to several antigen rows can therefore count in several
                // columns but only once in each. Dose numbers past the last named dose fall into
                // the final bucket, so khang_nguyen_id 3 with stt 5 lands in vgb4. The vgbss pair
                // uses stt_vgb and splits on vgbss_24h 0 or 1, and bl takes stt 3 or more.
                SQL = SQL + dkyFieldName + $@" = c.dia_phuong_id AND d.is_active  = 0 and  NVL(d.NGUNG_THEO_DOI,0) = 0
                  GROUP BY {dkyFieldName}
                  ),
                    data_temp AS ( SELECT
                               {dkyFieldName} dia_phuong_id,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 270
                                             AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) bcg,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 3
                                             AND kn.stt_vgb = 1
                                             AND kn.vgbss_24h = 0 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) vgbss_truoc_24,
                               NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 3
                                             AND kn.stt_vgb = 1
                                             AND kn.vgbss_24h = 1 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) vgbss_sau_24,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 3
                                             AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) vgb1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 3
                                             AND kn.stt = 2 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) vgb2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 3
                                             AND kn.stt = 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) vgb3,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 3
                                             AND kn.stt > 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) vgb4,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 5
                                             AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) bh1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 5
                                             AND kn.stt = 2 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) bh2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 5
                                             AND kn.stt = 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0 ) bh3,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 5
                                             AND kn.stt > 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) bh4,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 290
                                             AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) hg1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 290
                                             AND kn.stt = 2 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) hg2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 290
                                             AND kn.stt = 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) hg3,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 290
                                             AND kn.stt > 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) hg4,
                               NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 291
                                             AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ), 0) uv1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 291
                                             AND kn.stt = 2 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) uv2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 291
                                             AND kn.stt = 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) uv3,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 291
                                             AND kn.stt > 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) uv4,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 172
                                             AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) hib1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 172
                                             AND kn.stt = 2 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) hib2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 172
                                             AND kn.stt = 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) hib3,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 172
                                             AND kn.stt > 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) hib4,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 2
                                             AND kn.stt >= 3 THEN  kn.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) bl,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN l.vacxin_id = 52
                                             AND l.thu_tu_mui_tiem >= 1 THEN  l.LICH_SU_TIEM_ID
                                        ELSE NULL
                                    END
                                ),0) IPV,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 8
                                                     AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                                ELSE NULL
                                    END
                                ),0) soi1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 8
                                                     AND kn.stt >= 2 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) soi2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 176
                                                     AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                                ELSE NULL
                                    END
                                ),0) rbl1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 176
                                                     AND kn.stt >= 2 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) rbl2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 14
                                                     AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                                ELSE NULL
                                    END
                                ),0) qb1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 14
                                                     AND kn.stt >= 2 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) qb2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                        WHEN kn.khang_nguyen_id = 9
                                                     AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                                ELSE NULL
                                    END
                                ),0) vnnb1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 9
                                                     AND kn.stt = 2 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) vnnb2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 9
                                                     AND kn.stt > 2 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) vnnb3,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 11
                                                     AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) td1,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 11
                                                     AND kn.stt >= 2 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) td2,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 16
                                                     AND kn.stt = 1 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) rota,
                                NVL(COUNT(DISTINCT
                                    CASE
                                         WHEN kn.khang_nguyen_id = 19
                                                     AND kn.stt = 2 THEN  kn.LICH_SU_TIEM_ID
                                         ELSE NULL
                                    END
                                ),0) phecau
                            FROM
                                lich_su_tiem_2 l
                                JOIN lich_su_tiem_khang_nguyen kn ON l.lich_su_tiem_id = kn.lich_su_tiem_id
                                JOIN doi_tuong_2 d ON l.doi_tuong_id = d.doi_tuong_2_id 
                                JOIN cs_temp c ON c.dia_phuong_id = {dkyFieldName} ";

                // data_temp gets the same tinh join as so_dt whenever VungMienId is not positive,
                // because dkyFieldName may then be t.vung_mien, and matching joins keep births and
                // doses drawn from the same subjects. Among the columns above, IPV alone tests
                // vacxin_id and thu_tu_mui_tiem on the lich_su_tiem_2 row instead of the antigen
                // row. rota counts only stt 1 and phecau only stt 2.
                if (SearchParam.VungMienId <= 0)
                {
                    SQL += @"JOIN tinh t on t.tinh_id = d.tinh_dang_ky_id ";
                }

                // Doses count only for active, followed subjects and only for lich_su_tiem_2 rows
                // with is_active 0, trang_thai_mui_tiem 2 and a non-null ngay_tiem inside the
                // range. The range applies to the injection date, so a child born before TuNgay
                // but vaccinated inside the range adds to the dose columns but not to
                // SO_DOI_TUONG. The final SELECT inner-joins so_dt, so an area with no active
                // followed subjects at all drops out. It left-joins data_temp, so an area with
                // subjects but no doses in range keeps its row with null count columns.
                SQL = SQL + $@" WHERE
                                d.is_active = 0 and  NVL(d.NGUNG_THEO_DOI,0) = 0
                                AND   l.is_active = 0
                                    AND   l.is_active = 0
                                        AND   l.trang_thai_mui_tiem = 2
                                            AND   l.ngay_tiem IS NOT NULL
                                                AND   ( trunc(l.ngay_tiem) BETWEEN TO_DATE(:P_TU_NGAY2,'DD/MM/YYYY') AND TO_DATE(:P_DEN_NGAY2,'DD/MM/YYYY') )
                                GROUP by {dkyFieldName}
                            )
                            SELECT cs.TEN_DIA_PHUONG, d.SO_DOI_TUONG, t.*
                            FROM cs_temp cs  
                            join so_dt d on d.dia_phuong_id = cs.dia_phuong_id
                            left join data_temp t on t.dia_phuong_id = cs.dia_phuong_id
                            order by NLSSORT(cs.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')
                          ";

                // Each date bound is added twice, once under each placeholder name used by so_dt
                // and data_temp, so births and doses share one range. TO_DATE reads both values
                // with the DD/MM/YYYY mask, so the values bound here must be in that form.
                param.Add("P_TU_NGAY1", SearchParam.TuNgay);
                param.Add("P_TU_NGAY2", SearchParam.TuNgay);
                param.Add("P_DEN_NGAY1", SearchParam.ToiNgay);
                param.Add("P_DEN_NGAY2", SearchParam.ToiNgay);
                // Query, called on this class, runs the assembled text with the bind set as plain
                // text rather than a stored procedure. ToList materializes the rows, so an area
                // list with no matching subjects gives an empty list.
                return Query<MienDichCongDongBO>(SQL, param, commandType: System.Data.CommandType.Text).ToList();
            }
            catch (Exception)
            {
                // Any failure, including bad date text and SQL errors, is passed on to the
                // caller.
                throw;
            }
        }
    }
}

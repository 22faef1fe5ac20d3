/*
 * Produces the rows of vaccination report BM 04 from the injection history and subject tables,
 * either per administrative area or per vaccination facility. Each method picks a row source from
 * the search level and splices it in as the first CTE of one SQL text. It then binds the dates,
 * year and ids as named parameters and runs the text through the Query call. Both methods count
 * distinct injection records with status 2 for vaccine ids 10, 5 and 7 (doses 1 to 3) that were
 * given before age 730 days. Each figure is counted twice: once from TuNgay and once from 1
 * January of Year, both up to ToiNgay. Every listed area or facility yields a row even with no
 * injections, because the counts are left-joined onto the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Business;
using Business.CommonBusiness.BaoCao;
using System.Data;
using System.Data.Entity.Validation;
using Newtonsoft.Json.Linq;
using Model;
using Dapper;
/// <summary>
/// Thống kê - báo cáo
/// </summary>
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {
        /// <summary>
        /// Hàm lấy số liệu bảng báo cáo số liệu tiêm chủng (BM 04) đến trạm y tế xa
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<VxcbBM04BO> GetSoLieuBaoCaoVxcbBM04QuanLy(GetVxcbBM04InputViewBO SearchParam)
        {
            try
            {
                // Collects the named bind values; each area branch below adds only the one filter
                // parameter its own query text uses.
                DynamicParameters spParams = new DynamicParameters();
                // _select and _groupBy are pasted into the SQL text, so they are set only from the
                // fixed strings below, while all search values travel as bind parameters.
                string _select = "";
                string _groupBy = "";
                // The most specific positive id wins and the rest are ignored; e.g. XaId 0,
                // HuyenId 12, TinhId 3 takes the district branch, lists every commune of district
                // 12 and groups subjects by xa_dang_ky_id.
                if (SearchParam.XaId > 0)
                {
                    // A single commune is listed, but grouping is still by the subject's
                    // registered commune, so the report has one row.
                    _select = "select xa_id dia_phuong_id, tenxa ten_dia_phuong from xa where xa_id = :p_xa_id";
                    spParams.Add("p_xa_id", SearchParam.XaId);
                    _groupBy = " d.xa_dang_ky_id ";
                }
                else if (SearchParam.HuyenId > 0)
                {
                    _select = "select xa_id dia_phuong_id, tenxa ten_dia_phuong from xa where huyen_id = :p_huyen_id ";
                    spParams.Add("p_huyen_id", SearchParam.HuyenId);
                    _groupBy = "d.xa_dang_ky_id";
                }
                else if (SearchParam.TinhId > 0)
                {
                    // At province level the rows are the province's districts, and subjects are
                    // grouped by their registered district.
                    _select = "select huyen_id dia_phuong_id, tenhuyen ten_dia_phuong from huyen where tinh_id = :p_tinh_id ";
                    spParams.Add("p_tinh_id", SearchParam.TinhId);
                    _groupBy = "d.huyen_dang_ky_id";
                }
                else if (SearchParam.VungMienId > 0)
                {
                    // At region level the rows are the provinces whose vung_mien equals
                    // VungMienId.
                    _select = "select tinh_id dia_phuong_id, tentinh ten_dia_phuong from tinh where vung_mien = :p_vung_mien_id ";
                    spParams.Add("p_vung_mien_id", SearchParam.VungMienId);
                    _groupBy = "d.tinh_dang_ky_id";
                }
                else
                {
                    // With no id given every province is listed and no filter parameter is added.
                    _select = "select tinh_id dia_phuong_id, tentinh ten_dia_phuong from tinh ";
                    _groupBy = "d.tinh_dang_ky_id";
                }

                string sqlCommand = "";
                // cs_temp is the list of areas, so_dt counts tracked active subjects per area from
                // DOI_TUONG_2, and so_lieu counts injections per area. The outer query left-joins
                // both onto cs_temp, so an area with no subjects or injections still appears, with
                // null rather than zero counts. The join key is the subject's registered area
                // column held in _groupBy, not the place of injection, and rows are sorted with
                // the Vietnamese collation.
                sqlCommand = @"WITH cs_temp AS 
                          ("+_select+ @"
                          ),
                so_dt AS
                  (SELECT "+_groupBy+ @" dia_phuong_id,
                    SUM (
                        CASE WHEN EXTRACT(year FROM d.NGAY_SINH) = :p_year1-2 then 1 else 0 end
                        ) TRE_18T_TUOI,
                        SUM (
                        CASE WHEN TRUNC(d.NGAY_SINH) >= TO_DATE('01/01/' ||(:p_year2 - 4), 'dd/MM/yyyy')  
                        AND l.DOI_TUONG_ID is not null then 1 else 0 end
                        ) SO_DOI_TUONG_VNNB3
                 FROM DOI_TUONG_2 d
                  join cs_temp c on "+_groupBy+ @"  = c.dia_phuong_id 
                  left join ( select l.DOI_TUONG_ID from LICH_SU_TIEM_2 l 
                            where l.IS_ACTIVE = 0 and
                            l.vacxin_id = 7 and l.trang_thai_mui_tiem = 2
                            and l.THU_TU_MUI_TIEM IN (1,2)
                            GROUP by l.DOI_TUONG_ID
                            HAVING count(DISTINCT l.THU_TU_MUI_TIEM) = 2) l on  l.doi_tuong_id = d.doi_tuong_2_id
                  WHERE d.is_active  = 0 and  NVL(d.NGUNG_THEO_DOI,0) = 0
                  GROUP BY "+ _groupBy + @"
                  ),                 
                 so_lieu AS
                  (SELECT " + _groupBy + @" dia_phuong_id,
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
                        doi_tuong_2 d
                        join cs_temp c on c.dia_phuong_id = "+ _groupBy + @"
                        JOIN lich_su_tiem_2 l ON l.is_active = 0 AND l.doi_tuong_id = d.doi_tuong_2_id
                        JOIN VACXIN_2 v on v.TCMR = 1 and v.vacxin_id = l.VACXIN_ID
                    WHERE
                        trunc(l.ngay_tiem) BETWEEN TO_DATE('01/01/' ||(:p_year3), 'dd/MM/yyyy') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY')
                        and TRUNC(l.ngay_tiem) - TRUNC(d.ngay_sinh) < 365 * 2
                        AND   d.is_active = 0
                        AND   nvl(d.ngung_theo_doi,0) = 0
                    GROUP BY " + _groupBy + @" )
                            SELECT cs.TEN_DIA_PHUONG, d.TRE_18T_TUOI, d.SO_DOI_TUONG_VNNB3 , t.*
                            FROM cs_temp cs  
                            left join so_dt d on d.dia_phuong_id = cs.dia_phuong_id
                            left join so_lieu t on t.dia_phuong_id = cs.dia_phuong_id
                            order by NLSSORT(cs.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')
                          ";
                // TRE_18T_TUOI counts subjects born in Year minus 2; e.g. Year 2023 counts births
                // in 2021.
                spParams.Add("p_year1", SearchParam.Year);
                // SO_DOI_TUONG_VNNB3 counts subjects born on or after 1 January of Year minus 4
                // (2019 for 2023) who have both dose 1 and dose 2 of vaccine 7 with status 2. The
                // inner subquery groups by subject, so each subject counts once.
                spParams.Add("p_year2", SearchParam.Year);
                // The five p_tu_ngay parameters carry the same TuNgay, one for each place it
                // appears in the SQL, and it must be a DD/MM/YYYY string or TO_DATE fails. A new
                // date condition in the text needs its own name and a matching Add.
                spParams.Add("p_tu_ngay1", SearchParam.TuNgay);
                spParams.Add("p_tu_ngay2", SearchParam.TuNgay);
                spParams.Add("p_tu_ngay3", SearchParam.TuNgay);
                spParams.Add("p_tu_ngay4", SearchParam.TuNgay);
                spParams.Add("p_tu_ngay5", SearchParam.TuNgay);
                // p_year3 and p_den_ngay bound every count to the window from 1 January of Year to
                // ToiNgay inclusive. The _CONG_DON columns count over that whole window, the
                // others only from TuNgay, so a TuNgay before 1 January of Year gives the same
                // figures in both.
                spParams.Add("p_year3", SearchParam.Year);
                spParams.Add("p_den_ngay", SearchParam.ToiNgay);

                // All rows are read before ToList, and the column aliases of the final SELECT,
                // including the so_lieu columns brought in by t.*, are what the caller receives as
                // VxcbBM04BO.
                return Query<VxcbBM04BO>(sqlCommand, spParams, buffered: true, commandType: CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // Any failure, including a bad date string or an SQL error, is passed on to the
                // caller, so an error stays distinct from a report with no rows.
                throw;
            }
        }

        /// <summary>
        /// Hàm lấy số liệu bảng báo cáo số liệu tiêm chủng (BM 04) đến trạm cơ sở tiêm chủng
        /// </summary>
        /// <param name="SearchParam"></param>
        /// <returns></returns>
        public List<VxcbBM04BO> GetSoLieuBaoCaoVxcbBM04TiemDuocCapHuyenXa(GetVxcbBM04InputViewBO SearchParam)
        {
            try
            {
                DynamicParameters spParams = new DynamicParameters();
                string _select = "";
                // Here XaId and HuyenId only choose the level; the facility id bound is always
                // CoSoId, and it names either the facility itself or the parent of the facilities
                // listed.
                if (SearchParam.XaId > 0)
                {
                    // At commune level the one facility CoSoId is listed, only if it is active and
                    // its PHANLOAI is in the requested list.
                    _select = "select coso_id , tencoso ten_dia_phuong, PHANLOAI from cosotiemchung where coso_id = :p_co_so_id  and is_active = 0  and phanloai in :p_phan_loai  ";
                }
                else if (SearchParam.HuyenId > 0)
                {
                    // At district level the active facilities whose parent is CoSoId are listed,
                    // with the same PHANLOAI filter.
                    _select = "select coso_id , tencoso ten_dia_phuong, PHANLOAI from cosotiemchung where coso_id_cha = :p_co_so_id  and is_active = 0  and phanloai in :p_phan_loai  ";
                }
                string sqlCommand = "";
                // Injections are matched by the facility recorded on the injection (CO_SO_ID)
                // rather than by where the subject is registered. The age, window and TCMR filters
                // are the same as in the area report. TRE_18T_TUOI and SO_DOI_TUONG_VNNB3 are
                // returned as constant 0 so these rows have the same columns as the area report,
                // and facilities are ordered by PHANLOAI before name.
                sqlCommand = @"WITH cs_temp AS 
                          (" + _select + @"
                          ),
                 so_lieu AS
                  (
                  SELECT l.co_so_id, 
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
                        cs_temp cs 
                        JOIN lich_su_tiem_2 l ON l.is_active = 0 AND cs.COSO_ID = l.CO_SO_ID
                        JOIN doi_tuong_2 d on l.doi_tuong_id = d.doi_tuong_2_id
                        JOIN VACXIN_2 v on v.TCMR = 1 and v.vacxin_id = l.VACXIN_ID
                    WHERE
                        trunc(l.ngay_tiem) BETWEEN TO_DATE('01/01/' ||(:p_year3), 'dd/MM/yyyy') AND TO_DATE(:p_den_ngay,'DD/MM/YYYY')
                        and TRUNC(l.ngay_tiem) - TRUNC(d.ngay_sinh) < 365 * 2
                        AND   d.is_active = 0
                        AND   nvl(d.ngung_theo_doi,0) = 0
                    GROUP BY l.co_so_id
                    )
                            SELECT cs.TEN_DIA_PHUONG, 0 TRE_18T_TUOI, 0 SO_DOI_TUONG_VNNB3 , t.*
                            FROM cs_temp cs
                            left join so_lieu t on t.co_so_id = cs.coso_id
                            order by cs.PHANLOAI, NLSSORT(cs.TEN_DIA_PHUONG, 'NLS_SORT=vietnamese')
                          ";
                // CoSoId is bound whichever level was chosen, since both facility queries use
                // p_co_so_id.
                spParams.Add("p_co_so_id", SearchParam.CoSoId);
                
                // LoaiCoSo must be a non-empty comma-separated list of integers; a blank entry or
                // non-number makes int.Parse throw, and that exception reaches the caller.
                var loaiCoSo = SearchParam.LoaiCoSo.Split(',');
                // The parsed integer array fills the IN list of the facility query; e.g. LoaiCoSo
                // "1,3" keeps facilities with PHANLOAI 1 or 3.
                spParams.Add("p_phan_loai", loaiCoSo.Select(int.Parse).ToArray());
                // Each TuNgay occurrence again has its own name; this query binds no p_year1 or
                // p_year2 because it computes no birth-year counts.
                spParams.Add("p_tu_ngay1", SearchParam.TuNgay);
                spParams.Add("p_tu_ngay2", SearchParam.TuNgay);
                spParams.Add("p_tu_ngay3", SearchParam.TuNgay);
                spParams.Add("p_tu_ngay4", SearchParam.TuNgay);
                spParams.Add("p_tu_ngay5", SearchParam.TuNgay);
                spParams.Add("p_year3", SearchParam.Year);
                spParams.Add("p_den_ngay", SearchParam.ToiNgay);

                // One row comes back per listed facility, with null counts for a facility that has
                // no matching injections.
                return Query<VxcbBM04BO>(sqlCommand, spParams, buffered: true, commandType: CommandType.Text).ToList();
            }
            catch (Exception ex)
            {
                // throw with no argument passes the original exception on with its stack trace.
                throw;
            }
        }
    }
}

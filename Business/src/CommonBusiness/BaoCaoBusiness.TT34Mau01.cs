/*
 * Builds a vaccination-coverage report for a set of facilities from Oracle tables through Dapper.
 * The first method puts together one SQL statement whose data_coso part comes from
 * BuildCSTiemChung, adds filter fragments chosen by LOAI_BAO_CAO and LOAI_TY_LE, and gets one row
 * per facility. It then moves TU_NGAY back to the first of January of the same year and calls the
 * second method. That method runs the same counts without grouping and returns one totals row,
 * which is added to the end of the list. Both methods write any query error to the console and
 * rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Business.Business;
using Dapper;
using DAL;
using Model;
using System.Globalization;
using Business.CommonBusiness.BaoCao;

namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

        /// <summary>
        /// Returns one row per facility from the data_coso subquery, ordered by PHANLOAI and then
        /// coso_id, followed by one totals row from LayDuLieuBaoCao_TT34_Mau01_ConDon_Async. Side
        /// effect: TU_NGAY on the passed SearchParam is left set to the first of January of its
        /// year, so the caller sees the changed value.
        /// </summary>
        public async Task<List<BaoCaoTT34BOMau1>> LayDuLieuBaoCao_TT34_Mau01_Async(BaoCaoSearchBO SearchParam)
        {
            // The facility list and its columns (coso_id, tencoso, ma_cskcb, PHANLOAI) come from
            // this fragment. It is inlined as the data_coso CTE, and every count below is scoped
            // to it.
            string queryStr_CoSoTiemChung = BuildCSTiemChung(SearchParam);
            string tiengayTiem_doituongtiem = "";
            // This fragment is pasted into every CASE in data1, so each vaccine column counts only
            // administered doses (status 2) of the chosen kind. LOAI_BAO_CAO 1 keeps form 1 and
            // children aged at most 36 months on P_TOI_NGAY. Example: with P_TOI_NGAY 31/12/2023,
            // a child born 31/12/2020 gives months_between 36 and is counted, while one born
            // 30/11/2020 gives about 37 and is left out.
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                tiengayTiem_doituongtiem = @" AND lst.trang_thai_mui_tiem   = 2 AND lst.HINH_THUC_TIEM_CHUNG = 1   AND months_between(TO_DATE(:P_TOI_NGAY,'DD/MM/RRRR'),dt.ngay_sinh) <= 36 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                // LOAI_BAO_CAO 2 keeps form 2 doses with no age limit.
                tiengayTiem_doituongtiem = @" AND lst.trang_thai_mui_tiem    = 2 AND lst.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                // Any other value combines both cases: all form 2 doses, plus form 1 doses for
                // children at most 36 months old on P_TOI_NGAY.
                tiengayTiem_doituongtiem = @" AND lst.trang_thai_mui_tiem    = 2 AND ( lst.HINH_THUC_TIEM_CHUNG = 2  or (lst.HINH_THUC_TIEM_CHUNG = 1   AND months_between(TO_DATE(:P_TOI_NGAY,'DD/MM/RRRR'),dt.ngay_sinh) <= 36)) ";
            }
            string doituongquanli_vanglai = "";
            // LOAI_TY_LE 1 keeps only doses given at the child's own facility (dt.co_so_id equal
            // to lst.co_so_id). Any value other than 1 or 2 leaves the fragment empty, so all
            // doses in the date range are counted.
            if (SearchParam.LOAI_TY_LE == 1)
            {
                // The fragment ends in an SQL line comment, so the query text right after it must
                // start on a new line, or the rest of that line would be commented out.
                doituongquanli_vanglai = @" AND dt.co_so_id = lst.co_so_id --Đối tượng quản lý";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                // LOAI_TY_LE 2 keeps only doses given at a facility other than the one the child
                // is registered to.
                doituongquanli_vanglai = @" AND dt.co_so_id != lst.co_so_id --Đối tượng vãng lai";
            }
            // data1 counts vaccinated children per facility within P_TU_NGAY to P_TOI_NGAY, and
            // data2 counts registered children per facility. The final SELECT left-joins both onto
            // data_coso, so facilities with no data still appear, with null counts. COUNT(DISTINCT
            // doi_tuong_id) counts each child once per column even when the left joins to the DPT,
            // antigen and IPV history tables repeat an injection row. For sodt: when run in 2024
            // with YEAR 2024, it counts children born in 2023; with YEAR 2023, it counts children
            // born in 2023.
            string queryStr = @"WITH data_coso AS (" + queryStr_CoSoTiemChung + @"), data1 AS (
                        SELECT
                            data_coso.coso_id id,
                            COUNT(DISTINCT
                                    CASE
                                        WHEN vx.vacxin_id = 2 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id
                                END
                                ) bcg,
                                COUNT(DISTINCT
                                    CASE
                                    WHEN vx.vacxin_id = 1 and lst.vgbss_24h = 0  " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id
                                    END
                                ) vgbtruoc24h,
                                COUNT(DISTINCT
                                    CASE
                                    WHEN vx.dpt_vgb_hib = 1  AND ls_dpt.thu_tu_mui_tiem  = 1 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id
                                    END
                                ) dpt_vgb_hib_1,
                                COUNT(DISTINCT
                                    CASE
                                    WHEN vx.dpt_vgb_hib = 1  AND ls_dpt.thu_tu_mui_tiem  = 2 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id
                                END
                            ) dpt_vgb_hib_2,
                                COUNT(DISTINCT
                                    CASE
                                    WHEN vx.dpt_vgb_hib = 1  AND ls_dpt.thu_tu_mui_tiem  = 3 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id
                                    END
                                ) dpt_vgb_hib_3,
                                COUNT(DISTINCT
                                    CASE
                                    WHEN vx.vacxin_id = 4
                                        " + tiengayTiem_doituongtiem + @" AND lst.thu_tu_mui_tiem = 1 THEN lst.doi_tuong_id END
                                ) opv1,
                                COUNT(DISTINCT
                                    CASE
                                    WHEN vx.vacxin_id = 4
                                         " + tiengayTiem_doituongtiem + @"
                                         AND lst.thu_tu_mui_tiem = 2 THEN lst.doi_tuong_id
                                    END
                            ) opv2,
                                COUNT(DISTINCT
                                    CASE
                                    WHEN vx.vacxin_id = 4
                                         " + tiengayTiem_doituongtiem + @"
                                         AND lst.thu_tu_mui_tiem = 3 THEN lst.doi_tuong_id
                                    END
                                ) opv3,
                                COUNT(DISTINCT
                                    CASE
                                    WHEN  vx.ipv = 1 AND lsipv.thu_tu_mui_tiem = 1 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id END
                                ) ipv,
                                COUNT(DISTINCT
                                    CASE
                                        WHEN lstkn.khang_nguyen_id = 8 AND lstkn.stt = 1  " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id
                                    END
                                ) soi
                            FROM
                                data_coso
                                JOIN lich_su_tiem_2              lst ON lst.co_so_id = data_coso.coso_id
                                JOIN doi_tuong_2                 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                                   AND lst.is_active = 0
                                                   AND lst.trang_thai_mui_tiem = 2
                                                   AND dt.is_active = 0
                                JOIN cosotiemchung               c ON c.coso_id = lst.co_so_id
                                JOIN vacxin_2                    vx ON lst.vacxin_id = vx.vacxin_id
                                                AND vx.tcmr = 1
                                                AND vx.is_active = 0
                                LEFT JOIN lich_su_dpt_vgb_hib         ls_dpt ON ls_dpt.lich_su_tiem_id = lst.lich_su_tiem_id
                                LEFT JOIN lich_su_tiem_khang_nguyen   lstkn ON lst.lich_su_tiem_id = lstkn.lich_su_tiem_id
                                LEFT JOIN LICH_SU_IPV lsipv on lsipv.lich_su_tiem_id = lst.lich_su_tiem_id
                            WHERE
                                lst.ngay_tiem BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy')
                                 " + doituongquanli_vanglai + @"
                            GROUP BY
                                data_coso.coso_id
                        ), data2 AS (
                            SELECT
                                coso_id id,
                                COUNT(DISTINCT
                                    CASE
                                        WHEN nvl(d.ngung_theo_doi, 0) = 0 AND EXTRACT(YEAR FROM SYSDATE) = :p_nam
                                             AND EXTRACT(YEAR FROM d.ngay_sinh) = :p_nam - 1
                                             THEN
                                            d.doi_tuong_2_id
                                        WHEN nvl(d.ngung_theo_doi, 0) = 0 AND EXTRACT(YEAR FROM SYSDATE) != :p_nam
                                             AND EXTRACT(YEAR FROM d.ngay_sinh) = :p_nam
                                              THEN
                                            d.doi_tuong_2_id
                                    END
                                ) sodt,
                                COUNT(
                                    CASE
                                        WHEN d.tre_duoc_bao_ve_uvss = 1
                                             AND trunc(ngay_bvuvss) BETWEEN TO_DATE(:P_TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:P_TOI_NGAY, 'DD/MM/YYYY') 
                                            AND months_between(TO_DATE(:P_TOI_NGAY, 'DD/MM/YYYY'), d.ngay_sinh) <= 36 THEN d.doi_tuong_2_id
                                    END
                                ) uvss
                            FROM
                                doi_tuong_2   d
                                JOIN data_coso     c ON c.coso_id = d.co_so_id
                            WHERE
                                d.is_active = 0
                            GROUP BY
                                c.coso_id
                        ) 

                        SELECT
                            data_coso.tencoso   as TEN_DIA_PHUONG,
                            data2.sodt          as SO_TRE_DUOI_1_TUOI,
                            data1.bcg,
                            data1.vgbtruoc24h   as VGBSS_TRUOC_24,
                            data1.dpt_vgb_hib_1 as DPT1,
                            data1.dpt_vgb_hib_2 as DPT2,
                            data1.dpt_vgb_hib_3 as DPT3,
                            data1.opv1,
                            data1.opv2,
                            data1.opv3,
                            data1.ipv,
                            data1.soi           as SOI,
                            data2.uvss          as SO_TRE_DUOC_BAO_VE_UVSS,
                            data_coso.ma_cskcb as MA_CSKCB
                        FROM
                            data_coso
                            LEFT JOIN data2 ON data2.id = data_coso.coso_id
                            LEFT JOIN data1 ON data1.id = data_coso.coso_id  
                            ORDER BY data_coso.PHANLOAI,data_coso.coso_id"
                            ;
            // P_TU_NGAY and P_TOI_NGAY must be dd/mm/yyyy strings to match the TO_DATE masks, and
            // P_NAM is compared to calendar years. The area ids are not used in the text written
            // here and serve only placeholders the data_coso fragment may contain.
            DynamicParameters p = new DynamicParameters();
            p.Add("P_XA_ID", SearchParam.XA_ID);
            p.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            p.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            p.Add("P_NAM", SearchParam.YEAR);
            p.Add("P_TINH_ID", SearchParam.TINH_ID);
            p.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            p.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            List<BaoCaoTT34BOMau1> resultQuery = new List<BaoCaoTT34BOMau1>();
            try
            {
                // Runs the per-facility query with a 360-second timeout and waits on the task's
                // Result before going on.
                resultQuery = QueryAsync<BaoCaoTT34BOMau1>(queryStr, p, commandTimeout: 360, commandType: CommandType.Text).Result.ToList();
                // ParseExact requires TU_NGAY to match dd/MM/yyyy exactly, or a FormatException is
                // thrown and caught below.
                DateTime dateTu = DateTime.ParseExact(SearchParam.TU_NGAY, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // In the custom format, "01" is copied literally and only yyyy is replaced. So
                // 15/06/2023 becomes 01/01/2023, and the totals row covers the year up to the same
                // end date.
                SearchParam.TU_NGAY = dateTu.ToString("01/01/yyyy");
                // Runs only after the per-facility rows have been read, because it uses the
                // changed TU_NGAY.
                var resultConDon = await LayDuLieuBaoCao_TT34_Mau01_ConDon_Async(SearchParam);
                // The totals row goes last, with an empty TEN_DIA_PHUONG and no MA_CSKCB. It
                // counts distinct children across all facilities together, so a child vaccinated
                // at two facilities counts once here, and a total can be smaller than the sum of
                // the facility rows.
                resultQuery.Add(resultConDon);
            }
            catch (Exception e)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                // Any exception from either query or from the date parse ends up here, not only a
                // timeout, and is rethrown to the caller.
                throw;
            }
            // Reached only when both queries succeed, so the list always ends with the totals row.
            return resultQuery;
        }
        /// <summary>
        /// Returns the totals across every facility in data_coso as one row, using the same dose
        /// and age filters as the per-facility query. Its date range is whatever TU_NGAY holds when
        /// it is called; from the caller above, that is the first of January.
        /// </summary>
        public async Task<BaoCaoTT34BOMau1> LayDuLieuBaoCao_TT34_Mau01_ConDon_Async(BaoCaoSearchBO SearchParam)
        {
            // The same facility fragment is rebuilt from SearchParam, so the totals cover exactly
            // the facilities listed in the per-facility rows.
            string queryStr_CoSoTiemChung = BuildCSTiemChung(SearchParam);
            string tiengayTiem_doituongtiem = "";
            if (SearchParam.LOAI_BAO_CAO == 1)
            {
                // Unlike the per-facility fragments, these do not repeat trang_thai_mui_tiem = 2.
                // The join on doi_tuong_2 already keeps only rows with that status, so the counts
                // use the same doses.
                tiengayTiem_doituongtiem = @" AND lst.HINH_THUC_TIEM_CHUNG = 1 AND months_between(TO_DATE(:P_TOI_NGAY,'DD/MM/RRRR'),dt.ngay_sinh) <= 36 ";
            }
            else if (SearchParam.LOAI_BAO_CAO == 2)
            {
                tiengayTiem_doituongtiem = @" AND lst.HINH_THUC_TIEM_CHUNG = 2 ";
            }
            else
            {
                tiengayTiem_doituongtiem = @" AND ( lst.HINH_THUC_TIEM_CHUNG = 2  or (lst.HINH_THUC_TIEM_CHUNG = 1   AND months_between(TO_DATE(:P_TOI_NGAY,'DD/MM/RRRR'),dt.ngay_sinh) <= 36)) ";
            }
            // Same rule as the per-facility query: 1 keeps doses at the child's own facility, 2
            // keeps doses elsewhere, and any other value adds no filter. The trailing SQL line
            // comment must again be followed by a new line.
            string doituongquanli_vanglai = "";
            if (SearchParam.LOAI_TY_LE == 1)
            {
                doituongquanli_vanglai = @" AND dt.co_so_id = lst.co_so_id --Đối tượng quản lý";
            }
            else if (SearchParam.LOAI_TY_LE == 2)
            {
                doituongquanli_vanglai = @" AND dt.co_so_id != lst.co_so_id --Đối tượng vãng lai";
            }
            // data1 and data2 have no GROUP BY, so each aggregates to exactly one row, even when
            // no rows match, with counts of 0. The FROM data2, data1 cross join therefore also
            // yields one row.
            string queryStr = @"WITH data_coso AS (" + queryStr_CoSoTiemChung + @"), data1 AS (
                        SELECT
                            COUNT(DISTINCT
                                    CASE WHEN vx.vacxin_id = 2 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id END
                                ) bcg,
                                COUNT(DISTINCT
                                    CASE WHEN vx.vacxin_id = 1 and lst.vgbss_24h = 0 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id END
                                ) vgbtruoc24h,
                                COUNT(DISTINCT
                                    CASE WHEN vx.dpt_vgb_hib = 1  AND ls_dpt.thu_tu_mui_tiem  = 1 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id END
                                ) dpt_vgb_hib_1,
                                COUNT(DISTINCT
                                    CASE WHEN vx.dpt_vgb_hib = 1  AND ls_dpt.thu_tu_mui_tiem  = 2 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id END
                            ) dpt_vgb_hib_2,
                                COUNT(DISTINCT
                                    CASE WHEN vx.dpt_vgb_hib = 1  AND ls_dpt.thu_tu_mui_tiem  = 3 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id END
                                ) dpt_vgb_hib_3,
                                COUNT(DISTINCT
                                    CASE WHEN vx.vacxin_id = 4 " + tiengayTiem_doituongtiem + @" AND lst.thu_tu_mui_tiem = 1 THEN lst.doi_tuong_id END
                                ) opv1,
                                COUNT(DISTINCT
                                    CASE WHEN vx.vacxin_id = 4 " + tiengayTiem_doituongtiem + @" AND lst.thu_tu_mui_tiem = 2 THEN lst.doi_tuong_id END
                            ) opv2,
                                COUNT(DISTINCT
                                    CASE WHEN vx.vacxin_id = 4 " + tiengayTiem_doituongtiem + @" AND lst.thu_tu_mui_tiem = 3 THEN lst.doi_tuong_id END
                                ) opv3,
                                COUNT(DISTINCT
                                    CASE WHEN  vx.ipv = 1 AND lsipv.thu_tu_mui_tiem = 1 " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id END
                                ) ipv,
                                COUNT(DISTINCT
                                    CASE WHEN lstkn.khang_nguyen_id = 8  AND lstkn.stt = 1  " + tiengayTiem_doituongtiem + @" THEN lst.doi_tuong_id END
                                ) soi
                            FROM
                                data_coso
                                JOIN lich_su_tiem_2              lst ON lst.co_so_id = data_coso.coso_id
                                JOIN doi_tuong_2                 dt ON dt.doi_tuong_2_id = lst.doi_tuong_id
                                                   AND lst.is_active = 0
                                                   AND lst.trang_thai_mui_tiem = 2
                                                   AND dt.is_active = 0
                                JOIN cosotiemchung               c ON c.coso_id = lst.co_so_id
                                JOIN vacxin_2                    vx ON lst.vacxin_id = vx.vacxin_id
                                                AND vx.tcmr = 1
                                                AND vx.is_active = 0
                                LEFT JOIN lich_su_dpt_vgb_hib         ls_dpt ON ls_dpt.lich_su_tiem_id = lst.lich_su_tiem_id
                                LEFT JOIN lich_su_tiem_khang_nguyen   lstkn ON lst.lich_su_tiem_id = lstkn.lich_su_tiem_id
                                LEFT JOIN LICH_SU_IPV lsipv on lsipv.lich_su_tiem_id = lst.lich_su_tiem_id
                            WHERE
                                lst.ngay_tiem BETWEEN TO_DATE(:P_TU_NGAY, 'dd/mm/yyyy') AND TO_DATE(:P_TOI_NGAY, 'dd/mm/yyyy')
                                 " + doituongquanli_vanglai + @"
                        ), data2 AS (
                            SELECT
                                
                                COUNT(DISTINCT
                                    CASE
                                        WHEN nvl(d.ngung_theo_doi, 0) = 0 AND EXTRACT(YEAR FROM SYSDATE) = :p_nam
                                             AND EXTRACT(YEAR FROM d.ngay_sinh) = :p_nam - 1
                                             THEN
                                            d.doi_tuong_2_id
                                        WHEN nvl(d.ngung_theo_doi, 0) = 0 AND EXTRACT(YEAR FROM SYSDATE) != :p_nam
                                             AND EXTRACT(YEAR FROM d.ngay_sinh) = :p_nam
                                              THEN
                                            d.doi_tuong_2_id
                                    END
                                ) sodt,
                                COUNT(
                                    CASE
                                        WHEN d.tre_duoc_bao_ve_uvss = 1
                                             AND trunc(ngay_bvuvss) BETWEEN TO_DATE(:P_TU_NGAY, 'DD/MM/YYYY') AND TO_DATE(:P_TOI_NGAY, 'DD/MM/YYYY') 
                                            AND months_between(TO_DATE(:P_TOI_NGAY, 'DD/MM/YYYY'), d.ngay_sinh) <= 36 THEN d.doi_tuong_2_id
                                    END
                                ) uvss
                            FROM
                                doi_tuong_2   d
                                JOIN data_coso     c ON c.coso_id = d.co_so_id
                            WHERE
                                d.is_active = 0
                        ) 

                        SELECT
                            ''   as TEN_DIA_PHUONG,
                            data2.sodt          as SO_TRE_DUOI_1_TUOI,
                            data1.bcg,
                            data1.vgbtruoc24h   as VGBSS_TRUOC_24,
                            data1.dpt_vgb_hib_1 as DPT1,
                            data1.dpt_vgb_hib_2 as DPT2,
                            data1.dpt_vgb_hib_3 as DPT3,
                            data1.opv1,
                            data1.opv2,
                            data1.opv3,
                            data1.ipv,
                            data1.soi           as SOI,
                            data2.uvss          as SO_TRE_DUOC_BAO_VE_UVSS
                        FROM
                            data2,data1"
                            ;
            // The same parameter set as the per-facility query. P_TU_NGAY now carries the value
            // passed in, which is the January-first date when called from the method above.
            DynamicParameters p = new DynamicParameters();
            p.Add("P_XA_ID", SearchParam.XA_ID);
            p.Add("P_TU_NGAY", SearchParam.TU_NGAY);
            p.Add("P_TOI_NGAY", SearchParam.TOI_NGAY);
            p.Add("P_NAM", SearchParam.YEAR);
            p.Add("P_TINH_ID", SearchParam.TINH_ID);
            p.Add("P_HUYEN_ID", SearchParam.HUYEN_ID);
            p.Add("P_VUNG_MIEN_ID", SearchParam.VUNG_MIEN_ID);
            // If the query throws, the exception is rethrown below, so the caller never appends a
            // default totals row.
            BaoCaoTT34BOMau1 resultQuery = new BaoCaoTT34BOMau1();
            try
            {
                // The aggregate query always returns one row, so FirstOrDefault takes that row
                // rather than the default. The call runs synchronously, with the same 360-second
                // timeout.
                resultQuery = Query<BaoCaoTT34BOMau1>(queryStr, p, commandTimeout: 360, commandType: CommandType.Text).FirstOrDefault();
            }
            catch (Exception e)
            {
                Console.WriteLine("Got expected SqlException due to command timeout ");
                Console.WriteLine(e);
                throw;
            }
            // The counts come back as zeros, not nulls, when nothing matches, because they are
            // ungrouped aggregates.
            return resultQuery;
        }

    }
}

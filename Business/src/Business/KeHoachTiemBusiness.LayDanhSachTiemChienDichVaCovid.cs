/*
 * Builds and runs two Oracle queries through Dapper that list which tracked subjects could go on a
 * vaccination plan. Each returns one DoiTuongVacxinBO per subject and requested vaccine, carrying
 * the next dose number. Each method builds optional SQL fragments as strings, adds the matching
 * named parameters to one DynamicParameters, and splices the fragments into a fixed query
 * template. A fragment and its parameter must therefore be added or removed together. The first
 * method reads DOI_TUONG_2 for one facility; the second reads DOI_TUONG_2_COVID and caps the
 * result, and each opens its own connection with no shared state.
 */
using Business.CommonBusiness;
using Dapper;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {

        /// <summary>
        /// Returns every eligible subject at cosoId paired with every vaccine in dsVacxinIds.
        /// Subjects with a contraindication record (status 3) for any listed vaccine are dropped.
        /// daTiem and khongTiem work as a pair: the recent-dose filter applies only when exactly
        /// one is true, and when both are true or both false subjects are returned regardless of
        /// recent doses.
        /// </summary>
        public List<DoiTuongVacxinBO> LayDanhSachTreEmTiemChienDich(int cosoId, DateTime ngayBatDauTiem, List<int> dsVacxinIds, int[] thonApIds, string ngaySinhTuNgay, string ngaySinhToiNgay, bool daTiem, bool khongTiem)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();

                var dynamicParameters = new DynamicParameters();
                var queryCondition = "";
                var queryConditionThonAp = "";
                var queryConditionNgaySinh = "";
                var not = "";
                // True exactly when one flag is set. daTiem alone leaves "in", keeping only
                // subjects with a completed (status 2) dose of a listed vaccine in the window.
                // khongTiem alone inserts "not", keeping only subjects without one.
                if ((daTiem && !khongTiem) || (!daTiem && khongTiem != false))
                {
                    if (daTiem && !khongTiem)
                    {
                        not = " ";
                    }
                    if (!daTiem)
                    {
                        if (khongTiem)
                        {
                            not = " not ";
                        }
                    }
                    // The window test is start date minus dose date under 30 days. A dose dated
                    // after the start gives a negative difference and also counts. Example: with
                    // the start on day 31, a dose on day 5 gives 26 and is inside, while a dose on
                    // day 1 gives 30 and is outside.
                    queryCondition += $@"AND  d1.DOI_TUONG_2_ID {not} in ( select l.DOI_TUONG_ID  from LICH_SU_TIEM_2 l -- với ca có tiêm trong vòng 1 tháng bỏ not đi
                        join   d1 on d1.doi_tuong_2_id=l.doi_tuong_id
                        where l.is_active=0 -- bo qua mui tiem bi xoa
                        and l.trang_thai_mui_tiem=2
                        and l.vacxin_id in  :dsVacxinIds
                        and TRUNC ( TO_DATE (:ngayBatDau, 'dd/MM/yyyy')) - TRUNC (l.ngay_tiem) < 30
                        ) ";
                }


                if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    // Dates arrive as strings and Oracle parses them with the dd/mm/yyyy mask, so
                    // callers must send that format.
                    queryConditionNgaySinh += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    dynamicParameters.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }

                if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    // Adding one day and using strict less-than includes the whole end day, even
                    // when ngay_sinh carries a time of day.
                    queryConditionNgaySinh += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    dynamicParameters.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }

                // A null or empty array adds no filter on thon_ap_dang_ky_id.
                if (thonApIds != null && thonApIds.Length > 0)
                {
                    // -1 in the list selects subjects whose thon_ap_dang_ky_id is null. Mixed with
                    // real ids, it becomes null OR IN the remaining ids; -1 alone filters to null
                    // only. The -1 is stripped before binding, so it never reaches the IN list.
                    if (thonApIds.Contains<Int32>(-1))
                    {
                        Int32[] tempThonAp = thonApIds.Where(t => t != -1).ToArray();
                        if (tempThonAp.Length > 0)
                        {
                            queryConditionThonAp = " And ((d.thon_ap_dang_ky_id is null) OR (d.thon_ap_dang_ky_id IN :thonApIds)) ";
                            dynamicParameters.Add("thonApIds", tempThonAp);
                        }
                        else
                        {
                            queryConditionThonAp = @"AND d.thon_ap_dang_ky_id is null ";
                        }
                    }
                    else
                    {
                        queryConditionThonAp = @" AND d.thon_ap_dang_ky_id IN :thonApIds ";
                        dynamicParameters.Add("thonApIds", thonApIds);
                    }
                }



                // ngayBatDau is bound as a dd/MM/yyyy string to match the TO_DATE masks in the
                // SQL. dsVacxinIds is a list that Dapper expands for each "in :dsVacxinIds".
                dynamicParameters.Add("cosoId", cosoId);
                dynamicParameters.Add("ngayBatDau", ngayBatDauTiem.ToString("dd/MM/yyyy"));
                dynamicParameters.Add("dsVacxinIds", dsVacxinIds);
                // The block d1 filters subjects, and dt removes contraindicated ones and applies
                // queryCondition. The comma join with vx then pairs every remaining subject with
                // every listed vaccine. LAN_TIEM is the highest recorded dose order plus one; with
                // no dose the MAX is null, the WHEN test is not true, and ELSE yields 1. For
                // vaccines flagged DPT_VGB_HIB = 1, the maximum comes from lich_su_dpt_vgb_hib
                // across all flagged vaccines. So a recorded dose 2 of one flagged vaccine makes
                // the next dose 3 for any of them.
                var sql = $@"SELECT t.DOI_TUONG_ID,
                        t.VACXIN_ID,
                        t.TEN_VACXIN, 
                        (CASE
                        WHEN LAN_TIEM >=0
                        THEN LAN_TIEM +1
                        ELSE 1
                        END ) LAN_TIEM
                         from (
                        select dt.doi_tuong_2_id as DOI_TUONG_ID, vx.ten_vacxin, vx.vacxin_id ,
                        (CASE
                                                              WHEN vx.DPT_VGB_HIB = 1
                                                              THEN
                                                                     (select MAX(cc.thu_tu_mui_tiem) 
                                                                     from lich_su_dpt_vgb_hib cc 
                                                                     where cc.doi_tuong_id = dt.doi_tuong_2_id AND cc.vacxin_id in (select VACXIN_ID from VACXIN_2 where DPT_VGB_HIB = 1)
                                                                     group by cc.DOI_TUONG_ID)
                                                              ELSE
                                                                     (select MAX( bb.thu_tu_mui_tiem) 
                                                                     from LICH_SU_TIEM_2 bb
                                                                     where bb.is_active = 0 and bb.trang_thai_mui_tiem = 2 
                                                                     and bb.doi_tuong_id = dt.doi_tuong_2_id AND bb.vacxin_id = vx.vacxin_id
                                                                     group by bb.VACXIN_ID, bb.DOI_TUONG_ID)
                                                              END) 
                                                    as LAN_TIEM
                           
                        from (with d1 as (select d.doi_tuong_2_id from DOI_TUONG_2 d
                        where  d.IS_ACTIVE=0 and nvl(d.NGUNG_THEO_DOI,0)=0 
                        and d.CO_SO_ID= :cosoId {queryConditionThonAp}                             
                        {queryConditionNgaySinh}

                         )
                        select d1.* from d1
                        where 
                        --bo qua các cháu trong quá khứ đã tiêm và bị chống chỉ định
                         d1.DOI_TUONG_2_ID not in ( select l.DOI_TUONG_ID  from LICH_SU_TIEM_2 l 
                        join   d1 on d1.doi_tuong_2_id=l.doi_tuong_id
                        where l.is_active=0 -- bo qua mui tiem bi xoa
                        and l.trang_thai_mui_tiem=3
                        and l.vacxin_id in :dsVacxinIds
                        ) 
                        --kiểm tra tiêm trong tháng, nếu không có thì bỏ đoạn này đi
                         {queryCondition}
                        ) dt, ( select v.ten_vacxin, v.vacxin_id, v.dpt_vgb_hib from vacxin_2 v
                        where vacxin_id in :dsVacxinIds ) vx
                          ) t";
                // Dapper's Query buffers rows by default, so the results are already in memory
                // when Close runs; the using block then disposes the connection.
                var cols = conn.Query<DoiTuongVacxinBO>(sql, dynamicParameters);
                conn.Close();
                return cols.ToList();
            }
        }

        /// <summary>
        /// Same shape as the campaign query, but over DOI_TUONG_2_COVID and filtered by
        /// ma_coso_duyet instead of a facility id. It also excludes subjects already on a plan
        /// overlapping the requested period and returns at most 100 rows. There is no
        /// daTiem/khongTiem switch here.
        /// </summary>
        public List<DoiTuongVacxinBO> LayDanhSachDoiTuongTiemCovid(DateTime ngayBatDauTiem, int soNgay, List<int> dsVacxinIds, string maCoSoTiemCovid, string ngaySinhTuNgay, string ngaySinhToiNgay)
        {
            using (IDbConnection conn = GetDbConnection())
            {
                conn.Open();

                var dynamicParameters = new DynamicParameters();
                var queryCondition = "";
                var queryConditionCoSo = "";
                var queryConditionNgaySinh = "";
                var queryConditionTiemLan3 = "";
                // This extra rule is added only when vaccine id 396 is requested. A subject stays
                // if they have no completed dose of a listed vaccine at all. They also stay if
                // they have no completed dose within the last 84 days (7*12) and no completed dose
                // with order 2.
                if (dsVacxinIds.Contains(396))
                {
                    queryConditionTiemLan3 += $@"
                                AND ( ( ( d1.DOI_TUONG_2_ID not in ( select l.DOI_TUONG_ID  from LICH_SU_TIEM_2 l 
                                join  d1 on d1.doi_tuong_2_id=l.doi_tuong_id
                                where l.is_active=0 -- bo qua mui tiem bi xoa
                                and l.trang_thai_mui_tiem=2
                                and l.vacxin_id in  :dsVacxinIds
                                -- and TRUNC (ADD_MONTHS(l.ngay_tiem,3)) >= TRUNC ( TO_DATE (:ngayBatDau, 'dd/MM/yyyy'))
                                and TRUNC ( TO_DATE (:ngayBatDau, 'dd/MM/yyyy')) - TRUNC (l.ngay_tiem) < 7*12
                                ) ) 
                                AND 
                                ( d1.DOI_TUONG_2_ID not in  ( select l.DOI_TUONG_ID  from LICH_SU_TIEM_2 l 
                                join  d1 on d1.doi_tuong_2_id=l.doi_tuong_id
                                where l.is_active=0 -- bo qua mui tiem bi xoa
                                and l.trang_thai_mui_tiem=2
                                and l.thu_tu_mui_tiem = 2
                                and l.vacxin_id in  :dsVacxinIds 
                                ) ) ) 
                                OR
                                ( d1.DOI_TUONG_2_ID not in  ( select l.DOI_TUONG_ID  from LICH_SU_TIEM_2 l 
                                join  d1 on d1.doi_tuong_2_id=l.doi_tuong_id
                                where l.is_active=0 -- bo qua mui tiem bi xoa
                                and l.trang_thai_mui_tiem=2
                                and l.vacxin_id in  :dsVacxinIds
                                ) ) ) ";
                }

                // Drops subjects listed in danh_sach_tre_tiem under an active plan whose days
                // overlap the window from ngayBatDau to ngayBatDau + soNgay - 1. A plan's last day
                // is ngay_bat_dau + so_ngay_tiem - 1. The branches match a plan starting inside
                // the window, a plan ending inside it, and a plan running across the window start;
                // the fourth matches a plan starting on the window's last day. Example: a window
                // starting day 10 with soNgay 5 covers days 10 to 14, and a plan from day 8 with
                // so_ngay_tiem 3 ends day 10 and is excluded. Inside this subquery, d1 aliases
                // DOI_TUONG_2_COVID rather than the d1 block.
                queryCondition += $@"AND ( d1.DOI_TUONG_2_ID not in (select ds.doi_tuong_id from danh_sach_tre_tiem ds
                        join DOI_TUONG_2_COVID d1 on d1.doi_tuong_2_id=ds.doi_tuong_id
                        join ke_hoach_tiem_chi_tiet kct ON ds.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                        join ke_hoach_tiem k ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                        where 
                          (
                            (k.ngay_bat_dau >= to_date( :ngayBatDau, 'dd/mm/yyyy') and k.ngay_bat_dau <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1)
                          OR         
                            (k.ngay_bat_dau + k.so_ngay_tiem - 1 >= to_date( :ngayBatDau, 'dd/mm/yyyy') and k.ngay_bat_dau + k.so_ngay_tiem - 1 <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1)
                          OR         
                            (k.ngay_bat_dau <= to_date( :ngayBatDau, 'dd/mm/yyyy') and k.ngay_bat_dau + k.so_ngay_tiem - 1  >= to_date( :ngayBatDau, 'dd/mm/yyyy') )
                          OR         
                            (k.ngay_bat_dau <= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1 and k.ngay_bat_dau >= to_date( :ngayBatDau, 'dd/mm/yyyy') + :soNgay - 1)
                          )  
                        and k.is_active = 0 and  kct.is_active = 0 and ds.is_active = 0
                        ) ) ";


                // Birth-date bounds follow the same rules as in the campaign query: dd/mm/yyyy
                // strings, with the end day included in full.
                if (!string.IsNullOrEmpty(ngaySinhTuNgay))
                {
                    queryConditionNgaySinh += " AND d.ngay_sinh >= to_date(:ngaySinhTuNgay, 'dd/mm/yyyy') ";
                    dynamicParameters.Add("ngaySinhTuNgay", ngaySinhTuNgay);
                }

                if (!string.IsNullOrEmpty(ngaySinhToiNgay))
                {
                    queryConditionNgaySinh += " AND d.ngay_sinh < (to_date(:ngaySinhToiNgay, 'dd/mm/yyyy') + 1)";
                    dynamicParameters.Add("ngaySinhToiNgay", ngaySinhToiNgay);
                }


                // A null or empty code leaves every facility in.
                if (!string.IsNullOrEmpty(maCoSoTiemCovid))
                {
                    queryConditionCoSo = " AND d.ma_coso_duyet = :maCoSo";
                    dynamicParameters.Add("maCoSo", maCoSoTiemCovid);
                }

                dynamicParameters.Add("ngayBatDau", ngayBatDauTiem.ToString("dd/MM/yyyy"));
                dynamicParameters.Add("dsVacxinIds", dsVacxinIds);
                // soNgay is bound as a number because the SQL adds it to a DATE, where Oracle
                // counts in days.
                dynamicParameters.Add("soNgay", soNgay);
                // The id-396 fragment goes before the overlap exclusion, and both attach to the d1
                // selection with AND. rownum <= 100 applies after the subject-vaccine pairing and
                // there is no ORDER BY. So the cap counts pairs, not subjects, and which rows
                // survive is not fixed.
                var sql = $@"SELECT t.DOI_TUONG_ID,
                        t.VACXIN_ID,
                        t.TEN_VACXIN, 
                        (CASE
                        WHEN LAN_TIEM >=0
                        THEN LAN_TIEM +1
                        ELSE 1
                        END ) LAN_TIEM
                         from (
                        select dt.doi_tuong_2_id as DOI_TUONG_ID, vx.ten_vacxin, vx.vacxin_id ,
                        (CASE
                                                              WHEN vx.DPT_VGB_HIB = 1
                                                              THEN
                                                                     (select MAX(cc.thu_tu_mui_tiem) 
                                                                     from lich_su_dpt_vgb_hib cc 
                                                                     where cc.doi_tuong_id = dt.doi_tuong_2_id AND cc.vacxin_id in (select VACXIN_ID from VACXIN_2 where DPT_VGB_HIB = 1)
                                                                     group by cc.DOI_TUONG_ID)
                                                              ELSE
                                                                     (select MAX( bb.thu_tu_mui_tiem) 
                                                                     from LICH_SU_TIEM_2 bb
                                                                     where bb.is_active = 0 and bb.trang_thai_mui_tiem = 2 
                                                                     and bb.doi_tuong_id = dt.doi_tuong_2_id AND bb.vacxin_id = vx.vacxin_id
                                                                     group by bb.VACXIN_ID, bb.DOI_TUONG_ID)
                                                              END) 
                                                    as LAN_TIEM
                           
                        from (with d1 as (select d.doi_tuong_2_id from DOI_TUONG_2_COVID d
                        where  d.IS_ACTIVE=0 and nvl(d.NGUNG_THEO_DOI,0)=0 
                        -- and d.CO_SO_ID= :cosoId 
                        {queryConditionCoSo}                             
                        {queryConditionNgaySinh}

                         )
                        select d1.* from d1
                        where 
                        --bo qua các cháu trong quá khứ đã tiêm và bị chống chỉ định
                         d1.DOI_TUONG_2_ID not in ( select l.DOI_TUONG_ID  from LICH_SU_TIEM_2 l 
                        join   d1 on d1.doi_tuong_2_id=l.doi_tuong_id
                        where l.is_active=0 -- bo qua mui tiem bi xoa
                        and l.trang_thai_mui_tiem=3
                        and l.vacxin_id in :dsVacxinIds
                        ) 
                        --kiểm tra tiêm trong tháng, nếu không có thì bỏ đoạn này đi
                         {queryConditionTiemLan3}
                         {queryCondition}
                        ) dt, ( select v.ten_vacxin, v.vacxin_id, v.dpt_vgb_hib from vacxin_2 v
                        where vacxin_id in :dsVacxinIds ) vx
                          ) t
                        where rownum <= 100 ";
                // As in the first method, rows are buffered before Close, so the ToList after it
                // works on data already read.
                var cols = conn.Query<DoiTuongVacxinBO>(sql, dynamicParameters);
                conn.Close();
                return cols.ToList();
            }
        }
    }
}

/*
 * Builds vaccination result reports for one KE_HOACH_TIEM by running raw Oracle SQL through the
 * Entity Framework context and mapping each row onto DT_BaoCaoKHT_VacXin. Each of the three
 * methods sets SO_DU_KIEN figures against THUC_TIEM figures from LICH_SU_TIEM_2 rows with
 * TRANG_THAI_MUI_TIEM = 2, split by THOI_GIAN_TIEM 1 (the _SANG columns) and 2 (the _CHIEU
 * columns), and into QUAN_LY and VANG_LAI groups. The first method reads stored totals from detail
 * rows and groups THUC_TIEM by vacxin_id. The other two count listed DOI_TUONG_ID rows per plan
 * day and TEN_VACXIN and get VANG_LAI by subtracting QUAN_LY from the total. The third repeats the
 * second over DOI_TUONG_2_COVID, matching a string code instead of XA_DANG_KY_ID; each call is a
 * single independent read with no shared state.
 */
using DT_BaoCaoKHT_VacXin = global::Business.CommonBusiness.DT_BaoCaoKHT_VacXin;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Transactions;
using Oracle.ManagedDataAccess.Client;
using System.Data.Entity;
using Dapper;
using Model.TCMR;

namespace Business.Business
{
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM> 
    {
        /// <summary>
        /// Returns one row per (THU_TU_NGAY_TIEM, vacxin_id) pair found in the plan's active detail
        /// rows for the given cosoId, with THUC_TIEM figures looked up per vacxin_id. The THUC_TIEM
        /// subquery is grouped by vaccine only and joined on vacxin_id alone, so a vaccine listed
        /// on several days carries the same THUC_TIEM numbers on each of its day rows. The list is
        /// empty when the plan has no active detail rows with active vaccines under that cosoId.
        /// </summary>
        public List<DT_BaoCaoKHT_VacXin> GetDoiTuongVacxinBaoCaoKetQuaTiem(decimal XaId, int cosoId, decimal KE_HOACH_TIEM_ID)
        {
            // Filled below in the exact order the placeholders occur in nativeSql.
            List<OracleParameter> parameter = new List<OracleParameter>();
            // dscantiem sums the stored TONG_SO_TRE columns per day and vaccine, so a detail row
            // with two vaccines adds its totals to both. In thuctiem, DISTINCT collapses repeated
            // join rows so each (vaccine, DOI_TUONG_ID, xa_dang_ky_id, THOI_GIAN_TIEM) combination
            // counts once. QUAN_LY means xa_dang_ky_id equals XaId and VANG_LAI means it differs;
            // a null xa_dang_ky_id fails both comparisons and adds only to the _TONG columns.
            // NVL2(x, x, 0) returns 0 when the left join finds no match. Example: 3 rows with XaId
            // and THOI_GIAN_TIEM 1 plus 2 other rows with 2 give QUAN_LY_SANG 3, VANG_LAI_CHIEU 2,
            // TONG 5.
            string nativeSql = @"select dscantiem.THU_TU_NGAY_TIEM,dscantiem.vacxin_id, vx.TEN_VACXIN
                            , dscantiem.so_du_kien_sang
                            , dscantiem.so_du_kien_chieu
                            , dscantiem.so_du_kien_tong
                            , NVL2(thuctiem.Thuc_tiem_quan_ly_sang,thuctiem.Thuc_tiem_quan_ly_sang,0) AS Thuc_tiem_quan_ly_sang
                            , NVL2(thuctiem.Thuc_tiem_vang_lai_sang,thuctiem.Thuc_tiem_vang_lai_sang,0)  AS Thuc_tiem_vang_lai_sang
                            , NVL2(thuctiem.Thuc_tiem_tong_sang,thuctiem.Thuc_tiem_tong_sang,0)  AS Thuc_tiem_tong_sang
                            , NVL2(thuctiem.Thuc_tiem_quan_ly_chieu,thuctiem.Thuc_tiem_quan_ly_chieu,0) AS Thuc_tiem_quan_ly_chieu
                            , NVL2(thuctiem.Thuc_tiem_vang_lai_chieu,thuctiem.Thuc_tiem_vang_lai_chieu,0)  AS Thuc_tiem_vang_lai_chieu
                            , NVL2(thuctiem.Thuc_tiem_tong_chieu,thuctiem.Thuc_tiem_tong_chieu,0)  AS Thuc_tiem_tong_chieu
                            , NVL2(thuctiem.Thuc_tiem_quan_ly,thuctiem.Thuc_tiem_quan_ly,0) AS Thuc_tiem_quan_ly
                            , NVL2(thuctiem.Thuc_tiem_vang_lai,thuctiem.Thuc_tiem_vang_lai,0)  AS Thuc_tiem_vang_lai
                            , NVL2(thuctiem.Thuc_tiem_tong,thuctiem.Thuc_tiem_tong,0)  AS Thuc_tiem_tong
                        from
                              (select   khtct.THU_TU_NGAY_TIEM, dsvx.vacxin_id , sum(khtct.TONG_SO_TRE) as so_du_kien_tong  
                              , sum(khtct.TONG_SO_TRE_SANG) as so_du_kien_sang  , sum(khtct.TONG_SO_TRE_CHIEU) as so_du_kien_chieu  
                              from KE_HOACH_TIEM kht
                              join KE_HOACH_TIEM_CHI_TIET khtct on khtct.ke_hoach_Tiem_id = kht.ke_hoach_Tiem_id
                              join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                              join VACXIN_2 vx on vx.vacxin_id = dsvx.VACXIN_ID
                              where kht.is_active = 0
                              and khtct.is_active = 0
                              and dsvx.IS_ACTIVE = 0
                              and kht.CO_SO_ID = :cosoId1     
                              and kht.KE_HOACH_TIEM_ID =:keHoachTiemId1     
                              group by   khtct.THU_TU_NGAY_TIEM,dsvx.vacxin_id      
                              order by khtct.THU_TU_NGAY_TIEM
                              ) dscantiem

                        left join
                        (select dstht.vacxin_id
                            , sum(case when dstht.xa_dang_ky_id = :xaid1 and dstht.THOI_GIAN_TIEM = 1 then 1 else 0 end) as Thuc_tiem_quan_ly_sang
                             , sum(case when dstht.xa_dang_ky_id != :xaid2 and dstht.THOI_GIAN_TIEM = 1 then 1 else 0 end) as Thuc_tiem_vang_lai_sang
                             , sum(case when dstht.THOI_GIAN_TIEM = 1 then 1 else 0 end) as Thuc_tiem_tong_sang
                              , sum(case when dstht.xa_dang_ky_id = :xaid3 and dstht.THOI_GIAN_TIEM = 2 then 1 else 0 end) as Thuc_tiem_quan_ly_chieu
                             , sum(case when dstht.xa_dang_ky_id != :xaid4 and dstht.THOI_GIAN_TIEM = 2 then 1 else 0 end) as Thuc_tiem_vang_lai_chieu
                             ,sum(case when dstht.THOI_GIAN_TIEM = 2 then 1 else 0 end) as Thuc_tiem_tong_chieu
                             , sum(case when dstht.xa_dang_ky_id = :xaid5 then 1 else 0 end) as Thuc_tiem_quan_ly
                             , sum(case when dstht.xa_dang_ky_id != :xaid6 then 1 else 0 end) as Thuc_tiem_vang_lai
                             , count(dstht.doi_tuong_id) as Thuc_tiem_tong
                        from
                            (
                                select distinct lst.vacxin_id
                                       , lst.DOI_TUONG_ID
                                       , dt.CO_SO_ID
                                       , dt.xa_dang_ky_id
                                      , dstt.THOI_GIAN_TIEM
                                from THUC_HIEN_TIEM tht
                                join KE_HOACH_TIEM kht on kht.Ke_hoach_tiem_id = tht.Ke_hoach_tiem_id  
                                join KE_HOACH_TIEM_CHI_TIET khtct on khtct.ke_hoach_Tiem_id = kht.ke_hoach_Tiem_id  and khtct.is_active = 0     
                                join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID and dstt.is_active =0 and dstt.DOI_TUONG_ID = tht.DOI_TUONG_ID
                                join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = tht.DOI_TUONG_ID
                                join LICH_SU_TIEM_2 lst on lst.DOI_TUONG_ID = tht.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID = tht.KE_HOACH_TIEM_ID
                                where tht.is_active = 0
                                and tht.SO_MUI_DA_TIEM > 0
                                and kht.IS_ACTIVE = 0
                                and lst.IS_ACTIVE = 0
                                and lst.TRANG_THAI_MUI_TIEM = 2
                                and kht.CO_SO_ID =:cosoId2        
                                and kht.KE_HOACH_TIEM_ID =:keHoachTiemId2 
        
                            ) dstht
                        group by  dstht.vacxin_id
                        ) thuctiem on thuctiem.vacxin_id = dscantiem.vacxin_id
                        join VACXIN_2 vx on vx.vacxin_id = dscantiem.vacxin_id
                        order by dscantiem.THU_TU_NGAY_TIEM, dscantiem.vacxin_id";
            // Every placeholder occurrence has its own name, and the adds follow their order in
            // the SQL, so values line up whether the provider binds by position or by name; a new
            // placeholder must be added at its matching position.
            parameter.Add(new OracleParameter("cosoId1", cosoId));
            parameter.Add(new OracleParameter("keHoachTiemId1", KE_HOACH_TIEM_ID));
            // The six identical XaId bindings feed the six xa_dang_ky_id comparisons in the
            // thuctiem subquery, one per column.
            parameter.Add(new OracleParameter("xaid1", XaId));
            parameter.Add(new OracleParameter("xaid2", XaId));
            parameter.Add(new OracleParameter("xaid3", XaId));
            parameter.Add(new OracleParameter("xaid4", XaId));
            parameter.Add(new OracleParameter("xaid5", XaId));
            parameter.Add(new OracleParameter("xaid6", XaId));
            // cosoId and KE_HOACH_TIEM_ID are bound again because thuctiem filters the plan on its
            // own, apart from dscantiem.
            parameter.Add(new OracleParameter("cosoId2", cosoId));
            parameter.Add(new OracleParameter("keHoachTiemId2", KE_HOACH_TIEM_ID));
            // SqlQuery maps each result column to the DT_BaoCaoKHT_VacXin property of the same
            // name, so the SQL aliases decide where each value lands; ToList runs the query
            // immediately and loads every row.
            return context.Database.SqlQuery<DT_BaoCaoKHT_VacXin>(nativeSql, parameter.ToArray()).ToList();
        }
        /// <summary>
        /// Returns one row per (THU_TU_NGAY_TIEM, TEN_VACXIN) for the plan, filtered by plan id
        /// alone, with SO_DU_KIEN counts taken from listed DOI_TUONG_ID rows rather than stored
        /// totals. tb3 counts every matching LICH_SU_TIEM_2 row with TRANG_THAI_MUI_TIEM = 2; tb2
        /// counts only those whose DOI_TUONG_2.XA_DANG_KY_ID equals XaId; the VANG_LAI columns are
        /// tb3 minus tb2. Both are left-joined on day and vaccine name, not vaccine id.
        /// </summary>
        public List<DT_BaoCaoKHT_VacXin> GetDoiTuongVacxinBaoCaoKetQuaTiemNew(decimal XaId, decimal KE_HOACH_TIEM_ID)
        {
            List<OracleParameter> parameter = new List<OracleParameter>();
            // tb1 pairs each active listed DOI_TUONG_ID with each active vaccine of its detail
            // row, so 4 listed entries and 2 vaccines add 4 to each vaccine. Counts are join rows,
            // not distinct: two qualifying LICH_SU_TIEM_2 rows for one DOI_TUONG_ID and vaccine
            // add 2 in tb2 and tb3. lst is matched on plan, DOI_TUONG_ID and vaccine but not on
            // day, so an entry listed on two days for the same vaccine counts on both. Example:
            // tb3 count 10 and tb2 count 7 give THUC_TIEM_TONG 10, QUAN_LY 7, VANG_LAI 3. The
            // SO_DU_KIEN_SANG and _CHIEU columns need no NVL because tb1 groups are never empty.
            string nativeSql = @"select tb1.THU_TU_NGAY_TIEM, tb1.TEN_VACXIN TEN_VACXIN,
                            tb1.tre_sang SO_DU_KIEN_SANG ,
                            tb1.tre_chieu SO_DU_KIEN_CHIEU,
                            NVL(tb1.tong_tre_du_kien,0) SO_DU_KIEN_TONG,

                            NVL(tb2.tt_tre_sang_quan_ly,0) THUC_TIEM_QUAN_LY_SANG,
                            NVL(tb3.tt_tre_sang,0)- NVL(tb2.tt_tre_sang_quan_ly,0) THUC_TIEM_VANG_LAI_SANG,
                            NVL(tb3.tt_tre_sang,0) THUC_TIEM_TONG_SANG,

                            NVL(tb2.tt_tre_chieu_quan_ly,0) THUC_TIEM_QUAN_LY_CHIEU,
                            NVL(tb3.tt_tre_chieu,0)- NVL(tb2.tt_tre_chieu_quan_ly,0) THUC_TIEM_VANG_LAI_CHIEU,
                            NVL(tb3.tt_tre_chieu,0) THUC_TIEM_TONG_CHIEU,

                            NVL(tb2.tong_tre_tt_quan_ly,0) THUC_TIEM_QUAN_LY,
                            NVL(tb3.tong_thuc_tiem,0)-NVL(tb2.tong_tre_tt_quan_ly,0) THUC_TIEM_VANG_LAI,
                            NVL(tb3.tong_thuc_tiem,0) THUC_TIEM_TONG
                            from
      
                                  (select khtct.Thu_tu_ngay_tiem Thu_tu_ngay_tiem, vx.TEN_VACXIN,
                                  count (dstt.doi_tuong_id) tong_tre_du_kien,
                                  sum(case when dstt.thoi_gian_tiem=1  then 1 else 0 end) tre_sang,
                                  sum(case when dstt.thoi_gian_tiem=2  then 1 else 0 end) tre_chieu
                                  from KE_HOACH_TIEM kht
                                  join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID=khtct.KE_HOACH_TIEM_ID
                                  join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                  join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID AND dt.IS_ACTIVE = 0
                                  join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                  join VACXIN_2 vx on vx.VACXIN_ID=dsvx.VACXIN_ID
                                  where kht.KE_HOACH_TIEM_ID=:keHoachTiemId1 and khtct.IS_ACTIVE=0 and kht.IS_ACTIVE=0 and dstt.IS_ACTIVE=0 and dsvx.IS_ACTIVE=0
                                  group by khtct.KE_HOACH_TIEM_ID,khtct.Thu_tu_ngay_tiem, vx.TEN_VACXIN )tb1                                           
                            left join
                                (select khtct.Thu_tu_ngay_tiem Thu_tu_ngay_tiem, vx.TEN_VACXIN,
                                count (dstt.doi_tuong_id) tong_tre_tt_quan_ly,
                                sum(case when dstt.thoi_gian_tiem=1  then 1 else 0 end) tt_tre_sang_quan_ly,
                                sum(case when dstt.thoi_gian_tiem=2  then 1 else 0 end) tt_tre_chieu_quan_ly
                                from KE_HOACH_TIEM kht
                                join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID=khtct.KE_HOACH_TIEM_ID
                                join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                join LICH_SU_TIEM_2 lst on lst.DOI_TUONG_ID=dstt.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID=kht.KE_HOACH_TIEM_ID
                                join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID and dsvx.VACXIN_ID=lst.VACXIN_ID
                                join VACXIN_2 vx on vx.VACXIN_ID=dsvx.VACXIN_ID
                                join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID=dstt.DOI_TUONG_ID
                                where kht.KE_HOACH_TIEM_ID=:keHoachTiemId2 and khtct.IS_ACTIVE=0
                                and kht.IS_ACTIVE=0 and dstt.IS_ACTIVE=0 and dsvx.IS_ACTIVE=0 and lst.IS_ACTIVE=0
                                and dt.IS_ACTIVE=0 and  dt.XA_DANG_KY_ID= :xaId and lst.TRANG_THAI_MUI_TIEM=2
                                group by khtct.KE_HOACH_TIEM_ID,khtct.Thu_tu_ngay_tiem, vx.TEN_VACXIN )tb2
                                on tb1.Thu_tu_ngay_tiem=tb2.Thu_tu_ngay_tiem and tb1.TEN_VACXIN=tb2.TEN_VACXIN
                            left join
                                (select  khtct.Thu_tu_ngay_tiem  Thu_tu_ngay_tiem, vx.TEN_VACXIN,
                                count (dstt.doi_tuong_id) tong_thuc_tiem,
                                sum(case when dstt.thoi_gian_tiem=1  then 1 else 0 end) tt_tre_sang,
                                sum(case when dstt.thoi_gian_tiem=2  then 1 else 0 end) tt_tre_chieu
                                from KE_HOACH_TIEM kht
                                join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID=khtct.KE_HOACH_TIEM_ID
                                join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                join LICH_SU_TIEM_2 lst on lst.DOI_TUONG_ID=dstt.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID=kht.KE_HOACH_TIEM_ID
                                join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID and dsvx.VACXIN_ID=lst.VACXIN_ID
                                join VACXIN_2 vx on vx.VACXIN_ID=dsvx.VACXIN_ID
                                join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID=dstt.DOI_TUONG_ID
                                where kht.KE_HOACH_TIEM_ID=:keHoachTiemId3 and khtct.IS_ACTIVE=0
                                and kht.IS_ACTIVE=0 and dstt.IS_ACTIVE=0 and dsvx.IS_ACTIVE=0 and lst.IS_ACTIVE=0
                                and dt.IS_ACTIVE=0 and lst.TRANG_THAI_MUI_TIEM=2
                                group by khtct.KE_HOACH_TIEM_ID,khtct.Thu_tu_ngay_tiem, vx.TEN_VACXIN )tb3
                            on tb1.Thu_tu_ngay_tiem=tb3.Thu_tu_ngay_tiem and tb1.TEN_VACXIN=tb3.TEN_VACXIN
                            order by tb1.Thu_tu_ngay_tiem ";
            // Order is keHoachTiemId1 (tb1), keHoachTiemId2 then xaId (tb2), keHoachTiemId3 (tb3),
            // matching where each placeholder appears in the SQL so binding holds by position or
            // by name.
            parameter.Add(new OracleParameter("keHoachTiemId1", KE_HOACH_TIEM_ID));
            parameter.Add(new OracleParameter("keHoachTiemId2", KE_HOACH_TIEM_ID));
            parameter.Add(new OracleParameter("xaId", XaId));
            parameter.Add(new OracleParameter("keHoachTiemId3", KE_HOACH_TIEM_ID));
            // This query selects no vacxin_id column, so its rows identify the vaccine by
            // TEN_VACXIN only; mapping is by column alias, as in the first method.
            return context.Database.SqlQuery<DT_BaoCaoKHT_VacXin>(nativeSql, parameter.ToArray()).ToList();
        }

        /// <summary>
        /// Same report as GetDoiTuongVacxinBaoCaoKetQuaTiemNew, but it reads DOI_TUONG_2_COVID, and
        /// tb2 keeps rows whose ma_coso_duyet equals the given string instead of comparing
        /// XA_DANG_KY_ID. Filtering by plan id alone, the join keys, and the tb3 minus tb2
        /// derivation of the VANG_LAI columns are the same as in that method.
        /// </summary>
        public List<DT_BaoCaoKHT_VacXin> CovidGetDoiTuongVacxinBaoCaoKetQuaTiemNew(string ma_coso_duyet, decimal KE_HOACH_TIEM_ID)
        {
            List<OracleParameter> parameter = new List<OracleParameter>();
            // DOI_TUONG_2_COVID replaces DOI_TUONG_2 in all three subqueries, so tb1, tb2 and tb3
            // draw from the same table. SQL equality with a null is never true, so a row whose
            // ma_coso_duyet is null never enters tb2; it still counts in tb3 and therefore lands
            // in the VANG_LAI columns.
            string nativeSql = @"select tb1.THU_TU_NGAY_TIEM, tb1.TEN_VACXIN TEN_VACXIN,
                            tb1.tre_sang SO_DU_KIEN_SANG ,
                            tb1.tre_chieu SO_DU_KIEN_CHIEU,
                            NVL(tb1.tong_tre_du_kien,0) SO_DU_KIEN_TONG,

                            NVL(tb2.tt_tre_sang_quan_ly,0) THUC_TIEM_QUAN_LY_SANG,
                            NVL(tb3.tt_tre_sang,0)- NVL(tb2.tt_tre_sang_quan_ly,0) THUC_TIEM_VANG_LAI_SANG,
                            NVL(tb3.tt_tre_sang,0) THUC_TIEM_TONG_SANG,

                            NVL(tb2.tt_tre_chieu_quan_ly,0) THUC_TIEM_QUAN_LY_CHIEU,
                            NVL(tb3.tt_tre_chieu,0)- NVL(tb2.tt_tre_chieu_quan_ly,0) THUC_TIEM_VANG_LAI_CHIEU,
                            NVL(tb3.tt_tre_chieu,0) THUC_TIEM_TONG_CHIEU,

                            NVL(tb2.tong_tre_tt_quan_ly,0) THUC_TIEM_QUAN_LY,
                            NVL(tb3.tong_thuc_tiem,0)-NVL(tb2.tong_tre_tt_quan_ly,0) THUC_TIEM_VANG_LAI,
                            NVL(tb3.tong_thuc_tiem,0) THUC_TIEM_TONG
                            from
      
                                  (select khtct.Thu_tu_ngay_tiem Thu_tu_ngay_tiem, vx.TEN_VACXIN,
                                  count (dstt.doi_tuong_id) tong_tre_du_kien,
                                  sum(case when dstt.thoi_gian_tiem=1  then 1 else 0 end) tre_sang,
                                  sum(case when dstt.thoi_gian_tiem=2  then 1 else 0 end) tre_chieu
                                  from KE_HOACH_TIEM kht
                                  join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID=khtct.KE_HOACH_TIEM_ID
                                  join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                  join DOI_TUONG_2_COVID dt on dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID AND dt.IS_ACTIVE = 0
                                  join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                  join VACXIN_2 vx on vx.VACXIN_ID=dsvx.VACXIN_ID
                                  where kht.KE_HOACH_TIEM_ID=:keHoachTiemId1 and khtct.IS_ACTIVE=0 and kht.IS_ACTIVE=0 and dstt.IS_ACTIVE=0 and dsvx.IS_ACTIVE=0
                                  group by khtct.KE_HOACH_TIEM_ID,khtct.Thu_tu_ngay_tiem, vx.TEN_VACXIN )tb1                                           
                            left join
                                (select khtct.Thu_tu_ngay_tiem Thu_tu_ngay_tiem, vx.TEN_VACXIN,
                                count (dstt.doi_tuong_id) tong_tre_tt_quan_ly,
                                sum(case when dstt.thoi_gian_tiem=1  then 1 else 0 end) tt_tre_sang_quan_ly,
                                sum(case when dstt.thoi_gian_tiem=2  then 1 else 0 end) tt_tre_chieu_quan_ly
                                from KE_HOACH_TIEM kht
                                join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID=khtct.KE_HOACH_TIEM_ID
                                join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                join LICH_SU_TIEM_2 lst on lst.DOI_TUONG_ID=dstt.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID=kht.KE_HOACH_TIEM_ID
                                join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID and dsvx.VACXIN_ID=lst.VACXIN_ID
                                join VACXIN_2 vx on vx.VACXIN_ID=dsvx.VACXIN_ID
                                join DOI_TUONG_2_COVID dt on dt.DOI_TUONG_2_ID=dstt.DOI_TUONG_ID
                                where kht.KE_HOACH_TIEM_ID=:keHoachTiemId2 and khtct.IS_ACTIVE=0
                                and kht.IS_ACTIVE=0 and dstt.IS_ACTIVE=0 and dsvx.IS_ACTIVE=0 and lst.IS_ACTIVE=0
                                and dt.IS_ACTIVE=0 and  dt.ma_coso_duyet= :ma_coso_duyet and lst.TRANG_THAI_MUI_TIEM=2
                                group by khtct.KE_HOACH_TIEM_ID,khtct.Thu_tu_ngay_tiem, vx.TEN_VACXIN )tb2
                                on tb1.Thu_tu_ngay_tiem=tb2.Thu_tu_ngay_tiem and tb1.TEN_VACXIN=tb2.TEN_VACXIN
                            left join
                                (select  khtct.Thu_tu_ngay_tiem  Thu_tu_ngay_tiem, vx.TEN_VACXIN,
                                count (dstt.doi_tuong_id) tong_thuc_tiem,
                                sum(case when dstt.thoi_gian_tiem=1  then 1 else 0 end) tt_tre_sang,
                                sum(case when dstt.thoi_gian_tiem=2  then 1 else 0 end) tt_tre_chieu
                                from KE_HOACH_TIEM kht
                                join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID=khtct.KE_HOACH_TIEM_ID
                                join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                join LICH_SU_TIEM_2 lst on lst.DOI_TUONG_ID=dstt.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID=kht.KE_HOACH_TIEM_ID
                                join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID and dsvx.VACXIN_ID=lst.VACXIN_ID
                                join VACXIN_2 vx on vx.VACXIN_ID=dsvx.VACXIN_ID
                                join DOI_TUONG_2_COVID dt on dt.DOI_TUONG_2_ID=dstt.DOI_TUONG_ID
                                where kht.KE_HOACH_TIEM_ID=:keHoachTiemId3 and khtct.IS_ACTIVE=0
                                and kht.IS_ACTIVE=0 and dstt.IS_ACTIVE=0 and dsvx.IS_ACTIVE=0 and lst.IS_ACTIVE=0
                                and dt.IS_ACTIVE=0 and lst.TRANG_THAI_MUI_TIEM=2
                                group by khtct.KE_HOACH_TIEM_ID,khtct.Thu_tu_ngay_tiem, vx.TEN_VACXIN )tb3
                            on tb1.Thu_tu_ngay_tiem=tb3.Thu_tu_ngay_tiem and tb1.TEN_VACXIN=tb3.TEN_VACXIN
                            order by tb1.Thu_tu_ngay_tiem ";
            // Bound in placeholder order: keHoachTiemId1 (tb1), keHoachTiemId2 and ma_coso_duyet
            // (tb2), keHoachTiemId3 (tb3).
            parameter.Add(new OracleParameter("keHoachTiemId1", KE_HOACH_TIEM_ID));
            parameter.Add(new OracleParameter("keHoachTiemId2", KE_HOACH_TIEM_ID));
            // The string goes in as given and is compared directly to dt.ma_coso_duyet in tb2.
            parameter.Add(new OracleParameter("ma_coso_duyet", ma_coso_duyet));
            parameter.Add(new OracleParameter("keHoachTiemId3", KE_HOACH_TIEM_ID));
            // Runs the query at once and maps each row onto DT_BaoCaoKHT_VacXin by column alias,
            // as in the first method.
            return context.Database.SqlQuery<DT_BaoCaoKHT_VacXin>(nativeSql, parameter.ToArray()).ToList();
        }
    }
}

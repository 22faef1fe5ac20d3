/*
 * Builds the data behind printing a vaccination plan and listing vaccination results, by running
 * raw Oracle SQL through the class's context with Database.SqlQuery and returning the rows as
 * lists. The two summary queries count, per vaccine, the subjects scheduled in a facility's plans
 * whose start date falls in a day range and the subjects actually vaccinated in that range, split
 * by whether the subject's registered commune (or, in the Covid variant, approval facility code)
 * matches the caller's. The expected-count queries break a single plan down by day order, time and
 * vaccine. Two staff queries return the names for a role or the number of distinct names for a
 * plan. The result queries summarise each plan of a facility and page the rows in memory.
 */
using Business.CommonBusiness;
using DAL;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// Lớp KeHoachTiemBusiness chứa hàm xử lý nghiệp cho KeHoachTiem
    /// </summary>
    public partial class KeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// Hàm dùng để lấy dữ liệu đối tượng để in kế hoạch tiêm
        /// </summary>
		/// <returns>System.Collections.Generic.List`1[Business.CommonBusiness.DT_InKHT_VacXin]</returns>
        public List<DT_InKHT_VacXin> GetDoiTuongInKeHoachTiem(decimal xaId, int cosoId, decimal KE_HOACH_TIEM_ID, string TuNgay, string DenNgay)
        {
            // The parameter list is filled after the SQL text, in the order the placeholders
            // appear in it; each placeholder occurs once, so a value used twice is added under two
            // names.
            var lstParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            // Two subqueries joined on vacxin_id. dscantiem counts, per vaccine,
            // DANH_SACH_TRE_TIEM rows in the facility's plans whose truncated start date lies
            // between the two day-month-year strings, inclusive. The count is not distinct, so a
            // subject listed under two plan details with the same vaccine counts twice. Only rows
            // with IS_ACTIVE = 0 in each joined table take part. thuctiem counts vaccinated
            // subjects per vaccine from LICH_SU_TIEM_2 rows with TRANG_THAI_MUI_TIEM = 2 whose
            // THUC_HIEN_TIEM has SO_MUI_DA_TIEM > 0.
            string sql = @" select dscantiem.vacxin_id, vx.TEN_VACXIN
                                 , dscantiem.doi_tuong_can_tiem
                                  , NVL2(thuctiem.Thuc_tiem_quan_ly,thuctiem.Thuc_tiem_quan_ly,0) AS Thuc_tiem_quan_ly
                                 , NVL2(thuctiem.Thuc_tiem_vang_lai,thuctiem.Thuc_tiem_vang_lai,0)  AS Thuc_tiem_vang_lai
                                 , NVL2(thuctiem.Thuc_tiem_tong,thuctiem.Thuc_tiem_tong,0)  AS Thuc_tiem_tong
                            from
                                  (select distinct dsvx.vacxin_id
                                       , count(dstt.DOI_TUONG_ID) as doi_tuong_can_tiem    
                                  from KE_HOACH_TIEM kht
                                  join KE_HOACH_TIEM_CHI_TIET khtct on khtct.ke_hoach_Tiem_id = kht.ke_hoach_Tiem_id
                                  join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID and dstt.is_active = 0
                                  join DOI_TUONG_2 dt ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID and dt.IS_ACTIVE = 0
                                  join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                  join VACXIN_2 vx on vx.vacxin_id = dsvx.VACXIN_ID
                                  where kht.is_active = 0
                                  and khtct.is_active = 0
                                  and dsvx.IS_ACTIVE = 0
                                  and kht.CO_SO_ID = :cosoId1    
                                  and trunc(kht.NGAY_BAT_DAU) >= to_date(:tungay1,'dd-MM-yyyy')
                                  and trunc(kht.NGAY_BAT_DAU) <= to_date(:denngay1,'dd-MM-yyyy')
                                  group by dsvx.vacxin_id      
                                  ) dscantiem

                            left join
                            (select dstht.vacxin_id
                                 , sum(case when dstht.xa_dang_ky_id = :xaId1 then 1 else 0 end) as Thuc_tiem_quan_ly
                                 , sum(case when dstht.xa_dang_ky_id !=:xaId2 then 1 else 0 end) as Thuc_tiem_vang_lai
                                 , count(dstht.doi_tuong_id) as Thuc_tiem_tong
                            from
                                (
                                    select distinct lst.vacxin_id
                                           , lst.DOI_TUONG_ID
                                           , dt.CO_SO_ID
                                           , dt.xa_dang_ky_id
                                    from THUC_HIEN_TIEM tht
                                    join KE_HOACH_TIEM kht on kht.Ke_hoach_tiem_id = tht.Ke_hoach_tiem_id
                                    join DOI_TUONG_2 dt on dt.DOI_TUONG_2_ID = tht.DOI_TUONG_ID
                                    join LICH_SU_TIEM_2 lst on lst.DOI_TUONG_ID = tht.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID = tht.KE_HOACH_TIEM_ID
                                    where tht.is_active = 0
                                    and tht.SO_MUI_DA_TIEM > 0
                                    and kht.IS_ACTIVE = 0 and dt.IS_ACTIVE = 0
                                    and lst.IS_ACTIVE = 0
                                    and lst.TRANG_THAI_MUI_TIEM = 2
                                    and kht.CO_SO_ID = :cosoId2        
                                    and trunc(kht.NGAY_BAT_DAU) >= trunc(to_date(:tungay2,'dd-MM-yyyy'))
                                    and trunc(kht.NGAY_BAT_DAU) <= trunc(to_date(:denngay2,'dd-MM-yyyy'))
                                ) dstht
                            group by  dstht.vacxin_id
                            ) thuctiem on thuctiem.vacxin_id = dscantiem.vacxin_id
                            join VACXIN_2 vx on vx.vacxin_id = dscantiem.vacxin_id
                            order by dscantiem.vacxin_id";
            // cosoId1, tungay1 and denngay1 feed the scheduled-count subquery; the same values are
            // added again below as cosoId2, tungay2 and denngay2 for the vaccinated-count
            // subquery.
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("cosoId1", cosoId));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tungay1", TuNgay));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("denngay1", DenNgay));
            // xaId1 selects subjects whose xa_dang_ky_id equals the caller's commune
            // (Thuc_tiem_quan_ly); xaId2 selects those whose commune differs (Thuc_tiem_vang_lai).
            // A subject with a null xa_dang_ky_id matches neither comparison but still counts in
            // Thuc_tiem_tong, so the total can exceed the sum of the two.
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("xaId1", xaId));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("xaId2", xaId));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("cosoId2", cosoId));
            // Both date strings must parse with the 'dd-MM-yyyy' mask, or Oracle raises a
            // conversion error when the query runs.
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tungay2", TuNgay));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("denngay2", DenNgay));
            // The left join keeps every vaccine that has scheduled subjects; NVL2 turns a missing
            // thuctiem row into 0. Example: a vaccine with 5 scheduled and none given returns 5,
            // 0, 0, 0. A vaccine given but never scheduled in the range does not appear. Rows are
            // ordered by vacxin_id.
            var source = this.context.Database.SqlQuery<DT_InKHT_VacXin>(sql, lstParam.ToArray()).ToList();
            return source;
        }
        /// <summary>
        /// Hàm dùng để lấy dữ liệu đối tượng để in kế hoạch tiêm
        /// </summary>
		/// <returns>System.Collections.Generic.List`1[Business.CommonBusiness.DT_InKHT_VacXin]</returns>
        public List<DT_InKHT_VacXin> CovidGetDoiTuongInKeHoachTiem(string maCoSoDuyet, int cosoId, decimal KE_HOACH_TIEM_ID, string TuNgay, string DenNgay)
        {
            // Same flow as GetDoiTuongInKeHoachTiem, but subjects come from DOI_TUONG_2_COVID and
            // the local or visiting split compares ma_coso_duyet with the string maCoSoDuyet
            // instead of a commune id.
            var lstParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            // The distinct inner select keeps one row per vaccine, subject, facility and
            // ma_coso_duyet, so several matching history rows for the same subject and vaccine
            // count once in the sums and in Thuc_tiem_tong.
            string sql = @" select dscantiem.vacxin_id, vx.TEN_VACXIN
                                 , dscantiem.doi_tuong_can_tiem
                                  , NVL2(thuctiem.Thuc_tiem_quan_ly,thuctiem.Thuc_tiem_quan_ly,0) AS Thuc_tiem_quan_ly
                                 , NVL2(thuctiem.Thuc_tiem_vang_lai,thuctiem.Thuc_tiem_vang_lai,0)  AS Thuc_tiem_vang_lai
                                 , NVL2(thuctiem.Thuc_tiem_tong,thuctiem.Thuc_tiem_tong,0)  AS Thuc_tiem_tong
                            from
                                  (select distinct dsvx.vacxin_id
                                       , count(dstt.DOI_TUONG_ID) as doi_tuong_can_tiem    
                                  from KE_HOACH_TIEM kht
                                  join KE_HOACH_TIEM_CHI_TIET khtct on khtct.ke_hoach_Tiem_id = kht.ke_hoach_Tiem_id
                                  join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID and dstt.is_active = 0
                                  join DOI_TUONG_2_COVID dt ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID and dt.IS_ACTIVE = 0
                                  join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                                  join VACXIN_2 vx on vx.vacxin_id = dsvx.VACXIN_ID
                                  where kht.is_active = 0
                                  and khtct.is_active = 0
                                  and dsvx.IS_ACTIVE = 0
                                  and kht.CO_SO_ID = :cosoId1    
                                  and trunc(kht.NGAY_BAT_DAU) >= to_date(:tungay1,'dd-MM-yyyy')
                                  and trunc(kht.NGAY_BAT_DAU) <= to_date(:denngay1,'dd-MM-yyyy')
                                  group by dsvx.vacxin_id      
                                  ) dscantiem

                            left join
                            (select dstht.vacxin_id
                                 , sum(case when dstht.ma_coso_duyet = :maCoSoDuyet1 then 1 else 0 end) as Thuc_tiem_quan_ly
                                 , sum(case when dstht.ma_coso_duyet !=:maCoSoDuyet2 then 1 else 0 end) as Thuc_tiem_vang_lai
                                 , count(dstht.doi_tuong_id) as Thuc_tiem_tong
                            from
                                (
                                    select distinct lst.vacxin_id
                                           , lst.DOI_TUONG_ID
                                           , dt.CO_SO_ID
                                           , dt.ma_coso_duyet
                                    from THUC_HIEN_TIEM tht
                                    join KE_HOACH_TIEM kht on kht.Ke_hoach_tiem_id = tht.Ke_hoach_tiem_id
                                    join DOI_TUONG_2_COVID dt on dt.DOI_TUONG_2_ID = tht.DOI_TUONG_ID
                                    join LICH_SU_TIEM_2 lst on lst.DOI_TUONG_ID = tht.DOI_TUONG_ID and lst.KE_HOACH_TIEM_ID = tht.KE_HOACH_TIEM_ID
                                    where tht.is_active = 0
                                    and tht.SO_MUI_DA_TIEM > 0
                                    and kht.IS_ACTIVE = 0 and dt.IS_ACTIVE = 0
                                    and lst.IS_ACTIVE = 0
                                    and lst.TRANG_THAI_MUI_TIEM = 2
                                    and kht.CO_SO_ID = :cosoId2        
                                    and trunc(kht.NGAY_BAT_DAU) >= trunc(to_date(:tungay2,'dd-MM-yyyy'))
                                    and trunc(kht.NGAY_BAT_DAU) <= trunc(to_date(:denngay2,'dd-MM-yyyy'))
                                ) dstht
                            group by  dstht.vacxin_id
                            ) thuctiem on thuctiem.vacxin_id = dscantiem.vacxin_id
                            join VACXIN_2 vx on vx.vacxin_id = dscantiem.vacxin_id
                            order by dscantiem.vacxin_id";
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("cosoId1", cosoId));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tungay1", TuNgay));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("denngay1", DenNgay));
            // maCoSoDuyet is bound twice because it is used in both the equality and the
            // inequality sum; a subject whose ma_coso_duyet is null falls in neither sum but is
            // still counted in Thuc_tiem_tong.
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("maCoSoDuyet1", maCoSoDuyet));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("maCoSoDuyet2", maCoSoDuyet));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("cosoId2", cosoId));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tungay2", TuNgay));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("denngay2", DenNgay));
            // The result shape matches the non-Covid method, so both lists can feed the same
            // printing code.
            var source = this.context.Database.SqlQuery<DT_InKHT_VacXin>(sql, lstParam.ToArray()).ToList();
            return source;
        }

        /// <summary>
        /// Hàm dùng để lấy dữ liệu đối tượng dự kien tiêm để in kế hoạch tiêm
        /// </summary>  
        public List<DT_DuKien_InKHT_VacXin> GetDoiTuongDuKienInKeHoachTiem(int cosoId, decimal KE_HOACH_TIEM_ID)
        {
            // Counts the subjects expected for one plan, grouped by the detail's THU_TU_NGAY_TIEM,
            // the list row's thoi_gian_tiem and the vaccine, and ordered by day order then time.
            var lstParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            // COUNT is over joined rows, so a subject listed in a detail that carries two vaccines
            // adds 1 to each vaccine's group. Example: 4 subjects in a detail with 2 vaccines give
            // two groups of 4.
            string sql = @" select  distinct khtct.THU_TU_NGAY_TIEM, dstt.thoi_gian_tiem, dsvx.vacxin_id,vx.ten_vacxin
                                   , COUNT(dstt.DOI_TUONG_ID) as doi_tuong_du_kien    
                              from KE_HOACH_TIEM kht
                              join KE_HOACH_TIEM_CHI_TIET khtct on khtct.ke_hoach_Tiem_id = kht.ke_hoach_Tiem_id
                              join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                              join DOI_TUONG_2 dt ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID and dt.IS_ACTIVE = 0
                              join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                              join VACXIN_2 vx on vx.vacxin_id = dsvx.VACXIN_ID
                              where kht.is_active = 0
                              and khtct.is_active = 0
                              and dstt.is_active =0
                              and dsvx.IS_ACTIVE = 0
                              and kht.CO_SO_ID = :cosoId       
                              and kht.KE_HOACH_TIEM_ID =:KeHoachTiemId      
                              group by khtct.THU_TU_NGAY_TIEM,dstt.thoi_gian_tiem, dsvx.vacxin_id,vx.ten_vacxin
                              order by khtct.THU_TU_NGAY_TIEM,dstt.thoi_gian_tiem";
            // Two values are added in the order the two placeholders appear in the SQL, facility
            // id first and plan id second.
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("cosoId1", cosoId));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("KeHoachTiemId", KE_HOACH_TIEM_ID));
            // An unknown plan id, or one not belonging to the facility, yields an empty list
            // rather than an error.
            var source = this.context.Database.SqlQuery<DT_DuKien_InKHT_VacXin>(sql, lstParam.ToArray()).ToList();
            return source;
        }

        /// <summary>
        /// Same grouping and counting as GetDoiTuongDuKienInKeHoachTiem, except subjects are joined
        /// from DOI_TUONG_2_COVID, so only subjects present there with IS_ACTIVE = 0 are counted.
        /// </summary>
        public List<DT_DuKien_InKHT_VacXin> CovidGetDoiTuongDuKienInKeHoachTiem(int cosoId, decimal KE_HOACH_TIEM_ID)
        {
            var lstParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            string sql = @" select  distinct khtct.THU_TU_NGAY_TIEM, dstt.thoi_gian_tiem, dsvx.vacxin_id,vx.ten_vacxin
                                   , COUNT(dstt.DOI_TUONG_ID) as doi_tuong_du_kien    
                              from KE_HOACH_TIEM kht
                              join KE_HOACH_TIEM_CHI_TIET khtct on khtct.ke_hoach_Tiem_id = kht.ke_hoach_Tiem_id
                              join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                              join DOI_TUONG_2_COVID dt ON dt.DOI_TUONG_2_ID = dstt.DOI_TUONG_ID and dt.IS_ACTIVE = 0
                              join DANH_SACH_VACXIN_TIEM dsvx on dsvx.KE_HOACH_TIEM_CHI_TIET_ID = khtct.KE_HOACH_TIEM_CHI_TIET_ID
                              join VACXIN_2 vx on vx.vacxin_id = dsvx.VACXIN_ID
                              where kht.is_active = 0
                              and khtct.is_active = 0
                              and dstt.is_active =0
                              and dsvx.IS_ACTIVE = 0
                              and kht.CO_SO_ID = :cosoId       
                              and kht.KE_HOACH_TIEM_ID =:KeHoachTiemId      
                              group by khtct.THU_TU_NGAY_TIEM,dstt.thoi_gian_tiem, dsvx.vacxin_id,vx.ten_vacxin
                              order by khtct.THU_TU_NGAY_TIEM,dstt.thoi_gian_tiem";
            // Two values are added in the order the two placeholders appear in the SQL, facility
            // id first and plan id second, as in the non-Covid method.
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("cosoId1", cosoId));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("KeHoachTiemId", KE_HOACH_TIEM_ID));
            var source = this.context.Database.SqlQuery<DT_DuKien_InKHT_VacXin>(sql, lstParam.ToArray()).ToList();
            return source;
        }

        /// <summary>
        /// Hàm dùng để lấy danh sách cán bộ thực hiện buổi tiêm
        /// </summary>  
        public List<string> GetDanhSachCanBo_IKHT(decimal KE_HOACH_TIEM_ID, int ThuTuVaiTro)
        {

            // Returns the TEN_CAN_BO of every active THANH_PHAN_BUOI_TIEM row of the plan whose
            // VAI_TRO equals ThuTuVaiTro.
            var lstParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            // The WHERE test on cb.IS_ACTIVE drops rows with no matching CAN_BO, so the left join
            // acts as an inner join. There is no DISTINCT, so a person entered twice for the role
            // appears twice.
            string sql = @" select cb.TEN_CAN_BO  
                            from THANH_PHAN_BUOI_TIEM tpbt
                            left join CAN_BO cb on tpbt.CAN_BO_ID = cb.CAN_BO_ID
                            where tpbt.IS_ACTIVE =0 and cb.IS_ACTIVE =0
                            and tpbt.KE_HOACH_TIEM_ID =:KeHoachTiemId
                            and tpbt.VAI_TRO=:vaitro";
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("KeHoachTiemId", KE_HOACH_TIEM_ID));
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("vaitro", ThuTuVaiTro));
            // SqlQuery<string> maps the single selected column to each list element.
            var source = this.context.Database.SqlQuery<string>(sql, lstParam.ToArray()).ToList();
            return source;
        }

        /// <summary>
        /// Hàm dùng để lấy số nhan luc thực hiện buổi tiêm
        /// </summary>  
        public int GetSoNhanLuc_InKHT(decimal KE_HOACH_TIEM_ID)
        {

            // Counts the staff assigned to the plan in any role.
            var lstParam = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            // DISTINCT on TEN_CAN_BO means one person in two roles counts once. Example: A as role
            // 1 and 2, B as role 1 gives 2. Two different people sharing a name also count once.
            string sql = @"select DISTINCT cb.TEN_CAN_BO 
                    from THANH_PHAN_BUOI_TIEM tpbt
                    left join CAN_BO cb on tpbt.CAN_BO_ID = cb.CAN_BO_ID
                    where tpbt.IS_ACTIVE =0 and cb.IS_ACTIVE =0
                    and tpbt.KE_HOACH_TIEM_ID =:KeHoachTiemId";
            lstParam.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("KeHoachTiemId", KE_HOACH_TIEM_ID));
            var source = this.context.Database.SqlQuery<string>(sql, lstParam.ToArray()).ToList();
            // All distinct names are fetched and counted in memory; the result is 0 when the plan
            // has no active staff rows.
            return source.Count();
        }



        /// <summary>
        /// Hàm dùng để lấy dữ liệu kết quả tiêm
        /// </summary>  
        public List<KetQuaTiemBO> GetKetQuaTiemDichVu(string tungay, string denngay, int coSoID, int pageNumber, int pageSize)
        {
            // Per plan of the facility, TONG_DOI_TUONG adds 1 for each active subject row found by
            // the left join (NVL2 gives 0 when none), and TONG_DA_TIEM adds 1 when the joined
            // THUC_HIEN_TIEM row has so_mui_da_tiem > 0. Example: two subjects, one with
            // so_mui_da_tiem 1 and one with no THUC_HIEN_TIEM row, give 2 and 1. The outer WHERE
            // drops plans with no subjects, and rows come newest start date first.
            var sql = @"SELECT * FROM ( SELECT k.KE_HOACH_TIEM_ID,
                                    k.DONE AS TRANG_THAI,
                                    TRUNC(k.ngay_bat_dau) AS NGAY_TIEM,
                                    SUM(NVL2(dstt.DOI_TUONG_ID,1,0))     AS TONG_DOI_TUONG,
                                    SUM(
                                    CASE
                                    WHEN tht.so_mui_da_tiem > 0
                                    THEN 1
                                    ELSE 0
                                    END) AS TONG_DA_TIEM
                                FROM ke_hoach_tiem k
                                JOIN ke_hoach_tiem_chi_tiet kct
                                ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                LEFT JOIN
                                    (SELECT dstt1.*
                                    FROM danh_sach_tre_tiem dstt1
                                        JOIN doi_tuong_2 d ON d.doi_tuong_2_id = dstt1.doi_tuong_id
                                    WHERE dstt1.is_active                   = 0
                                          AND d.is_active                   = 0
                                    ) dstt ON kct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                                LEFT JOIN
                                    ( SELECT * FROM thuc_hien_tiem WHERE is_active = 0
                                    ) tht
                                ON (dstt.doi_tuong_id     = tht.doi_tuong_id
                                AND tht.ke_hoach_tiem_id  = k.ke_hoach_tiem_id)
                                WHERE k.is_active         = 0
                                AND kct.is_active         = 0
                                AND (:tuNgay1            IS NULL
                                OR trunc(k.ngay_bat_dau) >= TRUNC(to_date(:tuNgay2,'dd/mm/yyyy')))
                                AND (:toiNgay1           IS NULL
                                OR trunc(k.ngay_bat_dau) <= TRUNC(to_date(:toiNgay2,'dd/mm/yyyy')))
                                AND k.co_so_id            = :coso_id 
                                GROUP BY k.KE_HOACH_TIEM_ID, k.DONE,  TRUNC(k.ngay_bat_dau)
                                ORDER BY TRUNC(k.ngay_bat_dau) DESC)
                              WHERE TONG_DOI_TUONG > 0";

            // Each date bound is bound twice: the first copy feeds the IS NULL test, so a null
            // tungay or denngay leaves that side of the range open, and the second copy is parsed
            // with 'dd/mm/yyyy'.
            var param = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();

            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tuNgay1", tungay));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tuNgay2", tungay));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("toiNgay1", denngay)); 
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("toiNgay2", denngay));
            // Only plans of this facility are summarised; no plan id or commune filter applies.
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("coso_id", coSoID));

            // SqlQuery returns an enumerable, not a queryable, so the whole result is read and
            // Skip and Take page it in memory. Example: pageNumber 3 and pageSize 10 skip 20 rows
            // and return rows 21 to 30. A pageNumber of 0 or less skips nothing, and pageSize 0
            // returns an empty list.
            var lst = this.context.Database.SqlQuery<KetQuaTiemBO>(sql, param.ToArray()).Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            return lst;
        }

        /// <summary>
        /// Hàm dùng để lấy dữ liệu kết quả tiêm
        /// </summary>  
        public List<KetQuaTiemBO> GetKetQuaTiemDichVuTrangThai(string tungay, string denngay, int coSoID, int pageNumber, int pageSize)
        {
            // Same counts, filters, ordering and paging as GetKetQuaTiemDichVu, plus a
            // TRANG_THAI_KH text column derived from DONE.
            var sql = @"SELECT * FROM ( SELECT k.KE_HOACH_TIEM_ID,
                                    k.DONE AS TRANG_THAI,
                                    TRUNC(k.ngay_bat_dau) AS NGAY_TIEM,
                                    SUM(NVL2(dstt.DOI_TUONG_ID,1,0))     AS TONG_DOI_TUONG,
                                    SUM(
                                    CASE
                                    WHEN tht.so_mui_da_tiem > 0
                                    THEN 1
                                    ELSE 0
                                    END) AS TONG_DA_TIEM,
                                    DECODE(k.DONE, 1, 'Đã kết thúc', 'Chưa kết thúc') TRANG_THAI_KH
                                FROM ke_hoach_tiem k
                                JOIN ke_hoach_tiem_chi_tiet kct
                                ON k.ke_hoach_tiem_id = kct.ke_hoach_tiem_id
                                LEFT JOIN
                                    (SELECT dstt1.*
                                    FROM danh_sach_tre_tiem dstt1
                                        JOIN doi_tuong_2 d ON d.doi_tuong_2_id = dstt1.doi_tuong_id
                                    WHERE dstt1.is_active                   = 0
                                          AND d.is_active                   = 0
                                    ) dstt ON kct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                                LEFT JOIN
                                    ( SELECT * FROM thuc_hien_tiem WHERE is_active = 0
                                    ) tht
                                ON (dstt.doi_tuong_id     = tht.doi_tuong_id
                                AND tht.ke_hoach_tiem_id  = k.ke_hoach_tiem_id)
                                WHERE k.is_active         = 0
                                AND kct.is_active         = 0
                                AND (:tuNgay1            IS NULL
                                OR trunc(k.ngay_bat_dau) >= TRUNC(to_date(:tuNgay2,'dd/mm/yyyy')))
                                AND (:toiNgay1           IS NULL
                                OR trunc(k.ngay_bat_dau) <= TRUNC(to_date(:toiNgay2,'dd/mm/yyyy')))
                                AND k.co_so_id            = :coso_id 
                                GROUP BY k.KE_HOACH_TIEM_ID, k.DONE,  TRUNC(k.ngay_bat_dau)
                                ORDER BY TRUNC(k.ngay_bat_dau) DESC)
                              WHERE TONG_DOI_TUONG > 0";

            // The date bounds are added twice, as in GetKetQuaTiemDichVu: one copy for the IS NULL
            // test and one for the parsed comparison.
            var param = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();

            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tuNgay1", tungay));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("tuNgay2", tungay));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("toiNgay1", denngay));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("toiNgay2", denngay));
            param.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("coso_id", coSoID));

            // DECODE yields 'Đã kết thúc' only when DONE is 1; any other value, including null,
            // yields 'Chưa kết thúc'. Paging again runs in memory after the full result is read.
            var lst = this.context.Database.SqlQuery<KetQuaTiemBO>(sql, param.ToArray()).Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            return lst;
        }
    }
}

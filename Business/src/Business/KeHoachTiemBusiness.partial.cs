/*
 * Runs raw Oracle SQL and one LINQ query through the shared context, and keeps no state of its
 * own, so the methods can be called in any order. The KiemTra methods count lich_su_tiem_2 rows
 * for one subject on one calendar day. They return true when a same-day clash exists, either for a
 * new dose or for an edit. LuuThongBaoSms and LuuSuKien turn every child listed under a plan's
 * detail rows into tin_nhan_sms or SU_KIEN rows, each with one INSERT ... SELECT. The remaining
 * methods fetch an active plan of type PhatSinh, list child-row ids of a plan, and build a
 * per-vaccine planned-versus-actual report.
 */
using Business.CommonBusiness;
using NPOI.XWPF.UserModel;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
	public  partial class KeHoachTiemBusiness
	{

        /// <summary>
        /// Returns true when the subject already has, on the given day, an active row with
        /// trang_thai_mui_tiem 2 or 3 for a different vaccine that shares khang_nguyen_id through
        /// an active VACXIN_KHANG_NGUYEN link. Rows of the vaccine passed in are excluded by
        /// vacxin_id, so re-saving a dose with its own vaccine does not count as a clash.
        /// </summary>
        public bool KiemTraTrungKhangNguyenKhiSuaMuiTiem(int doiTuongId, int vacxinId, int khangNguyenId, string ngayTiem)
        {
            // TRUNC on both sides compares calendar days only, so any time part in ngay_tiem is
            // ignored. ngayTiem must be day/month/year text, or to_date raises an error when the
            // query runs.
            string sql = @"SELECT COUNT(*)
                                FROM lich_su_tiem_2 lst
                                JOIN VACXIN_KHANG_NGUYEN vxkn on lst.VACXIN_ID = vxkn.VACXIN_ID and vxkn.is_active = 0
                                WHERE vxkn.KHANG_NGUYEN_ID = :khangNguyenId AND vxkn.VACXIN_ID != :vacxinId
                                AND lst.doi_tuong_id = :doiTuongId
                                AND lst.trang_thai_mui_tiem IN (2,3)
                                AND TRUNC(lst.ngay_tiem) = TRUNC(to_date(:ngayTiem, 'dd/mm/yyyy'))
                                AND lst.is_active = 0";
            // Parameters are added in the order their placeholders appear in the SQL, so the
            // result is the same whether the provider binds by name or by position; keep that
            // order when editing any query here.
            List<OracleParameter> paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("khangNguyenId", khangNguyenId));
            paramlist.Add(new OracleParameter("vacxinId", vacxinId));
            paramlist.Add(new OracleParameter("doiTuongId", doiTuongId));
            paramlist.Add(new OracleParameter("ngayTiem", ngayTiem));
            // COUNT(*) always returns exactly one row, so FirstOrDefault yields the count and any
            // match makes the result true.
            return context.Database.SqlQuery<int>(sql, paramlist.ToArray()).FirstOrDefault() >= 1;
        }

        /// <summary>
        /// Edit-time check: true when another active same-day row exists for the new vaccine and
        /// this subject with trang_thai_mui_tiem 2 or 3. The edited row is excluded through
        /// lich_su_tiem_id, so it cannot clash with itself.
        /// </summary>
        public bool KiemTraSuaMuiTiemTrungVacxinTrongNgay(int doiTuongId, int vacxinIdMoi, string ngayTiem, decimal lichSuTiemID)
        {
            string sql = @"select count(*) from lich_su_tiem_2 where vacxin_id = :vacxinId and doi_tuong_id = :doiTuongId and trunc(ngay_tiem) = trunc(to_date(:ngayTiem, 'dd/mm/yyyy')) 
                                and trang_thai_mui_tiem IN (2,3) and is_active = 0
                                and lich_su_tiem_id != :lichSuTiemID ";
            List<OracleParameter> paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("vacxinId", vacxinIdMoi));
            paramlist.Add(new OracleParameter("doiTuongId", doiTuongId));
            paramlist.Add(new OracleParameter("ngayTiem", ngayTiem));
            paramlist.Add(new OracleParameter("lichSuTiemID", lichSuTiemID));
            return context.Database.SqlQuery<int>(sql, paramlist.ToArray()).FirstOrDefault() >= 1;
        }

        /// <summary>
        /// True when the subject already has this vaccine on that day under a different
        /// thu_tu_mui_tiem. Example: with thuTu 2, an existing same-day row numbered 1 gives true,
        /// while one numbered 2 gives false.
        /// </summary>
        public bool KiemTraTiemTrungVacxinKhacThuTuTrongNgay(int doiTuongId, int vacxinId, Int16 thuTu, string ngayTiem)
        {
            string sql = @"select count(*) from lich_su_tiem_2 
                            where vacxin_id = :vacxinId and thu_tu_mui_tiem != :thuTu and doi_tuong_id = :doiTuongId 
                            and trunc(ngay_tiem) = trunc(to_date(:ngayTiem, 'dd/mm/yyyy')) 
                            and trang_thai_mui_tiem IN (2,3)
                            and is_active = 0";
            List<OracleParameter> paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("vacxinId", vacxinId));
            paramlist.Add(new OracleParameter("thuTu", thuTu));
            paramlist.Add(new OracleParameter("doiTuongId", doiTuongId));
            paramlist.Add(new OracleParameter("ngayTiem", ngayTiem));
            return context.Database.SqlQuery<int>(sql, paramlist.ToArray()).FirstOrDefault() >= 1;
        }

        /// <summary>
        /// True when an active same-day row for this vaccine and subject, with trang_thai_mui_tiem
        /// 2 or 3, has the same so_mui_uv as given, whatever its thu_tu_mui_tiem.
        /// </summary>
        public bool KiemTraTiemTrungVacxinUonVanTrongNgay(int doiTuongId, int vacxinId, Int16? soMuiUV, string ngayTiem)
        {
            string sql = @"select count(*) from lich_su_tiem_2 
                            where vacxin_id = :vacxinId and so_mui_uv = :soMuiUV and doi_tuong_id = :doiTuongId 
                            and trunc(ngay_tiem) = trunc(to_date(:ngayTiem, 'dd/mm/yyyy')) 
                            and trang_thai_mui_tiem IN (2,3)
                            and is_active = 0";
            List<OracleParameter> paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("vacxinId", vacxinId));
            paramlist.Add(new OracleParameter("soMuiUV", soMuiUV));
            paramlist.Add(new OracleParameter("doiTuongId", doiTuongId));
            paramlist.Add(new OracleParameter("ngayTiem", ngayTiem));
            return context.Database.SqlQuery<int>(sql, paramlist.ToArray()).FirstOrDefault() >= 1;
        }

        /// <summary>
        /// Unlike the insert-time check above, this ignores so_mui_uv: any other active same-day
        /// row of this vaccine for the subject with trang_thai_mui_tiem 2 or 3 counts. The edited
        /// row itself is excluded by lich_su_tiem_id.
        /// </summary>
        public bool KiemTraSuaTrungVacxinUonVanTrongNgay(int doiTuongId, int vacxinId, string ngayTiem, decimal lichSuTiemId)
        {
            string sql = @"select count(*) from lich_su_tiem_2 
                            where vacxin_id = :vacxinId and lich_su_tiem_id != :lichSuTiemId and doi_tuong_id = :doiTuongId 
                            and trunc(ngay_tiem) = trunc(to_date(:ngayTiem, 'dd/mm/yyyy')) 
                            and trang_thai_mui_tiem IN (2,3)
                            and is_active = 0";
            List<OracleParameter> paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("vacxinId", vacxinId));
            paramlist.Add(new OracleParameter("lichSuTiemId", lichSuTiemId));
            paramlist.Add(new OracleParameter("doiTuongId", doiTuongId));
            paramlist.Add(new OracleParameter("ngayTiem", ngayTiem));
            return context.Database.SqlQuery<int>(sql, paramlist.ToArray()).FirstOrDefault() >= 1;
        }

        /// <summary>
        /// Inserts one tin_nhan_sms row per danh_sach_tre_tiem row joined to a detail of the given
        /// plan and to its doi_tuong_2 subject, whatever their is_active values. Each row gets
        /// TRANG_THAI 0, IS_ACTIVE 0, NGAY_TAO as the current timestamp and NGAY_GUI as today with
        /// no time.
        /// </summary>
        public int LuuThongBaoSms(decimal keHoachTiemId, string tenCoSo, int coSoTaoId, decimal nguoiTaoId)
        {
            // The phone comes from nguoi_cham_soc: 1 gives dien_thoai_me, 2 gives dien_thoai_bo, 3
            // gives dien_thoai_nguoi_bao_ho, and any other value, null included, falls back to
            // so_dien_thoai. The message joins ho_ten, tenCoSo and the detail's khang_nguyen
            // values, comma-separated and ordered by ten_vacxin. If the detail lists no vaccine,
            // listagg gives null and Oracle's || treats it as empty text, so the message ends
            // after the fixed words. The outer select then passes the finished message through
            // FN_CONVERT_TO_VN.
            string sql = @"INSERT
                            INTO tin_nhan_sms
                                (
                                NOI_DUNG,
                                NGUOI_TAO,
                                CO_SO_TAO,
                                NGAY_TAO,
                                TRANG_THAI,
                                IS_ACTIVE,
                                SO_DIEN_THOAI,
                                NOI_DUNG_EN,
                                NGAY_GUI
                                )
                            SELECT tb.NOI_DUNG,
                                tb.NGUOI_TAO,
                                tb.CO_SO_TAO,
                                tb.NGAY_TAO,
                                tb.TRANG_THAI,
                                tb.IS_ACTIVE,
                                tb.SO_DIEN_THOAI,
                                FN_CONVERT_TO_VN(tb.NOI_DUNG) AS NOI_DUNG_EN,
                                tb.NGAY_GUI
                            FROM
                                (SELECT :nguoiTao          AS NGUOI_TAO,
                                :coSoTao                   AS CO_SO_TAO,
                                CAST(sysdate AS TIMESTAMP) AS NGAY_TAO,
                                0                          AS TRANG_THAI,
                                0                          AS IS_ACTIVE,
                                (CASE d.nguoi_cham_soc
                                                WHEN 1
                                                THEN d.dien_thoai_me
                                                WHEN 2
                                                THEN d.dien_thoai_bo
                                                WHEN 3
                                                THEN d.dien_thoai_nguoi_bao_ho 
                                                ELSE d.so_dien_thoai
                                            END) AS SO_DIEN_THOAI,
                                TRUNC(sysdate) AS NGAY_GUI,
                                ('Trân trọng kính mời ông/bà đưa cháu '
                                || d.ho_ten
                                || ' tới '
                                || :tenCoSo
                                || ' để tiêm vắc xin phòng bệnh '
                                ||
                                (SELECT listagg(TO_CHAR(khang_nguyen), ',') within GROUP (
                                ORDER BY ten_vacxin)
                                FROM vacxin_2
                                WHERE vacxin_id IN
                                    (SELECT vacxin_id
                                    FROM danh_sach_vacxin_tiem
                                    WHERE ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                    )
                                )) AS NOI_DUNG
                                FROM danh_sach_tre_tiem dstt
                                JOIN ke_hoach_tiem_chi_tiet kct
                                ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                JOIN doi_tuong_2 d
                                ON dstt.doi_tuong_id       = d.doi_tuong_2_id
                                WHERE kct.ke_hoach_tiem_id = :keHoachTiemId
                                ) tb";
            List<OracleParameter> paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("nguoiTao", nguoiTaoId));
            paramlist.Add(new OracleParameter("coSoTao", coSoTaoId));
            paramlist.Add(new OracleParameter("tenCoSo", tenCoSo));
            paramlist.Add(new OracleParameter("keHoachTiemId", keHoachTiemId));
            // ExecuteSqlCommand returns the number of inserted rows, so 0 means the plan has no
            // listed children.
            return context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }

        /// <summary>
        /// Inserts one SU_KIEN row per child listed under an active detail of the plan whose
        /// doi_tuong_2 row is also active (is_active 0), and returns the inserted row count.
        /// TEN_DOI_TUONG is taken from HO_TEN_EN.
        /// </summary>
        public int LuuSuKien(decimal keHoachTiemId, string tenCoSo, int coSoTaoId, decimal nguoiTaoId)
        {
            // Times are fractions of a day added to the truncated planned date. For thoi_gian_tiem
            // 1 the event runs from 1/3 to 1/2, that is 08:00 to 12:00. For 2 it runs from 81/144
            // to 105/144; each 1/144 is ten minutes, so 810 to 1050 minutes, that is 13:30 to
            // 17:30. Any other value leaves both times null.
            string sql = @"INSERT INTO SU_KIEN
                              (
                                TEN_SU_KIEN,
                                DIA_DIEM,
                                THOI_GIAN_BAT_DAU,
                                THOI_GIAN_KET_THUC,
                                DOI_TUONG_ID,
                                TEN_DOI_TUONG,
                                IS_ACTIVE
                              )
                              (SELECT 'Tiêm chủng vắc xin '
                                  ||
                                  (SELECT listagg(TO_CHAR(ten_vacxin),', ') WITHIN GROUP (
                                  ORDER BY ten_vacxin)
                                  FROM vacxin_2
                                  WHERE vacxin_id IN
                                    (SELECT vacxin_id
                                    FROM danh_sach_vacxin_tiem
                                    WHERE ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                    )
                                  )        AS TEN_SU_KIEN,
                                  :tenCoSo AS DIA_DIEM,
                                  (CASE
                                        WHEN thoi_gian_tiem = 1
                                        THEN trunc(kct.ngay_du_dinh_tiem) + 1/3 -- 8h
                                        WHEN thoi_gian_tiem = 2
                                        THEN trunc(kct.ngay_du_dinh_tiem) +  81/144 -- 13h30
                                    END
                                  )AS THOI_GIAN_BAT_DAU,
                                  (CASE
                                        WHEN thoi_gian_tiem = 1
                                        THEN trunc(kct.ngay_du_dinh_tiem) + 1/2 -- 12h
                                        WHEN thoi_gian_tiem = 2
                                        THEN trunc(kct.ngay_du_dinh_tiem) + 105/144
                                    END
                                  )AS THOI_GIAN_KET_THUC,
                                  dstt.DOI_TUONG_ID,
                                  d.HO_TEN_EN AS TEN_DOI_TUONG,
                                  0           AS IS_ACTIVE
                                FROM danh_sach_tre_tiem dstt
                                JOIN ke_hoach_tiem_chi_tiet kct
                                ON dstt.ke_hoach_tiem_chi_tiet_id = kct.ke_hoach_tiem_chi_tiet_id
                                JOIN doi_tuong_2 d
                                ON dstt.doi_tuong_id       = d.doi_tuong_2_id
                                WHERE kct.ke_hoach_tiem_id = :keHoachTiemId
                                AND kct.is_active          = 0
                                AND d.is_active            = 0
                              )";
            List<OracleParameter> paramlist = new List<OracleParameter>();
            paramlist.Add(new OracleParameter("tenCoSo", tenCoSo));
            paramlist.Add(new OracleParameter("keHoachTiemId", keHoachTiemId));
            return context.Database.ExecuteSqlCommand(sql, paramlist.ToArray());
        }

        /// <summary>
        /// Returns the first active plan whose id is in the list and whose LOAI_KE_HOACH is
        /// PhatSinh, or null when none matches, an empty list included. Contains becomes an IN
        /// filter in the generated SQL. With several matches there is no ordering, so whichever row
        /// the database yields first is returned.
        /// </summary>
        public Model.TCMR.KE_HOACH_TIEM GetKeHoachPhatSinh(List<decimal> listKeHoachTiemID)
        {
            return All.Where(o => listKeHoachTiemID.Contains(o.KE_HOACH_TIEM_ID) && o.LOAI_KE_HOACH == (int)KeHoachTiem_LoaiKeHoach.PhatSinh && o.IS_ACTIVE == (decimal)Core.LockStatusModel.Active).FirstOrDefault();
        }

        /// <summary>
        /// Returns DANH_SACH_TRE_TIEM_ID values for active child rows under active details of the
        /// plan whose TRANG_THAI is not 0. A null TRANG_THAI also fails the != test, so those rows
        /// are left out; an unknown plan gives an empty list.
        /// </summary>
        public List<decimal> GetDanhSachIdTreTiem_ResetKHT(decimal KE_HOACH_TIEM_ID)
        {
            List<OracleParameter> paramlist = new List<OracleParameter>();
            string sql = @"select dstt.DANH_SACH_TRE_TIEM_ID from DANH_SACH_TRE_TIEM dstt
                            JOIN KE_HOACH_TIEM_CHI_TIET khtct on khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                            WHERE dstt.IS_ACTIVE =0 and khtct.IS_ACTIVE =0 and khtct.KE_HOACH_TIEM_ID =:keHoachTiemId and dstt.TRANG_THAI !=0
                            ";
            paramlist.Add(new OracleParameter("keHoachTiemId", KE_HOACH_TIEM_ID));
            return context.Database.SqlQuery<decimal>(sql, paramlist.ToArray()).ToList();
        }
        /// <summary>
        /// Builds the report for one plan at one facility. dscantiem sums TONG_SO_TRE,
        /// TONG_SO_TRE_SANG and TONG_SO_TRE_CHIEU per vaccine over active details and their active
        /// vaccine rows. Results map onto DT_BaoCaoKHT_VacXin_DichVu by column name, ordered by
        /// vacxin_id.
        /// </summary>
        public List<DT_BaoCaoKHT_VacXin_DichVu> GetDoiTuongVacxinBaoCaoKetQuaTiemDichVu(int cosoId, decimal KE_HOACH_TIEM_ID)
        {
            List<OracleParameter> paramlist = new List<OracleParameter>();
            // thuctiem takes distinct vaccine, subject, facility, xa_dang_ky_id and THOI_GIAN_TIEM
            // tuples. They come from active THUC_HIEN_TIEM rows with SO_MUI_DA_TIEM above 0 whose
            // subject is on the plan's child list and has history rows for the plan with
            // TRANG_THAI_MUI_TIEM 2. DISTINCT stops the detail and history joins from counting one
            // child several times. Morning counts THOI_GIAN_TIEM 1 and afternoon counts 2, while
            // the total counts every tuple.
            string sql = @"select dscantiem.vacxin_id, vx.TEN_VACXIN
                            , dscantiem.so_du_kien_sang
                            , dscantiem.so_du_kien_chieu
                            , dscantiem.so_du_kien_tong
                            , NVL2(thuctiem.Thuc_tiem_quan_ly_sang,thuctiem.Thuc_tiem_quan_ly_sang,0) AS Thuc_tiem_quan_ly_sang
                            , NVL2(thuctiem.Thuc_tiem_quan_ly_chieu,thuctiem.Thuc_tiem_quan_ly_chieu,0) AS Thuc_tiem_quan_ly_chieu
                            , NVL2(thuctiem.Thuc_tiem_quan_ly,thuctiem.Thuc_tiem_quan_ly,0) AS Thuc_tiem_quan_ly
                        from
                              (select     dsvx.vacxin_id , sum(khtct.TONG_SO_TRE) as so_du_kien_tong  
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
                              group by   dsvx.vacxin_id      
      
                              ) dscantiem

                        left join
                        (select dstht.vacxin_id
                            , sum(case when   dstht.THOI_GIAN_TIEM = 1 then 1 else 0 end) as Thuc_tiem_quan_ly_sang
                              , sum(case when   dstht.THOI_GIAN_TIEM = 2 then 1 else 0 end) as Thuc_tiem_quan_ly_chieu
                             , count(dstht.doi_tuong_id) as Thuc_tiem_quan_ly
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
                                and kht.CO_SO_ID = :cosoId2        
                                and kht.KE_HOACH_TIEM_ID =:keHoachTiemId2  
        
                            ) dstht
                        group by  dstht.vacxin_id
                        ) thuctiem on thuctiem.vacxin_id = dscantiem.vacxin_id
                        join VACXIN_2 vx on vx.vacxin_id = dscantiem.vacxin_id
                        order by  dscantiem.vacxin_id
                        ";
            // Each subquery has its own pair of placeholders bound to the same values, so every
            // placeholder occurrence gets exactly one parameter, in the order it appears.
            paramlist.Add(new OracleParameter("cosoId1", cosoId));
            paramlist.Add(new OracleParameter("keHoachTiemId1", KE_HOACH_TIEM_ID));
            paramlist.Add(new OracleParameter("cosoId2", cosoId));
            paramlist.Add(new OracleParameter("keHoachTiemId2", KE_HOACH_TIEM_ID));
            // The left join keeps planned vaccines with no recorded dose, and NVL2(x, x, 0) turns
            // their null counts into 0. Example: a vaccine planned for 30 in the morning and 20 in
            // the afternoon with no dose recorded comes out as 30, 20, 50, 0, 0, 0.
            return context.Database.SqlQuery<DT_BaoCaoKHT_VacXin_DichVu>(sql, paramlist.ToArray()).ToList();
        }
    }
}

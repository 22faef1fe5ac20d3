/*
 * Answers questions about DOI_TUONG_2 records, using three kinds of data access.
 * checkDoiTuongChuaTiem looks up the subject and plan through four sibling business objects, and
 * stores them in fields of the class. GetDanhsachTreHoanTiemHoacChuaTiemVacXin runs one Oracle
 * query through context.Database.SqlQuery with positional-style OracleParameter objects. The
 * permission and registration checks go through GetBusiness or Dapper's QueryFirst with
 * DynamicParameters. Add and edit permission depend only on the user's facility; delete permission
 * depends on which facility owns the record.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using DAL;
using Business;
using Model.TCMR;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<DOI_TUONG_2>
    {
        /// <summary>
        /// Returns true as soon as any one of four sources has an active row (IS_ACTIVE == 0) for
        /// both the plan and the subject. It returns false only when all four lookups come back
        /// null; for example, a match in khamSangLoc alone gives true.
        /// </summary>
        public bool checkDoiTuongChuaTiem(int KeHoachTiemId, int DoiTuongID)
        {
            var filter = new
            {
                KeHoachTiemId = KeHoachTiemId,
                DoiTuongID = DoiTuongID,
            };
            bool coTonTai = false;
            // These assignments overwrite the class's fields on every call, so any other member
            // reading them afterwards sees these freshly fetched instances.
            tiepDonBusiness = GetBusiness<TiepDonBusiness>();
            khamSangLocBusiness = GetBusiness<KhamSangLocBusiness>();
            thucHienTiemBusiness = GetBusiness<ThucHienTiemBusiness>();
            theoDoiSauTiemBusiness = GetBusiness<TheoDoiSauTiemBusiness>();

            // Each lookup calls ToList before FirstOrDefault, so every matching row is loaded
            // before the first is kept. Only whether a row exists matters here.
            var tiepDon = tiepDonBusiness.All.Where(o => o.IS_ACTIVE == 0 && o.KE_HOACH_TIEM_ID == filter.KeHoachTiemId
                && o.DOI_TUONG_ID == filter.DoiTuongID).ToList().FirstOrDefault();

            var khamSangLoc = khamSangLocBusiness.All.Where(o => o.IS_ACTIVE == 0 && o.KE_HOACH_TIEM_ID == filter.KeHoachTiemId
                && o.DOI_TUONG_ID == filter.DoiTuongID).ToList().FirstOrDefault();

            var thucHienTiem = thucHienTiemBusiness.All.Where(o => o.IS_ACTIVE == 0 && o.KE_HOACH_TIEM_ID == filter.KeHoachTiemId
                && o.DOI_TUONG_ID == filter.DoiTuongID).ToList().FirstOrDefault();

            var theoDoiSauTiem = theoDoiSauTiemBusiness.All.Where(o => o.IS_ACTIVE == 0 && o.KE_HOACH_TIEM_ID == filter.KeHoachTiemId
                && o.DOI_TUONG_ID == filter.DoiTuongID).ToList().FirstOrDefault();
            // The four results are ORed, so their order has no effect on the outcome.
            if (tiepDon != null || khamSangLoc != null || thucHienTiem != null || theoDoiSauTiem != null)
            {
                coTonTai = true;
            }
            return coTonTai;

        }
        /// <summary>
        /// Lists children on the most recent matching plan who have no active record in any of four
        /// tables for that plan. The plan is the facility's LOAI_KE_HOACH = 1 plan with the latest
        /// ngay_bat_dau among plans having a detail date between dateBegin and dateToday. Both
        /// dates must be strings in dd/MM/yyyy form, because they go straight into to_date. If no
        /// plan qualifies, the scalar subquery yields null, the equality fails, and the list is
        /// empty.
        /// </summary>
        public List<DoiTuongChuaTiemBO> GetDanhsachTreHoanTiemHoacChuaTiemVacXin(int coSoID, string dateBegin, string dateToday)
        {
            var listdoituongchuatiem = new List<DoiTuongChuaTiemBO>();


            string sql = string.Empty;
            // The plan-picking subquery appears five times, and each copy needs its own numbered
            // parameters. It orders distinct plans by ngay_bat_dau descending inside an inline
            // view and then takes ROWNUM = 1. Filtering on ROWNUM outside that view keeps the
            // latest plan rather than an arbitrary one. The caregiver CASE picks ten_me and
            // dien_thoai_me when nguoi_cham_soc is 1, the father's fields when it is 2, and the
            // guardian's fields for any other value, including null. The final date condition
            // keeps only detail rows whose planned day is strictly before today. A child scheduled
            // for today is therefore not listed yet.
            sql = @"select   dt.HO_TEN, 
                                      case dt.nguoi_cham_soc
                                      when 1 then dt.ten_me
                                      when 2 then dt.ten_bo
                                     else dt.ten_nguoi_bao_ho
                                    end as ho_ten_nguoi_cham_soc
                            ,case dt.nguoi_cham_soc
                                      when 1 then dt.dien_thoai_me
                                      when 2 then dt.dien_thoai_bo
                                      else dt.dien_thoai_nguoi_bao_ho
                                    end as dien_thoai_nguoi_cham_soc
                            from KE_HOACH_TIEM kht
                            join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID= khtct.KE_HOACH_TIEM_ID
                            join DANH_SACH_TRE_TIEM dstt on dstt.KE_HOACH_TIEM_CHI_TIET_ID=khtct.KE_HOACH_TIEM_CHI_TIET_ID
                            join DOI_TUONG_2 dt on dstt. DOI_TUONG_ID=dt.DOI_TUONG_2_ID
                            where kht.IS_ACTIVE=0 and khtct.IS_ACTIVE=0 and dt.IS_ACTIVE=0 and dstt.is_active=0
                            and kht.KE_HOACH_TIEM_ID = 
                            (select KE_HOACH_TIEM_ID  from (select distinct kht.KE_HOACH_TIEM_ID, kht.ngay_bat_dau
                            from
                            KE_HOACH_TIEM kht join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID= khtct.KE_HOACH_TIEM_ID
                            where trunc(khtct.NGAY_DU_DINH_TIEM) >=trunc(to_date(:dateBegin1,'dd/MM/yyyy')) and trunc(khtct.NGAY_DU_DINH_TIEM) <=trunc(to_date(:dateToday1,'dd/MM/yyyy'))  
                            and kht.CO_SO_ID=(:cosoid1) and kht.LOAI_KE_HOACH=1 and kht.is_active=0 and khtct.is_active=0 
                            order by kht.ngay_bat_dau desc) where ROWNUM=1 ) 
                            and                            

                            (dstt.DOI_TUONG_ID not in (
                            select td.DOI_TUONG_ID from TIEP_DON td join KE_HOACH_TIEM kht on td.KE_HOACH_TIEM_ID=kht.KE_HOACH_TIEM_ID
                            and td.IS_ACTIVE=0 and kht.is_active=0 and kht.KE_HOACH_TIEM_ID =(select KE_HOACH_TIEM_ID  from (select distinct kht.KE_HOACH_TIEM_ID, kht.ngay_bat_dau
                            from
                            KE_HOACH_TIEM kht join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID= khtct.KE_HOACH_TIEM_ID
                            where trunc(khtct.NGAY_DU_DINH_TIEM) >=trunc(to_date(:dateBegin2,'dd/MM/yyyy')) and trunc(khtct.NGAY_DU_DINH_TIEM) <=trunc(to_date(:dateToday2,'dd/MM/yyyy'))  
                            and kht.CO_SO_ID=(:cosoid2) and kht.LOAI_KE_HOACH=1 and kht.is_active=0 and khtct.is_active=0 
                            order by kht.ngay_bat_dau desc) where ROWNUM=1 ))
                            and                       

                             dstt.DOI_TUONG_ID not in (
                            select td.DOI_TUONG_ID from Kham_sang_loc td join KE_HOACH_TIEM kht on td.KE_HOACH_TIEM_ID=kht.KE_HOACH_TIEM_ID
                            and td.IS_ACTIVE=0 and kht.is_active=0 and kht.KE_HOACH_TIEM_ID =(select KE_HOACH_TIEM_ID  from (select distinct kht.KE_HOACH_TIEM_ID, kht.ngay_bat_dau
                            from
                            KE_HOACH_TIEM kht join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID= khtct.KE_HOACH_TIEM_ID
                            where trunc(khtct.NGAY_DU_DINH_TIEM) >=trunc(to_date(:dateBegin3,'dd/MM/yyyy')) and trunc(khtct.NGAY_DU_DINH_TIEM) <=trunc(to_date(:dateToday3,'dd/MM/yyyy'))  
                            and kht.CO_SO_ID=(:cosoid3) and kht.LOAI_KE_HOACH=1 and kht.is_active=0 and khtct.is_active=0 
                            order by kht.ngay_bat_dau desc) where ROWNUM=1 ))
                            and                     

                            dstt.DOI_TUONG_ID not in (
                            select td.DOI_TUONG_ID from LICH_SU_TIEM_2 td join KE_HOACH_TIEM kht on td.KE_HOACH_TIEM_ID=kht.KE_HOACH_TIEM_ID
                            and td.IS_ACTIVE=0 and kht.is_active=0 and kht.KE_HOACH_TIEM_ID =(select KE_HOACH_TIEM_ID  from (select distinct kht.KE_HOACH_TIEM_ID, kht.ngay_bat_dau
                            from
                            KE_HOACH_TIEM kht join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID= khtct.KE_HOACH_TIEM_ID
                            where trunc(khtct.NGAY_DU_DINH_TIEM) >=trunc(to_date(:dateBegin4,'dd/MM/yyyy')) and trunc(khtct.NGAY_DU_DINH_TIEM) <=trunc(to_date(:dateToday4,'dd/MM/yyyy'))  
                            and kht.CO_SO_ID=(:cosoid4) and kht.LOAI_KE_HOACH=1 and kht.is_active=0 and khtct.is_active=0 
                            order by kht.ngay_bat_dau desc) where ROWNUM=1 ))
                            and
                           
                            dstt.DOI_TUONG_ID not in (
                            select td.DOI_TUONG_ID from THEO_DOI_SAU_TIEM td join KE_HOACH_TIEM kht on td.KE_HOACH_TIEM_ID=kht.KE_HOACH_TIEM_ID
                           and td.IS_ACTIVE=0 and kht.is_active=0 and kht.KE_HOACH_TIEM_ID =(select KE_HOACH_TIEM_ID  from (select distinct kht.KE_HOACH_TIEM_ID, kht.ngay_bat_dau
                            from
                            KE_HOACH_TIEM kht join KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID= khtct.KE_HOACH_TIEM_ID
                            where trunc(khtct.NGAY_DU_DINH_TIEM) >=trunc(to_date(:dateBegin5,'dd/MM/yyyy')) and trunc(khtct.NGAY_DU_DINH_TIEM) <=trunc(to_date(:dateToday5,'dd/MM/yyyy')) 
                            and kht.CO_SO_ID=(:cosoid5) and kht.LOAI_KE_HOACH=1 and kht.is_active=0 and khtct.is_active=0 
                           order by kht.ngay_bat_dau desc) where ROWNUM=1 ))
                            )

                            and trunc(khtct.NGAY_DU_DINH_TIEM) < trunc(sysdate)
                            order by dt.HO_TEN

                            ";

            // Parameters are added in exactly the order their placeholders appear in the SQL:
            // begin, today, then facility for copies 1 through 5. This keeps binding correct
            // whether the provider binds by name or by position. Reordering either the list or the
            // SQL would shift the values into the wrong slots.
            List<OracleParameter> oracleParams = new List<OracleParameter>();
            oracleParams.Add(new OracleParameter("dateBegin1", dateBegin));
            oracleParams.Add(new OracleParameter("dateToday1", dateToday));
            oracleParams.Add(new OracleParameter("cosoid1", coSoID));
            oracleParams.Add(new OracleParameter("dateBegin2", dateBegin));
            oracleParams.Add(new OracleParameter("dateToday2", dateToday));
            oracleParams.Add(new OracleParameter("cosoid2", coSoID));
            oracleParams.Add(new OracleParameter("dateBegin3", dateBegin));
            oracleParams.Add(new OracleParameter("dateToday3", dateToday));
            oracleParams.Add(new OracleParameter("cosoid3", coSoID));
            oracleParams.Add(new OracleParameter("dateBegin4", dateBegin));
            oracleParams.Add(new OracleParameter("dateToday4", dateToday));
            oracleParams.Add(new OracleParameter("cosoid4", coSoID));
            oracleParams.Add(new OracleParameter("dateBegin5", dateBegin));
            oracleParams.Add(new OracleParameter("dateToday5", dateToday));
            oracleParams.Add(new OracleParameter("cosoid5", coSoID));
            // SqlQuery maps result columns to DoiTuongChuaTiemBO properties by column name.
            // Renaming HO_TEN, ho_ten_nguoi_cham_soc or dien_thoai_nguoi_cham_soc in the SQL would
            // leave those properties unset.
            return context.Database.SqlQuery<DoiTuongChuaTiemBO>(sql, oracleParams.ToArray()).ToList().ToList();
        }

        /// <summary>
        /// Adding is allowed for facilities with PHANLOAI 1 or 2, and for PHANLOAI 0 only when
        /// HINHTHUC is 4. For example, PHANLOAI 0 with HINHTHUC 3 gives false.
        /// </summary>
        public bool HasAddPermission(UserInfoBO userInfo)
        {
            COSOTIEMCHUNG cosoTiem = GetBusiness<CosotiemchungBusiness>().GetCoSoByCoSoID(userInfo.CoSoTiemID);
            return (cosoTiem.PHANLOAI == 0 && cosoTiem.HINHTHUC == 4)
                || cosoTiem.PHANLOAI == 1
                || cosoTiem.PHANLOAI == 2;

        }

        /// <summary>
        /// Applies the same facility rule as HasAddPermission, decided from the user's facility
        /// alone. The two expressions must be kept in step when that rule changes.
        /// </summary>
        public bool HasEditPermission(UserInfoBO userInfo, decimal doiTuongId)
        {
            COSOTIEMCHUNG cosoTiem = GetBusiness<CosotiemchungBusiness>().GetCoSoByCoSoID(userInfo.CoSoTiemID);
            return (cosoTiem.PHANLOAI == 0 && cosoTiem.HINHTHUC == 4)
                || cosoTiem.PHANLOAI == 1
                || cosoTiem.PHANLOAI == 2;
        }

        /// <summary>
        /// Deletion is allowed only when the subject row is still active and its co_so_id equals
        /// the user's CoSoTiemID. This means a facility can delete only records it owns, whatever
        /// its PHANLOAI.
        /// </summary>
        public bool HasDeletePermission(UserInfoBO userInfo, decimal doiTuongId)
        {
            string sql = @"SELECT COUNT (*)
                              FROM doi_tuong_2
                             WHERE     doi_tuong_2_id = :doiTuongId
                                   AND (co_so_id = :cosoId)
                                   AND is_active = 0";
            var param = new DynamicParameters();
            param.Add("doiTuongId", doiTuongId);
            param.Add("cosoId", userInfo.CoSoTiemID);
            // COUNT(*) always returns exactly one row, so QueryFirst gets a number: 0 when nothing
            // matches.
            var cnt = QueryFirst<int>(sql, param);
            return cnt > 0;
        }

        /// <summary>
        /// Returns true when the active subject has at least one active registration in either of
        /// two tables. In dich_vu_dang_ky, rows whose KHOA is set to a non-zero value are excluded,
        /// while a null KHOA counts as 0. TCDV_DICH_VU_DANG_KY has no KHOA filter. For example, one
        /// locked row in the first table and none in the second gives a count of 0, so the result
        /// is false.
        /// </summary>
        public bool KiemTraDoiTuongDangKyDichVu(decimal doiTuongId)
        {
            // UNION ALL keeps duplicate ids, which is harmless because only a count above zero
            // matters. The same :doiTuongId name is used in both branches, so one parameter feeds
            // both.
            string sql = @" SELECT COUNT(*) FROM (

                        SELECT d.doi_tuong_2_id
                        FROM doi_tuong_2 d
                        JOIN dich_vu_dang_ky dvdk
                        ON d.doi_tuong_2_id    = dvdk.doi_tuong_id
                        WHERE d.doi_tuong_2_id = :doiTuongId
                        AND d.is_active        = 0
                        AND dvdk.is_active     = 0
                        AND NVL(dvdk.KHOA,0)     = 0

                        UNION ALL

                        SELECT d.doi_tuong_2_id
                        FROM doi_tuong_2 d
                        JOIN TCDV_DICH_VU_DANG_KY dvdk
                        ON d.doi_tuong_2_id    = dvdk.doi_tuong_id
                        WHERE d.doi_tuong_2_id = :doiTuongId
                        AND d.is_active        = 0
                        AND dvdk.is_active     = 0
                        ) ";
            var param = new DynamicParameters();
            param.Add("doiTuongId", doiTuongId);
            var cnt = QueryFirst<int>(sql, param);
            return cnt > 0;
        }
    }
}

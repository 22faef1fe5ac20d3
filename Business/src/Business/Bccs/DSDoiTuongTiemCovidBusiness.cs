/*
 * Reads and writes the rows behind plans whose loai_ke_hoach is 4, using Dapper over an
 * IDbConnection. It lists the subjects on open plans together with each plan's staff, looks up
 * single rows, and inserts or updates reception (TIEP_DON), screening (KHAM_SANG_LOC), list-status
 * (DANH_SACH_TRE_TIEM) and history (LICH_SU_TIEM_2) rows. Each method opens its own connection
 * from the inherited GetDbConnection, runs its statements and closes it, so calls share no state
 * beyond the database. The KiemTra and Get lookups supply ids that the CapNhat updates need, while
 * the Themmoi methods create new rows. Throughout, a row counts as live when is_active is 0, and
 * the inserts write 0 to match.
 */
using Business.CommonBusiness.Bccs;
using Dapper;
using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;


namespace Business.Business.Bccs
{
    /// <summary>
    /// From its base class only GetDbConnection is used, and every member creates and disposes its
    /// own connection.
    /// </summary>
    public class DSDoiTuongTiemCovidBusiness : GenericBussiness<object>
    {
        /// <summary>
        /// Builds the work list in two stages: one query returns a row per subject per plan-detail
        /// entry, then each row gets its plan's staff from a second query on the same open
        /// connection.
        /// </summary>
        public async Task<List<DSDoiTuongTiemCovidBO>> GetDSDoiTuongTiemCovid()
        {
            // All four joined tables must be live (is_active = 0), and the plan must also be
            // unfinished (done = 0) and of type 4. A subject listed under two detail entries of
            // open plans appears twice.
            var sql = @"select kht.ke_hoach_tiem_id , kht.ngay_bat_dau, kht.so_ngay_tiem, kht.dia_diem_tiem, kht.hinh_thuc_tiem_chung,
                            khct.ke_hoach_tiem_chi_tiet_id, dt.doi_tuong_2_id, dt.ma_doi_tuong, dt.ma_dinh_danh, dt.ho_ten, dt.ho_ten_en, dt.ngay_sinh, dt.gioi_tinh,
                            dt.DIA_CHI, dt.THON_AP_ID, dt.XA_ID, dt.HUYEN_ID, dt.TINH_ID, dt.SO_DIEN_THOAI, dt.THE_BHYT, dt.HSSK_ID, dt.MA_DD_YTE, dt.MA_COSO_DUYET                          
                            from doi_tuong_2 dt 
                            join danh_sach_tre_tiem dstt on dstt.doi_tuong_id = dt.doi_tuong_2_id
                            join ke_hoach_tiem_chi_tiet khct on khct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                            join ke_hoach_tiem kht on kht.ke_hoach_tiem_id = khct.ke_hoach_tiem_id                          
                            where
                            dstt.is_active = 0
                            and khct.is_active = 0
                            and kht.is_active = 0
                            and dt.is_active = 0
                            and kht.done = 0
                            and kht.loai_ke_hoach = 4";

            // Staff attached to one plan through thanh_phan_buoi_tiem, keeping only live staff and
            // live links. :ke_hoach_tiem is bound once per row in the loop below.
            string sql2 = @"select cb.can_bo_id, cb.ten_can_bo, tpbt.vai_tro
                            from thanh_phan_buoi_tiem tpbt 
                            join ke_hoach_tiem kht on kht.ke_hoach_tiem_id = tpbt.ke_hoach_tiem_id
                            join can_bo cb on cb.can_bo_id = tpbt.can_bo_id
                            where                          
                            cb.is_active = 0
                            and tpbt.is_active = 0
                            and kht.ke_hoach_tiem_id = :ke_hoach_tiem";

            
            using (IDbConnection connection = GetDbConnection())
            {
                // The connection has to be open before the first query, and the per-row queries in
                // the loop reuse it.
                connection.Open();
                // Dapper buffers by default, so the rows are already materialised when the loop
                // enumerates them.
                var list = await connection.QueryAsync<DSDoiTuongTiemCovidBO>(sql);

                // This issues one staff query per row, so 3 rows cost 4 round trips in total. A
                // plan shared by several rows is queried again for each of them.
                foreach (var item in list.ToList())
                {
                    var parameters = new DynamicParameters();
                    parameters.Add("ke_hoach_tiem", item.KE_HOACH_TIEM_ID);
                    // global:: and the full namespace pin the mapping target to
                    // Business.CommonBusiness.Bccs.CAN_BO, whatever other imported namespace might
                    // also offer a CAN_BO.
                    var items = await connection.QueryAsync<global::Business.CommonBusiness.Bccs.CAN_BO>(sql2, parameters);
                    // The row is a class instance (the assignment compiles inside foreach), so
                    // setting DS_CAN_BO here changes the same object that the returned list holds.
                    item.DS_CAN_BO = items.ToList();
                }
               
                connection.Close();
                // ToList builds a new list over the same objects, and those objects carry the
                // staff lists filled in above.
                return list.ToList();
            }
        }
        

        /// <summary>
        /// Returns the first live plan row for a subject code, or null when none matches. Unlike
        /// the list query, it does not check dt.is_active or kht.done.
        /// </summary>
        public DSDoiTuongTiemCovidBO GetDoiTuongTiemCovid(string maDoiTuong)
        {
            // select * across four tables returns columns with the same name (for example
            // is_active) more than once. Dapper maps them onto the BO by name.
            var sql = @"select *
                            from doi_tuong_2 dt 
                            join danh_sach_tre_tiem dstt on dstt.doi_tuong_id = dt.doi_tuong_2_id
                            join ke_hoach_tiem_chi_tiet khct on khct.ke_hoach_tiem_chi_tiet_id = dstt.ke_hoach_tiem_chi_tiet_id
                            join ke_hoach_tiem kht on kht.ke_hoach_tiem_id = khct.ke_hoach_tiem_id
                            where
                            dstt.is_active = 0
                            and khct.is_active = 0
                            and kht.is_active = 0
                            and kht.loai_ke_hoach = 4
                            and dt.ma_doi_tuong = :maDoiTuong";
            var param = new DynamicParameters();
            param.Add("maDoiTuong", maDoiTuong);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // The arguments are no transaction and buffered results. With no ORDER BY, the row
                // FirstOrDefault picks when several match is not defined.
                var item = connection.Query<DSDoiTuongTiemCovidBO>(sql, param, null, true).FirstOrDefault();
                connection.Close();
                return item;
            }
        }
        /// <summary>
        /// Adds one history row to lich_su_tiem_2 from the given LichSuTiemBO. It does not check
        /// whether a row for the same subject and plan already exists, so a repeat call adds
        /// another row.
        /// </summary>
        public void CapNhatDoiTuongTrongKeHoachTiemCovid(LichSuTiemBO lichSuTiem)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // The status column is written as the literal 2 and is_active as 0, whatever the
                // object holds. GetTrangThaiTiem later reads this status back for the same plan
                // and subject.
                string sqlCapNhat = @"INSERT INTO lich_su_tiem_2(doi_tuong_id, vacxin_id, vi_tri_tiem, tinh_dang_ky_id, 
                                     huyen_dang_ky_id, xa_dang_ky_id, tinh_thuong_tru_id, huyen_thuong_tru_id, xa_thuong_tru_id
                                     ,ngay_tiem, mui_tiem_id, can_bo_tiem, duong_tiem,trang_thai_mui_tiem, xa_id, huyen_id, tinh_id, co_so_id,
                                     lo_vacxin, ke_hoach_tiem_id, is_active, dia_diem_tiem_khac)
                                     VALUES(:doi_tuong_id, :vacxin_id, :vi_tri_tiem, :tinh_dang_ky_id, 
                                     :huyen_dang_ky_id, :xa_dang_ky_id, :tinh_thuong_tru_id, :huyen_thuong_tru_id, :xa_thuong_tru_id
                                     ,:ngay_tiem, :mui_tiem_id, :can_bo_tiem, :duong_tiem, 2, :xa_id, :huyen_id, :tinh_id, :co_so_id,
                                     :lo_vacxin, :ke_hoach_tiem_id, 0, :dia_diem_tiem_khac)";

                // Dapper matches each name added here to the :name placeholder of the same
                // spelling in the SQL.
                var paramUpdate = new DynamicParameters();
                paramUpdate.Add("doi_tuong_id", lichSuTiem.DOI_TUONG_ID);
                paramUpdate.Add("vacxin_id", lichSuTiem.VACXIN_ID);
                paramUpdate.Add("vi_tri_tiem", lichSuTiem.VI_TRI_TIEM);
                paramUpdate.Add("tinh_dang_ky_id", lichSuTiem.TINH_DANG_KY_ID);
                paramUpdate.Add("huyen_dang_ky_id", lichSuTiem.HUYEN_DANG_KY_ID);
                paramUpdate.Add("xa_dang_ky_id", lichSuTiem.XA_DANG_KY_ID);
                paramUpdate.Add("tinh_thuong_tru_id", lichSuTiem.TINH_THUONG_TRU_ID);
                paramUpdate.Add("huyen_thuong_tru_id", lichSuTiem.HUYEN_THUONG_TRU_ID);
                paramUpdate.Add("xa_thuong_tru_id", lichSuTiem.XA_THUONG_TRU_ID);
                paramUpdate.Add("ngay_tiem", lichSuTiem.NGAY_TIEM);
                paramUpdate.Add("mui_tiem_id", lichSuTiem.MUI_TIEM_ID);
                paramUpdate.Add("can_bo_tiem", lichSuTiem.CAN_BO_TIEM);
                paramUpdate.Add("duong_tiem", lichSuTiem.DUONG_TIEM);
                paramUpdate.Add("trang_thai_mui_tiem", lichSuTiem.TRANG_THAI_MUI_TIEM);
                paramUpdate.Add("xa_id", lichSuTiem.XA_ID);
                paramUpdate.Add("huyen_id", lichSuTiem.HUYEN_ID);
                paramUpdate.Add("tinh_id", lichSuTiem.TINH_ID);
                paramUpdate.Add("co_so_id", lichSuTiem.CO_SO_ID);
                paramUpdate.Add("lo_vacxin", lichSuTiem.LO_VACXIN);
                paramUpdate.Add("ke_hoach_tiem_id", lichSuTiem.KE_HOACH_TIEM_ID);
                paramUpdate.Add("dia_diem_tiem_khac", lichSuTiem.DIA_DIEM_TIEM_KHAC);

                // This is a single INSERT run without an explicit transaction. An exception from
                // the database propagates, and the using block still disposes the connection.
                connection.Execute(sqlCapNhat, paramUpdate);
                connection.Close();
            }
        }

        /// <summary>
        /// Returns the live reception row for a plan and subject, or null. A null tells the caller
        /// that ThemmoiTiepDonCovid is needed, and a found row supplies the TIEP_DON_ID that
        /// CapNhatTiepDonCovid updates.
        /// </summary>
        public TIEP_DON KiemTraDoiTuongDaTiepDon(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            // Both plan and subject must match, so one subject can hold separate reception rows in
            // different plans.
            var sql = @"select * from TIEP_DON where is_active = 0 and KE_HOACH_TIEM_ID = :khtID and DOI_TUONG_ID = :doituongid";
            var param = new DynamicParameters();
            param.Add("khtID", KeHoachTiemID);
            param.Add("doituongid", DoiTuongID);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // If several live rows match, the one returned is whichever the database yields
                // first.
                var item = connection.Query<TIEP_DON>(sql, param, null, true).FirstOrDefault();
                connection.Close();
                return item;
            }
        }


        /// <summary>
        /// Same lookup as KiemTraDoiTuongDaTiepDon, but on KHAM_SANG_LOC. CapNhatKhamSangLocCovid
        /// uses it to find the row id to update.
        /// </summary>
        public KHAM_SANG_LOC KiemTraDoiTuongDaKhamSangloc(decimal KeHoachTiemID, decimal DoiTuongID)
        {
            var sql = @"select * from KHAM_SANG_LOC where is_active = 0 and KE_HOACH_TIEM_ID = :khtID and DOI_TUONG_ID = :doituongid";
            var param = new DynamicParameters();
            param.Add("khtID", KeHoachTiemID);
            param.Add("doituongid", DoiTuongID);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var item = connection.Query<KHAM_SANG_LOC>(sql, param, null, true).FirstOrDefault();
                connection.Close();
                return item;
            }
        }

        /// <summary>
        /// Overwrites the staff id and date of one existing reception row, identified by the id
        /// from KiemTraDoiTuongDaTiepDon. An id that matches nothing updates zero rows and raises
        /// no error.
        /// </summary>
        public void CapNhatTiepDonCovid(decimal tiepDonID, decimal CAN_BO_TIEP_DON, DateTime Ngaytiepdon)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Only these two columns change. The subject, the plan and is_active stay as they
                // were when the row was inserted.
                string sqlCapNhat = @"UPDATE  TIEP_DON
                                     SET CAN_BO_TIEP_DON = :canbo,NGAY_TIEP_DON = :ngaytiepdon
                                    WHERE TIEP_DON_ID = :tiepdonID";

                var paramUpdate = new DynamicParameters();
                paramUpdate.Add("canbo", CAN_BO_TIEP_DON);
                paramUpdate.Add("ngaytiepdon", Ngaytiepdon);
                paramUpdate.Add("tiepdonID", tiepDonID);

                connection.Execute(sqlCapNhat, paramUpdate);
                connection.Close();
            }
        }

        /// <summary>
        /// Rewrites the twelve question answers, vital signs, eligibility flag, date, subject and
        /// staff on an existing screening row. Nullable arguments are stored as NULL.
        /// </summary>
        public void CapNhatKhamSangLocCovid(short? CAU_HOI_COVID_V2_1, short? CAU_HOI_COVID_V2_2, short? CAU_HOI_COVID_V2_3, short? CAU_HOI_COVID_V2_4, short? CAU_HOI_COVID_V2_5, short? CAU_HOI_COVID_V2_6,
           
        short? CAU_HOI_COVID_V2_7, short? CAU_HOI_COVID_V2_8, short? CAU_HOI_COVID_V2_9, short? CAU_HOI_COVID_V2_10, short? CAU_HOI_COVID_V2_11, short? CAU_HOI_COVID_V2_12,

        int Dieu_kien, decimal  KeHoachTiemID, DateTime NgayGioKham, decimal THAN_NHIET, string LY_DO, string NGHE_NGHIEP, string DON_VI, decimal? MACH, string HUYET_AP, decimal? NHIP_THO, decimal? SPO2
        , string DI_UNG, string CHUYEN_DEN, decimal DoiTuongid, decimal CanBoid)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Writes PHAN_LOAI = 1 on the row that is found for this plan and subject.
                string sqlCapNhat = @"UPDATE  KHAM_SANG_LOC
                                     SET CAU_HOI_COVID_V2_1 = :CAU_HOI_COVID_V2_1,
                                    CAU_HOI_COVID_V2_2 = :CAU_HOI_COVID_V2_2,
                CAU_HOI_COVID_V2_3 = :CAU_HOI_COVID_V2_3,
                CAU_HOI_COVID_V2_4 = :CAU_HOI_COVID_V2_4,
                CAU_HOI_COVID_V2_5 = :CAU_HOI_COVID_V2_5,
                CAU_HOI_COVID_V2_6 = :CAU_HOI_COVID_V2_6,
                CAU_HOI_COVID_V2_7 = :CAU_HOI_COVID_V2_7,
                CAU_HOI_COVID_V2_8 = :CAU_HOI_COVID_V2_8,
                CAU_HOI_COVID_V2_9 = :CAU_HOI_COVID_V2_9,
                CAU_HOI_COVID_V2_10 = :CAU_HOI_COVID_V2_10,
                CAU_HOI_COVID_V2_11 = :CAU_HOI_COVID_V2_11,
                CAU_HOI_COVID_V2_12 = :CAU_HOI_COVID_V2_12,
                DI_UNG = :DI_UNG,
                NHIP_THO = :NHIP_THO,
                CHUYEN_DEN = :CHUYEN_DEN,
                HUYET_AP = :HUYET_AP,
                MACH = :MACH,
                SPO2 = :SPO2,
                NGHE_NGHIEP = :NGHE_NGHIEP,
                DON_VI = :DON_VI,
                LY_DO = :LY_DO,
                THAN_NHIET = :THAN_NHIET,
                DU_DIEU_KIEN_TIEM = :DIEU_KIEN,
                NGAY_KHAM_SANG_LOC = :NGAY_KHAM_SANG_LOC,
                PHAN_LOAI = 1,
                DOI_TUONG_ID = :DOI_TUONG_ID,
                CAN_BO_KHAM_SANG_LOC_ID =:CanBoid
                WHERE KHAM_SANG_LOC_ID = :khamsanglocID";

                // Identical to the statement above except that it writes PHAN_LOAI = 5. It uses
                // the same parameters, including the same khamsanglocID.
                string sqlCapNhat2 = @"UPDATE  KHAM_SANG_LOC
                                     SET CAU_HOI_COVID_V2_1 = :CAU_HOI_COVID_V2_1,
                                    CAU_HOI_COVID_V2_2 = :CAU_HOI_COVID_V2_2,
                CAU_HOI_COVID_V2_3 = :CAU_HOI_COVID_V2_3,
                CAU_HOI_COVID_V2_4 = :CAU_HOI_COVID_V2_4,
                CAU_HOI_COVID_V2_5 = :CAU_HOI_COVID_V2_5,
                CAU_HOI_COVID_V2_6 = :CAU_HOI_COVID_V2_6,
                CAU_HOI_COVID_V2_7 = :CAU_HOI_COVID_V2_7,
                CAU_HOI_COVID_V2_8 = :CAU_HOI_COVID_V2_8,
                CAU_HOI_COVID_V2_9 = :CAU_HOI_COVID_V2_9,
                CAU_HOI_COVID_V2_10 = :CAU_HOI_COVID_V2_10,
                CAU_HOI_COVID_V2_11 = :CAU_HOI_COVID_V2_11,
                CAU_HOI_COVID_V2_12 = :CAU_HOI_COVID_V2_12,
                DI_UNG = :DI_UNG,
                NHIP_THO = :NHIP_THO,
                CHUYEN_DEN = :CHUYEN_DEN,
                HUYET_AP = :HUYET_AP,
                MACH = :MACH,
                SPO2 = :SPO2,
                NGHE_NGHIEP = :NGHE_NGHIEP,
                DON_VI = :DON_VI,
                LY_DO = :LY_DO,
                THAN_NHIET = :THAN_NHIET,
                DU_DIEU_KIEN_TIEM = :DIEU_KIEN,
                NGAY_KHAM_SANG_LOC = :NGAY_KHAM_SANG_LOC,
                PHAN_LOAI = 5,
                DOI_TUONG_ID = :DOI_TUONG_ID,
                CAN_BO_KHAM_SANG_LOC_ID =:CanBoid
                WHERE KHAM_SANG_LOC_ID = :khamsanglocID";



                // One parameter set serves both UPDATE statements, so every :name used in either
                // statement must be added here.
                var paramUpdate = new DynamicParameters();
                paramUpdate.Add("CAU_HOI_COVID_V2_1", CAU_HOI_COVID_V2_1);
                paramUpdate.Add("CAU_HOI_COVID_V2_2", CAU_HOI_COVID_V2_2);
                paramUpdate.Add("CAU_HOI_COVID_V2_3", CAU_HOI_COVID_V2_3);
                paramUpdate.Add("CAU_HOI_COVID_V2_4", CAU_HOI_COVID_V2_4);
                paramUpdate.Add("CAU_HOI_COVID_V2_5", CAU_HOI_COVID_V2_5);
                paramUpdate.Add("CAU_HOI_COVID_V2_6", CAU_HOI_COVID_V2_6);

                paramUpdate.Add("CAU_HOI_COVID_V2_7", CAU_HOI_COVID_V2_7);
                paramUpdate.Add("CAU_HOI_COVID_V2_8", CAU_HOI_COVID_V2_8);
                paramUpdate.Add("CAU_HOI_COVID_V2_9", CAU_HOI_COVID_V2_9);
                paramUpdate.Add("CAU_HOI_COVID_V2_10", CAU_HOI_COVID_V2_10);
                paramUpdate.Add("CAU_HOI_COVID_V2_11", CAU_HOI_COVID_V2_11);
                paramUpdate.Add("CAU_HOI_COVID_V2_12", CAU_HOI_COVID_V2_12);

                // Dieu_kien is bound as :DIEU_KIEN and lands in the DU_DIEU_KIEN_TIEM column.
                paramUpdate.Add("DIEU_KIEN", Dieu_kien);
                paramUpdate.Add("KE_HOACH_TIEM_ID", KeHoachTiemID);

                paramUpdate.Add("LY_DO", LY_DO);
                paramUpdate.Add("NGHE_NGHIEP", NGHE_NGHIEP);
                paramUpdate.Add("DON_VI", DON_VI);
                paramUpdate.Add("MACH", MACH);
                paramUpdate.Add("HUYET_AP", HUYET_AP);
                paramUpdate.Add("NHIP_THO", NHIP_THO);
                paramUpdate.Add("SPO2", SPO2);
                paramUpdate.Add("DI_UNG", DI_UNG);
                paramUpdate.Add("CHUYEN_DEN", CHUYEN_DEN);
                paramUpdate.Add("NGAY_KHAM_SANG_LOC", NgayGioKham);
                paramUpdate.Add("THAN_NHIET", THAN_NHIET);
                paramUpdate.Add("DOI_TUONG_ID", DoiTuongid);
                paramUpdate.Add("CanBoid", CanBoid);
                // The row id comes from a separate lookup that opens its own connection. It
                // depends on a live screening row already existing for this plan and subject, for
                // example one written by ThemmoiKhamSangLocCovid.
                paramUpdate.Add("khamsanglocID", KiemTraDoiTuongDaKhamSangloc(KeHoachTiemID, DoiTuongid).KHAM_SANG_LOC_ID);

                // The two updates run one after the other without an explicit transaction, so a
                // failure in the second leaves the first one applied.
                connection.Execute(sqlCapNhat, paramUpdate);
                connection.Execute(sqlCapNhat2, paramUpdate);
                connection.Close();
            }
        }

        /// <summary>
        /// Creates a live reception row for a subject in a plan. Calling it twice for the same pair
        /// adds two rows, and KiemTraDoiTuongDaTiepDon then returns one of them.
        /// </summary>
        public void ThemmoiTiepDonCovid(decimal CAN_BO_TIEP_DON, DateTime Ngaytiepdon, decimal DOI_TUONG_ID, decimal KeHoachTiemID)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // IS_ACTIVE is fixed at 0 so that the KiemTra lookup, which filters on is_active =
                // 0, finds the new row.
                string sqlCapNhat = @"INSERT INTO TIEP_DON( NGAY_TIEP_DON, CAN_BO_TIEP_DON, DOI_TUONG_ID, 
                                     KE_HOACH_TIEM_ID, IS_ACTIVE)
                                     VALUES(:ngaytiepdon, :canbo, :doituongid, 
                                     :kehoachid, 0)";

                var paramUpdate = new DynamicParameters();
                paramUpdate.Add("canbo", CAN_BO_TIEP_DON);
                paramUpdate.Add("ngaytiepdon", Ngaytiepdon);
                paramUpdate.Add("doituongid", DOI_TUONG_ID);
                paramUpdate.Add("kehoachid", KeHoachTiemID);

                connection.Execute(sqlCapNhat, paramUpdate);
                connection.Close();
            }
        }

        /// <summary>
        /// Records a screening for a subject in a plan as two new KHAM_SANG_LOC rows with the same
        /// values. The only difference between them is PHAN_LOAI, which is 1 on one row and 5 on
        /// the other.
        /// </summary>
        public void ThemmoiKhamSangLocCovid(short? CAU_HOI_COVID_V2_1, short? CAU_HOI_COVID_V2_2, short? CAU_HOI_COVID_V2_3, short? CAU_HOI_COVID_V2_4, short? CAU_HOI_COVID_V2_5, short? CAU_HOI_COVID_V2_6,
         short? CAU_HOI_COVID_V2_7, short? CAU_HOI_COVID_V2_8, short? CAU_HOI_COVID_V2_9, short? CAU_HOI_COVID_V2_10, short? CAU_HOI_COVID_V2_11, short? CAU_HOI_COVID_V2_12,
         int Dieu_kien, decimal KeHoachTiemID, DateTime NgayGioKham, decimal THAN_NHIET, string LY_DO, string NGHE_NGHIEP, string DON_VI, decimal? MACH, string HUYET_AP, decimal? NHIP_THO, decimal? SPO2
        , string DI_UNG, string CHUYEN_DEN, decimal DoiTuongid, decimal CanBoid)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // Column order and VALUES order must stay aligned. The trailing literals 0 and 1
                // fill IS_ACTIVE and PHAN_LOAI.
                string sqlCapNhat = @"INSERT INTO KHAM_SANG_LOC(  CAU_HOI_COVID_V2_1, CAU_HOI_COVID_V2_2, CAU_HOI_COVID_V2_3, 
                                    CAU_HOI_COVID_V2_4, CAU_HOI_COVID_V2_5, CAU_HOI_COVID_V2_6,
                                    CAU_HOI_COVID_V2_7, CAU_HOI_COVID_V2_8, CAU_HOI_COVID_V2_9, 
                                    CAU_HOI_COVID_V2_10, CAU_HOI_COVID_V2_11, CAU_HOI_COVID_V2_12
                                     , DU_DIEU_KIEN_TIEM, KE_HOACH_TIEM_ID,  LY_DO,NGHE_NGHIEP, DON_VI,MACH,HUYET_AP,
                                     NHIP_THO,SPO2,DI_UNG, CHUYEN_DEN,NGAY_KHAM_SANG_LOC,THAN_NHIET,IS_ACTIVE,PHAN_LOAI,DOI_TUONG_ID,CAN_BO_KHAM_SANG_LOC_ID)
                                     VALUES(:CAU_HOI_COVID_V2_1, :CAU_HOI_COVID_V2_2, :CAU_HOI_COVID_V2_3, 
                                    :CAU_HOI_COVID_V2_4, :CAU_HOI_COVID_V2_5, :CAU_HOI_COVID_V2_6,
                                    :CAU_HOI_COVID_V2_7, :CAU_HOI_COVID_V2_8, :CAU_HOI_COVID_V2_9, 
                                    :CAU_HOI_COVID_V2_10, :CAU_HOI_COVID_V2_11, :CAU_HOI_COVID_V2_12
                                     , :DIEU_KIEN, :KE_HOACH_TIEM_ID,  :LY_DO, :NGHE_NGHIEP, :DON_VI, :MACH, :HUYET_AP,
                                     :NHIP_THO,:SPO2,:DI_UNG, :CHUYEN_DEN,:NGAY_KHAM_SANG_LOC,:THAN_NHIET, 0,1,:DOI_TUONG_ID,:CanBoid)";
                // Same column list as the insert above, with the trailing literals 0 and 5 for
                // IS_ACTIVE and PHAN_LOAI.
                string sqlCapNhat2 = @"INSERT INTO KHAM_SANG_LOC(  CAU_HOI_COVID_V2_1, CAU_HOI_COVID_V2_2, CAU_HOI_COVID_V2_3, 
                                    CAU_HOI_COVID_V2_4, CAU_HOI_COVID_V2_5, CAU_HOI_COVID_V2_6,
                                    CAU_HOI_COVID_V2_7, CAU_HOI_COVID_V2_8, CAU_HOI_COVID_V2_9, 
                                    CAU_HOI_COVID_V2_10, CAU_HOI_COVID_V2_11, CAU_HOI_COVID_V2_12
                                     , DU_DIEU_KIEN_TIEM, KE_HOACH_TIEM_ID,  LY_DO,NGHE_NGHIEP, DON_VI,MACH,HUYET_AP,
                                     NHIP_THO,SPO2,DI_UNG, CHUYEN_DEN,NGAY_KHAM_SANG_LOC,THAN_NHIET,IS_ACTIVE,PHAN_LOAI,DOI_TUONG_ID,CAN_BO_KHAM_SANG_LOC_ID)
                                     VALUES(:CAU_HOI_COVID_V2_1, :CAU_HOI_COVID_V2_2, :CAU_HOI_COVID_V2_3, 
                                    :CAU_HOI_COVID_V2_4, :CAU_HOI_COVID_V2_5, :CAU_HOI_COVID_V2_6,
                                    :CAU_HOI_COVID_V2_7, :CAU_HOI_COVID_V2_8, :CAU_HOI_COVID_V2_9, 
                                    :CAU_HOI_COVID_V2_10, :CAU_HOI_COVID_V2_11, :CAU_HOI_COVID_V2_12
                                     , :DIEU_KIEN, :KE_HOACH_TIEM_ID,  :LY_DO, :NGHE_NGHIEP, :DON_VI, :MACH, :HUYET_AP,
                                     :NHIP_THO,:SPO2,:DI_UNG, :CHUYEN_DEN,:NGAY_KHAM_SANG_LOC,:THAN_NHIET, 0,5,:DOI_TUONG_ID,:CanBoid)";

                var paramUpdate = new DynamicParameters();
                paramUpdate.Add("CAU_HOI_COVID_V2_1", CAU_HOI_COVID_V2_1);
                paramUpdate.Add("CAU_HOI_COVID_V2_2", CAU_HOI_COVID_V2_2);
                paramUpdate.Add("CAU_HOI_COVID_V2_3", CAU_HOI_COVID_V2_3);
                paramUpdate.Add("CAU_HOI_COVID_V2_4", CAU_HOI_COVID_V2_4);
                paramUpdate.Add("CAU_HOI_COVID_V2_5", CAU_HOI_COVID_V2_5);
                paramUpdate.Add("CAU_HOI_COVID_V2_6", CAU_HOI_COVID_V2_6);

                paramUpdate.Add("CAU_HOI_COVID_V2_7", CAU_HOI_COVID_V2_7);
                paramUpdate.Add("CAU_HOI_COVID_V2_8", CAU_HOI_COVID_V2_8);
                paramUpdate.Add("CAU_HOI_COVID_V2_9", CAU_HOI_COVID_V2_9);
                paramUpdate.Add("CAU_HOI_COVID_V2_10", CAU_HOI_COVID_V2_10);
                paramUpdate.Add("CAU_HOI_COVID_V2_11", CAU_HOI_COVID_V2_11);
                paramUpdate.Add("CAU_HOI_COVID_V2_12", CAU_HOI_COVID_V2_12);

                paramUpdate.Add("DIEU_KIEN", Dieu_kien);
                paramUpdate.Add("KE_HOACH_TIEM_ID", KeHoachTiemID);

                paramUpdate.Add("LY_DO", LY_DO);
                paramUpdate.Add("NGHE_NGHIEP", NGHE_NGHIEP);
                paramUpdate.Add("DON_VI", DON_VI);
                paramUpdate.Add("MACH", MACH);
                paramUpdate.Add("HUYET_AP", HUYET_AP);
                paramUpdate.Add("NHIP_THO", NHIP_THO);
                paramUpdate.Add("SPO2", SPO2);
                paramUpdate.Add("DI_UNG", DI_UNG);
                paramUpdate.Add("CHUYEN_DEN", CHUYEN_DEN);
                paramUpdate.Add("NGAY_KHAM_SANG_LOC", NgayGioKham);
                paramUpdate.Add("THAN_NHIET", THAN_NHIET);
                paramUpdate.Add("DOI_TUONG_ID", DoiTuongid);
                paramUpdate.Add("CanBoid", CanBoid);

                // Each call adds two rows, so calling it twice for one subject and plan leaves
                // four live screening rows.
                connection.Execute(sqlCapNhat, paramUpdate);
                connection.Execute(sqlCapNhat2, paramUpdate);             
                connection.Close();
            }
        }
        /// <summary>
        /// Returns the id of the detail entry of a plan on which the subject is listed. It joins
        /// plan, detail and list, and all three must be live.
        /// </summary>
        public decimal GetKeHoachTiemChiTiet(decimal DOI_TUONG_ID, decimal KeHoachTiemID)
        {
            // Only the detail table's columns are selected, and they map onto
            // KE_HOACH_TIEM_CHI_TIET. A subject listed under several details of one plan matches
            // more than one row.
            var sql = @"select khtct.* from KE_HOACH_TIEM kht
                          join  KE_HOACH_TIEM_CHI_TIET khtct on kht.KE_HOACH_TIEM_ID = khtct.KE_HOACH_TIEM_ID
                          join  DANH_SACH_TRE_TIEM dstt on khtct.KE_HOACH_TIEM_CHI_TIET_ID = dstt.KE_HOACH_TIEM_CHI_TIET_ID
                          where kht.IS_ACTIVE = 0 and khtct.IS_ACTIVE = 0 and dstt.IS_ACTIVE = 0 and kht.KE_HOACH_TIEM_ID = :kehoachtiemID and dstt.DOI_TUONG_ID = :dtID";
            var param = new DynamicParameters();
            param.Add("kehoachtiemID", KeHoachTiemID);
            param.Add("dtID", DOI_TUONG_ID);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                // FirstOrDefault keeps one row. If the subject sits under several details, the one
                // chosen is not defined because there is no ORDER BY.
                var item = connection.Query<KE_HOACH_TIEM_CHI_TIET>(sql, param, null, true).FirstOrDefault();
                connection.Close();
                return item.KE_HOACH_TIEM_CHI_TIET_ID;
            }
        }

        /// <summary>
        /// Finds the subject's live list row under one detail entry, for example one whose id came
        /// from GetKeHoachTiemChiTiet. Its DANH_SACH_TRE_TIEM_ID feeds the two
        /// CapNhatDanhSachTreTiem updates.
        /// </summary>
        public DANH_SACH_TRE_TIEM GetByKeHoachTiemChiTietAndDoiTuong(decimal KE_HOACH_TIEM_CHI_TIET_ID, decimal DoiTuongID)
        {
            var sql = @"select * from DANH_SACH_TRE_TIEM where is_active = 0 and KE_HOACH_TIEM_CHI_TIET_ID = :khtctID and DOI_TUONG_ID = :doituongid";
            var param = new DynamicParameters();
            param.Add("khtctID", KE_HOACH_TIEM_CHI_TIET_ID);
            param.Add("doituongid", DoiTuongID);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var item = connection.Query<DANH_SACH_TRE_TIEM>(sql, param, null, true).FirstOrDefault();
                connection.Close();
                return item;
            }
        }

        /// <summary>
        /// Sets the list row's TRANG_THAI to 1 and keeps it live. It matches by primary key, so at
        /// most one row changes.
        /// </summary>
        public void CapNhatDanhSachTreTiemCovid(decimal dstt_ID)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                // IS_ACTIVE = 0 is written again so the row stays visible to the is_active = 0
                // filters in the list queries.
                string sqlCapNhat = @"UPDATE  DANH_SACH_TRE_TIEM
                                     SET TRANG_THAI = 1, IS_ACTIVE = 0
                                    WHERE DANH_SACH_TRE_TIEM_ID = :dsttID";

                var paramUpdate = new DynamicParameters();
                paramUpdate.Add("dsttID", dstt_ID);

                connection.Execute(sqlCapNhat, paramUpdate);
                connection.Close();
            }
        }

        /// <summary>
        /// Same update as CapNhatDanhSachTreTiemCovid, except that TRANG_THAI becomes 2.
        /// </summary>
        public void CapNhatDanhSachTreTiemKhamSangLocCovid(decimal dstt_ID)
        {
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();

                string sqlCapNhat = @"UPDATE  DANH_SACH_TRE_TIEM
                                     SET TRANG_THAI = 2, IS_ACTIVE = 0
                                    WHERE DANH_SACH_TRE_TIEM_ID = :dsttID";

                var paramUpdate = new DynamicParameters();
                paramUpdate.Add("dsttID", dstt_ID);

                connection.Execute(sqlCapNhat, paramUpdate);
                connection.Close();
            }
        }

        /// <summary>
        /// Returns the status stored on the subject's history row for a plan, or null when there is
        /// no row. For rows written by CapNhatDoiTuongTrongKeHoachTiemCovid this is 2.
        /// </summary>
        public short? GetTrangThaiTiem(decimal DOI_TUONG_ID, decimal KeHoachTiemID)
        {
            // Unlike the other lookups there is no is_active filter, so inactive history rows also
            // count.
            var sql = @"select * from LICH_SU_TIEM_2 lst
                          
                          where lst.KE_HOACH_TIEM_ID = :kehoachtiemID and lst.DOI_TUONG_ID = :dtID";
            var param = new DynamicParameters();
            param.Add("kehoachtiemID", KeHoachTiemID);
            param.Add("dtID", DOI_TUONG_ID);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var item = connection.Query<LICH_SU_TIEM_2>(sql, param, null, true).FirstOrDefault();
                connection.Close();
                // The null check keeps the property access off a missing row. new short?() is
                // simply a null short?.
                if(item!=null)
                return item.TRANG_THAI_MUI_TIEM;
                return new short?();
            }
        }
        /// <summary>
        /// Maps an HSSK_ID to its DOI_TUONG_2_COVID row and returns that row's DOI_TUONG_2_ID. It
        /// returns 0 when no row matches, so 0 stands for "not found".
        /// </summary>
        public decimal GetDoiTuongCovidID(decimal HSSK_ID)
        {
            // There is no is_active filter here either. If several rows share the HSSK_ID, the
            // first one returned wins.
            var sql = @"select * from DOI_TUONG_2_COVID lst
                          
                          where HSSK_ID = :id ";
            var param = new DynamicParameters();
            param.Add("id", HSSK_ID);
            using (IDbConnection connection = GetDbConnection())
            {
                connection.Open();
                var item = connection.Query<DOI_TUONG_2_COVID>(sql, param, null, true).FirstOrDefault();
                connection.Close();
                if (item != null)
                    return item.DOI_TUONG_2_ID;
                else return 0;
                
            }
        }
    }
}

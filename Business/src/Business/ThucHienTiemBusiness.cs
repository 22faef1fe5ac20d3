/*
 * Handles vaccination-execution records (THUC_HIEN_TIEM) and the re-filing of a subject's
 * scheduled entry into another detail plan. Simple reads and saves go through the generic
 * repository and the inherited All query over the Entities context, where IS_ACTIVE = 0 marks the
 * live row and 1 a retired one. XuLyThayDoiSoMuiUVKhiTiem instead opens its own Oracle connection
 * and runs raw SQL inside one ReadCommitted transaction. It retires the subject's current
 * DANH_SACH_TRE_TIEM row, then either attaches a fresh row to an existing detail plan or creates a
 * new detail plan with its vaccine rows. Lookups inside that method go through context-backed
 * business classes, not through the transaction's command.
 */
using DAL.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Configuration;
using Oracle.ManagedDataAccess.Client;
using Business.CommonBusiness;
using Model.TCMR;

namespace Business.Business
{
    public class ThucHienTiemBusiness : GenericBussiness<THUC_HIEN_TIEM>
    {
        /// <summary>
        /// The repository is built over the same context object passed to the base, so Save and the
        /// inherited All query work against one context; a null context is handed on as is.
        /// </summary>
        public ThucHienTiemBusiness(Entities context = null)
            : base(context)
        {
            this.repository = new ThucHienTiemRepository(context);
        }

        public decimal Save(THUC_HIEN_TIEM ThucHienTiem)
        {
            try
            {
                // An id of 0 is the only signal for a new record; any other value, even one with
                // no matching row, is sent as an update.
                if (ThucHienTiem.THUC_HIEN_TIEM_ID == 0)
                {
                    repository.Insert(ThucHienTiem);
                }
                else
                {
                    repository.Update(ThucHienTiem);
                }
                // Nothing reaches the database until this call, so Insert or Update alone only
                // stages the change.
                repository.Save();
                // The id is read after saving, so for an insert the caller gets whatever value the
                // entity holds once the save is done.
                return ThucHienTiem.THUC_HIEN_TIEM_ID;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message; the
                // original exception type and inner exception are not passed on.
                throw new Exception(ex.Message);
            }
        }

        public THUC_HIEN_TIEM GetByDoiTuongVaKeHoachTiem(decimal DoiTuongID, decimal KeHoachTiemID)
        {
            // Only rows with IS_ACTIVE = 0 count, so rows retired by XuLyThayDoiSoMuiUVKhiTiem are
            // skipped; with no match this returns null, and with several it returns one of them in
            // no stated order.
            return this.All.Where(o => o.KE_HOACH_TIEM_ID == KeHoachTiemID && o.DOI_TUONG_ID == DoiTuongID && o.IS_ACTIVE == 0).FirstOrDefault();
        }

        public THUC_HIEN_TIEM GetByDoiTuongVaKeHoachTiemNew(decimal DoiTuongID, List<decimal> ListKeHoachTiemID)
        {
            // Same filter as above but matching any plan id in the list, so an empty list yields
            // null.
            return this.All.Where(o => ListKeHoachTiemID.Contains(o.KE_HOACH_TIEM_ID.Value) && o.DOI_TUONG_ID == DoiTuongID && o.IS_ACTIVE == 0).FirstOrDefault();
        }

        public List<THUC_HIEN_TIEM> GetListByDoiTuongVaKeHoachTiem(decimal DoiTuongID, List<decimal> ListKeHoachTiemID)
        {
            // Returns every live match rather than the first; no match gives an empty list, not
            // null.
            return this.All.Where(o => ListKeHoachTiemID.Contains(o.KE_HOACH_TIEM_ID.Value) && o.DOI_TUONG_ID == DoiTuongID && o.IS_ACTIVE == 0).ToList();
        }//END


        /// <summary>
        /// Xử lý khi thay đổi trường số mũi Ưu Tiên
        /// </summary>
        /// <param name="muiTiemJoin">Chuỗi danh sách mũi tiêm được nối lại, để kiểm tra xem đã tiêm lịch vắc xin đó hay chưa</param>
        /// <param name="DanhSachMuiTiem">Danh sách số mui tiem</param>
        /// <param name="danhSachTreTiem">Danh sách trẻ tiêm</param>
        /// <param name="keHoachTiemChiTietId">Load nếu như là yêu cầu tiêm thì, phải trả về keHoachTiemChiTiêt cũ</param>
        public decimal XuLyThayDoiSoMuiUVKhiTiem(string muiTiemJoin, List<VACXIN_INFO> DanhSachMuiTiem, DANH_SACH_TRE_TIEM danhSachTreTiem, decimal keHoachTiemChiTietId
            , decimal keHoachTiemId, int vacxinId, short thuTuMuiTiem, short soMuiUV, decimal userId)
        {
            // Starts as the caller's detail plan id so that an early return hands back the value
            // unchanged.
            decimal IdReturn = keHoachTiemChiTietId;
            // With no subject row there is nothing to move, and no connection is opened.
            if (danhSachTreTiem == null)
            {
                return IdReturn;
            }
            // Uses its own connection built from the DapperContext connection string rather than
            // this.context, so only statements sent through cmd are covered by the transaction
            // below.
            using (OracleConnection connection = new OracleConnection(ConfigurationManager.ConnectionStrings["DapperContext"].ConnectionString))
            {
                connection.Open();
                OracleCommand cmd = connection.CreateCommand();
                // Every statement below shares this transaction, so the retire, insert and total
                // updates commit or roll back together.
                OracleTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                cmd.Transaction = transaction;
                try
                {
                    ///Update active trẻ cũ
                    cmd.CommandText = @"UPDATE DANH_SACH_TRE_TIEM
                                        SET IS_ACTIVE      = 1,
                                          NGAY_SUA         = SYSDATE,
                                          NGUOI_SUA        = :nguoiSua
                                        WHERE DANH_SACH_TRE_TIEM_ID = :danhSachTreTiemId
                                        AND IS_ACTIVE = 0";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new OracleParameter("nguoiSua", userId));
                    cmd.Parameters.Add(new OracleParameter("danhSachTreTiemId", danhSachTreTiem.DANH_SACH_TRE_TIEM_ID));
                    // The IS_ACTIVE = 0 guard makes a second call for the same row change nothing,
                    // because the row is already retired.
                    cmd.ExecuteNonQuery();

                    // Bo sung update dsvt
                    if (new DanhSachTreTiemBusiness(this.context).GetSoDoiTuongCungVacxin(keHoachTiemChiTietId) == 1)
                    {
                        // Runs only when the count from GetSoDoiTuongCungVacxin for the old detail
                        // plan is exactly 1; the matching vaccine row is then retired as well.
                        cmd.CommandText = @"update DANH_SACH_VACXIN_TIEM
                            set IS_ACTIVE = 1
                            where KE_HOACH_TIEM_CHI_TIET_ID = :KeHoachTiemChiTiet
                            and VACXIN_ID = :VacxinId and THU_TU_MUI_TIEM = :ThuTuMuiTiem";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new OracleParameter("KeHoachTiemChiTiet", keHoachTiemChiTietId));
                        cmd.Parameters.Add(new OracleParameter("VacxinId", vacxinId));
                        cmd.Parameters.Add(new OracleParameter("ThuTuMuiTiem", thuTuMuiTiem));
                        cmd.ExecuteNonQuery();
                    }

                    ///Tìm xem đã kế hoạch có VacXin này trong kế hoạch chi tiết chưa
                    decimal keHoachTiemChiTietId_UpdateNew = new DanhSachVacxinTiemBusiness(this.context).GetKHTCTCungMuiTiem(muiTiemJoin, keHoachTiemId);
                    // A positive id from GetKHTCTCungMuiTiem means a detail plan in this schedule
                    // already carries the same set of doses, so the subject is attached to it; 0
                    // or less falls through to creating a new detail plan.
                    if (keHoachTiemChiTietId_UpdateNew > 0) //Gắn theo khtct cũ
                    {
                        ///Thêm mới trẻ sau khi chuyển mũi tiêm
                        cmd.CommandText = @"INSERT
                                    INTO DANH_SACH_TRE_TIEM
                                      (
                                        KE_HOACH_TIEM_CHI_TIET_ID,
                                        DOI_TUONG_ID,
                                        THOI_GIAN_TIEM,
                                        DA_MOI_TIEM,
                                        LOAI_DOI_TUONG,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        IS_ACTIVE
                                      )
                                      VALUES
                                      (
                                        :keHoachTiemChiTietId,
                                        :doiTuongId,
                                        :thoiGianTiem,
                                        :daMoiTiem,
                                        :loaiDoiTuong,
                                        SYSDATE,
                                        :nguoiTao,
                                        0
                                      )";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new OracleParameter("keHoachTiemChiTietId", keHoachTiemChiTietId_UpdateNew));
                        cmd.Parameters.Add(new OracleParameter("doiTuongId", danhSachTreTiem.DOI_TUONG_ID));
                        cmd.Parameters.Add(new OracleParameter("thoiGianTiem", danhSachTreTiem.THOI_GIAN_TIEM));
                        cmd.Parameters.Add(new OracleParameter("daMoiTiem", danhSachTreTiem.DA_MOI_TIEM));
                        cmd.Parameters.Add(new OracleParameter("loaiDoiTuong", danhSachTreTiem.LOAI_DOI_TUONG));
                        cmd.Parameters.Add(new OracleParameter("nguoiTao", userId));
                        // The new row copies DOI_TUONG_ID, THOI_GIAN_TIEM, DA_MOI_TIEM and
                        // LOAI_DOI_TUONG from the retired row, so the subject keeps its slot and
                        // type in the new plan.
                        cmd.ExecuteNonQuery();

                        //Update tổng số trẻ
                        KE_HOACH_TIEM_CHI_TIET kht = new KeHoachTiemChiTietBusiness(context).GetById(keHoachTiemChiTietId_UpdateNew);
                        // The detail plan is read through the context; if it is not found, the
                        // subject row is still inserted but no totals are changed.
                        if (kht != null)
                        {
                            // Example: totals 10 overall, 6 SANG and 4 CHIEU with THOI_GIAN_TIEM 1
                            // become 11, 7 and 4; any THOI_GIAN_TIEM other than 1 instead gives
                            // 11, 6 and 5.
                            kht.TONG_SO_TRE++;
                            if (1 == danhSachTreTiem.THOI_GIAN_TIEM)
                            {
                                kht.TONG_SO_TRE_SANG++;
                            }
                            else
                            {
                                kht.TONG_SO_TRE_CHIEU++;
                            }

                            // The incremented values are written through cmd, so they take part in
                            // the transaction even though the entity was loaded through the
                            // context.
                            cmd.CommandText = @"UPDATE KE_HOACH_TIEM_CHI_TIET SET  TONG_SO_TRE = :tongSoTre,
                                                    TONG_SO_TRE_CHIEU = :tongTreChieu, TONG_SO_TRE_SANG = :tongTreSang  
                                                    WHERE KE_HOACH_TIEM_CHI_TIET_ID = :keHoachTiemChiTietId";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OracleParameter("tongSoTre", kht.TONG_SO_TRE));
                            cmd.Parameters.Add(new OracleParameter("tongTreChieu", kht.TONG_SO_TRE_CHIEU));
                            cmd.Parameters.Add(new OracleParameter("tongTreSang", kht.TONG_SO_TRE_SANG));
                            cmd.Parameters.Add(new OracleParameter("keHoachTiemChiTietId", keHoachTiemChiTietId_UpdateNew));
                            cmd.ExecuteNonQuery();
                        }
                        // The caller receives the matched plan id in place of the original one.
                        IdReturn = keHoachTiemChiTietId_UpdateNew;
                    }
                    else
                    {
                        ///Tạo mới khtct
                        KE_HOACH_TIEM_CHI_TIET khtc = new KeHoachTiemChiTietBusiness(this.context).GetById(danhSachTreTiem.KE_HOACH_TIEM_CHI_TIET_ID);
                        KE_HOACH_TIEM_CHI_TIET kehoachTiemTreNew = new KE_HOACH_TIEM_CHI_TIET();
                        // Schedule id, day order and planned date come from the subject's current
                        // detail plan, not from the keHoachTiemId argument; if that plan is not
                        // found, the dereference throws and everything above is rolled back.
                        kehoachTiemTreNew.KE_HOACH_TIEM_ID = khtc.KE_HOACH_TIEM_ID;
                        kehoachTiemTreNew.THU_TU_NGAY_TIEM = khtc.THU_TU_NGAY_TIEM;
                        // A new plan starts with exactly this one subject, counted in SANG when
                        // THOI_GIAN_TIEM is 1 and in CHIEU otherwise.
                        kehoachTiemTreNew.TONG_SO_TRE = 1;
                        if (1 == danhSachTreTiem.THOI_GIAN_TIEM)
                        {
                            kehoachTiemTreNew.TONG_SO_TRE_SANG = 1;
                            kehoachTiemTreNew.TONG_SO_TRE_CHIEU = 0;
                        }
                        else
                        {
                            kehoachTiemTreNew.TONG_SO_TRE_SANG = 0;
                            kehoachTiemTreNew.TONG_SO_TRE_CHIEU = 1;
                        }
                        kehoachTiemTreNew.NGAY_DU_DINH_TIEM = khtc.NGAY_DU_DINH_TIEM;
                        // The id is taken from the sequence before the insert because the subject
                        // row and the vaccine rows below must all point to it; Oracle sequence
                        // values are not returned on rollback.
                        decimal newKeHoachTiemChiTietId = this.GetNextSEQValue("KE_HOACH_TIEM_CHI_TIET_SEQ");
                        cmd.CommandText = @"Insert into KE_HOACH_TIEM_CHI_TIET (KE_HOACH_TIEM_CHI_TIET_ID,THU_TU_NGAY_TIEM,TONG_SO_TRE,TONG_SO_TRE_SANG,TONG_SO_TRE_CHIEU,NGAY_DU_DINH_TIEM,KE_HOACH_TIEM_ID,IS_ACTIVE) 
                                                values 
                                                (:keHoachTiemChiTietId,
                                                 :thuTuNgayTiem,
                                                 :tongSoTre,
                                                 :tongSoTreSang,
                                                 :tongSoTreChieu,
                                                 :ngayDuDinhTiem,
                                                 :keHoachTiemId,
                                                 0)";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new OracleParameter("keHoachTiemChiTietId", newKeHoachTiemChiTietId));
                        cmd.Parameters.Add(new OracleParameter("thuTuNgayTiem", kehoachTiemTreNew.THU_TU_NGAY_TIEM));
                        cmd.Parameters.Add(new OracleParameter("tongSoTre", kehoachTiemTreNew.TONG_SO_TRE));
                        cmd.Parameters.Add(new OracleParameter("tongSoTreSang", kehoachTiemTreNew.TONG_SO_TRE_SANG));
                        cmd.Parameters.Add(new OracleParameter("tongSoTreChieu", kehoachTiemTreNew.TONG_SO_TRE_CHIEU));
                        cmd.Parameters.Add(new OracleParameter("ngayDuDinhTiem", kehoachTiemTreNew.NGAY_DU_DINH_TIEM));
                        cmd.Parameters.Add(new OracleParameter("keHoachTiemId", kehoachTiemTreNew.KE_HOACH_TIEM_ID));
                        cmd.ExecuteNonQuery();

                        // Set before the remaining inserts; a later failure rethrows, so this
                        // value is never returned for a rolled-back plan.
                        IdReturn = newKeHoachTiemChiTietId;
                        ///Thêm mới trẻ sau khi chuyển mũi tiêm
                        cmd.CommandText = @"INSERT
                                    INTO DANH_SACH_TRE_TIEM
                                      (
                                        KE_HOACH_TIEM_CHI_TIET_ID,
                                        DOI_TUONG_ID,
                                        THOI_GIAN_TIEM,
                                        DA_MOI_TIEM,
                                        LOAI_DOI_TUONG,
                                        NGAY_TAO,
                                        NGUOI_TAO,
                                        IS_ACTIVE
                                      )
                                      VALUES
                                      (
                                        :keHoachTiemChiTietId,
                                        :doiTuongId,
                                        :thoiGianTiem,
                                        :daMoiTiem,
                                        :loaiDoiTuong,
                                        SYSDATE,
                                        :nguoiTao,
                                        0
                                      )";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new OracleParameter("keHoachTiemChiTietId", newKeHoachTiemChiTietId));
                        cmd.Parameters.Add(new OracleParameter("doiTuongId", danhSachTreTiem.DOI_TUONG_ID));
                        cmd.Parameters.Add(new OracleParameter("thoiGianTiem", danhSachTreTiem.THOI_GIAN_TIEM));
                        cmd.Parameters.Add(new OracleParameter("daMoiTiem", danhSachTreTiem.DA_MOI_TIEM));
                        cmd.Parameters.Add(new OracleParameter("loaiDoiTuong", danhSachTreTiem.LOAI_DOI_TUONG));
                        cmd.Parameters.Add(new OracleParameter("nguoiTao", userId));
                        cmd.ExecuteNonQuery();

                        ///Thêm mới những mũi cùng khtc vào DSVT
                        HashSet<int> vacxinDaThem = new HashSet<int>();
                        // Each listed dose gets its own DANH_SACH_VACXIN_TIEM row on the new plan;
                        // an empty list creates the plan with no vaccine rows.
                        foreach (var item in DanhSachMuiTiem)
                        {
                            cmd.CommandText = @"Insert into DANH_SACH_VACXIN_TIEM(KE_HOACH_TIEM_CHI_TIET_ID, MUI_TIEM_ID, IS_ACTIVE, VACXIN_ID, THU_TU_MUI_TIEM) 
                                        values(
                                            :keHoachTiemChiTietId,
                                            0,
                                            0,
                                            :vacxinId,
                                            :thuTuMuiTiem
                                         )";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new OracleParameter("keHoachTiemChiTietId", newKeHoachTiemChiTietId));
                            cmd.Parameters.Add(new OracleParameter("vacxinId", item.VACXIN_ID));
                            // The dose order stored is each item's SO_MUI_UV, with MUI_TIEM_ID
                            // fixed at 0.
                            cmd.Parameters.Add(new OracleParameter("thuTuMuiTiem", item.SO_MUI_UV));
                            cmd.ExecuteNonQuery();
                            ///Thêm mới kế hoạch tiêm vacxin
                            KE_HOACH_TIEM_VACXIN keHoachTiemVacXin = new KeHoachTiemVacxinBusiness(this.context).GetByKeHoachTiemVaVacXin(keHoachTiemId, Convert.ToInt32(item.VACXIN_ID));
                            // The lookup goes through the context and cannot see KE_HOACH_VACXIN
                            // rows inserted earlier in this uncommitted transaction, so the set
                            // stops a vaccine that appears twice in the list from being linked
                            // twice; Add is only reached when the lookup finds nothing.
                            if (keHoachTiemVacXin == null && vacxinDaThem.Add(Convert.ToInt32(item.VACXIN_ID)))
                            {
                                cmd.CommandText = @"Insert into KE_HOACH_VACXIN (VACXIN_ID, KE_HOACH_TIEM_ID, IS_ACTIVE) 
                                        values(
                                            :vacxinId,
                                            :keHoachTiemId,
                                            0
                                         )";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new OracleParameter("vacxinId", item.VACXIN_ID));
                                cmd.Parameters.Add(new OracleParameter("keHoachTiemId", keHoachTiemId));
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // Committing only after all branches succeed keeps the retired row and its
                    // replacement consistent; Close here is followed by disposal when the using
                    // block ends.
                    transaction.Commit();
                    connection.Close();
                }
                catch (Exception)
                {
                    // Any failure rolls back every statement in this block and is passed on to
                    // the caller.
                    transaction.Rollback();
                    connection.Close();
                    throw;
                }
                // Returns the original keHoachTiemChiTietId when nothing moved, the matched
                // existing detail plan id, or the newly created one.
                return IdReturn;
            }
        }//End XuLyThayDoiSoMuiUVKhiTiem
    }
}

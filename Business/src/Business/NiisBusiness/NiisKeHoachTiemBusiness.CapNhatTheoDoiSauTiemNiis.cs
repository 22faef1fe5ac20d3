/*
 * Records one post-vaccination follow-up for a child on a vaccination plan at one facility, either
 * editing an existing follow-up or creating a new one. The child's plan row is loaded first and
 * gates everything. A missing row ends the call silently, and a row seven or more days old throws.
 * Both branches then open a transaction, mark the child row as handled and optionally update the
 * reaction history. They write treatment rows, and when TINH_TRANG_LC is 1 they also write symptom
 * rows, then commit.
 */
using AutoMapper;
using Business.CommonBusiness.KeHoachTiem;
using Business.CommonBusiness.NiisBO;
using DAL;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using log4net;
using Model;
using Model.TCMR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Payment.Utility;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Z.EntityFramework.Plus;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {
        /// <summary>
        /// The three IDs scope every lookup, so a row from another plan or facility is treated as
        /// absent. userId is stamped on updated rows and, when editing, must equal the follow-up's
        /// creator.
        /// </summary>
        public async System.Threading.Tasks.Task CapNhatTheoDoiSauTiemNiis(long danh_sach_tre_tiem_id, long ke_hoach_tiem_id, int coSoId, TheoDoiSauTiemDto theoDoiSauTiemDto, long userId)
        {
            DanhSachTreTiemBusiness danhSachTreTiemBusiness = DanhSachTreTiemBusiness.M_Instance;
            LichSuPhanUngTiemBusiness lichSuPhanUngTiemBusiness = LichSuPhanUngTiemBusiness.M_Instance;
            XuTriSauTiemBusiness xuTriSauTiemBusiness = XuTriSauTiemBusiness.M_Instance;
            // The child row must match its own ID, the plan, the facility and DELETED == 0. A
            // soft-deleted or mismatched row ends the call with no error and no writes.
            DANH_SACH_TRE_TIEM danhSachTreTiemEntity = await danhSachTreTiemBusiness.Query.Where(o => o.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id && o.DELETED == 0 && o.KE_HOACH_TIEM_ID == ke_hoach_tiem_id && o.CO_SO_ID == coSoId).FirstOrDefaultAsync();
            if (danhSachTreTiemEntity == null)
            {
                return;
            }
            // kiểm tra thời gian cập nhật nếu quá 7 ngày trở lên thì không cho cập nhật
            if ((DateTime.Now - danhSachTreTiemEntity.CREATED_TIME).TotalDays >= 7)
            {
                // TotalDays is fractional. A row created 6 days 23 hours ago (about 6.96) still
                // passes, while one created exactly 7.0 days ago is rejected.
                throw new Exception("Thời gian cập nhật vượt quá thời gian cho phép ");
            }
            THEO_DOI_SAU_TIEM theoDoiSauTiemEntity;
            // An ID above zero selects the edit branch. Zero or a negative ID falls through to
            // creating a new follow-up.
            if (theoDoiSauTiemDto.ID > 0)
            {

                // kiểm tra người sửa có phù hợp không

                theoDoiSauTiemEntity = await GetTheoDoiSauTiem(theoDoiSauTiemDto.ID);
                // An unknown follow-up ID returns silently before any transaction is opened.
                if (theoDoiSauTiemEntity == null)
                {
                    return;
                }
                // Only the user who created the follow-up may edit it. Anyone else gets an
                // exception before any write.
                if (theoDoiSauTiemEntity.USER_CREATE != userId)
                {
                    throw new Exception("Người tạo không hợp lệ");
                }
                // kiểm tra thời gian cập nhật nếu quá 7 ngày trở lên thì không cho cập nhật

                if ((DateTime.Now - theoDoiSauTiemEntity.CREATED_TIME).TotalDays >= 7)
                {
                    // This second age check uses the follow-up's own creation time, separate from
                    // the child row's, so either being seven or more days old blocks the edit.
                    throw new Exception("Thời gian cập nhật vượt quá thời gian cho phép ");
                }
                // The transaction begins only after every check has passed, so rejected requests
                // never open one.
                await BeginTransactionAsync();
                await UpdateTheoDoiSauTiem(theoDoiSauTiemEntity.ID, theoDoiSauTiemDto, ke_hoach_tiem_id, danh_sach_tre_tiem_id);
                danhSachTreTiemEntity.DELETED = 0;
                // Only -1 is promoted to 3; any other TINH_TRANG_TN value is kept as it is.
                if (danhSachTreTiemEntity.TINH_TRANG_TN == -1)
                {
                    danhSachTreTiemEntity.TINH_TRANG_TN = 3;
                }
                // XU_TRI is set to true whether or not the request carries any treatment rows.
                danhSachTreTiemEntity.XU_TRI = true;
                danhSachTreTiemEntity.UPDATED_TIME = DateTime.Now;
                danhSachTreTiemEntity.UPDATED_USER = userId;
                danhSachTreTiemBusiness.Update(danhSachTreTiemEntity);

                // The reaction history is touched only when PHAN_UNG_TIEM is 1. If the referenced
                // history row is missing, deleted or owned by another facility, this step is
                // skipped silently.
                if (theoDoiSauTiemDto.PHAN_UNG_TIEM == 1)
                {
                    // cập nhật lịch sử phản ứng
                    LICH_SU_PHAN_UNG_TIEM lichSuPhanUngTiemEntity = await lichSuPhanUngTiemBusiness.Query.Where(o => o.ID == theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID && o.DELETED == 0 && o.CO_SO_ID == coSoId).FirstOrDefaultAsync();
                    if (lichSuPhanUngTiemEntity != null)
                    {
                        lichSuPhanUngTiemEntity.NOI_DUNG_XU_TRI = theoDoiSauTiemDto.NOI_DUNG_XU_TRI;
                        lichSuPhanUngTiemEntity.CLASSIFICATION = theoDoiSauTiemDto.CLASSIFICATION;
                        lichSuPhanUngTiemEntity.ADEFLAG = theoDoiSauTiemDto.ADEFLAG;
                        lichSuPhanUngTiemEntity.ADEWHO_COMMENT = theoDoiSauTiemDto.ADEWHO_COMMENT;
                        lichSuPhanUngTiemEntity.ADEWHO_TERM_N_CODE = theoDoiSauTiemDto.ADEWHO_TERM_N_CODE;
                        lichSuPhanUngTiemEntity.LIEU_DUNG = theoDoiSauTiemDto.LIEU_DUNG;
                        lichSuPhanUngTiemEntity.SO_LO = theoDoiSauTiemDto.SO_LO;
                        lichSuPhanUngTiemEntity.TINH_TRANG_LC = theoDoiSauTiemDto.TINH_TRANG_LC;
                        lichSuPhanUngTiemEntity.UPDATED_TIME = DateTime.Now;
                        lichSuPhanUngTiemEntity.UPDATED_USER = userId;
                        lichSuPhanUngTiemBusiness.Update(lichSuPhanUngTiemEntity);
                    }
                }
                // Every live treatment row of this follow-up is removed before the request's list
                // is inserted, so the list replaces the old set. For example, 3 stored rows and a
                // list of 2 leave 2 rows, and a null list leaves none.
                await xuTriSauTiemBusiness.DeleteBatchAsync(o => o.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemDto.ID && o.DELETED == 0 && o.CO_SO_ID == coSoId);
                if (theoDoiSauTiemDto.XU_TRI_SAU_TIEM != null)
                {
                    // cập nhật xử trí sau tiêm

                    foreach (var xuTriSauTiem in theoDoiSauTiemDto.XU_TRI_SAU_TIEM)
                    {
                        XU_TRI_SAU_TIEM xuTriSauTiemEntity = new XU_TRI_SAU_TIEM();
                        xuTriSauTiemEntity.NOI_XU_TRI_ID = xuTriSauTiem.NOI_XU_TRI_ID;
                        xuTriSauTiemEntity.CACH_XU_TRI = xuTriSauTiem.CACH_XU_TRI;
                        xuTriSauTiemEntity.DANH_SACH_TRE_TIEM_ID = danh_sach_tre_tiem_id;
                        xuTriSauTiemEntity.KE_HOACH_TIEM_ID = ke_hoach_tiem_id;
                        // Each new row is linked to the loaded follow-up's ID, which is the same
                        // value the delete above filtered on.
                        xuTriSauTiemEntity.THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.ID;
                        xuTriSauTiemEntity.CO_SO_ID = coSoId;
                        await xuTriSauTiemBusiness.InsertAsync(xuTriSauTiemEntity);
                    }
                }
                if (theoDoiSauTiemDto.TINH_TRANG_LC == 1)
                {
                    // A history row owned by another facility keeps its symptom rows, but the new
                    // rows below are still added. With no history ID the rows hang under
                    // SOLOSAUTIEM, and those are cleared.
                    bool lichSuThuocCoSo = theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID <= 0 || await lichSuPhanUngTiemBusiness.Query.AnyAsync(o => o.ID == theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID && o.CO_SO_ID == coSoId);
                    if (lichSuThuocCoSo)
                    {
                        // This Z.EntityFramework.Plus batch delete goes straight to the database
                        // rather than through the change tracker. It clears the old symptom rows,
                        // under the same link as the rows added below, so those replace them. With
                        // a history ID it runs only when that ID belongs to this facility, and that
                        // check does not filter on DELETED.
                        lichSuPhanUngTiemBusiness.DBContext.LS_DANH_SACH_TRE_PHAN_UNG.Where(o => o.LICH_SU_PHAN_UNG_ID == (theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID > 0 ? theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID : theoDoiSauTiemDto.SOLOSAUTIEM)).Delete();
                    }
                    // When the symptom list is null, nothing is added, so if the clear above ran,
                    // no symptom rows remain under that link.
                    if (theoDoiSauTiemDto.SAU_TIEM_VACXIN != null)
                    {
                        foreach (var sau_tiem in theoDoiSauTiemDto.SAU_TIEM_VACXIN)
                        {
                            LS_DANH_SACH_TRE_PHAN_UNG ls_danh_sach_tre_phan_ung = new LS_DANH_SACH_TRE_PHAN_UNG();
                            // The link falls back to SOLOSAUTIEM when no history ID is given. For
                            // example, LICH_SU_PHAN_UNG_TIEM_ID 0 with SOLOSAUTIEM 55 attaches
                            // every row to 55, while a history ID of 12 attaches them to 12.
                            ls_danh_sach_tre_phan_ung.LICH_SU_PHAN_UNG_ID = theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID > 0 ? theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID : theoDoiSauTiemDto.SOLOSAUTIEM;
                            ls_danh_sach_tre_phan_ung.NGAY = sau_tiem.NGAY;
                            ls_danh_sach_tre_phan_ung.MA_ICD = sau_tiem.MA_ICD;
                            ls_danh_sach_tre_phan_ung.NOI_DUNG_ICD = sau_tiem.NOI_DUNG_ICD;
                            lichSuPhanUngTiemBusiness.DBContext.LS_DANH_SACH_TRE_PHAN_UNG.Add(ls_danh_sach_tre_phan_ung);
                        }
                    }
                }
                // One commit covers the follow-up update, the child row, the history row and the
                // treatment and symptom rows written above.
                await CommitTransactionAsync();
                return;
            }
            else
            {
                // A new follow-up needs no creator or age check of its own. Only the child-row
                // checks above apply before the transaction opens.
                await BeginTransactionAsync();
                // The returned entity's ID links the treatment rows inserted below to this new
                // follow-up.
                theoDoiSauTiemEntity = await InsertTheoDoiSauTiem(theoDoiSauTiemDto, ke_hoach_tiem_id, danh_sach_tre_tiem_id);

                // cập nhật thông tin trẻ tiêm
                danhSachTreTiemEntity.DELETED = 0;
                // The same promotion of TINH_TRANG_TN from -1 to 3 as in the edit branch.
                if (danhSachTreTiemEntity.TINH_TRANG_TN == -1)
                {
                    danhSachTreTiemEntity.TINH_TRANG_TN = 3;
                }
                danhSachTreTiemEntity.XU_TRI = true;
                danhSachTreTiemEntity.UPDATED_TIME = DateTime.Now;
                danhSachTreTiemEntity.UPDATED_USER = userId;
                danhSachTreTiemBusiness.Update(danhSachTreTiemEntity);

                if (theoDoiSauTiemDto.PHAN_UNG_TIEM == 1)
                {
                    // cập nhật lịch sử phản ứng
                    LICH_SU_PHAN_UNG_TIEM lichSuPhanUngTiemEntity = await lichSuPhanUngTiemBusiness.Query.Where(o => o.ID == theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID && o.DELETED == 0 && o.CO_SO_ID == coSoId).FirstOrDefaultAsync();
                    if (lichSuPhanUngTiemEntity != null)
                    {
                        lichSuPhanUngTiemEntity.NOI_DUNG_XU_TRI = theoDoiSauTiemDto.NOI_DUNG_XU_TRI;
                        lichSuPhanUngTiemEntity.CLASSIFICATION = theoDoiSauTiemDto.CLASSIFICATION;
                        lichSuPhanUngTiemEntity.ADEFLAG = theoDoiSauTiemDto.ADEFLAG;
                        lichSuPhanUngTiemEntity.ADEWHO_COMMENT = theoDoiSauTiemDto.ADEWHO_COMMENT;
                        lichSuPhanUngTiemEntity.ADEWHO_TERM_N_CODE = theoDoiSauTiemDto.ADEWHO_TERM_N_CODE;
                        lichSuPhanUngTiemEntity.LIEU_DUNG = theoDoiSauTiemDto.LIEU_DUNG;
                        lichSuPhanUngTiemEntity.SO_LO = theoDoiSauTiemDto.SO_LO;
                        lichSuPhanUngTiemEntity.TINH_TRANG_LC = theoDoiSauTiemDto.TINH_TRANG_LC;
                        lichSuPhanUngTiemEntity.UPDATED_TIME = DateTime.Now;
                        lichSuPhanUngTiemEntity.UPDATED_USER = userId;
                        lichSuPhanUngTiemBusiness.Update(lichSuPhanUngTiemEntity);
                    }
                }
                // There is no prior delete here because a new follow-up has no treatment rows yet.
                if (theoDoiSauTiemDto.XU_TRI_SAU_TIEM != null)
                {
                    // cập nhật xử trí sau tiêm

                    foreach (var xuTriSauTiem in theoDoiSauTiemDto.XU_TRI_SAU_TIEM)
                    {
                        XU_TRI_SAU_TIEM xuTriSauTiemEntity = new XU_TRI_SAU_TIEM();
                        xuTriSauTiemEntity.NOI_XU_TRI_ID = xuTriSauTiem.NOI_XU_TRI_ID;
                        xuTriSauTiemEntity.CACH_XU_TRI = xuTriSauTiem.CACH_XU_TRI;
                        xuTriSauTiemEntity.DANH_SACH_TRE_TIEM_ID = danh_sach_tre_tiem_id;
                        xuTriSauTiemEntity.KE_HOACH_TIEM_ID = ke_hoach_tiem_id;
                        xuTriSauTiemEntity.THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.ID;
                        xuTriSauTiemEntity.CO_SO_ID = coSoId;
                        await xuTriSauTiemBusiness.InsertAsync(xuTriSauTiemEntity);
                    }
                }
                // Unlike the edit branch, existing symptom rows under the same history ID or
                // SOLOSAUTIEM are not cleared here, so these rows are added alongside any already
                // stored.
                if (theoDoiSauTiemDto.TINH_TRANG_LC == 1)
                {
                    if (theoDoiSauTiemDto.SAU_TIEM_VACXIN != null)
                    {
                        foreach (var sau_tiem in theoDoiSauTiemDto.SAU_TIEM_VACXIN)
                        {
                            LS_DANH_SACH_TRE_PHAN_UNG ls_danh_sach_tre_phan_ung = new LS_DANH_SACH_TRE_PHAN_UNG();
                            // The link is chosen exactly as in the edit branch: the history ID
                            // when positive, otherwise SOLOSAUTIEM.
                            ls_danh_sach_tre_phan_ung.LICH_SU_PHAN_UNG_ID = theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID > 0 ? theoDoiSauTiemDto.LICH_SU_PHAN_UNG_TIEM_ID : theoDoiSauTiemDto.SOLOSAUTIEM;
                            ls_danh_sach_tre_phan_ung.NGAY = sau_tiem.NGAY;
                            ls_danh_sach_tre_phan_ung.MA_ICD = sau_tiem.MA_ICD;
                            ls_danh_sach_tre_phan_ung.NOI_DUNG_ICD = sau_tiem.NOI_DUNG_ICD;
                            lichSuPhanUngTiemBusiness.DBContext.LS_DANH_SACH_TRE_PHAN_UNG.Add(ls_danh_sach_tre_phan_ung);
                        }
                    }
                }
                // The commit covers the inserted follow-up and every row written after it in this
                // branch.
                await CommitTransactionAsync();
                return;
            }
        }
    }
}

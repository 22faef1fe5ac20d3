/*
 * Records, edits, soft-deletes and reads a person's vaccination doses together with the reactions
 * and treatment noted after each injection. The three write methods follow one sequence: find the
 * active person, parse input dates, save a THEO_DOI_SAU_TIEM follow-up row to get its id, then
 * write reaction rows to LICH_SU_PHAN_UNG_SAU_TIEM and treatment rows to XU_TRI_SAU_TIEM under
 * that id. XemChiTiet and XemLichSuTiemVacxin rebuild the same PhanUngSauTiemBO shape from those
 * rows. Writers and readers must therefore agree on the reaction codes 1, 4, 7 and 14, the
 * treatment place id 6 and the "HH:mm dd/MM/yyyy" text format. Queries go through the shared
 * context field, Oracle raw SQL and Dapper helpers, while row saves go through business objects
 * obtained from GetBusiness. XoaLichSuTiem soft-deletes a dose and then asks LichSuTiem2Business
 * to renumber the person's doses, and the KiemTra methods only read.
 */
using Business.CommonBusiness;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Model.TCMR;
using DAL;
using Business.CommonBusiness.NiisBO;
using Newtonsoft.Json;
using DAL.Repository;
 
using Business.Exceptions;
using Payment.Utility;
using Dapper;
using Oracle.ManagedDataAccess.Client;
using System.Data.OleDb;
using System.Transactions;
using System.Dynamic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;




using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Q = System.Linq.Queryable;
using Z.EntityFramework.Plus;
using System.Data.Entity.Core.EntityClient;
using System.ComponentModel.DataAnnotations.Schema;
using Business.CommonBusiness.KeHoachTiem;
using LichSuTiemKhangNguyenBO = Business.CommonBusiness.NiisBO.LichSuTiemKhangNguyenBO;
using KhangNguyenBO = Business.CommonBusiness.NiisBO.KhangNguyenBO;
using Business.CommonHelper;
using KetQuaPhanUngSauTiem = Business.CommonBusiness.NiisBO.KetQuaPhanUngSauTiem;
using NoiXuTriSauTiemBO = Business.CommonBusiness.NiisBO.NoiXuTriSauTiemBO;
using PhanUngKhacBO = Business.CommonBusiness.NiisBO.PhanUngKhacBO;
using PhanUngNangBO = Business.CommonBusiness.NiisBO.PhanUngNangBO;
using PhanUngThongThuongBO = Business.CommonBusiness.NiisBO.PhanUngThongThuongBO;

namespace Business.Business.NiisBusiness
{
    /// <summary>
    /// Business layer for LICH_SU_TIEM_2 rows. Its methods query the context field directly and
    /// hand row saves to sibling business objects from GetBusiness, so one method call can touch
    /// several tables.
    /// </summary>
    public class NiisLichSuTiemBusiness : GenericBussiness<LICH_SU_TIEM_2>
    {
        /// <summary>
        /// The base constructor receives null, and the context argument (or a fresh Entities when
        /// none is passed) goes only to the repository built below.
        /// </summary>
        public NiisLichSuTiemBusiness(Entities context = null) : base(null)
        {
            // With no caller-supplied context, a new Entities instance is created, so this object
            // does not share a unit of work with its caller.
            if (context == null)
                context = new Entities();
            // The repository is bound to LICH_SU_TIEM_2 through whichever context was chosen
            // above.
            repository = new GenericRepository<LICH_SU_TIEM_2>(context);
        }

        /// <summary>
        /// Thêm lịch sử tiêm
        /// Duyệt lịch tiêm
        /// Thao tác tiêm chủng
        /// </summary>
        /// <param name="lichSuTiemVacxinBO"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        /// <summary>
        /// Writes back a row this class's context has loaded.
        /// </summary>
        private Task UpdateAsync(LICH_SU_TIEM_2 entity)
        {
            // Setting the state to Modified attaches the entity if it is detached and marks every
            // scalar property as changed. The UPDATE therefore writes all columns of the row, not
            // only the one the caller edited.
            context.Entry(entity).State = EntityState.Modified;
            // SaveChangesAsync commits every pending change in this context, not just this entity,
            // so anything else already tracked is written in the same call.
            return context.SaveChangesAsync();
        }

        /// <summary>
        /// Adds a dose for an active person and returns the new LICH_SU_TIEM_ID. The steps are:
        /// find the person, overwrite the date on a matching dose, check the facility type, write
        /// follow-up and reaction rows, then insert the dose. The matching dose's new date is
        /// committed before the LOAI_CO_SO check, so a rejected facility type still leaves that
        /// date change saved. A missing person throws a plain Exception, whereas bad facility or
        /// reaction types throw UserFriendlyException.
        /// </summary>
        public async Task<decimal> ThemLichSuTiem(LichSuTiemVacxinBO lichSuTiemVacxinBO, decimal userId)
        {
            // Only an active person matches. The id comes from the business object, not from a
            // person code as in CapNhatPhanUngSauTiem.
            var doiTuong = await context.DOI_TUONG_2.FirstOrDefaultAsync(x => x.DOI_TUONG_2_ID == lichSuTiemVacxinBO.DOI_TUONG_ID && x.IS_ACTIVE == Constants.IS_ACTIVE);
            // A person id that is absent or inactive stops the method before any row is read or
            // written.
            if (doiTuong == null)
                throw new Exception("Đối tượng có mã " + lichSuTiemVacxinBO.DOI_TUONG_ID + " không tồn tại hoặc đã bị xóa");

            // An existing record with the same person, vaccine and dose number gets its injection
            // date overwritten with the new date. A new record is still inserted afterwards, so
            // that dose ends up with two rows. This lookup does not filter on IS_ACTIVE, so a
            // soft-deleted row can also be matched.
            var lichSuTiemUpdateNgayTiem = context.LICH_SU_TIEM_2.FirstOrDefault(x =>
                x.DOI_TUONG_ID == doiTuong.DOI_TUONG_2_ID
                && x.VACXIN_ID == lichSuTiemVacxinBO.VACXIN_ID
                && x.THU_TU_MUI_TIEM == lichSuTiemVacxinBO.THU_TU_MUI_TIEM);

            // The helper business objects are fetched up front, because the reaction, treatment
            // and dose saves below all go through them rather than through the context.
            LichSuTiem2Business lichSuTiemBs = GetBusiness<LichSuTiem2Business>();
            LichSuPhanUngTiemBusiness lichSuPhanUngTiemBs = GetBusiness<LichSuPhanUngTiemBusiness>();
            XuTriSauTiemBusiness xuTriSauTiemBs = GetBusiness<XuTriSauTiemBusiness>();
            // NGAY_TIEM must use the format "HH:mm dd/MM/yyyy", for example "14:30 05/03/2021".
            // Any other format throws a FormatException before anything is saved.
            var ngayTiem = DateTime.ParseExact(lichSuTiemVacxinBO.NGAY_TIEM, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // When no dose of the same vaccine and dose number exists, nothing is overwritten and
            // only the insert below happens.
            if (lichSuTiemUpdateNgayTiem != null)
            {
                // The parsed time of the new dose replaces the old one. For example, an existing
                // dose 2 of the same vaccine moves to "14:30 05/03/2021" when the new one carries
                // that date.
                lichSuTiemUpdateNgayTiem.NGAY_TIEM = ngayTiem;
                // This save is awaited and committed at once, before any of the follow-up rows
                // below exist.
                await UpdateAsync(lichSuTiemUpdateNgayTiem);
            }

            // Stays null only until the facility-type check below. Every path past that check
            // either assigns it or throws.
            LICH_SU_TIEM_2 lichSuTiemInsert = null;
            // LOAI_CO_SO must be 0, 1 or 2, and all three branches build the same entity. Any
            // other value is rejected before any follow-up row is written.
            if (lichSuTiemVacxinBO.LOAI_CO_SO == 0)
            {
                // NGAY_TAO takes the server's local clock. TRANG_THAI is cast to short, so the
                // caller's status is stored as sent.
                lichSuTiemInsert = new LICH_SU_TIEM_2()
                {
                    DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID,
                    VACXIN_ID = lichSuTiemVacxinBO.VACXIN_ID,
                    NGAY_TIEM = ngayTiem,
                    NGUOI_TAO = userId,
                    NGAY_TAO = DateTime.Now,
                    THU_TU_MUI_TIEM = lichSuTiemVacxinBO.THU_TU_MUI_TIEM,
                    TRANG_THAI_MUI_TIEM = (short)lichSuTiemVacxinBO.TRANG_THAI,
                    LOAI_CO_SO_TIEM = lichSuTiemVacxinBO.LOAI_CO_SO,
                    CO_SO_ID = lichSuTiemVacxinBO.CO_SO_ID,
                    DIA_DIEM_TIEM_KHAC = lichSuTiemVacxinBO.DIA_DIEM_TIEM_KHAC,
                    SEO = lichSuTiemVacxinBO.SEO,
                    VGBSS_24H = lichSuTiemVacxinBO.TRUOC_24H,
                    LO_VACXIN = lichSuTiemVacxinBO.LO_VACXIN,
                    DONG_VACXIN = lichSuTiemVacxinBO.DONG_VACXIN,
                    HINH_THUC_TIEM_CHUNG = lichSuTiemVacxinBO.HINH_THUC_TIEM_CHUNG,
                    IS_ACTIVE = Constants.IS_ACTIVE
                };
            }
            else if (lichSuTiemVacxinBO.LOAI_CO_SO == 1 || lichSuTiemVacxinBO.LOAI_CO_SO == 2)
            {
                // Same field mapping as the branch for type 0, so a change to one branch needs the
                // same change here.
                lichSuTiemInsert = new LICH_SU_TIEM_2()
                {
                    DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID,
                    VACXIN_ID = lichSuTiemVacxinBO.VACXIN_ID,
                    NGAY_TIEM = ngayTiem,
                    NGUOI_TAO = userId,
                    NGAY_TAO = DateTime.Now,
                    THU_TU_MUI_TIEM = lichSuTiemVacxinBO.THU_TU_MUI_TIEM,
                    TRANG_THAI_MUI_TIEM = (short)lichSuTiemVacxinBO.TRANG_THAI,
                    LOAI_CO_SO_TIEM = lichSuTiemVacxinBO.LOAI_CO_SO,
                    CO_SO_ID = lichSuTiemVacxinBO.CO_SO_ID,
                    DIA_DIEM_TIEM_KHAC = lichSuTiemVacxinBO.DIA_DIEM_TIEM_KHAC,
                    SEO = lichSuTiemVacxinBO.SEO,
                    VGBSS_24H = lichSuTiemVacxinBO.TRUOC_24H,
                    LO_VACXIN = lichSuTiemVacxinBO.LO_VACXIN,
                    DONG_VACXIN = lichSuTiemVacxinBO.DONG_VACXIN,
                    HINH_THUC_TIEM_CHUNG = lichSuTiemVacxinBO.HINH_THUC_TIEM_CHUNG,
                    IS_ACTIVE = Constants.IS_ACTIVE
                };
            }
            else
            {
                // Thrown after the date overwrite above has already been committed, but before any
                // follow-up, reaction or dose row is created.
                throw new UserFriendlyException("Thông tin cơ sở nơi tiêm không hợp lệ");
            }

            // This business object saves the follow-up row, and saving it is what produces the id
            // the reaction rows need.
            TheoDoiSauTiemBusiness theoDoiSauTiemBs = GetBusiness<TheoDoiSauTiemBusiness>();
            // Remains null on the LOAI_PHAN_UNG 1 path. That null is what leaves the dose without
            // a follow-up link when it is inserted.
            THEO_DOI_SAU_TIEM theoDoiSauTiemEntity = null;
            // LOAI_PHAN_UNG 1 means no reaction. With value 1, no follow-up row is created and the
            // dose keeps a null THEO_DOI_SAU_TIEM_ID. Values 2, 3 and 4 create a follow-up row
            // plus detail rows, and any other value throws.
            if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM != null && lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG != 1)
            {
                // The follow-up row carries the person id but no dose id. The link runs only from
                // the dose to the follow-up, through THEO_DOI_SAU_TIEM_ID.
                theoDoiSauTiemEntity = new THEO_DOI_SAU_TIEM()
                {
                    IS_ACTIVE = Constants.IS_ACTIVE,
                    NGUOI_TAO = userId,
                    NGAY_TAO = DateTime.Now,
                    DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID
                };
                // The follow-up row must be saved first so that its generated id exists before the
                // reaction rows are built with it.
                theoDoiSauTiemBs.Save(theoDoiSauTiemEntity);
                // The same id is assigned again just before the dose is saved, from the same
                // entity, so the two assignments always agree.
                lichSuTiemInsert.THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID;

                // LOAI_PHAN_UNG 2 is the ordinary group. PHAN_UNG_THONG_THUONG and its KET_QUA
                // list must be non-null here, or the loop throws after the follow-up row is
                // already saved.
                if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 2)
                {
                    // Each selected result becomes one row. All rows parse the same NGAY_PHAN_UNG
                    // string, so they share one date, which the readers rely on when they take the
                    // first row's date for the group.
                    foreach (var item in lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA)
                    {
                        // PHAN_UNG_ID holds the result code as sent, and the readers later join it
                        // to PHAN_UNG_SAU_TIEM to find its parent group and description.
                        var lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                        {
                            PHAN_UNG_ID = item.MA_KET_QUA,
                            THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                            NGAY_PHAN_UNG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                            IS_ACTIVE = 0
                        };
                        // Reaction code 7 is the "other" entry among ordinary reactions, and only
                        // that code keeps the free-text description.
                        if (item.MA_KET_QUA == 7)
                        {
                            // For any code other than 7, KET_QUA_KHAC is dropped even if the
                            // caller filled it in.
                            lichSuPhanUngTiemEntity.PHAN_UNG_KHAC = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA_KHAC;
                        }

                        // Each reaction row is saved on its own call, so a parse failure part-way
                        // through leaves the earlier rows saved.
                        lichSuPhanUngTiemBs.Save(lichSuPhanUngTiemEntity);
                    }
                }
                else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 3)
                {
                    // LOAI_PHAN_UNG 3 is the severe group, which requires PHAN_UNG_NANG and its
                    // KET_QUA list to be non-null.
                    foreach (var item in lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA)
                    {
                        // Built like the ordinary rows, but the date comes from
                        // PHAN_UNG_NANG.NGAY_PHAN_UNG.
                        var lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                        {
                            PHAN_UNG_ID = item.MA_KET_QUA,
                            THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                            NGAY_PHAN_UNG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                            IS_ACTIVE = 0
                        };

                        // Reaction code 14 is the "other" entry among severe reactions, and only
                        // that code keeps the free-text description.
                        if (item.MA_KET_QUA == 14)
                        {
                            // Only code 14 keeps the free text. It lands in PHAN_UNG_KHAC, the
                            // same column the ordinary code 7 uses.
                            lichSuPhanUngTiemEntity.PHAN_UNG_KHAC = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA_KHAC;
                        }
                        // All severe result rows are saved before the treatment row, and each save
                        // is a separate call.
                        lichSuPhanUngTiemBs.Save(lichSuPhanUngTiemEntity);
                    }

                    // XU_TRI_SAU_TIEM 1 means treatment was given, and only then are the treatment
                    // places and methods stored. A treatment row is saved in both branches.
                    if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.XU_TRI_SAU_TIEM == 1)
                    {
                        // The treatment row always records status, history, treating person and
                        // reporter. Places and methods are added only when places are supplied
                        // below.
                        XU_TRI_SAU_TIEM xuTriSauTiemEntity = new XU_TRI_SAU_TIEM()
                        {
                            THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                            IS_ACTIVE = 0,
                            TINH_TRANG = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI,
                            TIEN_SU = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TIEN_SU_BENH_TAT,
                            NGUOI_XU_TRI = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_XU_TRI,
                            NGUOI_BAO_CAO = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_BAO_CAO
                        };

                        // A death date is parsed only for the death status, and a free-text status
                        // is kept only for the "other" status.
                        if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.TU_VONG)
                        {
                            // The death date uses "dd/MM/yyyy" with no time, for example
                            // "05/03/2021". Any other form throws FormatException after the
                            // reaction rows are already saved.
                            xuTriSauTiemEntity.NGAY_TU_VONG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_TU_VONG, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.KHAC)
                        {
                            // The free-text status description is kept only for the KHAC status
                            // and is ignored for every other status.
                            xuTriSauTiemEntity.MO_TA_TINH_TRANG = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI;
                        }

                        // If XU_TRI_SAU_TIEM is 1 but the place list is null or empty, NOI_XU_TRI
                        // and CACH_XU_TRI stay null. XemChiTiet and XemLichSuTiemVacxin then read
                        // that row back with XU_TRI_SAU_TIEM 0.
                        if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI != null && lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI.Count > 0)
                        {
                            // Places are stored twice. NOI_XU_TRI holds the ids joined by commas,
                            // for example "2,6". CACH_XU_TRI holds a JSON array of {NOIXUTRIID,
                            // CACHXUTRI} objects, which XemChiTiet and XemLichSuTiemVacxin parse
                            // back.
                            xuTriSauTiemEntity.NOI_XU_TRI = string.Join(",", lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI.Select(x => x.NOI_XU_TRI_ID).ToArray());
                            // For places 2 and 6 the text looks like
                            // [{"NOIXUTRIID":2,"CACHXUTRI":"..."},{"NOIXUTRIID":6,"CACHXUTRI":"..."}].
                            // The readers rely on exactly these two property names.
                            xuTriSauTiemEntity.CACH_XU_TRI = JsonConvert.SerializeObject(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI.Select(x => new { NOIXUTRIID = x.NOI_XU_TRI_ID, CACHXUTRI = x.CACH_XU_TRI }).ToArray());

                            // Place id 6 keeps its free-text name in NOI_XU_TRI_KHAC. The read
                            // methods use that text instead of CACHXUTRI for this id.
                            var noiXuTriKhac = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI.FirstOrDefault(x => x.NOI_XU_TRI_ID == 6);
                            // With no place 6 in the list, NOI_XU_TRI_KHAC stays null.
                            if (noiXuTriKhac != null)
                            {
                                // TEN_NOI_XU_TRI is read only for place 6. For every other place,
                                // only the id and CACH_XU_TRI are kept.
                                xuTriSauTiemEntity.NOI_XU_TRI_KHAC = noiXuTriKhac.TEN_NOI_XU_TRI;
                            }
                        }
                        // Exactly one treatment row is written per severe reaction save.
                        xuTriSauTiemBs.Save(xuTriSauTiemEntity);
                    }
                    else
                    {
                        // Treatment not given: places and methods are left null, which is what
                        // makes the readers report XU_TRI_SAU_TIEM 0.
                        XU_TRI_SAU_TIEM xuTriSauTiemEntity = new XU_TRI_SAU_TIEM()
                        {
                            THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                            IS_ACTIVE = 0,
                            TINH_TRANG = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI,
                            TIEN_SU = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TIEN_SU_BENH_TAT,
                            NGUOI_XU_TRI = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_XU_TRI,
                            NGUOI_BAO_CAO = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_BAO_CAO
                        };

                        // Death-date handling is identical to the treated branch, so a death
                        // status still needs NGAY_TU_VONG in "dd/MM/yyyy".
                        if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.TU_VONG)
                        {
                            xuTriSauTiemEntity.NGAY_TU_VONG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_TU_VONG, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.KHAC)
                        {
                            // The description for the KHAC status is stored the same way whether
                            // or not treatment was given.
                            xuTriSauTiemEntity.MO_TA_TINH_TRANG = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI;
                        }
                        // The row is saved with no NOI_XU_TRI, which keeps it distinct from the
                        // treated case on read.
                        xuTriSauTiemBs.Save(xuTriSauTiemEntity);
                    }
                }
                else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 4)
                {
                    //Phản ứng khác
                    LICH_SU_PHAN_UNG_SAU_TIEM lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                    {
                        PHAN_UNG_ID = 4,
                        THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                        NGAY_PHAN_UNG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                        IS_ACTIVE = 0,
                        GHI_CHU = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC.GHI_CHU
                    };
                    // One row with the fixed PHAN_UNG_ID 4 represents the whole "other" reaction.
                    // The caller's note goes into GHI_CHU.
                    lichSuPhanUngTiemBs.Save(lichSuPhanUngTiemEntity);
                }
                else throw new UserFriendlyException("Loại phản ứng sau tiêm không hợp lệ");
            }
            else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM == null)
            {
                // No payload at all is handled differently from LOAI_PHAN_UNG 1. It creates a
                // follow-up row with one PHAN_UNG_ID 1 row, whereas LOAI_PHAN_UNG 1 creates
                // nothing. XemChiTiet reads the first case back as LOAI_PHAN_UNG 1 and leaves
                // PHAN_UNG_SAU_TIEM null for the second.
                theoDoiSauTiemEntity = new THEO_DOI_SAU_TIEM()
                {
                    IS_ACTIVE = Constants.IS_ACTIVE,
                    NGUOI_TAO = userId,
                    NGAY_TAO = DateTime.Now,
                    DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID
                };
                // Saved first so that its id exists for the PHAN_UNG_ID 1 row below.
                theoDoiSauTiemBs.Save(theoDoiSauTiemEntity);

                // PHAN_UNG_ID 1 is the marker both readers test for to report "no reaction". It
                // has no date.
                LICH_SU_PHAN_UNG_SAU_TIEM lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                {
                    PHAN_UNG_ID = 1,
                    THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                    IS_ACTIVE = 0
                };
                // This is the last follow-up write before the dose row itself is inserted.
                lichSuPhanUngTiemBs.Save(lichSuPhanUngTiemEntity);
            }

            // This is null when LOAI_PHAN_UNG is 1, because no follow-up row was created in that
            // case.
            lichSuTiemInsert.THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity?.THEO_DOI_SAU_TIEM_ID;
            // The dose is inserted last, after every follow-up row, and its generated id is read
            // back straight after this call.
            lichSuTiemBs.Save(lichSuTiemInsert);
            // The id of the new record is returned, and it is available only after Save has
            // inserted the row.
            return lichSuTiemInsert.LICH_SU_TIEM_ID;
        }

        /// <summary>
        /// This updates the record with the given LICH_SU_TIEM_ID, or creates a new one if no active
        /// row has that id; the database numbers the new row, and its id is written back to
        /// LICH_SU_TIEM_ID. LICH_SU_TIEM_ID must have a value, otherwise .Value throws.
        /// </summary>
        public async Task<decimal> CapNhatLichSuTiem(LichSuTiemVacxinBO lichSuTiemVacxinBO, decimal userId)
        {
            #region Tiếp nhận đối tượng
            // Same person check as ThemLichSuTiem. It is done by id, and only an active person is
            // accepted.
            var doiTuong = await context.DOI_TUONG_2.FirstOrDefaultAsync(x => 
                x.DOI_TUONG_2_ID == lichSuTiemVacxinBO.DOI_TUONG_ID 
                && x.IS_ACTIVE == Constants.IS_ACTIVE);

            // Nothing has been written yet when this throws.
            if (doiTuong == null)
                throw new Exception("Đối tượng có mã " + lichSuTiemVacxinBO.DOI_TUONG_ID + " không tồn tại hoặc đã bị xóa");
            #endregion

            // The dose to edit must be active, have the given id and belong to this person. A dose
            // of another person with the same id is not found, and the method then takes the
            // insert path.
            var lichSuTiemAdd = await context.LICH_SU_TIEM_2.FirstOrDefaultAsync(x =>
                 x.IS_ACTIVE == Constants.IS_ACTIVE
                 && x.LICH_SU_TIEM_ID == lichSuTiemVacxinBO.LICH_SU_TIEM_ID
                 && x.DOI_TUONG_ID == doiTuong.DOI_TUONG_2_ID);

            // The date is overwritten only on another active record with the same vaccine and dose
            // number. The record being edited is excluded by its id.
            var lichSuTiemUpdateNgayTiem = await context.LICH_SU_TIEM_2.FirstOrDefaultAsync(x =>
                x.IS_ACTIVE == Constants.IS_ACTIVE &&
                x.DOI_TUONG_ID == doiTuong.DOI_TUONG_2_ID &&
                x.VACXIN_ID == lichSuTiemVacxinBO.VACXIN_ID &&
                x.THU_TU_MUI_TIEM == lichSuTiemVacxinBO.THU_TU_MUI_TIEM &&
                x.LICH_SU_TIEM_ID != lichSuTiemVacxinBO.LICH_SU_TIEM_ID);

            // The date is parsed after both lookups but before any write, so a bad format throws
            // with nothing changed.
            var ngayTiem = DateTime.ParseExact(lichSuTiemVacxinBO.NGAY_TIEM, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // This is committed at once through UpdateAsync, ahead of the insert or update below.
            if (lichSuTiemUpdateNgayTiem != null)
            {
                lichSuTiemUpdateNgayTiem.NGAY_TIEM = ngayTiem;
                await UpdateAsync(lichSuTiemUpdateNgayTiem);
            }

            // The insert path is taken when the id names no active dose of this person, for
            // example one that was soft-deleted.
            if (lichSuTiemAdd == null)
            {
                // The caller's id is set here, but the database numbers the row on insert. The
                // row is always marked as administered (DA_TIEM), whatever TRANG_THAI the caller
                // sent. Reaction details are not written on this path, only the follow-up row.
                var lichSuTiemInsert = new LICH_SU_TIEM_2()
                {
                    LICH_SU_TIEM_ID =  lichSuTiemVacxinBO.LICH_SU_TIEM_ID.Value,
                    DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID,
                    VACXIN_ID = lichSuTiemVacxinBO.VACXIN_ID,
                    NGAY_TIEM = ngayTiem,
                    NGUOI_TAO = userId,
                    NGAY_TAO = DateTime.Now,
                    THU_TU_MUI_TIEM = lichSuTiemVacxinBO.THU_TU_MUI_TIEM,
                    TRANG_THAI_MUI_TIEM = (short)UIConstant.TRANG_THAI_MUI_TIEM.DA_TIEM,
                    LOAI_CO_SO_TIEM = lichSuTiemVacxinBO.LOAI_CO_SO,
                    CO_SO_ID = lichSuTiemVacxinBO.CO_SO_ID,
                    DIA_DIEM_TIEM_KHAC = lichSuTiemVacxinBO.DIA_DIEM_TIEM_KHAC,
                    SEO = lichSuTiemVacxinBO.SEO,
                    VGBSS_24H = lichSuTiemVacxinBO.TRUOC_24H,
                    LO_VACXIN = lichSuTiemVacxinBO.LO_VACXIN,
                    HINH_THUC_TIEM_CHUNG = lichSuTiemVacxinBO.HINH_THUC_TIEM_CHUNG,
                    IS_ACTIVE = Constants.IS_ACTIVE
                };

                // Only the follow-up row is created here. The reaction payload itself is not
                // written on this path.
                TheoDoiSauTiemBusiness theoDoiSauTiemBs = GetBusiness<TheoDoiSauTiemBusiness>();
                // For a null payload or LOAI_PHAN_UNG 1, no follow-up row is created and the new
                // dose's THEO_DOI_SAU_TIEM_ID stays null.
                if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM != null && lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG != 1)
                {
                    THEO_DOI_SAU_TIEM theoDoiSauTiemEntity = new THEO_DOI_SAU_TIEM()
                    {
                        IS_ACTIVE = Constants.IS_ACTIVE,
                        NGUOI_TAO = userId,
                        NGAY_TAO = DateTime.Now,
                        DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID
                    };
                    // The follow-up row is saved through its business object before the dose is
                    // added, so its id is ready to link.
                    theoDoiSauTiemBs.Save(theoDoiSauTiemEntity);
                    // Links the new dose to the follow-up row saved just above.
                    lichSuTiemInsert.THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID;
                }
         
                // The row is saved here, and the id the database gave it replaces the one
                // supplied, so the caller reads back the new row.
                context.LICH_SU_TIEM_2.Add(lichSuTiemInsert);
                // This save commits the new dose and anything else the context is tracking.
                await context.SaveChangesAsync();
                // The caller's business object now carries the database id, and the return
                // statement reads it from there.
                lichSuTiemVacxinBO.LICH_SU_TIEM_ID = lichSuTiemInsert.LICH_SU_TIEM_ID;
            }
            else
            {
                // The lookup already matched on this id, so this assignment leaves the key
                // unchanged.
                lichSuTiemAdd.LICH_SU_TIEM_ID = lichSuTiemVacxinBO.LICH_SU_TIEM_ID.Value;
                // The person, vaccine, date and dose number are all replaced from the business
                // object, which can move the dose to another vaccine or dose number.
                lichSuTiemAdd.DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID;
                lichSuTiemAdd.VACXIN_ID = lichSuTiemVacxinBO.VACXIN_ID;
                lichSuTiemAdd.NGAY_TIEM = ngayTiem;
                // Creator and creation time take the editing user and the current time.
                lichSuTiemAdd.NGUOI_TAO = userId;
                lichSuTiemAdd.NGAY_TAO = DateTime.Now;
                lichSuTiemAdd.THU_TU_MUI_TIEM = lichSuTiemVacxinBO.THU_TU_MUI_TIEM;
                // Editing always resets the status to administered. NGUOI_TAO and NGAY_TAO are
                // also overwritten, and NGUOI_TAO is the field that controls who may delete the
                // record.
                lichSuTiemAdd.TRANG_THAI_MUI_TIEM = (short)UIConstant.TRANG_THAI_MUI_TIEM.DA_TIEM;
                // The facility fields are copied without the 0, 1 or 2 check that ThemLichSuTiem
                // applies.
                lichSuTiemAdd.LOAI_CO_SO_TIEM = lichSuTiemVacxinBO.LOAI_CO_SO;
                lichSuTiemAdd.CO_SO_ID = lichSuTiemVacxinBO.CO_SO_ID;
                lichSuTiemAdd.DIA_DIEM_TIEM_KHAC = lichSuTiemVacxinBO.DIA_DIEM_TIEM_KHAC;
                lichSuTiemAdd.SEO = lichSuTiemVacxinBO.SEO;
                lichSuTiemAdd.VGBSS_24H = lichSuTiemVacxinBO.TRUOC_24H;
                lichSuTiemAdd.LO_VACXIN = lichSuTiemVacxinBO.LO_VACXIN;
                lichSuTiemAdd.HINH_THUC_TIEM_CHUNG = lichSuTiemVacxinBO.HINH_THUC_TIEM_CHUNG;
                // The row is kept active, because the lookup only returns active rows.
                lichSuTiemAdd.IS_ACTIVE = Constants.IS_ACTIVE;

                // Captured before any branch so that the deletes and inserts below use one
                // follow-up id for this dose.
                var theoDoiSauTiemId = lichSuTiemAdd.THEO_DOI_SAU_TIEM_ID;
                LichSuPhanUngTiemBusiness lichSuPhanUngTiemBs = GetBusiness<LichSuPhanUngTiemBusiness>();

                XuTriSauTiemBusiness xuTriSauTiemBs = GetBusiness<XuTriSauTiemBusiness>();

                TheoDoiSauTiemBusiness theoDoiSauTiemBs = GetBusiness<TheoDoiSauTiemBusiness>();
                // A dose that already has a follow-up keeps it, and only its edit stamp changes.
                // Otherwise a new follow-up is created and linked.
                if (theoDoiSauTiemId.HasValue)
                {
                    // This lookup requires the follow-up to be active as well as to match the id.
                    var theoDoiSauTiemEntity = await context.THEO_DOI_SAU_TIEM
                        .FirstOrDefaultAsync(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemId);
                    // This assumes the linked follow-up row is still active. If it has been
                    // deactivated, the lookup returns null and this line throws.
                    theoDoiSauTiemEntity.NGAY_SUA = DateTime.Now;
                    // NGUOI_SUA records the editing user on the follow-up. The dose row itself has
                    // no such field set here.
                    theoDoiSauTiemEntity.NGUOI_SUA = userId;
                    // The follow-up's edit stamp is saved before its old detail rows are deleted.
                    theoDoiSauTiemBs.Save(theoDoiSauTiemEntity);
                }
                else
                {
                    // A dose with no follow-up gets one here, created for the same person.
                    THEO_DOI_SAU_TIEM theoDoiSauTiemEntity = new THEO_DOI_SAU_TIEM()
                    {
                        IS_ACTIVE = Constants.IS_ACTIVE,
                        NGUOI_TAO = userId,
                        NGAY_TAO = DateTime.Now,
                        DOI_TUONG_ID = doiTuong.DOI_TUONG_2_ID
                    };
                    // The row is saved before the link is set so that its generated id is known.
                    theoDoiSauTiemBs.Save(theoDoiSauTiemEntity);
                    // Links the dose to the new follow-up. This link is written by the
                    // SaveChangesAsync at the end of this branch.
                    lichSuTiemAdd.THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID;
                    // The local id is refreshed so that the deletes and inserts below target the
                    // follow-up row created just now.
                    theoDoiSauTiemId = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID;
                }

                // Existing reaction rows and treatment rows for this follow-up are removed before
                // the rebuild. An update therefore replaces them completely and never adds to
                // them. This is a direct delete query, so it does not wait for SaveChanges.
                await context.LICH_SU_PHAN_UNG_SAU_TIEM
                    .Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE &&
                        x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemId)
                    .DeleteFromQueryAsync().ConfigureAwait(false);

                // Treatment rows for the same follow-up are cleared in the same way as the
                // reaction rows, so a switch from severe to ordinary leaves no stale treatment
                // behind.
                await context.XU_TRI_SAU_TIEM
                    .Where(x =>
                        x.IS_ACTIVE == Constants.IS_ACTIVE &&
                        x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemId)
                    .DeleteFromQueryAsync().ConfigureAwait(false);
                // The rebuild below repeats ThemLichSuTiem's rules, except that every row is keyed
                // by theoDoiSauTiemId instead of a new follow-up entity.
                if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM != null && lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG != 1)
                {
                    // Ordinary group: one row per selected result, all with the same parsed date.
                    if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 2)
                    {
                        foreach (var item in lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA)
                        {
                            var lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                            {
                                PHAN_UNG_ID = item.MA_KET_QUA,
                                THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemId,
                                NGAY_PHAN_UNG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                IS_ACTIVE = 0
                            };
                            // Result 7 keeps KET_QUA_KHAC, as it does on insert.
                            if (item.MA_KET_QUA == 7)
                            {
                                lichSuPhanUngTiemEntity.PHAN_UNG_KHAC = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA_KHAC;
                            }
                            lichSuPhanUngTiemBs.Save(lichSuPhanUngTiemEntity);
                        }
                    }
                    else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 3)
                    {
                        foreach (var item in lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA)
                        {
                            var lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                            {
                                PHAN_UNG_ID = item.MA_KET_QUA,
                                THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemId,
                                NGAY_PHAN_UNG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                IS_ACTIVE = 0
                            };
                            // Result 14 keeps the severe free text in PHAN_UNG_KHAC.
                            if (item.MA_KET_QUA == 14)
                            {
                                lichSuPhanUngTiemEntity.PHAN_UNG_KHAC = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA_KHAC;
                            }
                            lichSuPhanUngTiemBs.Save(lichSuPhanUngTiemEntity);
                        }
                        // 1 means treatment was given. Any other value takes the branch that
                        // stores no places.
                        if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.XU_TRI_SAU_TIEM == 1)
                        {
                            XU_TRI_SAU_TIEM xuTriSauTiemEntity = new XU_TRI_SAU_TIEM()
                            {
                                THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemId,
                                IS_ACTIVE = 0,
                                TINH_TRANG = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI,
                                TIEN_SU = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TIEN_SU_BENH_TAT,
                                NGUOI_XU_TRI = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_XU_TRI,
                                NGUOI_BAO_CAO = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_BAO_CAO,
                            };
                            // The death date needs "dd/MM/yyyy", for example "05/03/2021".
                            if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.TU_VONG)
                            {
                                xuTriSauTiemEntity.NGAY_TU_VONG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_TU_VONG, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.KHAC)
                            {
                                xuTriSauTiemEntity.MO_TA_TINH_TRANG = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI;
                            }
                            // An empty place list leaves NOI_XU_TRI null, so the readers show this
                            // as untreated.
                            if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI != null && lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI.Count > 0)
                            {
                                xuTriSauTiemEntity.NOI_XU_TRI = string.Join(",", lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI.Select(x => x.NOI_XU_TRI_ID).ToArray());
                                // The same JSON array of NOIXUTRIID and CACHXUTRI objects as on
                                // insert, so the read methods can parse it.
                                xuTriSauTiemEntity.CACH_XU_TRI = JsonConvert.SerializeObject(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI.Select(x => new { NOIXUTRIID = x.NOI_XU_TRI_ID, CACHXUTRI = x.CACH_XU_TRI }).ToArray());

                                // Place 6 keeps its free-text name in NOI_XU_TRI_KHAC.
                                var noiXuTriKhac = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI.FirstOrDefault(x => x.NOI_XU_TRI_ID == 6);
                                if (noiXuTriKhac != null)
                                {
                                    xuTriSauTiemEntity.NOI_XU_TRI_KHAC = noiXuTriKhac.TEN_NOI_XU_TRI;
                                }
                            }
                            xuTriSauTiemBs.Save(xuTriSauTiemEntity);
                        }
                        else
                        {
                            // The untreated case stores status, history and people, but no places.
                            XU_TRI_SAU_TIEM xuTriSauTiemEntity = new XU_TRI_SAU_TIEM()
                            {
                                THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemId,
                                IS_ACTIVE = 0,
                                TINH_TRANG = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI,
                                TIEN_SU = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TIEN_SU_BENH_TAT,
                                NGUOI_XU_TRI = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_XU_TRI,
                                NGUOI_BAO_CAO = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_BAO_CAO,
                            };
                            if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.TU_VONG)
                            {
                                xuTriSauTiemEntity.NGAY_TU_VONG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_TU_VONG, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.KHAC)
                            {
                                xuTriSauTiemEntity.MO_TA_TINH_TRANG = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI;
                            }
                            xuTriSauTiemBs.Save(xuTriSauTiemEntity);
                        }
                    }
                    else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG == 4)
                    {
                        //Phản ứng khác
                        LICH_SU_PHAN_UNG_SAU_TIEM lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                        {
                            PHAN_UNG_ID = 4,
                            THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemId,
                            NGAY_PHAN_UNG = DateTime.ParseExact(lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                            IS_ACTIVE = 0,
                            GHI_CHU = lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC.GHI_CHU
                        };

                        lichSuPhanUngTiemBs.Save(lichSuPhanUngTiemEntity);
                    }
                    else throw new UserFriendlyException("Loại phản ứng sau tiêm không hợp lệ");
                }
                else if (lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM == null)
                {
                    // The no-reaction marker is written without a date, matching ThemLichSuTiem.
                    LICH_SU_PHAN_UNG_SAU_TIEM lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                    {
                        PHAN_UNG_ID = 1,
                        THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemId,
                        IS_ACTIVE = 0
                    };
                    lichSuPhanUngTiemBs.Save(lichSuPhanUngTiemEntity);
                }

                // Attach puts the entity back into a tracked state before SaveChangesAsync writes
                // the field changes above.
                context.LICH_SU_TIEM_2.Attach(lichSuTiemAdd);
                // This commits the edited dose fields, and a new follow-up link if one was set
                // above.
                await context.SaveChangesAsync();
            }

            // The returned value is the id of the row written: the one supplied on the update
            // path, the new one on the insert path.
            return lichSuTiemVacxinBO.LICH_SU_TIEM_ID.Value;
        }

        /// <summary>
        /// Cập nhật phản ứng sau tiêm
        /// </summary>
        /// <param name="maDoiTuong"></param>
        /// <param name="lichSuTiemId"></param>
        /// <returns></returns>
        public async Task CapNhatPhanUngSauTiem(string maDoiTuong, long lichSuTiemId, PhanUngSauTiemBO pust, long userId, int coSoId)
        {
            // The two helpers save reaction rows and treatment rows respectively.
            LichSuPhanUngTiemBusiness lspustBs = GetBusiness<LichSuPhanUngTiemBusiness>();
            XuTriSauTiemBusiness xtstBs = GetBusiness<XuTriSauTiemBusiness>();

            // The person is looked up by MA_DOI_TUONG, the person code, rather than by numeric id,
            // and must be active.
            var doiTuongEntity = await context.DOI_TUONG_2.FirstOrDefaultAsync(x =>
                x.MA_DOI_TUONG == maDoiTuong && x.IS_ACTIVE == Constants.IS_ACTIVE);
            if (doiTuongEntity != null)
            {
                // The dose must belong to that person. There is no IS_ACTIVE filter here, unlike
                // the dose lookup in CapNhatLichSuTiem.
                var lichSuTiemEntity = await context.LICH_SU_TIEM_2
                    .FirstOrDefaultAsync(x => x.DOI_TUONG_ID == doiTuongEntity.DOI_TUONG_2_ID && x.LICH_SU_TIEM_ID == lichSuTiemId);
                // A missing dose throws "Thông tin lịch sử tiêm không hợp lệ" before anything is
                // written.
                if (lichSuTiemEntity != null)
                {
                    TheoDoiSauTiemBusiness theoDoiSauTiemBs = GetBusiness<TheoDoiSauTiemBusiness>();
                    LichSuTiem2Business lichSuTiemBs = GetBusiness<LichSuTiem2Business>();

                    // When the dose has no follow-up id, this comparison matches nothing.
                    // Execution then takes the create branch below.
                    var theoDoiSauTiemEntity = await context.THEO_DOI_SAU_TIEM
                        .FirstOrDefaultAsync(x => x.THEO_DOI_SAU_TIEM_ID == lichSuTiemEntity.THEO_DOI_SAU_TIEM_ID && x.IS_ACTIVE == Constants.IS_ACTIVE);

                    // When an active follow-up exists, it is stamped as edited and emptied.
                    // Otherwise a new one is created and linked to the dose.
                    if (theoDoiSauTiemEntity != null)
                    {
                        // The edit time and user are written through TheoDoiSauTiemBusiness before
                        // the deletes run.
                        theoDoiSauTiemEntity.NGAY_SUA = DateTime.Now;
                        theoDoiSauTiemEntity.NGUOI_SUA = userId;
                        theoDoiSauTiemBs.Save(theoDoiSauTiemEntity);
                        // The old reactions and treatments are cleared first so that the rows
                        // inserted below become the whole reaction record for this dose.
                        await context.LICH_SU_PHAN_UNG_SAU_TIEM
                            .Where(x => 
                                x.IS_ACTIVE == Constants.IS_ACTIVE && 
                                x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID)
                            .DeleteFromQueryAsync().ConfigureAwait(false);

                        // The treatment rows under the same follow-up are removed too, so the rows
                        // written below replace the previous record completely.
                        await context.XU_TRI_SAU_TIEM
                            .Where(x =>x.IS_ACTIVE == Constants.IS_ACTIVE && 
                                x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID)
                            .DeleteFromQueryAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        // The follow-up takes the person from the dose row. DOI_TUONG_ID.Value
                        // needs that column to be set.
                        theoDoiSauTiemEntity = new THEO_DOI_SAU_TIEM()
                        {
                            IS_ACTIVE = Constants.IS_ACTIVE,
                            NGUOI_TAO = userId,
                            NGAY_TAO = DateTime.Now,
                            DOI_TUONG_ID = lichSuTiemEntity.DOI_TUONG_ID.Value
                        };
                        // Saved first so that its generated id can be stored on the dose.
                        theoDoiSauTiemBs.Save(theoDoiSauTiemEntity);
                        lichSuTiemEntity.THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID;
                        // The dose is saved with its new follow-up link before any reaction row is
                        // written.
                        lichSuTiemBs.Save(lichSuTiemEntity);
                    }

                    // A null payload, or LOAI_PHAN_UNG 1, stores a single "no reaction" row with
                    // PHAN_UNG_ID 1.
                    if (pust != null && pust.LOAI_PHAN_UNG != 1)
                    {
                        //Thống thường (LoaiPhanUng: 2)
                        if (pust.LOAI_PHAN_UNG == 2)
                        {
                            // One row per ordinary result, all sharing the date parsed from
                            // PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG.
                            foreach (var item in pust.PHAN_UNG_THONG_THUONG.KET_QUA)
                            {
                                var lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                                {
                                    PHAN_UNG_ID = item.MA_KET_QUA,
                                    THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                                    NGAY_PHAN_UNG = DateTime.ParseExact(pust.PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                    IS_ACTIVE = 0
                                };
                                // Only result 7 carries the free text, as in the other write
                                // methods.
                                if (item.MA_KET_QUA == 7)
                                {
                                    lichSuPhanUngTiemEntity.PHAN_UNG_KHAC = pust.PHAN_UNG_THONG_THUONG.KET_QUA_KHAC;
                                }
                                lspustBs.Save(lichSuPhanUngTiemEntity);
                            }

                        }
                        //Nặng (LoaiPhanUng: 3)
                        else if (pust.LOAI_PHAN_UNG == 3)
                        {
                            // One row per severe result, all sharing the date from
                            // PHAN_UNG_NANG.NGAY_PHAN_UNG.
                            foreach (var item in pust.PHAN_UNG_NANG.KET_QUA)
                            {
                                var lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                                {
                                    PHAN_UNG_ID = item.MA_KET_QUA,
                                    THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                                    NGAY_PHAN_UNG = DateTime.ParseExact(pust.PHAN_UNG_NANG.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                    IS_ACTIVE = 0
                                };
                                // Only result 14 carries the free text.
                                if (item.MA_KET_QUA == 14)
                                {
                                    lichSuPhanUngTiemEntity.PHAN_UNG_KHAC = pust.PHAN_UNG_NANG.KET_QUA_KHAC;
                                }
                                lspustBs.Save(lichSuPhanUngTiemEntity);
                            }

                            // With treatment given, places are serialized the same way as in the
                            // other write methods so that the readers can parse them.
                            if (pust.PHAN_UNG_NANG.XU_TRI_SAU_TIEM == 1)
                            {
                                XU_TRI_SAU_TIEM xuTriSauTiemEntity = new XU_TRI_SAU_TIEM()
                                {
                                    THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                                    IS_ACTIVE = 0,
                                    TINH_TRANG = pust.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI,
                                    TIEN_SU = pust.PHAN_UNG_NANG.TIEN_SU_BENH_TAT,
                                    NGUOI_XU_TRI = pust.PHAN_UNG_NANG.NGUOI_XU_TRI,
                                    NGUOI_BAO_CAO = pust.PHAN_UNG_NANG.NGUOI_BAO_CAO
                                };
                                // A death date is parsed only for the death status, in
                                // "dd/MM/yyyy".
                                if (pust.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.TU_VONG)
                                {
                                    xuTriSauTiemEntity.NGAY_TU_VONG = DateTime.ParseExact(pust.PHAN_UNG_NANG.NGAY_TU_VONG, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else if (pust.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.KHAC)
                                {
                                    xuTriSauTiemEntity.MO_TA_TINH_TRANG = pust.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI;
                                }

                                // A non-empty place list fills NOI_XU_TRI, CACH_XU_TRI and, for
                                // place 6, NOI_XU_TRI_KHAC.
                                if (pust.PHAN_UNG_NANG.NOI_XU_TRI != null && pust.PHAN_UNG_NANG.NOI_XU_TRI.Count > 0)
                                {
                                    xuTriSauTiemEntity.NOI_XU_TRI = string.Join(",", pust.PHAN_UNG_NANG.NOI_XU_TRI.Select(x => x.NOI_XU_TRI_ID).ToArray());
                                    xuTriSauTiemEntity.CACH_XU_TRI = JsonConvert.SerializeObject(pust.PHAN_UNG_NANG.NOI_XU_TRI.Select(x => new { NOIXUTRIID = x.NOI_XU_TRI_ID, CACHXUTRI = x.CACH_XU_TRI }).ToArray());

                                    var noiXuTriKhac = pust.PHAN_UNG_NANG.NOI_XU_TRI.FirstOrDefault(x => x.NOI_XU_TRI_ID == 6);
                                    if (noiXuTriKhac != null)
                                    {
                                        xuTriSauTiemEntity.NOI_XU_TRI_KHAC = noiXuTriKhac.TEN_NOI_XU_TRI;
                                    }
                                }

                                // One treatment row per save, keyed to the follow-up found or
                                // created above.
                                xtstBs.Save(xuTriSauTiemEntity);
                            }
                            else
                            {
                                // Without treatment, the row holds status, history and people but
                                // no places, and the readers then show XU_TRI_SAU_TIEM 0.
                                XU_TRI_SAU_TIEM xuTriSauTiemEntity = new XU_TRI_SAU_TIEM()
                                {
                                    THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                                    IS_ACTIVE = 0,
                                    TINH_TRANG = pust.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI,
                                    TIEN_SU = pust.PHAN_UNG_NANG.TIEN_SU_BENH_TAT,
                                    NGUOI_XU_TRI = pust.PHAN_UNG_NANG.NGUOI_XU_TRI,
                                    NGUOI_BAO_CAO = pust.PHAN_UNG_NANG.NGUOI_BAO_CAO
                                };
                                if (pust.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.TU_VONG)
                                {
                                    xuTriSauTiemEntity.NGAY_TU_VONG = DateTime.ParseExact(pust.PHAN_UNG_NANG.NGAY_TU_VONG, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else if (pust.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI == (short)TinhTrangXyLySauTiemPhuThuoc.KHAC)
                                {
                                    xuTriSauTiemEntity.MO_TA_TINH_TRANG = pust.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI;
                                }

                                xtstBs.Save(xuTriSauTiemEntity);
                            }
                        }
                        //Khác (LoaiPhanUng: 4)
                        else if (pust.LOAI_PHAN_UNG == 4)
                        {
                            //Phản ứng khác
                            LICH_SU_PHAN_UNG_SAU_TIEM lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                            {
                                PHAN_UNG_ID = 4,
                                THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                                NGAY_PHAN_UNG = DateTime.ParseExact(pust.PHAN_UNG_KHAC.NGAY_PHAN_UNG, "HH:mm dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                                IS_ACTIVE = 0,
                                GHI_CHU = pust.PHAN_UNG_KHAC.GHI_CHU
                            };

                            // The "other" reaction is one PHAN_UNG_ID 4 row with the caller's note
                            // in GHI_CHU.
                            lspustBs.Save(lichSuPhanUngTiemEntity);
                        }
                        else throw new UserFriendlyException("Loại phản ứng sau tiêm không hợp lệ");
                    }
                    else
                    {
                        // Reached for a null payload and for LOAI_PHAN_UNG 1, and both store the
                        // undated PHAN_UNG_ID 1 marker.
                        LICH_SU_PHAN_UNG_SAU_TIEM lichSuPhanUngTiemEntity = new LICH_SU_PHAN_UNG_SAU_TIEM()
                        {
                            PHAN_UNG_ID = 1,
                            THEO_DOI_SAU_TIEM_ID = theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID,
                            IS_ACTIVE = 0
                        };
                        lspustBs.Save(lichSuPhanUngTiemEntity);
                    }
                }
                else throw new UserFriendlyException("Thông tin lịch sử tiêm không hợp lệ");
            }
            else throw new UserFriendlyException("Đối tượng không tồn tại hoặc đã bị xóa");
        }

        /// <summary>
        /// Xem thông tin khám sàng lọc khi vào form cập nhật chi tiết lịch sử tiêm (check xem lịch sử tiêm có sinh ra KSL hay không)
        /// </summary>
        /// <param name="maDoiTuong"></param>
        /// <param name="lichSuTiemId"></param>
        /// <returns></returns>
        public KhamSangLocDto XemThongTinKhamSangLoc(string maDoiTuong, long lichSuTiemId)
        {
            // The person is looked up by code and must be active.
            var doiTuongEntity = context.DOI_TUONG_2.FirstOrDefault(x =>
                x.MA_DOI_TUONG == maDoiTuong && x.IS_ACTIVE == Constants.IS_ACTIVE);

            if (doiTuongEntity == null) throw new UserFriendlyException("Đối tượng không tồn tại hoặc đã bị xóa");

            // The dose is matched by id and person. Its IS_ACTIVE flag is not checked here.
            var lichSuTiemEntity = context.LICH_SU_TIEM_2.FirstOrDefault(x =>
                x.DOI_TUONG_ID == doiTuongEntity.DOI_TUONG_2_ID && x.LICH_SU_TIEM_ID == lichSuTiemId);

            if (lichSuTiemEntity == null) throw new UserFriendlyException("Thông tin lịch sử tiêm không hợp lệ");


            var theoDoiSauTiemBs = GetBusiness<TheoDoiSauTiemBusiness>();
            var lichSuTiemBs = GetBusiness<LichSuTiem2Business>();
            var khamSangLocBs = GetBusiness<KhamSangLocBusiness>();
            var keHoachTiemBs = GetBusiness<NiisKeHoachTiemBusiness>();
            //Lấy khám sàng lọc VTNB
            if (lichSuTiemEntity.KE_HOACH_TIEM_ID.HasValue)
            {
                // The screening is matched by person and plan, so a plan with several active
                // screenings for the person yields whichever one the database returns first.
                var khamSangLocEntity = context.KHAM_SANG_LOC.FirstOrDefault(x =>
                    x.DOI_TUONG_ID == doiTuongEntity.DOI_TUONG_2_ID &&
                    x.KE_HOACH_TIEM_ID == lichSuTiemEntity.KE_HOACH_TIEM_ID &&
                    x.IS_ACTIVE == Constants.IS_ACTIVE
                    );
                if (khamSangLocEntity != null)
                {
                    // The type of the screening record decides which builder shapes the result.
                    if (khamSangLocEntity.PHAN_LOAI == (short)KhamSangLocPhanLoai.TREN_1_THANG_TUOI)
                    {
                        // The screening entity, the person and a null third argument are passed to
                        // the builder for records over one month of age.
                        return keHoachTiemBs.LayThongTinKhamSangLocTren1ThangTuoiNgoaiBenhVien(khamSangLocEntity, doiTuongEntity, null);
                    }
                    else if (khamSangLocEntity.PHAN_LOAI == (short)KhamSangLocPhanLoai.SO_SINH)
                    {
                        // The newborn screening builder takes the same three arguments.
                        return keHoachTiemBs.LayThongTinKhamSangLocSoSinhNgoaiBenhVien(khamSangLocEntity, doiTuongEntity, null);
                    }
                }
            }
            // Null covers no plan link, no active screening, or a PHAN_LOAI other than the two
            // handled above.
            return null;
        }
    
        /// <summary>
        /// Xóa lịch sử tiêm chủng
        /// </summary>
        /// <param name="maDoiTuong"></param>
        /// <param name="lichSuTiemId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task XoaLichSuTiem(string maDoiTuong, decimal lichSuTiemId, decimal userId)
        {
            #region Tiếp nhận đối tượng
            // The person is resolved through NiisDoiTuongBusiness by code. The id later used in
            // the SQL comes from its DOI_TUONG_ID property.
            var doiTuong = await GetBusiness<NiisDoiTuongBusiness>().GetDoiTuongByMaDoiTuong(maDoiTuong);

            if (doiTuong == null)
                throw new Exception("Đối tượng có mã " + maDoiTuong + " không tồn tại hoặc đã bị xóa.");
            #endregion

            // The soft delete sets IS_ACTIVE to 1, and IS_ACTIVE = 0 counts as active throughout
            // this class. A row is affected only when the id, the person and the creating user
            // (NGUOI_TAO) all match. So a user can delete only the doses they created themselves.
            var query = $@"UPDATE LICH_SU_TIEM_2 SET IS_ACTIVE = 1 WHERE LICH_SU_TIEM_ID = :lich_su_tiem_id AND DOI_TUONG_ID = :doi_tuong_id AND NGUOI_TAO = :nguoi_tao AND IS_ACTIVE = {Constants.IS_ACTIVE}";

            // The values are bound as Oracle parameters in the order they appear in the statement.
            var parms = new List<OracleParameter>();
            parms.Add(new OracleParameter("lich_su_tiem_id", lichSuTiemId));
            // DOI_TUONG_ID from the looked-up person fills :doi_tuong_id and must equal the dose's
            // DOI_TUONG_ID column.
            parms.Add(new OracleParameter("doi_tuong_id", doiTuong.DOI_TUONG_ID));
            // The caller's user id must equal the dose's NGUOI_TAO. CapNhatLichSuTiem overwrites
            // NGUOI_TAO on edit, so the last editor becomes the one allowed to delete.
            parms.Add(new OracleParameter("nguoi_tao", userId));

            // Any count other than exactly one affected row counts as failure. That covers a row
            // that was already deleted, one that does not exist, and one created by another user.
            if (await context.Database.ExecuteSqlCommandAsync(query, parms.ToArray()) != 1)
            {
                // The same message covers all three cases, because the affected-row count cannot
                // tell them apart.
                throw new Exception("Không thể xóa lịch sử tiêm của đối tượng. Lý do: có thể đối tượng/lịch sử tiêm đã bị xóa hoặc không tồn tại hoặc không phải do đơn vị của bạn tạo ra.");
            }

            try
            {
                // Dose numbering and antigen history are rebuilt after the delete. If this fails,
                // the caller gets a generic error, but the soft delete above has already run and
                // is not rolled back here.
                await GetBusiness<LichSuTiem2Business>().CapNhatThuTuMuiTiem_LichSuTiemKhangNguyen_TCDD(doiTuong.DOI_TUONG_ID.Value);
            }
            catch (Exception ex)
            {
                // Only the inner message is logged. The exception thrown next carries no inner
                // exception.
                log.Error($"KHông thể cập nhật lịch sử tiêm của đối tượng {doiTuong.DOI_TUONG_ID}. Chi tiết: {ex.Message}");
                throw new Exception("Không thể xóa lịch sử tiêm của đối tượng");
            }
        }

        /// <summary>
        /// This reads one active record together with its reaction details in the same form that
        /// ThemLichSuTiem accepts. It throws if the record is deleted or missing.
        /// </summary>
        public async Task<LichSuTiemVacxinBO> XemChiTiet(decimal lichSuTiemId)
        {
            // Raw SQL filtered on the literal IS_ACTIVE = 0, with the id bound as an Oracle
            // parameter.
            var sql = @"SELECT *
                                      FROM LICH_SU_TIEM_2
                                     WHERE IS_ACTIVE = 0 AND LICH_SU_TIEM_ID = :lichSuTiemId";

            var lstParams = new List<OracleParameter>();
            lstParams.Add(new OracleParameter("lichSuTiemId", lichSuTiemId));

            // Database.SqlQuery maps columns to LICH_SU_TIEM_2 properties by name and does not
            // track the result, so changes made to it would not be saved by this context.
            var lichSuTiem = await context.Database.SqlQuery<LICH_SU_TIEM_2>(sql, lstParams.ToArray()).FirstOrDefaultAsync();

            if (lichSuTiem != null)
            {
                // VACXIN_ID and NGAY_TIEM must be set, because both are read with .Value. The
                // vaccine name comes from a separate lookup by id.
                LichSuTiemVacxinBO lichSuTiemVacxinBO = new LichSuTiemVacxinBO()
                {
                    LICH_SU_TIEM_ID = lichSuTiem.LICH_SU_TIEM_ID,
                    VACXIN_ID = lichSuTiem.VACXIN_ID.Value,
                    THU_TU_MUI_TIEM = lichSuTiem.THU_TU_MUI_TIEM,
                    TRANG_THAI = lichSuTiem.TRANG_THAI_MUI_TIEM,
                    NGAY_TIEM = lichSuTiem.NGAY_TIEM.Value.ToString("HH:mm dd/MM/yyyy"),
                    LOAI_CO_SO = lichSuTiem.LOAI_CO_SO_TIEM,
                    CO_SO_ID = lichSuTiem.CO_SO_ID,
                    DIA_DIEM_TIEM_KHAC = lichSuTiem.DIA_DIEM_TIEM_KHAC,
                    SEO = lichSuTiem.SEO,
                    TRUOC_24H = lichSuTiem.VGBSS_24H,
                    LO_VACXIN = lichSuTiem.LO_VACXIN,
                    HINH_THUC_TIEM_CHUNG = lichSuTiem.HINH_THUC_TIEM_CHUNG,
                    DOI_TUONG_ID = lichSuTiem.DOI_TUONG_ID,
                    TEN_VACXIN = GetBusiness<VacXin2Business>().GetVacXinByID(lichSuTiem.VACXIN_ID.Value).TEN_VACXIN,
                };
                // All three facility types resolve a facility name through CO_SO_ID. A null
                // CO_SO_ID throws on .Value.
                if (lichSuTiem.LOAI_CO_SO_TIEM == 0 ||
                    lichSuTiem.LOAI_CO_SO_TIEM == 1 ||
                    lichSuTiem.LOAI_CO_SO_TIEM == 2)
                {
                    // The facility name is looked up by CO_SO_ID through CosotiemchungBusiness.
                    CosotiemchungBusiness _CosotiemchungBusiness = GetBusiness<CosotiemchungBusiness>();
                    lichSuTiemVacxinBO.CO_SO_TIEM_CHUNG = _CosotiemchungBusiness.GetCoSoByCoSoID((int)lichSuTiem.CO_SO_ID.Value).TENCOSO;
                }

                // A dose without a follow-up link returns with PHAN_UNG_SAU_TIEM left null.
                if (lichSuTiem.THEO_DOI_SAU_TIEM_ID.HasValue)
                {
                    // The LEFT JOIN keeps reaction rows whose reaction type is inactive or
                    // missing. Those rows have a null PHAN_UNG_CHA_ID, so on their own they fall
                    // through to the "other" branch below.
                    var sql1 = @"SELECT lspust.LICH_SU_PHAN_UNG_SAU_TIEM_ID,
                                                   lspust.PHAN_UNG_ID,
                                                   lspust.GHI_CHU,
                                                   lspust.NGAY_PHAN_UNG,
                                                   lspust.PHAN_UNG_KHAC,
                                                   pust.PHAN_UNG_CHA_ID,
                                                   pust.MO_TA
                                              FROM LICH_SU_PHAN_UNG_SAU_TIEM lspust
                                                   LEFT JOIN (SELECT * FROM PHAN_UNG_SAU_TIEM WHERE IS_ACTIVE = 0) pust
                                                      ON lspust.PHAN_UNG_ID = pust.PHAN_UNG_SAU_TIEM_ID
                                             WHERE     lspust.THEO_DOI_SAU_TIEM_ID = :theoDoiSauTiemId
                                                   AND lspust.IS_ACTIVE = 0";

                    // The parameter list is reused, and clearing it drops the earlier
                    // :lichSuTiemId binding that this query does not use.
                    lstParams.Clear();
                    lstParams.Add(new OracleParameter("theoDoiSauTiemId", lichSuTiem.THEO_DOI_SAU_TIEM_ID));

                    // The PHAN_UNG_ID 4 row written by the "other" path joins to PHAN_UNG_SAU_TIEM
                    // like any other row.
                    var lichSuPhanUngTiemList = await context.Database.SqlQuery<LichSuPhanUngSauTiemBO>(sql1, lstParams.ToArray()).ToListAsync();

                    // A query list is never null, so an empty list still creates an empty
                    // PhanUngSauTiemBO. That empty list then reaches the "other" branch, where
                    // First() throws.
                    if (lichSuPhanUngTiemList != null)
                    {
                        // Marker first, then parent groups. Any PHAN_UNG_ID 1 row makes the result
                        // "no reaction", whatever other rows exist.
                        lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM = new PhanUngSauTiemBO();
                        //Không có phản ứng sau tiêm
                        if (lichSuPhanUngTiemList.Where(p => p.PHAN_UNG_ID == 1).FirstOrDefault() != null)
                        {
                            // With LOAI_PHAN_UNG 1, no other part of PHAN_UNG_SAU_TIEM is filled
                            // in.
                            lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG = 1;
                        }
                        else
                        {
                            // Rows are grouped by their parent reaction. For example, rows with
                            // ids 2 and 7 under the ordinary parent give LOAI_PHAN_UNG 2, KET_QUA
                            // [2, 7] and KET_QUA_KHAC from row 7.
                            var phanUngChaThongThuong = lichSuPhanUngTiemList.Where(p => p.PHAN_UNG_CHA_ID == (short)UIConstant.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG).ToList();
                            //Thông thường
                            if (phanUngChaThongThuong != null && phanUngChaThongThuong.Count > 0)
                            {
                                // The ordinary group wins over the severe one if rows of both are
                                // present.
                                lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG = 2;
                                lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG = new PhanUngThongThuongBO();
                                // The date of the first row stands for the whole group, because
                                // every row in one save shares the same date.
                                lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG = phanUngChaThongThuong.First().NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy");
                                lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA = new List<KetQuaPhanUngSauTiem>();
                                foreach (var item in phanUngChaThongThuong)
                                {
                                    KetQuaPhanUngSauTiem ketQua = new KetQuaPhanUngSauTiem();
                                    // The cast to short needs PHAN_UNG_ID to be set and within the
                                    // short range.
                                    ketQua.MA_KET_QUA = (short)item.PHAN_UNG_ID.Value;
                                    ketQua.TEN_KET_QUA = item.MO_TA;
                                    lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA.Add(ketQua);
                                    if (item.PHAN_UNG_ID == 7)
                                    {
                                        // The free text is taken from row 7 only, matching where
                                        // the writers store it.
                                        lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA_KHAC = item.PHAN_UNG_KHAC;
                                    }
                                }
                            }
                            else
                            {
                                //Nặng
                                var phanUngChaNang = lichSuPhanUngTiemList.Where(p => p.PHAN_UNG_CHA_ID == (short)UIConstant.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG).ToList();
                                // Reached only when no ordinary row exists. Severe rows are then
                                // collected the same way.
                                if (phanUngChaNang != null && phanUngChaNang.Count > 0)
                                {
                                    lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG = 3;
                                    lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG = new PhanUngNangBO();
                                    // As with the ordinary group, the first row's date stands for
                                    // all severe results.
                                    lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_PHAN_UNG = phanUngChaNang.First().NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy");
                                    lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA = new List<KetQuaPhanUngSauTiem>();
                                    KetQuaPhanUngSauTiem ketQua;
                                    foreach (var item in phanUngChaNang)
                                    {
                                        ketQua = new KetQuaPhanUngSauTiem();
                                        ketQua.MA_KET_QUA = (short)item.PHAN_UNG_ID.Value;
                                        ketQua.TEN_KET_QUA = item.MO_TA;
                                        lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA.Add(ketQua);
                                        if (item.PHAN_UNG_ID == 14)
                                        {
                                            // Result 14's free text fills KET_QUA_KHAC.
                                            lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA_KHAC = item.PHAN_UNG_KHAC;
                                        }
                                    }

                                    //Lấy thông tin từ bảng xử trí sau tiêm
                                    var xuTriSauTiemEntity = await GetBusiness<XuTriSauTiemBusiness>().GetThongTinXuTriByTheoDoiSauTiemId(lichSuTiem.THEO_DOI_SAU_TIEM_ID);
                                    if (xuTriSauTiemEntity != null)
                                    {
                                        lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TIEN_SU_BENH_TAT = xuTriSauTiemEntity.TIEN_SU;
                                        lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI = xuTriSauTiemEntity.TINH_TRANG;
                                        lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI = xuTriSauTiemEntity.MO_TA_TINH_TRANG;
                                        // The death date is formatted back to "dd/MM/yyyy", the
                                        // form the writers parse.
                                        if (xuTriSauTiemEntity.NGAY_TU_VONG != null)
                                        {
                                            lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_TU_VONG = xuTriSauTiemEntity.NGAY_TU_VONG.Value.ToString("dd/MM/yyyy");
                                        }

                                        // A non-null NOI_XU_TRI means treatment was recorded, and
                                        // the matching CACH_XU_TRI JSON is then parsed.
                                        if (xuTriSauTiemEntity.NOI_XU_TRI != null)
                                        {
                                            // Treatment is reported as given only when NOI_XU_TRI
                                            // is non-null, and the writers leave it null unless at
                                            // least one place was supplied.
                                            lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.XU_TRI_SAU_TIEM = 1;
                                            // CACH_XU_TRI is parsed as the JSON array the writers
                                            // produced, so it must be set whenever NOI_XU_TRI is.
                                            JArray jArrNoiXuTri = JArray.Parse(xuTriSauTiemEntity.CACH_XU_TRI);

                                            // Each array element becomes a place. For id "6" the
                                            // stored free-text name replaces CACHXUTRI, so what
                                            // the caller sees as the method for place 6 is that
                                            // name.
                                            lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI = jArrNoiXuTri.Select(x => new NoiXuTriSauTiemBO()
                                            {
                                                NOI_XU_TRI_ID = short.Parse(x["NOIXUTRIID"].ToString()),
                                                CACH_XU_TRI = x["NOIXUTRIID"].ToString() == "6" ? xuTriSauTiemEntity.NOI_XU_TRI_KHAC : x["CACHXUTRI"].ToString()
                                            }).ToList();
                                        }
                                        else
                                        {
                                            // A treatment row with no places reads back as
                                            // untreated.
                                            lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.XU_TRI_SAU_TIEM = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    //Khác
                                    lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG = 4;
                                    // The "other" view takes its date and text from the first row
                                    // of the list.
                                    lichSuTiemVacxinBO.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC = new PhanUngKhacBO()
                                    {
                                        NGAY_PHAN_UNG = lichSuPhanUngTiemList.First().NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy"),
                                        GHI_CHU = lichSuPhanUngTiemList.First().PHAN_UNG_KHAC
                                    };
                                }
                            }
                        }
                    }
                }
                // The object is returned with whichever reaction part was filled in, or with none
                // for a dose without follow-up.
                return lichSuTiemVacxinBO;
            }
            else throw new Exception("Lịch sử tiêm đã bị xóa hoặc không tồn tại");
        }

        /// <summary>
        /// This lists antigen doses for active records whose TRANG_THAI_MUI_TIEM is 2 or 3, newest
        /// injection first. The person id is bound twice because both the dose row and the antigen
        /// row must belong to that person.
        /// </summary>
        public async Task<List<LichSuTiemKhangNguyenBO>> XemLichSuTiemKhangNguyen(decimal doiTuongId)
        {
            // Dates come back already formatted as "HH:mm dd/MM/yyyy" through hh24:mi. The dose
            // number is the antigen-level stt, not the vaccine dose number, while the order
            // follows the vaccine dose date.
            var sql = @"SELECT l.lich_su_tiem_id,
                                   kn.khangnguyen_id AS khang_nguyen_id,
                                   l.doi_tuong_id,
                                   kn.tenkhangnguyen AS ten_khang_nguyen,
                                   l.trang_thai_mui_tiem AS trang_thai,
                                   TO_CHAR (lstkn.ngay_tiem, 'hh24:mi dd/mm/yyyy') AS ngay_tiem,
                                   lstkn.stt AS thu_tu_mui_tiem,
                                   v.vacxin_id,
                                   v.ten_vacxin,
                                   l.co_so_id,
                                   c.tencoso as co_so_tiem_chung,
                                   l.loai_co_so_tiem AS loai_co_so,
                                   l.dia_diem_tiem_khac,
                                   l.hinh_thuc_tiem_chung
                              FROM lich_su_tiem_2 l
                                   JOIN lich_su_tiem_khang_nguyen lstkn
                                      ON l.lich_su_tiem_id = lstkn.lich_su_tiem_id
                                   JOIN khangnguyen kn ON lstkn.khang_nguyen_id = kn.khangnguyen_id
                                   JOIN vacxin_2 v ON v.vacxin_id = l.vacxin_id
                                   LEFT JOIN (SELECT *
                                           FROM cosotiemchung
                                           WHERE is_active = 0) c
                                   ON c.coso_id = l.co_so_id
                             WHERE     l.is_active = 0
                                   AND l.doi_tuong_id = :doiTuongId1
                                   AND kn.is_active = 0 
                                   AND v.is_active = 0
                                   AND lstkn.doi_tuong_id = :doiTuongId2
                                   AND l.trang_thai_mui_tiem IN (2, 3) order by l.ngay_tiem desc";
            // Dapper binds both names to the same value. Each placeholder needs its own entry.
            DynamicParameters dbArgs = new DynamicParameters();
            dbArgs.Add("doiTuongId1", doiTuongId);
            dbArgs.Add("doiTuongId2", doiTuongId);

            // QueryAsync runs the statement and maps columns to LichSuTiemKhangNguyenBO by name,
            // so the column aliases above must match its property names.
            return (await QueryAsync<LichSuTiemKhangNguyenBO>(sql, dbArgs)).ToList();
        }

        /// <summary>
        /// Lists a person's active doses with antigen lists and reaction details. The reaction data
        /// is rebuilt per dose with EF queries, so each dose that has a follow-up costs extra round
        /// trips.
        /// </summary>
        public async Task<List<LichSuTiemVacxinBO>> XemLichSuTiemVacxin(decimal doiTuongId)
        {
            #region select Lịch sử tiêm
            // Only active records with an active vaccine are listed, newest first. The facility is
            // joined with LEFT JOIN so that records without an active facility still appear.
            var sql = @"SELECT l.lich_su_tiem_id,
                                l.doi_tuong_id,
                                l.vacxin_id,
                                v.ten_vacxin,
                                l.trang_thai_mui_tiem AS trang_thai,
                                to_char(l.ngay_tiem,'HH24:MI DD/MM/YYYY') as ngay_tiem,
                                l.thu_tu_mui_tiem,
                                l.so_mui_uv,
                                l.lich_su_mang_thai_id,
                                l.co_so_id,
                                c.tencoso AS co_so_tiem_chung,
                                l.loai_co_so_tiem AS loai_co_so,
                                l.dia_diem_tiem_khac,
                                l.seo,
                                l.vgbss_24h AS truoc_24h,
                                l.lo_vacxin,
                                l.theo_doi_sau_tiem_id,
                                l.hinh_thuc_tiem_chung                                
                            FROM lich_su_tiem_2 l
                                JOIN vacxin_2 v ON l.vacxin_id = v.vacxin_id
                                LEFT JOIN cosotiemchung c
                                    ON c.coso_id = l.co_so_id and c.is_active = 0                                
                            WHERE l.is_active = 0 AND l.doi_tuong_id = :doiTuongId AND v.is_active = 0 order by l.ngay_tiem desc";

            // A single bound value for :doiTuongId.
            DynamicParameters dbArgs = new DynamicParameters();
            dbArgs.Add("doiTuongId", doiTuongId);

            // Column aliases such as trang_thai and truoc_24h map the SQL columns onto
            // LichSuTiemVacxinBO properties.
            var lichSuTiemList = (await QueryAsync<LichSuTiemVacxinBO>(sql, dbArgs)).ToList();
            #endregion

            // An empty result is returned early, because the IN list below needs at least one
            // vaccine id.
            if (lichSuTiemList == null || lichSuTiemList.Count <= 0)
                return lichSuTiemList;

            #region select Khang nguyen
            // DISTINCT keeps one row per vaccine and antigen pair, even if the link table repeats
            // it, and only active antigens, links and vaccines count.
            var sql1 = @"SELECT distinct v.vacxin_id as vacxin_id, k.khangnguyen_id as khang_nguyen_id, k.tenkhangnguyen as ten_khang_nguyen
                                        FROM khangnguyen k
                                            JOIN vacxin_khang_nguyen vk ON k.khangnguyen_id = vk.khang_nguyen_id
                                            JOIN vacxin_2 v ON vk.vacxin_id = v.vacxin_id
                                        WHERE     k.is_active = 0
                                            AND vk.is_active = 0
                                            AND v.is_active = 0
                                            AND v.vacxin_id IN :dsVacxinId";

            // A separate parameter set for the antigen query.
            DynamicParameters dbArgs1 = new DynamicParameters();
            // Dapper expands this list into the IN clause, so ids repeated across doses are
            // harmless.
            dbArgs1.Add("dsVacxinId", lichSuTiemList.Select(v => v.VACXIN_ID).ToList());

            // One query fetches the antigens of every listed vaccine, and they are matched to
            // doses in memory below.
            var khangNguyenList = await QueryAsync<KhangNguyenBO>(sql1, dbArgs1);
            #endregion

            // Each dose is processed in order. Antigens come from the list above, while reactions
            // are queried per dose.
            foreach (var lichSuTiem in lichSuTiemList)
            {
                // Every dose of the same vaccine gets its own copy of that vaccine's antigen list.
                lichSuTiem.KHANG_NGUYEN = khangNguyenList.Where(v => v.VACXIN_ID == lichSuTiem.VACXIN_ID).Select(k => new KhangNguyenBO()
                {
                    KHANG_NGUYEN_ID = k.KHANG_NGUYEN_ID,
                    TEN_KHANG_NGUYEN = k.TEN_KHANG_NGUYEN
                }).ToList();

                #region select Phản ứng sau tiêm
                // Doses without a follow-up link keep PHAN_UNG_SAU_TIEM null.
                if (lichSuTiem.THEO_DOI_SAU_TIEM_ID.HasValue)
                {
                    // A follow-up id that points to an inactive row gives null here. The next
                    // query then throws when it reads THEO_DOI_SAU_TIEM_ID.
                    var theoDoiSauTiemEntity = context.THEO_DOI_SAU_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.THEO_DOI_SAU_TIEM_ID == lichSuTiem.THEO_DOI_SAU_TIEM_ID);
                    // Reaction rows are filtered to the follow-up's id and to the active flag.
                    var lichSuPhanUngQuery = context.LICH_SU_PHAN_UNG_SAU_TIEM.Where(x =>
                        x.IS_ACTIVE == Constants.IS_ACTIVE &&
                        x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID);
                    // Only active reaction types take part in the join below.
                    var phanUngSauTiemQuery = context.PHAN_UNG_SAU_TIEM.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE);

                    // This inner join drops reaction rows whose reaction type is not active.
                    var tmp = (from t1 in lichSuPhanUngQuery
                               join t2 in phanUngSauTiemQuery on t1.PHAN_UNG_ID equals (short?)t2.PHAN_UNG_SAU_TIEM_ID
                               select new
                               {
                                   // Each row keeps the stored reaction together with its type
                                   // description and parent group, which decide the grouping
                                   // below.
                                   PUST = t1,
                                   TEN_PHAN_UNG_SAU_TIEM = t2.MO_TA,
                                   t2.PHAN_UNG_CHA_ID
                               }).ToList();
                    // Rows exist. The branch is chosen from the first row alone.
                    if (tmp != null && tmp.Count > 0)
                    {
                        // The query has no ORDER BY, so the first row is whichever one the
                        // database returns first. The writers never mix groups under one
                        // follow-up, so any row of the group gives the same branch.
                        var firstItem = tmp.First();

                        lichSuTiem.PHAN_UNG_SAU_TIEM = new PhanUngSauTiemBO();
                        //Không có phản ứng sau tiêm
                        if (firstItem.PUST.PHAN_UNG_ID == 1)
                        {
                            // The no-reaction marker needs no further fields.
                            lichSuTiem.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG = 1;
                        }
                        //Khác
                        else if (firstItem.PUST.PHAN_UNG_ID == 4)
                        {
                            // PHAN_UNG_ID 4 is tested before the parent groups, so the "other" row
                            // never falls into the ordinary or severe branches.
                            lichSuTiem.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG = 4;
                            // The note is read from GHI_CHU, the column the writers fill for the
                            // "other" reaction.
                            lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC = new PhanUngKhacBO()
                            {
                                NGAY_PHAN_UNG = firstItem.PUST.NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy"),
                                GHI_CHU = firstItem.PUST.GHI_CHU
                            };
                        }
                        //Thông thường
                        else if (firstItem.PHAN_UNG_CHA_ID == (short)UIConstant.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG)
                        {
                            // Every row is taken as an ordinary result because the first row's
                            // parent is ordinary.
                            lichSuTiem.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG = 2;
                            lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG = new PhanUngThongThuongBO();
                            lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG = firstItem.PUST.NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy");
                            lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA = new List<KetQuaPhanUngSauTiem>();
                            foreach (var item in tmp)
                            {
                                KetQuaPhanUngSauTiem ketQua = new KetQuaPhanUngSauTiem();
                                // MA_KET_QUA takes PHAN_UNG_ID directly, without the cast used in
                                // XemChiTiet.
                                ketQua.MA_KET_QUA = item.PUST.PHAN_UNG_ID.Value;
                                ketQua.TEN_KET_QUA = item.TEN_PHAN_UNG_SAU_TIEM;
                                if (item.PUST.PHAN_UNG_ID == 7)
                                {
                                    // Result 7's free text fills KET_QUA_KHAC.
                                    lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA_KHAC = item.PUST.PHAN_UNG_KHAC;
                                }
                                lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_THONG_THUONG.KET_QUA.Add(ketQua);
                            }
                        }
                        //Nặng
                        else if (firstItem.PHAN_UNG_CHA_ID == (short)UIConstant.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG)
                        {
                            // Severe group: result rows, then the treatment row.
                            lichSuTiem.PHAN_UNG_SAU_TIEM.LOAI_PHAN_UNG = 3;
                            lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG = new PhanUngNangBO();
                            lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_PHAN_UNG = firstItem.PUST.NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy");
                            lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA = new List<KetQuaPhanUngSauTiem>();
                            foreach (var item in tmp)
                            {
                                KetQuaPhanUngSauTiem ketQua = new KetQuaPhanUngSauTiem();
                                ketQua.MA_KET_QUA = item.PUST.PHAN_UNG_ID.Value;
                                ketQua.TEN_KET_QUA = item.TEN_PHAN_UNG_SAU_TIEM;
                                if (item.PUST.PHAN_UNG_ID == 14)
                                {
                                    // Result 14's free text fills KET_QUA_KHAC.
                                    lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA_KHAC = item.PUST.PHAN_UNG_KHAC;
                                }
                                lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.KET_QUA.Add(ketQua);
                            }

                            //Lấy thông tin từ bảng xử trí sau tiêm
                            var xuTriSauTiemEntity = context.XU_TRI_SAU_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID);
                            if (xuTriSauTiemEntity != null)
                            {
                                // Unlike XemChiTiet, this also returns the treating person and the
                                // reporter.
                                lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI = xuTriSauTiemEntity.TINH_TRANG;
                                lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_XU_TRI = xuTriSauTiemEntity.NGUOI_XU_TRI;
                                lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGUOI_BAO_CAO = xuTriSauTiemEntity.NGUOI_BAO_CAO;
                                lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.TIEN_SU_BENH_TAT = xuTriSauTiemEntity.TIEN_SU;
                                if (xuTriSauTiemEntity.TINH_TRANG == (short)TinhTrangXyLySauTiemPhuThuoc.TU_VONG)
                                {
                                    // A death status with no stored death date throws on .Value.
                                    lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NGAY_TU_VONG = xuTriSauTiemEntity.NGAY_TU_VONG.Value.ToString("dd/MM/yyyy");
                                }
                                else if (xuTriSauTiemEntity.TINH_TRANG == (short)TinhTrangXyLySauTiemPhuThuoc.KHAC)
                                {
                                    // The free-text status applies only to the KHAC status.
                                    lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI = xuTriSauTiemEntity.MO_TA_TINH_TRANG;
                                }

                                // Here the test is on CACH_XU_TRI rather than NOI_XU_TRI, but the
                                // writers set both together, so the result is the same.
                                if (!string.IsNullOrEmpty(xuTriSauTiemEntity.CACH_XU_TRI))
                                {
                                    lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.XU_TRI_SAU_TIEM = 1;
                                    // Value<short> reads the id as a number, and place 6 shows its
                                    // free-text name in place of a method.
                                    var noiXuTriSauTiemList = JArray.Parse(xuTriSauTiemEntity.CACH_XU_TRI).Select(x => new NoiXuTriSauTiemBO()
                                    {
                                        NOI_XU_TRI_ID = x["NOIXUTRIID"].Value<short>(),
                                        CACH_XU_TRI = x["NOIXUTRIID"].Value<short>() == 6 ? xuTriSauTiemEntity.NOI_XU_TRI_KHAC : x["CACHXUTRI"].Value<string>()
                                    }).ToList();

                                    lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.NOI_XU_TRI = noiXuTriSauTiemList;
                                }
                                else
                                {
                                    // A treatment row without places reads back as untreated.
                                    lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.XU_TRI_SAU_TIEM = 0;
                                }
                            }
                            else
                            {
                                // A severe reaction with no active treatment row is also shown as
                                // untreated.
                                lichSuTiem.PHAN_UNG_SAU_TIEM.PHAN_UNG_NANG.XU_TRI_SAU_TIEM = 0;
                            }
                        }
                    }
                    else
                    {
                        // A follow-up with no matching reaction rows is shown as "no reaction".
                        lichSuTiem.PHAN_UNG_SAU_TIEM = new PhanUngSauTiemBO()
                        {
                            LOAI_PHAN_UNG = 1
                        };
                    }
                }
                #endregion
            }

            // A dose whose follow-up link is null still appears in the list, with
            // PHAN_UNG_SAU_TIEM left null.
            return lichSuTiemList;
        }

        /// <summary>
        /// The antigen list is awaited first and the vaccine list second. They run one after the
        /// other on the same context, never in parallel.
        /// </summary>
        public async Task<Tuple<List<LichSuTiemVacxinBO>, List<LichSuTiemKhangNguyenBO>>> XemLichSuTiemVacxinKhangNguyen(decimal doiTuongId)
        {
            // The antigen history is awaited first, in line with the summary above.
            var dsLichSuTiemKhangNguyen = await this.XemLichSuTiemKhangNguyen(doiTuongId);
            // The tuple holds the vaccine list in Item1 and the antigen list in Item2, the reverse
            // of the order in which they were fetched.
            return  new Tuple<List<LichSuTiemVacxinBO>, List<LichSuTiemKhangNguyenBO>>(await this.XemLichSuTiemVacxin(doiTuongId), dsLichSuTiemKhangNguyen);
        }

        /// <summary>
        /// Kiểm tra lịch sử mang thai có gắn vào lịch sử tiêm nào chưa
        /// </summary>
        /// <param name="lichSuMangThaiId"></param>
        /// <param name="doiTuongId"></param>
        /// <returns></returns>
        public async Task<bool> KiemTraLichSuMangThaiGanVoiLichSuTiem(decimal lichSuMangThaiId, decimal doiTuongId)
        {
            // Only active doses of this person that point at the given pregnancy record are
            // matched.
            var sql = @"SELECT LICH_SU_TIEM_ID FROM LICH_SU_TIEM_2 WHERE IS_ACTIVE = 0 AND LICH_SU_MANG_THAI_ID = :lichSuMangThaiId AND DOI_TUONG_ID = :doiTuongId ";
            DynamicParameters dbArgs = new DynamicParameters();
            dbArgs.Add("lichSuMangThaiId", lichSuMangThaiId);
            dbArgs.Add("doiTuongId", doiTuongId);

            // This is true when at least one active dose of the person uses this pregnancy record.
            var lichSuTiemId = await QueryFirstAsync<decimal?>(sql, dbArgs);
            // Any matching row gives a non-null id and therefore true.
            return lichSuTiemId.HasValue;
        }

        /// <summary>
        /// Warns before a dose is recorded out of order: false, with the reason, when the same dose
        /// number of the vaccine is already recorded for the person or the dose before it is not.
        /// </summary>
        public bool KiemTraMuiTiemTheoPhacDo(string maDoiTuong, LichSuTiemVacxinBO lichSuTiem, out string message)
        {
            // Message stays null on success, so the out value is null whenever true is returned.
            message = null;
            // All active dose numbers of this vaccine for the active person with this code. The
            // dose being edited is included, since it is not excluded by id.
            var dsMuiDaTiem = (from d in context.DOI_TUONG_2
                               from l in context.LICH_SU_TIEM_2
                               where d.DOI_TUONG_2_ID == l.DOI_TUONG_ID && d.MA_DOI_TUONG == maDoiTuong && l.VACXIN_ID == lichSuTiem.VACXIN_ID
                                   && d.IS_ACTIVE == Constants.IS_ACTIVE && l.IS_ACTIVE == Constants.IS_ACTIVE
                               select l.THU_TU_MUI_TIEM).ToList();
            // Example: with doses {1, 2} recorded, dose 2 gives "already has dose 2", dose 4 gives
            // "does not have dose 3", and dose 3 passes.
            if (dsMuiDaTiem.Contains(lichSuTiem.THU_TU_MUI_TIEM))
                message = string.Format("Đối tượng đã có mũi {0} của vắc xin này", lichSuTiem.THU_TU_MUI_TIEM);
            else if (lichSuTiem.THU_TU_MUI_TIEM > 1 && !dsMuiDaTiem.Contains((short?)(lichSuTiem.THU_TU_MUI_TIEM - 1)))
                message = string.Format("Đối tượng chưa có mũi {0} của vắc xin này", lichSuTiem.THU_TU_MUI_TIEM - 1);
            // Dose 1 always passes the order check, so it fails only when dose 1 is already
            // recorded.
            return message == null;
        }

        /// <summary>
        /// This returns one entry per person code, in input order. A vaccine id takes precedence
        /// over an antigen id, and at least one of them is required. A person with no matching dose
        /// gets a row with status 0.
        /// </summary>
        public List<KiemTraMuiTiemBO> KiemTraMuiTiem(string[] dsMaDoiTuong, int? vacxinId, int? khangNguyenId, int? thuTuMuiTiem)
        {
            // One entry is appended per input code, so the result has the same length and order as
            // dsMaDoiTuong.
            var result = new List<KiemTraMuiTiemBO>();

            var sql = string.Empty;
            // id carries whichever of the two ids selected the query. Both queries bind it to the
            // same :VacxinIdOrKhangNguyenId name.
            int? id = null;
            if(vacxinId.HasValue)
            {
                // Status 2 maps to 1 and every other status to 0, so a recorded dose with any
                // other status reports 0 in the same way as a missing dose.
                sql = @"SELECT d.MA_DOI_TUONG AS MaDoiTuong,
                                  l.VACXIN_ID         AS VacxinId,
                                  l.THU_TU_MUI_TIEM   AS ThuTuMuiTiem,
                                  (
                                  CASE l.TRANG_THAI_MUI_TIEM
                                    WHEN 2
                                    THEN 1
                                    ELSE 0
                                  END) AS TrangThaiMuiTiem
                                FROM DOI_TUONG_2 d
                                JOIN LICH_SU_TIEM_2 l
                                ON d.DOI_TUONG_2_ID   = l.DOI_TUONG_ID
                                WHERE d.IS_ACTIVE     = 0
                                AND l.IS_ACTIVE       = 0
                                AND d.MA_DOI_TUONG    = :MaDoiTuong
                                AND l.THU_TU_MUI_TIEM = :Stt
                                AND l.VACXIN_ID       = :VacxinIdOrKhangNguyenId";
                // Chosen when a vaccine id is given, even if an antigen id is given as well.
                id = vacxinId;
            }
            else if(khangNguyenId.HasValue)
            {
                // Antigen history rows carry no status, so a match always reports 1. Only the
                // person's IS_ACTIVE is checked here, not the antigen row's.
                sql = @"SELECT d.MA_DOI_TUONG AS MaDoiTuong,
                                l.KHANG_NGUYEN_ID   AS KhangNguyenId,
                                l.STT               AS ThuTuMuiTiem,
                                1 AS TrangThaiMuiTiem
                            FROM DOI_TUONG_2 d
                            JOIN LICH_SU_TIEM_KHANG_NGUYEN l
                            ON d.DOI_TUONG_2_ID   = l.DOI_TUONG_ID
                            WHERE d.IS_ACTIVE     = 0
                            AND d.MA_DOI_TUONG    = :MaDoiTuong
                            AND l.STT             = :Stt
                            AND l.KHANG_NGUYEN_ID = :VacxinIdOrKhangNguyenId";
                // The antigen id is bound in place of the vaccine id.
                id = khangNguyenId;
            }
            else
            {
                // Thrown before any connection is opened.
                throw new ArgumentException("Bạn phải nhập Vắc xin hoặc Kháng nguyên");
            }

            // The connection comes from GetDbConnection and is disposed at the end of the using
            // block.
            using (IDbConnection conn = this.GetDbConnection())
            {
                // A single connection serves one query per person code. A long list means that
                // many round trips.
                conn.Open();
                foreach (var maDoiTuong in dsMaDoiTuong)
                {
                    // Bound through an anonymous object. When thuTuMuiTiem is null, :Stt compares
                    // to NULL in SQL and no row matches.
                    var model = conn.QueryFirstOrDefault<KiemTraMuiTiemBO>(sql,
                    new
                    {
                        MaDoiTuong = maDoiTuong,
                        Stt = thuTuMuiTiem,
                        VacxinIdOrKhangNguyenId = id
                    });

                    if(model == null)
                    {
                        // The fallback echoes the inputs with status 0. ThuTuMuiTiem is read with
                        // .Value, so it needs thuTuMuiTiem to have a value.
                        model = new KiemTraMuiTiemBO()
                        {
                            MaDoiTuong = maDoiTuong,
                            VacxinId = vacxinId,
                            KhangNguyenId = khangNguyenId,
                            ThuTuMuiTiem = thuTuMuiTiem.Value,
                            TrangThaiMuiTiem = 0
                        };
                    }

                    // Found or fallback, each code adds exactly one entry.
                    result.Add(model);
                }

                conn.Close();
            }

            // The list is returned after the connection has been closed.
            return result;
        }
    }
}

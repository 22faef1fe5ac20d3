/*
 * Builds the post-vaccination follow-up view for one child in one vaccination plan. It resolves
 * the child's list entry, the active follow-up record and the plan, and throws a user-facing
 * exception when any of them is missing. It then reads the assigned staff name and joins the
 * recorded reactions with the reaction catalogue. The first joined row decides how the reactions
 * are classified. For a severe reaction it also reads the treatment record and expands its JSON
 * list of treatment places.
 */
using System.Collections.Generic;
using System.Linq;
using Business.CommonBusiness.KeHoachTiem;
using Business.CommonBusiness.NiisBO;
using Business.Exceptions;
using Model.TCMR;
using Newtonsoft.Json.Linq;
using Business.CommonHelper;

namespace Business.Business.NiisBusiness
{
    public partial class NiisKeHoachTiemBusiness : GenericBussiness<KE_HOACH_TIEM>
    {

        #region api ghi nhan sau tiem
        /// <summary>
        /// The follow-up record is matched by the plan id plus the subject id taken from the list
        /// entry, so the list id only serves to find that subject.
        /// </summary>
        public TheoDoiSauTiemDto LayThongTinTheoDoiSauTiem(long ke_hoach_tiem_id, long danh_sach_tre_tiem_id)
        {
            // The first two values are parent ids in the reaction catalogue for the ordinary and
            // severe groups. The last two are result codes whose free text is copied into
            // KET_QUA_KHAC.
            const int PHAN_UNG_THONG_THUONG = 2;
            const int PHAN_UNG_NANG = 3;
            const int KET_QUA_KHAC_THONG_THUONG = 7;
            const int KET_QUA_KHAC_NANG = 14;

            var theoDoiSauTiemBusiness = GetBusiness<TheoDoiSauTiemBusiness>();
            var danhSachTreTiemBusiness = GetBusiness<DanhSachTreTiemBusiness>();
            var lichSuTiem2Business = GetBusiness<LichSuTiem2Business>();
            var lichSuPhanUngTiemBusiness = GetBusiness<LichSuPhanUngTiemBusiness>();
            var xuTriSauTiemBusiness = GetBusiness<XuTriSauTiemBusiness>();

            // An inactive or unknown list entry stops the call here, before any follow-up data is
            // read.
            var danhSachTreTiemEntity = context.DANH_SACH_TRE_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.ACTIVE && x.DANH_SACH_TRE_TIEM_ID == danh_sach_tre_tiem_id);
            if (danhSachTreTiemEntity == null) throw new UserFriendlyException("Đối tượng không nằm trong kế hoạch");

            // If several active records match the plan and subject, whichever the query returns
            // first is used.
            var theoDoiSauTiemEntity = context.THEO_DOI_SAU_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.KE_HOACH_TIEM_ID == ke_hoach_tiem_id
                                    && x.DOI_TUONG_ID == danhSachTreTiemEntity.DOI_TUONG_ID);
            // The plan check runs before the follow-up null check, so a missing plan is reported
            // first even when the follow-up is also absent.
            var keHoachTiemEntity = context.KE_HOACH_TIEM.FirstOrDefault(x => x.IS_ACTIVE == Constants.ACTIVE && x.KE_HOACH_TIEM_ID == ke_hoach_tiem_id);
            if (keHoachTiemEntity == null) throw new UserFriendlyException("Kế hoạch tiêm không tồn tại");

            var result = new TheoDoiSauTiemDto();

            // A child with no active follow-up record for this plan gets a friendly message.
            if (theoDoiSauTiemEntity == null) throw new UserFriendlyException("Đối tượng chưa có thông tin theo dõi sau tiêm");
            // First is used rather than FirstOrDefault, so a staff id with no matching CAN_BO row
            // raises an exception instead of leaving the name empty.
            result.CanBoTheoDoiId = (long?)theoDoiSauTiemEntity.CAN_BO_THEO_DOI_ID;
            if (result.CanBoTheoDoiId != null)
            {
                result.TenCanBoTheoDoi = context.CAN_BO.First(x => x.CAN_BO_ID == theoDoiSauTiemEntity.CAN_BO_THEO_DOI_ID).TEN_CAN_BO;
            }

            // Reaction rows are inner-joined to active catalogue entries, so a row whose catalogue
            // entry is inactive drops out. The catalogue id is cast to short to match the type of
            // PHAN_UNG_ID.
            var lichSuPhanUngQuery = context.LICH_SU_PHAN_UNG_SAU_TIEM
                 .Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID);
            var phanUngSauTiemQuery = context.PHAN_UNG_SAU_TIEM.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE);
            var lichSuPhanUngSauTiemEntity = lichSuPhanUngQuery.Join(phanUngSauTiemQuery,
                                                x => x.PHAN_UNG_ID,
                                                y => (short)y.PHAN_UNG_SAU_TIEM_ID,
                                                (x, y) => new { PUST = x, y.MO_TA, y.PHAN_UNG_CHA_ID })
                            .ToList();
            // ToList never yields null, so only the empty case reaches the else branch, which
            // reports no reaction.
            if (lichSuPhanUngSauTiemEntity != null && lichSuPhanUngSauTiemEntity.Count > 0)
            {
                // No ordering is applied, so the first row is whatever the query returns first.
                // The loops below still add every joined row to the chosen category, even rows
                // with a different parent.
                var firstRecord = lichSuPhanUngSauTiemEntity.First();
                result.PhanUngSauTiem = new PhanUngSauTiemBO();

                // The no-reaction and other cases compare the reaction id itself, while the
                // ordinary and severe cases compare the catalogue parent id. If none matches,
                // PhanUngSauTiem keeps its default LOAI_PHAN_UNG.
                if (firstRecord.PUST.PHAN_UNG_ID == (int)UIConstant.PHAN_UNG_SAU_TIEM.KHONG_CO_PHAN_UNG)
                {
                    result.PhanUngSauTiem.LOAI_PHAN_UNG = (short)UIConstant.PHAN_UNG_SAU_TIEM.KHONG_CO_PHAN_UNG;
                }
                else if (firstRecord.PUST.PHAN_UNG_ID == (int)UIConstant.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC)
                {
                    result.PhanUngSauTiem.LOAI_PHAN_UNG = (short)UIConstant.PHAN_UNG_SAU_TIEM.PHAN_UNG_KHAC;
                    // NGAY_PHAN_UNG must be set for this case, because .Value throws on null. The
                    // time is formatted as hours:minutes followed by day/month/year.
                    result.PhanUngSauTiem.PHAN_UNG_KHAC = new PhanUngKhacBO
                    {
                        NGAY_PHAN_UNG = firstRecord.PUST.NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy"),
                        GHI_CHU = firstRecord.PUST.GHI_CHU
                    };
                }
                else if (firstRecord.PHAN_UNG_CHA_ID == (decimal)PHAN_UNG_THONG_THUONG)
                {
                    result.PhanUngSauTiem.LOAI_PHAN_UNG = 2; // phan ung thong thuong
                    result.PhanUngSauTiem.PHAN_UNG_THONG_THUONG = new PhanUngThongThuongBO();
                    result.PhanUngSauTiem.PHAN_UNG_THONG_THUONG.NGAY_PHAN_UNG = firstRecord.PUST.NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy");
                    result.PhanUngSauTiem.PHAN_UNG_THONG_THUONG.KET_QUA = new List<KetQuaPhanUngSauTiem>();

                    foreach (var record in lichSuPhanUngSauTiemEntity)
                    {
                        var ketQuaPhanUngSauTiemBO = new KetQuaPhanUngSauTiem();
                        ketQuaPhanUngSauTiemBO.MA_KET_QUA = record.PUST.PHAN_UNG_ID.Value;
                        ketQuaPhanUngSauTiemBO.TEN_KET_QUA = record.MO_TA;

                        // Only code 7 carries free text in this group. If several rows had that
                        // code, the last one's text would be kept.
                        if (record.PUST.PHAN_UNG_ID == KET_QUA_KHAC_THONG_THUONG)
                        {
                            result.PhanUngSauTiem.PHAN_UNG_THONG_THUONG.KET_QUA_KHAC = record.PUST.PHAN_UNG_KHAC;
                        }

                        result.PhanUngSauTiem.PHAN_UNG_THONG_THUONG.KET_QUA.Add(ketQuaPhanUngSauTiemBO);
                    }

                }
                else if (firstRecord.PHAN_UNG_CHA_ID == (decimal)PHAN_UNG_NANG)
                {
                    result.PhanUngSauTiem.LOAI_PHAN_UNG = 3; // phan ung nang
                    result.PhanUngSauTiem.PHAN_UNG_NANG = new PhanUngNangBO();
                    result.PhanUngSauTiem.PHAN_UNG_NANG.NGAY_PHAN_UNG = firstRecord.PUST.NGAY_PHAN_UNG.Value.ToString("HH:mm dd/MM/yyyy");
                    result.PhanUngSauTiem.PHAN_UNG_NANG.KET_QUA = new List<KetQuaPhanUngSauTiem>();

                    foreach (var record in lichSuPhanUngSauTiemEntity)
                    {
                        var ketQuaPhanUngSauTiemBO = new KetQuaPhanUngSauTiem();
                        ketQuaPhanUngSauTiemBO.MA_KET_QUA = record.PUST.PHAN_UNG_ID.Value;
                        ketQuaPhanUngSauTiemBO.TEN_KET_QUA = record.MO_TA;

                        // Code 14 plays the same free-text role for the severe group that code 7
                        // plays for the ordinary group.
                        if (record.PUST.PHAN_UNG_ID == KET_QUA_KHAC_NANG)
                        {
                            result.PhanUngSauTiem.PHAN_UNG_NANG.KET_QUA_KHAC = record.PUST.PHAN_UNG_KHAC;
                        }

                        result.PhanUngSauTiem.PHAN_UNG_NANG.KET_QUA.Add(ketQuaPhanUngSauTiemBO);
                    }

                    // Treatment details are read only for severe reactions, and only the first
                    // active treatment row of this follow-up.
                    var xuTriSauTiemEntity = context.XU_TRI_SAU_TIEM.Where(x => x.IS_ACTIVE == Constants.IS_ACTIVE && x.THEO_DOI_SAU_TIEM_ID == theoDoiSauTiemEntity.THEO_DOI_SAU_TIEM_ID).FirstOrDefault();

                    if (xuTriSauTiemEntity != null)
                    {
                        result.PhanUngSauTiem.PHAN_UNG_NANG.TINH_TRANG_HIEN_TAI = xuTriSauTiemEntity.TINH_TRANG;
                        result.PhanUngSauTiem.PHAN_UNG_NANG.TIEN_SU_BENH_TAT = xuTriSauTiemEntity.TIEN_SU;
                        result.PhanUngSauTiem.PHAN_UNG_NANG.NGUOI_BAO_CAO = xuTriSauTiemEntity.NGUOI_BAO_CAO;
                        result.PhanUngSauTiem.PHAN_UNG_NANG.NGUOI_XU_TRI = xuTriSauTiemEntity.NGUOI_XU_TRI;

                        if (xuTriSauTiemEntity.TINH_TRANG == 3)// tu vong
                        {
                            // NGAY_TU_VONG must be set whenever TINH_TRANG is 3, because .Value
                            // throws on null.
                            result.PhanUngSauTiem.PHAN_UNG_NANG.NGAY_TU_VONG = xuTriSauTiemEntity.NGAY_TU_VONG.Value.ToString("dd/MM/yyyy");
                        }
                        else if (xuTriSauTiemEntity.TINH_TRANG == 4) // khac
                        {
                            result.PhanUngSauTiem.PHAN_UNG_NANG.GHI_CHU_TINH_TRANG_HIEN_TAI = xuTriSauTiemEntity.MO_TA_TINH_TRANG;
                        }

                        // A non-empty CACH_XU_TRI is what marks the case as treated. The field
                        // holds a JSON array of objects with NOIXUTRIID and CACHXUTRI keys.
                        if (!string.IsNullOrEmpty(xuTriSauTiemEntity.CACH_XU_TRI))
                        {
                            result.PhanUngSauTiem.PHAN_UNG_NANG.XU_TRI_SAU_TIEM = (short)XuTriSauTiemTypes.CO;

                            // JArray.Parse throws on malformed JSON. For an element such as
                            // {"NOIXUTRIID":6,...}, the place text is taken from NOI_XU_TRI_KHAC
                            // instead of that element's CACHXUTRI. Every other id uses its own
                            // CACHXUTRI.
                            var noiXuTriSauTiemBODb = JArray.Parse(xuTriSauTiemEntity.CACH_XU_TRI).Select(x => new NoiXuTriSauTiemBO()
                            {
                                NOI_XU_TRI_ID = x["NOIXUTRIID"].Value<short>(),
                                CACH_XU_TRI = x["NOIXUTRIID"].Value<short>() == 6 ? xuTriSauTiemEntity.NOI_XU_TRI_KHAC : x["CACHXUTRI"].Value<string>()
                            }).ToList();

                            result.PhanUngSauTiem.PHAN_UNG_NANG.NOI_XU_TRI = noiXuTriSauTiemBODb;
                        }
                        else
                        {
                            result.PhanUngSauTiem.PHAN_UNG_NANG.XU_TRI_SAU_TIEM = (short)XuTriSauTiemTypes.KHONG;
                        }
                    }
                    else
                    {
                        // A severe reaction with no treatment row is reported the same way as one
                        // whose treatment text is empty.
                        result.PhanUngSauTiem.PHAN_UNG_NANG.XU_TRI_SAU_TIEM = (short)XuTriSauTiemTypes.KHONG;
                    }
                }
            }
            else
            {
                // A follow-up record with no joined reaction rows is reported as no reaction, the
                // same as an explicit no-reaction entry.
                result.PhanUngSauTiem = new PhanUngSauTiemBO
                {
                    LOAI_PHAN_UNG = (short)UIConstant.PHAN_UNG_SAU_TIEM.KHONG_CO_PHAN_UNG
                };
            }

            return result;
        }
        #endregion
    }
}

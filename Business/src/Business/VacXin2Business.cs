/*
 * Looks up vaccine records (VACXIN_2) on top of the generic business base. Some lookups go through
 * the inherited All query and others go through the context passed to the constructor. Most
 * lookups keep only active rows. getListVacXinByListId joins each vaccine to its antigen rows to
 * count how many active antigens it has.
 */
using Business.CommonBusiness;
using DAL.Repository;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;
using Business.CommonHelper;

namespace Business.Business
{
    public partial class VacXin2Business : GenericBussiness<VACXIN_2>
    {
        public VacXin2Business(Entities context = null) : base(context)
        {
            // Replaces the base repository with a VacXin2Repository bound to the same context.
            repository = new VacXin2Repository(context);
        }

        public List<VACXIN_2> GetAllVacXin()
        {
            var lstVx = All;
            var result = lstVx.Where(vx => vx.IS_ACTIVE == Constant.IS_ACTIVE).OrderBy(x => x.TEN_VACXIN).ToList();
            return result;
        }

        public List<DanhSachVacXin2BO> getListVacXinByListId(List<string> ListVacXinID)
        {
            var result = new List<DanhSachVacXin2BO>();

            if (ListVacXinID != null)
            {
                var lstDSVacXin = new List<DanhSachVacXin2BO>();
                foreach (string id in ListVacXinID)
                {
                    // short.Parse throws on a non-numeric id, or on one beyond the short range
                    // such as "40000".
                    var vxid = short.Parse(id);
                    // Each active antigen link produces one row, so a vaccine with three active
                    // antigens yields three identical vaccine rows.
                    lstDSVacXin = context.VACXIN_2.Join(context.VACXIN_KHANG_NGUYEN, vx => vx.VACXIN_ID, vxkn => vxkn.VACXIN_ID, (vx, vxkn) => new { vx, vxkn }).Where(x => x.vx.IS_ACTIVE == Constant.IS_ACTIVE && x.vxkn.IS_ACTIVE == Constant.IS_ACTIVE && x.vx.VACXIN_ID == vxid).Select(x => new DanhSachVacXin2BO
                    {
                        VACXIN_ID = x.vx.VACXIN_ID,
                        TEN_VACXIN = x.vx.TEN_VACXIN,
                        TEN_THUONG_MAI = x.vx.TEN_THUONG_MAI,
                        NGAYTAO = x.vx.NGAY_TAO,
                        NGUOITAO = x.vx.NGUOI_TAO,
                        NGAYSUA = x.vx.NGAY_SUA,
                        NGUOISUA = x.vx.NGUOI_SUA,
                        IS_ACTIVE = x.vx.IS_ACTIVE,
                    }).OrderBy(o => o.VACXIN_ID).ToList();
                    // With three rows, every row gets SO_LUONG_KHANG_NGUYEN = 3 and only the first
                    // is kept. A vaccine with no active antigen yields no rows and is skipped.
                    foreach (var row in lstDSVacXin)
                        row.SO_LUONG_KHANG_NGUYEN = lstDSVacXin.Count;
                    var first = lstDSVacXin.FirstOrDefault();
                    if (first != null)
                        result.Add(first);
                }
                // Vaccines with the most antigens come first. An id repeated in the input appears
                // repeatedly here.
                result = result.OrderByDescending(o => o.SO_LUONG_KHANG_NGUYEN).ToList();
            }

            return result;
        }

        public List<string> getDsTenVacxin(int[] vacxinIds)
        {
            // Inactive vaccines are omitted, and the names come back in no specified order.
            return context.VACXIN_2
                            .Where(vx => vx.IS_ACTIVE == Constant.IS_ACTIVE && vacxinIds.Contains(vx.VACXIN_ID))
                            .Select(vx => vx.TEN_VACXIN).ToList();
        }

        public VACXIN_2 GetVacXinByID(int vacxinId)
        {
            // Has no IS_ACTIVE filter, so inactive vaccines are returned too.
            return All.Where(vx => vx.VACXIN_ID == vacxinId).FirstOrDefault();
        }

        /// <summary>
        /// The active vaccine whose diluent is the given supply item, or null.
        /// </summary>
        public VACXIN_2 GetVacXinByDungMoiID(decimal dungMoiId)
        {
            return All.Where(vx => vx.IS_ACTIVE == Constant.IS_ACTIVE && vx.DUNG_MOI_ID == dungMoiId).FirstOrDefault();
        }

        public VACXIN_2 GetVacXinByMuiTiemID(decimal MuiTiemID)
        {
            // Returns null when the dose is missing, or when either the dose or its vaccine is
            // inactive.
            var vc = context.VACXIN_2.Join(context.MUI_TIEM_2, vx2 => vx2.VACXIN_ID, mt2 => mt2.VACXIN_ID, (vx2, mt2) => new { vx2, mt2 }).Where(x => x.vx2.IS_ACTIVE == Constant.IS_ACTIVE && x.mt2.IS_ACTIVE == Constant.IS_ACTIVE && x.mt2.MUI_TIEM_ID == MuiTiemID)
                .Select(x => x.vx2)
                .FirstOrDefault();
            return vc;
        }
    }
}

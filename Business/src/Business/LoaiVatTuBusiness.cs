/*
 * Reads LOAI_VAT_TU records, either as entities through the base's All query or as
 * DanhSachLoaiVatTuBO objects built straight from the context, and both lists keep only rows whose
 * IS_ACTIVE equals 0.
 */
using Business.CommonBusiness;
using DAL.Repository;
using Model.TCMR;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    public class LoaiVatTuBusiness : GenericBussiness<LOAI_VAT_TU>
    {
        public LoaiVatTuBusiness(Entities context = null)
            : base(context)
        {
            this.repository = new LoaiVatTuRepository(context);
        }
        public List<DanhSachLoaiVatTuBO> GetListLoaiVatTu()
        {
            // Queries context.LOAI_VAT_TU rather than All, and the Select copies each listed
            // column into a new DanhSachLoaiVatTuBO, so callers get these objects and never the
            // entities.
            return context.LOAI_VAT_TU.Where(loaivattu => loaivattu.IS_ACTIVE == 0)
                .Select(loaivattu => new DanhSachLoaiVatTuBO
                {
                    MA_LOAI_VAT_TU = loaivattu.MA_LOAI_VAT_TU,
                    IS_ACTIVE = loaivattu.IS_ACTIVE,
                    LOAI_VAT_TU_ID = loaivattu.LOAI_VAT_TU_ID,
                    NGAY_SUA = loaivattu.NGAY_SUA,
                    NGAY_TAO = loaivattu.NGAY_TAO,
                    TEN_LOAI_TU = loaivattu.TEN_LOAI_TU,
                    NGUOI_SUA = loaivattu.NGUOI_SUA,
                    NGUOI_TAO = loaivattu.NGUOI_TAO
                }).ToList().ToList();
        }
        public LOAI_VAT_TU GetLoaiVatTuById(int LOAI_VAT_TU_ID)
        {
            // Null when no row has this id.
            return All.Where(t => t.LOAI_VAT_TU_ID == LOAI_VAT_TU_ID).FirstOrDefault();
        }
        public List<LOAI_VAT_TU> GetAllLoaiVatTu()
        {
            // Same IS_ACTIVE filter as GetListLoaiVatTu, but returns the entities themselves.
            return All.Where(o => o.IS_ACTIVE == 0).ToList();
        }
    }
}

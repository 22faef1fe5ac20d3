using Model.TCMR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Business
{
    /// <summary>
    /// The item lines (GIAO_DICH_VAT_TU) of stock transactions.
    /// </summary>
    public class GiaoDichVatTuBusiness : GenericBussiness<GIAO_DICH_VAT_TU>
    {
        public GiaoDichVatTuBusiness(Entities context = null) : base(context)
        {
        }

        /// <summary>
        /// The newest live line moving this item, lot, expiry and maker into or out of the
        /// warehouse, by transaction date; null when there is none. A null argument matches null.
        /// </summary>
        public GIAO_DICH_VAT_TU GetGDVTGanNhatByParams(decimal khoId, decimal vatTuId, string soLo, DateTime? hanDung, decimal? nhaSanXuatId)
        {
            return (from gdvt in context.GIAO_DICH_VAT_TU
                    join gd in context.GIAO_DICH on gdvt.GIAO_DICH_ID equals gd.GIAO_DICH_ID
                    where gd.IS_ACTIVE == IS_ACTIVE.ACTIVE && gdvt.IS_ACTIVE == IS_ACTIVE.ACTIVE
                        && (gd.KHO_NHAP == khoId || gd.KHO_XUAT == khoId)
                        && gdvt.VAT_TU_ID == vatTuId && gdvt.SO_LO == soLo && gdvt.HAN_DUNG == hanDung
                        && gdvt.NHA_SAN_XUAT_ID == nhaSanXuatId
                    orderby gd.NGAY_GIAO_DICH descending, gdvt.GIAO_DICH_VAT_TU_ID descending
                    select gdvt).FirstOrDefault();
        }

        /// <summary>
        /// Ids of the live lines of one transaction.
        /// </summary>
        public List<decimal> GetListGiaoDichVatTuIdByGiaoDichId(decimal giaoDichId)
        {
            return All.Where(o => o.GIAO_DICH_ID == giaoDichId && o.IS_ACTIVE == IS_ACTIVE.ACTIVE)
                .Select(o => o.GIAO_DICH_VAT_TU_ID).ToList();
        }
    }
}

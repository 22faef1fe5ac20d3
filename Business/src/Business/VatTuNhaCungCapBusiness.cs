/*
 * Links VAT_TU records to NHA_CUNG_CAP records through VAT_TU_NHA_CUNG_CAP rows, and writes each
 * change at once through the base class's Insert or Update followed by Save.
 */
using DAL.Repository;
using Model.TCMR;
using System.Linq;

namespace Business.Business
{
    public class VatTuNhaCungCapBusiness : GenericBussiness<VAT_TU_NHA_CUNG_CAP>
    {
        public VatTuNhaCungCapBusiness(Entities context = null) : base(null)
        {
            // The base constructor gets null, and the repository is built here from the context
            // passed in, which may itself be null.
            this.repository = new GenericRepository<VAT_TU_NHA_CUNG_CAP>(context);
        }
        public void AddVatTuNhaCungCap(int? VAT_TU_ID, int NHA_CUNG_CAP_ID)
        {
            VAT_TU_NHA_CUNG_CAP vat_tu_nha_cung_cap = new VAT_TU_NHA_CUNG_CAP
            {
                IS_ACTIVE = 0,
                NHA_CUNG_CAP_ID = NHA_CUNG_CAP_ID,
                VAT_TU_ID = VAT_TU_ID
            };
            Insert(vat_tu_nha_cung_cap);
            Save();
        }

        public void DeleteVatTuNhaCungCap(int VAT_TU_NHA_CUNG_CAP_ID)
        {
            VAT_TU_NHA_CUNG_CAP vat_tu_nha_cung_cap;
            vat_tu_nha_cung_cap = context.VAT_TU_NHA_CUNG_CAP.Where(i => i.VAT_TU_NHA_CUNG_CAP_ID == VAT_TU_NHA_CUNG_CAP_ID).FirstOrDefault();
            // Deleting only changes a flag: the row stays in place with IS_ACTIVE set to 1, while
            // new links start at 0.
            vat_tu_nha_cung_cap.IS_ACTIVE = 1;
            Update(vat_tu_nha_cung_cap);
            Save();
        }
    }
}

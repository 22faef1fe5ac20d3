/*
 * Declares a report class whose only search method has an empty body and returns nothing.
 */
using Business.CommonBusiness.DichVuTCDV;
using Model.TCMR;
using Z.EntityFramework.Plus;

namespace Business.Business.DichVuTCDV
{
    public class TcdvBaoCaoPhanMemBusiness : GenericBussiness<object>
    {
        public void TimKiem(TcdvBaoCaoTieuDungDichVuPhanMemTimKiemInput input)
        {
        }
    }
}

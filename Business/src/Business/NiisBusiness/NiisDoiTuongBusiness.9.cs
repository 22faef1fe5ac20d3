using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Model.TCMR;
using Nest;

namespace Business.Business.NiisBusiness
{
    public partial class NiisDoiTuongBusiness : GenericBussiness<DOI_TUONG_2>
    {
    }
}

using Model.TCMR;
using Nest;
using Elasticsearch.Net;
using Business.Business;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using Business.CommonBusiness.Elasticsearch;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

    }
}

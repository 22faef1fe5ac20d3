using Model.ModelReport;
using Model.TCMR;
using Model.Dictionary;
using Model.NiisObject;
using Utility;
using Nest;
using Elasticsearch.Net;
using Business.Business;
using Business.Core;
using Business.Utility;
using Model.ModelView;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using Business.CommonBusiness.Elasticsearch;
using Model.EPI;
namespace Business.CommonBusiness
{
    public partial class BaoCaoBusiness : GenericBussiness<TinhHinhSuDungVacxinDungCuTiemChung>
    {

    }
}

using Business.Business;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using DAL.Mongo;
using Model;
using Model.TCMR;
using Nest;
using Newtonsoft.Json;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
       
    }
}

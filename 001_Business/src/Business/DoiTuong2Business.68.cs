using Business.Business;
using Business.CommonBusiness;
using Business.CommonBusiness.Elasticsearch;
using Business.Utils;
using DAL.Mongo;
using DAL.TCMR;
using KSKTiemChung.API.Business;
using Logging;
using Model;
using Model.AccountIDO;
using Model.TCMR;
using Nest;
using Newtonsoft.Json;
using Payment.Utility.Hash;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;

namespace Business.Business
{
    public partial class DoiTuong2Business : GenericBussiness<Model.TCMR.DOI_TUONG_2>
    {
       
    }
}

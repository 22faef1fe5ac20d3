using DAL;
using DAL.Infrastructure;
using DAL.Infrastructure.Ado;
using DAL.Infrastructure.NiisLog;
using DAL.Mongo;
using DAL.Mongo.Mongo_Service;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class BOTINH
    {
        public decimal TINH_ID { get; set; }
    }
}

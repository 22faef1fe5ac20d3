using DAL;
using DAL.Infrastructure;
using DAL.Infrastructure.Ado;
using DAL.Infrastructure.NiisLog;
using DAL.Mongo;
using DAL.Mongo.Mongo_Service;
using MongoDB.Driver;
using System;

namespace Business.CommonBusiness
{
    /// <summary>
    /// So luong BO
    /// </summary>
    public class SO_LUONG_BO
    {
        public Nullable<decimal> TINH_ID { get; set; }
        public string TINH { get; set; }
        public decimal SO_LUONG { get; set; }
    }
}

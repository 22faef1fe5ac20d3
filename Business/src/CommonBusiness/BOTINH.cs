/*
 * Wraps a single decimal TINH_ID; the search classes carry it as int.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class BOTINH
    {
        public decimal TINH_ID { get; set; }
    }
}

/*
 * Wraps a single NOI_DUNG string and nothing else.
 */
using DAL;
using DAL.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace Business.CommonBusiness
{
    public class THONGBAOHETHONG
    {
        public string NOI_DUNG { get; set; }
    }
}

/*
 * Records one top-up by login name and numeric id, with a card code, a serial, a time and the full
 * result object embedded as a sub-document.
 */
using MongoDB.Bson;
using Payment.Utility.Object;
using System;

namespace DAL.Mongo.TinNhan
{
    public class LOG_NAP_TIEN_DAI_LY
    {
        public ObjectId id { get; set; }
        public string TEN_DANG_NHAP { get; set; }
        public decimal DAI_LY_ID { get; set; }
        public string MA_THE_CAO { get; set; }
        public string SO_SERI { get; set; }
        public DateTime THOI_GIAN_NAP { get; set; }
        public Payment.Utility.Object.LoaderObject.TopupLoaderResult TOP_UP_RESULT { get; set; }      
    }
}

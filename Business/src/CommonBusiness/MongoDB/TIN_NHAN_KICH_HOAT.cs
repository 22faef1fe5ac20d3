/*
 * Maps a MongoDB document whose element names are fixed by BsonElement attributes equal to the
 * property names, so a C# rename leaves the stored field name unchanged.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
namespace Business.CommonBusiness.MongoDB
{
    public class TIN_NHAN_KICH_HOAT
    {
        public ObjectId Id { get; set; }
        [BsonElement("DICH_VU_DANG_KY_ID")]
        public decimal DICH_VU_DANG_KY_ID { get; set; }
        [BsonElement("SO_DIEN_THOAI")]
        public string SO_DIEN_THOAI { get; set; }
        [BsonElement("NOI_DUNG")]
        public string NOI_DUNG { get; set; }
        [BsonElement("TRANG_THAI")]
        public int TRANG_THAI { get; set; }
        [BsonElement("NGAY_TAO")]
        public DateTime NGAY_TAO { get; set; }
        /// <summary>
        /// Nullable, unlike NGAY_TAO, so a record can be stored with this date unset.
        /// </summary>
        [BsonElement("NGAY_GUI")]
        public DateTime? NGAY_GUI { get; set; }
    }
}

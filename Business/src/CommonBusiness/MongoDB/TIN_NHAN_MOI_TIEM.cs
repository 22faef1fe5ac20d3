/*
 * Maps a MongoDB document with no BsonElement attributes, so each stored field name follows its
 * property name exactly as written, including the lowercase id.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Business.CommonBusiness.MongoDB
{
    public class TIN_NHAN_MOI_TIEM
    {
        public ObjectId id { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string NOI_DUNG { get; set; }
        public decimal NGUOI_TAO { get; set; }
        public decimal CO_SO_TAO { get; set; }
        public DateTime NGAY_TAO { get; set; }
        public int TRANG_THAI { get; set; }
        public int IS_ACTIVE { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NOI_DUNG_EN { get; set; }
        public DateTime? THOI_GIAN_GUI { get; set; }
        /// <summary>
        /// NGAY_GUI and GIO_GUI are kept as text beside the nullable DateTime THOI_GIAN_GUI, so
        /// nothing here parses them or keeps the three in step.
        /// </summary>
        public string NGAY_GUI { get; set; }
        public string GIO_GUI { get; set; }
        public DateTime NGAY_DU_DINH_TIEM { get; set; }
        public decimal DANH_SACH_TRE_TIEM_ID { get; set; }
    }
    
}

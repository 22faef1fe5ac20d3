/*
 * Logs one sent message: person id, phone, text, message type and optional network. The send
 * moment is stored both as a DateTime and as separate date and time strings.
 */
using MongoDB.Bson;
using System;

namespace DAL.Mongo.TinNhan
{
    public class LOG_TIN_NHAN
    {
        public ObjectId id { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public DateTime THOI_GIAN_GUI { get; set; }
        public string NGAY_GUI { get; set; }
        public string GIO_GUI { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NOI_DUNG { get; set; }
        public short LOAI_TIN_NHAN { get; set; }
        /// <summary>
        /// Nullable, so log entries with no linked registration keep null here.
        /// </summary>
        public decimal? DICH_VU_DANG_KY_ID { get; set; }       
        public short? MOBILE_NETWORK { get; set; }
    }
}

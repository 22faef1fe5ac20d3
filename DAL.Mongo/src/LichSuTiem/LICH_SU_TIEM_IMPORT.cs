/*
 * Holds one imported vaccination row. Most fields are nullable, so values absent in the source
 * stay null rather than becoming zero.
 */
using MongoDB.Bson;
using System;

namespace DAL.Mongo.LichSuTiem
{
    public class LICH_SU_TIEM_IMPORT
    {
        public ObjectId id { get; set; }
        public short? IS_ACTIVE { get; set; }
        public int? VACXIN_ID { get; set; }
        public short? THU_TU_MUI_TIEM { get; set; }
        public short? LOAI_CO_SO_TIEM { get; set; }
        public DateTime? NGAY_TAO { get; set; }
        public decimal? NGUOI_TAO { get; set; }
        public DateTime? NGAY_TIEM { get; set; }
        public decimal? DOI_TUONG_ID { get; set; }
        public short? TRANG_THAI_MUI_TIEM { get; set; }
        public decimal? CO_SO_ID { get; set; }
        public string LO_VACXIN { get; set; }
        public short? HINH_THUC_TIEM_CHUNG { get; set; }
        /// <summary>
        /// Unlike the fields above, this field and CO_SO_IMPORT_ID are non-nullable, so a document
        /// that lacks them reads back as 0.
        /// </summary>
        public short IS_SAVE_ORACLE { get; set; }
        public int CO_SO_IMPORT_ID { get; set; }
    }
}

/*
 * Holds one person's contact and identity fields, keyed by the decimal DOI_TUONG_2_ID, together
 * with optional booking details: a status, a booking id, a registration date and a session.
 * Registration places are kept as string ids and again as display names.
 */
using MongoDB.Bson;
using System;

namespace DAL.Mongo.DoiTuong
{
    public class DOI_TUONG_COVID_TELECARE
    {
        public ObjectId id { get; set; }
        public decimal DOI_TUONG_2_ID { get; set; }
        public string HO_TEN { get; set; }
        public DateTime NGAY_SINH { get; set; }
        public short GIOI_TINH { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string CMND { get; set; }
        public string THE_BHYT { get; set; }
        public string XA_DANG_KY_ID { get; set; }
        public string HUYEN_DANG_KY_ID { get; set; }
        public string TINH_DANG_KY_ID { get; set; }
        public string MA_COSO_DUYET { get; set; }
        /// <summary>
        /// The booking fields are all nullable, so a person with no booking keeps nulls, not zeros.
        /// </summary>
        public short? TRANG_THAI { get; set; }
        public int? DAT_TIEM_ID { get; set; }
        public DateTime? NGAY_DANG_KY_TIEM { get; set; }
        public short? BUOI_TIEM { get; set; }

        /// <summary>
        /// Names are stored beside the matching id fields above, so each document holds both the id
        /// and its name.
        /// </summary>
        public string TEN_TINH_DANG_KY { get; set; }
        public string TEN_HUYEN_DANG_KY { get; set; }
        public string TEN_XA_DANG_KY { get; set; }
        public string TEN_CO_SO_DUYET { get; set; }
        public string TEN_VACXIN { get; set; }

    }
}

/*
 * Holds one scheduled reminder for a person and a registered service: the reminder time, phone
 * number, message text in two fields, send status and send time. It also embeds the list of
 * service-detail entries and exposes their ids as one comma-joined string. Dates appear both as
 * DateTime values and as separate strings, and nothing here keeps those in step.
 */
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DAL.Mongo.TinNhan
{
    public class LICH_NHAN_TIN
    {
        public ObjectId id { get; set; }
        public decimal DOI_TUONG_ID { get; set; }
        public string HO_TEN { get; set; }
        public DateTime NGAY_SINH { get; set; }
        public string NGAY_SINH_STR { get; set; }
        public decimal DICH_VU_DANG_KY_ID { get; set; }
        public decimal DICH_VU_ID { get; set; }
        public string TEN_DICH_VU { get; set; }
        public DateTime THOI_GIAN_NHAC { get; set; }
        public string NGAY_NHAC { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string NOI_DUNG { get; set; }
        public string NOI_DUNG_EN { get; set; }
        public int TRANG_THAI_GUI { get; set; }
        public DateTime? THOI_GIAN_GUI { get; set; }
        public string NGAY_GUI { get; set; }
        public string GIO_GUI { get; set; }
        public List<DICH_VU_CHI_TIET_BO> DANH_SACH_DICH_VU_CHI_TIET { get; set; }
        /// <summary>
        /// Joins the detail ids in list order, using the current culture to format them. For ids
        /// 12, null and 7 it returns "12,,7", because a null id becomes an empty item.
        /// </summary>
        public string DANH_SACH_DICH_VU_CHI_TIET_STR { 
            get {
                if(DANH_SACH_DICH_VU_CHI_TIET != null && DANH_SACH_DICH_VU_CHI_TIET.Count>0)
                    return String.Join(",", DANH_SACH_DICH_VU_CHI_TIET.Select(x=>x.DICH_VU_CHI_TIET_ID).ToArray());
                // A null or empty list gives "", not null.
                return "";
            } }
    }
}

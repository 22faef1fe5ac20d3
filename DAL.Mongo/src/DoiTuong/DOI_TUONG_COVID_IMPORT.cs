/*
 * Holds one imported person record plus its import details: importing user and id, import time, a
 * validation value, log lines and a file ObjectId. It mirrors DOI_TUONG_COVID_HCM field for field
 * except for the priority-group field name.
 */
using DAL.Mongo.TinNhan;
using MongoDB.Bson;
using System;
using System.Collections.Generic;

namespace DAL.Mongo.DoiTuong
{
    public class DOI_TUONG_COVID_IMPORT
    {
        public ObjectId id { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public DateTime NGAY_SINH { get; set; }
        public short GIOI_TINH { get; set; }
        /// <summary>
        /// Named NHOM_DOI_TUONG_UU_TIEN here but MA_NHOM_DOI_TUONG_UU_TIEN in DOI_TUONG_COVID_HCM,
        /// so the two classes differ in this field name.
        /// </summary>
        public short NHOM_DOI_TUONG_UU_TIEN { get; set; }
        public string NOI_CONG_TAC { get; set; }
        public string SO_DIEN_THOAI { get; set; }
        public string CMND { get; set; }
        public string THE_BHYT { get; set; }
        public string XA_DANG_KY { get; set; }
        public string HUYEN_DANG_KY { get; set; }
        public string TINH_DANG_KY { get; set; }
        public string DIA_CHI_CHI_TIET { get; set; }
        public int? NOI_QUAN_LY { get; set; }
        public string MA_COSO_DUYET { get; set; }
        public int? CO_SO_IMPORT_ID { get; set; }
        public string TEN_COSO_IMPORT { get; set; }
        public string USERNAME { get; set; }
        public decimal USERID { get; set; }
        public short IS_VALIDATE { get; set; }
        /// <summary>
        /// Non-nullable DateTime, so a record whose import time was never set holds
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime NGAY_IMPORT { get; set; }
        public List<string> LOG { get; set; }
        public ObjectId FILE_IMPORT_ID { get; set; }
    }
}

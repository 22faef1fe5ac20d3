/*
 * Holds one imported person record together with where the data came from: the importing user and
 * id, the import time, a validation value, a list of log lines and the ObjectId of an import file.
 * Its fields match DOI_TUONG_COVID_IMPORT except for one name, so both map to the same BSON field
 * names apart from that one.
 */
using DAL.Mongo.TinNhan;
using MongoDB.Bson;
using System;
using System.Collections.Generic;

namespace DAL.Mongo.DoiTuong
{
    public class DOI_TUONG_COVID_HCM
    {
        public ObjectId id { get; set; }
        public string MA_DOI_TUONG { get; set; }
        public string HO_TEN { get; set; }
        public DateTime NGAY_SINH { get; set; }
        public short GIOI_TINH { get; set; }
        /// <summary>
        /// Differs from DOI_TUONG_COVID_IMPORT, which names this field NHOM_DOI_TUONG_UU_TIEN, so
        /// documents of the two classes do not share this BSON field name.
        /// </summary>
        public short MA_NHOM_DOI_TUONG_UU_TIEN { get; set; }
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
        public DateTime NGAY_IMPORT { get; set; }
        /// <summary>
        /// Saved as a BSON array of strings and stays null when never set, because there is no
        /// initializer.
        /// </summary>
        public List<string> LOG { get; set; }
        /// <summary>
        /// Has the same type as the id of FILE_IMPORT_DOI_TUONG.
        /// </summary>
        public ObjectId FILE_IMPORT_ID { get; set; }
    }
}

/*
 * Describes one import file: its name, link, importing id, import time, and two short status
 * values, IS_DONE and IS_SAVE.
 */
using MongoDB.Bson;
using System;

namespace DAL.Mongo.DoiTuong
{
    public class FILE_IMPORT_DOI_TUONG
    {
        public ObjectId id { get; set; }
        public string TEN_FILE { get; set; }
        public int? CO_SO_IMPORT_ID { get; set; }
        public string LINK { get; set; }
        public DateTime NGAY_IMPORT { get; set; }
        public short IS_DONE { get; set; }
        public short IS_SAVE { get; set; }
    }
}

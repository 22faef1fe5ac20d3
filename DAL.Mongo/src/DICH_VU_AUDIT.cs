/*
 * Has the same fields as DATA_AUDIT, so the two kinds of change record are stored alike but,
 * through MongoDbRepository, in collections named after each class.
 */
using MongoDB.Bson;
using System;

namespace DAL.Mongo
{
    public class DICH_VU_AUDIT
    {
        public ObjectId id { get; set; }
        public string CHANGED_TABLE { get; set; }
        public string CHANGED_COLUMN { get; set; }
        public decimal ROW_ID { get; set; }
        public DateTime CHANGED_DATE { get; set; }
        public string CHANGED_BY_USER { get; set; }
        public string CHANGED_BY_ORG { get; set; }
        public string NEW_VALUE { get; set; }
        public string OLD_VALUE { get; set; }
        public string CHANGED_COLUMN_DISPLAY_NAME { get; set; }
    }
}

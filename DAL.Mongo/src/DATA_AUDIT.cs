/*
 * Holds one recorded change to one column of one table row: which table, column and row, who
 * changed it and when, and the old and new values as text.
 */
using MongoDB.Bson;
using System;

namespace DAL.Mongo
{
    public class DATA_AUDIT
    {
        /// <summary>
        /// Under the MongoDB driver's default conventions a property named id maps to the
        /// document's _id.
        /// </summary>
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

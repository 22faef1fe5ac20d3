/*
 * Defines three document shapes. DONGBO_HSSK_AUDIT stores a DONGBO_HSSK_FILTER and a DOI_TUONG_2
 * payload as embedded sub-documents in one record. DONGBO_HSSK_AUDIT_COVID has the same fields
 * except that it has no filter and its payload is a DOI_TUONG_2_COVID. Each record also holds an
 * id string, a nullable date, a user number and an int status.
 */
using MongoDB.Bson;
using Model.TCMR;
using System;

namespace DAL.Mongo
{
    public class DONGBO_HSSK_AUDIT
    {
        public ObjectId id { get; set; }
        public string SYN_ID { get; set; }
        /// <summary>
        /// Stored inside the audit record itself, so each record carries its own copy of these
        /// filter values.
        /// </summary>
        public DONGBO_HSSK_FILTER SYN_FILTER { get; set; }
        public DateTime? SYN_DATE { get; set; }
        public int SYN_USER { get; set; }
        public DOI_TUONG_2 SYN_DATA { get; set; }
        public int SYN_STATUS { get; set; }
    }
    public class DONGBO_HSSK_AUDIT_COVID
    {
        public ObjectId id { get; set; }
        public string SYN_ID { get; set; }
        public DateTime? SYN_DATE { get; set; }
        public int SYN_USER { get; set; }
        public DOI_TUONG_2_COVID SYN_DATA { get; set; }
        public int SYN_STATUS { get; set; }
    }
    public class DONGBO_HSSK_FILTER
    {
        public string SYN_ID { get; set; }
        public DateTime? SYN_DATE_FILTER { get; set; }
        public int SYN_CAP { get; set; }
        public long SYN_TINH_ID { get; set; }
        public long SYN_HUYEN_ID { get; set; }
        public long SYN_XA_ID { get; set; }
        /// <summary>
        /// The range bounds are plain strings beside the nullable DateTime SYN_DATE_FILTER; nothing
        /// here checks their format or keeps them consistent with it.
        /// </summary>
        public string SYN_TUNGAY { get; set; }
        public string SYN_DENNGAY { get; set; }
        public int SYN_CHEDO_DONGBO { get; set; }
        public int SYS_TONG_DOITUONG { get; set; }
    }
}

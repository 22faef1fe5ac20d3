/*
 * Holds one audit record of an HTTP request as a MongoDB document, keyed by an ObjectId and
 * stamped with TimeAccessed.
 */
using MongoDB.Bson;
using System;
using System.Collections.Generic;

namespace Business.CommonBusiness.MongoDB
{
    public class AUDIT_TRAIL
    {
        public ObjectId Id { get; set; }
        public string UserName { get; set; }
        public string IpAddress { get; set; }
        public string RequestUrl { get; set; }
        /// <summary>
        /// Form fields and headers are kept as string-to-string maps, so each key carries exactly
        /// one string value.
        /// </summary>
        public IDictionary<string, string> FormVariables { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        public string HttpMethod { get; set; }
        public string ActionName { get; set; }
        public string ControllerName { get; set; }
        public string ActionParams { get; set; }
        public DateTime TimeAccessed { get; set; }
    }
}

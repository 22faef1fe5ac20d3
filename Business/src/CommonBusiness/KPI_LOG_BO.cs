/*
 * Property bag for one logged call: caller and node identifiers, request and response bodies as
 * raw strings, start and end times, a decimal duration and error code, and status text. Nothing
 * here derives DURATION from STARTTIME and ENDTIME, so whoever fills the object must set all three
 * consistently.
 */
using System;

namespace Business.CommonBusiness
{
    public class KPI_LOG_BO
    {
        public string APPLICATIONCODE { get; set; }
        public string SERVICECODE { get; set; }
        public string SESSIONID { get; set; }
        public string IP_PORT_PARENTNODE { get; set; }
        public string IP_PORT_CURRENTNODE { get; set; }
        public string REQUESTCONTENT { get; set; }
        public string RESPONSECONTENT { get; set; }
        public DateTime STARTTIME { get; set; }
        public DateTime ENDTIME { get; set; }
        public decimal DURATION { get; set; }
        public decimal ERRORCODE { get; set; }
        public string ERRORDESCRIPTION { get; set; }
        public string TRANSACTIONSTATUS { get; set; }
        public string ACTIONNAME { get; set; }
        public string USERNAME { get; set; }
        public string ACCOUNT { get; set; }
    }
}

using NiisCore.SmsVasService;
using System.Configuration;
namespace NiisCore
{
    //this wrapper used for smsws service from SMS Vas Service
    public class WSSms
    {
        /// <summary>
        /// Result codes are compared as strings, because Send returns the service's reply text.
        /// </summary>
        public const string SMS_QUEUE_SUCCESS = "0";
        public const string SMS_QUEUE_FAILED = "1";
        public const string SMS_UNKNOW_WEBSERVICE = "2";

        public const string SMS_INVALID_PARAMETERS = "200";
        public const string SMS_INVALID_USERNAME_OR_PASSWORD = "201";
        public const string SMS_INVALID_REQUEST_TYPE = "202";
        public const string SMS_INVALID_REQUEST_PARAMETERS = "203";
        public const string SMS_INVALID_SHORT_CODE = "204";
        public const string SMS_NOT_ALLOWED_TO_SEND = "205";
        public const string SMS_INVALID_MOID = "206";
        public const string SMS_INVALID_DATASIGN = "207";
        public const string SMS_SERVER_TOO_BUSY = "400";


        public string UserName { get; set; }
        public string Password { get; set; }
        public string ShortCode { get; set; }
        public smswsPortTypeClient serviceClient { get; set; }


        /// <summary>
        /// The account comes from the settings WSSms_UserName and WSSms_Password; the short code is
        /// fixed here.
        /// </summary>
        public WSSms()
        {
            this.UserName = ConfigurationManager.AppSettings["WSSms_UserName"];
            this.Password = ConfigurationManager.AppSettings["WSSms_Password"];
            this.ShortCode = "5055";
            this.serviceClient = new smswsPortTypeClient();
        }

        /// <summary>
        /// Sends one plain-text message per request. The short code is also passed as the alias,
        /// and the message type is always "TEXT".
        /// </summary>
        public string Send(string phoneNumber, string content, string lichnt_id, string transid, string datetime, string datasign)
        {
            //One Text Message Per Request
            //TEXT: text message
            //BINARY: MMS in binary
            //UNICODE: unicode message

            return this.serviceClient.smsRequest(
                this.UserName, this.Password, phoneNumber, content, this.ShortCode, "5055", "TEXT",
                lichnt_id, "TIEMCHUNG", transid, datetime, datasign);
        }
    }
}

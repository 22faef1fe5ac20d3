/*
 * Sends SMS messages through the CcApiClient wsCpMt call, using account settings read from the
 * application configuration, and estimates how many message parts a text needs on each mobile
 * network. The constructor loads and decrypts the settings once. Each Send overload then
 * normalizes the phone number, chooses the text to send, logs before and after the call, and
 * returns the service result. CalculateNumberOfMessages does not send anything: it classifies the
 * number with MobilePhoneValidation.DetectNetwork and maps the message length to a part count.
 */
using System;
using log4net;
using NiisCore.Common;
using NiisCore.Security;
using NiisCore.SmsBrandname;
using System.Configuration;
using NiisCore.Validation;

namespace NiisCore
{
    public class BulkSms
    {
        private static readonly ILog logger = log4net.LogManager.GetLogger("Bulk SMS");
        /// <summary>
        /// These settings are read once in the constructor and reused unchanged by every Send call,
        /// so a configuration change only takes effect in a new instance.
        /// </summary>
        private string User;
        private string Password;
        private string CPCode;
        private string RequestID;
        private string ServiceID;
        private string CommandCode;
        /// <summary>
        /// Only the first two Send overloads use this; the unicode overload passes its own "0" or
        /// "1" instead.
        /// </summary>
        private string ContentType;
        /// <summary>
        /// Replaces a leading 0 in NormalizePhoneNumber and is used nowhere else.
        /// </summary>
        private string CountryCallingCode;
        private CcApiClient SmsClient;

        public BulkSms()
        {
            Crypto c = new Crypto();

            User = ConfigurationManager.AppSettings["User"];
            // The Password setting holds Base64 text, which is decoded to bytes and passed to
            // Crypto.DescryptAES256. A missing or malformed value makes the constructor throw
            // before the client is created.
            Password = c.DescryptAES256(Convert.FromBase64String(ConfigurationManager.AppSettings["Password"]));
            CPCode = ConfigurationManager.AppSettings["CPCode"];
            RequestID = ConfigurationManager.AppSettings["RequestID"];
            ServiceID = ConfigurationManager.AppSettings["ServiceID"];
            CommandCode = ConfigurationManager.AppSettings["CommandCode"];
            ContentType = ConfigurationManager.AppSettings["ContentType"];
            CountryCallingCode = ConfigurationManager.AppSettings["CountryCallingCode"];
            SmsClient = new CcApiClient();
        }

        /// <summary>
        /// Sends the ConvertToUnSign form of the text with the configured ContentType and returns
        /// the service's result code. An invalid number throws from NormalizePhoneNumber before
        /// anything is logged or sent.
        /// </summary>
        public long Send(string phoneNumber, string message)
        {
            phoneNumber = NormalizePhoneNumber(phoneNumber);
            
            //message doesn't contain any unicode, we don't need to encode it to unicode.
            string msg = CommonConvert.ConvertToUnSign(message);

            logger.Info(string.Format("Start send SMS < Phone Number: {0}, Content: {1} >",
                phoneNumber, message));

            result r = this.SmsClient.wsCpMt(User, Password, CPCode, RequestID, phoneNumber, phoneNumber, ServiceID
                , CommandCode, msg, ContentType);

            logger.Info(string.Format("End send SMS < Phone Number: {0}, Content: {1}, Result Code: {2}, Result Message: {3} >",
                phoneNumber, message, r.result1, r.message));

            return r.result1;
        }

        /// <summary>
        /// Works like the two-argument Send, but also returns the service's message text through
        /// errorMessage.
        /// </summary>
        public long Send(string phoneNumber, string message, out string errorMessage)
        {
            phoneNumber = NormalizePhoneNumber(phoneNumber);

            //message doesn't contain any unicode, we don't need to encode it to unicode.
            string msg = CommonConvert.ConvertToUnSign(message);

            logger.Info(string.Format("Start send SMS < Phone Number: {0}, Content: {1} >",
                phoneNumber, message));

            result r = this.SmsClient.wsCpMt(User, Password, CPCode, RequestID, phoneNumber, phoneNumber, ServiceID
                , CommandCode, msg, ContentType);

            errorMessage = r.message;
            logger.Info(string.Format("End send SMS < Phone Number: {0}, Content: {1}, Result Code: {2}, Result Message: {3} >",
                phoneNumber, message, r.result1, r.message));

            return r.result1;
        }

        //Unicode support
        public result Send(string phoneNumber, string message, bool unicode)
        {
            phoneNumber = NormalizePhoneNumber(phoneNumber);

            string msg = string.Empty;

            // This overload ignores the configured ContentType. The unicode branch sends the text
            // unchanged with "1", the other branch sends the ConvertToUnSign form with "0", and
            // both return the whole result object.
            if (unicode)
            {
                msg = message;

                logger.Info(string.Format("Start send SMS < Phone Number: {0}, Content: {1} >",
                    phoneNumber, msg));

                result r = this.SmsClient.wsCpMt(User, Password, CPCode, RequestID, phoneNumber, phoneNumber, ServiceID
                    , CommandCode, msg, "1");

                logger.Info(string.Format("End send SMS < Phone Number: {0}, Content: {1}, Result Code: {2}, Result Message: {3} >",
                    phoneNumber, msg, r.result1, r.message));

                return r;
            }
            else
            {
                msg = CommonConvert.ConvertToUnSign(message);

                logger.Info(string.Format("Start send SMS < Phone Number: {0}, Content: {1} >",
                    phoneNumber, msg));

                result r = this.SmsClient.wsCpMt(User, Password, CPCode, RequestID, phoneNumber, phoneNumber, ServiceID
                    , CommandCode, msg, "0");

                logger.Info(string.Format("End send SMS < Phone Number: {0}, Content: {1}, Result Code: {2}, Result Message: {3} >",
                    phoneNumber, msg, r.result1, r.message));

                return r;
            }
        }

        /// <summary>
        /// After trimming, accepts three forms: a leading 0 is replaced by CountryCallingCode, "84"
        /// with at least 11 characters is kept as is, and "+84" with at least 12 characters loses
        /// the plus. For example, " 0912345678 " becomes CountryCallingCode followed by
        /// "912345678", and "+84912345678" becomes "84912345678".
        /// </summary>
        private string NormalizePhoneNumber(string phoneNumber)
        {
            if (phoneNumber == null)
            {
                throw new Exception("Missing phonenumber");
            }

            phoneNumber = phoneNumber.Trim();

            // Inputs shorter than 9 characters are rejected before any prefix check, so a number
            // with a leading 0 needs at least 9 characters.
            if (phoneNumber.Length < 9)
            {
                throw new Exception("Invalid phonenumber");
            }

            if (phoneNumber.StartsWith("0"))
            {
                return string.Format("{0}{1}", CountryCallingCode, phoneNumber.Substring(1));
            }
            else if (phoneNumber.StartsWith("84") && phoneNumber.Length >= 11)
            {
                return phoneNumber; //Already normalized
            }
            else if (phoneNumber.StartsWith("+84") && phoneNumber.Length >= 12)
            {
                return phoneNumber.Substring(1);
            }

            // Reached for any other start, such as "912345678", or for an 84 or +84 number below
            // its minimum length, such as "841234567".
            throw new Exception("Invalid phonenumber");
        }

        /// <summary>
        /// The phone number goes to DetectNetwork as given, not normalized, so only the 0 or 84
        /// forms are recognized. A "+84" number gets 6 and ends in the default case.
        /// </summary>
        public int CalculateNumberOfMessages(string message, string phoneNumber)
        {
            MobilePhoneValidation v = new MobilePhoneValidation();
            var network = v.DetectNetwork(phoneNumber);
            switch (network)
            {
                case NiisCoreConsts.MOBILE_NETWORK.VIETTEL:
                case NiisCoreConsts.MOBILE_NETWORK.GMOBILE:
                case NiisCoreConsts.MOBILE_NETWORK.VIETNAMMOBILE:
                    {
                        // After the first 160 characters, each further part adds 153 to the limit.
                        // A 200-character message gives 2, and a 700-character one gives 5; these
                        // three networks allow up to 765 characters.
                        if (message.Length <= 160)
                        {
                            return 1;
                        }
                        else if (message.Length <= 306)
                        {
                            return 2;
                        }
                        else if (message.Length <= 459)
                        {
                            return 3;
                        }
                        else if (message.Length <= 612)
                        {
                            return 4;
                        }
                        else if (message.Length <= 765)
                        {
                            return 5;
                        }
                        else
                        {
                            throw new ArgumentException("Độ dài tin nhắn vượt quá quy định của nhà mạng");
                        }
                    }
                case NiisCoreConsts.MOBILE_NETWORK.VINAPHONE:
                case NiisCoreConsts.MOBILE_NETWORK.MOBIFONE:
                    {
                        // Same limits but capped at four parts, so the 700-character example
                        // throws here instead of returning 5.
                        if (message.Length <= 160)
                        {
                            return 1;
                        }
                        else if (message.Length <= 306)
                        {
                            return 2;
                        }
                        else if (message.Length <= 459)
                        {
                            return 3;
                        }
                        else if (message.Length <= 612)
                        {
                            return 4;
                        }
                        else
                        {
                            throw new ArgumentException("Độ dài tin nhắn vượt quá quy định của nhà mạng");
                        }
                    }
                // Handles the 6 that DetectNetwork returns when no network pattern matches.
                default:
                    throw new ArgumentException("Số điện thoại không hợp lệ");
            }
        }
    }
}

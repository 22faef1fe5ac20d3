/*
 * Numeric mobile network codes, returned by MobilePhoneValidation.DetectNetwork and switched on in
 * BulkSms.CalculateNumberOfMessages.
 */
namespace NiisCore
{
    public class NiisCoreConsts
    {
        public static class MOBILE_NETWORK
        {
            public const short VIETTEL = 1;
            public const short VINAPHONE = 2;
            public const short MOBIFONE = 3;
            public const short VIETNAMMOBILE = 4;
            public const short GMOBILE = 5;
        }
    }
}

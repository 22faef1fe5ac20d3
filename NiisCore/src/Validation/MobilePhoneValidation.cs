/*
 * Checks that a phone number starts with 0 or 84, then one of a fixed set of two-digit prefixes,
 * then exactly seven digits, and maps each prefix group to a MOBILE_NETWORK code. Validate tests
 * all the prefixes at once, while DetectNetwork tests the same prefixes in five groups.
 */
using System;
using System.Text.RegularExpressions;

namespace NiisCore.Validation
{
    public class InvalidMobilePhoneNumberException : Exception
    {
        public InvalidMobilePhoneNumberException()
        {
        }
    }

    public class MobilePhoneValidation : ICoreValidation
    {
        #region ICoreValidation Members

        public bool Validate(string input)
        {
            // The pattern is anchored, so "0912345678" and "84912345678" match but "+84912345678"
            // or a number with spaces does not. It returns true exactly when DetectNetwork returns
            // 1 to 5.
            var regex = new Regex(@"^(0|84)(86|96|97|98|32|33|34|35|36|37|38|39|90|93|70|79|77|76|78|89|91|94|83|84|85|81|82|87|88|92|52|56|58|99|59)\d{7}$");
            return regex.IsMatch(input);
        }

        /// <summary>
        /// No prefix appears in two groups, so the order of the checks does not change the result.
        /// A return of 6, which has no MOBILE_NETWORK constant, means no group matched.
        /// </summary>
        public short DetectNetwork(string phoneNumber)
        {
            var viettelRegex = new Regex(@"^(0|84)(86|96|97|98|32|33|34|35|36|37|38|39)\d{7}$");
            var vinaphoneRegex = new Regex(@"^(0|84)(91|94|83|84|85|81|82|88|87)\d{7}$");
            var mobifoneRegex = new Regex(@"^(0|84)(90|93|70|79|77|76|78|89)\d{7}$");
            var vietnammobileRegex = new Regex(@"^(0|84)(92|52|56|58)\d{7}$");
            var gmobileRegex = new Regex(@"^(0|84)(99|59)\d{7}$");

            if (viettelRegex.IsMatch(phoneNumber))
            {
                return NiisCoreConsts.MOBILE_NETWORK.VIETTEL;
            }
            if (vinaphoneRegex.IsMatch(phoneNumber))
            {
                return NiisCoreConsts.MOBILE_NETWORK.VINAPHONE;
            }
            if (mobifoneRegex.IsMatch(phoneNumber))
            {
                return NiisCoreConsts.MOBILE_NETWORK.MOBIFONE;
            }
            if (vietnammobileRegex.IsMatch(phoneNumber))
            {
                return NiisCoreConsts.MOBILE_NETWORK.VIETNAMMOBILE;
            }
            if (gmobileRegex.IsMatch(phoneNumber))
            {
                return NiisCoreConsts.MOBILE_NETWORK.GMOBILE;
            }
            return 6;
        }

        #endregion
    }
}

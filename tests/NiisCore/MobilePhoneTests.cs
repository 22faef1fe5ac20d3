/*
 * Both tests use MobilePhoneValidation through ICoreValidation: one checks which strings pass as
 * numbers, the other which network each prefix maps to.
 */
using System;
using NiisCore;
using NiisCore.Validation;
using Xunit;

// The phone-number rules that decide where an SMS goes and what network it is logged under.
public class MobilePhoneTests
{
    [Fact]
    public void Validate_TakesZeroOr84_AKnownPrefix_AndSevenDigits()
    {
        ICoreValidation v = new MobilePhoneValidation();
        // 0961234567 reads as 0, prefix 96, then 1234567, and 84591234567 as 84, 59, 1234567. A
        // plus sign, an inner space, an eighth digit, the unknown prefix 11 and an empty string
        // all fail, and null throws.
        Assert.True(v.Validate("0961234567"));
        Assert.True(v.Validate("84591234567"));
        Assert.False(v.Validate("+84961234567"));
        Assert.False(v.Validate("096 1234567"));
        Assert.False(v.Validate("09612345678"));
        Assert.False(v.Validate("0111234567"));
        Assert.False(v.Validate(""));
        Assert.Throws<ArgumentNullException>(() => v.Validate(null));
    }

    [Fact]
    public void DetectNetwork_NamesTheNetworkByPrefix_And6WhenNoneMatches()
    {
        ICoreValidation v = new MobilePhoneValidation();
        Assert.Equal(NiisCoreConsts.MOBILE_NETWORK.VIETTEL, v.DetectNetwork("0861234567"));
        Assert.Equal(NiisCoreConsts.MOBILE_NETWORK.VINAPHONE, v.DetectNetwork("84841234567"));
        Assert.Equal(NiisCoreConsts.MOBILE_NETWORK.MOBIFONE, v.DetectNetwork("0701234567"));
        Assert.Equal(NiisCoreConsts.MOBILE_NETWORK.VIETNAMMOBILE, v.DetectNetwork("0521234567"));
        Assert.Equal(NiisCoreConsts.MOBILE_NETWORK.GMOBILE, v.DetectNetwork("0991234567"));
        // Unlike Validate, a number that fits no rule, even an empty one, gives 6 instead of an
        // exception.
        Assert.Equal(6, v.DetectNetwork("+84861234567"));
        Assert.Equal(6, v.DetectNetwork(""));
    }
}

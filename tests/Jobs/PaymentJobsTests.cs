/*
 * Each test signs in a fresh facility user, gives it an agent through Tcdv.DaiLy and opens a
 * top-up order with GET payment/qrcode. It then acts as the gateway, posting JSON without a token
 * to the verifydata and getresult routes and signing it with Ky the way the gateway would. The
 * checks also read the order and balance rows straight from the database, so a test passes only
 * when the reply envelope and the stored state agree.
 */
using System;
using System.Configuration;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

// PaymentController over HTTP against the started site: the agent's top-up order (QR code), and the
// payment gateway's two calls, which the test makes itself: nothing is paid unless it says so.
public class PaymentJobsTests
{
    /// <summary>The gateway's signature: HMAC-SHA1 of the fields joined in order with the shared key, in Base64.</summary>
    private static string Ky(params string[] fields)
    {
        // string.Concat puts no separator between the fields, so only their order matters:
        // Ky("ab", "c") equals Ky("a", "bc"), and swapping two fields changes the signature.
        using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["VTPAY_HASH_KEY"])))
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(fields))));
    }

    /// <summary>
    /// Posts without a bearer token, as the gateway does; the result is null when the reply body is
    /// not a JSON object.
    /// </summary>
    private static JObject Gateway(string route, object body) { return JobSite.Send(HttpMethod.Post, route, body, null).Json; }

    /// <summary>
    /// Opens one order for a new facility and its agent, and returns the agent id plus the three
    /// fields that every gateway call must echo back. The reply code is not checked here, so a
    /// refused order fails on the data lookup instead of on an assertion.
    /// </summary>
    private static (long DaiLy, string Bill, string Merchant, string Order) Order(decimal amount)
    {
        var site = JobSite.Create(new[] { "payment/qrcode" });
        var daiLy = Tcdv.DaiLy(site, 0, 0);
        var data = site.Get("payment/qrcode?amount=" + amount).Data;
        return (daiLy, (string)data["billcode"], (string)data["merchant_code"], (string)data["order_id"]);
    }

    [Fact]
    public void GetQrCode_OpensAnOrderOfTheFacilitysAgent_SignedInTheCode()
    {
        var site = JobSite.Create(new[] { "payment/qrcode" });
        var daiLy = Tcdv.DaiLy(site, 0, 0);
        var r = site.Get("payment/qrcode?amount=150000");
        Assert.Equal(100, r.Code);
        var (bill, merchant, order) = ((string)r.Data["billcode"], (string)r.Data["merchant_code"], (string)r.Data["order_id"]);
        Assert.Equal(("DL" + site.Name, "NIIS", 150000m), (bill, merchant, (decimal)r.Data["amount"]));
        Assert.StartsWith(daiLy.ToString(), order);
        // The QR text lists merchant, bill, order and amount joined by '|', but its signature
        // takes bill before merchant, which is the field order the gateway calls use too.
        Assert.Equal(string.Join("|", merchant, bill, order, "150000", Ky(bill, merchant, order, "150000")), (string)r.Data["qr_code"]);
        // An order that has been opened but not yet answered is stored with a NULL PAYMENT_STATUS;
        // the getresult test later moves it to 2 or 1.
        Assert.Equal(150000m, Tcdv.Sql<decimal>("SELECT AMOUNT FROM TCDV_LICH_SU_NAP_TIEN_VTPAY WHERE ORDER_ID = :a AND DAI_LY_ID = :b AND PAYMENT_STATUS IS NULL", order, daiLy));

        r = site.Get("payment/qrcode?amount=0");
        Assert.Equal((500, "Số tiền nạp không hợp lệ"), (r.Code, (string)r.Json["message"]));
        // A facility that was never given an agent is refused, even for a valid amount.
        r = JobSite.Create(new[] { "payment/qrcode" }).Get("payment/qrcode?amount=1000");
        Assert.Equal((500, "Cơ sở chưa có tài khoản đại lý"), (r.Code, (string)r.Json["message"]));
    }

    [Fact]
    public void VerifyData_AcceptsOnlyOurOpenOrderSignedWithTheKey()
    {
        var o = Order(70000);
        // verifydata signs only bill, merchant and order; its reply carries the stored amount and
        // signs the error code between bill and merchant.
        var r = Gateway("api/payment/verifydata", new { billcode = o.Bill, merchant_code = o.Merchant, order_id = o.Order, check_sum = Ky(o.Bill, o.Merchant, o.Order) });
        Assert.Equal(("00", 70000m), ((string)r["error_code"], (decimal)r["trans_amount"]));
        Assert.Equal(Ky(o.Bill, "00", o.Merchant, o.Order), (string)r["check_sum"]);

        // Each call changes one thing: a signature over an extra field, an order id that does not
        // exist but is properly signed, and a bill code that does not belong to the order. All
        // three get "01".
        Func<string, string, string, string> refused = (bill, order, sign) =>
            (string)Gateway("api/payment/verifydata", new { billcode = bill, merchant_code = o.Merchant, order_id = order, check_sum = sign })["error_code"];
        Assert.Equal("01", refused(o.Bill, o.Order, Ky(o.Bill, o.Merchant, o.Order, "x")));
        Assert.Equal("01", refused(o.Bill, o.Order + "9", Ky(o.Bill, o.Merchant, o.Order + "9")));
        Assert.Equal("01", refused("x" + o.Bill, o.Order, Ky("x" + o.Bill, o.Merchant, o.Order)));
    }

    [Fact]
    public void GetResult_CreditsThePaymentWalletOnce_OnlyForAPaidSignedResult()
    {
        var o = Order(150000);
        Func<short, string, JObject> result = (status, sign) => Gateway("api/payment/getresult", new { billcode = o.Bill, merchant_code = o.Merchant, order_id = o.Order,
            payment_status = status, trans_amount = 150000, vt_transaction_id = "VT" + o.Order, error_code = "00", cust_msisdn = "0981234567", check_sum = sign });
        // The result signature covers status, amount and the gateway transaction id, but neither
        // error_code nor cust_msisdn.
        Func<short, string> ky = status => Ky(o.Bill, o.Merchant, o.Order, status.ToString(), "150000", "VT" + o.Order);
        Func<decimal> vi = () => Tcdv.Sql<decimal>("SELECT SO_DU_TAI_KHOAN_VTPAY FROM TCDV_DAI_LY WHERE DAI_LY_ID = :a", o.DaiLy);

        // A paid status signed as unpaid is refused, and the later checks show it neither set the
        // status nor credited the wallet.
        Assert.Equal("01", (string)result(1, ky(2))["error_code"]);
        // an unpaid result is recorded and credits nothing
        Assert.Equal("00", (string)result(2, ky(2))["error_code"]);
        Assert.Equal((0m, (short)2), (vi(), Tcdv.Sql<short>("SELECT PAYMENT_STATUS FROM TCDV_LICH_SU_NAP_TIEN_VTPAY WHERE ORDER_ID = :a", o.Order)));
        // Once paid, the wallet goes from 0 to the order's 150000.
        var paid = result(1, ky(1));
        Assert.Equal(("00", Ky(o.Bill, "00", o.Merchant, o.Order)), ((string)paid["error_code"], (string)paid["check_sum"]));
        Assert.Equal(150000m, vi());
        // Replaying the same signed paid result is refused and the balance stays at 150000, so a
        // retried gateway call cannot credit the wallet twice.
        Assert.Equal("01", (string)result(1, ky(1))["error_code"]);
        Assert.Equal(150000m, vi());
    }
}

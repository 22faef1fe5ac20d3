/*
 * Each test builds a BulkSms with its default settings. One checks what the gateway recorded for a
 * send, and the other checks how long texts are counted in parts.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using NiisCore;
using NiisCore.SmsBrandname;
using Xunit;

// Sending an SMS through the brandname gateway (here the stand-in that scripts/start.sh starts).
public class BulkSmsTests
{
    [Fact]
    public void Send_NormalizesTheNumber_DropsMarks_AndTheGatewayGetsIt()
    {
        // A fresh GUID follows the ten-character marked prefix, so Substring(10) finds only this
        // run's message in the gateway's listing.
        var text = "Lịch tiêm " + Guid.NewGuid().ToString("N");
        var sms = new BulkSms();

        Assert.Equal(1, sms.Send(" 0912345678 ", text));
        // Assert.Throws expects exactly Exception, not a subclass; the later Single check also
        // shows that this refused number never reached the gateway.
        Assert.Throws<Exception>(() => sms.Send("09123", text));

        var gateway = new CcApiClient().Endpoint.Address.Uri;
        var listing = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(new Uri(gateway, "/messages"));
        var sent = XDocument.Parse(listing).Root.Elements("message")
            .Where(m => ((string)m.Element("Content") ?? "").EndsWith(text.Substring(10))).ToList();
        var call = Assert.Single(sent);
        Assert.Equal("Lich tiem " + text.Substring(10), call.Element("Content").Value);
        // The trimmed local number 0912345678 is sent with its leading 0 replaced by 84.
        Assert.Equal("84912345678", call.Element("ReceiverID").Value);
        Assert.Equal("sms-standin", call.Element("Password").Value);
        Assert.Equal("0", call.Element("ContentType").Value);
    }

    [Fact]
    public void CalculateNumberOfMessages_SplitsBy153_AndCapsPartsByNetwork()
    {
        var sms = new BulkSms();
        // A message of 160 characters fits in one part, but longer texts are split into parts of
        // 153, so 161 characters need 2 parts and 765 need exactly 5. A text of 613 would need 5,
        // which the 091 number's network does not allow, and a +84 number is refused at any
        // length.
        Assert.Equal(1, sms.CalculateNumberOfMessages(new string('a', 160), "0961234567"));
        Assert.Equal(2, sms.CalculateNumberOfMessages(new string('a', 161), "0961234567"));
        Assert.Equal(5, sms.CalculateNumberOfMessages(new string('a', 765), "0961234567"));
        Assert.Throws<ArgumentException>(() => sms.CalculateNumberOfMessages(new string('a', 613), "0911234567"));
        Assert.Throws<ArgumentException>(() => sms.CalculateNumberOfMessages("a", "+84961234567"));
    }
}

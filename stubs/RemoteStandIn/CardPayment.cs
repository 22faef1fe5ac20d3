// A stand-in for the scratch-card payment service, written from its caller
// (Business.NiisSmsGateway.PaymentServiceClient.Topup2, SOAP over basicHttpBinding, read by
// TcdvDichVuBusiness.NapTien). It is a billing service, so it redeems nothing by itself: every card
// is refused (error code "01", amount 0) unless a test has put that card in with
// POST /payment/the_cao?ma_the_cao=&so_seri=&menh_gia= ; such a card is accepted once ("00", its value).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

static class CardPayment
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Tempuri = "http://tempuri.org/";
    static readonly XNamespace Result = "http://schemas.datacontract.org/2004/07/Payment.Utility.Object.LoaderObject";
    static readonly Dictionary<string, decimal> Cards = new Dictionary<string, decimal>();

    public static string AddCard(HttpListenerRequest request)
    {
        lock (Cards) Cards[request.QueryString["ma_the_cao"] + "|" + request.QueryString["so_seri"]] = decimal.Parse(request.QueryString["menh_gia"]);
        return "<ok/>";
    }

    public static string Topup2(HttpListenerRequest request)
    {
        var call = XDocument.Load(request.InputStream).Descendants(Tempuri + "Topup2").Single();
        var card = (string)call.Element(Tempuri + "MaTheCao") + "|" + (string)call.Element(Tempuri + "Seri");
        decimal amount;
        bool accepted;
        lock (Cards)
            if (accepted = Cards.TryGetValue(card, out amount)) Cards.Remove(card);
        // the data contract's members, in the order the serializer reads them
        var result = new XElement(Tempuri + "Topup2Result",
            new XElement(Result + "Amount", accepted ? amount : 0),
            new XElement(Result + "ErrorCode", accepted ? "00" : "01"),
            new XElement(Result + "ErrorMessage", accepted ? "Nap the thanh cong" : "The khong hop le hoac da su dung"),
            new XElement(Result + "TopupTime", DateTime.Now.ToString("s")));
        return new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Tempuri + "Topup2Response", result))).ToString(SaveOptions.DisableFormatting);
    }
}

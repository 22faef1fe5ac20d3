// A stand-in for the SMS gateways and the SMS job service, written from the project's callers:
// NiisCore.BulkSms (SmsBrandname.CcApiClient, operation wsCpMt), NiisCore.WSSms
// (SmsVasService.smswsPortTypeClient, operation smsRequest) and NiisApiGateway's
// NiisJobSmsService.NiisSmsServiceClient. It sends nothing to any phone: it records each SOAP call
// it gets (GET /messages lists them; the log file, if given, gets one line per call) and answers
// in the shape the client reads. Usage: mono SmsStandIn.exe [http://127.0.0.1:8092/] [log file]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

class Program
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XElement Messages = new XElement("messages");

    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8092/");
        listener.Start();
        string log = args.Length > 1 ? args[1] : null;
        while (true)
        {
            var ctx = listener.GetContext();
            try
            {
                var bytes = Encoding.UTF8.GetBytes(Handle(ctx.Request, log));
                ctx.Response.ContentType = ctx.Request.HttpMethod == "GET" ? "application/xml" : "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                ctx.Response.StatusCode = 500;
            }
            ctx.Response.Close();
        }
    }

    static string Handle(HttpListenerRequest request, string log)
    {
        if (request.HttpMethod == "GET")
        {
            return Messages.ToString();
        }
        XDocument doc;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            doc = XDocument.Parse(reader.ReadToEnd());
        }
        var call = doc.Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
        var message = new XElement("message",
            new XAttribute("path", request.Url.AbsolutePath),
            new XAttribute("operation", call.Name.LocalName),
            call.Elements().Select(Plain));
        Messages.Add(message);
        if (log != null)
        {
            File.AppendAllText(log, message.ToString(SaveOptions.DisableFormatting) + "\n");
        }

        var response = new XElement(call.Name + "Response");
        switch (call.Name.LocalName)
        {
            case "wsCpMt":
                // BulkSms reads result (1 is success) and message (kept as the message id).
                response.Add(new XElement(call.Name.Namespace + "return",
                    new XElement("message", Messages.Elements().Count().ToString()),
                    new XElement("result", 1)));
                break;
            case "smsRequest":
                // WSSms hands back the text of return: "0" is SMS_QUEUE_SUCCESS.
                response.Add(new XElement(call.Name.Namespace + "return", "0"));
                break;
        }
        return new XElement(Soap + "Envelope", new XElement(Soap + "Body", response)).ToString(SaveOptions.DisableFormatting);
    }

    // The call's parameters without their XML namespaces, so a reader can find them by name.
    static XElement Plain(XElement e)
    {
        return new XElement(e.Name.LocalName, e.HasElements ? (object)e.Elements().Select(Plain) : e.Value);
    }
}

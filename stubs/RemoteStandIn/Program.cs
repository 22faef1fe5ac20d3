// A stand-in for the remote services the program calls, written from the project's callers. It
// sends nothing anywhere: it records what it gets and answers in the shape the caller reads.
// - Mail: an SMTP server on 127.0.0.1:2525 for Business.CommonHelper.EmailSender
//   (System.Net.Mail.SmtpClient: EHLO, MAIL, RCPT, DATA, QUIT). Each mail is recorded with its
//   sender, recipients, subject and text (MIME encodings undone); GET /mail on the HTTP port lists
//   them and the log file, if given, gets one line per mail.
// - HTTP on 127.0.0.1:8093: GET /mail. Other remote services add their paths to Handle.
// - The scratch-card payment service (CardPayment.cs): POST /PaymentService, POST /payment/the_cao.
// Usage: mono RemoteStandIn.exe [http://127.0.0.1:8093/] [smtp port] [log file]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

/// <summary>
/// Runs an SMTP listener on a background thread, with one thread per connection, while the main
/// thread answers HTTP one request at a time through Handle. Each mail DATA ends is decoded by
/// Record and added to Mails, which the SMTP threads and GET /mail share under a lock. Mail is
/// never delivered to anyone.
/// </summary>
class Program
{
    static readonly XElement Mails = new XElement("mails");
    static string Log;

    static void Main(string[] args)
    {
        Log = args.Length > 2 ? args[2] : null;
        var smtp = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 2525);
        smtp.Start();
        new Thread(() => { while (true) { var c = smtp.AcceptTcpClient(); new Thread(() => { try { Smtp(c); } catch (IOException e) { Console.WriteLine(e); } }).Start(); } }) { IsBackground = true }.Start();

        var listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8093/");
        listener.Start();
        while (true)
        {
            var ctx = listener.GetContext();
            try
            {
                var bytes = Encoding.UTF8.GetBytes(Handle(ctx.Request));
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try { ctx.Response.StatusCode = 500; } catch (InvalidOperationException) { }
            }
            try { ctx.Response.Close(); } catch (Exception e) { Console.WriteLine(e); }
        }
    }

    static string Handle(HttpListenerRequest request)
    {
        switch (request.HttpMethod + " " + request.Url.AbsolutePath)
        {
            case "GET /mail":
                lock (Mails) return Mails.ToString();
            case "POST /PaymentService":
                return CardPayment.Topup2(request);
            case "POST /payment/the_cao":
                return CardPayment.AddCard(request);
        }
        throw new InvalidOperationException("no such path: " + request.HttpMethod + " " + request.Url.AbsolutePath);
    }

    static void Smtp(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        using (var reader = new StreamReader(stream, Encoding.ASCII))
        using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
        {
            writer.WriteLine("220 127.0.0.1 stand-in");
            string from = null, line;
            var to = new XElement("to");
            while ((line = reader.ReadLine()) != null)
            {
                var verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                if (verb == "MAIL") from = Address(line);
                if (verb == "RCPT") to.Add(new XElement("address", Address(line)));
                if (verb == "RSET") { from = null; to.RemoveAll(); }
                // Every command but DATA gets 250, unknown ones included, and DATA is taken even
                // with no MAIL or RCPT before it. A server following RFC 5321 answers an unknown
                // command with 500 and DATA without a recipient with 503.
                if (verb != "DATA") { writer.WriteLine("250 OK"); continue; }
                writer.WriteLine("354 end with <CRLF>.<CRLF>");
                var data = new StringBuilder();
                while ((line = reader.ReadLine()) != null && line != ".")
                    data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                Record(from, to, data.ToString());
                to = new XElement("to");
                writer.WriteLine("250 queued");
            }
        }
    }

    static string Address(string line)
    {
        var m = Regex.Match(line, "<([^>]*)>");
        return m.Success ? m.Groups[1].Value : line.Substring(line.IndexOf(':') + 1).Trim();
    }

    static void Record(string from, XElement to, string data)
    {
        var split = data.IndexOf("\r\n\r\n");
        var headers = Regex.Replace(split < 0 ? data : data.Substring(0, split), "\r\n[ \t]+", " ");
        var body = split < 0 ? "" : data.Substring(split + 4);
        Func<string, string> header = name => Regex.Match(headers, "^" + name + ":[ \t]*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
        var charset = Encoding.GetEncoding(Regex.Match(header("Content-Type"), "charset=\"?([^\";]+)").Groups[1].Value is string c && c != "" ? c : "us-ascii");
        var encoding = header("Content-Transfer-Encoding").ToLowerInvariant();
        var text = encoding == "base64" ? charset.GetString(Convert.FromBase64String(body.Replace("\r\n", "")))
            : encoding == "quoted-printable" ? QuotedPrintable(body, charset) : body;
        // encoded words (RFC 2047) in the subject: =?charset?B|Q?text?=
        var subject = Regex.Replace(header("Subject"), @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=\s*", m => m.Groups[2].Value.ToUpperInvariant() == "B"
            ? Encoding.GetEncoding(m.Groups[1].Value).GetString(Convert.FromBase64String(m.Groups[3].Value))
            : QuotedPrintable(m.Groups[3].Value.Replace('_', ' '), Encoding.GetEncoding(m.Groups[1].Value)));
        var mail = new XElement("mail", new XElement("from", from), to, new XElement("subject", subject), new XElement("body", text));
        lock (Mails) Mails.Add(mail);
        if (Log != null) File.AppendAllText(Log, mail.ToString(SaveOptions.DisableFormatting) + "\n");
    }

    static string QuotedPrintable(string s, Encoding charset)
    {
        s = s.Replace("=\r\n", "");
        var bytes = new MemoryStream();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '=' && i + 2 < s.Length) { bytes.WriteByte(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
            else bytes.WriteByte((byte)s[i]);
        }
        return charset.GetString(bytes.ToArray());
    }
}

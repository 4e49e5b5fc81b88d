// Stands in for the app's web API (api/Profile/...) and the SMS gateway (api/sendhttp.php), which
// cannot be had here. It is an HTTP proxy on 127.0.0.1 that serves them over https alone: CONNECT
// tunnels answered with a certificate made at start for the given host names; a plain request gets 403.
// Usage: Server PORT STATE.json OUTBOX.txt CERT.pem HOST...
// STATE.json holds {"agents": [{"ID", "NAME", "MOBILE"}], "profiles": [...], "transactions": [...]};
// it is read for each call and written after each change, so agents can be entered by hand.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

class Server
{
    static string statePath, outboxPath;
    static X509Certificate2 certificate;
    static readonly object gate = new object();

    static void Main(string[] args)
    {
        statePath = args[1];
        outboxPath = args[2];
        certificate = MakeCertificate(args.Skip(4));
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        File.WriteAllText(args[3], certificate.ExportCertificatePem());
        Console.WriteLine($"listening on 127.0.0.1:{args[0]}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            Task.Run(() => Serve(client));
        }
    }

    static X509Certificate2 MakeCertificate(System.Collections.Generic.IEnumerable<string> hosts)
    {
        var request = new CertificateRequest("CN=stand-in server", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        var names = new SubjectAlternativeNameBuilder();
        foreach (var host in hosts)
            names.AddDnsName(host);
        request.CertificateExtensions.Add(names.Build());
        using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
    }

    static async Task Serve(TcpClient client)
    {
        using (client)
        {
            Stream stream = client.GetStream();
            try
            {
                string head;
                while ((head = ReadHead(stream)) != null)
                {
                    var line = head.Split("\r\n")[0].Split(' ');
                    if (line[0] == "CONNECT")
                    {
                        Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(certificate);
                        stream = tls;
                        continue;
                    }
                    // Only a Content-Length body is read; a chunked body is not read as a body,
                    // where an HTTP server would decode it.
                    var length = head.Split("\r\n").Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        .Select(h => int.Parse(h.Substring(15).Trim())).FirstOrDefault();
                    var body = new byte[length];
                    stream.ReadExactly(body);
                    var (status, answer) = stream is SslStream ? Handle(line[1], Encoding.UTF8.GetString(body)) : (403, "\"https only\"");
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    // The reason phrase is the enum's name, such as NoContent, not the standard's
                    // wording.
                    Write(stream, $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\n\r\n");
                    stream.Write(bytes);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is System.Security.Authentication.AuthenticationException) { }
        }
    }

    // The request line and headers, read byte by byte so that nothing after them is taken.
    static string ReadHead(Stream stream)
    {
        var head = new StringBuilder();
        int b;
        while (!head.ToString().EndsWith("\r\n\r\n"))
        {
            if ((b = stream.ReadByte()) < 0)
                return null;
            head.Append((char)b);
        }
        return head.ToString();
    }

    static void Write(Stream stream, string text) => stream.Write(Encoding.ASCII.GetBytes(text));

    static (int, string) Handle(string path, string body)
    {
        lock (gate)
        {
            var state = File.Exists(statePath) ? JsonNode.Parse(File.ReadAllText(statePath)).AsObject() : new JsonObject();
            foreach (var table in new[] { "agents", "profiles", "transactions" })
                state[table] ??= new JsonArray();
            var profiles = state["profiles"].AsArray();
            var transactions = state["transactions"].AsArray();
            var value = Form(body, "");
            JsonNode answer;
            var call = path.Substring(path.LastIndexOf('/') + 1);
            switch (call)
            {
                case "GetProfile":
                    answer = profiles.FirstOrDefault(p => (string)p["MOBILE"] == value)?.DeepClone();
                    break;
                case "GetAgent":
                    var agent = state["agents"].AsArray().FirstOrDefault(a => (string)a["MOBILE"] == value);
                    answer = agent == null ? null : new JsonObject { ["ID"] = Int(agent["ID"]), ["NAME"] = (string)agent["NAME"] };
                    break;
                case "GetProfileById":
                    answer = profiles.FirstOrDefault(p => Int(p["ID"]) == int.Parse(value))?.DeepClone();
                    break;
                case "SaveProfile":
                    var profile = JsonNode.Parse(body).AsObject();
                    if (Int(profile["ID"]) == 0)
                    {
                        // A refusal: a mobile number registered already. A 204 carries no body, so
                        // the client reads its message as empty.
                        if (profiles.Any(p => (string)p["MOBILE"] == (string)profile["MOBILE"]))
                            return (204, "");
                        profile["ID"] = profiles.Select(p => Int(p["ID"])).DefaultIfEmpty(0).Max() + 1;
                    }
                    profiles.Remove(profiles.FirstOrDefault(p => Int(p["ID"]) == Int(profile["ID"])));
                    profiles.Add(profile);
                    answer = profile.DeepClone();
                    break;
                case "DownloadAgentProfiles":
                    var sync = JsonNode.Parse(body);
                    answer = new JsonArray(profiles.Where(p => Int(p["AGENTID"]) == Int(sync["agentid"]) && Int(p["ID"]) > Int(sync["lastsync"]))
                        .OrderBy(p => Int(p["ID"])).Select(p => p.DeepClone()).ToArray());
                    break;
                case "DownloadTransaction":
                    var since = JsonNode.Parse(body);
                    answer = new JsonArray(transactions.Where(t => Int(t["TO"]) == Int(since["TOID"]) && Int(t["ID"]) > Int(since["LASTTRANSID"]))
                        .OrderBy(t => Int(t["ID"])).Select(t => new JsonObject { ["ID"] = Int(t["ID"]), ["FROM"] = Int(t["FROM"]), ["DATA"] = Int(t["DATA"]) }).ToArray());
                    break;
                case "SaveTransaction":
                    var tran = JsonNode.Parse(body);
                    var next = transactions.Select(t => Int(t["ID"])).DefaultIfEmpty(0).Max();
                    if (tran["MEMBERID"] != null)
                        transactions.Add(new JsonObject { ["ID"] = next + 1, ["FROM"] = Int(tran["MEMBERID"]), ["TO"] = Int(tran["TOID"]), ["DATA"] = Int(tran["DATA"]) });
                    else
                        foreach (var to in profiles.Select(p => Int(p["ID"])).Where(id => id != Int(tran["profileid"])).ToList())
                            transactions.Add(new JsonObject { ["ID"] = ++next, ["FROM"] = Int(tran["profileid"]), ["TO"] = to, ["DATA"] = Int(tran["paystatus"]) });
                    answer = true;
                    break;
                case "sendhttp.php":
                    var sms = $"SMS to {Form(body, "mobiles")}: {Form(body, "message")}";
                    Console.WriteLine(sms);
                    File.AppendAllText(outboxPath, sms + Environment.NewLine);
                    return (200, "\"sent\"");
                default:
                    return (404, "null");
            }
            if (call.StartsWith("Save"))
                File.WriteAllText(statePath, state.ToJsonString());
            return (200, answer?.ToJsonString() ?? "null");
        }
    }

    // A value of a form-encoded body.
    static string Form(string body, string key) =>
        body.Split('&').Select(p => p.Split('=')).Where(p => WebUtility.UrlDecode(p[0]) == key).Select(p => WebUtility.UrlDecode(p[1])).FirstOrDefault();

    // A number sent either as a JSON number or as a string.
    static int Int(JsonNode node) => node == null ? 0 : int.Parse(node.ToString());
}

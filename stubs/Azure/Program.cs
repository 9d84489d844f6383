// Stand-in for Azure Key Vault, the Entra ID token service and the instance-metadata service,
// which this machine cannot reach. HTTPS for the vault and login hosts, under its own CA, reached
// through a CONNECT tunnel (HTTPS_PROXY); plain HTTP for the managed-identity token
// (IDENTITY_ENDPOINT, IDENTITY_HEADER) and /metadata/instance. It keeps the secrets it is sent,
// issues random bearer tokens and accepts only those.
// Usage: Azure --ca-dir DIR --metadata FILE --identity-header H --tenant T --client-id C
//        --client-secret S [--http-port 40080] [--https-port 40443] [--proxy-port 43128]
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

var options = new Dictionary<string, string>
{
    ["http-port"] = "40080", ["https-port"] = "40443", ["proxy-port"] = "43128"
};
for (int i = 0; i + 1 < args.Length; i += 2)
    options[args[i].TrimStart('-')] = args[i + 1];
int httpsPort = int.Parse(options["https-port"]);

var tokens = new ConcurrentDictionary<string, bool>();
var secrets = new ConcurrentDictionary<string, string>();

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
X509Certificate2 serverCertificate = ServerCertificate(options["ca-dir"]);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, int.Parse(options["http-port"]));
    kestrel.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(serverCertificate));
});
var app = builder.Build();

app.MapGet("/metadata/instance", (HttpRequest request) =>
    request.Headers["Metadata"] == "true"
        ? Results.Text(File.ReadAllText(options["metadata"]), "application/json")
        : Results.Json(new { error = "Bad request. Required metadata header not specified" }, statusCode: 400));

// Managed identity (App Service form).
app.MapGet("/msi/token", (HttpRequest request) =>
{
    if (request.Headers["X-IDENTITY-HEADER"] != options["identity-header"])
        return Results.Json(new { statusCode = 401, message = "Unauthorized: the identity header is missing or wrong." }, statusCode: 401);
    return Results.Json(new
    {
        access_token = NewToken(),
        expires_on = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString(),
        resource = request.Query["resource"].ToString(),
        token_type = "Bearer"
    });
});

// Client secret, on login.microsoftonline.com and .us.
app.MapPost("/{tenant}/oauth2/v2.0/token", async (string tenant, HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (tenant != options["tenant"] || form["client_id"] != options["client-id"] || form["client_secret"] != options["client-secret"])
        return Results.Json(new
        {
            error = "invalid_client",
            error_description = "AADSTS7000215: Invalid client secret provided. Ensure the secret being sent in the request is the client secret value."
        }, statusCode: 401);
    return Results.Json(new { token_type = "Bearer", expires_in = 3600, ext_expires_in = 3600, access_token = NewToken() });
});

// Key Vault secrets, kept per vault host.
app.MapPut("/secrets/{name}", async (string name, HttpRequest request) =>
{
    if (Challenge(request) is IResult challenge)
        return challenge;
    var body = await request.ReadFromJsonAsync<System.Text.Json.JsonElement>();
    string value = body.GetProperty("value").GetString();
    secrets[request.Host.Host + "/" + name] = value;
    return Results.Json(Secret(request, name, value));
});
app.MapGet("/secrets/{name}", (string name, HttpRequest request) =>
{
    if (Challenge(request) is IResult challenge)
        return challenge;
    if (!secrets.TryGetValue(request.Host.Host + "/" + name, out string value))
        return Results.Json(new { error = new { code = "SecretNotFound", message = $"A secret with (name/id) {name} was not found in this key vault." } }, statusCode: 404);
    return Results.Json(Secret(request, name, value));
});

_ = Task.Run(RunProxy);
app.Run();

string NewToken()
{
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = true;
    return token;
}

// The vault's answer to a request without a token it issued: where to get one.
IResult Challenge(HttpRequest request)
{
    string authorization = request.Headers.Authorization.ToString();
    if (authorization.StartsWith("Bearer ") && tokens.ContainsKey(authorization.Substring(7)))
        return null;
    bool government = request.Host.Host.EndsWith(".vault.usgovcloudapi.net");
    string login = government ? "https://login.microsoftonline.us/" : "https://login.microsoftonline.com/";
    string resource = government ? "https://vault.usgovcloudapi.net" : "https://vault.azure.net";
    request.HttpContext.Response.Headers.WWWAuthenticate = $"Bearer authorization=\"{login}{options["tenant"]}\", resource=\"{resource}\"";
    return Results.Json(new { error = new { code = "Unauthorized", message = "AKV10000: Request is missing a Bearer or PoP token." } }, statusCode: 401);
}

object Secret(HttpRequest request, string name, string value) => new
{
    value,
    id = $"https://{request.Host.Host}/secrets/{name}/{Guid.NewGuid():N}",
    attributes = new { enabled = true }
};

// Every CONNECT tunnel leads to the HTTPS listener, whatever host it names.
async Task RunProxy()
{
    var listener = new TcpListener(IPAddress.Loopback, int.Parse(options["proxy-port"]));
    listener.Start();
    while (true)
    {
        TcpClient client = await listener.AcceptTcpClientAsync();
        _ = Task.Run(async () =>
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var head = new List<byte>();
                while (head.Count < 4 || head[^4] != '\r' || head[^3] != '\n' || head[^2] != '\r' || head[^1] != '\n')
                {
                    int b = stream.ReadByte();
                    if (b < 0)
                        return;
                    head.Add((byte)b);
                }
                if (!System.Text.Encoding.ASCII.GetString(head.ToArray()).StartsWith("CONNECT "))
                {
                    await stream.WriteAsync("HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\n\r\n"u8.ToArray());
                    return;
                }
                using var server = new TcpClient();
                await server.ConnectAsync(IPAddress.Loopback, httpsPort);
                await stream.WriteAsync("HTTP/1.1 200 Connection Established\r\n\r\n"u8.ToArray());
                NetworkStream upstream = server.GetStream();
                await Task.WhenAny(stream.CopyToAsync(upstream), upstream.CopyToAsync(stream));
            }
        });
    }
}

// The CA is made once and kept in the folder (its certificate as ca.crt, for cert-sync, under a
// name of its own, as cert-sync files it by name); the server certificate it signs names the
// vault and login hosts.
static X509Certificate2 ServerCertificate(string caDir)
{
    string caPfx = Path.Combine(caDir, "ca.pfx");
    X509Certificate2 ca;
    if (File.Exists(caPfx))
        ca = X509CertificateLoader.LoadPkcs12FromFile(caPfx, null, X509KeyStorageFlags.Exportable);
    else
    {
        using RSA caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest($"CN=Azure stand-in CA {Convert.ToHexString(RandomNumberGenerator.GetBytes(4))}", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
        ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        Directory.CreateDirectory(caDir);
        File.WriteAllBytes(caPfx, ca.Export(X509ContentType.Pkcs12));
        File.WriteAllText(Path.Combine(caDir, "ca.crt"), ca.ExportCertificatePem());
    }

    using RSA key = RSA.Create(2048);
    var request = new CertificateRequest("CN=vault.azure.net", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    foreach (string name in new[] { "*.vault.azure.net", "*.vault.usgovcloudapi.net", "login.microsoftonline.com", "login.microsoftonline.us" })
        names.AddDnsName(name);
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
    request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
    using X509Certificate2 signed = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(8));
    return X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pkcs12), null);
}

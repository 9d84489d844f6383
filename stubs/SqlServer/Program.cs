// Stand-in for SQL Server, which this machine lacks: a TDS 7.4 listener on 127.0.0.1:1433 and the
// SQL Browser's answer on UDP 1434, so "(local)\SQLEXPRESS" resolves. It keeps in memory the
// databases and logins it is started with, lets in one admin login, and answers only the
// statements that the installer's database page sends.
// Usage: SqlServer --admin NAME --password PW [--database NAME]... [--login NAME]...
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

// Every datagram gets this same reply, whatever request type or instance it carries, whereas the
// SQL Server Browser answers according to the request.
var databases = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "master", "tempdb", "model", "msdb" };
var logins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
string admin = "sa", adminPassword = "";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--admin": admin = args[i + 1]; break;
        case "--password": adminPassword = args[i + 1]; break;
        case "--database": databases.Add(args[i + 1]); break;
        case "--login": logins.Add(args[i + 1]); break;
    }
}
logins.Add(admin);

var browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
_ = Task.Run(async () =>
{
    while (true)
    {
        UdpReceiveResult request = await browser.ReceiveAsync();
        byte[] text = Encoding.ASCII.GetBytes($"ServerName;{Environment.MachineName};InstanceName;SQLEXPRESS;IsClustered;No;Version;16.0.1000.6;tcp;1433;;");
        byte[] answer = new byte[3 + text.Length];
        answer[0] = 0x05;
        BinaryPrimitives.WriteUInt16LittleEndian(answer.AsSpan(1), (ushort)text.Length);
        text.CopyTo(answer, 3);
        await browser.SendAsync(answer, request.RemoteEndPoint);
    }
});

var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() =>
    {
        using (client)
        {
            try { Serve(client.GetStream()); }
            catch (Exception e) when (e is IOException or EndOfStreamException) { }
        }
    });
}

void Serve(NetworkStream stream)
{
    while (true)
    {
        (byte type, byte[] message) = ReadMessage(stream);
        var reply = new MemoryStream();
        switch (type)
        {
            // The client's prelogin options are not read, so encryption is refused even when the
            // client requires it; SQL Server negotiates it.
            case 0x12: // PRELOGIN: version, no encryption
                WritePreLogin(reply);
                break;
            case 0x10: // LOGIN7
                string user = ReadLoginString(message, 40, false), password = ReadLoginString(message, 44, true);
                // Only the admin login from the command line is accepted, the database named in
                // LOGIN7 is not checked, and no ENVCHANGE tokens follow the acknowledgement,
                // unlike SQL Server.
                if (user != admin || password != adminPassword)
                {
                    WriteError(reply, 18456, 14, $"Login failed for user '{user}'.");
                    WriteDone(reply, 0x02, 0);
                    Send(stream, reply);
                    return;
                }
                WriteLoginAck(reply);
                WriteDone(reply, 0x00, 0);
                break;
            case 0x01: // SQL batch, after its ALL_HEADERS
                int headers = BinaryPrimitives.ReadInt32LittleEndian(message);
                Execute(Encoding.Unicode.GetString(message, headers, message.Length - headers).Trim(), reply);
                break;
            case 0x06: // attention
                WriteDone(reply, 0x20, 0);
                break;
            default:
                return;
        }
        Send(stream, reply);
    }
}

void Execute(string sql, MemoryStream reply)
{
    const string literal = @"N'((?:[^']|'')*)'", identifier = @"\[((?:[^\]]|\]\])*)\]";
    Match match;
    lock (databases)
    {
        if ((match = Regex.Match(sql, $@"^SELECT name FROM sys\.databases WHERE name = {literal};?$", RegexOptions.IgnoreCase)).Success)
            WriteNameResult(reply, databases, match.Groups[1].Value.Replace("''", "'"));
        else if ((match = Regex.Match(sql, $@"^SELECT name FROM master\.sys\.server_principals WHERE name = {literal};?$", RegexOptions.IgnoreCase)).Success)
            WriteNameResult(reply, logins, match.Groups[1].Value.Replace("''", "'"));
        else if ((match = Regex.Match(sql, $@"^DROP DATABASE {identifier};?$", RegexOptions.IgnoreCase)).Success)
            Drop(reply, databases, match.Groups[1].Value.Replace("]]", "]"), 3701, 11, "database");
        else if ((match = Regex.Match(sql, $@"^DROP LOGIN {identifier};?$", RegexOptions.IgnoreCase)).Success)
            Drop(reply, logins, match.Groups[1].Value.Replace("]]", "]"), 15151, 16, "login");
        else
        {
            // Any other batch, valid T-SQL included, fails here with error 102, where SQL Server
            // would run it.
            WriteError(reply, 102, 15, $"Incorrect syntax near '{sql.Split(' ')[0]}'.");
            WriteDone(reply, 0x02, 0);
        }
    }
}

void Drop(MemoryStream reply, HashSet<string> names, string name, int number, byte severity, string kind)
{
    // System databases such as master can be dropped here, which SQL Server refuses.
    if (names.Remove(name))
    {
        WriteDone(reply, 0x00, 0);
        return;
    }
    WriteError(reply, number, severity, $"Cannot drop the {kind} '{name}', because it does not exist or you do not have permission.");
    WriteDone(reply, 0x02, 0);
}

void WriteNameResult(MemoryStream reply, HashSet<string> names, string name)
{
    reply.WriteByte(0x81); // COLMETADATA: one nvarchar(128) column "name"
    WriteUInt16(reply, 1);
    reply.Write(new byte[6]); // user type, flags
    reply.WriteByte(0xE7);
    WriteUInt16(reply, 256);
    reply.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
    WriteBVarChar(reply, "name");
    int rows = 0;
    if (names.TryGetValue(name, out string found))
    {
        reply.WriteByte(0xD1);
        byte[] value = Encoding.Unicode.GetBytes(found);
        WriteUInt16(reply, (ushort)value.Length);
        reply.Write(value);
        rows = 1;
    }
    WriteDone(reply, 0x10, rows);
}

(byte, byte[]) ReadMessage(NetworkStream stream)
{
    var message = new MemoryStream();
    byte type, status;
    do
    {
        byte[] header = new byte[8];
        stream.ReadExactly(header);
        type = header[0];
        status = header[1];
        byte[] body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
        stream.ReadExactly(body);
        message.Write(body);
    } while ((status & 0x01) == 0);
    return (type, message.ToArray());
}

void Send(NetworkStream stream, MemoryStream reply)
{
    byte[] body = reply.ToArray();
    byte[] header = { 0x04, 0x01, 0, 0, 0, 0, 1, 0 };
    BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(body.Length + 8));
    stream.Write(header);
    stream.Write(body);
}

string ReadLoginString(byte[] login, int at, bool password)
{
    int offset = BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(at));
    byte[] bytes = login.AsSpan(offset, BinaryPrimitives.ReadUInt16LittleEndian(login.AsSpan(at + 2)) * 2).ToArray();
    if (password)
        for (int i = 0; i < bytes.Length; i++)
        {
            int b = bytes[i] ^ 0xA5;
            bytes[i] = (byte)(((b << 4) & 0xF0) | (b >> 4));
        }
    return Encoding.Unicode.GetString(bytes);
}

void WritePreLogin(MemoryStream reply)
{
    // Options: VERSION (6 bytes), ENCRYPTION (1 byte: not supported), terminator.
    reply.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0x03, 0xE8, 0, 0, 0x02 });
}

void WriteLoginAck(MemoryStream reply)
{
    var ack = new MemoryStream();
    ack.WriteByte(1);
    ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
    WriteBVarChar(ack, "Microsoft SQL Server");
    ack.Write(new byte[] { 16, 0, 0x03, 0xE8 });
    reply.WriteByte(0xAD);
    WriteUInt16(reply, (ushort)ack.Length);
    reply.Write(ack.ToArray());
}

void WriteError(MemoryStream reply, int number, byte severity, string text)
{
    var error = new MemoryStream();
    byte[] number32 = new byte[4];
    BinaryPrimitives.WriteInt32LittleEndian(number32, number);
    error.Write(number32);
    error.WriteByte(1);
    error.WriteByte(severity);
    WriteUInt16(error, (ushort)text.Length);
    error.Write(Encoding.Unicode.GetBytes(text));
    WriteBVarChar(error, "SQLEXPRESS");
    WriteBVarChar(error, "");
    error.Write(new byte[] { 1, 0, 0, 0 });
    reply.WriteByte(0xAA);
    WriteUInt16(reply, (ushort)error.Length);
    reply.Write(error.ToArray());
}

void WriteDone(MemoryStream reply, ushort status, long rows)
{
    reply.WriteByte(0xFD);
    WriteUInt16(reply, status);
    WriteUInt16(reply, 0xC1);
    byte[] count = new byte[8];
    BinaryPrimitives.WriteInt64LittleEndian(count, rows);
    reply.Write(count);
}

void WriteBVarChar(MemoryStream to, string text)
{
    to.WriteByte((byte)text.Length);
    to.Write(Encoding.Unicode.GetBytes(text));
}

void WriteUInt16(MemoryStream to, ushort value)
{
    byte[] bytes = new byte[2];
    BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
    to.Write(bytes);
}

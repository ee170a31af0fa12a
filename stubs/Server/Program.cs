/*
 * Stand-in for the game's servers: the content server (stories.json and the asset bundles, zipped on the fly from the
 * folders under content/bundles), the time server (time.php), the receipt validator (never validates) and an NTP
 * server, all on 127.0.0.1, HTTP and UDP on the same port.
 * Usage: dotnet run --project stubs/Server -- <port> [content folder]
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class Program
{
    static string ContentDir;

    static int Main(string[] _args)
    {
        if (_args.Length < 1 || !int.TryParse(_args[0], out int port))
        {
            Console.Error.WriteLine("usage: Server <port> [content folder]");
            return 1;
        }
        ContentDir = _args.Length > 1 ? Path.GetFullPath(_args[1]) : FindContentDir();
        if (ContentDir == null || !Directory.Exists(ContentDir))
        {
            Console.Error.WriteLine("content folder not found");
            return 1;
        }
        new Thread(() => RunNtp(port)) { IsBackground = true }.Start();

        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("serving " + ContentDir + " on 127.0.0.1:" + port + " (HTTP and NTP)");
        while (true)
        {
            var context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    // The content folder beside Server.csproj, looked for above the executable and above the current directory.
    static string FindContentDir()
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                foreach (var project in new[] { dir.FullName, Path.Combine(dir.FullName, "stubs", "Server") })
                {
                    if (File.Exists(Path.Combine(project, "Server.csproj")) && Directory.Exists(Path.Combine(project, "content")))
                        return Path.Combine(project, "content");
                }
            }
        }
        return null;
    }

    static void Handle(HttpListenerContext _context)
    {
        var request = _context.Request;
        var response = _context.Response;
        string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
        string[] parts = path.Trim('/').Split('/');
        int status = 200;
        byte[] body = null;
        string type = "application/json";
        try
        {
            if (parts.Length == 3 && parts[0] == "www.content.example" && IsBuild(parts[1]) && parts[2] == "stories.json")
                body = File.ReadAllBytes(Path.Combine(ContentDir, "stories.json"));
            else if (parts.Length >= 5 && parts[0] == "www.content.example" && parts[1] == "android" && IsBuild(parts[2]))
            {
                body = ZipFolder(Path.Combine(ContentDir, "bundles", string.Join("/", parts, 3, parts.Length - 3)));
                type = "application/zip";
            }
            else if (path == "/api.example/time.php")
            {
                long ms = (long)(DateTime.UtcNow - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                body = Encoding.ASCII.GetBytes(ms.ToString());
                type = "text/plain";
            }
            else if (parts[0] == "www.validator.example")
                body = Encoding.UTF8.GetBytes("{\"result\":0,\"error\":\"receipt not valid\"}");
            if (body == null)
            {
                status = 404;
                body = Encoding.ASCII.GetBytes("not found");
            }
        }
        catch (Exception e)
        {
            status = 500;
            body = Encoding.UTF8.GetBytes(e.Message);
        }
        Console.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss") + " " + request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status + " (" + body.Length + " bytes)");
        response.StatusCode = status;
        response.ContentType = status == 200 ? type : "text/plain";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }

    static bool IsBuild(string _folder)
    {
        return _folder == "release" || _folder == "debug";
    }

    // The bundle folder as a zip with its files under their relative paths; null when there is no such folder.
    static byte[] ZipFolder(string _dir)
    {
        if (_dir.Contains("..") || !Directory.Exists(_dir))
            return null;
        using (var stream = new MemoryStream())
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var file in Directory.GetFiles(_dir, "*", SearchOption.AllDirectories))
                {
                    var entry = zip.CreateEntry(Path.GetRelativePath(_dir, file).Replace('\\', '/'));
                    using (var to = entry.Open())
                    using (var from = File.OpenRead(file))
                        from.CopyTo(to);
                }
            }
            return stream.ToArray();
        }
    }

    // Answers each 48-byte NTP request with a server reply (mode 4) carrying the current time.
    static void RunNtp(int _port)
    {
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, _port)))
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] query = udp.Receive(ref from);
                if (query.Length < 48)
                    continue;
                var reply = new byte[48];
                reply[0] = 0x24; // leap 0, version 4, mode 4 (server)
                reply[1] = 1;    // stratum
                Array.Copy(query, 40, reply, 24, 8);
                byte[] now = NtpTime(DateTime.UtcNow);
                // The receive and transmit timestamps carry the same instant, and every other
                // field left unset stays zero (reference ID, reference timestamp, poll, precision,
                // root delay and dispersion), although a real NTP server fills these in.
                Array.Copy(now, 0, reply, 32, 8);
                Array.Copy(now, 0, reply, 40, 8);
                udp.Send(reply, reply.Length, from);
                Console.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss") + " NTP " + from + " -> reply");
            }
        }
    }

    static byte[] NtpTime(DateTime _utc)
    {
        double seconds = (_utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        ulong whole = (ulong)Math.Floor(seconds);
        ulong fraction = (ulong)((seconds - whole) * 4294967296.0);
        ulong value = (whole << 32) | fraction;
        var bytes = new byte[8];
        for (int i = 0; i < 8; ++i)
            bytes[i] = (byte)(value >> (56 - 8 * i));
        return bytes;
    }
}

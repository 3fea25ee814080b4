// Replacement for the app's config, speed-test and result servers: a small HTTP/1.1 server on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// Usage: Server CONFIG.xml PORT[:LATENCY_MS] ... Each port serves /config.php, /latency.txt,
/// /download?size=N, /upload and /results; LATENCY_MS delays that port's /latency.txt answers.
/// Every connection gets its own thread, so parallel test connections never wait on each other.
/// </summary>
static class Program
{
    const long MAX_DOWNLOAD = 50L * 1024 * 1024;
    static string configPath;

    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Server config.xml port[:latencyMs] ...");
            return 2;
        }
        configPath = args[0];
        for (int i = 1; i < args.Length; i++)
        {
            string[] parts = args[i].Split(':');
            int port = int.Parse(parts[0]);
            int delay = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on http://localhost:" + port + "/");
            Run(() => { while (true) { TcpClient client = listener.AcceptTcpClient(); Run(() => Serve(client, delay)); } });
        }
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    static void Run(ThreadStart work)
    {
        new Thread(work) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Answers requests on one connection until the client closes it or asks to.
    /// </summary>
    static void Serve(TcpClient client, int delay)
    {
        try
        {
            using (client)
            using (Stream stream = new BufferedStream(client.GetStream(), 65536))
            {
                client.NoDelay = true;
                string caller = ((IPEndPoint)client.Client.RemoteEndPoint).Address.MapToIPv4().ToString();
                string requestLine;
                while (!string.IsNullOrEmpty(requestLine = ReadLine(stream)))
                {
                    string[] request = requestLine.Split(' ');
                    string method = request[0], target = request.Length > 1 ? request[1] : "/";
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    if (headers.TryGetValue("Expect", out string expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    MemoryStream body = target.StartsWith("/results") ? new MemoryStream() : null;
                    long received = ReadBody(stream, headers, body);
                    bool close = request.Length < 3 || request[2] != "HTTP/1.1"
                        || (headers.TryGetValue("Connection", out string c) && c.Equals("close", StringComparison.OrdinalIgnoreCase));
                    Answer(stream, method, target, caller, delay, body, received, close);
                    if (close) break;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
    }

    static void Answer(Stream stream, string method, string target, string caller, int delay, MemoryStream body, long received, bool close)
    {
        int q = target.IndexOf('?');
        string path = q < 0 ? target : target.Substring(0, q);
        string query = q < 0 ? "" : target.Substring(q + 1);
        Match size = Regex.Match(query, "(?:^|&)size=(\\d{1,18})(?:&|$)");
        if (method == "GET" && path == "/config.php")
        {
            string xml = Regex.Replace(File.ReadAllText(configPath), "(<client\\b[^>]*?\\bip=\")[^\"]*(\")", "${1}" + caller + "${2}");
            Respond(stream, "200 OK", "application/xml", xml, close);
        }
        else if (method == "GET" && path == "/latency.txt")
        {
            Thread.Sleep(delay);
            Respond(stream, "200 OK", "text/plain", "test=test", close);
        }
        else if (method == "GET" && path == "/download" && size.Success)
        {
            long left = Math.Min(long.Parse(size.Groups[1].Value), MAX_DOWNLOAD);
            Write(stream, Head("200 OK", "application/octet-stream", left, close));
            byte[] chunk = new byte[65536];
            for (; left > 0; left -= chunk.Length)
            {
                Random.Shared.NextBytes(chunk);
                stream.Write(chunk, 0, (int)Math.Min(left, chunk.Length));
            }
            stream.Flush();
        }
        else if (method == "POST" && path == "/upload")
        {
            Respond(stream, "200 OK", "text/plain", "size=" + received, close);
        }
        else if (method == "POST" && path == "/results")
        {
            Console.WriteLine("result from " + caller + ": " + Encoding.UTF8.GetString(body.ToArray()));
            Respond(stream, "200 OK", "text/plain", "ok", close);
        }
        else
        {
            Respond(stream, path == "/download" ? "400 Bad Request" : "404 Not Found", "text/plain", "no such request", close);
        }
    }

    /// <summary>
    /// Reads a Content-Length or chunked body, keeping it only in keep (when given); uploads are
    /// only counted. Returns the body's length.
    /// </summary>
    static long ReadBody(Stream stream, Dictionary<string, string> headers, MemoryStream keep)
    {
        bool chunked = headers.TryGetValue("Transfer-Encoding", out string te) && te.Contains("chunked", StringComparison.OrdinalIgnoreCase);
        long length = !chunked && headers.TryGetValue("Content-Length", out string cl) ? long.Parse(cl) : 0;
        byte[] buffer = new byte[65536];
        long total = 0;
        while (true)
        {
            if (chunked && (length = Convert.ToInt64(ReadLine(stream).Split(';')[0].Trim(), 16)) == 0)
            {
                while (!string.IsNullOrEmpty(ReadLine(stream))) { }
                return total;
            }
            for (long left = length; left > 0; )
            {
                int n = stream.Read(buffer, 0, (int)Math.Min(left, buffer.Length));
                if (n <= 0) throw new IOException("connection closed in the body");
                keep?.Write(buffer, 0, n);
                left -= n;
                total += n;
            }
            if (!chunked) return total;
            ReadLine(stream);
        }
    }

    /// <summary>
    /// One CRLF-terminated header line without its ending; null at the end of the stream.
    /// </summary>
    static string ReadLine(Stream stream)
    {
        StringBuilder line = new StringBuilder();
        for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
        {
            if (b < 0) return line.Length == 0 ? null : line.ToString();
            if (b != '\r') line.Append((char)b);
        }
        return line.ToString();
    }

    static string Head(string status, string type, long length, bool close)
    {
        return "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + length
            + "\r\nCache-Control: no-cache\r\nConnection: " + (close ? "close" : "keep-alive") + "\r\n\r\n";
    }

    static void Respond(Stream stream, string status, string type, string body, bool close)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        Write(stream, Head(status, type, bytes.Length, close));
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }

    static void Write(Stream stream, string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }
}

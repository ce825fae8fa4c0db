// Stand-in web server for Proto's web look-ups (update check, crash report, currency rates, file
// extension look-up). Proto sends every request through the proxy set in Settings/Proto.xml
// (<proxy address="127.0.0.1:PORT"/>); this server is that proxy, on 127.0.0.1:PORT:
//   GET  http://HOST/PATH  answers the file ROOT/HOST/PATH (PATH with its query), 404 when there is none;
//   POST http://HOST/PATH  keeps the body as ROOT/HOST/PATH.posted/N (N = 1, 2, ...) and answers N.
// Usage: mono WebServer.exe ROOT PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class WebServer
    {
        private readonly string root;
        private readonly TcpListener listener;
        private readonly object postLock = new object();

        public WebServer(string root, int port)
        {
            this.root = Path.GetFullPath(root);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The port listened on (a free one when 0 was given).</summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WebServer.exe ROOT PORT");
                Environment.Exit(2);
            }
            var server = new WebServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine("serving " + server.root + " on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    string[] lines = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] request = lines[0].Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string line in lines)
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0 && line != lines[0])
                            headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    // a proxy gets the absolute URL; a plain request the path and the Host header
                    Uri uri = new Uri(request[1].StartsWith("/") ? "http://" + headers["Host"] + request[1] : request[1]);
                    string file = Path.Combine(root, uri.Host, Uri.UnescapeDataString(uri.PathAndQuery.TrimStart('/')));
                    Console.WriteLine(request[0] + " " + uri + " -> " + file);

                    if (request[0] == "POST")
                    {
                        string expect;
                        if (headers.TryGetValue("Expect", out expect) && expect.ToLower() == "100-continue")
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        string length;
                        byte[] body = ReadBody(stream, headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0);
                        string number;
                        lock (postLock)
                        {
                            string dir = file + ".posted";
                            Directory.CreateDirectory(dir);
                            number = (Directory.GetFiles(dir).Length + 1).ToString();
                            File.WriteAllBytes(Path.Combine(dir, number), body);
                        }
                        Answer(stream, "200 OK", Encoding.UTF8.GetBytes(number));
                    }
                    else if (File.Exists(file))
                        Answer(stream, "200 OK", File.ReadAllBytes(file));
                    else
                        Answer(stream, "404 Not Found", Encoding.UTF8.GetBytes("not found: " + uri));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    break;
                head.Append((char)b);
            }
            return head.ToString().TrimEnd();
        }

        private static byte[] ReadBody(Stream stream, int length)
        {
            byte[] body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0)
                    break;
                read += n;
            }
            return body;
        }

        private static void Answer(Stream stream, string status, byte[] body)
        {
            Write(stream, "HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(body, 0, body.Length);
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

// Replacement for the program's HTTP servers: the offline-file service (service.example, with a
// plain stand-in for its sign-in) and the update server (update.example). The program reaches it
// as its proxy (http_proxy=http://127.0.0.1:PORT), so each request line carries the full URL.
//   Servers [port] [data folder]      (defaults: 8089, ./serverdata)
// The data folder holds:
//   users.txt              one "name password" a line
//   files/<name>/          the user's queue of offline files
//   update/version.txt     the newest version ("1.1"); the package is the other file in update/
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace Servers
{
    public class Server
    {
        private readonly string data;
        private readonly TcpListener listener;
        private readonly Dictionary<string, string> keys = new Dictionary<string, string>();

        public Server(int port, string dataFolder)
        {
            data = dataFolder;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine() ?? "";
                string host = "";
                for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                {
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                    {
                        host = line.Substring(5).Trim();
                    }
                }
                string[] parts = requestLine.Split(' ');
                Uri url = parts.Length > 1 && Uri.IsWellFormedUriString(parts[1], UriKind.Absolute)
                    ? new Uri(parts[1]) : new Uri("http://" + host + (parts.Length > 1 ? parts[1] : "/"));
                byte[] body;
                int status = 200;
                try
                {
                    body = Route(url);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    body = null;
                }
                if (body == null)
                {
                    status = 404;
                    body = new byte[0];
                }
                byte[] head = Encoding.ASCII.GetBytes(string.Format(
                    "HTTP/1.1 {0} {1}\r\nContent-Length: {2}\r\nContent-Type: text/plain; charset=utf-8\r\nConnection: close\r\n\r\n",
                    status, status == 200 ? "OK" : "Not Found", body.Length));
                try
                {
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
                catch (IOException)
                {
                    // The client closed the connection before the answer was through (a cancelled download).
                }
            }
        }

        private byte[] Route(Uri url)
        {
            var query = HttpUtility.ParseQueryString(url.Query);
            string user = query["username"] ?? "";
            string path = url.AbsolutePath;
            if (url.Host == "update.example")
            {
                string folder = Path.Combine(data, "update");
                if (path == "/wapsoft/market/cn/wm.htm")
                {
                    string version = File.ReadAllText(Path.Combine(folder, "version.txt")).Trim();
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        if (Path.GetFileName(file) != "version.txt")
                        {
                            return Text(version + "|http://update.example/wapsoft/update/" + Path.GetFileName(file));
                        }
                    }
                    return Text(version + "|");
                }
                return ServeFile(folder, path, "/wapsoft/update/");
            }
            string userFolder = Path.Combine(Path.Combine(data, "files"), Path.GetFileName(user));
            switch (path)
            {
                case "/vip/LoadUser":
                    if (IsUser(user, query["password"] ?? ""))
                    {
                        string key = Guid.NewGuid().ToString("N");
                        lock (keys) keys[user] = key;
                        return Text("<vipApi><result>true</result><getKey>" + key + "</getKey></vipApi>");
                    }
                    return Text("<vipApi><result>false</result></vipApi>");
                case "/vip/servlet/LoadFiles":
                    string known;
                    lock (keys) keys.TryGetValue(user, out known);
                    if (known == null || known != query["codekey"])
                    {
                        return Text("");
                    }
                    StringBuilder xml = new StringBuilder("<files>");
                    foreach (string file in Directory.Exists(userFolder) ? Directory.GetFiles(userFolder) : new string[0])
                    {
                        FileInfo fi = new FileInfo(file);
                        xml.AppendFormat("<file><title>{0}</title><type>{1}</type><size>{2}</size><time>{3:yyyy-MM-dd HH:mm}</time>" +
                            "<subject>{4}</subject><url>{5}</url><signiture>{6}</signiture><ziped>{7}</ziped></file>",
                            SecurityElement.Escape(fi.Name), fi.Extension.TrimStart('.'), fi.Length, fi.LastWriteTime,
                            SecurityElement.Escape(Path.GetFileNameWithoutExtension(fi.Name)),
                            SecurityElement.Escape("http://service.example/vip/files/" + Uri.EscapeDataString(user) + "/" + Uri.EscapeDataString(fi.Name)),
                            Md5(file), fi.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
                    }
                    return Text(xml.Append("</files>").ToString());
                case "/vip/FileExec":
                    if (query["exec"] == "1" && Directory.Exists(userFolder))
                    {
                        foreach (string file in Directory.GetFiles(userFolder))
                        {
                            File.Delete(file);
                        }
                    }
                    return Text("true");
            }
            if (path.StartsWith("/vip/files/"))
            {
                return ServeFile(Path.Combine(data, "files"), path, "/vip/files/");
            }
            return null;
        }

        private static byte[] ServeFile(string folder, string path, string prefix)
        {
            if (!path.StartsWith(prefix))
            {
                return null;
            }
            string file = folder;
            foreach (string piece in Uri.UnescapeDataString(path.Substring(prefix.Length)).Split('/'))
            {
                file = Path.Combine(file, Path.GetFileName(piece));
            }
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        private bool IsUser(string user, string password)
        {
            string users = Path.Combine(data, "users.txt");
            foreach (string line in File.Exists(users) ? File.ReadAllLines(users) : new string[0])
            {
                string[] pair = line.Trim().Split(new[] { ' ' }, 2);
                if (pair.Length == 2 && pair[0] == user && pair[1] == password)
                {
                    return true;
                }
            }
            return false;
        }

        private static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
            }
        }

        private static byte[] Text(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            Server server = new Server(port, args.Length > 1 ? args[1] : "serverdata");
            server.Start();
            Console.WriteLine("serving on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

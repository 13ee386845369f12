// Stand-in for the PC application: it finds the phone with the UDP hello, sends it files and
// messages, and takes the files the phone sends back. It talks to 127.0.0.1 only.
//   PCApp hello <port> [text]          broadcast "alnetia6618|<port>|<text>" to 5050, print the answer
//   PCApp send <file>... [--dest <d>]  send files to 5052 (dest: the full path on the phone)
//   PCApp msg <id> [<body xml>]        send "0<id>N</id><body>…</body>" to 5051, print the answer
//   PCApp receive <port> <folder> [n]  take n files (default 1) the phone sends to <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PCApp
{
    public static class PCLink
    {
        public const string Phone = "127.0.0.1";

        /// <summary>Sends the UDP hello and returns the phone's answer on TCP port.</summary>
        public static string Hello(int port, string text)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            try
            {
                using (UdpClient udp = new UdpClient())
                {
                    byte[] msg = Encoding.ASCII.GetBytes("alnetia6618|" + port + "|" + text);
                    udp.Send(msg, msg.Length, Phone, 5050);
                }
                IAsyncResult ar = listener.BeginAcceptTcpClient(null, null);
                if (!ar.AsyncWaitHandle.WaitOne(15000))
                {
                    return null;
                }
                using (TcpClient client = listener.EndAcceptTcpClient(ar))
                {
                    return ReadAll(client.GetStream());
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>Sends one file as file index of total; dest is the path on the phone or "".</summary>
        public static void SendFile(string path, string dest, int index, int total)
        {
            byte[] data = File.ReadAllBytes(path);
            using (TcpClient client = new TcpClient(Phone, 5052))
            {
                NetworkStream stream = client.GetStream();
                byte[] head = Encoding.UTF8.GetBytes(string.Format("1{0}|{1}|{2}\r{3}\r{4}\r",
                    index, total, Path.GetFileName(path), dest, data.Length));
                stream.Write(head, 0, head.Length);
                stream.Write(data, 0, data.Length);
                client.Client.Shutdown(SocketShutdown.Send);
                ReadAll(stream);
            }
        }

        /// <summary>Sends a message to the phone and returns its answer.</summary>
        public static string Message(int id, string body)
        {
            using (TcpClient client = new TcpClient(Phone, 5051))
            {
                NetworkStream stream = client.GetStream();
                byte[] msg = Encoding.UTF8.GetBytes(string.Format("0<id>{0}</id><body>{1}</body>", id, body));
                stream.Write(msg, 0, msg.Length);
                return ReadAll(stream);
            }
        }

        /// <summary>Takes count files the phone sends to port and saves them under folder,
        /// each at the destination path the phone names. Returns the saved paths.</summary>
        public static List<string> Receive(int port, string folder, int count)
        {
            List<string> saved = new List<string>();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            try
            {
                while (saved.Count < count)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        byte[] data = ReadAllBytes(client.GetStream());
                        int end = 0;
                        for (int i = 0, cr = 0; i < data.Length && end == 0; i++)
                        {
                            if (data[i] == '\r' && ++cr == 3)
                            {
                                end = i + 1;
                            }
                        }
                        string[] head = Encoding.UTF8.GetString(data, 0, end).Split('\r');
                        string dest = head[1].Replace('\\', '/').Replace(":", "").TrimStart('/');
                        while (dest.Contains("//"))
                        {
                            dest = dest.Replace("//", "/");
                        }
                        string target = Path.Combine(folder, dest);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (FileStream fs = File.Create(target))
                        {
                            fs.Write(data, end, (int)long.Parse(head[2]));
                        }
                        saved.Add(target);
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
            return saved;
        }

        private static byte[] ReadAllBytes(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        private static string ReadAll(Stream stream)
        {
            return Encoding.UTF8.GetString(ReadAllBytes(stream));
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "hello")
            {
                Console.WriteLine(PCLink.Hello(int.Parse(args[1]), args.Length > 2 ? args[2] : "hi"));
            }
            else if (args.Length >= 2 && args[0] == "send")
            {
                List<string> files = new List<string>(args);
                files.RemoveAt(0);
                string dest = "";
                int at = files.IndexOf("--dest");
                if (at >= 0)
                {
                    dest = files[at + 1];
                    files.RemoveRange(at, 2);
                }
                for (int i = 0; i < files.Count; i++)
                {
                    PCLink.SendFile(files[i], dest, i + 1, files.Count);
                    Console.WriteLine("sent " + files[i]);
                }
            }
            else if (args.Length >= 2 && args[0] == "msg")
            {
                Console.WriteLine(PCLink.Message(int.Parse(args[1]), args.Length > 2 ? args[2] : ""));
            }
            else if (args.Length >= 3 && args[0] == "receive")
            {
                foreach (string path in PCLink.Receive(int.Parse(args[1]), args[2], args.Length > 3 ? int.Parse(args[3]) : 1))
                {
                    Console.WriteLine("received " + path);
                }
            }
            else
            {
                Console.Error.WriteLine("usage: PCApp hello <port> [text] | send <file>... [--dest <path>] | msg <id> [<body>] | receive <port> <folder> [count]");
                return 1;
            }
            return 0;
        }
    }
}

// Plain stand-in for the game's online score server, listening on 127.0.0.1 on the port given.
// The game reaches it with http_proxy=http://127.0.0.1:PORT, so its request names the real URL.
// It keeps the scores in memory, one table a character, best first (most rooms, then least time).
//   cmd=score&data=...        the submission (Base64 of gzip of fields ending in ':'):
//                             character and seed, name, seconds, rooms, then the trail; answers
//                             OK:<position>
//   cmd=loadaroundindex&data=character:position:padding
//                             answers OK: and the entries from position - padding to position +
//                             padding as position|name|seconds|value, joined by ::
// Anything it cannot read is answered ERROR:<reason>.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace ScoreServer
{
    public static class Program
    {
        private class Entry
        {
            public string Name;
            public int Seconds;
            public int Rooms;
        }

        private static readonly Dictionary<int, List<Entry>> _tables = new Dictionary<int, List<Entry>>();

        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Score server listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream());
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine("Connection failed: " + ex.Message);
                    }
                }
            }
        }

        private static void Serve(NetworkStream stream)
        {
            var headers = new List<string>();
            for (var line = ReadLine(stream); line != string.Empty; line = ReadLine(stream))
            {
                headers.Add(line);
            }
            var length = 0;
            foreach (var header in headers)
            {
                var parts = header.Split(new[] { ':' }, 2);
                if (parts[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(parts[1].Trim());
                }
                if (parts[0].Trim().Equals("Expect", StringComparison.OrdinalIgnoreCase))
                {
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
            }
            var body = new byte[length];
            for (var read = 0; read < length;)
            {
                read += stream.Read(body, read, length - read);
            }

            var answer = Answer(HttpUtility.ParseQueryString(Encoding.ASCII.GetString(body)));
            Console.WriteLine((headers.FirstOrDefault() ?? string.Empty) + " -> " + answer);
            Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.UTF8.GetByteCount(answer) + "\r\nConnection: close\r\n\r\n" + answer);
        }

        private static string Answer(System.Collections.Specialized.NameValueCollection form)
        {
            try
            {
                switch (form["cmd"])
                {
                    case "score":
                        return AddScore(form["data"]);
                    case "loadaroundindex":
                        var request = form["data"].Split(':').Select(int.Parse).ToArray();
                        var table = Table(request[0]);
                        var entries = new List<string>();
                        for (var position = Math.Max(1, request[1] - request[2]); position <= Math.Min(table.Count, request[1] + request[2]); position++)
                        {
                            var entry = table[position - 1];
                            entries.Add(position + "|" + entry.Name + "|" + entry.Seconds + "|" + entry.Rooms);
                        }
                        return "OK:" + string.Join("::", entries);
                    default:
                        return "ERROR:Unknown command";
                }
            }
            catch (Exception ex)
            {
                return "ERROR:" + ex.Message;
            }
        }

        private static string AddScore(string data)
        {
            string text;
            using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            var fields = text.Split(':');
            var entry = new Entry { Name = fields[1], Seconds = int.Parse(fields[2]), Rooms = int.Parse(fields[3]) };
            var table = Table(int.Parse(fields[0].Substring(0, 1)));
            table.Add(entry);
            table.Sort((a, b) => a.Rooms != b.Rooms ? b.Rooms.CompareTo(a.Rooms) : a.Seconds.CompareTo(b.Seconds));
            Console.WriteLine("Score from " + entry.Name + ": " + entry.Seconds + " seconds, " + entry.Rooms + " rooms, trail " + string.Join(" ", fields.Skip(4)));
            return "OK:" + (table.IndexOf(entry) + 1);
        }

        private static List<Entry> Table(int character)
        {
            if (!_tables.ContainsKey(character))
            {
                _tables[character] = new List<Entry>();
            }
            return _tables[character];
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (var b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                {
                    throw new IOException("Connection closed");
                }
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

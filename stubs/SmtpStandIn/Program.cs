// Stand-in for the mail server (SMTP) that OrgBIZ.ForgotpwdHND sends through via Dornelor.MailHelper.
// Usage: mono SmtpStandIn.exe <port> <folder>
// Listens on 127.0.0.1:<port>, speaks enough SMTP for System.Net.Mail (EHLO/HELO, AUTH LOGIN, MAIL FROM, RCPT TO,
// DATA, RSET, NOOP, QUIT), accepts any credentials and writes each message to <folder>/<time>-<n>.eml:
// lines X-Auth-User, X-Mail-From, X-Rcpt-To (the envelope), then the message as received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpStandIn
{
    /// <summary>
    /// Each connection gets its own thread; user, sender and recipients are per connection, and
    /// only the file counter is shared, incremented atomically.
    /// </summary>
    public static class Program
    {
        private static string _folder;

        private static int _count;

        public static void Main(string[] args)
        {
            _folder = args[1];
            Directory.CreateDirectory(_folder);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SMTP stand-in on 127.0.0.1:" + args[0] + ", messages to " + _folder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)).Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                string user = "", from = "";
                List<string> to = new List<string>();
                writer.WriteLine("220 localhost SMTP stand-in");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string cmd = line.ToUpperInvariant();
                    if (cmd.StartsWith("EHLO"))
                    {
                        writer.WriteLine("250-localhost");
                        writer.WriteLine("250-AUTH LOGIN");
                        writer.WriteLine("250 8BITMIME");
                    }
                    else if (cmd.StartsWith("AUTH LOGIN"))
                    {
                        string[] parts = line.Split(' ');
                        if (parts.Length < 3)
                        {
                            writer.WriteLine("334 VXNlcm5hbWU6");
                        }
                        user = Encoding.UTF8.GetString(Convert.FromBase64String(parts.Length < 3 ? reader.ReadLine() : parts[2]));
                        writer.WriteLine("334 UGFzc3dvcmQ6");
                        reader.ReadLine();
                        writer.WriteLine("235 Authentication successful");
                    }
                    else if (cmd.StartsWith("MAIL FROM:"))
                    {
                        from = line.Substring(10).Trim();
                        to.Clear();
                        writer.WriteLine("250 OK");
                    }
                    else if (cmd.StartsWith("RCPT TO:"))
                    {
                        to.Add(line.Substring(8).Trim());
                        writer.WriteLine("250 OK");
                    }
                    else if (cmd == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        StringBuilder message = new StringBuilder();
                        message.Append("X-Auth-User: " + user + "\r\nX-Mail-From: " + from + "\r\nX-Rcpt-To: " + string.Join(", ", to) + "\r\n");
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        }
                        Save(message.ToString());
                        // Sender and recipients stay set after saving, so another DATA reuses
                        // them; SMTP ends the transaction here and refuses DATA until a new MAIL
                        // FROM and RCPT TO.
                        writer.WriteLine("250 OK queued");
                    }
                    else if (cmd == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        break;
                    }
                    else if (cmd.StartsWith("HELO") || cmd == "RSET" || cmd == "NOOP")
                    {
                        // Unlike SMTP, where RSET discards the current transaction, RSET here only
                        // answers 250 and keeps the sender and recipients.
                        writer.WriteLine("250 OK");
                    }
                    else
                    {
                        writer.WriteLine("502 Command not implemented");
                    }
                }
            }
        }

        /// <summary>
        /// Written under a temporary name first, so a reader never sees half a message.
        /// </summary>
        private static void Save(string message)
        {
            string name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Interlocked.Increment(ref _count);
            string tmp = Path.Combine(_folder, name + ".tmp");
            File.WriteAllText(tmp, message, new UTF8Encoding(false));
            File.Move(tmp, Path.Combine(_folder, name + ".eml"));
        }
    }
}

// Stand-in for the media server that AppManager.AddMediaRicambi names (media.example): it takes the FTP
// upload over explicit TLS (AUTH TLS, PBSZ/PROT P, USER/PASS, TYPE, PASV, STOR, and answers the other
// commands FtpWebRequest sends) into a folder, and serves the files of the FTP folder /web over HTTPS
// (ftp://host/web/x/f.pdf is https://host/x/f.pdf). Loopback only. Its self-signed certificate names
// localhost and 127.0.0.1 and is trusted the ordinary way: on the first start (as root) it is written to
// /usr/local/share/ca-certificates/draveren-media.crt (key: /etc/ssl/private/draveren-media.key) and
// update-ca-certificates is run. By hand: dotnet run --project stubs/MediaServer -- [folder] [ftp port] [https port]
// then DRAVEREN_MEDIA="127.0.0.1:<ftp port> 127.0.0.1:<https port>".
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace DraveRen.MediaServer
{
    public class MediaServer
    {
        const string CertFile = "/usr/local/share/ca-certificates/draveren-media.crt";
        const string KeyFile = "/etc/ssl/private/draveren-media.key";
        readonly X509Certificate2 cert = Certificate();
        readonly TcpListener ftp, https;
        public string Folder { get; }
        public int FtpPort => ((IPEndPoint)ftp.LocalEndpoint).Port;
        public int HttpsPort => ((IPEndPoint)https.LocalEndpoint).Port;
        /// <summary>The value of DRAVEREN_MEDIA that points the app at this server.</summary>
        public string Setting => "127.0.0.1:" + FtpPort + " 127.0.0.1:" + HttpsPort;

        public MediaServer(string folder, int ftpPort = 0, int httpsPort = 0)
        {
            Folder = Path.GetFullPath(folder);
            ftp = new TcpListener(IPAddress.Loopback, ftpPort);
            https = new TcpListener(IPAddress.Loopback, httpsPort);
            ftp.Start();
            https.Start();
            _ = Task.Run(() => Accept(ftp, Ftp));
            _ = Task.Run(() => Accept(https, Https));
        }

        public static void Main(string[] args)
        {
            var s = new MediaServer(args.Length > 0 ? args[0] : "media", args.Length > 1 ? int.Parse(args[1]) : 2121, args.Length > 2 ? int.Parse(args[2]) : 8443);
            Console.WriteLine("Folder " + s.Folder + "; DRAVEREN_MEDIA=\"" + s.Setting + "\"");
            Task.Delay(-1).Wait();
        }

        static async Task Accept(TcpListener listener, Func<TcpClient, Task> serve)
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                        try { await serve(client); } catch (Exception e) { Console.Error.WriteLine("MediaServer: " + e.Message); }
                });
            }
        }

        async Task<SslStream> Tls(Stream s)
        {
            var ssl = new SslStream(s);
            // TLS 1.2: a TLS 1.3 session ticket left unread by FtpWebRequest makes its close a reset, losing the data.
            await ssl.AuthenticateAsServerAsync(cert, false, SslProtocols.Tls12, false);
            return ssl;
        }

        async Task Ftp(TcpClient client)
        {
            Stream s = client.GetStream();
            var reader = new StreamReader(s, Encoding.UTF8);
            string dir = "/", line;
            bool prot = false;
            TcpListener pasv = null;
            async Task Say(string text)
            {
                var b = Encoding.UTF8.GetBytes(text + "\r\n");
                await s.WriteAsync(b, 0, b.Length);
            }
            await Say("220 DraveRen media stand-in");
            while ((line = await reader.ReadLineAsync()) != null)
            {
                var sp = line.IndexOf(' ');
                var cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant();
                var arg = sp < 0 ? "" : line.Substring(sp + 1);
                switch (cmd)
                {
                    case "AUTH":
                        await Say("234 AUTH TLS ok");
                        s = await Tls(s);
                        reader = new StreamReader(s, Encoding.UTF8);
                        break;
                    case "USER": await Say("331 Password required"); break;
                    // Any user name and password are accepted here, unlike an FTP server that
                    // checks them and answers 530 to a bad login.
                    case "PASS": await Say("230 Logged in"); break;
                    case "PROT": prot = arg.ToUpperInvariant() == "P"; await Say("200 PROT ok"); break;
                    case "PWD": await Say("257 \"" + dir + "\""); break;
                    // Any folder is accepted with 250, even one that does not exist, where an FTP
                    // server answers 550 for a missing directory.
                    case "CWD": dir = Combine(dir, arg); await Say("250 CWD ok"); break;
                    case "PASV":
                        pasv?.Stop();
                        pasv = new TcpListener(IPAddress.Loopback, 0);
                        pasv.Start();
                        var port = ((IPEndPoint)pasv.LocalEndpoint).Port;
                        await Say("227 Entering Passive Mode (127,0,0,1," + port / 256 + "," + port % 256 + ")");
                        break;
                    case "STOR":
                        var file = Path.Combine(Folder, Combine(dir, arg).TrimStart('/'));
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        await Say("150 Opening data connection");
                        using (var data = await pasv.AcceptTcpClientAsync())
                        using (var fs = File.Create(file))
                        {
                            // FtpWebRequest (.NET 10, seen here) makes the TLS handshake on the data
                            // connection, then sends the file bytes unencrypted: they are read under it.
                            if (prot) await Tls(data.GetStream());
                            await data.GetStream().CopyToAsync(fs);
                        }
                        pasv.Stop();
                        pasv = null;
                        await Say("226 Transfer complete");
                        break;
                    case "QUIT": await Say("221 Bye"); return;
                    // Every other command, known or not, gets 200 without being carried out, where
                    // an FTP server answers 500 or 502 to commands it does not recognise or
                    // implement.
                    default: await Say("200 " + cmd + " ok"); break;
                }
            }
        }

        static string Combine(string dir, string path) => path.StartsWith("/") ? path : dir.TrimEnd('/') + "/" + path;

        async Task Https(TcpClient client)
        {
            using (var ssl = await Tls(client.GetStream()))
            {
                var reader = new StreamReader(ssl, Encoding.ASCII);
                // The method and headers are read past and ignored: any request gets the file for
                // its path, and a HEAD request gets the body too, which an HTTP server never sends
                // for HEAD.
                var request = (await reader.ReadLineAsync() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                var file = request.Length > 1 ? Path.Combine(Folder, "web", Uri.UnescapeDataString(request[1].Split('?')[0]).TrimStart('/')) : "";
                var found = File.Exists(file);
                var body = found ? File.ReadAllBytes(file) : new byte[0];
                var head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                    "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                await ssl.WriteAsync(head, 0, head.Length);
                await ssl.WriteAsync(body, 0, body.Length);
            }
        }

        /// <summary>The trusted certificate; made and trusted (update-ca-certificates) on the first start.</summary>
        static X509Certificate2 Certificate()
        {
            if (!File.Exists(CertFile) || !File.Exists(KeyFile))
            {
                using (var key = RSA.Create(2048))
                {
                    var req = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var san = new SubjectAlternativeNameBuilder();
                    san.AddDnsName("localhost");
                    san.AddIpAddress(IPAddress.Loopback);
                    req.CertificateExtensions.Add(san.Build());
                    req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                    var made = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
                    Directory.CreateDirectory(Path.GetDirectoryName(KeyFile));
                    File.WriteAllText(KeyFile, key.ExportPkcs8PrivateKeyPem());
                    File.WriteAllText(CertFile, made.ExportCertificatePem());
                }
                Process.Start("update-ca-certificates").WaitForExit();
            }
            return X509Certificate2.CreateFromPemFile(CertFile, KeyFile);
        }
    }
}

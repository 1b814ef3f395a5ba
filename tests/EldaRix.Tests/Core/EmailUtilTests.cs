/*
 * Runs one end-to-end check of EmailUtil.Send. The test makes a self-signed certificate in a fresh
 * temp folder, picks a free loopback port, and writes and starts the Python server there. It waits
 * for the port to accept connections before sending, and the server lives as long as its standard
 * input stays open. The finally block restores the process-wide certificate callback, stops the
 * server and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using EldaRix;
using Xunit;

namespace EldaRix.Tests.Core
{
    /// <summary>
    /// EmailUtil.Send against a local SMTP server (Debian's python3-aiosmtpd) that offers
    /// STARTTLS with a throwaway certificate made by openssl, asks for the configured login, and
    /// stores what it receives in a maildir. Mono's own TLS speaks only TLS 1.0, so the server
    /// is started from a short script that allows it (the aiosmtpd command line cannot).
    /// </summary>
    public class EmailUtilTests
    {
        /// <summary>
        /// The Python server script takes the port from argv[1] and the maildir from argv[2], and
        /// accepts only the login and password the test configures. It allows TLS 1.0 with a
        /// lowered cipher security level, loads cert.pem and key.pem from its working directory,
        /// and then blocks on stdin.
        /// </summary>
        const string Server =
            "import ssl, sys\n" +
            "from aiosmtpd.controller import Controller\n" +
            "from aiosmtpd.handlers import Mailbox\n" +
            "from aiosmtpd.smtp import AuthResult\n" +
            "def authenticate(server, session, envelope, mechanism, data):\n" +
            "    return AuthResult(success=(data.login == b'reports@test.example' and data.password == b'secret'))\n" +
            "ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)\n" +
            "ctx.minimum_version = ssl.TLSVersion.TLSv1\n" +
            "ctx.set_ciphers('DEFAULT:@SECLEVEL=0')\n" +
            "ctx.load_cert_chain('cert.pem', 'key.pem')\n" +
            "c = Controller(Mailbox(sys.argv[2]), hostname='127.0.0.1', port=int(sys.argv[1]), tls_context=ctx,\n" +
            "               require_starttls=True, authenticator=authenticate)\n" +
            "c.start()\n" +
            "sys.stdin.read()\n" +
            "c.stop()\n";

        /// <summary>
        /// Runs a tool to completion in the given folder and asserts exit code 0. Both output
        /// streams are redirected and drained before WaitForExit, so the child is not left writing
        /// into an unread pipe.
        /// </summary>
        static void run(string file, string args, string folder)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args);
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process p = Process.Start(info))
            {
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port. The listener is stopped
        /// at once so the port is free for the server.
        /// </summary>
        static int freeport()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Tries up to 100 connects at 100 ms intervals, about ten seconds in all. A refused
        /// connect throws SocketException and leads to another try.
        /// </summary>
        static void waitforport(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient c = new TcpClient())
                    {
                        c.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception("SMTP test server did not start");
        }

        [Fact]
        public void SendDeliversOverStartTlsToTheConfiguredServer()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eldarix-smtp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Makes a one-day key and certificate with no passphrase (-nodes), so the script can
            // load key.pem without a prompt.
            run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 1 -subj /CN=127.0.0.1", folder);
            string maildir = Path.Combine(folder, "maildir");

            int port = freeport();
            File.WriteAllText(Path.Combine(folder, "server.py"), Server);
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", string.Format("-W ignore server.py {0} {1}", port, maildir));
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            // With stdin redirected, the script's sys.stdin.read() blocks and keeps the server
            // running for the test.
            info.RedirectStandardInput = true;
            Process server = Process.Start(info);
            // The callback is process-wide, so the old one is kept here and put back in finally.
            RemoteCertificateValidationCallback previous = ServicePointManager.ServerCertificateValidationCallback;
            try
            {
                waitforport(port);
                // The throwaway certificate is self-signed.
                ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;

                EmailUtil.Configuration config = new EmailUtil.Configuration("127.0.0.1", port, "reports@test.example", "secret");
                Assert.True(EmailUtil.Send(config, "reports@test.example", "engineer@test.example", "Logger report", "Two sessions decoded.", true));

                // Mailbox files each delivered message under maildir/new, and Single() fails
                // unless exactly one arrived.
                string[] mails = Directory.GetFiles(Path.Combine(maildir, "new"));
                string mail = File.ReadAllText(mails.Single());
                Assert.Contains("Subject: Logger report", mail);
                Assert.Contains("To: engineer@test.example", mail);
                // The UTF-8 body goes out base64-encoded.
                Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Two sessions decoded.")), mail);

                // A server that does not answer is reported as a failed send.
                EmailUtil.Configuration nobody = new EmailUtil.Configuration("127.0.0.1", freeport(), "reports@test.example", "secret");
                Assert.False(EmailUtil.Send(nobody, "reports@test.example", "engineer@test.example", "x", "y", true));
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = previous;
                // WaitForExit makes sure the process has ended before the folder it runs in is
                // deleted.
                if (!server.HasExited) server.Kill();
                server.WaitForExit();
                Directory.Delete(folder, true);
            }
        }
    }
}

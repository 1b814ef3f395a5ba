/*
 * Sends a plain-text UTF-8 message over SMTP with SSL enabled, taking the host, port and login
 * from a Configuration. Configuration implements ICredentialsByHost, so the SmtpClient asks it for
 * credentials and gets the same user name and password for any host, port or authentication type.
 * The single-recipient Send wraps its address in a list and calls the list overload, which builds
 * the client and message and returns false when any step throws.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net;

namespace EldaRix
{
    public static class EmailUtil
    {
        //
        // Holds the SMTP account details and supplies them as credentials
        //
        public class Configuration : ICredentialsByHost
        {
            public string Host { get; protected set; }
            public int Port { get; protected set; }
            public string Username { get; protected set; }
            public string Password { get; protected set; }

            public Configuration(string host, int port, string username, string password)
            {
                this.Host = host;
                this.Port = port;
                this.Username = username;
                this.Password = password;
            }

            public NetworkCredential GetCredential(string host, int port, string authenticationType)
            {
                return new NetworkCredential(this.Username, this.Password);
            }

            // so we can have a user named admin to presend reports
            public static Configuration RENTEVANAdmin = new Configuration("smtp.office365.com", 587, "admin@mailer.example", "<SMTP_PASSWORD>");
        }

        public static bool Send(Configuration config,
            string from,
            string to,
            string title,
            string messagebody,
            bool wait)
        {
            LinkedList<string> recipients = new LinkedList<string>();

            recipients.AddLast(to);

            return Send(config, from, recipients, title, messagebody, wait);
        }

        // wait defines whether the email should be sent synchronously or not
        // returns true if all okay

        public static bool Send(Configuration config,
            string from,
            LinkedList<string> recipients,
            string title,
            string messagebody,
            bool wait)
        {
            try
            {
                // Timeout is in milliseconds, so 20000 is 20 seconds; passing config as
                // Credentials is what causes GetCredential to be called.
                var client = new SmtpClient(config.Host, config.Port)
                {
                    UseDefaultCredentials = false,
                    Credentials = config,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    EnableSsl = true,
                    Timeout = 20000
                };

                var mail = new MailMessage { From = new MailAddress(from) };

                // Each string goes to MailAddressCollection.Add, which also accepts several
                // comma-separated addresses in one string.
                foreach (var d in recipients) { mail.To.Add(d); }

                mail.Body = messagebody;
                mail.BodyEncoding = System.Text.Encoding.UTF8;
                mail.Subject = title;

                if (wait)
                {
                    client.Send(mail);
                }
                else
                {
                    // SendAsync returns before delivery, and its errors are reported through the
                    // SendCompleted event rather than thrown here, so true from this branch only
                    // means the send was started.
                    client.SendAsync(mail, null);

                }

                return true;
            }
            catch (Exception ex)
            {
                string trace = ex.ToString();

                return false;
            }
        }
    }
}

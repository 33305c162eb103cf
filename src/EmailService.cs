using System;
using System.Windows;
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;


using MailKit.Net.Smtp;

using MimeKit;


using System.Threading.Tasks;
using DevExpress.Data.Filtering;
using Syncfusion.Windows.Shared;
using System.Windows.Media.Animation;


namespace Galvalia
{
    public class EmailService
    {
        /// <summary>
        /// Sends one plain-text message over SMTP with STARTTLS and login. Any failure is written
        /// to the console and not rethrown, so the returned task completes normally whether or not
        /// the mail went out.
        /// </summary>
        public static async Task SendEmailAsync(string fromEmail, string toEmail, string subject, string body, string smtpServer, int port, string username, string password)
        {
            try
            {
                // Créer un message
                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(fromEmail));
                // Recipients are separated by ";". Empty entries are skipped and nothing is
                // trimmed. If any entry fails to parse as an address, the
                // whole send is abandoned in the catch below.
                string[] stringSeparators = new string[] { ";" };
                foreach (string email in toEmail.Split(stringSeparators,StringSplitOptions.RemoveEmptyEntries))
                {
                    message.To.Add(MailboxAddress.Parse(email));
                }
                
                message.Subject = subject;

                var builder = new BodyBuilder
                {
                    TextBody = body // Texte brut du message
                };

                message.Body = builder.ToMessageBody();

                // Configurer le client SMTP
                using var client = new SmtpClient();
                // The connection always uses StartTls, whatever port is given.
                await client.ConnectAsync(smtpServer, port, MailKit.Security.SecureSocketOptions.StartTls);
                await client.AuthenticateAsync(username, password);

                // Envoyer le message
                await client.SendAsync(message);
                // Passing true sends QUIT so the server ends the session cleanly before the client
                // is disposed.
                await client.DisconnectAsync(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erreur : " + ex.Message);
            }
        }
    }
}

/*
 * Sends plain-text mail over SMTP in two ways. SendEmail queues a high-priority message
 * asynchronously and reports the outcome through the static Completed event. TestSendEmail sends a
 * fixed test message on a BackgroundWorker, pumps the Windows Forms message loop until the worker
 * finishes, and returns whether delivery succeeded. Both paths authenticate with the given
 * credentials and try to replace the client's private localHostName value with the first address
 * resolved for it, ignoring any failure. The worker hands its result back by writing into the
 * argument array it was started with, under the shared _obj lock, and retries once with a possibly
 * altered sender if the first send throws.
 */
using System;
using System.Net.Mail;
using System.ComponentModel;
using System.Reflection;
using System.Net;
using System.Threading;

namespace Common.Network
{
    public class MailSender
    {
        /// <summary>
        /// Outcome of the latest bw_DoWork run. It is static and shared by every test, so the
        /// worker copies it into its own argument array before releasing _obj.
        /// </summary>
        private static bool _sendSucceeded = false;
        private static object _obj = new object();
        private static event SendCompletedEventHandler _completed;
        /// <summary>
        /// Completed forwards to the private _completed delegate, which client_SendCompleted
        /// invokes for every asynchronous send started by any caller.
        /// </summary>
        public static event SendCompletedEventHandler Completed { add { _completed += value; } remove { _completed -= value; } }

        /// <summary>
        /// Convenience overload with no CC or BCC recipients.
        /// </summary>
        public static void SendEmail(string[] to, string from, string subject, string body, string smtpAddress, int port, string username, string password)
        {
            SendEmail(to, null, null, from, subject, body, smtpAddress, port, username, password);
        }

        public static void SendEmail(string[] to, string[] cc, string[] bcc, string from, string subject, string body, string smtpAddress, int port, string username, string password)
        {
            MailMessage message = new MailMessage();
            // Null recipient arrays are skipped. An address that MailAddressCollection.Add rejects
            // makes it throw out of this method before anything is sent.
            if (Utility.IsNotNull(to))
            {
                foreach (string t in to)
                {
                    message.To.Add(t);
                }
            }
            if (Utility.IsNotNull(cc))
            {
                foreach (string c in cc)
                {
                    message.CC.Add(c);
                }
            }
            if (Utility.IsNotNull(bcc))
            {
                foreach (string b in bcc)
                {
                    message.Bcc.Add(b);
                }
            }
            message.From = new MailAddress(from);
            message.Subject = subject;
            message.Body = body;
            message.IsBodyHtml = false;
            message.Priority = MailPriority.High;

            SmtpClient sender = new SmtpClient(smtpAddress, port);
            // The handler is attached before sending so that the client and message can be
            // disposed once the send completes.
            sender.SendCompleted += new SendCompletedEventHandler(client_SendCompleted);
            sender.Credentials = new NetworkCredential(username, password);
            try
            {
                // Reads SmtpClient's private localHostName field by reflection and replaces its
                // value with the text of the first address DNS returns for that name. If the field
                // is missing or the lookup fails, the catch leaves the client unchanged.
                Type t = typeof(SmtpClient);
                FieldInfo fi = t.GetField("localHostName", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField);
                string clienthostname = fi.GetValue(sender).ToString();
                clienthostname = Dns.GetHostAddresses(clienthostname)[0].ToString();
                fi.SetValue(sender, clienthostname);
            }
            catch { }
            // Returns at once; the message is passed as the user state, so Completed handlers get
            // it in e.UserState. Client and message are disposed after the handlers have run.
            sender.SendAsync(message, message);
        }

        /// <summary>
        /// Raises Completed before disposing, so handlers can still read the message from
        /// e.UserState. Copying the delegate into h keeps the null check and the call on the same
        /// value.
        /// </summary>
        private static void client_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            SendCompletedEventHandler h = _completed;
            if (h != null)
            {
                h(sender, e);
            }
            ((SmtpClient)sender).Dispose();
            ((MailMessage)e.UserState).Dispose();
        }

        /// <summary>
        /// Blocking check of SMTP settings. The to argument is a semicolon-separated list; empty
        /// entries and addresses that Add rejects are skipped silently. For example, two addresses
        /// joined by ";;" give two recipients.
        /// </summary>
        public static bool TestSendEmail(string to, string from, string smtpAddress, int port, string username, string password)
        {
            try
            {
                MailMessage message = new MailMessage();
                foreach (string t in to.Split(';'))
                {
                    if (t.Length > 0)
                    {
                        try
                        {
                            message.To.Add(t);
                        }
                        catch { }
                    }
                }
                message.From = new MailAddress(from);
                message.Subject = "test";
                message.Body = "test mail";
                message.IsBodyHtml = false;

                SmtpClient sender = new SmtpClient(smtpAddress, port);
                sender.Credentials = new NetworkCredential(username, password);
                sender.DeliveryMethod = SmtpDeliveryMethod.Network;
                try
                {
                    Type t = typeof(SmtpClient);
                    FieldInfo fi = t.GetField("localHostName", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField);
                    string clienthostname = fi.GetValue(sender).ToString();
                    clienthostname = Dns.GetHostAddresses(clienthostname)[0].ToString();
                    fi.SetValue(sender, clienthostname);
                }
                catch { }

                // The send runs on a worker while this thread sleeps in 10 ms steps and calls
                // Application.DoEvents, so a calling UI thread keeps processing messages until the
                // worker is no longer busy.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                // The third slot starts as false and receives the result from bw_DoWork.
                object[] args = new object[] { sender, message, false };
                bw.RunWorkerAsync(args);

                while (bw.IsBusy)
                {
                    Thread.Sleep(10);
                    System.Windows.Forms.Application.DoEvents();
                }

                if (message != null)
                {
                    message.Dispose();
                }
                sender.Dispose();

                // The worker copies its result into this call's arguments while holding the same
                // lock, so the value read is this attempt's own.
                lock (_obj)
                {
                    return (bool)args[2];
                }
            }
            catch (Exception e)
            {
                // Any exception while building the message or waiting, such as an invalid from
                // address, is logged and reported as failure.
                Utility.WriteLog("Exception in MailSender.TestSendEmail: " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Holds _obj for the whole attempt, including the retry, so concurrent tests send one at a
        /// time.
        /// </summary>
        private static void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (_obj)
            {
                try
                {
                    object[] o = e.Argument as object[];
                    SmtpClient s = o[0] as SmtpClient;
                    MailMessage m = o[1] as MailMessage;
                    s.Send(m);
                    _sendSucceeded = true;
                }
                catch (Exception e1)
                {
                    try
                    {
                        object[] o = e.Argument as object[];
                        SmtpClient s = o[0] as SmtpClient;
                        MailMessage m = o[1] as MailMessage;
                        // After a first failure, the sender is replaced by a fixed address before
                        // the single retry, but only if the sender is also a recipient and the
                        // server host name does not contain the sender's domain. Otherwise the
                        // same message is simply sent again.
                        if (m.To.Contains(m.From) && !s.Host.Contains(m.From.Host))
                        {
                            m.From = new MailAddress("test@test.com");
                        }
                        s.Send(m);
                        _sendSucceeded = true;
                    }
                    catch (Exception e2)
                    {
                        // Both exceptions are logged together and the test counts as failed.
                        Utility.WriteLog("Exception in MailSender.DoWork: " + e1.ToString() + "; " + e2.ToString());
                        _sendSucceeded = false;
                    }
                }
                ((object[])e.Argument)[2] = _sendSucceeded;
            }
        }
    }
}

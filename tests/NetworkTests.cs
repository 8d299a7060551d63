/*
 * Runs the clients in Common.Network against local test servers given as xUnit class fixtures.
 * Each server exposes a port and credentials, and the FTP and SMTP servers also expose a folder
 * the tests read directly. FtpConnection, MailSender and MailReceiver are used through static
 * members. For FTP, each test calls Init first to set the server and folder the later calls use.
 * Server.FreePort() is used where a connection is expected to fail. TelnetClient is an instance
 * with Connect, Send, Receive and Close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Common.Network;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit creates one FtpServer for all tests in this class and passes it to each test's
    /// constructor.
    /// </summary>
    public class FtpTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer _server;

        public FtpTests(FtpServer server)
        {
            _server = server;
        }

        [Theory]
        [InlineData("ftp://{0}/sub", "inner.txt")]
        [InlineData("{0}", "file.txt")]
        [InlineData("{0}/sub", "inner.txt")]
        public void InitReachesTheServerAndTheFolderGiven(string uri, string expected)
        {
            FtpConnection.Init(string.Format(uri, Server.Host), _server.Port, FtpServer.User, FtpServer.Password);
            Assert.Contains(expected, FtpConnection.ListFolder(null).Select(f => f.Name));
        }

        [Fact]
        public void ListsAndFindsFoldersAndFiles()
        {
            FtpConnection.Init(Server.Host, _server.Port, FtpServer.User, FtpServer.Password);
            FtpConnection.FileFolderInfo[] list = FtpConnection.ListFolder("/");
            Assert.Contains(list, f => f.Name == "name with space.txt" && !f.IsFolder);
            Assert.Contains(list, f => f.Name == "sub" && f.IsFolder);
            // The root holds the folder sub, while sub itself holds no folder, so the second check
            // is false.
            Assert.True(FtpConnection.IsContainsFolder("/"));
            Assert.False(FtpConnection.IsContainsFolder("sub"));
            Assert.True(FtpConnection.IsFileExists("sub/inner.txt"));
            // Names containing spaces are found as well.
            Assert.True(FtpConnection.IsFileExists("name with space.txt"));
            Assert.False(FtpConnection.IsFileExists("sub/missing.txt"));
        }

        [Fact]
        public void UploadsDownloadsAndReads()
        {
            FtpConnection.Init(Server.Host, _server.Port, FtpServer.User, FtpServer.Password);
            string local = Path.Combine(CommonTests.TempFolder(), "up.txt");
            File.WriteAllText(local, "uploaded content");
            // The remote path comes first and the local file second; the result is checked in the
            // server's folder on disk.
            FtpConnection.Upload("sub/up.txt", local);
            Assert.Equal("uploaded content", File.ReadAllText(Path.Combine(_server.Folder, "sub", "up.txt")));

            FtpConnection.Download("sub/up.txt", local + ".active");
            // The true argument, used for the ".passive" copy, makes the second download differ
            // from the first; both must give the same content.
            FtpConnection.Download("sub/up.txt", local + ".passive", true);
            Assert.Equal("uploaded content", File.ReadAllText(local + ".active"));
            Assert.Equal("uploaded content", File.ReadAllText(local + ".passive"));
            Assert.Equal("hello ftp", FtpConnection.ReadFile("file.txt"));
            // A missing remote file reads as null instead of throwing.
            Assert.Null(FtpConnection.ReadFile("missing.txt"));

            Assert.True(FtpConnection.TestUpload("test.bin"));
            // TestUpload leaves behind a 256-byte file at the path it was given; into a folder
            // that does not exist it returns false.
            Assert.Equal(256, new FileInfo(Path.Combine(_server.Folder, "test.bin")).Length);
            Assert.False(FtpConnection.TestUpload("no-such-folder/test.bin"));
            // The returned text contains the root path in double quotes, as an FTP PWD reply does.
            Assert.Contains("\"/\"", FtpConnection.GetRootDirectory());
        }
    }

    public class MailTests : IClassFixture<SmtpServer>, IClassFixture<Pop3Server>
    {
        private readonly SmtpServer _smtp;
        private readonly Pop3Server _pop3;

        public MailTests(SmtpServer smtp, Pop3Server pop3)
        {
            _smtp = smtp;
            _pop3 = pop3;
            // xUnit creates a new test class instance for each test, so the mailbox is reset
            // before every test, including after the delete test.
            _pop3.ResetMailbox();
        }

        [Fact]
        public void SendEmailReachesTheServerAndCompletes()
        {
            int completed = 0;
            AsyncCompletedEventArgs result = null;
            SendCompletedEventHandler handler = (sender, e) => { result = e; completed++; };
            // Completed is static, so the handler is removed in finally to keep it from counting
            // in later tests.
            MailSender.Completed += handler;
            try
            {
                MailSender.SendEmail(new[] { "to@example.org" }, new[] { "cc@example.org" }, new[] { "bcc@example.org" }, "from@example.org",
                    "Report subject", "Report body", Server.Host, _smtp.Port, "user", "password");
                CommonTests.WaitFor(() => completed > 0);
            }
            finally
            {
                MailSender.Completed -= handler;
            }
            Assert.Equal(1, completed);
            Assert.Null(result.Error);
            // Single() requires exactly one mail in the server's folder.
            string mail = File.ReadAllText(Directory.GetFiles(_smtp.Folder, "*.eml").Single());
            // The server's X-RcptTo line lists the envelope recipients: To, Cc and Bcc in that
            // order.
            Assert.Contains("X-RcptTo: to@example.org,cc@example.org,bcc@example.org", mail);
            Assert.Contains("Subject: Report subject", mail);
            Assert.Contains("Report body", mail);
            // Everything after the first line, the X-RcptTo line, must lack the Bcc address, so
            // Bcc is not sent as a header.
            Assert.DoesNotContain("bcc@example.org", mail.Substring(mail.IndexOf('\n')));

            Assert.True(MailSender.TestSendEmail("to@example.org", "from@example.org", Server.Host, _smtp.Port, "user", "password"));
            Assert.False(MailSender.TestSendEmail("to@example.org", "from@example.org", Server.Host, Server.FreePort(), "user", "password"));
        }

        [Fact]
        public void ReceiverLogsInListsAndReadsSubjects()
        {
            Assert.True(MailReceiver.TestRecieveEmail(Server.Host, _pop3.Port, Pop3Server.User, Pop3Server.Password));
            Assert.False(MailReceiver.TestRecieveEmail(Server.Host, _pop3.Port, Pop3Server.User, "wrong"));
            // A wrong password and a port with no server both give false rather than an exception.
            Assert.False(MailReceiver.TestRecieveEmail(Server.Host, Server.FreePort(), Pop3Server.User, Pop3Server.Password));

            string[] uids = MailReceiver.GetAllMailUID(Server.Host, _pop3.Port, Pop3Server.User, Pop3Server.Password);
            // Each UID line starts with the message number, followed by a space and the UID.
            Assert.Equal(new[] { "1", "2", "3" }, uids.Select(u => u.Split(' ')[0]));
            // Numbers and strings select the same mails. Mails 2 and 3 come back as null and as an
            // empty string, two distinct results.
            Assert.Equal(new[] { "First subject", null, "" }, MailReceiver.GetMailSubject(Server.Host, _pop3.Port, Pop3Server.User, Pop3Server.Password, new[] { 1, 2, 3 }));
            Assert.Equal(new[] { null, "" }, MailReceiver.GetMailSubject(Server.Host, _pop3.Port, Pop3Server.User, Pop3Server.Password, new[] { "2", "3" }));
        }

        [Fact]
        public void DeleteMailRemovesTheGivenMailsOnly()
        {
            string[] before = MailReceiver.GetAllMailUID(Server.Host, _pop3.Port, Pop3Server.User, Pop3Server.Password);
            Assert.False(MailReceiver.DeleteMail(Server.Host, _pop3.Port, Pop3Server.User, "wrong", new[] { 1 }));
            // A failed login returns false and leaves the mailbox unchanged.
            Assert.Equal(before, MailReceiver.GetAllMailUID(Server.Host, _pop3.Port, Pop3Server.User, Pop3Server.Password));

            Assert.True(MailReceiver.DeleteMail(Server.Host, _pop3.Port, Pop3Server.User, Pop3Server.Password, new[] { 1, 3 }));
            string[] after = MailReceiver.GetAllMailUID(Server.Host, _pop3.Port, Pop3Server.User, Pop3Server.Password);
            // Message numbers are reassigned after a delete, so the UIDs, the second field, are
            // compared: only the UID of the former second mail remains.
            Assert.Equal(new[] { before[1].Split(' ')[1] }, after.Select(u => u.Split(' ')[1]));
        }
    }

    public class TelnetTests : IClassFixture<TelnetServer>
    {
        private readonly TelnetServer _server;

        public TelnetTests(TelnetServer server)
        {
            _server = server;
        }

        [Fact]
        public void LogsInRunsACommandAndCloses()
        {
            using (TelnetClient client = new TelnetClient())
            {
                Assert.True(client.Connect(Server.Host, _server.Port, TelnetServer.User, TelnetServer.Password));
                Assert.True(client.Send("echo hello\n"));
                // Receive reads until the "$" prompt.
                string reply = client.Receive("$");
                Assert.Contains("hello", reply);
                // No byte from 0xFB up appears, so Telnet negotiation bytes (WILL, WONT, DO, DONT,
                // IAC) have been removed from the text.
                Assert.DoesNotContain(reply, c => c >= '\u00FB');
                // A character of two bytes, then more text a second later: all of it is received.
                Assert.True(client.Send("printf 'h\\303\\251llo\\n'; sleep 1; echo $((6 * 7))\n"));
                // The 42 is computed by the shell after the one-second sleep, so Receive must keep
                // reading past that pause.
                Assert.Contains("42", client.Receive("$"));
                client.Close();
                Assert.False(client.IsConnected);
            }
            using (TelnetClient client = new TelnetClient())
            {
                // Connect returns false on a wrong password rather than throwing.
                Assert.False(client.Connect(Server.Host, _server.Port, TelnetServer.User, "wrong"));
            }
        }
    }
}

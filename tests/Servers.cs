/*
 * Runs test servers as child processes on the loopback host. Each instance gets a port from
 * FreePort and its own temp folder, and both are fixed when the object is built. Each derived
 * constructor first prepares its folder: seed files, a config template filled with that folder and
 * port, and accounts. It then calls Start, which launches the long-running process and blocks
 * until a TCP connect to the port succeeds. Run is for short helper commands that must finish
 * before the server starts, and Dispose kills the process that Start launched.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A real server from Debian's packages, started on a free loopback port for one test class and
    /// ended with it. The addresses the tests use come from here.
    /// </summary>
    public abstract class Server : IDisposable
    {
        public const string Host = "127.0.0.1";
        /// <summary>
        /// Field initialisers run before any derived constructor body, so Port and Folder are
        /// already set when the derived classes build their command lines.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly string Folder = CommonTests.TempFolder();
        private Process _process;

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port. Reading it back and stopping
        /// the listener frees the port again, so the server process can bind it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Reads a template from the servers folder beside the test assembly and replaces every DIR
        /// with the folder and every PORT with the port. With port 2121, for example, each PORT in
        /// the text becomes 2121.
        /// </summary>
        protected static string Config(string name, string folder, int port)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "servers", name);
            return File.ReadAllText(path).Replace("DIR", folder).Replace("PORT", port.ToString());
        }

        /// <summary>
        /// Standard input is always redirected. The given input, or an empty string when it is
        /// null, is written and the stream is closed, so the command sees end of input instead of
        /// waiting. The method returns only after the command exits, whatever its exit code.
        /// </summary>
        protected static void Run(string file, string arguments, string input = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true };
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(input ?? string.Empty);
                process.StandardInput.Close();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Polls every 100 ms for up to 20 seconds by opening a TCP connection, and the first
        /// successful connect returns. Only connection failures (SocketException) are retried. If
        /// time runs out, the exception names the program and port, and _process stays set, so
        /// Dispose still kills it.
        /// </summary>
        protected void Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true };
            _process = Process.Start(info);
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 20000)
            {
                try
                {
                    // The client is opened and closed only as a readiness probe, and no data is
                    // sent.
                    using (TcpClient client = new TcpClient(Host, Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception(file + " did not start listening on port " + Port);
        }

        /// <summary>
        /// Kill on a process that has already exited throws InvalidOperationException, which is
        /// swallowed so disposal still completes. The wait for exit is capped at five seconds.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _process.Kill();
                _process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    public class FtpServer : Server
    {
        public const string User = "ftpuser";
        public const string Password = "ftp-secret";

        /// <summary>
        /// The seed tree includes a file name containing a space and a file inside a subfolder.
        /// This gives the tests a nested path and a name that needs quoting. The server is started
        /// with the account and with the instance's folder passed after -d.
        /// </summary>
        public FtpServer()
        {
            File.WriteAllText(Path.Combine(Folder, "file.txt"), "hello ftp");
            File.WriteAllText(Path.Combine(Folder, "name with space.txt"), "spaced");
            Directory.CreateDirectory(Path.Combine(Folder, "sub"));
            File.WriteAllText(Path.Combine(Folder, "sub", "inner.txt"), "inner");
            Start("/usr/bin/python3", "-m pyftpdlib -i " + Host + " -p " + Port + " -u " + User + " -P " + Password + " -d " + Folder + " -w");
        }
    }

    public class SmtpServer : Server
    {
        public SmtpServer()
        {
            // The script path and arguments are joined with plain spaces and no quoting, so
            // neither the assembly location nor Folder may contain a space.
            Start("/usr/bin/python3", Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "servers", "smtpd.py") + " " + Port + " " + Folder);
        }
    }

    public class Pop3Server : Server
    {
        public const string User = "popuser";
        public const string Password = "pop-secret";
        /// <summary>
        /// The Subject header of each mail: the second has none and the third an empty one.
        /// </summary>
        public static readonly string[] SubjectHeaders = { "Subject: First subject\r\n", "", "Subject:\r\n" };

        public Pop3Server()
        {
            // The config is written into the instance folder, and Start passes that copy to
            // dovecot. The passwd file holds one user:password line ending in a newline.
            File.WriteAllText(Path.Combine(Folder, "dovecot.conf"), Config("dovecot.conf", Folder, Port));
            File.WriteAllText(Path.Combine(Folder, "passwd"), User + ":" + Password + "\n");
            Start("/usr/sbin/dovecot", "-F -c " + Path.Combine(Folder, "dovecot.conf"));
        }

        /// <summary>
        /// Gives the user a new maildir holding the three mails.
        /// </summary>
        public void ResetMailbox()
        {
            // Deleting any earlier home first means each call starts with exactly the three mails,
            // whatever a previous test deleted or changed. The new, tmp and cur folders form the
            // maildir layout, and the mails go straight into cur.
            string home = Path.Combine(Folder, "home", User);
            if (Directory.Exists(home))
            {
                Directory.Delete(home, true);
            }
            string maildir = Path.Combine(home, "Maildir");
            Directory.CreateDirectory(Path.Combine(maildir, "new"));
            Directory.CreateDirectory(Path.Combine(maildir, "tmp"));
            Directory.CreateDirectory(Path.Combine(maildir, "cur"));
            for (int i = 0; i < SubjectHeaders.Length; i++)
            {
                // Mail i gets SubjectHeaders[i] after the To line, then the blank line that ends
                // the headers, then the body "Body i". For i = 1 the empty entry leaves no Subject
                // line at all.
                File.WriteAllText(Path.Combine(maildir, "cur", "170000000" + i + ".M" + i + "P1.tests:2,"),
                    "From: sender@example.org\r\nTo: popuser@example.org\r\n" + SubjectHeaders[i] + "\r\nBody " + i + "\r\n");
            }
            // Ownership of the whole home tree is changed to a fixed numeric user and group after
            // the files are written. Run waits for chown to finish.
            Run("chown", "-R 65534:65534 " + Path.Combine(Folder, "home"));
        }
    }

    public class TelnetServer : Server
    {
        public const string User = "telnettest";
        public const string Password = "Tel-Net-1";

        public TelnetServer()
        {
            // Creates the account and sets its password by piping user:password to chpasswd on
            // standard input. Both steps finish before xinetd starts, so logins work as soon as
            // Start returns.
            Run("useradd", "-m -s /bin/sh " + User);
            Run("chpasswd", string.Empty, User + ":" + Password + "\n");
            // The script prints a banner line ending in CR LF and then replaces itself with
            // /bin/login -p. chmod makes it executable before xinetd is started.
            File.WriteAllText(Path.Combine(Folder, "login.sh"), "#!/bin/sh\nprintf 'Test host #1\\r\\n'\nexec /bin/login -p\n");
            Run("chmod", "+x " + Path.Combine(Folder, "login.sh"));
            File.WriteAllText(Path.Combine(Folder, "xinetd.conf"), Config("xinetd.conf", Folder, Port));
            Start("/usr/sbin/xinetd", "-dontfork -pidfile " + Path.Combine(Folder, "xinetd.pid") + " -f " + Path.Combine(Folder, "xinetd.conf"));
        }
    }
}

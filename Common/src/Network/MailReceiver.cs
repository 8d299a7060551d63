/*
 * Minimal POP3 client over raw TcpClient sockets that checks a login, lists unique IDs, fetches
 * subjects with TOP and deletes messages. Each public call opens its own connection and sets a
 * 10-second read timeout. It then discards the greeting, sends USER and PASS, and gives up at the
 * first reply not starting with "+OK" before issuing its own commands. Reader, stream and client
 * are closed in finally. The login check runs on a BackgroundWorker while the calling thread keeps
 * pumping window messages, and it reads the result back from an argument array the worker fills
 * in. The int-array overloads convert the numbers to strings and delegate, and every exception
 * becomes null or false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;

namespace Common.Network
{
    /// <summary>
    /// 电子邮件接收器。
    /// </summary>
    public class MailReceiver
    {
        #region 字段

        /// <summary>
        /// Appended to every command. Commands are encoded as ASCII, so any non-ASCII character in
        /// a user name, password or id is replaced before sending.
        /// </summary>
        private static string CRLF = "\r\n";
        /// <summary>
        /// POP3 status prefixes; only the start of each reply line is compared against them.
        /// </summary>
        private static string OK = "+OK";
        private static string ERR = "-ERR";

        /// <summary>
        /// Set by the worker on every path and copied into the argument array in its finally. It is
        /// static, so every test run shares it.
        /// </summary>
        private static bool _receiveSucceeded = false;
        /// <summary>
        /// Held by the worker for its whole run and by the caller while reading the result.
        /// </summary>
        private static object _obj = new object();

        #endregion

        #region 方法

        /// <summary>
        /// 检测POP3服务器。
        /// </summary>
        /// <param name="pop3Address">POP3服务器地址。</param>
        /// <param name="port">端口号。</param>
        /// <param name="username">用户名。</param>
        /// <param name="password">密码。</param>
        /// <returns>如果验证成功则返回 <c>true</c> ，否则返回 <c>false</c></returns>
        public static bool TestRecieveEmail(string pop3Address, int port, string username, string password)
        {
            BackgroundWorker bw;
            try
            {
                bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                // Slot 4 is the result slot, preset to false; the worker overwrites it in its
                // finally.
                object[] args = new object[] { pop3Address, port, username, password, false };
                bw.RunWorkerAsync(args);

                // Polls every 10 ms until the worker is no longer busy. DoEvents keeps the calling
                // thread's message loop running, so a UI thread stays responsive while this call
                // blocks.
                while (bw.IsBusy)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                // Taking the lock waits for any worker still inside bw_DoWork to release _obj
                // before slot 4 is read.
                lock (_obj)
                {
                    return (bool)args[4]; // 本次检测的结果
                }//lock

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Expects e.Argument to be the five-element array built by TestRecieveEmail: address,
        /// port, user name, password and the result slot. Success means both USER and PASS drew
        /// "+OK" replies.
        /// </summary>
        private static void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (_obj)
            {
                TcpClient c = null;
                NetworkStream ns = null;
                System.IO.StreamReader sr = null;
                try
                {
                    // Arguments are unpacked by position; a wrong type or a short array throws and
                    // is reported as a failed check.
                    string popAddress = (string)((object[])e.Argument)[0];
                    int popPort = (int)((object[])e.Argument)[1];
                    string username = (string)((object[])e.Argument)[2];
                    string password = (string)((object[])e.Argument)[3];
                    c = new TcpClient(popAddress, popPort);
                    ns = c.GetStream();
                    // Each ReadLine fails after 10,000 ms without data, and that lands in the
                    // catch as a failure.
                    ns.ReadTimeout = 10000;
                    sr = new System.IO.StreamReader(c.GetStream());
                    // The greeting is read and dropped, so the next line read is the reply to
                    // USER.
                    sr.ReadLine(); // 服务器的问候行
                    Byte[] bytes;

                    bytes = Encoding.ASCII.GetBytes("USER " + username + CRLF);
                    ns.Write(bytes, 0, bytes.Length);
                    string str = sr.ReadLine();
                    // If the server closes the connection, ReadLine returns null and StartsWith
                    // throws, which is also reported as failure.
                    if (!str.StartsWith(OK))
                    {
                        _receiveSucceeded = false;
                        return;
                    }

                    bytes = Encoding.ASCII.GetBytes("PASS " + password + CRLF);
                    ns.Write(bytes, 0, bytes.Length);
                    str = sr.ReadLine();
                    if (!str.StartsWith(OK))
                    {
                        _receiveSucceeded = false;
                        return;
                    }

                    _receiveSucceeded = true;
                    return;
                }
                catch
                {
                    _receiveSucceeded = false;
                    return;
                }
                finally
                {
                    ((object[])e.Argument)[4] = _receiveSucceeded;
                    if (Utility.IsNotNull(sr))
                    {
                        sr.Close();
                    }
                    if (Utility.IsNotNull(ns))
                    {
                        ns.Close();
                    }
                    if (Utility.IsNotNull(c))
                    {
                        c.Close();
                    }
                }
            }//lock
        }

        /// <summary>
        /// 获取收件箱中所有邮件的UID。
        /// </summary>
        /// <param name="pop3Address">POP3服务器地址。</param>
        /// <param name="port">端口号。</param>
        /// <param name="username">用户名。</param>
        /// <param name="password">密码。</param>
        /// <returns>收件箱中所有邮件的UID。</returns>
        public static string[] GetAllMailUID(string pop3Address, int port, string username, string password)
        {
            // Returns null after any refused login step, an "-ERR" reply to UIDL, or any
            // exception.
            TcpClient c = null;
            NetworkStream ns = null;
            System.IO.StreamReader sr = null;

            try
            {
                List<string> list = new List<string>();

                c = new TcpClient(pop3Address, port);
                ns = c.GetStream();
                ns.ReadTimeout = 10000;
                sr = new System.IO.StreamReader(c.GetStream());
                sr.ReadLine(); // 服务器的问候行
                Byte[] bytes;

                bytes = Encoding.ASCII.GetBytes("USER " + username + CRLF);
                ns.Write(bytes, 0, bytes.Length);
                if (!sr.ReadLine().StartsWith(OK))
                {
                    return null;
                }

                bytes = Encoding.ASCII.GetBytes("PASS " + password + CRLF);
                ns.Write(bytes, 0, bytes.Length);
                if (!sr.ReadLine().StartsWith(OK))
                {
                    return null;
                }

                // UIDL without an argument asks for the whole mailbox as a multi-line reply: a
                // "+OK" status line, one line per message, then a line holding only ".".
                bytes = Encoding.ASCII.GetBytes("UIDL" + CRLF);
                ns.Write(bytes, 0, bytes.Length);
                string str = sr.ReadLine();
                if (str.StartsWith(ERR))
                {
                    return null;
                }

                // Collects every line up to the "." terminator except those starting with "+OK".
                // Each entry is kept whole, with message number and UID together, e.g. "1 abc"
                // stays "1 abc". An "-ERR" line met inside the list is added and ends the loop. A
                // null line from a closed connection throws, and the method returns null.
                while (str != ".")
                {
                    if (!str.StartsWith(OK))
                    {
                        list.Add(str);
                        if (str.StartsWith(ERR))
                        {
                            break;
                        }
                    }

                    str = sr.ReadLine();
                }

                return list.ToArray();
            }
            catch
            {
                return null;
            }
            finally
            {
                if (Utility.IsNotNull(sr))
                {
                    sr.Close();
                }
                if (Utility.IsNotNull(ns))
                {
                    ns.Close();
                }
                if (Utility.IsNotNull(c))
                {
                    c.Close();
                }
            }

        }

        /// <summary>
        /// 通过 TOP 指令获取 Subject 域。
        /// </summary>
        /// <param name="pop3Address">POP3服务器地址。</param>
        /// <param name="port">端口号。</param>
        /// <param name="username">用户名。</param>
        /// <param name="password">密码。</param>
        /// <param name="ids">邮件编号数组。</param>
        /// <returns>邮件主题。</returns>
        public static string[] GetMailSubject(string pop3Address, int port, string username, string password, int[] ids)
        {
            // Converts message numbers to decimal strings, e.g. {3, 7} to {"3", "7"}, and
            // delegates to the string overload.
            if (Utility.IsNull(ids)) { return null; }
            string[] idStrings = new string[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                idStrings[i] = ids[i].ToString();
            }

            return GetMailSubject(pop3Address, port, username, password, idStrings);
        }

        /// <summary>
        /// 通过 TOP 指令获取 Subject 域。
        /// </summary>
        /// <param name="pop3Address">POP3服务器地址。</param>
        /// <param name="port">端口号。</param>
        /// <param name="username">用户名。</param>
        /// <param name="password">密码。</param>
        /// <param name="ids">邮件唯一标识符数组。</param>
        /// <returns>邮件主题。</returns>
        public static string[] GetMailSubject(string pop3Address, int port, string username, string password, string[] ids)
        {
            TcpClient c = null;
            NetworkStream ns = null;
            System.IO.StreamReader sr = null;
            try
            {
                if (Utility.IsNull(ids)) { return null; }
                List<string> list = new List<string>();

                c = new TcpClient(pop3Address, port);
                ns = c.GetStream();
                ns.ReadTimeout = 10000;
                sr = new System.IO.StreamReader(c.GetStream());
                sr.ReadLine(); // 服务器的问候行
                Byte[] bytes;

                bytes = Encoding.ASCII.GetBytes("USER " + username + CRLF);
                ns.Write(bytes, 0, bytes.Length);
                if (!sr.ReadLine().StartsWith(OK))
                {
                    return null;
                }

                bytes = Encoding.ASCII.GetBytes("PASS " + password + CRLF);
                ns.Write(bytes, 0, bytes.Length);
                if (!sr.ReadLine().StartsWith(OK))
                {
                    return null;
                }

                // Sends one TOP per id on the same session, appending exactly one entry each, so
                // the result is index-aligned with ids.
                foreach (string id in ids)
                {
                    // "TOP id 0" asks for the headers with zero body lines, followed by a "."
                    // line.
                    bytes = Encoding.ASCII.GetBytes("TOP " + id + " 0" + CRLF);
                    ns.Write(bytes, 0, bytes.Length);
                    string str = sr.ReadLine();
                    if (str.StartsWith(ERR))
                    {
                        // A refused id gets a null entry. No multi-line block follows an "-ERR"
                        // reply, so the loop goes straight to the next id.
                        list.Add(null);
                        continue;
                    }

                    // 读完整个回复（直到"."行），没有 Subject 域时为 null
                    string subject = null;
                    // The whole reply is drained to the "." line so that the next TOP reply starts
                    // on a fresh line.
                    while ((str = sr.ReadLine()) != ".")
                    {
                        if (str.StartsWith(ERR))
                        {
                            break;
                        }
                        // Only the first header line starting with "subject", ignoring case, is
                        // used. Its value is everything after the first colon with one leading
                        // space removed, e.g. "Subject: Hello" gives "Hello". The text of that
                        // single line is returned as is.
                        if (subject == null && str.ToLower().StartsWith("subject"))
                        {
                            subject = str.Substring(str.IndexOf(":") + 1);
                            if (subject.StartsWith(" "))
                            {
                                subject = subject.Substring(1);
                            }
                        }
                    }
                    list.Add(subject);
                }//foreach

                return list.ToArray();

            }
            catch
            {
                return null;
            }
            finally
            {
                if (Utility.IsNotNull(sr))
                {
                    sr.Close();
                }
                if (Utility.IsNotNull(ns))
                {
                    ns.Close();
                }
                if (Utility.IsNotNull(c))
                {
                    c.Close();
                }
            }
        }

        /// <summary>
        /// 删除指定的邮件。
        /// </summary>
        /// <param name="pop3Address">POP3服务器地址。</param>
        /// <param name="port">端口号。</param>
        /// <param name="username">用户名。</param>
        /// <param name="password">密码。</param>
        /// <param name="ids">邮件编号数组。</param>
        /// <returns>
        /// 如果删除成功则返回 <b>true</b> ，否则返回 <b>false</b> 。
        /// </returns>
        public static bool DeleteMail(string pop3Address, int port, string username, string password, int[] ids)
        {
            // Null gives false; otherwise the numbers are converted to strings as in
            // GetMailSubject.
            if (Utility.IsNull(ids)) { return false; }
            string[] idStrings = new string[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                idStrings[i] = ids[i].ToString();
            }

            return DeleteMail(pop3Address, port, username, password, idStrings);
        }

        /// <summary>
        /// 删除指定的邮件。
        /// </summary>
        /// <param name="pop3Address">POP3服务器地址。</param>
        /// <param name="port">端口号。</param>
        /// <param name="username">用户名。</param>
        /// <param name="password">密码。</param>
        /// <param name="ids">邮件唯一标识符数组。</param>
        /// <returns>
        /// 如果删除成功则返回 <b>true</b> ，否则返回 <b>false</b> 。
        /// </returns>
        public static bool DeleteMail(string pop3Address, int port, string username, string password, string[] ids)
        {
            TcpClient c = null;
            NetworkStream ns = null;
            System.IO.StreamReader sr = null;
            try
            {
                if (Utility.IsNull(ids)) { return false; }
                // An empty list succeeds without opening a connection.
                if (ids.Length == 0) { return true; }

                c = new TcpClient(pop3Address, port);
                ns = c.GetStream();
                ns.ReadTimeout = 10000;
                sr = new System.IO.StreamReader(c.GetStream());
                sr.ReadLine(); // 服务器的问候行
                Byte[] bytes;

                bytes = Encoding.ASCII.GetBytes("USER " + username + CRLF);
                ns.Write(bytes, 0, bytes.Length);
                if (!sr.ReadLine().StartsWith(OK))
                {
                    return false;
                }

                bytes = Encoding.ASCII.GetBytes("PASS " + password + CRLF);
                ns.Write(bytes, 0, bytes.Length);
                if (!sr.ReadLine().StartsWith(OK))
                {
                    return false;
                }

                // Stops at the first refused DELE and returns false without sending QUIT. Under
                // POP3, deletions marked in a session are applied only after QUIT, so none of this
                // session's marks take effect.
                foreach (string s in ids)
                {
                    bytes = Encoding.ASCII.GetBytes("DELE " + s + CRLF);
                    ns.Write(bytes, 0, bytes.Length);
                    if (!sr.ReadLine().StartsWith(OK))
                    {
                        return false;
                    }
                }

                // QUIT commits the marked deletions, and its reply decides the result.
                bytes = Encoding.ASCII.GetBytes("QUIT" + CRLF);
                ns.Write(bytes, 0, bytes.Length);
                return sr.ReadLine().StartsWith(OK);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (Utility.IsNotNull(sr))
                {
                    sr.Close();
                }
                if (Utility.IsNotNull(ns))
                {
                    ns.Close();
                }
                if (Utility.IsNotNull(c))
                {
                    c.Close();
                }
            }
        }

        #endregion

    }//class MailReceiver
}

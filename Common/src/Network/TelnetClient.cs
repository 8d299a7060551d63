/*
 * Minimal Telnet client built on TcpClient. Connect opens the socket, waits for the greeting and,
 * when credentials are given, answers the login and password prompts until the reply ends like a
 * shell prompt. Send writes Latin-1 text with 0xFF bytes doubled. Receive reads byte by byte,
 * refuses every option negotiation, and collects text until an expected ending appears or the line
 * stays silent for five seconds. Every public I/O member takes the _objClient lock, so only one
 * caller at a time uses the stream, and WaitForData supplies the polling timeouts that pace the
 * exchange.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace Common.Network
{
    public class TelnetClient : IDisposable
    {
        /// <summary>
        /// Telnet command byte values used in negotiation; IAC marks the start of a command in the
        /// stream.
        /// </summary>
        private enum Verbs
        {
            WILL = 251,
            WONT = 252,
            DO = 253,
            DONT = 254,
            IAC = 255
        }

        private bool _isDisposed;
        private object _objClient = new object();
        private TcpClient _client;
        private StreamReader _reader;
        /// <summary>
        /// Both waits are in milliseconds. ShortWaitTime is the silence that ends a Receive, and
        /// LongWaitTime is the wait for each reply during login. Connect waits four times
        /// LongWaitTime, 60 s, for the first data.
        /// </summary>
        private readonly int ShortWaitTime = 5000;
        private readonly int LongWaitTime = 15000;
        private readonly string NewLine = "\n";

        public bool Connect(string host, string userName, string password)
        {
            return Connect(host, 23, userName, password);
        }

        /// <summary>
        /// Returns false rather than throwing for a null host, an already connected client, no data
        /// within 60 s, a failed send, or a reply that is neither a prompt nor a shell prompt.
        /// </summary>
        public bool Connect(string host, int port, string userName, string password)
        {
            lock (_objClient)
            {
                if (Utility.IsNull(host))
                {
                    return false;
                }
                if (Utility.IsNotNull(_client) && Utility.IsNotNull(_client.Client) && _client.Connected)
                {
                    return false;
                }
                try
                {
                    // Releases any earlier, disconnected client before creating a new one.
                    Close();
                    _client = new TcpClient();
                    _client.Connect(host, port);
                    if (!WaitForData(4 * LongWaitTime))
                    {
                        return false;
                    }
                    _reader = new StreamReader(_client.GetStream());
                    // With no credentials at all, the connection counts as ready as soon as data
                    // arrives, and nothing is read.
                    if (userName == null && password == null)
                    {
                        return true;
                    }
                    // Reads until the trimmed text ends with "login:" or 5 s pass without data. A
                    // reply already ending in a shell prompt means no login is needed.
                    string read = Receive("login:");
                    if (IsServerReady(read))
                    {
                        return true;
                    }
                    // A reply not ending in ':' is not a prompt; that counts as success only when
                    // Utility.IsNull reports the user name as null.
                    if (!read.TrimEnd().EndsWith(":"))
                    {
                        if (Utility.IsNull(userName))
                        {
                            return true;
                        }
                        return false;
                    }
                    // Lines end with NewLine, a single line feed.
                    if (!Send(userName + NewLine))
                    {
                        return false;
                    }
                    if (!WaitForData(LongWaitTime))
                    {
                        return false;
                    }
                    // Reads until '#' or a silence. A reply such as "Password:" ends with ':' and
                    // leads to sending the password below.
                    read = Receive("#");
                    if (IsServerReady(read))
                    {
                        return true;
                    }
                    if (!read.TrimEnd().EndsWith(":"))
                    {
                        if (Utility.IsNull(password))
                        {
                            return true;
                        }
                        return false;
                    }
                    if (!Send(password + NewLine))
                    {
                        return false;
                    }
                    if (!WaitForData(LongWaitTime))
                    {
                        return false;
                    }
                    read = Receive("#");
                    // After the password, success depends only on a shell prompt ending the reply.
                    return IsServerReady(read);
                }
                catch (Exception e)
                {
                    Close();
                    // A timed-out connection fails quietly; any other exception is logged before
                    // returning false.
                    if (typeof(SocketException).IsInstanceOfType(e))
                    {
                        // Only the timeout code is matched; any other socket error falls through
                        // to the log.
                        SocketException SE = (SocketException)e;
                        if (SE.ErrorCode == (int)SocketError.TimedOut)
                        {
                            return false;
                        }
                    }
                    Utility.WriteLog("Exception in Telnet.Connect: " + e.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Closes the reader, the socket and the client in that order and swallows any error. The
        /// fields keep their closed objects until the next Connect replaces them.
        /// </summary>
        public void Close()
        {
            lock (_objClient)
            {
                try
                {
                    if (Utility.IsNull(_client))
                    {
                        return;
                    }
                    if (Utility.IsNotNull(_reader))
                    {
                        _reader.Close();
                    }
                    if (Utility.IsNotNull(_client.Client))
                    {
                        _client.Client.Close();
                    }
                    _client.Close();
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the client is disconnected, was never created, or
        /// the write fails, because the catch covers all of these.
        /// </summary>
        public bool Send(string data)
        {
            lock (_objClient)
            {
                try
                {
                    if (!_client.Connected)
                    {
                        return false;
                    }
                    // Code page 28591 (ISO-8859-1) writes each char below 256 as one byte.
                    // Doubling "\xFF" first keeps a literal 255 from being read as IAC, so
                    // "a\xFFb" goes out as 61 FF FF 62.
                    byte[] buffer = Encoding.GetEncoding(28591).GetBytes(data.Replace("\xFF", "\xFF\xFF"));
                    _client.GetStream().Write(buffer, 0, buffer.Length);
                }
                catch
                {
                    return false;
                }
                return true;
            }
        }

        public string Receive()
        {
            return Receive(null);
        }

        /// <summary>
        /// expectedEnd may hold alternatives separated by '|'; for example, "login:|Password:"
        /// stops at either one. A null expectedEnd reads until 5 s of silence. The returned text
        /// maps each byte to the char with the same code.
        /// </summary>
        public string Receive(string expectedEnd)
        {
            lock (_objClient)
            {
                const int escByte = (int)Verbs.IAC;
                int tmp;
                int verb;
                int option;
                StringBuilder sb = new StringBuilder();
                List<string> endList = new List<string>();
                if (!_client.Connected)
                {
                    return String.Empty;
                }
                if (Utility.IsNotNull(expectedEnd))
                {
                    if (expectedEnd.Contains("|"))
                    {
                        endList.AddRange(expectedEnd.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    else
                    {
                        endList.Add(expectedEnd);
                    }
                }
                // Each pass handles one plain byte plus any run already buffered, or one command,
                // and then waits up to 5 s for more. A read error at the start of a pass ends the
                // loop.
                do
                {
                    try
                    {
                        tmp = _client.GetStream().ReadByte();
                    }
                    catch
                    {
                        //  maybe is because the telnet connection have been closed
                        break;
                    }
                    switch (tmp)
                    {
                        // End of stream only ends this pass; the loop then stops once WaitForData
                        // finds no data.
                        case -1:
                            break;
                        case escByte:
                            try
                            {
                                verb = _client.GetStream().ReadByte();
                            }
                            catch
                            {
                                break;
                            }
                            if (verb == -1)
                            {
                                break;
                            }
                            switch (verb)
                            {
                                // IAC IAC stands for a data byte 255 and is kept as text.
                                case escByte:
                                    sb.Append((char)verb);
                                    break;
                                case (int)Verbs.WILL:
                                case (int)Verbs.WONT:
                                case (int)Verbs.DO:
                                case (int)Verbs.DONT:
                                    try
                                    {
                                        option = _client.GetStream().ReadByte();
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                    if (option == -1)
                                    {
                                        break;
                                    }
                                    // Every option request is refused: DO is answered with WONT,
                                    // and WILL, WONT or DONT with DONT. For example, FF FD 01 gets
                                    // FF FC 01.
                                    try
                                    {
                                        _client.GetStream().WriteByte(escByte);
                                        _client.GetStream().WriteByte(verb == (int)Verbs.DO ? (byte)Verbs.WONT : (byte)Verbs.DONT);
                                        _client.GetStream().WriteByte((byte)option);
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                    break;
                                // Any other command byte after IAC is dropped with no reply.
                                default:
                                    break;
                            }
                            break;
                        default:
                            sb.Append((char)tmp);
                            // Takes the text already received in one pass, byte by byte from the
                            // same stream; a command byte goes to its own case.
                            while (_client.Available > 0)
                            {
                                try
                                {
                                    tmp = _client.GetStream().ReadByte();
                                }
                                catch
                                {
                                    break;
                                }
                                if (tmp == escByte)
                                {
                                    // An IAC inside the run jumps to the command case, which reads
                                    // the verb that follows it.
                                    goto case escByte;
                                }
                                sb.Append((char)tmp);
                            }
                            break;
                    }
                    // The whole buffer is trimmed and compared after every pass, so an ending is
                    // found even when it arrives split across passes.
                    if (endList.Count > 0)
                    {
                        bool match = false;
                        foreach (string end in endList)
                        {
                            if (sb.ToString().TrimEnd().EndsWith(end))
                            {
                                match = true;
                                break;
                            }
                        }
                        if (match)
                        {
                            break;
                        }
                    }
                }
                while (WaitForData(ShortWaitTime));

                return sb.ToString();
            }
        }

        /// <summary>
        /// Discards pending bytes with one socket read into a buffer twice the available count;
        /// bytes arriving later stay queued.
        /// </summary>
        public void ClearReceiveBuffer()
        {
            lock (_objClient)
            {
                if (DataAvailable)
                {
                    byte[] receiveBuffer = new byte[_client.Available * 2];
                    _client.Client.Receive(receiveBuffer);
                }
            }
        }

        /// <summary>
        /// Reads _client directly, so it needs a client created by Connect.
        /// </summary>
        public bool DataAvailable
        {
            get
            {
                lock (_objClient)
                {
                    if (!_client.Connected)
                    {
                        return false;
                    }
                    return _client.Available > 0;
                }
            }
        }

        /// <summary>
        /// Unlike DataAvailable, this checks for a missing client and socket first, so it can be
        /// read before Connect.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return Utility.IsNotNull(_client) && Utility.IsNotNull(_client.Client) && _client.Connected;
                
            }
        }

        public TcpClient Client
        {
            get
            {
                return _client;
            }
        }

        #region private

        /// <summary>
        /// Connect relies on this after each login exchange to decide that the shell is reached.
        /// </summary>
        private bool IsServerReady(string reply)
        {
            // True when the reply ends with '#', '$' or '>', as a shell prompt does.
            if (reply.Trim().EndsWith("#") || reply.Trim().EndsWith("$") || reply.Trim().EndsWith(">"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Polls Available every 10 ms until data is buffered or the time passes, then checks once
        /// more, so ShortWaitTime allows about 500 polls. Returns false at once for a disconnected
        /// client or on any error.
        /// </summary>
        private bool WaitForData(int millisecondsTimeout)
        {
            try
            {
                if (!_client.Connected)
                {
                    return false;
                }
                DateTime start = DateTime.Now;
                while ((DateTime.Now - start).TotalMilliseconds < millisecondsTimeout)
                {
                    if (_client.Available > 0)
                    {
                        return true;
                    }
                    Thread.Sleep(10);
                }
                return _client.Available > 0;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Close runs at most once across Dispose and the finalizer; the disposing flag is not
        /// consulted.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                Close();
            }
            _isDisposed = true;
        }

        ~TelnetClient()
        {
            Dispose(false);
        }

        #endregion
    }
}

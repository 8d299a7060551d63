/*
 * Static FTP client built on FtpWebRequest that lists folders, tests for files and subfolders,
 * reads files as text, and copies files to and from the server. Init stores the host with an
 * optional base folder, the port and the credentials in static fields, so every later call in the
 * process reads the same target. Each operation asks CreateRequest for a fresh binary,
 * non-keep-alive request rooted at that base folder, sets the FTP method, and closes its readers,
 * streams and responses in finally. ReadFile calls IsFileExists, which calls ListFolder, before it
 * downloads. Depending on the method, failures either come back as null or false or are rethrown
 * to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;

namespace Common.Network
{
    public static class FtpConnection
    {

        #region 数据结构

        /// <summary>
        /// Immutable entry produced by ListFolder: the name as parsed from one listing line, and
        /// whether that line described a folder.
        /// </summary>
        public struct FileFolderInfo
        {
            private string _name;
            private bool _isfolder;

            public FileFolderInfo(string name, bool isFolder)
            {
                _name = name;
                _isfolder = isFolder;
            }

            public string Name
            {
                get { return _name; }
            }

            public bool IsFolder
            {
                get { return _isfolder; }
            }
        }

        #endregion

        #region 字段

        /// <summary>
        /// Host plus optional base folder with any scheme already removed by Init. It stays null
        /// until Init runs, and CreateRequest then throws on its Contains call.
        /// </summary>
        private static string _uri;
        private static int _port;
        private static string _username;
        private static string _password;

        #endregion

        #region 方法

        /// <summary>
        /// 创建一个请求。
        /// </summary>
        /// <param name="uri">对象路径。</param>
        /// <param name="isFolder">如果为 <b>true</b> ，表示对象为文件夹，否则表示对象为文件。</param>
        private static FtpWebRequest CreateRequest(string uri, bool isFolder)
        {
            // Always active mode (UsePassive false); only the three-argument Download overload
            // passes a passive flag through.
            return CreateRequest(uri, isFolder, false);
        }

        /// <summary>
        /// 创建一个请求。
        /// </summary>
        /// <param name="uri">对象路径。</param>
        /// <param name="isFolder">如果为 <b>true</b> ，表示对象为文件夹，否则表示对象为文件。</param>
        /// <param name="passive">如果为 <b>true</b> ，将此请求设置为被动请求，否则设置为非被动请求。</param>
        private static FtpWebRequest CreateRequest(string uri, bool isFolder, bool passive)
        {
            // 端口号紧跟主机名，放在 Init 指定的文件夹之前。
            string url = (_uri.Contains("/") ? _uri.Insert(_uri.IndexOf('/'), ":" + _port) : _uri + ":" + _port) + "/" + uri;
            while (url.Contains("//"))
            {
                url = url.Replace("//", "/");
            }
            url = "ftp://" + url;
            if (isFolder && !url.EndsWith("/"))
            {
                url += "/";
            }

            // A malformed result makes the Uri constructor throw; callers with catch-all blocks
            // turn that into null or false.
            Uri requestUri = new Uri(url);

            FtpWebRequest req = (FtpWebRequest)FtpWebRequest.Create(requestUri);
            req.UseBinary = true;
            req.UsePassive = passive;
            // With KeepAlive false the control connection closes after each request, so every call
            // logs in anew with the credentials from Init.
            req.KeepAlive = false;
            req.Credentials = new NetworkCredential(_username, _password);
            return req;
        }

        /// <summary>
        /// 返回FTP站点的工作目录。
        /// </summary>
        /// <returns>(字符串)工作目录的完整路径。</returns>
        public static string GetRootDirectory()
        {
            FtpWebResponse response=null;
            // Any failure, including calling this before Init, yields null.
            try
            {
                // Targets the base folder given to Init; the server's status text is returned
                // unparsed.
                FtpWebRequest request = CreateRequest("/", true);
                request.Method = "PWD";
                response = (FtpWebResponse)request.GetResponse();
                // PWD 的应答在状态行中，响应流为空。
                return response.StatusDescription;
            }
            catch { return null; }
            finally
            {
                if (Utility.IsNotNull(response)) { response.Close(); }
            }
        }

        public static void Init(string uri, int port, string userName, string password)
        {
            /* uri 的正确形式如下：
             * 1)ftp://127.0.0.1/dvResourceFolder
             * 2)127.0.0.1
             * 3)127.0.0.1/dvResourceFolder  
             */
            if (uri.Contains(":\\\\"))
            {
                // The +3 skips the three characters of ":\\", mirroring the "://" branch below.
                _uri = uri.Substring(uri.IndexOf(":\\\\") + 3);
            }
            else if (uri.Contains("://"))
            {
                _uri = uri.Substring(uri.IndexOf("://") + 3);
            }
            else
            {
                _uri = uri;
            }
            _port = port;
            _username = userName;
            _password = password;
        }

        /// <summary>
        /// 列出指定文件夹下的文件名和文件夹名称。
        /// </summary>
        /// <param name="path">FTP路径。</param>
        /// <returns>文件和文件夹信息。</returns>
        public static FileFolderInfo[] ListFolder(string path)
        {
            WebResponse response = null;
            StreamReader reader = null;
            try
            {
                // A null path lists the base folder given to Init.
                if (Utility.IsNull(path))
                {
                    path = string.Empty;
                }

                FtpWebRequest req = CreateRequest(path, true);
                if (Utility.IsNull(req))
                {
                    throw new Exception();
                }
                req.Method = "LIST";
                response = req.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
                string str = reader.ReadLine();

                List<FileFolderInfo> list = new List<FileFolderInfo>();
                StringBuilder name = new StringBuilder();
                while (str != null)
                {
                    // RemoveEmptyEntries treats any run of spaces as one separator, so padded
                    // columns produce no empty tokens. A name containing several consecutive
                    // spaces therefore comes back with single spaces.
                    string[] returnStr = str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // Lines with one token or fewer, such as blank lines, are skipped.
                    if (returnStr.Length > 1)
                    {
                        name.Remove(0, name.Length);
                        // The name is taken as every token from the ninth onward, which fits a
                        // Unix-style listing. Example: a line of ten tokens whose last two are
                        // "my" and "doc.txt" yields "my doc.txt". A line of two to eight tokens
                        // still adds an entry, with an empty name.
                        for (int i = 8; i < returnStr.Length; i++)
                        {
                            name.Append(returnStr[i]);
                            name.Append(" ");
                        }
                        if (name.Length > 0)
                        {
                            // Drops the space appended after the last token.
                            name.Remove(name.Length - 1, 1);
                        }
                        // The entry counts as a folder when its first token, the permission column
                        // in that format, begins with 'd'.
                        list.Add(new FileFolderInfo(name.ToString(), returnStr[0].StartsWith("d")));
                    }

                    str = reader.ReadLine();
                }
                return list.ToArray();
            }
            catch (Exception exception) { throw exception; }
            finally
            {
                // The reader is closed before the response; either may still be null if the
                // request failed before it was assigned.
                if (Utility.IsNotNull(reader))
                {
                    reader.Close();
                }
                if (Utility.IsNotNull(response))
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// 判断指定目录下是否有子目录。
        /// </summary>
        /// <param name="path">路径。</param>
        /// <returns>存在则返回 <b>true</b> ，否则返回 <b>false</b> 。</returns>
        public static bool IsContainsFolder(string path)
        {
            WebResponse response = null;
            StreamReader reader = null;
            try
            {
                if (Utility.IsNull(path))
                {
                    path = string.Empty;
                }

                FtpWebRequest req = CreateRequest(path, true);
                req.Method = "LIST";
                response = req.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
                string str = reader.ReadLine();
                while (str != null)
                {
                    // This split keeps empty entries, unlike the one in ListFolder, but only the
                    // leading 'd' of the first token is tested. The method returns on the first
                    // folder line without reading the rest of the listing.
                    string[] returnStr = str.Split(new char[] { ' ' });
                    if (returnStr.Length > 1)
                    {
                        if (returnStr[0].StartsWith("d"))
                        {
                            return true;
                        }
                    }

                    str = reader.ReadLine();
                }
                // Both an empty listing and a listing of files only give false. Network, login and
                // parse errors also give false through the catch, so false does not tell "no
                // subfolder" apart from "unreachable".
                return false;
            }
            catch { return false; }
            finally
            {
                if (Utility.IsNotNull(reader))
                {
                    reader.Close();
                }
                if (Utility.IsNotNull(response))
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// 判断文件是否存在。
        /// </summary>
        /// <param name="fileName">文件名称。</param>
        /// <returns>存在则返回 true ，否则返回 false 。</returns>
        public static bool IsFileExists(string fileName)
        {
            // ListFolder rethrows its errors; any of them is turned into false here.
            try
            {
                if (Utility.IsNull(fileName))
                {
                    return false;
                }

                string pathStr;
                // Splits at the last slash into folder and name. For example, "sub/a.txt" lists
                // "sub" and looks for "a.txt", while a bare "a.txt" lists the base folder.
                // "/a.txt" gives an empty folder part, which also lists the base folder.
                if (fileName.Contains("/"))
                {
                    pathStr = fileName.Substring(0, fileName.LastIndexOf("/"));
                }
                else
                {
                    pathStr = null;
                }

                string fileStr = Path.GetFileName(fileName);
                FileFolderInfo[] list = ListFolder(pathStr);
                if (Utility.IsNotNull(list))
                {
                    foreach (FileFolderInfo info in list)
                    {
                        // The match is case-sensitive and skips folders with the same name, so it
                        // depends on how ListFolder parsed each name.
                        if (!info.IsFolder && info.Name == fileStr)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch { return false; }

        }

        /// <summary>
        /// 从ftp服务器上下载文件。
        /// </summary>
        /// <param name="ftpFileName">要下载的文件的全路径名。</param>
        /// <param name="localFileName">文件在本地存放的全路径名。</param>
        public static void Download(string ftpFileName, string localFileName)
        {
            // Uses active mode.
            Download(ftpFileName, localFileName, false);
        }

        /// <summary>
        /// 从ftp服务器上下载文件。
        /// </summary>
        /// <param name="ftpFileName">要下载的文件的全路径名。</param>
        /// <param name="localFileName">文件在本地存放的全路径名。</param>
        /// <param name="passive">如果为 True ，则使用被动模式下载。</param>
        public static void Download(string ftpFileName, string localFileName, bool passive)
        {
            FileStream fileStream = null;
            FtpWebResponse response=null;
            Stream stream = null;
            try
            {
                // A null argument on either side returns silently, without touching the network or
                // the local disk.
                if (Utility.IsNull(ftpFileName))
                {
                    return;
                }

                if (Utility.IsNull(localFileName))
                {
                    return;
                }

                // The local file is created or truncated before the request is sent. A failed
                // transfer therefore leaves an empty or partial local file while the exception
                // propagates.
                fileStream = new FileStream(localFileName, FileMode.Create);

                FtpWebRequest request = CreateRequest(ftpFileName, false, passive);
                request.Method = "RETR";
                response = (FtpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();

                int count;
                byte[] buffer = new byte[_bufferSize];
                // Copies in chunks of _bufferSize (2048) bytes until Read returns 0 at end of
                // stream. Only count bytes of each chunk are written, so a short final read is not
                // padded.
                count = stream.Read(buffer, 0, _bufferSize);
                while (count > 0)
                {
                    fileStream.Write(buffer, 0, count);
                    count = stream.Read(buffer, 0, _bufferSize);
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                if (Utility.IsNotNull(stream))
                {
                    stream.Close();
                }
                if (Utility.IsNotNull(fileStream))
                {
                    fileStream.Close();
                }
                if (Utility.IsNotNull(response))
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// 读取文件内容。
        /// </summary>
        /// <param name="ftpFileName">文件名。</param>
        /// <returns>返回文件内容。如果文件不存在则返回 <b>null</b> 。</returns>
        public static string ReadFile(string ftpFileName)
        {
            FtpWebResponse response = null;
            StreamReader reader=null;
            try
            {
                if (Utility.IsNull(ftpFileName)) { return null; }
                // Existence is checked first over a separate LIST connection, so a missing file
                // returns null here instead of failing inside RETR.
                if (!IsFileExists(ftpFileName)) { return null; }
                FtpWebRequest request = CreateRequest(ftpFileName, false);
                request.Method = "RETR";
                response = (FtpWebResponse)request.GetResponse();
                // StreamReader decodes as UTF-8 unless the content begins with a byte order mark.
                reader = new StreamReader(response.GetResponseStream());
                return reader.ReadToEnd();
            }
            catch { return null; }
            finally
            {
                if (Utility.IsNotNull(reader)) { reader.Close(); }
                if (Utility.IsNotNull(response)) { response.Close(); }
            }
        }

        /// <summary>
        /// 向ftp服务器上载文件。
        /// </summary>
        /// <param name="ftpFileName">文件存放在ftp上的全路径名。</param>
        /// <param name="localFileName">要上载的文件的本地全路径名。</param>
        public static void Upload(string ftpFileName, string localFileName)
        {
            FileStream fileStream = null;
            Stream stream=null;
            try
            {
                if (Utility.IsNull(ftpFileName))
                {
                    return;
                }
                if (Utility.IsNull(localFileName))
                {
                    return;
                }

                // FileMode.Open throws if the local file is missing, and that exception reaches
                // the caller through the rethrowing catch.
                fileStream = new FileStream(localFileName, FileMode.Open);
                FtpWebRequest request = CreateRequest(ftpFileName, false);
                request.Method = "STOR";
                // ContentLength declares the full local file size before the first chunk is
                // written.
                request.ContentLength = fileStream.Length;
                stream = request.GetRequestStream();
                int count;
                byte[] buffer = new byte[_bufferSize];
                // Uses the same 2048-byte chunk loop as Download, reading from the local file into
                // the request stream.
                count = fileStream.Read(buffer, 0, _bufferSize);
                while (count > 0)
                {
                    stream.Write(buffer, 0, count);
                    count = fileStream.Read(buffer, 0, _bufferSize);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (Utility.IsNotNull(stream))
                {
                    stream.Close();
                }
                if (Utility.IsNotNull(fileStream))
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// 测试是否可向ftp上的文件对象上载数据。
        /// </summary>
        /// <param name="ftpFileName">ftp上的文件对象。</param>
        /// <returns>若可上载则返回 <b>true</b> ，否则返回 <b>false</b> 。</returns>
        public static bool TestUpload(string ftpFileName)
        {
            Stream stream = null;
            try
            {
                if (Utility.IsNull(ftpFileName))
                {
                    return false;
                }
                // Performs a real STOR on the given name, so a successful test creates or
                // overwrites that remote file with 256 bytes.
                FtpWebRequest request = CreateRequest(ftpFileName, false);
                request.Method = "STOR";
                request.ContentLength = 0x100;
                stream = request.GetRequestStream();
                // The test payload is the byte values 0 through 255 in order, matching the
                // ContentLength of 0x100.
                byte[] buffer = new byte[0x100];
                for (int i = 0; i < 0x100; i++)
                {
                    buffer[i] = (byte)i;
                }
                stream.Write(buffer, 0, 0x100);
                // True means the request stream accepted all 256 bytes. Any failure, including
                // login or permission errors, falls to the catch and gives false.
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (Utility.IsNotNull(stream))
                {
                    stream.Close();
                }
            }

        }

        #endregion

        #region 辅助属性

        /// <summary>
        /// These properties echo the values last passed to Init, with the scheme already stripped
        /// from URI; before Init they are null and 0.
        /// </summary>
        public static string URI
        {
            get { return _uri; }
        }

        public static int Port
        {
            get { return _port; }
        }

        public static string Username
        {
            get { return _username; }
        }

        public static string Password
        {
            get { return _password; }
        }

        #endregion

        #region 常量

        /// <summary>
        /// Chunk size in bytes, shared by the Download and Upload copy loops.
        /// </summary>
        private static readonly int _bufferSize = 2048;

        #endregion
        
    }//class FtpConnection
}

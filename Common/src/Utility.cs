using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// Helpers shared by the Common classes: null tests, the log file, value marshaling, DES
    /// tokens, text decoding, file hashes and version comparison.
    /// </summary>
    public static class Utility
    {
        private static readonly string DefaultKey = "C0mm0nK3";
        private static object _objLog = new object();

        public static bool IsNull(object obj)
        {
            return obj == null;
        }

        public static bool IsNotNull(object obj)
        {
            return obj != null;
        }

        /// <summary>
        /// Appends a time-stamped line to "log.txt" in the startup folder. Never throws.
        /// </summary>
        public static void WriteLog(string message)
        {
            try
            {
                lock (_objLog)
                {
                    File.AppendAllText(Path.Combine(Application.StartupPath, "log.txt"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The memory image of a value type, Marshal.SizeOf(obj) bytes long.
        /// </summary>
        public static byte[] Obj2Bytes(object obj)
        {
            byte[] data = new byte[Marshal.SizeOf(obj)];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(obj, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return data;
        }

        /// <summary>
        /// Builds a value of the given type from its memory image; null when data is too short.
        /// </summary>
        public static object Bytes2Obj(byte[] data, Type type)
        {
            if (data == null || data.Length < Marshal.SizeOf(type))
            {
                return null;
            }
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
            }
            finally
            {
                handle.Free();
            }
        }

        public static string DesEncrypt(string text)
        {
            return DesEncrypt(text, DefaultKey);
        }

        /// <summary>
        /// DES (CBC) of the UTF-8 text, as upper-case hex. The first 8 characters of the key, padded
        /// with '0', are both key and IV, so the same input always gives the same output.
        /// </summary>
        public static string DesEncrypt(string text, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key.PadRight(8, '0').Substring(0, 8));
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform encryptor = des.CreateEncryptor(keyBytes, keyBytes))
            {
                byte[] input = Encoding.UTF8.GetBytes(text);
                return ToHex(encryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        /// <summary>
        /// Decodes the bytes, leaving out a leading byte-order mark.
        /// </summary>
        public static string Bytes2String(byte[] data, Encoding encoding)
        {
            return encoding.GetString(data).TrimStart('\uFEFF');
        }

        /// <summary>
        /// MD5 of the file's content as lower-case hex.
        /// </summary>
        public static string HashFile(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return ToHex(md5.ComputeHash(fs)).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Compares dotted numeric versions part by part, a missing part counting as 0: above 0
        /// when the first is newer, below 0 when it is older.
        /// </summary>
        public static int VersionCompare(string version1, string version2)
        {
            string[] parts1 = version1.Split('.');
            string[] parts2 = version2.Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                long v1 = i < parts1.Length ? long.Parse(parts1[i]) : 0;
                long v2 = i < parts2.Length ? long.Parse(parts2[i]) : 0;
                if (v1 != v2)
                {
                    return v1 > v2 ? 1 : -1;
                }
            }
            return 0;
        }

        private static string ToHex(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

/*
 * Wraps a named Win32 file mapping of a fixed 1024 bytes so that separate processes can exchange
 * bytes through a shared name. Create makes the mapping, or attaches to one that already has the
 * name, and Open attaches to an existing one. One of them must succeed and set _init before Read
 * or Write do anything. Both store the mapping handle and the mapped view address in fields that
 * Close releases. Write always copies to the start of the block, while Read takes an offset and a
 * length. Dispose and the finalizer both go through Close, guarded so that the release runs once.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Common
{
    /// <summary>
    /// 定义了一个基于 Win32 API 的共享内存类。
    /// </summary>
    /// <example>
    /// 创建一块共享内存，然后向共享内存中写入 byte[] 形式的数据。
    /// 
    /// <code>
    /// ShareMemory sharedMem = new ShareMemory();
    /// sharedMem.Create("UIDemoSharedMemory");
    /// 
    /// byte[] datas = new byte[]{65, 66, 67};
    /// sharedMem.Write(datas);
    /// </code>
    /// 
    /// 打开一块共享内存，然后从共享内存中读取 byte[] 形式的数据。
    /// 
    /// <code>
    /// ShareMemory sharedMem = new ShareMemory();
    /// sharedMem.Open("UIDemoSharedMemory");
    /// 
    /// byte[] datas;
    /// sharedMem.Read(out datas, 0, 3);
    /// </code>
    /// </example>
    public class ShareMemory : IDisposable
    {
        #region Win32 API

        /// <summary>
        /// Protection and access flags passed to CreateFileMapping, OpenFileMapping and
        /// MapViewOfFile.
        /// </summary>
        private const int PAGE_READWRITE = 0x04;
        private const int FILE_MAP_ALL_ACCESS = 0x0002 + 0x0004;
        /// <summary>
        /// Passing -1 as the file handle makes CreateFileMapping back the mapping with the system
        /// paging file instead of a disk file.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;

        [DllImport("Kernel32.dll", EntryPoint = "CreateFileMapping", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFileMapping(
                        int hFile,
                        IntPtr lpAttributes,
                        uint flProtect,
                        uint dwMaxSizeHi,
                        uint dwMaxSizeLow,
                        string lpName);

        [DllImport("Kernel32.dll", EntryPoint = "OpenFileMapping", CharSet = CharSet.Auto)]
        private static extern IntPtr OpenFileMapping(
                        int dwDesiredAccess,
                        [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle,
                        string lpName);

        [DllImport("Kernel32.dll", EntryPoint = "MapViewOfFile", CharSet = CharSet.Auto)]
        private static extern IntPtr MapViewOfFile(
                        IntPtr hFileMapping,
                        uint dwDesiredAccess,
                        uint dwFileOffsetHigh,
                        uint dwFileOffsetLow,
                        uint dwNumberOfBytesToMap);

        [DllImport("Kernel32.dll", EntryPoint = "UnmapViewOfFile", CharSet = CharSet.Auto)]
        private static extern bool UnmapViewOfFile(IntPtr pvBaseAddress);

        [DllImport("Kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);
        
        #endregion


        #region 字段

        /// <summary>
        /// Mapping handle and view base address; both stay IntPtr.Zero until Create or Open
        /// succeeds.
        /// </summary>
        private IntPtr _sharedmemoryfile = IntPtr.Zero;
        private IntPtr _data = IntPtr.Zero;
        /// <summary>
        /// True only while a view is mapped; Read, Write and Close all check it.
        /// </summary>
        private bool _init;
        private bool _isDisposed;

        #endregion

        #region 常量

        /// <summary>
        /// Size in bytes of both the mapping and its view; Read and Write check their bounds
        /// against it.
        /// </summary>
        private readonly int MEM_SIZE = 1024;

        #endregion

        #region 方法

        /// <summary>
        /// 根据指定的名称判断一个共享内存对象是否存在。
        /// </summary>
        /// <param name="name">共享内存名称。</param>
        /// <returns>存在则返回 <b>true</b> ，否则返回 <b>false</b> 。</returns>
        public static bool IsExists(string name)
        {
            if (name == null)
            {
                return false;
            }
            if (name.Length <= 0)
            {
                return false;
            }

            // OpenFileMapping returns zero when no mapping with this name exists or it cannot be
            // opened. A found handle is closed at once, so the check does not hold the mapping.
            IntPtr mem = OpenFileMapping(FILE_MAP_ALL_ACCESS, false, name);
            if (mem == IntPtr.Zero)
            {
                return false;
            }
            CloseHandle(mem);
            return true;
        }

        /// <summary>
        /// 根据指定的名称创建一个命名的共享内存对象。
        /// </summary>
        /// <param name="name">共享内存名称。</param>
        /// <returns>创建成功则返回 <b>true</b> ，否则返回 <b>false</b> 。</returns>
        public bool Create(string name)
        {
            if (name == null)
            {
                return false;
            }
            if (name.Length <= 0)
            {
                return false;
            }

            // The size is passed as high and low 32-bit halves, so 0 and 1024 make 1024 bytes. If
            // a mapping with this name already exists, the call returns a handle to it instead of
            // failing, and Create then acts like Open.
            _sharedmemoryfile = CreateFileMapping(INVALID_HANDLE_VALUE, IntPtr.Zero, PAGE_READWRITE, 0, (uint)MEM_SIZE, name);
            if (_sharedmemoryfile == IntPtr.Zero)
            {
                _init = false;
                return false;
            }


            _data = MapViewOfFile(_sharedmemoryfile, FILE_MAP_ALL_ACCESS, 0, 0, (uint)MEM_SIZE);
            if (_data == IntPtr.Zero)
            {
                _init = false;
                // The handle is released but the field keeps its value; _init stays false, so
                // Close will not touch it again.
                CloseHandle(_sharedmemoryfile);
                return false;
            }

            _init = true;
            return true;
        }

        /// <summary>
        /// 根据指定的名称打开一个命名的共享内存对象。
        /// </summary>
        /// <param name="name">共享内存名称。</param>
        /// <returns>打开成功则返回 <b>true</b> ，否则返回 <b>false</b> 。</returns>
        public bool Open(string name)
        {
            if (name == null)
            {
                return false;
            }
            if (name.Length <= 0)
            {
                return false;
            }

            // Open chooses no size; it maps the first MEM_SIZE bytes of whatever mapping exists
            // under the name.
            _sharedmemoryfile = OpenFileMapping(FILE_MAP_ALL_ACCESS, false, name);
            if (_sharedmemoryfile == IntPtr.Zero)
            {
                _init = false;
                return false;
            }

            _data = MapViewOfFile(_sharedmemoryfile, FILE_MAP_ALL_ACCESS, 0, 0, (uint)MEM_SIZE);
            if (_data == IntPtr.Zero)
            {
                _init = false;
                CloseHandle(_sharedmemoryfile);
                return false;
            }

            _init = true;
            return true;
        }

        /// <summary>
        /// 关闭一个共享内存对象。
        /// </summary>
        public void Close()
        {
            if (_init)
            {
                // The view is unmapped before its mapping handle is closed. Calling Close again,
                // or before any successful Create or Open, does nothing because of _init.
                UnmapViewOfFile(_data);
                CloseHandle(_sharedmemoryfile);
                _init = false;
            }
        }

        /// <summary>
        /// 读共享内存。
        /// </summary>
        /// <param name="data">读取的数据。</param>
        /// <param name="startIndex">读取的起始地址索引。</param>
        /// <param name="length">读取的长度。</param>
        /// <returns>如果读取成功则返回 <b>true</b> ，否则返回 <b>false</b> 。</returns>
        public bool Read(out byte[] data, int startIndex, int length)
        {
            data = null;
            if (length <= 0)
            {
                return false;
            }
            if (startIndex < 0)
            {
                return false;
            }
            // The range must fit inside the block. For example, startIndex 1000 with length 30
            // gives 1030 > 1024 and is refused, while length 24 reads the last 24 bytes.
            if (startIndex + length > MEM_SIZE)
            {
                return false;
            }

            // The array is allocated before the _init check, so on an unopened instance data is a
            // zero-filled array even though false is returned.
            data = new byte[length];
            if (_init)
            {
                try
                {
                    Marshal.Copy(IntPtr.Add(_data, startIndex), data, 0, length);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 向共享内存写入数据。
        /// </summary>
        /// <param name="data">写入的数据。</param>
        /// <returns>如果写入成功则返回 <b>true</b> ，否则返回 <b>false</b> 。</returns>
        public bool Write(byte[] data)
        {
            if (data == null)
            {
                return false;
            }
            // Up to 1024 bytes are copied to offset 0, and bytes past data.Length keep their
            // previous contents, so readers need the length from elsewhere. An empty array writes
            // nothing and returns true.
            if (data.Length > MEM_SIZE)
            {
                return false;
            }

            if (_init)
            {
                try
                {
                    Marshal.Copy(data, 0, _data, data.Length);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        #endregion

        #region IDisposable 成员

        /// <summary> 
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务。 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps the finalizer from running again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted: both paths just call Close, and _isDisposed stops a
        /// second release.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                Close();
            }

            _isDisposed = true;
        }

        /// <summary> 
        /// 释放由此实例使用的非托管资源。 
        /// </summary> 
        ~ShareMemory()
        {
            // Used only for instances that were never disposed; it releases the view and handle
            // through Close.
            Dispose(false);
        }

        #endregion

    }//class ShareMemory
}

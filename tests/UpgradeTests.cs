/*
 * Tests UpdateUtility and ShareMemory, using small recording implementations of the checker,
 * downloader and UI helper interfaces. Each update test takes a fresh id from _nextId and a fresh
 * temp root, so tests in one process never share memory names or folders. CheckSoon starts a
 * utility and shortens its private check timer through reflection, so a check follows within about
 * 50 ms. The tests then wait on the recorded UI calls. CompleteDownload prepares a version folder
 * that already holds every package and an Execute action, and the install tests build on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Common;
using Common.Upgrade;
using Xunit;

namespace Tests
{
    public class UpgradeTests
    {
        /// <summary>
        /// Returns whatever Version holds and reports true only when it is not null. Every call is
        /// counted with Interlocked, because checks can arrive from the timer's thread-pool thread.
        /// </summary>
        private class Checker : IVersionChecker
        {
            public VersionInformation Version;
            public int Calls;

            public bool GetNewVersionInfo(int id, out VersionInformation version)
            {
                Interlocked.Increment(ref Calls);
                version = Version;
                return version != null;
            }
        }

        /// <summary>
        /// Only records what SetDownloadInfo receives. Start and the other control methods do
        /// nothing, and Verify always reports success.
        /// </summary>
        private class Downloader : IDownloader
        {
            public string SavePath;
            public VersionInformation Version;

            public void Start() { }
            public void Pause() { }
            public void Continue() { }
            public void Stop() { }
            public bool Verify() { return true; }
            public float Progress { get { return 0; } }

            public void SetDownloadInfo(string savePath, VersionInformation version)
            {
                SavePath = savePath;
                Version = version;
            }
        }

        /// <summary>
        /// Records each call's name in order under a lock, so tests can compare the exact sequence
        /// of calls.
        /// </summary>
        private class UIHelper : IUpdateUIHelper
        {
            public List<string> Calls = new List<string>();

            public void SetVersionInfo(VersionInformation version) { lock (Calls) Calls.Add("SetVersionInfo"); }
            public void StartDownload() { lock (Calls) Calls.Add("StartDownload"); }
            public void Finish() { lock (Calls) Calls.Add("Finish"); }
        }

        /// <summary>
        /// A random start makes the ids, and the shared memory names derived from them, unlikely to
        /// clash with another run on the same machine. Interlocked.Increment gives each test its
        /// own id.
        /// </summary>
        private static int _nextId = new Random().Next(1000, 1000000);

        private static VersionInformation NewVersion(int id, string version)
        {
            return new VersionInformation { ID = id, Version = version, Date = new DateTime(2026, 2, 3, 9, 5, 3) };
        }

        /// <summary>
        /// Builds the folder name the tests expect for a version. It is the id, then the year,
        /// month, day, hour, minute and second of NewVersion's fixed date, joined by underscores
        /// with no zero padding.
        /// </summary>
        private static string VersionFolder(string root, int id)
        {
            return Path.Combine(root, id + "_2026_2_3_9_5_3");
        }

        /// <summary>
        /// Setting Interval on a started System.Timers.Timer restarts its countdown, so the next
        /// check comes about 50 ms later instead of after the utility's own interval.
        /// </summary>
        private static void CheckSoon(UpdateUtility utility)
        {
            utility.Start();
            System.Timers.Timer timer = (System.Timers.Timer)typeof(UpdateUtility)
                .GetField("_checktimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(utility);
            timer.Interval = 50;
        }

        /// <summary>
        /// Produces the lowercase hex MD5 of the file with BitConverter's dashes removed. This is
        /// the form CompleteDownload stores as the package Hash.
        /// </summary>
        private static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Opens the shared memory named by the DES-encrypted id and reads its first four bytes as
        /// an Int32. The tests expect this value to rise and fall as UpdateUtility instances for
        /// that id are created and stopped.
        /// </summary>
        private static int SharedCount(int id)
        {
            using (ShareMemory memory = new ShareMemory())
            {
                Assert.True(memory.Open(Utility.DesEncrypt(id.ToString())));
                byte[] data;
                Assert.True(memory.Read(out data, 0, 4));
                return BitConverter.ToInt32(data, 0);
            }
        }

        [Fact]
        public void ShareMemoryIsSharedByNameAcrossObjectsAndProcesses()
        {
            // A fresh Guid-based name means no earlier object exists. So before Create, IsExists
            // is false, Open fails, and Read on an object with no mapping fails.
            string name = "test" + Guid.NewGuid().ToString("N");
            Assert.False(ShareMemory.IsExists(name));
            using (ShareMemory reader = new ShareMemory())
            {
                Assert.False(reader.Open(name));
            }
            using (ShareMemory writer = new ShareMemory())
            using (ShareMemory reader = new ShareMemory())
            {
                byte[] data;
                Assert.False(writer.Read(out data, 0, 4));
                Assert.True(writer.Create(name));
                Assert.True(ShareMemory.IsExists(name));
                Assert.True(writer.Write(new byte[] { 1, 2, 3, 4 }));
                Assert.True(reader.Open(name));
                Assert.True(reader.Read(out data, 1, 3));
                Assert.Equal(new byte[] { 2, 3, 4 }, data);

                // Shows the limits: a 1025-byte write is refused while a 1024-byte read succeeds.
                // A negative offset fails, as do a range past 1024 bytes (1000 + 100 = 1100) and a
                // zero length.
                Assert.False(writer.Write(new byte[1025]));
                Assert.True(reader.Read(out data, 0, 1024));
                Assert.False(reader.Read(out data, -1, 2));
                Assert.False(reader.Read(out data, 1000, 100));
                Assert.False(reader.Read(out data, 0, 0));

                // Another process maps the same object through the same Kernel32 entry points and
                // writes into it.
                string library = Path.Combine(Path.GetDirectoryName(typeof(ShareMemory).Assembly.Location), "libkernel32.so");
                // The library path and object name arrive as argv. restype and argtypes are set to
                // pointer types so ctypes does not truncate the handle or the view address to a C
                // int.
                string script = "import ctypes,sys\n"
                    + "k=ctypes.CDLL(sys.argv[1]);k.OpenFileMapping.restype=ctypes.c_void_p;k.MapViewOfFile.restype=ctypes.c_void_p\n"
                    + "k.MapViewOfFile.argtypes=[ctypes.c_void_p]+[ctypes.c_uint32]*4\n"
                    + "h=k.OpenFileMapping(6,0,sys.argv[2].encode());v=k.MapViewOfFile(h,6,0,0,1024)\n"
                    + "print(ctypes.string_at(v,4).hex());ctypes.memmove(v,b'OK',2)\n"
                    + "k.UnmapViewOfFile(ctypes.c_void_p(v));k.CloseHandle(ctypes.c_void_p(h))\n";
                // The script holds no double quotes, so wrapping it in one pair passes the whole
                // program to python3 as the -c argument.
                ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", "-c \"" + script + "\" " + library + " " + name);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                using (Process process = Process.Start(info))
                {
                    // 01020304 is the hex of the four bytes the writer stored, so this shows the
                    // other process mapped the same memory.
                    Assert.Equal("01020304", process.StandardOutput.ReadToEnd().Trim());
                    process.WaitForExit();
                }
                Assert.True(reader.Read(out data, 0, 2));
                Assert.Equal("OK", System.Text.Encoding.ASCII.GetString(data));
                writer.Close();
                reader.Close();
            }
            // Once both objects are closed, the name no longer exists, so the object lasts only
            // while some ShareMemory holds it.
            Assert.False(ShareMemory.IsExists(name));
        }

        [Fact]
        public void ANewerVersionIsWrittenAndHandedToTheDownloaderOnce()
        {
            int id = Interlocked.Increment(ref _nextId);
            string root = CommonTests.TempFolder();
            Checker checker = new Checker { Version = NewVersion(id, "2.0") };
            checker.Version.Packages.Add(new VersionInformation.Package { Name = "a.bin", Hash = "x", Size = 10 });
            Downloader downloader = new Downloader();
            UIHelper ui = new UIHelper();
            using (UpdateUtility utility = new UpdateUtility(id, "1.0", root, ui, downloader, checker))
            {
                CheckSoon(utility);
                CommonTests.WaitFor(() => ui.Calls.Contains("StartDownload"));
                // The extra 300 ms allows several more 50 ms ticks. The later asserts of one
                // checker call and no further UI calls show that checking stops after the handoff
                // to the downloader.
                Thread.Sleep(300);
            }
            Assert.Equal(1, checker.Calls);
            Assert.Equal(new[] { "SetVersionInfo", "StartDownload" }, ui.Calls);
            Assert.Same(checker.Version, downloader.Version);
            // The save path is the version folder plus a trailing separator. The Info.xml written
            // there holds the checker's version along with its package list.
            Assert.Equal(VersionFolder(root, id) + Path.DirectorySeparatorChar, downloader.SavePath);
            VersionInformation written = VersionInformation.FromFile(Path.Combine(VersionFolder(root, id), "Info.xml"));
            Assert.Equal("2.0", written.Version);
            Assert.Equal("a.bin", written.Packages[0].Name);
        }

        [Fact]
        public void AnIncompleteDownloadResumesInTheSameFolder()
        {
            int id = Interlocked.Increment(ref _nextId);
            string root = CommonTests.TempFolder();
            // A folder already holds Info.xml for a 10-byte package next to a 4-byte partial file,
            // so the utility should find a download in progress.
            Directory.CreateDirectory(VersionFolder(root, id));
            VersionInformation version = NewVersion(id, "2.0");
            version.Packages.Add(new VersionInformation.Package { Name = "a.bin", Hash = "x", Size = 10 });
            version.WriteToFile(Path.Combine(VersionFolder(root, id), "Info.xml"));
            File.WriteAllBytes(Path.Combine(VersionFolder(root, id), "a.bin"), new byte[4]);

            Downloader downloader = new Downloader();
            UIHelper ui = new UIHelper();
            using (UpdateUtility utility = new UpdateUtility(id, "1.0", root, ui, downloader, new Checker { Version = NewVersion(id, "2.0") }))
            {
                CheckSoon(utility);
                CommonTests.WaitFor(() => ui.Calls.Contains("StartDownload"));
            }
            Assert.Equal(VersionFolder(root, id) + Path.DirectorySeparatorChar, downloader.SavePath);
            // The checker's version has no packages, so Packages[0] with size 10 can only have
            // come from the existing Info.xml. The partial file is left at 4 bytes.
            Assert.Equal(10, downloader.Version.Packages[0].Size);
            Assert.Equal(4, new FileInfo(Path.Combine(VersionFolder(root, id), "a.bin")).Length);
        }

        /// <summary>
        /// Builds a folder whose only package is install.sh, with its real MD5 and size, plus one
        /// Execute action with the given Para. It then starts a utility and waits until the UI
        /// reports Finish. The caller owns the returned utility and must dispose it. The script
        /// touches a file named installed in its own folder, which is how the tests see that it
        /// ran.
        /// </summary>
        private static UpdateUtility CompleteDownload(int id, string root, string para, UIHelper ui, out string folder)
        {
            folder = VersionFolder(root, id);
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "install.sh");
            File.WriteAllText(script, "#!/bin/sh\ntouch \"$(dirname \"$0\")/installed\"\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            VersionInformation version = NewVersion(id, "2.0");
            version.Packages.Add(new VersionInformation.Package { Name = "install.sh", Hash = Md5(script), Size = new FileInfo(script).Length });
            version.Actions.Add(new VersionInformation.Action { Type = VersionInformation.ActionType.Execute, Para = para });
            version.WriteToFile(Path.Combine(folder, "Info.xml"));

            UpdateUtility utility = new UpdateUtility(id, "1.0", root, ui, new Downloader(), new Checker { Version = NewVersion(id, "2.0") });
            CheckSoon(utility);
            CommonTests.WaitFor(() => ui.Calls.Contains("Finish"));
            return utility;
        }

        [Fact]
        public void ACompleteDownloadFinishesAndInstalls()
        {
            string root = CommonTests.TempFolder();
            string folder;
            UIHelper ui = new UIHelper();
            using (UpdateUtility utility = CompleteDownload(Interlocked.Increment(ref _nextId), root, "install.sh", ui, out folder))
            {
                // The folder already held every package, so the sequence goes straight from
                // SetVersionInfo to Finish with no StartDownload.
                Assert.Equal(new[] { "SetVersionInfo", "Finish" }, ui.Calls);
                utility.Install();
                CommonTests.WaitFor(() => File.Exists(Path.Combine(folder, "installed")));
                Assert.True(File.Exists(Path.Combine(folder, "installed")));
            }

            int closeRequests = 0;
            // This run differs only by the -q suffix on Para, and here Install must raise
            // OnAppCloseRequest exactly once before the script has run.
            using (UpdateUtility utility = CompleteDownload(Interlocked.Increment(ref _nextId), root, "install.sh-q", new UIHelper(), out folder))
            {
                utility.OnAppCloseRequest += delegate { closeRequests++; };
                utility.Install();
                CommonTests.WaitFor(() => File.Exists(Path.Combine(folder, "installed")));
                Assert.Equal(1, closeRequests);
            }
        }

        [Fact]
        public void AChangedPackageOrAnActionOutsideTheFolderRunsNothing()
        {
            string root = CommonTests.TempFolder();
            string folder;
            // Para points to a copy of install.sh one level up in root, so a real file exists
            // outside the folder. No installed file may appear in root.
            using (UpdateUtility utility = CompleteDownload(Interlocked.Increment(ref _nextId), root, "../install.sh", new UIHelper(), out folder))
            {
                File.Copy(Path.Combine(folder, "install.sh"), Path.Combine(root, "install.sh"));
                utility.Install();
                // The 500 ms sleeps give any action time to run before the tests check that the
                // file is absent.
                Thread.Sleep(500);
                Assert.False(File.Exists(Path.Combine(root, "installed")));
            }
            using (UpdateUtility utility = CompleteDownload(Interlocked.Increment(ref _nextId), root, "install.sh", new UIHelper(), out folder))
            {
                // Appending after Info.xml was written makes the file's MD5 differ from the stored
                // Hash, so Install must not run the script.
                File.AppendAllText(Path.Combine(folder, "install.sh"), "# changed\n");
                utility.Install();
                Thread.Sleep(500);
                Assert.False(File.Exists(Path.Combine(folder, "installed")));
            }
        }

        [Fact]
        public void OnlyALoneInstanceChecks()
        {
            int id = Interlocked.Increment(ref _nextId);
            string root = CommonTests.TempFolder();
            Checker checker = new Checker();
            using (UpdateUtility first = new UpdateUtility(id, "1.0", root, new UIHelper(), new Downloader(), checker))
            {
                // The first utility sets the shared count to 1 and the second raises it to 2.
                // While the count is 2, the first makes no checker calls even with a 50 ms
                // interval. Stop on the second lowers the count to 1, and only then does the first
                // check.
                Assert.Equal(1, SharedCount(id));
                UpdateUtility second = new UpdateUtility(id, "1.0", root, new UIHelper(), new Downloader(), new Checker());
                Assert.Equal(2, SharedCount(id));
                CheckSoon(first);
                Thread.Sleep(500);
                Assert.Equal(0, checker.Calls);
                second.Stop();
                Assert.Equal(1, SharedCount(id));
                CommonTests.WaitFor(() => checker.Calls > 0);
                Assert.True(checker.Calls > 0);
            }
        }
    }
}

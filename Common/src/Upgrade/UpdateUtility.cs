/*
 * Periodically asks a version checker whether a newer release exists, drives its download through
 * the downloader and UI helper, and later runs the downloaded installer. A counter in named shared
 * memory, named by a string that Utility.DesEncrypt derives from the software ID, counts live
 * instances. The constructor registers an instance, Stop removes it, and the check timer skips its
 * work while more than one is registered. Each check runs on a timer thread at a random interval
 * of 2 to 10 minutes, and checks stop once a download starts or a complete newer download is
 * found. Install runs the installer only after verifying every package; a failed package check
 * calls Start to resume checking.
 */
using System;
using System.Timers;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace Common.Upgrade
{
    public class UpdateUtility : IDisposable
    {
        /// <summary>
        /// Upper bound of the random check interval; the lower bound is a fifth of it, 120000 ms.
        /// </summary>
        private readonly int CheckInterval = 10 * 60 * 1000; //10分钟检查一次
        private System.Timers.Timer _checktimer = new System.Timers.Timer();
        private Random _randomInterval = new Random((int)DateTime.Now.Ticks);
        private event EventHandler _event;
        public event EventHandler OnAppCloseRequest
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _event += value;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _event -= value;
            }
        }

        private readonly int SoftwareID;
        private readonly string SoftwareVer;
        private IDownloader _downloader;
        private IUpdateUIHelper _updater;
        private IVersionChecker _checker;
        private object _objRun = new object();
        /// <summary>
        /// True while checks should keep rescheduling. The timer handler's finally restarts the
        /// timer only while this is set. It is cleared by Stop, when a download starts, or when a
        /// complete newer download is found.
        /// </summary>
        private bool _run;
        /// <summary>
        /// The version chosen by the last check, which Install verifies and installs; null until a
        /// check picks one.
        /// </summary>
        private VersionInformation _latestVersion ;
        private string _savePath;
        private ShareMemory _shareMem = new ShareMemory();
        private bool _isDisposed;

        public UpdateUtility(int id, string version, string savePath, IUpdateUIHelper updater, IDownloader downloader, IVersionChecker checker)
        {
            _checktimer.Elapsed += new ElapsedEventHandler(_checktimer_Elapsed);
            SoftwareID = id;
            SoftwareVer = version;
            _savePath = savePath;
            _downloader = downloader;
            _updater = updater;
            _checker = checker;

            // The first instance creates the block with a count of 1; later ones read the 4-byte
            // count and write it back increased by one.
            string mark = Utility.DesEncrypt(SoftwareID.ToString());
            if (!ShareMemory.IsExists(mark))
            {
                _shareMem.Create(mark);
                _shareMem.Write(Utility.Obj2Bytes(1));
            }
            else
            {
                _shareMem.Open(mark);
                byte[] data;
                if (_shareMem.Read(out data, 0, 4))
                {
                    int count = (int)Utility.Bytes2Obj(data, typeof(int));
                    _shareMem.Write(Utility.Obj2Bytes(count + 1));
                }
            }
        }

        public void Start()
        {
            lock(_objRun)
            {
                _run = true;
            }
            if (_checktimer == null)
            {
                _checktimer = new System.Timers.Timer();
                _checktimer.Elapsed += new ElapsedEventHandler(_checktimer_Elapsed);
            }
            // Random.Next excludes its upper bound, so the delay lies between 120000 and 599999
            // ms.
            _checktimer.Interval = _randomInterval.Next(CheckInterval / 5, CheckInterval);
            _checktimer.Start();
        }

        /// <summary>
        /// Also the teardown path: it stops the downloader, and it discards the timer so a later
        /// Start builds a new one. It then removes this instance from the shared count before
        /// closing the shared memory.
        /// </summary>
        public void Stop()
        {
            if (_downloader != null)
            {
                _downloader.Stop();
            }

            lock(_objRun)
            {
                _run = false;
            }
            if (_checktimer != null)
            {
                _checktimer.Close();
                _checktimer = null;
            }
            byte[] data;
            if (_shareMem.Read(out data, 0, 4))
            {
                int count = (int)Utility.Bytes2Obj(data, typeof(int));
                _shareMem.Write(Utility.Obj2Bytes(count - 1));
            }
            _shareMem.Close();
        }

        /// <summary>
        /// Does nothing unless the chosen version is newer than the running one. Each package must
        /// lie inside the version folder, exist, and match its hash. Any failure calls Start to
        /// resume checks and returns without running anything.
        /// </summary>
        public void Install()
        {
            if (Utility.IsNotNull(_latestVersion))
            {
                if (Utility.VersionCompare(_latestVersion.Version, SoftwareVer) > 0)
                {
                    // The folder name is the version ID and its date parts joined by underscores,
                    // built the same way as in the timer handler so both look in the same place.
                    string savePath = _savePath + Path.DirectorySeparatorChar + _latestVersion.ID 
                        + "_" + _latestVersion.Date.Year + "_" + _latestVersion.Date.Month + "_" + _latestVersion.Date.Day
                        + "_" + _latestVersion.Date.Hour + "_" + _latestVersion.Date.Minute + "_" + _latestVersion.Date.Second
                        + Path.DirectorySeparatorChar;
                    foreach (VersionInformation.Package pack in _latestVersion.Packages)
                    {
                        if (!IsInFolder(savePath, savePath + pack.Name))
                        {
                            Start();
                            return;
                        }
                        if (File.Exists(savePath + pack.Name))
                        {
                            if (Utility.HashFile(savePath + pack.Name) != pack.Hash)
                            {
                                Start();
                                return;
                            }
                        }
                        else
                        {
                            Start();
                            return;
                        }
                    }

                    foreach (VersionInformation.Action act in _latestVersion.Actions)
                    {
                        switch (act.Type)
                        {
                            case VersionInformation.ActionType.Copy:    //copy不做（安装文件会负责copy）
                                break;
                            case VersionInformation.ActionType.Delete:  //delete不做（安装文件会负责delete）
                                break;
                            case VersionInformation.ActionType.Execute:
                                // A trailing "-q" is stripped from the file name and marks an
                                // installer after which the host is asked to close. For
                                // "setup.exe-q" the file run is setup.exe in the version folder,
                                // and OnAppCloseRequest is raised only if it starts.
                                if (act.Para.EndsWith("-q"))
                                {
                                    string file = savePath + act.Para.Substring(0, act.Para.Length - 2);
                                    if (!IsInFolder(savePath, file))
                                    {
                                        Utility.WriteLog("Install file is outside of the download folder: " + file);
                                        // A path outside the folder ends the whole action list
                                        // here, whereas the plain branch below only skips that
                                        // action.
                                        return;
                                    }
                                    try
                                    {
                                        Process.Start(file);
                                    }
                                    catch
                                    {
                                        MessageBox.Show("Install failed, please manually run " + file + " to install.",
                                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                    }
                                    EventHandler eve = _event;
                                    if (Utility.IsNotNull(eve))
                                    {
                                        eve(this, null);
                                    }
                                }
                                else
                                {
                                    // Without the marker the file is run, and the remaining
                                    // actions continue whether it starts or not.
                                    string file = savePath + act.Para;
                                    if (!IsInFolder(savePath, file))
                                    {
                                        Utility.WriteLog("Install file is outside of the download folder: " + file);
                                        break;
                                    }
                                    try
                                    {
                                        Process.Start(file);
                                    }
                                    catch
                                    {
                                        MessageBox.Show("Install failed, please manually run " + file + " to install.",
                                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        void _checktimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            byte[] data;
            // If the count cannot be read, or another instance is registered, this tick does
            // nothing. The timer has not been stopped yet, so it fires again after the same
            // interval.
            if (_shareMem.Read(out data, 0, 4))
            {
                int count = (int)Utility.Bytes2Obj(data, typeof(int));
                if (count > 1)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            // Stopped for the rest of the check so a slow check cannot overlap the next tick; the
            // finally decides whether it restarts.
            _checktimer.Stop();
            try
            {
                VersionInformation newver = null;
                VersionInformation subver = null;
                if (_checker.GetNewVersionInfo(SoftwareID, out newver))
                {
                    // A reply for another software ID is ignored; the finally still reschedules
                    // the timer.
                    if (newver.ID != SoftwareID)
                    {
                        return;
                    }

                    _updater.SetVersionInfo(newver);
                    string savePath = _savePath + Path.DirectorySeparatorChar + newver.ID 
                        + "_" + newver.Date.Year + "_" + newver.Date.Month + "_" + newver.Date.Day
                        + "_" + newver.Date.Hour + "_" + newver.Date.Minute + "_" + newver.Date.Second
                        + Path.DirectorySeparatorChar;
                    bool hasNewVersion = false;
                    bool newPackage = true;
                    // Info.xml in the version folder records what an earlier check started
                    // downloading.
                    if (File.Exists(savePath + "Info.xml"))
                    {
                        subver = VersionInformation.FromFile(savePath + "Info.xml");
                        if(Utility.IsNotNull(subver))
                        {
                            if (Utility.VersionCompare(newver.Version, subver.Version) > 0)
                            {
                                hasNewVersion = true;
                            }
                            else
                            {
                                // When the saved version is not older, each package is checked. A
                                // missing file, one outside the folder, or one shorter than its
                                // recorded size makes the branch below resume the download.
                                foreach (VersionInformation.Package pack in subver.Packages)
                                {
                                    if (IsInFolder(savePath, savePath + pack.Name) && File.Exists(savePath + pack.Name))
                                    {
                                        FileInfo fi = new FileInfo(savePath + pack.Name);
                                        if (fi.Length < pack.Size)
                                        {
                                            newPackage = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        newPackage = false;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (Utility.VersionCompare(newver.Version, SoftwareVer) > 0)
                        {
                            hasNewVersion = true;
                        }
                    }
                    else if (Utility.VersionCompare(newver.Version, SoftwareVer) > 0)
                    {
                        hasNewVersion = true;
                    }

                    if(hasNewVersion)
                    {
                        _latestVersion = newver;
                        // A newer version wipes any partial download in its folder and writes the
                        // new Info.xml before downloading.
                        if (Directory.Exists(savePath))
                        {
                            Directory.Delete(savePath, true);
                        }
                        Directory.CreateDirectory(savePath);
                        newver.WriteToFile(savePath + "Info.xml");
                        _downloader.SetDownloadInfo(savePath, _latestVersion);
                        _updater.StartDownload();
                        lock (_objRun)
                        {
                            _run = false;
                        }
                    }
                    else if (!newPackage)
                    {
                        _latestVersion = subver;
                        _downloader.SetDownloadInfo(savePath, _latestVersion);
                        _updater.StartDownload();
                        lock (_objRun)
                        {
                            _run = false;
                        }
                    }
                    else
                    {
                        // All packages are present. If they are newer than the running version,
                        // the UI helper is told the update is ready and checking stops; otherwise
                        // the timer is just rescheduled.
                        _latestVersion = subver;
                        if (Utility.IsNotNull(_latestVersion))
                        {
                            if (Utility.VersionCompare(_latestVersion.Version, SoftwareVer) > 0)
                            {
                                _updater.Finish();
                                lock (_objRun)
                                {
                                    _run = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLog("Exception in check version: " + ex.ToString());
            }
            finally
            {
                // Runs on every path, including the early returns and exceptions above, so
                // checking continues unless a branch cleared the run flag.
                lock(_objRun)
                {
                    if (_run)
                    {
                        _checktimer.Interval = _randomInterval.Next(CheckInterval / 5, CheckInterval);
                        _checktimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are made absolute and compared ignoring case, and the base gets a trailing
        /// separator so a folder that only shares a name prefix does not match. Example: folder
        /// C:\dl\v1 and file C:\dl\v1\..\x.exe resolve to C:\dl\v1\ and C:\dl\x.exe, so the result
        /// is false. An invalid path also yields false.
        /// </summary>
        private static bool IsInFolder(string folder, string filePath)
        {
            try
            {
                string basePath = Path.GetFullPath(folder);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                string fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stop runs once per instance, whether through Dispose or the finalizer.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                Stop();
            }
            _isDisposed = true;
        }

        ~UpdateUtility()
        {
            Dispose(false);
        }

        #endregion
    }
}

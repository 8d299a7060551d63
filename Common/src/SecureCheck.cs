/*
 * Checks a password file periodically in the background. Init stores a check callback and a
 * polling range. Start launches a BackgroundWorker that reads the file named Key in the
 * application's startup folder and passes its text to the callback. The worker raises
 * OnCheckFailed when that file is missing, empty or unreadable, or when the callback returns
 * non-zero. Each pass then waits a random time within the range, and Stop ends the loop by
 * signalling _checkEvent, which the worker waits on between passes.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;


namespace Common
{
    public class SecureCheck : IDisposable
    {
        private ManualResetEvent _checkEvent = new ManualResetEvent(false);
        /// <summary>
        /// Seeded from the current tick count cast to int; supplies the random wait of each pass.
        /// </summary>
        private Random _random = new Random((int)DateTime.Now.Ticks);
        private event EventHandler h;
        private SecureCheckHandler _funcCheckCallback;
        private int _minInterval;
        private int _maxInterval;
        private int _waitTimeOut;
        private string _passwordCurrent;
        private bool _isStart;
        private bool _isDisposed;

        /// <summary>
        /// Handlers run on the BackgroundWorker's thread, not on the thread that called Start.
        /// </summary>
        public event EventHandler OnCheckFailed { add { h += value; } remove { h -= value; } }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="handler">检验函数</param>
        /// <param name="minInterval">最小轮询时间(毫秒)</param>
        /// <param name="maxInterval">最大轮询时间(毫秒)</param>
        public void Init(SecureCheckHandler handler, int minInterval, int maxInterval)
        {
            if (Utility.IsNotNull(handler))
            {
                _funcCheckCallback = handler;
                if (0 < minInterval)
                {
                    _minInterval = minInterval;
                    if (minInterval < maxInterval)
                    {
                        _maxInterval = maxInterval;
                        _isStart = false;
                        _passwordCurrent = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// 开始检查密码
        /// </summary>
        public void Start()
        {
            // The worker sets _isStart when it begins running.
            if (_isStart)
            {
                return;
            }
            // Refuses a negative minimum or a range whose minimum exceeds its maximum.
            if (0 > _minInterval)
            {
                return;
            }
            if (_minInterval > _maxInterval)
            {
                return;
            }
            // Unsignalled, so the worker's waits time out and the loop continues until Stop.
            _checkEvent.Reset();
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bwStart_DoWork);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// 停止检查
        /// </summary>
        public void Stop()
        {
            if (_isStart)
            {
                _checkEvent.Set();
                _isStart = false;
            }
        }

        #region private

        /// <summary>
        /// Reads the whole file into _passwordCurrent. Returns false when the file is missing or
        /// reading throws, and logs the exception in the second case.
        /// </summary>
        private bool ReadPassword()
        {
            string filePath = Application.StartupPath + Path.DirectorySeparatorChar + "Key";
            StreamReader sr = null;
            try
            {
                if (File.Exists(filePath))
                {
                    sr = new StreamReader(filePath);
                    _passwordCurrent = sr.ReadToEnd();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Utility.WriteLog("Exception in SC.RP: " + e.ToString());
                return false;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
            return true;
        }

        private void bwStart_DoWork(object sender, DoWorkEventArgs e)
        {
            _isStart = true;
            // Loops until WaitOne returns true after Stop signals the event; each timeout starts
            // the next pass.
            do
            {
                // Random.Next excludes the upper bound, so with 1000 and 5000 the wait is 1000 to
                // 4999 ms.
                _waitTimeOut = _random.Next(_minInterval, _maxInterval);
                if (!ReadPassword())
                {
                    _passwordCurrent = string.Empty;
                }
                if (_funcCheckCallback != null)
                {
                    // An empty password counts as a failure. The continue in a do-while still goes
                    // to the wait condition, so the callback is skipped but the pause is kept.
                    if (_passwordCurrent.Length == 0)
                    {
                        h(this, new EventArgs());
                        continue;
                    }
                    // Any non-zero result from the callback is treated as a failure.
                    if (_funcCheckCallback(_passwordCurrent) != 0)
                    {
                        h(this, new EventArgs());
                    }
                }
            } while (!_checkEvent.WaitOne(_waitTimeOut, false));
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the event at most once; the disposing flag is not consulted.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _checkEvent.Close();
            }
            _isDisposed = true;
        }

        ~SecureCheck()
        {
            Dispose(false);
        }

        #endregion
    }
}

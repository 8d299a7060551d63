/*
 * Two ways to move event delivery off the caller's thread. DelayEvent collects raised values and,
 * on a timer thread, delivers only the newest one, and only after raising has paused for about one
 * timer interval. EventExecuter queues every value and has one dedicated worker thread pass each
 * one, in arrival order, to an IEventSender. That worker wakes on a signal from Execute or after a
 * 3000 ms timeout. Both deliver nothing until started, and Stop or Dispose ends delivery.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;

namespace Common.Patterns
{
    /// <summary>
    /// The timer is created stopped, so Start must be called after construction; the delay in
    /// milliseconds is also the polling period.
    /// </summary>
    public class DelayEvent<T> : IDisposable
    {
        private DelayEventHandler<T> _event;
        public event DelayEventHandler<T> OnEvent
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

        private bool _isDisposed;
        private System.Timers.Timer _timer;
        private Object  _objQueue = new Object();
        private Queue<T> _eventqueue = new Queue<T>();
        private bool _keepRunning = true;
        /// <summary>
        /// Time of the most recent Raise, compared with the interval to decide whether raising has
        /// gone quiet.
        /// </summary>
        private DateTime _last = DateTime.MinValue;

        public DelayEvent(int milliSecondsDelayTime)
        {
            _timer = new System.Timers.Timer();
            _timer.Interval = milliSecondsDelayTime;
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
        }

        /// <summary>
        /// Each tick stops the timer until it has finished, so ticks never overlap and a slow
        /// handler delays the next tick. Example with a 1000 ms interval: Raise at 0 ms and 300 ms;
        /// the tick near 1000 ms finds two values and drops the older; the tick near 2000 ms finds
        /// one, sees 1700 ms since the last Raise, which exceeds 900 ms, and delivers the 300 ms
        /// value.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            try
            {
                T data = default(T);
                bool hasData = false;
                lock (_objQueue)
                {
                    // Several queued values mean raising is still going on, so all but the newest
                    // are discarded and nothing is delivered on this tick.
                    if (_eventqueue.Count > 1)
                    {
                        while (_eventqueue.Count > 1)
                        {
                            _eventqueue.Dequeue();
                        }
                    }
                    else if (_eventqueue.Count > 0)
                    {
                        // A value raised less than 90% of an interval ago stays queued for a later
                        // tick.
                        if ((DateTime.Now - _last).TotalMilliseconds > _timer.Interval * 0.9)
                        {
                            data = _eventqueue.Dequeue();
                            hasData = true;
                        }
                    }
                }
                // The handler runs outside the queue lock, so Raise calls from other threads are
                // not blocked while it executes.
                if (hasData)
                {
                    // The delegate is read once, so an unsubscribe on another thread between the
                    // null check and the call cannot leave it null.
                    DelayEventHandler<T> eve = _event;
                    if (Utility.IsNotNull(eve))
                    {
                        eve(this, data);
                    }
                }
            }
            finally
            {
                if (_keepRunning)
                {
                    _timer.Start();
                }
            }
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _keepRunning = false;
            _timer.Stop();
            _timer.Close();
        }

        /// <summary>
        /// Only enqueues and stamps the time; delivery happens later on the timer thread, not on
        /// the caller's thread.
        /// </summary>
        public void Raise(T data)
        {
            lock (_objQueue)
            {
                _eventqueue.Enqueue(data);
                _last = DateTime.Now;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                Stop();
            }
            _isDisposed = true;
        }

        ~DelayEvent()
        {
            Dispose(false);
        }

        #endregion
    }

    /// <summary>
    /// Callers subclass IEventSender and pass it in; its DoEvent runs only on the worker thread,
    /// one value at a time.
    /// </summary>
    public class EventExecuter<T> : IDisposable
    {
        private const int DO_WAIT_TIME_MS = 3000;
        private IEventSender<T> _sender;
        private Object _objQueue = new Object();
        private Queue<T> _eventQueue = new Queue<T>();
        private Thread _executingThread;
        private Object _objDo = new Object();
        private ManualResetEvent _do = new ManualResetEvent(false);
        private Object _objStop = new Object();
        private ManualResetEvent _stop = new ManualResetEvent(false);
        private bool _keepRunning;
        private Object _objKeepRunning = new Object();
        private bool _isDisposed;

        public EventExecuter(IEventSender<T> sender)
        {
            _sender = sender;
        }
        public int QueueEventCount
        {
            get { return EventCount; }
        }

        /// <summary>
        /// Calling Start while already running starts no second thread and returns true.
        /// </summary>
        public bool Start()
        {
            if (KeepRunning)
            {
                return true;
            }
            KeepRunning = true;
            // A stop signal left by an earlier worker must not end the wait for this one.
            lock (_objStop)
            {
                _stop.Reset();
            }
            try
            {
                _executingThread = new Thread(DoEvent);
                _executingThread.Start();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Sets the signal so the worker wakes without waiting out the 3000 ms timeout, then waits
        /// for it to exit: with no limit when wait is true, at most 500 ms otherwise. Values still
        /// queued are then discarded, not delivered.
        /// </summary>
        public void Stop(bool wait)
        {
            if (KeepRunning)
            {
                KeepRunning = false;
                lock (_objDo)
                {
                    _do.Set();
                }
                if (wait)
                {
                    _stop.WaitOne();
                }
                else
                {
                    _stop.WaitOne(500, false);
                }
                ClearEvents();
            }
        }

        public void Execute(T data)
        {
            Enqueue(data);

            //enqueue成功后用signal方式开始消耗event queue里的数据
            lock (_objDo)
            {
                _do.Set();
            }
        }

        public bool KeepRunning
        {
            get
            {
                lock (_objKeepRunning)
                {
                    return _keepRunning;
                }
            }
            private set
            {
                lock (_objKeepRunning)
                {
                    _keepRunning = value;
                }
            }
        }

        private void DoEvent()
        {
            //不停的loop，除非不想再代理event了
            while (KeepRunning)
            {
                //每次尽量多的代理（消费queue中的event）
                while (EventCount > 0)
                {
                    _sender.DoEvent(Dequeue());
                }

                //没有代理的时候会sleep等待signal或超时继续下一个代理循环
                lock (_objDo)
                {
                    // The Reset and the KeepRunning check share the lock that Stop uses to set the
                    // signal. If Stop set it before this Reset, KeepRunning is already false and
                    // the loop breaks; if Stop set it after, the signal survives and WaitOne
                    // returns at once.
                    _do.Reset();
                    if (!KeepRunning)
                    {
                        break;
                    }
                }
                // The timeout also bounds how long a value can stay queued if its signal was
                // cleared by the Reset above.
                _do.WaitOne(DO_WAIT_TIME_MS, false);
            }

            //退出前给出退出事件
            lock (_objStop)
            {
                _stop.Set();
            }
        }

        private void Enqueue(T data)
        {
            lock (_objQueue)
            {
                _eventQueue.Enqueue(data);
            }
        }

        private T Dequeue()
        {
            lock (_objQueue)
            {
                return _eventQueue.Dequeue();
            }
        }

        private int EventCount
        {
            get
            {
                lock (_objQueue)
                {
                    return _eventQueue.Count;
                }
            }
        }

        private void ClearEvents()
        {
            lock (_objQueue)
            {
                _eventQueue.Clear();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                Stop(false);
            }
            _isDisposed = true;
        }

        ~EventExecuter()
        {
            Dispose(false);
        }

        #endregion
    }

    /// <summary>
    /// Implementations receive each value dequeued by EventExecuter, in order, on its worker
    /// thread.
    /// </summary>
    public abstract class IEventSender<T>
    {
        public abstract void DoEvent(T data);
    }
}

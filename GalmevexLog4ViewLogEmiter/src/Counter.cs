/*
 * Emits numbered Info messages at a set rate on a background thread and counts each one in
 * LogEmiterForm.MsgCount. Setting Run to true starts the thread if none is alive; setting it to
 * false lets the loop end. A rate change restarts the stopwatch, which the thread shares under its
 * lock.
 */
using System.Diagnostics;
using System.Threading;
using Galmevex.Log4View.LogEmiter.FrameworkWrapper;

namespace Galmevex.Log4View.LogEmiter
{
    /// <summary>
    /// Sends numbered counter messages at the set rate (messages per second) while Run is set.
    /// </summary>
    class Counter
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(Counter));
        private readonly Stopwatch _watch = new Stopwatch();
        private volatile bool _run;
        private int _rate;
        private long _sentAtRate;
        private long _number;
        private Thread _thread;

        public bool Run
        {
            get { return _run; }
            set
            {
                _run = value;
                if (value && (_thread == null || !_thread.IsAlive))
                {
                    _thread = new Thread(Count) { IsBackground = true, Name = "Counter" };
                    _thread.Start();
                }
            }
        }

        public void SetMessageRate(int messagesPerSecond)
        {
            lock (_watch)
            {
                _rate = messagesPerSecond;
                _sentAtRate = 0;
                _watch.Restart();
            }
        }

        private void Count()
        {
            // Restarts the clock for a new thread, so time spent stopped is not counted as owed
            // messages.
            SetMessageRate(_rate);
            while (_run)
            {
                long due;
                lock (_watch)
                    due = (long)(_watch.Elapsed.TotalSeconds * _rate) - _sentAtRate;
                for (var i = 0; i < due && _run; i++)
                {
                    Logger.Info("Counter {0}", Interlocked.Increment(ref _number));
                    Interlocked.Increment(ref LogEmiterForm.MsgCount);
                    Interlocked.Increment(ref _sentAtRate);
                }
                Thread.Sleep(10);
            }
        }
    }
}

// Stand-in for the worker threads of Gazelle's native media core (not in the repository): calls a
// step on its own thread, each one after the period that the previous step returned, until stopped.
using System;
using System.Diagnostics;
using System.Threading;

namespace GazelleCore
{
    public sealed class Worker
    {
        private readonly ManualResetEventSlim _stopRequested = new ManualResetEventSlim();
        private readonly Thread _thread;

        public Worker(string name, Func<TimeSpan> step)
        {
            _thread = new Thread(() => Run(step)) { IsBackground = true, Name = name };
            _thread.Start();
        }

        /// <summary>
        /// Waits for the running step unless called from it.
        /// </summary>
        public void Stop()
        {
            _stopRequested.Set();
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }
        }

        private void Run(Func<TimeSpan> step)
        {
            // Steps are due on a fixed schedule, so the time a step takes does not slow the rate; a
            // schedule more than a second behind starts again from now.
            var clock = Stopwatch.StartNew();
            var due = TimeSpan.Zero;
            while (!_stopRequested.IsSet)
            {
                var wait = due - clock.Elapsed;
                if (wait < TimeSpan.FromSeconds(-1))
                {
                    due = clock.Elapsed;
                }
                else if (TimeSpan.Zero < wait && _stopRequested.Wait(wait))
                {
                    break;
                }

                due += step();
            }
        }
    }
}

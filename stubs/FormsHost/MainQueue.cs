// Part of the stand-in for the Xamarin.Forms Android platform: the app's main thread. Posted
// work, Device.StartTimer ticks and await continuations all run here, in order, on the thread
// that runs the queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FormsHost
{
    public sealed class MainQueue : SynchronizationContext
    {
        sealed class PendingTimer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        readonly object gate = new object();
        readonly Queue<Action> actions = new Queue<Action>();
        readonly List<PendingTimer> timers = new List<PendingTimer>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        int runningOperations;

        public MainQueue()
        {
            Thread = Thread.CurrentThread;
        }

        public Thread Thread { get; }

        public void Enqueue(Action action)
        {
            lock (gate)
                actions.Enqueue(action);
            signal.Set();
        }

        public void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
                timers.Add(new PendingTimer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
            signal.Set();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        // An async void method counts from its start to its end, so a page still loading is not idle.
        public override void OperationStarted()
        {
            Interlocked.Increment(ref runningOperations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref runningOperations);
        }

        /// <summary>Nothing queued, no timer waiting and no async void method still running.</summary>
        public bool IsIdle
        {
            get
            {
                lock (gate)
                    return actions.Count == 0 && timers.Count == 0 && Volatile.Read(ref runningOperations) == 0;
            }
        }

        /// <summary>Runs the queue on the calling thread until done() holds; false when the time runs out.</summary>
        public bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                Action next = Take();
                if (next != null)
                    next();
                else if (done())
                    return true;
                TimeSpan wait = deadline - DateTime.UtcNow;
                if (wait <= TimeSpan.Zero)
                    return false;
                if (next != null)
                    continue;
                lock (gate)
                {
                    if (timers.Count > 0)
                    {
                        TimeSpan untilTimer = timers.Min(t => t.Due) - DateTime.UtcNow;
                        wait = untilTimer < wait ? untilTimer : wait;
                    }
                }
                // Waits at most 50 ms so that conditions changed by other threads are seen.
                signal.WaitOne(TimeSpan.FromMilliseconds(Math.Clamp(wait.TotalMilliseconds, 0, 50)));
            }
        }

        Action Take()
        {
            lock (gate)
            {
                if (actions.Count > 0)
                    return actions.Dequeue();
                PendingTimer due = timers.Where(t => t.Due <= DateTime.UtcNow).OrderBy(t => t.Due).FirstOrDefault();
                if (due == null)
                    return null;
                timers.Remove(due);
                return () =>
                {
                    if (due.Callback())
                        AddTimer(due.Interval, due.Callback);
                };
            }
        }
    }
}

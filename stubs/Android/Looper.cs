// Stands in for Android's main Looper (Android.OS.Looper with its Handler): the one UI thread of the app.
// Callbacks run in order on that thread; the app's process is the SynchronizationContext there, so `await`
// continuations come back to it, and it counts the async void methods in flight and the delays the app
// waits on (Task.Delay started on this thread) so a driver can wait until the app is idle. A fresh start of the app is a new process: what the old one still had running
// or waiting is gone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly object gate = new object();
        int pending;      // callbacks queued or running
        int operations;   // work counted by the platform itself (animation frames)
        Process process;
        readonly HashSet<int> delays = new HashSet<int>();   // ids of the Task.Delay tasks started on this thread and not ended
        readonly DelayListener delayListener;

        public Thread Thread { get; }

        /// <summary>Exceptions that escaped a callback (on a phone: the app crashed).</summary>
        public ConcurrentQueue<Exception> Crashes { get; } = new ConcurrentQueue<Exception>();

        /// <summary>Set by the host: true while the app waits for the user (an alert is open), which counts as idle.</summary>
        public Func<bool> WaitingForUser { get; set; } = () => false;

        Looper()
        {
            process = new Process(this);
            DelayListener.Looper = this;
            delayListener = new DelayListener();
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public static Looper MyLooper() => Thread.CurrentThread == MainLooper.Thread ? MainLooper : null;

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        void Loop()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                SynchronizationContext.SetSynchronizationContext(process);
                try { action(); }
                catch (Exception e)
                {
                    Crashes.Enqueue(e);
                    Console.Error.WriteLine("main looper: " + e);
                }
                lock (gate) { pending--; Monitor.PulseAll(gate); }
            }
        }

        public void Post(Action action)
        {
            lock (gate) pending++;
            queue.Add(action);
        }

        public void PostDelayed(Action action, TimeSpan delay)
        {
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); Post(action); }, null, delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Work the platform itself keeps running (animation frames) begins: the app is busy until it completes.</summary>
        public void OperationStarted() { lock (gate) operations++; }

        public void OperationCompleted() { lock (gate) { operations--; Monitor.PulseAll(gate); } }

        /// <summary>
        /// The app's process on this thread: its SynchronizationContext, counting the async void methods in flight.
        /// Once a new process replaced it, what it still posts is dropped, as a killed process does no more.
        /// </summary>
        sealed class Process : SynchronizationContext
        {
            readonly Looper looper;
            internal int operations;

            public Process(Looper looper) { this.looper = looper; }

            public override void Post(SendOrPostCallback d, object state)
            {
                if (looper.process == this)
                    looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state) => looper.Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() { lock (looper.gate) operations++; }

            public override void OperationCompleted() { lock (looper.gate) { operations--; Monitor.PulseAll(looper.gate); } }
        }

        /// <summary>A fresh start of the app: a new process, without the async methods the old one left waiting.</summary>
        public void NewProcess()
        {
            lock (gate)
            {
                process = new Process(this);
                delays.Clear();
            }
        }

        /// <summary>
        /// Hears the runtime's task causality events: a Task.Delay that begins on the main thread is pending work until it
        /// ends (its continuation is posted here before the end is traced, so no idle moment falls between).
        /// </summary>
        sealed class DelayListener : EventListener
        {
            const int OperationBegin = 14, OperationEnd = 15;
            const EventKeywords AsyncCausalityOperation = (EventKeywords)8;
            internal static Looper Looper;

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Threading.Tasks.TplEventSource")
                    EnableEvents(source, EventLevel.Informational, AsyncCausalityOperation);
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                var looper = Looper;
                if (looper == null || e.Payload == null || e.Payload.Count < 2)
                    return;
                if (e.EventId == OperationBegin && looper.IsCurrentThread && e.Payload[1] as string == "Task.Delay")
                    lock (looper.gate) looper.delays.Add((int)e.Payload[0]);
                else if (e.EventId == OperationEnd)
                    lock (looper.gate)
                        if (looper.delays.Remove((int)e.Payload[0]))
                            Monitor.PulseAll(looper.gate);
            }
        }

        bool Idle() => delays.Count == 0 && pending == 0 && (operations + process.operations == 0 || WaitingForUser());

        /// <summary>Runs the action on this thread and waits for it; its exception is rethrown to the caller.</summary>
        public void Run(Action action)
        {
            if (IsCurrentThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        /// <summary>No callback queued or running, no delay of the app's running, and no async void method in flight unless the app waits for the user.</summary>
        public bool IsIdle
        {
            get { lock (gate) return Idle(); }
        }

        /// <summary>Waits until IsIdle; false when the timeout passed first.</summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            if (IsCurrentThread)
                throw new InvalidOperationException("WaitIdle on the main thread would never return.");
            var end = DateTime.UtcNow + timeout;
            lock (gate)
            {
                while (!Idle())
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    // WaitingForUser changes without a pulse, so look again now and then.
                    Monitor.Wait(gate, left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
                }
                return true;
            }
        }

        /// <summary>Runs the action on this thread, then waits until the app is idle.</summary>
        public bool RunAndWaitIdle(Action action, TimeSpan timeout)
        {
            Run(action);
            return WaitIdle(timeout);
        }
    }
}

// Stand-in for the platform's UI thread: one thread that runs, in order, what is posted to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DraveRen.Platform
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;

        /// <summary>Exceptions that escaped to the loop (async void handlers), oldest first.</summary>
        public readonly List<Exception> Unhandled = new List<Exception>();

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            Invoke(() => { d(state); return true; });
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (d, state) in queue.GetConsumingEnumerable())
            {
                try { d(state); }
                catch (Exception e) { lock (Unhandled) Unhandled.Add(e); Console.Error.WriteLine(e); }
            }
        }

        /// <summary>Runs a function on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrent) return f();
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ => { try { tcs.SetResult(f()); } catch (Exception e) { tcs.SetException(e); } }, null);
            return tcs.Task.GetAwaiter().GetResult();
        }

        /// <summary>Starts an async function on the UI thread and waits until it ends.</summary>
        public void Run(Func<Task> f, int seconds = 30)
        {
            var task = Invoke(f);
            if (!task.Wait(TimeSpan.FromSeconds(seconds)))
                throw new TimeoutException("UI action still running after " + seconds + " s");
            task.GetAwaiter().GetResult();
        }

        /// <summary>Waits until a condition, read on the UI thread, holds.</summary>
        public void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!Invoke(condition))
            {
                if (DateTime.Now > end) throw new TimeoutException("Condition not met in " + seconds + " s");
                Thread.Sleep(25);
            }
        }
    }
}

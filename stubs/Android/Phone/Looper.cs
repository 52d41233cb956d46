// Part of the phone stand-in: the phone's main thread, one looper thread with its
// SynchronizationContext, as Android's main looper.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PhoneStandIn
{
    public sealed class Looper : SynchronizationContext, Java.Util.Concurrent.IExecutor
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        internal Looper(System.Globalization.CultureInfo culture)
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main", CurrentCulture = culture, CurrentUICulture = culture };
            thread.Start();
        }

        /// <summary>What the app threw on the main thread; on a phone each would end the app.</summary>
        public ConcurrentQueue<Exception> Crashes { get; } = new ConcurrentQueue<Exception>();

        public bool IsCurrent => Thread.CurrentThread == thread;

        public void Execute(Action command)
        {
            // After Quit, work is dropped without a sign here, whereas Android's Handler.post
            // returns false.
            if (!queue.IsAddingCompleted)
                queue.Add(command);
        }

        public override void Post(SendOrPostCallback d, object state) => Execute(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the work on the main thread and waits for it.</summary>
        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Execute(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(30)))
                    throw new TimeoutException("the main thread did not answer");
            }
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
            return result;
        }

        internal void Quit() => queue.CompleteAdding();

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Crashes.Enqueue(e);
                    Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
                }
            }
        }
    }
}

// Part of the phone-platform stand-in: the UI thread's dispatcher, one thread that runs the
// queued work in order, with its timers.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace MauiHost;

class HostDispatcherProvider : IDispatcherProvider
{
    public static readonly HostDispatcher Dispatcher = new();
    /// <summary>
    /// The UI dispatcher on any thread; MAUI gives null on a thread without one.
    /// </summary>
    public IDispatcher GetForCurrentThread() => Dispatcher;
}

class HostDispatcher : IDispatcher
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly Thread thread;

    public HostDispatcher()
    {
        thread = new Thread(() =>
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // Exceptions are printed and the loop continues; on a phone they would end the
                // app.
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
        }) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new HostDispatcherTimer(this);
}

class HostDispatcherTimer : IDispatcherTimer
{
    private readonly HostDispatcher dispatcher;
    private Timer timer;

    public HostDispatcherTimer(HostDispatcher dispatcher) => this.dispatcher = dispatcher;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer != null;
    public event EventHandler Tick;

    public void Start()
    {
        Stop();
        timer = new Timer(_ => dispatcher.Dispatch(() =>
        {
            if (!IsRunning) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }
}

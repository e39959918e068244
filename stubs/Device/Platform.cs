// Device stand-in: loads the app as a phone platform would and takes taps as typed lines (no phone exists here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LearnAzure204.Device
{
    /// <summary>The one main (UI) thread and its queue; timers post onto it.</summary>
    public sealed class MainQueue
    {
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(150);
        // An async void handler still running (e.g. awaiting a local HTTP call) holds the device
        // this long after the last queued action before the screen is printed anyway.
        static readonly TimeSpan PendingCap = TimeSpan.FromMilliseconds(2000);
        static readonly TimeSpan WaitCap = TimeSpan.FromSeconds(10);

        readonly object _lock = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<(DateTime Due, Timer Timer)> _timers = new List<(DateTime, Timer)>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        TimeSpan _lastActivity;
        bool _busy;
        internal int PendingOperations;
        readonly Action<Exception> _onError;

        public Thread Thread { get; }

        public MainQueue(Action<Exception> onError)
        {
            _onError = onError;
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == Thread;

        public void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Runs a function on the main thread and returns its result (exceptions go to the caller).</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_lock)
            {
                (DateTime, Timer) entry = default;
                var timer = new Timer(_ => Post(() =>
                {
                    lock (_lock) _timers.Remove(entry);
                    if (callback()) StartTimer(interval, callback);
                }));
                entry = (DateTime.UtcNow + interval, timer);
                _timers.Add(entry);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext(this));
            while (true)
            {
                Action action;
                lock (_lock)
                {
                    while (_queue.Count == 0) Monitor.Wait(_lock);
                    action = _queue.Dequeue();
                    _busy = true;
                }
                try { action(); }
                catch (Exception ex) { _onError(ex); }
                finally
                {
                    lock (_lock)
                    {
                        _busy = false;
                        _lastActivity = _clock.Elapsed;
                    }
                }
            }
        }

        bool IsIdle(bool userPrompted)
        {
            lock (_lock)
            {
                if (_busy || _queue.Count > 0) return false;
                var idleFor = _clock.Elapsed - _lastActivity;
                if (idleFor < Quiet) return false;
                var soon = DateTime.UtcNow + Quiet;
                if (_timers.Any(t => t.Due <= soon)) return false;
                return Volatile.Read(ref PendingOperations) <= 0 || userPrompted || idleFor >= PendingCap;
            }
        }

        /// <summary>Waits (off the main thread) until the queue has been idle a moment.</summary>
        public void WaitIdle(Func<bool> userPrompted)
        {
            var start = _clock.Elapsed;
            while (!IsIdle(userPrompted()) && _clock.Elapsed - start < WaitCap)
                Thread.Sleep(10);
        }
    }

    /// <summary>Posts to the main queue, so awaits come back to the main thread.</summary>
    sealed class MainContext : SynchronizationContext
    {
        readonly MainQueue _queue;
        public MainContext(MainQueue queue) { _queue = queue; }
        public override void Post(SendOrPostCallback d, object state) => _queue.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => _queue.Invoke(() => { d(state); return 0; });
        public override void OperationStarted() => Interlocked.Increment(ref _queue.PendingOperations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _queue.PendingOperations);
        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class PhonePlatformServices : IPlatformServices
    {
        readonly MainQueue _queue;
        readonly Action<string> _note;

        public PhonePlatformServices(MainQueue queue, Action<string> note, string platform)
        {
            _queue = queue;
            _note = note;
            RuntimePlatform = platform;
        }

        public string RuntimePlatform { get; }
        public bool IsInvokeRequired => !_queue.IsMainThread;
        /// <summary>
        /// The theme is always Light here, whereas a real Xamarin.Forms platform reports the
        /// device's current light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _queue.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => _queue.StartTimer(interval, callback);
        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Opening a URI only passes an "open:" line to the note callback here, while a real
        /// platform hands the URI to the system to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => _note("open: " + uri);
        public void QuitApplication() => Environment.Exit(0);
        /// <summary>
        /// Every view measures as zero by zero here, unlike a real platform, which measures the
        /// native control within the given width and height constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));
        /// <summary>
        /// User storage always throws NotImplementedException here, whereas real platforms return
        /// an isolated storage file for the app.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotImplementedException();

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var bytes = await client.GetByteArrayAsync(uri, cancellationToken);
            return new MemoryStream(bytes);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 20,
            NamedSize.Body => 16,
            NamedSize.Header => 14,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14,
        };
    }

    /// <summary>No frames here: with the system ticker off, animations jump to their end.</summary>
    sealed class PhoneTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    sealed class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Screen size and scaling are fixed at 1080 by 1920 pixels with factor 3, while a real
        /// DeviceInfo reports the actual display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

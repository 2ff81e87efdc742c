// Stand-in for the phone's platform (the Android or iOS project that would host the app): the UI
// thread as one main-thread loop, the Xamarin.Forms platform services and system resources, and a
// count of the HTTP requests in flight, which the host waits for before it prints the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuariDex.Host
{
    /// <summary>
    /// The phone's UI thread: runs posted work in order on one thread, so awaits started on it
    /// resume on it. Counts the async void operations (event handlers, commands) still running.
    /// </summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int pending, operations;
        long lastActivity;

        public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();
        public Action AfterEach;

        public MainLoop()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;
        public bool Idle => Volatile.Read(ref pending) == 0;
        public int Operations => Volatile.Read(ref operations);
        public TimeSpan Quiet => Stopwatch.GetElapsedTime(Math.Max(Interlocked.Read(ref lastActivity), HttpWatch.LastChange));

        public override void Post(SendOrPostCallback work, object state)
        {
            Interlocked.Increment(ref pending);
            Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());
            try { queue.Add((work, state)); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref pending); }
        }

        public override void Send(SendOrPostCallback work, object state) => Invoke(() => { work(state); return 0; });
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs func on the loop and waits for its result; its exception is thrown here.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null);
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("the main thread is blocked");
            }
            error?.Throw();
            return result;
        }

        /// <summary>Ends the loop; work that the old app posts later is dropped.</summary>
        public void Stop() => queue.CompleteAdding();

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (work, state) in queue.GetConsumingEnumerable())
            {
                Run(() => work(state));
                Run(AfterEach);
                Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());
                Interlocked.Decrement(ref pending);
            }
        }

        void Run(Action action)
        {
            try { action?.Invoke(); }
            catch (Exception e) { Errors.Enqueue(e); }
        }
    }

    /// <summary>Counts the HttpClient requests in flight through the handler's diagnostic events.</summary>
    static class HttpWatch
    {
        static int inFlight;
        static long lastChange;
        static IDisposable subscription;

        public static int InFlight => Volatile.Read(ref inFlight);
        public static long LastChange => Interlocked.Read(ref lastChange);

        public static void Start()
        {
            subscription ??= DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        Interlocked.Add(ref inFlight, e.Key == "System.Net.Http.Request" ? 1 : -1);
                        Interlocked.Exchange(ref lastChange, Stopwatch.GetTimestamp());
                    }), name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }));
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) => this.next = next;
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    /// <summary>Xamarin.Forms' device services (what Forms.Init installs on a phone).</summary>
    sealed class Platform : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;
        readonly HashSet<Timer> timers = new HashSet<Timer>();

        public Platform(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => !loop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new LoopTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new CacheFolder();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        // No browser to hand an address to, and the host, not the app, decides when to stop.
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { }

        // Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => new double[] { 14, 10, 12, 16, 20, 16, 24, 24, 20, 12 }[(int)size];

        /// <summary>The callback runs on the loop after each interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (timers) { timers.Remove(timer); timer.Dispose(); }
            }, null));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            lock (timers) { foreach (var timer in timers) timer.Dispose(); timers.Clear(); }
        }

        /// <summary>Animation frames, 60 a second, on the loop.</summary>
        sealed class LoopTicker : Ticker
        {
            readonly MainLoop loop;
            Timer timer;
            public LoopTicker(MainLoop loop) => this.loop = loop;
            protected override void EnableTimer() => timer = new Timer(_ => loop.Post(__ => SendSignals(16), null), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }

    /// <summary>UriImageSource's image cache, in a folder of the temp directory.</summary>
    sealed class CacheFolder : IIsolatedStorageFile
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "quaridex-image-cache");
        string Full(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>The system resources that Application asks for: none on the host.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

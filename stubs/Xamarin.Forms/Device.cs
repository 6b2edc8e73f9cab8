// Part of the Xamarin.Forms stand-in: Device (main thread, timers, opened uris, platform answers) and DependencyService.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms
{
    public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        // Host hook: every uri the app asked the phone to open.
        public static readonly List<Uri> OpenedUris = new List<Uri>();

        public static string RuntimePlatform { get { return Android; } }
        public static TargetPlatform OS { get { return TargetPlatform.Android; } }

        // There is no separate UI thread here: the action runs at once.
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        // Calls the callback every interval, on a thread-pool thread, until it returns false.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (timers)
                    timers.Remove(timer);
                timer.Dispose();
            });
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public static void OpenUri(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
        }

        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
        {
            return Android;
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    // Registered implementations; Get answers one shared instance per registration, made on the first Get.
    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class
        {
            Register(typeof(T), typeof(T));
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            Register(typeof(T), typeof(TImpl));
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (gate)
            {
                implementations[typeof(T)] = instance.GetType();
                instances[typeof(T)] = instance;
            }
        }

        static void Register(Type key, Type implementation)
        {
            lock (gate)
            {
                implementations[key] = implementation;
                instances.Remove(key);
            }
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (gate)
            {
                Type key = typeof(T);
                if (!implementations.ContainsKey(key))
                {
                    key = null;
                    foreach (var pair in implementations)
                        if (typeof(T).IsAssignableFrom(pair.Value))
                        {
                            key = pair.Key;
                            break;
                        }
                    if (key == null)
                        return null;
                }
                if (fetchTarget == DependencyFetchTarget.NewInstance)
                    return (T)Activator.CreateInstance(implementations[key]);
                object instance;
                if (!instances.TryGetValue(key, out instance))
                {
                    instance = Activator.CreateInstance(implementations[key]);
                    instances[key] = instance;
                }
                return (T)instance;
            }
        }
    }
}

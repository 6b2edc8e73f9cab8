// Part of the Xamarin.Forms stand-in: Device (timers, opened uris, platform answers) and DependencyService.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xamarin.Forms
{
    public static class Device
    {
        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        // Host hook: every uri the app asked the phone to open.
        public static readonly List<Uri> OpenedUris = new List<Uri>();

        // Calls the callback every interval, on a thread-pool thread, until it returns false.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Xamarin.Forms calls this callback on the UI thread rather than on a pool thread as
            // here.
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
            // This stub always gives the Android value, while Xamarin.Forms picks the value for
            // the platform it runs on.
            return Android;
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }
    }

    /// <summary>
    /// This stub has only GlobalInstance; Xamarin.Forms also has NewInstance, and its
    /// DependencyService finds classes marked with the Dependency assembly attribute, which this
    /// stub never scans.
    /// </summary>
    public enum DependencyFetchTarget { GlobalInstance }

    // Registered implementations; Get answers one shared instance per registration, made on the first Get.
    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            Register(typeof(T), typeof(TImpl));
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
                    return null;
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

// Stand-in for the Microsoft.Azure.Mobile (Mobile Center) SDK: starting the services, and the
// analytics events the app sends. Nothing leaves this machine: each call is recorded and printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Azure.Mobile
{
    public static class MobileCenter
    {
        static readonly List<Type> started = new List<Type>();

        public static bool Configured { get; private set; }

        public static IReadOnlyList<Type> StartedServices
        {
            get
            {
                lock (started)
                {
                    return started.ToArray();
                }
            }
        }

        public static void Start(string appSecret, params Type[] services)
        {
            lock (started)
            {
                Configured = true;
                started.AddRange(services.Where(s => !started.Contains(s)));
            }

            Console.WriteLine($"[MobileCenter] Start {string.Join(", ", services.Select(s => s.Name))}");
        }
    }
}

namespace Microsoft.Azure.Mobile.Analytics
{
    public class TrackedEvent
    {
        public TrackedEvent(string name, IDictionary<string, string> properties)
        {
            Name = name;
            Properties = properties == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(properties);
        }

        public string Name { get; }

        public IReadOnlyDictionary<string, string> Properties { get; }
    }

    public static class Analytics
    {
        static readonly List<TrackedEvent> events = new List<TrackedEvent>();

        /// <summary>
        /// Every event tracked so far, oldest first.
        /// </summary>
        public static IReadOnlyList<TrackedEvent> Events
        {
            get
            {
                lock (events)
                {
                    return events.ToArray();
                }
            }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var tracked = new TrackedEvent(name, properties);
            lock (events)
            {
                events.Add(tracked);
            }

            var shown = string.Join(", ", tracked.Properties.Select(p => $"{p.Key}={p.Value}"));
            Console.WriteLine($"[Analytics] {name} {shown}".TrimEnd());
        }
    }
}

namespace Microsoft.Azure.Mobile.Crashes
{
    /// <summary>
    /// The crash reporting service; the app only names it when starting Mobile Center.
    /// </summary>
    public static class Crashes
    {
    }
}

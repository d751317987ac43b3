// Stand-in for the Com.OneSignal package: the push-notification start. No push service here, so
// the start is recorded and printed.
using System;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal.Abstractions
{
    public interface IOneSignal
    {
        string AppId { get; }

        bool Started { get; }

        IOneSignalBuilder StartInit(string appId);
    }

    public interface IOneSignalBuilder
    {
        void EndInit();
    }
}

namespace Com.OneSignal
{
    public static class OneSignal
    {
        public static IOneSignal Current { get; } = new RecordedOneSignal();
    }

    class RecordedOneSignal : IOneSignal, IOneSignalBuilder
    {
        public string AppId { get; private set; }

        public bool Started { get; private set; }

        public IOneSignalBuilder StartInit(string appId)
        {
            AppId = appId;
            return this;
        }

        public void EndInit()
        {
            Started = true;
            Console.WriteLine($"[OneSignal] Started for app {AppId}");
        }
    }
}

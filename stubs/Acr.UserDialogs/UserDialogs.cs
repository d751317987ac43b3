// Stand-in for the Acr.UserDialogs package: the loading indicator and the toasts the app shows.
// No screen here, so each call is recorded and printed.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();

        void Toast(string message, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new RecordedUserDialogs();
    }

    /// <summary>
    /// Records what the app shows: whether the loading indicator is up, and every toast.
    /// </summary>
    public class RecordedUserDialogs : IUserDialogs
    {
        readonly object gate = new object();
        readonly List<string> toasts = new List<string>();

        public bool IsLoading { get; private set; }

        public IReadOnlyList<string> Toasts
        {
            get
            {
                lock (gate)
                {
                    return toasts.ToArray();
                }
            }
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            IsLoading = true;
            Console.WriteLine($"[UserDialogs] ShowLoading {title}".TrimEnd());
        }

        public void HideLoading()
        {
            IsLoading = false;
            Console.WriteLine("[UserDialogs] HideLoading");
        }

        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            lock (gate)
            {
                toasts.Add(message);
            }

            Console.WriteLine($"[UserDialogs] Toast: {message}");
        }
    }
}

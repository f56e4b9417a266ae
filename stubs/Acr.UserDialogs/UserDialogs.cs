// Stand-in for Acr.UserDialogs, which no registry here serves: the two dialogs the app calls,
// shown on the stand-in phone's screen (standard output) as one line each.
using System;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>Shows a loading dialog until the returned object is disposed.</summary>
        public IDisposable Loading(string title, Action onCancel, string cancelText, bool show)
        {
            var dialog = new LoadingDialog(title);
            if (show)
            {
                Console.WriteLine("loading: " + title);
            }
            return dialog;
        }

        public void Toast(string message)
        {
            Console.WriteLine("toast: " + message);
        }

        class LoadingDialog : IDisposable
        {
            readonly string title;
            bool closed;

            public LoadingDialog(string title) { this.title = title; }

            public void Dispose()
            {
                if (!closed)
                {
                    closed = true;
                    Console.WriteLine("loading closed: " + title);
                }
            }
        }
    }
}

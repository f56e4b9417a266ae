// Stand-in for the parts of Xamarin.Essentials the app calls. The served 1.8.1 throws
// NotImplementedInReferenceAssemblyException for each of them off a phone, so this stand-in does
// their work here: storage in files under the user's data folder, and the composers and the
// clipboard shown on the stand-in phone's screen (standard output). Nothing is sent from here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public static class AppInfo
    {
        /// <summary>The version of the assembly that asks, which is the app's.</summary>
        public static string VersionString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Assembly.GetCallingAssembly().GetName().Version.ToString(3); }
        }
    }

    public static class VersionTracking
    {
        /// <summary>Records the running version in the list of versions this user has run.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Track()
        {
            var version = Assembly.GetCallingAssembly().GetName().Version.ToString(3);
            var history = SecureStorage.Read("VersionTracking.versions") ?? "";
            if (Array.IndexOf(history.Split('|'), version) < 0)
            {
                SecureStorage.Write("VersionTracking.versions", history == "" ? version : history + "|" + version);
            }
        }
    }

    public static class SecureStorage
    {
        /// <summary>One file a key, under the user's data folder ($XDG_DATA_HOME on Linux).</summary>
        static string PathOf(string key)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "meltaza", "securestorage");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Uri.EscapeDataString(key));
        }

        internal static string Read(string key)
        {
            var path = PathOf(key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        internal static void Write(string key, string value) => File.WriteAllText(PathOf(key), value);

        public static Task<string> GetAsync(string key) => Task.FromResult(Read(key));

        public static Task SetAsync(string key, string value)
        {
            Write(key, value);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine("clipboard: " + text);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine("mail: to " + string.Join(", ", message.To ?? new List<string>()) + " / subject " + message.Subject + " / body " + OneLine(message.Body));
            return Task.CompletedTask;
        }

        internal static string OneLine(string text) => (text ?? "").Replace("\r", "").Replace("\n", " | ");
    }

    public class SmsMessage
    {
        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            Recipients = new List<string>(recipients);
        }

        public string Body { get; set; }
        public List<string> Recipients { get; set; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Console.WriteLine("sms: to " + string.Join(", ", message.Recipients) + " / " + Email.OneLine(message.Body));
            return Task.CompletedTask;
        }
    }
}

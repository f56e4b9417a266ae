using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Host;
using Plugin.InAppBilling;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace meltaza.Tests
{
    /// <summary>
    /// One run of the app on the stand-in phone, against the stand-in directory (started by the
    /// README's test command), with a data folder of its own.
    /// </summary>
    public class AppSession
    {
        public const string User = "cn=alice";
        public const string Password = "Secret-123";

        public readonly Phone Phone = new Phone();
        public string Screen;

        public AppSession(string dataFolder = null, InAppBillingPurchase owned = null)
        {
            // On Linux, .NET takes LocalApplicationData from XDG_DATA_HOME, so this picks the
            // folder where stored data lives. Passing an earlier session's folder makes a new
            // session see what that session stored.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder ?? NewDataFolder());
            // The previous test's connection is closed before the field is cleared, so no open
            // connection carries into this run.
            if (App.Connection != null && App.Connection.Connected)
            {
                App.Connection.Disconnect();
            }
            App.Connection = null;
            App.LoginViewModel = null;
            // Empty strings stand for "nothing bought"; a restored Complete purchase turns them
            // into "Ts" and "TsComplete".
            App.isPurchased = "";
            App.isPurchasedComplete = "";
            CrossInAppBilling.Current.ClearOwnedPurchases();
            if (owned != null)
            {
                // The purchase is in place before Phone.Start, so whatever the app checks at start
                // already sees it as owned.
                CrossInAppBilling.Current.GiveOwnedPurchase(owned);
            }
            Screen = Phone.Start();
        }

        public static string NewDataFolder() => Directory.CreateTempSubdirectory("meltaza-tests-").FullName;

        public static InAppBillingPurchase Complete() =>
            new InAppBillingPurchase { ProductId = "com.renmenex.meltaza.removeadcomplete", PurchaseToken = "token-1", State = PurchaseState.Purchased };

        /// <summary>Runs the commands in order and returns the last screen.</summary>
        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                Screen = Phone.Do(command);
                // The check runs after every command, so a sequence stops at the first command
                // that fails, not at the end.
                Assert.DoesNotContain("app error", Screen);
                Assert.DoesNotContain("unknown command", Screen);
            }
            return Screen;
        }

        /// <summary>
        /// The mode is the name of the login page's radio button to check; by default it signs in
        /// with the correct password.
        /// </summary>
        public string SignIn(string mode = "rbSimplePlain", string password = Password) =>
            Do("type txtUsername " + User, "type txtPassword " + password, "type txtHost localhost", "check " + mode, "tap Login");

        /// <summary>
        /// Row 0 is the first result in the list.
        /// </summary>
        public string OpenComputer(string text, int row = 0) =>
            Do("type SearchBar " + text, "search", "select " + row);

        /// <summary>The stand-in directory, started again with its data loaded fresh.</summary>
        public static void RestartDirectory()
        {
            var root = AppContext.BaseDirectory;
            // Walks up one folder at a time from the test output folder until it reaches the
            // folder that holds meltaza.sln.
            while (!File.Exists(Path.Combine(root, "meltaza.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // Runs stubs/directory/start with bash and waits for it; any exit code other than 0
            // fails the test.
            using var start = Process.Start("bash", Path.Combine(root, "stubs", "directory", "start"));
            start.WaitForExit();
            Assert.Equal(0, start.ExitCode);
        }

        /// <summary>
        /// Gives the last trimmed line with that start, or null; Line(screen, "==") gives the
        /// header of the page shown last.
        /// </summary>
        public static string Line(string screen, string start) =>
            screen.Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.StartsWith(start));
    }
}

/*
 * These tests cover creating, editing, ordering and deleting connection profiles through the
 * profile pages. They also check that profiles kept in the data folder fill the login page in a
 * later session. Create taps through the create form, and Rows reads the profile names off the
 * list screen. The last test writes profiles straight through AddProfileViewModel.saveProfiles,
 * after setting XDG_DATA_HOME. The app started on the same folder then reads those profiles.
 */
using System;
using System.Linq;
using meltaza.Models;
using meltaza.ViewModels;
using Xunit;

namespace meltaza.Tests
{
    /// <summary>Connection profiles.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// Create expects the profile list page to be open, and tapping Add Profile takes the app
        /// back to that list.
        /// </summary>
        static void Create(AppSession session, string name, string mode, string user = AppSession.User, string host = "localhost") =>
            session.Do("tap Create profile", "type PName " + name, "type PUserName " + user, "type PPassword " + AppSession.Password,
                "type PHost " + host, "check " + mode, "tap Add Profile");

        [Fact]
        public void AProfilePersistsAndFillsTheLoginPage()
        {
            // The same data folder is given to both sessions, so the restarted one reads the
            // stored profiles.
            var data = AppSession.NewDataFolder();
            var session = new AppSession(data);
            session.Do("tap +");
            Create(session, "Office", "rbDigestPlain");
            Create(session, "Lab", "rbSimpleSSL", "cn=bob", "lab.test");
            // Picking index 1 on the login page must fill the fields from Lab's profile, including
            // its host.
            Assert.Contains("entry txtHost: lab.test", session.Do("back", "pick profilesPicker 1"));
            Assert.Contains("picked: Lab", session.Screen);

            var restarted = new AppSession(data);
            var screen = restarted.Screen;
            // On a restart the first stored profile is picked and fills the fields, including
            // Office's digest-plain mode.
            Assert.Contains("picker profilesPicker: Office | Lab; picked: Office", screen);
            Assert.Contains("entry txtUsername: cn=alice", screen);
            Assert.Contains("entry txtHost: localhost", screen);
            Assert.Contains("(x) Plain rbDigestPlain", screen);
            Assert.Contains("picked: Lab", restarted.Do("pick profilesPicker 1"));

            // Editing any filled field drops the pick back to the placeholder.
            Assert.Contains("picked: Select a profile", restarted.Do("type txtHost 127.0.0.1"));
            // Picking Office again and logging in must connect with the credentials stored in the
            // profile.
            Assert.Contains("(ComputersPage)", restarted.Do("pick profilesPicker 0", "tap Login"));
            Assert.True(App.Connection.Connected);
        }

        [Fact]
        public void CreatingAlertsForMissingFieldsAndATakenName()
        {
            var session = new AppSession();
            session.Do("tap +", "tap Create profile");

            // The fields are checked in this order: name, then username, then host. "Okay" closes
            // each alert.
            Assert.Contains("ALERT Error: Please type a profile name.", session.Do("tap Add Profile"));
            Assert.Contains("ALERT Error: Please type a username.", session.Do("answer Okay", "type PName Office", "tap Add Profile"));
            Assert.Contains("ALERT Error: Please type a host address.", session.Do("answer Okay", "type PUserName cn=alice", "tap Add Profile"));
            // The profile is added without a password ever being typed, so the password field is
            // not required.
            Assert.Contains("(ProfilePage)", session.Do("answer Okay", "type PHost localhost", "tap Add Profile"));
            Create(session, "Office", "rbSimpleSSL");
            Assert.Contains("ALERT Error: The profile name already exists.", session.Screen);
        }

        [Fact]
        public void EditingRefusesATakenNameAndKeepsTheMode()
        {
            var session = new AppSession();
            session.Do("tap +");
            Create(session, "Office", "rbSimplePlain");
            Create(session, "Lab", "rbSimpleSSL");

            // The number after "..." counts from 1, so "... 2" opens the menu of the second
            // profile, Lab.
            var edit = session.Do("tap ... 2", "answer Edit");
            // Lab was created with rbSimpleSSL, which the edit page shows on its own radio button,
            // RadioButtonSSL.
            Assert.Contains("(x) SSL RadioButtonSSL", edit);
            Assert.Contains("ALERT Error: There is already a profile with that name", session.Do("type CellTitle Office", "tap Save"));

            // Choosing MD5 changes only the authentication. SSL is kept, so the login page shows
            // digest over SSL (rbDigestSSL).
            Assert.Contains("toast: Changes saved", session.Do("answer OK", "type CellTitle Lab 2", "check RadioButtonMD5", "tap Save"));
            var login = session.Do("back", "back", "pick profilesPicker 1");
            Assert.Contains("picked: Lab 2", login);
            Assert.Contains("(x) SSL rbDigestSSL", login);
            // The other profile, Office, must come through the edit unchanged.
            Assert.Contains("picked: Office", session.Do("pick profilesPicker 0"));
            Assert.Contains("(x) Plain rbSimplePlain", session.Screen);
        }

        [Fact]
        public void DeleteSetAsDefaultAndTheTenProfilesLimit()
        {
            var session = new AppSession();
            session.Do("tap +");
            foreach (var name in new[] { "P1", "P2", "P3" })
            {
                Create(session, name, "rbSimplePlain");
            }

            var reordered = session.Do("tap ... 3", "answer Set as default", "back", "tap +");
            // "Set as default" moves the tapped profile to the top, and the other profiles keep
            // their order.
            Assert.Equal(new[] { "P3", "P2", "P1" }, Rows(reordered));
            // Deleting "... 2" removes P2, the second profile after the reorder.
            Assert.Equal(new[] { "P3", "P1" }, Rows(session.Do("tap ... 2", "answer Delete", "back", "tap +")));

            for (int i = 4; i <= 11; i++)
            {
                Create(session, "P" + i, "rbSimplePlain");
            }
            // Two profiles were left, and P4 to P11 add eight more, which reaches ten.
            Assert.Equal(10, Rows(session.Screen).Length);
            // The limit alert comes when the create page is opened, and its title is empty.
            Assert.Contains("ALERT : Only 10 profiles at the moment", session.Do("tap Create profile"));
        }

        [Fact]
        public void SetAsDefaultMovesTheTappedProfileWhenTwoShareAName()
        {
            var data = AppSession.NewDataFolder();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            var saved = new AddProfileViewModel();
            foreach (var host in new[] { "localhost", "lab.test", "127.0.0.1" })
            {
                // Two profiles are both named Office and differ only in host; Lab sits between
                // them.
                saved.TheProfiles.Add(new ProfileModel { Name = host == "lab.test" ? "Lab" : "Office", UserName = AppSession.User, Host = host });
            }
            saved.saveProfiles();

            // "... 3" taps the second Office, the one with host 127.0.0.1.
            new AppSession(data).Do("tap +", "tap ... 3", "answer Set as default");

            var stored = new AddProfileViewModel();
            stored.getProfiles();
            Assert.Equal(new[] { "127.0.0.1", "lab.test", "localhost" }, stored.TheProfiles.Select(p => p.Host));
        }

        /// <summary>
        /// Takes every "  label: " line from "row 0" on and strips that nine-character prefix.
        /// </summary>
        static string[] Rows(string screen) =>
            screen.Split('\n').SkipWhile(l => !l.StartsWith("row 0")).Where(l => l.StartsWith("  label: ")).Select(l => l.Substring(9).Trim()).ToArray();
    }
}

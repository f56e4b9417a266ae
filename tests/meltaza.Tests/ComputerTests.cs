using System;
using System.Linq;
using Novell.Directory.Ldap;
using Xamarin.Forms;
using Xunit;

namespace meltaza.Tests
{
    /// <summary>Search, details, LAPS expiry, password actions, attributes.</summary>
    public class ComputerTests
    {
        [Fact]
        public void SearchListsMatchingComputersBySegment()
        {
            var session = new AppSession();
            session.SignIn();

            // Segment 0, which the search starts on, lists enabled computers. DC01 must stay out
            // even though its name contains "C0".
            var enabled = session.Do("type SearchBar C0", "search");
            Assert.Contains("label: PC01", enabled);
            Assert.Contains("label: PC02", enabled);
            Assert.Contains("image: enabled.png", enabled);
            Assert.DoesNotContain("PC03", enabled);
            Assert.DoesNotContain("DC01", enabled);

            // Switching to segment 1 repeats the same search for disabled computers, so PC03 shows
            // up only here and with the disabled image.
            var disabled = session.Do("segment 1");
            Assert.Contains("label: PC03", disabled);
            Assert.Contains("image: disabled.png", disabled);
            Assert.DoesNotContain("PC01", disabled);

            // Search text with filter syntax in it must end in the empty-list label, and Do also
            // checks that no app error appears.
            Assert.Contains("label: No records.", session.Do("segment 0", "type SearchBar *)(cn=", "search"));
            // Clearing the search bar alone empties the list.
            Assert.DoesNotContain("row 0", session.Do("type SearchBar "));
        }

        [Fact]
        public void ARowOpensTheComputersDetails()
        {
            var session = new AppSession();
            session.SignIn();

            var screen = session.OpenComputer("SRV01");

            // The page header joins the computer name and the Password tab's title with " > ".
            Assert.Contains("== SRV01 > Password (ComputersListDetailPage)", screen);
            Assert.Contains("label LblComputerName: SRV01", screen);
            Assert.Contains("label LblDomainType: meltaza.test/Computers/SRV01", screen);
            Assert.Contains("label LblDNSName: srv01.meltaza.test", screen);
            Assert.Contains("label LblComputerDescription: File server", screen);
            Assert.Contains("label LblOSName: Windows Server 2022 Standard", screen);
            Assert.Contains("label LblOSServicePack: Service Pack 1", screen);
            Assert.Contains("image ImgAccountEnabledDisabled: enabled.png", screen);
        }

        [Theory]
        [InlineData("Ablaufdatum in 2 Stunden setzen", 2)]
        [InlineData("Ablaufdatum in 24 Stunden setzen", 24)]
        [InlineData("Ablaufdatum in 3 Tagen setzen", 72)]
        public void MehrSetsTheLapsExpiryForAPayingUser(string choice, int hours)
        {
            var session = new AppSession(owned: AppSession.Complete());
            session.SignIn();
            session.OpenComputer("PC02");

            // Mehr opens the expiry choices, and "Ja" confirms the chosen one.
            var screen = session.Do("tap Mehr", "answer " + choice, "answer Ja");

            var stored = long.Parse(Expiry("PC02"));
            // The expected value is computed after the app has written its own, so the stored
            // value can only be at or below it. With 2 hours, that is the file time of UtcNow + 2
            // h.
            var expected = DateTime.UtcNow.AddHours(hours).ToFileTimeUtc();
            // File time and TimeSpan ticks are both in 100 ns units, so one minute's ticks give
            // the allowed lag.
            Assert.InRange(stored, expected - TimeSpan.FromMinutes(1).Ticks, expected);
            // DateTime.FromFileTime converts to local time, and the label must match that value's
            // default ToString.
            Assert.Contains("label LblLapPWExpired: " + DateTime.FromFileTime(stored), screen);
            Assert.Contains(" | LAPS-Expires: " + DateTime.FromFileTime(stored) + " | ", session.Do("tap Aktionen", "answer LAPS PASSWORD per E-Mail versenden"));
        }

        [Fact]
        public void NeinLeavesTheExpiryAndAnUnpaidUserGetsTheToast()
        {
            var session = new AppSession(owned: AppSession.Complete());
            session.SignIn();
            session.OpenComputer("PC01");
            var before = Expiry("PC01");
            // "Nein" cancels the removal, so the stored value must stay exactly what it was
            // before.
            session.Do("tap Mehr", "answer Ablaufdatum entfernen", "answer Nein");
            Assert.Equal(before, Expiry("PC01"));

            // A new AppSession resets App's static state and clears the owned purchases, so this
            // second user signs in without buying.
            var unpaid = new AppSession();
            unpaid.SignIn();
            unpaid.OpenComputer("PC01");
            Assert.Contains("toast: Bestellen Sie die App", unpaid.Do("tap Mehr"));
            Assert.Contains("toast: Bestellen Sie die App", unpaid.Do("tap Aktionen"));
            // Neither menu's sheet may open for the unpaid user; only the toast appears.
            Assert.DoesNotContain("SHEET", unpaid.Screen);
        }

        [Fact]
        public void AktionenCopiesMailsAndTextsThePassword()
        {
            var session = new AppSession(owned: AppSession.Complete());
            session.SignIn();
            session.OpenComputer("PC01");

            Assert.Contains("clipboard: Xq7!pL2m-Rv9", session.Do("tap Aktionen", "answer LAPS Password kopieren"));
            // The gap after "to" comes from an empty recipient list, which string.Join turns into
            // "". The SMS line below has the same gap.
            Assert.Contains("mail: to  / subject LAPS Password / body LAPS-PWD: Xq7!pL2m-Rv9", session.Do("tap Aktionen", "answer LAPS PASSWORD per E-Mail versenden"));
            Assert.Contains("sms: to  / LAPS-PWD: Xq7!pL2m-Rv9", session.Do("tap Aktionen", "answer LAPS PASSWORD per SMS versenden"));
        }

        [Fact]
        public void TheAttributesTabListsConvertedValuesByName()
        {
            var session = new AppSession();
            session.SignIn();
            session.OpenComputer("PC01");

            var screen = session.Do("tab 1");

            // Each attribute takes three lines from "row 0" on: the row line, the name label and
            // the value label. Substring(7) strips "label: ", so "  label: accountExpires" gives
            // "accountExpires".
            var names = screen.Split('\n').SkipWhile(l => !l.StartsWith("row 0")).Where((l, i) => i % 3 == 1).Select(l => l.Trim().Substring(7)).ToList();
            // The names must already be in the order OrderBy gives with its default string
            // comparison.
            Assert.Equal(names.OrderBy(n => n).ToList(), names);
            Assert.DoesNotContain("objectClass", names);
            Assert.DoesNotContain("servicePrincipalName", names);
            Assert.DoesNotContain("localPolicyFlags", names);
            // A binary SID must be shown in its S-1-5-21-… text form.
            Assert.Contains("label: S-1-5-21-1004336348-1177238915-682003330-1105", screen);
            Assert.Contains("label: None - Account never expires", screen);
            // Dates must be shown as day.month.year with a 24-hour time.
            Assert.Contains("label: 01.01.2024 08:30:00", screen);
            Assert.Contains("label: 01.11.2025 14:15:00", screen);
            Assert.Matches("label: [0-9a-f]{8}-[0-9a-f]{4}-", screen);
        }

        [Fact]
        public void GoingBackSearchesAgain()
        {
            var session = new AppSession();
            session.SignIn();
            // The search page's view model is taken before the details open, so its list can be
            // compared after going back.
            var viewModel = (Meltaza.ComputerSearch.ComputerSearchViewModel)((NavigationPage)App.Current.MainPage).RootPage.BindingContext;
            session.OpenComputer("PC0");
            var shownBefore = viewModel.Computers;

            var screen = session.Do("back");

            Assert.Contains("(ComputersPage)", screen);
            // Going back must put a new Computers collection in place, which shows the search ran
            // again.
            Assert.NotSame(shownBefore, viewModel.Computers);
            Assert.Contains("label: PC02", screen);
        }

        static string Expiry(string computer)
        {
            // Searches the whole subtree under the base for that cn and asks only for the expiry
            // attribute. The name goes into the filter unescaped, so it must hold no filter
            // special characters.
            var results = App.Connection.Search(App.LoginViewModel.BaseSchema, LdapConnection.ScopeSub, "(cn=" + computer + ")", new[] { "ms-Mcs-AdmPwdExpirationTime" }, false, null);
            return results.Next().GetAttributeSet().GetAttribute("ms-Mcs-AdmPwdExpirationTime").StringValue;
        }
    }
}

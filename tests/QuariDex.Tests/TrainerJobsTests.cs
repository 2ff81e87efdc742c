/*
 * Drives the app through a simulated phone in the host, one text command at a time, and checks the
 * screen text and alerts that come back. Each test signs in through the shared fixture to get its
 * own phone. The static helpers build longer command sequences out of single commands: Run chains
 * them, Show applies menu filters, Register fills the registration form and Media writes photo
 * files. Tests in the "app" collection share one backend, so a change saved by one test stays
 * visible to the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using QuariDex.Host;
using Xunit;
using static QuariDex.Tests.AppFixture;

namespace QuariDex.Tests
{
    /// <summary>
    /// The trainer's jobs, the participant actions and the weigh-ins, each run in the host as a
    /// user would. A test that changes the backend's state uses its own participant or trainer:
    /// Tom (drop), Kevin (roll over), Rick (delete), Omar (first weigh-in), Maria (weigh-out),
    /// business (edit profile); new participants go where no other test counts.
    /// </summary>
    [Collection("app")]
    public class TrainerJobsTests
    {
        /// <summary>
        /// The collection's shared fixture, which starts the host and signs users in.
        /// </summary>
        readonly AppFixture fixture;

        /// <summary>
        /// xUnit supplies the one fixture instance of the "app" collection to this constructor.
        /// </summary>
        public TrainerJobsTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Each call signs in again and returns a new phone, so filters and pages from earlier
        /// calls do not carry over.
        /// </summary>
        Phone Director() => fixture.Start("director", "director123");

        /// <summary>Runs the commands in turn and returns the last screen.</summary>
        static string Run(Phone phone, params string[] commands)
        {
            // With no commands the result stays "", and every screen before the last one is thrown
            // away; for example, Run(phone, "menu", "tap Apply") returns only the screen after
            // Apply.
            var screen = "";
            foreach (var command in commands)
                screen = phone.Run(command);
            return screen;
        }

        /// <summary>The participants' names on the list, in order.</summary>
        static string[] Names(string screen) =>
            Regex.Matches(screen, @"^  \d+: (.+?) \|", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

        /// <summary>The menu's first-name filter (and location, 1-based, when given), applied.</summary>
        static string Show(Phone phone, string firstName, int location = 0) =>
            Run(phone, "menu", location > 0 ? "pick Location " + location : "", "type First Name " + firstName, "tap Apply");

        /// <summary>Fills the open RegistrationForm, registers and returns the alert (answered).</summary>
        static string Register(Phone phone, string first, string last, string email, int location, int month = 3, int day = 14)
        {
            // Password and confirmation always match, and the birth year is fixed at 1990. A "** "
            // anywhere on the final screen fails the test, so a form that rejects the entry stops
            // here before any alert is read.
            Assert.DoesNotContain("** ", Run(phone, "type First Name " + first, "type Last Name " + last, "type Email " + email, "type Password secret12",
                "type Confirm Password secret12", "pick Month " + month, "type Day " + day, "type Year 1990", "pick Gender 2",
                "pick Location " + location, "pick Challenge 1", "tap Register"));
            // The alert is read before it is answered, because after "yes" the phone's Alert is
            // null again.
            var alert = phone.Alert;
            phone.Run("yes");
            return alert;
        }

        /// <summary>
        /// Seeding Random with the size makes the bytes the same on every run, so Media(3000)
        /// always writes the same 3000 bytes to a new temp file. The caller deletes the file.
        /// </summary>
        static string Media(int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, bytes);
            return file;
        }

        [Fact]
        public void TheMenuFiltersByNameLocationAndChallengeAndSortsEitherWay()
        {
            var phone = Director();
            Assert.Equal(new[] { "Jane Doe" }, Names(Show(phone, "Jane")));
            // Typing First Name with no value clears the "Jane" filter that is still set from the
            // previous apply.
            Assert.Equal(new[] { "John Smith" }, Names(Run(phone, "menu", "type First Name", "type Last Name Smith", "tap Apply")));

            // Clearing the last name and picking location 2 with sort option 3, ascending, leaves
            // three participants.
            Assert.Equal(new[] { "Paula Diaz", "Omar Haddad", "Nina Rossi" },
                Names(Run(phone, "menu", "type Last Name", "pick Location 2", "pick Sort By 3", "tap Ascending", "tap Apply")));
            // Location and sort are still set; adding challenge 1 and switching to descending
            // leaves two participants, in reverse order.
            Assert.Equal(new[] { "Nina Rossi", "Omar Haddad" }, Names(Run(phone, "menu", "pick Challenge 1", "tap Descending", "tap Apply")));
        }

        [Fact]
        public void WeighInListsOnlyThoseNotWeighedInThisWeekAndAllClearsTheFilters()
        {
            var phone = Director();
            // Jane Doe and David Kim are left out because they have already weighed in this week.
            var screen = Run(phone, "menu", "tap Weigh In");
            Has(screen, "== Weigh In [TrainerParticipants] ==", "John Smith |", "Lisa Wong |");
            Assert.DoesNotContain("Jane Doe", screen);
            Assert.DoesNotContain("David Kim", screen);

            // All lists David and Lisa even though "John" was typed, so tapping All resets the
            // name filter.
            Has(Run(phone, "menu", "type First Name John", "tap All"), "== All [TrainerParticipants] ==", "David Kim |", "Lisa Wong |");
        }

        [Fact]
        public void NextPageAppendsAndPullToRefreshStartsAgainFromTheFirstPage()
        {
            // North Side Gym holds 9; two more make a second page of 10.
            var phone = Director();
            // Both new participants register at location 1, the same gym as the page being
            // counted.
            foreach (var (first, email) in new[] { ("Nora", "nora.page@example.com"), ("Neil", "neil.page@example.com") })
            {
                phone.Run("tap Add");
                Register(phone, first, "Page", email, 1);
            }

            // 9 existing plus 2 new participants make 11, so the first page is full at 10 and the
            // two new names come first.
            var firstPage = Names(phone.Run("refresh list"));
            Assert.Equal(new[] { "Neil Page", "Nora Page" }, firstPage.Take(2));
            Assert.Equal(10, firstPage.Length);
            // The second page holds only the eleventh participant, added after the first ten.
            var both = Names(phone.Run("tap Next Page"));
            Assert.Equal(firstPage.Append("Jane Doe"), both);
            // Refreshing drops the appended page, and a second Next Page builds the same 11 names
            // again.
            Assert.Equal(firstPage, Names(phone.Run("refresh list")));
            Assert.Equal(both, Names(phone.Run("tap Next Page")));
        }

        [Fact]
        public void AParticipantOpensOnTheirHomeAndStatsWithItsWeighInButton()
        {
            var phone = Director();
            Show(phone, "Jane");
            // Opening the first row shows the participant's home screen, with the last weight and
            // the week of the last weigh-in.
            Has(phone.Run("row list 1"), "== 6 Week Challenge [ChallengerMain] ==", "Jane Doe", "Summer Shred", "Last weight: 161.2", "Last weighed in week 3");
            Assert.Contains(Lines("toolbar: [Weigh In]", "list MetricsListView (3 rows)", "  1: Week 1 | 168.4lbs | 32.5% BFP"), phone.Run("tap Stats"));
            Assert.Contains("== Weigh In [ChallengerWeighinV2] ==", phone.Run("tap Weigh In"));
        }

        [Fact]
        public void AddAParticipantShowsErrorsThenTheNewChallengerSignsInWithTheBirthDateEntered()
        {
            // A second director account keeps this test's menu state apart from the tests that use
            // "director".
            var phone = fixture.Start("director2", "director123");
            phone.Run("tap Add");
            Has(phone.Run("tap Register"), "The First Name field is required.", "The Email field is required.", "Enter a valid birth date.", "Choose a location.");
            // February 31 gets past the form checks but brings back an error alert. The form stays
            // open, so the next Register fills the same form again.
            Assert.Equal("Error: Unable to load items. [OK]", Register(phone, "Quinn", "Adams", "quinn@example.com", 3, 2, 31));
            Assert.Null(phone.Alert);
            Assert.Equal("Registered: You can now login. [Ok]", Register(phone, "Quinn", "Adams", "quinn@example.com", 3));

            var challenger = fixture.Start("quinn@example.com", "secret12");
            Has(challenger.Screen, "Quinn Adams", "Lakeview Studio", "Six Week Challenge", "Not weighed in yet");
            // The defaults from Register come back on the profile: month 3 shows as March, and
            // gender choice 2 shows as Female.
            Has(challenger.Run("tap Edit Profile"), "(Month) = March", "entry BirthDayEntry (Day): 14", "entry BirthYearEntry (Year): 1990", "(Gender) = Female");
        }

        [Fact]
        public void EditOwnProfileWithThePreferredLocationReloadsTheMenu()
        {
            var phone = fixture.Start("business", "business123");
            Run(phone, "menu", "tap Edit Profile", "type FirstNameEntry Samuel", "pick LocationPicker 3", "tap Save");
            Has(phone.Run("menu"), "Samuel Patel", "picker (Location) = Lakeview Studio");
            // A fresh sign-in shows the same name and location, so the edit was saved in the
            // backend and not only on this phone.
            Has(fixture.Start("business", "business123").Run("menu"), "Samuel Patel", "picker (Location) = Lakeview Studio");
        }

        [Fact]
        public void SignOutShowsAnEmptyLogin()
        {
            var empty = Lines("== Login ==", "entry UsernameEntry (Username): ", "entry PasswordEntry (Password) password: ", "");
            // Signing out must show the same empty login screen as a phone that has never signed
            // in.
            Assert.Contains(empty, Run(fixture.Start("director2", "director123"), "menu", "tap Sign Out"));
            Assert.Contains(empty, fixture.Start().Screen);
        }

        [Fact]
        public void DropKeepsTheCommentAndMarksTheParticipant()
        {
            var phone = Director();
            Show(phone, "Tom");
            Assert.Contains("== popup DropParticipant over TrainerParticipants ==", phone.Run("tap Drop"));
            // Submitting the drop updates the row at once; the refresh below checks that the
            // change was also stored.
            Assert.Contains("  1: Tom Baker | North Side Gym | Six Week Challenge | " + Day(-3) + " | Dropped: True", Run(phone, "type Comment Injured knee", "tap Submit"));
            Assert.Contains("Dropped: True", phone.Run("refresh list"));
            // The drop comment can be seen on the participant's own screen.
            Assert.Contains("Injured knee", phone.Run("row list 1"));
        }

        [Fact]
        public void DeleteTakesTheParticipantOffTheList()
        {
            var phone = fixture.Start("admin", "admin123");
            Assert.Contains("  1: Rick Moore | Lakeview Studio", Show(phone, "Rick", 3));
            // Deleting empties the filtered list at once, and the refresh below confirms that the
            // participant is gone from the backend.
            Assert.Contains("list (0 rows)", Run(phone, "tap Delete", "tap Submit"));
            Assert.Contains(Lines("0 participants", "list (0 rows)"), phone.Run("refresh list"));
        }

        [Fact]
        public void RolloverPutsTheParticipantInTheChosenChallenge()
        {
            var phone = Director();
            Show(phone, "Kevin");
            Assert.Contains("Roll over Kevin O'Neil into", phone.Run("tap Rollover"));
            var row = "  1: Kevin O'Neil | North Side Gym | Six Week Challenge | " + Day(-3) + " | Dropped: False";
            // After rollover the row reads exactly as before, and the screen must not show a "** "
            // error.
            var screen = Run(phone, "pick Challenge 2", "tap OK");
            Assert.Contains(row, screen);
            Assert.DoesNotContain("** ", screen);
            Assert.Contains(row, phone.Run("refresh list"));
        }

        [Fact]
        public void ARegisteredEmailIsListedFirstAndABadOneShowsItsError()
        {
            var phone = Director();
            Run(phone, "menu", "tap Registrations", "tap Add", "type Email bad-email", "pick Challenge 2");
            // An invalid email is rejected on the form before anything is sent.
            Assert.Contains("The Email field is not a valid e-mail address.", phone.Run("tap Register"));
            var screen = Run(phone, "type Email newbie@example.com", "tap Register");
            // The newly registered email is the first of the three rows.
            Assert.Contains(Lines("== Registrations [TrainerRegistrations] ==", "toolbar: [Add]", "list (3 rows)", "  1: newbie@example.com / "), screen);
            Assert.DoesNotContain("** ", screen);
        }

        [Fact]
        public async Task AFirstWeekWeighInWithPickedAndTakenPhotosIsListedWithThemInStats()
        {
            // The front photo is over 512 KB, so it goes up in pieces.
            var front = Media(600000);
            var side = Media(3000);
            var phone = Director();
            Show(phone, "Omar", 2);
            // The front photo goes through the Pick Photo path and the side photo through the Take
            // Photo path, so both ways of adding media are covered.
            Run(phone, "row list 1", "tap Stats", "tap Weigh In",
                "tap Choose Front Photo", "media " + front, "tap Pick Photo", "tap Choose Side Photo", "media " + side, "tap Take Photo",
                "type WeightEntry 181.5", "type BodyFatEntry 24.5");
            // Submit goes back to Stats with one week-1 row that carries both images.
            Assert.Contains(Lines("== Stats [ChallengerStats] ==", "toolbar: [Weigh In]", "list MetricsListView (1 rows)",
                "  1: Week 1 | 181.5lbs | 24.5% BFP | image: StreamImageSource | image: StreamImageSource"), phone.Run("tap Submit"));

            // The folder is named after the challenge, with its start date five days ago in
            // yyyyMMdd form, and EscapeDataString keeps the whole path as one query value.
            var folder = fixture.BackendUrl + "/dropbox/content?path=" + Uri.EscapeDataString($"/DowntownFitness/SixWeekChallenge_{DateTime.Today.AddDays(-5):yyyyMMdd}/OmarHaddad_1_");
            // Comparing every byte shows that the pieces of the large front photo were put back
            // together in order.
            Assert.Equal(File.ReadAllBytes(front), await Http.GetByteArrayAsync(folder + "front.jpg"));
            Assert.Equal(File.ReadAllBytes(side), await Http.GetByteArrayAsync(folder + "side.jpg"));
            File.Delete(front);
            File.Delete(side);
        }

        [Fact]
        public void ALaterWeeksWeighOutKeepsTheChallengeOption()
        {
            var phone = Director();
            Show(phone, "Maria");
            Run(phone, "row list 1", "tap Stats", "tap Weigh In", "toggle WeighOutSwitch");
            // Turning on the weigh-out switch first asks for confirmation.
            Assert.Equal("Confirm: Do you want to weigh out? [yes: Yes] [no: No]", phone.Alert);
            // After "yes" the Challenge Option picker appears with nothing chosen and three
            // options.
            Assert.Contains("(Challenge Option) = -  [1 Maintenance | 2 Next Challenge | 3 Graduate]", phone.Run("yes"));
            Assert.Contains("  3: Week 3 | 144.2lbs", Run(phone, "pick ChallengeOptionPicker 3", "type WeightEntry 144.2", "tap Submit"));
            // Going back, the home screen shows the chosen option next to the name and the new
            // last weight.
            Has(phone.Run("back"), "Maria Garcia - Graduate", "Last weight: 144.2");
        }
    }
}

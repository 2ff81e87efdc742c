/*
 * Drives the app end to end through Phone commands (type, tap, pick, date, media, browse, back).
 * It checks the screen text, the alert line and, where a job writes data, the backend itself over
 * HTTP. Each test starts its own phone from the shared fixture and signs in with the common test
 * password, unless the test is about passwords. Offline and WithoutStorage wrap only the steps
 * that must fail, so the alert they cause is read after connectivity or the storage URL is back.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using QuariDex.Host;
using Xunit;
using static QuariDex.Tests.AppFixture;

namespace QuariDex.Tests
{
    /// <summary>
    /// The challenger's jobs, each run in the host as a user would, from sign-in to its result.
    /// Each test that changes the backend's state uses its own challenger.
    /// </summary>
    [Collection("app")]
    public class ChallengerJobsTests
    {
        readonly AppFixture fixture;

        public ChallengerJobsTests(AppFixture fixture) => this.fixture = fixture;

        Phone SignIn(string username) => fixture.Start(username, "password1");

        /// <summary>
        /// Counts non-overlapping occurrences: splitting "a|b|c" on "|" gives three pieces, so the
        /// count is two.
        /// </summary>
        static int Count(string text, string part) => text.Split(part).Length - 1;

        [Fact]
        public void SignInRejectsAWrongPasswordAndTheSavedOneFillsTheNextStart()
        {
            // A wrong password shows an alert instead of failing Start. After the right one, a new
            // phone started with no account must show the credentials that the successful login
            // saved.
            var phone = fixture.Start("john", "wrong");
            Assert.Equal("Error: Invalid Username or Password [Ok]", phone.Alert);
            phone.Run("yes");
            phone.Run("type PasswordEntry password1");
            Assert.Contains("John Smith", phone.Run("tap Login"));

            Has(fixture.Start().Screen, "entry UsernameEntry (Username): john", "entry PasswordEntry (Password) password: password1");
        }

        [Fact]
        public void ForgotPasswordShowsTheErrorForAnUnknownEmailAndSendsForAKnownOne()
        {
            var phone = fixture.Start();
            phone.Run("tap Forgot password?");
            phone.Run("type EmailEntry nobody@example.com");
            // An unknown email is reported on the page itself, with no alert. A known one raises
            // the confirmation alert and leaves no '** ' text.
            Assert.Contains("No account uses this email address.", phone.Run("tap Submit"));
            Assert.Null(phone.Alert);

            phone.Run("type EmailEntry jane@example.com");
            var screen = phone.Run("tap Submit");
            Assert.DoesNotContain("** ", screen);
            Assert.Equal("Reset Password: Your password has been sent your email. [OK]", phone.Alert);
        }

        [Fact]
        public void HomeShowsTheParticipant()
        {
            // The figures check each other: 160.0 - 153.1 = 6.9 lost, and 6.9 / 20 = 0.345, shown
            // as 34%. This is the same loss-over-twenty rule that RulesTests checks.
            Assert.Contains(Lines("Paula Diaz", "Downtown Fitness", "Summer Shred", "Start: " + Day(-24), "Week 4",
                "Initial weight: 160.0", "Last weight: 153.1", "Goal weight: 140", "Lost: 6.9", "progress 34%", "Last weighed in week 4"),
                SignIn("paula").Screen);
        }

        [Fact]
        public void AttendanceIsGroupedByWeek()
        {
            // Each attendance row is its number, the date as Day formats it, and the weekday name.
            // The three week headers are not counted in the eight rows.
            string Row(int n, int fromToday) => $"  {n}: {Day(fromToday)} / {DateTime.Today.AddDays(fromToday).DayOfWeek}";
            Assert.Contains(Lines("list (8 rows)",
                "  -- Week 1", Row(1, -16), Row(2, -14), Row(3, -12),
                "  -- Week 2", Row(4, -9), Row(5, -7), Row(6, -5),
                "  -- Week 3", Row(7, -2), Row(8, -1)), SignIn("jane").Run("tap Attendance"));
        }

        [Fact]
        public void SchedulesChangeWithTheLocationAndTheDate()
        {
            var phone = SignIn("nina");
            Has(phone.Run("tap Schedules"), "= Downtown Fitness", "6:00 AM - 7:00 AM");

            // Picking the third location replaces the first location's time slot rather than
            // adding to it.
            var screen = phone.Run("pick LocationPicker 3");
            Assert.Contains("7:00 AM - 8:00 AM", screen);
            Assert.DoesNotContain("6:00 AM - 7:00 AM", screen);

            // Days to the Tuesday at least a week ahead. Today a Tuesday gives 7 + 0 = 7; today a
            // Wednesday gives 7 + (2 - 3 + 7) % 7 = 13. The date is therefore always in the future
            // and always a Tuesday.
            var tuesday = 7 + ((int)DayOfWeek.Tuesday - (int)DateTime.Today.DayOfWeek + 7) % 7;
            screen = phone.Run($"date BaseDatePicker {DateTime.Today.AddDays(tuesday):yyyy-MM-dd}");
            Assert.Contains($"  1: TUESDAY | {Day(tuesday)} | 7:00 AM - 8:00 AM", screen);

            phone.Run("back");
            // Offline, the load failure must surface as the alert and not as '** ' text. The alert
            // is read after Offline has restored connectivity.
            Offline(() => Assert.DoesNotContain("** ", phone.Run("tap Schedules")));
            Assert.Equal("Error: Unable to load items. [OK]", phone.Alert);
        }

        [Fact]
        public async Task CheckInPostsToTheFeedAndTheNextOneReusesTheToken()
        {
            var phone = SignIn("david");
            // The first check-in runs offline and only raises an alert. The 'yes' and 'outside'
            // commands clear that alert and the popup before the online check-in starts again.
            Offline(() => Assert.DoesNotContain("** ", phone.Run("tap Check In")));
            Assert.Equal("Error: Unable to load items. [OK]", phone.Alert);
            phone.Run("yes");
            phone.Run("outside");

            phone.Run("tap Check In");
            var screen = phone.Run("tap Check In");
            Assert.DoesNotContain("** ", screen);
            // The location popup must lie over the main page. With no token yet, checking in at
            // location 2 opens the Facebook profile page.
            Assert.Contains("== popup LocationChangePopup over ChallengerMain ==", screen);
            phone.Run("pick LocationPicker 2");
            Assert.Contains("== Facebook Profile [FacebookCheckin] ==", phone.Run("tap Check In"));
            // Browsing to the login-success address with an access_token fragment hands the token
            // to the app and brings back the main page.
            Assert.Contains("David Kim", phone.Run("browse http://www.facebook.com/connect/login_success.html#access_token=davidtoken&expires_in=3600"));

            // The second check-in, at location 3, returns straight to the main page: the saved
            // token is reused and no login page appears.
            phone.Run("tap Check In");
            phone.Run("pick LocationPicker 3");
            Assert.Contains("David Kim", phone.Run("tap Check In"));

            // The backend's feed for that token must hold exactly two posts, one place for each
            // check-in. The attendance list must show today's date twice.
            var feed = await Http.GetStringAsync(fixture.BackendUrl + "/v2.9/me/feed?access_token=davidtoken");
            Assert.Equal(2, Count(feed, "\"place\""));
            Has(feed, "\"place\":\"104021636302002\"", "\"place\":\"104021636302003\"");
            Assert.Equal(2, Count(phone.Run("tap Attendance"), Day(0)));
        }

        [Fact]
        public void VideosListTheirTitlesAndARowOpensTheVideo()
        {
            var phone = SignIn("jane");
            Has(phone.Run("tap Videos"), "list (3 rows)", "  1: 20 MINUTE HIIT CARDIO / ", "  2: CORE BLASTER / ", "  3: MEAL PREP BASICS / ");
            // Tapping the second row must open the video page.
            Assert.Contains("== ChallengerVideos ==", phone.Run("row list 2"));
        }

        [Fact]
        public async Task StatsShowTheWeeksPhotosAndAWeeksFullImages()
        {
            // Two small files are uploaded into the folder the app reads for this participant's
            // week 2 photos, so only the week 2 row shows images.
            var folder = $"/NorthSideGym/SummerShred_{DateTime.Today.AddDays(-17):yyyyMMdd}/LisaWong_2_";
            var dropbox = new Dropbox.Api.DropboxClient("");
            foreach (var side in new[] { "front", "side" })
                await dropbox.Files.UploadAsync(folder + side + ".jpg", Dropbox.Api.Files.WriteMode.Overwrite.Instance, body: new MemoryStream(new byte[] { 1, 2, 3 }));

            var phone = SignIn("lisa");
            Assert.Contains(Lines("  1: Week 1 | 138.2lbs | 26.4% BFP",
                "  2: Week 2 | 136.0lbs | 25.7% BFP | image: StreamImageSource | image: StreamImageSource"), phone.Run("tap Stats"));

            // The full-size links are the backend's content URL with the escaped folder, with the
            // file name appended unescaped.
            var link = fixture.BackendUrl + "/dropbox/content?path=" + Uri.EscapeDataString(folder);
            Assert.Contains(Lines("== Week 2 [FullImages] ==", "Front", $"image: {link}front.jpg", "Side", $"image: {link}side.jpg"),
                phone.Run("row MetricsListView 2"));
        }

        [Fact]
        public void DocumentsOpenInThePdfViewer()
        {
            var phone = SignIn("jane");
            foreach (var (button, file) in new[] { ("Meal Plan", "CALVOLORFoodPlan.pdf"), ("Readings", "CALVOLORBible.pdf"), ("Supplements", "CALVOLORSupplements.pdf") })
            {
                Assert.Contains(Lines("== PDFViewer ==", "web: " + file), phone.Run("tap " + button));
                phone.Run("back");
            }
        }

        [Fact]
        public void EditProfileShowsErrorsAndSavesNamesBirthDateAndGender()
        {
            var phone = SignIn("sara");
            phone.Run("tap Edit Profile");
            phone.Run("type FirstNameEntry");
            // An emptied first name is caught before saving. Then month 2 with day 31 is not a
            // real date, and saving it raises the alert.
            Assert.Contains("The First Name field is required.", phone.Run("tap Save"));
            foreach (var command in new[] { "pick BirthMonthPicker 2", "type BirthDayEntry 31", "type BirthYearEntry 1990", "tap Save" })
                phone.Run(command);
            Assert.Equal("Error: Unable to load items. [OK]", phone.Alert);
            phone.Run("yes");

            // Picker index 4 reads back as April and gender index 1 as Male. The new name must
            // show on the main page after back, and the fields must reload with the saved values.
            foreach (var command in new[] { "type FirstNameEntry Sarah", "type LastNameEntry Alison", "pick BirthMonthPicker 4",
                "type BirthDayEntry 9", "type BirthYearEntry 1990", "pick GenderPicker 1", "tap Save" })
                phone.Run(command);
            Assert.Contains("Sarah Alison", phone.Run("back"));

            Has(phone.Run("tap Edit Profile"), "(Month) = April", "entry BirthDayEntry (Day): 9", "entry BirthYearEntry (Year): 1990", "(Gender) = Male");
        }

        [Fact]
        public async Task AProfilePictureTakenOrPickedGoesUpWholeAndIsShownAlsoWhenSentInPieces()
        {
            // Phone is assigned inside the lambda so that the steps after WithoutStorage carry on
            // with the same signed-in app.
            Phone phone = null;
            fixture.WithoutStorage(() =>
            {
                // With the storage out of reach the placeholder shows, and a failed upload keeps the popup open.
                phone = SignIn("emma");
                Assert.Contains("image ProfilePicture: profileplaceholder.jpg", phone.Screen);
                Assert.DoesNotContain("** ", phone.Run("tap Edit Profile"));
                phone.Run("back");
                phone.Run("tap Change Picture");
                // GetTempFileName creates an empty file, which the media command queues as the
                // next picked photo. Its upload fails because the storage port has no listener.
                phone.Run("media " + Path.GetTempFileName());
                var screen = phone.Run("tap Pick Photo");
                Assert.DoesNotContain("** ", screen);
                Assert.Contains("== popup ChangeProfilePicture over ChallengerMain ==", screen);
                Assert.Equal("Error: Unable to load items. [OK]", phone.Alert);
            });
            // The alert and the popup left by the failed upload are cleared once storage is
            // reachable again.
            phone.Run("yes");
            phone.Run("outside");
            // Two sizes are used, 3,000 and 1,200,000 bytes, one taken and one picked. Seeding
            // Random with the size makes each file's bytes repeatable, and the backend's stored
            // profile image must equal them byte for byte.
            foreach (var (size, button) in new[] { (3000, "Take Photo"), (1200000, "Pick Photo") })
            {
                var bytes = new byte[size];
                new Random(size).NextBytes(bytes);
                var file = Path.GetTempFileName();
                File.WriteAllBytes(file, bytes);

                phone.Run("tap Change Picture");
                phone.Run("media " + file);
                // After the upload the popup is gone, and the profile image comes from a stream
                // rather than the placeholder.
                Assert.Contains(Lines("== 6 Week Challenge [ChallengerMain] ==", "toolbar: [Edit Profile]", "image ProfilePicture: StreamImageSource"), phone.Run("tap " + button));
                Assert.Equal(bytes, await Http.GetByteArrayAsync(fixture.BackendUrl + "/dropbox/content?path=%2FUsers%2Fprofile_u17.jpg"));
                File.Delete(file);
            }
        }

        [Fact]
        public void ChangePasswordRejectsAMismatchAndTheNewOneSignsIn()
        {
            var phone = SignIn("tina");
            phone.Run("tap Edit Profile");
            phone.Run("tap Change Password");
            phone.Run("type PasswordEntry newpass22");
            phone.Run("type ConfirmPasswordEntry other");
            // A mismatch is reported on the page. After a matching pair, a fresh phone must sign
            // in with the new password.
            Assert.Contains("The password and confirmation password do not match.", phone.Run("tap Submit"));
            phone.Run("type ConfirmPasswordEntry newpass22");
            phone.Run("tap Submit");
            Assert.Equal("Change Password: Your password has been changed. [OK]", phone.Alert);

            Assert.Contains("Tina Lopez", fixture.Start("tina", "newpass22").Screen);
        }

        [Fact]
        public void SignOutClearsTheSavedCredentialsAndShowsLogin()
        {
            // The login screen with both entries empty. Seeing it again on a fresh start proves
            // that sign-out removed the saved credentials and did not only clear the fields.
            var empty = Lines("== Login ==", "entry UsernameEntry (Username): ", "entry PasswordEntry (Password) password: ", "");
            Assert.Contains(empty, SignIn("omar").Run("tap Sign Out"));
            Assert.Contains(empty, fixture.Start().Screen);
        }
    }
}

/*
 * Runs end-to-end scenarios in which each test starts a Backend and usually a DeviceSession. It
 * drives the app with text commands such as "tap X", "type <field> <value>" and "push ...", then
 * asserts on the printed screen text. Afterwards it checks the app's local database through
 * device.Database(). SignUp and LogIn walk the forms, and Answer looks up the on-screen question
 * in the embedded AZ-204.json to tap a right or a wrong option. After and Badge slice the screen
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LearnAzure204.APIClient;
using LearnAzure204.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static LearnAzure204.DAL.MainRepository;

namespace LearnAzure204.Tests
{
    /// <summary>
    /// One test per job of issues 3 to 9, through the app on the device stand-in (a process per
    /// test) and the backend stand-in in this process.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// This is the tab bar as printed, with the selected tab between asterisks; here Tests is
        /// selected.
        /// </summary>
        const string Tabs = "Tabs: *Tests* | Progress";

        [Fact]
        public void Start_ShowsWelcome()
        {
            using var backend = new Backend();
            using var device = new DeviceSession(backend.Server);

            Assert.StartsWith("---- screen: WelcomePage ----", device.Screen);
            Assert.Contains("[Log In]\n[Get Started]", device.Screen);
        }

        [Fact]
        public void Console_AsksForReviewsThenIssues()
        {
            using var backend = new Backend();
            // The console program runs as a separate dotnet process and finds the backend through
            // the LEARNAZURE204_API_URL environment variable.
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "LearnAzure204.Data.dll"))
            {
                RedirectStandardOutput = true,
            };
            info.Environment["LEARNAZURE204_API_URL"] = backend.Server.Url;
            using var console = Process.Start(info);
            // All output is read before WaitForExit, so the child never blocks on a full output
            // pipe while the test waits for it to exit.
            var output = console.StandardOutput.ReadToEnd();
            Assert.True(console.WaitForExit(30000));

            Assert.Equal(0, console.ExitCode);
            Assert.Equal("Hello World!", output.Trim());
            Assert.True(backend.WaitForLog("GET /api/issues"));
            // Log entries are compared only by the request part before " -> ", in order, under the
            // log's lock because the server may still be appending.
            lock (backend.Log) Assert.Equal(new[] { "GET /api/reviews", "GET /api/issues" }, backend.Log.Select(l => l.Split(" -> ")[0]));
        }

        [Fact]
        public void Api_ReturnsSeedReviewsAndIssues()
        {
            using var backend = new Backend();
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            backend.SignIn();

            var reviews = Api.Instance.GetReviews(DummyUIBridge.Instance).data.reviews;
            var issues = Api.Instance.GetIssues(DummyUIBridge.Instance).data.issues;
            // The expected values come from the seed.json copied beside the test assembly, and
            // both order and content must match.
            Assert.Equal(seed["reviews"].Select(r => (string)r["title"]), reviews.Select(r => r.title));
            Assert.Equal(seed["issues"].Select(i => (int)i["id"]), issues.Select(i => i.id));
        }

        [Fact]
        public void Register_FromGetStartedToTestsTab()
        {
            using var backend = new Backend();
            using var device = new DeviceSession(backend.Server);

            device.Run("tap Get Started");
            // Continue with empty fields shows one alert naming both required fields, and OK
            // dismisses it, so SignUp starts already on RegisterPage1.
            Assert.Contains("Email is a required field Password is a required field", device.Run("tap Continue"));
            device.Run("tap OK");
            var tests = SignUp(device);

            Assert.Contains("Develop Azure compute solutions", tests);
            Assert.Contains("Develop for Azure storage", tests);
            using var db = device.Database();
            var me = db.Table<LocalUserProfile>().Single(p => p.email == "new@example.com");
            Assert.Equal(("Ada", "Lovelace", true), (me.first_name, me.last_name, me.is_logged_in));
            // The stored password must not equal the typed one.
            Assert.NotEqual("Secret123!", me.password);
        }

        [Fact]
        public void LogIn_SubscribedUserReachesTabsWithProfileStored_AgainAfterLogOut_UnpaidUserReturnsToWelcome()
        {
            using var backend = new Backend();
            // Only the student gets a subscription, so the teacher's login below ends back on
            // WelcomePage.
            backend.Server.GiveSubscription("student@example.com");
            using var device = new DeviceSession(backend.Server);

            // Back from the same page opened a second time still returns to the login.
            device.Run("tap Log In");
            for (int i = 0; i < 2; i++)
            {
                Assert.Contains("screen: WebPage", device.Run("tap Forgot Password?"));
                Assert.Contains("screen: LoginPage", device.Run("tap Back"));
            }
            Assert.Contains("screen: WelcomePage", LogIn(device, "teacher@example.com", "Teach204!"));
            LogIn(device, "student@example.com", "Azure204!");

            device.WaitFor(Tabs);
            using var db = device.Database();
            var me = db.Table<LocalUserProfile>().Single(p => p.is_logged_in);
            Assert.Equal(("student@example.com", "Alex", "Student"), (me.email, me.first_name, me.last_name));
            // The stored token must be exactly 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", me.token);

            device.Run("tap Progress");
            device.Run("tap Log Out");
            LogIn(device, "student@example.com", "Azure204!");
            // After logging out and in again, Progress stays the selected tab and no popup is
            // shown.
            Assert.DoesNotContain("popup:", device.WaitFor("Tabs: Tests | *Progress*"));
        }

        [Fact]
        public void LogIn_OnIos_AsksForNotifications_AllowSendsTheProfile()
        {
            using var backend = new Backend();
            backend.Server.GiveSubscription("student@example.com");
            // The "iOS" platform is what makes the notification popup appear after login; the
            // other tests run without it and never tap Allow.
            using var device = new DeviceSession(backend.Server, "iOS");

            Assert.Contains("popup: EnableNotificationsPopup", LogIn(device, "student@example.com", "Azure204!"));
            device.Run("tap Allow");

            // Allowing notifications must lead to a successful PUT of the profile before the tabs
            // appear.
            Assert.True(backend.WaitForLog("PUT /api/profile -> 200"));
            device.WaitFor(Tabs);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Quiz_AllRightSavesThePass_OneWrongDoesNot(bool allRight)
        {
            using var backend = new Backend();
            using var device = new DeviceSession(backend.Server);
            SignUp(device);

            Assert.Contains("This test contains 3 questions", device.Run("tap Implement containerized solutions"));
            device.Run("tap I confirm that I have read the guidelines");
            Assert.Contains("Question 1 of 3", device.Run("tap Start Test"));
            // When allRight is false, only the first question is answered wrongly (i = 0), so the
            // result is 2 correct, 1 incorrect, shown as 66%.
            for (int i = 0; i < 3; i++)
            {
                Answer(device, allRight || i > 0);
                device.Run("tap Next");
            }
            Assert.Contains(allRight ? "Test passed\n3 correct\n0 incorrect" : "Test not passed\n2 correct\n1 incorrect", device.Screen);
            Assert.Contains(allRight ? "scored 3/3\n(100%)" : "scored 2/3\n(66%)", device.Run("tap View Answers"));
            Assert.Contains(Tabs, device.Run("tap Done"));

            var progress = device.Run("tap Progress");
            Assert.Contains(allRight ? "1 of 4 tests passed" : "0 of 4 tests passed", progress);
            Assert.Equal(allRight, progress.Contains("Implement containerized solutions\nPassed"));
            using var db = device.Database();
            // Only a passed test is stored, and this category has category_id 1, so a failed run
            // leaves the table empty.
            Assert.Equal(allRight ? new[] { 1 } : new int[0], db.Table<LocalTestPassed>().ToList().Select(t => t.category_id));
        }

        [Fact]
        public void Favorites_RemoveUndoAndRemoveForGood()
        {
            using var backend = new Backend();
            using var device = new DeviceSession(backend.Server);
            SignUp(device);

            // The favorites list starts with the category followed by its star, and tapping that
            // star unfavorites it and offers Undo.
            Assert.StartsWith("Implement containerized solutions\n<star>\nImplement Azure Functions", After("[Favorites]", device.Run("tap Favorites")));
            Assert.Contains("Category topic was unfavorited\n[Undo]", device.Run("tap star"));
            Assert.StartsWith("Implement containerized solutions\n<star>", After("[Favorites]", device.Run("tap Undo")));
            // Undo leaves the category's record, numbered 1.1, in the database.
            Assert.Contains("1.1", Favorites(device));

            device.Run("tap star");
            // Closing the notice without Undo removes the favorite for good: 1.1 leaves the table
            // while 1.2 stays and moves to the top of the list.
            Assert.StartsWith("Implement Azure Functions\n<star>", After("[Favorites]", device.Run("tap Close")));
            Assert.DoesNotContain("1.1", Favorites(device));
            Assert.Contains("1.2", Favorites(device));

            device.Run("tap star");
            // The same remove, undo and remove sequence is then repeated for the article 1.1.1.
            Assert.StartsWith("ARTILCES\nAzure Container Registry\n<star>", After("[Favorites]", device.Run("tap Close")));
            Assert.Contains("Documentation article was unfavorited", device.Run("tap star"));
            Assert.StartsWith("ARTILCES\nAzure Container Registry\n<star>", After("[Favorites]", device.Run("tap Undo")));
            Assert.Contains("1.1.1", Favorites(device));
            device.Run("tap star");
            Assert.StartsWith("ARTILCES\nAzure Container Instances\n<star>", After("[Favorites]", device.Run("tap Close")));
            Assert.DoesNotContain("1.1.1", Favorites(device));
        }

        [Fact]
        public void ReportMistake_SendsTheTextAndSaysSo()
        {
            using var backend = new Backend();
            using var device = new DeviceSession(backend.Server);
            SignUp(device);
            device.Run("tap Progress");
            device.Run("tap Report a test mistake");

            // Send with an empty text stays on FeedbackPage.
            Assert.Contains("screen: FeedbackPage", device.Run("tap Send"));
            // A type command names the field by its placeholder or label text, followed by the
            // value to enter.
            device.Run("type Test title and number of question... 1.1 question 2 has two right answers");
            Assert.Contains("Thank you\nReport sent", device.Run("tap Send"));
            // The analytics event is checked in the device's raw output, not on the screen.
            Assert.Contains("AppCenter event: Feedback {Text=1.1 question 2 has two right answers}", device.Output);
            Assert.Contains("Tabs: Tests | *Progress*", device.Run("tap OK"));
        }

        [Fact]
        public void LogOut_ReturnsToWelcome()
        {
            using var backend = new Backend();
            using var device = new DeviceSession(backend.Server);
            SignUp(device);
            device.Run("tap Progress");

            Assert.Contains("screen: WelcomePage", device.Run("tap Log Out"));
            using var db = device.Database();
            Assert.DoesNotContain(db.Table<LocalUserProfile>().ToList(), p => p.is_logged_in);
        }

        [Fact]
        public void Push_CountsOnBadge_OpensItsPageAndIsNoLongerNew()
        {
            using var backend = new Backend();
            using var device = new DeviceSession(backend.Server);
            SignUp(device);
            // The header shows the title and then the badge count, which is 3 once the backend's
            // notifications have synced.
            device.WaitFor("Prepare for AZ-204\n3\n");

            // A push line reads "push <platform> title|type|url", and it raises the badge from 3
            // to 4.
            Assert.Equal(4, Badge(device.Run("push android New masterclass out|event|https://example.com/a")));
            // Tapping the count opens the notification list, where the new push is listed first
            // and marked New.
            Assert.StartsWith("New\nNew masterclass out\nNew\n", After("Notifications\n", device.Run("tap 4")));
            Assert.Contains("WebView: https://example.com/a", device.Run("tap New masterclass out"));
            // After the push's page has been opened, it is no longer new, so the badge drops back
            // to 3.
            Assert.Equal(3, Badge(device.Run("tap Back")));
        }

        [Fact]
        public void Sync_BackendNotificationsArriveWithLinksTakenOut()
        {
            using var backend = new Backend();
            using var device = new DeviceSession(backend.Server);
            SignUp(device);
            device.WaitFor("Prepare for AZ-204\n3\n");

            var list = device.Run("tap 3");
            Assert.Contains("New\nIssue 28 is out: storage and security. Read it here\n" +
                "New\nBonus practice set on Cosmos DB. See the Docs\n" +
                "New\nNew practice questions were added to the compute section.", list);
            // The list shows only the link text, but tapping the entry still opens its address in
            // a WebView.
            Assert.Contains("WebView: https://learn.microsoft.com/azure/cosmos-db/", device.Run("tap Bonus practice set on Cosmos DB. See the Docs"));
        }

        /// <summary>Registers a new user from the Get Started screen and chooses the exam; returns the Tests tab.</summary>
        static string SignUp(DeviceSession device)
        {
            // The Get Started tap is skipped when a test is already on the first register page.
            if (!device.Screen.Contains("screen: RegisterPage1")) device.Run("tap Get Started");
            device.Run("type Enter your email address new@example.com");
            device.Run("type Password Secret123!");
            device.Run("type Confirm Password Secret123!");
            Assert.Contains("screen: RegisterPage2", device.Run("tap Continue"));
            device.Run("type Your first name Ada");
            device.Run("type Your last name Lovelace");
            Assert.Contains("[AZ-204]", device.Run("tap Finish Register"));
            device.Run("tap AZ-204");
            // WaitFor blocks until the tab bar appears after the exam is chosen, and then returns
            // that screen.
            return device.WaitFor(Tabs);
        }

        static string LogIn(DeviceSession device, string email, string password)
        {
            if (!device.Screen.Contains("screen: LoginPage")) device.Run("tap Log In");
            device.Run("type Enter your email address " + email);
            device.Run("type Password " + password);
            return device.Run("tap Log In");
        }

        /// <summary>
        /// Questions are keyed by their text, so ToDictionary throws at type load if two questions
        /// share the same text.
        /// </summary>
        static readonly Dictionary<string, Question> Questions = ReadQuestions();

        static Dictionary<string, Question> ReadQuestions()
        {
            // The questions are an embedded resource of the assembly that holds Section.
            using var stream = typeof(Section).Assembly.GetManifestResourceStream("LearnAzure204.data.AZ-204.json");
            var sections = JsonConvert.DeserializeObject<List<Section>>(new StreamReader(stream).ReadToEnd());
            return sections.SelectMany(s => s.Categories).SelectMany(c => c.Articles).SelectMany(a => a.Questions)
                .ToDictionary(q => q.QuestionText);
        }

        /// <summary>Taps the right answer (or a wrong one) of the question on screen, found in the app's data.</summary>
        static void Answer(DeviceSession device, bool right)
        {
            // After("Question ") yields "1 of 3\n<question text>...", so the line at index 1 is
            // the text used as the key.
            var question = Questions[After("Question ", device.Screen).Split('\n')[1]];
            var answers = new[] { question.Answer1, question.Answer2, question.Answer3, question.Answer4 };
            // CorrectAnswer is a 1-based string, so "3" becomes index 2.
            var correct = int.Parse(question.CorrectAnswer) - 1;
            // A wrong pick is always option a or b and never the correct one: index 0 gives 1, 1
            // gives 0, 2 gives 1 and 3 gives 0.
            var chosen = right ? correct : (correct + 1) % 2;
            // The option is tapped by its printed label, such as "c) " followed by the answer
            // text.
            device.Run("tap " + "abcd"[chosen] + ") " + answers[chosen]);
        }

        /// <summary>
        /// The marker is expected on screen, and the newlines that follow it are trimmed away.
        /// </summary>
        static string After(string marker, string screen) => screen.Substring(screen.IndexOf(marker) + marker.Length).TrimStart('\n');

        /// <summary>The count on the header's notification badge (the line under the title), 0 when hidden.</summary>
        static int Badge(string screen) =>
            int.TryParse(After("Prepare for AZ-204\n", screen).Split('\n')[0], out var count) ? count : 0;

        static List<string> Favorites(DeviceSession device)
        {
            using var db = device.Database();
            // Each call opens a new database connection and disposes it after reading the
            // content_full_number of every stored favorite.
            return db.Table<LocalFavoriteItem>().ToList().Select(f => f.content_full_number).ToList();
        }
    }
}

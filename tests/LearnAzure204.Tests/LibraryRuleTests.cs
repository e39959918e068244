/*
 * Checks the StorageLibrary rules: turning backend review and issue responses into models,
 * stepping between the reviews of one issue, listing downloads, and saving the library as JSON and
 * reading it back. StorageLibrary.Issues and StorageLibrary.Reviews are static and the tests
 * overwrite them. The constructor therefore captures both lists and Dispose writes them back after
 * every test. The Review, Issue and Model helpers build complete inputs that single tests then
 * strip one field at a time. The last test runs the whole load-and-save path against Backend with
 * a signed-in profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LearnAzure204.APIClient;
using LearnAzure204.Models;
using Xunit;
using static LearnAzure204.DAL.MainRepository;

namespace LearnAzure204.Tests
{
    /// <summary>
    /// StorageLibrary: the backend's reviews and issues turned into the library, navigation within
    /// an issue, the downloads list and the library cached as JSON.
    /// </summary>
    [Collection("Rules")]
    public class LibraryRuleTests : IDisposable
    {
        /// <summary>
        /// These are the lists as they were before the test, and Dispose writes them back. xUnit
        /// creates a new instance for every test, so each test restores its own snapshot.
        /// </summary>
        readonly List<IssueModel> _issues;
        readonly List<ReviewModel> _reviews;

        public LibraryRuleTests()
        {
            // This is read only for the getter's side effect, and the value is discarded.
            _ = RuleSupport.Phone;
            (_issues, _reviews) = (StorageLibrary.Issues, StorageLibrary.Reviews);
        }

        /// <summary>
        /// xUnit disposes the test class instance after every test, including failed ones, so the
        /// static lists are always put back.
        /// </summary>
        public void Dispose()
        {
            (StorageLibrary.Issues, StorageLibrary.Reviews) = (_issues, _reviews);
        }

        /// <summary>
        /// Builds a review response in which every field the converter checks is set, with texts
        /// and URLs derived from the id. A test can then blank one field and see only that effect.
        /// </summary>
        static ReviewResponse Review(int id, int issue, int number, string published) => new ReviewResponse
        {
            id = id,
            title = "Review " + id,
            study_title = "Study " + id,
            author = "Author " + id,
            issue_connected_id = issue,
            review_number = number,
            published_date = DateTime.Parse(published),
            md_url = "http://localhost/reviews/" + id + ".md",
            small_image_url = "http://localhost/reviews/" + id + "-small.png",
            header_image_url = "http://localhost/reviews/" + id + "-header.png",
            audio_image_url = "http://localhost/reviews/" + id + "-audio.png",
        };

        /// <summary>
        /// Builds an issue response with all required fields set. issue_number is the id as text,
        /// and the converter parses it back into IssueNumber.
        /// </summary>
        static IssueResponse Issue(int id, string month) => new IssueResponse
        {
            id = id,
            title = "Issue " + id,
            issue_date = month,
            issue_number = id.ToString(),
            published_date = "2026-10-01T09:00:00Z",
            small_image_url = "http://localhost/issues/" + id + "-small.png",
            header_image_url = "http://localhost/issues/" + id + "-header.png",
        };

        /// <summary>
        /// Builds a minimal in-memory review. number is its place within the issue and defaults to
        /// 0.
        /// </summary>
        static ReviewModel Model(int id, int issue, int number = 0) => new ReviewModel { Id = id, IssueId = issue, Number = number };

        [Fact]
        public void ConvertReviews_FillsPlaceholders_AndOrdersNewestFirst()
        {
            // Review 2 has the latest published date. Its image URLs are blanked both as null and
            // as empty, to show that either form counts as missing.
            var bare = Review(2, 27, 2, "2026-10-03");
            (bare.small_image_url, bare.header_image_url, bare.audio_image_url, bare.author) = (null, "", null, null);

            var reviews = StorageLibrary.ConvertResponseToReviewModels(new List<ReviewResponse>
            {
                Review(1, 27, 1, "2026-10-01"), bare, Review(3, 28, 1, "2026-10-02"),
            });

            // Output is ordered by published_date, newest first, giving 2, 3, 1. Review 3 belongs
            // to another issue and still sits between them, so there is no grouping by issue.
            Assert.Equal(new[] { 2, 3, 1 }, reviews.Select(r => r.Id));
            var placeholder = reviews[0];
            // Missing image URLs become the text "empty" and a null author becomes a single space,
            // while issue, number and text URL pass through unchanged.
            Assert.Equal(("empty", "empty", "empty", " "), (placeholder.ImageUrl, placeholder.CoverReadImageUrl, placeholder.CoverAudioImageUrl, placeholder.Author));
            Assert.Equal((27, 2, "http://localhost/reviews/2.md"), (placeholder.IssueId, placeholder.Number, placeholder.TextUrl));
        }

        [Theory]
        [InlineData("title")]
        [InlineData("study_title")]
        [InlineData("md_url")]
        [InlineData("issue_connected_id")]
        public void ConvertReviews_DropsReviewMissingARequiredField(string field)
        {
            // One review gets a single required field emptied. An empty string, a null string and
            // an issue id of 0 each make the converter drop that review and keep the rest.
            var faulty = Review(2, 27, 2, "2026-10-02");
            switch (field)
            {
                case "title": faulty.title = ""; break;
                case "study_title": faulty.study_title = null; break;
                case "md_url": faulty.md_url = ""; break;
                default: faulty.issue_connected_id = 0; break;
            }

            var reviews = StorageLibrary.ConvertResponseToReviewModels(new List<ReviewResponse> { Review(1, 27, 1, "2026-10-01"), faulty });

            Assert.Equal(new[] { 1 }, reviews.Select(r => r.Id));
        }

        [Fact]
        public void ConvertIssues_JoinsReviewsByNumber_AndFillsPlaceholders()
        {
            // The converter joins reviews from the static StorageLibrary.Reviews, not from its
            // argument, so that list is set first, here out of number order.
            StorageLibrary.Reviews = new List<ReviewModel> { Model(11, 27, 2), Model(21, 28, 1), Model(10, 27, 1) };
            var bare = Issue(28, "November 2026");
            (bare.small_image_url, bare.header_image_url) = (null, "");

            var issues = StorageLibrary.ConvertResponseToIssueModels(new List<IssueResponse> { Issue(27, "October 2026"), bare });

            Assert.Equal(new[] { 27, 28 }, issues.Select(i => i.Id));
            // Issue 27's reviews come back ordered by Number (10 is number 1, 11 is number 2), not
            // by their order in Reviews.
            Assert.Equal(new[] { 10, 11 }, issues[0].Reviews.Select(r => r.Id));
            Assert.Equal(new[] { 21 }, issues[1].Reviews.Select(r => r.Id));
            // SubTitle is the month word of issue_date, and IssueNumber is issue_number parsed to
            // an int.
            Assert.Equal(("October", 27, "October 2026"), (issues[0].SubTitle, issues[0].IssueNumber, issues[0].IssueDate));
            // For issues, as for reviews, null and empty image URLs both become "empty".
            Assert.Equal(("empty", "empty"), (issues[1].ImageUrl, issues[1].HeaderImageUrl));
        }

        [Theory]
        [InlineData("title")]
        [InlineData("issue_date")]
        [InlineData("issue_number")]
        [InlineData("published_date")]
        public void ConvertIssues_DropsIssueMissingARequiredField(string field)
        {
            // Reviews is emptied so that no join takes place and only the issue's own required
            // fields are under test.
            StorageLibrary.Reviews = new List<ReviewModel>();
            var faulty = Issue(28, "November 2026");
            // Sets the named string property to empty through reflection, so one method covers all
            // four required fields.
            typeof(Issue).GetProperty(field).SetValue(faulty, "");

            var issues = StorageLibrary.ConvertResponseToIssueModels(new List<IssueResponse> { Issue(27, "October 2026"), faulty });

            Assert.Equal(new[] { 27 }, issues.Select(i => i.Id));
        }

        [Theory]
        [InlineData(1, false, false, 0)]
        [InlineData(1, true, false, 2)]
        [InlineData(3, true, false, 0)]
        [InlineData(3, false, false, 2)]
        [InlineData(4, true, false, 0)]
        [InlineData(1, true, true, 3)]
        public void NextAndPrevReview_StayWithinTheIssue(int id, bool next, bool forYou, int expected)
        {
            // There is one loaded issue with reviews numbered 1 to 3. Previous of 1 and next of 3
            // find nothing, next of 1 gives 2, and previous of 3 gives 2.
            var issue = new IssueModel { Id = 27 };
            issue.Reviews.AddRange(new[] { Model(1, 27, 1), Model(2, 27, 2), Model(3, 27, 3) });
            StorageLibrary.Issues = new List<IssueModel> { issue };
            // A copy, as the reader holds; review 4 belongs to an issue that is not loaded.
            var review = id == 4 ? Model(4, 28, 1) : Model(id, 27, id);
            // With forYou set, GetNextReview returns this NextForYouReview (3) instead of the
            // neighbour within the issue.
            review.NextForYouReview = Model(3, 27, 3);

            var found = next ? review.GetNextReview(forYou) : review.GetPrevReview(forYou);

            // A null result is compared as 0.
            Assert.Equal(expected, found?.Id ?? 0);
        }

        [Theory]
        [InlineData(true, new[] { 27, 4 })]
        [InlineData(false, new[] { 28, 2, 3 })]
        public void GetDownloads_ListsDownloadedIssues_AndDropsTheirReviews(bool isText, int[] expected)
        {
            // Issue 27 is downloaded as text and issue 28 as audio.
            StorageLibrary.Issues = new List<IssueModel>
            {
                new IssueModel { Id = 27, IsTextDownloaded = true },
                new IssueModel { Id = 28, IsAudioDownloaded = true },
            };
            // In the text list, issue 27 is followed by review 4: reviews 1 and 2 are dropped
            // because their issue 27 is text-downloaded, while issue 28 is only audio-downloaded.
            // In the audio list, issue 28 is followed by reviews 2 and 3, and review 5 is dropped
            // with its issue. Issues come first, and reviews keep their order in Reviews.
            StorageLibrary.Reviews = new List<ReviewModel>
            {
                new ReviewModel { Id = 1, IssueId = 27, IsTextDownloaded = true },
                new ReviewModel { Id = 2, IssueId = 27, IsTextDownloaded = true, IsAudioDownloaded = true },
                new ReviewModel { Id = 4, IssueId = 28, IsTextDownloaded = true },
                new ReviewModel { Id = 5, IssueId = 28, IsAudioDownloaded = true },
                new ReviewModel { Id = 3, IssueId = 27, IsAudioDownloaded = true },
            };
            // GetDownloads is private and static, so it is reached through reflection and invoked
            // with a null target.
            var getDownloads = typeof(StorageLibrary).GetMethod("GetDownloads", BindingFlags.NonPublic | BindingFlags.Static);

            var items = (IEnumerable<LibraryItem>)getDownloads.Invoke(null, new object[] { isText });

            Assert.Equal(expected, items.Select(i => i.Id));
        }

        [Fact]
        public void LibraryLoadedFromBackend_IsSavedAsJson_AndReadBack()
        {
            // Me is kept so the Restore scope can put it back after the test replaces it.
            var me = StorageUsers.Me;
            using (RuleSupport.Restore(() => StorageUsers.Me = me))
            using (RuleSupport.KeepRows<LocalUserProfile>())
            using (RuleSupport.KeepRows<LocalLibraryJson>())
            using (var backend = new Backend())
            {
                var user = backend.SignIn();
                // A logged-in profile carrying the backend's token is stored and made current, so
                // that LoadContentToStorage can fetch the library.
                _DB.Insert(StorageUsers.Me = new LocalUserProfile { email = user.email, token = user.token, is_logged_in = true });
                StorageLibrary.LoadContentToStorage(DummyUIBridge.Instance);
                var issues = StorageLibrary.Issues.Select(i => i.Id).ToList();
                var reviews = StorageLibrary.Reviews.Select(r => r.Id).ToList();
                Assert.NotEmpty(issues);
                (StorageLibrary.Issues, StorageLibrary.Reviews) = (new List<IssueModel>(), new List<ReviewModel>());

                // The in-memory lists were emptied just before this call. A true result with
                // matching ids can therefore only come from the JSON saved during the load.
                Assert.True(StorageLibrary.TryLoadLibraryFromDB());

                Assert.Equal(issues, StorageLibrary.Issues.Select(i => i.Id));
                Assert.Equal(reviews, StorageLibrary.Reviews.Select(r => r.Id));
                // After reading, reviews are linked back into their issues in number order; the
                // backend serves issue 27 with reviews 1 to 3.
                Assert.Equal(new[] { 1, 2, 3 }, StorageLibrary.Issues.First(i => i.Id == 27).Reviews.Select(r => r.Id));
            }
        }
    }
}

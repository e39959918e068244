/*
 * Holds the app's library of issues and reviews in two static lists and fills them either from a
 * per-user JSON cache in the local database or from the backend API. Reviews must be converted
 * before issues, because each issue takes its reviews from the current Reviews list by IssueId,
 * sorted by Number. After a backend load, both lists are written back to the cache, replacing any
 * earlier row for the same email. The remaining methods query these lists for search, downloads,
 * favorites, the "for you" feed and next/previous navigation.
 */
using LearnAzure204.APIClient;
using LearnAzure204.DAL;
using LearnAzure204.Services;
using LearnAzure204.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static LearnAzure204.DAL.MainRepository;

namespace LearnAzure204.Models
{
	public static class StorageLibrary
	{
		public static List<IssueModel> Issues { get; set; } = new List<IssueModel>();
		public static List<ReviewModel> Reviews { get; set; } = new List<ReviewModel>();

		/// <summary>
		/// At this point both lists still hold their empty initial values, so the call only reads
		/// the membership flag and changes no item.
		/// </summary>
		static StorageLibrary () {
			OnMembershipPlanUpdated();
		}

		/// <summary>
		/// Copies the membership lock flag onto reviews reached through issues and onto the flat
		/// Reviews list. Reviews loaded after this call keep whatever IsLockedContent they already
		/// had, so call it again after the lists are replaced.
		/// </summary>
		public static void OnMembershipPlanUpdated () {
			var isLock = StorageUsers.IsLockedMembership;
			foreach (var issue in Issues)
				foreach (var review in issue.Reviews)
					review.IsLockedContent = isLock;

			foreach (var review in Reviews)
				review.IsLockedContent = isLock;
		}

		/// <summary>
		/// When offline, this searches the cached Reviews only: page is ignored and totalPages is
		/// left unchanged. When online, it uses the API's paged search.
		/// </summary>
		public static List<ReviewModel> SearchByTerm ( string searchText, int page, ref int totalPages ) {

			// Tags are compared in lowercase with spaces replaced by hyphens, so "Heart Failure"
			// is looked up as "heart-failure".
			string searchTextLowerNoSpaces = searchText.ToLower().Replace(" ", "-");
			if ( !OfflinePopup.CheckInternet() ) {
				var found = Reviews.Where(r => {
					if ( r.Title.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0 )
						return true;

					if ( r.StudyTitle.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0 )
						return true;

					if ( r.Author.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0 )
						return true;

					if ( r.Tags.IndexOf(searchTextLowerNoSpaces, StringComparison.CurrentCultureIgnoreCase) >= 0 )
						return true;

					return false;
				}).ToList();
				return found;
			}

			var data = APIClient.Api.Instance.SearchPage(searchText, page);

			// A response without pagination reports 0 pages.
			totalPages = data?.pagination?.total_pages ?? 0;
			return ConvertResponseToReviewModels(data?.data?.reviews);
		}

		/// <summary>
		/// Returns downloaded issues plus downloaded reviews whose parent issue is not already in
		/// the result. A review appears on its own only when its issue is not downloaded in the
		/// same mode.
		/// </summary>
		internal static IEnumerable<LibraryItem> GetDownloads ( bool isText ) {
			var items = isText ? Issues.Where(i => i.IsTextDownloaded).Select(i => (LibraryItem)i).ToList() :
				Issues.Where(i => i.IsAudioDownloaded).Select(i => (LibraryItem)i).ToList();

			HashSet<int> issueIds = new HashSet<int>(items.Select(i => i.Id));
			List<ReviewModel> reviews = isText ? Reviews.Where(r => r.IsTextDownloaded).ToList() :
				Reviews.Where(r => r.IsAudioDownloaded).ToList();
			for ( int i = 0; i < reviews.Count; i++ )
				if ( issueIds.Contains(reviews[i].IssueId) ) {
					reviews.RemoveAt(i);
					// After RemoveAt the next element moves into slot i. Stepping back means the
					// loop's i++ revisits that slot: removing at 2 moves the old index 3 to 2, and
					// the loop checks 2 again.
					i--;
				}

			items.AddRange(reviews);

			return items;
		}

		/// <summary>
		/// Collects reviews that share at least one tag with the user's normalized categories and
		/// links them into a prev/next chain. Returns an empty list when there are no reviews or no
		/// user.
		/// </summary>
		internal static List<ReviewModel> GetForYouReviews (bool randomOrder = true) {
			var content = new List<ReviewModel>();
			if ( !Reviews.Any() )
				return content;

			if ( StorageUsers.Me == null )
				return new List<ReviewModel>();

			// Categories are normalized the way tags are expected to look: "Cardio/Renal Care"
			// becomes "cardio-renal-care".
			var userCategories = StorageUsers.Me.GetCategories().Select(c => c.ToLower().Replace(" ", "-").Replace("/", "-")).ToList();

			int i;
			if ( randomOrder ) {
				// The start index lies in [0, Count-50), leaving at least 50 reviews to scan. With
				// 200 reviews it is 0 to 149; with 50 or fewer, Next(0) returns 0.
				i = new Random().Next(Math.Max(0, Reviews.Count - 50));
			} else
				i = 0;

			for ( ; i < Reviews.Count; i++ ) {
				ReviewModel review = Reviews[i];

				if ( review.GetTagsList().Intersect(userCategories).Any() ) {
					content.Add(review);
					// The scan stops at 12 matches, so a random start gives a sample from one
					// region of the list.
					if ( content.Count >= 12 )
						break;
				}
			}

			// If the random window gave fewer than 12, every matching review is taken instead,
			// which can be more than 12.
			if ( randomOrder && content.Count < 12 ) //try to get all
				content = Reviews
					.Where(r => r.GetTagsList().Intersect(userCategories).Any())
					.ToList();

			content.Shuffle();

			// The links are set after the shuffle, so navigation follows the final order. The
			// first item gets no Prev and the last gets no Next from this loop.
			for ( i = 0; i < content.Count; i++ ) {
				if ( i > 0 )
					content[i].PrevForYouReview = content[i - 1];
				if ( i < content.Count - 1 )
					content[i].NextForYouReview = content[i + 1];
			}


			return content;
		}
		internal static List<LibraryItem> GetFavorites () {
			List<LibraryItem> items = new List<LibraryItem>();
			var reviews = Reviews.Where(r => r.IsFavorite);
			items.AddRange(reviews);
			return items;
		}

		public static List<IssueModel> GetIssuesByYear ( string year ) {
			return Issues.Where(i => i.Year == year).ToList();
		}

		/// <summary>
		/// Returns null when no loaded issue has the review's IssueId.
		/// </summary>
		public static IssueModel GetIssue ( this ReviewModel review ) {
			return Issues.FirstOrDefault(i => i.Id == review.IssueId);
		}

		/// <summary>
		/// The for-you path relies on the links set by the last GetForYouReviews. Otherwise the
		/// review's position in its issue's Reviews is used, and null is returned past either end
		/// or when the issue or review is not found.
		/// </summary>
		static ReviewModel GetNextOrPrevReview ( this ReviewModel review, bool isForYouList, bool isNext ) {
			if ( isForYouList ) {
				if ( !isNext )
					return review.PrevForYouReview;
				return review.NextForYouReview;
			}

			var issue = review.GetIssue();
			if ( issue == null )
				return null;
			// Matching is by Id, so the passed instance need not be the one stored in the issue.
			var myReview = issue.Reviews.FirstOrDefault(r => r.Id == review.Id);
			if ( myReview == null )
				return null;
			int reviewIndex = issue.Reviews.IndexOf(myReview);
			if ( reviewIndex < 0 )
				return null;

			int offset = isNext ? 1 : -1;
			int index = reviewIndex + offset;
			// With 5 reviews, the last index is 4; next gives 5, which equals Count, so null is
			// returned.
			if ( isNext && issue.Reviews.Count == index )//issue last review and user wants next review
				return null;
			if ( !isNext && index < 0 )
				return null;

			return issue.Reviews[index];
		}

		public static ReviewModel GetNextReview ( this ReviewModel review, bool isForYouList ) {
			return GetNextOrPrevReview(review, isForYouList, true);
		}

		public static ReviewModel GetPrevReview ( this ReviewModel review, bool isForYouList ) {
			return GetNextOrPrevReview(review, isForYouList, false);
		}

		/// <summary>
		/// Copies the current user's token onto the API singleton. It throws when the token is null
		/// or empty, so the load methods stop before any request.
		/// </summary>
		public static void EnsureApiEngineHasToken () {
			APIClient.Api.Instance.Token = StorageUsers.Me?.token;
			if ( string.IsNullOrEmpty(APIClient.Api.Instance.Token) )
				throw new UnauthorizedAccessException("Empty token");
		}

		public static void LoadDummyContent () {
			Issues = DummyStorageLibrary.Issues;
			Reviews = DummyStorageLibrary.GetDummyReviewsCopy();
		}

		/// <summary>
		/// Reviews are emitted newest published first. Entries failing the field check are skipped
		/// and their ids are logged once after the loop.
		/// </summary>
		public static List<ReviewModel> ConvertResponseToReviewModels ( List<ReviewResponse> apiReviews ) {
			List<ReviewModel> content = new List<ReviewModel>();
			if ( apiReviews == null || apiReviews.Count == 0 )
				return content;
			string ignoredContent = "";
			// This check writes back into the response object. Missing image URLs become "empty"
			// and a missing author becomes a single space, so these never cause rejection. Only a
			// missing title, study_title or md_url, or an issue_connected_id of 0, rejects the
			// review.
			bool HasRequiredFields ( Review review ) {
				if ( string.IsNullOrEmpty(review.small_image_url) )
					review.small_image_url = "empty";

				if ( string.IsNullOrEmpty(review.header_image_url) )
					review.header_image_url = "empty";

				if ( string.IsNullOrEmpty(review.audio_image_url) )
					review.audio_image_url = "empty";

				if ( string.IsNullOrEmpty(review.author) )
					review.author = " ";

				if ( !string.IsNullOrEmpty(review.title) && !string.IsNullOrEmpty(review.study_title) && !string.IsNullOrEmpty(review.md_url) &&
					!string.IsNullOrEmpty(review.small_image_url) && !string.IsNullOrEmpty(review.header_image_url) && !string.IsNullOrEmpty(review.audio_image_url)
					&& review.issue_connected_id != 0 )
					return true;

				ignoredContent += review.id + ", ";
				return false;
			}
			foreach ( ReviewResponse apiReview in apiReviews.OrderByDescending(r => r.published_date) ) {
				if ( HasRequiredFields(apiReview) ) {
					ReviewModel review = new ReviewModel {
						Id = apiReview.id,
						Title = apiReview.title,
						SubTitle = apiReview.author,

						IsFavorite = apiReview.is_favorite == true,
						IsTextDownloaded = apiReview.is_text_downloaded == true,
						IsAudioDownloaded = apiReview.is_audio_downloaded == true,

						StudyTitle = apiReview.study_title,
						Categories = apiReview.categories,
						Tags = apiReview.tags,
						IssueId = apiReview.issue_connected_id,

						PublishedDate = apiReview.published_date,

						TextUrl = apiReview.md_url,
						AudioUrl = apiReview.audio_url,
						ImageUrl = apiReview.small_image_url,
						CoverAudioImageUrl = apiReview.audio_image_url,
						CoverReadImageUrl = apiReview.header_image_url,
						Number = apiReview.review_number,
					};
					content.Add(review);
				}
			}
			if ( ignoredContent != "" )
				Logger.Error("IGNORED REVIEWS. REQUIRED FIELDS ARE EMPTY: " + ignoredContent);
			return content;
		}

		public static List<IssueModel> ConvertResponseToIssueModels ( List<IssueResponse> apiIssues ) {
			// Month names come from the invariant culture, so they are English whatever the device
			// culture. For example, a parsable date in the third month yields "March". Unparsable
			// input yields the literal "Month".
			string GetIssueMonth ( string issue_date ) {
				if ( DateTime.TryParse(issue_date, out var dateIssueDate) ) {
					return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(dateIssueDate.Month);
				}
				return "Month";
			}

			List<IssueModel> issues = new List<IssueModel>();
			if ( apiIssues == null || apiIssues.Count == 0 )
				return issues;
			string ignoredContent = "";
			// As with reviews, missing images are filled with "empty". Rejection comes from a
			// missing title, issue_date, issue_number or published_date.
			bool HasRequiredFieldsIssue ( Issue q ) {
				if ( string.IsNullOrEmpty(q.small_image_url) )
					q.small_image_url = "empty";

				if ( string.IsNullOrEmpty(q.header_image_url) )
					q.header_image_url = "empty";

				if ( !string.IsNullOrEmpty(q.title) && !string.IsNullOrEmpty(q.issue_date) && !string.IsNullOrEmpty(q.issue_number) &&
					!string.IsNullOrEmpty(q.small_image_url) && !string.IsNullOrEmpty(q.header_image_url) && !string.IsNullOrEmpty(q.published_date) )
					return true;

				ignoredContent += q.id + ", ";
				return false;
			}
			foreach ( IssueResponse apiIssue in apiIssues ) {
				if ( HasRequiredFieldsIssue(apiIssue) ) {
					IssueModel issue;
					issue = new IssueModel {
						Id = apiIssue.id,
						Title = apiIssue.title,
						SubTitle = GetIssueMonth(apiIssue.issue_date),
						ImageUrl = apiIssue.small_image_url,
						HeaderImageUrl = apiIssue.header_image_url,

						IsCommingSoon = apiIssue.coming_soon == true,
						IsFavorite = apiIssue.is_favorite == true,
						IsTextDownloaded = apiIssue.is_text_downloaded == true,
						IsAudioDownloaded = apiIssue.is_audio_downloaded == true,
						IsQuizzPassed = apiIssue.is_quiz_passed == true,

						IssueDate = apiIssue.issue_date,
						IssueNumber = Utils.GetSafeInt(apiIssue.issue_number, -1),
						PublishedDate = Utils.GetSafeDate(apiIssue.published_date),
					};
					// Relies on Reviews already holding the converted reviews. Called before that,
					// every issue would get none.
					issue.Reviews.AddRange(Reviews.Where(r => r.IssueId == issue.Id).OrderBy(r => r.Number));

					// An issue without reviews is still added; the problem is only logged.
					if ( issue.Reviews.Count == 0 )
						Logger.Error($"Issue #{issue.IssueNumber} does not contained reviews");
					issues.Add(issue);
				}
			}
			if ( ignoredContent != "" )
				Logger.Error("IGNORED ISSUES. REQUIRED FIELDS ARE EMPTY: " + ignoredContent);
			return issues;
		}

		/// <summary>
		/// Returns true only when a cache row exists for the current email, deserializes, and is
		/// not stale. False tells the caller to download. The token check sits outside the try, so
		/// its exception reaches the caller.
		/// </summary>
		public static bool TryLoadLibraryFromDB () {
			bool IsNeedUpdate () {
				// Staleness is judged from the IssueDate of the issue with the highest
				// IssueNumber, parsed as "MMMM yyyy" on the first day of that month. Once one
				// month after that has passed, an update is needed. An empty list uses a fixed
				// past month, which is always stale. A date in another format throws and is caught
				// below, returning false.
				var lastDateAddedToIssues = Issues.OrderBy(i => i.IssueNumber).LastOrDefault()?.IssueDate ?? "April 2000";
				return DateTime.ParseExact(lastDateAddedToIssues, "MMMM yyyy", CultureInfo.InvariantCulture).AddMonths(1) < DateTime.Now;
			}

			EnsureApiEngineHasToken();
			try {
				var userEmail = StorageUsers.Me?.email;
				var localLibrary = LibraryAsJson.FirstOrDefault(u => u.user_email == userEmail);
				if ( localLibrary == null ) {
					Logger.Log("No library content was cached as json within database. Full downloading will be started.", null);
					return false;
				}

				Issues = JsonConvert.DeserializeObject<List<IssueModel>>(localLibrary.issues_json);
				Reviews = JsonConvert.DeserializeObject<List<ReviewModel>>(localLibrary.reviews_json);
				// Rebuilds each issue's review list from the flat list, ordered by Number, the
				// same way ConvertResponseToIssueModels does.
				foreach ( var issue in Issues )
					issue.Reviews.AddRange(Reviews.Where(r => r.IssueId == issue.Id).OrderBy(r => r.Number));

				if ( IsNeedUpdate() ) {//it requres to update content
					Logger.Log("Library is out of date. Library update will be started.", null);
					return false;
				}
			} catch ( Exception ex ) {
				Logger.Error(ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// If either response lacks data, the error is logged and the existing lists are kept
		/// unchanged.
		/// </summary>
		public static void LoadContentToStorage ( IUIBridge view ) {
			EnsureApiEngineHasToken();

			var issuesResponseObject = APIClient.Api.Instance.GetIssues(view);
			var reviewsResponseObject = APIClient.Api.Instance.GetReviews(view);
			if ( issuesResponseObject?.data == null || reviewsResponseObject?.data == null ) {
				Logger.Error("Unable to load library from backend");
				return;
			}

			Reviews = ConvertResponseToReviewModels(reviewsResponseObject?.data?.reviews);
			Issues = ConvertResponseToIssueModels(issuesResponseObject?.data?.issues);

			// The cache is saved before the test-API reversal, so it stores the converted order,
			// not the reversed one.
			SaveLibraryAsJson();

			if ( APIClient.Api.IsAzureTestApi ) {
				Reviews.Reverse();
				Issues.Reverse();
			}
		}

		/// <summary>
		/// Deleting the current user's cached row makes their next TryLoadLibraryFromDB return
		/// false and trigger a full download.
		/// </summary>
		[HandleExceptions]
		internal static void Logout () {
			var userEmail = StorageUsers.Me?.email;
			var json = LibraryAsJson.FirstOrDefault(u => u.user_email == userEmail);
			if ( json != null )
				_DB.Delete(json);
		}

		/// <summary>
		/// Delete-then-insert keeps one row per email. Failures are logged, not thrown.
		/// </summary>
		static void SaveLibraryAsJson () {
			try {
				var userEmail = StorageUsers.Me?.email;
				var existingJson = LibraryAsJson.FirstOrDefault(u => u.user_email == userEmail);
				if ( existingJson != null )
					_DB.Delete(existingJson);

				LocalLibraryJson json = new LocalLibraryJson {
					issues_json = JsonConvert.SerializeObject(Issues),
					reviews_json = JsonConvert.SerializeObject(Reviews),
					updated_time = DateTime.Now,
					user_email = userEmail

				};
				_DB.Insert(json);
			} catch ( Exception ex ) {
				Logger.Error(ex);
			}
		}

		public static void UpdateJsonLibraryInDB () {
			try {
				// Nothing is written unless StorageUsers.IsLibraryLoaded is set.
				if ( !StorageUsers.IsLibraryLoaded )
					return;

				Logger.Log("Updating JSON library in DB", null);
				SaveLibraryAsJson();
			} catch ( Exception ex ) {
				Logger.Error("Unable to update json library - ", ex);
			}
		}

		/// <summary>
		/// Sets IsBusy on every review and issue; passing false clears it.
		/// </summary>
		public static void LockImages ( bool isLock = true ) {
			foreach ( var review in Reviews )
				review.IsBusy = isLock;

			foreach ( var issue in Issues )
				issue.IsBusy = isLock;
		}
		public static void UnlockImages () => LockImages(false);

		/// <summary>
		/// After a backend load this is the newest published review, or the oldest when the test
		/// API reversed the list. It is null when Reviews is empty.
		/// </summary>
		internal static ReviewModel GetFreeReview () {
			var freeReview = Reviews.FirstOrDefault();
			return freeReview;
		}
	}
}

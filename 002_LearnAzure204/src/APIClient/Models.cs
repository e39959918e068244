/*
 * Plain data classes for what the backend sends and receives, with no logic and no shared state.
 * ApiResponse carries the failure message, and its generic form adds the payload under data and
 * optional paging. The small *Data wrappers name the single field that payload holds. For example,
 * a reviews reply reads as ApiResponse<ReviewsData>: data.reviews holds ReviewResponse items, and
 * pagination.total_pages sits beside it. Property names stay in snake_case, as the payload's field
 * names do.
 */
using System;
using System.Collections.Generic;

namespace LearnAzure204.APIClient
{
    /// <summary>
    /// One plan of a user, found in UserProfile.subscriptions. Every value is kept as text,
    /// bill_length included, and none is parsed here.
    /// </summary>
    public class Subscription
    {
        public bool is_primary { get; set; }
        public string plan_service { get; set; }
        public string plan_status { get; set; }
        public string plan_type { get; set; }
        public string bill_length { get; set; }
    }

    public class UserProfile
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string pn_id { get; set; }
        public string job_title { get; set; }
        public string location { get; set; }
        public string referral_link_url { get; set; }
        public string image_url { get; set; }
        /// <summary>
        /// Nullable, so a value left out of the payload reads as null rather than being taken for
        /// false.
        /// </summary>
        public bool? notifications_enabled { get; set; }
        public string token { get; set; }
        public DateTime? token_expires_date { get; set; }
        /// <summary>
        /// One string, not a list; any splitting into categories happens wherever it is read.
        /// </summary>
        public string interest_categories { get; set; }
        public List<Subscription> subscriptions { get; set; }
    }

    public class Review
    {
        public int id { get; set; }
        public string title { get; set; }
        public string study_title { get; set; }
        public string author { get; set; }
        public string categories { get; set; }
        public string tags { get; set; }
        public int issue_connected_id { get; set; }
        public int review_number { get; set; }
        public DateTime? published_date { get; set; }
        public string md_url { get; set; }
        public string audio_url { get; set; }
        public string small_image_url { get; set; }
        public string header_image_url { get; set; }
        public string audio_image_url { get; set; }
        public bool? is_favorite { get; set; }
        public bool? is_text_downloaded { get; set; }
        public bool? is_audio_downloaded { get; set; }
    }

    /// <summary>
    /// Adds nothing to Review. It is the type the reviews lists are read into.
    /// </summary>
    public class ReviewResponse : Review { }

    public class Issue
    {
        public int id { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Unlike Review, the dates and the number of an issue stay strings and are not parsed as
        /// DateTime.
        /// </summary>
        public string issue_date { get; set; }
        public string issue_number { get; set; }
        public string published_date { get; set; }
        public string small_image_url { get; set; }
        public string header_image_url { get; set; }
        public bool? coming_soon { get; set; }
        public bool? is_favorite { get; set; }
        public bool? is_text_downloaded { get; set; }
        public bool? is_audio_downloaded { get; set; }
        public bool? is_quiz_passed { get; set; }
    }

    public class IssueResponse : Issue { }

    public class Notification
    {
        public int id { get; set; }
        public int? notification_id { get; set; }
        public string type { get; set; }
        public string category { get; set; }
        public string text { get; set; }
        public string en_description { get; set; }
        public string url { get; set; }
        public int? issue_id { get; set; }
        public DateTime? published_date { get; set; }
        public bool? user_read { get; set; }
    }

    public class UserQuizAnswersBody
    {
        /// <summary>
        /// Starts as an empty list, so answers can be added without a null check.
        /// </summary>
        public List<UserAnswer> user_answers { get; set; } = new List<UserAnswer>();

        public class UserAnswer
        {
            public int question_id { get; set; }
            /// <summary>
            /// A string, while question_id is an int.
            /// </summary>
            public string answer_id { get; set; }
            public bool answer_status { get; set; }
        }
    }

    /// <summary>
    /// Every answer of the backend: a message on failure, the payload under data.
    /// </summary>
    public class ApiResponse
    {
        public string message { get; set; }
    }

    public class ApiResponse<T> : ApiResponse
    {
        public T data { get; set; }
        /// <summary>
        /// Null when a reply carries no paging.
        /// </summary>
        public Pagination pagination { get; set; }
    }

    public class Pagination
    {
        public int total_pages { get; set; }
    }

    public class UserData { public UserProfile user { get; set; } }
    public class IssuesData { public List<IssueResponse> issues { get; set; } }
    public class ReviewsData { public List<ReviewResponse> reviews { get; set; } }
    public class NotificationsData { public List<Notification> notifications { get; set; } }
}

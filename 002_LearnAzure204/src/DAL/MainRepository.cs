/*
 * Declares the schema of the app's local SQLite store as nested row classes mapped by sqlite-net
 * attributes. It opens one connection shared through a static field and exposes one query property
 * per table. InitDatabase(path) must run before any table property is read, because each property
 * calls into _DB. Rows refer to each other only through plain integer columns such as issue_id,
 * quiz_id, quiz_question_id, review_id and user_id, and no foreign keys are declared, so keeping
 * those links consistent falls to the code that writes the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static LearnAzure204.DAL.MainRepository;

using LearnAzure204.APIClient;

using SQLite;

namespace LearnAzure204.DAL
{

    /// <summary>
    /// Non-static class used as a namespace for the row types plus static database state; nothing
    /// here needs an instance.
    /// </summary>
    public class MainRepository
    {
        /// <summary>
        /// Maps a remote url, indexed for lookup, to a local file_path, with type holding one of
        /// the three constants below.
        /// </summary>
        [Table("[local-cache-file]")]
        public class LocalCacheFile
        {
            /// <summary>
            /// Values meant for the type column; they are plain strings, so a misspelled value
            /// still stores without error.
            /// </summary>
            public const string Image = "image";
            public const string Audio = "audio";
            public const string Text = "text";

            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public string type { get; set; }
            [Indexed]
            public string url { get; set; }
            public bool is_downloaded_by_user { get; set; }
            /// <summary>
            /// Nullable, so a cached file does not need to belong to a content item.
            /// </summary>
            public int? related_content_id { get; set; }
            public string file_path { get; set; }
        }

        [Table("[favorite-items]")]
        public class LocalFavoriteItem
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            /// <summary>
            /// Content is identified by this string rather than by an integer id.
            /// </summary>
            public string content_full_number { get; set; }
        }

        [Table("issue")]
        public class LocalIssue
        {
            /// <summary>
            /// No AutoIncrement, so the caller supplies the id. Inserting a second row with an id
            /// that already exists violates the primary key, unless InsertOrReplace is used.
            /// </summary>
            [PrimaryKey]
            public int id { get; set; }

            public string title { get; set; }
            public string issue_date { get; set; }
            public int issue_number { get; set; }
            public DateTime? published_date { get; set; }

            public string overview_content { get; set; }
            public int audio_id { get; set; }
            public string audio_title { get; set; }
            public string audio_url { get; set; }
            public string small_image_url { get; set; }
            public string header_image_url { get; set; }
            /// <summary>
            /// Stored as a single string column; any list it holds has to be split by the reader.
            /// </summary>
            public string connected_reviews { get; set; }
        }

        /// <summary>
        /// Per-user flags for an issue, joined through issue_id and user_id. The nullable bools let
        /// "unset" differ from false.
        /// </summary>
        [Table("user-issue")]
        public class LocalUserIssue
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }

            public int issue_id { get; set; }
            public int user_id { get; set; }
            public bool? is_favorite { get; set; }
            public bool? is_text_downloaded { get; set; }
            public bool? is_audio_downloaded { get; set; }
            public bool? is_quiz_passed { get; set; }
        }

        /// <summary>
        /// Keeps raw JSON text for issues and reviews together with the time it was saved and the
        /// email it belongs to.
        /// </summary>
        [Table("[local-library-json]")]
        public class LocalLibraryJson
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }

            public string issues_json { get; set; }
            public string reviews_json { get; set; }
            /// <summary>
            /// With the connection opened with storeDateTimeAsTicks set to true, this is stored as
            /// a tick count.
            /// </summary>
            public DateTime updated_time { get; set; }
            public string user_email { get; set; }
        }

        [Table("notification")]
        public class LocalNotification
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            /// <summary>
            /// Id from the remote source, kept apart from the local autoincrement id so that one
            /// remote notification can be matched to its stored row.
            /// </summary>
            public int remote_notification_id { get; set; }
            public string type { get; set; }
            public string text { get; set; }
            public int? issue_id { get; set; }
            public string url { get; set; }
            public bool is_new { get; set; }
            public DateTime? published_date { get; set; }
        }

        [Table("quiz")]
        public class LocalQuiz
        {
            /// <summary>
            /// Quiz, question and review rows all take ids from the caller, the same as LocalIssue.
            /// </summary>
            [PrimaryKey]
            public int id { get; set; }
            public int issue_id { get; set; }
            public string issue_date { get; set; }
            public string quiz_title { get; set; }
        }

        [Table("quiz-question")]
        public class LocalQuizQuestion
        {
            [PrimaryKey]
            public int id { get; set; }
            public int quiz_id { get; set; }
            public int review_id { get; set; }
            public string review_study_title { get; set; }
            public string review_author { get; set; }
            /// <summary>
            /// Integer only; nothing in this file ties it to a LocalQuizAnswer id or to an answer
            /// position.
            /// </summary>
            public int correct_answer { get; set; }
            public string question_title { get; set; }
        }

        [Table("quiz-answer")]
        public class LocalQuizAnswer
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public int quiz_question_id { get; set; }
            public string answer_title { get; set; }
        }

        /// <summary>
        /// One answer chosen by a user for a question; answer_status is free text.
        /// </summary>
        [Table("user-quiz-answer")]
        public class LocalUserQuizAnswer
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }
            public int quiz_question_id { get; set; }
            public int quiz_answer_id { get; set; }
            public int user_id { get; set; }
            public string answer_status { get; set; }
        }

        [Table("review")]
        public class LocalReview
        {
            [PrimaryKey]
            public int id { get; set; }
            public string title { get; set; }
            public string author { get; set; }
            public string study_title { get; set; }
            /// <summary>
            /// Comma-separated text in the same style that LocalUserProfile.GetCategories splits.
            /// </summary>
            public string categories { get; set; }
            public string tags { get; set; }
            public int issue_connected_id { get; set; }
            public DateTime? published_date { get; set; }
            public string md_url { get; set; }
            public string audio_url { get; set; }
            public string small_image_url { get; set; }
            public string header_image_url { get; set; }
            public string audio_image_url { get; set; }
        }

        /// <summary>
        /// Same per-user flag pattern as LocalUserIssue, keyed by review_id.
        /// </summary>
        [Table("user-review")]
        public class LocalUserReview
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }

            public int review_id { get; set; }
            public int user_id { get; set; }
            public bool? is_favorite { get; set; }
            public bool? is_text_downloaded { get; set; }
            public bool? is_audio_downloaded { get; set; }
        }

        /// <summary>
        /// category_id and category_full_number are both kept; passed_date is text, not a DateTime.
        /// </summary>
        [Table("tests-passed")]
        public class LocalTestPassed
        {
            [PrimaryKey, AutoIncrement]
            public int id { get; set; }

            public int category_id { get; set; }
            public string category_full_number { get; set; }
            public string passed_date { get; set; }
        }

        /// <summary>
        /// The Column attributes repeat each property name except is_notifications_enabled, which
        /// is stored in the column notifications_enabled. Queries written as raw SQL must use that
        /// column name.
        /// </summary>
        [Table("[user-profile]")]
        public class LocalUserProfile
        {
            [PrimaryKey, AutoIncrement]
            [Column("id")]
            public int id { get; set; }

            [Column("first_name")]
            public string first_name { get; set; }

            [Column("last_name")]
            public string last_name { get; set; }

            [Column("email")]
            public string email { get; set; }

            [Column("password")]
            public string password { get; set; }

            [Column("last_login")]
            public DateTime? last_login { get; set; }

            [Column("is_logged_in")]
            public bool is_logged_in { get; set; }

            [Column("is_library_loaded")]
            public bool is_library_loaded { get; set; }

            [Column("account_id")]
            public string account_id { get; set; }

            [Column("occupation")]
            public string occupation { get; set; }

            [Column("status")]
            public string status { get; set; }

            [Column("location")]
            public string location { get; set; }

            [Column("membership_plan")]
            public string membership_plan { get; set; }

            [Column("user_type")]
            public string user_type { get; set; }

            [Column("last_payment_date")]
            public string last_payment_date { get; set; }

            [Column("referral_link")]
            public string referral_link { get; set; }

            [Column("image_url")]
            public string image_url { get; set; }

            [Column("image_path")]
            public string image_path { get; set; }

            [Column("notifications_enabled")]
            public bool is_notifications_enabled { get; set; }

            [Column("token")]
            public string token { get; set; }

            [Column("token_expired")]
            public DateTime? token_expired { get; set; }

            [Column("custom_font_size")]
            public double? custom_font_size { get; set; }

            [Column("is_dark_theme")]
            public bool? is_dark_theme { get; set; }

            [Column("is_quiz_section_opened")]
            public bool? is_quiz_section_opened { get; set; }

            [Column("is_old_review_opened")]
            public bool? is_old_review_opened { get; set; }

            [Column("active_exam")]
            public int active_exam { get; set; }

            [Column("categories")]
            public string categories { get; set; }

            /// <summary>
            /// Splits on commas, then trims and lowercases each part: "Knee, Hip " gives ["knee",
            /// "hip"]. A null value gives an empty list, but an empty string gives [""] because
            /// Split returns one empty element.
            /// </summary>
            public List<string> GetCategories()
            {
                return categories?.Split(',').Select(c => c.Trim().ToLower()).ToList() ?? new List<string>();
            }

            /// <summary>
            /// Copies only six fields back into the API shape: names, occupation as job_title,
            /// location, the notification flag, and categories lowercased, with null sent as "".
            /// Email, token and subscription data are not included.
            /// </summary>
            public UserProfile AsUserProfile()
            {
                var user = new UserProfile()
                {
                    first_name = first_name,
                    last_name = last_name,
                    job_title = occupation,
                    location = location,
                    notifications_enabled = is_notifications_enabled,
                    interest_categories = categories?.ToLower() ?? ""
                };
                return user;
            }

            /// <summary>
            /// Exact, case-sensitive names; "ID" or "Categories" would not match.
            /// </summary>
            private static readonly string[] _localFields = { "id", "is_dark_theme", "custom_font_size", "categories", "is_old_review_opened", "is_quiz_section_opened", "active_exam" };
            /// <summary>
            /// Returns true for exactly the seven column names in _localFields and false for
            /// everything else, null included.
            /// </summary>
            public static bool IsLocalField(string fieldName)
            {
                return _localFields.Contains(fieldName);
            }
        }

        /// <summary>
        /// Null until InitDatabase succeeds. It is public and mutable, so it can be replaced from
        /// outside, and every table property then uses the new connection.
        /// </summary>
        public static SQLiteConnection _DB;
        /// <summary>
        /// Opens the file and ensures the tables exist. On any exception it prints the error and
        /// ends the process with code -1, so callers never get control back after a failure.
        /// </summary>
        public static void InitDatabase(string path)
        {
            try
            {
                // The second argument is storeDateTimeAsTicks, so DateTime columns are written as
                // ticks.
                _DB = new SQLiteConnection(path, true);
                CreateTables();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// sqlite-net's CreateTable creates a table that is missing and adds columns that are new
        /// on an existing one. It does not drop anything, so running this on every start keeps
        /// existing data.
        /// </summary>
        private static void CreateTables()
        {
            _DB.CreateTable<LocalUserProfile>();
            _DB.CreateTable<LocalIssue>();
            _DB.CreateTable<LocalUserIssue>();
            _DB.CreateTable<LocalFavoriteItem>();
            _DB.CreateTable<LocalQuiz>();
            _DB.CreateTable<LocalQuizQuestion>();
            _DB.CreateTable<LocalQuizAnswer>();
            _DB.CreateTable<LocalUserQuizAnswer>();
            _DB.CreateTable<LocalNotification>();
            _DB.CreateTable<LocalCacheFile>();
            _DB.CreateTable<LocalLibraryJson>();
            _DB.CreateTable<LocalTestPassed>();
        }

        /// <summary>
        /// Each read builds a new TableQuery on the current connection, and the query runs only
        /// when it is enumerated. Reading any of these before InitDatabase throws, because _DB is
        /// still null.
        /// </summary>
        public static TableQuery<LocalUserProfile> LocalUserProfiles => _DB.Table<LocalUserProfile>();
        public static TableQuery<LocalTestPassed> LocalTestsPassed=> _DB.Table<LocalTestPassed>();
        public static TableQuery<LocalFavoriteItem> LocalFavorites => _DB.Table<LocalFavoriteItem>();
        public static TableQuery<LocalIssue> LocalIssues => _DB.Table<LocalIssue>();
        public static TableQuery<LocalUserIssue> LocalUserIssues => _DB.Table<LocalUserIssue>();
        public static TableQuery<LocalQuiz> LocalQuizzes => _DB.Table<LocalQuiz>();
        public static TableQuery<LocalQuizQuestion> LocalQuizQuestions => _DB.Table<LocalQuizQuestion>();
        public static TableQuery<LocalQuizAnswer> LocalQuizAnswers => _DB.Table<LocalQuizAnswer>();
        public static TableQuery<LocalUserQuizAnswer> LocalUserQuizAnswers => _DB.Table<LocalUserQuizAnswer>();
        public static TableQuery<LocalNotification> Notifications => _DB.Table<LocalNotification>();
        public static TableQuery<LocalCacheFile> CacheFiles => _DB.Table<LocalCacheFile>();
        public static TableQuery<LocalLibraryJson> LibraryAsJson => _DB.Table<LocalLibraryJson>();
    }
}

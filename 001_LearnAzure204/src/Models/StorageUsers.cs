/*
 * Keeps the current user's profile in the static Me, backed by the first row of the local
 * MainRepository profile table, and wraps registration, login-state checks and settings updates
 * around it. A static constructor loads or inserts that row before any member is used. Register
 * and then FinishRegister build a new account in two steps, while SaveSettingsAndCheckSubscription
 * merges a profile received from elsewhere and gates access on subscription status. Most setters
 * write Me to the local database first and then push a snapshot to Api.Instance.UpdateProfile on a
 * background task. Failures are reported through App.Error or Logger and become false or a silent
 * return, so they never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using LearnAzure204.APIClient;
using LearnAzure204.DAL;
using LearnAzure204.Services;
using LearnAzure204.Views;
using Xamarin.Forms;

namespace LearnAzure204.Models
{
    public static class StorageUsers
    {
        public const string UserTypeFree = "free";
        public const string UserTypeRegular = "regular";
        public const string UserTypeClinic = "clinic";

        public const string MembershipFree = "free";
        public const string MembershipMonthly = "monthly";
        public const string MembershipYearly = "yearly";
        public const string MembershipExpired = "expired";

        /// <summary>
        /// Every other member reads and writes this profile; the static constructor makes it
        /// non-null at start, but IsLoggedIn may later set it to null.
        /// </summary>
        public static MainRepository.LocalUserProfile Me { get; set; }
        /// <summary>
        /// The user_type and membership_plan checks compare the lower-cased stored value, and a
        /// null Me or null field makes each one false.
        /// </summary>
        public static bool IsFreeUser => Me?.user_type?.ToLower() == "free";
        public static bool IsClinicUser => Me?.user_type?.ToLower() == UserTypeClinic;
        public static bool IsRegularUser => Me?.user_type?.ToLower() == UserTypeRegular;

        public static bool IsMonthlyMembership => Me?.membership_plan?.ToLower() == MembershipMonthly;
        public static bool IsYearlyMembership => Me?.membership_plan?.ToLower() == MembershipYearly;
        private static bool IsFreeMembership => Me?.membership_plan?.ToLower() == "free";
        public static bool IsExpiredMembership => Me?.membership_plan?.ToLower() == MembershipExpired;
        /// <summary>
        /// Locked means the plan is free or expired; monthly, yearly or any other value counts as
        /// unlocked.
        /// </summary>
        public static bool IsLockedMembership => IsFreeMembership || IsExpiredMembership;

        /// <summary>
        /// These session flags live in memory only and start as false; nothing reads them back from
        /// the stored profile.
        /// </summary>
        public static bool IsLibraryLoaded { get; set; }
        public static bool IsProfileLoaded { get; set; }

        /// <summary>
        /// Copied from Me after a settings merge; CurrentPassword holds whatever Me.password
        /// stores, which Register sets to the salted hash, not the typed text.
        /// </summary>
        public static string CurrentEmail { get; private set; }
        public static string CurrentPassword { get; private set; }
        
        /// <summary>
        /// Runs once before the first use of any member, so Me starts as the first stored profile,
        /// or as a fresh empty row inserted for it.
        /// </summary>
        static StorageUsers()
        {
            Me = MainRepository.LocalUserProfiles.FirstOrDefault();
            if (Me == null)
            {
                MainRepository._DB.Insert(Me = new MainRepository.LocalUserProfile());
            }
        }

        public static bool Register(string email, string password)
        {
            try
            {
                email = email.Trim().ToLower();
                var user = MainRepository.LocalUserProfiles.FirstOrDefault(u => u.email == email);
                if (user != null)
                {
                    // A duplicate reaches the caller only as App.Error plus false, through the
                    // catch below.
                    throw new InvalidOperationException("User with email '" + email + "' already registered");
                }

                user = new MainRepository.LocalUserProfile
                {
                    email = email,
                    password = HashPassword(password),
                    first_name = "",
                    last_name = "",
                    categories = "",
                    membership_plan = "free",
                    user_type = "free",
                };
                MainRepository._DB.Insert(user);
                // The new user becomes Me but stays logged out until FinishRegister sets
                // is_logged_in.
                Me = user;
                return true;
            }
            catch (Exception e)
            {
                App.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// A salted PBKDF2 hash ("salt:hash" in base64), so the password itself is never stored.
        /// </summary>
        private static string HashPassword(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            // 100000 SHA-256 iterations over a random 16-byte salt give a 32-byte key; both salt
            // and key are needed to check a password later, so both are stored.
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        public static bool FinishRegister(string firstName, string lastName)
        {
            try
            {
                // Register must have filled email and password first; the empty profile from the
                // static constructor fails this check.
                if (Me?.email == null || Me?.password == null)
                {
                    throw new Exception("Email or Password not set on previous step");
                }
                Me.first_name = firstName;
                Me.last_name = lastName;
                Me.is_logged_in = true;
                MainRepository._DB.Update(Me);
                return true;
            }
            catch (Exception e)
            {
                App.Error(e.Message);
                return false;
            }
        }

        private static bool CheckSubscription(MainRepository.LocalUserProfile user)
        {
            // Any status other than active or cancelled, null included, sends the user to
            // WelcomePage on the main thread without awaiting, and the caller gets false.
            if (user.status != "active" && user.status != "cancelled")
            {
                // if subscription is expired - should subscribe. 
                Device.InvokeOnMainThreadAsync(
                    () => AppShell.Goto<WelcomePage>());
                return false;
            }
            return true;
        }

        public static bool SaveSettingsAndCheckSubscription(MainRepository.LocalUserProfile user)
        {
            try
            {
                // The first stored profile is reloaded rather than the current Me being used, so
                // the merge always targets that persisted row.
                Me = MainRepository.LocalUserProfiles.FirstOrDefault();
                if (Me == null)
                {
                    Me = user;
                    MainRepository._DB.Insert(Me);
                }
                else
                {
                    // The filter given to Map is true only for names IsLocalField does not flag,
                    // so local-only fields of the stored row are left out of the copy.
                    Me.Map(user, (value, name) => !MainRepository.LocalUserProfile.IsLocalField(name));
                    // Categories are assigned again only when the incoming value is non-blank.
                    if(!string.IsNullOrWhiteSpace(user.categories))
                    {
                        Me.categories = user.categories;
                    }
                }
                if (!string.IsNullOrEmpty(user.image_url))
                {
                    Me.image_path = Services.CacheEngine.Instance.GetImage(user.image_url);
                }
                Me.last_login = DateTime.Now;
                Me.is_logged_in = true;
                IsProfileLoaded = true;
                // Saving and setting the login state happen before the subscription check, so a
                // false result still leaves the user stored as logged in.
                MainRepository._DB.Update(Me);
                CurrentEmail = Me.email;
                CurrentPassword = Me.password;
                if (!CheckSubscription(Me))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                App.Error(e.Message);
                return false;
            }
        }

        public static void EnsureProfileUpdated()
        {
        }
        


        public static void SaveUserCategories(List<string> categories)
        {
            try
            {
                Me.categories = string.Join(",", categories);
                MainRepository._DB.Update(Me);
                // The API copy is taken before Task.Run, so the upload sends the values as of this
                // call; it is not awaited, and its failures fall outside this catch.
                var apiProfile = Me.AsUserProfile();
                Task.Run(() => Api.Instance.UpdateProfile(apiProfile));
            }
            catch (Exception e)
            {
                App.Error(e.Message);
            }
        }

        public static void SaveUserOccupation(string occupation)
        {
            try
            {
                Me.occupation = occupation;
                MainRepository._DB.Update(Me);
                var apiProfile = Me.AsUserProfile();
                Task.Run(() => Api.Instance.UpdateProfile(apiProfile));
            }
            catch (Exception e)
            {
                App.Error(e.Message);
            }
        }

        public static void SaveUserName(string name)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    return;
                }
                name = name.Trim();
                // Example: "  Ann Marie Lee " trims to "Ann Marie Lee" and splits into three
                // words; first_name becomes "Ann". A single word such as "Ann" returns without
                // saving.
                string[] names = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (names.Length < 2)
                {
                    return;
                }
                Me.first_name = names[0].Trim();
                // The last name is taken from the trimmed string rather than from names, so middle
                // words stay: "Ann Marie Lee" gives "Marie Lee", and "Ann  Lee" gives " Lee"
                // trimmed to "Lee".
                Me.last_name = name.Substring(name.IndexOf(' ') + 1).Trim();
                MainRepository._DB.Update(Me);
                var apiProfile = Me.AsUserProfile();
                Task.Run(() => Api.Instance.UpdateProfile(apiProfile));
            }
            catch (Exception e)
            {
                App.Error(e.Message);
            }
        }

        public static void OnLibraryLoaded()
        {
            try
            {
                Me.is_library_loaded = true;
                // Sets both the persisted flag and the in-memory one; Logout clears both.
                IsLibraryLoaded = true;
                MainRepository._DB.Update(Me);
            }
            catch (Exception e)
            {
                App.Error(e.Message);
            }
        }

        public static List<string> GetUserCategories()
        {
            try
            {
                // Reverses the comma join in SaveUserCategories: "a,,b" yields [a, b], and null or
                // empty categories yield an empty list.
                return Me.categories?
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .ToList() ?? new List<string>();
            }
            catch (Exception e)
            {
                App.Error(e.Message);
                return new List<string>();
            }
        }

        public static void SaveNotificationsEnabled()
        {
            try
            {
                // A null Me and a false flag both fail this check; the exception is only reported,
                // and nothing is saved or uploaded.
                if (Me?.is_logged_in != true)
                {
                    throw new Exception("User was not logged-in");
                }
                Me.is_notifications_enabled = true;
                MainRepository._DB.Update(Me);
                var apiProfile = Me.AsUserProfile();
                Task.Run(() => Api.Instance.UpdateProfile(apiProfile));
            }
            catch (Exception e)
            {
                App.Error(e.Message);
            }
        }

        public static void SaveReviewSettings(double? currentFontSize, bool? isDarkTheme)
        {
            try
            {
                if (Me?.is_logged_in != true)
                {
                    throw new Exception("User was not logged-in");
                }
                // Both values are written as given, so passing null clears a stored preference.
                Me.custom_font_size = currentFontSize;
                Me.is_dark_theme = isDarkTheme;
                MainRepository._DB.Update(Me);
            }
            catch (Exception e)
            {
                App.Error(e.Message);
            }
        }

        public static void SaveTrackingFlags(bool? isQuizSectionOpened, bool? isOldReviewOpened)
        {
            try
            {
                // Unlike SaveReviewSettings, a null argument leaves the stored flag unchanged; the
                // row is still updated when both are null.
                if (isQuizSectionOpened != null)
                {
                    Me.is_quiz_section_opened = isQuizSectionOpened;
                }
                if (isOldReviewOpened != null)
                {
                    Me.is_old_review_opened = isOldReviewOpened;
                }
                MainRepository._DB.Update(Me);
            }
            catch (Exception e)
            {
                App.Error(e.Message);
            }
        }

        public static void Logout()
        {
            try
            {
                // The row keeps its email and password; only login, library and token state is
                // cleared, and errors go to Logger rather than App.Error.
                Me.is_logged_in = false;
                Me.is_library_loaded = false;
                Me.token = null;
                IsLibraryLoaded = false;
                MainRepository._DB.Update(Me);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to Logout", e);
            }
        }
        
        
         
        public static bool IsLoggedIn()
        {
            try
            {
                // Me is replaced with the first stored profile marked logged in; when there is
                // none, Me becomes null and the result is false, and members that dereference Me
                // then end in their catch blocks.
                Me = MainRepository.LocalUserProfiles.FirstOrDefault(u => u.is_logged_in);
                return Me != null;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to check IsLoggedIn", e);
                return false;
            }
        }
    }
}

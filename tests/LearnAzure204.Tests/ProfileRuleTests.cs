/*
 * Checks the signed-in profile rules. These are the mapping of a backend UserProfile by
 * ToRegisteredUser, LocalUserProfile's category handling and outgoing profile, which columns stay
 * on the device, and the StorageUsers saves that write the LocalUserProfiles table. The pure
 * conversions need no setup. The save tests sign in to Backend, insert a starting row, keep
 * StorageUsers.Me and the table restorable, and inspect the row after the save.
 */
using System.Collections.Generic;
using System.Linq;
using LearnAzure204.APIClient;
using LearnAzure204.DAL;
using LearnAzure204.Models;
using Xunit;
using static LearnAzure204.DAL.MainRepository;

namespace LearnAzure204.Tests
{
    /// <summary>
    /// The signed-in profile: ConverterExtensions.ToRegisteredUser, LocalUserProfile and the
    /// StorageUsers saves.
    /// </summary>
    [Collection("Rules")]
    public class ProfileRuleTests
    {
        /// <summary>
        /// Subscriptions as "service:primary(p or -):status:bill_length" joined by "|"; null for none.
        /// </summary>
        static List<Subscription> Subscriptions(string text) => text?.Split('|').Select(s => s.Split(':')).Select(f => new Subscription
        {
            plan_service = f[0],
            is_primary = f[1] == "p",
            plan_status = f[2],
            plan_type = f[2] + "-type",
            bill_length = f[3],
        }).ToList();

        /// <summary>
        /// A primary rr subscription wins over a primary of another service, then any primary is
        /// taken, and a non-primary alone gives no status. A bill length of 1 yields monthly, while
        /// 12 or no chosen subscription yields yearly.
        /// </summary>
        [Theory]
        [InlineData("ms:p:cancelled:12|rr:p:active:1", "active", "monthly")]
        [InlineData("rr:-:expired:1|ms:p:cancelled:12", "cancelled", "yearly")]
        [InlineData("rr:-:expired:1", null, "yearly")]
        [InlineData(null, null, "yearly")]
        public void ToRegisteredUser_ChoosesPrimaryRrThenAnyPrimary_AndPlanFromBillLength(string subscriptions, string status, string plan)
        {
            var user = new UserProfile { email = "a@example.com", subscriptions = Subscriptions(subscriptions) }.ToRegisteredUser();

            Assert.Equal(status, user.status);
            // user_type comes from the chosen subscription's plan_type, which the helper builds as
            // the status plus -type.
            Assert.Equal(status == null ? null : status + "-type", user.user_type);
            Assert.Equal(plan, user.membership_plan);
        }

        [Theory]
        [InlineData(" Compute, STORAGE ,Security", new[] { "compute", "storage", "security" })]
        [InlineData(null, new string[0])]
        public void GetCategories_SplitsTrimsAndLowercases(string categories, string[] expected)
        {
            // The text is split on commas and each part is trimmed and lowercased. Null gives an
            // empty array.
            Assert.Equal(expected, new LocalUserProfile { categories = categories }.GetCategories());
        }

        [Theory]
        [InlineData("Compute,Storage", "compute,storage")]
        [InlineData(null, "")]
        public void AsUserProfile_SendsTheEditableFieldsOnly(string categories, string sent)
        {
            // Local names map to the API's: occupation becomes job_title, and
            // is_notifications_enabled becomes notifications_enabled.
            var profile = new LocalUserProfile
            {
                first_name = "Ada",
                last_name = "Lovelace",
                occupation = "Developer",
                location = "London",
                is_notifications_enabled = true,
                categories = categories,
                email = "ada@example.com",
                token = "secret",
            }.AsUserProfile();

            Assert.Equal(("Ada", "Lovelace", "Developer", "London", true), (profile.first_name, profile.last_name, profile.job_title, profile.location, profile.notifications_enabled));
            // Categories are sent lowercased with their commas kept, and null is sent as an empty
            // string. email and token are left out of the update.
            Assert.Equal(sent, profile.interest_categories);
            Assert.Null(profile.email);
            Assert.Null(profile.token);
        }

        [Theory]
        [InlineData("id", true)]
        [InlineData("custom_font_size", true)]
        [InlineData("email", false)]
        [InlineData("token", false)]
        public void IsLocalField_NamesDeviceOnlyColumns(string name, bool local)
        {
            // id and custom_font_size exist only on the device, while email and token belong to
            // the account.
            Assert.Equal(local, LocalUserProfile.IsLocalField(name));
        }

        /// <summary>
        /// With three words, the first is the first name and the other two form the last name. One
        /// word, or only spaces, leaves the stored name as it was.
        /// </summary>
        [Theory]
        [InlineData("Ada King Lovelace", "Ada", "King Lovelace")]
        [InlineData("Ada", "Old", "Name")]
        [InlineData("   ", "Old", "Name")]
        public void SaveUserName_SplitsFirstWordFromTheRest(string name, string first, string last)
        {
            _ = RuleSupport.Phone;
            var me = StorageUsers.Me;
            using (RuleSupport.Restore(() => StorageUsers.Me = me))
            using (RuleSupport.KeepRows<LocalUserProfile>())
            using (var backend = new Backend())
            {
                var user = backend.SignIn();
                var stored = new LocalUserProfile { email = user.email, token = user.token, first_name = "Old", last_name = "Name" };
                _DB.Insert(stored);
                // The row is inserted first so that stored.id identifies it for the later lookup.
                // It is also made current so that SaveUserName edits it.
                StorageUsers.Me = stored;

                StorageUsers.SaveUserName(name);
                // Only a name that changes the profile sends an update, so the PUT is awaited only
                // in that case.
                if (first != "Old")
                {
                    // The profile update is sent in the background; wait for it before the server goes.
                    Assert.True(backend.WaitForLog("PUT /api/profile"));
                }

                var row = LocalUserProfiles.First(p => p.id == stored.id);
                Assert.Equal((first, last), (row.first_name, row.last_name));
            }
        }

        [Fact]
        public void SaveSettingsAndCheckSubscription_CopiesTheSignedInFields_KeepsIdAndLocalFields()
        {
            _ = RuleSupport.Phone;
            var me = StorageUsers.Me;
            using (RuleSupport.Restore(() => StorageUsers.Me = me))
            using (RuleSupport.KeepRows<LocalUserProfile>())
            using (var backend = new Backend())
            {
                // The backend grants this address a subscription, so the signed-in user comes back
                // active and the save returns true.
                backend.Server.GiveSubscription("student@example.com");
                var user = backend.SignIn();
                // The stored row holds stale account fields alongside device-only settings.
                var stored = new LocalUserProfile
                {
                    email = "old@example.com",
                    first_name = "Old",
                    last_name = "Name",
                    token = "old-token",
                    status = "expired",
                    custom_font_size = 18,
                    is_dark_theme = true,
                    active_exam = 204,
                };
                _DB.Insert(stored);

                Assert.True(StorageUsers.SaveSettingsAndCheckSubscription(user.ToRegisteredUser()));

                // There is still a single row with the old id, so the save overwrites the existing
                // row instead of inserting another.
                var row = Assert.Single(LocalUserProfiles.ToList());
                Assert.Equal(stored.id, row.id);
                Assert.Equal(("student@example.com", "Alex", "Student", user.token, "active"), (row.email, row.first_name, row.last_name, row.token, row.status));
                // Device-only fields survive the copy, and the user is marked as logged in.
                Assert.Equal((18.0, true, 204), (row.custom_font_size, row.is_dark_theme, row.active_exam));
                Assert.True(row.is_logged_in);
            }
        }
    }
}

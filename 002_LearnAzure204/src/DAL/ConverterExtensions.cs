/*
 * Maps a UserProfile returned by the API client to the MainRepository.LocalUserProfile row that is
 * stored locally. One subscription is chosen from the profile's list, and it supplies the status,
 * plan type and billing fields.
 */
using System.Linq;

using LearnAzure204.APIClient;

namespace LearnAzure204.DAL
{
    public static class ConverterExtensions
    {
        public static MainRepository.LocalUserProfile ToRegisteredUser(this UserProfile userProfile)
        {
            // Picks a subscription in this order: first a primary one whose plan_service is "rr",
            // then any primary one, then a new empty Subscription. If subscriptions is null, both
            // `?.` calls yield null, so the empty Subscription is used and the plan fields below
            // get its defaults.
            var subscription = userProfile.subscriptions?.FirstOrDefault(s => s.is_primary && s.plan_service == "rr") ??
                               userProfile.subscriptions?.FirstOrDefault(s => s.is_primary) ??
                               new Subscription();

            // bill_length "1" gives "monthly"; any other value, null included, gives "yearly".
            // notifications_enabled is compared with true, so anything that is not true becomes
            // false. id, password, login state and the local settings columns are not set and keep
            // their defaults.
            var user = new MainRepository.LocalUserProfile()
            {
                first_name = userProfile.first_name,
                last_name = userProfile.last_name,
                email = userProfile.email,
                account_id = userProfile.pn_id,
                occupation = userProfile.job_title,
                status = subscription.plan_status,
                location = userProfile.location,
                membership_plan = subscription.bill_length == "1" ? "monthly" : "yearly",
                user_type = subscription.plan_type,
                referral_link = userProfile.referral_link_url,
                image_url = userProfile.image_url,
                is_notifications_enabled = userProfile.notifications_enabled == true,
                token = userProfile.token,
                token_expired = userProfile.token_expires_date,
                categories = userProfile.interest_categories
            };

            return user;
        }
    }
}

/*
 * Reads and writes five stored values through CrossSettings, each kept under its own property name
 * taken with nameof, so renaming a property reads a different key and starts from the default. The
 * login popup writes the login flag, user id, user details and email together after a successful
 * login.
 */
using System.Text.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Dalrero.Helpers
{
    /// <summary>
    /// The app's stored values. They are kept through CrossSettings, so they survive a restart.
    /// </summary>
    public static class Settings
    {
        private static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        public static bool IsUserLoggedIn
        {
            // Nothing stored reads as logged out.
            get { return AppSettings.GetValueOrDefault(nameof(IsUserLoggedIn), false); }
            set { AppSettings.AddOrUpdateValue(nameof(IsUserLoggedIn), value); }
        }

        public static int CurrentUserUID
        {
            // Reads 0 until a user id has been stored.
            get { return AppSettings.GetValueOrDefault(nameof(CurrentUserUID), 0); }
            set { AppSettings.AddOrUpdateValue(nameof(CurrentUserUID), value); }
        }

        /// <summary>
        /// Stored as JSON text; nothing stored gives an empty UserDetails.
        /// </summary>
        public static UserDetails CurrentUserDetails
        {
            get
            {
                // Empty text stands for nothing stored. Any other text must be JSON of a
                // UserDetails: storing null writes the text null, which reads back as null rather
                // than an empty UserDetails.
                string sDetails = AppSettings.GetValueOrDefault(nameof(CurrentUserDetails), "");
                return sDetails.Length == 0 ? new UserDetails() : JsonSerializer.Deserialize<UserDetails>(sDetails);
            }
            set { AppSettings.AddOrUpdateValue(nameof(CurrentUserDetails), JsonSerializer.Serialize(value)); }
        }

        public static bool IsHDOn
        {
            get { return AppSettings.GetValueOrDefault(nameof(IsHDOn), false); }
            set { AppSettings.AddOrUpdateValue(nameof(IsHDOn), value); }
        }

        public static string LastUsedEmailAddress
        {
            // Empty text until a login stores an address.
            get { return AppSettings.GetValueOrDefault(nameof(LastUsedEmailAddress), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(LastUsedEmailAddress), value); }
        }
    }
}

/*
 * Holds app-wide constants (server address, category and attribute ids, display limits) and wraps
 * a persistent key-value settings store for language, login details and a language-chosen flag.
 * Every property reads and writes through AppSettings, so stored values survive app restarts.
 * Getters fall back to a default when the key has never been written, and setters write straight
 * to the store.
 */
using System;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Solritra
{
    public static class Config
    {
        #region CONFIG

        public const string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";

        /// <summary>
        /// Members take the implicit values 0 to 3 in declared order, so reordering them changes
        /// their numbers.
        /// </summary>
        public enum Tabs {
            Market,
            KB,
            Clinic,
            Profile
        }
        #endregion

        public const string DOMAIN = "https://b2b.store.example";

        // The server's address under the names the pages read it by.
        public const string ServerUrl = DOMAIN, baseUrl = DOMAIN, BaseURL = DOMAIN, BaseURLExternal = DOMAIN, WEB_API_URL_V3 = DOMAIN, ApiLink = DOMAIN + "/api";

        public const int COUNTRY_ID = 52;

        public const string FORUM_URL = "http://forum.example/forum/";
        public const string FORUM_SECRET = "YOUR_FORUM_SECRET";
        public const string FORUM_ID = "YOUR_FORUM_ID";

        /// <summary>
        /// Unlike its neighbours, this is a mutable static field rather than a const, so code can
        /// change it at run time and every later reader sees the new value.
        /// </summary>
        public static int BannerRotateInterval = 4000;

        public const int COMPRESS_PERCENTAGE = 60;
        public const int CATEGORY_PLANT = 1;

        public const int KB_CATEGORY_PEST = 1;
        public const int KB_CATEGORY_DISEASE = 2;

        /// <summary>
        /// Each member is bound to a KB category constant, so casting KB_CATEGORY_DISEASE (2) to
        /// this enum yields Disease, and changing a constant changes the enum with it.
        /// </summary>
        public enum WikiArticleType { Pest = KB_CATEGORY_PEST, Disease = KB_CATEGORY_DISEASE }

        public const int LISTING_DISPLAY_LIMIT = 8;

        public const string PAYMENT_METHOD = "Payments.iPay88";

        public const int SOLRITRA_STORE_ID = 2;

        public const int ROLE_GROWER = 14;

        // Attribute Age Group
        public const int ATTRIBUTE_AGE_GROUP = 1;

        public const int ATTRIBUTE_FARM_SIZE = 2;

        /// <summary>
        /// Fetches CrossSettings.Current on every access instead of caching it. All properties
        /// below share this one store, so their keys must stay distinct.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        private const string KEY_HAS_CHOSEN_LANGUAGE = "HasChosenLanguage";

        #region language

        private const string KEY_LANGUAGE = "lang";
        private const string KEY_LANGUAGE_ID = "langId";

        /// <summary>
        /// Language and LanguageID are stored under separate keys, and nothing in this class keeps
        /// the two matching.
        /// </summary>
        private static readonly string languageDefault = "en";
        private static readonly int languageIdDefault = 1;

        public static string Language
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_LANGUAGE, languageDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_LANGUAGE, value);
            }
        }

        public static int LanguageID
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_LANGUAGE_ID, languageIdDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_LANGUAGE_ID, value);
            }
        }

        #endregion

        #region Login

        private const string KEY_TOKEN = "token";

        private const string KEY_USERNAME = "Username";

        private const string KEY_PASSWORD = "Password";

        #endregion

        /// <summary>
        /// Defaults to an empty string, not null, when no token has been stored.
        /// </summary>
        public static string AccessToken
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_TOKEN, "");
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_TOKEN, value);
            }
        }

        public static string Username
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_USERNAME, "");
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_USERNAME, value);
            }
        }

        /// <summary>
        /// Username and Password follow the same pattern, returning an empty string when absent.
        /// </summary>
        public static string Password
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_PASSWORD, "");
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_PASSWORD, value);
            }
        }

        /// <summary>
        /// Reads false until something sets it. Its key is declared outside the language region.
        /// </summary>
        public static bool HasChosenLanguage
        {
            get { return AppSettings.GetValueOrDefault(KEY_HAS_CHOSEN_LANGUAGE, false); }
            set { AppSettings.AddOrUpdateValue(KEY_HAS_CHOSEN_LANGUAGE, value); }
        }
    }
}

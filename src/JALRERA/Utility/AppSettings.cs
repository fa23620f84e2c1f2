/*
 * The app's settings: where the API and the asset bundles are served, the app version, the share
 * text, and the player's flags kept across runs in PlayerPrefs (0 or 1 under the flag's name).
 * Api.Url is read from the environment variable JALRERA_API_URL on each access, so it can point
 * at another server without a rebuild; with none set it is the game server on this machine. The
 * API's basic-auth account comes the same way from JALRERA_API_USER and JALRERA_API_PASSWORD, so
 * a build is given its own; with none set it is the stand-in server's account.
 */
using System;
using UnityEngine;

namespace JALRERA.Utility
{
    public static class AppSettings
    {
        public const string AppBundleVersion = "1.0.0";

        public const string ShareMessage = "キャバクラ経営ゲームで遊んでいます！一緒に遊ぼう！";

        public static class Api
        {
            const string DefaultUrl = "http://127.0.0.1:8765";

            public static string Url
            {
                get { return Setting("JALRERA_API_URL", DefaultUrl); }
            }

            public static string UserName
            {
                get { return Setting("JALRERA_API_USER", "api_user"); }
            }

            public static string Password
            {
                get { return Setting("JALRERA_API_PASSWORD", "YOUR_PASSWORD"); }
            }

            static string Setting(string name, string defaultValue)
            {
                var value = Environment.GetEnvironmentVariable(name);
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
        }

        public static class Url
        {
            // The bundles sit under the API server: {Api.Url}/AssetBundles/{platform}/...
            public static string AssetBundle { get { return Api.Url + "/AssetBundles"; } }

            public const string ImgIcon = "https://www.example.com/img/icon.png";

            public const string AppPasscodehelp = "https://www.example.com/help/passcode.html";

            public const string AppLinehelp = "https://www.example.com/help/line.html";
        }

        /// <summary>
        /// Flags kept across runs. A flag never written reads as its default.
        /// </summary>
        public static class Config
        {
            public static bool IsInitialized
            {
                get { return Get("IsInitialized", false); }
                set { Set("IsInitialized", value); }
            }

            // Every install starts as a new user until the server says otherwise.
            public static bool IsNewUser
            {
                get { return Get("IsNewUser", true); }
                set { Set("IsNewUser", value); }
            }

            public static bool IsLocalSaveDataToFirebase
            {
                get { return Get("IsLocalSaveDataToFirebase", false); }
                set { Set("IsLocalSaveDataToFirebase", value); }
            }

            public static bool IsReviewRewarded
            {
                get { return Get("IsReviewRewarded", false); }
                set { Set("IsReviewRewarded", value); }
            }

            public static bool IsInAppPurchased
            {
                get { return Get("IsInAppPurchased", false); }
                set { Set("IsInAppPurchased", value); }
            }

            public static bool IsPremiumInAppPurchased
            {
                get { return Get("IsPremiumInAppPurchased", false); }
                set { Set("IsPremiumInAppPurchased", value); }
            }

            public static bool IsInfoShownInAppPurchase
            {
                get { return Get("IsInfoShownInAppPurchase", false); }
                set { Set("IsInfoShownInAppPurchase", value); }
            }

            public static bool IsWatchedRewardMovie
            {
                get { return Get("IsWatchedRewardMovie", false); }
                set { Set("IsWatchedRewardMovie", value); }
            }

            public static bool IsLineLoggingIn
            {
                get { return Get("IsLineLoggingIn", false); }
                set { Set("IsLineLoggingIn", value); }
            }

            static bool Get(string key, bool defaultValue)
            {
                return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
            }

            static void Set(string key, bool value)
            {
                PlayerPrefs.SetInt(key, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Whether the bundle cache left by an older version has been cleared, recorded once per
        /// app version: a new version clears it again on its first start.
        /// </summary>
        public static class AssetBundle
        {
            static string CacheRemovedKey { get { return "AssetBundleCacheRemoved_" + AppBundleVersion; } }

            public static bool IsCurrentCacheRemoved()
            {
                return PlayerPrefs.GetInt(CacheRemovedKey, 0) == 1;
            }

            public static void CurrentCacheRemove()
            {
                PlayerPrefs.SetInt(CacheRemovedKey, 1);
            }
        }

        public static class LINE
        {
            public enum Method
            {
                Backup,
                Restoration
            }
        }
    }
}

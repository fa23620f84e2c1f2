/*
 * Forwards game events such as first start, login, tutorial steps, character changes and store
 * purchases to several analytics, attribution and crash-report services, and holds small helpers
 * for calls to a web API. AnalyticsManager is a Unity component whose lifecycle callbacks set up
 * the IgaWorks and Repro wrappers and turn app pause and resume into session calls. Its static
 * methods can be called without an instance; most write a debug log line and then send the same
 * event to each service through that service's own call. ApiResponse reads a reply's result and
 * error fields, BasicAuthorize builds an Authorization header, and ApiParam gives ranking period
 * names and fresh request parameter dictionaries.
 */
using System;
using System.Collections.Generic;
using Firebase.Analytics;
using Fabric.Answers;
using Fabric.Crashlytics;
using JALRERA.Manager;
using JALRERA.Manager.Analytics;
using Network.Firebase;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace JALRERA.Manager
{
    public class AnalyticsManager : SingletonMonoBehaviour<AnalyticsManager>
    {
        /// <summary>
        /// Unity calls OnEnable before Start on the same object, so both wrappers are initialized
        /// before IgaWorks.Start runs.
        /// </summary>
        private void OnEnable()
        {
            IgaWorks.Initialize();
            JALRERA.Manager.Analytics.Repro.Initialize();
        }


        private void Start()
        {
            IgaWorks.Start();
        }

        private void OnDisable()
        {
            IgaWorks.OnDisable();
        }

        /// <summary>
        /// The flag is inverted: going to background (true) ends the session with
        /// SessionStart(false), and coming back starts it again.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            SessionStart(!pauseStatus);
            Debug.Log(pauseStatus ? "go to Background" : "go to Foreground");
        }

        public static void FirstStart()
        {
            Debug.LogFormat("FirstStart: ");
            FirebaseAnalytics.LogEvent("FirstStart");
            Repro.Track("FirstStart");
            IgaWorks.Retention("FirstStart");
            Answers.LogCustom("FirstStart");
            AppsFlyerManager.LogCustom("FirstStart");
        }

        public static void Login()
        {
            Debug.LogFormat("Login");
            // IgaWorks gets "LogIn" with a capital I, while Repro gets "Login", so event names
            // differ between services.
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
            Repro.Track("Login");
            IgaWorks.Retention("LogIn");
            Answers.LogLogin();
            AppsFlyerManager.Login();
        }

        public static void SessionStart(bool isStart)
        {
            IgaWorks.SessionStart(isStart);
        }

        public static void ContentScreen(string screenName, string screenClass)
        {
            Debug.LogFormat("ContentView: [screenName: {0}], [screenClass: {1}]", screenName, screenClass);
            FirebaseAnalytics.SetCurrentScreen(screenName, screenClass);
            // Only the screen name goes to IgaWorks; the screen class is sent to Firebase alone.
            IgaWorks.Retention("ContentView", screenName);
        }

        public static void SelectContent(string contentType, string contentId)
        {
            Debug.LogFormat("SelectContent: [contentType: {0}], [contentId: {1}]", contentType, contentId);
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSelectContent,
                new Parameter(FirebaseAnalytics.ParameterContentType, contentType),
                new Parameter(FirebaseAnalytics.ParameterItemId, contentId));
            IgaWorks.Retention("SelectContent", contentId);
        }

        public static void TutorialBegin()
        {
            Debug.LogFormat("TutorialBegin: ");
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialBegin);
            Repro.Track("TutorialBegin");
            IgaWorks.Retention("TutorialBegin");
            Answers.LogCustom("TutorialBegin");
            AppsFlyerManager.LogCustom("TutorialBegin");
        }

        /// <summary>
        /// The method name says Complete, but every service and the log receive
        /// "TutorialCompletion".
        /// </summary>
        public static void TutorialComplete()
        {
            Debug.LogFormat("TutorialCompletion: ");
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialComplete);
            Repro.Track("TutorialCompletion");
            IgaWorks.Retention("TutorialCompletion");
            Answers.LogCustom("TutorialCompletion");
            AppsFlyerManager.LogCustom("TutorialCompletion");
        }

        public static void TutorialScene(string tutorialName)
        {
            Debug.LogFormat("TutorialScene: [tutorialName{0}]",tutorialName);
            FirebaseAnalytics.LogEvent("TutorialScene", "tutorialName", tutorialName);
            IgaWorks.Retention("TutorialScene",tutorialName);
        }

        public static void SubTutorialScene(string tutorialName)
        {
            Debug.LogFormat("SubTutorialScene: [tutorialName{0}]", tutorialName);
            FirebaseAnalytics.LogEvent("SubTutorialScene", "tutorialName", tutorialName);
            IgaWorks.Retention("SubTutorialScene",tutorialName);
        }

        public static void TutorialCompletePresent()
        {
            Debug.LogFormat("TutorialCompletePresent: ");
            FirebaseAnalytics.LogEvent("TutorialCompletePresent");
            Repro.Track("TutorialCompletePresent");
            IgaWorks.Retention("TutorialCompletePresent");
            Answers.LogCustom("TutorialCompletePresent");
            AppsFlyerManager.LogCustom("TutorialCompletePresent");
            // Recording starts only after the event has gone to every service.
            Repro.StartRecording();
        }

        public static void CharacterLevelUp(string characterName, int characterLevel)
        {
            Debug.LogFormat("CharacterLevelUp: [characterName: {0}], [characterLevel: {1}]", characterName, characterLevel);
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelUp,
                new Parameter(FirebaseAnalytics.ParameterCharacter, characterName),
                new Parameter(FirebaseAnalytics.ParameterLevel, characterLevel));
            // The level is joined to the name as one label, e.g. "Knight" at level 5 becomes
            // "Knight_5".
            IgaWorks.Retention("LevelUp", characterName +"_"+ characterLevel);
        }

        public static void CharacterSelect(string characterName)
        {
            Debug.LogFormat("CharacterSelect: [characterName: {0}]", characterName);
            FirebaseAnalytics.LogEvent("CharacterSelect",
                new Parameter(FirebaseAnalytics.ParameterCharacter, characterName));
                IgaWorks.Retention("CharacterSelect", characterName);
        }

        public static void CharacterChange(string prevCharacterName, string nextCharacterName)
        {
            Debug.LogFormat("CharacterChange: [prevCharacterName: {0}], [nextCharacterName: {1}]", prevCharacterName, nextCharacterName);
            FirebaseAnalytics.LogEvent("CharacterChange",
                new Parameter("prevCharacterName", prevCharacterName),
                new Parameter("nextCharacterName", nextCharacterName));
            // Both names become one label, e.g. "Knight→Mage".
            IgaWorks.Retention("CharacterChange", prevCharacterName + "→" + nextCharacterName);
        }

        public static void PurchasePremiumStory(string characterName, int premiumChapter)
        {
            Debug.LogFormat("PurchasePremiumStory: [characterName: {0}], [premiumChapter: {1}]", characterName, premiumChapter);
            FirebaseAnalytics.LogEvent("PurchasePremiumStory",
                new Parameter("characterName", characterName),
                new Parameter("premiumChapter", premiumChapter));
            // Example label: "Knight" with chapter 3 becomes "Knight-Chapter.3".
            IgaWorks.Retention("PurchasePremiumStory", characterName +"-Chapter."+ premiumChapter);
        }

        public static void Crash(string name, Exception exception)
        {
            Debug.LogFormat("Crash: [name: {0}], [exception: {1}]", name, exception);
            // Only the exception message reaches Crashlytics; the name appears only in the Unity
            // log.
            Crashlytics.Log(exception.Message);
        }

        public static void Purchase(Product product, string category, int quantity = 1, string state = "Success")
        {
            var transactionId = product.transactionID;
            var productId = product.definition.id;
            var localizePrice = product.metadata.localizedPrice;
            var localizeTitle = product.metadata.localizedTitle;
            var currencyCode = product.metadata.isoCurrencyCode;
            // The comparison is exact and case-sensitive, so "success" or any other state counts
            // as a failure.
            var isSuccess = (state == "Success");
            if (!isSuccess)
            {
                Debug.LogFormat("Purchase: [product: [transactionId: {0}], [productId: {1}], [localizePrice: {2}], [localizeTitle: {3}], [currencyCode: {4}], [isSuccess: {5}]], [category: {6}], [quantity: {7}]",
                    transactionId, productId, localizePrice, localizeTitle, currencyCode, isSuccess, category, quantity);
                // A failed purchase is only logged; nothing is sent to any service.
                return;
            }

            // The invariant culture keeps a dot as decimal mark, so 1.99 stays "1.99" on devices
            // whose locale would write "1,99".
            var singularPurchase = new Dictionary<string, string>
            {
                {"amount", localizePrice.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                {"currency", currencyCode}
            };

            var inAppPurchaseData = product.hasReceipt ? product.receipt : string.Empty;
            
            // If decoding gives no dictionary, the method throws before any tracking call, so no
            // service records this purchase.
            var json = MiniJson.JsonDecode(inAppPurchaseData) as Dictionary<string, object>;
            if (null == json)
            {
                throw new InvalidReceiptDataException();
            }

            // The receipt is nested JSON: its "Payload" string is decoded again to reach the
            // "json" purchase data and its "signature"; a missing key makes the dictionary indexer
            // throw KeyNotFoundException.
            var payload = json["Payload"] as string;
            var jsonPayload = MiniJson.JsonDecode(payload) as Dictionary<string, object>;
            var jsonData = jsonPayload["json"] as string;
            var signature = jsonPayload["signature"] as string;
            
            singularPurchase.Add("receipt_data", jsonData);
            singularPurchase.Add("receipt_data_signature", signature);
            
            Debug.LogFormat("Purchase: [product: [transactionId: {0}], [productId: {1}], [localizePrice: {2}], [localizeTitle: {3}], [currencyCode: {4}],  [isSuccess: {5}], [INAPP_PURCHASE_DATA: {6}], [INAPP_DATA_SIGNATURE: {7}]], [category: {8}], [quantity: {9}]",
                transactionId, productId, localizePrice, localizeTitle, currencyCode, isSuccess, jsonData, signature, category, quantity);
            
            AppLovin.TrackEvent("iap", singularPurchase);
            // The title is wrapped in literal double quotes before it is passed.
            IgaWorks.Purchase(transactionId, productId, "\"" + localizeTitle + "\"", (double) localizePrice,
                quantity, currencyCode, category);
			
			// The cast drops the fraction, so a price of 120.50 is sent as 120.
			AppsFlyerManager.Purchase((int) localizePrice, "Credit", productId, currencyCode);
        }

        public static void AdWatched()
        {
			AppsFlyerManager.AdWatched();
        }
    }
    /// <summary>
    /// Serializable so a JSON reply can be mapped onto the two public fields by name.
    /// </summary>
    [Serializable]
    public class ApiResponse
    {
        public string result;
        public string error;

        /// <summary>
        /// The checks are exact and case-sensitive; with both fields null, none of the three is
        /// true, and IsError needs result to be null, not merely an error text.
        /// </summary>
        internal bool IsSuccess => result != null && result.Equals("success");
        internal bool IsError => result == null && error != null;
        internal bool IsResultError => result != null && result.Equals("error");
    }

    internal static class BasicAuthorize
    {
        // The account is a setting of the build, not a value written here.
        private static readonly string UserName = JALRERA.Utility.AppSettings.Api.UserName;
        private static readonly string Password = JALRERA.Utility.AppSettings.Api.Password;

        /// <summary>
        /// A new dictionary is built on each read; for example UserName "a" and Password "b" give
        /// "a:b", which encodes to "Basic YTpi".
        /// </summary>
        internal static Dictionary<string, string> Headers => new Dictionary<string, string>
            {{"Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(UserName + ":" + Password))}};
    }

    public static class ApiParam
    {
        public enum CustomerRankingType
        {
            Daily,
            Weekly,
            Monthly
        }

        /// <summary>
        /// Turns a period into the lowercase text the API expects; a value outside the three
        /// members, such as (CustomerRankingType)3, yields an empty string.
        /// </summary>
        internal static string DisplayName(this CustomerRankingType type)
        {
            switch (type)
            {
                case CustomerRankingType.Daily:
                    return "daily";
                case CustomerRankingType.Weekly:
                    return "weekly";
                case CustomerRankingType.Monthly:
                    return "monthly";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each read returns a new dictionary, so a caller may add entries without changing what
        /// other callers get.
        /// </summary>
        internal static Dictionary<string, object> Empty => new Dictionary<string, object>();

        /// <summary>
        /// The signed-in user id is read at the moment of access, so a dictionary taken before
        /// sign-in keeps the old id.
        /// </summary>
        internal static Dictionary<string, object> Base => new Dictionary<string, object>
            {{"uid", FirebaseManager.Auth.CurrentUserId}};
    }
}

/*
 * Wraps the AppsFlyer SDK for tracking: the component's Start turns debug mode off and initializes
 * the SDK with an app id and a dev key, and static helpers send rich events whose values are
 * always string dictionaries. The helpers call the SDK directly, so callers need no reference to
 * the component.
 */
using UnityEngine;
using System.Linq;
using JALRERA.Utility;

namespace JALRERA.Manager
{
	public class AppsFlyerManager : MonoBehaviour {
		private bool _tokenSent;

		// Use this for initialization
		void Start () {
			AppsFlyer.setIsDebug(false);
			AppsFlyer.setAppID ("YOUR_APPSFLYER_APP_ID");
			AppsFlyer.init ("YOUR_APPSFLYER_DEV_KEY");
		}
	
		// Update is called once per frame
		void Update () {
			
		}

		public static void SetCustomerUserId(string customerUserId)
		{
			AppsFlyer.setCustomerUserID(customerUserId);
		}
		
		public static void Login()
		{
			AppsFlyer.trackRichEvent("af_login", new System.Collections.Generic.Dictionary<string, string>());
		}
		
		public static void LogCustom(string eventName, System.Collections.Generic.Dictionary<string, object> param = null)
		{
			// Object values are turned into strings with ToString, so {"stage", 3} is sent as
			// {"stage", "3"}; a null dictionary sends an empty one.
			AppsFlyer.trackRichEvent(eventName, (param != null) ?
		                         param.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToString()) :
			new System.Collections.Generic.Dictionary<string, string>());
		}
		
		public static void AdWatched()
		{
			// Reuses LogCustom with no parameters, so this event carries an empty value
			// dictionary.
			LogCustom("Ad_Watched");
		}
		
		public static void ContentView(string contentType, string contentId)
		{
			var eventName = "af_content_view";
			var eventValues = new System.Collections.Generic.Dictionary<string, string>();
			eventValues.Add ("af_content_type", contentType);
			eventValues.Add ("af_content_id", contentId);
			AppsFlyer.trackRichEvent(eventName, eventValues);
		}
		
		public static void LevelUp(string characterName, int level)
		{
			var eventName = "af_level_achieved";
			var eventValues = new System.Collections.Generic.Dictionary<string, string>();
			// The level is sent as text, so 5 becomes "5", and the character name goes in
			// af_content_id.
			eventValues.Add ("af_level", level.ToString());
			eventValues.Add ("af_content_id", characterName);
			AppsFlyer.trackRichEvent(eventName, eventValues);
		}
		
		public static void Purchase(int revenue, string contentType, string contentId, string currency)
		{
			var eventName = "af_purchase";
			var eventValues = new System.Collections.Generic.Dictionary<string, string>();
			// Revenue is sent as an integer string, and the currency code is passed on unchanged.
			eventValues.Add ("af_revenue", revenue.ToString());
			eventValues.Add ("af_content_type", contentType);
			eventValues.Add ("af_content_id", contentId);
			eventValues.Add ("af_currency", currency);
			AppsFlyer.trackRichEvent(eventName, eventValues);
		}
	}
}

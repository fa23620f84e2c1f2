/*
 * Stand-in for Fabric's Unity kits, Answers and Crashlytics: accepts the calls and prints them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fabric.Answers
{
	public static class Answers
	{
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
		{
			Debug.Log("[Fabric] Answers.LogCustom " + eventName
				+ (customAttributes == null ? "" : " {" + string.Join(", ", customAttributes.Select(p => p.Key + ": " + p.Value)) + "}"));
		}

		public static void LogLogin() { Debug.Log("[Fabric] Answers.LogLogin"); }
	}
}

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void Log(string message) { Debug.Log("[Fabric] Crashlytics.Log " + message); }
	}
}

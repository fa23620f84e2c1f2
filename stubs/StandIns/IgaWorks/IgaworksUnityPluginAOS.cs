/*
 * Stand-in for the IGAWorks (Adbrix) Android plugin for Unity: accepts the calls and prints them.
 */
using UnityEngine;

namespace IgaworksUnityAOS
{
	public static class IgaworksUnityPluginAOS
	{
		public enum CohortVariable { COHORT_1 = 1, COHORT_2 = 2, COHORT_3 = 3 }

		static void Log(string message) { Debug.Log("[IgaWorks] " + message); }

		public static void InitPlugin() { Log("InitPlugin"); }

		public static class Common
		{
			public static void startApplication() { Log("startApplication"); }
			public static void startSession() { Log("startSession"); }
			public static void endSession() { Log("endSession"); }
		}

		public static class Adbrix
		{
			/// <summary>
			/// The price is printed in the current culture's number format, and no revenue reaches
			/// Adbrix, unlike the plugin, which reports the purchase.
			/// </summary>
			public static void purchase(string orderId, string productId, string productName, double price, int quantity, string currencyString, string category)
			{
				Log("purchase " + orderId + " " + productId + " " + productName + " " + price + " x" + quantity + " " + currencyString + " " + category);
			}

			public static void firstTimeExperience(string name) { Log("firstTimeExperience " + name); }
			public static void firstTimeExperience(string name, string param) { Log("firstTimeExperience " + name + " " + param); }
			public static void retention(string name) { Log("retention " + name); }
			public static void retention(string name, string param) { Log("retention " + name + " " + param); }
			public static void setCustomCohort(CohortVariable cohort, string name) { Log("setCustomCohort " + cohort + " " + name); }
		}

		public static class Promotion
		{
			public static void showAD(string location) { Log("showAD " + location); }
		}
	}
}

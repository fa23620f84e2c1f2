/*
 * Stand-in for Firebase Analytics (Firebase.Analytics.FirebaseAnalytics, Parameter): accepts the
 * calls and prints them, one line each.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
	public sealed class Parameter
	{
		readonly string _name;
		readonly object _value;

		public Parameter(string parameterName, string parameterValue)
		{
			_name = parameterName;
			_value = parameterValue;
		}

		public Parameter(string parameterName, long parameterValue)
		{
			_name = parameterName;
			_value = parameterValue;
		}

		public Parameter(string parameterName, double parameterValue)
		{
			_name = parameterName;
			_value = parameterValue;
		}

		public override string ToString()
		{
			return _name + "=" + Convert.ToString(_value, CultureInfo.InvariantCulture);
		}
	}

	public static class FirebaseAnalytics
	{
		public const string EventLevelUp = "level_up";
		public const string EventLogin = "login";
		public const string EventSelectContent = "select_content";
		public const string EventTutorialBegin = "tutorial_begin";
		public const string EventTutorialComplete = "tutorial_complete";

		public const string ParameterCharacter = "character";
		public const string ParameterContentType = "content_type";
		public const string ParameterItemId = "item_id";
		public const string ParameterLevel = "level";

		public static void LogEvent(string name)
		{
			Debug.Log("[FirebaseAnalytics] LogEvent " + name);
		}

		/// <summary>
		/// Names and parameters go unchecked here, while Firebase Analytics drops events whose
		/// names break its rules, such as running past 40 characters.
		/// </summary>
		public static void LogEvent(string name, params Parameter[] parameters)
		{
			Debug.Log("[FirebaseAnalytics] LogEvent " + name + string.Concat((parameters ?? new Parameter[0]).Select(p => " " + p)));
		}

		public static void LogEvent(string name, string parameterName, string parameterValue)
		{
			LogEvent(name, new Parameter(parameterName, parameterValue));
		}

		public static void SetCurrentScreen(string screenName, string screenClass)
		{
			Debug.Log("[FirebaseAnalytics] SetCurrentScreen " + screenName + " " + screenClass);
		}
	}
}

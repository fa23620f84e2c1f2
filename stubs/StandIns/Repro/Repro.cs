/*
 * Stand-in for the Repro analytics SDK's Unity class: accepts the calls and prints them.
 */
using UnityEngine;

public class Repro
{
	public static void Setup(string token) { Debug.Log("[Repro] Setup"); }

	public static void SetLogLevel(string logLevel) { Debug.Log("[Repro] SetLogLevel " + logLevel); }

	public static void Track(string eventName) { Debug.Log("[Repro] Track " + eventName); }

	public static void StartRecording() { Debug.Log("[Repro] StartRecording"); }
}

/*
 * The system object of the DontDestroyOnLoad scene. BaseScene looks for it to tell whether the
 * managers are loaded, and its Awake starts Firebase (dependencies, then sign-in, database and
 * dynamic links). SendMail opens a mail to support with the given subject.
 */
using System;
using Network.Firebase;
using UnityEngine;

namespace JALRERA.Manager
{
	public class SystemManager : MonoBehaviour
	{
		const string SupportMailAddress = "support@contact.example";

		void Awake()
		{
			FirebaseManager.Initialize();
		}

		/// <summary> サポート宛てのメールを開く </summary>
		public static void SendMail(string subject)
		{
			Application.OpenURL(string.Format("mailto:{0}?subject={1}", SupportMailAddress, Uri.EscapeDataString(subject)));
		}
	}
}

/*
 * Stand-in for the LINE login plugin for Unity (Com.Suriyun.LinePlugin): a sign-in stand-in.
 * Login succeeds on a later frame with a stand-in profile whose user id is made once and kept in
 * the data folder (line-user.txt), so it stays the same on this machine.
 */
using System;
using System.IO;
using UnityEngine;

namespace Com.Suriyun.LinePlugin
{
	public class LineProfile
	{
		public string userId;
	}

	public class LineLogin
	{
		public LineProfile profile;
	}

	public class UnityLinePlugin : MonoBehaviour
	{
		[NonSerialized] public Action<LineLogin> onLoginSuccess;
		[NonSerialized] public Action<string> onApiError;

		public void Init()
		{
			Debug.Log("[LINE] Init");
		}

		/// <summary>Signs in: onLoginSuccess gets the machine's stand-in profile on a later frame.</summary>
		public void Login()
		{
			Debug.Log("[LINE] Login");
			Engine.Post(() =>
			{
				string userId;
				try
				{
					userId = UserId();
				}
				catch (IOException e)
				{
					if (onApiError != null) onApiError(e.Message);
					return;
				}
				if (onLoginSuccess != null) onLoginSuccess(new LineLogin { profile = new LineProfile { userId = userId } });
			});
		}

		static string UserId()
		{
			var path = Path.Combine(Engine.DataFolder, "line-user.txt");
			if (File.Exists(path))
			{
				var kept = File.ReadAllText(path).Trim();
				if (kept.Length > 0) return kept;
			}
			var userId = "U" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(Engine.DataFolder);
			File.WriteAllText(path, userId);
			return userId;
		}
	}
}

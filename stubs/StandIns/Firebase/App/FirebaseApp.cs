/*
 * Stand-in for Firebase App (Firebase.FirebaseApp, DependencyStatus) and its editor settings
 * (Firebase.Unity.Editor): the dependencies are always available; the calls are accepted and
 * printed.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available,
		UnavailableDisabled,
		UnavailableInvalid,
		UnavailableMissing,
		UnavailablePermission,
		UnavailableUpdateRequired,
		UnavailableUpdating,
		UnavailableOther
	}

	public sealed class FirebaseApp
	{
		static readonly FirebaseApp _default = new FirebaseApp();

		FirebaseApp()
		{
		}

		public static FirebaseApp DefaultInstance
		{
			get { return _default; }
		}

		public static DependencyStatus CheckDependencies()
		{
			// Always Available here, while on Android the SDK checks Google Play services, which
			// may be missing or outdated.
			Debug.Log("[FirebaseApp] CheckDependencies " + DependencyStatus.Available);
			return DependencyStatus.Available;
		}

		/// <summary>Nothing to fix: answers Available on the next frame, on the main thread.</summary>
		public static Task<DependencyStatus> FixDependenciesAsync()
		{
			Debug.Log("[FirebaseApp] FixDependenciesAsync");
			var source = new TaskCompletionSource<DependencyStatus>();
			Engine.Post(() => source.SetResult(DependencyStatus.Available));
			return source.Task;
		}
	}
}

namespace Firebase.Unity.Editor
{
	public static class FirebaseEditorExtensions
	{
		/// <summary>
		/// Only printed here, while the SDK uses this URL to connect the editor to the database.
		/// </summary>
		public static void SetEditorDatabaseUrl(this FirebaseApp app, string url)
		{
			Debug.Log("[FirebaseApp] SetEditorDatabaseUrl " + url);
		}

		public static void SetEditorP12FileName(this FirebaseApp app, string fileName)
		{
			Debug.Log("[FirebaseApp] SetEditorP12FileName " + fileName);
		}

		public static void SetEditorServiceAccountEmail(this FirebaseApp app, string email)
		{
			Debug.Log("[FirebaseApp] SetEditorServiceAccountEmail " + email);
		}

		public static void SetEditorP12Password(this FirebaseApp app, string password)
		{
			Debug.Log("[FirebaseApp] SetEditorP12Password " + (string.IsNullOrEmpty(password) ? "(empty)" : "(set)"));
		}
	}
}

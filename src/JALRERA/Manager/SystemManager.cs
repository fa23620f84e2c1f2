/*
 * The system object of the DontDestroyOnLoad scene. BaseScene looks for it to tell whether the
 * managers are loaded, and its Awake starts Firebase (dependencies, then sign-in, database and
 * dynamic links). SendMail opens a mail to support with the given subject. For the whole run it
 * watches the maintenance status: while it is on (the placeholder before the database's value too)
 * its message shows in a dialog with no buttons and input stops; when a status that was on turns
 * off, the finish message shows with OK.
 */
using System;
using JALRERA.UI;
using Network.Firebase;
using Network.Firebase.Database;
using UniRx;
using UnityEngine;

namespace JALRERA.Manager
{
	public class SystemManager : MonoBehaviour
	{
		const string SupportMailAddress = "support@contact.example";

		Maintenance.Status _maintenance;
		Dialog _maintenanceDialog;

		void Awake()
		{
			FirebaseManager.Initialize();
		}

		void Start()
		{
			FirebaseManager.Database.Maintenance.CurrentStatus.Subscribe(ShowMaintenance).AddTo(this);
		}

		void ShowMaintenance(Maintenance.Status status)
		{
			// The placeholder turning off is the start's normal case, so only a real status turning off is told.
			var finished = _maintenance.IsEnable && !_maintenance.Equals(new Maintenance.Status(true)) && !status.IsEnable;
			_maintenance = status;
			UIManager.EventSystemEnable = !status.IsEnable;
			if (_maintenanceDialog != null)
			{
				_maintenanceDialog.Dismiss();
				_maintenanceDialog = null;
			}
			if (!status.IsEnable && !finished)
			{
				return;
			}
			// The dialog loads on a later frame; one whose status has changed since is closed at once.
			Dialog.OpenAsObservable(status.IsEnable ? DialogStyle.MessageOnly : DialogStyle.OK, status.Message).Subscribe(dialog =>
			{
				if (_maintenance.Equals(status))
				{
					_maintenanceDialog = dialog;
				}
				else
				{
					dialog.Dismiss();
				}
			});
		}

		/// <summary> サポート宛てのメールを開く </summary>
		public static void SendMail(string subject)
		{
			Application.OpenURL(string.Format("mailto:{0}?subject={1}", SupportMailAddress, Uri.EscapeDataString(subject)));
		}
	}
}

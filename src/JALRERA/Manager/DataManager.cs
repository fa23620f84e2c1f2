/*
 * Holds the app-wide SaveData and MasterData and drives their loading and saving through Firebase,
 * with dialogs for progress and failures. Start creates both objects, so the static methods depend
 * on it having run. Failed loads and saves open a dialog and then resubscribe the same observer to
 * a fresh attempt. Static fields carry state between save attempts: repeated "Permission denied"
 * errors beyond MaxRetryCount switch the save to local storage, and the resulting escape flag is
 * read when save-data loading completes to set AppSettings.Config.IsLocalSaveDataToFirebase.
 * WatchingSaveData subscribes to server save-data changes and resets the local save when a Version
 * key arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using Network;
using Network.Firebase;
using JALRERA;
using JALRERA.Hostesses;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;

namespace JALRERA.Manager {
	public class DataManager : SingletonMonoBehaviour<DataManager> {
		/// <summary>
		/// Static and null until the singleton's Start runs.
		/// </summary>
		public static SaveData SaveData;
		public static MasterData MasterData;

		/// <summary> バナー最新版情報 </summary>
		public static ReactiveProperty<List<BannerData>> BannerDataProperty          = new ReactiveProperty<List<BannerData>>();
		/// <summary> イベントの静止画最新版情報 </summary>
		public static ReactiveProperty<List<EventStillData>> EventStillDataProperty = new ReactiveProperty<List<EventStillData>>();

		/// <summary>
		/// A non-null value means the watch already runs; the object survives scene loads and owns
		/// the subscription.
		/// </summary>
		private static GameObject _watchingSaveDataObserver;

		public static bool IsRestorationSaveData = false;

		private void Start() {
			SaveData   = new SaveData();
			MasterData = new MasterData();
			SaveData.SaveDataIo.SaveLock();
		}

		/// <summary> セーブデータをウォッチング開始 </summary>
		public static void WatchingSaveData() {
			// Guards against a second subscription on repeated calls.
			if (_watchingSaveDataObserver != null) return;
			_watchingSaveDataObserver = new GameObject("WatchingSaveDataObserver");
			DontDestroyOnLoad(_watchingSaveDataObserver);
			FirebaseManager.Database.SaveData.DataProperty
				.Do(dataSnapshot => {
					// A snapshot keyed "Version" is treated as a server-side reset: the local file
					// is deleted first, then the user confirms and the app returns to the initial
					// scene.
					if (dataSnapshot != null && dataSnapshot.Exists && dataSnapshot.Key == "Version") {
						// ユーザー削除、サーバーデータ修正
						// ローカルのセーブデータ消す
						SaveData.SaveDataIo.DeleteLocalFile();
						// 再度トップ画面に戻してオートログイン、初期化する
						Dialog.OpenAsObservable(DialogStyle.OK, "<size=50>セーブデータが初期化されました。\nスタート画面に戻ります。</size>")
							.Subscribe(dialog => {
								dialog.SetButtonYes(string.Empty, () => {
									UIManager.RollbackInitializeScene().Subscribe();
								});
							});
					}
				})
				.Subscribe()
				.AddTo(_watchingSaveDataObserver);
		}

		/// <summary> マスターデータの初期ロード </summary>
		public static IObservable<ProcessMessage> InitializeMasterDataAsObservable(bool isNewUser) {
			// The connection dialog stays open while master data loads; any error dismisses it,
			// opens a downloading-error dialog, and once that emits the method is called again,
			// retrying without limit; isNewUser is only passed to those retries.
			return Dialog.OpenAsObservable(Dialog.Style.NetworkConnection)
				.SelectMany(dialog =>
					MasterData.MasterDataIo.LoadFromFirebaseAsObservable()
						.Do(message => {
							message.DebugLog();
						})
						.DoOnCompleted(dialog.Dismiss)
						.Catch((Exception ex) => {
							dialog.Dismiss();
							return Dialog.OpenAsObservable(Dialog.Style.DownloadingError)
								.SelectMany(err => InitializeMasterDataAsObservable(isNewUser));
						})
				)
				;
		}

		/// <summary> セーブデータのロード </summary>
		public static IObservable<ProcessMessage> InitializeSaveDataAsObservable() {
			// Errors are logged and trigger the corrupted-save dialog while also reaching the
			// observer; on completion, Firebase upload of local save data is disabled if the last
			// save fell back to local storage.
			return Observable.Create<ProcessMessage>(observer => {
				return LoadingSaveDataAsObservable()
					.DoOnError(exception => {
						exception.DebugLog();
						LoadingErroDialog(exception.Message);
					})
					.DoOnCompleted(() => {
					AppSettings.Config.IsLocalSaveDataToFirebase = !_isSaveToLocalEscape;
					observer.OnCompleted();
					})
					.Subscribe(observer);
			});
		}

		/// <summary> セーブデータのロード </summary>
		private static IObservable<ProcessMessage> LoadingSaveDataAsObservable() {
			return Observable.Create<ProcessMessage>(observer => {
				return FirebaseManager.Database.SaveData.LoadingAsObservable()
					.Catch((Exception ex) => {
						ex.DebugLog();
						// A validation failure means corrupt data, so it goes straight to the
						// corrupted-save dialog; other errors prompt for the network and reload once
						// it is closed. The failed load itself is not retried.
						if (ex is SaveDataValidationException) {
							observer.OnError(ex);
						} else {
							Dialog.OpenAsObservable(Dialog.Style.NetworkConnectionError)
								.Subscribe(dialog => { LoadingSaveDataAsObservable().Subscribe(observer); });
						}
						// Never keeps this subscription silent, so the outcome reaches the
						// observer only through the branch above.
						return Observable.Never<ProcessMessage>();
					})
					.DoOnError(ex => {
						ex.DebugLog();
						AppSettings.Config.IsLocalSaveDataToFirebase = true;
						LoadingSaveDataAsObservable().Subscribe(observer);
					})
					.OnErrorRetry((Exception ex) => {
						ex.DebugLog();
						Dialog.OpenAsObservable(Dialog.Style.NetworkConnectionError)
							.Subscribe(dialog => {
								LoadingSaveDataAsObservable().Subscribe(observer);
							});
					})
					.Subscribe(observer);
			});
		}

        /// <summary> セーブ作業開始 </summary>
        /// <param name="target">どこに保存するか</param>
        public static IObservable<Unit> SaveAsObservable(Network.IO.MultiIoOptionTarget target = Network.IO.MultiIoOptionTarget.Firebase) {
			// Each progress message is logged, then the sequence is reduced to Unit.
			return SavingSaveDataAsObservable(target)
				.Do(message => {
					message.DebugLog();
				})
				.AsUnitObservable();
		}

		/// <summary> セーブデータの保存 </summary>
		private static IObservable<ProcessMessage> SavingSaveDataAsObservable(Network.IO.MultiIoOptionTarget target = Network.IO.MultiIoOptionTarget.Firebase) {
			// Cleared on every call, retries included; only a completed local fallback sets it
			// again.
			_isSaveToLocalEscape = false;
			return Observable.Create<ProcessMessage>(observer => {
				return SaveData.SaveDataIo.SaveAsObservable(target)
					.DoOnCompleted(() => {
						// Success re-enables UI input and resets the Permission denied counter.
						UIManager.EventSystemEnable = true;
						_savingRetryCounter = 0;
						observer.OnCompleted();
					})
					.Subscribe(observer.OnNext, exception => {
						exception.DebugLog($"{_savingRetryCounter:#,0}: ");
						observer.OnNext(new ProcessMessage("セーブデータ保存時にエラーが発生しました", 0.0f));
						// Permission errors are detected from message text. With MaxRetryCount 2,
						// the first two failures raise the counter to 1 and 2 and retry the same
						// target; the third raises it to 3, and since 2 < 3 the counter resets and
						// the save goes to Local.
						if (exception.ToString().Contains("Permission denied")) {
							_savingRetryCounter++;
							if (MaxRetryCount < _savingRetryCounter) {
								_savingRetryCounter = 0;
								SavingSaveDataAsObservable(Network.IO.MultiIoOptionTarget.Local)
									.DoOnCompleted(() => {
										UIManager.EventSystemEnable = true;
										_isSaveToLocalEscape = true;
									})
									.Subscribe(observer);
							} else {
								// The retry subscribes at once; Delay only holds its notifications
								// back by 0.1 seconds.
								SavingSaveDataAsObservable(target)
									.Delay(TimeSpan.FromSeconds(0.1f))
									.DoOnCompleted(() => {
										UIManager.EventSystemEnable = true;
									})
									.Subscribe(observer);
							}
							
						} else if (exception is SaveDataValidationException) {
							// Validation errors are not retried: the unexpected-error dialog
							// returns to the initial scene when closed.
							UIManager.EventSystemEnable = true;
							Dialog.OpenUnexpectedError(exception.Message, () => {
								UIManager.RollbackInitializeScene().Subscribe();
							});
						} else {
							UIManager.EventSystemEnable = true;
							// After the connection-error dialog, the retry always targets
							// Firebase, whatever target this call used.
							Dialog.OpenAsObservable(Dialog.Style.NetworkConnectionError)
								.Subscribe(dialog => {
									SavingSaveDataAsObservable(Network.IO.MultiIoOptionTarget.Firebase)
										.Subscribe(observer);
								});
						}
					});
			});
		}

		/// <summary> ロード不可警告ダイアログ </summary>
		private static void LoadingErroDialog(string message) {
			// Uploading local save data to Firebase is disabled before the dialog opens.
			AppSettings.Config.IsLocalSaveDataToFirebase = false;
			SaveData.Init();
			// Argument {1} fills the contact line and {0} appends the error message in
			// parentheses.
			var title = string.Format("<size=52>セーブデータが破損しています。</size><size=46>\n\n大変申し訳ございませんお手数ですが\n{1}\nまでご連絡ください。\n({0})</size>", message, "support@contact.example");
			Dialog.Open(DialogStyle.OK, title, dialog => {
				dialog.SetButtonYes(string.Empty, () => {
					SystemManager.SendMail("セーブデータの破損について");
					// After mail is sent, the dialog is shown again by calling this method with
					// the same message.
					LoadingErroDialog(message);
				});
			});
		}

		#region Private

		/// <summary>
		/// Number of Permission denied retries allowed before the save falls back to local storage.
		/// </summary>
		private const int MaxRetryCount                    = 2;
		/// <summary>
		/// Shared across all saves; reset on success or when falling back.
		/// </summary>
		private static        int _savingRetryCounter      = 0;
		/// <summary>
		/// Set when a local fallback save completes and read when save-data loading completes.
		/// </summary>
		private static        bool _isSaveToLocalEscape    = false;

		#endregion
	}
}

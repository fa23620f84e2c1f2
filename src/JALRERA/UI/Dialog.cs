/*
 * Builds modal dialogs from prefabs loaded through the assets manager, applies a layout or preset,
 * shows them with a scale-up tween and hands callers an observable of the dialog. The static Open
 * and OpenAsObservable entry points load a prefab, set the title and layout, either directly or
 * through the style property that Start watches, and then call Show. The style also decides when
 * the returned observable emits: at once, on the Yes click, or on close. Yes, No and close notices
 * go through lazily created subjects that fire only if a caller asked for them. Dismiss emits the
 * close notice and shrinks the frame, then ShowFinished passes the result to OnComplete and
 * unregisters the dialog.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.UI
{
	public class Dialog : ContentChildren<Dialog>
	{
		/// <summary>
		/// スタイル
		/// </summary>
		public enum Style
		{
			/// <summary>
			/// Each value is a preset. Start maps it to a layout, title and labels,
			/// CreateAsObservable(Style) picks the prefab for some values, and OpenAsObservable
			/// picks when its observable emits. Values with no case in Start keep the prefab's own
			/// layout.
			/// </summary>
			None,
			Ok,         // OKのみ
			Confirm,    // はい/いいえ
			ItemUse_BoysMediator,   // 補佐使用
			Empties,    //	Empty共通 確認/閉じる
			ItemEmpty,  //	持ち物不足
			MoneyEmpty, //	金不足
			CreditEmpty,//	クレジット不足

			TermsOfService, //	利用規約はい/いいえ
			MustTermsOfService,	//	利用規約OKのみ
			ReviewTermsOfService, //	レビュー用の利用規約
			ForceUpdate,	//	アップデート
			DownloadProgress,   //	プログレス
			NetworkConnection,	//	通信中 オフライン時
			NetworkConnectionError,    //	通信エラー
			DownloadingError,	//	ダウンロードエラー
			RewardMovieError,	//	動画エラー
			AppReview,				//	導入見てくれた？
			AppReviewConfirm,		//	ほな見てくるわ
			UpdateRequiredGoogleDeveloperServices,		//	Googleアップデートのお願い
		}

		[Header("Commons")]
		[SerializeField] DialogStyle dialogStyle;
		[SerializeField] RawImage imgBackground;
		[SerializeField] GameObject dialogFrame;
		[SerializeField] Text txtTitle;
		[SerializeField] GameObject lineSpacer;

		[Header("Contents")]
		[SerializeField] RectTransform rtKeyValuesParent;
		[SerializeField] ProgressBar progressBar;
		[SerializeField] ShareItems shareItems;

		[Header("Type: MessageOnly")]
		[SerializeField] Button btnOnlyFrame;

		[Header("Type: InputField")]
		[SerializeField] InputField inputField;

		[Header("Type: Buttons")]
		[SerializeField] GameObject YesNoButton;
		[SerializeField] Button btnYes;
		[SerializeField] Text txtYes;
		[SerializeField] Button btnNo;
		[SerializeField] Text txtNo;

		[Header("Type: Special")]
		[SerializeField] GameObject specialParent;
		[SerializeField] Button btnSpecial;


		/// <summary>
		/// Each subject stays null until its getter is read. The click handlers and Dismiss test
		/// the field, not the getter, so they notify only subjects a caller created and never
		/// create one themselves.
		/// </summary>
		Subject<Dialog> _onCloseSubject;
		Subject<Dialog> OnCloseSubject {
			get {
				return this._onCloseSubject ?? (this._onCloseSubject = new Subject<Dialog>());
			}
		}

		Subject<Dialog> _onClickYesSubject;
		Subject<Dialog> OnClickYesSubject {
			get {
				return this._onClickYesSubject ?? (this._onClickYesSubject = new Subject<Dialog>());
			}
		}

		Subject<Dialog> _onClickNoSubject;
		Subject<Dialog> OnClickNoSubject {
			get {
				return this._onClickNoSubject ?? (this._onClickNoSubject = new Subject<Dialog>());
			}
		}

		/// <summary>
		/// OpenAsObservable(Style) sets this with SetValueAndForceNotify, so the preset is
		/// published even when it equals the current value.
		/// </summary>
		readonly ReactiveProperty<Style> StyleProperty = new ReactiveProperty<Style>(Style.None);

		Subject<Dialog> _onClickEventSubject;
		Subject<Dialog> OnClickEventSubject {
			get {
				return this._onClickEventSubject ?? (this._onClickEventSubject = new Subject<Dialog>());
			}
		}


		void Start()
		{
			// The OK sound plays on every click. The subject gets OnNext and then OnCompleted, so
			// under Rx rules later clicks notify no one.
			btnYes.onClick.AddListener(() => {
				Manager.SoundManager.PlaySE("OK");
				if (_onClickYesSubject != null) {
					_onClickYesSubject.OnNext(this);
					_onClickYesSubject.OnCompleted();
				}
			});

			btnNo.onClick.AddListener(() => {
				Manager.SoundManager.PlaySE("Cancel");
				if (_onClickNoSubject != null) {
					_onClickNoSubject.OnNext(this);
					_onClickNoSubject.OnCompleted();
				}
			});

			//	Styleの変更
			StyleProperty.DistinctUntilChanged().Subscribe(style => {
				// A ReactiveProperty replays its current value to a new subscriber. A style set
				// right after Instantiate, before Start has run, is therefore still applied once
				// Start subscribes.
				switch (style) {
				case Style.Ok:
				case Style.Confirm:
					SetStyle(DialogStyle.OK);
					break;

				// SetStyle resets the button labels, so the labels must be set after it. The Empty
				// cases set their title first and jump here; for example MoneyEmpty sets its
				// title, then the YesNo layout, then 確認/閉じる.
				case Style.Empties:
					SetStyle(DialogStyle.YesNo);
					SetButtonYes("確認");
					SetButtonNo("閉じる");
					break;
				
				case Style.ItemUse_BoysMediator:
					SetStyle(DialogStyle.YesNo);
					SetTitle("本当に指名変更しますか？");
					break;

				case Style.CreditEmpty:
					SetTitle("<size=54>キュレジットが不足しています</size>");
					goto case Style.Empties;
				case Style.MoneyEmpty:
					SetTitle("マニーが不足しています\n\n<size=46>スタッフを仕事に派遣するか\nスロットでマニーを稼ぎましょう</size>");
					goto case Style.Empties;
				case Style.ItemEmpty:
					SetTitle("アイテムが不足しています");
					goto case Style.Empties;

				case Style.NetworkConnection:
					SetStyle(DialogStyle.MessageOnly);
					SetTitle("通信中です...\n\n<size=42>通信環境の良いところでプレイしてください\nデータが破損する場合があります</size>");
					break;


				case Style.UpdateRequiredGoogleDeveloperServices:
					SetStyle(DialogStyle.OK);
					SetTitle("<size=44>[Google Play開発者サービス]を更新後\n再度アプリを起動してください</size>");
					break;

				case Style.DownloadProgress:
					SetStyle(DialogStyle.Progress);
					SetTitle("ファイルダウンロード中\n\n<size=40>通信環境の良いところでプレイしてください\nデータが破損する場合があります</size>");
					break;

				case Style.DownloadingError:
					SetStyle(DialogStyle.OK);
					SetTitle("データのダウンロードに失敗しました\n\n<size=46>通信環境を確認して\n【リトライ】を押してください</size>");
					SetButtonYes("リトライ");
					break;
				
				case Style.NetworkConnectionError:
					SetStyle(DialogStyle.OK);
					SetTitle("<size=50>通信エラー</size>\n\n<size=46>通信環境を確認してください</size>");
					SetButtonYes("リトライ");
					break;

				case Style.MustTermsOfService:
					SetStyle(DialogStyle.OK);
					SetButtonYes("戻る");
					SetTitle(string.Format("{0}を\nプレイするには、\n利用規約の同意が必要です", "酔わせてキャバ嬢３"));
					break;

				case Style.ForceUpdate:
					SetStyle(DialogStyle.OK);
					SetTitle("酔わせてキャバ嬢３\n\n<size=44>新しいバージョンがあります\nアップデートを行ってください</size>");
					SetButtonYes("更新する");
					break;

				// SetStyle leaves the title alone, so setting it before reusing the Ok case is
				// safe.
				case Style.RewardMovieError:
					SetTitle("動画広告の再生に失敗しました\n\n<size=46>通信環境を確認して\n再度お試しください。通信環境が\n低速な場合失敗する可能性があります</size>");
					goto case Style.Ok;

				// Each time this style is applied another sound listener is added to the special
				// button; no layout or title is set.
				case Style.ReviewTermsOfService:	//	審査用利用規約はOKボタンなし
					btnSpecial.onClick.AddListener(() => {
						Manager.SoundManager.PlaySE("OK");
					});
					break;
				}
			});
		}

		/// <summary>
		/// The callback runs after the dialog is already shown, because OpenAsObservable calls Show
		/// inside its Select before this Subscribe runs. onComplete is kept for ShowFinished.
		/// </summary>
		public static void Open(DialogStyle style = DialogStyle.YesNo, string title = "", Action<Dialog> dialog = null, Action<object> onComplete = null) 
		{
			OpenAsObservable(style, title).Subscribe(_dialog => {				
				_dialog.OnComplete = onComplete;
				if (dialog != null) {
					dialog(_dialog);
				}
			});
		}

		static IObservable<Dialog> CreateAsObservable(string prefabName) 
		{
			return Manager.AssetsManager
				.LoadingAsObservable<GameObject>("prefabs", prefabName)
				.Select(prefab =>	//	プレハブのDialogタイプを生成して
					{
						return UnityEngine.Object.Instantiate(prefab).GetComponent<Dialog>();
					});
		}

		static IObservable<Dialog> CreateAsObservable(Style style)
		{
			switch (style) {
				case Style.NetworkConnection:
				case Style.UpdateRequiredGoogleDeveloperServices:
					return CreateAsObservable("DialogSystem");

				case Style.ReviewTermsOfService:
					return CreateAsObservable("DialogReviewTermsOfService");

				case Style.TermsOfService:
					return CreateAsObservable("DialogTermsOfService");

				case Style.AppReview:
					return CreateAsObservable("DialogReview");

				case Style.AppReviewConfirm:
					return CreateAsObservable("DialogReviewConform");

				default:
					return CreateAsObservable();
			}
		}


		public static IObservable<Dialog> OpenAsObservable(Style style = Style.None)
		{
			//	プレハブを読み込んで生成したDialogにスタイルをセットしてShowしたDialogを返す。
			var observable = CreateAsObservable(style)
				.Select(dialog => {
					dialog.StyleProperty.SetValueAndForceNotify(style);
					dialog.Show();
					return dialog;
				});

			// The four item and Empty styles emit only on Yes: SelectMany reads OnClickYesSubject,
			// which creates it so Start's handler fires. The next group emits right after Show.
			// All others, such as Ok or NetworkConnectionError, emit when Dismiss runs, before the
			// close animation ends.
			switch (style) {
				case Style.ItemUse_BoysMediator:
				case Style.ItemEmpty:
				case Style.MoneyEmpty:
				case Style.CreditEmpty:
					return observable.SelectMany(dialog => dialog.OnClickYesSubject);

				case Style.None:
				case Style.Confirm:
				case Style.ReviewTermsOfService:
				case Style.DownloadProgress:
				case Style.NetworkConnection:
				case Style.AppReview:
				case Style.AppReviewConfirm:
				case Style.UpdateRequiredGoogleDeveloperServices:
					return observable;

				default:
					return observable.SelectMany(dialog => dialog.OnCloseSubject);
			}
		}

		public static IObservable<Dialog> OpenAsObservable(DialogStyle style = DialogStyle.YesNo, string title = "")
		{
			// OK and MessageOnly use the system prefab. This overload sets the layout through
			// SetStyle and never touches the style property.
			var obs = (style == DialogStyle.OK || style == DialogStyle.MessageOnly) 
				? CreateAsObservable("DialogSystem")
					: CreateAsObservable();	// OK以外 ～ Progressの場合
			return obs.Select(dialog => {
				dialog.SetTitle(title);
				dialog.SetStyle(style);
				dialog.Show();
				return dialog;
			});
		}


		/// <summary>
		/// onClick is added alongside the sound listener from Start, and errorMessage fills the
		/// second sized block of the title.
		/// </summary>
		public static void OpenUnexpectedError(string errorMessage, Action onClick)
		{
			Open(
				dialog: dialog => {
					dialog.SetButtonYes("OK", onClick);
				}, 
				style: DialogStyle.OK,
				title: string.Format("<size=50>予期せぬエラーが発生しました</size>\n\n<size=46>{0}</size>",errorMessage)
			);
		}

		/// <summary>
		/// シェア完了時の処理
		/// </summary>
		public Action<bool, ShareType> ShareCompletion {
			get { return shareItems.ShareCompletion; }
			// The wrapper makes every share result, success or cancel, also dismiss the dialog.
			// The getter returns the wrapper, not the value given.
			set {
				shareItems.ShareCompletion = (isSucceeded, type) => {
					//	シェア完了/キャンセルで呼ばれる
					value(isSucceeded, type);
					Dismiss();
				};
			}
		}

		/// <summary>
		/// ダイアログ閉じるときに呼ばれる
		/// </summary>
		public Action<object> OnComplete {
			set { _onComplete = value; }
		}

		Action<object> _onComplete;
		public string InputFieldText {
			get { 
				return inputField != null ? inputField.text : string.Empty;
			}
		}

		/// <summary>
		/// This flag is true from Show until Dismiss starts. It makes repeated Dismiss calls no-ops
		/// and tells ShowFinished whether the dialog was shown again in the meantime.
		/// </summary>
		bool isFinishShown = false;

		/// <summary>
		/// タイトル文言
		/// </summary>
		/// <param name="title">Title.</param>
		public void SetTitle(string title)
		{
			txtTitle.text = title;
		}

		/// <summary>
		/// DialogStyle：OK/YesNo切り替え
		/// </summary>
		/// <param name="style">Style.</param>
		public void SetStyle(DialogStyle style)
		{
			// Only the buttons container, spacer and labels are reset. Objects that an earlier
			// call activated or hid keep that state; for example OK followed by YesNo leaves the
			// No button hidden.
			dialogStyle = style;
			YesNoButton.SetActive(true);
			lineSpacer.SetActive(false);

			txtYes.text = "はい";
			txtNo.text = "いいえ";

			switch (dialogStyle) {
			case DialogStyle.OK:
				txtYes.text = "OK";
				btnNo.gameObject.SetActive(false);
				break;

			// This shows the bar, then falls into MessageOnly so no buttons appear. SetProgress
			// and SetDownlodingAssets do nothing until the bar is active.
			case DialogStyle.Progress:
				progressBar.gameObject.SetActive(true);
				goto case DialogStyle.MessageOnly;

			case DialogStyle.Share:
				btnNo.gameObject.SetActive(false);
				shareItems.gameObject.SetActive(true);
				shareItems.ShareText = Utility.AppSettings.ShareMessage;
				shareItems.ShareTextureURL = Utility.AppSettings.Url.ImgIcon;
				txtYes.text = "閉じる";
				break;

			case DialogStyle.Events:
				specialParent.gameObject.SetActive(true);
				btnSpecial.onClick.AddListener(() => {
					Manager.SoundManager.PlaySE("OK");
				});
				break;

			case DialogStyle.InputField:
				inputField.gameObject.SetActive(true);
				btnNo.gameObject.SetActive(false);	//	キャンセル不可
				txtYes.text = "OK";
				// The field is checked every frame, and DistinctUntilChanged writes interactable
				// only when emptiness flips, so Yes stays disabled while the field is empty. AddTo
				// ends the check when the GameObject is destroyed.
				this.UpdateAsObservable()
					.Select(_ => !string.IsNullOrEmpty(inputField.text))
					.DistinctUntilChanged()
					.Subscribe(a => btnYes.interactable = a)
					.AddTo(gameObject);
				break;

			case DialogStyle.MessageOnly:
				lineSpacer.SetActive(false);
				YesNoButton.SetActive(false);
				break;
			}
		}

		/// <summary>
		/// ダウンロード状況に応じたプログレス表示
		/// </summary>
		/// <param name="assets">Assets.</param>
		public void SetDownlodingAssets(AssetBundles.DownloadingAssets assets)
		{
			// TextDetail is rebuilt on each call, so the error suffix never piles up. For example
			// Downloaded 3, Total 10, Errors 1 gives ファイル数 3/10 followed by a red エラー 1.
			if (progressBar.isActiveAndEnabled) {
				progressBar.TextDetail = string.Format("ファイル数 {0}/{1}", assets.Downloaded, assets.Total);
				progressBar.Progress = assets.Progress;
				if (assets.Errors > 0) {
					progressBar.TextDetail += string.Format("<size=30><color=red>エラー {0}</color></size>", assets.Errors);
				}
			}
		}

		/// <summary>
		/// ダウンロード量に応じたプログレス表示
		/// </summary>
		/// <param name="progress"></param>
		public void SetProgress(float progress)
		{
			if (progressBar.isActiveAndEnabled) {
				progressBar.Progress = progress;
			}
		}

		/// <summary>
		/// キーバリューのリストを表示
		/// </summary>
		/// <param name="keyValues">Key values.</param>
		public void SetKeyValues(Dictionary<string, string> keyValues, int width = 800)
		{
			// The container is switched on only while it has no rows. Rows are always appended, so
			// a second call adds to the first list.
			if (rtKeyValuesParent.childCount == 0) {
				rtKeyValuesParent.gameObject.SetActive(true);
			}

			foreach (var kvp in keyValues) {
				DialogKeyValueText.Create(kvText => {
					kvText.Set(kvp.Key, kvp.Value, width);
					kvText.SetParent(rtKeyValuesParent.transform);
				});
			}
		}

		/// <summary>
		/// Unlike the Yes/No subjects, these observables emit on every click and never complete.
		/// </summary>
		public IObservable<Unit> YesButtonOnClickAsObservable()
		{
			return btnYes.OnClickAsObservable();
		}

		public IObservable<Unit> NoButtonOnClickAsObservable() 
		{
			return btnNo.OnClickAsObservable();
		}

		public IObservable<Unit> SpecialButtonOnClickAsObservable() 
		{
			return btnSpecial.OnClickAsObservable();
		}

		/// <summary>
		/// 左ボタンのテキストを変えたり、プライベートのクリックイベントを登録できる
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="click">Click.</param>
		public void SetButtonYes(string text = "", Action click = null) 
		{
			// An empty text keeps the current label. The click becomes an extra listener, so
			// repeated calls stack actions instead of replacing them.
			if (text != string.Empty) {
				txtYes.text = text;
			}

			if (click != null) {
				btnYes.onClick.AddListener(() => {
					if (click != null) { click(); }
				});
			}
		}

		/// <summary>
		/// 右ボタンのテキストを変えたり、プライベートのクリックイベントを登録できる
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="click">Click.</param>
		public void SetButtonNo(string text = "", Action click = null)
		{
			if (text != string.Empty) {
				txtNo.text = text;
			}

			if (click != null) {
				btnNo.onClick.AddListener(() => {
					if (click != null) { click(); }
				});
			}
		}

		public void SetButtonEvent(string text = "", Action click = null)
		{
			if (text != string.Empty) {
				btnSpecial.GetComponentInChildren<Text>().text = text;
			}

			// The listener exists only when click is given, so the event subject is notified only
			// then, and only if it was created.
			if (click != null) {
				btnSpecial.onClick.AddListener(() => {
					if (click != null) { click(); }
					if (_onClickEventSubject != null) {
						_onClickEventSubject.OnNext(this);
						_onClickEventSubject.OnCompleted();
					}
				});
			}
		}

		/// <summary>
		/// 表示処理
		/// </summary>
		public void Show()
		{
			// Setting the flag first means a Show during the close animation keeps the dialog
			// registered when ShowFinished runs.
			isFinishShown = true;
			Manager.UIManager.ShowDialog(this);

			iTween.ScaleTo(dialogFrame, iTween.Hash(
				"scale", Vector3.one,
				"time", 0.5f,
				"easetype", iTween.EaseType.easeOutCirc
			));
		}

		/// <summary>
		/// 非表示
		/// </summary>
		public void Dismiss()
		{
			// This runs once per Show. The buttons are disabled so no further clicks reach the
			// subjects, and a running tween on the frame is disabled so it does not fight the
			// shrink. The close subject fires before the 0.4 s shrink starts.
			if (isFinishShown) {
				isFinishShown = false;
				if (btnYes != null) {
					btnYes.enabled = false;
				}
				if (btnNo != null) {
					btnNo.enabled = false;
				}

				if (dialogFrame.GetComponent<iTween>()) {
					dialogFrame.GetComponent<iTween>().enabled = false;
				}
			
				if (_onCloseSubject != null) {
					_onCloseSubject.OnNext(this);
					_onCloseSubject.OnCompleted();
				}

				iTween.ScaleTo(dialogFrame, iTween.Hash(
					"scale", Vector3.zero,
					"time", 0.4f,
					"easetype", iTween.EaseType.easeInCirc,
					"oncomplete", "ShowFinished",
					"oncompletetarget", gameObject
				));
			}
		}

		public void ShowFinished()
		{
			// Runs when the shrink ends. onComplete runs first, then the dialog leaves the UI
			// manager unless Show set the flag again.
			if (_onComplete != null) {
				if (dialogStyle == DialogStyle.InputField) {
					_onComplete(InputFieldText);
				} else {
					_onComplete(null);
				}
			}

			if (!isFinishShown) {
				Manager.UIManager.DismissDialog(this);
			}
		}
	}
}

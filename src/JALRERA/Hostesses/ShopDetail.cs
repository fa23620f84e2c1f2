/*
 * Confirms and carries out the purchase of a present for a cast. ContentsUpdate must run first: it
 * stores the present and cast rows and lays out either the avatar buttons (credit, money, no) or
 * the normal buttons with a single price. On a successful Purchase, a credit usage history entry
 * is saved when credit is involved, data is saved to Firebase, OnPurchaseComplete is raised, and a
 * confirmation dialog titled with the item name opens. On failure a shortage dialog opens, and for
 * credit the credit list follows it. Each purchase click dismisses the screen right after starting
 * these chains.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Network.IO;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
	/// <summary>
	/// アイテム購入画面
	/// </summary>
	public class ShopDetail : TweenBaseObject<ShopDetail>
	{
		/// <summary>
		/// Starts as an empty delegate so it can be raised without a null check; it is raised when
		/// the save chain completes.
		/// </summary>
		public event System.Action OnPurchaseComplete = () => { };

		[Header("Shop Detail")]
		[SerializeField]
		private RawImage _imgIcon;
		[SerializeField]
		private Text _txtName;
		[SerializeField]
		private Text _txtDescription;
		[SerializeField]
		private Text _txtPriceTitle;
		[SerializeField]
		private List<Image> _imgPriceIcon;
		[SerializeField]
		private Text _txtPriceValue;
		[SerializeField]
		private GameObject _frameNormalButtons;

		[Header("Shop Detail:Avatar")]
		[SerializeField]
		private GameObject _avatarMoneyFrame;
		[SerializeField]
		private Text _txtAvatarMoneyValue;
		[SerializeField]
		private GameObject _frameAvatarButtons;
		[SerializeField]
		private Button _btnAvatarCredit;
		[SerializeField]
		private Button _btnAvatarMoney;
		[SerializeField]
		private Button _btnAvatarNo;
		[SerializeField]
		private Button _btnYes;

		/// <summary>
		/// Set by ContentsUpdate; the Yes button ignores clicks while _presentsRow is null.
		/// </summary>
		private PresentsRow _presentsRow;
		private CastsRow _castsRow;

		/// <summary>
		/// Start
		/// </summary>
		protected override void Start()
		{
			base.Start();

			AnalyticsManager.ContentScreen("プレゼント購入確認", "ShopDetail");

			_btnYes
				.OnClickAsObservable()
				.Where(_ =>
					_presentsRow != null
				)
				.Subscribe(_ => {

					AnalyticsManager.SelectContent("ボタン", "プレゼント購入_" + (_presentsRow.IsMoney() ? "マニー" : "キュレジット"));

					SoundManager.PlaySE("OK");

					// Credit balance read before Purchase, later compared with the price to split
					// the history entry into paid and free parts.
					var beforTollDia = DataManager.SaveData.Dia;

					// 支払いチェック
					if (!_presentsRow.Purchase(_castsRow))
					{
						// お金・金額不足のためダイアログ表示
						if(_presentsRow.IsMoney())
						{
							Dialog.OpenAsObservable(Dialog.Style.MoneyEmpty).Subscribe();
						}
						else
						{
							Dialog.OpenAsObservable(Dialog.Style.CreditEmpty)
								.AsUnitObservable()
								.Concat(
									CreditList.ShowContentsAsObservable()
										.Do(list => {
											// ダイアログを閉じたくらいのタイミングで、再度プレゼント購入確認画面表示
											list.OnCloseComplete += () => {
												AnalyticsManager.ContentScreen("プレゼント購入確認", "ShopDetail");
											};
										})
										.AsUnitObservable()
								)
								.Subscribe();
						}
					}
					else
					{
						// お金・金額が足りているので確認ダイアログ
						SaveDiaHistoryAsObservable(_presentsRow, beforTollDia)
							.AsUnitObservable()
							.Concat(DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase))
							.DoOnCompleted(() => {

								// ショップ購入完了
								OnPurchaseComplete();

							})
							.Concat(
								Dialog.OpenAsObservable(Dialog.Style.Confirm)
									.Do(dialog => {
										// 名前の長さに合わせて文字サイズを調整
										var size = _presentsRow.Name.Length > 12 ? 54 : 58;
										// Names longer than 12 characters get size 54 instead of
										// 58, e.g. a 15-character name uses 54.
										dialog.SetTitle(string.Format("<size={0}>「{1}」</size>\n<size=54>購入しました</size>", size, _presentsRow.Name));
									})
									.AsUnitObservable()
							)
							.Subscribe();
					}

					// Runs as soon as the chains above are started, without waiting for the save
					// or the dialogs.
					Dismiss();
				});
		}

		/// <summary>
		/// コンテンツ更新
		/// </summary>
		/// <param name="presentsRow"></param>
		public void ContentsUpdate(PresentsRow presentsRow, CastsRow castsRow)
		{
			_presentsRow = presentsRow;
			_castsRow = castsRow;
			_txtName.text = string.Format("「{0}」", _presentsRow.Name);
			if(_presentsRow.IsAvatar)
			{
				_avatarMoneyFrame.SetActive(true);
				_txtAvatarMoneyValue.text = _presentsRow.Money.Numbers();
				_txtDescription.gameObject.SetActive(false);
				_txtPriceTitle.text = "必要キュレジット";
				// Index 0 is the money icon and index 1 the credit icon, matching how the
				// non-avatar branch sets them.
				_imgPriceIcon[0].enabled = false;
				_imgPriceIcon[1].enabled = true;
				_txtPriceValue.text = _presentsRow.Dia.Numbers();
				_frameNormalButtons.SetActive(false);
				_frameAvatarButtons.SetActive(true);
				_btnAvatarNo.gameObject.SetActive(true);
				// These click subscriptions are added inside ContentsUpdate, so the avatar buttons
				// react only after it has run for an avatar present.
				_btnAvatarCredit
					.OnClickAsObservable()
					.Subscribe(_ => {

						AnalyticsManager.SelectContent("ボタン", "プレゼント購入_キュレジット");

						SoundManager.PlaySE("OK");

						var beforTollDia = DataManager.SaveData.Dia;

						// 支払いチェック
						if (!_presentsRow.Purchase(_castsRow))
						{
							// キュレジット不足のためダイアログ表示
							Dialog.OpenAsObservable(Dialog.Style.CreditEmpty)
								.AsUnitObservable()
								.Concat(
									CreditList.ShowContentsAsObservable()
										.Do(list => {
											// ダイアログを閉じたくらいのタイミングで、再度アイテム画面表示
											list.OnCloseComplete += () => {
												AnalyticsManager.ContentScreen("アイテム購入確認", "ItemShopDetail");
											};
										})
										.AsUnitObservable()
								)
								.Subscribe();
						}
						else
						{
							// キュレジットが足りているので確認ダイアログ
							SaveDiaHistoryAsObservable(_presentsRow, beforTollDia)
								.AsUnitObservable()
								.Concat(DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase))
								.DoOnCompleted(() => {

									// ショップ購入完了
									OnPurchaseComplete();

								})
								.Concat(
									Dialog.OpenAsObservable(Dialog.Style.Confirm)
										.Do(dialog => {
											// 名前の長さに合わせて文字サイズを調整
											var size = _presentsRow.Name.Length > 12 ? 54 : 58;
											dialog.SetTitle(string.Format("<size={0}>「{1}」</size>\n<size=54>購入しました</size>", size, _presentsRow.Name));
										})
										.AsUnitObservable()
								)
								.Subscribe();
						}

						Dismiss();
					});
				_btnAvatarMoney
					.OnClickAsObservable()
					.Subscribe(_ => {

						AnalyticsManager.SelectContent("ボタン", "プレゼント購入_マニー");

						SoundManager.PlaySE("OK");

						// 支払いチェック
						if (!_presentsRow.Purchase(_castsRow, false))
						{
							// マニー不足のためダイアログ表示
							Dialog.OpenAsObservable(Dialog.Style.MoneyEmpty).Subscribe();
						}
						else
						{
							// マニーが足りているので確認ダイアログ
							DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase)
								.DoOnCompleted(() => {

									// ショップ購入完了
									OnPurchaseComplete();

								})
								.Concat(
									Dialog.OpenAsObservable(Dialog.Style.Confirm)
										.Do(dialog => {
											// 名前の長さに合わせて文字サイズを調整
											var size = _presentsRow.Name.Length > 12 ? 54 : 58;
											dialog.SetTitle(string.Format("<size={0}>「{1}」</size>\n<size=54>購入しました</size>", size, _presentsRow.Name));
										})
										.AsUnitObservable()
								)
								.Subscribe();
						}

						Dismiss();
					});
				_btnAvatarNo
					.OnClickAsObservable()
					.Subscribe(_ => {
						// Reuses the close button's click handler to leave the screen.
						_btnClose.onClick.Invoke();
					});
			}
			else
			{
				_avatarMoneyFrame.SetActive(false);
				_frameNormalButtons.SetActive(true);
				_frameAvatarButtons.SetActive(false);
				_btnAvatarNo.gameObject.SetActive(false);
				_txtDescription.text = _presentsRow.Description;
				_txtPriceTitle.text = _presentsRow.IsMoney() ? "必要マニー" : "必要キュレジット";
				_imgPriceIcon[0].enabled = _presentsRow.IsMoney();
				_imgPriceIcon[1].enabled = !_presentsRow.IsMoney();
				_txtPriceValue.text = _presentsRow.IsMoney() ? _presentsRow.Money.Numbers() : _presentsRow.Dia.Numbers();
			}
		}

		/// <summary>
		/// キュレジット利用履歴保存
		/// </summary>
		/// <param name="presentsRow"></param>
		private static IObservable<ApiResponse> SaveDiaHistoryAsObservable(PresentsRow presentsRow, int beforTollDia = 0)
		{
			var category = string.Empty;
			var description = string.Empty;
			var paid = 0;
			var free = 0;
			// Unless the present is an avatar or costs credit, an empty sequence is returned; it
			// completes at once, so the Concat after it still saves and confirms.
			if (!(presentsRow.IsAvatar || presentsRow.Dia > 0))
			{
				return Observable.Empty<ApiResponse>();
			}
			else
			{
				category = "ショップ購入";
				description = string.Format("{0}の購入", presentsRow.Name);
			}

			// Worked split: with a balance of 300 and a price of 100, paid is -100 and free is 0;
			// with a balance of 50 and a price of 100, paid is -50 and free is -50.
			if (beforTollDia >= presentsRow.Dia)
			{
				paid = -presentsRow.Dia;
			}
			else
			{
				paid = -beforTollDia;
				free = -(presentsRow.Dia - beforTollDia);
			}

			return ApiManager.SaveDiaHistoryAsObservable(category, description, paid, free);
		}
	}
}

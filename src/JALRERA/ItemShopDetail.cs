/*
 * A confirmation dialog for one shop item: ItemListRow assigns ItemsRow, which draws one of three
 * layouts (movie reward, money, or ordinary item). Pressing Yes dismisses the dialog and branches
 * the same three ways. Money and ordinary items are paid for with gems; a failed payment opens the
 * out-of-credit dialog followed by the credit list. The movie reward plays an ad and, on success,
 * draws a random prize. Each successful result is logged through SaveDiaHistoryAsObservable and
 * saved to Firebase, in that order, before a result dialog or the present detail appears.
 */
using System;
using JALRERA.Manager;
using JALRERA.Utility;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA
{
	namespace Hostesses
	{
		public class ItemShopDetail : UI.TweenBaseObject<ItemShopDetail>
		{
			[Header("Shop Detail")]
			[SerializeField]
			private Text _txtName;

			[SerializeField]
			private Text _txtDescription;

			[Header("Buy")]
			[SerializeField]
			private GameObject _frameBuy;

			[SerializeField]
			private Text _txtBuyTitle;

			[SerializeField]
			private RawImage _imgBuyIcon;

			[SerializeField]
			private Text _txtBuyValue;

			[Header("Hold")]
			[SerializeField]
			private GameObject _frameHold;

			[SerializeField]
			private Text _txtHoldTitle;

			[SerializeField]
			private RawImage _imgHoldIcon;

			[SerializeField]
			private Text _txtHoldValue;

			[Header("Credit")]
			[SerializeField]
			private GameObject _frameCredit;

			[SerializeField]
			private Text _txtCreditValue;

			[Header("Buttons")]
			[SerializeField]
			private Button _btnYes;

			[SerializeField]
			private Text _txtYes;

			private ItemsRow _itemsRow;

			/// <summary>
			/// Write-only: each assignment redraws the dialog immediately. The Yes handler ignores
			/// clicks until a row has been set.
			/// </summary>
			public ItemsRow ItemsRow
			{
				set
				{
					_itemsRow = value;

					ContentsUpdate();
				}
			}

			protected override void Start()
			{
				base.Start();

				AnalyticsManager.ContentScreen("アイテム購入確認", "ItemShopDetail");

				//アイテムの購入
				_btnYes.OnClickAsObservable().Where(_ => _itemsRow != null).Subscribe(_ =>
				{
					AnalyticsManager.SelectContent("ボタン", "アイテム購入");
					SoundManager.PlaySE("OK");

					//ダイアログ終了
					Dismiss();

					//現在の所持ジェム
					int beforTollDia = DataManager.SaveData.Dia;
					// The balance and money level are read before any Purchase call. The history
					// then splits the cost based on the state before the purchase.
					int moneyLevel = DataManager.SaveData.MoneyLevel;

					ItemID itemID = _itemsRow.GetItemID();

					// The money price and amount come from MoneyItems.GetCurrentRow(). The
					// captured level is also passed along, so the history can look up the price
					// that was charged.
					if (itemID == ItemID.Money)
					{
						// マニー追加
						MoneyItemsRow row = MoneyItems.GetCurrentRow();

						// ジェムが足りない
						if (!row.Purchase())
						{
							//ジェム不足のダイアログ
							UI.Dialog.OpenAsObservable(UI.Dialog.Style.CreditEmpty).AsUnitObservable()
							.Concat(CreditList.ShowContentsAsObservable()
							.Do(list =>
							{
								// 全てのダイアログが閉じてからのイベント
								list.OnCloseComplete += () =>
								{
									AnalyticsManager.ContentScreen("アイテム購入確認", "ItemShopDetail");
								};
							}).AsUnitObservable()).Subscribe();
						}
						//ジェム支払いが可能
						else
						{
							// Concat runs the history, the Firebase save and the OK dialog
							// strictly in sequence. If either earlier step errors, DoOnCompleted
							// never fires and no dialog appears.
							SaveDiaHistoryAsObservable(_itemsRow, 3, beforTollDia, moneyLevel).AsUnitObservable() // 仮想通貨履歴
												.Concat(DataManager.SaveAsObservable(Network.IO.MultiIoOptionTarget.Firebase)) // firebaseにデータを保存
												.DoOnCompleted(() =>
												{
													UI.Dialog.Open(UI.DialogStyle.OK, string.Format("<size=60>「{0} {1}」\n</size>追加しました", _itemsRow.Name, row.Money.Numbers()));
												}).Subscribe();
						}

					}
					else if (itemID == ItemID.MovieReward)
					{
						//動画再生開始
						AdManager.ShomMovieAd(AdNetwork.Lottery, null, reward =>
						{
							//リワード条件を満たしたかどうか
							if (reward)
							{
								AnalyticsManager.SelectContent("リワード広告", "ランダムアイテム");

								// ProvideSpecialReward receives the draw as a callback.
								// LotteryMovieRewardItemGet has already granted the prize, which
								// is then logged as type 2, saved, and shown in the present
								// detail.
								DataManager.SaveData.ProvideSpecialReward(() =>
								{
									//景品アイテムの取得
									ItemsRow itemRow = LotteryMovieRewardItemGet();

									// アイテムを追加する処理
									SaveDiaHistoryAsObservable(itemRow, 2).AsUnitObservable() // アイテム追加の履歴
												.Concat(DataManager.SaveAsObservable(Network.IO.MultiIoOptionTarget.Firebase)) // firebaseにデータを保存
												.Concat(UI.PresentDetail.ShowContentsAsObservable().Do(detail => { detail.Present.SetValueAndForceNotify(new PresentItems(itemRow, 0)); }).AsUnitObservable())
												.Subscribe();
								});
							}
							else
							{
								//エラーメッセージ表示
								UI.Dialog.OpenAsObservable(UI.Dialog.Style.RewardMovieError).Subscribe();
							}
						});
					}
					else
					{
						//購入する処理
						if (!_itemsRow.Purchase())
						{
							//ジェム不足のダイアログ
							UI.Dialog.OpenAsObservable(UI.Dialog.Style.CreditEmpty).AsUnitObservable()
							.Concat(CreditList.ShowContentsAsObservable()
							.Do(list =>
							{
								// 全てのダイアログが閉じてからのイベント
								list.OnCloseComplete += () =>
								{
									AnalyticsManager.ContentScreen("アイテム購入確認", "ItemShopDetail");
								};
							}).AsUnitObservable()).Subscribe();
						}
						//ジェムがあるので購入完了
						else
						{
							// Type 1 history prices the purchase with the row's Dia against the
							// balance captured before Purchase ran.
							SaveDiaHistoryAsObservable(_itemsRow, 1, beforTollDia).AsUnitObservable() // 仮想通貨履歴
												.Concat(DataManager.SaveAsObservable(Network.IO.MultiIoOptionTarget.Firebase)) // firebaseにデータを保存
												.DoOnCompleted(() =>
												{
													UI.Dialog.Open(UI.DialogStyle.OK, string.Format("<size=60>「{0} <size=44>×{1}</size>」\n</size>購入しました", _itemsRow.Name, _itemsRow.Value.Numbers()));
												}).Subscribe();
						}
					}
				});
			}

			/// <summary>
			/// Only the movie branch deactivates the buy, hold and credit frames. The money branch
			/// writes its own titles and right-aligns the values. The ordinary branch shows the
			/// quantity, the owned count and the gem price.
			/// </summary>
			private void ContentsUpdate()
			{
				if (_itemsRow.GetItemID() == ItemID.MovieReward)
				{
					//名前
					_txtName.text = _itemsRow.Name;

					//説明
					_txtDescription.text = _itemsRow.UseDescription;

					//名前
					_txtName.text = string.Format("{0}", _itemsRow.Name);

					//購入、使用するのテキスト
					_txtYes.text = "見る";

					//動画リワードは消費ジェムなし
					_frameBuy.SetActive(false);

					//動画リワードは所持なし
					_frameHold.SetActive(false);

					//動画リワードはクレジットはなし
					_frameCredit.SetActive(false);

					// _btnClose is inherited from the base dialog, and only its label changes
					// here.
					_btnClose.GetComponentInChildren<Text>().text = "やめる";
				}
				else if (_itemsRow.GetItemID() == ItemID.Money)
				{
					MoneyItemsRow row = MoneyItems.GetCurrentRow();

					//名前
					_txtName.text = string.Format("{0} Lv.{1}", _itemsRow.Name, row.Level);

					//説明
					_txtDescription.text = _itemsRow.UseDescription;

					//追加マニー
					_txtBuyTitle.text = "追加マニー";

					//アイテム画像
					_imgBuyIcon.LoadingTexture("sprites/items", _itemsRow.ID);

					//値段のテキスト
					_txtBuyValue.text = string.Format("{0}", row.Money.Numbers());

					_txtBuyValue.alignment = TextAnchor.MiddleRight;

					//現在の所持マニー
					_txtHoldTitle.text = "所有マニー";

					//所持している数点
					_imgHoldIcon.LoadingTexture("sprites/items", _itemsRow.ID);

					_txtHoldValue.text = string.Format("{0}", DataManager.SaveData.Money.Numbers());

					_txtHoldValue.alignment = TextAnchor.MiddleRight;

					//消費ジェム
					_txtCreditValue.text = string.Format("{0}", row.Value.Numbers());

					//購入、使用するのテキスト
					_txtYes.text = "追加する";
				}
				else
				{
					//名前
					_txtName.text = _itemsRow.Name;

					//説明
					_txtDescription.text = _itemsRow.Description;

					//アイテム画像
					_imgBuyIcon.LoadingTexture("sprites/items", _itemsRow.ID);

					//値段のテキスト
					_txtBuyValue.text = string.Format("{0}", _itemsRow.Value.Numbers());

					//所持している数点
					_imgHoldIcon.LoadingTexture("sprites/items", _itemsRow.ID);

					// Count() is the quantity already owned, while Value above is the quantity
					// this purchase gives.
					_txtHoldValue.text = string.Format("{0}", _itemsRow.Count().Numbers());

					//消費ジェム
					_txtCreditValue.text = string.Format("{0}", _itemsRow.Dia.Numbers());
				}
			}

			//動画リワードで当たるアイテムの抽選プログラム
			private static ItemsRow LotteryMovieRewardItemGet()
			{
				// The weights total 100, so each one is that item's chance in percent.
				Dictionary<ItemID, int> weights = new Dictionary<ItemID, int>
				{
				    { ItemID.TicketRecovery, 30 }, // ｺﾐｭﾆｹｰｼｮﾝﾁｹｯﾄ
					{ItemID.TimeSmooth, 30},       // 超スムーズ
					{ItemID.SlotAutoPlay, 30},     // 自動スロット
					{ItemID.Credit, 10}            // Ｇ１０００
                };

				float sum = weights.Sum(kvp => (float)kvp.Value);
				// A value in [0, sum] is drawn, and each weight is subtracted in enumeration order
				// until the value drops below zero. For example, 65 becomes 35, then 5, then -25,
				// which picks SlotAutoPlay.
				float random = UnityEngine.Random.Range(0.0f, sum);
				// A new row is returned instead of the master row. Only ID and Name are copied
				// from master data; Value is set below.
				ItemsRow retvalRow = new ItemsRow();
				foreach (var item in weights)
				{
					random -= item.Value;
					if (random < 0)
					{
						retvalRow.ID = Items.GetRow(item.Key).ID;
						retvalRow.Name = Items.GetRow(item.Key).Name;
						break;
					}
				}

				// The prize is granted here. Three items are added through Add with the Value set
				// just before, while Credit adds one gem through AddDia.
				switch (retvalRow.GetItemID())
				{
					case ItemID.TicketRecovery:
						retvalRow.Value = 1; // ｺﾐｭﾆｹｰｼｮﾝﾁｹｯﾄ１枚を渡す
						retvalRow.Add();     // それで回収
						break;
					case ItemID.TimeSmooth:  // 超スムーズ
						retvalRow.Value = 3; // 経過時間半減剤３を渡す
						retvalRow.Add();     // それで回収
						break;
					case ItemID.SlotAutoPlay:
						retvalRow.Value = 2; // 自動スロット２を渡す
						retvalRow.Add();     // それで回収
						break;
					case ItemID.Credit:
						retvalRow.Value = 1; //  G1000 １を渡す
						DataManager.SaveData.AddDia(1);
						break;
				}
				return retvalRow;
			}

			/// <summary>
			/// 仮想通貨履歴を保存する
			/// </summary>
			/// <param name="itemsRow"> アイテム情報 </param>
			/// <param name="saveType"> 仮想通貨履歴を保存する種類 </param>
			/// <param name="beforTollDia"> 購入する前の所持ダイヤ </param>
			private static IObservable<ApiResponse> SaveDiaHistoryAsObservable(ItemsRow itemsRow, int saveType, int beforTollDia = 0, int moneyLevel = 0)
			{
				// Returns the API call that records a gem change, or an empty sequence when there
				// is nothing to record. Callers can therefore always Concat the save after it.
				string action = string.Empty;	// アクション内容
				string message = string.Empty;	// メッセージ
				int beforAddDia = 0;			// 取得無料Gem
				int beforBuyDia = 0;			// 購入Gem

				switch (saveType)
				{
					// アイテム購入
					case 1:
						action = "アイテム購入";
						message = $"{itemsRow.Name}の購入";

						// 所持しているGemが足りる場合
						if (beforTollDia >= itemsRow.Dia)
						{
							// When the balance covers the price, the whole cost goes to
							// beforAddDia. For example, price 100 with 150 held gives -100.
							beforAddDia = -itemsRow.Dia;
						}
						else
						{
							beforAddDia = -beforTollDia;
							// Otherwise the held amount goes to beforAddDia and the shortfall to
							// beforBuyDia. For example, price 100 with 60 held gives -60 and -40.
							beforBuyDia = -(itemsRow.Dia - beforTollDia);
						}

						break;

					// 動画広告
					case 2:
						var item = itemsRow.GetItemID();
						if (item == ItemID.Credit)
						{
							action = "動画広告";
							message = "動画広告での付与";
							beforAddDia = 0;
							// Credit from a video is recorded as a positive amount equal to its
							// Value, which is 1.
							beforBuyDia = itemsRow.Value;
						}
						else
						{
							// The other prizes do not change gems, so nothing is sent.
							return Observable.Empty<ApiResponse>();
						}
						break;

					// The split is the same as in type 1, but the price comes from the MoneyItems
					// row at the level captured before the purchase.
					case 3:
						// アイテム購入
						action = "アイテム購入";
						message = $"{itemsRow.Name}の購入";
						// マニー
						var moneyRow = MoneyItems.GetRow(moneyLevel);
						// 所持しているGemが足りる場合
						if (beforTollDia >= moneyRow.Value)
						{
							beforAddDia = -moneyRow.Value;
						}
						else
						{
							beforAddDia = -beforTollDia;
							beforBuyDia = -(moneyRow.Value - beforTollDia);
						}
						break;

					default:
						// Any other type sends nothing.
						return Observable.Empty<ApiResponse>();
				}
				return ApiManager.SaveDiaHistoryAsObservable(action, message, beforAddDia, beforBuyDia);
			}
		}
	}
}

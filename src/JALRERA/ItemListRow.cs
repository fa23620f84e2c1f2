/*
 * One row of the item shop list shows an item's name, price and description, and opens the detail
 * dialog for it when clicked. CreateAsObservable fills each row through ContentsUpdate as the base
 * factory emits it. Start routes button clicks into selectedObserver, whose handler opens
 * ItemShopDetail and passes it the stored _itemsRow. When that dialog completes, money and
 * movie-reward rows are drawn again, because their contents come from live state rather than fixed
 * row fields.
 */
using System;
using JALRERA.Manager;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA
{
	namespace Hostesses
	{
		public class ItemListRow : UI.ContentChildren<ItemListRow>
		{
			[SerializeField]
			private Image _imgBackground;

			[SerializeField]
			private RawImage _imgItem;

			[SerializeField]
			private Text _txtName;

			[SerializeField]
			private Text _txtPrice;

			[SerializeField]
			private Text _txtDescription;

			[SerializeField]
			private RawImage _imgCredit;

			[SerializeField]
			private Text _txtPurchase;

			[SerializeField]
			private Button _btnPurchase;

			[SerializeField]
			private GameObject _frameSoldOut;

			[SerializeField]
			private UI.RewardContents _rewardContents;

			private ItemsRow _itemsRow;

			/// <summary>
			/// Every row the base factory emits is populated with `itemsRow` before downstream
			/// subscribers receive it.
			/// </summary>
			public static IObservable<ItemListRow> CreateAsObservable(ItemsRow itemsRow)
			{
				return CreateAsObservable().Do(row =>
				{
					row.ContentsUpdate(itemsRow);
				});
			}

			private void Start()
			{
				targetObject = _btnPurchase.gameObject;

				_btnPurchase.OnClickAsObservable().Subscribe(_ =>
				{
					// Clicks go through selectedObserver, so anything that signals it opens the
					// detail. The handler below ignores signals that arrive before ContentsUpdate
					// has set _itemsRow.
					selectedObserver.OnNext(Unit.Default);
				});

				//背景
				_imgBackground.LoadingTexture("sprites/utility/rowbackground", "Normal");

				//ボタンが選択された
				selectedObserver.Where(_ => _itemsRow != null).Subscribe(_ =>
				{
					AnalyticsManager.SelectContent("ボタン", _itemsRow.Name);
					SoundManager.PlaySE("OK");

					//アイテム詳細の表示
					ItemShopDetail.ShowContentsAsObservable()
					.DoOnCompleted(() =>
					{
						AnalyticsManager.ContentScreen("アイテム一覧", "ItemDetail");

						// The money row reads MoneyItems.GetCurrentRow() and the movie row reads
						// CanSpecialReward(). Both are read again here, so the row reflects
						// whatever the dialog changed.
						if ((_itemsRow.GetItemID() == ItemID.Money) || (_itemsRow.GetItemID() == ItemID.MovieReward))
						{
							//マニードリンクと動画リワードはアイテム詳細が閉じたとき再度内容更新
							ContentsUpdate(_itemsRow);
						}
					})
					.Subscribe(detail =>
					{
						//アイテム行データの取得
						detail.ItemsRow = _itemsRow;
					});
				});
			}

			public void ContentsUpdate(ItemsRow itemsRow)
			{
				// Stored so the click handler and the refresh after the dialog closes both use
				// this same row.
				_itemsRow = itemsRow;

				//アイテム画像
				_imgItem.LoadingTexture("sprites/items", _itemsRow.ID);

				// Movie-reward rows have no price, so the price block and credit icon are hidden
				// and the button is relabeled.
				if (_itemsRow.GetItemID() == ItemID.MovieReward)
				{
					//名前
					_txtName.text = string.Format("{0}", _itemsRow.Name);

					//値段はなし
					_txtPrice.transform.parent.gameObject.SetActive(false);
					_imgCredit.gameObject.SetActive(false);

					//開封または視聴のテキスト
					_txtPurchase.text = "視聴";

					//アイテムの説明
					_txtDescription.text = _itemsRow.Description;

					// While the special reward is unavailable, the description is replaced with a
					// wait message. The sold-out frame is toggled only when no RewardContents is
					// assigned; when one is assigned, it receives the handlers below instead.
					if (DataManager.SaveData.CanSpecialReward() == false)
					{
						_txtDescription.text = "入荷までしばらくお待ちください...";

						if (_rewardContents == null)
						{
							_frameSoldOut.gameObject.SetActive(true);
						}
					}
					else
					{
						if (_rewardContents == null)
						{
							_frameSoldOut.gameObject.SetActive(false);
						}
					}

					if (_rewardContents != null)
					{
						_rewardContents.gameObject.SetActive(true);
						_rewardContents.CanRewardHandler = () => DataManager.SaveData.CanSpecialReward();
						_rewardContents.RemainingTimeHander = () =>
						{
							System.TimeSpan span = System.DateTime.Now - DataManager.SaveData.LastSpecialReward.ToDate();
							// Returns zero while the reward is available, otherwise three hours
							// minus the time since LastSpecialReward. For example, a last reward
							// 1h20m ago leaves 1h40m.
							return _rewardContents.CanRewardHandler() ? System.TimeSpan.Zero : System.TimeSpan.FromHours(3.0f) - span;
						};
					}
				}
				else if (_itemsRow.GetItemID() == ItemID.Money)
				{
					// The level, amount and price come from the current MoneyItems row, not from
					// the ItemsRow. The name therefore shows the item name, "Lv.", the level and
					// the formatted amount.
					MoneyItemsRow row = MoneyItems.GetCurrentRow();

					//アイテムの説明
					_txtDescription.text = _itemsRow.Description;

					//名前
					_txtName.text = string.Format("{0} Lv.{1} {2}マニー", _itemsRow.Name, row.Level, row.Money.Numbers());

					//値段のテキスト
					_txtPrice.text = string.Format("{0}", row.Value);
				}
				else
				{
					//名前
					_txtName.text = string.Format("{0} ×{1}", _itemsRow.Name, _itemsRow.Value);

					//値段のテキスト
					_txtPrice.text = string.Format("{0}", _itemsRow.Dia);

					//アイテムの説明
					_txtDescription.text = _itemsRow.Description;
				}
			}
		}
	}
}

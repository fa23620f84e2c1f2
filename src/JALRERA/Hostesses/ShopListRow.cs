/*
 * One shop row for a present or an avatar, built by CreateAsObservable and filled through
 * ContentsUpdate before any subscriber receives it. ContentsUpdate picks one of three layouts
 * (avatar, Money-priced or Dia-priced), shows only the matching purchase button and records it as
 * targetObject. All three purchase buttons feed selectedObserver, whose subscription opens a
 * ShopDetail for the stored present and cast. The OnPurchaseCompletion callback that the list
 * assigns is passed on to the detail only for avatars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.UI;
using JALRERA.Utility;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
	public class ShopListRow : ContentChildren<ShopListRow>
	{
		[SerializeField]
		Image			_imgBackground           = null;
		[SerializeField]
		Image			_imgIconBackground       = null;
		[SerializeField]
		RawImage		_imgIcon                 = null;
		[SerializeField]
		Text			_txtName                 = null;
		[SerializeField]
		Text			_txtPriceValue           = null;
		[SerializeField]
		Text			_txtDescription          = null;
		[SerializeField]
		GameObject		_avatarMoneyFrame        = null;
		[SerializeField]
		Text			_txtAvatarMoneyValue     = null;
		[SerializeField]
		List<Image>		_imgIcons                = null;
		[SerializeField]
		Button			_btnPurchaseCredit       = null;
		[SerializeField]
		Button			_btnPurchaseMoney        = null;
		[SerializeField]
		Button			_btnPurchaseAvatar       = null;
		[SerializeField]
		GameObject		_frameSoldOut            = null;

		PresentsRow		_presentsRow;
		CastsRow		_castsRow;

		public Action	OnPurchaseCompletion;

		/// <summary>
		/// The Do step runs before subscribers see the row, so by the time ShopList sets
		/// OnPurchaseCompletion the row already holds its present and cast.
		/// </summary>
		public static IObservable<ShopListRow> CreateAsObservable(PresentsRow presentsRow, CastsRow castsRow)
		{
			return ContentChildren<ShopListRow>
				.CreateAsObservable()
				.Do(row => row.ContentsUpdate(presentsRow, castsRow));
		}

		void Start()
		{
			_btnPurchaseCredit.OnClickAsObservable().Subscribe(_ => selectedObserver.OnNext(Unit.Default));
			_btnPurchaseMoney.OnClickAsObservable().Subscribe(_ => selectedObserver.OnNext(Unit.Default));
			_btnPurchaseAvatar.OnClickAsObservable().Subscribe(_ => selectedObserver.OnNext(Unit.Default));

			// Clicks that arrive before ContentsUpdate has stored a present are dropped, since the
			// detail view needs _presentsRow.
			selectedObserver.Where(_ => _presentsRow != null).Subscribe(_ =>
			{
				AnalyticsManager.SelectContent("ボタン", _presentsRow.Name);
				SoundManager.PlaySE("OK");

				ContentChildren<ShopDetail>.Create(shopDetail => 
				{
					shopDetail.ContentsUpdate(_presentsRow, _castsRow);
					shopDetail.Show();
					shopDetail.SetParent(UIManager.DefaultCanvas.transform);

					// Only avatar purchases call back to the list, which then rebuilds so the
					// sold-out frame reflects the purchase; present purchases leave the list as it
					// is.
					if (_presentsRow.IsAvatar && OnPurchaseCompletion != null)
					{
						shopDetail.OnPurchaseComplete += OnPurchaseCompletion;
					}

					// Puts the shop's analytics screen back when the detail closes.
					shopDetail.OnCloseComplete += () =>
					{
						AnalyticsManager.ContentScreen("プレゼントショップ", "ShopList");
					};
				});
			});
		}

		void ContentsUpdate(PresentsRow presentsRow, CastsRow castsRow)
		{
			_presentsRow = presentsRow;
			_castsRow = castsRow;
			
			_imgIcon.LoadingTexture("sprites/presents", _presentsRow.ID);

			_txtName.text = string.Format("{0}", _presentsRow.Name);
			_txtDescription.text = _presentsRow.Description;

			// Avatars show two prices: Money in the separate avatar frame and Dia in the main
			// price text next to the second icon.
			if (_presentsRow.IsAvatar)
			{
				_imgIconBackground.LoadingTexture("sprites/utility/colorbackground", "Pink");
				_avatarMoneyFrame.SetActive(true);
				_txtAvatarMoneyValue.text = string.Format("{0}", _presentsRow.Money.Numbers());
				_txtDescription.gameObject.SetActive(false);
				_imgIcons[0].gameObject.SetActive(false);
				_imgIcons[1].gameObject.SetActive(true);
				_txtPriceValue.color = Colors.pink;
				_txtPriceValue.text = string.Format("{0}", _presentsRow.Dia.Numbers());
				_btnPurchaseCredit.gameObject.SetActive(false);
				_btnPurchaseMoney.gameObject.SetActive(false);
				_btnPurchaseAvatar.gameObject.SetActive(true);
				targetObject = _btnPurchaseAvatar.gameObject;
			}
			else
			{
				_imgIconBackground.LoadingTexture("sprites/utility/colorbackground", "Green");
				_avatarMoneyFrame.SetActive(false);
				_btnPurchaseAvatar.gameObject.SetActive(false);

				// Non-avatar items are priced in either Money (yellow text, first icon, money
				// button) or Dia (pink text, second icon, credit button), never both.
				if (_presentsRow.IsMoney())
				{
					_btnPurchaseCredit.gameObject.SetActive(false);
					_btnPurchaseMoney.gameObject.SetActive(true);
					_txtPriceValue.text = string.Format("{0}", _presentsRow.Money.Numbers());
					_txtPriceValue.color = Color.yellow;
					_imgIcons[0].gameObject.SetActive(true);
					_imgIcons[1].gameObject.SetActive(false);
					targetObject = _btnPurchaseMoney.gameObject;
				}
				else
				{
					_btnPurchaseCredit.gameObject.SetActive(true);
					_btnPurchaseMoney.gameObject.SetActive(false);
					_txtPriceValue.text = string.Format("{0}", _presentsRow.Dia.Numbers());
					_txtPriceValue.color = Colors.pink;
					_imgIcons[0].gameObject.SetActive(false);
					_imgIcons[1].gameObject.SetActive(true);
					targetObject = _btnPurchaseCredit.gameObject;
				}
			}

			// Reads the castsRow argument for every row type, not only avatars, so a cast must be
			// supplied for present rows too.
			_frameSoldOut.SetActive(_presentsRow.IsAvatarPurchased(castsRow.ID));
		}
	}
}

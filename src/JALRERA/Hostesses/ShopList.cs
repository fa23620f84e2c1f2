/*
 * Shop screen with two tabs, presents and avatars, that clears and refills its scroll contents
 * with sorted ShopListRow items each time ShopListType notifies. Tab toggles, the banner button
 * and row purchase callbacks all end up in that one property, so its subscription is the single
 * place that rebuilds the list. The CastsRow property drives the banner image and provides the
 * cast used for avatar rows and for every row. The item-box button opens an ItemBoxList set to the
 * tab currently selected.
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
	public class ShopList : BaseListContents<ShopList>
	{
		/// <summary>
		/// Member order matters: a toggle's index in _toggleBanners is cast straight to this enum,
		/// so toggle 0 must be the present tab and toggle 1 the avatar tab.
		/// </summary>
		public enum ShopType
		{
			Present,
			Avater,
		}

		[SerializeField]
		RawImage	_imgBanner = null;

		[SerializeField]
		Button		_btnBanner = null;

		[SerializeField]
		List<Toggle>	_toggleBanners = null;

		[SerializeField]
		Button		_btnShopItemList = null;

		public ReactiveProperty<ShopType>	ShopListType	= new ReactiveProperty<ShopType>();
		public ReactiveProperty<CastsRow>	CastsRow		= new ReactiveProperty<CastsRow>();

		static ItemBoxList.ListType ItemBoxListType(ShopType type)
		{
			switch (type)
			{
				case ShopType.Present:	return ItemBoxList.ListType.Presents;
				case ShopType.Avater:	return ItemBoxList.ListType.Avatars;
				default: throw new ArgumentOutOfRangeException("type");
			}
		}

		protected override void Start()
		{
			base.Start();

			AnalyticsManager.ContentScreen("プレゼントショップ", "ShopList");

			_btnShopItemList.OnClickAsObservable().Subscribe(_ =>
			{
				AnalyticsManager.SelectContent("ボタン", "アイテムボックス");
				SoundManager.PlaySE("OK");
				TweenBaseObject<ItemBoxList>.ShowContentsAsObservable(null).Subscribe(itemBoxList =>
				{
					itemBoxList.ListTypeProperty.SetValueAndForceNotify(ItemBoxListType(ShopListType.Value));
					itemBoxList.OnCloseComplete += () =>
					{
						AnalyticsManager.ContentScreen("プレゼントショップ", "ShopList");
					};
				});
			});

			// Jumps to the avatar tab by turning on toggle 1; that toggle's own handler then
			// switches ShopListType.
			_btnBanner.OnClickAsObservable().Subscribe(_ =>
			{
				_toggleBanners[1].isOn = true;
			});

			_toggleBanners.ForEach(toggle =>
			{
				toggle.interactable = !toggle.isOn;

				// The IsShown filter drops isOn changes made while the screen is not shown, so
				// changes during setup play no sound and switch no tab.
				toggle
					.OnValueChangedAsObservable()
					.Where(_ => IsShown)
					.Subscribe(isOn =>
					{
						// The selected tab becomes non-interactable so it cannot be clicked again;
						// a deselected one has its animator put back to the normal state.
						toggle.interactable = !isOn;
						if (isOn == false)
						{
							toggle.animator.ResetTrigger("Highlighted");
							toggle.animator.SetTrigger("Normal");
							return;
						}

						SoundManager.PlaySE("OK");
						ShopListType.SetValueAndForceNotify((ShopType)_toggleBanners.IndexOf(toggle));
					});
			});

			CastsRow
				.Subscribe(castsRow =>
				{
					_imgBanner.LoadingTexture("sprites/shop/banner", castsRow.ID);
				})
				.AddTo(this);

			ShopListType
				.Subscribe(type =>
				{
					bool isPresent = type == ShopType.Present;

					AnalyticsManager.SelectContent("タブ", isPresent ? "プレゼント" : "アバター");

					_rectContentsParent.RemoveChildrens();

					// Keeps the toggles in step when the type is set from code; if this toggle is
					// already on, Unity raises no change event, so this does not loop back into
					// the property.
					_toggleBanners[(int)type].isOn = true;

					List<PresentsRow> rows = isPresent ? Presents.PresentRows() : Presents.AvatarRows(CastsRow.Value.ID, true);
					// Cheapest first: ordered by Dia, with ties broken by Money, e.g. (Dia 0,
					// Money 500) before (Dia 0, Money 900) before (Dia 10, Money 0).
					rows.Sort((row1, row2) =>
					{
						int comp = row1.Dia.CompareTo(row2.Dia);
						return comp == 0 ? row1.Money.CompareTo(row2.Money) : comp;
					});

					rows
						.ToObservable()
						.SelectMany(presentsRow => ShopListRow.CreateAsObservable(presentsRow, CastsRow.Value))
						.Subscribe(row	=>
						{
							SetScrollContents(row);
							// Re-notifying the current type reruns this whole subscription,
							// rebuilding the list so purchase state is shown again from fresh
							// data.
							row.OnPurchaseCompletion = () =>
							{
								ShopListType.CurrentForceNotify();
							};
						});
				})
				.AddTo(this);
		}
	}
}

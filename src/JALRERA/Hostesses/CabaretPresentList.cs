/*
 * Shows either held presents or a cast's purchased avatars, switched by tab toggles. Each tab's
 * index in _toggleTabs is cast to ShopList.ShopType, so the tab order must match that enum. A tab
 * that switches on locks itself as non-interactable and forces ShopListType. Each ShopListType
 * value, once CastsRow is set, clears the scroll content and rebuilds it, or shows the empty frame
 * with a message. Every row shares this list's SelectedPresent.
 */
using System.Collections.Generic;
using System.Linq;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
	public class CabaretPresentList : BaseListContents<CabaretPresentList>
	{
		[Header("Contents")]
		[SerializeField]
		ToggleGroup _toggleGroup = null;

		[SerializeField]
		List<Toggle> _toggleTabs = null;

		[SerializeField]
		Text _txtEmpty = null;

		[SerializeField]
		GameObject _emptyFrame = null;

		public ReactiveProperty<PresentsRow> SelectedPresent = new ReactiveProperty<PresentsRow>();
		public ReactiveProperty<CastsRow> CastsRow = new ReactiveProperty<CastsRow>();
		public ReactiveProperty<ShopList.ShopType> ShopListType = new ReactiveProperty<ShopList.ShopType>();

		protected override void Start()
		{
			base.Start();

			_toggleTabs.ForEach(toggle =>
			{
				// The active tab starts non-interactable so it cannot be pressed again.
				toggle.interactable = !toggle.isOn;

				toggle.OnValueChangedAsObservable().Skip(1).Subscribe(isOn =>
				{
					toggle.interactable = !isOn;

					if (isOn)
					{
						SoundManager.PlaySE("OK");
						ShopListType.SetValueAndForceNotify((ShopList.ShopType)_toggleTabs.IndexOf(toggle));
					}
				});
			});

			// Type changes are dropped while CastsRow is null, since the avatar query needs its
			// ID.
			ShopListType.Where(_ => CastsRow.Value != null)
				.Subscribe(shopType =>
			{
				AnalyticsManager.SelectContent("タブ", shopType == ShopList.ShopType.Present ? "プレゼント" : "アバター");
				_rectContentsParent.RemoveChildrens();
				var isPresentType = shopType == ShopList.ShopType.Present;
				var rows = isPresentType ? Presents.HoldPresentRows() : Presents.PurchasedAvatarRows(CastsRow.Value.ID);
				_emptyFrame.SetActive(rows == null || !(rows.Count > 0));

				if (_emptyFrame.activeSelf)
				{
					_txtEmpty.text = string.Format("{0}を持っていません\n{0}はショップで購入できます", isPresentType ? "プレゼント" : "アバター");
				}
				else
				{
					rows.ToObservable()
						.SelectMany(CabaretPresentListRow.CreateAsObservable)
						.Subscribe(row =>
					{
						SetScrollContents(row);
						row.SelectedPresent = SelectedPresent;
					});
				}
			});
		}
	}
}

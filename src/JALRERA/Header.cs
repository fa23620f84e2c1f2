/*
 * Keeps the header's money, gem, ticket and gacha-ticket displays in sync by polling save and
 * master data every frame. Each stream skips frames before that data exists and reads one value.
 * It updates the UI only when that value changes, so formatting and recoloring run once per
 * change. Every subscription ends with this component through AddTo.
 */
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Utility;

namespace JALRERA
{
	namespace Hostesses
	{
		public class Header : UI.ContentChildren<Header>
		{
			[SerializeField]
			private Text _txtMoneyValue;

			[SerializeField]
			private Text _txtDiaValue;

			[SerializeField]
			private Text _txtGachaValue;

			[SerializeField]
			private List<RawImage> _imgTikets;

			private void Start()
			{
				_txtMoneyValue.SubscribeToText(this.UpdateAsObservable()
					.Where(_ => Manager.DataManager.SaveData != null)
					.Select(_ => Manager.DataManager.SaveData.Money)
					.DistinctUntilChanged()
					.Select(money => money.Numbers())).AddTo(this);

				_txtDiaValue.SubscribeToText(this.UpdateAsObservable()
					.Where(_ => Manager.DataManager.SaveData != null)
					.Select(_ => Manager.DataManager.SaveData.FreeDia + Manager.DataManager.SaveData.Dia)
					.DistinctUntilChanged()
					.Select(gem => gem.Numbers())).AddTo(this);

				this.UpdateAsObservable()
					.Where(_ => Manager.DataManager.SaveData != null)
					.Select(_ => Manager.DataManager.SaveData.CabaretClubTicket)
					.DistinctUntilChanged()
					.Subscribe(ticket =>
				{
					_imgTikets.ForEach(img =>
					{
						// The first `ticket` images turn white and the rest gray; with 2 tickets
						// and 5 images, indices 0 and 1 are white.
						img.color = _imgTikets.IndexOf(img) < ticket ? Color.white : Color.gray;
					});
				}).AddTo(this);

				_txtGachaValue.SubscribeToText(this.UpdateAsObservable()
					.Where(_ => Manager.DataManager.MasterData != null && Manager.DataManager.MasterData.Items != null)
					.Select(_ => Items.GetRow(ItemID.GachaTicket).Count())
					.DistinctUntilChanged()
					.Select(ticket => ticket.Numbers())).AddTo(this);
			}
		}
	}
}

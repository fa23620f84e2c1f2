/*
 * Builds a selectable list of order rows for the current cast and lets the player confirm one.
 * Start fills the scroll content from Orders.CurrentCastRows and puts every row into one toggle
 * group. Each frame it checks whether any toggle is on, to enable the Enter button. A click closes
 * the list and then pushes the chosen row's OrdersRow into SelectedOrder.
 */
using System.Linq;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
	public class CabaretOrderList : BaseListContents<CabaretOrderList>
	{
		[Header("Contents")]
		[SerializeField]
		Button _btnEnter = null;

		[SerializeField]
		Text _txtEnterTitle = null;

		[SerializeField]
		ToggleGroup _toggleGroup = null;
		public readonly ReactiveProperty<OrdersRow> SelectedOrder = new ReactiveProperty<OrdersRow>();

		protected override void Start()
		{
			base.Start();

			//Enter系登録
			gameObject.UpdateAsObservable()
				.Select(_ => _toggleGroup.AnyTogglesOn())
				.DistinctUntilChanged()
				.Subscribe(a =>
			{
				_btnEnter.interactable = a;
				_txtEnterTitle.color = a ? Color.white : Color.gray;
			});

			_btnEnter.OnClickAsObservable().Subscribe(_ =>
			{
				JALRERA.Manager.AnalyticsManager.SelectContent("ボタン", "注文確定");
				JALRERA.Manager.SoundManager.PlaySE("TalkSelected");
				// First() relies on Enter being interactable only while some toggle is on. The
				// value is published from the Close callback.
				Close(() => SelectedOrder.SetValueAndForceNotify(_toggleGroup.ActiveToggles().First().GetComponentInChildren<CabaretOrderListRow>().OrdersRow.Value));
			});

			_rectContentsParent.RemoveChildrens();

			Orders.CurrentCastRows().ToObservable()
				.SelectMany(CabaretOrderListRow.CreateAsObservable)
				.Subscribe(row =>
			{
				row.ToggleGroup = _toggleGroup;
				SetScrollContents(row);
			});
		}
	}
}

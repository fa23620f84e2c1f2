/*
 * One selectable order entry: a toggle showing an order's name, formatted price and category
 * image. CreateAsObservable forces the given OrdersRow into the new row, and the OrdersRow
 * subscription in Start renders it. The parent list assigns the shared ToggleGroup through the
 * setter.
 */
using System;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
	public class CabaretOrderListRow : ContentChildren<CabaretOrderListRow>
	{
		[SerializeField]
		Toggle _toggleContents = null;

		[SerializeField]
		RawImage _imgOrder = null;

		[SerializeField]
		Text _txtOrderName = null;

		[SerializeField]
		Text _txtOrderPrice = null;

		[SerializeField]
		GameObject _unselectedFrame = null;

		public readonly ReactiveProperty<OrdersRow> OrdersRow = new ReactiveProperty<OrdersRow>();

		public bool IsOn => _toggleContents.isOn;
		public ToggleGroup ToggleGroup
		{
			set { _toggleContents.group = value; }
		}

		public static IObservable<CabaretOrderListRow> CreateAsObservable(OrdersRow ordersRow)
		{
			return CreateAsObservable().Do(row =>
			{
				row.OrdersRow.SetValueAndForceNotify(ordersRow);
			});
		}

		void Start()
		{
			// Skip(1) drops the value emitted on subscribe, so analytics and sound fire only on
			// real changes. The unselected frame shows whenever the toggle is off.
			_toggleContents.OnValueChangedAsObservable().Skip(1).Subscribe(isOn =>
			{
				if (isOn)
				{
					JALRERA.Manager.AnalyticsManager.SelectContent("注文選択", OrdersRow.Value.Name);
					JALRERA.Manager.SoundManager.PlaySE("Select");
				}

				_unselectedFrame.SetActive(!isOn);
			});

			// Each selection signal from the base class flips the toggle.
			selectedObserver.Subscribe(_ => _toggleContents.isOn = !_toggleContents.isOn);

			OrdersRow.Subscribe(ordersRow =>
			{
				_txtOrderName.text = ordersRow.Name;
				_txtOrderPrice.text = ordersRow.Money.Numbers();
				_imgOrder.LoadingTexture("sprites/orders", ordersRow.CategoryID);
			});
		}
	}
}

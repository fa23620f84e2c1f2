/*
 * Debug panel for the slot machine, which it finds in the scene at Start. It has toggles for auto
 * play and for forcing a lottery pattern, and texts that mirror the machine's lottery and
 * settings. DebugLottery reads the flag toggles and, when one is on, overrides the current
 * lottery's pattern.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace JALRERA.Slot
{
	public class SlotDebugPanel : MonoBehaviour
	{
		SlotMachine			_slotMachine	= null;

		[Header("Debug")]
		[SerializeField]
		Button				_btnClose			= null;

		[SerializeField]
		Text				_txtSettings		= null;

		[SerializeField]
		Text				_txtLottery			= null;

		[SerializeField]
		Toggle				_toggleAutoPlay		= null;

		[SerializeField]
		Toggle				_toggleSevenFlag	= null;

		[SerializeField]
		Toggle				_toggleBarFlag		= null;

		[SerializeField]
		Toggle				_toggleTicketFlag	= null;

		void Start()
		{
			_slotMachine = FindObjectOfType<SlotMachine>();

			// The panel hides itself as soon as it starts.
			gameObject.SetActive(false);
			if (gameObject.activeSelf == false)return;


			/// =========================================================================
			/// ボタン
			/// -------------------------------------------------------------------------
			_btnClose
				.OnClickAsObservable()
				.Subscribe(_ =>
				{
					gameObject.SetActive(false);
				});

			/// =========================================================================
			/// オートプレイ
			/// -------------------------------------------------------------------------
			_toggleAutoPlay
				.OnValueChangedAsObservable()
				.Subscribe(isOn =>
				{
					if(isOn)
					{
						// Turning auto play on goes through StartAutoPlay, while turning it off
						// only clears IsAuto.
						_slotMachine.SettingProperty.Value.StartAutoPlay();
					}
					else
					{
						_slotMachine.SettingProperty.Value.IsAuto = false;
					}
				});

			/// =========================================================================
			/// デバッグテキスト
			/// -------------------------------------------------------------------------
			this.UpdateAsObservable()
				.Select(_ => _slotMachine.Lottery)
				.DistinctUntilChanged()
				.Subscribe(_ =>
			{
				// The update stream polls every frame, but the text is rewritten only when the
				// Lottery object changes under its equality comparison.
				_txtLottery.text = _slotMachine.Lottery.ToString();
			});

			// Nothing is shown until the settings have a StartDate; after that the text refreshes
			// each time Rotate changes.
			this.UpdateAsObservable()
				.SkipWhile(_ => string.IsNullOrEmpty(_slotMachine.SettingProperty.Value.StartDate))
				.Select(_ => _slotMachine.SettingProperty.Value.Rotate)
				.DistinctUntilChanged()
				.Subscribe(_ =>
			{
				_txtSettings.text = _slotMachine.SettingProperty.Value.ToString();
			});
		}

		public void DebugLottery()
		{
			// When several toggles are on, ticket wins over bar and bar over seven, which maps to
			// Summer; the ticket pattern depends on the beginner setting. With all toggles off the
			// pattern stays None and the lottery is left unchanged.
			ReelPatternType pattern = ReelPatternType.None;
			if (_toggleTicketFlag.isOn)
			{
				pattern = _slotMachine.SettingProperty.Value.IsBegginer ? ReelPatternType.BeginnerTicket : ReelPatternType.Ticket;
			}
			else if (_toggleBarFlag.isOn)
			{
				pattern = ReelPatternType.Bar;
			}
			else if (_toggleSevenFlag.isOn)
			{
				pattern = ReelPatternType.Summer;
			}

			if (pattern != ReelPatternType.None)
			{
				_slotMachine.Lottery.SetPattern(pattern);
			}
		}
	}
}

/*
 * The machine of the slot scene. The casino hands it a Setting; a play takes the rate's stake,
 * counts the rotation (a beginner's against the day), draws a Lottery (which the debug panel may
 * force), spins the reels for a second and pays the pattern's prize. Auto play, started with an
 * auto play item, plays again after each stop. When the money runs out, the beginner's day is
 * used up or the player stops, the finish panel speaks: a yes to its movie adds 100 plays to the
 * day and the slot goes on; otherwise the player goes back to the casino.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Slot
{
	public class SlotMachine : MonoBehaviour
	{
		/// <summary> リールが止まるまでの秒数 </summary>
		const float RotateSeconds = 1f;

		/// <summary> リールの絵柄 </summary>
		static readonly ReelPatternType[] Symbols = { ReelPatternType.Ticket, ReelPatternType.Bar, ReelPatternType.Summer };

		[SerializeField]
		List<Text>			_txtReels		= null;

		[SerializeField]
		Text				_txtMoney		= null;

		/// <summary> 初級は今日の残り回転数、上級は回した回数 </summary>
		[SerializeField]
		Text				_txtRotate		= null;

		[SerializeField]
		Button				_btnPlay		= null;

		[SerializeField]
		Button				_btnAutoPlay	= null;

		[SerializeField]
		Button				_btnStop		= null;

		[SerializeField]
		SlotFinishPanel		_finishPanel	= null;

		[SerializeField]
		SlotDebugPanel		_debugPanel		= null;

		public readonly ReactiveProperty<Setting> SettingProperty = new ReactiveProperty<Setting>();

		public Lottery Lottery { get; private set; }

		/// <summary> 回転中か、終了パネルを出している </summary>
		bool _isBusy;

		bool IsReady
		{
			get { return SettingProperty.Value != null && !_isBusy; }
		}

		void Start()
		{
			SettingProperty.Where(setting => setting != null).Subscribe(_ => ShowStatus()).AddTo(this);

			_btnPlay.OnClickAsObservable().Where(_ => IsReady).Subscribe(_ => Play()).AddTo(this);

			// オートプレイはアイテムを使って始める.
			_btnAutoPlay.OnClickAsObservable().Where(_ => IsReady && !SettingProperty.Value.IsAuto).Subscribe(_ =>
			{
				SoundManager.PlaySE("OK");
				ItemDetail.ShowContentsAsObservable().Subscribe(detail =>
				{
					detail.ContentsUpdate(Items.GetRow(ItemID.SlotAutoPlay));
					detail.OnUseItemComplete += SettingProperty.Value.StartAutoPlay;
				});
			}).AddTo(this);

			this.UpdateAsObservable().Where(_ => IsReady && SettingProperty.Value.IsAuto).Subscribe(_ => Play()).AddTo(this);

			// 回転中なら止まってから終わる.
			_btnStop.OnClickAsObservable().Where(_ => SettingProperty.Value != null).Subscribe(_ =>
			{
				SoundManager.PlaySE("Cancel");
				SettingProperty.Value.IsAuto = false;
				this.UpdateAsObservable().Where(__ => !_isBusy).First().Subscribe(__ => Finish(false));
			}).AddTo(this);
		}

		void Play()
		{
			var setting = SettingProperty.Value;
			var error = State.CheckStartSlot(setting.Grade, setting.Rate);
			if (error != PlayErrorState.None)
			{
				Finish(error == PlayErrorState.EnoughMoney);
				return;
			}

			_isBusy = true;
			DataManager.SaveData.Money -= State.Stake(setting.Rate);
			if (string.IsNullOrEmpty(setting.StartDate))
			{
				setting.StartDate = DateTimes.TodayShortString;
			}
			setting.Rotate++;
			if (setting.IsBegginer)
			{
				DataManager.SaveData.SlotRotated(DateTimes.TodayShortString);
			}
			Lottery = new Lottery(setting.IsBegginer);
			_debugPanel.DebugLottery();
			ShowStatus();
			_txtReels.ForEach(reel => reel.text = "-");

			Observable.TimerWithSeconds(RotateSeconds).Subscribe(_ =>
			{
				ShowReels(Lottery.Pattern);
				Provide(Lottery.Pattern, setting.Rate);
				ShowStatus();
				DataManager.SaveAsObservable().Subscribe();
				_isBusy = false;
			}).AddTo(this);
		}

		/// <summary> 絵柄の景品: チケットはガチャチケット1枚、バーは賭け金の5倍、サマーは20倍のマニー </summary>
		static void Provide(ReelPatternType pattern, Rate rate)
		{
			switch (pattern)
			{
				case ReelPatternType.Ticket:
				case ReelPatternType.BeginnerTicket:
					Items.GetRow(ItemID.GachaTicket).Add(1);
					break;
				case ReelPatternType.Bar:
					DataManager.SaveData.Money += State.Stake(rate) * 5;
					break;
				case ReelPatternType.Summer:
					DataManager.SaveData.Money += State.Stake(rate) * 20;
					break;
			}
		}

		/// <summary> 当たりは同じ絵柄が揃い、ハズレは揃わない </summary>
		void ShowReels(ReelPatternType pattern)
		{
			var symbols = _txtReels.Select(_ => Symbols[UnityEngine.Random.Range(0, Symbols.Length)]).ToArray();
			if (pattern != ReelPatternType.None)
			{
				symbols = symbols.Select(_ => pattern == ReelPatternType.BeginnerTicket ? ReelPatternType.Ticket : pattern).ToArray();
			}
			else if (symbols.Distinct().Count() == 1)
			{
				symbols[0] = Symbols[(System.Array.IndexOf(Symbols, symbols[0]) + 1) % Symbols.Length];
			}
			for (int i = 0; i < _txtReels.Count; i++)
			{
				_txtReels[i].text = symbols[i].ToString();
			}
		}

		void ShowStatus()
		{
			var setting = SettingProperty.Value;
			_txtMoney.text = DataManager.SaveData.Money.Numbers();
			_txtRotate.text = setting.IsBegginer ? DataManager.SaveData.SlotTodayRemainingRotateCount(DateTimes.TodayShortString).Numbers() : setting.Rotate.Numbers();
		}

		void Finish(bool isEmptyMoney)
		{
			_isBusy = true;
			_finishPanel.ShowAsObservable(SettingProperty.Value.StartDate, isEmptyMoney).Subscribe(isMovie =>
			{
				if (!isMovie)
				{
					UIManager.CleanLoadSceneAsObservable(SceneName.Casino).Subscribe();
					return;
				}
				AdManager.ShomMovieAd(AdNetwork.Lottery, null, reward =>
				{
					if (reward)
					{
						DataManager.SaveData.AddSlotRotateCount(DateTimes.TodayShortString);
						DataManager.SaveAsObservable().Subscribe();
					}
					else
					{
						Dialog.OpenAsObservable(Dialog.Style.RewardMovieError).Subscribe();
					}
					_finishPanel.gameObject.SetActive(false);
					ShowStatus();
					_isBusy = false;
				});
			}).AddTo(this);
		}
	}
}

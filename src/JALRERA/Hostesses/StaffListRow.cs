/*
 * Draws one character slot in the staff list and turns taps on it into actions. A press held past
 * 20 frames opens the staff detail. A short tap on a released character opens the work list when
 * it has no work, collects the reward when its work is finished, or offers the time-smooth item
 * while work is running. CharactersRow sets _onStaff and the work shown by _workingsCondition,
 * whose Working and IsWorkingsComplete streams redraw the icon and backgrounds and report back
 * through OnWorkComplete.
 */
using System;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Network.IO;

namespace JALRERA.Hostesses
{
	public class StaffListRow : ContentChildren<StaffListRow>
	{
		[SerializeField]
		private Button _btnStaff;
		[SerializeField]
		private Image _imgBaseBG;
		[SerializeField]
		private RawImage _imgIcon;
		[SerializeField]
		private Image _imgIconFrame;
		
		[SerializeField]
		private Image _imgTypeBG;
		[SerializeField]
		private Text _txtLevel;
		[SerializeField]
		private Text _txtName;
		[SerializeField]
		private WorkingsCondition _workingsCondition;

		public ReactiveProperty<CharactersRow> CharactersRow = new ReactiveProperty<CharactersRow>();
		
		public Action<Workings> OnRewardMoney;
		public Action OnWorkComplete;

		/// <summary>
		/// Set from the row's IsReleased; while false the row ignores taps, hides icon, name and
		/// level, and loads the empty textures.
		/// </summary>
		private bool _onStaff;
		
		/// <summary>
		/// 時間スムース使用処理.
		/// </summary>
		/// <param name="onComplete">Ons complete.</param>
		public void OnUseTimeSmoth(Action onComplete)
		{
			// 残り時間をすべて減らして、作業を完了状態にする.
			CharactersRow.Value.Workings().ForceFinish();
			
			// The save starts three seconds after the work is forced to finish, and onComplete
			// runs only once that save completes.
			Observable.TimerWithSeconds(3f)
				.Subscribe(_ =>
				{
					// 時間スムースを使用した結果をセーブする.
					DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase)
						.DoOnCompleted(onComplete)
						.Subscribe();
				})
				.AddTo(this);
		}

		/// <summary>
		/// Disposes this row's property and both streams of _workingsCondition, completing the
		/// subscriptions made on them in Start.
		/// </summary>
		public void Dispose()
		{
			CharactersRow.Dispose();
			_workingsCondition.Working.Dispose();
			_workingsCondition.IsWorkingsComplete.Dispose();
		}

		void Start()
		{
			const int ShowThreshold = 20;
			var isLongTap           = false;

			targetObject = _btnStaff.gameObject;
			_btnStaff.OnClickAsObservable().Subscribe(_ =>
			{
				selectedObserver.OnNext(Unit.Default);
			});

			// ボタン押下時間で、操作の判別を行う.
			_btnStaff
				.UpdateAsObservable()
				.Where(_ => _onStaff)
				.SkipUntil(_btnStaff.OnPointerDownAsObservable())
				.TakeUntil(_btnStaff.OnPointerUpAsObservable())
				.Select(_ => 1)
				.Scan((x, y) => x + y)
				.Repeat()
				.Subscribe(totalCount =>
				{
					// Repeat restarts the count from 1 on every press. Example: a press held for
					// 30 frames emits 1 to 30; count 21 opens the detail once, and isLongTap stays
					// true after release, so the click that follows is ignored. The first frame of
					// the next press resets it to false.
					if (totalCount <= ShowThreshold)
					{
						isLongTap = false;
					}
					else if (totalCount > ShowThreshold)
					{
						isLongTap = true;

						// スタッフ詳細ダイアログを表示.
						if (totalCount == ShowThreshold + 1)
						{
							SoundManager.PlaySE("OK");
							AnalyticsManager.SelectContent("ボタン", CharactersRow.Value.Name);
							AnalyticsManager.SelectContent("ボタン", "スタッフ詳細");
							
							StaffDetail.ShowContentsAsObservable()
								.Subscribe(detail =>
								{
									detail.ContentsUpdate(CharactersRow.Value);
									detail.OnCloseComplete += () => AnalyticsManager.ContentScreen("スタッフ一覧", "StaffList");
								});
						}
					}
				});

			// 派遣コンテンツ表示判定.
			selectedObserver
				.Where(_ => _onStaff)
				.Subscribe(_ =>
				{
					// ロングタップではない.
					if (isLongTap == false)
					{
						// アナリティクスイベント記録.
						AnalyticsManager.SelectContent("ボタン", CharactersRow.Value.Name);

						var workings = CharactersRow.Value.Workings();

						if (workings == null)
						{
							AnalyticsManager.SelectContent("ボタン", "仕事派遣");
							
							SoundManager.PlaySE("OK");
							
							// 作業がない場合
							// 仕事一覧へ遷移する.
							WorkingsList.ShowContentsAsObservable()
								.Subscribe(list =>
								{
									// The property itself is handed over, not its current value,
									// so the work list shares it with this row.
									list.CharactersRow = CharactersRow;
									list.OnCloseComplete += () => AnalyticsManager.ContentScreen("スタッフ一覧", "StaffList");
								});
						}
						else
						{
							// 作業中.
							if (workings.IsFinished())
							{
								AnalyticsManager.SelectContent("ボタン", "報酬回収");
								
								// 報酬を獲得する. 表示をリセットする.
								if (OnRewardMoney != null)
								{
									// OnRewardMoney receives the work before Finished is called on
									// it; clearing Working then redraws the row with no work, and
									// OnWorkComplete lets the list recount finished work.
									OnRewardMoney(workings);
								}
								
								workings.Finished();
								_workingsCondition.Working.SetValueAndForceNotify(null);

								if (OnWorkComplete != null)
								{
									OnWorkComplete();
								}
							}
							// 作業中
							// 時間スムースダイアログを表示処理.
							else
							{
								AnalyticsManager.SelectContent("ボタン", "時間ススーム");

								SoundManager.PlaySE("OK");
								
								// アイテム詳細ダイアログを表示.
								ItemDetail.ShowContentsAsObservable()
									.DoOnCompleted(() => AnalyticsManager.ContentScreen("スタッフ一覧", "StaffList"))
									.Subscribe(itemDetail =>
									{
										itemDetail.ContentsUpdate(Items.GetRow(ItemID.TimeSmooth), this);
									});
							}
						}
					}
				});
			
			// 表示内容を更新する.
			CharactersRow
				.Where(row => row != null)
				.Subscribe(row =>
				{
					_onStaff = row.IsReleased();

					_imgIcon.enabled   = _onStaff;
					_txtName.enabled   = _onStaff;
					_txtLevel.enabled  = _onStaff;

					// Force-notified so the display below redraws even when the same work object
					// is pushed again.
					_workingsCondition.Working.SetValueAndForceNotify(row.Workings());
				});
			
			// データ情報を表示にセットする.
			_workingsCondition.Working
				.Subscribe(working =>
				{
					if (_onStaff)
					{
						_txtName.text  = CharactersRow.Value.Name;
						_txtLevel.text = CharactersRow.Value.IsLevelMax() ? "Max" : $"Lv.{CharactersRow.Value.CurrentLevel()}";

						// For finished work the character icon is not loaded here; the
						// IsWorkingsComplete handler below loads the money textures instead.
						if (working == null ||
						    (working != null && working.IsFinished() == false))
						{
							// キャラクターアイコンを表示.
							_txtName.enabled  = true;
							_txtLevel.enabled = true;
							
							_imgIcon.LoadingTexture("sprites/staff/characters", CharactersRow.Value.ID);
						}
					}

					// ベース背景を表示.
					_imgBaseBG.LoadingTexture("sprites/staff/background", _onStaff && CharactersRow.Value.IsWorking() == false ? "Normal" : "Empty");
					_imgTypeBG.LoadingTexture("sprites/staff/iconbackground", _onStaff ? CharactersRow.Value.BGType() : "Empty");
					_imgIconFrame.LoadingTexture("sprites/staff/iconframe", _onStaff ? "Normal" : "Empty");

					_workingsCondition.gameObject.SetActive(_onStaff);
					_workingsCondition.enabled = _onStaff;
				});
			
			// 作業の完了を通達する.
			_workingsCondition.IsWorkingsComplete
				.Subscribe(isCompleted =>
				{
					if (isCompleted)
					{
						// 名前を非表示にする.
						_txtName.enabled = false;
						_txtLevel.enabled = false;
							
						// 作業終了した表示にする.
						_imgIcon.LoadingTexture("sprites/staff/characters", "ID_Money");
						_imgBaseBG.LoadingTexture("sprites/staff/background", "Money");
						_imgTypeBG.LoadingTexture("sprites/staff/iconbackground", "Money");
						_imgIconFrame.LoadingTexture("sprites/staff/iconframe", "Normal");
					}

					// 通達する.
					if (OnWorkComplete != null)
					{
						// Fires on every value, true or false, so the list recounts finished work
						// each time this stream emits.
						OnWorkComplete();
					}
				});
		}
	}
}

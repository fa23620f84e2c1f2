/*
 * Builds the staff list screen: one row object is created per character, then a sorted character
 * list pushed into CharactersRows gives each row its character by position and hides the rest.
 * Rewards collected from a single row or from the collect-all button both flow into
 * CompletedWorkings. That plays the reward effect and, once the tutorial is complete, saves and
 * offers to send the same staff back to the same work. _isFindWorkFinisher, refreshed by the rows,
 * enables or greys out the collect-all button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

using Network.IO;

using Random = UnityEngine.Random;

namespace JALRERA.Hostesses
{
	public class StaffList : BaseListContents<StaffList>
	{
		[Header("Contents")]
		[SerializeField]
		private Button _btnSort;
		[SerializeField]
		private Animator _getEffect;

		[Header("1.0.3 GetButton")]
		[SerializeField]
		private Button _btnAllGet;
		[SerializeField]
		private RawImage _imgMoney;

		private readonly List<StaffListRow> ListRows                      = new List<StaffListRow>();
		private readonly ReactiveProperty<List<CharactersRow>> CharactersRows = new ReactiveProperty<List<CharactersRow>>();
		private readonly ReactiveProperty<List<Workings>> CompletedWorkings   = new ReactiveProperty<List<Workings>>();

		// 報酬可能な仕事が終わってるフラグ.
		private readonly BoolReactiveProperty _isFindWorkFinisher = new BoolReactiveProperty();
	    
		protected override void Start ()
		{
			base.Start();

			AnalyticsManager.ContentScreen("スタッフ一覧", "StaffList");

			// 報酬可能の仕事が終わってるか.
			_isFindWorkFinisher.Subscribe(isFind =>
			{
				if (_btnAllGet != null)
				{
					_btnAllGet.interactable = isFind;
					_imgMoney.color = isFind ? Color.white : Color.gray;
				}
			});

			if (_btnAllGet != null)
			{
				_btnAllGet.gameObject.SetActive(true);
				_imgMoney.LoadingTexture("sprites/staff/characters", "ID_Money");

				_btnAllGet.OnClickAsObservable()
					.Where(_ => IsShown)
					.Subscribe(_ =>
					{
						AnalyticsManager.SelectContent("ボタン", "すべての報酬獲得");

						var workings = new List<Workings>();
						// Each finished work is collected before Finished is called on it, and the
						// list row whose character ID matches is pushed the refreshed row so it
						// redraws.
						Characters.WorkingFinishedDataRows()
							.ForEach(data =>
							{
								workings.Add(data.Workings());
								data.Workings().Finished();
								ListRows.Find(staff => staff.CharactersRow.Value.ID == data.CharacterID).CharactersRow.SetValueAndForceNotify(data.Row());
							});
					
						_isFindWorkFinisher.SetValueAndForceNotify(false);
						CompletedWorkings.SetValueAndForceNotify(workings);
					});
			}
			
			_btnSort.OnClickAsObservable()
				.Where(_ => IsShown)
				.Subscribe(_ =>
				{
					AnalyticsManager.SelectContent("ボタン", "スタッフソート");
					SoundManager.PlaySE("OK");
					
					StaffSort.ShowContentsAsObservable()
						.DoOnCompleted(() =>
						{
							CharactersRows.SetValueAndForceNotify(StaffSort.DataSort());
							AnalyticsManager.ContentScreen("スタッフ一覧", "StaffList");
						})
						.Subscribe();
				});

			// Rows are matched by position: with five list rows and three sorted characters, rows
			// 0 to 2 show characters 0 to 2 and rows 3 and 4 are hidden and disabled. The sorted
			// list can be shorter than ListRows because DataSort may drop unreleased characters.
			CharactersRows.Subscribe(rows =>
			{
				ListRows.ToObservable()
					.Where(listRow => listRow != null)
					.Subscribe(listRow =>
						{
							var rowIndex = ListRows.IndexOf(listRow);
							
							if (rows.Count > rowIndex)
							{
								listRow.enabled = true;
								listRow.gameObject.SetActive(true);
								listRow.CharactersRow.SetValueAndForceNotify(rows[rowIndex]);
							}
							else
							{
								listRow.gameObject.SetActive(false);
								listRow.enabled = false;
							}
						});
			});

			this.CompletedWorkings
				.Where(workings => workings != null)
				.Subscribe(workings =>
				{
					// サウンド再生.
					SoundManager.PlaySE("Yui");
				      
					// エフェクトを表示・再生する.
					_getEffect.gameObject.SetActive(true);
					_getEffect.SetTrigger("Pressed");

					// エフェクトの消滅対策.
					_getEffect.GetComponentsInChildren<ParticleSystem>().ToList().ForEach(ps =>
					{
						var renderer = ps.GetComponent<Renderer>();
						renderer.material.shader = Shader.Find(renderer.material.shader.name);
					});

					// チュートリアルの時は再派遣フローに入らないように制御する.
					if (TutorialManager.IsCompleted() == false) return;

					// エフェクトを表示している間、タップをロックする.
					UIManager.EventSystemEnable = false;
					
					// Taps stay locked for one second while the effect plays, and only then is the
					// data saved and the re-dispatch question asked; AddTo drops the timer if this
					// screen is destroyed first.
					Observable.TimerWithSeconds(1f)
						.Subscribe(_ =>
						{
							UIManager.EventSystemEnable = true;
							
							DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase)
								.DoOnCompleted(() =>
								{
									// 再派遣の確認ダイアログを表示する.
									var name   = (workings.Count > 1) ? "スタッフ達を" : string.Empty;
									var message = $"{name}同じ仕事に再度派遣しますか？";
									
									Dialog.Open(DialogStyle.YesNo, message,
										dialog => 
										{
											dialog.SetButtonYes(string.Empty, () =>
											{
												AnalyticsManager.SelectContent("ボタン", "再派遣する");
												// Each collected work is dispatched again to its own
												// character with the same WorkID; after the second
												// save CharactersRows is re-notified so every row
												// redraws.
												workings.ForEach(working => working.Character().DispatchWork(working.WorkID));

												// 派遣の後に保存処理.
												DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase)
													.DoOnCompleted(CharactersRows.CurrentForceNotify)
													.Subscribe();
											});
										}, null);
								})
								.Subscribe();
						})
						.AddTo(this);
				});

			// リストを掃除する.
			_rectContentsParent.RemoveChildrens();
			
			// This runs last in Start so the CharactersRows subscription already exists when the
			// sorted list is pushed, which happens only after every row has been created.
			Characters.Rows()
				.ToObservable()
				.SelectMany(_ => StaffListRow.CreateAsObservable())
				.DoOnCompleted(() => CharactersRows.SetValueAndForceNotify(StaffSort.DataSort()))
				.Subscribe(listRow =>
				{
					listRow.OnRewardMoney = working =>
					{
						CompletedWorkings.SetValueAndForceNotify(new List<Workings> { working });
					};
					// Recounts finished work across all characters rather than this row alone, so
					// the collect-all button stays enabled while any character still has a reward
					// waiting.
					listRow.OnWorkComplete = () => _isFindWorkFinisher.SetValueAndForceNotify(Characters.WorkingFinishedDataRows().Count > 0);

					listRow.gameObject.SetActive(false);
					this.SetScrollContents(listRow);

					ListRows.Add(listRow);
				});
		}
	}
}

/*
 * Shows a customer ranking for the currently selected cast, with tabs for ranking types and
 * prev/next paging. Any notification of _rankingTypeProperty makes its subscriber request the
 * ranking from ApiManager using the cast ID, the type and _pagingIndex. That subscriber then
 * rebuilds the list rows and stores the returned prev and next page indices. Those indices live in
 * two reactive properties whose subscribers enable or disable the paging buttons. A tab switch
 * resets _pagingIndex to 1 before reloading, while a paging button sets it to the stored index and
 * re-notifies the same type.
 */
using System.Collections.Generic;
using JALRERA.Manager;
using static JALRERA.Manager.ApiParam;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
	/// <summary>
	/// 個人の太客ランキング画面
	/// </summary>
	public class CustomerRanking : BaseListContents<CustomerRanking>
	{
		[SerializeField]
		private Text _txtTitle;
		[SerializeField]
		private Text _txtDate;
		[SerializeField]
		private Button _btnPrev;
		[SerializeField]
		private Text _txtPrev;
		[SerializeField]
		private Button _btnNext;
		[SerializeField]
		private Text _txtNext;
		[SerializeField]
		private List<Toggle> _ranikingToggles;
		[SerializeField]
		private CustomerRankingRow _personalRankingRow;
		[SerializeField]
		private GameObject _emptyFrame;

		/// <summary>
		/// {0} is filled with the current cast's name each time the ranking type notifies.
		/// </summary>
		private const string CustomerRankingTitle = "{0} の太客ランキング";

		/// <summary>
		/// Page sent with each API request: starts at 1, goes back to 1 on a tab change, and is
		/// replaced by the prev or next index when a paging button is clicked.
		/// </summary>
		private int _pagingIndex = 1;

		/// <summary>
		/// Every notification triggers a fresh API request, even when the value is unchanged, which
		/// is why callers use SetValueAndForceNotify and CurrentForceNotify.
		/// </summary>
		private readonly ReactiveProperty<CustomerRankingType> _rankingTypeProperty = new ReactiveProperty<CustomerRankingType>();
		/// <summary>
		/// Page indices from the last response; 0 means there is no page in that direction.
		/// </summary>
		private readonly IntReactiveProperty _prevIndexProperty = new IntReactiveProperty(0);
		private readonly IntReactiveProperty _nextIndexProperty = new IntReactiveProperty(0);

		/// <summary>
		/// Start
		/// </summary>
		protected override void Start()
		{
			base.Start();

			AnalyticsManager.ContentScreen("ランキング", "CustomerRanking");

			_rankingTypeProperty
				.Subscribe(type => {

					AnalyticsManager.SelectContent("タブ", type.ToString("G"));

					// 名前取得
					_txtTitle.text = string.Format(CustomerRankingTitle, Casts.CurrentRow().Name);

					// ランキングシートを読み込む
					ApiManager.LoadRankingDataAsObservable(Casts.CurrentData().CastID, type, _pagingIndex)
						.Subscribe(rankingData => {

							// 子供をすべて削除
							_rectContentsParent.RemoveChildrens();

							// インデックスの初期化
							_txtPrev.text = rankingData.PrevTitle(type);
							_txtNext.text = rankingData.NextTitle(type);
							_txtDate.text = rankingData.DateTitle(type, _pagingIndex);

							// Force-notifying re-runs the button subscribers even when the index
							// equals the previous one.
							_prevIndexProperty.SetValueAndForceNotify(rankingData.prev);
							_nextIndexProperty.SetValueAndForceNotify(rankingData.next);

							// An empty ranking shows the empty frame and hides the personal row,
							// which is then not updated with this response.
							if(rankingData.ranks.Count <= 0)
							{
								_emptyFrame.SetActive(true);
								_personalRankingRow.gameObject.SetActive(false);
							}
							else
							{
								_emptyFrame.SetActive(false);
								_personalRankingRow.gameObject.SetActive(true);

								// ランキングデータを元に詳細情報を入れていく
								rankingData.ranks
									.ForEach(userRanking => {
										// One row is created per entry, filled with its data, and
										// parented under the content area cleared above.
										CustomerRankingRow.Create(row => {
											row.RankingUserDataProperty.SetValueAndForceNotify(userRanking);
											row.SetParent(_rectContentsParent);
										});
									});

								// 個人のランキングデータを更新
								_personalRankingRow.RankingUserDataProperty.SetValueAndForceNotify(rankingData.user_rank);
							}

						});
				});

			// タブ実行
			_ranikingToggles
				.ForEach(toggle => {
					// The tab that is on starts non-interactable, so the active tab cannot be
					// pressed again.
					toggle.interactable = !toggle.isOn;
					// Skip(1) drops the value emitted at subscription, so only real toggle changes
					// react.
					toggle.OnValueChangedAsObservable()
						.Skip(1)
						.Subscribe(isOn => {
							toggle.interactable = !isOn;
							if (!isOn)
							{
								// A tab turned off drops any pending Highlighted trigger and
								// returns its animator to Normal.
								toggle.animator.ResetTrigger("Highlighted");
								toggle.animator.SetTrigger("Normal");
							}
							else
							{
								SoundManager.PlaySE("Select");
								_pagingIndex = 1;
								// The toggle's position in the list becomes the ranking type, so
								// list order must match the enum order, e.g. the third toggle
								// selects value 2.
								_rankingTypeProperty.SetValueAndForceNotify((CustomerRankingType)_ranikingToggles.IndexOf(toggle));
							}
						});
				});

			// ページングボタンの制御
			_prevIndexProperty
				.Subscribe(index => {
					// Index 0 disables the button and any other value enables it.
					_btnPrev.interactable = !(index == 0);
				});
			_nextIndexProperty
				.Subscribe(index => {
					_btnNext.interactable = !(index == 0);
				});

			// ページングボタンを実行
			_btnPrev
				.OnClickAsObservable()
				.Subscribe(_ => {
					AnalyticsManager.SelectContent("ボタン", "Prev");
					SoundManager.PlaySE("OK");
					// Loads the page index from the last response and forces a reload with the
					// unchanged ranking type.
					_pagingIndex = _prevIndexProperty.Value;
					_rankingTypeProperty.CurrentForceNotify();
				});
			_btnNext
				.OnClickAsObservable()
				.Subscribe(_ => {
					AnalyticsManager.SelectContent("ボタン", "Next");
					SoundManager.PlaySE("OK");
					_pagingIndex = _nextIndexProperty.Value;
					_rankingTypeProperty.CurrentForceNotify();
				});
		}
	}
}

/*
 * Displays one customer ranking entry, and is used both for list rows and for the player's own
 * row. The subscription set up in Start refreshes the texts and rank image whenever a non-null
 * value is pushed into RankingUserDataProperty.
 */
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
	/// <summary>
	/// 個人の太客ランキングのリスト部分
	/// </summary>
	public class CustomerRankingRow : ContentChildren<CustomerRankingRow>
	{
		[SerializeField]
		private RawImage _imgRank;
		[SerializeField]
		private Text _txtRank;
		[SerializeField]
		private Text _txtName;
		[SerializeField]
		private Text _txtValue;

		public ReactiveProperty<RankingData.UserData> RankingUserDataProperty = new ReactiveProperty<RankingData.UserData>();

		/// <summary>
		/// Start
		/// </summary>
		private void Start()
		{
			RankingUserDataProperty
				.Where(rankingUserData => rankingUserData != null)
				.Subscribe(rankingUserData => {

					// 圏外(該当無し)
					if(rankingUserData.rank == -1)
					{
						// 順位から名前を設定
						_txtRank.enabled = true;
						// Rank -1 uses the saved player name and a zero amount instead of the
						// entry's own name and money.
						_txtRank.text = "圏外";
						_txtName.text = DataManager.SaveData.Name;
						_txtValue.text = "0円";
					}
					else
					{
						// プレイヤーにより設定された名前
						_txtName.text = rankingUserData.name;
						// Formats with thousands separators, e.g. 1234567 becomes "1,234,567円".
						_txtValue.text = rankingUserData.money.ToString("#,0円");

						// ランキングID
						_imgRank.enabled = rankingUserData.rank < 4;
						// Ranks 1 to 3 show an image and ranks 4 and up show the number text; the
						// checks below use isActiveAndEnabled, so nothing is loaded or written
						// while the object is inactive.
						_txtRank.enabled = rankingUserData.rank > 3;

						if(_imgRank.isActiveAndEnabled)
						{
							_imgRank.LoadingTexture("sprites/rankings", rankingUserData.rank.ID());
						}

						if (_txtRank.isActiveAndEnabled)
						{
							_txtRank.text = string.Format("{0}", rankingUserData.rank);
						}
					}

				});
		}
	}
}

/*
 * Lets the player pick a sort order, a sort key and whether unreleased characters are hidden,
 * storing each choice in PlayerPrefs under SortOrder, SortOption and ReleaseHidden. The static
 * DataSort reads the same keys, so StaffList can sort without this panel being open. Stored
 * integers are enum values and also toggle indexes, so the order of each toggle list must match
 * its enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRERA.Manager;
using JALRERA.UI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
	public class StaffSort : TweenBaseObject<StaffSort>
	{
		private enum SortOrder
		{
			ASC,
			DESC,
		}
		
		private enum SortOption
		{
			Rare,
			Type,
			Name,

			// 入手順.
			Release,
		}

		/// <summary>
		/// The stored value is the inverse of the toggle: Off, the default, means the toggle is on
		/// and DataSort drops unreleased characters; On keeps them.
		/// </summary>
		private enum ReleaseHidden
		{
			Off,
			On,
		}
		
		[Header("Staff Sort")]
		[SerializeField]
		private List<Toggle> _toggleOrders;
		
		[SerializeField]
		private List<Toggle> _toggleOptions;

		[SerializeField]
		private List<Sprite> _toggleImages;

		[SerializeField]
		private Toggle _toggleHidden;

		protected override void Start ()
		{
			base.Start();

			// Runs before the handlers below are attached, so restoring the saved choices plays no
			// sound and rewrites no prefs; it disables the restored toggles itself.
			OrderUpdate();

			AnalyticsManager.SelectContent("スタッフソート", "StaffSort");
			
			// 並び順変更時の処理.
			_toggleOrders.ForEach(toggle =>
			{
				toggle.OnValueChangedAsObservable()
					.Subscribe(isOn =>
					{
						// A selected toggle becomes unclickable and grey and turns clickable and
						// white again when switched off; sound and prefs change only while the
						// panel is shown.
						toggle.interactable = !isOn;
						toggle.GetComponentsInChildren<Graphic>().ToList().ForEach(g => g.color = isOn ? Color.gray : Color.white);

						if (IsShown && isOn)
						{
							AnalyticsManager.SelectContent("スタッフソート", "StaffSort");
							SoundManager.PlaySE("Select");
							
							PlayerPrefs.SetInt("SortOrder", _toggleOrders.IndexOf(toggle));
						}
					});
			});

			_toggleOptions.ForEach(toggle =>
			{
				toggle.OnValueChangedAsObservable()
					.Subscribe(isOn =>
					{
						toggle.interactable = !isOn;
						toggle.GetComponentsInChildren<Graphic>().ToList().ForEach(g => g.color = isOn ? Color.gray : Color.white);

						if (IsShown && isOn)
						{
							SoundManager.PlaySE("Select");
							
							PlayerPrefs.SetInt("SortOption", _toggleOptions.IndexOf(toggle));
						}
					});
			});
			
			_toggleHidden
				.OnValueChangedAsObservable()
				.Subscribe(isOn =>
				{
					if (IsShown)
					{
						SoundManager.PlaySE("Select");

						// 見た目を変更する.
						_toggleHidden.GetComponent<Image>().sprite = _toggleImages[isOn ? 1 : 0];
						
						PlayerPrefs.SetInt("ReleaseHidden", isOn ? (int)ReleaseHidden.Off : (int)ReleaseHidden.On);
					}
				});
		}

		/// <summary>
		/// 最後に設定した値で、初期表示位置を変更する.
		/// </summary>
		private void OrderUpdate()
		{
			var so = (SortOrder)PlayerPrefs.GetInt("SortOrder", (int)SortOrder.ASC);
			var op = (SortOption)PlayerPrefs.GetInt("SortOption", (int)SortOption.Rare);
			var rh = (ReleaseHidden)PlayerPrefs.GetInt("ReleaseHidden", (int)ReleaseHidden.Off);
			
			_toggleOrders[(int)so].isOn = true;
			_toggleOrders[(int)so].interactable = false;

			_toggleOptions[(int)op].isOn = true;
			_toggleOptions[(int)op].interactable = false;

			_toggleHidden.isOn = rh == ReleaseHidden.Off;
			_toggleHidden.GetComponent<Image>().sprite = _toggleImages[(rh == ReleaseHidden.Off) ? 1 : 0];
		}
		
		/// <summary>
		/// Characters.Rows()のデータをソート処理する.
		/// </summary>
		/// <returns>The sort.</returns>
		public static List<CharactersRow> DataSort()
		{
			var so = (SortOrder)PlayerPrefs.GetInt("SortOrder", (int)SortOrder.ASC);
			var op = (SortOption)PlayerPrefs.GetInt("SortOption", (int)SortOption.Rare);
			var rh = (ReleaseHidden)PlayerPrefs.GetInt("ReleaseHidden", (int)ReleaseHidden.Off);

			// 秘匿情報オン時の処理.
			var rows     = Characters.Rows().FindAll(row => rh != ReleaseHidden.Off || row.IsReleased());
			var isASC    = so == SortOrder.ASC;

			// DESC swaps the operands instead of negating the result. Ties fall back to ID in the
			// same direction, so two staff with Rare 3 sort by ID ascending under ASC and
			// descending under DESC, keeping equal keys in a fixed order.
			rows.Sort((row1, row2) =>
			{
				var result = 0;

				switch (op)
				{
					case SortOption.Name:
						result = isASC ? row1.Name.CompareTo(row2.Name) : row2.Name.CompareTo(row1.Name);
						break;
					case SortOption.Rare:
						result = isASC ? row1.Rare.CompareTo(row2.Rare) : row2.Rare.CompareTo(row1.Rare);
						break;
					case SortOption.Release:
						result = isASC ? row1.ReleaseDate().CompareTo(row2.ReleaseDate()) : row2.ReleaseDate().CompareTo(row1.ReleaseDate());
						break;
					case SortOption.Type:
						result = isASC ? row1.Type.CompareTo(row2.Type) : row2.Type.CompareTo(row1.Type);
						break;
				}

				// 同値の場合はIDで並べ替える.
				return (result == 0)
					? (isASC ? row1.ID.CompareTo(row2.ID) : row2.ID.CompareTo(row1.ID))
					: result;
			});

			return rows;
		}
	}
}

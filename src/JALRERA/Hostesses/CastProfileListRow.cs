/*
 * Shows one profile question and the cast's answer as a list row, with both divider lines in the
 * cast's theme colour. CreateAsObservable pushes the pair into ProfileData, and the subscription
 * in Start fills the texts.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.UI;
using JALRERA.Hostesses;

namespace JALRERA.Hostesses
{
	public class CastProfileListRow : ContentChildren<CastProfileListRow>
	{
		[SerializeField]Text _txtTitle  = null;
		[SerializeField]Text _txtValue  = null;
		[SerializeField]Image _imgLine1 = null;
		[SerializeField]Image _imgLine2 = null;

		public struct CastProfileData
		{
			public CastsRow CastsRow;
			public CastQuestionsRow QuestionsRow;
			/// <summary>
			/// The answer is computed by the question row from the cast's data, not stored here.
			/// </summary>
			public string CastAnswer()
			{
				return QuestionsRow.CastAnswer (CastsRow.Data ());
			}
		}
		readonly ReactiveProperty<CastProfileData> ProfileData = new ReactiveProperty<CastProfileData>();

		public static IObservable<CastProfileListRow> CreateAsObservable(CastsRow castsRow, CastQuestionsRow castQuestionsRow)
		{
			return CreateAsObservable()
				.Do (row => 
				       row.ProfileData.SetValueAndForceNotify (new CastProfileData{CastsRow = castsRow, QuestionsRow = castQuestionsRow}));
		}

		void Start()
		{
			ProfileData.Subscribe (profileData => {
				_txtTitle.text = string.Format("{0}", profileData.QuestionsRow.Value);
				_txtValue.text = string.Format("{0}", profileData.CastAnswer ());
				var color = profileData.CastsRow.ThemeColor ();
				// The chained assignment gives both lines the same colour.
				_imgLine1.color =
				_imgLine2.color = color;
			});
		}
		
	}
}

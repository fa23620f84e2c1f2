/*
 * Drives one cast tile in a list. CreateAsObservable spawns the row and pushes a cast record into
 * CastsRow. The subscription in Start paints the tile from that record, and the click handler
 * reads its current value. Enabled casts open a CastDetail panel that shares the same reactive
 * property, while disabled casts show placeholder art and a notice dialog.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.UI;
using JALRERA.UI.uGUI;
using JALRERA.Hostesses;
using JALRERA.Utility;
using JALRERA.Manager;
using static JALRERA.Utility.UGUIExtensions;

namespace JALRERA.Hostesses
{
	public class CastListRow : ContentChildren<CastListRow>
	{
		[SerializeField] Image      _imgBackground  = null;
		[SerializeField] Button     _btnContents    = null;
		[SerializeField] RawImage   _imgSelectPerl  = null;
		[SerializeField] RawImage   _imgRibbon      = null;
		[SerializeField] Text       _txtName        = null;
		[SerializeField] uGUIRichOutline _outlineName    = null;
		[SerializeField] RawImage   _imgCast        = null;

		/// <summary>
		/// Holds the cast shown by this tile; it is handed by reference to CastDetail, so both
		/// watch the same property.
		/// </summary>
		public readonly ReactiveProperty<CastsRow> CastsRow = new ReactiveProperty<CastsRow>();

		/// <summary>
		/// Creates as observable.
		/// </summary>
		/// <returns>The as observable.</returns>
		/// <param name="castsRow">Casts row.</param>
		public static IObservable<CastListRow> CreateAsObservable (CastsRow castsRow) { return CreateAsObservable ().Do (row => row.CastsRow.SetValueAndForceNotify (castsRow)); }

		void Start ()
		{
			//OKボタン
			_btnContents.OnClickAsObservable ().Subscribe (_ => {
				SoundManager.PlaySE ("OK");
				AnalyticsManager.SelectContent("ボタン", CastsRow.Value.Name);
				// Only enabled casts open the detail panel; the return skips the dialog below, so
				// the dialog is reached only for disabled casts.
				if (CastsRow.Value.Enable)
				{
					TweenBaseObject<CastDetail>.ShowContentsAsObservable (null)
						.Subscribe (detail => { 
					        detail.CastsRow = CastsRow; 
						    detail.OnCloseComplete += 
								() => AnalyticsManager.ContentScreen("キャスト一覧", "CastList"); 
						});
					return;
				}
				Dialog.Open (DialogStyle.OK, "今後のアップデートで新しく追加予定のキャバ嬢です\n追加時期は「お知らせ」にて\n告知致します");
			});

			// Subscribing replays the current value at once, so CastsRow must already hold a row
			// when Start runs.
			CastsRow.Subscribe (castsRow => {
					bool isEmpty = !castsRow.Enable;
				    _imgBackground.LoadingTexture ("sprites/casts/background", isEmpty ? "Empty" : castsRow.ID);
					_imgRibbon.LoadingTexture ("sprites/casts/ribbons", isEmpty ? "Empty" : castsRow.ID);
					_imgCast.LoadingTexture ("sprites/casts/characters", castsRow.ID);
					_imgCast.color = isEmpty ? Color.black : Color.white;
					_txtName.text = isEmpty ? "？？？" : castsRow.Name;
					_outlineName.effectColor = isEmpty ? Color.black : castsRow.ThemeColor ();
					// Pearl colour is gray for a disabled cast, light yellow when IsSelected
					// reports it as the chosen cast, and white otherwise.
					_imgSelectPerl.color = isEmpty ? Color.gray : 
                        (castsRow.IsSelected () ? 
							Colors.lightYellow : 
							Color.white);
				});
		}
	}
}

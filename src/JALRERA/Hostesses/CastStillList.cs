/*
 * Shows a page-flip viewer for either cast stills or event stills, depending on whether the opener
 * assigned CastStillsRow or EventStillProperty. A value arriving on either property loads the list
 * prefab once and stores its EasyFlow_UGUI component in EasyFlowObject. That subscription then
 * shows the panel, sizes the covers to the full still list, and fills each cover with its texture
 * and a frame. It then starts the flip at the selected still. Closing destroys the instantiated
 * viewer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.UI;
using UniRx;
using NAsoft_EasyFlow;
using JALRERA.Manager;
using static JALRERA.Utility.UGUIExtensions;

namespace JALRERA.Hostesses
{
	public class CastStillList : TweenBaseObject<CastStillList>
	{
		const string NEW_LIST  = "CastStillList_EF";
		const string NEW_FRAME = "CastStillListFrame_EF";

		/// <summary>
		/// Left null unless assigned from outside; Start checks for null before subscribing, so it
		/// must be assigned before Start runs.
		/// </summary>
		public ReactiveProperty<CastStillsRow> CastStillsRow;
		public ReactiveProperty<EventStillData> EventStillProperty;
        public ReactiveProperty<EasyFlow_UGUI> EasyFlowObject = new ReactiveProperty<EasyFlow_UGUI> ();

		protected override void Start ()
		{
			base.Start ();

			// The viewer is instantiated without a parent, apart from this panel, so it is
			// destroyed separately on close.
			OnCloseComplete += () => Destroy (EasyFlowObject.Value.gameObject);

			if (CastStillsRow != null)
				CastStillsRow
					.Where (a => a != null && EasyFlowObject.Value == null)
						.Subscribe (row => AssetsManager.LoadingAsObservable<GameObject> ("prefabs", NEW_LIST, false)
							.Where (a => a != null)
							.Subscribe (prefab => EasyFlowObject.SetValueAndForceNotify (Instantiate (prefab).GetComponent<EasyFlow_UGUI> ())))
						.AddTo (this);

			if (EventStillProperty != null)
				EventStillProperty
					.Where (a => !a.IsEmpty() && EasyFlowObject.Value == null)
					.Subscribe (row => AssetsManager.LoadingAsObservable<GameObject> ("prefabs", NEW_LIST, false)
						.Where (a => a != null)
						.Subscribe (prefab => EasyFlowObject.SetValueAndForceNotify(Instantiate (prefab).GetComponent<EasyFlow_UGUI> ())))
					.AddTo (this);


			EasyFlowObject
				.Where (a => a != null && (CastStillsRow != null || EventStillProperty != null))
					.Subscribe (easyFlow => {
						// The viewer becomes the animated content before Show is called.
						_animationContents = easyFlow.gameObject;
						Show ();
						//キャスト専用処理
						if (CastStillsRow != null && CastStillsRow.Value != null)
						{
							// Covers map one to one onto this cast's released stills. With five
							// released stills and the selected still third, beginFlowIndex is 2
							// and five covers are made.
							List<CastStillsRow> rows = CastStills.ReleasedRows (CastStillsRow.Value.CastID);
							//このスチルのデータまでページめくりアニメーションさせる
							easyFlow.saveData.beginFlowIndex = rows.IndexOf (CastStillsRow.Value);
							//renderTextures配列の長さをimageList.Countと同じにして再生成する
							easyFlow.ChangeCoverCount (rows.Count);
							//レイヤー変更
							easyFlow.coverList.ForEach (cover => {
								cover.gameObject.layer = LayerMask.NameToLayer ("EasyFlow");
								cover.transform.RemoveChildrens ();
								// The cover's own index in coverList picks its still row, so cover
								// order must match row order.
								CastStillsRow row = rows [easyFlow.coverList.IndexOf (cover)];
								AssetsManager.LoadingAsObservable<Texture> ("sprites/casts/album/still/" + row.CastID.ToLower (), row.FileName)
									.Subscribe (cover.SetTexture);
								AssetsManager.LoadingAsObservable<GameObject> ("prefabs", NEW_FRAME)
									.Subscribe (prefab => {
										var frame = Instantiate (prefab).GetComponent<Image> ();
											frame.rectTransform.SetParent (cover.transform);
											frame.rectTransform.localScale = Vector3.one;
											frame.rectTransform.localPosition = Vector3.zero;
											frame.rectTransform.anchoredPosition = Vector2.zero;
											// The frame is reset to unit scale and centred on the
											// cover.
											frame.rectTransform.sizeDelta = Vector2.one * 16;
								});
							});
							// Cast stills return here; event stills and the case with no selection
							// fall through to the final _OnMouseUp.
							easyFlow._OnMouseUp ();
							return;
						}

						//event専用処理
						if (EventStillProperty != null)
								if (!EventStillProperty.Value.IsEmpty()) {									
									// Event covers use the whole event still list held by
									// DataManager, with the same index mapping as the cast branch,
									// and load their images from the server path.
									List<EventStillData> rows = DataManager.EventStillDataProperty.Value;
									//このスチルのデータまでページめくりアニメーションさせる
									easyFlow.saveData.beginFlowIndex = rows.IndexOf (EventStillProperty.Value);
									//renderTextures配列の長さをimageList.Countと同じにして再生成する
									easyFlow.ChangeCoverCount (rows.Count);
							//レイヤー変更
							easyFlow.coverList.ForEach (cover => {
								cover.gameObject.layer = LayerMask.NameToLayer ("EasyFlow");
								cover.transform.RemoveChildrens ();
								EventStillData row = rows [easyFlow.coverList.IndexOf (cover)];
								cover.GetComponent<Cover_UGUI>().LoadingServerTextureAsObservable(row.image_path).Subscribe();
								AssetsManager.LoadingAsObservable<GameObject> ("prefabs", NEW_FRAME)
									.Subscribe (prefab => {
										var frame = Instantiate (prefab);
										var frameImage = frame.GetComponent<Image> ();
											frameImage.rectTransform.SetParent (cover.transform);
											frameImage.rectTransform.localScale = Vector3.one;
											frameImage.rectTransform.localPosition = Vector3.zero;
											frameImage.rectTransform.sizeDelta = Vector2.one * 16;
								});
							});
								}
						easyFlow._OnMouseUp ();
					}).AddTo(this);
		}
	}
}

/*
 * Stand-in for the EasyFlow cover-flow asset (uGUI version): EasyFlow_UGUI keeps a row of covers
 * under itself, one Cover_UGUI object each, and on release flows on engine time to the cover that
 * saveData.beginFlowIndex names, laying the covers out side by side with that one in the centre.
 * Cover_UGUI holds the texture it shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NAsoft_EasyFlow
{
	[Serializable]
	public class EasyFlowSaveData
	{
		public int beginFlowIndex;
	}

	public class EasyFlow_UGUI : MonoBehaviour
	{
		/// <summary>How far apart neighbouring covers stand, and how many covers a second the flow passes.</summary>
		const float Spacing = 300f, Speed = 8f;

		public EasyFlowSaveData saveData = new EasyFlowSaveData();
		public List<Cover_UGUI> coverList = new List<Cover_UGUI>();

		float _flow, _target;

		/// <summary>Keeps exactly count covers: the first ones stay, the rest are made or destroyed.</summary>
		public void ChangeCoverCount(int count)
		{
			while (coverList.Count > count)
			{
				Destroy(coverList[coverList.Count - 1].gameObject);
				coverList.RemoveAt(coverList.Count - 1);
			}
			while (coverList.Count < count)
			{
				var cover = new GameObject("Cover" + coverList.Count, typeof(Cover_UGUI));
				cover.transform.SetParent(transform, false);
				coverList.Add(cover.GetComponent<Cover_UGUI>());
			}
			Layout();
		}

		/// <summary>The release of a drag: the flow heads for the cover that saveData names.</summary>
		public void _OnMouseUp()
		{
			_target = coverList.Count == 0 ? 0 : Mathf.Clamp(saveData.beginFlowIndex, 0, coverList.Count - 1);
		}

		void Update()
		{
			if (_flow == _target) return;
			var step = Speed * Time.deltaTime;
			_flow = Math.Abs(_target - _flow) <= step ? _target : _flow + Math.Sign(_target - _flow) * step;
			Layout();
		}

		void Layout()
		{
			for (int i = 0; i < coverList.Count; i++)
				coverList[i].transform.localPosition = new Vector3((i - _flow) * Spacing, 0, 0);
		}
	}

	public class Cover_UGUI : MonoBehaviour
	{
		Texture _texture;

		public void SetTexture(Texture texture)
		{
			_texture = texture;
		}
	}
}

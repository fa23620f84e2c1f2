/*
 * Loads a still thumbnail into a row. A released still uses its file from the cast's folder, and
 * an unreleased one uses the shared Empty image from the utility folder.
 */
using JALRERA.UI;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Hostesses;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
	public class CastStillListRow : ContentChildren<CastStillListRow>
	{
		[SerializeField] RawImage _imgStill = null;

		public void ContentsUpdate (CastStillsRow row)
		{
			string path = string.Format("sprites/casts/album/still/{0}", row.IsReleased() ? row.CastID.ToLower() : "utility");
			string file = row.IsReleased() ? row.FileName : "Empty";
			_imgStill.LoadingTexture (path, file);
		}

	}
}

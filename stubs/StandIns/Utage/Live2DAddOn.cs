/*
 * Stand-in for the parts of Utage's Live2D add-on that the game's copy of the add-on (src/Utage)
 * uses: the settings and the pose read from a model's pose file.
 */
using System;
using System.Collections.Generic;
using live2d;

namespace Utage
{
	public enum SoundType { None, Voice }

	[Serializable]
	public class Live2DSettings
	{
		public enum Breath { Always, None, MotionFinished, IdleOrMotionFinished }

		public Breath BreathType = Breath.IdleOrMotionFinished;
		public float BreathFadeInTime = 0.5f;
		public float BreathFadeOutTime = 0.5f;
		public SoundType SoundType = SoundType.Voice;
	}

	/// <summary>A model's pose: groups of parts of which one at a time is shown.</summary>
	public class Live2DPose
	{
		readonly List<List<string>> _groups = new List<List<string>>();

		/// <summary>Reads a pose file: "parts_visible" holds groups, each a "group" of parts with an "id".</summary>
		public static Live2DPose LoadCustom(string json)
		{
			var pose = new Live2DPose();
			var root = Json.parseFromString(json);
			var groups = root.get("parts_visible");
			if (groups == null) return pose;
			foreach (var group in groups.getVector(new List<Value>()))
			{
				var ids = new List<string>();
				foreach (var part in group.get("group").getVector(new List<Value>())) ids.Add(part.get("id").toString());
				pose._groups.Add(ids);
			}
			return pose;
		}
	}
}

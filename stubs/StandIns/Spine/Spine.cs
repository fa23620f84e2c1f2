/*
 * Stand-in for the Spine runtime and its Unity UI component (SkeletonGraphic). There is no
 * skeleton data here, so every animation lasts a fixed second of engine time: a track's Complete
 * event fires when it ends, and again at the end of each loop when it loops. The component drives
 * its AnimationState from Update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	public class AnimationState
	{
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		/// <summary>The length of every animation, in seconds: no skeleton data says otherwise.</summary>
		internal const float Duration = 1f;

		readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

		/// <summary>Plays the named animation on a track from its start, replacing what the track played.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			var entry = new TrackEntry(trackIndex, loop);
			_tracks[trackIndex] = entry;
			return entry;
		}

		internal void Update(float deltaTime)
		{
			foreach (var entry in new List<TrackEntry>(_tracks.Values))
			{
				if (_tracks[entry.TrackIndex] != entry || entry.Done) continue;
				entry.Time += deltaTime;
				while (!entry.Done && entry.Time >= Duration * (entry.LoopCount + 1))
				{
					entry.LoopCount++;
					if (!entry.Loop) entry.Done = true;
					entry.OnComplete(this);
				}
			}
		}
	}

	public class TrackEntry
	{
		internal readonly int TrackIndex;
		internal readonly bool Loop;
		internal float Time;
		internal int LoopCount;
		internal bool Done;

		public event AnimationState.CompleteDelegate Complete;

		internal TrackEntry(int trackIndex, bool loop)
		{
			TrackIndex = trackIndex;
			Loop = loop;
		}

		internal void OnComplete(AnimationState state)
		{
			if (Complete != null) Complete(state, TrackIndex, LoopCount);
		}
	}
}

namespace Spine.Unity
{
	public class SkeletonGraphic : MonoBehaviour
	{
		[System.NonSerialized] Spine.AnimationState _state;

		public Spine.AnimationState AnimationState
		{
			get { return _state ?? (_state = new Spine.AnimationState()); }
		}

		void Update()
		{
			if (_state != null) _state.Update(Time.deltaTime);
		}
	}
}

/*
 * Stand-in for Unity's Transform and RectTransform: the parent and child hierarchy, local and world
 * position (parent's position plus the local one), scale and the RectTransform size fields.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[System.NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
		[System.NonSerialized] Transform _parent;

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;

		/// <summary>
		/// The parent's scale and rotation play no part, unlike Unity: a parent scaled by 2 at the
		/// origin with a child at local (1, 0, 0) gives world (1, 0, 0) here and (2, 0, 0) in
		/// Unity.
		/// </summary>
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value); }
		}

		public int childCount { get { return _children.Count; } }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, _parent)) return;
			var world = position;
			if (_parent != null) _parent._children.Remove(this);
			else Engine.RemoveRoot(gameObject);
			_parent = parent;
			if (parent != null)
			{
				parent._children.Add(this);
			}
			else Engine.AddRoot(gameObject);
			if (worldPositionStays) position = world;
			Engine.Refresh(gameObject);
		}

		public IEnumerator GetEnumerator() { return new List<Transform>(_children).GetEnumerator(); }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Built from sizeDelta and pivot alone, unlike Unity, which also counts the anchors, so
		/// the two agree only while anchorMin equals anchorMax.
		/// </summary>
		public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
	}
}

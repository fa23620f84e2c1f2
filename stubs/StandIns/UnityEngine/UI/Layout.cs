/*
 * Stand-in for Unity's UI scrolling, layout and effects (UnityEngine.UI ScrollRect, LayoutElement,
 * BaseMeshEffect, Shadow, Outline): plain state. ScrollRect keeps its velocity and normalized
 * position and raises onValueChanged when the position changes; nothing moves by itself.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>Catches drags that start on its content, as Unity's does (the drags the host sends have no length).</summary>
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		[NonSerialized] Vector2 m_Velocity;
		Vector2 m_NormalizedPosition = new Vector2(0, 1);

		public Vector2 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}

		/// <summary>0 is the bottom, 1 the top.</summary>
		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set
			{
				if (m_NormalizedPosition.y == value) return;
				m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value);
				m_OnValueChanged.Invoke(m_NormalizedPosition);
			}
		}

		public ScrollRectEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] float m_MinWidth = -1;
		[SerializeField] float m_PreferredWidth = -1;

		public float minWidth
		{
			get { return m_MinWidth; }
			set { m_MinWidth = value; }
		}

		public float preferredWidth
		{
			get { return m_PreferredWidth; }
			set { m_PreferredWidth = value; }
		}
	}

	/// <summary>The base of the graphic effects; nothing is drawn, so it holds no mesh work.</summary>
	public abstract class BaseMeshEffect : UIBehaviour
	{
	}

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		public Color effectColor
		{
			get { return m_EffectColor; }
			set { m_EffectColor = value; }
		}
	}

	public class Outline : Shadow
	{
	}
}

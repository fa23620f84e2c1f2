/*
 * Stand-in for Unity's UI controls (UnityEngine.UI Selectable, Button, Toggle, ToggleGroup,
 * InputField): interactable state, the events they raise and the toggle group's rule (one toggle
 * on at a time; the last one stays on unless the group allows switching off). Taps and typing come
 * from the host through Engine.Tap and Engine.TypeText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		/// <summary>The Graphic on the same object, found when first read (an Image is added when there is none, as the default controls carry one).</summary>
		public Graphic targetGraphic
		{
			get
			{
				if (m_TargetGraphic == null)
					m_TargetGraphic = GetComponent<Graphic>() ?? gameObject.AddComponent<Image>();
				return m_TargetGraphic;
			}
			set { m_TargetGraphic = value; }
		}

		/// <summary>The Animator on the same object; one is added when there is none.</summary>
		public Animator animator
		{
			get { return GetComponent<Animator>() ?? gameObject.AddComponent<Animator>(); }
		}

		/// <summary>Active, enabled and interactable: a tap acts on it.</summary>
		internal bool Usable { get { return IsActive() && m_Interactable; } }

		public virtual void OnPointerDown(PointerEventData eventData) { }

		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (Usable) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set { SetToggleGroup(value, true); }
		}

		/// <summary>Setting it applies the group's rule, then raises onValueChanged when the value changed.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				var was = m_IsOn;
				if (was == value) return;
				m_IsOn = value;
				if (m_Group != null && IsActive() && (m_IsOn || !m_Group.allowSwitchOff && !m_Group.AnyTogglesOn()))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
				if (m_IsOn != was) onValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (Usable) isOn = !isOn;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		/// <summary>A toggle belongs to its group's list while active; one that is on and joins a new group turns the others off.</summary>
		void SetToggleGroup(ToggleGroup newGroup, bool setMember)
		{
			var old = m_Group;
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMember) m_Group = newGroup;
			if (newGroup == null || !IsActive()) return;
			newGroup.RegisterToggle(this);
			if (newGroup != old && m_IsOn) newGroup.NotifyToggleOn(this);
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		[NonSerialized] readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get { return m_AllowSwitchOff; }
			set { m_AllowSwitchOff = value; }
		}

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

		/// <summary>Turns every other toggle of the group off.</summary>
		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (var other in m_Toggles.ToList())
				if (other != toggle) other.isOn = false;
		}

		public bool AnyTogglesOn() { return m_Toggles.Any(t => t != null && t.isOn); }

		public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t != null && t.isOn).ToList(); }

		public void SetAllTogglesOff()
		{
			var allow = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			try
			{
				foreach (var toggle in m_Toggles.ToList()) toggle.isOn = false;
			}
			finally
			{
				m_AllowSwitchOff = allow;
			}
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] Text m_TextComponent;
		[SerializeField] string m_Text = "";
		[SerializeField] bool m_ReadOnly;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		/// <summary>Setting it raises onValueChanged when it changes and shows it in textComponent when that exists.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? "";
				if (m_Text == value) return;
				m_Text = value;
				if (m_TextComponent != null) m_TextComponent.text = value;
				m_OnValueChanged.Invoke(value);
			}
		}

		/// <summary>Blocks typing (Engine.TypeText), not setting text from code.</summary>
		public bool readOnly
		{
			get { return m_ReadOnly; }
			set { m_ReadOnly = value; }
		}

		/// <summary>The label; a child "Text" is made when first read if none was set.</summary>
		public Text textComponent
		{
			get
			{
				if (m_TextComponent == null)
				{
					var label = new GameObject("Text");
					label.transform.SetParent(transform, false);
					m_TextComponent = label.AddComponent<Text>();
					m_TextComponent.text = m_Text;
				}
				return m_TextComponent;
			}
			set { m_TextComponent = value; }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}
	}
}

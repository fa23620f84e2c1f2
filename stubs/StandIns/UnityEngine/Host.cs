/*
 * Stand-in for the player's input module and screen: the host taps an object by name (pointer
 * down, a drag of no length, pointer up and click, each sent up the hierarchy to the nearest
 * handler as Unity's EventSystem does) or holds it (pointer down, the rest once released), types
 * into an input field, and prints the active objects with their texts and controls in place of the
 * rendered screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static partial class Engine
	{
		/// <summary>
		/// Taps the topmost (last drawn) active object of that name, as a finger would; with an index, the
		/// index-th topmost (1 is the topmost: rows of a list share their names, and the panel opened last
		/// is drawn last); "PARENT/NAME" taps one inside an object named PARENT, where the same name shows
		/// in several places. False when no live, enabled EventSystem takes input or no such object is
		/// found. Call it from the thread that steps frames.
		/// </summary>
		public static bool Tap(string name, int index = 0)
		{
			return Press(name, index) && Release();
		}

		static PointerEventData _pressed;

		/// <summary>Puts a finger down on the object as Tap finds it (pointer down only); Release lifts it.</summary>
		public static bool Press(string name, int index = 0)
		{
			return OnMainThread(() =>
			{
				var eventSystem = LiveEventSystem();
				var target = AllObjects().Where(go => Named(go, name) && go.activeInHierarchy).Reverse().ElementAtOrDefault(Math.Max(index, 1) - 1);
				if (eventSystem == null || target == null) return false;
				var data = new PointerEventData(eventSystem);
				data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
				data.position = target.transform.position;
				data.delta = Vector2.zero;
				data.pointerPress = Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data))
					?? Execute<IPointerClickHandler>(target, null);
				_pressed = data;
				return true;
			});
		}

		/// <summary>Lifts the pressed finger: a drag of no length, pointer up and click. False when no finger is down.</summary>
		public static bool Release()
		{
			return OnMainThread(() =>
			{
				var data = _pressed;
				_pressed = null;
				if (data == null) return false;
				var target = data.pointerCurrentRaycast.gameObject;
				Execute<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
				Execute<IDragHandler>(target, h => h.OnDrag(data));
				Execute<IEndDragHandler>(target, h => h.OnEndDrag(data));
				Execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
				Execute<IPointerClickHandler>(target, h => h.OnPointerClick(data));
				return true;
			});
		}

		static bool Named(GameObject go, string name)
		{
			var at = name.LastIndexOf('/');
			if (at < 0) return go.name == name;
			if (go.name != name.Substring(at + 1)) return false;
			for (var t = go.transform.parent; t != null; t = t.parent)
				if (Named(t.gameObject, name.Substring(0, at))) return true;
			return false;
		}

		/// <summary>
		/// Types text into the InputField of the topmost active object of that name that has one
		/// (replacing its text, raising onValueChanged). False when input is off, there is no such
		/// field, or it is disabled, not interactable or read-only.
		/// </summary>
		public static bool TypeText(string name, string text)
		{
			return OnMainThread(() =>
			{
				if (LiveEventSystem() == null) return false;
				var field = AllObjects().Where(go => go.name == name && go.activeInHierarchy)
					.Select(go => go.GetComponent<InputField>()).LastOrDefault(f => f != null);
				if (field == null || !field.Usable || field.readOnly) return false;
				field.text = text;
				return true;
			});
		}

		/// <summary>
		/// The screen's stand-in: the active objects of the loaded scenes, then DontDestroyOnLoad, one
		/// a line, indented two spaces per depth: the name, then when present the Text's text in
		/// quotes, [button] / [button off], [toggle on] / [toggle off], [input "text"].
		/// </summary>
		public static string Show()
		{
			var lines = new List<string>();
			foreach (var scene in Loaded.Concat(new[] { Persistent }).ToList())
				foreach (var root in scene.Roots.ToList())
					ShowObject(root, 0, lines);
			return string.Join("\n", lines);
		}

		static void ShowObject(GameObject go, int depth, List<string> lines)
		{
			if (go._destroyed || !go.activeSelf) return;
			var line = new StringBuilder();
			line.Append(' ', depth * 2).Append(go.name);
			var text = go.GetComponent<Text>();
			if (text != null && text.enabled) line.Append(' ').Append(Quote(text.text));
			var button = go.GetComponent<Button>();
			if (button != null) line.Append(button.enabled && button.interactable ? " [button]" : " [button off]");
			var toggle = go.GetComponent<Toggle>();
			if (toggle != null) line.Append(toggle.isOn ? " [toggle on]" : " [toggle off]");
			var input = go.GetComponent<InputField>();
			if (input != null) line.Append(" [input ").Append(Quote(input.text)).Append(']');
			lines.Add(line.ToString());
			foreach (var child in go.transform._children.ToList())
				ShowObject(child.gameObject, depth + 1, lines);
		}

		static string Quote(string s)
		{
			return "\"" + (s ?? "").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";
		}

		/// <summary>A live, enabled EventSystem, or null when input is off.</summary>
		static EventSystem LiveEventSystem()
		{
			return AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<EventSystem>())
				.FirstOrDefault(e => e.isActiveAndEnabled);
		}

		/// <summary>
		/// Sends an event to the nearest object from start up through its parents that has an active,
		/// enabled handler for it, to each such handler there (each failure logged); returns that
		/// object, or null. A null call only finds it.
		/// </summary>
		static GameObject Execute<T>(GameObject start, Action<T> call) where T : class, IEventSystemHandler
		{
			for (var t = start.transform; t != null; t = t.parent)
			{
				var handlers = t.gameObject._components
					.Where(c => c is T && c.IsAlive && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled)).ToList();
				if (handlers.Count == 0) continue;
				if (call != null)
					foreach (var handler in handlers)
					{
						try { call((T)(object)handler); }
						catch (Exception e) { Debug.LogException(e); }
					}
				return t.gameObject;
			}
			return null;
		}

		/// <summary>Runs host input inside the main-thread scheduler, as a frame does, so game code's task continuations land there.</summary>
		static T OnMainThread<T>(Func<T> work)
		{
			_mainThread = Thread.CurrentThread;
			var context = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(MainThreadContext.Instance);
			try
			{
				var task = new Task<T>(work);
				task.RunSynchronously(_scheduler);
				if (task.Exception == null) return task.Result;
				Debug.LogException(task.Exception.InnerException);
				return default(T);
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(context);
			}
		}
	}
}

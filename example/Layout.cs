/*
 * The host's prefab layout table: the list sizes, prefab references and starting states that a
 * saved layout would give the game's components (DESIGN.md, "the deserialization stand-in").
 */
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.UI;
using UnityEngine;

namespace Example
{
	public static class Layout
	{
		static bool _registered;

		public static void Register()
		{
			if (_registered) return;
			_registered = true;

			// UIManager: the header, footer ad, pickup panel and hand arrow start hidden.
			Hidden<UIManager, Header>("_header");
			Hidden<UIManager, GameObject>("SampleFotterAD");
			Hidden<UIManager, RectTransform>("_pickupPanel");
			Hidden<UIManager, RectTransform>("_imgHandArrow");
			Engine.LayoutPrefab(typeof(UIManager), "_actionSheetPrefab", "ActionSheet");
			Engine.LayoutPrefab(typeof(UIManager), "_webViewPanelPrefab", "WebViewPanel");
			Engine.LayoutCount(typeof(Header), "_imgTikets", 3);

			// Dialogs: the system dialog is a Dialog prefab of its own; the optional parts start hidden.
			Engine.RegisterPrefab("DialogSystem", () => new GameObject("DialogSystem", typeof(Dialog)));
			Hidden<Dialog, RectTransform>("rtKeyValuesParent");
			Hidden<Dialog, ProgressBar>("progressBar");
			Hidden<Dialog, ShareItems>("shareItems");
			Hidden<Dialog, UnityEngine.UI.InputField>("inputField");
			Hidden<Dialog, GameObject>("specialParent");

			Engine.LayoutCount(typeof(ActionSheetButton), "_buttonSprites", 2);

			// The club talk: each order row is its own toggle (the list finds the row from the toggle
			// that is on); the present list's tabs, in ShopList.ShopType order, are in the list's toggle
			// group, the first on.
			Engine.LayoutValue(typeof(CabaretOrderListRow), "_toggleContents", row => row.gameObject.AddComponent<UnityEngine.UI.Toggle>());
			Engine.LayoutValue(typeof(CabaretPresentList), "_toggleTabs", list =>
			{
				var tabs = new System.Collections.Generic.List<UnityEngine.UI.Toggle>();
				for (int i = 0; i < 2; i++)
				{
					var tab = new GameObject("_toggleTabs" + i).AddComponent<UnityEngine.UI.Toggle>();
					tab.transform.SetParent(list.transform, false);
					tab.isOn = i == 0;
					tab.group = list.GetComponentInChildren<UnityEngine.UI.ToggleGroup>(true);
					tabs.Add(tab);
				}
				return tabs;
			});
			// A dialog's buttons close it (their saved calls) before the calls the code adds; the event
			// button of the end's offer sits in the dialog's special part and has a label.
			foreach (var field in new[] { "btnYes", "btnNo", "btnSpecial" })
				Engine.LayoutValue(typeof(Dialog), field, dialog =>
				{
					var button = new GameObject(field).AddComponent<UnityEngine.UI.Button>();
					button.transform.SetParent(dialog.transform, false);
					if (field == "btnSpecial")
					{
						button.transform.SetParent(System.Array.Find(dialog.GetComponentsInChildren<Transform>(true), t => t.name == "specialParent"), false);
						new GameObject("txtSpecial").AddComponent<UnityEngine.UI.Text>().transform.SetParent(button.transform, false);
					}
					button.onClick.AddPersistentListener(dialog, "Dismiss");
					return button;
				});
		}

		/// <summary>The field gets a child object, carrying T, that starts inactive.</summary>
		static void Hidden<TOwner, T>(string field)
		{
			Engine.LayoutValue(typeof(TOwner), field, owner =>
			{
				var child = new GameObject(field);
				child.transform.SetParent(owner.transform, false);
				child.SetActive(false);
				if (typeof(T) == typeof(GameObject)) return child;
				return typeof(Transform).IsAssignableFrom(typeof(T)) ? (object)child.transform : child.AddComponent(typeof(T));
			});
		}
	}
}

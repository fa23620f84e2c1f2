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

			// The casts (CastAvatar, CastStillList): one toggle group per CastAvatar.AvatarType, where
			// an accessory can be switched off (a worn dress cannot be tapped); the still viewer's
			// cover flow and the frame laid on each cover.
			Engine.LayoutValue(typeof(CastAvatar), "_toggleGroups", owner =>
			{
				var groups = new System.Collections.Generic.List<UnityEngine.UI.ToggleGroup>();
				for (int i = 0; i < 4; i++)
				{
					var group = new GameObject("_toggleGroups" + i).AddComponent<UnityEngine.UI.ToggleGroup>();
					group.transform.SetParent(owner.transform, false);
					group.allowSwitchOff = true;
					groups.Add(group);
				}
				return groups;
			});
			Engine.RegisterPrefab("CastStillList_EF", () => new GameObject("CastStillList_EF", typeof(NAsoft_EasyFlow.EasyFlow_UGUI)));
			Engine.RegisterPrefab("CastStillListFrame_EF", () => new GameObject("CastStillListFrame_EF", typeof(UnityEngine.UI.Image)));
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

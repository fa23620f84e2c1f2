/*
 * The host's prefab layout table: the list sizes, prefab references and starting states that a
 * saved layout would give the game's components (DESIGN.md, "the deserialization stand-in").
 */
using System.Collections.Generic;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.UI;
using UnityEngine;
using UnityEngine.UI;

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

			// Home banners and the cast chart: the carousel (HomeBannerList) is saved inactive, as its
			// Show before SetParent implies, and has no close button; a banner row is one banner wide.
			// CastGraphList's four tabs (ListType order) share one group, the graph tab on.
			Engine.RegisterPrefab("HomeBannerList", () =>
			{
				var list = new GameObject("HomeBannerList", typeof(HomeBannerList));
				list.SetActive(false);
				return list;
			});
			Engine.LayoutValue(typeof(HomeBannerList), "_btnClose", list => null);
			Engine.RegisterPrefab("HomeBannerListRow", () =>
			{
				var row = new GameObject("HomeBannerListRow", typeof(HomeBannerListRow), typeof(LayoutElement));
				row.GetComponent<LayoutElement>().preferredWidth = 640;
				return row;
			});
			Engine.LayoutCount(typeof(CastGraphList), "_typeParents", 4);
			Engine.LayoutValue(typeof(CastGraphList), "_typeToggles", list => Tabs(list, "_typeToggles", 4));
		}

		/// <summary>Toggles named field0, field1… in one group under the owner, the first on.</summary>
		static List<Toggle> Tabs(Component owner, string field, int count)
		{
			var group = new GameObject(field, typeof(ToggleGroup));
			group.transform.SetParent(owner.transform, false);
			var toggles = new List<Toggle>();
			for (var i = 0; i < count; i++)
			{
				var toggle = new GameObject(field + i).AddComponent<Toggle>();
				toggle.transform.SetParent(group.transform, false);
				toggle.isOn = i == 0;
				toggle.group = group.GetComponent<ToggleGroup>();
				toggles.Add(toggle);
			}
			return toggles;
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

/*
 * The host's prefab layout table: the list sizes, prefab references and starting states that a
 * saved layout would give the game's components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.Slot;
using JALRERA.UI;
using JALRERA.UI.uGUI;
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
			Hidden<Dialog, InputField>("inputField");
			Hidden<Dialog, GameObject>("specialParent");

			Engine.LayoutCount(typeof(ActionSheetButton), "_buttonSprites", 2);

			// ItemBoxList, ItemList, ItemShopDetail, ItemDetail, ShopList, ShopDetail, StaffList,
			// StaffSort, WorkingsList, WorkList, WorkDetail and their rows: tab toggles, parts that sit
			// inside a frame or button, frames that start hidden, the icon and frame lists.
			Action<Type, string, string[]> under = (owner, frame, fields) =>
			{
				foreach (var field in fields)
					Engine.LayoutValue(owner, field, component =>
					{
						var flags = BindingFlags.Instance | BindingFlags.NonPublic;
						var type = owner.GetField(field, flags).FieldType;
						var child = new GameObject(field, type);
						var parent = owner.GetField(frame, flags).GetValue(component);
						child.transform.SetParent(parent is Component ? ((Component)parent).transform : ((GameObject)parent).transform, false);
						return child.GetComponent(type);
					});
			};
			Func<string, Type[], Func<Component, object>> child = (name, types) => owner =>
			{
				var go = new GameObject(name, types);
				go.transform.SetParent(owner.transform, false);
				return go.GetComponent(types[0]);
			};
			Engine.LayoutValue(typeof(ItemBoxList), "_typeToggles", owner => Tabs(owner, "_typeToggles", 3));
			Engine.LayoutValue(typeof(ShopList), "_toggleBanners", owner => Tabs(owner, "_toggleBanners", 2, false));
			Engine.LayoutValue(typeof(StaffSort), "_toggleOrders", owner => Tabs(owner, "_toggleOrders", 2));
			Engine.LayoutValue(typeof(StaffSort), "_toggleOptions", owner => Tabs(owner, "_toggleOptions", 4));
			under(typeof(ItemBoxList), "_emptyFrame", new[] { "_txtEmptyTitle" });
			Engine.LayoutValue(typeof(ItemListRow), "_txtPrice", row => child("_txtPrice", new[] { typeof(Text) })(Frame(row, "_framePrice")));
			Hidden<ItemListRow, GameObject>("_frameSoldOut");
			Hidden<ItemListRow, RewardContents>("_rewardContents");
			under(typeof(ItemShopDetail), "_frameBuy", new[] { "_txtBuyTitle", "_imgBuyIcon", "_txtBuyValue" });
			under(typeof(ItemShopDetail), "_frameHold", new[] { "_txtHoldTitle", "_imgHoldIcon", "_txtHoldValue" });
			under(typeof(ItemShopDetail), "_frameCredit", new[] { "_txtCreditValue" });
			Engine.LayoutValue(typeof(ItemShopDetail), "_btnClose", child("_btnClose", new[] { typeof(Button), typeof(Text) }));
			Hidden<ItemDetail, Animator>("_timeSmooth");
			Hidden<ItemDetail, GameObject>("_frameCastChange");
			under(typeof(ItemDetail), "_frameCastChange", new[] { "_txtPrevCast", "_txtNextCast" });
			Engine.LayoutCount(typeof(ShopListRow), "_imgIcons", 2);
			under(typeof(ShopListRow), "_avatarMoneyFrame", new[] { "_txtAvatarMoneyValue" });
			Engine.LayoutCount(typeof(ShopDetail), "_imgPriceIcon", 2);
			under(typeof(ShopDetail), "_avatarMoneyFrame", new[] { "_txtAvatarMoneyValue" });
			under(typeof(ShopDetail), "_frameAvatarButtons", new[] { "_btnAvatarCredit", "_btnAvatarMoney", "_btnAvatarNo" });
			under(typeof(ShopDetail), "_frameNormalButtons", new[] { "_btnYes" });
			Hidden<StaffList, Animator>("_getEffect");
			Engine.LayoutCount(typeof(StaffSort), "_toggleImages", 2);
			Engine.LayoutValue(typeof(StaffSort), "_toggleHidden", child("_toggleHidden", new[] { typeof(Toggle), typeof(Image) }));
			Engine.LayoutCount(typeof(WorkingsListRow), "_worksFrame", 2);
			under(typeof(WorkingsListRow), "_frameNormal", new[] { "_txtWorkName", "_txtTypeValue", "_txtTimeValue", "_txtMoneyValue" });
			Engine.LayoutCount(typeof(WorkListRow), "_worksFrame", 2);
			under(typeof(WorkListRow), "_frameMoney", new[] { "_txtMoneyValue" });
			under(typeof(WorkListRow), "_frameDia", new[] { "_txtDiaValue" });
			under(typeof(WorkDetail), "_btnRelease", new[] { "_txtReleaseValue" });
			under(typeof(WorkDetail), "_btnExtension", new[] { "_txtExtensionValue" });

			// The club talk: each order row is its own toggle (the list finds the row from the toggle
			// that is on); the present list's tabs are in ShopList.ShopType order.
			Engine.LayoutValue(typeof(CabaretOrderListRow), "_toggleContents", row => row.gameObject.AddComponent<Toggle>());
			Engine.LayoutValue(typeof(CabaretPresentList), "_toggleTabs", list => Tabs(list, "_toggleTabs", 2));
			// A dialog's buttons close it (their saved calls) before the calls the code adds; the event
			// button of the end's offer sits in the dialog's special part and has a label.
			foreach (var field in new[] { "btnYes", "btnNo", "btnSpecial" })
				Engine.LayoutValue(typeof(Dialog), field, dialog =>
				{
					var button = new GameObject(field).AddComponent<Button>();
					button.transform.SetParent(dialog.transform, false);
					if (field == "btnSpecial")
					{
						button.transform.SetParent(Array.Find(dialog.GetComponentsInChildren<Transform>(true), t => t.name == "specialParent"), false);
						new GameObject("txtSpecial").AddComponent<Text>().transform.SetParent(button.transform, false);
					}
					button.onClick.AddPersistentListener(dialog, "Dismiss");
					return button;
				});

			// Home banners and the cast chart: the carousel (HomeBannerList) is saved inactive, as its
			// Show before SetParent implies, and has no close button; a banner row is one banner wide.
			// CastGraphList's four tabs are in ListType order.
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

			// The casts (CastAvatar, CastStillList): one toggle group per CastAvatar.AvatarType, where
			// an accessory can be switched off (a worn dress cannot be tapped); the still viewer's
			// cover flow and the frame laid on each cover.
			Engine.LayoutValue(typeof(CastAvatar), "_toggleGroups", owner =>
			{
				var groups = new List<ToggleGroup>();
				for (int i = 0; i < 4; i++)
				{
					var group = new GameObject("_toggleGroups" + i).AddComponent<ToggleGroup>();
					group.transform.SetParent(owner.transform, false);
					group.allowSwitchOff = true;
					groups.Add(group);
				}
				return groups;
			});
			Engine.RegisterPrefab("CastStillList_EF", () => new GameObject("CastStillList_EF", typeof(NAsoft_EasyFlow.EasyFlow_UGUI)));
			Engine.RegisterPrefab("CastStillListFrame_EF", () => new GameObject("CastStillListFrame_EF", typeof(Image)));

			// Home's debug menu, BackupSystemPanel, CustomerRanking, CreditList and its rows:
			// the debug controls sit in the menu panel, which starts hidden; the code field sits in a
			// frame that the password setting hides; the ranking tabs, in CustomerRankingType order;
			// the credit texts carry the outline that a special row turns pink.
			Hidden<DebugButton, GameObject>("_panelMenu");
			under(typeof(DebugButton), "_panelMenu", new[] { "_inputCredit", "_inputMoney", "_inputGacha", "_inputTicket",
				"_btnFullRecoverTicket", "_btnLINELogin", "_btnLINEWebLogin", "_btnOpenStg", "_btnDebugClose" });
			Engine.LayoutValue(typeof(BackupSystemPanel), "_inputCode", panel => child("_inputCode", new[] { typeof(InputField) })(Frame(panel, "_codeFrame")));
			Hidden<BackupSystemPanel, GameObject>("_notesFrame");
			Engine.LayoutValue(typeof(CustomerRanking), "_ranikingToggles", ranking => Tabs(ranking, "_ranikingToggles", 3));
			foreach (var field in new[] { "_txtTitle", "_txtDescription", "_txtPrice" })
				Engine.LayoutValue(typeof(CreditListRow), field, child(field, new[] { typeof(Text), typeof(uGUIRichOutline) }));
			Hidden<CreditListRow, RawImage>("_imgRibbon");
			Hidden<CreditList, TweenAnimeObject>("_panelCreditInfo");

			// The casino, the slot and the gacha: the casino's grade tabs (Slot.Grade order),
			// their labels and the rate buttons (Slot.Rate order) sit in the grade and rate panel; the
			// slot's three reels and its finish panel, which starts hidden; the gacha's information panel
			// and its draw panel, which hides the Spine screen.
			Func<Component, Transform> rateContents = casino => ((Component)typeof(CasinoScene)
				.GetField("_rateContents", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(casino)).transform;
			Engine.LayoutValue(typeof(CasinoScene), "_toggleGrade", casino => Tabs(rateContents(casino), "_toggleGrade", 2));
			Engine.LayoutValue(typeof(CasinoScene), "_textGradeNumber", casino => Enumerable.Range(0, 2)
				.Select(i => (Text)child("_textGradeNumber" + i, new[] { typeof(Text) })(rateContents(casino))).ToList());
			Engine.LayoutValue(typeof(CasinoScene), "_rateButtons", casino => Enumerable.Range(0, 3)
				.Select(i => (Button)child("_rateButtons" + i, new[] { typeof(Button), typeof(Image) })(rateContents(casino))).ToList());
			Engine.LayoutCount(typeof(SlotMachine), "_txtReels", 3);
			Hidden<SlotMachine, SlotFinishPanel>("_finishPanel");
			Hidden<GachaScene, TweenAnimeObject>("_infoContents");
			Hidden<GachaScene, GameObject>("_gachaPanel");
			under(typeof(GachaScene), "_gachaPanel", new[] { "_spineGachaScreen" });
		}

		/// <summary>A new empty child of the owner: the frame a part sits in.</summary>
		static Transform Frame(Component owner, string name)
		{
			var frame = new GameObject(name).transform;
			frame.SetParent(owner.transform, false);
			return frame;
		}

		/// <summary>Tab toggles named field0, field1… in one group under the owner, the first on (or none, where the screen turns on the tab of the type it is given).</summary>
		static List<Toggle> Tabs(Component owner, string field, int count, bool firstOn = true)
		{
			var group = new GameObject(field, typeof(ToggleGroup));
			group.transform.SetParent(owner.transform, false);
			var toggles = new List<Toggle>();
			for (var i = 0; i < count; i++)
			{
				var toggle = new GameObject(field + i).AddComponent<Toggle>();
				toggle.transform.SetParent(group.transform, false);
				toggle.isOn = firstOn && i == 0;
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
				return typeof(Transform).IsAssignableFrom(typeof(T)) ? child.transform : child.AddComponent(typeof(T));
			});
		}
	}
}

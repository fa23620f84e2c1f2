/*
 * The cast screens from the Home menu: the list and detail with the nomination change, the
 * dress-up, the album with its stories, stills and the game server's event stills, and the
 * premium story bought with gems.
 */
using System.Linq;
using JALRERA.Hostesses;
using JALRERA.Hostesses.Talk;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using NAsoft_EasyFlow;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace JALRERA.Tests
{
	public class CastTests : ServerTest
	{
		public CastTests()
		{
			// A new start of the program: no album has fetched event stills yet.
			DataManager.EventStillDataProperty.Value = null;
		}

		/// <summary>Home's cast button, the row of the list (1 = the last, Mio; 2 = Rina; 3 = Yui), then the detail's button.</summary>
		static void OpenCast(int row, string button = null)
		{
			// Tap with an index picks that _btnContents among the three rows. With a button given,
			// the detail must show before its button can be tapped.
			Tap("_btnCast");
			Until(() => Object.FindObjectsOfType<CastListRow>().Length == 3, "the cast list did not fill");
			Tap("_btnContents", row);
			if (button == null) return;
			Shown<CastDetail>();
			Tap(button);
		}

		static T Shown<T>() where T : Component
		{
			T shown = null;
			// The component is assigned inside the condition, and two more frames run so that its
			// content is filled before the test reads it.
			Until(() => (shown = Object.FindObjectOfType<T>()) != null, "not shown: " + typeof(T).Name);
			Engine.RunFrames(2);
			return shown;
		}

		[Fact]
		public void NominatingAnotherCastKeepsHerCurrentOnTheNextStart()
		{
			Boot();
			// One BoysMediator item is held: the change of nomination uses it, leaving 0 after the
			// next boot.
			DataManager.SaveData.HoldItems[Items.GetRow(ItemID.BoysMediator).ID] = 1;
			OpenCast(2);
			var pearls = Object.FindObjectsOfType<CastListRow>().Select(row => Field<RawImage>(row, "_imgSelectPerl").color);
			// The nominated cast's pearl is light yellow, another released cast's is white and the
			// locked cast's is gray. After the change the first two swap.
			Assert.Equal(new[] { Colors.lightYellow, Color.white, Color.gray }, pearls);
			Shown<CastDetail>();
			UntilShown("_txtValue \"July 7\"");
			Tap("_btnChange");
			Shown<ItemDetail>();
			Tap("_btnYes");
			UntilShown("本当に指名変更しますか？");
			Tap("btnYes");
			UntilShown("Rina に指名変更しました");
			Until(() => Object.FindObjectsOfType<CastListRow>().Select(row => Field<RawImage>(row, "_imgSelectPerl").color)
				.SequenceEqual(new[] { Color.white, Colors.lightYellow, Color.gray }), "the list did not mark Rina");

			// The new nomination and the used item both hold over a fresh Boot.
			Boot();
			Assert.Equal("Rina", Casts.CurrentRow().Name);
			Assert.Equal(0, Items.GetRow(ItemID.BoysMediator).Count());
		}

		[Fact]
		public void ALockedCastOnlyTellsSheIsComing()
		{
			Boot();
			// Row 1 is the locked cast: only the notice appears, and no detail opens.
			OpenCast(1);
			UntilShown("今後のアップデートで新しく追加予定のキャバ嬢です");
			Assert.Null(Object.FindObjectOfType<CastDetail>());
		}

		[Fact]
		public void WearingAnOwnedDressIsSavedToTheCastsData()
		{
			Boot();
			// Adding ID_102 to ReleasedAvatars makes the dress owned, so the avatar screen lists
			// two rows and toggle 1 selects it.
			Casts.GetData("ID_1").ReleasedAvatars.Add("ID_102");
			OpenCast(3, "_btnAvater");
			Shown<CastAvatar>();
			Tap("_btnShop");
			var shop = Shown<ShopList>();
			Assert.Equal(ShopList.ShopType.Avater, shop.ShopListType.Value);
			Tap("_btnClose");
			// Unity's == gives true once the shop object is destroyed, so this waits for the
			// close.
			Until(() => shop == null && Object.FindObjectsOfType<CastAvatarRow>().Length == 2, "the shop did not close");
			Tap("_toggleContents", 1);
			Tap("_btnChange");
			UntilShown("アバターを変更しました！");

			Boot();
			Assert.Equal("ID_102", Casts.GetData("ID_1").AvatarData["Dress"]);
		}

		[Fact]
		public void AWornDressStaysOnWhileAnAccessoryComesOffAsAnEmptyID()
		{
			Boot();
			var data = Casts.GetData("ID_1");
			data.ReleasedAvatars.Add("ID_103");
			// The dress and the necklace are both worn at the start, so two toggles are on.
			data.AvatarData["Necklace"] = "ID_103";
			OpenCast(3, "_btnAvater");
			var avatar = Shown<CastAvatar>();
			Until(() => avatar.GetComponentsInChildren<Toggle>().Count(toggle => toggle.isOn) == 2, "the worn avatars were not on");
			var toggles = avatar.GetComponentsInChildren<Toggle>();
			// Tapping the worn dress leaves it on, while tapping the necklace takes it off. The
			// change then stores the necklace as an empty ID.
			Tap("_toggleContents", 2);
			Tap("_toggleContents", 1);
			Assert.Equal(new[] { true, false }, toggles.Select(toggle => toggle.isOn));
			Tap("_btnChange");
			UntilShown("アバターを変更しました！");
			Assert.Equal("", data.AvatarData["Necklace"]);
		}

		[Fact]
		public void TheAlbumShowsReleasedAndLockedChaptersAndStillsAndTheServersEventStills()
		{
			Boot();
			var data = Casts.GetData("ID_1");
			// With these values the gauge reads story 3 - 1, its point and love values start with
			// 50, and only the first two of the five chapters are enabled.
			data.ScenarioLevel = 21;
			data.Point = 1500;
			data.Love = 15;
			OpenCast(3, "_btnAlbum");
			var album = Shown<CastAlbum>();
			// The first seven still rows are the cast's own. The two event stills come after them
			// and are known by their texture names from the server.
			Until(() => album.GetComponentsInChildren<CastStillRow>().Skip(7).Count(row =>
				(Field<RawImage>(row, "_imgStill").texture?.name ?? "").Contains("/images/stills/ID_1_event")) == 2, "the event stills did not come");
			var gauge = album.GetComponentInChildren<HeartGauge>();
			Assert.Equal("3 - 1", Text(gauge, "_txtStoryValue"));
			Assert.All(new[] { Text(gauge, "_txtPointValue"), Text(gauge, "_txtLoveValue") }, value => Assert.StartsWith("50", value));
			var chapters = album.GetComponentsInChildren<CastStoryRow>().Select(row => Field<Button>(row, "_btnContents").enabled);
			Assert.Equal(new[] { true, true, false, false, false }, chapters);

			// Button 3 is a locked chapter, and tapping it only tells how to get it.
			Tap("_btnContents", 3);
			UntilShown("5章のプレミアムストーリーの\\n購入で獲得！");
			// Still rows 8 and 1 each open a viewer with two covers that starts at index 1, and
			// each viewer must close before the next tap.
			foreach (var still in new[] { 8, 1 })
			{
				Tap("_btnContents", still);
				var flow = Shown<EasyFlow_UGUI>();
				Assert.Equal(new[] { 2, 1 }, new[] { flow.coverList.Count, flow.saveData.beginFlowIndex });
				Tap("_btnClose");
				Until(() => flow == null, "the still viewer did not close");
			}

			Tap("_btnContents", 13);
			Assert.Equal("2章を再生します", Text(Shown<CastStoryDetail>(), "_txtTitle"));
		}

		[Fact]
		public void AReleasedChapterReplaysInTheTalkSceneAndReturnsToTheAlbum()
		{
			Boot();
			Casts.GetData("ID_1").ScenarioLevel = 21;
			OpenCast(3, "_btnAlbum");
			var album = Shown<CastAlbum>();
			Until(() => album.GetComponentsInChildren<CastStoryRow>().Length == 5, "the chapters did not show");
			// The path narrows the taps to the chapter list, so index 4 is the released chapter 2.
			Tap("_rectStoryParent/_btnContents", 4);
			Assert.Equal("2章を再生します", Text(Shown<CastStoryDetail>(), "_txtTitle"));
			Tap("_btnLastPlay");
			Until(() => SceneManager.GetSceneByName(SceneName.CabaretClubTalk).isLoaded, "the talk did not load");
			Assert.False(UIManager.DefaultCanvas.enabled);
			// TalkTests.UntilHome plays the talk back to Home, and its printed lines show that the
			// last part of chapter 2 played without the greeting.
			var printed = Printed(TalkTests.UntilHome);

			Assert.Contains("[Utage] scenario ID_1_Chapter2_Last", printed);
			Assert.DoesNotContain("Greeting", printed);
			Assert.False(CabaretClubTalkScene.IsReflectionMode);
			Assert.True(UIManager.DefaultCanvas.enabled);
			// Unity's null check shows the album was not destroyed while the talk played.
			Assert.NotNull(album);
		}

		[Fact]
		public void ClosingTheAlbumDropsItsEventStillsForTheNextCast()
		{
			Boot();
			OpenCast(3, "_btnAlbum");
			var album = Shown<CastAlbum>();
			// Nine rows are the seven stills plus the two event stills fetched for this cast.
			Until(() => album.GetComponentsInChildren<CastStillRow>().Length == 9, "the event stills did not come");
			Tap("_btnClose");
			Until(() => album == null, "the album did not close");
			Tap("_btnClose");
			Until(() => Object.FindObjectOfType<CastDetail>() == null, "the detail did not close");

			// The second cast's album shows only its seven stills, and the event stills title is
			// hidden: the first cast's event stills are not kept.
			Tap("_btnContents", 2);
			Shown<CastDetail>();
			Tap("_btnAlbum");
			album = Shown<CastAlbum>();
			Until(() => DataManager.EventStillDataProperty.Value != null, "the event stills did not come");
			Engine.RunFrames(2);
			Assert.Equal(7, album.GetComponentsInChildren<CastStillRow>().Length);
			Assert.False(Field<GameObject>(album, "_titleEventStill").activeSelf);
		}

		[Fact]
		public void APremiumPurchaseWithEnoughGemsReleasesTheChapterAndItsStill()
		{
			Boot();
			// 14 gems in all: the purchase takes the 4 paid gems first and then 6 free gems,
			// leaving 4.
			DataManager.SaveData.Dia = 4;
			DataManager.SaveData.FreeDia = 10;
			OpenCast(3, "_btnAlbum");
			Shown<CastAlbum>();
			Tap("_btnPremium");
			Assert.StartsWith("4章のストーリーを", Text(Shown<CastPremiumDetail>(), "_txtChapter"));
			var printed = Printed(() =>
			{
				Tap("_btnPremiumPurchase");
				UntilShown("キャバクラに行ってプレミアムストーリーを堪能しよう！");
			});
			Assert.Contains("PurchasePremiumStory: [characterName: Yui], [premiumChapter: 4]", printed);
			Assert.Contains("toll=-4&free=-6", printed);

			Boot();
			Assert.Equal(new[] { 4 }, Casts.GetData("ID_1").ReleasePremium);
			Assert.Equal(4, DataManager.SaveData.Dia + DataManager.SaveData.FreeDia);
			// The purchase also releases the chapter's still, ID_1_P4.
			Assert.True(CastStills.Rows("ID_1").Single(row => row.ID == "ID_1_P4").IsReleased());
		}

		[Fact]
		public void APremiumPurchaseWithTooFewGemsOffersTheCreditList()
		{
			Boot();
			// Nine free gems are one short of the 10 the purchase above took, so nothing is taken
			// or released.
			DataManager.SaveData.FreeDia = 9;
			OpenCast(3, "_btnAlbum");
			Shown<CastAlbum>();
			Tap("_btnPremium");
			Shown<CastPremiumDetail>();
			Tap("_btnPremiumPurchase");
			UntilShown("キュレジットが不足しています");
			Tap("btnYes");
			Shown<CreditList>();
			Assert.Equal(9, DataManager.SaveData.FreeDia);
			Assert.Empty(Casts.GetData("ID_1").ReleasePremium);
		}
	}
}

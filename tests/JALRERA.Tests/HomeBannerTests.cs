/*
 * The Home banners (HomeBannerList, HomeBannerListRow) and the cast chart (CastGraphScene,
 * CastGraphList) from the Home scene, against the game server stand-in and its seed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace JALRERA.Tests
{
	public class HomeBannerTests : ServerTest
	{
		/// <summary>The carousel under the parent once the banners' images have loaded.</summary>
		static HomeBannerList Carousel(string parent, int banners)
		{
			HomeBannerList list = null;
			// The list is found by its parent's name. All rows, inactive ones too, must have a
			// loaded texture, and their count must equal banners.
			Until(() => (list = UnityEngine.Object.FindObjectsOfType<HomeBannerList>().FirstOrDefault(l => l.transform.parent.name == parent)) != null
				&& list.GetComponentsInChildren<HomeBannerListRow>(true).Count(row => Field<RawImage>(row, "_imgBanner").texture != null) == banners,
				"no carousel of " + banners + " under " + parent);
			return list;
		}

		static HomeBannerListRow Row(HomeBannerList list, string url)
		{
			// Single throws unless exactly one row has that url.
			return list.GetComponentsInChildren<HomeBannerListRow>(true).Single(row => row.BannerData.Value.url == url);
		}

		static bool IsLast(HomeBannerList list)
		{
			// The carousel turns by the clock, so each poll sleeps 40 ms to let time pass. The
			// next button is hidden on the last banner.
			Thread.Sleep(40);
			return !Field<Button>(list, "_btnNext").gameObject.activeSelf;
		}

		[Fact]
		public void HomeShowsTheServersBannersInACarouselThatTurnsEveryFourSecondsAndOpensEachBanner()
		{
			Boot();
			// Two banners load under the home parent and one under the event parent. The home
			// carousel starts on its first banner, turns to the last after four seconds and then
			// wraps.
			var home = Carousel("_rectBannerParent", 2);
			Carousel("_rectEventBannerParent", 1);
			Assert.False(IsLast(home));
			// The turn goes by the clock: frames run here with a short sleep each.
			Until(() => IsLast(home), "the carousel did not turn to the next banner");
			Until(() => !IsLast(home), "the carousel did not wrap to the first banner");

			Tap("_rectBannerParent/_btnNext");
			Assert.True(IsLast(home));
			// The second banner opens its URL, and the first opens a page counted "1 / 3".
			Assert.Contains("[OpenURL] https://www.example.com/news.html", Printed(() => Tap("_rectBannerParent/_btnContents")));
			Tap("_rectBannerParent/_btnPrev");
			Tap("_rectBannerParent/_btnContents");
			UntilShown("_txtPage \"1 / 3\"");
		}

		[Fact]
		public void NoEnabledBannerShowsNoCarouselAndNoError()
		{
			var state = Path.Combine(DataFolder, "gameserver.json");
			// A state file of its own, holding one banner whose image path is empty, and a server
			// started on it. The environment variable points the game at that server.
			File.WriteAllText(state, "{ \"banners\": [ { \"id\": 1, \"image_path\": \"\", \"url\": \"tutorial\" } ] }");
			var port = FreePort();
			var log = new StringWriter();
			var console = Console.Out;
			using (GameServer.Server.Start(port, state))
			{
				Environment.SetEnvironmentVariable("JALRERA_API_URL", "http://127.0.0.1:" + port);
				Console.SetOut(log);
				try
				{
					Boot();
					// Splitting on the message gives three pieces, so it was logged twice.
					Until(() => log.ToString().Split("Not enough banners").Length == 3, "the banners were not refused");
				}
				finally
				{
					Console.SetOut(console);
				}
			}
			Engine.RunFrames(30);
			Assert.DoesNotContain("HomeBannerList", Engine.Show());
			Assert.DoesNotContain("Dialog", Engine.Show());
		}

		[Fact]
		public void PremiumBannerShowsOnEpisodeTenOfAnUnreleasedChapterAndOpensThePremiumDetail()
		{
			Boot();
			// At scenario level 39 the premium row exists but is hidden. At 40 it is shown, and
			// two next taps bring it up as the third banner.
			Casts.CurrentData().ScenarioLevel = 39;
			Save();
			Boot();
			Assert.False(Row(Carousel("_rectBannerParent", 3), "premium").gameObject.activeSelf);

			Casts.CurrentData().ScenarioLevel = 40;
			Save();
			Boot();
			var home = Carousel("_rectBannerParent", 3);
			var premium = Row(home, "premium");
			Assert.True(premium.gameObject.activeSelf);
			Tap("_rectBannerParent/_btnNext");
			Tap("_rectBannerParent/_btnNext");
			Tap("_rectBannerParent/_btnContents");
			UntilShown("4章のストーリーを");
			var detail = UnityEngine.Object.FindObjectOfType<CastPremiumDetail>();
			// The detail holds the very same CastData object as the current cast.
			Assert.Same(Casts.CurrentData(), detail.CastData.Value);

			// Once the chapter is released, closing the detail hides the banner.
			Casts.CurrentData().PremiumRelease(4);
			Tap("_btnClose");
			Until(() => !premium.gameObject.activeSelf, "the premium banner stayed");
		}

		[Fact]
		public void SalesEventBannerOpensTheChartOfItsEvent()
		{
			Boot();
			Carousel("_rectEventBannerParent", 1);
			// Reset to 0 so that the value 2 can only come from the banner's tap.
			CastGraphList.eventID = 0;
			Tap("_rectEventBannerParent/_btnContents");
			UntilShown("_txtTitle \"キャスト売上イベント\"");
			Assert.Equal(2, CastGraphList.eventID);
			Tap("_btnClose");
			Until(() => UnityEngine.Object.FindObjectOfType<CastGraphList>() == null, "the chart did not close");
			Assert.Equal(SceneName.Home, SceneName.ActiveNow);
		}

		[Fact]
		public void HomeMenuOpensTheCastChartWithItsFourTabsAndClosesBackToHome()
		{
			Boot();
			var sent = false;
			// A sale of 1,000 for ID_2 is sent and waited for, so that the contribution tab lists
			// Rina with 1,000.
			ApiManager.SendRankingDataAsObservable("ID_2", 1000).Subscribe(_ => { }, () => sent = true);
			Until(() => sent, "the sale was not sent");

			Tap("_btnCastGraph");
			UntilShown("_txtDiscription \"2024/06/01 00:00 ～ 2099/12/31 23:59\"");
			Assert.Equal(SceneName.CastGraph, SceneName.ActiveNow);
			var list = UnityEngine.Object.FindObjectOfType<CastGraphList>();
			Func<string, string[]> texts = field => list.GetComponentsInChildren<Text>().Where(text => text.name == field).Select(text => text.text).ToArray();
			// The disabled cast's sales are left out.
			Until(() => texts("_txtNumber").SequenceEqual(new[] { "1位", "2位" }), "the graph tab");
			Tap("_typeToggles1");
			Until(() => texts("_txtName").SequenceEqual(new[] { "Yui", "Rina" }) && texts("_txtRank").SequenceEqual(new[] { "1", "2" }), "the ranking tab");
			Tap("_typeToggles2");
			Until(() => texts("_txtName").SequenceEqual(new[] { "Rina" }) && texts("_txtValue").SequenceEqual(new[] { "1,000マニー" }), "the contribution tab");
			Tap("_typeToggles3");
			UntilShown("報酬は2100/01/07にプレゼントボックスに送られます");
			// The fourth tier covers ranks 4 to 6 in one row.
			Assert.Equal(new[] { "1位", "2位", "3位", "4位〜\n6位" }, texts("_txtRank"));
			// The first tier's rewards: the gem icon, the item's own (its ID from the server), a still.
			Func<string[]> icons = () => list.GetComponentsInChildren<CastGraphRewardRow>().Take(3).Select(row => Field<RawImage>(row, "_imgIcon").texture?.name).ToArray();
			Until(() => icons().SequenceEqual(new[] { "ID_6", "ID_1", "Empty" }), "the reward icons");

			Tap("_btnClose");
			// Closing unloads the chart's scene and leaves Home active with no chart object left.
			Until(() => !SceneManager.GetSceneByName(SceneName.CastGraph).isLoaded, "the chart's scene stayed");
			Assert.Equal(SceneName.Home, SceneName.ActiveNow);
			Assert.Null(UnityEngine.Object.FindObjectOfType<CastGraphList>());
		}
	}
}

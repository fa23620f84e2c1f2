/*
 * The cabaret club talk through the example's scene: from Home's club button through the order and
 * present menus, the level up, the end and its ticket offer, back to Home; the chapter replay; the
 * Live2D character that the talk's scenarios show.
 */
using System;
using JALRERA.Hostesses;
using JALRERA.Hostesses.Talk;
using JALRERA.Manager;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utage;
using Xunit;
using Object = UnityEngine.Object;

namespace JALRERA.Tests
{
	/// <summary>
	/// Each test starts a talk with StartTalk, drives its menus by taps, and waits with UntilHome
	/// for the return before checking the save.
	/// </summary>
	public class TalkTests : ServerTest
	{
		/// <summary>
		/// Read afresh on each use, so after a boot it names the newly loaded cast data.
		/// </summary>
		CastData Cast { get { return Casts.CurrentData(); } }

		/// <summary>
		/// Boots at Home (twice: the second start has had today's login bonus, which refills the
		/// tickets) with the current cast at that level, taps the club button and runs until the order
		/// menu shows.
		/// </summary>
		void StartTalk(int level = 1, int tickets = 3, int money = 0)
		{
			Boot();
			Boot();
			// Set after both boots so the login bonus's refill does not overwrite the tickets.
			Cast.ScenarioLevel = level;
			DataManager.SaveData.CabaretClubTicket = tickets;
			DataManager.SaveData.Money = money;
			Tap("_btnCabaretClub");
			Until(() => Object.FindObjectOfType<CabaretOrderList>() != null, "the order menu did not show");
		}

		internal static void UntilHome()
		{
			// Home must be loaded, the talk scene gone and input enabled, so that taps after this
			// reach Home.
			Until(() => !SceneManager.GetSceneByName(SceneName.CabaretClubTalk).isLoaded && Object.FindObjectOfType<HomeScene>() != null
				&& UIManager.EventSystemEnable, "the talk did not return to Home");
		}

		/// <summary>Closes the order and present menus without choosing, then runs until the end's message has been typed out.</summary>
		static void SkipToTheEnd(string message)
		{
			// The first close dismisses the order menu, which brings up the present menu.
			Tap("_btnClose");
			Until(() => Object.FindObjectOfType<CabaretPresentList>() != null, "the present menu did not show");
			Tap("_btnClose");
			UntilShown(message);
		}

		[Fact]
		public void ATalkPaysAnOrderGivesAPresentLevelsUpAndSaves()
		{
			StartTalk(money: 20000);
			// One bouquet held so the present menu has a row to give.
			DataManager.SaveData.HoldPresents["ID_1"] = 1;
			Tap("CabaretOrderListRow(Clone)");
			Tap("_btnEnter");
			Until(() => Object.FindObjectOfType<CabaretPresentListRow>() != null, "the present menu did not show the present");
			Tap("_btnConctents");
			Tap("_btnEnter");
			UntilHome();

			// Booting again checks what the save kept: money 20,000 - 10,000, tickets 3 - 1, the
			// present used, level 1 to 2 with 2,000 points.
			Boot();
			Assert.Equal(10000, DataManager.SaveData.Money);
			Assert.Equal(2, DataManager.SaveData.CabaretClubTicket);
			Assert.Equal(0, DataManager.SaveData.HoldPresents["ID_1"]);
			Assert.Equal(new[] { 2, 2000, 0 }, new[] { Cast.ScenarioLevel, Cast.Point, Cast.Love });
		}

		[Fact]
		public void AnAvatarGivenAtAChapterEndPlaysTheNextChapterAndLevelsUpWhileTheGaugesAllow()
		{
			// Level 10 ends a chapter; the bought avatar is given from the avatar tab.
			StartTalk(level: 10, money: 10000);
			Cast.PurchasedAvatars.Add("ID_102");
			Tap("CabaretOrderListRow(Clone)");
			Tap("_btnEnter");
			Until(() => Object.FindObjectOfType<CabaretPresentList>() != null, "the present menu did not show");
			Tap("_toggleTabs1");
			Tap("_btnConctents");
			Tap("_btnEnter");
			// The log is captured until Home so the next chapter's scenario line can be found.
			var printed = Printed(UntilHome);

			Assert.Contains("[Utage] scenario ID_1_Chapter2", printed);
			Assert.Contains("ID_102", Cast.ReleasedAvatars);
			// The level goes from 10 to 12, points end at 0 and love at 20.
			Assert.Equal(new[] { 12, 0, 20 }, new[] { Cast.ScenarioLevel, Cast.Point, Cast.Love });
		}

		[Fact]
		public void AnUnpaidOrderShowsTheMenuAgainAndEmptyMenusLetTheTalkEndWithoutAnOffer()
		{
			// Money stays 0, so the order cannot be paid; two tickets leave one after the talk, so
			// no movie is offered at its end.
			StartTalk(level: 10, tickets: 2);
			Tap("CabaretOrderListRow(Clone)");
			Tap("_btnEnter");
			UntilShown("マニーが不足しています");
			// Refusing the shortage dialog shows the order menu again.
			Tap("btnNo");
			Until(() => Object.FindObjectOfType<CabaretOrderList>() != null, "the order menu did not show again");
			Tap("_btnClose");
			UntilShown("プレゼントを持っていません");
			Tap("_btnClose");
			UntilShown("Thank you for coming! See you again.");
			Assert.DoesNotContain("動画広告", Engine.Show());
			UntilHome();

			Assert.Equal(0, DataManager.SaveData.Money);
			Assert.Equal(0, Cast.Point);
		}

		[Fact]
		public void WithNoTicketLeftTheEndOffersAMovieThatGrantsATicketAndAgainAfterARefusal()
		{
			// The talk uses the only ticket, so the end offers a movie for one more.
			StartTalk(level: 10, tickets: 1);
			SkipToTheEnd("No tickets left? Watch a movie for one more!");
			UntilShown("動画広告を再生しますか");
			Tap("btnYes");
			// Sends the ad manager the rejected reward event as the ad network's callback would,
			// making the playback fail.
			Object.FindObjectOfType<AdManager>().SendMessage("onAppLovinEventReceived", "REWARDREJECTED");
			UntilShown("動画広告の再生に失敗しました");
			Tap("btnYes");
			// After the failure the offer is made again.
			UntilShown("No tickets left? Watch a movie for one more!");
			UntilShown("動画広告を再生しますか");
			Tap("btnYes");
			// The second playback grants the ticket, shown as a present.
			Until(() => Object.FindObjectOfType<JALRERA.UI.PresentDetail>() != null, "the ticket was not shown");
			Tap("_btnClose");
			UntilHome();

			Boot();
			// After a new boot the granted ticket is held as an item.
			Assert.Equal(1, Items.GetRow(ItemID.CabaretClubTicket).Count());
		}

		[Fact]
		public void HidingTheOfferForTheDayGoesHome()
		{
			StartTalk(level: 10, tickets: 1);
			SkipToTheEnd("動画広告を再生しますか");
			// Hiding the offer for the day goes home and turns off both the save's and the ad
			// manager's movie flags.
			Tap("btnSpecial");
			UntilHome();

			Assert.False(DataManager.SaveData.CanMovieInterstital());
			Assert.False(AdManager.CanShowInterstialMovieAd);
		}

		[Fact]
		public void TheTalksLive2DCharacterPlaysMotionsByPlayTypeAndHasExpressionsAndHitAreas()
		{
			StartTalk();
			var model = Object.FindObjectOfType<AdvGraphicObjectLive2D>().ModelData;
			Func<Live2DModelData.MotionSetting> current = () => model.CurrentMotionSetting;
			var idle = current();
			// The talk starts on the idle group played as a random group; asking for idle again
			// keeps that same setting.
			Assert.Equal(new object[] { "idle", MotionPlayType.RandomGroup }, new object[] { idle.Motion.GroupName, idle.PlayType });
			Assert.True(model.ChangeRandomMotion("idle"));
			Assert.Same(idle, current());
			// A nonzero breath parameter shows the model is being updated.
			Assert.NotEqual(0f, model.Live2DModel.getParamFloat("PARAM_BREATH"));

			model.ChangeMotion("tap_00", MotionPlayType.Loop);
			var loop = current();
			Engine.RunFrames(20);
			// Loop replaces the setting object within 20 frames while still playing tap_00.
			Assert.NotSame(loop, current());
			Assert.Equal("tap_00", current().Motion.Name);

			var playing = current();
			model.ChangeMotion("tap_00", MotionPlayType.NoReplay);
			// NoReplay on the motion already playing keeps its setting, which has ended 20 frames
			// later.
			Assert.Same(playing, current());
			Engine.RunFrames(20);
			Assert.True(current().IsEnd);

			// PingPong also ends within 20 frames.
			model.ChangeMotion("tap_00", MotionPlayType.PingPong);
			Engine.RunFrames(20);
			Assert.True(current().IsEnd);

			model.ChangeMotion("tap_00", MotionPlayType.IdleOnEnd);
			Engine.RunFrames(20);
			// IdleOnEnd goes back to the idle random group once the motion ends.
			Assert.Equal(new object[] { "idle", MotionPlayType.RandomGroup }, new object[] { current().Motion.GroupName, current().PlayType });

			Assert.True(model.ChangeExpression("smile"));
			// An unknown expression returns false and leaves smile current.
			Assert.False(model.ChangeExpression("angry"));
			Assert.Equal("smile", model.CurrentExpressionName);
			// The head area is hit at (0, 3, 0) but not at the origin with the identity matrix.
			Assert.True(model.HitTest("head", new Vector3(0, 3, 0), Matrix4x4.identity));
			Assert.False(model.HitTest("head", Vector3.zero, Matrix4x4.identity));
			Assert.NotNull(model.Pose);
			Assert.NotNull(model.Physics);
		}
	}
}

/*
 * The casino, the slot and the gacha, each reached from the Home menu of the example against the
 * game server stand-in, and the slot's day rules.
 */
using System.Linq;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.Slot;
using JALRERA.UI;
using JALRERA.Utility;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace JALRERA.Tests
{
	/// <summary>
	/// Each test boots the example fresh. EnterCasino and StartSlot wrap the taps and waits that
	/// the slot tests share, and Data, State and Stored reach the save and the server's copy of it.
	/// </summary>
	public class CasinoSlotGachaTests : ServerTest
	{
		/// <summary>Enters the casino from Home with that money and waits for the beginner's message.</summary>
		void EnterCasino(long money)
		{
			Boot();
			// Money is set after Boot and before the casino opens, so the casino's rate checks see
			// it.
			Data.Money = money;
			Tap("_btnCasino");
			UntilShown("The beginner slot");
		}

		/// <summary>Starts the slot at that rate button and gives its machine once the casino has handed over the setting.</summary>
		static SlotMachine StartSlot(int rate)
		{
			// _rateButtons0 stakes 100 and _rateButtons1 stakes 1,000, as the money traced in the
			// tests below shows.
			Tap("_rateButtons" + rate);
			SlotMachine machine = null;
			// The machine is assigned inside the condition so that the instance found in the last
			// poll is the one returned.
			Until(() => (machine = Object.FindObjectOfType<SlotMachine>()) != null && machine.SettingProperty.Value != null, "the slot did not start");
			return machine;
		}

		[Fact]
		public void CasinoReleasesTheSeniorGradeThenEachRateInOrderAndGoesBackHome()
		{
			Boot();
			Data.Money = 1000000;
			Tap("_btnCasino");
			// With 1,000,000 money, the first entry releases the senior grade and then each rate,
			// one message after another, before the beginner prompt.
			UntilShown("The senior slot is open to you now!");
			UntilShown("You can bet 1,000 now!");
			UntilShown("You can bet 10,000 now!");
			UntilShown("The beginner slot");
			Assert.True(Data.IsSlotEntred);
			Assert.Equal(TutorialSubIndex.Complete, TutorialManager.SubIndex);
			Assert.Equal(new[] { Grade.Senior }, Data.SlotReleasedGrades);
			Assert.Equal(new[] { Rate._1000, Rate._10000 }, Data.SlotReleasedRates);

			// _toggleGrade1 selects the senior grade, whose message shows it has no daily limit.
			Tap("_toggleGrade1");
			UntilShown("The senior slot: no daily limit");
			Tap("_btnBack");
			Until(() => !UIManager.IsLoadedScene(SceneName.Casino) && UIManager.IsLoadedScene(SceneName.Home), "the casino did not go back to Home");
		}

		[Fact]
		public void StartIsRefusedForTooLittleMoneyAndForABeginnersDayUsedUp()
		{
			EnterCasino(50);
			// With 50 money the 1,000 button is drawn off. The 100 button can still be tapped, and
			// its tap is refused with the money message.
			Assert.Contains("_rateButtons1 [button off]", Engine.Show());
			Tap("_rateButtons0");
			UntilShown("You do not have enough money for that rate.");

			Data.Money = 1000;
			// Setting today's count to the full day's count uses up the beginner's day. The wait
			// for the prompt lets the screen settle before the next tap.
			Data.SlotRotateDay = DateTimes.TodayShortString;
			Data.SlotRotateCount = SaveData.SlotDayRotateCount;
			UntilShown("The beginner slot");
			Tap("_rateButtons0");
			UntilShown("That is all the beginner games for today.");
			Assert.False(UIManager.IsLoadedScene(SceneName.Slot));
		}

		[Fact]
		public void PlayTakesTheStakeAndAForcedPatternPaysItsPrize()
		{
			EnterCasino(100000);
			var machine = StartSlot(1);
			var debug = Field<SlotDebugPanel>(machine, "_debugPanel");
			// The debug panel's bar flag forces the Bar pattern: 100,000 − 1,000 stake + 5,000
			// prize = 104,000.
			Field<Toggle>(debug, "_toggleBarFlag").isOn = true;
			Tap("_btnPlay");
			UntilShown("_txtReels2 \"Bar\"");
			Assert.Equal(100000 - 1000 + 5000, Data.Money);
			// One play takes one game off today's remaining count.
			Assert.Equal(SaveData.SlotDayRotateCount - 1, Data.SlotTodayRemainingRotateCount(DateTimes.TodayShortString));

			Field<Toggle>(debug, "_toggleTicketFlag").isOn = true;
			Tap("_btnPlay");
			// The ticket pattern pays a gacha ticket instead of money. After two plays Rotate is
			// 2, and the server's stored hold item 0 must also reach 1.
			Until(() => Items.GetRow(ItemID.GachaTicket).Count() == 1, "the ticket pattern paid no gacha ticket");
			Assert.Equal(ReelPatternType.BeginnerTicket, machine.Lottery.Pattern);
			Assert.Equal(2, machine.SettingProperty.Value.Rotate);
			Until(() => Equals(1L, Stored("_holdItemValues/0")), "the prize was not saved");
		}

		[Fact]
		public void AutoPlayFromItsItemPlaysUntilTheMoneyRunsOutAndGoesBackToTheCasino()
		{
			// At 100 a play, 300 money buys three auto plays. Each play draws a ticket and pays no
			// money, which leaves 0 money, 3 tickets and the auto play item used up.
			EnterCasino(300);
			Items.GetRow(ItemID.SlotAutoPlay).Add(1);
			var machine = StartSlot(0);
			// Every play draws a ticket, which pays no money.
			Field<Toggle>(Field<SlotDebugPanel>(machine, "_debugPanel"), "_toggleTicketFlag").isOn = true;
			Tap("_btnAutoPlay");
			Tap("_btnYes");
			UntilShown("Your money has run out. Come again!");
			Assert.Equal(3, machine.SettingProperty.Value.Rotate);
			Assert.Equal(new[] { 0L, 3L }, new[] { Data.Money, Items.GetRow(ItemID.GachaTicket).Count() });
			Assert.Equal(0, Items.GetRow(ItemID.SlotAutoPlay).Count());
			Until(() => UIManager.IsLoadedScene(SceneName.Casino), "the slot did not go back to the casino");
		}

		[Fact]
		public void FinishOfferTakenPlaysTheMovieAndAddsTheGames()
		{
			EnterCasino(1000);
			// The panel offers the movie two times in three; otherwise it goes back to the casino.
			for (var attempt = 0; attempt < 20; attempt++)
			{
				StartSlot(0);
				Tap("_btnStop");
				Until(() => UIManager.IsLoadedScene(SceneName.Casino) || Engine.Show().Contains("「100ゲーム」"), "the finish panel neither offered nor went back");
				if (UIManager.IsLoadedScene(SceneName.Casino))
				{
					UntilShown("The beginner slot");
					continue;
				}
				Tap("btnYes");
				// Taking the offer adds its 100 games on top of the day's full count.
				Until(() => Data.SlotTodayRemainingRotateCount(DateTimes.TodayShortString) == SaveData.SlotDayRotateCount + 100, "the movie added no games");
				UntilShown("_txtRotate \"200\"");
				return;
			}
			Assert.Fail("the finish panel never offered the movie");
		}

		[Fact]
		public void BeginnersDayCountsPlaysTakesMovieGamesUpToItsLimitAndStartsAnewNextDay()
		{
			Boot();
			var today = DateTimes.TodayShortString;
			Data.Money = 1000;
			// Using up the day's count blocks only the beginner grade. The senior grade starts at
			// 100, but at 10,000 the 1,000 money gives EnoughMoney.
			for (var i = 0; i < SaveData.SlotDayRotateCount; i++) Data.SlotRotated(today);
			Assert.Equal(PlayErrorState.BeginnerFinish, State.CheckStartSlot(Grade.Beginner, Rate._100));
			Assert.Equal(PlayErrorState.None, State.CheckStartSlot(Grade.Senior, Rate._100));
			Assert.Equal(PlayErrorState.EnoughMoney, State.CheckStartSlot(Grade.Senior, Rate._10000));

			// Each AddSlotRotateCount adds 100 games. With the day used up, three of them leave 0
			// + 3 × 100 = 300, and the third passes the limit.
			Data.AddSlotRotateCount(today);
			Data.AddSlotRotateCount(today);
			Assert.False(Data.IsSlotLimitOverToday(today));
			Data.AddSlotRotateCount(today);
			Assert.True(Data.IsSlotLimitOverToday(today));
			Assert.Equal(300, Data.SlotTodayRemainingRotateCount(today));

			// Another day string keeps its own count, so one play there leaves the full count less
			// one.
			Data.SlotRotated("29991231");
			Assert.Equal(SaveData.SlotDayRotateCount - 1, Data.SlotTodayRemainingRotateCount("29991231"));
			Assert.False(Data.IsSlotLimitOverToday("29991231"));
		}

		[Fact]
		public void TicketDrawPlaysTheAnimationAndShowsTheStaffItRaised()
		{
			Boot();
			Items.GetRow(ItemID.GachaTicket).Add(1);
			// The sum of all staff levels before the draw. One ticket draw must raise it by
			// exactly one.
			var levels = Characters.Rows().Sum(row => row.CurrentLevel());
			Tap("_btnGacha");
			UntilShown("Draw a new staff member!");
			Tap("_btnGachaTicket");
			Until(() => Object.FindObjectOfType<StaffDetail>() != null, "the draw showed no staff");
			Assert.Equal(0, Items.GetRow(ItemID.GachaTicket).Count());
			Assert.Equal(levels + 1, Characters.Rows().Sum(row => row.CurrentLevel()));
			Assert.Contains("_imgNew", Engine.Show());
		}

		[Fact]
		public void DrawsRefusedForTicketsGemsOrStaffAllAtMaxChargeNothing()
		{
			Boot();
			// Two gems are enough neither for a ticket draw nor for a gem draw. The gem refusal's
			// btnYes opens the credit list, and no gems are taken.
			Data.Dia = 2;
			Tap("_btnGacha");
			UntilShown("Draw a new staff member!");
			Tap("_btnGachaTicket");
			UntilShown("「ガチャチケット」が足りません");
			Tap("btnYes");
			Tap("_btnGachaCredit");
			UntilShown("キュレジットが不足しています");
			Tap("btnYes");
			Until(() => Object.FindObjectOfType<CreditList>() != null, "the credit list did not open");
			Assert.Equal(2, Data.Dia);

			Data.Dia = 10;
			// Every staff member is released and set to MaxLevel, so with 10 gems the draw is
			// refused with the all-at-max message and takes nothing.
			Characters.Rows().ForEach(row => { if (!row.IsReleased()) row.Get(); row.Data().Level = row.MaxLevel; });
			Tap("_btnClose");
			Tap("_btnGachaCredit");
			UntilShown("全てのスタッフがレベルの上限に達しています！");
			Assert.Equal(10, Data.Dia);
		}

		[Fact]
		public void RewardMovieOnceTheCastIsPastLevelThreeGivesFiveTickets()
		{
			Boot();
			// The movie reward is offered here once the tutorial is complete and cast ID_1 is at
			// scenario level 3.
			TutorialManager.SubIndex = TutorialSubIndex.Complete;
			Casts.GetData("ID_1").ScenarioLevel = 3;
			Tap("_btnGacha");
			UntilShown("Watch a movie for five gacha tickets!");
			UntilShown("「ガチャチケット ×5」");
			Tap("btnYes");
			Until(() => Object.FindObjectOfType<PresentDetail>() != null, "the reward showed no present");
			Assert.Equal(5, Items.GetRow(ItemID.GachaTicket).Count());
			// One reward uses up the offer, so reopening the gacha shows the thanks message
			// instead.
			Assert.False(Data.CanMovieReward());

			Tap("_btnClose");
			Tap("BackCurrentScene");
			// The next tap waits for the gacha scene to unload and for input to be enabled again.
			Until(() => !UIManager.IsLoadedScene(SceneName.Gacha) && UIManager.EventSystemEnable, "the gacha did not close");
			Tap("_btnGacha");
			UntilShown("Thanks for watching!");
		}
	}
}

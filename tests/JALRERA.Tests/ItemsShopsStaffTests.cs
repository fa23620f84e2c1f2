/*
 * The item box and item shop, using items, the present shop, staff and works, each reached from
 * the Home menu of the example against the game server stand-in.
 */
using System;
using System.Linq;
using JALRERA.Hostesses;
using JALRERA.Manager;
using UniRx;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace JALRERA.Tests
{
	public class ItemsShopsStaffTests : ServerTest
	{
		/// <summary>The newest entry of the player's gem history on the game server.</summary>
		static DiaHistoryData.HistoryData LastHistory()
		{
			// The subscription only stores the answer; Until keeps running frames until it
			// arrives, and First takes the entry that the summary calls the newest, throwing if
			// the history is empty.
			DiaHistoryData data = null;
			ApiManager.GetDiaHistoryAsObservable().Subscribe(history => data = history);
			Until(() => data != null, "no gem history");
			return data.diaHistories.First();
		}

		[Fact]
		public void ItemBoxShowsWhatIsHeldTabByTab()
		{
			Boot();
			// One held thing per tab before the box opens: two gacha tickets for the first tab,
			// present ID_1 for tab 1, and avatar ID_102 bought for cast ID_1 for tab 2.
			Items.GetRow(ItemID.GachaTicket).Add(2);
			Data.HoldPresents["ID_1"] = 1;
			Casts.GetData("ID_1").PurchasedAvatars.Add("ID_102");

			Tap("_btnItemShop");
			// Waits for the money row so the shop has laid out before the item box button is
			// tapped.
			UntilShown("Money Lv.1 10,000マニー");
			Tap("_btnItemBoxList");
			UntilShown("\"2個\"");
			Tap("_typeToggles1");
			UntilShown("\"Bouquet\"");
			Tap("_typeToggles2");
			UntilShown("購入済み");
			Tap("_btnContents");
			UntilShown("【 使い方 / アバターアイテム 】");
		}

		[Fact]
		public void ItemBoughtWithGemsSpendsPaidGemsFirstAndTooFewOpenTheCreditList()
		{
			Boot();
			// 4 paid and 10 free gems against a price of 10, as the asserts below trace: paid 4
			// goes to 0 first, the other 6 come from free, 10 - 6 = 4.
			Data.Dia = 4;
			Data.FreeDia = 10;
			Tap("_btnItemShop");
			UntilShown("Money Lv.1");
			// Index 7 is the eighth row of the shop list, the gacha ticket row.
			Tap("_btnPurchase", 7);
			Tap("_btnYes");
			UntilShown("購入しました");
			Assert.Equal(1, Items.GetRow(ItemID.GachaTicket).Count());
			Assert.Equal(new[] { 0, 4 }, new[] { Data.Dia, Data.FreeDia });
			var history = LastHistory();
			// The history records each kind spent as a negative amount: -4 paid, -6 free.
			Assert.Equal(new[] { -4, -6 }, new[] { history.toll, history.free });
			// The held count reaches the database under the item's slot in _holdItemValues.
			Assert.Equal(1L, Stored("_holdItemValues/0"));

			Tap("btnYes");
			// With 0 paid and 4 free gems the second purchase is short of 10, so the shortage
			// dialog shows, its yes opens the credit list, and the ticket count stays 1.
			Tap("_btnPurchase", 7);
			Tap("_btnYes");
			UntilShown("キュレジットが不足しています");
			Tap("btnYes");
			Until(() => Object.FindObjectOfType<CreditList>() != null, "the credit list did not open");
			Assert.Equal(1, Items.GetRow(ItemID.GachaTicket).Count());
		}

		[Fact]
		public void MoneyIsBoughtAtTheCurrentLevelWhichThenGoesUp()
		{
			Boot();
			// 30 paid gems cover the level 1 price of 10 shown by the history below.
			Data.Dia = 30;
			Tap("_btnItemShop");
			UntilShown("Money Lv.1 10,000マニー");
			Tap("_btnPurchase");
			Tap("_btnYes");
			UntilShown("「Money 10,000」");
			Assert.Equal(10000, Data.Money);
			// Buying at level 1 gives its 10,000 and raises the level to 2, whose row then offers
			// 30,000.
			Assert.Equal(2, Data.MoneyLevel);
			Assert.Equal(-10, LastHistory().toll);
			Tap("btnYes");
			UntilShown("Money Lv.2 30,000マニー");
		}

		[Fact]
		public void MovieRewardGrantsAnItemAndIsRefusedForThreeHours()
		{
			Boot();
			var prizes = new[] { ItemID.TicketRecovery, ItemID.TimeSmooth, ItemID.SlotAutoPlay };
			// The reward may be any of the three items or free gems, so the sum of all of them
			// must rise whichever one came.
			Func<int> held = () => prizes.Sum(id => Items.GetRow(id).Count()) + Data.FreeDia;
			Tap("_btnItemShop");
			UntilShown("Money Lv.1");
			// Row 2 is the movie reward.
			Tap("_btnPurchase", 2);
			Tap("_btnYes");
			UntilShown("以下のプレゼントを受け取りました");
			Assert.True(held() > 0);
			// The time of the reward is kept in the save and written to the database.
			Assert.Equal(Data.LastSpecialReward, Stored("LastSpecialReward"));

			Tap("_btnClose");
			UntilShown("入荷までしばらくお待ちください...");
			// The countdown starts just under three hours.
			UntilShown("\"2:59:5");
			var before = held();
			// A second try during the wait opens no present detail within 150 frames and changes
			// nothing held.
			Tap("_btnPurchase", 2);
			Tap("_btnYes");
			Engine.RunFrames(150);
			Assert.Null(Object.FindObjectOfType<UI.PresentDetail>());
			Assert.Equal(before, held());

			// Moving the last reward three hours back makes it allowed again.
			Data.LastSpecialReward = DateTime.Now.AddHours(-3).ToString("s");
			Assert.True(Data.CanSpecialReward());
		}

		[Fact]
		public void TicketRecoveryRefillsTheClubTicketsAndWithoutOneOffersTheShop()
		{
			Boot();
			// No club tickets, so the recovery is offered; without a recovery item its shortage
			// dialog leads to the item shop.
			Data.CabaretClubTicket = 0;
			Tap("_btnTicketRecovery");
			Tap("_btnYes");
			UntilShown("アイテムが不足しています");
			Tap("btnYes");
			Until(() => Object.FindObjectOfType<ItemList>() != null, "the item shop did not open");
			Tap("_btnClose");
			// Closing the shop must also leave no item detail behind before the next tap.
			Until(() => Object.FindObjectOfType<ItemDetail>() == null, "the item's detail stayed");

			// With one recovery item the tickets refill to 3, the item is used up and the refilled
			// count is stored.
			Items.GetRow(ItemID.TicketRecovery).Add(1);
			Tap("_btnTicketRecovery");
			Tap("_btnYes");
			UntilShown("全回復しました");
			Assert.Equal(3, Data.CabaretClubTicket);
			Assert.Equal(0, Items.GetRow(ItemID.TicketRecovery).Count());
			Assert.Equal(3L, Stored("CabaretClubTicket"));
		}

		[Fact]
		public void PresentBoughtWithMoneyLandsInTheSaveAndTooLittleMoneyIsRefused()
		{
			Boot();
			// 6,000 covers the bouquet once: 6,000 - 5,000 = 1,000, which is too little for a
			// second.
			Data.Money = 6000;
			Tap("_btnShop");
			UntilShown("Perfume");
			Tap("_btnPurchaseMoney");
			Tap("_btnYes");
			// The text holds the size tags and a backslash-n as the screen's text carries them.
			UntilShown("「Bouquet」</size>\\n<size=54>購入しました");
			Assert.Equal(1, Presents.GetRow("ID_1").HoldCount());
			Assert.Equal(1000, Data.Money);

			Tap("btnYes");
			Tap("_btnPurchaseMoney");
			Tap("_btnYes");
			UntilShown("マニーが不足しています");
			Assert.Equal(1, Presents.GetRow("ID_1").HoldCount());
		}

		[Fact]
		public void AvatarBoughtWithGemsIsTheCastsAndSoldOutInHerShop()
		{
			Boot();
			// 30 paid gems are exactly the avatar's price, recorded as -30 in the history.
			Data.Dia = 30;
			Tap("_btnShop");
			// The banner opens the cast's avatar shop.
			Tap("_btnBanner");
			UntilShown("Red Dress");
			Tap("_btnPurchaseAvatar");
			Tap("_btnAvatarCredit");
			UntilShown("「Red Dress」</size>\\n<size=54>購入しました");
			Assert.Contains("ID_102", Casts.GetData("ID_1").PurchasedAvatars);
			Assert.Equal(-30, LastHistory().toll);
			// After the purchase the row's sold-out frame appears by name on the screen.
			UntilShown("_frameSoldOut");
		}

		[Fact]
		public void DispatchedStaffIsPaidOnceTheTimeIsUpAndOfferedTheSameJobAgain()
		{
			Boot();
			TutorialManager.SubIndex = TutorialSubIndex.Complete;
			Tap("_btnStaff");
			UntilShown("\"Taro\"");
			// Tapping the staff row, named like Home's staff button, opens the job list.
			Tap("_btnStaff");
			UntilShown("Flyers");
			// Job row 1 opens no detail within 5 frames; row 2 asks to dispatch Taro.
			Tap("_btnWorkings", 1);
			Engine.RunFrames(5);
			Assert.Null(Object.FindObjectOfType<WorkingsDetail>());
			Tap("_btnWorkings", 2);
			UntilShown("Taroを「Flyers」に派遣しますか？");
			Tap("_btnYes");
			// The countdown starts just under ten minutes and the job list closes.
			UntilShown("\"0:09:5");
			Until(() => Object.FindObjectOfType<WorkingsList>() == null, "the job list stayed");
			Assert.Equal("ID_1", Data.CharacterDatas[0].WorkID);

			// Moving the start ten minutes back, saving and booting again makes the job finished
			// when Home loads.
			Data.CharacterDatas[0].StartTime = DateTime.Now.AddMinutes(-10).ToString("s");
			Save();
			Boot();
			Tap("_btnStaff");
			UntilShown("\"0:00:00\"");
			Tap("_btnStaff");
			UntilShown("同じ仕事に再度派遣しますか？");
			// The pay of 1,000 is added once and stored before the offer to repeat the job.
			Assert.Equal(1000, Data.Money);
			Assert.Equal(1000L, Stored("Money"));
			// Accepting dispatches Taro to ID_1 again and the countdown restarts.
			Tap("btnYes");
			UntilShown("\"0:09:5");
			Assert.Equal("ID_1", Data.CharacterDatas[0].WorkID);
		}

		[Fact]
		public void LongPressOpensTheStaffDetailInsteadOfTheJobs()
		{
			Boot();
			Tap("_btnStaff");
			UntilShown("\"Taro\"");
			// Two frames let the freshly shown list settle before the press starts.
			Engine.RunFrames(2);
			Assert.True(Engine.Press("_btnStaff"));
			Engine.RunFrames(20);
			// After 20 held frames the detail is not open yet; it opens once the press ends, and
			// the job list a short tap would open stays closed.
			Assert.Null(Object.FindObjectOfType<StaffDetail>());
			Engine.RunFrames(2);
			Assert.True(Engine.Release());
			UntilShown("\"★\"");
			Engine.RunFrames(5);
			Assert.Null(Object.FindObjectOfType<WorkingsList>());
		}

		[Fact]
		public void StaffSortShowsUnreleasedStaffInTheChosenOrder()
		{
			Boot();
			Tap("_btnStaff");
			UntilShown("\"Taro\"");
			Tap("_btnSort");
			// The hidden toggle adds unreleased staff, and option 2 picks the order checked below.
			Tap("_toggleHidden");
			Tap("_toggleOptions2");
			Tap("_btnClose");
			Until(() => Object.FindObjectOfType<StaffSort>() == null, "the sort stayed");
			// Rows are read in the order FindObjectsOfType returns them, which the assert takes as
			// the list's order.
			var rows = Object.FindObjectsOfType<StaffListRow>().Select(row => row.CharactersRow.Value.ID);
			Assert.Equal(new[] { "ID_2", "ID_1" }, rows);
		}

		[Fact]
		public void TimeSmoothFinishesTheJobAtOnce()
		{
			Boot();
			// Staff ID_1 is sent to job ID_1 in the data, so Home opens with a running countdown.
			Characters.GetRow("ID_1").DispatchWork("ID_1");
			Items.GetRow(ItemID.TimeSmooth).Add(1);
			Tap("_btnStaff");
			UntilShown("\"0:09:5");
			// Tapping a working staff row offers Time Smooth instead of the job list.
			Tap("_btnStaff");
			UntilShown("「Time Smooth」");
			Tap("_btnYes");
			Until(() => Object.FindObjectOfType<ItemDetail>() == null, "the item's detail stayed");
			// Using it ends the job at once, spends the item and shows a zero countdown.
			Assert.True(Characters.GetRow("ID_1").Workings().IsFinished());
			Assert.Equal(0, Items.GetRow(ItemID.TimeSmooth).Count());
			UntilShown("\"0:00:00\"");
		}

		[Fact]
		public void WorkDetailFromTheWorkListReleasesAndWidensTheJob()
		{
			Boot();
			// 10,000 money and 20 gems are exactly the release and widening prices, as both end at
			// 0.
			Data.Money = 10000;
			Data.Dia = 20;
			Tap("_btnWork");
			UntilShown("Cleaning");
			Tap("_btnContents");
			UntilShown("\"1時間\"");
			Tap("_btnRelease");
			// Releasing costs the money; the widening that follows costs the gems.
			Until(() => Data.ReleasedWorks.Contains("ID_2"), "the job was not released");
			Assert.Equal(0, Data.Money);
			Tap("_btnExtension");
			UntilShown("仕事枠 拡張済み");
			Assert.Contains("ID_2", Data.ExtendedWorks);
			Assert.Equal(0, Data.Dia);
		}
	}
}

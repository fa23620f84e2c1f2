/*
 * The title and Home's menu, the daily bonus, backup and restore by password and by LINE, the
 * customer ranking and the credit store, each reached from the example's start against the game
 * server stand-in.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Firebase.Database;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using Network.Firebase;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Object = UnityEngine.Object;

namespace JALRERA.Tests
{
	/// <summary>
	/// Starts from the title or Home on the server, with NewPhone for a second device sharing the
	/// database, and reaches into the server's and store's private state by reflection where a test
	/// needs data the game cannot make.
	/// </summary>
	public class TitleHomeTests : ServerTest
	{
		/// <summary>
		/// Read at construction so Dispose can undo NewPhone's change for the next test.
		/// </summary>
		readonly string _dataDir = Environment.GetEnvironmentVariable("JALRERA_DATA_DIR");

		public override void Dispose()
		{
			Environment.SetEnvironmentVariable("JALRERA_DATA_DIR", _dataDir);
			base.Dispose();
		}

		/// <summary>
		/// Like Tap, runs two frames first so the field exists before the text is typed.
		/// </summary>
		static void Type(string name, string text)
		{
			Engine.RunFrames(2);
			Assert.True(Engine.TypeText(name, text), "nothing to type in: " + name);
		}

		/// <summary>
		/// Starts another phone at the title: a fresh data folder that shares the game server's
		/// database (the Firebase stand-in's file) and the given files of this one.
		/// </summary>
		void NewPhone(params string[] shared)
		{
			// The second phone lives inside this test's data folder and always gets the database
			// file, so a restore finds what the first phone wrote.
			var phone = Path.Combine(DataFolder, "phone2");
			Directory.CreateDirectory(phone);
			foreach (var file in shared.Concat(new[] { "firebase-database.json" }))
				File.Copy(Path.Combine(DataFolder, file), Path.Combine(phone, file));
			// The player reads its folder from this variable; the restart then opens the phone at
			// Initialize.
			Environment.SetEnvironmentVariable("JALRERA_DATA_DIR", phone);
			Restart(SceneName.Initialize, phone);
		}

		[Fact]
		public void TitleStartGoesHomeWhereTheUserCheckFollowsSignInAndTheFirstCheck()
		{
			Restart();
			UntilShown("_btnStart");
			// Nobody is signed in before Start is tapped.
			Assert.False(FirebaseManager.Auth.IsLogined);

			var log = Printed(() =>
			{
				Tap("_btnStart");
				Until(() => SceneName.ActiveNow == SceneName.Home && Object.FindObjectOfType<UIManager>().SampleFotterAD.activeSelf, "Home did not boot");
			});
			// The server's first check takes the player for a new one, then the user check registers it.
			var uid = FirebaseManager.Auth.CurrentUserId;
			// The success answer carrying the uid must be logged at index 0 or later and before
			// the user check with new_flg=True; a missing line gives -1 and fails the range.
			Assert.InRange(log.IndexOf("{\"result\":\"success\",\"uid\":\"" + uid), 0, log.IndexOf("apis/userCheck?uid=" + uid + "&new_flg=True"));
			Until(() => !AppSettings.Config.IsNewUser, "the server's answer did not name the user");
		}

		[Fact]
		public void PresentsInTheBoxReachTheSaveAndPresentDetailOnce()
		{
			Boot();
			var box = FirebaseDatabase.DefaultInstance.GetReference("PresentBoxData/" + FirebaseManager.Auth.CurrentUserId + "/PresentItems");
			// A category 2 entry of 5 gacha tickets and a category 1 entry of 10 with an empty
			// item, which arrive as free gems.
			box.Child("a").SetRawJsonValueAsync("{\"CategoryID\":2,\"ItemID\":\"" + Items.GetRow(ItemID.GachaTicket).ID + "\",\"Value\":5}");
			box.Child("b").SetRawJsonValueAsync("{\"CategoryID\":1,\"ItemID\":\"\",\"Value\":10}");

			// Placed before the next start, which reads the box of the user restored from the last run.
			Boot();
			UntilShown("以下のプレゼントを一括で受け取りました");
			UntilShown("\"キュレジット\"");
			// Waits for both the stored free gems and the emptied box, as the save and the removal
			// may finish on different frames.
			Until(() => 10L.Equals(Stored("FreeDia")) && !FirebaseManager.Database.PresentBox.DataProperty.Value.Exists, "the save was not written or the box not emptied");
			Assert.Equal(5, Items.GetRow(ItemID.GachaTicket).Count());
			Assert.Equal(10, Data.FreeDia);

			// Another boot must not hand the presents out again: no detail opens and free gems
			// stay 10.
			Boot();
			Engine.RunFrames(30);
			Assert.Null(Object.FindObjectOfType<PresentDetail>());
			Assert.Equal(10, Data.FreeDia);

			// One that arrives while the player is on Home.
			box.Child("c").SetRawJsonValueAsync("{\"CategoryID\":6,\"ItemID\":\"\",\"Value\":3000}");
			UntilShown("\"×3000\"");
			Assert.Equal(3000, Data.Money);
		}

		[Fact]
		public void HomeDeviceChangeOffersTheBackupAndPrintsItsHelp()
		{
			Boot();
			Tap("_btnDeviceChange");
			UntilShown("を行うことで機種変更時に");
			var log = Printed(() =>
			{
				// Each help button logs an OpenURL line for its help page.
				Tap("_btnPassCodeHelp");
				Tap("_btnLINEHelp");
			});
			Assert.Contains("[OpenURL] " + AppSettings.Url.AppPasscodehelp, log);
			Assert.Contains("[OpenURL] " + AppSettings.Url.AppLinehelp, log);
		}

		[Fact]
		public void DailyBonusRefillsTheTicketsSavesAfterClosingAndComesOnceADay()
		{
			Boot();
			// The day's bonus is on its way from the server; the panel asks for fewer than 3 tickets.
			Data.CabaretClubTicket = 1;
			// The saved 1 stays in the database while the panel is open, as the next lines check;
			// closing it writes 3.
			Save();
			UntilShown("全回復しました");
			Assert.Equal(3, Data.CabaretClubTicket);
			Assert.Equal(1L, Stored("CabaretClubTicket"));
			Tap("btnYes");
			Until(() => Object.FindObjectOfType<DailyBonusPanel>() == null && 3L.Equals(Stored("CabaretClubTicket")), "the panel did not close and save");

			// Booting again the same day shows the banners without the panel and leaves the
			// tickets at 1.
			Data.CabaretClubTicket = 1;
			Save();
			Boot();
			Until(() => Object.FindObjectOfType<HomeBannerList>() != null, "the banners did not follow the bonus check");
			Assert.Null(Object.FindObjectOfType<DailyBonusPanel>());
			Assert.Equal(1, Data.CabaretClubTicket);
		}

		[Fact]
		public void PasswordBackupRestoresOnANewPhoneOnlyWithTheRightPassword()
		{
			Boot();
			Data.Name = "Tester";
			Data.Money = 1234567;
			// Saved first so the backup carries the name and money.
			Save();
			Tap("_btnDeviceChange");
			UntilShown("_btnPassCode");
			Tap("_btnPassCode");
			UntilShown("\"引き継ぎ設定\"");
			// Eight characters enable Done and seven turn it off, as the screen text marks the
			// button.
			Type("_inputPassword", "8 chars!");
			UntilShown("_btnDone [button]");
			Type("_inputPassword", "7 chars");
			UntilShown("_btnDone [button off]");
			Type("_inputPassword", "8 chars!");
			Tap("_btnDone");
			UntilShown("引き継ぎ先の端末");
			Engine.RunFrames(30);
			// The code is read from the panel's field once it has been shown for 30 frames.
			var code = Field<UnityEngine.UI.InputField>(Object.FindObjectOfType<BackupSystemPanel>(), "_inputCode").text;

			NewPhone();
			Tap("_btnDeviceChange");
			UntilShown("から設定を行ってください");
			Tap("_btnPassCode");
			UntilShown("引き継ぎコードとパスワードを入力して下さい");
			Type("_inputCode", code);
			// A wrong password shows the error, keeps the panel and marks nothing restored.
			Type("_inputPassword", "8 chars?");
			Tap("_btnDone");
			UntilShown("誤りがあります");
			Assert.NotNull(Object.FindObjectOfType<BackupSystemPanel>());
			Assert.False(DataManager.IsRestorationSaveData);
			Tap("btnYes");
			Type("_inputPassword", "8 chars!");
			Tap("_btnDone");
			UntilShown("引き継ぎに\\n成功しました");
			Tap("btnYes");
			Tap("_btnStart");
			// Starting after the restore shows the first phone's money and name and clears the
			// restoration flag.
			UntilShown("\"1,234,567\"");
			Assert.Equal("Tester", Data.Name);
			Assert.False(DataManager.IsRestorationSaveData);
		}

		[Fact]
		public void LineBackupRestoresOnANewPhoneWithTheSameLineAccount()
		{
			// With no backup linked yet, the restore fails and nothing is marked restored.
			Restart();
			Tap("_btnDeviceChange");
			UntilShown("からログインしてください");
			Tap("_btnLINELogin");
			UntilShown("引き継ぎに\\n失敗しました");
			Assert.False(DataManager.IsRestorationSaveData);

			Boot();
			Data.Name = "Tester";
			Data.Money = 7654321;
			Save();
			Tap("_btnDeviceChange");
			UntilShown("_btnLINELogin");
			Tap("_btnLINELogin");
			UntilShown("引き継ぎ設定に\\n成功しました");
			Assert.True(AppSettings.Config.IsLineLoggingIn);

			// Sharing line-user.txt lets the new phone sign in as the same LINE account.
			NewPhone("line-user.txt");
			Tap("_btnDeviceChange");
			UntilShown("からログインしてください");
			Tap("_btnLINELogin");
			UntilShown("引き継ぎに\\n成功しました");
			Tap("btnYes");
			Tap("_btnStart");
			UntilShown("\"7,654,321\"");
		}

		/// <summary>A sale of days ago, which the game cannot post (the server dates each sale on arrival).</summary>
		static void PastSale(string uid, long money, int daysAgo)
		{
			// Reads the private Server field and its private _state to add a sale with a past date
			// directly.
			var server = typeof(ServerTest).GetField("Server", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			var state = (GameServer.State)server.GetType().GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
			state.sales.Add(new GameServer.Sale { uid = uid, cast_id = Casts.CurrentRow().ID, money = money, date = DateTime.Now.AddDays(-daysAgo) });
		}

		[Fact]
		public void CustomerRankingPagesThroughTheTabsWithTheOwnRank()
		{
			Boot();
			Data.Name = "Tester";
			var sent = false;
			// Today's sale of 5,000 is posted through the API, and a rival's 9,000 is placed seven
			// days back.
			ApiManager.SendRankingDataAsObservable(Casts.CurrentData().CastID, 5000).Subscribe(_ => sent = true);
			Until(() => sent, "the sale was not sent");
			PastSale("rival", 9000, 7);

			Tap("_btnCustomerRanking");
			UntilShown("\"Yui の太客ランキング\"");
			UntilShown("\"5,000円\"");
			var ranking = Object.FindObjectOfType<CustomerRanking>();
			// Yesterday has no sales: the empty frame shows, the own row hides and Next stays
			// usable to return to today.
			Tap("_btnPrev");
			Until(() => Field<GameObject>(ranking, "_emptyFrame").activeSelf, "yesterday was not empty");
			Assert.False(Field<CustomerRankingRow>(ranking, "_personalRankingRow").gameObject.activeSelf);
			Assert.True(Field<UnityEngine.UI.Button>(ranking, "_btnNext").interactable);

			// Tab 1 is weekly; this week shows the own 5,000, the week before the rival's 9,000
			// with the own row out of the ranking.
			Tap("_ranikingToggles1");
			UntilShown("\"<< 前週\"");
			UntilShown("\"5,000円\"");
			Tap("_btnPrev");
			UntilShown("\"圏外\"");
			UntilShown("\"9,000円\"");
			Assert.Contains("\"Tester\"", Engine.Show());
		}

		[Fact]
		public void UnpaidCreditPurchaseKeepsTheGems()
		{
			Boot();
			Tap("_btnCredit");
			// Without a paying store, buying row 2 fails, no gems are added and the purchase flag
			// stays false.
			UntilShown("\"キュレジット ×1100\"");
			Assert.True(Field<TweenAnimeObject>(Object.FindObjectOfType<CreditList>(), "_panelCreditInfo").gameObject.activeSelf);
			Tap("_btnPurchase", 2);
			UntilShown("購入できませんでした");
			Assert.Equal(new[] { 0, 0 }, new[] { Data.Dia, Data.FreeDia });
			Assert.False(AppSettings.Config.IsInAppPurchased);
		}

		/// <summary>
		/// The store as a paying player meets it, which test code alone sets up: the purchase is paid,
		/// with a receipt that the analytics can read.
		/// </summary>
		sealed class PaidStore : IStoreController
		{
			/// <summary>
			/// The store's listener, which receives the paid purchase.
			/// </summary>
			readonly IStoreListener _listener;

			public PaidStore(IStoreListener listener) { _listener = listener; }

			public ProductCollection products { get { return null; } }

			public void InitiatePurchase(Product product) { InitiatePurchase(product.definition.id); }

			public void InitiatePurchase(string productId)
			{
				var flags = BindingFlags.Instance | BindingFlags.NonPublic;
				// Product and PurchaseEventArgs have no public constructors, so both are made by
				// reflection with the transaction and receipt set.
				var product = (Product)Activator.CreateInstance(typeof(Product), flags, null, new object[] { new ProductDefinition(productId, ProductType.Consumable) }, null);
				typeof(Product).GetProperty("transactionID").SetValue(product, "GPA.0001");
				// The receipt nests a JSON payload of "{}" and the signature "signed", which the
				// analytics event logs.
				typeof(Product).GetProperty("receipt").SetValue(product, "{\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"signed\\\"}\"}");
				var paid = (PurchaseEventArgs)Activator.CreateInstance(typeof(PurchaseEventArgs), flags, null, new object[] { product }, null);
				// Posted to the engine rather than called inside the tap.
				Engine.Post(() => _listener.ProcessPurchase(paid));
			}
		}

		[Fact]
		public void PaidSpecialCreditAddsTheGemsTheHistoryAndTheEventAndLeavesTheList()
		{
			Boot();
			Tap("_btnCredit");
			UntilShown("\"キュレジット ×3500\"");
			var listener = typeof(IAPManager).GetField("_listener", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// Puts PaidStore in as the IAP listener's controller so the next purchase is paid.
			listener.GetType().GetField("Controller").SetValue(listener, new PaidStore((IStoreListener)listener));

			var log = Printed(() =>
			{
				Tap("_btnPurchase", 1);
				UntilShown("「キュレジット ×3500」\\n追加しました！");
			});
			Assert.Contains("[AppLovin] TrackEvent iap {amount: 0, currency: JPY, receipt_data: {}, receipt_data_signature: signed}", log);
			// The 3,500 gems split into 3,000 paid and 500 free; only the paid ones are stored
			// under Dia.
			Assert.Equal(new[] { 3000, 500 }, new[] { Data.Dia, Data.FreeDia });
			Assert.Equal(3000L, Stored("Dia"));
			Assert.True(AppSettings.Config.IsPremiumInAppPurchased);
			// The special offer leaves the list once bought.
			Assert.DoesNotContain("×3500\"", Engine.Show());

			Tap("btnYes");
			Tap("_btnCreditHistory");
			UntilShown("\"1 / 1\"");
			// The history's one page shows the paid and free split and the purchase entry.
			UntilShown("有償:3000</color> 無償:500");
			UntilShown("キュレジット ×3500の購入");
		}
	}
}

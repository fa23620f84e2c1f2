using System;
using System.IO;
using System.Linq;
using Firebase.Database;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.Utility;
using Network.Firebase;
using Network.IO;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace JALRERA.Tests
{
	/// <summary>The start through the example's scenes, against the game server stand-in started here.</summary>
	public class BootTests : ServerTest
	{
		/// <summary>
		/// The local save file for "SaveData": the reset test expects it to exist after Save and to
		/// be gone once the server resets the save.
		/// </summary>
		string LocalSave { get { return DataPath.LocalSavePath("SaveData"); } }

		[Fact]
		public void StartsDrawTheHeaderFromTheSaveOfTheSameUser()
		{
			// The first boot on a fresh data folder prints no banner call, but the second boot
			// below prints one, after the save is filled and the tutorial is marked complete.
			Assert.DoesNotContain("ShowBannerAD", Printed(Boot));
			// Kept so that the check after the second boot shows that it signs in as the same
			// user, whose save it reads.
			var user = FirebaseManager.Auth.CurrentUserId;
			Assert.False(UIManager.Header.gameObject.activeSelf);
			Assert.Equal(SceneName.Home, SceneName.ActiveNow);
			Assert.True(AppSettings.Config.IsInitialized);

			DataManager.SaveData.Name = "Tester";
			DataManager.SaveData.Money = 1234567;
			DataManager.SaveData.Dia = 30;
			DataManager.SaveData.FreeDia = 12;
			DataManager.SaveData.CabaretClubTicket = 2;
			// HoldItems is keyed by the item row's ID, so the count of 5 is set through the
			// GachaTicket row.
			DataManager.SaveData.HoldItems[Items.GetRow(ItemID.GachaTicket).ID] = 5;
			TutorialManager.SubIndex = TutorialSubIndex.Complete;
			// The values must be saved before the next Boot so that the header it draws reads
			// them.
			Save();

			Assert.Contains("ShowBannerAD: Network", Printed(Boot));
			Assert.Equal(user, FirebaseManager.Auth.CurrentUserId);
			var header = UIManager.Header;
			Assert.True(header.gameObject.activeSelf);
			// Two frames run before the texts are read, so that the header has taken the saved
			// values.
			Engine.RunFrames(2);
			Assert.Equal("1,234,567", Text(header, "_txtMoneyValue"));
			// The header shows paid and free gems together: Dia 30 + FreeDia 12 = 42.
			Assert.Equal("42", Text(header, "_txtDiaValue"));
			Assert.Equal("5", Text(header, "_txtGachaValue"));
			var lamps = header.GetComponentsInChildren<RawImage>().Select(image => image.color).ToList();
			// With CabaretClubTicket at 2, the header's three lamps are expected as two white and
			// one gray.
			Assert.Equal(new[] { Color.white, Color.white, Color.gray }, lamps);
			Assert.Contains("Home", Engine.Show());

			// Hiding takes down whichever network's banner is on screen.
			var hidden = Printed(() => AdManager.ShowBannerAD(shown: false));
			Assert.Contains("[Adfurikun] hideBannerAd 0", hidden);
			Assert.Contains("[AppLovin] HideAd", hidden);

			// Each interstitial's caller goes on, whether its call shows an ad or skips it.
			var completed = 0;
			AdManager.ShowInterstitialAd(onComplete: () => completed++);
			AdManager.ShowInterstitialAd(onComplete: () => completed++);
			Until(() => completed == 2, "an interstitial's onComplete never ran");
		}

		[Fact]
		public void CorruptSaveOpensTheCorruptedSaveDialog()
		{
			Boot();
			var path = "SaveData/" + FirebaseManager.Auth.CurrentUserId;
			FirebaseDatabase.DefaultInstance.GetReference(path + "/Money").SetValueAsync(-1);
			Engine.RunFrames(2);

			Restart(SceneName.Home);
			Assert.True(Engine.RunUntil(() => Engine.Show().Contains("セーブデータが破損しています")));
			// Once the save is found corrupt, the local save is no longer marked to be written to
			// Firebase, and the header stays hidden.
			Assert.False(AppSettings.Config.IsLocalSaveDataToFirebase);
			Assert.False(UIManager.Header.gameObject.activeSelf);
		}

		[Fact]
		public void ServerResetDeletesTheLocalSaveAndRollsBackToInitialize()
		{
			Boot();
			Save();
			Assert.True(File.Exists(LocalSave));

			// Removing Version while the game runs counts as a server reset: the dialog appears
			// and the local file is deleted before the player answers.
			FirebaseDatabase.DefaultInstance.GetReference("SaveData/" + FirebaseManager.Auth.CurrentUserId + "/Version").RemoveValueAsync();
			Assert.True(Engine.RunUntil(() => Engine.Show().Contains("セーブデータが初期化されました")));
			Assert.False(File.Exists(LocalSave));

			// Only the tap on btnYes sends the game back to the Initialize scene.
			Assert.True(Engine.Tap("btnYes"));
			Assert.True(Engine.RunUntil(() => SceneName.ActiveNow == SceneName.Initialize));
			Assert.False(UIManager.Header.gameObject.activeSelf);
		}

		[Fact]
		public void MaintenanceHoldsThePlayerOnTheTitleUntilItEndsWithItsFinishMessage()
		{
			// Raw JSON sets both fields in one write. Engine.Show prints the message in quotes, so
			// the wait below matches it with its quotes.
			FirebaseDatabase.DefaultInstance.GetReference("Maintenance").SetRawJsonValueAsync("{\"IsEnable\":true,\"Message\":\"本日14時まで\"}");
			Restart();
			UntilShown("\"本日14時まで\"");
			// Tap gives false because the start button takes no tap during maintenance, and 30
			// more frames show that the scene stays on Initialize.
			Assert.False(Engine.Tap("_btnStart"));
			Engine.RunFrames(30);
			Assert.Equal(SceneName.Initialize, SceneName.ActiveNow);

			// Turning off only IsEnable is enough for the finish message to appear and for the
			// maintenance message to go.
			FirebaseDatabase.DefaultInstance.GetReference("Maintenance/IsEnable").SetValueAsync(false);
			UntilShown("メンテンスが終了しました");
			Until(() => !Engine.Show().Contains("本日14時まで"), "the maintenance dialog stayed");
			Tap("btnYes");
			Tap("_btnStart");
			Until(() => SceneName.ActiveNow == SceneName.Home, "the start did not go on");

			// The next start's placeholder gives way to the value, which is off: no dialog is left.
			Boot();
			Until(() => !Engine.Show().Contains("しばらくお待ちください"), "the placeholder's dialog stayed");
			Assert.True(UIManager.EventSystemEnable);
		}
	}
}

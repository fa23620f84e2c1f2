/*
 * Tests the JALRERA.Utility helpers: culture-based number, percent, ID, timestamp and date text,
 * minute durations, dictionaries round-tripped through parallel key and value lists, random picks,
 * JSON number mapping, the active scene name and the platform name. Only the formatting test
 * changes CultureInfo.CurrentCulture, and it restores the value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JALRERA.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace JALRERA.Tests
{
	public class UtilityTests : GameTest
	{
		public class Mapped
		{
			public float Rate;
			public long Money;
		}

		[Fact]
		public void FormatsFollowTheCulture()
		{
			var culture = CultureInfo.CurrentCulture;
			// Pins en-US so separators and rounding are fixed, and the finally block restores the
			// old culture so other tests are unaffected.
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			try
			{
				Assert.Equal("1,234,567", 1234567.Numbers());
				Assert.Equal("12,345,678,901", 12345678901L.Numbers());
				Assert.Equal("1,235", 1234.6f.Numbers());
				// 0.256 shows as 26%: scaled to 25.6 and rounded to a whole percent.
				Assert.Equal("26%", 0.256f.Percent());
				Assert.Equal("ID_42", 42.ID());
				Assert.Equal("20240305071809", new DateTime(2024, 3, 5, 7, 18, 9).TimeStamp());
				Assert.Equal(new DateTime(2024, 3, 5), "2024/03/05".ToDate());
				// Unparseable text gives DateTime.MinValue instead of throwing.
				Assert.Equal(DateTime.MinValue, "not a date".ToDate());
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void TimesFoldsDaysIntoHours()
		{
			Assert.Equal("1時間30分", 90.Times());
			// 1500 minutes show as 25 hours, with no separate day part.
			Assert.Equal("25時間", 1500.Times());
			Assert.Equal("45分", 45.Times());
			Assert.Equal("", 0.Times());
		}

		[Fact]
		public void DictionaryGoesToListsAndBack()
		{
			var source = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
			List<string> keys;
			List<int> values;
			source.SerializeToLists(out keys, out values);
			Assert.Equal(new[] { "a", "b" }, keys);
			Assert.Equal(new[] { 1, 2 }, values);

			// The stale "old" entry must not survive, so deserializing clears the target, then
			// empties both lists.
			var rebuilt = new Dictionary<string, int> { { "old", 9 } };
			rebuilt.DeserializeFromLists(keys, values);
			Assert.Equal(source, rebuilt);
			Assert.Empty(keys);
			Assert.Empty(values);

			((Dictionary<string, int>)null).SerializeToLists(out keys, out values);
			Assert.Empty(keys);

			var target = new Dictionary<string, int> { { "old", 9 } };
			// Two keys with one value throws, and the target is already cleared when it does.
			Assert.Throws<ArgumentOutOfRangeException>(() => target.DeserializeFromLists(new List<string> { "a", "b" }, new List<int> { 1 }));
			Assert.Empty(target);
		}

		[Fact]
		public void RandomGetPicksFromTheList()
		{
			var list = new List<int> { 3, 5, 7 };
			for (int i = 0; i < 20; i++) Assert.Contains(list.RandomGet(), list);
			Assert.Throws<InvalidOperationException>(() => new List<int>().RandomGet());
		}

		[Fact]
		public void JsonMapperReadsDoublesAsFloatsAndIntsAsLongs()
		{
			// The JSON double 1.5 becomes a float field and the integer 3 becomes a long field.
			var mapped = JsonMapper.ToObject<Mapped>("{\"Rate\": 1.5, \"Money\": 3}");
			Assert.Equal(1.5f, mapped.Rate);
			Assert.Equal(3L, mapped.Money);
			Assert.Equal("{\"Rate\":0.25,\"Money\":7}", JsonMapper.ToJson(new Mapped { Rate = 0.25f, Money = 7 }));
		}

		[Fact]
		public void ActiveNowFollowsASceneSwitch()
		{
			Engine.RegisterScene(SceneName.Casino, () => new GameObject("Casino"));
			SceneManager.LoadScene(Example.Scenes.First);
			Assert.Equal(SceneName.Initialize, SceneName.ActiveNow);

			var loading = SceneManager.LoadSceneAsync(SceneName.Casino);
			Assert.True(Engine.RunUntil(() => loading.isDone));
			Assert.Equal(SceneName.Casino, SceneName.ActiveNow);
		}

		[Fact]
		public void PlatformNameIsThePlayers()
		{
			Assert.Equal("Android", AssetBundles.Utility.GetPlatformName());
		}
	}
}

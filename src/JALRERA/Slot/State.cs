/*
 * The casino's rules, kept in the save. The beginner grade and the lowest rate are open from the
 * start; the senior grade and each higher rate can be released once the money covers 100 plays
 * (the senior grade at the lowest rate). A play needs the rate's stake, and a beginner's day
 * holds a limited number of plays.
 */
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Slot
{
	/// <summary> スロットのグレード (カジノのトグルの順) </summary>
	public enum Grade
	{
		Beginner,
		Senior,
	}

	/// <summary> 1回転の投資額 (カジノのボタンの順) </summary>
	public enum Rate
	{
		_100,
		_1000,
		_10000,
	}

	public enum PlayErrorState
	{
		None,
		/// <summary> マニーが足りない </summary>
		EnoughMoney,
		/// <summary> 初級の今日の回転数を使い切った </summary>
		BeginnerFinish,
	}

	public static class State
	{
		/// <summary> 解放に必要なマニーは何回転分か </summary>
		const int ReleaseRotates = 100;

		static readonly long[] Stakes = { 100, 1000, 10000 };

		/// <summary> 1回転に賭けるマニー </summary>
		public static long Stake(Rate rate)
		{
			return Stakes[(int)rate];
		}

		public static bool IsReleaseGrade(Grade grade)
		{
			return grade == Grade.Beginner || DataManager.SaveData.SlotReleasedGrades.Contains(grade);
		}

		public static bool CanReleaseGrade(Grade grade)
		{
			return !IsReleaseGrade(grade) && ReleaseRotates * Stake(Rate._100) <= DataManager.SaveData.Money;
		}

		public static void ReleasedGrade(Grade grade)
		{
			if (!IsReleaseGrade(grade)) DataManager.SaveData.SlotReleasedGrades.Add(grade);
		}

		public static bool IsReleaseRate(Rate rate)
		{
			return rate == Rate._100 || DataManager.SaveData.SlotReleasedRates.Contains(rate);
		}

		public static bool CanReleaseRate(Rate rate)
		{
			return !IsReleaseRate(rate) && ReleaseRotates * Stake(rate) <= DataManager.SaveData.Money;
		}

		public static void ReleasedRate(Rate rate)
		{
			if (!IsReleaseRate(rate)) DataManager.SaveData.SlotReleasedRates.Add(rate);
		}

		/// <summary> 今そのグレードとレートで回せるか </summary>
		public static PlayErrorState CheckStartSlot(Grade grade, Rate rate)
		{
			if (DataManager.SaveData.Money < Stake(rate))
			{
				return PlayErrorState.EnoughMoney;
			}
			if (grade == Grade.Beginner && DataManager.SaveData.SlotTodayRemainingRotateCount(DateTimes.TodayShortString) <= 0)
			{
				return PlayErrorState.BeginnerFinish;
			}
			return PlayErrorState.None;
		}
	}
}

/*
 * The draw of one play: the reels' winning pattern, or None. A beginner's ticket comes more often
 * than a senior's; SetPattern forces the pattern (the debug panel).
 */
namespace JALRERA.Slot
{
	public enum ReelPatternType
	{
		None,
		Ticket,
		BeginnerTicket,
		Bar,
		Summer,
	}

	public class Lottery
	{
		public ReelPatternType Pattern { get; private set; }

		public Lottery(bool isBegginer)
		{
			// 当たりの確率 (%): チケット, バー, サマー.
			var odds = isBegginer ? new[] { 10, 5, 1 } : new[] { 5, 8, 2 };
			var patterns = new[] { isBegginer ? ReelPatternType.BeginnerTicket : ReelPatternType.Ticket, ReelPatternType.Bar, ReelPatternType.Summer };
			var value = UnityEngine.Random.Range(0, 100);
			for (int i = 0; i < odds.Length; i++)
			{
				if (value < odds[i])
				{
					Pattern = patterns[i];
					return;
				}
				value -= odds[i];
			}
		}

		public void SetPattern(ReelPatternType pattern)
		{
			Pattern = pattern;
		}

		public override string ToString()
		{
			return "Lottery: " + Pattern;
		}
	}
}

/*
 * One visit to the slot: the grade and rate chosen in the casino, auto play, the day of the
 * first play and the rotations played since.
 */
namespace JALRERA.Slot
{
	public class Setting
	{
		public readonly Grade Grade;
		public readonly Rate Rate;
		public bool IsAuto;
		/// <summary> 最初に回した日 (yyyyMMdd)、回すまでは空 </summary>
		public string StartDate = string.Empty;
		public int Rotate;

		public Setting(Grade grade, Rate rate)
		{
			Grade = grade;
			Rate = rate;
		}

		public bool IsBegginer
		{
			get { return Grade == Grade.Beginner; }
		}

		public void StartAutoPlay()
		{
			IsAuto = true;
		}

		public override string ToString()
		{
			return string.Format("{0} {1} Rotate:{2} Auto:{3} Start:{4}", Grade, Rate, Rotate, IsAuto, StartDate);
		}
	}
}

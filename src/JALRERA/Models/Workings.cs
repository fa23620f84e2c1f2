/*
 * A staff member's job: the work (WorkID) the staff (CharacterID) was sent to at StartTime. It is
 * finished once the work's Minute have passed; collecting it pays the work's Money and frees the
 * staff. Time smooth items finish it at once, one item per hour left.
 */
using System;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class Workings
    {
        public string WorkID;
        public string CharacterID;
        public string StartTime;

        public WorksRow Work()
        {
            return Works.GetRow(WorkID);
        }

        public CharactersRow Character()
        {
            return Characters.GetRow(CharacterID);
        }

        public DateTime FinishTime()
        {
            return StartTime.ToDate().AddMinutes(Work().Minute);
        }

        public TimeSpan RemainingTime()
        {
            var span = FinishTime() - DateTime.Now;
            return span < TimeSpan.Zero ? TimeSpan.Zero : span;
        }

        public bool IsFinished()
        {
            return RemainingTime() <= TimeSpan.Zero;
        }

        /// <summary> 時間スムースの必要数 (残り1時間ごとに1つ) </summary>
        public int NeedItemCount()
        {
            return Math.Max(1, (int)Math.Ceiling(RemainingTime().TotalHours));
        }

        /// <summary> 残り時間をなくして完了させる </summary>
        public void ForceFinish()
        {
            StartTime = DateTime.Now.AddMinutes(-Work().Minute).ToString("s");
            Character().Data().StartTime = StartTime;
        }

        /// <summary> 報酬を受け取り、スタッフを仕事から外す </summary>
        public void Finished()
        {
            DataManager.SaveData.Money += Work().Money;
            var data = Character().Data();
            data.WorkID = string.Empty;
            data.StartTime = string.Empty;
        }
    }
}

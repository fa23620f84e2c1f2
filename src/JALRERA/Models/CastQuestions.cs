/*
 * The profile questions (MasterData.CastQuestions): each cast's answer opens once her scenario
 * level reaches the question's Level.
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    /// <summary>
    /// Rows hands out a new list over the master table, so a caller can sort or filter it without
    /// changing the table.
    /// </summary>
    public static class CastQuestions
    {
        public static List<CastQuestionsRow> Rows()
        {
            return new List<CastQuestionsRow>(DataManager.MasterData.CastQuestions);
        }
    }

    [Serializable]
    public class CastQuestionsRow
    {
        [Serializable]
        public class Answer
        {
            public string CastID;
            public string Value;
        }

        public string ID;
        /// <summary> 質問 </summary>
        public string Value;
        public int Level;
        public List<Answer> Answers = new List<Answer>();

        public string CastAnswer(CastData castData)
        {
            var answer = Answers.Find(a => a.CastID == castData.CastID);
            // A question with Level 3 shows the placeholder to a cast at scenario level 2 and her
            // answer from level 3 on; a cast with no entry in Answers gets the placeholder at any
            // level.
            return answer != null && Level <= castData.ScenarioLevel ? answer.Value : "？？？";
        }
    }
}

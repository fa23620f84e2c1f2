/*
 * Where the player stands in the tutorial. The step is kept in the save data, so it follows the
 * player's save; the tutorial's own steps run elsewhere.
 */
namespace JALRERA.Manager
{
    public enum TutorialSubIndex
    {
        None,
        Complete,
        // The steps the casino checks; the tutorial itself sets them.
        SlotTutorialStart,
        CabaretMenuStart,
    }

    public static class TutorialManager
    {
        public static TutorialSubIndex SubIndex
        {
            get { return DataManager.SaveData.TutorialSubIndex; }
            set { DataManager.SaveData.TutorialSubIndex = value; }
        }

        public static bool IsCompleted()
        {
            return SubIndex == TutorialSubIndex.Complete;
        }

        public static bool IsSlotTutorialStart()
        {
            return SubIndex == TutorialSubIndex.SlotTutorialStart;
        }

        public static bool IsCabaretMenuStart()
        {
            return SubIndex == TutorialSubIndex.CabaretMenuStart;
        }
    }
}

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
    }
}

/*
 * Creates the five database models and subscribes and tears them down together. Initialize
 * subscribes AdNetworks and PresentBox; LateInitialize also subscribes SaveData; Dispose releases
 * all five. Maintenance and Connection are created here, but this class never calls their
 * Initialize.
 */
namespace Network.Firebase.Database
{
    public class DatabaseManager : IFirebaseManager
    {
        public readonly AdNetworks AdNetworks = new AdNetworks();

        public readonly Maintenance Maintenance = new Maintenance();

        public readonly Connection Connection = new Connection();

        public readonly PresentBox PresentBox = new PresentBox();

        public readonly SaveData SaveData = new SaveData();

        public DatabaseManager()
        {
        }

        public void Initialize()
        {
            this.AdNetworks.Initialize();
            this.PresentBox.Initialize();
        }

        /// <summary>
        /// Runs after sign-in; PresentBox and SaveData build their paths from the user id. Each
        /// model's own guard stops it from subscribing twice.
        /// </summary>
        public void LateInitialize()
        {
            this.AdNetworks.Initialize();
            this.PresentBox.Initialize();
            this.SaveData.Initialize();
        }

        /// <summary>
        /// Each model's Dispose removes its own listeners. Since the models are created with the
        /// manager, this one call tears all of them down.
        /// </summary>
        public void Dispose()
        {
            if (AdNetworks != null)
            {
                AdNetworks.Dispose();
            }
            if (Maintenance != null)
            {
                Maintenance.Dispose();
            }
            if (Connection != null)
            {
                Connection.Dispose();
            }
            if (PresentBox != null)
            {
                PresentBox.Dispose();
            }
            if (SaveData != null)
            {
                SaveData.Dispose();
            }
        }
    }
}

namespace Talrotro.EMSX.ControlPanel.Common
{
    /// <summary>
    /// Process-wide values shared by the view models and the model. ControlPanel.InitializeVMs
    /// sets EmsxService, and MetaDataManager.HydrateFromEmsx opens that service.
    /// </summary>
    public class PropertyManager
    {
        private PropertyManager()
        {
        }

        /// <summary>
        /// The API service URI, //blp/emapisvc_beta or //blp/emapisvc.
        /// </summary>
        public string EmsxService { get; set; }

        #region Singleton
        public static PropertyManager thePM
        {
            get
            {
                lock (sm_lockVar)
                {
                    if (sm_thePM == null)
                    {
                        sm_thePM = new PropertyManager();
                    }
                }

                return sm_thePM;
            }
        }
        #endregion

        #region singleton
        static PropertyManager sm_thePM;
        #endregion

        #region lockVar for singleton
        static string sm_lockVar = "PropertyManagerLockVar";
        #endregion
    }
}

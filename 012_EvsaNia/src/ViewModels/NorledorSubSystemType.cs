namespace EvsaNia.ViewModels
{
    /// <summary>
    /// The values are explicit and zero-based.
    /// </summary>
    public enum NorledorSubSystemType
    {

        #region Sub-System Types

        SCM = 0,

        PowerElectronicsSystem = 1,

        Accessories = 2,

        // The SCM (CAN 1) sub-system under the name NorledorDashBoardViewModel reads: its commissioning tab.
        Commissioning = SCM,
        #endregion

    }
}

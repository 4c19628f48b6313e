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

        Commissioning = 3,
        #endregion

    }
}

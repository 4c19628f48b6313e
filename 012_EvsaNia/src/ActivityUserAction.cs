namespace EvsaNia
{
    /// <summary>
    /// The user actions that the activity log names.
    /// </summary>
    public enum ActivityUserAction
    {
        FeatureSelection
    }
}
